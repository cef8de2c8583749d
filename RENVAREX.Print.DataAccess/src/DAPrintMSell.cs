/*
 * Builds print-ready tables for one wholesale sales bill in SQL Server by running SELECT ... INTO
 * batches through DbBase. Every public method follows the same order. It writes the header into
 * main_table, optionally writes a size-heading table into size_table, builds the item table in
 * sub_table from temp tables created in the same batch, and then zeroes amount columns when the
 * cost or price flag is false. The caller supplies the target table names, which string.Format
 * splices in, and the bill id, which is bound as @id. The layouts differ in how item rows are
 * spread across size columns: by the bill's own sizes ranked in showorder, by each style's report
 * size group, by scanned sizes, or not at all.
 */
using System;
using System.Linq;
using Cloud.Public;
using System.Data.SqlClient;
namespace RENVAREX.Print.DataAccess
{
    /// <summary>
    /// Fills the print tables for a wholesale sales bill. Every public method writes one header row
    /// into main_table and the item rows into sub_table, and may also write a size-heading table.
    /// Cost and price columns are zeroed afterwards when the user may not see them.
    /// </summary>
    public class DAPrintMSell
    {
        /// <summary>
        /// 加载销售单主表
        /// </summary>
        private string GetPrintMSellMainSql(string company)
        {
            // The company name goes into the SQL as a literal, so each apostrophe is doubled to
            // keep it inside the quotes. {0} is left for string.Format to put in the target table
            // name. The inner join to the per-bill totals means a bill with no item lines writes
            // no header row.
            string sql = @"
SELECT  '" + (company ?? string.Empty).Replace("'", "''") + @"' AS company,a.* ,
        b.depotid AS setdepotid ,
        b.s_name AS setdepot_name ,
        c.depotid ,
        c.s_name AS depot_name,c.st_container_type,
        d.sub_znums,d.sub_xpsums,d.sub_spsums
into {0}
FROM dbo.u_msell a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
INNER JOIN (
    SELECT t1.code,
            SUM(t1.nums) AS sub_znums,
            SUM(t1.x_price * t1.nums) AS sub_xpsums,
            SUM(t1.s_price * t1.nums) AS sub_spsums
    FROM dbo.u_msellsub t1 
    GROUP BY t1.code
) AS d ON d.code = a.id
where a.id=@id";
            // The returned text still holds the {0} placeholder, so callers must run it through
            // string.Format before executing it.
            return sql;
        }
        /// <summary>
        /// 加载销售单从表
        /// </summary>
        private string GetPrintMSellSubSql()
        {
            // Builds #TempSize, #temp_seat and #Temp1 in one batch. Callers append their own final
            // SELECT to this text, so those temp tables are still alive when it runs. Each temp
            // table is dropped first so that re-running on the same connection does not fail on an
            // existing table.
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
	FROM dbo.u_msellsub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	WHERE a.code = @BillID
	GROUP BY b.size_id
) AS b ON sub.id =  b.size_id
ORDER BY sub.showorder

IF OBJECT_ID('tempdb..#temp_seat')<>0 DROP TABLE #temp_seat
select d1.style_id,d1.color_id,d2.seatid 
INTO #temp_seat
from u_msell AS a
left join u_msellsub b on a.id = b.code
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
        a.get_discount AS 收货折扣,
        a.get_s_price AS 收货结算价,
        a.nums * a.get_s_price AS 收货结算金额,
        g.seatid AS 仓位,
        CASE WHEN e.KeyID IS NOT NULL THEN e.KeyID ELSE 11 END AS KeyID
INTO #Temp1
FROM dbo.u_msellsub a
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
            // The batch ends once #Temp1 is filled and produces no result set of its own. #Temp1
            // holds one row per bill line with a nonzero quantity, and its amounts are already
            // multiplied out per line, so the appended SELECTs only need SUM. @BillID is declared
            // in this text, so SQL appended after it must use that variable and not declare it
            // again.
            return sql;
        }

        /// <summary>
        /// 获取销售单七个尺码横排式打印对象(乱序)
        /// </summary>
        /// <param name="db">数据库连接对象</param>
        /// <param name="main_table">销售单据主表</param>
        /// <param name="sub_table">销售单据从表</param>
        /// <param name="id">销售单据编号</param>
        /// <param name="company">公司名</param>
        /// <param name="byviewcost">是否有权限查看成本</param>
        /// <param name="byviewpirce">是否有权限查看吊牌价和折扣价</param>
        public void GetPrintMSellSevenSizeByOneDime(DbBase db, string main_table, string sub_table, string id, string company, Boolean byviewcost, Boolean byviewpirce)
        {
            // The header is written first and on its own. The item batch below does not read
            // main_table.
            string sql = GetPrintMSellMainSql(company);
            // SELECT ... INTO creates main_table from the query's columns, so the name must not
            // already exist when this runs. The id is bound as a parameter, while the table name
            // and company text go into the SQL string itself.
            db.Execute(string.Format(sql, main_table), new { id = id });
            // The shared item batch is taken fresh, and the layout's own final SELECT is appended
            // to it. The temp tables and the target table are then all built in the single Execute
            // call below.
            sql = GetPrintMSellSubSql();
            // Keeps one row per size line as it stands in #Temp1, with no spreading into size
            // columns. system_xuhao numbers the rows in bin, style and colour order, and the
            // clustered index on it fixes that reading order.
            sql += @"
SELECT ROW_NUMBER() OVER(ORDER BY a.仓位,a.款式编号,a.颜色编号) AS system_xuhao,a.*
INTO {0}
FROM #Temp1 AS a
ORDER BY a.仓位,a.款式编号,a.颜色编号

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            // sub_table is also created by SELECT ... INTO, so it needs a name distinct from
            // main_table. The same id object binds @id, which the batch copies into @BillID before
            // any query uses it.
            db.Execute(string.Format(sql, sub_table), new { id = id });
            // Blanking runs only after both tables are filled, and the null filter updates every
            // row. The cost flag also clears 收货结算金额 as well as 成本金额.
            if (!byviewcost)
            {
                // Only the header's ysums column changes on the main table; the rest of the
                // u_msell columns that a.* copied are left as they are.
                db.Update(main_table, new { ysums = 0 }, null);
                // Because this layout copies #Temp1 with a.*, the unit prices 成本价 and 收货结算价 are
                // still present in each row after this update.
                db.Update(sub_table, new { 成本金额 = 0, 收货结算金额 = 0 }, null);
            }
            // The two flags act independently. With both false, four updates run, two against each
            // table, and their order does not matter because they touch different columns.
            if (!byviewpirce)
            {
                // pfsums on the header is the price-side counterpart of ysums and is cleared only
                // under the price flag.
                db.Update(main_table, new { pfsums = 0 }, null);
                // The three price amounts are cleared here, while 收货结算金额 is left to the cost flag
                // above. The unit price columns 原价, 现价, 结算价 and 折扣 keep their values.
                db.Update(sub_table, new { 原价金额 = 0, 现价金额 = 0, 结算金额 = 0 }, null);
            }
        }

