/*
 * Validates spreadsheet imports held in SQL Server tables and writes the accepted rows into the
 * archive tables, for two flows: single-dimension style archives and style target settings. Each
 * check method reads a staging table named by the caller, gives every row a states code and a
 * reason text, and saves the result with SELECT INTO under a second caller-given name that the
 * later methods read. For styles, states 0 rows feed the new-style header query and the color and
 * size inserts, and states 2 rows mark existing styles that gain colors or sizes. For targets, the
 * To-Temp methods produce the tar_type, base and over column names that the target checks read,
 * and the Add methods replace rows in u_targetsetsub.
 */
using Cloud.Public;
using System.Text;

namespace RENVAREX.ExcelTools.DataAccess
{
    public partial class DAArchives
    {
        /// <summary>
        /// 检查单码款式档案的累加和覆盖的有效性
        /// </summary>
        public void CheckStyleArchivesOneDimenDataValid(DbBase db, string invalid_temp, string temp_excel)
        {
            // Adds each optional supplier column to the staging table only when COL_LENGTH returns
            // NULL, which means the column is missing. The SELECT INTO #temp below names all of
            // these columns, so a sheet that lacks them would fail without this step. It runs as
            // its own Execute so the columns exist before the validation batch is compiled.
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
    ALTER TABLE " + temp_excel + @" ADD 供应商包装卡片 VARCHAR(100)") ;

            #region sql 校验款式档案EXECL

            // The whole validation runs as one batch, so the # tables it creates exist only for
            // the length of this single call.
            StringBuilder sbSql = new StringBuilder();

            // Codes set in this batch: -1 means rejected, with the reason in states_text; 0 means
            // a new style row that can be imported; 2 means the style already exists in b_style
            // and the row's color or size is not yet linked to it. #temp_repeat holds one row per
            // distinct set of header columns. If one styleid gets two or more groups, every row of
            // that style is rejected. For example, A100 with x_price 99 on one row and 109 on
            // another forms two groups. Color, size, old barcode and the supplier extension
            // columns are left out of the grouping, so they may differ between rows.
            sbSql.AppendLine(@"IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
SELECT CAST('0' AS int) AS states,CAST('可导入' AS VARCHAR(1000)) AS states_text,a.品牌编号 AS brandid,旧条码 AS oldclothingid,款式编码 AS styleid,款式名称 AS style_name,助记码 as helpid,计量单位 as unit,零售价 AS x_price,实际成本 AS j_cost,计划成本 AS h_cost,颜色 AS colorid,尺码组编号 as sizegroupid,尺码 AS sizeid,款式年份 AS st_year,款式季节 AS st_month,款式大类 AS st_dl,款式小类 AS st_xl,款式布种 AS st_cloth,款式科目 AS st_xz,款式种类 AS st_type,款式性别 AS st_sex,款式定位 AS st_pitch,款式风格 AS st_patern,款式波段 AS st_bd,销售类型 AS st_selltype,打板师傅 AS st_form,设计师 AS st_stylist,价格带 AS st_price,面料 AS st_material,款式风格 AS st_style,版型 AS st_template,领型 AS st_element,元素 AS st_colour,衣长 AS st_clothlen,袖长 AS st_outside,厚度 AS st_thickness,买手 AS st_buyer,订货季度 AS st_dh_month,订货类型 AS st_dh_type,上货日期 AS st_dh_date,款式属性 AS st_attribute,款式色系 as st_color_system,款式色块 as st_color_block,供应商编号 as supplierid,年龄段 as st_ages,目标类别 as st_mbtype,款式说明 as style_label,卖点说明 as st_sell_label,描述 as comment,产地 as st_produces,供应商1 AS st_supplier1,供应商2 AS st_supplier2,供应商3 AS st_supplier3,供应商4 AS st_supplier4,供应商款式编号 AS st_sup_stycode,供应商款式吊牌价 AS st_sup_styprice,供应商供货折扣 AS st_sup_stydis,供应商包装卡片 AS st_sup_stycard
INTO #temp
FROM " + temp_excel + @" AS a;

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
SELECT a.*,d.id AS isbrandid,f.id AS issizegroupid,e.id AS issupplier,d.name as brand_name,e.s_name as supplier_name,
       f.name as sizegroup_name,d.id AS brand_id,e.id AS supplier_id,f.id as sizegroup_id
INTO #temp_data
FROM #temp AS a
LEFT JOIN b_looksub AS d on d.lookid=a.brandid and code='1000'
LEFT JOIN dbo.b_supplier AS e on e.supplierid=a.supplierid
LEFT JOIN b_sizegroup AS f on a.sizegroupid=f.code;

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

--颜色字段判断
IF OBJECT_ID('tempdb..#temp_color')<>0 DROP TABLE #temp_color;
SELECT a.styleid,a.colorid,ISNULL(b.states, '99') AS states
INTO #temp_color
FROM #temp_data AS a
LEFT JOIN dbo.b_color b ON a.colorid = b.colorid
GROUP BY a.styleid,a.colorid,b.states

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

--尺码字段判断
IF OBJECT_ID('tempdb..#temp_size')<>0 DROP TABLE #temp_size;
SELECT a.styleid,a.sizeid,ISNULL(b.states, '99') AS states
INTO #temp_size
FROM #temp_data AS a
LEFT JOIN dbo.b_size b ON a.sizeid = b.sizeid
GROUP BY a.styleid,a.sizeid,b.states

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
UPDATE a SET a.states=-1,a.states_text = '款式颜色和款式尺码已存在'
FROM #temp_data AS a
INNER JOIN dbo.b_style AS b ON a.styleid = b.styleid
INNER JOIN dbo.b_color AS c ON a.colorid = c.colorid
INNER JOIN dbo.b_size AS d ON a.sizeid = d.sizeid
INNER JOIN (
	SELECT k1.style_id,k1.color_id,k2.size_id
	FROM dbo.b_stylesubc AS k1
	INNER JOIN dbo.b_stylesubs AS k2 ON k1.style_id = k2.style_id
) AS e ON b.id = e.style_id AND c.id = e.color_id AND d.id = e.size_id
WHERE a.states = 0

--检查数值的有效性
UPDATE a SET states=-1,states_text='零售价 数据类型错误' FROM #temp_data AS a WHERE ISNUMERIC(ISNULL(a.x_price,0)) = 0
UPDATE a SET states=-1,states_text='实际成本 数据类型错误' FROM #temp_data AS a WHERE ISNUMERIC(ISNULL(a.j_cost,0)) = 0
UPDATE a SET states=-1,states_text='计划成本 数据类型错误' FROM #temp_data AS a WHERE ISNUMERIC(ISNULL(a.h_cost,0)) = 0

UPDATE a SET states=-1,states_text='供应商款式吊牌价 数据类型错误' FROM #temp_data AS a WHERE ISNUMERIC(ISNULL(a.st_sup_styprice,0)) = 0
UPDATE a SET states=-1,states_text='供应商供货折扣 数据类型错误' FROM #temp_data AS a WHERE ISNUMERIC(ISNULL(a.st_sup_stydis,0)) = 0

SELECT *
INTO " + invalid_temp + @"
FROM #temp_data
ORDER BY states");
            #endregion

            // invalid_temp is created by SELECT INTO, so no table with that name may exist
            // beforehand. Its rows are ordered by states, which puts rejected rows (-1) before 0
            // and 2. Later checks overwrite states_text, so a row that fails several checks shows
            // only the last message written. For example, an unknown color followed by a
            // non-numeric price shows the price message.
            db.Execute(sbSql.ToString());
        }

        /// <summary>
        /// 获取款式档案主表
        /// </summary>
        public DbArray GetOneDimenStyleArchives(DbBase db,string invalid_temp)
        {
            // Collapses the states 0 rows into one header row per style for the style master
            // table. For example, a style sheet with three colors and two sizes has six rows that
            // share the same header columns, and these group into a single row. dbo.func_id() is
            // evaluated per output row, so each call returns newly generated ids. Lookup ids
            // (brand_id, supplier_id, sizegroup_id) come from the joins made during validation,
            // not from the sheet's codes.
            string sql = @"
SELECT dbo.func_id() AS id,brand_id,styleid,helpid,style_name,unit,x_price,j_cost,h_cost,st_year,st_month,
       st_dl,st_xl,st_cloth,st_xz,st_type,st_sex,st_pitch,st_patern,st_bd,st_selltype,st_form,st_stylist,
       st_price,st_material,st_style,st_template,st_element,st_colour,st_clothlen,st_outside,st_thickness,
       st_buyer,st_dh_month, st_dh_type, st_dh_date, st_attribute, st_color_system, st_color_block,
       supplier_id,sizegroup_id,st_ages,st_mbtype,style_label,st_sell_label,st_produces,comment,
       st_supplier1,st_supplier2,st_supplier3,st_supplier4,
       st_sup_stycode,st_sup_styprice,st_sup_stydis,st_sup_stycard
FROM " + invalid_temp + @"
WHERE states = 0 
GROUP BY brand_id,styleid,helpid,style_name,unit,x_price,j_cost,h_cost,st_year,st_month,
       st_dl,st_xl,st_cloth,st_xz,st_type,st_sex,st_pitch,st_patern,st_bd,st_selltype,st_form,st_stylist,
       st_price,st_material,st_style,st_template,st_element,st_colour,st_clothlen,st_outside,st_thickness,
       st_buyer,st_dh_month, st_dh_type, st_dh_date, st_attribute, st_color_system, st_color_block,
       supplier_id,sizegroup_id,st_ages,st_mbtype,style_label,st_sell_label,st_produces,comment,
       st_supplier1,st_supplier2,st_supplier3,st_supplier4,
       st_sup_stycode,st_sup_styprice,st_sup_stydis,st_sup_stycard";
            return db.Query(sql);
        }

        /// <summary>
        /// 获取款式按覆盖的档案Id
        /// </summary>
        public DbArray GetOneDimenStyleArchivesByCoverAdd(DbBase db, string invalid_temp)
        {
            // Returns each existing b_style id once for the states 2 rows, however many colors or
            // sizes that style adds. The caller gets the styles that the cover/add path will
            // extend.
            string sql = @"
SELECT b.id
FROM " + invalid_temp + @" AS a
INNER JOIN dbo.b_style AS b ON a.styleid = b.styleid
WHERE a.states = 2
GROUP BY b.id";
            return db.Query(sql);
        }

        /// <summary>
        /// 按款式颜色档案
        /// </summary>
        public DbArray InsertStyleArchivesOneDimenColor(DbBase db, string invalid_temp, string userName)
        {
            // Inserts one b_stylesubc link for each distinct style and color pair among the states
            // 0 rows. The inner join to b_style keeps only pairs whose styleid is already in
            // b_style when this runs, so style headers must be stored before this call. Only
            // enabled colors (states = 1) are linked. stylecolor is the style code followed by the
            // color code; for example, A100 with color 01 gives A10001. The user name is passed as
            // a query parameter.
            return db.Query(@"
IF OBJECT_ID('tempdb..#temp_color')<>0 DROP TABLE #temp_color;
SELECT styleid,colorid
INTO #temp_color
FROM " + invalid_temp + @" AS a
WHERE a.states = 0
GROUP BY styleid,colorid

--添加款式颜色档案
INSERT INTO b_stylesubc(id, states, style_id, color_id, stylecolor, cr_date, cr_name)
SELECT dbo.func_newid(), 1, b.id AS style_id, c.id AS color_id, b.styleid + a.colorid, GETDATE() AS cr_date, @userName AS cr_name
FROM #temp_color a
INNER JOIN dbo.b_style b ON a.styleid = b.styleid
INNER JOIN dbo.b_color c ON a.colorid = c.colorid
WHERE c.states = 1", new { userName = userName });
        }

        /// <summary>
        /// 按款式尺码档案
        /// </summary>
        public DbArray InsertStyleArchivesOneDimenSize(DbBase db, string invalid_temp, string userName)
        {
            // Works like the color insert but for sizes: one b_stylesubs row per distinct style
            // and size pair among the states 0 rows. It joins to b_style and keeps only enabled
            // sizes. No stylecolor-style code column is written here.
            return db.Query(@"
IF OBJECT_ID('tempdb..#temp_size')<>0 DROP TABLE #temp_size;
SELECT styleid,sizeid
INTO #temp_size
FROM " + invalid_temp + @" AS a
WHERE a.states = 0
GROUP BY styleid,sizeid

--添加款式尺码档案
INSERT INTO b_stylesubs(id, states, style_id, size_id, cr_date, cr_name)
SELECT dbo.func_newid(), 1, b.id AS style_id, c.id AS size_id, GETDATE() AS cr_date, @userName AS cr_name
FROM #temp_size a
INNER JOIN dbo.b_style b ON a.styleid = b.styleid
INNER JOIN dbo.b_size c ON a.sizeid = c.sizeid
where c.states=1", new { userName = userName });
        }

        /// <summary>
        /// 按款式颜色尺码档案覆盖添加
        /// </summary>
        public DbArray InsertStyleArchivesOneDimenStyleColorSize(DbBase db, string invalid_temp,string userName)
        {
            // Handles the states 2 rows, which belong to styles already in b_style. It runs the
            // same color and size inserts as the methods above. NOT EXISTS skips any pair that is
            // already linked, so a style whose colors are all linked still gets its new sizes, and
            // the reverse. Both inserts run in one batch, so the second #temp_color and #temp_size
            // drops only clear tables left over in the same session.
            return db.Query(@"
--添加款式颜色档案
IF OBJECT_ID('tempdb..#temp_color')<>0 DROP TABLE #temp_color;
SELECT styleid,colorid
INTO #temp_color
FROM " + invalid_temp + @" AS a
WHERE a.states = 2
GROUP BY styleid,colorid

INSERT INTO b_stylesubc(id, states, style_id, color_id, stylecolor, cr_date, cr_name)
SELECT dbo.func_newid(), 1, b.id AS style_id, c.id AS color_id, b.styleid + a.colorid, GETDATE() AS cr_date, @userName AS cr_name
FROM #temp_color AS a
INNER JOIN dbo.b_style AS b ON a.styleid = b.styleid
INNER JOIN dbo.b_color AS c ON a.colorid = c.colorid
WHERE NOT EXISTS(SELECT TOP 1 1 FROM dbo.b_stylesubc AS t1 WHERE b.id = t1.style_id AND c.id = t1.color_id)
AND c.states = 1

--添加款式尺码档案
IF OBJECT_ID('tempdb..#temp_size')<>0 DROP TABLE #temp_size;
SELECT styleid,sizeid
INTO #temp_size
FROM " + invalid_temp + @" AS a
WHERE a.states = 2
GROUP BY styleid,sizeid

INSERT INTO b_stylesubs(id, states, style_id, size_id, cr_date, cr_name)
SELECT dbo.func_newid(), 1, b.id AS style_id, c.id AS size_id, GETDATE() AS cr_date, @userName AS cr_name
FROM #temp_size AS a
INNER JOIN dbo.b_style AS b ON a.styleid = b.styleid
INNER JOIN dbo.b_size c ON a.sizeid = c.sizeid
WHERE NOT EXISTS(SELECT TOP 1 1 FROM dbo.b_stylesubs AS t1 WHERE b.id = t1.style_id AND c.id = t1.size_id)
AND c.states = 1", new { userName = userName });
        }

        #region 款式目标导入

        /// <summary>
        /// 检查款式目标设定数据有效性
        /// </summary>
        public void CheckPluginTargetDataValid(DbBase db, string invalid_temp, string temp_excel)
        {
            // Validates the target-type sheet. Its staging table must already have tar_type, base1
            // to base12 and over1 to over12, as TargetToTemp produces.
            StringBuilder sb = new StringBuilder();

            // Rows with an empty tar_type are left out of #temp, so they never appear in
            // invalid_temp, not even as rejected rows. tar_type is matched against the b_looksub
            // names under code '1035'. The CASE tries each test in order and keeps the first that
            // matches: unknown type, then any negative base value, then any negative over value. A
            // NULL amount makes its comparison unknown, so it is not rejected. Only states -1 and
            // 0 are set here.
            sb.AppendLine(@"IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
SELECT CAST('0' AS int) AS states,CAST('可导入' AS VARCHAR(50)) AS states_text,b.id as istype_id,a.*
INTO #temp
FROM " + temp_excel + @" a
LEFT JOIN dbo.b_looksub b ON a.tar_type=b.name AND b.code='1035'
WHERE ISNULL(a.tar_type,'')!=''; 

UPDATE a
SET a.states = CASE 
			WHEN a.istype_id IS NULL THEN -1
			WHEN base1<0 OR base2<0 OR base3<0 OR base4<0 OR base5<0 OR base6<0 OR base7<0 OR base8<0 OR base9<0 OR base10<0 OR base11<0 OR base12<0 THEN -1
			WHEN over1<0 OR over2<0 OR over3<0 OR over4<0 OR over5<0 OR over6<0 OR over7<0 OR over8<0 OR over9<0 OR over10<0 OR over11<0 OR over12<0 THEN -1		
            ELSE 0 END,
	a.states_text = CASE 
			WHEN a.istype_id IS NULL THEN '款式目标不存在'
			WHEN base1<0 OR base2<0 OR base3<0 OR base4<0 OR base5<0 OR base6<0 OR base7<0 OR base8<0 OR base9<0 OR base10<0 OR base11<0 OR base12<0 THEN '目标目标金额必须大于等于0'
			WHEN over1<0 OR over2<0 OR over3<0 OR over4<0 OR over5<0 OR over6<0 OR over7<0 OR over8<0 OR over9<0 OR over10<0 OR over11<0 OR over12<0 THEN '争取目标金额必须大于等于0'		
            ELSE '可导入' END
FROM #temp a

SELECT * 
into " + invalid_temp + @"
FROM #temp");
            // The result keeps every staging column through a.*, plus states, states_text and
            // istype_id. invalid_temp must not already exist.
            db.Execute(sb.ToString());
        }

        /// <summary>
        /// 检查按店铺的款式目标设定数据有效性
        /// </summary>
        public void CheckPluginTargetDptDataValid(DbBase db, string invalid_temp, string temp_excel)
        {
            // The per-store version of the target check. Its staging table also needs a depotid
            // column, as TargetByDepotToTemp produces.
            StringBuilder sb = new StringBuilder();

            // Same rules as the target-type check, with a store test first. depotid is looked up
            // in b_depot, so an unknown store is reported before an unknown type. For example, a
            // row with a missing store and a negative base1 is reported only as a missing store.
            // Rows with an empty tar_type are still dropped entirely.
            sb.AppendLine(@"IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
SELECT CAST('0' AS int) AS states,CAST('可导入' AS VARCHAR(50)) AS states_text,b.id as isdepot_id,c.id as istype_id,a.*
INTO #temp
FROM " + temp_excel + @" a
LEFT JOIN dbo.b_depot b on a.depotid=b.depotid
LEFT JOIN dbo.b_looksub c ON a.tar_type=c.name AND c.code='1035'
WHERE ISNULL(a.tar_type,'')!=''; 

UPDATE a
SET a.states = CASE 
            WHEN a.isdepot_id IS NULL THEN -1
			WHEN a.istype_id IS NULL THEN -1
			WHEN base1<0 OR base2<0 OR base3<0 OR base4<0 OR base5<0 OR base6<0 OR base7<0 OR base8<0 OR base9<0 OR base10<0 OR base11<0 OR base12<0 THEN -1
			WHEN over1<0 OR over2<0 OR over3<0 OR over4<0 OR over5<0 OR over6<0 OR over7<0 OR over8<0 OR over9<0 OR over10<0 OR over11<0 OR over12<0 THEN -1		
            ELSE 0 END,
	a.states_text = CASE 
            WHEN a.isdepot_id IS NULL THEN '店铺编码不存在'
			WHEN a.istype_id IS NULL THEN '款式目标不存在'
			WHEN base1<0 OR base2<0 OR base3<0 OR base4<0 OR base5<0 OR base6<0 OR base7<0 OR base8<0 OR base9<0 OR base10<0 OR base11<0 OR base12<0 THEN '目标目标金额必须大于等于0'
			WHEN over1<0 OR over2<0 OR over3<0 OR over4<0 OR over5<0 OR over6<0 OR over7<0 OR over8<0 OR over9<0 OR over10<0 OR over11<0 OR over12<0 THEN '争取目标金额必须大于等于0'		
            ELSE '可导入' END
FROM #temp a

SELECT * 
into " + invalid_temp + @"
FROM #temp");
            db.Execute(sb.ToString());
        }

        /// <summary>
        /// Renames the sheet's positional columns into target columns. F1 is tar_type. Then pair k
        /// uses F(2k) as base k and F(2k+1) as over k; for example, pair 12 uses F24 and F25. temp
        /// is created by SELECT INTO, so it must not already exist.
        /// </summary>
        public void TargetToTemp(DbBase db, string temp, string temp_excel)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(@"
SELECT F1 AS tar_type,
F2 AS base1,F3 AS over1,
F4 AS base2,F5 AS over2,
F6 AS base3,F7 AS over3,
F8 AS base4,F9 AS over4,
F10 AS base5,F11 AS over5,
F12 AS base6,F13 AS over6,
F14 AS base7,F15 AS over7,
F16 AS base8,F17 AS over8,
F18 AS base9,F19 AS over9,
F20 AS base10,F21 AS over10,
F22 AS base11,F23 AS over11,
F24 AS base12,F25 AS over12
INTO " + temp + @"
FROM " + temp_excel + @" a");
            // The SQL has no parameters, so an empty parameter object is passed.
            db.Execute(sb.ToString(), new { });
        }

        /// <summary>
        /// Works like TargetToTemp with a leading store column: F1 is depotid and F2 is tar_type.
        /// Each pair shifts by one, so pair k uses F(2k+1) as base k and F(2k+2) as over k; for
        /// example, pair 12 uses F25 and F26.
        /// </summary>
        public void TargetByDepotToTemp(DbBase db, string temp, string temp_excel)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(@"
SELECT F1 AS depotid,F2 AS tar_type,
F3 AS base1,F4 AS over1,
F5 AS base2,F6 AS over2,
F7 AS base3,F8 AS over3,
F9 AS base4,F10 AS over4,
F11 AS base5,F12 AS over5,
F13 AS base6,F14 AS over6,
F15 AS base7,F16 AS over7,
F17 AS base8,F18 AS over8,
F19 AS base9,F20 AS over9,
F21 AS base10,F22 AS over10,
F23 AS base11,F24 AS over11,
F25 AS base12,F26 AS over12
INTO " + temp + @"
FROM " + temp_excel + @" a");
            db.Execute(sb.ToString(), new { });
        }

        /// <summary>
        /// Replaces the targets of one store under one target code. The delete removes every
        /// u_targetsetsub row for that code and depot_id, including target types that are not in
        /// the sheet. The insert then copies every row not marked -1. depot_id is written as given,
        /// with no lookup in b_depot.
        /// </summary>
        public void AddTarget(DbBase db, string invalid_temp, string id, string depot_id,CloudParamEntity p)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(@"
DELETE a from u_targetsetsub a where a.code=@id and a.depot_id=@depot_id

INSERT INTO dbo.u_targetsetsub(id,code,depot_id,tar_type,base1,over1,base2,over2,base3,over3,base4,over4,base5,over5,base6,over6,base7,over7,base8,over8,base9,over9,base10,over10,base11,over11,base12,over12,cr_date,cr_name)
SELECT dbo.func_id(),@id,@depot_id,tar_type,base1,over1,base2,over2,base3,over3,base4,over4,base5,over5,base6,over6,base7,over7,base8,over8,base9,over9,base10,over10,base11,over11,base12,over12,GETDATE(),@cr_name
FROM " + invalid_temp + @" a 
WHERE a.states!=-1");
            db.Execute(sb.ToString(), new { id = id, depot_id = depot_id, cr_name = p.UserName });
        }

        /// <summary>
        /// Applies the sheet to every store registered for the code in u_targetsetdpt. It first
        /// deletes all detail rows for that code. The ON 1=1 join then crosses the valid rows with
        /// those store rows; for example, 3 valid targets and 4 stores insert 12 rows. If the code
        /// has no stores, the delete still runs and nothing is inserted.
        /// </summary>
        public void AddTargetByAllDpt(DbBase db, string invalid_temp, string id, CloudParamEntity p)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(@"
DELETE a from u_targetsetsub a where a.code=@id

INSERT INTO dbo.u_targetsetsub(id,code,depot_id,tar_type,base1,over1,base2,over2,base3,over3,base4,over4,base5,over5,base6,over6,base7,over7,base8,over8,base9,over9,base10,over10,base11,over11,base12,over12,cr_date,cr_name)
SELECT dbo.func_id(),b.code,b.depot_id,tar_type,base1,over1,base2,over2,base3,over3,base4,over4,base5,over5,base6,over6,base7,over7,base8,over8,base9,over9,base10,over10,base11,over11,base12,over12,GETDATE(),@cr_name
FROM " + invalid_temp + @" a 
INNER JOIN dbo.u_targetsetdpt b ON 1=1
WHERE b.code=@id AND a.states!=-1");
            db.Execute(sb.ToString(), new { id = id, cr_name = p.UserName });
        }

        /// <summary>
        /// Imports per-store targets in three steps within one batch. The MERGE registers each
        /// store found in the sheet under the code in u_targetsetdpt if it is not there yet, and it
        /// needs its closing semicolon before the next statement. The delete then removes only the
        /// existing detail rows whose store and target type both appear in the sheet, so other
        /// target types of that store stay in place. The insert adds the rows not marked -1, with
        /// store codes resolved to b_depot ids. The MERGE and the delete join on depot and type
        /// without a states filter.
        /// </summary>
        public void AddTargetByDepot(DbBase db, string invalid_temp, string id, CloudParamEntity p)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(@"MERGE dbo.u_targetsetdpt AS aa 
USING
(
	SELECT b.id AS depot_id 
	FROM " + invalid_temp + @" a
	INNER JOIN dbo.b_depot b ON a.depotid=b.depotid
	GROUP BY b.id
) AS bb ON aa.depot_id = bb.depot_id AND aa.code = @id
WHEN NOT MATCHED THEN
INSERT(id,code,depot_id)
VALUES(dbo.func_id(),@id,bb.depot_id);

DELETE a FROM u_targetsetsub AS a
INNER JOIN dbo.b_depot b ON a.depot_id=b.id
INNER JOIN " + invalid_temp + @" c ON c.depotid = b.depotid AND c.tar_type = a.tar_type
WHERE a.code=@id

INSERT INTO dbo.u_targetsetsub(id,code,depot_id,tar_type,base1,over1,base2,over2,base3,over3,base4,over4,base5,over5,base6,over6,base7,over7,base8,over8,base9,over9,base10,over10,base11,over11,base12,over12,cr_date,cr_name)
SELECT dbo.func_id(),@id,b.id AS depot_id,tar_type,base1,over1,base2,over2,base3,over3,base4,over4,base5,over5,base6,over6,base7,over7,base8,over8,base9,over9,base10,over10,base11,over11,base12,over12,GETDATE(),@cr_name
FROM " + invalid_temp + @" a
INNER JOIN dbo.b_depot b ON a.depotid=b.depotid
WHERE a.states!=-1");
            db.Execute(sb.ToString(), new { id = id, cr_name = p.UserName });
        }

        #endregion
    }
}
