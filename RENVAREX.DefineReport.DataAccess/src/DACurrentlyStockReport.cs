/*
 * Builds SQL Server batches that report current stock from b_stock per depot and style, limited to
 * the depots and styles in the #dpt and #sty temp tables. GetSize lists the sizes that occur in
 * that stock, in showorder. QueryReport takes a size list such as that one as data_size and turns
 * each size into a pair of pivot columns. QueryReportPriceGroup and QueryReportDepotGroup run the
 * same staging steps but total quantities by depot and price, or by depot alone. The three report
 * methods write their result INTO @@temptable and return the builder's TableName instead of rows.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    public class DACurrentlyStockReport
    {
        /// <summary>
        /// Stages the filtered stock into #Temp_STOCK, then joins b_size to list each size_id and
        /// sizeid with at least one stock row. A size with no stock in the permitted depots and
        /// styles does not appear.
        /// </summary>
        public DbArray GetSize(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // These calls come before the SQL text because every query below filters through #dpt
            // and #sty.
            sb.AddPowerDepot(p);
            sb.AddPowerStyle(p);

            // showorder is in the GROUP BY only so that ORDER BY may use it. Grouping on b.id
            // already gives one row per size.
            sb.Sql.Append(@"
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

            // Unlike the report methods, this one returns the size rows directly through Query
            // rather than a table name.
            return sb.Query(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
        }

        /// <summary>
        /// Stages stock, depots and clothing attributes in temp tables, then emits one grouped
        /// SELECT. Its key columns depend on filter_dtype: depot+style, depot+style+color, style,
        /// or style+color. It adds a k and p column pair for each size in data_size, plus quantity
        /// totals and totals weighted by x_price, h_cost and j_cost.
        /// </summary>
        public string QueryReport(DbReport db, DbArray data_size, CloudParamEntity p)
        {
               
            //查询
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            
            sb.AddPowerDepot(p);
            sb.AddPowerStyle(p);

            // The leading drop clears a #Temp_STOCK left by an earlier batch on the same session,
            // such as GetSize's, because SELECT INTO cannot create a table that already exists.
            sb.Sql.AppendLine(@"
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


            // #temp2 holds the permitted depots' codes and names. #temp3 joins every clothing item
            // to its style, color and size; a null x_price becomes 0, while h_cost and j_cost stay
            // nullable. #temp4 keeps only the #temp3 rows whose style is in #sty. The later joins
            // are inner, so stock whose clothing lacks a style, color or size row is left out.
            sb.Sql.Append(@"--查询店铺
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

            // The SELECT head chosen here and the GROUP BY chosen further down test the same four
            // filter_dtype strings. The plain columns in each head are exactly its group keys, and
            // row_number orders by the same keys as the final ORDER BY, so xuhao follows the
            // displayed order.
            if (p.Get("filter_dtype").Value == "按店铺+款式汇总")
            {
                sb.Sql.AppendLine("select row_number() over (order by b.depotid,c.styleid) as xuhao,b.depotid,MAX(b.depot_name) as depot_name,MAX(b.depot_help) as depot_helpid,c.styleid,MAX(c.style_name) as style_name,MAX(c.style_help) AS style_help,");
            }

            if (p.Get("filter_dtype").Value == "按店铺+款色汇总")
            {
                sb.Sql.AppendLine("select row_number() over (order by b.depotid,c.styleid,c.colorid) as xuhao,b.depotid,MAX(b.depot_name) as depot_name,MAX(b.depot_help) as depot_helpid,c.styleid,MAX(c.style_name) as style_name,MAX(c.style_help) AS style_help,c.colorid,MAX(c.color_name) AS color_name,");
            }

            if (p.Get("filter_dtype").Value == "按款式汇总")
            {
                sb.Sql.AppendLine("select row_number() over (order by c.styleid) as xuhao,c.styleid,MAX(c.style_name) as style_name,MAX(c.style_help) AS style_help,");
            }

            if (p.Get("filter_dtype").Value == "按款色汇总")
            {
                sb.Sql.AppendLine("select row_number() over (order by c.styleid,c.colorid) as xuhao,c.styleid,MAX(c.style_name) as style_name,MAX(c.style_help) AS style_help,c.colorid,MAX(c.color_name) AS color_name,");
            }

            // Each size adds two conditional sums, k_num and p_num for that size, named k and p
            // plus the size code. For sizeid M the lines read SUM(case c.sizeid when 'M' then
            // a.k_num else null end) as 'kM', and the same for 'pM'. Each line ends with a comma
            // because the fixed totals on the next append continue the column list.
            foreach (Cloud.Public.DbObject row_size in data_size)
            {
                sb.Sql.AppendLine("SUM(case c.sizeid when '" + SqlLiteral(row_size.GetString("sizeid")) + "' then a.k_num else null end) as 'k" + SqlLiteral(row_size.GetString("sizeid")) + "',");
                sb.Sql.AppendLine("SUM(case c.sizeid when '" + SqlLiteral(row_size.GetString("sizeid")) + "' then a.p_num else null end) as 'p" + SqlLiteral(row_size.GetString("sizeid")) + "',");
            }

            // xpsums, hcsums and jcsums weight k_num by the style's prices. A missing x_price
            // counts as 0, while a null h_cost or j_cost makes that row's product null, which SUM
            // skips. The trailing where 1 = 1 lets optional AND filters follow.
            sb.Sql.AppendLine(@"SUM(a.k_num) AS k_num,SUM(a.p_num) AS p_num,SUM(a.k_num*c.x_price) as xpsums,SUM(a.k_num*c.h_cost) as hcsums,SUM(a.k_num*c.j_cost) as jcsums, MAX(c.x_price) AS x_price, MAX(c.h_cost) AS h_cost,MAX(c.j_cost) AS j_cost           
            into @@temptable
           from #temp_stock a
INNER JOIN #temp2 b ON a.depot_id=b.depot_id
INNER JOIN #temp4 c ON c.clothing_id = a.clothing_id
where 1 = 1 ");

            // Only the exact text True turns this on. It removes stock rows whose k_num and p_num
            // are both zero before grouping.
            if (p.Get("filter_zero_nums").Value == "True")
            {
                sb.Sql.AppendLine("AND (a.k_num!=0 OR a.p_num!=0)");
            }

            if (p.Get("filter_dtype").Value == "按店铺+款式汇总")
            {
                sb.Sql.AppendLine("GROUP BY b.depotid,c.styleid order by b.depotid,c.styleid;");
            }

            if (p.Get("filter_dtype").Value == "按店铺+款色汇总")
            {
                sb.Sql.AppendLine("GROUP BY b.depotid,c.styleid,c.colorid order by b.depotid,c.styleid,c.colorid;");
            }

            if (p.Get("filter_dtype").Value == "按款式汇总")
            {
                sb.Sql.AppendLine("GROUP BY c.styleid order by c.styleid;");
            }

            
            if (p.Get("filter_dtype").Value == "按款色汇总")
            {
                sb.Sql.AppendLine("GROUP BY c.styleid,c.colorid order by c.styleid,c.colorid;");
            }
         
            sb.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
            // Returns the builder's TableName; the report rows are in the table written INTO
            // @@temptable.
            return sb.TableName;
     
        }

        /// <summary>
        /// Doubles each single quote so that a size code can sit inside a quoted SQL literal or
        /// alias, and turns null into an empty string. For example, O'S becomes O''S.
        /// </summary>
        private static string SqlLiteral(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }


        /// <summary>
        /// Totals k_num and p_num per depot and effective price. The staging matches QueryReport,
        /// except that #temp3 also carries color_id, which the follow-price join needs.
        /// </summary>
        public string QueryReportPriceGroup(DbReport db, DbArray data_size, CloudParamEntity p)
        {

            //查询
            SqlBuilderEntity sb = new SqlBuilderEntity(db);

            sb.AddPowerDepot(p);
            sb.AddPowerStyle(p);

            sb.Sql.AppendLine(@"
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


            sb.Sql.Append(@"--查询店铺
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


            // dj_price is the depot's s_followpricestyc price for the style and color with d_type
            // 1, falling back to the style's x_price. Example: a depot with no such row and an
            // x_price of 199 puts that stock under dj_price 199, and all of its stock rows at that
            // price merge into one output row.
            sb.Sql.AppendLine(@"
select row_number() over (order by aa.depotid,aa.dj_price) as xuhao,
aa.depotid,
aa.depot_name,
aa.dj_price,
SUM(aa.k_num) AS k_num,SUM(aa.p_num) AS p_num  
into @@temptable
from(
select b.depotid,b.depot_name,
case when s.s_price is null then c.x_price else s.s_price end as dj_price,a.k_num,a.p_num
           from #temp_stock a
INNER JOIN #temp2 b ON a.depot_id=b.depot_id
INNER JOIN #temp4 c ON c.clothing_id = a.clothing_id
left join s_followpricestyc s(nolock) on(s.d_type=1 and s.depot_id=b.depot_id and s.style_id=c.style_id and s.color_id=c.color_id)
where 1 = 1 
");
            if (p.Get("filter_zero_nums").Value == "True")
            {
                sb.Sql.AppendLine(" AND (a.k_num!=0 OR a.p_num!=0)");
            }

            // The derived table aa is closed and grouped only when filter_dtype equals this exact
            // text, spaces included. Callers must pass that value for the batch to be complete.
            if (p.Get("filter_dtype").Value == "按店铺 + 定价汇总")
            {
                sb.Sql.AppendLine(") as aa GROUP BY aa.depotid,aa.depot_name,aa.dj_price order by aa.depotid,aa.dj_price;");
            }


            sb.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
            return sb.TableName;

        }

        /// <summary>
        /// Totals k_num and p_num per permitted depot, one row per depotid and depot_name, numbered
        /// in depotid order.
        /// </summary>
        public string QueryReportDepotGroup(DbReport db, DbArray data_size, CloudParamEntity p)
        {

            //查询
            SqlBuilderEntity sb = new SqlBuilderEntity(db);

            sb.AddPowerDepot(p);
            sb.AddPowerStyle(p);

            sb.Sql.AppendLine(@"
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


            sb.Sql.Append(@"--查询店铺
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


            sb.Sql.AppendLine(@"
select row_number() over (order by aa.depotid) as xuhao,
aa.depotid,
aa.depot_name,
SUM(aa.k_num) AS k_num,SUM(aa.p_num) AS p_num  
into @@temptable
from(
select b.depotid,b.depot_name,
a.k_num,a.p_num
           from #temp_stock a
INNER JOIN #temp2 b ON a.depot_id=b.depot_id
INNER JOIN #temp4 c ON c.clothing_id = a.clothing_id
left join s_followpricestyc s(nolock) on(s.d_type=1 and s.depot_id=b.depot_id and s.style_id=c.style_id and s.color_id=c.color_id)
where 1 = 1 
");
            if (p.Get("filter_zero_nums").Value == "True")
            {
                sb.Sql.AppendLine(" AND (a.k_num!=0 OR a.p_num!=0)");
            }


            // Unlike in QueryReportPriceGroup, the closing of aa and its grouping are appended
            // unconditionally here.
            sb.Sql.AppendLine(") as aa GROUP BY aa.depotid,aa.depot_name order by aa.depotid;");

            sb.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
            return sb.TableName;

        }

    }
}
