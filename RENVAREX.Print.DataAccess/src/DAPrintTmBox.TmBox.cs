/*
 * Builds two SQL Server tables that a box packing-list print reads. The first is a header table of
 * box, sell-bill, depot and shipping fields; the second holds box lines grouped by supplier, style
 * and colour, with quantities spread across numbered size columns. Each method fills the header
 * from logistics data when the box's sell bill has a logistics record, and from depot contact
 * fields otherwise. It then pivots the box lines by size and, when byviewpirce is false, zeroes
 * the price columns. The caller's table names are formatted straight into the SQL and created by
 * SELECT INTO, so neither table may already exist. The two methods differ only in producing ten or
 * fifteen size columns.
 */
using Cloud.Public;

namespace RENVAREX.Print.DataAccess
{
    public partial class DAPrintTmBox
    {
        /// <summary>
        /// 打印装箱单用的临时表（10个尺码，按款式排序）
        /// </summary>
        public void GetPrintTmBoxTenSizeOrderStyleTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // Shared start of the header SELECT. It ends in a comma because each branch below
            // appends the remaining columns and the INTO/FROM/WHERE tail. sub_znums sums nums over
            // every line of the box, including zero-quantity lines that the line table later
            // leaves out.
            string sql = "SELECT  @company AS company,a.[id] ,a.[states] ,a.[code] as tm_code,b.code as pf_code,a.[bill] ,sellbox,a.[cz_id] ,a.[znums] ,b.xpsums ,a.[comment] ,a.[chk_sure] ,a.[chk_date] ,a.[chk_user] ,a.[chk_name] ,a.[sure] ,a.[sure_date] ,a.[sure_user] ,a.[sure_name] ,a.[cr_date] ,a.[cr_name] ,a.[update_name] ,a.[update_date] ,c.depotid AS depotid ,c.s_name AS depot_name,c.st_container_type,d.depotid AS setdepotid ,d.s_name AS setdepot_name,\r\n\te.prn_name,e.prn_date,e.prn_count,b.comment as sell_comment,(SELECT SUM(t1.nums) FROM u_tmboxsub t1 WHERE t1.code=a.id) AS sub_znums,";

