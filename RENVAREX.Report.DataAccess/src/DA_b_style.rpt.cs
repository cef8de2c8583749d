/*
 * Fills a report table with one row per style in #sty. Each row holds the style's attributes plus
 * its enabled colors, enabled sizes and report size group, each flattened to a comma list. #color,
 * #size and #sizegroup are built first and joined into #styleinfo. A last pass adds size_contain
 * and writes into data_table. Every statement goes into one builder and runs as one batch, so the
 * temp tables last across statements and the order of the appends is the order they run.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Report.DataAccess
{
    public class DAStyleRetail
    {
        /// <summary>
        /// data_table becomes the target of SELECT INTO, which creates it, so the batch fails if a
        /// table of that name already exists.
        /// </summary>
        public void Insertdata_table(DbReport db, string data_table, CloudParamEntity p)
        {
            SqlBuilderEntity sqlBuilder = new SqlBuilderEntity(db);
            // Appended before any query text so that what it adds runs ahead of the statements
            // that read #sty.
            sqlBuilder.AddPowerStyle(p);

#region 颜色
            // The WHERE test tb.states = 1 drops the NULL rows the left join would give, so a
            // style with no enabled color has no #color row and ends with NULL color columns.
            // STUFF(...,1,1,'') cuts the leading comma: RED and BLUE give ',RED,BLUE', then
            // 'RED,BLUE', with color_count 2. There is no ORDER BY, so the list order is not
            // fixed.
            sqlBuilder.Sql.AppendLine(@"IF OBJECT_ID('tempdb..#color' )<> 0 DROP TABLE #color;
WITH sub AS
(
	SELECT tc.colorid,colorname,tb.style_id AS style_id 
	FROM dbo.b_style AS ta (NOLOCK)
	LEFT JOIN dbo.b_stylesubc AS tb (NOLOCK) on ta.id=tb.style_id
	LEFT JOIN dbo.b_color AS tc (NOLOCK) on tb.color_id=tc.id
	WHERE EXISTS(SELECT 1 FROM #sty t1 WHERE t1.id=ta.id)
		  AND tb.states = 1
)
SELECT style_id,count(a.colorid) AS color_count,
STUFF((SELECT ','+colorid FROM sub WHERE sub.style_id=a.style_id FOR XML PATH('')),1,1,'') AS colorid,
STUFF((SELECT ','+colorname FROM sub WHERE sub.style_id=a.style_id FOR XML PATH('')),1,1,'') AS colorname
INTO #color
FROM sub AS a 
GROUP BY style_id");
#endregion

#region 码数
            // Built like #color but ordered by b_size.showorder, so sizes with showorder 1, 2, 3
            // list as 'S,M,L' whatever order the rows arrive in.
            sqlBuilder.Sql.AppendLine(@"IF OBJECT_ID('tempdb..#size')<>0 DROP TABLE #size;
WITH sub AS
(
SELECT tc.sizeid,tb.style_id AS style_id,tc.showorder
FROM dbo.b_style AS ta (NOLOCK)
LEFT JOIN dbo.b_stylesubs AS tb (NOLOCK) on ta.id=tb.style_id
LEFT JOIN dbo.b_size AS tc (NOLOCK) on tb.size_id=tc.id
WHERE EXISTS(SELECT 1 FROM #sty t1 WHERE t1.id=ta.id)
    AND tb.states = 1
)
SELECT style_id,count(a.sizeid) AS size_count,STUFF((SELECT ','+sizeid FROM sub 
WHERE sub.style_id=a.style_id ORDER BY style_id,showorder FOR XML PATH('')),1,1,'') AS sizeid
INTO #size
FROM sub AS a 
GROUP BY style_id");
#endregion

#region 尺码组
            // Not limited to #sty: every size group is flattened. b_sizegroups.code holds the
            // group's id, and that is what b_style.rptsizegrp_id is matched on. A group with no
            // size rows gets a NULL sizegroup_id and never matches.
            sqlBuilder.Sql.AppendLine(@"IF OBJECT_ID('tempdb..#sizegroup') <> 0 DROP TABLE #sizegroup;
WITH sub2 AS 
(
	SELECT a.code AS sizegroup_code,a.name AS sizegroup_name,c.sizeid AS sizegroup,b.code AS sizegroup_id,c.showorder
	FROM dbo.b_sizegroup AS a (NOLOCK)
	LEFT JOIN dbo.b_sizegroups AS b (NOLOCK) ON a.id=b.code
	LEFT JOIN dbo.b_size AS c (NOLOCK) ON b.size_id=c.id
)
SELECT sizegroup_id,sizegroup_code,sizegroup_name,COUNT(a.sizegroup) AS size_count,
       STUFF((SELECT ','+sizegroup 
              FROM sub2 AS b 
              WHERE b.sizegroup_id = a.sizegroup_id 
              ORDER BY sizegroup_id,showorder FOR XML PATH('')),1,1,'') AS sizegroup
INTO #sizegroup
FROM sub2 as a 
GROUP BY sizegroup_id,sizegroup_code,sizegroup_name");
#endregion

            // system_xuhao numbers rows from 1 by styleid. image_contain treats NULL, empty and
            // all-space URLs alike. st_wl maps NULL or '0' to '商品' and any other value to '物料'. A
            // states value other than 1, NULL included, shows as '未启用'.
            sqlBuilder.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#styleinfo') <> 0 DROP TABLE #styleinfo;
SELECT ROW_NUMBER() OVER(ORDER BY a.styleid) AS system_xuhao,
    a.id,a.image_url AS style_image_url,CAST(NULL AS IMAGE) AS system_style_image,
    a.styleid,a.s_name,b.name AS brand_name,a.st_year,a.st_month,
    a.st_dl,a.st_xl,a.st_cloth,a.st_xz,a.st_type,a.st_sex,a.st_pitch,a.st_patern,
    a.st_bd,a.st_selltype,a.st_form,a.st_stylist,a.st_price,a.x_price,a.unit,a.comment,
    a.st_material,a.st_template,a.st_element,a.st_colour,a.st_clothlen,a.st_outside,
    a.st_thickness,a.st_buyer,a.st_dh_month,a.st_dh_type,a.st_dh_date,a.st_attribute,
    a.st_color_system,a.st_color_block,c.s_name AS supplier_name,c.supplierid,
    a.st_ages,a.st_mbtype,a.st_sell_label,a.oldstyleid,a.cr_name,a.cr_date,a.update_name,a.update_date,    
    t1.colorid AS colorid_join,t1.colorname AS color_name_join,t2.sizeid AS sizeid_join,t1.color_count,t2.size_count,t3.sizegroup_code,t3.sizegroup_name,t3.sizegroup,
    CASE WHEN rtrim(ltrim(ISNULL(a.image_url,''))) = '' THEN '不包含' ELSE '包含' END AS image_contain,
    a.style_label,a.st_produces,a.helpid,a.st_weight,a.j_cost,a.h_cost,
    CASE ISNULL(a.st_wl,'0') WHEN '0' THEN '商品' ELSE '物料' END AS st_wl,
    a.j_price,a.px_price,a.k_price,a.st_sup_stycode,a.st_sup_styprice,a.st_sup_stydis,a.st_sup_stycard,
    case a.states when 1 then '已启用' else '未启用' end as style_states,
    a.st_supplier1,a.st_supplier2,a.st_supplier3,a.st_supplier4
INTO #styleinfo
FROM dbo.b_style AS a (NOLOCK)
LEFT JOIN dbo.b_looksub AS b (NOLOCK) ON a.brand_id = b.id
LEFT JOIN #color AS t1 ON t1.style_id = a.id
LEFT JOIN #size AS t2 ON t2.style_id = a.id
LEFT JOIN #sizegroup AS t3 ON t3.sizegroup_id = a.rptsizegrp_id
LEFT JOIN dbo.b_supplier AS c (NOLOCK) ON c.id = a.supplier_id
WHERE 1=1 AND EXISTS(SELECT * FROM #sty b WHERE a.id = b.id)");
            
#region 报表呈现
            // size_contain tests whether every enabled size of the style, e.g. "S" and "L", is a
            // whole entry of the group list, e.g. "S,M,L"; a null size list or group gives "不包含".
            sqlBuilder.Sql.AppendLine(@"
SELECT *,CASE WHEN a.sizeid_join IS NOT NULL AND a.sizegroup IS NOT NULL AND NOT EXISTS(SELECT 1 FROM dbo.b_stylesubs AS s (NOLOCK) INNER JOIN dbo.b_size AS z (NOLOCK) ON s.size_id=z.id WHERE s.style_id=a.id AND s.states=1 AND ','+a.sizegroup+',' NOT LIKE '%,'+z.sizeid+',%') THEN CAST('包含' AS VARCHAR(6)) ELSE '不包含' END AS size_contain
INTO " + data_table + @"
FROM #styleinfo a
WHERE 1=1");
            
#endregion
            // The batch uses no @ parameters, so an empty object is passed.
            sqlBuilder.Execute(new
            {
            });
        }
    }
}
