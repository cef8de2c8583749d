/*
 * Builds two print tables for one box record identified by id: a header table named by main_table
 * and a detail table named by sub_table in which each row is one style and colour with its
 * quantities spread across fixed size columns. Each public method first runs a SELECT INTO that
 * fills main_table from the box, its linked sale bill, both depots and the print info, plus either
 * shipping fields or depot address fallbacks. It then runs a second batch that ranks the box's
 * sizes, flattens its lines and pivots them into sub_table, and last clears some price columns
 * when byviewpirce is false. Both tables are created by SELECT INTO, so neither name may already
 * exist as a table. The names are spliced in through string.Format, not bound as parameters. One
 * method yields ten size columns and the other fifteen.
 */
using Cloud.Public.BusinessLogic;
using Cloud.Public.Entity;
using Cloud.Public;

namespace RENVAREX.Print.DataAccess
{  
    /// <summary>
	/// 物流吊牌箱单明细
	/// </summary>
	public partial class DAPrintTmBox
    {
        /// <summary>
        /// 获取10格尺码物流单分尺码明细表
        /// </summary>
        public void GetPrintMSellTenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // The column list ends with a comma because one of two tails is appended next.
            // sub_znums is summed straight from every u_tmboxsub line of the box, so it does not
            // depend on the stored a.znums value.
            string sql = @"SELECT  @company AS company,a.[id] ,a.[states] ,a.[code] as tm_code,b.code as pf_code,a.[bill] ,sellbox,a.[cz_id] ,a.[znums] ,a.[comment] ,a.[chk_sure] ,a.[chk_date] ,a.[chk_user] ,a.[chk_name] ,a.[sure] ,a.[sure_date] ,a.[sure_user] ,a.[sure_name] ,a.[cr_date] ,a.[cr_name] ,a.[update_name] ,a.[update_date] ,c.depotid AS depotid ,c.s_name AS depot_name,c.st_container_type,d.depotid AS setdepotid ,d.s_name AS setdepot_name,
	e.prn_name,e.prn_date,e.prn_count,b.comment as sell_comment,(SELECT SUM(t1.nums) FROM u_tmboxsub t1 WHERE t1.code=a.id) AS sub_znums,";
            // Asks whether the sale bill reached through a.cz_id has at least one u_logistics row,
            // and the answer picks the tail. If cz_id matches no u_msell row, the check is false,
            // and the fallback's INNER JOIN on u_msell then makes main_table empty.
            if (db.ExistsSql(@"SELECT TOP 1 1 
FROM dbo.u_tmbox a
INNER JOIN dbo.u_msell b ON a.cz_id=b.id 
INNER JOIN dbo.u_logistics c ON b.id=c.code 
WHERE a.id=@id", new { id = id }))
            {
                // Shipping tail: sender, receiver and freight fields come from u_logistics through
                // a LEFT JOIN on the sale bill id. If that bill has several logistics rows,
                // main_table gets one row per logistics row.
                sql += @"
f.set_date AS 寄件日期,
f.exp_name AS 快递公司,
f.exp_number AS 快递单号,
f.comment AS 快递备注,
f.set_company AS 寄件公司,
f.set_name AS 寄件人,
f.set_province AS 寄件省份,
f.set_phone AS 寄件电话,
f.set_address AS 寄件地址,
f.get_company AS 收件公司,
f.get_name AS 收件人,
f.get_province AS 收件省份,
f.get_phone AS 收件电话,
f.get_address AS 收件地址,
f.exp_nums AS 件数,
f.exp_weight AS 计费重量,
f.exp_cartons AS 箱数,
f.exp_weight_sure AS 实际重量,
f.exp_fkfs AS 收款方式,
f.exp_capacity AS 体积,
f.exp_extra AS 运费
INTO {0}
FROM dbo.u_tmbox a
INNER JOIN dbo.u_msell b ON a.cz_id=b.id
INNER JOIN dbo.b_depot c ON b.depot_id = c.id
INNER JOIN dbo.b_depot d ON b.setdepot_id = d.id
LEFT JOIN dbo.s_print_info e ON a.id = e.code
LEFT JOIN dbo.u_logistics f ON b.id=f.code
WHERE a.id=@id";
            }
            else
            {
                // Fallback tail: the freight and express fields are empty strings, the sender
                // comes from the setdepot d and the receiver from the depot c. A company name uses
                // f_name when it is neither NULL nor blank and s_name otherwise. For example,
                // f_name NULL with s_name 'A' gives 'A'. The literal '' columns take a string type
                // here, whatever type the u_logistics columns have in the other branch.
                sql += @"
'' AS 寄件日期,
'' AS 快递公司,
'' AS 快递单号,
'' AS 快递备注,
CASE WHEN ISNULL(d.f_name,'')!='' THEN d.f_name ELSE d.s_name END AS 寄件公司,
d.st_lx_name AS 寄件人,
d.st_province AS 寄件省份,
d.st_phone AS 寄件电话,
d.st_add AS 寄件地址,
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
FROM dbo.u_tmbox a
INNER JOIN dbo.u_msell b ON a.cz_id=b.id
INNER JOIN dbo.b_depot c ON b.depot_id = c.id
INNER JOIN dbo.b_depot d ON b.setdepot_id = d.id
LEFT JOIN dbo.s_print_info e ON a.id = e.code
WHERE a.id=@id";
            }
            // A null company becomes an empty string so the @company parameter always has a value.
            db.Execute(string.Format(sql, main_table), new { id = id, company = company ?? string.Empty });
            sql = @"
IF OBJECT_ID('tempdb..#TempSize')<>0 DROP TABLE #TempSize;	   
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;	
IF OBJECT_ID('tempdb..#Temp2')<>0 DROP TABLE #Temp2;	    
DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id
SELECT IDENTITY(INT, 1, 1) AS KeyID, sub.sizeid, sub.sizename
INTO #TempSize
FROM b_size AS sub
INNER JOIN
(
	SELECT b.size_id
	FROM dbo.u_tmboxsub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	WHERE a.code = @BillID
	GROUP BY b.size_id
) AS b ON sub.id =  b.size_id
ORDER BY sub.showorder

SELECT  e.styleid AS 款式编号,
        e.s_name AS 款式名称,
        e.helpid AS 助记码,
        e.st_weight AS 克重,
        f.colorid AS 颜色编号,
        f.colorname AS 颜色名称,
        '[' + f.colorid + '] ' + f.colorname AS 颜色,
        g.sizeid AS 尺码,
        b.nums AS 数量,
        e.j_price AS 原价,
        e.x_price AS 现价,
        c.s_price AS 结算价,
        b.comment AS 备注,    
        CASE WHEN h.KeyID IS NOT NULL THEN h.KeyID ELSE 11 END AS KeyID
INTO #Temp1
FROM dbo.u_tmbox a	
     INNER JOIN dbo.u_tmboxsub b ON a.id=b.code
	 LEFT JOIN dbo.u_msellsub c ON c.code=a.cz_id and c.clothing_id=b.clothing_id
     LEFT JOIN dbo.b_clothing d on b.clothing_id=d.id
     LEFT JOIN dbo.b_style e ON d.style_id = e.id
     LEFT JOIN dbo.b_color f ON d.color_id = f.id
     LEFT JOIN dbo.b_size g ON d.size_id = g.id
     LEFT JOIN dbo.#TempSize AS h ON h.sizeid = g.sizeid
	 LEFT JOIN dbo.b_supplier i ON i.id=e.supplier_id
WHERE ISNULL(b.nums,0)!=0 AND a.id=@BillID

SELECT row_number() over(ORDER BY A.款式编号,A.款式名称,A.颜色) as system_xuhao
,A.款式编号,A.款式名称,A.颜色,MAX(A.助记码) AS 助记码,MAX(A.克重) AS 克重,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=1) AS 尺码1,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=2) AS 尺码2,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=3) AS 尺码3,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=4) AS 尺码4,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=5) AS 尺码5,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=6) AS 尺码6,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=7) AS 尺码7,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=8) AS 尺码8,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=9) AS 尺码9,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=10) AS 尺码10,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=1) AS 尺码编号1,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=2) AS 尺码编号2,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=3) AS 尺码编号3,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=4) AS 尺码编号4,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=5) AS 尺码编号5,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=6) AS 尺码编号6,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=7) AS 尺码编号7,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=8) AS 尺码编号8,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=9) AS 尺码编号9,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=10) AS 尺码编号10,
SUM(CASE WHEN KeyID = 1 THEN A.数量 ELSE null END) AS size1,
SUM(CASE WHEN KeyID = 2 THEN A.数量 ELSE null END) AS size2,
SUM(CASE WHEN KeyID = 3 THEN A.数量 ELSE null END) AS size3,
SUM(CASE WHEN KeyID = 4 THEN A.数量 ELSE null END) AS size4,
SUM(CASE WHEN KeyID = 5 THEN A.数量 ELSE null END) AS size5,
SUM(CASE WHEN KeyID = 6 THEN A.数量 ELSE null END) AS size6,
SUM(CASE WHEN KeyID = 7 THEN A.数量 ELSE null END) AS size7,
SUM(CASE WHEN KeyID = 8 THEN A.数量 ELSE null END) AS size8,
SUM(CASE WHEN KeyID = 9 THEN A.数量 ELSE null END) AS size9,
SUM(A.数量)
-SUM(CASE WHEN KeyID = 1 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 2 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 3 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 4 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 5 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 6 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 7 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 8 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 9 THEN A.数量 ELSE 0 END) AS size10,SUM(A.数量) AS 小计,MAX(A.原价) AS 原价,MAX(A.现价) AS 现价,MAX(A.结算价) AS 结算价,SUM(A.数量*A.原价) AS 原价金额,SUM(A.数量*A.现价) AS 现价金额,SUM(A.数量*A.结算价) AS 结算金额
INTO {0}
FROM #Temp1 AS A
GROUP BY A.款式编号,A.款式名称,A.颜色
ORDER BY A.款式编号,A.款式名称,A.颜色

