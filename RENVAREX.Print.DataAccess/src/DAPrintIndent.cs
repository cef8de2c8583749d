/*
 * Builds the tables used to print one sales bill, taken from u_indent and its u_indentsub lines.
 * Each public method first copies the bill's header into the table named by main_table. It then
 * writes the lines into sub_table, pivoted into rows with one column per size, and two methods
 * also write size headings to size_table. Table names are put into the SQL text with
 * string.Format, while the bill id and company reach the SQL as @id and @company. Each method
 * fills its tables before running the masking updates, which zero cost or price columns when the
 * matching flag is false.
 */
using Cloud.Public;

namespace RENVAREX.Print.DataAccess
{
    public class DAPrintIndent
    {

        #region [获取销售单主表]
        /// <summary>
        /// Returns a SELECT ... INTO script that creates the header table named by {0}. The table
        /// holds all u_indent columns plus the company value, the code and name of both depots, and
        /// sub_znums, the summed line quantity. Both depot joins are inner, so if setdepot_id or
        /// depot_id matches no b_depot row, the header table is empty. sub_znums is NULL for a bill
        /// with no lines, since SUM over no rows gives NULL. SELECT INTO creates the table, so no
        /// table of that name may exist yet.
        /// </summary>
        private string GetPrintIndentMainSql(string company)
        {
            string strSql = @"SELECT  @company AS company,a.* ,
                                    b.depotid AS setdepotid ,
                                    b.s_name AS setdepot_name ,
                                    c.depotid ,
                                    c.s_name AS depot_name,c.st_container_type,
                                    (SELECT SUM(t1.nums) FROM u_indentsub t1 WHERE t1.code=a.id) AS sub_znums
                           into {0}
                           FROM    dbo.u_indent a
                                   INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
                                   INNER JOIN dbo.b_depot c ON a.depot_id = c.id
                           where a.id=@id";

            return strSql;
        }
        #endregion

        #region [获取销售单子表]
        /// <summary>
        /// Returns the first half of the 7- and 10-column line scripts. #TempSize numbers the
        /// distinct sizes used on the bill's lines as 1, 2, 3 … in b_size.showorder order. #Temp1
        /// holds one row per line, with its quantity times each price and the KeyID of its size.
        /// The callers append a grouping SELECT that reads both temp tables and run the joined text
        /// as one script.
        /// </summary>
        private string GetPrintIndentSubSql()
        {
            // The drops at the top clear temp tables that an earlier run in the same session may
            // have left, because SELECT INTO fails on an existing table. A line whose size code is
            // not in #TempSize, including a line with no clothing record, gets KeyID 11. That is
            // above every numbered column, so callers count it only in their last, remainder
            // column. Lines with NULL or zero quantity are left out.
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
	FROM dbo.u_indentsub AS a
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
FROM    dbo.u_indentsub a
        LEFT JOIN b_clothing f on a.clothing_id=f.id
        LEFT JOIN dbo.b_style b ON f.style_id = b.id
        LEFT JOIN dbo.b_color c ON f.color_id = c.id
        LEFT JOIN dbo.b_size d ON f.size_id = d.id
        LEFT JOIN dbo.#TempSize AS e ON e.sizeid = d.sizeid
WHERE ISNULL(a.nums,0)!=0 AND a.code=@BillID";

            return strSql;
        }
        #endregion

        #region [七码销售单]
        /// <summary>
        /// Seven-column layout. It builds the header table, then groups the lines by style, colour
        /// and the five price fields into sub_table, with headings 尺码1–7, codes 尺码编号1–7 and
        /// quantities size1–size7. Lines of one style and colour that differ in any price land on
        /// separate rows.
        /// </summary>
        public void GetPrintIndentSevenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            string strSql = GetPrintIndentMainSql(company);
            // Any literal brace added to these SQL strings must be written twice, because
            // string.Format reads { and } as placeholders.
            db.Execute(string.Format(strSql, main_table), new { id = id, company = company });

            strSql = GetPrintIndentSubSql();

