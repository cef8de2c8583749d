/*
 * Builds print staging tables for one sales bill, a u_sell row picked by id, on SQL Server. Each
 * public method first writes a header table into main_table and then a detail table into
 * sub_table, where line quantities are spread over numbered size columns. The size-group variants
 * also write a size_table of column captions between those two steps. The header comes from one of
 * two SQL templates, chosen by whether u_logistics has a row for the bill: with one, the shipping
 * fields come from that row; without one, they come from the sending and receiving depots. The
 * table names go into the {0} slot through string.Format, and the bill id and company name are
 * bound as @id and @company. After the tables exist, cost and price columns are zeroed whenever
 * the matching flag is false.
 */
using Cloud.Public;

namespace RENVAREX.Print.DataAccess
{
    /// <summary>
    /// Keeps no state of its own; every public method takes the DbBase to run on and the names of
    /// the tables to create. A table name must not already exist when a call runs, because SELECT
    /// ... INTO fails if its target table is already there.
    /// </summary>
    public class DAPrintSell
    {
        /// <summary>
        /// Returns the header template used for bills that have a logistics row. The INNER JOINs to
        /// both depots, to the depot's merchant and to the line totals mean a bill with no
        /// u_sellsub rows, or with a missing depot or merchant, produces an empty main table. Each
        /// u_logistics row whose code equals the bill id adds its own header row.
        /// </summary>
        private string GetPrintSellMainSql()
        {
            // The CTE sums yfsums minus yssums over the merchant's account rows. 期初余额 counts only
            // rows dated before the bill's sure_date; the CASE has no ELSE, so later rows give
            // NULL and SUM skips them. 期末余额 counts all rows. Rows (earlier, 100, 30) and (later,
            // 50, 0) give 70 and 120, and with spsums 40, 本期余额 is 110. A merchant with no account
            // rows yields no CTE row, so the LEFT JOIN leaves all three balances NULL rather than
            // 0. Subquery g totals quantity and amounts per bill: lines of 2 at 50 and 1 at 30
            // give sub_znums 3 and sub_spsums 130.
            string printSql = @"
WITH sub AS
(
	SELECT a.id,ISNULL(SUM(CASE WHEN d.sure_date<a.sure_date THEN ISNULL(d.yfsums,0) - ISNULL(d.yssums,0) END),0) AS 期初余额
		   ,ISNULL(SUM(ISNULL(d.yfsums,0) - ISNULL(d.yssums,0)),0) AS 期末余额
	FROM u_sell a
	INNER JOIN view_merchant_account_data d ON d.merchant_id=a.merchant_id
	WHERE a.id=@id
	GROUP BY a.id
)
SELECT  @company AS company,a.* ,
        b.depotid AS setdepotid ,
        b.s_name AS setdepot_name ,
        c.depotid ,
        c.s_name AS depot_name,c.st_container_type,
        e.st_fax,
        b.st_add,b.st_lx_name,b.st_phone,d.期初余额,d.期初余额+a.spsums AS 本期余额,d.期末余额,dbo.fn_getformatmoney(a.spsums) AS 大写总额,g.sub_znums,g.sub_xpsums,g.sub_spsums,
    f.set_date AS 寄件日期,
    f.exp_name AS 快递公司,
    f.exp_number AS 快递单号,
    f.comment AS 快递备注,
    f.set_company AS 寄件公司,
    f.set_name AS 寄件人,
    f.set_province AS 寄件省份,
    f.set_phone AS 寄件电话,
    f.set_address AS 寄件地址,
    f.get_company AS 收件公司,
    f.get_name AS 收件人,
    f.get_province AS 收件省份,
    f.get_phone AS 收件电话,
    f.get_address AS 收件地址,
    f.exp_nums AS 件数,
    f.exp_weight AS 计费重量,
    f.exp_cartons AS 箱数,
    f.exp_weight_sure AS 实际重量,
    f.exp_fkfs AS 收款方式,
    f.exp_capacity AS 体积,
    f.exp_extra AS 运费,
    t1.comment AS 上级单据备注
INTO {0}
FROM dbo.u_sell a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
LEFT JOIN sub d ON d.id=a.id
INNER JOIN dbo.b_merchant e ON c.merchant_id = e.id
LEFT JOIN u_logistics f ON a.id=f.code
LEFT JOIN u_quota AS t1 ON a.cz_id = t1.id
INNER JOIN (
    SELECT k1.code,
            SUM(k1.nums) AS sub_znums,
            SUM(k1.x_price * k1.nums) AS sub_xpsums,
            SUM(k1.s_price * k1.nums) AS sub_spsums
    FROM dbo.u_sellsub k1 
    GROUP BY k1.code
) AS g ON g.code = a.id
where a.id=@id";
            return printSql;
        }

