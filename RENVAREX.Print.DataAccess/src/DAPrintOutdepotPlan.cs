/*
 * Builds print tables for one u_outdepotplan bill by running SQL Server batches through DbFactory.
 * Each public method first writes the header row into main_table with a shared query, then fills
 * sub_table (and, for the size-group methods, size_table) with detail lines. The seven-size,
 * ten-size and by-style methods append their final SELECT INTO to a shared batch that stages the
 * bill's sizes in #TempSize and its lines in #Temp1. The size-group methods instead number sizes
 * within each style's report size group in their own batches. Table names enter through
 * string.Format's {0} and the bill id through @id; afterwards the byviewcost and byviewpirce flags
 * lead to Update calls that set cost or price columns to 0.
 */
using System;
using System.Text;
using System.Data.Common;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Print.DataAccess
{
    /// <summary>
    /// Holds no state: every method takes the DbBase and the names of the tables it writes to. Each
    /// public method casts db to DbFactory, so a DbBase of another kind fails with
    /// InvalidCastException.
    /// </summary>
    public class DAPrintOutdepotPlan
    {
        /// <summary>
        /// Returns the header query with its INTO target left as {0}. The company text is embedded
        /// as a literal with each ' doubled, and null becomes an empty string. Because supplier,
        /// depot and the per-code totals of u_outdepotplansub are joined with inner joins, a plan
        /// missing any of them yields no header row. For example, a plan with lines of 2 at x_price
        /// 50 and 3 at x_price 40 gets sub_znums 5 and sub_xpsums 220.
        /// </summary>
        string GetPrintOutdepotPlanMainSql(string company)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine(@"
SELECT '" + (company ?? "").Replace("'", "''") + @"' AS company,a.* ,
       b.supplierid ,b.st_add as supplier_add,
       b.s_name AS supplier_name ,
       c.depotid ,
       c.s_name AS depot_name,c.st_add,c.st_lx_name,c.st_phone,c.st_container_type,
       d.sub_znums,d.sub_xpsums,d.sub_spsums
INTO {0}
FROM dbo.u_outdepotplan AS a
     INNER JOIN dbo.b_supplier b ON a.supplier_id = b.id
     INNER JOIN dbo.b_depot c ON a.depot_id = c.id
     INNER JOIN (
         SELECT t1.code,
                 SUM(t1.nums) AS sub_znums,
                 SUM(t1.x_price * t1.nums) AS sub_xpsums,
                 SUM(t1.s_price * t1.nums) AS sub_spsums
         FROM dbo.u_outdepotplansub AS t1 
         GROUP BY t1.code
     ) AS d ON d.code = a.id
WHERE a.id = @id");
            return sql.ToString();
        }
        /// <summary>
        /// Returns the shared staging batch, which callers extend with their own SELECT so that the
        /// temp tables are read in the same batch. The leading drops let the batch rerun on a
        /// connection that still holds these session temp tables, where SELECT INTO would otherwise
        /// fail because the table already exists.
        /// </summary>
        string GetPrintOutdepotPlanSubSql()
        {
            // #TempSize lists only the sizes used by this bill's lines, with KeyID counting from 1
            // under the ORDER BY on showorder, so sizes with showorder 3, 5 and 9 get KeyID 1, 2
            // and 3. In #Temp1, a line whose size has no #TempSize match gets KeyID 11, which
            // falls into the last size column of the layouts that subtract the named positions
            // from the total. Lines with zero or null nums are left out.
            string sql = @"IF OBJECT_ID('tempdb..#TempSize')<>0 DROP TABLE #TempSize;	   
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
	FROM dbo.u_outdepotplansub AS a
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
FROM    dbo.u_outdepotplansub a
        LEFT JOIN b_clothing f on a.clothing_id=f.id
        LEFT JOIN dbo.b_style b ON f.style_id = b.id
        LEFT JOIN dbo.b_color c ON f.color_id = c.id
        LEFT JOIN dbo.b_size d ON f.size_id = d.id
        LEFT JOIN dbo.#TempSize AS e ON e.sizeid = d.sizeid
WHERE ISNULL(a.nums,0)!=0 AND a.code=@BillID";
            return sql;
        }
        #region S3008_配货比例计划预定表
        /// <summary>
        /// Builds a seven-column size layout from the staged lines: one row per style, colour and
        /// price set, with KeyID 1 to 6 in size1 to size6 and size7 holding everything else.
        /// </summary>
        public void GetPrintOutdepotPlanSevenSizeTable(DbBase db,string main_table,string sub_table,string id,string company,bool byviewcost,bool byviewpirce)
        {
            // The header is built first and on its own; the sub batch does not read it.
            string sql = GetPrintOutdepotPlanMainSql(company);
            ((DbFactory)db).Execute(string.Format(sql, main_table), new { id });

            sql = GetPrintOutdepotPlanSubSql();
            // 尺码1 to 尺码7 and 尺码编号1 to 7 repeat the bill-wide size name and id for each KeyID on
            // every row; MAX yields a single value, or NULL when no size has that KeyID. size1 to
            // size6 use ELSE null, so a size with no quantity comes out empty rather than 0. The
            // subtracted sums use ELSE 0 because a SUM over only NULLs is NULL and would make
            // size7 NULL. Example: 4 at KeyID 2, 1 at KeyID 7 and 2 at KeyID 8 give size2 4, size7
            // 3 and 小计 7.
            sql += @"
SELECT  A.款式编号, A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价, A.原价,A.现价,A.折扣,A.结算价,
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
GROUP BY A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价";
            ((DbFactory)db).Execute(string.Format(sql, sub_table), new { id });
            // These Update calls must follow the Execute that creates the tables. main_table gets
            // j_sums and sub_table its cost columns set to 0.
            if (!byviewcost)
            {
                ((DbFactory)db).Update(main_table, new { j_sums = 0 });
                ((DbFactory)db).Update(sub_table, new { 成本金额 = 0, 成本价 = 0 });
            }
            // The price flag is checked independently of the cost flag, so a single call can zero
            // both groups.
            if (!byviewpirce)
            {
                ((DbFactory)db).Update(main_table, new { x_sums = 0 });
                ((DbFactory)db).Update(sub_table, new { 原价金额 = 0, 现价金额 = 0, 结算价 = 0 });
            }
        }
        /// <summary>
        /// Same as the seven-column layout but with ten positions: size1 to size9 take KeyID 1 to
        /// 9, and size10 is the remainder of 小计, including any KeyID 11 lines.
        /// </summary>
        public void GetPrintOutdepotPlanTenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            string sql = GetPrintOutdepotPlanMainSql(company);
            ((DbFactory)db).Execute(string.Format(sql, main_table), new { id });

            sql = GetPrintOutdepotPlanSubSql();
            // With sizes at KeyID 1 to 12, a row holding 1 at KeyID 10 and 2 at KeyID 12 gets
            // size10 3, while 尺码10 names only the tenth size; headings stop at KeyID 10.
            sql += @"
SELECT A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,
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
            ((DbFactory)db).Execute(string.Format(sql, sub_table), new { id });
            if (!byviewcost)
            {
                ((DbFactory)db).Update(main_table, new { j_sums = 0 });
                ((DbFactory)db).Update(sub_table, new { 成本金额 = 0, 成本价 = 0 });
            }
            if (!byviewpirce)
            {
                ((DbFactory)db).Update(main_table, new { x_sums = 0 });
                ((DbFactory)db).Update(sub_table, new { 原价金额 = 0, 现价金额 = 0, 结算价 = 0 });
            }
        }
        /// <summary>
        /// Places sizes by each style's report size group (rptsizegrp_id) rather than by the sizes
        /// the bill uses. size_table gets one heading row per group, and sub_table gets one row per
        /// style, colour, discount and settlement price, with quantities placed by the size's
        /// position in its group. Only styles listed in u_outdepotplanstyle for the bill contribute
        /// groups.
        /// </summary>
        public void GetPrintOutdepotPlanRisesSevenSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            string sql = GetPrintOutdepotPlanMainSql(company);
            ((DbFactory)db).Execute(string.Format(sql, main_table), new { id });

            // Positions are numbered per group by showorder, so a group with five sizes gets Size1
            // to Size5 and, after the pivot, NULL in Size6 and Size7. The number is cast back to
            // INT before comparing because, as text, '10' sorts before '7'. Positions above 7 are
            // deleted, so size_table carries at most seven headings per group. The trims strip
            // spaces around sizeid before the pivot.
            sql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_outdepotplan a
	INNER JOIN u_outdepotplanstyle b ON a.id=b.code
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
            ((DbFactory)db).Execute(string.Format(sql, size_table), new { id });

            // This batch rebuilds #Temp with b_size.id instead of sizeid so that sub lines can
            // join on c.size_id. It renames positions above 7 to Size7 rather than deleting them,
            // so those lines stay in the totals. The inner joins drop lines whose size is not in
            // their style's report group, or whose style, colour or size row is missing. The
            // discount and s_price join conditions also match when both sides are NULL, which
            // plain = would not.
            sql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_outdepotplan a
	INNER JOIN u_outdepotplanstyle b ON a.id=b.code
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
FROM dbo.u_outdepotplansub b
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
	) AS b ON a.styleid = b.styleid AND a.colorid = b.colorid
		AND (a.discount = b.discount OR (a.discount IS NULL AND b.discount IS NULL))
		AND (a.s_price = b.s_price OR (a.s_price IS NULL AND b.s_price IS NULL))
)
SELECT a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额,Size1,Size2,Size3,Size4,Size5,Size6,total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)) AS Size7,total AS 小计
into {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6)) AS A 
ORDER BY styleid,colorid";
            ((DbFactory)db).Execute(string.Format(sql, sub_table), new { id });
            // Totals per style, colour, discount and settlement price are computed before the
            // pivot. PIVOT groups by every non-pivoted column, and equal totals keep each of them on
            // one row. Size7 is the total minus Size1 to Size6, so it holds the seventh position and
            // every later one, which #Temp numbers Size7.
            if (!byviewcost)
            {
                ((DbFactory)db).Update(main_table, new { j_sums = 0 });
                ((DbFactory)db).Update(sub_table, new { 成本金额 = 0,成本 = 0 });
            }
            if (!byviewpirce)
            {
                ((DbFactory)db).Update(main_table, new { x_sums = 0 });
                ((DbFactory)db).Update(sub_table, new { 原价金额 = 0, 现价金额 = 0, 结算价= 0 });
            }
        }
        /// <summary>
        /// Ten-position version of the size-group layout. Positions above 10 get no heading and
        /// count in Size10, the total minus Size1 to Size9.
        /// </summary>
        public void GetPrintOutdepotPlanRisesTenSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id,string company, bool byviewcost, bool byviewpirce)
        {
            string sql = GetPrintOutdepotPlanMainSql(company);
            ((DbFactory)db).Execute(string.Format(sql, main_table), new { id });

            // Uses the same group numbering as the seven-column method but keeps positions up to
            // 10, so size_table has Size1 to Size10 per group.
            sql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_outdepotplan a
	INNER JOIN u_outdepotplanstyle b ON a.id=b.code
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
            ((DbFactory)db).Execute(string.Format(sql, size_table), new { id });

            // Positions above 10 become Size10, and Size10 is computed as 小计 minus Size1 to Size9.
            // So a group with twelve sizes puts the 10th to 12th sizes together in Size10.
            sql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_outdepotplan a
	INNER JOIN u_outdepotplanstyle b ON a.id=b.code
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
FROM dbo.u_outdepotplansub b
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
	) AS b ON a.styleid = b.styleid AND a.colorid = b.colorid
		AND (a.discount = b.discount OR (a.discount IS NULL AND b.discount IS NULL))
		AND (a.s_price = b.s_price OR (a.s_price IS NULL AND b.s_price IS NULL))
)
SELECT a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额,Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)+ISNULL(Size7,0)+ISNULL(Size8,0)+ISNULL(Size9,0)) AS Size10,total AS 小计
into {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9)) AS A 
ORDER BY styleid,colorid";
            ((DbFactory)db).Execute(string.Format(sql, sub_table), new { id });
            // Zeroes 成本, the alias this batch gives j_cost.
            if (!byviewcost)
            {
                ((DbFactory)db).Update(main_table, new { j_sums = 0 });
                ((DbFactory)db).Update(sub_table, new { 成本金额 = 0,成本= 0 });
            }
            if (!byviewpirce)
            {
                ((DbFactory)db).Update(main_table, new { x_sums = 0 });
                ((DbFactory)db).Update(sub_table, new { 原价金额 = 0, 现价金额 = 0,结算价= 0 });
            }
        }
        /// <summary>
        /// 无尺码 按款式
        /// </summary>
        public void GetPrintOutdepotPlanByStyleTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            string sql = GetPrintOutdepotPlanMainSql(company);
            ((DbFactory)db).Execute(string.Format(sql, main_table), new { id });

            // Reuses the shared staging; #TempSize is built, but this layout reads only #Temp1.
            sql = GetPrintOutdepotPlanSubSql();
            // Produces one row per style, settlement price and comment. Two lines of a style at
            // 结算价 100 with 2 and 3 pieces and the same 备注 give 数量 5 and 结算金额 500, while a
            // different price or comment splits them into separate rows. 序号 numbers rows by 款式编号,
            // so rows of one style get consecutive numbers in no set order among themselves.
            sql += @"
SELECT ROW_NUMBER() OVER(ORDER BY 款式编号) AS 序号,款式编号,款式名称,助记码,SUM(数量) AS 数量,结算价,SUM(数量*结算价) AS 结算金额,备注
INTO {0}
FROM #Temp1 
GROUP BY 款式编号,款式名称,助记码,结算价,备注";
            ((DbFactory)db).Execute(string.Format(sql, sub_table), new { id });
            // sub_table has no cost column here, so only the header's j_sums is set to 0.
            if (!byviewcost)
            {
                ((DbFactory)db).Update(main_table, new { j_sums = 0 });
            }
            // Settlement price and settlement amount are the only price columns this layout's
            // sub_table holds.
            if (!byviewpirce)
            {
                ((DbFactory)db).Update(main_table, new { x_sums = 0 });
                ((DbFactory)db).Update(sub_table, new { 结算价 = 0, 结算金额 = 0 });
            }
        }
        #endregion
    }
}
