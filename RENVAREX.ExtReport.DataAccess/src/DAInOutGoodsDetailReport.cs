/*
 * Builds and runs one SQL Server script that fills a caller-named table with signed goods-movement
 * detail lines for a date range, adds subtotal and grand-total rows, and returns the table's
 * contents as a DataTable. GetRepot chooses one of two detail scripts from the "summary" value in
 * its data argument: mode 1 covers sales shipments and cross-region shipments, and mode 2 adds
 * transfers, returns, retail, stock-in and returns to supplier. Each script creates the table with
 * SELECT INTO and then appends more row sets in the same column order. A shared tail then inserts
 * the subtotal and total rows. A final SELECT, whose columns depend on the mode, numbers and sorts
 * the rows, and the whole script runs in one QueryTable call with the begin and end date bound as
 * parameters.
 */
using System;
using System.Data;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ExtReport.DataAccess
{
    /// <summary>
    /// 进销存明细表数据访问类
    /// </summary>
    public class DAInOutGoodsDetailReport
    {
        /// <summary>
        /// Returns one row per document line in the range, plus a 'ZZ小计' subtotal row for each
        /// (nature, d_type) pair and one '总计' total row. Incoming lines carry positive quantities
        /// and amounts, and outgoing lines carry negative ones. For example, a line of 3 pieces at
        /// j_price 50 confirmed on both sides in range yields xums 150 on the receiving row and
        /// -150 on the sending row. The net in the total is then 0 if both rows pass their own
        /// depot filters. The tablename value goes straight into the SQL text as the target table.
        /// </summary>
        public DataTable GetRepot(DbReport db, CloudParamEntity param, string tablename, DbObject data)
        {
            // The builder holds all SQL text and runs it later in one batch, so every fragment
            // below must form one valid script in this order.
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // These two calls run before any report SQL is appended, so whatever they contribute
            // comes ahead of the script. The script joins the temp tables #dpt and #sty but does
            // not create them, because its own CREATE steps are commented out. Those tables must
            // already exist in the session when the batch runs.
            builder.AddPowerDepot(param);
            builder.AddPowerStyle(param);

            // The dates come from the JSON in param.Data, while the report mode comes from the
            // separate data object. The two inputs are read from different places.
            DbObject pam = JsonHelper.JsonToDbObject(param.Data);

            // Value 1 selects the shipment-only script and value 2 the full script. With any other
            // value, neither detail block is appended, and nothing in this script creates the
            // table that the subtotal step inserts into. The final column layout uses the mode-1
            // shape only when the value is exactly 1.
            Int16 summary = data.GetInt16("summary");
            // Nature '1自营' covers depots whose d_type is below 79 and not 7, and '2加盟' covers
            // d_type above 79. A d_type of exactly 79 matches neither range. Rows filtered on the
            // receiving side test depot, and rows filtered on the sending side (04跨区 and later)
            // test sdepot.
            if (summary == 1)
            {
                // Mode 1 emits eight row sets: 01/02发货 from u_sell and 03/04跨区 from u_msell, for
                // each nature. Odd codes use get_sure and getsure_date and join #dpt on depot_id,
                // giving positive rows. Even codes use sure and sure_date and join #dpt on
                // setdepot_id, giving negated nums, xums and sums, while prices stay positive. The
                // first SELECT INTO creates the table and fixes its column names and types. The
                // later INSERTs map columns by position, so their column order must match. Since
                // the DROP lines are commented out, the table must not already exist. 03跨区 takes
                // get_discount instead of discount.
                builder.Append(string.Format(
    @"
--IF OBJECT_ID('tempdb.dbo.#dpt') <> 0
--    DROP TABLE #dpt
--    ;
--SELECT
--    id
--INTO
--    #dpt
--FROM
--    F100lx_Power.dbo.power_dpt0000
--WHERE
--    selection = 1
--    AND access = 1
--;
--IF OBJECT_ID('tempdb.dbo.#sty') <> 0
--    DROP TABLE #sty
--    ;
--SELECT
--    id
--INTO
--    #sty
--FROM
--    F100lx_Power.dbo.power_sty0000
--WHERE
--    selection = 1
--    AND access = 1
--;

DECLARE
    @begdate DATETIME = @begdater
  , @enddate DATETIME = @enddater
;

--IF OBJECT_ID('{0}') <> 0
--    DROP TABLE {1}
--    ;

------自营
-----发货
----分支

SELECT
    '1自营' nature
  , '01发货' d_type
  , smerchant.merchantid smerchant_code
  , smerchant.s_name smerchant_name
  , sdepot.depotid sdepot_code
  , sdepot.s_name sdepot_name
  , merchant.merchantid merchant_code
  , merchant.s_name merchant_name
  , depot.depotid depot_code
  , depot.s_name depot_name
  , main.code
  , main.selltype
  , CAST(main.getsure_date AS DATE) sure_date
  , sku.clothingid
  , mainsub.nums
  , mainsub.j_price
  , mainsub.j_price * mainsub.nums xums
  , mainsub.s_price
  , mainsub.s_price * mainsub.nums sums
  , mainsub.discount
  , main.comment
INTO
    {2}
FROM
    u_sell main
INNER JOIN u_sellsub mainsub ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
                            AND depot.d_type <> 7
                            AND depot.d_type < 79
INNER JOIN b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN b_depot sdepot ON sdepot.id = main.setdepot_id
INNER JOIN b_merchant smerchant ON smerchant.id = main.setmerchant_id
WHERE
    main.get_sure > 0
    AND main.getsure_date BETWEEN @begdate AND @enddate
;

INSERT INTO {3}
SELECT
    '1自营' nature
  , '02发货' d_type
  , smerchant.merchantid smerchant_code
  , smerchant.s_name smerchant_name
  , sdepot.depotid sdepot_code
  , sdepot.s_name sdepot_name
  , merchant.merchantid merchant_code
  , merchant.s_name merchant_name
  , depot.depotid depot_code
  , depot.s_name depot_name
  , main.code
  , main.selltype
  , CAST(main.sure_date AS DATE) sure_date
  , sku.clothingid
  , -mainsub.nums
  , mainsub.j_price
  , -mainsub.j_price * mainsub.nums xums
  , mainsub.s_price
  , -mainsub.s_price * mainsub.nums sums
  , mainsub.discount
  , main.comment
FROM
    u_sell main
INNER JOIN u_sellsub mainsub ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.setdepot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
                            AND depot.d_type <> 7
                            AND depot.d_type < 79
INNER JOIN b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN b_depot sdepot ON sdepot.id = main.setdepot_id
INNER JOIN b_merchant smerchant ON smerchant.id = main.setmerchant_id
WHERE
    main.sure > 0
    AND main.sure_date BETWEEN @begdate AND @enddate
ORDER BY
    main.code DESC
  , mainsub.nums
;

INSERT INTO {4}
SELECT
    '1自营' nature
  , '03跨区' d_type
  , smerchant.merchantid
  , smerchant.s_name
  , sdepot.depotid
  , sdepot.s_name
  , merchant.merchantid
  , merchant.s_name
  , depot.depotid
  , depot.s_name
  , main.code
  , main.selltype
  , CAST(main.getsure_date AS DATE) sure_date
  , sku.clothingid
  , mainsub.nums
  , mainsub.j_price
  , mainsub.j_price * mainsub.nums xums
  , mainsub.s_price
  , mainsub.s_price * mainsub.nums sums
  , mainsub.get_discount
  , main.comment
FROM
    u_msell main
INNER JOIN u_msellsub mainsub ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
                            AND depot.d_type <> 7
                            AND depot.d_type < 79
INNER JOIN b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN b_depot sdepot ON sdepot.id = main.setdepot_id
INNER JOIN b_merchant smerchant ON smerchant.id = main.setmerchant_id
WHERE
    main.get_sure > 0
    AND main.getsure_date BETWEEN @begdate AND @enddate
;

INSERT INTO {5}
SELECT
    '1自营' nature
  , '04跨区' d_type
  , smerchant.merchantid
  , smerchant.s_name
  , sdepot.depotid
  , sdepot.s_name
  , merchant.merchantid
  , merchant.s_name
  , depot.depotid
  , depot.s_name
  , main.code
  , main.selltype
  , CAST(main.sure_date AS DATE) sure_date
  , sku.clothingid
  , -mainsub.nums
  , mainsub.j_price
  , -mainsub.j_price * mainsub.nums xums
  , mainsub.s_price
  , -mainsub.s_price * mainsub.nums sums
  , mainsub.discount
  , main.comment
FROM
    u_msell main
INNER JOIN u_msellsub mainsub ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.setdepot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN b_depot sdepot ON sdepot.id = main.setdepot_id
                             AND sdepot.d_type <> 7
                             AND sdepot.d_type < 79
INNER JOIN b_merchant smerchant ON smerchant.id = main.setmerchant_id
WHERE
    main.sure > 0
    AND main.sure_date BETWEEN @begdate AND @enddate
ORDER BY
    mainsub.nums DESC
  , getsure_date DESC
;


INSERT INTO {6}
SELECT
    '2加盟' nature
  , '01发货' d_type
  , smerchant.merchantid
  , smerchant.s_name
  , sdepot.depotid
  , sdepot.s_name
  , merchant.merchantid
  , merchant.s_name
  , depot.depotid
  , depot.s_name
  , main.code
  , main.selltype
  , CAST(main.getsure_date AS DATE) sure_date
  , sku.clothingid
  , mainsub.nums
  , mainsub.j_price
  , mainsub.j_price * mainsub.nums xums
  , mainsub.s_price
  , mainsub.s_price * mainsub.nums sums
  , mainsub.discount
  , main.comment
FROM
    u_sell main
INNER JOIN u_sellsub mainsub ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
                            AND depot.d_type > 79
INNER JOIN b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN b_depot sdepot ON sdepot.id = main.setdepot_id
INNER JOIN b_merchant smerchant ON smerchant.id = main.setmerchant_id
WHERE
    main.get_sure > 0
    AND main.getsure_date BETWEEN @begdate AND @enddate
ORDER BY
    mainsub.nums DESC
  , main.get_date DESC
;

INSERT INTO {7}
SELECT
    '2加盟' nature
  , '02发货' d_type
  , smerchant.merchantid
  , smerchant.s_name
  , sdepot.depotid
  , sdepot.s_name
  , merchant.merchantid
  , merchant.s_name
  , depot.depotid
  , depot.s_name
  , main.code
  , main.selltype
  , CAST(main.sure_date AS DATE) sure_date
  , sku.clothingid
  , -mainsub.nums
  , mainsub.j_price
  , -mainsub.j_price * mainsub.nums xums
  , mainsub.s_price
  , -mainsub.s_price * mainsub.nums sums
  , mainsub.discount
  , main.comment
FROM
    u_sell main
INNER JOIN u_sellsub mainsub ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.setdepot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
                            AND depot.d_type > 79
INNER JOIN b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN b_depot sdepot ON sdepot.id = main.setdepot_id
INNER JOIN b_merchant smerchant ON smerchant.id = main.setmerchant_id
WHERE
    main.sure > 0
    AND main.sure_date BETWEEN @begdate AND @enddate
ORDER BY
    main.code DESC
  , mainsub.nums
;

INSERT INTO {8}
SELECT
    '2加盟' nature
  , '03跨区' d_type
  , smerchant.merchantid
  , smerchant.s_name
  , sdepot.depotid
  , sdepot.s_name
  , merchant.merchantid
  , merchant.s_name
  , depot.depotid
  , depot.s_name
  , main.code
  , main.selltype
  , CAST(main.getsure_date AS DATE) sure_date
  , sku.clothingid
  , mainsub.nums
  , mainsub.j_price
  , mainsub.j_price * mainsub.nums xums
  , mainsub.s_price
  , mainsub.s_price * mainsub.nums sums
  , mainsub.get_discount
  , main.comment
FROM
    u_msell main
INNER JOIN u_msellsub mainsub ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
                            AND depot.d_type > 79
INNER JOIN b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN b_depot sdepot ON sdepot.id = main.setdepot_id
INNER JOIN b_merchant smerchant ON smerchant.id = main.setmerchant_id
WHERE
    main.get_sure > 0
    AND main.getsure_date BETWEEN @begdate AND @enddate
;

INSERT INTO {9}
SELECT
    '2加盟' nature
  , '04跨区' d_type
  , smerchant.merchantid
  , smerchant.s_name
  , sdepot.depotid
  , sdepot.s_name
  , merchant.merchantid
  , merchant.s_name
  , depot.depotid
  , depot.s_name
  , main.code
  , main.selltype
  , CAST(main.sure_date AS DATE) sure_date
  , sku.clothingid
  , -mainsub.nums
  , mainsub.j_price
  , -mainsub.j_price * mainsub.nums xums
  , mainsub.s_price
  , -mainsub.s_price * mainsub.nums sums
  , mainsub.discount
  , main.comment
FROM
    u_msell main
INNER JOIN u_msellsub mainsub ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.setdepot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN b_depot sdepot ON sdepot.id = main.setdepot_id
                             AND sdepot.d_type > 79
INNER JOIN b_merchant smerchant ON smerchant.id = main.setmerchant_id
WHERE
    main.sure > 0
    AND main.sure_date BETWEEN @begdate AND @enddate
ORDER BY
    mainsub.nums DESC
  , getsure_date DESC
;
", tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename));
            }
            // This is a separate if rather than an else branch, so summary 1 skips it and any
            // value other than 1 or 2 skips both blocks.
            if (summary == 2)
            {
                // Mode 2 repeats the mode-1 row sets and adds more. 05/06调拨 come from u_move with
                // the same receive-positive and send-negative rule. 07退发 from u_outindentset is
                // negative on the setdepot side, and 08退收 from u_outindent is positive on the
                // depot side. 09零售 from u_retail is negative; its merchant comes from
                // depot.parentid, and its sending columns point at the same store via LEFT JOIN.
                // The NOLOCK hints read retail rows without shared locks. The '1自营' set also adds
                // 10入库 and 11退厂. These put supplier code and name into the sdepot columns and ''
                // into the smerchant columns.
                builder.Append(string.Format(
    @"
--IF OBJECT_ID('tempdb.dbo.#dpt') <> 0
--    DROP TABLE #dpt
--    ;
--SELECT
--    id
--INTO
--    #dpt
--FROM
--    F100lx_Power.dbo.power_dpt0000
--WHERE
--    selection = 1
--    AND access = 1
--;
--IF OBJECT_ID('tempdb.dbo.#sty') <> 0
--    DROP TABLE #sty
--    ;
--SELECT
--    id
--INTO
--    #sty
--FROM
--    F100lx_Power.dbo.power_sty0000
--WHERE
--    selection = 1
--    AND access = 1
--;

DECLARE
    @begdate DATETIME = @begdater
  , @enddate DATETIME = @enddater
;

--IF OBJECT_ID('{0}') <> 0
--    DROP TABLE {1}
--    ;

------自营
-----发货
----分支

SELECT
    '1自营' nature
  , '01发货' d_type
  , smerchant.merchantid smerchant_code
  , smerchant.s_name smerchant_name
  , sdepot.depotid sdepot_code
  , sdepot.s_name sdepot_name
  , merchant.merchantid merchant_code
  , merchant.s_name merchant_name
  , depot.depotid depot_code
  , depot.s_name depot_name
  , main.code
  , main.selltype
  , CAST(main.getsure_date AS DATE) sure_date
  , sku.clothingid
  , mainsub.nums
  , mainsub.j_price
  , mainsub.j_price * mainsub.nums xums
  , mainsub.s_price
  , mainsub.s_price * mainsub.nums sums
  , mainsub.discount
  , main.comment
INTO
    {2}
FROM
    u_sell main
INNER JOIN u_sellsub mainsub ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
                            AND depot.d_type <> 7
                            AND depot.d_type < 79
INNER JOIN b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN b_depot sdepot ON sdepot.id = main.setdepot_id
INNER JOIN b_merchant smerchant ON smerchant.id = main.setmerchant_id
WHERE
    main.get_sure > 0
    AND main.getsure_date BETWEEN @begdate AND @enddate
;

INSERT INTO {3}
SELECT
    '1自营' nature
  , '02发货' d_type
  , smerchant.merchantid smerchant_code
  , smerchant.s_name smerchant_name
  , sdepot.depotid sdepot_code
  , sdepot.s_name sdepot_name
  , merchant.merchantid merchant_code
  , merchant.s_name merchant_name
  , depot.depotid depot_code
  , depot.s_name depot_name
  , main.code
  , main.selltype
  , CAST(main.sure_date AS DATE) sure_date
  , sku.clothingid
  , -mainsub.nums
  , mainsub.j_price
  , -mainsub.j_price * mainsub.nums xums
  , mainsub.s_price
  , -mainsub.s_price * mainsub.nums sums
  , mainsub.discount
  , main.comment
FROM
    u_sell main
INNER JOIN u_sellsub mainsub ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.setdepot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
                            AND depot.d_type <> 7
                            AND depot.d_type < 79
INNER JOIN b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN b_depot sdepot ON sdepot.id = main.setdepot_id
INNER JOIN b_merchant smerchant ON smerchant.id = main.setmerchant_id
WHERE
    main.sure > 0
    AND main.sure_date BETWEEN @begdate AND @enddate
ORDER BY
    main.code DESC
  , mainsub.nums
;

INSERT INTO {4}
SELECT
    '1自营' nature
  , '03跨区' d_type
  , smerchant.merchantid
  , smerchant.s_name
  , sdepot.depotid
  , sdepot.s_name
  , merchant.merchantid
  , merchant.s_name
  , depot.depotid
  , depot.s_name
  , main.code
  , main.selltype
  , CAST(main.getsure_date AS DATE) sure_date
  , sku.clothingid
  , mainsub.nums
  , mainsub.j_price
  , mainsub.j_price * mainsub.nums xums
  , mainsub.s_price
  , mainsub.s_price * mainsub.nums sums
  , mainsub.get_discount
  , main.comment
FROM
    u_msell main
INNER JOIN u_msellsub mainsub ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
                            AND depot.d_type <> 7
                            AND depot.d_type < 79
INNER JOIN b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN b_depot sdepot ON sdepot.id = main.setdepot_id
INNER JOIN b_merchant smerchant ON smerchant.id = main.setmerchant_id
WHERE
    main.get_sure > 0
    AND main.getsure_date BETWEEN @begdate AND @enddate
;

INSERT INTO {5}
SELECT
    '1自营' nature
  , '04跨区' d_type
  , smerchant.merchantid
  , smerchant.s_name
  , sdepot.depotid
  , sdepot.s_name
  , merchant.merchantid
  , merchant.s_name
  , depot.depotid
  , depot.s_name
  , main.code
  , main.selltype
  , CAST(main.sure_date AS DATE) sure_date
  , sku.clothingid
  , -mainsub.nums
  , mainsub.j_price
  , -mainsub.j_price * mainsub.nums xums
  , mainsub.s_price
  , -mainsub.s_price * mainsub.nums sums
  , mainsub.discount
  , main.comment
FROM
    u_msell main
INNER JOIN u_msellsub mainsub ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.setdepot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN b_depot sdepot ON sdepot.id = main.setdepot_id
                             AND sdepot.d_type <> 7
                             AND sdepot.d_type < 79
INNER JOIN b_merchant smerchant ON smerchant.id = main.setmerchant_id
WHERE
    main.sure > 0
    AND main.sure_date BETWEEN @begdate AND @enddate
ORDER BY
    mainsub.nums DESC
  , getsure_date DESC
;

INSERT INTO {6}
SELECT
    '1自营' nature
  , '05调拨' d_type
  , smerchant.merchantid
  , smerchant.s_name
  , sdepot.depotid
  , sdepot.s_name
  , merchant.merchantid
  , merchant.s_name
  , depot.depotid
  , depot.s_name
  , main.code
  , main.selltype
  , CAST(main.getsure_date AS DATE) sure_date
  , sku.clothingid
  , mainsub.nums
  , mainsub.j_price
  , mainsub.j_price * mainsub.nums xums
  , mainsub.s_price
  , mainsub.s_price * mainsub.nums sums
  , mainsub.discount
  , main.comment
FROM
    u_move main
INNER JOIN u_movesub mainsub ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
                            AND depot.d_type <> 7
                            AND depot.d_type < 79
INNER JOIN b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN b_depot sdepot ON sdepot.id = main.setdepot_id
INNER JOIN b_merchant smerchant ON smerchant.id = main.setmerchant_id
WHERE
    main.get_sure > 0
    AND main.getsure_date BETWEEN @begdate AND @enddate
ORDER BY
    mainsub.nums DESC
  , getsure_date DESC
;

INSERT INTO {7}
SELECT
    '1自营' nature
  , '06调拨' d_type
  , smerchant.merchantid
  , smerchant.s_name
  , sdepot.depotid
  , sdepot.s_name
  , merchant.merchantid
  , merchant.s_name
  , depot.depotid
  , depot.s_name
  , main.code
  , main.selltype
  , CAST(main.sure_date AS DATE) sure_date
  , sku.clothingid
  , -mainsub.nums
  , mainsub.j_price
  , -mainsub.j_price * mainsub.nums xums
  , mainsub.s_price
  , -mainsub.s_price * mainsub.nums sums
  , mainsub.discount
  , main.comment
FROM
    u_move main
INNER JOIN u_movesub mainsub ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.setdepot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN b_depot sdepot ON sdepot.id = main.setdepot_id
                             AND sdepot.d_type <> 7
                             AND sdepot.d_type < 79
INNER JOIN b_merchant smerchant ON smerchant.id = main.setmerchant_id
WHERE
    main.sure > 0
    AND main.sure_date BETWEEN @begdate AND @enddate
ORDER BY
    mainsub.nums DESC
  , getsure_date DESC
;

INSERT INTO {8}
SELECT
    '1自营' nature
  , '07退发' d_type
  , smerchant.merchantid
  , smerchant.s_name
  , sdepot.depotid
  , sdepot.s_name
  , merchant.merchantid
  , merchant.s_name
  , depot.depotid
  , depot.s_name
  , main.code
  , main.selltype
  , CAST(main.sure_date AS DATE) sure_date
  , sku.clothingid
  , -mainsub.nums
  , mainsub.j_price
  , -mainsub.j_price * mainsub.nums xums
  , mainsub.s_price
  , -mainsub.s_price * mainsub.nums sums
  , mainsub.discount
  , main.comment
FROM
    u_outindentset main
INNER JOIN u_outindentsetsub mainsub ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.setdepot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN b_depot sdepot ON sdepot.id = main.setdepot_id
                             AND sdepot.d_type <> 7
                             AND sdepot.d_type < 79
INNER JOIN b_merchant smerchant ON smerchant.id = main.setmerchant_id
WHERE
    main.sure > 0
    AND main.sure_date BETWEEN @begdate AND @enddate
ORDER BY
    mainsub.nums DESC
  , sure_date DESC
  , main.selltype
;

INSERT INTO {9}
SELECT
    '1自营' nature
  , '08退收' d_type
  , smerchant.merchantid
  , smerchant.s_name
  , sdepot.depotid
  , sdepot.s_name
  , merchant.merchantid
  , merchant.s_name
  , depot.depotid
  , depot.s_name
  , main.code
  , main.selltype
  , CAST(main.sure_date AS DATE) sure_date
  , sku.clothingid
  , mainsub.nums
  , mainsub.j_price
  , mainsub.j_price * mainsub.nums xums
  , mainsub.s_price
  , mainsub.s_price * mainsub.nums sums
  , mainsub.discount
  , main.comment
FROM
    u_outindent main
INNER JOIN u_outindentsub mainsub ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN b_depot sdepot ON sdepot.id = main.setdepot_id
                             AND sdepot.d_type <> 7
                             AND sdepot.d_type < 79
INNER JOIN b_merchant smerchant ON smerchant.id = main.setmerchant_id
WHERE
    main.sure > 0
    AND main.sure_date BETWEEN @begdate AND @enddate
ORDER BY
    mainsub.nums DESC
  , sure_date DESC
  , main.selltype
;

INSERT INTO {10}
SELECT
    '1自营' nature
  , '09零售' d_type
  , smerchant.merchantid
  , smerchant.s_name
  , sdepot.depotid
  , sdepot.s_name
  , merchant.merchantid
  , merchant.s_name
  , depot.depotid
  , depot.s_name
  , main.code
  , main.selltype
  , CAST(main.sure_date AS DATE) sure_date
  , sku.clothingid
  , -mainsub.nums
  , mainsub.j_price
  , -mainsub.j_price * mainsub.nums xums
  , mainsub.s_price
  , -mainsub.s_price * mainsub.nums sums
  , mainsub.discount
  , main.comment
FROM
    u_retail main (NOLOCK)
INNER JOIN u_retailsub mainsub (NOLOCK) ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
                            AND depot.d_type <> 7
                            AND depot.d_type < 79
INNER JOIN b_merchant merchant ON merchant.id = depot.parentid
LEFT JOIN b_depot sdepot ON sdepot.id = main.depot_id
LEFT JOIN b_merchant smerchant ON smerchant.id = sdepot.parentid
WHERE
    main.sure > 0
    AND main.sure_date BETWEEN @begdate AND @enddate
ORDER BY
    mainsub.nums DESC
  , mainsub.s_price
  , mainsub.discount
;

INSERT INTO {11}
SELECT
    '1自营' nature
  , '10入库' d_type
  , ''
  , ''
  , sdepot.supplierid
  , sdepot.s_name
  , merchant.merchantid
  , merchant.s_name
  , depot.depotid
  , depot.s_name
  , main.code
  , main.selltype
  , CAST(main.sure_date AS DATE) sure_date
  , sku.clothingid
  , mainsub.nums
  , mainsub.j_price
  , mainsub.j_price * mainsub.nums xums
  , mainsub.s_price
  , mainsub.s_price * mainsub.nums sums
  , mainsub.discount
  , main.comment
FROM
    u_indepot main
INNER JOIN u_indepotsub mainsub ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN b_supplier sdepot ON sdepot.id = main.supplier_id
--INNER JOIN b_merchant smerchant ON smerchant.id = main.setmerchant_id
WHERE
    main.sure > 0
    AND main.sure_date BETWEEN @begdate AND @enddate
ORDER BY
    mainsub.nums DESC
  , sure_date DESC
  , main.selltype
;

INSERT INTO {12}
SELECT
    '1自营' nature
  , '11退厂' d_type
  , ''
  , ''
  , sdepot.supplierid
  , sdepot.s_name
  , merchant.merchantid
  , merchant.s_name
  , depot.depotid
  , depot.s_name
  , main.code
  , main.selltype
  , CAST(main.sure_date AS DATE) sure_date
  , sku.clothingid
  , -mainsub.nums
  , mainsub.j_price
  , -mainsub.j_price * mainsub.nums xums
  , mainsub.s_price
  , -mainsub.s_price * mainsub.nums sums
  , mainsub.discount
  , main.comment
FROM
    u_outdepot main
INNER JOIN u_outdepotsub mainsub ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN b_supplier sdepot ON sdepot.id = main.supplier_id
INNER JOIN b_merchant smerchant ON smerchant.id = main.merchant_id
WHERE
    main.sure > 0
    AND main.sure_date BETWEEN @begdate AND @enddate
ORDER BY
    mainsub.nums DESC
  , sure_date DESC
  , main.selltype
;

INSERT INTO {13}
SELECT
    '2加盟' nature
  , '01发货' d_type
  , smerchant.merchantid
  , smerchant.s_name
  , sdepot.depotid
  , sdepot.s_name
  , merchant.merchantid
  , merchant.s_name
  , depot.depotid
  , depot.s_name
  , main.code
  , main.selltype
  , CAST(main.getsure_date AS DATE) sure_date
  , sku.clothingid
  , mainsub.nums
  , mainsub.j_price
  , mainsub.j_price * mainsub.nums xums
  , mainsub.s_price
  , mainsub.s_price * mainsub.nums sums
  , mainsub.discount
  , main.comment
FROM
    u_sell main
INNER JOIN u_sellsub mainsub ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
                            AND depot.d_type > 79
INNER JOIN b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN b_depot sdepot ON sdepot.id = main.setdepot_id
INNER JOIN b_merchant smerchant ON smerchant.id = main.setmerchant_id
WHERE
    main.get_sure > 0
    AND main.getsure_date BETWEEN @begdate AND @enddate
ORDER BY
    mainsub.nums DESC
  , main.get_date DESC
;

INSERT INTO {14}
SELECT
    '2加盟' nature
  , '02发货' d_type
  , smerchant.merchantid
  , smerchant.s_name
  , sdepot.depotid
  , sdepot.s_name
  , merchant.merchantid
  , merchant.s_name
  , depot.depotid
  , depot.s_name
  , main.code
  , main.selltype
  , CAST(main.sure_date AS DATE) sure_date
  , sku.clothingid
  , -mainsub.nums
  , mainsub.j_price
  , -mainsub.j_price * mainsub.nums xums
  , mainsub.s_price
  , -mainsub.s_price * mainsub.nums sums
  , mainsub.discount
  , main.comment
FROM
    u_sell main
INNER JOIN u_sellsub mainsub ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.setdepot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
                            AND depot.d_type > 79
INNER JOIN b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN b_depot sdepot ON sdepot.id = main.setdepot_id
INNER JOIN b_merchant smerchant ON smerchant.id = main.setmerchant_id
WHERE
    main.sure > 0
    AND main.sure_date BETWEEN @begdate AND @enddate
ORDER BY
    main.code DESC
  , mainsub.nums
;

INSERT INTO {15}
SELECT
    '2加盟' nature
  , '03跨区' d_type
  , smerchant.merchantid
  , smerchant.s_name
  , sdepot.depotid
  , sdepot.s_name
  , merchant.merchantid
  , merchant.s_name
  , depot.depotid
  , depot.s_name
  , main.code
  , main.selltype
  , CAST(main.getsure_date AS DATE) sure_date
  , sku.clothingid
  , mainsub.nums
  , mainsub.j_price
  , mainsub.j_price * mainsub.nums xums
  , mainsub.s_price
  , mainsub.s_price * mainsub.nums sums
  , mainsub.get_discount
  , main.comment
FROM
    u_msell main
INNER JOIN u_msellsub mainsub ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
                            AND depot.d_type > 79
INNER JOIN b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN b_depot sdepot ON sdepot.id = main.setdepot_id
INNER JOIN b_merchant smerchant ON smerchant.id = main.setmerchant_id
WHERE
    main.get_sure > 0
    AND main.getsure_date BETWEEN @begdate AND @enddate
;

INSERT INTO {16}
SELECT
    '2加盟' nature
  , '04跨区' d_type
  , smerchant.merchantid
  , smerchant.s_name
  , sdepot.depotid
  , sdepot.s_name
  , merchant.merchantid
  , merchant.s_name
  , depot.depotid
  , depot.s_name
  , main.code
  , main.selltype
  , CAST(main.sure_date AS DATE) sure_date
  , sku.clothingid
  , -mainsub.nums
  , mainsub.j_price
  , -mainsub.j_price * mainsub.nums xums
  , mainsub.s_price
  , -mainsub.s_price * mainsub.nums sums
  , mainsub.discount
  , main.comment
FROM
    u_msell main
INNER JOIN u_msellsub mainsub ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.setdepot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN b_depot sdepot ON sdepot.id = main.setdepot_id
                             AND sdepot.d_type > 79
INNER JOIN b_merchant smerchant ON smerchant.id = main.setmerchant_id
WHERE
    main.sure > 0
    AND main.sure_date BETWEEN @begdate AND @enddate
ORDER BY
    mainsub.nums DESC
  , getsure_date DESC
;

INSERT INTO {17}
SELECT
    '2加盟' nature
  , '05调拨' d_type
  , smerchant.merchantid
  , smerchant.s_name
  , sdepot.depotid
  , sdepot.s_name
  , merchant.merchantid
  , merchant.s_name
  , depot.depotid
  , depot.s_name
  , main.code
  , main.selltype
  , CAST(main.getsure_date AS DATE) sure_date
  , sku.clothingid
  , mainsub.nums
  , mainsub.j_price
  , mainsub.j_price * mainsub.nums xums
  , mainsub.s_price
  , mainsub.s_price * mainsub.nums sums
  , mainsub.discount
  , main.comment
FROM
    u_move main
INNER JOIN u_movesub mainsub ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
                            AND depot.d_type > 79
INNER JOIN b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN b_depot sdepot ON sdepot.id = main.setdepot_id
INNER JOIN b_merchant smerchant ON smerchant.id = main.setmerchant_id
WHERE
    main.get_sure > 0
    AND main.getsure_date BETWEEN @begdate AND @enddate
ORDER BY
    mainsub.nums DESC
  , getsure_date DESC
;

INSERT INTO {18}
SELECT
    '2加盟' nature
  , '06调拨' d_type
  , smerchant.merchantid
  , smerchant.s_name
  , sdepot.depotid
  , sdepot.s_name
  , merchant.merchantid
  , merchant.s_name
  , depot.depotid
  , depot.s_name
  , main.code
  , main.selltype
  , CAST(main.sure_date AS DATE) sure_date
  , sku.clothingid
  , -mainsub.nums
  , mainsub.j_price
  , -mainsub.j_price * mainsub.nums xums
  , mainsub.s_price
  , -mainsub.s_price * mainsub.nums sums
  , mainsub.discount
  , main.comment
FROM
    u_move main
INNER JOIN u_movesub mainsub ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.setdepot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN b_depot sdepot ON sdepot.id = main.setdepot_id
                             AND sdepot.d_type > 79
INNER JOIN b_merchant smerchant ON smerchant.id = main.setmerchant_id
WHERE
    main.sure > 0
    AND main.sure_date BETWEEN @begdate AND @enddate
ORDER BY
    mainsub.nums DESC
  , getsure_date DESC
;

INSERT INTO {19}
SELECT
    '2加盟' nature
  , '07退发' d_type
  , smerchant.merchantid
  , smerchant.s_name
  , sdepot.depotid
  , sdepot.s_name
  , merchant.merchantid
  , merchant.s_name
  , depot.depotid
  , depot.s_name
  , main.code
  , main.selltype
  , CAST(main.sure_date AS DATE) sure_date
  , sku.clothingid
  , -mainsub.nums
  , mainsub.j_price
  , -mainsub.j_price * mainsub.nums xums
  , mainsub.s_price
  , -mainsub.s_price * mainsub.nums sums
  , mainsub.discount
  , main.comment
FROM
    u_outindentset main
INNER JOIN u_outindentsetsub mainsub ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.setdepot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN b_depot sdepot ON sdepot.id = main.setdepot_id
                             AND sdepot.d_type > 79
INNER JOIN b_merchant smerchant ON smerchant.id = main.setmerchant_id
WHERE
    main.sure > 0
    AND main.sure_date BETWEEN @begdate AND @enddate
ORDER BY
    mainsub.nums DESC
  , sure_date DESC
  , main.selltype
;

INSERT INTO {20}
SELECT
    '2加盟' nature
  , '08退收' d_type
  , smerchant.merchantid
  , smerchant.s_name
  , sdepot.depotid
  , sdepot.s_name
  , merchant.merchantid
  , merchant.s_name
  , depot.depotid
  , depot.s_name
  , main.code
  , main.selltype
  , CAST(main.sure_date AS DATE) sure_date
  , sku.clothingid
  , mainsub.nums
  , mainsub.j_price
  , mainsub.j_price * mainsub.nums xums
  , mainsub.s_price
  , mainsub.s_price * mainsub.nums sums
  , mainsub.discount
  , main.comment
FROM
    u_outindent main
INNER JOIN u_outindentsub mainsub ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN b_depot sdepot ON sdepot.id = main.setdepot_id
                             AND sdepot.d_type > 79
INNER JOIN b_merchant smerchant ON smerchant.id = main.setmerchant_id
WHERE
    main.sure > 0
    AND main.sure_date BETWEEN @begdate AND @enddate
ORDER BY
    mainsub.nums DESC
  , sure_date DESC
  , main.selltype
;

INSERT INTO {21}
SELECT
    '2加盟' nature
  , '09零售' d_type
  , smerchant.merchantid
  , smerchant.s_name
  , sdepot.depotid
  , sdepot.s_name
  , merchant.merchantid
  , merchant.s_name
  , depot.depotid
  , depot.s_name
  , main.code
  , main.selltype
  , CAST(main.sure_date AS DATE) sure_date
  , sku.clothingid
  , -mainsub.nums
  , mainsub.j_price
  , -mainsub.j_price * mainsub.nums xums
  , mainsub.s_price
  , -mainsub.s_price * mainsub.nums sums
  , mainsub.discount
  , main.comment
FROM
    u_retail main (NOLOCK)
INNER JOIN u_retailsub mainsub (NOLOCK) ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
                            AND depot.d_type > 79
INNER JOIN b_merchant merchant ON merchant.id = depot.parentid
LEFT JOIN b_depot sdepot ON sdepot.id = main.depot_id
LEFT JOIN b_merchant smerchant ON smerchant.id = sdepot.parentid
WHERE
    main.sure > 0
    AND main.sure_date BETWEEN @begdate AND @enddate
ORDER BY
    mainsub.nums DESC
  , sure_date DESC
  , main.selltype
;
", tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename));
            }

            // This step is appended in both modes. The first INSERT adds one subtotal row per
            // (nature, d_type) with code columns set to 'ZZ小计'. Quantities and amounts are summed,
            // while j_price, s_price and discount are averaged. Unlisted columns such as sure_date
            // and comment stay NULL. The CASE turns a NULL or zero quantity sum into 0. The second
            // INSERT then totals every row whose sdepot_code is not 'ZZ小计', so subtotals are not
            // counted twice. A row with NULL sdepot_code also fails that test. With no rows at
            // all, the ISNULL calls make the total row all zeros.
            builder.Append(string.Format(
@"
INSERT INTO {0}
(
    nature
  , d_type
  , smerchant_code
  , smerchant_name
  , sdepot_code
  , sdepot_name
  , merchant_code
  , merchant_name
  , depot_code
  , depot_name
  , code
  , selltype
  , clothingid
  , nums
  , j_price
  , xums
  , s_price
  , sums
  , discount
)
SELECT
    nature
  , d_type
  , 'ZZ小计'
  , 'ZZ小计'
  , 'ZZ小计'
  , 'ZZ小计'
  , 'ZZ小计'
  , 'ZZ小计'
  , 'ZZ小计'
  , 'ZZ小计'
  , 'ZZ小计'
  , 'ZZ小计'
  , 'ZZ小计'
  , CASE WHEN ISNULL(SUM(nums), 0) = 0 THEN 0
         ELSE SUM(nums)
    END
  , AVG(j_price)
  , SUM(xums)
  , AVG(s_price)
  , SUM(sums)
  , AVG(discount)
FROM
    {1}
GROUP BY
    nature
  , d_type
;
INSERT INTO {2}
(
    nature
  , d_type
  , smerchant_code
  , smerchant_name
  , sdepot_code
  , sdepot_name
  , merchant_code
  , merchant_name
  , depot_code
  , depot_name
  , code
  , selltype
  , clothingid
  , nums
  , j_price
  , xums
  , s_price
  , sums
  , discount
)
SELECT
    '总计'
  , '总计'
  , '总计'
  , '总计'
  , '总计'
  , '总计'
  , '总计'
  , '总计'
  , '总计'
  , '总计'
  , '总计'
  , '总计'
  , '总计'
  , CASE WHEN ISNULL(SUM(nums), 0) = 0 THEN 0
         ELSE ISNULL(SUM(nums), 0)
    END
  , ISNULL(AVG(j_price), 0)
  , ISNULL(SUM(xums), 0)
  , ISNULL(AVG(s_price), 0)
  , ISNULL(SUM(sums), 0)
  , ISNULL(AVG(discount), 0)
FROM
    {3}
WHERE
    sdepot_code <> 'ZZ小计'
;
", tablename, tablename, tablename, tablename));

            // Summary 1 drops the depot columns and orders by merchant codes. Every other value
            // keeps sdepot and depot columns and orders by depot codes.
            if (summary == 1)
            {
                // Row order comes only from this SELECT's ORDER BY, not from the ORDER BY clauses
                // in the INSERTs above. oid numbers rows in that same order, starting at 1.
                builder.Append(string.Format(
@"
SELECT
    ROW_NUMBER() OVER (ORDER BY nature, d_type, smerchant_code, merchant_code, sure_date) oid
  , nature
  , d_type
  , smerchant_code
  , smerchant_name
  , merchant_code
  , merchant_name
  , code
  , selltype
  , sure_date
  , clothingid
  , nums
  , j_price
  , xums
  , s_price
  , sums
  , discount
  , comment
FROM
    {0}
ORDER BY
    nature
  , d_type
  , smerchant_code
  , merchant_code
  , sure_date
;
;
", tablename));
            }
            else
            {
                // This layout returns all twenty-one stored columns plus oid, numbered by nature,
                // d_type, sdepot_code, depot_code and sure_date. For 10入库 and 11退厂 rows,
                // sdepot_code holds the supplier code.
                builder.Append(string.Format(
@"
SELECT
    ROW_NUMBER() OVER (ORDER BY nature, d_type, sdepot_code, depot_code, sure_date) oid
  , nature
  , d_type
  , smerchant_code
  , smerchant_name
  , sdepot_code
  , sdepot_name
  , merchant_code
  , merchant_name
  , depot_code
  , depot_name
  , code
  , selltype
  , sure_date
  , clothingid
  , nums
  , j_price
  , xums
  , s_price
  , sums
  , discount
  , comment
FROM
    {0}
ORDER BY
    nature
  , d_type
  , sdepot_code
  , depot_code
  , sure_date
;
;
", tablename));
            }
            // The anonymous object's property names match the @begdater and @enddater
            // placeholders, which the script copies into DATETIME variables. Appending "
            // 23:59:59.997" makes BETWEEN include the whole end day. A value of .999 would round
            // up to the next midnight under SQL Server DATETIME's 1/300-second precision, while
            // .997 stays within day D.
            return builder.QueryTable(new
            {
                begdater = pam.GetString("begdate"),
                enddater = pam.GetString("enddate") + " 23:59:59.997",
            });
        }
    }
}
