/*
 * Builds three price-change report datasets, each into a temp table whose name is returned. Every
 * method follows the same sequence on a fresh SqlBuilderEntity. It applies the depot and style
 * permission calls, then appends a SELECT ... INTO @@temptable limited by #dpt, #sty and a
 * sure_date cutoff at the end of the chosen day. It then executes with that date and returns
 * TableName. The methods differ only in the header table, the detail table (with or without a
 * color join) and the d_type value they keep.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System;

namespace RENVAREX.DefineReport.DataAccess
{
    public class DAModifyPriceByStyleDateReport
    {

        /// <summary>
        /// Lists detail rows of type 2 under u_pricechangestytj headers at depot, style and color
        /// level, numbering them as id in depot code, style code, color code order.
        /// </summary>
        public String GetSaleModifyPrice(DbReport db, CloudParamEntity param)
        {

            SqlBuilderEntity sb = new SqlBuilderEntity(db);

            // The permission calls are made before the SELECT is appended; the SELECT reads #dpt
            // and #sty but does not create them.
            sb.AddPowerDepot(param);

            sb.AddPowerStyle(param);

            sb.Append(@"
SELECT
            ROW_NUMBER () OVER ( ORDER BY depot.depotid, style.styleid, color.colorid ASC ) id
          , depot.depotid depot_code
          , depot.s_name depot_name
          , style.styleid style_code
          , style.s_name style_name
          , color.colorid color_code
          , color.colorname color_name
          , main.code business_code
          , mainsub.j_price
          , mainsub.x_price
          , mainsub.discount
          , mainsub.s_price
INTO @@temptable
FROM u_pricechangestytj main (NOLOCK)
INNER JOIN  s_followpricestyc mainsub (NOLOCK) ON mainsub.code = main.id
INNER JOIN  b_depot depot (NOLOCK) ON depot.id = mainsub.depot_id
INNER JOIN  b_style style (NOLOCK) ON style.id = mainsub.style_id
INNER JOIN  b_color color (NOLOCK) ON color.id = mainsub.color_id
WHERE mainsub.d_type = 2
    AND EXISTS ( SELECT 1 FROM #dpt dpt WHERE dpt.id = depot.id )
    AND EXISTS ( SELECT 1 FROM #sty sty WHERE sty.id = style.id )
    AND main.sure_date <= @filter_appointdate
ORDER BY depot.depotid,style.styleid,color.colorid;");

            // The filter value gets 23:59:59.997 appended so that, for a date-only value,
            // documents confirmed at any time that day still pass the <= test; .997 is the last
            // instant SQL Server datetime holds before midnight, since .998 rounds down to .997
            // and .999 rounds up to the next day.
            sb.Execute(new { filter_appointdate = param.Get("filter_appointdate").Value + " 23:59:59.997" });

            // Callers read the rows written INTO @@temptable through this returned name.
            return sb.TableName;

        }

        /// <summary>
        /// Same as GetSaleModifyPrice but reads s_followpricesty with no color join, so rows and
        /// the id numbering are per depot and style only.
        /// </summary>
        public String GetOutModifyPrice(DbReport db, CloudParamEntity param)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerDepot(param);

            sb.AddPowerStyle(param);

            sb.Append(@"
SELECT ROW_NUMBER() OVER(ORDER BY depot.depotid, style.styleid ASC) AS id
          ,depot.depotid depot_code
          ,depot.s_name depot_name
          ,style.styleid style_code
          ,style.s_name style_name
          ,main.code business_code
          ,mainsub.j_price
          ,mainsub.x_price
          ,mainsub.discount
          ,mainsub.s_price
INTO @@temptable
FROM u_pricechangestytj main (NOLOCK)
INNER JOIN s_followpricesty mainsub (NOLOCK) ON mainsub.code = main.id
INNER JOIN b_depot depot (NOLOCK) ON depot.id = mainsub.depot_id
INNER JOIN b_style style (NOLOCK) ON style.id = mainsub.style_id
WHERE mainsub.d_type = 2
    AND EXISTS(SELECT 1 FROM #dpt dpt WHERE dpt.id = depot.id)
    AND EXISTS(SELECT 1 FROM #sty sty WHERE sty.id = style.id)
    AND main.sure_date <= @filter_appointdate
ORDER BY depot.depotid,style.styleid;");

            sb.Execute(new { filter_appointdate = param.Get("filter_appointdate").Value + " 23:59:59.997" });

            return sb.TableName;
        }

        /// <summary>
        /// Reads u_retailpricefollow headers and keeps detail rows with d_type = 1 instead of 2;
        /// otherwise it matches GetSaleModifyPrice, including the color-level join.
        /// </summary>
        public String GetSaleFixedPrice(DbReport db, CloudParamEntity param)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerDepot(param);
            sb.AddPowerStyle(param);
            sb.Append(@"
SELECT ROW_NUMBER() OVER(ORDER BY depot.depotid,style.styleid,color.colorid ASC) AS id
        ,depot.depotid depot_code
        ,depot.s_name depot_name
        ,style.styleid style_code
        ,style.s_name style_name
        ,color.colorid color_code
        ,color.colorname color_name
        ,main.code business_code
        ,mainsub.j_price
        ,mainsub.x_price
        ,mainsub.discount
        ,mainsub.s_price
INTO @@temptable
FROM u_retailpricefollow main (NOLOCK)
INNER JOIN s_followpricestyc mainsub (NOLOCK) ON mainsub.code = main.id
INNER JOIN b_depot depot (NOLOCK) ON depot.id = mainsub.depot_id
INNER JOIN b_style style (NOLOCK) ON style.id = mainsub.style_id
INNER JOIN b_color color (NOLOCK) ON color.id = mainsub.color_id
WHERE mainsub.d_type = 1
    AND EXISTS(SELECT 1 FROM #dpt dpt WHERE dpt.id = depot.id)
    AND EXISTS(SELECT 1 FROM #sty sty WHERE sty.id = style.id)
    AND main.sure_date <= @filter_appointdate
ORDER BY depot.depotid,style.styleid,color.colorid;");

            sb.Execute(new { filter_appointdate = param.Get("filter_appointdate").Value + " 23:59:59.997" });
            return sb.TableName;
        }
    }
}
