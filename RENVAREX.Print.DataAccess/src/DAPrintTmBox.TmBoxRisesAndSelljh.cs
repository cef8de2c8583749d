/*
 * Builds, for one box record in u_tmbox, the SQL Server tables that a box printout reads, by
 * running batches that SELECT ... INTO table names the caller supplies. Both methods follow the
 * same path. First comes a header row whose shipping block comes from u_logistics when a matching
 * row exists and otherwise from the two depot records. Then comes a detail table with one row per
 * style and colour and up to fifteen size columns, and finally price or cost columns the viewer
 * may not see are zeroed. The first method reads the sale bill u_sell and also writes a separate
 * size-name table; the second reads u_selljh, lists merged bill codes in the header and carries
 * size names in the detail rows.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.Print.DataAccess
{
    public partial class DAPrintTmBox
    {
        /// <summary>
        /// Fills three tables for one box whose cz_id points at a u_sell row: the header
        /// (main_table), size names per report size group (size_table) and style/colour lines
        /// (sub_table). Each is built by its own Execute call in that order, and only the box id is
        /// shared between them. byviewcost and byviewpirce decide whether 成本 and 原价 keep their
        /// values.
        /// </summary>
        public void GetPrintTmBoxTenFiveRisesTenFiveSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            // The column list ends with a comma and has no FROM, so it is valid SQL only after one
            // of the two branches below appends the shipping columns, the INTO {0} and the joins.
            string sql = @"SELECT  @company AS company,a.[id] ,a.[states] ,a.[code] as tm_code,b.code as pf_code,a.[bill] ,sellbox,a.[cz_id] ,a.[znums] ,a.[comment] ,a.[chk_sure] ,a.[chk_date] ,a.[chk_user] ,a.[chk_name] ,a.[sure] ,a.[sure_date] ,a.[sure_user] ,a.[sure_name] ,a.[cr_date] ,a.[cr_name] ,a.[update_name] ,a.[update_date] ,c.depotid AS depotid ,c.s_name AS depot_name,c.st_container_type,d.depotid AS setdepotid ,d.s_name AS setdepot_name,
	e.prn_name,e.prn_date,e.prn_count,b.comment as sell_comment ,(SELECT SUM(t1.nums) FROM u_tmboxsub t1 WHERE t1.code=a.id) AS sub_znums,";

            // Chooses the branch: true when the box's sale bill has at least one u_logistics row.
            // Both branches INNER JOIN u_sell and both depots, so a box missing any of them
            // produces an empty header table either way.
            if (db.ExistsSql(@"SELECT TOP 1 1 
FROM dbo.u_tmbox a
INNER JOIN dbo.u_sell b ON a.cz_id=b.id 
INNER JOIN dbo.u_logistics c ON b.id=c.code 
WHERE a.id=@id", new { id = id }))
            {
                // Shipping details come from the logistics record; since f is joined on the bill
                // id, several u_logistics rows for one bill give the header one row per logistics
                // row.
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
                // With no logistics record, the sender is the setdepot_id depot d and the receiver
                // the depot_id depot c. Each uses the full name f_name, falling back to the short
                // name s_name when f_name is null or empty, and the express and weight fields
                // print as empty strings.
                sql += @"
'' AS 寄件日期,
'' AS 快递公司,
'' AS 快递单号,
'' AS 快递备注,
CASE WHEN ISNULL(d.f_name,'')='' THEN d.s_name ELSE d.f_name END AS 寄件公司,
d.st_lx_name AS 寄件人,
d.st_province AS 寄件省份,
d.st_phone AS 寄件电话,
d.st_add AS 寄件地址,
CASE WHEN ISNULL(c.f_name,'')='' THEN c.s_name ELSE c.f_name END AS 收件公司,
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

            // string.Format puts the target table name at {0}, so any literal brace added to this
            // SQL would have to be doubled. @company is only a value copied into the header row.
            db.Execute(string.Format(sql, main_table), new { id = id, company = company });

            #region # 把尺码的英文及数字转换可视化的尺码赋值到尺码表中 #        
            // For each report size group used by the box's non-zero lines, sizes are numbered
            // Size1, Size2 and so on in showorder, then pivoted into one row per group (SType)
            // holding the size codes. For example, a group whose sizes run S, M, L gives Size1=S,
            // Size2=M, Size3=L and Size4 to Size15 null. GROUP BY collapses the many lines sharing
            // a size into one entry, and the leading DROP lets the batch rerun in a session that
            // still holds #Temp. Sizes numbered above 15 are deleted because the pivot has fifteen
            // columns. Codes are trimmed on both sides, and MAX only picks the single code per
            // cell.
            sql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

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

            // Only @id is passed, since this batch reads no company value.
            db.Execute(string.Format(sql, size_table), new { id = id });
            #endregion

            #region # 取得装箱单明细表 #            
            // The numbering matches the size-name grid, but it keys on b_size.id so #Temp1 can
            // join on f.id. Sizes numbered above 15 are numbered Size15 instead, so those lines
            // count in the total and in Size15. Size15 is the style/colour/settlement-price total minus
            // Size1 to Size14, with ISNULL because the pivot leaves missing sizes null. For
            // example, a total of 20 with 17 in the first fourteen sizes gives Size15 = 3. Rows
            // are numbered by style then colour, and system_xuhao gets a clustered index for print
            // order.
            sql = @"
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

SELECT d.styleid,d.s_name,d.helpid,d.st_weight,e.colorid,e.colorname,d.j_cost,
       d.j_price,d.x_price,sell.s_price,d.st_type,d.st_xl,b.nums,g.KeyId
INTO #Temp1
FROM dbo.u_tmbox a
INNER JOIN dbo.u_tmboxsub b on a.id=b.code
LEFT JOIN dbo.u_sellsub sell ON sell.code=a.cz_id AND b.clothing_id=sell.clothing_id 
INNER JOIN dbo.b_clothing c ON b.clothing_id=c.id
INNER JOIN dbo.b_style AS d ON c.style_id=d.id
INNER JOIN dbo.b_color AS e ON c.color_id=e.id
INNER JOIN dbo.b_size AS f ON c.size_id=f.id
INNER JOIN #Temp AS g ON g.SType=d.rptsizegrp_id AND g.SizeId=f.id
WHERE ISNULL(b.nums,0)!=0 AND a.id = @BillID;

WITH sub AS
(
    SELECT a.*,b.total
	FROM #Temp1 AS a 
	INNER JOIN
	(
		SELECT styleid,colorid,s_price,SUM(a.nums) AS total
		FROM #Temp1 a
		GROUP BY a.styleid,a.colorid,a.s_price
	) AS b ON a.styleid = b.styleid AND a.colorid = b.colorid AND (a.s_price = b.s_price OR (a.s_price IS NULL AND b.s_price IS NULL))
)
SELECT row_number() over(ORDER BY styleid,colorid) as system_xuhao,a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,
       st_weight AS 克重,a.st_type AS 种类,a.st_xl AS 小类,a.colorid AS 颜色编号,a.colorname AS 颜色名称,
       '[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,
       s_price AS 结算价,Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,Size10,Size11,Size12,
       Size13,Size14,total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)+
       ISNULL(Size7,0)+ISNULL(Size8,0)+ISNULL(Size9,0)+ISNULL(Size10,0)+ISNULL(Size11,0)+ISNULL(Size12,0)+ISNULL(Size13,0)+
       ISNULL(Size14,0)) AS Size15,total AS 小计
into {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,Size10,Size11,Size12,Size13,Size14)) AS A 
ORDER BY styleid,colorid

create clustered index idx_xuhao on {0}(system_xuhao)";
            // s_price comes from a LEFT JOIN to u_sellsub on the bill and clothing, so it is null
            // for box lines with no matching sale line. The null-safe comparison in the total's
            // join keeps those lines. Lines whose size is outside their style's report size group
            // drop out through the inner join to #Temp.
            db.Execute(string.Format(sql, sub_table), new { id = id });
            // Runs after the table is built, so 成本 holds real costs until this update replaces
            // them with 0 for viewers without cost permission.
            if (!byviewcost)
            {
                db.Update(sub_table, new { 成本 = 0 }, null);
            }
            // Same step for 原价 when byviewpirce is false; 现价 and 结算价 are left as built.
            if (!byviewpirce)
            {
                db.Update(sub_table, new { 原价 = 0 }, null);
            }
            #endregion
        }

        /// <summary>
        /// Fills a header table and a detail table for a box whose cz_id points at a u_selljh
        /// record; there is no separate size table, since size names travel in the detail rows.
        /// byviewpirce decides whether 现价 and 现价金额 keep their values.
        /// </summary>
        public void GetPrintSelljhTenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            #region 主表 #            
            // #temp_merge links the box to u_selljh rows sharing its cz_id, then through
            // u_selljhcode to the u_sell bills they group, keeping each bill's code and comment
            // under the u_selljh id. It is created in the same batch as the header SELECT, so
            // whichever branch is appended can read it.
            string sql = @"
IF OBJECT_ID('tempdb..#temp_merge')<>0 DROP TABLE #temp_merge
select a.code as id,b.code AS bill_code,b.comment AS bill_comment
into #temp_merge 
from u_tmbox tm 
inner join u_selljh jh on tm.cz_id=jh.cz_id 
inner join u_selljhcode a on jh.id=a.code
INNER JOIN dbo.u_sell b ON a.cz_id=b.id
where tm.id = @id;

SELECT  @company AS company,a.[id] ,a.[states] ,a.[code] as tm_code,b.code as pf_code,a.[bill] ,sellbox,a.[cz_id] ,a.[znums] ,a.[comment] ,a.[chk_sure] ,a.[chk_date] ,a.[chk_user] ,a.[chk_name] ,a.[sure] ,a.[sure_date] ,a.[sure_user] ,a.[sure_name] ,a.[cr_date] ,a.[cr_name] ,a.[update_name] ,a.[update_date] ,c.depotid AS depotid ,c.s_name AS depot_name,c.st_container_type,d.depotid AS setdepotid ,d.s_name AS setdepot_name,
	e.prn_name,e.prn_date,e.prn_count,b.comment as sell_comment,(SELECT SUM(t1.nums) FROM u_tmboxsub t1 WHERE t1.code=a.id) AS sub_znums,b.xpsums,b.spsums,dd.merge_code,dd.merge_comment,";

            // Same branch test as for a sale bill, but the logistics row must hang off the
            // u_selljh id.
            if (db.ExistsSql(@"SELECT TOP 1 1 
FROM dbo.u_tmbox a
INNER JOIN dbo.u_selljh b ON a.cz_id=b.id 
INNER JOIN dbo.u_logistics c ON b.id=c.code 
WHERE a.id=@id", new { id = id }))
            {
                // dd concatenates the merged bills per u_selljh id: FOR XML PATH('') yields
                // ",A1,A2" for bills A1 and A2, and STUFF removes the first character to give
                // "A1,A2". A null comment makes ','+comment null, so that entry adds nothing,
                // comma included. Because dd is an INNER JOIN, a u_selljh row with no u_selljhcode
                // links gives an empty header.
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
FROM dbo.u_tmbox a
INNER JOIN dbo.u_selljh b ON a.cz_id=b.id
INNER JOIN dbo.b_depot c ON b.depot_id = c.id
INNER JOIN dbo.b_depot d ON b.setdepot_id = d.id
LEFT JOIN dbo.s_print_info e ON a.id = e.code
LEFT JOIN dbo.u_logistics f ON b.id=f.code
INNER JOIN (
    SELECT a.id,STUFF((select ','+t1.bill_code from #temp_merge t1 WHERE t1.id=a.id for xml path('')),1,1,'') AS merge_code,
           STUFF((select ','+t1.bill_comment from #temp_merge t1 WHERE t1.id = a.id for xml path('')),1,1,'') AS merge_comment
    FROM #temp_merge as a 
    GROUP BY a.id
) dd on b.id=dd.id
WHERE a.id=@id";
            }
            else
            {
                // The depot fallback matches the sale-bill version, and the same dd join applies,
                // so the header still needs at least one merge link.
                sql += @"
'' AS 寄件日期,
'' AS 快递公司,
'' AS 快递单号,
'' AS 快递备注,
CASE WHEN ISNULL(d.f_name,'')='' THEN d.s_name ELSE d.f_name END AS 寄件公司,
d.st_lx_name AS 寄件人,
d.st_province AS 寄件省份,
d.st_phone AS 寄件电话,
d.st_add AS 寄件地址,
CASE WHEN ISNULL(c.f_name,'')='' THEN c.s_name ELSE c.f_name END AS 收件公司,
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
            // Passes @company for the header's company column and @id for both the merge list and
            // the header.
            db.Execute(string.Format(sql, main_table), new { id = id, company = company });
            #endregion

            #region # 取得装箱单明细表 #            
            // #TempSize numbers KeyID 1, 2 and so on over every size used by the box's lines, with
            // no quantity filter, in showorder across all styles rather than per size group. Each
            // line takes the KeyID of its size code, and a line whose size has no #TempSize match
            // is counted under KeyID 11. The LEFT JOINs keep lines whose clothing, style, colour
            // or size is missing, so their null keys group together.
            sql = @"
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

SELECT  b.styleid AS 款式编号,
        b.s_name AS 款式名称,
        b.helpid AS 助记码,
        b.st_weight AS 克重,
        c.colorid AS 颜色编号,
        c.colorname AS 颜色名称,
        '[' + c.colorid + '] '+c.colorname AS 颜色,
        d.sizeid AS 尺码,
        a.nums AS 数量,
        b.x_price AS 现价,
        a.s_price AS 结算价,
        a.nums*b.x_price AS 现价金额,
        a.nums*a.s_price AS 结算金额, 
        a.comment AS 备注,    
        CASE WHEN e.KeyID IS NOT NULL THEN e.KeyID ELSE 11 END AS KeyID
INTO #Temp1
FROM    dbo.u_tmboxsub a
        LEFT JOIN b_clothing f on a.clothing_id=f.id
        LEFT JOIN dbo.b_style b ON f.style_id = b.id
        LEFT JOIN dbo.b_color c ON f.color_id = c.id
        LEFT JOIN dbo.b_size d ON f.size_id = d.id
        LEFT JOIN dbo.#TempSize AS e ON e.sizeid = d.sizeid
WHERE ISNULL(a.nums,0)!=0 AND a.code=@BillID

SELECT row_number() over(order BY A.款式编号,A.款式名称,A.颜色) as system_xuhao,A.款式编号,A.款式名称,MAX(A.助记码) AS 助记码,MAX(A.克重) AS 克重,A.颜色,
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
-SUM(CASE WHEN KeyID = 14 THEN A.数量 ELSE 0 END) AS size15,SUM(A.数量) AS 小计,max(A.现价) AS 现价,max(A.结算价) AS 结算价,SUM(A.现价金额) AS 现价金额,SUM(A.结算金额) AS 结算金额
INTO {0}
FROM #Temp1 AS A
GROUP BY A.款式编号,A.款式名称,A.颜色
ORDER BY A.款式编号,A.款式名称,A.颜色

create clustered index idx_xuhao on {0}(system_xuhao)";
            // Rows group by style code, name and colour, and 尺码n and 尺码编号n repeat the same
            // box-wide size name and code on every row. size1 to size14 use ELSE null so an empty
            // size prints blank rather than 0. size15 is the total minus those fourteen, so it
            // collects KeyID 15 and above: 3 pieces at KeyID 15 plus 2 at 16 give size15 = 5.
            // Prices are the group MAX, amounts are summed per line as nums times price, and
            // system_xuhao gets a clustered index.
            db.Execute(string.Format(sql, sub_table), new { id = id });
            #endregion            

            // Both 现价 and its derived 现价金额 are zeroed, so neither carries the current price; 结算价
            // and 结算金额 stay as built.
            if (!byviewpirce)
            {
                db.Update(sub_table, new { 现价 = 0, 现价金额 = 0 }, null);
            }
        }
             
    }
}
