/*
 * Fills print tables for one outbound slip, the u_outindentset row whose id arrives as the @id
 * parameter. Every public method first writes a header row into main_table. It then writes the
 * slip's lines into sub_table in a layout of its own: a flat list by size, size columns,
 * quantities by retail price, or per report size group with a separate size_table. The private
 * methods return SQL text with a {0} placeholder that string.Format replaces with the target table
 * name, and each write runs as its own db.Execute batch that rebuilds the temp tables it reads.
 * After the tables exist, most methods blank price columns through db.Update according to the two
 * view flags.
 */
using System;
using Cloud.Public.Entity;
using Cloud.Public;

namespace RENVAREX.Print.DataAccess
{
    /// <summary>
    /// Holds no fields. Every method takes the DbBase to run on and the names of the tables to
    /// create, so the caller chooses the table names and reads the results afterwards.
    /// </summary>
    public class DAOutIndentSet
    {
        /// <summary>
        /// Builds the slip header into the table named by {0}. The company name is spliced into the
        /// text rather than passed as a parameter, so single quotes are doubled to keep it a valid
        /// literal; null becomes an empty name.
        /// </summary>
        private string GetPrintOutIndentSetMainSql(string company)
        {
            // Opening balance sums the customer's movements (yfsums minus yssums) dated before
            // this slip's sure_date; closing balance sums all of them. 本期余额 is the opening balance
            // less this slip's spsums, e.g. 500 - 200 = 300. The LEFT JOIN leaves all three null
            // when the customer has no account rows. The INNER JOIN to the line totals means a
            // slip with no lines yields no header row.
            var sql = @"WITH sub AS
(
	SELECT a.id,ISNULL(SUM(CASE WHEN d.sure_date<a.sure_date THEN ISNULL(d.yfsums,0) - ISNULL(d.yssums,0) END),0) AS 期初余额
		   ,ISNULL(SUM(ISNULL(d.yfsums,0) - ISNULL(d.yssums,0)),0) AS 期末余额 
	FROM u_outindentset a
	INNER JOIN view_merchant_account_data d ON d.merchant_id=a.setmerchant_id
	WHERE a.id=@id
	GROUP BY a.id
)
SELECT  '" + (company ?? "").Replace("'", "''") + @"' AS company,a.* ,
        b.depotid AS setdepotid ,
        b.s_name AS setdepot_name ,
        c.depotid ,
        c.s_name AS depot_name,c.st_container_type,
        b.st_add,b.st_lx_name,b.st_phone,d.期初余额,d.期初余额-a.spsums AS 本期余额,
        d.期末余额,dbo.fn_getformatmoney(a.spsums) as 大写总额,
        e.sub_znums,e.sub_xpsums,e.sub_spsums
INTO {0}
FROM dbo.u_outindentset a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
LEFT JOIN sub d ON d.id=a.id
INNER JOIN (
    SELECT t1.code,
            SUM(t1.nums) AS sub_znums,
            SUM(t1.x_price * t1.nums) AS sub_xpsums,
            SUM(t1.s_price * t1.nums) AS sub_spsums
    FROM dbo.u_outindentsetsub AS t1 
    GROUP BY t1.code
) AS e ON e.code = a.id
where a.id=@id";

            // The result still contains {0}, and callers pass it through string.Format with the
            // header table name. SELECT ... INTO creates that table, so the name must not exist
            // yet. The e subquery totals lines per slip: two lines of 3 at x_price 100 and 2 at
            // x_price 50 give sub_znums 5 and sub_xpsums 400. Both depot joins are inner, so a
            // slip whose setdepot_id or depot_id has no b_depot row yields no header either.
            return sql;
        }

