/*
 * Builds temporary print tables for one inventory bill. Each public method selects the bill named
 * by id into a main table, and most also fill a detail table; the caller supplies both table
 * names. Afterwards each method zeroes the cost or price columns the viewer may not see. The
 * shared header query and the size-grid preparation script come from private builders that return
 * SQL with a {0} placeholder, which callers fill with string.Format before executing. The masking
 * updates always run after the tables they touch have been filled.
 */
using System;
using System.Data.SqlClient;
using Cloud.Public;

namespace RENVAREX.Print.DataAccess
{
    public class DAPrintInventory
    {
        /// <summary>
        /// Doubles each single quote so the company name can sit inside a single-quoted SQL literal
        /// without ending it, e.g. A'B becomes A''B; null is returned as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Writes one row per style, colour and size of the bill into main_table. Zero-quantity
        /// lines are skipped, and equal items are summed by the GROUP BY. Amounts multiply quantity
        /// by the style's price or cost, e.g. 3 and 2 units at x_price 50 give 数量 5 and 现价金额 250.
        /// </summary>
        public void GetPrintInventoryChangeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // The text goes through string.Format: {0} becomes the target table and {1} a fresh id
            // that makes the index name unique per call, so any other brace added here would break
            // formatting. d_type values outside 0, 1, 3 and 5 fall to the ELSE label.
            string sql = @"
SELECT ROW_NUMBER() OVER(ORDER BY f.styleid) AS xuhao,a.code AS 单号,c.depotid AS 店铺编号,c.s_name AS 店铺名称,
f.st_type AS 种类,f.st_xl AS 小类,f.styleid AS 款式编号,f.s_name AS 款式名称,g.colorid AS 颜色编号,g.colorname AS 颜色名称,'['+g.colorid+']'+g.colorname AS 颜色,
e.sizeid as 尺码,SUM(b.nums) AS 数量,MAX(f.j_price) AS 原价,MAX(f.x_price) AS 现价,SUM(b.nums*f.x_price) AS 现价金额,MAX(f.j_cost) AS 实际成本,MAX(f.h_cost) AS 计划成本,SUM(b.nums*f.j_cost) AS 实际成本金额,SUM(b.nums*f.h_cost) AS 计划成本金额,'" + EscapeSql(company) + @"' AS 公司名称,MAX(a.selltype) AS 单据类型,MAX(a.salestype) AS 销售类型,a.comment AS 备注,a.chk_sure AS 审核,a.chk_date as 审核时间,a.chk_user AS 审核人编号,a.chk_name AS 审核人,a.chk_comment AS 审核备注,a.sure AS 登账,a.sure_date AS 登账时间,a.sure_user AS 登账人编号,a.sure_name AS 登账人,a.cr_date AS 制单时间,a.cr_user AS 制单人编号,a.cr_name AS 制单人,a.sure_comment AS 登账备注,a.bill AS 流水号,a.set_date AS 单据日期,
  CASE WHEN ISNULL(a.d_type,0)= 0 THEN '全局盘点' 
       WHEN ISNULL(a.d_type,0)= 1 THEN '局部盘点'
       WHEN ISNULL(a.d_type,0)= 3 THEN '库存调整' 
       WHEN ISNULL(a.d_type,0)= 5 THEN '款式库存调整' ELSE '其他类型' END 盘点类型
INTO {0}
FROM dbo.u_inventory a
INNER JOIN dbo.u_inventorysub b ON a.id=b.code
INNER JOIN dbo.b_depot c ON c.id=a.depot_id
INNER JOIN dbo.b_clothing e ON e.id=b.clothing_id
INNER JOIN dbo.b_style f ON f.id=e.style_id
INNER JOIN dbo.b_color g ON g.id=e.color_id
WHERE a.id=@id AND b.nums!=0
GROUP BY c.depotid,c.s_name,f.st_type,f.st_xl,f.styleid,f.s_name,g.colorid,g.colorname,e.sizeid,a.code,a.comment,a.chk_sure,a.chk_date,a.chk_user,a.chk_name,a.chk_comment,a.sure,a.sure_date,a.sure_user,a.sure_name,a.cr_date,a.cr_user,a.cr_name,a.sure_comment,a.bill,a.set_date,a.d_type
order by f.styleid

create clustered index idx_{1} on {0}(xuhao)";
            // Table and index names are spliced in because SQL Server object names cannot be
            // parameters, while the bill id stays bound as @id.
            db.Execute(string.Format(sql, main_table, CloudHelper.NewId()), new { id });

