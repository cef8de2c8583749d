/*
 * Builds the print tables for one move plan bill. Each public method first runs the shared header
 * query into main_table. It then runs a batch of temporary-table SQL that writes the detail grid
 * into sub_table, and finally zeroes the cost and price columns the viewer may not see. The seven-
 * and ten-column methods place each size by its position among the sizes actually on the bill. The
 * Rises methods place sizes by each style's report size group and also write those group headers
 * into size_table. All SQL takes the bill id as @id, table names enter through string.Format, and
 * every call casts db to DbFactory, so another DbBase fails.
 */
using System;
using System.Linq;
using Cloud.Public;
using System.Data.SqlClient;

namespace RENVAREX.Print.DataAccess
{
    /// <summary>
    /// Keeps no fields. Each method works only through the db argument and the table names it
    /// receives, so one instance can serve any number of bills, and calls for different bills do
    /// not share state inside this class.
    /// </summary>
    public class DAPrintMSellPlan
    {
        /// <summary>
        /// 打印语句
        /// </summary>
        /// <param name="company">公司名称</param>
        /// <returns></returns>
        private string GetPrintMSellPlanMainSql(string company)
        {
            // Each single quote is doubled so the company name stays inside the quoted SQL literal
            // it is spliced into; for example, O'Neil becomes O''Neil. A null company stays null,
            // and C# string concatenation adds nothing for null, so the company column then holds
            // an empty string.
            string safeCompany = company == null ? null : company.Replace("'", "''");
            // One header row per plan. Both depots are joined with INNER JOIN, so a plan whose
            // setdepot_id or depot_id has no b_depot row yields no row at all. sub_znums sums nums
            // over every sub line of the plan and is NULL when the plan has none. The {0} after
            // into is filled by the caller's string.Format with the target table name, and @id is
            // bound from the caller's anonymous object.
            string sql_main = @"SELECT  '" + safeCompany + @"' AS company,a.* ,
                                    b.depotid AS setdepotid ,
                                    b.s_name AS setdepot_name ,
                                    c.depotid ,
                                    c.s_name AS depot_name,c.st_container_type,
                                    (SELECT SUM(t1.nums) FROM u_moveplansub t1 WHERE t1.code=a.id) AS sub_znums
                           into {0}
                           FROM    dbo.u_moveplan a
                                   INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
                                   INNER JOIN dbo.b_depot c ON a.depot_id = c.id
                           where a.id=@id";
            // The text is returned with {0} still unfilled, and it must be formatted before it is
            // executed, since SELECT INTO needs a real table name there.
            return sql_main;
        }

