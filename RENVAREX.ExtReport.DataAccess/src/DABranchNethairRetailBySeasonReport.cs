/*
 * Builds a per-depot report of shipments received, retail sales and goods sent back, split by the
 * style's st_month value, and returns it as a pivoted DataTable. GetData first runs one script
 * that recreates the work table named by tablename and fills it from five sources in order: a
 * plain INSERT, then four MERGEs keyed on depot_id plus st_month. It then reads back the month
 * values that will become columns and hands them to the caller through the ref monthlist. Finally
 * it builds one set of eight SUM(CASE…) columns per month and queries the work table grouped by
 * depot. The work table name is shared by every step, so it must stay the same from the first
 * script to the final SELECT.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System;
using System.Data;
using System.Linq;
using System.Text;

namespace RENVAREX.ExtReport.DataAccess
{
    //单位：网点
    //菜单名称：--网点发货销售退货月报
    public class DABranchNethairRetailBySeasonReport
    {

        /// <summary>
        /// Returns one row per depot with eight columns per month value, and also fills monthlist
        /// so the caller knows which columns exist. begdate and enddate are read as strings from
        /// pdbo; tablename is pasted into the SQL text, not passed as a parameter.
        /// </summary>
        public DataTable GetData(DbReport db, CloudParamEntity param, string tablename, DbObject pdbo, ref DbArray monthlist)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // The script below joins the temp tables #getdpt and #sty but never creates them, so
            // they must exist in the session before it runs; #getdpt limits which depots appear
            // and #sty limits which styles appear.
            sql.AddPowerStyle(param);
            sql.AddPowerGetdpt(param);
            // Order inside the script matters. The INSERT from u_sell must run first because each
            // MERGE only adds to or sets columns on rows that already exist, or inserts new ones.
            // Receipts are u_sell plus u_msell by depot_id, added into shnums/shsums. Sales from
            // u_retail fill xsnums/xssums. Returns from u_outindentset and u_msell by setdepot_id
            // are added into fhnums/fhsums, and the last UPDATE sets jshnums = shnums − fhnums. A
            // blank or NULL st_month is grouped under '其它' in every source, so all of them land on
            // the same row. Only confirmed documents (sure > 0) dated within the range are
            // counted.
            sql.Append(string.Format(@"
DECLARE
    @begdate DATETIME = @begdater
  , @enddate DATETIME = @enddater
;
IF OBJECT_ID('{0}') <> 0
    DROP TABLE {1}
    ;

CREATE TABLE {2}
(
    id BIGINT IDENTITY(1, 1) PRIMARY KEY
  , depot_id BIGINT
  , depot_code VARCHAR(200)
  , depot_name VARCHAR(200)
  , st_month VARCHAR(200)
  , shnums BIGINT
  , shsums NUMERIC(18, 6)
  , xsnums BIGINT
  , xssums NUMERIC(18, 6)
  , fhnums BIGINT
  , fhsums NUMERIC(18, 6)
  , jshnums BIGINT
  , jshsums NUMERIC(18, 6)
)
;

INSERT INTO {3}
(
    depot_id
  , depot_code
  , depot_name
  , st_month
  , shnums
  , shsums
)
--发货(店铺收)
SELECT
    depot.id depot_id
  , depot.depotid depot_code
  , depot.s_name depot_name
  , CASE ISNULL(style.st_month, '')
         WHEN '' THEN '其它'
         ELSE style.st_month
    END st_month
  , SUM(mainsub.nums) jh_nums
  , SUM(mainsub.nums * mainsub.s_price) jh_sums
FROM
    u_sell main
INNER JOIN u_sellsub mainsub ON mainsub.code = main.id
INNER JOIN #getdpt dpt ON dpt.id = main.depot_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_style style ON style.id = sku.style_id
WHERE
    main.sure > 0
    AND main.sure_date BETWEEN @begdate AND @enddate
GROUP BY
    CASE ISNULL(style.st_month, '')
         WHEN '' THEN '其它'
         ELSE style.st_month
    END
  , depot.id
  , depot.depotid
  , depot.s_name
ORDER BY
    depot.depotid
;

MERGE INTO {4} main
USING
(
    --跨区(店铺收)
    SELECT
        depot.id depot_id
      , depot.depotid depot_code
      , depot.s_name depot_name
      , CASE ISNULL(style.st_month, '')
             WHEN '' THEN '其它'
             ELSE style.st_month
        END st_month
      , SUM(mainsub.nums) jh_nums
      , SUM(mainsub.nums * mainsub.s_price) jh_sums
    FROM
        u_msell main
    INNER JOIN u_msellsub mainsub ON mainsub.code = main.id
    INNER JOIN #getdpt dpt ON dpt.id = main.depot_id
    INNER JOIN b_depot depot ON depot.id = main.depot_id
    INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
    INNER JOIN #sty sty ON sty.id = sku.style_id
    INNER JOIN b_style style ON style.id = sku.style_id
    WHERE
        main.sure > 0
        AND main.sure_date BETWEEN @begdate AND @enddate
    GROUP BY
        CASE ISNULL(style.st_month, '')
             WHEN '' THEN '其它'
             ELSE style.st_month
        END
      , depot.id
      , depot.depotid
      , depot.s_name
) vice
ON vice.depot_id = main.depot_id
   AND vice.st_month = main.st_month
WHEN MATCHED THEN UPDATE SET
                      main.shnums = ISNULL(main.shnums, 0) + ISNULL(vice.jh_nums, 0)
                    , main.shsums = ISNULL(main.shsums, 0) + ISNULL(vice.jh_sums, 0)
WHEN NOT MATCHED THEN INSERT
                      (
                          depot_id
                        , depot_code
                        , depot_name
                        , st_month
                        , shnums
                        , shsums
                      )
                      VALUES
                      (
                          vice.depot_id, vice.depot_code, vice.depot_name, vice.st_month, vice.jh_nums, vice.jh_sums
                      )
;

MERGE INTO {5} main
USING
(
    --销售(店铺)
    SELECT
        depot.id depot_id
      , depot.depotid depot_code
      , depot.s_name depot_name
      , CASE ISNULL(style.st_month, '')
             WHEN '' THEN '其它'
             ELSE style.st_month
        END st_month
      , SUM(mainsub.nums) retail_nums
      , SUM(mainsub.nums * mainsub.s_price) retail_sums
    FROM
        u_retail main (NOLOCK)
    INNER JOIN u_retailsub mainsub (NOLOCK) ON mainsub.code = main.id
    INNER JOIN #getdpt dpt ON dpt.id = main.depot_id
    INNER JOIN b_depot depot ON depot.id = main.depot_id
    INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
    INNER JOIN #sty sty ON sty.id = sku.style_id
    INNER JOIN b_style style ON style.id = sku.style_id
    WHERE
        main.sure > 0
        AND main.sure_date BETWEEN @begdate AND @enddate
    GROUP BY
        CASE ISNULL(style.st_month, '')
             WHEN '' THEN '其它'
             ELSE style.st_month
        END
      , depot.id
      , depot.depotid
      , depot.s_name
) vice
ON vice.depot_id = main.depot_id
   AND vice.st_month = main.st_month
WHEN MATCHED THEN UPDATE SET
                      main.xsnums = vice.retail_nums
                    , main.xssums = vice.retail_sums
WHEN NOT MATCHED THEN INSERT
                      (
                          depot_id
                        , depot_code
                        , depot_name
                        , st_month
                        , xsnums
                        , xssums
                      )
                      VALUES
                      (
                          vice.depot_id, vice.depot_code, vice.depot_name, vice.st_month, vice.retail_nums, vice.retail_sums
                      )
;
    
MERGE INTO {6} main
USING
(
    --退货(店铺发)
    SELECT
        depot.id depot_id
      , depot.depotid depot_code
      , depot.s_name depot_name
      , CASE ISNULL(style.st_month, '')
             WHEN '' THEN '其它'
             ELSE style.st_month
        END st_month
      , SUM(mainsub.nums) outgoods_nums
      , SUM(mainsub.nums * mainsub.s_price) outgoods_sums
    FROM
        u_outindentset main
    INNER JOIN u_outindentsetsub mainsub ON mainsub.code = main.id
    INNER JOIN #getdpt dpt ON dpt.id = main.setdepot_id
    INNER JOIN b_depot depot ON depot.id = main.setdepot_id
    INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
    INNER JOIN #sty sty ON sty.id = sku.style_id
    INNER JOIN b_style style ON style.id = sku.style_id
    WHERE
        main.sure > 0
        AND main.sure_date BETWEEN @begdate AND @enddate
    GROUP BY
        CASE ISNULL(style.st_month, '')
             WHEN '' THEN '其它'
             ELSE style.st_month
        END
      , depot.id
      , depot.depotid
      , depot.s_name
) vice
ON vice.depot_id = main.depot_id
   AND vice.st_month = main.st_month
WHEN MATCHED THEN UPDATE SET
                      main.fhnums = vice.outgoods_nums
                    , main.fhsums = vice.outgoods_sums
WHEN NOT MATCHED THEN INSERT
                      (
                          depot_id
                        , depot_code
                        , depot_name
                        , st_month
                        , fhnums
                        , fhsums
                      )
                      VALUES
                      (
                          vice.depot_id, vice.depot_code, vice.depot_name, vice.st_month, vice.outgoods_nums, vice.outgoods_sums
                      )
;

MERGE INTO {7} main
USING
(
    --跨区(店铺发)
    SELECT
        depot.id depot_id
      , depot.depotid depot_code
      , depot.s_name depot_name
      , CASE ISNULL(style.st_month, '')
             WHEN '' THEN '其它'
             ELSE style.st_month
        END st_month
      , SUM(mainsub.nums) outgoods_nums
      , SUM(mainsub.nums * mainsub.s_price) outgoods_sums
    FROM
        u_msell main
    INNER JOIN u_msellsub mainsub ON mainsub.code = main.id
    INNER JOIN #getdpt dpt ON dpt.id = main.setdepot_id
    INNER JOIN b_depot depot ON depot.id = main.setdepot_id
    INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
    INNER JOIN #sty sty ON sty.id = sku.style_id
    INNER JOIN b_style style ON style.id = sku.style_id
    WHERE
        main.sure > 0
        AND main.sure_date BETWEEN @begdate AND @enddate
    GROUP BY
        CASE ISNULL(style.st_month, '')
             WHEN '' THEN '其它'
             ELSE style.st_month
        END
      , depot.id
      , depot.depotid
      , depot.s_name
) vice
ON vice.depot_id = main.depot_id
   AND vice.st_month = main.st_month
WHEN MATCHED THEN UPDATE SET
                      main.fhnums = ISNULL(main.fhnums, 0) + ISNULL(vice.outgoods_nums, 0)
                    , main.fhsums = ISNULL(main.fhsums, 0) + ISNULL(vice.outgoods_sums, 0)
WHEN NOT MATCHED THEN INSERT
                      (
                          depot_id
                        , depot_code
                        , depot_name
                        , st_month
                        , fhnums
                        , fhsums
                      )
                      VALUES
                      (
                          vice.depot_id, vice.depot_code, vice.depot_name, vice.st_month, vice.outgoods_nums, vice.outgoods_sums
                      )
;

UPDATE
    {8}
SET
    jshnums = ISNULL(shnums, 0) - ISNULL(fhnums, 0)
  , jshsums = ISNULL(shsums, 0) - ISNULL(fhsums, 0)
FROM
    {9} vice
WHERE
    vice.depot_id = depot_id
    AND vice.st_month = st_month
;
", tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename));

            // Appending " 23:59:59.997" makes BETWEEN cover the whole end day. For example an
            // enddate of D becomes D 23:59:59.997, the last time a SQL DATETIME can hold before
            // midnight, because .999 would round up to the next day.
            sql.Execute(new
            {
                begdater = pdbo.GetString("begdate")
                ,
                enddater = pdbo.GetString("enddate") + " 23:59:59.997"
            });

            //动态动态列标头生成--月份
            string str = string.Format(@"
--SELECT
--    ls.name jj
--FROM
--    {0} style
--LEFT JOIN b_looksub ls ON ls.name = style.st_month
--WHERE
--    ls.code = 1002
--GROUP BY
--    ls.name
--  , ls.showorder
--ORDER BY
--    ls.showorder ASC
--;
IF OBJECT_ID('tempdb..#monthlist') <> 0
    DROP TABLE #monthlist
    ;
SELECT
    style.st_month jj
INTO
    #monthlist
FROM
    {1} style
LEFT JOIN b_looksub ls ON ls.name = style.st_month
WHERE
    ls.code = 1002
GROUP BY
    style.st_month
  , ls.showorder
ORDER BY
    ls.showorder ASC
;
DECLARE @qt INT
;
SELECT @qt = 1 FROM {2} WHERE st_month = '其它'
;

IF (@qt > 0) INSERT INTO #monthlist (jj) VALUES ('其它')
    ;

SELECT * FROM #monthlist
;
", tablename, tablename, tablename);
            // The month list holds st_month values present in the work table that also appear in
            // b_looksub under code 1002, ordered by its showorder. '其它' is added last only if some
            // row carries it, since @qt stays NULL otherwise. A month missing from the lookup gets
            // no column.
            monthlist = db.Query(str);
            // Collects one block of pivot columns per month value. If monthlist is empty the final
            // SELECT returns only id, depot_id, depot_code and depot_name.
            StringBuilder sbsql = new StringBuilder();
            foreach (DbObject item in monthlist)
            {
                // jj is used inside a quoted SQL literal, so single quotes are doubled. For
                // example A'B becomes 'A''B'.
                string jj = (item.GetString("jj") ?? "").Replace("'", "''");
                // jjcol is used inside a bracketed column name, so ] is doubled. For example A]B
                // gives [shnumsA]]B]. Column names therefore read metric name plus month value.
                string jjcol = (item.GetString("jj") ?? "").Replace("]", "]]");
                // A CASE with no ELSE yields NULL for other months, so SUM gives NULL, not 0, when
                // a depot has no data for that month.
                sbsql.Append(string.Format(@"
  , SUM(   CASE st_month
                WHEN '{0}' THEN shnums
           END
       ) [shnums{1}]
  , SUM(   CASE st_month
                WHEN '{2}' THEN shsums
           END
       ) [shsums{3}]
  , SUM(   CASE st_month
                WHEN '{4}' THEN xsnums
           END
       ) [xsnums{5}]
  , SUM(   CASE st_month
                WHEN '{6}' THEN xssums
           END
       ) [xssums{7}]
  , SUM(   CASE st_month
                WHEN '{8}' THEN fhnums
           END
       ) [fhnums{9}]
  , SUM(   CASE st_month
                WHEN '{10}' THEN fhsums
           END
       ) [fhsums{11}]
  , SUM(   CASE st_month
                WHEN '{12}' THEN jshnums
           END
       ) [jshnums{13}]
  , SUM(   CASE st_month
                WHEN '{14}' THEN jshsums
           END
       ) [jshsums{15}]
", jj, jjcol, jj, jjcol, jj, jjcol, jj, jjcol, jj, jjcol, jj, jjcol, jj, jjcol, jj, jjcol));
            }

            //动态动态列标头生成--生成数据集
            sql.Append(string.Format(@"
SELECT
    ROW_NUMBER() OVER(ORDER BY depot_code ASC) id
  , depot_id
  , depot_code
  , depot_name
  {0}
FROM
    {1}
GROUP BY
    depot_id
  , depot_code
  , depot_name
ORDER BY
    depot_code
;
", sbsql.ToString(), tablename));
            // The same begdater/enddater values as in Execute are passed again. The final SELECT
            // numbers rows by depot_code through ROW_NUMBER and returns one row per depot_id, code
            // and name.
            return sql.QueryTable(new { begdater = pdbo.GetString("begdate"), enddater = pdbo.GetString("enddate") + " 23:59:59.997" });
        }
    }
}
