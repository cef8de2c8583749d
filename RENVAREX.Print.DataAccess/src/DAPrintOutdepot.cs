/*
 * Builds the print data for one outbound depot bill by running SQL Server batches that create a
 * header table and a detail table under names the caller supplies. Each public method fills
 * main_table from the shared header query first. It then builds the detail table, and in the style
 * modes also a size-header table, each with its own size layout. Finally it passes zero values to
 * db.Update for the cost or price columns the viewer may not see. Every batch reads the bill key
 * from the @id parameter. Each target is created by SELECT INTO, so the named tables must not
 * already exist.
 */
using System.Text;
using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.Print.DataAccess
{
    /// <summary>
    /// 出仓单
    /// </summary>
    public class DAPrintOutdepot
    {
        #region 出仓单,sql语句
        private string GetPrintOutdepotMainSql()
        {
            System.Text.StringBuilder strSql = new System.Text.StringBuilder();
            // The derived table d totals quantity, quantity times x_price and quantity times
            // s_price per code, then keeps the group whose code equals the bill id. For example,
            // lines of 2 at x_price 50 and 3 at x_price 40 give sub_znums 5 and sub_xpsums 220.
            strSql.AppendLine(@"
SELECT  @company AS company,a.* ,
        b.supplierid ,b.st_add as supplier_add,
        b.s_name AS supplier_name ,
        c.depotid ,
        c.s_name AS depot_name,c.st_add,c.st_lx_name,c.st_phone,c.st_container_type,
        d.sub_znums,d.sub_xpsums,d.sub_spsums
INTO {0}
FROM    dbo.u_outdepot AS a
        INNER JOIN dbo.b_supplier b ON a.supplier_id = b.id
        INNER JOIN dbo.b_depot c ON a.depot_id = c.id
        INNER JOIN (
            SELECT t1.code,
                    SUM(t1.nums) AS sub_znums,
                    SUM(t1.x_price * t1.nums) AS sub_xpsums,
                    SUM(t1.s_price * t1.nums) AS sub_spsums
            FROM dbo.u_outdepotsub AS t1 
            GROUP BY t1.code
        ) AS d ON d.code = a.id
WHERE a.id = @id");
            return strSql.ToString();
        }

        private string GetPrintOutdepotSubSql()
        {
            // #TempSize gives each distinct size on this bill's lines a KeyID from 1, selected in
            // showorder. #temp_seat lists the seat codes of each style and colour in the bill's
            // depot. #Temp1 holds one row per line with a nonzero quantity, with amounts equal to
            // nums times each price. STUFF with FOR XML PATH joins the seats into one string and
            // drops the leading comma, so seats A1 and B2 give 'A1,B2'. KeyID falls back to 11
            // when no #TempSize row matches the size code, which puts that quantity in the last,
            // remainder column of the 7- and 10-column layouts. #temp_seat has no quantity filter,
            // so zero-quantity lines can still add seats.
            string strSql = @"IF OBJECT_ID('tempdb..#TempSize')<>0 DROP TABLE #TempSize;	   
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
	FROM dbo.u_outdepotsub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	WHERE a.code = @BillID
	GROUP BY b.size_id
) AS b ON sub.id =  b.size_id
ORDER BY sub.showorder

IF OBJECT_ID('tempdb..#temp_seat')<>0 DROP TABLE #temp_seat
SELECT d1.style_id,d1.color_id,d2.seatid 
INTO #temp_seat
FROM u_outdepot AS a
LEFT JOIN u_outdepotsub AS b ON a.id = b.code
LEFT JOIN b_clothing AS d1 ON b.clothing_id = d1.id
LEFT JOIN view_depot_clothing_seat AS c1 ON a.depot_id = c1.depot_id AND b.clothing_id = c1.clothing_id
LEFT JOIN b_seat AS d2 ON c1.seat_id = d2.id
WHERE a.id = @BillID
GROUP BY d1.style_id,d1.color_id,d2.seatid 

SELECT  b.styleid AS 款式编号,
        b.s_name AS 款式名称,
        b.helpid AS 助记码,
        b.st_sup_stycode AS 供应商款式编号,
        b.st_sup_styprice AS 供应商款式吊牌价,
        b.st_sup_stydis AS 供应商供货折扣,
        b.st_sup_stycard AS 供应商包装卡片,
        c.colorid AS 颜色编号,
        c.colorname AS 颜色名称,
        '[' + c.colorid + '] '+c.colorname AS 颜色,
        d.sizeid AS 尺码,
        a.nums AS 数量,
        b.h_cost as 款式计划成本价,
        a.j_cost AS 成本价,
        a.j_price AS 原价,
        a.x_price  AS 现价,
        a.discount  AS 折扣,
        a.s_price  AS 结算价,
        a.nums*a.j_cost AS 成本金额,
        a.nums*a.j_price AS 原价金额,
        a.nums*a.x_price AS 现价金额,
        a.nums*a.s_price AS 结算金额,
        a.nums*b.j_cost AS 款式实际成本金额,
        a.nums*b.j_price AS 款式原价金额,
        a.nums*b.x_price AS 款式现价金额, 
        a.nums*b.h_cost  AS 款式计划成本金额,
        a.comment AS 备注,
        g.seatid AS 仓位,      
        CASE WHEN e.KeyID IS NOT NULL THEN e.KeyID ELSE 11 END AS KeyID
INTO #Temp1
FROM    dbo.u_outdepotsub a
        LEFT JOIN b_clothing f on a.clothing_id=f.id
        LEFT JOIN dbo.b_style b ON f.style_id = b.id
        LEFT JOIN dbo.b_color c ON f.color_id = c.id
        LEFT JOIN dbo.b_size d ON f.size_id = d.id
        LEFT JOIN dbo.#TempSize AS e ON e.sizeid = d.sizeid
        LEFT JOIN (
            SELECT a.style_id,a.color_id,
            STUFF((SELECT ','+seatid 
                FROM #temp_seat t1 
                WHERE t1.style_id = a.style_id AND t1.color_id = a.color_id FOR XML PATH('')),1,1,'') AS seatid
            FROM #temp_seat AS a 
            GROUP BY a.style_id,a.color_id
        ) AS g ON g.style_id = b.id AND g.color_id = c.id
WHERE ISNULL(a.nums,0)!=0 AND a.code=@BillID";
            return strSql;
        }
        #endregion
        #region 出仓单,sql语句数据源
        /// <summary>
        /// 出仓单,7个尺码
        /// </summary>
        public void GetPrintOutdepotSevenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // Seven-column layout with bill-wide size columns: one detail row per seat, style,
            // colour and price set, with quantities spread over size1 to size7.
            string strSql = GetPrintOutdepotMainSql();
            // A null company is sent as an empty string because the header selects @company as a
            // column.
            db.Execute(string.Format(strSql, main_table), new { id = id, company = company ?? string.Empty });

            strSql = GetPrintOutdepotSubSql();

            // size1 to size6 add only the quantities with KeyID 1 to 6. ELSE null leaves a column
            // with no quantity as NULL, so it prints blank. size7 is the total minus those six
            // sums, and there ELSE 0 keeps one empty column from turning the result NULL. size7
            // therefore holds the seventh size, every later size and the KeyID 11 fallback. For
            // example, a total of 15 with 11 in size1 to size6 gives 4. 尺码1 to 尺码7 and 尺码编号1 to
            // 尺码编号7 are looked up in #TempSize by KeyID and are the same on every row. Lines that
            // differ in price or seat stay in separate rows because those columns are in GROUP BY.
            strSql += @"
SELECT ROW_NUMBER() OVER(ORDER BY A.仓位,A.款式编号,A.颜色编号) AS system_xuhao,
    A.款式编号,A.款式名称,A.助记码,
    MAX(供应商款式编号) AS 供应商款式编号,
    MAX(供应商款式吊牌价) AS 供应商款式吊牌价,
    MAX(供应商供货折扣) AS 供应商供货折扣,
    MAX(供应商包装卡片) AS 供应商包装卡片,
    A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,A.仓位,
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
    -SUM(CASE WHEN KeyID = 6 THEN A.数量 ELSE 0 END) AS size7,
    SUM(A.数量) AS 小计,SUM(A.成本金额) AS 成本金额,SUM(A.原价金额) AS 原价金额,SUM(A.现价金额) AS 现价金额,SUM(A.结算金额) AS 结算金额
INTO {0}
FROM #Temp1 AS A
GROUP BY A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,A.仓位
ORDER BY A.仓位,A.款式编号,A.颜色编号

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            // The detail batch uses only @id. {0} is replaced in both the SELECT INTO and the
            // CREATE CLUSTERED INDEX. system_xuhao counts from 1 in seat, style and colour order.
            db.Execute(string.Format(strSql, sub_table), new { id = id });

            // Cost hiding runs after both tables exist. It passes jesums for the header and 成本金额
            // for the detail to db.Update with 0.
            if (byviewcost == false)
            {
                db.Update(main_table, new { jesums = 0 });
                db.Update(sub_table, new { 成本金额 = 0 });
            }
            // Price hiding passes xesums for the header and the original, current and settlement
            // amount columns of the detail to db.Update with 0.
            if (byviewpirce == false)
            {
                db.Update(main_table, new { xesums = 0 });
                db.Update(sub_table, new { 原价金额 = 0, 现价金额 = 0, 结算金额 = 0 });
            }
        }
        /// <summary>
        /// 出仓单,10个尺码
        /// </summary>
        public void GetPrintOutdepotTenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // Ten-column form of the bill-wide size layout. It follows the same order as the
            // seven-column method: header, shared detail front part, final SELECT, then hiding.
            string strSql = GetPrintOutdepotMainSql();
            db.Execute(string.Format(strSql, main_table), new { id = id, company = company ?? string.Empty });

            strSql = GetPrintOutdepotSubSql();
            // size1 to size9 are explicit sums, and size10 is the total minus those nine. size10
            // therefore also takes sizes ranked above 10 and the KeyID 11 fallback. For example, a
            // total of 30 with 26 in size1 to size9 gives 4. Size names and codes come from
            // #TempSize KeyID 1 to 10.
            strSql += @"
SELECT ROW_NUMBER() OVER(ORDER BY A.仓位,A.款式编号,A.颜色编号) AS system_xuhao,
A.款式编号,A.款式名称,A.助记码,
MAX(供应商款式编号) AS 供应商款式编号,
MAX(供应商款式吊牌价) AS 供应商款式吊牌价,
MAX(供应商供货折扣) AS 供应商供货折扣,
MAX(供应商包装卡片) AS 供应商包装卡片,
A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,A.仓位,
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
-SUM(CASE WHEN KeyID = 9 THEN A.数量 ELSE 0 END) AS size10,
SUM(A.数量) AS 小计,SUM(A.成本金额) AS 成本金额,SUM(A.原价金额) AS 原价金额,SUM(A.现价金额) AS 现价金额,SUM(A.结算金额) AS 结算金额
INTO {0}
FROM #Temp1 AS A
GROUP BY A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,A.仓位
ORDER BY A.仓位,A.款式编号,A.颜色编号

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            // Only @id is passed, and the same table name fills both the SELECT INTO and the index
            // statement.
            db.Execute(string.Format(strSql, sub_table), new { id = id });

            // Zeroes jesums in the header and 成本金额 in the detail when cost may not be viewed.
            if (byviewcost == false)
            {
                db.Update(main_table, new { jesums = 0 });
                db.Update(sub_table, new { 成本金额 = 0 });
            }
            // Zeroes xesums in the header and the three amount columns of the detail when prices
            // may not be viewed.
            if (byviewpirce == false)
            {
                db.Update(main_table, new { xesums = 0 });
                db.Update(sub_table, new { 原价金额 = 0, 现价金额 = 0, 结算金额 = 0 });
            }
        }
        #endregion
        #region 出仓单,款式模式,sql语句数据源
        /// <summary>
        /// 出仓单,款式模式,[Size1-Size7]
        /// </summary>
        public void GetPrintOutdepotRisesSevenSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // Style mode with seven size columns. Sizes are ranked inside each style's report size
            // group (rptsizegrp_id), not across the whole bill. It writes three tables in order:
            // the header, size_table with the size codes of each group, and sub_table with the
            // quantities.
            string strSql = GetPrintOutdepotMainSql();
            db.Execute(string.Format(strSql, main_table), new { id = id, company = company ?? string.Empty });

            // Takes the styles from u_outdepotstyle for this bill and ranks each group's sizes by
            // showorder as Size1, Size2 and so on. CAST(REPLACE(KeyId, 'Size', '')) recovers the
            // number from that text. Ranks above 7 are deleted and the codes are trimmed. PIVOT
            // with MAX then gives one row per SType with size codes in Size1 to Size7. A group
            // with nine sizes shows only its first seven codes, and a group with four sizes leaves
            // Size5 to Size7 NULL.
            strSql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_outdepot a
	INNER JOIN u_outdepotstyle b ON a.id=b.code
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

