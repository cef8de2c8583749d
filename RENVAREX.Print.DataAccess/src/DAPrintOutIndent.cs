/*
 * Builds the tables that a printed u_outindent bill is rendered from. Each public method writes
 * one header row for the bill into main_table and then the bill's lines into sub_table. The
 * size-group layouts also write a heading table into size_table. Table names are spliced into each
 * script's {0} with string.Format, and the bill id is passed as @id. Private helpers return the
 * shared header SQL and the opening part of the line SQL, and the public methods append a
 * layout-specific pivot that spreads quantities over numbered size columns. When byviewcost or
 * byviewpirce is false, cost or price columns in the finished tables are then zeroed.
 */
using System.Linq;
using Cloud.Public;
using System.Data.SqlClient ;
using Cloud.Public.Entity ; 
using Cloud.Public.BusinessLogic ; 

namespace RENVAREX.Print.DataAccess
{
    /// <summary>
    /// Holds no fields, so each call depends only on the DbBase and arguments it is handed, and one
    /// instance can serve any number of bills.
    /// </summary>
    public class DAPrintOutIndent
    {
        #region
        private string GetPrintOutIndentMainSql(string company)
        {
            #region
            // The CTE sums yfsums minus yssums over the settling merchant's account rows: 期初余额
            // covers rows dated before the bill's sure_date, and 期末余额 covers all rows. 本期余额 is
            // 期初余额 less spsums, so 1000 with spsums 300 gives 700. The LEFT JOIN leaves the
            // balances NULL when the merchant has no account rows. The INNER JOINs to both depots,
            // the merchant and f mean a bill without u_outindentsub lines writes no header row. f
            // totals the bill's quantities and the quantities times x_price and s_price.
            string strSql = @"WITH sub AS
(
	SELECT a.id,ISNULL(SUM(CASE WHEN d.sure_date<a.sure_date THEN ISNULL(d.yfsums,0) - ISNULL(d.yssums,0) END),0) AS 期初余额
		   ,ISNULL(SUM(ISNULL(d.yfsums,0) - ISNULL(d.yssums,0)),0) AS 期末余额 
	FROM u_outindent a
	INNER JOIN view_merchant_account_data d ON d.merchant_id=a.setmerchant_id
	WHERE a.id=@id
	GROUP BY a.id
)
SELECT  @company AS company,a.* ,
        b.depotid AS setdepotid ,
        b.s_name AS setdepot_name ,
        c.depotid ,
        c.s_name AS depot_name,
        c.st_container_type,
        e.st_fax,
        b.st_add,b.st_lx_name,b.st_phone,d.期初余额,d.期初余额-a.spsums AS 本期余额,d.期末余额,dbo.fn_getformatmoney(a.spsums) as 大写总额,
        f.sub_znums,f.sub_xpsums,f.sub_spsums
INTO {0}
FROM dbo.u_outindent a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
left JOIN sub d ON d.id=a.id
INNER JOIN dbo.b_merchant e ON b.merchant_id = e.id
INNER JOIN (
    SELECT t1.code,
            SUM(t1.nums) AS sub_znums,
            SUM(t1.x_price * t1.nums) AS sub_xpsums,
            SUM(t1.s_price * t1.nums) AS sub_spsums
    FROM dbo.u_outindentsub AS t1 
    GROUP BY t1.code
) AS f ON f.code = a.id
WHERE a.id = @id";
            #endregion

            return strSql;
        }

