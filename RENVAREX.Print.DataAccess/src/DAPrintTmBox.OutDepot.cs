/*
 * Builds the print tables for a tag-box shipment. Each of the three public methods fills a header
 * table named by main_table and a detail table named by sub_table from the u_tmbox record whose id
 * is passed in. Both tables are created with SELECT ... INTO, with the caller's names put in place
 * of {0} by string.Format, so neither name may already exist as a table when the call runs. The
 * header query is the same in all three methods and takes its courier columns from either
 * u_logistics or the depot record. The methods differ only in the detail layout: ten size columns,
 * fifteen size columns, or one row per item. When byviewpirce is false, the current-price and
 * settlement amounts are zeroed after the detail table is built.
 */
using System;
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.Entity;

namespace RENVAREX.Print.DataAccess
{
    /// <summary>
    /// 针对吊牌出货的打印方案
    /// </summary>
    public partial class DAPrintTmBox
    {
        #region 打印用数据
        #region 表格显示(尺码十列)
        /// <summary>
        /// 表格显示(尺码十列)
        /// </summary>
        public void GetPrintOutDepotTenSizeTable(Cloud.Public.DbBase db,string main_table, string sub_table, string id,string company,bool byviewcost,bool byviewpirce)
        {
            #region 主表
            // The header SELECT is built in two pieces. This shared head lists the box, outbound,
            // depot, supplier and print-log columns and ends with a comma; one of the two branches
            // below appends the courier columns and the INTO/FROM/WHERE tail. company is embedded
            // as a literal with each single quote doubled, so A'B becomes 'A''B' inside the SQL.
            // sub_znums sums u_tmboxsub.nums for the box again rather than reading the stored
            // znums.
            string sql;
            //主表头
             sql = @"SELECT  '"+ (company ?? "").Replace("'", "''") + @"' AS company,a.[id]
      ,a.[states]
      ,a.[code] as tm_code
      ,b.code as pf_code
      ,a.[bill]
      ,sellbox,a.[cz_id]
      ,a.[znums]
      ,a.[comment]
      ,a.[chk_sure]
      ,a.[chk_date]
      ,a.[chk_user]
      ,a.[chk_name]
      ,a.[sure]
      ,a.[sure_date]
      ,a.[sure_user]
      ,a.[sure_name]
      ,a.[cr_date]
      ,a.[cr_name]
      ,a.[update_name]
      ,a.[update_date]
      ,c.depotid AS depotid
      ,c.s_name AS depot_name,c.st_container_type,d.supplierid
      ,d.s_name AS supplier_name,
	e.prn_name,e.prn_date,e.prn_count,b.comment as sell_comment,(SELECT SUM(t1.nums) FROM u_tmboxsub t1 WHERE t1.code=a.id) AS sub_znums,";
            //查询是否存在物流数据
            if (db.ExistsSql(@"SELECT TOP 1 1 
FROM dbo.u_tmbox a
INNER JOIN dbo.u_outdepot b ON a.cz_id=b.id 
INNER JOIN dbo.u_logistics c ON b.id=c.code 
WHERE a.id=@id", new object[] { new { id } }))
            {
                // Taken when at least one u_logistics row is tied to the box's outbound record
                // through cz_id. The courier, sender and receiver columns then come from
                // u_logistics through a LEFT JOIN. Their aliases match the else branch one for
                // one, so the header table has the same column names whichever branch runs.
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
INNER JOIN dbo.u_outdepot b ON a.cz_id=b.id
INNER JOIN dbo.b_depot c ON b.depot_id = c.id
INNER JOIN dbo.b_supplier d ON b.supplier_id = d.id
LEFT JOIN dbo.s_print_info e ON a.id = e.code
LEFT JOIN dbo.u_logistics f ON b.id=f.code
WHERE a.id=@id";
            }
            else
            {
                // With no logistics data, the courier and sender fields are empty strings, and the
                // receiver fields come from the warehouse record. Note that 收件公司 takes f_name when
                // it is non-empty and falls back to s_name otherwise.
                sql += @"
'' AS 寄件日期,
'' AS 快递公司,
'' AS 快递单号,
'' AS 快递备注,
'' AS 寄件公司,
'' AS 寄件人,
'' AS 寄件省份,
'' AS 寄件电话,
'' AS 寄件地址,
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
INNER JOIN dbo.u_outdepot b ON a.cz_id=b.id
INNER JOIN dbo.b_depot c ON b.depot_id = c.id
INNER JOIN dbo.b_supplier d ON b.supplier_id = d.id
LEFT JOIN dbo.s_print_info e ON a.id = e.code
WHERE a.id=@id";
            }

            // Replaces {0} with main_table and binds @id from the anonymous object. Because
            // u_outdepot, b_depot and b_supplier are INNER JOINed, a box whose outbound, depot or
            // supplier row is absent still gets a header table, but with no rows. s_print_info is
            // only LEFT JOINed, so a box that was never printed still gets a row, with null
            // prn_name, prn_date and prn_count.
            db.Execute(string.Format(sql, main_table), new object[] { new { id } });
            #endregion

            #region 子表
            //子表查询尺码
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
	 LEFT JOIN dbo.u_outdepotsub c ON c.code=a.cz_id and c.clothing_id=b.clothing_id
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

            // Runs the detail batch into sub_table. #TempSize numbers the box's distinct sizes by
            // b_size.showorder, so sizes with showorder 10, 20 and 30 get KeyID 1, 2 and 3; a line
            // whose size is not found gets KeyID 11. Rows are then grouped per style and color and
            // numbered by system_xuhao. size1 to size9 use ELSE null, so an absent size is null
            // rather than 0. size10 is the total minus sizes 1 to 9 with ELSE 0, so it is never
            // null and also takes KeyID 11. For example, 5 on KeyID 1, 3 on KeyID 2 and 4 on KeyID
            // 11 give size10 = 12 − 5 − 3 = 4.
            db.Execute(string.Format(sql, sub_table), new object[] { new { id } });
            //不显示金额
            if (!byviewpirce)
            {
                // Overwrites only 现价金额 and 结算金额 after the table exists; 原价金额 and the unit prices
                // stay as computed. In this layout 原价 and 现价 come from b_style and 结算价 from
                // u_outdepotsub. A line with no matching outbound detail has a null 结算价, which SUM
                // skips when it builds 结算金额.
                db.Update(sub_table, new { 现价金额 = 0, 结算金额 = 0 }, null);
            }
            #endregion
        }

        /// <summary>
        /// 表格显示(尺码15列)
        /// </summary>
        public void GetPrintOutDepotTenFiveSizeTable(Cloud.Public.DbBase db,string main_table, string sub_table, string id,string company,bool byviewcost,bool byviewpirce)
        {
            #region 主表
            // The header is built the same way as in the ten-column method, including the
            // doubled-quote escaping of company. A change to these header columns must be repeated
            // in the other two methods to keep all three header tables alike.
            string sql;
            //主表头
            sql = @"SELECT  '" + (company ?? "").Replace("'", "''") + @"' AS company,a.[id]
      ,a.[states]
      ,a.[code] as tm_code
      ,b.code as pf_code
      ,a.[bill]
      ,sellbox,a.[cz_id]
      ,a.[znums]
      ,a.[comment]
      ,a.[chk_sure]
      ,a.[chk_date]
      ,a.[chk_user]
      ,a.[chk_name]
      ,a.[sure]
      ,a.[sure_date]
      ,a.[sure_user]
      ,a.[sure_name]
      ,a.[cr_date]
      ,a.[cr_name]
      ,a.[update_name]
      ,a.[update_date]
      ,c.depotid AS depotid
      ,c.s_name AS depot_name,c.st_container_type,d.supplierid
      ,d.s_name AS supplier_name,
	e.prn_name,e.prn_date,e.prn_count,b.comment as sell_comment,(SELECT SUM(t1.nums) FROM u_tmboxsub t1 WHERE t1.code=a.id) AS sub_znums,";
            //查询是否存在物流数据
            if (db.ExistsSql(@"SELECT TOP 1 1 
FROM dbo.u_tmbox a
INNER JOIN dbo.u_outdepot b ON a.cz_id=b.id 
INNER JOIN dbo.u_logistics c ON b.id=c.code 
WHERE a.id=@id", new object[] { new { id } }))
            {
                // Chosen by the same ExistsSql probe. The probe joins u_logistics with an INNER
                // JOIN only to test that a row is present; the select itself LEFT JOINs it as f.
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
INNER JOIN dbo.u_outdepot b ON a.cz_id=b.id
INNER JOIN dbo.b_depot c ON b.depot_id = c.id
INNER JOIN dbo.b_supplier d ON b.supplier_id = d.id
LEFT JOIN dbo.s_print_info e ON a.id = e.code
LEFT JOIN dbo.u_logistics f ON b.id=f.code
WHERE a.id=@id";
            }
            else
            {
                // Used when the probe finds no logistics row. The courier and sender columns
                // become empty-string literals, so they hold '' rather than null. The receiver
                // columns are filled from the depot's own contact columns st_lx_name, st_province,
                // st_phone and st_add.
                sql += @"
'' AS 寄件日期,
'' AS 快递公司,
'' AS 快递单号,
'' AS 快递备注,
'' AS 寄件公司,
'' AS 寄件人,
'' AS 寄件省份,
'' AS 寄件电话,
'' AS 寄件地址,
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
INNER JOIN dbo.u_outdepot b ON a.cz_id=b.id
INNER JOIN dbo.b_depot c ON b.depot_id = c.id
INNER JOIN dbo.b_supplier d ON b.supplier_id = d.id
LEFT JOIN dbo.s_print_info e ON a.id = e.code
WHERE a.id=@id";
            }

            // Creates main_table from the header query. The detail batch that follows never reads
            // main_table, so the two tables share nothing but the id they were built from.
            db.Execute(string.Format(sql, main_table), new object[] { new { id } });
            #endregion

            #region 子表
            //子表查询尺码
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
	 LEFT JOIN dbo.u_outdepotsub c ON c.code=a.cz_id and c.clothing_id=b.clothing_id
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

            // Uses the same #TempSize and #Temp1 steps as the ten-column method, but spreads sizes
            // over fifteen columns: size1 to size14 are direct sums, and size15 is what remains of
            // the total after sizes 1 to 14. The marker for a size that is not found is still
            // KeyID 11, so such quantities land in size11 here. With 6 on KeyID 1 and 2 on KeyID
            // 11, size1 = 6, size11 = 2 and size15 = 8 − 6 − 2 = 0.
            db.Execute(string.Format(sql, sub_table), new object[] { new { id } });
            //不显示金额
            if (!byviewpirce)
            {
                // Applies the same masking as the ten-column method. 原价金额, the quantity columns
                // and 小计 are left untouched by this update.
                db.Update(sub_table, new { 现价金额 = 0, 结算金额 = 0 }, null);
            }
            #endregion
        }

        /// <summary>
        /// 列表样式
        /// </summary>
        public void GetPrintOutDepotOneDiomTable(Cloud.Public.DbBase db,string main_table, string sub_table, string id,string company,bool byviewcost,bool byviewpirce)
        {
            #region 主表
            // The header is built the same way as in the two size-grid methods. Only the detail
            // batch further down differs: it gives one row per box line instead of a
            // style-by-color grid.
            string sql;

            //主表头
            sql = @"SELECT  '" + (company ?? "").Replace("'", "''") + @"' AS company,a.[id]
      ,a.[states]
      ,a.[code] as tm_code
      ,b.code as pf_code
      ,a.[bill]
      ,sellbox,a.[cz_id]
      ,a.[znums]
      ,a.[comment]
      ,a.[chk_sure]
      ,a.[chk_date]
      ,a.[chk_user]
      ,a.[chk_name]
      ,a.[sure]
      ,a.[sure_date]
      ,a.[sure_user]
      ,a.[sure_name]
      ,a.[cr_date]
      ,a.[cr_name]
      ,a.[update_name]
      ,a.[update_date]
      ,c.depotid AS depotid
      ,c.s_name AS depot_name,c.st_container_type,d.supplierid
      ,d.s_name AS supplier_name,
	e.prn_name,e.prn_date,e.prn_count,b.comment as sell_comment,(SELECT SUM(t1.nums) FROM u_tmboxsub t1 WHERE t1.code=a.id) AS sub_znums,";
            //查询是否存在物流数据
            if (db.ExistsSql(@"SELECT TOP 1 1 
FROM dbo.u_tmbox a
INNER JOIN dbo.u_outdepot b ON a.cz_id=b.id 
INNER JOIN dbo.u_logistics c ON b.id=c.code 
WHERE a.id=@id", new object[] { new { id } }))
            {
                // The u_logistics columns take the same labels as the literal columns of the else
                // branch. So 件数, 箱数 and the weights keep their u_logistics column types here, but
                // are empty strings in the fallback.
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
INNER JOIN dbo.u_outdepot b ON a.cz_id=b.id
INNER JOIN dbo.b_depot c ON b.depot_id = c.id
INNER JOIN dbo.b_supplier d ON b.supplier_id = d.id
LEFT JOIN dbo.s_print_info e ON a.id = e.code
LEFT JOIN dbo.u_logistics f ON b.id=f.code
WHERE a.id=@id";
            }
            else
            {
                // 收件公司 prefers f_name here, while depot_name in the shared head always shows
                // s_name. The two can therefore differ for a depot whose f_name is set.
                sql += @"
'' AS 寄件日期,
'' AS 快递公司,
'' AS 快递单号,
'' AS 快递备注,
'' AS 寄件公司,
'' AS 寄件人,
'' AS 寄件省份,
'' AS 寄件电话,
'' AS 寄件地址,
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
INNER JOIN dbo.u_outdepot b ON a.cz_id=b.id
INNER JOIN dbo.b_depot c ON b.depot_id = c.id
INNER JOIN dbo.b_supplier d ON b.supplier_id = d.id
LEFT JOIN dbo.s_print_info e ON a.id = e.code
WHERE a.id=@id";
            }

            // Runs the header statement against main_table. The ExistsSql probe above is a
            // separate query, and its result fixes which column block this header gets.
            db.Execute(string.Format(sql, main_table), new object[] { new { id } });
            #endregion

            #region 子表
            //子表查询尺码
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

SELECT  row_number() over(ORDER BY e.styleid,f.colorid,g.showorder,g.sizeid) as system_xuhao,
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
        c.x_price AS 现价,
        c.s_price AS 结算价,
        b.nums * c.x_price AS 现价金额,
        b.nums * c.s_price AS 结算金额,
        b.comment AS 备注,    
        CASE WHEN h.KeyID IS NOT NULL THEN h.KeyID ELSE 11 END AS KeyID
INTO #Temp1
FROM dbo.u_tmbox a	
INNER JOIN dbo.u_tmboxsub b ON a.id=b.code
LEFT JOIN dbo.u_outdepotsub c ON c.code=a.cz_id and c.clothing_id=b.clothing_id
LEFT JOIN dbo.b_clothing d on b.clothing_id=d.id
LEFT JOIN dbo.b_style e ON d.style_id = e.id
LEFT JOIN dbo.b_color f ON d.color_id = f.id
LEFT JOIN dbo.b_size g ON d.size_id = g.id
LEFT JOIN dbo.#TempSize AS h ON h.sizeid = g.sizeid
WHERE ISNULL(b.nums,0)!=0 AND a.id=@BillID
ORDER BY e.styleid,f.colorid,g.showorder,g.sizeid

SELECT * 
INTO {0}
FROM #Temp1

create clustered index idx_xuhao on {0}(system_xuhao)";

            // Runs the list batch into sub_table with no grouping: one row per u_tmboxsub line
            // whose quantity is nonzero. Rows are numbered by style code, color code, size
            // showorder and size code, so within one style and color the sizes follow their
            // showorder. Unlike the grid methods, 现价 comes from u_outdepotsub.x_price, and the
            // amounts are per line, nums × price. SELECT * copies every #Temp1 column into the new
            // table, KeyID and 备注 included.
            db.Execute(string.Format(sql, sub_table), new object[] { new { id } });
            //不显示金额
            if (!byviewpirce)
            {
                // The zeroing here hits per-line amounts rather than grouped sums. A line with no
                // matching u_outdepotsub row already has null 现价 and 结算价, and so null amounts,
                // before this update runs.
                db.Update(sub_table, new { 现价金额 = 0, 结算金额 = 0 }, null);
            }
            #endregion
        }
        #endregion
        #endregion
    }
}
