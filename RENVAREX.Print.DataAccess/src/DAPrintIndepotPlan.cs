/*
 * Builds the print tables for one plan bill by running SQL that fills caller-named tables with
 * SELECT INTO. Each public method first writes the bill header to main_table with the shared
 * header SQL. It then writes the detail rows to sub_table (and, for the size-group layouts, size
 * headers to size_table). Finally it zeroes cost or price columns when the matching flag is false.
 * The seven- and ten-size layouts append a pivot query to the shared detail SQL, which leaves
 * #TempSize and #Temp1 in the session for it to read; the size-group layouts build their own #Temp
 * and #Temp1. Table names go into the SQL through string.Format, while the bill id and company go
 * in as parameters.
 */
using Cloud.Public;
namespace RENVAREX.Print.DataAccess
{
    /// <summary>
    /// 店铺计划打印数据访问类
    /// </summary>
    public class DAPrintIndepotPlan
    {
        /// <summary>
        /// 获取店铺计划打印主表sql
        /// </summary>
        /// <returns></returns>
        private string GetPrintIndepotPlanMainSql()
        {
            // {0} is the target table name and must be filled with string.Format before running;
            // SELECT INTO creates that table, so it must not exist yet. The inner joins to
            // b_supplier and b_depot mean a plan missing either match produces no header row.
            // @company is copied into every row. sub_znums is the total quantity over all lines of
            // the plan: for lines of 3 and 5 it is 8. Because a.* brings in every plan column,
            // p_cost and p_price, which the callers later zero, come from u_indepotplan.
            string sql = @"SELECT  @company AS company,a.* ,
                                    b.supplierid ,
                                    b.s_name AS supplier_name ,
                                    c.depotid ,
                                    c.s_name AS depot_name,c.st_add,c.st_lx_name,c.st_phone,c.st_container_type,
                                    (SELECT SUM(t1.nums) FROM u_indepotplansub t1 WHERE t1.code=a.id) AS sub_znums
                           into {0}
                           FROM    dbo.u_indepotplan a
                                    INNER JOIN dbo.b_supplier b ON a.supplier_id = b.id
                                    INNER JOIN dbo.b_depot c ON a.depot_id = c.id
                           where a.id=@id";
            return sql;
        }

        /// <summary>
        /// 获取店铺计划打印明细表sql
        /// </summary>
        /// <returns></returns>
        private string GetPrintIndepotPlanSubSql()
        {
            // The DROP checks let this batch run again on the same session without failing on
            // leftover temp tables. #TempSize holds each distinct size used by the plan's lines,
            // numbered 1, 2, … by IDENTITY with the rows ordered by showorder; these numbers
            // become the column positions of the pivot appended after this SQL. #Temp1 holds one
            // row per line with a nonzero quantity, with amounts worked out as quantity times
            // price: 3 pieces at a settlement price of 50 give 结算金额 150. The LEFT JOINs keep lines
            // whose style, colour or size is missing. A size with no #TempSize match gets KeyID
            // 11, so it falls into the layout's last size column.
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
	FROM dbo.u_indepotplansub AS a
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
FROM    dbo.u_indepotplansub a
        LEFT JOIN b_clothing f on a.clothing_id=f.id
        LEFT JOIN dbo.b_style b ON f.style_id = b.id
        LEFT JOIN dbo.b_color c ON f.color_id = c.id
        LEFT JOIN dbo.b_size d ON f.size_id = d.id
        LEFT JOIN dbo.#TempSize AS e ON e.sizeid = d.sizeid
WHERE ISNULL(a.nums,0)!=0 AND a.code=@BillID";
            return sql;
        }

        /// <summary>
        /// 获取店铺计划打印表
        /// </summary>
        /// <param name="db">数据库实体</param>
        /// <param name="main_table">临时主表</param>
        /// <param name="sub_table">临时明细表</param>
        /// <param name="id">单据ID</param>
        /// <param name="company">公司编号</param>
        /// <param name="byviewcost">是否显示成本价</param>
        /// <param name="byviewpirce">是否显示原价，现价，折扣，结算价</param>
        public void GetPrintIndepotPlanSevenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // The header table is written first and stands apart from the detail step; only the
            // two visibility updates at the end touch both tables.
            string sql = GetPrintIndepotPlanMainSql();
            ((DbFactory)db).Execute(string.Format(sql, main_table), new { id = id, company = company ?? string.Empty });