        /// <summary>
        /// Builds a flat line list for the one-size-group layout. #TempSize numbers the slip's
        /// distinct sizes from 1, with the SELECT ordered by b_size.showorder, and a line whose
        /// size has no entry there gets KeyID 11. #temp_seat pairs each style and colour on the
        /// slip with every seat view_depot_clothing_seat gives for the slip's depot_id.
        /// </summary>
        private string GetPrintOutIndentOneSetSubSql()
        {
            // Writes one row per slip line straight into {0}, numbered by seat, style and colour,
            // without the #Temp1 step the other layouts use. Temp tables are dropped first because
            // the same connection may still hold them from an earlier run.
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
	FROM dbo.u_outindentsetsub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	WHERE a.code = @BillID
	GROUP BY b.size_id
) AS b ON sub.id =  b.size_id
ORDER BY sub.showorder

IF OBJECT_ID('tempdb..#temp_seat')<>0 DROP TABLE #temp_seat
select d1.style_id,d1.color_id,d2.seatid 
INTO #temp_seat
from u_outindentset a
left join u_outindentsetsub b on a.id = b.code
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.depot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
where a.id = @BillID
group by d1.style_id,d1.color_id,d2.seatid

SELECT  ROW_NUMBER() OVER(ORDER BY g.seatid,b.styleid,c.colorid) AS system_xuhao,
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
        g.seatid AS 仓位,
        CASE WHEN e.KeyID IS NOT NULL THEN e.KeyID ELSE 11 END AS KeyID
INTO {0}
FROM dbo.u_outindentsetsub a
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
WHERE ISNULL(a.nums,0)!=0 AND a.code=@BillID

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)
";
            // Seats for a style and colour are joined by FOR XML PATH, and STUFF removes the
            // leading comma, so seats A1 and B2 print as A1,B2. Lines with a null or zero quantity
            // are left out. Rows that share seat, style and colour are numbered in no set order
            // among themselves.
            return sql;
        }

        /// <summary>
        /// Returns the shared staging batch for the size-column layouts. Its #Temp1 carries one row
        /// per nonzero line with prices, amounts, the comma-joined seat list and the slip-wide
        /// KeyID.
        /// </summary>
        private string GetPrintOutIndentSetSubSql()
        {
            // Same staging as the one-set query, but into #Temp1 so each caller can append its own
            // layout step to the same batch. The appended step must read #Temp1 and #TempSize
            // before the batch ends.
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
	FROM dbo.u_outindentsetsub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	WHERE a.code = @BillID
	GROUP BY b.size_id
) AS b ON sub.id =  b.size_id
ORDER BY sub.showorder

IF OBJECT_ID('tempdb..#temp_seat')<>0 DROP TABLE #temp_seat
select d1.style_id,d1.color_id,d2.seatid 
INTO #temp_seat
from u_outindentset a
left join u_outindentsetsub b on a.id = b.code
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.depot_id = c1.depot_id and b.clothing_id = c1.clothing_id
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
FROM dbo.u_outindentsetsub a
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

            // The text holds no {0}, so only the SELECT a caller appends decides the target table,
            // and string.Format runs on the joined text.
            return sql;
        }

        /// <summary>
        /// 审核打印(一维码)
        /// </summary>
        public void GetPrintOutIndentsetSevenSizeByOneDime(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            string sql = GetPrintOutIndentSetMainSql(company);

            // The header runs as its own batch before any line SQL. Nothing in the line batches
            // reads it, so the two writes share only @id.
            db.Execute(string.Format(sql, main_table), new { id });

            sql = GetPrintOutIndentSetSubSql();
            // One row per size line, ordered by seat, style, colour, then size code.
            sql += @"
SELECT ROW_NUMBER() OVER(ORDER BY a.仓位,a.款式编号,a.颜色编号,a.尺码) AS system_xuhao,*
INTO {0}
FROM #Temp1 AS A
ORDER BY A.仓位,A.款式编号,A.颜色编号,a.尺码

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";

            // Rows are numbered in the same order they are inserted, and the clustered index is
            // built on that number. Size codes sort as text, so sizes S, M and L of one colour
            // come out as L, M, S. Every #Temp1 column, KeyID included, is copied across.
            db.Execute(string.Format(sql, sub_table), new { id });

            // Each flag zeroes a different set of columns in both tables. 原价 is zeroed when either
            // flag is off.
            if (!byviewcost)//不显示原价
            {
                // This must run after both Executes, since db.Update targets the tables their
                // SELECT ... INTO statements created.
                db.Update(main_table, new { spsums = 0 });
                // The sub table columns named here are the Chinese aliases from the SELECT, so
                // renaming an alias in the SQL needs the same change here.
                db.Update(sub_table, new { 原价 = 0, 成本价 = 0 });
            }

            if (!byviewpirce)//不显示进价
            {
                // jpsums reaches the header table through a.* from u_outindentset.
                db.Update(main_table, new { jpsums = 0 });
                db.Update(sub_table, new { 原价 = 0, 结算价 = 0, 现价 = 0 });
            }
        }

        /// <summary>
        /// 7尺码（销售出库）
        /// </summary>
        public void GetPrintOutIndentSetSevenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            string sql = GetPrintOutIndentSetMainSql(company);

            // string.Format puts main_table into the INTO clause, and id is bound as @id.
            db.Execute(string.Format(sql, main_table), new { id });

            // The size names come from #TempSize, which numbers every size used on the slip and
            // not each style's own sizes. With five sizes on the slip, 尺码6 and 尺码7 are null on
            // every row, and a style's quantities sit at the slip-wide positions.
            sql = GetPrintOutIndentSetSubSql();
            // One row per style, colour, seat and price combination, with the slip's first seven
            // sizes as columns. Header columns 尺码1–7 and 尺码编号1–7 repeat the same size names and
            // codes on every row.
            sql += @"