        private string GetPrintOutIndentMainSql2(string company ,string box_id)
        {
            #region
            // Because the WHERE clause tests box.id, a header row is written only when a u_tmbox
            // row has this bill as cz_id and @box_id as id. This header has no st_container_type
            // column, unlike the whole-bill header.
            string strSql = @"WITH sub AS
(
	SELECT a.id,ISNULL(SUM(CASE WHEN d.sure_date<a.sure_date THEN ISNULL(d.yfsums,0) - ISNULL(d.yssums,0) END),0) AS 期初余额
		   ,ISNULL(SUM(ISNULL(d.yfsums,0) - ISNULL(d.yssums,0)),0) AS 期末余额 
	FROM u_outindent a
	INNER JOIN view_merchant_account_data d ON d.merchant_id=a.setmerchant_id
	WHERE a.id=@id
	GROUP BY a.id
)
SELECT  @company AS company,a.* ,
        b.depotid AS setdepotid ,
        b.s_name AS setdepot_name ,
        box.sellbox,
        box.code as boxcode,
        c.depotid ,
        c.s_name AS depot_name,
        e.st_fax,
        b.st_add,b.st_lx_name,b.st_phone,d.期初余额,d.期初余额-a.spsums AS 本期余额,d.期末余额,dbo.fn_getformatmoney(a.spsums) as 大写总额,
        (SELECT SUM(t1.znums) FROM u_tmbox t1 WHERE t1.id=@box_id) AS sub_znums
into {0}
FROM    dbo.u_outindent a
       INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
       INNER JOIN dbo.b_depot c ON a.depot_id = c.id
       left JOIN sub d ON d.id=a.id
       INNER JOIN dbo.b_merchant e ON b.merchant_id = e.id
       LEFT JOIN u_tmbox box on box.cz_id=a.id
where a.id=@id and box.id=@box_id";
            #endregion

            return strSql;
        }

        /// <summary>
        /// Returns the first half of a line batch. It leaves #TempSize and #Temp1 behind for the
        /// SELECT each caller appends, so the two strings must run together in one Execute call.
        /// </summary>
        private string GetPrintOutIndentSubSql()
        {
            #region
            // #TempSize numbers the distinct sizes on the bill's lines from 1 with ORDER BY
            // showorder. A line's KeyID is that number, or 11 when its size finds no #TempSize
            // row. #temp_seat gathers each style and colour's seats in the bill's depot. The STUFF
            // ... FOR XML PATH subquery joins them into one comma list such as A1,B2, with STUFF
            // removing the leading comma. Amount columns are nums times each unit price, and lines
            // with zero or NULL nums are left out.
            string strSql = @"IF OBJECT_ID('tempdb..#TempSize')<>0 DROP TABLE #TempSize;	   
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
	FROM dbo.u_outindentsub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	WHERE a.code = @BillID
	GROUP BY b.size_id
) AS b ON sub.id =  b.size_id
ORDER BY sub.showorder

IF OBJECT_ID('tempdb..#temp_seat')<>0 DROP TABLE #temp_seat
select d1.style_id,d1.color_id,d2.seatid 
INTO #temp_seat
from u_outindent a
left join u_outindentsub b on a.id = b.code
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.depot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
where a.id = @BillID
group by d1.style_id,d1.color_id,d2.seatid 

SELECT  b.styleid AS 款式编号,
        b.s_name AS 款式名称,
        b.helpid AS 助记码,
        c.colorid as 颜色编号,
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
FROM    dbo.u_outindentsub a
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
            #endregion
            return strSql;
        }

        private string GetPrintOutIndentSubSql2()
        {
            #region
            // m is joined on clothing_id alone, and m.code=@box_id is tested in WHERE. A bill line
            // with no row in that box is therefore dropped, and each matching box row gives its
            // own #Temp1 row.
            string strSql = @"IF OBJECT_ID('tempdb..#TempSize')<>0 DROP TABLE #TempSize;	   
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
	FROM dbo.u_outindentsub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
    left JOIN u_tmboxsub m on m.clothing_id=a.clothing_id
	WHERE a.code = @BillID and m.code=@box_id
	GROUP BY b.size_id
) AS b ON sub.id =  b.size_id
ORDER BY sub.showorder

IF OBJECT_ID('tempdb..#temp_seat')<>0 DROP TABLE #temp_seat
select d1.style_id,d1.color_id,d2.seatid 
INTO #temp_seat
from u_outindent a
left join u_outindentsub b on a.id = b.code
left join u_tmboxsub m on m.clothing_id=b.clothing_id
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.depot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
where a.id = @BillID and m.code=@box_id
group by d1.style_id,d1.color_id,d2.seatid 

SELECT  b.styleid AS 款式编号,
        b.s_name AS 款式名称,
        b.helpid AS 助记码,
        c.colorid as 颜色编号,
        c.colorname AS 颜色名称,
        '[' + c.colorid + '] '+c.colorname AS 颜色,
        d.sizeid AS 尺码,
        m.get_nums AS 数量,
        a.j_cost AS 成本价,
        a.j_price AS 原价,
        a.x_price  AS 现价,
        a.discount  AS 折扣,
        a.s_price  AS 结算价,
        m.get_nums*a.j_cost AS 成本金额,
        m.get_nums*a.j_price AS 原价金额,
        m.get_nums*a.x_price AS 现价金额,
        m.get_nums*a.s_price AS 结算金额,
        a.comment AS 备注,    
        g.seatid AS 仓位,
        CASE WHEN e.KeyID IS NOT NULL THEN e.KeyID ELSE 11 END AS KeyID
INTO #Temp1
FROM    dbo.u_outindentsub a
        left JOIN u_tmboxsub m on m.clothing_id=a.clothing_id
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
WHERE ISNULL(a.nums,0)!=0 AND a.code=@BillID and m.code=@box_id";
            #endregion

