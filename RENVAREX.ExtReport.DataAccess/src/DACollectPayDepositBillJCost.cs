/*
 * Builds a stock-movement cost report for the stores and styles a user may see. GetRepot adds the
 * store and style filters to one SqlBuilderEntity, then appends a T-SQL batch that creates the
 * caller-named table and fills it section by section: stock balances up to the start and end
 * dates, return and transfer receipts paired with their matching sends, retail quantities, retail
 * price differences and stock-count records. It then returns the whole table as a DataTable. The
 * begin and end dates come from JSON in param.Data and are bound only when the query runs.
 * IsOneDepot uses the same builder pattern to count the rows in #dpt.
 */
using System.Data;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ExtReport.DataAccess
{
	/// <summary>
    /// 收付账单-进销存成本
	/// </summary>
    public class DACollectPayDepositBillJCost
    {
        /// <summary>
        /// 获取报表
        /// </summary>
        /// <param name="db">数据库对象</param>
        /// <param name="param">参数</param>
        /// <returns>收发存明细表</returns>
        public DataTable GetRepot(DbReport db, CloudParamEntity param, string tablename)
        {
            // The store filter, the style filter and the report batch are all added to this one
            // builder before QueryTable runs it, and that is how the batch's joins on #dpt and
            // #sty find what those calls set up. Here is how the receipt and send pairing works. A
            // receipt with setdepot_id A and depot_id B is written with lyxm_id = A and lyxm_id2 =
            // B, and lyxm and lydepot show A's code and name. The send MERGE groups its rows by
            // the same two ids, so it lands on that row and fills qxxm and shdepot with B's code
            // and name.
            SqlBuilderEntity sp = new SqlBuilderEntity(db);
            // DPT users get their store list from a different source than other users. Both
            // branches must fill #dpt, because the SQL below joins on it whichever branch ran.
            if (param.UserType == EnumUserType.DPT)
            {
                // Only EnumUserType.DPT takes this branch, and every other user type falls through
                // to AddPowerDepot. The store ids placed here decide what every section returns,
                // because each section joins #dpt on its own store column. Receipt and transfer
                // sections join on setdepot_id, retail sections on depot_id, and stock-record
                // sections on the record's depot_id. A store that appears only as the other party
                // of a transfer, in depot_id, does not have to be in #dpt for that row to appear.
                sp.AddDptUserDepot(param);
            }
            else
            {
                // If the store list ends up empty, every grouped section inserts nothing. The
                // retail, retail-difference and stock-count sections have no GROUP BY, so each of
                // them still inserts a single row whose sums are NULL, because SUM over zero rows
                // yields NULL. The final SELECT then returns just those three rows.
                sp.AddPowerDepot(param);
            }
            // This fills #sty, which limits every section of the report to the styles the user may
            // see. Without it the batch would fail wherever it joins #sty.
            sp.AddPowerStyle(param);
            // param.Data must be JSON that holds begdate and enddate. Those two keys are read only
            // when the query runs below, and they become @begdater and @enddater.
            DbObject dbobj = JsonHelper.JsonToDbObject(param.Data);
            // This batch depends on the #dpt (stores) and #sty (styles) temp tables, which the
            // calls above set up, so the Append must come after them. Every section inner-joins
            // both tables, so rows outside the user's stores or styles never reach the report.
            // {tablename} is placed straight into the SQL text, so it must be a valid table name
            // chosen by the caller, not user input. Each MERGE step looks for the row written by
            // the INSERT just before it, matching on lyxm_id, lyxm_id2 and the zkyw label of that
            // insert. Keep each receive INSERT ahead of its matching send MERGE. A send group with
            // no matching receive row becomes a new row that has only the outgoing columns. The
            // day_* columns compare against GETDATE(), so they mean the day the report is run, not
            // a day in the chosen range. Stock rows multiply nums by io_type, so the sign of
            // io_type decides whether a record adds to or takes from the balance.
            sp.Append($@"
--IF OBJECT_ID ( 'tempdb..{tablename}' ) <> 0
--  DROP TABLE {tablename}
--  ;

DECLARE
  @begdate datetime = @begdater
, @enddate datetime = @enddater
;

CREATE TABLE {tablename} (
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
  {tablename} ( zkyw, lyxm, lydepot, stage_up_nums, stage_up_sums )
  SELECT
              '期初库存' zkyw
            , depot.depotid lyxm
            , depot.s_name lydepot
            , SUM ( ISNULL ( vsr.io_type, 0 ) * ISNULL ( vsr.nums, 0 )) stage_up_nums
            , SUM ( ISNULL ( vsr.io_type, 0 ) * ISNULL ( vsr.nums, 0 ) * ISNULL ( vsr.j_price, 0 )) stage_up_sums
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
  {tablename} ( zkyw, lyxm, lydepot, day_up_nums, day_up_sums )
  SELECT
              '日初库存' zkyw
            , depot.depotid lyxm
            , depot.s_name lydepot
            , SUM ( ISNULL ( vsr.io_type, 0 ) * ISNULL ( vsr.nums, 0 )) day_up_nums
            , SUM ( ISNULL ( vsr.io_type, 0 ) * ISNULL ( vsr.nums, 0 ) * ISNULL ( vsr.j_price, 0 )) day_up_sums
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
  {tablename} (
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
                    END * ISNULL ( mainsub.j_price, 0 )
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
                    END * ISNULL ( mainsub.j_price, 0 )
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
                END * ISNULL ( mainsub.j_price, 0 )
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
MERGE INTO {tablename} AS ddd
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
                    END * ISNULL ( mainsub.j_price, 0 )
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
                    END * ISNULL ( mainsub.j_price, 0 )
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
  {tablename} (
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
                    END * ISNULL ( mainsub.j_price, 0 )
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
                    END * ISNULL ( mainsub.j_price, 0 )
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
                    END * ISNULL ( mainsub.j_price, 0 )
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
MERGE INTO {tablename} AS ddd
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
                    END * ISNULL ( mainsub.j_price, 0 )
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
                    END * ISNULL ( mainsub.j_price, 0 )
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
  {tablename} (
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
                    END * ISNULL ( mainsub.j_price, 0 )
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
                    END * ISNULL ( mainsub.j_price, 0 )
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
                    END * ISNULL ( mainsub.j_price, 0 )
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
MERGE INTO {tablename} AS ddd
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
                    END * ISNULL ( mainsub.j_price, 0 )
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
                    END * ISNULL ( mainsub.j_price, 0 )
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
  {tablename} ( zkyw, jkyw, day_dn_nums, day_dn_sums, stage_dn_nums, stage_dn_sums )
  SELECT
              '店铺零售' zkyw
            , '店铺零售' jkyw
            , SUM ( CASE WHEN CAST(main.sure_date AS DATE) = CAST(GETDATE () AS DATE) THEN ISNULL ( mainsub.nums, 0 ) ELSE 0 END ) day_dn_nums
            , SUM ( CASE
                      WHEN CAST(main.sure_date AS DATE) = CAST(GETDATE () AS DATE) THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END * ISNULL ( mainsub.j_price, 0 )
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
                    END * ISNULL ( mainsub.j_price, 0 )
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
  {tablename} ( zkyw, jkyw, day_dn_sums, stage_dn_sums )
  SELECT
              '零售折扣' zkyw
            , '零售折扣' jkyw
            , SUM ( CASE
                      WHEN CAST(main.sure_date AS DATE) = CAST(GETDATE () AS DATE) THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END * ( ISNULL ( mainsub.j_price, 0 ) - ISNULL ( mainsub.s_price, 0 ))
              ) day_dn_sums
            , SUM ( CASE
                      WHEN main.sure_date
                           BETWEEN @begdate AND @enddate THEN ISNULL ( mainsub.nums, 0 )
                      ELSE 0
                    END * ( ISNULL ( mainsub.j_price, 0 ) - ISNULL ( mainsub.s_price, 0 ))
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
  {tablename} ( zkyw, jkyw, stage_dn_nums, stage_dn_sums )
  SELECT
              '店铺盘点' zkyw
            , '店铺盘点' jkyw
            , SUM ( ISNULL ( main.nums, 0 )) stage_dn_nums
            , SUM ( ISNULL ( main.nums, 0 ) * ISNULL ( main.j_price, 0 )) stage_dn_sums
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
  {tablename} ( zkyw, jkyw, stage_dn_nums, stage_dn_sums )
  SELECT
              '期末库存' zkyw
            , '期末库存' jkyw
            , SUM ( ISNULL ( vsr.io_type, 0 ) * ISNULL ( vsr.nums, 0 )) stage_dn_nums
            , SUM ( ISNULL ( vsr.io_type, 0 ) * ISNULL ( vsr.nums, 0 ) * ISNULL ( vsr.j_price, 0 )) stage_dn_sums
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

SELECT  * FROM {tablename}
;
");
            // The end date is pushed to the last moment of that day so that every BETWEEN and <=
            // test in the batch covers the whole final day. The start date is sent as given, so a
            // bare date means midnight at its start. .997 is used instead of .999 because SQL
            // Server datetime stores time in steps of about 3 ms, and .999 would round up to
            // midnight of the next day and pull that day in. Both values are sent as strings, and
            // SQL converts them to datetime when it assigns @begdate and @enddate.
            return sp.QueryTable(new
            {
                begdater = dbobj.GetString("begdate"),
                enddater = dbobj.GetString("enddate") + " 23:59:59.997",
            });
        }

        /// <summary>
        /// 账号是不是就职于一家店铺
        /// </summary>
        /// <returns></returns>
        public bool IsOneDepot(DbReport db, CloudParamEntity param)
        {
            // Uses a fresh builder with no report table and no tablename, so this method can be
            // called on its own, apart from GetRepot. It adds only the store filter and never
            // calls AddPowerStyle, so the count depends on stores alone, whatever styles the user
            // may see. AddPowerDepot must run before the Append, because the SELECT reads #dpt.
            // The count comes back as a 64-bit value and is read with GetInt64 before being
            // compared to 1.
            SqlBuilderEntity sp = new SqlBuilderEntity(db);
            // The store list here always comes from AddPowerDepot, even for DPT users, unlike
            // GetRepot. That means the count can differ from the stores that GetRepot uses for the
            // same user.
            sp.AddPowerDepot(param);
            // COUNT(1) always returns exactly one row, even when #dpt is empty, so QueryItem
            // always has a num value to read.
            sp.Append(@"
SELECT  COUNT ( 1 ) num FROM #dpt
;
");
            // This is true only when #dpt holds exactly one store. Zero stores or more than one
            // both give false.
            return sp.QueryItem().GetInt64("num") == 1;
        }
    }
}
