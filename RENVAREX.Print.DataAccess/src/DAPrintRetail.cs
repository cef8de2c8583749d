/*
 * Builds the temporary print tables for a retail sale bill. Each public method runs SQL that
 * creates the table named by its caller with SELECT INTO, then zeroes the cost or price columns
 * the viewer may not see. GetPrintRetailTenSizeTable fills a header table and a detail table that
 * spreads quantities over ten size columns. GetPrintRetailOneTable fills a single flat table with
 * one row per size. Because SELECT INTO creates the target, the table names passed in must not
 * already exist.
 */
using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.Entity;

namespace RENVAREX.Print.DataAccess
{
    public class DAPrintRetail
    {
        #region 零售开单
        private string GetPrintSellMainSql() 
        {
            // dispsums is xpsums minus spsums. bd_centum totals this bill's vip_account_records
            // rows with formtype 0, so 30 and 20 give 50.
            string sql = "SELECT  @company AS company,a.* ,\r\n            b.depotid,b.s_name AS depot_name,b.f_name as depot_f_name,b.st_phone,b.st_area,b.st_fax,a.xpsums-a.spsums AS dispsums,e.bd_centum,d.balance,d.waysums,f.wms_name,c.vipcode AS 会员卡号,c.mobtel AS 会员手机,c.name AS 会员名称\r\ninto {0}\r\nFROM dbo.u_retail a (NOLOCK)\r\nLEFT JOIN dbo.b_depot b ON a.depot_id = b.id\r\nLEFT JOIN vip_user c ON c.id=a.vipuser_id\r\nLEFT JOIN vip_account d ON d.vipuser_id=a.vipuser_id\r\nLEFT JOIN dbo.view_wms_states f ON a.wms_states = f.wms_states\r\nLEFT JOIN (SELECT t1.bill_id,SUM(ISNULL(t1.centum,0)) as bd_centum FROM vip_account_records t1 WHERE t1.formtype=0 GROUP BY t1.bill_id) AS e ON e.bill_id=a.id\r\nwhere a.id=@id";
            return sql;
        }
        /// <summary>
        /// Shared detail script. It leaves #TempSize and #Temp1 in the session for the pivot query
        /// appended after it.
        /// </summary>
        private string GetPrintSellSubSql() 
        {
            // The DROP guards let the script run again on the same connection. #TempSize numbers
            // only the bill's distinct sizes 1, 2, 3 in showorder. #temp_seat lists the seats
            // holding each style and colour at setdepot_id. Detail rows with zero or null quantity
            // are skipped.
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
	FROM dbo.u_retailsub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	WHERE a.code = @BillID
	GROUP BY b.size_id
) AS b ON sub.id =  b.size_id
ORDER BY sub.showorder

IF OBJECT_ID('tempdb..#temp_seat')<>0 DROP TABLE #temp_seat
select d1.style_id,d1.color_id,d2.seatid 
INTO #temp_seat
from u_retail a (NOLOCK)
left join u_retailsub b on a.id = b.code
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.setdepot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
where a.id = @BillID
group by d1.style_id,d1.color_id,d2.seatid 

SELECT  b.styleid AS 款式编号,
        b.s_name AS 款式名称,
        b.helpid AS 助记码,
        b.style_label AS 款式说明,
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
FROM    dbo.u_retailsub a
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

";
            return sql;
        }
        /// <summary>
        /// Writes the header into main_table and the ten-column size grid into sub_table. The size
        /// headers and quantities come from the same #TempSize numbering, so they line up column
        /// for column.
        /// </summary>
        public void GetPrintRetailTenSizeTable(DbBase db, string main_table, string sub_table,string id,string company,bool byviewcost,bool byviewpirce) 
        {
            string sql = GetPrintSellMainSql();
            db.Execute(string.Format(sql, main_table), new { id = id, company = company });

            // The pivot is appended to the shared script so it runs in the same batch while the
            // temp tables exist.
            sql = GetPrintSellSubSql();
            // Columns 1 to 9 take quantities whose KeyID matches. size10 is the total minus those
            // nine, so it holds KeyID 10 and also the fallback 11 for sizes missing from
            // #TempSize. For example, a quantity of 2 at KeyID 12 adds to 小计 and size10 only. Rows
            // split by price, discount, seat and comment, so one colour at two prices prints as
            // two lines. For the seat column, seats A1 and B2 become "A1,B2".
            sql += @"
SELECT  A.款式编号,A.款式名称,A.助记码,A.款式说明,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,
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
SUM(A.数量) AS 小计,SUM(A.成本金额) AS 成本金额,SUM(A.原价金额) AS 原价金额,SUM(A.现价金额) AS 现价金额,SUM(A.结算金额) AS 结算金额,A.仓位,备注
INTO {0}
FROM #Temp1 AS A
GROUP BY A.款式编号,A.款式名称,A.助记码,A.款式说明,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,A.仓位,备注
ORDER BY A.仓位,A.款式编号";
            db.Execute(string.Format(sql, sub_table), new { id = id });
            // Without cost rights, cost and original price are set to 0 in the detail table, and
            // chk_user is set to 0 in the header.
            if (!byviewcost)
            {
                db.Update(main_table, new { chk_user = 0 }, null);
                db.Update(sub_table, new { 成本价 = 0, 原价 = 0, 成本金额 = 0 }, null);
            }
            // Without price rights, current price, settlement price and discount are set to 0, and
            // x_sums is set to 0 in the header.
            if (!byviewpirce)
            {
                db.Update(main_table, new { x_sums = 0 }, null);
                db.Update(sub_table, new { 现价 = 0, 结算价 = 0, 折扣 = 0 }, null);
            }
        }
        /// <summary>
        /// Writes one flat table into main_table. It has no separate detail table, so sub_table is
        /// not read.
        /// </summary>
        public void GetPrintRetailOneTable(DbBase db, string main_table, string sub_table, string id, string company,bool byviewcost,bool byviewpirce)
        {
            // The INNER JOINs drop lines whose depot, clothing, style or colour row is missing.
            // Costs and the original price come from b_style, not from the sale line. Grouping by
            // size, settlement price and discount gives one row for each such combination.
            string sql = @"SELECT a.code AS 单号,c.depotid AS 店铺编号,c.s_name AS 店铺名称,e.clothingid AS 货号,
f.st_type AS 种类,f.st_xl AS 小类,f.styleid AS 款式编号,f.s_name AS 款式名称,g.colorid AS 颜色编号,g.colorname AS 颜色名称,'['+g.colorid+']'+g.colorname AS 颜色,
e.sizeid as 尺码,SUM(b.nums) AS 数量,MAX(f.j_price) AS 原价,MAX(b.x_price) AS 现价,SUM(b.nums*b.x_price) AS 现价金额,MAX(f.j_cost) AS 实际成本,MAX(f.h_cost) AS 计划成本,SUM(b.nums*f.j_cost) AS 实际成本金额,SUM(b.nums*f.h_cost) AS 计划成本金额,@company AS 公司名称,MAX(a.selltype) AS 单据类型,MAX(a.salestype) AS 销售类型,a.comment AS 备注,a.chk_sure AS 审核,a.chk_date as 审核时间,a.chk_user AS 审核人编号,a.chk_name AS 审核人,a.chk_comment AS 审核备注,a.sure AS 登账,a.sure_date AS 登账时间,a.sure_user AS 登账人编号,a.sure_name AS 登账人,a.cr_date AS 制单时间,a.cr_user AS 制单人编号,a.cr_name AS 制单人,MAX(e1.name) AS 营业员,a.sure_comment AS 登账备注, b.s_price AS 结算价,SUM(b.nums*b.s_price) AS 结算金额,b.discount AS 折扣
INTO {0}
FROM dbo.u_retail a (NOLOCK)
INNER JOIN dbo.u_retailsub b ON a.id=b.code
INNER JOIN dbo.b_depot c ON c.id=a.depot_id
INNER JOIN dbo.b_clothing e ON e.id=b.clothing_id
INNER JOIN dbo.b_style f ON f.id=e.style_id
INNER JOIN dbo.b_color g ON g.id=e.color_id
LEFT JOIN dbo.b_employe e1 ON b.emp_id = e1.id 
WHERE a.id=@id AND b.nums!=0
GROUP BY c.depotid,c.s_name,e.clothingid,f.st_type,f.st_xl,f.styleid,f.s_name,g.colorid,g.colorname,e.sizeid,a.code,a.comment,a.chk_sure,a.chk_date,a.chk_user,a.chk_name,a.chk_comment,a.sure,a.sure_date,a.sure_user,a.sure_name,a.cr_date,a.cr_user,a.cr_name,a.sure_comment,b.s_price ,b.discount
order by f.styleid";
            db.Execute(string.Format(sql, main_table), new { id = id, company = company });
            // Without cost rights, both cost figures and their amounts are set to 0.
            if (!byviewcost)
            {
                db.Update(main_table, new { 实际成本 = 0, 计划成本 = 0, 实际成本金额 = 0, 计划成本金额 = 0 }, null);
            }
            if (!byviewpirce)
            {
                // Without price rights, current price, discount and current amount are set to 0.
                // Settlement price and amount are left unchanged.
                db.Update(main_table, new { 现价 = 0, 折扣=0, 现价金额 = 0, }, null);
            }
        }
        #endregion
    }
}