            // Without cost rights, the four cost columns of the filled table are set to 0
            // afterwards, so the SQL itself never needs to branch on rights.
            if (!byviewcost)
            {
                db.Update(main_table, new { 实际成本 = 0, 计划成本 = 0, 实际成本金额 = 0, 计划成本金额 = 0 }, null);
            }
        }

        /// <summary>
        /// Returns the header query: the bill row with its depot details and quantity and amount
        /// totals of its lines, e.g. lines (2 at 30) and (1 at 50) give sub_znums 3 and sub_xpsums
        /// 110. The totals subquery is inner-joined, so a bill without lines yields no header row.
        /// The CASE has no ELSE, so other d_type values leave 盘点类型 NULL.
        /// </summary>
        private string GetPrintInventoryMainSql(string company)
        {
            string sql = @"
SELECT  '" + EscapeSql(company) + @"' AS company,a.*,c.depotid,
       c.s_name AS depot_name,c.st_add,c.st_lx_name,c.st_phone,c.st_container_type,
       f.sub_znums,f.sub_xpsums,f.sub_spsums,
       (CASE WHEN ISNULL(a.d_type,0) = 0 THEN '全局盘点'
             WHEN ISNULL(a.d_type,0) = 1 THEN '局部盘点'
             WHEN ISNULL(a.d_type,0) = 3 THEN '库存调整单'
             WHEN ISNULL(a.d_type,0) = 5 THEN '款式库存调整单' END) AS 盘点类型
INTO {0}
FROM dbo.u_inventory a
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
INNER JOIN (
    SELECT t1.code,
            SUM(t1.nums) AS sub_znums,
            SUM(t1.x_price * t1.nums) AS sub_xpsums,
            SUM(t1.s_price * t1.nums) AS sub_spsums
    FROM dbo.u_inventorysub AS t1 
    GROUP BY t1.code
) AS f ON f.code = a.id
WHERE a.id = @id";
            return sql;
        }

        /// <summary>
        /// Returns a preparation script, not a finished query. Callers append a SELECT over
        /// #TempSize and #Temp1 and must run both in one Execute so those temp tables stay in
        /// scope. Existing temp tables are dropped first so a rerun in the same session does not
        /// fail on SELECT INTO.
        /// </summary>
        private string GetPrintInventorySubSql()
        {
            // #TempSize numbers only the sizes used on this bill, ordered by showorder, so KeyID 1
            // is the first such size; lines whose size is not found get KeyID 11. Seats per style
            // and colour are joined by STUFF ... FOR XML PATH(''), which removes the leading
            // comma: A1 and B2 give 'A1,B2'. Lines with zero or null quantity are dropped.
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
    FROM dbo.u_inventorysub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
    WHERE a.code = @BillID
    GROUP BY b.size_id
) AS b ON sub.id =  b.size_id
ORDER BY sub.showorder

IF OBJECT_ID('tempdb..#temp_seat')<>0 DROP TABLE #temp_seat
select d1.style_id,d1.color_id,d2.seatid 
INTO #temp_seat
from u_inventory a
left join u_inventorysub b on a.id = b.code
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.depot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
where a.id = @BillID
group by d1.style_id,d1.color_id,d2.seatid  

SELECT  b.styleid AS 款式编号,
        b.s_name AS 款式名称,
        b.helpid AS 助记码,
        b.unit AS 单位,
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
        b.j_cost AS 款式实际成本价,
        b.j_price AS 款式原价,
        b.x_price  AS 款式现价,
        b.h_cost  AS 款式计划成本价,
        a.nums*b.j_cost AS 款式实际成本金额,
        a.nums*b.j_price AS 款式原价金额,
        a.nums*b.x_price AS 款式现价金额, 
        a.nums*b.h_cost  AS 款式计划成本金额,     
        a.comment AS 备注,
        g.seatid AS 仓位,    
        CASE WHEN e.KeyID IS NOT NULL THEN e.KeyID ELSE 11 END AS KeyID
INTO #Temp1
FROM    dbo.u_inventorysub a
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
        /// 七码尺码打印
        /// </summary>
        /// <param name="db"></param>
        /// <param name="main_table"></param>
        /// <param name="id"></param>
        /// <param name="company"></param>
        /// <param name="byviewcost"></param>
        /// <param name="byviewpirce"></param>
        public void GetPrintInventorySevenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // The header table is built in its own Execute; the detail script and its pivot follow
            // in a second one.
            string sql = GetPrintInventoryMainSql(company);
            db.Execute(string.Format(sql, main_table), new { id });

