/*
 * Validates spreadsheet rows staged in a table, then imports the rows that pass, for style-color
 * price changes, hang-tag labels, replacement item numbers, suppliers and member records. Each
 * Check method copies the staged table into #temp under English column names and left-joins the
 * reference tables. It marks failing rows with states -1 and a reason text, then writes the result
 * into the table named by invalid_temp, ordered by states so failures come first. The matching
 * Add, Update or Get method is given that table and reads only rows still at 0 (or not -1), so the
 * Check call for the same data has to run first. When several checks fail for one row, each UPDATE
 * overwrites states_text, so the row keeps the reason from the last check it fails.
 */
using Cloud.Public;
using System;
using System.Linq;
using System.Text;

namespace RENVAREX.ExcelTools.DataAccess
{
    public partial class DAArchives
    {
        /// <summary>
        /// 校验颜色进价导入
        /// </summary>
        public void CheckpricechangeDataJg(DbBase db, string invalid_temp, string temp_excel)
        {
            // The sheet must have the headers 款式编码, 颜色编码, 折扣 and 结算价, because the CTE reads them
            // by name and the batch fails on a missing column.
            StringBuilder sqlsb = new StringBuilder();
            // #temp is dropped first because SELECT INTO fails if a table of that name already
            // exists in the session. An unknown style leaves style_states NULL, which ISNULL turns
            // into '0', so the row is first marked 款式未启用. The later 款式编码不存在 update then replaces
            // that text, because the existence checks come after the enabled checks.
            sqlsb.AppendLine(@"IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT CAST('0' AS int) AS states
    ,CAST('可导入' AS VARCHAR(50)) AS states_text
    ,款式编码 AS styleid
    ,颜色编码 AS colorid
    ,折扣 AS discount
    ,结算价 AS s_price
    FROM " + temp_excel + @" a
) 
SELECT 
b.states AS style_states,
c.states AS color_states,
f.states AS stycol_states,
b.styleid as isstyleid,
c.colorid AS iscolorid,
f.id as isstylecolor,
a.*
INTO #temp
FROM sub a
LEFT JOIN b_style b on a.styleid=b.styleid
LEFT JOIN b_color c on a.colorid=c.colorid
LEFT JOIN b_stylesubc f on f.style_id=b.id AND f.color_id=c.id;

UPDATE #temp SET states=-1,states_text='款式未启用' WHERE ISNULL(style_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='颜色未启用' WHERE ISNULL(color_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式颜色未启用' WHERE ISNULL(stycol_states,'0')!='1';

UPDATE #temp SET states=-1,states_text='款式编码不存在' WHERE ISNULL(isstyleid,'')=''
UPDATE #temp SET states=-1,states_text='颜色编码不存在' WHERE ISNULL(iscolorid,'')=''
UPDATE #temp SET states=-1,states_text='款式颜色不存在' WHERE ISNULL(isstylecolor,'')='';

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states
");
            // Nothing is returned; callers read the outcome back from the invalid_temp table.
            db.Execute(sqlsb.ToString());
        }
        /// <summary>
        /// 获取标签
        /// </summary>
        public DbArray Getlabel(DbBase db)
        {
            // The 30-row cap matches the label_1 to label_30 columns that
            // AddExcelDataLabelDetailFiles writes. Ordering by boxid fixes which setting is
            // treated as 标签1, 标签2 and so on in CheckLabelDetailFilesDataValid.
            return db.Query("select top 30 * from b_style_tmlabelset order by boxid", new { });
        }
        /// <summary>
        /// 校验吊牌条码导入
        /// </summary>
        public void CheckLabelDetailFilesDataValid(DbBase db, string invalid_temp, string temp_excel, DbArray lab)
        {
            // Builds one extra select-list entry per label setting. Each entry starts with a comma
            // so it can follow 尺码名称 AS size_name inside the CTE.
            StringBuilder lsb = new StringBuilder();
            for (int i = 0; i < lab.Count; i++)
            {
                // A setting with a fieldlabel maps the sheet column of that name to fieldname.
                // Otherwise the sheet column must be named 标签 plus the setting's 1-based position:
                // the third setting with an empty fieldlabel and fieldname label_3 yields " ,标签3
                // AS label_3".
                if (!string.IsNullOrEmpty((lab[i] as DbObject).GetString("fieldlabel")))
                {
                    lsb.AppendLine(" ," + (lab[i] as DbObject).GetString("fieldlabel") + " AS " + (lab[i] as DbObject).GetString("fieldname") + "");
                }
                else {
                    lsb.AppendLine(" ,标签" + (i+1) + " AS " + (lab[i] as DbObject).GetString("fieldname") + "");
                }
            }

            // The columns added here are the only label columns in invalid_temp.
            // AddExcelDataLabelDetailFiles reads label_1 to label_30 from that table, so each of
            // those names has to come from some setting's fieldname.
            StringBuilder sqlsb = new StringBuilder();
            // Style, color and size are resolved through the b_clothing row found by the item
            // number. The sheet's own style, color and size columns are copied but never compared.
            // NULL item numbers fail the duplicate join's equality, so they are not marked 货号重复
            // and fall to 货号不能为空. A blank item number also has no b_clothing match, so its final
            // text is 发货货号不存在, the last check in the batch.
            sqlsb.AppendLine(@"IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT CAST('0' AS int) AS states
    ,CAST('可导入' AS VARCHAR(50)) AS states_text
    ,货号 AS clothingid
    ,旧货号 AS oldclothing
    ,款式编号 AS styleid
    ,款式名称 AS style_name
    ,颜色编号 AS colorid
    ,颜色名称 AS colorname
    ,尺码编号 AS sizeid
    ,尺码名称 AS size_name
    " + lsb.ToString() + @"
    FROM " + temp_excel + @" a
) 
SELECT 
b.states AS style_states,
c.states AS color_states,
f.states AS stycol_states,
g.states AS stysize_states,
b.styleid as isstyleid,
c.colorid AS iscolorid,
f.id as isstylecolor,
g.id as isstylesize,
a.*,
clo.id as clothing_id
INTO #temp
FROM sub a
LEFT JOIN b_clothing clo on a.clothingid=clo.clothingid
LEFT JOIN b_style b on clo.style_id=b.id
LEFT JOIN b_color c on clo.color_id=c.id
LEFT JOIN b_stylesubc f on f.style_id=b.id AND f.color_id=c.id
LEFT JOIN b_size s on clo.size_id=s.id
LEFT JOIN b_stylesubs g on g.style_id=b.id AND g.size_id=s.id;

WITH sub AS
(
    SELECT clothingid,COUNT(1) AS nums 
    FROM #temp
    GROUP BY clothingid
)
UPDATE a SET states=-1,states_text='货号重复'
FROM #temp a
INNER JOIN sub b ON a.clothingid=b.clothingid 
WHERE b.nums>=2;


UPDATE #temp SET states=-1,states_text='款式未启用' WHERE ISNULL(style_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='颜色未启用' WHERE ISNULL(color_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式颜色未启用' WHERE ISNULL(stycol_states,'0')!='1';
UPDATE #temp SET states=-1,states_text='款式尺码未启用' WHERE ISNULL(stysize_states,'0')!='1';

UPDATE #temp SET states=-1,states_text='货号不能为空' WHERE ISNULL(clothingid,'')='';

UPDATE #temp SET states=-1,states_text='款式编码不存在' WHERE ISNULL(isstyleid,'')=''
UPDATE #temp SET states=-1,states_text='颜色编码不存在' WHERE ISNULL(iscolorid,'')=''
UPDATE #temp SET states=-1,states_text='款式颜色不存在' WHERE ISNULL(isstylecolor,'')='';
UPDATE #temp SET states=-1,states_text='款式尺码不存在' WHERE ISNULL(isstylesize,'')='';
UPDATE #temp SET states=-1,states_text='发货货号不存在' WHERE ISNULL(clothing_id,'')='';

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states
");
            // The whole validation runs as a single batch, so #temp and invalid_temp are built in
            // the same session.
            db.Execute(sqlsb.ToString());
        }
        /// <summary>
        /// 批量插入标签
        /// </summary>
        public void AddExcelDataLabelDetailFiles(DbBase db, string tablename, DateTime cr_date, string cr_name)
        {

            StringBuilder sqlsb = new StringBuilder();
            // The MERGE is keyed on clothing_id. An existing label row has all 30 labels
            // overwritten, with NULL wherever the source is NULL, and keeps its old cr_name and
            // cr_date. A new row gets the caller's name and date. Because the duplicate check sets
            // repeated item numbers to -1, the states 0 source holds one row per item number, as
            // SQL Server rejects a MERGE that updates one target row twice.
            sqlsb.AppendFormat(@"
MERGE b_clothing_tmlabel AS aa
USING
(
	SELECT * FROM {0} a where a.states=0
	) bb ON aa.clothing_id=bb.clothing_id 
WHEN MATCHED THEN 
    UPDATE  
    SET label_1 = bb.label_1,
    label_2 = bb.label_2,
    label_3 = bb.label_3,
    label_4 = bb.label_4,
    label_5 = bb.label_5,
    label_6 = bb.label_6,
    label_7 = bb.label_7,
    label_8 = bb.label_8,
    label_9 = bb.label_9,
    label_10 = bb.label_10,
    label_11 = bb.label_11,
    label_12 = bb.label_12,
    label_13 = bb.label_13,
    label_14 = bb.label_14,
    label_15 = bb.label_15,
    label_16 = bb.label_16,
    label_17 = bb.label_17,
    label_18 = bb.label_18,
    label_19 = bb.label_19,
    label_20 = bb.label_20,
    label_21 = bb.label_21,
    label_22 = bb.label_22,
    label_23 = bb.label_23,
    label_24 = bb.label_24,
    label_25 = bb.label_25,
    label_26 = bb.label_26,
    label_27 = bb.label_27,
    label_28 = bb.label_28,
    label_29 = bb.label_29,
    label_30 = bb.label_30
WHEN NOT MATCHED 
THEN INSERT(clothing_id,cr_name,cr_date,
    label_1,
    label_2,
    label_3,
    label_4,
    label_5,
    label_6,
    label_7,
    label_8,
    label_9,
    label_10,
    label_11,
    label_12,
    label_13,
    label_14,
    label_15,
    label_16,
    label_17,
    label_18,
    label_19,
    label_20,
    label_21,
    label_22,
    label_23,
    label_24,
    label_25,
    label_26,
    label_27,
    label_28,
    label_29,
    label_30)
VALUES(bb.clothing_id,@cr_name,@cr_date,
    label_1,
    label_2,
    label_3,
    label_4,
    label_5,
    label_6,
    label_7,
    label_8,
    label_9,
    label_10,
    label_11,
    label_12,
    label_13,
    label_14,
    label_15,
    label_16,
    label_17,
    label_18,
    label_19,
    label_20,
    label_21,
    label_22,
    label_23,
    label_24,
    label_25,
    label_26,
    label_27,
    label_28,
    label_29,
    label_30);"
, tablename);
            // Only the table name is formatted into the text; the creator name and date are passed
            // as parameters.
            db.Execute(sqlsb.ToString(), new { cr_name = cr_name, cr_date = cr_date });

        }
        /// <summary>
        /// 校验GB更换导入
        /// </summary>
        public void CheckGBchangeDataValid(DbBase db, string invalid_temp, string temp_excel)
        {
            StringBuilder sqlsb = new StringBuilder();
            // Follows the same flow as the label check, without label columns. 旧货号 becomes
            // th_code, which AddExcelDataGB stores. A size existence check (尺码编码不存在) comes before
            // the style-size check and is overwritten by it when both fail.
            sqlsb.AppendLine(@"IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT CAST('0' AS int) AS states
    ,CAST('可导入' AS VARCHAR(50)) AS states_text
    ,货号 AS clothingid
    ,款式编号 AS styleid
    ,颜色 AS colorid
    ,尺码 AS sizeid
    ,旧货号 AS th_code
    ,备注 AS comment
    FROM " + temp_excel + @" a
) 
SELECT 
b.states AS style_states,
c.states AS color_states,
f.states AS stycol_states,
ss.states AS stysize_states,
b.styleid as isstyleid,
c.colorid AS iscolorid,
s.id AS issizeid,
f.id as isstylecolor,
ss.id as isstylesize,
a.*,
clo.id as clothing_id
INTO #temp
FROM sub a
LEFT JOIN b_clothing clo on a.clothingid=clo.clothingid
LEFT JOIN b_style b on clo.style_id=b.id
LEFT JOIN b_color c on clo.color_id=c.id
LEFT JOIN b_stylesubc f on f.style_id=b.id AND f.color_id=c.id
LEFT JOIN b_size s on clo.size_id=s.id
LEFT JOIN b_stylesubs ss on ss.style_id=b.id AND ss.size_id=s.id;

WITH sub AS
(
    SELECT clothingid,COUNT(1) AS nums 
    FROM #temp
    GROUP BY clothingid
)
UPDATE a SET states=-1,states_text='货号重复'
FROM #temp a
INNER JOIN sub b ON a.clothingid=b.clothingid 
WHERE b.nums>=2;

UPDATE #temp SET states=-1,states_text='款式未启用' WHERE ISNULL(style_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='颜色未启用' WHERE ISNULL(color_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式颜色未启用' WHERE ISNULL(stycol_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式尺码未启用' WHERE ISNULL(stysize_states,'0')!='1';

UPDATE #temp SET states=-1,states_text='货号不能为空' WHERE ISNULL(clothingid,'')='';

UPDATE #temp SET states=-1,states_text='款式编码不存在' WHERE ISNULL(isstyleid,'')=''
UPDATE #temp SET states=-1,states_text='颜色编码不存在' WHERE ISNULL(iscolorid,'')=''
UPDATE #temp SET states=-1,states_text='尺码编码不存在' WHERE ISNULL(issizeid,'')=''
UPDATE #temp SET states=-1,states_text='款式颜色不存在' WHERE ISNULL(isstylecolor,'')=''
UPDATE #temp SET states=-1,states_text='款式尺码不存在' WHERE ISNULL(isstylesize,'')=''
UPDATE #temp SET states=-1,states_text='发货货号不存在' WHERE ISNULL(clothing_id,'')='';

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states
");
            db.Execute(sqlsb.ToString());
        }
        /// <summary>
        /// 批量插入GB更换数据
        /// </summary>
        public void AddExcelDataGB(DbBase db, string tablename, DateTime cr_date, string cr_name)
        {

            StringBuilder sqlsb = new StringBuilder();
            // Inserts only item numbers with no existing b_clothing_th row. Because there is no
            // WHEN MATCHED branch, an item that already has a row keeps its old th_code, and the
            // new value from the sheet is dropped.
            sqlsb.AppendFormat(@"
MERGE b_clothing_th AS aa
USING
(
	SELECT a.clothing_id,a.th_code FROM {0} a where a.states=0
	) bb ON aa.clothing_id=bb.clothing_id
WHEN NOT MATCHED THEN INSERT(id,clothing_id,th_code,cr_date,cr_name)
VALUES(dbo.func_newid(),bb.clothing_id,bb.th_code,@cr_date,@cr_name);", tablename);
            db.Execute(sqlsb.ToString(), new { cr_date = cr_date, cr_name = cr_name });

        }
        /// <summary>
        /// 店铺区域售价
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public DbArray Getpricechange_depot(DbBase db,string id)
        {
            StringBuilder sb = new StringBuilder();
            // Returns every depot_id stored under one price-change code, one row per depot.
            sb.AppendLine(@"SELECT depot_id FROM dbo.u_pricechangestytjdpt WHERE code=@id");
            return db.Query(sb.ToString(), new { id = id });
        }
        /// <summary>
        /// 批量插入零售价调价
        /// </summary>
        public void AddExcelDatapricechange(DbBase db, string tablename, string code, string depot_id)
        {
            StringBuilder sqlsb = new StringBuilder();
            // Reads styleid, colorid, discount and s_price, the columns CheckpricechangeDataJg
            // writes. j_price and x_price come from b_style rather than from the sheet. The insert
            // happens only when the code, depot, style and color combination is new; an existing
            // line is left unchanged. The sheet's discount and s_price are stored as they are,
            // NULLs included.
            sqlsb.AppendFormat(@"
MERGE u_pricechangestytjcolor AS aa
USING
(
    SELECT b.id as style_id,c.id as color_id,b.j_price,b.x_price,a.discount,a.s_price
    FROM {0} a 
    LEFT JOIN b_style b on a.styleid=b.styleid
    LEFT JOIN b_color c on a.colorid=c.colorid
    where a.states = 0
) bb ON aa.code=@code AND aa.depot_id=@depot_id AND aa.style_id=bb.style_id
		AND aa.color_id=bb.color_id
WHEN NOT MATCHED 
THEN INSERT(id,code,depot_id,style_id,color_id,j_price,x_price,discount,s_price)
VALUES(Lower(dbo.func_newid()),@code,@depot_id,bb.style_id,bb.color_id,bb.j_price,bb.x_price,bb.discount,bb.s_price);"
, tablename);
            // depot_id is a single value, so each call writes lines for one depot; covering
            // several depots takes one call per depot.
            db.Execute(sqlsb.ToString(), new { code = code, depot_id = depot_id });
        }

        /// <summary>
        /// 批量插入零售价调价
        /// 
        /// （折扣或结算）
        /// </summary>
        public void AddExcelDatapricechangeJg(DbBase db, string tablename, string code, string depot_id)
        {
            StringBuilder sqlsb = new StringBuilder();
            // Fills whichever of discount or settlement price is missing, using the other one and
            // b_style.x_price. With x_price 200, s_price 150.0 and no discount, discount becomes
            // 0.75; with discount 0.8 and no s_price, s_price becomes 160. A zero or NULL x_price
            // divides by 1, so discount equals s_price. If both cells are blank, discount stays
            // NULL and s_price becomes 0.
            sqlsb.AppendFormat(@"
MERGE u_pricechangestytjcolor AS aa
USING
(
	SELECT b.id as style_id,c.id as color_id,b.j_price,b.x_price,--a.discount,a.s_price
    CASE WHEN a.discount IS NULL THEN a.s_price/(CASE WHEN ISNULL(b.x_price,0)=0 THEN 1 ELSE b.x_price END) ELSE a.discount END discount,
	CASE WHEN a.s_price IS NULL THEN (ISNULL(a.discount, 0) * ISNULL(b.x_price, 0)) ELSE a.s_price END s_price
    FROM {0} a 
    LEFT JOIN b_style b on a.styleid=b.styleid
    LEFT JOIN b_color c on a.colorid=c.colorid
    where a.states=0
	) bb ON aa.code=@code AND aa.depot_id=@depot_id AND aa.style_id=bb.style_id
		AND aa.color_id=bb.color_id
WHEN NOT MATCHED 
THEN INSERT(id,code,depot_id,style_id,color_id,j_price,x_price,discount,s_price)
VALUES(Lower(dbo.func_newid()),@code,@depot_id,bb.style_id,bb.color_id,bb.j_price,bb.x_price,bb.discount,bb.s_price);"
, tablename);
            db.Execute(sqlsb.ToString(), new { code = code, depot_id = depot_id });
        }

        /// <summary>
        /// 获取零售价调价(折扣或结算)
        /// </summary>
        public DbArray GetDepotRetailPriceTjJg(DbBase db, string invalid_temp,string id)
        {
            StringBuilder sqlsb = new StringBuilder();
            // Uses the same derivation as AddExcelDatapricechangeJg but only reads. The inner
            // joins drop rows whose style or color code is unknown, and only rows not at -1 are
            // returned.
            sqlsb.AppendLine(@"
SELECT  b.id as style_id,c.id as color_id,b.j_price,b.x_price,
        CASE WHEN a.discount IS NULL THEN a.s_price/(CASE WHEN ISNULL(b.x_price,0)=0 THEN 1 ELSE b.x_price END) ELSE a.discount END discount,
	    CASE WHEN a.s_price IS NULL THEN (ISNULL(a.discount, 0) * ISNULL(b.x_price, 0)) ELSE a.s_price END s_price
FROM " + invalid_temp + @" a
INNER JOIN b_style b ON a.styleid = b.styleid
INNER JOIN b_color c ON a.colorid = c.colorid
WHERE a.states != -1");
            return db.Query(sqlsb.ToString(), new { id = id });
        }
        /// <summary>
        /// 校验供应商导入
        /// </summary>
        public void CheckSupplierArchivesDataValid(DbBase db, string invalid_temp, string temp_excel)
        {
            StringBuilder sqlsb = new StringBuilder();
            // Duplicates are counted on supplierid and helpid. NULL values never satisfy the join,
            // so repeated NULL help codes are not flagged, while repeated empty strings are. The
            // blank tests strip CR, LF, tab and space before comparing, so a cell holding only two
            // spaces and a tab counts as empty. 供应商已存在 is the last check and replaces any earlier
            // reason. states_text is VARCHAR(20) here, so longer reason texts would not fit.
            sqlsb.AppendLine(@"IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(SELECT CAST('0' AS int) AS states,CAST('可导入' AS VARCHAR(20)) AS states_text,
供应商编码 AS supplierid,供应商名称 AS s_name,公司全称 AS f_name,助记码 AS helpid,地区 AS st_area,联系人 AS st_lx_name,联系地址 AS st_add,手机号码 AS st_tel,联系电话 AS st_phone,传真号码 AS st_fax,电子邮箱 AS st_mail,开户银行 AS st_bank_name,银行账号 AS st_bank_account,税点 AS st_scale,描述 AS comment
FROM " + temp_excel + @" a
) 
SELECT c.supplierid AS issupplier,a.*
INTO #temp
FROM sub a
LEFT JOIN dbo.b_supplier c ON c.supplierid=a.supplierid;

WITH sub AS
(
    SELECT supplierid,COUNT(1) AS nums 
    FROM #temp
    GROUP BY supplierid
)
UPDATE #temp SET states=-1,states_text='供应商编码重复'
FROM #temp a
INNER JOIN sub b ON a.supplierid=b.supplierid 
WHERE b.nums>=2;

--WITH sub AS
--(
--    SELECT s_name,COUNT(1) AS nums 
--    FROM #temp
--    GROUP BY s_name
--)
--UPDATE #temp SET states=-1,states_text='供应商名称重复'
--FROM #temp a
--INNER JOIN sub b ON a.s_name=b.s_name 
--WHERE b.nums>=2;

WITH sub AS
(
    SELECT helpid,COUNT(1) AS nums 
    FROM #temp
    GROUP BY helpid
)
UPDATE #temp SET states=-1,states_text='助记码重复'
FROM #temp a
INNER JOIN sub b ON a.helpid=b.helpid 
WHERE b.nums>=2;

--校验供应商编码是否存在
UPDATE #temp SET states=-1,states_text='供应商编码不能为空'
FROM #temp a
WHERE ISNULL(a.supplierid,'')='' OR REPLACE(REPLACE(REPLACE(REPLACE(a.supplierid,CHAR(13),''),CHAR(10),''),CHAR(9),''),' ','')='';

--校验供应商名称是否存在
UPDATE #temp SET states=-1,states_text='供应商名称不能为空'
FROM #temp a
WHERE ISNULL(a.s_name,'')='' OR REPLACE(REPLACE(REPLACE(REPLACE(a.s_name,CHAR(13),''),CHAR(10),''),CHAR(9),''),' ','')='';

--校验供应商是否存在
UPDATE #temp SET states=-1,states_text='供应商已存在' WHERE ISNULL(issupplier,'')!=''

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states");
            // Runs the validation batch; the supplier rows themselves are inserted afterwards, one
            // at a time, through AddSupplierArchives.
            db.Execute(sqlsb.ToString());
        }
        /// <summary>
        /// 添加供应商
        /// </summary>
        /// <param name="db"></param>
        public void AddSupplierArchives(DbBase db, object data)
        {
            db.Insert("b_supplier", data);
        }
        /// <summary>
        /// 插入已有会员信息
        /// </summary>
        public void UpdateVipUserArrt(DbBase db, string invalid_temp)
        {
            // Reads the output of CheckVipUserArchivesCoverDataValid, whose joins supply
            // vipuser_id and expvip_id. The MERGE has only a WHEN MATCHED branch, so existing
            // members are updated and no member is ever inserted. Each field takes the sheet value
            // only when it is neither NULL nor empty, so a blank cell keeps the stored value. Rows
            // with an unknown or repeated card are at -1 and are skipped.
            db.Execute(@"MERGE INTO dbo.vip_user AS aa
USING ( 
    SELECT * FROM " + invalid_temp + @" a WHERE a.states!=-1 
) AS bb
ON aa.id = bb.vipuser_id
WHEN MATCHED THEN
UPDATE SET aa.name = CASE WHEN ISNULL(bb.name,'')!='' THEN bb.name ELSE aa.name END ,
               aa.st_sex = CASE WHEN ISNULL(bb.st_sex,'')!='' THEN bb.st_sex ELSE aa.st_sex END ,
               aa.expvip_id = CASE WHEN ISNULL(bb.expvip_id,'')!='' THEN bb.expvip_id ELSE aa.expvip_id END ,
               aa.st_profession = CASE WHEN ISNULL(bb.st_profession,'')!='' THEN bb.st_profession ELSE aa.st_profession END ,
               aa.st_birthday = CASE WHEN ISNULL(bb.st_birthday,'')!='' THEN bb.st_birthday ELSE aa.st_birthday END ,
               aa.st_weixin = CASE WHEN ISNULL(bb.st_weixin,'')!='' THEN bb.st_weixin ELSE aa.st_weixin END ,
               aa.st_lx_qq = CASE WHEN ISNULL(bb.st_lx_qq,'')!='' THEN bb.st_lx_qq ELSE aa.st_lx_qq END ,
               aa.st_lx_email = CASE WHEN ISNULL(bb.st_lx_email,'')!='' THEN bb.st_lx_email ELSE aa.st_lx_email END ,
               aa.st_address = CASE WHEN ISNULL(bb.st_address,'')!='' THEN bb.st_address ELSE aa.st_address END,
               aa.comment = CASE WHEN ISNULL(bb.comment,'')!='' THEN bb.comment ELSE aa.comment END;");

        }
        
        /// <summary>
        /// 获取符合添加条件的临时会员信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="temp"></param>
        /// <returns></returns>
        public DbArray GetVipUserArchives(DbBase db, string temp)
        {
            // Returns rows not at -1 together with the ids needed to create members. Depot and
            // card type must resolve because they are inner joins, which the new-member check
            // already enforces. A missing employee or referrer only leaves employe_id or expvip_id
            // NULL. param_card and p1001 to p1004 come from the matched card type.
            string sql = @"SELECT b.id AS depot_id,e.id AS employe_id,f.id as expvip_id,c.id as viptype_id,c.param_card,c.p1001,c.p1002,c.p1003,c.p1004,a.* 
FROM " + temp + @" a 
INNER JOIN dbo.b_depot b ON a.depotid=b.depotid
INNER JOIN dbo.vip_type c ON a.viptype_code=c.code
LEFT JOIN dbo.b_employe e ON a.employe_code=e.code
LEFT JOIN dbo.vip_user f ON a.expvip_code=f.vipcode
WHERE a.states!=-1";

            return db.Query(sql);
        }
        /// <summary>
        /// 卡号校验新会员覆盖导入
        /// </summary>
        public void CheckVipUserArchivesCoverDataValid(DbBase db, string invalid_temp, string temp_excel)
        {
            // Rows whose card cell is NULL, empty or '0' are filtered out before #temp is built,
            // so they never appear in invalid_temp. The cast to NVARCHAR(MAX) lets a numeric card
            // column be compared against these strings. Because of that filter, 卡号不能为空 can only
            // catch cards that become empty once line breaks, tabs and spaces are removed.
            StringBuilder sqlsb = new StringBuilder();
            // A blank referrer is allowed, as the update keeps the current one; only a referrer code
            // that is filled in but unknown is marked 推荐人不存在. The card-existence check runs after
            // the duplicate check and replaces its reason when both fail.
            sqlsb.AppendLine(@"IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT CAST('0' AS int) AS states,CAST('可导入' AS VARCHAR(20)) AS states_text,姓名 AS name,VIP卡号 AS vipcode,
           性别 AS st_sex,推荐人 AS expvip_code,职业 AS st_profession,生日 AS st_birthday,微信 AS st_weixin,
           QQ AS st_lx_qq,邮箱 AS st_lx_email,地址 AS st_address,备注 as comment
    FROM " + temp_excel + @" a
    WHERE ISNULL(CAST(a.VIP卡号 AS NVARCHAR(MAX)),'') NOT IN ('','0')
) 
SELECT b.code AS isvipcode,c.code AS isexpvip,b.id as vipuser_id,c.id AS expvip_id,a.*
INTO #temp
FROM sub a
LEFT JOIN dbo.vip_user b ON a.vipcode=b.vipcode
LEFT JOIN dbo.vip_user c ON a.expvip_code=c.vipcode;

WITH sub AS
(
    SELECT vipcode,COUNT(1) AS nums
    FROM #temp
    GROUP BY vipcode
)
UPDATE #temp SET states=-1,states_text='卡号重复'
FROM #temp a
INNER JOIN sub b ON a.vipcode=b.vipcode 
WHERE b.nums>=2;

--校验卡号不能为空
UPDATE #temp SET states=-1,states_text='卡号不能为空' WHERE ISNULL(vipcode,'')='' OR REPLACE(REPLACE(REPLACE(REPLACE(vipcode,CHAR(13),''),CHAR(10),''),CHAR(9),''),' ','')='';
--校验卡号是否存在
UPDATE #temp SET states=-1,states_text='卡号不存在' WHERE ISNULL(isvipcode,'')=''
--校验推荐人是否存在 
UPDATE #temp SET states=-1,states_text='推荐人不存在' WHERE ISNULL(isexpvip,'')='' and ISNULL(expvip_code,'')!=''

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states");
            db.Execute(sqlsb.ToString());
        }
        /// <summary>
        /// 校验新会员导入条件
        /// </summary>
        public void CheckVipUserArchivesDataValid(DbBase db, string invalid_temp, string temp_excel)
        {
            StringBuilder sqlsb = new StringBuilder();
            // Rows with an empty 店铺编码 are dropped before any check. SQL Server ignores trailing
            // spaces when comparing, so codes made only of spaces are dropped too, and 店铺不能为空 can
            // only catch codes made of tabs or line breaks. The checks run in this order:
            // duplicates, blanks, unknown references, then 卡号已绑定 and 手机号已注册. A row whose mobile
            // number is already registered therefore ends with that reason whatever else failed. A
            // referrer has to exist only when a referrer code is given.
            sqlsb.AppendLine(@"IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(SELECT CAST('0' AS int) AS states,CAST('可导入' AS VARCHAR(20)) AS states_text,
店铺编码 AS depotid,手机号码 AS mobtel,姓名 AS name,卡类型 AS viptype_code,VIP卡号 AS vipcode,专属导购 AS employe_code,
--总消费金额 AS account_sums,
--有效积分 AS account_centum,
--储值余额 AS account_amount,
--赠送金额 AS account_money,
性别 AS st_sex,推荐人 AS expvip_code,职业 AS st_profession,生日 AS birthday,微信 AS st_weixin,QQ AS st_lx_qq,地址 AS st_address,备注 as comment
FROM " + temp_excel + @" a
WHERE ISNULL(a.店铺编码,'')!=''
) 
SELECT g.depotid AS isdepot,b.mobtel AS ismobtel,c.code AS isviptype,d.code AS isvipcode,e.code AS isemploye,f.code AS isexpvip,a.*
INTO #temp
FROM sub a
LEFT JOIN dbo.vip_user b ON a.mobtel=b.mobtel
LEFT JOIN dbo.vip_type c ON a.viptype_code=c.code
LEFT JOIN dbo.vip_cardvip d ON a.vipcode=d.code
LEFT JOIN dbo.b_employe e ON a.employe_code=e.code
LEFT JOIN dbo.vip_user f ON a.expvip_code=f.vipcode
LEFT JOIN dbo.b_depot g on a.depotid=g.depotid;
 
WITH sub AS
(
    SELECT mobtel,COUNT(1) AS nums
    FROM #temp
    GROUP BY mobtel
)
UPDATE #temp SET states=-1,states_text='手机号重复'
FROM #temp a
INNER JOIN sub b ON a.mobtel=b.mobtel 
WHERE b.nums>=2;

WITH sub AS
(
    SELECT vipcode,COUNT(1) AS nums
    FROM #temp
    GROUP BY vipcode
)
UPDATE #temp SET states=-1,states_text='卡号重复'
FROM #temp a
INNER JOIN sub b ON a.vipcode=b.vipcode 
WHERE b.nums>=2;


--校验店铺是否存在
UPDATE #temp SET states=-1,states_text='店铺不能为空' WHERE ISNULL(depotid,'')='' OR REPLACE(REPLACE(REPLACE(REPLACE(depotid,CHAR(13),''),CHAR(10),''),CHAR(9),''),' ','')='';
--校验卡类型是否存在
UPDATE #temp SET states=-1,states_text='卡类型不能为空' WHERE ISNULL(viptype_code,'')='' OR REPLACE(REPLACE(REPLACE(REPLACE(viptype_code,CHAR(13),''),CHAR(10),''),CHAR(9),''),' ','')='';
--校验手机号是否存在
UPDATE #temp SET states=-1,states_text='手机号不能为空' WHERE ISNULL(mobtel,'')='' OR REPLACE(REPLACE(REPLACE(REPLACE(mobtel,CHAR(13),''),CHAR(10),''),CHAR(9),''),' ','')='';
--校验专属导购不能为空
UPDATE #temp SET states=-1,states_text='专属导购不能为空' WHERE ISNULL(employe_code,'')='' OR REPLACE(REPLACE(REPLACE(REPLACE(employe_code,CHAR(13),''),CHAR(10),''),CHAR(9),''),' ','')='';
--校验卡号不能为空
UPDATE #temp SET states=-1,states_text='卡号不能为空' WHERE ISNULL(vipcode,'')='' OR REPLACE(REPLACE(REPLACE(REPLACE(vipcode,CHAR(13),''),CHAR(10),''),CHAR(9),''),' ','')='';

--校验店铺是否存在
UPDATE #temp SET states=-1,states_text='店铺不存在' WHERE ISNULL(isdepot,'')=''
--校验卡类型是否存在
UPDATE #temp SET states=-1,states_text='卡类型不存在' WHERE ISNULL(isviptype,'')=''
--校验推荐人是否存在 
UPDATE #temp SET states=-1,states_text='推荐人不存在' WHERE ISNULL(isexpvip,'')='' and ISNULL(expvip_code,'')!=''
--校验专属导购是否存在
UPDATE #temp SET states=-1,states_text='专属导购不存在' WHERE ISNULL(isemploye,'')=''
--校验卡号是否存在
UPDATE #temp SET states=-1,states_text='卡号已绑定' WHERE ISNULL(isvipcode,'')!=''
--校验手机号是否存在
UPDATE #temp SET states=-1,states_text='手机号已注册' WHERE ISNULL(ismobtel,'')!=''

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states");
            // Runs the batch; GetVipUserArchives later reads the rows of invalid_temp that are not
            // at -1.
            db.Execute(sqlsb.ToString());
        }

    }
}
