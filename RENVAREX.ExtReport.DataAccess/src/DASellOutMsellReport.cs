/*
 * Builds three sell-through reports from four kinds of confirmed documents: u_sell lines counted
 * positive, u_outindent lines and the outgoing side of u_msell counted negative, and the incoming
 * side of u_msell counted positive at get_s_price. Each method fills a work table named by
 * tablename with one row per document line, filtered by the date range in param.Data and by the
 * #getdpt and #sty tables, then groups that table into the returned DataTable. GetRepot pivots the
 * totals into per-st_month columns and hands the month list back through its out parameter.
 * GetRepot2 keeps both parties with calendar and style periods, and GetRepot3 groups by selltype
 * and st_xl and adds a discount ratio. In each method the summary value in data decides whether
 * depot columns join the merchant grouping.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;

using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ExtReport.DataAccess
{
    /// <summary>
    /// Has no fields, so each call builds its own SqlBuilderEntity, and all state between steps
    /// lives in the database table named by tablename.
    /// </summary>
    public class DASellOutMsellReport
    {
        #region 汇总
        /// <summary>
        /// Returns one row per merchant, or per merchant and depot, with nums, xpsums = SUM(x_price
        /// * nums) and spsums = SUM(s_price * nums), followed by three such columns per distinct
        /// st_month. month receives those st_month values, with empty ones labelled 其它, in the same
        /// order the columns are generated, so a caller can label them. Example: months 03 and 其它
        /// yield nums03, xpsums03, spsums03, nums其它, xpsums其它, spsums其它.
        /// </summary>
        public DataTable GetRepot(DbReport db, CloudParamEntity param, String tablename, DbObject data, out DbArray month)
        {
            
            SqlBuilderEntity query = new SqlBuilderEntity(db);
            // The report SQL joins #getdpt and #sty, so those tables must exist when it runs;
            // these calls reach the builder before the report text is appended.
            query.AddPowerGetdpt(param);
            query.AddPowerStyle(param);

            // param.Data is JSON from which begdate and enddate are read as strings and passed to
            // SQL as DATETIME parameters.
            DbObject where = JsonHelper.JsonToDbObject(param.Data);

            StringBuilder totalcolumn = new StringBuilder();

            month = new DbArray();

            // The table is created here at session level, so the name in tablename must not already
            // exist in this session when this runs. The same name fills {0} to {2} because each
            // placeholder appears only once in the text.
            db.QueryTable(@"
CREATE TABLE {0}
(
    merchant_code VARCHAR(200)
  , merchant_name VARCHAR(200)
  , depotid VARCHAR(200)
  , s_name VARCHAR(200)
  , nums INT
  , x_price NUMERIC(18, 6)
  , s_price NUMERIC(18, 6)
  , st_month VARCHAR(200)
)
;
".F(tablename));

            // Each UNION ALL branch maps one document kind to the same eight columns in the work
            // table's column order, because INSERT ... SELECT * fills columns by position. The
            // merchant and depot kept are the side matched against #getdpt: merchant_id/depot_id
            // for u_sell and incoming u_msell, setmerchant_id/setdepot_id for u_outindent and
            // outgoing u_msell. ISNULL keeps st_month from ever being NULL in the table, which the
            // month query below relies on.
            query.Append(@"
--IF OBJECT_ID('tempdb..{0}') <> 0
--    DROP TABLE {1}
--    ;
DECLARE
    @begdate DATETIME = @begdater
  , @enddate DATETIME = @enddater
;
INSERT INTO
    {2}
SELECT
    *
FROM
(
--别人发来
SELECT
    merchant.merchantid merchant_code
  , merchant.s_name merchant_name
  , depot.depotid
  , depot.s_name
  , mainsub.nums
  , mainsub.x_price
  , mainsub.s_price
  , ISNULL(style.st_month, '') st_month
FROM
    u_sell main
INNER JOIN u_sellsub mainsub ON mainsub.code = main.id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #getdpt dpt ON dpt.id = main.depot_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN b_style style ON style.id = sku.style_id
WHERE
    main.sure > 0
    AND main.{3} BETWEEN @begdate AND @enddate
--自己退货
    UNION ALL
SELECT
    merchant.merchantid merchant_code
  , merchant.s_name merchant_name
  , depot.depotid
  , depot.s_name
  , 0 - mainsub.nums nums
  , mainsub.x_price
  , mainsub.s_price
  , ISNULL(style.st_month, '') st_month
FROM
    u_outindent main
INNER JOIN u_outindentsub mainsub ON mainsub.code = main.id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #getdpt dpt ON dpt.id = main.setdepot_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_merchant merchant ON merchant.id = main.setmerchant_id
INNER JOIN b_depot depot ON depot.id = main.setdepot_id
INNER JOIN b_style style ON style.id = sku.style_id
WHERE
    main.sure > 0
    AND main.{3} BETWEEN @begdate AND @enddate
--调给别人
    UNION ALL
SELECT
    merchant.merchantid merchant_code
  , merchant.s_name merchant_name
  , depot.depotid
  , depot.s_name
  , 0 - mainsub.nums nums
  , mainsub.x_price
  , mainsub.s_price
  , ISNULL(style.st_month, '') st_month
FROM
    u_msell main
INNER JOIN u_msellsub mainsub ON mainsub.code = main.id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #getdpt dpt ON dpt.id = main.setdepot_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_merchant merchant ON merchant.id = main.setmerchant_id
INNER JOIN b_depot depot ON depot.id = main.setdepot_id
INNER JOIN b_style style ON style.id = sku.style_id
WHERE
    main.sure > 0
    AND main.{3} BETWEEN @begdate AND @enddate
--调给自己
    UNION ALL
SELECT
    merchant.merchantid merchant_code
  , merchant.s_name merchant_name
  , depot.depotid
  , depot.s_name
  , mainsub.nums nums
  , mainsub.x_price
  , mainsub.get_s_price
  , ISNULL(style.st_month, '') st_month
FROM
    u_msell main
INNER JOIN u_msellsub mainsub ON mainsub.code = main.id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #getdpt dpt ON dpt.id = main.depot_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN b_style style ON style.id = sku.style_id
WHERE
    main.sure > 0
    AND main.{3} BETWEEN @begdate AND @enddate
) main
;
".F(tablename, tablename, tablename, "sure_date"));

            // enddate gets 23:59:59.997 appended so the whole last day falls inside BETWEEN.
            // DATETIME rounds to 1/300 second, so .997 is the last value before midnight, and .999
            // would round up to the next day.
            query.Execute(new { begdater = where.GetString("begdate"), enddater = where.GetString("enddate") + " 23:59:59.997" });

            // Lists the distinct st_month values in the work table. Because the insert stored NULL
            // months as '', empty months come back labelled 其它.
            month = db.Query(@"
SELECT
    CASE
        WHEN ISNULL(st_month, '') = '' THEN
            '其它'
        ELSE
            st_month
    END st_month
FROM {0}
GROUP BY st_month
;
".F(tablename));

            foreach (DbObject temp in month)
            {
                // Turns the label back into the stored value (其它 becomes '') and doubles single
                // quotes so it can sit inside a SQL string literal; for example O'X becomes O''X.
                String monthvalue = ((temp.GetString("st_month") == "其它" ? "" : temp.GetString("st_month")) ?? "").Replace("'", "''");
                // The column suffix keeps the label, including 其它, and doubles ] so it stays
                // inside the bracketed identifier; for example a]b gives [numsa]]b].
                String monthcolumn = (temp.GetString("st_month") ?? "").Replace("]", "]]");

                // SUM over a CASE without ELSE gives NULL, not 0, for a group that has no rows in
                // that month.
                totalcolumn.AppendLine(@"
  , SUM(CASE
        WHEN ISNULL(st_month, '') = '{0}' THEN
            nums 
    END) [nums{1}]
  , SUM(CASE
        WHEN ISNULL(st_month, '') = '{2}' THEN
            x_price * nums
    END) [xpsums{3}]
  , SUM(CASE
        WHEN ISNULL(st_month, '') = '{4}' THEN
            s_price * nums 
    END) [spsums{5}]
".F(monthvalue, monthcolumn
  , monthvalue, monthcolumn
  , monthvalue, monthcolumn));
            }

            // Both summary conditions must agree, because depot columns may appear in the SELECT
            // only when they are also in the GROUP BY. At or above SummaryColor, rows are per
            // merchant only. ROW_NUMBER numbers rows in merchant_code order, matching the ORDER
            // BY.
            return db.QueryTable(@"
SELECT
    ROW_NUMBER() OVER (ORDER BY merchant_code) id
  , merchant_code
  , merchant_name
{0}
  , SUM(nums) nums
  , SUM(x_price * nums) xpsums
  , SUM(s_price * nums) spsums
  {1}
FROM {2}
GROUP BY merchant_code
       , merchant_name
{3}
ORDER BY merchant_code
;
".F(data.GetInt16("summary") < (int)enumReportSummaryType.SummaryColor ? @"
  , depotid depot_code
  , s_name depot_name
" : "", totalcolumn.ToString(), tablename
  , data.GetInt16("summary") < (int)enumReportSummaryType.SummaryColor ? @"
       , depotid
       , s_name
" : ""));
        }
        #endregion

        #region 明细
        /// <summary>
        /// 销售明细
        /// </summary>
        public DataTable GetRepot2(DbReport db, CloudParamEntity param, DbObject data, String tablename)
        {
            // Uses the same date and permission setup as GetRepot. Here the work table is dropped
            // and recreated inside the one batch, so the method can run again in a session where
            // that temp table already exists.
            SqlBuilderEntity query = new SqlBuilderEntity(db);
            query.AddPowerGetdpt(param);
            query.AddPowerStyle(param);

            DbObject where = JsonHelper.JsonToDbObject(param.Data);

            // Columns prefixed s hold the merchant and depot matched against #getdpt, and the f
            // columns hold the other party of the document. The inserts fill by position, so
            // merchant2 and depot2 land in the f columns despite their aliases. years and months
            // come from sure_date, style_years and style_months from the style, and all are stored
            // as text; nums keeps the sign rules used in GetRepot.
            query.Append(@"
DECLARE
    @begdate DATETIME = @begdater
  , @enddate DATETIME = @enddater
;
IF OBJECT_ID('tempdb..{0}') <> 0
    DROP TABLE {1}
    ;
CREATE TABLE {2}
(
    fmerchant_code VARCHAR(200)
  , fmerchant_name VARCHAR(200)
  , smerchant_code VARCHAR(200)
  , smerchant_name VARCHAR(200)
  , fdepot_code VARCHAR(200)
  , fdepot_name VARCHAR(200)
  , sdepot_code VARCHAR(200)
  , sdepot_name VARCHAR(200)
  , selltype VARCHAR(200)
  , years VARCHAR(200)
  , months VARCHAR(200)
  , style_years VARCHAR(200)
  , style_months VARCHAR(200)
  , nums INT
  , s_price NUMERIC(18, 6)
)
;

--别人发来
INSERT INTO {3}
SELECT
    merchant2.merchantid merchant_code2
  , merchant2.s_name merchant_name2
  , merchant.merchantid merchant_code
  , merchant.s_name merchant_name
  , depot2.depotid
  , depot2.s_name
  , depot.depotid
  , depot.s_name
  , main.selltype
  , DATEPART(YEAR, main.sure_date) years
  , DATEPART(MONTH, main.sure_date) months
  , style.st_year
  , style.st_month
  , mainsub.nums
  , mainsub.s_price
FROM
    u_sell main
INNER JOIN u_sellsub mainsub ON mainsub.code = main.id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #getdpt dpt ON dpt.id = main.depot_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN b_merchant merchant2 ON merchant2.id = main.setmerchant_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN b_depot depot2 ON depot2.id = main.setdepot_id
INNER JOIN b_style style ON style.id = sku.style_id
WHERE
    main.sure > 0
    AND main.sure_date BETWEEN @begdate AND @enddate
;

--自己退货
INSERT INTO {4}
SELECT
    merchant2.merchantid merchant_code2
  , merchant2.s_name merchant_name2
  , merchant.merchantid merchant_code
  , merchant.s_name merchant_name
  , depot2.depotid
  , depot2.s_name
  , depot.depotid
  , depot.s_name
  , main.selltype
  , DATEPART(YEAR, main.sure_date) years
  , DATEPART(MONTH, main.sure_date) months
  , style.st_year
  , style.st_month
  , 0 - mainsub.nums
  , mainsub.s_price
FROM
    u_outindent main
INNER JOIN u_outindentsub mainsub ON mainsub.code = main.id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #getdpt dpt ON dpt.id = main.setdepot_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_merchant merchant ON merchant.id = main.setmerchant_id
INNER JOIN b_merchant merchant2 ON merchant2.id = main.merchant_id
INNER JOIN b_depot depot ON depot.id = main.setdepot_id
INNER JOIN b_depot depot2 ON depot2.id = main.depot_id
INNER JOIN b_style style ON style.id = sku.style_id
WHERE
    main.sure > 0
    AND main.sure_date BETWEEN @begdate AND @enddate
;

--调给别人
INSERT INTO {5}
SELECT
    merchant2.merchantid merchant_code2
  , merchant2.s_name merchant_name2
  , merchant.merchantid merchant_code
  , merchant.s_name merchant_name
  , depot2.depotid
  , depot2.s_name
  , depot.depotid
  , depot.s_name
  , main.selltype
  , DATEPART(YEAR, main.sure_date) years
  , DATEPART(MONTH, main.sure_date) months
  , style.st_year
  , style.st_month
  , 0 - mainsub.nums
  , mainsub.s_price
FROM
    u_msell main
INNER JOIN u_msellsub mainsub ON mainsub.code = main.id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #getdpt dpt ON dpt.id = main.setdepot_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_merchant merchant ON merchant.id = main.setmerchant_id
INNER JOIN b_merchant merchant2 ON merchant2.id = main.merchant_id
INNER JOIN b_depot depot ON depot.id = main.setdepot_id
INNER JOIN b_depot depot2 ON depot2.id = main.depot_id
INNER JOIN b_style style ON style.id = sku.style_id
WHERE
    main.sure > 0
    AND main.sure_date BETWEEN @begdate AND @enddate
ORDER BY depot.depotid
;

--调给自己
INSERT INTO {6}
SELECT
    merchant2.merchantid merchant_code2
  , merchant2.s_name merchant_name2
  , merchant.merchantid merchant_code
  , merchant.s_name merchant_name
  , depot2.depotid
  , depot2.s_name
  , depot.depotid
  , depot.s_name
  , main.selltype
  , DATEPART(YEAR, main.sure_date) years
  , DATEPART(MONTH, main.sure_date) months
  , style.st_year
  , style.st_month
  , mainsub.nums
  , mainsub.get_s_price
FROM
    u_msell main
INNER JOIN u_msellsub mainsub ON mainsub.code = main.id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #getdpt dpt ON dpt.id = main.depot_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN b_merchant merchant2 ON merchant2.id = main.setmerchant_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN b_depot depot2 ON depot2.id = main.setdepot_id
INNER JOIN b_style style ON style.id = sku.style_id
WHERE
    main.sure > 0
    AND main.sure_date BETWEEN @begdate AND @enddate
ORDER BY depot.depotid
;

SELECT
    ROW_NUMBER() OVER (ORDER BY smerchant_code) id
  , smerchant_code
  , smerchant_name
{7}
  , ISNULL(selltype, '') selltype
  , ISNULL(years, '') years
  , ISNULL(months, '') months
  , ISNULL(style_years, '') style_years
  , ISNULL(style_months, '') style_months
  , SUM(nums) nums
  , SUM(s_price * nums) spsums
FROM {8}
GROUP BY ISNULL(selltype, '')
       , ISNULL(years, '')
       , ISNULL(months, '')
       , ISNULL(style_years, '')
       , ISNULL(style_months, '')
       , smerchant_code
       , smerchant_name
{9}
ORDER BY smerchant_code
;
".F(tablename, tablename, tablename, tablename, tablename, tablename, tablename
  , data.GetInt16("summary") < (int)enumReportSummaryType.SummaryColor ? @"
  , sdepot_code
  , sdepot_name
" : "", tablename   
  , data.GetInt16("summary") < (int)enumReportSummaryType.SummaryColor ? @"
       , sdepot_code
       , sdepot_name
" : ""));

            // The batch runs here with the same date parameters as GetRepot, the end date extended
            // to the last DATETIME tick of that day.
            return query.QueryTable(new
            {
                begdater = where.GetString("begdate"),
                enddater = where.GetString("enddate") + " 23:59:59.997"
            });
        }
        #endregion

        #region 汇总2
        /// <summary>
        /// Groups the same four document kinds by merchant, optional depot, selltype and st_xl, and
        /// returns nums, xpsums, spsums and disc = spsums / xpsums. Example: 2 sold at x_price 100
        /// and s_price 80 give xpsums 200, spsums 160 and disc 0.8. Returns and outgoing transfers
        /// are negative, so a group can net to xpsums 0 (2 sold and 2 returned at the same price);
        /// the CASE then yields 0 instead of dividing by zero.
        /// </summary>
        public DataTable GetRepot3(DbReport db, CloudParamEntity param, DbObject data, String tablename)
        {
            SqlBuilderEntity query = new SqlBuilderEntity(db);
            query.AddPowerGetdpt(param);
            query.AddPowerSetdpt(param);
            query.AddPowerStyle(param);

            DbObject where = JsonHelper.JsonToDbObject(param.Data);

            // Placeholders {4}, {6}, {8} and {10} all take sure_date, the date column filtered in
            // each insert; the others take tablename or the depot fragments. The inserts fill by
            // position, so the depot_code and depot_name aliases land in sdepot_code and
            // sdepot_name.
            query.Append(@"
DECLARE
    @begdate DATETIME = @begdater
  , @enddate DATETIME = @enddater
;
IF OBJECT_ID('tempdb..{0}') <> 0
    DROP TABLE {1}
    ;
CREATE TABLE {2}
(
    merchant_code VARCHAR(200)
  , merchant_name VARCHAR(200)
  , sdepot_code VARCHAR(200)
  , sdepot_name VARCHAR(200)
  , selltype VARCHAR(200)
  , st_xl VARCHAR(200)
  , nums INT
  , x_price NUMERIC(18, 6)
  , s_price NUMERIC(18, 6)
)
;
--别人发来
INSERT INTO {3}
SELECT
    merchant.merchantid merchant_code
  , merchant.s_name merchant_name
  , depot.depotid depot_code
  , depot.s_name depot_name
  , main.selltype
  , style.st_xl
  , mainsub.nums
  , mainsub.x_price
  , mainsub.s_price
FROM
    u_sell main
INNER JOIN u_sellsub mainsub ON mainsub.code = main.id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #getdpt dpt ON dpt.id = main.depot_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN b_style style ON style.id = sku.style_id
WHERE
    main.sure > 0
    AND main.{4} BETWEEN @begdate AND @enddate
ORDER BY depot.depotid
;
--自己退货
INSERT INTO {5}
SELECT
    merchant.merchantid merchant_code
  , merchant.s_name merchant_name
  , depot.depotid depot_code
  , depot.s_name depot_name
  , main.selltype
  , style.st_xl
  , 0 - mainsub.nums
  , mainsub.x_price
  , mainsub.s_price
FROM
    u_outindent main
INNER JOIN u_outindentsub mainsub ON mainsub.code = main.id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #getdpt dpt ON dpt.id = main.setdepot_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_merchant merchant ON merchant.id = main.setmerchant_id
INNER JOIN b_depot depot ON depot.id = main.setdepot_id
INNER JOIN b_style style ON style.id = sku.style_id
WHERE
    main.sure > 0
    AND main.{6} BETWEEN @begdate AND @enddate
;
--调给别人
INSERT INTO {7}
SELECT
    merchant.merchantid merchant_code
  , merchant.s_name merchant_name
  , depot.depotid depot_code
  , depot.s_name depot_name
  , main.selltype
  , style.st_xl
  , 0 - mainsub.nums
  , mainsub.x_price
  , mainsub.s_price
FROM
    u_msell main
INNER JOIN u_msellsub mainsub ON mainsub.code = main.id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #getdpt dpt ON dpt.id = main.setdepot_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_merchant merchant ON merchant.id = main.setmerchant_id
INNER JOIN b_depot depot ON depot.id = main.setdepot_id
INNER JOIN b_style style ON style.id = sku.style_id
WHERE
    main.sure > 0
    AND main.{8} BETWEEN @begdate AND @enddate
;

INSERT INTO {9}
SELECT
    merchant.merchantid merchant_code
  , merchant.s_name merchant_name
  , depot.depotid depot_code
  , depot.s_name depot_name
  , main.selltype
  , style.st_xl
  , mainsub.nums
  , mainsub.x_price
  , mainsub.get_s_price
FROM
    u_msell main
INNER JOIN u_msellsub mainsub ON mainsub.code = main.id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #getdpt dpt ON dpt.id = main.depot_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN b_style style ON style.id = sku.style_id
WHERE
    main.sure > 0
    AND main.{10} BETWEEN @begdate AND @enddate
;

SELECT
    ROW_NUMBER() OVER (ORDER BY merchant_code) id
  , merchant_code
  , merchant_name
{11}
  , selltype
  , st_xl
  , SUM(nums) nums
  , SUM(x_price * nums) xpsums
  , SUM(s_price * nums) spsums
  , CASE
        WHEN SUM(x_price * nums) = 0 THEN
            0
        ELSE
            SUM(s_price * nums) / SUM(x_price * nums)
    END disc
FROM {12}
GROUP BY merchant_code
       , merchant_name
{13}
       , selltype
       , st_xl
ORDER BY merchant_code
;
".F(tablename, tablename, tablename, tablename, "sure_date", tablename, "sure_date", tablename, "sure_date", tablename, "sure_date"

 , data.GetInt16("summary") < (int)enumReportSummaryType.SummaryColor ? @"
  , sdepot_code
  , sdepot_name
" : "", tablename   
  , data.GetInt16("summary") < (int)enumReportSummaryType.SummaryColor ? @"
       , sdepot_code
       , sdepot_name
" : ""));

            // Runs the whole batch (drop, create, four inserts and the grouping SELECT) with the
            // same date parameters as the other methods.
            return query.QueryTable(new
            {
                begdater = where.GetString("begdate"),
                enddater = where.GetString("enddate") + " 23:59:59.997"
            });
        }
        #endregion
    }
}