DELETE A FROM #Temp AS A WHERE CAST(REPLACE(KeyId, 'Size', '') AS INT) > 7

UPDATE #Temp SET [SizeId]=ltrim([SizeId]);
UPDATE #Temp SET [SizeId]=rtrim([SizeId]);

SELECT * 
INTO {0}
FROM #Temp PIVOT(MAX(SizeId) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7)) AS A ORDER BY SType";
            // size_table is written before the detail batch, and its batch uses only @id.
            db.Execute(string.Format(strSql, size_table), new { id = id });

            // This ranking uses the size row id d.id, not the code, because #Temp1 matches
            // g.SizeId to f.id. Ranks above 7 are relabelled Size7 rather than deleted, so lines
            // in later sizes survive the inner join. The PIVOT list stops at Size6, so rows tagged
            // Size7 reach the print only through total. For example, a total of 10 with 8 in Size1
            // to Size6 gives Size7 2. The totals subquery matches discount and s_price with a
            // NULL-safe test, so lines whose price fields are NULL still pick up their sums.
            strSql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_outdepot a
	INNER JOIN u_outdepotstyle b ON a.id=b.code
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

UPDATE #Temp SET KeyId = 'Size7' WHERE CAST(REPLACE(KeyId, 'Size', '') AS INT) > 7 

