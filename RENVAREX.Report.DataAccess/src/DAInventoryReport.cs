/*
 * Builds a stock-count summary per depot and item. Count lines confirmed up to the end date go
 * into #temp1, depot and item details into #temp2 and #temp3, and #temp5 groups and sums them. The
 * final SELECT INTO copies the sums into data_table. The permission calls come first because every
 * step reads #dpt or #sty.
 */
using System;
using Cloud;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Report.DataAccess
{
    /// <summary>
    /// 盘点库存汇总
    /// </summary>
    public class DAInventoryReport
    {
        /// <summary>
        /// data_table names the table the last SELECT INTO creates. p supplies the end date that
        /// bounds the confirmed counts.
        /// </summary>
        public void Insertdata_table(DbFactory db, String data_table, CloudParamEntity p)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            
            // #dpt limits depots and #sty limits styles. Both are read when filling #temp1, #temp2
            // and #temp3.
            builder.AddPowerDepot(p);
            builder.AddPowerStyle(p);

            // Each IF OBJECT_ID ... DROP removes a temp table left on the same connection by an
            // earlier run, so the following SELECT INTO does not fail on an existing name. The
            // fixed 1900-01-01 lower bound leaves only the end date limiting sure_date. #temp5
            // sums rows with the same depot and item and prices them at the style x_price, with
            // NULL taken as 0. For example, counts 2 and 3 at 100 give nums 5 and xpsums 500.
            // dnums and cyxpsums are built the same way.
            builder.AppendLine(@"
IF OBJECT_ID('tempdb..#temp1')<>0 DROP TABLE #temp1
SELECT a.depot_id,c.style_id,c.oldclothing,c.clothingid,c.color_id,c.size_id,b.nums,b.dnums,c.rptsize_id
INTO #temp1
FROM dbo.u_inventory ( NOLOCK ) a
INNER JOIN dbo.u_inventorysub ( NOLOCK ) b ON a.id=b.code
INNER JOIN dbo.b_clothing ( NOLOCK ) c ON b.clothing_id=c.id
WHERE a.sure_date between '1900-01-01 00:00:00' and @filter_enddate 
AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
AND EXISTS(SELECT 1 FROM #sty t2 WHERE c.style_id=t2.id)

--查询店铺
IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT a.id AS depot_id,a.merchant_id,a.depotid,a.s_name AS depot_name
INTO #temp2
FROM dbo.b_depot ( NOLOCK ) a
INNER JOIN #dpt ( NOLOCK ) t1 ON a.id=t1.id;

--查询款号
if object_id('tempdb..#temp3')<>0 drop table #temp3
SELECT a.style_id,a.oldclothing,a.clothingid,b.styleid,b.s_name as style_name,b.helpid as style_help,c.colorid,c.colorname as color_name,d.sizeid,isnull(b.x_price,0) as x_price,d.showorder
into #temp3
from  dbo.b_clothing ( NOLOCK ) a
INNER JOIN #sty ( NOLOCK ) t2 on a.style_id=t2.id
inner join dbo.b_style ( NOLOCK ) b on a.style_id=b.id
inner join dbo.b_color ( NOLOCK ) c on a.color_id=c.id
inner join dbo.b_size ( NOLOCK ) d on a.size_id=d.id;

if object_id('tempdb..#temp4')<>0 drop table #temp4
SELECT * INTO #temp4 FROM #temp3 a;

--汇总
IF OBJECT_ID('tempdb..#temp5')<>0 DROP TABLE #temp5
SELECT a.style_id,b.depot_id,a.oldclothing,a.clothingid,b.depotid,b.depot_name,c.styleid,c.style_name,c.style_help,c.colorid,c.color_name,c.sizeid,SUM(a.nums) AS nums,SUM(a.nums*c.x_price) AS xpsums,SUM(a.dnums) AS dnums,SUM(a.dnums*c.x_price) AS cyxpsums,MAX(c.showorder) AS size_showorder,a.rptsize_id
INTO #temp5
FROM #temp1 a
INNER JOIN #temp2 b ON a.depot_id=b.depot_id
INNER JOIN #temp4 c ON a.clothingid=c.clothingid
where 1=1
GROUP BY a.style_id,b.depot_id,a.oldclothing,a.clothingid,b.depotid,b.depot_name,c.styleid,c.style_name,c.style_help,c.colorid,c.color_name,c.sizeid,a.rptsize_id

--查询
select style_id,depot_id,a.oldclothing,clothingid,depotid,depot_name,styleid,style_name,style_help,colorid,color_name,sizeid,nums,xpsums,dnums,cyxpsums,size_showorder,a.rptsize_id
INTO " + data_table + @"
from #temp5 a");

            builder.Execute(new { 
                filter_enddate = p.Get("filter_enddate").Value,
                filter_begdate = p.Get("filter_begdate").Value
            });
        }
    }
}
