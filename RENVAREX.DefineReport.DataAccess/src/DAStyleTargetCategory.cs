/*
 * Runs one long T-SQL script through SqlBuilderEntity that turns confirmed retail sales, monthly
 * category sales targets and stock records into one row per settlement party (b_merchant) and
 * target category, plus subtotal and total rows, and writes them into the table the builder names.
 * Both methods make the same calls in the same order: create the builder on the report database,
 * add the style and depot scope tables, append the script, execute it with the two filter dates,
 * and return TableName. Inside the script each stage reads the temp table made by the stage before
 * it, so the stages can't be freely reordered. GetStyleInfo2 runs a copy of the script with the
 * gross-margin steps left out.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// Builds the daily sales-tracking report for each settlement party and target category into a
    /// temp result table.
    /// </summary>
    public class DAStyleTargetCategory
    {
        /// <summary>
        /// Runs the full report script and returns the name of the table that holds the rows.
        /// </summary>
        public string GetStyleInfo(DbReport db, CloudParamEntity p)
		{
			// The script feeds #jschz into #jschzsub, then #jschz_mbtype, #jschz_mbtypesub and
			// finally #jschz_hz, which every later update writes to. The '总计' row is summed from
			// the '合计' rows, so it has to be inserted before the retail_hj updates that read it.
			// Example: a merchant category with 300 in daily settled sales, under a 'Z合计' of 1200,
			// gets retail_zb 0.25, which is output as percent text. zzday is
			// kc_lj_hcsums*queryday/style_ljretail_hcsums. queryday comes from datediff in days,
			// so the 1st to the 31st gives 30, and a stock plan cost of 6000 against a period plan
			// cost of 3000 then gives 60.
			SqlBuilderEntity s = new SqlBuilderEntity(db);
			// Must run before the script is appended, because the script filters on #sty.
			s.AddPowerStyle(p); 
			// Must run before the script is appended, because the script filters on #dpt.
			s.AddPowerDepot(p); 
			// The script reads #dpt and #sty but never creates them, so both tables must already
			// exist in the same batch. That is why the two Add calls come before this text.
			// Today's figures match sure_date against GETDATE() as yyyy-mm-dd text, so they ignore
			// the filter range. Period figures use @filter_begdate to @filter_enddate. The unit
			// prices are averaged per depot and clothing item, while the quantities are summed.
			// Blank st_mbtype is grouped under '未设置目标类别'.
			s.Append(@"
/*1052125 日销售跟踪报表*/
IF object_id ( 'tempdb.dbo.#jschz' ) <> 0
  DROP TABLE #jschz
  ;

SELECT
      depot_id
    , clothing_id
    , avg ( j_cost ) AS j_cost
    , avg ( j_price ) AS j_price
    , avg ( x_price ) AS x_price
    , avg ( s_price ) AS s_price
    , avg ( fcalcprice ) AS fcalcprice
    , sum ( oneday_nums ) AS oneday_nums
    , sum ( ljretail_nums ) AS ljretail_nums
INTO
      #jschz
