/*
 * Builds the print tables for one box bill, the u_tmbox row whose id is passed in, as two result
 * tables whose names the caller supplies. Each method first runs a SELECT INTO for the header
 * table (main_table) and then a T-SQL batch for the detail table (sub_table). That batch ranks the
 * box's sizes into #TempSize, gathers its nonzero lines into #Temp1, and writes either a
 * size-pivoted grid or flat lines. The last step clears price columns when byviewpirce is false,
 * so it must run after the tables exist. Because SELECT INTO creates its target, neither table
 * name may already exist.
 */
using Cloud.Public;
using Cloud.Public.Entity;
namespace RENVAREX.Print.DataAccess
{
	/// <summary>
	/// 条码单打印
	/// </summary>
	public partial class DAPrintTmBox
	{
		/// <summary>
		/// 尺码表
		/// </summary>
		public void GetPrintInventoryTenFiveSizeTable(DbBase db,string main_table,string sub_table,string id,string company,bool byviewcost,bool byviewpirce)
		{
			#region sqlmain
			// Header columns shared by both shipping branches; the string ends with a comma so the
			// branch text appended next continues the same select list. sub_znums sums every
			// u_tmboxsub quantity for the box, zero lines included, while znums is the stored
			// header value, so the two can differ.
			string sqlmain = @"SELECT  @company AS company,a.[id] ,a.[states] ,a.[code] as tm_code,b.code as pf_code,a.[bill] ,sellbox,a.[cz_id] ,a.[znums] ,a.[comment] ,a.[chk_sure] ,a.[chk_date] ,a.[chk_user] ,a.[chk_name] ,a.[sure] ,a.[sure_date] ,a.[sure_user] ,a.[sure_name] ,a.[cr_date] ,a.[cr_name] ,a.[update_name] ,a.[update_date] ,c.depotid AS depotid ,c.s_name AS depot_name,c.st_container_type,
	e.prn_name,e.prn_date,e.prn_count,b.comment as sell_comment,(SELECT SUM(t1.nums) FROM u_tmboxsub t1 WHERE t1.code=a.id) AS sub_znums,";
			#endregion
			// Picks the shipping source by checking for a u_logistics row whose code is the id of
			// the u_inventory bill that the box's cz_id points to. If no such row exists, or the
			// box has no inventory bill, the depot-based fallback is used.
			if (db.ExistsSql(@"SELECT TOP 1 1 
FROM dbo.u_tmbox a
INNER JOIN dbo.u_inventory b ON a.cz_id=b.id 
INNER JOIN dbo.u_logistics c ON b.id=c.code 
WHERE a.id=@id",new { id }))
			{
				// Logistics branch: courier, sender, receiver and freight columns come straight
				// from u_logistics. The join is LEFT, but the check above has already found a row,
				// so these columns are filled when the header row exists.
				sqlmain += @"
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
f.exp_extra AS 运费
INTO {0}
FROM dbo.u_tmbox a
INNER JOIN dbo.u_inventory b ON a.cz_id=b.id
INNER JOIN dbo.b_depot c ON b.depot_id = c.id
LEFT JOIN dbo.s_print_info e ON a.id = e.code
LEFT JOIN dbo.u_logistics f ON b.id=f.code
WHERE a.id=@id";
			}
			else
			{
				// Fallback branch: sender and freight columns are empty strings, and the receiver
				// comes from the bill's depot. 收件公司 takes f_name unless it is NULL or empty, then
				// s_name; for example, f_name '' and s_name 'A' gives 'A'. Both branches
				// inner-join b_depot, so a bill without a depot yields an empty header table.
				sqlmain += @"
'' AS 寄件日期,
'' AS 快递公司,
'' AS 快递单号,
'' AS 快递备注,
'' AS 寄件公司,
'' AS 寄件人,
'' AS 寄件省份,
'' AS 寄件电话,
'' AS 寄件地址,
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
FROM dbo.u_tmbox a
INNER JOIN dbo.u_inventory b ON a.cz_id=b.id
INNER JOIN dbo.b_depot c ON b.depot_id = c.id
LEFT JOIN dbo.s_print_info e ON a.id = e.code
WHERE a.id=@id";
			}
			// The table name is put into the SQL text with string.Format and is not a parameter;
			// only id and company are bound. A null company becomes an empty string, so the
			// company column is never NULL.
			db.Execute(string.Format(sqlmain,main_table),new { id, company = company ?? "" });

			#region sqlsub
			// Detail batch. It drops leftover temp tables from an earlier run on the same
			// connection and numbers the distinct sizes used in the box with an IDENTITY KeyID in
			// b_size showorder order, so sizes with showorder 1, 2 and 3 get KeyID 1, 2 and 3.
			// #Temp1 takes only lines with a nonzero, non-NULL quantity. A line whose size is not
			// found in #TempSize gets KeyID 11. The lines are then grouped by style code, style
			// name and color. size1 to size14 hold each KeyID's quantity, and NULL stands for a
			// size with none. size15 is the group total minus slots 1 to 14, so it gathers KeyID
			// 15 and above: quantities 2 and 3 at KeyIDs 15 and 16 give 5, and it is 0 when there
			// are none. 原价 and 现价 come from the style, 结算价 from the matching inventory line. Each
			// amount is the sum of quantity times price. system_xuhao numbers the groups by style
			// and color, and the clustered index is built on it.
			string sqlsub = @"
IF OBJECT_ID('tempdb..#TempSize')<>0 DROP TABLE #TempSize;	   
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
	FROM dbo.u_tmboxsub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	WHERE a.code = @BillID
	GROUP BY b.size_id
) AS b ON sub.id =  b.size_id
ORDER BY sub.showorder

SELECT  e.styleid AS 款式编号,
        e.s_name AS 款式名称,
        e.helpid AS 助记码,
        e.st_weight AS 克重,
        f.colorid AS 颜色编号,
        f.colorname AS 颜色名称,
        '[' + f.colorid + '] ' + f.colorname AS 颜色,
        g.sizeid AS 尺码,
        b.nums AS 数量,
        e.j_price AS 原价,
        e.x_price AS 现价,
        c.s_price AS 结算价,
        b.comment AS 备注,    
        CASE WHEN h.KeyID IS NOT NULL THEN h.KeyID ELSE 11 END AS KeyID
INTO #Temp1
FROM dbo.u_tmbox a	
     INNER JOIN u_tmboxsub b ON a.id=b.code
	 LEFT JOIN dbo.u_inventorysub c ON c.code=a.cz_id and c.clothing_id=b.clothing_id
     LEFT JOIN b_clothing d on b.clothing_id=d.id
     LEFT JOIN dbo.b_style e ON d.style_id = e.id
     LEFT JOIN dbo.b_color f ON d.color_id = f.id
     LEFT JOIN dbo.b_size g ON d.size_id = g.id
     LEFT JOIN dbo.#TempSize AS h ON h.sizeid = g.sizeid
WHERE ISNULL(b.nums,0)!=0 AND a.id=@BillID

SELECT row_number() over(order BY A.款式编号,A.款式名称,A.颜色) as system_xuhao
,A.款式编号,A.款式名称,MAX(A.助记码) AS 助记码,MAX(A.克重) AS 克重, A.颜色,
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
-SUM(CASE WHEN KeyID = 14 THEN A.数量 ELSE 0 END) AS size15,
SUM(A.数量) AS 小计,MAX(A.原价) AS 原价,MAX(A.现价) AS 现价,MAX(A.结算价) AS 结算价,SUM(A.数量*A.原价) AS 原价金额,SUM(A.数量*A.现价) AS 现价金额,SUM(A.数量*A.结算价) AS 结算金额
INTO {0}
FROM #Temp1 AS A
GROUP BY A.款式编号,A.款式名称,A.颜色
order BY A.款式编号,A.款式名称,A.颜色

create clustered index idx_xuhao on {0}(system_xuhao)";
			#endregion

			// Only id is bound here. @BillID and the temp tables live inside this one batch, so
			// the three SELECTs must stay in a single Execute.
			db.Execute(string.Format(sqlsub,sub_table),new { id });
            // Must run after the table has been created. It sets 原价, 现价 and their amounts to 0
            // in every row of sub_table (no filter is passed). 结算价 and 结算金额 are left as
            // computed.
            if (!byviewpirce)
            {
                db.Update(sub_table, new { 原价 = 0, 现价 = 0, 原价金额 = 0, 现价金额 = 0 }, null);
            }
			
		}
        /// <summary>
        /// 尺码表单层正装
        /// </summary>
        public void GetPrintInventoryOneDiomTable(DbBase db, string main_table,string sub_table, string id,string company,bool byviewcost,bool byviewpirce)
        {
            #region sqlmain
            // Same header columns as the ten-size table above, again taken from the box, its
            // u_inventory bill and that bill's depot.
            string sqlmain = @"SELECT  @company AS company,a.[id] ,a.[states] ,a.[code] as tm_code,b.code as pf_code,a.[bill] ,sellbox,a.[cz_id] ,a.[znums] ,a.[comment] ,a.[chk_sure] ,a.[chk_date] ,a.[chk_user] ,a.[chk_name] ,a.[sure] ,a.[sure_date] ,a.[sure_user] ,a.[sure_name] ,a.[cr_date] ,a.[cr_name] ,a.[update_name] ,a.[update_date] ,c.depotid AS depotid ,c.s_name AS depot_name,c.st_container_type,
	e.prn_name,e.prn_date,e.prn_count,b.comment as sell_comment,(SELECT SUM(t1.nums) FROM u_tmboxsub t1 WHERE t1.code=a.id) AS sub_znums,";
            #endregion
            // Same logistics check as the ten-size table: a u_logistics row for the inventory bill
            // behind the box.
            if (db.ExistsSql(@"SELECT TOP 1 1 
FROM dbo.u_tmbox a
INNER JOIN dbo.u_inventory b ON a.cz_id=b.id 
INNER JOIN dbo.u_logistics c ON b.id=c.code 
WHERE a.id=@id", new { id }))
            {
                // Logistics branch, identical to the ten-size table's.
                sqlmain += @"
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
f.exp_extra AS 运费
INTO {0}
FROM dbo.u_tmbox a
INNER JOIN dbo.u_inventory b ON a.cz_id=b.id
INNER JOIN dbo.b_depot c ON b.depot_id = c.id
LEFT JOIN dbo.s_print_info e ON a.id = e.code
LEFT JOIN dbo.u_logistics f ON b.id=f.code
WHERE a.id=@id";
            }
            else
            {
                // Depot fallback, identical to the ten-size table's: empty sender fields, and the
                // receiver comes from the depot with f_name preferred over s_name.
                sqlmain += @"
'' AS 寄件日期,
'' AS 快递公司,
'' AS 快递单号,
'' AS 快递备注,
'' AS 寄件公司,
'' AS 寄件人,
'' AS 寄件省份,
'' AS 寄件电话,
'' AS 寄件地址,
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
FROM dbo.u_tmbox a
INNER JOIN dbo.u_inventory b ON a.cz_id=b.id
INNER JOIN dbo.b_depot c ON b.depot_id = c.id
LEFT JOIN dbo.s_print_info e ON a.id = e.code
WHERE a.id=@id";
            }
            // Creates the header table under main_table with id and company bound, and company
            // defaults to an empty string when null.
            db.Execute(string.Format(sqlmain, main_table), new { id, company = company ?? "" });

            #region sqlsub
            // Flat layout: one row per nonzero box line, with no size pivot. system_xuhao follows
            // style, color, then the size's showorder and size id. KeyID is still computed and
            // copied by SELECT *. Here 现价 and 结算价 both come from the matching u_inventorysub line,
            // and 现价金额 and 结算金额 are precomputed per line. If no inventory line matches, those
            // prices and amounts are NULL. The ORDER BY on the INTO does not fix row order;
            // system_xuhao and its clustered index provide it.
            string sqlsub = @"
IF OBJECT_ID('tempdb..#TempSize')<>0 DROP TABLE #TempSize;	   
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
	FROM dbo.u_tmboxsub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	WHERE a.code = @BillID
	GROUP BY b.size_id
) AS b ON sub.id =  b.size_id
ORDER BY sub.showorder

SELECT  row_number() over(ORDER BY e.styleid,f.colorid,g.showorder,g.sizeid) as system_xuhao,
        e.styleid AS 款式编号,
        e.s_name AS 款式名称,
        e.helpid AS 助记码,
        e.st_weight AS 克重,
        f.colorid AS 颜色编号,
        f.colorname AS 颜色名称,
        '[' + f.colorid + '] ' + f.colorname AS 颜色,
        g.sizeid AS 尺码,
        b.nums AS 数量,
        e.j_price AS 原价,
        c.x_price AS 现价,
        c.s_price AS 结算价,
        b.nums * c.x_price AS 现价金额,
        b.nums * c.s_price AS 结算金额,
        b.comment AS 备注,    
        CASE WHEN h.KeyID IS NOT NULL THEN h.KeyID ELSE 11 END AS KeyID
INTO #Temp1
FROM dbo.u_tmbox a	
INNER JOIN dbo.u_tmboxsub b ON a.id=b.code
LEFT JOIN dbo.u_inventorysub c ON c.code=a.cz_id and c.clothing_id=b.clothing_id
LEFT JOIN dbo.b_clothing d on b.clothing_id=d.id
LEFT JOIN dbo.b_style e ON d.style_id = e.id
LEFT JOIN dbo.b_color f ON d.color_id = f.id
LEFT JOIN dbo.b_size g ON d.size_id = g.id
LEFT JOIN dbo.#TempSize AS h ON h.sizeid = g.sizeid
WHERE ISNULL(b.nums,0)!=0 AND a.id=@BillID
ORDER BY e.styleid,f.colorid,g.showorder,g.sizeid

SELECT * 
INTO {0}
FROM #Temp1

create clustered index idx_xuhao on {0}(system_xuhao)";
            #endregion

            // The batch creates sub_table from #Temp1; the temp tables are cleared again at the
            // start of the next run.
            db.Execute(string.Format(sqlsub, sub_table), new { id });
            // Zeroes 原价, 现价 and the precomputed 现价金额 on every row once the table exists.
            if (!byviewpirce)
            {
                // 结算价 and 结算金额 are not in this update, so settlement values stay visible.
                db.Update(sub_table, new { 原价 = 0, 现价 = 0, 现价金额 = 0 }, null);
            }

        }
        /// <summary>
        /// 信价10码,供应商合并行
        /// </summary>
        public void GetPrintXjTenSizeTable(DbBase db, string main_table,string sub_table, string id,string company,bool byviewcost,bool byviewpirce)
        {
            #region sqlmain
            // Header for a box whose cz_id points to a u_sell bill. It adds the bill's xpsums and
            // a second depot, setdepot, that is used as the sender in the fallback branch.
            string sqlmain = @"SELECT  @company AS company,a.[id] ,a.[states] ,a.[code] as tm_code,b.code as pf_code,a.[bill] ,sellbox,a.[cz_id] ,a.[znums] ,b.xpsums ,a.[comment] ,a.[chk_sure] ,a.[chk_date] ,a.[chk_user] ,a.[chk_name] ,a.[sure] ,a.[sure_date] ,a.[sure_user] ,a.[sure_name] ,a.[cr_date] ,a.[cr_name] ,a.[update_name] ,a.[update_date] ,c.depotid AS depotid ,c.s_name AS depot_name,c.st_container_type,d.depotid AS setdepotid ,d.s_name AS setdepot_name,
	e.prn_name,e.prn_date,e.prn_count,b.comment as sell_comment,(SELECT SUM(t1.nums) FROM u_tmboxsub t1 WHERE t1.code=a.id) AS sub_znums,";
            #endregion
            // Same check as the other methods, but against u_sell: it looks for a u_logistics row
            // coded with the sell bill's id.
            if (db.ExistsSql(@"SELECT TOP 1 1 
FROM dbo.u_tmbox a
INNER JOIN dbo.u_sell b ON a.cz_id=b.id 
INNER JOIN dbo.u_logistics c ON b.id=c.code 
WHERE a.id=@id", new { id }))
            {
                // Logistics branch. Both b_depot joins are inner, so a sell bill lacking either
                // depot_id or setdepot_id produces no header row.
                sqlmain += @"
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
f.exp_extra AS 运费
INTO {0}
FROM dbo.u_tmbox a
INNER JOIN dbo.u_sell b ON a.cz_id=b.id
INNER JOIN dbo.b_depot c ON b.depot_id = c.id
INNER JOIN dbo.b_depot d ON b.setdepot_id = d.id
LEFT JOIN dbo.s_print_info e ON a.id = e.code
LEFT JOIN dbo.u_logistics f ON b.id=f.code
WHERE a.id=@id";
            }
            else
            {
                // Fallback: sender fields come from the setdepot (d) and receiver fields from the
                // depot (c). Both company names use the same rule: f_name when it is non-empty,
                // otherwise s_name.
                sqlmain += @"
'' AS 寄件日期,
'' AS 快递公司,
'' AS 快递单号,
'' AS 快递备注,
CASE WHEN ISNULL(d.f_name,'')!='' THEN d.f_name ELSE d.s_name END AS 寄件公司,
d.st_lx_name AS 寄件人,
d.st_province AS 寄件省份,
d.st_phone AS 寄件电话,
d.st_add AS 寄件地址,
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
FROM dbo.u_tmbox a
INNER JOIN dbo.u_sell b ON a.cz_id=b.id
INNER JOIN dbo.b_depot c ON b.depot_id = c.id
INNER JOIN dbo.b_depot d ON b.setdepot_id = d.id
LEFT JOIN dbo.s_print_info e ON a.id = e.code
WHERE a.id=@id";
            }
            // Creates main_table. Its xpsums column is the one cleared at the end of this method.
            db.Execute(string.Format(sqlmain, main_table), new { id, company = company ?? "" });

            #region sqlsub
            // Ten-slot pivot grouped by supplier, style and color. The unit price is the color's
            // x_price when the color's d_type is 10, otherwise the style's: d_type 10, color price
            // 50 and 3 pieces give xpsums 150. b.nums!=0 also drops NULL quantities, because the
            // comparison is unknown. size1 to size9 hold KeyIDs 1 to 9, and size10 is the total
            // minus those slots, so it gathers KeyID 10 and above, including the fallback KeyID
            // 11. Only 尺码1 to 尺码10 labels are produced. system_xuhao orders rows by style and
            // color only.
            string sqlsub = @"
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
	FROM dbo.u_tmboxsub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	WHERE a.code = @BillID
	GROUP BY b.size_id
) AS b ON sub.id =  b.size_id
ORDER BY sub.showorder

SELECT  i.supplierid,
		i.s_name AS supplier_name,
		e.styleid,
        e.s_name AS style_name,
        e.helpid,
        e.st_weight,
        f.colorid,
        f.colorname AS color_name,
        '[' + f.colorid + '] '+f.colorname AS color,
        g.sizeid,
        b.nums,
        a.comment,
        CASE WHEN f.d_type=10 THEN f.x_price else e.x_price END AS x_price,
        b.nums*CASE WHEN f.d_type=10 THEN f.x_price else e.x_price END AS xpsums,
        CASE WHEN h.KeyID IS NOT NULL THEN h.KeyID ELSE 11 END AS KeyID
INTO #Temp1
FROM dbo.u_tmbox a
	 INNER JOIN u_tmboxsub b ON a.id=b.code
	 LEFT JOIN dbo.b_clothing d ON d.id=b.clothing_id
	 LEFT JOIN dbo.b_style e ON e.id=d.style_id	 
	 LEFT JOIN dbo.b_color f ON f.id=d.color_id
	 LEFT JOIN dbo.b_size g ON g.id=d.size_id
	 LEFT JOIN dbo.#TempSize AS h ON h.sizeid = g.sizeid
	 LEFT JOIN dbo.b_supplier i ON i.id=e.supplier_id
WHERE a.id=@BillID AND b.nums!=0

SELECT row_number() over(order by a.styleid,a.colorid) as system_xuhao
,a.supplierid AS 款式供应商编号,MAX(a.supplier_name) AS 款式供应商名称,
a.styleid AS 款式编号,MAX(a.style_name) AS 款式名称,MAX(a.helpid) AS 助记码,MAX(a.st_weight) AS 克重,
a.colorid AS 颜色编号,MAX(a.color_name) AS 颜色名称,MAX(a.color) AS 颜色,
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
SUM(CASE WHEN KeyID = 1 THEN a.nums ELSE null END) AS size1,
SUM(CASE WHEN KeyID = 2 THEN a.nums ELSE null END) AS size2,
SUM(CASE WHEN KeyID = 3 THEN a.nums ELSE null END) AS size3,
SUM(CASE WHEN KeyID = 4 THEN a.nums ELSE null END) AS size4,
SUM(CASE WHEN KeyID = 5 THEN a.nums ELSE null END) AS size5,
SUM(CASE WHEN KeyID = 6 THEN a.nums ELSE null END) AS size6,
SUM(CASE WHEN KeyID = 7 THEN a.nums ELSE null END) AS size7,
SUM(CASE WHEN KeyID = 8 THEN a.nums ELSE null END) AS size8,
SUM(CASE WHEN KeyID = 9 THEN a.nums ELSE null END) AS size9, 
SUM(A.nums)
-SUM(CASE WHEN KeyID = 1 THEN a.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 2 THEN a.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 3 THEN a.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 4 THEN a.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 5 THEN a.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 6 THEN a.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 7 THEN a.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 8 THEN a.nums ELSE 0 END)
-SUM(CASE WHEN KeyID = 9 THEN a.nums ELSE 0 END) AS size10,
SUM(A.nums) AS 小计,MAX(a.x_price) AS 现价,SUM(a.xpsums) AS 现价金额
INTO {0}
FROM #Temp1 AS a
GROUP BY a.supplierid,a.styleid,a.colorid
order by a.styleid,a.colorid

create clustered index idx_xuhao on {0}(system_xuhao)";
            #endregion

            // Once sub_table exists, 现价 and 现价金额 are set to 0 on every row, and the header's
            // xpsums too, when byviewpirce is false.
            db.Execute(string.Format(sqlsub, sub_table), new { id });
            // Both updates depend on the two SELECT INTO statements above having created their
            // tables.
            if (!byviewpirce)
            {
                // Every row in sub_table is updated, because no filter is passed.
                db.Update(sub_table, new { 现价 = 0, 现价金额 = 0 }, null);
                // main_table is cleared too, because it carries the sell bill's xpsums, which
                // would otherwise show the value this flag hides.
                db.Update(main_table, new { xpsums = 0 }, null);
            }
        }
	}
}
