/*
 * Copies one order bill (u_make header plus its u_makesub lines) into named print tables for a
 * report, through a caller-supplied DbBase connection and SELECT INTO. Every method except
 * GetPrintSupplier works the same way. It first copies the header, with supplier and depot names,
 * into main_table through GetPrintMakeMainSql. It then builds sub_table (and, in the Rises
 * methods, a size-header table) from one multi-statement batch that stages rows in session temp
 * tables. Last, it sets cost or list-price columns in those print tables to 0 when the matching
 * flag is false. The methods differ in how quantities spread over size columns: 7, 10 or 15
 * buckets from the sizes on the bill, buckets per report size group, or one row per line.
 */
using Cloud.Public;
using System.Text;

namespace RENVAREX.Print.DataAccess
{
    /// <summary>
    /// 企业订货单-Sql模板
    /// <ModifyList>
    /// 修改标识  修改日期     修改人员      修改描述
    /// 
    /// </ModifyList>
    /// </summary>
    public class DAPrintMake
    {
        /// <summary>
        /// Prepares a value for a single-quoted T-SQL literal inside a template that later goes
        /// through string.Format. Single quotes are doubled for SQL, and braces are doubled so that
        /// Format neither throws on them nor substitutes into them. Null becomes an empty literal.
        /// Example: A'B{C} becomes A''B{{C}}, and after Format the SQL holds 'A''B{C}'.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return (value ?? "").Replace("'", "''").Replace("{", "{{").Replace("}", "}}");
        }

        private string GetPrintMakeMainSql(string company)
        {
            // The inner joins to b_supplier and b_depot mean that a bill whose supplier or depot
            // row is missing gives an empty header table, not an error. sub_znums totals all
            // u_makesub quantities for the bill, including the zero-quantity lines that the detail
            // queries drop, and is NULL when the bill has no lines. a.* is where the j_cost_sums
            // and j_price_sums columns written by the masking updates come from. SELECT INTO
            // creates the target table, so the name put in {0} must not exist yet.
            string sql = @"SELECT  '" + EscapeLiteral(company) + @"' AS company,a.* ,
                                    b.supplierid ,
                                    b.s_name AS supplier_name ,
                                    c.depotid ,
                                    c.s_name AS depot_name ,c.st_container_type,
                                    (SELECT SUM(t1.nums) FROM u_makesub t1 WHERE t1.code=a.id) AS sub_znums
                           into {0}
                           FROM    dbo.u_make a
                                    INNER JOIN dbo.b_supplier b ON a.supplier_id = b.id
                                    INNER JOIN dbo.b_depot c ON a.depot_id = c.id
                           where a.id=@id";

            return sql;
        }

        /// <summary>
        /// GetPrintMakeSubSql企业订货单明细
        /// </summary>
        /// <returns></returns>
        private string GetPrintMakeSubSql(string file_url)
        {
            // Staging batch shared by the methods that don't use report size groups; it only fills
            // session temp tables, and callers append their final SELECT to the same string. The
            // leading drops clear tables left by an earlier run on the same connection, which
            // would otherwise make SELECT INTO fail. #TempSize numbers each distinct size on the
            // bill's lines as KeyID 1, 2, 3..., ordered by b_size.showorder. #Temp1 holds one row
            // per nonzero line with its amounts (quantity times each price) and the KeyID of its
            // size. A line whose size code is not in #TempSize gets KeyID 11. Style extras come
            // from u_makestyle, aggregated with MAX per style.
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
	FROM dbo.u_makesub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	WHERE a.code = @BillID
	GROUP BY b.size_id
) AS b ON sub.id =  b.size_id
ORDER BY sub.showorder

SELECT b.id AS style_id,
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
       CASE WHEN e.KeyID IS NOT NULL THEN e.KeyID ELSE 11 END AS KeyID,
       '" + EscapeLiteral(file_url) + @"'+b.image_url AS 图片,
       b.st_buyer AS 买手,
       b.st_sup_stycode AS 供应商款式编号,
       b.st_sup_stycard AS 包装卡片,
       g.get_date AS 款式到货日期,
       g.st_seed AS 种子,
       g.st_diamond AS 水钻,
       g.st_plating AS 电镀色
INTO #Temp1
FROM dbo.u_makesub a
     LEFT JOIN b_clothing f on a.clothing_id=f.id
     LEFT JOIN dbo.b_style b ON f.style_id = b.id
     LEFT JOIN dbo.b_color c ON f.color_id = c.id
     LEFT JOIN dbo.b_size d ON f.size_id = d.id
     LEFT JOIN dbo.#TempSize AS e ON e.sizeid = d.sizeid
     LEFT JOIN (
         SELECT t1.style_id,MAX(t1.get_date) AS get_date,MAX(st_seed) AS st_seed,MAX(st_diamond) AS st_diamond,MAX(st_plating) AS st_plating
         FROM dbo.u_makestyle AS t1
         WHERE t1.code = @BillID
         GROUP BY t1.style_id
     ) AS g ON f.style_id = g.style_id
WHERE ISNULL(a.nums,0) != 0 AND a.code = @BillID";

