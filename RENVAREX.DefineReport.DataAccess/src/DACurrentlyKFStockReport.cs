/*
 * Builds SQL Server batches for a stock quantity report through SqlBuilderEntity. Depot and style
 * permission filters are added first, then stock rows joined to their clothing are copied into
 * #temp_stock and summed. GetSize returns the sizes found in that stock, which is the row shape
 * QueryReport reads from data_size. QueryReport pivots k_num, p_num and kf_num into columns per
 * size, grouped as filter_dtype selects. QueryReportPriceGroup totals the same quantities per
 * depot and price. Both report methods write INTO @@temptable and return the builder's TableName
 * rather than rows.
 */
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.DefineReport.DataAccess
{
    public class DACurrentlyKFStockReport
    {
        /// <summary>
        /// Returns one row per size (size_id, sizeid) present in permitted stock, ordered by
        /// b_size.showorder. showorder is also listed in GROUP BY because a grouped query can only
        /// ORDER BY grouped columns.
        /// </summary>
        public DbArray GetSize(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // The permission calls come before any SQL text because the statements below filter
            // through #dpt and #sty.
            s.AddPowerDepot(p);
            s.AddPowerStyle(p);
            s.Sql.Append(
@"
WITH sub AS
(
    SELECT a.*,b.style_id,b.color_id,b.size_id
    FROM dbo.b_stock a (NOLOCK)
    INNER JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id = b.id
    WHERE 1=1
    AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
    AND EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id=t2.id)
)
SELECT * INTO #Temp_STOCK FROM sub a

SELECT b.id AS size_id,b.sizeid
FROM #Temp_STOCK a
INNER JOIN dbo.b_size b (NOLOCK) ON b.id=a.size_id
GROUP BY b.id,b.sizeid,b.showorder
ORDER BY b.showorder;");
            return s.Query(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });
        }


        /// <summary>
        /// 查询报表数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="data_size"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string QueryReport(DbReport db, DbArray data_size, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);
            s.AddPowerStyle(p);

            // object_id returns NULL for a missing table, and NULL<>0 is not true, so the DROP
            // runs only when the table exists and the batch can rerun in the same session. Stock
            // is limited to permitted depots, and to permitted styles that also appear in
            // U_FH_FHSTYLE.
            s.Sql.AppendLine(@"
IF object_id('tempdb..#Temp_STOCK')<>0 drop table #Temp_STOCK;
with sub as
(
select a.*,b.style_id,b.color_id,b.size_id
from dbo.b_stock a (NOLOCK)
inner join dbo.b_clothing b (NOLOCK) on a.clothing_id = b.id
where 1=1
and exists(select 1 from #dpt t1 where a.depot_id=t1.id)
and exists(select 1 from #sty t2 where b.style_id=t2.id)
AND EXISTS(SELECT 1 FROM U_FH_FHSTYLE AA WHERE AA.STYLE_ID=B.STYLE_ID)
)
select * into #temp_stock from sub a where 1=1 ");

            // #temp2 holds permitted depots with code and name. #temp3 joins every clothing item
            // to its style, color and size, with x_price defaulting to 0 when null. #temp4 keeps
            // only permitted styles.
            s.Sql.Append(@"--查询店铺
if object_id('tempdb..#temp2')<>0 drop table #temp2
select a.id as depot_id,a.merchant_id,a.depotid,a.s_name as depot_name,a.helpid as depot_help
into #temp2
from dbo.b_depot a (NOLOCK)
where exists(select 1 from #dpt t1 where a.id=t1.id)

--查询款号
if object_id('tempdb..#temp3')<>0 drop table #temp3
SELECT a.style_id,a.id AS clothing_id,a.clothingid,b.styleid,b.s_name as style_name,b.helpid as style_help,b.h_cost,b.j_cost,c.colorid,c.colorname as color_name,d.sizeid,isnull(b.x_price,0) as x_price,d.showorder
into #temp3
from dbo.b_clothing a (NOLOCK)
inner join dbo.b_style b (NOLOCK) on a.style_id=b.id
inner join dbo.b_color c (NOLOCK) on a.color_id=c.id
inner join dbo.b_size d (NOLOCK) on a.size_id=d.id

if object_id('tempdb..#temp4')<>0 drop table #temp4
select * into #temp4 
from #temp3 a
where exists(select 1 from #sty t2 where a.style_id=t2.id);");


            // filter_dtype picks both these leading columns and the GROUP BY appended later, so
            // each value must appear in both chains with the same key columns. row_number follows
            // the same order as that GROUP BY's ORDER BY.
            if (p.Get("filter_dtype").Value == "按店铺+款式汇总")
            {
                s.Sql.AppendLine(
                   "select row_number() over (order by b.depotid,c.styleid) as xuhao,b.depotid,MAX(b.depot_name) as depot_name,MAX(b.depot_help) as depot_helpid,c.styleid,MAX(c.style_name) as style_name,MAX(c.style_help) AS style_help,");
            }
            if (p.Get("filter_dtype").Value == "按店铺+款色汇总")
            {
                s.Sql.AppendLine(
                 "select row_number() over (order by b.depotid,c.styleid,c.colorid) as xuhao,b.depotid,MAX(b.depot_name) as depot_name,MAX(b.depot_help) as depot_helpid,c.styleid,MAX(c.style_name) as style_name,MAX(c.style_help) AS style_help,c.colorid,MAX(c.color_name) AS color_name,");
            }
            if (p.Get("filter_dtype").Value == "按款式汇总")
            {
                s.Sql.AppendLine(
               "select row_number() over (order by c.styleid) as xuhao,c.styleid,MAX(c.style_name) as style_name,MAX(c.style_help) AS style_help,");
            }
            if (p.Get("filter_dtype").Value == "按款色汇总")
            {
                s.Sql.AppendLine(
               "select row_number() over (order by c.styleid,c.colorid) as xuhao,c.styleid,MAX(c.style_name) as style_name,MAX(c.style_help) AS style_help,c.colorid,MAX(c.color_name) AS color_name,");
            }
            // Adds three columns per size: for sizeid M, the columns kM, pM and kfM sum k_num,
            // p_num and kf_num over rows of that size only. ELSE NULL shows a group with no stock
            // in that size as NULL, not 0. Each line ends in a comma because the totals below
            // always follow.
            foreach (DbObject o in data_size)
            {

                s.Sql.AppendLine("SUM(case c.sizeid when '" + o.GetString("sizeid") + "' then a.k_num else null end) as 'k" + o.GetString("sizeid") + "',");
                s.Sql.AppendLine("SUM(case c.sizeid when '" + o.GetString("sizeid") + "' then a.p_num else null end) as 'p" + o.GetString("sizeid") + "',");
                s.Sql.AppendLine("SUM(case c.sizeid when '" + o.GetString("sizeid") + "' then a.kf_num else null end) as 'kf" + o.GetString("sizeid") + "',");
            }

            // xpsums, hcsums and jcsums weight k_num by x_price, h_cost and j_cost: 3 pieces at
            // x_price 100 add 300 to xpsums. WHERE 1 = 1 lets later conditions start with AND.
            s.Sql.AppendLine(@"SUM(a.k_num) AS k_num,SUM(a.p_num) AS p_num,SUM(a.kf_num) AS kf_num,SUM(a.k_num*c.x_price) as xpsums,SUM(a.k_num*c.h_cost) as hcsums,SUM(a.k_num*c.j_cost) as jcsums, MAX(c.x_price) AS x_price, MAX(c.h_cost) AS h_cost,MAX(c.j_cost) AS j_cost           
            into @@temptable
           from #temp_stock a
INNER JOIN #temp2 b ON a.depot_id=b.depot_id
INNER JOIN #temp4 c ON c.clothing_id = a.clothing_id
where 1 = 1 ");


            // Ends the statement with the GROUP BY matching the select list chosen for the same
            // filter_dtype value.
            if (p.Get("filter_dtype").Value == "按店铺+款式汇总")
            {
                s.Sql.AppendLine("GROUP BY b.depotid,c.styleid order by b.depotid,c.styleid;");
            }
            if (p.Get("filter_dtype").Value == "按店铺+款色汇总")
            {
                s.Sql.AppendLine("GROUP BY b.depotid,c.styleid,c.colorid order by b.depotid,c.styleid,c.colorid;");
            }
            if (p.Get("filter_dtype").Value == "按款式汇总")
            {
                s.Sql.AppendLine("GROUP BY c.styleid order by c.styleid;");
            }
            if (p.Get("filter_dtype").Value == "按款色汇总")
            {
                s.Sql.AppendLine("GROUP BY c.styleid,c.colorid order by c.styleid,c.colorid;");
            }


            s.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });

            return s.TableName;
        }


        /// <summary>
        /// 款色汇总->调取跟单询价价格分组的
        /// </summary>
        /// <param name="db"></param>
        /// <param name="data_size"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string QueryReportPriceGroup(DbReport db, DbArray data_size, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);
            s.AddPowerStyle(p);

            // Same #temp_stock step as QueryReport, except stock is not limited to styles in
            // U_FH_FHSTYLE.
            s.Sql.AppendLine(@"
IF object_id('tempdb..#Temp_STOCK')<>0 drop table #Temp_STOCK;
with sub as
(
select a.*,b.style_id,b.color_id,b.size_id
from dbo.b_stock a (NOLOCK)
inner join dbo.b_clothing b (NOLOCK) on a.clothing_id = b.id

where 1=1
and exists(select 1 from #dpt t1 where a.depot_id=t1.id)
and exists(select 1 from #sty t2 where b.style_id=t2.id)
)
select * into #temp_stock from sub a where 1=1 ");

            // #temp3 here also carries the color id, which the price lookup below matches on.
            s.Sql.Append(@"--查询店铺
if object_id('tempdb..#temp2')<>0 drop table #temp2
select a.id as depot_id,a.merchant_id,a.depotid,a.s_name as depot_name,a.helpid as depot_help
into #temp2
from dbo.b_depot a (NOLOCK)
where exists(select 1 from #dpt t1 where a.id=t1.id)

--查询款号
if object_id('tempdb..#temp3')<>0 drop table #temp3
SELECT a.style_id,c.id as color_id, a.id AS clothing_id,a.clothingid,b.styleid,b.s_name as style_name,b.helpid as style_help,b.h_cost,b.j_cost,c.colorid,c.colorname as color_name,d.sizeid,isnull(b.x_price,0) as x_price,d.showorder
into #temp3
from dbo.b_clothing a (NOLOCK)
inner join dbo.b_style b (NOLOCK) on a.style_id=b.id
inner join dbo.b_color c (NOLOCK) on a.color_id=c.id
inner join dbo.b_size d (NOLOCK) on a.size_id=d.id

if object_id('tempdb..#temp4')<>0 drop table #temp4
select * into #temp4 
from #temp3 a
where exists(select 1 from #sty t2 where a.style_id=t2.id);");


            // dj_price is s_price from the s_followpricestyc row with d_type 1 for the same depot,
            // style and color. When no such row exists, it is the style's x_price, so an item
            // priced at x_price 199 with no matching row gets 199. The outer query totals
            // quantities per depot and dj_price.
            s.Sql.AppendLine(@"
select row_number() over (order by aa.depotid,aa.dj_price) as xuhao,
aa.depotid,
aa.depot_name,
aa.dj_price,
SUM(aa.k_num) AS k_num,SUM(aa.p_num) AS p_num,SUM(aa.kf_num) AS kf_num  
into @@temptable
from(
select b.depotid,b.depot_name,
case when s.s_price is null then c.x_price else s.s_price end as dj_price,a.k_num,a.p_num,a.kf_num
           from #temp_stock a
INNER JOIN #temp2 b ON a.depot_id=b.depot_id
INNER JOIN #temp4 c ON c.clothing_id = a.clothing_id
left join s_followpricestyc s(nolock) on(s.d_type=1 and s.depot_id=b.depot_id and s.style_id=c.style_id and s.color_id=c.color_id)
where 1 = 1 
");
            // This condition belongs to the derived table's WHERE, so it must be appended before
            // the closing parenthesis below. It drops rows whose three quantities are all 0.
            if (p.Get("filter_zero_nums").Value == "True")
            {
                s.Sql.AppendLine(" AND (a.k_num!=0 OR a.p_num!=0 OR a.kf_num!=0)");
            }

            // Closes the derived table as aa and groups by depot and price, in the same order used
            // by row_number.
            if (p.Get("filter_dtype").Value == "按店铺 + 定价汇总")
            {
                s.Sql.AppendLine(") as aa GROUP BY aa.depotid,aa.depot_name,aa.dj_price order by aa.depotid,aa.dj_price;");
            }


            s.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });

            return s.TableName;
        }

    }
}
