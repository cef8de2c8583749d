/*
 * Builds print tables for one bill, which is a u_outindentsq row and its u_outindentsqsub lines,
 * by running SQL Server batches through a Cloud.Public.DbBase. Each public method first copies the
 * bill header, with both depot names and a line-quantity total, into main_table. It then fills
 * sub_table with the bill's lines in one of several layouts: one row per line, or seven or ten
 * size columns numbered across the whole bill. The other layouts use seven or ten size columns
 * numbered by each style's report size group, and a separate size_table holds their headings.
 * Table names are spliced in with string.Format and the bill id is bound as @id; cost and price
 * columns are zeroed afterwards when the matching view flag is false.
 */
using System;
using System.Linq;

namespace RENVAREX.Print.DataAccess
{
    /// <summary>
    /// Has no fields, so each call works only from its arguments. The DROP TABLE guards at the top
    /// of each batch let a batch run again on a connection where those temp tables still exist.
    /// </summary>
    public class DAOutIndentSQ
    {
        /// <summary>
        /// Returns the header SQL with {0} left for the caller's string.Format to fill with the
        /// target table name. SELECT INTO creates that table, so it must not exist yet.
        /// </summary>
        private string GetPrintOutIndentSQMainSql(string company)
        {
            // company is written in as a literal with each single quote doubled, so ab'c becomes
            // 'ab''c', and null becomes an empty string. Both depot joins are inner, so a header
            // whose setdepot_id or depot_id has no b_depot row yields an empty main table.
            // sub_znums sums nums over all lines, zero-quantity lines included, and is NULL when
            // the bill has no lines.
            string sql = @"SELECT  '" + (company ?? string.Empty).Replace("'", "''") + @"' AS company,a.* ,
                                    b.depotid AS setdepotid ,
                                    b.s_name AS setdepot_name ,
                                    c.depotid ,
                                    c.s_name AS depot_name,c.st_container_type,
                                    (SELECT SUM(t1.nums) FROM u_outindentsqsub t1 WHERE t1.code=a.id) AS sub_znums
                           into {0}
                           FROM    dbo.u_outindentsq a
                                   INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
                                   INNER JOIN dbo.b_depot c ON a.depot_id = c.id
                           where a.id=@id";
            return sql;
        }

