/*
 * Data access for importing style archives from a staging table filled from Excel, and for linking
 * a style's garments to tag records. Each Check method adds any missing supplier columns to the
 * staging table and copies its rows into session temp tables. It then gives every row a states
 * code (0 importable, -1 rejected) and a reason text, and writes the result with SELECT INTO to a
 * table the caller names. GetArchives reads a named table while skipping states -1. addStyleZK,
 * GetStyleDP, addStyleDP and addClothing all write to or read from b_quotadp and b_quotadpsub.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Cloud.Public;

namespace RENVAREX.ExcelTools.DataAccess
{
    /// <summary>
    /// 自定义档案导入接口--款式档案
    /// </summary>
    public partial class DAArchives
    {
        /// <summary>
        /// 获取临时表导入数据
        /// </summary>
        public DbArray GetArchives(DbBase db, string temp)
        {
            // The table name is joined into the SQL text rather than passed as a parameter. Rows
            // with states -1, the rejection code the Check methods write, are left out. Rows whose
            // states is NULL are also left out, because NULL != -1 is not true in SQL.
            string strSql = @"
SELECT * 
FROM " + temp + @" a 
WHERE a.states!=-1";

            return ((DbFactory)db).Query(strSql);
        }

        /// <summary>
        /// 为款式下未登记的成衣新增吊牌记录
        /// </summary>
        public void addStyleZK(DbBase db, CloudParamEntity p, string styleid, DateTime cr_date, string cr_name)
        {
            // AppendFormat gets no format arguments, so a brace added to this SQL text would raise
            // FormatException.
            StringBuilder strSql = new StringBuilder();
            // The source set is every garment of the style whose id is not yet a clothing_id in
            // b_quotadp, and each one gets a row with sure 0 and states 0. Because both the NOT IN
            // and the ON clause exclude existing rows, a repeat call inserts nothing. Example:
            // garments 11, 12 and 13, where 12 already has a row, gives new rows for 11 and 13
            // only.
            strSql.AppendFormat(@"MERGE b_quotadp AS aa
USING
(
	SELECT t1.id,t2.id AS clothing_id FROM b_style t1,b_clothing t2 where t1.id=t2.style_id AND t1.styleid=@styleid AND t2.id NOT IN (
	SELECT b.id FROM b_quotadp a,dbo.b_clothing b,dbo.b_style c WHERE a.clothing_id=b.id AND b.style_id=c.id AND c.styleid=@styleid
)
	) bb ON aa.clothing_id=bb.clothing_id
WHEN NOT MATCHED THEN INSERT(clothing_id,sure,cr_date,cr_name,states)
VALUES(bb.clothing_id,0,@cr_date,@cr_name,0);");

            ((DbFactory)db).Execute(strSql.ToString(), new {styleid = styleid,cr_date = cr_date,cr_name = cr_name });
        }

        /// <summary>
        /// 获取款式下尚未关联吊牌的成衣
        /// </summary>
        public DbArray GetStyleDP(DbBase db, string styleidzk)
        {
            // Checks b_quotadpsub, not b_quotadp as addStyleZK does. It returns the style's
            // garments that no b_quotadpsub row names as clothing_id, in a column named
            // clothing_idzk.
            string strSql = @"
            SELECT t2.id AS clothing_idzk FROM b_style t1,b_clothing t2 where t1.id=t2.style_id AND t1.styleid=@styleidzk AND t2.id NOT IN (
            	SELECT b.id FROM b_quotadpsub a,dbo.b_clothing b,dbo.b_style c WHERE a.clothing_id=b.id AND b.style_id=c.id AND c.styleid=@styleidzk
            )";

            // The anonymous object's property name must match @styleidzk for the parameter to
            // bind.
            return ((DbFactory)db).Query(strSql, new { styleidzk = styleidzk });
        }

        /// <summary>
        /// 款式吊牌反写到吊牌
        /// </summary>
        public void addStyleDP(DbBase db, CloudParamEntity p, string clothing_idzk, string styleiddp, string dp_nums, DateTime cr_date, string cr_name)
        {
            StringBuilder strSql = new StringBuilder();
            // The CTE lists every garment of style styleiddp, and one b_quotadpsub row is inserted
            // per garment: new id, clothing_idzk, garment id, dp_nums, 0, cr_date, cr_name. There
            // is no column list, so the values bind by the table's column order. Example: a style
            // with 3 garments gives 3 rows that all share the same clothing_idzk. Nothing here
            // stops a second call from inserting the same pairs again.
            strSql.AppendFormat(@"WITH dp AS (
                                SELECT t1.id,
                                    t2.id AS clothing_id
                                FROM b_style t1,
                                    b_clothing t2
                                WHERE t1.id = t2.style_id
                                    AND t1.styleid =@styleiddp
                                )
                                INSERT INTO b_quotadpsub
                                SELECT dbo.func_newid()
                                ,@clothing_idzk
                                ,dp.clothing_id
                                ,@dp_nums,0,@cr_date,@cr_name
                                FROM dp;");

            ((DbFactory)db).Execute(strSql.ToString(), new {clothing_idzk = clothing_idzk,styleiddp = styleiddp,dp_nums = dp_nums, cr_date = cr_date, cr_name = cr_name });
        }

        #region 添加大货单

        /// <summary>
        /// 批量新增大货单
        /// </summary>
        public void addClothing(DbBase db, CloudParamEntity p, string conn, System.Data.DataTable clothing, System.Data.DataTable dp_clothing)
        {
            // Each copy opens its own connection from conn rather than using db, so these rows are
            // outside db's work. The first table is fully written before the second copy starts,
            // so a failure in the second leaves the b_quotadp rows in place. No ColumnMappings are
            // set, so DataTable columns map by ordinal to the destination columns.
            using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conn))
            {
                // Rows go to the server in groups of 1000, so 2500 rows are sent as 1000, 1000 and
                // 500.
                bulkCopy.BatchSize = 1000;
                // Sets the row interval for the SqlRowsCopied event.
                bulkCopy.NotifyAfter = 100;

                bulkCopy.DestinationTableName = "b_quotadp";
                bulkCopy.WriteToServer(clothing);
            }
            // Second load with the same settings, for b_quotadpsub from dp_clothing.
            using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conn))
            {
                bulkCopy.BatchSize = 1000;
                bulkCopy.NotifyAfter = 100;

                bulkCopy.DestinationTableName = "b_quotadpsub";
                bulkCopy.WriteToServer(dp_clothing);
            }
        }

        #endregion

        /// <summary>
        /// 检查款式档案是否可以导入
        /// </summary>
        public void CheckStyleArchivesDataValidByCustom(DbBase db, string invalid_temp, string temp_excel)
        {
            //先增加需要的字段
            ((DbFactory)db).Execute(@"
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

            // The columns added just above let the script name 供应商1 through 供应商包装卡片 even when the
            // sheet lacks them; such columns come back NULL. This variant looks up the brand while
            // building #temp. For brands whose b_looksub row has value_bit 1, it prefixes styleid,
            // colors and sizes with lookid plus a hyphen, and it also checks sizes against the
            // size group.
            StringBuilder strSql = new StringBuilder();
            // Prefix example: brand lookid AB with value_bit 1, style S01 and color RED become
            // AB-S01 and AB-RED. The CASE takes the first rule that matches, so a row with no name
            // and an unknown brand reports only the missing name. Supplier may be empty but must
            // exist if given. Color and size lists are split on commas by casting to xml, so a
            // value containing & or < fails the whole batch. The parts are then matched to b_color
            // and b_size, with 99 when there is no match. Each later UPDATE overwrites
            // states_text, so a row failing several checks shows the last one. The duplicate count
            // runs on #temp after prefixing, so two rows with S01 under the same prefixing brand
            // are both rejected. ISNUMERIC treats NULL as 0, so empty prices pass. SELECT INTO
            // creates invalid_temp and fails if it already exists.
            strSql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
SELECT CAST('0' AS int) AS states,CAST('可导入' AS VARCHAR(1000)) AS states_text,a.品牌编号 AS brandid,款式编码 AS styleid,款式名称 AS style_name,助记码 as helpid,计量单位 as unit,零售价 AS x_price,实际成本 AS j_cost,计划成本 AS h_cost,颜色 AS colorid,尺码组编号 as sizegroupid,尺码 AS sizeid,款式年份 AS st_year,款式季节 AS st_month,款式大类 AS st_dl,款式小类 AS st_xl,款式布种 AS st_cloth,款式科目 AS st_xz,款式种类 AS st_type,款式性别 AS st_sex,款式定位 AS st_pitch,款式风格 AS st_patern,款式波段 AS st_bd,销售类型 AS st_selltype,打板师傅 AS st_form,设计师 AS st_stylist,价格带 AS st_price,面料 AS st_material,款式风格 AS st_style,版型 AS st_template,领型 AS st_element,元素 AS st_colour,衣长 AS st_clothlen,袖长 AS st_outside,厚度 AS st_thickness,买手 AS st_buyer,订货季度 AS st_dh_month,订货类型 AS st_dh_type,上货日期 AS st_dh_date,款式属性 AS st_attribute,款式色系 as st_color_system,款式色块 as st_color_block,供应商编号 as supplierid,年龄段 as st_ages,目标类别 as st_mbtype,款式说明 as style_label,卖点说明 as st_sell_label,描述 as comment,产地 as st_produces,d.id AS isbrandid,d.name as brand_name,d.id AS brand_id,供应商1 AS st_supplier1,供应商2 AS st_supplier2,供应商3 AS st_supplier3,供应商4 AS st_supplier4,供应商款式编号 AS st_sup_stycode,供应商款式吊牌价 AS st_sup_styprice,供应商供货折扣 AS st_sup_stydis,供应商包装卡片 AS st_sup_stycard
INTO #temp
FROM " + temp_excel + @" a
LEFT JOIN b_looksub AS d ON d.lookid = a.品牌编号 AND code = '1000';

UPDATE a SET a.styleid = b.lookid + '-' + a.styleid
FROM #temp AS a
INNER JOIN dbo.b_looksub AS b ON a.brand_id = b.id AND ISNULL(b.value_bit,0) = 1

IF OBJECT_ID('tempdb..#temp_data')<>0 DROP TABLE #temp_data;
SELECT a.*,c.id AS isstyle,f.id AS issizegroupid,e.id AS issupplier,
       e.s_name as supplier_name,f.name as sizegroup_name,e.id AS supplier_id,f.id as sizegroup_id
INTO #temp_data
FROM #temp a
LEFT JOIN dbo.b_style AS c ON c.styleid = a.styleid
LEFT JOIN dbo.b_supplier AS e ON e.supplierid = a.supplierid
LEFT JOIN b_sizegroup AS f ON a.sizegroupid = f.code;

UPDATE a
SET a.states = CASE WHEN ISNULL(a.styleid,'')='' THEN -1
                    WHEN ISNULL(a.style_name,'')='' THEN -1
                    WHEN ISNULL(a.brandid,'')='' THEN -1
                    WHEN ISNULL(a.sizegroupid,'')='' THEN -1
                    WHEN ISNULL(a.isstyle,'')!='' THEN -1
                    WHEN ISNULL(a.isbrandid,'')='' and ISNULL(a.brandid,'')!='' THEN -1
                    WHEN ISNULL(a.issizegroupid,'')='' and ISNULL(a.sizegroupid,'')!='' THEN -1
                    WHEN ISNULL(a.issupplier,'')='' and ISNULL(a.supplierid,'')!='' THEN -1
            ELSE '0' END,
	a.states_text = CASE WHEN ISNULL(a.styleid,'')='' THEN '款式编码不能为空' 
		                 WHEN ISNULL(a.style_name,'')='' THEN '款式名称不能为空'
                         WHEN ISNULL(a.brandid,'')='' THEN '品牌编号不能为空'
                         WHEN ISNULL(a.sizegroupid,'')='' THEN '尺码组编号不能为空'
                         WHEN ISNULL(a.isstyle,'')!='' THEN '款式编码已存在'
                         WHEN ISNULL(a.isbrandid,'')='' and ISNULL(a.brandid,'')!='' THEN '品牌编号不存在'
                         WHEN ISNULL(a.issizegroupid,'')='' and ISNULL(a.sizegroupid,'')!='' THEN '尺码组编号不存在'
                         WHEN ISNULL(a.issupplier,'')='' and ISNULL(a.supplierid,'')!='' THEN '供应商编号不存在'
			ELSE '可导入' END
FROM #temp_data a;

--颜色字段判断
IF OBJECT_ID('tempdb..#temp_color')<>0 DROP TABLE #temp_color;
SELECT a.brand_id,a.styleid,b.colorid,99 AS states
INTO #temp_color
FROM (
    SELECT brand_id,styleid,colorid = CAST('<v>' + REPLACE(colorid, ',', '</v><v>') + '</v>' AS xml)
    FROM #temp_data
) a
OUTER APPLY(SELECT colorid = T.C.value('.', 'varchar(50)') FROM a.colorid.nodes('/v') AS T(C)) b
GROUP BY a.brand_id,a.styleid,b.colorid

UPDATE a SET a.colorid = b.lookid + '-' + a.colorid
FROM #temp_color AS a
INNER JOIN dbo.b_looksub AS b ON a.brand_id = b.id AND ISNULL(b.value_bit,0) = 1

UPDATE k1 SET k1.colorid = k2.colorid
FROM #temp_data AS k1
INNER JOIN (
    SELECT a.styleid,b.lookid + '-' + a.colorid AS colorid
    FROM #temp_color AS a
    INNER JOIN dbo.b_looksub AS b ON a.brand_id = b.id AND ISNULL(b.value_bit,0) = 1
) AS k2 ON k1.styleid = k2.styleid

UPDATE a SET a.states = ISNULL(b.states, 99)
FROM #temp_color AS a
LEFT JOIN dbo.b_color b ON a.colorid = b.colorid

UPDATE k1 SET k1.colorid = k2.colorid
FROM #temp_data AS k1
INNER JOIN (
    SELECT a.styleid,STUFF((SELECT ',' + colorid FROM #temp_color AS c WHERE c.styleid = a.styleid FOR XML PATH('')), 1 , 1 , '') AS colorid
    FROM #temp_color AS a
    GROUP BY a.styleid
) AS k2 ON k1.styleid = k2.styleid

UPDATE t1 SET t1.states=-1,t1.states_text = '颜色不存在：' + ISNULL(t2.name,'')
FROM #temp_data AS t1
INNER JOIN(
    SELECT a.styleid,STUFF((SELECT ',' + colorid FROM #temp_color AS c WHERE c.states = 99 AND c.styleid = a.styleid FOR XML PATH('')), 1 , 1 , '') AS name
    FROM #temp_color AS a
    WHERE a.states = 99
    GROUP BY a.styleid
) AS t2 ON t1.styleid = t2.styleid
AND ISNULL(t2.name,'')!=''

UPDATE t1 SET t1.states=-1,t1.states_text = '颜色未启用：' + ISNULL(t2.name,'')
FROM #temp_data AS t1
INNER JOIN(
    SELECT a.styleid,STUFF((SELECT ',' + colorid FROM #temp_color AS c WHERE c.states NOT IN (1,99) AND c.styleid = a.styleid FOR XML PATH('')), 1 , 1 , '') AS name
    FROM #temp_color AS a
    WHERE a.states NOT IN (1,99)
    GROUP BY styleid
) AS t2 ON t1.styleid = t2.styleid
AND ISNULL(t2.name,'')!=''

--尺码字段判断
IF OBJECT_ID('tempdb..#temp_size')<>0 DROP TABLE #temp_size;
SELECT a.brand_id,a.styleid,b.sizeid,99 AS states,CONVERT(BIGINT, NULL) AS size_id
INTO #temp_size
FROM (
    SELECT brand_id,styleid,sizeid = CAST('<v>' + REPLACE(sizeid, ',', '</v><v>') + '</v>' AS xml)
    FROM #temp_data
) a
OUTER APPLY(SELECT sizeid = T.C.value('.', 'varchar(50)') FROM a.sizeid.nodes('/v') AS T(C)) b
GROUP BY a.brand_id,a.styleid,b.sizeid

UPDATE a SET a.sizeid = b.lookid + '-' + a.sizeid
FROM #temp_size AS a
INNER JOIN dbo.b_looksub AS b ON a.brand_id = b.id AND ISNULL(b.value_bit,0) = 1

UPDATE a SET a.states = ISNULL(b.states, 99),a.size_id = b.id
FROM #temp_size AS a
LEFT JOIN dbo.b_size b ON a.sizeid = b.sizeid

UPDATE k1 SET k1.sizeid = k2.sizeid
FROM #temp_data AS k1
INNER JOIN (
    SELECT a.styleid,STUFF((SELECT ',' + sizeid FROM #temp_size AS c WHERE c.styleid = a.styleid FOR XML PATH('')), 1 , 1 , '') AS sizeid
    FROM #temp_size AS a
    GROUP BY a.styleid
) AS k2 ON k1.styleid = k2.styleid;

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

UPDATE t1 SET t1.states=-1,t1.states_text = '尺码不存在：' + ISNULL(t2.name,'')
FROM #temp_data AS t1
INNER JOIN(
    SELECT a.styleid,STUFF((SELECT ',' + sizeid FROM #temp_size AS c WHERE c.states = 99 AND c.styleid = a.styleid FOR XML PATH('')), 1 , 1 , '') AS name
    FROM #temp_size AS a
    WHERE a.states = 99
    GROUP BY a.styleid
) AS t2 ON t1.styleid = t2.styleid

UPDATE t1 SET t1.states=-1,t1.states_text = '尺码未启用：' + ISNULL(t2.name,'')
FROM #temp_data AS t1
INNER JOIN(
    SELECT a.styleid,STUFF((SELECT ',' + sizeid FROM #temp_size AS c WHERE c.states NOT IN (1,99) AND c.styleid = a.styleid FOR XML PATH('')), 1 , 1 , '') AS name
    FROM #temp_size AS a
    WHERE a.states NOT IN (1,99)
    GROUP BY styleid
) AS t2 ON t1.styleid = t2.styleid;

WITH sub AS
(
    SELECT styleid,COUNT(1) AS nums 
    FROM #temp
    GROUP BY styleid
)
UPDATE a SET states=-1,states_text='款式编码重复'
FROM #temp_data a
INNER JOIN sub b ON a.styleid=b.styleid 
WHERE b.nums>=2;

--检查数值的有效性
UPDATE a SET states=-1,states_text='零售价 数据类型错误' FROM #temp_data AS a WHERE ISNUMERIC(ISNULL(a.x_price,0)) = 0
UPDATE a SET states=-1,states_text='实际成本 数据类型错误' FROM #temp_data AS a WHERE ISNUMERIC(ISNULL(a.j_cost,0)) = 0
UPDATE a SET states=-1,states_text='计划成本 数据类型错误' FROM #temp_data AS a WHERE ISNUMERIC(ISNULL(a.h_cost,0)) = 0

UPDATE a SET states=-1,states_text='供应商款式吊牌价 数据类型错误' FROM #temp_data AS a WHERE ISNUMERIC(ISNULL(a.st_sup_styprice,0)) = 0
UPDATE a SET states=-1,states_text='供应商供货折扣 数据类型错误' FROM #temp_data AS a WHERE ISNUMERIC(ISNULL(a.st_sup_stydis,0)) = 0

SELECT *
INTO " + invalid_temp + @"
FROM #temp_data a
order by a.states");

            ((DbFactory)db).Execute(strSql.ToString());
        }


        /// <summary>
        /// 检查款式档案是否可以导入
        /// </summary>
        public void CheckStyleArchivesDataValid(DbBase db, string invalid_temp, string temp_excel)
        {
            //先增加需要的字段
            ((DbFactory)db).Execute(@"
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

            // Same flow as the custom variant, except for three differences. The brand is looked
            // up only when building #temp_data, no lookid prefix is added to style, color or size,
            // and sizes are not checked against the size group. The supplier columns added above
            // are read back as NULL when the sheet lacks them.
            StringBuilder strSql = new StringBuilder();
            // Color and size parts take their states straight from the LEFT JOIN, with '99' when
            // no b_color or b_size row matches. A states other than 1 or 99 is reported as not
            // enabled. The error lists are built with a trailing comma that LEFT(name, LEN(name) -
            // 1) removes: with not-found colors X1 and X2 the text becomes 颜色不存在:X1,X2. The rules
            // are applied in order, and later UPDATEs overwrite the reason text of earlier ones. A
            // styleid that appears twice in the sheet rejects both rows, even if those rows passed
            // every earlier check.
            strSql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
SELECT CAST('0' AS int) AS states,CAST('可导入' AS VARCHAR(1000)) AS states_text,a.品牌编号 AS brandid,款式编码 AS styleid,款式名称 AS style_name,助记码 as helpid,计量单位 as unit,零售价 AS x_price,实际成本 AS j_cost,计划成本 AS h_cost,颜色 AS colorid,尺码组编号 as sizegroupid,尺码 AS sizeid,款式年份 AS st_year,款式季节 AS st_month,款式大类 AS st_dl,款式小类 AS st_xl,款式布种 AS st_cloth,款式科目 AS st_xz,款式种类 AS st_type,款式性别 AS st_sex,款式定位 AS st_pitch,款式风格 AS st_patern,款式波段 AS st_bd,销售类型 AS st_selltype,打板师傅 AS st_form,设计师 AS st_stylist,价格带 AS st_price,面料 AS st_material,款式风格 AS st_style,版型 AS st_template,领型 AS st_element,元素 AS st_colour,衣长 AS st_clothlen,袖长 AS st_outside,厚度 AS st_thickness,买手 AS st_buyer,订货季度 AS st_dh_month,订货类型 AS st_dh_type,上货日期 AS st_dh_date,款式属性 AS st_attribute,款式色系 as st_color_system,款式色块 as st_color_block,供应商编号 as supplierid,年龄段 as st_ages,目标类别 as st_mbtype,款式说明 as style_label,卖点说明 as st_sell_label,描述 as comment,产地 as st_produces,供应商1 AS st_supplier1,供应商2 AS st_supplier2,供应商3 AS st_supplier3,供应商4 AS st_supplier4,供应商款式编号 AS st_sup_stycode,供应商款式吊牌价 AS st_sup_styprice,供应商供货折扣 AS st_sup_stydis,供应商包装卡片 AS st_sup_stycard
INTO #temp
FROM " + temp_excel + @" a;

IF OBJECT_ID('tempdb..#temp_data')<>0 DROP TABLE #temp_data;
SELECT a.*,c.id AS isstyle,d.id AS isbrandid,f.id AS issizegroupid,e.id AS issupplier,d.name as brand_name,e.s_name as supplier_name,f.name as sizegroup_name,d.id AS brand_id,e.id AS supplier_id,f.id as sizegroup_id
into #temp_data
FROM #temp a
LEFT JOIN dbo.b_style c ON c.styleid=a.styleid
LEFT JOIN b_looksub d on d.lookid=a.brandid and code='1000'
LEFT JOIN dbo.b_supplier e on e.supplierid=a.supplierid
LEFT JOIN b_sizegroup f on a.sizegroupid=f.code;

UPDATE a
SET a.states = CASE WHEN ISNULL(a.styleid,'')='' THEN -1
                    WHEN ISNULL(a.style_name,'')='' THEN -1
                    WHEN ISNULL(a.brandid,'')='' THEN -1
                    WHEN ISNULL(a.sizegroupid,'')='' THEN -1
                    WHEN ISNULL(a.isstyle,'')!='' THEN -1
                    WHEN ISNULL(a.isbrandid,'')='' and ISNULL(a.brandid,'')!='' THEN -1
                    WHEN ISNULL(a.issizegroupid,'')='' and ISNULL(a.sizegroupid,'')!='' THEN -1
                    WHEN ISNULL(a.issupplier,'')='' and ISNULL(a.supplierid,'')!='' THEN -1
            ELSE '0' END,
	a.states_text = CASE WHEN ISNULL(a.styleid,'')='' THEN '款式编码不能为空' 
		                 WHEN ISNULL(a.style_name,'')='' THEN '款式名称不能为空'
                         WHEN ISNULL(a.brandid,'')='' THEN '品牌编号不能为空'
                         WHEN ISNULL(a.sizegroupid,'')='' THEN '尺码组编号不能为空'
                         WHEN ISNULL(a.isstyle,'')!='' THEN '款式编码已存在'
                         WHEN ISNULL(a.isbrandid,'')='' and ISNULL(a.brandid,'')!='' THEN '品牌编号不存在'
                         WHEN ISNULL(a.issizegroupid,'')='' and ISNULL(a.sizegroupid,'')!='' THEN '尺码组编号不存在'
                         WHEN ISNULL(a.issupplier,'')='' and ISNULL(a.supplierid,'')!='' THEN '供应商编号不存在'
			ELSE '可导入' END
FROM #temp_data a;

--颜色字段判断
IF OBJECT_ID('tempdb..#temp_color')<>0 DROP TABLE #temp_color;
SELECT a.styleid,b.colorid,ISNULL(c.states,'99') AS states
INTO #temp_color
FROM (
    SELECT[styleid],[colorid] = CAST('<v>' + REPLACE([colorid], ',', '</v><v>') + '</v>' AS xml)
    FROM #temp_data
) a
OUTER APPLY(SELECT[colorid] = T.C.value('.', 'varchar(50)') FROM a.[colorid].nodes('/v') AS T(C)) b
LEFT JOIN dbo.b_color c ON b.colorid = c.colorid
GROUP BY a.styleid,b.colorid,c.states

UPDATE t1 SET t1.states=-1,t1.states_text = '颜色不存在:'+LEFT(t2.name, LEN(t2.name) - 1)
FROM #temp_data AS t1
INNER JOIN(
    SELECT styleid,(SELECT colorid + ',' FROM #temp_color AS c WHERE c.states = 99 AND c.styleid = a.styleid FOR XML PATH('')) AS name
    FROM #temp_color AS a
    WHERE a.states = 99
    GROUP BY styleid
) AS t2 ON t1.styleid = t2.styleid
AND ISNULL(t2.name,'')!=''

UPDATE t1 SET t1.states=-1,t1.states_text = '颜色未启用:'+LEFT(t2.name, LEN(t2.name) - 1)
FROM #temp_data AS t1
INNER JOIN(
    SELECT styleid,(SELECT colorid + ',' FROM #temp_color AS c WHERE c.states NOT IN (1,99) AND c.styleid = a.styleid FOR XML PATH('')) AS name
    FROM #temp_color AS a
    WHERE a.states NOT IN (1,99)
    GROUP BY styleid
) AS t2 ON t1.styleid = t2.styleid
AND ISNULL(t2.name,'')!=''

--尺码字段判断
IF OBJECT_ID('tempdb..#temp_size')<>0 DROP TABLE #temp_size;
SELECT a.styleid,b.sizeid,ISNULL(c.states,'99') AS states
INTO #temp_size
FROM (
    SELECT[styleid],[sizeid] = CAST('<v>' + REPLACE([sizeid], ',', '</v><v>') + '</v>' AS xml)
    FROM #temp_data
) a
OUTER APPLY(SELECT[sizeid] = T.C.value('.', 'varchar(50)') FROM a.[sizeid].nodes('/v') AS T(C)) b
LEFT JOIN dbo.b_size c ON b.sizeid = c.sizeid
GROUP BY a.styleid,b.sizeid,c.states

UPDATE t1 SET t1.states=-1,t1.states_text = '尺码不存在:'+LEFT(t2.name, LEN(t2.name) - 1)
FROM #temp_data AS t1
INNER JOIN(
    SELECT styleid,(SELECT sizeid + ',' FROM #temp_size AS c WHERE c.states = 99 AND c.styleid = a.styleid FOR XML PATH('')) AS name
    FROM #temp_size AS a
    WHERE a.states = 99
    GROUP BY styleid
) AS t2 ON t1.styleid = t2.styleid
AND ISNULL(t2.name,'')!=''

UPDATE t1 SET t1.states=-1,t1.states_text = '尺码未启用:'+LEFT(t2.name, LEN(t2.name) - 1)
FROM #temp_data AS t1
INNER JOIN(
    SELECT styleid,(SELECT sizeid + ',' FROM #temp_size AS c WHERE c.states NOT IN (1,99) AND c.styleid = a.styleid FOR XML PATH('')) AS name
    FROM #temp_size AS a
    WHERE a.states NOT IN (1,99)
    GROUP BY styleid
) AS t2 ON t1.styleid = t2.styleid;

WITH sub AS
(
    SELECT styleid,COUNT(1) AS nums 
    FROM #temp
    GROUP BY styleid
)
UPDATE a SET states=-1,states_text='款式编码重复'
FROM #temp_data a
INNER JOIN sub b ON a.styleid=b.styleid 
WHERE b.nums>=2;

--检查数值的有效性
UPDATE a SET states=-1,states_text='零售价 数据类型错误' FROM #temp_data AS a WHERE ISNUMERIC(ISNULL(a.x_price,0)) = 0
UPDATE a SET states=-1,states_text='实际成本 数据类型错误' FROM #temp_data AS a WHERE ISNUMERIC(ISNULL(a.j_cost,0)) = 0
UPDATE a SET states=-1,states_text='计划成本 数据类型错误' FROM #temp_data AS a WHERE ISNUMERIC(ISNULL(a.h_cost,0)) = 0

UPDATE a SET states=-1,states_text='供应商款式吊牌价 数据类型错误' FROM #temp_data AS a WHERE ISNUMERIC(ISNULL(a.st_sup_styprice,0)) = 0
UPDATE a SET states=-1,states_text='供应商供货折扣 数据类型错误' FROM #temp_data AS a WHERE ISNUMERIC(ISNULL(a.st_sup_stydis,0)) = 0

SELECT *
INTO " + invalid_temp + @"
FROM #temp_data a
order by a.states");

            ((DbFactory)db).Execute(strSql.ToString());
        }

    }
}
