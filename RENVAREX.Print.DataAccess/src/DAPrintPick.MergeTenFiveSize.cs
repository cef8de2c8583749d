/*
 * Builds report tables for printing a merged pick bill by running T-SQL scripts through DbBase,
 * each of which creates its caller-named table with SELECT ... INTO. Both methods first write the
 * same header into main_table, choosing waybill data or depot data by asking whether u_logistics
 * has a row for the bill. They then write size-pivoted detail rows, and the first method also
 * writes a separate table of size headings. The cost and price flags are applied last, as updates
 * to tables that already exist, so each Update must follow the Execute that creates its table.
 * Each script drops its temporary tables before creating them, because a temporary table created
 * by a batch lives on in the session and a second SELECT INTO or CREATE TABLE with the same name
 * would fail.
 */
using System.Data.SqlClient;



using Cloud.Public;

using Cloud.Public.Entity;



namespace RENVAREX.Print.DataAccess

{
    public partial class DAPrintPick

    {

        /// <summary>
        /// Fills three report tables for one merged pick bill: the header in main_table, the size
        /// headings per size group in size_table, and one row per style and colour in sub_table.
        /// The table names are formatted straight into the SQL, so they must be table names the
        /// caller controls.
        /// </summary>
        public void GetPrintMergePickRisesTenFiveSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)

