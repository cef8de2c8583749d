/*
 * Produces a stock-movement report, valued at x_price, for the depots and styles the caller may
 * see, using a single SqlBuilderEntity per method. GetRepot first adds the permission steps that
 * fill #dpt and #sty. It then appends a script that creates the caller-named table, fills it step
 * by step from stock records and from return, transfer and retail bills, and finally selects the
 * whole table, with the filter JSON's dates bound as @begdater and @enddater. Quantities are
 * summed per depot or depot pair, and ISNULL treats most missing counts and prices as zero.
 * IsOneDepot repeats only the depot permission step on a fresh builder and counts #dpt.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace RENVAREX.ExtReport.DataAccess
{
    /// <summary>
    /// Builds the receive/send movement report valued at tag price (x_price). Receive-side steps
    /// fill the zk/ly/up columns and send-side steps fill the jk/qx/dn columns. Each send step is
    /// merged into the receive row of the same kind that shares both depot ids, so one row can show
    /// a flow in both directions.
    /// </summary>
    public class DACollectPayDepositBillXPrice
    {
        /// <summary>
        /// 收付款单据报表(含吊牌价)
        /// </summary>
        public DataTable GetRepot(DbReport db, CloudParamEntity param, string tablename)
        {
            // The permission calls below are expected to create the #dpt and #sty tables that
            // every step of the script joins to. They must run before the report SQL is appended,
            // or the joins refer to tables that do not exist. A user with no visible depots or
            // styles gets a table with no movement rows.
            var builder = new SqlBuilderEntity(db);
            //用户仓库权限
            if (param.UserType == EnumUserType.Dpt)
            {
                // Depot users get their own depot list, and other users get the depots they are
                // granted. Either way the result lands in #dpt, which keeps the rest of the method
                // the same for both user types.
                builder.AddDptUserDepot(param);
            }
            else
            {
                // The other user types are limited to the depots they hold rights to.
                builder.AddPowerDepot(param);
            }
            //用户品牌权限
            builder.AddPowerStyle(param);

            // This reads the client's filter JSON, and only "begdate" and "enddate" are used from
            // it. What happens when a key is missing depends on GetString.
            var p = JsonHelper.JsonToDbObject(param.Data);

            // Everything except word characters and '#' is stripped because the name is spliced
            // straight into the SQL text rather than passed as a parameter. A null name becomes
            // empty, which leaves CREATE TABLE with no name and makes the script fail. A name such
            // as "#rpt" keeps its '#', so the table is a session temporary table.
            tablename = Regex.Replace(tablename ?? string.Empty, @"[^\w#]", string.Empty);

            // The script is formatted with String.Format, so every {n} placeholder here is the
            // same sanitized table name; adding a placeholder means adding another argument.
            // Literal braces inside the SQL would have to be doubled. Step order matters: each
            // MERGE that follows an INSERT matches against the receive rows written just before
            // it, so moving a send step above its receive step would turn every send into an
            // unmatched row. The day columns of the return and transfer steps compare against
            // GETDATE(), not against @enddate, so they count today's movements whatever range was
            // asked for. The final SELECT returns every row unordered apart from insertion through
            // the identity column.
            builder.Append(string.Format(@"
--IF OBJECT_ID ( 'tempdb..{0}' ) <> 0
--  DROP TABLE {1}
--  ;

DECLARE
  @begdate datetime = @begdater
, @enddate datetime = @enddater
;

CREATE TABLE {2} (
  id bigint IDENTITY(1, 1)
, zkyw varchar(200)             --增库业务
, lyxm_id varchar(200)          --来源项目--关联ID
, lyxm_id2 varchar(200)         --来源项目--关联ID2
, lyxm varchar(200)             --来源项目
, lydepot varchar(200)          --发货店铺
, day_up_nums numeric(18, 6)    --本日增数
, day_up_sums numeric(18, 6)    --本日增额
, stage_up_nums numeric(18, 6)  --本期增数
, stage_up_sums numeric(18, 6)  --本期增额
, zt_nums numeric(18, 6)        --在途数量
, zt_sums numeric(18, 6)        --在途金额
, jkyw varchar(200)             --减库业务
, qxxm varchar(200)             --去向项目
, shdepot varchar(200)          --收货店铺
, day_dn_nums numeric(18, 6)    --本日减数
, day_dn_sums numeric(18, 6)    --本日减额
, stage_dn_nums numeric(18, 6)  --本期减数
, stage_dn_sums numeric(18, 6)  --本期减额
)
;

---期初库存)开始日期之前的库存
INSERT
  {3} ( zkyw, lyxm, lydepot, stage_up_nums, stage_up_sums )
  SELECT
              '期初库存' zkyw
            , depot.depotid lyxm
            , depot.s_name lydepot
            , SUM ( ISNULL ( vsr.io_type, 0 ) * ISNULL ( vsr.nums, 0 )) stage_up_nums
            , SUM ( ISNULL ( vsr.io_type, 0 ) * ISNULL ( vsr.nums, 0 ) * ISNULL ( vsr.x_price, 0 )) stage_up_sums
  FROM
              view_stock_records ( NOLOCK ) vsr
  INNER JOIN  b_clothing sku ( NOLOCK ) ON sku.id = vsr.clothing_id
  INNER JOIN  b_style style ( NOLOCK ) ON style.id = sku.style_id
  INNER JOIN  b_depot depot ( NOLOCK ) ON depot.id = vsr.depot_id
  INNER JOIN  #dpt dpt ON dpt.id = vsr.depot_id
  INNER JOIN  #sty sty ON sty.id = sku.style_id
  WHERE
              vsr.byjxc = 1
              AND vsr.sure_date <= @begdate
  GROUP BY
              depot.depotid
            , depot.s_name
  ORDER BY
              depot.depotid
;

---日出库存)结束日期期末库存
INSERT INTO
  {4} ( zkyw, lyxm, lydepot, day_up_nums, day_up_sums )
  SELECT
              '日初库存' zkyw
            , depot.depotid lyxm
            , depot.s_name lydepot
            , SUM ( ISNULL ( vsr.io_type, 0 ) * ISNULL ( vsr.nums, 0 )) day_up_nums
            , SUM ( ISNULL ( vsr.io_type, 0 ) * ISNULL ( vsr.nums, 0 ) * ISNULL ( vsr.x_price, 0 )) day_up_sums
  FROM
              view_stock_records ( NOLOCK ) vsr
  INNER JOIN  b_clothing sku ( NOLOCK ) ON sku.id = vsr.clothing_id
  INNER JOIN  b_style style ( NOLOCK ) ON style.id = sku.style_id
  INNER JOIN  b_depot depot ( NOLOCK ) ON depot.id = vsr.depot_id
  INNER JOIN  #dpt dpt ON dpt.id = vsr.depot_id
  INNER JOIN  #sty sty ON sty.id = sku.style_id
  WHERE
              vsr.byjxc = 1
              AND vsr.sure_date <= @enddate
  GROUP BY
              depot.depotid
            , depot.s_name
  ORDER BY
              depot.depotid
;

---退货收货
INSERT INTO
  {5} (
  zkyw
, lyxm_id
, lyxm
, lydepot
, day_up_nums
, day_up_sums
, stage_up_nums
, stage_up_sums
, zt_nums
, zt_sums
, lyxm_id2
)
  SELECT
              '退货收货' zkyw
            , depot.id lyxm_id
            , depot.depotid lyxm
            , depot.s_name lydepot
            , SUM ( CASE
                      WHEN main.sure > 0
                           AND CAST(main.sure_date AS DATE) = CAST(GETDATE () AS DATE) THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END
              ) day_up_nums
            , SUM ( CASE
                      WHEN main.sure > 0
                           AND CAST(main.sure_date AS DATE) = CAST(GETDATE () AS DATE) THEN mainsub.nums
                      ELSE 0
                    END * ISNULL ( mainsub.x_price, 0 )
              ) day_up_nums
            , SUM ( CASE
                      WHEN main.sure > 0
                           AND main.sure_date
                           BETWEEN @begdate AND @enddate THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END
              ) stage_up_nums
            , SUM ( CASE
                      WHEN main.sure > 0
                           AND main.sure_date
                           BETWEEN @begdate AND @enddate THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END * ISNULL ( mainsub.x_price, 0 )
              ) stage_up_sums
            , SUM (
                CASE
                  WHEN ( main.sure = 0 AND main.crdate <= @enddate )
                       OR ( main.sure > 0 AND CAST(main.sure_date AS DATE) > CAST(@enddate AS DATE)) THEN
                    ISNULL ( mainsub.nums, 0 )
                  ELSE 0
                END
              ) zt_nums
            , SUM (
                CASE
                  WHEN ( main.sure = 0 AND main.crdate <= @enddate )
                       OR ( main.sure > 0 AND CAST(main.sure_date AS DATE) > CAST(@enddate AS DATE)) THEN
                    ISNULL ( mainsub.nums, 0 )
                  ELSE 0
                END * ISNULL ( mainsub.x_price, 0 )
              ) zt_sums
            , main.depot_id lyxm_id2
  FROM
              u_outindent main ( NOLOCK ) --退货收货
  INNER JOIN  u_outindentsub mainsub ( NOLOCK ) ON mainsub.code = main.id
  INNER JOIN  b_depot depot ( NOLOCK ) ON depot.id = main.setdepot_id
  INNER JOIN  b_clothing sku ( NOLOCK ) ON sku.id = mainsub.clothing_id
  INNER JOIN  b_style style ( NOLOCK ) ON style.id = sku.style_id
  INNER JOIN  #dpt dpt ON dpt.id = main.setdepot_id
  INNER JOIN  #sty sty ON sty.id = sku.style_id
  --WHERE
  --            main.code = 'TS1022-20190305-000001'
  GROUP BY
              depot.id
            , depot.depotid
            , depot.s_name
            , main.depot_id
  ORDER BY
              depot.depotid
;

---退货发货
MERGE INTO {6} AS ddd
USING (
  SELECT
              '退货发货' jkyw
            , depot.id lyxm_id
            , depot2.depotid qxxm
            , depot2.s_name shdepot
            , SUM ( CASE
                      WHEN main.sure > 0
                           AND CAST(main.sure_date AS DATE) = CAST(GETDATE () AS DATE) THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END
              ) day_dn_nums
            , SUM ( CASE
                      WHEN main.sure > 0
                           AND CAST(main.sure_date AS DATE) = CAST(GETDATE () AS DATE) THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END * ISNULL ( mainsub.x_price, 0 )
              ) day_dn_sums
            , SUM ( CASE
                      WHEN main.sure > 0
                           AND main.sure_date
                           BETWEEN @begdate AND @enddate THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END
              ) stage_dn_nums
            , SUM ( CASE
                      WHEN main.sure > 0
                           AND main.sure_date
                           BETWEEN @begdate AND @enddate THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END * ISNULL ( mainsub.x_price, 0 )
              ) stage_dn_sums
            , depot2.id lyxm_id2
  FROM
              u_outindentset main ( NOLOCK )
  INNER JOIN  u_outindentsetsub mainsub ( NOLOCK ) ON mainsub.code = main.id
  INNER JOIN  b_depot depot ( NOLOCK ) ON depot.id = main.setdepot_id
  INNER JOIN  b_depot depot2 ( NOLOCK ) ON depot2.id = main.depot_id
  INNER JOIN  b_clothing sku ( NOLOCK ) ON sku.id = mainsub.clothing_id
  INNER JOIN  b_style style ( NOLOCK ) ON style.id = sku.style_id
  INNER JOIN  #dpt dpt ON dpt.id = main.setdepot_id
  INNER JOIN  #sty sty ON sty.id = sku.style_id
  --WHERE
  --            main.code = 'TF1022-20190305-000001'
  GROUP BY
              depot.id
            , depot2.depotid
            , depot2.s_name
            , depot2.id
) AS fff
ON ddd.lyxm_id = fff.lyxm_id
   AND ddd.lyxm_id2 = fff.lyxm_id2
   AND ddd.zkyw = '退货收货'
WHEN MATCHED THEN UPDATE SET
                    ddd.jkyw = fff.jkyw
                  , ddd.qxxm = fff.qxxm
                  , ddd.shdepot = fff.shdepot
                  , ddd.day_dn_nums = fff.day_dn_nums
                  , ddd.day_dn_sums = fff.day_dn_sums
                  , ddd.stage_dn_nums = fff.stage_dn_nums
                  , ddd.stage_dn_sums = fff.stage_dn_sums
WHEN NOT MATCHED THEN INSERT ( jkyw, qxxm, shdepot, day_dn_nums, day_dn_sums, stage_dn_nums, stage_dn_sums )
                      VALUES (
                               fff.jkyw
                             , fff.qxxm
                             , fff.shdepot
                             , fff.day_dn_nums
                             , fff.day_dn_sums
                             , fff.stage_dn_nums
                             , fff.stage_dn_sums
                             )
;

---同区调收
INSERT INTO
  {7} (
  zkyw
, lyxm_id
, lyxm
, lydepot
, day_up_nums
, day_up_sums
, stage_up_nums
, stage_up_sums
, zt_nums
, zt_sums
, lyxm_id2
)
  SELECT
              '同区调收' zkyw
            , depot.id lyxm_id
            , depot.depotid lyxm
            , depot.s_name lydepot
            , SUM ( CASE
                      WHEN main.getstates = 2
                           AND CAST(main.getsure_date AS DATE) = CAST(GETDATE () AS DATE) THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END
              ) day_up_nums
            , SUM ( CASE
                      WHEN main.getstates = 2
                           AND CAST(main.getsure_date AS DATE) = CAST(GETDATE () AS DATE) THEN mainsub.nums
                      ELSE 0
                    END * ISNULL ( mainsub.x_price, 0 )
              ) day_up_nums
            , SUM ( CASE
                      WHEN main.getstates = 2
                           AND main.getsure_date
                           BETWEEN @begdate AND @enddate THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END
              ) stage_up_nums
            , SUM ( CASE
                      WHEN main.getstates = 2
                           AND main.getsure_date
                           BETWEEN @begdate AND @enddate THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END * ISNULL ( mainsub.x_price, 0 )
              ) stage_up_sums
            , SUM ( CASE
                      WHEN ( main.sure > 0 AND main.sure_date <= @enddate AND main.getstates = 0 )
                           OR ( main.getstates > 0 AND main.getsure_date > @enddate ) THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END
              ) zt_nums
            , SUM ( CASE
                      WHEN ( main.sure > 0 AND main.sure_date <= @enddate AND main.getstates = 0 )
                           OR ( main.getstates > 0 AND main.getsure_date > @enddate ) THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END * ISNULL ( mainsub.x_price, 0 )
              ) zt_sums
            , main.depot_id lyxm_id2
  FROM
              u_move main ( NOLOCK )
  LEFT JOIN   u_movesub AS mainsub ( NOLOCK ) ON mainsub.code = main.id
  INNER JOIN  b_depot depot ( NOLOCK ) ON depot.id = main.setdepot_id
  INNER JOIN  b_clothing sku ( NOLOCK ) ON sku.id = mainsub.clothing_id
  INNER JOIN  b_style style ( NOLOCK ) ON style.id = sku.style_id
  INNER JOIN  #dpt dpt ON dpt.id = main.setdepot_id
  INNER JOIN  #sty sty ON sty.id = sku.style_id
  --WHERE
  --            main.code = 'MV1122-20190329-000001'
  GROUP BY
              depot.id
            , depot.depotid
            , depot.s_name
            , main.depot_id
  ORDER BY
              depot.depotid
;

---同区调发
MERGE INTO {8} AS ddd
USING (
  SELECT
              '同区调发' jkyw
            , depot.id lyxm_id
            , depot2.depotid qxxm
            , depot2.s_name shdepot
            , SUM ( CASE
                      WHEN main.sure > 0
                           AND CAST(main.sure_date AS DATE) = CAST(GETDATE () AS DATE) THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END
              ) day_dn_nums
            , SUM ( CASE
                      WHEN main.sure > 0
                           AND CAST(main.sure_date AS DATE) = CAST(GETDATE () AS DATE) THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END * ISNULL ( mainsub.x_price, 0 )
              ) day_dn_sums
            , SUM ( CASE
                      WHEN main.sure > 0
                           AND main.sure_date
                           BETWEEN @begdate AND @enddate THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END
              ) stage_dn_nums
            , SUM ( CASE
                      WHEN main.sure > 0
                           AND main.sure_date
                           BETWEEN @begdate AND @enddate THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END * ISNULL ( mainsub.x_price, 0 )
              ) stage_dn_sums
            , depot2.id lyxm_id2
  FROM
              u_move main ( NOLOCK )
  LEFT JOIN   u_movesub AS mainsub ( NOLOCK ) ON mainsub.code = main.id
  INNER JOIN  b_depot depot ( NOLOCK ) ON depot.id = main.setdepot_id
  INNER JOIN  b_depot depot2 ( NOLOCK ) ON depot2.id = main.depot_id
  INNER JOIN  b_clothing sku ( NOLOCK ) ON sku.id = mainsub.clothing_id
  INNER JOIN  b_style style ( NOLOCK ) ON style.id = sku.style_id
  INNER JOIN  #dpt dpt ON dpt.id = main.setdepot_id
  INNER JOIN  #sty sty ON sty.id = sku.style_id
  --WHERE
  --            main.code = 'MV1122-20190329-000001'
  GROUP BY
              depot.id
            , depot2.depotid
            , depot2.s_name
            , depot2.id
) AS fff
ON ddd.lyxm_id = fff.lyxm_id
   AND ddd.lyxm_id2 = fff.lyxm_id2
   AND ddd.zkyw = '同区调收'
WHEN MATCHED THEN UPDATE SET
                    ddd.jkyw = fff.jkyw
                  , ddd.qxxm = fff.qxxm
                  , ddd.shdepot = fff.shdepot
                  , ddd.day_dn_nums = fff.day_dn_nums
                  , ddd.day_dn_sums = fff.day_dn_sums
                  , ddd.stage_dn_nums = fff.stage_dn_nums
                  , ddd.stage_dn_sums = fff.stage_dn_sums
WHEN NOT MATCHED THEN INSERT ( jkyw, qxxm, shdepot, day_dn_nums, day_dn_sums, stage_dn_nums, stage_dn_sums )
                      VALUES (
                               fff.jkyw
                             , fff.qxxm
                             , fff.shdepot
                             , fff.day_dn_nums
                             , fff.day_dn_sums
                             , fff.stage_dn_nums
                             , fff.stage_dn_sums
                             )
;

---跨区调收
INSERT INTO
  {9} (
  zkyw
, lyxm_id
, lyxm
, lydepot
, day_up_nums
, day_up_sums
, stage_up_nums
, stage_up_sums
, zt_nums
, zt_sums
, lyxm_id2
)
  SELECT
              '跨区调收' zkyw
            , depot.id lyxm_id
            , depot.depotid lyxm
            , depot.s_name lydepot
            , SUM ( CASE
                      WHEN main.getstates = 2
                           AND CAST(main.getsure_date AS DATE) = CAST(GETDATE () AS DATE) THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END
              ) day_up_nums
            , SUM ( CASE
                      WHEN main.getstates = 2
                           AND CAST(main.getsure_date AS DATE) = CAST(GETDATE () AS DATE) THEN mainsub.nums
                      ELSE 0
                    END * ISNULL ( mainsub.x_price, 0 )
              ) day_up_nums
            , SUM ( CASE
                      WHEN main.getstates = 2
                           AND main.getsure_date
                           BETWEEN @begdate AND @enddate THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END
              ) stage_up_nums
            , SUM ( CASE
                      WHEN main.getstates = 2
                           AND main.getsure_date
                           BETWEEN @begdate AND @enddate THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END * ISNULL ( mainsub.x_price, 0 )
              ) stage_up_sums
            , SUM ( CASE
                      WHEN ( main.sure > 0 AND main.sure_date <= @enddate AND main.getstates = 0 )
                           OR ( main.getstates > 0 AND main.getsure_date > @enddate ) THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END
              ) zt_nums
            , SUM ( CASE
                      WHEN ( main.sure > 0 AND main.sure_date <= @enddate AND main.getstates = 0 )
                           OR ( main.getstates > 0 AND main.getsure_date > @enddate ) THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END * ISNULL ( mainsub.x_price, 0 )
              ) zt_sums
            , main.depot_id lyxm_id2
  FROM
              u_msell main ( NOLOCK )
  INNER JOIN  u_msellsub mainsub ( NOLOCK ) ON mainsub.code = main.id
  INNER JOIN  b_depot depot ( NOLOCK ) ON depot.id = main.setdepot_id
  INNER JOIN  b_clothing sku ( NOLOCK ) ON sku.id = mainsub.clothing_id
  INNER JOIN  b_style style ( NOLOCK ) ON style.id = sku.style_id
  INNER JOIN  #dpt dpt ON dpt.id = main.setdepot_id
  INNER JOIN  #sty sty ON sty.id = sku.style_id
  --WHERE
  --            main.code = 'TD1122-20190329-000001'
  GROUP BY
              depot.id
            , depot.depotid
            , depot.s_name
            , main.depot_id
  ORDER BY
              depot.depotid
;

---跨区调发
MERGE INTO {10} AS ddd
USING (
  SELECT
              '跨区调发' jkyw
            , depot.id lyxm_id
            , depot2.depotid qxxm
            , depot2.s_name shdepot
            , SUM ( CASE
                      WHEN main.sure > 0
                           AND CAST(main.sure_date AS DATE) = CAST(GETDATE () AS DATE) THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END
              ) day_dn_nums
            , SUM ( CASE
                      WHEN main.sure > 0
                           AND CAST(main.sure_date AS DATE) = CAST(GETDATE () AS DATE) THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END * ISNULL ( mainsub.x_price, 0 )
              ) day_dn_sums
            , SUM ( CASE
                      WHEN main.sure > 0
                           AND main.sure_date
                           BETWEEN @begdate AND @enddate THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END
              ) stage_dn_nums
            , SUM ( CASE
                      WHEN main.sure > 0
                           AND main.sure_date
                           BETWEEN @begdate AND @enddate THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END * ISNULL ( mainsub.x_price, 0 )
              ) stage_dn_sums
            , depot2.id lyxm_id2
  FROM
              u_msell main ( NOLOCK )
  LEFT JOIN   u_msellsub mainsub ( NOLOCK ) ON mainsub.code = main.id
  INNER JOIN  b_depot depot ( NOLOCK ) ON depot.id = main.setdepot_id
  INNER JOIN  b_depot depot2 ( NOLOCK ) ON depot2.id = main.depot_id
  INNER JOIN  b_clothing sku ( NOLOCK ) ON sku.id = mainsub.clothing_id
  INNER JOIN  b_style style ( NOLOCK ) ON style.id = sku.style_id
  INNER JOIN  #dpt dpt ON dpt.id = main.setdepot_id
  INNER JOIN  #sty sty ON sty.id = sku.style_id
  --WHERE
  --            main.code = 'MV1122-20190329-000001'
  GROUP BY
              depot.id
            , depot2.depotid
            , depot2.s_name
            , depot2.id
) AS fff
ON ddd.lyxm_id = fff.lyxm_id
   AND ddd.lyxm_id2 = fff.lyxm_id2
   AND ddd.zkyw = '跨区调收'
WHEN MATCHED THEN UPDATE SET
                    ddd.jkyw = fff.jkyw
                  , ddd.qxxm = fff.qxxm
                  , ddd.shdepot = fff.shdepot
                  , ddd.day_dn_nums = fff.day_dn_nums
                  , ddd.day_dn_sums = fff.day_dn_sums
                  , ddd.stage_dn_nums = fff.stage_dn_nums
                  , ddd.stage_dn_sums = fff.stage_dn_sums
WHEN NOT MATCHED THEN INSERT ( jkyw, qxxm, shdepot, day_dn_nums, day_dn_sums, stage_dn_nums, stage_dn_sums )
                      VALUES (
                               fff.jkyw
                             , fff.qxxm
                             , fff.shdepot
                             , fff.day_dn_nums
                             , fff.day_dn_sums
                             , fff.stage_dn_nums
                             , fff.stage_dn_sums
                             )
;

---店铺零售
INSERT INTO
  {11} ( zkyw, jkyw, day_dn_nums, day_dn_sums, stage_dn_nums, stage_dn_sums )
  SELECT
              '店铺零售' zkyw
            , '店铺零售' jkyw
            , SUM ( CASE WHEN CAST(main.sure_date AS DATE) = CAST(GETDATE () AS DATE) THEN ISNULL ( mainsub.nums, 0 ) ELSE 0 END ) day_dn_nums
            , SUM ( CASE
                      WHEN CAST(main.sure_date AS DATE) = CAST(GETDATE () AS DATE) THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END * ISNULL ( mainsub.x_price, 0 )
              ) day_dn_sums
            , SUM ( CASE
                      WHEN main.sure_date
                           BETWEEN @begdate AND @enddate THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END
              ) stage_dn_nums
            , SUM ( CASE
                      WHEN main.sure_date
                           BETWEEN @begdate AND @enddate THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END * ISNULL ( mainsub.x_price, 0 )
              ) stage_dn_sums
  FROM
              u_retail main ( NOLOCK )
  INNER JOIN  u_retailsub mainsub ( NOLOCK ) ON mainsub.code = main.id
  INNER JOIN  b_depot depot ( NOLOCK ) ON depot.id = main.depot_id
  INNER JOIN  b_clothing sku ( NOLOCK ) ON sku.id = mainsub.clothing_id
  INNER JOIN  b_style style ( NOLOCK ) ON style.id = sku.style_id
  INNER JOIN  #dpt dpt ON dpt.id = main.depot_id
  INNER JOIN  #sty sty ON sty.id = sku.style_id
  WHERE
              main.sure > 0
              --AND depot.s_name = '示例商场'
;

---零售折扣
INSERT INTO
  {12} ( zkyw, jkyw, day_dn_sums, stage_dn_sums )
  SELECT
              '零售折扣' zkyw
            , '零售折扣' jkyw
            , SUM ( CASE
                      WHEN CAST(main.sure_date AS DATE) = CAST(GETDATE () AS DATE) THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END * ( ISNULL ( mainsub.x_price, 0 ) - ISNULL ( mainsub.s_price, 0 ))
              ) day_dn_sums
            , SUM ( CASE
                      WHEN main.sure_date
                           BETWEEN @begdate AND @enddate THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END * ( ISNULL ( mainsub.x_price, 0 ) - ISNULL ( mainsub.s_price, 0 ))
              ) stage_dn_sums
  FROM
              u_retail main ( NOLOCK )
  INNER JOIN  u_retailsub mainsub ( NOLOCK ) ON mainsub.code = main.id
  INNER JOIN  b_depot depot ( NOLOCK ) ON depot.id = main.depot_id
  INNER JOIN  b_clothing sku ( NOLOCK ) ON sku.id = mainsub.clothing_id
  INNER JOIN  b_style style ( NOLOCK ) ON style.id = sku.style_id
  INNER JOIN  #dpt dpt ON dpt.id = main.depot_id
  INNER JOIN  #sty sty ON sty.id = sku.style_id
  WHERE
              main.sure > 0
              --AND depot.s_name = '示例商场'
;

---店铺盘点
INSERT INTO
  {13} ( zkyw, jkyw, stage_dn_nums, stage_dn_sums )
  SELECT
              '店铺盘点' zkyw
            , '店铺盘点' jkyw
            , SUM ( ISNULL ( main.nums, 0 )) stage_dn_nums
            , SUM ( ISNULL ( main.nums, 0 ) * ISNULL ( main.x_price, 0 )) stage_dn_sums
  FROM
              view_stock_records main ( NOLOCK )
  INNER JOIN  b_clothing sku ( NOLOCK ) ON sku.id = main.clothing_id
  INNER JOIN  b_style style ( NOLOCK ) ON style.id = sku.style_id
  INNER JOIN  #dpt dpt ON dpt.id = main.depot_id
  INNER JOIN  #sty sty ON sty.id = sku.style_id
  WHERE
              byjxc = 1
              AND formtype = 13
              AND sure_date BETWEEN @begdate AND @enddate
;

---期末库存
INSERT
  {14} ( zkyw, jkyw, lyxm, lydepot, stage_dn_nums, stage_dn_sums )
  SELECT
              '期末库存' zkyw
            , '期末库存' jkyw
            , depot.depotid lyxm
            , depot.s_name lydepot
            , SUM ( ISNULL ( vsr.io_type, 0 ) * ISNULL ( vsr.nums, 0 )) stage_dn_nums
            , SUM ( ISNULL ( vsr.io_type, 0 ) * ISNULL ( vsr.nums, 0 ) * ISNULL ( vsr.x_price, 0 )) stage_dn_sums
  FROM
              view_stock_records ( NOLOCK ) vsr
  INNER JOIN  b_clothing sku ( NOLOCK ) ON sku.id = vsr.clothing_id
  INNER JOIN  b_style style ( NOLOCK ) ON style.id = sku.style_id
  INNER JOIN  b_depot depot ( NOLOCK ) ON depot.id = vsr.depot_id
  INNER JOIN  #dpt dpt ON dpt.id = vsr.depot_id
  INNER JOIN  #sty sty ON sty.id = sku.style_id
  WHERE
              vsr.byjxc = 1
              AND vsr.sure_date <= @enddate
  GROUP BY
              depot.depotid
            , depot.s_name
;

SELECT  * FROM {15}
;
", tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename));

            // The end date is widened to the last representable instant of that day, because SQL
            // Server datetime rounds to 3.33 ms steps. For example, "2024-03-31" becomes
            // "2024-03-31 23:59:59.997", which keeps the BETWEEN and <= tests inclusive of the
            // whole end day without spilling into the next day. The dates are passed as strings,
            // so their format must be one SQL Server can convert to datetime. If "enddate" is
            // empty, the value becomes " 23:59:59.997" alone, and how that converts is decided by
            // SQL Server.
            return builder.QueryTable(new
            {
                begdater = p.GetString("begdate"),
                enddater = p.GetString("enddate") + " 23:59:59.997",
            });
        }


        /// <summary>
        /// Returns true only when the permission filter leaves exactly one depot in #dpt. Both zero
        /// visible depots and several visible depots give false.
        /// </summary>
        public bool IsOneDepot(DbReport db, CloudParamEntity param)
        {
            // A separate builder is used here, so this check does not depend on the report query
            // or on its temporary table.
            var builder = new SqlBuilderEntity(db);
            //用户仓库权限
            if (param.UserType == EnumUserType.Dpt)
            {
                // This must build #dpt by the same rules GetRepot uses, or the single-depot answer
                // would not match the depots the report covers.
                builder.AddDptUserDepot(param);
            }
            else
            {
                // Unlike GetRepot, no AddPowerStyle call follows here, so the count reflects depot
                // rights alone. A user with one visible depot gets true even when their style
                // rights would leave that depot with no movement rows in the report.
                builder.AddPowerDepot(param);
            }

            // COUNT always returns one row, even when #dpt is empty, so QueryItem has a row to
            // read and the result is 0 in that case.
            builder.Append(@"
SELECT  COUNT ( 1 ) num FROM #dpt
;
");
            // COUNT(1) is read as an Int64 here, and a count of 1 is the only value that yields
            // true.
            return builder.QueryItem(null).GetInt64("num") == 1;

        }

    }
}