SELECT ROW_NUMBER() OVER(ORDER BY A.仓位,A.款式编号,A.颜色编号) AS system_xuhao,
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
GROUP BY A.款式编号, A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价, A.原价,A.现价,A.折扣,A.结算价,A.仓位
ORDER BY A.仓位,A.款式编号,A.颜色编号

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";

            // Rows are grouped by the printed prices too, so one style and colour sold at two
            // settlement prices prints as two rows. size7 takes the remainder. For KeyIDs 1:2,
            // 3:1, 8:4 and 11:1 the total is 8, size1 is 2, size3 is 1 and size7 is 8-2-1 = 5.
            // Sizes past the sixth and sizes missing from #TempSize therefore all land there,
            // while 尺码7 names only the seventh size. size1 to size6 are null when a row has none
            // of that size, but size7 is 0.
            db.Execute(string.Format(sql, sub_table), new { id });

            // Both flags are checked separately, so with both off, 原价 is zeroed by each block and
            // both header totals become 0.
            if (!byviewcost)//不显示原价
            {
                db.Update(main_table, new { spsums = 0 });
                db.Update(sub_table, new { 原价 = 0, 成本价 = 0 });
            }

            if (!byviewpirce)//不显示进价
            {
                db.Update(main_table, new { jpsums = 0 });
                // These are the same alias names as in the seven-size SELECT above. A column
                // missing from sub_table would make this call act on a column the table lacks.
                db.Update(sub_table, new { 原价 = 0, 结算价 = 0, 现价 = 0 });
            } 
        }

        /// <summary>
        /// 10尺码（销售出库）
        /// </summary>
        public void GetPrintOutIndentSetTenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // The flow is the same as the seven-size layout: header, then #Temp1 staging plus a
            // grouped SELECT, then the flag updates.
            string sql = GetPrintOutIndentSetMainSql(company);

            db.Execute(string.Format(sql, main_table), new { id });

            // #TempSize is rebuilt in this batch, so KeyIDs 1 to 10 follow the showorder of only
            // the sizes this slip uses.
            sql = GetPrintOutIndentSetSubSql();
            // Same as the seven-size layout, with ten size columns.
            sql += @"
SELECT ROW_NUMBER() OVER(ORDER BY A.仓位,A.款式编号,A.颜色编号) AS system_xuhao,
    A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,A.仓位,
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
    SUM(A.现价金额) AS 现价金额,SUM(A.结算金额) AS 结算金额
