/*
 * Builds SQL Server report queries that total item quantities per receiving depot, style, color
 * and size from confirmed documents in a date range, then spread those totals into one column per
 * size. A staging method (QueryData_Rises or QueryData_Rises_Main) collects rows into a
 * builder-managed table and returns its name. QueryData_Size numbers the sizes in that table as
 * size1, size2 and so on. QueryData2 or QueryData then take the table name and that size list,
 * pivot each measure by size, sum per depot, style and color, attach master-data names, and return
 * the name of the table they write. The size list must come from the same staged table, because
 * the pivots rebuild the numbering in SQL while the column lists are taken from the C# array.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.NewCustomReport.DataAccess
{
   /// <summary>
   /// Holds no fields, so each call stands alone. Each call makes its own SqlBuilderEntity over the
   /// DbReport it is given, and calls are linked only by the table names they pass between them.
   /// </summary>
   public class DAIndentAnalysisRepot
    {
       #region 分析明细
       //获取visize
       public DbArray QueryData_Size(DbReport db, string temp1)
       {
           // ROW_NUMBER is ordered by b.showorder and then size_id, which is the same expression
           // used to build #temp_sizegroup in QueryData and QueryData2. If one copy changes and
           // the other does not, the labels stop lining up with the pivot columns.
           string sql = @"SELECT a.size_id,b.sizeid,'size'+CONVERT(VARCHAR(10),ROW_NUMBER() OVER(ORDER BY b.showorder,a.size_id)) AS sizegroup 
FROM " + temp1 + @" a
INNER JOIN dbo.b_size b (NOLOCK) ON a.size_id=b.id
GROUP BY a.size_id,b.sizeid,b.showorder;";

           // The SQL uses no parameters, so an empty anonymous object is passed. temp1 is spliced
           // into the text as a table name.
           return db.Query(sql, new
           {

           });
       }
       /// <summary>
       /// Stages confirmed u_quota lines and u_sell lines by sending depot, receiving depot, style,
       /// color and size. It returns the table the builder wrote, with one row per receiving depot,
       /// style, color and size. Only the phnums and fhnums inserts run here, so xqnums and k_nums
       /// stay 0 and d_type stays NULL. As a result, phcy and fhcy come out as the negatives of
       /// phnums and fhnums.
       /// </summary>
       public string QueryData_Rises(DbReport db, CloudParamEntity p)
       {
           // The AddPower calls run before any SQL is appended. The inserts below join #setdpt,
           // #getdpt and #sty, and no SQL in this method creates those tables.
           SqlBuilderEntity sbe = new SqlBuilderEntity(db);
           sbe.AddPowerSetdpt(p);
           sbe.AddPowerGetdpt(p);
           sbe.AddPowerDepot(p);
           sbe.AddPowerStyle(p);
           // Each measure gets its own insert into #temp1, with zeros in the other measure
           // columns, so that one final GROUP BY can merge them into a single row per key. The
           // DROP first clears a #temp1 left in the session by an earlier run, which CREATE TABLE
           // would otherwise reject.
           sbe.AppendLine(@"
IF OBJECT_ID('tempdb..#temp1') <> 0 DROP TABLE #temp1;
CREATE TABLE #temp1(
d_type varchar(50)
,setdepot_id varchar(50)
,getdepot_id varchar(50)
,style_id varchar(50)
,color_id varchar(50)
,size_id varchar(50)
,xqnums INT
,phnums INT
,fhnums INT
,k_nums INT
);");
           // Both inserts keep only documents with sure > 0 and lines with nonzero nums, each
           // filtered on its own sure_date with an inclusive BETWEEN. u_sell lines count only when
           // their cz_id matches a u_quota id. In the final select, the differences are taken
           // after summing. For example, phnums 7 and fhnums 4 give pfcy 3.
           sbe.AppendLine(string.Format(@"
--配货数
INSERT INTO #temp1(setdepot_id,getdepot_id,style_id,color_id,size_id,
xqnums,phnums,fhnums,k_nums)
SELECT
a.setdepot_id,a.depot_id AS getdepot_id,clo.style_id,clo.color_id,clo.size_id,0,SUM(sub.nums) AS phnums,0,0
FROM dbo.u_quota a
INNER JOIN dbo.u_quotasub sub ON a.id=sub.code
INNER JOIN dbo.b_clothing clo ON sub.clothing_id=clo.id
INNER JOIN #setdpt setdpt ON a.setdepot_id=setdpt.id
INNER JOIN #getdpt getdpt ON a.depot_id = getdpt.id
INNER JOIN #sty sty ON clo.style_id = sty.id
WHERE ISNULL(a.sure,0) > 0 AND ISNULL(sub.nums,0) <>0
AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY a.setdepot_id,a.depot_id,clo.style_id,clo.color_id,clo.size_id;

--发货数
INSERT INTO #temp1(setdepot_id,getdepot_id,style_id,color_id,size_id,
xqnums,phnums,fhnums,k_nums)
SELECT
a.setdepot_id,a.depot_id AS getdepot_id,clo.style_id,clo.color_id,clo.size_id,0,0,SUM(sub.nums) AS fhnums,0
FROM dbo.u_sell a
INNER JOIN dbo.u_sellsub sub ON a.id=sub.code
INNER JOIN dbo.b_clothing clo ON sub.clothing_id=clo.id
INNER JOIN #setdpt setdpt ON a.setdepot_id=setdpt.id
INNER JOIN #getdpt getdpt ON a.depot_id = getdpt.id
INNER JOIN #sty sty ON clo.style_id = sty.id
INNER JOIN dbo.u_quota q ON  a.cz_id=q.id
WHERE ISNULL(a.sure,0) > 0 AND ISNULL(sub.nums,0) <>0
AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY a.setdepot_id,a.depot_id,clo.style_id,clo.color_id,clo.size_id;

SELECT a.getdepot_id AS depot_id,a.style_id,a.color_id,a.size_id,
SUM(a.xqnums) AS xqnums,SUM(a.phnums) AS phnums,SUM(a.fhnums) AS fhnums,SUM(a.k_nums) AS k_nums,
SUM(a.xqnums) - SUM(a.phnums) AS phcy,SUM(a.xqnums) - SUM(a.fhnums) AS fhcy,SUM(a.phnums) - SUM(a.fhnums) AS pfcy
INTO @@temptable
FROM #temp1 a
GROUP BY a.getdepot_id,a.style_id,a.color_id,a.size_id;
"));
            // Only the two date parameters are bound. Both are read from p by name, and the SQL
            // refers to them as @filter_begdate and @filter_enddate.
            sbe.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
            // This is the table the builder substituted for @@temptable. Callers pass it to
            // QueryData_Size and QueryData2 as temp1.
            return sbe.TableName;
       }
       /// <summary>
       /// Turns the staged table from QueryData_Rises into one row per receiving depot, style and
       /// color. For each size label in arr_size it outputs phnums_, fhnums_ and pfcy_ columns,
       /// plus the three totals. The parameter p is not read here.
       /// </summary>
       public string QueryData2(DbReport db, string temp1, DbArray arr_size, CloudParamEntity p)
       {
           SqlBuilderEntity sbe = new SqlBuilderEntity(db);
           // This rebuilds the same size numbering as QueryData_Size inside the batch, so the
           // pivot can map each size_id to its label. The CTE copies phnums into phnums_total
           // before pivoting. PIVOT groups by every column it does not consume, so depot, style,
           // color, size_id and this total survive as row keys.
           sbe.AppendLine(@"
if object_id('tempdb..#temp_sizegroup') <> 0 drop table #temp_sizegroup;
SELECT a.size_id,b.sizeid,'size'+CONVERT(VARCHAR(10),ROW_NUMBER() OVER(ORDER BY b.showorder,a.size_id)) AS sizegroup 
INTO  #temp_sizegroup
FROM " + temp1 + @" a
INNER JOIN dbo.b_size b (NOLOCK) ON a.size_id=b.id
GROUP BY a.size_id,b.sizeid,b.showorder;
            IF OBJECT_ID('tempdb..#temp_pivot2') <> 0 DROP TABLE #temp_pivot2;
with sub as
(
SELECT a.depot_id,a.style_id,a.color_id,a.size_id,b.sizegroup,a.phnums,phnums as phnums_total 
FROM " + temp1 + @" a
INNER JOIN #temp_sizegroup b ON a.size_id=b.size_id
)
SELECT depot_id,style_id,color_id,size_id,a.phnums_total");
           // This emits one output column per label, renamed to the measure prefix, for example
           // size1 becomes phnums_size1.
           foreach (var item in arr_size)
           {
               sbe.AppendLine("," + item.GetString("sizegroup") + " AS phnums_" +
                   item.GetString("sizegroup"));
           }
           // The IN list must name exactly the labels in arr_size. A label missing from the list
           // is dropped from the pivot, and a listed label with no rows yields an all-NULL column.
           sbe.AppendLine(@"
INTO #temp_pivot2
FROM sub a
pivot(sum(phnums) for sizegroup in (");
           // IndexOf(item) == 0 marks the first label, which is written without a leading comma.
           // Every later label is prefixed with one.
           foreach (var item in arr_size)
           {
               if (arr_size.IndexOf(item) == 0)
               {
                   sbe.AppendLine(item.GetString("sizegroup"));
               }
               else
               {
                   sbe.AppendLine("," + item.GetString("sizegroup"));
               }
           }
           sbe.AppendLine(")) as a ;");

           // This repeats the phnums pivot for fhnums into #temp_pivot3. Because size_id is still
           // a row key, each pivot row has a value only in its own size's column. For example,
           // size1 with 3 and size2 with 5 give two rows: (3, NULL) and (NULL, 5).
           sbe.AppendLine(@"
            IF OBJECT_ID('tempdb..#temp_pivot3') <> 0 DROP TABLE #temp_pivot3;
with sub as
(
SELECT a.depot_id,a.style_id,a.color_id,a.size_id,b.sizegroup,a.fhnums,fhnums as fhnums_total 
FROM " + temp1 + @" a
INNER JOIN #temp_sizegroup b ON a.size_id=b.size_id
)
SELECT depot_id,style_id,color_id,size_id,a.fhnums_total");
           foreach (var item in arr_size)
           {
               sbe.AppendLine("," + item.GetString("sizegroup") + " AS fhnums_" +
                   item.GetString("sizegroup"));
           }
           sbe.AppendLine(@"
INTO #temp_pivot3
FROM sub a
pivot(sum(fhnums) for sizegroup in (");
           foreach (var item in arr_size)
           {
               if (arr_size.IndexOf(item) == 0)
               {
                   sbe.AppendLine(item.GetString("sizegroup"));
               }
               else
               {
                   sbe.AppendLine("," + item.GetString("sizegroup"));
               }
           }
           sbe.AppendLine(")) as a ;");

           // The same pivot pattern applied to pfcy, written to #temp_pivot7.
           sbe.AppendLine(@"
            IF OBJECT_ID('tempdb..#temp_pivot7') <> 0 DROP TABLE #temp_pivot7;
with sub as
(
SELECT a.depot_id,a.style_id,a.color_id,a.size_id,b.sizegroup,a.pfcy,pfcy as pfcy_total 
FROM " + temp1 + @" a
INNER JOIN #temp_sizegroup b ON a.size_id=b.size_id
)
SELECT depot_id,style_id,color_id,size_id,a.pfcy_total");
           foreach (var item in arr_size)
           {
               sbe.AppendLine("," + item.GetString("sizegroup") + " AS pfcy_" +
                   item.GetString("sizegroup"));
           }
           sbe.AppendLine(@"
INTO #temp_pivot7
FROM sub a
pivot(sum(pfcy) for sizegroup in (");
           foreach (var item in arr_size)
           {
               if (arr_size.IndexOf(item) == 0)
               {
                   sbe.AppendLine(item.GetString("sizegroup"));
               }
               else
               {
                   sbe.AppendLine("," + item.GetString("sizegroup"));
               }
           }
           sbe.AppendLine(")) as a ;");

           // The CTE joins the three pivots on depot, style, color and size_id. The staged table
           // has one row per such key, so each join matches one row. Grouping without size_id then
           // folds the per-size rows together. For example, (3, NULL) and (NULL, 5) sum to
           // phnums_size1 = 3 and phnums_size2 = 5.
           sbe.AppendLine(@"
WITH sub AS 
(
SELECT a.depot_id,a.style_id,a.color_id");
           // Column names like phnums_size1 appear in only one pivot table, so they can be left
           // unqualified here.
           foreach (var item in arr_size)
           {
               sbe.AppendLine(@",sum(phnums_" + item.GetString("sizegroup") + ") as phnums_" +
                   item.GetString("sizegroup") + ",sum(fhnums_" +
                   item.GetString("sizegroup") + ") as fhnums_" +
                   item.GetString("sizegroup") + ",sum(pfcy_" +
                   item.GetString("sizegroup") + ") as pfcy_" + item.GetString("sizegroup"));
           }

           // Each total is taken from the pivot that carries it. For example, sizes with 3 and 5
           // give a phnums_total of 8.
           sbe.AppendLine(@",sum(a.phnums_total) as phnums_total,sum(c.fhnums_total) as fhnums_total,sum(g.pfcy_total) as pfcy_total
FROM #temp_pivot2 a
INNER JOIN #temp_pivot3 c ON a.depot_id=c.depot_id AND a.style_id=c.style_id AND a.color_id=c.color_id AND a.size_id=c.size_id
INNER JOIN #temp_pivot7 g ON a.depot_id=g.depot_id AND a.style_id=g.style_id AND a.color_id=g.color_id AND a.size_id=g.size_id
GROUP BY a.depot_id,a.style_id,a.color_id
)");
           // xuhao numbers the output rows by depot code, area, style code and color code.
           sbe.AppendLine(@"
SELECT row_number() over(order by b.depotid,b.st_area,c.styleid,d.colorid) as xuhao,
b.depotid,b.s_name AS depot_name,b.st_area,
c.st_bd,c.styleid,c.s_name AS style_name,c.helpid,
d.colorid,d.colorname as color_name");

           // NULLIF turns a zero sum into NULL. A size that had no rows for a key is already NULL
           // after the pivot.
           foreach (var item in arr_size)
           {
               sbe.AppendLine(@",NULLIF(sum(phnums_" + item.GetString("sizegroup") + "),0) as phnums_" +
                   item.GetString("sizegroup") + ",NULLIF(sum(fhnums_" +
                   item.GetString("sizegroup") + "),0) as fhnums_" +
                   item.GetString("sizegroup") + ",NULLIF(sum(pfcy_" +
                   item.GetString("sizegroup") + "),0) as pfcy_" + item.GetString("sizegroup"));
           }

           // The inner joins to b_depot, b_style and b_color keep only keys whose ids exist in
           // those tables.
           sbe.AppendLine(@",NULLIF(sum(a.phnums_total),0) as phnums_total,NULLIF(sum(a.fhnums_total),0) as fhnums_total,NULLIF(sum(a.pfcy_total),0) as pfcy_total
INTO @@temptable
FROM sub a
INNER JOIN dbo.b_depot b (NOLOCK) ON a.depot_id=b.id
INNER JOIN dbo.b_style c (NOLOCK) ON a.style_id=c.id
INNER JOIN dbo.b_color d (NOLOCK) ON a.color_id=d.id");
           sbe.AppendLine(@"
GROUP BY b.depotid,b.s_name,b.st_area,
c.st_bd,c.styleid,c.s_name,c.helpid,
d.colorid,d.colorname");

           // No parameters are bound. Every input reaches the SQL as spliced text: the table name
           // and the size labels.
           sbe.Execute(new { });
           return sbe.TableName;
       }
       #endregion
       #region 分析报表
       /// <summary>
       /// Reduces a comma-separated list to its integer entries. Each entry is trimmed of spaces
       /// and single quotes before parsing. For example, " '0', 1,x" becomes "0,1". The result is
       /// placed inside the IN (...) filters of QueryData_Rises_Main.
       /// </summary>
       private static string SafeTypeList(string type)
       {
           // A null or empty type is returned unchanged, without splitting.
           if (string.IsNullOrEmpty(type))
           {
               return type;
           }
           // Spaces are trimmed on both sides of the quote trim, so forms like ' 1 ' and " '2' "
           // both reduce to a bare number. Any entry that int.TryParse rejects is dropped.
           var ids = type.Split(',')
               .Select(t => t.Trim().Trim('\'').Trim())
               .Where(t => { int n; return int.TryParse(t, out n); });
           return string.Join(",", ids);
       }
       /// <summary>
       /// Stages four measures per d_type, sending depot, receiving depot, style, color and size.
       /// xqnums comes from u_indent lines, phnums from u_quota, fhnums from u_sell, and k_nums
       /// from view_b_stock. The d_type filter comes from type after SafeTypeList. The quota and
       /// sell arguments are not read in this body.
       /// </summary>
       public string QueryData_Rises_Main(DbReport db, CloudParamEntity p,int quota ,int sell,string type)
       {
           SqlBuilderEntity sbe = new SqlBuilderEntity(db);
           sbe.AddPowerSetdpt(p);
           sbe.AddPowerGetdpt(p);
           sbe.AddPowerDepot(p);
           sbe.AddPowerStyle(p);
           // The same #temp1 layout as QueryData_Rises. Here the d_type column is filled with a
           // text label instead of being left NULL.
           sbe.AppendLine(@"
IF OBJECT_ID('tempdb..#temp1') <> 0 DROP TABLE #temp1;
CREATE TABLE #temp1(
d_type varchar(50)
,setdepot_id varchar(50)
,getdepot_id varchar(50)
,style_id varchar(50)
,color_id varchar(50)
,size_id varchar(50)
,xqnums INT
,phnums INT
,fhnums INT
,k_nums INT
);");
           // The CASE maps d_type codes 0, 1 and 2 to labels, so any other code gives a NULL
           // d_type. u_quota finds its d_type through u_indent via cz_id, and u_sell goes through
           // u_quota and then u_indent. This means shipments and quotas count only when that chain
           // resolves. The stock insert adds view_b_stock.k_num at the sending depot for each
           // indent line's clothing. For example, xqnums 10, phnums 7 and fhnums 4 give phcy 3,
           // fhcy 6 and pfcy 3.
           sbe.AppendLine(string.Format(@"
--需求数
INSERT INTO #temp1(d_type,setdepot_id,getdepot_id,style_id,color_id,size_id,
xqnums,phnums,fhnums,k_nums)
SELECT
(CASE WHEN a.d_type=0 then '订货' when a.d_type=1 then '补货'when a.d_type=2 then '铺货' END) AS d_type,a.setdepot_id,a.depot_id AS getdepot_id,clo.style_id,clo.color_id,clo.size_id,SUM(sub.nums) AS xqnums,0,0,0
FROM dbo.u_indent a
INNER JOIN dbo.u_indentsub sub ON a.id=sub.code
INNER JOIN dbo.b_clothing clo ON sub.clothing_id=clo.id
INNER JOIN #setdpt setdpt ON a.setdepot_id=setdpt.id
INNER JOIN #getdpt getdpt ON a.depot_id = getdpt.id
INNER JOIN #sty sty ON clo.style_id = sty.id
WHERE a.d_type IN({0}) AND ISNULL(a.sure,0) > 0 AND ISNULL(sub.nums,0) <>0
AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY a.d_type,a.setdepot_id,a.depot_id,clo.style_id,clo.color_id,clo.size_id;

--配货数
INSERT INTO #temp1(d_type,setdepot_id,getdepot_id,style_id,color_id,size_id,
xqnums,phnums,fhnums,k_nums)
SELECT
(CASE WHEN i.d_type=0 then '订货' when i.d_type=1 then '补货'when i.d_type=2 then '铺货' END) AS d_type,a.setdepot_id,a.depot_id AS getdepot_id,clo.style_id,clo.color_id,clo.size_id,0,SUM(sub.nums) AS phnums,0,0
FROM dbo.u_quota a
INNER JOIN dbo.u_quotasub sub ON a.id=sub.code
INNER JOIN dbo.b_clothing clo ON sub.clothing_id=clo.id
INNER JOIN #setdpt setdpt ON a.setdepot_id=setdpt.id
INNER JOIN #getdpt getdpt ON a.depot_id = getdpt.id
INNER JOIN #sty sty ON clo.style_id = sty.id
INNER JOIN dbo.u_indent i ON  a.cz_id=i.id
WHERE ISNULL(a.sure,0) > 0 AND i.d_type IN({0}) AND ISNULL(sub.nums,0) <>0
AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY i.d_type,a.setdepot_id,a.depot_id,clo.style_id,clo.color_id,clo.size_id;

--发货数
INSERT INTO #temp1(d_type,setdepot_id,getdepot_id,style_id,color_id,size_id,
xqnums,phnums,fhnums,k_nums)
SELECT
(CASE WHEN i.d_type=0 then '订货' when i.d_type=1 then '补货'when i.d_type=2 then '铺货' END) AS d_type,a.setdepot_id,a.depot_id AS getdepot_id,clo.style_id,clo.color_id,clo.size_id,0,0,SUM(sub.nums) AS fhnums,0
FROM dbo.u_sell a
INNER JOIN dbo.u_sellsub sub ON a.id=sub.code
INNER JOIN dbo.b_clothing clo ON sub.clothing_id=clo.id
INNER JOIN #setdpt setdpt ON a.setdepot_id=setdpt.id
INNER JOIN #getdpt getdpt ON a.depot_id = getdpt.id
INNER JOIN #sty sty ON clo.style_id = sty.id
INNER JOIN dbo.u_quota q ON  a.cz_id=q.id
INNER JOIN dbo.u_indent i ON  q.cz_id=i.id
WHERE ISNULL(a.sure,0) > 0 AND i.d_type IN({0}) AND ISNULL(sub.nums,0) <>0
AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY i.d_type,a.setdepot_id,a.depot_id,clo.style_id,clo.color_id,clo.size_id;

--可配数
INSERT INTO #temp1(d_type,setdepot_id,getdepot_id,style_id,color_id,size_id,
xqnums,phnums,fhnums,k_nums)
SELECT
(CASE WHEN a.d_type=0 then '订货' when a.d_type=1 then '补货'when a.d_type=2 then '铺货' END) AS d_type,a.setdepot_id,a.depot_id AS getdepot_id,clo.style_id,clo.color_id,clo.size_id,0,0,0,SUM(s.k_num) AS k_nums
FROM dbo.u_indent a
INNER JOIN dbo.u_indentsub sub ON a.id=sub.code
INNER JOIN dbo.b_clothing clo ON sub.clothing_id=clo.id
INNER JOIN #setdpt setdpt ON a.setdepot_id=setdpt.id
INNER JOIN #getdpt getdpt ON a.depot_id = getdpt.id
INNER JOIN #sty sty ON clo.style_id = sty.id
INNER JOIN dbo.view_b_stock s ON  a.setdepot_id=s.depot_id AND sub.clothing_id=s.clothing_id
WHERE ISNULL(a.sure,0) > 0 AND a.d_type IN({0}) 
AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate AND ISNULL(s.k_num,0) <>0
GROUP BY a.d_type,a.setdepot_id,a.depot_id,clo.style_id,clo.color_id,clo.size_id;

SELECT a.d_type,a.getdepot_id AS depot_id,a.style_id,a.color_id,a.size_id,
SUM(a.xqnums) AS xqnums,SUM(a.phnums) AS phnums,SUM(a.fhnums) AS fhnums,SUM(a.k_nums) AS k_nums,
SUM(a.xqnums) - SUM(a.phnums) AS phcy,SUM(a.xqnums) - SUM(a.fhnums) AS fhcy,SUM(a.phnums) - SUM(a.fhnums) AS pfcy
INTO @@temptable
FROM #temp1 a
GROUP BY a.d_type,a.getdepot_id,a.style_id,a.color_id,a.size_id;
", SafeTypeList(type)));
           // The date bounds are bound as parameters. The d_type list was already formatted into
           // the SQL text through {0}.
           sbe.Execute(new
           {
               filter_begdate = p.Get("filter_begdate").Value,
               filter_enddate = p.Get("filter_enddate").Value
           });
           return sbe.TableName;
       }
       /// <summary>
       /// Works like QueryData2, but keeps d_type as a key and pivots seven measures: xqnums,
       /// phnums, fhnums, k_nums (as stock_), phcy, fhcy and pfcy. It reads d_type, which only the
       /// QueryData_Rises_Main output carries. The parameter p is not read.
       /// </summary>
       public string QueryData(DbReport db, string temp1, DbArray arr_size, CloudParamEntity p)
       {
           SqlBuilderEntity sbe = new SqlBuilderEntity(db);
           // Every pivot here carries d_type alongside depot, style, color and size_id, so the
           // later joins and grouping stay split by d_type.
           sbe.AppendLine(@"
if object_id('tempdb..#temp_sizegroup') <> 0 drop table #temp_sizegroup;
SELECT a.size_id,b.sizeid,'size'+CONVERT(VARCHAR(10),ROW_NUMBER() OVER(ORDER BY b.showorder,a.size_id)) AS sizegroup 
INTO  #temp_sizegroup
FROM " + temp1 + @" a
INNER JOIN dbo.b_size b (NOLOCK) ON a.size_id=b.id
GROUP BY a.size_id,b.sizeid,b.showorder;
--需求数
IF OBJECT_ID('tempdb..#temp_pivot1') <> 0 DROP TABLE #temp_pivot1;
with sub as
(
SELECT a.d_type,a.depot_id,a.style_id,a.color_id,a.size_id,b.sizegroup,a.xqnums,xqnums as xqnums_total 
FROM " + temp1 + @" a
INNER JOIN #temp_sizegroup b ON a.size_id=b.size_id
)
SELECT d_type,depot_id,style_id,color_id,size_id,xqnums_total");
           // This produces xqnums_size1, xqnums_size2 and so on, one per label in arr_size, in
           // array order.
           foreach (var item in arr_size)
           {
               sbe.AppendLine("," + item.GetString("sizegroup") + " AS xqnums_" +
                   item.GetString("sizegroup"));
           }
           sbe.AppendLine(@"
INTO #temp_pivot1
FROM sub a
pivot(sum(xqnums) for sizegroup in (");
           // Same first-label rule as the other IN lists: no comma before index 0.
           foreach (var item in arr_size)
           {
               if (arr_size.IndexOf(item) == 0)
               {
                   sbe.AppendLine(item.GetString("sizegroup"));
               }
               else
               {
                   sbe.AppendLine("," + item.GetString("sizegroup"));
               }
           }
           sbe.AppendLine(")) as a ");
           sbe.AppendLine(@"
            IF OBJECT_ID('tempdb..#temp_pivot2') <> 0 DROP TABLE #temp_pivot2;
with sub as
(
SELECT a.d_type,a.depot_id,a.style_id,a.color_id,a.size_id,b.sizegroup,a.phnums,phnums as phnums_total 
FROM " + temp1 + @" a
INNER JOIN #temp_sizegroup b ON a.size_id=b.size_id
)
SELECT d_type,depot_id,style_id,color_id,size_id,a.phnums_total");
           foreach (var item in arr_size)
           {
               sbe.AppendLine("," + item.GetString("sizegroup") + " AS phnums_" +
                   item.GetString("sizegroup"));
           }
           sbe.AppendLine(@"
INTO #temp_pivot2
FROM sub a
pivot(sum(phnums) for sizegroup in (");
           foreach (var item in arr_size)
           {
               if (arr_size.IndexOf(item) == 0)
               {
                   sbe.AppendLine(item.GetString("sizegroup"));
               }
               else
               {
                   sbe.AppendLine("," + item.GetString("sizegroup"));
               }
           }
           sbe.AppendLine(")) as a ;");


           sbe.AppendLine(@"
            IF OBJECT_ID('tempdb..#temp_pivot3') <> 0 DROP TABLE #temp_pivot3;
with sub as
(
SELECT a.d_type,a.depot_id,a.style_id,a.color_id,a.size_id,b.sizegroup,a.fhnums,fhnums as fhnums_total 
FROM " + temp1 + @" a
INNER JOIN #temp_sizegroup b ON a.size_id=b.size_id
)
SELECT d_type,depot_id,style_id,color_id,size_id,a.fhnums_total");
           foreach (var item in arr_size)
           {
               sbe.AppendLine("," + item.GetString("sizegroup") + " AS fhnums_" +
                   item.GetString("sizegroup"));
           }
           sbe.AppendLine(@"
INTO #temp_pivot3
FROM sub a
pivot(sum(fhnums) for sizegroup in (");
           foreach (var item in arr_size)
           {
               if (arr_size.IndexOf(item) == 0)
               {
                   sbe.AppendLine(item.GetString("sizegroup"));
               }
               else
               {
                   sbe.AppendLine("," + item.GetString("sizegroup"));
               }
           }
           sbe.AppendLine(")) as a ;");

           // In the stock pivot, k_nums is renamed to stock_ and stock_total, and the later stages
           // read those names.
           sbe.AppendLine(@"
            IF OBJECT_ID('tempdb..#temp_pivot4') <> 0 DROP TABLE #temp_pivot4;
with sub as
(
SELECT a.d_type,a.depot_id,a.style_id,a.color_id,a.size_id,b.sizegroup,a.k_nums,k_nums as stock_total 
FROM " + temp1 + @" a
INNER JOIN #temp_sizegroup b ON a.size_id=b.size_id
)
SELECT d_type,depot_id,style_id,color_id,size_id,a.stock_total");
           foreach (var item in arr_size)
           {
               sbe.AppendLine("," + item.GetString("sizegroup") + " AS stock_" +
                   item.GetString("sizegroup"));
           }
           sbe.AppendLine(@"
INTO #temp_pivot4
FROM sub a
pivot(sum(k_nums) for sizegroup in (");
           foreach (var item in arr_size)
           {
               if (arr_size.IndexOf(item) == 0)
               {
                   sbe.AppendLine(item.GetString("sizegroup"));
               }
               else
               {
                   sbe.AppendLine("," + item.GetString("sizegroup"));
               }
           }
           sbe.AppendLine(")) as a ;");

           // The phcy and fhcy pivots copy differences that were already computed per key in the
           // staged table. Pivoting does not recompute them.
           sbe.AppendLine(@"
            IF OBJECT_ID('tempdb..#temp_pivot5') <> 0 DROP TABLE #temp_pivot5;
with sub as
(
SELECT a.d_type,a.depot_id,a.style_id,a.color_id,a.size_id,b.sizegroup,a.phcy,phcy as phcy_total 
FROM " + temp1 + @" a
INNER JOIN #temp_sizegroup b ON a.size_id=b.size_id
)
SELECT d_type,depot_id,style_id,color_id,size_id,a.phcy_total");
           foreach (var item in arr_size)
           {
               sbe.AppendLine("," + item.GetString("sizegroup") + " AS phcy_" +
                   item.GetString("sizegroup"));
           }
           sbe.AppendLine(@"
INTO #temp_pivot5
FROM sub a
pivot(sum(phcy) for sizegroup in (");
           foreach (var item in arr_size)
           {
               if (arr_size.IndexOf(item) == 0)
               {
                   sbe.AppendLine(item.GetString("sizegroup"));
               }
               else
               {
                   sbe.AppendLine("," + item.GetString("sizegroup"));
               }
           }
           sbe.AppendLine(")) as a ;");

           sbe.AppendLine(@"
            IF OBJECT_ID('tempdb..#temp_pivot6') <> 0 DROP TABLE #temp_pivot6;
with sub as
(
SELECT a.d_type,a.depot_id,a.style_id,a.color_id,a.size_id,b.sizegroup,a.fhcy,fhcy as fhcy_total 
FROM " + temp1 + @" a
INNER JOIN #temp_sizegroup b ON a.size_id=b.size_id
)
SELECT d_type,depot_id,style_id,color_id,size_id,a.fhcy_total");
           foreach (var item in arr_size)
           {
               sbe.AppendLine("," + item.GetString("sizegroup") + " AS fhcy_" +
                   item.GetString("sizegroup"));
           }
           sbe.AppendLine(@"
INTO #temp_pivot6
FROM sub a
pivot(sum(fhcy) for sizegroup in (");
           foreach (var item in arr_size)
           {
               if (arr_size.IndexOf(item) == 0)
               {
                   sbe.AppendLine(item.GetString("sizegroup"));
               }
               else
               {
                   sbe.AppendLine("," + item.GetString("sizegroup"));
               }
           }
           sbe.AppendLine(")) as a ;");


           sbe.AppendLine(@"
            IF OBJECT_ID('tempdb..#temp_pivot7') <> 0 DROP TABLE #temp_pivot7;
with sub as
(
SELECT a.d_type,a.depot_id,a.style_id,a.color_id,a.size_id,b.sizegroup,a.pfcy,pfcy as pfcy_total 
FROM " + temp1 + @" a
INNER JOIN #temp_sizegroup b ON a.size_id=b.size_id
)
SELECT d_type,depot_id,style_id,color_id,size_id,a.pfcy_total");
           foreach (var item in arr_size)
           {
               sbe.AppendLine("," + item.GetString("sizegroup") + " AS pfcy_" +
                   item.GetString("sizegroup"));
           }
           sbe.AppendLine(@"
INTO #temp_pivot7
FROM sub a
pivot(sum(pfcy) for sizegroup in (");
           foreach (var item in arr_size)
           {
               if (arr_size.IndexOf(item) == 0)
               {
                   sbe.AppendLine(item.GetString("sizegroup"));
               }
               else
               {
                   sbe.AppendLine("," + item.GetString("sizegroup"));
               }
           }
           sbe.AppendLine(")) as a ;");

           // The CTE sums seven measures per size label, grouped by d_type, depot, style and
           // color. This folds each size's row into one row per color.
           sbe.AppendLine(@"
WITH sub AS 
(
SELECT a.d_type,a.depot_id,a.style_id,a.color_id");
           foreach (var item in arr_size)
           {
               sbe.AppendLine(@",sum(xqnums_" + item.GetString("sizegroup") + ") as xqnums_" +
                   item.GetString("sizegroup") + ",sum(phnums_" +
                   item.GetString("sizegroup") + ") as phnums_" +
                   item.GetString("sizegroup") + ",sum(fhnums_" +
                   item.GetString("sizegroup") + ") as fhnums_" +
                   item.GetString("sizegroup") + ",sum(stock_" +
                   item.GetString("sizegroup") + ") as stock_" +
                   item.GetString("sizegroup") + ",sum(phcy_" +
                   item.GetString("sizegroup") + ") as phcy_" +
                   item.GetString("sizegroup") + ",sum(fhcy_" +
                   item.GetString("sizegroup") + ") as fhcy_" +
                   item.GetString("sizegroup") + ",sum(pfcy_" +
                   item.GetString("sizegroup") + ") as pfcy_" +
                    item.GetString("sizegroup") 
                   );
           }

           // All seven pivots are joined on the same five-part key. Each comes from the same
           // staged rows joined to #temp_sizegroup, so each join matches one row, and each total
           // is summed from the pivot that holds it.
           sbe.AppendLine(@",sum(a.xqnums_total) as xqnums_total,sum(b.phnums_total) as phnums_total,sum(c.fhnums_total) as fhnums_total,sum(d.stock_total) as stock_total,sum(e.phcy_total) as phcy_total,sum(f.fhcy_total) as fhcy_total,sum(g.pfcy_total) as pfcy_total
FROM #temp_pivot1 a
INNER JOIN #temp_pivot2 b ON a.d_type=b.d_type AND a.depot_id=b.depot_id AND a.style_id=b.style_id AND a.color_id=b.color_id AND a.size_id=b.size_id
INNER JOIN #temp_pivot3 c ON a.d_type=c.d_type AND a.depot_id=c.depot_id AND a.style_id=c.style_id AND a.color_id=c.color_id AND a.size_id=c.size_id
INNER JOIN #temp_pivot4 d ON a.d_type=d.d_type AND a.depot_id=d.depot_id AND a.style_id=d.style_id AND a.color_id=d.color_id AND a.size_id=d.size_id
INNER JOIN #temp_pivot5 e ON a.d_type=e.d_type AND a.depot_id=e.depot_id AND a.style_id=e.style_id AND a.color_id=e.color_id AND a.size_id=e.size_id
INNER JOIN #temp_pivot6 f ON a.d_type=f.d_type AND a.depot_id=f.depot_id AND a.style_id=f.style_id AND a.color_id=f.color_id AND a.size_id=f.size_id
INNER JOIN #temp_pivot7 g ON a.d_type=g.d_type AND a.depot_id=g.depot_id AND a.style_id=g.style_id AND a.color_id=g.color_id AND a.size_id=g.size_id
GROUP BY a.d_type,a.depot_id,a.style_id,a.color_id
)");
           // d_type is placed after area in the row order, so one depot's rows are listed by
           // d_type label before style and color.
           sbe.AppendLine(@"
SELECT row_number() over(order by b.depotid,b.st_area,a.d_type,c.styleid,d.colorid) as xuhao,
a.d_type,
b.depotid,b.s_name AS depot_name,b.st_area,
c.st_bd,c.styleid,c.s_name AS style_name,c.helpid,
d.colorid,d.colorname as color_name");
           // This emits seven NULLIF columns per size label, in the same order as the CTE, so each
           // label adds seven output columns.
           foreach (var item in arr_size)
           {


               sbe.AppendLine(@",NULLIF(sum(xqnums_" + item.GetString("sizegroup") + "),0) as xqnums_" +
                   item.GetString("sizegroup") + ",NULLIF(sum(phnums_" +
                   item.GetString("sizegroup") + "),0) as phnums_" +
                   item.GetString("sizegroup") + ",NULLIF(sum(fhnums_" +
                   item.GetString("sizegroup") + "),0) as fhnums_" +
                   item.GetString("sizegroup") + ",NULLIF(sum(stock_" +
                   item.GetString("sizegroup") + "),0) as stock_" +
                   item.GetString("sizegroup") + ",NULLIF(sum(phcy_" +
                   item.GetString("sizegroup") + "),0) as phcy_" +
                   item.GetString("sizegroup") + ",NULLIF(sum(fhcy_" +
                   item.GetString("sizegroup") + "),0) as fhcy_" +
                   item.GetString("sizegroup") + ",NULLIF(sum(pfcy_" +
                   item.GetString("sizegroup") + "),0) as pfcy_" + item.GetString("sizegroup")
                   );
           }
           // Zero totals become NULL, the same as the per-size columns.
           sbe.AppendLine(@",NULLIF(sum(a.xqnums_total),0) as xqnums_total,NULLIF(sum(a.phnums_total),0) as phnums_total,NULLIF(sum(a.fhnums_total),0) as fhnums_total,NULLIF(sum(a.stock_total),0) as stock_total,NULLIF(sum(a.phcy_total),0) as phcy_total,NULLIF(sum(a.fhcy_total),0) as fhcy_total,NULLIF(sum(a.pfcy_total),0) as pfcy_total
INTO @@temptable
FROM sub a
INNER JOIN dbo.b_depot b (NOLOCK) ON a.depot_id=b.id
INNER JOIN dbo.b_style c (NOLOCK) ON a.style_id=c.id
INNER JOIN dbo.b_color d (NOLOCK) ON a.color_id=d.id");
           sbe.AppendLine(@"
GROUP BY a.d_type,b.depotid,b.s_name,b.st_area,
c.st_bd,c.styleid,c.s_name,c.helpid,
d.colorid,d.colorname");

           // No parameters are needed. The returned name is the table the builder put in place of
           // @@temptable.
           sbe.Execute(new { });
           return sbe.TableName;
       }
       #endregion
    }
}
