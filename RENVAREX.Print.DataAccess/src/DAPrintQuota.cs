/*
 * Builds the print data for one quotation bill by running SQL that writes its results into tables
 * named by the caller. Every public method first runs the shared header query, then a line query
 * that numbers the sizes, pivots the quantities into a fixed number of size columns and groups the
 * rows by style and colour. The category variants also write a table of size labels for each
 * report size group. The cost and price flags zero some columns only after the tables exist, so
 * those updates must come last. Because SELECT ... INTO creates each table, the names passed in
 * must not already exist.
 */
using Cloud.Public;

namespace RENVAREX.Print.DataAccess
{
    /// <summary>
    /// Holds no fields, so each method depends only on the database object and the names passed to
    /// that call.
    /// </summary>
    public class DAPrintQuota
    {
        /// <summary>
        /// 获取打印主表SQL
        /// </summary>
        private string GetPrintQuotaMainSql()
        {
            // Yields one row for bill @id: the caller's @company, every u_quota column, the code
            // and name of both depots, and sub_znums, the sum of the bill's line quantities.
            // sub_znums is NULL when the bill has no lines. Both depot joins are inner, so a bill
            // whose setdepot_id or depot_id has no b_depot row leaves the table empty. {0} is
            // filled by string.Format, so the text must contain no other braces.
            string sql =
                @"SELECT  @company AS company,a.* ,
                                    b.depotid AS setdepotid ,
                                    b.s_name AS setdepot_name ,
                                    c.depotid ,
                                    c.s_name AS depot_name,c.st_container_type,(SELECT SUM(t1.nums) FROM u_quotasub t1 WHERE t1.code=a.id) AS sub_znums
                           into {0}
                           FROM    dbo.u_quota a
                                   INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
                                   INNER JOIN dbo.b_depot c ON a.depot_id = c.id
                           where a.id=@id";
            return sql;
        }

        /// <summary>
        /// 获取打印子表SQL
        /// </summary>
        private string GetPrintQuotaSubSql()
        {
            string sql =
                @"IF OBJECT_ID('tempdb..#TempSize')<>0 DROP TABLE #TempSize;	   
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
	FROM dbo.u_quotasub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	WHERE a.code = @BillID
	GROUP BY b.size_id
) AS b ON sub.id =  b.size_id
ORDER BY sub.showorder

SELECT  b.styleid AS 款式编号,
        b.s_name AS 款式名称,
        b.helpid AS 助记码,
        b.style_label AS 款式说明,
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
FROM    dbo.u_quotasub a
        LEFT JOIN b_clothing f on a.clothing_id=f.id
        LEFT JOIN dbo.b_style b ON f.style_id = b.id
        LEFT JOIN dbo.b_color c ON f.color_id = c.id
        LEFT JOIN dbo.b_size d ON f.size_id = d.id
        LEFT JOIN dbo.#TempSize AS e ON e.sizeid = d.sizeid
WHERE ISNULL(a.nums,0)!=0 AND a.code=@BillID";
            return sql;
        }

        /// <summary>
        /// 获取销售报价七码表打印
        /// </summary>
        /// <param name="db">数据库访问对象</param>
        /// <param name="main_table">主表打印表名</param>
        /// <param name="sub_table">子表打印表名</param>
        /// <param name="id">单据ID</param>
        /// <param name="company">当前公司</param>
        /// <param name="byviewcost">是否查看成本</param>
        /// <param name="byviewpirce">是否查看零售价</param>
        public void GetPrintQuotaSevenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            string sql = GetPrintQuotaMainSql();
            // A null company becomes an empty string, so the header's company column is empty
            // rather than NULL.
            db.Execute(string.Format(sql, main_table), new { id, company = company ?? "" });
            sql = GetPrintQuotaSubSql();
            // This text is appended to the shared part and runs in the same Execute, because it
            // reads #TempSize and #Temp1, which that part creates. 尺码1–7 and 尺码编号1–7 are read from
            // #TempSize by position, repeat on every row, and are NULL past the last size used.
            // size1–size6 stay NULL when a position has no quantity. size7 is the row total minus
            // size1–size6, so it takes position 7, every later one and KeyID 11, and is 0 rather
            // than NULL when empty.
            sql +=
                @"
SELECT A.款式编号,A.款式名称,A.助记码,A.款式说明,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,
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
GROUP BY A.款式编号,A.款式名称,A.助记码,A.款式说明,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价";
            // Only @id is bound here, because the line query never reads @company.
            db.Execute(string.Format(sql, sub_table), new { id });