        /// <summary>
        /// Returns the header template used when no logistics row exists. Its balance CTE, depot,
        /// merchant, quota and line-total joins match the logistics template, but it has no
        /// u_logistics join. Every shipping column keeps the same alias, so print layouts see the
        /// same column names whichever template built the header.
        /// </summary>
        private string GetPrintSellMainSqlByDepot()
        {
            // Sender fields come from the sending depot b (setdepot_id) and receiver fields from
            // depot c (depot_id). Each company name uses f_name when it is neither NULL nor empty,
            // and falls back to s_name otherwise. Parcel fields such as count, weight and freight
            // are empty strings here, so in this case those columns hold text rather than numbers.
            string printSql = @"
WITH sub AS
(
	SELECT a.id,ISNULL(SUM(CASE WHEN d.sure_date<a.sure_date THEN ISNULL(d.yfsums,0) - ISNULL(d.yssums,0) END),0) AS 期初余额
		   ,ISNULL(SUM(ISNULL(d.yfsums,0) - ISNULL(d.yssums,0)),0) AS 期末余额 
	FROM u_sell a
	INNER JOIN view_merchant_account_data d ON d.merchant_id=a.merchant_id
	WHERE a.id=@id
	GROUP BY a.id
)
SELECT  @company AS company,a.* ,
        b.depotid AS setdepotid ,
        b.s_name AS setdepot_name ,
        c.depotid ,
        c.s_name AS depot_name,c.st_container_type,
        e.st_fax,
        b.st_add,b.st_lx_name,b.st_phone,d.期初余额,d.期初余额+a.spsums AS 本期余额,d.期末余额,dbo.fn_getformatmoney(a.spsums) AS 大写总额,g.sub_znums,g.sub_xpsums,g.sub_spsums,
    '' AS 寄件日期,
    '' AS 快递公司,
    '' AS 快递单号,
    '' AS 快递备注,
    CASE WHEN ISNULL(b.f_name,'')!='' THEN b.f_name ELSE b.s_name END AS 寄件公司,
    b.st_lx_name AS 寄件人,
    b.st_province AS 寄件省份,
    b.st_phone AS 寄件电话,
    b.st_add AS 寄件地址,
    CASE WHEN ISNULL(c.f_name,'')!='' THEN c.f_name ELSE c.s_name END AS 收件公司,
    c.st_lx_name AS 收件人,
    c.st_province AS 收件省份,
    c.st_phone AS 收件电话,
    c.st_add AS 收件地址,
    '' AS 件数,
    '' AS 计费重量,
    '' AS 箱数,
    '' AS 实际重量,
    '' AS 收款方式,
    '' AS 体积,
    '' AS 运费,
    t1.comment AS 上级单据备注
INTO {0}
FROM dbo.u_sell a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
LEFT JOIN sub d ON d.id=a.id
INNER JOIN dbo.b_merchant e ON c.merchant_id = e.id
LEFT JOIN u_quota AS t1 ON a.cz_id = t1.id
INNER JOIN (
    SELECT k1.code,
            SUM(k1.nums) AS sub_znums,
            SUM(k1.x_price * k1.nums) AS sub_xpsums,
            SUM(k1.s_price * k1.nums) AS sub_spsums
    FROM dbo.u_sellsub k1 
    GROUP BY k1.code
) AS g ON g.code = a.id
where a.id=@id";
            return printSql;
        }

