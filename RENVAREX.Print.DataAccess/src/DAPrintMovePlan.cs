/*
 * Builds the print tables for one move-plan bill chosen by id. Each public method first copies the
 * bill header, with both depots' codes and names and the summed line quantity, into main_table. It
 * then pivots the bill's lines with a nonzero quantity into rows per style and colour, split
 * further when prices differ, with a fixed count of size quantity columns, in sub_table. Two
 * methods number sizes across the whole bill, so every row shares one set of headings; the other
 * three number sizes inside each style's report size group and write those headings per group into
 * size_table. The last size column is always the row total minus the earlier columns, and cost or
 * price columns are set to 0 when a view flag is false.
 */
using Cloud.Public;

namespace RENVAREX.Print.DataAccess
{
    /// <summary>
    /// Has no fields; every method works only through the DbBase it is given. Table names are
    /// placed into the SQL with string.Format, and SELECT INTO creates them, so each target name
    /// must be a table that does not exist yet.
    /// </summary>
    public class DAPrintMovePlan
    {
        private string GetPrintMovePlanMainSql(string company)
        {
            // The company text is written into the SQL as a literal with each quote doubled, so
            // A'B becomes 'A''B' and null becomes an empty literal; every header row carries it as
            // the company column. sub_znums sums nums over all of the bill's lines, zero-quantity
            // ones included, and is NULL when the bill has no lines.
            string sql = @"SELECT  '" + (company ?? string.Empty).Replace("'", "''") + @"' AS company,a.* ,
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
            return sql;
        }