        {

            #region main_table  未按物流运单查找

            // Collects every sales order merged into this pick bill so that their codes and
            // comments can be joined into one comma-separated field each. STUFF removes the
            // leading comma.
            string mainSql = @"IF OBJECT_ID('tempdb..#temp_merge')<>0 DROP TABLE #temp_merge

SELECT a.code as id,b.code AS bill_code,b.comment AS bill_comment

INTO #temp_merge

FROM u_selljhcode a 

INNER JOIN dbo.u_sell b ON a.cz_id=b.id

WHERE a.code=@id

SELECT  @company AS company,
        a.[id] ,
        a.[states] ,
        a.[code] ,
        a.[bill] ,
        a.[cz_id] ,
        a.[cz_code] ,
        a.[type_id] ,
        a.[d_type] ,
        a.[set_date] ,
        a.[get_date] ,
        a.[znums] ,
        a.[spsums] ,
        a.[xpsums] ,
        a.[jcsums] ,
        a.[jpsums] ,
        a.[crdate] ,
        a.[comment] ,
        a.[chk_sure] ,
        a.[chk_date] ,
        a.[chk_user] ,
        a.[chk_name] ,
        a.[chk_comment] ,
        a.[sure] ,
        a.[sure_date] ,
        a.[sure_user] ,
        a.[sure_name] ,
        a.[cr_date] ,
        a.[cr_user] ,
        a.[cr_name] ,
        a.[sure_comment] ,
        a.[update_name] ,
        a.[update_date] ,
        a.[backrate] ,
        a.[backdate] ,
        a.[selltype] ,
        a.[refnums] ,
        [refstates] ,
        b.depotid AS setdepot_id ,
        b.s_name AS setdepot_name ,
        c.depotid ,
        c.s_name AS depot_name,
        c.st_container_type,
        d.merge_code,
        d.merge_comment,
        (SELECT SUM(t1.nums) FROM u_selljhsub t1 WHERE t1.code=a.id) AS sub_znums,";

            // When a logistics waybill exists for the bill, shipping and courier details come from
            // it, joined by an inner join. Otherwise the sender and receiver come from the two
            // depots, and the waybill fields are empty strings.
            if (db.ExistsSql("select top 1 1 from u_logistics where code=@id", new { id = id }))
            {
                // Waybill tail. The inner join to u_logistics keeps the header only where a
                // waybill row's code equals the bill id, and if several waybill rows share that
                // code, the header gets one row for each of them. The column names and their order
                // match the depot tail below, so main_table gets the same column names from either
                // branch.
                mainSql += @"e.set_date AS 寄件日期,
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
FROM  dbo.u_selljh a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
INNER JOIN (
    SELECT a.id,STUFF((select ','+t1.bill_code from #temp_merge t1 WHERE t1.id=a.id for xml path('')),1,1,'') AS merge_code,
           STUFF((select ','+t1.bill_comment from #temp_merge t1 WHERE t1.id = a.id for xml path('')),1,1,'') AS merge_comment
    FROM #temp_merge as a 
    GROUP BY a.id
) d on a.id=d.id
INNER JOIN u_logistics e ON a.id=e.code
WHERE a.id=@id";
            }
            else
            {
                // Depot tail. The company columns prefer the depot's full name: an f_name that is
                // NULL or '' falls back to s_name, so a depot with an empty f_name and a set
                // s_name prints s_name. The count, weight and freight columns are string literals
                // here, so in this branch those columns of main_table are text. In both branches
                // the inner join to the subquery d drops the header when no u_selljhcode row for
                // the bill joins to a u_sell row; SELECT INTO still creates main_table, but it
                // stays empty.
                mainSql += @"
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
FROM  dbo.u_selljh a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
INNER JOIN (
    SELECT a.id,STUFF((select ','+t1.bill_code from #temp_merge t1 WHERE t1.id=a.id for xml path('')),1,1,'') AS merge_code,
           STUFF((select ','+t1.bill_comment from #temp_merge t1 WHERE t1.id = a.id for xml path('')),1,1,'') AS merge_comment
    FROM #temp_merge as a 
    GROUP BY a.id
) d on a.id=d.id
WHERE a.id=@id";
            }
            // A null company is passed as an empty string so that the header always has a company
            // value.
            db.Execute(string.Format(mainSql, main_table), new { id = id, company = company ?? "" });

            #endregion

            #region size_table

            // Each style's report size group is numbered Size1, Size2 and so on by show order,
            // positions past fifteen are deleted, and the rest are pivoted into one heading row
            // per size group. The detail query repeats this numbering with size ids, so the two
            // must rank sizes the same way for the columns to line up.
            string sizeSql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
    SELECT b.style_id 
    FROM dbo.u_selljhsub a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
    WHERE ISNULL(a.nums,0)!=0 AND a.code=@BillID
    GROUP BY b.style_id 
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

            // size_table gets one row per report size group (SType) used by a style that has a
            // nonzero quantity on the bill. Its columns hold size codes, trimmed on both sides
            // before the pivot. A group whose show order yields three sizes fills Size1 to Size3
            // and leaves Size4 to Size15 null. The #Temp built here is not shared with the detail
            // script: that script runs as its own Execute, drops #Temp and builds it again from
            // size ids.
            db.Execute(string.Format(sizeSql, size_table), new { id = id });

            #endregion

            #region sub_table

            #region 01一明细
            // Detail rows are pivoted into fourteen size columns, and Size15 is the style/colour
            // total minus Size1 to Size14. For example, a total of 40 with 12, 10 and 8 in the
            // first three sizes gives Size15 = 40 - 30 = 10. In a size group of more than fifteen
            // sizes, #Temp numbers the later ones Size15, so they land there too.
            string subSql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
    FROM dbo.u_selljhsub a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
    WHERE ISNULL(a.nums,0)!=0 AND a.code=@BillID
    GROUP BY b.style_id 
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
FROM u_selljh a
LEFT JOIN u_selljhsub b ON a.id = b.code
LEFT JOIN b_clothing d1 ON b.clothing_id = d1.id
LEFT JOIN view_depot_clothing_seat c1 ON a.setdepot_id = c1.depot_id AND b.clothing_id = c1.clothing_id
LEFT JOIN b_seat s1 ON c1.seat_id = s1.id
LEFT JOIN b_seat s2 ON c1.defseat_id = s2.id
WHERE a.id = @id
GROUP BY d1.style_id,d1.color_id,s1.seatid,s2.seatid;

SELECT d.styleid,k.supplierid,k.s_name AS supplier_s_name,k.f_name AS supplier_f_name,d.s_name,
       d.helpid,e.colorid,e.colorname,d.j_cost,d.j_price,d.x_price,d.st_type,d.st_xl,d.style_label,
       d.st_bd,b.nums,g.KeyId,i.seatid,i.defseatid,b.s_price,b.discount
INTO #Temp1
FROM dbo.u_selljhsub b
INNER JOIN dbo.b_clothing c ON b.clothing_id=c.id
INNER JOIN dbo.b_style AS d ON c.style_id=d.id
INNER JOIN dbo.b_color AS e ON c.color_id=e.id
INNER JOIN dbo.b_size AS f ON c.size_id=f.id
INNER JOIN #Temp AS g ON g.SType=d.rptsizegrp_id AND g.SizeId=f.id
LEFT JOIN (
    SELECT a.style_id,a.color_id,MAX(a.defseatid) AS defseatid,
    STUFF((SELECT ',' + seatid FROM #temp_seat t1 WHERE t1.style_id = a.style_id AND t1.color_id = a.color_id for xml path('')),1,1,'') AS seatid
    FROM #temp_seat as a 
    GROUP BY a.style_id,a.color_id
) i ON  i.style_id=d.id and i.color_id=e.id
LEFT JOIN dbo.b_supplier k ON k.id=d.supplier_id
WHERE b.code = @BillID AND b.nums!=0;

WITH sub AS
(
    SELECT a.*,b.jcsums,b.jpsums,b.xpsums,b.total,b.spsums
	FROM #Temp1 AS a 
	INNER JOIN
	(
		SELECT styleid,colorid,a.discount,a.s_price,SUM(a.nums*a.j_cost) AS jcsums,SUM(a.nums*a.j_price) AS jpsums,SUM(a.nums*a.x_price) AS xpsums, SUM(a.nums) AS total,sum(nums * s_price) spsums
		FROM #Temp1 a
		GROUP BY a.styleid,a.colorid,a.discount,a.s_price
	) AS b ON a.styleid = b.styleid AND a.colorid = b.colorid
		AND (a.discount = b.discount OR (a.discount IS NULL AND b.discount IS NULL))
		AND (a.s_price = b.s_price OR (a.s_price IS NULL AND b.s_price IS NULL))
)
SELECT ROW_NUMBER() OVER(ORDER BY styleid,colorid) AS xuhao,a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,style_label as 款式说明,st_bd as 款式波段,a.st_type AS 种类,a.st_xl AS 小类,supplierid AS 款式供应商编号,supplier_s_name AS 款式供应商简称,supplier_f_name AS 款式供应商全称,a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,a.seatid,a.defseatid AS 默认仓位,j_cost AS 成本,j_price AS 原价,x_price AS 现价,s_price 结算价,a.discount 折扣,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums 结算金额,Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,Size10,Size11,Size12,Size13,Size14,total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)+ISNULL(Size7,0)+ISNULL(Size8,0)+ISNULL(Size9,0)+ISNULL(Size10,0)+ISNULL(Size11,0)+ISNULL(Size12,0)+ISNULL(Size13,0)+ISNULL(Size14,0)) AS Size15,total AS 小计
into {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,Size10,Size11,Size12,Size13,Size14)) AS A 
ORDER BY styleid,colorid

create clustered index idx_xuhao on {0}(xuhao)";
            #endregion

            // The detail rows are written with a clustered index on xuhao, which is the style and
            // colour order.
            db.Execute(string.Format(subSql, sub_table), new { id = id });

            #endregion

            // When cost may not be shown, the header and detail cost and original-price totals,
            // and the detail cost, are zeroed in the report tables after they are built.
            if (byviewcost == false)
            {
                // The property names match the header columns jcsums and jpsums selected from
                // u_selljh, so renaming those columns in mainSql means renaming them here as well.
                db.Update(main_table, new { jcsums = 0, jpsums = 0 });
                // Runs only after the detail table exists, since it changes rows already written
                // into sub_table; it zeroes the cost and the cost and original-price totals on
                // every detail row.
                db.Update(sub_table, new { 成本 = 0, 成本金额 = 0, 原价金额 = 0 });
            }
            // When price may not be shown, only the header settlement total is zeroed.
            if (byviewpirce == false)
            {
                // This check does not depend on the cost flag. With both flags false, the header
                // ends with jcsums, jpsums and spsums all set to zero.
                db.Update(main_table, new { spsums = 0 });
            }
        }

        /// <summary>
        /// Builds the same header as the method above, but a single sub_table with the size
        /// headings carried on every detail row. Detail rows are grouped by ship-from depot,
        /// destination depot, style, colour, bin and current price.
        /// </summary>
        public void GetPrintPickMergeTenFiveSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {

            #region main_table 未按物流运单查找

            // Same header script as the first method, column for column, so the two report layouts
            // get header tables of the same shape. #temp_merge holds one row per sales order
            // linked to the bill through u_selljhcode; a bill linked to orders A and B gets
            // merge_code 'A,B' and the two comments joined the same way.
            string mainSql = @"IF OBJECT_ID('tempdb..#temp_merge')<>0 DROP TABLE #temp_merge
SELECT a.code as id,b.code AS bill_code,b.comment AS bill_comment
INTO #temp_merge
FROM u_selljhcode a 
INNER JOIN dbo.u_sell b ON a.cz_id=b.id
WHERE a.code=@id

SELECT  @company AS company,
        a.[id] ,
        a.[states] ,
        a.[code] ,
        a.[bill] ,
        a.[cz_id] ,
        a.[cz_code] ,
        a.[type_id] ,
        a.[d_type] ,
        a.[set_date] ,
        a.[get_date] ,
        a.[znums] ,
        a.[spsums] ,
        a.[xpsums] ,
        a.[jcsums] ,
        a.[jpsums] ,
        a.[crdate] ,
        a.[comment] ,
        a.[chk_sure] ,
        a.[chk_date] ,
        a.[chk_user] ,
        a.[chk_name] ,
        a.[chk_comment] ,
        a.[sure] ,
        a.[sure_date] ,
        a.[sure_user] ,
        a.[sure_name] ,
        a.[cr_date] ,
        a.[cr_user] ,
        a.[cr_name] ,
        a.[sure_comment] ,
        a.[update_name] ,
        a.[update_date] ,
        a.[backrate] ,
        a.[backdate] ,
        a.[selltype] ,
        a.[refnums] ,
        [refstates] ,
        b.depotid AS setdepot_id ,
        b.s_name AS setdepot_name ,
        c.depotid ,
        c.s_name AS depot_name,
        c.st_container_type,
        d.merge_code,
        d.merge_comment,
        (SELECT SUM(t1.nums) FROM u_selljhsub t1 WHERE t1.code=a.id) AS sub_znums,";

            // The waybill check runs once per call with the bill id, and its answer decides which
            // of the two SELECT tails is appended before mainSql runs.
            if (db.ExistsSql("select top 1 1 from u_logistics where code=@id", new { id = id }))
            {
                // Shipping, courier, count, weight and freight columns are read from u_logistics.
                // The inner join on code limits the header to a bill that has a waybill, with one
                // header row per matching waybill row.
                mainSql += @"e.set_date AS 寄件日期,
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
FROM  dbo.u_selljh a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
INNER JOIN (
    SELECT a.id,STUFF((select ','+t1.bill_code from #temp_merge t1 WHERE t1.id=a.id for xml path('')),1,1,'') AS merge_code,
                STUFF((select ','+t1.bill_comment from #temp_merge t1 WHERE t1.id = a.id for xml path('')),1,1,'') AS merge_comment
    FROM #temp_merge as a 
    GROUP BY a.id
) d on a.id=d.id
INNER JOIN u_logistics e ON a.id=e.code
WHERE a.id=@id";
            }
            else
            {
                // Sender and receiver details come from the ship-from depot b and the destination
                // depot c, using the full name when it is not empty. Every column that only a
                // waybill can supply is an empty string.
                mainSql += @"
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
FROM  dbo.u_selljh a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
INNER JOIN (
    SELECT a.id,STUFF((select ','+t1.bill_code from #temp_merge t1 WHERE t1.id=a.id for xml path('')),1,1,'') AS merge_code,
                STUFF((select ','+t1.bill_comment from #temp_merge t1 WHERE t1.id = a.id for xml path('')),1,1,'') AS merge_comment
    FROM #temp_merge as a 
    GROUP BY a.id
) d on a.id=d.id
WHERE a.id=@id";
            }
            // string.Format puts the table name in place of {0} before execution, while the bill
            // id and the company are bound as parameters. The header SQL holds no other braces, so
            // Format changes nothing else in it.
            db.Execute(string.Format(mainSql, main_table), new { id = id, company = company ?? "" });

            #endregion

            #region sub_table 

            #region 02二调拨城市、款式、颜色
            // Size positions here are numbered by the order of the sizes actually present on this
            // bill, not by each style's report size group, so every row of the table shares one
            // set of headings. A size with no #TempSize match is placed in position 11.
            string subSql = @"
IF OBJECT_ID('tempdb..#TempSize')<>0 DROP TABLE #TempSize;	   
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;	
IF OBJECT_ID('tempdb..#Temp2')<>0 DROP TABLE #Temp2;	    

SELECT IDENTITY(INT, 1, 1) AS KeyID, sub.sizeid, sub.sizename
INTO #TempSize
FROM b_size AS sub
INNER JOIN
(
	SELECT b.size_id
	FROM dbo.u_selljhsub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	WHERE a.code=@id
	GROUP BY b.size_id
) AS b ON sub.id =  b.size_id
ORDER BY sub.showorder

IF OBJECT_ID('tempdb..#temp_seat') <> 0 DROP TABLE #temp_seat;
SELECT d1.style_id,d1.color_id,s1.seatid,s2.seatid AS defseatid
INTO #temp_seat
FROM u_selljh a
LEFT JOIN u_selljhsub b ON a.id = b.code
LEFT JOIN b_clothing d1 ON b.clothing_id = d1.id
LEFT JOIN view_depot_clothing_seat c1 ON a.setdepot_id = c1.depot_id AND b.clothing_id = c1.clothing_id
LEFT JOIN b_seat s1 ON c1.seat_id = s1.id
LEFT JOIN b_seat s2 ON c1.defseat_id = s2.id
WHERE a.id = @id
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
        b.x_price,
        a.comment,    
        k.seatid,
        k.defseatid,
        CASE WHEN g.KeyID IS NOT NULL THEN g.KeyID ELSE 11 END AS KeyID
INTO #Temp1
FROM dbo.u_selljh a
INNER JOIN u_selljhsub b ON a.id=b.code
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
WHERE a.id=@id AND b.nums!=0;

SELECT ROW_NUMBER() OVER(ORDER BY a.depotid,a.styleid,a.colorid) AS xuhao,a.setdepotid AS 发货地编号,MAX(a.setdepot_name) AS 发货地名称, a.depotid AS 收货地编号,MAX(a.depot_name) AS 收货地名称, a.styleid AS 款式编号,MAX(a.style_name) AS 款式名称,a.style_label AS 款式说明,a.st_bd AS 款式波段, a.colorid AS 颜色编号,MAX(a.color_name) AS 颜色名称, MAX(a.color)AS 颜色,a.seatid AS 仓位,a.defseatid AS 默认仓位,a.supplierid AS 款式供应商编号,MAX(a.supplier_name) AS 款式供应商名称,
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
SUM(CASE WHEN KeyID = 1 THEN A.nums ELSE null END) AS size1,
SUM(CASE WHEN KeyID = 2 THEN A.nums ELSE null END) AS size2,
SUM(CASE WHEN KeyID = 3 THEN A.nums ELSE null END) AS size3,
SUM(CASE WHEN KeyID = 4 THEN A.nums ELSE null END) AS size4,
SUM(CASE WHEN KeyID = 5 THEN A.nums ELSE null END) AS size5,
SUM(CASE WHEN KeyID = 6 THEN A.nums ELSE null END) AS size6,
SUM(CASE WHEN KeyID = 7 THEN A.nums ELSE null END) AS size7,
SUM(CASE WHEN KeyID = 8 THEN A.nums ELSE null END) AS size8,
SUM(CASE WHEN KeyID = 9 THEN A.nums ELSE null END) AS size9,
SUM(CASE WHEN KeyID = 10 THEN A.nums ELSE null END) AS size10,
SUM(CASE WHEN KeyID = 11 THEN A.nums ELSE null END) AS size11,
SUM(CASE WHEN KeyID = 12 THEN A.nums ELSE null END) AS size12,
SUM(CASE WHEN KeyID = 13 THEN A.nums ELSE null END) AS size13,
SUM(CASE WHEN KeyID = 14 THEN A.nums ELSE null END) AS size14,
SUM(A.nums)
- SUM(CASE WHEN KeyID = 1 THEN A.nums ELSE 0 END)
- SUM(CASE WHEN KeyID = 2 THEN A.nums ELSE 0 END)
- SUM(CASE WHEN KeyID = 3 THEN A.nums ELSE 0 END)
- SUM(CASE WHEN KeyID = 4 THEN A.nums ELSE 0 END)
- SUM(CASE WHEN KeyID = 5 THEN A.nums ELSE 0 END)
- SUM(CASE WHEN KeyID = 6 THEN A.nums ELSE 0 END)
- SUM(CASE WHEN KeyID = 7 THEN A.nums ELSE 0 END)
- SUM(CASE WHEN KeyID = 8 THEN A.nums ELSE 0 END)
- SUM(CASE WHEN KeyID = 9 THEN A.nums ELSE 0 END)
- SUM(CASE WHEN KeyID = 10 THEN A.nums ELSE 0 END)
- SUM(CASE WHEN KeyID = 11 THEN A.nums ELSE 0 END)
- SUM(CASE WHEN KeyID = 12 THEN A.nums ELSE 0 END)
- SUM(CASE WHEN KeyID = 13 THEN A.nums ELSE 0 END)
- SUM(CASE WHEN KeyID = 14 THEN A.nums ELSE 0 END) AS size15,
SUM(A.nums) AS 小计,a.x_price AS 现价,a.x_price * SUM(A.nums) AS 现价金额
INTO {0}
FROM #Temp1 AS a
GROUP BY a.supplierid,setdepotid,a.depotid,a.styleid,colorid,a.helpid,a.style_label,a.st_bd,a.seatid,a.defseatid,a.x_price
ORDER BY a.depotid,a.styleid,a.colorid

create clustered index idx_xuhao on {0}(xuhao)";
            #endregion
            // Detail rows are grouped by supplier, both depots, style, colour, help code, label,
            // band, bin and the line's current price. One style and colour sold at two prices
            // therefore gives two rows: 3 pieces at 100 and 2 at 90 yield 现价金额 of 300 and 180. The
            // 尺码 and 尺码编号 columns are subqueries that do not depend on the row, so every row
            // carries the same fifteen headings. Sizes ranked past 14 on the bill are counted only
            // in size15, the remainder of the total.
            db.Execute(string.Format(subSql, sub_table), new { id = id });

            #endregion

            // This method zeroes only the header cost total; the detail table here holds no
            // cost columns.
            if (byviewcost == false)
            {
                // jpsums keeps its selected value here, while the first method clears it together
                // with jcsums.
                db.Update(main_table, new { jcsums = 0 });
            }

            // The price flag only changes the header; neither flag changes the detail 现价 and 现价金额
            // columns in this method.
            if (byviewpirce == false)
            {
                // Like every flag update, this runs after main_table exists; called before the
                // header Execute, it would find no table to update.
                db.Update(main_table, new { spsums = 0 });
            }

        }
    }
}