        /// <summary>
        /// Returns the shared first half of the three fixed-column detail builds. It only fills
        /// temporary tables. Each caller appends its own final SELECT, which reads #TempSize and
        /// #Temp1, so the two halves must be joined into one string and run in a single Execute.
        /// </summary>
        private string GetPrintSellSubSql()
        {
            // #TempSize gives a KeyID to each distinct size used by the bill's lines,
            // zero-quantity lines included, with the ORDER BY on showorder, so KeyID n names the
            // caption of size column n. #temp_seat lists each style and colour's seat codes at the
            // sending depot. The STUFF ... FOR XML PATH step joins those codes into one comma list
            // and removes the leading comma, so ',A1,B2' becomes 'A1,B2'. In #Temp1, a line whose
            // size matches no #TempSize row gets KeyID 11, and lines with a NULL or zero quantity
            // are left out.
            string printSql = @"IF OBJECT_ID('tempdb..#TempSize')<>0 DROP TABLE #TempSize;	   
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
	FROM dbo.u_sellsub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	WHERE a.code = @BillID
	GROUP BY b.size_id
) AS b ON sub.id =  b.size_id
ORDER BY sub.showorder

IF OBJECT_ID('tempdb..#temp_seat')<>0 DROP TABLE #temp_seat
select d1.style_id,d1.color_id,d2.seatid 
INTO #temp_seat
from u_sell a
left join u_sellsub b on a.id = b.code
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
		h.s_name AS 供应商名称,
		h.supplierid AS 供应商编号,
        CASE WHEN e.KeyID IS NOT NULL THEN e.KeyID ELSE 11 END AS KeyID
INTO #Temp1
FROM    dbo.u_sellsub a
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
		LEFT JOIN dbo.b_supplier h ON h.id = b.supplier_id
WHERE ISNULL(a.nums,0)!=0 AND a.code=@BillID";
            return printSql;
        }
        #region 七个尺码
        /// <summary>
        /// 打印 - 销售开单七个尺码表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="main_table">主表表名</param>
        /// <param name="sub_table">明细表表名</param>
        /// <param name="id">ID</param>
        /// <param name="company">企业名称</param>
        /// <param name="byviewcost">是否按照打印成本</param>
        /// <param name="byviewpirce">是否按照打印价格</param>
        public void GetPrintSellSevenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            string printSql = "";
            //是否物流发货,物流发货需要查询物流单的信息
            if (db.ExistsSql("select top 1 1 from u_logistics where code=@id", new { id }))
            {
                // The existence test and the template's LEFT JOIN both match u_logistics.code to
                // the bill id, so a bill with a logistics row always takes the template that reads
                // that row.
                printSql = GetPrintSellMainSql();
            }
            else
            {
                // Without a logistics row, the sender and receiver fields come from the two depots
                // of the bill.
                printSql = GetPrintSellMainSqlByDepot();
            }
            // SELECT ... INTO creates main_table under the name placed in {0}. @id feeds both the
            // balance CTE and the final filter, and @company is copied into the company column of
            // the header row.
            db.Execute(string.Format(printSql, main_table), new { id, company });
            // The detail batch starts with the shared temp-table half, and the pivot below is
            // appended to it so that it can read #TempSize and #Temp1 in the same execution.
            printSql = GetPrintSellSubSql();
            // Produces one row per style, colour, price set and seat list, numbered by
            // system_xuhao in seat, style and colour order. Captions 尺码1–7 and codes 尺码编号1–7 are
            // looked up from #TempSize and are NULL when the bill has fewer sizes. size1–6 use
            // ELSE null, so an unused size stays blank. size7 is the total minus size1–6 with ELSE
            // 0, so it gathers KeyID 7 and above, including the fallback 11. Quantities 2 at KeyID
            // 1, 1 at KeyID 3 and 4 at KeyID 9 give size1 2, size3 1, size7 4 and 小计 7.
            printSql += @"
SELECT row_number() over(ORDER BY A.仓位,A.款式编号,A.颜色编号) as system_xuhao,A.款式编号,A.款式名称,A.助记码,A.款式说明,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,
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
GROUP BY A.款式编号,A.款式名称,A.助记码,A.款式说明,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,A.仓位
ORDER BY A.仓位,A.款式编号,A.颜色编号

create clustered index idx_xuhao on {0}(system_xuhao)";
            // Creates sub_table and then adds a clustered index on system_xuhao in the same batch.
            // As with the header, the table name must not exist yet.
            db.Execute(string.Format(printSql, sub_table), new { id });
            // Runs only when byviewcost is false. db.Update receives main_table with sub_cbsums
            // set to 0, and sub_table with 成本价 and 成本金额 set to 0. These calls must come after both
            // builds, because the tables only exist once the builds have run.
            if (!byviewcost)
            {
                db.Update(main_table, new { sub_cbsums = 0 });
                db.Update(sub_table, new { 成本价 = 0, 成本金额 = 0 });
            }
            // Runs only when byviewpirce is false: sub_jgsums in the header and 原价, 原价金额 and 现价 in
            // the detail are set to 0. 现价金额, 折扣 and the settlement columns keep their values. The
            // two flags act independently, so when both are false both groups of columns are
            // zeroed.
            if (!byviewpirce)
            {
                db.Update(main_table, new { sub_jgsums = 0 });
                db.Update(sub_table, new { 原价 = 0, 原价金额 = 0, 现价 = 0 });
            }
        }
        #endregion
        #region 显示十个尺码
        /// <summary>
        /// 打印 - 销售开单显示十个尺码表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="main_table">主表表名</param>
        /// <param name="sub_table">明细表表名</param>
        /// <param name="id">ID</param>
        /// <param name="company">企业名称</param>
        /// <param name="byviewcost">是否按照打印成本</param>
        /// <param name="byviewpirce">是否按照打印价格</param>
        public void GetPrintSellTenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            string printSql = "";
            //是否物流发货,物流发货需要查询物流单的信息
            if (db.ExistsSql("select top 1 1 from u_logistics where code=@id", new { id }))
            {
                printSql = GetPrintSellMainSql();
            }
            else
            {
                printSql = GetPrintSellMainSqlByDepot();
            }
            // The header step is the same in all six methods, so header column changes belong in
            // the two template methods rather than here.
            db.Execute(string.Format(printSql, main_table), new { id, company });
            printSql = GetPrintSellSubSql();
            // Works like the seven-size pivot but with ten captions and codes and explicit
            // size1–9. size10 is the total minus size1–9, so KeyID 10 and the fallback 11 both
            // land in size10. It also carries the supplier name and code of each line's style,
            // through both the output and the GROUP BY.
            printSql += @"
