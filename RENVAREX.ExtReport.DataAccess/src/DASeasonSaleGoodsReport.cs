/*
 * Summarizes confirmed orders by style st_dh_date and depot against confirmed sales and shipments
 * in the same date range. GetMain stages per-SKU sales in #sdc and per-order shipments in #yp. It
 * then writes one row per st_dh_date and depot into a table and returns that table's name. GetTemp
 * lists the depots in that table, and GetReport groups the table by st_dh_date, adding a sales
 * column per listed depot. GetMain must therefore run before the other two.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cloud.Public;
using System.Data;
using Cloud.Public.Entity;

namespace RENVAREX.ExtReport.DataAccess
{
    /// <summary>
    /// 当季销售新品走势分析
    /// </summary>
    public class DASeasonSaleGoodsReport
    {
        /// <summary>
        /// Builds the per-date summary from the table GetMain filled; tempname is the depot list
        /// from GetTemp, and each entry adds one per-depot column named by its depot_id, in list
        /// order.
        /// </summary>
        public DataTable GetReport(DbReport db, CloudParamEntity param,string tablename, DbArray tempname, DbObject data)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);

            sql.AddPowerDepot(param);
            sql.AddPowerStyle(param);
            DbObject json = JsonHelper.JsonToDbObject(param.Data);

            Int16 summary = data.GetInt16("summary"); 

            StringBuilder fields_A = new StringBuilder();
            StringBuilder fields_B = new StringBuilder();
            StringBuilder fields_C = new StringBuilder();

            // The depot columns follow the order GetTemp returned.
            foreach (DbObject item in (List<DbObject>)tempname)
            {
                // Quotes in depot_id are doubled because the value is pasted into the SQL text as
                // a literal rather than passed as a parameter; the column is named by the depot id,
                // as the grid column for the depot is, with any ] doubled inside the brackets.
                fields_A.Append(
                    $@"
  , SUM(   CASE WHEN depot_id = '{(item.GetString("depot_id") ?? "").Replace("'", "''")}' THEN sdc_nums
           END
       ) [{(item.GetString("depot_id") ?? "").Replace("]", "]]")}]
"
                    );
            }

            // This produces one row per st_dh_date, numbered by that date. The style counts are
            // distinct counts per depot that are then summed, so a style ordered by two depots
            // counts twice. cy_style_nums and cy_nums are totals minus sales: ljnums 100 and
            // sdc_nums 60 give cy_nums 40. Either result is NULL when one of its sums is NULL.
            sql.Append($@"
SELECT
    ROW_NUMBER() OVER(ORDER BY st_dh_date) id
  , st_dh_date
  , SUM(jmnums) jmnums
  , SUM(zynums) zynums
  , SUM(style_nums) style_nums
  , SUM(sdnums) sdnums
  , SUM(zdnums) zdnums
  , SUM(ljnums) ljnums
  , SUM(sdc_style_nums) sdc_style_nums
  , SUM(sdc_nums) sdc_nums
  , SUM(zych_nums) zych_nums
  , SUM(style_nums) - SUM(sdc_style_nums) cy_style_nums
  , SUM(ljnums) - SUM(sdc_nums) cy_nums
  , SUM(dhnums) dhnums
  , SUM(bhnums) bhnums
  , SUM(phnums) phnums
  , SUM(dxnums) dxnums
  , SUM(mdnums) mdnums
  {fields_A}
FROM
    {tablename}
GROUP BY
    st_dh_date
;
");

            return sql.QueryTable(new
            {
                begdate = json.GetString("begdate"),
                enddate = json.GetString("enddate") + " 23:59:59.997"
            });
        }

        /// <summary>
        /// Lists each depot_id and depot_name pair once from GetMain's table; with no ORDER BY, the
        /// order is whatever the server returns, and that order sets GetReport's column order.
        /// </summary>
        public DbArray GetTemp(DbReport db, CloudParamEntity param, string tablename)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);

            DbObject json = JsonHelper.JsonToDbObject(param.Data);

            sql.Append($@"
SELECT depot_id, depot_name FROM {tablename} GROUP BY depot_id, depot_name
");


            return sql.Query(new
            {
                begdate = json.GetString("begdate"),
                enddate = json.GetString("enddate") + " 23:59:59.997"
            });
        }

        public string GetMain(DbReport db, CloudParamEntity param,string tablename, string tablename2, string tablename3, DbObject data)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);

            // These calls are added before the batch, which inner-joins orders and sales to #dpt
            // and #sty.
            sql.AddPowerDepot(param);
            sql.AddPowerStyle(param);
            DbObject json = JsonHelper.JsonToDbObject(param.Data);

            Int16 summary = data.GetInt16("summary");

            // #sdc holds confirmed sales per SKU and depot and #yp the shipped quantity per order
            // and SKU, so an order shipped in several bills still joins each of its lines once;
            // both are dropped first so a rerun on the same connection does not fail on an
            // existing temp table.
            sql.Append($@"
DECLARE
    @begdate DATETIME = @begdater
  , @enddate DATETIME = @enddater
;

IF OBJECT_ID('tempdb..#sdc') <> 0
    DROP TABLE #sdc
    ;

SELECT
    sku.id sku_id
  , sku.clothingid sku_code
  , style.id style_id
  , depot.id depot_id
  , depot.s_name depot_name
  , SUM(mainsub.nums) nums
INTO
    #sdc
FROM
    u_sell main
INNER JOIN u_sellsub mainsub ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_style style ON style.id = sku.style_id
WHERE
    main.sure > 0
    AND main.sure_date BETWEEN @begdate AND @enddate
GROUP BY
    sku.id
  , sku.clothingid
  , style.id
  , depot.id
  , depot.s_name
;

IF OBJECT_ID('tempdb..#yp') <> 0
    DROP TABLE #yp
    ;
SELECT
    indent.id
  , indent.depot_id
  , indent.d_type
  , vicesub.clothing_id
  , SUM(vicesub.nums) nums
INTO
    #yp
FROM
    u_indent indent
LEFT JOIN u_quota main ON main.cz_id = indent.id
INNER JOIN u_quotasub mainsub ON mainsub.code = main.id
LEFT JOIN u_sell vice ON vice.cz_id = main.id
LEFT JOIN u_sellsub vicesub ON vicesub.code = vice.id
                          AND vicesub.clothing_id = mainsub.clothing_id
WHERE
    indent.sure > 0
    AND indent.sure_date BETWEEN @begdate AND @enddate
GROUP BY
    indent.id
  , indent.depot_id
  , indent.d_type
  , vicesub.clothing_id
;

IF OBJECT_ID('tempdb..#indent') <> 0
    DROP TABLE #indent
    ;

SELECT
    style.st_dh_date
  , depot.id depot_id
  , depot.s_name depot_name
  , SUM(   CASE WHEN depot.d_type > 79
                     AND main.d_type = 0 THEN mainsub.nums
           END
       ) jmnums
  , SUM(   CASE WHEN depot.d_type BETWEEN 2 AND 79 THEN mainsub.nums
           END
       ) zynums
  , COUNT(DISTINCT style.id) style_nums
  , SUM(   CASE WHEN main.selltype = '首单' THEN mainsub.nums
           END
       ) sdnums
  , SUM(   CASE WHEN main.selltype = '追单' THEN mainsub.nums
           END
       ) zdnums
  , SUM(   CASE WHEN main.selltype = '首单'
                     OR main.selltype = '追单' THEN mainsub.nums
           END
       ) ljnums
  , COUNT(DISTINCT vice.style_id) sdc_style_nums
  , SUM(vice.nums) sdc_nums
  , SUM(   CASE WHEN depot.d_type BETWEEN 2 AND 79 THEN vice.nums
           END
       ) zych_nums
  , SUM(   CASE WHEN yp.d_type = 0 THEN yp.nums
           END
       ) dhnums
  , SUM(   CASE WHEN yp.d_type = 1 THEN yp.nums
           END
       ) bhnums
  , SUM(   CASE WHEN yp.d_type = 2 THEN yp.nums
           END
       ) phnums
  , SUM(   CASE WHEN yp.d_type = 3 THEN yp.nums
           END
       ) dxnums
  , SUM(   CASE WHEN yp.d_type = 4 THEN yp.nums
           END
       ) mdnums
INTO
    @@temptable
FROM
    u_indent main
INNER JOIN u_indentsub mainsub ON mainsub.code = main.id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_style style ON style.id = sku.style_id
LEFT JOIN #sdc vice ON vice.depot_id = main.depot_id
                       AND vice.sku_id = mainsub.clothing_id
LEFT JOIN #yp yp ON yp.id = main.id
                    AND yp.clothing_id = mainsub.clothing_id
WHERE
    main.sure > 0
    AND main.sure_date BETWEEN @begdate AND @enddate
GROUP BY
    style.st_dh_date
  , depot.id
  , depot.s_name
;
");

            // The final SELECT splits order quantities several ways. jmnums takes depots with
            // d_type above 79 and order d_type 0, and zynums takes depot d_type 2 to 79. sdnums
            // and zdnums follow selltype '首单' and '追单', and ljnums covers both. dhnums to mdnums
            // split shipments by the order's d_type 0 to 4. Sales join on depot and SKU, so sales
            // with no matching order line are not counted. The end date is extended to the last
            // DATETIME value of that day.
            sql.Execute(new
            {
                begdater = json.GetString("begdate"),
                enddater = json.GetString("enddate") + " 23:59:59.997"
            });





            // Only the name is returned; GetTemp and GetReport then read the rows from that table.
            return sql.TableName;
        }

        
    }




}
