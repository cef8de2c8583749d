/*
 * Builds print data for sales pick lists by running T-SQL that writes into caller-named tables:
 * one header table and one detail table per call. GetPrintMergePickOneDptTable merges several
 * bills into one pick list whose quantities are pivoted into ten size columns.
 * GetPrintPickOneDiomTable produces the header and one detail row per line for a single bill. Both
 * stage size order, seat codes and stock in temporary tables inside one batch before the final
 * SELECT ... INTO. After that, cost and price columns are overwritten with 0 when the matching
 * view flag is false, so those updates must follow the inserts.
 */
using System; 
using System.Linq; 
using Cloud.Public; 
using System.Data.SqlClient; 
namespace RENVAREX.Print.DataAccess
{
    public partial class DAPrintPick
    {
        /// <summary>
        /// Both table names are substituted into SELECT ... INTO, which creates the tables in SQL
        /// Server, so they must not already exist. main_table gets the merged bill codes and total
        /// quantity, and sub_table gets pick lines grouped by style, colour, prices and seat.
        /// </summary>
        public void GetPrintMergePickOneDptTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // The result is spliced between the single quotes of every IN ('...') clause in both
            // batches, so the same filter selects the bills for the header and for the lines.
            string idList = QuoteIdList(id);
            // Every matching bill code is joined with a full-width comma, and STUFF(..., 1, 1, '')
            // removes the leading separator, so codes A1 and A2 give "A1，A2". 合计单据数量 sums nums
            // over the lines of those bills, where u_sellsub.code holds the bill id.
            string sql = "IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp\r\n" +
                         "SELECT STUFF((SELECT '，' + t1.[code] FROM u_sell t1 WHERE t1.id IN ('" + idList + "') FOR XML PATH('')), 1, 1, '') AS 合计单据编号,(SELECT SUM(t3.nums)\r\n" +
                         "FROM u_sell t2 \r\n" +
                         "INNER JOIN u_sellsub t3 ON t3.code=t2.id\r\n" +
                         "WHERE t2.id IN ('" + idList + "')) AS 合计单据数量 INTO {0}";
            db.Execute(string.Format(sql, main_table), new { id = id });