SELECT row_number() over(ORDER BY A.仓位,A.款式编号,A.颜色编号) as system_xuhao,A.款式编号,A.款式名称,A.助记码,A.款式说明,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,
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
SUM(A.数量) AS 小计,SUM(A.成本金额) AS 成本金额,SUM(A.原价金额) AS 原价金额,SUM(A.现价金额) AS 现价金额,SUM(A.结算金额) AS 结算金额,A.仓位,A.供应商名称,A.供应商编号
INTO {0}
FROM #Temp1 AS A
GROUP BY A.款式编号,A.款式名称,A.助记码,A.款式说明,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,A.仓位,A.供应商名称,A.供应商编号
ORDER BY A.仓位,A.款式编号,A.颜色编号

create clustered index idx_xuhao on {0}(system_xuhao)";
            // Creates sub_table with its system_xuhao index; the table name must be new.
            db.Execute(string.Format(printSql, sub_table), new { id });
            // The cost columns here are 成本价 and 成本金额, the names produced by the pivot above.
            // Renaming either one there needs the same change in these updates.
            if (!byviewcost)
            {
                db.Update(main_table, new { sub_cbsums = 0 });
                db.Update(sub_table, new { 成本价 = 0, 成本金额 = 0 });
            }
            // Zeroes the same price columns as the seven-size layout; the settlement columns are
            // left unchanged.
            if (!byviewpirce)
            {
                db.Update(main_table, new { sub_jgsums = 0 });
                db.Update(sub_table, new { 原价 = 0, 原价金额 = 0, 现价 = 0 });
            }
        }
        #endregion
        #region 款码排序显示十个尺码
        /// <summary>
        /// 打印 - 销售开单款码排序显示十个尺码表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="main_table">主表表名</param>
        /// <param name="sub_table">明细表表名</param>
        /// <param name="id">ID</param>
        /// <param name="company">企业名称</param>
        /// <param name="byviewcost">是否按照打印成本</param>
        /// <param name="byviewpirce">是否按照打印价格</param>
        public void GetPrintSellTenSizeOrderStyleTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            string printSql = "";
            //是否物流发货,物流发货需要查询物流单的信息
            if (db.ExistsSql("select top 1 1 from u_logistics where code=@id", new { id }))
            {
                printSql = GetPrintSellMainSql();
            }
            else
            {
                printSql = GetPrintSellMainSqlByDepot();
            }
            db.Execute(string.Format(printSql, main_table), new { id, company });
            printSql = GetPrintSellSubSql();
            // Numbers and sorts rows by style and colour only, so seat no longer drives the
            // sequence, although 仓位 stays in the GROUP BY and the output. It exposes fifteen
            // captions and codes and explicit size1–14. size15 is the total minus size1–14, so
            // with sixteen sizes on the bill, KeyID 15 and 16 are both counted in size15.
            printSql += @"
SELECT row_number() over(ORDER BY A.款式编号,A.颜色编号) as system_xuhao,A.款式编号,A.款式名称,A.助记码,A.款式说明,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,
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
SUM(CASE WHEN KeyID = 10 THEN A.数量 ELSE null END)AS size10,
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
SUM(A.数量) AS 小计,SUM(A.成本金额) AS 成本金额,SUM(A.原价金额) AS 原价金额,SUM(A.现价金额) AS 现价金额,SUM(A.结算金额) AS 结算金额,A.仓位
INTO {0}
FROM #Temp1 AS A
GROUP BY A.款式编号,A.款式名称,A.助记码,A.款式说明,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,A.仓位
ORDER BY A.款式编号,A.颜色编号

