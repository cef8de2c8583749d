/*
 * Builds a per-depot retail sales report for a date range in three layers. QueryDataMain sums
 * confirmed retail lines per depot and day into a result table that also carries the week number
 * and the weekday. QueryLt reads that table to number the depots, and that numbering drives the
 * column names used by both pivots. QueryData turns the result into one row per day with three
 * value columns per depot plus totals. QueryDatacd builds the same daily rows and adds week
 * subtotals, week-on-week differences and month totals.
 */
using System;
using System.Text;
using Cloud.Public;
using System.Linq;
using System.Web;
using Cloud.Public.Entity;

namespace RENVAREX.NewCustomReport.DataAccess
{
    public class DADtpMonthRetail
    {
        /// <summary>
        /// Lists each depot once from the table made by QueryDataMain, numbered by depotid. Each
        /// xuhao becomes the suffix of the d, js and sx columns in the pivots, so this order fixes
        /// which depot gets which column names.
        /// </summary>
        public DbArray QueryLt(DbReport db,string temp1)
        {
            string sql = "SELECT ROW_NUMBER() OVER(ORDER BY depotid) AS xuhao,depotid,depotname\r\n" +
                "FROM " + temp1 + "\r\n" +
"GROUP BY depotid,depotname;";
            return db.Query(sql, new { });
        }

        public string QueryDataMain(DbReport db,CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);

            sb.AddPowerDepot(p);
            sb.AddPowerStyle(p);
            // SELECT ... INTO #temp1 fails if the table already exists in the session, so any
            // earlier copy is dropped first.
            sb.AppendLine("\r\nIF OBJECT_ID('tempdb..#temp1') <> 0 DROP TABLE #temp1;");
            // SET DATEFIRST 1 makes WEEKDAY 1 Monday and 7 Sunday, which the weekday CASE in both
            // pivots relies on. Style 126 cut to CHAR(10) gives yyyy-mm-dd, and characters 6 to 10
            // keep only mm-dd, so month 03 day 05 becomes '03-05'. Sales are summed per sale code
            // first, then regrouped per depot and day.
            sb.AppendLine($@"
--销售单
SET DATEFIRST 1;
SELECT a.code,
c.depotid,
c.s_name AS depotname,
SUBSTRING(CONVERT(CHAR(10), a.sure_date, 126), 6, 10) AS suredate,
SUM(b.nums) AS num,
ISNULL(SUM(b.nums*b.s_price), 0) AS jsnums,
ISNULL(SUM(b.nums*b.fcalcprice), 0) AS sxnums,
DATEPART(wk, a.sure_date) AS dday,
CAST(DATEPART(WEEKDAY, a.sure_date) AS VARCHAR(10)) AS weekdate
INTO #temp1
FROM dbo.u_retail a (NOLOCK)
INNER JOIN u_retailsub b (NOLOCK) ON a.id=b.code
INNER JOIN b_depot c ON a.depot_id = c.id
INNER JOIN b_clothing clo ON b.clothing_id=clo.id
INNER JOIN #dpt dpt ON a.depot_id = dpt.id
INNER JOIN #sty sty ON clo.style_id = sty.id
WHERE ISNULL(a.sure, 0) > 0
AND --CONVERT(CHAR(10), a.sure_date, 126)
a.sure_date BETWEEN @filter_begdate AND @filter_enddate
AND ISNULL(b.nums, 0) <> 0
GROUP BY a.code,
c.depotid,
c.s_name,
SUBSTRING(CONVERT(CHAR(10), a.sure_date, 126), 6, 10),
DATEPART(wk, a.sure_date),
CAST(DATEPART(WEEKDAY, a.sure_date) AS VARCHAR(10));

SELECT depotid,
depotname,
suredate,
SUM(num) AS num,
SUM(jsnums) AS jsnums,
SUM(sxnums) AS sxnums,
dday,
weekdate
INTO @@temptable
FROM #temp1
GROUP BY depotid,
depotname,
suredate,
dday,
weekdate;
");
            sb.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value,
            });

