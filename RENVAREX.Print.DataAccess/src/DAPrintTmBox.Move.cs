/*
 * Builds two print tables for one u_tmbox record tied to a move bill: a header table with box,
 * move, depot and shipping details, and a detail table whose sizes are pivoted into a fixed number
 * of columns. Both public methods follow the same order. They create the header table, then run
 * one batch that ranks the box's sizes, pivots quantities by supplier, style and colour, and
 * indexes the result, then zero price columns as the flags ask. They differ only in the number of
 * size columns (seven or ten) and in how detail rows are numbered. Table names come from the
 * caller and are spliced in with String.Format, while id and company are passed as parameters.
 */
using Cloud.Public;
using System;

namespace RENVAREX.Print.DataAccess
{
    public partial class DAPrintTmBox
    {
        /// <summary>
        /// Writes the header for u_tmbox row id into main_table and a seven-size detail pivot into
        /// sub_table. Both tables are created by SELECT INTO, so neither name may exist yet.
        /// byviewpirce false zeroes the list and current prices, and byviewcost false zeroes the
        /// settlement prices.
        /// </summary>
        public void GetPrintMoveSevenSizeTable(DbBase db, String main_table, String sub_table, String id, String company, Boolean byviewcost, Boolean byviewpirce)
        {
            // Shared column list, ending in a comma. One of the two tails below completes it with
            // the shipping columns and the FROM clause. sub_znums sums every u_tmboxsub line of
            // the box, including zero-quantity lines that the detail table drops.
            String strSqlMain =
@"SELECT  @company AS company,a.[id] ,a.[states] ,a.[code] as tm_code,b.code as pf_code,a.[bill] ,sellbox,a.[cz_id] ,a.[znums] ,a.[comment] ,a.[chk_sure] ,a.[chk_date] ,a.[chk_user] ,a.[chk_name] ,a.[sure] ,a.[sure_date] ,a.[sure_user] ,a.[sure_name] ,a.[cr_date] ,a.[cr_name] ,a.[update_name] ,a.[update_date] ,c.depotid AS depotid ,c.s_name AS depot_name,c.st_container_type,d.depotid AS setdepotid ,d.s_name AS setdepot_name,
	e.prn_name,e.prn_date,e.prn_count,b.comment as sell_comment,(SELECT SUM(t1.nums) FROM u_tmboxsub t1 WHERE t1.code=a.id) AS sub_znums,";
            // Picks the shipping source. If the box's move bill has at least one u_logistics row,
            // the shipping columns come from that row; otherwise they are taken from the two
            // depots. The check uses inner joins, so a box without a move bill also takes the
            // depot branch, and its header table then gets no rows because that query inner-joins
            // u_move too.
            if (db.ExistsSql(
@"SELECT TOP 1 1 
FROM dbo.u_tmbox a
INNER JOIN dbo.u_move b ON a.cz_id=b.id 
INNER JOIN dbo.u_logistics c ON b.id=c.code 
WHERE a.id=@id",
new
{
    id = id
}
))
            {
                // Logistics branch: every shipping column is read from u_logistics through a LEFT
                // JOIN on the move id. If the move has more than one logistics row, the header
                // table gets one row per logistics row.
                strSqlMain += @"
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
INNER JOIN dbo.u_move b ON a.cz_id=b.id
INNER JOIN dbo.b_depot c ON b.depot_id = c.id
INNER JOIN dbo.b_depot d ON b.setdepot_id = d.id
LEFT JOIN dbo.s_print_info e ON a.id = e.code
LEFT JOIN dbo.u_logistics f ON b.id=f.code
WHERE a.id=@id";
            }
            else
            {
                // Depot branch: the sender is the set depot d and the receiver is depot c. Each
                // company name falls back from f_name to s_name when f_name is NULL or empty.
                // Tracking and weight columns are empty strings, so both branches give the same
                // column names.
                strSqlMain += @"
'' AS 寄件日期,
'' AS 快递公司,
'' AS 快递单号,
'' AS 快递备注,
CASE WHEN ISNULL(d.f_name,'')='' THEN d.s_name ELSE d.f_name END AS 寄件公司,
d.st_lx_name AS 寄件人,
d.st_province AS 寄件省份,
d.st_phone AS 寄件电话,
d.st_add AS 寄件地址,
CASE WHEN ISNULL(c.f_name,'')='' THEN c.s_name ELSE c.f_name END AS 收件公司,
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
INNER JOIN dbo.u_move b ON a.cz_id=b.id
INNER JOIN dbo.b_depot c ON b.depot_id = c.id
INNER JOIN dbo.b_depot d ON b.setdepot_id = d.id
LEFT JOIN dbo.s_print_info e ON a.id = e.code
WHERE a.id=@id";

            }
            // {0} is replaced by main_table, so any literal brace added to this SQL must be
            // doubled or String.Format throws. A null company is sent as an empty string.
            db.Execute(String.Format(strSqlMain, main_table),
                new
                {
                    id = id,
                    company = company ?? ""
                });

            // Runs as one command. #TempSize numbers the distinct sizes on the box's lines from 1,
            // in b_size.showorder order. #Temp1 holds one row per line with nonzero quantity, with
            // that number as KeyID, or 11 when the size has no match in #TempSize. The final
            // SELECT INTO groups by supplier, style and colour and spreads quantities over the
            // size columns. The temp tables are dropped first, so a repeat call in the same
            // session does not fail on an existing name.
            String sqlcmd =
@"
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

SELECT  i.supplierid AS 款式供应商编号,
		i.s_name AS 款式供应商名称,
        e.styleid AS 款式编号,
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
	 LEFT JOIN dbo.u_movesub c ON c.code=a.cz_id and c.clothing_id=b.clothing_id
     LEFT JOIN dbo.b_clothing d on b.clothing_id=d.id
     LEFT JOIN dbo.b_style e ON d.style_id = e.id
     LEFT JOIN dbo.b_color f ON d.color_id = f.id
     LEFT JOIN dbo.b_size g ON d.size_id = g.id
     LEFT JOIN dbo.#TempSize AS h ON h.sizeid = g.sizeid
	 LEFT JOIN dbo.b_supplier i ON i.id=e.supplier_id
WHERE ISNULL(b.nums,0)!=0 AND a.id=@BillID

SELECT row_number() over(ORDER BY a.款式供应商编号,a.款式编号,a.颜色编号) as system_xuhao
,a.款式供应商编号 AS 款式供应商编号,MAX(a.款式供应商名称) AS 款式供应商名称,
a.款式编号 AS 款式编号,MAX(a.款式名称) AS 款式名称,MAX(a.助记码) AS 助记码,MAX(克重) AS 克重,
a.颜色编号 AS 颜色编号,MAX(a.颜色名称) AS 颜色名称,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=1) AS 尺码1,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=2) AS 尺码2,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=3) AS 尺码3,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=4) AS 尺码4,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=5) AS 尺码5,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=6) AS 尺码6,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=7) AS 尺码7,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=1) AS 尺码编号1,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=2) AS 尺码编号2,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=3) AS 尺码编号3,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=4) AS 尺码编号4,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=5) AS 尺码编号5,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=6) AS 尺码编号6,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=7) AS 尺码编号7,
SUM(CASE WHEN KeyID = 1 THEN a.数量 ELSE null END) AS size1,
SUM(CASE WHEN KeyID = 2 THEN a.数量 ELSE null END) AS size2,
SUM(CASE WHEN KeyID = 3 THEN a.数量 ELSE null END) AS size3,
SUM(CASE WHEN KeyID = 4 THEN a.数量 ELSE null END) AS size4,
SUM(CASE WHEN KeyID = 5 THEN a.数量 ELSE null END) AS size5,
SUM(CASE WHEN KeyID = 6 THEN a.数量 ELSE null END) AS size6,
SUM(A.数量)
-SUM(CASE WHEN KeyID = 1 THEN a.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 2 THEN a.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 3 THEN a.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 4 THEN a.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 5 THEN a.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 6 THEN a.数量 ELSE 0 END) AS size7,SUM(A.数量) AS 小计,MAX(A.原价) AS 原价,MAX(A.现价) AS 现价,MAX(A.结算价) AS 结算价,SUM(A.数量*A.原价) AS 原价金额,SUM(A.数量*A.现价) AS 现价金额,SUM(A.数量*A.结算价) AS 结算金额
INTO {0}
FROM #Temp1 AS a
GROUP BY a.款式供应商编号,a.款式编号,a.颜色编号
ORDER BY a.款式供应商编号,a.款式编号,a.颜色编号