        /// <summary>
        /// Returns the preparation batch shared by the two bill-wide layouts. It leaves #TempSize
        /// and #Temp1 filled and has no final SELECT, so callers append their pivot query to this
        /// string and run it as one batch, which keeps those temp tables visible to the pivot.
        /// </summary>
        private string GetPrintMovePlanSubSql()
        {
            // #TempSize holds each distinct size used by the bill's lines, found through each
            // line's b_clothing size_id. KeyID numbers these sizes from 1 by IDENTITY in a SELECT
            // ordered by showorder, so a bill using S, M and L with rising showorder gets 1, 2 and
            // 3. #temp_seat lists, per style and colour, the seat and default seat that
            // view_depot_clothing_seat holds for the bill's setdepot_id; its LEFT JOINs keep items
            // with no seat as NULL seat rows. The leading DROP checks let the batch run again on a
            // session that still holds these tables.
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
	FROM dbo.u_moveplansub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	WHERE a.code = @BillID
	GROUP BY b.size_id
) AS b ON sub.id =  b.size_id
ORDER BY sub.showorder

IF OBJECT_ID('tempdb..#temp_seat') <> 0 DROP TABLE #temp_seat;
SELECT d1.style_id,d1.color_id,s1.seatid,s2.seatid AS defseatid
INTO #temp_seat
FROM u_moveplan a
LEFT JOIN u_moveplansub b ON a.id = b.code
LEFT JOIN b_clothing d1 ON b.clothing_id = d1.id
LEFT JOIN view_depot_clothing_seat c1 ON a.setdepot_id = c1.depot_id AND b.clothing_id = c1.clothing_id
LEFT JOIN b_seat s1 ON c1.seat_id = s1.id
LEFT JOIN b_seat s2 ON c1.defseat_id = s2.id
WHERE a.id = @id
GROUP BY d1.style_id,d1.color_id,s1.seatid,s2.seatid;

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
        g.defseatid AS 默认仓位, 
        CASE WHEN e.KeyID IS NOT NULL THEN e.KeyID ELSE 11 END AS KeyID
INTO #Temp1
FROM dbo.u_moveplansub a
LEFT JOIN b_clothing f on a.clothing_id=f.id
LEFT JOIN dbo.b_style b ON f.style_id = b.id
LEFT JOIN dbo.b_color c ON f.color_id = c.id
LEFT JOIN dbo.b_size d ON f.size_id = d.id
LEFT JOIN dbo.#TempSize AS e ON e.sizeid = d.sizeid
LEFT JOIN (
    SELECT a.style_id,a.color_id,MAX(a.defseatid) AS defseatid,
    STUFF((select ','+seatid from #temp_seat t1 WHERE t1.style_id=a.style_id AND t1.color_id=a.color_id for xml path('')),1,1,'') AS seatid
    FROM #temp_seat as a 
    GROUP BY a.style_id,a.color_id
) g ON g.style_id=b.id and g.color_id=c.id
WHERE ISNULL(a.nums,0)!=0 AND a.code=@BillID";
            // #Temp1 keeps one row per line whose nums is neither NULL nor 0, with each amount as
            // nums times the matching unit price, e.g. 3 at j_cost 20 gives 60 in 成本金额. The size
            // is matched to #TempSize by its sizeid text. A line with no match gets KeyID 11,
            // which lies past every explicit size column, so its quantity lands in the layout's
            // remainder column. The seat subquery joins all seat ids of a style and colour with
            // commas, turning ',A1,B2' into 'A1,B2' through STUFF, and keeps the largest default
            // seat.
            return sql;
        }

        /// <summary>
        /// Builds the bill-wide seven-size layout: header first, then the shared preparation batch
        /// with this pivot appended, then the optional masking. The masking must follow both
        /// Execute calls, because the tables it updates exist only once those SELECT INTO
        /// statements have run.
        /// </summary>
        public void GetPrintMovePlanSevenSizeTable(DbBase db, string main_table, string sub_table, string id, string company,bool byviewcost,bool byviewpirce)
        {
            string sql = GetPrintMovePlanMainSql(company);
            db.Execute(string.Format(sql, main_table), new { id = id });

            sql = GetPrintMovePlanSubSql();
            // Groups #Temp1 by style, colour, every unit price, discount and seat, so one style
            // and colour priced two ways gives two rows. Each 尺码n heading is the same on every row
            // and is NULL when the bill uses fewer than n sizes. size1 to size6 use ELSE null, so
            // a size that a row lacks stays blank, while size7 subtracts with ELSE 0. For example,
            // 2 at KeyID 1, 5 at KeyID 3 and 1 at KeyID 9 give size1 2, size2 NULL, size3 5 and
            // size7 8-2-5=1. The 1 at KeyID 9 has no heading of its own.
            sql += @"
SELECT ROW_NUMBER() OVER(ORDER BY A.仓位,A.款式编号,A.颜色编号) AS system_xuhao, 
    A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,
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
    SUM(A.数量) AS 小计,SUM(A.成本金额) AS 成本金额,SUM(A.原价金额) AS 原价金额,SUM(A.现价金额) AS 现价金额,SUM(A.结算金额) AS 结算金额,A.仓位,A.默认仓位
INTO {0}
FROM #Temp1 AS A
GROUP BY A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,A.仓位,A.默认仓位
ORDER BY A.仓位,A.款式编号,A.颜色编号

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            // system_xuhao numbers the rows by seat, style id and colour id. The batch ends by
            // clustering sub_table on that column, because the ORDER BY on a SELECT INTO does not
            // by itself fix the order readers get back.
            db.Execute(string.Format(sql, sub_table), new { id = id });
            // The header's cost column reaches main_table through a.* from u_moveplan. In this
            // layout the line table's cost columns are named 成本价 and 成本金额.
            if (!byviewcost)
            {
                db.Update(main_table, new { cost = 0 }, null);
                db.Update(sub_table, new { 成本价 = 0, 成本金额 = 0 }, null);
            }
            // This block is independent of the cost block, so with both flags false both sets of
            // columns end up 0.
            if (!byviewpirce)
            {
                db.Update(main_table, new { price = 0 }, null);
                db.Update(sub_table, new { 原价 = 0, 现价 = 0, 原价金额 = 0 }, null);
            }
        }
        /// <summary>
        /// Follows the same steps as the seven-size method but with ten headings. size1 to size9
        /// are summed per KeyID, and size10 is the total minus those nine, so KeyID 10, any higher
        /// KeyID and the fallback KeyID 11 all count in size10.
        /// </summary>
        public void GetPrintMovePlanTenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            string sql = GetPrintMovePlanMainSql(company);
            db.Execute(string.Format(sql, main_table), new { id = id });

            sql = GetPrintMovePlanSubSql();
            // For example, a row with 4 at KeyID 2 and 6 at KeyID 12 gives size2 4 and size10
            // 10-4=6, while 尺码10 shows only the name of KeyID 10. Grouping, numbering and the
            // clustered index match the seven-size pivot.
            sql += @"
SELECT ROW_NUMBER() OVER(ORDER BY A.仓位,A.款式编号,A.颜色编号) AS system_xuhao, 
    A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,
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
    SUM(A.数量) AS 小计,SUM(A.成本金额) AS 成本金额,SUM(A.原价金额) AS 原价金额,SUM(A.现价金额) AS 现价金额,SUM(A.结算金额) AS 结算金额,A.仓位,A.默认仓位
INTO {0}
FROM #Temp1 AS A
GROUP BY A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,A.仓位,A.默认仓位
ORDER BY A.仓位,A.款式编号,A.颜色编号

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            db.Execute(string.Format(sql, sub_table), new { id = id });
            if (!byviewcost)
            {
                db.Update(main_table, new { cost = 0 }, null);
                db.Update(sub_table, new { 成本价 = 0, 成本金额 = 0 }, null);
            }
            // Runs after the line table exists, like the cost block above it.
            if (!byviewpirce)
            {
                db.Update(main_table, new { price = 0 }, null);
                db.Update(sub_table, new { 原价 = 0, 现价 = 0, 原价金额 = 0 }, null);
            }
        }
        /// <summary>
        /// Builds the grouped seven-size layout in three batches: header, then size_table with one
        /// heading row per report size group, then the line pivot. Each of the two later batches
        /// rebuilds #Temp with its own key: size_table needs the sizeid text for headings, while
        /// the line batch needs the b_size id to match lines.
        /// </summary>
        public void GetPrintMovePlanRisesSevenSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            string sql = GetPrintMovePlanMainSql(company);
            db.Execute(string.Format(sql, main_table), new { id = id });