create clustered index idx_xuhao on {0}(system_xuhao)";
            // Creates the style-ordered sub_table and indexes it on system_xuhao in the same
            // batch.
            db.Execute(string.Format(printSql, sub_table), new { id });
            // Same cost masking as the other fixed-column layouts, on 成本价 and 成本金额.
            if (!byviewcost)
            {
                db.Update(main_table, new { sub_cbsums = 0 });
                db.Update(sub_table, new { 成本价 = 0, 成本金额 = 0 });
            }
            // Same price masking as the other fixed-column layouts.
            if (!byviewpirce)
            {
                db.Update(main_table, new { sub_jgsums = 0 });
                db.Update(sub_table, new { 原价 = 0, 原价金额 = 0, 现价 = 0 });
            }
        }
        #endregion  
        #region 七个尺码（尺码组）
        /// <summary>
        /// 打印 - 销售开单显示七个尺码表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="main_table">主表表名</param>
        /// <param name="size_table">尺码表名</param>
        /// <param name="sub_table">明细表表名</param>
        /// <param name="id">ID</param>
        /// <param name="company">企业名称</param>
        /// <param name="byviewcost">是否按照打印成本</param>
        /// <param name="byviewpirce">是否按照打印价格</param>
        public void GetPrintSellRisesSevenSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            string printSql = "";
            //是否物流发货,物流发货需要查询物流单的信息
            if (db.ExistsSql("select top 1 1 from u_logistics where code=@id", new { id }))
            {
                printSql = GetPrintSellMainSql();
            }
            else
            {
                printSql = GetPrintSellMainSqlByDepot();
            }
            // Same header step as the fixed-column layouts; size_table and sub_table are built
            // after it.
            db.Execute(string.Format(printSql, main_table), new { id, company });
            // Builds one caption row per report size group (rptsizegrp_id) among the bill's
            // styles. Sizes are labelled Size1, Size2 and so on within each group by showorder,
            // and labels past Size7 are deleted. Each #Temp row takes an id from dbo.func_id(),
            // and PIVOT groups by id and SType, so rows with different ids stay apart. The UPDATE
            // pairs the name pivot with the code pivot on that id, and the final GROUP BY SType
            // with MAX folds the result into one row per group. For example, a group of S, M, L
            // fills Size1–3 and SizeName1–3 and leaves 4–7 NULL.
            printSql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

CREATE TABLE #Temp(id BIGINT,SType VARCHAR(50), SizeId VARCHAR(50), SizeName VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_sell a
	INNER JOIN u_sellstyle b ON a.id=b.code
	WHERE a.id = @id
)
INSERT INTO #Temp(id,SType, SizeId, SizeName, KeyId)
SELECT dbo.func_id(),rptsizegrp_id,d.sizeid,d.sizename,'Size' + CAST(ROW_NUMBER() OVER(PARTITION BY rptsizegrp_id ORDER BY d.showorder) AS VARCHAR(10)) AS sizegroup
FROM sub AS a
INNER JOIN dbo.b_style AS b ON a.style_id = b.id
INNER JOIN dbo.b_sizegroups AS c ON b.rptsizegrp_id = c.code
INNER JOIN dbo.b_size AS d ON c.size_id = d.id
GROUP BY b.rptsizegrp_id,d.sizeid,d.sizename,d.showorder
ORDER BY b.rptsizegrp_id,d.sizeid,d.sizename,d.showorder

DELETE A FROM #Temp AS A WHERE CAST(REPLACE(KeyId, 'Size', '') AS INT) > 7

UPDATE #Temp SET [SizeId]=ltrim([SizeId]);
UPDATE #Temp SET [SizeId]=rtrim([SizeId]);

UPDATE #Temp SET [SizeName]=ltrim([SizeName]);
UPDATE #Temp SET [SizeName]=rtrim([SizeName]);

IF OBJECT_ID('tempdb..#temp_main')<>0 DROP TABLE #temp_main
SELECT id,SType,Size1,Size2,Size3,Size4,Size5,Size6,Size7,
	  NULL AS SizeName1,NULL AS SizeName2,NULL AS SizeName3,NULL AS SizeName4,NULL AS SizeName5,NULL AS SizeName6,NULL AS SizeName7
INTO #temp_main
FROM #Temp
PIVOT(MAX(SizeId) 
FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7)) AS A
	
UPDATE t1 SET t1.SizeName1 = t2.Size1, t1.SizeName2 = t2.Size2, t1.SizeName3 = t2.Size3,
              t1.SizeName4 = t2.Size4, t1.SizeName5 = t2.Size5, t1.SizeName6 = t2.Size6,
              t1.SizeName7 = t2.Size7
