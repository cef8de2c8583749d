/*
 * Builds print tables for one plan on SQL Server. Each public method runs batches through
 * DbBase.Execute that SELECT … INTO tables named by the caller. The table name is put in with
 * string.Format, and the plan id is passed as the @id parameter. The four plan methods fill a
 * header table from GetPrintPlanMainSql, then a line table that spreads quantities across numbered
 * size columns; the Rises variants also fill a size-header table from each style's report size
 * group. The flags are applied by db.Update on the tables just created, so those calls must come
 * after the Execute calls. GetPrintSupplier stands alone.
 */
using System;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Print.DataAccess
{
    /// <summary>
    /// Has no fields, so calls share no state; each depends only on its arguments and the tables it
    /// creates. Table names from callers go into the SQL text as they are, without quoting.
    /// </summary>
    public class DAPrintPlan
    {
        /// <summary>
        /// Prepares a value for a single-quoted SQL literal in text that later passes through
        /// string.Format. Each quote becomes two quotes, and each brace is doubled so Format
        /// outputs one brace instead of reading a placeholder. Example: a'{b} becomes a''{{b}},
        /// which Format turns into a''{b}, and SQL reads that back as a'{b}. Null gives an empty
        /// literal.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            return value.Replace("'", "''").Replace("{", "{{").Replace("}", "}}");
        }

        /// <summary>
        /// Produces one header row for the plan: company as a constant column, every u_plan column
        /// through a.*, supplier and depot fields, and sub_znums, the sum of the plan's line
        /// quantities. Because of the INNER JOINs, a plan without a matching supplier or depot row
        /// yields an empty table. A plan with no lines gets NULL in sub_znums, since SUM over no
        /// rows is NULL. {0} is left for the caller.
        /// </summary>
        private string GetPrintPlanMainSql(string company)
        {
            // company must be escaped here because the text is formatted later; a stray brace in
            // it would otherwise make string.Format throw.
            string sql = @"SELECT  '" + EscapeLiteral(company) + @"' AS company,a.* ,
                                    b.supplierid ,
                                    b.s_name AS supplier_name ,
                                    c.depotid ,
                                    c.s_name AS depot_name,c.st_container_type,(SELECT SUM(t1.nums) FROM u_plansub t1 WHERE t1.code=a.id) AS sub_znums
                                into {0}
                           FROM    dbo.u_plan a
                                    INNER JOIN dbo.b_supplier b ON a.supplier_id = b.id
                                    INNER JOIN dbo.b_depot c ON a.depot_id = c.id
                           where a.id=@id";
            return sql;
        }

        /// <summary>
        /// Shared first part of the line batch for the two fixed-column methods, ending with
        /// #Temp1. Callers append a pivot SELECT that reads #Temp1 and #TempSize, so the whole text
        /// must run as one Execute call. This part has no placeholder, but it is formatted together
        /// with the appended text, which is why file_url is escaped.
        /// </summary>
        private string GetPrintPlanSubSql(string file_url)
        {
            // The DROPs let the SELECT INTO statements succeed when the connection still holds
            // these temp tables. #TempSize gives a KeyID to each distinct size used by the plan's
            // lines, with the rows ordered by showorder. #Temp1 keeps only lines with a nonzero
            // quantity. LEFT JOINs keep lines whose clothing, style, colour or size row is
            // missing, with NULL fields. The join to #TempSize is on the size code (sizeid), and a
            // line with no match gets KeyID 11.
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
	FROM dbo.u_plansub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	WHERE a.code = @BillID
	GROUP BY b.size_id
) AS b ON sub.id =  b.size_id
ORDER BY sub.showorder

SELECT  b.id AS style_id,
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
        CASE WHEN e.KeyID IS NOT NULL THEN e.KeyID ELSE 11 END AS KeyID,
        '" + EscapeLiteral(file_url) + @"'+b.image_url AS 图片,
        b.st_buyer AS 买手
INTO #Temp1
FROM    dbo.u_plansub a
        LEFT JOIN b_clothing f on a.clothing_id=f.id
        LEFT JOIN dbo.b_style b ON f.style_id = b.id
        LEFT JOIN dbo.b_color c ON f.color_id = c.id
        LEFT JOIN dbo.b_size d ON f.size_id = d.id
        LEFT JOIN dbo.#TempSize AS e ON e.sizeid = d.sizeid
WHERE ISNULL(a.nums,0)!=0 AND a.code=@BillID";
            return sql;
        }

        /// <summary>
        /// Writes five columns of the plan's supplier row into supplier_table. The table gets one
        /// row when the plan and its supplier both exist and is empty otherwise. The SQL has no
        /// other braces, so Format only puts in the table name.
        /// </summary>
        public void GetPrintSupplier(DbBase db, string supplier_table, string id)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine(@"
SELECT b.s_name,b.st_lx_name,b.st_phone,b.st_tel,b.st_add
INTO {0}
FROM dbo.u_plan AS a
INNER JOIN dbo.b_supplier AS b ON a.supplier_id = b.id
WHERE a.id = @id");

            db.Execute(string.Format(sql.ToString(), supplier_table), new { id });
        }


        /// <summary>
        /// Fills main_table with the header row and sub_table with one row per style, colour and
        /// unit-price combination, holding 15 size columns. The size labels 尺码1–15 and codes
        /// 尺码编号1–15 repeat on every row. They are read from #TempSize by KeyID and are NULL past
        /// the number of sizes the plan uses. When a flag is false, the matching columns are
        /// blanked after both tables exist.
        /// </summary>
        public void GetPrintPlanSevenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce, string file_url)
        {

            string sql = GetPrintPlanMainSql(company);

            // The company text was escaped earlier, so its braces survive this Format call.
            db.Execute(string.Format(sql, main_table), new { id });

            // The shared #TempSize/#Temp1 part and the pivot appended below are formatted once, as
            // a single text.
            sql = GetPrintPlanSubSql(file_url);
            // size1–size14 use ELSE null, so a size with no quantity in the group stays NULL
            // rather than 0. size15 is the group total minus sizes 1–14 with ELSE 0, so it
            // collects KeyID 15 and above. Fallback KeyID 11 lands in size11 here. Example: 4
            // pieces at KeyID 1, 3 at KeyID 15 and 2 at KeyID 16 give size1 4, size15 5 and 小计 9.
            // system_xuhao numbers rows by style code, then colour code, and the clustered index
            // is built on it.
            sql += @"
SELECT ROW_NUMBER() OVER(ORDER BY A.款式编号,A.颜色编号) AS system_xuhao,A.style_id,
A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,MAX(买手) AS 买手,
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
SUM(A.现价金额) AS 现价金额,SUM(A.结算金额) AS 结算金额,MAX(备注) AS 备注,MAX(图片) AS 图片
INTO {0}
FROM #Temp1 AS A
GROUP BY A.style_id,A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            // Both {0} placeholders, in INTO and in CREATE INDEX, become sub_table.
            db.Execute(string.Format(sql, sub_table), new { id });

            // The unit-price columns named here and the cost amount are set to 0.
            if (!byviewcost)
            {
                // j_cost reaches the header table only through a.* from u_plan. The property names
                // given to Update must match the aliases in the SELECT above.
                db.Update(main_table, new { j_cost = 0 }, null);
                db.Update(sub_table, new { 成本价 = 0, 原价 = 0, 成本金额 = 0 }, null);
            }

            // The two flags are independent, so either block, both or neither can run.
            if (!byviewpirce)
            {
                db.Update(main_table, new { x_price = 0 }, null);
                db.Update(sub_table, new { 现价 = 0, 折扣 = 0, 结算价 = 0 }, null);
            }
        }

        /// <summary>
        /// Same flow as GetPrintPlanSevenSizeTable, with ten size columns. Labels and codes cover
        /// KeyID 1–10, size1–size9 are summed directly, and size10 is the total minus sizes 1–9.
        /// Fallback KeyID 11 and any KeyID above 10 therefore land in size10, so 小计 equals the sum
        /// of the size columns when NULLs count as 0.
        /// </summary>
        public void GetPrintPlanTenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce, string file_url)
        {

            string sql = GetPrintPlanMainSql(company);

            db.Execute(string.Format(sql, main_table), new { id });

            sql = GetPrintPlanSubSql(file_url);
            // Example: 5 pieces at KeyID 2 and 3 pieces at an unmatched size (KeyID 11) give size2
            // 5, size10 3 and 小计 8.
            sql += @"
SELECT ROW_NUMBER() OVER(ORDER BY A.款式编号,A.颜色编号) AS system_xuhao,A.style_id,
A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,MAX(买手) AS 买手,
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
SUM(A.数量) AS 小计,SUM(A.成本金额) AS 成本金额,SUM(A.原价金额) AS 原价金额,
SUM(A.现价金额) AS 现价金额,SUM(A.结算金额) AS 结算金额,MAX(备注) AS 备注,MAX(图片) AS 图片
INTO {0}
FROM #Temp1 AS A
GROUP BY A.style_id,A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            // Both {0} placeholders become sub_table, and file_url's doubled braces become single
            // braces again.
            db.Execute(string.Format(sql, sub_table), new { id });

            if (!byviewcost)
            {
                db.Update(main_table, new { j_cost = 0 }, null);
                db.Update(sub_table, new { 成本价 = 0, 原价 = 0, 成本金额 = 0 }, null);
            }

            if (!byviewpirce)
            {
                db.Update(main_table, new { x_price = 0 }, null);
                db.Update(sub_table, new { 现价 = 0, 折扣 = 0, 结算价 = 0 }, null);
            }
        }

        /// <summary>
        /// Fills three tables. size_table gets one row per report size group of the plan's styles,
        /// from u_planstyle. sub_table gets quantities per style, colour, discount and settlement
        /// price across Size1–Size7, from the plan lines. The two sources differ, so the groups in
        /// size_table and sub_table need not match one to one.
        /// </summary>
        public void GetPrintPlanRisesSevenSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce, string file_url)
        {
            
            string sql = GetPrintPlanMainSql(company);

            db.Execute(string.Format(sql, main_table), new { id });

            // Numbers each group's sizes 1, 2, … by showorder. ROW_NUMBER is evaluated after GROUP
            // BY, so a size shared by several styles in one group is numbered once. Positions
            // above 7 are deleted, so the headers show only the first seven sizes, while the
            // quantity batch folds later positions into Size7. Codes are trimmed, and PIVOT turns
            // each group into one row; a group with fewer than seven sizes gets NULL in the
            // columns it lacks.
            sql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_plan a
	INNER JOIN u_planstyle b ON a.id=b.code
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
            // The next batch builds #Temp again under the same name, but with size row ids (d.id),
            // because plan lines match on b_size.id; its DROP covers a #Temp left by this batch.
            // Its #Temp1 uses INNER JOINs, so a line whose size is not in its style's report group
            // is left out of sub_table entirely. ISNULL in the Size7 formula keeps an empty size
            // column from making the whole result NULL.
            db.Execute(string.Format(sql, size_table), new { id });

            // Lines whose size falls past the first seven positions of its group are numbered
            // Size7 in #Temp, so they count in Size7 and in the total. Prices come from b_style,
            // while discount, settlement price and quantity come from the plan line.
            sql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_plan a
	INNER JOIN u_planstyle b ON a.id=b.code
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

SELECT d.id AS style_id,d.styleid,d.s_name,d.helpid,e.colorid,e.colorname,d.j_cost,d.j_price,
       d.x_price,b.discount,b.s_price,b.nums,g.KeyId,'" + EscapeLiteral(file_url) + @"'+d.image_url AS 图片,d.st_buyer AS 买手
INTO #Temp1
FROM dbo.u_plansub b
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
SELECT ROW_NUMBER() OVER(ORDER BY styleid,colorid) AS system_xuhao,a.style_id,a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额,Size1,Size2,Size3,Size4,Size5,Size6,total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)) AS Size7,total AS 小计,图片,买手
into {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6)) AS A 
ORDER BY styleid,colorid

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            // The totals are computed per style, colour, discount and settlement price and joined
            // onto every row before PIVOT. This way the rows of each carry the same values, and the
            // pivot collapses them to one row. Size7 is the total minus Size1 to Size6. With 10 in
            // Size1 to Size6 and a total of 12, Size7 is 2, from position 7 onward.
            db.Execute(string.Format(sql, sub_table), new { id });

            // Here the cost column is 成本 rather than 成本价, matching this method's alias. In
            // sub_table the unit prices come from b_style, while the header's j_cost comes from
            // u_plan.
            if (!byviewcost)
            {
                db.Update(main_table, new { j_cost = 0 }, null);
                db.Update(sub_table, new { 成本 = 0, 原价 = 0, 成本金额 = 0 }, null);
            }

            // Blanks the selling-side columns independently of the cost block above.
            if (!byviewpirce)
            {
                db.Update(main_table, new { x_price = 0 }, null);
                db.Update(sub_table, new { 现价 = 0, 折扣 = 0, 结算价 = 0 }, null);
            }
        }

        /// <summary>
        /// Same flow as GetPrintPlanRisesSevenSizeTable with ten positions. size_table gets size
        /// codes Size1–Size10, and sub_table pivots Size1–Size9, with Size10 as the remainder of
        /// the total.
        /// </summary>
        public void GetPrintPlanRisesTenSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce, string file_url)
        {
            
            string sql = GetPrintPlanMainSql(company);

            db.Execute(string.Format(sql, main_table), new { id });

            // Same size-header batch, cut at ten: positions 11 and above are deleted here, while
            // the quantity batch counts them under Size10.
            sql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_plan a
	INNER JOIN u_planstyle b ON a.id=b.code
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
            // Example for the next batch: a group whose sizes run to position 12, with 4 pieces at
            // position 1 and 2 each at positions 10, 11 and 12. Positions 11 and 12 are renamed
            // Size10, which is outside the PIVOT list, so Size1 is 4, total is 10, and Size10 = 10
            // − 4 = 6.
            db.Execute(string.Format(sql, size_table), new { id });

            // Size ids beyond position 10 are numbered Size10 in #Temp, so their plan lines count
            // in Size10 and in the 小计 total.
            sql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_plan a
	INNER JOIN u_planstyle b ON a.id=b.code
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

SELECT d.id AS style_id,d.styleid,d.s_name,d.helpid,e.colorid,e.colorname,d.j_cost,d.j_price,
       d.x_price,b.discount,b.s_price,b.nums,g.KeyId,'" + EscapeLiteral(file_url) + @"'+d.image_url AS 图片,d.st_buyer AS 买手
INTO #Temp1
FROM dbo.u_plansub b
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
SELECT ROW_NUMBER() OVER(ORDER BY styleid,colorid) AS system_xuhao,a.style_id,a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额,Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)+ISNULL(Size7,0)+ISNULL(Size8,0)+ISNULL(Size9,0)) AS Size10,total AS 小计,图片,买手
into {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9)) AS A 
ORDER BY styleid,colorid

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            // Both {0} placeholders become sub_table, and file_url's doubled braces become single
            // braces in this call.
            db.Execute(string.Format(sql, sub_table), new { id });

            // 成本 again follows this method's alias, not the 成本价 used by the fixed-column methods.
            if (!byviewcost)
            {
                db.Update(main_table, new { j_cost = 0 }, null);
                db.Update(sub_table, new { 成本 = 0, 原价 = 0, 成本金额 = 0 }, null);
            }

            // Applied after the cost block, on the same two tables.
            if (!byviewpirce)
            {
                db.Update(main_table, new { x_price = 0 }, null);
                db.Update(sub_table, new { 现价 = 0, 折扣 = 0, 结算价 = 0 }, null);
            }
        }
    }
}