            return strSql;
        }
        #endregion

        #region 七码批发
        /// <summary>
        /// Seven-column size layout. It writes the bill header, then one row per style, colour,
        /// price set and seat list, with quantities spread over size1 to size7 by each line's
        /// KeyID.
        /// </summary>
        public void GetPrintOutIndentSevenSizeTable(DbBase db, string main_table, string sub_table, string id, string company,
            bool byviewcost, bool byviewpirce)
        {
            #region
            string strSql = GetPrintOutIndentMainSql(company);

            // SELECT ... INTO creates main_table, so that name must not exist yet. The id and
            // company properties bind to @id and @company by name.
            db.Execute(string.Format(strSql, main_table), new { id = id, company = company });

            // The SELECT appended below reads #TempSize and #Temp1 from this script, so both must
            // stay in the same Execute call.
            strSql = GetPrintOutIndentSubSql();

            #region
            // size1 to size6 use ELSE null so an empty size prints blank rather than 0, while
            // size7 uses ELSE 0 so the subtraction stays numeric. size7 is the total less size1 to
            // size6. It collects KeyID 7, any later position and the fallback 11: a total of 20
            // with 15 in size1 to size6 gives size7 = 5. The headings 尺码1 to 尺码7 come from
            // #TempSize, so every row carries the same bill-wide headings. xuhao orders rows by
            // seat list and then style, and the clustered index is built on it.
            strSql += @"
SELECT  ROW_NUMBER() OVER(ORDER BY A.仓位,A.款式编号) AS xuhao,A.款式编号, A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价, A.原价,A.现价,A.折扣,A.结算价,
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
GROUP BY A.款式编号, A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价, A.原价,A.现价,A.折扣,A.结算价,A.仓位
ORDER BY A.仓位,A.款式编号
create clustered index idx_xuhao on {0}(xuhao)";
            #endregion

            // Only @id is bound, because the line SQL refers to no other parameter.
            db.Execute(string.Format(strSql, sub_table), new { id = id });

            // Runs after both tables exist because it rewrites their columns. Without cost rights,
            // the header's mjsums and the lines' 成本价 and 成本金额 become 0.
            if (!byviewcost)
            {
                db.Update(main_table, new { mjsums = 0 }, null);
                db.Update(sub_table, new { 成本价 = 0, 成本金额 = 0 }, null);
            }

            // Without price rights, the unit prices and the line amount columns 原价金额, 现价金额
            // and 结算金额 are zeroed.
            if (!byviewpirce)
            {
                db.Update(main_table, new { mpsums = 0 }, null);
                db.Update(sub_table, new { 原价 = 0, 现价 = 0, 结算价 = 0, 原价金额 = 0, 现价金额 = 0, 结算金额 = 0 }, null);
            }
            #endregion
        }

        /// <summary>
        /// Ten-column version of the seven-column layout. The headings run 尺码1 to 尺码10, size1 to
        /// size9 come from KeyID, and size10 is the remainder.
        /// </summary>
        public void GetPrintOutIndentTenSizeTable(DbBase db, string main_table, string sub_table, string id, string company,
            bool byviewcost, bool byviewpirce)
        {
            #region
            // Builds the same header as the seven-column layout, into main_table.
            string strSql = GetPrintOutIndentMainSql(company);

            db.Execute(string.Format(strSql, main_table), new { id = id, company = company });

            strSql = GetPrintOutIndentSubSql();

            #region
            // The fallback KeyID for unmatched sizes is 11, so those lines land in size10 here, as
            // do positions past ten. For example, twelve sizes on a bill put positions 10, 11 and
            // 12 into size10, while only 尺码10 gets a heading.
            strSql += @"
SELECT  ROW_NUMBER() OVER(ORDER BY A.仓位,A.款式编号) AS xuhao,A.款式编号, A.款式名称,A.助记码,A.颜色编号,A.颜色名称, A.颜色,A.成本价, A.原价,A.现价,A.折扣,A.结算价,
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
GROUP BY A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,A.仓位
ORDER BY A.仓位,A.款式编号

create clustered index idx_xuhao on {0}(xuhao)";
            #endregion

            // SELECT ... INTO creates sub_table, so the name must be new for this call, just as
            // main_table was.
            db.Execute(string.Format(strSql, sub_table), new { id = id });

            // Cost zeroing touches the header's mjsums and the lines' 成本价 and 成本金额, the same
            // columns as in the seven-column layout.
            if (!byviewcost)
            {
                db.Update(main_table, new { mjsums = 0 }, null);
                db.Update(sub_table, new { 成本价 = 0, 成本金额 = 0 }, null);
            }

            // Price zeroing clears mpsums in the header and every unit price and amount column in
            // the lines.
            if (!byviewpirce)
            {
                db.Update(main_table, new { mpsums = 0 }, null);
                db.Update(sub_table, new { 原价 = 0, 现价 = 0, 结算价 = 0, 原价金额 = 0, 现价金额 = 0, 结算金额 = 0 }, null);
            }
            #endregion
        }

        public void GetPrintOutIndentTenSizeTable2(DbBase db, string main_table, string sub_table, string id,string box_id, string company, bool byviewcost, bool byviewpirce)
        {
            #region
            string strSql = GetPrintOutIndentMainSql2(company,box_id);

            // The header script reads @box_id both in its WHERE clause and in the sub_znums
            // subquery.
            db.Execute(string.Format(strSql, main_table), new { id = id, box_id = box_id, company = company });

            // The box line SQL limits #TempSize to sizes present in the box, so the heading
            // positions can differ from the whole-bill layout for the same bill.
            strSql = GetPrintOutIndentSubSql2();

            #region
            // Same pivot as the whole-bill ten-column layout. Because #Temp1 quantities here are
            // the box's get_nums, 小计 and the amount columns describe the box contents rather than
            // the whole bill.
            strSql += @"
SELECT  ROW_NUMBER() OVER(ORDER BY A.仓位,A.款式编号) AS xuhao,A.款式编号, A.款式名称,A.助记码,A.颜色编号,A.颜色名称, A.颜色,A.成本价, A.原价,A.现价,A.折扣,A.结算价,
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
GROUP BY A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,A.仓位
ORDER BY A.仓位,A.款式编号

create clustered index idx_xuhao on {0}(xuhao)";
            #endregion

            // Both @id and @box_id are bound, since the line script filters on the bill and on the
            // box.
            db.Execute(string.Format(strSql, sub_table), new { id = id, box_id = box_id });

            // Cost and price zeroing follow the same rules as the whole-bill layouts and run only
            // after both tables are written.
            if (!byviewcost)
            {
                db.Update(main_table, new { mjsums = 0 }, null);
                db.Update(sub_table, new { 成本价 = 0, 成本金额 = 0 }, null);
            }

            if (!byviewpirce)
            {
                db.Update(main_table, new { mpsums = 0 }, null);
                db.Update(sub_table, new { 原价 = 0, 现价 = 0, 结算价 = 0, 原价金额 = 0, 现价金额 = 0, 结算金额 = 0 }, null);
            }
            #endregion
        }
        #endregion

        #region 按款不依尺色码
        /// <summary>
        /// Layout by each style's report size group. size_table gets one heading row per group.
        /// sub_table gets one row per style, colour, discount and settlement price, with quantities
        /// under Size1 to Size7 by the size's position within its group.
        /// </summary>
        public void GetPrintOutIndentRisesSevenSizeTable(DbBase db,string main_table, string size_table, string sub_table, string id, string company,
            bool byviewcost, bool byviewpirce)
        {
            #region
            string strSql = GetPrintOutIndentMainSql(company);

            // Writes the shared header before the size and line tables; the three tables are built
            // independently from the same @id.
            db.Execute(string.Format(strSql, main_table), new { id = id, company = company });

            // The heading script takes the groups of the styles listed in u_outindentstyle for the
            // bill. It numbers each group's sizes Size1, Size2 and so on by showorder, deletes
            // positions past seven, trims the size codes and pivots MAX(SizeId) into one row per
            // SType. A group with five sizes gets Size6 and Size7 as NULL.
            strSql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_outindent a
	INNER JOIN u_outindentstyle b ON a.id=b.code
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

            // SELECT ... INTO creates size_table here, so it must be a fresh name, like the other
            // two tables.
            db.Execute(string.Format(strSql, size_table), new { id = id });

            #region
            // Positions past seven are numbered Size7, so a line whose size is past the first seven
            // of its style's report group counts in Size7, the total and the amounts. The INNER
            // JOIN to #Temp drops lines whose style has no rptsizegrp_id match.
            strSql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_outindent a
	INNER JOIN u_outindentstyle b ON a.id=b.code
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
from u_outindent a
left join u_outindentsub b on a.id = b.code
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.depot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
where a.id = @id
group by d1.style_id,d1.color_id,d2.seatid

SELECT d.styleid,d.s_name,d.helpid,e.colorid,e.colorname,d.j_cost,d.j_price,d.x_price,b.discount,b.s_price,b.nums,g.KeyId,i.seatid
INTO #Temp1
FROM dbo.u_outindentsub b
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
SELECT ROW_NUMBER() OVER(ORDER BY styleid,colorid) AS xuhao,a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额,Size1,Size2,Size3,Size4,Size5,Size6,total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)) AS Size7,total AS 小计,a.seatid
into {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6)) AS A 
ORDER BY styleid,colorid

