/*
 * Builds a per-season report, one row for each b_style.st_dh_date value, by sending a single SQL
 * batch through SqlBuilderEntity and returning the rows of its closing SELECT as a DataTable. The
 * batch first aggregates order lines and stock records into grouped temp tables. It then folds
 * them together pairwise: #data with #kc into #cy, #cy with #yp into #yps, and #yps with #zy in
 * the final select. The only values bound into the SQL are @begdater and @enddater, from the
 * begdate and enddate fields of param.Data, and every grouping stage filters sure_date by that
 * range.
 */
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using System.Data;
using System.Data.SqlClient;

namespace RENVAREX.ExtReport.DataAccess
{
    /// <summary>
    /// 【001.002.013.002】季报
    /// </summary>
    public class DASeasonSaleGoodsPriceReport
    {
        /// <summary>
        /// In #data, u_indent lines with d_type 0 are summed per season three ways: by the type of
        /// the depot on depot_id, by selltype, and in total as the lj columns, each as quantity,
        /// quantity times j_cost and quantity times x_price. A NULL selltype fails every = and
        /// &lt;&gt; test, so such lines fall in no selltype bucket yet still count in the lj
        /// totals. #cy subtracts the #kc stock sums from those totals: a season with ljnums 500 and
        /// kc_nums 320 gets cy_nums 180, and 40 ordered styles against 35 stocked gives
        /// cy_style_count 5.
        /// </summary>
        public System.Data.DataTable GetRepot(DbReport db, CloudParamEntity param, string tablename, DbObject data)
        {
            // #yp and #zy join b_depot on setdepot_id instead of depot_id, so their depot-type
            // tests look at the depot named there. #yp keeps rows whose setdepot type is above 79
            // and splits them by the order's own d_type 0, 1 and 2; a row with any other d_type
            // passes the filter but feeds no column. #zy has no order d_type filter, giving zch
            // totals over every line in range and zych sums for setdepot types 2 to 90. The
            // closing SELECT numbers seasons 1, 2, 3 in st_dh_date order through ROW_NUMBER, but
            // has no ORDER BY of its own.
            var strSql = new SqlBuilderEntity(db);
            // Both calls come before the Append, so whatever they add to the builder precedes the
            // report batch, which itself references no #dpt or #sty table.
            strSql.AddPowerDepot(param);
            strSql.AddPowerStyle(param);

            // param.Data is parsed as JSON to get the two date strings bound at the end. enddate
            // has a time appended by string concatenation, so it needs to hold a date without a
            // time part, such as yyyy-MM-dd; a value that already carried a time would not form a
            // valid date-time string.
            DbObject dataJson = JsonHelper.JsonToDbObject(param.Data);
            var summary = data.GetInt16("summary");

            var columns = new StringBuilder();
            var columns1 = new StringBuilder();
            var columns2 = new StringBuilder();

            // Each temp table is dropped first so a rerun on the same connection does not fail on
            // SELECT INTO. The stages are chained by INNER JOIN on st_dh_date, so a season missing
            // from any of #data, #kc, #yp or #zy drops out of the result. d_type > 79 and d_type <
            // 80 split whole-number depot types into two disjoint groups, and a NULL d_type counts
            // in neither. Every CASE has no ELSE, so a bucket with no matching rows sums to NULL,
            // not 0.
            strSql.Append(@"IF OBJECT_ID('tempdb..#data') <> 0
    DROP TABLE #data
    ;

SELECT
    style.st_dh_date
  , COUNT(DISTINCT style.id) style_count
  , SUM(   CASE WHEN depot.d_type > 79 THEN mainsub.nums
           END
       ) jmdhnums
  , SUM(   CASE WHEN depot.d_type > 79 THEN mainsub.nums * mainsub.j_cost
           END
       ) jmdhjcost
  , SUM(   CASE WHEN depot.d_type > 79 THEN mainsub.nums * mainsub.x_price
           END
       ) jmdhsums
  , SUM(   CASE WHEN depot.d_type < 80 THEN mainsub.nums
           END
       ) zylynums
  , SUM(   CASE WHEN depot.d_type < 80 THEN mainsub.nums * mainsub.j_cost
           END
       ) zylyjcost
  , SUM(   CASE WHEN depot.d_type < 80 THEN mainsub.nums * mainsub.x_price
           END
       ) zylysums
  , SUM(   CASE WHEN main.selltype = '首单' THEN mainsub.nums
           END
       ) sdnums
  , SUM(   CASE WHEN main.selltype = '首单' THEN mainsub.nums * mainsub.j_cost
           END
       ) sdjcost
  , SUM(   CASE WHEN main.selltype = '首单' THEN mainsub.nums * mainsub.x_price
           END
       ) sdsums
  , SUM(   CASE WHEN main.selltype = '备料' THEN mainsub.nums
           END
       ) blnums
  , SUM(   CASE WHEN main.selltype = '备料' THEN mainsub.nums * mainsub.j_cost
           END
       ) bljcost
  , SUM(   CASE WHEN main.selltype = '备料' THEN mainsub.nums * mainsub.x_price
           END
       ) blsums
  , SUM(   CASE WHEN main.selltype <> '首单'
                     AND main.selltype <> '备料' THEN mainsub.nums
           END
       ) jdnums
  , SUM(   CASE WHEN main.selltype <> '首单'
                     AND main.selltype <> '备料' THEN mainsub.nums * mainsub.j_cost
           END
       ) jdjcost
  , SUM(   CASE WHEN main.selltype <> '首单'
                     AND main.selltype <> '备料' THEN mainsub.nums * mainsub.x_price
           END
       ) jdsums
  , SUM(mainsub.nums) ljnums
  , SUM(mainsub.nums * mainsub.j_cost) ljcost
  , SUM(mainsub.nums * mainsub.x_price) ljsums
INTO
    #data
FROM
    u_indent main
INNER JOIN u_indentsub mainsub ON mainsub.code = main.id
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN b_style style ON style.id = sku.style_id
WHERE
    main.d_type = 0
    AND main.sure_date BETWEEN @begdater AND @enddater
GROUP BY
    style.st_dh_date
;
IF OBJECT_ID('tempdb..#kc') <> 0
    DROP TABLE #kc
    ;

SELECT
    style.st_dh_date
  , COUNT(DISTINCT style.id) style_count
  , SUM(main.nums) kc_nums
  , SUM(main.nums * main.j_cost) kc_jums
  , SUM(main.nums * main.x_price) kc_xums
INTO
    #kc
FROM
    view_stock_records main
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = main.clothing_id
INNER JOIN b_style style ON style.id = sku.style_id
WHERE
    formtype IN ( 1, 5, 7, 9, 13 )
    AND main.sure_date BETWEEN @begdater AND @enddater
GROUP BY
    style.st_dh_date
;
IF OBJECT_ID('tempdb..#cy') <> 0
    DROP TABLE #cy
    ;

SELECT
    main.st_dh_date
  , main.jmdhnums
  , main.jmdhjcost
  , main.jmdhsums
  , main.zylynums
  , main.zylyjcost
  , main.zylysums
  , main.sdnums
  , main.sdjcost
  , main.sdsums
  , main.blnums
  , main.bljcost
  , main.blsums
  , main.jdnums
  , main.jdjcost
  , main.jdsums
  , main.ljnums
  , main.ljcost
  , main.ljsums
  , vice.style_count
  , vice.kc_nums
  , vice.kc_jums
  , vice.kc_xums
  , main.style_count - vice.style_count cy_style_count
  , main.ljnums - vice.kc_nums cy_nums
  , main.ljcost - vice.kc_jums cy_jums
  , main.ljsums - vice.kc_xums cy_sums
INTO
    #cy
FROM
    #data main
INNER JOIN #kc vice ON vice.st_dh_date = main.st_dh_date
;

IF OBJECT_ID('tempdb..#yp') <> 0
    DROP TABLE #yp
    ;
SELECT
    style.st_dh_date
  , COUNT(style.id) style_count
  , SUM(   CASE WHEN main.d_type = 0 THEN mainsub.nums
           END
       ) dhch_nums
  , SUM(   CASE WHEN main.d_type = 0 THEN mainsub.nums * mainsub.j_cost
           END
       ) dhch_jums
  , SUM(   CASE WHEN main.d_type = 0 THEN mainsub.nums * mainsub.x_price
           END
       ) dhch_xums
  , SUM(   CASE WHEN main.d_type = 1 THEN mainsub.nums
           END
       ) bhch_nums
  , SUM(   CASE WHEN main.d_type = 1 THEN mainsub.nums * mainsub.j_cost
           END
       ) bhch_jums
  , SUM(   CASE WHEN main.d_type = 1 THEN mainsub.nums * mainsub.x_price
           END
       ) bhch_xums
  , SUM(   CASE WHEN main.d_type = 2 THEN mainsub.nums
           END
       ) phch_nums
  , SUM(   CASE WHEN main.d_type = 2 THEN mainsub.nums * mainsub.j_cost
           END
       ) phch_jums
  , SUM(   CASE WHEN main.d_type = 2 THEN mainsub.nums * mainsub.x_price
           END
       ) phch_xums
INTO
    #yp
FROM
    u_indent main
INNER JOIN u_indentsub mainsub ON mainsub.code = main.id
INNER JOIN b_depot depot ON depot.id = main.setdepot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN b_style style ON style.id = sku.style_id
WHERE
    depot.d_type > 79
    AND main.sure_date BETWEEN @begdater AND @enddater
GROUP BY
    style.st_dh_date
;
IF OBJECT_ID('tempdb..#yps') <> 0
    DROP TABLE #yps
    ;
SELECT
    main.st_dh_date
  , main.jmdhnums
  , main.jmdhjcost
  , main.jmdhsums
  , main.zylynums
  , main.zylyjcost
  , main.zylysums
  , main.sdnums
  , main.sdjcost
  , main.sdsums
  , main.blnums
  , main.bljcost
  , main.blsums
  , main.jdnums
  , main.jdjcost
  , main.jdsums
  , main.ljnums
  , main.ljcost
  , main.ljsums
  , main.style_count
  , main.kc_nums
  , main.kc_jums
  , main.kc_xums
  , main.cy_style_count
  , main.cy_nums
  , main.cy_jums
  , main.cy_sums
  , vice.dhch_nums
  , vice.dhch_jums
  , vice.dhch_xums
  , vice.bhch_nums
  , vice.bhch_jums
  , vice.bhch_xums
  , vice.phch_nums
  , vice.phch_jums
  , vice.phch_xums
INTO
    #yps
FROM
    #cy main
INNER JOIN #yp vice ON vice.st_dh_date = main.st_dh_date
;


IF OBJECT_ID('tempdb..#zy') <> 0
    DROP TABLE #zy
    ;
SELECT
    style.st_dh_date
  , COUNT(style.id) style_count
  , SUM(   CASE WHEN depot.d_type BETWEEN 2 AND 90 THEN mainsub.nums
           END
       ) zych_nums
  , SUM(   CASE WHEN depot.d_type BETWEEN 2 AND 90 THEN mainsub.nums * mainsub.j_cost
           END
       ) zych_jums
  , SUM(   CASE WHEN depot.d_type BETWEEN 2 AND 90 THEN mainsub.nums * mainsub.x_price
           END
       ) zych_sums
  , SUM(mainsub.nums) zch_nums
  , SUM(mainsub.nums * mainsub.j_cost) zch_jums
  , SUM(mainsub.nums * mainsub.x_price) zch_sums
INTO
    #zy
FROM
    u_indent main
INNER JOIN u_indentsub mainsub ON mainsub.code = main.id
INNER JOIN b_depot depot ON depot.id = main.setdepot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN b_style style ON style.id = sku.style_id
WHERE
    main.sure_date BETWEEN @begdater AND @enddater
GROUP BY
    style.st_dh_date
;

SELECT
    ROW_NUMBER() OVER (ORDER BY main.st_dh_date) id
  , main.st_dh_date
  , main.jmdhnums
  , main.jmdhjcost
  , main.jmdhsums
  , main.zylynums
  , main.zylyjcost
  , main.zylysums
  , main.sdnums
  , main.sdjcost
  , main.sdsums
  , main.blnums
  , main.bljcost
  , main.blsums
  , main.jdnums
  , main.jdjcost
  , main.jdsums
  , main.ljnums
  , main.ljcost
  , main.ljsums
  , main.style_count
  , main.kc_nums
  , main.kc_jums
  , main.kc_xums
  , main.cy_style_count
  , main.cy_nums
  , main.cy_jums
  , main.cy_sums
  , main.dhch_nums
  , main.dhch_jums
  , main.dhch_xums
  , main.bhch_nums
  , main.bhch_jums
  , main.bhch_xums
  , main.phch_nums
  , main.phch_jums
  , main.phch_xums
  , vice.zych_nums
  , vice.zych_jums
  , vice.zych_sums
  , vice.zch_nums
  , vice.zch_jums
  , vice.zch_sums
FROM
    #yps main
INNER JOIN #zy vice ON vice.st_dh_date = main.st_dh_date
;
");

            // The end date gets 23:59:59.997 appended so the whole last day is included, since
            // .997 is the last DATETIME tick before midnight and .999 would round up to the next
            // day.
            return strSql.QueryTable(new
            {
                begdater = dataJson.GetString("begdate"),
                enddater = dataJson.GetString("enddate") + " 23:59:59.997",
            });
        }
    }
}