            // Runs after both tables are built, since it writes into them. The header's byviewcost
            // column is set to 0, and the cost columns are named by the aliases in the line query
            // above (成本价, 成本金额), so renaming an alias there means renaming it here.
            if (!byviewcost)
            {
                db.Update(main_table, new { byviewcost = 0 }, null);
                db.Update(sub_table, new { 成本价 = 0, 成本金额 = 0 }, null);
            }
            // Sets the header's byviewprice to 0 and zeroes 原价, 现价 and 折扣 in the lines. The names
            // must match the aliases produced by the line query.
            if (!byviewpirce)
            {
                db.Update(main_table, new { byviewprice = 0 }, null);
                db.Update(sub_table, new { 原价 = 0, 现价 = 0, 折扣 = 0 }, null);
            }
        }

        /// <summary>
        /// 获取销售报价十码表打印
        /// </summary>
        /// <param name="db">数据库访问对象</param>
        /// <param name="main_table">主表打印表名</param>
        /// <param name="sub_table">子表打印表名</param>
        /// <param name="id">单据ID</param>
        /// <param name="company">当前公司</param>
        /// <param name="byviewcost">是否查看成本</param>
        /// <param name="byviewpirce">是否查看零售价</param>
        public void GetPrintQuotaTenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // The header step is identical to the seven-size method and uses the same parameters.
            string sql = GetPrintQuotaMainSql();
            db.Execute(string.Format(sql, main_table), new { id, company = company ?? "" });
            sql = GetPrintQuotaSubSql();
            // Same shape as the seven-size pivot, but with ten label columns and named sums
            // size1–size9. size10 is the total minus those nine, so it gathers position 10, every
            // later position and the fallback KeyID 11. For example, with twelve sizes and
            // quantities 1, 2, 3 at positions 10–12, size10 is 6. Rows are grouped by style,
            // colour, unit prices, discount and settlement price, so one style and colour at two
            // settlement prices prints as two rows.
            sql +=
                @"
SELECT A.款式编号,A.款式名称,A.助记码,A.款式说明,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,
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
GROUP BY A.款式编号,A.款式名称,A.助记码,A.款式说明,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价";
            // Only @id is bound, as in the seven-size method.
            db.Execute(string.Format(sql, sub_table), new { id });

            // The cost columns here are 成本价 and 成本金额, the aliases in this line query.
            if (!byviewcost)
            {
                db.Update(main_table, new { byviewcost = 0 }, null);
                db.Update(sub_table, new { 成本价 = 0, 成本金额 = 0 }, null);
            }
            // Zeroes the same price columns as the seven-size method, after the tables exist.
            if (!byviewpirce)
            {
                db.Update(main_table, new { byviewprice = 0 }, null);
                db.Update(sub_table, new { 原价 = 0, 现价 = 0, 折扣 = 0 }, null);
            }
        }
        
        /// <summary>
        /// 查询报价单--款式类别报表
        /// </summary>
        public void GetPrintQuotaRisesSevenSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // The header table is built the same way as in the plain size methods.
            string sql = GetPrintQuotaMainSql();
            db.Execute(string.Format(sql, main_table), new { id, company = company ?? "" });
            // Builds the size-label table. The sizes come from the report size groups of the
            // styles listed in u_quotastyle for this bill, not from its lines. Sizes are numbered
            // Size1, Size2… within each group by showorder, and GROUP BY lists each group's size
            // once even when several styles share the group. KeyId is text, so 'Size' is stripped
            // and the rest cast to an integer for the numeric test that deletes positions past 7.
            // Codes are trimmed, then PIVOT leaves one row per SType. For example, a five-size
            // group has NULL Size6 and Size7.
            sql =
                @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_quota a
	INNER JOIN u_quotastyle b ON a.id=b.code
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
            // Only @id is bound, because this query does not use @company.
            db.Execute(string.Format(sql, size_table), new { id });

            // This #Temp repeats the numbering but keeps b_size.id rather than sizeid, so it can
            // join clothing.size_id. Positions past the seventh are numbered Size7, so those lines
            // count in Size7 and in total. The inner join drops every line whose size is not in its
            // style's group. Unit prices j_cost, j_price and x_price come
            // from b_style; discount and s_price come from the quotation line.
            sql =
                @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_quota a
	INNER JOIN u_quotastyle b ON a.id=b.code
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

