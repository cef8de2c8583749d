/*
 * Lists price changes of d_type 3 per depot, style and color, limited to the depots in #dpt and
 * styles in #sty. Rows are numbered newest set_date first and written to a temp table whose name
 * is returned.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.NewCustomReport.DataAccess
{
    public class DAPriceDiscount
    {

  /// <summary>
 /// 查询信息
 /// </summary>

        public string QueryInfo(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity sbe = new SqlBuilderEntity(db);
            sbe.AddPowerDepot(p);
            sbe.AddPowerStyle(p);
            // Grouping by every selected column except the row number merges duplicate rows from
            // the joins. Color rows must match both the change and the depot.
            sbe.AppendLine(@"select row_number() over(order by a.set_date desc,b.depotid,c.styleid) as system_xuhao,a.code,a.set_date,a.set_text,a.begdate,a.enddate,b.depotid,b.s_name as depot_name,c.styleid,c.s_name as style_name,d.colorid,d.colorname,color.j_price,color.x_price,color.discount,color.s_price
INTO @@temptable 
from u_pricechangestytj a
inner join dbo.u_pricechangestytjdpt dpt on a.id=dpt.code
inner join dbo.u_pricechangestytjcolor color on a.id=color.code AND dpt.depot_id=color.depot_id
inner join dbo.b_depot b on dpt.depot_id=b.id
inner join dbo.b_style c on color.style_id=c.id
inner join dbo.b_color d on color.color_id=d.id
where a.d_type=3
and exists(select 1 from #dpt t1 where t1.id=dpt.depot_id)
and exists(select 1 from #sty t2 where t2.id=color.style_id)
GROUP BY a.code,a.set_date,a.set_text,a.begdate,a.enddate,b.depotid,b.s_name,c.styleid,c.s_name,d.colorid,d.colorname,color.j_price,color.x_price,color.discount,color.s_price
order by a.set_date desc");
            sbe.Execute(null);
            // Callers get a table name rather than rows and read the results from that table.
            return sbe.TableName;
        }
    }
}
