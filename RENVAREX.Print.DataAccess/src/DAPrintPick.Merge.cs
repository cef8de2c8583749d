/*
 * Builds the tables that a print layout reads for a merged picking printout of several sell bills.
 * It does this by assembling T-SQL batches in strings and running them through DbBase. Every query
 * picks its bills with the same CHARINDEX test against the @id parameter, so one call covers many
 * bills. GetPrintMergePickTable writes one flat table into main_table. The two two-dimensional
 * variants first write a size-header table into main_table, then a per-size detail table into
 * sub_table, and then zero cost or price columns the caller may not view. Each batch creates every
 * temporary table it reads, so the Execute calls do not depend on one another.
 */
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using System;
using System.Linq;

namespace RENVAREX.Print.DataAccess
{
    public partial class DAPrintPick
    {
        /// <summary>
        /// 创建打印单据临时表(合并单据)
        /// </summary>
        public void GetPrintMergePickTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce) {
            // Stages two temp tables, then starts the final SELECT that the branch below
            // completes. The bill filter wraps each u_sell id in the SQL literal ',' (quote,
            // comma, quote) and searches for it in @id wrapped the same way. Worked example: with
            // @id = 12','15, the haystack is ','12','15','. Id 15 gives the needle ','15',' and
            // matches. Id 1 gives ','1',' and does not, so the delimiters stop partial matches.
            // The company name is placed inside a quoted literal, so its single quotes are doubled
            // and a null becomes an empty string.
            var sql = string.Format(@"IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp
SELECT a.[code],a.znums
INTO #temp
FROM dbo.u_sell a
WHERE CHARINDEX(''',''' + CONVERT(NVARCHAR(MAX), a.id) + ''',''', ''',''' + @id + ''',''') > 0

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

SELECT row_number() over(order by f.st_type,f.st_xl,f.styleid,a.code) as system_xuhao,d.depotid AS 店铺编号,d.s_name AS 店铺名称,
f.st_type AS 种类,f.st_xl AS 小类,f.styleid AS 款式编号,f.s_name AS 款式名称,f.style_label AS 款式说明,f.st_bd AS 款式波段,g.colorid AS 颜色编号,g.colorname AS 颜色名称,'[' + g.colorid + '] ' + g.colorname AS 颜色,
e.sizeid as 尺码,SUM(b.nums) AS 数量,a.code AS 单号,h.seatid AS 仓位,h.defseatid AS 默认仓位,'{0}' AS 公司名称,(SELECT (SELECT STUFF((SELECT '，' + a.[code] FROM #temp a FOR XML PATH('')), 1, 1, ''))) AS 合计单据编号,(SELECT SUM(a.znums) FROM #temp a) AS 合计单据数量,MAX(i.prn_count) as prn_count,MAX(i.prn_name) as prn_name,MAX(i.prn_date) as prn_date,", (company ?? string.Empty).Replace("'", "''"));
            // The same id-list test, run on u_logistics. It decides whether the bills have
            // logistics records, which chooses which of the two column blocks completes the SELECT
            // started above.
            if (db.ExistsSql("select top 1 1 from u_logistics where CHARINDEX(''',''' + CONVERT(NVARCHAR(MAX), code) + ''',''', ''',''' + @id + ''',''') > 0", new { id }))
            {
                // Fills the shipping columns from u_logistics. They are wrapped in MAX because the
                // rows are grouped per shop, style, colour, size and bill, and the logistics
                // fields are not grouping keys. The h subquery folds #temp_seat into one row per
                // style and colour. Its seat ids are joined with commas by FOR XML PATH, and STUFF
                // strips the leading comma; the default seat is taken as MAX. Lines with nums = 0
                // are left out. Rows are numbered by system_xuhao in the same order as the ORDER
                // BY, and main_table gets a clustered index on that number.
                sql += string.Format(@"
MAX(j.set_date) AS 寄件日期,
MAX(j.exp_name) AS 快递公司,
MAX(j.exp_number) AS 快递单号,
MAX(j.comment) AS 快递备注,
MAX(j.set_company) AS 寄件公司,
MAX(j.set_name) AS 寄件人,
MAX(j.set_province) AS 寄件省份,
MAX(j.set_phone) AS 寄件电话,
MAX(j.set_address) AS 寄件地址,
MAX(j.get_company) AS 收件公司,
MAX(j.get_name) AS 收件人,
MAX(j.get_province) AS 收件省份,
MAX(j.get_phone) AS 收件电话,
MAX(j.get_address) AS 收件地址,
MAX(j.exp_nums) AS 件数,
MAX(j.exp_weight) AS 计费重量,
MAX(j.exp_cartons) AS 箱数,
MAX(j.exp_weight_sure) AS 实际重量,
MAX(j.exp_fkfs) AS 收款方式,
MAX(j.exp_capacity) AS 体积,
MAX(j.exp_extra) AS 运费
INTO {0}
FROM u_sell a
INNER JOIN dbo.u_sellsub b ON a.id=b.code
INNER JOIN dbo.b_depot c ON c.id=a.setdepot_id
INNER JOIN dbo.b_depot d ON d.id=a.depot_id 
INNER JOIN dbo.b_clothing e ON e.id=b.clothing_id
INNER JOIN dbo.b_style f ON f.id=e.style_id
INNER JOIN dbo.b_color g ON g.id=e.color_id
LEFT JOIN (
    SELECT a.style_id,a.color_id,MAX(a.defseatid) AS defseatid,
    STUFF((SELECT ',' + seatid FROM #temp_seat t1 WHERE t1.style_id = a.style_id AND t1.color_id = a.color_id for xml path('')),1,1,'') AS seatid
    FROM #temp_seat as a 
    GROUP BY a.style_id,a.color_id
) h ON h.style_id=f.id and h.color_id=g.id
LEFT JOIN u_sellpick i ON a.id=i.code
LEFT JOIN u_logistics j ON a.id=j.code
WHERE CHARINDEX(''',''' + CONVERT(NVARCHAR(MAX), a.id) + ''',''', ''',''' + @id + ''',''') > 0 AND b.nums!=0
GROUP BY d.depotid,d.s_name,f.st_type,f.st_xl,f.styleid,f.s_name,f.style_label,f.st_bd,g.colorid,g.colorname,e.sizeid,a.code,h.seatid,h.defseatid
order by f.st_type,f.st_xl,f.styleid,a.code

create clustered index idx_system_xuhao on {0}(system_xuhao)", main_table);
            }
            else {
                // Used when no logistics record exists. The tracking, weight, carton and freight
                // columns become empty strings, so main_table has the same column names as in the
                // other branch. Sender details come from the ship-from depot c (setdepot_id) and
                // receiver details from the bill's depot d. In both cases the company falls back
                // to s_name when f_name is null or empty. The joins, filter, grouping and index
                // match the logistics branch.
                sql += string.Format(@"
'' AS 寄件日期,
'' AS 快递公司,
'' AS 快递单号,
'' AS 快递备注,
MAX(CASE WHEN ISNULL(c.f_name,'')!='' THEN c.f_name ELSE c.s_name END) AS 寄件公司,
MAX(c.st_lx_name) AS 寄件人,
MAX(c.st_province) AS 寄件省份,
MAX(c.st_phone) AS 寄件电话,
MAX(c.st_add) AS 寄件地址,
MAX(CASE WHEN ISNULL(d.f_name,'')!='' THEN d.f_name ELSE d.s_name END) AS 收件公司,
MAX(d.st_lx_name) AS 收件人,
MAX(d.st_province) AS 收件省份,
MAX(d.st_phone) AS 收件电话,
MAX(d.st_add) AS 收件地址,
'' AS 件数,
'' AS 计费重量,
'' AS 箱数,
'' AS 实际重量,
'' AS 收款方式,
'' AS 体积,
'' AS 运费
INTO {0}
FROM u_sell a
INNER JOIN dbo.u_sellsub b ON a.id=b.code
INNER JOIN dbo.b_depot c ON c.id=a.setdepot_id
INNER JOIN dbo.b_depot d ON d.id=a.depot_id 
INNER JOIN dbo.b_clothing e ON e.id=b.clothing_id
INNER JOIN dbo.b_style f ON f.id=e.style_id
INNER JOIN dbo.b_color g ON g.id=e.color_id
LEFT JOIN (
    SELECT a.style_id,a.color_id,MAX(a.defseatid) AS defseatid,
    STUFF((SELECT ',' + seatid FROM #temp_seat t1 WHERE t1.style_id = a.style_id AND t1.color_id = a.color_id for xml path('')),1,1,'') AS seatid
    FROM #temp_seat as a 
    GROUP BY a.style_id,a.color_id
) h ON h.style_id=f.id and h.color_id=g.id
LEFT JOIN u_sellpick i ON a.id=i.code
WHERE CHARINDEX(''',''' + CONVERT(NVARCHAR(MAX), a.id) + ''',''', ''',''' + @id + ''',''') > 0 AND b.nums!=0
GROUP BY d.depotid,d.s_name,f.st_type,f.st_xl,f.styleid,f.s_name,f.style_label,f.st_bd,g.colorid,g.colorname,e.sizeid,a.code,h.seatid,h.defseatid
order by f.st_type,f.st_xl,f.styleid,a.code

create clustered index idx_system_xuhao on {0}(system_xuhao)", main_table);
            }

            // Runs the whole script as one batch with @id bound from the parameter object. #temp
            // and #temp_seat are created and read inside that same batch. The header totals are
            // 合计单据编号, the bill codes from #temp joined by a full-width comma with the first
            // character stripped, and 合计单据数量, the sum of znums.
            db.Execute(sql, new { id });
        }
        /// <summary>
        /// 创建打印单据临时表(合并单据二维)
        /// </summary>
        public void GetPrintMergePickTableTwoDimen(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce) {
            string sql = null;

            // Builds the size-header table. For each report size group (rptsizegrp_id) of the
            // styles on the bills, the sizes are numbered Size1, Size2 and so on in showorder.
            // Numbers above 15 are deleted and labels are trimmed. PIVOT then turns each group
            // into one row, where SType holds the group and Size1–Size15 hold the size labels.
            // Example: a group with 17 sizes keeps only its first 15 labels.
            sql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_sell a
	INNER JOIN u_sellstyle b ON a.id=b.code
	WHERE CHARINDEX(''',''' + CONVERT(NVARCHAR(MAX), a.id) + ''',''', ''',''' + @id + ''',''') > 0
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
            // Only {0} appears in this batch, so the call fills main_table and nothing else.
            db.Execute(string.Format(sql, main_table), new { id });

            // Rebuilds #Temp keyed by size id (d.id), not by label, so it can be joined to b_size.
            // Positions above 15 are relabelled Size15 instead of deleted, which keeps their
            // quantities. #temp_stock sums nonzero k_num from view_b_stock per ship-from depot,
            // style and colour, limited to the clothing on the selected bills. #Temp1 holds one
            // row per bill line. The inner join to #Temp drops lines whose size is not in the
            // style's report size group.
            sql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_sell a
	INNER JOIN u_sellstyle b ON a.id=b.code
	WHERE CHARINDEX(''',''' + CONVERT(NVARCHAR(MAX), a.id) + ''',''', ''',''' + @id + ''',''') > 0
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

--计算库存数量
IF OBJECT_ID('tempdb..#temp_stock')<>0 DROP TABLE #temp_stock
SELECT a.depot_id,d.id AS style_id,e.id AS color_id,SUM(a.k_num) AS k_num
INTO #temp_stock
FROM dbo.view_b_stock AS a
INNER JOIN (
	SELECT t1.setdepot_id,t2.clothing_id
	FROM dbo.u_sell AS t1
	LEFT JOIN dbo.u_sellsub AS t2 ON t1.id = t2.code
	WHERE CHARINDEX(''',''' + CONVERT(NVARCHAR(MAX), t1.id) + ''',''', ''',''' + @id + ''',''') > 0
) AS b ON a.depot_id = b.setdepot_id AND a.clothing_id = b.clothing_id
INNER JOIN b_clothing AS c ON a.clothing_id = c.id
INNER JOIN b_style AS d ON c.style_id = d.id 
INNER JOIN b_color AS e ON c.color_id = e.id 
WHERE ISNULL(a.k_num,0) != 0
GROUP BY a.depot_id,d.id,e.id

SELECT a.selltype,h.depotid,h.s_name AS depot_name,a.code,d.st_type,d.st_xl,d.styleid,d.style_label,d.st_bd,k.supplierid,k.s_name AS supplier_s_name,k.f_name AS supplier_f_name,d.s_name,d.helpid,e.colorid,e.colorname,i.seatid,i.defseatid,d.j_cost, d.j_price,d.x_price,b.discount,b.s_price,b.nums,g.KeyId,m.k_num AS 库存
INTO #Temp1
FROM dbo.u_sell a
INNER JOIN dbo.u_sellsub b ON a.id=b.code
INNER JOIN dbo.b_clothing c ON b.clothing_id=c.id
INNER JOIN dbo.b_style AS d ON c.style_id=d.id
INNER JOIN dbo.b_color AS e ON c.color_id=e.id
INNER JOIN dbo.b_size AS f ON c.size_id=f.id
INNER JOIN #Temp AS g ON g.SType=d.rptsizegrp_id AND g.SizeId=f.id
INNER JOIN dbo.b_depot h ON h.id=a.depot_id
LEFT JOIN (
    SELECT a.style_id,a.color_id,MAX(a.defseatid) AS defseatid,
    STUFF((SELECT ',' + seatid FROM #temp_seat t1 WHERE t1.style_id = a.style_id AND t1.color_id = a.color_id for xml path('')),1,1,'') AS seatid
    FROM #temp_seat as a 
    GROUP BY a.style_id,a.color_id
) i ON i.style_id=d.id and i.color_id=e.id
LEFT JOIN dbo.b_supplier k ON k.id=d.supplier_id
LEFT JOIN #temp_stock AS m ON m.depot_id = a.setdepot_id AND m.style_id = d.id AND m.color_id = e.id
WHERE CHARINDEX(''',''' + CONVERT(NVARCHAR(MAX), b.code) + ''',''', ''',''' + @id + ''',''') > 0 AND b.nums!=0;

WITH sub AS
(
    SELECT a.*,b.jcsums,b.jpsums,b.xpsums,b.spsums,b.total
	FROM #Temp1 AS a 
	INNER JOIN
	(
		SELECT a.code,a.depotid,a.depot_name,a.styleid,a.colorid,a.discount,a.s_price,SUM(a.nums*a.j_cost) AS jcsums,SUM(a.nums*a.j_price) AS jpsums,SUM(a.nums*a.x_price) AS xpsums,SUM(a.nums*a.s_price) AS spsums, SUM(a.nums) AS total
		FROM #Temp1 a
		GROUP BY a.code,a.depotid,a.depot_name,a.styleid,a.colorid,a.discount,a.s_price
	) AS b ON b.code = a.code AND a.styleid = b.styleid AND a.colorid = b.colorid AND (a.discount = b.discount OR (a.discount IS NULL AND b.discount IS NULL)) AND (a.s_price = b.s_price OR (a.s_price IS NULL AND b.s_price IS NULL))
)
SELECT ROW_NUMBER() OVER(ORDER BY a.seatid,styleid,colorid,a.depotid,a.depot_name,a.code,total desc) AS xuhao,selltype as 单据类型,a.depotid AS 店铺编号,a.depot_name AS 店铺名称,a.code AS 单号,a.st_type AS 款式种类,a.st_xl AS 小类,a.styleid AS 款式编号,s_name AS 款式名称,style_label as 款式说明,st_bd AS 款式波段,helpid AS 助记码,supplierid AS 款式供应商编号,supplier_s_name AS 款式供应商简称,supplier_f_name AS 款式供应商全称,a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,a.seatid,a.defseatid AS 默认仓位,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额
,Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,Size10,Size11,Size12,Size13,Size14,
total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)+ISNULL(Size7,0)+ISNULL(Size8,0)+ISNULL(Size9,0)+ISNULL(Size10,0)+ISNULL(Size11,0)+ISNULL(Size12,0)+ISNULL(Size13,0)+ISNULL(Size14,0)) AS Size15,total AS 小计,库存
into {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,Size10,Size11,Size12,Size13,Size14)) AS A 
ORDER BY a.seatid,styleid,colorid,a.depotid,a.depot_name,a.code,total desc

create clustered index idx_{1} on {0}(xuhao)";

            // The sub CTE attaches totals per bill, depot, style, colour, discount and settle
            // price, compared null-safely. These are the amounts nums × j_cost, j_price, x_price
            // and s_price, plus the quantity total. PIVOT spreads only Size1–Size14, and Size15 is
            // derived as total minus those 14. Example: total 10 with Size1–Size14 summing to 7
            // gives Size15 = 3, which covers the 15th size and every later one. {1} is filled from
            // CloudHelper.NewId() to name the clustered index on xuhao.
            db.Execute(string.Format(sql, sub_table, Cloud.Public.CloudHelper.NewId()), new { id });
            // Runs after the detail table exists, because it overwrites values the batch just
            // computed.
            if (!byviewcost)
            {
                // Sets both cost columns, 成本金额 and 成本, to 0 through an Update call whose third
                // argument is null.
                db.Update(sub_table, new { 成本金额 = 0, 成本 = 0 }, null);
            }
            if (!byviewpirce)
            {
                // Sets 原价金额, 原价 and 现价 to 0 when price viewing is not allowed. The settle price
                // and its amount (结算价, 结算金额) are not changed.
                db.Update(sub_table, new { 原价金额 = 0, 原价 = 0, 现价 = 0 }, null);
            }
        }
        /// <summary>
        /// 创建打印单据临时表(合并单据二维--指定排序字段)
        /// </summary>
        public void GetPrintMergePickTableTwoDimenOrder1(DbBase db, string main_table, string sub_table, string id, string company, string orderby, bool byviewcost, bool byviewpirce) {
            string sql = null;

            // The same size-header script as in GetPrintMergePickTableTwoDimen. Each report size
            // group becomes one row of up to 15 trimmed size labels in main_table.
            sql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_sell a
	INNER JOIN u_sellstyle b ON a.id=b.code
	WHERE CHARINDEX(''',''' + CONVERT(NVARCHAR(MAX), a.id) + ''',''', ''',''' + @id + ''',''') > 0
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
            // Fills only main_table; @id is the same delimited id list used by every query here.
            db.Execute(string.Format(sql, main_table), new { id });

            // Matches the second batch of GetPrintMergePickTableTwoDimen, with one difference. The
            // row numbering for xuhao and the final ORDER BY both use {2}, so the caller's
            // ordering decides both the numbering and the clustered index order. Overflow sizes
            // still fold into Size15 by subtraction from total.
            sql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_sell a
	INNER JOIN u_sellstyle b ON a.id=b.code
	WHERE CHARINDEX(''',''' + CONVERT(NVARCHAR(MAX), a.id) + ''',''', ''',''' + @id + ''',''') > 0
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

--计算库存数量
IF OBJECT_ID('tempdb..#temp_stock')<>0 DROP TABLE #temp_stock
SELECT a.depot_id,d.id AS style_id,e.id AS color_id,SUM(a.k_num) AS k_num
INTO #temp_stock
FROM dbo.view_b_stock AS a
INNER JOIN (
	SELECT t1.setdepot_id,t2.clothing_id
	FROM dbo.u_sell AS t1
	LEFT JOIN dbo.u_sellsub AS t2 ON t1.id = t2.code
	WHERE CHARINDEX(''',''' + CONVERT(NVARCHAR(MAX), t1.id) + ''',''', ''',''' + @id + ''',''') > 0
) AS b ON a.depot_id = b.setdepot_id AND a.clothing_id = b.clothing_id
INNER JOIN b_clothing AS c ON a.clothing_id = c.id
INNER JOIN b_style AS d ON c.style_id = d.id 
INNER JOIN b_color AS e ON c.color_id = e.id 
WHERE ISNULL(a.k_num,0) != 0
GROUP BY a.depot_id,d.id,e.id

SELECT a.selltype,h.depotid,h.s_name AS depot_name,a.code,d.st_type,d.st_xl,d.styleid,d.style_label,d.st_bd,k.supplierid,k.s_name AS supplier_s_name,k.f_name AS supplier_f_name,d.s_name,d.helpid,e.colorid,e.colorname,i.seatid,i.defseatid,d.j_cost, d.j_price,d.x_price,b.discount,b.s_price,b.nums,g.KeyId,m.k_num AS 库存
INTO #Temp1
FROM dbo.u_sell a
INNER JOIN dbo.u_sellsub b ON a.id=b.code
INNER JOIN dbo.b_clothing c ON b.clothing_id=c.id
INNER JOIN dbo.b_style AS d ON c.style_id=d.id
INNER JOIN dbo.b_color AS e ON c.color_id=e.id
INNER JOIN dbo.b_size AS f ON c.size_id=f.id
INNER JOIN #Temp AS g ON g.SType=d.rptsizegrp_id AND g.SizeId=f.id
INNER JOIN dbo.b_depot h ON h.id=a.depot_id
LEFT JOIN (
    SELECT a.style_id,a.color_id,MAX(a.defseatid) AS defseatid,
    STUFF((SELECT ',' + seatid FROM #temp_seat t1 WHERE t1.style_id = a.style_id AND t1.color_id = a.color_id for xml path('')),1,1,'') AS seatid
    FROM #temp_seat as a 
    GROUP BY a.style_id,a.color_id
) i ON i.style_id=d.id and i.color_id=e.id
LEFT JOIN dbo.b_supplier k ON k.id=d.supplier_id
LEFT JOIN #temp_stock AS m ON m.depot_id = a.setdepot_id AND m.style_id = d.id AND m.color_id = e.id
WHERE CHARINDEX(''',''' + CONVERT(NVARCHAR(MAX), b.code) + ''',''', ''',''' + @id + ''',''') > 0 AND b.nums!=0;

WITH sub AS
(
    SELECT a.*,b.jcsums,b.jpsums,b.xpsums,b.spsums,b.total
	FROM #Temp1 AS a 
	INNER JOIN
	(
		SELECT a.code,a.depotid,a.depot_name,a.styleid,a.colorid,a.discount,a.s_price,SUM(a.nums*a.j_cost) AS jcsums,SUM(a.nums*a.j_price) AS jpsums,SUM(a.nums*a.x_price) AS xpsums,SUM(a.nums*a.s_price) AS spsums,SUM(a.nums) AS total
		FROM #Temp1 a
		GROUP BY a.code,a.depotid,a.depot_name,a.styleid,a.colorid,a.discount,a.s_price
	) AS b ON b.code = a.code AND a.styleid = b.styleid AND a.colorid = b.colorid AND (a.discount = b.discount OR (a.discount IS NULL AND b.discount IS NULL)) AND (a.s_price = b.s_price OR (a.s_price IS NULL AND b.s_price IS NULL))
)
SELECT ROW_NUMBER() OVER(ORDER BY {2}) AS xuhao,selltype as 单据类型,a.depotid AS 店铺编号,a.depot_name AS 店铺名称,a.code AS 单号,a.st_type AS 款式种类,a.st_xl AS 小类,a.styleid AS 款式编号,s_name AS 款式名称,style_label as 款式说明,st_bd AS 款式波段,helpid AS 助记码,supplierid AS 款式供应商编号,supplier_s_name AS 款式供应商简称,supplier_f_name AS 款式供应商全称,a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,a.seatid,a.defseatid AS 默认仓位,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额
,Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,Size10,Size11,Size12,Size13,Size14,
total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)+ISNULL(Size7,0)+ISNULL(Size8,0)+ISNULL(Size9,0)+ISNULL(Size10,0)+ISNULL(Size11,0)+ISNULL(Size12,0)+ISNULL(Size13,0)+ISNULL(Size14,0)) AS Size15,total AS 小计,库存
into {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,Size10,Size11,Size12,Size13,Size14)) AS A 
ORDER BY {2}

create clustered index idx_{1} on {0}(xuhao)";

            // orderby is placed into the SQL text exactly as given, in two spots. It must
            // therefore be a valid ORDER BY list over the columns of the sub CTE (for example
            // a.seatid,styleid,colorid). Otherwise the batch fails before sub_table is created.
            db.Execute(string.Format(sql, sub_table, Cloud.Public.CloudHelper.NewId(), orderby), new { id });
            // Zeroing happens after both tables are built. It touches main_table as well as the
            // cost columns 成本金额 and 成本 of sub_table.
            if (!byviewcost)
            {
                db.Update(main_table, new { jcsums = 0 }, null);
                db.Update(sub_table, new { 成本金额 = 0, 成本 = 0 }, null);
            }
            // When price viewing is not allowed, jpsums in main_table and the columns 原价金额, 原价 and
            // 现价 in sub_table are set to 0. Settle-price values stay as computed.
            if (!byviewpirce)
            {
                db.Update(main_table, new { jpsums = 0 }, null);
                db.Update(sub_table, new { 原价金额 = 0, 原价 = 0, 现价 = 0 }, null);
            }
        }
    }
}