IF OBJECT_ID('tempdb..#temp_seat')<>0 DROP TABLE #temp_seat
SELECT d1.style_id,d1.color_id,d2.seatid 
INTO #temp_seat
FROM u_outdepot AS a
LEFT JOIN u_outdepotsub AS b ON a.id = b.code
LEFT JOIN b_clothing AS d1 ON b.clothing_id = d1.id
LEFT JOIN view_depot_clothing_seat AS c1 ON a.depot_id = c1.depot_id AND b.clothing_id = c1.clothing_id
LEFT JOIN b_seat AS d2 ON c1.seat_id = d2.id
WHERE a.id = @BillID
GROUP BY d1.style_id,d1.color_id,d2.seatid

SELECT d.styleid,d.s_name,d.helpid,
       d.st_sup_stycode AS 供应商款式编号,
       d.st_sup_styprice AS 供应商款式吊牌价,
       d.st_sup_stydis AS 供应商供货折扣,
       d.st_sup_stycard AS 供应商包装卡片,
       e.colorid,e.colorname,d.j_cost,d.j_price,
       d.x_price,b.discount,b.s_price,b.nums,g.KeyId,i.seatid
INTO #Temp1
FROM dbo.u_outdepotsub b
INNER JOIN dbo.b_clothing c ON b.clothing_id=c.id
INNER JOIN dbo.b_style AS d ON c.style_id=d.id
INNER JOIN dbo.b_color AS e ON c.color_id=e.id
INNER JOIN dbo.b_size AS f ON c.size_id=f.id
INNER JOIN #Temp AS g ON g.SType=d.rptsizegrp_id AND g.SizeId=f.id
LEFT JOIN (
    SELECT a.style_id,a.color_id,
    STUFF((SELECT ','+seatid 
        FROM #temp_seat t1 
        WHERE t1.style_id = a.style_id AND t1.color_id = a.color_id FOR XML PATH('')),1,1,'') AS seatid
    FROM #temp_seat AS a 
    GROUP BY a.style_id,a.color_id
) AS i ON i.style_id = d.id AND i.color_id = e.id
WHERE ISNULL(b.nums,0)!=0 AND b.code = @BillID;

