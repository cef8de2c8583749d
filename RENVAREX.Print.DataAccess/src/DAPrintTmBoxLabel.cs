/*
 * Creates caller-named print tables by formatting the table name into SELECT ... INTO statements
 * and running them against the given DbBase. There are three tables: box labels, a box-code header
 * and a size grid for merged style boxes. The label and grid queries read @id as a list of ids.
 * The header query reads it as a single box id, and its bill and sender tables depend on menuid.
 * edit writes straight to u_stylebox.
 */
using Cloud.Public;

namespace RENVAREX.Print.DataAccess
{
    /// <summary>
    /// 单据打印标签
    /// </summary>
    public class DAPrintTmBoxLabel
    {

        public void GetPrintTmBoxLabelTable(DbBase db, string main_table, string id, string company)
        {
            string strSql = @"
SELECT boxid 
INTO {0}
FROM dbo.u_stylebox a
WHERE CHARINDEX(''',''' + CONVERT(NVARCHAR(MAX), a.id) + ''',''', ''',''' + @id + ''',''') > 0
ORDER BY a.boxid";
            db.Execute(string.Format(strSql, main_table), new { id });
        }

        /// <summary>
        /// 输出临时表单据头
        /// </summary>
        /// <param name="db"></param>
        /// <param name="main_table"></param>
        /// <param name="id"></param>
        /// <param name="company"></param>
        public void GetPrintSellTmBoxCodeTable(DbBase db, string main_table, string id, string company,int menuid)
        {
            // Every branch uses a sub CTE that counts the boxes sharing this box's cz_id, attached
            // to the box row through ON 1=1. number joins that count to the box's sellbox, so box
            // 3 of 5 prints as "5-3". Both parts are converted to VARCHAR first, so + concatenates
            // instead of adding.
            string strSql = "";
            // The menuid picks the bill joined through a.cz_id. 1021003 and any unlisted value
            // read u_sell, 1021012 reads u_selljh, and 1020109 reads u_indepot with a supplier as
            // sender.
            if (menuid == 1021003)
            {
                //订货管理-捡货单
                strSql = @"WITH sub AS
(
    SELECT MAX(a.bill) bill, CONVERT(VARCHAR(5), COUNT(a.code)) AS[count] FROM dbo.u_tmbox a WHERE
    a.cz_id=(SELECT t1.cz_id FROM dbo.u_tmbox t1 WHERE t1.id=@id)
)
SELECT '捡货单号: '+a.bill as type_bill,a.code,c.depotid AS setdepotid,c.s_name AS setdepot_name,d.depotid AS depotid,
d.s_name AS depot_name,a.bill,e.[count] + '-' + CONVERT(VARCHAR(5), a.sellbox) AS number,
a.znums,b.salestype,a.comment,a.cr_date,a.cr_name,(SELECT SUM(t1.nums) FROM u_tmboxsub t1 WHERE t1.code=a.id) AS sub_znums,b.cr_date AS 制单日期,b.cr_name AS 制单人,b.comment AS 发货单备注,cs.set_address 发货单发货地址,cs.get_address 发货单收货地址
INTO {0}
FROM dbo.u_tmbox a                    
INNER JOIN dbo.u_sell b ON a.cz_id=b.id
INNER JOIN dbo.b_depot c ON c.id=b.setdepot_id
INNER JOIN dbo.b_depot d ON d.id=b.depot_id
INNER JOIN sub e ON 1=1
LEFT JOIN u_logistics cs ON b.id=cs.code
WHERE a.id=@id";
            }
            else if (menuid == 1021012)
            {
                //订货管理-合并捡货单
                strSql = @"WITH sub AS
(
    SELECT MAX(a.bill) bill, CONVERT(VARCHAR(5), COUNT(a.code)) AS[count] FROM dbo.u_tmbox a WHERE
    a.cz_id=(SELECT t1.cz_id FROM dbo.u_tmbox t1 WHERE t1.id=@id)
)
SELECT '合并单号: '+a.bill as type_bill,a.code,c.depotid AS setdepotid,c.s_name AS setdepot_name,d.depotid AS depotid,
d.s_name AS depot_name,a.bill,e.[count] + '-' + CONVERT(VARCHAR(5), a.sellbox) AS number,
a.znums,b.salestype,a.comment,a.cr_date,a.cr_name,(SELECT SUM(t1.nums) FROM u_tmboxsub t1 WHERE t1.code=a.id) AS sub_znums,b.cr_date AS 制单日期,b.cr_name AS 制单人,b.comment AS 合并捡货单备注,cs.set_address 合并捡货单发货地址,cs.get_address 合并捡货单收货地址
INTO {0}
FROM dbo.u_tmbox a                    
INNER JOIN dbo.u_selljh b ON a.cz_id=b.id
INNER JOIN dbo.b_depot c ON c.id=b.setdepot_id
INNER JOIN dbo.b_depot d ON d.id=b.depot_id
INNER JOIN sub e ON 1=1
LEFT JOIN u_logistics cs ON b.id=cs.code
WHERE a.id=@id";
            }
            else if (menuid == 1020109)
            {
                // In-depot branch: the sender comes from b_supplier, with supplierid placed under
                // the setdepotid alias. There is no u_logistics join and no bill comment or
                // address columns, so this table has fewer columns than the others.
                strSql = @"
WITH sub AS
(
    SELECT MAX(a.bill) bill, CONVERT(VARCHAR(5), COUNT(a.code)) AS [count] 
    FROM dbo.u_tmbox a 
    WHERE a.cz_id = (SELECT t1.cz_id FROM dbo.u_tmbox t1 WHERE t1.id = @id)
)
SELECT '合并单号: '+a.bill as type_bill,a.code,c.supplierid AS setdepotid,c.s_name AS setdepot_name,d.depotid AS depotid,
       d.s_name AS depot_name,a.bill,e.[count] + '-' + CONVERT(VARCHAR(5), a.sellbox) AS number,
       a.znums,b.salestype,a.comment,a.cr_date,a.cr_name,
       (
           SELECT SUM(t1.nums) 
           FROM u_tmboxsub t1 
           WHERE t1.code=a.id
       ) AS sub_znums,b.cr_date AS 制单日期,b.cr_name AS 制单人
INTO {0}
FROM dbo.u_tmbox AS a                    
INNER JOIN dbo.u_indepot AS b ON a.cz_id = b.id
INNER JOIN dbo.b_supplier AS c ON c.id = b.supplier_id
INNER JOIN dbo.b_depot AS d ON d.id = b.depot_id
INNER JOIN sub AS e ON 1 = 1
WHERE a.id = @id";
            }
            else
            {
              // Same query text as the 1021003 branch, reading u_sell and u_logistics.
              strSql = @"WITH sub AS
(
    SELECT MAX(a.bill) bill, CONVERT(VARCHAR(5), COUNT(a.code)) AS[count] FROM dbo.u_tmbox a WHERE
    a.cz_id=(SELECT t1.cz_id FROM dbo.u_tmbox t1 WHERE t1.id=@id)
)
SELECT '捡货单号: '+a.bill as type_bill,a.code,c.depotid AS setdepotid,c.s_name AS setdepot_name,d.depotid AS depotid,
d.s_name AS depot_name,a.bill,e.[count] + '-' + CONVERT(VARCHAR(5), a.sellbox) AS number,
a.znums,b.salestype,a.comment,a.cr_date,a.cr_name,(SELECT SUM(t1.nums) FROM u_tmboxsub t1 WHERE t1.code=a.id) AS sub_znums,b.cr_date AS 制单日期,b.cr_name AS 制单人,b.comment AS 发货单备注,cs.set_address 发货单发货地址,cs.get_address 发货单收货地址
INTO {0}
FROM dbo.u_tmbox a                    
INNER JOIN dbo.u_sell b ON a.cz_id=b.id
INNER JOIN dbo.b_depot c ON c.id=b.setdepot_id
INNER JOIN dbo.b_depot d ON d.id=b.depot_id
INNER JOIN sub e ON 1=1
LEFT JOIN u_logistics cs ON b.id=cs.code
WHERE a.id=@id";
            }

            // Only id is bound, since none of the header texts refers to @company.
            db.Execute(string.Format(strSql, main_table), new { id });
        }