            // The pivot text is appended to the shared detail SQL so that everything runs as one
            // batch, because #TempSize and #Temp1 only live in the session that creates them.
            sql = GetPrintIndepotPlanSubSql();
            // The size headers 尺码1–7 and 尺码编号1–7 come from single-row subqueries on #TempSize; MAX
            // only turns each into one value, and it is NULL where the plan uses fewer sizes.
            // size1–size6 sum with ELSE null, so a position with no quantity prints empty rather
            // than 0. size7 is the total minus positions 1–6, so it also takes positions 8 and
            // above and KeyID 11. Example: 2 pieces at position 1, 4 at position 3 and 1 at
            // position 8 give size1 2, size3 4, size7 1 and 小计 7. Rows are grouped by style,
            // colour and every price column, so differing prices split one style and colour into
            // several rows.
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
GROUP BY A.款式编号, A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价, A.原价,A.现价,A.折扣,A.结算价";
            ((DbFactory)db).Execute(string.Format(sql, sub_table), new { id = id });
            //不显示成本
            if (!byviewcost)
            {
                ((DbFactory)db).Update(main_table, new { p_cost = 0 }, null);
                ((DbFactory)db).Update(sub_table, new { 成本价 = 0, 成本金额 = 0 }, null);
            }
            //不显示原价，现价，折扣，结算价
            if (!byviewpirce)
            {
                ((DbFactory)db).Update(main_table, new { p_price = 0 }, null);
                ((DbFactory)db).Update(sub_table, new { 原价 = 0, 现价 = 0, 结算价 = 0 }, null);
            }
        }

        /// <summary>
        /// 获取店铺计划打印表
        /// </summary>
        /// <param name="db">数据库实体</param>
        /// <param name="main_table">临时主表</param>
        /// <param name="sub_table">临时明细表</param>
        /// <param name="id">单据ID</param>
        /// <param name="company">公司编号</param>
        /// <param name="byviewcost">是否显示成本价</param>
        /// <param name="byviewpirce">是否显示原价，现价，折扣，结算价</param>
        public void GetPrintIndepotPlanTenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // The header step here matches the seven-size layout; only the pivot width of the
            // detail differs.
            string sql = GetPrintIndepotPlanMainSql();
            ((DbFactory)db).Execute(string.Format(sql, main_table), new { id = id, company = company ?? string.Empty });