WITH sub AS
(
    SELECT a.*,b.jcsums,b.jpsums,b.xpsums,b.spsums,b.total
	FROM #Temp1 AS a 
	INNER JOIN
	(
		SELECT styleid,a.colorid,a.discount,a.s_price,SUM(a.nums*a.j_cost) AS jcsums,SUM(a.nums*a.j_price) AS jpsums,SUM(a.nums*a.x_price) AS xpsums,SUM(a.nums*a.s_price) AS spsums, SUM(a.nums) AS total
		FROM #Temp1 a
		GROUP BY a.styleid,a.colorid,a.discount,a.s_price
	) AS b ON a.styleid = b.styleid AND a.colorid = b.colorid
		AND (a.discount = b.discount OR (a.discount IS NULL AND b.discount IS NULL))
		AND (a.s_price = b.s_price OR (a.s_price IS NULL AND b.s_price IS NULL))
)
SELECT ROW_NUMBER() OVER(ORDER BY a.seatid,a.styleid,colorid) AS system_xuhao,a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,
       a.供应商款式编号,a.供应商款式吊牌价,a.供应商供货折扣,a.供应商包装卡片,
       a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额,Size1,Size2,Size3,Size4,Size5,Size6,total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)) AS Size7,total AS 小计,a.seatid AS 仓位
