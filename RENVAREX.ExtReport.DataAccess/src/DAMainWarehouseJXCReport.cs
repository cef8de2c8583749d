/*
 * Builds one per-depot stock movement table for a date window, with a quantity column and an
 * amount column for each movement kind. The request JSON gives the dates, the permission calls
 * restrict depots and styles, and a single SQL batch fills #zcdata from stock records, confirmed
 * sales and unreceived transfers. Opening stock counts signed movements whose sure_date2 falls
 * before the begin date. Closing stock counts every signed movement up to the end date. Transfers
 * count as in transit when they were sent by the end date but were either not yet received or
 * received only after it. The final select folds the rows per depot code and name, so two depot
 * ids that share both fold into one row, and then numbers the rows.
 */
using Cloud.Public;
using System;
using System.Data;
using System.Linq;
using System.Text;
using Cloud.Public.Entity;

namespace RENVAREX.ExtReport.DataAccess
{
    /// <summary>
    /// Summarises stock movements per depot, giving quantity and amount for each movement kind. The
    /// depots and styles are restricted by the #dpt and #sty tables that AddPowerDepot and
    /// AddPowerStyle are expected to provide.
    /// </summary>
    public class DAMainWarehouseJXCReport
    {
        /// <summary>
        /// Each movement kind is inserted into #zcdata as separate rows that leave the other
        /// columns NULL. The final select then folds them with SUM per depot. A depot appearing
        /// only in one insert still gets a row, with NULLs elsewhere.
        /// </summary>
        public DataTable GetReport(DbReport db, CloudParamEntity param, string tablename, DbObject data)
        {
            // Amounts are quantity times s_price. The opening and closing columns also multiply by
            // io_type, which gives them their sign. For example, take a depot with an inflow of 10
            // at io_type 1 and an outflow of 4 at io_type -1, both before the begin date. It gets
            // qc_nums and qm_nums of 6, and at an s_price of 20 its qc_sums and qm_sums are 120.
            // Sales out are split by the d_type of the depot on main.depot_id. Values 2 to 79 go
            // to the zcckdp columns, values above 79 go to zcckjms, and any other value goes to
            // neither column.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);

            // Every insert inner-joins #dpt on the depot column it groups by, so a depot missing
            // from #dpt contributes nothing to any column. That column differs per insert. Stock
            // records, dbrkzt and the returns-in-transit insert key on depot_id. Sales, dbckzt and
            // zcckdpzt key on setdepot_id.
            sb.AddPowerDepot(param);
            // Each insert reaches #sty through b_clothing and sku.style_id, so only items whose
            // style is present there are counted, in every column alike.
            sb.AddPowerStyle(param);

            // begdate and enddate are read from param.Data as text and assigned to DATETIME
            // variables inside the batch, so they must be date-only strings that SQL Server can
            // convert. The end date later has a time of day appended, so a value that already
            // carries a time would not convert.
            DbObject paramObj = JsonHelper.JsonToDbObject(param.Data);

            Int16 summary = data.GetInt16("summary");
            StringBuilder sb_column = new StringBuilder();
            StringBuilder sb_column2 = new StringBuilder();
            StringBuilder sb_column3 = new StringBuilder();

            // The batch runs in order. #zcdata is dropped and recreated first so a repeat call on
            // the same connection starts empty. Every insert must finish before the closing
            // aggregate reads the table.
            sb.Append(@"
DECLARE
    @filter_js_begdate DATETIME = @begdater
  , @filter_enddate DATETIME = @enddater
;

IF OBJECT_ID('tempdb..#zcdata') <> 0
    DROP TABLE #zcdata
    ;
CREATE TABLE #zcdata
(
    depot_id BIGINT                 --店铺id
  , depot_name VARCHAR(200)         --店铺名称
  , qc_nums INT                     --期初库存
  , qc_sums NUMERIC(18, 6)
  , scrk_nums INT                   --生产入库
  , scrk_sums NUMERIC(18, 6)
  , dbrk_nums INT                   --调拨入库
  , dbrk_sums NUMERIC(18, 6)
  , dbrkzt_nums INT                 --调拨入库在途
  , dbrkzt_sums NUMERIC(18, 6)
  , dbck_nums INT                   --调拨出库
  , dbck_sums NUMERIC(18, 6)
  , dbckzt_nums INT                 --调拨出库在途
  , dbckzt_sums NUMERIC(18, 6)
  , zcckdp_nums INT                 --总仓出库店铺
  , zcckdp_sums NUMERIC(18, 6)
  , zcckdpzt_nums INT               --总仓出库店铺在途
  , zcckdpzt_sums NUMERIC(18, 6)
  , zcckjms_nums INT                --总仓出库加盟商
  , zcckjms_sums NUMERIC(18, 6)
  , zcckjmszt_nums INT              --总仓出库加盟商在途
  , zcckjmszt_sums NUMERIC(18, 6)
  , dpmovezczt_nums INT             --自营退总仓在途
  , dpmovezczt_sums NUMERIC(18, 6)
  , jmsmovezczt_nums INT            --加盟商退总仓在途
  , jmsmovezczt_sums NUMERIC(18, 6) --加盟商退总仓在途金额
  , pd_nums INT                     --盘点
  , pd_sums NUMERIC(18, 6)
  , qm_nums INT                     --期末
  , qm_sums NUMERIC(18, 6)
)
;

INSERT INTO #zcdata
(
    depot_id
  , qc_nums
  , qc_sums
  , scrk_nums
  , scrk_sums
  , dbrk_nums
  , dbrk_sums
  , dbck_nums
  , dbck_sums
  , pd_nums
  , pd_sums
  , qm_nums
  , qm_sums
)
SELECT
    main.depot_id
  , SUM(   CASE WHEN sure_date2 < @filter_js_begdate THEN main.nums * main.io_type
           END
       ) qc_nums
  , SUM(   CASE WHEN sure_date2 < @filter_js_begdate THEN main.nums * main.io_type * main.s_price
           END
       ) qc_sums
  , SUM(   CASE WHEN main.formtype = 1
                     AND main.sure_date >= @filter_js_begdate THEN main.nums
           END
       ) scrk_nums
  , SUM(   CASE WHEN main.formtype = 1
                     AND main.sure_date >= @filter_js_begdate THEN main.nums * main.s_price
           END
       ) scrk_sums
  , SUM(   CASE WHEN main.formtype IN ( 7, 9 )
                     AND main.sure_date >= @filter_js_begdate THEN main.nums
           END
       ) dbrk_nums
  , SUM(   CASE WHEN main.formtype IN ( 7, 9 )
                     AND main.sure_date >= @filter_js_begdate THEN main.nums * main.s_price
           END
       ) dbrk_sums
  , SUM(   CASE WHEN main.formtype IN ( 6, 8 )
                     AND main.sure_date >= @filter_js_begdate THEN main.nums
           END
       ) dbck_nums
  , SUM(   CASE WHEN main.formtype IN ( 6, 8 )
                     AND main.sure_date >= @filter_js_begdate THEN main.nums * main.s_price
           END
       ) dbck_sums
  , SUM(   CASE WHEN main.formtype = 13
                     AND main.sure_date >= @filter_js_begdate THEN main.nums
           END
       ) pd_nums
  , SUM(   CASE WHEN main.formtype = 13
                     AND main.sure_date >= @filter_js_begdate THEN main.nums * main.s_price
           END
       ) pd_sums
  , SUM(main.nums * main.io_type) qm_nums
  , SUM(main.nums * main.io_type * main.s_price) qm_sums
FROM
    view_stock_records main
INNER JOIN b_clothing sku ON sku.id = main.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
WHERE
    sure_date <= @filter_enddate
    AND main.byjxc = 1
GROUP BY
    main.depot_id
;

INSERT INTO #zcdata
(
    depot_id
  , zcckdp_nums
  , zcckdp_sums
  , zcckjms_nums
  , zcckjms_sums
)
SELECT
    main.setdepot_id
  , SUM(   CASE WHEN depot.d_type BETWEEN 2 AND 79 THEN mainsub.nums
           END
       ) zcckdp_nums
  , SUM(   CASE WHEN depot.d_type BETWEEN 2 AND 79 THEN mainsub.nums * mainsub.s_price
           END
       ) zcckdp_sums
  , SUM(   CASE WHEN depot.d_type > 79 THEN mainsub.nums
           END
       ) zcckjms_nums
  , SUM(   CASE WHEN depot.d_type > 79 THEN mainsub.nums * mainsub.s_price
           END
       ) zcckjms_sums
FROM
    u_sell main
INNER JOIN u_sellsub mainsub ON mainsub.code = main.id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN #dpt dpt ON dpt.id = main.setdepot_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
WHERE
    main.sure > 0
    AND main.sure_date BETWEEN @filter_js_begdate AND @filter_enddate
GROUP BY
    main.setdepot_id
;
INSERT INTO #zcdata
(
    depot_id
  , dbrkzt_nums
  , dbrkzt_sums
)
SELECT
    main.depot_id
  , SUM(main.nums) dbrkzt_nums
  , SUM(main.nums * main.s_price) dbrkzt_sums
FROM
    view_stock_transport main
INNER JOIN b_clothing sku ON sku.id = main.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
WHERE
    main.sure_date <= @filter_enddate
    AND
    (
        main.get_sure = 0
        OR main.getsure_date > @filter_enddate
    )
GROUP BY
    main.depot_id
;

INSERT INTO #zcdata
(
    depot_id
  , dbckzt_nums
  , dbckzt_sums
)
SELECT
    main.setdepot_id
  , SUM(main.nums) dbckzt_nums
  , SUM(main.nums * main.s_price) dbckzt_sums
FROM
    view_stock_transport main
INNER JOIN b_clothing sku ON sku.id = main.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN #dpt dpt ON dpt.id = main.setdepot_id
WHERE
    main.sure_date <= @filter_enddate
    AND
    (
        main.get_sure = 0
        OR main.getsure_date > @filter_enddate
    )
GROUP BY
    main.setdepot_id
;

INSERT INTO #zcdata
(
    depot_id
  , zcckdpzt_nums
  , zcckdpzt_sums
  , zcckjmszt_nums
  , zcckjmszt_sums
)
SELECT
    main.setdepot_id
  , SUM(   CASE WHEN sdepot.d_type BETWEEN 2 AND 79 THEN main.nums
           END
       ) zcckdpzt_nums
  , SUM(   CASE WHEN sdepot.d_type BETWEEN 2 AND 79 THEN main.nums * main.s_price
           END
       ) zcckdpzt_sums
  , SUM(   CASE WHEN sdepot.d_type > 79 THEN main.nums
           END
       ) zcckjmszt_nums
  , SUM(   CASE WHEN sdepot.d_type > 79 THEN main.nums * main.s_price
           END
       ) zcckjmszt_sums
FROM
    view_stock_transport main
INNER JOIN b_clothing sku ON sku.id = main.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN #dpt dpt ON dpt.id = main.setdepot_id
INNER JOIN b_depot sdepot ON sdepot.id = main.depot_id
WHERE
    main.sure_date <= @filter_enddate
    AND
    (
        main.get_sure = 0
        OR main.getsure_date > @filter_enddate
    )
GROUP BY
    main.setdepot_id
;

INSERT INTO #zcdata
(
    depot_id
  , dpmovezczt_nums
  , dpmovezczt_sums
  , jmsmovezczt_nums
  , jmsmovezczt_sums
)
SELECT
    main.depot_id
  , SUM(   CASE WHEN sdepot.d_type BETWEEN 2 AND 79
                     AND main.formtype = 10 THEN main.nums
           END
       ) dpmovezczt_nums
  , SUM(   CASE WHEN sdepot.d_type BETWEEN 2 AND 79
                     AND main.formtype = 10 THEN main.nums * main.s_price
           END
       ) dpmovezczt_sums
  , SUM(   CASE WHEN sdepot.d_type > 79
                     AND main.formtype = 10 THEN main.nums
           END
       ) jmsmovezczt_nums
  , SUM(   CASE WHEN sdepot.d_type > 79
                     AND main.formtype = 10 THEN main.nums * main.s_price
           END
       ) jmsmovezczt_sums
FROM
    view_stock_transport main
INNER JOIN b_clothing sku ON sku.id = main.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN b_depot sdepot ON sdepot.id = main.setdepot_id
WHERE
    main.sure_date <= @filter_enddate
    AND
    (
        main.get_sure = 0
        OR main.getsure_date > @filter_enddate
    )
GROUP BY
    main.depot_id
;

SELECT
    ROW_NUMBER() OVER (ORDER BY depot.depotid, depot.s_name) id
  , depot.depotid
  , depot.s_name
  , SUM(qc_nums) qc_nums
  , SUM(qc_sums) qc_sums
  , SUM(scrk_nums) scrk_nums
  , SUM(scrk_sums) scrk_sums
  , SUM(dbrk_nums) dbrk_nums
  , SUM(dbrk_sums) dbrk_sums
  , SUM(dbrkzt_nums) dbrkzt_nums
  , SUM(dbrkzt_sums) dbrkzt_sums
  , SUM(dbck_nums) dbck_nums
  , SUM(dbck_sums) dbck_sums
  , SUM(dbckzt_nums) dbckzt_nums
  , SUM(dbckzt_sums) dbckzt_sums
  , SUM(zcckdp_nums) zcckdp_nums
  , SUM(zcckdp_sums) zcckdp_sums
  , SUM(zcckdpzt_nums) zcckdpzt_nums
  , SUM(zcckdpzt_sums) zcckdpzt_sums
  , SUM(zcckjms_nums) zcckjms_nums
  , SUM(zcckjms_sums) zcckjms_sums
  , SUM(zcckjmszt_nums) zcckjmszt_nums
  , SUM(zcckjmszt_sums) zcckjmszt_sums
  , SUM(dpmovezczt_nums) dpmovezczt_nums
  , SUM(dpmovezczt_sums) dpmovezczt_sums
  , SUM(jmsmovezczt_nums) jmsmovezczt_nums
  , SUM(jmsmovezczt_sums) jmsmovezczt_sums
  , SUM(pd_nums) pd_nums
  , SUM(pd_sums) pd_sums
  , SUM(qm_nums) qm_nums
  , SUM(qm_sums) qm_sums
FROM
    #zcdata main
INNER JOIN b_depot depot ON depot.id = main.depot_id
GROUP BY
    depot.depotid
  , depot.s_name
;
");
            // The end date is stretched to 23:59:59.997, the last DATETIME value of that day, so
            // movements dated on the end day are included. The begin date is used as given, so it
            // should be a date at midnight.
            return sb.QueryTable(new { begdater = paramObj.GetString("begdate"), enddater = paramObj.GetString("enddate") + " 23:59:59.997" });

        }
    }
}
