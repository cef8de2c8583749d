/*
 * Builds print-ready SQL Server tables for one outindentchk bill by running SQL batches through
 * the DbFactory cast of the given DbBase. Each public method first copies the bill header, its two
 * depots and the company string into main_table, then writes the bill lines, pivoted by size, into
 * sub_table. The Rises variants also write size_table, which holds size codes per report size
 * group. The seven and ten variants differ only in how many size columns they emit, and their last
 * column collects all remaining quantity. The cost and price flags zero columns in the finished
 * tables, so those updates must run last.
 */
using Cloud.Public;

namespace RENVAREX.Print.DataAccess
{
    /// <summary>
    /// Holds no state. Each call works only on the tables named in its arguments and on the temp
    /// tables its batches create.
    /// </summary>
    public class DAOutIndentChk
    {
        private string GetPrintOutIndentChkMainSql(string company)
        {
            // Both depot joins are inner joins, so a header whose setdepot_id or depot_id has no
            // b_depot row writes no row into the target table.
            string mainSql = @"SELECT  '" + (company ?? "").Replace("'", "''") + @"' AS company,a.* ,
                                    b.depotid AS setdepotid ,
                                    b.s_name AS setdepot_name ,
                                    c.depotid ,
                                    c.s_name AS depot_name,c.st_container_type
                           into {0}
                           FROM    dbo.u_outindentchk a
                                   INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
                                   INNER JOIN dbo.b_depot c ON a.depot_id = c.id
                           where a.id=@id";
            return mainSql;
        }

        /// <summary>
        /// Returns the shared start of the SevenSize and TenSize batches. Callers append their
        /// pivot SELECT to this same string, so it runs in one Execute together with the temp
        /// tables it reads.
        /// </summary>
        private string GetPrintOutIndentChkSubSql()
        {
            string subSql = @"IF OBJECT_ID('tempdb..#TempSize')<>0 DROP TABLE #TempSize;	   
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
	FROM dbo.u_outindentchksub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	WHERE a.code = @BillID
	GROUP BY b.size_id
) AS b ON sub.id =  b.size_id
ORDER BY sub.showorder

SELECT  b.styleid AS 款式编号,
        b.s_name AS 款式名称,
        b.helpid AS 助记码,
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
        CASE WHEN e.KeyID IS NOT NULL THEN e.KeyID ELSE 11 END AS KeyID
INTO #Temp1
FROM    dbo.u_outindentchksub a
        LEFT JOIN b_clothing f on a.clothing_id=f.id
        LEFT JOIN dbo.b_style b ON f.style_id = b.id
        LEFT JOIN dbo.b_color c ON f.color_id = c.id
        LEFT JOIN dbo.b_size d ON f.size_id = d.id
        LEFT JOIN dbo.#TempSize AS e ON e.sizeid = d.sizeid
WHERE ISNULL(a.nums,0)!=0 AND a.code=@BillID";
            return subSql;
        }

        /// <summary>
        /// Writes the header to main_table and one row per style, colour and price set to
        /// sub_table, with size names and codes for positions 1 to 7 and quantities in size1 to
        /// size7. Both table names must not exist yet, because SELECT INTO creates them.
        /// </summary>
        public void GetPrintOutIndentChkSevenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // The header is built first, and the flag updates at the end also write to main_table.
            string mainSql = GetPrintOutIndentChkMainSql(company);
            ((DbFactory)db).Execute(string.Format(mainSql, main_table), new { id = id });

            // Rows are grouped on every price column too, so one style and colour sold at two
            // discounts prints as two rows. size1 to size6 use ELSE null, so an empty size prints
            // blank. size7 is the total minus sizes 1 to 6 with ELSE 0, so it also holds positions
            // 8 and up and KeyID 11. With 10 pieces at positions 1:3, 2:2 and 9:5, size7 = 10 − 3
            // − 2 = 5, yet 尺码7 names only the seventh size.
            string subSql = GetPrintOutIndentChkSubSql();
            subSql += @"
SELECT A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价, A.原价,A.现价,A.折扣,A.结算价,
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
GROUP BY A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价, A.原价,A.现价,A.折扣,A.结算价";
            ((DbFactory)db).Execute(string.Format(subSql, sub_table), new { id = id });