            // #Temp takes the styles listed in u_moveplanstyle for the bill. For each style's
            // rptsizegrp_id it numbers the group's sizes Size1, Size2 and onward by showorder,
            // restarting in each group, so a group with S, M and L gets Size1 to Size3. Rows past
            // Size7 are deleted, so those sizes get no heading, and the trims strip spaces from
            // the sizeid text. The PIVOT then writes one row per group (SType), with NULL where a
            // group has fewer than seven sizes.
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
            // The line batch does not read size_table. The two batches line up only because both
            // number sizes with the same PARTITION BY and ORDER BY, so a change to that ordering
            // in one batch must also be made in the other.
            db.Execute(string.Format(sql, size_table), new { id = id });

            // Here #Temp keys sizes by b_size id. KeyIds past Size7 are relabelled Size7 instead
            // of being deleted, so those lines still pass the INNER JOIN to #Temp; for example,
            // 'Size9' with 'Size' removed casts to 9. That join, together with the joins to style,
            // colour and size, leaves out any line whose style is not in u_moveplanstyle or whose
            // size is not in its style's group. Unit cost and list prices come from b_style, while
            // discount, s_price and nums come from the line.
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

IF OBJECT_ID('tempdb..#temp_seat') <> 0 DROP TABLE #temp_seat;
SELECT d1.style_id,d1.color_id,s1.seatid,s2.seatid AS defseatid
INTO #temp_seat
FROM u_moveplan a
LEFT JOIN u_moveplansub b ON a.id = b.code
LEFT JOIN b_clothing d1 ON b.clothing_id = d1.id
LEFT JOIN view_depot_clothing_seat c1 ON a.setdepot_id = c1.depot_id AND b.clothing_id = c1.clothing_id
LEFT JOIN b_seat s1 ON c1.seat_id = s1.id
LEFT JOIN b_seat s2 ON c1.defseat_id = s2.id
WHERE a.id = @id
GROUP BY d1.style_id,d1.color_id,s1.seatid,s2.seatid;

SELECT d.styleid,d.s_name,d.helpid,e.colorid,e.colorname,d.j_cost, d.j_price,d.x_price,b.discount,b.s_price,b.nums,g.KeyId,i.seatid,i.defseatid
INTO #Temp1
FROM dbo.u_moveplansub b
INNER JOIN dbo.b_clothing c ON b.clothing_id=c.id
INNER JOIN dbo.b_style AS d ON c.style_id=d.id
INNER JOIN dbo.b_color AS e ON c.color_id=e.id
INNER JOIN dbo.b_size AS f ON c.size_id=f.id
INNER JOIN #Temp AS g ON g.SType=d.rptsizegrp_id AND g.SizeId=f.id
LEFT JOIN (
    SELECT a.style_id,a.color_id,MAX(a.defseatid) AS defseatid,
           STUFF((SELECT ',' + seatid FROM #temp_seat t1 WHERE t1.style_id = a.style_id AND t1.color_id = a.color_id for xml path('')),1,1,'') AS seatid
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
       a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,a.colorid AS 颜色编号,a.colorname AS 颜色名称,
       '[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,
       s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额,Size1,Size2,Size3,Size4,Size5,Size6,
       total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)) AS Size7,total AS 小计,a.seatid,a.defseatid
INTO {0}
FROM sub AS a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6)) AS A 
ORDER BY a.seatid,a.styleid,a.colorid

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            // The sub CTE adds totals per style, colour, discount and s_price, matching NULL to
            // NULL so that lines without a discount keep their totals. PIVOT sums nums into Size1
            // to Size6 and groups by every other column of sub. Size7 is the total minus Size1 to
            // Size6 with NULLs taken as 0, so it also holds the relabelled sizes: a total of 10
            // with Size1 3 and Size3 4 gives Size7 3. Rows are numbered by the comma-joined seat
            // list, then by style and colour.
            db.Execute(string.Format(sql, sub_table), new { id = id });
            if (!byviewcost)
            {
                // In the grouped layouts the unit cost column is named 成本 rather than 成本价, so the
                // update targets that name.
                db.Update(main_table, new { cost = 0 }, null);
                db.Update(sub_table, new { 成本 = 0, 成本金额 = 0 }, null);
            }
            if (!byviewpirce)
            {
                db.Update(main_table, new { price = 0 }, null);
                db.Update(sub_table, new { 原价 = 0, 现价 = 0, 原价金额 = 0 }, null);
            }
        }
        /// <summary>
        /// Grouped layout with ten columns. Headings stop at Size10, sizes ranked later are
        /// relabelled Size10 for the line join, and Size10 is the total minus Size1 to Size9.
        /// </summary>
        public void GetPrintMovePlanRisesTenSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            string sql = GetPrintMovePlanMainSql(company);
            db.Execute(string.Format(sql, main_table), new { id = id });

            // This heading batch matches the seven-size grouped one except for the cut at 10. A
            // group with twelve sizes keeps Size1 to Size10 here, and its last two sizes get no
            // heading.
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
            db.Execute(string.Format(sql, size_table), new { id = id });

            // The PIVOT lists only Size1 to Size9, so a relabelled Size10 line reaches the output
            // only through total, inside the Size10 remainder. For example, 2 at Size1 and 3 at
            // the size ranked 12th give a total of 5 and Size10 5-2=3.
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
	WHERE a.id = @BillID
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

