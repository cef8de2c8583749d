/*
 * Sums retail sales per depot over the begdate–enddate range in the parameter JSON. It rolls the
 * depot sums up into area subtotals and a grand total, limited to the depots and styles the caller
 * may see. The SQL creates the caller-named table, fills it from one grouped query, then reads it
 * back.
 */
using System;
using System.Text;
using System.Linq;
using System.Data;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ExtReport.DataAccess
{
    public class DAAreaDepotSaleDiscReport
    {
        /// <summary>
        /// 按地区、仓店汇总零售折扣
        /// </summary>
        public DataTable GetRepot(DbReport db, CloudParamEntity param, String tablename)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // The query joins #dpt and #sty, so these restriction calls come before Append.
            builder.AddPowerDepot(param); builder.AddPowerStyle(param);

            DbObject jsonobj = JsonHelper.JsonToDbObject(param.Data);

            // WITH ROLLUP gives three kinds of row: one per depot, one per area with depotid
            // grouped away (labelled 小计), and a last one labelled 总计; s_name is filled only on
            // depot rows. disc is s_sums over x_sums as a fraction, 0 when x_sums is zero: 2 items
            // at x_price 100 and s_price 80 give 160 / 200 = 0.80. The INSERT has no column list,
            // so the nine selected values map by position onto the columns after id. The DROP is
            // commented out, so the table must not already exist.
            builder.Append(String.Format(@"
--IF OBJECT_ID ( 'tempdb..{0}' ) <> 0
--  DROP TABLE {1}
--  ;

CREATE TABLE {2} (
  id bigint IDENTITY(1, 1)
, st_area varchar(200)
, depot_code varchar(200)
, depot_name varchar(200)
, nums numeric(18, 0)
, j_price numeric(18, 2)
, j_sums numeric(18, 2)
, x_sums numeric(18, 2)
, s_sums numeric(18, 2)
, disc numeric(18, 2)
)
;

INSERT INTO
  {3}
  SELECT
              CASE
                WHEN GROUPING ( depot.st_area ) = 1 THEN '总计'
                WHEN ISNULL ( depot.st_area, '' ) = '' THEN '未指定地区'
                ELSE depot.st_area
              END st_area
            , CASE
                WHEN GROUPING ( depot.st_area ) <> 1
                     AND GROUPING ( depot.depotid ) = 1 THEN '小计'
                ELSE depot.depotid
              END depotid
            , CASE
                WHEN GROUPING ( depot.st_area ) <> 1
                     AND GROUPING ( depot.depotid ) <> 1 THEN MAX ( depot.s_name )
              END s_name
            , SUM ( retailsub.nums ) nums
            , MAX ( retailsub.j_price ) j_price
            , SUM ( retailsub.nums * retailsub.j_price ) j_sums
            , SUM ( retailsub.nums * retailsub.x_price ) x_sums
            , SUM ( retailsub.nums * retailsub.s_price ) s_sums
            , CASE
                WHEN SUM ( retailsub.nums * retailsub.x_price ) = 0 THEN 0
                ELSE SUM ( retailsub.nums * retailsub.s_price ) / SUM ( retailsub.nums * retailsub.x_price )
              END disc
  FROM
              b_depot depot
  INNER JOIN  u_retail retail (NOLOCK) ON retail.depot_id = depot.id
  INNER JOIN  u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id
  INNER JOIN  b_clothing sku ON sku.id = retailsub.clothing_id
  INNER JOIN  #dpt dpt ON dpt.id = depot.id
  INNER JOIN  #sty sty ON sty.id = sku.style_id
  WHERE
              retail.sure > 0
              AND retail.sure_date
              BETWEEN @begdate AND @enddate
  GROUP BY
              depot.st_area
            , depot.depotid WITH ROLLUP;

SELECT  * FROM {4} ORDER BY id ASC
;
",
tablename, tablename, tablename, tablename, tablename));

            // Appending 23:59:59.997 to enddate makes BETWEEN take in the whole last day, since
            // that is the latest time a SQL Server datetime holds before midnight.
            return builder.QueryTable(new
            {
                @begdate = jsonobj.GetString("begdate")
                ,
                @enddate = jsonobj.GetString("enddate") + " 23:59:59.997"
            });
        }

    }
}