create clustered index idx_xuhao on {0}(xuhao)";
            #endregion

            // This script rebuilds #Temp keyed on b_size.id instead of the size code, so lines can
            // be matched through c.size_id. The leading DROP clears any #Temp still open on the
            // connection. Cost and list prices come from b_style, while discount and settlement
            // price come from the line. Size7 is the total less Size1 to Size6: a total of 12 with
            // 10 pivoted gives 2.
            db.Execute(string.Format(strSql, sub_table), new { id = id });

            // The cost column in this table is named 成本, not 成本价 as in the per-size layouts, so
            // the update names 成本 to match.
            if (!byviewcost)
            {
                db.Update(main_table, new { mjsums = 0 }, null);
                db.Update(sub_table, new { 成本 = 0, 成本金额 = 0 }, null);
            }

            // Price zeroing clears the same header and line columns as in the per-size layouts.
            if (!byviewpirce)
            {
                db.Update(main_table, new { mpsums = 0 }, null);
                db.Update(sub_table, new { 原价 = 0, 现价 = 0, 结算价 = 0, 原价金额 = 0, 现价金额 = 0, 结算金额 = 0 }, null);
            }
            #endregion
        }

        /// <summary>
        /// Same as the seven-column group layout, with positions up to ten. Size10 is the total
        /// minus Size1 to Size9. Because positions past ten are numbered Size10 before the join,
        /// Size10 holds position 10 and every later one.
        /// </summary>
        public void GetPrintOutIndentRisesTenSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company,
            bool byviewcost, bool byviewpirce)
        {
            #region
            string strSql = GetPrintOutIndentMainSql(company);

            // Writes the shared header into main_table before the group-based tables are built.
            db.Execute(string.Format(strSql, main_table), new { id = id, company = company });

            #region
            // Same heading script as the seven-column group layout, with the cut made at ten.
            // Positions past ten are deleted here, so size_table has no heading for them even
            // though their quantities still appear in the line table.
            strSql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_outindent a
	INNER JOIN u_outindentstyle b ON a.id=b.code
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
            #endregion

            // Only @id is referenced by the heading script, and SELECT ... INTO creates
            // size_table.
            db.Execute(string.Format(strSql, size_table), new { id = id });

            #region
            // Totals per style, colour, discount and settlement price (jcsums, jpsums, xpsums,
            // spsums, total) are joined onto every line before the PIVOT. That way each pivoted row
            // carries its own amounts, and Size10 can be derived as total minus the pivoted
            // slots. For example, a total of 30 with 26 in Size1 to Size9 gives Size10 = 4.
            strSql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_outindent a
	INNER JOIN u_outindentstyle b ON a.id=b.code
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
from u_outindent a
left join u_outindentsub b on a.id = b.code
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.depot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
where a.id = @id
group by d1.style_id,d1.color_id,d2.seatid

SELECT d.styleid,d.s_name,d.helpid,e.colorid,e.colorname,d.j_cost, d.j_price,d.x_price,b.discount,b.s_price,b.nums,g.KeyId,i.seatid
INTO #Temp1
FROM dbo.u_outindentsub b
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
SELECT ROW_NUMBER() OVER(ORDER BY styleid,colorid) AS xuhao,a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额,Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)+ISNULL(Size7,0)+ISNULL(Size8,0)+ISNULL(Size9,0)) AS Size10,total AS 小计,seatid
into {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9)) AS A 
ORDER BY styleid,colorid