FROM #temp_main AS t1
INNER JOIN (
	SELECT id,SType,Size1,Size2,Size3,Size4,Size5,Size6,Size7
	FROM #Temp
	PIVOT(MAX(SizeName) 
	FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7)) AS A
) AS t2 ON t1.id = t2.id

SELECT SType,MAX(Size1) AS Size1,MAX(Size2) AS Size2,
       MAX(Size3) AS Size3,MAX(Size4) AS Size4,MAX(Size5) AS Size5,MAX(Size6) AS Size6,MAX(Size7) AS Size7,
       MAX(SizeName1) AS SizeName1,MAX(SizeName2) AS SizeName2,MAX(SizeName3) AS SizeName3,
       MAX(SizeName4) AS SizeName4,MAX(SizeName5) AS SizeName5,MAX(SizeName6) AS SizeName6,MAX(SizeName7) AS SizeName7
INTO {0}
FROM #temp_main AS a
GROUP BY a.SType
ORDER BY SType";
            // Writes the caption table into size_table. The detail below numbers sizes again on
            // its own, using the same per-group showorder ordering, so the two numberings must
            // stay in step for quantities to sit under the right caption.
            db.Execute(string.Format(printSql, size_table), new { id });

            // The detail rebuilds #Temp keyed by b_size.id rather than the size code, so it can
            // join each line's size directly. Sizes numbered past 7 are numbered Size7, so those
            // lines count in Size7 and in 小计. Lines with a zero quantity are skipped. Amounts and
            // total are computed per style, colour, discount and settlement price before the pivot.
            // Size7 is the total minus Size1–6, e.g. a total of 10 with 1+1+2+2+1+1 pivoted gives
            // Size7 = 2.
            printSql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_sell a
	INNER JOIN u_sellstyle b ON a.id=b.code
	WHERE a.id = @id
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
from u_sell a
left join u_sellsub b on a.id = b.code
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.setdepot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
where a.id  = @id
group by d1.style_id,d1.color_id,d2.seatid

SELECT d.styleid,d.s_name,d.helpid,d.style_label,e.colorid,e.colorname,d.j_cost, d.j_price,d.x_price,b.discount,b.s_price,b.nums,g.KeyId,i.seatid
INTO #Temp1
FROM dbo.u_sellsub b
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
WHERE b.code = @id  AND b.nums!=0;

WITH sub AS
(
    SELECT a.*,b.jcsums,b.jpsums,b.xpsums,b.spsums,b.total
	FROM #Temp1 AS a 
	INNER JOIN
	(
		SELECT styleid,colorid,a.discount,a.s_price,SUM(a.nums*a.j_cost) AS jcsums,SUM(a.nums*a.j_price) AS jpsums,SUM(a.nums*a.x_price) AS xpsums,SUM(a.nums*a.s_price) AS spsums, SUM(a.nums) AS total
		FROM #Temp1 a
		GROUP BY a.styleid,a.colorid,a.discount,a.s_price
	) AS b ON a.styleid = b.styleid AND a.colorid = b.colorid
		AND (a.discount = b.discount OR (a.discount IS NULL AND b.discount IS NULL))
		AND (a.s_price = b.s_price OR (a.s_price IS NULL AND b.s_price IS NULL))
)
SELECT  row_number() over(ORDER BY a.seatid,styleid,colorid) as system_xuhao,a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,style_label AS 款式说明,a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额,Size1,Size2,Size3,Size4,Size5,Size6,total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)) AS Size7,total AS 小计,a.seatid AS 仓位
into {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6)) AS A 
ORDER BY a.seatid,styleid,colorid