        /// <summary>
        /// 明细sql
        /// </summary>
        /// <returns></returns>
        private string GetPrintMSellPlanSubSql()
        {
            // First half of the fixed-grid detail batch. It ends with #Temp1 and writes no output
            // table, so callers append their own final SELECT that reads these temp tables by
            // name. #TempSize takes each distinct size used by the bill's lines, with KeyID from
            // IDENTITY and ORDER BY showorder. #temp_seat holds style, colour and seat triples,
            // with seats found at the plan's setdepot. #Temp1 keeps nonzero lines, each with its
            // size's KeyID, or 11 when no sizeid match exists, and its seats joined by STUFF and
            // FOR XML PATH; for example, A1 and B2 give A1,B2.
            string sql_sub = @"IF OBJECT_ID('tempdb..#TempSize')<>0 DROP TABLE #TempSize;	   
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
	FROM dbo.u_moveplansub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	WHERE a.code = @BillID
	GROUP BY b.size_id
) AS b ON sub.id =  b.size_id
ORDER BY sub.showorder

IF OBJECT_ID('tempdb..#temp_seat')<>0 DROP TABLE #temp_seat
select d1.style_id,d1.color_id,d2.seatid 
INTO #temp_seat
from u_moveplan AS a
left join u_moveplansub b on a.id = b.code
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.setdepot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
where a.id = @BillID
group by d1.style_id,d1.color_id,d2.seatid 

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
        g.seatid AS 仓位,
        CASE WHEN e.KeyID IS NOT NULL THEN e.KeyID ELSE 11 END AS KeyID
INTO #Temp1
FROM dbo.u_moveplansub a
LEFT JOIN b_clothing f on a.clothing_id=f.id
LEFT JOIN dbo.b_style b ON f.style_id = b.id
LEFT JOIN dbo.b_color c ON f.color_id = c.id
LEFT JOIN dbo.b_size d ON f.size_id = d.id
LEFT JOIN dbo.#TempSize AS e ON e.sizeid = d.sizeid
LEFT JOIN (
    SELECT a.style_id,a.color_id,
    STUFF((select ','+seatid from #temp_seat t1 WHERE t1.style_id=a.style_id AND t1.color_id=a.color_id for xml path('')),1,1,'') as seatid
    FROM #temp_seat as a 
    GROUP BY a.style_id,a.color_id
) AS g ON g.style_id=b.id and g.color_id=c.id
WHERE ISNULL(a.nums,0)!=0 AND a.code=@BillID";

            // This text contains no placeholder and no braces, so string.Format leaves it intact
            // once a caller appends a final SELECT that contains {0}.
            return sql_sub;
        }
        /// <summary>
        /// 行式打印视图七码
        /// </summary>
        /// <param name="db"></param>
        /// <param name="main_table"></param>
        /// <param name="sub_table"></param>
        /// <param name="id"></param>
        /// <param name="company"></param>
        /// <param name="byviewcost"></param>
        /// <param name="byviewpirce"></param>
        public void GetPrintMSellPlanSevenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // The header table is built before the detail batch. Both steps use the same id, and
            // the Update calls at the end need main_table to exist already.
            string sql = GetPrintMSellPlanMainSql(company);
            ((DbFactory)db).Execute(string.Format(sql, main_table), new { id = id });
            // The batch drops #TempSize, #Temp1, #Temp2 and #temp_seat when they exist, so running
            // it again on the same connection does not collide with temp tables left by an earlier
            // call.
            sql = GetPrintMSellPlanSubSql();
            // Seven-column grid. #Temp1 rows are grouped per style, colour, price fields and seat,
            // and system_xuhao numbers the groups in seat, style, colour order. 尺码1 to 尺码7 and
            // 尺码编号1 to 尺码编号7 come from #TempSize and are null when the bill has fewer sizes. size1
            // to size6 use ELSE null, so an empty column stays null. size7 is the rest of the
            // total, so it catches KeyID 7, any KeyID above 7 and the fallback 11. Example: 3 at
            // KeyID 1, 4 at KeyID 2 and 2 at KeyID 9 give size1=3, size2=4 and size7=9-3-4=2.
            sql += @"
SELECT ROW_NUMBER() OVER(ORDER BY a.仓位,a.款式编号,a.颜色编号) AS system_xuhao,
A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,A.仓位,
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
            ((DbFactory)db).Execute(string.Format(sql, sub_table), new { id = id });
            // These updates run after both tables exist. The column names must match what the SQL
            // produced. jcsums can only come from the a.* columns of u_moveplan, because the
            // header query adds no column of that name. In this grid sub_table carries 成本价 and
            // 成本金额.
            if (!byviewcost)
            {
                ((DbFactory)db).Update(main_table, new { jcsums = 0 }, null);
                ((DbFactory)db).Update(sub_table, new { 成本价 = 0, 成本金额 = 0 }, null);
            }
            // This check is independent of the cost flag, so the cost columns, the price columns,
            // both or neither may be zeroed. In sub_table the price step touches only 原价, 现价 and
            // 折扣.
            if (!byviewpirce)
            {
                ((DbFactory)db).Update(main_table, new { jpsums = 0 }, null);
                ((DbFactory)db).Update(sub_table, new { 原价 = 0, 现价 = 0, 折扣 = 0 }, null);
            }
        }

        /// <summary>
        /// 行式打印视图十码
        /// </summary>
        /// <param name="db"></param>
        /// <param name="main_table"></param>
        /// <param name="sub_table"></param>
        /// <param name="id"></param>
        /// <param name="company"></param>
        /// <param name="byviewcost"></param>
        /// <param name="byviewpirce"></param>
        public void GetPrintMSellPlanTenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // The header step is identical to the seven-column method and must come first, for the
            // same reason.
            string sql = GetPrintMSellPlanMainSql(company);
            ((DbFactory)db).Execute(string.Format(sql, main_table), new { id = id });
            // The shared detail batch is reused unchanged, so #TempSize KeyIDs and the fallback 11
            // work exactly as they do in the seven-column grid.
            sql = GetPrintMSellPlanSubSql();
            // Same grouping as the seven-column grid, but with ten header pairs. size1 to size9
            // are direct sums, and size10 is the total minus those nine, so it holds KeyID 10,
            // anything higher and the fallback 11. Example: a total of 12 with 10 spread over
            // KeyIDs 1 to 9 leaves size10 at 2. This select lists 仓位 before 结算价, which changes the
            // column order of sub_table but not its contents.
            sql += @"
SELECT ROW_NUMBER() OVER(ORDER BY a.仓位,a.款式编号,a.颜色编号) AS system_xuhao,
    A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.仓位,A.结算价,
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