into {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6)) AS A 
ORDER BY a.seatid,a.styleid,colorid

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            // Only @id is passed, and {0} names both the created table and its clustered index
            // target.
            db.Execute(string.Format(strSql, sub_table), new { id = id });

            // This layout names its unit cost column 成本, so both 成本 and 成本金额 are passed with 0
            // alongside the header jesums.
            if (byviewcost == false)
            {
                db.Update(main_table, new { jesums = 0 });
                db.Update(sub_table, new { 成本 = 0, 成本金额 = 0 });
            }
            // Zeroes xesums in the header and the original, current and settlement amounts in the
            // detail.
            if (byviewpirce == false)
            {
                db.Update(main_table, new { xesums = 0 });
                db.Update(sub_table, new { 原价金额 = 0, 现价金额 = 0, 结算金额 = 0 });
            }
        }

        /// <summary>
        /// 出仓单,款式模式,[Size1-Size10]
        /// </summary>
        public void GetPrintOutdepotRisesTenSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // Style mode with ten size columns. It has the same three-table flow as the
            // seven-column style method.
            string strSql = GetPrintOutdepotMainSql();
            db.Execute(string.Format(strSql, main_table), new { id = id, company = company ?? string.Empty });

            // The same ranking as the seven-column header, but ranks above 10 are deleted and
            // PIVOT spreads each group's codes over Size1 to Size10.
            strSql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_outdepot a
	INNER JOIN u_outdepotstyle b ON a.id=b.code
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

DELETE A FROM #Temp AS A WHERE CAST(REPLACE(KeyId, 'Size', '') AS INT) > 10

UPDATE #Temp SET [SizeId]=ltrim([SizeId]);
UPDATE #Temp SET [SizeId]=rtrim([SizeId]);

SELECT * 
INTO {0}
FROM #Temp PIVOT(MAX(SizeId) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,Size10)) AS A ORDER BY SType";
            // size_table is written first, and its batch uses only @id.
            db.Execute(string.Format(strSql, size_table), new { id = id });

            // The inner join to #Temp drops any line whose style has no u_outdepotstyle row. Those
            // quantities are left out of the size columns and also out of total and the amounts,
            // because both come from #Temp1. Sizes ranking above 10 are numbered Size10, and Size10
            // is total minus Size1 to Size9, so it holds the tenth size and every later one. For
            // example, total 20 with 18 in Size1 to Size9 gives 2. Unit cost and original and current
            // prices come from b_style, while discount and settlement price come from the line.
            // The amounts per colour, discount and settlement price are joined in before PIVOT,
            // because PIVOT groups by every column it does not pivot.
            strSql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_outdepot a
	INNER JOIN u_outdepotstyle b ON a.id=b.code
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

UPDATE #Temp SET KeyId = 'Size10' WHERE CAST(REPLACE(KeyId, 'Size', '') AS INT) > 10 