        /// <summary>
        /// 获取销售单七个尺码横排式打印对象
        /// </summary>
        /// <param name="db">数据库连接对象</param>
        /// <param name="main_table">销售单据主表</param>
        /// <param name="sub_table">销售单据从表</param>
        /// <param name="id">销售单据编号</param>
        /// <param name="company">公司名</param>
        /// <param name="byviewcost">是否有权限查看成本</param>
        /// <param name="byviewpirce">是否有权限查看吊牌价和折扣价</param>
        public void GetPrintMSellSevenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, Boolean byviewcost, Boolean byviewpirce)
        {
            // Same header step as the other layouts. The item SQL below spreads #Temp1 into seven
            // size columns per bin, style, colour and price.
            string sql = GetPrintMSellMainSql(company);
            // Because the header joins to per-bill totals, a bill with no item lines still gets
            // main_table created, but it holds zero rows.
            db.Execute(string.Format(sql, main_table), new { id = id });
            // #TempSize from this batch also supplies the heading columns 尺码1 to 尺码7 and 尺码编号1 to
            // 尺码编号7. Each heading subquery returns NULL when the bill uses fewer sizes than that
            // column's number, and every output row repeats the same heading values.
            sql = GetPrintMSellSubSql();
            // KeyID comes from #TempSize, where sizes are numbered 1, 2, ... in b_size showorder
            // over just the sizes used on this bill. A line whose size has no match there gets
            // KeyID 11. Sizes 1 to 6 each get their own column. Size 7 and everything above it,
            // including KeyID 11, fall into size7 as the remainder. For example, with 8 sizes
            // where rank 7 has 3 pieces and rank 8 has 2, size7 shows 5.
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
    SUM(A.数量) AS 小计,SUM(A.成本金额) AS 成本金额,SUM(A.原价金额) AS 原价金额,
    SUM(A.现价金额) AS 现价金额,SUM(A.结算金额) AS 结算金额
INTO {0}
FROM #Temp1 AS A
GROUP BY A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,A.仓位
ORDER BY A.仓位,A.款式编号,A.颜色编号

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";

            // size1 to size6 sum with ELSE null, so a row with no pieces in that size shows NULL
            // rather than 0. size7 is a difference of ELSE 0 sums and shows 0 when empty. For
            // example, a row with 2 pieces of rank 1 and 3 of rank 2 gets size1=2, size2=3, size3
            // to size6 NULL, and size7=5-2-3=0.
            db.Execute(string.Format(sql, sub_table), new { id = id });
            // Same blanking rules as the unordered layout, less 收货结算金额, which this table lacks.
            // Only the summed amount columns are cleared; the unit prices stay.
            if (!byviewcost)
            {
                // ysums is zeroed on the single header row that the header SQL can produce for
                // this id.
                db.Update(main_table, new { ysums = 0 }, null);
                // 成本金额 here is the grouped sum of line cost amounts. The grouped 成本价 column keeps
                // its value.
                db.Update(sub_table, new { 成本金额 = 0 }, null);
            }
            // Checked separately from the cost flag, so a user may lose prices but keep cost, or
            // the reverse.
            if (!byviewpirce)
            {
                // Clears the header price total so that it agrees with the blanked item amounts.
                db.Update(main_table, new { pfsums = 0 }, null);
                // All three grouped price amounts go to zero together. 小计 and the size quantities
                // are untouched, so the quantities still print.
                db.Update(sub_table, new { 原价金额 = 0, 现价金额 = 0, 结算金额 = 0 }, null);
            }
        }


        /// <summary>
        /// 获取销售单十个尺码横排式打印对象
        /// </summary>
        /// <param name="db">数据库连接对象</param>
        /// <param name="main_table">销售单据主表</param>
        /// <param name="sub_table">销售单据从表</param>
        /// <param name="id">销售单据编号</param>
        /// <param name="company">公司名</param>
        /// <param name="byviewcost">是否有权限查看成本</param>
        /// <param name="byviewpirce">是否有权限查看吊牌价和折扣价</param>
        public void GetPrintMSellTenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, Boolean byviewcost, Boolean byviewpirce)
        {
            // Ten-column version of the seven-size layout. Sizes 1 to 9 have their own columns,
            // and size10 takes rank 10, any higher rank and unmatched sizes (KeyID 11).
            string sql = GetPrintMSellMainSql(company);
            // The header SQL and the item SQL are formatted with different target names in
            // separate Execute calls. A failure in the second call therefore leaves main_table
            // already created.
            db.Execute(string.Format(sql, main_table), new { id = id });
            // The heading columns 尺码1 to 尺码10 below read ranks 1 to 10 from #TempSize. The tenth
            // heading therefore names rank 10 even when size10 also holds pieces of higher ranks
            // or of unmatched sizes.
            sql = GetPrintMSellSubSql();
            // The group key includes every unit price column. Lines of the same style and colour
            // sold at different prices therefore print as separate rows.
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

            // For example, a row with 4 pieces of rank 9, 2 of rank 10 and 1 of rank 12 gets
            // size9=4 and size10=7-4=3. size1 to size9 are NULL when empty, and size10 is 0 when
            // empty.
            db.Execute(string.Format(sql, sub_table), new { id = id });
            // The blanking rules match the seven-size table, because the two share the same amount
            // columns.
            if (!byviewcost)
            {
                // Only the header total is cleared here; the item table is handled on the next
                // line.
                db.Update(main_table, new { ysums = 0 }, null);
                // Unit cost 成本价 remains in each grouped row; only the summed 成本金额 becomes zero.
                db.Update(sub_table, new { 成本金额 = 0 }, null);
            }
            // The price flag is checked after the cost flag but touches none of the same columns.
            if (!byviewpirce)
            {
                // pfsums on the header is zeroed to match the item amounts.
                db.Update(main_table, new { pfsums = 0 }, null);
                // Row quantities and the 小计 subtotal survive, so the printed piece counts stay
                // correct when amounts are hidden.
                db.Update(sub_table, new { 原价金额 = 0, 现价金额 = 0, 结算金额 = 0 }, null);
            }
        }

        /// <summary>
        /// 获取销售单七个尺码横排式裤子专用
        /// </summary>
        /// <param name="db">数据库连接对象</param>
        /// <param name="main_table">销售单据主表</param>
        /// <param name="sub_table">销售单据从表</param>
        /// <param name="id">销售单据编号</param>
        /// <param name="company">公司名</param>
        /// <param name="byviewcost">是否有权限查看成本</param>
        /// <param name="byviewpirce">是否有权限查看吊牌价和折扣价</param>
        public void GetPrintMSellRisesSevenSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, Boolean byviewcost, Boolean byviewpirce)
        {
            // Size columns here come from each style's report size group (rptsizegrp_id), not from
            // the sizes that appear on the bill. size_table receives one heading row per group.
            string sql = GetPrintMSellMainSql(company);
            // Two batches follow, one into size_table and one into sub_table. Each rebuilds #Temp
            // from u_msellstyle, the bill's style list, not from the item lines. A style whose
            // rptsizegrp_id matches no b_sizegroups code is dropped by the inner joins, and so are
            // all of its lines.
            db.Execute(string.Format(sql, main_table), new { id = id });
            // ROW_NUMBER restarts for each size group, so Size1 is the first size by showorder in
            // that group. Two styles with different groups can therefore show different sizes
            // under the same column. Ranks above 7 are deleted before the pivot.
            sql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_msell a
	INNER JOIN u_msellstyle b ON a.id=b.code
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

            // The first batch stores the trimmed size code text for the headings. The second batch
            // rebuilds #Temp with b_size.id instead, because item lines are matched on the size
            // id.
            db.Execute(string.Format(sql, size_table), new { id = id });


            // #Temp1 inner-joins #Temp. Item lines whose size is missing from the style's report
            // group are left out entirely, together with their quantities and amounts. Ranks above
            // 7 are numbered Size7, so they count in Size7.
            sql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_msell a
	INNER JOIN u_msellstyle b ON a.id=b.code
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
from u_msell AS a
left join u_msellsub b on a.id = b.code
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.setdepot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
where a.id=@BillID
group by d1.style_id,d1.color_id,d2.seatid

SELECT d.styleid,d.s_name,d.helpid,e.colorid,e.colorname,d.j_cost, d.j_price,d.x_price,b.discount,b.s_price,b.nums,g.KeyId,i.seatid
INTO #Temp1
FROM dbo.u_msellsub b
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
       a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额,Size1,Size2,Size3,Size4,Size5,Size6,total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)) AS Size7,total AS 小计,a.seatid AS 仓位