create clustered index idx_xuhao on {0}(xuhao)";
            #endregion

            // The NULL-aware matches on discount and s_price let lines with NULL in those columns
            // still find their totals in the INNER JOIN. A plain equality would drop them, because
            // NULL never equals NULL.
            db.Execute(string.Format(strSql, sub_table), new { id = id });

            // Zeroes 成本 and 成本金额, the cost columns this group layout produces, along with the
            // header's mjsums.
            if (!byviewcost)
            {
                db.Update(main_table, new { mjsums = 0 }, null);
                db.Update(sub_table, new { 成本 = 0, 成本金额 = 0 }, null);
            }

            // Price zeroing clears the header's mpsums and every price and amount column in the
            // line table.
            if (!byviewpirce)
            {
                db.Update(main_table, new { mpsums = 0 }, null);
                db.Update(sub_table, new { 原价 = 0, 现价 = 0, 结算价 = 0, 原价金额 = 0, 现价金额 = 0, 结算金额 = 0 }, null);
            }
            #endregion
        }

        /// <summary>
        /// Fifteen-column group layout. Positions past 15 count in Size15. Size1 to Size14 are
        /// pivoted, and Size15 is the total minus those fourteen.
        /// </summary>
        public void GetPrintOutIndentRisesTenFiveSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company,
            bool byviewcost, bool byviewpirce)
        {
            #region
            // Fifteen-column group layout; the header step is identical to the other group
            // layouts.
            string strSql = GetPrintOutIndentMainSql(company);

            db.Execute(string.Format(strSql, main_table), new { id = id, company = company });

            #region
            // The heading script keeps positions up to fifteen and deletes the rest. Trimming the
            // codes keeps leading and trailing spaces out of the printed headings.
            strSql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_outindent a
	INNER JOIN u_outindentstyle b ON a.id=b.code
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
            #endregion

            // Builds size_table with one row per report size group and Size1 to Size15 holding the
            // size codes.
            db.Execute(string.Format(strSql, size_table), new { id = id });

            #region
            // KeyId is VARCHAR(10), which fits Size15. The CAST of REPLACE(KeyId,'Size','') works
            // because every KeyId is built as Size followed by a ROW_NUMBER value. Size15 is the
            // total less Size1 to Size14: a total of 40 with 37 pivoted gives 3.
            strSql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_outindent a
	INNER JOIN u_outindentstyle b ON a.id=b.code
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
from u_outindent a
left join u_outindentsub b on a.id = b.code
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.depot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
where a.id = @id
group by d1.style_id,d1.color_id,d2.seatid

SELECT d.styleid,d.s_name,d.helpid,e.colorid,e.colorname,d.j_cost, d.j_price,d.x_price,b.discount,b.s_price,b.nums,g.KeyId,i.seatid
INTO #Temp1
FROM dbo.u_outindentsub b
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
SELECT ROW_NUMBER() OVER(ORDER BY styleid,colorid) AS xuhao, a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额,Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,Size10,Size11,Size12,Size13,Size14,total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)+ISNULL(Size7,0)+ISNULL(Size8,0)+ISNULL(Size9,0)+ISNULL(Size10,0)+ISNULL(Size11,0)+ISNULL(Size12,0)+ISNULL(Size13,0)+ISNULL(Size14,0)) AS Size15,total AS 小计,a.seatid
into {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,Size10,Size11,Size12,Size13,Size14)) AS A 
ORDER BY styleid,colorid

