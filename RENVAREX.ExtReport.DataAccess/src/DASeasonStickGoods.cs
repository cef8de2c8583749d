/*
 * Produces a per-style summary of production, receipts, shipments, retail sales and stock over a
 * date range, optionally broken down by colour or by colour and size. The SQL batch first collects
 * detail rows from ten source queries into the table named by tablename, each row reduced to
 * depot_id, clothing_id, nums and a d_type code from 1 to 8 that marks its source. The closing
 * SELECT joins that table to every SKU of every style, turns each code into a summed column, and
 * keeps only groups whose retail quantity (code 6) is above zero. The rows come back from
 * SqlBuilderEntity.QueryTable as a DataTable.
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
    /// 【001.002.010.002】季上货统计报表（总仓）
    /// </summary>
    public class DASeasonStickGoods
    {
        /// <summary>
        /// Codes 4 and 7 each merge two sources: code 4 takes u_sell and u_msell lines of selltype
        /// 订货 or 补货 from depots typed above 79, and code 7 adds in-transit rows confirmed by the
        /// end date but not received by then to view_stock_records rows. The u_sell part of code 4
        /// also joins quotasub and indentsub on clothing_id, so its nums are added once per
        /// matching row there. Code 5 needs a depot typed 3 to 79 and a setdepot typed below 3,
        /// code 6 a depot typed 3 to 79, and code 8 a depot typed below 79.
        /// </summary>
        public System.Data.DataTable GetRepot(DbReport db, CloudParamEntity param, string tablename, DbObject data)
        {
            // In the closing SELECT, a style whose SKUs have no rows in the detail table still
            // passes the LEFT JOIN, but its retail sum is NULL and the HAVING test drops it.
            // rkdiff wraps both sums in ISNULL, so cutting 120 with no receipts gives 120;
            // notindentnums does not, so plan 100 with no receipts gives NULL. stockretailrate is
            // retail over stock times 100, rounded to two places: 30 over 120 gives 25.00, a stock
            // sum of 0 gives 0, and a NULL stock sum skips the zero test and divides by NULL,
            // giving NULL.
            var strSql = new SqlBuilderEntity(db);
            // Every source block inner-joins #dpt on the depot id and #sty on the style id, and
            // this SQL text never creates either table; these two calls run before the Append, so
            // whatever they put into the builder comes ahead of the batch.
            strSql.AddPowerDepot(param);
            strSql.AddPowerStyle(param);

            // param.Data supplies begdate and enddate, bound as @begdater and @enddater and
            // converted to DATETIME by the DECLARE at the top of the batch; the end value has a
            // time appended, so enddate needs to be a date without a time part.
            DbObject dataJson = JsonHelper.JsonToDbObject(param.Data);
            // summary is read from data rather than from param.Data, and is compared with
            // enumReportSummaryType values cast to int when the colour and size fragments are
            // chosen.
            var summary = data.GetInt16("summary");

            var columns = new StringBuilder();
            var columns1 = new StringBuilder();
            var columns2 = new StringBuilder();

            // Placeholders {0} to {11} and {14} all receive the same tablename. The first block
            // creates it with SELECT INTO, so it must stay first. Every later block inserts into
            // it and must keep the same four columns: depot_id, clothing_id, nums, d_type.
            var sql = @"
DECLARE
    @begdate DATETIME = @begdater
  , @enddate DATETIME = @enddater
;
;
--IF OBJECT_ID('{0}') <> 0
--    DROP TABLE {1}
--    ;

--生产计划
SELECT
    main.depot_id
  , mainsub.clothing_id
  , mainsub.nums
  , 1 d_type
INTO
    {2}
FROM u_plan main
INNER JOIN u_plansub mainsub ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
WHERE main.sure > 0
      AND main.sure_date BETWEEN @begdate AND @enddate
;

--入库
INSERT INTO {3}
SELECT
    main.depot_id
  , mainsub.clothing_id
  , mainsub.nums
  , 2 d_type
FROM u_indepot main
INNER JOIN u_indepotsub mainsub ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
WHERE main.sure > 0
      AND main.sure_date BETWEEN @begdate AND @enddate
;
--裁床
INSERT INTO {4}
SELECT
    main.depot_id
  , mainsub.clothing_id
  , mainsub.nums
  , 3 d_type
FROM u_plansked main
INNER JOIN u_planskedsub mainsub ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
WHERE main.sure > 0
      AND main.sure_date BETWEEN @begdate AND @enddate
;

--加盟商出货
INSERT INTO {5}
SELECT
    main.depot_id
  , mainsub.clothing_id
  , mainsub.nums
  , 4 d_type
FROM u_sell main
INNER JOIN u_sellsub mainsub ON mainsub.code = main.id
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN u_quota quota ON quota.id = main.cz_id
INNER JOIN u_quotasub quotasub ON quotasub.code = quota.id
                                  AND quotasub.clothing_id = mainsub.clothing_id
INNER JOIN u_indent indent ON indent.id = quota.cz_id
INNER JOIN u_indentsub indentsub ON indentsub.code = indent.id
                                    AND indentsub.clothing_id = quotasub.clothing_id
WHERE main.sure > 0
      AND main.selltype IN ( '订货', '补货' )
      AND depot.d_type > 79
      AND quota.sure > 0
      AND indent.sure > 0
      AND indent.d_type IN ( 0, 1 )
      AND main.sure_date BETWEEN @begdate AND @enddate
;
--加盟商出货 - 跨区调拨
INSERT INTO {6}
SELECT
    main.depot_id
  , mainsub.clothing_id
  , mainsub.nums
  , 4 d_type
FROM u_msell main
INNER JOIN u_msellsub mainsub ON mainsub.code = main.id
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
WHERE main.sure > 0
      AND main.selltype IN ( '订货', '补货' )
      AND depot.d_type > 79
      AND main.sure_date BETWEEN @begdate AND @enddate
;

--自营出货
INSERT INTO {7}
SELECT
    main.depot_id
  , mainsub.clothing_id
  , mainsub.nums
  , 5 d_type
FROM u_sell main
INNER JOIN u_sellsub mainsub ON mainsub.code = main.id
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN b_depot sdepot ON sdepot.id = main.setdepot_id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
WHERE main.sure > 0
      AND depot.d_type BETWEEN 3 AND 79
      AND sdepot.d_type < 3
      AND main.sure_date BETWEEN @begdate AND @enddate
;

--自营销售
INSERT INTO {8}
SELECT
    main.depot_id
  , mainsub.clothing_id
  , mainsub.nums
  , 6 d_type
FROM u_retail main (NOLOCK)
INNER JOIN u_retailsub mainsub (NOLOCK) ON mainsub.code = main.id
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
WHERE main.sure > 0
      AND depot.d_type BETWEEN 3 AND 79
      AND main.sure_date BETWEEN @begdate AND @enddate
;

--目前库存
INSERT INTO {9}
SELECT
    main.depot_id
  , main.clothing_id
  , main.nums
  , 7 d_type
FROM view_stock_records main
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = main.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
WHERE main.sure_date BETWEEN @begdate AND @enddate
;
--目前库存 - 在途
INSERT INTO {10}
SELECT
    main.depot_id
  , main.clothing_id
  , main.nums
  , 7 d_type
FROM view_stock_transport main
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = main.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
WHERE main.sure_date <= @enddate
      AND
      (
          main.get_sure = 0
          OR main.getsure_date > @enddate
      )
;

--总仓/分货仓/订货仓库存
INSERT INTO {11}
SELECT
    main.depot_id
  , main.clothing_id
  , main.nums
  , 8 d_type
FROM view_stock_records main
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = main.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
WHERE main.sure_date BETWEEN @begdate AND @enddate
      AND depot.d_type < 79
;

SELECT
    ROW_NUMBER() OVER (ORDER BY style.styleid) id
  , style.styleid
  , style.s_name
  {12}
  {13}
  , SUM(   CASE
               WHEN dt.d_type = 1 THEN
                   dt.nums
           END
       ) plannums
  , SUM(   CASE
               WHEN dt.d_type = 2 THEN
                   dt.nums
           END
       ) indepotnums
  , SUM(   CASE
               WHEN dt.d_type = 3 THEN
                   dt.nums
           END
       ) planskednums
  , ISNULL(SUM(   CASE
                      WHEN dt.d_type = 3 THEN
                          dt.nums
                  END
              ), 0
          ) - ISNULL(SUM(   CASE
                                WHEN dt.d_type = 2 THEN
                                    dt.nums
                            END
                        ), 0
                    ) rkdiff
  , SUM(   CASE
               WHEN dt.d_type = 4 THEN
                   dt.nums
           END
       ) joinoutgoodsnums
  , SUM(   CASE
               WHEN dt.d_type = 5 THEN
                   dt.nums
           END
       ) sellnums
  , SUM(   CASE
               WHEN dt.d_type = 6 THEN
                   dt.nums
           END
       ) retailnums
  , SUM(   CASE
               WHEN dt.d_type = 7 THEN
                   dt.nums
           END
       ) stocknums
  , SUM(   CASE
               WHEN dt.d_type = 8 THEN
                   dt.nums
           END
       ) zfdstocknums
  , CAST(CASE
             WHEN SUM(   CASE
                             WHEN dt.d_type = 7 THEN
                                 dt.nums
                         END
                     ) = 0 THEN
                 0
             ELSE
                 CAST(SUM(   CASE
                                 WHEN dt.d_type = 6 THEN
                                     dt.nums
                             END
                         ) AS NUMERIC(18, 6)) / CAST(SUM(   CASE
                                                                WHEN dt.d_type = 7 THEN
                                                                    dt.nums
                                                            END
                                                        ) AS NUMERIC(18, 6)) * 100
         END AS NUMERIC(18, 2)) stockretailrate
  , SUM(   CASE
               WHEN dt.d_type = 1 THEN
                   dt.nums
           END
       ) - SUM(   CASE
                      WHEN dt.d_type = 2 THEN
                          dt.nums
                  END
              ) notindentnums
FROM b_style style
INNER JOIN b_clothing sku ON sku.style_id = style.id
INNER JOIN b_color color ON color.id = sku.color_id
INNER JOIN b_size size ON size.id = sku.size_id
LEFT JOIN {14} dt ON dt.clothing_id = sku.id
GROUP BY style.styleid
       , style.s_name
       {15}
       {16}
HAVING SUM(   CASE
                  WHEN dt.d_type = 6 THEN
                      dt.nums
              END
          ) > 0
;
";


            // summary 2 adds colour columns, and summary 3 adds colour and size. Any other value
            // groups by style only. The select fragments ({12}, {13}) and the group-by fragments
            // ({15}, {16}) must switch on the same condition, or the query fails to compile.
            strSql.Append(string.Format(
                sql,
                tablename, tablename, tablename, tablename, tablename,
                tablename, tablename, tablename, tablename, tablename,
                tablename, tablename,
                summary == (int)enumReportSummaryType.SummaryColor
                    || summary == (int)enumReportSummaryType.SummarySize
                    ? @"
  , color.colorid
  , color.colorname
": "",
                summary == (int)enumReportSummaryType.SummarySize
                    ? @"
  , size.sizeid
  , size.sizename
": "",
                tablename,
                summary == (int)enumReportSummaryType.SummaryColor
                    || summary == (int)enumReportSummaryType.SummarySize
                    ? @"
       , color.colorid
       , color.colorname
     ": "",
                summary == (int)enumReportSummaryType.SummarySize
                    ? @"
       , size.sizeid
       , size.sizename
     ": ""
                ));

            // The end date gets 23:59:59.997 appended so records confirmed at any time on the last
            // day still fall inside the BETWEEN filters.
            return strSql.QueryTable(new
            {
                begdater = dataJson.GetString("begdate"),
                enddater = dataJson.GetString("enddate") + " 23:59:59.997",
            });
        }
    }
}