SELECT d.styleid,d.s_name,d.helpid,d.style_label,e.colorid,e.colorname,d.j_cost, d.j_price,d.x_price,b.discount,b.s_price,b.nums,g.KeyId
INTO #Temp1
FROM dbo.u_quotasub b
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
		SELECT styleid,colorid,discount,s_price,SUM(a.nums*a.j_cost) AS jcsums,SUM(a.nums*a.j_price) AS jpsums,SUM(a.nums*a.x_price) AS xpsums,SUM(a.nums*a.s_price) AS spsums, SUM(a.nums) AS total
		FROM #Temp1 a
		GROUP BY a.styleid,a.colorid,a.discount,a.s_price
	) AS b ON a.styleid = b.styleid AND a.colorid = b.colorid AND (a.discount = b.discount OR (a.discount IS NULL AND b.discount IS NULL)) AND (a.s_price = b.s_price OR (a.s_price IS NULL AND b.s_price IS NULL))
)
SELECT a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,style_label AS 款式说明,a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额,Size1,Size2,Size3,Size4,Size5,Size6,total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)) AS Size7,total AS 小计
into {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6)) AS A 
ORDER BY styleid,colorid";
            // Amounts and total are per style, colour, discount and settlement price, and they are joined back onto each row.
            // This keeps them intact when PIVOT groups by all the columns that are not pivoted.
            // Size7 is total minus Size1 to Size6, so it holds position 7 and every later one.
            db.Execute(string.Format(sql, sub_table), new { id });

            // In this variant the cost column is aliased 成本, not 成本价, so the name passed to Update
            // differs from the plain seven-size method.
            if (!byviewcost)
            {
                db.Update(main_table, new { byviewcost = 0 }, null);
                db.Update(sub_table, new { 成本 = 0, 成本金额 = 0 }, null);
            }
            // Sets the header's byviewprice to 0 and zeroes 原价, 现价 and 折扣, which are the aliases
            // in this variant's line query.
            if (!byviewpirce)
            {
                db.Update(main_table, new { byviewprice = 0 }, null);
                db.Update(sub_table, new { 原价 = 0, 现价 = 0, 折扣 = 0 }, null);
            }
        }

        /// <summary>
        /// 查询报价单--款式类别报表
        /// </summary>
        public void GetPrintQuotaRisesTenSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // The header step is unchanged from the other three methods.
            string sql = GetPrintQuotaMainSql();
            db.Execute(string.Format(sql, main_table), new { id, company = company ?? "" });
            // Same as the seven-size label table, except positions up to 10 are kept and the pivot
            // yields Size1–Size10. A group with fewer sizes leaves its later columns NULL, and
            // positions past 10 are deleted.
            sql =
                @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_quota a
	INNER JOIN u_quotastyle b ON a.id=b.code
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
            // The label table is written before the line table, and neither depends on the other.
            db.Execute(string.Format(sql, size_table), new { id });

            // As in the seven-size version, lines whose size falls outside the group are left out
            // entirely. Size10 is total minus Size1–Size9, so it holds position 10 and every later
            // one.
            sql =
                @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_quota a
	INNER JOIN u_quotastyle b ON a.id=b.code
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

SELECT d.styleid,d.s_name,d.helpid,d.style_label,e.colorid,e.colorname,d.j_cost, d.j_price,d.x_price,b.discount,b.s_price,b.nums,g.KeyId
INTO #Temp1
FROM dbo.u_quotasub b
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
		SELECT styleid,colorid,discount,s_price,SUM(a.nums*a.j_cost) AS jcsums,SUM(a.nums*a.j_price) AS jpsums,SUM(a.nums*a.x_price) AS xpsums,SUM(a.nums*a.s_price) AS spsums, SUM(a.nums) AS total
		FROM #Temp1 a
		GROUP BY a.styleid,a.colorid,a.discount,a.s_price
	) AS b ON a.styleid = b.styleid AND a.colorid = b.colorid AND (a.discount = b.discount OR (a.discount IS NULL AND b.discount IS NULL)) AND (a.s_price = b.s_price OR (a.s_price IS NULL AND b.s_price IS NULL))
)
SELECT a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,style_label AS 款式说明,a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额,Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)+ISNULL(Size7,0)+ISNULL(Size8,0)+ISNULL(Size9,0)) AS Size10,total AS 小计
into {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9)) AS A 
ORDER BY styleid,colorid";
            // The line table's Size1–Size9 come from PIVOT, so each is NULL where a row has no
            // quantity at that position. The ISNULL wrappers stop one NULL from making Size10
            // NULL. For example, a total of 8 with Size1 = 5 and Size2 = 3 gives Size10 = 0.
            db.Execute(string.Format(sql, sub_table), new { id });

            // As in the seven-size category method, the cost columns to zero are 成本 and 成本金额.
            if (!byviewcost)
            {
                db.Update(main_table, new { byviewcost = 0 }, null);
                db.Update(sub_table, new { 成本 = 0, 成本金额 = 0 }, null);
            }
            // Zeroes the header's byviewprice and the line columns 原价, 现价 and 折扣 once both tables
            // exist.
            if (!byviewpirce)
            {
                db.Update(main_table, new { byviewprice = 0 }, null);
                db.Update(sub_table, new { 原价 = 0, 现价 = 0, 折扣 = 0 }, null);
            }
        }
    }
}
