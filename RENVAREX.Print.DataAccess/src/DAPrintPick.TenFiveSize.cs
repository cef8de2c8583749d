/*
 * Builds the tables a pick-list print reads for one sale bill in u_sell: a header table and a
 * detail table whose quantities are spread over fifteen size columns. Each public method first
 * creates the caller's main_table with SELECT ... INTO. It then runs one batch that fills local
 * temporary tables for sizes, seats and stock, and ends by creating sub_table with a clustered
 * index on system_xuhao. The second method also writes a size_table of size codes per report size
 * group. If byviewcost or byviewpirce is false, cost or price columns are zeroed afterwards;
 * QuoteOrderBy brackets the caller's sort text before it enters SQL.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using Cloud.Public;

namespace RENVAREX.Print.DataAccess
{
    public partial class DAPrintPick
    {
        /// <summary>
        /// main_table and sub_table are put in with string.Format and created by SELECT INTO, so
        /// neither name may already exist. The detail gets one row per style, colour and price
        /// combination, with each size placed by its position among the sizes used on the bill.
        /// </summary>
        public void GetPrintPickTenFiveSizeByOrderStyleTable(DbBase db, string main_table, string sub_table, string id, string company,bool byviewcost, bool byviewpirce)
        {
            // The text ends in a comma because one of the two branches below always appends the
            // remaining columns and the FROM clause. sub_znums adds up the bill's line quantities
            // on its own, apart from znums.
            string sql = @"SELECT  @company AS company,a.[id] ,a.[states] ,a.[code] ,a.[bill] ,a.[cz_id] ,a.[cz_code] ,a.[type_id] ,a.[d_type] ,a.[set_date] ,a.[get_date] ,a.[znums] ,a.[spsums] ,a.[xpsums] ,a.[jcsums] ,a.[jpsums] ,a.[crdate] ,a.[comment] ,a.[chk_sure] ,a.[chk_date] ,a.[chk_user] ,a.[chk_name] ,a.[chk_comment] ,a.[sure] ,a.[sure_date] ,a.[sure_user] ,a.[sure_name] ,a.[cr_date] ,a.[cr_user] ,a.[cr_name] ,a.[sure_comment] ,a.[update_name] ,a.[update_date] ,a.[backrate] ,a.[backdate] ,a.[selltype] ,a.[refnums] ,[refstates] ,b.depotid AS setdepot_id ,b.s_name AS setdepot_name ,c.depotid ,c.s_name AS depot_name,c.st_container_type,dbo.fn_getformatmoney(a.[spsums]) as 大写总额,d.prn_count,d.prn_name,d.prn_date,(SELECT SUM(t1.nums) FROM u_sellsub t1 WHERE t1.code=a.id) AS sub_znums,";
            // With a logistics record, the shipping columns come from u_logistics; several rows
            // for one bill give several header rows through the INNER JOIN.
            if (db.ExistsSql("select top 1 1 from u_logistics where code=@id", new { id })) 
            {
                sql = sql + @"e.set_date AS 寄件日期,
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
FROM dbo.u_sell a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
LEFT JOIN u_sellpick d ON a.id=d.code
INNER JOIN u_logistics e ON a.id=e.code
WHERE a.id=@id";
            }
            else 
            {
                // The column names match the branch above, so the layout sees one shape. Sender
                // data comes from depot b and receiver data from depot c. A company name falls
                // back to s_name when f_name is NULL or blank, and shipment figures are empty
                // strings.
                sql = sql + @"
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
FROM dbo.u_sell a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
LEFT JOIN u_sellpick d ON a.id=d.code
WHERE a.id=@id";
            }
            // A null company is sent as '' rather than NULL. Both depot joins are INNER, so a bill
            // whose depot ids match no b_depot row leaves main_table empty.
            db.Execute(string.Format(sql, main_table), new { id, company = company ?? string.Empty });

            // Leftover temporary tables are dropped first so the SELECT INTO statements can
            // recreate them. #TempSize gives each distinct size on the bill's lines an identity
            // KeyID, with the query sorted by showorder; that KeyID is the size's column position.
            // #temp_seat collects seat and default seat codes per style and colour at the sending
            // depot, and #temp_stock sums non-zero stock per clothing item there.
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
	FROM dbo.u_sellsub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	WHERE a.code = @BillID
	GROUP BY b.size_id
) AS b ON sub.id = b.size_id
ORDER BY sub.showorder

IF OBJECT_ID('tempdb..#temp_seat') <> 0 DROP TABLE #temp_seat;
SELECT d1.style_id,d1.color_id,s1.seatid,s2.seatid AS defseatid
INTO #temp_seat
FROM u_sell a
LEFT JOIN u_sellsub b ON a.id = b.code
LEFT JOIN b_clothing d1 ON b.clothing_id = d1.id
LEFT JOIN view_depot_clothing_seat c1 ON a.setdepot_id = c1.depot_id AND b.clothing_id = c1.clothing_id
LEFT JOIN b_seat s1 ON c1.seat_id = s1.id
LEFT JOIN b_seat s2 ON c1.defseat_id = s2.id
WHERE a.id = @id
GROUP BY d1.style_id,d1.color_id,s1.seatid,s2.seatid;

--计算库存数量
IF OBJECT_ID('tempdb..#temp_stock')<>0 DROP TABLE #temp_stock
SELECT a.clothing_id,SUM(a.k_num) AS k_num
INTO #temp_stock
FROM dbo.view_b_stock AS a
INNER JOIN (
	SELECT t1.setdepot_id,t2.clothing_id
	FROM dbo.u_sell AS t1
	LEFT JOIN dbo.u_sellsub AS t2 ON t1.id = t2.code
	WHERE t1.id = @BillID
) AS b ON a.depot_id = b.setdepot_id AND a.clothing_id = b.clothing_id
WHERE ISNULL(a.k_num,0) != 0
GROUP BY a.clothing_id
";
            #region 查询结果列取回备用
            // #Temp1 keeps bill lines with a non-zero quantity, and a line whose size has no
            // #TempSize entry counts at position 11. Seat codes are joined with commas through FOR
            // XML PATH, with STUFF dropping the leading comma. Grouping includes the prices and
            // seats, so one style and colour sold at two prices gives two rows. size1 to size14
            // are NULL where nothing falls at that position.
            sql = sql + @"
SELECT  b.st_type AS 款式种类,
        b.styleid AS 款式编号,
        b.s_name AS 款式名称,
        b.helpid AS 助记码,
        b.style_label AS 款式说明,
        b.st_bd AS 款式波段,
        c.colorid AS 颜色编号,
        c.colorname AS 颜色名称,
        '[' + c.colorid + '] '+c.colorname AS 颜色,
        d.sizeid AS 尺码,
        a.nums AS 数量,
        a.j_cost AS 成本价,
        a.j_price AS 原价,
        a.x_price  AS 现价,
        a.discount  AS 折扣,
        a.s_price  AS 结算价,
        a.nums*a.j_cost AS 成本金额,
        a.nums*a.j_price AS 原价金额,
        a.nums*a.x_price AS 现价金额,
        a.nums*a.s_price AS 结算金额,
        a.comment AS 备注,
        CASE WHEN e.KeyID IS NOT NULL THEN e.KeyID ELSE 11 END AS KeyID,
        g.seatid AS 仓位,
        g.defseatid AS 默认仓位,
        h.k_num AS 库存
INTO #Temp1
FROM dbo.u_sellsub a
LEFT JOIN b_clothing f on a.clothing_id=f.id
LEFT JOIN dbo.b_style b ON f.style_id = b.id
LEFT JOIN dbo.b_color c ON f.color_id = c.id
LEFT JOIN dbo.b_size d ON f.size_id = d.id
LEFT JOIN dbo.#TempSize AS e ON e.sizeid = d.sizeid
LEFT JOIN (
    SELECT a.style_id,a.color_id,MAX(a.defseatid) AS defseatid,
    STUFF((SELECT ',' + seatid FROM #temp_seat t1 WHERE t1.style_id = a.style_id AND t1.color_id = a.color_id for xml path('')),1,1,'') AS seatid
    FROM #temp_seat as a 
    GROUP BY a.style_id,a.color_id
) g ON g.style_id=b.id and g.color_id=c.id
LEFT JOIN #temp_stock AS h ON a.clothing_id = h.clothing_id
WHERE ISNULL(a.nums,0)!=0 AND a.code=@BillID

SELECT row_number() over(ORDER BY A.款式编号,A.颜色编号) as system_xuhao,A.款式编号,A.款式名称,A.款式种类,A.助记码,A.款式说明,A.款式波段,A.颜色编号,A.颜色名称,A.颜色,A.成本价, A.原价,A.现价,A.折扣,A.结算价,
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
SUM(A.数量) AS 小计,SUM(A.成本金额) AS 成本金额,SUM(A.原价金额) AS 原价金额,
SUM(A.现价金额) AS 现价金额,SUM(A.结算金额) AS 结算金额,A.仓位,A.默认仓位,SUM(库存) AS 库存
INTO {0}
FROM #Temp1 AS A
GROUP BY A.款式编号,A.款式名称,A.助记码,A.款式说明,A.款式波段,A.颜色编号,A.颜色名称,
A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,A.款式种类,A.仓位,A.默认仓位
ORDER BY A.款式编号,A.颜色编号

create clustered index idx_system_xuhao on {0}(system_xuhao)";
            #endregion

            // size15 is the total minus positions 1 to 14, so it also takes in positions 16 and
            // up. With 17 sizes and quantities 2, 3 and 4 at positions 15 to 17, size15 is 9,
            // while 尺码15 names only the fifteenth size.
            db.Execute(string.Format(sql, sub_table), new { id });
            //权限标记
            if (!byviewcost) 
            {
                // This masking runs after both tables are built, so the real values are written
                // first and then overwritten.
                db.Update(main_table, new { jcsums = 0 });
                // Only the cost columns are zeroed here; 结算价 and 结算金额 are not changed.
                db.Update(sub_table, new { 成本价 = 0, 成本金额 = 0 });
            }
            if (!byviewpirce) 
            {
                db.Update(main_table, new { jpsums = 0 });
                // 现价金额 and the header's xpsums and spsums are not part of this update.
                db.Update(sub_table, new { 原价 = 0, 现价 = 0, 原价金额 = 0 });
            }
        }

        /// <summary>
        /// This builds the same header without the 大写总额 column, plus size_table and sub_table.
        /// Positions are numbered within each style's rptsizegrp_id by showorder, so a detail row's
        /// SizeN matches the size_table row whose SType is that style's group. orderby must name at
        /// least one column of the pivoted query; otherwise ROW_NUMBER OVER(ORDER BY ) is left
        /// empty.
        /// </summary>
        public void GetPrintPickRisesTenFiveSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, string orderby, bool byviewcost, bool byviewpirce)
        {
            // This is the same comma-terminated column list as above, without 大写总额.
            string sql = @"SELECT  @company AS company,a.[id] ,a.[states] ,a.[code] ,a.[bill] ,a.[cz_id] ,a.[cz_code] ,a.[type_id] ,a.[d_type] ,a.[set_date] ,a.[get_date] ,a.[znums] ,a.[spsums] ,a.[xpsums] ,a.[jcsums] ,a.[jpsums] ,a.[crdate] ,a.[comment] ,a.[chk_sure] ,a.[chk_date] ,a.[chk_user] ,a.[chk_name] ,a.[chk_comment] ,a.[sure] ,a.[sure_date] ,a.[sure_user] ,a.[sure_name] ,a.[cr_date] ,a.[cr_user] ,a.[cr_name] ,a.[sure_comment] ,a.[update_name] ,a.[update_date] ,a.[backrate] ,a.[backdate] ,a.[selltype] ,a.[refnums] ,[refstates] ,b.depotid AS setdepot_id ,b.s_name AS setdepot_name ,c.depotid ,c.s_name AS depot_name,c.st_container_type,d.prn_count,d.prn_name,d.prn_date,(SELECT SUM(t1.nums) FROM u_sellsub t1 WHERE t1.code=a.id) AS sub_znums,";
            if (db.ExistsSql("select top 1 1 from u_logistics where code=@id", new { id }))
            {
                sql = sql + @"
e.set_date AS 寄件日期,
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
FROM dbo.u_sell a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
LEFT JOIN u_sellpick d ON a.id=d.code
INNER JOIN u_logistics e ON a.id=e.code
WHERE a.id=@id";
            }
            else 
            {
                sql = sql + @"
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
FROM dbo.u_sell a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
LEFT JOIN u_sellpick d ON a.id=d.code
WHERE a.id=@id";
            }
            db.Execute(string.Format(sql, main_table), new { id, company = company ?? string.Empty });
                #region 查询结果列取回备用
                // Only styles listed in u_sellstyle for the bill decide which size groups appear.
                // ROW_NUMBER restarts at Size1 for each group, and the DELETE reads the number
                // back out of the label, so 'Size16' becomes 16 and is removed. PIVOT with MAX
                // then turns each group into one row keyed by SType, with NULL where the group has
                // fewer than fifteen sizes.
                sql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_sell a
	INNER JOIN u_sellstyle b ON a.id=b.code
	WHERE a.id=@BillID
)
INSERT INTO #Temp(SType, SizeId, KeyId)
SELECT rptsizegrp_id,d.sizeid,'Size' + CAST(ROW_NUMBER() OVER(PARTITION BY rptsizegrp_id ORDER BY d.showorder) AS VARCHAR(10)) AS sizegroup
FROM sub AS a
INNER JOIN dbo.b_style AS b ON a.style_id = b.id
INNER JOIN dbo.b_sizegroups AS c ON b.rptsizegrp_id = c.code
INNER JOIN dbo.b_size AS d ON c.size_id = d.id
GROUP BY b.rptsizegrp_id,d.sizeid, d.showorder
ORDER BY b.rptsizegrp_id,d.showorder

DELETE A FROM #Temp AS A WHERE CAST(REPLACE(KeyId, 'Size', '') AS INT) > 15

UPDATE #Temp SET [SizeId]=ltrim([SizeId]);
UPDATE #Temp SET [SizeId]=rtrim([SizeId]);

SELECT * 
INTO {0}
FROM #Temp PIVOT(MAX(SizeId) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,Size10,Size11,Size12,Size13,Size14,Size15)) AS A ORDER BY SType";
            #endregion
            // size_table must be created here, before the next batch drops #Temp and rebuilds it
            // with size ids in place of codes.
            db.Execute(string.Format(sql, size_table), new { id });
            // The sort text is concatenated into both the ROW_NUMBER window and the final ORDER
            // BY, so it is bracketed first.
            orderby = QuoteOrderBy(orderby);

            #region 查询结果列取回备用
            // Rebuilds the same numbering, this time keyed on b_size.id so it can join to
            // b_clothing.size_id. The INNER JOIN to #Temp keeps only lines whose size is in the
            // style's report group; positions past fifteen are numbered Size15.
            sql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_sell a
	INNER JOIN u_sellstyle b ON a.id=b.code
	WHERE a.id=@BillID
)
INSERT INTO #Temp(SType, SizeId, KeyId)
SELECT rptsizegrp_id,d.id AS size_id,'Size' + CAST(ROW_NUMBER() OVER(PARTITION BY rptsizegrp_id ORDER BY d.showorder) AS VARCHAR(10)) AS sizegroup
FROM sub AS a
INNER JOIN dbo.b_style AS b ON a.style_id = b.id
INNER JOIN dbo.b_sizegroups AS c ON b.rptsizegrp_id = c.code
INNER JOIN dbo.b_size AS d ON c.size_id = d.id
GROUP BY b.rptsizegrp_id,d.id, d.showorder
ORDER BY b.rptsizegrp_id,d.showorder

UPDATE #Temp SET KeyId = 'Size15' WHERE CAST(REPLACE(KeyId, 'Size', '') AS INT) > 15 

IF OBJECT_ID('tempdb..#temp_seat') <> 0 DROP TABLE #temp_seat;
SELECT d1.style_id,d1.color_id,s1.seatid,s2.seatid AS defseatid
INTO #temp_seat
FROM u_sell a
LEFT JOIN u_sellsub b ON a.id = b.code
LEFT JOIN b_clothing d1 ON b.clothing_id = d1.id
LEFT JOIN view_depot_clothing_seat c1 ON a.setdepot_id = c1.depot_id AND b.clothing_id = c1.clothing_id
LEFT JOIN b_seat s1 ON c1.seat_id = s1.id
LEFT JOIN b_seat s2 ON c1.defseat_id = s2.id
WHERE a.id = @id
GROUP BY d1.style_id,d1.color_id,s1.seatid,s2.seatid;

--计算库存数量
IF OBJECT_ID('tempdb..#temp_stock')<>0 DROP TABLE #temp_stock
SELECT d.id AS style_id,e.id AS color_id,SUM(a.k_num) AS k_num
INTO #temp_stock
FROM dbo.view_b_stock AS a
INNER JOIN (
	SELECT t1.setdepot_id,t2.clothing_id
	FROM dbo.u_sell AS t1
	LEFT JOIN dbo.u_sellsub AS t2 ON t1.id = t2.code
	WHERE t1.id = @BillID
) AS b ON a.depot_id = b.setdepot_id AND a.clothing_id = b.clothing_id
INNER JOIN b_clothing AS c ON a.clothing_id = c.id
INNER JOIN b_style AS d ON c.style_id = d.id 
INNER JOIN b_color AS e ON c.color_id = e.id 
WHERE ISNULL(a.k_num,0) != 0
GROUP BY d.id,e.id

SELECT d.styleid,d.s_name,d.helpid,d.style_label,d.st_bd,d.st_type,d.st_dl,d.st_xl,e.colorid,e.colorname,d.j_cost,d.j_price,
       d.x_price,b.discount,b.s_price,b.nums,g.KeyId,h.seatid,h.defseatid,i.k_num AS 库存
INTO #Temp1
FROM dbo.u_sellsub b
INNER JOIN dbo.b_clothing c ON b.clothing_id = c.id
INNER JOIN dbo.b_style AS d ON c.style_id = d.id
INNER JOIN dbo.b_color AS e ON c.color_id = e.id
INNER JOIN dbo.b_size AS f ON c.size_id = f.id
INNER JOIN #Temp AS g ON g.SType = d.rptsizegrp_id AND g.SizeId = f.id
LEFT JOIN (
    SELECT a.style_id,a.color_id,MAX(a.defseatid) AS defseatid,
    STUFF((SELECT ',' + seatid FROM #temp_seat t1 WHERE t1.style_id = a.style_id AND t1.color_id = a.color_id for xml path('')),1,1,'') AS seatid
    FROM #temp_seat as a 
    GROUP BY a.style_id,a.color_id
) AS h ON h.style_id = d.id and h.color_id = e.id
LEFT JOIN #temp_stock AS i ON i.style_id = d.id AND i.color_id = e.id
WHERE b.code = @BillID AND b.nums != 0;

WITH sub AS
(
    SELECT a.*,b.jcsums,b.jpsums,b.xpsums,b.spsums,b.total
	FROM #Temp1 AS a 
	INNER JOIN
	(
		SELECT a.styleid,a.colorid,a.discount,a.s_price,SUM(a.nums*a.j_cost) AS jcsums,SUM(a.nums*a.j_price) AS jpsums,
               SUM(a.nums*a.x_price) AS xpsums,SUM(a.nums*a.s_price) AS spsums, SUM(a.nums) AS total
		FROM #Temp1 a
		GROUP BY a.styleid,a.colorid,a.discount,a.s_price
	) AS b ON a.styleid = b.styleid AND a.colorid = b.colorid
		AND (a.discount = b.discount OR (a.discount IS NULL AND b.discount IS NULL))
		AND (a.s_price = b.s_price OR (a.s_price IS NULL AND b.s_price IS NULL))
)
SELECT ROW_NUMBER() OVER(ORDER BY " + orderby + @") AS system_xuhao,a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,style_label as 款式说明,a.st_bd AS 款式波段,a.st_type AS 种类,a.st_dl AS 大类,a.st_xl AS 小类,a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额,Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,Size10,Size11,Size12,Size13,Size14,total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)+ISNULL(Size7,0)+ISNULL(Size8,0)+ISNULL(Size9,0)+ISNULL(Size10,0)+ISNULL(Size11,0)+ISNULL(Size12,0)+ISNULL(Size13,0)+ISNULL(Size14,0)) AS Size15,total AS 小计,a.seatid AS 仓位,a.defseatid AS 默认仓位,a.库存
INTO {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,Size10,Size11,Size12,Size13,Size14)) AS A 
ORDER BY " + orderby + @"

create clustered index idx_system_xuhao on {0}(system_xuhao)";
            #endregion
            // #temp_stock now sums per style and colour. #Temp1 takes cost, original and current
            // price from b_style, but discount and settlement price from the line. The sub CTE
            // attaches totals per style, colour, discount and settlement price, treating two NULLs
            // as equal. Size15 is left out of the PIVOT and computed as total minus Size1 to
            // Size14: with total 20, Size1 = 5 and Size2 = 8, Size15 is 7.
            db.Execute(string.Format(sql, sub_table), new { id });
            //权限标记
            if (!byviewcost) 
            {
                db.Update(main_table, new { jcsums = 0 });
                // The detail cost column is 成本 here, not 成本价 as in the first method.
                db.Update(sub_table, new { 成本 = 0, 成本金额 = 0 });
            }
            if (!byviewpirce) 
            {
                db.Update(main_table, new { jpsums = 0 });
                db.Update(sub_table, new { 原价 = 0, 现价 = 0, 原价金额 = 0 });
            }
        }

        /// <summary>
        /// Rewrites a comma-separated ORDER BY list so that each name is bracketed and only ASC or
        /// DESC remain as keywords. For example, 'a.styleid desc, colorid' becomes '[a].[styleid]
        /// DESC,[colorid]', and null or blank input gives an empty string. Every comma separates
        /// terms, so a function call is split and bracketed piece by piece.
        /// </summary>
        private static string QuoteOrderBy(string orderby)
        {
            // Each term is trimmed and empty terms are dropped, so 'a,,b,' leaves two terms.
            var terms = (orderby ?? string.Empty).Split(',')
                .Select(t => t.Trim())
                .Where(t => t.Length > 0)
                .Select(t =>
                {
                    string column = t;
                    string direction = string.Empty;
                    // t is trimmed and non-empty, so words has at least one entry and the
                    // last-element read below has a value.
                    string[] words = t.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    string last = words[words.Length - 1];
                    // A direction is split off only when another word comes before it, so a lone
                    // 'DESC' becomes the column [DESC].
                    if (words.Length > 1 && (last.Equals("ASC", StringComparison.OrdinalIgnoreCase) || last.Equals("DESC", StringComparison.OrdinalIgnoreCase)))
                    {
                        direction = " " + last.ToUpperInvariant();
                        // The column is the text before the last occurrence of the direction word
                        // as typed, so 'my col asc' gives [my col] ASC.
                        column = t.Substring(0, t.LastIndexOf(last, StringComparison.Ordinal)).Trim();
                    }
                    // Each dot-separated part loses brackets at its ends, has any inner ']'
                    // doubled and is then rewrapped. '[a].[b]' stays '[a].[b]', and 'x]y' becomes
                    // '[x]]y]'.
                    return string.Join(".", column.Split('.')
                        .Select(p => "[" + p.Trim().TrimStart('[').TrimEnd(']').Replace("]", "]]") + "]")
                        .ToArray()) + direction;
                });
            return string.Join(",", terms.ToArray());
        }
    }
}