create clustered index idx_xuhao on {0}(system_xuhao)";
            // Only lines whose style has a report size group containing the line's size pass the
            // INNER JOIN to #Temp; any other line appears in neither the rows nor 小计. 成本, 原价 and
            // 现价 come from b_style, while 折扣 and 结算价 come from the line. Group totals join back
            // with NULL-safe tests on discount and s_price, because a plain equality would drop
            // lines where either value is NULL.
            db.Execute(string.Format(printSql, sub_table), new { id });
            // In the size-group layouts the cost columns are named 成本 and 成本金额, matching the
            // aliases in the detail SELECT, unlike 成本价 in the fixed-column layouts.
            if (!byviewcost)
            {
                db.Update(main_table, new { sub_cbsums = 0 });
                db.Update(sub_table, new { 成本 = 0, 成本金额 = 0 });
            }
            // Zeroes 原价, 原价金额 and 现价 in the detail and sub_jgsums in the header; 现价金额 and 结算金额
            // keep their values.
            if (!byviewpirce)
            {
                db.Update(main_table, new { sub_jgsums = 0 });
                db.Update(sub_table, new { 原价 = 0, 原价金额 = 0, 现价 = 0 });
            }
        }
        #endregion
        #region 十个尺码（尺码组）
        /// <summary>
        /// 打印 - 销售开单显示十个尺码表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="main_table">主表表名</param>
        /// <param name="size_table">尺码表名</param>
        /// <param name="sub_table">明细表表名</param>
        /// <param name="id">ID</param>
        /// <param name="company">企业名称</param>
        /// <param name="byviewcost">是否按照打印成本</param>
        /// <param name="byviewpirce">是否按照打印价格</param>
        public void GetPrintSellRisesTenSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            string printSql = "";
            //是否物流发货,物流发货需要查询物流单的信息
            if (db.ExistsSql("select top 1 1 from u_logistics where code=@id", new { id }))
            {
                printSql = GetPrintSellMainSql();
            }
            else
            {
                printSql = GetPrintSellMainSqlByDepot();
            }
            // Same header step as the other layouts.
            db.Execute(string.Format(printSql, main_table), new { id, company });
            // Unlike the seven-size caption table, this one holds only size codes. #Temp has no id
            // column, so the PIVOT over SizeId groups by SType alone and yields one row per size
            // group with Size1–10. Sizes past the tenth are deleted before the pivot, and codes
            // are trimmed so captions print without padding.
            printSql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_sell a
	INNER JOIN u_sellstyle b ON a.id=b.code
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
            // Creates size_table from the pivot. A bill with no u_sellstyle rows leaves it empty.
            db.Execute(string.Format(printSql, size_table), new { id });
            // The same detail build with a limit of ten. It adds the 种类 and 小类 style fields.
            // Size10 is the total minus Size1–9, and sizes past the tenth are numbered Size10.
            printSql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_sell a
	INNER JOIN u_sellstyle b ON a.id=b.code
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
from u_sell a
left join u_sellsub b on a.id = b.code
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.setdepot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
where a.id = @BillID
group by d1.style_id,d1.color_id,d2.seatid

SELECT d.styleid,d.s_name,d.helpid,d.style_label,e.colorid,e.colorname,d.j_cost,d.j_price,d.x_price,d.st_type,d.st_xl,b.discount,b.s_price,b.nums,g.KeyId,i.seatid
INTO #Temp1
FROM dbo.u_sellsub b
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
WHERE b.code = @BillID AND b.nums!=0;

WITH sub AS
(
    SELECT a.*,b.jcsums,b.jpsums,b.xpsums,b.spsums,b.total
	FROM #Temp1 AS a 
	INNER JOIN
	(
		SELECT styleid,colorid,a.discount,a.s_price,SUM(a.nums*a.j_cost) AS jcsums,SUM(a.nums*a.j_price) AS jpsums,SUM(a.nums*a.x_price) AS xpsums,SUM(a.nums*a.s_price) AS spsums, SUM(a.nums) AS total
		FROM #Temp1 a
		GROUP BY a.styleid,a.colorid,a.discount,a.s_price
	) AS b ON a.styleid = b.styleid AND a.colorid = b.colorid
		AND (a.discount = b.discount OR (a.discount IS NULL AND b.discount IS NULL))
		AND (a.s_price = b.s_price OR (a.s_price IS NULL AND b.s_price IS NULL))
)
SELECT row_number() over(ORDER BY a.seatid,styleid,colorid) as system_xuhao,a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,style_label AS 款式说明,a.st_type AS 种类,a.st_xl AS 小类,a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额,Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)+ISNULL(Size7,0)+ISNULL(Size8,0)+ISNULL(Size9,0)) AS Size10,total AS 小计,a.seatid AS 仓位
into {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9)) AS A 
ORDER BY a.seatid,styleid,colorid

