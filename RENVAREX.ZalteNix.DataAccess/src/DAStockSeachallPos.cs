/*
 * For the store in p.Depot_Id, sums stock quantity and its value at b_style x_price per value of
 * one style attribute chosen by filter_dtype, limited to the styles in #sty, and writes the result
 * into a table whose name it returns.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
    /// <summary>
    /// 存储过程名:StockSeachallPos
	/// 备注:库存销售分析-非用
    /// </summary>
    public class DAStockSeachallPos : BaseBusiness
    {

        public string GetStockparms(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            builder.AddPowerStyle(p);

            // Each label maps to one grouping column; if none matches, the empty string is placed
            // into the SQL as the column.
            string filter_dtype = "";
            if (p.Get("filter_dtype").Value == "按年份汇总")
            {
                filter_dtype = "st_year";
            };
            if (p.Get("filter_dtype").Value == "按季节汇总")
            {
                filter_dtype = "st_month";
            };
            if (p.Get("filter_dtype").Value == "按种类汇总")
            {
                filter_dtype = "st_type";
            };
            if (p.Get("filter_dtype").Value == "按大类汇总")
            {
                filter_dtype = "st_dl";
            };
            if (p.Get("filter_dtype").Value == "按小类汇总")
            {
                filter_dtype = "st_xl";
            };
            if (p.Get("filter_dtype").Value == "按波段汇总")
            {
                filter_dtype = "st_bd";
            };
            if (p.Get("filter_dtype").Value == "按品牌汇总")
            {
                filter_dtype = "name";
            };
            if (p.Get("filter_dtype").Value == "按销售类型汇总")
            {
                filter_dtype = "st_selltype";
            };

            // The chosen column is both the group key and the order of the row numbers, and totals
            // of 0 come back as NULL. Example: 4 units at 50 and 2 at 80 in one group give k_num 6
            // and x_price 360.
            builder.AppendLine(string.Format(@"
     select ROW_NUMBER()over(order by {0})xuhao,{0},max(b.s_name)s_name,case isnull(sum(k_num),0) when 0 then null else isnull(sum(k_num),0)end k_num,case sum(k_num*d.x_price) when 0 then null else sum(k_num*d.x_price) end  x_price 
    into @@temptable
from b_stock a
left join b_depot b on a.depot_id=b.id
left join b_clothing c on a.clothing_id=c.id
left join b_style d on c.style_id=d.id
left join b_looksub sub on d.brand_id=sub.id
inner join #sty sty on c.style_id=sty.id
where b.id=@Depot_Id
group by {0}
", filter_dtype));
            // Only Depot_Id is bound, for the @Depot_Id filter on b_depot.
            builder.Execute(new
            {
                p.Depot_Id
            });
            return builder.TableName;

        }
    }
}