            // size1–size6 use ELSE null, so a size with no quantity prints blank. size7 is the
            // group total minus sizes 1–6, where ELSE 0 keeps the subtraction from turning NULL,
            // so it also collects keys 8 and up and key 11. Example: 4 at key 1, 2 at key 7 and 3
            // at key 9 give size1 = 4, size2–6 NULL, size7 = 9 − 4 = 5 and 小计 = 9. The heading
            // subqueries are not tied to the row, so every row carries the same headings.
            strSql += @"
SELECT  A.款式编号, A.款式名称,A.助记码,A.款式说明,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,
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
GROUP BY A.款式编号, A.款式名称,A.助记码,A.款式说明,A.颜色编号,A.颜色名称,A.颜色,A.成本价, A.原价,A.现价,A.折扣,A.结算价";
            db.Execute(string.Format(strSql, sub_table), new { id = id });

            // This runs after sub_table is filled, so it overwrites values already computed.
            // Without cost rights, db.Update is given 0 for the header's confirm_amt and for the
            // lines' 成本价 and 成本金额.
            if (!byviewcost)
            {
                db.Update(main_table, new { confirm_amt = 0 });
                db.Update(sub_table, new
                {
                    成本价 = 0,
                    成本金额 = 0
                });
            }

            // Without price rights, 0 is given for xf_amt on the header and for 原价, 现价 and 折扣 on
            // the lines. 结算价 and the amount columns are not part of this update.
            if (!byviewpirce)
            {
                db.Update(main_table, new { xf_amt = 0 });
                db.Update(sub_table, new
                {
                    原价 = 0,
                    现价 = 0,
                    折扣 = 0
                });
            }
        }
        #endregion

        #region [十码销售单]
        /// <summary>
        /// Same steps as the seven-column method, but ten wide. It fills headings and codes for
        /// keys 1–10 and size1–size9 per key. size10 is the remainder, so keys 10 and up and the
        /// fallback key 11 are counted there.
        /// </summary>
        public void GetPrintIndentTenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            string strSql = GetPrintIndentMainSql(company);
            db.Execute(string.Format(strSql, main_table), new { id = id, company = company });

            strSql = GetPrintIndentSubSql();

            strSql += @"
SELECT  A.款式编号, A.款式名称,A.助记码,A.款式说明,A.颜色编号,A.颜色名称,A.颜色,A.成本价, A.原价,A.现价,A.折扣,A.结算价,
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
GROUP BY A.款式编号, A.款式名称,A.助记码,A.款式说明,A.颜色编号,A.颜色名称,A.颜色,A.成本价, A.原价,A.现价,A.折扣,A.结算价";
            db.Execute(string.Format(strSql, sub_table), new { id = id });

            // Masking matches the seven-column method, column for column.
            if (!byviewcost)
            {
                db.Update(main_table, new { confirm_amt = 0 });
                db.Update(sub_table, new
                {
                    成本价 = 0,
                    成本金额 = 0
                });
            }