create clustered index idx_xuhao on {0}(system_xuhao)";
            // system_xuhao follows seat, style and colour order. A style and colour with no seat
            // at the sending depot gets a NULL 仓位, which sorts ahead of rows that have a seat.
            db.Execute(string.Format(printSql, sub_table), new { id });
            // Cost masking on 成本 and 成本金额, the names this layout's SELECT produces.
            if (!byviewcost)
            {
                db.Update(main_table, new { sub_cbsums = 0 });
                db.Update(sub_table, new { 成本 = 0, 成本金额 = 0 });
            }
            // Price masking, the same as in the other size-group layouts.
            if (!byviewpirce)
            {
                db.Update(main_table, new { sub_jgsums = 0 });
                db.Update(sub_table, new { 原价 = 0, 原价金额 = 0, 现价 = 0 });
            }
        }
        #endregion
        #region 十五个尺码
        /// <summary>
        /// 打印 - 销售开单显示十五个尺码表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="main_table">主表表名</param>
        /// <param name="size_table">尺码表名</param>
        /// <param name="sub_table">明细表表名</param>
        /// <param name="id">ID</param>
        /// <param name="company">企业名称</param>
        /// <param name="byviewcost">是否按照打印成本</param>
        /// <param name="byviewpirce">是否按照打印价格</param>
        public void GetPrintSellRisesTenFiveSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            string printSql = "";
            //是否物流发货,物流发货需要查询物流单的信息
            if (db.ExistsSql("select top 1 1 from u_logistics where code=@id", new { id }))
            {
                printSql = GetPrintSellMainSql();
            }
            else
            {
                printSql = GetPrintSellMainSqlByDepot();
            }
            // Same header step as the other layouts.
            db.Execute(string.Format(printSql, main_table), new { id, company });
            // Builds a code-only caption table in the same way as the ten-size one, with the
            // cut-off at fifteen sizes per group.
            printSql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_sell a
	INNER JOIN u_sellstyle b ON a.id=b.code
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
            // Creates size_table with columns Size1–15, one row per report size group on the bill.
            db.Execute(string.Format(printSql, size_table), new { id });
            // The same detail build with a limit of fifteen. Size15 is the total minus Size1–14,
            // and sizes past the fifteenth are numbered Size15.
            printSql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_sell a
	INNER JOIN u_sellstyle b ON a.id=b.code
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
from u_sell a
left join u_sellsub b on a.id = b.code
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.setdepot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
where a.id = @BillID
group by d1.style_id,d1.color_id,d2.seatid

SELECT d.styleid,d.s_name,d.helpid,d.style_label,e.colorid,e.colorname,d.j_cost,d.j_price,d.x_price,d.st_type,d.st_xl,b.discount,b.s_price,b.nums,g.KeyId,i.seatid
INTO #Temp1
FROM dbo.u_sellsub b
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
) i ON i.style_id=d.id and i.color_id=e.id
WHERE b.code = @BillID AND b.nums!=0;

WITH sub AS
(
    SELECT a.*,b.jcsums,b.jpsums,b.xpsums,b.spsums,b.total
	FROM #Temp1 AS a 
	INNER JOIN
	(
		SELECT styleid,colorid,a.discount,a.s_price,SUM(a.nums*a.j_cost) AS jcsums,SUM(a.nums*a.j_price) AS jpsums,SUM(a.nums*a.x_price) AS xpsums,SUM(a.nums*a.s_price) AS spsums, SUM(a.nums) AS total
		FROM #Temp1 a
		GROUP BY a.styleid,a.colorid,a.discount,a.s_price
	) AS b ON a.styleid = b.styleid AND a.colorid = b.colorid
		AND (a.discount = b.discount OR (a.discount IS NULL AND b.discount IS NULL))
		AND (a.s_price = b.s_price OR (a.s_price IS NULL AND b.s_price IS NULL))
)
SELECT row_number() over(ORDER BY a.seatid,styleid,colorid) as system_xuhao,a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,style_label AS 款式说明,a.st_type AS 种类,a.st_xl AS 小类,a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额,Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,Size10,Size11,Size12,Size13,Size14,total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)+ISNULL(Size7,0)+ISNULL(Size8,0)+ISNULL(Size9,0)+ISNULL(Size10,0)+ISNULL(Size11,0)+ISNULL(Size12,0)+ISNULL(Size13,0)+ISNULL(Size14,0)) AS Size15,total AS 小计,a.seatid AS 仓位
into {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,Size10,Size11,Size12,Size13,Size14)) AS A 
ORDER BY a.seatid,styleid,colorid

create clustered index idx_xuhao on {0}(system_xuhao)";
            // Creates sub_table with explicit Size1–14, Size15 as the remainder and the
            // system_xuhao index. The table name must not exist yet.
            db.Execute(string.Format(printSql, sub_table), new { id });
            // Cost masking on 成本 and 成本金额, run only after both builds have finished.
            if (!byviewcost)
            {
                db.Update(main_table, new { sub_cbsums = 0 });
                db.Update(sub_table, new { 成本 = 0, 成本金额 = 0 });
            }
            // Price masking; 折扣, 结算价 and 结算金额 stay as built.
            if (!byviewpirce)
            {
                db.Update(main_table, new { sub_jgsums = 0 });
                db.Update(sub_table, new { 原价 = 0, 原价金额 = 0, 现价 = 0 });
            }
        }
        #endregion
    }
}
