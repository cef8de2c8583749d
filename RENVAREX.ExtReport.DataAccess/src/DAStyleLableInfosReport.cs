/*
 * Builds style data for printing. GetRepot and GetRepotDT run the same SQL and differ only in
 * returning a DbArray or a DataTable. That SQL gathers each permitted style's active colours and
 * sizes as comma lists, plus its report size group, brand and supplier. An optional search text
 * then filters the rows. GetStyleLabelRepot separately turns one style's fifty label columns into
 * rows and pairs them with the enabled label captions.
 */
using System;
using System.Text;
using System.Linq;
using System.Data;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ExtReport.DataAccess
{
    public class DAStyleLableInfosReport
    {
        /// <summary>
        /// 商品资料打印
        /// </summary>
        public DbArray GetRepot(DbReport db, CloudParamEntity param)
        {
            // image_contain is 不包含 when image_url is null or '0', else 包含; st_wl is 商品 when st_wl
            // is null or '0', else 物料. size_contain is 包含 when the style's size list is a
            // substring of its size group's list. 'M,L' inside 'S,M,L,XL' matches, 'S,L' does not,
            // and a null size list gives 不包含.
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // The SQL keeps only styles present in #sty, so this call precedes Append;
            // GetStyleLabelRepot makes no such call.
            builder.AddPowerStyle(param);
            // #color and #size hold one row per style, counting its rows with states = 1 and
            // joining their codes with commas. FOR XML PATH concatenates ',S', ',M', ',L' into
            // ',S,M,L', and STUFF drops the first character to give 'S,M,L'. Sizes are joined in
            // showorder, and colours in no stated order. #sizegroup does the same for each size
            // group's sizes, keyed by b_sizegroups.code. Each temp table is dropped first if
            // present, so the batch can rerun in one session.
            builder.Append(@"
if object_id('tempdb..#color')<>0 drop table #color;
with sub as
(
select tc.colorid,colorname,tb.style_id as style_id 
from dbo.b_style ta (NOLOCK)
LEFT join b_stylesubc tb (NOLOCK) on ta.id=tb.style_id
LEFT join b_color tc (NOLOCK) on tb.color_id=tc.id
where exists(select 1 from #sty t1 where t1.id=ta.id)
    and tb.states = 1
)
select style_id,count(a.colorid) as count_color,
stuff((select ','+colorid from sub where sub.style_id=a.style_id for xml path('')),1,1,'') as colorid,
stuff((select ','+colorname from sub where sub.style_id=a.style_id for xml path('')),1,1,'') as colorname
into #color
from sub as a 
group by style_id

if object_id('tempdb..#size')<>0 drop table #size;
with sub as
(
select tc.sizeid,tb.style_id as style_id,tc.showorder
from dbo.b_style ta (NOLOCK)
LEFT join dbo.b_stylesubs tb (NOLOCK) on ta.id=tb.style_id
LEFT join dbo.b_size tc (NOLOCK) on tb.size_id=tc.id
where exists(select 1 from #sty t1 where t1.id=ta.id)
    and tb.states = 1
)
select style_id,count(a.sizeid) as count_size,stuff((select ','+sizeid from sub 
where sub.style_id=a.style_id ORDER BY style_id,showorder for xml path('')),1,1,'') as sizeid
into #size
from sub as a 
group by style_id

if object_id('tempdb..#sizegroup')<>0 drop table #sizegroup;
WITH sub2 AS 
(
SELECT a.code AS sizegroup_code,a.name AS sizegroup_name,c.sizeid AS sizegroup,b.code AS sizegroup_id,c.showorder
FROM b_sizegroup a (NOLOCK)
LEFT JOIN b_sizegroups b (NOLOCK) ON a.id=b.code
LEFT JOIN dbo.b_size c (NOLOCK) ON b.size_id=c.id
)
select sizegroup_id,sizegroup_code,sizegroup_name,count(a.sizegroup) as count_size,stuff((select ','+sizegroup from sub2 b 
where b.sizegroup_id=a.sizegroup_id ORDER BY sizegroup_id,showorder for xml path('')),1,1,'') as sizegroup
into #sizegroup
from sub2 as a 
group by sizegroup_id,sizegroup_code,sizegroup_name

if object_id('tempdb..#styleinfo')<>0 drop table #styleinfo;
SELECT 
    ta.id,ta.image_url,ta.styleid,ta.s_name,tb.name AS brand_name,ta.st_year,ta.st_month,
    ta.st_dl,ta.st_xl,ta.st_cloth,ta.st_xz,ta.st_type,ta.st_sex,ta.st_pitch,ta.st_patern,
    ta.st_bd,ta.st_selltype,ta.st_form,ta.st_stylist,ta.st_price,ta.x_price,ta.unit,ta.comment,
    ta.st_material,ta.st_template,ta.st_element,ta.st_colour,ta.st_clothlen,ta.st_outside,
    ta.st_thickness,ta.st_buyer,ta.st_dh_month,ta.st_dh_type,ta.st_dh_date,ta.st_attribute,
    --增加字段
    ta.h_cost,ta.j_cost,
    ta.st_color_system,ta.st_color_block,ts.s_name AS supplier_name, 
    ta.st_ages,ta.st_mbtype,ta.st_sell_label,ta.oldstyleid,ta.cr_name,ta.cr_date,ta.update_name,ta.update_date,    
    tc.colorid,tc.colorname,td.sizeid,tc.count_color,td.count_size,sg.sizegroup_code,sg.sizegroup_name,sg.sizegroup,
    CASE ISNULL(ta.image_url,'0') WHEN '0' THEN '不包含' ELSE '包含' END AS image_contain,
    ta.style_label,ta.st_produces,ta.helpid,ta.st_weight,
    CASE ISNULL(ta.st_wl,'0') WHEN '0' THEN '商品' ELSE '物料' END AS st_wl
INTO #styleinfo
FROM dbo.b_style ta (NOLOCK)
LEFT join dbo.b_looksub tb (NOLOCK) ON ta.brand_id=tb.id
LEFT join #color tc ON tc.style_id=ta.id
LEFT join #size td ON td.style_id=ta.id
LEFT JOIN #sizegroup sg ON sg.sizegroup_id = ta.rptsizegrp_id
LEFT join dbo.b_supplier ts (NOLOCK) ON ts.id=ta.supplier_id
WHERE 1=1 and exists(SELECT * FROM #sty b WHERE ta.id=b.id)

SELECT row_number() OVER(ORDER BY styleid) AS num,*,ISNULL((SELECT CAST('包含' AS VARCHAR(6))
FROM #styleinfo b
WHERE sizegroup LIKE '%'+sizeid+'%' AND b.id=a.id),'不包含') AS size_contain
FROM #styleinfo a
where 1=1
");
            // The statement ends in WHERE 1=1 so the filter below can be appended with AND. num is
            // computed after WHERE, so it numbers only matching rows, from 1 in styleid order.
            String filter_code = JsonHelper.JsonToDbObject(param.Data).GetString("filter_code");
            object args = null;
            // An empty or missing filter_code leaves args null, and every permitted style is
            // returned.
            if (!string.IsNullOrEmpty(filter_code))
            {
                // The text is matched as a substring of name, style code, year, month and several
                // category columns. It is bound as the @filter_code parameter rather than spliced
                // into the SQL.
                builder.AppendLine(
                    @" AND (a.s_name like '%'+@filter_code+'%'
or a.styleid like '%'+@filter_code+'%'
or a.s_name like '%'+@filter_code+'%' 
or a.st_year like '%'+@filter_code+'%' 
or a.st_month like '%'+@filter_code+'%' 
or a.st_dl like '%'+@filter_code+'%' 
or a.st_xl like '%'+@filter_code+'%' 
or a.st_type like '%'+@filter_code+'%' 
or a.st_bd like '%'+@filter_code+'%')");
                args = new { @filter_code = filter_code };
            }

            return builder.Query(args);
        }

        /// <summary>
        /// Same query and filter as GetRepot, read back as a DataTable through QueryTable.
        /// </summary>
        public DataTable GetRepotDT(DbReport db, CloudParamEntity param)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            builder.AddPowerStyle(param);
            builder.Append(@"
if object_id('tempdb..#color')<>0 drop table #color;
with sub as
(
select tc.colorid,colorname,tb.style_id as style_id 
from dbo.b_style ta (NOLOCK)
LEFT join b_stylesubc tb (NOLOCK) on ta.id=tb.style_id
LEFT join b_color tc (NOLOCK) on tb.color_id=tc.id
where exists(select 1 from #sty t1 where t1.id=ta.id)
    and tb.states = 1
)
select style_id,count(a.colorid) as count_color,
stuff((select ','+colorid from sub where sub.style_id=a.style_id for xml path('')),1,1,'') as colorid,
stuff((select ','+colorname from sub where sub.style_id=a.style_id for xml path('')),1,1,'') as colorname
into #color
from sub as a 
group by style_id

if object_id('tempdb..#size')<>0 drop table #size;
with sub as
(
select tc.sizeid,tb.style_id as style_id,tc.showorder
from dbo.b_style ta (NOLOCK)
LEFT join dbo.b_stylesubs tb (NOLOCK) on ta.id=tb.style_id
LEFT join dbo.b_size tc (NOLOCK) on tb.size_id=tc.id
where exists(select 1 from #sty t1 where t1.id=ta.id)
    and tb.states = 1
)
select style_id,count(a.sizeid) as count_size,stuff((select ','+sizeid from sub 
where sub.style_id=a.style_id ORDER BY style_id,showorder for xml path('')),1,1,'') as sizeid
into #size
from sub as a 
group by style_id

if object_id('tempdb..#sizegroup')<>0 drop table #sizegroup;
WITH sub2 AS 
(
SELECT a.code AS sizegroup_code,a.name AS sizegroup_name,c.sizeid AS sizegroup,b.code AS sizegroup_id,c.showorder
FROM b_sizegroup a (NOLOCK)
LEFT JOIN b_sizegroups b (NOLOCK) ON a.id=b.code
LEFT JOIN dbo.b_size c (NOLOCK) ON b.size_id=c.id
)
select sizegroup_id,sizegroup_code,sizegroup_name,count(a.sizegroup) as count_size,stuff((select ','+sizegroup from sub2 b 
where b.sizegroup_id=a.sizegroup_id ORDER BY sizegroup_id,showorder for xml path('')),1,1,'') as sizegroup
into #sizegroup
from sub2 as a 
group by sizegroup_id,sizegroup_code,sizegroup_name

if object_id('tempdb..#styleinfo')<>0 drop table #styleinfo;
SELECT 
    ta.id,ta.image_url,ta.styleid,ta.s_name,tb.name AS brand_name,ta.st_year,ta.st_month,
    ta.st_dl,ta.st_xl,ta.st_cloth,ta.st_xz,ta.st_type,ta.st_sex,ta.st_pitch,ta.st_patern,
    ta.st_bd,ta.st_selltype,ta.st_form,ta.st_stylist,ta.st_price,ta.x_price,ta.unit,ta.comment,
    ta.st_material,ta.st_template,ta.st_element,ta.st_colour,ta.st_clothlen,ta.st_outside,
    ta.st_thickness,ta.st_buyer,ta.st_dh_month,ta.st_dh_type,ta.st_dh_date,ta.st_attribute,
    --增加字段
    ta.h_cost,ta.j_cost,
    ta.st_color_system,ta.st_color_block,ts.s_name AS supplier_name, 
    ta.st_ages,ta.st_mbtype,ta.st_sell_label,ta.oldstyleid,ta.cr_name,ta.cr_date,ta.update_name,ta.update_date,    
    tc.colorid,tc.colorname,td.sizeid,tc.count_color,td.count_size,sg.sizegroup_code,sg.sizegroup_name,sg.sizegroup,
    CASE ISNULL(ta.image_url,'0') WHEN '0' THEN '不包含' ELSE '包含' END AS image_contain,
    ta.style_label,ta.st_produces,ta.helpid,ta.st_weight,
    CASE ISNULL(ta.st_wl,'0') WHEN '0' THEN '商品' ELSE '物料' END AS st_wl
INTO #styleinfo
FROM dbo.b_style ta (NOLOCK)
LEFT join dbo.b_looksub tb (NOLOCK) ON ta.brand_id=tb.id
LEFT join #color tc ON tc.style_id=ta.id
LEFT join #size td ON td.style_id=ta.id
LEFT JOIN #sizegroup sg ON sg.sizegroup_id = ta.rptsizegrp_id
LEFT join dbo.b_supplier ts (NOLOCK) ON ts.id=ta.supplier_id
WHERE 1=1 and exists(SELECT * FROM #sty b WHERE ta.id=b.id)

SELECT row_number() OVER(ORDER BY styleid) AS num,*,ISNULL((SELECT CAST('包含' AS VARCHAR(6))
FROM #styleinfo b
WHERE sizegroup LIKE '%'+sizeid+'%' AND b.id=a.id),'不包含') AS size_contain
FROM #styleinfo a
where 1=1
");
            String filter_code = JsonHelper.JsonToDbObject(param.Data).GetString("filter_code");
            object args = null;
            if (!string.IsNullOrEmpty(filter_code))
            {
                builder.AppendLine(
                    @" AND (a.s_name like '%'+@filter_code+'%'
or a.styleid like '%'+@filter_code+'%'
or a.s_name like '%'+@filter_code+'%' 
or a.st_year like '%'+@filter_code+'%' 
or a.st_month like '%'+@filter_code+'%' 
or a.st_dl like '%'+@filter_code+'%' 
or a.st_xl like '%'+@filter_code+'%' 
or a.st_type like '%'+@filter_code+'%' 
or a.st_bd like '%'+@filter_code+'%')");
                args = new { @filter_code = filter_code };
            }

            // args stays null when no filter_code was given, as in GetRepot.
            return builder.QueryTable(args);
        }

        /// <summary>
        /// 商品吊牌标签资料
        /// </summary>
        public DbArray GetStyleLabelRepot(DbReport db, CloudParamEntity param)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // The style's label_1 to label_50 values are unpivoted into title/content rows, and
            // UNPIVOT drops NULL values. Each b_style_tmlabelset row with states > 0 is then
            // left-joined on fieldname = title. Every enabled caption is therefore listed, with
            // NULL content when no label value matches it.
            builder.Append(@"
WITH
  ddd
AS (
  SELECT
        P.style_id
      , P.title
      , P.content
  FROM  (
    SELECT
      style_id
    , label_1
    , label_2
    , label_3
    , label_4
    , label_5
    , label_6
    , label_7
    , label_8
    , label_9
    , label_10
    , label_11
    , label_12
    , label_13
    , label_14
    , label_15
    , label_16
    , label_17
    , label_18
    , label_19
    , label_20
    , label_21
    , label_22
    , label_23
    , label_24
    , label_25
    , label_26
    , label_27
    , label_28
    , label_29
    , label_30
    , label_31
    , label_32
    , label_33
    , label_34
    , label_35
    , label_36
    , label_37
    , label_38
    , label_39
    , label_40
    , label_41
    , label_42
    , label_43
    , label_44
    , label_45
    , label_46
    , label_47
    , label_48
    , label_49
    , label_50
    FROM
      b_style_tmlabel
  ) T
    UNPIVOT ( content
FOR title IN ( label_1, label_2, label_3, label_4, label_5, label_6, label_7, label_8, label_9, label_10
                   , label_11, label_12, label_13, label_14, label_15, label_16, label_17, label_18, label_19, label_20
                   , label_21, label_22, label_23, label_24, label_25, label_26, label_27, label_28, label_29, label_30
                   , label_31, label_32, label_33, label_34, label_35, label_36, label_37, label_38, label_39, label_40
                   , label_41, label_42, label_43, label_44, label_45, label_46, label_47, label_48, label_49, label_50
      )
    ) P
  WHERE
        P.style_id = @style_id
)
SELECT
            fff.fieldlabel
          , ddd.content
FROM
            b_style_tmlabelset fff
LEFT JOIN ddd ON fff.fieldname = ddd.title
WHERE
          states > 0
;
");

            // style_id is read from the JSON in param.Data as a string and bound as @style_id.
            return builder.Query(new { @style_id = JsonHelper.JsonToDbObject(param.Data).GetString("style_id") });
        }
    }
}