FROM  (
  SELECT
              b.depot_id
            , a.clothing_id
            , a.j_cost
            , a.j_price
            , a.x_price
            , a.s_price
            , a.fcalcprice
            , a.nums AS oneday_nums
            , 0 AS ljretail_nums
  FROM
              u_retailsub a ( NOLOCK )
  INNER JOIN  u_retail b ( NOLOCK ) ON a.code = b.id
  INNER JOIN  dbo.b_clothing c ( NOLOCK ) ON a.clothing_id = c.id
  WHERE
              isnull ( b.sure, 0 ) >= 1
              AND convert ( varchar(10), b.sure_date, 126 ) = CONVERT ( varchar(10), GETDATE (), 126 )
              AND EXISTS ( SELECT 1 FROM #dpt t1 WHERE b.depot_id = t1.id )
              AND EXISTS ( SELECT 1 FROM #sty t2 WHERE c.style_id = t2.id )
  UNION ALL
  SELECT
              b.depot_id
            , a.clothing_id
            , a.j_cost
            , a.j_price
            , a.x_price
            , a.s_price
            , a.fcalcprice
            , 0 AS oneday_nums
            , a.nums AS ljretail_nums
  FROM
              u_retailsub a ( NOLOCK )
  INNER JOIN  u_retail b ( NOLOCK ) ON a.code = b.id
  INNER JOIN  dbo.b_clothing c ( NOLOCK ) ON a.clothing_id = c.id
  WHERE
              isnull ( b.sure, 0 ) >= 1
              AND b.sure_date
              BETWEEN @filter_begdate AND @filter_enddate
              AND EXISTS ( SELECT 1 FROM #dpt t1 WHERE b.depot_id = t1.id )
              AND EXISTS ( SELECT 1 FROM #sty t2 WHERE c.style_id = t2.id )
) bb
GROUP BY
      depot_id
    , clothing_id
;

IF object_id ( 'tempdb.dbo.#jschzsub' ) <> 0
  DROP TABLE #jschzsub
  ;

SELECT
            a.depot_id
          , a.clothing_id
          , ( CASE
                WHEN isnull ( c.st_mbtype, '' ) = '' THEN '未设置目标类别'
                WHEN isnull ( c.st_mbtype, '' ) != '' THEN c.st_mbtype
              END
            ) AS st_mbtype
          , a.j_cost
          , a.j_price
          , a.x_price
          , a.s_price
          , a.fcalcprice
          , a.oneday_nums
          , a.ljretail_nums
          , a.j_cost * a.oneday_nums AS dj_onday_jcsums
          --a.j_price*a.oneday_nums as dj_onday_jpsums,
          --a.x_price*a.oneday_nums as dj_onday_xpsums,
          , a.s_price * a.oneday_nums AS dj_onday_spsums
          , a.fcalcprice * a.oneday_nums AS dj_onday_fpsums
          , a.j_cost * a.ljretail_nums AS dj_ljretail_jcsums
          --a.j_price*a.ljretail_nums as dj_ljretail_jpsums,
          --a.x_price*a.ljretail_nums as dj_ljretail_xpsums,
          , a.s_price * a.ljretail_nums AS dj_ljretail_spsums
          , a.fcalcprice * a.ljretail_nums AS dj_ljretail_fpsums
          --c.j_cost as style_j_cost,
          --c.h_cost as style_h_cost,
          --c.j_price as style_j_price,
          --c.x_price as style_x_price,
          , c.j_cost * a.oneday_nums AS style_onday_jcsums
          , c.h_cost * a.oneday_nums AS style_onday_hcsums
          --c.j_price*a.oneday_nums as style_onday_jpsums,
          --c.x_price*a.oneday_nums as style_onday_xpsums,
          , c.j_cost * a.ljretail_nums AS style_ljretail_jcsums
          , c.h_cost * a.ljretail_nums AS style_ljretail_hcsums
          --c.j_price*a.ljretail_nums as style_ljretail_jpsums,
          --c.x_price*a.ljretail_nums as style_ljretail_xpsums
          , a.ljretail_nums * c.h_cost AS hsums
INTO
            #jschzsub
FROM
            #jschz a
INNER JOIN  dbo.b_clothing b ( NOLOCK ) ON a.clothing_id = b.id
INNER JOIN  dbo.b_style c ( NOLOCK ) ON b.style_id = c.id
;

IF object_id ( 'tempdb.dbo.#jschz_mbtype' ) <> 0
  DROP TABLE #jschz_mbtype
  ;

SELECT
            c.merchantid
          , c.s_name
          , a.st_mbtype
          , SUM ( oneday_nums ) AS oneday_nums                      --当天的销售数量
          , SUM ( dj_onday_jcsums ) AS dj_onday_jcsums              --当天的销售实际成本金额
          , SUM ( dj_onday_spsums ) AS dj_onday_spsums              --当天的销售结算价金额
          , SUM ( dj_onday_fpsums ) AS dj_onday_fpsums              --当天的销售实销价金额
          , SUM ( ljretail_nums ) AS ljretail_nums                  --时间段的销售数量
          , SUM ( dj_ljretail_jcsums ) AS dj_ljretail_jcsums        --时间段的销售实际成本金额
          , SUM ( dj_ljretail_spsums ) AS dj_ljretail_spsums        --时间段的销售结算价金额
          , SUM ( dj_ljretail_spsums ) AS dj_ljretail_fpsums        --时间段的销售实销价金额
          , SUM ( style_onday_hcsums ) AS style_onday_hcsums        --当天的款式计划成本金额
          , SUM ( style_onday_jcsums ) AS style_onday_jcsums        --当天的款式实际成本金额
          , SUM ( style_ljretail_jcsums ) AS style_ljretail_jcsums  --时间段的款式实际成本金额
          , SUM ( style_ljretail_hcsums ) AS style_ljretail_hcsums  --时间段的款式计划成本金额
          , SUM ( a.hsums ) AS hsums
INTO
            #jschz_mbtype
FROM
            #jschzsub a
INNER JOIN  dbo.b_depot b ( NOLOCK ) ON a.depot_id = b.id
INNER JOIN  dbo.b_merchant c ( NOLOCK ) ON b.parentid = c.id
GROUP BY
            c.merchantid
          , c.s_name
          , a.st_mbtype
;

--按单据结算金额和款式计划成本金额计算毛利
IF object_id ( 'tempdb.dbo.#jschz_mbtypesub' ) <> 0
  DROP TABLE #jschz_mbtypesub
  ;

SELECT
  merchantid
, s_name
, st_mbtype
, dj_onday_spsums
, style_onday_hcsums
, dj_onday_spsums - style_onday_hcsums AS oneday_mlsums
, dj_ljretail_spsums
, style_ljretail_hcsums
, dj_ljretail_spsums - style_ljretail_hcsums AS ljretail_mlsums
, dj_ljretail_spsums - hsums AS grosssums
INTO
  #jschz_mbtypesub
FROM
  #jschz_mbtype
ORDER BY
  merchantid
, st_mbtype
;

--生成合计数据
IF object_id ( 'tempdb.dbo.#jschz_hz' ) <> 0
  DROP TABLE #jschz_hz
  ;

SELECT
      merchantid
    , s_name
    , st_mbtype
    , dj_onday_spsums
    , style_onday_hcsums
    , oneday_mlsums
    , dj_ljretail_spsums
    , style_ljretail_hcsums
    , ljretail_mlsums
    , grosssums
    , CAST(0.00 AS numeric(18, 2)) AS retail_zb
    , CAST(0.000000 AS numeric(18, 6)) AS retail_hj
    , CAST(0 AS int) showorder
    , CAST(0.000000 AS numeric(18, 6)) AS saleretail_hj
    , CAST(0.00 AS numeric(18, 2)) AS saleretail_zb
    , CAST(0.00 AS numeric(18, 2)) AS dj_onedayml
    , CAST(0.00 AS numeric(18, 2)) AS zzday
    , CAST(0 AS int) AS kc_nums
    , CAST(0.000000 AS numeric(18, 6)) AS kc_lj_hcsums
    , CAST(0.000000 AS numeric(18, 6)) AS kc_lj_jcsums
    , CAST(0 AS int) AS queryday
    , CAST(0.000000 AS numeric(18, 6)) AS grossrate
INTO
      #jschz_hz
FROM  (
  SELECT
    merchantid
  , s_name
  , st_mbtype
  , dj_onday_spsums
  , style_onday_hcsums
  , oneday_mlsums
  , dj_ljretail_spsums
  , style_ljretail_hcsums
  , ljretail_mlsums
  , grosssums
  FROM
    #jschz_mbtypesub
  UNION ALL
  SELECT
    merchantid
  , s_name
  , 'Z合计' AS st_mbtype
  , sum ( dj_onday_spsums ) AS dj_onday_spsums
  , sum ( style_onday_hcsums ) AS style_onday_hcsums
  , sum ( oneday_mlsums ) AS oneday_mlsums
  , sum ( dj_ljretail_spsums ) AS dj_ljretail_spsums
  , sum ( style_ljretail_hcsums ) AS style_ljretail_hcsums
  , sum ( ljretail_mlsums ) AS ljretail_mlsums
  , sum ( grosssums ) AS grosssums
  FROM
    #jschz_mbtypesub
  GROUP BY
    merchantid
  , s_name
  UNION ALL
  SELECT
    '' AS merchantid
  , '合计' AS s_name
  , st_mbtype
  , sum ( dj_onday_spsums ) AS dj_onday_spsums
  , sum ( style_onday_hcsums ) AS style_onday_hcsums
  , sum ( oneday_mlsums ) AS oneday_mlsums
  , sum ( dj_ljretail_spsums ) AS dj_ljretail_spsums
  , sum ( style_ljretail_hcsums ) AS style_ljretail_hcsums
  , sum ( ljretail_mlsums ) AS ljretail_mlsums
  , sum ( grosssums ) AS grosssums
  FROM
    #jschz_mbtypesub
  GROUP BY
    st_mbtype
) aa
ORDER BY
      merchantid
    , s_name
    , st_mbtype
;

INSERT INTO
  #jschz_hz (
  merchantid
, s_name
, st_mbtype
, dj_onday_spsums
, style_onday_hcsums
, oneday_mlsums
, dj_ljretail_spsums
, style_ljretail_hcsums
, ljretail_mlsums
, retail_zb
, retail_hj
, grosssums
)
  SELECT
    '' AS merchantid
  , '' AS s_name
  , '总计' AS st_mbtype
  , sum ( dj_onday_spsums ) AS dj_onday_spsums
  , sum ( style_onday_hcsums ) AS style_onday_hcsums
  , sum ( oneday_mlsums ) AS oneday_mlsums
  , sum ( dj_ljretail_spsums ) AS dj_ljretail_spsums
  , sum ( style_ljretail_hcsums ) AS style_ljretail_hcsums
  , sum ( ljretail_mlsums ) AS ljretail_mlsums
  , sum ( retail_zb ) AS retail_zb
  , sum ( retail_hj ) AS retail_hj
  , sum ( grosssums ) AS grosssums
  FROM
    #jschz_hz
  WHERE
    s_name = '合计'
;

UPDATE
            a
SET
            a.retail_hj = b.dj_onday_spsums
FROM
            #jschz_hz a
INNER JOIN  #jschz_hz b ON a.merchantid = b.merchantid
                           AND a.s_name = b.s_name
WHERE
            b.st_mbtype = 'Z合计'
;

UPDATE
  a
SET
  a.retail_hj = ( SELECT  dj_onday_spsums FROM #jschz_hz WHERE st_mbtype = '总计' )
FROM
  #jschz_hz a
WHERE
  a.s_name = '合计'
;

UPDATE  #jschz_hz SET retail_hj = dj_onday_spsums WHERE st_mbtype = '总计'
;

UPDATE
  #jschz_hz
SET
  retail_zb = ( CASE
                  WHEN retail_hj != 0 THEN dj_onday_spsums / retail_hj
                  WHEN retail_hj = 0 THEN 0
                END
              )
;

UPDATE
          a
SET
          a.showorder = b.showorder
FROM
          #jschz_hz a
LEFT JOIN dbo.b_looksub b ( NOLOCK ) ON a.st_mbtype = b.name
WHERE
          b.code = '3010'
;

UPDATE
  a
SET
  a.showorder = ( SELECT  max ( showorder ) + 1 FROM dbo.b_looksub ( NOLOCK ) WHERE code = '3010' )
FROM
  #jschz_hz a
WHERE
  st_mbtype = '未设置目标类别'
;

UPDATE
  a
SET
  a.showorder = ( SELECT  max ( showorder ) + 2 FROM b_looksub ( NOLOCK ) WHERE code = '3010' )
FROM
  #jschz_hz a
WHERE
  st_mbtype = 'Z合计'
;

UPDATE
  a
SET
  a.showorder = ( SELECT  max ( showorder ) + 3 FROM b_looksub ( NOLOCK ) WHERE code = '3010' )
FROM
  #jschz_hz a
WHERE
  st_mbtype = '总计'
;

--取目标类别销售
IF object_id ( 'tempdb.dbo.#sale_mbtype' ) <> 0
  DROP TABLE #sale_mbtype
  ;

SELECT
            c.merchantid
          , c.s_name
          , a.st_mbtype
          , ( CASE
                WHEN a.set_month < 10 THEN cast(a.set_year AS varchar(10)) + '-0' + cast(a.set_month AS varchar(2))
                WHEN a.set_month >= 10 THEN cast(a.set_year AS varchar(10)) + '-' + cast(a.set_month AS varchar(2))
              END
            ) set_yeremonth
          , amt * 10000 AS amt
INTO
            #sale_mbtype
FROM
            dbo.s_depotsaleplan_mbtype a ( NOLOCK )
INNER JOIN  dbo.b_depot b ( NOLOCK ) ON a.depot_id = b.id
INNER JOIN  dbo.b_merchant c ( NOLOCK ) ON b.parentid = c.id
;

IF object_id ( 'tempdb.dbo.#sale_mbtypesub' ) <> 0
  DROP TABLE #sale_mbtypesub
  ;

SELECT
        merchantid
      , s_name
      , st_mbtype
      , SUM ( amt ) AS amt
INTO
        #sale_mbtypesub
FROM
        #sale_mbtype
WHERE
        set_yeremonth
BETWEEN CONVERT ( VARCHAR(7), @filter_begdate, 120 ) AND CONVERT ( VARCHAR(7), @filter_enddate, 120 )
GROUP BY
        merchantid
      , s_name
      , st_mbtype
;

--更新汇总表销售目标
UPDATE
            a
SET
            a.saleretail_hj = b.amt
FROM
            #jschz_hz a
INNER JOIN  #sale_mbtypesub b ON a.merchantid = b.merchantid
                                 AND a.s_name = b.s_name
                                 AND a.st_mbtype = b.st_mbtype
;

--更新合计销售目标
UPDATE
            a
SET
            a.saleretail_hj = b.saleretail_hj
FROM
            #jschz_hz a
INNER JOIN  (
  SELECT
    st_mbtype
  , SUM ( saleretail_hj ) AS saleretail_hj
  FROM
    #jschz_hz
  GROUP BY
    st_mbtype
) b ON a.st_mbtype = b.st_mbtype
WHERE
            a.s_name = '合计'
;

--更新总计销售目标
UPDATE
  a
SET
  a.saleretail_hj = ( SELECT  sum ( saleretail_hj ) FROM #jschz_hz WHERE s_name = '合计' )
FROM
  #jschz_hz a
WHERE
  st_mbtype = '总计'
;

UPDATE
  a
SET
  a.saleretail_zb = ( CASE
                        WHEN isnull ( saleretail_hj, 0 ) = 0 THEN 0
                        WHEN isnull ( saleretail_hj, 0 ) != 0 THEN dj_ljretail_spsums / saleretail_hj
                      END
                    )
, a.dj_onedayml = ( CASE
                      WHEN ISNULL ( dj_onday_spsums, 0 ) = 0 THEN 0
                      WHEN ISNULL ( dj_onday_spsums, 0 ) != 0 THEN oneday_mlsums / dj_onday_spsums
                    END
                  )
, a.grossrate = ( CASE
                    WHEN ISNULL ( dj_ljretail_spsums, 0 ) = 0 THEN 0
                    WHEN ISNULL ( dj_ljretail_spsums, 0 ) != 0 THEN grosssums / dj_ljretail_spsums
                  END
                )
FROM
  #jschz_hz a
;

--库存数据
IF object_id ( 'tempdb.dbo.#kc_jschz' ) <> 0
  DROP TABLE #kc_jschz
  ;

WITH
  sub
AS (
  SELECT
    a.depot_id
  , a.clothing_id
  , b.style_id
  , b.color_id
  , b.size_id
  , sum ( CASE WHEN a.sure_date < @filter_begdate THEN a.io_type * a.nums END ) AS qc_kc
  , sum ( CASE WHEN a.formtype = 1 AND a.sure_date >= @filter_begdate THEN a.nums END ) AS rk_nums
  , sum ( CASE
            WHEN a.formtype IN ( 7, 9 )
                 AND a.sure_date >= @filter_begdate THEN a.nums
          END
    ) AS move_sh_nums
  , sum ( CASE
            WHEN a.formtype IN ( 5 )
                 AND a.sure_date >= @filter_begdate THEN a.nums
          END
    ) AS sell_sh_nums
  , sum ( CASE
            WHEN a.formtype IN ( 11 )
                 AND a.sure_date >= @filter_begdate THEN a.nums
          END
    ) AS outindent_sh_nums
  , sum ( CASE
            WHEN a.formtype IN ( 6, 8 )
                 AND a.sure_date >= @filter_begdate THEN a.nums
          END
    ) AS move_fh_nums
  , sum ( CASE
            WHEN a.formtype IN ( 44 )
                 AND a.sure_date >= @filter_begdate THEN a.nums
          END
    ) AS sell_fh_nums
  , sum ( CASE
            WHEN a.formtype IN ( 10 )
                 AND a.sure_date >= @filter_begdate THEN a.nums
          END
    ) AS outindent_fh_nums
  , sum ( CASE
            WHEN a.formtype IN ( 12 )
                 AND a.sure_date >= @filter_begdate THEN a.nums
          END
    ) AS retail_nums
  , sum ( CASE
            WHEN a.formtype IN ( 2 )
                 AND a.sure_date >= @filter_begdate THEN a.nums
          END
    ) AS outdepot_nums
  , sum ( CASE
            WHEN a.formtype IN ( 13 )
                 AND a.sure_date >= @filter_begdate THEN a.nums
          END
    ) AS inventory_nums
  , cast(NULL AS int) AS zt_nums
  , sum ( a.io_type * a.nums ) AS qm_kc
  FROM
    dbo.b_stock_records a
  , dbo.b_clothing b ( NOLOCK )
  WHERE
    a.byjxc = 1
    AND a.clothing_id = b.id
    AND a.sure_date <= @filter_enddate
    AND EXISTS ( SELECT 1 FROM #dpt t1 WHERE a.depot_id = t1.id )
    AND EXISTS ( SELECT 1 FROM #sty t2 WHERE b.style_id = t2.id )
  GROUP BY
    a.depot_id
  , a.clothing_id
  , b.style_id
  , b.color_id
  , b.size_id
)
SELECT
  row_number () OVER ( ORDER BY c.styleid, d.colorid, e.showorder, e.sizeid ) AS xuhao
, c.styleid
, c.s_name AS style_name
, c.helpid
, d.colorid
, d.colorname AS color_name
, e.sizeid
, a.*
INTO
  #kc_jschz
FROM
  sub a
, dbo.b_style c ( NOLOCK )
, b_color d ( NOLOCK )
, b_size e ( NOLOCK )
WHERE
  a.style_id = c.id
  AND a.color_id = d.id
  AND a.size_id = e.id
;

IF object_id ( 'tempdb.dbo.#kc_jschzsub' ) <> 0
  DROP TABLE #kc_jschzsub
  ;

SELECT
            d.merchantid
          , d.s_name
          , ( CASE
                WHEN isnull ( sty.st_mbtype, '' ) = '' THEN '未设置目标类别'
                WHEN isnull ( sty.st_mbtype, '' ) != '' THEN sty.st_mbtype
              END
            ) AS st_mbtype
          , SUM ( a.qm_kc ) AS kc_nums
          , SUM ( isnull ( sty.j_cost, 0 ) * a.qm_kc ) AS kc_lj_jcsums
          , SUM ( isnull ( sty.h_cost, 0 ) * a.qm_kc ) AS kc_lj_hcsums
INTO
            #kc_jschzsub
FROM
            #kc_jschz a
INNER JOIN  dbo.b_clothing b ( NOLOCK ) ON a.clothing_id = b.id
INNER JOIN  dbo.b_style sty ( NOLOCK ) ON b.style_id = sty.id
INNER JOIN  dbo.b_depot c ( NOLOCK ) ON a.depot_id = c.id
INNER JOIN  dbo.b_merchant d ( NOLOCK ) ON c.parentid = d.id
GROUP BY
            d.merchantid
          , d.s_name
          , ( CASE
                WHEN isnull ( sty.st_mbtype, '' ) = '' THEN '未设置目标类别'
                WHEN isnull ( sty.st_mbtype, '' ) != '' THEN sty.st_mbtype
              END
            )
;

--汇总库存数据
--按结算方汇总修改
UPDATE
            a
SET
            a.kc_nums = b.kc_nums
          , a.kc_lj_jcsums = b.kc_lj_jcsums
          , a.kc_lj_hcsums = b.kc_lj_hcsums
FROM
            #jschz_hz a
INNER JOIN  #kc_jschzsub b ON a.merchantid = b.merchantid
                              AND a.s_name = b.s_name
                              AND a.st_mbtype = b.st_mbtype
;

--按合计汇总修改
UPDATE
            a
SET
            a.kc_nums = b.kc_nums
          , a.kc_lj_jcsums = b.kc_lj_jcsums
          , a.kc_lj_hcsums = b.kc_lj_hcsums
FROM
            #jschz_hz a
INNER JOIN  (
  SELECT
    st_mbtype
  , SUM ( kc_nums ) AS kc_nums
  , SUM ( kc_lj_jcsums ) AS kc_lj_jcsums
  , SUM ( kc_lj_hcsums ) AS kc_lj_hcsums
  FROM
    #kc_jschzsub
  GROUP BY
    st_mbtype
) b ON a.st_mbtype = b.st_mbtype
WHERE
            a.s_name = '合计'
;

--按总价汇总修改
UPDATE
  a
SET
  a.kc_nums = ( SELECT  sum ( kc_nums ) AS kc_nums FROM #jschz_hz WHERE s_name = '合计' )
, a.kc_lj_jcsums = ( SELECT sum ( kc_lj_jcsums ) AS kc_nums FROM #jschz_hz WHERE s_name = '合计' )
, a.kc_lj_hcsums = ( SELECT sum ( kc_lj_hcsums ) AS kc_nums FROM #jschz_hz WHERE s_name = '合计' )
FROM
  #jschz_hz a
WHERE
  a.st_mbtype = '总计'
;

--更新天数
UPDATE
  #jschz_hz
SET
  queryday = datediff ( DAY, @filter_begdate, @filter_enddate )
;

--计算周转天数
UPDATE
  #jschz_hz
SET
  zzday = ( CASE
              WHEN isnull ( style_ljretail_hcsums * queryday, 0 ) = 0 THEN 0
              WHEN isnull ( style_ljretail_hcsums * queryday, 0 ) != 0 THEN
                kc_lj_hcsums * queryday / style_ljretail_hcsums
            END
          )
;

--生成序号排列            
SELECT
  ROW_NUMBER () OVER ( ORDER BY merchantid, s_name, showorder ) AS xhao
, merchantid
, s_name
, st_mbtype
, cast(dj_onday_spsums AS numeric(18, 2)) AS dj_onday_spsums
, cast(cast(dj_onedayml AS numeric(18, 2)) * 100 AS varchar(20)) + '%' AS dj_onedayml
, cast(cast(retail_zb AS numeric(18, 2)) * 100 AS varchar(20)) + '%' AS retail_zb
, cast(saleretail_hj AS numeric(18, 2)) AS saleretail_hj
, cast(dj_ljretail_spsums AS numeric(18, 2)) AS dj_ljretail_spsums
, cast(cast(saleretail_zb AS numeric(18, 2)) * 100 AS varchar(20)) + '%' AS saleretail_zb
, zzday
, cast(grossrate AS numeric(18, 2)) grossrate
INTO @@temptable
FROM
  #jschz_hz
ORDER BY
  merchantid
, s_name
, showorder
;
");
			// Only the two filter dates are bound. Every other value in the script is fixed text.
			s.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });
			// The caller reads the report rows from the table named here.
			return s.TableName;
		}


        /// <summary>
        /// Same report as GetStyleInfo without the gross-margin columns. There is no hsums,
        /// grosssums or grossrate, the monthly targets are taken as stored without the 10000
        /// scaling, and the output has no grossrate column.
        /// </summary>
        public string GetStyleInfo2(DbReport db, CloudParamEntity p)
		{
			// Same builder flow as GetStyleInfo. A category row takes its showorder from the
			// b_looksub row with code '3010' and a matching name. The unset category, 'Z合计' and
			// '总计' get the largest such showorder plus 1, 2 and 3. Within one merchant this puts
			// them after every listed category in the final ROW_NUMBER over merchantid, s_name and
			// showorder. A category name with no b_looksub row keeps showorder 0.
			SqlBuilderEntity s = new SqlBuilderEntity(db);
			// The #sty scope limits both the retail lines and the b_stock_records rows through the
			// style_id of each clothing item. The target rows read from s_depotsaleplan_mbtype are
			// not checked against #sty, so targets for a category are summed whatever styles it
			// holds.
			s.AddPowerStyle(p);
			// The #dpt scope limits the retail headers and the stock records by depot_id. Targets
			// are not checked against #dpt; they are narrowed only by month. set_year and
			// set_month become 'yyyy-mm' text and are compared with the first seven characters of
			// each filter date, so partial months count in full. A filter from the 15th of March
			// to the 10th of April takes both the March and the April targets.
			s.AddPowerDepot(p);
			// Written through Sql.AppendLine, not Append. The script relies on #dpt and #sty being
			// defined by the earlier Add calls. The insert, update and showorder order matches
			// GetStyleInfo, and the same ordering rules apply.
			s.Sql.AppendLine(@"
/*1052125 日销售跟踪报表*/

if object_id('tempdb.dbo.#jschz')<>0 drop table #jschz;
select 
	    depot_id,clothing_id,avg(j_cost) as j_cost, 
		avg(j_price) as j_price ,avg(x_price) as x_price,avg(s_price) as s_price,avg(fcalcprice)as fcalcprice ,
		sum(oneday_nums) as oneday_nums,sum(ljretail_nums)as ljretail_nums
into   #jschz		
from (
select 
		b.depot_id,a.clothing_id,a.j_cost, 
		a.j_price,a.x_price,a.s_price,a.fcalcprice,a.nums as oneday_nums,0 as ljretail_nums
from	u_retailsub a (NOLOCK)
		inner join u_retail b (NOLOCK) on a.code=b.id
		inner join dbo.b_clothing c (NOLOCK) on a.clothing_id=c.id
where   isnull(b.sure,0)>=1 and convert(varchar(10),b.sure_date,126) =CONVERT(varchar(10),GETDATE(),126)
        and exists(select 1 from #dpt t1 where b.depot_id=t1.id)
		and exists(select 1 from #sty t2 where c.style_id=t2.id)
UNION ALL				
select 
		b.depot_id,a.clothing_id,a.j_cost, 
		a.j_price,a.x_price,a.s_price,a.fcalcprice,0 as oneday_nums,a.nums as ljretail_nums
from	u_retailsub a (NOLOCK)
		inner join u_retail b (NOLOCK) on a.code=b.id
		inner join dbo.b_clothing c (NOLOCK) on a.clothing_id=c.id
where   isnull(b.sure,0)>=1 and b.sure_date between @filter_begdate	 and @filter_enddate
        and exists(select 1 from #dpt t1 where b.depot_id=t1.id)
		and exists(select 1 from #sty t2 where c.style_id=t2.id)
) bb
group by depot_id,clothing_id

if object_id('tempdb.dbo.#jschzsub')<>0 drop table #jschzsub;                
select 
a.depot_id,a.clothing_id,
(case when isnull(c.st_mbtype,'')='' then '未设置目标类别'
       when isnull(c.st_mbtype,'')!='' then c.st_mbtype
   end 
   ) as st_mbtype,
a.j_cost,a.j_price,a.x_price,a.s_price,a.fcalcprice,a.oneday_nums,a.ljretail_nums,
a.j_cost*a.oneday_nums as  dj_onday_jcsums,
--a.j_price*a.oneday_nums as dj_onday_jpsums,
--a.x_price*a.oneday_nums as dj_onday_xpsums,
a.s_price*a.oneday_nums as dj_onday_spsums,
a.fcalcprice*a.oneday_nums as dj_onday_fpsums,
a.j_cost*a.ljretail_nums as  dj_ljretail_jcsums,
--a.j_price*a.ljretail_nums as dj_ljretail_jpsums,
--a.x_price*a.ljretail_nums as dj_ljretail_xpsums,
a.s_price*a.ljretail_nums as dj_ljretail_spsums,
a.fcalcprice*a.ljretail_nums as dj_ljretail_fpsums,
--c.j_cost as style_j_cost,
--c.h_cost as style_h_cost,
--c.j_price as style_j_price,
--c.x_price as style_x_price,
c.j_cost*a.oneday_nums as  style_onday_jcsums,
c.h_cost*a.oneday_nums as style_onday_hcsums,
--c.j_price*a.oneday_nums as style_onday_jpsums,
--c.x_price*a.oneday_nums as style_onday_xpsums,
c.j_cost*a.ljretail_nums as  style_ljretail_jcsums,
c.h_cost*a.ljretail_nums as style_ljretail_hcsums
--c.j_price*a.ljretail_nums as style_ljretail_jpsums,
--c.x_price*a.ljretail_nums as style_ljretail_xpsums
into #jschzsub
from  #jschz a 
inner join dbo.b_clothing b (NOLOCK) on a.clothing_id=b.id
inner join dbo.b_style c (NOLOCK) on b.style_id=c.id

if object_id('tempdb.dbo.#jschz_mbtype')<>0 drop table #jschz_mbtype;                

select c.merchantid,c.s_name,a.st_mbtype,
SUM(oneday_nums)as oneday_nums,                           --当天的销售数量
SUM(dj_onday_jcsums) as dj_onday_jcsums,			      --当天的销售实际成本金额
SUM(dj_onday_spsums) as dj_onday_spsums,				  --当天的销售结算价金额
SUM(dj_onday_fpsums) as dj_onday_fpsums,				  --当天的销售实销价金额

SUM(ljretail_nums) as ljretail_nums,					  --时间段的销售数量
SUM(dj_ljretail_jcsums) as dj_ljretail_jcsums,			  --时间段的销售实际成本金额
SUM(dj_ljretail_spsums) as dj_ljretail_spsums,			  --时间段的销售结算价金额
SUM(dj_ljretail_spsums) as dj_ljretail_fpsums,			  --时间段的销售实销价金额

SUM(style_onday_hcsums)as style_onday_hcsums,		      --当天的款式计划成本金额
SUM(style_onday_jcsums)as style_onday_jcsums,			  --当天的款式实际成本金额
SUM(style_ljretail_jcsums)as style_ljretail_jcsums,		  --时间段的款式实际成本金额
SUM(style_ljretail_hcsums)as style_ljretail_hcsums		  --时间段的款式计划成本金额
into #jschz_mbtype
from #jschzsub a 
inner join dbo.b_depot b (NOLOCK) on a.depot_id=b.id
inner join dbo.b_merchant c (NOLOCK) on b.parentid=c.id
group by c.merchantid,c.s_name,a.st_mbtype

--按单据结算金额和款式计划成本金额计算毛利
if object_id('tempdb.dbo.#jschz_mbtypesub')<>0 drop table #jschz_mbtypesub;                

select 
merchantid,s_name,st_mbtype,
dj_onday_spsums,style_onday_hcsums,dj_onday_spsums-style_onday_hcsums as oneday_mlsums,
dj_ljretail_spsums,style_ljretail_hcsums ,dj_ljretail_spsums-style_ljretail_hcsums as ljretail_mlsums
into #jschz_mbtypesub
from #jschz_mbtype 
order by merchantid,st_mbtype

--生成合计数据
if object_id('tempdb.dbo.#jschz_hz')<>0 drop table #jschz_hz;                

select 
merchantid,s_name,st_mbtype,dj_onday_spsums ,style_onday_hcsums,oneday_mlsums,
dj_ljretail_spsums,style_ljretail_hcsums ,ljretail_mlsums,
CAST(0.00 as numeric(18,2))as retail_zb,CAST(0.000000 as numeric(18,6))as retail_hj,
CAST(0 as int )showorder,CAST(0.000000 as numeric(18,6))as saleretail_hj,
CAST(0.00 as numeric(18,2))as saleretail_zb,CAST(0.00 as numeric(18,2))as dj_onedayml,
CAST(0.00 as numeric(18,2))as zzday,
CAST(0  as int )as kc_nums,
CAST(0.000000 as numeric(18,6))as kc_lj_hcsums,
CAST(0.000000 as numeric(18,6))as kc_lj_jcsums,
CAST(0  as int )as queryday
into #jschz_hz
from (
select 
merchantid,s_name,st_mbtype,dj_onday_spsums ,style_onday_hcsums,oneday_mlsums,
dj_ljretail_spsums,style_ljretail_hcsums ,ljretail_mlsums
from #jschz_mbtypesub 
UNION ALL
select 
merchantid,s_name,'Z合计'as st_mbtype,
sum(dj_onday_spsums)as dj_onday_spsums ,
sum(style_onday_hcsums) as style_onday_hcsums,
sum(oneday_mlsums) as oneday_mlsums,
sum(dj_ljretail_spsums) as dj_ljretail_spsums,
sum(style_ljretail_hcsums) as style_ljretail_hcsums,
sum(ljretail_mlsums) as ljretail_mlsums
from #jschz_mbtypesub 
group by merchantid,s_name
UNION ALL
select 
'' as merchantid,'合计' as s_name,st_mbtype,
sum(dj_onday_spsums)as dj_onday_spsums ,
sum(style_onday_hcsums) as style_onday_hcsums,
sum(oneday_mlsums) as oneday_mlsums,
sum(dj_ljretail_spsums) as dj_ljretail_spsums,
sum(style_ljretail_hcsums) as style_ljretail_hcsums,
sum(ljretail_mlsums) as ljretail_mlsums
from #jschz_mbtypesub 
group by st_mbtype
)aa
order by merchantid,s_name,st_mbtype


insert into #jschz_hz
(
merchantid,s_name,st_mbtype,dj_onday_spsums ,style_onday_hcsums,oneday_mlsums,
dj_ljretail_spsums,style_ljretail_hcsums ,ljretail_mlsums,retail_zb,retail_hj
)
select  '' as merchantid,'' as s_name,'总计'as st_mbtype,
sum(dj_onday_spsums)as dj_onday_spsums ,
sum(style_onday_hcsums) as style_onday_hcsums,
sum(oneday_mlsums) as oneday_mlsums,
sum(dj_ljretail_spsums) as dj_ljretail_spsums,
sum(style_ljretail_hcsums) as style_ljretail_hcsums,
sum(ljretail_mlsums) as ljretail_mlsums,
sum(retail_zb) as retail_zb,
sum(retail_hj) as retail_hj
from #jschz_hz 
where s_name='合计'

update a
set a.retail_hj=b.dj_onday_spsums
from #jschz_hz a inner join #jschz_hz b on a.merchantid=b.merchantid and a.s_name=b.s_name 
where b.st_mbtype='Z合计'


update a
set a.retail_hj=(select dj_onday_spsums from #jschz_hz where  st_mbtype='总计')
from #jschz_hz a 
where  a.s_name='合计'

update #jschz_hz set retail_hj =dj_onday_spsums where st_mbtype ='总计'

update #jschz_hz 
set retail_zb=  (case  when retail_hj!=0 then dj_onday_spsums/retail_hj
                       when retail_hj=0  then 0
                       end )
update a
set a.showorder=b.showorder
from #jschz_hz a 
left join dbo.b_looksub b (NOLOCK) on a.st_mbtype=b.name
where b.code='3010'


update a
set a.showorder=(select max(showorder)+1 from dbo.b_looksub (NOLOCK) where code='3010')
from #jschz_hz a where st_mbtype='未设置目标类别'

update a
set a.showorder=(select max(showorder)+2 from b_looksub (NOLOCK) where code='3010')
from #jschz_hz a where st_mbtype='Z合计'

update a
set a.showorder=(select max(showorder)+3 from b_looksub (NOLOCK) where code='3010')
from #jschz_hz a where st_mbtype='总计'



 --取目标类别销售
if object_id('tempdb.dbo.#sale_mbtype')<>0 drop table #sale_mbtype;  
select c.merchantid,c.s_name,a.st_mbtype,
(case when a.set_month <10 then cast(a.set_year as varchar(10))+'-0'+cast(a.set_month as varchar(2))
      when a.set_month >=10 then cast(a.set_year as varchar(10))+'-'+cast (a.set_month as varchar(2))
end
) set_yeremonth,amt
into #sale_mbtype
from dbo.s_depotsaleplan_mbtype a (NOLOCK) inner join dbo.b_depot b (NOLOCK) on a.depot_id=b.id
inner join dbo.b_merchant c (NOLOCK) on b.parentid=c.id

if object_id('tempdb.dbo.#sale_mbtypesub')<>0 drop table #sale_mbtypesub;  
select merchantid,s_name,st_mbtype,SUM(amt)as amt
into #sale_mbtypesub
from #sale_mbtype
WHERE set_yeremonth between CONVERT(VARCHAR(7),@filter_begdate,120) and CONVERT(VARCHAR(7),@filter_enddate,120)
group by merchantid,s_name ,st_mbtype


--更新汇总表销售目标  select * from #sale_mbtypesub
update a
set a.saleretail_hj=b.amt
from #jschz_hz a 
inner join #sale_mbtypesub b
on a.merchantid=b.merchantid and a.s_name=b.s_name and a.st_mbtype=b.st_mbtype

--更新合计销售目标
update a
set a.saleretail_hj=b.saleretail_hj
from #jschz_hz a inner join (select st_mbtype,SUM(saleretail_hj) as saleretail_hj from #jschz_hz group by st_mbtype) b
on a.st_mbtype=b.st_mbtype 
where a.s_name='合计'

--更新总计销售目标
update a
set a.saleretail_hj=(select sum(saleretail_hj) from #jschz_hz where s_name='合计')
from #jschz_hz a where st_mbtype='总计'

update a
set a.saleretail_zb=(case when isnull(saleretail_hj,0)=0 then 0 when isnull(saleretail_hj,0)!=0 then dj_ljretail_spsums/saleretail_hj end),
a.dj_onedayml=(case when ISNULL(dj_onday_spsums,0)=0 then 0 when ISNULL(dj_onday_spsums,0)!=0 then oneday_mlsums/dj_onday_spsums end)
from #jschz_hz a

--库存数据
if object_id('tempdb.dbo.#kc_jschz')<>0 drop table #kc_jschz;
with sub as
(
	select a.depot_id,a.clothing_id,b.style_id,b.color_id,b.size_id,
		sum(case when a.sure_date < @filter_begdate then a.io_type*a.nums end) as qc_kc,
		sum(case when a.formtype=1 and a.sure_date >=@filter_begdate then a.nums end) as rk_nums,
		sum(case when a.formtype in(7,9) and a.sure_date >=@filter_begdate then a.nums end) as move_sh_nums,
		sum(case when a.formtype in(5) and a.sure_date >=@filter_begdate then a.nums end) as sell_sh_nums,
		sum(case when a.formtype in(11) and a.sure_date >=@filter_begdate then a.nums end) as outindent_sh_nums,
		sum(case when a.formtype in(6,8) and a.sure_date >=@filter_begdate then a.nums end) as move_fh_nums,
		sum(case when a.formtype in(44) and a.sure_date >=@filter_begdate then a.nums end) as sell_fh_nums,
		sum(case when a.formtype in(10) and a.sure_date >=@filter_begdate then a.nums end) as outindent_fh_nums,
		sum(case when a.formtype in(12) and a.sure_date >=@filter_begdate then a.nums end) as retail_nums,
		sum(case when a.formtype in(2) and a.sure_date >=@filter_begdate then a.nums end) as outdepot_nums,
		sum(case when a.formtype in(13) and a.sure_date >=@filter_begdate then a.nums end) as inventory_nums,
		cast(null as int) as zt_nums,
		sum(a.io_type*a.nums) as qm_kc	
	from dbo.b_stock_records a,dbo.b_clothing b (NOLOCK)
	where a.byjxc=1 and a.clothing_id=b.id
		and a.sure_date<=@filter_enddate
		and exists(select 1 from #dpt t1 where a.depot_id=t1.id)
		and exists(select 1 from #sty t2 where b.style_id=t2.id)
	group by a.depot_id,a.clothing_id,b.style_id,b.color_id,b.size_id
	)			
select 
	row_number()over(order by c.styleid,d.colorid,e.showorder,e.sizeid) as xuhao,
	c.styleid,c.s_name as style_name,c.helpid,
    d.colorid,d.colorname as color_name,e.sizeid,	
    a.*	
into #kc_jschz
from sub a,dbo.b_style c (NOLOCK),b_color d (NOLOCK),b_size e (NOLOCK)
where a.style_id=c.id and a.color_id=d.id and a.size_id=e.id;

if object_id('tempdb.dbo.#kc_jschzsub')<>0 drop table #kc_jschzsub;
select d.merchantid,d.s_name,
(case when isnull(sty.st_mbtype,'')='' then '未设置目标类别'
       when isnull(sty.st_mbtype,'')!='' then sty.st_mbtype
   end 
   ) as st_mbtype,   
SUM(a.qm_kc) as kc_nums,SUM(isnull(sty.j_cost,0)*a.qm_kc) as kc_lj_jcsums,
SUM(isnull(sty.h_cost,0)*a.qm_kc) as kc_lj_hcsums
into #kc_jschzsub
from #kc_jschz a 
inner join dbo.b_clothing b (NOLOCK) on a.clothing_id=b.id
inner join dbo.b_style sty (NOLOCK) on b.style_id=sty.id
inner join dbo.b_depot c (NOLOCK) on a.depot_id=c.id
inner join dbo.b_merchant d (NOLOCK) on c.parentid=d.id
group by d.merchantid,d.s_name,(case when isnull(sty.st_mbtype,'')='' then '未设置目标类别' when isnull(sty.st_mbtype,'')!='' then sty.st_mbtype end)


--汇总库存数据
--按结算方汇总修改
update a 
set  a.kc_nums=b.kc_nums,a.kc_lj_jcsums=b.kc_lj_jcsums,a.kc_lj_hcsums=b.kc_lj_hcsums
from #jschz_hz a 
inner join #kc_jschzsub b on a.merchantid=b.merchantid and a.s_name=b.s_name and a.st_mbtype=b.st_mbtype

--按合计汇总修改
update a 
set  a.kc_nums=b.kc_nums,a.kc_lj_jcsums=b.kc_lj_jcsums,a.kc_lj_hcsums=b.kc_lj_hcsums
from #jschz_hz a 
inner join ( select st_mbtype,SUM(kc_nums)as kc_nums, SUM(kc_lj_jcsums)as kc_lj_jcsums,SUM(kc_lj_hcsums)as kc_lj_hcsums from #kc_jschzsub group by st_mbtype )b 
on  a.st_mbtype=b.st_mbtype
where a.s_name='合计'

--按总价汇总修改
update a 
set  a.kc_nums=(select sum(kc_nums) as kc_nums from #jschz_hz where  s_name='合计'),
	 a.kc_lj_jcsums=(select sum(kc_lj_jcsums) as kc_nums from #jschz_hz where  s_name='合计'),
	 a.kc_lj_hcsums=(select sum(kc_lj_hcsums) as kc_nums from #jschz_hz where  s_name='合计')	 
from #jschz_hz a
where a.st_mbtype='总计'


--更新天数
update #jschz_hz set queryday= datediff(day, @filter_begdate,@filter_enddate); 

--计算周转天数

update #jschz_hz set zzday=
(case when isnull(style_ljretail_hcsums*queryday,0)=0 then 0
      when isnull(style_ljretail_hcsums*queryday,0)!=0 then kc_lj_hcsums*queryday/style_ljretail_hcsums
 end 
)

--生成序号排列            
select 
ROW_NUMBER()OVER(ORDER BY merchantid,s_name,showorder) AS xhao, 
merchantid,s_name ,st_mbtype,
cast(dj_onday_spsums as numeric(18,2)) as dj_onday_spsums, cast(cast(dj_onedayml as numeric(18,2))*100  as varchar(20))+'%'as dj_onedayml ,
cast(cast(retail_zb as numeric(18,2))*100 as varchar(20))+'%'as retail_zb,
cast(saleretail_hj as numeric(18,2)) as saleretail_hj,
cast(dj_ljretail_spsums as numeric(18,2)) as dj_ljretail_spsums,
cast(cast(saleretail_zb as numeric(18,2))*100 as varchar(20))+'%'as saleretail_zb,
zzday
INTO @@temptable
from #jschz_hz                 
order by merchantid,s_name,showorder");
			// Binds the same two filter dates as GetStyleInfo.
			s.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });
			// The caller reads the report rows from the table named here.
			return s.TableName;
		}
	}
}
