/*
 * Builds two print tables for one pick bill: a header table and a detail table, whose names the
 * caller passes in. Both are created by SELECT INTO through string.Format on {0}, so neither table
 * may already exist. The header takes shipping data from u_logistics when the bill has a logistics
 * row, and otherwise from the two depots' contact fields. The detail table holds, for each
 * clothing item, the picked quantity minus the boxed quantity. Afterwards the cost and price
 * totals are blanked when the caller lacks the matching view right.
 */
using System.Linq;
using Cloud.Public;

namespace RENVAREX.Print.DataAccess
{
    public partial class DAPrintPick
    {
        /// <summary>
        /// 创建临时表
        /// </summary>
        /// <parampara name="db"></parampara>
        /// <parampara name="main_table">主单的临时表</parampara>
        /// <parampara name="sub_table">明细的临时表</parampara>
        /// <parampara name="id">单据编号</parampara>
        public void GetPrintSelljhCyTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // Header columns shared by both branches. The sql ends with a comma because each
            // branch appends its own remaining columns. sub_znums sums the nums of u_sellsub lines
            // whose code equals the bill id.
            string sql = @"
SELECT  @company AS company,a.[id] ,a.[states] ,a.[code] ,a.[bill] ,a.[cz_id] ,a.[cz_code] ,a.[type_id] ,a.[d_type] ,a.[set_date] ,a.[get_date] ,a.[znums] ,a.[spsums] ,a.[xpsums] ,a.[jcsums] ,a.[jpsums] ,a.[crdate] ,a.[comment] ,a.[chk_sure] ,a.[chk_date] ,a.[chk_user] ,a.[chk_name] ,a.[chk_comment] ,a.[sure] ,a.[sure_date] ,a.[sure_user] ,a.[sure_name] ,a.[cr_date] ,a.[cr_user] ,a.[cr_name] ,a.[sure_comment] ,a.[update_name] ,a.[update_date] ,a.[backrate] ,a.[backdate] ,a.[selltype] ,a.[refnums] ,[refstates] ,b.depotid AS setdepot_id ,b.s_name AS setdepot_name ,c.depotid ,c.s_name AS depot_name,c.st_container_type,dbo.fn_getformatmoney(a.[spsums]) as 大写总额,d.prn_count,d.prn_name,d.prn_date,(SELECT SUM(t1.nums) FROM u_sellsub t1 WHERE t1.code=a.id) AS sub_znums,";
            // The branch is chosen by whether any u_logistics row has this bill as its code.
            if (db.ExistsSql("select top 1 1 from u_logistics where code=@id", new { id }))
            {
                // The express fields come from u_logistics through an INNER JOIN. If several
                // logistics rows share the bill code, the header gets one row per logistics row.
                // The LEFT JOIN to u_sellpick keeps the bill even when it has no pick record,
                // leaving the print count, name and date null.
                sql += @"e.set_date AS 寄件日期,
e.exp_name AS 快递公司,
e.exp_number AS 快递单号,
e.comment AS 快递备注,
e.set_company AS 寄件公司,
e.set_name AS 寄件人,
e.set_province AS 寄件省份,
e.set_phone AS 寄件电话,
e.set_address AS 寄件地址,
e.get_company AS 收件公司,
e.get_name AS 收件人,
e.get_province AS 收件省份,
e.get_phone AS 收件电话,
e.get_address AS 收件地址,
e.exp_nums AS 件数,
e.exp_weight AS 计费重量,
e.exp_cartons AS 箱数,
e.exp_weight_sure AS 实际重量,
e.exp_fkfs AS 收款方式,
e.exp_capacity AS 体积,
e.exp_extra AS 运费
INTO {0}
FROM dbo.u_selljh a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
LEFT JOIN u_sellpick d ON a.id=d.code
INNER JOIN u_logistics e ON a.id=e.code
WHERE a.id=@id";
            }
            else
            {
                // With no logistics row, the sender is taken from the sending depot b and the
                // receiver from the receiving depot c. The full name f_name is used, falling back
                // to the short name s_name when f_name is null or empty. The express columns are
                // filled with empty strings so this table has the same columns as the other
                // branch.
                sql += @"
'' AS 寄件日期,
'' AS 快递公司,
'' AS 快递单号,
'' AS 快递备注,
CASE WHEN ISNULL(b.f_name,'')!='' THEN b.f_name ELSE b.s_name END AS 寄件公司,
b.st_lx_name AS 寄件人,
b.st_province AS 寄件省份,
b.st_phone AS 寄件电话,
b.st_add AS 寄件地址,
CASE WHEN ISNULL(c.f_name,'')!='' THEN c.f_name ELSE c.s_name END AS 收件公司,
c.st_lx_name AS 收件人,
c.st_province AS 收件省份,
c.st_phone AS 收件电话,
c.st_add AS 收件地址,
'' AS 件数,
'' AS 计费重量,
'' AS 箱数,
'' AS 实际重量,
'' AS 收款方式,
'' AS 体积,
'' AS 运费
INTO {0}
FROM dbo.u_selljh a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
LEFT JOIN u_sellpick d ON a.id=d.code
WHERE a.id=@id";
            }
            db.Execute(string.Format(sql, main_table), new { id, company });

