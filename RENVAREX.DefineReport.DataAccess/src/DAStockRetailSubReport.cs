/*
 * Builds and runs T-SQL scripts for a report that sets stock against retail sales size by size.
 * Each public method appends SQL text to a builder or a plain string, then either executes it into
 * a result table and returns that table's name, or returns rows. The pivot path runs in steps:
 * QueryData_Rises_Main writes stock and sales per depot, style, color and size;
 * QueryData_Rises_SizeGroup labels each size of a size group size1, size2 and so on;
 * QueryData_SizeNumber finds the highest label; QueryData_Rises_Pivot1 takes those two table names
 * and that number and spreads the figures into stockN and retailN columns. The flat path has the
 * size-list methods return size_id and sizeid rows, which QueryData1 and Query_WeekData1 turn into
 * one SUM(CASE) column per size. Within one script, temp tables such as #dpt, #sty, #cloth and
 * #temp1 carry data from step to step, and the parameters filter_zt_visible, filter_kc,
 * filter_noretail_visible and filter_dtype decide which SQL pieces are appended.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using System.Data;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// Holds no fields, so each method starts from a fresh SqlBuilderEntity, StringBuilder or
    /// string, and nothing carries between calls in C#. The only link between methods is a result
    /// table name that one call returns and another takes as temp1 or temp2. Every filter comes
    /// from CloudParamEntity by key. Some methods compare a flag with an exact string and others
    /// read it with AsBoolean, so the same key can be tested two ways.
    /// </summary>
    public class DAStockRetailSubReport
    {
        /// <summary>
        /// 查询数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string QueryData_Rises_Main(DbReport db, CloudParamEntity p)
        {
            // The builder collects the script piece by piece through AppendLine, and nothing
            // reaches the database until Execute near the end, so each branch below only decides
            // which text goes in. The final SELECT writes INTO @@temptable, and the returned name
            // is what QueryData_Rises_SizeGroup and QueryData_Rises_Pivot1 later read as temp1.
            // That table has the columns rptsizegrp_id, depot_id, style_id, color_id, size_id,
            // size_order, k_nums and retail_nums.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // The script below joins #dpt and #sty, which these two calls are expected to create.
            // Skipping either call leaves the joins pointing at tables that do not exist.
            sql.AddPowerDepot(p);
            sql.AddPowerStyle(p);
            // #cloth narrows b_clothing to the allowed styles once, so every later step joins this
            // smaller set. Both temp tables are dropped first because a name left from an earlier
            // run in the same session would make SELECT INTO or CREATE fail.
            sql.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#cloth')<>0 DROP TABLE #cloth;
SELECT a.id AS clothing_id,a.style_id,a.color_id,a.size_id
INTO #cloth
FROM dbo.b_clothing AS a (NOLOCK)
INNER JOIN #sty AS b ON a.style_id = b.id

IF OBJECT_ID('tempdb..#temp1') <> 0 DROP TABLE #temp1
CREATE TABLE #temp1(depot_id BIGINT,style_id BIGINT,color_id BIGINT,size_id BIGINT,k_nums INT,retail_nums INT)");
            // Retail rows go in before any stock rows, and this order matters. The optional EXISTS
            // filter on stock reads #temp1 and can only see sales that are already in it. Retail
            // rows leave k_nums NULL, and stock rows later leave retail_nums NULL.
            sql.AppendLine(@"
INSERT INTO #temp1(depot_id,style_id,color_id,size_id,retail_nums)
SELECT a.depot_id,t2.style_id,t2.color_id,t2.size_id,SUM(b.nums) AS retail_nums
FROM dbo.u_retail AS a (NOLOCK)
INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id = b.code 
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #cloth AS t2 ON b.clothing_id = t2.clothing_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY a.depot_id,t2.style_id,t2.color_id,t2.size_id;");
            // filter_zt_visible is compared with the string "False". Any other value, including an
            // empty one, takes the ledger branch in the else part, which includes goods in
            // transit.
            if (p.Get("filter_zt_visible").Value == "False")
            {
                // filter_kc chooses the stock column: k_num for "目前库存" and p_num for "可配库存". The
                // two ifs are independent, so a value matching neither inserts no stock rows at
                // all.
                if (p.Get("filter_kc").Value == "目前库存")
                {
                    // WHERE 1 = 1 leaves an open clause, so the optional AND EXISTS below can be
                    // appended without checking whether a WHERE is already there. The SUM is
                    // aliased retail_nums, but INSERT maps columns by position, so the value lands
                    // in k_nums as the column list says. This text has no GROUP BY and no
                    // semicolon; the statement stays open until the GROUP BY appended further
                    // down.
                    sql.AppendLine(@"
INSERT INTO #temp1(depot_id,style_id,color_id,size_id,k_nums)
SELECT a.depot_id,t2.style_id,t2.color_id,t2.size_id,SUM(a.k_num) AS retail_nums
FROM dbo.b_stock AS a (NOLOCK)
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #cloth AS t2 ON a.clothing_id = t2.clothing_id
WHERE 1 = 1"); }
                // Appends the same INSERT as above with p_num in place of k_num. Both variants
                // fill k_nums, so later steps cannot tell which stock column was chosen; only the
                // column the user picked reaches the report.
                if (p.Get("filter_kc").Value == "可配库存")
                {
                    sql.AppendLine(@"
INSERT INTO #temp1(depot_id,style_id,color_id,size_id,k_nums)
SELECT a.depot_id,t2.style_id,t2.color_id,t2.size_id,SUM(a.p_num) AS retail_nums
FROM dbo.b_stock AS a (NOLOCK)
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #cloth AS t2 ON a.clothing_id = t2.clothing_id
WHERE 1 = 1");
                }
                // The stock rows for one depot, style, color and size are kept only if that same
                // key has non-zero sales in #temp1. The match here is at size level.
                if (p.Get("filter_noretail_visible").Value == "False" && (p.Get("filter_kc").Value == "目前库存" || p.Get("filter_kc").Value == "可配库存"))
                {
                    // The text starts with AND and attaches to the WHERE 1 = 1 of the stock INSERT
                    // just appended. It reads t2, the #cloth alias of that INSERT, so it only fits
                    // after one of the two stock SELECTs. The filter_kc test in the condition
                    // above makes sure one of them was added.
                    sql.AppendLine(@"
AND EXISTS(SELECT 1 
FROM #temp1 AS k 
WHERE k.depot_id = a.depot_id AND k.style_id = t2.style_id 
AND k.color_id = t2.color_id AND k.size_id = t2.size_id AND ISNULL(k.retail_nums,0) != 0)");
                }
                // One GROUP BY closes whichever stock SELECT was appended above, so it has to
                // follow the optional EXISTS line.
                if (p.Get("filter_kc").Value == "目前库存" || p.Get("filter_kc").Value == "可配库存")
                {
                    sql.AppendLine("GROUP BY a.depot_id,t2.style_id,t2.color_id,t2.size_id;");
                }
            }
            else
            {
                // Stock at the end date is rebuilt from the ledger. SUM(io_type * nums) gives a
                // signed balance over every byjxc record up to @filter_enddate. For example,
                // records of +10 and -3 give 7.
                sql.AppendLine(@"
IF OBJECT_ID('tempdb..#jschz') <> 0 DROP TABLE #jschz;
SELECT a.depot_id,t2.style_id,t2.color_id,t2.size_id,SUM(a.io_type * a.nums) AS qm_kc
INTO #jschz
FROM dbo.b_stock_records AS a
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #cloth AS t2 ON a.clothing_id = t2.clothing_id
WHERE a.byjxc = 1 AND a.sure_date <= @filter_enddate
GROUP BY a.depot_id,t2.style_id,t2.color_id,t2.size_id;
 
--计算在途
INSERT INTO #jschz(depot_id,style_id,color_id,size_id,qm_kc)
SELECT a.depot_id,t2.style_id,t2.color_id,t2.size_id,SUM(a.nums) AS qm_kc
FROM dbo.b_stock_transport AS a
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #cloth AS t2 ON a.clothing_id = t2.clothing_id
WHERE a.sure_date <= @filter_enddate AND (a.get_sure = 0 OR a.getsure_date > @filter_enddate)
GROUP BY a.depot_id,t2.style_id,t2.color_id,t2.size_id;

INSERT INTO #temp1(depot_id,style_id,color_id,size_id,k_nums)
SELECT a.depot_id,a.style_id,a.color_id,a.size_id,SUM(ISNULL(a.qm_kc, 0)) AS k_nums
FROM #jschz AS a
WHERE 1 = 1");
                // The same size-level sales filter as the non-transit branch, but it is checked
                // against the #jschz keys.
                if (p.Get("filter_noretail_visible").Value == "False")
                {
                    sql.AppendLine(@"
AND EXISTS(SELECT 1 
FROM #temp1 AS k 
WHERE k.depot_id = a.depot_id AND k.style_id = a.style_id 
AND k.color_id = a.color_id AND k.size_id = a.size_id AND ISNULL(k.retail_nums,0) != 0)");
                }
                    // The GROUP BY folds the ledger row and the transit row for the same key into
                    // one k_nums value: a ledger balance of 7 and an open transit of 3 give 10.
                    // The text ends without a semicolon, which T-SQL accepts, because the SELECT
                    // appended next starts a new statement.
                    sql.AppendLine("GROUP BY a.depot_id,a.style_id,a.color_id,a.size_id");

            }
            // Retail and stock rows for one key are merged into one row here by summing. b_style
            // supplies rptsizegrp_id and b_size supplies size_order, which the pivot needs. Keys
            // with no style or size record drop out because of the inner joins.
            sql.AppendLine(@"
SELECT b.rptsizegrp_id,a.depot_id,a.style_id,a.color_id,a.size_id,c.showorder AS size_order,SUM(a.k_nums) AS k_nums,SUM(a.retail_nums) AS retail_nums
INTO @@temptable
FROM #temp1 a
INNER JOIN dbo.b_style b ON b.id = a.style_id
INNER JOIN dbo.b_size c ON c.id = a.size_id
GROUP BY b.rptsizegrp_id,a.depot_id,a.style_id,a.color_id,a.size_id,b.id,c.showorder");
            // Only the two date parameters are bound. Everything else in the script is fixed text.
            sql.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
            // The returned name points at the table written by the final SELECT. It has one row
            // per depot, style, color and size, with k_nums NULL when a key had only sales and
            // retail_nums NULL when it had only stock, since SUM over nothing but NULLs gives
            // NULL.
            return sql.TableName;
        }


        /// <summary>
        /// 查询尺码组
        /// </summary>
        /// <param name="db"></param>
        /// <param name="temp1"></param>
        /// <param name="p"></param>
        public string QueryData_Rises_SizeGroup(DbReport db, string temp1, CloudParamEntity p)
        {
            // Maps each size of every size group found in temp1 to a label sizeN, numbered from 1
            // inside each group by showorder and then sizeid. Example: a group whose sizes have
            // showorder 1, 2 and 3 gets size1, size2 and size3, and a second group starts again at
            // size1. The pivot joins these labels back to temp1 on rptsizegrp_id and size_id, so
            // these labels decide which column each quantity lands in.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.AddPowerDepot(p);
            sql.AddPowerStyle(p);
            // Only the size groups that actually occur in temp1 are expanded. A size group's
            // numbering restarts at 1, so the same label can mean different sizes in different
            // groups.
            sql.AppendLine(@"
SELECT a.rptsizegrp_id,d.id AS size_id,'size'+CAST(ROW_NUMBER() OVER(PARTITION BY rptsizegrp_id ORDER BY rptsizegrp_id,d.showorder,d.sizeid) AS VARCHAR(10)) AS sizegroup
INTO @@temptable
FROM (
    SELECT rptsizegrp_id 
    FROM " + temp1 + @" a
    GROUP BY rptsizegrp_id
) a
INNER JOIN dbo.b_sizegroup b ON a.rptsizegrp_id=b.id
INNER JOIN dbo.b_sizegroups c ON b.id=c.code
INNER JOIN dbo.b_size d ON d.id=c.size_id
GROUP BY a.rptsizegrp_id,d.id,d.sizeid,d.showorder
ORDER BY sizegroup");
            // The script has no @ parameters. temp1 is spliced into the text as a table name, so
            // an empty anonymous object is passed.
            sql.Execute(new { });
            // Returns the name of the label table, with rptsizegrp_id, size_id and sizegroup.
            // QueryData_SizeNumber reads its highest label, and QueryData_Rises_Pivot1 joins it as
            // temp2.
            return sql.TableName;
        }

        /// <summary>
        /// Returns the highest N among the sizeN labels in temp2. The pivot then builds N stock and
        /// retail columns from it.
        /// </summary>
        public int QueryData_SizeNumber(DbReport db, string temp2)
        {
            // The 4-character prefix "size" is cut off and the rest is cast to INT before sorting.
            // Sorting the text would rank "size9" above "size10". For example, "size12" gives 12.
            string sql = @"SELECT TOP 1 CAST(RIGHT(sizegroup,len(sizegroup)-4) AS INT) as number
FROM " + temp2 + @"
ORDER BY CAST(RIGHT(sizegroup,len(sizegroup)-4) AS INT) DESC";
            // If temp2 has no rows, there is no row to read, so callers should not rely on a value
            // for an empty result.
            return db.QueryItem(sql, new { }).GetInt32("number");
        }

        /// <summary>
        /// 查询尺码
        /// </summary>
        /// <param name="db"></param>
        /// <param name="temp1"></param>
        /// <returns></returns>
        public DbArray QueryData_Size(DbReport db, string temp1)
        {
            // Labels every distinct size in temp1 with one running number over showorder, not
            // split by size group, so size1 is the size with the lowest showorder in the whole
            // result. Example: sizes with showorder 10, 20 and 30 become size1, size2 and size3.
            // GROUP BY runs before ROW_NUMBER, so each size gets exactly one label. Sizes that
            // share a showorder are numbered in no fixed order between them.
            string sql = @"SELECT a.size_id,b.sizeid,'size'+CONVERT(VARCHAR(10),ROW_NUMBER() OVER(ORDER BY b.showorder)) AS sizegroup 
FROM " + temp1 + @" a
INNER JOIN dbo.b_size b (NOLOCK) ON a.size_id=b.id
GROUP BY a.size_id,b.sizeid,b.showorder;";
            // Runs straight on db without AddPowerDepot or AddPowerStyle, so the query touches
            // only temp1 and b_size. The rows come back as size_id, sizeid and sizegroup. No ORDER
            // BY is given, so the query does not fix the row order.
            return db.Query(sql, new { });
        }

        /// <summary>
        /// Lists the size groups used in temp, with each member size's sizeid and its sizeN label.
        /// The rows are ordered by group id and then showorder, so headers can be laid out group by
        /// group.
        /// </summary>
        public DbArray QuerySizeGroup(DbReport db, string temp, CloudParamEntity p)
        {
            // Uses a plain StringBuilder and db.Query instead of SqlBuilderEntity, so no #dpt or
            // #sty tables are set up, and the SQL reads only the size tables and temp. The EXISTS
            // test keeps just the size groups whose id appears as rptsizegrp_id in temp, which is
            // a column of the table from QueryData_Rises_Main. The rows carry the group's code and
            // name, not its id.
            StringBuilder sb = new StringBuilder();
            // The PARTITION BY and ORDER BY follow the same rule as QueryData_Rises_SizeGroup, so
            // label N here points to the same size as label N there.
            sb.AppendLine(@"
SELECT a.code,a.name,c.sizeid,'size'+CONVERT(VARCHAR(10),ROW_NUMBER() OVER(PARTITION BY a.id ORDER BY a.id,c.showorder,c.sizeid)) AS sizegroup
FROM dbo.b_sizegroup a
INNER JOIN dbo.b_sizegroups b ON a.id=b.code 
INNER JOIN dbo.b_size c ON b.size_id=c.id
WHERE EXISTS(SELECT 1 FROM " + temp + @" t1 WHERE t1.rptsizegrp_id=a.id)
GROUP BY a.code,a.name,c.sizeid,a.id,c.showorder
order by a.id,c.showorder");

            // Returns one row per group and size. A size listed twice in one group is folded by
            // the GROUP BY before numbering, just as in QueryData_Rises_SizeGroup, so the labels
            // of both methods stay in step.
            return db.Query(sb.ToString(), new { });
        }

        /// <summary>
        /// 查尺码
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbArray QueryData_Size(DbReport db, CloudParamEntity p)
        {
            // Lists the sizes, as size_id and sizeid sorted by showorder, that have stock or sales
            // inside the allowed depots and styles; QueryData1 turns each such row into stock and
            // sales columns. In the non-transit branch the stock half always tests k_num, whatever
            // filter_kc holds. In both branches a sale counts only if its line is non-zero and the
            // size's total for the period is non-zero.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.AddPowerDepot(p);
            // Every query below joins #dpt and #sty, so both AddPower calls have to come before
            // the AppendLine.
            sql.AddPowerStyle(p);
            // Unlike QueryData_Rises_Main, this method reads the flag as a boolean.
            if (p.Get("filter_zt_visible").AsBoolean == false)
            {
                // UNION ALL can return the same size from both halves. The outer GROUP BY folds
                // those duplicates into one row.
                sql.AppendLine(@"
SELECT size_id,sizeid
FROM (
    SELECT b.size_id,b.sizeid,c.showorder
    FROM dbo.b_stock AS a (NOLOCK)
    INNER JOIN dbo.b_clothing AS b (NOLOCK) ON a.clothing_id = b.id
    INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
    INNER JOIN #sty AS t2 ON b.style_id = t2.id
    INNER JOIN dbo.b_size c (NOLOCK) ON b.size_id = c.id
    WHERE ISNULL(a.k_num,0) != 0
    GROUP BY b.size_id,b.sizeid,c.showorder
    UNION ALL
    SELECT c.size_id,d.sizeid,d.showorder
    FROM dbo.u_retail AS a (NOLOCK)
    INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id = b.code
    INNER JOIN dbo.b_clothing AS c (NOLOCK) ON b.clothing_id = c.id
    INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
    INNER JOIN #sty AS t2 ON c.style_id = t2.id
    INNER JOIN dbo.b_size d (NOLOCK) ON c.size_id = d.id
    WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate AND ISNULL(b.nums,0) != 0
    GROUP BY c.size_id,d.sizeid,d.showorder
    HAVING ISNULL(SUM(b.nums),0) != 0
) AS k1
GROUP BY size_id,sizeid,showorder
ORDER BY showorder");
            }
            else
            {
                // Transit branch: a size qualifies if it appears in the ledger up to the end date,
                // in open transit at the end date, or in sales. Ledger sizes are taken even when
                // their balance is zero.
                sql.AppendLine(@"
SELECT size_id,sizeid
FROM (
	SELECT b.size_id,b.sizeid,c.showorder
    FROM dbo.b_stock_records AS a (NOLOCK)
    INNER JOIN dbo.b_clothing AS b (NOLOCK) ON a.clothing_id = b.id
    INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
    INNER JOIN #sty AS t2 ON b.style_id = t2.id
    INNER JOIN dbo.b_size c (NOLOCK) ON b.size_id = c.id
    WHERE a.byjxc = 1 AND a.sure_date <= @filter_enddate
    GROUP BY b.size_id,b.sizeid,c.showorder
    UNION 
	SELECT b.size_id,b.sizeid,c.showorder
    FROM dbo.b_stock_transport AS a (NOLOCK)
    INNER JOIN dbo.b_clothing AS b (NOLOCK) ON a.clothing_id = b.id
    INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
    INNER JOIN #sty AS t2 ON b.style_id = t2.id
    INNER JOIN dbo.b_size c (NOLOCK) ON b.size_id = c.id
    WHERE a.sure_date <= @filter_enddate AND (a.get_sure = 0 OR a.getsure_date > @filter_enddate)
    GROUP BY b.size_id,b.sizeid,c.showorder
    UNION 
    SELECT c.size_id,d.sizeid,d.showorder
    FROM dbo.u_retail AS a (NOLOCK)
    INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id = b.code
    INNER JOIN dbo.b_clothing AS c (NOLOCK) ON b.clothing_id = c.id
    INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
    INNER JOIN #sty AS t2 ON c.style_id = t2.id
    INNER JOIN dbo.b_size d (NOLOCK) ON c.size_id = d.id
    WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate AND ISNULL(b.nums,0) != 0
    GROUP BY c.size_id,d.sizeid,d.showorder
    HAVING ISNULL(SUM(b.nums),0) != 0
) AS k1
GROUP BY size_id,sizeid,showorder
ORDER BY showorder
");
            }

            // filter_begdate is bound for the retail part of the SQL. The stock-only part ignores
            // it.
            return sql.Query(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
        }

        /// <summary>
        /// 查四周数据的尺码
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <param name="Type"></param>
        /// <returns></returns>
        public DbArray QueryData_HrSize(DbReport db, CloudParamEntity p, int Type)
        {
            // Returns the size list for one side only: Type 1 gives stock sizes, and any other
            // Type gives sizes sold in the date range. The rows hold size_id, sizeid and
            // showorder, sorted by showorder. The transit flag is read with AsBoolean here, while
            // QueryData1 compares the same key with the string False.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.AddPowerDepot(p);
            sql.AddPowerStyle(p);

            // False takes plain current stock from b_stock. True rebuilds stock from the ledger
            // and open transit as of @filter_enddate.
            if (p.Get("filter_zt_visible").AsBoolean == false)
            {
                // Only the value 1 selects stock. 0, 2 or any other number falls through to the
                // sales query.
                if (Type == 1)
                {
                    // A size counts if any single stock row in scope has a non-zero k_num, so a
                    // size with +2 at one depot and -2 at another still appears. filter_kc is not
                    // read on this path.
                    sql.AppendLine(@"
    SELECT b.size_id,b.sizeid,c.showorder
    FROM dbo.b_stock AS a (NOLOCK)
    INNER JOIN dbo.b_clothing AS b (NOLOCK) ON a.clothing_id = b.id
    INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
    INNER JOIN #sty AS t2 ON b.style_id = t2.id
    INNER JOIN dbo.b_size c (NOLOCK) ON b.size_id = c.id
    WHERE ISNULL(a.k_num,0) != 0
    GROUP BY b.size_id,b.sizeid,c.showorder
    ORDER BY c.showorder
");
                }
                else
                {
                    // A size appears only when its summed sales over the period are non-zero.
                    // Example: a line of 3 and a return line of -3 add up to 0, so HAVING drops
                    // the size even though each line passed the per-line test in WHERE.
                    sql.AppendLine(@"
    SELECT c.size_id,d.sizeid,d.showorder
    FROM dbo.u_retail AS a (NOLOCK)
    INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id = b.code
    INNER JOIN dbo.b_clothing AS c (NOLOCK) ON b.clothing_id = c.id
    INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
    INNER JOIN #sty AS t2 ON c.style_id = t2.id
    INNER JOIN dbo.b_size d (NOLOCK) ON c.size_id = d.id
    WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate AND ISNULL(b.nums,0) != 0
    GROUP BY c.size_id,d.sizeid,d.showorder
    HAVING ISNULL(SUM(b.nums),0) != 0
    ORDER BY d.showorder");
                }

            }
            else
            {
                // With Type 1 and transit, the script builds #cloth and #temp1 itself before the
                // UNION query. #temp1 is used only by the EXISTS test on the transit half.
                if (Type == 1)
                {
                    // Transit branch with Type 1: #temp1 is filled with sales first. This is only
                    // so that the transit half can keep depot and style pairs that sold something.
                    sql.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#cloth')<>0 DROP TABLE #cloth;
SELECT a.id AS clothing_id,a.style_id,a.color_id,a.size_id
INTO #cloth
FROM dbo.b_clothing AS a (NOLOCK)
INNER JOIN #sty AS b ON a.style_id = b.id

IF OBJECT_ID('tempdb..#temp1') <> 0 DROP TABLE #temp1
CREATE TABLE #temp1(depot_id BIGINT,clothing_id BIGINT,style_id BIGINT,color_id BIGINT,size_id BIGINT,k_nums INT,retail_nums INT)

INSERT INTO #temp1(depot_id,clothing_id,style_id,color_id,size_id,retail_nums)
SELECT a.depot_id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id,SUM(b.nums) AS retail_nums
FROM dbo.u_retail AS a (NOLOCK)
INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id = b.code 
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #cloth AS t2 ON b.clothing_id = t2.clothing_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY a.depot_id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id
HAVING ISNULL(SUM(b.nums),0) != 0;

	SELECT b.size_id,b.sizeid,c.showorder
    FROM dbo.b_stock_records AS a (NOLOCK)
    INNER JOIN dbo.b_clothing AS b (NOLOCK) ON a.clothing_id = b.id
    INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
    INNER JOIN #sty AS t2 ON b.style_id = t2.id
    INNER JOIN dbo.b_size c (NOLOCK) ON b.size_id = c.id
    WHERE a.byjxc = 1 AND a.sure_date <= @filter_enddate
    GROUP BY b.size_id,b.sizeid,c.showorder
");
                    // The HAVING clause is added right after the ledger GROUP BY, before the
                    // UNION. It keeps only sizes whose signed balance is non-zero, and filter_kc
                    // chooses whether nums or p_nums is summed.
                    if (p.Get("filter_kc").Value == "目前库存")
                    {

                        // The HAVING text attaches to the ledger SELECT appended just before. A
                        // ledger size is therefore kept only when its signed balance over all
                        // allowed depots and styles is non-zero; entries of +5 and -5 give 0 and
                        // the size is dropped.
                        sql.AppendLine(@"
 HAVING SUM(a.io_type * a.nums) != 0
");
                    }
                    else
                    {
                        // Any filter_kc other than the first literal, an empty value included,
                        // sums p_nums here. The stock branch of QueryData_Rises_Main behaves
                        // differently: when neither literal matches, it adds no stock rows.
                        sql.AppendLine(@"
 HAVING SUM(a.io_type * a.p_nums) != 0
");
                    }
                   // Transit sizes are limited to depot and style pairs that have sales in #temp1,
                   // and their open quantity must be non-zero. The ORDER BY at the end sorts the
                   // whole UNION.
                   sql.AppendLine(@"
    UNION 
	SELECT b.size_id,b.sizeid,c.showorder
    FROM dbo.b_stock_transport AS a (NOLOCK)
    INNER JOIN dbo.b_clothing AS b (NOLOCK) ON a.clothing_id = b.id
    INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
    INNER JOIN #sty AS t2 ON b.style_id = t2.id
    INNER JOIN dbo.b_size c (NOLOCK) ON b.size_id = c.id
    WHERE a.sure_date <= @filter_enddate AND (a.get_sure = 0 OR a.getsure_date > @filter_enddate)
    AND EXISTS(SELECT 1 FROM #temp1 AS k WHERE k.depot_id = a.depot_id AND k.style_id = b.style_id AND ISNULL(k.retail_nums,0) != 0)
    GROUP BY b.size_id,b.sizeid,c.showorder
    HAVING SUM(a.nums) != 0 
    ORDER BY c.showorder
");
                }
                else
                {
                    // Sales sizes come from the same query in both transit modes, so the transit
                    // flag only changes the Type 1 path.
                    sql.AppendLine(@"
    SELECT c.size_id,d.sizeid,d.showorder
    FROM dbo.u_retail AS a (NOLOCK)
    INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id = b.code
    INNER JOIN dbo.b_clothing AS c (NOLOCK) ON b.clothing_id = c.id
    INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
    INNER JOIN #sty AS t2 ON c.style_id = t2.id
    INNER JOIN dbo.b_size d (NOLOCK) ON c.size_id = d.id
    WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate AND ISNULL(b.nums,0) != 0
    GROUP BY c.size_id,d.sizeid,d.showorder
    HAVING ISNULL(SUM(b.nums),0) != 0
    ORDER BY d.showorder
");
                }

            }

            // Both dates are bound on every path, including the stock-only query that uses
            // neither.
            return sql.Query(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
        }

        /// <summary>
        /// 查询销售周
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DataTable QuerySale_Week(DbReport db, CloudParamEntity p)
        {
            // Reads no tables, so there are no AddPower calls, and only @filter_begdate is bound.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // SET DATEFIRST 1 makes DATEPART(WEEK) count weeks starting on Monday. DATEADD(week,
            // DATEDIFF(week,0,d),0) rounds d to a Monday, because day 0 in SQL Server is a Monday.
            sql.AppendLine(@"
           SET DATEFIRST 1 --设置周期几位第一天
           select  DATEPART(WEEK,dateadd(week,-1,DATEADD(week,DATEDIFF(week,0,@filter_begdate),0))) as one_week,
             DATEPART(WEEK,dateadd(week,-2,DATEADD(week,DATEDIFF(week,0,@filter_begdate),0))) as two_week,
             DATEPART(WEEK,dateadd(week,-3,DATEADD(week,DATEDIFF(week,0,@filter_begdate),0))) as three_week,
             DATEPART(WEEK,dateadd(week,-4,DATEADD(week,DATEDIFF(week,0,@filter_begdate),0))) as four_week

");
            // Returns one row with one_week to four_week: the week numbers of the one to four
            // weeks before the Monday of @filter_begdate's week. Example: if that week is number
            // 10, the row holds 9, 8, 7 and 6. DATEPART(WEEK) restarts each January, so near the
            // start of a year the later columns jump to high numbers from the year before. A
            // Sunday begin date rounds up to the next Monday, so all four numbers move one week
            // later. The offsets match the four sales windows that Query_WeekData1 computes from
            // the same parameter.
            return sql.QueryTable(new
            {
                filter_begdate = p.Get("filter_begdate").Value
            });
        }

        /// <summary>
        /// 查库存尺码
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbArray QueryStock_Size(DbReport db, CloudParamEntity p)
        {
            // Lists sizes with a non-zero k_num in b_stock for the allowed depots and styles,
            // sorted by showorder. The dates, filter_kc and the transit flag do not change the
            // query.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.AddPowerDepot(p);
            sql.AddPowerStyle(p);
            // The SELECT is appended only when filter_noretail_visible reads as true. With false,
            // this method adds no query text of its own.
            if (p.Get("filter_noretail_visible").AsBoolean == true)
            {
                // The outer GROUP BY repeats the inner one on the same columns, so each size
                // appears once. It also allows ORDER BY showorder while returning only size_id and
                // sizeid.
                sql.AppendLine(@"
SELECT size_id,sizeid
FROM (
    SELECT b.size_id,b.sizeid,c.showorder
    FROM dbo.b_stock AS a (NOLOCK)
    INNER JOIN dbo.b_clothing AS b (NOLOCK) ON a.clothing_id = b.id
    INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
    INNER JOIN #sty AS t2 ON b.style_id = t2.id
    INNER JOIN dbo.b_size c (NOLOCK) ON b.size_id = c.id
    WHERE ISNULL(a.k_num,0) != 0
    GROUP BY b.size_id,b.sizeid,c.showorder
) AS k1
GROUP BY size_id,sizeid,showorder
ORDER BY showorder");
            }

            // The dates are bound although this query does not reference them.
            return sql.Query(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
        }

        /// <summary>
        /// 查四周尺码
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbArray Query_FourWeekSize(DbReport db, CloudParamEntity p)
        {
            // Returns the sizes sold in the single week four weeks before the week containing
            // @filter_enddate, as size_id and sizeid sorted by showorder. These are the two fields
            // that Query_WeekData1 reads from its four, three, two and one lists.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.AddPowerDepot(p);
            sql.AddPowerStyle(p);
            // Nothing is appended unless filter_noretail_visible is true.
            if (p.Get("filter_noretail_visible").AsBoolean == true)
            {
                // The window runs from the target week's Monday at 00:00 to the Monday 7 days
                // later. BETWEEN includes both ends, so sales at exactly 00:00 on that next Monday
                // are counted as well.
                sql.AppendLine(@"
SELECT size_id,sizeid
FROM (
    SELECT c.size_id,d.sizeid,d.showorder
    FROM dbo.u_retail AS a (NOLOCK)
    INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id = b.code
    INNER JOIN dbo.b_clothing AS c (NOLOCK) ON b.clothing_id = c.id
    INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
    INNER JOIN #sty AS t2 ON c.style_id = t2.id
    INNER JOIN dbo.b_size d (NOLOCK) ON c.size_id = d.id
    WHERE a.sure > 0 AND a.sure_date BETWEEN  dateadd(week,-4,DATEADD(week,DATEDIFF(week,0,@filter_enddate),0)) AND DATEADD(DAY ,7,dateadd(week,-4,DATEADD(week,DATEDIFF(week,0,@filter_enddate),0))) AND ISNULL(b.nums,0) != 0
    GROUP BY c.size_id,d.sizeid,d.showorder
    HAVING ISNULL(SUM(b.nums),0) != 0
) AS k1
GROUP BY size_id,sizeid,showorder
ORDER BY showorder");
            }
            // Example: if @filter_enddate is a Wednesday, the Monday of its week is found first
            // and then moved back 4 weeks, and sales from that Monday 00:00 up to and including
            // the next Monday 00:00 count. A Sunday end date rounds up to the following Monday
            // first, because DATEDIFF(week) counts the Sunday boundary, so its window starts one
            // week later than for the Saturday before it.
            return sql.Query(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
        }

        /// <summary>
        /// 查询三周尺码
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbArray Query_ThreeWeekSize(DbReport db, CloudParamEntity p)
        {
            // Same query as the four-week version with the offset -3: the window is the week three
            // weeks before the one holding @filter_enddate, from Monday 00:00 to the next Monday
            // 00:00 inclusive.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.AddPowerDepot(p);
            sql.AddPowerStyle(p);
            // Nothing is appended unless filter_noretail_visible is true.
            if (p.Get("filter_noretail_visible").AsBoolean == true)
            {

                sql.AppendLine(@"
SELECT size_id,sizeid
FROM (
    SELECT c.size_id,d.sizeid,d.showorder
    FROM dbo.u_retail AS a (NOLOCK)
    INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id = b.code
    INNER JOIN dbo.b_clothing AS c (NOLOCK) ON b.clothing_id = c.id
    INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
    INNER JOIN #sty AS t2 ON c.style_id = t2.id
    INNER JOIN dbo.b_size d (NOLOCK) ON c.size_id = d.id
    WHERE a.sure > 0 AND a.sure_date BETWEEN  dateadd(week,-3,DATEADD(week,DATEDIFF(week,0,@filter_enddate),0)) AND DATEADD(DAY ,7,dateadd(week,-3,DATEADD(week,DATEDIFF(week,0,@filter_enddate),0))) AND ISNULL(b.nums,0) != 0
    GROUP BY c.size_id,d.sizeid,d.showorder
    HAVING ISNULL(SUM(b.nums),0) != 0
) AS k1
GROUP BY size_id,sizeid,showorder
ORDER BY showorder");
            }
            // Both dates are bound; the query reads only @filter_enddate.
            return sql.Query(new 
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
        }

        /// <summary>
        /// 查询两周尺码
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbArray Query_TwoWeekSize(DbReport db, CloudParamEntity p)
        {
            // Same query with the offset -2: the window is the week two weeks before the one
            // holding @filter_enddate. A line must be non-zero and the size's week total must be
            // non-zero for the size to be listed.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.AddPowerDepot(p);
            sql.AddPowerStyle(p);
            // Nothing is appended unless filter_noretail_visible is true.
            if (p.Get("filter_noretail_visible").AsBoolean == true)
            {
                sql.AppendLine(@"
SELECT size_id,sizeid
FROM (
    SELECT c.size_id,d.sizeid,d.showorder
    FROM dbo.u_retail AS a (NOLOCK)
    INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id = b.code
    INNER JOIN dbo.b_clothing AS c (NOLOCK) ON b.clothing_id = c.id
    INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
    INNER JOIN #sty AS t2 ON c.style_id = t2.id
    INNER JOIN dbo.b_size d (NOLOCK) ON c.size_id = d.id
    WHERE a.sure > 0 AND a.sure_date BETWEEN  dateadd(week,-2,DATEADD(week,DATEDIFF(week,0,@filter_enddate),0)) AND DATEADD(DAY ,7,dateadd(week,-2,DATEADD(week,DATEDIFF(week,0,@filter_enddate),0))) AND ISNULL(b.nums,0) != 0
    GROUP BY c.size_id,d.sizeid,d.showorder
    HAVING ISNULL(SUM(b.nums),0) != 0
) AS k1
GROUP BY size_id,sizeid,showorder
ORDER BY showorder");
            }
            // Both dates are bound; the query reads only @filter_enddate.
            return sql.Query(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
        }

        /// <summary>
        /// 查询一周尺码
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbArray Query_OneWeekSize(DbReport db, CloudParamEntity p)
        {
            // Same query with the offset -1: the window is the week just before the one holding
            // @filter_enddate, Monday 00:00 through the next Monday 00:00.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.AddPowerDepot(p);
            sql.AddPowerStyle(p);
            // Nothing is appended unless filter_noretail_visible is true.
            if (p.Get("filter_noretail_visible").AsBoolean == true)
            {
                sql.AppendLine(@"
SELECT size_id,sizeid
FROM (
    SELECT c.size_id,d.sizeid,d.showorder
    FROM dbo.u_retail AS a (NOLOCK)
    INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id = b.code
    INNER JOIN dbo.b_clothing AS c (NOLOCK) ON b.clothing_id = c.id
    INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
    INNER JOIN #sty AS t2 ON c.style_id = t2.id
    INNER JOIN dbo.b_size d (NOLOCK) ON c.size_id = d.id
    WHERE a.sure > 0 AND a.sure_date BETWEEN  dateadd(week,-1,DATEADD(week,DATEDIFF(week,0,@filter_enddate),0)) AND DATEADD(DAY ,7,dateadd(week,-1,DATEADD(week,DATEDIFF(week,0,@filter_enddate),0))) AND ISNULL(b.nums,0) != 0
    GROUP BY c.size_id,d.sizeid,d.showorder
    HAVING ISNULL(SUM(b.nums),0) != 0
) AS k1
GROUP BY size_id,sizeid,showorder
ORDER BY showorder");
            }
            // Both dates are bound; the query reads only @filter_enddate.
            return sql.Query(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
        }

        /// <summary>
        /// 查询单周数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="arr_size"></param>
        /// <param name="four"></param>
        /// <param name="three"></param>
        /// <param name="two"></param>
        /// <param name="one"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string Query_WeekData1(DbReport db, DbArray arr_size, DbArray four,DbArray three,DbArray two,DbArray one, CloudParamEntity p)
        {
            // Builds one summary table with per-size stock, per-size sales for four separate past
            // weeks, weekly totals, a month total, and ledger dates and counts. arr_size gives the
            // stock columns, and four, three, two and one give the sizes for each week's sales
            // columns; every list needs size_id and sizeid. All data passes through a single
            // #temp1 in which the week is encoded by which size column is filled. Only the depot,
            // style and color grouping chosen through filter_dtype writes the result table.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.AddPowerDepot(p);
            sql.AddPowerStyle(p);
            // This #temp1 layout has merchant_id and four weekly size columns that the #temp1 of
            // other methods lacks. Dropping and recreating it first means a #temp1 left in the
            // session with another layout does not clash.
            sql.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#cloth')<>0 DROP TABLE #cloth;
SELECT a.id AS clothing_id,a.style_id,a.color_id,a.size_id
INTO #cloth
FROM dbo.b_clothing AS a (NOLOCK)
INNER JOIN #sty AS b ON a.style_id = b.id

IF OBJECT_ID('tempdb..#temp1') <> 0 DROP TABLE #temp1
CREATE TABLE #temp1(depot_id BIGINT,merchant_id BIGINT,clothing_id BIGINT,style_id BIGINT,color_id BIGINT,size_id BIGINT,foursize_id bigint,threesize_id bigint,twosize_id bigint,onesize_id bigint,k_nums INT,retail_nums INT)");
            // Each of the four week inserts writes its size into a different column: foursize_id,
            // threesize_id, twosize_id or onesize_id. size_id stays NULL. This lets one #temp1
            // hold all four weeks and tells later steps which week a row belongs to.
            sql.AppendLine(@"
INSERT INTO #temp1(depot_id,merchant_id,clothing_id,style_id,color_id,foursize_id,retail_nums)
SELECT a.depot_id,bm.id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id,SUM(b.nums) AS retail_nums
FROM dbo.u_retail AS a (NOLOCK)
INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id = b.code 
left join b_depot depot on a.depot_id=depot.id
left JOIN dbo.b_merchant AS bm (NOLOCK) ON bm.id=depot.parentid
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #cloth AS t2 ON b.clothing_id = t2.clothing_id
WHERE a.sure > 0 AND a.sure_date BETWEEN   dateadd(week,-4,DATEADD(week,DATEDIFF(week,0,@filter_begdate),0)) AND DATEADD(ms,-3,DATEADD(DAY ,7,dateadd(week,-4,DATEADD(week,DATEDIFF(week,0,@filter_begdate),0))))
GROUP BY a.depot_id,bm.id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id
HAVING ISNULL(SUM(b.nums),0) != 0;");

                        // Each window ends at DATEADD(ms,-3) before the next Monday, which is
                        // Sunday 23:59:59.997, the last datetime value before midnight. A sale at
                        // exactly Monday 00:00 therefore falls into one window only. merchant_id
                        // comes through LEFT JOINs, so a depot without a parent merchant still
                        // adds rows here with merchant_id NULL.
                        sql.AppendLine(@"
INSERT INTO #temp1(depot_id,merchant_id,clothing_id,style_id,color_id,threesize_id,retail_nums)
SELECT a.depot_id,bm.id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id,SUM(b.nums) AS retail_nums
FROM dbo.u_retail AS a (NOLOCK)
INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id = b.code 
left join b_depot depot on a.depot_id=depot.id
left JOIN dbo.b_merchant AS bm (NOLOCK) ON bm.id=depot.parentid
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #cloth AS t2 ON b.clothing_id = t2.clothing_id
WHERE a.sure > 0 AND a.sure_date BETWEEN   dateadd(week,-3,DATEADD(week,DATEDIFF(week,0,@filter_begdate),0)) AND DATEADD(ms,-3,DATEADD(DAY ,7,dateadd(week,-3,DATEADD(week,DATEDIFF(week,0,@filter_begdate),0))))
GROUP BY a.depot_id,bm.id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id
HAVING ISNULL(SUM(b.nums),0) != 0;");

                        // Offset -2 from the Monday of @filter_begdate's week. Together with the
                        // inserts for -4, -3 and -1, the four windows are the four whole weeks
                        // before that week, the same weeks that QuerySale_Week numbers.
                        sql.AppendLine(@"
INSERT INTO #temp1(depot_id,merchant_id,clothing_id,style_id,color_id,twosize_id,retail_nums)
SELECT a.depot_id,bm.id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id,SUM(b.nums) AS retail_nums
FROM dbo.u_retail AS a (NOLOCK)
INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id = b.code 
left join b_depot depot on a.depot_id=depot.id
left JOIN dbo.b_merchant AS bm (NOLOCK) ON bm.id=depot.parentid
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #cloth AS t2 ON b.clothing_id = t2.clothing_id
WHERE a.sure > 0 AND a.sure_date BETWEEN   dateadd(week,-2,DATEADD(week,DATEDIFF(week,0,@filter_begdate),0)) AND DATEADD(ms,-3,DATEADD(DAY ,7,dateadd(week,-2,DATEADD(week,DATEDIFF(week,0,@filter_begdate),0))))
GROUP BY a.depot_id,bm.id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id
HAVING ISNULL(SUM(b.nums),0) != 0;");

                        // The last window is the week just before the one holding @filter_begdate.
                        // Every weekly insert drops keys whose week total is zero, so a key with
                        // no sales in a week simply has no row for that week.
                        sql.AppendLine(@"
INSERT INTO #temp1(depot_id,merchant_id,clothing_id,style_id,color_id,onesize_id,retail_nums)
SELECT a.depot_id,bm.id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id,SUM(b.nums) AS retail_nums
FROM dbo.u_retail AS a (NOLOCK)
INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id = b.code 
left join b_depot depot on a.depot_id=depot.id
left JOIN dbo.b_merchant AS bm (NOLOCK) ON bm.id=depot.parentid
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #cloth AS t2 ON b.clothing_id = t2.clothing_id
WHERE a.sure > 0 AND a.sure_date BETWEEN   dateadd(week,-1,DATEADD(week,DATEDIFF(week,0,@filter_begdate),0)) AND DATEADD(ms,-3,DATEADD(DAY ,7,dateadd(week,-1,DATEADD(week,DATEDIFF(week,0,@filter_begdate),0))))
GROUP BY a.depot_id,bm.id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id
HAVING ISNULL(SUM(b.nums),0) != 0;");

            // Sums retail_nums for each week by checking which week's size column is set. Rows
            // from another week, and stock rows, have that column NULL and add nothing.
            sql.AppendLine(@"
   if object_id('tempdb..#total')<>0 drop table #total;
       select depot_id,style_id,color_id,merchant_id,
       sum(case when isnull(foursize_id,0)<>0 then retail_nums end) four_total ,
       sum(case when isnull(threesize_id,0)<>0 then retail_nums end) three_total ,
	   sum(case when isnull(twosize_id,0)<>0  then retail_nums end)two_total,
	   sum(case when isnull(onesize_id,0)<>0  then retail_nums end)one_total
	   into #total  from #temp1
	   group by depot_id,style_id,color_id,merchant_id
");
          // Month total for the calendar month of @filter_enddate. It runs from the 1st of the
          // month ('yyyy-mm-' taken from style 120, plus '01') to 3 ms before the 1st of the next
          // month.
          sql.AppendLine(@"
if object_id('tempdb..#month_total')<>0 drop table #month_total;
SELECT a.depot_id,bm.id,t2.style_id,t2.color_id,SUM(b.nums) AS retail_nums
into #month_total FROM dbo.u_retail AS a (NOLOCK)
INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id = b.code 
left join b_depot depot on a.depot_id=depot.id
left JOIN dbo.b_merchant AS bm (NOLOCK) ON bm.id=depot.parentid
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #cloth AS t2 ON b.clothing_id = t2.clothing_id
WHERE a.sure > 0 AND a.sure_date BETWEEN    CONVERT(varchar(8),@filter_enddate,120)+'01'  AND dateadd(ms,-3,DATEADD(mm, DATEDIFF(m,0,@filter_enddate)+1, 0))
GROUP BY a.depot_id, bm.id, t2.style_id, t2.color_id
HAVING ISNULL(SUM(b.nums), 0) != 0; ");

            // The stock rows added below fill size_id and k_nums and leave the weekly size columns
            // NULL. So stock only reaches the k/p columns and stock_total.
            if (p.Get("filter_zt_visible").Value == "False")
            {
                // The stock INSERT column lists leave out merchant_id, so stock rows carry NULL
                // there. This does not split stock from sales later, because #temp_summery groups
                // by bm.id taken from b_depot and b_merchant, not by #temp1.merchant_id.
                if (p.Get("filter_kc").Value == "目前库存")
                {
                    sql.AppendLine(@"
INSERT INTO #temp1(depot_id,clothing_id,style_id,color_id,size_id,k_nums)
SELECT a.depot_id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id,SUM(a.k_num) AS retail_nums
FROM dbo.b_stock AS a (NOLOCK)
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #cloth AS t2 ON a.clothing_id = t2.clothing_id
WHERE 1 = 1");
                }
                // The p_num variant. It also writes to k_nums, so the later steps treat both the
                // same way.
                if (p.Get("filter_kc").Value == "可配库存")
                {
                    sql.AppendLine(@"
INSERT INTO #temp1(depot_id,clothing_id,style_id,color_id,size_id,k_nums)
SELECT a.depot_id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id,SUM(a.p_num) AS retail_nums
FROM dbo.b_stock AS a (NOLOCK)
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #cloth AS t2 ON a.clothing_id = t2.clothing_id
WHERE 1 = 1");
                }
                // This filter is at depot and style level. Any non-zero weekly sale of the style
                // at the depot keeps all of that style's stock rows, whatever the color or size.
                if (p.Get("filter_noretail_visible").Value == "False" && (p.Get("filter_kc").Value == "目前库存" || p.Get("filter_kc").Value == "可配库存"))
                {
                    sql.AppendLine(@"
AND EXISTS(SELECT 1 
FROM #temp1 AS k 
WHERE k.depot_id = a.depot_id AND k.style_id = t2.style_id AND ISNULL(k.retail_nums,0) != 0)");
                }
                // The HAVING clause repeats the filter_kc choice so that it sums the same column
                // the SELECT used. Zero-stock rows are dropped.
                if (p.Get("filter_kc").Value == "目前库存" || p.Get("filter_kc").Value == "可配库存")
                {
                    // No semicolon here: the HAVING appended next finishes the statement.
                    sql.AppendLine(@"GROUP BY a.depot_id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id");
                }
                if (p.Get("filter_kc").Value == "目前库存")
                {
                    sql.AppendLine(@"HAVING SUM(a.k_num) != 0;");
                }
                if (p.Get("filter_kc").Value == "可配库存")
                {
                    sql.AppendLine(@"HAVING SUM(a.p_num) != 0;");
                }
            }

            else
            {
                // Unlike QueryData_Rises_Main, the ledger here drops keys whose balance nets to
                // zero before transit is added. The ledger sums nums whatever filter_kc holds.
                sql.AppendLine(@"
IF OBJECT_ID('tempdb..#jschz') <> 0 DROP TABLE #jschz;
SELECT a.depot_id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id,SUM(a.io_type * a.nums) AS qm_kc
INTO #jschz
FROM dbo.b_stock_records AS a
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #cloth AS t2 ON a.clothing_id = t2.clothing_id
WHERE a.byjxc = 1 AND a.sure_date <= @filter_enddate
GROUP BY a.depot_id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id
HAVING SUM(a.io_type * a.nums) != 0;
 
--计算在途
INSERT INTO #jschz(depot_id,clothing_id,style_id,color_id,size_id,qm_kc)
SELECT a.depot_id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id,SUM(a.nums) AS qm_kc
FROM dbo.b_stock_transport AS a
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #cloth AS t2 ON a.clothing_id = t2.clothing_id
WHERE a.sure_date <= @filter_enddate AND (a.get_sure = 0 OR a.getsure_date > @filter_enddate)
GROUP BY a.depot_id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id
HAVING SUM(a.nums) != 0;

INSERT INTO #temp1(depot_id,clothing_id,style_id,color_id,size_id,k_nums)
SELECT a.depot_id,a.clothing_id,a.style_id,a.color_id,a.size_id,SUM(a.qm_kc) AS k_nums
FROM #jschz AS a
WHERE 1 = 1");
                // The same depot and style test as the non-transit branch, applied to the #jschz
                // rows.
                if (p.Get("filter_noretail_visible").Value == "False")
                {
                    sql.AppendLine("AND EXISTS(SELECT 1 FROM #temp1 AS k WHERE k.depot_id = a.depot_id AND k.style_id = a.style_id AND ISNULL(k.retail_nums,0) != 0)");
                }
                // Merges ledger and transit rows per clothing key, so a ledger balance of 5 and
                // transit of 2 give 7. A key whose two parts add up to zero is dropped by HAVING.
                sql.AppendLine(@"
GROUP BY a.depot_id,a.clothing_id,a.style_id,a.color_id,a.size_id
HAVING SUM(a.qm_kc) != 0;");
            }


            // @monday and @weekday mark the Monday-to-Sunday week that contains @filter_enddate.
            // DATEDIFF(week) counts Sunday boundaries whatever DATEFIRST is set to. So on a Sunday
            // it already points to the next week, and the @num = 7 branch steps back one week. The
            // end value lands on Sunday 23:59:59.997.
            sql.AppendLine(@"
DECLARE @monday DATETIME,@weekday DATETIME,@num INT,@day DATETIME; 
SET DATEFIRST 1;  
SET @day = @filter_enddate ; 
SELECT @num = DATEPART(WEEKDAY, @day);
IF (@num = 7)
BEGIN
    SELECT  @monday = DATEADD(WEEK, DATEDIFF(WEEK, 0, @day) - 1, 0);
    SELECT  @weekday = DATEADD(ms, -3, DATEADD(WEEK, DATEDIFF(WEEK, -6, @day) - 1, 0));
END;
ELSE
BEGIN
    SELECT  @monday = DATEADD(WEEK, DATEDIFF(WEEK, 0, @day), 0);
    SELECT  @weekday = DATEADD(ms, -3, DATEADD(WEEK, DATEDIFF(WEEK, -6, @day), 0));
END;

IF OBJECT_ID('tempdb.dbo.#stock_recordsday') <> 0 DROP TABLE #stock_recordsday;
SELECT a.depot_id,a.clothing_id,b.style_id,b.color_id,b.size_id,
	CASE WHEN a.formtype IN (5, 7, 9) THEN CONVERT(VARCHAR(10), a.sure_date, 126) END AS minday,
	CASE WHEN a.formtype IN (5, 7, 9) THEN CONVERT(VARCHAR(10), a.sure_date, 126) END AS maxday,
	CASE WHEN a.formtype IN (10, 6, 8) THEN CONVERT(VARCHAR(10), a.sure_date, 126) END AS thmaxday,
	CASE WHEN a.formtype = 12 THEN CONVERT(VARCHAR(10), a.sure_date, 126) END AS maxsetday,
	CASE WHEN a.formtype = 12 THEN a.nums END AS ljretail_nums,
	CASE WHEN a.formtype = 12 AND DATEDIFF(dd, a.sure_date, GETDATE()) <= 15 THEN a.nums END AS ljretail_two_nums, 
	CASE WHEN a.formtype = 12 AND a.sure_date BETWEEN @monday AND @weekday THEN a.nums END AS ljretail_week_nums,
	CASE WHEN a.formtype = 12 AND DATEDIFF(dd, a.sure_date, GETDATE()) <= 7 THEN a.nums END AS ljretail_seven_nums
INTO #stock_recordsday
FROM b_stock_records a
INNER JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id = b.id
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #sty AS t2 ON b.style_id = t2.id
WHERE a.byjxc = 1 AND a.formtype IN (5, 6, 7, 8, 9, 10, 12)");
            // Only this filter_dtype value produces output from this method. For any other value
            // the script fills the temp tables and writes nothing to @@temptable.
            if (p.Get("filter_dtype").Value == "按店铺+款式+颜色汇总(销售周期)")
            {
                // #stock_recordsday, filled above, has one row per ledger record, and each CASE
                // column is set only for its formtype. The later MIN, MAX and SUM therefore pick
                // only matching records per key. minday and maxday read the same date for each
                // record and differ only in their aggregate. ljretail_two_nums (15 days) and
                // ljretail_seven_nums (7 days) compare against GETDATE(), not the filter dates, so
                // they change with the day the report runs.
                sql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_summery') <> 0 DROP TABLE #temp_summery;
SELECT ROW_NUMBER() OVER(ORDER BY MAX(bm.merchantid),MAX(b.depotid),MAX(c.styleid),MAX(d.colorid)) AS xuhao,
       bm.id AS merchant_id,b.id AS depot_id,c.id AS style_id,d.id AS color_id,MAX(b.st_area) AS st_area,
       MAX(bm.merchantid) AS merchantid,MAX(bm.s_name) AS merchantname,MAX(b.depotid) AS depotid,MAX(b.s_name) AS depot_name,
       MAX(c.styleid) AS styleid,MAX(c.s_name) AS style_name,MAX(d.colorid) AS colorid,MAX(d.colorname) AS color_name,
       MAX(e.name) AS brand_name,MAX(c.st_year) AS st_year,MAX(c.st_month) AS st_month,MAX(c.st_dl) AS st_dl,MAX(c.st_xl) AS st_xl,
       MAX(c.st_cloth) AS st_cloth,MAX(c.st_xz) AS st_xz,MAX(c.st_type) AS st_type,MAX(c.st_sex) AS st_sex,
       MAX(c.st_pitch) AS st_pitch,MAX(c.st_patern) AS st_patern,MAX(c.st_bd) AS st_bd,MAX(c.st_selltype) AS st_selltype,
       MAX(c.st_form) AS st_form,MAX(c.st_stylist) AS st_stylist,MAX(c.st_price) AS st_price,MAX(c.unit) AS unit,
       MAX(c.comment) AS style_comment,MAX(c.x_price) AS style_xprice,");
            // One column is generated per size. The column names are 'k' or 'p' plus sizeid, and
            // 'four', 'three', 'two' or 'one' plus sizeid. Each line ends with a comma because the
            // fixed totals follow it.
            foreach (DbObject model in arr_size)
            {
                // filter_kc only sets the prefix of the column name, k for one literal and p for
                // the other; both sum k_nums. If filter_kc matches neither, no per-size stock
                // columns are made, but stock_total still sums any stock rows the transit branch
                // added.
                if (p.Get("filter_kc").Value == "目前库存")
                {
                    // size_id is compared as a quoted literal, and SQL Server converts it to
                    // BIGINT to match a.size_id.
                    sql.AppendLine("SUM(CASE a.size_id WHEN '" + model.GetString("size_id") + "' THEN a.k_nums ELSE NULL END) AS 'k" + model.GetString("sizeid") + "',");
                }
                if (p.Get("filter_kc").Value == "可配库存")
                {
                    sql.AppendLine("SUM(CASE a.size_id WHEN '" + model.GetString("size_id") + "' THEN a.k_nums ELSE NULL END) AS 'p" + model.GetString("sizeid") + "',");

                }
            }
            // Each week's columns test only that week's size column, so a sales row from another
            // week, or a stock row, adds nothing. A sold size that is not in the week list still
            // counts in retail_total but gets no column of its own. A listed size with no sales in
            // that slice gives a NULL cell for that summary row.
            foreach (DbObject model in four)
            {
                // Example: a list row with size_id 15 and sizeid X produces SUM(CASE a.foursize_id
                // WHEN '15' THEN a.retail_nums ELSE NULL END) AS 'fourX', and the trailing comma
                // is needed because more columns follow.
                sql.AppendLine("SUM(CASE a.foursize_id WHEN '" + model.GetString("size_id") + "' THEN a.retail_nums ELSE NULL END) AS 'four" + model.GetString("sizeid") + "',");
            }
            foreach (DbObject model in three)
            {
                // Same pattern for the week three weeks back, reading threesize_id and naming
                // columns three plus sizeid.
                sql.AppendLine("SUM(CASE a.threesize_id WHEN '" + model.GetString("size_id") + "' THEN a.retail_nums ELSE NULL END) AS 'three" + model.GetString("sizeid") + "',");
            }
            foreach (DbObject model in two)
            {
                // Same pattern for the week two weeks back, reading twosize_id and naming columns
                // two plus sizeid.
                sql.AppendLine("SUM(CASE a.twosize_id WHEN '" + model.GetString("size_id") + "' THEN a.retail_nums ELSE NULL END) AS 'two" + model.GetString("sizeid") + "',");
            }
            foreach (DbObject model in one)
            {
                // Same pattern for the week just before, reading onesize_id and naming columns one
                // plus sizeid. retail_total below adds all four weeks together, for example 4, 1,
                // 2 and 3 give 10.
                sql.AppendLine("SUM(CASE a.onesize_id WHEN '" + model.GetString("size_id") + "' THEN a.retail_nums ELSE NULL END) AS 'one" + model.GetString("sizeid") + "',");
            }
            // The inner join to b_merchant drops any depot without a parent merchant from the
            // summary. The ALTER TABLE statements add columns that start NULL and are filled by
            // the UPDATE statements below. Rows with no match keep NULL.
            sql.AppendLine(@"SUM(a.k_nums) AS stock_total,SUM(a.retail_nums) AS retail_total
INTO #temp_summery
FROM #temp1 AS a
INNER JOIN dbo.b_depot AS b (NOLOCK) ON a.depot_id = b.id
INNER JOIN dbo.b_style AS c (NOLOCK) ON a.style_id = c.id
INNER JOIN dbo.b_color AS d (NOLOCK) ON a.color_id = d.id
INNER JOIN dbo.b_looksub AS e (NOLOCK) ON e.id = c.brand_id
INNER JOIN dbo.b_merchant AS bm (NOLOCK) ON bm.id=b.parentid
GROUP BY bm.id,b.id,c.id,d.id;

ALTER TABLE #temp_summery ADD minday VARCHAR(10)
ALTER TABLE #temp_summery ADD maxday VARCHAR(10)
ALTER TABLE #temp_summery ADD month_number INT
ALTER TABLE #temp_summery ADD four_number INT
ALTER TABLE #temp_summery ADD three_number INT
ALTER TABLE #temp_summery ADD two_number INT
ALTER TABLE #temp_summery ADD one_number INT
ALTER TABLE #temp_summery ADD thmaxday VARCHAR(10)
ALTER TABLE #temp_summery ADD maxsetday DATETIME
ALTER TABLE #temp_summery ADD ljretail_nums INT
ALTER TABLE #temp_summery ADD ljretail_two_nums INT
ALTER TABLE #temp_summery ADD ljretail_week_nums INT
ALTER TABLE #temp_summery ADD ljretail_seven_nums INT

--更新月销售数量
UPDATE a SET a.month_number=b.retail_nums
FROM #temp_summery AS a INNER JOIN #month_total b
on a.merchant_id=b.id and a.depot_id=b.depot_id and a.style_id=b.style_id and a.color_id=b.color_id

--更新每周合计
UPDATE a SET a.four_number=b.four_total,
             a.three_number = b.three_total,
             a.two_number = b.two_total,
             a.one_number = b.one_total
FROM #temp_summery AS a INNER JOIN #total b
on a.merchant_id=b.merchant_id and a.depot_id=b.depot_id and a.style_id=b.style_id and a.color_id=b.color_id

--更新属性
UPDATE a SET a.minday = b.minday,
             a.maxday = b.maxday,
             a.thmaxday = b.thmaxday,
             a.maxsetday = b.maxsetday,
             a.ljretail_nums = b.ljretail_nums,
             a.ljretail_two_nums = b.ljretail_two_nums,
             a.ljretail_week_nums = b.ljretail_week_nums,
             a.ljretail_seven_nums = b.ljretail_seven_nums
FROM #temp_summery AS a
INNER JOIN (
    SELECT t1.depot_id,t1.style_id,t1.color_id,
           MAX(t1.maxsetday) AS maxsetday, 
           MIN(t1.minday) AS minday,
           MAX(t1.maxday) AS maxday,
           MAX(t1.thmaxday) AS thmaxday,
           SUM(t1.ljretail_nums) AS ljretail_nums, 
           SUM(t1.ljretail_two_nums) AS ljretail_two_nums, 
           SUM(t1.ljretail_week_nums) AS ljretail_week_nums,
           SUM(t1.ljretail_seven_nums) AS ljretail_seven_nums
    FROM #stock_recordsday AS t1
    GROUP BY t1.depot_id,t1.style_id,t1.color_id
) AS b ON a.depot_id = b.depot_id AND a.style_id = b.style_id AND a.color_id = b.color_id

SELECT * 
INTO @@temptable
FROM #temp_summery");
            }
            // Only the two date parameters are passed. Both are used: @filter_begdate sets the
            // weeks and @filter_enddate sets stock, the month and the current week.
            sql.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
            return sql.TableName;

        }

        /// <summary>
        /// Builds a summary with per-size stock and sales columns at the grouping level chosen by
        /// filter_dtype. Stock and sales both go into #temp1 at clothing level: stock rows fill
        /// k_nums, sales rows fill retail_nums, and the chosen branch sums them per key. arr_size
        /// decides which size columns exist; its rows need size_id and sizeid, the fields
        /// QueryData_Size returns.
        /// </summary>
        public string QueryData1(DbReport db, DbArray arr_size, CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.AddPowerDepot(p);
            sql.AddPowerStyle(p);
            // Unlike the #temp1 of QueryData_Rises_Main, this one carries clothing_id and no
            // rptsizegrp_id, because the size columns come from arr_size rather than from a pivot
            // over size-group labels.
            sql.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#cloth')<>0 DROP TABLE #cloth;
SELECT a.id AS clothing_id,a.style_id,a.color_id,a.size_id
INTO #cloth
FROM dbo.b_clothing AS a (NOLOCK)
INNER JOIN #sty AS b ON a.style_id = b.id

IF OBJECT_ID('tempdb..#temp1') <> 0 DROP TABLE #temp1
CREATE TABLE #temp1(depot_id BIGINT,clothing_id BIGINT,style_id BIGINT,color_id BIGINT,size_id BIGINT,k_nums INT,retail_nums INT)");
            // Sales for the date range go in before stock, so that the stock EXISTS filter can see
            // them. Keys whose sales net to zero are left out by the HAVING clause.
            sql.AppendLine(@"
INSERT INTO #temp1(depot_id,clothing_id,style_id,color_id,size_id,retail_nums)
SELECT a.depot_id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id,SUM(b.nums) AS retail_nums
FROM dbo.u_retail AS a (NOLOCK)
INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id = b.code 
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #cloth AS t2 ON b.clothing_id = t2.clothing_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY a.depot_id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id
HAVING ISNULL(SUM(b.nums),0) != 0;");
            // The flag is compared with the exact string False. True, an empty value, or a
            // differently cased false all take the ledger branch.
            if (p.Get("filter_zt_visible").Value == "False")
            {
                // The k_num variant. The value goes into k_nums by position, not by the
                // retail_nums alias.
                if (p.Get("filter_kc").Value == "目前库存")
                {
                    sql.AppendLine(@"
INSERT INTO #temp1(depot_id,clothing_id,style_id,color_id,size_id,k_nums)
SELECT a.depot_id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id,SUM(a.k_num) AS retail_nums
FROM dbo.b_stock AS a (NOLOCK)
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #cloth AS t2 ON a.clothing_id = t2.clothing_id
WHERE 1 = 1");
                }
                // The p_num variant, also stored in k_nums.
                if (p.Get("filter_kc").Value == "可配库存")
                {
                    sql.AppendLine(@"
INSERT INTO #temp1(depot_id,clothing_id,style_id,color_id,size_id,k_nums)
SELECT a.depot_id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id,SUM(a.p_num) AS retail_nums
FROM dbo.b_stock AS a (NOLOCK)
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #cloth AS t2 ON a.clothing_id = t2.clothing_id
WHERE 1 = 1");
                }
                // Sales-based filter at depot and style level, the same as in Query_WeekData1. It
                // is looser than the size-level filter in QueryData_Rises_Main.
                if (p.Get("filter_noretail_visible").Value == "False" && (p.Get("filter_kc").Value == "目前库存" || p.Get("filter_kc").Value == "可配库存"))
                {
                    sql.AppendLine(@"
AND EXISTS(SELECT 1 
FROM #temp1 AS k 
WHERE k.depot_id = a.depot_id AND k.style_id = t2.style_id AND ISNULL(k.retail_nums,0) != 0)");
                }
                // The GROUP BY and the HAVING that follow close whichever stock INSERT was
                // appended. When filter_kc matches neither literal, none of these pieces is added
                // and no stock rows exist.
                if (p.Get("filter_kc").Value == "目前库存" || p.Get("filter_kc").Value == "可配库存")
                {
                    sql.AppendLine(@"GROUP BY a.depot_id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id");
                }
                // HAVING sums the same column the SELECT used, so a depot and clothing key whose
                // stock rows total zero is left out; rows of 4 and -4 give no row.
                if (p.Get("filter_kc").Value == "目前库存")
                {
                    sql.AppendLine(@"HAVING SUM(a.k_num) != 0;");
                }
                if (p.Get("filter_kc").Value == "可配库存")
                {
                    sql.AppendLine(@"HAVING SUM(a.p_num) != 0;");
                }
            }

            else
            {
                // Both the ledger balance and the transit quantity drop keys that net to zero
                // before they are merged. The final HAVING then drops keys whose combined total is
                // zero.
                sql.AppendLine(@"
IF OBJECT_ID('tempdb..#jschz') <> 0 DROP TABLE #jschz;
SELECT a.depot_id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id,SUM(a.io_type * a.nums) AS qm_kc
INTO #jschz
FROM dbo.b_stock_records AS a
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #cloth AS t2 ON a.clothing_id = t2.clothing_id
WHERE a.byjxc = 1 AND a.sure_date <= @filter_enddate
GROUP BY a.depot_id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id
HAVING SUM(a.io_type * a.nums) != 0;
 
--计算在途
INSERT INTO #jschz(depot_id,clothing_id,style_id,color_id,size_id,qm_kc)
SELECT a.depot_id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id,SUM(a.nums) AS qm_kc
FROM dbo.b_stock_transport AS a
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #cloth AS t2 ON a.clothing_id = t2.clothing_id
WHERE a.sure_date <= @filter_enddate AND (a.get_sure = 0 OR a.getsure_date > @filter_enddate)
GROUP BY a.depot_id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id
HAVING SUM(a.nums) != 0;

INSERT INTO #temp1(depot_id,clothing_id,style_id,color_id,size_id,k_nums)
SELECT a.depot_id,a.clothing_id,a.style_id,a.color_id,a.size_id,SUM(a.qm_kc) AS k_nums
FROM #jschz AS a
WHERE 1 = 1");
                // The same depot and style test as the non-transit branch, applied to the #jschz
                // rows.
                if (p.Get("filter_noretail_visible").Value == "False")
                {
                    sql.AppendLine("AND EXISTS(SELECT 1 FROM #temp1 AS k WHERE k.depot_id = a.depot_id AND k.style_id = a.style_id AND ISNULL(k.retail_nums,0) != 0)");
                }
                // Merges ledger and transit per clothing key and drops keys whose combined
                // quantity is zero.
                sql.AppendLine(@"
GROUP BY a.depot_id,a.clothing_id,a.style_id,a.color_id,a.size_id
HAVING SUM(a.qm_kc) != 0;");
            }


            // Uses the same week bounds and per-record ledger table as Query_WeekData1. Example: a
            // Wednesday end date gives @monday as the Monday two days earlier and @weekday as the
            // following Sunday 23:59:59.997. A Sunday end date gives the Monday six days before
            // and that same Sunday. #stock_recordsday is built for every filter_dtype, and each
            // branch below rolls it up to its own key in its UPDATE.
            sql.AppendLine(@"
DECLARE @monday DATETIME,@weekday DATETIME,@num INT,@day DATETIME; 
SET DATEFIRST 1;  
SET @day = @filter_enddate ; 
SELECT @num = DATEPART(WEEKDAY, @day);
IF (@num = 7)
BEGIN
    SELECT  @monday = DATEADD(WEEK, DATEDIFF(WEEK, 0, @day) - 1, 0);
    SELECT  @weekday = DATEADD(ms, -3, DATEADD(WEEK, DATEDIFF(WEEK, -6, @day) - 1, 0));
END;
ELSE
BEGIN
    SELECT  @monday = DATEADD(WEEK, DATEDIFF(WEEK, 0, @day), 0);
    SELECT  @weekday = DATEADD(ms, -3, DATEADD(WEEK, DATEDIFF(WEEK, -6, @day), 0));
END;

IF OBJECT_ID('tempdb.dbo.#stock_recordsday') <> 0 DROP TABLE #stock_recordsday;
SELECT a.depot_id,a.clothing_id,b.style_id,b.color_id,b.size_id,
	CASE WHEN a.formtype IN (5, 7, 9) THEN CONVERT(VARCHAR(10), a.sure_date, 126) END AS minday,
	CASE WHEN a.formtype IN (5, 7, 9) THEN CONVERT(VARCHAR(10), a.sure_date, 126) END AS maxday,
	CASE WHEN a.formtype IN (10, 6, 8) THEN CONVERT(VARCHAR(10), a.sure_date, 126) END AS thmaxday,
	CASE WHEN a.formtype = 12 THEN CONVERT(VARCHAR(10), a.sure_date, 126) END AS maxsetday,
	CASE WHEN a.formtype = 12 THEN a.nums END AS ljretail_nums,
	CASE WHEN a.formtype = 12 AND DATEDIFF(dd, a.sure_date, GETDATE()) <= 15 THEN a.nums END AS ljretail_two_nums, 
	CASE WHEN a.formtype = 12 AND a.sure_date BETWEEN @monday AND @weekday THEN a.nums END AS ljretail_week_nums,
	CASE WHEN a.formtype = 12 AND DATEDIFF(dd, a.sure_date, GETDATE()) <= 7 THEN a.nums END AS ljretail_seven_nums
INTO #stock_recordsday
FROM b_stock_records a
INNER JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id = b.id
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #sty AS t2 ON b.style_id = t2.id
WHERE a.byjxc = 1 AND a.formtype IN (5, 6, 7, 8, 9, 10, 12)");
            // Each branch below creates #temp_summery from scratch, so at most one of them should
            // match. The filter_dtype values are compared as exact strings.
            if (p.Get("filter_dtype").Value == "按结算方汇总")
            {
                // Merchant level: one row per parent merchant of the depots in #temp1, numbered by
                // merchant code. Depots without a parent merchant are dropped by the inner join to
                // b_merchant.
                sql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_summery') <> 0 DROP TABLE #temp_summery;
SELECT ROW_NUMBER() OVER(ORDER BY MAX(bm.merchantid)) AS xuhao,
       bm.id AS merchant_id,
       MAX(bm.merchantid) AS merchantid,MAX(bm.s_name) AS merchantname,");

                // For each size the stock column comes first and the r column second, so the names
                // come out in pairs of k or p and r, in arr_size order.
                foreach (DbObject model in arr_size)
                {
                    if (p.Get("filter_kc").Value == "目前库存")
                    {
                        // Example: size_id 15 with sizeid X gives a column named kX that sums
                        // k_nums only where size_id is 15.
                        sql.AppendLine("SUM(CASE a.size_id WHEN '" + model.GetString("size_id") + "' THEN a.k_nums ELSE NULL END) AS 'k" + model.GetString("sizeid") + "',");

                    }
                    if (p.Get("filter_kc").Value == "可配库存")
                    {
                        sql.AppendLine("SUM(CASE a.size_id WHEN '" + model.GetString("size_id") + "' THEN a.k_nums ELSE NULL END) AS 'p" + model.GetString("sizeid") + "',");

                    }
                    // Each size gets a stock column and an 'r' sales column next to it. Only one
                    // of the k and p lines is added, depending on filter_kc.
                    sql.AppendLine("SUM(CASE a.size_id WHEN '" + model.GetString("size_id") + "' THEN a.retail_nums ELSE NULL END) AS 'r" + model.GetString("sizeid") + "',");
                }
                // The UPDATE maps each ledger row's depot to its merchant through
                // b_depot.parentid, so the dates and counts roll up to the same merchant key as
                // the summary. Summary rows with no ledger record keep NULL in the added columns,
                // because the UPDATE uses an inner join.
                sql.AppendLine(@"SUM(a.k_nums) AS stock_total,SUM(a.retail_nums) AS retail_total
INTO #temp_summery
FROM #temp1 AS a
INNER JOIN dbo.b_depot AS b (NOLOCK) ON a.depot_id = b.id
INNER JOIN dbo.b_merchant AS bm (NOLOCK) ON bm.id = b.parentid
GROUP BY bm.id;

ALTER TABLE #temp_summery ADD minday VARCHAR(10)
ALTER TABLE #temp_summery ADD maxday VARCHAR(10)
ALTER TABLE #temp_summery ADD thmaxday VARCHAR(10)
ALTER TABLE #temp_summery ADD maxsetday DATETIME
ALTER TABLE #temp_summery ADD ljretail_nums INT
ALTER TABLE #temp_summery ADD ljretail_two_nums INT
ALTER TABLE #temp_summery ADD ljretail_week_nums INT
ALTER TABLE #temp_summery ADD ljretail_seven_nums INT

--更新属性
UPDATE a SET a.minday = b.minday,
             a.maxday = b.maxday,
             a.thmaxday = b.thmaxday,
             a.maxsetday = b.maxsetday,
             a.ljretail_nums = b.ljretail_nums,
             a.ljretail_two_nums = b.ljretail_two_nums,
             a.ljretail_week_nums = b.ljretail_week_nums,
             a.ljretail_seven_nums = b.ljretail_seven_nums
FROM #temp_summery AS a
INNER JOIN (
    SELECT t3.id AS merchant_id,
           MAX(t1.maxsetday) AS maxsetday, 
           MIN(t1.minday) AS minday,
           MAX(t1.maxday) AS maxday,
           MAX(t1.thmaxday) AS thmaxday,
           SUM(t1.ljretail_nums) AS ljretail_nums, 
           SUM(t1.ljretail_two_nums) AS ljretail_two_nums, 
           SUM(t1.ljretail_week_nums) AS ljretail_week_nums,
           SUM(t1.ljretail_seven_nums) AS ljretail_seven_nums
    FROM #stock_recordsday AS t1
    INNER JOIN dbo.b_depot AS t2 (NOLOCK) ON t1.depot_id = t2.id
    INNER JOIN dbo.b_merchant AS t3 (NOLOCK) ON t3.id = t2.parentid
    GROUP BY t3.id
) AS b ON a.merchant_id = b.merchant_id

SELECT * 
INTO @@temptable
FROM #temp_summery");
            }
            // Merchant and style: one row per parent merchant and style, numbered by merchant code
            // and then style code. The ledger subquery groups the same way before the UPDATE.
            if (p.Get("filter_dtype").Value == "按结算方+款式汇总")
            {
                sql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_summery') <> 0 DROP TABLE #temp_summery;
SELECT ROW_NUMBER() OVER(ORDER BY MAX(bm.merchantid),MAX(c.styleid)) AS xuhao,
       bm.id AS merchant_id,c.id AS style_id,
       MAX(bm.merchantid) AS merchantid,MAX(bm.s_name) AS merchantname,MAX(c.styleid) AS styleid,MAX(c.s_name) AS style_name,MAX(e.name) AS brand_name,
       MAX(c.st_year) AS st_year,MAX(c.st_month) AS st_month,MAX(c.st_dl) AS st_dl,MAX(c.st_xl) AS st_xl,
       MAX(c.st_cloth) AS st_cloth,MAX(c.st_xz) AS st_xz,MAX(c.st_type) AS st_type,MAX(c.st_sex) AS st_sex,
       MAX(c.st_pitch) AS st_pitch,MAX(c.st_patern) AS st_patern,MAX(c.st_bd) AS st_bd,MAX(c.st_selltype) AS st_selltype,
       MAX(c.st_form) AS st_form,MAX(c.st_stylist) AS st_stylist,MAX(c.st_price) AS st_price,MAX(c.unit) AS unit,
       MAX(c.comment) AS style_comment,MAX(c.x_price) AS style_xprice,");
                foreach (DbObject model in arr_size)
                {
                    if (p.Get("filter_kc").Value == "目前库存")
                    {
                        sql.AppendLine("SUM(CASE a.size_id WHEN '" + model.GetString("size_id") + "' THEN a.k_nums ELSE NULL END) AS 'k" + model.GetString("sizeid") + "',");

                    }
                    if (p.Get("filter_kc").Value == "可配库存")
                    {
                        sql.AppendLine("SUM(CASE a.size_id WHEN '" + model.GetString("size_id") + "' THEN a.k_nums ELSE NULL END) AS 'p" + model.GetString("sizeid") + "',");

                    }
                    sql.AppendLine("SUM(CASE a.size_id WHEN '" + model.GetString("size_id") + "' THEN a.retail_nums ELSE NULL END) AS 'r" + model.GetString("sizeid") + "',");
                }
                // The inner join to b_looksub on brand_id also removes styles that have no
                // matching brand row, in addition to depots without a merchant.
                sql.AppendLine(@"SUM(a.k_nums) AS stock_total,SUM(a.retail_nums) AS retail_total
INTO #temp_summery
FROM #temp1 AS a
INNER JOIN dbo.b_depot AS b (NOLOCK) ON a.depot_id=b.id
INNER JOIN dbo.b_style AS c (NOLOCK) ON a.style_id=c.id
INNER JOIN dbo.b_looksub AS e (NOLOCK) ON e.id=c.brand_id
INNER JOIN dbo.b_merchant AS bm (NOLOCK) ON bm.id=b.parentid
GROUP BY bm.id,c.id;

ALTER TABLE #temp_summery ADD minday VARCHAR(10)
ALTER TABLE #temp_summery ADD maxday VARCHAR(10)
ALTER TABLE #temp_summery ADD thmaxday VARCHAR(10)
ALTER TABLE #temp_summery ADD maxsetday DATETIME
ALTER TABLE #temp_summery ADD ljretail_nums INT
ALTER TABLE #temp_summery ADD ljretail_two_nums INT
ALTER TABLE #temp_summery ADD ljretail_week_nums INT
ALTER TABLE #temp_summery ADD ljretail_seven_nums INT

--更新属性
UPDATE a SET a.minday = b.minday,
             a.maxday = b.maxday,
             a.thmaxday = b.thmaxday,
             a.maxsetday = b.maxsetday,
             a.ljretail_nums = b.ljretail_nums,
             a.ljretail_two_nums = b.ljretail_two_nums,
             a.ljretail_week_nums = b.ljretail_week_nums,
             a.ljretail_seven_nums = b.ljretail_seven_nums
FROM #temp_summery AS a
INNER JOIN (
    SELECT t3.id AS merchant_id,t1.style_id,
           MAX(t1.maxsetday) AS maxsetday, 
           MIN(t1.minday) AS minday,
           MAX(t1.maxday) AS maxday,
           MAX(t1.thmaxday) AS thmaxday,
           SUM(t1.ljretail_nums) AS ljretail_nums, 
           SUM(t1.ljretail_two_nums) AS ljretail_two_nums, 
           SUM(t1.ljretail_week_nums) AS ljretail_week_nums,
           SUM(t1.ljretail_seven_nums) AS ljretail_seven_nums
    FROM #stock_recordsday AS t1
    INNER JOIN dbo.b_depot AS t2 (NOLOCK) ON t1.depot_id = t2.id
    INNER JOIN dbo.b_merchant AS t3 (NOLOCK) ON t3.id = t2.parentid
    GROUP BY t3.id,t1.style_id
) AS b ON a.merchant_id = b.merchant_id AND a.style_id = b.style_id

SELECT * 
INTO @@temptable
FROM #temp_summery");
            }
            // Merchant, style and color: one row per merchant, style and color, with b_color
            // supplying the color code and name.
            if (p.Get("filter_dtype").Value == "按结算方+款式+颜色汇总")
            {
                sql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_summery') <> 0 DROP TABLE #temp_summery;
SELECT ROW_NUMBER() OVER(ORDER BY MAX(bm.merchantid),MAX(c.styleid),MAX(d.colorid)) AS xuhao,
       bm.id AS merchant_id,c.id AS style_id,d.id AS color_id,
       MAX(bm.merchantid) AS merchantid,MAX(bm.s_name) AS merchantname,MAX(c.styleid) AS styleid,MAX(c.s_name) AS style_name,
       MAX(d.colorid) AS colorid,MAX(d.colorname) AS color_name,MAX(e.name) AS brand_name,
       MAX(c.st_year) AS st_year,MAX(c.st_month) AS st_month,MAX(c.st_dl) AS st_dl,MAX(c.st_xl) AS st_xl,
       MAX(c.st_cloth) AS st_cloth,MAX(c.st_xz) AS st_xz,MAX(c.st_type) AS st_type,MAX(c.st_sex) AS st_sex,
       MAX(c.st_pitch) AS st_pitch,MAX(c.st_patern) AS st_patern,MAX(c.st_bd) AS st_bd,MAX(c.st_selltype) AS st_selltype,
       MAX(c.st_form) AS st_form,MAX(c.st_stylist) AS st_stylist,MAX(c.st_price) AS st_price,MAX(c.unit) AS unit,
       MAX(c.comment) AS style_comment,MAX(c.x_price) AS style_xprice,");
                foreach (DbObject model in arr_size)
                {
                    if (p.Get("filter_kc").Value == "目前库存")
                    {
                        sql.AppendLine("SUM(CASE a.size_id WHEN '" + model.GetString("size_id") + "' THEN a.k_nums ELSE NULL END) AS 'k" + model.GetString("sizeid") + "',");

                    }
                    if (p.Get("filter_kc").Value == "可配库存")
                    {
                        sql.AppendLine("SUM(CASE a.size_id WHEN '" + model.GetString("size_id") + "' THEN a.k_nums ELSE NULL END) AS 'p" + model.GetString("sizeid") + "',");

                    }
                    sql.AppendLine("SUM(CASE a.size_id WHEN '" + model.GetString("size_id") + "' THEN a.retail_nums ELSE NULL END) AS 'r" + model.GetString("sizeid") + "',");
                }
                // The UPDATE key adds color to merchant and style, matching the GROUP BY of the
                // summary.
                sql.AppendLine(@"SUM(a.k_nums) AS stock_total,SUM(a.retail_nums) AS retail_total
INTO #temp_summery
FROM #temp1 AS a
INNER JOIN dbo.b_depot AS b (NOLOCK) ON a.depot_id=b.id
INNER JOIN dbo.b_style AS c (NOLOCK) ON a.style_id=c.id
INNER JOIN dbo.b_color AS d (NOLOCK) ON a.color_id = d.id
INNER JOIN dbo.b_looksub AS e (NOLOCK) ON e.id=c.brand_id
INNER JOIN dbo.b_merchant AS bm (NOLOCK) ON bm.id=b.parentid
GROUP BY bm.id,c.id,d.id;

ALTER TABLE #temp_summery ADD minday VARCHAR(10)
ALTER TABLE #temp_summery ADD maxday VARCHAR(10)
ALTER TABLE #temp_summery ADD thmaxday VARCHAR(10)
ALTER TABLE #temp_summery ADD maxsetday DATETIME
ALTER TABLE #temp_summery ADD ljretail_nums INT
ALTER TABLE #temp_summery ADD ljretail_two_nums INT
ALTER TABLE #temp_summery ADD ljretail_week_nums INT
ALTER TABLE #temp_summery ADD ljretail_seven_nums INT

--更新属性
UPDATE a SET a.minday = b.minday,
             a.maxday = b.maxday,
             a.thmaxday = b.thmaxday,
             a.maxsetday = b.maxsetday,
             a.ljretail_nums = b.ljretail_nums,
             a.ljretail_two_nums = b.ljretail_two_nums,
             a.ljretail_week_nums = b.ljretail_week_nums,
             a.ljretail_seven_nums = b.ljretail_seven_nums
FROM #temp_summery AS a
INNER JOIN (
    SELECT t3.id AS merchant_id,t1.style_id,t1.color_id,
           MAX(t1.maxsetday) AS maxsetday, 
           MIN(t1.minday) AS minday,
           MAX(t1.maxday) AS maxday,
           MAX(t1.thmaxday) AS thmaxday,
           SUM(t1.ljretail_nums) AS ljretail_nums, 
           SUM(t1.ljretail_two_nums) AS ljretail_two_nums, 
           SUM(t1.ljretail_week_nums) AS ljretail_week_nums,
           SUM(t1.ljretail_seven_nums) AS ljretail_seven_nums
    FROM #stock_recordsday AS t1
    INNER JOIN dbo.b_depot AS t2 (NOLOCK) ON t1.depot_id = t2.id
    INNER JOIN dbo.b_merchant AS t3 (NOLOCK) ON t3.id = t2.parentid
    GROUP BY t3.id,t1.style_id,t1.color_id
) AS b ON a.merchant_id = b.merchant_id AND a.style_id = b.style_id AND a.color_id = b.color_id

SELECT * 
INTO @@temptable
FROM #temp_summery");
            }
            // Depot level: one row per depot. The summary still joins b_merchant, so a depot
            // without a parent merchant is dropped, while the ledger subquery groups by depot_id
            // alone.
            if (p.Get("filter_dtype").Value == "按店铺汇总")
            {
                sql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_summery') <> 0 DROP TABLE #temp_summery;
SELECT ROW_NUMBER() OVER(ORDER BY MAX(bm.merchantid),MAX(b.depotid)) AS xuhao,
       bm.id AS merchant_id,b.id AS depot_id,
       MAX(bm.merchantid) AS merchantid,MAX(bm.s_name) AS merchantname,MAX(b.depotid) AS depotid,MAX(b.s_name) AS depot_name,");
                foreach (DbObject model in arr_size)
                {
                    if (p.Get("filter_kc").Value == "目前库存")
                    {
                        sql.AppendLine("SUM(CASE a.size_id WHEN '" + model.GetString("size_id") + "' THEN a.k_nums ELSE NULL END) AS 'k" + model.GetString("sizeid") + "',");
                    }
                    if (p.Get("filter_kc").Value == "可配库存")
                    {
                        sql.AppendLine("SUM(CASE a.size_id WHEN '" + model.GetString("size_id") + "' THEN a.k_nums ELSE NULL END) AS 'p" + model.GetString("sizeid") + "',");
                    }
                    sql.AppendLine("SUM(CASE a.size_id WHEN '" + model.GetString("size_id") + "' THEN a.retail_nums ELSE NULL END) AS 'r" + model.GetString("sizeid") + "',");
                }
                sql.AppendLine(@"SUM(a.k_nums) AS stock_total,SUM(a.retail_nums) AS retail_total
INTO #temp_summery
FROM #temp1 AS a
INNER JOIN dbo.b_depot AS b (NOLOCK) ON a.depot_id = b.id
INNER JOIN dbo.b_merchant AS bm (NOLOCK) ON bm.id=b.parentid
GROUP BY bm.id,b.id;

ALTER TABLE #temp_summery ADD minday VARCHAR(10)
ALTER TABLE #temp_summery ADD maxday VARCHAR(10)
ALTER TABLE #temp_summery ADD thmaxday VARCHAR(10)
ALTER TABLE #temp_summery ADD maxsetday DATETIME
ALTER TABLE #temp_summery ADD ljretail_nums INT
ALTER TABLE #temp_summery ADD ljretail_two_nums INT
ALTER TABLE #temp_summery ADD ljretail_week_nums INT
ALTER TABLE #temp_summery ADD ljretail_seven_nums INT

--更新属性
UPDATE a SET a.minday = b.minday,
             a.maxday = b.maxday,
             a.thmaxday = b.thmaxday,
             a.maxsetday = b.maxsetday,
             a.ljretail_nums = b.ljretail_nums,
             a.ljretail_two_nums = b.ljretail_two_nums,
             a.ljretail_week_nums = b.ljretail_week_nums,
             a.ljretail_seven_nums = b.ljretail_seven_nums
FROM #temp_summery AS a
INNER JOIN (
    SELECT t1.depot_id,
           MAX(t1.maxsetday) AS maxsetday, 
           MIN(t1.minday) AS minday,
           MAX(t1.maxday) AS maxday,
           MAX(t1.thmaxday) AS thmaxday,
           SUM(t1.ljretail_nums) AS ljretail_nums, 
           SUM(t1.ljretail_two_nums) AS ljretail_two_nums, 
           SUM(t1.ljretail_week_nums) AS ljretail_week_nums,
           SUM(t1.ljretail_seven_nums) AS ljretail_seven_nums
    FROM #stock_recordsday AS t1
    GROUP BY t1.depot_id
) AS b ON a.depot_id = b.depot_id

SELECT * 
INTO @@temptable
FROM #temp_summery");
            }
            // Depot and style, numbered by merchant code, depot code and then style code.
            if (p.Get("filter_dtype").Value == "按店铺+款式汇总")
            {
                sql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_summery') <> 0 DROP TABLE #temp_summery;
SELECT ROW_NUMBER() OVER(ORDER BY MAX(bm.merchantid),MAX(b.depotid),MAX(c.styleid)) AS xuhao,
       bm.id AS merchant_id,b.id AS depot_id,c.id AS style_id,
       MAX(bm.merchantid) AS merchantid,MAX(bm.s_name) AS merchantname,MAX(b.depotid) AS depotid,MAX(b.s_name) AS depot_name,
       MAX(c.styleid) AS styleid,MAX(c.s_name) AS style_name,MAX(e.name) AS brand_name,
       MAX(c.st_year) AS st_year,MAX(c.st_month) AS st_month,MAX(c.st_dl) AS st_dl,MAX(c.st_xl) AS st_xl,
       MAX(c.st_cloth) AS st_cloth,MAX(c.st_xz) AS st_xz,MAX(c.st_type) AS st_type,MAX(c.st_sex) AS st_sex,
       MAX(c.st_pitch) AS st_pitch,MAX(c.st_patern) AS st_patern,MAX(c.st_bd) AS st_bd,MAX(c.st_selltype) AS st_selltype,
       MAX(c.st_form) AS st_form,MAX(c.st_stylist) AS st_stylist,MAX(c.st_price) AS st_price,MAX(c.unit) AS unit,
       MAX(c.comment) AS style_comment,MAX(c.x_price) AS style_xprice,");
                foreach (DbObject model in arr_size)
                {
                    if (p.Get("filter_kc").Value == "目前库存")
                    {
                        sql.AppendLine("SUM(CASE a.size_id WHEN '" + model.GetString("size_id") + "' THEN a.k_nums ELSE NULL END) AS 'k" + model.GetString("sizeid") + "',");
                    }
                    if (p.Get("filter_kc").Value == "可配库存")
                    {
                        sql.AppendLine("SUM(CASE a.size_id WHEN '" + model.GetString("size_id") + "' THEN a.k_nums ELSE NULL END) AS 'p" + model.GetString("sizeid") + "',");
                    }
                    sql.AppendLine("SUM(CASE a.size_id WHEN '" + model.GetString("size_id") + "' THEN a.retail_nums ELSE NULL END) AS 'r" + model.GetString("sizeid") + "',");
                }
                // Brand and merchant are both inner joins here, so a row needs a brand for its
                // style and a merchant for its depot.
                sql.AppendLine(@"SUM(a.k_nums) AS stock_total,SUM(a.retail_nums) AS retail_total
INTO #temp_summery
FROM #temp1 AS a
INNER JOIN dbo.b_depot AS b (NOLOCK) ON a.depot_id = b.id
INNER JOIN dbo.b_style AS c (NOLOCK) ON a.style_id = c.id
INNER JOIN dbo.b_looksub AS e (NOLOCK) ON e.id = c.brand_id
INNER JOIN dbo.b_merchant AS bm (NOLOCK) ON bm.id=b.parentid
GROUP BY bm.id,b.id,c.id;

ALTER TABLE #temp_summery ADD minday VARCHAR(10)
ALTER TABLE #temp_summery ADD maxday VARCHAR(10)
ALTER TABLE #temp_summery ADD thmaxday VARCHAR(10)
ALTER TABLE #temp_summery ADD maxsetday DATETIME
ALTER TABLE #temp_summery ADD ljretail_nums INT
ALTER TABLE #temp_summery ADD ljretail_two_nums INT
ALTER TABLE #temp_summery ADD ljretail_week_nums INT
ALTER TABLE #temp_summery ADD ljretail_seven_nums INT

--更新属性
UPDATE a SET a.minday = b.minday,
             a.maxday = b.maxday,
             a.thmaxday = b.thmaxday,
             a.maxsetday = b.maxsetday,
             a.ljretail_nums = b.ljretail_nums,
             a.ljretail_two_nums = b.ljretail_two_nums,
             a.ljretail_week_nums = b.ljretail_week_nums,
             a.ljretail_seven_nums = b.ljretail_seven_nums
FROM #temp_summery AS a
INNER JOIN (
    SELECT t1.depot_id,t1.style_id,
           MAX(t1.maxsetday) AS maxsetday, 
           MIN(t1.minday) AS minday,
           MAX(t1.maxday) AS maxday,
           MAX(t1.thmaxday) AS thmaxday,
           SUM(t1.ljretail_nums) AS ljretail_nums, 
           SUM(t1.ljretail_two_nums) AS ljretail_two_nums, 
           SUM(t1.ljretail_week_nums) AS ljretail_week_nums,
           SUM(t1.ljretail_seven_nums) AS ljretail_seven_nums
    FROM #stock_recordsday AS t1
    GROUP BY t1.depot_id,t1.style_id
) AS b ON a.depot_id = b.depot_id AND a.style_id = b.style_id

SELECT * 
INTO @@temptable
FROM #temp_summery");
            }
            // Depot, style and color: the same key as the one grouping of Query_WeekData1, here
            // without the weekly and month columns.
            if (p.Get("filter_dtype").Value == "按店铺+款式+颜色汇总")
            {
                sql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_summery') <> 0 DROP TABLE #temp_summery;
SELECT ROW_NUMBER() OVER(ORDER BY MAX(bm.merchantid),MAX(b.depotid),MAX(c.styleid),MAX(d.colorid)) AS xuhao,
       bm.id AS merchant_id,b.id AS depot_id,c.id AS style_id,d.id AS color_id,
       MAX(bm.merchantid) AS merchantid,MAX(bm.s_name) AS merchantname,MAX(b.depotid) AS depotid,MAX(b.s_name) AS depot_name,
       MAX(c.styleid) AS styleid,MAX(c.s_name) AS style_name,MAX(d.colorid) AS colorid,MAX(d.colorname) AS color_name,
       MAX(e.name) AS brand_name,MAX(c.st_year) AS st_year,MAX(c.st_month) AS st_month,MAX(c.st_dl) AS st_dl,MAX(c.st_xl) AS st_xl,
       MAX(c.st_cloth) AS st_cloth,MAX(c.st_xz) AS st_xz,MAX(c.st_type) AS st_type,MAX(c.st_sex) AS st_sex,
       MAX(c.st_pitch) AS st_pitch,MAX(c.st_patern) AS st_patern,MAX(c.st_bd) AS st_bd,MAX(c.st_selltype) AS st_selltype,
       MAX(c.st_form) AS st_form,MAX(c.st_stylist) AS st_stylist,MAX(c.st_price) AS st_price,MAX(c.unit) AS unit,
       MAX(c.comment) AS style_comment,MAX(c.x_price) AS style_xprice,");
                foreach (DbObject model in arr_size)
                {
                    if (p.Get("filter_kc").Value == "目前库存")
                    {
                        sql.AppendLine("SUM(CASE a.size_id WHEN '" + model.GetString("size_id") + "' THEN a.k_nums ELSE NULL END) AS 'k" + model.GetString("sizeid") + "',");
                    }
                    if (p.Get("filter_kc").Value == "可配库存")
                    {
                        sql.AppendLine("SUM(CASE a.size_id WHEN '" + model.GetString("size_id") + "' THEN a.k_nums ELSE NULL END) AS 'p" + model.GetString("sizeid") + "',");
                    }
                    sql.AppendLine("SUM(CASE a.size_id WHEN '" + model.GetString("size_id") + "' THEN a.retail_nums ELSE NULL END) AS 'r" + model.GetString("sizeid") + "',");
                }
                // The UPDATE matches on depot, style and color directly, with no merchant step.
                sql.AppendLine(@"SUM(a.k_nums) AS stock_total,SUM(a.retail_nums) AS retail_total
INTO #temp_summery
FROM #temp1 AS a
INNER JOIN dbo.b_depot AS b (NOLOCK) ON a.depot_id = b.id
INNER JOIN dbo.b_style AS c (NOLOCK) ON a.style_id = c.id
INNER JOIN dbo.b_color AS d (NOLOCK) ON a.color_id = d.id
INNER JOIN dbo.b_looksub AS e (NOLOCK) ON e.id = c.brand_id
INNER JOIN dbo.b_merchant AS bm (NOLOCK) ON bm.id=b.parentid
GROUP BY bm.id,b.id,c.id,d.id;

ALTER TABLE #temp_summery ADD minday VARCHAR(10)
ALTER TABLE #temp_summery ADD maxday VARCHAR(10)
ALTER TABLE #temp_summery ADD thmaxday VARCHAR(10)
ALTER TABLE #temp_summery ADD maxsetday DATETIME
ALTER TABLE #temp_summery ADD ljretail_nums INT
ALTER TABLE #temp_summery ADD ljretail_two_nums INT
ALTER TABLE #temp_summery ADD ljretail_week_nums INT
ALTER TABLE #temp_summery ADD ljretail_seven_nums INT

--更新属性
UPDATE a SET a.minday = b.minday,
             a.maxday = b.maxday,
             a.thmaxday = b.thmaxday,
             a.maxsetday = b.maxsetday,
             a.ljretail_nums = b.ljretail_nums,
             a.ljretail_two_nums = b.ljretail_two_nums,
             a.ljretail_week_nums = b.ljretail_week_nums,
             a.ljretail_seven_nums = b.ljretail_seven_nums
FROM #temp_summery AS a
INNER JOIN (
    SELECT t1.depot_id,t1.style_id,t1.color_id,
           MAX(t1.maxsetday) AS maxsetday, 
           MIN(t1.minday) AS minday,
           MAX(t1.maxday) AS maxday,
           MAX(t1.thmaxday) AS thmaxday,
           SUM(t1.ljretail_nums) AS ljretail_nums, 
           SUM(t1.ljretail_two_nums) AS ljretail_two_nums, 
           SUM(t1.ljretail_week_nums) AS ljretail_week_nums,
           SUM(t1.ljretail_seven_nums) AS ljretail_seven_nums
    FROM #stock_recordsday AS t1
    GROUP BY t1.depot_id,t1.style_id,t1.color_id
) AS b ON a.depot_id = b.depot_id AND a.style_id = b.style_id AND a.color_id = b.color_id

SELECT * 
INTO @@temptable
FROM #temp_summery");
            }
            // The three values share this branch and produce the same SQL. It differs from the
            // depot, style and color branch above only in the numbering order: style code, color
            // code, depot code, then merchant code.
            if ((p.Get("filter_dtype").Value == "按款式+颜色+店铺汇总") || (p.Get("filter_dtype").Value == "按款式+颜色+店铺汇总(红人定制)") || (p.Get("filter_dtype").Value == "按款式+颜色+店铺汇总(纤依定制)"))
            {
                sql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_summery') <> 0 DROP TABLE #temp_summery;
SELECT ROW_NUMBER() OVER(ORDER BY MAX(c.styleid),MAX(d.colorid),MAX(b.depotid),MAX(bm.merchantid)) AS xuhao,
       bm.id AS merchant_id,b.id AS depot_id,c.id AS style_id,d.id AS color_id,
       MAX(bm.merchantid) AS merchantid,MAX(bm.s_name) AS merchantname,MAX(b.depotid) AS depotid,MAX(b.s_name) AS depot_name,
       MAX(c.styleid) AS styleid,MAX(c.s_name) AS style_name,MAX(d.colorid) AS colorid,MAX(d.colorname) AS color_name,
       MAX(e.name) AS brand_name,MAX(c.st_year) AS st_year,MAX(c.st_month) AS st_month,MAX(c.st_dl) AS st_dl,MAX(c.st_xl) AS st_xl,
       MAX(c.st_cloth) AS st_cloth,MAX(c.st_xz) AS st_xz,MAX(c.st_type) AS st_type,MAX(c.st_sex) AS st_sex,
       MAX(c.st_pitch) AS st_pitch,MAX(c.st_patern) AS st_patern,MAX(c.st_bd) AS st_bd,MAX(c.st_selltype) AS st_selltype,
       MAX(c.st_form) AS st_form,MAX(c.st_stylist) AS st_stylist,MAX(c.st_price) AS st_price,MAX(c.unit) AS unit,
       MAX(c.comment) AS style_comment,MAX(c.x_price) AS style_xprice,");
                foreach (DbObject model in arr_size)
                {
                    if (p.Get("filter_kc").Value == "目前库存")
                    {
                        sql.AppendLine("SUM(CASE a.size_id WHEN '" + model.GetString("size_id") + "' THEN a.k_nums ELSE NULL END) AS 'k" + model.GetString("sizeid") + "',");
                    }
                    if (p.Get("filter_kc").Value == "可配库存")
                    {
                        sql.AppendLine("SUM(CASE a.size_id WHEN '" + model.GetString("size_id") + "' THEN a.k_nums ELSE NULL END) AS 'p" + model.GetString("sizeid") + "',");
                    }
                    sql.AppendLine("SUM(CASE a.size_id WHEN '" + model.GetString("size_id") + "' THEN a.retail_nums ELSE NULL END) AS 'r" + model.GetString("sizeid") + "',");
                }
                // Same joins and grouping as the depot, style and color branch.
                sql.AppendLine(@"SUM(a.k_nums) AS stock_total,SUM(a.retail_nums) AS retail_total
INTO #temp_summery
FROM #temp1 AS a
INNER JOIN dbo.b_depot AS b (NOLOCK) ON a.depot_id = b.id
INNER JOIN dbo.b_style AS c (NOLOCK) ON a.style_id = c.id
INNER JOIN dbo.b_color AS d (NOLOCK) ON a.color_id = d.id
INNER JOIN dbo.b_looksub AS e (NOLOCK) ON e.id = c.brand_id
INNER JOIN dbo.b_merchant AS bm (NOLOCK) ON bm.id=b.parentid
GROUP BY bm.id,b.id,c.id,d.id;

ALTER TABLE #temp_summery ADD minday VARCHAR(10)
ALTER TABLE #temp_summery ADD maxday VARCHAR(10)
ALTER TABLE #temp_summery ADD thmaxday VARCHAR(10)
ALTER TABLE #temp_summery ADD maxsetday DATETIME
ALTER TABLE #temp_summery ADD ljretail_nums INT
ALTER TABLE #temp_summery ADD ljretail_two_nums INT
ALTER TABLE #temp_summery ADD ljretail_week_nums INT
ALTER TABLE #temp_summery ADD ljretail_seven_nums INT

--更新属性
UPDATE a SET a.minday = b.minday,
             a.maxday = b.maxday,
             a.thmaxday = b.thmaxday,
             a.maxsetday = b.maxsetday,
             a.ljretail_nums = b.ljretail_nums,
             a.ljretail_two_nums = b.ljretail_two_nums,
             a.ljretail_week_nums = b.ljretail_week_nums,
             a.ljretail_seven_nums = b.ljretail_seven_nums
FROM #temp_summery AS a
INNER JOIN (
    SELECT t1.depot_id,t1.style_id,t1.color_id,
           MAX(t1.maxsetday) AS maxsetday, 
           MIN(t1.minday) AS minday,
           MAX(t1.maxday) AS maxday,
           MAX(t1.thmaxday) AS thmaxday,
           SUM(t1.ljretail_nums) AS ljretail_nums, 
           SUM(t1.ljretail_two_nums) AS ljretail_two_nums, 
           SUM(t1.ljretail_week_nums) AS ljretail_week_nums,
           SUM(t1.ljretail_seven_nums) AS ljretail_seven_nums
    FROM #stock_recordsday AS t1
    GROUP BY t1.depot_id,t1.style_id,t1.color_id
) AS b ON a.depot_id = b.depot_id AND a.style_id = b.style_id AND a.color_id = b.color_id

SELECT * 
INTO @@temptable
FROM #temp_summery");
            }
            // The area is wrapped in ISNULL(...,'') both here and in the UPDATE subquery. Depots
            // with no area then form one group, and the join can match them, which it could not
            // with NULL = NULL.
            if (p.Get("filter_dtype").Value == "按款式+地区汇总")
            {
                sql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_summery') <> 0 DROP TABLE #temp_summery;
SELECT ROW_NUMBER() OVER(ORDER BY ISNULL(b.st_area,''),MAX(c.styleid)) AS xuhao,
       ISNULL(b.st_area,'') AS st_area,c.id AS style_id,
       MAX(c.styleid) AS styleid,MAX(c.s_name) AS style_name,MAX(e.name) AS brand_name,
       MAX(c.st_year) AS st_year,MAX(c.st_month) AS st_month,MAX(c.st_dl) AS st_dl,MAX(c.st_xl) AS st_xl,
       MAX(c.st_cloth) AS st_cloth,MAX(c.st_xz) AS st_xz,MAX(c.st_type) AS st_type,MAX(c.st_sex) AS st_sex,
       MAX(c.st_pitch) AS st_pitch,MAX(c.st_patern) AS st_patern,MAX(c.st_bd) AS st_bd,MAX(c.st_selltype) AS st_selltype,
       MAX(c.st_form) AS st_form,MAX(c.st_stylist) AS st_stylist,MAX(c.st_price) AS st_price,MAX(c.unit) AS unit,
       MAX(c.comment) AS style_comment,MAX(c.x_price) AS style_xprice,");
                // Area and style. There is no b_merchant join here, so depots without a parent
                // merchant stay in, and depots that share an area are summed together.
                foreach (DbObject model in arr_size)
                {
                    if (p.Get("filter_kc").Value == "目前库存")
                    {
                        sql.AppendLine("SUM(CASE a.size_id WHEN '" + model.GetString("size_id") + "' THEN a.k_nums ELSE NULL END) AS 'k" + model.GetString("sizeid") + "',");
                    }
                    if (p.Get("filter_kc").Value == "可配库存")
                    {
                        sql.AppendLine("SUM(CASE a.size_id WHEN '" + model.GetString("size_id") + "' THEN a.k_nums ELSE NULL END) AS 'p" + model.GetString("sizeid") + "',");
                    }
                    sql.AppendLine("SUM(CASE a.size_id WHEN '" + model.GetString("size_id") + "' THEN a.retail_nums ELSE NULL END) AS 'r" + model.GetString("sizeid") + "',");
                }
                // Grouped on the ISNULL form of the area, matching the UPDATE key.
                sql.AppendLine(@"SUM(a.k_nums) AS stock_total,SUM(a.retail_nums) AS retail_total
INTO #temp_summery
FROM #temp1 AS a
INNER JOIN dbo.b_depot AS b (NOLOCK) ON a.depot_id = b.id
INNER JOIN dbo.b_style AS c (NOLOCK) ON a.style_id = c.id
INNER JOIN dbo.b_looksub AS e (NOLOCK) ON e.id = c.brand_id
GROUP BY ISNULL(b.st_area,''),c.id;

ALTER TABLE #temp_summery ADD minday VARCHAR(10)
ALTER TABLE #temp_summery ADD maxday VARCHAR(10)
ALTER TABLE #temp_summery ADD thmaxday VARCHAR(10)
ALTER TABLE #temp_summery ADD maxsetday DATETIME
ALTER TABLE #temp_summery ADD ljretail_nums INT
ALTER TABLE #temp_summery ADD ljretail_two_nums INT
ALTER TABLE #temp_summery ADD ljretail_week_nums INT
ALTER TABLE #temp_summery ADD ljretail_seven_nums INT

--更新属性
UPDATE a SET a.minday = b.minday,
             a.maxday = b.maxday,
             a.thmaxday = b.thmaxday,
             a.maxsetday = b.maxsetday,
             a.ljretail_nums = b.ljretail_nums,
             a.ljretail_two_nums = b.ljretail_two_nums,
             a.ljretail_week_nums = b.ljretail_week_nums,
             a.ljretail_seven_nums = b.ljretail_seven_nums
FROM #temp_summery AS a
INNER JOIN (
    SELECT ISNULL(t2.st_area,'') AS st_area,t1.style_id,
           MAX(t1.maxsetday) AS maxsetday, 
           MIN(t1.minday) AS minday,
           MAX(t1.maxday) AS maxday,
           MAX(t1.thmaxday) AS thmaxday,
           SUM(t1.ljretail_nums) AS ljretail_nums, 
           SUM(t1.ljretail_two_nums) AS ljretail_two_nums, 
           SUM(t1.ljretail_week_nums) AS ljretail_week_nums,
           SUM(t1.ljretail_seven_nums) AS ljretail_seven_nums
    FROM #stock_recordsday AS t1
    INNER JOIN dbo.b_depot AS t2 (NOLOCK) ON t1.depot_id = t2.id
    GROUP BY ISNULL(t2.st_area,''),t1.style_id
) AS b ON a.st_area = b.st_area AND a.style_id = b.style_id

SELECT * 
INTO @@temptable
FROM #temp_summery");
            }
            // Area, style and color, again without a merchant join.
            if (p.Get("filter_dtype").Value == "按款式+颜色+地区汇总")
            {
                sql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_summery') <> 0 DROP TABLE #temp_summery;
SELECT ROW_NUMBER() OVER(ORDER BY ISNULL(b.st_area,''),MAX(c.styleid),MAX(d.colorid)) AS xuhao,
       ISNULL(b.st_area,'') AS st_area,c.id AS style_id,d.id AS color_id,
       MAX(c.styleid) AS styleid,MAX(c.s_name) AS style_name,
       MAX(d.colorid) AS colorid,MAX(d.colorname) AS color_name,MAX(e.name) AS brand_name,
       MAX(c.st_year) AS st_year,MAX(c.st_month) AS st_month,MAX(c.st_dl) AS st_dl,MAX(c.st_xl) AS st_xl,
       MAX(c.st_cloth) AS st_cloth,MAX(c.st_xz) AS st_xz,MAX(c.st_type) AS st_type,MAX(c.st_sex) AS st_sex,
       MAX(c.st_pitch) AS st_pitch,MAX(c.st_patern) AS st_patern,MAX(c.st_bd) AS st_bd,MAX(c.st_selltype) AS st_selltype,
       MAX(c.st_form) AS st_form,MAX(c.st_stylist) AS st_stylist,MAX(c.st_price) AS st_price,MAX(c.unit) AS unit,
       MAX(c.comment) AS style_comment,MAX(c.x_price) AS style_xprice,");
                foreach (DbObject model in arr_size)
                {
                    if (p.Get("filter_kc").Value == "目前库存")
                    {
                        sql.AppendLine("SUM(CASE a.size_id WHEN '" + model.GetString("size_id") + "' THEN a.k_nums ELSE NULL END) AS 'k" + model.GetString("sizeid") + "',");
                    }
                    if (p.Get("filter_kc").Value == "可配库存")
                    {
                        sql.AppendLine("SUM(CASE a.size_id WHEN '" + model.GetString("size_id") + "' THEN a.k_nums ELSE NULL END) AS 'p" + model.GetString("sizeid") + "',");
                    }
                    sql.AppendLine("SUM(CASE a.size_id WHEN '" + model.GetString("size_id") + "' THEN a.retail_nums ELSE NULL END) AS 'r" + model.GetString("sizeid") + "',");
                }
                // The UPDATE matches on area, style and color.
                sql.AppendLine(@"SUM(a.k_nums) AS stock_total,SUM(a.retail_nums) AS retail_total
INTO #temp_summery
FROM #temp1 AS a
INNER JOIN dbo.b_depot AS b (NOLOCK) ON a.depot_id = b.id
INNER JOIN dbo.b_style AS c (NOLOCK) ON a.style_id = c.id
INNER JOIN dbo.b_color AS d (NOLOCK) ON a.color_id = d.id
INNER JOIN dbo.b_looksub AS e (NOLOCK) ON e.id = c.brand_id
GROUP BY ISNULL(b.st_area,''),c.id,d.id;

ALTER TABLE #temp_summery ADD minday VARCHAR(10)
ALTER TABLE #temp_summery ADD maxday VARCHAR(10)
ALTER TABLE #temp_summery ADD thmaxday VARCHAR(10)
ALTER TABLE #temp_summery ADD maxsetday DATETIME
ALTER TABLE #temp_summery ADD ljretail_nums INT
ALTER TABLE #temp_summery ADD ljretail_two_nums INT
ALTER TABLE #temp_summery ADD ljretail_week_nums INT
ALTER TABLE #temp_summery ADD ljretail_seven_nums INT

--更新属性
UPDATE a SET a.minday = b.minday,
             a.maxday = b.maxday,
             a.thmaxday = b.thmaxday,
             a.maxsetday = b.maxsetday,
             a.ljretail_nums = b.ljretail_nums,
             a.ljretail_two_nums = b.ljretail_two_nums,
             a.ljretail_week_nums = b.ljretail_week_nums,
             a.ljretail_seven_nums = b.ljretail_seven_nums
FROM #temp_summery AS a
INNER JOIN (
    SELECT ISNULL(t2.st_area,'') AS st_area,t1.style_id,t1.color_id,
           MAX(t1.maxsetday) AS maxsetday, 
           MIN(t1.minday) AS minday,
           MAX(t1.maxday) AS maxday,
           MAX(t1.thmaxday) AS thmaxday,
           SUM(t1.ljretail_nums) AS ljretail_nums, 
           SUM(t1.ljretail_two_nums) AS ljretail_two_nums, 
           SUM(t1.ljretail_week_nums) AS ljretail_week_nums,
           SUM(t1.ljretail_seven_nums) AS ljretail_seven_nums
    FROM #stock_recordsday AS t1
    INNER JOIN dbo.b_depot AS t2 (NOLOCK) ON t1.depot_id = t2.id
    GROUP BY ISNULL(t2.st_area,''),t1.style_id,t1.color_id
) AS b ON a.st_area = b.st_area AND a.style_id = b.style_id AND a.color_id = b.color_id

SELECT * 
INTO @@temptable
FROM #temp_summery");
            }
            // Style and color across all depots. No depot code or merchant appears in the output,
            // though the b_depot join still needs each depot_id to exist.
            if (p.Get("filter_dtype").Value == "按款式+颜色汇总")
            {
                sql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_summery') <> 0 DROP TABLE #temp_summery;
SELECT ROW_NUMBER() OVER(ORDER BY MAX(c.styleid), MAX(d.colorid)) AS xuhao,
       c.id AS style_id,d.id AS color_id,
       MAX(c.styleid) AS styleid,MAX(c.s_name) AS style_name,
       MAX(d.colorid) AS colorid,MAX(d.colorname) AS color_name,MAX(e.name) AS brand_name,
       MAX(c.st_year) AS st_year,MAX(c.st_month) AS st_month,MAX(c.st_dl) AS st_dl,MAX(c.st_xl) AS st_xl,
       MAX(c.st_cloth) AS st_cloth,MAX(c.st_xz) AS st_xz,MAX(c.st_type) AS st_type,MAX(c.st_sex) AS st_sex,
       MAX(c.st_pitch) AS st_pitch,MAX(c.st_patern) AS st_patern,MAX(c.st_bd) AS st_bd,MAX(c.st_selltype) AS st_selltype,
       MAX(c.st_form) AS st_form,MAX(c.st_stylist) AS st_stylist,MAX(c.st_price) AS st_price,MAX(c.unit) AS unit,
       MAX(c.comment) AS style_comment,MAX(c.x_price) AS style_xprice,");
                foreach (DbObject model in arr_size)
                {
                    if (p.Get("filter_kc").Value == "目前库存")
                    {
                        sql.AppendLine("SUM(CASE a.size_id WHEN '" + model.GetString("size_id") + "' THEN a.k_nums ELSE NULL END) AS 'k" + model.GetString("sizeid") + "',");
                    }
                    if (p.Get("filter_kc").Value == "可配库存")
                    {
                        sql.AppendLine("SUM(CASE a.size_id WHEN '" + model.GetString("size_id") + "' THEN a.k_nums ELSE NULL END) AS 'p" + model.GetString("sizeid") + "',");
                    }
                    sql.AppendLine("SUM(CASE a.size_id WHEN '" + model.GetString("size_id") + "' THEN a.retail_nums ELSE NULL END) AS 'r" + model.GetString("sizeid") + "',");
                }
                // The UPDATE matches on style and color only, summing ledger records from every
                // depot.
                sql.AppendLine(@"SUM(a.k_nums) AS stock_total,SUM(a.retail_nums) AS retail_total
INTO #temp_summery
FROM #temp1 AS a
INNER JOIN dbo.b_depot AS b (NOLOCK) ON a.depot_id = b.id
INNER JOIN dbo.b_style AS c (NOLOCK) ON a.style_id = c.id
INNER JOIN dbo.b_color AS d (NOLOCK) ON a.color_id = d.id
INNER JOIN dbo.b_looksub AS e (NOLOCK) ON e.id = c.brand_id
GROUP BY c.id,d.id;

ALTER TABLE #temp_summery ADD minday VARCHAR(10)
ALTER TABLE #temp_summery ADD maxday VARCHAR(10)
ALTER TABLE #temp_summery ADD thmaxday VARCHAR(10)
ALTER TABLE #temp_summery ADD maxsetday DATETIME
ALTER TABLE #temp_summery ADD ljretail_nums INT
ALTER TABLE #temp_summery ADD ljretail_two_nums INT
ALTER TABLE #temp_summery ADD ljretail_week_nums INT
ALTER TABLE #temp_summery ADD ljretail_seven_nums INT

--更新属性
UPDATE a SET a.minday = b.minday,
             a.maxday = b.maxday,
             a.thmaxday = b.thmaxday,
             a.maxsetday = b.maxsetday,
             a.ljretail_nums = b.ljretail_nums,
             a.ljretail_two_nums = b.ljretail_two_nums,
             a.ljretail_week_nums = b.ljretail_week_nums,
             a.ljretail_seven_nums = b.ljretail_seven_nums
FROM #temp_summery AS a
INNER JOIN (
    SELECT t1.style_id,t1.color_id,
           MAX(t1.maxsetday) AS maxsetday, 
           MIN(t1.minday) AS minday,
           MAX(t1.maxday) AS maxday,
           MAX(t1.thmaxday) AS thmaxday,
           SUM(t1.ljretail_nums) AS ljretail_nums, 
           SUM(t1.ljretail_two_nums) AS ljretail_two_nums, 
           SUM(t1.ljretail_week_nums) AS ljretail_week_nums,
           SUM(t1.ljretail_seven_nums) AS ljretail_seven_nums
    FROM #stock_recordsday AS t1
    GROUP BY t1.style_id,t1.color_id
) AS b ON a.style_id = b.style_id AND a.color_id = b.color_id

SELECT * 
INTO @@temptable
FROM #temp_summery");
            }
            // Both dates are used: @filter_begdate for the sales range, and @filter_enddate for
            // the ledger, the transit cut-off and the week bounds.
            sql.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
            return sql.TableName;

        }
    /// <summary>
    /// 查询按尺码统计
    /// </summary>
    /// <param name="db"></param>
    /// <param name="temp1"></param>
    /// <param name="temp2"></param>
    /// <param name="number"></param>
    /// <param name="p"></param>
    /// <returns></returns>
    public string QueryData_Rises_Pivot1(DbReport db, string temp1, string temp2, int number, CloudParamEntity p)
        {
            // Turns temp1 from QueryData_Rises_Main into rows with stock1..stockN and
            // retail1..retailN, using the labels in temp2 from QueryData_Rises_SizeGroup. number
            // is the highest label, as QueryData_SizeNumber returns it. If number is below the
            // highest label, the higher labels get no columns, but stock_total and retail_total
            // still count them. With number 0 the loops emit nothing and the PIVOT IN list is
            // empty, which T-SQL rejects, so number must be at least 1.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.AddPowerDepot(p);
            sql.AddPowerStyle(p);
// Ledger dates and cumulative sales are built here per depot, style and color, using the same week
// bounds as QueryData1. The inner query groups by formtype and sure_date so that each CASE can
// test one formtype and one date before the outer query rolls them up.
sql.AppendLine(@"
declare @monday datetime
declare @weekday datetime 
declare @num int
declare @day datetime 
SET DATEFIRST 1;  
set @day=@filter_enddate 
select @num= DATEPART(WEEKDAY,@day)
if(@num=7)
begin
select @monday=DATEADD(week,DATEDIFF(WEEK,0,@day)-1,0)
select @weekday=DATEADD(ms,-3, DATEADD(week,DATEDIFF(WEEK,-6,@day)-1,0))
end
else 
begin
select @monday=DATEADD(week,DATEDIFF(WEEK,0,@day),0)
select @weekday=DATEADD(ms,-3, DATEADD(week,DATEDIFF(WEEK,-6,@day),0))
end

if object_id('tempdb.dbo.#stock_recordsday')<>0 drop table #stock_recordsday;
select  
depot_id,style_id,color_id,max(maxsetday) as maxsetday,min(minday) as minday,max(maxday) as  maxday,max(thmaxday) as  thmaxday,SUM(ljretail_nums) as ljretail_nums,SUM(ljretail_two_nums)as ljretail_two_nums,SUM(ljretail_week_nums)as ljretail_week_nums,SUM(ljretail_seven_nums)as ljretail_seven_nums
into #stock_recordsday
from (
select a.depot_id,b.style_id,b.color_id,
(case when  a.formtype in(5,7,9) then convert(varchar(10),min(a.sure_date),126)  end)as minday ,
(case when  a.formtype in(5,7,9) then convert(varchar(10),max(a.sure_date),126)  end)as maxday,
(case when  a.formtype in(10,6,8) then convert(varchar(10),max(a.sure_date),126) end)as  thmaxday,
 convert(varchar(10),max(c.set_date),126) as maxsetday ,
(case when  a.formtype=12         then SUM(a.nums) end )as ljretail_nums,
(case when  a.formtype=12 and datediff(dd, a.sure_date, getdate()) <= 15 then SUM(a.nums) end )as ljretail_two_nums,
(case when a.formtype=12 and  a.sure_date between @monday and @weekday then SUM(a.nums) end )as ljretail_week_nums,
(case when a.formtype=12 and datediff(dd, a.sure_date, getdate()) <= 7 then SUM(a.nums) end )as ljretail_seven_nums
from b_stock_records a inner join dbo.b_clothing b on a.clothing_id=b.id
left join u_retail c (NOlock) on (a.bill_id=c.id and a.depot_id=a.depot_id)
where a.byjxc=1 
and exists(select 1 from #sty t2 where b.style_id=t2.id)
and exists(select 1 from #dpt t1 where a.depot_id=t1.id)
group by a.depot_id,b.style_id,b.color_id,a.formtype, a.sure_date) aa
group by  depot_id,style_id,color_id");
            // PIVOT spreads k_nums into the columns size1..sizeN by label. The source still
            // carries size_id, so each output row has only one non-NULL size column, and the sub
            // step below sums them back into one row per depot, style and color.
            sql.AppendLine(@"IF OBJECT_ID('tempdb..#temp_pivot1') <> 0 DROP TABLE #temp_pivot1;
WITH sub AS
(
SELECT a.depot_id,a.style_id,a.color_id,a.size_id,a.rptsizegrp_id,a.size_order,k_nums,k_nums AS stock_total,b.sizegroup
FROM " + temp1 + @" a
INNER JOIN " + temp2 + @" b ON b.rptsizegrp_id = a.rptsizegrp_id AND b.size_id = a.size_id
)
SELECT 
depot_id,style_id,color_id,size_id,rptsizegrp_id,stock_total");
            // This renames the label columns to stock1..stockN. The list has to be the same size
            // as the IN list that follows.
            for (int i = 1; i <= number; i++)
            {
                // Example with number 3: appends ,size1 AS stock1 then ,size2 AS stock2 then
                // ,size3 AS stock3.
                sql.AppendLine(",size" + i + " AS stock" + i);
            }
            sql.AppendLine(@"
INTO #temp_pivot1
FROM sub a
PIVOT(SUM(k_nums) FOR sizegroup IN (");
            for (int j = 1; j <= number; j++)
            {
                // Only the first column in the IN list is written without a leading comma.
                if (j == 1)
                {
                    sql.AppendLine("size" + j);
                }
                else
                {
                    // With number 3 the IN list reads size1 ,size2 ,size3 across three lines.
                    sql.AppendLine(",size" + j);
                }
            }
            // Sales are pivoted the same way into retail1..retailN. They join stock again on
            // depot, style, color and size.
            sql.AppendLine(@")) AS t1

IF OBJECT_ID('tempdb..#temp_pivot2') <> 0 DROP TABLE #temp_pivot2;
WITH sub AS
(
	SELECT a.depot_id,a.style_id,a.color_id,a.size_id,a.rptsizegrp_id,a.size_order,retail_nums,retail_nums AS retail_total,b.sizegroup
    FROM " + temp1 + @" a
    INNER JOIN " + temp2 + @" b ON b.rptsizegrp_id = a.rptsizegrp_id AND b.size_id = a.size_id
)
SELECT depot_id,style_id,color_id,size_id,rptsizegrp_id,retail_total");
            // Same renaming for sales: sizeN becomes retailN.
            for (int i = 1; i <= number; i++)
            {
                sql.AppendLine(",size" + i + " AS retail" + i);
            }
            sql.AppendLine(@"
INTO #temp_pivot2
FROM sub a
PIVOT(SUM(retail_nums) FOR sizegroup IN (");
            // The IN list for sales is written in the same way as the stock one, so both pivots
            // produce columns for the same labels.
            for (int j = 1; j <= number; j++)
            {
                if (j == 1)
                {
                    sql.AppendLine("size" + j);
                }
                else
                {
                    sql.AppendLine(",size" + j);
                }
            }
            // The semicolon after AS t1 matters: T-SQL requires the statement before a WITH to end
            // with one, and a WITH sub follows.
            sql.AppendLine(@")) AS t1;

WITH sub AS 
(
SELECT a.depot_id,a.style_id,a.color_id,");
            // sub sums the paired pivot rows back to one row per depot, style and color. Example:
            // a color with stock 4 in size1 and 6 in size2 arrives as two rows, one with stock1 4
            // and one with stock2 6, and leaves as one row with stock1 4, stock2 6 and stock_total
            // 10.
            for (int i = 1; i <= number; i++)
            {
// A retail sum of zero is shown as NULL rather than 0, so that cells with no sales stay blank.
// stock columns are summed as they are.
sql.AppendLine("sum(stock" + i + ") as stock"+i+",case sum(isnull(retail" + i + ",0)) when 0 then null else sum(retail" + i + ") end  as retail" + i + ", ");
            }
            // Inner join on size_id: a key present in one pivot and not the other is dropped. The
            // two pivots come from the same temp1 rows, so both hold the same keys.
            sql.AppendLine(@"sum(a.stock_total) AS stock_total,case sum(isnull(b.retail_total,0)) when 0 then null else  sum(b.retail_total) end AS retail_total
FROM #temp_pivot1 a
INNER JOIN #temp_pivot2 b ON a.depot_id=b.depot_id AND b.style_id = a.style_id AND b.color_id = a.color_id AND b.size_id = a.size_id
GROUP BY a.depot_id,a.style_id,a.color_id
)");
            // Each branch joins the ledger table with a LEFT JOIN on depot, style and color.
            // Summary rows with no ledger history keep NULL dates and NULL cumulative values.
            if (p.Get("filter_dtype").Value == "按结算方汇总")
            {
                // Merchant level. Here #stock_recordsday holds one row per depot, style and color,
                // the same key as sub, so the LEFT JOIN adds at most one ledger row to each sub
                // row and does not multiply the stock and sales sums.
                sql.AppendLine(@"
SELECT row_number() over(order by bm.merchantid) AS xuhao,bm.merchantid,bm.s_name merchantname,
       MIN(shday.minday) minday,MAX(shday.maxday) maxday,MAX(shday.thmaxday) thmaxday,
       MAX(shday.maxsetday) maxsetday,SUM(shday.ljretail_nums) ljretail_nums,SUM(shday.ljretail_two_nums) ljretail_two_nums,SUM(shday.ljretail_week_nums) AS ljretail_week_nums,SUM(ljretail_seven_nums) AS ljretail_seven_nums,");
                // Example with number 2: appends SUM(stock1) stock1,SUM(retail1) retail1, and then
                // the same pair for 2. The trailing comma leads into the totals.
                for (int i = 1; i <= number; i++)
                {
                    sql.AppendLine("SUM(stock" + i + ") stock" + i + ",SUM(retail" + i + ") retail" + i + ",");
                }
                // The inner joins to b_depot and b_merchant drop keys whose depot has no parent
                // merchant.
                sql.AppendLine(@"SUM(a.stock_total) stock_total,SUM(a.retail_total) retail_total
INTO @@temptable
FROM sub a
INNER JOIN dbo.b_depot b ON a.depot_id=b.id
INNER JOIN dbo.b_merchant AS bm ON bm.id=b.parentid
LEFT JOIN #stock_recordsday shday on a.depot_id =shday.depot_id and a.style_id=shday.style_id and a.color_id=shday.color_id
GROUP BY bm.merchantid,bm.s_name;");
            }
            // Groups by merchant, style and the color columns, so each output row is one merchant,
            // style and color. Numbering follows merchant, style and then color code.
            if (p.Get("filter_dtype").Value == "按结算方+款式汇总")
            {
                sql.AppendLine(@"
SELECT row_number() over(order by bm.merchantid,c.styleid,d.colorid) as xuhao,
bm.merchantid,bm.s_name merchantname,
c.styleid,c.s_name AS style_name,
d.colorid,d.colorname AS color_name,
e.name AS brand_name,
c.[st_year],c.[st_month],c.[st_dl],c.[st_xl],
c.[st_cloth],c.[st_xz],c.[st_type],c.[st_sex],
c.[st_pitch],c.[st_patern],c.[st_bd],c.[st_selltype],
c.[st_form],c.[st_stylist],c.[st_price],c.[unit],
c.[comment] AS style_comment,c.x_price as style_xprice,
MIN(shday.minday) minday,MAX(shday.maxday) maxday,MAX(shday.thmaxday) thmaxday,
MAX(shday.maxsetday) maxsetday,SUM(shday.ljretail_nums) ljretail_nums,SUM(shday.ljretail_two_nums) ljretail_two_nums,sum(shday.ljretail_week_nums)ljretail_week_nums,sum(ljretail_seven_nums)ljretail_seven_nums,");
                for (int i = 1; i <= number; i++)
                {
                    sql.AppendLine("SUM(stock" + i + ") stock" + i + ",SUM(retail" + i + ") retail" + i + ",");
                }
                sql.AppendLine(@"SUM(a.stock_total) stock_total,SUM(a.retail_total) retail_total
INTO @@temptable
FROM sub a
INNER JOIN dbo.b_depot b ON a.depot_id=b.id
INNER JOIN dbo.b_style c ON a.style_id=c.id
INNER JOIN dbo.b_color d ON a.color_id=d.id
INNER JOIN dbo.b_looksub e on e.id=c.brand_id
INNER JOIN dbo.b_merchant AS bm ON bm.id=b.parentid
left join #stock_recordsday shday on a.depot_id =shday.depot_id and a.style_id=shday.style_id and a.color_id=shday.color_id
GROUP BY c.styleid, c.s_name, d.colorid, d.colorname, e.name, c.st_year, c.st_month, c.st_dl, c.st_xl, c.st_cloth, c.st_xz
, c.st_type, c.st_sex, c.st_pitch, c.st_patern, c.st_bd, c.st_selltype, c.st_form, c.st_stylist, c.st_price, c.unit, c.comment
, c.x_price, bm.merchantid, bm.s_name;");
            }
            // Merchant, style and color. The SELECT and its GROUP BY are appended in two pieces
            // that form one statement.
            if (p.Get("filter_dtype").Value == "按结算方+款式+颜色汇总")
            {
                sql.AppendLine(@"
SELECT row_number() over(order by bm.merchantid,c.styleid,d.colorid) as xuhao,
bm.merchantid,bm.s_name merchantname,
c.styleid,c.s_name AS style_name,
d.colorid,d.colorname AS color_name,
e.name AS brand_name,
c.[st_year],c.[st_month],c.[st_dl],c.[st_xl],
c.[st_cloth],c.[st_xz],c.[st_type],c.[st_sex],
c.[st_pitch],c.[st_patern],c.[st_bd],c.[st_selltype],
c.[st_form],c.[st_stylist],c.[st_price],c.[unit],
c.[comment] AS style_comment,c.x_price as style_xprice,
MIN(shday.minday) minday,MAX(shday.maxday) maxday,MAX(shday.thmaxday) thmaxday,
MAX(shday.maxsetday) maxsetday,SUM(shday.ljretail_nums) ljretail_nums,SUM(shday.ljretail_two_nums) ljretail_two_nums,sum(shday.ljretail_week_nums)ljretail_week_nums,sum(ljretail_seven_nums)ljretail_seven_nums,");
                for (int i = 1; i <= number; i++)
                {
                    sql.AppendLine("SUM(stock" + i + ") stock" + i + ",SUM(retail" + i + ") retail" + i + ",");
                }
                sql.AppendLine(@"SUM(a.stock_total) stock_total,SUM(a.retail_total) retail_total
INTO @@temptable
FROM sub a
INNER JOIN dbo.b_depot b ON a.depot_id=b.id
INNER JOIN dbo.b_style c ON a.style_id=c.id
INNER JOIN dbo.b_color d ON a.color_id=d.id
INNER JOIN dbo.b_looksub e on e.id=c.brand_id
INNER JOIN dbo.b_merchant AS bm ON bm.id=b.parentid
left join #stock_recordsday shday on a.depot_id =shday.depot_id and a.style_id=shday.style_id and a.color_id=shday.color_id
");
                sql.AppendLine(@"
GROUP BY c.styleid
       , c.s_name
       , d.colorid
       , d.colorname
       , e.name
       , c.st_year
       , c.st_month
       , c.st_dl
       , c.st_xl
       , c.st_cloth
       , c.st_xz
       , c.st_type
       , c.st_sex
       , c.st_pitch
       , c.st_patern
       , c.st_bd
       , c.st_selltype
       , c.st_form
       , c.st_stylist
       , c.st_price
       , c.unit
       , c.comment
       , c.x_price
       , bm.merchantid
       , bm.s_name");
            }
            // Depot level. This branch has no b_merchant join, so depots without a parent merchant
            // are kept.
            if (p.Get("filter_dtype").Value == "按店铺汇总")
            {
                sql.AppendLine(@"
SELECT row_number() over(order by b.depotid) as xuhao,b.depotid,b.s_name AS depot_name,
       MIN(shday.minday) minday,MAX(shday.maxday) maxday,MAX(shday.thmaxday) thmaxday,
       MAX(shday.maxsetday) maxsetday,SUM(shday.ljretail_nums) ljretail_nums,SUM(shday.ljretail_two_nums) ljretail_two_nums,SUM(shday.ljretail_week_nums) AS ljretail_week_nums,SUM(ljretail_seven_nums) AS ljretail_seven_nums,");
                for (int i = 1; i <= number; i++)
                {
                    sql.AppendLine("SUM(stock" + i + ") stock" + i + ",SUM(retail" + i + ") retail" + i + ",");
                }
                sql.AppendLine(@"SUM(a.stock_total) stock_total,SUM(a.retail_total) retail_total
INTO @@temptable
FROM sub a
INNER JOIN dbo.b_depot b ON a.depot_id=b.id
LEFT JOIN #stock_recordsday shday on a.depot_id =shday.depot_id and a.style_id=shday.style_id and a.color_id=shday.color_id
GROUP BY b.depotid,b.s_name;");
            }
            // Depot and style, with merchant code and name carried in the GROUP BY. Numbering runs
            // merchant, depot, style.
            if (p.Get("filter_dtype").Value == "按店铺+款式汇总")
            {
                sql.AppendLine(@"
SELECT row_number() over(order by bm.merchantid,b.depotid,c.styleid) as xuhao,
bm.merchantid,bm.s_name as merchantname,
b.depotid,b.s_name AS depot_name,
c.styleid,c.s_name AS style_name,
e.name AS brand_name,
c.[st_year],c.[st_month],c.[st_dl],c.[st_xl],
c.[st_cloth],c.[st_xz],c.[st_type],c.[st_sex],
c.[st_pitch],c.[st_patern],c.[st_bd],c.[st_selltype],
c.[st_form],c.[st_stylist],c.[st_price],c.[unit],
c.[comment] AS style_comment,c.x_price as style_xprice,
MIN(shday.minday) minday,MAX(shday.maxday) maxday,MAX(shday.thmaxday) thmaxday,
MAX(shday.maxsetday) maxsetday,SUM(shday.ljretail_nums) ljretail_nums,SUM(shday.ljretail_two_nums) ljretail_two_nums,sum(shday.ljretail_week_nums)ljretail_week_nums,sum(ljretail_seven_nums)ljretail_seven_nums,");
                for (int i = 1; i <= number; i++)
                {
                    sql.AppendLine("SUM(stock" + i + ") stock" + i + ",SUM(retail" + i + ") retail" + i + ",");
                }
                sql.AppendLine(@"SUM(a.stock_total) stock_total,SUM(a.retail_total) retail_total
INTO @@temptable
FROM sub a
INNER JOIN dbo.b_depot b ON a.depot_id=b.id
INNER JOIN dbo.b_style c ON a.style_id=c.id
INNER JOIN dbo.b_looksub e on e.id=c.brand_id
INNER JOIN dbo.b_merchant AS bm ON bm.id=b.parentid
left join #stock_recordsday shday on a.depot_id =shday.depot_id and a.style_id=shday.style_id and a.color_id=shday.color_id
GROUP BY c.styleid, c.s_name, e.name, c.st_year, c.st_month, c.st_dl, c.st_xl, c.st_cloth, c.st_xz, c.st_type, c.st_sex, c.st_pitch
, c.st_patern, c.st_bd, c.st_selltype, c.st_form, c.st_stylist, c.st_price, c.unit, c.comment, c.x_price , b.depotid, b.s_name
, bm.merchantid, bm.s_name;");
            }

            // Area and style. Merchant is in the GROUP BY, so the same area appears once per
            // merchant. st_area is grouped as it stands, and GROUP BY puts all NULL areas into one
            // group.
            if (p.Get("filter_dtype").Value == "按款式+地区汇总")
            {
                sql.AppendLine(@"
SELECT row_number() over(order by bm.merchantid,b.st_area,c.styleid) as xuhao,
bm.merchantid,bm.s_name merchantname,
b.st_area,
c.styleid,c.s_name AS style_name,
e.name AS brand_name,
c.[st_year],c.[st_month],c.[st_dl],c.[st_xl],
c.[st_cloth],c.[st_xz],c.[st_type],c.[st_sex],
c.[st_pitch],c.[st_patern],c.[st_bd],c.[st_selltype],
c.[st_form],c.[st_stylist],c.[st_price],c.[unit],
c.[comment] AS style_comment,c.x_price as style_xprice,
MIN(shday.minday) minday,MAX(shday.maxday) maxday,MAX(shday.thmaxday) thmaxday,
MAX(shday.maxsetday) maxsetday,SUM(shday.ljretail_nums) ljretail_nums,SUM(shday.ljretail_two_nums) ljretail_two_nums,sum(shday.ljretail_week_nums)ljretail_week_nums,sum(ljretail_seven_nums)ljretail_seven_nums,");
                for (int i = 1; i <= number; i++)
                {
                    sql.AppendLine("SUM(stock" + i + ") stock" + i + ",SUM(retail" + i + ") retail" + i + ",");
                }
                sql.AppendLine(@"SUM(a.stock_total) stock_total,SUM(a.retail_total) retail_total
INTO @@temptable
FROM sub a
INNER JOIN dbo.b_depot b ON a.depot_id=b.id
INNER JOIN dbo.b_style c ON a.style_id=c.id
INNER JOIN dbo.b_looksub e on e.id=c.brand_id
INNER JOIN dbo.b_merchant AS bm ON bm.id=b.parentid
left join #stock_recordsday shday on a.depot_id =shday.depot_id and a.style_id=shday.style_id and a.color_id=shday.color_id
");
                sql.AppendLine(@"
GROUP BY c.styleid
       , c.s_name
       , e.name
       , c.st_year
       , c.st_month
       , c.st_dl
       , c.st_xl
       , c.st_cloth
       , c.st_xz
       , c.st_type
       , c.st_sex
       , c.st_pitch
       , c.st_patern
       , c.st_bd
       , c.st_selltype
       , c.st_form
       , c.st_stylist
       , c.st_price
       , c.unit
       , c.comment
       , c.x_price   
       , b.st_area
       , bm.merchantid
       , bm.s_name;");
            }
            // Depot, style and color, with merchant code and name carried in the GROUP BY.
            if (p.Get("filter_dtype").Value == "按店铺+款式+颜色汇总")
            {
                sql.AppendLine(@"
SELECT row_number() over(order by bm.merchantid,b.depotid,c.styleid,d.colorid) as xuhao,
bm.merchantid,bm.s_name merchantname,
b.depotid,b.s_name AS depot_name,
c.styleid,c.s_name AS style_name,
d.colorid,d.colorname AS color_name,
e.name AS brand_name,
c.[st_year],c.[st_month],c.[st_dl],c.[st_xl],
c.[st_cloth],c.[st_xz],c.[st_type],c.[st_sex],
c.[st_pitch],c.[st_patern],c.[st_bd],c.[st_selltype],
c.[st_form],c.[st_stylist],c.[st_price],c.[unit],
c.[comment] AS style_comment,c.x_price as style_xprice,
MIN(shday.minday) minday,MAX(shday.maxday) maxday,MAX(shday.thmaxday) thmaxday,
MAX(shday.maxsetday) maxsetday,SUM(shday.ljretail_nums) ljretail_nums,SUM(shday.ljretail_two_nums) ljretail_two_nums,sum(shday.ljretail_week_nums)ljretail_week_nums,sum(ljretail_seven_nums)ljretail_seven_nums,");
                for (int i = 1; i <= number; i++)
                {
                    sql.AppendLine("SUM(stock" + i + ") stock" + i + ",SUM(retail" + i + ") retail" + i + ",");
                }
                sql.AppendLine(@"SUM(a.stock_total) stock_total,SUM(a.retail_total) retail_total
INTO @@temptable
FROM sub a
INNER JOIN dbo.b_depot b ON a.depot_id=b.id
INNER JOIN dbo.b_style c ON a.style_id=c.id
INNER JOIN dbo.b_color d ON a.color_id=d.id
INNER JOIN dbo.b_looksub e on e.id=c.brand_id
INNER JOIN dbo.b_merchant AS bm ON bm.id=b.parentid
left join #stock_recordsday shday on a.depot_id =shday.depot_id and a.style_id=shday.style_id and a.color_id=shday.color_id
");
                sql.AppendLine(@"
GROUP BY c.styleid
       , c.s_name
       , d.colorid
       , d.colorname
       , e.name
       , c.st_year
       , c.st_month
       , c.st_dl
       , c.st_xl
       , c.st_cloth
       , c.st_xz
       , c.st_type
       , c.st_sex
       , c.st_pitch
       , c.st_patern
       , c.st_bd
       , c.st_selltype
       , c.st_form
       , c.st_stylist
       , c.st_price
       , c.unit
       , c.comment
       , c.x_price  
, b.depotid, b.s_name
       , bm.merchantid
       , bm.s_name;
");
            }
            // This condition lists two of the three values that QueryData1 accepts for this
            // grouping. Only this branch adds c.helpid, both to the SELECT and to the GROUP BY.
            if ((p.Get("filter_dtype").Value == "按款式+颜色+店铺汇总") || (p.Get("filter_dtype").Value == "按款式+颜色+店铺汇总(红人定制)"))
            {
                // Only this branch adds NOLOCK hints to its lookup joins. Apart from c.helpid and
                // the numbering, which runs style, color and then depot, its SELECT matches the
                // depot, style and color branch.
                sql.AppendLine(@"
SELECT row_number() over(order by c.styleid,d.colorid,b.depotid) as xuhao,
bm.merchantid,bm.s_name merchantname,
b.depotid,b.s_name AS depot_name,
c.styleid,c.s_name AS style_name,
d.colorid,d.colorname AS color_name,
e.name AS brand_name,
c.[st_year],c.[st_month],c.[st_dl],c.[st_xl],
c.[st_cloth],c.[st_xz],c.[st_type],c.[st_sex],c.helpid,
c.[st_pitch],c.[st_patern],c.[st_bd],c.[st_selltype],
c.[st_form],c.[st_stylist],c.[st_price],c.[unit],
c.[comment] AS style_comment,c.x_price as style_xprice,
MIN(shday.minday) minday,MAX(shday.maxday) maxday,MAX(shday.thmaxday) thmaxday,MAX(shday.maxsetday) maxsetday,
SUM(shday.ljretail_nums) ljretail_nums,SUM(shday.ljretail_two_nums) ljretail_two_nums,sum(shday.ljretail_week_nums)ljretail_week_nums,sum(ljretail_seven_nums)ljretail_seven_nums,");
                for (int i = 1; i <= number; i++)
                {
                    sql.AppendLine("SUM(stock" + i + ") stock" + i + ",SUM(retail" + i + ") retail" + i + ",");
                }
                sql.AppendLine(@"SUM(a.stock_total) stock_total,SUM(a.retail_total) retail_total  
INTO @@temptable
FROM sub a
INNER JOIN dbo.b_depot b (NOLOCK) ON a.depot_id=b.id
INNER JOIN dbo.b_style c (NOLOCK) ON a.style_id=c.id
INNER JOIN dbo.b_color d (NOLOCK) ON a.color_id=d.id
INNER JOIN dbo.b_looksub e (NOLOCK) on e.id=c.brand_id
INNER JOIN dbo.b_merchant AS bm (NOLOCK) ON bm.id=b.parentid
left join #stock_recordsday shday on a.depot_id =shday.depot_id and a.style_id=shday.style_id and a.color_id=shday.color_id");
                sql.AppendLine(@"
GROUP BY c.styleid
       , c.s_name
       , d.colorid
       , d.colorname
       , e.name
       , c.st_year
       , c.st_month
       , c.st_dl
       , c.st_xl
       , c.st_cloth
       , c.st_xz
       , c.st_type
       , c.st_sex
       , c.st_pitch
       , c.st_patern
       , c.st_bd
       , c.st_selltype
       , c.st_form
       , c.st_stylist
       , c.st_price
       , c.unit
       ,c.helpid
       , c.comment
       , c.x_price
       , b.depotid
       , b.s_name
       , bm.merchantid
       , bm.s_name");
            }

            // Area, style and color, again split per merchant through the GROUP BY.
            if (p.Get("filter_dtype").Value == "按款式+颜色+地区汇总")
            {
                sql.AppendLine(@"
SELECT row_number() over(order by bm.merchantid,b.st_area,c.styleid,d.colorid) as xuhao,
bm.merchantid,bm.s_name merchantname,
b.st_area,
c.styleid,c.s_name AS style_name,
d.colorid,d.colorname AS color_name,
e.name AS brand_name,
c.[st_year],c.[st_month],c.[st_dl],c.[st_xl],
c.[st_cloth],c.[st_xz],c.[st_type],c.[st_sex],
c.[st_pitch],c.[st_patern],c.[st_bd],c.[st_selltype],
c.[st_form],c.[st_stylist],c.[st_price],c.[unit],
c.[comment] AS style_comment,c.x_price as style_xprice,
MIN(shday.minday) minday,MAX(shday.maxday) maxday,MAX(shday.thmaxday) thmaxday,
MAX(shday.maxsetday) maxsetday,SUM(shday.ljretail_nums) ljretail_nums,SUM(shday.ljretail_two_nums) ljretail_two_nums,sum(shday.ljretail_week_nums)ljretail_week_nums,sum(ljretail_seven_nums)ljretail_seven_nums,");
                for (int i = 1; i <= number; i++)
                {
                    sql.AppendLine("SUM(stock" + i + ") stock" + i + ",SUM(retail" + i + ") retail" + i + ",");
                }
                sql.AppendLine(@"SUM(a.stock_total) stock_total,SUM(a.retail_total) retail_total
INTO @@temptable
FROM sub a
INNER JOIN dbo.b_depot b ON a.depot_id=b.id
INNER JOIN dbo.b_style c ON a.style_id=c.id
INNER JOIN dbo.b_color d ON a.color_id=d.id
INNER JOIN dbo.b_looksub e on e.id=c.brand_id
INNER JOIN dbo.b_merchant AS bm ON bm.id=b.parentid
left join #stock_recordsday shday on a.depot_id =shday.depot_id and a.style_id=shday.style_id and a.color_id=shday.color_id
");
                sql.AppendLine(@"
GROUP BY c.styleid
       , c.s_name
       , d.colorid
       , d.colorname
       , e.name
       , c.st_year
       , c.st_month
       , c.st_dl
       , c.st_xl
       , c.st_cloth
       , c.st_xz
       , c.st_type
       , c.st_sex
       , c.st_pitch
       , c.st_patern
       , c.st_bd
       , c.st_selltype
       , c.st_form
       , c.st_stylist
       , c.st_price
       , c.unit
       , c.comment
       , c.x_price  
       , b.st_area
       , bm.merchantid
       , bm.s_name;
");
            }

            // Style and color across all depots. No b_depot or b_merchant join is made, so every
            // depot in sub counts, including ones without a merchant.
            if (p.Get("filter_dtype").Value == "按款式+颜色汇总")
            {
                sql.AppendLine(@"
SELECT row_number() over(order by c.styleid,d.colorid) as xuhao,
c.styleid,c.s_name AS style_name,
d.colorid,d.colorname AS color_name,
e.name AS brand_name,
c.[st_year],c.[st_month],c.[st_dl],c.[st_xl],
c.[st_cloth],c.[st_xz],c.[st_type],c.[st_sex],
c.[st_pitch],c.[st_patern],c.[st_bd],c.[st_selltype],
c.[st_form],c.[st_stylist],c.[st_price],c.[unit],
c.[comment] AS style_comment,c.x_price as style_xprice,
MIN(shday.minday) minday,MAX(shday.maxday) maxday,MAX(shday.thmaxday) thmaxday,
MAX(shday.maxsetday) maxsetday,SUM(shday.ljretail_nums) ljretail_nums,SUM(shday.ljretail_two_nums) ljretail_two_nums,sum(shday.ljretail_week_nums)ljretail_week_nums,sum(ljretail_seven_nums)ljretail_seven_nums,");
                for (int i = 1; i <= number; i++)
                {
                    sql.AppendLine("SUM(stock" + i + ") stock" + i + ",SUM(retail" + i + ") retail" + i + ",");
                }
                sql.AppendLine(@"SUM(a.stock_total) stock_total,SUM(a.retail_total) retail_total
INTO @@temptable
FROM sub a
INNER JOIN dbo.b_style c ON a.style_id=c.id
INNER JOIN dbo.b_color d ON a.color_id=d.id
INNER JOIN dbo.b_looksub e on e.id=c.brand_id
left join #stock_recordsday shday on a.depot_id =shday.depot_id and a.style_id=shday.style_id and a.color_id=shday.color_id
");
                sql.AppendLine(@"
GROUP BY c.styleid
       , c.s_name
       , d.colorid
       , d.colorname
       , e.name
       , c.st_year
       , c.st_month
       , c.st_dl
       , c.st_xl
       , c.st_cloth
       , c.st_xz
       , c.st_type
       , c.st_sex
       , c.st_pitch
       , c.st_patern
       , c.st_bd
       , c.st_selltype
       , c.st_form
       , c.st_stylist
       , c.st_price
       , c.unit
       , c.comment
       , c.x_price
       ;");
            }
            // Only @filter_enddate is used in this script, so only that parameter is bound.
            sql.Execute(new
            {
                filter_enddate = p.Get("filter_enddate").Value
            });

            // Returns the name of the table written by the branch that matched filter_dtype.
            return sql.TableName;
        }
    }
}
