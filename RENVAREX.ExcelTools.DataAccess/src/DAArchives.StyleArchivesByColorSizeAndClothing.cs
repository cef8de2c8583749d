/*
 * Runs the SQL that imports style records from spreadsheet staging tables. One method grades raw
 * rows into a result table, others link styles to colors and sizes, and others expand those links
 * into b_clothing rows and b_clothingsub barcode rows. Staging table names are passed as strings
 * and spliced into the SQL text, while values such as @id and @userName go through parameter
 * objects. The steps feed one another: ApplyStyleArchives reads the b_stylesubc and b_stylesubs
 * links that the Insert methods create, and ApplyStyleArchivesByOldClothing reads the states and
 * oldclothingid columns that the validation writes.
 */
using Cloud.Public;
using System.Text;

namespace RENVAREX.ExcelTools.DataAccess
{
    public partial class DAArchives
    {
        /// <summary>
        /// Prefixes each staging sizeid with its brand's lookid, but only for brands whose
        /// b_looksub row has value_bit 1; other rows are left as they are. For example, lookid 'A'
        /// and sizeid 'M' give 'A-M'. The validation applies the same prefix before it looks up
        /// b_size. A second call prefixes again ('A-A-M').
        /// </summary>
        public void UpdateStyleArchivesBySizeid(DbBase db, string temp_size)
        {
            db.Execute(@"
UPDATE a SET a.sizeid = b.lookid + '-' + a.sizeid
FROM " + temp_size + @" AS a
INNER JOIN dbo.b_looksub AS b ON a.brand_id = b.id AND ISNULL(b.value_bit,0) = 1", new { });
        }

        /// <summary>
        /// Each staging row whose styleid and colorid both match, and whose b_color row has states
        /// 1, becomes one new active link. Duplicate staging rows are inserted as duplicate links,
        /// because no existing-link test is made. stylecolor is the plain concatenation of the
        /// codes: 'S01' + 'RED' gives 'S01RED'.
        /// </summary>
        public void InsertStyleArchivesByColor(DbBase db, string temp_color, string userName)
        {
            db.Execute(@"
--添加款式颜色档案
INSERT INTO b_stylesubc(id, states, style_id, color_id, stylecolor, cr_date, cr_name)
SELECT dbo.func_newid(), 1, b.id AS style_id, c.id AS color_id, b.styleid + a.colorid, GETDATE() AS cr_date, @userName AS cr_name
FROM " + temp_color + @" a
INNER JOIN dbo.b_style b ON a.styleid = b.styleid
INNER JOIN dbo.b_color c ON a.colorid = c.colorid
WHERE c.states = 1", new
            {
                userName = userName
            });
        }

        /// <summary>
        /// Works like the color insert, but against b_size with states 1. The staging sizeid must
        /// already carry any brand prefix, or the join finds no size.
        /// </summary>
        public void InsertStyleArchivesBySize(DbBase db, string temp_size, string userName)
        {
            db.Execute(@"
--添加款式尺码档案
INSERT INTO b_stylesubs(id, states, style_id, size_id, cr_date, cr_name)
SELECT dbo.func_newid(), 1, b.id AS style_id, c.id AS size_id, GETDATE() AS cr_date, @userName AS cr_name
FROM " + temp_size + @" a
INNER JOIN dbo.b_style b ON a.styleid = b.styleid
INNER JOIN dbo.b_size c ON a.sizeid = c.sizeid
where c.states=1", new
            {
                userName = userName
            });
        }

        /// <summary>
        /// Returns true when the style row exists and has a size group set; a NULL rptsizegrp_id
        /// counts as empty because of ISNULL.
        /// </summary>
        public bool CheckStyleArchivesSizeGroup(DbBase db, string id)
        {
            var sql = @"SELECT top 1 1 FROM dbo.b_style a where a.id = @id and isnull(rptsizegrp_id,'') <> ''";
            return db.ExistsSql(sql, new { id = id });
        }

        /// <summary>
        /// Returns true when any active size link of the style names a size outside its
        /// rptsizegrp_id group. The CTE reduces b_sizegroups to distinct (code, size_id) pairs. If
        /// the style has no group, the subquery is empty and every active size counts as outside
        /// it.
        /// </summary>
        public bool CheckStyleArchivesSizeGroupSize(DbBase db, string id)
        {
            var sql = @"WITH sub AS
(
SELECT a.code, a.size_id
FROM dbo.b_sizegroups a
GROUP BY a.code, a.size_id
)
SELECT top 1 1
FROM dbo.b_style a
INNER JOIN b_stylesubs b ON a.id = b.style_id
WHERE b.size_id NOT IN(SELECT t1.size_id FROM sub t1 WHERE a.rptsizegrp_id = t1.code)
AND a.id = @id and b.states=1";
            return db.ExistsSql(sql, new { id = id });
        }

        public void AddStyleArchivesByClothing(DbBase db, object p)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(@"
--生成自定义新旧条码
MERGE dbo.b_clothingsub AS aa
USING
(
	SELECT t1.code,t1.styleid+t1.colorid+t1.sizeid AS tmid,t1.clothingid,t1.styleid,t1.colorid,t1.sizeid 
    FROM (
	    SELECT a.id AS code,
		       SUBSTRING(b.styleid,charindex('-',b.styleid)+1,len(b.styleid)-charindex('-',b.styleid)) AS styleid,
		       SUBSTRING(c.colorid,charindex('-',c.colorid)+1,len(c.colorid)-charindex('-',c.colorid)) AS colorid,
		       SUBSTRING(d.sizeid,charindex('-',d.sizeid)+1,len(d.sizeid)-charindex('-',d.sizeid)) AS sizeid,
               b.styleid + c.colorid + d.sizeid AS clothingid
	    FROM b_clothing AS a
	    INNER JOIN dbo.b_style AS b ON a.style_id = b.id
	    INNER JOIN dbo.b_color AS c ON a.color_id = c.id
	    INNER JOIN dbo.b_size AS d ON a.size_id = d.id
	    INNER JOIN b_looksub AS e ON b.brand_id = e.id AND ISNULL(e.value_bit,0) = 1
	    WHERE b.id = @id
    ) AS t1
) AS bb ON aa.tmid = bb.tmid
WHEN NOT MATCHED
THEN INSERT(id,code,clothingid,styleid,colorid,sizeid,states,tmid)
VALUES(dbo.func_newid(),bb.code,bb.clothingid,bb.styleid,bb.colorid,bb.sizeid,1,bb.tmid);");
            db.Execute(sb.ToString(), p);
        }

        /// <summary>
        /// Takes the graded rows from invalid_temp that are not rejected (states != -1) and have an
        /// oldclothingid. It matches them to the style's b_clothing rows by code text and stores
        /// oldclothingid as tmid. #temp is dropped first because the connection may still hold one
        /// from an earlier batch. The final UPDATE writes tmid into oldclothing for every matched
        /// row, including rows whose barcode already existed and so got no new b_clothingsub row.
        /// </summary>
        public void ApplyStyleArchivesByOldClothing(DbBase db, string invalid_temp, string id)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp
SELECT t1.code,t1.clothingid AS clothingid,t1.tmid,t1.styleid,t1.colorid,t1.sizeid 
INTO #temp
FROM (
	SELECT a.id AS code,oldclothingid AS tmid,b.styleid + b.colorid + b.sizeid AS clothingid,b.styleid,b.colorid,b.sizeid 
	FROM b_clothing AS a
	INNER JOIN (
	    SELECT styleid,colorid,sizeid,oldclothingid
		FROM " + invalid_temp + @"
        WHERE states != -1 AND ISNULL(oldclothingid,'') != ''
	) AS b ON a.styleid = b.styleid AND a.colorid = b.colorid AND b.sizeid = a.sizeid
	WHERE a.style_id = @id
) AS t1

--生成自定义新旧条码
MERGE dbo.b_clothingsub AS aa
USING
(
	SELECT * FROM #temp
) AS bb ON aa.tmid = bb.tmid
WHEN NOT MATCHED
THEN INSERT(id,code,clothingid,styleid,colorid,sizeid,states,tmid)
VALUES(dbo.func_newid(),bb.code,bb.clothingid,bb.styleid,bb.colorid,bb.sizeid,1,bb.tmid);

UPDATE a SET a.oldclothing = b.tmid
FROM dbo.b_clothing AS a
INNER JOIN #temp AS b ON a.id = b.code");
            db.Execute(sb.ToString(), new { id = id });
        }