create clustered index idx_xuhao on {0}(system_xuhao)";
            // After this call sub_table has one row per style code, name and colour, numbered by
            // system_xuhao in that same order and clustered on it. The header columns 尺码1 to 尺码10
            // and 尺码编号1 to 尺码编号10 repeat the same slot names on every row. The columns size1 to
            // size9 are NULL where the slot has no quantity. size10 is the total minus slots 1 to
            // 9, so it also gathers slots 11 and up and KeyID 11 rows, and it shows 0 rather than
            // NULL when nothing is left. For example, with twelve sizes and quantities 2 in slot
            // 10 and 3 in slot 12, size10 is 5, while 尺码10 names only the tenth size.
            db.Execute(string.Format(sql, sub_table), new { id = id });
            // Users who may not see prices get 原价, 现价, 原价金额 and 现价金额 zeroed after the
            // table is built. 结算价 and 结算金额 keep their values.
            if (!byviewpirce)
            {
                db.Update(sub_table, new { 原价 = 0, 现价 = 0, 原价金额 = 0, 现价金额 = 0 }, null);
            }
        }

        /// <summary>
        /// 获取10+5格尺码物流单分尺码明细表
        /// </summary>
        public void GetPrintMSellTenFiveSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // Same header columns and the same main_table flow as the ten-size method. The two
            // methods differ only in the detail batch and the column order of sub_table.
            string sql = @"SELECT  @company AS company,a.[id] ,a.[states] ,a.[code] as tm_code,b.code as pf_code,a.[bill] ,sellbox,a.[cz_id] ,a.[znums] ,a.[comment] ,a.[chk_sure] ,a.[chk_date] ,a.[chk_user] ,a.[chk_name] ,a.[sure] ,a.[sure_date] ,a.[sure_user] ,a.[sure_name] ,a.[cr_date] ,a.[cr_name] ,a.[update_name] ,a.[update_date] ,c.depotid AS depotid ,c.s_name AS depot_name,c.st_container_type,d.depotid AS setdepotid ,d.s_name AS setdepot_name,
	e.prn_name,e.prn_date,e.prn_count,b.comment as sell_comment,(SELECT SUM(t1.nums) FROM u_tmboxsub t1 WHERE t1.code=a.id) AS sub_znums,";
            // Same logistics existence check, against the sale bill linked by cz_id. It is false,
            // and main_table ends up empty, when that bill is missing.
            if (db.ExistsSql(@"SELECT TOP 1 1 
FROM dbo.u_tmbox a
INNER JOIN dbo.u_msell b ON a.cz_id=b.id 
INNER JOIN dbo.u_logistics c ON b.id=c.code 
WHERE a.id=@id", new { id = id }))
            {
                // Shipping values are taken from u_logistics, and a sale bill with several
                // logistics rows gives several header rows.
                sql += @"
f.set_date AS 寄件日期,
f.exp_name AS 快递公司,
f.exp_number AS 快递单号,
f.comment AS 快递备注,
f.set_company AS 寄件公司,
f.set_name AS 寄件人,
f.set_province AS 寄件省份,
f.set_phone AS 寄件电话,
f.set_address AS 寄件地址,
f.get_company AS 收件公司,
f.get_name AS 收件人,
f.get_province AS 收件省份,
f.get_phone AS 收件电话,
f.get_address AS 收件地址,
f.exp_nums AS 件数,
f.exp_weight AS 计费重量,
f.exp_cartons AS 箱数,
f.exp_weight_sure AS 实际重量,
f.exp_fkfs AS 收款方式,
f.exp_capacity AS 体积,
f.exp_extra AS 运费
INTO {0}
FROM dbo.u_tmbox a
INNER JOIN dbo.u_msell b ON a.cz_id=b.id
INNER JOIN dbo.b_depot c ON b.depot_id = c.id
INNER JOIN dbo.b_depot d ON b.setdepot_id = d.id
LEFT JOIN dbo.s_print_info e ON a.id = e.code
LEFT JOIN dbo.u_logistics f ON b.id=f.code
WHERE a.id=@id";
            }
            else
            {
                // Without logistics, the addresses fall back to the setdepot d as sender and the
                // depot c as receiver, each company preferring a non-blank f_name over s_name.
                sql += @"
'' AS 寄件日期,
'' AS 快递公司,
'' AS 快递单号,
'' AS 快递备注,
CASE WHEN ISNULL(d.f_name,'')!='' THEN d.f_name ELSE d.s_name END AS 寄件公司,
d.st_lx_name AS 寄件人,
d.st_province AS 寄件省份,
d.st_phone AS 寄件电话,
d.st_add AS 寄件地址,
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
FROM dbo.u_tmbox a
INNER JOIN dbo.u_msell b ON a.cz_id=b.id
INNER JOIN dbo.b_depot c ON b.depot_id = c.id
INNER JOIN dbo.b_depot d ON b.setdepot_id = d.id
LEFT JOIN dbo.s_print_info e ON a.id = e.code
WHERE a.id=@id";
            }
            // main_table must be free before this call because SELECT INTO creates it, and a null
            // company is stored as an empty string.
            db.Execute(string.Format(sql, main_table), new { id = id, company = company ?? string.Empty });
            // Same ranking and flattening as the ten-size batch, but sizes are spread across
            // fifteen slots. Because 11 is a real slot here, lines with no matching size slot get
            // KeyID 11 and count under size11. size15 is the total minus slots 1 to 14, so it
            // gathers slot 15 and any sixteenth or later size. For example, with seventeen sizes
            // and quantities 1 in slot 15 and 4 in slot 17, size15 is 5. 助记码 and 克重 come before 颜色
            // in this column order, unlike the ten-size table.
            sql = @"
IF OBJECT_ID('tempdb..#TempSize')<>0 DROP TABLE #TempSize;	   
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;	
IF OBJECT_ID('tempdb..#Temp2')<>0 DROP TABLE #Temp2;	    
DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id
SELECT IDENTITY(INT, 1, 1) AS KeyID, sub.sizeid, sub.sizename
INTO #TempSize
FROM b_size AS sub
INNER JOIN
(
	SELECT b.size_id
	FROM dbo.u_tmboxsub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	WHERE a.code = @BillID
	GROUP BY b.size_id
) AS b ON sub.id =  b.size_id
ORDER BY sub.showorder

SELECT  e.styleid AS 款式编号,
        e.s_name AS 款式名称,
        e.helpid AS 助记码,
        e.st_weight AS 克重,
        f.colorid AS 颜色编号,
        f.colorname AS 颜色名称,
        '[' + f.colorid + '] ' + f.colorname AS 颜色,
        g.sizeid AS 尺码,
        b.nums AS 数量,
        e.j_price AS 原价,
        e.x_price AS 现价,
        c.s_price AS 结算价,
        b.comment AS 备注,    
        CASE WHEN h.KeyID IS NOT NULL THEN h.KeyID ELSE 11 END AS KeyID
INTO #Temp1
FROM dbo.u_tmbox a	
     INNER JOIN u_tmboxsub b ON a.id=b.code
	 LEFT JOIN dbo.u_msellsub c ON c.code=a.cz_id and c.clothing_id=b.clothing_id
     LEFT JOIN b_clothing d on b.clothing_id=d.id
     LEFT JOIN dbo.b_style e ON d.style_id = e.id
     LEFT JOIN dbo.b_color f ON d.color_id = f.id
     LEFT JOIN dbo.b_size g ON d.size_id = g.id
     LEFT JOIN dbo.#TempSize AS h ON h.sizeid = g.sizeid
WHERE ISNULL(b.nums,0)!=0 AND a.id=@BillID

SELECT row_number() over(order BY A.款式编号,A.款式名称,A.颜色) as system_xuhao
,A.款式编号,A.款式名称,MAX(A.助记码) AS 助记码,MAX(A.克重) AS 克重, A.颜色,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=1) AS 尺码1,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=2) AS 尺码2,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=3) AS 尺码3,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=4) AS 尺码4,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=5) AS 尺码5,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=6) AS 尺码6,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=7) AS 尺码7,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=8) AS 尺码8,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=9) AS 尺码9,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=10) AS 尺码10,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=11) AS 尺码11,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=12) AS 尺码12,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=13) AS 尺码13,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=14) AS 尺码14,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=15) AS 尺码15,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=1) AS 尺码编号1,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=2) AS 尺码编号2,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=3) AS 尺码编号3,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=4) AS 尺码编号4,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=5) AS 尺码编号5,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=6) AS 尺码编号6,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=7) AS 尺码编号7,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=8) AS 尺码编号8,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=9) AS 尺码编号9,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=10) AS 尺码编号10,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=11) AS 尺码编号11,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=12) AS 尺码编号12,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=13) AS 尺码编号13,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=14) AS 尺码编号14,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=15) AS 尺码编号15,
SUM(CASE WHEN KeyID = 1 THEN A.数量 ELSE null END) AS size1,
SUM(CASE WHEN KeyID = 2 THEN A.数量 ELSE null END) AS size2,
SUM(CASE WHEN KeyID = 3 THEN A.数量 ELSE null END) AS size3,
SUM(CASE WHEN KeyID = 4 THEN A.数量 ELSE null END) AS size4,
SUM(CASE WHEN KeyID = 5 THEN A.数量 ELSE null END) AS size5,
SUM(CASE WHEN KeyID = 6 THEN A.数量 ELSE null END) AS size6,
SUM(CASE WHEN KeyID = 7 THEN A.数量 ELSE null END) AS size7,
SUM(CASE WHEN KeyID = 8 THEN A.数量 ELSE null END) AS size8,
SUM(CASE WHEN KeyID = 9 THEN A.数量 ELSE null END) AS size9,
SUM(CASE WHEN KeyID = 10 THEN A.数量 ELSE null END) AS size10,
SUM(CASE WHEN KeyID = 11 THEN A.数量 ELSE null END) AS size11,
SUM(CASE WHEN KeyID = 12 THEN A.数量 ELSE null END) AS size12,
SUM(CASE WHEN KeyID = 13 THEN A.数量 ELSE null END) AS size13,
SUM(CASE WHEN KeyID = 14 THEN A.数量 ELSE null END) AS size14,
SUM(A.数量)
-SUM(CASE WHEN KeyID = 1 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 2 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 3 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 4 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 5 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 6 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 7 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 8 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 9 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 10 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 11 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 12 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 13 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 14 THEN A.数量 ELSE 0 END) AS size15,
SUM(A.数量) AS 小计,MAX(A.原价) AS 原价,MAX(A.现价) AS 现价,MAX(A.结算价) AS 结算价,SUM(A.数量*A.原价) AS 原价金额,SUM(A.数量*A.现价) AS 现价金额,SUM(A.数量*A.结算价) AS 结算金额
INTO {0}
FROM #Temp1 AS A
GROUP BY A.款式编号,A.款式名称,A.颜色
order BY A.款式编号,A.款式名称,A.颜色

create clustered index idx_xuhao on {0}(system_xuhao)";
            // sub_table ends with one row per style and colour, fifteen slot name and slot code
            // columns, size1 to size15, line totals and price amounts, clustered on system_xuhao.
            db.Execute(string.Format(sql, sub_table), new { id = id });
            // Hides 原价, 现价, 原价金额 and 现价金额 after the build when byviewpirce is false.
            // 结算价 and 结算金额 stay filled.
            if (!byviewpirce)
            {
                db.Update(sub_table, new { 原价 = 0, 现价 = 0, 原价金额 = 0, 现价金额 = 0 }, null);
            }
        }
    }
}
