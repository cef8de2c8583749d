/*
 * Builds stock in-and-out reports per depot and SKU (opening stock, each kind of movement and
 * closing stock) and returns the name of the table that holds the result. GetRepot reads the bill
 * header and detail tables directly, turns every line of a confirmed bill into a row carrying one
 * signed quantity, and aggregates everything in a single statement. GetRepot1 reads
 * b_stock_records instead. It stages rows per business type into #tmp1 at a chosen summary level,
 * copies them into the result table with a sequence number xuhao, and then walks that table row by
 * row to fill running balances. Both read #dpt and #sty, which the depot and style helper calls
 * prepare before the report SQL is executed, and neither method keeps state between calls.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ExtReport.DataAccess
{
    /// <summary>
    /// Has no fields, so every call stands alone and shares nothing but the database passed in. The
    /// two methods leave tables of different shape. GetRepot names columns such as depot_code,
    /// bill_code and stdepot_code. GetRepot1 adds xuhao and uses depotid, stdepotid and comment. A
    /// caller reading the returned table must therefore know which method built it.
    /// </summary>
    public class DADayJXCReport
    {

        /// <summary>
        /// Builds the per-bill movement report from the bill tables themselves and returns the name
        /// of the result table. Quantities are signed in jxc_nums: an inflow adds and an outflow
        /// such as a shipment, transfer out, return or sale subtracts. Stocktake rows carry their
        /// own sign.
        /// </summary>
        public string GetRepot(DbReport db, CloudParamEntity param)
        {
            // One builder per call. The restriction helpers, the appended SQL and Execute all go
            // through it, and its TableName is the value this method returns at the end.
            var sql = new SqlBuilderEntity(db);

            // The depot restriction comes from a different helper depending on user type. Either
            // way it must fill #dpt before the SQL below uses it.
            if (param.UserType == EnumUserType.Dpt)
            {
                // Dpt users are restricted by AddPowerDepot2 here, while GetRepot1 uses
                // AddDptUserDepot for the same user type. The report reaches #dpt through an INNER
                // JOIN on main.depot_id, so a depot missing from #dpt loses all its rows,
                // including its opening and closing balances.
                sql.AddPowerDepot2(param);
            }
            else
            {
                // All other user types go through AddPowerDepot, as in GetRepot1. For the
                // shipment, transfer-out, cross-region and return-shipment branches, main.depot_id
                // is the bill's setdepot_id, the depot whose stock falls, so the restriction
                // applies to the side that loses stock in that row. The zt and kp totals only
                // reach the result through rows of main joined on the same depot and SKU, so they
                // follow this restriction as well.
                sql.AddPowerDepot(param);
            }
            // #sty is reached through the SKU's style_id, so a SKU whose style is not in #sty
            // drops out of every column. In the query that follows, the stocktake branch picks its
            // quantity by d_type. Values 0 to 2 and NULL take b.dnums, 3 and 5 take b.nums, and
            // any other value falls back to b.dnums. That same choice feeds nums, pc_nums and
            // jxc_nums, so the row keeps whatever sign the chosen column holds.
            sql.AddPowerStyle(param);

            // Each UNION ALL branch must give the same columns in the same order. Exactly one
            // *_nums column carries b.nums, and the rest are NULL, so the outer sums pick out one
            // business type each. Receipt branches take getsure_date and get_sure, so goods count
            // at the receiving depot only once they are received.
            sql.Append(@"
WITH
  main
AS (
  SELECT
    CAST(1 AS INT) AS formtype
  , CAST('商品入库' AS VARCHAR(20)) AS form_name
  , a.id AS bill_id
  , a.sure_date
  , CAST(a.sure_date AS DATE) AS sure_date2
  , a.depot_id
  , a.supplier_id
  , '' AS st_depot
  , b.clothing_id
  , a.code
  , a.bill
  , a.selltype
  , b.nums
  , b.nums AS rk_nums
  , CAST(NULL AS INT) AS tc_nums
  , CAST(NULL AS INT) AS fc_nums
  , CAST(NULL AS INT) AS fs_nums
  , CAST(NULL AS INT) AS mf_nums
  , CAST(NULL AS INT) AS ms_nums
  , CAST(NULL AS INT) AS kf_nums
  , CAST(NULL AS INT) AS ks_nums
  , CAST(NULL AS INT) AS ls_nums
  , CAST(NULL AS INT) AS pc_nums
  , CAST(NULL AS INT) AS tf_nums
  , CAST(NULL AS INT) AS ts_nums
  , b.nums AS jxc_nums
  , b.j_cost
  , b.j_price
  , b.x_price
  , b.discount
  , b.s_price
  FROM
    dbo.u_indepot ( NOLOCK ) a
  , u_indepotsub ( NOLOCK ) b
  WHERE
    a.id = b.code
    AND a.sure > 0
  UNION ALL
  SELECT
    CAST(2 AS INT) AS formtype
  , CAST('商品退厂' AS VARCHAR(20)) AS form_name
  , a.id AS bill_id
  , a.sure_date
  , CAST(a.sure_date AS DATE) AS sure_date2
  , a.depot_id
  , a.supplier_id
  , '' AS st_depot
  , b.clothing_id
  , a.code
  , a.bill
  , a.selltype
  , b.nums
  , CAST(NULL AS INT) AS rk_nums
  , b.nums AS tc_nums
  , CAST(NULL AS INT) AS fc_nums
  , CAST(NULL AS INT) AS fs_nums
  , CAST(NULL AS INT) AS mf_nums
  , CAST(NULL AS INT) AS ms_nums
  , CAST(NULL AS INT) AS kf_nums
  , CAST(NULL AS INT) AS ks_nums
  , CAST(NULL AS INT) AS ls_nums
  , CAST(NULL AS INT) AS pc_nums
  , CAST(NULL AS INT) AS tf_nums
  , CAST(NULL AS INT) AS ts_nums
  , -1 * b.nums AS jxc_nums
  , b.j_cost
  , b.j_price
  , b.x_price
  , b.discount
  , b.s_price
  FROM
    dbo.u_outdepot ( NOLOCK ) a
  , u_outdepotsub ( NOLOCK ) b
  WHERE
    a.id = b.code
    AND a.sure > 0
  UNION ALL
  SELECT
    CAST(4 AS INT) AS formtype
  , CAST('商品发货' AS VARCHAR(20)) AS form_name
  , a.id AS bill_id
  , a.sure_date
  , CAST(a.sure_date AS DATE) AS sure_date2
  , a.setdepot_id AS depot_id
  , '' AS supplier_id
  , a.depot_id AS st_depot
  , b.clothing_id
  , a.code
  , a.bill
  , a.selltype
  , b.nums
  , CAST(NULL AS INT) AS rk_nums
  , CAST(NULL AS INT) AS tc_nums
  , b.nums AS fc_nums
  , CAST(NULL AS INT) AS fs_nums
  , CAST(NULL AS INT) AS mf_nums
  , CAST(NULL AS INT) AS ms_nums
  , CAST(NULL AS INT) AS kf_nums
  , CAST(NULL AS INT) AS ks_nums
  , CAST(NULL AS INT) AS ls_nums
  , CAST(NULL AS INT) AS pc_nums
  , CAST(NULL AS INT) AS tf_nums
  , CAST(NULL AS INT) AS ts_nums
  , -1 * b.nums AS jxc_nums
  , b.j_cost
  , b.j_price
  , b.x_price
  , b.discount
  , b.s_price
  FROM
    dbo.u_sell ( NOLOCK ) a
  , dbo.u_sellsub ( NOLOCK ) b
  WHERE
    a.id = b.code
    AND a.sure > 0
  UNION ALL
  SELECT
    CAST(5 AS INT) AS formtype
  , CAST('发货收货' AS VARCHAR(20)) AS form_name
  , a.id AS bill_id
  , a.getsure_date sure_date
  , CAST(a.getsure_date AS DATE) AS sure_date2
  , a.depot_id
  , '' AS supplier_id
  , a.setdepot_id AS st_depot
  , b.clothing_id
  , a.code
  , a.bill
  , a.selltype
  , b.nums
  , CAST(NULL AS INT) AS rk_nums
  , CAST(NULL AS INT) AS tc_nums
  , CAST(NULL AS INT) AS fc_nums
  , b.nums AS fs_nums
  , CAST(NULL AS INT) AS mf_nums
  , CAST(NULL AS INT) AS ms_nums
  , CAST(NULL AS INT) AS kf_nums
  , CAST(NULL AS INT) AS ks_nums
  , CAST(NULL AS INT) AS ls_nums
  , CAST(NULL AS INT) AS pc_nums
  , CAST(NULL AS INT) AS tf_nums
  , CAST(NULL AS INT) AS ts_nums
  , b.nums AS jxc_nums
  , b.j_cost
  , b.j_price
  , b.x_price
  , b.discount
  , b.s_price
  FROM
    dbo.u_sell ( NOLOCK ) a
  , dbo.u_sellsub ( NOLOCK ) b
  WHERE
    a.id = b.code
    AND a.get_sure > 0
  UNION ALL
  SELECT
    CAST(6 AS INT) AS formtype
  , CAST('调拨发货' AS VARCHAR(20)) AS form_name
  , a.id AS bill_id
  , a.sure_date
  , CAST(a.sure_date AS DATE) AS sure_date2
  , a.setdepot_id AS depot_id
  , '' AS supplier_id
  , a.depot_id AS st_depot
  , b.clothing_id
  , a.code
  , a.bill
  , a.selltype
  , b.nums
  , CAST(NULL AS INT) AS rk_nums
  , CAST(NULL AS INT) AS tc_nums
  , CAST(NULL AS INT) AS fc_nums
  , CAST(NULL AS INT) AS fs_nums
  , b.nums AS mf_nums
  , CAST(NULL AS INT) AS ms_nums
  , CAST(NULL AS INT) AS kf_nums
  , CAST(NULL AS INT) AS ks_nums
  , CAST(NULL AS INT) AS ls_nums
  , CAST(NULL AS INT) AS pc_nums
  , CAST(NULL AS INT) AS tf_nums
  , CAST(NULL AS INT) AS ts_nums
  , -1 * b.nums AS jxc_nums
  , b.j_cost
  , b.j_price
  , b.x_price
  , b.discount
  , b.s_price
  FROM
    dbo.u_move ( NOLOCK ) a
  , dbo.u_movesub ( NOLOCK ) b
  WHERE
    a.id = b.code
    AND a.sure > 0
  UNION ALL
  SELECT
    CAST(7 AS INT) AS formtype
  , CAST('调拨收货' AS VARCHAR(20)) AS form_name
  , a.id AS bill_id
  , a.getsure_date sure_date
  , CAST(a.getsure_date AS DATE) AS sure_date2
  , a.depot_id
  , '' AS supplier_id
  , a.setdepot_id AS st_depot
  , b.clothing_id
  , a.code
  , a.bill
  , a.selltype
  , b.nums
  , CAST(NULL AS INT) AS rk_nums
  , CAST(NULL AS INT) AS tc_nums
  , CAST(NULL AS INT) AS fc_nums
  , CAST(NULL AS INT) AS fs_nums
  , CAST(NULL AS INT) AS mf_nums
  , b.nums AS ms_nums
  , CAST(NULL AS INT) AS kf_nums
  , CAST(NULL AS INT) AS ks_nums
  , CAST(NULL AS INT) AS ls_nums
  , CAST(NULL AS INT) AS pc_nums
  , CAST(NULL AS INT) AS tf_nums
  , CAST(NULL AS INT) AS ts_nums
  , b.nums AS jxc_nums
  , b.j_cost
  , b.j_price
  , b.x_price
  , b.discount
  , b.s_price
  FROM
    dbo.u_move ( NOLOCK ) a
  , dbo.u_movesub ( NOLOCK ) b
  WHERE
    a.id = b.code
    AND a.get_sure > 0
  UNION ALL
  SELECT
    CAST(8 AS INT) AS formtype
  , CAST('跨区发货' AS VARCHAR(20)) AS form_name
  , a.id AS bill_id
  , a.sure_date
  , CAST(a.sure_date AS DATE) AS sure_date2
  , a.setdepot_id AS depot_id
  , '' AS supplier_id
  , a.depot_id AS st_depot
  , b.clothing_id
  , a.code
  , a.bill
  , a.selltype
  , b.nums
  , CAST(NULL AS INT) AS rk_nums
  , CAST(NULL AS INT) AS tc_nums
  , CAST(NULL AS INT) AS fc_nums
  , CAST(NULL AS INT) AS fs_nums
  , CAST(NULL AS INT) AS mf_nums
  , CAST(NULL AS INT) AS ms_nums
  , b.nums AS kf_nums
  , CAST(NULL AS INT) AS ks_nums
  , CAST(NULL AS INT) AS ls_nums
  , CAST(NULL AS INT) AS pc_nums
  , CAST(NULL AS INT) AS tf_nums
  , CAST(NULL AS INT) AS ts_nums
  , -1 * b.nums AS jxc_nums
  , b.j_cost
  , b.j_price
  , b.x_price
  , b.discount
  , b.s_price
  FROM
    dbo.u_msell ( NOLOCK ) a
  , dbo.u_msellsub ( NOLOCK ) b
  WHERE
    a.id = b.code
    AND a.sure > 0
  UNION ALL
  SELECT
    CAST(9 AS INT) AS formtype
  , CAST('跨区收货' AS VARCHAR(20)) AS form_name
  , a.id AS bill_id
  , a.getsure_date sure_date
  , CAST(a.getsure_date AS DATE) AS sure_date2
  , a.depot_id AS depot_id
  , '' AS supplier_id
  , a.setdepot_id AS st_depot
  , b.clothing_id
  , a.code
  , a.bill
  , a.selltype
  , b.nums
  , CAST(NULL AS INT) AS rk_nums
  , CAST(NULL AS INT) AS tc_nums
  , CAST(NULL AS INT) AS fc_nums
  , CAST(NULL AS INT) AS fs_nums
  , CAST(NULL AS INT) AS mf_nums
  , CAST(NULL AS INT) AS ms_nums
  , CAST(NULL AS INT) AS kf_nums
  , b.nums AS ks_nums
  , CAST(NULL AS INT) AS ls_nums
  , CAST(NULL AS INT) AS pc_nums
  , CAST(NULL AS INT) AS tf_nums
  , CAST(NULL AS INT) AS ts_nums
  , b.nums AS jxc_nums
  , b.j_cost
  , b.j_price
  , b.x_price
  , b.discount
  , b.s_price
  FROM
    dbo.u_msell ( NOLOCK ) a
  , dbo.u_msellsub ( NOLOCK ) b
  WHERE
    a.id = b.code
    AND a.get_sure > 0
  UNION ALL
  SELECT
    CAST(10 AS INT) AS formtype
  , CAST('退货发货' AS VARCHAR(20)) AS form_name
  , a.id AS bill_id
  , a.sure_date
  , CAST(a.sure_date AS DATE) AS sure_date2
  , a.setdepot_id AS depot_id
  , '' AS supplier_id
  , a.depot_id AS st_depot
  , b.clothing_id
  , a.code
  , a.bill
  , a.selltype
  , b.nums
  , CAST(NULL AS INT) AS rk_nums
  , CAST(NULL AS INT) AS tc_nums
  , CAST(NULL AS INT) AS fc_nums
  , CAST(NULL AS INT) AS fs_nums
  , CAST(NULL AS INT) AS mf_nums
  , CAST(NULL AS INT) AS ms_nums
  , CAST(NULL AS INT) AS kf_nums
  , CAST(NULL AS INT) AS ks_nums
  , CAST(NULL AS INT) AS ls_nums
  , CAST(NULL AS INT) AS pc_nums
  , b.nums AS tf_nums
  , CAST(NULL AS INT) AS ts_nums
  , -1 * b.nums AS jxc_nums
  , b.j_cost
  , b.j_price
  , b.x_price
  , b.discount
  , b.s_price
  FROM
    dbo.u_outindentset ( NOLOCK ) a
  , dbo.u_outindentsetsub ( NOLOCK ) b
  WHERE
    a.id = b.code
    AND a.sure > 0
  UNION ALL
  SELECT
    CAST(11 AS INT) AS formtype
  , CAST('退货收货' AS VARCHAR(20)) AS form_name
  , a.id AS bill_id
  , a.sure_date
  , CAST(a.sure_date AS DATE) AS sure_date2
  , a.depot_id AS depot_id
  , '' AS supplier_id
  , a.setdepot_id AS st_depot
  , b.clothing_id
  , a.code
  , a.bill
  , a.selltype
  , b.nums
  , CAST(NULL AS INT) AS rk_nums
  , CAST(NULL AS INT) AS tc_nums
  , CAST(NULL AS INT) AS fc_nums
  , CAST(NULL AS INT) AS fs_nums
  , CAST(NULL AS INT) AS mf_nums
  , CAST(NULL AS INT) AS ms_nums
  , CAST(NULL AS INT) AS kf_nums
  , CAST(NULL AS INT) AS ks_nums
  , CAST(NULL AS INT) AS ls_nums
  , CAST(NULL AS INT) AS pc_nums
  , CAST(NULL AS INT) AS tf_nums
  , b.nums AS ts_nums
  , b.nums AS jxc_nums
  , b.j_cost
  , b.j_price
  , b.x_price
  , b.discount
  , b.s_price
  FROM
    dbo.u_outindent ( NOLOCK ) a
  , dbo.u_outindentsub ( NOLOCK ) b
  WHERE
    a.id = b.code
    AND a.sure > 0
  UNION ALL
  SELECT
    CAST(12 AS INT) AS formtype
  , CAST('店铺销售' AS VARCHAR(20)) AS form_name
  , a.id AS bill_id
  , a.sure_date
  , CAST(a.sure_date AS DATE) AS sure_date2
  , a.depot_id AS depot_id
  , '' AS supplier_id
  , a.setdepot_id AS st_depot
  , b.clothing_id
  , a.code
  , a.bill
  , a.selltype
  , b.nums
  , CAST(NULL AS INT) AS rk_nums
  , CAST(NULL AS INT) AS tc_nums
  , CAST(NULL AS INT) AS fc_nums
  , CAST(NULL AS INT) AS fs_nums
  , CAST(NULL AS INT) AS mf_nums
  , CAST(NULL AS INT) AS ms_nums
  , CAST(NULL AS INT) AS kf_nums
  , CAST(NULL AS INT) AS ks_nums
  , b.nums AS ls_nums
  , CAST(NULL AS INT) AS pc_nums
  , CAST(NULL AS INT) AS tf_nums
  , CAST(NULL AS INT) AS ts_nums
  , -1 * b.nums AS jxc_nums
  , b.j_cost
  , b.j_price
  , b.x_price
  , b.discount
  , b.s_price
  FROM
    dbo.u_retail ( NOLOCK ) a
  , dbo.u_retailsub ( NOLOCK ) b
  WHERE
    a.id = b.code
    AND a.sure > 0
  UNION ALL
  SELECT
    CAST(13 AS INT) AS formtype
  , CAST('盘点差异' AS VARCHAR(20)) AS form_name
  , a.id AS bill_id
  , a.sure_date
  , CAST(a.sure_date AS DATE) AS sure_date2
  , a.depot_id AS depot_id
  , '' AS supplier_id
  , '' AS st_depot
  , b.clothing_id
  , a.code
  , a.bill
  , a.selltype
  --0-2盘点单 3库存调整单 5款式库存调整
  , CASE ISNULL ( d_type, 0 )
      WHEN 0 THEN b.dnums
      WHEN 1 THEN b.dnums
      WHEN 2 THEN b.dnums
      WHEN 3 THEN b.nums
      WHEN 5 THEN b.nums
      ELSE b.dnums
    END AS nums
  , CAST(NULL AS INT) AS rk_nums
  , CAST(NULL AS INT) AS tc_nums
  , CAST(NULL AS INT) AS fc_nums
  , CAST(NULL AS INT) AS fs_nums
  , CAST(NULL AS INT) AS mf_nums
  , CAST(NULL AS INT) AS ms_nums
  , CAST(NULL AS INT) AS kf_nums
  , CAST(NULL AS INT) AS ks_nums
  , CAST(NULL AS INT) AS ls_nums
  , CASE ISNULL ( d_type, 0 )
      WHEN 0 THEN b.dnums
      WHEN 1 THEN b.dnums
      WHEN 2 THEN b.dnums
      WHEN 3 THEN b.nums
      WHEN 5 THEN b.nums
      ELSE b.dnums
    END AS pc_nums
  , CAST(NULL AS INT) AS tf_nums
  , CAST(NULL AS INT) AS ts_nums
  , CASE ISNULL ( d_type, 0 )
      WHEN 0 THEN b.dnums
      WHEN 1 THEN b.dnums
      WHEN 2 THEN b.dnums
      WHEN 3 THEN b.nums
      WHEN 5 THEN b.nums
      ELSE b.dnums
    END AS jxc_nums
  , b.j_cost
  , b.j_price
  , b.x_price
  , b.discount
  , b.s_price
  FROM
    dbo.u_inventory ( NOLOCK ) a
  , dbo.u_inventorysub ( NOLOCK ) b
  WHERE
    a.id = b.code
    AND a.sure > 0
)
,
  zt
AS (
  SELECT
    main.depot_id
  , main.clothing_id
  , SUM ( main.nums ) nums
  FROM
    view_stock_transport main
  WHERE
    main.sure_date <= @filter_enddate
    AND ( main.get_sure = 0 OR main.getsure_date > @filter_enddate )
  GROUP BY
    main.depot_id
  , main.clothing_id
)
,
  kp
AS (
  SELECT
    main.depot_id
  , main.clothing_id
  , SUM ( main.p_num ) nums
  FROM
    view_b_stock main
  GROUP BY
    main.depot_id
  , main.clothing_id
)
SELECT
            main.depot_id depot_code
          , depot.s_name depot_name
          , style.styleid style_code
          , style.s_name style_name
          , color.colorid color_code
          , color.colorname color_name
          , size.sizeid size_code
          , size.sizename size_name
          , main.sure_date sure_date
          , main.code code
          , main.bill_id bill_code
          , supp.supplierid supp_code
          , supp.s_name supp_name
          , st_depot.depotid stdepot_code
          , st_depot.s_name stdepot_name
          , main.form_name
          , SUM ( CASE WHEN main.sure_date <= @filter_begdate THEN ISNULL ( main.jxc_nums, 0 ) END ) AS qc_nums
          , SUM ( CASE WHEN main.sure_date >= @filter_begdate THEN ISNULL ( main.rk_nums, 0 ) END ) rk_nums
          , SUM ( CASE
                    WHEN main.sure_date >= @filter_begdate THEN ISNULL ( main.ms_nums, 0 ) + ISNULL ( main.ks_nums, 0 )
                  END
            ) ds_nums
          , SUM ( CASE WHEN main.sure_date >= @filter_begdate THEN ISNULL ( main.fs_nums, 0 ) END ) fs_nums
          , SUM ( CASE WHEN main.sure_date >= @filter_begdate THEN ISNULL ( main.ts_nums, 0 ) END ) ts_nums
          , SUM ( CASE
                    WHEN main.sure_date >= @filter_begdate THEN ISNULL ( main.mf_nums, 0 ) + ISNULL ( main.kf_nums, 0 )
                  END
            ) df_nums
          , SUM ( CASE WHEN main.sure_date >= @filter_begdate THEN ISNULL ( main.fc_nums, 0 ) END ) fc_nums
          , SUM ( CASE WHEN main.sure_date >= @filter_begdate THEN ISNULL ( main.tf_nums, 0 ) END ) tf_nums
          , SUM ( CASE WHEN main.sure_date >= @filter_begdate THEN ISNULL ( main.ls_nums, 0 ) END ) ls_nums
          , SUM ( CASE WHEN main.sure_date >= @filter_begdate THEN ISNULL ( main.tc_nums, 0 ) END ) tc_nums
          , SUM ( CASE WHEN main.sure_date >= @filter_begdate THEN ISNULL ( main.pc_nums, 0 ) END ) pc_nums
          , SUM ( CASE WHEN main.sure_date >= @filter_begdate THEN ISNULL ( zt.nums, 0 ) END ) zt_nums
          , SUM ( CASE WHEN main.sure_date >= @filter_begdate THEN ISNULL ( kp.nums, 0 ) END ) kp_nums
          , SUM ( ISNULL ( main.jxc_nums, 0 )) qm_nums
INTO @@temptable
FROM
            main main
INNER JOIN  #dpt dpt ON dpt.id = main.depot_id
INNER JOIN  b_clothing sku ON sku.id = main.clothing_id
INNER JOIN  #sty sty ON sty.id = sku.style_id
INNER JOIN  b_style style ON style.id = sku.style_id
INNER JOIN  b_color color ON color.id = sku.color_id
INNER JOIN  b_size SIZE ON SIZE.id = sku.size_id
LEFT JOIN   zt zt ON zt.depot_id = main.depot_id
                     AND zt.clothing_id = main.clothing_id
LEFT JOIN   kp kp ON kp.depot_id = main.depot_id
                     AND kp.clothing_id = main.clothing_id
INNER JOIN  b_depot depot ON depot.id = main.depot_id
LEFT JOIN   b_depot st_depot ON st_depot.id = main.st_depot
LEFT JOIN   b_supplier supp ON supp.id = main.supplier_id
WHERE
            main.sure_date <= @filter_enddate
GROUP BY
            main.depot_id
          , depot.s_name
          , style.styleid
          , style.s_name
          , color.colorid
          , color.colorname
          , size.sizeid
          , size.sizename
          , main.sure_date
          , main.code
          , main.bill_id
          , supp.supplierid
          , supp.s_name
          , st_depot.depotid
          , st_depot.s_name
          , main.form_name
          , main.clothing_id
;
");
            // Both dates are read as they arrive. qc_nums uses "<= begdate" and the period columns
            // use ">= begdate", so movements dated exactly at begdate count in both.
            sql.Execute(
                new
                {
                    filter_begdate = param.Get("filter_begdate").Value
                 ,
                    filter_enddate = param.Get("filter_enddate").Value

                });

            // The returned table has one row per depot, SKU, date, bill and business type. qm_nums
            // sums jxc_nums over rows up to enddate, and qc_nums only over rows up to begdate.
            // Each period column sums the unsigned nums of its own types from begdate on, and a
            // group with no row in range stays NULL. For example, shipping 6 from depot A to depot
            // B gives A a row with fc_nums 6 and jxc_nums -6 at sure_date. Once the goods are
            // received, B gets a row with fs_nums 6 and jxc_nums 6 at getsure_date.
            return sql.TableName;
        }

        /// <summary>
        /// Builds the report from b_stock_records at the chosen summary level: style, style and
        /// color, or size. It then fills in a running closing balance per row and returns the
        /// result table name.
        /// </summary>
        public string GetRepot1(DbReport db, CloudParamEntity param)
        {
            // One builder per call, as in GetRepot. Its batch creates #tmp1, fills it and copies
            // it into the table named by TableName. The running-balance loop and the optional
            // delete below then address that table directly through db, outside the builder.
            var sql = new SqlBuilderEntity(db);

            // Depot restriction fills #dpt and style restriction fills #sty. The SQL joins or
            // filters through both tables, so both calls must come before it runs.
            if (param.UserType == EnumUserType.Dpt)
            {
                // Dpt users get AddDptUserDepot here, not AddPowerDepot2 as in GetRepot. Inbound,
                // opening and in-transit rows test #dpt against the record's depot_id. The four
                // outbound inserts test it against the bill's setdepot_id instead, the depot the
                // goods leave, and store that depot as depot_id with the bill's depot_id as
                // stdepot_id.
                sql.AddDptUserDepot(param);
            }
            else
            {
                // Every other user type goes through AddPowerDepot. A depot left out of #dpt gets
                // no opening row from the depot and SKU cross join and no movement rows, so it
                // never appears in the result.
                sql.AddPowerDepot(param);
            }
            // #sty is tested against the style_id of the b_clothing row joined to each record. The
            // opening insert crosses b_depot with b_clothing, so every allowed depot gets one row
            // for every allowed key even when it has no stock records at all. In that case the
            // left join leaves qc_nums NULL, which the balance loop reads as 0.
            sql.AddPowerStyle(param);

            // Read now but used only after the balance loop, where it decides whether the opening
            // rows stay in the output.
            string filter_code = param.Get("filter_code").Value;
            // Tested with == against three literal mode names, so a value differing in case or
            // spacing matches none of them.
            string filter_summarymode = param.Get("filter_summarymode").Value;

            // These four strings are pasted into the SQL text as they are, so each must list the
            // same key columns in the same order.
            string insertColumns = "";
            // Every staging statement aliases either b_clothing or the depot and key derived table
            // as b. That is why the select and group lists carry the b. prefix while the insert
            // list has none.
            string selectColumns = "";
            // Each staging insert groups by depot, these key columns, the exact sure_date and the
            // bill, and sums io_type*nums, so a row's sign comes from io_type and not from its
            // business type. For example, in size mode two records of one bill for the same SKU
            // with io_type -1 and nums 2 and 3 give one row of -5. In style mode, every color and
            // size of that style on the bill folds into that same row.
            string groupColumns = "";
            // In the opening stock query, t is the aggregated records and b is the depot and key
            // list. In the in-transit merge, b is the transport total and t is #tmp1 itself. A
            // match there overwrites zt_nums on the existing opening row. A key not yet in #tmp1
            // gets a new row holding only zt_nums, still without sure_date, so the balance loop
            // treats it as an opening row too.
            string joinCondition = "";
            // Exact match on the style summary literal. The two branches after it follow the same
            // pattern with wider keys.
            if (filter_summarymode == "按款式汇总")
            {
                // Style mode fills only style_id, so color_id, size_id and clothingid stay NULL in
                // #tmp1, and the final SELECT for this mode joins neither b_color nor b_size.
                insertColumns = "style_id";
                selectColumns = "b.style_id";
                groupColumns = "b.style_id";
                joinCondition = "b.style_id=t.style_id";
            }
            else if (filter_summarymode == "按款色汇总")
            {
                // Style and color mode adds color_id, while size_id and clothingid stay NULL.
                insertColumns = "style_id,color_id";
                selectColumns = "b.style_id,b.color_id";
                groupColumns = "b.style_id,b.color_id";
                // Both parts must match, so the opening insert and the merge each see one row per
                // depot, style and color.
                joinCondition = "b.style_id=t.style_id and b.color_id=t.color_id";
            }
            else if (filter_summarymode == "按款号汇总")
            {
                // In size mode clothingid is carried as text and is grouped on but left out of the
                // join condition, so style, color and size alone must pick out the row.
                insertColumns = "style_id,color_id,size_id,clothingid";
                // Size mode adds the b_clothing columns size_id and clothingid. clothingid lands
                // in the VARCHAR(500) column of #tmp1 and is copied to the result unchanged.
                selectColumns = "b.style_id,b.color_id,b.size_id,b.clothingid";
                groupColumns = "b.style_id,b.color_id,b.size_id,b.clothingid";
                joinCondition = "b.style_id=t.style_id and b.color_id=t.color_id and b.size_id=t.size_id";
            }

            // Stage every movement into #tmp1 with one signed column per business type. Opening
            // stock and opening in-transit rows are written without sure_date, which the running
            // balance pass relies on to spot group starts. The placeholders are filled from the
            // summary mode: {0} holds the insert column list, {1} the select list, {2} the
            // grouping list and {3} the join condition on the key. All four stay empty when the
            // mode matches none of the three known values, and the statement then does not parse.
            sql.Append(string.Format(@"
IF OBJECT_ID('tempdb..#tmp1')<>0 DROP TABLE #tmp1;
CREATE TABLE #tmp1
(
    depot_id BIGINT,
    clothing_id bigint,
    clothingid VARCHAR(500),
    style_id BIGINT,
    color_id bigint,
    size_id bigint,
    sure_date datetime,
    code VARCHAR(500),
    bill VARCHAR(500),
    stdepot_id BIGINT,
    businesstype VARCHAR(500),
    qc_nums INT,
    rk_nums INT,
    kqs_nums INT,
    ds_nums INT,
    fs_nums INT,
    ts_nums INT,
    kqf_nums INT,
    df_nums INT,
    fh_nums INT,
    th_nums INT,
    retail_nums INT,
    tc_nums INT,
    pc_nums INT,
    zt_nums INT,
    qm_nums INT,
    comment VARCHAR(500),
)

--期初库存
insert into #tmp1(depot_id,{0},qc_nums)
select b.depot_id,{1},t.nums
from 
(
    select a.id as depot_id,{1}
    from b_depot a (nolock) inner join b_clothing b (nolock) on 1=1
    where 1=1
    and exists(select 1 from #dpt dpt where dpt.id=a.id)
    and exists(select 1 from #sty sty where sty.id=b.style_id)
    group by a.id,{2}
)b
left join 
(
    select a.depot_id,{1},sum(a.io_type*a.nums) as nums
    from b_stock_records a left join b_clothing b (nolock) on a.clothing_id=b.id
    where a.sure_date<@begdate
    and exists(select 1 from #dpt dpt where dpt.id=a.depot_id)
    and exists(select 1 from #sty sty where sty.id=b.style_id)
    group by a.depot_id,{2}
)t on (b.depot_id=t.depot_id and {3})

--期初在途
merge into #tmp1 as t
using
(
    select a.depot_id,{1},SUM(a.io_type*a.nums) as zt_nums
    from b_stock_transport a
    left JOIN b_clothing b (nolock) on a.clothing_id=b.id
    WHERE 1=1
    AND a.sure_date<@begdate
    AND (a.get_sure=0 OR a.getsure_date>=@begdate)
    AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
    AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
    GROUP BY a.depot_id,{2}
) as b on t.depot_id=b.depot_id and {3}
when not matched then insert(depot_id,{0},zt_nums) values(b.depot_id,{1},b.zt_nums)
when matched then update set t.zt_nums=b.zt_nums;

--商品入库
insert into #tmp1(depot_id,{0},sure_date,code,bill,stdepot_id,businesstype,rk_nums,comment)
select a.depot_id,{1},a.sure_date,c.code,c.bill,null,'商品入库',sum(io_type*nums),c.comment
from b_stock_records a
left join b_clothing b (nolock) on a.clothing_id=b.id
left join u_indepot c (nolock) on a.bill_id=c.id
where 1=1 
and a.formtype=1
and a.sure_date between @begdate and @enddate
and exists(select 1 from #dpt dpt where dpt.id=a.depot_id)
and exists(select 1 from #sty sty where sty.id=b.style_id)
group by a.depot_id,{2},a.sure_date,c.code,c.bill,c.comment

--跨区收货
insert into #tmp1(depot_id,{0},sure_date,code,bill,stdepot_id,businesstype,kqs_nums,comment)
select c.depot_id,{1},a.sure_date,c.code,c.bill,c.setdepot_id,'跨区收货',sum(io_type*nums),c.comment
from b_stock_records a
left join b_clothing b (nolock) on a.clothing_id=b.id
left join u_msell c (nolock) on a.bill_id=c.id
where 1=1 
and a.formtype=9
and a.sure_date between @begdate and @enddate
and exists(select 1 from #dpt dpt where dpt.id=a.depot_id)
and exists(select 1 from #sty sty where sty.id=b.style_id)
group by c.depot_id,{2},a.sure_date,c.code,c.bill,c.setdepot_id,c.comment

--调拨收货
insert into #tmp1(depot_id,{0},sure_date,code,bill,stdepot_id,businesstype,ds_nums,comment)
select c.depot_id,{1},a.sure_date,c.code,c.bill,c.setdepot_id,'调拨收货',sum(io_type*nums),c.comment
from b_stock_records a
left join b_clothing b (nolock) on a.clothing_id=b.id
left join u_move c (nolock) on a.bill_id=c.id
where 1=1 
and a.formtype=7
and a.sure_date between @begdate and @enddate
and exists(select 1 from #dpt dpt where dpt.id=a.depot_id)
and exists(select 1 from #sty sty where sty.id=b.style_id)
group by c.depot_id,{2},a.sure_date,c.code,c.bill,c.setdepot_id,c.comment

--发货收货
insert into #tmp1(depot_id,{0},sure_date,code,bill,stdepot_id,businesstype,fs_nums,comment)
select c.depot_id,{1},a.sure_date,c.code,c.bill,c.setdepot_id,'发货收货',sum(io_type*nums),c.comment
from b_stock_records a
left join b_clothing b (nolock) on a.clothing_id=b.id
left join u_sell c (nolock) on a.bill_id=c.id
where 1=1 
and a.formtype=5
and a.sure_date between @begdate and @enddate
and exists(select 1 from #dpt dpt where dpt.id=a.depot_id)
and exists(select 1 from #sty sty where sty.id=b.style_id)
group by c.depot_id,{2},a.sure_date,c.code,c.bill,c.setdepot_id,c.comment

--退货收货
insert into #tmp1(depot_id,{0},sure_date,code,bill,stdepot_id,businesstype,ts_nums,comment)
select c.depot_id,{1},a.sure_date,c.code,c.bill,c.setdepot_id,'退货收货',sum(io_type*nums),c.comment
from b_stock_records a
left join b_clothing b (nolock) on a.clothing_id=b.id
left join u_outindent c (nolock) on a.bill_id=c.id
where 1=1 
and a.formtype=11
and a.sure_date between @begdate and @enddate
and exists(select 1 from #dpt dpt where dpt.id=a.depot_id)
and exists(select 1 from #sty sty where sty.id=b.style_id)
group by c.depot_id,{2},a.sure_date,c.code,c.bill,c.setdepot_id,c.comment

--跨区发货
insert into #tmp1(depot_id,{0},sure_date,code,bill,stdepot_id,businesstype,kqf_nums,comment)
select c.setdepot_id,{1},a.sure_date,c.code,c.bill,c.depot_id,'跨区发货',sum(io_type*nums),c.comment
from b_stock_records a
left join b_clothing b (nolock) on a.clothing_id=b.id
left join u_msell c (nolock) on a.bill_id=c.id
where 1=1 
and a.formtype=8
and a.sure_date between @begdate and @enddate
and exists(select 1 from #dpt dpt where dpt.id=c.setdepot_id)
and exists(select 1 from #sty sty where sty.id=b.style_id)
group by c.setdepot_id,{2},a.sure_date,c.code,c.bill,c.depot_id,c.comment

--调拨发货
insert into #tmp1(depot_id,{0},sure_date,code,bill,stdepot_id,businesstype,df_nums,comment)
select c.setdepot_id,{1},a.sure_date,c.code,c.bill,c.depot_id,'调拨发货',sum(io_type*nums),c.comment
from b_stock_records a
left join b_clothing b (nolock) on a.clothing_id=b.id
left join u_move c (nolock) on a.bill_id=c.id
where 1=1 
and a.formtype=6
and a.sure_date between @begdate and @enddate
and exists(select 1 from #dpt dpt where dpt.id=c.setdepot_id)
and exists(select 1 from #sty sty where sty.id=b.style_id)
group by c.setdepot_id,{2},a.sure_date,c.code,c.bill,c.depot_id,c.comment

--商品发货
insert into #tmp1(depot_id,{0},sure_date,code,bill,stdepot_id,businesstype,fh_nums,comment)
select c.setdepot_id,{1},a.sure_date,c.code,c.bill,c.depot_id,'商品发货',sum(io_type*nums),c.comment
from b_stock_records a
left join b_clothing b (nolock) on a.clothing_id=b.id
left join u_sell c (nolock) on a.bill_id=c.id
where 1=1 
and a.formtype=4
and a.sure_date between @begdate and @enddate
and exists(select 1 from #dpt dpt where dpt.id=c.setdepot_id)
and exists(select 1 from #sty sty where sty.id=b.style_id)
group by c.setdepot_id,{2},a.sure_date,c.code,c.bill,c.depot_id,c.comment

--退货发货
insert into #tmp1(depot_id,{0},sure_date,code,bill,stdepot_id,businesstype,th_nums,comment)
select c.setdepot_id,{1},a.sure_date,c.code,c.bill,c.depot_id,'退货发货',sum(io_type*nums),c.comment
from b_stock_records a
left join b_clothing b (nolock) on a.clothing_id=b.id
left join u_outindentset c (nolock) on a.bill_id=c.id
where 1=1 
and a.formtype=10
and a.sure_date between @begdate and @enddate
and exists(select 1 from #dpt dpt where dpt.id=c.setdepot_id)
and exists(select 1 from #sty sty where sty.id=b.style_id)
group by c.setdepot_id,{2},a.sure_date,c.code,c.bill,c.depot_id,c.comment

--零售
insert into #tmp1(depot_id,{0},sure_date,code,bill,stdepot_id,businesstype,retail_nums,comment)
select a.depot_id,{1},a.sure_date,c.code,c.bill,null,'零售',sum(io_type*nums),c.comment
from b_stock_records a
left join b_clothing b (nolock) on a.clothing_id=b.id
left join u_retail c (nolock) on a.bill_id=c.id
where 1=1 
and a.formtype=12
and a.sure_date between @begdate and @enddate
and exists(select 1 from #dpt dpt where dpt.id=a.depot_id)
and exists(select 1 from #sty sty where sty.id=b.style_id)
group by a.depot_id,{2},a.sure_date,c.code,c.bill,c.comment

--商品退厂
insert into #tmp1(depot_id,{0},sure_date,code,bill,stdepot_id,businesstype,tc_nums,comment)
select a.depot_id,{1},a.sure_date,c.code,c.bill,null,'商品退厂',sum(io_type*nums),c.comment
from b_stock_records a
left join b_clothing b (nolock) on a.clothing_id=b.id
left join u_outdepot c (nolock) on a.bill_id=c.id
where 1=1 
and a.formtype=2
and a.sure_date between @begdate and @enddate
and exists(select 1 from #dpt dpt where dpt.id=a.depot_id)
and exists(select 1 from #sty sty where sty.id=b.style_id)
group by a.depot_id,{2},a.sure_date,c.code,c.bill,c.comment

--盘点差异
insert into #tmp1(depot_id,{0},sure_date,code,bill,stdepot_id,businesstype,pc_nums,comment)
select a.depot_id,{1},a.sure_date,c.code,c.bill,null,'盘点差异',sum(io_type*nums),c.comment
from b_stock_records a
left join b_clothing b (nolock) on a.clothing_id=b.id
left join u_inventory c (nolock) on a.bill_id=c.id
where 1=1 
and a.formtype=13
and a.sure_date between @begdate and @enddate
and exists(select 1 from #dpt dpt where dpt.id=a.depot_id)
and exists(select 1 from #sty sty where sty.id=b.style_id)
group by a.depot_id,{2},a.sure_date,c.code,c.bill,c.comment
", insertColumns, selectColumns, groupColumns, joinCondition));

            // The branch chosen here must match the one that filled insertColumns to
            // joinCondition. Each branch orders xuhao by depot, then its own key, then date, and
            // the running balance depends on that order.
            if (filter_summarymode == "按款式汇总")
            {
                // Style mode. Opening rows have a NULL sure_date, and CONVERT style 20 keeps them
                // NULL while turning other dates into yyyy-mm-dd hh:mi:ss text, so the loop can
                // still tell the two apart. Rows sharing a depot, style and date, such as two
                // bills confirmed at the same moment, tie in the ORDER BY, and ROW_NUMBER may
                // number them either way.
                sql.Append(@"
select 
row_number() over(order by c.depotid asc,b.styleid asc,a.sure_date asc) as xuhao,
c.depotid,
c.s_name as depotname,
b.styleid,
b.s_name as stylename,
CONVERT(varchar(100), a.sure_date, 20) as sure_date,
a.code,a.bill,
d.depotid as stdepotid,
d.s_name as stdepotname,
a.businesstype,
qc_nums,rk_nums,kqs_nums,ds_nums,fs_nums,ts_nums,kqf_nums,df_nums,fh_nums,th_nums,retail_nums,tc_nums,pc_nums,zt_nums,qm_nums,a.comment
into @@temptable
from #tmp1 a left join b_style b (nolock) on a.style_id=b.id
left join b_depot c (nolock) on a.depot_id=c.id
left join b_depot d (nolock) on a.stdepot_id=d.id
");
            }
            else if (filter_summarymode == "按款色汇总")
            {
                // Style and color mode adds b_color and orders by colorid after styleid. Each
                // depot, style and color therefore forms one contiguous run of xuhao values, led
                // by its opening row because NULL dates sort first in ascending order.
                sql.Append(@"
select 
row_number() over(order by c.depotid asc,b.styleid asc,e.colorid asc,a.sure_date asc) as xuhao,
c.depotid,
c.s_name as depotname,
b.styleid,
b.s_name as stylename,
e.colorid,e.colorname,
CONVERT(varchar(100), a.sure_date, 20) as sure_date,
a.code,a.bill,
d.depotid as stdepotid,
d.s_name as stdepotname,
a.businesstype,
qc_nums,rk_nums,kqs_nums,ds_nums,fs_nums,ts_nums,kqf_nums,df_nums,fh_nums,th_nums,retail_nums,tc_nums,pc_nums,zt_nums,qm_nums,a.comment
into @@temptable
from #tmp1 a left join b_style b (nolock) on a.style_id=b.id
left join b_depot c (nolock) on a.depot_id=c.id
left join b_depot d (nolock) on a.stdepot_id=d.id
left join b_color e (nolock) on a.color_id=e.id
");
            }
            else if (filter_summarymode == "按款号汇总")
            {
                // Size mode adds b_size and orders sizes by showorder rather than sizeid, so
                // within each color the rows follow the display order of sizes before dates.
                sql.Append(@"
select 
row_number() over(order by c.depotid asc,b.styleid asc,e.colorid asc,f.showorder asc,a.sure_date asc) as xuhao,
c.depotid,
c.s_name as depotname,
b.styleid,
b.s_name as stylename,
e.colorid,e.colorname,
f.sizeid,f.sizename,
a.clothingid,
CONVERT(varchar(100), a.sure_date, 20) as sure_date,
a.code,a.bill,
d.depotid as stdepotid,
d.s_name as stdepotname,
a.businesstype,
qc_nums,rk_nums,kqs_nums,ds_nums,fs_nums,ts_nums,kqf_nums,df_nums,fh_nums,th_nums,retail_nums,tc_nums,pc_nums,zt_nums,qm_nums,a.comment
into @@temptable
from #tmp1 a left join b_style b (nolock) on a.style_id=b.id
left join b_depot c (nolock) on a.depot_id=c.id
left join b_depot d (nolock) on a.stdepot_id=d.id
left join b_color e (nolock) on a.color_id=e.id
left join b_size  f (nolock) on a.size_id=f.id
");
            }

            // begdate and enddate feed the "between" filters, which include both ends. Opening
            // figures take only records dated strictly before begdate.
            sql.Execute(new { begdate = param.Get("filter_begdate").Value, enddate = param.Get("filter_enddate").Value });




            // The carried balance is reset only by an opening row. Every depot and key gets one
            // from the opening stock insert, so each group starts from its own opening.
            string sqlbuilder = "";
            // Running balance pass over the result table, one row at a time in xuhao order. A row
            // with no sure_date is an opening row: its closing balance is opening stock plus
            // opening in-transit, and that becomes the carried balance. Each dated row after it
            // takes the carried balance as its own opening and adds every movement column. For
            // example, an opening of 10 with 3 in transit gives 13. A following receipt of 5 and a
            // sale recorded as -2 then give 16. This only works because xuhao orders rows by depot
            // and key first and date after, and opening rows have a null date, so they sort ahead
            // of the dated rows for the same key.
            sqlbuilder = string.Format(@"
declare @totalcount int
declare @xuhao int
declare @qm_nums int=null

select @totalcount = count(1) from {0}
set @xuhao = 1

while @xuhao<=@totalcount
begin
        declare @sure_date datetime=null
        select @sure_date=[sure_date] from {0} where xuhao=@xuhao

        if(@sure_date is null)
        begin
            update a set a.qm_nums=ISNULL(a.qc_nums,0)+ISNULL(a.zt_nums,0) from {0} a where a.xuhao=@xuhao
            select @qm_nums=[qm_nums] from {0} where xuhao=@xuhao
        end
        else
        begin
            update a set a.qc_nums=@qm_nums,a.qm_nums=ISNULL(@qm_nums,0)+ISNULL(a.rk_nums,0)+ISNULL(a.kqs_nums,0)+ISNULL(a.ds_nums,0)+ISNULL(a.fs_nums,0)+ISNULL(a.ts_nums,0)+ISNULL(a.kqf_nums,0)+ISNULL(a.df_nums,0)+ISNULL(a.fh_nums,0)+ISNULL(a.th_nums,0)+ISNULL(a.retail_nums,0)+ISNULL(a.tc_nums,0)+ISNULL(a.pc_nums,0) from {0} a where a.xuhao=@xuhao
            select @qm_nums=[qm_nums] from {0} where xuhao=@xuhao
        end

set @xuhao=@xuhao+1
end

", sql.TableName);
            // Must run after the Execute above has filled the result table, because the loop reads
            // and updates the rows that statement created.
            db.Execute(sqlbuilder);
            // Only the exact string "True" limits the output to rows from a bill. The opening rows,
            // which have no code, are dropped only now that the balance has started from them,
            // and the rows left are numbered again.
            if (filter_code == "True")
            {
                // The delete removes every row with a NULL code. That covers the opening and
                // in-transit rows, and also any dated row whose bill header was not found by the
                // staging left join. The update then renumbers the remaining rows in their
                // existing order, so xuhao 2, 4 and 5 become 1, 2 and 3.
                db.Execute(string.Format(@"
delete from {0} where code is null
;with t as (select xuhao,row_number() over(order by xuhao) as n from {0}) update t set xuhao=n
", sql.TableName));
            }
            // After the loop, each dated row holds the carried balance in qc_nums and its running
            // closing figure in qm_nums, and each opening row holds opening plus in-transit in
            // qm_nums. The loop declares @sure_date with =null inside its body, so it is reset on
            // every pass and one row's date never carries into the next. The loop issues several
            // statements per row, so its run time grows with the size of the result table.
            return sql.TableName;
        }

    }
}
