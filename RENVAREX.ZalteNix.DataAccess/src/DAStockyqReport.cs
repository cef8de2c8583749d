/*
 * Builds one T-SQL batch that totals confirmed inbound receipts and confirmed transfers out per
 * store and item, each within its own date range, then writes a summary with their difference into
 * a result table. QueryData1 first has the builder add store and style permission filters and
 * picks a grouping column list from filter_dtype. It then stages stores, items and movement
 * quantities in temp tables and appends the one of three final SELECTs that matches that grouping.
 * The grouping string fills both the select list and the GROUP BY, so the two stay identical, and
 * the method returns the builder's table name rather than rows.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;


namespace RENVAREX.ZalteNix.DataAccess
{
    public class DAStockyqReport
    {
        /// <summary>
        /// Needs filter_dtype to hold one of the three grouping values compared below. The rk and
        /// db begin/end dates must be yyyy-mm-dd text, because the SQL compares them as strings
        /// with dates converted by style 120.
        /// </summary>
        public string QueryData1(DbReport db, CloudParamEntity p)
        {
            var sql = new SqlBuilderEntity(db);
            // The SQL below reads #dpt and #sty, so both permission calls must run before it is
            // appended.
            sql.AddPowerDepot(p);
            sql.AddPowerStyle(p);
           
            string strsql = "";
            // Each mode adds columns to the one before it: store+style, then color, then size and
            // clothing id. The mode sets how finely #temp1 rows are summed into #temp_summery.
            if (p.Get("filter_dtype").Value == "按店铺+款式汇总")
            {
                strsql = "a.depot_id,a.style_id";
            }
            else if (p.Get("filter_dtype").Value == "按店铺+款色汇总")
            {
              
                strsql = "a.depot_id,a.style_id,a.color_id";
            }
            else if (p.Get("filter_dtype").Value == "按店铺+款号汇总")
            {
                strsql = "a.depot_id,a.style_id,a.color_id,a.size_id,a.clothing_id";
            }



            // Each #temp1 row fills either rk_num (from u_indepot) or db_num (from u_move and
            // u_msell, keyed by setdepot_id) and leaves the other null; SUM skips nulls, so each
            // summary row ends up with both totals. Only bills with sure > 0, in stores whose
            // d_type is 0 or 1, are counted.
            sql.AppendLine(string.Format(@"
if object_id('tempdb..#depot')<>0 drop table #depot;
select a.id  into  #depot from b_depot a
inner join #dpt b on a.id=b.id
where a.d_type in (0,1)

IF OBJECT_ID('tempdb.dbo.#cloth')<>0 DROP TABLE #cloth;
SELECT a.id AS clothing_id,a.style_id,a.color_id,a.size_id
INTO #cloth
FROM dbo.b_clothing AS a (NOLOCK)
INNER JOIN #sty AS b ON a.style_id = b.id


IF OBJECT_ID('tempdb..#temp1') <> 0 DROP TABLE #temp1
CREATE TABLE #temp1(depot_id BIGINT,clothing_id BIGINT,style_id BIGINT,color_id BIGINT,size_id BIGINT,db_num INT,rk_num INT,yq_num INT)

--商品入库
insert into #temp1(depot_id,clothing_id,style_id,color_id,size_id,rk_num)
select a.depot_id,sub.clothing_id,style_id,color_id,size_id,sum(sub.nums) 
from u_indepot a 
left join u_indepotsub sub on a.id=sub.code
inner join #depot dpt on a.depot_id=dpt.id
inner join #cloth sty on sub.clothing_id=sty.clothing_id
where isnull(a.sure,0)>0 and CONVERT(varchar(10), a.sure_date,120) between @filter_rkbegdate AND @filter_rkenddate
group by a.depot_id,sub.clothing_id,style_id,color_id,size_id

--仓店调拨
insert into #temp1(depot_id,clothing_id,style_id,color_id,size_id,db_num)
select a.setdepot_id,sub.clothing_id,style_id,color_id,size_id,sum(sub.nums) 
from u_move a 
left join u_movesub sub on a.id=sub.code
inner join #depot dpt on a.setdepot_id=dpt.id
inner join #cloth sty on sub.clothing_id=sty.clothing_id
where isnull(a.sure,0)>0 and CONVERT(varchar(10), a.sure_date,120) between @filter_dbbegdate AND @filter_dbenddate
group by a.setdepot_id,sub.clothing_id,style_id,color_id,size_id

--跨区调拨
insert into #temp1(depot_id,clothing_id,style_id,color_id,size_id,db_num)
select a.setdepot_id,sub.clothing_id,style_id,color_id,size_id,sum(sub.nums) 
from u_msell a 
left join u_msellsub sub on a.id=sub.code
inner join #depot dpt on a.setdepot_id=dpt.id
inner join #cloth sty on sub.clothing_id=sty.clothing_id
where isnull(a.sure,0)>0 and CONVERT(varchar(10), a.sure_date,120) between @filter_dbbegdate AND @filter_dbenddate
group by a.setdepot_id,sub.clothing_id,style_id,color_id,size_id

IF OBJECT_ID('tempdb..#temp_summery') <> 0 DROP TABLE #temp_summery;     
select {0},sum(rk_num)rk_num,sum(db_num)db_num 
into #temp_summery from #temp1 a
group by {1}
", strsql, strsql));


            // Must test the same value as the grouping choice above, because each SELECT joins
            // only the id columns that #temp_summery has in that mode. yq_num counts a missing
            // total as zero: rk 10 and db 4 give 6, while no receipts and db 4 give -4.
            if (p.Get("filter_dtype").Value == "按店铺+款式汇总")
            {

                sql.AppendLine(@"
select  row_number()over(order by b.id,c.id)xuhao,b.depotid,b.s_name depotname,c.styleid,c.s_name as style_name,c.x_price as style_xprice,d.s_name supper_name,
st_year,st_month,st_dl,st_xl,rk_num,db_num,isnull(rk_num,0)-isnull(db_num,0) as yq_num 
INTO @@temptable 
from #temp_summery a 
left join b_depot b on a.depot_id=b.id
left join b_style c on a.style_id=c.id
left join b_supplier d on c.supplier_id=d.id
");

            }
            else if (p.Get("filter_dtype").Value == "按店铺+款色汇总")
            {
                sql.AppendLine(@"
select row_number()over(order by b.id,c.id,e.id)xuhao, b.depotid,b.s_name depotname,c.styleid,e.colorid,e.colorname,c.s_name as style_name,c.x_price as style_xprice,d.s_name supper_name,
st_year,st_month,st_dl,st_xl,rk_num,db_num,isnull(rk_num,0)-isnull(db_num,0) as yq_num 
INTO @@temptable 
from #temp_summery a 
left join b_depot b on a.depot_id=b.id
left join b_style c on a.style_id=c.id
left join b_color e on a.color_id=e.id
left join b_supplier d on c.supplier_id=d.id
");
            }
            else if (p.Get("filter_dtype").Value == "按店铺+款号汇总")
            {
                sql.AppendLine(@"
select row_number()over(order by b.id,c.id,e.id,f.id)xuhao, b.depotid,b.s_name depotname,c.styleid,e.colorid,e.colorname,f.sizeid,f.sizename,c.s_name as style_name,c.x_price as style_xprice,d.s_name supper_name,
st_year,st_month,st_dl,st_xl,rk_num,db_num,isnull(rk_num,0)-isnull(db_num,0) as yq_num ,g.clothingid
INTO @@temptable 
from #temp_summery a 
left join b_depot b on a.depot_id=b.id
left join b_style c on a.style_id=c.id
left join b_color e on a.color_id=e.id
left join b_size  f on a.size_id=f.id
left join b_clothing g on a.clothing_id=g.id
left join b_supplier d on c.supplier_id=d.id
");
            }

            sql.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value,
                filter_rkbegdate = p.Get("filter_rkbegdate").Value,
                filter_rkenddate = p.Get("filter_rkenddate").Value,
                filter_dbbegdate = p.Get("filter_dbbegdate").Value,
                filter_dbenddate = p.Get("filter_dbenddate").Value
            });
            return sql.TableName;
        }
    }
}