        /// <summary>
        /// Returns a batch that leaves #TempSize and #Temp1 filled. Callers append their final
        /// SELECT INTO {0} to this text so it runs in the same batch and can read those temp
        /// tables.
        /// </summary>
        private string GetPrintOutIndentSQSubSql()
        {
            // #TempSize numbers every size found on the bill's lines as KeyID 1, 2, 3 from a query
            // ordered by showorder; the numbering spans the whole bill, not one style. #temp_seat
            // lists the style, colour and seat combinations for the bill's depot. #Temp1 gives
            // each non-zero line its size's KeyID, or 11 when the size is not in #TempSize. 仓位
            // joins a style and colour's seats with commas, and STUFF drops the leading comma, so
            // ',A1,B2' becomes 'A1,B2'. Left joins keep a line even when its clothing, style,
            // colour or size row is missing.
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
	FROM dbo.u_outindentsqsub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	WHERE a.code = @BillID
	GROUP BY b.size_id
) AS b ON sub.id =  b.size_id
ORDER BY sub.showorder

IF OBJECT_ID('tempdb..#temp_seat')<>0 DROP TABLE #temp_seat
select d1.style_id,d1.color_id,d2.seatid 
INTO #temp_seat
from u_outindentsq a
left join u_outindentsqsub b on a.id = b.code
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.depot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
where a.id = @BillID
group by d1.style_id,d1.color_id,d2.seatid 

SELECT b.styleid AS 款式编号,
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
FROM  dbo.u_outindentsqsub a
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
      ) g ON g.style_id=b.id and g.color_id=c.id
WHERE ISNULL(a.nums,0)!=0 AND a.code=@BillID";
            return sql;
        }

        /// <summary>
        /// 对单显示的取数
        /// </summary>
        /// <param name="db"></param>
        /// <param name="main_table"></param>
        /// <param name="sub_table"></param>
        /// <param name="id"></param>
        /// <param name="company"></param>
        /// <param name="byviewcost"></param>
        /// <param name="byviewpirce"></param>
        public void GetPrintOutIndentSqSizeByOneDime(Cloud.Public.DbBase db
            , string main_table
            , string sub_table
            , string id
            , string company
            , bool byviewcost
            , bool byviewpirce)
        {
            //主表sql
            string sql = this.GetPrintOutIndentSQMainSql(company);
            // The header goes into main_table first. The bill id is bound as @id, while the table
            // name has to be spliced in because SQL Server takes no parameter in that position.
            db.Execute(string.Format(sql, main_table), new { id = id });

            //子表sql
            sql = this.GetPrintOutIndentSQSubSql();
            // Numbers the lines in seat, style and colour order into system_xuhao and puts a
            // clustered index on it. Lines with no seat have a NULL 仓位, which SQL Server sorts
            // first.
            sql += @"
SELECT ROW_NUMBER() OVER(ORDER BY a.仓位,a.款式编号,a.颜色编号) AS system_xuhao,a.*
INTO {0}
FROM #Temp1 AS a
ORDER BY a.仓位,a.款式编号,a.颜色编号

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            // {0} appears twice in this text, in INTO and in CREATE INDEX, and string.Format fills
            // both with sub_table.
            db.Execute(string.Format(sql, sub_table), new { id = id });

            //查看成本权限
            if (!byviewcost)
            {
                // Masking overwrites columns of the tables already built, so it has to follow both
                // Execute calls. A false byviewcost zeroes total_j_cost in the header table and
                // both cost columns in the line table.
                db.Update(main_table, new
                {
                    total_j_cost = 0
                }, null);
                // The property names are the aliases #Temp1 gives its columns, so renaming an
                // alias in the SQL means renaming it here too.
                db.Update(sub_table, new
                {
                    成本价 = 0,
                    成本金额 = 0,
                }, null);
            }
            //查看单价权限
            if (!byviewpirce)
            {
                // Price masking clears the header total_x_price and the three unit-price columns.
                // The line amount columns 原价金额, 现价金额 and 结算金额 are cleared in the same update.
                db.Update(main_table, new
                {
                    total_x_price = 0
                }, null);
                db.Update(sub_table, new
                {
                    原价 = 0,
                    现价 = 0,
                    结算价 = 0,
                    原价金额 = 0,
                    现价金额 = 0,
                    结算金额 = 0
                }, null);
            }
        }

        /// <summary>
        /// 显示7个码
        /// </summary>
        /// <param name="db"></param>
        /// <param name="main_table"></param>
        /// <param name="sub_table"></param>
        /// <param name="id"></param>
        /// <param name="company"></param>
        /// <param name="byviewcost"></param>
        /// <param name="byviewpirce"></param>
        public void GetPrintOutIndentSQSevenSizeTable(Cloud.Public.DbBase db
            , string main_table
            , string sub_table
            , string id
            , string company
            , bool byviewcost
            , bool byviewpirce)
        {
            //主表sql
            string sql = this.GetPrintOutIndentSQMainSql(company);
            db.Execute(string.Format(sql, main_table), new { id = id });

            //子表sql
            sql = this.GetPrintOutIndentSQSubSql();
            // Groups #Temp1 by style, colour, prices, discount and seat, so one style and colour
            // splits into several rows when any of those differ. 尺码1–7 and 尺码编号1–7 are
            // uncorrelated subqueries, so every row carries the same headings taken from
            // #TempSize. size1–size6 use ELSE null and stay NULL when nothing falls in that slot.
            // size7 is the row total minus those six, computed with ELSE 0, so it is 0 rather than
            // NULL; it also takes KeyID 8 and above and the fallback 11.
            sql += @"
SELECT row_number() over(ORDER BY A.款式编号,A.颜色编号) as system_xuhao,A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,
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
        SUM(A.数量) AS 小计,SUM(A.成本金额) AS 成本金额,SUM(A.原价金额) AS 原价金额,SUM(A.现价金额) AS 现价金额,SUM(A.结算金额) AS 结算金额,A.仓位
INTO {0}
FROM #Temp1 AS A
GROUP BY A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,A.仓位
ORDER BY A.款式编号,A.颜色编号

create clustered index idx_system_xuhao on {0}(system_xuhao)";
            // Example: a row with 2 of KeyID 1, 1 of KeyID 3 and 2 of KeyID 9 has 小计 5, size1 2,
            // size2 NULL, size3 1 and size7 5 − 2 − 1 = 2. 尺码7 still names only the seventh size
            // on the bill.
            db.Execute(string.Format(sql, sub_table), new { id = id });

            //查看成本权限
            if (!byviewcost)
            {
                // The header totals are zeroed here, and the summed cost amount of each line row
                // is zeroed just below.
                db.Update(main_table, new
                {
                    total_j_cost = 0
                }, null);
                // 成本价 and 成本金额 are the names this grouped SELECT carries over from #Temp1.
                db.Update(sub_table, new
                {
                    成本价 = 0,
                    成本金额 = 0,
                }, null);
            }
            //查看单价权限
            if (!byviewpirce)
            {
                // total_x_price is the only header column this branch touches.
                db.Update(main_table, new
                {
                    total_x_price = 0
                }, null);
                // Unit prices and the summed amounts are zeroed together, while 折扣 and the size
                // quantities are left as they are.
                db.Update(sub_table, new
                {
                    原价 = 0,
                    现价 = 0,
                    结算价 = 0,
                    原价金额 = 0,
                    现价金额 = 0,
                    结算金额 = 0
                }, null);
            }
        }

        /// <summary>
        /// 显示10个码
        /// </summary>
        /// <param name="db"></param>
        /// <param name="main_table"></param>
        /// <param name="sub_table"></param>
        /// <param name="id"></param>
        /// <param name="company"></param>
        /// <param name="byviewcost"></param>
        /// <param name="byviewpirce"></param>
        public void GetPrintOutIndentSQTenSizeTable(Cloud.Public.DbBase db
             , string main_table
            , string sub_table
            , string id
            , string company
            , bool byviewcost
            , bool byviewpirce)
        {
            //主表sql
            string sql = this.GetPrintOutIndentSQMainSql(company);
            db.Execute(string.Format(sql, main_table), new { id = id });

            //子表sql
            sql = this.GetPrintOutIndentSQSubSql();
            // Works like the seven-size layout with ten slots: 尺码1–10 headings, size1–size9 as
            // per-slot sums, and size10 as the remainder. size10 takes KeyID 10, any KeyID above
            // 10 and the fallback 11. With eleven sizes on the bill, the 10th and 11th both land
            // in size10 while 尺码10 names only the 10th.
            sql += @"
SELECT row_number() over(ORDER BY A.款式编号,A.颜色编号) as system_xuhao,A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,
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
        SUM(A.数量) AS 小计,SUM(A.成本金额) AS 成本金额,SUM(A.原价金额) AS 原价金额,SUM(A.现价金额) AS 现价金额,SUM(A.结算金额) AS 结算金额,A.仓位
INTO {0}
FROM #Temp1 AS A
GROUP BY A.款式编号, A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价, A.原价,A.现价,A.折扣,A.结算价,A.仓位
ORDER BY A.款式编号,A.颜色编号

create clustered index idx_system_xuhao on {0}(system_xuhao)";
            // sub_table must not exist yet, since SELECT INTO creates it before the index is built
            // on its system_xuhao.
            db.Execute(string.Format(sql, sub_table), new { id = id });

            //查看成本权限
            if (!byviewcost)
            {
                db.Update(main_table, new
                {
                    total_j_cost = 0
                }, null);
                // These names match the #Temp1 aliases the grouped SELECT keeps.
                db.Update(sub_table, new
                {
                    成本价 = 0,
                    成本金额 = 0,
                }, null);
            }
            //查看单价权限
            if (!byviewpirce)
            {
                db.Update(main_table, new
                {
                    total_x_price = 0
                }, null);
                // As in the other layouts, 折扣 survives price masking.
                db.Update(sub_table, new
                {
                    原价 = 0,
                    现价 = 0,
                    结算价 = 0,
                    原价金额 = 0,
                    现价金额 = 0,
                    结算金额 = 0
                }, null);
            }
        }

        /// <summary>
        /// 显示7个码（横排）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="main_table"></param>
        /// <param name="size_table"></param>
        /// <param name="sub_table"></param>
        /// <param name="id"></param>
        /// <param name="company"></param>
        /// <param name="byviewcost"></param>
        /// <param name="byviewpirce"></param>
        public void GetPrintOutIndentSQRisesSevenSizeTable(Cloud.Public.DbBase db
            , string main_table
            , string size_table
            , string sub_table
            , string id
            , string company
            , bool byviewcost
            , bool byviewpirce)
        {
            //主表sql
            string sql = this.GetPrintOutIndentSQMainSql(company);
            // Builds three tables: main_table as in the other layouts, size_table with one row of
            // headings per report size group, and sub_table with quantities pivoted by each
            // style's own group. Because of that, Size1 can mean a different size for different
            // styles. In the sub table, sizes past the seventh in a group are relabelled Size7
            // rather than dropped. Inner joins drop any line whose style, colour, size or group
            // slot has no match.
            db.Execute(string.Format(sql, main_table), new { id = id });

            //尺码表
            sql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_outindentsq a
	INNER JOIN u_outindentsqstyle b ON a.id=b.code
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
            // #Temp numbers each group's sizes Size1, Size2 and so on by showorder, with GROUP BY
            // removing duplicate sizes. Slots past Size7 are deleted and sizeid is trimmed, then
            // PIVOT turns each group, keyed by SType, into one row of Size1–Size7. A group with
            // three sizes gets Size4–Size7 NULL. Only styles listed in u_outindentsqstyle for the
            // bill count, and a style whose rptsizegrp_id matches no b_sizegroups code adds no
            // row.
            db.Execute(string.Format(sql, size_table), new { id = id });

            //子表sql
            sql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_outindentsq a
	INNER JOIN u_outindentsqstyle b ON a.id=b.code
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
FROM dbo.u_outindentsqsub b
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
            // PIVOT groups by every remaining column, so one style and colour splits into several
            // rows if discount or s_price differ; amounts and total are summed per style, colour,
            // discount and s_price, so each row carries only its own.
            db.Execute(string.Format(sql, sub_table), new { id = id });

            //查看成本权限
            if (!byviewcost)
            {
                db.Update(main_table, new
                {
                    total_j_cost = 0
                }, null);
                // This layout names the unit cost 成本, taken from b_style.j_cost, not 成本价. Its unit
                // prices also come from b_style, while discount and s_price come from the bill
                // line.
                db.Update(sub_table, new
                {
                    成本 = 0,
                    成本金额 = 0
                }, null);
            }
            //查看单价权限
            if (!byviewpirce)
            {
                db.Update(main_table, new
                {
                    total_x_price = 0
                }, null);
                // Unit and amount columns are zeroed, but 折扣, Size1–Size7 and 小计 keep their
                // values.
                db.Update(sub_table, new
                {
                    原价 = 0,
                    现价 = 0,
                    结算价 = 0,
                    原价金额 = 0,
                    现价金额 = 0,
                    结算金额 = 0
                }, null);
            }
        }

        /// <summary>
        /// 显示10个码（横排）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="main_table"></param>
        /// <param name="size_table"></param>
        /// <param name="sub_table"></param>
        /// <param name="id"></param>
        /// <param name="company"></param>
        /// <param name="byviewcost"></param>
        /// <param name="byviewpirce"></param>
        public void GetPrintOutIndentSQRisesTenSizeTable(Cloud.Public.DbBase db
            , string main_table
            , string size_table
            , string sub_table
            , string id
            , string company
            , bool byviewcost
            , bool byviewpirce)
        {
            //主表sql
            string sql = this.GetPrintOutIndentSQMainSql(company);
            // Builds the same three tables as the seven-size horizontal layout, with ten slots.
            db.Execute(string.Format(sql, main_table), new { id = id });

            //尺码表
            sql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_outindentsq a
	INNER JOIN u_outindentsqstyle b ON a.id=b.code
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
            // The headings delete slots past Size10, while the sub batch below relabels them
            // Size10. A group with twelve sizes therefore shows ten headings and counts the 11th
            // and 12th under Size10.
            db.Execute(string.Format(sql, size_table), new { id = id });

            //子表sql
            sql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_outindentsq a
	INNER JOIN u_outindentsqstyle b ON a.id=b.code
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
FROM dbo.u_outindentsqsub b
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
            // #Temp1 keeps each non-zero line whose style, colour, size and group slot all join.
            // The sub CTE then adds amounts and a total summed per style, colour, discount and
            // s_price, matching NULL to NULL. PIVOT sums nums into Size1–Size9, and Size10 is the
            // total minus those nine with NULLs read as 0. Example: a total of 12 with Size1 4 and
            // Size2 5 gives Size10 3, covering slot 10 and above.
            db.Execute(string.Format(sql, sub_table), new { id = id });

            //查看成本权限
            if (!byviewcost)
            {
                // Header cost is zeroed the same way as in every other layout.
                db.Update(main_table, new
                {
                    total_j_cost = 0
                }, null);
                // 成本 rather than 成本价 matches this layout's alias.
                db.Update(sub_table, new
                {
                    成本 = 0,
                    成本金额 = 0
                }, null);
            }
            //查看单价权限
            if (!byviewpirce)
            {
                db.Update(main_table, new
                {
                    total_x_price = 0
                }, null);
                // The ten size columns and 小计 are not touched by price masking.
                db.Update(sub_table, new
                {
                    原价 = 0,
                    现价 = 0,
                    结算价 = 0,
                    原价金额 = 0,
                    现价金额 = 0,
                    结算金额 = 0
                }, null);
            }
        }
    }
}
