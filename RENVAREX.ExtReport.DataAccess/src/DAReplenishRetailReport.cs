/*
 * Builds a per-size report setting retail sales quantities beside replenishment order quantities
 * for each depot, style and color. Sizes runs first and finds every size used by styles that
 * appear in either kind of document within their date ranges. It turns that list into SQL
 * fragments for columns, pivot lists and merge clauses. GetRepot splices those fragments into one
 * batch that fills a temp table from pivoted retail rows, then merges pivoted replenishment rows
 * into it, with retail quantities in z_ columns and replenishment quantities in x_ columns.
 */
using System;
using System.Data;
using System.Text;

using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ExtReport.DataAccess {

  /// <summary>
  /// Both methods read the same four dates from param.Data, so the size columns fit the data only
  /// when one param value feeds a Sizes call and the GetRepot call that uses its result.
  /// </summary>
  public class DAReplenishRetailReport {

    /// <summary>
    /// 获取统计行
    /// </summary>
    /// <param name="db"></param>
    /// <param name="param"></param>
    /// <param name="tablename"></param>
    /// <returns></returns>
    public DataTable GetRepot(DbReport db, CloudParamEntity param, string tablename, DbObject sizes) {
      // sb_pivot is empty only when Sizes found no sizes. Returning an empty table here avoids
      // running a PIVOT with an empty IN list and an UPDATE SET with no assignments, since
      // sb_matchedup comes from the same loop and is empty in the same case.
      if (string.IsNullOrEmpty(sizes.GetString("sb_pivot"))) {
        return new DataTable();
      }
      var sb = new SqlBuilderEntity(db);

      sb.AddPowerDepot(param);
      sb.AddPowerStyle(param);

      var p = JsonHelper.JsonToDbObject(param.Data);
      // In the format, {0} and {1} add the z_ and x_ columns to #data, and {2} with {3} pair the
      // z_ columns with the retail pivot columns for the insert. {4} and {6} are the same size
      // list for both pivots, {5} selects the replenishment pivot columns, and {7} to {9} fill the
      // MERGE update, insert columns and values. PIVOT sums nums per size for each depot, style
      // and color, so a size with no rows for a key stays NULL rather than 0. The MERGE matches on
      // depot, style and color ids only.
      sb.Append(string.Format(@"
IF OBJECT_ID ( 'tempdb..#data' ) <> 0
  DROP TABLE #data
  ;

CREATE TABLE #data (
  depot_id bigint
, depot_code varchar(200)
, depot_name varchar(200)
, style_id bigint
, style_code varchar(200)
, style_name varchar(200)
, color_id bigint
, color_code varchar(200)
, color_name varchar(200)
--, [z_100] int
--, [z_110] int
--, [x_100] int
--, [x_110] int
{0}
{1}
)
;

WITH
  #retaildata
AS (
  SELECT
              depot.id depot_id
            , depot.depotid depot_code
            , depot.s_name depot_name
            , style.id styole_id
            , style.styleid style_code
            , style.s_name style_name
            , color.id color_id
            , color.colorid color_code
            , color.colorname color_name
            , size.sizeid size_code
            --, size.sizename size_name
            , mainsub.nums nums
  FROM
              u_retail main (NOLOCK)
  INNER JOIN  u_retailsub mainsub (NOLOCK) ON mainsub.code = main.id
  INNER JOIN  b_clothing sku ON sku.id = mainsub.clothing_id
  INNER JOIN  b_depot depot ON depot.id = main.depot_id
  INNER JOIN  b_style style ON style.id = sku.style_id
  INNER JOIN  b_color color ON color.id = sku.color_id
  INNER JOIN  b_size size ON size.id = sku.size_id
  WHERE
              main.sure > 0
              AND main.sure_date
              BETWEEN @begdate_retail AND @enddate_retail
)
INSERT INTO
  #data (
  depot_id
, depot_code
, depot_name
, style_id
, style_code
, style_name
, color_id
, color_code
, color_name
--, z_100
--, z_110
{2}
)
  SELECT
    PRetail.depot_id
  , PRetail.depot_code
  , PRetail.depot_name
  , PRetail.styole_id
  , PRetail.style_code
  , PRetail.style_name
  , PRetail.color_id
  , PRetail.color_code
  , PRetail.color_name
  --, PRetail.[100]
  --, PRetail.[110]
  {3}
  FROM
    #retaildata
    PIVOT ( SUM(nums)
FOR size_code IN ( {4} )
    ) AS PRetail
  ORDER BY
    PRetail.depot_code
  , PRetail.style_code
  , PRetail.color_code
;

WITH
  #replenishdata
AS (
  SELECT
              depot.id depot_id
            , depot.depotid depot_code
            , depot.s_name depot_name
            , style.id style_id
            , style.styleid style_code
            , style.s_name style_name
            , color.id color_id
            , color.colorid color_code
            , color.colorname color_name
            , size.sizeid size_code
            --, size.sizename size_name
            , mainsub.nums nums
  FROM
              u_indent main
  INNER JOIN  u_indentsub mainsub ON mainsub.code = main.id
  INNER JOIN  b_clothing sku ON sku.id = mainsub.clothing_id
  INNER JOIN  b_depot depot ON depot.id = main.depot_id
  INNER JOIN  b_style style ON style.id = sku.style_id
  INNER JOIN  b_color color ON color.id = sku.color_id
  INNER JOIN  b_size size ON size.id = sku.size_id
  WHERE
              main.d_type = 1
              AND main.sure > 0
              AND main.sure_date
              BETWEEN @begdate_replenish AND @enddate_replenish
)
MERGE INTO #data AS ddd
USING (
  SELECT
    PReplenish.depot_id
  , PReplenish.depot_code
  , PReplenish.depot_name
  , PReplenish.style_id
  , PReplenish.style_code
  , PReplenish.style_name
  , PReplenish.color_id
  , PReplenish.color_code
  , PReplenish.color_name
  --, PReplenish.[100]
  --, PReplenish.[110]
  {5}
  FROM
    #replenishdata
    PIVOT ( SUM(nums)
FOR size_code IN ( {6} )
    ) AS PReplenish
) AS fff
ON ddd.depot_id = fff.depot_id
   AND ddd.style_id = fff.style_id
   AND ddd.color_id = fff.color_id
WHEN MATCHED THEN UPDATE SET
                  --  ddd.x_100 = fff.[100]
                  --, ddd.x_110 = fff.[110]
{7}
WHEN NOT MATCHED THEN INSERT (
                        depot_id
                      , depot_code
                      , depot_name
                      , style_id
                      , style_code
                      , style_name
                      , color_id
                      , color_code
                      , color_name
                      --, z_100
                      --, z_110
                      {8}
                      )
                      VALUES (
                               fff.depot_id
                             , fff.depot_code
                             , fff.depot_name
                             , fff.style_id
                             , fff.style_code
                             , fff.style_name
                             , fff.color_id
                             , fff.color_code
                             , fff.color_name
                             --, fff.[100]
                             --, fff.[110]
                             {9}
                             )
;

SELECT  ROW_NUMBER() OVER(ORDER BY depot_code, style_code, color_code) id,* FROM #data ORDER BY depot_code, style_code, color_code
;
"
, sizes.GetString("sb_createz")//尺码列（zReport）
, sizes.GetString("sb_createx")//尺码列（xReport）
, sizes.GetString("sb_insertz")
, sizes.GetString("sb_selectz")
, sizes.GetString("sb_pivot")
, sizes.GetString("sb_selectx")
, sizes.GetString("sb_pivot")
, sizes.GetString("sb_matchedup")
, sizes.GetString("sb_matchedin")
, sizes.GetString("sb_matchedva")
));
      // Appending " 23:59:59.997" lets BETWEEN take in the whole end day, since .997 is the latest
      // time a SQL Server datetime holds before midnight. The retail and replenishment ranges are
      // set independently.
      return sb.QueryTable(new {
        begdate_retail = p.GetString("begdate_retail")
      , endDate_retail = p.GetString("enddate_retail") + " 23:59:59.997"
	  , begdate_replenish = p.GetString("begdate_replenish")
      , endDate_replenish = p.GetString("enddate_replenish") + " 23:59:59.997"
      });
    }

    /// <summary>
    /// 拼字段
    /// </summary>
    /// <param name="db"></param>
    /// <param name="param"></param>
    /// <returns></returns>
    public DbObject Sizes(DbReport db, CloudParamEntity param) {
      var sb = new SqlBuilderEntity(db);

      sb.AddPowerDepot(param);
      sb.AddPowerStyle(param);

      var p = JsonHelper.JsonToDbObject(param.Data);
      // The two CTEs collect the style ids found in retail and replenishment documents with sure >
      // 0 inside their ranges. UNION ALL may repeat a style, but the GROUP BY on size collapses
      // the duplicates. Sizes are taken from every SKU of those styles, not only from the SKUs
      // that were sold or ordered, so a size column can end up all NULL. Only sizes with states >
      // 0 are kept, and showorder fixes the left-to-right column order of the report.
      sb.Append(@"
IF OBJECT_ID ( 'tempdb..#styles' ) <> 0
  DROP TABLE #styles
  ;

--取尺码
WITH
  #retailsizes
AS (
  SELECT
              sku.style_id
  FROM
              u_retail main (NOLOCK)
  INNER JOIN  u_retailsub mainsub (NOLOCK) ON mainsub.code = main.id
  INNER JOIN  b_depot dpt ON dpt.id = main.depot_id
  INNER JOIN  b_clothing sku ON sku.id = mainsub.clothing_id
  INNER JOIN  b_style sty ON sty.id = sku.style_id
  WHERE
              main.sure > 0
              AND main.sure_date
              BETWEEN @begdate_retail AND @enddate_retail
  GROUP BY
              sku.style_id
)
,
  #replenishment
AS (
  SELECT
              sku.style_id
  FROM
              u_indent main
  INNER JOIN  u_indentsub mainsub ON mainsub.code = main.id
  INNER JOIN  b_depot dpt ON dpt.id = main.depot_id
  INNER JOIN  b_clothing sku ON sku.id = mainsub.clothing_id
  INNER JOIN  b_style sty ON sty.id = sku.style_id
  WHERE
              main.d_type = 1
              AND main.sure > 0
              AND main.sure_date
              BETWEEN @begdate_replenish AND @enddate_replenish
  GROUP BY
              sku.style_id
)
SELECT
            size.sizeid
          , size.sizename
          , size.showorder
FROM        (
  SELECT
    style_id
  FROM
    #retailsizes
  UNION ALL
  SELECT
    style_id
  FROM
    #replenishment
) T
INNER JOIN  b_clothing sku ON sku.style_id = T.style_id
INNER JOIN  b_size size ON size.id = sku.size_id
WHERE
            size.states > 0
GROUP BY
            size.sizeid
          , size.sizename
          , size.showorder
ORDER BY
            size.showorder ASC
;
");
      var list = sb.Query(new {
        begdate_retail = p.GetString("begdate_retail")
      , endDate_retail = p.GetString("enddate_retail") + " 23:59:59.997"
	  , begdate_replenish = p.GetString("begdate_replenish")
      , endDate_replenish = p.GetString("enddate_replenish") + " 23:59:59.997"
      });

      // Each builder collects one SQL fragment, and every size appends to all of them in the same
      // order. This keeps the column lists in the CREATE, INSERT, SELECT and MERGE parts aligned
      // by position.
      var sb_createz = new StringBuilder();
      var sb_createx = new StringBuilder();

      var sb_insertz = new StringBuilder();

      var sb_selectz = new StringBuilder();
      var sb_selectx = new StringBuilder();

      var sb_matchedup = new StringBuilder();
      var sb_matchedin = new StringBuilder();
      var sb_matchedva = new StringBuilder();

      var sb_pivot = new StringBuilder();

      foreach (DbObject item in list) {
        // Size ids go inside square brackets, so a closing bracket in an id is doubled to keep the
        // identifier whole: "X]L" becomes [z_X]]L]. A null id is treated as an empty string.
        var sizeid = (item.GetString("sizeid") ?? "").Replace("]", "]]");

        // For sizes 100 and 110, sb_createz ends as ", [z_100] int, [z_110] int" and sb_createx as
        // ", [x_100] int, [x_110] int".
        sb_createz.Append(string.Format(", [z_{0}] int", sizeid));
        sb_createx.Append(string.Format(", [x_{0}] int", sizeid));

        sb_insertz.Append(string.Format(", [z_{0}]", sizeid));

        sb_selectz.Append(string.Format(", PRetail.[{0}]", sizeid));
        sb_selectx.Append(string.Format(", PReplenish.[{0}]", sizeid));

        // For a key found in #data, only the x_ columns are overwritten, so the retail z_ values
        // written by the insert stay in place.
        sb_matchedup.Append(string.Format(", ddd.[x_{0}] = fff.[{1}]", sizeid, sizeid));

        // Rows inserted by the MERGE fill x_ columns with replenishment quantities, and their z_
        // columns stay NULL.
        sb_matchedin.Append(string.Format(", [x_{0}]", sizeid));

        // These values follow the same size order as the sb_matchedin column list, so each pivot
        // column lands in its own x_ column.
        sb_matchedva.Append(string.Format(", fff.[{0}]", sizeid));

        sb_pivot.Append(string.Format(" [{0}],", sizeid));
      }

      var data = new DbObject();
      data.Add("sb_createz", sb_createz.ToString());
      data.Add("sb_createx", sb_createx.ToString());
      data.Add("sb_insertz", sb_insertz.ToString());
      data.Add("sb_selectz", sb_selectz.ToString());
      data.Add("sb_selectx", sb_selectx.ToString());
      // The leading comma is dropped because UPDATE SET has no column before it. With no sizes
      // this is an empty string.
      data.Add("sb_matchedup", sb_matchedup.ToString().TrimStart(','));
      data.Add("sb_matchedin", sb_matchedin.ToString());
      data.Add("sb_matchedva", sb_matchedva.ToString());
      // The trailing comma is dropped, so sizes 100 and 110 give " [100], [110]". With no sizes
      // this is an empty string.
      data.Add("sb_pivot", sb_pivot.ToString().TrimEnd(','));
      // The raw size rows go back as well, under "list", beside the nine fragments.
      data.Add("list", list);

      return data;
    }

  }

}
