/*
 * Builds a week-by-week retail sales and stock report. GetWeek splits the begdate–enddate span
 * into Monday-to-Sunday ranges and returns them. The caller passes those rows back into GetRepot
 * as week, with a summary flag. GetRepot pools retail lines, stock records and in-transit stock
 * into one table, then groups it by area or by depot. It adds a nums and a disc column per week
 * and appends a total row.
 */
using System;
using System.Text;
using System.Linq;
using System.Data;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ExtReport.DataAccess
{
    public class DASeasonSaleStock
    {
        /// <summary>
        /// Returns one row per week with id, begdate and enddate; no depot or style restriction
        /// applies here.
        /// </summary>
        public DbArray GetWeek(DbReport db, CloudParamEntity param, String tablename)
        {
            // SET DATEFIRST 1 makes DATEPART(w) run from 1 for Monday to 7 for Sunday. So date -
            // DATEPART(w, date) + 1 is that week's Monday, and date + (7 - DATEPART(w, date)) is
            // its Sunday. DATEDIFF(WEEK) counts Sunday boundaries whatever DATEFIRST says, so
            // between those two days it gives the number of weeks touched. A span from a Wednesday
            // to the Friday of the next week gives 2.
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            DbObject jsonobj = JsonHelper.JsonToDbObject(param.Data);

            // The loop writes one row per week. The first runs from begdate to the end of its
            // Sunday, and the last from the Monday of enddate's week to enddate. Each middle week
            // t runs from the Monday t weeks after begdate's Monday to the next Monday less 3 ms.
            // When @weeks is 1 only the first branch runs, so that row ends on the Sunday, not at
            // enddate. The table is dropped first if tempdb has it, so this can rerun in one
            // session.
            builder.Append(String.Format(@"
SET DATEFIRST 1
;
DECLARE
    @begdate DATETIME = @begdater
  , @enddate DATETIME = @enddater
  , @weeks INT = 0
  , @t INT = 0
;
SELECT
    @weeks = DATEDIFF(WEEK, @begdate - DATEPART(w, @begdate) + 1, @enddate + (7 - DATEPART(w, @enddate)))
;
IF OBJECT_ID('tempdb..{0}') <> 0
    DROP TABLE {1}
    ;
CREATE TABLE {2}
(
    id BIGINT IDENTITY
  , begdate DATETIME
  , enddate DATETIME
)
;
WHILE (@t < @weeks)
    BEGIN
        IF (@t = 0)
            BEGIN
                INSERT INTO {3}
                (
                    begdate
                  , enddate
                )
                VALUES
                (@begdate, @begdate - DATEPART(w, @begdate) + 7 + '23:59:59.997')
                ;
            END
            ;
        ELSE IF (@t = @weeks - 1)
                 BEGIN
                     INSERT INTO {4}
                     (
                         begdate
                       , enddate
                     )
                     VALUES
                     (@enddate - DATEPART(w, @enddate) + 1 - '23:59:59.997', @enddate)
                     ;
                 END
                 ;
        ELSE
                 BEGIN
                     INSERT INTO {5}
                     (
                         begdate
                       , enddate
                     )
                     VALUES
                     ((@begdate - DATEPART(w, @begdate) + 8) + (7 * (@t - 1)), (@begdate - DATEPART(w, @begdate) + 15) + (7 * (@t - 1)) - '00:00:00:003')
                     ;
                 END
                 ;
        SET @t = @t + 1
        ;
    END
    ;
SELECT
    *
FROM {6}
ORDER BY id
;
", tablename, tablename, tablename, tablename, tablename,tablename, tablename));

            // enddate carries 23:59:59.997, and the last-week row relies on it: that day's Monday
            // at 23:59:59.997 less '23:59:59.997' is Monday 00:00.
            return builder.Query(new
            {
                @begdater = jsonobj.GetString("begdate")
                ,
                @enddater = jsonobj.GetString("enddate") + " 23:59:59.997"
            });
        }

        /// <summary>
        /// Each row of week must hold begdate and enddate, as GetWeek returns. tablename receives
        /// the pooled detail rows, and tablename2 receives the finished report that is returned.
        /// </summary>
        public DataTable GetRepot(DbReport db, CloudParamEntity param, String tablename,String tablename2,DbArray week,DbObject data)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // All three pooled sources join #dpt and #sty, so these calls precede Append.
            builder.AddPowerDepot(param); builder.AddPowerStyle(param);

            DbObject jsonobj = JsonHelper.JsonToDbObject(param.Data);
            // A summary of 1 adds depot_code and depot_name, and groups and numbers rows by
            // depot_code. Any other value gives one row per area, numbered by depot_area.
            Int16 summary = data.GetInt16("summary");

            StringBuilder sbsub = new StringBuilder();
            StringBuilder sbsub2 = new StringBuilder();
            StringBuilder sbsub3 = new StringBuilder();

            // Each week adds two columns named by its start date in yyyy-MM-dd form. nums sums
            // quantities whose sure_date falls in the week. disc is that week's s_price total over
            // its x_price total times 100, 0 when the x_price total is zero. The week bounds go
            // into the SQL as literals, not parameters. The same text is reused in the total row,
            // so the detail and total columns line up.
            foreach (DbObject o in week)
            {
                sbsub.AppendLine(String.Format(@"
  , SUM(   CASE
               WHEN main.sure_date BETWEEN '{0}' AND '{1}' THEN
                   main.nums
           END
       ) [nums{2}]
", o.GetString("begdate"), o.GetString("enddate"), o.GetDateTime("begdate").ToString("yyyy-MM-dd")));

                sbsub2.AppendLine(String.Format(@"
  , CAST(CASE
             WHEN SUM(   CASE
                             WHEN main.sure_date BETWEEN '{0}' AND '{1}' THEN
                                 main.nums * main.x_price
                         END
                     ) = 0 THEN
                 0
             ELSE
                 SUM(   CASE
                            WHEN main.sure_date BETWEEN '{2}' AND '{3}' THEN
                                main.nums * main.s_price
                        END
                    ) / SUM(   CASE
                                   WHEN main.sure_date BETWEEN '{4}' AND '{5}' THEN
                                       main.nums * main.x_price
                               END
                           )
         END * 100 AS NUMERIC(18, 2)) [disc{6}]
", o.GetString("begdate"), o.GetString("enddate")
, o.GetString("begdate"), o.GetString("enddate")
, o.GetString("begdate"), o.GetString("enddate"), o.GetDateTime("begdate").ToString("yyyy-MM-dd")));
            }

            // UNION ALL takes column names from its first branch, so the second value aliased nums
            // in the stock branches fills kc_nums. Branch 1 is retail lines with sure > 0 in the
            // range. Branch 2 is stock records up to enddate with byjxc = 1. Branch 3 is transport
            // rows up to enddate with get_sure = 0 or a getsure_date after enddate. Stock rows
            // carry zero nums and prices, so they change no sales sum. SELECT INTO needs tablename
            // to be absent, since its drop is commented out.
            builder.Append(String.Format(@"
DECLARE
    @begdate DATETIME = @begdater
  , @enddate DATETIME = @enddater
;

--IF OBJECT_ID('{0}') <> 0
--    DROP TABLE #main
--    ;

SELECT
    *
INTO
    {1}
FROM
(
    SELECT
        1 dtype
      , depot.id depot_id
      , depot.depotid depot_code
      , depot.s_name depot_name
      , depot.st_area depot_area
      , mainsub.nums
      , 0 kc_nums
      , mainsub.x_price
      , mainsub.s_price
      , main.sure_date
    FROM u_retail main (NOLOCK)
    INNER JOIN u_retailsub mainsub (NOLOCK) ON mainsub.code = main.id
    INNER JOIN #dpt dpt ON dpt.id = main.depot_id
    INNER JOIN b_depot depot ON depot.id = main.depot_id
    INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
    INNER JOIN #sty sty ON sty.id = sku.style_id
    WHERE main.sure > 0
          AND main.sure_date BETWEEN @begdate AND @enddate
    UNION ALL
    SELECT
        2 dtype
      , depot.id depot_id
      , depot.depotid depot_code
      , depot.s_name depot_name
      , depot.st_area depot_area
      , 0 nums
      , main.io_type * main.nums nums
      , 0 x_price
      , 0 s_price
      , main.sure_date
    FROM view_stock_records main
    INNER JOIN #dpt dpt ON dpt.id = main.depot_id
    INNER JOIN b_depot depot ON depot.id = main.depot_id
    INNER JOIN b_clothing sku ON sku.id = main.clothing_id
    INNER JOIN #sty sty ON sty.id = sku.style_id
    WHERE main.sure_date <= @enddate AND main.byjxc = 1
    UNION ALL
    SELECT
        3 dtype
      , depot.id depot_id
      , depot.depotid depot_code
      , depot.s_name depot_name
      , depot.st_area depot_area
      , 0 nums
      , main.io_type * main.nums kc_nums
      , 0 x_price
      , 0 s_price
      , main.sure_date
    FROM view_stock_transport main
    INNER JOIN #dpt dpt ON dpt.id = main.depot_id
    INNER JOIN b_depot depot ON depot.id = main.depot_id
    INNER JOIN b_clothing sku ON sku.id = main.clothing_id
    INNER JOIN #sty sty ON sty.id = sku.style_id
    WHERE main.sure_date <= @enddate
          AND
          (
              main.get_sure = 0
              OR main.getsure_date > @enddate
          )
) AS main
;

SELECT
    ROW_NUMBER() OVER (ORDER BY {2}) id
    {3}
  , CASE WHEN ISNULL(main.depot_area, '') = '' THEN '其它地区' ELSE main.depot_area END depot_area
  , SUM(main.kc_nums) kc_nums
  , SUM(main.nums) nums
  , SUM(main.nums * main.s_price) spsums
  , SUM(main.nums * main.x_price) xpsums
  , CAST(CASE
             WHEN SUM(main.nums * main.x_price) = 0 THEN
                 0
             ELSE
                 SUM(main.nums * main.s_price) / SUM(main.nums * main.x_price) * 100
         END AS NUMERIC(18, 2)) disc
  , CAST(CASE
             WHEN SUM(main.nums) + SUM(main.kc_nums) = 0 THEN
                 0
             ELSE
                 CAST(SUM(main.kc_nums) AS NUMERIC(18, 6)) / CAST((SUM(main.nums) + SUM(main.kc_nums)) AS NUMERIC(18, 6)) * 100
         END AS NUMERIC(18, 2)) cxrate
  {4}
  {5}
INTO
    {6}
FROM {7} main
GROUP BY 
        {8}main.depot_area
ORDER BY {9}
;
DECLARE @num INT;
SELECT @num = COUNT(1) FROM {10}
;
INSERT INTO {11}
SELECT
    @num
  , '合计'
    {12}
  , SUM(main.kc_nums) kc_nums
  , SUM(main.nums) nums
  , SUM(main.nums * main.s_price) spsums
  , SUM(main.nums * main.x_price) xpsums
  , CAST(CASE
             WHEN SUM(main.nums * main.x_price) = 0 THEN
                 0
             ELSE
                 SUM(main.nums * main.s_price) / SUM(main.nums * main.x_price) * 100
         END AS NUMERIC(18, 2)) disc
  , CAST(CASE
             WHEN SUM(main.nums) + SUM(main.kc_nums) = 0 THEN
                 0
             ELSE
                 CAST(SUM(main.kc_nums) AS NUMERIC(18, 6)) / CAST((SUM(main.nums) + SUM(main.kc_nums)) AS NUMERIC(18, 6)) * 100
         END AS NUMERIC(18, 2)) cxrate
  {13}
  {14}
FROM {15} main
;
SELECT * FROM {16}
ORDER BY id
"
, tablename, tablename

, summary == 1 ? "main.depot_code" : "main.depot_area"
, summary == 1 ? @"
  , main.depot_code
  , main.depot_name
" : ""
, sbsub.ToString()
, sbsub2.ToString()

, tablename2
, tablename
, summary == 1 ? @"
         main.depot_code
       , main.depot_name
       , 
" : ""
, summary == 1 ? "main.depot_code" : "main.depot_area"
, tablename2, tablename2
, summary == 1 ? @"
  , ''
  , ''
" : ""
, sbsub.ToString()
, sbsub2.ToString()
, tablename
, tablename2
));

            // cxrate is stock over stock plus sales, times 100: kc_nums 30 and nums 70 give 30.00.
            // The total row takes the grouped row count as its id and is inserted by position.
            // With summary 1, 合计 therefore lands in depot_code and blanks fill depot_name and
            // depot_area; otherwise 合计 goes into depot_area. Areas with a null or empty name show
            // as 其它地区.
            return builder.QueryTable(new
            {
                @begdater = jsonobj.GetString("begdate")
                ,
                @enddater = jsonobj.GetString("enddate") + " 23:59:59.997"
            });
        }
    }
}
