/*
 * Builds print-ready result tables for one box record, chosen by id, and writes each into a table
 * whose name the caller passes and string.Format places into the SQL. Each method runs its scripts
 * in order on the same DbBase. The first script fills a header table with the box, its source
 * document, depots, print history and shipping details. Later scripts fill line tables that pivot
 * quantities into fixed size columns. The first method serves boxes whose cz_id points to a
 * u_selljh row and also writes a separate size-header table; the second serves boxes pointing to a
 * u_outindentset row and puts size headers on each line row.
 */
using Cloud.Public;
using System.Linq;

namespace RENVAREX.Print.DataAccess
{
    public partial class DAPrintTmBox
    {
        #region 通用箱单头套打十五行十五列尺码横排
        /// <summary>
        /// Produces three tables for one box: main_table with the header row, size_table with one
        /// row per report size group naming up to 15 sizes, and sub_table with one row per style
        /// and colour holding quantities in Size1 to Size15. size_table and sub_table number sizes
        /// the same way, so they agree on which size lands in which column. Sizes past the
        /// fifteenth are dropped from size_table but folded into Size15 in sub_table.
        /// </summary>
        public void GetPrintselljhTmBoxTenFiveRisesTenFiveSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            #region 主表
            // Collects every u_sell bill code and comment reached through u_selljhcode, keyed by
            // the u_selljh id. The header query joins this with an INNER JOIN, so a box whose
            // u_selljh has no u_selljhcode rows yields an empty header table.
            string mainsql = @"
IF OBJECT_ID('tempdb..#temp_merge')<>0 DROP TABLE #temp_merge

select a.code as id,b.code AS bill_code,b.comment AS bill_comment
into #temp_merge from u_tmbox tm 
inner join u_selljh jh on tm.cz_id=jh.cz_id 
inner join u_selljhcode a on jh.id=a.code
INNER JOIN dbo.u_sell b ON a.cz_id=b.id
where tm.id=@id;
";

            // These header columns are shared by both shipping branches. The string ends with a
            // comma because the branch chosen below appends the remaining columns plus INTO {0}
            // and the FROM clause. sub_znums is summed from the box lines at query time, apart
            // from the stored znums.
            mainsql += "SELECT  @company AS company,a.[id] ,a.[states] ,a.[code] as tm_code,b.code as pf_code,a.[bill] ,sellbox,a.[cz_id] ,a.[znums] ,a.[comment] ,a.[chk_sure] ,a.[chk_date] ,a.[chk_user] ,a.[chk_name] ,a.[sure] ,a.[sure_date] ,a.[sure_user] ,a.[sure_name] ,a.[cr_date] ,a.[cr_name] ,a.[update_name] ,a.[update_date] ,c.depotid AS depotid ,c.s_name AS depot_name,c.st_container_type,d.depotid AS setdepotid ,d.s_name AS setdepot_name,\r\n	e.prn_name,e.prn_date,e.prn_count,b.comment as sell_comment,(SELECT SUM(t1.nums) FROM u_tmboxsub t1 WHERE t1.code=a.id) AS sub_znums,b.xpsums,b.spsums,dd.merge_code,dd.merge_comment,";

