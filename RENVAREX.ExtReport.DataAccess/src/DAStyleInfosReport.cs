/*
 * Produces a per-SKU style report: one row per clothing SKU joined to its style, colour, size and
 * brand, restricted to styles in the #sty table and to active records. GetRepot builds the SQL in
 * a SqlBuilderEntity, runs it and hands back the builder's table name instead of rows.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System;

namespace RENVAREX.ExtReport.DataAccess
{
    /// <summary>
    /// 款式报表_
    /// </summary>
    public class DAStyleInfosReport
    {
        /// <summary>
        /// The param object is passed only to AddPowerStyle, which runs before the SELECT text is
        /// added; nothing else in the query reads it directly.
        /// </summary>
        public String GetRepot(DbReport db, CloudParamEntity param)
        {
            SqlBuilderEntity sbe = new SqlBuilderEntity(db);
            sbe.AddPowerStyle(param);
            // ROW_NUMBER sorts by style, then colour, then size showorder, with sizeid breaking
            // ties; style A with colours 01, 02 and sizes S (showorder 1), M (2) gives ids 1 to 4
            // as A-01-S, A-01-M, A-02-S, A-02-M. A SKU is dropped unless its colour and size are
            // linked to its style in b_stylesubc and b_stylesubs and all five states equal 1. The
            // brand LEFT JOIN leaves brand_code and brand_name null when no brand matches. The
            // #sty table must exist in the session when this runs.
            sbe.Append(@"
SELECT
            ROW_NUMBER () OVER ( ORDER BY style.styleid,color.colorid,size.showorder,size.sizeid) id
          , sku.clothingid sku_code
          , sku.oldclothing sku_oldcode
          , style.styleid style_code
          , style.s_name style_name
          , color.colorid color_code
          , color.colorname color_name
          , size.sizeid size_code
          , size.sizename size_name
          , style.helpid
          , style.brand_id
          , style.st_brand
          , brand.code brand_code
          , brand.name brand_name
          , style.st_year
          , style.st_month
          , style.st_dl
          , style.st_xl
          , style.st_cloth
          , style.st_xz
          , style.st_type
          , style.st_sex
          , style.st_pitch
          , style.st_patern
          , style.st_bd
          , style.st_selltype
          , style.st_form
          , style.st_stylist
          , style.st_price
          , style.j_price
          , style.x_price
          , style.pj_price
          , style.px_price
          , style.j_cost
          , style.h_cost
          , style.unit
          , style.comment
          , style.cr_name
          , style.cr_date
          , style.update_name
          , style.update_date
          , style.image_url
          , style.style_label
          , style.sizegroup_id
          , style.rptsizegrp_id
          , style.st_material
          , style.st_style
          , style.st_template
          , style.st_collar
          , style.st_element
          , style.st_colour
          , style.st_clothlen
          , style.st_outside
          , style.st_thickness
          , style.st_dh_month
          , style.st_dh_type
          , style.st_dh_date
          , style.st_attribute
          , style.st_color_system
          , style.st_color_block
          , style.st_buyer
          , style.supplier_id
          , style.st_wl
          , style.st_ec1
          , style.st_ec2
          , style.st_ec3
          , style.st_ages
          , style.st_mbtype
          , style.st_sell_label
          , style.oldstyleid
          , style.st_produces
          , style.updatetime
          , style.st_no_back
          , style.synctimestamp
          , style.st_weight
INTO @@temptable
FROM
            b_clothing sku
INNER JOIN  b_style style ON style.id = sku.style_id
INNER JOIN  b_color color ON color.id = sku.color_id
INNER JOIN b_stylesubc scolor ON scolor.style_id = style.id AND scolor.color_id = color.id
INNER JOIN  b_size size ON size.id = sku.size_id
INNER JOIN b_stylesubs ssize ON ssize.style_id = style.id AND ssize.size_id = size.id
INNER JOIN  #sty sty ON sty.id = sku.style_id
LEFT JOIN   view_brand brand ON brand.id = style.brand_id
WHERE style.states = 1 AND color.states = 1 AND size.states = 1 AND scolor.states = 1 AND ssize.states = 1
;
");

            sbe.Execute();
            // The result is the builder's TableName after Execute, not the data itself.
            return sbe.TableName;
        }
    }
}