            // When byviewcost is false, cost is zeroed after both tables exist: j_cost in the
            // header, and 成本价 and 成本金额 in the lines.
            if (!byviewcost)
            {
                ((DbFactory)db).Update(main_table, new { j_cost = 0 }, null);
                ((DbFactory)db).Update(sub_table, new { 成本价 = 0, 成本金额 = 0 }, null);
            }
            // When byviewpirce is false, the header's j_price and the lines' 原价, 原价金额 and 结算金额 are
            // zeroed. 现价, 现价金额 and 结算价 keep their values.
            if (!byviewpirce)
            {
                ((DbFactory)db).Update(main_table, new { j_price = 0 }, null);
                ((DbFactory)db).Update(sub_table, new { 原价 = 0, 原价金额 = 0, 结算金额 = 0 }, null);
            }
        }

        /// <summary>
        /// Same flow as the seven-size method with ten positions. size1 to size9 are summed per
        /// position, and size10 takes the rest of the total.
        /// </summary>
        public void GetPrintOutIndentChkTenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // The header step is the same as in the seven-size method, and main_table must not
            // exist yet.
            string mainSql = GetPrintOutIndentChkMainSql(company);
            ((DbFactory)db).Execute(string.Format(mainSql, main_table), new { id = id });

            string subSql = GetPrintOutIndentChkSubSql();
            // size10 subtracts only positions 1 to 9 from the total. With 12 pieces, 4 at position
            // 3 and 8 at positions 10 and 11, size10 = 12 − 4 = 8, KeyID 11 rows included. 尺码10
            // and 尺码编号10 show only the tenth size.
            subSql += @"
SELECT  A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,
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
GROUP BY A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价";
            ((DbFactory)db).Execute(string.Format(subSql, sub_table), new { id = id });

            // Zeroes the same cost columns as the seven-size method. The names match because both
            // line tables come from the same #Temp1 aliases.
            if (!byviewcost)
            {
                ((DbFactory)db).Update(main_table, new { j_cost = 0 }, null);
                ((DbFactory)db).Update(sub_table, new { 成本价 = 0, 成本金额 = 0 }, null);
            }
            // The same price columns are zeroed here, and 现价 and 结算价 stay untouched.
            if (!byviewpirce)
            {
                ((DbFactory)db).Update(main_table, new { j_price = 0 }, null);
                ((DbFactory)db).Update(sub_table, new { 原价 = 0, 原价金额 = 0, 结算金额 = 0 }, null);
            }
        }

        /// <summary>
        /// Cost, original and current prices come from b_style, while discount and settlement price
        /// come from the bill line. Amounts and 小计 are summed per style, colour, discount and
        /// settlement price before the pivot, so each output row carries only its own total.
        /// </summary>
        public void GetPrintOutIndentChkRisesSevenSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // The header is built exactly as in the non-Rises methods, before size_table and
            // sub_table.
            string mainSql = GetPrintOutIndentChkMainSql(company);
            ((DbFactory)db).Execute(string.Format(mainSql, main_table), new { id = id });

            // Builds size_table with one row per report size group (rptsizegrp_id) of the styles
            // listed for the bill in u_outindentchkstyle. Each row holds that group's size codes
            // in Size1 to Size7, ordered by showorder. KeyId is text, so the cut compares the
            // number after 'Size'; as strings, 'Size10' would sort before 'Size7'. Codes are
            // trimmed before the pivot, and a group with fewer than seven sizes gets nulls in the
            // unused columns.
            string subSql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_outindentchk a
	INNER JOIN u_outindentchkstyle b ON a.id=b.code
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
            ((DbFactory)db).Execute(string.Format(subSql, size_table), new { id = id });


            // This batch rebuilds #Temp keyed on b_size.id instead of the size code, because the
            // line join below matches on f.id. Positions past Size7 are numbered Size7, so those
            // lines count in Size7 and in every quantity and amount. Lines whose size is not in the
            // style's report group drop out through the inner join.
            subSql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_outindentchk a
	INNER JOIN u_outindentchkstyle b ON a.id=b.code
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