            ((DbFactory)db).Execute(string.Format(sql, sub_table), new { id = id });
            // The cost column names match this grid's aliases, 成本价 and 成本金额, as they do in the
            // seven-column grid.
            if (!byviewcost)
            {
                ((DbFactory)db).Update(main_table, new { jcsums = 0 }, null);
                ((DbFactory)db).Update(sub_table, new { 成本价 = 0, 成本金额 = 0 }, null);
            }
            // The price columns are zeroed only after the grid exists, and independently of the
            // cost flag.
            if (!byviewpirce)
            {
                ((DbFactory)db).Update(main_table, new { jpsums = 0 }, null);
                ((DbFactory)db).Update(sub_table, new { 原价 = 0, 现价 = 0, 折扣 = 0 }, null);
            }
        }

        /// <summary>
        /// 行式打印视图自定义七码
        /// </summary>
        /// <param name="db"></param>
        /// <param name="main_table"></param>
        /// <param name="size_table"></param>
        /// <param name="sub_table"></param>
        /// <param name="id"></param>
        /// <param name="byviewcost"></param>
        /// <param name="byviewpirce"></param>
        public void GetPrintMSellPlanRisesSevenSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // The Rises variants share the header step with the fixed grids. They also build
            // size_table from report size groups, which is why they take an extra table name.
            string sql = GetPrintMSellPlanMainSql(company);
            ((DbFactory)db).Execute(string.Format(sql, main_table), new { id = id });
            // Header batch for size_table. Styles come from u_moveplanstyle for the bill, not from
            // its sub lines, and each style's rptsizegrp_id selects a group in b_sizegroups. Sizes
            // in a group are numbered Size1, Size2 and so on by showorder, and GROUP BY collapses
            // repeats when several styles share a group. A KeyId is tested by stripping 'Size' and
            // casting, so Size9 gives 9, and positions past 7 are deleted. After trimming, PIVOT
            // with MAX gives one row per SType with Size1 to Size7 size codes.
            sql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_moveplan a
	INNER JOIN u_moveplanstyle b ON a.id=b.code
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