INTO {0}
FROM #Temp1 AS A
GROUP BY A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,A.仓位
ORDER BY A.仓位,A.款式编号,A.颜色编号

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";

            // The remainder now falls to size10. A row with total 12 and 9 counted in size1 to
            // size9 shows 3 in size10, which covers the tenth size, any later ones and lines with
            // KeyID 11.
            db.Execute(string.Format(sql, sub_table), new { id });

            if (!byviewcost)//不显示原价
            {
                // spsums is zeroed in the header table only. sub_spsums and the per-row amount
                // columns are computed in the SQL and are not listed here.
                db.Update(main_table, new { spsums = 0 });
                db.Update(sub_table, new { 原价 = 0, 成本价 = 0 });
            }

            if (!byviewpirce)//不显示进价
            {
                db.Update(main_table, new { jpsums = 0 });
                db.Update(sub_table, new { 原价 = 0, 结算价 = 0, 现价 = 0 });
            }
        }

        /// <summary>
        /// 10尺码（一个单据一个尺码组）
        /// </summary>
        public void GetPrintOutIndentSetTenOneSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // Unlike the other size layouts, nothing is appended to the line SQL here. The private
            // method already contains the final numbered SELECT.
            string sql = GetPrintOutIndentSetMainSql(company);

            db.Execute(string.Format(sql, main_table), new { id });

            // Uses the query that writes its final numbered rows directly into the sub table.
            sql = GetPrintOutIndentOneSetSubSql();

            // sub_table keeps one row per line with its KeyID rather than size columns, and it
            // gets its clustered index inside this same batch.
            db.Execute(string.Format(sql, sub_table), new { id });

            if (!byviewcost)//不显示原价
            {
                // The sub table here has the same 原价, 成本价, 结算价 and 现价 aliases as the staged
                // layouts, so the same column names apply.
                db.Update(main_table, new { spsums = 0 });
                db.Update(sub_table, new { 原价 = 0, 成本价 = 0 });
            }

            if (!byviewpirce)//不显示进价
            {
                db.Update(main_table, new { jpsums = 0 });
                db.Update(sub_table, new { 原价 = 0, 结算价 = 0, 现价 = 0 });
            }
        }

        /// <summary>
        /// 10尺码(新，市场价)
        /// </summary>
        public void GetPrintOutIndentSetTenSizeTable2(DbBase db, string main_table, string sub_table, string id, string company, string depot_id, bool byviewcost, bool byviewpirce)
        {
            // This layout writes the header and a price table. The line batch below rebuilds
            // #TempSize and #temp_seat like the others, although only retail_price and the
            // quantity reach sub_table.
            string sql = GetPrintOutIndentSetMainSql(company);

            // retail_price in the next batch takes s_price from s_followpricestyc rows with d_type
            // 1 for the slip's setdepot_id and the line's style and colour. Where no such row
            // exists, it falls back to the style's x_price. With a follow price of 159 on one
            // style and a style price of 199 on another, lines of 3 and 2 at 159 and 1 at 199
            // become rows (159, 5) and (199, 1).
            db.Execute(string.Format(sql, main_table), new { id });

            // Groups the slip's quantities by retail price instead of by size. Only the header
            // table is written besides this grouping.
            sql = @"
IF OBJECT_ID('tempdb..#TempSize') <> 0 DROP TABLE #TempSize;	   
IF OBJECT_ID('tempdb..#Temp1') <> 0 DROP TABLE #Temp1;	
IF OBJECT_ID('tempdb..#Temp2') <> 0 DROP TABLE #Temp2;	    
DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id
SELECT IDENTITY(INT, 1, 1) AS KeyID, sub.sizeid, sub.sizename
INTO #TempSize
FROM b_size AS sub
INNER JOIN
(
    SELECT b.size_id
    FROM dbo.u_outindentsetsub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id = b.id
    WHERE a.code = @BillID
    GROUP BY b.size_id
) AS b ON sub.id = b.size_id
ORDER BY sub.showorder

IF OBJECT_ID('tempdb..#temp_seat') <> 0 DROP TABLE #temp_seat
select d1.style_id, d1.color_id, d2.seatid
INTO #temp_seat
from u_outindentset a
left join u_outindentsetsub b on a.id = b.code
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.depot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
where a.id = @BillID
group by d1.style_id, d1.color_id, d2.seatid

SELECT  b.styleid AS 款式编号,
        b.s_name AS 款式名称,
        b.helpid AS 助记码,
        c.colorid AS 颜色编号,
        c.colorname AS 颜色名称,
        '[' + c.colorid + '] ' + c.colorname AS 颜色,
        d.sizeid AS 尺码,
        a.nums AS 数量,
        a.j_cost AS 成本价,
        a.j_price AS 原价,
        --CASE WHEN c.d_type=10 THEN c.x_price else a.x_price END AS retail_price,
        --CASE WHEN s.color_id IS NOT NULL THEN s.s_price else a.x_price END AS retail_price,
		CASE WHEN s.s_price IS NULL THEN b.x_price ELSE s.s_price END as retail_price,
        a.x_price  AS 现价,
        a.discount  AS 折扣,
        a.s_price  AS 结算价,
        a.nums * a.j_cost AS 成本金额,
        a.nums * a.j_price AS 原价金额,
        a.nums * a.x_price AS 现价金额,
        a.nums * a.s_price AS 结算金额,
        a.comment AS 备注,
        g.seatid AS 仓位,
        CASE WHEN e.KeyID IS NOT NULL THEN e.KeyID ELSE 11 END AS KeyID
INTO #Temp1
FROM    dbo.u_outindentsetsub a
		LEFT JOIN u_outindentset main on a.code=main.id
        LEFT JOIN b_clothing f on a.clothing_id = f.id
        LEFT JOIN dbo.b_style b ON f.style_id = b.id
        LEFT JOIN dbo.b_color c ON f.color_id = c.id
        LEFT JOIN dbo.b_size d ON f.size_id = d.id
        LEFT JOIN dbo.#TempSize AS e ON e.sizeid = d.sizeid
        LEFT JOIN (
            SELECT aa.depot_id,aa.style_id,aa.color_id,aa.s_price
			FROM s_followpricestyc aa 
			WHERE aa.d_type=1
        )s on main.setdepot_id=s.depot_id and s.style_id=f.style_id and s.color_id=f.color_id
        LEFT JOIN(
SELECT a.style_id, a.color_id,
STUFF((select ',' + seatid from #temp_seat t1 WHERE t1.style_id=a.style_id AND t1.color_id=a.color_id for xml path('')),1,1,'') as seatid
FROM #temp_seat as a 
GROUP BY a.style_id, a.color_id
) g ON g.style_id = b.id and g.color_id = c.id
WHERE ISNULL(a.nums, 0) != 0 AND a.code = @BillID";

            // One row per distinct retail price with its total quantity, from lowest to highest.
            // Lines whose price resolves to null fall into one null group.
            sql += @"
SELECT A.retail_price,sum(A.数量)as nums
INTO {0}
FROM #Temp1 AS A
GROUP BY A.retail_price
ORDER BY A.retail_price asc";

            // depot_id is passed as a parameter, but the SQL here refers only to @id.
            db.Execute(string.Format(sql, sub_table), new { id, depot_id });
        }

        /// <summary>
        /// 7尺码起价
        /// </summary>
        public void GetPrintOutIndentSetRisesSevenSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // Writes three tables: the header, size_table with one row of size codes per report
            // size group, and sub_table with quantities in Size columns keyed to those groups.
            string sql = GetPrintOutIndentSetMainSql(company);

            // The header must come first only in call order. The size and line batches below
            // rebuild their own #Temp from u_outindentsetstyle and do not read main_table.
            db.Execute(string.Format(sql, main_table), new { id });

            // Builds the size-header table: one row per report size group (SType) used by the
            // slip's styles, with Size1–Size7 holding trimmed size codes in showorder. Groups are
            // taken from u_outindentsetstyle, not from the lines.
            sql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_outindentset a
	INNER JOIN u_outindentsetstyle b ON a.id=b.code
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

            // KeyId is text such as Size10, so the DELETE casts the number back out, because as
            // strings Size10 sorts before Size7. For a group with sizes S, M, L and XL in
            // showorder, the row gets Size1 S, Size2 M, Size3 L, Size4 XL and null Size5 to Size7.
            // PIVOT needs an aggregate, and MAX picks the one code each group and position holds,
            // since ROW_NUMBER makes every position unique within its group.
            db.Execute(string.Format(sql, size_table), new { id });

            // Repeats the numbering with b_size.id rather than the size code, so lines can be
            // joined by size id. It must keep the same partition and order as the header query, or
            // quantities would fall under the wrong header.
            sql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_outindentset a
	INNER JOIN u_outindentsetstyle b ON a.id=b.code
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
from u_outindentset a
left join u_outindentsetsub b on a.id = b.code
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.depot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
where a.id = @id
group by d1.style_id,d1.color_id,d2.seatid

SELECT d.styleid,d.s_name,d.helpid,e.colorid,e.colorname,d.j_cost, d.j_price,d.x_price,b.discount,b.s_price,b.nums,g.KeyId,i.seatid
INTO #Temp1
FROM dbo.u_outindentsetsub b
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
) i ON  i.style_id=d.id and i.color_id=e.id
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
SELECT ROW_NUMBER() OVER(ORDER BY a.seatid,a.styleid,colorid) AS system_xuhao, 
       a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额,Size1,Size2,Size3,Size4,Size5,Size6,total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)) AS Size7,total AS 小计,a.seatid
