/*
 * Builds and runs SQL Server scripts that flatten style master data into report tables at three
 * grains: one row per style, one row per SKU, or one row per style and colour. Each method starts
 * a SqlBuilderEntity on the given DbReport and calls AddPowerStyle. It then appends a script that
 * stages temp tables from the style ids in #sty. When byviewcost is set it splices h_cost and
 * j_cost into the middle of the SELECT list, and it can add a substring filter taken from the
 * filter_code parameter. After Execute, the builder's TableName is returned to the caller.
 */
using System;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess {
    /// <summary>
    /// //款式档案资料DA层 
    /// </summary>
    public class DAStyleReport {
        /// <summary>
        /// 查询款式档案款式资料
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <param name="byviewcost">查看成本</param>
        /// <returns></returns>
        public string GetStyleInfo(DbReport db,CloudParamEntity p,bool byviewcost) {
            SqlBuilderEntity query = new SqlBuilderEntity(db);

            // The script below reads #sty without creating it and needs it present when it runs;
            // this call is made before any of the script is appended.
            query.AddPowerStyle(p);

            // #color collapses each style's active colour rows into one row: count_color counts
            // them, and STUFF over FOR XML PATH('') joins the codes. For example, rows R and B
            // give ',R,B', and STUFF drops the leading comma to leave 'R,B'. #size builds the same
            // kind of list for sizes but orders it by showorder, and #sizegroup builds one for
            // each size group. This block ends with a trailing comma after st_attribute, since
            // more columns follow.
            query.Sql.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#color')<>0 DROP TABLE #color;
WITH sub AS
(
SELECT tc.colorid,colorname,tb.style_id AS style_id 
FROM dbo.b_style ta (NOLOCK)
LEFT JOIN b_stylesubc tb (NOLOCK) ON ta.id=tb.style_id
LEFT JOIN b_color tc (NOLOCK) ON tb.color_id=tc.id
WHERE EXISTS(SELECT 1 FROM #sty t1 WHERE t1.id=ta.id)
    AND tb.states = 1
)
SELECT style_id,count(a.colorid) AS count_color,
STUFF((SELECT ','+colorid FROM sub WHERE sub.style_id=a.style_id FOR XML PATH('')),1,1,'') AS colorid,
STUFF((SELECT ','+colorname FROM sub WHERE sub.style_id=a.style_id FOR XML PATH('')),1,1,'') AS colorname
INTO #color
FROM sub AS a 
GROUP BY style_id

IF OBJECT_ID('tempdb..#size')<>0 DROP TABLE #size;
WITH sub AS
(
SELECT tc.sizeid,tb.style_id AS style_id,tc.showorder
FROM dbo.b_style ta (NOLOCK)
LEFT JOIN dbo.b_stylesubs tb (NOLOCK) ON ta.id=tb.style_id
LEFT JOIN dbo.b_size tc (NOLOCK) ON tb.size_id=tc.id
WHERE EXISTS(SELECT 1 FROM #sty t1 WHERE t1.id=ta.id)
    AND tb.states = 1
)
SELECT style_id,count(a.sizeid) AS count_size,STUFF((SELECT ','+sizeid FROM sub 
WHERE sub.style_id=a.style_id ORDER BY style_id,showorder FOR XML PATH('')),1,1,'') AS sizeid
INTO #size
FROM sub AS a 
GROUP BY style_id

IF OBJECT_ID('tempdb..#sizegroup')<>0 DROP TABLE #sizegroup;
WITH sub2 AS 
(
SELECT a.code AS sizegroup_code,a.name AS sizegroup_name,c.sizeid AS sizegroup,b.code AS sizegroup_id,c.showorder
FROM b_sizegroup a (NOLOCK)
LEFT JOIN b_sizegroups b (NOLOCK) ON a.id=b.code
LEFT JOIN dbo.b_size c (NOLOCK) ON b.size_id=c.id
)
SELECT sizegroup_id,sizegroup_code,sizegroup_name,count(a.sizegroup) AS count_size,STUFF((SELECT ','+sizegroup FROM sub2 b 
WHERE b.sizegroup_id=a.sizegroup_id ORDER BY sizegroup_id,showorder FOR XML PATH('')),1,1,'') AS sizegroup
INTO #sizegroup
FROM sub2 AS a 
GROUP BY sizegroup_id,sizegroup_code,sizegroup_name

IF OBJECT_ID('tempdb..#styleinfo')<>0 DROP TABLE #styleinfo;
SELECT ROW_NUMBER() OVER(ORDER BY ta.styleid) AS system_xuhao,
    ta.id,
    --图片显示
    ta.image_url AS style_image_url,cast(null AS image) AS system_style_image,
    ta.styleid,ta.s_name,tb.name AS brand_name,ta.st_year,ta.st_month,
    ta.st_dl,ta.st_xl,ta.st_cloth,ta.st_xz,ta.st_type,ta.st_sex,ta.st_pitch,ta.st_patern,
    ta.st_bd,ta.st_selltype,ta.st_form,ta.st_stylist,ta.st_price,ta.x_price,ta.unit,ta.comment,
    ta.st_material,ta.st_template,ta.st_element,ta.st_colour,ta.st_clothlen,ta.st_outside,
    ta.st_thickness,ta.st_buyer,ta.st_dh_month,ta.st_dh_type,ta.st_dh_date,ta.st_attribute,
", new object[0]));
            //是否显示成本
            if (byviewcost)
            {
                // The cost columns also end in a comma, so the column list stays valid whether or
                // not they are inserted between the two blocks.
                query.AppendLine(@"ta.h_cost,ta.j_cost,");
            }
            // image_contain is '不包含' for a NULL or empty image_url and '包含' otherwise; st_wl maps
            // NULL or '0' to '商品' and anything else to '物料'. The final SELECT checks whether the
            // style's size list appears as a substring of its report size group's list: sizeid
            // 'M,L' inside sizegroup 'S,M,L,XL' gives '包含'. When no row matches, ISNULL falls back
            // to '不包含'. WHERE 1=1 is left open so that the filter can follow with AND.
            query.AppendLine(@"
    ta.st_color_system,ta.st_color_block,ts.s_name AS supplier_name, 
    ta.st_ages,ta.st_mbtype,ta.st_sell_label,ta.oldstyleid,ta.cr_name,ta.cr_date,ta.update_name,ta.update_date,    
    tc.colorid as tb_colorid,tc.colorname,td.sizeid,tc.count_color,td.count_size,sg.sizegroup_code,sg.sizegroup_name,sg.sizegroup,
    CASE WHEN ta.image_url IS NULL THEN '不包含' WHEN image_url='' THEN '不包含' ELSE '包含' END AS image_contain,
    ta.style_label,ta.st_produces,ta.helpid,ta.st_weight,
    CASE ISNULL(ta.st_wl,'0') WHEN '0' THEN '商品' ELSE '物料' END AS st_wl
INTO #styleinfo
FROM dbo.b_style ta (NOLOCK)
LEFT JOIN dbo.b_looksub tb (NOLOCK) ON ta.brand_id=tb.id
LEFT JOIN #color tc ON tc.style_id=ta.id
LEFT JOIN #size td ON td.style_id=ta.id
LEFT JOIN #sizegroup sg ON sg.sizegroup_id = ta.rptsizegrp_id
LEFT JOIN dbo.b_supplier ts (NOLOCK) ON ts.id=ta.supplier_id
WHERE 1=1 AND EXISTS(SELECT * FROM #sty b WHERE ta.id=b.id)

SELECT *,ISNULL((
SELECT CAST('包含' AS VARCHAR(6))
FROM #styleinfo b
WHERE sizegroup LIKE '%'+sizeid+'%' AND b.id=a.id),'不包含') AS size_contain
INTO @@temptable
FROM #styleinfo AS a
WHERE 1=1");
            //搜索过滤
            string filter_code = p.Get("filter_code").Value;
            // A null or empty filter_code adds no condition, so every style in #sty is returned.
            if (!string.IsNullOrEmpty(filter_code))
            {
                // Append without a newline continues the final SELECT's WHERE line, so the filter
                // applies to the finished rows in a. Single quotes are doubled so the value stays
                // inside the literal; for example, a'b becomes a''b. The value is matched as a
                // substring of the style code, name, year, month and several category columns.
                query.Sql.Append(String.Format(@" AND (a.s_name LIKE '%{0}%'
OR a.styleid LIKE '%{0}%'
OR a.s_name LIKE '%{0}%' 
OR a.st_year LIKE '%{0}%' 
OR a.st_month LIKE '%{0}%' 
OR a.st_dl LIKE '%{0}%' 
OR a.st_xl LIKE '%{0}%' 
OR a.st_type LIKE '%{0}%' 
OR a.st_bd LIKE '%{0}%')",filter_code.Replace("'", "''")));
            }

            // The script runs only here, after every part, including the optional cost columns and
            // filter, has been appended in order.
            query.Execute();

            return query.TableName;
        }

        /// <summary>
        /// 查询款式档案SKU资料
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <param name="byviewcost">查看成本</param>
        /// <returns></returns>
        public string GetClothingInfo(DbReport db, CloudParamEntity p,bool byviewcost)
        {
            SqlBuilderEntity query = new SqlBuilderEntity(db);

            // As in the style report, #sty must be present for the script below, which reads it
            // without creating it.
            query.AddPowerStyle(p);

            #region SQL
            // #sku holds one row per SKU of an active style in #sty and carries every b_style
            // column through b.*. As a result, a.id later is the style id, while the SKU id is
            // kept as clothing_id. Inner joins drop SKUs whose colour or size row is missing.
            // count_color and count_size start at 0 and are filled in below.
            query.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#sku') <> 0 DROP TABLE #sku;
SELECT a.id AS clothing_id,a.style_id,a.color_id,a.size_id,c.colorid,c.colorname,d.sizeid,d.sizename,d.showorder,
       a.clothingid,a.oldclothing,b.*,0 AS count_color,0 AS count_size
INTO #sku
FROM dbo.b_clothing AS a (NOLOCK)
INNER JOIN b_style AS b (NOLOCK) ON a.style_id = b.id
INNER JOIN dbo.b_color AS c (NOLOCK) ON a.color_id = c.id
INNER JOIN dbo.b_size AS d (NOLOCK) ON a.size_id = d.id
WHERE EXISTS(SELECT 1 FROM #sty t1 WHERE t1.id = a.style_id) AND b.states = 1");

            //搜索过滤
            string filter_code = p.Get("filter_code").Value;
            // Unlike in the other two methods, this filter goes on the WHERE of the #sku insert,
            // so it narrows the SKUs before anything is counted.
            if (!string.IsNullOrEmpty(filter_code))
            {
                query.Sql.Append(String.Format(@" AND (b.s_name LIKE '%{0}%'
OR b.styleid LIKE '%{0}%'
OR b.s_name LIKE '%{0}%' 
OR b.st_year LIKE '%{0}%' 
OR b.st_month LIKE '%{0}%' 
OR b.st_dl LIKE '%{0}%' 
OR b.st_xl LIKE '%{0}%' 
OR b.st_type LIKE '%{0}%' 
OR b.st_bd LIKE '%{0}%')", filter_code.Replace("'", "''")));
            }

            // Counts are distinct colour and size ids per style among the rows left in #sku, so
            // after filtering they cover only matching SKUs. For example, a style with SKUs R/S,
            // R/M and B/S gets count_color 2 and count_size 2 on each of its three rows.
            query.Sql.AppendLine(@"
UPDATE a SET a.count_color = b.count_color 
FROM #sku AS a
INNER JOIN (
	SELECT style_id,COUNT(DISTINCT color_id) AS count_color
	FROM #sku 
	GROUP BY style_id
) AS b ON a.style_id = b.style_id

UPDATE a SET a.count_size = b.count_size
FROM #sku AS a
INNER JOIN (
	SELECT style_id,COUNT(DISTINCT size_id) AS count_size
	FROM #sku 
	GROUP BY style_id
) AS b ON a.style_id = b.style_id");

            // This builds the same per-size-group list as the style report; it is joined later
            // through rptsizegrp_id.
            query.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#sizegroup')<>0 DROP TABLE #sizegroup;
WITH sub2 AS 
(
    SELECT a.code AS sizegroup_code,a.name AS sizegroup_name,c.sizeid AS sizegroup,b.code AS sizegroup_id,c.showorder
    FROM b_sizegroup a (NOLOCK)
    LEFT JOIN b_sizegroups b (NOLOCK) ON a.id=b.code
    LEFT JOIN dbo.b_size c (NOLOCK) ON b.size_id=c.id
)
SELECT sizegroup_id,sizegroup_code,sizegroup_name,count(a.sizegroup) AS count_size,STUFF((SELECT ','+sizegroup FROM sub2 b 
WHERE b.sizegroup_id=a.sizegroup_id ORDER BY sizegroup_id,showorder FOR XML PATH('')),1,1,'') AS sizegroup
INTO #sizegroup
FROM sub2 AS a 
GROUP BY sizegroup_id,sizegroup_code,sizegroup_name");

            // #style_gbm lists each th_code for the SKUs of styles in #sty. Through the left join
            // below, a SKU with several codes appears once per code, and a SKU with none keeps a
            // NULL th_code.
            query.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#style_gbm')<>0 DROP TABLE #style_gbm;
SELECT a.clothing_id,a.th_code AS th_code
INTO #style_gbm
FROM b_clothing_th AS a
INNER JOIN b_clothing AS b ON a.clothing_id = b.id
WHERE EXISTS(SELECT 1 FROM #sty t1 WHERE t1.id = b.style_id)");

            // Row numbers follow styleid only, so the SKUs of one style get no fixed order among
            // themselves.
            query.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#styleinfo')<>0 DROP TABLE #styleinfo;
SELECT ROW_NUMBER() OVER(ORDER BY a.styleid) AS system_xuhao,
    a.id,a.clothingid,a.oldclothing,
    --图片显示
    a.image_url AS style_image_url,cast(null AS image) AS system_style_image,
    a.styleid,a.s_name,b.name AS brand_name,a.st_year,a.st_month,
    a.st_dl,a.st_xl,a.st_cloth,a.st_xz,a.st_type,a.st_sex,a.st_pitch,a.st_patern,
    a.st_bd,a.st_selltype,a.st_form,a.st_stylist,a.st_price,a.x_price,a.unit,a.comment,
    a.st_material,a.st_template,a.st_element,a.st_colour,a.st_clothlen,a.st_outside,
    a.st_thickness,a.st_buyer,a.st_dh_month,a.st_dh_type,a.st_dh_date,a.st_attribute,");

            if (byviewcost)
            {
                // Both surrounding blocks end in a comma, so either branch yields a valid column
                // list.
                query.AppendLine(@"a.h_cost,a.j_cost,");
            }

            // Colour, size and the counts come from each SKU's own row in #sku rather than from
            // joined lists. The image and st_wl rules match the style report. No size_contain
            // column is produced at this grain.
            query.AppendLine(@"
    a.st_color_system,a.st_color_block,d.s_name AS supplier_name, 
    a.st_ages,a.st_mbtype,a.st_sell_label,a.oldstyleid,a.cr_name,a.cr_date,a.update_name,a.update_date,    
    a.colorid,a.colorname,a.sizeid,a.count_color,a.count_size,c.sizegroup_code,c.sizegroup_name,c.sizegroup,
    CASE WHEN a.image_url IS NULL THEN '不包含' WHEN image_url='' THEN '不包含' ELSE '包含' END AS image_contain,

    a.style_label,a.st_produces,a.helpid,a.st_weight,
    CASE ISNULL(a.st_wl,'0') WHEN '0' THEN '商品' ELSE '物料' END AS st_wl,e.th_code
INTO #styleinfo
FROM #sku AS a (NOLOCK)
LEFT JOIN dbo.b_looksub AS b (NOLOCK) ON a.brand_id = b.id
LEFT JOIN #sizegroup AS c ON c.sizegroup_id = a.rptsizegrp_id
LEFT JOIN dbo.b_supplier AS d (NOLOCK) ON d.id=a.supplier_id
LEFT JOIN #style_gbm AS e ON a.clothing_id = e.clothing_id

SELECT *
INTO @@temptable
FROM #styleinfo a");
            #endregion

            query.Execute();

            return query.TableName;
        }

        /// <summary>
        /// 查询款式档案款式颜色(按颜色过滤)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <param name="byviewcost"></param>
        /// <returns></returns>
        public string GetStyleColorInfo(DbReport db,CloudParamEntity p,bool byviewcost) {
            SqlBuilderEntity query = new SqlBuilderEntity(db);
            // As in the other methods, the script below reads #sty without creating it.
            query.AddPowerStyle(p);
            // Here #color is not aggregated: it keeps one row per style and active colour,
            // including color_id. Joining it below therefore yields one #styleinfo row per style
            // colour, numbered by styleid and then colorid. #size and #sizegroup are built as in
            // the style report, so every colour row carries its style's whole size list.
            query.Sql.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#color')<>0 DROP TABLE #color;
SELECT tc.colorid,colorname,tb.style_id AS style_id ,tc.id color_id
INTO #color FROM dbo.b_style ta (NOLOCK)
LEFT JOIN b_stylesubc tb (NOLOCK) ON ta.id=tb.style_id
LEFT JOIN b_color tc (NOLOCK) ON tb.color_id=tc.id
WHERE EXISTS(SELECT 1 FROM #sty t1 WHERE t1.id=ta.id)
    AND tb.states = 1


IF OBJECT_ID('tempdb..#size')<>0 DROP TABLE #size;
WITH sub AS
(
SELECT tc.sizeid,tb.style_id AS style_id,tc.showorder
FROM dbo.b_style ta (NOLOCK)
LEFT JOIN dbo.b_stylesubs tb (NOLOCK) ON ta.id=tb.style_id
LEFT JOIN dbo.b_size tc (NOLOCK) ON tb.size_id=tc.id
WHERE EXISTS(SELECT 1 FROM #sty t1 WHERE t1.id=ta.id)
    AND tb.states = 1
)
SELECT style_id,count(a.sizeid) AS count_size,STUFF((SELECT ','+sizeid FROM sub 
WHERE sub.style_id=a.style_id ORDER BY style_id,showorder FOR XML PATH('')),1,1,'') AS sizeid
INTO #size
FROM sub AS a 
GROUP BY style_id

IF OBJECT_ID('tempdb..#sizegroup')<>0 DROP TABLE #sizegroup;
WITH sub2 AS 
(
SELECT a.code AS sizegroup_code,a.name AS sizegroup_name,c.sizeid AS sizegroup,b.code AS sizegroup_id,c.showorder
FROM b_sizegroup a (NOLOCK)
LEFT JOIN b_sizegroups b (NOLOCK) ON a.id=b.code
LEFT JOIN dbo.b_size c (NOLOCK) ON b.size_id=c.id
)
SELECT sizegroup_id,sizegroup_code,sizegroup_name,count(a.sizegroup) AS count_size,STUFF((SELECT ','+sizegroup FROM sub2 b 
WHERE b.sizegroup_id=a.sizegroup_id ORDER BY sizegroup_id,showorder FOR XML PATH('')),1,1,'') AS sizegroup
INTO #sizegroup
FROM sub2 AS a 
GROUP BY sizegroup_id,sizegroup_code,sizegroup_name

IF OBJECT_ID('tempdb..#styleinfo')<>0 DROP TABLE #styleinfo;
SELECT ROW_NUMBER() OVER(ORDER BY ta.styleid,tc.colorid) AS system_xuhao,
    ta.id,tc.color_id,
    --图片显示
    ta.image_url AS style_image_url,cast(null AS image) AS system_style_image,
    ta.styleid,ta.s_name,tb.name AS brand_name,ta.st_year,ta.st_month,
    ta.st_dl,ta.st_xl,ta.st_cloth,ta.st_xz,ta.st_type,ta.st_sex,ta.st_pitch,ta.st_patern,
    ta.st_bd,ta.st_selltype,ta.st_form,ta.st_stylist,ta.st_price,ta.x_price,ta.unit,ta.comment,
    ta.st_material,ta.st_template,ta.st_element,ta.st_colour,ta.st_clothlen,ta.st_outside,
    ta.st_thickness,ta.st_buyer,ta.st_dh_month,ta.st_dh_type,ta.st_dh_date,ta.st_attribute,
", new object[0]));
            //是否显示成本
            if (byviewcost)
            {
                query.AppendLine(@"ta.h_cost,ta.j_cost,");
            }
            // A style with no active colours still gets one row with NULL colour columns from the
            // left join. size_contain matches on color_id as well as id, because a style now has
            // one row per colour; matching on id alone could hand the scalar subquery several
            // rows. A colourless row's NULL color_id never compares equal, so it gets '不包含'.
            query.AppendLine(@"
    ta.st_color_system,ta.st_color_block,ts.s_name AS supplier_name, 
    ta.st_ages,ta.st_mbtype,ta.st_sell_label,ta.oldstyleid,ta.cr_name,ta.cr_date,ta.update_name,ta.update_date,    
    tc.colorid,tc.colorname,td.sizeid,td.count_size,sg.sizegroup_code,sg.sizegroup_name,sg.sizegroup,
    CASE WHEN ta.image_url IS NULL THEN '不包含' WHEN image_url='' THEN '不包含' ELSE '包含' END AS image_contain,
    ta.style_label,ta.st_produces,ta.helpid,ta.st_weight,
    CASE ISNULL(ta.st_wl,'0') WHEN '0' THEN '商品' ELSE '物料' END AS st_wl
INTO #styleinfo
FROM dbo.b_style ta (NOLOCK)
LEFT JOIN dbo.b_looksub tb (NOLOCK) ON ta.brand_id=tb.id
LEFT JOIN #color tc ON tc.style_id=ta.id
LEFT JOIN #size td ON td.style_id=ta.id
LEFT JOIN #sizegroup sg ON sg.sizegroup_id = ta.rptsizegrp_id
LEFT JOIN dbo.b_supplier ts (NOLOCK) ON ts.id=ta.supplier_id
WHERE 1=1 AND EXISTS(SELECT * FROM #sty b WHERE ta.id=b.id)

SELECT *,ISNULL((
SELECT CAST('包含' AS VARCHAR(6))
FROM #styleinfo b
WHERE sizegroup LIKE '%'+sizeid+'%' AND b.id=a.id and b.color_id=a.color_id),'不包含') AS size_contain
INTO @@temptable
FROM #styleinfo AS a
WHERE 1=1");
            //搜索过滤
            string filter_code = p.Get("filter_code").Value;
            if (!string.IsNullOrEmpty(filter_code))
            {
                // This is the same quoted substring filter as the style report, with colorid
                // added, applied to each colour row.
                query.Sql.Append(String.Format(@" AND (a.s_name LIKE '%{0}%'
OR a.styleid LIKE '%{0}%'
OR a.colorid LIKE '%{0}%'
OR a.s_name LIKE '%{0}%' 
OR a.st_year LIKE '%{0}%' 
OR a.st_month LIKE '%{0}%' 
OR a.st_dl LIKE '%{0}%' 
OR a.st_xl LIKE '%{0}%' 
OR a.st_type LIKE '%{0}%' 
OR a.st_bd LIKE '%{0}%')", filter_code.Replace("'", "''")));
            }

            query.Execute();

            return query.TableName;
        }
    }
}