            // #Temp is rebuilt here with b_size.id instead of sizeid, because detail lines join on
            // the size id. The INNER JOIN to #Temp drops any line whose size is not in its style's
            // group; positions past 7 are numbered Size7. Totals per style, colour, discount and
            // settlement price are computed first and joined onto every line, so that PIVOT groups
            // on them and yields one row per style, colour, price and seat. Size7 is the total
            // minus Size1..Size6, so it holds position 7 and every higher one.
            sql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_moveplan a
	INNER JOIN u_moveplanstyle b ON a.id=b.code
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
select d1.style_id,d1.color_id,d2.seatid 
INTO #temp_seat
from u_moveplan a
left join u_moveplansub b on a.id = b.code
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.setdepot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
where a.id=@BillID
group by d1.style_id,d1.color_id,d2.seatid

SELECT d.styleid,d.s_name,d.helpid,e.colorid,e.colorname,d.j_cost, d.j_price,d.x_price,b.discount,b.s_price,b.nums,g.KeyId,i.seatid
INTO #Temp1
FROM dbo.u_moveplansub b
INNER JOIN dbo.b_clothing c ON b.clothing_id=c.id
INNER JOIN dbo.b_style AS d ON c.style_id=d.id
INNER JOIN dbo.b_color AS e ON c.color_id=e.id
INNER JOIN dbo.b_size AS f ON c.size_id=f.id
INNER JOIN #Temp AS g ON g.SType=d.rptsizegrp_id AND g.SizeId=f.id
LEFT JOIN (
    SELECT a.style_id,a.color_id,
    STUFF((select ','+seatid from #temp_seat t1 WHERE t1.style_id=a.style_id AND t1.color_id=a.color_id for xml path('')),1,1,'') as seatid
    FROM #temp_seat as a 
    GROUP BY a.style_id,a.color_id
) i ON i.style_id = d.id and i.color_id = e.id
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
SELECT ROW_NUMBER() OVER(ORDER BY a.seatid,a.styleid,a.colorid) AS system_xuhao, 
       a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额,Size1,Size2,Size3,Size4,Size5,Size6,total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)) AS Size7,total AS 小计,a.seatid
INTO {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6)) AS A 
ORDER BY a.seatid,a.styleid,a.colorid

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            ((DbFactory)db).Execute(string.Format(sql, sub_table), new { id = id });
            // This grid names the cost column 成本, not 成本价, so these updates use 成本 to match the
            // table just built.
            if (!byviewcost)
            {
                ((DbFactory)db).Update(main_table, new { jcsums = 0 }, null);
                ((DbFactory)db).Update(sub_table, new { 成本 = 0, 成本金额 = 0 }, null);
            }
            // The price columns are zeroed in both tables whenever price viewing is off, whatever
            // the cost flag says.
            if (!byviewpirce)
            {
                ((DbFactory)db).Update(main_table, new { jpsums = 0 }, null);
                ((DbFactory)db).Update(sub_table, new { 原价 = 0, 现价 = 0, 折扣 = 0 }, null);
            }
        }

        /// <summary>
        /// 行式打印视图自定义十码
        /// </summary>
        /// <param name="db"></param>
        /// <param name="main_table"></param>
        /// <param name="size_table"></param>
        /// <param name="sub_table"></param>
        /// <param name="id"></param>
        /// <param name="byviewcost"></param>
        /// <param name="byviewpirce"></param>
        public void GetPrintMSellPlanRisesTenSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // The header row goes into main_table before the size and detail tables are built.
            string sql = GetPrintMSellPlanMainSql(company);
            ((DbFactory)db).Execute(string.Format(sql, main_table), new { id = id });
            // Same size-group header build as the seven-column Rises method, with the cut at 10.
            // Positions 11 and up are deleted, and the pivot spreads Size1 to Size10, so a group
            // with 12 sizes shows only its first ten codes.
            sql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_moveplan a
	INNER JOIN u_moveplanstyle b ON a.id=b.code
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

            // Detail lines at positions above 10 are numbered Size10 in #Temp. Size10 is the
            // total minus Size1..Size9, which leaves position 10 and every higher one.
            sql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_moveplan a
	INNER JOIN u_moveplanstyle b ON a.id=b.code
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
select d1.style_id,d1.color_id,d2.seatid 
INTO #temp_seat
from u_moveplan a
left join u_moveplansub b on a.id = b.code
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.setdepot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
where a.id=@BillID
group by d1.style_id,d1.color_id,d2.seatid

SELECT d.styleid,d.s_name,d.helpid,e.colorid,e.colorname,d.j_cost, d.j_price,d.x_price,b.discount,b.s_price,b.nums,g.KeyId,i.seatid
INTO #Temp1
FROM dbo.u_moveplansub b
INNER JOIN dbo.b_clothing c ON b.clothing_id=c.id
INNER JOIN dbo.b_style AS d ON c.style_id=d.id
INNER JOIN dbo.b_color AS e ON c.color_id=e.id
INNER JOIN dbo.b_size AS f ON c.size_id=f.id
INNER JOIN #Temp AS g ON g.SType=d.rptsizegrp_id AND g.SizeId=f.id
LEFT JOIN (
    SELECT a.style_id,a.color_id,
    STUFF((select ','+seatid from #temp_seat t1 WHERE t1.style_id=a.style_id AND t1.color_id=a.color_id for xml path('')),1,1,'') as seatid
    FROM #temp_seat as a 
    GROUP BY a.style_id,a.color_id
) i ON i.style_id = d.id and i.color_id = e.id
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
SELECT ROW_NUMBER() OVER(ORDER BY a.seatid,a.styleid,a.colorid) AS system_xuhao, 
       a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额,Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)+ISNULL(Size7,0)+ISNULL(Size8,0)+ISNULL(Size9,0)) AS Size10,total AS 小计,a.seatid