            // Callers always append a SELECT ... INTO {0} and run string.Format over the whole
            // string, which is why file_url had its braces doubled. The image column is that
            // escaped prefix joined to b_style.image_url.
            return sql;
        }

        /// <summary>
        /// GetPrintMakeSevenSizeTable企业订货单明细(按行相同款式颜色并列，按列按尺码转置为单列)
        /// </summary>
        /// <param name="db">数据访问对象</param>
        /// <param name="main_table">表名(表:print_make)</param>
        /// <param name="sub_table">表名(表:print_makesub_p)</param>
        /// <param name="id"></param>
        /// <param name="company"></param>
        /// <param name="byviewcost">不显示成本 false不显示成本 true显示成本</param>
        /// <param name="byviewpirce">不显示零售价  false不显示零售价 true显示零售价</param>
        public void GetPrintMakeSevenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            /*根据参数赋值主表*/
            string main_sql = GetPrintMakeMainSql(company);
            // The header comes first because the masking updates at the end of the method write
            // into main_table.
            db.Execute(string.Format(main_sql, main_table), new { id });
            /*获得订单明细表*/
            string sl_sql = GetPrintMakeSubSql("");
            // Gives one output row per style and colour with the same unit prices, discount and
            // settlement price, so a style-colour ordered at two settlement prices gives two rows.
            // size1..size6 sum the quantities with KeyID 1..6 and stay NULL when there are none.
            // size7 is the whole total minus those six, so it collects KeyID 7 and above,
            // including the fallback 11. Example: KeyIDs 7, 8 and 9 with quantities 6, 7 and 8
            // give size7 = 21. Each 尺码n header repeats the same #TempSize name on every row, so
            // 尺码7 names only the seventh size.
            sl_sql +=@"