INTO {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6)) AS A 
ORDER BY a.seatid,a.styleid,a.colorid

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";

            // total and the amount sums are computed per style, colour, discount and settlement
            // price, then repeated on every line of that group. PIVOT groups on every remaining
            // column, so each such group becomes one row. Size7 is left out of the PIVOT list and
            // derived instead. For example, total 10 with Size1=3 and Size2=4 gives Size7=3, which
            // covers every line relabelled Size7. 成本, 原价 and 现价 come from b_style, not from the
            // bill line, and the amounts are nums times those style prices.
            db.Execute(string.Format(sql, sub_table), new { id = id });

            // In this layout the settlement unit price column 结算价 is what gets zeroed, under both
            // the cost flag and the price flag.
            if (!byviewcost)
            {
                // The header's ysums goes to zero along with the row columns below.
                db.Update(main_table, new { ysums = 0 }, null);
                // The unit column 成本 keeps its style cost value, while the settlement unit price
                // is cleared under the cost flag.
                db.Update(sub_table, new { 成本金额 = 0, 结算价 = 0 }, null);
            }
            // When both flags are false, 结算价 is set to zero twice, which leaves the same result.
            if (!byviewpirce)
            {
                // pfsums on the header is cleared under the price flag.
                db.Update(main_table, new { pfsums = 0 }, null);
                // 结算金额 is not named here, so in this layout the price flag leaves that summed
                // amount in place and clears the unit price instead.
                db.Update(sub_table, new { 原价金额 = 0, 现价金额 = 0, 结算价 = 0 }, null);
            }
        }


        /// <summary>
        /// 获取销售单十个尺码横排式裤子专用
        /// </summary>
        /// <param name="db">数据库连接对象</param>
        /// <param name="main_table">销售单据主表</param>
        /// <param name="sub_table">销售单据从表</param>
        /// <param name="id">销售单据编号</param>
        /// <param name="company">公司名</param>
        /// <param name="byviewcost">是否有权限查看成本</param>
        /// <param name="byviewpirce">是否有权限查看吊牌价和折扣价</param>
        public void GetPrintMSellRisesTenSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, Boolean byviewcost, Boolean byviewpirce)
        {
            // Ten-column version of the report-size-group layout. Ranks above 10 get no heading and
            // count in Size10, derived as total minus Size1..Size9.
            string sql = GetPrintMSellMainSql(company);
            // The shared header SQL is reused, so this layout's main_table has the same columns as
            // the bill-size layouts.
            db.Execute(string.Format(sql, main_table), new { id = id });
            // The heading batch keeps ranks 1 to 10 and pivots them into one row per SType. A
            // group with fewer than ten sizes gets NULL in its later columns, because deleted or
            // absent ranks have no row to pivot.
            sql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_msell a
	INNER JOIN u_msellstyle b ON a.id=b.code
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

            // size_table is formatted into this first batch, and sub_table into the second. Both
            // rank sizes by showorder within each rptsizegrp_id, so a column number means the same
            // rank in the headings and in the item rows.
            db.Execute(string.Format(sql, size_table), new { id = id });


            // #temp_seat takes bins through view_depot_clothing_seat for the bill's setdepot_id,
            // so the 仓位 shown are those of the setting depot. Lines with no bin mapping still add
            // a row whose seatid is NULL.
            sql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_msell a
	INNER JOIN u_msellstyle b ON a.id=b.code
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
from u_msell AS a
left join u_msellsub b on a.id = b.code
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.setdepot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
where a.id=@BillID
group by d1.style_id,d1.color_id,d2.seatid

SELECT d.styleid,d.s_name,d.helpid,e.colorid,e.colorname,d.j_cost,d.j_price,d.x_price,b.discount,b.s_price,b.nums,g.KeyId,i.seatid
INTO #Temp1
FROM dbo.u_msellsub b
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
into {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9)) AS A 
ORDER BY a.seatid,a.styleid,a.colorid

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";

            // Lines of one style and colour with a different discount or settlement price stay as
            // separate rows. The totals subquery groups on those fields, and the null-safe join
            // matches each line only to its own group. For example, 5 pieces at 80 and 3 at 70
            // print as two rows with 小计 5 and 3. The bin column comes out named seatid here.
            db.Execute(string.Format(sql, sub_table), new { id = id });

            // Same flag handling as the seven-column report-size-group layout.
            if (!byviewcost)
            {
                // Header cost total cleared under the cost flag.
                db.Update(main_table, new { ysums = 0 }, null);
                // The style unit cost 成本 stays; the summed cost amount and the settlement unit
                // price are zeroed.
                db.Update(sub_table, new { 成本金额 = 0, 结算价 = 0 }, null);
            }
            // Independent of the cost flag above.
            if (!byviewpirce)
            {
                // Header price total cleared under the price flag.
                db.Update(main_table, new { pfsums = 0 }, null);
                // As in the seven-column version, 结算金额 is not in this list, and the settlement
                // unit price is what gets cleared.
                db.Update(sub_table, new { 原价金额 = 0, 现价金额 = 0, 结算价 = 0 }, null);
            }
        }

        /// <summary>
        /// 获取销售单十五个尺码横排式裤子专用
        /// </summary>
        /// <param name="db">数据库连接对象</param>
        /// <param name="main_table">销售单据主表</param>
        /// <param name="sub_table">销售单据从表</param>
        /// <param name="id">销售单据编号</param>
        /// <param name="company">公司名</param>
        /// <param name="byviewcost">是否有权限查看成本</param>
        /// <param name="byviewpirce">是否有权限查看吊牌价和折扣价</param>
        public void GetPrintMSellRisesTenFiveSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, Boolean byviewcost, Boolean byviewpirce)
        {
            // Fifteen-column version of the report-size-group layout. Ranks above 15 get no heading
            // and count in Size15, derived as total minus Size1..Size14.
            string sql = GetPrintMSellMainSql(company);
            // The header step is identical to the other report-size-group layouts.
            db.Execute(string.Format(sql, main_table), new { id = id });
            // Up to fifteen heading columns are kept. Ranks above 15 are deleted here, so Size15
            // in size_table names only rank 15.
            sql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_msell a
	INNER JOIN u_msellstyle b ON a.id=b.code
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

            // Trimming is applied only to this heading text. The item batch below matches lines on
            // b_size.id, so it has nothing to trim.
            db.Execute(string.Format(sql, size_table), new { id = id });


            // Ranks above 15 are relabelled Size15 before #Temp1 is built. Those pieces stay in
            // total and reach the output only through the derived Size15, since Size15 is not in
            // the PIVOT list.
            sql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_msell a
	INNER JOIN u_msellstyle b ON a.id=b.code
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
from u_msell AS a
left join u_msellsub b on a.id = b.code
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.setdepot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
where a.id=@BillID
group by d1.style_id,d1.color_id,d2.seatid

SELECT d.styleid,d.s_name,d.helpid,e.colorid,e.colorname,d.j_cost, d.j_price,d.x_price,b.discount,b.s_price,b.nums,g.KeyId,i.seatid
INTO #Temp1
FROM dbo.u_msellsub b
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

            // For example, a row with total 20, where Size1 to Size14 add up to 17, gets Size15=3.
            // Empty pivot cells count as 0 in that subtraction because of ISNULL, but they stay
            // NULL in their own columns.
            db.Execute(string.Format(sql, sub_table), new { id = id });

            // Same column names as the other report-size-group layouts, so the same updates apply.
            if (!byviewcost)
            {
                // Header cost total cleared under the cost flag.
                db.Update(main_table, new { ysums = 0 }, null);
                // The unit cost column 成本 is not listed and keeps its value.
                db.Update(sub_table, new { 成本金额 = 0, 结算价 = 0 }, null);
            }
            // Checked independently of the cost flag.
            if (!byviewpirce)
            {
                // Header price total cleared under the price flag.
                db.Update(main_table, new { pfsums = 0 }, null);
                // Clears the original and current price amounts and the settlement unit price.
                // 结算金额 stays as computed.
                db.Update(sub_table, new { 原价金额 = 0, 现价金额 = 0, 结算价 = 0 }, null);
            }
        }

        /// <summary>
        /// 获取销售单退货报表十五个尺码横排式打印对象
        /// </summary>
        /// <param name="db">数据库连接对象</param>
        /// <param name="main_table">销售单据主表</param>
        /// <param name="sub_table">销售单据从表</param>
        /// <param name="id">销售单据编号</param>
        /// <param name="company">公司名</param>
        /// <param name="byviewcost">是否有权限查看成本</param>
        /// <param name="byviewpirce">是否有权限查看吊牌价和折扣价</param>
        public void GetPrintMSellShTenFiveSizeTable(DbBase db, string main_table, string sub_table, string id, string company, Boolean byviewcost, Boolean byviewpirce)
        {
            // This header has its own SQL rather than the shared one. It adds the scanned total
            // take_znums from u_tmtake. Its correlated subqueries do not drop a header row when
            // the bill has no lines; the totals just come back NULL.
            string sql = @"
SELECT '" + (company ?? string.Empty).Replace("'", "''") + @"' AS company,a.* ,
       b.depotid AS setdepotid ,
       b.s_name AS setdepot_name ,
       c.depotid ,
       c.s_name AS depot_name,
       (SELECT SUM(t1.nums) FROM u_msellsub t1 WHERE t1.code=a.id) AS sub_znums,
       (SELECT SUM(t2.d_nums) FROM u_tmtake t2 WhERE t2.code=a.id) AS take_znums
INTO {0}
FROM dbo.u_msell a
     INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
     INNER JOIN dbo.b_depot c ON a.depot_id = c.id
WHERE a.id=@id";

            // This header has no st_container_type, sub_xpsums or sub_spsums columns, unlike the
            // shared header. When u_tmtake holds no rows for the bill, take_znums is NULL rather
            // than 0.
            db.Execute(string.Format(sql, main_table), new { id = id });

            // Bin codes per style and colour are joined into one comma list, for example two bins
            // become "A01,B02". STUFF removes the leading comma that FOR XML PATH leaves.
            sql = @"DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

IF OBJECT_ID('tempdb..#temp_seat')<>0 DROP TABLE #temp_seat
select d1.style_id,d1.color_id,d2.seatid 
INTO #temp_seat
from u_msell a
left join u_msellsub b on a.id = b.code
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.setdepot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
where a.id = @BillID
group by d1.style_id,d1.color_id,d2.seatid;

IF OBJECT_ID('tempdb..#TempSize')<>0 DROP TABLE #TempSize;
IF OBJECT_ID('tempdb..#TempSub')<>0 DROP TABLE #TempSub;

SELECT IDENTITY(INT, 1, 1) AS KeyID,b.size_id,sub.sizeid,sub.sizename
INTO #TempSize
FROM b_size AS sub
INNER JOIN
(
	SELECT b.size_id
	FROM dbo.u_msellsub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	WHERE a.code = @BillID
	GROUP BY b.size_id
) AS b ON sub.id =  b.size_id
ORDER BY sub.showorder;

SELECT b.clothing_id,
       SUM(b.nums) AS nums,
       MAX(b.j_cost) AS j_cost,
       MAX(b.j_price) AS j_price,
       MAX(b.x_price) AS x_price,
       MAX(b.discount) AS discount,
       MAX(b.s_price) AS s_price,
       MAX(b.get_discount) AS get_discount,
       MAX(b.get_s_price) AS get_s_price
INTO #TempSub
FROM u_msellsub b 
WHERE b.code = @id
GROUP BY b.clothing_id

IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;
SELECT  cc.styleid+dd.colorid+ee.sizeid AS 款号,
        cc.styleid AS 款式编号,
        cc.s_name AS 款式名称,
        cc.helpid AS 助记码,
        dd.colorid AS 颜色编号,
        dd.colorname AS 颜色名称,
        '[' + dd.colorid + '] '+dd.colorname AS 颜色,
        ee.sizeid AS 尺码,
        aa.nums AS 数量,
        aa.j_cost AS 单据实际成本,
        aa.j_price AS 单据原价,
        aa.x_price AS 单据现价,
        aa.s_price AS 单据结算价,
        aa.discount AS 折扣,
        aa.nums * aa.j_cost AS 单据实际成本金额,
        aa.nums * aa.j_price AS 单据原价金额,
        aa.nums * aa.x_price AS 单据现价金额,
        aa.nums * aa.s_price AS 单据结算价金额,
        cc.x_price AS 款式现价,
        sp.s_name as 款式供应商,
        g.seatid AS 仓位,    
        aa.get_discount AS 收货折扣,
        aa.get_s_price AS 收货结算价,
        aa.nums * aa.get_s_price AS 收货结算金额,
        CASE WHEN h.KeyID IS NOT NULL THEN h.KeyID ELSE 11 END AS KeyID
INTO #Temp1
FROM #TempSub AS aa 
LEFT JOIN dbo.b_clothing zz ON zz.id = aa.clothing_id
LEFT JOIN dbo.b_style cc ON zz.style_id=cc.id
LEFT JOIN dbo.b_color dd ON zz.color_id=dd.id
LEFT JOIN dbo.b_size ee ON zz.size_id=ee.id
LEFT JOIN dbo.b_supplier sp ON cc.supplier_id = sp.id
LEFT JOIN (
	SELECT a.style_id,a.color_id,
	STUFF((select ','+seatid from #temp_seat t1 WHERE t1.style_id=a.style_id AND t1.color_id=a.color_id for xml path('')),1,1,'') as seatid
	FROM #temp_seat as a 
	GROUP BY a.style_id,a.color_id
) g ON g.style_id=cc.id and g.color_id=dd.id
LEFT JOIN dbo.#TempSize AS h ON h.size_id = ee.id
ORDER BY cc.styleid,dd.colorid,ee.showorder,ee.sizeid;

SELECT ROW_NUMBER() OVER(ORDER BY A.仓位,a.款式编号,a.颜色编号) AS system_xuhao, 
    A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.仓位,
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
    -SUM(CASE WHEN KeyID = 14 THEN A.数量 ELSE 0 END)AS size15,
    SUM(A.数量) AS 小计,
    MAX(A.单据实际成本) AS 单据实际成本,
    MAX(A.单据原价) AS 单据原价,
    MAX(A.单据现价) AS 单据现价,
    MAX(A.单据结算价) AS 单据结算价,
    MAX(A.折扣) AS 折扣,
    SUM(A.单据实际成本金额) AS 单据实际成本金额,
    SUM(A.单据原价金额) AS 单据原价金额,
    SUM(A.单据现价金额) AS 单据现价金额,
    SUM(A.单据结算价金额) AS 单据结算价金额,
    MAX(A.收货折扣) AS 收货折扣,
    MAX(A.收货结算价) AS 收货结算价,
    SUM(A.收货结算金额) AS 收货结算金额
INTO {0}
FROM #Temp1 AS A
GROUP BY A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.仓位
ORDER BY A.仓位,a.款式编号,a.颜色编号

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";

            // #TempSub first collapses bill lines per clothing item: nums are summed and each
            // price takes its MAX. For example, 2 pieces at s_price 80 and 3 at 70 become one line
            // of 5 at 80, with a settlement amount of 400. #TempSize carries size_id, and lines
            // are matched to it on b_size.id rather than on the size code. Unmatched sizes get
            // KeyID 11, which in this fifteen-column layout is an ordinary column number.
            db.Execute(string.Format(sql, sub_table), new { id = id });

            // In the return layouts, the cost flag also clears the received settlement unit price,
            // 收货结算价, along with the amounts.
            if (!byviewcost)
            {
                // Header cost total cleared under the cost flag.
                db.Update(main_table, new { ysums = 0 }, null);
                // 单据实际成本 as a unit price is not listed and keeps its value; its summed amount and
                // both receiving columns go to zero.
                db.Update(sub_table, new { 单据实际成本金额 = 0, 收货结算价 = 0, 收货结算金额 = 0 }, null);
            }
            // Independent of the cost flag.
            if (!byviewpirce)
            {
                // Header price total cleared under the price flag.
                db.Update(main_table, new { pfsums = 0 }, null);
                // The amount columns here carry the 单据 prefix, so these names differ from the
                // other layouts. The unit prices 单据原价, 单据现价 and 单据结算价 are kept.
                db.Update(sub_table, new { 单据原价金额 = 0, 单据现价金额 = 0, 单据结算价金额 = 0 }, null);
            }
        }

        /// <summary>
        /// 获取销售单退货报表十五个尺码横排式打印对象(按扫描数量)
        /// </summary>
        /// <param name="db">数据库连接对象</param>
        /// <param name="main_table">销售单据主表</param>
        /// <param name="sub_table">销售单据从表</param>
        /// <param name="id">销售单据编号</param>
        /// <param name="company">公司名</param>
        /// <param name="byviewcost">是否有权限查看成本</param>
        /// <param name="byviewpirce">是否有权限查看吊牌价和折扣价</param>
        public void GetPrintMSellShBySMTenFiveSizeTable(DbBase db, string main_table, string sub_table, string id, string company, Boolean byviewcost, Boolean byviewpirce)
        {
            // Same return layout, but quantities come from the scan records in u_tmtake rather
            // than from the bill lines.
            string sql = @"
SELECT '" + (company ?? string.Empty).Replace("'", "''") + @"' AS company,a.* ,
       b.depotid AS setdepotid ,
       b.s_name AS setdepot_name ,
       c.depotid ,
       c.s_name AS depot_name,
       (SELECT SUM(t1.nums) FROM u_msellsub t1 WHERE t1.code=a.id) AS sub_znums,
       (SELECT SUM(t2.d_nums) FROM u_tmtake t2 WhERE t2.code=a.id) AS take_znums
INTO {0}
FROM dbo.u_msell a
     INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
     INNER JOIN dbo.b_depot c ON a.depot_id = c.id
WHERE a.id=@id";

            // Same header SQL as the bill-quantity return layout, including the take_znums scanned
            // total.
            db.Execute(string.Format(sql, main_table), new { id = id });

            // #TempSize here takes the sizes that were scanned, not the ones on the bill, so the
            // column headings follow what was actually scanned.
            sql = @"DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

IF OBJECT_ID('tempdb..#temp_seat')<>0 DROP TABLE #temp_seat
select d1.style_id,d1.color_id,d2.seatid 
INTO #temp_seat
from u_msell a
left join u_msellsub b on a.id = b.code
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.setdepot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
where a.id = @BillID
group by d1.style_id,d1.color_id,d2.seatid;

IF OBJECT_ID('tempdb..#TempSize')<>0 DROP TABLE #TempSize;	
IF OBJECT_ID('tempdb..#TempSub')<>0 DROP TABLE #TempSub;

SELECT IDENTITY(INT, 1, 1) AS KeyID,b.size_id,sub.sizeid, sub.sizename
INTO #TempSize
FROM b_size AS sub
INNER JOIN
(
	SELECT c.size_id
	FROM u_tmtake b
    LEFT JOIN dbo.b_clothing c ON b.clothing_id=c.id
	WHERE b.code = @BillID
	GROUP BY c.size_id
) AS b ON sub.id = b.size_id
ORDER BY sub.showorder;

SELECT b.clothing_id,SUM(b.d_nums) AS nums,
        MAX(CASE WHEN ISNULL(c.j_cost,0)!=0 THEN c.j_cost ELSE e.j_cost END) AS j_cost,
        MAX(CASE WHEN ISNULL(c.j_price,0)!=0 THEN c.j_price ELSE e.j_price END) AS j_price,
        MAX(CASE WHEN ISNULL(c.x_price,0)!=0 THEN c.x_price ELSE e.x_price END) AS x_price,
        MAX(CASE WHEN ISNULL(c.discount,0)!=0 THEN c.discount ELSE 1 END) AS discount,
        MAX(CASE WHEN ISNULL(c.s_price,0)!=0 THEN c.s_price ELSE e.x_price END) AS s_price,
        MAX(discount) AS get_discount,
        MAX(s_price) AS get_s_price
INTO #TempSub
FROM dbo.u_msell a
LEFT JOIN u_tmtake b ON a.id = b.code
LEFT JOIN u_msellsub c ON a.id = c.code AND c.clothing_id = b.clothing_id
LEFT JOIN dbo.b_clothing d ON b.clothing_id = d.id
LEFT JOIN dbo.b_style e ON e.id=d.style_id
WHERE a.id = @id
GROUP BY b.clothing_id

IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;
SELECT  cc.styleid+dd.colorid+ee.sizeid AS 款号,
        cc.styleid AS 款式编号,
        cc.s_name AS 款式名称,
        cc.helpid AS 助记码,
        dd.colorid AS 颜色编号,
        dd.colorname AS 颜色名称,
        '[' + dd.colorid + '] '+dd.colorname AS 颜色,
        ee.sizeid AS 尺码,
        aa.nums AS 数量,
        aa.j_cost AS 单据实际成本,
        aa.j_price AS 单据原价,
        aa.x_price AS 单据现价,
        aa.s_price AS 单据结算价,
        aa.discount AS 折扣,
        aa.nums * aa.j_cost AS 单据实际成本金额,
        aa.nums * aa.j_price AS 单据原价金额,
        aa.nums * aa.x_price AS 单据现价金额,
        aa.nums * aa.s_price AS 单据结算价金额,
        cc.x_price AS 款式现价,
        sp.s_name as 款式供应商,
        g.seatid AS 仓位,
        aa.get_discount AS 收货折扣,
        aa.get_s_price AS 收货结算价,
        aa.nums * aa.get_s_price AS 收货结算金额,
        CASE WHEN h.KeyID IS NOT NULL THEN h.KeyID ELSE 11 END AS KeyID
INTO #Temp1
FROM #TempSub AS aa 
LEFT JOIN dbo.b_clothing zz ON zz.id = aa.clothing_id
LEFT JOIN dbo.b_style cc ON zz.style_id=cc.id
LEFT JOIN dbo.b_color dd ON zz.color_id=dd.id
LEFT JOIN dbo.b_size ee ON zz.size_id=ee.id
LEFT JOIN dbo.b_supplier sp ON cc.supplier_id = sp.id
LEFT JOIN (
	SELECT a.style_id,a.color_id,
	STUFF((select ','+seatid from #temp_seat t1 WHERE t1.style_id=a.style_id AND t1.color_id=a.color_id for xml path('')),1,1,'') as seatid
	FROM #temp_seat as a 
	GROUP BY a.style_id,a.color_id
) g ON g.style_id=cc.id and g.color_id=dd.id
LEFT JOIN dbo.#TempSize AS h ON h.size_id = ee.id
ORDER BY cc.styleid,dd.colorid,ee.showorder,ee.sizeid;

SELECT ROW_NUMBER() OVER(ORDER BY A.仓位,a.款式编号,a.颜色编号) AS system_xuhao, 
    A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.仓位,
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
    -SUM(CASE WHEN KeyID = 14 THEN A.数量 ELSE 0 END)AS size15,
    SUM(A.数量) AS 小计,
    MAX(A.单据实际成本) AS 单据实际成本,
    MAX(A.单据原价) AS 单据原价,
    MAX(A.单据现价) AS 单据现价,
    MAX(A.单据结算价) AS 单据结算价,
    MAX(A.折扣) AS 折扣,
    SUM(A.单据实际成本金额) AS 单据实际成本金额,
    SUM(A.单据原价金额) AS 单据原价金额,
    SUM(A.单据现价金额) AS 单据现价金额,
    SUM(A.单据结算价金额) AS 单据结算价金额,
    MAX(A.收货折扣) AS 收货折扣,
    MAX(A.收货结算价) AS 收货结算价,
    SUM(A.收货结算金额) AS 收货结算金额
INTO {0}
FROM #Temp1 AS A
GROUP BY A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.仓位
ORDER BY A.仓位,a.款式编号,a.颜色编号

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";

            // #TempSub is driven from u_msell left-joined to u_tmtake, so nums is the summed
            // scanned d_nums per clothing item. Each price uses the bill line's value when that is
            // nonzero and otherwise falls back to b_style, with discount falling back to 1 and the
            // settlement price to the style's x_price. For example, an item scanned 4 times that
            // has no bill line gets discount 1, s_price equal to the style's x_price, and a
            // settlement amount of 4 times that price.
            db.Execute(string.Format(sql, sub_table), new { id = id });

            // The blanking rules are the same as for the bill-quantity return layout, because both
            // build the same sub_table columns.
            if (!byviewcost)
            {
                // Header cost total cleared under the cost flag.
                db.Update(main_table, new { ysums = 0 }, null);
                // The cost amount and both receiving columns are zeroed; the unit cost 单据实际成本
                // stays.
                db.Update(sub_table, new { 单据实际成本金额 = 0, 收货结算价 = 0, 收货结算金额 = 0 }, null);
            }
            // Independent of the cost flag.
            if (!byviewpirce)
            {
                // Header price total cleared under the price flag.
                db.Update(main_table, new { pfsums = 0 }, null);
                // Only the three 单据 amounts are cleared; the unit prices remain.
                db.Update(sub_table, new { 单据原价金额 = 0, 单据现价金额 = 0, 单据结算价金额 = 0 }, null);
            }
        }

        /// <summary>
        /// 获取销售单发货数量与扫描数量差异打印对象
        /// </summary>
        /// <param name="db">数据库连接对象</param>
        /// <param name="main_table">销售单据主表</param>
        /// <param name="sub_table">销售单据从表</param>
        /// <param name="id">销售单据编号</param>
        /// <param name="company">公司名</param>
        /// <param name="byviewcost">是否有权限查看成本</param>
        /// <param name="byviewpirce">是否有权限查看吊牌价和折扣价</param>
        public void GetPrintMSellGetTenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, Boolean byviewcost, Boolean byviewpirce)
        {
            // Difference report: shipped quantity against scanned quantity for each item. There
            // are no size columns, and each size is its own row.
            string sql = GetPrintMSellMainSql(company);
            // The shared header is reused, so main_table here has the sub_znums total of shipped
            // pieces but no scanned total.
            db.Execute(string.Format(sql, main_table), new { id = id });
            // Quantities come from a UNION ALL of bill lines (shipped nums, scanned 0) and scan
            // records (shipped 0, d_nums), summed per clothing item. An item that was only shipped
            // or only scanned therefore still gets a row. For example, 5 shipped and 3 scanned
            // give 差异数量 2, and an item scanned twice but not on the bill gives 0 - 2 = -2.
            sql = @"DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

IF OBJECT_ID('tempdb..#temp_seat')<>0 DROP TABLE #temp_seat
select d1.style_id,d1.color_id,d2.seatid 
INTO #temp_seat
from u_msell a
left join u_msellsub b on a.id = b.code
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.setdepot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
where a.id = @BillID
group by d1.style_id,d1.color_id,d2.seatid;

WITH sub AS 
(
	SELECT tb.clothing_id,SUM(nums) AS nums,SUM(tb.d_nums) AS d_nums
	FROM 
	(
		SELECT a.clothing_id,a.nums,CAST(0 AS INT) AS d_nums
		FROM dbo.u_msellsub a 
        WHERE a.code=@BillID
		UNION ALL 
		SELECT t1.clothing_id,0,t1.d_nums
		FROM dbo.u_tmtake t1
		WHERE t1.code =@BillID
	) tb GROUP BY tb.clothing_id
)
SELECT ROW_NUMBER() OVER(ORDER BY g.seatid,cc.styleid,dd.colorid,ee.showorder,ee.sizeid) AS system_xuhao, 
        cc.styleid+dd.colorid+ee.sizeid AS 款号,
        cc.styleid AS 款式编号,
        cc.s_name AS 款式名称,
        cc.helpid AS 助记码,
        dd.colorid AS 颜色编号,
        dd.colorname AS 颜色名称,
        '[' + dd.colorid + '] '+dd.colorname AS 颜色,
        ee.sizeid AS 尺码,
        aa.nums AS 发货数量,
        aa.d_nums AS 扫描数量,
        aa.nums-aa.d_nums AS 差异数量,
        cc.x_price AS 现价,
        sp.s_name as 款式供应商,
        g.seatid AS 仓位
INTO {0}
FROM sub AS aa 
LEFT JOIN dbo.b_clothing zz ON zz.id = aa.clothing_id
LEFT JOIN dbo.b_style cc ON zz.style_id=cc.id
LEFT JOIN dbo.b_color dd ON zz.color_id=dd.id
LEFT JOIN dbo.b_size ee ON zz.size_id=ee.id
LEFT JOIN dbo.b_supplier sp ON cc.supplier_id = sp.id
LEFT JOIN (
	SELECT a.style_id,a.color_id,
	STUFF((select ','+seatid from #temp_seat t1 WHERE t1.style_id=a.style_id AND t1.color_id=a.color_id for xml path('')),1,1,'') as seatid
	FROM #temp_seat as a 
	GROUP BY a.style_id,a.color_id
) g ON g.style_id=cc.id and g.color_id=dd.id
--WHERE ISNULL(aa.nums-aa.d_nums,0) <> 0
ORDER BY g.seatid,cc.styleid,dd.colorid,ee.showorder,ee.sizeid

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";

            // No WHERE filter applies, so items whose difference is zero are kept. system_xuhao
            // orders by bin, style and colour, then by size showorder and size code, so each size
            // gets its own numbered row.
            db.Execute(string.Format(sql, sub_table), new { id = id });
            // This sub table holds no amount columns, so only the header totals are blanked.
            if (!byviewcost)
            {
                // The cost flag only clears the header's ysums, since the item rows hold no cost
                // column.
                db.Update(main_table, new { ysums = 0 }, null);
            }
            if (!byviewpirce)
            {
                // The price flag only clears pfsums. The 现价 column in each row is the style's
                // current price and stays visible.
                db.Update(main_table, new { pfsums = 0 }, null);
            }

        }
    }
}