IF OBJECT_ID('tempdb..#temp_seat') <> 0 DROP TABLE #temp_seat;
SELECT d1.style_id,d1.color_id,s1.seatid,s2.seatid AS defseatid
INTO #temp_seat
FROM u_moveplan a
LEFT JOIN u_moveplansub b ON a.id = b.code
LEFT JOIN b_clothing d1 ON b.clothing_id = d1.id
LEFT JOIN view_depot_clothing_seat c1 ON a.setdepot_id = c1.depot_id AND b.clothing_id = c1.clothing_id
LEFT JOIN b_seat s1 ON c1.seat_id = s1.id
LEFT JOIN b_seat s2 ON c1.defseat_id = s2.id
WHERE a.id = @id
GROUP BY d1.style_id,d1.color_id,s1.seatid,s2.seatid;

SELECT d.styleid,d.s_name,d.helpid,e.colorid,e.colorname,d.j_cost, d.j_price,d.x_price,b.discount,b.s_price,b.nums,g.KeyId,i.seatid,i.defseatid
INTO #Temp1
FROM dbo.u_moveplansub b
INNER JOIN dbo.b_clothing c ON b.clothing_id=c.id
INNER JOIN dbo.b_style AS d ON c.style_id=d.id
INNER JOIN dbo.b_color AS e ON c.color_id=e.id
INNER JOIN dbo.b_size AS f ON c.size_id=f.id
INNER JOIN #Temp AS g ON g.SType=d.rptsizegrp_id AND g.SizeId=f.id
LEFT JOIN (
    SELECT a.style_id,a.color_id,MAX(a.defseatid) AS defseatid,
           STUFF((SELECT ',' + seatid FROM #temp_seat t1 WHERE t1.style_id = a.style_id AND t1.color_id = a.color_id for xml path('')),1,1,'') AS seatid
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
		SELECT a.styleid,a.colorid,a.discount,a.s_price,SUM(a.nums*a.j_cost) AS jcsums,SUM(a.nums*a.j_price) AS jpsums,SUM(a.nums*a.x_price) AS xpsums,SUM(a.nums*a.s_price) AS spsums, SUM(a.nums) AS total
		FROM #Temp1 a
		GROUP BY a.styleid,a.colorid,a.discount,a.s_price
	) AS b ON a.styleid = b.styleid AND a.colorid = b.colorid
		AND (a.discount = b.discount OR (a.discount IS NULL AND b.discount IS NULL))
		AND (a.s_price = b.s_price OR (a.s_price IS NULL AND b.s_price IS NULL))
)
SELECT ROW_NUMBER() OVER(ORDER BY a.seatid,a.styleid,a.colorid) AS system_xuhao, 
       a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,a.colorid AS 颜色编号,a.colorname AS 颜色名称,
       '[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,
       s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,
       a.spsums AS 结算金额,Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,
       total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)+ISNULL(Size7,0)+ISNULL(Size8,0)+ISNULL(Size9,0)) AS Size10,total AS 小计,a.seatid,a.defseatid
