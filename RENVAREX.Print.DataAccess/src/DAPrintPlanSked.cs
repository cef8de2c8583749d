/*
 * Builds the tables a plan-schedule bill is printed from, by running SQL that writes its results
 * into tables whose names the caller passes in. Each public method first copies the bill's header,
 * with supplier and depot names, into main_table. It then writes the bill's lines into sub_table
 * as one row per style and colour, with quantities spread across a fixed number of size columns.
 * The two Rises methods also write size_table, which lists the sizes of each report size group so
 * each group can label its own columns. Once the tables exist, cost and list-price columns are set
 * to zero when the caller may not see them.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Print.DataAccess
{
    /// <summary>
    /// No fields are kept. Each method gets its DbBase, table names and bill id as arguments, and
    /// all data passed between steps goes through the tables created in the database.
    /// </summary>
    public class DAPrintPlanSked
    {
        private string GetPrintPlanSkedMainSql()
        {
            // The inner joins to b_supplier and b_depot mean a bill with no matching supplier or
            // depot yields an empty header table. sub_znums totals nums over every line of the
            // bill, including zero lines that the line queries later skip. The image column takes
            // one row from another database's j_style with no WHERE, so it does not depend on the
            // bill.
            string strSql = @"SELECT  @company AS company,a.* ,
                                    b.supplierid ,
                                    b.s_name AS supplier_name ,
                                    c.depotid ,
                                    c.s_name AS depot_name ,c.st_container_type,(SELECT SUM(t1.nums) FROM u_planskedsub t1 WHERE t1.code=a.id) AS sub_znums,
                                    (SELECT TOP 1 picture1 FROM f117picture..j_style) AS image
                                into {0}
                           FROM    dbo.u_plansked a
                                    INNER JOIN dbo.b_supplier b ON a.supplier_id = b.id
                                    INNER JOIN dbo.b_depot c ON a.depot_id = c.id
                           where a.id=@id";

            return strSql;
        }

        /// <summary>
        /// Returns the shared first part of the line query for the Seven and Ten methods. The
        /// callers append a final SELECT that reads #TempSize and #Temp1, so the appended text must
        /// run in the same batch as this part.
        /// </summary>
        private string GetPrintPlanSkedSubSql()
        {
            // #TempSize holds only the sizes that appear on this bill's lines, numbered KeyID 1,
            // 2, ... with ORDER BY showorder setting the sequence. Size column 1 is therefore the
            // first size used on the bill, not the first size of a fixed group. #Temp1 looks up
            // each line's size by sizeid and falls back to KeyID 11 when none is found. That key
            // lies past every explicit size column, so the line ends up in the last, remainder
            // column. Lines whose nums is zero or NULL are left out.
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
	FROM dbo.u_planskedsub AS a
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
FROM    dbo.u_planskedsub a
        LEFT JOIN b_clothing f on a.clothing_id=f.id
        LEFT JOIN dbo.b_style b ON f.style_id = b.id
        LEFT JOIN dbo.b_color c ON f.color_id = c.id
        LEFT JOIN dbo.b_size d ON f.size_id = d.id
        LEFT JOIN dbo.#TempSize AS e ON e.sizeid = d.sizeid
WHERE ISNULL(a.nums,0)!=0 AND a.code=@BillID";
            return strSql;
        }

        /// <summary>
        /// 生成打印的表[打印款式分码报表]
        /// </summary>
        public void GetPrintPlanSkedSevenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // The header is written first, with the same steps in all four methods. SELECT INTO
            // creates main_table, so a table of that name must not already exist.
            string strSql = GetPrintPlanSkedMainSql();
            db.Execute(string.Format(strSql, main_table), new { id = id, company = company });

            strSql = GetPrintPlanSkedSubSql();
            // The appended SELECT pivots #Temp1 by KeyID. size1 to size6 use ELSE null, so a size
            // with no quantity prints blank rather than 0. size7 is the total minus sizes 1 to 6
            // using ELSE 0, so it holds KeyID 7 and every higher key, including 11. For example, 3
            // at KeyID 1, 5 at KeyID 2 and 2 at KeyID 9 give 小计 10, size1 3, size2 5 and size7 10
            // - 3 - 5 = 2. The 尺码 columns are scalar lookups and are identical on every row. Rows
            // group by style, colour and all price fields, so one style and colour at two
            // settlement prices prints as two rows.
            strSql = strSql + @"
SELECT  A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,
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

            // Only @id is bound here. The SQL copies it into @BillID before use.
            db.Execute(string.Format(strSql, sub_table), new { id = id });

            // These updates must follow the Execute calls because they change the tables those
            // calls create. The column names must match the aliases in the SQL above: 成本价 here,
            // but 成本 in the Rises methods.
            if (!byviewcost)
            {
                db.Update(main_table, new { Ocost = 0 }, null);
                db.Update(sub_table, new { 成本价 = 0, 成本金额 = 0 }, null);
            }
            // Clears the header's Oprice and the list-price columns named here. 结算价 and 结算金额 keep
            // their values.
            if (!byviewpirce)
            {
                db.Update(main_table, new { Oprice = 0 }, null);
                db.Update(sub_table, new { 原价 = 0, 现价 = 0, 原价金额 = 0 }, null);
            }
        }

        /// <summary>
        /// 生成打印的表[打印款式分码报表]
        /// </summary>
        public void GetPrintPlanSkedTenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // Same steps as the seven-size method, but with ten size columns.
            string strSql = GetPrintPlanSkedMainSql();
            db.Execute(string.Format(strSql, main_table), new { id = id, company = company });

            strSql = GetPrintPlanSkedSubSql();
            // size1 to size9 come straight from the pivot, and size10 is the remainder: the total
            // minus sizes 1 to 9. KeyID 10 and above, including the fallback 11, land there. For
            // example, 4 at KeyID 1 and 1 at KeyID 11 give 小计 5 and size10 5 - 4 = 1.
            strSql = strSql + @"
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

            db.Execute(string.Format(strSql, sub_table), new { id = id });

            // Uses the same sub_table column names as the seven-size method, 成本价 and 成本金额.
            if (!byviewcost)
            {
                db.Update(main_table, new { Ocost = 0 }, null);
                db.Update(sub_table, new { 成本价 = 0, 成本金额 = 0 }, null);
            }
            if (!byviewpirce)
            {
                db.Update(main_table, new { Oprice = 0 }, null);
                db.Update(sub_table, new { 原价 = 0, 现价 = 0, 原价金额 = 0 }, null);
            }
        }

        /// <summary>
        /// 生成打印的表[打印款式分码报表]
        /// </summary>
        public void GetPrintPlanSkedRisesSevenSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // The header step is the same as in the other methods. size_table and sub_table
            // follow, each built by its own SQL with its own #Temp.
            string strSql = GetPrintPlanSkedMainSql();
            db.Execute(string.Format(strSql, main_table), new { id = id, company = company });

            // Builds size_table: one row per report size group (SType) used by the bill's styles,
            // with Size1 to Size7 holding trimmed size codes. ROW_NUMBER restarts for each group
            // in showorder, so a group with sizes in order S, M, L gets Size1, Size2, Size3. Keys
            // past Size7 are deleted; the number is found by stripping 'Size' and casting, so
            // 'Size8' becomes 8, which is above 7. Styles come from u_planskedstyle, not from the
            // bill's lines.
            strSql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_plansked a
	INNER JOIN u_planskedstyle b ON a.id=b.code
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

            // size_table has no price columns, so the hiding steps below leave it unchanged.
            db.Execute(string.Format(strSql, size_table), new { id = id });

            // This #Temp stores b_size.id rather than sizeid, since the lines join on it, and
            // renames every key past Size7 to Size7 instead of deleting it. The inner join to
            // #Temp drops any line whose size is not in its style's report size group. Cost and
            // list prices come from b_style, while discount, settlement price and quantity come
            // from the line. In the sums join, discount and s_price match when equal or when both
            // are NULL, because NULL = NULL is not true and lines with NULLs would otherwise lose
            // their sums.
            strSql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_plansked a
	INNER JOIN u_planskedstyle b ON a.id=b.code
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
FROM dbo.u_planskedsub b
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
		SELECT styleid,colorid,a.discount,a.s_price,SUM(a.nums*a.j_cost) AS jcsums,SUM(a.nums*a.j_price) AS jpsums,SUM(a.nums*a.x_price) AS xpsums,SUM(a.nums*a.s_price) AS spsums, SUM(a.nums) AS total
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

            // Lines whose size is beyond the seventh in their group are numbered Size7 in #Temp, so
            // they stay in #Temp1 and count in the totals and amounts. Size7 is total minus Size1 to
            // Size6, which gathers the seventh size onward. For example, Size1 to Size7 at 2 each
            // give total 14, and 14 - 12 = 2. The
            // PIVOT groups on every other column. The sums per style, colour, discount and
            // settlement price are joined onto each line first, so they are the same on every line
            // of that group.
            db.Execute(string.Format(strSql, sub_table), new { id = id });

            // Here the sub_table cost column is 成本, matching its alias in the SQL above. Zeroing
            // 成本价 would name a column this table does not have.
            if (!byviewcost)
            {
                db.Update(main_table, new { Ocost = 0 }, null);
                db.Update(sub_table, new { 成本 = 0, 成本金额 = 0 }, null);
            }
            // Clears the header's Oprice and the list-price columns named here. Settlement columns
            // keep their values.
            if (!byviewpirce)
            {
                db.Update(main_table, new { Oprice = 0 }, null);
                db.Update(sub_table, new { 原价 = 0, 现价 = 0, 原价金额 = 0 }, null);
            }
        }

        /// <summary>
        /// 生成打印的表[打印款式分码报表]
        /// </summary>
        public void GetPrintPlanSkedRisesTenSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // Same steps as the seven-size Rises method, with ten size columns.
            string strSql = GetPrintPlanSkedMainSql();
            db.Execute(string.Format(strSql, main_table), new { id = id, company = company });

            // Same as the seven-size size query, except keys up to Size10 are kept, so size_table
            // has columns Size1 to Size10.
            strSql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_plansked a
	INNER JOIN u_planskedstyle b ON a.id=b.code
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

            // Binds only @id. The header query above is the only one that uses @company.
            db.Execute(string.Format(strSql, size_table), new { id = id });

            // Same line query as the seven-size Rises method, except for the Size10 cut-off and
            // the nine pivoted columns.
            strSql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_plansked a
	INNER JOIN u_planskedstyle b ON a.id=b.code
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
FROM dbo.u_planskedsub b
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
		SELECT styleid,colorid,a.discount,a.s_price,SUM(a.nums*a.j_cost) AS jcsums,SUM(a.nums*a.j_price) AS jpsums,SUM(a.nums*a.x_price) AS xpsums,SUM(a.nums*a.s_price) AS spsums, SUM(a.nums) AS total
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

            // Size10 is total minus Size1 to Size9. Sizes beyond the tenth in a group are numbered
            // Size10 in #Temp, so they count in the total and land in Size10.
            db.Execute(string.Format(strSql, sub_table), new { id = id });

            // As in the seven-size Rises method, the cost column is 成本, not 成本价.
            if (!byviewcost)
            {
                db.Update(main_table, new { Ocost = 0 }, null);
                db.Update(sub_table, new { 成本 = 0, 成本金额 = 0 }, null);
            }
            // Clears list prices in the header and in sub_table only. size_table holds size codes
            // and is not touched.
            if (!byviewpirce)
            {
                db.Update(main_table, new { Oprice = 0 }, null);
                db.Update(sub_table, new { 原价 = 0, 现价 = 0, 原价金额 = 0 }, null);
            }
        }
    }
}