SELECT A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,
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
            // Staging and the final SELECT INTO run as one batch, so #TempSize and #Temp1 are
            // visible to the pivot. Format fills only the {0} placeholder with sub_table.
            db.Execute(string.Format(sl_sql, sub_table), new { id });
            //如果不显示成本 单价和金额设为0
            if (!byviewcost)
            {
                // Masking runs after the tables are built, so the totals were computed from real
                // costs and only the copies in the print tables are zeroed; the updates name only
                // main_table and sub_table, not u_make or u_makesub. The condition argument is
                // passed as null.
                db.Update(main_table, new { j_cost_sums = 0 }, null);
                // These column names must match the Chinese aliases from the detail SELECT; the
                // Rises methods alias cost as 成本, so their updates use that name instead.
                db.Update(sub_table, new { 成本价 = 0, 成本金额 = 0 }, null);
            }
            //如果不显示零售价 单价和金额设为0
            if (!byviewpirce)
            {
                db.Update(main_table, new { j_price_sums = 0 }, null);
                db.Update(sub_table, new { 原价 = 0, 原价金额 = 0, 现价 = 0 }, null);
            }
        }


        /// <summary>
        /// GetPrintMakeTenSizeTable企业订货单明细(按行相同款式颜色并列，按列按尺码转置为单列)
        /// </summary>
        /// <param name="db">数据访问对象</param>
        /// <param name="main_table">表名(表:print_make)</param>
        /// <param name="sub_table">表名(表:print_makesub_p)</param>
        /// <param name="id"></param>
        /// <param name="company"></param>
        /// <param name="byviewcost">不显示成本 false不显示成本 true显示成本</param>
        /// <param name="byviewpirce">不显示零售价  false不显示零售价 true显示零售价</param>
        public void GetPrintMakeTenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            /*根据参数赋值主表*/
            string main_sql = GetPrintMakeMainSql(company);
            // Same header step as the seven-bucket method, and the masking below depends on it.
            db.Execute(string.Format(main_sql, main_table), new { id });
            /*获得订单明细表*/
            string sl_sql = GetPrintMakeSubSql("");
            // Ten-bucket version of the same pivot: size1..size9 hold KeyID 1..9, and size10 is
            // the total minus those nine. size10 therefore also takes KeyID 10 and above,
            // including lines with the fallback KeyID 11. Example: a bill using twelve sizes puts
            // KeyIDs 10, 11 and 12 into size10, while 尺码10 shows only the tenth size's name.
            sl_sql += @"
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
            db.Execute(string.Format(sl_sql, sub_table), new { id });
            //如果不显示成本 单价和金额设为0
            if (!byviewcost)
            {
                // The two flags are checked independently; with both false, the header gets both
                // sums zeroed by two separate updates.
                db.Update(main_table, new { j_cost_sums = 0 }, null);
                db.Update(sub_table, new { 成本价 = 0, 成本金额 = 0 }, null);
            }
            //如果不显示零售价 单价和金额设为0
            if (!byviewpirce)
            {
                db.Update(main_table, new { j_price_sums = 0 }, null);
                db.Update(sub_table, new { 原价 = 0, 原价金额 = 0, 现价 = 0 }, null);
            }
        }


        /// <summary>
        /// GetPrintMakeRisesSevenSizeTable企业订货单明细多尺码转换列(主要服务于鞋业)
        /// </summary>
        /// <param name="db">数据访问对象</param>
        /// <param name="main_table">表名(企业订货单主单，表:print_make)</param>
        /// <param name="size_table">表名(企业订货单尺码表，表:print_makesub_p_size)</param>
        /// <param name="sub_table">表名(企业订货单明细表，表:print_makesub_p)</param>
        /// <param name="id"></param>
        /// <param name="company"></param>
        /// <param name="byviewcost">显示成本 false不显示成本 true显示成本</param>
        /// <param name="byviewpirce">显示零售价 false不显示零售价 true显示零售价</param>
        public void GetPrintMakeRisesSevenSizeTable(DbBase db, string main_table,string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            /*根据参数赋值主表*/
            string main_sql = GetPrintMakeMainSql(company);
            db.Execute(string.Format(main_sql, main_table), new { id });

            /*转换表头尺码列为单行*/
            string size_sql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_make a
	INNER JOIN u_makestyle b ON a.id=b.code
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
            // Builds the size-header table. Each report size group (b_style.rptsizegrp_id) of the
            // styles on the bill gets its sizes numbered Size1, Size2... by showorder, and the
            // GROUP BY means styles sharing a group add nothing. Numbers above 7 are deleted and
            // codes are trimmed. PIVOT then turns each group into one row of SType plus
            // Size1..Size7 size codes, NULL where the group has fewer sizes. Example: a group of
            // nine sizes shows only its first seven codes.
            db.Execute(string.Format(size_sql, size_table), new { id });

            /*转换明细表尺码到行*/
            string sl_sql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_make a
	INNER JOIN u_makestyle b ON a.id=b.code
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
FROM dbo.u_makesub b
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
            // The detail batch rebuilds the numbering the same way but keyed by b_size.id, and
            // sizes numbered past 7 are relabelled Size7 instead of dropped, so their quantities
            // fold into the last column. Inner joins leave out any line whose style has no report
            // size group or whose size is not in that group. Unit cost and list prices come from
            // b_style; discount and settlement price come from the line. The CTE attaches amounts
            // and total per style, colour, discount and settlement price, matching NULL to NULL.
            // PIVOT sums Size1..Size6, and Size7 is the total minus them: total 10, Size1 3, Size2
            // 2 gives Size7 5.
            db.Execute(string.Format(sl_sql, sub_table), new { id });
            //如果不显示成本 单价和金额设为0
            if (!byviewcost)
            {
                db.Update(main_table, new { j_cost_sums = 0 }, null);
                // The Rises detail aliases cost as 成本, so that column is zeroed here.
                db.Update(sub_table, new { 成本 = 0, 成本金额 = 0 }, null);
            }
            //如果不显示零售价 单价和金额设为0
            if (!byviewpirce)
            {
                db.Update(main_table, new { j_price_sums = 0 }, null);
                db.Update(sub_table, new { 原价 = 0, 原价金额 = 0, 现价 = 0 }, null);
            }
        }

        /// <summary>
        /// GetPrintMakeRisesTenSizeTable企业订货单明细多尺码转换列(主要服务于鞋业)
        /// </summary>
        /// <param name="db">数据访问对象</param>
        /// <param name="main_table">表名(企业订货单主单，表:print_make)</param>
        /// <param name="size_table">表名(企业订货单尺码表，表:print_makesub_p_size)</param>
        /// <param name="sub_table">表名(企业订货单明细表，表:print_makesub_p)</param>
        /// <param name="id"></param>
        /// <param name="company"></param>
        /// <param name="byviewcost">显示成本 false不显示成本 true显示成本</param>
        /// <param name="byviewpirce">显示零售价 false不显示零售价 true显示零售价</param>
        public void GetPrintMakeRisesTenSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            /*根据参数赋值主表*/
            string main_sql = GetPrintMakeMainSql(company);
            db.Execute(string.Format(main_sql, main_table), new { id });

            /*转换表头尺码列为单行*/
            string size_sql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_make a
	INNER JOIN u_makestyle b ON a.id=b.code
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
            // Ten-column size header: same as the seven-column version, but it keeps Size1..Size10
            // and deletes numbers above 10.
            db.Execute(string.Format(size_sql, size_table), new { id });

            /*转换明细表尺码到行*/
            string sl_sql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_make a
	INNER JOIN u_makestyle b ON a.id=b.code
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
FROM dbo.u_makesub b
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
            // Same detail batch with ten columns: sizes numbered past 10 become Size10, PIVOT
            // fills Size1..Size9, and Size10 is the total minus those nine. Example: a group of
            // twelve sizes with quantity 1 on each gives Size10 = 3.
            db.Execute(string.Format(sl_sql, sub_table), new { id });
            //如果不显示成本 单价和金额设为0
            if (!byviewcost)
            {
                db.Update(main_table, new { j_cost_sums = 0 }, null);
                db.Update(sub_table, new { 成本 = 0, 成本金额 = 0 }, null);
            }
            //如果不显示零售价 单价和金额设为0
            if (!byviewpirce)
            {
                db.Update(main_table, new { j_price_sums = 0 }, null);
                db.Update(sub_table, new { 原价 = 0, 原价金额 = 0, 现价 = 0 }, null);
            }
        }

        /// <summary>
        /// GetPrintSupplier供应商SQL
        /// </summary>
        public void GetPrintSupplier(DbBase db, string supplier_table, string id)
        {
            // The builder holds a single statement; AppendLine only adds a trailing newline to the
            // SQL.
            StringBuilder strSql = new StringBuilder();

            // Copies the supplier's name and contact columns for the bill. An id with no bill, or
            // a bill with no matching supplier, leaves the created table empty.
            strSql.AppendLine(@"
SELECT b.s_name,b.st_lx_name,b.st_phone,b.st_tel,b.st_add
INTO {0}
FROM dbo.u_make AS a
INNER JOIN dbo.b_supplier AS b ON a.supplier_id = b.id
WHERE a.id = @id");

            // {0} becomes supplier_table, which SELECT INTO creates, so that name must not exist
            // yet.
            db.Execute(string.Format(strSql.ToString(), supplier_table), new { id });
        }



        /// <summary>
        /// GetPrintMakeSevenSizeTableByImage企业订货单明细(按行相同款式颜色并列，按列按尺码转置为单列,带图片)
        /// </summary>
        /// <param name="db">数据访问对象</param>
        /// <param name="main_table">表名(表:print_make)</param>
        /// <param name="sub_table">表名(表:print_makesub_p)</param>
        /// <param name="id"></param>
        /// <param name="company"></param>
        /// <param name="byviewcost">不显示成本 false不显示成本 true显示成本</param>
        /// <param name="byviewpirce">不显示零售价  false不显示零售价 true显示零售价</param>
        public void GetPrintMakeSevenSizeTableByImage(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce, string file_url)
        {
            /*根据参数赋值主表*/
            string main_sql = GetPrintMakeMainSql(company);
            // Header first, as in the other methods, because masking writes into main_table.
            db.Execute(string.Format(main_sql, main_table), new { id });
            /*获得订单明细表*/
            string sl_sql = GetPrintMakeSubSql(file_url);
            // Fifteen buckets: size1..size14 for KeyID 1..14 and size15 as the remainder, so lines
            // with the fallback KeyID 11 are counted in size11 together with lines of an eleventh
            // size. Rows are grouped by style_id as well as style code, colour and prices. Text
            // columns such as buyer, remark and image are reduced with MAX, taking one value per
            // group. system_xuhao numbers the grouped rows by style code, then colour code. The
            // clustered index is created in the same batch, and {0} appears twice so Format fills
            // both.
            sl_sql += @"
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
       SUM(A.现价金额) AS 现价金额,SUM(A.结算金额) AS 结算金额,MAX(备注) AS 备注,MAX(图片) AS 图片,
       MAX(供应商款式编号) AS 供应商款式编号,MAX(包装卡片) AS 包装卡片,MAX(款式到货日期) AS 款式到货日期
INTO {0}
FROM #Temp1 AS A
GROUP BY A.style_id,A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";

            // file_url was passed to GetPrintMakeSubSql, so each 图片 value in sub_table carries
            // that prefix.
            db.Execute(string.Format(sl_sql, sub_table), new { id });
            //如果不显示成本 单价和金额设为0
            if (!byviewcost)
            {
                db.Update(main_table, new { j_cost_sums = 0 }, null);
                db.Update(sub_table, new { 成本价 = 0, 成本金额 = 0 }, null);
            }
            //如果不显示零售价 单价和金额设为0
            if (!byviewpirce)
            {
                db.Update(main_table, new { j_price_sums = 0 }, null);
                db.Update(sub_table, new { 原价 = 0, 原价金额 = 0, 现价 = 0 }, null);
            }
        }


        /// <summary>
        /// GetPrintMakeSevenSizeTableOneDimenByImage企业订货单明细(一维 带图片)
        /// </summary>
        /// <param name="db">数据访问对象</param>
        /// <param name="main_table">表名(表:print_make)</param>
        /// <param name="sub_table">表名(表:print_makesub_p)</param>
        /// <param name="id"></param>
        /// <param name="company"></param>
        /// <param name="byviewcost">不显示成本 false不显示成本 true显示成本</param>
        /// <param name="byviewpirce">不显示零售价  false不显示零售价 true显示零售价</param>
        public void GetPrintMakeSevenSizeTableOneDimenByImage(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce, string file_url)
        {
            /*根据参数赋值主表*/
            string main_sql = GetPrintMakeMainSql(company);
            db.Execute(string.Format(main_sql, main_table), new { id });
            /*获得订单明细表*/
            string sl_sql = GetPrintMakeSubSql(file_url);
            // No aggregation: one output row per nonzero line of #Temp1, with 小计 taken directly
            // from the line quantity and the style extras (种子, 水钻, 电镀色) carried through.
            // system_xuhao orders by the clothing code (款号) only, so lines that share a code get
            // whatever order SQL Server picks among them.
            sl_sql += @"
SELECT ROW_NUMBER() OVER(ORDER BY A.款号) AS system_xuhao,A.style_id,
       A.款号,A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.尺码,A.成本价,A.原价,A.现价,A.折扣,A.结算价,A.买手,
       A.数量 AS 小计,A.成本金额,A.原价金额,
       A.现价金额,A.结算金额,A.备注,A.图片,
       A.供应商款式编号,A.包装卡片,A.款式到货日期,A.种子,A.水钻,A.电镀色
INTO {0}
FROM #Temp1 AS A

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";

            db.Execute(string.Format(sl_sql, sub_table), new { id });
            //如果不显示成本 单价和金额设为0
            if (!byviewcost)
            {
                db.Update(main_table, new { j_cost_sums = 0 }, null);
                // The 成本价 and 原价 columns exist here because the rows are copied from #Temp1 under
                // its aliases.
                db.Update(sub_table, new { 成本价 = 0, 成本金额 = 0 }, null);
            }
            //如果不显示零售价 单价和金额设为0
            if (!byviewpirce)
            {
                db.Update(main_table, new { j_price_sums = 0 }, null);
                db.Update(sub_table, new { 原价 = 0, 原价金额 = 0, 现价 = 0 }, null);
            }
        }
    }

}