IF OBJECT_ID('tempdb..#temp_seat')<>0 DROP TABLE #temp_seat
SELECT d1.style_id,d1.color_id,d2.seatid 
INTO #temp_seat
FROM u_outdepot AS a
LEFT JOIN u_outdepotsub AS b ON a.id = b.code
LEFT JOIN b_clothing AS d1 ON b.clothing_id = d1.id
LEFT JOIN view_depot_clothing_seat AS c1 ON a.depot_id = c1.depot_id AND b.clothing_id = c1.clothing_id
LEFT JOIN b_seat AS d2 ON c1.seat_id = d2.id
WHERE a.id = @BillID
GROUP BY d1.style_id,d1.color_id,d2.seatid

SELECT d.styleid,d.s_name,d.helpid,
       d.st_sup_stycode AS 供应商款式编号,
       d.st_sup_styprice AS 供应商款式吊牌价,
       d.st_sup_stydis AS 供应商供货折扣,
       d.st_sup_stycard AS 供应商包装卡片,
       e.colorid,e.colorname,d.j_cost, d.j_price,d.x_price,
       b.discount,b.s_price,b.nums,g.KeyId,i.seatid
INTO #Temp1
FROM dbo.u_outdepotsub b
INNER JOIN dbo.b_clothing c ON b.clothing_id=c.id
INNER JOIN dbo.b_style AS d ON c.style_id=d.id
INNER JOIN dbo.b_color AS e ON c.color_id=e.id
INNER JOIN dbo.b_size AS f ON c.size_id=f.id
INNER JOIN #Temp AS g ON g.SType=d.rptsizegrp_id AND g.SizeId=f.id
LEFT JOIN (
    SELECT a.style_id,a.color_id,
    STUFF((SELECT ','+seatid 
        FROM #temp_seat t1 
        WHERE t1.style_id = a.style_id AND t1.color_id = a.color_id FOR XML PATH('')),1,1,'') AS seatid
    FROM #temp_seat AS a 
    GROUP BY a.style_id,a.color_id
) AS i ON i.style_id = d.id AND i.color_id = e.id
WHERE ISNULL(b.nums,0)!=0 AND b.code = @BillID;

WITH sub AS
(
    SELECT a.*,b.jcsums,b.jpsums,b.xpsums,b.spsums,b.total
	FROM #Temp1 AS a 
	INNER JOIN
	(
		SELECT styleid,a.colorid,a.discount,a.s_price,SUM(a.nums*a.j_cost) AS jcsums,SUM(a.nums*a.j_price) AS jpsums,SUM(a.nums*a.x_price) AS xpsums,SUM(a.nums*a.s_price) AS spsums, SUM(a.nums) AS total
		FROM #Temp1 a
		GROUP BY a.styleid,a.colorid,a.discount,a.s_price
	) AS b ON a.styleid = b.styleid AND a.colorid = b.colorid
		AND (a.discount = b.discount OR (a.discount IS NULL AND b.discount IS NULL))
		AND (a.s_price = b.s_price OR (a.s_price IS NULL AND b.s_price IS NULL))
)
SELECT ROW_NUMBER() OVER(ORDER BY a.seatid,a.styleid,colorid) AS system_xuhao,a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,
       a.供应商款式编号,a.供应商款式吊牌价,a.供应商供货折扣,a.供应商包装卡片,
       a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额,Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)+ISNULL(Size7,0)+ISNULL(Size8,0)+ISNULL(Size9,0)) AS Size10,total AS 小计,a.seatid AS 仓位