        /// <summary>
        /// Builds one grid row per supplier, receiving depot, style, colour, helpid and seat list
        /// across all listed style boxes. Because of that grouping, several boxes holding the same
        /// style and colour merge into one row, and MAX keeps one of their box ids as 箱号.
        /// </summary>
        public void GetPrintMergePickMergeEvlaLiaTable(DbBase db, string sub_table, string id, string company)
        {
            // #TempSize numbers the listed boxes' distinct sizes by showorder, and 尺码1 to 尺码10
            // read its first ten names. Each line takes its size's KeyID, or 11 when none is
            // found. size1 to size9 sum their own KeyID, while size10 is the total minus sizes 1
            // to 9, so every higher KeyID lands there. Example: 3 at KeyID 1 and 2 at KeyID 12
            // give size1 3, size10 2, 小计 5. The seats of each style are joined into a comma list
            // by FOR XML PATH, with STUFF dropping the leading comma.
            string strSql = @"
IF OBJECT_ID('tempdb..#TempSize')<>0 DROP TABLE #TempSize;	   
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;	
IF OBJECT_ID('tempdb..#Temp2')<>0 DROP TABLE #Temp2;	    

SELECT IDENTITY(INT, 1, 1) AS KeyID, sub.sizeid, sub.sizename
INTO #TempSize
FROM b_size AS sub
INNER JOIN
(
	SELECT b.size_id
	FROM dbo.u_styleboxsub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	WHERE CHARINDEX(''',''' + CONVERT(NVARCHAR(MAX), a.code) + ''',''', ''',''' + @id + ''',''') > 0
	GROUP BY b.size_id
) AS b ON sub.id =  b.size_id
ORDER BY sub.showorder

IF OBJECT_ID('tempdb..#temp_seat')<>0 DROP TABLE #temp_seat
SELECT a.style_id,c.seatid 
INTO #temp_seat
FROM dbo.b_seatstyle a
INNER JOIN dbo.b_seatstylesub b ON a.id=b.code
INNER JOIN dbo.b_seat c ON b.seat_id=c.id

SELECT i.depotid AS depotid,
	   i.s_name AS depot_name,
	   j.supplierid,
	   j.s_name AS supplier_name,
       d.styleid,
       d.s_name AS style_name,
       d.helpid,
       e.colorid,
       e.colorname AS color_name,
       '[' + e.colorid + '] '+e.colorname AS color,
       f.sizeid,
       b.nums,
       a.comment,
       k.seatid,
       CASE WHEN g.KeyID IS NOT NULL THEN g.KeyID ELSE 11 END AS KeyID,
       m.lookid AS brandid,
       m.name AS brand_name,
       a.boxid AS boxid
INTO #Temp1
FROM dbo.u_stylebox a
     INNER JOIN u_styleboxsub b ON a.id=b.code
     LEFT JOIN dbo.b_clothing c on b.clothing_id=c.id
     LEFT JOIN dbo.b_style d ON c.style_id = d.id
     LEFT JOIN dbo.b_color e ON c.color_id = e.id
     LEFT JOIN dbo.b_size f ON c.size_id = f.id
     LEFT JOIN dbo.#TempSize AS g ON g.sizeid = f.sizeid
     LEFT JOIN dbo.b_depot i ON i.id=a.depot_id
     LEFT JOIN dbo.b_supplier j ON j.id=d.supplier_id
     LEFT JOIN (
        SELECT a.style_id,
        STUFF((select ','+seatid from #temp_seat t1 WHERE t1.style_id=a.style_id for xml path('')),1,1,'') as seatid
        FROM #temp_seat as a 
        GROUP BY a.style_id
     ) k ON k.style_id = d.id
	 LEFT JOIN dbo.b_looksub AS m ON d.brand_id = m.id
WHERE CHARINDEX(''',''' + CONVERT(NVARCHAR(MAX), a.id) + ''',''', ''',''' + @id + ''',''') > 0 AND b.nums!=0;

SELECT a.supplierid AS 款式供应商编号,MAX(a.supplier_name) AS 款式供应商名称,a.depotid AS 收货地编号,MAX(a.depot_name) AS 收货地名称,a.styleid AS 款式编号,MAX(a.style_name) AS 款式名称,a.colorid AS 颜色编号,MAX(a.color_name) AS 颜色名称,MAX(a.color) AS 颜色,a.seatid AS 仓位,@company AS 公司名称,(SELECT SUM(a.nums) FROM #Temp1 a) AS 合计单据数量,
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
SUM(CASE WHEN KeyID = 1 THEN A.nums ELSE null END) AS size1,
SUM(CASE WHEN KeyID = 2 THEN A.nums ELSE null END) AS size2,
SUM(CASE WHEN KeyID = 3 THEN A.nums ELSE null END) AS size3,
SUM(CASE WHEN KeyID = 4 THEN A.nums ELSE null END) AS size4,
SUM(CASE WHEN KeyID = 5 THEN A.nums ELSE null END) AS size5,
SUM(CASE WHEN KeyID = 6 THEN A.nums ELSE null END) AS size6,
SUM(CASE WHEN KeyID = 7 THEN A.nums ELSE null END) AS size7,
SUM(CASE WHEN KeyID = 8 THEN A.nums ELSE null END) AS size8,
SUM(CASE WHEN KeyID = 9 THEN A.nums ELSE null END) AS size9,
SUM(A.nums)
-SUM(CASE WHEN KeyID = 1 THEN A.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 2 THEN A.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 3 THEN A.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 4 THEN A.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 5 THEN A.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 6 THEN A.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 7 THEN A.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 8 THEN A.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 9 THEN A.nums ELSE 0 END)AS size10,
SUM(A.nums) AS 小计,MAX(a.brandid) AS 品牌编号,MAX(a.brand_name) AS 品牌名称,MAX(a.boxid) AS 箱号
INTO {0}
FROM #Temp1 AS a
GROUP BY a.supplierid,a.depotid,a.styleid,colorid,a.helpid,a.seatid
ORDER BY a.depotid,a.styleid,a.colorid";
            // 合计单据数量 sums every line in #Temp1, so each row repeats the same total; a null company
            // becomes empty.
            db.Execute(string.Format(strSql, sub_table), new { id, company = company ?? "" });
        }

        /// <summary>
        /// Forwards to Update on u_stylebox; the caller's where object decides which rows take the
        /// data values.
        /// </summary>
        public void edit(DbFactory db, object data, object where)
        {
            db.Update("u_stylebox", data, where);
        }
    }
}
