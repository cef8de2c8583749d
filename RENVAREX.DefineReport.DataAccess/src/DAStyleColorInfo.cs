/*
 * Fills a caller-named table with one row per style and colour, carrying the style's attributes,
 * brand, supplier, report size group, a status label and that colour's own size codes.
 * AddPowerStyle is added first so that the batch can limit styles through #sty. One batch then
 * drops and recreates the table and inserts the grouped rows. Two UPDATEs follow and fill
 * color_nums, size_nums, is_size and size_list, which the INSERT leaves NULL. The UPDATEs need the
 * INSERT's rows, so their order inside the batch must stay as written.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// 款色维度信息表
    /// </summary>
    public class DAStyleColorInfo
    {
        /// <summary>
        /// 款色维度信息表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="maintable"></param>
        /// <returns></returns>
        public string Query(DbReport db, CloudParamEntity param, string maintable)
        {
            // Each call starts its own builder on db. The SQL appended below accumulates in it,
            // and nothing reaches the database until Execute. maintable is pasted into the SQL
            // text as it stands: in the tempdb existence check, in the CREATE and INSERT, and in
            // both UPDATEs. It therefore has to be a table name the batch can create and drop, and
            // the existence check looks that name up in tempdb.
            var auto = new SqlBuilderEntity(db);
            // The INSERT keeps only styles that appear in #sty, and the batch never creates #sty
            // itself, so this call must stay ahead of Append. The INNER JOINs also drop any style
            // that has no SKU, has no b_stylesubc row for the colour, or has a brand_id that finds
            // no brand. Supplier and size group are LEFT JOINs, so a missing one only leaves
            // supp_name or the size group columns NULL. is_pic is filled from image_url: a NULL or
            // empty URL gives '不包含', and anything else gives '包含'.
            auto.AddPowerStyle(param);
            // The table is dropped and recreated on each call, so it only ever holds the current
            // run. The GROUP BY collapses the size rows of each SKU into one row per style and
            // colour, and xuhao numbers rows by style code and then colour code. The colour state
            // CASE returns NULL for any state mix it does not list. The first UPDATE counts
            // colours and sizes over every SKU of the style, not only the colours listed, so a
            // style with 3 colours and 5 sizes shows 3 and 5 on each of its rows. The size list
            // UPDATE matches each row on style and colour code, so each row receives its own
            // colour's list.
            auto.Append($@"
IF OBJECT_ID('tempdb..{maintable}' ) <> 0 DROP TABLE {maintable};

CREATE TABLE {maintable} (
     xuhao INT
    ,style_id bigint                     --款式id
    ,style_code varchar(5000)            --款式编码
    ,style_name varchar(5000)            --款式名称
    ,brand_name varchar(5000)            --品牌名称
    ,style_st_year varchar(5000)         --款式年份
    ,style_st_month varchar(5000)        --款式季节
    ,style_st_dl varchar(5000)           --款式大类
    ,style_st_xl varchar(5000)           --款式小类
    ,style_st_cloth varchar(5000)        --款式布种
    ,style_st_xz varchar(5000)           --款式科目
    ,style_st_style varchar(5000)        --款式种类
    ,style_st_sex varchar(5000)          --款式性别
    ,style_st_pitch varchar(5000)        --款式定位
    ,style_st_patern varchar(5000)       --款式风格
    ,style_st_bd varchar(5000)           --款式波段
    ,style_st_selltype varchar(5000)     --销售类型
    ,style_st_from varchar(5000)         --打板师傅
    ,style_st_stylist varchar(5000)      --设计师
    ,style_st_price varchar(5000)        --价格带
    ,style_x_price numeric               --零售价
    ,style_h_cost numeric                --实际成本
    ,style_j_cost numeric                --计划成本
    ,style_unit varchar(5000)            --款式单位
    ,style_comment varchar(5000)         --款式描述
    ,style_st_material varchar(5000)     --面料
    ,style_st_template varchar(5000)     --版型
    ,style_st_element varchar(5000)      --领型
    ,style_st_colour varchar(5000)       --元素
    ,style_st_clothlen varchar(5000)     --衣长
    ,style_st_outside varchar(5000)      --袖长
    ,style_st_thickness varchar(5000)    --厚度
    ,style_st_buyer varchar(5000)        --买手
    ,style_st_dh_month varchar(5000)     --订货季度
    ,style_st_dh_type varchar(5000)      --订货类型
    ,style_st_dh_date datetime           --上货日期
    ,style_st_attribute varchar(5000)    --款式属性
    ,style_st_color_system varchar(5000) --款式色系
    ,style_st_color_block varchar(5000)  --款式色块
    ,supp_name varchar(5000)             --供应商名称
    ,style_st_ages varchar(5000)         --年龄段
    ,style_st_mbtype varchar(5000)       --目标类别
    ,colorstates varchar(5000)            --颜色状态
    ,color_code varchar(5000)            --颜色编码
    ,color_name varchar(5000)            --颜色名称
    ,size_list varchar(5000)             --尺码编码
    ,color_nums int                      --颜色数量
    ,size_nums int                       --尺码数量
    ,size_group_code varchar(5000)       --尺码组编号
    ,size_group_name varchar(5000)       --尺码组名称
    ,size_group varchar(5000)            --尺码组
    ,is_size varchar(5000)               --是否包含尺码
    ,is_pic varchar(5000)                --是否包含图片
    ,style_crname varchar(5000)          --创建人
    ,style_crdate datetime               --创建时间
    ,last_upname varchar(5000)           --最后修改人
    ,last_update datetime                --最后修改时间
    ,style_lable varchar(5000)           --款式说明
    ,style_st_produces varchar(5000)     --产地
    ,style_helpcode varchar(5000)        --款式助记码
);

INSERT INTO {maintable}(xuhao,style_id,style_code,style_name,brand_name,style_st_year,style_st_month,style_st_dl,style_st_xl,style_st_cloth
                       ,style_st_xz,style_st_style,style_st_sex,style_st_pitch,style_st_patern,style_st_bd,style_st_selltype
                       ,style_st_from,style_st_stylist,style_st_price,style_x_price,style_h_cost,style_j_cost,style_unit
                       ,style_comment,style_st_material,style_st_template,style_st_element,style_st_colour,style_st_clothlen
                       ,style_st_outside,style_st_thickness,style_st_buyer,style_st_dh_month,style_st_dh_type,style_st_dh_date
                       ,style_st_attribute,style_st_color_system,style_st_color_block,supp_name,style_st_ages,style_st_mbtype
                       ,colorstates,color_code,color_name,size_group_code,size_group_name,size_group,is_pic,style_crname
                       ,style_crdate,last_upname,last_update,style_lable,style_st_produces,style_helpcode)
SELECT ROW_NUMBER() OVER(ORDER BY style.styleid,color.colorid) AS xuhao 
      ,style.id
      ,style.styleid         --款式编码
      ,style.s_name          --款式名称
      ,looksub.name          --品牌名称
      ,style.st_year         --款式年份
      ,style.st_month        --款式季节
      ,style.st_dl           --款式大类
      ,style.st_xl           --款式小类
      ,style.st_cloth        --款式布种
      ,style.st_xz           --款式科目
      ,style.st_style        --款式种类
      ,style.st_sex          --款式性别
      ,style.st_pitch        --款式定位
      ,style.st_patern       --款式风格
      ,style.st_bd           --款式波段
      ,style.st_selltype     --销售类型
      ,style.st_form         --打板师傅
      ,style.st_stylist      --设计师
      ,style.st_price        --价格带
      ,style.x_price         --零售价
      ,style.h_cost          --实际成本
      ,style.j_cost          --计划成本
      ,style.unit            --单位
	  ,style.comment         --描述
      ,style.st_material     --面料
	  ,style.st_template     --版型
	  ,style.st_element      --领型
	  ,style.st_colour       --元素
	  ,style.st_clothlen     --衣长
	  ,style.st_outside      --袖长
	  ,style.st_thickness    --厚度
	  ,style.st_buyer        --买手
	  ,style.st_dh_month     --订货季度
	  ,style.st_dh_type      --订货类型
	  ,style.st_dh_date      --上货日期
	  ,style.st_attribute    --款式属性
      ,style.st_color_system --款式色系
	  ,style.st_color_block  --款式色块
	  ,supp.s_name           --供应商名称
      ,style.st_ages         --年龄段
      ,style.st_mbtype       --目标类别
      ,(CASE WHEN style.states = 1 AND stylec.states = 1 THEN '款色启用'
              WHEN style.states = 1 AND stylec.states = -1 THEN '颜色停用'
              WHEN style.states = 1 AND color.states = 0 THEN '颜色未启用'
	            WHEN style.states != 1 AND color.states = 1 THEN  '款式停用'
              WHEN style.states != 1 AND color.states = -1 THEN '款式停用'
              WHEN style.states != 1 AND color.states = 0 THEN '款式停用'
          END) AS colorstates --颜色状态
      ,color.colorid         --颜色编码
      ,color.colorname       --颜色名称
      ,sizegroup.code        --尺码组编号
      ,sizegroup.name        --尺码组名称
      ,sizegroup.size_list   --尺码组
      ,CASE WHEN len ( ISNULL ( style.image_url, '' )) < 1 THEN '不包含' ELSE '包含' END styleimage
      ,style.cr_name         --创建人
      ,style.cr_date         --创日期
      ,style.update_name     --最后修改人
      ,style.update_date     --最后修改日期
      ,style.style_label     --款式说明
      ,style.st_produces     --产地
	  ,style.helpid          --款式助记码
FROM view_b_style style
INNER JOIN view_b_clothing AS sku ON sku.style_id = style.id
INNER JOIN view_b_color AS color ON color.id = sku.color_id
INNER JOIN b_stylesubc AS stylec ON stylec.style_id = style.id and stylec.color_id=color.id
INNER JOIN view_b_looksub AS looksub ON looksub.id = style.brand_id
LEFT JOIN view_b_supplier AS supp ON supp.id = style.supplier_id
LEFT JOIN view_b_sizegroup AS sizegroup ON sizegroup.id = style.rptsizegrp_id
WHERE EXISTS(SELECT 1 FROM #sty sty WHERE sty.id = style.id)
GROUP BY style.id,style.styleid,style.s_name,looksub.name,style.st_year,style.st_month,style.st_dl
        ,style.st_xl,style.st_cloth,style.st_xz,style.st_style,style.st_sex,style.st_pitch,style.st_patern
        ,style.st_bd,style.st_selltype,style.st_form,style.st_stylist,style.st_price,style.x_price
        ,style.h_cost,style.j_cost,style.unit,style.comment,style.st_material,style.st_template,style.st_element
        ,style.st_colour,style.st_clothlen,style.st_outside,style.st_thickness,style.st_buyer,style.st_dh_month
        ,style.st_dh_type,style.st_dh_date,style.st_attribute,style.st_color_system,style.st_color_block
        ,supp.s_name,style.st_ages,style.st_mbtype,style.states,stylec.states,color.states, color.colorid
        ,color.colorname,sizegroup.code,sizegroup.name,sizegroup.size_list,style.cr_name,style.cr_date
        ,style.update_name,style.update_date,style.style_label,style.st_produces,style.helpid,style.image_url
ORDER BY style.styleid,color.colorid;

UPDATE {maintable}
SET color_nums = main.colornums,size_nums = main.sizenums,is_size = main.issize
FROM (
    SELECT sku.style_id,COUNT(DISTINCT sku.color_id) AS colornums,COUNT(DISTINCT sku.size_id) AS sizenums,
            CASE WHEN COUNT(DISTINCT sku.size_id) > 0 THEN '包含' ELSE '不包含' END issize
    FROM view_b_clothing sku
    GROUP BY sku.style_id
) AS main
WHERE main.style_id = {maintable}.style_id;

UPDATE {maintable} SET size_list = main.colorlist
FROM (
    SELECT main.style_id,main.color_id,colorlist = stuff ((
                        SELECT ',' + size.sizeid
                        FROM view_b_size size
                        INNER JOIN view_b_clothing sku ON sku.size_id = size.id
                        WHERE sku.style_id = main.style_id AND sku.color_id = main.color_id
                        FOR XML PATH ( '' ) ), 1, 1, '')
    FROM view_b_clothing main
    GROUP BY main.style_id,main.color_id
) AS main
WHERE main.style_id = {maintable}.style_id
  AND EXISTS(SELECT 1 FROM view_b_color color WHERE color.id = main.color_id AND color.colorid = {maintable}.color_code);");
            // Execute runs the whole accumulated batch in one call, so the drop, create, insert
            // and both UPDATEs happen in the order written. is_size becomes '包含' when the style
            // has at least one distinct size_id in view_b_clothing, and '不包含' otherwise. size_list
            // is built with FOR XML PATH and STUFF: a colour whose SKUs carry sizes S, M and L
            // first yields ',S,M,L', and STUFF removes the leading comma to give 'S,M,L'. The
            // inner query has no ORDER BY, so the order of the codes follows the order in which
            // the join returns them.
            auto.Execute(new { filter_begdate = param.Get("filter_begdate").Value, filter_enddate = param.Get("filter_enddate").Value });
            // Returns the builder's TableName rather than maintable. The batch selects nothing
            // INTO @@temptable, and the style and colour rows stay in maintable, so callers read
            // them by the name they passed in.
            return auto.TableName;
        }
    }
}