INTO {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9)) AS A 
ORDER BY a.seatid,a.styleid,colorid

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            // Writes sub_table and its clustered index on system_xuhao.
            db.Execute(string.Format(strSql, sub_table), new { id = id });

            // Hides unit cost 成本 and 成本金额 in the detail and jesums in the header.
            if (byviewcost == false)
            {
                db.Update(main_table, new { jesums = 0 });
                db.Update(sub_table, new { 成本 = 0, 成本金额 = 0 });
            }
            // Hides xesums and the three detail amount columns.
            if (byviewpirce == false)
            {
                db.Update(main_table, new { xesums = 0 });
                db.Update(sub_table, new { 原价金额 = 0, 现价金额 = 0, 结算金额 = 0 });
            }
        }

        /// <summary>
        /// 出仓单,款式模式,[Size1-Size15]
        /// </summary>
        public void GetPrintOutdepotRisesTenFveSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // Style mode with fifteen size columns. It has the same three-table flow, with the
            // last column again taken as the remainder.
            string strSql = GetPrintOutdepotMainSql();
            db.Execute(string.Format(strSql, main_table), new { id = id, company = company ?? string.Empty });

            // Ranks above 15 are deleted, and PIVOT spreads each report size group's trimmed codes
            // over Size1 to Size15.
            strSql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_outdepot a
	INNER JOIN u_outdepotstyle b ON a.id=b.code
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
            db.Execute(string.Format(strSql, size_table), new { id = id });

            // Ranks above 15 are relabelled Size15. PIVOT covers Size1 to Size14, and Size15 is
            // the total minus those fourteen. For example, a total of 40 with 37 in Size1 to
            // Size14 gives 3.
            strSql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_outdepot a
	INNER JOIN u_outdepotstyle b ON a.id=b.code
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

IF OBJECT_ID('tempdb..#temp_seat')<>0 DROP TABLE #temp_seat
SELECT d1.style_id,d1.color_id,d2.seatid 
INTO #temp_seat
FROM u_outdepot AS a
LEFT JOIN u_outdepotsub AS b ON a.id = b.code
LEFT JOIN b_clothing AS d1 ON b.clothing_id = d1.id
LEFT JOIN view_depot_clothing_seat AS c1 ON a.depot_id = c1.depot_id AND b.clothing_id = c1.clothing_id
LEFT JOIN b_seat AS d2 ON c1.seat_id = d2.id
WHERE a.id = @BillID
GROUP BY d1.style_id,d1.color_id,d2.seatid

SELECT d.styleid,d.s_name,d.helpid,
       d.st_sup_stycode AS 供应商款式编号,
       d.st_sup_styprice AS 供应商款式吊牌价,
       d.st_sup_stydis AS 供应商供货折扣,
       d.st_sup_stycard AS 供应商包装卡片,
       e.colorid,e.colorname,d.j_cost, d.j_price,
       d.x_price,b.discount,b.s_price,b.nums,g.KeyId,i.seatid
INTO #Temp1
FROM dbo.u_outdepotsub b
INNER JOIN dbo.b_clothing c ON b.clothing_id=c.id
INNER JOIN dbo.b_style AS d ON c.style_id=d.id
INNER JOIN dbo.b_color AS e ON c.color_id=e.id
INNER JOIN dbo.b_size AS f ON c.size_id=f.id
INNER JOIN #Temp AS g ON g.SType=d.rptsizegrp_id AND g.SizeId=f.id
LEFT JOIN (
    SELECT a.style_id,a.color_id,
    STUFF((SELECT ','+seatid 
        FROM #temp_seat t1 
        WHERE t1.style_id = a.style_id AND t1.color_id = a.color_id FOR XML PATH('')),1,1,'') AS seatid
    FROM #temp_seat AS a 
    GROUP BY a.style_id,a.color_id
) AS i ON i.style_id = d.id AND i.color_id = e.id
WHERE ISNULL(b.nums,0)!=0 AND b.code = @BillID;

WITH sub AS
(
    SELECT a.*,b.jcsums,b.jpsums,b.xpsums,b.spsums,b.total
	FROM #Temp1 AS a 
	INNER JOIN
	(
		SELECT styleid,a.colorid,a.discount,a.s_price,SUM(a.nums*a.j_cost) AS jcsums,SUM(a.nums*a.j_price) AS jpsums,SUM(a.nums*a.x_price) AS xpsums,SUM(a.nums*a.s_price) AS spsums, SUM(a.nums) AS total
		FROM #Temp1 a
		GROUP BY a.styleid,a.colorid,a.discount,a.s_price
	) AS b ON a.styleid = b.styleid AND a.colorid = b.colorid
		AND (a.discount = b.discount OR (a.discount IS NULL AND b.discount IS NULL))
		AND (a.s_price = b.s_price OR (a.s_price IS NULL AND b.s_price IS NULL))
)
SELECT ROW_NUMBER() OVER(ORDER BY a.seatid,a.styleid,colorid) AS system_xuhao,a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,
       a.供应商款式编号,a.供应商款式吊牌价,a.供应商供货折扣,a.供应商包装卡片,
       a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额,Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,Size10,Size11,Size12,Size13,Size14,total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)+ISNULL(Size7,0)+ISNULL(Size8,0)+ISNULL(Size9,0)+ISNULL(Size10,0)+ISNULL(Size11,0)+ISNULL(Size12,0)+ISNULL(Size13,0)+ISNULL(Size14,0)) AS Size15,total AS 小计,a.seatid AS 仓位
