/*
 * Returns current stock per style, color and size from view_b_stock, summing k_num and p_num and
 * valuing k_num at the style's x_price, h_cost and j_cost. The parsed param.Data changes the SQL.
 * A summary of 1 adds depot code, name and helpid to the row-number order, select list, grouping
 * and final sort. is0 drops stock rows whose two quantities are both zero. Depot and style
 * restrictions are added to the builder before the query text.
 */
using System.Data;
using System.Text;

using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ExtReport.DataAccess {
  public class DACurrentlyStockReport {

    /// <summary>
    /// 现存库存
    /// </summary>
    /// <param name="db"></param>
    /// <param name="param"></param>
    /// <param name="tablename"></param>
    /// <returns></returns>
    public DataTable GetRepot(DbReport db, CloudParamEntity param, string tablename) {
      var sb = new SqlBuilderEntity(db);

      sb.AddPowerDepot(param);
      sb.AddPowerStyle(param);

      var p = JsonHelper.JsonToDbObject(param.Data);
      // The value columns are summed row by row. For a style priced 50 with stock rows of k_num 3
      // and 2, spsums is 50*3 + 50*2 = 250, and ISNULL makes a missing price or quantity count as
      // 0. The is0 filter acts on single stock rows before grouping, so a group whose rows cancel
      // to a zero sum can still appear.
      sb.Append(string.Format(@"
SELECT
    ROW_NUMBER() OVER (ORDER BY
                           {0}
                           style.styleid
                         , color.colorid
                         , size.showorder
                      ) id
{1}
  , style.styleid style_code
  , style.s_name style_name
  , color.colorid color_code
  , color.colorname color_name
  , size.sizeid size_code
  , size.sizename size_name
  , SUM(ISNULL(main.k_num, 0)) k_nums
  , SUM(ISNULL(main.p_num, 0)) p_nums
  , MAX(ISNULL(style.x_price, 0)) x_price
  , MAX(ISNULL(style.h_cost, 0)) h_cost
  , MAX(ISNULL(style.j_cost, 0)) j_cost
  , SUM(ISNULL(style.x_price, 0) * ISNULL(main.k_num, 0)) spsums
  , SUM(ISNULL(style.h_cost, 0) * ISNULL(main.k_num, 0)) hcsums
  , SUM(ISNULL(style.j_cost, 0) * ISNULL(main.k_num, 0)) jcsums
FROM
    view_b_stock main
    INNER JOIN b_depot depot ON depot.id = main.depot_id
    INNER JOIN b_clothing sku ON sku.id = main.clothing_id
    INNER JOIN b_style style ON style.id = sku.style_id
    INNER JOIN b_color color ON color.id = sku.color_id
    INNER JOIN b_size size ON size.id = sku.size_id
    INNER JOIN b_depot dpt ON dpt.id = main.depot_id
    INNER JOIN b_style sty ON sty.id = sku.style_id
WHERE
    1 = 1
{2}
GROUP BY
    style.styleid
  , style.s_name
  , color.colorid
  , color.colorname
  , size.sizeid
  , size.sizename
  , size.showorder
{3}
ORDER BY
    {4}
    style.styleid
  , color.colorid
  , size.showorder
;
"
, p.GetInt16("summary") == 1 ? "depot.depotid ," : ""
, p.GetInt16("summary") == 1 ? @"
  , depot.depotid depot_code
  , depot.s_name depot_name
  , depot.helpid depot_helpcode
" : ""
, p.GetBoolean("is0") ? @"
    AND
    (
        main.k_num != 0
        OR main.p_num != 0
    )
" : ""
, p.GetInt16("summary") == 1 ? @"
  , depot.depotid
  , depot.s_name
  , depot.helpid
" : ""
, p.GetInt16("summary") == 1 ? "depot.depotid ," : ""
));
      return sb.QueryTable(new { begdate = p.GetString("begdate"), endDate = p.GetString("enddate") + " 23:59:59.997" });
    }

  }

}