SELECT d.styleid,d.s_name,d.helpid,e.colorid,e.colorname,d.j_cost, d.j_price,d.x_price,b.discount,b.s_price,b.nums,g.KeyId
INTO #Temp1
FROM dbo.u_outindentchksub b
INNER JOIN dbo.b_clothing c ON b.clothing_id=c.id
INNER JOIN dbo.b_style AS d ON c.style_id=d.id
INNER JOIN dbo.b_color AS e ON c.color_id=e.id
INNER JOIN dbo.b_size AS f ON c.size_id=f.id
INNER JOIN #Temp AS g ON g.SType=d.rptsizegrp_id AND g.SizeId=f.id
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
	) AS b ON a.styleid = b.styleid AND a.colorid = b.colorid AND (a.discount = b.discount OR (a.discount IS NULL AND b.discount IS NULL)) AND (a.s_price = b.s_price OR (a.s_price IS NULL AND b.s_price IS NULL))
)
SELECT a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额,Size1,Size2,Size3,Size4,Size5,Size6,total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)) AS Size7,total AS 小计
into {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6)) AS A 
ORDER BY styleid,colorid";
            ((DbFactory)db).Execute(string.Format(subSql, sub_table), new { id = id });


            // The Rises line table names its unit cost column 成本 rather than 成本价, so this update
            // names different columns from the non-Rises methods.
            if (!byviewcost)
            {
                ((DbFactory)db).Update(main_table, new { j_cost = 0 }, null);
                ((DbFactory)db).Update(sub_table, new { 成本 = 0, 成本金额 = 0 }, null);
            }
            // 结算金额 is zeroed together with the original-price columns, while 现价金额 keeps its summed
            // value.
            if (!byviewpirce)
            {
                ((DbFactory)db).Update(main_table, new { j_price = 0 }, null);
                ((DbFactory)db).Update(sub_table, new { 原价 = 0, 原价金额 = 0, 结算金额 = 0 }, null);
            }
        }

        /// <summary>
        /// Ten-position version of the Rises seven-size method. size_table keeps up to ten size
        /// codes per group, and the line table pivots Size1 to Size9 and derives Size10 from the
        /// total.
        /// </summary>
        public void GetPrintOutIndentChkRisesTenSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // The header again goes first. Every table this method creates must not already exist,
            // because each batch uses SELECT INTO.
            string mainSql = GetPrintOutIndentChkMainSql(company);
            ((DbFactory)db).Execute(string.Format(mainSql, main_table), new { id = id });

            // Same as the seven-size size_table batch, except it cuts positions above 10, so the
            // pivot fills Size1 to Size10. The numeric cast matters here too, since a text
            // comparison of 'Size9' with 'Size10' would give the wrong order.
            string subSql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_outindentchk a
	INNER JOIN u_outindentchkstyle b ON a.id=b.code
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
            ((DbFactory)db).Execute(string.Format(subSql,size_table), new { id = id });


            // Size10 is total minus Size1..Size9, so it holds the tenth size and every later one.
            // With a total of 12 and 5 + 4 across Size1..Size9, Size10 = 3.
            subSql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_outindentchk a
	INNER JOIN u_outindentchkstyle b ON a.id=b.code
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

SELECT d.styleid,d.s_name,d.helpid,e.colorid,e.colorname,d.j_cost, d.j_price,d.x_price,b.discount,b.s_price,b.nums,g.KeyId
INTO #Temp1
FROM dbo.u_outindentchksub b
INNER JOIN dbo.b_clothing c ON b.clothing_id=c.id
INNER JOIN dbo.b_style AS d ON c.style_id=d.id
INNER JOIN dbo.b_color AS e ON c.color_id=e.id
INNER JOIN dbo.b_size AS f ON c.size_id=f.id
INNER JOIN #Temp AS g ON g.SType=d.rptsizegrp_id AND g.SizeId=f.id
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
	) AS b ON a.styleid = b.styleid AND a.colorid = b.colorid AND (a.discount = b.discount OR (a.discount IS NULL AND b.discount IS NULL)) AND (a.s_price = b.s_price OR (a.s_price IS NULL AND b.s_price IS NULL))
)
SELECT a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额,Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)+ISNULL(Size7,0)+ISNULL(Size8,0)+ISNULL(Size9,0)) AS Size10,total AS 小计
into {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9)) AS A 
ORDER BY styleid,colorid";
            ((DbFactory)db).Execute(string.Format(subSql, sub_table), new { id = id });
            // Cost is zeroed only after the line batch has created sub_table, because the Update
            // targets that table by name.
            if (!byviewcost)
            {
                ((DbFactory)db).Update(main_table, new { j_cost = 0 }, null);
                ((DbFactory)db).Update(sub_table, new { 成本 = 0, 成本金额 = 0 }, null);
            }
            // Price zeroing mirrors the seven-size Rises method and uses the same column names,
            // since both batches alias their columns identically.
            if (!byviewpirce)
            {
                ((DbFactory)db).Update(main_table, new { j_price = 0 }, null);
                ((DbFactory)db).Update(sub_table, new { 原价 = 0, 原价金额 = 0, 结算金额 = 0 }, null);
            }
        }
    }
}