            if (!byviewpirce)
            {
                db.Update(main_table, new { xf_amt = 0 });
                db.Update(sub_table, new
                {
                    原价 = 0,
                    现价 = 0,
                    折扣 = 0
                });
            }
        }
        #endregion

        #region [起码数量7码销售单]
        /// <summary>
        /// Sizes are laid out by each style's report size group (rptsizegrp_id) instead of by the
        /// sizes on the bill. Three tables are written: the header, size_table with one heading row
        /// per group, and sub_table with the lines. Both scripts start from u_indentstyle, so only
        /// styles listed there for the bill get a group.
        /// </summary>
        public void GetPrintIndentRisesSevenSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            string strSql = GetPrintIndentMainSql(company);
            db.Execute(string.Format(strSql, main_table), new { id = id, company = company });

            // #Temp numbers each group's sizes Size1, Size2 … by showorder. KeyId is text, so the
            // delete strips 'Size' and casts to INT before comparing; a string comparison would
            // put 'Size10' below 'Size7'. Example: 'Size12' becomes '12', and 12 > 7, so the row
            // is deleted. The trims remove spaces around the size codes. The PIVOT then gives one
            // row per SType, with Size1–Size7 holding size codes and NULL where a group has fewer
            // sizes.
            strSql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_indent a
	INNER JOIN u_indentstyle b ON a.id=b.code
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
            db.Execute(string.Format(strSql, size_table), new { id = id });

            // This #Temp stores b_size.id instead of the size code because the lines are joined on
            // f.id. All of the joins are inner, so a line whose style, colour, size or group slot
            // is missing is dropped; a size past the seventh in its group is numbered Size7. Lines
            // with zero or null quantity are excluded too.
            strSql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_indent a
	INNER JOIN u_indentstyle b ON a.id=b.code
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
FROM dbo.u_indentsub b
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
SELECT a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,style_label as 款式说明,a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额,Size1,Size2,Size3,Size4,Size5,Size6,total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)) AS Size7,total AS 小计
into {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6)) AS A 
ORDER BY styleid,colorid";
            // Cost, original price and current price come from the style record (d.j_cost,
            // d.j_price, d.x_price), while discount and settlement price come from the line. The
            // sub CTE attaches the amount totals for each style, colour, discount and settlement
            // price to every line. NULLs compare as equal there, so lines with a NULL discount
            // still find their totals. Size7 is total minus Size1–Size6, with NULLs read as 0.
            // Example: total 10, Size1 3, Size3 2 and the rest NULL give Size7 = 5.
            db.Execute(string.Format(strSql, sub_table), new { id = id });

            // The cost column of this layout is called 成本, not 成本价. The name given to db.Update
            // must match the alias in the script above.
            if (!byviewcost)
            {
                db.Update(main_table, new { confirm_amt = 0 });
                db.Update(sub_table, new
                {
                    成本金额 = 0,
                    成本 = 0
                });
            }

            if (!byviewpirce)
            {
                db.Update(main_table, new { xf_amt = 0 });
                db.Update(sub_table, new
                {
                    原价 = 0,
                    现价 = 0,
                    折扣 = 0
                });
            }
        }
        #endregion

        #region [起码数量10码销售单]
        /// <summary>
        /// Ten-column version of the report-size-group layout. Sizes past the tenth in a group get
        /// no heading and count in Size10, computed as the total minus sizes 1-9.
        /// </summary>
        public void GetPrintIndentRisesTenSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            string strSql = GetPrintIndentMainSql(company);
            db.Execute(string.Format(strSql, main_table), new { id = id, company = company });

            // Same heading script as the seven-column method, except that sizes past the tenth are
            // deleted and the pivot spreads Size1–Size10.
            strSql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_indent a
	INNER JOIN u_indentstyle b ON a.id=b.code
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
            db.Execute(string.Format(strSql, size_table), new { id = id });

            // Unlike the seven-column script, #Temp1 here does not select style_label, and the
            // output has no 款式说明 column. The masking below is the same as the seven-column group
            // method, including the column name 成本.
            strSql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_indent a
	INNER JOIN u_indentstyle b ON a.id=b.code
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
FROM dbo.u_indentsub b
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
            db.Execute(string.Format(strSql, sub_table), new { id = id });

            if (!byviewcost)
            {
                db.Update(main_table, new { confirm_amt = 0 });
                db.Update(sub_table, new
                {
                    成本金额 = 0,
                    成本 = 0
                });
            }

            if (!byviewpirce)
            {
                db.Update(main_table, new { xf_amt = 0 });
                db.Update(sub_table, new
                {
                    原价 = 0,
                    现价 = 0,
                    折扣 = 0
                });
            }
        }
        #endregion

        #region [批销赊销详情]
        /// <summary>
        /// This variant writes a header with Chinese-named columns taken from the bill, its depot
        /// and its customer. The lines are grouped by style and colour only, ten size columns wide.
        /// </summary>
        public void GetWholesaleIndent(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            //批发订单主表
            string strSql = @"
IF OBJECT_ID('tempdb..#temp_summery')<>0 DROP TABLE #temp_summery
SELECT a.id,@company AS 公司编号,a.code AS 单号,a.selltype AS 单据类型,a.boxid AS 批次号,a.set_date AS 日期,
       a.comment AS 备注,a.depot_id,a.customer_id,a.cr_date,CASE ISNULL(a.sure,0) WHEN 1 THEN '登账' ELSE '未登账' END AS 状态 ,
	   --店铺字段
	   b.depotid AS 店铺编号,b.s_name AS 店铺名称,b.st_add AS 店铺地址,b.st_tel AS 店铺固定电话,b.st_phone AS 店铺移动电话,
	   --客户字段
	   d.code AS 客户编号,d.name AS 客户名称,d.mobtel AS 客户手机号,d.st_address AS 客户地址,CAST(0 AS INT) AS 总数量,
       CAST(0 AS NUMERIC(18,6)) AS 总金额
INTO #temp_summery
FROM dbo.u_indent AS a (NOLOCK)
INNER JOIN dbo.b_depot AS b (NOLOCK) ON a.depot_id = b.id
INNER JOIN dbo.h_customer AS d (NOLOCK) ON a.customer_id = d.id
WHERE a.id = @id

UPDATE a SET a.总数量 = b.znums,a.总金额 = b.spsums
FROM #temp_summery AS a
INNER JOIN (
    SELECT t1.code,SUM(t1.nums) AS znums,SUM(t1.nums*t1.s_price) AS spsums
    FROM dbo.u_indentsub AS t1
    WHERE t1.code = @id
    GROUP BY t1.code
) AS b ON a.id = b.code

SELECT * 
INTO {0}
FROM #temp_summery";
            // #temp_summery starts with 总数量 and 总金额 at 0. The UPDATE fills them with the summed
            // quantity and the summed quantity × s_price of the bill's lines. A bill with no lines
            // matches nothing in that join and keeps 0 rather than NULL. 状态 is 登账 only when sure
            // is 1; any other value, NULL included, gives 未登账. Both joins are inner, so a bill
            // with no matching depot or customer yields an empty header.
            db.Execute(string.Format(strSql, main_table), new { id = id, company = company });

            //批发订单子表
            strSql = @"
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
	FROM dbo.u_indentsub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	WHERE a.code = @BillID
	GROUP BY b.size_id
) AS b ON sub.id = b.size_id
ORDER BY sub.showorder