create clustered index idx_xuhao on {0}(system_xuhao)";

            // Sizes with KeyID 1 to 6 each get their own column, and size7 is the total minus
            // those six, so it collects every further size. Example: a group with sizes ranked 1
            // to 9 holding 2 of each gives size1 to size6 = 2, size7 = 18 - 12 = 6 and 小计 = 18,
            // while the header 尺码7 names only the seventh size. Amounts are sums of quantity times
            // price, so a line with a NULL price adds nothing.
            db.Execute(string.Format(sqlcmd, sub_table),
                new
                {
                    id = id
                });
            if (!byviewpirce)
            {
                // The two unit price columns and their amounts are set to 0 on every row. The
                // settlement price and its amount are left to byviewcost.
                db.Update(sub_table,
                    new
                    {
                        原价 = 0,
                        现价 = 0,
                        原价金额 = 0,
                        现价金额 = 0
                    });
            }
            // Independent of the flag above: with both flags false, all six price and amount
            // columns end at 0.
            if (!byviewcost)
            {
                db.Update(sub_table,
                    new
                    {
                        结算价 = 0,
                        结算金额 = 0
                    });
            }

        }

        /// <summary>
        /// Works the same way as GetPrintMoveSevenSizeTable, but with ten size columns. Detail rows
        /// are numbered by style and colour only, not by supplier first.
        /// </summary>
        public void GetPrintMoveTenSizeTable(DbBase db, String main_table, String sub_table, String id, String company, Boolean byviewcost, Boolean byviewpirce)
        {
            // Same header column list and shipping branches as the seven-size method, so keeping
            // the two printed headers identical needs edits in both places.
            String strSqlMain =
@"SELECT  @company AS company,a.[id] ,a.[states] ,a.[code] as tm_code,b.code as pf_code,a.[bill] ,sellbox,a.[cz_id] ,a.[znums] ,a.[comment] ,a.[chk_sure] ,a.[chk_date] ,a.[chk_user] ,a.[chk_name] ,a.[sure] ,a.[sure_date] ,a.[sure_user] ,a.[sure_name] ,a.[cr_date] ,a.[cr_name] ,a.[update_name] ,a.[update_date] ,c.depotid AS depotid ,c.s_name AS depot_name,c.st_container_type,d.depotid AS setdepotid ,d.s_name AS setdepot_name,
	e.prn_name,e.prn_date,e.prn_count,b.comment as sell_comment,(SELECT SUM(t1.nums) FROM u_tmboxsub t1 WHERE t1.code=a.id) AS sub_znums,";
            // The same u_logistics existence check chooses between the two tails below.
            if (db.ExistsSql(
@"SELECT TOP 1 1 
FROM dbo.u_tmbox a
INNER JOIN dbo.u_move b ON a.cz_id=b.id 
INNER JOIN dbo.u_logistics c ON b.id=c.code 
WHERE a.id=@id",
new
{
    id = id
}
))
            {
                strSqlMain += @"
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
INNER JOIN dbo.u_move b ON a.cz_id=b.id
INNER JOIN dbo.b_depot c ON b.depot_id = c.id
INNER JOIN dbo.b_depot d ON b.setdepot_id = d.id
LEFT JOIN dbo.s_print_info e ON a.id = e.code
LEFT JOIN dbo.u_logistics f ON b.id=f.code
WHERE a.id=@id";
            }
            else
            {
                strSqlMain += @"
'' AS 寄件日期,
'' AS 快递公司,
'' AS 快递单号,
'' AS 快递备注,
CASE WHEN ISNULL(d.f_name,'')='' THEN d.s_name ELSE d.f_name END AS 寄件公司,
d.st_lx_name AS 寄件人,
d.st_province AS 寄件省份,
d.st_phone AS 寄件电话,
d.st_add AS 寄件地址,
CASE WHEN ISNULL(c.f_name,'')='' THEN c.s_name ELSE c.f_name END AS 收件公司,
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
INNER JOIN dbo.u_move b ON a.cz_id=b.id
INNER JOIN dbo.b_depot c ON b.depot_id = c.id
INNER JOIN dbo.b_depot d ON b.setdepot_id = d.id
LEFT JOIN dbo.s_print_info e ON a.id = e.code
WHERE a.id=@id";
            }

            // main_table is spliced in by String.Format, while id and company go as parameters, as
            // in the seven-size method.
            db.Execute(String.Format(strSqlMain, main_table),
                new
                {
                    id = id,
                    company = company ?? ""
                });

            // Size ranking and #Temp1 are built as in the seven-size batch; only the final pivot
            // differs. system_xuhao is ordered by style and colour while grouping still includes
            // supplier, so two suppliers with the same style and colour get consecutive numbers in
            // either order.
            String sqlcmd =
@"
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

SELECT  i.supplierid AS 款式供应商编号,
		i.s_name AS 款式供应商名称,
        e.styleid AS 款式编号,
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
	 LEFT JOIN dbo.u_movesub c ON c.code=a.cz_id and c.clothing_id=b.clothing_id
     LEFT JOIN dbo.b_clothing d on b.clothing_id=d.id
     LEFT JOIN dbo.b_style e ON d.style_id = e.id
     LEFT JOIN dbo.b_color f ON d.color_id = f.id
     LEFT JOIN dbo.b_size g ON d.size_id = g.id
     LEFT JOIN dbo.#TempSize AS h ON h.sizeid = g.sizeid
	 LEFT JOIN dbo.b_supplier i ON i.id=e.supplier_id
WHERE ISNULL(b.nums,0)!=0 AND a.id=@BillID

SELECT row_number() over(ORDER BY a.款式编号,a.颜色编号) as system_xuhao
,a.款式供应商编号 AS 款式供应商编号,MAX(a.款式供应商名称) AS 款式供应商名称,
a.款式编号 AS 款式编号,MAX(a.款式名称) AS 款式名称,MAX(a.助记码) AS 助记码,MAX(克重) AS 克重,
a.颜色编号 AS 颜色编号,MAX(a.颜色名称) AS 颜色名称,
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
SUM(CASE WHEN KeyID = 1 THEN a.数量 ELSE null END) AS size1,
SUM(CASE WHEN KeyID = 2 THEN a.数量 ELSE null END) AS size2,
SUM(CASE WHEN KeyID = 3 THEN a.数量 ELSE null END) AS size3,
SUM(CASE WHEN KeyID = 4 THEN a.数量 ELSE null END) AS size4,
SUM(CASE WHEN KeyID = 5 THEN a.数量 ELSE null END) AS size5,
SUM(CASE WHEN KeyID = 6 THEN a.数量 ELSE null END) AS size6,
SUM(CASE WHEN KeyID = 7 THEN a.数量 ELSE null END) AS size7,
SUM(CASE WHEN KeyID = 8 THEN a.数量 ELSE null END) AS size8,
SUM(CASE WHEN KeyID = 9 THEN a.数量 ELSE null END) AS size9,
SUM(A.数量)
-SUM(CASE WHEN KeyID = 1 THEN a.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 2 THEN a.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 3 THEN a.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 4 THEN a.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 5 THEN a.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 6 THEN a.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 7 THEN a.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 8 THEN a.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 9 THEN a.数量 ELSE 0 END) AS size10,SUM(A.数量) AS 小计,MAX(A.原价) AS 原价,MAX(A.现价) AS 现价,MAX(A.结算价) AS 结算价,SUM(A.数量*A.原价) AS 原价金额,SUM(A.数量*A.现价) AS 现价金额,SUM(A.数量*A.结算价) AS 结算金额
INTO {0}
FROM #Temp1 AS a
GROUP BY a.款式供应商编号,a.款式编号,a.颜色编号
ORDER BY a.款式编号,a.颜色编号

create clustered index idx_xuhao on {0}(system_xuhao)";

            // Columns size1 to size9 take KeyID 1 to 9, and size10 is the total minus those nine.
            // A size ranked 10 or beyond, and any line whose size got KeyID 11, therefore lands in
            // size10. Example: 12 ranked sizes with 1 each give size1 to size9 = 1 and size10 = 3.
            db.Execute(string.Format(sqlcmd, sub_table),
                new
                {
                    id = id
                });
            if (!byviewpirce)
            {
                // This sets 原价, 现价, 原价金额 and 现价金额 to 0 on every row. The settlement
                // columns are left to byviewcost.
                db.Update(sub_table,
                    new
                    {
                        原价 = 0,
                        现价 = 0,
                        原价金额 = 0,
                        现价金额 = 0
                    });
            }
            // Zeroes 结算价 and 结算金额 when byviewcost is false, independently of byviewpirce.
            if (!byviewcost)
            {
                db.Update(sub_table,
                    new
                    {
                        结算价 = 0,
                        结算金额 = 0
                    });
            }
        }

    }
}