            // True only when the box links through cz_id to a sell bill that has a u_logistics
            // row. This choice decides where the sender, receiver and express columns come from.
            // Both branches emit the same column names, so the print layout sees one shape either
            // way.
            if (db.ExistsSql(@"SELECT TOP 1 1 
FROM dbo.u_tmbox a
INNER JOIN dbo.u_sell b ON a.cz_id=b.id 
INNER JOIN dbo.u_logistics c ON b.id=c.code 
WHERE a.id=@id", new { id = id }))//快递
            {
                // Logistics branch: every shipping column, including sender and receiver, is read
                // from the logistics record f rather than from the depots.
                sql += @"f.set_date AS 寄件日期,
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
INNER JOIN dbo.u_sell b ON a.cz_id=b.id
INNER JOIN dbo.b_depot c ON b.depot_id = c.id
INNER JOIN dbo.b_depot d ON b.setdepot_id = d.id
LEFT JOIN dbo.s_print_info e ON a.id = e.code
LEFT JOIN dbo.u_logistics f ON b.id=f.code
WHERE a.id=@id";
            }
            else
            {
                // No-logistics branch: express-only columns are empty strings. The sender comes
                // from depot d (setdepot_id) and the receiver from depot c (depot_id). Each
                // company name is f_name when it is non-empty and s_name otherwise, so f_name ''
                // with s_name 'X' gives 'X'.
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
INNER JOIN dbo.u_sell b ON a.cz_id=b.id
INNER JOIN dbo.b_depot c ON b.depot_id = c.id
INNER JOIN dbo.b_depot d ON b.setdepot_id = d.id
LEFT JOIN dbo.s_print_info e ON a.id = e.code
WHERE a.id=@id";
            }
            // {0} becomes main_table as raw text, and SELECT INTO creates it. A null company is
            // sent as an empty string. Because u_sell and both depots are INNER JOINs, a box
            // missing any of them produces an empty header table, not an error.
            db.Execute(string.Format(sql, main_table), new { id, company = company ?? "" });

            // Line-table batch in three steps. First, #TempSize numbers from 1, via IDENTITY, the
            // distinct sizes used by this box's lines, selected in b_size.showorder order; that
            // number picks the size column. Second, #Temp1 holds one row per box line with nonzero
            // nums, with xpsums = nums*x_price and spsums = nums*s_price, where s_price comes from
            // the sell bill's line for the same clothing. A line whose size has no #TempSize match
            // gets KeyID 11. Third, the last SELECT groups by supplier, style and colour into {0}.
            sql = @"
IF OBJECT_ID('tempdb..#TempSize')<>0 DROP TABLE #TempSize;	   
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;	
IF OBJECT_ID('tempdb..#Temp2')<>0 DROP TABLE #Temp2;	    
DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id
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

SELECT  i.supplierid,
		i.s_name AS supplier_name,
		e.styleid,
        e.s_name AS style_name,
        e.helpid,
        e.st_weight,
        f.colorid,
        f.colorname AS color_name,
        '[' + f.colorid + '] '+f.colorname AS color,
        g.sizeid,
        b.nums,
        a.comment,e.j_price,e.x_price,b.nums*e.x_price AS xpsums,c.s_price,b.nums*c.s_price AS spsums,
        CASE WHEN h.KeyID IS NOT NULL THEN h.KeyID ELSE 11 END AS KeyID
        INTO #Temp1
FROM dbo.u_tmbox a
	 INNER JOIN u_tmboxsub b ON a.id=b.code
	 LEFT JOIN dbo.u_sellsub c ON c.code=a.cz_id AND b.clothing_id=c.clothing_id 
	 LEFT JOIN dbo.b_clothing d ON d.id=b.clothing_id
	 LEFT JOIN dbo.b_style e ON e.id=d.style_id	 
	 LEFT JOIN dbo.b_color f ON f.id=d.color_id
	 LEFT JOIN dbo.b_size g ON g.id=d.size_id
	 LEFT JOIN dbo.#TempSize AS h ON h.sizeid = g.sizeid
	 LEFT JOIN dbo.b_supplier i ON i.id=e.supplier_id
WHERE a.id=@BillID AND b.nums!=0

SELECT row_number() over(order by a.styleid,a.colorid) as system_xuhao,a.supplierid AS 款式供应商编号,MAX(a.supplier_name) AS 款式供应商名称,
a.styleid AS 款式编号,MAX(a.style_name) AS 款式名称,MAX(a.helpid) AS 助记码,MAX(a.st_weight) AS 克重,
a.colorid AS 颜色编号,MAX(a.color_name) AS 颜色名称,MAX(a.color) AS 颜色,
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
SUM(CASE WHEN KeyID = 1 THEN a.nums ELSE null END) AS size1,
SUM(CASE WHEN KeyID = 2 THEN a.nums ELSE null END) AS size2,
SUM(CASE WHEN KeyID = 3 THEN a.nums ELSE null END) AS size3,
SUM(CASE WHEN KeyID = 4 THEN a.nums ELSE null END) AS size4,
SUM(CASE WHEN KeyID = 5 THEN a.nums ELSE null END) AS size5,
SUM(CASE WHEN KeyID = 6 THEN a.nums ELSE null END) AS size6,
SUM(CASE WHEN KeyID = 7 THEN a.nums ELSE null END) AS size7,
SUM(CASE WHEN KeyID = 8 THEN a.nums ELSE null END) AS size8,
SUM(CASE WHEN KeyID = 9 THEN a.nums ELSE null END) AS size9,
SUM(A.nums)
-SUM(CASE WHEN KeyID = 1 THEN a.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 2 THEN a.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 3 THEN a.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 4 THEN a.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 5 THEN a.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 6 THEN a.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 7 THEN a.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 8 THEN a.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 9 THEN a.nums ELSE 0 END) AS size10,
SUM(A.nums) AS 小计,MAX(a.j_price) AS j_price,MAX(a.x_price) AS 现价,SUM(a.xpsums) AS 现价金额,
MAX(a.s_price) AS 结算价,SUM(a.spsums) AS 结算价金额
INTO {0}
FROM #Temp1 AS a
GROUP BY a.supplierid,a.styleid,a.colorid
order by a.styleid,a.colorid

create clustered index idx_xuhao on {0}(system_xuhao)";
            // The size name and size id columns come from scalar subqueries, so they are identical
            // on every row and null past the box's size count. size1 to size9 use ELSE null so
            // that an empty size prints blank. size10 is the total minus sizes 1–9, so it collects
            // KeyID 10, the KeyID 11 fallback and anything higher: twelve sizes put the 10th, 11th
            // and 12th into size10. A group with nothing there gets 0 in size10 rather than null.
            // system_xuhao numbers rows by style and then colour, and carries the clustered index.
            db.Execute(string.Format(sql, sub_table), new { id });

            // When byviewpirce is false, the filled table is passed to db.Update with j_price, 现价
            // and 现价金额 set to 0. 结算价 and 结算价金额 are not in that update, so they keep their computed
            // values.
            if (!byviewpirce)
            {
                db.Update(sub_table, new { j_price = 0, 现价 = 0, 现价金额 = 0 });
            }
        }

        /// <summary>
        /// 打印装箱单用的临时表（15个尺码）
        /// </summary>
        public void GetPrintTmBoxTenFiveSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // Same header start and logistics test as the ten-size method, so a header column
            // change needs making in both methods to keep the two layouts alike.
            string sql = "SELECT  @company AS company,a.[id] ,a.[states] ,a.[code] as tm_code,b.code as pf_code,a.[bill] ,sellbox,a.[cz_id] ,a.[znums] ,b.xpsums ,a.[comment] ,a.[chk_sure] ,a.[chk_date] ,a.[chk_user] ,a.[chk_name] ,a.[sure] ,a.[sure_date] ,a.[sure_user] ,a.[sure_name] ,a.[cr_date] ,a.[cr_name] ,a.[update_name] ,a.[update_date] ,c.depotid AS depotid ,c.s_name AS depot_name,c.st_container_type,d.depotid AS setdepotid ,d.s_name AS setdepot_name,\r\n\te.prn_name,e.prn_date,e.prn_count,b.comment as sell_comment,(SELECT SUM(t1.nums) FROM u_tmboxsub t1 WHERE t1.code=a.id) AS sub_znums,";

            // True only when the sell bill behind cz_id has a u_logistics row, which selects the
            // logistics or the depot source for the shipping columns.
            if (db.ExistsSql(@"SELECT TOP 1 1 
FROM dbo.u_tmbox a
INNER JOIN dbo.u_sell b ON a.cz_id=b.id 
INNER JOIN dbo.u_logistics c ON b.id=c.code 
WHERE a.id=@id", new { id = id }))//快递
            {
                // Logistics branch: shipping, sender and receiver columns are all read from
                // u_logistics f.
                sql += @"f.set_date AS 寄件日期,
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
INNER JOIN dbo.u_sell b ON a.cz_id=b.id
INNER JOIN dbo.b_depot c ON b.depot_id = c.id
INNER JOIN dbo.b_depot d ON b.setdepot_id = d.id
LEFT JOIN dbo.s_print_info e ON a.id = e.code
LEFT JOIN dbo.u_logistics f ON b.id=f.code
WHERE a.id=@id";
            }
            else
            {
                // Depot branch: express-only fields are empty strings, the sender is setdepot d
                // and the receiver is depot c, each named by f_name when it is non-empty and by
                // s_name otherwise.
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
INNER JOIN dbo.u_sell b ON a.cz_id=b.id
INNER JOIN dbo.b_depot c ON b.depot_id = c.id
INNER JOIN dbo.b_depot d ON b.setdepot_id = d.id
LEFT JOIN dbo.s_print_info e ON a.id = e.code
WHERE a.id=@id";
            }
            // Creates main_table by SELECT INTO. A null company is sent as an empty string, and a
            // box whose sell bill or depots are missing leaves the table empty.
            db.Execute(string.Format(sql, main_table), new { id, company = company ?? "" });

            // Same three-step pivot as the ten-size version, with fifteen size columns. size1 to
            // size14 are direct per-KeyID sums. size15 is the total minus those fourteen, so it
            // collects KeyID 15 and any higher value: sixteen sizes put the 15th and 16th into
            // size15.
            sql = @"
IF OBJECT_ID('tempdb..#TempSize')<>0 DROP TABLE #TempSize;	   
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;	
IF OBJECT_ID('tempdb..#Temp2')<>0 DROP TABLE #Temp2;	    
DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id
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

SELECT  i.supplierid,
		i.s_name AS supplier_name,
		e.styleid,
        e.s_name AS style_name,
        e.helpid,
        e.st_weight,
        f.colorid,
        f.colorname AS color_name,
        '[' + f.colorid + '] '+f.colorname AS color,
        g.sizeid,
        b.nums,
        a.comment,e.j_price,e.x_price,b.nums*e.x_price AS xpsums,c.s_price,b.nums*c.s_price AS spsums,
        CASE WHEN h.KeyID IS NOT NULL THEN h.KeyID ELSE 11 END AS KeyID
        INTO #Temp1
FROM dbo.u_tmbox a
	 INNER JOIN u_tmboxsub b ON a.id=b.code
	 LEFT JOIN dbo.u_sellsub c ON c.code=a.cz_id AND b.clothing_id=c.clothing_id 
	 LEFT JOIN dbo.b_clothing d ON d.id=b.clothing_id
	 LEFT JOIN dbo.b_style e ON e.id=d.style_id	 
	 LEFT JOIN dbo.b_color f ON f.id=d.color_id
	 LEFT JOIN dbo.b_size g ON g.id=d.size_id
	 LEFT JOIN dbo.#TempSize AS h ON h.sizeid = g.sizeid
	 LEFT JOIN dbo.b_supplier i ON i.id=e.supplier_id
WHERE a.id=@BillID AND b.nums!=0

SELECT row_number() over(order by a.styleid,a.colorid) as system_xuhao,a.supplierid AS 款式供应商编号,MAX(a.supplier_name) AS 款式供应商名称,
a.styleid AS 款式编号,MAX(a.style_name) AS 款式名称,MAX(a.helpid) AS 助记码,MAX(a.st_weight) AS 克重,
a.colorid AS 颜色编号,MAX(a.color_name) AS 颜色名称,MAX(a.color) AS 颜色,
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
SUM(CASE WHEN KeyID = 1 THEN a.nums ELSE null END) AS size1,
SUM(CASE WHEN KeyID = 2 THEN a.nums ELSE null END) AS size2,
SUM(CASE WHEN KeyID = 3 THEN a.nums ELSE null END) AS size3,
SUM(CASE WHEN KeyID = 4 THEN a.nums ELSE null END) AS size4,
SUM(CASE WHEN KeyID = 5 THEN a.nums ELSE null END) AS size5,
SUM(CASE WHEN KeyID = 6 THEN a.nums ELSE null END) AS size6,
SUM(CASE WHEN KeyID = 7 THEN a.nums ELSE null END) AS size7,
SUM(CASE WHEN KeyID = 8 THEN a.nums ELSE null END) AS size8,
SUM(CASE WHEN KeyID = 9 THEN a.nums ELSE null END) AS size9,
SUM(CASE WHEN KeyID = 10 THEN a.nums ELSE null END) AS size10,
SUM(CASE WHEN KeyID = 11 THEN a.nums ELSE null END) AS size11,
SUM(CASE WHEN KeyID = 12 THEN a.nums ELSE null END) AS size12,
SUM(CASE WHEN KeyID = 13 THEN a.nums ELSE null END) AS size13,
SUM(CASE WHEN KeyID = 14 THEN a.nums ELSE null END) AS size14,
SUM(A.nums)
-SUM(CASE WHEN KeyID = 1 THEN a.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 2 THEN a.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 3 THEN a.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 4 THEN a.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 5 THEN a.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 6 THEN a.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 7 THEN a.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 8 THEN a.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 9 THEN a.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 10 THEN a.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 11 THEN a.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 12 THEN a.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 13 THEN a.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 14 THEN a.nums ELSE 0 END) AS size15,
SUM(A.nums) AS 小计,MAX(a.j_price) AS j_price,MAX(a.x_price) AS 现价,SUM(a.xpsums) AS 现价金额,
MAX(a.s_price) AS 结算价,SUM(a.spsums) AS 结算价金额
INTO {0}
FROM #Temp1 AS a
GROUP BY a.supplierid,a.styleid,a.colorid
order by a.styleid,a.colorid

create clustered index idx_xuhao on {0}(system_xuhao)";
            // As in the ten-size table, the size name and size id columns are null beyond the
            // box's size count: with eight sizes, 尺码9 to 尺码15 are null on every row.
            db.Execute(string.Format(sql, sub_table), new { id });

            // With byviewpirce false, only j_price, 现价 and 现价金额 are passed to db.Update as 0. The
            // settlement price columns stay as computed.
            if (!byviewpirce)
            {
                db.Update(sub_table, new { j_price = 0, 现价 = 0, 现价金额 = 0 });
            }
        }
    }
}