            return sb.TableName;
        }
        /// <summary>
        /// Pivots the table from QueryDataMain into one row per day, numbered by the mm-dd text.
        /// The rows carry the week number, a weekday label, per-depot sums and overall sums.
        /// </summary>
        public string QueryData(DbReport db,string temp1,DbArray arrLt, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);


            sb.AppendLine("\r\nSELECT row_number() over(order by suredate) as xuhao,dday,\r\n       suredate,\r\n       (CASE weekdate\r\n            WHEN 1 THEN\r\n                '星期一'\r\n            WHEN 2 THEN\r\n                '星期二'\r\n            WHEN 3 THEN\r\n                '星期三'\r\n            WHEN 4 THEN\r\n                '星期四'\r\n            WHEN 5 THEN\r\n                '星期五'\r\n            WHEN 6 THEN\r\n                '星期六'\r\n            WHEN 7 THEN\r\n                '星期日'\r\n        END\r\n       ) AS weekdate,");
            foreach (var b in arrLt)
            {
                // Adds three conditional sums for this depot, matched by name with quotes doubled.
                // The trailing comma is closed by the total columns appended next.
                sb.AppendLine(" SUM(CASE WHEN depotname = '" + SqlText(b.GetString("depotname")) + "' THEN num\r\n                                  END) AS d" + b.GetString("xuhao") + ",\r\n                                  SUM(CASE WHEN depotname = '" + SqlText(b.GetString("depotname")) + "' THEN jsnums\r\n                                  END) AS js" + b.GetString("xuhao") + ",\r\n                                  SUM(CASE WHEN depotname = '" + SqlText(b.GetString("depotname")) + "' THEN sxnums\r\n                                  END) AS sx" + b.GetString("xuhao") + ",");
            }
            sb.AppendLine($@"
SUM(num) AS num,
SUM(jsnums) AS jsnums,
SUM(sxnums) AS sxnums
INTO @@temptable
FROM {temp1}
group by dday,suredate,weekdate;");

            sb.Execute(new
            {
            });

            return sb.TableName;
        }

        /// <summary>
        /// Produces the detailed pivot. The daily rows come from #temp2, and Queryweek supplies the
        /// sorted week numbers that the comparison loop walks.
        /// </summary>
        public string QueryDatacd(DbReport db,string temp1,DbArray arrLt, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            StringBuilder sbAdd = new StringBuilder();
            StringBuilder sbSubtract = new StringBuilder();
            string bz = p.Get("filter_dtype").Value;
            DbArray Lt = Queryweek(db, temp1);
            sb.AppendLine("\r\nIF OBJECT_ID('tempdb..#temp2') <> 0 DROP TABLE #temp2;\r\nIF OBJECT_ID('tempdb..#tempall') <> 0 DROP TABLE #tempall;");
            sb.AppendLine("\r\nSELECT dday,\r\n       suredate,\r\n       (CASE weekdate\r\n            WHEN 1 THEN\r\n                '星期一'\r\n            WHEN 2 THEN\r\n                '星期二'\r\n            WHEN 3 THEN\r\n                '星期三'\r\n            WHEN 4 THEN\r\n                '星期四'\r\n            WHEN 5 THEN\r\n                '星期五'\r\n            WHEN 6 THEN\r\n                '星期六'\r\n            WHEN 7 THEN\r\n                '星期日'\r\n        END\r\n       ) AS weekdate,");
            foreach (var b in arrLt)
            {
                sb.AppendLine(" CASE WHEN depotname = '" + SqlText(b.GetString("depotname")) + "' THEN num\r\n                                  END AS d" + b.GetString("xuhao") + ",\r\n                                  CASE WHEN depotname = '" + SqlText(b.GetString("depotname")) + "' THEN jsnums\r\n                                  END AS js" + b.GetString("xuhao") + ",\r\n                                  CASE WHEN depotname = '" + SqlText(b.GetString("depotname")) + "' THEN sxnums\r\n                                  END AS sx" + b.GetString("xuhao") + ",");
            }
            // #temp2 keeps one row per depot and day, with values only in that depot's own columns
            // and NULL in the others. Summing a column later therefore totals just that depot.
            sb.AppendLine("\r\nnum,\r\njsnums,\r\nsxnums\r\nINTO #temp2\r\nFROM "+ temp1 + ";");
            sb.AppendLine("\r\nselect dday,suredate,weekdate,");
            foreach (var b in arrLt)
            {
                sb.AppendLine(" sum(d" + b.GetString("xuhao") + ") as d" + b.GetString("xuhao") + ",\r\n                    sum(js" + b.GetString("xuhao") + ") as js" + b.GetString("xuhao") + ",\r\n                    sum(sx" + b.GetString("xuhao") + ") as sx" + b.GetString("xuhao") + ",");
            }
                sb.AppendLine($@" 
    SUM(num) AS num,
    SUM(jsnums) AS jsnums,
    SUM(sxnums) AS sxnums
    INTO #tempall
	FROM #temp2 group by dday, suredate,weekdate;");
            // Adds the week subtotal row. Its suredate is the latest mm-dd of the week with '1'
            // appended, so '03-07' becomes '03-071' and sorts right after that week's last day.
            sb.AppendLine("\r\ninsert into #tempall\r\nselect dday,max(suredate)+'1',max(weekdate) as weekdate,");
            foreach (var b in arrLt)
            {
                sb.AppendLine(" sum(d" + b.GetString("xuhao") + ") as d" + b.GetString("xuhao") + ",\r\n                    sum(js" + b.GetString("xuhao") + ") as js" + b.GetString("xuhao") + ",\r\n                    sum(sx" + b.GetString("xuhao") + ") as sx" + b.GetString("xuhao") + ",");
            }
                sb.AppendLine($@" 
    SUM(num) AS num,
    SUM(jsnums) AS jsnums,
    SUM(sxnums) AS sxnums
	FROM #temp2 group by dday;");
            // sbAdd holds every depot column wrapped in sum, and sbSubtract holds the same columns
            // negated. Both lists are reused in each comparison block and in the month block.
            foreach (var b in arrLt)
            {
                sbAdd.AppendLine("\r\nsum(d" + b.GetString("xuhao") + ") as d"+ b.GetString("xuhao") + ",\r\nsum(js" + b.GetString("xuhao") + ") as js" + b.GetString("xuhao") + ",\r\nsum(sx" + b.GetString("xuhao") + ") as sx" + b.GetString("xuhao") + ",");
            }
            foreach (var b in arrLt)
            {
                sbSubtract.AppendLine("\r\n-sum(d"+ b.GetString("xuhao") + ") as d" + b.GetString("xuhao") + ",\r\n-sum(js" + b.GetString("xuhao") + ") as js" + b.GetString("xuhao") + ",\r\n-sum(sx" + b.GetString("xuhao") + ") as sx" + b.GetString("xuhao") + ",");
            }
            // Each week in Lt after the first gives one comparison row, so n weeks give n-1 rows
            // and a single week gives none; a week is compared with the calendar week before it,
            // which counts as empty when it had no sales.
            for (int a = 0; a < (Lt.Count - 1); a++)
            {
                // The union holds this week's sums and the negated sums of week dday-1, both
                // labelled with this week's number. The insert below sums them, so 30 this week
                // and 25 last week give 5. The '2' suffix makes '03-072' sort after the subtotal
                // '03-071'.
                sb.AppendLine($@"
IF OBJECT_ID('tempdb..#tempst{a}') <> 0 DROP TABLE #tempst{a};
select dday,max(suredate) as suredate,max(weekdate) as weekdate,
{sbAdd}
SUM(num) AS num,SUM(jsnums) AS jsnums,SUM(sxnums) AS sxnums
       INTO #tempst{a}
	   FROM #temp2 where dday={Lt[a + 1].GetInt32("dday")} group by dday 
	   UNION 
select {Lt[a + 1].GetInt32("dday")},max(suredate) as suredate,max(weekdate) as weekdate,
{sbSubtract}
-sum(num) as num ,-sum(jsnums) as jsnums,-sum(sxnums) as sxnums 
from #temp2 where dday={Lt[a + 1].GetInt32("dday") - 1} group by dday;");
                sb.AppendLine($@"
insert into #tempall select dday,max(suredate)+'2' as suredate,max(weekdate) as weekdate,
{sbAdd}
sum(num) as num ,sum(jsnums) as jsnums,sum(sxnums) as sxnums  
from #tempst{a} group by dday;
");
            }
            // Adds month totals with dday 99, grouped by the first two characters of mm-dd. The
            // '99' suffix puts the row after the month's other rows, for example '03-3199' after
            // '03-312', because '9' sorts above '2'.
            sb.AppendLine($"\r\ninsert into #tempall select 99,max(suredate)+'99',max(weekdate) as weekdate,\r\n{sbAdd}" +
"\r\nsum(num) as num ,sum(jsnums) as jsnums,sum(sxnums) as sxnums\r\nfrom #temp2 group by substring(suredate,1,2);");
            // Rows are numbered by the suredate text. SUBSTRING from position 6 reads the suffix
            // after the five-character mm-dd, so rows with suffix 1, 2 or 99 are relabelled as
            // week subtotal, weekly comparison or month total. The month label keeps the text
            // before '-'.
            sb.AppendLine(@"
IF OBJECT_ID('tempdb..#tempwq') <> 0 DROP TABLE #tempwq;
select row_number() over(order by suredate) as xuhao,* INTO #tempwq from #tempall;
UPDATE #tempwq SET suredate='本周小计', weekdate='' WHERE SUBSTRING(suredate,6,100) =1;
UPDATE #tempwq SET suredate='对比上周', weekdate='' WHERE SUBSTRING(suredate,6,100) =2;
UPDATE #tempwq SET suredate=substring(suredate,1,CHARINDEX('-',suredate)-1)+'月合计', weekdate='' WHERE SUBSTRING(suredate,6,100) =99;
select * INTO @@temptable from #tempwq;
");
            sb.Execute(new
            {
            }); return sb.TableName;
        }
        //系统周
        private DbArray Queryweek(DbReport db, string temp1)
        {
            string sql = "SELECT dday\r\n" +
"FROM "+ temp1 + "\r\n" +
"group by dday order by dday;";
            return db.Query(sql, new { });
        }

        /// <summary>
        /// Doubles single quotes so that a depot name can sit inside a SQL string literal. A null
        /// name stays null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
