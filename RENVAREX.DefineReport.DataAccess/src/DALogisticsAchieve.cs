/*
 * Builds a daily logistics activity report per warehouse as one SQL Server script run through a
 * SqlBuilderEntity. QueryReport creates the builder and lets AddPowerDepot contribute first. It
 * then appends the script and executes it with the begin and end dates taken from the parameter
 * entity. The script stages one temp table per document type, keyed by depot and calendar day, and
 * gathers every depot-day key into #daydatetime. It left-joins the staged counts onto those keys,
 * adds completion rates, appends a totals row, and copies the result out. The method returns the
 * builder's table name rather than any rows.
 */
using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// Has no fields, and each call to QueryReport builds its own builder, so calls share nothing
    /// through this class. Each detail row of the report is one depot on one calendar day, numbered
    /// in system_xuhao by date and then depot id descending. One totals row follows the detail
    /// rows. Depot names come from an inner join to b_depot, so a depot id with no b_depot row
    /// loses its whole line, even when it has counts in the staging tables.
    /// </summary>
    public class DALogisticsAchieve
    {
        /// <summary>
        /// Detail rates are ratios turned into percent, with a zero guard. sell_comp_rate is
        /// sellpick_count over sellpick_tz_count, so 8 picks against 10 notices gives 8.00 / 10 *
        /// 100 = 80, and 0 notices gives 0 instead of a divide error. logis_comp_rate divides
        /// logistics_count by sellpick_count, and out_complete_rate divides outdepotplan_count by
        /// outdepot_count, in the same way. The totals row recomputes each rate in the ddd CTE from
        /// sums over the whole window. Days at 8/10 and 2/5 therefore give 10/15, about 66.67, not
        /// the 60 mean of 80 and 40.
        /// </summary>
        public string QueryReport(DbReport db, CloudParamEntity p)
        {
            #region
            // Every later step goes through this one builder, made from db. The appended script
            // relies on named parameters and on temp tables in one session, so the Append and
            // Execute calls below must use this same instance, in the order written.
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // Runs with the same parameter entity, before the script is appended. Every per-depot
            // staging query filters with EXISTS against #dpt, a table the appended text reads but
            // never creates, so #dpt must hold the permitted depot ids by the time the script
            // runs. With an empty #dpt, every per-depot table stays empty. The style box rows
            // carry no depot and are dropped from the keys, so the result is only the totals row,
            // with a count of 0 and NULL sums.
            builder.AddPowerDepot(p);
            
            // Each staging table is dropped first if it already exists, so a rerun in the same
            // session starts clean. Where header lines and box lines are merged with UNION ALL,
            // the '' columns stand in for what that branch does not fill. The outer SUM then folds
            // the branches into one row per depot and day. u_inventory is split by d_type: 0 or 1
            // go to #inventorytmbox, '5' to #stylestocktztmbox and '3' to #stocktztmbox. Shipments
            // use only u_sell rows with bypick = 1. Style box rows get depot '' and are filtered
            // out of #daydatetime, so they join by date alone and repeat on every depot row of
            // that day.
            builder.Append(@"
IF object_id ( 'tempdb.dbo.#styletmbox' ) <> 0
  DROP TABLE #styletmbox
  ;

SELECT
            CAST(a.cr_date AS DATE) AS bill_date
          , COUNT ( DISTINCT a.boxid ) AS style_box_count
          , SUM ( b.nums ) AS style_box_nums
INTO
            #styletmbox
FROM
            u_stylebox a ( NOLOCK )
INNER JOIN  dbo.u_styleboxsub b ( NOLOCK ) ON a.id = b.code
WHERE
            a.cr_date
BETWEEN     @filter_begdate AND @filter_enddate
GROUP BY
            CAST(a.cr_date AS DATE)
;

--入库单
IF object_id ( 'tempdb.dbo.#indepottmbox' ) <> 0
  DROP TABLE #indepottmbox
  ;

SELECT
      depot_id
    , bill_date
    , SUM ( indepot_count ) AS indepot_count
    , SUM ( indepot_nums ) AS indepot_nums
    , SUM ( indepot_box_count ) AS indepot_box_count
    , SUM ( indepot_box_nums ) AS indepot_box_nums
INTO
      #indepottmbox
FROM  (
  SELECT
            a.depot_id
          , CAST(a.sure_date AS DATE) AS bill_date
          , COUNT ( DISTINCT a.id ) AS indepot_count
          , SUM ( b.nums ) AS indepot_nums
          , '' AS indepot_box_count
          , '' AS indepot_box_nums
  FROM
            dbo.u_indepot a ( NOLOCK )
  LEFT JOIN dbo.u_indepotsub b ( NOLOCK ) ON a.id = b.code
  WHERE
            EXISTS ( SELECT 1 FROM #dpt t1 WHERE t1.id = a.depot_id )
            AND a.sure_date
            BETWEEN @filter_begdate AND @filter_enddate
  GROUP BY
            a.depot_id
          , CAST(a.sure_date AS DATE)
  UNION ALL
  SELECT
              a.depot_id
            , CAST(a.sure_date AS DATE) AS bill_date
            , '' AS indepot_count
            , '' AS indepot_nums
            , COUNT ( DISTINCT c.id ) AS indepot_box_count
            , SUM ( d.nums ) AS indepot_box_nums
  FROM
              u_indepot a ( NOLOCK )
  LEFT JOIN   dbo.u_tmbox c ( NOLOCK ) ON a.id = c.cz_id
  INNER JOIN  dbo.u_tmboxsub d ( NOLOCK ) ON c.id = d.code
  WHERE
              EXISTS ( SELECT 1 FROM #dpt t1 WHERE t1.id = a.depot_id )
              AND a.sure_date
              BETWEEN @filter_begdate AND @filter_enddate
  GROUP BY
              a.depot_id
            , CAST(a.sure_date AS DATE)
) a
GROUP BY
      a.depot_id
    , a.bill_date
;

--退厂通知单
IF object_id ( 'tempdb.dbo.#outdepotplantmbox' ) <> 0
  DROP TABLE #outdepotplantmbox
  ;

SELECT
      depot_id
    , bill_date
    , SUM ( outdepotplan_count ) AS outdepotplan_count
    , SUM ( outdepotplan_nums ) AS outdepotplan_nums
    , SUM ( outdepotplan_box_count ) AS outdepotplan_box_count
    , SUM ( outdepotplan_box_nums ) AS outdepotplan_box_nums
INTO
      #outdepotplantmbox
FROM  (
  SELECT
            a.depot_id
          , CAST(a.sure_date AS DATE) AS bill_date
          , COUNT ( DISTINCT a.id ) AS outdepotplan_count
          , SUM ( b.nums ) AS outdepotplan_nums
          , '' AS outdepotplan_box_count
          , '' AS outdepotplan_box_nums
  FROM
            dbo.u_outdepotplan a ( NOLOCK )
  LEFT JOIN dbo.u_outdepotplansub b ( NOLOCK ) ON a.id = b.code
  WHERE
            EXISTS ( SELECT 1 FROM #dpt t1 WHERE t1.id = a.depot_id )
            AND a.sure_date
            BETWEEN @filter_begdate AND @filter_enddate
  GROUP BY
            a.depot_id
          , CAST(a.sure_date AS DATE)
  UNION ALL
  SELECT
              a.depot_id
            , CAST(a.sure_date AS DATE) AS bill_date
            , '' AS outdepotplan_count
            , '' AS outdepotplan_nums
            , COUNT ( DISTINCT c.id ) AS outdepotplan_box_count
            , SUM ( d.nums ) AS outdepotplan_box_nums
  FROM
              u_outdepotplan a ( NOLOCK )
  LEFT JOIN   dbo.u_tmbox c ( NOLOCK ) ON a.id = c.cz_id
  INNER JOIN  dbo.u_tmboxsub d ( NOLOCK ) ON c.id = d.code
  WHERE
              EXISTS ( SELECT 1 FROM #dpt t1 WHERE t1.id = a.depot_id )
              AND a.sure_date
              BETWEEN @filter_begdate AND @filter_enddate
  GROUP BY
              a.depot_id
            , CAST(a.sure_date AS DATE)
) a
GROUP BY
      a.depot_id
    , a.bill_date
;

--退厂单
IF object_id ( 'tempdb.dbo.#outdepottmbox' ) <> 0
  DROP TABLE #outdepottmbox
  ;

SELECT
      depot_id
    , bill_date
    , SUM ( outdepot_count ) AS outdepot_count
    , SUM ( outdepot_nums ) AS outdepot_nums
    , SUM ( outdepot_box_count ) AS outdepot_box_count
    , SUM ( outdepot_box_nums ) AS outdepot_box_nums
INTO
      #outdepottmbox
FROM  (
  SELECT
            a.depot_id
          , CAST(a.sure_date AS DATE) AS bill_date
          , COUNT ( DISTINCT a.id ) AS outdepot_count
          , SUM ( b.nums ) AS outdepot_nums
          , '' AS outdepot_box_count
          , '' AS outdepot_box_nums
  FROM
            dbo.u_outdepot a ( NOLOCK )
  LEFT JOIN dbo.u_outdepotsub b ( NOLOCK ) ON a.id = b.code
  WHERE
            EXISTS ( SELECT 1 FROM #dpt t1 WHERE t1.id = a.depot_id )
            AND a.sure_date
            BETWEEN @filter_begdate AND @filter_enddate
  GROUP BY
            a.depot_id
          , CAST(a.sure_date AS DATE)
  UNION ALL
  SELECT
              a.depot_id
            , CAST(a.sure_date AS DATE) AS bill_date
            , '' AS outdepot_count
            , '' AS outdepot_nums
            , COUNT ( DISTINCT c.id ) AS outdepot_box_count
            , SUM ( d.nums ) AS outdepot_box_nums
  FROM
              u_outdepot a ( NOLOCK )
  LEFT JOIN   dbo.u_tmbox c ( NOLOCK ) ON a.id = c.cz_id
  INNER JOIN  dbo.u_tmboxsub d ( NOLOCK ) ON c.id = d.code
  WHERE
              EXISTS ( SELECT 1 FROM #dpt t1 WHERE t1.id = a.depot_id )
              AND a.sure_date
              BETWEEN @filter_begdate AND @filter_enddate
  GROUP BY
              a.depot_id
            , CAST(a.sure_date AS DATE)
) a
GROUP BY
      a.depot_id
    , a.bill_date
;

--发货
IF object_id ( 'tempdb.dbo.#selltmbox' ) <> 0
  DROP TABLE #selltmbox
  ;

SELECT
      depot_id
    , bill_date
    , SUM ( sellpick_tz_count ) AS sellpick_tz_count
    , SUM ( sellpick_tz_nums ) AS sellpick_tz_nums
    , SUM ( sellpick_count ) AS sellpick_count
    , SUM ( pick_box_count ) AS pick_box_count
    , SUM ( sellpick_nums ) AS sellpick_nums
INTO
      #selltmbox
FROM  (
  SELECT
              a.setdepot_id AS depot_id
            , CAST(b.tz_date AS DATE) AS bill_date
            , COUNT ( b.code ) AS sellpick_tz_count
            , SUM ( b.box_nums ) AS sellpick_tz_nums
            , '' AS sellpick_count
            , '' AS pick_box_count
            , '' AS sellpick_nums
  FROM
              dbo.u_sell a ( NOLOCK )
  INNER JOIN  dbo.u_sellpick b ( NOLOCK ) ON a.id = b.code
  WHERE
              EXISTS ( SELECT 1 FROM #dpt t1 WHERE t1.id = a.setdepot_id )
              AND a.bypick = 1
              AND b.tz_date
              BETWEEN @filter_begdate AND @filter_enddate
  GROUP BY
              a.setdepot_id
            , CAST(b.tz_date AS DATE)
  UNION ALL
  SELECT
              a.setdepot_id AS depot_id
            , CAST(a.sure_date AS DATE) AS bill_date
            , '' AS sellpick_tz_count
            , '' AS sellpick_tz_nums
            , COUNT ( b.code ) AS sellpick_count
            , '' AS pick_box_count
            , '' AS sellpick_nums
  FROM
              dbo.u_sell a ( NOLOCK )
  INNER JOIN  dbo.u_sellpick b ( NOLOCK ) ON a.id = b.code
  WHERE
              EXISTS ( SELECT 1 FROM #dpt t1 WHERE t1.id = a.setdepot_id )
              AND a.bypick = 1
              AND a.sure_date
              BETWEEN @filter_begdate AND @filter_enddate
  GROUP BY
              a.setdepot_id
            , CAST(a.sure_date AS DATE)
  UNION ALL
  SELECT
              a.setdepot_id AS depot_id
            , CAST(a.sure_date AS DATE) AS bill_date
            , '' AS sellpick_tz_count
            , '' AS sellpick_tz_nums
            , '' AS sellpick_count
            , COUNT ( b.id ) AS pick_box_count
            , SUM ( b.znums ) AS sellpick_nums
  FROM
              dbo.u_sell a ( NOLOCK )
  INNER JOIN  dbo.u_tmbox b ( NOLOCK ) ON a.id = b.cz_id
  WHERE
              EXISTS ( SELECT 1 FROM #dpt t1 WHERE t1.id = a.setdepot_id )
              AND a.bypick = 1
              AND a.sure_date
              BETWEEN @filter_begdate AND @filter_enddate
  GROUP BY
              a.setdepot_id
            , CAST(a.sure_date AS DATE)
) a
GROUP BY
      a.depot_id
    , a.bill_date
;

--物流发货确认
IF object_id ( 'tempdb.dbo.#expresstmbox' ) <> 0
  DROP TABLE #expresstmbox
  ;

SELECT
            c.depot_id
          , CAST(a.set_date AS DATE) AS bill_date
          , COUNT ( DISTINCT a.id ) AS logistics_count
          , COUNT ( DISTINCT b.id ) AS logistics_box_count
          , SUM ( c.znums ) AS logistics_box_nums
INTO
            #expresstmbox
FROM
            u_express a ( NOLOCK )
INNER JOIN  u_expressub b ( NOLOCK ) ON a.id = b.code
INNER JOIN  dbo.u_tmbox c ( NOLOCK ) ON c.code = b.tm_code
WHERE
            EXISTS ( SELECT 1 FROM #dpt t1 WHERE t1.id = c.depot_id )
            AND a.set_date
            BETWEEN @filter_begdate AND @filter_enddate
GROUP BY
            c.depot_id
          , CAST(a.set_date AS DATE)
;

--退货发货
IF object_id ( 'tempdb.dbo.#outindentsettmbox' ) <> 0
  DROP TABLE #outindentsettmbox
  ;

SELECT
            a.depot_id
          , CAST(a.sure_date AS DATE) AS bill_date
          , COUNT ( DISTINCT a.id ) AS outindentset_count
          , SUM ( b.nums ) AS outindentset_nums
          , COUNT ( DISTINCT c.id ) AS outindentset_box_count
          , SUM ( c.znums ) AS outindentset_box_nums
INTO
            #outindentsettmbox
FROM
            dbo.u_outindentset a ( NOLOCK )
INNER JOIN  dbo.u_outindentsetsub b ( NOLOCK ) ON a.id = b.code
INNER JOIN  dbo.u_tmbox c ( NOLOCK ) ON c.cz_id = a.id
WHERE
            EXISTS ( SELECT 1 FROM #dpt t1 WHERE t1.id = a.depot_id )
            AND a.sure_date
            BETWEEN @filter_begdate AND @filter_enddate
GROUP BY
            a.depot_id
          , CAST(a.sure_date AS DATE)
;

--调拨通知
IF object_id ( 'tempdb.dbo.#moveplantmbox' ) <> 0
  DROP TABLE #moveplantmbox
  ;

SELECT
            a.depot_id
          , CAST(a.sure_date AS DATE) AS bill_date
          , COUNT ( DISTINCT a.id ) AS moveplan_count
INTO
            #moveplantmbox
FROM
            dbo.u_moveplan a ( NOLOCK )
INNER JOIN  dbo.u_moveplansub b ( NOLOCK ) ON a.id = b.code
WHERE
            EXISTS ( SELECT 1 FROM #dpt t1 WHERE t1.id = a.depot_id )
            AND a.sure_date
            BETWEEN @filter_begdate AND @filter_enddate
GROUP BY
            a.depot_id
          , CAST(a.sure_date AS DATE)
;

--调拨发货
IF object_id ( 'tempdb.dbo.#movetmbox' ) <> 0
  DROP TABLE #movetmbox
  ;

SELECT
            a.depot_id
          , CAST(a.sure_date AS DATE) AS bill_date
          , COUNT ( DISTINCT a.id ) AS move_count
          , SUM ( b.nums ) AS move_nums
          , COUNT ( DISTINCT c.id ) AS move_box_count
          , SUM ( c.znums ) AS move_box_nums
INTO
            #movetmbox
FROM
            dbo.u_move a ( NOLOCK )
INNER JOIN  ( SELECT code, SUM ( nums ) AS nums FROM dbo.u_movesub ( NOLOCK ) GROUP BY code ) b ON a.id = b.code
INNER JOIN  dbo.u_tmbox c ( NOLOCK ) ON c.cz_id = a.id
WHERE
            EXISTS ( SELECT 1 FROM #dpt t1 WHERE t1.id = a.depot_id )
            AND a.sure_date
            BETWEEN @filter_begdate AND @filter_enddate
GROUP BY
            a.depot_id
          , CAST(a.sure_date AS DATE)
;

--调拨收货
IF object_id ( 'tempdb.dbo.#getmovetmbox' ) <> 0
  DROP TABLE #getmovetmbox
  ;

SELECT
            a.depot_id
          , CAST(a.getsure_date AS DATE) AS bill_date
          , COUNT ( DISTINCT a.id ) AS getmove_count
          , SUM ( b.nums ) AS getmove_nums
          , COUNT ( DISTINCT c.id ) AS getmove_box_count
          , SUM ( c.znums ) AS getmove_box_nums
INTO
            #getmovetmbox
FROM
            dbo.u_move a ( NOLOCK )
INNER JOIN  ( SELECT code, SUM ( nums ) AS nums FROM dbo.u_movesub ( NOLOCK ) GROUP BY code ) b ON a.id = b.code
INNER JOIN  dbo.u_tmbox c ( NOLOCK ) ON c.cz_id = a.id
WHERE
            EXISTS ( SELECT 1 FROM #dpt t1 WHERE t1.id = a.depot_id )
            AND a.getsure_date
            BETWEEN @filter_begdate AND @filter_enddate
GROUP BY
            a.depot_id
          , CAST(a.getsure_date AS DATE)
;

--盘点单
IF object_id ( 'tempdb.dbo.#inventorytmbox' ) <> 0
  DROP TABLE #inventorytmbox
  ;

SELECT
            a.depot_id
          , CAST(a.sure_date AS DATE) AS bill_date
          , COUNT ( DISTINCT a.id ) AS inventory_count
          , SUM ( b.nums ) AS inventory_nums
          , COUNT ( DISTINCT c.id ) AS inventory_box_count
          , SUM ( c.znums ) AS inventory_box_nums
INTO
            #inventorytmbox
FROM
            dbo.u_inventory a ( NOLOCK )
INNER JOIN  ( SELECT code, SUM ( nums ) AS nums FROM dbo.u_inventorysub ( NOLOCK ) GROUP BY code ) b ON a.id = b.code
INNER JOIN  dbo.u_tmbox c ( NOLOCK ) ON c.cz_id = a.id
WHERE
            EXISTS ( SELECT 1 FROM #dpt t1 WHERE t1.id = a.depot_id )
            AND a.d_type IN ( 0, 1 )
            AND a.sure_date
            BETWEEN @filter_begdate AND @filter_enddate
GROUP BY
            a.depot_id
          , CAST(a.sure_date AS DATE)
;

--款式库存调整单
IF object_id ( 'tempdb.dbo.#stylestocktztmbox' ) <> 0
  DROP TABLE #stylestocktztmbox
  ;

SELECT
            a.depot_id
          , CAST(a.sure_date AS DATE) AS bill_date
          , COUNT ( DISTINCT a.id ) AS stylestocktz_count
          , SUM ( b.nums ) AS stylestocktz_nums
          , COUNT ( DISTINCT c.id ) AS stylestocktz_box_count
          , SUM ( c.znums ) AS stylestocktz_box_nums
INTO
            #stylestocktztmbox
FROM
            dbo.u_inventory a ( NOLOCK )
INNER JOIN  ( SELECT code, SUM ( nums ) AS nums FROM dbo.u_inventorysub ( NOLOCK ) GROUP BY code ) b ON a.id = b.code
INNER JOIN  dbo.u_tmbox c ( NOLOCK ) ON c.cz_id = a.id
WHERE
            EXISTS ( SELECT 1 FROM #dpt t1 WHERE t1.id = a.depot_id )
            AND a.d_type = '5'
            AND a.sure_date
            BETWEEN @filter_begdate AND @filter_enddate
GROUP BY
            a.depot_id
          , CAST(a.sure_date AS DATE)
;

--库存调整单
IF object_id ( 'tempdb.dbo.#stocktztmbox' ) <> 0
  DROP TABLE #stocktztmbox
  ;

SELECT
            a.depot_id
          , CAST(a.sure_date AS DATE) AS bill_date
          , COUNT ( DISTINCT a.id ) AS stocktz_count
          , SUM ( b.nums ) AS stocktz_nums
          , COUNT ( DISTINCT c.id ) AS stocktz_box_count
          , SUM ( c.znums ) AS stocktz_box_nums
INTO
            #stocktztmbox
FROM
            dbo.u_inventory a ( NOLOCK )
INNER JOIN  ( SELECT code, SUM ( nums ) AS nums FROM dbo.u_inventorysub ( NOLOCK ) GROUP BY code ) b ON a.id = b.code
INNER JOIN  dbo.u_tmbox c ( NOLOCK ) ON c.cz_id = a.id
WHERE
            EXISTS ( SELECT 1 FROM #dpt t1 WHERE t1.id = a.depot_id )
            AND a.d_type = '3'
            AND a.sure_date
            BETWEEN @filter_begdate AND @filter_enddate
GROUP BY
            a.depot_id
          , CAST(a.sure_date AS DATE)
;

IF object_id ( 'tempdb.dbo.#daydatetime' ) <> 0
  DROP TABLE #daydatetime
  ;

SELECT  DISTINCT
        a.bill_date
      , a.depot_id
INTO
        #daydatetime
FROM    (
  SELECT
    bill_date
  , '' AS depot_id
  FROM
    #styletmbox
  UNION ALL
  SELECT
    bill_date
  , depot_id
  FROM
    #selltmbox
  UNION ALL
  SELECT
    bill_date
  , depot_id
  FROM
    #indepottmbox
  UNION ALL
  SELECT
    bill_date
  , depot_id
  FROM
    #outdepotplantmbox
  UNION ALL
  SELECT
    bill_date
  , depot_id
  FROM
    #outdepottmbox
  UNION ALL
  SELECT
    bill_date
  , depot_id
  FROM
    #stocktztmbox
  UNION ALL
  SELECT
    bill_date
  , depot_id
  FROM
    #stylestocktztmbox
  UNION ALL
  SELECT
    bill_date
  , depot_id
  FROM
    #inventorytmbox
  UNION ALL
  SELECT
    bill_date
  , depot_id
  FROM
    #moveplantmbox
  UNION ALL
  SELECT
    bill_date
  , depot_id
  FROM
    #movetmbox
  UNION ALL
  SELECT
    bill_date
  , depot_id
  FROM
    #getmovetmbox
  UNION ALL
  SELECT
    bill_date
  , depot_id
  FROM
    #expresstmbox
) a
WHERE
        ISNULL ( depot_id, '' ) != ''
;

IF Object_ID ( 'tempdb..#rsdata' ) <> 0
  DROP TABLE #rsdata
  ;

SELECT
            ROW_NUMBER () OVER ( ORDER BY a.bill_date, a.depot_id DESC ) AS system_xuhao
          , a.bill_date
          , a.depot_id
          , b.style_box_count
          , b.style_box_nums
          , c.sellpick_tz_count
          , c.sellpick_tz_nums
          , c.sellpick_count
          , c.pick_box_count
          , c.sellpick_nums
          , CASE ISNULL ( c.sellpick_tz_count, 0 )
              WHEN 0 THEN 0
              ELSE CONVERT ( NUMERIC(10, 2), ISNULL ( c.sellpick_count, 0 )) / c.sellpick_tz_count
            END * 100 AS sell_comp_rate
          , CASE ISNULL ( c.sellpick_count, 0 )
              WHEN 0 THEN 0
              ELSE CONVERT ( NUMERIC(10, 2), ISNULL ( m.logistics_count, 0 )) / c.sellpick_count
            END * 100 AS logis_comp_rate
          , d.indepot_count
          , d.indepot_nums
          , d.indepot_box_count
          , d.indepot_box_nums
          , e.outdepotplan_count
          , e.outdepotplan_nums
          , e.outdepotplan_box_count
          , e.outdepotplan_box_nums
          , f.outdepot_count
          , f.outdepot_nums
          , f.outdepot_box_count
          , f.outdepot_box_nums
          , CASE ISNULL ( f.outdepot_count, 0 )
              WHEN 0 THEN 0
              ELSE CONVERT ( NUMERIC(10, 2), e.outdepotplan_count ) / f.outdepot_count
            END * 100 AS out_complete_rate
          , g.stocktz_count
          , g.stocktz_box_count
          , g.stocktz_box_nums
          , h.stylestocktz_count
          , h.stylestocktz_box_count
          , h.stylestocktz_box_nums
          , i.inventory_count
          , i.inventory_box_count
          , i.inventory_box_nums
          , j.moveplan_count
          , k.move_count
          , k.move_box_count
          , k.move_box_nums
          , l.getmove_count
          , l.getmove_box_count
          , l.getmove_box_nums
          , m.logistics_count
          , m.logistics_box_count
          , m.logistics_box_nums
          , n.depotid
          , n.s_name AS depot_name
INTO
            #rsdata
FROM
            #daydatetime a
LEFT JOIN   #styletmbox b ON b.bill_date = a.bill_date
LEFT JOIN   #selltmbox c ON c.bill_date = a.bill_date
                            AND c.depot_id = a.depot_id
LEFT JOIN   #indepottmbox d ON d.bill_date = a.bill_date
                               AND d.depot_id = a.depot_id
LEFT JOIN   #outdepotplantmbox e ON e.bill_date = a.bill_date
                                    AND e.depot_id = a.depot_id
LEFT JOIN   #outdepottmbox f ON f.bill_date = a.bill_date
                                AND f.depot_id = a.depot_id
LEFT JOIN   #stocktztmbox g ON g.bill_date = a.bill_date
                               AND g.depot_id = a.depot_id
LEFT JOIN   #stylestocktztmbox h ON h.bill_date = a.bill_date
                                    AND h.depot_id = a.depot_id
LEFT JOIN   #inventorytmbox i ON i.bill_date = a.bill_date
                                 AND i.depot_id = a.depot_id
LEFT JOIN   #moveplantmbox j ON j.bill_date = a.bill_date
                                AND j.depot_id = a.depot_id
LEFT JOIN   #movetmbox k ON k.bill_date = a.bill_date
                            AND k.depot_id = a.depot_id
LEFT JOIN   #getmovetmbox l ON l.bill_date = a.bill_date
                               AND l.depot_id = a.depot_id
LEFT JOIN   #expresstmbox m ON m.bill_date = a.bill_date
                               AND m.depot_id = a.depot_id
INNER JOIN  dbo.b_depot n ( NOLOCK ) ON n.id = a.depot_id
ORDER BY
            a.bill_date
          , a.depot_id DESC
;

WITH
  ddd
AS (
  SELECT
            CASE
              WHEN ISNULL ( SUM ( c.sellpick_tz_count ), 0 ) = 0 THEN 0
              ELSE CONVERT ( NUMERIC(10, 2), SUM ( c.sellpick_count )) / SUM ( c.sellpick_tz_count )
            END * 100 AS sell_comp_rate
          , CASE
              WHEN ISNULL ( SUM ( c.sellpick_count ), 0 ) = 0 THEN 0
              ELSE CONVERT ( NUMERIC(10, 2), SUM ( m.logistics_count )) / SUM ( c.sellpick_count )
            END * 100 AS logis_comp_rate
          , CASE
              WHEN ISNULL ( SUM ( f.outdepot_count ), 0 ) = 0 THEN 0
              ELSE
                CONVERT ( NUMERIC(10, 2), ISNULL ( SUM ( e.outdepotplan_count ), 0 )) / ISNULL ( SUM ( f.outdepot_count ), 0 )
            END * 100 AS out_complete_rate
  FROM
            #daydatetime a
  LEFT JOIN #selltmbox c ON c.bill_date = a.bill_date
                            AND c.depot_id = a.depot_id
  LEFT JOIN #outdepotplantmbox e ON e.bill_date = a.bill_date
                                    AND e.depot_id = a.depot_id
  LEFT JOIN #outdepottmbox f ON f.bill_date = a.bill_date
                                AND f.depot_id = a.depot_id
  LEFT JOIN #expresstmbox m ON m.bill_date = a.bill_date
                               AND m.depot_id = a.depot_id
)
INSERT INTO
  #rsdata
  SELECT
    COUNT ( system_xuhao )
  , NULL
  , ''
  , ''
  , ''
  , SUM ( sellpick_tz_count )
  , SUM ( sellpick_tz_nums )
  , SUM ( sellpick_count )
  , SUM ( pick_box_count )
  , SUM ( sellpick_nums )
  , ( SELECT  TOP 1 ddd.sell_comp_rate FROM ddd )
  , ( SELECT  TOP 1 ddd.logis_comp_rate FROM ddd )
  , SUM ( indepot_count )
  , SUM ( indepot_nums )
  , SUM ( indepot_box_count )
  , SUM ( indepot_box_nums )
  , SUM ( outdepotplan_count )
  , SUM ( outdepotplan_nums )
  , SUM ( outdepotplan_box_count )
  , SUM ( outdepotplan_box_nums )
  , SUM ( outdepot_count )
  , SUM ( outdepot_nums )
  , SUM ( outdepot_box_count )
  , SUM ( outdepot_box_nums )
  , ( SELECT  TOP 1 ddd.out_complete_rate FROM ddd )
  , SUM ( stocktz_count )
  , SUM ( stocktz_box_count )
  , SUM ( stocktz_box_nums )
  , SUM ( stylestocktz_count )
  , SUM ( stylestocktz_box_count )
  , SUM ( stylestocktz_box_nums )
  , SUM ( inventory_count )
  , SUM ( inventory_box_count )
  , SUM ( inventory_box_nums )
  , NULL
  , SUM ( move_count )
  , SUM ( move_box_count )
  , SUM ( move_box_nums )
  , SUM ( getmove_count )
  , SUM ( getmove_box_count )
  , SUM ( getmove_box_nums )
  , SUM ( logistics_count )
  , SUM ( logistics_box_count )
  , SUM ( logistics_box_nums )
  , '合计'
  , ''
  FROM
    #rsdata
;

SELECT  * INTO @@temptable FROM #rsdata ORDER BY system_xuhao
;
");
            #endregion

            // The property names of the anonymous object match @filter_begdate and @filter_enddate
            // in the script. Each staging query keeps rows whose own date column lies BETWEEN
            // these two values, with both ends included, and only afterwards buckets them with
            // CAST AS DATE. Pick notices use tz_date, received moves use getsure_date, logistics
            // confirmations use set_date, style boxes use cr_date, and the rest use sure_date. A
            // single u_move row can therefore count on its sending day in #movetmbox and on its
            // receiving day in #getmovetmbox.
            builder.Execute(new {
                filter_begdate = p.Get("filter_begdate").Value
                , filter_enddate = p.Get("filter_enddate").Value
            });


            // Returns only the builder's TableName. The script ends with a SELECT INTO from
            // #rsdata ordered by system_xuhao. In that data the totals row sums each count column
            // over the detail rows and takes its three rates from ddd. It has system_xuhao equal
            // to the number of detail rows, NULL in bill_date and moveplan_count, empty strings in
            // depot_id and the style box columns, and '合计' in depotid.
            return builder.TableName;
        }
    }
}
