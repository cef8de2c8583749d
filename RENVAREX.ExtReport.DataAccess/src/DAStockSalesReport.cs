/*
 * Builds a per-style sales and stock report as one SQL Server batch. GetDepot lists the depots
 * joined to #dpt, and its depot_id alias is the key GetRepot reads from each entry of its depot
 * list. GetRepot widens the result by columns for each depot, fills a caller-named temp table with
 * the filtered styles, stamps sell dates on it, and then reads it back. The read-back adds retail
 * sales in the date range, net stock up to the end date, and totals across depots.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System.Text;
using System.Data;


namespace RENVAREX.ExtReport.DataAccess
{
    public class DAStockSalesReport
    {
        public DataTable GetRepot(DbReport db, CloudParamEntity param, DbArray depotlist, string tablename)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // Dealer-company users get their depot set from AddDptUserDepot and everyone else from
            // AddPowerDepot. The SQL below joins #dpt and #sty without creating them, so these
            // calls have to run before the Append.
            if (param.UserType == EnumUserType.经销商公司)
            {
                sb.AddDptUserDepot(param);
            }
            else
            {
                sb.AddPowerDepot(param);
            }
            sb.AddPowerStyle(param);

            // param.Data is JSON; only its begdate and enddate are read, at the query call.
            DbObject obj = JsonHelper.JsonToDbObject(param.Data);

            StringBuilder sb1 = new StringBuilder();
            StringBuilder sb2 = new StringBuilder()
                , sb3 = new StringBuilder()
                ;
            // Each depot adds two typed columns to the table definition (sb1), selects them back
            // (sb3), and adds correlated xs/kc subqueries (sb2). With depots 7 and 9, the output
            // gains salenums7, stocknums7, salenums9 and stocknums9, plus xs7, kc7, xs9 and kc9.
            foreach (var item in depotlist)
            {
                sb1.AppendLine(string.Format(@"
  , salenums{0} INT
  , stocknums{1} INT
", item.GetString("depot_id"), item.GetString("depot_id")));

                sb3.AppendLine(string.Format(@"
  , salenums{0}
  , stocknums{1}
"
    , item.GetString("depot_id")
    , item.GetString("depot_id")
));


                // Each subquery yields at most one row because salestmp and stocktmp group by
                // depot and style. A style with no sales or stock in that depot gives NULL, not
                // zero.
                sb2.AppendLine(string.Format(@"
  , (
        SELECT
            nums
        FROM salestmp
        WHERE style_id = main.style_id
              AND depot_id = '{0}'
    ) xs{1}
  , (
        SELECT
            nums
        FROM stocktmp
        WHERE style_id = main.style_id
              AND depot_id = '{2}'
    ) kc{3}
", item.GetString("depot_id"), item.GetString("depot_id"),
item.GetString("depot_id"), item.GetString("depot_id")));
            }
            // Every placeholder except {3}, {8} and {9} is tablename. Up and out dates are the
            // earliest and latest confirmed u_sell dates over all time, not the report range.
            // Stock sums multiply each record's nums by its io_type and take every record up to
            // the end date. Warehouse totals keep only depots whose d_type is 0 or 1.
            sb.Append(string.Format(@"
DECLARE
    @begdate DATETIME = @begdater
  , @enddate DATETIME = @enddater
;
--IF OBJECT_ID('tempdb..{0}') <> 0
--    DROP TABLE {1}
--    ;

CREATE TABLE {2}
(
    id BIGINT IDENTITY(1, 1) PRIMARY KEY
  , style_id BIGINT
  , style_code VARCHAR(200)
  , style_name VARCHAR(200)
  , upgoodsdate DATE
  , outgoodsdate DATE
  , j_price NUMERIC(18, 2)
  , x_price NUMERIC(18, 6)
  , selltype VARCHAR(200)
  --, salenums INT
  --, stocknums INT
{3}
  , salesums INT
  , stocksums INT
  , warehousesums INT
)
;
INSERT INTO {4}
(
    style_id
  , style_code
  , style_name
  , j_price
  , x_price
  , selltype
)
SELECT
    style.id
  , style.styleid style_code
  , style.s_name style_name
  , style.j_price style_j_price
  , style.x_price style_x_price
  , style.st_selltype
FROM b_style style
INNER JOIN #sty sty ON sty.id = style.id
;


UPDATE
    {5}
SET
    upgoodsdate = main.upgoodsdate
  , outgoodsdate = main.outgoodsdate
FROM (
    SELECT
        main.style_id
      , MIN(sell.sure_date) upgoodsdate
      , MAX(sell.sure_date) outgoodsdate
    FROM {6} main
    INNER JOIN b_clothing sku ON sku.style_id = main.style_id
    INNER JOIN u_sellsub sellsub ON sellsub.clothing_id = sku.id
    INNER JOIN u_sell sell ON sell.id = sellsub.code
    WHERE sell.sure > 0
    GROUP BY main.style_id
) main
WHERE main.style_id = {7}.style_id
;

WITH salestmp
AS (SELECT
        dpt.id depot_id
      , sku.style_id
      , SUM(mainsub.nums) nums
    FROM #dpt dpt
    INNER JOIN u_retail main (NOLOCK) ON main.depot_id = dpt.id
    INNER JOIN u_retailsub mainsub (NOLOCK) ON mainsub.code = main.id
    INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
    INNER JOIN #sty sty ON sty.id = sku.style_id
    WHERE main.sure > 0
          AND main.sure_date BETWEEN @begdate AND @enddate
    GROUP BY dpt.id
           , sku.style_id)
   , stocktmp
AS (SELECT
        dpt.id depot_id
      , sku.style_id
      , SUM(mainsub.io_type * mainsub.nums) nums
    FROM #dpt dpt
    INNER JOIN b_stock_records mainsub ON mainsub.depot_id = dpt.id
    INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
    INNER JOIN #sty sty ON sty.id = sku.style_id
    WHERE mainsub.sure_date <= @enddate
    GROUP BY dpt.id
           , sku.style_id)
   , zcstocktmp
AS (SELECT
        depot.id depot_id
      , sku.style_id
      , SUM(mainsub.io_type * mainsub.nums) nums
    FROM b_depot depot
    INNER JOIN #dpt dpt ON dpt.id = depot.id
    INNER JOIN b_stock_records mainsub ON mainsub.depot_id = depot.id
    INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
    INNER JOIN #sty sty ON sty.id = sku.style_id
    WHERE depot.d_type IN ( 0, 1 ) AND mainsub.sure_date <= @enddate
    GROUP BY depot.id
           , sku.style_id)
SELECT
    id
  , style_id
  , style_code
  , style_name
  , upgoodsdate
  , outgoodsdate
  , j_price
  , x_price
  , selltype
  --, salenums
  --, stocknums
{8}
  --, salesums
  --, stocksums
  --, warehousesums
  --, (
  --      SELECT
  --          nums
  --      FROM salestmp
  --      WHERE style_id = main.style_id
  --            AND depot_id = 5113444508936145468
  --  )
  --, (
  --      SELECT
  --          nums
  --      FROM stocktmp
  --      WHERE style_id = main.style_id
  --            AND depot_id = 5113444508936145468
  --  )
{9}
  , (
        SELECT
            SUM(nums)
        FROM salestmp
        WHERE style_id = main.style_id
        GROUP BY style_id
    ) salesums
  , (
        SELECT
            SUM(nums)
        FROM stocktmp
        WHERE style_id = main.style_id
        GROUP BY style_id
    ) stocksums
  , (
        SELECT
            SUM(nums)
        FROM zcstocktmp
        WHERE style_id = main.style_id
        GROUP BY style_id
    ) warehousesums
FROM {10} main
;
", tablename, tablename, tablename
, sb1.ToString()
, tablename, tablename, tablename, tablename
, sb3.ToString(), sb2.ToString(), tablename));
            // The end date gets 23:59:59.997 so BETWEEN covers the whole last day. DATETIME stores
            // .997 as is, while .999 would round up to the next midnight.
            return sb.QueryTable(new
            {
                begdater = obj.GetString("begdate"),
                enddater = obj.GetString("enddate") + " 23:59:59.997"
            });
        }

        /// <summary>
        /// Returns the id, code and name of depots joined to #dpt. Unlike GetRepot, it always uses
        /// AddPowerDepot, even for dealer-company users.
        /// </summary>
        public DbArray GetDepot(DbReport db, CloudParamEntity param)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerDepot(param);
            sb.Append(string.Format(@"
SELECT
    depot.id depot_id
  , depot.depotid depot_code
  , depot.s_name depot_name
FROM b_depot depot
INNER JOIN #dpt dpt ON dpt.id = depot.id
;
"));

            return sb.Query(null);
        }
    }
}
