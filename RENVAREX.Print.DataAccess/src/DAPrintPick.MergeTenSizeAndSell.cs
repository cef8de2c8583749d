/*
 * Adds four more report builders to DAPrintPick: a ten-size detail for a set of u_stylebox bills,
 * a lookup of the sales orders linked to a pick bill, a header with a ten-size detail for the
 * sales orders behind a pick bill, and a picked-against-boxed difference report for one u_sell
 * bill. Each builder formats caller-given table names into T-SQL, runs it through DbBase so that
 * SELECT ... INTO creates the table, and adds a clustered index on the row number xuhao. Several
 * scripts match bill ids against a list parameter whose ids are joined by quote-comma-quote. In
 * the ten-size scripts, a size with no rank is placed in position 11 and so falls into the last
 * size column.
 */
using System.Linq;
using System.Text;
using Cloud.Public;

namespace RENVAREX.Print.DataAccess
{
    /// <summary>
    /// 拣货单
    /// </summary>
    public partial class DAPrintPick
    {
        /// <summary>
        /// Writes only sub_table: one row per supplier, depots, style, colour, help code, label,
        /// band and bin across every u_stylebox bill whose id appears in the id list. The company
        /// name and the grand total of all listed lines (合计单据数量) are repeated on each row.
        /// </summary>
        public void GetPrintMergePickMergeTenSizeTable(DbBase db,string sub_table,string id,string company,bool byviewcost,bool byviewpirce)
        {
            // Sizes are ranked 1, 2, 3 and so on by show order over the sizes found on the listed
            // bills' lines, and only ten headings are written. The id match wraps both sides in
            // the quote-comma-quote delimiter so that only whole ids match. With @id written as
            // A','B, the search text becomes ','A','B',', and bill B is found as ','B',', while a
            // bill AB is not.
            string sql = @"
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

IF OBJECT_ID('tempdb..#temp_seat') <> 0 DROP TABLE #temp_seat;
SELECT d1.style_id,d1.color_id,s1.seatid,s2.seatid AS defseatid
INTO #temp_seat
FROM u_stylebox a
LEFT JOIN u_styleboxsub b ON a.id = b.code
LEFT JOIN b_clothing d1 ON b.clothing_id = d1.id
LEFT JOIN view_depot_clothing_seat c1 ON a.setdepot_id = c1.depot_id AND b.clothing_id = c1.clothing_id
LEFT JOIN b_seat s1 ON c1.seat_id = s1.id
LEFT JOIN b_seat s2 ON c1.defseat_id = s2.id
WHERE CHARINDEX(''',''' + CONVERT(NVARCHAR(MAX), a.id) + ''',''', ''',''' + @id + ''',''') > 0
GROUP BY d1.style_id,d1.color_id,s1.seatid,s2.seatid;

SELECT  h.depotid AS setdepotid,
		h.s_name AS setdepot_name,
		i.depotid AS depotid,
		i.s_name AS depot_name,
		j.supplierid,
		j.s_name AS supplier_name,		
        d.styleid,
        d.s_name AS style_name,
        d.helpid,
        d.style_label,
        d.st_bd,
        e.colorid,
        e.colorname AS color_name,
        '[' + e.colorid + '] '+e.colorname AS color,
        f.sizeid,
        b.nums,
        a.comment,    
        k.seatid,
        k.defseatid,
        CASE WHEN g.KeyID IS NOT NULL THEN g.KeyID ELSE 11 END AS KeyID
INTO #Temp1
FROM dbo.u_stylebox a
INNER JOIN u_styleboxsub b ON a.id=b.code
LEFT JOIN dbo.b_clothing c on b.clothing_id=c.id
LEFT JOIN dbo.b_style d ON c.style_id = d.id
LEFT JOIN dbo.b_color e ON c.color_id = e.id
LEFT JOIN dbo.b_size f ON c.size_id = f.id
LEFT JOIN dbo.#TempSize AS g ON g.sizeid = f.sizeid
LEFT JOIN dbo.b_depot h ON h.id=a.setdepot_id
LEFT JOIN dbo.b_depot i ON i.id=a.depot_id
LEFT JOIN dbo.b_supplier j ON j.id=d.supplier_id
LEFT JOIN (
    SELECT a.style_id,a.color_id,MAX(a.defseatid) AS defseatid,
    STUFF((SELECT ',' + seatid FROM #temp_seat t1 WHERE t1.style_id = a.style_id AND t1.color_id = a.color_id for xml path('')),1,1,'') AS seatid
    FROM #temp_seat as a 
    GROUP BY a.style_id,a.color_id
) k ON k.style_id=d.id and k.color_id=e.id
WHERE CHARINDEX(''',''' + CONVERT(NVARCHAR(MAX), a.id) + ''',''', ''',''' + @id + ''',''') > 0 AND b.nums!=0;

SELECT ROW_NUMBER() OVER(ORDER BY a.depotid,a.styleid,a.colorid) AS xuhao,a.supplierid AS 款式供应商编号,MAX(a.supplier_name) AS 款式供应商名称, a.setdepotid AS 发货地编号,MAX(a.setdepot_name) AS 发货地名称, a.depotid AS 收货地编号,MAX(a.depot_name) AS 收货地名称, a.styleid AS 款式编号,MAX(a.style_name) AS 款式名称,a.style_label AS 款式说明,a.st_bd AS 款式波段, a.colorid AS 颜色编号,MAX(a.color_name) AS 颜色名称, MAX(a.color)AS 颜色,a.seatid AS 仓位,a.defseatid AS 默认仓位,@company AS 公司名称, (SELECT SUM(a.nums) FROM #Temp1 a) AS 合计单据数量,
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
- SUM(CASE WHEN KeyID = 1 THEN A.nums ELSE 0 END)
- SUM(CASE WHEN KeyID = 2 THEN A.nums ELSE 0 END)
- SUM(CASE WHEN KeyID = 3 THEN A.nums ELSE 0 END)
- SUM(CASE WHEN KeyID = 4 THEN A.nums ELSE 0 END)
- SUM(CASE WHEN KeyID = 5 THEN A.nums ELSE 0 END)
- SUM(CASE WHEN KeyID = 6 THEN A.nums ELSE 0 END)
- SUM(CASE WHEN KeyID = 7 THEN A.nums ELSE 0 END)
- SUM(CASE WHEN KeyID = 8 THEN A.nums ELSE 0 END)
- SUM(CASE WHEN KeyID = 9 THEN A.nums ELSE 0 END)AS size10,
SUM(A.nums) AS 小计
INTO {0}
FROM #Temp1 AS a
GROUP BY a.supplierid,setdepotid,a.depotid,a.styleid,colorid,a.helpid,a.style_label,a.st_bd,a.seatid,a.defseatid
ORDER BY a.depotid,a.styleid,a.colorid

create clustered index idx_xuhao on {0}(xuhao)";

            // size10 is the total minus size1 to size9, so the tenth size, the default rank 11 and
            // any rank past ten are all counted there. A row of 20 with 15 in the first nine sizes
            // shows 5. The company is bound as the @company parameter.
            db.Execute(string.Format(sql, sub_table), new { id = id, company = company });
        }

        /// <summary>
        /// Returns the cz_id values linked to the given u_selljh bill through u_selljhcode, one row
        /// per link, each aliased id. Because of the inner join, an unknown bill yields no rows.
        /// </summary>
        public DbArray GetSellId(DbBase db,string id)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine(@"SELECT b.cz_id as id FROM dbo.u_selljh a
INNER JOIN dbo.u_selljhcode b ON a.id = b.code
WHERE a.id = @id");
            // Runs as a query rather than Execute, so no table is created, and the rows come back
            // to the caller as a DbArray.
            return db.Query(sql.ToString(), new { id = id });
        }

        /// <summary>
        /// Builds a header for the pick bill jh_id and a ten-size detail for the sales orders named
        /// in id, which is a quote-comma-quote list. The two ids are used apart: the header script
        /// reads only jh_id and the detail script reads only id.
        /// </summary>
        public void GetPrintPickMergeBySellTenTable(DbBase db,string main_table,string sub_table, string jh_id,string id,string company, bool byviewcost, bool byviewpirce)
        {
            // 期初余额 sums yfsums minus yssums over the merchant's account rows confirmed before the
            // pick bill; the CASE has no ELSE, so later rows give null and SUM skips them. 期末余额
            // sums every row. If the earlier rows net 70 and a later row adds 50, the opening
            // balance is 70 and the closing balance 120; 本期余额 adds the bill's spsums, so a spsums
            // of 200 gives 270. The left join to sub keeps the header when the merchant has no
            // account rows, with the balances null.
            string sql = @"WITH sub AS
(
	SELECT a.id,ISNULL(SUM(CASE WHEN d.sure_date<a.sure_date THEN ISNULL(d.yfsums,0) - ISNULL(d.yssums,0) END),0) AS 期初余额
		   ,ISNULL(SUM(ISNULL(d.yfsums,0) - ISNULL(d.yssums,0)),0) AS 期末余额 
	FROM u_selljh a
	INNER JOIN view_merchant_account_data d ON d.merchant_id=a.merchant_id
	where a.id=@jh_id
    GROUP BY a.id
)
SELECT  @company AS company,a.* ,
        b.depotid AS setdepotid ,
        b.s_name AS setdepot_name ,
        c.depotid ,
        c.s_name AS depot_name,
        e.st_fax,
        b.st_add,b.st_lx_name,b.st_phone,d.期初余额,d.期初余额+a.spsums AS 本期余额,d.期末余额,(SELECT SUM(t1.nums) FROM u_selljhsub t1 WHERE t1.code=a.id) AS sub_znums,";

            // The waybill check uses jh_id, the same id that filters the header.
            if(db.ExistsSql("select top 1 1 from u_logistics where code=@jh_id", new { jh_id = jh_id }))
            {
                // In both tails the header also needs the destination depot's merchant in
                // b_merchant, which supplies st_fax, so a depot with no matching merchant row
                // leaves main_table empty.
                sql += @"f.set_date AS 寄件日期,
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
f.exp_extra AS 运费
INTO {0}
FROM    dbo.u_selljh a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
left JOIN sub d ON d.id=a.id
INNER JOIN dbo.b_merchant e ON c.merchant_id = e.id
INNER JOIN u_logistics f ON a.id=f.code
where a.id=@jh_id";
            }
            else
            {
                // Depot tail, used when u_logistics has no row for jh_id: depot contacts stand in
                // for the courier details, and the waybill-only columns are empty strings.
                sql += @"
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
'' AS 运费
INTO {0}
FROM    dbo.u_selljh a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
left JOIN sub d ON d.id=a.id
INNER JOIN dbo.b_merchant e ON c.merchant_id = e.id
where a.id=@jh_id";
            }

            // Only jh_id and company are bound for the header script, and company is bound as it
            // was passed in.
            db.Execute(string.Format(sql, main_table), new { jh_id = jh_id, company = company });

            // #TempSize ranks every size on the listed sales orders' lines by show order, and
            // #Temp1 keeps one row per nonzero line with its prices and line amounts. The final
            // select sums quantities and amounts per style, colour, prices, discount and bin, and
            // numbers the rows by bin, then style. As in the u_stylebox script, size10 is the
            // remainder after size1 to size9, and the 尺码 columns are the same on every row.
            sql = @"
IF OBJECT_ID('tempdb..#TempSize')<>0 DROP TABLE #TempSize;	   
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;	
IF OBJECT_ID('tempdb..#Temp2')<>0 DROP TABLE #Temp2;	    
SELECT IDENTITY(INT, 1, 1) AS KeyID, sub.sizeid, sub.sizename
INTO #TempSize
FROM b_size AS sub
INNER JOIN
(
	SELECT b.size_id
	FROM dbo.u_sellsub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	WHERE CHARINDEX(''',''' + CONVERT(NVARCHAR(MAX), a.code) + ''',''', ''',''' + @id + ''',''') > 0
    GROUP BY b.size_id
) AS b ON sub.id = b.size_id
ORDER BY sub.showorder

IF OBJECT_ID('tempdb..#temp_seat') <> 0 DROP TABLE #temp_seat;
SELECT d1.style_id,d1.color_id,s1.seatid,s2.seatid AS defseatid
INTO #temp_seat
FROM u_sell a
LEFT JOIN u_sellsub b ON a.id = b.code
LEFT JOIN b_clothing d1 ON b.clothing_id = d1.id
LEFT JOIN view_depot_clothing_seat c1 ON a.setdepot_id = c1.depot_id AND b.clothing_id = c1.clothing_id
LEFT JOIN b_seat s1 ON c1.seat_id = s1.id
LEFT JOIN b_seat s2 ON c1.defseat_id = s2.id
WHERE CHARINDEX(''',''' + CONVERT(NVARCHAR(MAX), a.id) + ''',''', ''',''' + @id + ''',''') > 0
GROUP BY d1.style_id,d1.color_id,s1.seatid,s2.seatid;

SELECT  b.styleid AS 款式编号,
        b.s_name AS 款式名称,
        b.helpid AS 助记码,
        b.style_label AS 款式说明,
        c.colorid AS 颜色编号,
        c.colorname AS 颜色名称,
        '[' + c.colorid + '] ' + c.colorname AS 颜色,
          d.sizeid AS 尺码,
        a.nums AS 数量,
        a.j_cost AS 成本价,
        a.j_price AS 原价,
        a.x_price AS 现价,
        a.discount AS 折扣,
        a.s_price AS 结算价,
        a.nums* a.j_cost AS 成本金额,
        a.nums* a.j_price AS 原价金额,
        a.nums* a.x_price AS 现价金额,
        a.nums* a.s_price AS 结算金额,
        a.comment AS 备注,    
        g.seatid AS 仓位,
        g.defseatid AS 默认仓位,
        CASE WHEN e.KeyID IS NOT NULL THEN e.KeyID ELSE 11 END AS KeyID
INTO #Temp1
FROM dbo.u_sellsub a
LEFT JOIN b_clothing f on a.clothing_id = f.id
LEFT JOIN dbo.b_style b ON f.style_id = b.id
LEFT JOIN dbo.b_color c ON f.color_id = c.id
LEFT JOIN dbo.b_size d ON f.size_id = d.id
LEFT JOIN dbo.#TempSize AS e ON e.sizeid = d.sizeid
LEFT JOIN (
    SELECT a.style_id,a.color_id,MAX(a.defseatid) AS defseatid,
    STUFF((SELECT ',' + seatid FROM #temp_seat t1 WHERE t1.style_id = a.style_id AND t1.color_id = a.color_id for xml path('')),1,1,'') AS seatid
    FROM #temp_seat as a 
    GROUP BY a.style_id,a.color_id
) g ON g.style_id = b.id and g.color_id = c.id
WHERE ISNULL(a.nums, 0) != 0 AND CHARINDEX(''',''' + CONVERT(NVARCHAR(MAX), a.code) + ''',''', ''',''' + @id + ''',''') > 0

SELECT ROW_NUMBER() OVER(ORDER BY A.仓位,A.款式编号) AS xuhao,A.款式编号,A.款式名称,A.助记码,A.款式说明,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,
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
SUM(A.数量) AS 小计,SUM(A.成本金额) AS 成本金额,SUM(A.原价金额) AS 原价金额,SUM(A.现价金额) AS 现价金额,SUM(A.结算金额) AS 结算金额,A.仓位,a.默认仓位
INTO {0}
FROM #Temp1 AS A
GROUP BY A.款式编号,A.款式名称,A.助记码,A.款式说明,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,A.仓位,a.默认仓位
ORDER BY A.仓位,A.款式编号

create clustered index idx_xuhao on {0}(xuhao)";

            // Only id is bound here, because the detail script reads no other parameter.
            db.Execute(string.Format(sql, sub_table), new { id = id });


            // Both flag blocks run after main_table and sub_table exist, since they change rows
            // that are already written.
            if (!byviewcost)
            {
                db.Update(main_table, new
                {
                    jcsums = 0
                });
                // 原价 is zeroed here and again in the price block below, so it ends at zero if
                // either flag is false.
                db.Update(sub_table, new
                {
                    原价 = 0,
                    成本价 = 0
                });
            }
            // When price may not be shown, the header's original-price total jpsums and the detail
            // columns 原价, 现价 and 结算价 are set to zero.
            if (!byviewpirce)
            {
                db.Update(main_table, new
                {
                    jpsums = 0
                });
                db.Update(sub_table, new
                {
                    原价 = 0,
                    现价 = 0,
                    结算价 = 0
                });
            }
        }

        /// <summary>
        /// Builds a header for one u_sell bill and a detail that sets, for each clothing item, the
        /// picked quantity against the boxed quantity, keeping only items where the two differ. The
        /// order argument is formatted into the SQL as the sort expression for both the row number
        /// and the final ORDER BY, so it must be an expression over the detail query's aliases,
        /// such as cc, dd, ee or aa.
        /// </summary>
        public void GetPrintSellPickCyTable(DbBase db,string main_table, string sub_table, string id,string order,string company, bool byviewcost, bool byviewpirce)
        {
            // The header adds a formatted total from dbo.fn_getformatmoney(spsums), plus the print
            // count, name and date from u_sellpick. The left join leaves these null when the bill
            // has no u_sellpick row and repeats the header once for each row it has.
            string sql = @"
SELECT  @company AS company,a.[id] ,a.[states] ,a.[code] ,a.[bill] ,a.[cz_id] ,a.[cz_code] ,a.[type_id] ,a.[d_type] ,a.[set_date] ,a.[get_date] ,a.[znums] ,a.[spsums] ,a.[xpsums] ,a.[jcsums] ,a.[jpsums] ,a.[crdate] ,a.[comment] ,a.[chk_sure] ,a.[chk_date] ,a.[chk_user] ,a.[chk_name] ,a.[chk_comment] ,a.[sure] ,a.[sure_date] ,a.[sure_user] ,a.[sure_name] ,a.[cr_date] ,a.[cr_user] ,a.[cr_name] ,a.[sure_comment] ,a.[update_name] ,a.[update_date] ,a.[backrate] ,a.[backdate] ,a.[selltype] ,a.[refnums] ,[refstates] ,b.depotid AS setdepot_id ,b.s_name AS setdepot_name ,c.depotid ,c.s_name AS depot_name,c.st_container_type,dbo.fn_getformatmoney(a.[spsums]) as 大写总额,d.prn_count,d.prn_name,d.prn_date,(SELECT SUM(t1.nums) FROM u_sellsub t1 WHERE t1.code=a.id) AS sub_znums
INTO {0}
FROM dbo.u_sell a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
LEFT JOIN u_sellpick d ON a.id=d.code
WHERE a.id=@id";

            db.Execute(string.Format(sql, main_table), new { id = id, company = company });


            // #temp_set_stock and #temp_get_stock hold the stock of each line's item at the
            // ship-from and destination depots, read from view_b_stock; through the left joins,
            // items without a stock row show null stock columns. The CTE sub merges sales lines
            // with box lines, from boxes whose cz_id is this bill, putting zero in the other
            // quantity, and sums both per item. An item picked 10 and boxed 7 gives 差异数量 3 and
            // 差异金额 of 3 times the style's x_price. An item boxed 5 but not on the bill gives -5,
            // and an item picked and boxed in equal numbers is left out.
            sql = @"
DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

IF OBJECT_ID('tempdb..#temp_seat') <> 0 DROP TABLE #temp_seat;
SELECT d1.style_id,d1.color_id,s1.seatid,s2.seatid AS defseatid
INTO #temp_seat
FROM u_sell a
LEFT JOIN u_sellsub b ON a.id = b.code
LEFT JOIN b_clothing d1 ON b.clothing_id = d1.id
LEFT JOIN view_depot_clothing_seat c1 ON a.setdepot_id = c1.depot_id AND b.clothing_id = c1.clothing_id
LEFT JOIN b_seat s1 ON c1.seat_id = s1.id
LEFT JOIN b_seat s2 ON c1.defseat_id = s2.id
WHERE a.id = @id
GROUP BY d1.style_id,d1.color_id,s1.seatid,s2.seatid;
--发货地库存
IF OBJECT_ID('tempdb..#temp_set_stock')<>0 DROP TABLE #temp_set_stock
SELECT b.clothing_id,c.k_num,c.p_num,c.zt_num
INTO #temp_set_stock
FROM dbo.u_sell a
INNER JOIN dbo.u_sellsub b ON a.id = b.code
INNER JOIN dbo.view_b_stock c ON a.setdepot_id=c.depot_id AND b.clothing_id=c.clothing_id
WHERE a.id=@BillID;

--收货地库存
IF OBJECT_ID('tempdb..#temp_get_stock')<>0 DROP TABLE #temp_get_stock
SELECT b.clothing_id,c.k_num,c.p_num,c.zt_num
INTO #temp_get_stock
FROM dbo.u_sell a
INNER JOIN dbo.u_sellsub b ON a.id = b.code
INNER JOIN dbo.view_b_stock c ON a.depot_id=c.depot_id AND b.clothing_id=c.clothing_id
WHERE a.id=@BillID;

WITH sub AS 
(
	SELECT a.clothing_id,SUM(a.nums) AS nums,SUM(d_nums) AS d_nums
	FROM (
		SELECT b.clothing_id,b.nums,CAST(0 AS INT) AS d_nums
		FROM dbo.u_sell AS a
		INNER JOIN dbo.u_sellsub AS b ON a.id=b.code
		WHERE a.id=@BillID
		UNION ALL
		SELECT b.clothing_id,CAST(0 AS INT) AS nums,b.nums AS d_nums
		FROM dbo.u_tmbox a
		INNER JOIN u_tmboxsub b ON a.id=b.code 
		WHERE a.cz_id=@BillID
	) AS a
	GROUP BY a.clothing_id
)
SELECT  ROW_NUMBER() OVER(ORDER BY {0}) AS xuhao,cc.styleid+dd.colorid+ee.sizeid AS 款号,
        cc.styleid AS 款式编号,
        cc.s_name AS 款式名称,
        cc.helpid AS 助记码,
        dd.colorid AS 颜色编号,
        dd.colorname AS 颜色名称,
        '[' + dd.colorid + '] '+dd.colorname AS 颜色,
        ee.sizeid AS 尺码,
        cc.x_price AS 现价,
        aa.nums AS 捡货数量,
        aa.nums*cc.x_price AS 捡货金额,
        aa.d_nums AS 装箱数量,
        aa.nums-aa.d_nums AS 差异数量,
        (aa.nums-aa.d_nums)*cc.x_price AS 差异金额,
        h.k_num AS 发货地目前库存,
        h.p_num AS 发货地可配库存,
        h.zt_num AS 发货地在途库存,
        i.k_num AS 收货地目前库存,
        i.p_num AS 收货地可配库存,
        i.zt_num AS 收货地在途库存,
        sp.s_name as 款式供应商,
        g.seatid AS 仓位,
        g.defseatid AS 默认仓位
INTO {1}
FROM sub AS aa 
LEFT JOIN dbo.b_clothing zz ON zz.id = aa.clothing_id
LEFT JOIN dbo.b_style cc ON zz.style_id=cc.id
LEFT JOIN dbo.b_color dd ON zz.color_id=dd.id
LEFT JOIN dbo.b_size ee ON zz.size_id=ee.id
LEFT JOIN dbo.b_supplier sp ON cc.supplier_id = sp.id
LEFT JOIN (
    SELECT a.style_id,a.color_id,MAX(a.defseatid) AS defseatid,
    STUFF((SELECT ',' + seatid FROM #temp_seat t1 WHERE t1.style_id = a.style_id AND t1.color_id = a.color_id for xml path('')),1,1,'') AS seatid
    FROM #temp_seat as a 
    GROUP BY a.style_id,a.color_id
) g ON g.style_id=cc.id and g.color_id=dd.id
LEFT JOIN #temp_set_stock h ON h.clothing_id=aa.clothing_id
LEFT JOIN #temp_get_stock i ON i.clothing_id=aa.clothing_id
WHERE ISNULL(aa.nums-aa.d_nums,0) <> 0
ORDER BY {0};

create clustered index idx_xuhao on {1}(xuhao)";

            // order takes the place of {0} and sub_table the place of {1}. The script has no other
            // braces, so string.Format leaves the rest of it as written.
            db.Execute(string.Format(sql, order, sub_table), new { id = id });

            // Only header totals change here: jcsums when cost is hidden, and jpsums when price is
            // hidden.
            if (!byviewcost)
            {
                db.Update(main_table, new
                {
                    jcsums = 0
                });
            }
            if (!byviewpirce)
            {
                db.Update(main_table, new
                {
                    jpsums = 0
                });
            }
        }
    }
}