into {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,Size10,Size11,Size12,Size13,Size14)) AS A 
ORDER BY a.seatid,a.styleid,colorid

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            // Only @id is passed to the detail batch.
            db.Execute(string.Format(strSql, sub_table), new { id = id });

            // Hides 成本, 成本金额 and the header jesums.
            if (byviewcost == false)
            {
                db.Update(main_table, new { jesums = 0 });
                db.Update(sub_table, new { 成本 = 0, 成本金额 = 0 });
            }
            // Hides xesums and the three detail amount columns.
            if (byviewpirce == false)
            {
                db.Update(main_table, new { xesums = 0 });
                db.Update(sub_table, new { 原价金额 = 0, 现价金额 = 0, 结算金额 = 0 });
            }
        }
        #endregion
        #region 出仓单,款式汇总,sql语句数据源
        /// <summary>
        /// 出仓单,按款式汇总
        /// </summary>
        public void GetPrintOutdepotByStyleTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // Style summary layout. It reuses the shared detail front part but collapses colours
            // and sizes into one row per style, seat, price set and remark.
            string strSql = GetPrintOutdepotMainSql();
            db.Execute(string.Format(strSql, main_table), new { id = id, company = company ?? string.Empty });

            // The appended SELECT reads #Temp1, which this front part fills.
            strSql = GetPrintOutdepotSubSql();

            // The supplier fields are wrapped in MAX because they are not in GROUP BY. Amounts are
            // recomputed as the sum of quantity times a price that is itself grouped. Two colours
            // of 3 and 5 pieces at 结算价 80 give 数量 8 and 结算金额 640. A style sold at two settlement
            // prices, or with two different remarks, gives two rows.
            strSql += @"
SELECT ROW_NUMBER() OVER(ORDER BY 仓位,款式编号) AS system_xuhao,款式编号,款式名称,助记码,
       MAX(供应商款式编号) AS 供应商款式编号,
       MAX(供应商款式吊牌价) AS 供应商款式吊牌价,
       MAX(供应商供货折扣) AS 供应商供货折扣,
       MAX(供应商包装卡片) AS 供应商包装卡片,
       SUM(数量) AS 数量,结算价,SUM(数量*结算价) AS 结算金额,成本价,SUM(数量*成本价) AS 成本金额,
       款式计划成本价,SUM(数量*款式计划成本价) AS 款式计划成本金额,备注,仓位
INTO {0}
FROM #Temp1 
GROUP BY 款式编号,款式名称,助记码,结算价,成本价,款式计划成本价,备注,仓位
ORDER BY 仓位,款式编号

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            // The detail table and its index on system_xuhao are written in one batch using only
            // @id.
            db.Execute(string.Format(strSql, sub_table), new { id = id });

            // This layout carries unit costs, so cost hiding covers both the cost prices and their
            // amounts.
            if (byviewcost == false)
            {
                db.Update(main_table, new { jesums = 0 });
                // Passes 成本价, 款式计划成本价 and their two amount columns with 0.
                db.Update(sub_table, new { 成本金额 = 0, 成本价 = 0, 款式计划成本价 = 0, 款式计划成本金额 = 0 });
            }
            // Price hiding here covers the settlement price and amount, the only price columns
            // this layout carries.
            if (byviewpirce == false)
            {
                db.Update(main_table, new { xesums = 0 });
                db.Update(sub_table, new { 结算价 = 0, 结算金额 = 0 });
            }
        }
        #endregion
    }
}