INTO {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6)) AS A 
ORDER BY a.seatid,a.styleid,colorid

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";

            // Here sizes past the seventh are renamed Size7 instead of deleted, and Size7 is
            // computed as total minus Size1 to Size6: a total of 10 with Size1 3 and Size2 4 gives
            // Size7 3. Lines join #Temp on the style's rptsizegrp_id and b_size.id, so a line
            // whose style is not in u_outindentsetstyle, or whose size is outside that group, is
            // dropped. The null-safe matches on discount and s_price keep lines with a null
            // discount or price in their own total group.
            db.Execute(string.Format(sql, sub_table), new { id });

            // The cost column in this layout is 成本, not 成本价, so the column name passed here
            // differs from the size-column methods.
            if (!byviewcost)//不显示原价
            {
                db.Update(main_table, new { spsums = 0 });
                // 成本, 原价 and 现价 in this table come from b_style rather than the line, while 折扣 and
                // 结算价 come from the line.
                db.Update(sub_table, new { 原价 = 0, 成本 = 0 });
            }

            if (!byviewpirce)//不显示进价
            {
                // jpsums belongs to the header table built by the shared header SQL, the same as
                // in every size layout.
                db.Update(main_table, new { jpsums = 0 });
                db.Update(sub_table, new { 原价 = 0, 结算价 = 0, 现价 = 0 });
            }
        }

        /// <summary>
        /// 10尺码起价
        /// </summary>
        public void GetPrintOutIndentSetRisesTenSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // Same three-batch flow as the seven-size version, with ten positions per report size
            // group.
            string sql = GetPrintOutIndentSetMainSql(company);

            // The header batch is identical across all layouts, so a change to its columns reaches
            // every print table that reads main_table.
            db.Execute(string.Format(sql, main_table), new { id });

            // Same as the seven-size header, keeping up to ten sizes per report size group.
            sql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_outindentset a
	INNER JOIN u_outindentsetstyle b ON a.id=b.code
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
            // Keeps Size1 to Size10 in the header. A twelve-size group shows only its first ten
            // codes because the DELETE removes positions 11 and 12.
            db.Execute(string.Format(sql, size_table), new { id });

            // Line query for ten columns. Size ids must be numbered exactly as in the header query
            // above.
            sql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_outindentset a
	INNER JOIN u_outindentsetstyle b ON a.id=b.code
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
from u_outindentset a
left join u_outindentsetsub b on a.id = b.code
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.depot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
where a.id = @id
group by d1.style_id,d1.color_id,d2.seatid

