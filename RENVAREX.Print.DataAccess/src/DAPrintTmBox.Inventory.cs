/*
 * Builds the two print tables for one packing box: a header table and a detail table whose
 * quantities are spread across seven or ten size columns. Each method runs two SELECT ... INTO
 * batches, with the caller's table names put into the {0} placeholders by string.Format. The
 * header columns come from the logistics record when the box's inventory bill has one, and
 * otherwise from the depot. The detail batch numbers the box's sizes, tags each detail line with
 * its size slot, and then groups the lines by style and colour. When prices are hidden, the two
 * price columns and their amounts are zeroed last.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Print.DataAccess
{
    public partial class DAPrintTmBox
    {
        /// <summary>
        /// 取得装箱七个码表的数据
        /// </summary>
        /// <param name="db">数据库对象</param>
        /// <param name="main_table">主表名称</param>
        /// <param name="sub_table">子表名称</param>
        /// <param name="id">ID</param>
        public void GetPrintInventorySevenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            //取得装箱单主表数据
            string sql_main = "SELECT  "
                            + "@company AS company,"
                            + "a.[id] ,"
                            + "a.[states] ,"
                            + "a.[code] as tm_code,"
                            + "b.code as pf_code,"
                            + "a.[bill] ,"
                            + "sellbox,"//作废的装箱单号
                            + "a.[cz_id] ,"//批发单id
                            + "a.[znums] ,"
                            + "a.[comment] ,"
                            + "a.[chk_sure] ,"
                            + "a.[chk_date] ,"
                            + "a.[chk_user] ,"
                            + "a.[chk_name] ,"
                            + "a.[sure] ,"
                            + "a.[sure_date] ,"
                            + "a.[sure_user] ,"
                            + "a.[sure_name] ,"
                            + "a.[cr_date] ,"
                            + "a.[cr_name] ,"
                            + "a.[update_name] ,"
                            + "a.[update_date] ,"
                            + "c.depotid AS depotid ,"
                            + "c.s_name AS depot_name,"
                            + "c.st_container_type,"
                            + "e.prn_name,"
                            + "e.prn_date,"
                            + "e.prn_count,"
                            + "b.comment as sell_comment,"
                            + "(SELECT SUM(t1.nums) FROM u_tmboxsub t1 WHERE t1.code=a.id) AS sub_znums,";
            // Checks whether the inventory bill behind this box has at least one u_logistics row,
            // which picks the header column source. The header query itself inner-joins b_depot,
            // which this check does not, so a bill without a matching depot still gives an empty
            // header table in either branch.
            if (db.ExistsSql("SELECT TOP 1 1 \r\nFROM dbo.u_tmbox a\r\nINNER JOIN dbo.u_inventory b ON a.cz_id=b.id \r\nINNER JOIN dbo.u_logistics c ON b.id=c.code \r\nWHERE a.id=@id", new object[] { new { id } }))
            {
                // sql_main ends with a comma after sub_znums, so this fragment continues the same
                // select list. Because u_logistics is LEFT JOINed on the bill id, a bill with two
                // logistics rows writes two header rows into the table.
                sql_main = sql_main + "\r\nf.set_date AS 寄件日期,\r\nf.exp_name AS 快递公司,\r\nf.exp_number AS 快递单号,\r\nf.comment AS 快递备注,\r\nf.set_company AS 寄件公司,\r\nf.set_name AS 寄件人,\r\nf.set_province AS 寄件省份,\r\nf.set_phone AS 寄件电话,\r\nf.set_address AS 寄件地址,\r\nf.get_company AS 收件公司,\r\nf.get_name AS 收件人,\r\nf.get_province AS 收件省份,\r\nf.get_phone AS 收件电话,\r\nf.get_address AS 收件地址,\r\nf.exp_nums AS 件数,\r\nf.exp_weight AS 计费重量,\r\nf.exp_cartons AS 箱数,\r\nf.exp_weight_sure AS 实际重量,\r\nf.exp_fkfs AS 收款方式,\r\nf.exp_capacity AS 体积,\r\nf.exp_extra AS 运费\r\nINTO {0}\r\nFROM dbo.u_tmbox a\r\nINNER JOIN dbo.u_inventory b ON a.cz_id=b.id\r\nINNER JOIN dbo.b_depot c ON b.depot_id = c.id\r\nLEFT JOIN dbo.s_print_info e ON a.id = e.code\r\nLEFT JOIN dbo.u_logistics f ON b.id=f.code\r\nWHERE a.id=@id";
            }
            else
            {
                // Fills the same column aliases as the logistics branch, so the header table has
                // the same column names either way. Sender and freight columns are empty strings,
                // and the recipient comes from the depot. 收件公司 uses f_name unless it is NULL or
                // '', so f_name NULL with s_name 'A' gives 'A'.
                sql_main = sql_main + "\r\n'' AS 寄件日期,\r\n'' AS 快递公司,\r\n'' AS 快递单号,\r\n'' AS 快递备注,\r\n'' AS 寄件公司,\r\n'' AS 寄件人,\r\n'' AS 寄件省份,\r\n'' AS 寄件电话,\r\n'' AS 寄件地址,\r\nCASE WHEN ISNULL(c.f_name,'')!='' THEN c.f_name ELSE c.s_name END AS 收件公司,\r\nc.st_lx_name AS 收件人,\r\nc.st_province AS 收件省份,\r\nc.st_phone AS 收件电话,\r\nc.st_add AS 收件地址,\r\n'' AS 件数,\r\n'' AS 计费重量,\r\n'' AS 箱数,\r\n'' AS 实际重量,\r\n'' AS 收款方式,\r\n'' AS 体积,\r\n'' AS 运费\r\nINTO {0}\r\nFROM dbo.u_tmbox a\r\nINNER JOIN dbo.u_inventory b ON a.cz_id=b.id\r\nINNER JOIN dbo.b_depot c ON b.depot_id = c.id\r\nLEFT JOIN dbo.s_print_info e ON a.id = e.code\r\nWHERE a.id=@id";
            }
            // main_table is spliced in as text because a table name cannot be a parameter. A null
            // company is sent as an empty string, so @company always has a value.
            db.Execute(string.Format(sql_main, main_table), new object[] { new { id, company = company ?? string.Empty } });

            //取得装箱单子表数据，并与尺码表关联
            string sql_sub = @"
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
	 LEFT JOIN dbo.u_inventorysub c ON c.code=a.cz_id and c.clothing_id=b.clothing_id
     LEFT JOIN dbo.b_clothing d on b.clothing_id=d.id
     LEFT JOIN dbo.b_style e ON d.style_id = e.id
     LEFT JOIN dbo.b_color f ON d.color_id = f.id
     LEFT JOIN dbo.b_size g ON d.size_id = g.id
     LEFT JOIN dbo.#TempSize AS h ON h.sizeid = g.sizeid
WHERE ISNULL(b.nums,0)!=0 AND a.id=@BillID

SELECT row_number() over(order BY A.款式编号,A.款式名称,A.颜色) as system_xuhao
,A.款式编号,A.款式名称,MAX(A.助记码) AS 助记码,MAX(A.克重) AS 克重,A.颜色,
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
SUM(CASE WHEN KeyID = 1 THEN A.数量 ELSE null END) AS size1,
SUM(CASE WHEN KeyID = 2 THEN A.数量 ELSE null END) AS size2,
SUM(CASE WHEN KeyID = 3 THEN A.数量 ELSE null END) AS size3,
SUM(CASE WHEN KeyID = 4 THEN A.数量 ELSE null END) AS size4,
SUM(CASE WHEN KeyID = 5 THEN A.数量 ELSE null END) AS size5,
SUM(CASE WHEN KeyID = 6 THEN A.数量 ELSE null END) AS size6,
SUM(A.数量)
-SUM(CASE WHEN KeyID = 1 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 2 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 3 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 4 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 5 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 6 THEN A.数量 ELSE 0 END) AS size7,SUM(A.数量) AS 小计,MAX(A.原价) AS 原价,MAX(A.现价) AS 现价,MAX(A.结算价) AS 结算价,SUM(A.数量*A.原价) AS 原价金额,SUM(A.数量*A.现价) AS 现价金额,SUM(A.数量*A.结算价) AS 结算金额
INTO {0}
FROM #Temp1 AS A
GROUP BY A.款式编号,A.款式名称,A.颜色
order BY A.款式编号,A.款式名称,A.颜色

create clustered index idx_xuhao on {0}(system_xuhao)";
            // The batch first drops any leftover temp tables, so running it again on the same
            // connection does not fail on SELECT INTO. #TempSize gets one row for each distinct
            // size used by the box's lines, ordered by showorder, with an IDENTITY KeyID. #Temp1
            // keeps only lines whose nums is neither NULL nor 0, and gives any line whose size
            // found no #TempSize row a KeyID of 11. The final SELECT groups by style id, style
            // name and colour. size1 to size6 use ELSE null, so an unused slot stays NULL. size7
            // is the total minus slots 1 to 6, so it also absorbs every size beyond the seventh.
            // With eight sizes, for example, 3 of the seventh and 2 of the eighth give size7 = 5,
            // while 尺码7 names only the seventh size. system_xuhao numbers the rows in the same
            // order as the grouping, and the clustered index is built on it.
            db.Execute(string.Format(sql_sub, sub_table), new object[] { new { id } });

            // When prices are hidden, the unit price columns 原价 and 现价 and the amount columns
            // 原价金额 and 现价金额 are set to 0, in every row, because the filter is null. This runs
            // after the table is filled, so it must stay after the Execute.
            if (!byviewpirce)
            {
                // 结算价 and 结算金额 are left untouched here, so the settlement price still prints when
                // byviewpirce is false.
                db.Update(sub_table, new { 原价 = 0, 现价 = 0, 原价金额 = 0, 现价金额 = 0 }, null);
            }
        }

        /// <summary>
        /// 取得装箱十个码表的数据
        /// </summary>
        /// <param name="db">数据库对象</param>
        /// <param name="main_table">主表名称</param>
        /// <param name="sub_table">子表名称</param>
        /// <param name="id">ID</param>
        public void GetPrintInventoryTenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            //取得装箱单主表数据
            string sql_main = "SELECT  "
                            + "@company AS company,"
                            + "a.[id] ,"
                            + "a.[states] ,"
                            + "a.[code] as tm_code,"
                            + "b.code as pf_code,"
                            + "a.[bill] ,"
                            + "sellbox,"//作废的装箱单号
                            + "a.[cz_id] ,"//批发单id
                            + "a.[znums] ,"
                            + "a.[comment] ,"
                            + "a.[chk_sure] ,"
                            + "a.[chk_date] ,"
                            + "a.[chk_user] ,"
                            + "a.[chk_name] ,"
                            + "a.[sure] ,"
                            + "a.[sure_date] ,"
                            + "a.[sure_user] ,"
                            + "a.[sure_name] ,"
                            + "a.[cr_date] ,"
                            + "a.[cr_name] ,"
                            + "a.[update_name] ,"
                            + "a.[update_date] ,"
                            + "c.depotid AS depotid ,"
                            + "c.s_name AS depot_name,"
                            + "c.st_container_type,"
                            + "e.prn_name,"
                            + "e.prn_date,"
                            + "e.prn_count,"
                            + "b.comment as sell_comment,"
                            + "(SELECT SUM(t1.nums) FROM u_tmboxsub t1 WHERE t1.code=a.id) AS sub_znums,";
            // Same logistics check as in the seven-size method. It picks which header fragment is
            // appended below.
            if (db.ExistsSql("SELECT TOP 1 1 \r\nFROM dbo.u_tmbox a\r\nINNER JOIN dbo.u_inventory b ON a.cz_id=b.id \r\nINNER JOIN dbo.u_logistics c ON b.id=c.code \r\nWHERE a.id=@id", new object[] { new { id } }))
            {
                // Logistics branch, identical to the seven-size method. Extra u_logistics rows for
                // the bill repeat the header row.
                sql_main = sql_main + "\r\nf.set_date AS 寄件日期,\r\nf.exp_name AS 快递公司,\r\nf.exp_number AS 快递单号,\r\nf.comment AS 快递备注,\r\nf.set_company AS 寄件公司,\r\nf.set_name AS 寄件人,\r\nf.set_province AS 寄件省份,\r\nf.set_phone AS 寄件电话,\r\nf.set_address AS 寄件地址,\r\nf.get_company AS 收件公司,\r\nf.get_name AS 收件人,\r\nf.get_province AS 收件省份,\r\nf.get_phone AS 收件电话,\r\nf.get_address AS 收件地址,\r\nf.exp_nums AS 件数,\r\nf.exp_weight AS 计费重量,\r\nf.exp_cartons AS 箱数,\r\nf.exp_weight_sure AS 实际重量,\r\nf.exp_fkfs AS 收款方式,\r\nf.exp_capacity AS 体积,\r\nf.exp_extra AS 运费\r\nINTO {0}\r\nFROM dbo.u_tmbox a\r\nINNER JOIN dbo.u_inventory b ON a.cz_id=b.id\r\nINNER JOIN dbo.b_depot c ON b.depot_id = c.id\r\nLEFT JOIN dbo.s_print_info e ON a.id = e.code\r\nLEFT JOIN dbo.u_logistics f ON b.id=f.code\r\nWHERE a.id=@id";
            }
            else
            {
                // Used when there is no logistics row. Sender, express and freight columns are
                // blank, and recipient columns come from the depot, with f_name preferred over
                // s_name when it is non-empty.
                sql_main = sql_main + "\r\n'' AS 寄件日期,\r\n'' AS 快递公司,\r\n'' AS 快递单号,\r\n'' AS 快递备注,\r\n'' AS 寄件公司,\r\n'' AS 寄件人,\r\n'' AS 寄件省份,\r\n'' AS 寄件电话,\r\n'' AS 寄件地址,\r\nCASE WHEN ISNULL(c.f_name,'')!='' THEN c.f_name ELSE c.s_name END AS 收件公司,\r\nc.st_lx_name AS 收件人,\r\nc.st_province AS 收件省份,\r\nc.st_phone AS 收件电话,\r\nc.st_add AS 收件地址,\r\n'' AS 件数,\r\n'' AS 计费重量,\r\n'' AS 箱数,\r\n'' AS 实际重量,\r\n'' AS 收款方式,\r\n'' AS 体积,\r\n'' AS 运费\r\nINTO {0}\r\nFROM dbo.u_tmbox a\r\nINNER JOIN dbo.u_inventory b ON a.cz_id=b.id\r\nINNER JOIN dbo.b_depot c ON b.depot_id = c.id\r\nLEFT JOIN dbo.s_print_info e ON a.id = e.code\r\nWHERE a.id=@id";
            }
            // Creates the header table under main_table. A null company becomes an empty string.
            db.Execute(string.Format(sql_main, main_table), new object[] { new { id, company = company ?? string.Empty } });

            //取得装箱单子表数据，并与尺码表关联
            string sql_sub = @"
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
	 LEFT JOIN dbo.u_inventorysub c ON c.code=a.cz_id and c.clothing_id=b.clothing_id
     LEFT JOIN dbo.b_clothing d on b.clothing_id=d.id
     LEFT JOIN dbo.b_style e ON d.style_id = e.id
     LEFT JOIN dbo.b_color f ON d.color_id = f.id
     LEFT JOIN dbo.b_size g ON d.size_id = g.id
     LEFT JOIN dbo.#TempSize AS h ON h.sizeid = g.sizeid
WHERE ISNULL(b.nums,0)!=0 AND a.id=@BillID

SELECT row_number() over(ORDER BY A.款式编号,A.款式名称,A.颜色) as system_xuhao
,A.款式编号,A.款式名称,MAX(A.助记码) AS 助记码,MAX(A.克重) AS 克重,A.颜色,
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
            // Builds the same #TempSize and #Temp1 as the seven-size method, but pivots into ten
            // slots. size1 to size9 sum the quantities of their own KeyID and stay NULL when a
            // style and colour has none. size10 is the total minus slots 1 to 9, so it holds the
            // tenth size plus every later size and any line that got KeyID 11. With twelve sizes,
            // for example, 4 of the tenth and 1 of the twelfth give size10 = 5. The amount columns
            // multiply each line's quantity by its price before summing. A line with no matching
            // u_inventorysub row has a NULL 结算价, so it adds nothing to 结算金额.
            db.Execute(string.Format(sql_sub, sub_table), new object[] { new { id } });

            // When prices are hidden, 原价, 现价, 原价金额 and 现价金额 are zeroed in every row after the table is filled.
            if (!byviewpirce)
            {
                // The filter is null, so every row of sub_table is updated. The settlement columns
                // are kept.
                db.Update(sub_table, new { 原价 = 0, 现价 = 0, 原价金额 = 0, 现价金额 = 0 }, null);
            }
        }
    }
}