            // The pivot below must run in the same batch as the shared detail SQL so that it can
            // read #TempSize and #Temp1.
            sql = GetPrintIndepotPlanSubSql();
            // This pivot has ten size columns: size1–size9 are summed directly, and size10 is the
            // total minus those nine, so positions 10, 11 and above (including lines given KeyID
            // 11) all land in size10. Example: 5 pieces at position 2 and 2 pieces at position 12
            // give size2 5, size10 2 and 小计 7, while the header 尺码10 still shows only the size at
            // position 10. The grouping keeps one row per style, colour and price combination, as
            // in the seven-size layout.
            sql += @"
SELECT  A.款式编号, A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价, A.原价,A.现价,A.折扣,A.结算价,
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
            ((DbFactory)db).Execute(string.Format(sql, sub_table), new { id = id });
            //不显示成本
            if (!byviewcost)
            {
                ((DbFactory)db).Update(main_table, new { p_cost = 0 }, null);
                ((DbFactory)db).Update(sub_table, new { 成本价 = 0, 成本金额 = 0 }, null);
            }
            //不显示原价，现价，折扣，结算价
            if (!byviewpirce)
            {
                ((DbFactory)db).Update(main_table, new { p_price = 0 }, null);
                ((DbFactory)db).Update(sub_table, new { 原价 = 0, 现价 = 0, 结算价 = 0 }, null);
            }
        }

        /// <summary>
        /// 获取店铺计划打印表
        /// </summary>
        /// <param name="db">数据库实体</param>
        /// <param name="main_table">临时主表</param>
        /// <param name="size_table">临时尺码表</param>
        /// <param name="sub_table">临时明细表</param>
        /// <param name="id">单据ID</param>
        /// <param name="company">公司编号</param>
        /// <param name="byviewcost">是否显示成本价</param>
        /// <param name="byviewpirce">是否显示原价，现价，折扣，结算价</param>
        public void GetPrintIndepotPlanRisesSevenSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // The header goes to main_table first; the size header table and the detail table come
            // from two separate batches that follow.
            string sql = GetPrintIndepotPlanMainSql();
            ((DbFactory)db).Execute(string.Format(sql, main_table), new { id = id, company = company ?? string.Empty });
            // This batch numbers the sizes of each report size group used by the plan's styles. It
            // takes the styles from u_indepotplanstyle rather than from the plan lines. ROW_NUMBER
            // per rptsizegrp_id in showorder gives labels Size1, Size2, …; for a group of nine
            // sizes, Size8 and Size9 are deleted here, so the header keeps seven columns. The size
            // codes are trimmed on both sides, then pivoted with MAX so that size_table gets one
            // row per group (SType) holding the code at each position. It is NULL where a group
            // has fewer sizes.
            sql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_indepotplan a
	INNER JOIN u_indepotplanstyle b ON a.id=b.code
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
            ((DbFactory)db).Execute(string.Format(sql, size_table), new { id = id });
            // #Temp is rebuilt here with b_size.id instead of the size code, because the detail
            // join matches on f.id. The inner join to #Temp keeps only lines whose style has a
            // size group. Later positions are numbered Size7, so Size7 here holds the quantity at
            // position 7 and beyond. Cost, original price
            // and current price come from the style, while discount and settlement price come from
            // the plan line. The amount and total columns are computed per style, colour, discount
            // and settlement price and then joined back. Each pivoted row therefore carries only
            // its own totals, even when differing discount or settlement price splits one style
            // and colour into several rows.
            sql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_indepotplan a
	INNER JOIN u_indepotplanstyle b ON a.id=b.code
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
FROM dbo.u_indepotplansub b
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
            ((DbFactory)db).Execute(string.Format(sql, sub_table), new { id = id });
            //不显示成本
            if (!byviewcost)
            {
                ((DbFactory)db).Update(main_table, new { p_cost = 0 }, null);
                ((DbFactory)db).Update(sub_table, new { 成本 = 0, 成本金额 = 0 }, null);
            }
            //不显示原价，现价，折扣，结算价
            if (!byviewpirce)
            {
                ((DbFactory)db).Update(main_table, new { p_price = 0 }, null);
                ((DbFactory)db).Update(sub_table, new { 原价 = 0, 现价 = 0, 结算价 = 0 }, null);
            }
        }
        /// <summary>
        /// 获取店铺计划打印表
        /// </summary>
        /// <param name="db">数据库实体</param>
        /// <param name="main_table">临时主表</param>
        /// <param name="size_table">临时尺码表</param>
        /// <param name="sub_table">临时明细表</param>
        /// <param name="id">单据ID</param>
        /// <param name="company">公司编号</param>
        /// <param name="byviewcost">是否显示成本价</param>
        /// <param name="byviewpirce">是否显示原价，现价，折扣，结算价</param>
        public void GetPrintIndepotPlanRisesTenSizeTable(DbBase db, string main_table, string size_table,string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // The header step is the same as in the other layouts and must finish before the two
            // size-group batches below.
            string sql = GetPrintIndepotPlanMainSql();
            ((DbFactory)db).Execute(string.Format(sql, main_table), new { id = id, company = company ?? string.Empty });

            // This builds size_table for the ten-column layout: sizes of each report size group
            // are ranked Size1, Size2, … by showorder, ranks above 10 are deleted, codes are
            // trimmed, and the pivot leaves one row per group with Size1–Size10. Example: a group
            // of twelve sizes keeps only its first ten codes in the header row.
            sql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_indepotplan a
	INNER JOIN u_indepotplanstyle b ON a.id=b.code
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
            ((DbFactory)db).Execute(string.Format(sql, size_table), new { id = id });
            // Ranks above 10 are relabelled Size10 rather than deleted, so a twelve-size group
            // sends positions 11 and 12 into Size10. The pivot lists only Size1–Size9; Size10 is
            // the style-colour-price total minus those nine, so it carries position 10 and every
            // later one. Example: 3 pieces at Size2 and 1 piece each at positions 10 and 11 give a
            // total of 5, so Size10 is 5 − 3 = 2. A line whose style has no size group, or whose
            // size is not in that group, fails the inner join to #Temp and is left out. The
            // visibility updates below refer to 成本, the cost column name in this table, not 成本价.
            sql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_indepotplan a
	INNER JOIN u_indepotplanstyle b ON a.id=b.code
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
FROM dbo.u_indepotplansub b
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
		SELECT a.styleid,a.colorid,a.discount,a.s_price,SUM(a.nums*a.j_cost) AS jcsums,SUM(a.nums*a.j_price) AS jpsums,SUM(a.nums*a.x_price) AS xpsums,SUM(a.nums*a.s_price) AS spsums, SUM(a.nums) AS total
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
            ((DbFactory)db).Execute(string.Format(sql, sub_table), new { id = id });
            //不显示成本
            if (!byviewcost)
            {
                ((DbFactory)db).Update(main_table, new { p_cost = 0 }, null);
                ((DbFactory)db).Update(sub_table, new { 成本 = 0, 成本金额 = 0 }, null);
            }
            //不显示原价，现价，折扣，结算价
            if (!byviewpirce)
            {
                ((DbFactory)db).Update(main_table, new { p_price = 0 }, null);
                ((DbFactory)db).Update(sub_table, new { 原价 = 0, 现价 = 0, 结算价 = 0 }, null);
            }
        }
        /// <summary>
        /// 获取店铺计划打印表
        /// </summary>
        /// <param name="db">数据库实体</param>
        /// <param name="main_table">临时主表</param>
        /// <param name="sub_table">临时明细表</param>
        /// <param name="id">单据ID</param>
        /// <param name="company">公司编号</param>
        /// <param name="byviewcost">是否显示成本价</param>
        /// <param name="byviewpirce">是否显示原价，现价，折扣，结算价</param>
        public void GetPrintIndepotPlanByStyleTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // This layout prints one line per style rather than per size, but the header is still
            // built the same way first.
            string sql = GetPrintIndepotPlanMainSql();
            ((DbFactory)db).Execute(string.Format(sql, main_table), new { id = id, company = company ?? string.Empty });

            // The shared detail SQL supplies #Temp1; its size numbering is computed but not used
            // by the grouping below.
            sql = GetPrintIndepotPlanSubSql();
            // Lines of one style are merged only when their settlement price and comment also
            // match, so two prices for one style give two rows. 序号 numbers the rows by style code,
            // and 结算金额 is recomputed as quantity times settlement price: 4 pieces at 30 and 2 at
            // 30 under the same comment give one row with 数量 6 and 结算金额 180. sub_table has no cost
            // columns, so a false byviewcost only zeroes p_cost in the header. A false byviewpirce
            // clears the settlement price and amount here.
            sql += @"
SELECT ROW_NUMBER() OVER(ORDER BY 款式编号) AS 序号,款式编号,款式名称,助记码,SUM(数量) AS 数量,结算价,SUM(数量*结算价) AS 结算金额,备注
INTO {0}
FROM #Temp1 
GROUP BY 款式编号,款式名称,助记码,结算价,备注";
            ((DbFactory)db).Execute(string.Format(sql, sub_table), new { id = id });
            //不显示成本
            if (!byviewcost)
            {
                ((DbFactory)db).Update(main_table, new { p_cost = 0 }, null);
            }
            //不显示原价，现价，折扣，结算价
            if (!byviewpirce)
            {
                ((DbFactory)db).Update(main_table, new { p_price = 0 }, null);
                ((DbFactory)db).Update(sub_table, new { 结算金额 = 0, 结算价 = 0 }, null);
            }
        }
    }
}
