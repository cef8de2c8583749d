/*
 * Builds the stock-movement report as one T-SQL batch on a single SqlBuilderEntity, then runs it
 * with the period dates bound as parameters. The builder first receives the permission calls that
 * create #dpt and #sty, and then the report text that joins on them. Because of this, the
 * permission calls must come before Append, and the query must run last on the same builder. The
 * batch fills the named table block by block and ends by selecting all of it, so the caller gets
 * the table's full contents. IsOneDepot uses its own builder and shares no state with GetRepot.
 */
using Cloud.Public;
using RENVAREX.ExtReport.DataAccess;
using System;
using System.Data;
using System.Text.RegularExpressions;


namespace RENVAREX.ExtReport.DataAccess
{
     /// <summary>
     /// Data access for the stock-movement report valued at list price. It builds one T-SQL batch
     /// that fills a caller-named table, and it also offers a single-depot permission check.
     /// </summary>
     public class DACollectPayDepositStyleXPrice
    {
        /// <summary>
        /// Builds the stock-movement table for the given period into tablename and returns every
        /// row of it. Money columns are quantity multiplied by the style's x_price, with a missing
        /// price counted as 0. Receiving and issuing businesses for the same depot pair share one
        /// row. Opening and day-start stock are each grouped per depot.
        /// </summary>
        public DataTable GetRepot(DbReport db, CloudParamEntity param,string tablename)
        {
            // The name is pasted straight into the SQL text, so it is limited to letters, digits,
            // underscores, '#' and '.'. This accepts a temp-table name such as "#name" or a
            // schema-qualified name, and rejects spaces, quotes, brackets and semicolons. The
            // pattern uses '*', so an empty string also passes. When the name is null the check is
            // skipped entirely.
            if (tablename != null && !Regex.IsMatch(tablename, @"^[#\w.]*$"))
            {
                // Thrown before any SQL is built, so a rejected name never reaches the database.
                throw new ArgumentException("Invalid table name.", "tablename");
            }

            // One builder collects the permission temp tables and the report batch, so all of them
            // run in a single batch and #dpt and #sty are still visible when the report SQL reads
            // them.
            var tSql = new Cloud.Public.Entity.SqlBuilderEntity(db);

            // Agent users are limited to the depots assigned to them. Every other user type gets
            // the full permitted depot set, which the comment below says includes the e-commerce
            // warehouse. Both calls are expected to produce #dpt, which every block of the batch
            // joins on.
            if (param.UserType == EnumUserType.AGENT)
            {
                // Agent scope: only the depots bound to this agent user are placed in #dpt.
                tSql.AddDptUserDepot(param);
            }
            else
            {
                //所有仓库包含电商仓
                tSql.AddPowerDepot(param);
            }
            // This restricts styles through #sty. Every block inner-joins it, so a style outside
            // the user's permission adds nothing to any figure.
            tSql.AddPowerStyle(param);

            // The JSON in param.Data supplies the "begdate" and "enddate" strings that are bound
            // as @begdater and @enddater when the query runs.
            var data = JsonHelper.JsonToDbObject(param.Data);
            // All sixteen placeholders, {0} through {15}, receive the same tablename, and any
            // literal brace added to this SQL would have to be doubled for string.Format. The
            // batch runs CREATE TABLE on that name, so the name must not already exist in that
            // scope. Each MERGE matches rows on the lyxm_id and lyxm_id2 pair and on the zkyw of
            // its receiving block, so every receiving INSERT must run before its MERGE. For
            // example, a receiving row with lyxm_id 5 and lyxm_id2 9 picks up the issue totals for
            // setdepot 5 and depot 9. Issue groups that find no match are inserted as new rows.
            // The day columns compare against GETDATE(), not the chosen period. Retail, discount
            // and stocktake have no GROUP BY, so each adds one row even when no records match.
            tSql.Append(string.Format(@"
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
            , SUM ( ISNULL ( vsr.io_type, 0 ) * ISNULL ( vsr.nums, 0 ) * ISNULL ( style.x_price, 0 )) stage_up_sums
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
            , SUM ( ISNULL ( vsr.io_type, 0 ) * ISNULL ( vsr.nums, 0 ) * ISNULL ( style.x_price, 0 )) day_up_sums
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
                    END * ISNULL ( style.x_price, 0 )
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
                    END * ISNULL ( style.x_price, 0 )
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
                END * ISNULL ( style.x_price, 0 )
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
                    END * ISNULL ( style.x_price, 0 )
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
                    END * ISNULL ( style.x_price, 0 )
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
                    END * ISNULL ( style.x_price, 0 )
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
                    END * ISNULL ( style.x_price, 0 )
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
                    END * ISNULL ( style.x_price, 0 )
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
                    END * ISNULL ( style.x_price, 0 )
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
                    END * ISNULL ( style.x_price, 0 )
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
                    END * ISNULL ( style.x_price, 0 )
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
                    END * ISNULL ( style.x_price, 0 )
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
                    END * ISNULL ( style.x_price, 0 )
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
                    END * ISNULL ( style.x_price, 0 )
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
                    END * ISNULL ( style.x_price, 0 )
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
                    END * ISNULL ( style.x_price, 0 )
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
                    END * ISNULL ( style.x_price, 0 )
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
              --AND depot.s_name = '示例百货'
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
                    END * ( ISNULL ( style.x_price, 0 ) - ISNULL ( mainsub.s_price, 0 ))
              ) day_dn_sums
            , SUM ( CASE
                      WHEN main.sure_date
                           BETWEEN @begdate AND @enddate THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END * ( ISNULL ( style.x_price, 0 ) - ISNULL ( mainsub.s_price, 0 ))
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
              --AND depot.s_name = '示例百货'
;

---店铺盘点
INSERT INTO
  {13} ( zkyw, jkyw, stage_dn_nums, stage_dn_sums )
  SELECT
              '店铺盘点' zkyw
            , '店铺盘点' jkyw
            , SUM ( ISNULL ( main.nums, 0 )) stage_dn_nums
            , SUM ( ISNULL ( main.nums, 0 ) * ISNULL ( style.x_price, 0 )) stage_dn_sums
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
            , SUM ( ISNULL ( vsr.io_type, 0 ) * ISNULL ( vsr.nums, 0 ) * ISNULL ( style.x_price, 0 )) stage_dn_sums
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
            // The end date gets a time of 23:59:59.997 so that every record on that calendar day
            // falls inside @enddate. For example, a date-only end value becomes that date at
            // 23:59:59.997. Because SQL Server datetime stores time in steps of 1/300 second, .997
            // is the last instant before midnight, whereas .999 would round up to the next day and
            // pull that day in as well. The begin date is passed unchanged, so a date-only value
            // means midnight at the start of that day. This also means the opening-stock block,
            // which uses sure_date <= @begdate, counts only records up to that midnight.
            return tSql.QueryTable(new
            {
                begdater = data.GetString("begdate"),
                enddater = data.GetString("enddate") + " 23:59:59.997"
            });
        }

        /// <summary>
        /// Reports whether the current user's depot permission covers exactly one depot.
        /// </summary>
        public bool IsOneDepot(DbReport db, CloudParamEntity param)
        {
            // A separate builder is used here, so this check does not depend on any tables created
            // by GetRepot.
            var tSql = new Cloud.Public.Entity.SqlBuilderEntity(db);
            // AddPowerDepot fills #dpt with the depots this user may see, and the count below is
            // taken from that table. This always uses the general depot scope, even for agent
            // users, unlike the agent branch in GetRepot.
            tSql.AddPowerDepot(param);
            // COUNT(1) returns one row even when #dpt is empty, so the "num" value is always
            // present, and it is 0 when there are no depots.
            tSql.Append($@"
SELECT  COUNT ( 1 ) num FROM #dpt
;
");
            // The result is true only when the permission scope yields exactly one depot. Zero
            // depots and two or more both give false.
            return tSql.QueryItem(null).GetInt64("num") == 1 ? true : false;

        }
    }
}
