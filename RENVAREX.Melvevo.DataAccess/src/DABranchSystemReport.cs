/*
 * Produces one result set of stock and movement figures per customer name, st_year and st_month
 * for a date period. GetData has the SqlBuilderEntity set up the permission tables, appends a
 * single SQL batch with both dates formatted in after SqlText doubles their quotes, and runs it
 * with Query, binding the same dates as @filer_date and @filer_date_end. Inside the batch, each
 * measure block writes rows per style and depot into #entretailsell with every other measure zero.
 * A summary step then adds those rows up, fills the net columns and returns them as a DbArray.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System;

namespace RENVAREX.Melvevo.DataAccess
{
    /// <summary>
    /// Builds the per customer, year and season stock and shipment report from confirmed movement
    /// documents. The whole report is one SQL batch run on a single query, so every temp table
    /// lives only for that batch.
    /// </summary>
    public class DABranchSystemReport
    {
        /// <summary>
        /// Expects "filer_date" and "filer_date_end" in p. They are pasted into the stock blocks as
        /// literals and bound as parameters for the documents confirmed in the period, so the format
        /// that reaches the server must be one SQL Server can compare with cr_date and sure_date.
        /// </summary>
        public DbArray GetData(DbBase db,CloudParamEntity p)
        {
            // The four AddPower calls must come before the report SQL, because every block inner
            // joins #getdpt, #setdpt and #sty, and the stock blocks join #sty. Only the depots and
            // styles the caller may see and has selected survive those joins.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // In every document block the header's depot_id is inner joined to #getdpt and its
            // setdepot_id to #setdpt, so a confirmed document counts only when both of its depots
            // pass these filters; one excluded depot on either side drops the whole document.
            // These joins come after the LEFT JOINs to the detail table and b_clothing, so a
            // header whose lines have no matching style also disappears through the #sty join
            // instead of being kept with a null style.
            sb.AddPowerGetdpt(p);
            // Transfers come from u_move and u_msell, and each table feeds two blocks that differ
            // only in get_sure: 1 or more counts as sent, 0 or less as received, so a document
            // with get_sure set lands in one of the two columns and never both. For example, a
            // u_move document with sure 1, get_sure 1 and znums 30 adds 30 to tq_db_fh for its
            // style and depot_id and nothing to tq_db_sh. The summary adds the u_move and u_msell
            // columns together into db_ch and db_hh.
            sb.AddPowerSetdpt(p);
            // Which u_sell and u_outindentset documents count depends on the d_type of their depot
            // in b_depot. u_sell with d_type 0 or 1 fills zbfh_sh, while 80, 81, 90 or 91 fills
            // pf_nums, s_price, avg_discount and the prices; u_outindentset with 0 or 1 fills
            // zbth_fh with its discount and amount, while 82, 92 or 93 fills th_nums. A depot with
            // any other d_type, or with no b_depot row, is left out of these columns, because the
            // WHERE test on d.d_type rejects a null.
            sb.AddPowerDepot(p);
            // #sty is the only permission table that the opening and closing stock blocks join, so
            // those two figures are limited by style but include every depot_id found in
            // view_b_stock. Both stock blocks group by style_id and depot_id, like the document
            // blocks, which lets the summary add stock and movement rows for the same pair with
            // one SUM. A stock row whose clothing has no b_clothing match gets a null style_id and
            // is removed by the #sty inner join.
            sb.AddPowerStyle(p);

            // Quotes are doubled so a value cannot close the literal early; for example O'Brien
            // becomes O''Brien. A null value stays null, and string.Format then writes an empty
            // string, so the comparison is with ''.
            string filer_date = SqlText(p.Get("filer_date").Value);
            // filer_date fills placeholder {0}, the opening stock cut-off, and filer_date_end
            // fills {1}, the closing stock cut-off; both compare with <= on cr_date, so stock
            // dated on the start day already counts as opening stock. The document blocks instead
            // use BETWEEN on sure_date, which includes both ends of the period.
            string filer_date_end = SqlText(p.Get("filer_date_end").Value);
            // string.Format reads braces in the whole batch, so any literal { or } added to this
            // SQL must be written as {{ or }}, or Format throws at run time. The summary regroups
            // #entretailsell by the b_style year and month and the b_depot s_name, so styles and
            // depots sharing these values merge into one row, and pairs missing from b_style or
            // b_depot are dropped. The net columns start null and are set by UPDATEs after the
            // SELECT INTO: with pf_nums 120, th_nums 20, x_price 50, s_price 6000 and th_sprice
            // 900, jch_nums is 100, jch_dp_sums 5000 and jch_s_price 5100.
            sb.Append(string.Format(@" 
--IF OBJECT_ID('tempdb.dbo.#getdpt')<>0 DROP TABLE #getdpt;
--SELECT id INTO #getdpt FROM CloudPower.dbo.power_getdpt5003 WHERE selection=1 AND access = 1;
--
--IF OBJECT_ID('tempdb.dbo.#setdpt')<>0 DROP TABLE #setdpt;
--SELECT id INTO #setdpt FROM CloudPower.dbo.power_setdpt5003 WHERE selection=1 AND access = 1;
--
--IF OBJECT_ID('tempdb.dbo.#dpt')<>0 DROP TABLE #dpt;
--SELECT id INTO #dpt FROM CloudPower.dbo.power_dpt5003 WHERE selection=1 AND access = 1;
--
--IF OBJECT_ID('tempdb.dbo.#sty')<>0 DROP TABLE #sty;
--SELECT id INTO #sty FROM CloudPower.dbo.power_sty5003 WHERE selection=1 AND access = 1;




IF OBJECT_ID('tempdb.dbo.#entretailsell') <> 0 DROP TABLE #entretailsell; 
CREATE TABLE #entretailsell
(
style_id VARCHAR(100),
depot_id VARCHAR(100),
dp_kc_nums INT,--期初库存
tq_db_fh INT ,--同区调拨发货
tq_db_sh INT ,--同区调拨收货
kq_db_fh INT ,--跨区调拨发货
kq_db_sh INT ,--跨区调拨收货
zbfh_sh INT ,--总部发货收货数
zbth_fh INT ,--总部退货发货数
pf_nums INT ,--发货数(仓库发给客人)
avg_discount DECIMAL(8,2), --发货平均折扣
j_price DECIMAL(8,2), --吊牌金额
s_price DECIMAL(8,2), --结算金额
th_nums INT, --退货数（客人返我仓）
th_avgdiscount DECIMAL(8,2), --退货平均折扣
jch_nums INT, --净出货数量
jch_dp_sums DECIMAL(8,2), --出货吊牌总额 
x_price DECIMAL(8,2), -- 现价金额
th_sprice DECIMAL(8,2), -- 退货结算额
jch_s_price DECIMAL(8,2), --净出货结算额
qm_kc_nums INT , --期末库存
);

--**********期初库存**********--
INSERT INTO #entretailsell
    (
        style_id,
		depot_id,
        dp_kc_nums,    --店铺库存
        tq_db_fh,      --同区调拨发货
        tq_db_sh,      --同区调拨收货
        kq_db_fh,      --跨区调拨发货
        kq_db_sh,      --跨区调拨收货
        zbfh_sh,       --总部发货收货数
        zbth_fh,       --总部退货发货数
        pf_nums,       --发货数(仓库发给客人)
        avg_discount,  --发货平均折扣
        j_price,       --吊牌金额
		s_price,       --结算金额
		th_nums,       --退货数（客人返我仓）
		th_avgdiscount,--退货平均折扣
		x_price,       --现价金额
		th_sprice,     --退货结算额
		qm_kc_nums     --期末库存
    )
SELECT 
b.style_id,
a.depot_id,
SUM(a.k_num) AS dp_kc_nums,
0 AS tq_db_fh,
0 AS tq_db_sh,
0 AS kq_db_fh,
0 AS kq_db_sh,
0 AS zbfh_sh,
0 AS zbth_fh,
0 AS pf_nums,
0 AS avg_discount,
0 AS j_price,
0 AS s_price,
0 AS th_nums,
0 AS th_avgdiscount,
0 AS x_price,
0 AS th_sprice,
0 AS qm_kc_nums
FROM view_b_stock a 
LEFT JOIN dbo.b_clothing b ON a.clothing_id = b.id
LEFT JOIN dbo.b_depot c ON c.id = a.depot_id
INNER JOIN #sty d ON d.id = b.style_id
WHERE 1 = 1 
AND a.cr_date<='{0}' 
GROUP BY b.style_id,a.depot_id


--**********期末库存**********--
INSERT INTO #entretailsell
    (
        style_id,
		depot_id,
        dp_kc_nums,    --店铺库存
        tq_db_fh,      --同区调拨发货
        tq_db_sh,      --同区调拨收货
        kq_db_fh,      --跨区调拨发货
        kq_db_sh,      --跨区调拨收货
        zbfh_sh,       --总部发货收货数
        zbth_fh,       --总部退货发货数
        pf_nums,       --发货数(仓库发给客人)
        avg_discount,  --发货平均折扣
        j_price,       --吊牌金额
		s_price,       --结算金额
		th_nums,       --退货数（客人返我仓）
		th_avgdiscount,--退货平均折扣
		x_price,       --现价金额
		th_sprice,     --退货结算额
		qm_kc_nums     --期末库存
    )
SELECT 
b.style_id,
a.depot_id,
0 AS dp_kc_nums,
0 AS tq_db_fh,
0 AS tq_db_sh,
0 AS kq_db_fh,
0 AS kq_db_sh,
0 AS zbfh_sh,
0 AS zbth_fh,
0 AS pf_nums,
0 AS avg_discount,
0 AS j_price,
0 AS s_price,
0 AS th_nums,
0 AS th_avgdiscount,
0 AS x_price,
0 AS th_sprice,
SUM(a.k_num) AS qm_kc_nums
FROM view_b_stock a 
LEFT JOIN dbo.b_clothing b ON a.clothing_id = b.id
LEFT JOIN dbo.b_depot c ON c.id = a.depot_id
INNER JOIN #sty d ON d.id = b.style_id
WHERE 1 = 1 
AND a.cr_date<='{1}' 
GROUP BY b.style_id,a.depot_id



--**********同区调拨发货**********--
INSERT INTO #entretailsell
    (
        style_id,
		depot_id,
        dp_kc_nums,   --店铺库存
        tq_db_fh,     --同区调拨发货
        tq_db_sh,     --同区调拨收货
        kq_db_fh,     --跨区调拨发货
        kq_db_sh,     --跨区调拨收货
        zbfh_sh,      --总部发货收货数
        zbth_fh,      --总部退货发货数
        pf_nums,      --发货数(仓库发给客人)
        avg_discount, --发货平均折扣
        j_price,      --吊牌金额
		s_price,      --结算金额
		th_nums,      --退货数（客人返我仓）
		th_avgdiscount,--退货平均折扣
		x_price,       --现价金额
		th_sprice,     --退货结算额
		qm_kc_nums     --期末库存
    )
SELECT 
c.style_id,
a.depot_id,
0 AS dp_kc_nums,
SUM(a.znums) AS tq_db_fh,
0 AS tq_db_sh,
0 AS kq_db_fh,
0 AS kq_db_sh,
0 AS zbfh_sh,
0 AS zbth_fh,
0 AS pf_nums,
0 AS avg_discount,
0 AS j_price,
0 AS s_price,
0 AS th_nums,
0 AS th_avgdiscount,
0 AS x_price,
0 AS th_sprice,
0 AS qm_kc_nums
FROM dbo.u_move a
LEFT JOIN dbo.u_movesub b ON a.id = b.code
LEFT JOIN dbo.b_clothing c ON b.clothing_id = c.id
INNER JOIN #sty d ON d.id = c.style_id
INNER JOIN #setdpt e ON e.id = a.setdepot_id
INNER JOIN #getdpt f ON f.id = a.depot_id
WHERE 1=1
AND a.get_sure>=1 
AND a.sure >0
AND a.sure_date BETWEEN @filer_date AND @filer_date_end
GROUP BY c.style_id,a.depot_id

--**********同区调拨收货**********--
INSERT INTO #entretailsell
    (
        style_id,
		depot_id,
        dp_kc_nums,   --店铺库存
        tq_db_fh,     --同区调拨发货
        tq_db_sh,     --同区调拨收货
        kq_db_fh,     --跨区调拨发货
        kq_db_sh,     --跨区调拨收货
        zbfh_sh,      --总部发货收货数
        zbth_fh,      --总部退货发货数
        pf_nums,      --发货数(仓库发给客人)
        avg_discount,     --发货平均折扣
        j_price,      --吊牌金额
		s_price,      --结算金额
		th_nums,      --退货数（客人返我仓）
		th_avgdiscount,--退货平均折扣
		x_price,       --现价金额
		th_sprice,     --退货结算额
		qm_kc_nums     --期末库存
    )
SELECT 
c.style_id,
a.depot_id,
0 AS dp_kc_nums,
0 AS tq_db_fh,
SUM(a.znums) AS tq_db_sh,
0 AS kq_db_fh,
0 AS kq_db_sh,
0 AS zbfh_sh,
0 AS zbth_fh,
0 AS pf_nums,
0 AS avg_discount,
0 AS j_price,
0 AS s_price,
0 AS th_nums,
0 AS th_avgdiscount,
0 AS x_price,
0 AS th_sprice,
0 AS qm_kc_nums
FROM dbo.u_move a
LEFT JOIN dbo.u_movesub b ON a.id = b.code  
LEFT JOIN dbo.b_clothing c ON b.clothing_id = c.id
INNER JOIN #sty d ON d.id = c.style_id
INNER JOIN #getdpt e ON e.id = a.depot_id
INNER JOIN #setdpt f ON f.id = a.setdepot_id
WHERE 1=1
AND a.get_sure<=0 
AND a.sure >0
AND a.sure_date BETWEEN @filer_date AND @filer_date_end
GROUP BY c.style_id,a.depot_id


--**********跨区调拨发货**********--
INSERT INTO #entretailsell
    (
        style_id,
		depot_id,
        dp_kc_nums,   --店铺库存
        tq_db_fh,     --同区调拨发货
        tq_db_sh,     --同区调拨收货
        kq_db_fh,     --跨区调拨发货
        kq_db_sh,     --跨区调拨收货
        zbfh_sh,      --总部发货收货数
        zbth_fh,      --总部退货发货数
        pf_nums,      --发货数(仓库发给客人)
        avg_discount,     --发货平均折扣
        j_price,      --吊牌金额
		s_price,      --结算金额
		th_nums,      --退货数（客人返我仓）
		th_avgdiscount,--退货平均折扣
		x_price,       --现价金额
		th_sprice,     --退货结算额
		qm_kc_nums     --期末库存
    )
SELECT 
c.style_id,
a.depot_id,
0 AS dp_kc_nums,
0 AS tq_db_fh,
0 AS tq_db_sh,
SUM(a.znums) AS kq_db_fh,
0 AS kq_db_sh,
0 AS zbfh_sh,
0 AS zbth_fh,
0 AS pf_nums,
0 AS avg_discount,
0 AS j_price,
0 AS s_price,
0 AS th_nums,
0 AS th_avgdiscount,
0 AS x_price,
0 AS th_sprice,
0 AS qm_kc_nums
FROM dbo.u_msell  a
LEFT JOIN dbo.u_msellsub b ON a.id = b.code
LEFT JOIN dbo.b_clothing c ON b.clothing_id = c.id
INNER JOIN #sty d ON d.id = c.style_id
INNER JOIN #setdpt e ON e.id  = a.setdepot_id
INNER JOIN #getdpt f ON f.id = a.depot_id
WHERE 1=1
AND a.get_sure >=1 
AND a.sure >0
AND a.sure_date BETWEEN @filer_date AND @filer_date_end
GROUP BY c.style_id,a.depot_id


--**********跨区调拨收货**********--
INSERT INTO #entretailsell
    (
        style_id,
		depot_id,
        dp_kc_nums,   --店铺库存
        tq_db_fh,     --同区调拨发货
        tq_db_sh,     --同区调拨收货
        kq_db_fh,     --跨区调拨发货
        kq_db_sh,     --跨区调拨收货
        zbfh_sh,      --总部发货收货数
        zbth_fh,      --总部退货发货数
        pf_nums,      --发货数(仓库发给客人)
        avg_discount, --发货平均折扣
        j_price,      --吊牌金额
		s_price,      --结算金额
		th_nums,      --退货数（客人返我仓）
		th_avgdiscount,--退货平均折扣
		x_price,       --现价金额
		th_sprice,     --退货结算额
		qm_kc_nums     --期末库存
    )
SELECT 
c.style_id,
a.depot_id,
0 AS dp_kc_nums,
0 AS tq_db_fh,
0 AS tq_db_sh,
0 AS kq_db_fh,
SUM(a.znums) AS kq_db_sh,
0 AS zbfh_sh,
0 AS zbth_fh,
0 AS pf_nums,
0 AS avg_discount,
0 AS j_price,
0 AS s_price,
0 AS th_nums,
0 AS th_avgdiscount,
0 AS x_price,
0 AS th_sprice,
0 AS qm_kc_nums
FROM dbo.u_msell  a
LEFT JOIN dbo.u_msellsub b ON a.id = b.code
LEFT JOIN dbo.b_clothing c ON b.clothing_id = c.id
INNER JOIN #sty d ON d.id = c.style_id
INNER JOIN #getdpt e ON e.id = a.depot_id
INNER JOIN #setdpt f ON f.id = a.setdepot_id
WHERE 1=1
AND a.get_sure <=0 
AND a.sure >0
AND a.sure_date BETWEEN @filer_date AND @filer_date_end
GROUP BY c.style_id,a.depot_id

--**********厂家来货(总部发货收货数)**********--
INSERT INTO #entretailsell
    (
        style_id,
		depot_id,
        dp_kc_nums,   --店铺库存
        tq_db_fh,     --同区调拨发货
        tq_db_sh,     --同区调拨收货
        kq_db_fh,     --跨区调拨发货
        kq_db_sh,     --跨区调拨收货
        zbfh_sh,      --总部发货收货数
        zbth_fh,      --总部退货发货数
        pf_nums,      --发货数(仓库发给客人)
        avg_discount,     --发货平均折扣
        j_price,      --吊牌金额
		s_price,      --结算金额
		th_nums,      --退货数（客人返我仓）
		th_avgdiscount,--退货平均折扣
		x_price,       --现价金额
		th_sprice,     --退货结算额
		qm_kc_nums     --期末库存
    )
SELECT 
c.style_id,
a.depot_id,
0 AS dp_kc_nums,
0 AS tq_db_fh,
0 AS tq_db_sh,
0 AS kq_db_fh,
0 AS kq_db_sh,
SUM(a.znums) AS zbfh_sh,
0 AS zbth_fh,
0 AS pf_nums,
0 AS avg_discount,
0 AS j_price,
0 AS s_price,
0 AS th_nums,
0 AS th_avgdiscount,
0 AS x_price,
0 AS th_sprice,
0 AS qm_kc_nums
FROM dbo.u_sell a 
LEFT JOIN dbo.u_sellsub b ON a.id = b.code
LEFT JOIN dbo.b_clothing c ON c.id = b.clothing_id
LEFT JOIN dbo.b_depot d ON d.id = a.depot_id
INNER JOIN #sty e ON e.id = c.style_id
INNER JOIN #setdpt f ON f.id = a.setdepot_id
INNER JOIN #getdpt g ON g.id = a.depot_id
WHERE 1=1 
AND a.get_sure <=0
AND a.sure >0 
AND a.sure_date BETWEEN @filer_date AND @filer_date_end
AND d.d_type IN(0,1)
GROUP BY c.style_id,a.depot_id

--**********退回厂家(总部退货发货数)**********--
INSERT INTO #entretailsell
    (
        style_id,
		depot_id,
        dp_kc_nums,   --店铺库存
        tq_db_fh,     --同区调拨发货
        tq_db_sh,     --同区调拨收货
        kq_db_fh,     --跨区调拨发货
        kq_db_sh,     --跨区调拨收货
        zbfh_sh,      --总部发货收货数
        zbth_fh,      --总部退货发货数
        pf_nums,      --发货数(仓库发给客人)
        avg_discount, --发货平均折扣
        j_price,      --吊牌金额
		s_price,      --结算金额
		th_nums,      --退货数（客人返我仓）
		th_avgdiscount,--退货平均折扣
		x_price,       --现价金额
		th_sprice,     --退货结算额
		qm_kc_nums     --期末库存
    )
SELECT 
c.style_id,
a.depot_id,
0 AS dp_kc_nums,
0 AS tq_db_fh,
0 AS tq_db_sh,
0 AS kq_db_fh,
0 AS kq_db_sh,
0 AS zbfh_sh,
SUM(a.znums) AS zbth_fh,
0 AS pf_nums,
0 AS avg_discount,
0 AS j_price,
0 AS s_price,
0 AS th_nums,
AVG(b.discount) AS th_avgdiscount,
0 AS x_price,
SUM(b.s_price) AS th_sprice,
0 AS qm_kc_nums
FROM dbo.u_outindentset a
LEFT JOIN dbo.u_outindentsetsub b ON a.id = b.code
LEFT JOIN dbo.b_clothing c ON c.id = b.clothing_id
LEFT JOIN dbo.b_depot d ON d.id = a.depot_id
INNER JOIN #sty e ON e.id = c.style_id
INNER JOIN #setdpt f ON f.id = a.setdepot_id
INNER JOIN #getdpt g ON g.id = a.depot_id
WHERE 1=1 
AND a.sure>0
AND a.sure_date BETWEEN @filer_date AND @filer_date_end
AND d.d_type IN(0,1)
GROUP BY c.style_id,a.depot_id 

--**********批发数量(仓库发给客人)**********--
INSERT INTO #entretailsell
    (
        style_id,
		depot_id,
        dp_kc_nums,   --店铺库存
        tq_db_fh,     --同区调拨发货
        tq_db_sh,     --同区调拨收货
        kq_db_fh,     --跨区调拨发货
        kq_db_sh,     --跨区调拨收货
        zbfh_sh,      --总部发货收货数
        zbth_fh,      --总部退货发货数
        pf_nums,      --发货数(仓库发给客人)
        avg_discount, --发货平均折扣
        j_price,      --吊牌金额
		s_price,      --结算金额
		th_nums,      --退货数（客人返我仓）
		th_avgdiscount,--退货平均折扣
		x_price,       --现价金额
		th_sprice,     --退货结算额
		qm_kc_nums     --期末库存
    )
SELECT 
c.style_id,
a.depot_id,
0 AS dp_kc_nums,
0 AS tq_db_fh,
0 AS tq_db_sh,
0 AS kq_db_fh,
0 AS kq_db_sh,
0 AS zbfh_sh,
0 AS zbth_fh,
SUM(a.znums) AS pf_nums,
0 AS avg_discount,
b.j_price AS j_price,
SUM(b.s_price) AS s_price,
0 AS th_nums,
0 AS th_avgdiscount,
b.x_price AS x_price,
0 AS th_sprice,
0 AS qm_kc_nums
FROM dbo.u_sell a 
LEFT JOIN dbo.u_sellsub b ON a.id = b.code
LEFT JOIN dbo.b_clothing c ON c.id = b.clothing_id
LEFT JOIN dbo.b_depot d ON d.id = a.depot_id
INNER JOIN #sty e ON e.id = c.style_id
INNER JOIN #setdpt f ON f.id = a.setdepot_id
INNER JOIN #getdpt g ON g.id =a.depot_id
WHERE 1=1 
AND a.get_sure <=0
AND a.sure >0 
AND a.sure_date BETWEEN @filer_date AND @filer_date_end
AND d.d_type IN(80,81,90,91)
GROUP BY c.style_id,a.depot_id,b.j_price,b.x_price

--**********发货平均折扣**********--
INSERT INTO #entretailsell
    (
        style_id,
		depot_id,
        dp_kc_nums,   --店铺库存
        tq_db_fh,     --同区调拨发货
        tq_db_sh,     --同区调拨收货
        kq_db_fh,     --跨区调拨发货
        kq_db_sh,     --跨区调拨收货
        zbfh_sh,      --总部发货收货数
        zbth_fh,      --总部退货发货数
        pf_nums,      --发货数(仓库发给客人)
        avg_discount, --发货平均折扣   
        j_price,      --吊牌金额
		s_price,      --结算金额
		th_nums,      --退货数（客人返我仓）
		th_avgdiscount,--退货平均折扣
		x_price,       --现价金额
		th_sprice,     --退货结算额
		qm_kc_nums     --期末库存
    )
SELECT 
c.style_id,
a.depot_id,
0 AS dp_kc_nums,
0 AS tq_db_fh,
0 AS tq_db_sh,
0 AS kq_db_fh,
0 AS kq_db_sh,
0 AS zbfh_sh,
0 AS zbth_fh,
0 AS pf_nums,
AVG(b.discount) AS avg_discount,
0 AS j_price,
0 AS s_price,
0 AS th_nums,
0 AS th_avgdiscount,
0 AS x_price,
0 AS th_sprice,
0 AS qm_kc_nums
FROM dbo.u_sell a 
LEFT JOIN dbo.u_sellsub b ON a.id = b.code
LEFT JOIN dbo.b_clothing c ON c.id = b.clothing_id
LEFT JOIN dbo.b_depot d ON d.id = a.depot_id
INNER JOIN #sty e ON e.id = c.style_id
INNER JOIN #setdpt f ON f.id = a.setdepot_id
INNER JOIN #getdpt g ON g.id = a.depot_id
WHERE 1=1 
AND a.get_sure <=0
AND a.sure >0 
AND a.sure_date BETWEEN @filer_date AND @filer_date_end
AND d.d_type IN(80,81,90,91)
GROUP BY c.style_id,a.depot_id



--**********退货数量(客人返我仓)**********--
INSERT INTO #entretailsell
    (
        style_id,
		depot_id,
        dp_kc_nums,   --店铺库存
        tq_db_fh,     --同区调拨发货
        tq_db_sh,     --同区调拨收货
        kq_db_fh,     --跨区调拨发货
        kq_db_sh,     --跨区调拨收货
        zbfh_sh,      --总部发货收货数
        zbth_fh,      --总部退货发货数
        pf_nums,      --发货数(仓库发给客人)
        avg_discount, --发货平均折扣
        j_price,      --吊牌金额
		s_price,      --结算金额
		th_nums,      --退货数（客人返我仓）
		th_avgdiscount,--退货平均折扣
		x_price,       --现价金额
		th_sprice,     --退货结算额
		qm_kc_nums     --期末库存
    )
SELECT 
c.style_id,
a.depot_id,
0 AS dp_kc_nums,
0 AS tq_db_fh,
0 AS tq_db_sh,
0 AS kq_db_fh,
0 AS kq_db_sh,
0 AS zbfh_sh,
0 AS zbth_fh,
0 AS pf_nums,
0 AS avg_discount,
0 AS j_price,
0 AS s_price,
SUM(a.znums) AS th_nums,
0 AS th_avgdiscount,
0 AS x_price,
0 AS th_sprice,
0 AS qm_kc_nums
FROM dbo.u_outindentset a
LEFT JOIN dbo.u_outindentsetsub b ON a.id = b.code
LEFT JOIN dbo.b_clothing c ON c.id = b.clothing_id
LEFT JOIN dbo.b_depot d ON d.id = a.depot_id
INNER JOIN #sty e ON e.id = c.style_id
INNER JOIN #getdpt f ON f.id = a.depot_id
INNER JOIN #setdpt g ON g.id = a.setdepot_id
WHERE 1=1 
AND a.sure>0
AND a.sure_date BETWEEN @filer_date AND @filer_date_end
AND d.d_type IN(82,92,93)
GROUP BY c.style_id,a.depot_id 




--**********汇总字段**********--
IF OBJECT_ID('tempdb..#entretailsellsub') <> 0 DROP TABLE #entretailsellsub;
SELECT 
SUM(a.dp_kc_nums) AS dp_kc_nums,               --期初库存
c.s_name AS s_name,                            --客户名称
b.st_year AS st_year,                          --年份
b.st_month AS st_month,					       --季节
SUM(a.tq_db_fh)+SUM(a.kq_db_fh) AS db_ch,      --调拨出货    
SUM(a.tq_db_sh)+SUM(a.kq_db_sh) AS db_hh,      --调拨回货
SUM(a.zbfh_sh) AS zbfh_sh,					   --厂家来货
SUM(a.zbth_fh) AS zbth_fh,				       --退回厂家
SUM(a.pf_nums) AS pf_nums,                     --批发数
SUM(a.avg_discount) AS avg_discount,           --平均发货折扣 
SUM(a.j_price)  AS j_price,                                     --吊牌总额
SUM(a.s_price) AS s_price,  					   --结算总额
SUM(a.th_nums) AS th_nums,  					   --退货数（客人返我仓）
SUM(a.th_avgdiscount) AS th_avgdiscount,	   --退货平均折扣
CAST(NULL AS NUMERIC(18, 2)) AS jch_nums,  	   --净发货数
CAST(NULL AS NUMERIC(18, 2)) AS jch_dp_sums,	--净发货吊牌总额
SUM(a.x_price) AS x_price,						--现价金额
SUM(a.th_sprice) AS th_sprice,					--退货结算额
CAST(NULL AS NUMERIC(18, 2)) AS jch_s_price,    --净出货结算额
SUM(a.qm_kc_nums) AS qm_kc_nums                 --期末库存
INTO #entretailsellsub
FROM #entretailsell a 
INNER JOIN dbo.b_style b ON a.style_id = b.id
INNER JOIN dbo.b_depot c ON c.id = a.depot_id
GROUP BY b.st_year,b.st_month,c.s_name
ORDER BY  s_name, st_year


--净出货数量
UPDATE
    #entretailsellsub
SET
    jch_nums = (pf_nums - th_nums);
	
--净出货吊牌总额
UPDATE
    #entretailsellsub
SET
    jch_dp_sums = (pf_nums - th_nums)* x_price;

--净出货结算额
UPDATE
    #entretailsellsub
SET
    jch_s_price = (s_price - th_sprice)


SELECT ROW_NUMBER()OVER(ORDER BY s_name) AS xuhao,
s_name,dp_kc_nums,st_year,st_month,db_ch,db_hh,
zbfh_sh,zbth_fh,pf_nums,avg_discount,j_price,s_price,
th_nums,th_avgdiscount,jch_nums,jch_dp_sums,jch_s_price,qm_kc_nums
FROM #entretailsellsub", filer_date, filer_date_end));
            // The stock blocks have the dates in the SQL text; the document blocks bind them.
            return sb.Query(new { filer_date = p.Get("filer_date").Value, filer_date_end = p.Get("filer_date_end").Value });
        }

        /// <summary>
        /// Only doubles single quotes, for values placed inside '…' literals. It does not make a
        /// value fit to use outside quotes.
        /// </summary>
        private static string SqlText(string value)
        {
            // Each quote is doubled on its own, so a'b becomes a''b and a value already holding ''
            // becomes ''''; calling SqlText twice on the same value therefore doubles quotes
            // twice. The null check keeps a missing parameter from throwing here and passes null
            // on to string.Format.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