            sql = GetPrintInventorySubSql();

            // Rows are grouped by style, colour, prices and seat, so one item at two settlement
            // prices prints twice. size1 to size6 sum KeyID 1 to 6 and stay NULL when empty. size7
            // is the total minus those six, so it also takes KeyID 8 and up, including the
            // fallback 11. Example: 3 at KeyID 2, 4 at KeyID 7 and 1 at KeyID 9 give size2 3 and
            // size7 5.
            sql += @"
SELECT  A.款式编号,A.款式名称,A.助记码,A.单位,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,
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
GROUP BY A.款式编号,A.款式名称,A.助记码,A.单位,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,A.仓位
ORDER BY A.仓位,A.款式编号";
            db.Execute(string.Format(sql, sub_table), new { id });

            // Without cost rights, the header's j_cost and the detail cost columns become 0.
            if (!byviewcost)
            {
                db.Update(main_table, new { j_cost = 0 }, null);
                db.Update(sub_table, new { 成本价 = 0, 成本金额 = 0 }, null);
            }
            // Without price rights, 原价 and the cost columns are also cleared, so cost data is
            // hidden whenever either flag is false.
            if (!byviewpirce)
            {
                db.Update(main_table, new { p_cost = 0 }, null);
                db.Update(sub_table, new { 原价 = 0, 成本价 = 0, 成本金额 = 0 }, null);
            }
        }

        /// <summary>
        /// 十码尺码打印
        /// </summary>
        /// <param name="db"></param>
        /// <param name="main_table"></param>
        /// <param name="id"></param>
        /// <param name="company"></param>
        /// <param name="byviewcost"></param>
        /// <param name="byviewpirce"></param>
        public void GetPrintInventoryTenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            string sql = GetPrintInventoryMainSql(company);
            db.Execute(string.Format(sql, main_table), new { id });

            sql = GetPrintInventorySubSql();

            // Same pivot widened to ten size columns. size10 is the total minus KeyID 1 to 9, so
            // it holds KeyID 10 and the fallback 11, e.g. 2 at KeyID 10 and 1 at KeyID 11 give
            // size10 3.
            sql += @"
SELECT  A.款式编号,A.款式名称,A.助记码,A.单位,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,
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
GROUP BY A.款式编号,A.款式名称,A.助记码,A.单位,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,A.仓位
ORDER BY A.仓位,A.款式编号";
            db.Execute(string.Format(sql, sub_table), new { id });

            // Masking matches the seven-size grid.
            if (!byviewcost)
            {
                db.Update(main_table, new { j_cost = 0 }, null);
                db.Update(sub_table, new { 成本价 = 0, 成本金额 = 0 }, null);
            }
            if (!byviewpirce)
            {
                db.Update(main_table, new { p_cost = 0 }, null);
                db.Update(sub_table, new { 原价 = 0, 成本价 = 0, 成本金额 = 0 }, null);
            }
        }

        /// <summary>
        /// 盘点差异单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="main_table"></param>
        /// <param name="id"></param>
        /// <param name="company"></param>
        /// <param name="byviewcost"></param>
        /// <param name="byviewpirce"></param>
        public void GetPrintInventoryCyTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // Builds the header, then lists only lines whose counted and book quantities differ.
            string sql = GetPrintInventoryMainSql(company);
            db.Execute(string.Format(sql, main_table), new { id });

            // A NULL dnums counts as 0, and zero differences are dropped. xuhao follows seat,
            // style, colour, size showorder and size id. Amounts use the style's x_price, so a
            // difference of -2 at 80 gives 差异金额 -160. Unlike the change list, the index name here
            // is fixed.
            sql = @"DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

