/*
 * Builds per-SKU difference reports that set the quantities on a source document's lines (plans,
 * notices, orders, check sheets, inventories) against the quantities on downstream documents that
 * point back at it, in most cases only confirmed ones (sure > 0). Each result either goes into a
 * caller-named table through SELECT ... INTO or comes back as a DbArray for plugin callers. Every
 * report method follows the same path: it creates its own SqlBuilderEntity over the given DbReport
 * and turns the comma-separated id string into quoted N'...' literals with ToSqlInList. It then
 * formats that list into an IN clause and runs the batch with one Execute or Query. The inventory
 * methods can also spread quantities into one column per size, building those columns from a size
 * list whose id and sizeid fields match what GetInventoryDiff2DSize returns.
 */
using System;
using System.Text;
using RENVAREX.ExtReport.DataAccess;
using Cloud.Public.Entity;
using Cloud.Public;
using System.Data;
using System.Data.SqlClient;

namespace RENVAREX.ExtReport.DataAccess
{
    #region 差异数量表   
    /// <summary>
    /// 差异数量表
    /// </summary>
    public class DADifferenceQuantity
    {
        #region 销售单差异数量表   SaleDifference
        /// <summary>
        /// 销售单差异数量表
        /// </summary>
        public void GetSellDiffRepot(DbReport db, CloudParamEntity param, string ids, string tablename)
        {
            // Compares each line of the u_quota documents listed in ids with the confirmed (sure >
            // 0) u_sell documents whose cz_id points back at that document, matched on
            // clothing_id. The result is one row per quota line with its depot, style, color and
            // size codes and names.
            SqlBuilderEntity Sql = new SqlBuilderEntity(db);
            // For example "1001, 1002" becomes N'1001',N'1002', which fills the IN ( ) list below;
            // a null ids gives an empty string and so an empty list.
            ids = ToSqlInList(ids);

            // phnums is the quota line quantity, fhnums the summed sell quantity and cynums the
            // remainder. With nums 10 and sell lines of 4 and 3, fhnums is 7 and cynums 3; with no
            // sell line, fhnums is NULL while ISNULL keeps cynums at 10. Because sell.get_sure is
            // grouped on, sell documents with different get_sure values split one quota line into
            // several rows. isreceipt is '是' only where get_sure > 0, and '否' when no sell
            // document joined.
            Sql.Append(string.Format(@"
SELECT
            ROW_NUMBER () OVER ( ORDER BY main.code, style.styleid, color.colorid, size.showorder ) oid
          , main.id
          , main.code
          , main.selltype
          , sdepot.depotid sdepot_code
          , sdepot.s_name sdepot_name
          , depot.depotid depot_code
          , depot.s_name depot_name
          , main.salestype
          , main.comment
          , CASE WHEN sell.get_sure > 0 THEN '是' ELSE '否' END isreceipt
          , sku.clothingid
          , style.styleid style_code
          , style.s_name style_name
          , color.colorid color_code
          , color.colorname color_name
          , size.sizeid size_code
          , size.sizename size_name
          , mainsub.nums phnums
          , SUM ( sellsub.nums ) fhnums
          , mainsub.nums - SUM (isnull(sellsub.nums,0)) cynums
          , mainsub.x_price
          , mainsub.discount
          , mainsub.s_price
          , mainsub.nums * mainsub.s_price spsums
INTO
    {0}
FROM
            u_quota main
INNER JOIN  u_quotasub mainsub ON mainsub.code = main.id
LEFT JOIN   u_sell sell ON sell.cz_id = main.id
                             AND sell.sure > 0
LEFT JOIN   u_sellsub sellsub ON sellsub.code = sell.id
                                   AND sellsub.clothing_id = mainsub.clothing_id
INNER JOIN  b_depot sdepot ON sdepot.id = main.setdepot_id
INNER JOIN  b_depot depot ON depot.id = main.depot_id
INNER JOIN  b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN  b_style style ON style.id = sku.style_id
INNER JOIN  b_color color ON color.id = sku.color_id
INNER JOIN  b_size size ON size.id = sku.size_id
WHERE
            main.id IN ( {1} )
GROUP BY
            main.id
          , main.code
          , main.selltype
          , sdepot.depotid
          , sdepot.s_name
          , depot.depotid
          , depot.s_name
          , main.salestype
          , main.comment
          , sell.get_sure
          , sku.clothingid
          , style.styleid
          , style.s_name
          , color.colorid
          , color.colorname
          , size.sizeid
          , size.sizename
          , mainsub.nums
          , mainsub.x_price
          , mainsub.discount
          , mainsub.s_price
          , size.showorder
ORDER BY
            main.code
          , style.styleid
          , color.colorid
          , size.sizeid
;
", tablename, ids));

            // SELECT ... INTO creates tablename during this call, so the name passed in must not
            // belong to an existing table. oid follows size.showorder, while the final ORDER BY
            // uses size.sizeid.
            Sql.Execute(new { });
        }
        /// <summary>
        /// 销售单差异数量表(提供给插件)
        /// </summary>
        public DbArray GetSellpluginRepot(DbReport db, CloudParamEntity param, string ids)
        {
            // Runs the same quota-versus-sell comparison as GetSellDiffRepot, but without INTO, so
            // the rows come back to the caller instead of landing in a table.
            SqlBuilderEntity Sql = new SqlBuilderEntity(db);
            // Spaces around each id are trimmed before quoting, so " 7 " and "7" select the same
            // document.
            ids = ToSqlInList(ids);

            // Unlike the table-writing variant, the closing ORDER BY uses size.showorder, so the
            // returned rows come out in the same order as their oid numbers.
            Sql.Append(string.Format(@"
SELECT
            ROW_NUMBER () OVER ( ORDER BY main.code, style.styleid, color.colorid, size.showorder ) oid
          , main.id
          , main.code
          , main.selltype
          , sdepot.depotid sdepot_code
          , sdepot.s_name sdepot_name
          , depot.depotid depot_code
          , depot.s_name depot_name
          , main.salestype
          , main.comment
          , CASE WHEN sell.get_sure > 0 THEN '是' ELSE '否' END isreceipt
          , sku.clothingid
          , style.styleid style_code
          , style.s_name style_name
          , color.colorid color_code
          , color.colorname color_name
          , size.sizeid size_code
          , size.sizename size_name
          , mainsub.nums phnums
          , SUM ( sellsub.nums ) fhnums
          , mainsub.nums - SUM (isnull(sellsub.nums,0)) cynums
          , mainsub.x_price
          , mainsub.discount
          , mainsub.s_price
          , mainsub.nums * mainsub.s_price spsums
FROM
            u_quota main
INNER JOIN  u_quotasub mainsub ON mainsub.code = main.id
LEFT JOIN   u_sell sell ON sell.cz_id = main.id
                             AND sell.sure > 0
LEFT JOIN   u_sellsub sellsub ON sellsub.code = sell.id
                                   AND sellsub.clothing_id = mainsub.clothing_id
INNER JOIN  b_depot sdepot ON sdepot.id = main.setdepot_id
INNER JOIN  b_depot depot ON depot.id = main.depot_id
INNER JOIN  b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN  b_style style ON style.id = sku.style_id
INNER JOIN  b_color color ON color.id = sku.color_id
INNER JOIN  b_size size ON size.id = sku.size_id
WHERE
            main.id IN ( {0} )
GROUP BY
            main.id
          , main.code
          , main.selltype
          , sdepot.depotid
          , sdepot.s_name
          , depot.depotid
          , depot.s_name
          , main.salestype
          , main.comment
          , sell.get_sure
          , sku.clothingid
          , style.styleid
          , style.s_name
          , color.colorid
          , color.colorname
          , size.sizeid
          , size.sizename
          , mainsub.nums
          , mainsub.x_price
          , mainsub.discount
          , mainsub.s_price
          , size.showorder
ORDER BY
            main.code
          , style.styleid
          , color.colorid
          , size.showorder
;
", ids));

            return Sql.Query(new { });
        }
        #endregion

        #region 批发差异数量表   QuotaDifference
        /// <summary>
        /// 批发单差异数量表
        /// </summary>
        public void GetQuotaDiffRepot(DbReport db, CloudParamEntity param, string ids, string tablename)
        {
            // Compares each u_indent line in ids against reference totals instead of joining the
            // live documents. Quota and sell totals come from view_quotaref_ovnums, summed per
            // indent and clothing_id, and phnums comes from u_form_refsub.
            SqlBuilderEntity Sql = new SqlBuilderEntity(db);
            // The quoted list is placed after "a.id IN", so only indent ids select rows here.
            ids = ToSqlInList(ids);

            // ref_q is grouped before the join, so each indent line meets at most one ref_q row.
            // ref is grouped by code only and joined on the document id, so phnums is a
            // document-wide total repeated on every SKU row of that indent. The CASE expressions
            // show a zero sum as NULL, but the differences still subtract zero: with b.nums 20,
            // quota 15 and sell 12, quatacynums is 5 and sellcynums 8. View rows whose indent_id
            // is null or empty are dropped before grouping.
            Sql.Append(string.Format(@"
SELECT ROW_NUMBER() OVER (ORDER BY a.code,f.styleid,g.colorid,h.showorder) AS oid,a.id,a.code,a.selltype,
       c.depotid AS sdepot_code,c.s_name AS sdepot_name,d.depotid AS depot_code,d.s_name AS depot_name,a.salestype,
       a.comment,e.clothingid,f.styleid AS style_code,f.s_name AS style_name,g.colorid AS color_code,
       g.colorname AS color_name,h.sizeid AS size_code,h.sizename AS size_name,b.nums,
       CASE WHEN SUM(ISNULL(ref.xqph_nums,0)) = 0 THEN NULL ELSE SUM(ISNULL(ref.xqph_nums,0)) END AS phnums,
       CASE WHEN SUM(ISNULL(ref_q.xqph_nums,0)) = 0 THEN NULL ELSE SUM(ISNULL(ref_q.xqph_nums,0)) END AS sj_phnums,
       CASE WHEN SUM(ISNULL(ref_q.sell_nums,0)) = 0 THEN NULL ELSE SUM(ISNULL(ref_q.sell_nums,0)) END AS sellnums,
       b.nums - SUM(ISNULL(ref_q.xqph_nums,0)) AS quatacynums,
       b.nums - SUM(ISNULL(ref_q.sell_nums,0)) AS sellcynums,
       b.x_price,b.discount,b.s_price,b.nums * b.s_price AS spsums
INTO {0}
FROM u_indent AS a
INNER JOIN u_indentsub AS b ON b.code = a.id
INNER JOIN b_depot AS c ON c.id = a.setdepot_id
INNER JOIN b_depot AS d ON d.id = a.depot_id
INNER JOIN b_clothing AS e ON e.id = b.clothing_id
INNER JOIN b_style AS f ON f.id = e.style_id
INNER JOIN b_color AS g ON g.id = e.color_id
INNER JOIN b_size AS h ON h.id = e.size_id
LEFT JOIN (
	SELECT k1.indent_id,k1.clothing_id,SUM(k1.quota_nums) AS xqph_nums,SUM(k1.sell_nums) AS sell_nums
	FROM dbo.view_quotaref_ovnums AS k1
    WHERE ISNULL(k1.indent_id,'') != ''
	GROUP BY k1.indent_id,k1.clothing_id
) AS ref_q ON a.id = ref_q.indent_id AND ref_q.clothing_id = b.clothing_id
LEFT JOIN (SELECT code,SUM(xqph_nums) AS xqph_nums FROM u_form_refsub GROUP BY code) AS ref ON ref.code = a.id
WHERE a.id IN ( {1} )
GROUP BY a.id,a.code,a.selltype,c.depotid,c.s_name,d.depotid,d.s_name,a.salestype,a.comment,e.clothingid,f.styleid,
         f.s_name,g.colorid,g.colorname,h.sizeid,h.sizename,b.nums,b.x_price,b.discount,b.s_price,h.showorder
ORDER BY a.code,f.styleid,g.colorid,h.sizeid;", tablename, ids));

            // Nothing is returned; the results exist only in tablename once the statement
            // completes.
            Sql.Execute(new { });
        }
        /// <summary>
        /// 批发单差异数量表(提供给插件)
        /// </summary>
        public DbArray GetQuotapluginRepot(DbReport db, CloudParamEntity param, string ids)
        {
            // Builds the indent comparison from live documents rather than from the reference
            // view. It follows confirmed u_quota documents whose cz_id is the indent and their
            // lines for the same SKU, then confirmed u_sell documents whose cz_id is that quota
            // and their lines for the same SKU.
            SqlBuilderEntity Sql = new SqlBuilderEntity(db);
            ids = ToSqlInList(ids);

            // quotanums and sellnums are raw sums and stay NULL when nothing joined, while
            // quatacynums and sellcynums wrap each side in ISNULL. For nums 12 with quota 12 and
            // sell 9, the differences are 0 and 3. The columns differ from GetQuotaDiffRepot:
            // there is no phnums or sj_phnums, and the line quantity is returned as nums.
            Sql.Append(string.Format(@"
SELECT
            ROW_NUMBER () OVER ( ORDER BY main.code, style.styleid, color.colorid, size.showorder ) oid
          , main.id
          , main.code
          , main.selltype
          , sdepot.depotid sdepot_code
          , sdepot.s_name sdepot_name
          , depot.depotid depot_code
          , depot.s_name depot_name
          , main.salestype
          , main.comment
          , sku.clothingid
          , style.styleid style_code
          , style.s_name style_name
          , color.colorid color_code
          , color.colorname color_name
          , size.sizeid size_code
          , size.sizename size_name
          , mainsub.nums nums
          , SUM ( quotasub.nums ) quotanums
          , SUM ( sellsub.nums ) sellnums
          , mainsub.nums - SUM (isnull(quotasub.nums,0) ) quatacynums
          , mainsub.nums - SUM (isnull(sellsub.nums,0) ) sellcynums
          , mainsub.x_price
          , mainsub.discount
          , mainsub.s_price
          , mainsub.nums * mainsub.s_price spsums
FROM
            u_indent main
INNER JOIN  u_indentsub mainsub ON mainsub.code = main.id
LEFT JOIN   u_quota quota ON quota.cz_id = main.id
                             AND quota.sure > 0
LEFT JOIN   u_quotasub quotasub ON quotasub.code = quota.id
                                   AND quotasub.clothing_id = mainsub.clothing_id
LEFT JOIN   u_sell sell ON sell.cz_id = quota.id
                             AND sell.sure > 0
LEFT JOIN   u_sellsub sellsub ON sellsub.code = sell.id
                                   AND sellsub.clothing_id = quotasub.clothing_id
INNER JOIN  b_depot sdepot ON sdepot.id = main.setdepot_id
INNER JOIN  b_depot depot ON depot.id = main.depot_id
INNER JOIN  b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN  b_style style ON style.id = sku.style_id
INNER JOIN  b_color color ON color.id = sku.color_id
INNER JOIN  b_size size ON size.id = sku.size_id
WHERE
            main.id IN ( {0} )
GROUP BY
            main.id
          , main.code
          , main.selltype
          , sdepot.depotid
          , sdepot.s_name
          , depot.depotid
          , depot.s_name
          , main.salestype
          , main.comment
          , sku.clothingid
          , style.styleid
          , style.s_name
          , color.colorid
          , color.colorname
          , size.sizeid
          , size.sizename
          , mainsub.nums
          , mainsub.x_price
          , mainsub.discount
          , mainsub.s_price
          , size.showorder
ORDER BY
            main.code
          , style.styleid
          , color.colorid
          , size.showorder
;
", ids));
            // The rows are ordered by document code, style, color and size showorder, the same
            // order used for oid.
            return Sql.Query(new { });
        }
        #endregion

        #region 调拨单差异数量表  TQMoveDifference
        /// <summary>
        /// 调出单差异数量表
        /// </summary>
        public void GetTQMoveDiffRepot(DbReport db, CloudParamEntity param, string ids, string tablename)
        {
            // Compares outbound transfer plans (u_moveplan rows with d_type = 0) with confirmed
            // u_move documents whose cz_id is the plan, SKU by SKU.
            SqlBuilderEntity Sql = new SqlBuilderEntity(db);
            // The list is combined with the d_type test below, so both must hold for a plan to
            // appear.
            ids = ToSqlInList(ids);

            // tznums is the planned quantity, dbnums the moved total and cynums their difference,
            // so a plan line of 6 with moves of 2 and 2 gives dbnums 4 and cynums 2. A listed plan
            // whose d_type is not 0 produces no rows here. move.get_sure is grouped on and drives
            // isreceipt.
            Sql.Append(string.Format(@"
SELECT
            ROW_NUMBER () OVER ( ORDER BY main.code, style.styleid, color.colorid, size.showorder ) oid
          , main.id
          , main.code
          , main.selltype
          , sdepot.depotid sdepot_code
          , sdepot.s_name sdepot_name
          , depot.depotid depot_code
          , depot.s_name depot_name
          , main.salestype
          , main.comment
          , CASE WHEN move.get_sure > 0 THEN '是' ELSE '否' END isreceipt
          , sku.clothingid
          , style.styleid style_code
          , style.s_name style_name
          , color.colorid color_code
          , color.colorname color_name
          , size.sizeid size_code
          , size.sizename size_name
          , mainsub.nums tznums
          , SUM ( movesub.nums ) dbnums
          , mainsub.nums - SUM (isnull(movesub.nums,0)) cynums
          , mainsub.x_price
          , mainsub.discount
          , mainsub.s_price
          , mainsub.nums * mainsub.s_price spsums
INTO
    {0}
FROM
            u_moveplan main
INNER JOIN  u_moveplansub mainsub ON mainsub.code = main.id
LEFT JOIN   u_move move ON move.cz_id = main.id
                             AND move.sure > 0
LEFT JOIN   u_movesub movesub ON movesub.code = move.id
                                   AND movesub.clothing_id = mainsub.clothing_id
INNER JOIN  b_depot sdepot ON sdepot.id = main.setdepot_id
INNER JOIN  b_depot depot ON depot.id = main.depot_id
INNER JOIN  b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN  b_style style ON style.id = sku.style_id
INNER JOIN  b_color color ON color.id = sku.color_id
INNER JOIN  b_size size ON size.id = sku.size_id
WHERE
            main.d_type = 0
            AND main.id IN ( {1} )
GROUP BY
            main.id
          , main.code
          , main.selltype
          , sdepot.depotid
          , sdepot.s_name
          , depot.depotid
          , depot.s_name
          , main.salestype
          , main.comment
          , move.get_sure
          , sku.clothingid
          , style.styleid
          , style.s_name
          , color.colorid
          , color.colorname
          , size.sizeid
          , size.sizename
          , mainsub.nums
          , mainsub.x_price
          , mainsub.discount
          , mainsub.s_price
          , size.showorder
ORDER BY
            main.code
          , style.styleid
          , color.colorid
          , size.sizeid
;
", tablename, ids));

            // Execution creates tablename; the SQL text itself carries every value, including the
            // quoted ids.
            Sql.Execute(new { });
        }
        /// <summary>
        /// 调入单差异数量表
        /// </summary>
        public void GetKQMoveDiffRepot(DbReport db, CloudParamEntity param, string ids, string tablename)
        {
            // Same comparison as GetTQMoveDiffRepot but for plans with d_type = 1, measured
            // against confirmed u_msell documents instead of u_move, with the same output column
            // names.
            SqlBuilderEntity Sql = new SqlBuilderEntity(db);
            ids = ToSqlInList(ids);

            // msell.get_sure takes part in the grouping. A plan answered by one received and one
            // unreceived u_msell document therefore shows the same SKU twice, once marked '是' and
            // once '否', each carrying only its own share of dbnums and its own cynums.
            Sql.Append(string.Format(@"
SELECT
            ROW_NUMBER () OVER ( ORDER BY main.code, style.styleid, color.colorid, size.showorder ) oid
          , main.id
          , main.code
          , main.selltype
          , sdepot.depotid sdepot_code
          , sdepot.s_name sdepot_name
          , depot.depotid depot_code
          , depot.s_name depot_name
          , main.salestype
          , main.comment
          , CASE WHEN msell.get_sure > 0 THEN '是' ELSE '否' END isreceipt
          , sku.clothingid
          , style.styleid style_code
          , style.s_name style_name
          , color.colorid color_code
          , color.colorname color_name
          , size.sizeid size_code
          , size.sizename size_name
          , mainsub.nums tznums
          , SUM ( msellsub.nums ) dbnums
          , mainsub.nums - SUM (isnull(msellsub.nums,0)) cynums
          , mainsub.x_price
          , mainsub.discount
          , mainsub.s_price
          , mainsub.nums * mainsub.s_price spsums
INTO
    {0}
FROM
            u_moveplan main
INNER JOIN  u_moveplansub mainsub ON mainsub.code = main.id
LEFT JOIN   u_msell msell ON msell.cz_id = main.id
                             AND msell.sure > 0
LEFT JOIN   u_msellsub msellsub ON msellsub.code = msell.id
                                   AND msellsub.clothing_id = mainsub.clothing_id
INNER JOIN  b_depot sdepot ON sdepot.id = main.setdepot_id
INNER JOIN  b_depot depot ON depot.id = main.depot_id
INNER JOIN  b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN  b_style style ON style.id = sku.style_id
INNER JOIN  b_color color ON color.id = sku.color_id
INNER JOIN  b_size size ON size.id = sku.size_id
WHERE
            main.d_type = 1
            AND main.id IN ( {1} )
GROUP BY
            main.id
          , main.code
          , main.selltype
          , sdepot.depotid
          , sdepot.s_name
          , depot.depotid
          , depot.s_name
          , main.salestype
          , main.comment
          , msell.get_sure
          , sku.clothingid
          , style.styleid
          , style.s_name
          , color.colorid
          , color.colorname
          , size.sizeid
          , size.sizename
          , mainsub.nums
          , mainsub.x_price
          , mainsub.discount
          , mainsub.s_price
          , size.showorder
ORDER BY
            main.code
          , style.styleid
          , color.colorid
          , size.sizeid
;
", tablename, ids));

            Sql.Execute(new { });
        }
        #endregion

        #region 进仓通知单检查表   IndepotDiffRepot
        /// <summary>
        /// 进仓通知单检查表
        /// </summary>
        public void GetIndepotDiffRepot(DbReport db, CloudParamEntity param, string ids, string tablename)
        {
            // Checks inbound notices (u_indepotplan) against confirmed u_indepot receipts whose
            // cz_id is the notice, naming the party through b_merchant via merchant_id.
            SqlBuilderEntity Sql = new SqlBuilderEntity(db);
            ids = ToSqlInList(ids);

            // Unlike most reports here, cynums wraps both sides in ISNULL, so a line with NULL
            // nums and receipts of 3 yields -3 instead of NULL. dhnums is the notice quantity and
            // rknums the received total. The INNER JOIN on b_merchant drops notices whose
            // merchant_id finds no merchant row, and there is no isreceipt column.
            Sql.Append(string.Format(@"
SELECT
            ROW_NUMBER () OVER ( ORDER BY main.code, style.styleid, color.colorid, size.showorder ) oid
          , main.id
          , main.code
          , main.selltype
          , merchant.merchantid merchant_code
          , merchant.s_name merchant_name
          , depot.depotid depot_code
          , depot.s_name depot_name
          , main.salestype
          , main.comment
          , sku.clothingid
          , style.styleid style_code
          , style.s_name style_name
          , color.colorid color_code
          , color.colorname color_name
          , size.sizeid size_code
          , size.sizename size_name
          , mainsub.nums dhnums
          , SUM ( indepotsub.nums ) rknums
          , isnull(mainsub.nums,0) - isnull(SUM ( indepotsub.nums ),0) cynums
          , mainsub.x_price
          , mainsub.discount
          , mainsub.s_price
          , mainsub.nums * mainsub.s_price spsums
INTO
    {0}
FROM
            u_indepotplan main
INNER JOIN  u_indepotplansub mainsub ON mainsub.code = main.id
LEFT JOIN   u_indepot indepot ON indepot.cz_id = main.id
                             AND indepot.sure > 0
LEFT JOIN   u_indepotsub indepotsub ON indepotsub.code = indepot.id
                                   AND indepotsub.clothing_id = mainsub.clothing_id
INNER JOIN  b_merchant merchant ON merchant.id = main.merchant_id
INNER JOIN  b_depot depot ON depot.id = main.depot_id
INNER JOIN  b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN  b_style style ON style.id = sku.style_id
INNER JOIN  b_color color ON color.id = sku.color_id
INNER JOIN  b_size size ON size.id = sku.size_id
WHERE
            main.id IN ( {1} )
GROUP BY
            main.id
          , main.code
          , main.selltype
          , merchant.merchantid
          , merchant.s_name
          , depot.depotid
          , depot.s_name
          , main.salestype
          , main.comment
          , sku.clothingid
          , style.styleid
          , style.s_name
          , color.colorid
          , color.colorname
          , size.sizeid
          , size.sizename
          , mainsub.nums
          , mainsub.x_price
          , mainsub.discount
          , mainsub.s_price
          , size.showorder
ORDER BY
            main.code
          , style.styleid
          , color.colorid
          , size.sizeid
;
", tablename, ids));

            Sql.Execute(new { });
        }
        #endregion

        #region 计划生产差异数量表  PlanDifference
        /// <summary>
        /// 计划生产差异数量表
        /// </summary>
        public string GetPlanDiffRepot(DbReport db, CloudParamEntity param, string ids)
        {
            // Compares production plan lines (u_plan) with confirmed u_make documents that
            // reference the plan, and returns the name of the result table instead of taking one
            // as a parameter.
            SqlBuilderEntity Sql = new SqlBuilderEntity(db);
            ids = ToSqlInList(ids);

            // Subquery c sums u_makesub quantities per cz_id and clothing_id before the join, so
            // each plan line meets at most one c row and no outer GROUP BY is needed. jhnums is
            // planned, zdnums made and cynums the difference, with both sides wrapped in ISNULL:
            // planned 50 against makes of 30 and 25 gives zdnums 55 and cynums -5. The INTO target
            // is the token @@temptable, and xuhao numbers rows by code and clothingid.
            Sql.Append(string.Format(@"
SELECT 
ROW_NUMBER() OVER(ORDER BY a.code,f.clothingid) as xuhao,
a.code,
a.selltype,
d.supplierid,
d.s_name as suppliername,
e.depotid,
e.s_name as depotname,
a.salestype,
a.comment,
f.clothingid,
g.styleid,
g.s_name as stylename,
h.colorid,
h.colorname,
i.sizeid,
i.sizename,
b.nums as jhnums,
c.nums as zdnums,
ISNULL(b.nums,0)-ISNULL(c.nums,0) as cynums,
b.x_price,
b.discount,
b.s_price,
b.nums*b.s_price as spsums
INTO @@temptable
FROM u_plan a 
INNER JOIN u_plansub b on a.id=b.code
INNER JOIN b_supplier d on a.supplier_id=d.id
INNER JOIN b_depot e on a.depot_id=e.id
INNER JOIN b_clothing f on b.clothing_id=f.id
INNER JOIN b_style g on f.style_id=g.id
INNER JOIN b_color h on f.color_id=h.id
INNER JOIN b_size i on f.size_id=i.id
LEFT JOIN 
(
    --参照计划单的制造数量
    SELECT aa.cz_id,bb.clothing_id,SUM(bb.nums) as nums
    FROM u_make aa
    INNER JOIN u_makesub bb on aa.id=bb.code
    WHERE aa.sure>0
    GROUP BY aa.cz_id,bb.clothing_id
)c on a.id=c.cz_id and b.clothing_id=c.clothing_id 
WHERE a.id IN ({0})

", ids));
            Sql.Execute(new { });
            // The table name is read from the builder after Execute and handed back, so the caller
            // learns where the rows went from this return value.
            return Sql.TableName;
        }
        #endregion

        #region 制造单与裁床对比差异表  MakeDifference
        /// <summary>
        /// 制造单与裁床对比差异表
        /// </summary>
        public string GetMakeDiffRepot(DbReport db, CloudParamEntity param, string ids)
        {
            // Same shape as GetPlanDiffRepot one step later: u_make lines against confirmed
            // u_plansked documents that reference the make order. zdnums is the ordered quantity
            // and ccnums the summed u_planskedsub quantity.
            SqlBuilderEntity Sql = new SqlBuilderEntity(db);
            ids = ToSqlInList(ids);
            // A make line with no confirmed u_plansked gets ccnums NULL and a cynums equal to its
            // own nums, thanks to the ISNULL on the right side; for nums 40 with 36 scheduled,
            // cynums is 4.
            Sql.Append(string.Format(@"
SELECT 
ROW_NUMBER() OVER(ORDER BY a.code,f.clothingid) as xuhao,
a.code,
a.selltype,
d.supplierid,
d.s_name as suppliername,
e.depotid,
e.s_name as depotname,
a.salestype,
a.comment,
f.clothingid,
g.styleid,
g.s_name as stylename,
h.colorid,
h.colorname,
i.sizeid,
i.sizename,
b.nums as zdnums,
c.nums as ccnums,
ISNULL(b.nums,0)-ISNULL(c.nums,0) as cynums,
b.x_price,
b.discount,
b.s_price,
b.nums*b.s_price as spsums
INTO @@temptable
FROM u_make a 
INNER JOIN u_makesub b on a.id=b.code
INNER JOIN b_supplier d on a.supplier_id=d.id
INNER JOIN b_depot e on a.depot_id=e.id
INNER JOIN b_clothing f on b.clothing_id=f.id
INNER JOIN b_style g on f.style_id=g.id
INNER JOIN b_color h on f.color_id=h.id
INNER JOIN b_size i on f.size_id=i.id
LEFT JOIN 
(
    --参照制造单的裁床数量
    SELECT aa.cz_id,bb.clothing_id,SUM(bb.nums) as nums
    FROM u_plansked aa
    INNER JOIN u_planskedsub bb on aa.id=bb.code
    WHERE aa.sure>0
    GROUP BY aa.cz_id,bb.clothing_id
)c on a.id=c.cz_id and b.clothing_id=c.clothing_id 
WHERE a.id IN ({0})

", ids));
            Sql.Execute(new { });
            // As with the plan report, the caller gets the result table name only through this
            // return value.
            return Sql.TableName;
        }
        #endregion

        #region 出仓通知检查单对比差异表   OutindentChkDiffRepot

        /// <summary>
        /// 出仓通知检查单对比差异表
        /// </summary>
        public void GetOutindentChkDiffRepot(DbReport db, CloudParamEntity param, string ids, string tablename)
        {
            // Compares outbound check sheets (u_outindentchk) with confirmed u_outindentset
            // documents whose cz_id is the sheet. spnums is the sheet quantity, thnums the summed
            // set quantity for the same SKU and cynums what remains.
            SqlBuilderEntity Sql = new SqlBuilderEntity(db);
            ids = ToSqlInList(ids);

            // The further joins to confirmed u_outindent documents of each set feed only
            // isreceipt. Because that join already requires outindent.sure > 0, isreceipt is '是'
            // whenever such a document exists and '否' otherwise. Grouping on outindent.sure means
            // sets answered by outindent documents with different sure values split into separate
            // rows.
            Sql.Append(string.Format(@"
SELECT
            ROW_NUMBER () OVER ( ORDER BY main.code, style.styleid, color.colorid, size.showorder ) oid
          , main.id
          , main.code
          , main.selltype
          , sdepot.depotid sdepot_code
          , sdepot.s_name sdepot_name
          , depot.depotid depot_code
          , depot.s_name depot_name
          , main.salestype
          , main.comment
          , CASE WHEN outindent.sure > 0 THEN '是' ELSE '否' END isreceipt
          , sku.clothingid
          , style.styleid style_code
          , style.s_name style_name
          , color.colorid color_code
          , color.colorname color_name
          , size.sizeid size_code
          , size.sizename size_name
          , mainsub.nums spnums
          , SUM ( outindentsetsub.nums) thnums
          , mainsub.nums - SUM (isnull(outindentsetsub.nums,0)) cynums
          , mainsub.x_price
          , mainsub.discount
          , mainsub.s_price
          , mainsub.nums * mainsub.s_price spsums
INTO
    {0}
FROM u_outindentchk main
INNER JOIN  u_outindentchksub mainsub ON mainsub.code = main.id
LEFT JOIN  u_outindentset outindentset ON outindentset.cz_id = main.id AND outindentset.sure > 0
LEFT JOIN  u_outindentsetsub outindentsetsub ON outindentsetsub.code = outindentset.id AND outindentsetsub.clothing_id = mainsub.clothing_id
LEFT JOIN  u_outindent outindent ON outindent.cz_id = outindentset.id AND outindent.sure > 0
LEFT JOIN  u_outindentsub outindentsub ON outindentsub.code = outindent.id AND outindentsub.clothing_id = outindentsetsub.clothing_id
INNER JOIN  b_depot sdepot ON sdepot.id = main.setdepot_id
INNER JOIN  b_depot depot ON depot.id = main.depot_id
INNER JOIN  b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN  b_style style ON style.id = sku.style_id
INNER JOIN  b_color color ON color.id = sku.color_id
INNER JOIN  b_size size ON size.id = sku.size_id
WHERE
            main.id IN ( {1} )
GROUP BY
            main.id
          , main.code
          , main.selltype
          , sdepot.depotid
          , sdepot.s_name
          , depot.depotid
          , depot.s_name
          , main.salestype
          , main.comment
          , outindent.sure
          , sku.clothingid
          , style.styleid
          , style.s_name
          , color.colorid
          , color.colorname
          , size.sizeid
          , size.sizename
          , mainsub.nums
          , mainsub.x_price
          , mainsub.discount
          , mainsub.s_price
          , size.showorder
ORDER BY
            main.code
          , style.styleid
          , color.colorid
          , size.sizeid
;
", tablename, ids));

            Sql.Execute(new { });
        }

        /// <summary>
        /// Returns the same check-sheet versus set comparison as GetOutindentChkDiffRepot straight
        /// to the caller. The rows are ordered by showorder, so their order matches oid.
        /// </summary>
        public DbArray GetOutindentpluginRepot(DbReport db, CloudParamEntity param, string ids)
        {
            SqlBuilderEntity Sql = new SqlBuilderEntity(db);
            // The ids here are u_outindentchk ids, as in the table-writing variant.
            ids = ToSqlInList(ids);

            Sql.Append(string.Format(@"
SELECT
            ROW_NUMBER () OVER ( ORDER BY main.code, style.styleid, color.colorid, size.showorder ) oid
          , main.id
          , main.code
          , main.selltype
          , sdepot.depotid sdepot_code
          , sdepot.s_name sdepot_name
          , depot.depotid depot_code
          , depot.s_name depot_name
          , main.salestype
          , main.comment
          , CASE WHEN outindent.sure > 0 THEN '是' ELSE '否' END isreceipt
          , sku.clothingid
          , style.styleid style_code
          , style.s_name style_name
          , color.colorid color_code
          , color.colorname color_name
          , size.sizeid size_code
          , size.sizename size_name
          , mainsub.nums spnums
          , SUM ( outindentsetsub.nums) thnums
          , mainsub.nums - SUM (isnull(outindentsetsub.nums,0)) cynums
          , mainsub.x_price
          , mainsub.discount
          , mainsub.s_price
          , mainsub.nums * mainsub.s_price spsums
FROM u_outindentchk main
INNER JOIN  u_outindentchksub mainsub ON mainsub.code = main.id
LEFT JOIN  u_outindentset outindentset ON outindentset.cz_id = main.id AND outindentset.sure > 0
LEFT JOIN  u_outindentsetsub outindentsetsub ON outindentsetsub.code = outindentset.id AND outindentsetsub.clothing_id = mainsub.clothing_id
LEFT JOIN  u_outindent outindent ON outindent.cz_id = outindentset.id AND outindent.sure > 0
LEFT JOIN  u_outindentsub outindentsub ON outindentsub.code = outindent.id AND outindentsub.clothing_id = outindentsetsub.clothing_id
INNER JOIN  b_depot sdepot ON sdepot.id = main.setdepot_id
INNER JOIN  b_depot depot ON depot.id = main.depot_id
INNER JOIN  b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN  b_style style ON style.id = sku.style_id
INNER JOIN  b_color color ON color.id = sku.color_id
INNER JOIN  b_size size ON size.id = sku.size_id
WHERE
            main.id IN ( {0} )
GROUP BY
            main.id
          , main.code
          , main.selltype
          , sdepot.depotid
          , sdepot.s_name
          , depot.depotid
          , depot.s_name
          , main.salestype
          , main.comment
          , outindent.sure
          , sku.clothingid
          , style.styleid
          , style.s_name
          , color.colorid
          , color.colorname
          , size.sizeid
          , size.sizename
          , mainsub.nums
          , mainsub.x_price
          , mainsub.discount
          , mainsub.s_price
          , size.showorder
ORDER BY
            main.code
          , style.styleid
          , color.colorid
          , size.showorder
;
", ids));
            return Sql.Query(new { });
        }
        #endregion

        #region 出仓审批对比差异表   OutindentChkDiff

        /// <summary>
        /// 出仓审批对比差异表
        /// </summary>
        public void GetOutindentChkDiff(DbReport db, CloudParamEntity param, string ids, string tablename)
        {
            // Reverses the direction of the other check reports: the rows are request lines of
            // u_outindentsq, while the ids are u_outindentchk ids, matched through confirmed check
            // documents whose cz_id is the request.
            SqlBuilderEntity Sql = new SqlBuilderEntity(db);
            ids = ToSqlInList(ids);

            // The WHERE clause filters on outindentchk.id, so a request with no confirmed check
            // has a NULL id there and drops out; only requests linked to a listed check appear.
            // spnums is the check quantity, thnums the request quantity, and cynums is check minus
            // request: checked 8 against requested 10 gives -2.
            Sql.Append(string.Format(@"
SELECT
            ROW_NUMBER () OVER ( ORDER BY main.code, style.styleid, color.colorid, size.showorder ) oid
          , main.id
          , main.code
          , main.selltype
          , sdepot.depotid sdepot_code
          , sdepot.s_name sdepot_name
          , depot.depotid depot_code
          , depot.s_name depot_name
          , main.salestype
          , main.comment
          , sku.clothingid
          , style.styleid style_code
          , style.s_name style_name
          , color.colorid color_code
          , color.colorname color_name
          , size.sizeid size_code
          , size.sizename size_name
          , outindentchksub.nums spnums
          , SUM ( mainsub.nums) thnums
          , SUM (isnull(outindentchksub.nums,0)) - SUM (isnull(mainsub.nums,0)) cynums
          , mainsub.x_price
          , mainsub.discount
          , mainsub.s_price
          , mainsub.nums * mainsub.s_price spsums
INTO
    {0}
FROM u_outindentsq main
INNER JOIN  u_outindentsqsub mainsub ON mainsub.code = main.id
LEFT JOIN  u_outindentchk outindentchk ON outindentchk.cz_id = main.id AND outindentchk.sure > 0
LEFT JOIN  u_outindentchksub outindentchksub ON outindentchksub.code = outindentchk.id AND outindentchksub.clothing_id = mainsub.clothing_id
INNER JOIN  b_depot sdepot ON sdepot.id = main.setdepot_id
INNER JOIN  b_depot depot ON depot.id = main.depot_id
INNER JOIN  b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN  b_style style ON style.id = sku.style_id
INNER JOIN  b_color color ON color.id = sku.color_id
INNER JOIN  b_size size ON size.id = sku.size_id
WHERE
            outindentchk.id IN ( {1} )
GROUP BY
            main.id
          , main.code
          , main.selltype
          , sdepot.depotid
          , sdepot.s_name
          , depot.depotid
          , depot.s_name
          , main.salestype
          , main.comment
          , sku.clothingid
          , style.styleid
          , style.s_name
          , color.colorid
          , color.colorname
          , size.sizeid
          , size.sizename
          , mainsub.nums
          , outindentchksub.nums
          , mainsub.x_price
          , mainsub.discount
          , mainsub.s_price
          , size.showorder
ORDER BY
            main.code
          , style.styleid
          , color.colorid
          , size.sizeid
;
", tablename, ids));

            Sql.Execute(new { });
        }
        #endregion

        /// <summary>
        /// Plugin variant that starts from the check sheet itself and finds the request through
        /// main.cz_id (outindentsq.id = main.cz_id). The link therefore runs from check to request,
        /// the opposite cz_id direction from GetOutindentChkDiff.
        /// </summary>
        public DbArray GetOutindentChkplugin(DbReport db, CloudParamEntity param, string ids)
        {
            SqlBuilderEntity Sql = new SqlBuilderEntity(db);
            ids = ToSqlInList(ids);

            // Here spnums is the check line, thnums the summed request lines for the same SKU, and
            // cynums is check minus request, so a check of 5 against a request of 7 gives -2. A
            // check with no confirmed request keeps its own quantity as cynums. The isreceipt
            // column and its grouping are commented out in this query.
            Sql.Append(string.Format(@"
SELECT
            ROW_NUMBER () OVER ( ORDER BY main.code, style.styleid, color.colorid, size.showorder ) oid
          , main.id
          , main.code
          , main.selltype
          , sdepot.depotid sdepot_code
          , sdepot.s_name sdepot_name
          , depot.depotid depot_code
          , depot.s_name depot_name
          , main.salestype
          , main.comment
          --, CASE WHEN outindent.sure > 0 THEN '是' ELSE '否' END isreceipt
          , sku.clothingid
          , style.styleid style_code
          , style.s_name style_name
          , color.colorid color_code
          , color.colorname color_name
          , size.sizeid size_code
          , size.sizename size_name
          , mainsub.nums spnums
          , SUM ( outindentsqsub.nums) thnums
          , mainsub.nums - SUM (isnull(outindentsqsub.nums,0)) cynums
          , mainsub.x_price
          , mainsub.discount
          , mainsub.s_price
          , mainsub.nums * mainsub.s_price spsums
FROM u_outindentchk main
INNER JOIN  u_outindentchksub mainsub ON mainsub.code = main.id
LEFT JOIN  u_outindentsq outindentsq ON outindentsq.id = main.cz_id AND outindentsq.sure > 0
LEFT JOIN  u_outindentsqsub outindentsqsub ON outindentsqsub.code = outindentsq.id AND outindentsqsub.clothing_id = mainsub.clothing_id
INNER JOIN  b_depot sdepot ON sdepot.id = main.setdepot_id
INNER JOIN  b_depot depot ON depot.id = main.depot_id
INNER JOIN  b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN  b_style style ON style.id = sku.style_id
INNER JOIN  b_color color ON color.id = sku.color_id
INNER JOIN  b_size size ON size.id = sku.size_id
WHERE
            main.id IN ( {0} )
GROUP BY
            main.id
          , main.code
          , main.selltype
          , sdepot.depotid
          , sdepot.s_name
          , depot.depotid
          , depot.s_name
          , main.salestype
          , main.comment
          --, outindent.sure
          , sku.clothingid
          , style.styleid
          , style.s_name
          , color.colorid
          , color.colorname
          , size.sizeid
          , size.sizename
          , mainsub.nums
          , mainsub.x_price
          , mainsub.discount
          , mainsub.s_price
          , size.showorder
ORDER BY
            main.code
          , style.styleid
          , color.colorid
          , size.showorder
;
", ids));
            // The returned rows carry the check quantities under the same aliases the table report
            // uses, ordered to match oid.
            return Sql.Query(new { });
        }
        /// <summary>
        /// Runs the GetOutindentChkDiff query without INTO and filters on the request (main.id)
        /// instead of the check, so the ids here are u_outindentsq ids. A request with no confirmed
        /// check still appears, with NULL spnums and cynums equal to minus its requested total: a
        /// request of 4 gives -4.
        /// </summary>
        public DbArray Getoutindentsqplugin(DbReport db, CloudParamEntity param, string ids)
        {
            SqlBuilderEntity Sql = new SqlBuilderEntity(db);
            ids = ToSqlInList(ids);

            Sql.Append(string.Format(@"
SELECT
            ROW_NUMBER () OVER ( ORDER BY main.code, style.styleid, color.colorid, size.showorder ) oid
          , main.id
          , main.code
          , main.selltype
          , sdepot.depotid sdepot_code
          , sdepot.s_name sdepot_name
          , depot.depotid depot_code
          , depot.s_name depot_name
          , main.salestype
          , main.comment
          , sku.clothingid
          , style.styleid style_code
          , style.s_name style_name
          , color.colorid color_code
          , color.colorname color_name
          , size.sizeid size_code
          , size.sizename size_name
          , outindentchksub.nums spnums
          , SUM ( mainsub.nums) thnums
          , SUM (isnull(outindentchksub.nums,0)) - SUM (isnull(mainsub.nums,0)) cynums
          , mainsub.x_price
          , mainsub.discount
          , mainsub.s_price
          , mainsub.nums * mainsub.s_price spsums
FROM u_outindentsq main
INNER JOIN  u_outindentsqsub mainsub ON mainsub.code = main.id
LEFT JOIN  u_outindentchk outindentchk ON outindentchk.cz_id = main.id AND outindentchk.sure > 0
LEFT JOIN  u_outindentchksub outindentchksub ON outindentchksub.code = outindentchk.id AND outindentchksub.clothing_id = mainsub.clothing_id
INNER JOIN  b_depot sdepot ON sdepot.id = main.setdepot_id
INNER JOIN  b_depot depot ON depot.id = main.depot_id
INNER JOIN  b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN  b_style style ON style.id = sku.style_id
INNER JOIN  b_color color ON color.id = sku.color_id
INNER JOIN  b_size size ON size.id = sku.size_id
WHERE
            main.id IN ( {0} )
GROUP BY
            main.id
          , main.code
          , main.selltype
          , sdepot.depotid
          , sdepot.s_name
          , depot.depotid
          , depot.s_name
          , main.salestype
          , main.comment
          , sku.clothingid
          , style.styleid
          , style.s_name
          , color.colorid
          , color.colorname
          , size.sizeid
          , size.sizename
          , mainsub.nums
          , outindentchksub.nums
          , mainsub.x_price
          , mainsub.discount
          , mainsub.s_price
          , size.showorder
ORDER BY
            main.code
          , style.styleid
          , color.colorid
          , size.sizeid
;
", ids));
            return Sql.Query(new { });
        }
        #region 退仓单退仓中间
        /// <summary>
        /// 销售单退仓中间差异表
        /// </summary>
        public void GetSellTmboxDiffRepot(DbReport db, CloudParamEntity param, string ids, string tablename)
        {
            // Compares each u_sell line with the u_tmbox lines whose cz_id is that sell document,
            // per SKU; no sure test is applied to u_tmbox. mainsub.nums is not in the GROUP BY, so
            // fhnums and spsums take MAX over the grouped sell lines while zxnums sums the box
            // lines: a line of 12 with boxes of 5 and 4 gives zxnums 9 and cynums 3.
            SqlBuilderEntity Sql = new SqlBuilderEntity(db);
            ids = ToSqlInList(ids);

            // seatid lists the seats for the SKU's style and color in the fdepot (setdepot_id)
            // depot. Each candidate seat comes from the style-color default seat first, then a
            // style seat line, then the style default seat. FOR XML PATH('') joins the distinct
            // seat ids with a comma after each, ISNULL supplies a lone comma when there is none,
            // and the result goes through dbo.func_trim_last. The depot aliases are swapped
            // relative to the other reports: sdepot_* comes from main.depot_id and depot_* from
            // main.setdepot_id.
            Sql.Append(string.Format(@"
SELECT
    ROW_NUMBER() OVER (ORDER BY main.code, style.styleid, color.colorid, size.showorder) oid
  , mainsub.clothing_id
  , sku.clothingid
  , style.styleid
  , MAX(mainsub.nums) fhnums
  , SUM(maintm.nums) zxnums
  , MAX(ISNULL(mainsub.nums, 0)) - SUM(ISNULL(maintm.nums, 0)) cynums
  , dbo.func_trim_last(ISNULL((
                                  SELECT
                                      seat.seatid + ','
                                  FROM b_clothing skuc
                                  LEFT JOIN b_seatstylec bssc ON bssc.style_id = skuc.style_id
                                                                 AND bssc.color_id = skuc.color_id
                                                                 AND bssc.depot_id = fdepot.id
                                  LEFT JOIN b_seatstylecsub bsscs ON bsscs.code = bssc.id
                                  LEFT JOIN b_seatstyle bss ON bss.style_id = skuc.style_id
                                                               --AND bss.depot_id = bssc.depot_id
                                                               AND bss.depot_id = fdepot.id
                                  LEFT JOIN b_seatstylesub bsss ON bsss.code = bss.id
                                  LEFT JOIN b_seat seat ON seat.id = ISNULL(bssc.defseat_id, ISNULL(bsss.seat_id, bss.defseat_id))
                                  WHERE ISNULL(bssc.defseat_id, ISNULL(bsss.seat_id, bss.defseat_id)) IS NOT NULL
                                        AND skuc.id = sku.id
                                  GROUP BY seat.seatid
                                  FOR XML PATH('')
                              ), ','
                             )
                      ) seatid
  , main.id
  , main.code
  , main.selltype
  , sdepot.id sdepot_id
  , sdepot.depotid sdepot_code
  , sdepot.s_name sdepot_name
  , fdepot.id fdepot_id
  , fdepot.depotid depot_code
  , fdepot.s_name depot_name
  , main.salestype
  , main.comment
  , style.styleid style_code
  , style.s_name style_name
  , color.colorid color_code
  , color.colorname color_name
  , size.sizeid size_code
  , size.sizename size_name
  , mainsub.x_price
  , mainsub.s_price
  , mainsub.discount
  , MAX(mainsub.s_price * mainsub.nums) spsums
INTO
    {0}
FROM u_sell main
INNER JOIN u_sellsub mainsub ON mainsub.code = main.id
LEFT JOIN
(
    SELECT
        tm.cz_id
      , tmsub.clothing_id
      , tmsub.nums
    FROM u_tmbox tm
    INNER JOIN u_tmboxsub tmsub ON tmsub.code = tm.id
) maintm ON maintm.cz_id = main.id
            AND maintm.clothing_id = mainsub.clothing_id
INNER JOIN b_depot sdepot ON sdepot.id = main.depot_id
INNER JOIN b_depot fdepot ON fdepot.id = main.setdepot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN b_style style ON style.id = sku.style_id
INNER JOIN b_color color ON color.id = sku.color_id
INNER JOIN b_size size ON size.id = sku.size_id
WHERE main.id IN ( {1} )
GROUP BY mainsub.clothing_id
       , sku.id
       , sku.clothingid
       , style.styleid
       , main.id
       , main.code
       , main.selltype
       , sdepot.id
       , sdepot.depotid
       , sdepot.s_name
       , fdepot.id
       , fdepot.depotid
       , fdepot.s_name
       , main.salestype
       , main.comment
       , style.styleid
       , style.s_name
       , color.colorid
       , color.colorname
       , size.sizeid
       , size.sizename
       , size.showorder
       , mainsub.x_price
       , mainsub.s_price
       , mainsub.discount
;
", tablename, ids));

            Sql.Execute(new { });
        }
        #endregion
        #region 销售交货单退仓中间
        /// <summary>
        /// 销售交货单退仓中间差异表
        /// </summary>
        public void GetSelljhTmboxDiffRepot(DbReport db, CloudParamEntity param, string ids, string tablename)
        {
            // Same report as GetSellTmboxDiffRepot with u_selljh and its lines as the source;
            // u_tmbox lines count when their cz_id equals the u_selljh id.
            SqlBuilderEntity Sql = new SqlBuilderEntity(db);
            ids = ToSqlInList(ids);

            // There is no closing ORDER BY, only the oid numbering by code, style, color and size
            // showorder. The seat list, the MAX-based fhnums and the swapped depot aliases behave
            // as in the sell version.
            Sql.Append(string.Format(@"
SELECT
    ROW_NUMBER() OVER (ORDER BY main.code, style.styleid, color.colorid, size.showorder) oid
  , mainsub.clothing_id
  , sku.clothingid
  , style.styleid
  , MAX(mainsub.nums) fhnums
  , SUM(maintm.nums) zxnums
  , MAX(ISNULL(mainsub.nums, 0)) - SUM(ISNULL(maintm.nums, 0)) cynums
  , dbo.func_trim_last(ISNULL((
                                  SELECT
                                      seat.seatid + ','
                                  FROM b_clothing skuc
                                  LEFT JOIN b_seatstylec bssc ON bssc.style_id = skuc.style_id
                                                                 AND bssc.color_id = skuc.color_id
                                                                 AND bssc.depot_id = fdepot.id
                                  LEFT JOIN b_seatstylecsub bsscs ON bsscs.code = bssc.id
                                  LEFT JOIN b_seatstyle bss ON bss.style_id = skuc.style_id
                                                               --AND bss.depot_id = bssc.depot_id
                                                               AND bss.depot_id = fdepot.id
                                  LEFT JOIN b_seatstylesub bsss ON bsss.code = bss.id
                                  LEFT JOIN b_seat seat ON seat.id = ISNULL(bssc.defseat_id, ISNULL(bsss.seat_id, bss.defseat_id))
                                  WHERE ISNULL(bssc.defseat_id, ISNULL(bsss.seat_id, bss.defseat_id)) IS NOT NULL
                                        AND skuc.id = sku.id
                                  GROUP BY seat.seatid
                                  FOR XML PATH('')
                              ), ','
                             )
                      ) seatid
  , main.id
  , main.code
  , main.selltype
  , sdepot.id sdepot_id
  , sdepot.depotid sdepot_code
  , sdepot.s_name sdepot_name
  , fdepot.id fdepot_id
  , fdepot.depotid depot_code
  , fdepot.s_name depot_name
  , main.salestype
  , main.comment
  , style.styleid style_code
  , style.s_name style_name
  , color.colorid color_code
  , color.colorname color_name
  , size.sizeid size_code
  , size.sizename size_name
  , mainsub.x_price
  , mainsub.s_price
  , mainsub.discount
  , MAX(mainsub.s_price * mainsub.nums) spsums
INTO
    {0}
FROM u_selljh main
INNER JOIN u_selljhsub mainsub ON mainsub.code = main.id
LEFT JOIN
(
    SELECT
        tm.cz_id
      , tmsub.clothing_id
      , tmsub.nums
    FROM u_tmbox tm
    INNER JOIN u_tmboxsub tmsub ON tmsub.code = tm.id
) maintm ON maintm.cz_id = main.id
            AND maintm.clothing_id = mainsub.clothing_id
INNER JOIN b_depot sdepot ON sdepot.id = main.depot_id
INNER JOIN b_depot fdepot ON fdepot.id = main.setdepot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN b_style style ON style.id = sku.style_id
INNER JOIN b_color color ON color.id = sku.color_id
INNER JOIN b_size size ON size.id = sku.size_id
WHERE main.id IN ( {1} )
GROUP BY mainsub.clothing_id
       , sku.id
       , sku.clothingid
       , style.styleid
       , main.id
       , main.code
       , main.selltype
       , sdepot.id
       , sdepot.depotid
       , sdepot.s_name
       , fdepot.id
       , fdepot.depotid
       , fdepot.s_name
       , main.salestype
       , main.comment
       , style.styleid
       , style.s_name
       , color.colorid
       , color.colorname
       , size.sizeid
       , size.sizename
       , size.showorder
       , mainsub.x_price
       , mainsub.s_price
       , mainsub.discount
;
", tablename, ids));

            Sql.Execute(new { });
        }
        #endregion
        #region 盘点单差异表
        /// <summary>
        /// 盘点单差异表
        /// </summary>
        public void GetInventoryDiffRepot(DbReport db, CloudParamEntity param, string ids, string tablename)
        {
            // Lists every line of the u_inventory documents in ids and adds the seat ids for the
            // line's style and color in the inventory depot. Each row carries the counted quantity
            // b.nums (aliased dnums), the book quantity k_num and the difference b.dnums (aliased
            // cynums).
            SqlBuilderEntity Sql = new SqlBuilderEntity(db);
            ids = ToSqlInList(ids);

            // Two temp tables are built first. #temp_seat holds distinct style, color and seatid
            // triples from view_depot_clothing_seat for the inventory depot, and #temp_seatstr
            // joins each style-color's seat ids into one string, STUFF removing the leading comma
            // (seats A1 and B2 become A1,B2). The OBJECT_ID checks drop tables of the same name
            // left on the connection so SELECT INTO can create them again.
            Sql.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#temp_seat') <> 0 DROP TABLE #temp_seat
SELECT c.style_id,c.color_id,e.seatid 
INTO #temp_seat
FROM u_inventory AS a
LEFT JOIN u_inventorysub AS b on a.id = b.code
LEFT JOIN b_clothing AS c on b.clothing_id = c.id
LEFT JOIN view_depot_clothing_seat AS d on a.depot_id = d.depot_id and b.clothing_id = d.clothing_id
LEFT JOIN b_seat AS e on d.seat_id = e.id
WHERE a.id IN ( {0} )
GROUP BY c.style_id,c.color_id,e.seatid

IF OBJECT_ID('tempdb..#temp_seatstr') <> 0 DROP TABLE #temp_seatstr
SELECT a.style_id,a.color_id,STUFF((SELECT ','+seatid FROM #temp_seat AS t1 WHERE t1.style_id = a.style_id AND t1.color_id = a.color_id FOR XML PATH('')),1,1,'') AS seatid
INTO #temp_seatstr
FROM #temp_seat AS a 
GROUP BY a.style_id,a.color_id", ids));

            // Every join is a LEFT JOIN, so an inventory with no lines still yields one row with
            // NULL item fields, and the ISNULLs turn its quantities into 0. cysums prices the
            // difference at s_price. WHERE 1=1 lets the optional filter begin with and; the
            // statement stays open until the id filter and ORDER BY are appended.
            Sql.Append(string.Format(@"
SELECT ROW_NUMBER() OVER(ORDER BY a.code,e.styleid,f.colorid,g.showorder) AS oid,
       a.id,a.code,a.selltype,c.depotid AS depot_code,c.s_name AS depot_name,a.salestype,a.comment,d.clothingid,
       e.styleid AS style_code,e.s_name AS style_name,e.helpid AS style_helpcode,f.colorid AS color_code,
       f.colorname AS color_name,g.sizeid AS size_code,g.sizename AS size_name,ISNULL(b.nums,0) AS dnums,
       ISNULL(b.k_num,0) AS k_num,ISNULL(b.dnums,0) AS cynums,b.x_price,b.discount,b.s_price,b.nums * b.s_price AS spsums,
       b.dnums * b.s_price AS cysums,h.seatid,e.st_selltype,
        b.comment as sub_comment
INTO {0}
FROM u_inventory AS a
LEFT JOIN u_inventorysub AS b ON a.id = b.code
LEFT JOIN b_depot AS c ON c.id = a.depot_id
LEFT JOIN b_clothing AS d ON d.id = b.clothing_id
LEFT JOIN b_style AS e ON e.id = d.style_id
LEFT JOIN b_color AS f ON f.id = d.color_id
LEFT JOIN b_size AS g ON g.id = d.size_id
LEFT JOIN #temp_seatstr AS h ON h.style_id = e.id and h.color_id = f.id
WHERE 1=1 
", tablename));

            // The filter is added only when the parameter exists and its value is exactly the
            // string True; any other value keeps lines with a zero difference.
            if (param.CheckParameter("filter_visible"))
            {
                if (param.Get("filter_visible").Value == "True")
                {
                    // This must be appended before the id clause and ORDER BY that follow, because
                    // it extends the open WHERE clause.
                    Sql.Append(" and ISNULL(b.dnums, 0) <> 0");
                }
            }

            // The id filter is joined with AND after the optional condition, and ORDER BY closes
            // the statement.
            Sql.Append(string.Format(@"  AND a.id in ( {0} )
ORDER BY a.code,e.styleid,f.colorid,g.showorder", ids));

            Sql.Execute(new { });
        }

        /// <summary>
        /// 盘点单差异表
        /// </summary>
        public void GetInventoryDiff2DRepot(DbReport db, CloudParamEntity param, string ids, string tablename, DbArray sizelist)
        {
            // Produces a difference column per size through a PIVOT whose column list is generated
            // from sizelist. There is one row for each distinct combination of the other
            // #temp_main columns (document, style, color, prices, seat list and so on). Each
            // sizelist item must supply sizeid, used as the pivot value and bracketed column name,
            // and id, used as the suffix of the cy output column.
            SqlBuilderEntity Sql = new SqlBuilderEntity(db);
            ids = ToSqlInList(ids);

            // sb builds the PIVOT IN list; for sizeids S and M it reads "[S] ,[M] ," before the
            // trailing comma is cut.
            StringBuilder sb = new StringBuilder();
            // sb1 holds the output columns; size S with id 3 adds the line " , b.[S] AS cy3".
            StringBuilder sb1 = new StringBuilder();
            // sb2 sums the pivoted columns through alias b, "ISNULL(b.[S], 0) +ISNULL(b.[M], 0)
            // +", and once the last plus is cut it is multiplied by s_price for spsums.
            StringBuilder sb2 = new StringBuilder();
            // sb3 is the same sum without the b. prefix and becomes the nums column.
            StringBuilder sb3 = new StringBuilder();
            foreach (var item in sizelist)
            {
                sb.Append(string.Format("[{0}] ,", item.GetString("sizeid")));
                sb1.AppendLine(string.Format(" , b.[{0}] AS cy{1}", item.GetString("sizeid"), item.GetString("id")));
                sb2.Append(string.Format("ISNULL(b.[{0}], 0) +", item.GetString("sizeid")));
                sb3.Append(string.Format(" ISNULL([{0}], 0) +", item.GetString("sizeid")));
            }

            // The seat temp tables are built as in GetInventoryDiffRepot and must exist before
            // #temp_main joins #temp_seatstr.
            Sql.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#temp_seat') <> 0 DROP TABLE #temp_seat
SELECT c.style_id,c.color_id,e.seatid 
INTO #temp_seat
FROM u_inventory AS a
LEFT JOIN u_inventorysub AS b on a.id = b.code
LEFT JOIN b_clothing AS c on b.clothing_id = c.id
LEFT JOIN view_depot_clothing_seat AS d on a.depot_id = d.depot_id and b.clothing_id = d.clothing_id
LEFT JOIN b_seat AS e on d.seat_id = e.id
WHERE a.id IN ( {0} )
GROUP BY c.style_id,c.color_id,e.seatid

IF OBJECT_ID('tempdb..#temp_seatstr') <> 0 DROP TABLE #temp_seatstr
SELECT a.style_id,a.color_id,STUFF((SELECT ','+seatid FROM #temp_seat AS t1 WHERE t1.style_id = a.style_id AND t1.color_id = a.color_id FOR XML PATH('')),1,1,'') AS seatid
INTO #temp_seatstr
FROM #temp_seat AS a 
GROUP BY a.style_id,a.color_id", ids));

            // With an empty sizelist there is no column to pivot on, so the report falls back to
            // one row per inventory line with zero nums and spsums and no per-size columns.
            if (sizelist.Count < 1)
            {
                Sql.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#temp_main') <> 0 DROP TABLE #temp_main
SELECT a.id,a.code,a.selltype,c.depotid AS depot_code,c.s_name AS depot_name,a.salestype,
       a.comment,e.styleid AS style_code,e.s_name AS style_name,e.helpid AS style_helpcode,f.colorid AS color_code,
       f.colorname AS color_name,f.showorder AS showorder,g.sizeid AS size_code,ISNULL(b.dnums, 0) AS cynums,
       b.x_price,b.discount,b.s_price,h.seatid,e.st_selltype
INTO #temp_main
FROM u_inventory AS a
LEFT JOIN u_inventorysub AS b ON a.id = b.code
LEFT JOIN b_depot AS c ON c.id = a.depot_id
LEFT JOIN b_clothing AS d ON d.id = b.clothing_id
LEFT JOIN b_style AS e ON e.id = d.style_id
LEFT JOIN b_color AS f ON f.id = d.color_id
LEFT JOIN b_size AS g ON g.id = d.size_id
LEFT JOIN #temp_seatstr AS h ON h.style_id = e.id and h.color_id = f.id
WHERE a.id IN ( {0} )

SELECT ROW_NUMBER() OVER(ORDER BY a.code,a.style_code,a.showorder) AS oid,a.id,a.code,a.selltype,a.depot_code,a.depot_name,
       a.salestype,a.comment,a.style_code,a.style_name,a.style_helpcode,a.color_code,a.color_name,a.x_price,a.discount,
       a.s_price,0 * a.s_price spsums,0 nums,a.seatid
INTO {1}
FROM #temp_main AS a;", ids, tablename));
            }
            else
            {
                // #temp_main keeps each line's size code and difference (cynums) so the PIVOT can
                // spread cynums into one column per size. The statement ends after the id filter
                // so the optional condition can be appended.
                Sql.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#temp_main') <> 0 DROP TABLE #temp_main
SELECT a.id,a.code,a.selltype,c.depotid AS depot_code,c.s_name AS depot_name,a.salestype,
       a.comment,e.styleid AS style_code,e.s_name AS style_name,e.helpid AS style_helpcode,f.colorid AS color_code,
       f.colorname AS color_name,f.showorder AS showorder,g.sizeid AS size_code,ISNULL(b.dnums,0) AS cynums,
       b.x_price,b.discount,b.s_price,h.seatid,e.st_selltype
INTO #temp_main
FROM u_inventory AS a
LEFT JOIN u_inventorysub AS b ON a.id = b.code
LEFT JOIN b_depot AS c ON c.id = a.depot_id
LEFT JOIN b_clothing AS d ON d.id = b.clothing_id
LEFT JOIN b_style AS e ON e.id = d.style_id
LEFT JOIN b_color AS f ON f.id = d.color_id
LEFT JOIN b_size AS g ON g.id = d.size_id
LEFT JOIN #temp_seatstr AS h ON h.style_id = e.id and h.color_id = f.id
WHERE a.id IN ( {0} )
", ids));

                // Here the zero-difference filter applies unless filter_visible is exactly 1, the
                // opposite sense from the True test in GetInventoryDiffRepot.
                if (param.Get("filter_visible").Value != "1")
                {
                    Sql.AppendLine(" and ISNULL(b.dnums, 0) <> 0");
                }

                // PIVOT takes MAX(cynums) per size code, so if two lines in the same group share a
                // size, only the larger difference survives. For sizes S (id 3) and M (id 4) with
                // differences 2 and -1, cy3 is 2, cy4 is -1, nums is 1 and spsums is 1 * s_price.
                // The Substring calls drop the trailing comma or plus that each builder ends with.
                Sql.AppendLine(string.Format(@" SELECT ROW_NUMBER() OVER(ORDER BY b.code,b.style_code,b.showorder) AS oid,b.id,b.code,b.selltype,b.depot_code,
       b.depot_name,b.salestype,b.comment,b.style_code,b.style_name,b.style_helpcode,b.color_code,
       b.color_name,b.x_price,b.discount,b.s_price,b.st_selltype
       {0},
       ({1}) * b.s_price spsums,
       {2} nums,b.seatid
INTO {3}
FROM #temp_main AS a
PIVOT (MAX(a.cynums) FOR a.size_code IN ({4})) b;",
                    sb1.ToString(),
                    sizelist.Count < 1 ? "0" : sb2.ToString().Substring(0, sb2.ToString().Length - 1),
                    sizelist.Count < 1 ? "0" : sb3.ToString().Substring(0, sb3.ToString().Length - 1),
                    tablename,
                    sb.ToString().Substring(0, sb.ToString().Length - 1)));
            }

            Sql.Execute(new { });
        }

        /// <summary>
        /// 盘点单差异表B
        /// </summary>
        public void GetInventoryDiff2DRepotb(DbReport db, CloudParamEntity param, string ids, string tablename, DbArray sizelist)
        {
            // Extends the size pivot to three measures, difference (cy_), counted (pd_) and book
            // stock (kc_), each with a column per size and a total. These are combined into one
            // row per document, style, color and price set, with zero sums shown as NULL.
            SqlBuilderEntity Sql = new SqlBuilderEntity(db);
            ids = ToSqlInList(ids);
            // sb, sb2 and sb3 collect the ISNULL sums for the difference, counted and stock
            // totals; each ends with a plus that is cut before use.
            StringBuilder sb = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();
            StringBuilder sb3 = new StringBuilder();
            StringBuilder sb4 = new StringBuilder();

            // The same seat temp tables as the other inventory reports are built first, since
            // #temp_main joins #temp_seatstr.
            Sql.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#temp_seat') <> 0 DROP TABLE #temp_seat
SELECT c.style_id,c.color_id,e.seatid 
INTO #temp_seat
FROM u_inventory AS a
LEFT JOIN u_inventorysub AS b on a.id = b.code
LEFT JOIN b_clothing AS c on b.clothing_id = c.id
LEFT JOIN view_depot_clothing_seat AS d on a.depot_id = d.depot_id and b.clothing_id = d.clothing_id
LEFT JOIN b_seat AS e on d.seat_id = e.id
WHERE a.id IN ( {0} )
GROUP BY c.style_id,c.color_id,e.seatid

IF OBJECT_ID('tempdb..#temp_seatstr') <> 0 DROP TABLE #temp_seatstr
SELECT a.style_id,a.color_id,STUFF((SELECT ','+seatid FROM #temp_seat AS t1 WHERE t1.style_id = a.style_id AND t1.color_id = a.color_id FOR XML PATH('')),1,1,'') AS seatid
INTO #temp_seatstr
FROM #temp_seat AS a 
GROUP BY a.style_id,a.color_id", ids));

            // With no sizes the report falls back to one row per inventory line with zero nums and
            // spsums, as in GetInventoryDiff2DRepot.
            if (sizelist.Count < 1)
            {
                Sql.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#temp_main') <> 0 DROP TABLE #temp_main
SELECT a.id,a.code,a.selltype,c.depotid AS depot_code,c.s_name AS depot_name,a.salestype,
       a.comment,e.styleid AS style_code,e.s_name AS style_name,e.helpid AS style_helpcode,f.colorid AS color_code,
       f.colorname AS color_name,f.showorder AS showorder,g.sizeid AS size_code,
       ISNULL(b.dnums, 0) AS cynums,ISNULL(b.nums, 0) AS pdnums,ISNULL(b.k_num, 0) AS kcnums,
       b.x_price,b.discount,b.s_price,h.seatid
INTO #temp_main
FROM u_inventory AS a
LEFT JOIN u_inventorysub AS b ON a.id = b.code
LEFT JOIN b_depot AS c ON c.id = a.depot_id
LEFT JOIN b_clothing AS d ON d.id = b.clothing_id
LEFT JOIN b_style AS e ON e.id = d.style_id
LEFT JOIN b_color AS f ON f.id = d.color_id
LEFT JOIN b_size AS g ON g.id = d.size_id
LEFT JOIN #temp_seatstr AS h ON h.style_id = e.id and h.color_id = f.id
WHERE a.id IN ( {0} )

SELECT ROW_NUMBER() OVER(ORDER BY a.code,a.style_code,a.showorder) AS oid,a.id,a.code,a.selltype,a.depot_code,a.depot_name,
       a.salestype,a.comment,a.style_code,a.style_name,a.style_helpcode,a.color_code,a.color_name,a.x_price,a.discount,
       a.s_price,0 * a.s_price spsums,0 nums,a.seatid
INTO {1}
FROM #temp_main AS a;", ids, tablename));
            }
            else
            {
                // Unlike the empty-size branch, this #temp_main keeps only lines with a nonzero
                // difference and carries size_id. The filter is fixed here and does not consult
                // filter_visible.
                Sql.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#temp_main') <> 0 DROP TABLE #temp_main
SELECT a.id,a.code,a.selltype,c.depotid AS depot_code,c.s_name AS depot_name,a.salestype,
       a.comment,e.styleid AS style_code,e.s_name AS style_name,e.helpid AS style_helpcode,f.colorid AS color_code,
       f.colorname AS color_name,f.showorder AS showorder,g.sizeid AS size_code,g.id as size_id,
       ISNULL(b.dnums,0) AS cynums,ISNULL(b.nums, 0) AS pdnums,ISNULL(b.k_num, 0) AS kcnums,
       b.x_price,b.discount,b.s_price,h.seatid
INTO #temp_main
FROM u_inventory AS a
LEFT JOIN u_inventorysub AS b ON a.id = b.code
LEFT JOIN b_depot AS c ON c.id = a.depot_id
LEFT JOIN b_clothing AS d ON d.id = b.clothing_id
LEFT JOIN b_style AS e ON e.id = d.style_id
LEFT JOIN b_color AS f ON f.id = d.color_id
LEFT JOIN b_size AS g ON g.id = d.size_id
LEFT JOIN #temp_seatstr AS h ON h.style_id = e.id and h.color_id = f.id
WHERE ISNULL(b.dnums, 0) <> 0 AND a.id IN ( {0} )", ids));

                // Each pivot keeps size_id among its grouping columns, so every pivoted row still
                // belongs to one size and only that size's column is filled. This keeps the three
                // pivots row-aligned, so they can be joined on id, depot, style, color and size_id
                // before the sizes are collapsed.
                Sql.AppendLine(@"
--差异数
IF OBJECT_ID('tempdb..#temp_pivot1') <> 0 DROP TABLE #temp_pivot1;
SELECT b.id,b.code,b.selltype,b.depot_code,
    b.depot_name,b.salestype,b.comment,b.style_code,b.style_name,b.style_helpcode,b.color_code,
    b.color_name,b.size_id,b.x_price,b.discount,b.s_price,b.seatid");

                // For sizes S (id 3) and M (id 4) this adds ,[S] AS cy_3 and ,[M] AS cy_4.
                foreach (var item in sizelist)
                {
                    Sql.AppendLine(",[" + item.GetString("sizeid") + "] AS cy_" + item.GetString("id"));
                }

                // Opens the parenthesised row total; the sum appended next closes it and names it
                // cynums.
                Sql.AppendLine(" ,(");

                foreach (var item in sizelist)
                {
                    sb.Append(string.Format(" ISNULL([{0}], 0) +", item.GetString("sizeid")));
                }

                // The pivot reads all of #temp_main, so MAX(cynums) picks one value per size
                // within each group.
                Sql.AppendLine(string.Format(@"{0} ) as cynums
INTO #temp_pivot1
FROM #temp_main AS a
PIVOT (MAX(a.cynums) FOR a.size_code IN (", sizelist.Count < 1 ? "0" : sb.ToString().Substring(0, sb.ToString().Length - 1)));

                // IndexOf == 0 marks the first item so it is written without a leading comma: [S]
                // and then ,[M].
                foreach (var item in sizelist)
                {
                    if (sizelist.IndexOf(item) == 0)
                    {
                        Sql.AppendLine("[" + item.GetString("sizeid") + "]");
                    }
                    else
                    {
                        Sql.AppendLine(",[" + item.GetString("sizeid") + "]");
                    }
                }

                // The two closing parentheses end the IN list and the PIVOT clause; b is the alias
                // that the SELECT above refers to.
                Sql.AppendLine(")) b ");

                // Same construction with pdnums, the counted quantity, filling pd_ columns in
                // #temp_pivot2.
                Sql.AppendLine(@"
--盘点数
IF OBJECT_ID('tempdb..#temp_pivot2') <> 0 DROP TABLE #temp_pivot2;
SELECT b.id,b.code,b.selltype,b.depot_code,
    b.depot_name,b.salestype,b.comment,b.style_code,b.style_name,b.style_helpcode,b.color_code,
    b.color_name,b.size_id,b.x_price,b.discount,b.s_price,b.seatid");

                foreach (var item in sizelist)
                {
                    Sql.AppendLine(",[" + item.GetString("sizeid") + "] AS pd_" + item.GetString("id"));
                }

                Sql.AppendLine(" ,(");

                foreach (var item in sizelist)
                {
                    sb2.Append(string.Format(" ISNULL([{0}], 0) +", item.GetString("sizeid")));
                }

                Sql.AppendLine(string.Format(@"{0} ) as pdnums
INTO #temp_pivot2
FROM #temp_main AS a
PIVOT (MAX(a.pdnums) FOR a.size_code IN (", sizelist.Count < 1 ? "0" : sb2.ToString().Substring(0, sb2.ToString().Length - 1)));

                foreach (var item in sizelist)
                {
                    if (sizelist.IndexOf(item) == 0)
                    {
                        Sql.AppendLine("[" + item.GetString("sizeid") + "]");
                    }
                    else
                    {
                        Sql.AppendLine(",[" + item.GetString("sizeid") + "]");
                    }
                }

                Sql.AppendLine(")) b ");

                // Third pass with kcnums, the book stock taken from k_num, filling kc_ columns in
                // #temp_pivot3.
                Sql.AppendLine(@"
--库存数
IF OBJECT_ID('tempdb..#temp_pivot3') <> 0 DROP TABLE #temp_pivot3;
SELECT b.id,b.code,b.selltype,b.depot_code,
    b.depot_name,b.salestype,b.comment,b.style_code,b.style_name,b.style_helpcode,b.color_code,
    b.color_name,b.size_id,b.x_price,b.discount,b.s_price,b.seatid");

                foreach (var item in sizelist)
                {
                    Sql.AppendLine(",[" + item.GetString("sizeid") + "] AS kc_" + item.GetString("id"));
                }

                Sql.AppendLine(" ,(");

                foreach (var item in sizelist)
                {
                    sb3.Append(string.Format(" ISNULL([{0}], 0) +", item.GetString("sizeid")));
                }

                Sql.AppendLine(string.Format(@"{0} ) as kcnums
INTO #temp_pivot3
FROM #temp_main AS a
PIVOT (MAX(a.kcnums) FOR a.size_code IN (", sizelist.Count < 1 ? "0" : sb3.ToString().Substring(0, sb3.ToString().Length - 1)));
                foreach (var item in sizelist)
                {
                    if (sizelist.IndexOf(item) == 0)
                    {
                        Sql.AppendLine("[" + item.GetString("sizeid") + "]");
                    }
                    else
                    {
                        Sql.AppendLine(",[" + item.GetString("sizeid") + "]");
                    }
                }

                // The semicolon ends this statement before the WITH below, because SQL Server
                // requires the statement before a common table expression to be terminated.
                Sql.AppendLine(")) b ;");

                // The CTE joins the three pivots on their shared keys and sums per style and color
                // across sizes. Each size column then sums the one row where that size was filled,
                // since SUM ignores the NULLs from other sizes.
                Sql.AppendLine(@"
WITH sub AS 
(
SELECT b.id,b.code,b.selltype,b.depot_code,
    b.depot_name,b.salestype,b.comment,b.style_code,b.style_name,b.style_helpcode,b.color_code,
    b.color_name,b.x_price,b.discount,b.s_price,b.seatid");

                foreach (var item in sizelist)
                {
                    // For id 3 this appends ,sum(cy_3) as cy_3,sum(pd_3) as pd_3,sum(kc_3) as
                    // kc_3.
                    Sql.AppendLine(",sum(cy_" + item.GetString("id") + ") as cy_" + item.GetString("id") + ",sum(pd_" + item.GetString("id") + ") as pd_" + item.GetString("id") + ",sum(kc_" + item.GetString("id") + ") as kc_" + item.GetString("id"));
                }

                // The totals come from different pivots: pdnums from #temp_pivot2, kcnums from
                // #temp_pivot3 and cynums from #temp_pivot1. The INNER JOINs keep only rows
                // present in all three.
                Sql.AppendLine(@",sum(b.pdnums) as pdnums,sum(c.kcnums) as kcnums,sum(a.cynums) as cynums
FROM #temp_pivot1 a
INNER JOIN #temp_pivot2 b ON a.id=b.id AND a.depot_code=b.depot_code AND a.style_code=b.style_code AND a.color_code=b.color_code AND a.size_id=b.size_id
INNER JOIN #temp_pivot3 c ON a.id=c.id AND a.depot_code=c.depot_code AND a.style_code=c.style_code AND a.color_code=c.color_code AND a.size_id=c.size_id
GROUP BY b.id,b.code,b.selltype,b.depot_code,
    b.depot_name,b.salestype,b.comment,b.style_code,b.style_name,b.style_helpcode,b.color_code,
    b.color_name,b.x_price,b.discount,b.s_price,b.seatid
)");
                // The outer SELECT groups the CTE rows again and numbers them by code and style
                // only; color is not part of the oid ordering.
                Sql.AppendLine(@"
SELECT ROW_NUMBER() OVER(ORDER BY b.code,b.style_code) AS oid,
b.id,b.code,b.selltype,b.depot_code,
    b.depot_name,b.salestype,b.comment,b.style_code,b.style_name,b.style_helpcode,b.color_code,
    b.color_name,b.x_price,b.discount,b.s_price,b.seatid");

                foreach (var item in sizelist)
                {
                    // NULLIF turns a zero sum into NULL, so a size with no difference, count or
                    // stock shows as empty rather than 0.
                    Sql.AppendLine(",NULLIF(sum(cy_" + item.GetString("id") + "),0) as cy_" + item.GetString("id") + ",NULLIF(sum(pd_" + item.GetString("id") + "),0) as pd_" + item.GetString("id") + ",NULLIF(sum(kc_" + item.GetString("id") + "),0) as kc_" + item.GetString("id"));
                }

                // INTO creates tablename at this point, after all the temp tables it reads from
                // are built.
                Sql.AppendLine(string.Format(@",NULLIF(sum(b.pdnums),0) as pdnums,NULLIF(sum(b.kcnums),0) as kcnums,NULLIF(sum(b.cynums),0) as cynums
INTO {0}
FROM sub b", tablename));
                Sql.AppendLine(@"
GROUP BY b.id,b.code,b.selltype,b.depot_code,
    b.depot_name,b.salestype,b.comment,b.style_code,b.style_name,b.style_helpcode,b.color_code,
    b.color_name,b.x_price,b.discount,b.s_price,b.seatid");
            }

            Sql.Execute(new { });
        }


        /// <summary>
        /// 盘点单差异表A
        /// </summary>
        public DbArray GetInventoryDiff2DSize(DbReport db, string ids, CloudParamEntity param)
        {
            // Returns the distinct sizes (id, sizeid, sizename, showorder) that have a nonzero
            // difference on any line of the given inventories, ordered by showorder. id and sizeid
            // are the fields the pivot methods read from each sizelist item.
            SqlBuilderEntity Sql = new SqlBuilderEntity(db);
            ids = ToSqlInList(ids);

            Sql.AddPowerStyle(param);

            // Lines are reached through u_inventorystyle (mainsub.style_code = mainsty.id) rather
            // than through u_inventorysub.code. The WHERE tests on mainsub.dnums and sku.id drop
            // rows the LEFT JOINs leave unmatched. Grouping #size removes repeats, so a size used
            // on many lines appears once.
            Sql.Append(string.Format(@"
IF OBJECT_ID('tempdb..#size') <> 0
    DROP TABLE #size
    ;
SELECT
    size.id
  , size.sizeid
  , size.sizename
  , size.showorder
INTO
    #size
FROM u_inventory main
left JOIN u_inventorystyle mainsty ON mainsty.code = main.id
left JOIN u_inventorysub mainsub ON mainsub.style_code = mainsty.id
left JOIN b_clothing sku ON sku.id = mainsub.clothing_id
left JOIN b_size size ON size.id = sku.size_id
WHERE ISNULL(mainsub.dnums, 0) <> 0 AND ISNULL(sku.id,0)<>0
      AND main.id IN ( {0} )
;
SELECT
    id
  , sizeid
  , sizename
  , showorder
FROM #size
GROUP BY id
       , sizeid
       , sizename
       , showorder
ORDER BY showorder
;
", ids));

            return Sql.Query(null);
        }
        #endregion
        #region 进仓通知单差异表
        /// <summary>
        /// 进仓通知单差异表
        /// </summary>
        public void InDepotCZNoticeDiff(DbReport db, CloudParamEntity param, string ids, string tablename)
        {
            // Compares the same notice table as GetIndepotDiffRepot, u_indepotplan, but names the
            // party through b_supplier via supplier_id and adds an isreceipt flag.
            SqlBuilderEntity Sql = new SqlBuilderEntity(db);
            ids = ToSqlInList(ids);

            // The join to u_indepot already requires vice.sure > 0, so isreceipt is '是' whenever a
            // confirmed receipt exists for the notice and '否' when none joined. cynums keeps
            // ISNULL only on the received side: tznums 8 with receipts of 5 gives rknums 5 and
            // cynums 3. Notices whose supplier_id finds no b_supplier row are dropped by the INNER
            // JOIN.
            Sql.Append(string.Format(@"
SELECT
    ROW_NUMBER() OVER (ORDER BY main.code, style.styleid, color.colorid, size.showorder) oid
  , main.id
  , main.code
  , main.selltype
  , supp.supplierid supp_code
  , supp.s_name supp_name
  , depot.depotid depot_code
  , depot.s_name depot_name
  , main.salestype
  , main.comment
  , CASE WHEN vice.sure > 0 THEN '是'
         ELSE '否'
    END isreceipt
  , sku.clothingid
  , style.styleid style_code
  , style.s_name style_name
  , color.colorid color_code
  , color.colorname color_name
  , size.sizeid size_code
  , size.sizename size_name
  , mainsub.nums tznums
  , SUM(vicesub.nums) rknums
  , mainsub.nums - SUM(isnull(vicesub.nums,0)) cynums
  , mainsub.x_price
  , mainsub.discount
  , mainsub.s_price
  , mainsub.nums * mainsub.s_price spsums
INTO
    {0}
FROM
    u_indepotplan main
INNER JOIN u_indepotplansub mainsub ON mainsub.code = main.id
LEFT JOIN u_indepot vice ON vice.cz_id = main.id
                            AND vice.sure > 0
LEFT JOIN u_indepotsub vicesub ON vicesub.code = vice.id
                                  AND vicesub.clothing_id = mainsub.clothing_id
INNER JOIN dbo.b_supplier supp ON supp.id = main.supplier_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN b_style style ON style.id = sku.style_id
INNER JOIN b_color color ON color.id = sku.color_id
INNER JOIN b_size size ON size.id = sku.size_id
WHERE
    1 = 1
    AND main.id IN ( {1} )
GROUP BY
    main.id
  , main.code
  , main.selltype
  , supp.supplierid
  , supp.s_name
  , depot.depotid
  , depot.s_name
  , main.salestype
  , main.comment
  , vice.sure
  , sku.clothingid
  , style.styleid
  , style.s_name
  , color.colorid
  , color.colorname
  , size.sizeid
  , size.sizename
  , mainsub.nums
  , mainsub.x_price
  , mainsub.discount
  , mainsub.s_price
  , size.showorder
ORDER BY
    main.code
  , style.styleid
  , color.colorid
  , size.showorder
;
", tablename, ids));

            Sql.Execute(new { });
        }
        #endregion
        #region 出仓通知单请领差异表   IngTZCerefDiff

        /// <summary>
        /// 出仓通知单请领差异表
        /// </summary>
        public void GetOutindentsetDiff(DbReport db, CloudParamEntity param, string ids, string tablename)
        {
            // Compares u_outindentset lines with confirmed u_outindent documents whose cz_id is
            // the set. fhnums is the set quantity, shnums the summed outindent quantity and cynums
            // the remainder.
            SqlBuilderEntity Sql = new SqlBuilderEntity(db);
            ids = ToSqlInList(ids);

            // xpsums prices the set quantity at x_price and spsums at s_price, both taken from the
            // set line; nums 3 at x_price 100 and s_price 80 gives 300 and 240. Grouping on
            // outindent.sure drives isreceipt as in the check-sheet report.
            Sql.Append(string.Format(@"
SELECT
            ROW_NUMBER () OVER ( ORDER BY main.code, style.styleid, color.colorid, size.showorder ) oid
          , main.id
          , main.code
          , main.selltype
          , sdepot.depotid sdepot_code
          , sdepot.s_name sdepot_name
          , depot.depotid depot_code
          , depot.s_name depot_name
          , main.salestype
          , main.comment
          , CASE WHEN outindent.sure > 0 THEN '是' ELSE '否' END isreceipt
          , sku.clothingid
          , style.styleid style_code
          , style.s_name style_name
          , color.colorid color_code
          , color.colorname color_name
          , size.sizeid size_code
          , size.sizename size_name
          , mainsub.nums fhnums
          , SUM ( outindentsub.nums) shnums
          , mainsub.nums - SUM (isnull(outindentsub.nums,0)) cynums
          , mainsub.x_price
		  , mainsub.nums * mainsub.x_price xpsums
          , mainsub.discount
          , mainsub.s_price
          , mainsub.nums * mainsub.s_price spsums
INTO
    {0}
FROM u_outindentset main
INNER JOIN  u_outindentsetsub mainsub ON mainsub.code = main.id
LEFT JOIN  u_outindent outindent ON outindent.cz_id = main.id AND outindent.sure > 0
LEFT JOIN  u_outindentsub outindentsub ON outindentsub.code = outindent.id AND outindentsub.clothing_id = mainsub.clothing_id
INNER JOIN  b_depot sdepot ON sdepot.id = main.setdepot_id
INNER JOIN  b_depot depot ON depot.id = main.depot_id
INNER JOIN  b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN  b_style style ON style.id = sku.style_id
INNER JOIN  b_color color ON color.id = sku.color_id
INNER JOIN  b_size size ON size.id = sku.size_id
WHERE
            main.id IN ( {1} )
GROUP BY
            main.id
          , main.code
          , main.selltype
          , sdepot.depotid
          , sdepot.s_name
          , depot.depotid
          , depot.s_name
          , main.salestype
          , main.comment
          , outindent.sure
          , sku.clothingid
          , style.styleid
          , style.s_name
          , color.colorid
          , color.colorname
          , size.sizeid
          , size.sizename
          , mainsub.nums
          , mainsub.x_price
          , mainsub.discount
          , mainsub.s_price
          , size.showorder
ORDER BY
            main.code
          , style.styleid
          , color.colorid
          , size.sizeid
;
", tablename, ids));

            Sql.Execute(new { });
        }
        /// <summary>
        /// Returns the set-versus-outindent comparison to the caller instead of writing a table.
        /// Its ORDER BY uses size.sizeid, so row order can differ from oid, which follows
        /// showorder.
        /// </summary>
        public DbArray GetOutindentsetplugin(DbReport db, CloudParamEntity param, string ids)
        {
            SqlBuilderEntity Sql = new SqlBuilderEntity(db);
            ids = ToSqlInList(ids);

            Sql.Append(string.Format(@"
SELECT
            ROW_NUMBER () OVER ( ORDER BY main.code, style.styleid, color.colorid, size.showorder ) oid
          , main.id
          , main.code
          , main.selltype
          , sdepot.depotid sdepot_code
          , sdepot.s_name sdepot_name
          , depot.depotid depot_code
          , depot.s_name depot_name
          , main.salestype
          , main.comment
          , CASE WHEN outindent.sure > 0 THEN '是' ELSE '否' END isreceipt
          , sku.clothingid
          , style.styleid style_code
          , style.s_name style_name
          , color.colorid color_code
          , color.colorname color_name
          , size.sizeid size_code
          , size.sizename size_name
          , mainsub.nums fhnums
          , SUM ( outindentsub.nums) shnums
          , mainsub.nums - SUM (isnull(outindentsub.nums,0)) cynums
          , mainsub.x_price
		  , mainsub.nums * mainsub.x_price xpsums
          , mainsub.discount
          , mainsub.s_price
          , mainsub.nums * mainsub.s_price spsums
FROM u_outindentset main
INNER JOIN  u_outindentsetsub mainsub ON mainsub.code = main.id
LEFT JOIN  u_outindent outindent ON outindent.cz_id = main.id AND outindent.sure > 0
LEFT JOIN  u_outindentsub outindentsub ON outindentsub.code = outindent.id AND outindentsub.clothing_id = mainsub.clothing_id
INNER JOIN  b_depot sdepot ON sdepot.id = main.setdepot_id
INNER JOIN  b_depot depot ON depot.id = main.depot_id
INNER JOIN  b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN  b_style style ON style.id = sku.style_id
INNER JOIN  b_color color ON color.id = sku.color_id
INNER JOIN  b_size size ON size.id = sku.size_id
WHERE
            main.id IN ( {0} )
GROUP BY
            main.id
          , main.code
          , main.selltype
          , sdepot.depotid
          , sdepot.s_name
          , depot.depotid
          , depot.s_name
          , main.salestype
          , main.comment
          , outindent.sure
          , sku.clothingid
          , style.styleid
          , style.s_name
          , color.colorid
          , color.colorname
          , size.sizeid
          , size.sizename
          , mainsub.nums
          , mainsub.x_price
          , mainsub.discount
          , mainsub.s_price
          , size.showorder
ORDER BY
            main.code
          , style.styleid
          , color.colorid
          , size.sizeid
;
", ids));
            return Sql.Query(new { });
        }
        #endregion

        //提供给插件获取参数
        public string GetParams(DbArray dba)
        {
            // Joins the id field of each row with commas, so rows with ids 5 and 7 give 5,7, the
            // shape the report methods take as ids.
            StringBuilder sb = new StringBuilder();
            foreach (var item in dba)
            {
                sb.Append(string.Format("{0},", item.GetString("id")));
            }
            // An empty dba leaves the builder empty and throws with a message asking for correct
            // IDs.
            if (sb.ToString().Length < 1) throw new Exception("请传入正确ID!");
            // Cuts the trailing comma that the loop leaves after the last id.
            return sb.ToString().Substring(0, sb.ToString().Length - 1);
        }

        /// <summary>
        /// Turns a comma-separated id string into N-prefixed SQL string literals for an IN clause,
        /// so the ids are compared as text.
        /// </summary>
        private static string ToSqlInList(string ids)
        {
            // Null yields an empty string, leaving nothing inside the IN ( ) list.
            if (ids == null) return string.Empty;
            StringBuilder sb = new StringBuilder();
            // Empty pieces are kept, so "1,,2" gives N'1',N'',N'2'; duplicates pass through
            // unchanged.
            foreach (string part in ids.Split(','))
            {
                // The comma goes before every piece except the first, so no trailing comma needs
                // trimming.
                if (sb.Length > 0) sb.Append(',');
                // Each piece is trimmed and its apostrophes are doubled, so a'b becomes N'a''b'
                // and cannot end the literal early.
                sb.Append("N'").Append(part.Trim().Replace("'", "''")).Append('\'');
            }
            return sb.ToString();
        }
    }
    #endregion
}