IF OBJECT_ID('tempdb..#temp_sub')<>0 DROP TABLE #temp_sub
SELECT  ROW_NUMBER() OVER(ORDER BY f.clothingid) AS system_xuhao, 
        f.clothingid AS 款号,
        b.styleid AS 款式编号,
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
        CASE WHEN e.KeyID IS NOT NULL THEN e.KeyID ELSE 10 END AS KeyID
INTO #temp_sub
FROM dbo.u_indentsub a
LEFT JOIN b_clothing f on a.clothing_id=f.id
LEFT JOIN dbo.b_style b ON f.style_id = b.id
LEFT JOIN dbo.b_color c ON f.color_id = c.id
LEFT JOIN dbo.b_size d ON f.size_id = d.id
LEFT JOIN dbo.#TempSize AS e ON e.sizeid = d.sizeid 
WHERE a.code = @BillID
ORDER BY f.clothingid

SELECT ROW_NUMBER() OVER(ORDER BY a.款式编号,a.颜色编号) AS system_xuhao,
       A.款式编号,A.颜色编号,MAX(A.款式名称) AS 款式名称,MAX(A.助记码) AS 助记码,MAX(A.颜色名称) AS 颜色名称,
       MAX(A.颜色) AS 颜色,MAX(A.成本价) AS 成本价,MAX(A.原价) AS 原价,MAX(A.现价) AS 现价,MAX(A.折扣) AS 折扣,MAX(A.结算价) AS 结算价,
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
FROM #temp_sub AS A
GROUP BY A.款式编号,A.颜色编号
ORDER BY a.款式编号,a.颜色编号

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            // Sizes are numbered as in the shared script, but the fallback KeyID is 10 and
            // zero-quantity lines are kept. Lines are grouped by style and colour codes only, so
            // names and prices show the MAX over the group. Example: lines of one colour priced 80
            // and 100 print 100 as 结算价, while 结算金额 still adds each line's own amount. system_xuhao
            // numbers the rows by style, then colour, and the clustered index on it is built after
            // the table is filled.
            db.Execute(string.Format(strSql, sub_table), new { id = id });

            // For the lines, cost masking gives 0 for 成本价 and 成本金额. For price masking it gives 0
            // for 原价, 现价 and 折扣, as in the other layouts.
            if (!byviewcost)
            {
                db.Update(main_table, new
                {
                    保密成本金额 = 0
                });

                db.Update(sub_table, new
                {
                    成本价 = 0,
                    成本金额 = 0
                });
            }

            if (!byviewpirce)
            {
                db.Update(main_table, new
                {
                    保密结算金额 = 0
                });

                db.Update(sub_table, new
                {
                    原价 = 0,
                    现价 = 0,
                    折扣 = 0
                });
            }
        }
        #endregion
    }
}