SELECT d.styleid,d.s_name,d.helpid,e.colorid,e.colorname,d.j_cost, d.j_price,d.x_price,b.discount,b.s_price,b.nums,g.KeyId,i.seatid
INTO #Temp1
FROM dbo.u_outindentsetsub b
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
) i ON  i.style_id=d.id and i.color_id=e.id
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
SELECT ROW_NUMBER() OVER(ORDER BY a.seatid,a.styleid,colorid) AS system_xuhao,a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额,Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)+ISNULL(Size7,0)+ISNULL(Size8,0)+ISNULL(Size9,0)) AS Size10,total AS 小计,a.seatid
into {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9)) AS A 
ORDER BY a.seatid,a.styleid,colorid

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";

            // Sizes past the tenth are renamed Size10 and counted in the Size10 remainder. In a
            // twelve-size group, quantities of the eleventh and twelfth sizes therefore print
            // under the tenth code. The PIVOT lists only Size1 to Size9 so that Size10 is always
            // the computed remainder.
            db.Execute(string.Format(sql, sub_table), new { id });

            if (!byviewcost)//不显示原价
            {
                db.Update(main_table, new { spsums = 0 });
                // 成本 is the cost alias this layout uses, matching the seven-size version.
                db.Update(sub_table, new { 原价 = 0, 成本 = 0 });
            }

            if (!byviewpirce)//不显示进价
            {
                db.Update(main_table, new { jpsums = 0 });
                db.Update(sub_table, new { 原价 = 0, 结算价 = 0, 现价 = 0 });
            }
        }

        /// <summary>
        /// 15尺码起价
        /// </summary>
        public void GetPrintOutIndentSetRisesTenFiveSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // Same three batches as the seven- and ten-size versions. The header DELETE limit, the
            // line UPDATE limit and both PIVOT lists must all use fifteen, or quantities and size
            // codes would land under different positions.
            string sql = GetPrintOutIndentSetMainSql(company);

            db.Execute(string.Format(sql, main_table), new { id });

            // Same as the seven-size header, keeping up to fifteen sizes per report size group.
            sql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_outindentset a
	INNER JOIN u_outindentsetstyle b ON a.id=b.code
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
            // Positions past fifteen are deleted here, so the header has at most Size1 to Size15
            // per report size group.
            db.Execute(string.Format(sql, size_table), new { id });

            // Line query for fifteen columns. Size ids must be numbered exactly as in the header
            // query above.
            sql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_outindentset a
	INNER JOIN u_outindentsetstyle b ON a.id=b.code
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
from u_outindentset a
left join u_outindentsetsub b on a.id = b.code
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.depot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
where a.id = @id
group by d1.style_id,d1.color_id,d2.seatid