INTO {0}
FROM sub AS a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9)) AS A 
ORDER BY a.seatid,a.styleid,a.colorid

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            // The totals CTE, seat list and clustered numbering match the seven-size grouped
            // method; only the pivot width and the remainder column differ.
            db.Execute(string.Format(sql, sub_table), new { id = id });
            if (!byviewcost)
            {
                db.Update(main_table, new { cost = 0 }, null);
                db.Update(sub_table, new { 成本 = 0, 成本金额 = 0 }, null);
            }
            if (!byviewpirce)
            {
                db.Update(main_table, new { price = 0 }, null);
                db.Update(sub_table, new { 原价 = 0, 现价 = 0, 原价金额 = 0 }, null);
            }
        }
        /// <summary>
        /// Same as the grouped version with fifteen columns. Sizes ranked past 15 get no heading and
        /// count in Size15, the total minus Size1 to Size14.
        /// </summary>
        public void GetPrintMovePlanRisesTenFiveSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // The header step is shared with every other method; only the two size batches widen
            // here.
            string sql = GetPrintMovePlanMainSql(company);
            db.Execute(string.Format(sql, main_table), new { id = id });

            // Ranks past 15 are deleted before the pivot. A group of eighteen sizes therefore
            // shows only its first fifteen sizeid values in size_table.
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
            db.Execute(string.Format(sql, size_table), new { id = id });

            // KeyId is VARCHAR(10), which holds 'Size15' and any rank this numbering produces. The
            // relabel casts the stripped text, for example 'Size16' to 16, and moves that row to
            // Size15 so that its line still joins to #Temp.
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