INTO {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9)) AS A 
ORDER BY a.seatid,a.styleid,a.colorid

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            ((DbFactory)db).Execute(string.Format(sql, sub_table), new { id = id });
            // The cost columns here are 成本 and 成本金额, matching the aliases in the detail batch
            // above.
            if (!byviewcost)
            {
                ((DbFactory)db).Update(main_table, new { jcsums = 0 }, null);
                ((DbFactory)db).Update(sub_table, new { 成本 = 0, 成本金额 = 0 }, null);
            }
            // The price columns are zeroed last, after both tables exist.
            if (!byviewpirce)
            {
                ((DbFactory)db).Update(main_table, new { jpsums = 0 }, null);
                ((DbFactory)db).Update(sub_table, new { 原价 = 0, 现价 = 0, 折扣 = 0 }, null);
            }
        }
        /// <summary>
        /// 行式打印视图自定义十码按5个一排
        /// </summary>
        /// <param name="db"></param>
        /// <param name="main_table"></param>
        /// <param name="size_table"></param>
        /// <param name="sub_table"></param>
        /// <param name="id"></param>
        /// <param name="byviewcost"></param>
        /// <param name="byviewpirce"></param>
        public void GetPrintMSellPlanRisesTenFiveSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // The header step is identical to the other methods and runs first.
            string sql = GetPrintMSellPlanMainSql(company);
            ((DbFactory)db).Execute(string.Format(sql, main_table), new { id = id });
            // Same header build with the cut at 15: positions above 15 are deleted, and the pivot
            // spreads Size1 to Size15. For example, a group of 16 sizes keeps its first fifteen by
            // showorder.
            sql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_moveplan a
	INNER JOIN u_moveplanstyle b ON a.id=b.code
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
            ((DbFactory)db).Execute(string.Format(sql, size_table), new { id = id });

            // Lines at positions above 15 are numbered Size15. Size15 is the total minus
            // Size1..Size14. For example, a total of 20 with 18 spread over positions 1 to 14
            // leaves 2 in Size15.
            sql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_moveplan a
	INNER JOIN u_moveplanstyle b ON a.id=b.code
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
select d1.style_id,d1.color_id,d2.seatid 
INTO #temp_seat
from u_moveplan a
left join u_moveplansub b on a.id = b.code
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.setdepot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
where a.id=@BillID
group by d1.style_id,d1.color_id,d2.seatid

SELECT d.styleid,d.s_name,d.helpid,e.colorid,e.colorname,d.j_cost, d.j_price,d.x_price,b.discount,b.s_price,b.nums,g.KeyId,i.seatid
INTO #Temp1
FROM dbo.u_moveplansub b
INNER JOIN dbo.b_clothing c ON b.clothing_id=c.id
INNER JOIN dbo.b_style AS d ON c.style_id=d.id
INNER JOIN dbo.b_color AS e ON c.color_id=e.id
INNER JOIN dbo.b_size AS f ON c.size_id=f.id
INNER JOIN #Temp AS g ON g.SType=d.rptsizegrp_id AND g.SizeId=f.id
LEFT JOIN (
    SELECT a.style_id,a.color_id,
    STUFF((select ','+seatid from #temp_seat t1 WHERE t1.style_id=a.style_id AND t1.color_id=a.color_id for xml path('')),1,1,'') as seatid
    FROM #temp_seat as a 
    GROUP BY a.style_id,a.color_id
) i ON i.style_id = d.id and i.color_id = e.id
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
SELECT ROW_NUMBER() OVER(ORDER BY a.seatid,a.styleid,a.colorid) AS system_xuhao, 
       a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额,Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,Size10,Size11,Size12,Size13,Size14,total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)+ISNULL(Size7,0)+ISNULL(Size8,0)+ISNULL(Size9,0)+ISNULL(Size10,0)+ISNULL(Size11,0)+ISNULL(Size12,0)+ISNULL(Size13,0)+ISNULL(Size14,0)) AS Size15,total AS 小计,a.seatid
INTO {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,Size10,Size11,Size12,Size13,Size14)) AS A 
ORDER BY a.seatid,a.styleid,a.colorid

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            ((DbFactory)db).Execute(string.Format(sql, sub_table), new { id = id });
            // The cost columns use the 成本 alias shared by all the Rises grids.
            if (!byviewcost)
            {
                ((DbFactory)db).Update(main_table, new { jcsums = 0 }, null);
                ((DbFactory)db).Update(sub_table, new { 成本 = 0, 成本金额 = 0 }, null);
            }
            // The price columns are zeroed independently of the cost flag.
            if (!byviewpirce)
            {
                ((DbFactory)db).Update(main_table, new { jpsums = 0 }, null);
                ((DbFactory)db).Update(sub_table, new { 原价 = 0, 现价 = 0, 折扣 = 0 }, null);
            }
        }
    }
}
