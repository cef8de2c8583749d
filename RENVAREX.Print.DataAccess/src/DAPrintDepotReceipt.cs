/*
 * Builds print data for sales bills by running SQL Server batches that copy one bill's header,
 * line items, staff and payment rows into tables whose names the caller supplies. Each print
 * method runs its batches in a fixed order: header, then lines, then staff (where present), then
 * payments. Each batch goes through its own db.Execute call with the bill id bound as @id, and the
 * header batch also binds @company. The retail variants read the u_retail family of tables, while
 * the "Advence" variants and the wholesale method read the u_order family. The list, summary and
 * size-grid variants differ mainly in how they shape the line items, and the class keeps no state
 * between calls.
 */
using System;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Print.DataAccess
{
    /// <summary>
    /// Every print method takes the DbBase to run on, the bill id, and one name per output table.
    /// string.Format puts each name in place of {0}, so the same name is used by the SELECT INTO
    /// and by the clustered index built on it. Because SELECT INTO creates the table, a name that
    /// already exists as a table makes that batch fail.
    /// </summary>
    public class DAPrintDepotReceipt
    {
        /// <summary>
        /// 获取商场零售单扩展表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        public DbObject GetAdvanceRetailInfo(DbBase db, string id)
        {
            // This is a two-step lookup. The subquery takes cz_id from the u_order row with the
            // given id, and the outer query returns the u_retail row whose order_id equals it. If
            // no u_order row matches, or its cz_id is NULL, the comparison is never true and no
            // u_retail row comes back. If the subquery yields more than one value, SQL Server
            // raises an error instead of picking one.
            return db.QueryItem("SELECT * FROM u_retail WHERE order_id = (SELECT cz_id FROM dbo.u_order WHERE id = @id)", new { id });
        }

        /// <summary>
        /// 打印零售单（横向清单）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        public void GetPrintDepotReceipt(DbBase db, string main_table, string sub_table, string emp_table, string skfs_table, string id, string company)
        {
            //内存表
            string main_table_queryParams = @"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp
SELECT b.code,c.code AS empcode,c.name AS empname 
INTO #temp
FROM u_retail a (NOLOCK) 
INNER JOIN u_retailemp b (NOLOCK) ON a.id = b.code
LEFT JOIN b_employe c (NOLOCK) ON c.id = b.emp_id
WHERE a.id=@id

SELECT  @company AS company ,a.[id],a.[states],a.[code],a.[bill],a.[d_type],retail_class,a.retail_weather,a.retail_temperature,a.retail_receipt,a.retail_card,[set_date],ssums,a.[znums],a.[spsums],a.[xpsums],a.[jcsums],a.[jpsums],xjprice,zlsums,c.vipcode,c.name as vipname,c.mobtel AS 会员手机号,d.centum,a.[crdate],a.[comment],a.[chk_sure],a.[chk_date],a.[chk_user],a.[chk_name],a.[chk_comment],a.[sure],a.[sure_date],a.[sure_user],a.[sure_name],a.[cr_date],a.[cr_user],a.[cr_name],a.[sure_comment],a.[update_name],a.[update_date],a.[selltype],b.depotid AS setdepot_id,b.s_name AS setdepot_name,b.depotid,b.s_name AS depot_name,b.f_name as depot_f_name,b.st_phone,b.st_area,b.st_fax,b.st_province,b.st_city,b.st_district,b.st_lx_name,b.st_tel,b.st_number,b.st_add,b.st_bank,a.xpsums-a.spsums AS dispsums,a.fcalcsums,a.xssums,
  (
      SELECT SUM(ISNULL(t1.centum,0)) AS bd_centum 
      FROM vip_account_records t1 (NOLOCK) 
      WHERE t1.bill_id=@id 
      GROUP BY t1.bill_id
  ) AS bd_centum,d.balance,d.waysums,empcode,empname
INTO {0}
FROM dbo.u_retail a (NOLOCK)
LEFT JOIN dbo.b_depot b ON a.depot_id = b.id
LEFT JOIN vip_user c ON c.id=a.vipuser_id
LEFT JOIN vip_account d ON d.vipuser_id=a.vipuser_id
LEFT JOIN (
        select a.code,
        STUFF((select ','+empcode from #temp t1 WHERE t1.code=a.code for xml path('')),1,1,'') as empcode,
        STUFF((select ','+empname from #temp t2 WHERE t2.code=a.code for xml path('')),1,1,'') as empname
        FROM #temp as a 
        GROUP BY a.code
) emp on emp.code = a.id
WHERE a.id=@id";
            // The header batch first drops #temp if it is left in the session, then fills it with
            // one row per staff link of the bill. Next, STUFF(... FOR XML PATH('')) joins those
            // rows per bill into empcode and empname: codes E1 and E2 become ',E1,E2', and STUFF
            // removes the first character to give 'E1,E2'. A bill without staff rows gets NULL in
            // both columns. bd_centum sums the bill's vip_account_records.centum and is NULL when
            // there are no records, because GROUP BY then yields no group. dispsums is xpsums
            // minus spsums.
            db.Execute(string.Format(main_table_queryParams, main_table), new { id, company });


            //明细参数
            String sub_table_queryParams = @"
SELECT  ROW_NUMBER() OVER(ORDER BY f.clothingid) AS system_xuhao, 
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
        g.code AS 营业员编号,
        g.name AS 营业员名称,
        a.comment AS 备注
INTO {0}
FROM dbo.u_retailsub a
LEFT JOIN b_clothing f on a.clothing_id=f.id
LEFT JOIN dbo.b_style b ON f.style_id = b.id
LEFT JOIN dbo.b_color c ON f.color_id = c.id
LEFT JOIN dbo.b_size d ON f.size_id = d.id
LEFT JOIN dbo.b_employe AS g ON g.id = a.emp_id
WHERE a.code=@id 
ORDER BY f.clothingid

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            // The line batch writes one row per u_retailsub line of the bill. system_xuhao numbers
            // the rows 1, 2, ... by clothingid and becomes the key of the clustered index on the
            // new table. Each amount is quantity times a unit price; for example, nums 3 at
            // s_price 40.00 gives 结算金额 120.00. The LEFT JOINs keep a line even when its clothing,
            // style, color, size or employee row is missing. In that case the 颜色 label is NULL,
            // since concatenation with NULL yields NULL under SQL Server defaults.
            db.Execute(string.Format(sub_table_queryParams, sub_table), new { id });

            //营业员
            String emp_table_queryParams = @"SELECT b.code,b.name,b.code+'  '+b.name as emp 
INTO {0}
FROM dbo.u_retailemp a   
LEFT JOIN dbo.b_employe b ON a.emp_id=b.id
WHERE a.code=@id
ORDER BY b.code";
            // The staff table holds one row per u_retailemp link of the bill, ordered by employee
            // code. emp is the code, two spaces, then the name, for example 'E1  N'. If the linked
            // b_employe row is missing, code, name and emp are all NULL.
            db.Execute(string.Format(emp_table_queryParams, emp_table), new { id });

            //付款方式参数
            String skfs_table_queryParams = @"SELECT b.lookid,b.name,a.sums,b.name+'  '+CONVERT(VARCHAR(20),CAST(a.sums AS NUMERIC(18,2))) as sky 
INTO {0}
FROM dbo.u_retailskfs a
LEFT JOIN dbo.b_looksub b ON a.skfs_id=b.id
WHERE a.code = @id AND ISNULL(a.sums,0)!=0
ORDER BY b.lookid";
            // The payment table holds one row per payment record of the bill with a nonzero
            // amount; a NULL amount counts as zero and is also dropped. sky joins the method name,
            // two spaces and the amount cast to two decimals, so a name A with sums 12.5 gives 'A
            // 12.50'. Rows are listed by b_looksub.lookid.
            db.Execute(string.Format(skfs_table_queryParams, skfs_table), new { id });
        }

        /// <summary>
        /// 打印零售单（汇总清单）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        public void GetPrintDepotReceiptSummery(DbBase db, string main_table, string sub_table, string emp_table, string skfs_table, string id, string company)
        {
            //内存表
            string main_table_queryParams = @"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp
SELECT b.code,c.code AS empcode,c.name AS empname 
INTO #temp
FROM u_retail a (NOLOCK) 
INNER JOIN u_retailemp b (NOLOCK) ON a.id = b.code
LEFT JOIN b_employe c (NOLOCK) ON c.id = b.emp_id
WHERE a.id=@id

SELECT  @company AS company ,a.[id],a.[states],a.[code],a.[bill],a.[d_type],retail_class,a.retail_weather,a.retail_temperature,a.retail_receipt,a.retail_card,[set_date],ssums,a.[znums],a.[spsums],a.[xpsums],a.[jcsums],a.[jpsums],xjprice,zlsums,c.vipcode,c.name as vipname,c.mobtel AS 会员手机号,d.centum,a.[crdate],a.[comment],a.[chk_sure],a.[chk_date],a.[chk_user],a.[chk_name],a.[chk_comment],a.[sure],a.[sure_date],a.[sure_user],a.[sure_name],a.[cr_date],a.[cr_user],a.[cr_name],a.[sure_comment],a.[update_name],a.[update_date],a.[selltype],b.depotid AS setdepot_id,b.s_name AS setdepot_name,b.depotid,b.s_name AS depot_name,b.f_name as depot_f_name,b.st_phone,b.st_area,b.st_fax,b.st_province,b.st_city,b.st_district,b.st_lx_name,b.st_tel,b.st_number,b.st_add,b.st_bank,a.xpsums-a.spsums AS dispsums,a.fcalcsums,a.xssums,
  (
      SELECT SUM(ISNULL(t1.centum,0)) AS bd_centum 
      FROM vip_account_records t1 (NOLOCK) 
      WHERE t1.bill_id=@id 
      GROUP BY t1.bill_id
  ) AS bd_centum,d.balance,d.waysums,empcode,empname
INTO {0}
FROM dbo.u_retail a (NOLOCK)
LEFT JOIN dbo.b_depot b ON a.depot_id = b.id
LEFT JOIN vip_user c ON c.id=a.vipuser_id
LEFT JOIN vip_account d ON d.vipuser_id=a.vipuser_id
LEFT JOIN (
        select a.code,
        STUFF((select ','+empcode from #temp t1 WHERE t1.code=a.code for xml path('')),1,1,'') as empcode,
        STUFF((select ','+empname from #temp t2 WHERE t2.code=a.code for xml path('')),1,1,'') as empname
        FROM #temp as a 
        GROUP BY a.code
) emp on emp.code = a.id
WHERE a.id=@id";
            // This builds the same header columns as GetPrintDepotReceipt, so one header layout
            // can read either table. company only echoes the caller's argument into every row. A
            // bill with no VIP user leaves the VIP, points, balance and waysums columns NULL,
            // because all of those come from LEFT JOINs on vipuser_id.
            db.Execute(string.Format(main_table_queryParams, main_table), new { id, company });


            //明细参数
            String sub_table_queryParams = @"
SELECT  ROW_NUMBER() OVER(ORDER BY f.clothingid) AS system_xuhao, 
        f.clothingid AS 款号,
        MAX(b.styleid) AS 款式编号,
        MAX(b.s_name) AS 款式名称,
        MAX(b.helpid) AS 助记码,        
        MAX(c.colorid) AS 颜色编号,
        MAX(c.colorname) AS 颜色名称,
        '[' + MAX(c.colorid) + '] ' + MAX(c.colorname) AS 颜色,
        MAX(d.sizeid) AS 尺码,
        SUM(a.nums) AS 数量,
        MAX(a.j_cost) AS 成本价,
        MAX(a.j_price) AS 原价,
        MAX(a.x_price) AS 现价,
        a.discount AS 折扣,
        a.s_price AS 结算价,
        SUM(a.nums * a.j_cost) AS 成本金额,
        SUM(a.nums * a.j_price) AS 原价金额,
        SUM(a.nums * a.x_price) AS 现价金额,
        SUM(a.nums * a.s_price) AS 结算金额,
        MAX(g.code) AS 营业员编号,
        MAX(g.name) AS 营业员名称,
        MAX(a.comment) AS 备注
INTO {0}
FROM dbo.u_retailsub a
LEFT JOIN b_clothing f on a.clothing_id=f.id
LEFT JOIN dbo.b_style b ON f.style_id = b.id
LEFT JOIN dbo.b_color c ON f.color_id = c.id
LEFT JOIN dbo.b_size d ON f.size_id = d.id
LEFT JOIN dbo.b_employe AS g ON g.id = a.emp_id
WHERE a.code = @id 
GROUP BY f.clothingid,a.discount,a.s_price
ORDER BY f.clothingid,a.discount,a.s_price

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            // The summary line batch groups lines by clothingid, discount and s_price. Identical
            // lines merge, with their quantities and amounts summed: lines of 1 and 2 pieces of
            // one item at s_price 50 give a single row with 数量 3 and 结算金额 150. The same item sold
            // at two different settle prices stays on two rows. Columns outside the grouping use
            // MAX, so cost, original and current price, staff and comment show the largest value
            // among the merged lines.
            db.Execute(string.Format(sub_table_queryParams, sub_table), new { id });

            //营业员
            String emp_table_queryParams = @"SELECT b.code,b.name,b.code+'  '+b.name as emp 
INTO {0}
FROM dbo.u_retailemp a   
LEFT JOIN dbo.b_employe b ON a.emp_id=b.id
WHERE a.code=@id
ORDER BY b.code";
            // The staff table has the same shape as in the list print, so a layout written for one
            // can bind the other.
            db.Execute(string.Format(emp_table_queryParams, emp_table), new { id });

            //付款方式参数
            String skfs_table_queryParams = @"SELECT b.lookid,b.name,a.sums,b.name+'  '+CONVERT(VARCHAR(20),CAST(a.sums AS NUMERIC(18,2))) as sky 
INTO {0}
FROM dbo.u_retailskfs a
LEFT JOIN dbo.b_looksub b ON a.skfs_id=b.id
WHERE a.code = @id AND ISNULL(a.sums,0)!=0
ORDER BY b.lookid";
            // The payment table has the same columns and the same nonzero-amount filter as the
            // list print.
            db.Execute(string.Format(skfs_table_queryParams, skfs_table), new { id });

        }

        /// <summary>
        /// 打印零售单（纵向码单）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        public void GetPrintPlanTowDiomTable(DbBase db, string main_table, string sub_table, string emp_table, string skfs_table, string id, string company)
        {
            //内存表
            string main_table_queryParams = @"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp
SELECT b.code,c.code AS empcode,c.name AS empname 
INTO #temp
FROM u_retail a (NOLOCK) 
INNER JOIN u_retailemp b (NOLOCK) ON a.id = b.code
LEFT JOIN b_employe c (NOLOCK) ON c.id = b.emp_id
WHERE a.id=@id

SELECT  @company AS company ,a.[id],a.[states],a.[code],a.[bill],a.[d_type],retail_class,a.retail_weather,a.retail_temperature,a.retail_receipt,a.retail_card,[set_date],ssums,a.[znums],a.[spsums],a.[xpsums],a.[jcsums],a.[jpsums],xjprice,zlsums,c.vipcode,c.name as vipname,c.mobtel AS 会员手机号,d.centum,a.[crdate],a.[comment],a.[chk_sure],a.[chk_date],a.[chk_user],a.[chk_name],a.[chk_comment],a.[sure],a.[sure_date],a.[sure_user],a.[sure_name],a.[cr_date],a.[cr_user],a.[cr_name],a.[sure_comment],a.[update_name],a.[update_date],a.[selltype],b.depotid AS setdepot_id,b.s_name AS setdepot_name,b.depotid,b.s_name AS depot_name,b.f_name as depot_f_name,b.st_phone,b.st_area,b.st_fax,a.xpsums-a.spsums AS dispsums,a.fcalcsums,a.xssums,
  (
      SELECT SUM(ISNULL(t1.centum,0)) AS bd_centum 
      FROM vip_account_records t1 (NOLOCK) 
      WHERE t1.bill_id=@id 
      GROUP BY t1.bill_id
  ) AS bd_centum,d.balance,d.waysums,empcode,empname
INTO {0}
FROM dbo.u_retail a (NOLOCK)
LEFT JOIN dbo.b_depot b ON a.depot_id = b.id
LEFT JOIN vip_user c ON c.id=a.vipuser_id
LEFT JOIN vip_account d ON d.vipuser_id=a.vipuser_id
LEFT JOIN (
        select a.code,
        STUFF((select ','+empcode from #temp t1 WHERE t1.code=a.code for xml path('')),1,1,'') as empcode,
        STUFF((select ','+empname from #temp t2 WHERE t2.code=a.code for xml path('')),1,1,'') as empname
        FROM #temp as a 
        GROUP BY a.code
) emp on emp.code = a.id
WHERE a.id=@id";
            // This is the header for the size-grid print. Unlike the list and summary headers, it
            // stops after st_fax and omits the store's province, city, district, contact, tel,
            // number, address and bank columns. A layout bound to those fields cannot read this
            // table.
            db.Execute(string.Format(main_table_queryParams, main_table), new { id, company });


            //明细参数
            String sub_table_queryParams = @"
SELECT IDENTITY(INT, 1, 1) AS KeyID, sub.sizeid, sub.sizename
INTO #TempSize
FROM b_size AS sub
INNER JOIN
(
	SELECT b.size_id
	FROM dbo.u_retailsub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	WHERE a.code = @id
	GROUP BY b.size_id
) AS b ON sub.id =  b.size_id
ORDER BY sub.showorder

IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;	
SELECT  f.clothingid AS 款号,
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
        g.code AS 营业员编号,
        g.name AS 营业员名称,
        CASE WHEN e.KeyID IS NOT NULL THEN e.KeyID ELSE 11 END AS KeyID
INTO #Temp1
FROM dbo.u_retailsub a
LEFT JOIN b_clothing f on a.clothing_id=f.id
LEFT JOIN dbo.b_style b ON f.style_id = b.id
LEFT JOIN dbo.b_color c ON f.color_id = c.id
LEFT JOIN dbo.b_size d ON f.size_id = d.id
LEFT JOIN dbo.#TempSize AS e ON e.sizeid = d.sizeid
LEFT JOIN dbo.b_employe AS g ON g.id = a.emp_id
WHERE a.code=@id 
ORDER BY f.clothingid

SELECT  ROW_NUMBER() OVER(ORDER BY A.款式编号,A.颜色编号) AS system_xuhao, 
        A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,
        (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=1) AS 尺码1,
        (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=2) AS 尺码2,
        (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=3) AS 尺码3,
        (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=4) AS 尺码4,
        (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=5) AS 尺码5,
        (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=6) AS 尺码6,
        (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=7) AS 尺码7,
        (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=8) AS 尺码8,
        (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=9) AS 尺码9,
        (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=10) AS 尺码10,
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
        -SUM(CASE WHEN KeyID = 9 THEN A.数量 ELSE 0 END)AS size10,
        SUM(A.数量) AS 小计,SUM(A.成本金额) AS 成本金额,SUM(A.原价金额) AS 原价金额,SUM(A.现价金额) AS 现价金额,SUM(A.结算金额) AS 结算金额,
        MAX(营业员编号) AS 营业员编号,MAX(营业员名称) AS 营业员名称
INTO {0}
FROM #Temp1 AS A
GROUP BY A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            // #TempSize numbers the distinct sizes on the bill from 1 upward in b_size.showorder
            // order. #Temp1 copies each line with its size's KeyID, or 11 when no size matches.
            // The final select groups by style, color and prices and spreads quantity into
            // size1..size9 by KeyID. size10 takes the total minus those nine, so KeyID 10, 11 and
            // higher all land there. For example, 2 pieces at KeyID 1, 3 at KeyID 4 and 1 at KeyID
            // 12 give size1 2, size4 3, size10 1 and 小计 6. 尺码1..尺码10 repeat the size codes on
            // every row to serve as column headers.
            db.Execute(string.Format(sub_table_queryParams, sub_table), new { id });

            //营业员
            String emp_table_queryParams = @"SELECT b.code,b.name,b.code+'  '+b.name as emp 
INTO {0}
FROM dbo.u_retailemp a   
LEFT JOIN dbo.b_employe b ON a.emp_id=b.id
WHERE a.code=@id
ORDER BY b.code";
            // The staff table is built the same way as in the list print, one row per u_retailemp
            // link ordered by code.
            db.Execute(string.Format(emp_table_queryParams, emp_table), new { id });

            //付款方式参数
            String skfs_table_queryParams = @"SELECT b.lookid,b.name,a.sums,b.name+'  '+CONVERT(VARCHAR(20),CAST(a.sums AS NUMERIC(18,2))) as sky 
INTO {0}
FROM dbo.u_retailskfs a
LEFT JOIN dbo.b_looksub b ON a.skfs_id=b.id
WHERE a.code=@id
ORDER BY b.lookid";
            // This payment table has no zero-amount filter, unlike the list and summary prints.
            // Methods recorded with a zero or NULL amount are therefore listed too, and a NULL
            // amount makes its sky label NULL.
            db.Execute(string.Format(skfs_table_queryParams, skfs_table), new { id });

        }

        /// <summary>
        /// 打印零售单（纵向码单，单码）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        public void GetPrintPlanTableByOneDime(DbBase db, string main_table, string sub_table, string emp_table, string skfs_table, string id, string company)
        {
            //内存表
            string main_table_queryParams = @"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp
SELECT b.code,c.code AS empcode,c.name AS empname 
INTO #temp
FROM u_retail a (NOLOCK) 
INNER JOIN u_retailemp b (NOLOCK) ON a.id = b.code
LEFT JOIN b_employe c (NOLOCK) ON c.id = b.emp_id
WHERE a.id=@id

SELECT  @company AS company ,a.[id],a.[states],a.[code],a.[bill],a.[d_type],retail_class,a.retail_weather,a.retail_temperature,a.retail_receipt,a.retail_card,[set_date],ssums,a.[znums],a.[spsums],a.[xpsums],a.[jcsums],a.[jpsums],xjprice,zlsums,c.vipcode,c.name as vipname,c.mobtel AS 会员手机号,d.centum,a.[crdate],a.[comment],a.[chk_sure],a.[chk_date],a.[chk_user],a.[chk_name],a.[chk_comment],a.[sure],a.[sure_date],a.[sure_user],a.[sure_name],a.[cr_date],a.[cr_user],a.[cr_name],a.[sure_comment],a.[update_name],a.[update_date],a.[selltype],b.depotid AS setdepot_id,b.s_name AS setdepot_name,b.depotid,b.s_name AS depot_name,b.f_name as depot_f_name,b.st_phone,b.st_area,a.xpsums-a.spsums AS dispsums,a.fcalcsums,a.xssums,
  (
      SELECT SUM(ISNULL(t1.centum,0)) AS bd_centum 
      FROM vip_account_records t1 (NOLOCK) 
      WHERE t1.bill_id=@id 
      GROUP BY t1.bill_id
  ) AS bd_centum,empcode,empname
INTO {0}
FROM dbo.u_retail a (NOLOCK)
LEFT JOIN dbo.b_depot b ON a.depot_id = b.id
LEFT JOIN vip_user c ON c.id=a.vipuser_id
LEFT JOIN vip_account d ON d.vipuser_id=a.vipuser_id
LEFT JOIN (
        select a.code,
        STUFF((select ','+empcode from #temp t1 WHERE t1.code=a.code for xml path('')),1,1,'') as empcode,
        STUFF((select ','+empname from #temp t2 WHERE t2.code=a.code for xml path('')),1,1,'') as empname
        FROM #temp as a 
        GROUP BY a.code
) emp on emp.code = a.id
WHERE a.id=@id";
            // This header carries fewer store columns than the list print: only phone and area
            // follow the store names. It also has no balance or waysums, although vip_account is
            // still joined to supply centum. A layout shared with the other variants must not rely
            // on those fields.
            db.Execute(string.Format(main_table_queryParams, main_table), new { id, company });


            //明细参数
            String sub_table_queryParams = @"
SELECT ROW_NUMBER() OVER(ORDER BY f.clothingid) AS system_xuhao,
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
        g.code AS 营业员编号,
        g.name AS 营业员名称,
        a.comment AS 备注
INTO {0}
FROM dbo.u_retailsub a
LEFT JOIN b_clothing f on a.clothing_id=f.id
LEFT JOIN dbo.b_style b ON f.style_id = b.id
LEFT JOIN dbo.b_color c ON f.color_id = c.id
LEFT JOIN dbo.b_size d ON f.size_id = d.id
LEFT JOIN dbo.b_employe AS g ON g.id = a.emp_id
WHERE a.code=@id 

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            // Despite the method's name, lines are not spread across size columns here. Each
            // u_retailsub line becomes its own row with its own 尺码. This insert has no ORDER BY,
            // so row order comes only from system_xuhao, which ranks by clothingid. Lines that
            // share a clothingid receive their numbers in no fixed order.
            db.Execute(string.Format(sub_table_queryParams, sub_table), new { id });

            //营业员
            String emp_table_queryParams = @"SELECT b.code,b.name,b.code+'  '+b.name as emp 
INTO {0}
FROM dbo.u_retailemp a   
LEFT JOIN dbo.b_employe b ON a.emp_id=b.id
WHERE a.code=@id
ORDER BY b.code";
            // The staff table is the same as in the other retail prints, one row per u_retailemp
            // link ordered by code.
            db.Execute(string.Format(emp_table_queryParams, emp_table), new { id });

            //付款方式参数
            String skfs_table_queryParams = @"SELECT b.lookid,b.name,a.sums,b.name+'  '+CONVERT(VARCHAR(20),CAST(a.sums AS NUMERIC(18,2))) as sky 
INTO {0}
FROM dbo.u_retailskfs a
LEFT JOIN dbo.b_looksub b ON a.skfs_id=b.id
WHERE a.code=@id
ORDER BY b.lookid";
            // As in the retail size-grid print, payments are copied without the nonzero-amount
            // filter, so zero-amount methods appear on the printout.
            db.Execute(string.Format(skfs_table_queryParams, skfs_table), new { id });
        }

        /// <summary>
        /// 打印商场零售单（横向清单）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        public void GetPrintDepotAdvenceTable(DbBase db, string main_table, string sub_table, string emp_table, string skfs_table, string id, string company)
        {
            //内存表
            string main_table_queryParams = @"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp
SELECT b.code,c.code AS empcode,c.name AS empname 
INTO #temp
FROM u_order a (NOLOCK) 
INNER JOIN u_orderemp b (NOLOCK) ON a.id = b.code
LEFT JOIN b_employe c (NOLOCK) ON c.id = b.emp_id
WHERE a.id=@id

SELECT  @company AS company ,a.[id],a.[states],a.[code],a.[bill],a.[d_type],retail_class,a.retail_weather,a.retail_temperature,a.retail_receipt,a.retail_card,[set_date],ssums,a.[znums],a.[spsums],a.[xpsums],a.[jcsums],a.[jpsums],xjprice,zlsums,c.vipcode,c.name as vipname,c.mobtel AS 会员手机号,d.centum,a.[crdate],a.[comment],a.[chk_sure],a.[chk_date],a.[chk_user],a.[chk_name],a.[chk_comment],a.[sure],a.[sure_date],a.[sure_user],a.[sure_name],a.[cr_date],a.[cr_user],a.[cr_name],a.[sure_comment],a.[update_name],a.[update_date],a.[selltype],b.depotid AS setdepot_id,b.s_name AS setdepot_name,b.depotid,b.s_name AS depot_name,b.f_name as depot_f_name,b.st_phone,b.st_area,b.st_fax,b.st_province,b.st_city,b.st_district,b.st_lx_name,b.st_tel,b.st_number,b.st_add,b.st_bank,a.xpsums-a.spsums AS dispsums,a.fcalcsums,a.xssums,
  (
      SELECT SUM(ISNULL(t1.centum,0)) AS bd_centum 
      FROM vip_account_records t1 (NOLOCK) 
      WHERE t1.bill_id=@id 
      GROUP BY t1.bill_id
  ) AS bd_centum,d.balance,d.waysums,empcode,empname
INTO {0}
FROM dbo.u_order a (NOLOCK)
LEFT JOIN dbo.b_depot b ON a.depot_id = b.id
LEFT JOIN vip_user c ON c.id=a.vipuser_id
LEFT JOIN vip_account d ON d.vipuser_id=a.vipuser_id
LEFT JOIN (
        select a.code,
        STUFF((select ','+empcode from #temp t1 WHERE t1.code=a.code for xml path('')),1,1,'') as empcode,
        STUFF((select ','+empname from #temp t2 WHERE t2.code=a.code for xml path('')),1,1,'') as empname
        FROM #temp as a 
        GROUP BY a.code
) emp on emp.code = a.id
WHERE a.id=@id";
            // This header matches GetPrintDepotReceipt but reads u_order and u_orderemp, so id
            // must be a u_order id. bd_centum still sums vip_account_records where bill_id equals
            // that same id. The #temp step and the comma-joined staff columns work as in the
            // retail header, and here too #temp is dropped first if it remains.
            db.Execute(string.Format(main_table_queryParams, main_table), new { id, company });


            //明细参数
            String sub_table_queryParams = @"
SELECT ROW_NUMBER() OVER(ORDER BY f.clothingid) AS system_xuhao,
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
        g.code AS 营业员编号,
        g.name AS 营业员名称,
        a.comment AS 备注
INTO {0}
FROM dbo.u_ordersub a
LEFT JOIN b_clothing f on a.clothing_id=f.id
LEFT JOIN dbo.b_style b ON f.style_id = b.id
LEFT JOIN dbo.b_color c ON f.color_id = c.id
LEFT JOIN dbo.b_size d ON f.size_id = d.id
LEFT JOIN dbo.b_employe AS g ON g.id = a.emp_id
WHERE a.code = @id 
ORDER BY f.clothingid

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            // This builds one row per u_ordersub line of the order, numbered and ordered by
            // clothingid. The columns are the same as in the retail list print, so the same line
            // layout can bind either table.
            db.Execute(string.Format(sub_table_queryParams, sub_table), new { id });

            //营业员
            String emp_table_queryParams = @"SELECT b.code,b.name,b.code+'  '+b.name as emp 
INTO {0}
FROM dbo.u_orderemp a   
LEFT JOIN dbo.b_employe b ON a.emp_id=b.id
WHERE a.code=@id
ORDER BY b.code";
            // The staff come from u_orderemp links of the order, formatted as code, two spaces and
            // name, and ordered by code.
            db.Execute(string.Format(emp_table_queryParams, emp_table), new { id });

            //付款方式参数
            String skfs_table_queryParams = @"SELECT b.lookid,b.name,a.sums,b.name+'  '+CONVERT(VARCHAR(20),CAST(a.sums AS NUMERIC(18,2))) as sky 
INTO {0}
FROM dbo.u_orderskfs a
LEFT JOIN dbo.b_looksub b ON a.skfs_id=b.id
WHERE a.code = @id AND ISNULL(a.sums,0)!=0
ORDER BY b.lookid";
            // Payments come from u_orderskfs and keep the nonzero-amount filter, with the same sky
            // label of name, two spaces and amount at two decimals.
            db.Execute(string.Format(skfs_table_queryParams, skfs_table), new { id });

        }

        /// <summary>
        /// 打印商场零售单（汇总清单）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        public void GetPrintDepotAdvenceSummery(DbBase db, string main_table, string sub_table, string emp_table, string skfs_table, string id, string company)
        {
            //内存表
            string main_table_queryParams = @"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp
SELECT b.code,c.code AS empcode,c.name AS empname 
INTO #temp
FROM u_order a (NOLOCK) 
INNER JOIN u_orderemp b (NOLOCK) ON a.id = b.code
LEFT JOIN b_employe c (NOLOCK) ON c.id = b.emp_id
WHERE a.id=@id

SELECT  @company AS company ,a.[id],a.[states],a.[code],a.[bill],a.[d_type],retail_class,a.retail_weather,a.retail_temperature,a.retail_receipt,a.retail_card,[set_date],ssums,a.[znums],a.[spsums],a.[xpsums],a.[jcsums],a.[jpsums],xjprice,zlsums,c.vipcode,c.name as vipname,c.mobtel AS 会员手机号,d.centum,a.[crdate],a.[comment],a.[chk_sure],a.[chk_date],a.[chk_user],a.[chk_name],a.[chk_comment],a.[sure],a.[sure_date],a.[sure_user],a.[sure_name],a.[cr_date],a.[cr_user],a.[cr_name],a.[sure_comment],a.[update_name],a.[update_date],a.[selltype],b.depotid AS setdepot_id,b.s_name AS setdepot_name,b.depotid,b.s_name AS depot_name,b.f_name as depot_f_name,b.st_phone,b.st_area,b.st_fax,b.st_province,b.st_city,b.st_district,b.st_lx_name,b.st_tel,b.st_number,b.st_add,b.st_bank,a.xpsums-a.spsums AS dispsums,a.fcalcsums,a.xssums,
  (
      SELECT SUM(ISNULL(t1.centum,0)) AS bd_centum 
      FROM vip_account_records t1 (NOLOCK) 
      WHERE t1.bill_id=@id 
      GROUP BY t1.bill_id
  ) AS bd_centum,d.waysums,empcode,empname
INTO {0}
FROM dbo.u_order a (NOLOCK)
LEFT JOIN dbo.b_depot b (NOLOCK) ON a.depot_id = b.id
LEFT JOIN vip_user c (NOLOCK) ON c.id=a.vipuser_id
LEFT JOIN vip_account d (NOLOCK) ON d.vipuser_id=a.vipuser_id
LEFT JOIN (
        select a.code,
        STUFF((select ','+empcode from #temp t1 WHERE t1.code=a.code for xml path('')),1,1,'') as empcode,
        STUFF((select ','+empname from #temp t2 WHERE t2.code=a.code for xml path('')),1,1,'') as empname
        FROM #temp as a 
        GROUP BY a.code
) emp on emp.code = a.id
WHERE a.id=@id";
            // This u_order header leaves out d.balance, which the other u_order headers include.
            // It also puts NOLOCK hints on the depot, VIP user and VIP account joins, not only on
            // the order table. Its remaining columns match the list header of
            // GetPrintDepotAdvenceTable.
            db.Execute(string.Format(main_table_queryParams, main_table), new { id, company });


            //明细参数
            String sub_table_queryParams = @"
SELECT ROW_NUMBER() OVER(ORDER BY f.clothingid) AS system_xuhao,
        f.clothingid AS 款号,
        MAX(b.styleid) AS 款式编号,
        MAX(b.s_name) AS 款式名称,
        MAX(b.helpid) AS 助记码,        
        MAX(c.colorid) AS 颜色编号,
        MAX(c.colorname) AS 颜色名称,
        '[' + MAX(c.colorid) + '] ' + MAX(c.colorname) AS 颜色,
        MAX(d.sizeid) AS 尺码,
        SUM(a.nums) AS 数量,
        MAX(a.j_cost) AS 成本价,
        MAX(a.j_price) AS 原价,
        MAX(a.x_price) AS 现价,
        a.discount AS 折扣,
        a.s_price AS 结算价,
        SUM(a.nums * a.j_cost) AS 成本金额,
        SUM(a.nums * a.j_price) AS 原价金额,
        SUM(a.nums * a.x_price) AS 现价金额,
        SUM(a.nums * a.s_price) AS 结算金额,
        MAX(g.code) AS 营业员编号,
        MAX(g.name) AS 营业员名称,
        MAX(a.comment) AS 备注
INTO {0}
FROM dbo.u_ordersub a
LEFT JOIN b_clothing f on a.clothing_id=f.id
LEFT JOIN dbo.b_style b ON f.style_id = b.id
LEFT JOIN dbo.b_color c ON f.color_id = c.id
LEFT JOIN dbo.b_size d ON f.size_id = d.id
LEFT JOIN dbo.b_employe AS g ON g.id = a.emp_id
WHERE a.code = @id 
GROUP BY f.clothingid,a.discount,a.s_price
ORDER BY f.clothingid,a.discount,a.s_price

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            // Order lines are grouped by clothingid, discount and s_price, as in the retail
            // summary. For example, one piece at discount 0.8 and s_price 80 plus one piece of the
            // same item at discount 1 and s_price 100 stay as two rows. Two pieces sold at
            // identical terms merge into one row with summed amounts.
            db.Execute(string.Format(sub_table_queryParams, sub_table), new { id });

            //营业员
            String emp_table_queryParams = @"SELECT b.code,b.name,b.code+'  '+b.name as emp 
INTO {0}
FROM dbo.u_orderemp a   
LEFT JOIN dbo.b_employe b ON a.emp_id=b.id
WHERE a.code=@id
ORDER BY b.code";
            // The staff table comes from u_orderemp, in the same shape as the other order prints.
            db.Execute(string.Format(emp_table_queryParams, emp_table), new { id });

            //付款方式参数
            String skfs_table_queryParams = @"SELECT b.lookid,b.name,a.sums,b.name+'  '+CONVERT(VARCHAR(20),CAST(a.sums AS NUMERIC(18,2))) as sky 
INTO {0}
FROM dbo.u_orderskfs a
LEFT JOIN dbo.b_looksub b ON a.skfs_id=b.id
WHERE a.code = @id AND ISNULL(a.sums,0)!=0
ORDER BY b.lookid";
            // Payments come from u_orderskfs, leaving out methods whose amount is zero or NULL.
            db.Execute(string.Format(skfs_table_queryParams, skfs_table), new { id });

        }

        /// <summary>
        /// 打印商场零售单（纵向码单）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        public void GetPrintDepotAdvenceTowDiomTable(DbBase db, string main_table, string sub_table, string emp_table, string skfs_table, string id, string company)
        {
            //内存表
            string main_table_queryParams = @"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp
SELECT b.code,c.code AS empcode,c.name AS empname 
INTO #temp
FROM u_order a (NOLOCK) 
INNER JOIN u_orderemp b (NOLOCK) ON a.id = b.code
LEFT JOIN b_employe c (NOLOCK) ON c.id = b.emp_id
WHERE a.id=@id

SELECT  @company AS company ,a.[id],a.[states],a.[code],a.[bill],a.[d_type],retail_class,a.retail_weather,a.retail_temperature,a.retail_receipt,a.retail_card,[set_date],ssums,a.[znums],a.[spsums],a.[xpsums],a.[jcsums],a.[jpsums],xjprice,zlsums,c.vipcode,c.name as vipname,c.mobtel AS 会员手机号,d.centum,a.[crdate],a.[comment],a.[chk_sure],a.[chk_date],a.[chk_user],a.[chk_name],a.[chk_comment],a.[sure],a.[sure_date],a.[sure_user],a.[sure_name],a.[cr_date],a.[cr_user],a.[cr_name],a.[sure_comment],a.[update_name],a.[update_date],a.[selltype],b.depotid AS setdepot_id,b.s_name AS setdepot_name,b.depotid,b.s_name AS depot_name,b.f_name as depot_f_name,b.st_phone,b.st_area,b.st_fax,a.xpsums-a.spsums AS dispsums,a.fcalcsums,a.xssums,
  (
      SELECT SUM(ISNULL(t1.centum,0)) AS bd_centum 
      FROM vip_account_records t1 (NOLOCK) 
      WHERE t1.bill_id=@id 
      GROUP BY t1.bill_id
  ) AS bd_centum,d.balance,d.waysums,empcode,empname
INTO {0}
FROM dbo.u_order a (NOLOCK)
LEFT JOIN dbo.b_depot b (NOLOCK) ON a.depot_id = b.id
LEFT JOIN vip_user c (NOLOCK) ON c.id=a.vipuser_id
LEFT JOIN vip_account d (NOLOCK) ON d.vipuser_id=a.vipuser_id
LEFT JOIN (
        select a.code,
        STUFF((select ','+empcode from #temp t1 WHERE t1.code=a.code for xml path('')),1,1,'') as empcode,
        STUFF((select ','+empname from #temp t2 WHERE t2.code=a.code for xml path('')),1,1,'') as empname
        FROM #temp as a 
        GROUP BY a.code
) emp on emp.code = a.id
WHERE a.id=@id";
            // This size-grid header uses the reduced store columns of the retail grid header,
            // ending at st_fax. Unlike the retail grid header, it reads the depot and VIP joins
            // with NOLOCK. It keeps balance and waysums, and its #temp staff concatenation matches
            // the other headers.
            db.Execute(string.Format(main_table_queryParams, main_table), new { id, company });


            //明细参数
            String sub_table_queryParams = @"
SELECT IDENTITY(INT, 1, 1) AS KeyID, sub.sizeid, sub.sizename
INTO #TempSize
FROM b_size AS sub
INNER JOIN
(
	SELECT b.size_id
	FROM dbo.u_ordersub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	WHERE a.code = @id
	GROUP BY b.size_id
) AS b ON sub.id =  b.size_id
ORDER BY sub.showorder

IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;	
SELECT  f.clothingid AS 款号,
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
        g.code AS 营业员编号,
        g.name AS 营业员名称,
        a.comment AS 备注,    
        CASE WHEN e.KeyID IS NOT NULL THEN e.KeyID ELSE 11 END AS KeyID
INTO #Temp1
FROM dbo.u_ordersub a
LEFT JOIN b_clothing f on a.clothing_id=f.id
LEFT JOIN dbo.b_style b ON f.style_id = b.id
LEFT JOIN dbo.b_color c ON f.color_id = c.id
LEFT JOIN dbo.b_size d ON f.size_id = d.id
LEFT JOIN dbo.#TempSize AS e ON e.sizeid = d.sizeid
LEFT JOIN dbo.b_employe AS g ON g.id = a.emp_id
WHERE a.code=@id 
ORDER BY f.clothingid

SELECT  ROW_NUMBER() OVER(ORDER BY A.款式编号,A.颜色编号) AS system_xuhao, 
        A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,
        (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=1) AS 尺码1,
        (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=2) AS 尺码2,
        (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=3) AS 尺码3,
        (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=4) AS 尺码4,
        (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=5) AS 尺码5,
        (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=6) AS 尺码6,
        (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=7) AS 尺码7,
        (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=8) AS 尺码8,
        (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=9) AS 尺码9,
        (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=10) AS 尺码10,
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
        -SUM(CASE WHEN KeyID = 9 THEN A.数量 ELSE 0 END)AS size10,
        SUM(A.数量) AS 小计,SUM(A.成本金额) AS 成本金额,SUM(A.原价金额) AS 原价金额,SUM(A.现价金额) AS 现价金额,SUM(A.结算金额) AS 结算金额,
        MAX(营业员编号) AS 营业员编号,MAX(营业员名称) AS 营业员名称
INTO {0}
FROM #Temp1 AS A
GROUP BY A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            // The grid works as in the retail version, with unmatched sizes given KeyID 11 and so
            // counted in size10. size1..size9 use ELSE null, so a size with no pieces prints as an
            // empty cell. size10 is built from sums with ELSE 0, so it shows 0 when nothing falls
            // past the ninth size. Grouping by prices as well as style and color means a color
            // sold at two settle prices takes two rows, each with its own size breakdown. Staff
            // columns show the largest code and name among the grouped lines.
            db.Execute(string.Format(sub_table_queryParams, sub_table), new { id });

            //营业员
            String emp_table_queryParams = @"SELECT b.code,b.name,b.code+'  '+b.name as emp 
INTO {0}
FROM dbo.u_orderemp a   
LEFT JOIN dbo.b_employe b ON a.emp_id=b.id
WHERE a.code=@id
ORDER BY b.code";
            // The staff table comes from u_orderemp, one row per link of the order, ordered by
            // employee code.
            db.Execute(string.Format(emp_table_queryParams, emp_table), new { id });

            //付款方式参数
            String skfs_table_queryParams = @"SELECT b.lookid,b.name,a.sums,b.name+'  '+CONVERT(VARCHAR(20),CAST(a.sums AS NUMERIC(18,2))) as sky 
INTO {0}
FROM dbo.u_orderskfs a
LEFT JOIN dbo.b_looksub b ON a.skfs_id=b.id
WHERE a.code=@id
ORDER BY b.lookid";
            // Payments come from u_orderskfs with no amount filter, so zero-amount methods are
            // also listed, as in the retail grid.
            db.Execute(string.Format(skfs_table_queryParams, skfs_table), new { id });

        }

        /// <summary>
        /// This fills three tables for a wholesale order held in the u_order family: a header with
        /// customer and balance figures, size-grid lines, and payments. It creates no staff table
        /// and takes no emp_table name. The staff shown in the header comes from the order's
        /// vip_emp_id.
        /// </summary>
        public void GetWholesaleOrder(DbBase db, string main_table, string sub_table, string skfs_table, string id, string company)
        {
            //批发单主表
            string main_table_queryParams = @"
IF OBJECT_ID('tempdb..#temp_summery')<>0 DROP TABLE #temp_summery
SELECT a.id,@company AS 公司编号,a.boxid AS 批次号,a.set_date AS 日期,a.comment AS 备注,a.depot_id,a.customer_id,a.cr_date,
case isnull(a.sure,0) when 1 then '结算' ELSE '未结算' END AS 状态 ,
	   --店铺字段
	   b.depotid AS 店铺编号,b.s_name AS 店铺名称,b.st_add AS 店铺地址,b.st_tel AS 店铺固定电话,b.st_phone AS 店铺移动电话,
	   --营业员
	   c.code AS 营业员编号,c.name AS 营业员名称,
	   --客户字段
	   d.code AS 客户编号,d.name AS 客户名称,d.mobtel AS 客户手机号,d.st_address AS 客户地址,CAST(0 AS INT) AS 总数量,CAST(0 AS NUMERIC(18,6)) AS 总金额,

CAST(0 AS NUMERIC(18,6)) AS 还款抵扣,
CAST(0 AS NUMERIC(18,6)) AS 现金,
CAST(0 AS NUMERIC(18,6)) AS 微信,
CAST(0 AS NUMERIC(18,6)) AS 支付宝,
CAST(0 AS NUMERIC(18,6)) AS 刷卡,
CAST(0 AS NUMERIC(18,6)) AS 汇款,
CAST(0 AS NUMERIC(18,6)) AS 应付,
CAST(0 AS NUMERIC(18,6)) AS 实收,
CAST(0 AS NUMERIC(18,6)) AS 结余,
CAST(0 AS NUMERIC(18,6)) AS 本单前余额,
CAST(0 AS NUMERIC(18,6)) AS 本单发生额,
CAST(0 AS NUMERIC(18,6)) AS 本单后余额
INTO #temp_summery
FROM dbo.u_order AS a (NOLOCK)
INNER JOIN dbo.b_depot AS b (NOLOCK) ON a.depot_id = b.id
INNER JOIN dbo.b_employe AS c (NOLOCK) ON a.vip_emp_id = c.id
INNER JOIN dbo.h_customer AS d (NOLOCK) ON a.customer_id = d.id
WHERE a.id = @id

UPDATE a SET a.总数量 = b.znums,a.总金额 = b.spsums
FROM #temp_summery AS a
INNER JOIN (
    SELECT t1.code,SUM(t1.nums) AS znums,SUM(t1.nums*t1.s_price) AS spsums
    FROM dbo.u_ordersub AS t1
    WHERE t1.code = @id
    GROUP BY t1.code
) AS b ON a.id = b.code


--账户
update a 
set a.[还款抵扣]=b.skfs_sjdk,a.[现金]=b.skfs_xj, a.[微信]=b.skfs_weixin,a.[支付宝]=b.skfs_alipay,a.[刷卡]=b.skfs_card,a.[汇款]=b.skfs_remit,a.[应付]=b.yfsums,a.[实收]=b.yssums,a.[结余]=b.yesums,
a.[本单前余额]=b.qc_sums,a.[本单发生额]=b.bd_sums,a.[本单后余额]=b.qm_sums
from #temp_summery a inner join h_balance_customer b on a.id=b.order_id;


SELECT * 
INTO {0}
FROM #temp_summery";
            // #temp_summery gets the order's row only when its depot, vip_emp_id employee and
            // customer all exist, because those joins are INNER. Otherwise both updates find
            // nothing and the output table is created empty. 状态 is '结算' when sure is 1 and '未结算'
            // otherwise, including NULL. Totals and payment columns start at zero for the two
            // UPDATEs to fill. The first sums u_ordersub: 2 pieces at 30 plus 1 piece at 50 gives
            // 总数量 3 and 总金额 110. The second copies the h_balance_customer figures for this order;
            // without a match, a column stays 0.
            db.Execute(string.Format(main_table_queryParams, main_table), new { id, company });


            //批发单明细
            String sub_table_queryParams = @"
IF OBJECT_ID('tempdb..#TempSize')<>0 DROP TABLE #TempSize;	   
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;	
IF OBJECT_ID('tempdb..#Temp2')<>0 DROP TABLE #Temp2;	    
DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id
SELECT IDENTITY(INT, 1, 1) AS KeyID, sub.sizeid, sub.sizename
INTO #TempSize
FROM b_size AS sub
INNER JOIN
(
	SELECT b.size_id
	FROM dbo.u_ordersub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	WHERE a.code = @BillID
	GROUP BY b.size_id
) AS b ON sub.id = b.size_id
ORDER BY sub.showorder

IF OBJECT_ID('tempdb..#temp_sub')<>0 DROP TABLE #temp_sub
SELECT  ROW_NUMBER() OVER(ORDER BY f.clothingid) AS system_xuhao, 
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
        g.code AS 营业员编号,
        g.name AS 营业员名称,
        CASE WHEN e.KeyID IS NOT NULL THEN e.KeyID ELSE 10 END AS KeyID
INTO #temp_sub
FROM dbo.u_ordersub a
LEFT JOIN b_clothing f on a.clothing_id=f.id
LEFT JOIN dbo.b_style b ON f.style_id = b.id
LEFT JOIN dbo.b_color c ON f.color_id = c.id
LEFT JOIN dbo.b_size d ON f.size_id = d.id
LEFT JOIN dbo.#TempSize AS e ON e.sizeid = d.sizeid 
LEFT JOIN dbo.b_employe AS g ON g.id = a.emp_id
WHERE a.code = @BillID
ORDER BY f.clothingid

SELECT ROW_NUMBER() OVER(ORDER BY a.款式编号,a.颜色编号) AS system_xuhao,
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
	SUM(A.数量) AS 小计,SUM(A.成本金额) AS 成本金额,SUM(A.原价金额) AS 原价金额,
	SUM(A.现价金额) AS 现价金额,SUM(A.结算金额) AS 结算金额,ISNULL(A.备注,'') AS 备注,
    MAX(营业员编号) AS 营业员编号,MAX(营业员名称) AS 营业员名称
INTO {0}
FROM #temp_sub AS A
GROUP BY A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,ISNULL(A.备注,'')
ORDER BY a.款式编号,a.颜色编号

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            // This uses the same size grid as the retail prints, with three differences. Unmatched
            // sizes get KeyID 10 instead of 11, which still lands in size10 because that column is
            // the remainder after size1..size9. 尺码1..10 hold size names while 尺码编号1..10 hold size
            // codes. Grouping also uses the comment with NULL read as '', so lines that differ
            // only in comment print separately. @BillID holds a copy of @id, and leftover temp
            // tables from the session are dropped first.
            db.Execute(string.Format(sub_table_queryParams, sub_table), new { id });

            //付款方式参数
            String skfs_table_queryParams = @"
SELECT b.lookid AS 编号,b.name AS 名称,a.sums AS 金额,
	   (CASE WHEN ISNULL(a.skfs_id,'')='9002' 
             THEN b.name+'('+c.name+')' ELSE b.name END) + ': ' + CONVERT(VARCHAR(20),CAST(a.sums AS NUMERIC(18,2))) as 名称金额 
INTO {0}
FROM dbo.u_orderskfs a (NOLOCK)
LEFT JOIN dbo.b_looksub AS b (NOLOCK) ON a.skfs_id=b.id
LEFT JOIN dbo.b_looksub AS c (NOLOCK) ON a.sub_id = c.id
WHERE a.code = @id AND ISNULL(a.sums,0)!=0 AND ISNULL(a.skfs_id,'')!='9003'
ORDER BY b.lookid";
            // This lists payment rows with nonzero amounts and leaves out skfs_id '9003'; a NULL
            // skfs_id is compared as '' and is kept. For skfs_id '9002', the label adds, in
            // parentheses, the name of the b_looksub row that sub_id points to. The label ends
            // with ': ' and the amount at two decimals, so a name A with 12.5 gives 'A: 12.50'. If
            // that sub_id lookup finds nothing, a '9002' row's label is NULL.
            db.Execute(string.Format(skfs_table_queryParams, skfs_table), new { id });
        }
    }
}