IF OBJECT_ID('tempdb..#temp_seat') <> 0 DROP TABLE #temp_seat;
SELECT d1.style_id,d1.color_id,s1.seatid,s2.seatid AS defseatid
INTO #temp_seat
FROM u_moveplan a
LEFT JOIN u_moveplansub b ON a.id = b.code
LEFT JOIN b_clothing d1 ON b.clothing_id = d1.id
LEFT JOIN view_depot_clothing_seat c1 ON a.setdepot_id = c1.depot_id AND b.clothing_id = c1.clothing_id
LEFT JOIN b_seat s1 ON c1.seat_id = s1.id
LEFT JOIN b_seat s2 ON c1.defseat_id = s2.id
WHERE a.id = @id
GROUP BY d1.style_id,d1.color_id,s1.seatid,s2.seatid;

SELECT d.styleid,d.s_name,d.helpid,e.colorid,e.colorname,d.j_cost, d.j_price,d.x_price,b.discount,b.s_price,b.nums,g.KeyId,i.seatid,i.defseatid
INTO #Temp1
FROM dbo.u_moveplansub b
INNER JOIN dbo.b_clothing c ON b.clothing_id=c.id
INNER JOIN dbo.b_style AS d ON c.style_id=d.id
INNER JOIN dbo.b_color AS e ON c.color_id=e.id
INNER JOIN dbo.b_size AS f ON c.size_id=f.id
INNER JOIN #Temp AS g ON g.SType=d.rptsizegrp_id AND g.SizeId=f.id
LEFT JOIN (
    SELECT a.style_id,a.color_id,MAX(a.defseatid) AS defseatid,
           STUFF((SELECT ',' + seatid FROM #temp_seat t1 WHERE t1.style_id = a.style_id AND t1.color_id = a.color_id for xml path('')),1,1,'') AS seatid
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
        a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,a.colorid AS 颜色编号,a.colorname AS 颜色名称,
        '[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,
        s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额,Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,Size10,Size11,Size12,Size13,Size14,
        total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)+ISNULL(Size7,0)+ISNULL(Size8,0)+ISNULL(Size9,0)+ISNULL(Size10,0)+ISNULL(Size11,0)+ISNULL(Size12,0)+ISNULL(Size13,0)+ISNULL(Size14,0)) AS Size15,total AS 小计,a.seatid,a.defseatid
INTO {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,Size10,Size11,Size12,Size13,Size14)) AS A 
ORDER BY a.seatid,a.styleid,a.colorid

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            // As in the other layouts, this batch clusters sub_table on system_xuhao before the
            // masking updates run.
            db.Execute(string.Format(sql, sub_table), new { id = id });
            if (!byviewcost)
            {
                // The cost column names follow the grouped layout, so 成本 is used here as well.
                db.Update(main_table, new { cost = 0 }, null);
                db.Update(sub_table, new { 成本 = 0, 成本金额 = 0 }, null);
            }
            if (!byviewpirce)
            {
                db.Update(main_table, new { price = 0 }, null);
                db.Update(sub_table, new { 原价 = 0, 现价 = 0, 原价金额 = 0 }, null);
            }
        }
    }
}
