/*
 * Builds one T-SQL batch that totals quantities per style, color and size from the u_plan,
 * u_indepot, u_sell, u_msell, u_retail and view_b_stock tables over a date range, and returns the
 * result as a DataTable. GetRepot appends the batch to a SqlBuilderEntity, adds one final grouped
 * SELECT chosen by the summary flag, and runs it with the two date bounds read from param.Data.
 * The five caller-supplied table names are dropped and rebuilt in turn: staging rows, pending
 * document lines, per-item totals, derived columns, then the version with names joined in. Later
 * steps read tables built by earlier ones, so the statements must keep this order.
 */
using System.Data;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
namespace RENVAREX.ExtReport.DataAccess
{
    /// <summary>
    /// Holds no fields; all working state lives in the SQL batch and the five named tables.
    /// </summary>
    public class DASeasonSaleStockrate
    {
        /// <summary>
        /// The table names are spliced directly into the SQL text, so each must be a usable table
        /// name. data supplies the summary level and param.Data supplies the date range. The batch
        /// joins #sty and #dpt, so both temp tables must already exist on the same connection when
        /// the query runs.
        /// </summary>
        public DataTable GetRepot(DbReport db, CloudParamEntity param,string tablename,string tablename2,string tablename3,string tablename4,string tablename5,DbObject data)
        {
            // Report SQL is appended to this builder after the two AddPower calls, and nothing is
            // executed until QueryTable at the end.
            SqlBuilderEntity sqlbuilder = new SqlBuilderEntity(db);
            sqlbuilder.AddPowerDepot(param);
            sqlbuilder.AddPowerStyle(param);
            // Only begdate and enddate are read from this object, both as strings, and only when
            // the query is run at the end.
            DbObject obj = JsonHelper.JsonToDbObject(param.Data);
            // Selects which of the three final SELECTs is appended; a value matching none of them
            // leaves the batch with no final result query.
            short summary = data.GetInt16("summary");
            StringBuilder where = new StringBuilder();
            StringBuilder where1 = new StringBuilder();
            StringBuilder where2 = new StringBuilder();
            // Each INSERT into the first table fills one measure column and leaves the others
            // NULL, so an item can span many rows until the third table sums them with ISNULL into
            // one. Dates are cut to yyyy-mm-dd text by CONVERT style 126 before comparison with
            // the DATETIME bounds, so documents on the end day count. The second table gathers,
            // per depot and clothingid, move and sell lines confirmed by the end date but with
            // get_sure zero or received after it; these add to kc for depots below d_type 12 and
            // to zkc below 2.
            sqlbuilder.Append($@"
DECLARE
    @begdate DATETIME = @begdater
  , @enddate DATETIME = @enddater
;

IF OBJECT_ID('{tablename}') <> 0
    DROP TABLE {tablename}
    ;

CREATE TABLE {tablename}
(
    [styleid] [VARCHAR](20) NULL
  , [colorid] [VARCHAR](25) NULL
  , [sizeid] [VARCHAR](10) NULL
  , [jhs] [INT] NULL
  , [scs] [INT] NULL
  , [rks] [INT] NULL
  , [jmch] [INT] NULL
  , [zych] [INT] NULL
  , [zyxs] [INT] NULL
  , [kc] [INT] NULL
  , [zkc] [INT] NULL
)
;

INSERT INTO {tablename}
(
    styleid
  , colorid
  , sizeid
  , jhs
  , scs
)
SELECT
    c.styleid
  , c.colorid
  , c.sizeid
  , SUM(b.nums) AS jhs
  , SUM(a.refnums)
FROM
    u_plan a
  , u_plansub b
  , b_clothing c
  , #sty sty
WHERE
    a.id = b.code
    AND a.sure > 0
    AND c.id = b.clothing_id
    AND c.style_id = sty.id
    AND CONVERT(CHAR(10), a.get_date, 126) BETWEEN @begdate AND @enddate
GROUP BY
    c.styleid
  , c.colorid
  , c.sizeid
;

INSERT INTO {tablename}
(
    styleid
  , colorid
  , sizeid
  , rks
)
SELECT
    c.styleid
  , c.colorid
  , c.sizeid
  , SUM(b.nums) AS rks
FROM
    u_indepot a
  , u_indepotsub b
  , b_clothing c
  , #sty sty
WHERE
    a.id = b.code
    AND a.sure > 0
    AND c.id = b.clothing_id
    AND c.style_id = sty.id
    AND CONVERT(CHAR(10), a.sure_date, 126) BETWEEN @begdate AND @enddate
GROUP BY
    c.styleid
  , c.colorid
  , c.sizeid
;

INSERT INTO {tablename}
(
    styleid
  , colorid
  , sizeid
  , jmch
)
SELECT
    cc.styleid
  , cc.colorid
  , cc.sizeid
  , SUM(b.nums) AS jmch
FROM
    u_sell a
  , u_sellsub b
  , b_clothing cc
  , b_depot c
  , #sty sty
WHERE
    a.id = b.code
    AND cc.id = b.clothing_id
    AND ISNULL(a.d_type, 0) < 2
    AND CONVERT(CHAR(10), a.sure_date, 126) BETWEEN @begdate AND @enddate
    AND a.depot_id = c.id
    AND c.d_type > 11
    AND
    (
        a.selltype = '订货'
        OR a.selltype = '补货'
    )
    AND a.sure > 0
    AND cc.id = b.clothing_id
    AND cc.style_id = sty.id
GROUP BY
    cc.styleid
  , cc.colorid
  , cc.sizeid
;

INSERT INTO {tablename}
(
    styleid
  , colorid
  , sizeid
  , jmch
)
SELECT
    cc.styleid
  , cc.colorid
  , cc.sizeid
  , SUM(b.nums) AS jmch
FROM
    u_msell a
  , u_msellsub b
  , b_clothing cc
  , b_depot c
  , #sty sty
WHERE
    a.id = b.code
    AND CONVERT(CHAR(10), a.sure_date, 126) BETWEEN @begdate AND @enddate
    AND a.depot_id = c.id
    AND c.d_type > 11
    AND
    (
        a.selltype = '订货'
        OR a.selltype = '补货'
    )
    AND a.sure > 0
    AND cc.id = b.clothing_id
    AND cc.style_id = sty.id
GROUP BY
    cc.styleid
  , cc.colorid
  , cc.sizeid
;

INSERT INTO {tablename}
(
    styleid
  , colorid
  , sizeid
  , zych
)
SELECT
    cc.styleid
  , cc.colorid
  , cc.sizeid
  , SUM(b.nums) AS zych
FROM
    u_sell a
  , u_sellsub b
  , b_clothing cc
  , b_depot c
  , #sty sty
  , #dpt dpt
WHERE
    a.id = b.code
    AND CONVERT(CHAR(10), a.sure_date, 126) BETWEEN @begdate AND @enddate
    AND a.depot_id = c.id
    AND c.d_type > 1
    AND c.d_type < 12
    AND a.sure > 0
    AND cc.id = b.clothing_id
    AND cc.style_id = sty.id
    AND a.depot_id = dpt.id
GROUP BY
    cc.styleid
  , cc.colorid
  , cc.sizeid
;

INSERT INTO {tablename}
(
    styleid
  , colorid
  , sizeid
  , zyxs
)
SELECT
    cc.styleid
  , cc.colorid
  , cc.sizeid
  , SUM(b.nums) AS zyxs
FROM
    u_retail a (NOLOCK)
  , u_retailsub b (NOLOCK)
  , b_clothing cc
  , b_depot c
  , #sty sty
  , #dpt dpt
WHERE
    a.id = b.code
    AND CONVERT(CHAR(10), a.sure_date, 126) BETWEEN @begdate AND @enddate
    AND a.depot_id = c.id
    AND cc.id = b.clothing_id
    AND cc.style_id = sty.id
    AND a.sure > 0
    AND a.depot_id = dpt.id
    AND c.d_type > 1
    AND c.d_type < 12
GROUP BY
    cc.styleid
  , cc.colorid
  , cc.sizeid
;

INSERT INTO {tablename}
(
    styleid
  , colorid
  , sizeid
  , kc
)
SELECT
    cc.styleid
  , cc.colorid
  , cc.sizeid
  , SUM(a.k_num) AS kc
FROM
    view_b_stock a
  , b_depot b
  , b_clothing cc
  , #sty sty
  , #dpt dpt
WHERE
    a.depot_id = b.id
    AND b.d_type < 12
    AND ISNULL(a.k_num, 0) <> 0
    AND cc.id = a.clothing_id
    AND cc.style_id = sty.id
    AND a.depot_id = dpt.id
GROUP BY
    cc.styleid
  , cc.colorid
  , cc.sizeid
;

IF OBJECT_ID('{tablename2}') <> 0
    DROP TABLE {tablename2}
    ;

SELECT
    a.depot_id AS depotid
  , MIN(cc.styleid) AS styleid
  , cc.clothingid
  , SUM(b.nums) AS nums
  , MAX(cc.colorid) AS colorid
  , MAX(cc.sizeid) AS sizeid
  , SUM(b.j_cost * b.nums) AS costje
  , SUM(b.j_price * b.nums) AS jpriceje
INTO
    {tablename2}
FROM
    u_movesub b
  , u_move a
  , b_clothing cc
  , #sty sty
  , #dpt dpt
WHERE
    a.id = b.code
    AND cc.id = b.clothing_id
    AND cc.style_id = sty.id
    AND a.depot_id = dpt.id
    AND
    (
        (
            CONVERT(CHAR(10), a.getsure_date, 126) > @enddate
            AND CONVERT(CHAR(10), a.sure_date, 126) <= @enddate
            AND ISNULL(a.sure, 0) > 0
            AND ISNULL(a.get_sure, 0) > 0
        )
        OR
        (
            ISNULL(a.get_sure, 0) = 0
            AND ISNULL(a.sure, 0) > 0
            AND CONVERT(CHAR(10), a.sure_date, 126) <= @enddate
        )
    )
GROUP BY
    a.depot_id
  , cc.clothingid
;

INSERT INTO {tablename2}
SELECT
    a.depot_id AS depotid
  , MIN(cc.styleid) AS styleid
  , cc.clothingid
  , SUM(b.nums) AS nums
  , MAX(cc.colorid) AS colorid
  , MAX(cc.sizeid) AS sizeid
  , SUM(b.j_cost * b.nums) AS costje
  , SUM(b.j_price * b.nums) AS jpriceje
FROM
    u_sellsub b
  , u_sell a
  , b_clothing cc
  , #sty sty
  , #dpt dpt
WHERE
    a.id = b.code
    AND cc.id = b.clothing_id
    AND cc.style_id = sty.id
    AND a.depot_id = dpt.id
    AND
    (
        (
            CONVERT(CHAR(10), a.getsure_date, 126) > @enddate
            AND CONVERT(CHAR(10), a.sure_date, 126) <= @enddate
            AND ISNULL(a.sure, 0) > 0
            AND ISNULL(a.get_sure, 0) > 0
        )
        OR
        (
            ISNULL(a.get_sure, 0) = 0
            AND ISNULL(a.sure, 0) > 0
            AND CONVERT(CHAR(10), a.sure_date, 126) <= @enddate
        )
    )
GROUP BY
    a.depot_id
  , cc.clothingid
;

INSERT INTO {tablename2}
SELECT
    a.depot_id AS depotid
  , MIN(cc.styleid) AS styleid
  , cc.clothingid
  , SUM(b.nums) AS nums
  , MAX(cc.colorid) AS colorid
  , MAX(cc.sizeid) AS sizeid
  , SUM(b.j_cost * b.nums) AS costje
  , SUM(b.s_price * b.nums) AS jpriceje
FROM
    u_msellsub b
  , u_msell a
  , b_clothing cc
  , #sty sty
  , #dpt dpt
WHERE
    a.id = b.code
    AND cc.id = b.clothing_id
    AND cc.style_id = sty.id
    AND a.depot_id = dpt.id
    AND
    (
        (
            CONVERT(CHAR(10), a.getsure_date, 126) > @enddate
            AND CONVERT(CHAR(10), a.sure_date, 126) <= @enddate
            AND ISNULL(a.sure, 0) > 0
            AND ISNULL(a.get_sure, 0) > 0
        )
        OR
        (
            ISNULL(a.get_sure, 0) = 0
            AND ISNULL(a.sure, 0) > 0
            AND CONVERT(CHAR(10), a.sure_date, 126) <= @enddate
        )
    )
GROUP BY
    a.depot_id
  , cc.clothingid
;

INSERT INTO {tablename2}
SELECT
    a.depot_id
  , MIN(cc.styleid) AS styleid
  , cc.clothingid
  , SUM(b.nums) AS nums
  , MAX(cc.colorid) AS colorid
  , MAX(cc.sizeid) AS sizeid
  , SUM(b.j_cost * b.nums) AS costje
  , SUM(b.s_price * b.nums) AS jpriceje
FROM
    u_outindentset a
  , u_outindentsetsub b
  , b_clothing cc
  , #sty sty
  , #dpt dpt
WHERE
    a.id = b.code
    AND cc.id = b.clothing_id
    AND cc.style_id = sty.id
    AND a.depot_id = dpt.id
    AND CONVERT(CHAR(10), a.sure_date, 126) <= @enddate
    AND ISNULL(a.sure, 0) > 0
    AND a.id NOT IN
        (
            SELECT cz_id FROM u_outindent
        )
GROUP BY
    a.depot_id
  , cc.clothingid
;


INSERT INTO {tablename2}
SELECT
    a.depot_id
  , MIN(cc.styleid) AS styleid
  , cc.clothingid
  , SUM(b.nums) AS nums
  , MAX(cc.colorid) AS colorid
  , MAX(cc.sizeid) AS sizeid
  , SUM(b.j_cost * b.nums) AS costje
  , SUM(b.s_price * b.nums) AS jpriceje
FROM
    u_outindent a
  , u_outindentsub b
  , b_clothing cc
  , #sty sty
  , #dpt dpt
WHERE
    a.id = b.code
    AND cc.id = b.clothing_id
    AND cc.style_id = sty.id
    AND a.depot_id = dpt.id
    AND
    (
        (
            CONVERT(CHAR(10), a.sure_date, 126) <= @enddate
            AND ISNULL(a.sure, 0) = 0
        )
        OR
        (
            CONVERT(CHAR(10), a.sure_date, 126) <= '2019-07-01'
            AND a.sure > 0
            AND CONVERT(CHAR(10), a.sure_date, 126) > '2019-07-01'
        )
    )
GROUP BY
    a.depot_id
  , cc.clothingid
;

INSERT INTO {tablename}
(
    styleid
  , colorid
  , sizeid
  , kc
)
SELECT
    a.styleid
  , a.colorid
  , a.sizeid
  , SUM(ISNULL(a.nums, 0)) AS zt
FROM
    {tablename2} a
  , b_depot b
  , #sty sty
WHERE
    EXISTS (SELECT 1 FROM b_clothing sc WHERE sc.styleid = a.styleid AND sc.style_id = sty.id)
    AND a.depotid = b.id
    AND b.d_type < 12
GROUP BY
    a.styleid
  , a.colorid
  , a.sizeid
;

INSERT INTO {tablename}
(
    styleid
  , colorid
  , sizeid
  , zkc
)
SELECT
    cc.styleid
  , cc.colorid
  , cc.sizeid
  , SUM(a.k_num) AS zkc
FROM
    view_b_stock a
  , b_depot b
  , b_clothing cc
  , #sty sty
WHERE
    a.depot_id = b.id
    AND b.d_type < 2
    AND ISNULL(a.k_num, 0) <> 0
    AND cc.id = a.clothing_id
    AND cc.style_id = sty.id
GROUP BY
    cc.styleid
  , cc.colorid
  , cc.sizeid
;

INSERT INTO {tablename}
(
    styleid
  , colorid
  , sizeid
  , zkc
)
SELECT
    a.styleid
  , a.colorid
  , a.sizeid
  , SUM(ISNULL(a.nums, 0)) AS zt
FROM
    {tablename2} a
  , b_depot b
  , #sty sty
WHERE
    EXISTS (SELECT 1 FROM b_clothing sc WHERE sc.styleid = a.styleid AND sc.style_id = sty.id)
    AND b.d_type < 2
    AND a.depotid = b.id
GROUP BY
    a.styleid
  , a.colorid
  , a.sizeid
;

IF OBJECT_ID('{tablename3}') <> 0
    DROP TABLE {tablename3}
    ;

SELECT
    styleid
  , colorid
  , sizeid
  , SUM(ISNULL(jhs, 0)) AS jhs
  , SUM(ISNULL(scs, 0)) AS scs
  , SUM(ISNULL(rks, 0)) AS rks
  , SUM(ISNULL(jmch, 0)) AS jmch
  , SUM(ISNULL(zych, 0)) AS zych
  , SUM(ISNULL(zyxs, 0)) AS zyxs
  , SUM(ISNULL(kc, 0)) AS kc
  , SUM(ISNULL(zkc, 0)) AS zkc
INTO
    {tablename3}
FROM
    {tablename}
GROUP BY
    styleid
  , colorid
  , sizeid
;

IF OBJECT_ID('{tablename4}') <> 0
    DROP TABLE {tablename4}
    ;

SELECT
    styleid
  , colorid
  , sizeid
  , jhs
  , rks
  , scs AS scs
  , scs - rks AS rkcy
  , jmch
  , zych
  , zyxs
  , kc
  , zkc
  , CASE WHEN kc = 0 THEN '0'
         ELSE CAST(CAST(ROUND(zyxs * 1.0 / kc, 4) * 100 AS NUMERIC(12, 2)) AS VARCHAR) + '%'
    END AS xcb
  , jhs - rks AS yxdwrk
INTO
    {tablename4}
FROM
    {tablename3}
ORDER BY
    styleid
  , colorid
  , sizeid
;


IF OBJECT_ID('{tablename5}') <> 0
    DROP TABLE {tablename5}
    ;

SELECT
    IDENTITY(INT, 1, 1) AS xh
  , a.styleid
  , b.s_name
  , a.colorid
  , c.colorname
  , a.sizeid
  , jhs
  , rks
  , scs
  , rkcy
  , jmch
  , zych
  , zyxs
  , kc
  , zkc
  , xcb
  , yxdwrk
INTO
    {tablename5}
FROM
    {tablename4} a
  , b_style b
  , b_color c
WHERE
    a.styleid = b.styleid
    AND a.colorid = c.colorid

");
            // Summary 1 rolls everything up to style and style name only. Rows whose styleid or
            // colorid has no match in b_style or b_color were already dropped from the fifth table
            // by its inner join, so these totals can be lower than the staged quantities. xh is
            // renumbered with ROW_NUMBER because grouping discards the IDENTITY numbers.
            if (summary == 1) {
              // xcb is recomputed from the summed zyxs and kc instead of being added up, because
              // the per-row xcb is a text percentage. For example, zyxs 37 and kc 120 give
              // 0.308333, which rounds to 0.3083 and, multiplied by 100 and cast to NUMERIC(12,2),
              // gives 30.83, shown as '30.83%'. A kc total of 0 yields '0' with no percent sign.
              sqlbuilder.Append($@"
SELECT
    ROW_NUMBER() OVER (ORDER BY styleid) xh
  , styleid
  , s_name
  , SUM(jhs)jhs
  , SUM(rks)rks
  , SUM(scs)scs
  , SUM(rkcy)rkcy
  , SUM(jmch)jmch
  , SUM(zych)zych
  , SUM(zyxs)zyxs
  , SUM(kc)kc
  , SUM(zkc)zkc
  , CASE WHEN SUM(kc) = 0 THEN '0'
         ELSE CAST(CAST(ROUND(SUM(zyxs) * 1.0 / SUM(kc), 4) * 100 AS NUMERIC(12, 2)) AS VARCHAR) + '%'
    END xcb
  , SUM(yxdwrk)yxdwrk
FROM
    {tablename5}
GROUP BY
    styleid
  , s_name
;
");
            } else if (summary == (int)enumReportSummaryType.SummaryColor) {
              // The color level keeps colorid and colorname in the grouping, so one style yields
              // one row per color. ROW_NUMBER orders by styleid alone, so rows of the same style
              // receive their numbers in no fixed order.
              sqlbuilder.Append($@"
SELECT
    ROW_NUMBER() OVER (ORDER BY styleid) xh
  , styleid
  , s_name
  , colorid
  , colorname
  , SUM(jhs)jhs
  , SUM(rks)rks
  , SUM(scs)scs
  , SUM(rkcy)rkcy
  , SUM(jmch)jmch
  , SUM(zych)zych
  , SUM(zyxs)zyxs
  , SUM(kc)kc
  , SUM(zkc)zkc
  , CASE WHEN SUM(kc) = 0 THEN '0'
         ELSE CAST(CAST(ROUND(SUM(zyxs) * 1.0 / SUM(kc), 4) * 100 AS NUMERIC(12, 2)) AS VARCHAR) + '%'
    END xcb
  , SUM(yxdwrk)yxdwrk
FROM
    {tablename5}
GROUP BY
    styleid
  , s_name
  , colorid
  , colorname
;
");
            } else if (summary == (int)enumReportSummaryType.SummarySize) {
              // The size level groups on every key column the fifth table carries, reaching the
              // finest detail this report offers; xcb is again derived from the summed columns.
              sqlbuilder.Append($@"
SELECT
    ROW_NUMBER() OVER (ORDER BY styleid) xh
  , styleid
  , s_name
  , colorid
  , colorname
  , sizeid
  , SUM(jhs)jhs
  , SUM(rks)rks
  , SUM(scs)scs
  , SUM(rkcy)rkcy
  , SUM(jmch)jmch
  , SUM(zych)zych
  , SUM(zyxs)zyxs
  , SUM(kc)kc
  , SUM(zkc)zkc
  , CASE WHEN SUM(kc) = 0 THEN '0'
         ELSE CAST(CAST(ROUND(SUM(zyxs) * 1.0 / SUM(kc), 4) * 100 AS NUMERIC(12, 2)) AS VARCHAR) + '%'
    END xcb
  , SUM(yxdwrk)yxdwrk
FROM
    {tablename5}
GROUP BY
    styleid
  , s_name
  , colorid
  , colorname
  , sizeid
;
");
            }
            // The end bound has 23:59:59.997 appended because that is the last time DATETIME can
            // store within a day, so the whole end day is covered. A begdate string without a time
            // converts to midnight. Both values arrive as the @begdater and @enddater parameters,
            // which the batch copies into its DATETIME variables.
            return sqlbuilder.QueryTable(new {
                begdater = obj.GetString("begdate"),
                enddater = obj.GetString("enddate") + " 23:59:59.997",
            });
        }
    }
}