create clustered index idx_xuhao on {0}(xuhao)";
            #endregion

            // Writes the pivoted lines into sub_table, ordered by style and colour, with the
            // clustered index on xuhao.
            db.Execute(string.Format(strSql, sub_table), new { id = id });

            // Cost zeroing uses the 成本 column name, as in the other group layouts.
            if (!byviewcost)
            {
                db.Update(main_table, new { mjsums = 0 }, null);
                db.Update(sub_table, new { 成本 = 0, 成本金额 = 0 }, null);
            }

            // Price zeroing runs independently of the cost step, so either flag alone can be
            // false.
            if (!byviewpirce)
            {
                db.Update(main_table, new { mpsums = 0 }, null);
                db.Update(sub_table, new { 原价 = 0, 现价 = 0, 结算价 = 0, 原价金额 = 0, 现价金额 = 0, 结算金额 = 0 }, null);
            }
            #endregion
        }
        #endregion

        #region 补发
        /// <summary>
        /// Report comparing the bill's shipped quantities with the scanned quantities recorded in
        /// u_tmtake for the bill. It writes one row for each style, colour and size whose two
        /// quantities differ.
        /// </summary>
        public void GetPrintOutIndentGetTenSizeTable(DbBase db, string main_table, string sub_table, string id, string company,
            bool byviewcost, bool byviewpirce)
        {
            #region
            string strSql = GetPrintOutIndentMainSql(company);

            // The header is the same whole-bill header as in the other layouts, including the line
            // subtotals.
            db.Execute(string.Format(strSql, main_table), new { id = id, company = company });

            #region
            // The CTE stacks bill lines as (nums, 0) and u_tmtake rows as (0, d_nums) with UNION
            // ALL, then sums per clothing_id, so an item scanned but not on the bill still
            // appears. CAST(0 AS INT) sets the d_nums column type from the first branch. 差异数量 is
            // nums minus d_nums: 5 shipped and 3 scanned gives 2, and 4 scanned of an unlisted
            // item gives -4. Rows with a difference of 0 or NULL are dropped. 款号 joins the style,
            // colour and size codes.
            strSql = @"DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

IF OBJECT_ID('tempdb..#temp_seat')<>0 DROP TABLE #temp_seat
select a.id,d1.style_id,d1.color_id,d2.seatid 
INTO #temp_seat
from dbo.u_outindent a
left join dbo.u_outindentsub b on a.id = b.code
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.depot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
WHERE a.id=@BillID
group by a.id,d1.style_id,d1.color_id,d2.seatid;

WITH sub AS 
(
	SELECT tb.clothing_id,SUM(nums) AS nums,SUM(tb.d_nums) AS d_nums
	FROM 
	(
		SELECT a.clothing_id,a.nums,CAST(0 AS INT) AS d_nums
		FROM dbo.u_outindentsub a 
        WHERE a.code=@BillID
		UNION ALL
		SELECT t1.clothing_id,0,t1.d_nums
		FROM dbo.u_tmtake t1
		WHERE t1.code =@BillID 
	) tb GROUP BY tb.clothing_id
)
SELECT  cc.styleid+dd.colorid+ee.sizeid AS 款号,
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
WHERE ISNULL(aa.nums-aa.d_nums,0) <> 0
ORDER BY cc.styleid,dd.colorid,ee.showorder,ee.sizeid;";
            #endregion

            // Only @id is bound; the script copies it into @BillID at the top and filters both
            // sources by that value.
            db.Execute(string.Format(strSql, sub_table), new { id = id });


            // The header totals are zeroed here, and 现价 as well without price rights. The report
            // table holds 现价 but no cost column.
            if (!byviewcost)
            {
                // Only the header's mjsums is zeroed, because this report table has no cost column
                // to clear.
                db.Update(main_table, new { mjsums = 0 }, null);
            }

            if (!byviewpirce)
            {
                // Without price rights, the header's mpsums and the 现价 column taken from b_style
                // are zeroed.
                db.Update(main_table, new { mpsums = 0 }, null);
                db.Update(sub_table, new { 现价 = 0 }, null);
            }
            #endregion
        }
        #endregion
    }
}