            // Temp tables collect seats per style and colour at the sending depot, plus stock at
            // the sending and receiving depots. The sub CTE unions the picked lines with the lines
            // of boxes whose cz_id is this bill and sums them per item. For example, 10 picked and
            // 7 boxed gives 差异数量 3 and 差异金额 3 × x_price. Rows whose difference is zero or null are
            // dropped. The seats of a style and colour are joined into one comma-separated list,
            // and STUFF removes the leading comma. xuhao numbers the rows in seat, style, colour
            // and size order, and the clustered index is built on it.
            sql = @"DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

IF OBJECT_ID('tempdb..#temp_seat') <> 0 DROP TABLE #temp_seat;
SELECT d1.style_id,d1.color_id,s1.seatid,s2.seatid AS defseatid
INTO #temp_seat
FROM u_selljh a
LEFT JOIN u_selljhsub b ON a.id = b.code
LEFT JOIN b_clothing d1 ON b.clothing_id = d1.id
LEFT JOIN view_depot_clothing_seat c1 ON a.setdepot_id = c1.depot_id AND b.clothing_id = c1.clothing_id
LEFT JOIN b_seat s1 ON c1.seat_id = s1.id
LEFT JOIN b_seat s2 ON c1.defseat_id = s2.id
WHERE a.id = @id
GROUP BY d1.style_id,d1.color_id,s1.seatid,s2.seatid;

--发货地库存
IF OBJECT_ID('tempdb..#temp_set_stock')<>0 DROP TABLE #temp_set_stock
SELECT b.clothing_id,c.k_num,c.p_num,c.zt_num
INTO #temp_set_stock
FROM dbo.u_selljh a
INNER JOIN dbo.u_selljhsub b ON a.id = b.code
INNER JOIN dbo.view_b_stock c ON a.setdepot_id=c.depot_id AND b.clothing_id=c.clothing_id
WHERE a.id=@BillID;

--收货地库存
IF OBJECT_ID('tempdb..#temp_get_stock')<>0 DROP TABLE #temp_get_stock
SELECT b.clothing_id,c.k_num,c.p_num,c.zt_num
INTO #temp_get_stock
FROM dbo.u_selljh a
INNER JOIN dbo.u_selljhsub b ON a.id = b.code
INNER JOIN dbo.view_b_stock c ON a.depot_id=c.depot_id AND b.clothing_id=c.clothing_id
WHERE a.id=@BillID;

WITH sub AS 
(
	SELECT a.clothing_id,SUM(a.nums) AS nums,SUM(d_nums) AS d_nums
	FROM (
		SELECT b.clothing_id,b.nums,CAST(0 AS INT) AS d_nums
		FROM dbo.u_selljh AS a
		INNER JOIN dbo.u_selljhsub AS b ON a.id=b.code
		WHERE a.id=@BillID
		UNION ALL
		SELECT b.clothing_id,CAST(0 AS INT) AS nums,b.nums AS d_nums
		FROM dbo.u_tmbox a
		INNER JOIN u_tmboxsub b ON a.id=b.code 
		WHERE a.cz_id=@BillID
	) AS a
	GROUP BY a.clothing_id
)
SELECT  ROW_NUMBER() OVER(ORDER BY g.seatid,cc.styleid,dd.colorid,ee.showorder,ee.sizeid) AS xuhao,cc.styleid+dd.colorid+ee.sizeid AS 款号,
        cc.styleid AS 款式编号,
        cc.s_name AS 款式名称,
        cc.helpid AS 助记码,
        dd.colorid AS 颜色编号,
        dd.colorname AS 颜色名称,
        '[' + dd.colorid + '] '+dd.colorname AS 颜色,
        ee.sizeid AS 尺码,
        cc.x_price AS 现价,
        aa.nums AS 捡货数量,
        aa.nums*cc.x_price AS 捡货金额,
        aa.d_nums AS 装箱数量,
        aa.nums-aa.d_nums AS 差异数量,
        (aa.nums-aa.d_nums)*cc.x_price AS 差异金额,
        h.k_num AS 发货地目前库存,
        h.p_num AS 发货地可配库存,
        h.zt_num AS 发货地在途库存,
        i.k_num AS 收货地目前库存,
        i.p_num AS 收货地可配库存,
        i.zt_num AS 收货地在途库存,
        sp.s_name as 款式供应商,
        g.seatid AS 仓位,
        g.defseatid AS 默认仓位
INTO {0}
FROM sub AS aa 
LEFT JOIN dbo.b_clothing zz ON zz.id = aa.clothing_id
LEFT JOIN dbo.b_style cc ON zz.style_id=cc.id
LEFT JOIN dbo.b_color dd ON zz.color_id=dd.id
LEFT JOIN dbo.b_size ee ON zz.size_id=ee.id
LEFT JOIN dbo.b_supplier sp ON cc.supplier_id = sp.id
LEFT JOIN (
    SELECT a.style_id,a.color_id,MAX(a.defseatid) AS defseatid,
    STUFF((SELECT ',' + seatid FROM #temp_seat t1 WHERE t1.style_id = a.style_id AND t1.color_id = a.color_id for xml path('')),1,1,'') AS seatid
    FROM #temp_seat as a 
    GROUP BY a.style_id,a.color_id
) g ON g.style_id=cc.id and g.color_id=dd.id
LEFT JOIN #temp_set_stock h ON h.clothing_id=aa.clothing_id
LEFT JOIN #temp_get_stock i ON i.clothing_id=aa.clothing_id
WHERE ISNULL(aa.nums-aa.d_nums,0) <> 0
ORDER BY g.seatid,cc.styleid,dd.colorid,ee.showorder,ee.sizeid

create clustered index idx_xuhao on {0}(xuhao)";
            // Only id is passed here, because this detail query does not use company.
            db.Execute(string.Format(sql, sub_table), new { id });

            // A caller without the cost-view right gets the cost total xpsums written as 0.
            if (!byviewcost)
            {
                db.Update(main_table, new { xpsums = 0 });
            }
            if (!byviewpirce)
            {
                // Without the price-view right, the price total is zeroed and its amount-in-words
                // text is blanked as well, so the amount is not shown in either form.
                db.Update(main_table, new { spsums = 0, 大写总额 = "" });
            }
        }
    }
}