SELECT d.styleid,d.s_name,d.helpid,e.colorid,e.colorname,d.j_cost, d.j_price,d.x_price,b.discount,b.s_price,b.nums,g.KeyId,i.seatid
INTO #Temp1
FROM dbo.u_outindentsetsub b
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
) i ON  i.style_id=d.id and i.color_id=e.id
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
SELECT ROW_NUMBER() OVER(ORDER BY a.seatid,a.styleid,colorid) AS system_xuhao,
       a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额,Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,Size10,Size11,Size12,Size13,Size14,total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)+ISNULL(Size7,0)+ISNULL(Size8,0)+ISNULL(Size9,0)+ISNULL(Size10,0)+ISNULL(Size11,0)+ISNULL(Size12,0)+ISNULL(Size13,0)+ISNULL(Size14,0)) AS Size15,total AS 小计,a.seatid
into {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,Size10,Size11,Size12,Size13,Size14)) AS A 
ORDER BY a.seatid,a.styleid,colorid

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";

            // Sizes past the fifteenth are folded into Size15, which is total minus Size1 to
            // Size14. A row with total 20 and 18 counted in the first fourteen positions shows 2
            // under Size15.
            db.Execute(string.Format(sql, sub_table), new { id });

            if (!byviewcost)//不显示原价
            {
                db.Update(main_table, new { spsums = 0 });
                // The same column pair is zeroed as in the other report-group layouts, since this
                // table also names the cost column 成本.
                db.Update(sub_table, new { 原价 = 0, 成本 = 0 });
            }

            if (!byviewpirce)//不显示进价
            {
                // When both flags are off, this zeroes jpsums after spsums, leaving both header
                // totals at 0.
                db.Update(main_table, new { jpsums = 0 });
                db.Update(sub_table, new { 原价 = 0, 结算价 = 0, 现价 = 0 });
            }
        }
    }
}