            //合并拣货单
            sql = 

@"IF OBJECT_ID('tempdb..#TempSize')<>0 DROP TABLE #TempSize;	   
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
	WHERE a.code in ('" + idList + @"')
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
WHERE a.id IN ('" + idList + @"')
GROUP BY d1.style_id,d1.color_id,s1.seatid,s2.seatid;

--计算库存数量
IF OBJECT_ID('tempdb..#temp_stock')<>0 DROP TABLE #temp_stock
SELECT a.depot_id,a.clothing_id,SUM(a.k_num) AS k_num
INTO #temp_stock
FROM dbo.view_b_stock AS a
INNER JOIN (
	SELECT t1.setdepot_id,t2.clothing_id
	FROM dbo.u_sell AS t1
	LEFT JOIN dbo.u_sellsub AS t2 ON t1.id = t2.code
	WHERE t1.id IN ('" + idList + @"')
) AS b ON a.depot_id = b.setdepot_id AND a.clothing_id = b.clothing_id
WHERE ISNULL(a.k_num,0) != 0
GROUP BY a.depot_id,a.clothing_id

SELECT  b.st_type AS 款式种类,
        b.styleid AS 款式编号,
        b.s_name AS 款式名称,
        b.helpid AS 助记码,
        b.style_label AS 款式说明,
        b.st_bd AS 款式波段,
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
        g.defseatid AS 默认仓位,
        m.k_num AS 库存,
        CASE WHEN e.KeyID IS NOT NULL THEN e.KeyID ELSE 11 END AS KeyID
INTO #Temp1
FROM dbo.u_sellsub a
LEFT JOIN b_clothing f on a.clothing_id=f.id
LEFT JOIN dbo.b_style b ON f.style_id = b.id
LEFT JOIN dbo.b_color c ON f.color_id = c.id
LEFT JOIN dbo.b_size d ON f.size_id = d.id
LEFT JOIN dbo.#TempSize AS e ON e.sizeid = d.sizeid
LEFT JOIN (
    SELECT a.style_id,a.color_id,MAX(a.defseatid) AS defseatid,
    STUFF((SELECT ',' + seatid FROM #temp_seat t1 WHERE t1.style_id = a.style_id AND t1.color_id = a.color_id for xml path('')),1,1,'') AS seatid
    FROM #temp_seat as a 
    GROUP BY a.style_id,a.color_id
) g ON g.style_id=b.id and g.color_id=c.id
LEFT JOIN #temp_stock AS m ON m.clothing_id = a.clothing_id
WHERE ISNULL(a.nums,0)!=0 AND a.code in ('" + idList + @"')

SELECT  ROW_NUMBER() OVER(ORDER BY A.仓位,A.款式种类,A.款式编号) AS xuhao,A.款式编号,A.款式名称,A.款式种类,A.助记码,A.款式说明,A.款式波段,A.颜色编号,A.颜色名称,A.颜色,A.成本价, A.原价,A.现价,A.折扣,A.结算价,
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
        SUM(A.数量) AS 小计,SUM(A.成本金额) AS 成本金额,SUM(A.原价金额) AS 原价金额,SUM(A.现价金额) AS 现价金额,SUM(A.结算金额) AS 结算金额,A.仓位,A.默认仓位,SUM(库存) AS 库存
INTO {0}
FROM #Temp1 AS A
GROUP BY A.款式编号,A.款式名称,A.助记码,A.款式说明,A.款式波段,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,A.款式种类,A.仓位,A.默认仓位
ORDER BY A.仓位,A.款式种类,A.款式编号

create clustered index idx_xuhao on {0}(xuhao)";


            // Sizes used by the selected bills are numbered 1, 2, 3... by showorder in #TempSize,
            // and 尺码1–10 take their labels from those numbers; lines whose size finds no match get
            // KeyID 11. size1–size9 sum quantities for KeyID 1–9 and stay NULL when empty, while
            // size10 is the total minus those nine, so it gathers KeyID 10, 11 and above. Example:
            // 3 pieces at KeyID 2 and 5 at KeyID 12 give 小计 8, size2 3 and size10 8 − 3 = 5. xuhao
            // numbers rows by seat, style type and style code.
            db.Execute(string.Format(sql,sub_table, CloudHelper.NewId()), new { id = id });

            // This runs after sub_table is filled because it overwrites rows already built:
            // without cost rights, 成本价 and 成本金额 become 0.
            if (byviewcost == false)
            {
                db.Update(sub_table, new { 成本价 = 0, 成本金额 = 0 }, null);
            }
            // Without price rights the original price, its amount and the discount become 0, while
            // 现价 and 结算价 keep their values.
            if (byviewpirce == false)
            {
                db.Update(sub_table, new { 原价 = 0, 原价金额 = 0, 折扣 = 0 }, null);
            }
        }

        /// <summary>
        /// The company text is embedded as a string literal with each single quote doubled, and a
        /// null company becomes an empty string. orderby is inserted as SQL text into both
        /// ROW_NUMBER and the final ORDER BY, so it must refer to columns of the joined line query,
        /// such as b.styleid or a.nums.
        /// </summary>
        public void GetPrintPickOneDiomTable(DbBase db, string main_table, string sub_table, string id, string company, string orderby, bool byviewcost, bool byviewpirce)
        {
            //主表
            string sql = "SELECT  '" + (company ?? string.Empty).Replace("'", "''") + "' AS company,a.[id] ,a.[states] ,a.[code] ,a.[bill] ,a.[cz_id] ,a.[cz_code] ,a.[type_id] ,a.[d_type] ,a.[set_date] ,a.[get_date] ,a.[znums] ,a.[spsums] ,a.[xpsums] ,a.[jcsums] ,a.[jpsums] ,a.[crdate] ,a.[comment] ,a.[chk_sure] ,a.[chk_date] ,a.[chk_user] ,a.[chk_name] ,a.[chk_comment] ,a.[sure] ,a.[sure_date] ,a.[sure_user] ,a.[sure_name] ,a.[cr_date] ,a.[cr_user] ,a.[cr_name] ,a.[sure_comment] ,a.[update_name] ,a.[update_date] ,a.[backrate] ,a.[backdate] ,a.[selltype] ,a.[refnums] ,[refstates] ,b.depotid AS setdepot_id ,b.s_name AS setdepot_name ,c.depotid ,c.s_name AS depot_name,c.st_container_type,"
                      + @"dbo.fn_getformatmoney(a.[spsums]) as 大写总额,d.prn_count,d.prn_name,d.prn_date,f.sub_znums,f.sub_xpsums,f.sub_spsums,";

            // The header query is finished in one of two ways. When a u_logistics row exists for
            // the bill, shipping fields come from it through an INNER JOIN. That join would return
            // no header row if the record were absent, which is why the check comes first.
            if (db.ExistsSql("select top 1 1 from u_logistics where code=@id", new { id = id }))
            {
                sql += @"e.set_date AS 寄件日期,
e.exp_name AS 快递公司,
e.exp_number AS 快递单号,
e.comment AS 快递备注,
e.set_company AS 寄件公司,
e.set_name AS 寄件人,
e.set_province AS 寄件省份,
e.set_phone AS 寄件电话,
e.set_address AS 寄件地址,
e.get_company AS 收件公司,
e.get_name AS 收件人,
e.get_province AS 收件省份,
e.get_phone AS 收件电话,
e.get_address AS 收件地址,
e.exp_nums AS 件数,
e.exp_weight AS 计费重量,
e.exp_cartons AS 箱数,
e.exp_weight_sure AS 实际重量,
e.exp_fkfs AS 收款方式,
e.exp_capacity AS 体积,
e.exp_extra AS 运费
INTO {0}
FROM dbo.u_sell a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
LEFT JOIN u_sellpick d ON a.id=d.code
INNER JOIN u_logistics e ON a.id=e.code
LEFT JOIN (
    SELECT k1.code,SUM(k1.nums) AS sub_znums,
           SUM(k1.nums * k1.x_price) AS sub_xpsums,
           SUM(k1.nums * k1.s_price) AS sub_spsums
    FROM u_sellsub AS k1  
    GROUP BY k1.code
) AS f ON f.code = a.id
WHERE a.id=@id";
            }
            else
            {
                // With no logistics record, the express fields are empty strings. Sender and
                // receiver come from the setting depot b and the target depot c, using f_name when
                // it is non-empty and s_name otherwise.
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
FROM dbo.u_sell a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
LEFT JOIN u_sellpick d ON a.id=d.code
LEFT JOIN (
    SELECT k1.code,SUM(k1.nums) AS sub_znums,
           SUM(k1.nums * k1.x_price) AS sub_xpsums,
           SUM(k1.nums * k1.s_price) AS sub_spsums
    FROM u_sellsub AS k1  
    GROUP BY k1.code
) AS f ON f.code = a.id
WHERE a.id=@id";
            }
            // Both variants filter on a.id = @id, and the anonymous object binds that parameter
            // from id.
            db.Execute(string.Format(sql, main_table), new { id = id });



            //明细表
            sql = 

@"
IF OBJECT_ID('tempdb..#TempSize')<>0 DROP TABLE #TempSize;	   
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
) AS b ON sub.id = b.size_id
ORDER BY sub.showorder

--查询仓位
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

--计算库存数量
IF OBJECT_ID('tempdb..#temp_stock')<>0 DROP TABLE #temp_stock
SELECT a.clothing_id,SUM(a.k_num) AS k_num,SUM(a.p_num) AS p_num,SUM(a.zt_num) AS zt_num
INTO #temp_stock
FROM dbo.view_b_stock AS a
INNER JOIN (
	SELECT t1.setdepot_id,t2.clothing_id
	FROM dbo.u_sell AS t1
	LEFT JOIN dbo.u_sellsub AS t2 ON t1.id = t2.code
	WHERE t1.id = @BillID
) AS b ON a.depot_id = b.setdepot_id AND a.clothing_id = b.clothing_id
WHERE ISNULL(a.k_num,0) != 0
GROUP BY a.clothing_id

SELECT row_number() over(ORDER BY " + orderby + @") as system_xuhao,
       f.clothingid AS 货号,
       f.oldclothing AS 旧货号,
       b.styleid AS 款式编号,
       b.s_name AS 款式名称,
       b.helpid AS 助记码,
       b.st_year AS 款式年份,
       b.st_month AS 款式季节,
       b.st_type AS 款式种类,
       b.style_label AS 款式说明,
       b.st_bd AS 款式波段,
       c.colorid AS 颜色编号,
       c.colorname AS 颜色名称,
       '[' + c.colorid + ']'+c.colorname AS 颜色,
       d.sizeid AS 尺码,
       a.nums AS 数量,
       a.j_cost AS 成本价,
       a.j_price AS 原价,
       a.x_price AS 现价,
       a.discount AS 折扣,
       a.s_price AS 结算价,
       a.nums*a.j_cost AS 成本金额,
       a.nums*a.j_price AS 原价金额,
       a.nums*a.x_price AS 现价金额,
       a.nums*a.s_price AS 结算金额,
       a.comment AS 备注,
       CASE WHEN e.KeyID IS NOT NULL THEN e.KeyID ELSE 11 END AS KeyID,
       g.seatid AS 仓位,
       g.defseatid AS 默认仓位,
       h.k_num AS 库存,
       h.p_num AS 可配库存,
       h.zt_num AS 在途库存
INTO {0}
FROM dbo.u_sellsub a
LEFT JOIN b_clothing f ON a.clothing_id=f.id
LEFT JOIN dbo.b_style b ON f.style_id = b.id
LEFT JOIN dbo.b_color c ON f.color_id = c.id
LEFT JOIN dbo.b_size d ON f.size_id = d.id
LEFT JOIN dbo.#TempSize AS e ON e.sizeid = d.sizeid
LEFT JOIN (
    SELECT a.style_id,a.color_id,MAX(a.defseatid) AS defseatid,
    STUFF((SELECT ',' + seatid FROM #temp_seat t1 WHERE t1.style_id = a.style_id AND t1.color_id = a.color_id for xml path('')),1,1,'') AS seatid
    FROM #temp_seat as a 
    GROUP BY a.style_id,a.color_id
) g ON g.style_id=b.id and g.color_id=c.id
LEFT JOIN #temp_stock AS h ON a.clothing_id = h.clothing_id
WHERE ISNULL(a.nums,0)!=0 AND a.code=@BillID
ORDER BY " + orderby + @"

create clustered index idx_system_xuhao on {0}(system_xuhao);";


            // The detail batch copies @id into @BillID and builds size numbering, seats and stock
            // for this one bill. Each line keeps its own KeyID instead of being pivoted. Stock,
            // including p_num and zt_num, is summed per clothing item at the bill's setting depot,
            // leaving out zero-stock rows, so items without stock show NULL in 库存. system_xuhao
            // follows orderby and carries the clustered index.
            db.Execute(string.Format(sql, sub_table), new { id = id });

            // The header total jcsums is zeroed along with the line cost columns, so cost cannot
            // be read from the header either.
            if (byviewcost == false)
            {
                //对成本价格处理
                db.Update(main_table, new { jcsums = 0 }, null);//处理主表中成本总额
                db.Update(sub_table, new { 成本价 = 0, 成本金额 = 0 }, null);
            }
            // jpsums in the header is cleared here in the same way the line price columns are.
            if (byviewpirce == false)
            {
                //对原价现价进行处理
                db.Update(main_table, new { jpsums = 0 }, null);//处理主表中原价总额
                db.Update(sub_table, new { 原价 = 0, 原价金额 = 0, 折扣 = 0 }, null);
            }
        }
    }
}