        public void ApplyStyleArchives(DbBase db, object p)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(@"
MERGE dbo.b_clothing AS aa
using
(
	SELECT LOWER(dbo.func_newid()) AS id,c.id AS style_id,
		a.color_id,b.size_id,
		c.j_cost,c.j_price,c.x_price,
		c.styleid+d.colorid+e.sizeid AS clothingid,
        c.styleid,d.colorid,e.sizeid,
        c.styleid+d.colorid+e.sizeid AS oldclothing
	FROM dbo.b_stylesubc a,dbo.b_stylesubs b,
		dbo.b_style c,dbo.b_color d,dbo.b_size e
	WHERE a.style_id=b.style_id 
		AND a.style_id=c.id 
        AND c.id=@id
		AND a.color_id=d.id AND b.size_id=e.id
		AND a.states<>0 AND b.states<>0
) AS bb ON aa.style_id=bb.style_id AND aa.color_id=bb.color_id AND aa.size_id=bb.size_id	
WHEN 
NOT MATCHED THEN INSERT(id,style_id,color_id,size_id,j_cost,j_price,x_price,pj_price,px_price,clothingid,styleid,colorid,sizeid,cr_date)
	VALUES(bb.id,bb.style_id,bb.color_id,bb.size_id,bb.j_cost,bb.j_price,bb.x_price,bb.j_price,bb.x_price,bb.clothingid,
        bb.styleid,bb.colorid,bb.sizeid,getdate())
WHEN MATCHED THEN UPDATE 
SET aa.j_cost=bb.j_cost,
	aa.j_price=bb.j_price,
	aa.x_price=bb.x_price,
	aa.pj_price=bb.j_price,
	aa.px_price=bb.x_price,
	aa.clothingid=bb.clothingid,        
    aa.styleid=bb.styleid,
    aa.colorid=bb.colorid,
    aa.sizeid=bb.sizeid,
    aa.update_date = getdate();

--生成商家条码
--商家条码=款式编码+颜色+尺码组尺码别名
--UPDATE a
--SET a.oldclothing = case when isnull(c.size_help,'')='' then a.clothingid else a.styleid+a.colorid+ + RTRIM(LTRIM(c.size_help)) end,a.rptsize_id=c.rptsize_id
--FROM dbo.b_clothing a,dbo.b_style b,dbo.b_sizegroups c
--WHERE a.style_id = b.id AND b.rptsizegrp_id=c.code AND a.size_id = c.size_id AND b.id=@id;
");
            // Adds barcode rows with states 0, keyed by tmid. The first MERGE uses each
            // combination's clothingid, and the second uses its non-empty oldclothing. When
            // oldclothing equals clothingid, the second MERGE finds the tmid that the first one
            // just inserted and adds nothing.
            sb.AppendLine(@"
MERGE dbo.b_clothingsub AS aa
USING
(
	SELECT a.id AS code,b.styleid+c.colorid+d.sizeid AS clothingid,b.styleid,c.colorid,d.sizeid
	FROM b_clothing a,dbo.b_style b,dbo.b_color c,dbo.b_size d
	WHERE a.style_id=b.id
		AND b.id = @id 
		AND a.color_id=c.id 
		AND a.size_id=d.id
) AS bb  ON aa.tmid=bb.clothingid
WHEN NOT MATCHED
THEN INSERT(id,code,clothingid,styleid,colorid,sizeid,states,tmid)
VALUES(dbo.func_newid(),bb.code,bb.clothingid,bb.styleid,bb.colorid,bb.sizeid,0,bb.clothingid);

--生成oldclothing到条码表
MERGE dbo.b_clothingsub AS aa
USING
(
	SELECT a.id AS code,a.oldclothing AS clothingid,b.styleid,c.colorid,d.sizeid
	FROM b_clothing a,dbo.b_style b,dbo.b_color c,dbo.b_size d
	WHERE a.style_id=b.id
		AND b.id = @id 
		AND a.color_id=c.id 
		AND a.size_id=d.id
        AND ISNULL(oldclothing, '') <> ''
) AS bb  ON aa.tmid=bb.clothingid
WHEN NOT MATCHED
THEN INSERT(id,code,clothingid,styleid,colorid,sizeid,states,tmid)
VALUES(dbo.func_newid(),bb.code,bb.clothingid,bb.styleid,bb.colorid,bb.sizeid,0,bb.clothingid);");
            // Rebuilds stylecolor for every color link of the style, so that a changed style or
            // color code reaches b_stylesubc. All three appended parts run as one batch and share
            // @id from p.
            sb.AppendLine(@"MERGE dbo.b_stylesubc AS aa
USING
(
	SELECT b.id,a.styleid+d.colorid AS stylecolor
	FROM dbo.b_style a,dbo.b_stylesubc b,dbo.b_color d
	WHERE a.id=b.style_id AND b.color_id=d.id
		AND a.id=@id
	) AS bb  ON aa.id=bb.id
WHEN MATCHED
THEN UPDATE SET aa.stylecolor=bb.stylecolor,aa.update_date = getdate();");
            db.Execute(sb.ToString(), p);
        }

        public void EditStyleArchives(DbBase db, object data, string id)
        {
            db.Update("b_style", data, new { id = id });
        }

        /// <summary>
        /// Grades every row of the temp_excel staging table and writes the result, with all rows
        /// kept, into a new table named by invalid_temp. Because SELECT INTO creates that table, it
        /// must not already exist. In states, -1 means rejected (with the reason in states_text), 0
        /// means importable, and 2 means the style exists but lacks this color or size link.
        /// </summary>
        public void CheckStyleArchivesOneDimenDataValidByCustom(DbBase db, string invalid_temp, string temp_excel)
        {
            // The optional supplier columns are added when they are missing, because the later
            // SELECT names them directly. COL_LENGTH returns NULL for a column that does not
            // exist.
            db.Execute(@"
IF COL_LENGTH('" + temp_excel + @"','供应商1') IS NULL
    ALTER TABLE " + temp_excel + @" ADD 供应商1 VARCHAR(100)
IF COL_LENGTH('" + temp_excel + @"','供应商2') IS NULL
    ALTER TABLE " + temp_excel + @" ADD 供应商2 VARCHAR(100)
IF COL_LENGTH('" + temp_excel + @"','供应商3') IS NULL
    ALTER TABLE " + temp_excel + @" ADD 供应商3 VARCHAR(100)
IF COL_LENGTH('" + temp_excel + @"','供应商4') IS NULL
    ALTER TABLE " + temp_excel + @" ADD 供应商4 VARCHAR(100)
IF COL_LENGTH('" + temp_excel + @"','供应商款式编号') IS NULL
    ALTER TABLE " + temp_excel + @" ADD 供应商款式编号 VARCHAR(100)
IF COL_LENGTH('" + temp_excel + @"','供应商款式吊牌价') IS NULL
    ALTER TABLE " + temp_excel + @" ADD 供应商款式吊牌价 NUMERIC(18, 6)
IF COL_LENGTH('" + temp_excel + @"','供应商供货折扣') IS NULL
    ALTER TABLE " + temp_excel + @" ADD 供应商供货折扣 NUMERIC(18, 6)
IF COL_LENGTH('" + temp_excel + @"','供应商包装卡片') IS NULL
    ALTER TABLE " + temp_excel + @" ADD 供应商包装卡片 VARCHAR(100)");

            // #temp maps the spreadsheet headers to internal names and resolves the brand through
            // b_looksub rows with code '1000'. It then prefixes styleid for brands with value_bit
            // 1. #temp_repeat keeps one row per distinct set of style-level values. If one styleid
            // has two sets, such as x_price 99 in one row and 109 in another, nums is 2 and all
            // rows of that style are rejected.
            StringBuilder sb = new StringBuilder();
            // The required-field CASE runs only on rows that are not yet rejected, and its first
            // matching WHEN decides both states and states_text. Colors and sizes get the brand
            // prefix before lookup. ISNULL turns a missing b_color or b_size row into the value
            // 99, so 99 means the code does not exist and any other value besides 1 means it is
            // disabled. The size-group check joins only on styleid, so one out-of-group size
            // rejects every row of that style.
            sb.AppendLine(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
SELECT CAST('0' AS int) AS states,CAST('可导入' AS VARCHAR(1000)) AS states_text,t1.*
INTO #temp
FROM 
(
	SELECT 
		品牌编号 AS brandid,旧条码 AS oldclothingid,款式编码 AS styleid,款式名称 AS style_name,助记码 AS helpid,计量单位 AS unit,零售价 AS x_price,
		实际成本 AS j_cost,计划成本 AS h_cost,颜色 AS colorid,尺码组编号 AS sizegroupid,尺码 AS sizeid,款式年份 AS st_year,款式季节 AS st_month,款式大类 AS st_dl,
		款式小类 AS st_xl,款式布种 AS st_cloth,款式科目 AS st_xz,款式种类 AS st_type,款式性别 AS st_sex,款式定位 AS st_pitch,款式风格 AS st_patern,
		款式波段 AS st_bd,销售类型 AS st_selltype,打板师傅 AS st_form,设计师 AS st_stylist,价格带 AS st_price,面料 AS st_material,
		款式风格 AS st_style,版型 AS st_template,领型 AS st_element,元素 AS st_colour,衣长 AS st_clothlen,袖长 AS st_outside,
		厚度 AS st_thickness,买手 AS st_buyer,订货季度 AS st_dh_month,订货类型 AS st_dh_type,上货日期 AS st_dh_date,
		款式属性 AS st_attribute,款式色系 AS st_color_system,款式色块 AS st_color_block,供应商编号 AS supplierid,
		年龄段 AS st_ages,目标类别 AS st_mbtype,款式说明 AS style_label,卖点说明 AS st_sell_label,描述 AS comment,
		产地 AS st_produces,d.id AS isbrandid,d.name AS brand_name,d.id AS brand_id,
        供应商1 AS st_supplier1,供应商2 AS st_supplier2,供应商3 AS st_supplier3,供应商4 AS st_supplier4,
		供应商款式编号 AS st_sup_stycode,供应商款式吊牌价 AS st_sup_styprice,供应商供货折扣 AS st_sup_stydis,供应商包装卡片 AS st_sup_stycard
	FROM " + temp_excel + @" AS a
    LEFT JOIN b_looksub AS d ON d.lookid = a.品牌编号 AND code = '1000'
) AS t1;

UPDATE a SET a.styleid = b.lookid + '-' + a.styleid
FROM #temp AS a
INNER JOIN dbo.b_looksub AS b ON a.brand_id = b.id AND ISNULL(b.value_bit,0) = 1

IF OBJECT_ID('tempdb..#temp_repeat')<>0 DROP TABLE #temp_repeat;
SELECT styleid,brandid,style_name,helpid,unit,x_price,j_cost,h_cost,sizegroupid,st_year,st_month,st_dl,st_xl,st_cloth,
	   st_xz,st_type,st_sex,st_pitch,st_patern,st_bd,st_selltype,st_form,st_stylist,st_price,st_material,st_style,
	   st_template,st_element,st_colour,st_clothlen,st_outside,st_thickness,st_buyer,st_dh_month,st_dh_type,st_dh_date,
	   st_attribute,st_color_system,st_color_block,supplierid,st_ages,st_mbtype,style_label,st_sell_label,comment,st_produces
INTO #temp_repeat
FROM #temp
GROUP BY styleid,brandid,style_name,helpid,unit,x_price,j_cost,h_cost,sizegroupid,st_year,st_month,st_dl,st_xl,st_cloth,
	   st_xz,st_type,st_sex,st_pitch,st_patern,st_bd,st_selltype,st_form,st_stylist,st_price,st_material,st_style,
	   st_template,st_element,st_colour,st_clothlen,st_outside,st_thickness,st_buyer,st_dh_month,st_dh_type,st_dh_date,
	   st_attribute,st_color_system,st_color_block,supplierid,st_ages,st_mbtype,style_label,st_sell_label,comment,st_produces;

WITH sub AS
(
    SELECT styleid,COUNT(1) AS nums 
    FROM #temp_repeat
    GROUP BY styleid
)
UPDATE a SET states=-1,states_text='同款存在差异数据'
FROM #temp a
INNER JOIN sub b ON a.styleid=b.styleid 
WHERE b.nums>=2;

IF OBJECT_ID('tempdb..#temp_data')<>0 DROP TABLE #temp_data;
SELECT a.*,f.id AS issizegroupid,e.id AS issupplier,
       e.s_name as supplier_name,f.name as sizegroup_name,e.id AS supplier_id,f.id as sizegroup_id
INTO #temp_data
FROM #temp a
LEFT JOIN dbo.b_supplier AS e ON e.supplierid = a.supplierid
LEFT JOIN b_sizegroup AS f ON a.sizegroupid = f.code;

UPDATE a
SET a.states = CASE WHEN ISNULL(a.styleid,'')='' THEN -1
                    WHEN ISNULL(a.style_name,'')='' THEN -1
                    WHEN ISNULL(a.brandid,'')='' THEN -1
                    WHEN ISNULL(a.sizegroupid,'')='' THEN -1
                    WHEN ISNULL(a.isbrandid,'')='' and ISNULL(a.brandid,'')!='' THEN -1
                    WHEN ISNULL(a.issizegroupid,'')='' and ISNULL(a.sizegroupid,'')!='' THEN -1
                    WHEN ISNULL(a.issupplier,'')='' and ISNULL(a.supplierid,'')!='' THEN -1
            ELSE '0' END,
	a.states_text = CASE WHEN ISNULL(a.styleid,'')='' THEN '款式编码不能为空' 
		                 WHEN ISNULL(a.style_name,'')='' THEN '款式名称不能为空'
                         WHEN ISNULL(a.brandid,'')='' THEN '品牌编号不能为空'
                         WHEN ISNULL(a.sizegroupid,'')='' THEN '尺码组编号不能为空'
                         WHEN ISNULL(a.isbrandid,'')='' and ISNULL(a.brandid,'')!='' THEN '品牌编号不存在'
                         WHEN ISNULL(a.issizegroupid,'')='' and ISNULL(a.sizegroupid,'')!='' THEN '尺码组编号不存在'
                         WHEN ISNULL(a.issupplier,'')='' and ISNULL(a.supplierid,'')!='' THEN '供应商编号不存在'
			ELSE '可导入' END
FROM #temp_data a
WHERE states != -1;

UPDATE k1 SET k1.colorid = k2.lookid + '-' + k1.colorid
FROM #temp_data AS k1
INNER JOIN dbo.b_looksub AS k2 ON k1.brand_id = k2.id AND ISNULL(k2.value_bit,0) = 1;

--颜色字段判断
IF OBJECT_ID('tempdb..#temp_color')<>0 DROP TABLE #temp_color;
SELECT a.brand_id,a.styleid,a.colorid,ISNULL(b.states, '99') AS states
INTO #temp_color
FROM #temp_data AS a
LEFT JOIN dbo.b_color b ON a.colorid = b.colorid
GROUP BY a.brand_id,a.styleid,a.colorid,b.states

--检查颜色是否存在
UPDATE t1 SET t1.states=-1,t1.states_text = '颜色不存在：' + ISNULL(t1.colorid,'')
FROM #temp_data AS t1
INNER JOIN #temp_color AS t2 ON t1.styleid = t2.styleid AND t1.colorid = t2.colorid
WHERE t2.states = 99

--检查颜色是否启用
UPDATE t1 SET t1.states=-1,t1.states_text = '颜色未启用：' + ISNULL(t1.colorid,'')
FROM #temp_data AS t1
INNER JOIN #temp_color AS t2 ON t1.styleid = t2.styleid AND t1.colorid = t2.colorid
WHERE t2.states NOT IN (1,99);

UPDATE k1 SET k1.sizeid = k2.lookid + '-' + k1.sizeid
FROM #temp_data AS k1
INNER JOIN dbo.b_looksub AS k2 ON k1.brand_id = k2.id AND ISNULL(k2.value_bit,0) = 1;

--尺码字段判断
IF OBJECT_ID('tempdb..#temp_size')<>0 DROP TABLE #temp_size;
SELECT a.brand_id,a.styleid,a.sizeid,ISNULL(b.states, '99') AS states,b.id AS size_id
INTO #temp_size
FROM #temp_data AS a
LEFT JOIN dbo.b_size b ON a.sizeid = b.sizeid
GROUP BY a.brand_id,a.styleid,a.sizeid,b.states,b.id;

--检查尺码组是否匹配
WITH sub AS
(
    SELECT code,size_id
    FROM dbo.b_sizegroups
    GROUP BY code,size_id
)
UPDATE a SET a.states=-1,a.states_text = '尺码组与尺码不匹配'
FROM #temp_data AS a
INNER JOIN #temp_size b ON a.styleid = b.styleid
WHERE b.size_id NOT IN (
	SELECT k1.size_id 
	FROM sub AS k1 
	WHERE a.sizegroup_id = k1.code
)

--检查尺码是否存在
UPDATE t1 SET t1.states=-1,t1.states_text = '尺码不存在：' + ISNULL(t1.sizeid,'')
FROM #temp_data AS t1
INNER JOIN #temp_size AS t2 ON t1.styleid = t2.styleid AND t1.sizeid = t2.sizeid
WHERE t2.states = 99

--检查尺码是否启用
UPDATE t1 SET t1.states=-1,t1.states_text = '尺码未启用：' + ISNULL(t1.sizeid,'')
FROM #temp_data AS t1
INNER JOIN #temp_size AS t2 ON t1.styleid = t2.styleid AND t1.sizeid = t2.sizeid
WHERE t2.states NOT IN (1,99);

--更新可覆盖累加款式颜色
UPDATE a SET a.states = 2
FROM #temp_data AS a
INNER JOIN dbo.b_style AS b ON a.styleid = b.styleid
INNER JOIN dbo.b_color AS c ON a.colorid = c.colorid
LEFT JOIN b_stylesubc AS d ON b.id = d.style_id AND c.id = d.color_id
WHERE a.states = 0 AND ISNULL(d.id, '')=''

--更新可覆盖累加款式尺码
UPDATE a SET a.states = 2
FROM #temp_data AS a
INNER JOIN dbo.b_style AS b ON a.styleid = b.styleid
INNER JOIN dbo.b_size AS c ON a.sizeid = c.sizeid
LEFT JOIN b_stylesubs AS d ON b.id = d.style_id AND c.id = d.size_id
WHERE a.states = 0 AND ISNULL(d.id, '')=''

--检查颜色是否已经导入
UPDATE a SET a.states = -1,a.states_text = '款式颜色和款式尺码已存在'
FROM #temp_data AS a
INNER JOIN dbo.b_style AS b ON a.styleid = b.styleid
INNER JOIN dbo.b_color AS c ON a.colorid = c.colorid
INNER JOIN dbo.b_size AS d ON a.sizeid = d.sizeid
INNER JOIN (
	SELECT k1.style_id,k1.color_id,k2.size_id
	FROM dbo.b_stylesubc AS k1
	INNER JOIN dbo.b_stylesubs AS k2 ON k1.style_id = k2.style_id
) AS e ON b.id = e.style_id AND c.id = e.color_id AND d.id = e.size_id
WHERE a.states != -1;

--检查旧货号是否错误
WITH sub AS
(
    SELECT oldclothingid,COUNT(1) AS nums 
    FROM #temp_data
    WHERE states != -1 AND ISNULL(oldclothingid,'')!=''
    GROUP BY oldclothingid
)
UPDATE a SET states=-1,states_text='旧货号存在差异数据'
FROM #temp_data a
INNER JOIN sub b ON a.oldclothingid=b.oldclothingid 
WHERE b.nums >= 2;

--检查数值的有效性
UPDATE a SET states=-1,states_text='零售价 数据类型错误' FROM #temp_data AS a WHERE ISNUMERIC(ISNULL(a.x_price,0)) = 0
UPDATE a SET states=-1,states_text='实际成本 数据类型错误' FROM #temp_data AS a WHERE ISNUMERIC(ISNULL(a.j_cost,0)) = 0
UPDATE a SET states=-1,states_text='计划成本 数据类型错误' FROM #temp_data AS a WHERE ISNUMERIC(ISNULL(a.h_cost,0)) = 0

UPDATE a SET states=-1,states_text='供应商款式吊牌价 数据类型错误' FROM #temp_data AS a WHERE ISNUMERIC(ISNULL(a.st_sup_styprice,0)) = 0
UPDATE a SET states=-1,states_text='款式编码重复 数据类型错误' FROM #temp_data AS a WHERE ISNUMERIC(ISNULL(a.st_sup_stydis,0)) = 0

SELECT *
INTO " + invalid_temp + @"
FROM #temp_data
ORDER BY states");
            // In the later steps, states 2 is set only on rows still at 0. Rows whose style, color
            // and size links all exist are rejected, as are all rows sharing an oldclothingid that
            // appears twice among rows not yet rejected. The numeric checks run on every row and
            // overwrite earlier text, so the last failing check's message is the one kept. ORDER
            // BY states puts rejected rows first.
            db.Execute(sb.ToString());
        }
    }
}