            #region 物流信息
            // The shipping columns come from the courier record when a u_logistics row exists for
            // the u_selljh behind this box. Otherwise sender and receiver come from the two
            // depots, and the courier fields are blank strings.
            if (db.ExistsSql(@"SELECT TOP 1 1 
FROM dbo.u_tmbox a
INNER JOIN dbo.u_selljh b ON a.cz_id=b.id 
INNER JOIN dbo.u_logistics c ON b.id=c.code 
WHERE a.id=@id", new { id = id }))
            {
                // The merge subquery concatenates the codes and comments from #temp_merge with FOR
                // XML PATH, and STUFF removes the leading comma. For example, bills S1 and S2 give
                // merge_code 'S1,S2'.
                mainsql += @"f.set_date AS 寄件日期,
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
INNER JOIN dbo.u_selljh b ON a.cz_id=b.id
INNER JOIN dbo.b_depot c ON b.depot_id = c.id
INNER JOIN dbo.b_depot d ON b.setdepot_id = d.id
LEFT JOIN dbo.s_print_info e ON a.id = e.code
INNER JOIN (
    SELECT a.id,STUFF((select ','+t1.bill_code from #temp_merge t1 WHERE t1.id=a.id for xml path('')),1,1,'') AS merge_code,
           STUFF((select ','+t1.bill_comment from #temp_merge t1 WHERE t1.id = a.id for xml path('')),1,1,'') AS merge_comment
    FROM #temp_merge as a 
    GROUP BY a.id
) dd on b.id=dd.id
LEFT JOIN dbo.u_logistics f ON b.id=f.code
WHERE a.id=@id";
            }
            else
            {
                // In this fallback the sender is the setdepot (d) and the receiver is the depot
                // (c). Each company name uses f_name and falls back to s_name when f_name is null
                // or empty. Courier-only columns are emitted as empty strings, so the header table
                // keeps the same column names as in the logistics branch.
                mainsql += @"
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
INNER JOIN dbo.u_selljh b ON a.cz_id=b.id
INNER JOIN dbo.b_depot c ON b.depot_id = c.id
INNER JOIN dbo.b_depot d ON b.setdepot_id = d.id
LEFT JOIN dbo.s_print_info e ON a.id = e.code
INNER JOIN (
    SELECT a.id,STUFF((select ','+t1.bill_code from #temp_merge t1 WHERE t1.id=a.id for xml path('')),1,1,'') AS merge_code,
           STUFF((select ','+t1.bill_comment from #temp_merge t1 WHERE t1.id = a.id for xml path('')),1,1,'') AS merge_comment
    FROM #temp_merge as a 
    GROUP BY a.id
) dd on b.id=dd.id
WHERE a.id=@id";
            }
            #endregion

            // {0} is only the INTO target; @id and @company are passed as parameters. Any literal
            // brace added to this SQL would have to be doubled, or string.Format throws.
            db.Execute(string.Format(mainsql, main_table), new { id = id, company = company });
            #endregion

            #region 尺码
            // Numbers the sizes of each report size group used by non-zero box lines, restarting
            // per group and ordered by showorder. For example, a group with showorder 1, 2, 3 gets
            // Size1, Size2, Size3, and a second group starts again at Size1. GROUP BY removes
            // repeats when several lines share a group. Keys past Size15 are deleted and codes are
            // trimmed. The pivot then yields one row per SType with size codes in Size1 to Size15,
            // NULL where a group has fewer sizes.
            string sizesql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM u_tmboxsub a
	INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	WHERE ISNULL(a.nums,0)!=0 AND a.code=@BillID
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

            // The leading DROP of #Temp clears any #Temp still present from an earlier script in
            // the same session. The sub-table script also creates #Temp.
            db.Execute(string.Format(sizesql, size_table), new { id = id });
            #endregion

            #region 从表
            // Repeats the size numbering but keys it on b_size.id, so box lines can be matched
            // through their clothing's size_id. Keys past 15 are relabelled Size15 instead of
            // deleted, so their quantities survive. #Temp1 holds one row per non-zero box line
            // with its column key. A line whose size is not in its style's report size group finds
            // no key and is left out by the INNER JOIN.
            string sqlsub = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM u_tmboxsub a
	INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	WHERE ISNULL(a.nums,0)!=0 AND a.code=@BillID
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

SELECT d.styleid,d.s_name,d.helpid,d.st_weight,e.colorid,e.colorname,d.j_cost,d.j_price,d.x_price,d.st_type,d.st_xl,b.nums,g.KeyId
INTO #Temp1
FROM dbo.u_tmboxsub b
INNER JOIN dbo.b_clothing c ON b.clothing_id=c.id
INNER JOIN dbo.b_style AS d ON c.style_id=d.id
INNER JOIN dbo.b_color AS e ON c.color_id=e.id
INNER JOIN dbo.b_size AS f ON c.size_id=f.id
INNER JOIN #Temp AS g ON g.SType=d.rptsizegrp_id AND g.SizeId=f.id
WHERE ISNULL(b.nums,0)!=0 AND b.code = @BillID;

WITH sub AS
(
    SELECT a.*,b.total
	FROM #Temp1 AS a 
	INNER JOIN
	(
		SELECT styleid,colorid,SUM(a.nums) AS total
		FROM #Temp1 a
		GROUP BY a.styleid,a.colorid
	) AS b ON a.styleid = b.styleid AND a.colorid = b.colorid
)
SELECT row_number() over(ORDER BY styleid,colorid) as system_xuhao,a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,st_weight AS 克重,a.st_type AS 种类,a.st_xl AS 小类,a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,Size10,Size11,Size12,Size13,Size14,total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)+ISNULL(Size7,0)+ISNULL(Size8,0)+ISNULL(Size9,0)+ISNULL(Size10,0)+ISNULL(Size11,0)+ISNULL(Size12,0)+ISNULL(Size13,0)+ISNULL(Size14,0)) AS Size15,total AS 小计
into {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,Size10,Size11,Size12,Size13,Size14)) AS A 
ORDER BY styleid,colorid

create clustered index idx_xuhao on {0}(system_xuhao)";

            // The pivot fills only Size1 to Size14. Size15 is the style-colour total minus those
            // fourteen, so it carries both the fifteenth size and any relabelled overflow. For
            // example, a total of 20 with Size1 to Size14 summing to 17 gives Size15 = 3.
            // system_xuhao numbers rows by styleid and colorid and gets the clustered index.
            db.Execute(string.Format(sqlsub, sub_table), new { id = id });
            // Only 成本 is zeroed here, after the table is built; 原价 and 现价 keep their values in
            // this method.
            if (!byviewcost)
            {
                db.Update(sub_table, new { 成本 = 0 });
            }
            #endregion
        }
        #endregion

        #region 通用出库单头套打打印商品7列
        /// <summary>
        /// Produces two tables for a box whose cz_id points to a u_outindentset row. main_table
        /// holds one header row. sub_table holds one row per style, name and colour, with seven
        /// size quantity columns, the names and codes for those columns, a subtotal, prices and
        /// amounts. Unlike the first method there is no separate size table and no merged bill
        /// list.
        /// </summary>
        public void GetPrintOutindentSetSevenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            #region 主表
            // These are the first method's header columns without the merged sell codes and the
            // u_sell totals. Here b is the u_outindentset row, so pf_code and sell_comment come
            // from it.
            string mainsql = @"SELECT  @company AS company,a.[id] ,a.[states] ,a.[code] as tm_code,b.code as pf_code,a.[bill] ,sellbox,a.[cz_id] ,a.[znums] ,a.[comment] ,a.[chk_sure] ,a.[chk_date] ,a.[chk_user] ,a.[chk_name] ,a.[sure] ,a.[sure_date] ,a.[sure_user] ,a.[sure_name] ,a.[cr_date] ,a.[cr_name] ,a.[update_name] ,a.[update_date] ,c.depotid AS depotid ,c.s_name AS depot_name,c.st_container_type,d.depotid AS setdepotid ,d.s_name AS setdepot_name,
	e.prn_name,e.prn_date,e.prn_count,b.comment as sell_comment,(SELECT SUM(t1.nums) FROM u_tmboxsub t1 WHERE t1.code=a.id) AS sub_znums,";

            #region 物流信息
            // Uses the same branch rule as the first method, tested against u_outindentset:
            // courier data from u_logistics when a matching row exists, depot contact data
            // otherwise.
            if (db.ExistsSql(@"SELECT TOP 1 1 
FROM dbo.u_tmbox a
INNER JOIN dbo.u_outindentset b ON a.cz_id=b.id 
INNER JOIN dbo.u_logistics c ON b.id=c.code 
WHERE a.id=@id", new { id = id }))
            {
                mainsql += @"f.set_date AS 寄件日期,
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
INNER JOIN dbo.u_outindentset b ON a.cz_id=b.id
INNER JOIN dbo.b_depot c ON b.depot_id = c.id
INNER JOIN dbo.b_depot d ON b.setdepot_id = d.id
LEFT JOIN dbo.s_print_info e ON a.id = e.code
LEFT JOIN dbo.u_logistics f ON b.id=f.code
WHERE a.id=@id";
            }
            else
            {
                // This fallback mirrors the first method: sender from setdepot d, receiver from
                // depot c, f_name preferred over s_name, and courier fields blank.
                mainsql += @"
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
INNER JOIN dbo.u_outindentset b ON a.cz_id=b.id
INNER JOIN dbo.b_depot c ON b.depot_id = c.id
INNER JOIN dbo.b_depot d ON b.setdepot_id = d.id
LEFT JOIN dbo.s_print_info e ON a.id = e.code
WHERE a.id=@id";
            }
            #endregion

            db.Execute(string.Format(mainsql, main_table), new { id = id, company = company });
            #endregion

            #region 从表
            // #TempSize numbers every distinct size used in the box, across all styles, by
            // showorder, with IDENTITY starting at 1, so sizes from different groups share one
            // sequence. #Temp1 matches each non-zero line to its number by size code. A line with
            // no match gets KeyID 11, outside columns 1 to 6. The settlement price comes from the
            // u_outindentsetsub line for the same clothing and is NULL when none exists.
            string subsql = @"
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
	 LEFT JOIN dbo.u_outindentsetsub c ON c.code=a.cz_id and c.clothing_id=b.clothing_id
     LEFT JOIN b_clothing d on b.clothing_id=d.id
     LEFT JOIN dbo.b_style e ON d.style_id = e.id
     LEFT JOIN dbo.b_color f ON d.color_id = f.id
     LEFT JOIN dbo.b_size g ON d.size_id = g.id
     LEFT JOIN dbo.#TempSize AS h ON h.sizeid = g.sizeid
WHERE ISNULL(b.nums,0)!=0 AND a.id=@BillID

SELECT row_number() over(order BY A.款式编号,A.款式名称,A.颜色) as system_xuhao,A.款式编号,A.款式名称,MAX(A.助记码) AS 助记码,MAX(A.克重) AS 克重,A.颜色,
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
-SUM(CASE WHEN KeyID = 6 THEN A.数量 ELSE 0 END) AS size7,SUM(A.数量) AS 小计,MAX(A.原价) AS 原价,MAX(A.现价) AS 现价,MAX(A.结算价) AS 结算价,SUM(A.数量*A.原价) AS 原价金额,SUM(A.数量*A.现价) AS 现价金额,SUM(A.数量*A.结算价) AS 结算金额
INTO {0}
FROM #Temp1 AS A
GROUP BY A.款式编号,A.款式名称,A.颜色
order BY A.款式编号,A.款式名称,A.颜色

create clustered index idx_xuhao on {0}(system_xuhao)";
            // The script groups #Temp1 by style, name and colour. size1 to size6 sum quantities by
            // KeyID, and size7 is the subtotal minus those six, so it gathers the seventh size and
            // every later one. For example, 2 of KeyID 7 and 1 of KeyID 8 give size7 = 3, while
            // 尺码7 names only the seventh size. The 尺码 and 尺码编号 columns repeat on every row.
            // Amounts multiply each line's quantity by its price before summing.
            db.Execute(string.Format(subsql, sub_table), new { id = id });
            // Prices are cleared only after the amount columns have been computed from them, so
            // their amounts are cleared too.
            if (!byviewpirce)
            {
                db.Update(sub_table, new { 现价 = 0, 原价 = 0, 现价金额 = 0, 原价金额 = 0 });
            }
            // 结算价 and its amount 结算金额 follow the cost flag rather than the price flag, and both
            // are zeroed together.
            if (!byviewcost)
            {
                db.Update(sub_table, new { 结算价 = 0, 结算金额 = 0 });
            }
            #endregion
        }
        #endregion
    }
}
