/*
 * Builds one SQL Server batch that totals confirmed retail sales for a date range and returns the
 * result of the builder's Query call. QueryDataMain adds depot and style permission setup to a
 * SqlBuilderEntity, then appends scripts that fill the temp table #tempall from four reads of
 * u_retail and u_retailsub: the range split by weekday, the same range a week earlier, the span
 * from a week before the start to the end, and the calendar month of the start date. A final
 * SELECT chosen by filter_type sums #tempall by depot, area, style, depot and style, or style and
 * color, and adds week-on-week growth.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System;

namespace RENVAREX.NewCustomReport.DataAccess
{
    public class DAWeekRetail
    {
        /// <summary>
        /// filter_type must equal one of the five literals tested below, otherwise the script ends
        /// after filling #tempall and no summary SELECT is appended. The begin and end dates bound
        /// the main window and also anchor the prior-week, span and month windows.
        /// </summary>
        public DbArray QueryDataMain(DbReport db, string filter_type, DateTime filter_begdate, DateTime filter_enddate, CloudParamEntity p)
        {
            // The statements appended below depend on each other through temp tables, so they must
            // stay on this one builder and keep this order.
            SqlBuilderEntity sqlbuilder = new SqlBuilderEntity(db);
            // The depot permission step is skipped for the 加盟商 user type, while the style step
            // runs for every user; the reads below inner join #dpt and #sty, so only sales of
            // depots and styles listed there reach #tempall.
            if (p.UserType != EnumUserType.加盟商)
            {
                sqlbuilder.AddPowerDepot(p);
            }
            sqlbuilder.AddPowerStyle(p);

            // Leftover #tempall and #temp1 are dropped first so rerunning on the same connection
            // does not fail on existing tables. #tempall gets several rows per depot, style and
            // color, one from each insert below, each filling only its own columns and leaving the
            // rest NULL.
            sqlbuilder.AppendLine(@"
IF OBJECT_ID('tempdb..#tempall') <> 0DROP TABLE #tempall;
CREATE TABLE #tempall
(
    depot_id BIGINT
  , style_id BIGINT
  , color_id BIGINT
  , WRetail1 INT
  , WSRetail1 NUMERIC(18,2)
  , WRetail2 INT
  , WSRetail2 NUMERIC(18,2)
  , WRetail3 INT
  , WSRetail3 NUMERIC(18,2)
  , WRetail4 INT
  , WSRetail4 NUMERIC(18,2)
  , WRetail5 INT
  , WSRetail5 NUMERIC(18,2)
  , WRetail6 INT
  , WSRetail6 NUMERIC(18,2)
  , WRetail7 INT
  , WSRetail7 NUMERIC(18,2)
  , WRetail INT
  , WSRetail NUMERIC(18,2)
  , SNums INT
  , SSums NUMERIC(18,2)
  , MNums INT
  , MSums NUMERIC(18,2)
  , ZNums INT
  , ZSums NUMERIC(18,2)
)
IF OBJECT_ID('tempdb..#temp1') <> 0 DROP TABLE #temp1;");

            #region
            // SET DATEFIRST 1 makes Monday weekday 1 and Sunday 7, so each sale line lands in one
            // WRetailN/WSRetailN pair and is NULL in the other six; a Wednesday line of 3 units at
            // 50.00 gives WRetail3 = 3, WSRetail3 = 150.00 and the same values in WRetail and
            // WSRetail. Only documents with sure above zero count, a NULL sure counting as zero,
            // and BETWEEN includes both bounds. The lines are then collapsed to one row per depot,
            // style and color.
            sqlbuilder.AppendLine($@"
SET DATEFIRST 1;
SELECT a.depot_id,clo.style_id,clo.color_id,
       CASE
           WHEN DATEPART(WEEKDAY, sure_date) = 1 THEN
       (b.nums)
       END AS WRetail1,
       CASE
           WHEN DATEPART(WEEKDAY, sure_date) = 1 THEN
       (b.nums * b.s_price)
       END AS WSRetail1,
       CASE
           WHEN DATEPART(WEEKDAY, sure_date) = 2 THEN
       (b.nums)
       END AS WRetail2,
       CASE
           WHEN DATEPART(WEEKDAY, sure_date) = 2 THEN
       (b.nums * b.s_price)
       END AS WSRetail2,
       CASE
           WHEN DATEPART(WEEKDAY, sure_date) = 3 THEN
       (b.nums)
       END AS WRetail3,
       CASE
           WHEN DATEPART(WEEKDAY, sure_date) = 3 THEN
       (b.nums * b.s_price)
       END AS WSRetail3,
       CASE
           WHEN DATEPART(WEEKDAY, sure_date) = 4 THEN
       (b.nums)
       END AS WRetail4,
       CASE
           WHEN DATEPART(WEEKDAY, sure_date) = 4 THEN
       (b.nums * b.s_price)
       END AS WSRetail4,
       CASE
           WHEN DATEPART(WEEKDAY, sure_date) = 5 THEN
       (b.nums)
       END AS WRetail5,
       CASE
           WHEN DATEPART(WEEKDAY, sure_date) = 5 THEN
       (b.nums * b.s_price)
       END AS WSRetail5,
       CASE
           WHEN DATEPART(WEEKDAY, sure_date) = 6 THEN
       (b.nums)
       END AS WRetail6,
       CASE
           WHEN DATEPART(WEEKDAY, sure_date) = 6 THEN
       (b.nums * b.s_price)
       END AS WSRetail6,
       CASE
           WHEN DATEPART(WEEKDAY, sure_date) = 7 THEN
       (b.nums)
       END AS WRetail7,
       CASE
           WHEN DATEPART(WEEKDAY, sure_date) = 7 THEN
       (b.nums * b.s_price)
       END AS WSRetail7,
       (b.nums) AS WRetail,
       (b.nums * b.s_price) AS WSRetail
INTO #temp1
FROM u_retail a (NOLOCK)
INNER JOIN u_retailsub b (NOLOCK) ON a.id=b.code 
INNER JOIN b_clothing clo ON b.clothing_id=clo.id
INNER JOIN #dpt dpt ON a.depot_id = dpt.id
INNER JOIN #sty sty ON clo.style_id = sty.id
WHERE ISNULL(a.sure, 0) > 0 AND a.sure_date BETWEEN '{filter_begdate}' AND '{filter_enddate}';

INSERT INTO #tempall
(depot_id,style_id,color_id,WRetail1,WSRetail1,WRetail2,WSRetail2,WRetail3,WSRetail3,WRetail4,WSRetail4,WRetail5,WSRetail5,WRetail6,WSRetail6,
WRetail7,WSRetail7,WRetail,WSRetail)
SELECT depot_id,style_id,color_id,
       SUM(WRetail1) AS WRetail1,
       SUM(WSRetail1) AS WSRetail1,
       SUM(WRetail2) AS WRetail2,
       SUM(WSRetail2) AS WSRetail2,
       SUM(WRetail3) AS WRetail3,
       SUM(WSRetail3) AS WSRetail3,
       SUM(WRetail4) AS WRetail4,
       SUM(WSRetail4) AS WSRetail4,
       SUM(WRetail5) AS WRetail5,
       SUM(WSRetail5) AS WSRetail5,
       SUM(WRetail6) AS WRetail6,
       SUM(WSRetail6) AS WSRetail6,
       SUM(WRetail7) AS WRetail7,
       SUM(WSRetail7) AS WSRetail7,
       SUM(WRetail) AS WRetail,
       SUM(WSRetail) AS WSRetail
FROM #temp1
GROUP BY depot_id,style_id,color_id;
");
            #endregion

            #region
            // SNums/SSums cover the same window moved back seven days, so for a Monday-to-Sunday
            // range they hold the preceding Monday-to-Sunday; they are the baseline for WeekZB.
            sqlbuilder.AppendLine($@"
INSERT INTO #tempall (depot_id,style_id,color_id,SNums,SSums)
SELECT a.depot_id,clo.style_id,clo.color_id,
       SUM(b.nums) AS SNums,
       SUM(b.nums * b.s_price) AS SSums 
FROM u_retail a (NOLOCK)
INNER JOIN u_retailsub b (NOLOCK) ON a.id=b.code 
INNER JOIN b_clothing clo ON b.clothing_id=clo.id
INNER JOIN #dpt dpt ON a.depot_id = dpt.id
INNER JOIN #sty sty ON clo.style_id = sty.id
WHERE ISNULL(a.sure, 0) > 0 AND a.sure_date BETWEEN '{filter_begdate.AddDays(-7)}' AND '{filter_enddate.AddDays(-7)}'
GROUP BY a.depot_id,clo.style_id,clo.color_id;
");
            #endregion

            #region
            // MNums/MSums run from seven days before the begin date up to the end date, so for a
            // one-week range they span the prior week and the current week together.
            sqlbuilder.AppendLine($@"
INSERT INTO #tempall (depot_id,style_id,color_id,MNums,MSums)
SELECT a.depot_id,clo.style_id,clo.color_id,
       SUM(b.nums) AS MNums,
       SUM(b.nums * b.s_price) AS MSums
FROM u_retail a (NOLOCK)
INNER JOIN u_retailsub b (NOLOCK) ON a.id=b.code 
INNER JOIN b_clothing clo ON b.clothing_id=clo.id
INNER JOIN #dpt dpt ON a.depot_id = dpt.id
INNER JOIN #sty sty ON clo.style_id = sty.id
WHERE ISNULL(a.sure, 0) > 0 AND a.sure_date BETWEEN '{filter_begdate.AddDays(-7)}' AND '{filter_enddate}'
GROUP BY a.depot_id,clo.style_id,clo.color_id;
");
            #endregion

            #region
            // @month_bg truncates the begin date to the first day of its month and @month_ed is
            // the day before the first of the next month, the month's last day; the < @month_ed +
            // 1 day test keeps sales at any time on that last day. A begin date on day 17 of a
            // 30-day month selects days 1 to 30 of that month, whatever filter_enddate is.
            sqlbuilder.AppendLine($@"
  declare @month_bg datetime
  declare @month_ed datetime
                select @month_bg=dateadd(month, datediff(month, 0,'{filter_begdate}' ), 0)  --月初
                select @month_ed=dateadd(month, datediff(month, 0, dateadd(month, 1, '{filter_begdate}')), -1)
INSERT INTO #tempall (depot_id,style_id,color_id,ZNums,ZSums)
SELECT a.depot_id,clo.style_id,clo.color_id,
       SUM(b.nums) AS ZNums,
       SUM(b.nums * b.s_price) AS ZSums
FROM u_retail a (NOLOCK)
INNER JOIN u_retailsub b (NOLOCK) ON a.id=b.code 
INNER JOIN b_clothing clo ON b.clothing_id=clo.id
INNER JOIN #dpt dpt ON a.depot_id = dpt.id
INNER JOIN #sty sty ON clo.style_id = sty.id
WHERE ISNULL(a.sure, 0) > 0 AND a.sure_date >= @month_bg AND a.sure_date < dateadd(day, 1, @month_ed)
GROUP BY a.depot_id,clo.style_id,clo.color_id;
");
            #endregion

            // Groups by store code and name from b_depot; the other blocks differ only in grouping
            // keys and joins. SUM merges the weekday, prior-week, span and month rows of a group
            // and ignores their NULL columns.
            if (filter_type == "按店")
            {
                #region
                // WeekZB is the percentage change of current quantity WRetail over prior-week
                // quantity SNums, rounded to four places: 120 against 100 gives 20.0000, 80
                // against 100 gives -20.0000. ISNULL turns all-NULL sums into 0, and a zero
                // baseline yields 0.00 instead of a division by zero.
                sqlbuilder.AppendLine(@"
SELECT b.depotid,b.s_name AS depotname,
       SUM(a.WRetail1) AS WRetail1,
       SUM(a.WSRetail1) AS WSRetail1,
       SUM(a.WRetail2) AS WRetail2,
       SUM(a.WSRetail2) AS WSRetail2,
       SUM(a.WRetail3) AS WRetail3,
       SUM(a.WSRetail3) AS WSRetail3,
       SUM(a.WRetail4) AS WRetail4,
       SUM(a.WSRetail4) AS WSRetail4,
       SUM(a.WRetail5) AS WRetail5,
       SUM(a.WSRetail5) AS WSRetail5,
       SUM(a.WRetail6) AS WRetail6,
       SUM(a.WSRetail6) AS WSRetail6,
       SUM(a.WRetail7) AS WRetail7,
       SUM(a.WSRetail7) AS WSRetail7,
       SUM(a.WRetail) AS WRetail,
       SUM(a.WSRetail) AS WSRetail,
       SUM(a.SNums) AS SNums,
       SUM(a.SSums) AS SSums,
       SUM(a.ZNums) AS ZNums,
       SUM(a.ZSums) AS ZSums,
       (CASE
            WHEN SUM(ISNULL(a.SNums, 0)) = 0 THEN
                0.00
            ELSE
                ROUND((((SUM(ISNULL(a.WRetail, 0)) - SUM(ISNULL(a.SNums, 0))) * 100.00) / SUM(ISNULL(a.SNums, 0))), 4)
        END
       ) AS WeekZB,
       SUM(a.Mnums) AS MNums,
       SUM(a.MSums) AS MSums
FROM #tempall a
INNER JOIN dbo.b_depot b ON a.depot_id=b.id
GROUP BY b.depotid,b.s_name;
");
            #endregion
            }
            // Same totals per st_area of b_depot, so depots sharing an area are added together.
            if (filter_type == "按地区")
            {
                #region
                sqlbuilder.AppendLine(@"
SELECT b.st_area,
       SUM(a.WRetail1) AS WRetail1,
       SUM(a.WSRetail1) AS WSRetail1,
       SUM(a.WRetail2) AS WRetail2,
       SUM(a.WSRetail2) AS WSRetail2,
       SUM(a.WRetail3) AS WRetail3,
       SUM(a.WSRetail3) AS WSRetail3,
       SUM(a.WRetail4) AS WRetail4,
       SUM(a.WSRetail4) AS WSRetail4,
       SUM(a.WRetail5) AS WRetail5,
       SUM(a.WSRetail5) AS WSRetail5,
       SUM(a.WRetail6) AS WRetail6,
       SUM(a.WSRetail6) AS WSRetail6,
       SUM(a.WRetail7) AS WRetail7,
       SUM(a.WSRetail7) AS WSRetail7,
       SUM(a.WRetail) AS WRetail,
       SUM(a.WSRetail) AS WSRetail,
       SUM(a.SNums) AS SNums,
       SUM(a.SSums) AS SSums,
       SUM(a.ZNums) AS ZNums,
       SUM(a.ZSums) AS ZSums,       
       (CASE
            WHEN SUM(ISNULL(a.SNums, 0)) = 0 THEN
                0.00
            ELSE
                ROUND((((SUM(ISNULL(a.WRetail, 0)) - SUM(ISNULL(a.SNums, 0))) * 100.00) / SUM(ISNULL(a.SNums, 0))), 4)
        END
       ) AS WeekZB,
       SUM(a.Mnums) AS MNums,
       SUM(a.MSums) AS MSums
FROM #tempall a
INNER JOIN dbo.b_depot b ON a.depot_id=b.id
GROUP BY b.st_area;
");
                #endregion
            }
            // Per style from b_style, across all depots and colors.
            if (filter_type == "按款式汇总")
            {
                #region
                sqlbuilder.AppendLine(@"
SELECT b.styleid,b.s_name AS stylename,
       SUM(a.WRetail1) AS WRetail1,
       SUM(a.WSRetail1) AS WSRetail1,
       SUM(a.WRetail2) AS WRetail2,
       SUM(a.WSRetail2) AS WSRetail2,
       SUM(a.WRetail3) AS WRetail3,
       SUM(a.WSRetail3) AS WSRetail3,
       SUM(a.WRetail4) AS WRetail4,
       SUM(a.WSRetail4) AS WSRetail4,
       SUM(a.WRetail5) AS WRetail5,
       SUM(a.WSRetail5) AS WSRetail5,
       SUM(a.WRetail6) AS WRetail6,
       SUM(a.WSRetail6) AS WSRetail6,
       SUM(a.WRetail7) AS WRetail7,
       SUM(a.WSRetail7) AS WSRetail7,
       SUM(a.WRetail) AS WRetail,
       SUM(a.WSRetail) AS WSRetail,
       SUM(a.SNums) AS SNums,
       SUM(a.SSums) AS SSums,
       SUM(a.ZNums) AS ZNums,
       SUM(a.ZSums) AS ZSums,  
       (CASE
            WHEN SUM(ISNULL(a.SNums, 0)) = 0 THEN
                0.00
            ELSE
                ROUND((((SUM(ISNULL(a.WRetail, 0)) - SUM(ISNULL(a.SNums, 0))) * 100.00) / SUM(ISNULL(a.SNums, 0))), 4)
        END
       ) AS WeekZB,
       SUM(a.Mnums) AS MNums,
       SUM(a.MSums) AS MSums
FROM #tempall a
INNER JOIN dbo.b_style b ON a.style_id=b.id
GROUP BY b.styleid,b.s_name;
");
                #endregion
            }
            // Per depot and style pair, ordered by depot code then style code; rows whose depot or
            // style has no match in b_depot or b_style are dropped by the inner joins.
            if (filter_type == "按店款汇总")
            {
                #region
                sqlbuilder.AppendLine(@"
SELECT c.depotid,c.s_name AS depotname,b.styleid,b.s_name AS stylename,
       SUM(a.WRetail1) AS WRetail1,
       SUM(a.WSRetail1) AS WSRetail1,
       SUM(a.WRetail2) AS WRetail2,
       SUM(a.WSRetail2) AS WSRetail2,
       SUM(a.WRetail3) AS WRetail3,
       SUM(a.WSRetail3) AS WSRetail3,
       SUM(a.WRetail4) AS WRetail4,
       SUM(a.WSRetail4) AS WSRetail4,
       SUM(a.WRetail5) AS WRetail5,
       SUM(a.WSRetail5) AS WSRetail5,
       SUM(a.WRetail6) AS WRetail6,
       SUM(a.WSRetail6) AS WSRetail6,
       SUM(a.WRetail7) AS WRetail7,
       SUM(a.WSRetail7) AS WSRetail7,
       SUM(a.WRetail) AS WRetail,
       SUM(a.WSRetail) AS WSRetail,
       SUM(a.SNums) AS SNums,
       SUM(a.SSums) AS SSums,
       SUM(a.ZNums) AS ZNums,
       SUM(a.ZSums) AS ZSums,  
       (CASE
            WHEN SUM(ISNULL(a.SNums, 0)) = 0 THEN
                0.00
            ELSE
                ROUND((((SUM(ISNULL(a.WRetail, 0)) - SUM(ISNULL(a.SNums, 0))) * 100.00) / SUM(ISNULL(a.SNums, 0))), 4)
        END
       ) AS WeekZB,
       SUM(a.Mnums) AS MNums,
       SUM(a.MSums) AS MSums
FROM #tempall a
INNER JOIN dbo.b_style b ON a.style_id=b.id
INNER JOIN dbo.b_depot c ON a.depot_id=c.id
GROUP BY c.depotid,c.s_name,b.styleid,b.s_name
ORDER BY c.depotid,b.styleid;
");
                #endregion
            }
            // Per style and color from b_style and b_color across all depots, ordered by style
            // code then color code; ZNums and ZSums come last in the column list.
            if (filter_type == "按款式+颜色汇总")
            {
                #region
                sqlbuilder.AppendLine(@"
SELECT b.styleid,b.s_name AS stylename,c.colorid,c.colorname,
       SUM(a.WRetail1) AS WRetail1,
       SUM(a.WSRetail1) AS WSRetail1,
       SUM(a.WRetail2) AS WRetail2,
       SUM(a.WSRetail2) AS WSRetail2,
       SUM(a.WRetail3) AS WRetail3,
       SUM(a.WSRetail3) AS WSRetail3,
       SUM(a.WRetail4) AS WRetail4,
       SUM(a.WSRetail4) AS WSRetail4,
       SUM(a.WRetail5) AS WRetail5,
       SUM(a.WSRetail5) AS WSRetail5,
       SUM(a.WRetail6) AS WRetail6,
       SUM(a.WSRetail6) AS WSRetail6,
       SUM(a.WRetail7) AS WRetail7,
       SUM(a.WSRetail7) AS WSRetail7,
       SUM(a.WRetail) AS WRetail,
       SUM(a.WSRetail) AS WSRetail,
       SUM(a.SNums) AS SNums,
       SUM(a.SSums) AS SSums,
       (CASE
            WHEN SUM(ISNULL(a.SNums, 0)) = 0 THEN
                0.00
            ELSE
                ROUND((((SUM(ISNULL(a.WRetail, 0)) - SUM(ISNULL(a.SNums, 0))) * 100.00) / SUM(ISNULL(a.SNums, 0))), 4)
        END
       ) AS WeekZB,
       SUM(a.Mnums) AS MNums,
       SUM(a.MSums) AS MSums,
       SUM(a.ZNums) AS ZNums,
       SUM(a.ZSums) AS ZSums
FROM #tempall a
INNER JOIN dbo.b_style b ON a.style_id=b.id
INNER JOIN dbo.b_color c ON a.color_id=c.id
GROUP BY b.styleid,b.s_name,c.colorid,c.colorname
ORDER BY b.styleid,c.colorid;
");
                #endregion
            }
            // The parameter object is empty because every value was written into the SQL text; the
            // DbArray from Query is returned as is.
            return sqlbuilder.Query(new { });
        }
    }
}