IF OBJECT_ID('tempdb..#temp_seat')<>0 DROP TABLE #temp_seat
select a.id,d1.style_id,d1.color_id,d2.seatid 
INTO #temp_seat
from dbo.u_inventory a
left join dbo.u_inventorysub b on a.id = b.code
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.depot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
WHERE a.id=@BillID
group by a.id,d1.style_id,d1.color_id,d2.seatid;

WITH sub AS 
(
	SELECT a.clothing_id,a.nums,a.k_num,ISNULL(a.dnums,0) AS d_nums
	FROM dbo.u_inventorysub a
	WHERE a.code=@BillID
)
SELECT  ROW_NUMBER() OVER(ORDER BY g.seatid,cc.styleid,dd.colorid,ee.showorder,ee.sizeid) AS xuhao,cc.styleid+dd.colorid+ee.sizeid AS 款号,
        cc.styleid AS 款式编号,
        cc.s_name AS 款式名称,
        cc.helpid AS 助记码,
        dd.colorid AS 颜色编号,
        dd.colorname AS 颜色名称,
        '[' + dd.colorid + '] '+dd.colorname AS 颜色,
        ee.sizeid AS 尺码,
        cc.x_price AS 现价,
        aa.nums AS 盘点数量,
        aa.nums*cc.x_price AS 盘点金额,
        aa.k_num AS 库存数量,
        aa.d_nums AS 盘点差异,
        aa.d_nums*cc.x_price AS 差异金额,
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
WHERE ISNULL(aa.d_nums,0) <> 0
ORDER BY cc.styleid,dd.colorid,ee.showorder,ee.sizeid;

create clustered index idx_xuhao on {0}(xuhao)";
            db.Execute(string.Format(sql, sub_table), new { id });

            // Only the header is masked, since this detail table has no cost columns.
            if (!byviewcost)
            {
                db.Update(main_table, new { j_cost = 0 }, null);
            }
            if (!byviewpirce)
            {
                db.Update(main_table, new { p_cost = 0 }, null);
            }
        }

        /// <summary>
        /// 按结算价汇总数量
        /// </summary>
        /// <param name="db"></param>
        /// <param name="main_table"></param>
        /// <param name="id"></param>
        /// <param name="company"></param>
        /// <param name="byviewcost"></param>
        /// <param name="byviewpirce"></param>
        public void GetPrintInventoryPriceTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            string sql = GetPrintInventoryMainSql(company);
            db.Execute(string.Format(sql, main_table), new { id });

            // Each line is priced at the s_followpricestyc s_price when a d_type 1 row matches the
            // depot, style and colour, and otherwise at the style's x_price. Quantities are then
            // summed per price: lines of 3 and 2 at 99 and 1 at 120 give (99, 5) and (120, 1).
            sql = @"
select a.s_price,sum(a.nums) as nums
into {0}
from( 
    select 
    case when e.depot_id is null then d.x_price else e.s_price end as s_price,b.nums
    from u_inventory a left join u_inventorysub b on a.id=b.code
    left join b_clothing c on b.clothing_id=c.id
    left join b_style d on c.style_id=d.id
    left join s_followpricestyc e on(e.d_type=1 and a.depot_id=e.depot_id and c.style_id=e.style_id and c.color_id=e.color_id)
    where a.id=@id
)a 
group by a.s_price
";
            db.Execute(string.Format(sql, sub_table), new { id });
            // Only the header is masked; the price summary holds no cost columns.
            if (!byviewcost)
            {
                db.Update(main_table, new { j_cost = 0 }, null);
            }
            if (!byviewpirce)
            {
                db.Update(main_table, new { p_cost = 0 }, null);
            }
        }
    }
}
