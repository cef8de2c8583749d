/*
 * Builds the sales-plan completion analysis from a series of SQL Server batches run through
 * SqlBuilderEntity. A caller first creates the working table with CreateSalePlanFinishAnalysis. It
 * then runs one of two query methods against that table. The yearly one reads filter_begdate and
 * filter_enddate. The day-plan one reads xs_begdate and xs_enddate, plus the month slices that
 * GetMonth returns for those dates. Both query methods take their key columns, grouping and match
 * conditions from GetSalePlanFinishAnalysisSqlSplicing, so rows are keyed by settlement party or
 * by store. Each query method ends by selecting formatted rows INTO @@temptable and returns the
 * builder's TableName.
 */
using System.Data;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// Report data access for the sales-plan completion analysis. Rows are grouped either by
    /// settlement party or by store, as chosen by GetSalePlanFinishAnalysisSqlSplicing. Each report
    /// method first fills a working table and then updates it in place, so the order of the
    /// statements inside each method matters.
    /// </summary>
    public class DASalePlanFinishAnalysisReport
    {
        public DbArray GetMonth(DbReport db, CloudParamEntity param, string tablename)
        {
            // The first row starts at @begdate itself, middle rows cover whole months, and the
            // last row stops at @enddate. When both dates fall in the same month, @months is 0, so
            // only the first branch runs and that row ends at the month's last tick rather than at
            // @enddate. When the end date is before the begin date, @months is negative, the loop
            // never runs, and no rows come back.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // DATEADD(ms, -3, first day of next month) gives the last value a DATETIME can hold in
            // a month, because DATETIME ticks in steps of about 3.33 ms. Any later value would
            // round to midnight of the next month. The months column keeps only the month number
            // (1-12), not the year. That number later becomes part of column names such as
            // m3_this_sale_plan, so each month number must appear only once in the range. The
            // working table is dropped first if it already exists, so calling this twice on one
            // connection does not fail on CREATE.
            sql.Append(string.Format(@"
SET DATEFIRST 1
;
DECLARE
    @begdate DATETIME = @begdater
  , @enddate DATETIME = @enddater
  , @months INT = 0
  , @t INT = 0
;
SELECT
    @months = datediff(MONTH, @begdate, @enddate)
;
IF OBJECT_ID('tempdb..{0}') <> 0
    DROP TABLE {1}
    ;
CREATE TABLE {2}
(
    id BIGINT IDENTITY
  , begdate DATETIME
  , enddate DATETIME
  , months varchar(20)
)
;
WHILE (@t <= @months)
    BEGIN
        IF (@t = 0)
            BEGIN
                INSERT INTO {3}
                (
                    begdate
                  , enddate
                  , months
                )
                VALUES
                (@begdate, DATEADD(ms,-3,DATEADD(mm, DATEDIFF(m,0,@begdate)+1, 0)),DATEPART(MONTH,@begdate))
                ;
            END
            ;
        ELSE IF (@t <= @months - 1)
                 BEGIN
                     INSERT INTO {4}
                     (
                         begdate
                       , enddate
                       , months
                     )
                     VALUES
                     (DATEADD(mm, DATEDIFF(mm,0,DATEADD(MONTH,@t,@begdate)), 0), DATEADD(ms,-3,DATEADD(mm, DATEDIFF(m,0,DATEADD(MONTH,@t,@begdate))+1, 0)),DATEPART(MONTH,DATEADD(mm, DATEDIFF(mm,0,DATEADD(MONTH,@t,@begdate)), 0)))
                     ;
                 END
                 ;
        ELSE
                 BEGIN
                     INSERT INTO {5}
                     (
                         begdate
                       , enddate
                       , months
                     )
                     VALUES
                     (DATEADD(mm, DATEDIFF(mm,0,@enddate), 0),@enddate,DATEPART(MONTH,@enddate))
                     ;
                 END
                 ;
        SET @t = @t + 1
        ;
    END
    ;
SELECT
    *
FROM {6}
ORDER BY id
;
", tablename, tablename, tablename, tablename, tablename, tablename, tablename));
            // The dates are passed as parameters. Only the table name is put into the SQL text.
            return sql.Query(new { begdater = param.Get("xs_begdate").Value, enddater = param.Get("xs_enddate").Value });
        }

        /// <summary>
        /// 创建销售计划完成分析临时表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="tablename"></param>
        public void CreateSalePlanFinishAnalysis(DbReport db, CloudParamEntity param, string tablename)
        {
            // Creates the working table that the report queries fill. It has one row per group.
            // There are whole-period plan, amount and rate columns for this period and the same
            // period last year, the same set repeated for months 1-12, and a year-on-year rate
            // difference per month. It must run before either GetSalePlanFinishAnalysisQuery
            // method, because those methods only INSERT into and UPDATE this table. Every value
            // column is nullable, so a column that no later statement writes stays NULL.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // The same builder also receives the store-permission setup from param. It is called
            // before the table SQL is appended, matching the order used in the query methods.
            sql.AddPowerDepot(param);
            // decimal(18, 6) keeps six decimal places. This lets rates such as 0.123456 survive
            // until the final SELECT rounds them to two places.
            sql.Append(string.Format(@"
CREATE TABLE {0} (
  id bigint IDENTITY(1, 1) PRIMARY KEY
, merchanto_code varchar(200)
, merchanto_name varchar(200)
, depot_code varchar(200)
, depot_name varchar(200)
, same_sale_plan decimal(18, 6)                 --同期销售计划
, same_js_completion_amount decimal(18, 6)      --同期结算额
, same_sx_completion_amount decimal(18, 6)      --同期实销额
, same_js_completion_rate decimal(18, 6)        --同期结算率
, same_sx_completion_rate decimal(18, 6)        --同期实销率
, this_sale_plan decimal(18, 6)                 --本期销售计划
, this_js_completion_amount decimal(18, 6)      --本期结算额
, this_sx_completion_amount decimal(18, 6)      --本期实销额
, this_js_completion_rate decimal(18, 6)        --本期结算率
, this_sx_completion_rate decimal(18, 6)        --本期实销率
, m1_this_sale_plan decimal(18, 6)              --1月份本期销售计划
, m1_same_sale_plan decimal(18, 6)              --1月份同期销售计划
, m1_js_completion_amount decimal(18, 6)        --1月份本期结算额完成量
, m1_sx_completion_amount decimal(18, 6)        --1月份本期实销额完成量
, m1_js_completion_rate decimal(18, 6)          --1月份本期结算额完成率
, m1_sx_completion_rate decimal(18, 6)          --1月份本期实销额完成率
, m1_js_same_completion_amount decimal(18, 6)   --1月份同期结算额完成量
, m1_sx_same_completion_amount decimal(18, 6)   --1月份同期实销额完成量
, m1_js_same_completion_rate decimal(18, 6)     --1月份同期结算额完成率
, m1_sx_same_completion_rate decimal(18, 6)     --1月份同期实销额完成率
, m2_this_sale_plan decimal(18, 6)              --2月份本期销售计划
, m2_same_sale_plan decimal(18, 6)              --2月份同期销售计划
, m2_js_completion_amount decimal(18, 6)        --2月份本期结算额完成量
, m2_sx_completion_amount decimal(18, 6)        --2月份本期实销额完成量
, m2_js_completion_rate decimal(18, 6)          --2月份本期结算额完成率
, m2_sx_completion_rate decimal(18, 6)          --2月份本期实销额完成率
, m2_js_same_completion_amount decimal(18, 6)   --2月份同期结算额完成量
, m2_sx_same_completion_amount decimal(18, 6)   --2月份同期实销额完成量
, m2_js_same_completion_rate decimal(18, 6)     --2月份同期结算额完成率
, m2_sx_same_completion_rate decimal(18, 6)     --2月份同期实销额完成率
, m3_this_sale_plan decimal(18, 6)              --3月份本期销售计划
, m3_same_sale_plan decimal(18, 6)              --3月份同期销售计划
, m3_js_completion_amount decimal(18, 6)        --3月份本期结算额完成量
, m3_sx_completion_amount decimal(18, 6)        --3月份本期实销额完成量
, m3_js_completion_rate decimal(18, 6)          --3月份本期结算额完成率
, m3_sx_completion_rate decimal(18, 6)          --3月份本期实销额完成率
, m3_js_same_completion_amount decimal(18, 6)   --3月份同期结算额完成量
, m3_sx_same_completion_amount decimal(18, 6)   --3月份同期实销额完成量
, m3_js_same_completion_rate decimal(18, 6)     --3月份同期结算额完成率
, m3_sx_same_completion_rate decimal(18, 6)     --3月份同期实销额完成率
, m4_this_sale_plan decimal(18, 6)              --4月份本期销售计划
, m4_same_sale_plan decimal(18, 6)              --4月份同期销售计划
, m4_js_completion_amount decimal(18, 6)        --4月份本期结算额完成量
, m4_sx_completion_amount decimal(18, 6)        --4月份本期实销额完成量
, m4_js_completion_rate decimal(18, 6)          --4月份本期结算额完成率
, m4_sx_completion_rate decimal(18, 6)          --4月份本期实销额完成率
, m4_js_same_completion_amount decimal(18, 6)   --4月份同期结算额完成量
, m4_sx_same_completion_amount decimal(18, 6)   --4月份同期实销额完成量
, m4_js_same_completion_rate decimal(18, 6)     --4月份同期结算额完成率
, m4_sx_same_completion_rate decimal(18, 6)     --4月份同期实销额完成率
, m5_this_sale_plan decimal(18, 6)              --5月份本期销售计划
, m5_same_sale_plan decimal(18, 6)              --5月份同期销售计划
, m5_js_completion_amount decimal(18, 6)        --5月份本期结算额完成量
, m5_sx_completion_amount decimal(18, 6)        --5月份本期实销额完成量
, m5_js_completion_rate decimal(18, 6)          --5月份本期结算额完成率
, m5_sx_completion_rate decimal(18, 6)          --5月份本期实销额完成率
, m5_js_same_completion_amount decimal(18, 6)   --5月份同期结算额完成量
, m5_sx_same_completion_amount decimal(18, 6)   --5月份同期实销额完成量
, m5_js_same_completion_rate decimal(18, 6)     --5月份同期结算额完成率
, m5_sx_same_completion_rate decimal(18, 6)     --5月份同期实销额完成率
, m6_this_sale_plan decimal(18, 6)              --6月份本期销售计划
, m6_same_sale_plan decimal(18, 6)              --6月份同期销售计划
, m6_js_completion_amount decimal(18, 6)        --6月份本期结算额完成量
, m6_sx_completion_amount decimal(18, 6)        --6月份本期实销额完成量
, m6_js_completion_rate decimal(18, 6)          --6月份本期结算额完成率
, m6_sx_completion_rate decimal(18, 6)          --6月份本期实销额完成率
, m6_js_same_completion_amount decimal(18, 6)   --6月份同期结算额完成量
, m6_sx_same_completion_amount decimal(18, 6)   --6月份同期实销额完成量
, m6_js_same_completion_rate decimal(18, 6)     --6月份同期结算额完成率
, m6_sx_same_completion_rate decimal(18, 6)     --6月份同期实销额完成率
, m7_this_sale_plan decimal(18, 6)              --7月份本期销售计划
, m7_same_sale_plan decimal(18, 6)              --7月份同期销售计划
, m7_js_completion_amount decimal(18, 6)        --7月份本期结算额完成量
, m7_sx_completion_amount decimal(18, 6)        --7月份本期实销额完成量
, m7_js_completion_rate decimal(18, 6)          --7月份本期结算额完成率
, m7_sx_completion_rate decimal(18, 6)          --7月份本期实销额完成率
, m7_js_same_completion_amount decimal(18, 6)   --7月份同期结算额完成量
, m7_sx_same_completion_amount decimal(18, 6)   --7月份同期实销额完成量
, m7_js_same_completion_rate decimal(18, 6)     --7月份同期结算额完成率
, m7_sx_same_completion_rate decimal(18, 6)     --7月份同期实销额完成率
, m8_this_sale_plan decimal(18, 6)              --8月份本期销售计划
, m8_same_sale_plan decimal(18, 6)              --8月份同期销售计划
, m8_js_completion_amount decimal(18, 6)        --8月份本期结算额完成量
, m8_sx_completion_amount decimal(18, 6)        --8月份本期实销额完成量
, m8_js_completion_rate decimal(18, 6)          --8月份本期结算额完成率
, m8_sx_completion_rate decimal(18, 6)          --8月份本期实销额完成率
, m8_js_same_completion_amount decimal(18, 6)   --8月份同期结算额完成量
, m8_sx_same_completion_amount decimal(18, 6)   --8月份同期实销额完成量
, m8_js_same_completion_rate decimal(18, 6)     --8月份同期结算额完成率
, m8_sx_same_completion_rate decimal(18, 6)     --8月份同期实销额完成率
, m9_this_sale_plan decimal(18, 6)              --9月份本期销售计划
, m9_same_sale_plan decimal(18, 6)              --9月份同期销售计划
, m9_js_completion_amount decimal(18, 6)        --9月份本期结算额完成量
, m9_sx_completion_amount decimal(18, 6)        --9月份本期实销额完成量
, m9_js_completion_rate decimal(18, 6)          --9月份本期结算额完成率
, m9_sx_completion_rate decimal(18, 6)          --9月份本期实销额完成率
, m9_js_same_completion_amount decimal(18, 6)   --9月份同期结算额完成量
, m9_sx_same_completion_amount decimal(18, 6)   --9月份同期实销额完成量
, m9_js_same_completion_rate decimal(18, 6)     --9月份同期结算额完成率
, m9_sx_same_completion_rate decimal(18, 6)     --9月份同期实销额完成率
, m10_this_sale_plan decimal(18, 6)             --10月份本期销售计划
, m10_same_sale_plan decimal(18, 6)             --10月份同期销售计划
, m10_js_completion_amount decimal(18, 6)       --10月份本期结算额完成量
, m10_sx_completion_amount decimal(18, 6)       --10月份本期实销额完成量
, m10_js_completion_rate decimal(18, 6)         --10月份本期结算额完成率
, m10_sx_completion_rate decimal(18, 6)         --10月份本期实销额完成率
, m10_js_same_completion_amount decimal(18, 6)  --10月份同期结算额完成量
, m10_sx_same_completion_amount decimal(18, 6)  --10月份同期实销额完成量
, m10_js_same_completion_rate decimal(18, 6)    --10月份同期结算额完成率
, m10_sx_same_completion_rate decimal(18, 6)    --10月份同期实销额完成率
, m11_this_sale_plan decimal(18, 6)             --11月份本期销售计划
, m11_same_sale_plan decimal(18, 6)             --11月份同期销售计划
, m11_js_completion_amount decimal(18, 6)       --11月份本期结算额完成量
, m11_sx_completion_amount decimal(18, 6)       --11月份本期实销额完成量
, m11_js_completion_rate decimal(18, 6)         --11月份本期结算额完成率
, m11_sx_completion_rate decimal(18, 6)         --11月份本期实销额完成率
, m11_js_same_completion_amount decimal(18, 6)  --11月份同期结算额完成量
, m11_sx_same_completion_amount decimal(18, 6)  --11月份同期实销额完成量
, m11_js_same_completion_rate decimal(18, 6)    --11月份同期结算额完成率
, m11_sx_same_completion_rate decimal(18, 6)    --11月份同期实销额完成率
, m12_this_sale_plan decimal(18, 6)             --12月份本期销售计划
, m12_same_sale_plan decimal(18, 6)             --12月份同期销售计划
, m12_js_completion_amount decimal(18, 6)       --12月份本期结算额完成量
, m12_sx_completion_amount decimal(18, 6)       --12月份本期实销额完成量
, m12_js_completion_rate decimal(18, 6)         --12月份本期结算额完成率
, m12_sx_completion_rate decimal(18, 6)         --12月份本期实销额完成率
, m12_js_same_completion_amount decimal(18, 6)  --12月份同期结算额完成量
, m12_sx_same_completion_amount decimal(18, 6)  --12月份同期实销额完成量
, m12_js_same_completion_rate decimal(18, 6)    --12月份同期结算额完成率
, m12_sx_same_completion_rate decimal(18, 6)    --12月份同期实销额完成率
, m1_js_yearonyear_diff decimal(18, 6)
, m1_sx_yearonyear_diff decimal(18, 6)
, m2_js_yearonyear_diff decimal(18, 6)
, m2_sx_yearonyear_diff decimal(18, 6)
, m3_js_yearonyear_diff decimal(18, 6)
, m3_sx_yearonyear_diff decimal(18, 6)
, m4_js_yearonyear_diff decimal(18, 6)
, m4_sx_yearonyear_diff decimal(18, 6)
, m5_js_yearonyear_diff decimal(18, 6)
, m5_sx_yearonyear_diff decimal(18, 6)
, m6_js_yearonyear_diff decimal(18, 6)
, m6_sx_yearonyear_diff decimal(18, 6)
, m7_js_yearonyear_diff decimal(18, 6)
, m7_sx_yearonyear_diff decimal(18, 6)
, m8_js_yearonyear_diff decimal(18, 6)
, m8_sx_yearonyear_diff decimal(18, 6)
, m9_js_yearonyear_diff decimal(18, 6)
, m9_sx_yearonyear_diff decimal(18, 6)
, m10_js_yearonyear_diff decimal(18, 6)
, m10_sx_yearonyear_diff decimal(18, 6)
, m11_js_yearonyear_diff decimal(18, 6)
, m11_sx_yearonyear_diff decimal(18, 6)
, m12_js_yearonyear_diff decimal(18, 6)
, m12_sx_yearonyear_diff decimal(18, 6)
);
", tablename));
            // No parameters are needed; only the table name is formatted into the text.
            sql.Execute(null);
        }

        /// <summary>
        /// 获取销售计划完成分析sql
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetSalePlanFinishAnalysisQuery(DbReport db, CloudParamEntity param, string tablename)
        {
            // Yearly version of the report. Plans come from s_depotsaleplan, one row per store and
            // year, with a yearly total m_year_all and monthly columns m1..m12. Sales come from
            // u_retail. All statements run as one batch: insert this year's plan, add last year's
            // plan, add this year's sales and rates, then last year's sales, rates and
            // differences, and finally SELECT the formatted result INTO @@temptable. The working
            // table must already exist (see CreateSalePlanFinishAnalysis).
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // Every statement below filters stores through EXISTS on #dpt, so the permission SQL
            // must come first in the batch.
            sql.AddPowerDepot(param);
            // This INSERT is the only statement that creates rows. A group (settlement party or
            // store) that has no plan row for the year of @filter_begdate gets no row, and so its
            // sales never appear in the report. The later UPDATEs find rows by the "where" key,
            // which matches on both code and name.
            sql.Append(string.Format(@"
----写入本期木表计划及月计划&基础数据
INSERT
  {0} (
  {1}
, this_sale_plan
, m1_this_sale_plan
, m2_this_sale_plan
, m3_this_sale_plan
, m4_this_sale_plan
, m5_this_sale_plan
, m6_this_sale_plan
, m7_this_sale_plan
, m8_this_sale_plan
, m9_this_sale_plan
, m10_this_sale_plan
, m11_this_sale_plan
, m12_this_sale_plan
)
  SELECT
              {2}
            , SUM ( ISNULL ( saleplan.m_year_all, 0 ))
            , SUM ( ISNULL ( saleplan.m1, 0 )) m1_this_sale_plan
            , SUM ( ISNULL ( saleplan.m2, 0 )) m2_this_sale_plan
            , SUM ( ISNULL ( saleplan.m3, 0 )) m3_this_sale_plan
            , SUM ( ISNULL ( saleplan.m4, 0 )) m4_this_sale_plan
            , SUM ( ISNULL ( saleplan.m5, 0 )) m5_this_sale_plan
            , SUM ( ISNULL ( saleplan.m6, 0 )) m6_this_sale_plan
            , SUM ( ISNULL ( saleplan.m7, 0 )) m7_this_sale_plan
            , SUM ( ISNULL ( saleplan.m8, 0 )) m8_this_sale_plan
            , SUM ( ISNULL ( saleplan.m9, 0 )) m9_this_sale_plan
            , SUM ( ISNULL ( saleplan.m10, 0 )) m10_this_sale_plan
            , SUM ( ISNULL ( saleplan.m11, 0 )) m11_this_sale_plan
            , SUM ( ISNULL ( saleplan.m12, 0 )) m12_this_sale_plan
  FROM   b_merchant merchanto (NOLOCK)
  INNER JOIN  b_depot depot (NOLOCK) ON depot.parentid = merchanto.id
  LEFT JOIN   s_depotsaleplan saleplan (NOLOCK) ON saleplan.depot_id = depot.id
  WHERE saleplan.set_year = DATEPART ( YEAR, @filter_begdate )
              AND EXISTS ( SELECT 1 FROM #dpt dpt WHERE dpt.id = depot.id )
  GROUP BY
              {3}
  ORDER BY
              {4}
;
", tablename, GetSalePlanFinishAnalysisSqlSplicing(param, tablename).GetString("insert"), GetSalePlanFinishAnalysisSqlSplicing(param, tablename).GetString("filter"), GetSalePlanFinishAnalysisSqlSplicing(param, tablename).GetString("groupby"), GetSalePlanFinishAnalysisSqlSplicing(param, tablename).GetString("orderby")));
            // Last year's plan fills the same_* plan columns. Its year is the year of
            // @filter_enddate; the this-period INSERT above uses the year of @filter_begdate.
            // Groups that have no plan for that year keep NULL in these columns.
            sql.AppendLine(string.Format(@"
----更新同期目标计划
UPDATE
      {0}
SET
      same_sale_plan = main.same_sale_plan
    , m1_same_sale_plan = main.m1_same_sale_plan
    , m2_same_sale_plan = main.m2_same_sale_plan
    , m3_same_sale_plan = main.m3_same_sale_plan
    , m4_same_sale_plan = main.m4_same_sale_plan
    , m5_same_sale_plan = main.m5_same_sale_plan
    , m6_same_sale_plan = main.m6_same_sale_plan
    , m7_same_sale_plan = main.m7_same_sale_plan
    , m8_same_sale_plan = main.m8_same_sale_plan
    , m9_same_sale_plan = main.m9_same_sale_plan
    , m10_same_sale_plan = main.m10_same_sale_plan
    , m11_same_sale_plan = main.m11_same_sale_plan
    , m12_same_sale_plan = main.m12_same_sale_plan
FROM  (
  SELECT
              {1}
            , SUM ( ISNULL ( saleplan.m_year_all, 0 )) same_sale_plan
            , SUM ( ISNULL ( saleplan.m1, 0 )) m1_same_sale_plan
            , SUM ( ISNULL ( saleplan.m2, 0 )) m2_same_sale_plan
            , SUM ( ISNULL ( saleplan.m3, 0 )) m3_same_sale_plan
            , SUM ( ISNULL ( saleplan.m4, 0 )) m4_same_sale_plan
            , SUM ( ISNULL ( saleplan.m5, 0 )) m5_same_sale_plan
            , SUM ( ISNULL ( saleplan.m6, 0 )) m6_same_sale_plan
            , SUM ( ISNULL ( saleplan.m7, 0 )) m7_same_sale_plan
            , SUM ( ISNULL ( saleplan.m8, 0 )) m8_same_sale_plan
            , SUM ( ISNULL ( saleplan.m9, 0 )) m9_same_sale_plan
            , SUM ( ISNULL ( saleplan.m10, 0 )) m10_same_sale_plan
            , SUM ( ISNULL ( saleplan.m11, 0 )) m11_same_sale_plan
            , SUM ( ISNULL ( saleplan.m12, 0 )) m12_same_sale_plan
  FROM    b_merchant merchanto (NOLOCK)
  INNER JOIN b_depot depot (NOLOCK) ON depot.parentid = merchanto.id
  LEFT JOIN s_depotsaleplan saleplan (NOLOCK) ON saleplan.depot_id = depot.id
  WHERE saleplan.set_year = DATEPART ( YEAR, @filter_enddate )
        AND EXISTS(SELECT 1 FROM #dpt dpt WHERE dpt.id = depot.id )
  GROUP BY {2}
) main
WHERE {3};
", tablename, GetSalePlanFinishAnalysisSqlSplicing(param, tablename).GetString("filter"), GetSalePlanFinishAnalysisSqlSplicing(param, tablename).GetString("groupby"), GetSalePlanFinishAnalysisSqlSplicing(param, tablename).GetString("where")));
            // Writes this period's settled amount (spsums) and actual sales (fcalcsums) in total
            // and per month, along with the rates. A rate is amount / plan / 10000, and it is 0
            // when the plan is NULL or 0, which avoids a divide-by-zero error. Example: spsums
            // 50000 against this_sale_plan 10 gives 50000 / 10 / 10000 = 0.5, shown later as
            // "50.00%". The month is taken from set_date, so only sales in the year of
            // @filter_begdate are counted. A group that has no retail rows is absent from the
            // INNER JOIN result, so its amounts and rates stay NULL.
            sql.AppendLine(string.Format(@"
----更新本期完成量&率
UPDATE
      {0}
SET
      this_js_completion_amount = main.this_js_completion_amount
    , this_js_completion_rate = CASE
                                  WHEN ISNULL ( {1}.this_sale_plan, 0 ) = 0 THEN 0
                                  ELSE
                                    main.this_js_completion_amount / {2}.this_sale_plan / 10000
                                END
    , this_sx_completion_amount = main.this_sx_completion_amount
    , this_sx_completion_rate = CASE
                                  WHEN ISNULL ( {3}.this_sale_plan, 0 ) = 0 THEN 0
                                  ELSE
                                    main.this_sx_completion_amount / {4}.this_sale_plan / 10000
                                END
    , m1_js_completion_amount = main.m1_js_completion_amount
    , m1_js_completion_rate = CASE
                                WHEN ISNULL ( {5}.m1_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m1_js_completion_amount / {6}.m1_this_sale_plan / 10000
                              END
    , m1_sx_completion_amount = main.m1_sx_completion_amount
    , m1_sx_completion_rate = CASE
                                WHEN ISNULL ( {7}.m1_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m1_sx_completion_amount / {8}.m1_this_sale_plan / 10000
                              END
    , m2_js_completion_amount = main.m2_js_completion_amount
    , m2_js_completion_rate = CASE
                                WHEN ISNULL ( {9}.m2_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m2_js_completion_amount / {10}.m2_this_sale_plan / 10000
                              END
    , m2_sx_completion_amount = main.m2_sx_completion_amount
    , m2_sx_completion_rate = CASE
                                WHEN ISNULL ( {11}.m2_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m2_sx_completion_amount / {12}.m2_this_sale_plan / 10000
                              END
    , m3_js_completion_amount = main.m3_js_completion_amount
    , m3_js_completion_rate = CASE
                                WHEN ISNULL ( {13}.m3_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m3_js_completion_amount / {14}.m3_this_sale_plan / 10000
                              END
    , m3_sx_completion_amount = main.m3_sx_completion_amount
    , m3_sx_completion_rate = CASE
                                WHEN ISNULL ( {15}.m3_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m3_sx_completion_amount / {16}.m3_this_sale_plan / 10000
                              END
    , m4_js_completion_amount = main.m4_js_completion_amount
    , m4_js_completion_rate = CASE
                                WHEN ISNULL ( {17}.m4_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m4_js_completion_amount / {18}.m4_this_sale_plan / 10000
                              END
    , m4_sx_completion_amount = main.m4_sx_completion_amount
    , m4_sx_completion_rate = CASE
                                WHEN ISNULL ( {19}.m4_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m4_sx_completion_amount / {20}.m4_this_sale_plan / 10000
                              END
    , m5_js_completion_amount = main.m5_js_completion_amount
    , m5_js_completion_rate = CASE
                                WHEN ISNULL ( {21}.m5_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m5_js_completion_amount / {22}.m5_this_sale_plan / 10000
                              END
    , m5_sx_completion_amount = main.m5_sx_completion_amount
    , m5_sx_completion_rate = CASE
                                WHEN ISNULL ( {23}.m5_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m5_sx_completion_amount / {24}.m5_this_sale_plan / 10000
                              END
    , m6_js_completion_amount = main.m6_js_completion_amount
    , m6_js_completion_rate = CASE
                                WHEN ISNULL ( {25}.m6_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m6_js_completion_amount / {26}.m6_this_sale_plan / 10000
                              END
    , m6_sx_completion_amount = main.m6_sx_completion_amount
    , m6_sx_completion_rate = CASE
                                WHEN ISNULL ( {27}.m6_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m6_sx_completion_amount / {28}.m6_this_sale_plan / 10000
                              END
    , m7_js_completion_amount = main.m7_js_completion_amount
    , m7_js_completion_rate = CASE
                                WHEN ISNULL ( {29}.m7_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m7_js_completion_amount / {30}.m7_this_sale_plan / 10000
                              END
    , m7_sx_completion_amount = main.m7_sx_completion_amount
    , m7_sx_completion_rate = CASE
                                WHEN ISNULL ( {31}.m7_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m7_sx_completion_amount / {32}.m7_this_sale_plan / 10000
                              END
    , m8_js_completion_amount = main.m8_js_completion_amount
    , m8_js_completion_rate = CASE
                                WHEN ISNULL ( {33}.m8_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m8_js_completion_amount / {34}.m8_this_sale_plan / 10000
                              END
    , m8_sx_completion_amount = main.m8_sx_completion_amount
    , m8_sx_completion_rate = CASE
                                WHEN ISNULL ( {35}.m8_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m8_sx_completion_amount / {36}.m8_this_sale_plan / 10000
                              END
    , m9_js_completion_amount = main.m9_js_completion_amount
    , m9_js_completion_rate = CASE
                                WHEN ISNULL ( {37}.m9_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m9_js_completion_amount / {38}.m9_this_sale_plan / 10000
                              END
    , m9_sx_completion_amount = main.m9_sx_completion_amount
    , m9_sx_completion_rate = CASE
                                WHEN ISNULL ( {39}.m9_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m9_sx_completion_amount / {40}.m9_this_sale_plan / 10000
                              END
    , m10_js_completion_amount = main.m10_js_completion_amount
    , m10_js_completion_rate = CASE
                                 WHEN ISNULL ( {41}.m10_this_sale_plan, 0 ) = 0 THEN 0
                                 ELSE
                                   main.m10_js_completion_amount / {42}.m10_this_sale_plan
                                   / 10000
                               END
    , m10_sx_completion_amount = main.m10_sx_completion_amount
    , m10_sx_completion_rate = CASE
                                 WHEN ISNULL ( {43}.m10_this_sale_plan, 0 ) = 0 THEN 0
                                 ELSE
                                   main.m10_sx_completion_amount / {44}.m10_this_sale_plan
                                   / 10000
                               END
    , m11_js_completion_amount = main.m11_js_completion_amount
    , m11_js_completion_rate = CASE
                                 WHEN ISNULL ( {45}.m11_this_sale_plan, 0 ) = 0 THEN 0
                                 ELSE
                                   main.m11_js_completion_amount / {46}.m11_this_sale_plan
                                   / 10000
                               END
    , m11_sx_completion_amount = main.m11_sx_completion_amount
    , m11_sx_completion_rate = CASE
                                 WHEN ISNULL ( {47}.m11_this_sale_plan, 0 ) = 0 THEN 0
                                 ELSE
                                   main.m11_sx_completion_amount / {48}.m11_this_sale_plan
                                   / 10000
                               END
    , m12_js_completion_amount = main.m12_js_completion_amount
    , m12_js_completion_rate = CASE
                                 WHEN ISNULL ( {49}.m12_this_sale_plan, 0 ) = 0 THEN 0
                                 ELSE
                                   main.m12_js_completion_amount / {50}.m12_this_sale_plan
                                   / 10000
                               END
    , m12_sx_completion_amount = main.m12_sx_completion_amount
    , m12_sx_completion_rate = CASE
                                 WHEN ISNULL ( {51}.m12_this_sale_plan, 0 ) = 0 THEN 0
                                 ELSE
                                   main.m12_sx_completion_amount / {52}.m12_this_sale_plan
                                   / 10000
                               END
FROM  (
  SELECT
              {53}
            , SUM ( ISNULL ( retail.spsums, 0 )) this_js_completion_amount
            , SUM ( ISNULL ( retail.fcalcsums, 0 )) this_sx_completion_amount
            ---1
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 1 THEN ISNULL ( retail.spsums, 0 )
                      ELSE 0
                    END
              ) m1_js_completion_amount
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 1 THEN ISNULL ( retail.fcalcsums, 0 )
                      ELSE 0
                    END
              ) m1_sx_completion_amount
            ---2
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 2 THEN ISNULL ( retail.spsums, 0 )
                      ELSE 0
                    END
              ) m2_js_completion_amount
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 2 THEN ISNULL ( retail.fcalcsums, 0 )
                      ELSE 0
                    END
              ) m2_sx_completion_amount
            ---3
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 3 THEN ISNULL ( retail.spsums, 0 )
                      ELSE 0
                    END
              ) m3_js_completion_amount
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 3 THEN ISNULL ( retail.fcalcsums, 0 )
                      ELSE 0
                    END
              ) m3_sx_completion_amount
            ---4
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 4 THEN ISNULL ( retail.spsums, 0 )
                      ELSE 0
                    END
              ) m4_js_completion_amount
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 4 THEN ISNULL ( retail.fcalcsums, 0 )
                      ELSE 0
                    END
              ) m4_sx_completion_amount
            ---5
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 5 THEN ISNULL ( retail.spsums, 0 )
                      ELSE 0
                    END
              ) m5_js_completion_amount
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 5 THEN ISNULL ( retail.fcalcsums, 0 )
                      ELSE 0
                    END
              ) m5_sx_completion_amount
            ---6
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 6 THEN ISNULL ( retail.spsums, 0 )
                      ELSE 0
                    END
              ) m6_js_completion_amount
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 6 THEN ISNULL ( retail.fcalcsums, 0 )
                      ELSE 0
                    END
              ) m6_sx_completion_amount
            ---7
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 7 THEN ISNULL ( retail.spsums, 0 )
                      ELSE 0
                    END
              ) m7_js_completion_amount
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 7 THEN ISNULL ( retail.fcalcsums, 0 )
                      ELSE 0
                    END
              ) m7_sx_completion_amount
            ---8
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 8 THEN ISNULL ( retail.spsums, 0 )
                      ELSE 0
                    END
              ) m8_js_completion_amount
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 8 THEN ISNULL ( retail.fcalcsums, 0 )
                      ELSE 0
                    END
              ) m8_sx_completion_amount
            ---9
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 9 THEN ISNULL ( retail.spsums, 0 )
                      ELSE 0
                    END
              ) m9_js_completion_amount
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 9 THEN ISNULL ( retail.fcalcsums, 0 )
                      ELSE 0
                    END
              ) m9_sx_completion_amount
            ---10
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 10 THEN ISNULL ( retail.spsums, 0 )
                      ELSE 0
                    END
              ) m10_js_completion_amount
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 10 THEN ISNULL ( retail.fcalcsums, 0 )
                      ELSE 0
                    END
              ) m10_sx_completion_amount
            ---11
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 11 THEN ISNULL ( retail.spsums, 0 )
                      ELSE 0
                    END
              ) m11_js_completion_amount
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 11 THEN ISNULL ( retail.fcalcsums, 0 )
                      ELSE 0
                    END
              ) m11_sx_completion_amount
            ---12
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 12 THEN ISNULL ( retail.spsums, 0 )
                      ELSE 0
                    END
              ) m12_js_completion_amount
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 12 THEN ISNULL ( retail.fcalcsums, 0 )
                      ELSE 0
                    END
              ) m12_sx_completion_amount
  FROM b_merchant merchanto (NOLOCK)
  INNER JOIN b_depot depot (NOLOCK) ON depot.parentid = merchanto.id
  INNER JOIN u_retail retail (NOLOCK) ON retail.depot_id = depot.id
  WHERE datepart ( YEAR, retail.set_date ) = DATEPART ( YEAR, @filter_begdate )
              AND EXISTS ( SELECT 1 FROM #dpt dpt WHERE dpt.id = depot.id )
  GROUP BY {54}
) main
WHERE {55};
", tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, GetSalePlanFinishAnalysisSqlSplicing(param, tablename).GetString("filter"), GetSalePlanFinishAnalysisSqlSplicing(param, tablename).GetString("groupby"), GetSalePlanFinishAnalysisSqlSplicing(param, tablename).GetString("where")));
            // Must run after the this-period update above, because the year-on-year differences
            // read spfca.m*_completion_rate from the working table. Last year's sales are taken
            // from the year of @filter_enddate. Their rates use the same_* plans and the same
            // /10000 scaling and zero guard. Each monthly difference is this rate minus last
            // year's rate. Example: 0.50 - 0.42 = 0.08, shown later as "8.00%". The inner join to
            // the working table (spfca) means that only groups which already have a row and which
            // had sales last year get updated. All other groups keep NULL in the same-period and
            // difference columns.
            sql.AppendLine(string.Format(@"
----更新同期完成量&率&差异
UPDATE
      {0}
SET
      same_js_completion_amount = main.same_js_completion_amount
    , same_js_completion_rate = main.same_js_completion_rate
    , same_sx_completion_amount = main.same_sx_completion_amount
    , same_sx_completion_rate = main.same_sx_completion_rate
    , m1_js_same_completion_amount = main.m1_js_same_completion_amount
    , m1_js_same_completion_rate = main.m1_js_same_completion_rate
    , m1_sx_same_completion_amount = main.m1_sx_same_completion_amount
    , m1_sx_same_completion_rate = main.m1_sx_same_completion_rate
    , m2_js_same_completion_amount = main.m2_js_same_completion_amount
    , m2_js_same_completion_rate = main.m2_js_same_completion_rate
    , m2_sx_same_completion_amount = main.m2_sx_same_completion_amount
    , m2_sx_same_completion_rate = main.m2_sx_same_completion_rate
    , m3_js_same_completion_amount = main.m3_js_same_completion_amount
    , m3_js_same_completion_rate = main.m3_js_same_completion_rate
    , m3_sx_same_completion_amount = main.m3_sx_same_completion_amount
    , m3_sx_same_completion_rate = main.m3_sx_same_completion_rate
    , m4_js_same_completion_amount = main.m4_js_same_completion_amount
    , m4_js_same_completion_rate = main.m4_js_same_completion_rate
    , m4_sx_same_completion_amount = main.m4_sx_same_completion_amount
    , m4_sx_same_completion_rate = main.m4_sx_same_completion_rate
    , m5_js_same_completion_amount = main.m5_js_same_completion_amount
    , m5_js_same_completion_rate = main.m5_js_same_completion_rate
    , m5_sx_same_completion_amount = main.m5_sx_same_completion_amount
    , m5_sx_same_completion_rate = main.m5_sx_same_completion_rate
    , m6_js_same_completion_amount = main.m6_js_same_completion_amount
    , m6_js_same_completion_rate = main.m6_js_same_completion_rate
    , m6_sx_same_completion_amount = main.m6_sx_same_completion_amount
    , m6_sx_same_completion_rate = main.m6_sx_same_completion_rate
    , m7_js_same_completion_amount = main.m7_js_same_completion_amount
    , m7_js_same_completion_rate = main.m7_js_same_completion_rate
    , m7_sx_same_completion_amount = main.m7_sx_same_completion_amount
    , m7_sx_same_completion_rate = main.m7_sx_same_completion_rate
    , m8_js_same_completion_amount = main.m8_js_same_completion_amount
    , m8_js_same_completion_rate = main.m8_js_same_completion_rate
    , m8_sx_same_completion_amount = main.m8_sx_same_completion_amount
    , m8_sx_same_completion_rate = main.m8_sx_same_completion_rate
    , m9_js_same_completion_amount = main.m9_js_same_completion_amount
    , m9_js_same_completion_rate = main.m9_js_same_completion_rate
    , m9_sx_same_completion_amount = main.m9_sx_same_completion_amount
    , m9_sx_same_completion_rate = main.m9_sx_same_completion_rate
    , m10_js_same_completion_amount = main.m10_js_same_completion_amount
    , m10_js_same_completion_rate = main.m10_js_same_completion_rate
    , m10_sx_same_completion_amount = main.m10_sx_same_completion_amount
    , m10_sx_same_completion_rate = main.m10_sx_same_completion_rate
    , m11_js_same_completion_amount = main.m11_js_same_completion_amount
    , m11_js_same_completion_rate = main.m11_js_same_completion_rate
    , m11_sx_same_completion_amount = main.m11_sx_same_completion_amount
    , m11_sx_same_completion_rate = main.m11_sx_same_completion_rate
    , m12_js_same_completion_amount = main.m12_js_same_completion_amount
    , m12_js_same_completion_rate = main.m12_js_same_completion_rate
    , m12_sx_same_completion_amount = main.m12_sx_same_completion_amount
    , m12_sx_same_completion_rate = main.m12_sx_same_completion_rate
    , m1_js_yearonyear_diff = main.m1_js_completion_rate - main.m1_js_same_completion_rate
    , m1_sx_yearonyear_diff = main.m1_sx_completion_rate - main.m1_sx_same_completion_rate
    , m2_js_yearonyear_diff = main.m2_js_completion_rate - main.m2_js_same_completion_rate
    , m2_sx_yearonyear_diff = main.m2_sx_completion_rate - main.m2_sx_same_completion_rate
    , m3_js_yearonyear_diff = main.m3_js_completion_rate - main.m3_js_same_completion_rate
    , m3_sx_yearonyear_diff = main.m3_sx_completion_rate - main.m3_sx_same_completion_rate
    , m4_js_yearonyear_diff = main.m4_js_completion_rate - main.m4_js_same_completion_rate
    , m4_sx_yearonyear_diff = main.m4_sx_completion_rate - main.m4_sx_same_completion_rate
    , m5_js_yearonyear_diff = main.m5_js_completion_rate - main.m5_js_same_completion_rate
    , m5_sx_yearonyear_diff = main.m5_sx_completion_rate - main.m5_sx_same_completion_rate
    , m6_js_yearonyear_diff = main.m6_js_completion_rate - main.m6_js_same_completion_rate
    , m6_sx_yearonyear_diff = main.m6_sx_completion_rate - main.m6_sx_same_completion_rate
    , m7_js_yearonyear_diff = main.m7_js_completion_rate - main.m7_js_same_completion_rate
    , m7_sx_yearonyear_diff = main.m7_sx_completion_rate - main.m7_sx_same_completion_rate
    , m8_js_yearonyear_diff = main.m8_js_completion_rate - main.m8_js_same_completion_rate
    , m8_sx_yearonyear_diff = main.m8_sx_completion_rate - main.m8_sx_same_completion_rate
    , m9_js_yearonyear_diff = main.m9_js_completion_rate - main.m9_js_same_completion_rate
    , m9_sx_yearonyear_diff = main.m9_sx_completion_rate - main.m9_sx_same_completion_rate
    , m10_js_yearonyear_diff = main.m10_js_completion_rate - main.m10_js_same_completion_rate
    , m10_sx_yearonyear_diff = main.m10_sx_completion_rate - main.m10_sx_same_completion_rate
    , m11_js_yearonyear_diff = main.m11_js_completion_rate - main.m11_js_same_completion_rate
    , m11_sx_yearonyear_diff = main.m11_sx_completion_rate - main.m11_sx_same_completion_rate
    , m12_js_yearonyear_diff = main.m12_js_completion_rate - main.m12_js_same_completion_rate
    , m12_sx_yearonyear_diff = main.m12_sx_completion_rate - main.m12_sx_same_completion_rate
FROM  (
  SELECT
              {1}
            , main.same_js_completion_amount
            , CASE
                WHEN ISNULL ( spfca.same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.same_js_completion_amount / spfca.same_sale_plan / 10000
              END same_js_completion_rate
            , main.same_sx_completion_amount
            , CASE
                WHEN ISNULL ( spfca.same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.same_sx_completion_amount / spfca.same_sale_plan / 10000
              END same_sx_completion_rate
            , main.m1_js_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m1_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m1_js_same_completion_amount / spfca.m1_same_sale_plan / 10000
              END m1_js_same_completion_rate
            , main.m1_sx_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m1_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m1_sx_same_completion_amount / spfca.m1_same_sale_plan / 10000
              END m1_sx_same_completion_rate
            , main.m2_js_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m2_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m2_js_same_completion_amount / spfca.m2_same_sale_plan / 10000
              END m2_js_same_completion_rate
            , main.m2_sx_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m2_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m2_sx_same_completion_amount / spfca.m2_same_sale_plan / 10000
              END m2_sx_same_completion_rate
            , main.m3_js_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m3_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m3_js_same_completion_amount / spfca.m3_same_sale_plan / 10000
              END m3_js_same_completion_rate
            , main.m3_sx_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m3_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m3_sx_same_completion_amount / spfca.m3_same_sale_plan / 10000
              END m3_sx_same_completion_rate
            , main.m4_js_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m4_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m4_js_same_completion_amount / spfca.m4_same_sale_plan / 10000
              END m4_js_same_completion_rate
            , main.m4_sx_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m4_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m4_sx_same_completion_amount / spfca.m4_same_sale_plan / 10000
              END m4_sx_same_completion_rate
            , main.m5_js_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m5_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m5_js_same_completion_amount / spfca.m5_same_sale_plan / 10000
              END m5_js_same_completion_rate
            , main.m5_sx_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m5_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m5_sx_same_completion_amount / spfca.m5_same_sale_plan / 10000
              END m5_sx_same_completion_rate
            , main.m6_js_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m6_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m6_js_same_completion_amount / spfca.m6_same_sale_plan / 10000
              END m6_js_same_completion_rate
            , main.m6_sx_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m6_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m6_sx_same_completion_amount / spfca.m6_same_sale_plan / 10000
              END m6_sx_same_completion_rate
            , main.m7_js_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m7_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m7_js_same_completion_amount / spfca.m7_same_sale_plan / 10000
              END m7_js_same_completion_rate
            , main.m7_sx_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m7_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m7_sx_same_completion_amount / spfca.m7_same_sale_plan / 10000
              END m7_sx_same_completion_rate
            , main.m8_js_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m8_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m8_js_same_completion_amount / spfca.m8_same_sale_plan / 10000
              END m8_js_same_completion_rate
            , main.m8_sx_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m8_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m8_sx_same_completion_amount / spfca.m8_same_sale_plan / 10000
              END m8_sx_same_completion_rate
            , main.m9_js_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m9_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m9_js_same_completion_amount / spfca.m9_same_sale_plan / 10000
              END m9_js_same_completion_rate
            , main.m9_sx_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m9_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m9_sx_same_completion_amount / spfca.m9_same_sale_plan / 10000
              END m9_sx_same_completion_rate
            , main.m10_js_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m10_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m10_js_same_completion_amount / spfca.m10_same_sale_plan / 10000
              END m10_js_same_completion_rate
            , main.m10_sx_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m10_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m10_sx_same_completion_amount / spfca.m10_same_sale_plan / 10000
              END m10_sx_same_completion_rate
            , main.m11_js_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m11_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m11_js_same_completion_amount / spfca.m11_same_sale_plan / 10000
              END m11_js_same_completion_rate
            , main.m11_sx_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m11_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m11_sx_same_completion_amount / spfca.m11_same_sale_plan / 10000
              END m11_sx_same_completion_rate
            , main.m12_js_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m12_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m12_js_same_completion_amount / spfca.m12_same_sale_plan / 10000
              END m12_js_same_completion_rate
            , main.m12_sx_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m12_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m12_sx_same_completion_amount / spfca.m12_same_sale_plan / 10000
              END m12_sx_same_completion_rate
            , spfca.m1_js_completion_rate
            , spfca.m1_sx_completion_rate
            , spfca.m2_js_completion_rate
            , spfca.m2_sx_completion_rate
            , spfca.m3_js_completion_rate
            , spfca.m3_sx_completion_rate
            , spfca.m4_js_completion_rate
            , spfca.m4_sx_completion_rate
            , spfca.m5_js_completion_rate
            , spfca.m5_sx_completion_rate
            , spfca.m6_js_completion_rate
            , spfca.m6_sx_completion_rate
            , spfca.m7_js_completion_rate
            , spfca.m7_sx_completion_rate
            , spfca.m8_js_completion_rate
            , spfca.m8_sx_completion_rate
            , spfca.m9_js_completion_rate
            , spfca.m9_sx_completion_rate
            , spfca.m10_js_completion_rate
            , spfca.m10_sx_completion_rate
            , spfca.m11_js_completion_rate
            , spfca.m11_sx_completion_rate
            , spfca.m12_js_completion_rate
            , spfca.m12_sx_completion_rate
  FROM        (
    SELECT
                {2}
              , SUM ( ISNULL ( retail.spsums, 0 )) same_js_completion_amount
              , SUM ( ISNULL ( retail.fcalcsums, 0 )) same_sx_completion_amount
              ---1
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 1 THEN ISNULL ( retail.spsums, 0 )
                        ELSE 0
                      END
                ) m1_js_same_completion_amount
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 1 THEN ISNULL ( retail.fcalcsums, 0 )
                        ELSE 0
                      END
                ) m1_sx_same_completion_amount
              ---2
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 2 THEN ISNULL ( retail.spsums, 0 )
                        ELSE 0
                      END
                ) m2_js_same_completion_amount
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 2 THEN ISNULL ( retail.fcalcsums, 0 )
                        ELSE 0
                      END
                ) m2_sx_same_completion_amount
              ---3
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 3 THEN ISNULL ( retail.spsums, 0 )
                        ELSE 0
                      END
                ) m3_js_same_completion_amount
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 3 THEN ISNULL ( retail.fcalcsums, 0 )
                        ELSE 0
                      END
                ) m3_sx_same_completion_amount
              ---4
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 4 THEN ISNULL ( retail.spsums, 0 )
                        ELSE 0
                      END
                ) m4_js_same_completion_amount
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 4 THEN ISNULL ( retail.fcalcsums, 0 )
                        ELSE 0
                      END
                ) m4_sx_same_completion_amount
              ---5
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 5 THEN ISNULL ( retail.spsums, 0 )
                        ELSE 0
                      END
                ) m5_js_same_completion_amount
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 5 THEN ISNULL ( retail.fcalcsums, 0 )
                        ELSE 0
                      END
                ) m5_sx_same_completion_amount
              ---6
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 6 THEN ISNULL ( retail.spsums, 0 )
                        ELSE 0
                      END
                ) m6_js_same_completion_amount
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 6 THEN ISNULL ( retail.fcalcsums, 0 )
                        ELSE 0
                      END
                ) m6_sx_same_completion_amount
              ---7
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 7 THEN ISNULL ( retail.spsums, 0 )
                        ELSE 0
                      END
                ) m7_js_same_completion_amount
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 7 THEN ISNULL ( retail.fcalcsums, 0 )
                        ELSE 0
                      END
                ) m7_sx_same_completion_amount
              ---8
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 8 THEN ISNULL ( retail.spsums, 0 )
                        ELSE 0
                      END
                ) m8_js_same_completion_amount
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 8 THEN ISNULL ( retail.fcalcsums, 0 )
                        ELSE 0
                      END
                ) m8_sx_same_completion_amount
              ---9
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 9 THEN ISNULL ( retail.spsums, 0 )
                        ELSE 0
                      END
                ) m9_js_same_completion_amount
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 9 THEN ISNULL ( retail.fcalcsums, 0 )
                        ELSE 0
                      END
                ) m9_sx_same_completion_amount
              ---10
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 10 THEN ISNULL ( retail.spsums, 0 )
                        ELSE 0
                      END
                ) m10_js_same_completion_amount
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 10 THEN ISNULL ( retail.fcalcsums, 0 )
                        ELSE 0
                      END
                ) m10_sx_same_completion_amount
              ---11
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 11 THEN ISNULL ( retail.spsums, 0 )
                        ELSE 0
                      END
                ) m11_js_same_completion_amount
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 11 THEN ISNULL ( retail.fcalcsums, 0 )
                        ELSE 0
                      END
                ) m11_sx_same_completion_amount
              ---12
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 12 THEN ISNULL ( retail.spsums, 0 )
                        ELSE 0
                      END
                ) m12_js_same_completion_amount
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 12 THEN ISNULL ( retail.fcalcsums, 0 )
                        ELSE 0
                      END
                ) m12_sx_same_completion_amount
    FROM b_merchant merchanto (NOLOCK)
    INNER JOIN b_depot depot (NOLOCK) ON depot.parentid = merchanto.id
    INNER JOIN u_retail retail (NOLOCK) ON retail.depot_id = depot.id
    WHERE datepart ( YEAR, retail.set_date ) = DATEPART ( YEAR, @filter_enddate )
          AND EXISTS ( SELECT 1 FROM #dpt dpt WHERE dpt.id = depot.id )
    GROUP BY {3}
  ) main
  INNER JOIN  {4} spfca ON {5}
) main
WHERE {6};", tablename, GetSalePlanFinishAnalysisSqlSplicing(param, tablename).GetString("mainfilter"), GetSalePlanFinishAnalysisSqlSplicing(param, tablename).GetString("filter"), GetSalePlanFinishAnalysisSqlSplicing(param, tablename).GetString("groupby"), tablename, GetSalePlanFinishAnalysisSqlSplicing(param, tablename).GetString("joinwhere")
                , GetSalePlanFinishAnalysisSqlSplicing(param, tablename).GetString("where")));
            // Output shaping. Plans are cast to two decimals and then multiplied by 10000, which
            // undoes the /10000 used in the rates. Example: a plan of 10.123 becomes 10.12 and
            // then 101200.00. Amounts are only cast. Rates and differences are rounded to two
            // decimals before the multiplication by 100. That means 0.567 becomes 0.57 and then
            // "57.00%", so the percentage never shows more than whole-percent precision. A NULL
            // rate produces NULL, not "0%", because NULL + '%' is NULL.
            sql.AppendLine(string.Format(@"
SELECT
 id
,merchanto_code
,merchanto_name
,depot_code
,depot_name
,CAST(same_sale_plan AS DECIMAL(18, 2)) * 10000 same_sale_plan
,CAST(same_js_completion_amount AS DECIMAL(18, 2)) same_js_completion_amount
,CAST(same_sx_completion_amount AS DECIMAL(18, 2)) same_sx_completion_amount
,CAST(CAST(same_js_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' same_js_completion_rate
,CAST(CAST(same_sx_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' same_sx_completion_rate
,CAST(this_sale_plan AS DECIMAL(18, 2)) * 10000 this_sale_plan
,CAST(this_js_completion_amount AS DECIMAL(18, 2)) this_js_completion_amount
,CAST(this_sx_completion_amount AS DECIMAL(18, 2)) this_sx_completion_amount
,CAST(CAST(this_js_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' this_js_completion_rate
,CAST(CAST(this_sx_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' this_sx_completion_rate
,CAST(m1_this_sale_plan AS DECIMAL(18, 2)) * 10000 m1_this_sale_plan
,CAST(m1_same_sale_plan AS DECIMAL(18, 2)) * 10000 m1_same_sale_plan
,CAST(m1_js_completion_amount AS DECIMAL(18, 2)) m1_js_completion_amount
,CAST(m1_sx_completion_amount AS DECIMAL(18, 2)) m1_sx_completion_amount
,CAST(CAST(m1_js_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m1_js_completion_rate
,CAST(CAST(m1_sx_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m1_sx_completion_rate
,CAST(m1_js_same_completion_amount AS DECIMAL(18, 2)) m1_js_same_completion_amount
,CAST(m1_sx_same_completion_amount AS DECIMAL(18, 2)) m1_sx_same_completion_amount
,CAST(CAST(m1_js_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m1_js_same_completion_rate
,CAST(CAST(m1_sx_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m1_sx_same_completion_rate
,CAST(m2_this_sale_plan AS DECIMAL(18, 2)) * 10000 m2_this_sale_plan
,CAST(m2_same_sale_plan AS DECIMAL(18, 2)) * 10000 m2_same_sale_plan
,CAST(m2_js_completion_amount AS DECIMAL(18, 2)) m2_js_completion_amount
,CAST(m2_sx_completion_amount AS DECIMAL(18, 2)) m2_sx_completion_amount
,CAST(CAST(m2_js_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m2_js_completion_rate
,CAST(CAST(m2_sx_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m2_sx_completion_rate
,CAST(m2_js_same_completion_amount AS DECIMAL(18, 2)) m2_js_same_completion_amount
,CAST(m2_sx_same_completion_amount AS DECIMAL(18, 2)) m2_sx_same_completion_amount
,CAST(CAST(m2_js_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m2_js_same_completion_rate
,CAST(CAST(m2_sx_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m2_sx_same_completion_rate
,CAST(m3_this_sale_plan AS DECIMAL(18, 2)) * 10000 m3_this_sale_plan
,CAST(m3_same_sale_plan AS DECIMAL(18, 2)) * 10000 m3_same_sale_plan
,CAST(m3_js_completion_amount AS DECIMAL(18, 2)) m3_js_completion_amount
,CAST(m3_sx_completion_amount AS DECIMAL(18, 2)) m3_sx_completion_amount
,CAST(CAST(m3_js_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m3_js_completion_rate
,CAST(CAST(m3_sx_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m3_sx_completion_rate
,CAST(m3_js_same_completion_amount AS DECIMAL(18, 2)) m3_js_same_completion_amount
,CAST(m3_sx_same_completion_amount AS DECIMAL(18, 2)) m3_sx_same_completion_amount
,CAST(CAST(m3_js_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m3_js_same_completion_rate
,CAST(CAST(m3_sx_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m3_sx_same_completion_rate
,CAST(m4_this_sale_plan AS DECIMAL(18, 2)) * 10000 m4_this_sale_plan
,CAST(m4_same_sale_plan AS DECIMAL(18, 2)) * 10000 m4_same_sale_plan
,CAST(m4_js_completion_amount AS DECIMAL(18, 2)) m4_js_completion_amount
,CAST(m4_sx_completion_amount AS DECIMAL(18, 2)) m4_sx_completion_amount
,CAST(CAST(m4_js_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m4_js_completion_rate
,CAST(CAST(m4_sx_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m4_sx_completion_rate
,CAST(m4_js_same_completion_amount AS DECIMAL(18, 2)) m4_js_same_completion_amount
,CAST(m4_sx_same_completion_amount AS DECIMAL(18, 2)) m4_sx_same_completion_amount
,CAST(CAST(m4_js_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m4_js_same_completion_rate
,CAST(CAST(m4_sx_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m4_sx_same_completion_rate
,CAST(m5_this_sale_plan AS DECIMAL(18, 2)) * 10000 m5_this_sale_plan
,CAST(m5_same_sale_plan AS DECIMAL(18, 2)) * 10000 m5_same_sale_plan
,CAST(m5_js_completion_amount AS DECIMAL(18, 2)) m5_js_completion_amount
,CAST(m5_sx_completion_amount AS DECIMAL(18, 2)) m5_sx_completion_amount
,CAST(CAST(m5_js_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m5_js_completion_rate
,CAST(CAST(m5_sx_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m5_sx_completion_rate
,CAST(m5_js_same_completion_amount AS DECIMAL(18, 2)) m5_js_same_completion_amount
,CAST(m5_sx_same_completion_amount AS DECIMAL(18, 2)) m5_sx_same_completion_amount
,CAST(CAST(m5_js_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m5_js_same_completion_rate
,CAST(CAST(m5_sx_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m5_sx_same_completion_rate
,CAST(m6_this_sale_plan AS DECIMAL(18, 2)) * 10000 m6_this_sale_plan
,CAST(m6_same_sale_plan AS DECIMAL(18, 2)) * 10000 m6_same_sale_plan
,CAST(m6_js_completion_amount AS DECIMAL(18, 2)) m6_js_completion_amount
,CAST(m6_sx_completion_amount AS DECIMAL(18, 2)) m6_sx_completion_amount
,CAST(CAST(m6_js_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m6_js_completion_rate
,CAST(CAST(m6_sx_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m6_sx_completion_rate
,CAST(m6_js_same_completion_amount AS DECIMAL(18, 2)) m6_js_same_completion_amount
,CAST(m6_sx_same_completion_amount AS DECIMAL(18, 2)) m6_sx_same_completion_amount
,CAST(CAST(m6_js_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m6_js_same_completion_rate
,CAST(CAST(m6_sx_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m6_sx_same_completion_rate
,CAST(m7_this_sale_plan AS DECIMAL(18, 2)) * 10000 m7_this_sale_plan
,CAST(m7_same_sale_plan AS DECIMAL(18, 2)) * 10000 m7_same_sale_plan
,CAST(m7_js_completion_amount AS DECIMAL(18, 2)) m7_js_completion_amount
,CAST(m7_sx_completion_amount AS DECIMAL(18, 2)) m7_sx_completion_amount
,CAST(CAST(m7_js_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m7_js_completion_rate
,CAST(CAST(m7_sx_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m7_sx_completion_rate
,CAST(m7_js_same_completion_amount AS DECIMAL(18, 2)) m7_js_same_completion_amount
,CAST(m7_sx_same_completion_amount AS DECIMAL(18, 2)) m7_sx_same_completion_amount
,CAST(CAST(m7_js_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m7_js_same_completion_rate
,CAST(CAST(m7_sx_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m7_sx_same_completion_rate
,CAST(m8_this_sale_plan AS DECIMAL(18, 2)) * 10000 m8_this_sale_plan
,CAST(m8_same_sale_plan AS DECIMAL(18, 2)) * 10000 m8_same_sale_plan
,CAST(m8_js_completion_amount AS DECIMAL(18, 2)) m8_js_completion_amount
,CAST(m8_sx_completion_amount AS DECIMAL(18, 2)) m8_sx_completion_amount
,CAST(CAST(m8_js_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m8_js_completion_rate
,CAST(CAST(m8_sx_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m8_sx_completion_rate
,CAST(m8_js_same_completion_amount AS DECIMAL(18, 2)) m8_js_same_completion_amount
,CAST(m8_sx_same_completion_amount AS DECIMAL(18, 2)) m8_sx_same_completion_amount
,CAST(CAST(m8_js_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m8_js_same_completion_rate
,CAST(CAST(m8_sx_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m8_sx_same_completion_rate
,CAST(m9_this_sale_plan AS DECIMAL(18, 2)) * 10000 m9_this_sale_plan
,CAST(m9_same_sale_plan AS DECIMAL(18, 2)) * 10000 m9_same_sale_plan
,CAST(m9_js_completion_amount AS DECIMAL(18, 2)) m9_js_completion_amount
,CAST(m9_sx_completion_amount AS DECIMAL(18, 2)) m9_sx_completion_amount
,CAST(CAST(m9_js_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m9_js_completion_rate
,CAST(CAST(m9_sx_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m9_sx_completion_rate
,CAST(m9_js_same_completion_amount AS DECIMAL(18, 2)) m9_js_same_completion_amount
,CAST(m9_sx_same_completion_amount AS DECIMAL(18, 2)) m9_sx_same_completion_amount
,CAST(CAST(m9_js_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m9_js_same_completion_rate
,CAST(CAST(m9_sx_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m9_sx_same_completion_rate
,CAST(m10_this_sale_plan AS DECIMAL(18, 2)) * 10000 m10_this_sale_plan
,CAST(m10_same_sale_plan AS DECIMAL(18, 2)) * 10000 m10_same_sale_plan
,CAST(m10_js_completion_amount AS DECIMAL(18, 2)) m10_js_completion_amount
,CAST(m10_sx_completion_amount AS DECIMAL(18, 2)) m10_sx_completion_amount
,CAST(CAST(m10_js_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m10_js_completion_rate
,CAST(CAST(m10_sx_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m10_sx_completion_rate
,CAST(m10_js_same_completion_amount AS DECIMAL(18, 2)) m10_js_same_completion_amount
,CAST(m10_sx_same_completion_amount AS DECIMAL(18, 2)) m10_sx_same_completion_amount
,CAST(CAST(m10_js_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m10_js_same_completion_rate
,CAST(CAST(m10_sx_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m10_sx_same_completion_rate
,CAST(m11_this_sale_plan AS DECIMAL(18, 2)) * 10000 m11_this_sale_plan
,CAST(m11_same_sale_plan AS DECIMAL(18, 2)) * 10000 m11_same_sale_plan
,CAST(m11_js_completion_amount AS DECIMAL(18, 2)) m11_js_completion_amount
,CAST(m11_sx_completion_amount AS DECIMAL(18, 2)) m11_sx_completion_amount
,CAST(CAST(m11_js_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m11_js_completion_rate
,CAST(CAST(m11_sx_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m11_sx_completion_rate
,CAST(m11_js_same_completion_amount AS DECIMAL(18, 2)) m11_js_same_completion_amount
,CAST(m11_sx_same_completion_amount AS DECIMAL(18, 2)) m11_sx_same_completion_amount
,CAST(CAST(m11_js_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m11_js_same_completion_rate
,CAST(CAST(m11_sx_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m11_sx_same_completion_rate
,CAST(m12_this_sale_plan AS DECIMAL(18, 2)) * 10000 m12_this_sale_plan
,CAST(m12_same_sale_plan AS DECIMAL(18, 2)) * 10000 m12_same_sale_plan
,CAST(m12_js_completion_amount AS DECIMAL(18, 2)) m12_js_completion_amount
,CAST(m12_sx_completion_amount AS DECIMAL(18, 2)) m12_sx_completion_amount
,CAST(CAST(m12_js_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m12_js_completion_rate
,CAST(CAST(m12_sx_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m12_sx_completion_rate
,CAST(m12_js_same_completion_amount AS DECIMAL(18, 2)) m12_js_same_completion_amount
,CAST(m12_sx_same_completion_amount AS DECIMAL(18, 2)) m12_sx_same_completion_amount
,CAST(CAST(m12_js_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m12_js_same_completion_rate
,CAST(CAST(m12_sx_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m12_sx_same_completion_rate
,CAST(CAST(m1_js_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m1_js_yearonyear_diff
,CAST(CAST(m1_sx_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m1_sx_yearonyear_diff
,CAST(CAST(m2_js_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m2_js_yearonyear_diff
,CAST(CAST(m2_sx_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m2_sx_yearonyear_diff
,CAST(CAST(m3_js_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m3_js_yearonyear_diff
,CAST(CAST(m3_sx_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m3_sx_yearonyear_diff
,CAST(CAST(m4_js_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m4_js_yearonyear_diff
,CAST(CAST(m4_sx_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m4_sx_yearonyear_diff
,CAST(CAST(m5_js_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m5_js_yearonyear_diff
,CAST(CAST(m5_sx_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m5_sx_yearonyear_diff
,CAST(CAST(m6_js_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m6_js_yearonyear_diff
,CAST(CAST(m6_sx_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m6_sx_yearonyear_diff
,CAST(CAST(m7_js_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m7_js_yearonyear_diff
,CAST(CAST(m7_sx_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m7_sx_yearonyear_diff
,CAST(CAST(m8_js_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m8_js_yearonyear_diff
,CAST(CAST(m8_sx_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m8_sx_yearonyear_diff
,CAST(CAST(m9_js_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m9_js_yearonyear_diff
,CAST(CAST(m9_sx_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m9_sx_yearonyear_diff
,CAST(CAST(m10_js_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m10_js_yearonyear_diff
,CAST(CAST(m10_sx_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m10_sx_yearonyear_diff
,CAST(CAST(m11_js_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m11_js_yearonyear_diff
,CAST(CAST(m11_sx_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m11_sx_yearonyear_diff
,CAST(CAST(m12_js_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m12_js_yearonyear_diff
,CAST(CAST(m12_sx_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m12_sx_yearonyear_diff
INTO @@temptable
FROM
  {0}
;
", tablename));
            // The yearly queries read @filter_begdate and @filter_enddate. The month/day method
            // reads xs_begdate and xs_enddate instead.
            sql.Execute(new { filter_begdate = param.Get("filter_begdate").Value, filter_enddate = param.Get("filter_enddate").Value });
            // The batch, including the SELECT ... INTO @@temptable, runs in the call above. This
            // returns sql.TableName from that same builder.
            return sql.TableName;
        }


        /// <summary>
        /// 获取销售计划完成分析sql
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetSalePlanFinishAnalysisQueryxs(DbReport db, CloudParamEntity param, string tablename,DbArray months)
        {
            // Day-plan version of the report. Plans come from s_depotsaleplanday (daily m_sums),
            // summed over the exact range xs_begdate..xs_enddate, and sales are filtered to
            // retail.sure > 0. Unlike the yearly version, rates are plain amount / plan with no
            // /10000, and the output does not multiply plans by 10000. months must be the rows
            // returned by GetMonth for the same dates. Only the months listed there get plan
            // columns; plan columns for the other months stay NULL, and so their rates become 0.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // Collects one this-period month-plan expression per GetMonth row and is pasted into
            // the INSERT's SELECT list right after this_sale_plan. Every fragment built in the
            // loop begins with a comma, so the surrounding SQL stays valid when the builder is
            // empty. With no month rows, the SELECT simply ends at this_sale_plan.
            StringBuilder msd = new StringBuilder();
            // Collects the last-year version of each month expression for the SELECT inside the
            // same-period plan UPDATE. The bracketed aliases it produces are the names that the
            // SET entries from msdlurpgx read back as main.m{n}_same_sale_plan, so both must use
            // the same month number.
            StringBuilder msdsame = new StringBuilder();
            // Supplies the INSERT column list after this_sale_plan. The loop appends to this
            // builder and to msd in the same iteration, so the column list and the SELECT list
            // always have equally many month entries. If those counts differed, SQL Server would
            // reject the INSERT.
            StringBuilder msdlurp = new StringBuilder();
            StringBuilder msdlurp2 = new StringBuilder();
            // Supplies the SET list of the same-period plan UPDATE after same_sale_plan =
            // main.same_sale_plan. Only months that appear in the GetMonth rows are assigned. The
            // other m{n}_same_sale_plan columns keep whatever the INSERT left, which is NULL.
            StringBuilder msdlurpgx = new StringBuilder();
            // Called before the month loop and before any Append, so the permission setup sits at
            // the head of the batch whose statements later test EXISTS against #dpt. The loop
            // below only builds strings. Nothing reaches the database until the Execute call at
            // the end of the method.
            sql.AddPowerDepot(param);
            // Each month row adds one plan expression to each of the five fragments. An empty
            // months array leaves every fragment empty, and only the whole-period plan and sales
            // are written.
            foreach (DbObject month in months)
            {
              // This-period plan for one month: the day plans whose sale_date falls in that
              // month's slice. The dates are pasted into the text as literals and cast to DATE,
              // which drops the 23:59:59.997 end time. Because BETWEEN is inclusive, the last day
              // is still counted. The alias m{n}_same_sale_plan does not matter here, since the
              // INSERT maps values by position to m{n}_this_sale_plan (see msdlurp). Days outside
              // the slice contribute NULL, which SUM ignores. ROUND(..., 0) keeps plans whole, so
              // an ISNULL-free month with no plan days yields NULL rather than 0.
              msd.AppendLine(string.Format(@"
  ,ROUND(SUM(   CASE
               WHEN saleplan.sale_date BETWEEN CAST('{0}' AS DATE) AND CAST('{1}' AS DATE) THEN
                   saleplan.m_sums
           END
       ),0) [m{2}_same_sale_plan]
",month.GetValue("begdate"), month.GetValue("enddate"), month.GetString("months")));
                // The same month slice moved back one year with DATEADD(YEAR, -1, ...). For
                // example, 2024-02-01..2024-02-29 becomes 2023-02-01..2023-02-28, because DATEADD
                // clamps the day to the end of the shorter month.
                msdsame.AppendLine(string.Format(@"
  ,ROUND(SUM(   CASE
               WHEN saleplan.sale_date BETWEEN DATEADD(YEAR, -1, CAST('{0}' AS DATE)) AND DATEADD(YEAR, -1, CAST('{1}' AS DATE)) THEN
                   saleplan.m_sums
           END
       ),0) [m{2}_same_sale_plan]
", month.GetValue("begdate"), month.GetValue("enddate"), month.GetString("months")));
                // Column list for the INSERT. It must list months in the same order as msd so that
                // positions line up.
                msdlurp.AppendLine(string.Format(@"
  ,m{0}_this_sale_plan
", month.GetString("months")));
                // This fragment is collected but is not placed into any of the SQL statements
                // below.
                msdlurp2.AppendLine(string.Format(@"
  ,m{0}_same_sale_plan
", month.GetString("months")));
                // SET list for the last-year plan update, pairing each m{n}_same_sale_plan with
                // the alias produced by msdsame.
                msdlurpgx.AppendLine(string.Format(@"
  ,m{0}_same_sale_plan = main.m{1}_same_sale_plan
", month.GetString("months"), month.GetString("months")));
            }
            // Inserts one row per group that has day-plan rows in the range. Groups without plan
            // days in the range get no row, so their sales are never reported. CONVERT(..., 126)
            // turns each value into a 'yyyy-mm-dd' string. Comparing those strings ignores the
            // time of day, so the whole end date is included.
            sql.Append(string.Format(@"
----写入本期目标计划及月计划&基础数据
INSERT
  {0} (
  {1}
, this_sale_plan
{2}
)
  SELECT
              {3}
            , ROUND(SUM ( ISNULL ( saleplan.m_sums, 0 )),0) this_sale_plan
            {4}
  FROM   b_merchant merchanto (NOLOCK)
  INNER JOIN  b_depot depot (NOLOCK) ON depot.parentid = merchanto.id
  LEFT JOIN   s_depotsaleplanday saleplan (NOLOCK) ON saleplan.depot_id = depot.id
  WHERE saleplan.sale_date BETWEEN CONVERT(CHAR(10), @xs_begdate, 126) AND CONVERT(CHAR(10), @xs_enddate, 126) AND EXISTS ( SELECT 1 FROM #dpt dpt WHERE dpt.id = depot.id )
  GROUP BY
              {5}
  ORDER BY
              {6}
;
", tablename, GetSalePlanFinishAnalysisSqlSplicing(param, tablename).GetString("insert"),msdlurp.ToString(), GetSalePlanFinishAnalysisSqlSplicing(param, tablename).GetString("filter"), msd.ToString(), GetSalePlanFinishAnalysisSqlSplicing(param, tablename).GetString("groupby"), GetSalePlanFinishAnalysisSqlSplicing(param, tablename).GetString("orderby")));
            // Last year's plan over the same range moved back one year, with the same month slices
            // built in msdsame. Groups that had no plan days last year keep NULL.
            sql.AppendLine(string.Format(@"
----更新同期目标计划
UPDATE
      {0}
SET
      same_sale_plan = main.same_sale_plan
    {1}
FROM  (
  SELECT
              {2}
            ,ROUND(SUM ( ISNULL ( saleplan.m_sums, 0 )),0) same_sale_plan
            {3}
  FROM    b_merchant merchanto (NOLOCK)
  INNER JOIN b_depot depot (NOLOCK) ON depot.parentid = merchanto.id
  LEFT JOIN s_depotsaleplanday saleplan (NOLOCK) ON saleplan.depot_id = depot.id
  WHERE saleplan.sale_date BETWEEN CONVERT(CHAR(10), DATEADD(YEAR,-1,@xs_begdate), 126) and CONVERT(CHAR(10), DATEADD(YEAR,-1,@xs_enddate), 126) AND EXISTS(SELECT 1 FROM #dpt dpt WHERE dpt.id = depot.id )
  GROUP BY {4}
) main
WHERE {5};
", tablename, msdlurpgx.ToString(), GetSalePlanFinishAnalysisSqlSplicing(param, tablename).GetString("filter"),msdsame.ToString(), GetSalePlanFinishAnalysisSqlSplicing(param, tablename).GetString("groupby"), GetSalePlanFinishAnalysisSqlSplicing(param, tablename).GetString("where")));
            // This period's sales, with sure > 0 required. The range again compares 'yyyy-mm-dd'
            // strings so that whole days are included. Rates are amount / plan with a zero guard.
            // Example: 15000 against a plan of 20000 gives 0.75, shown as "75.00%". The per-month
            // sums use only the month number of set_date. This works because GetMonth gives each
            // month number one slice, so a range must not include the same month number from two
            // years.
            sql.AppendLine(string.Format(@"
----更新本期完成量&率
UPDATE
      {0}
SET
      this_js_completion_amount = main.this_js_completion_amount
    , this_js_completion_rate = CASE
                                  WHEN ISNULL ( {1}.this_sale_plan, 0 ) = 0 THEN 0
                                  ELSE
                                    main.this_js_completion_amount / {2}.this_sale_plan 
                                END
    , this_sx_completion_amount = main.this_sx_completion_amount
    , this_sx_completion_rate = CASE
                                  WHEN ISNULL ( {3}.this_sale_plan, 0 ) = 0 THEN 0
                                  ELSE
                                    main.this_sx_completion_amount / {4}.this_sale_plan 
                                END
    , m1_js_completion_amount = main.m1_js_completion_amount
    , m1_js_completion_rate = CASE
                                WHEN ISNULL ( {5}.m1_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m1_js_completion_amount / {6}.m1_this_sale_plan 
                              END
    , m1_sx_completion_amount = main.m1_sx_completion_amount
    , m1_sx_completion_rate = CASE
                                WHEN ISNULL ( {7}.m1_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m1_sx_completion_amount / {8}.m1_this_sale_plan 
                              END
    , m2_js_completion_amount = main.m2_js_completion_amount
    , m2_js_completion_rate = CASE
                                WHEN ISNULL ( {9}.m2_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m2_js_completion_amount / {10}.m2_this_sale_plan 
                              END
    , m2_sx_completion_amount = main.m2_sx_completion_amount
    , m2_sx_completion_rate = CASE
                                WHEN ISNULL ( {11}.m2_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m2_sx_completion_amount / {12}.m2_this_sale_plan 
                              END
    , m3_js_completion_amount = main.m3_js_completion_amount
    , m3_js_completion_rate = CASE
                                WHEN ISNULL ( {13}.m3_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m3_js_completion_amount / {14}.m3_this_sale_plan 
                              END
    , m3_sx_completion_amount = main.m3_sx_completion_amount
    , m3_sx_completion_rate = CASE
                                WHEN ISNULL ( {15}.m3_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m3_sx_completion_amount / {16}.m3_this_sale_plan 
                              END
    , m4_js_completion_amount = main.m4_js_completion_amount
    , m4_js_completion_rate = CASE
                                WHEN ISNULL ( {17}.m4_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m4_js_completion_amount / {18}.m4_this_sale_plan 
                              END
    , m4_sx_completion_amount = main.m4_sx_completion_amount
    , m4_sx_completion_rate = CASE
                                WHEN ISNULL ( {19}.m4_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m4_sx_completion_amount / {20}.m4_this_sale_plan 
                              END
    , m5_js_completion_amount = main.m5_js_completion_amount
    , m5_js_completion_rate = CASE
                                WHEN ISNULL ( {21}.m5_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m5_js_completion_amount / {22}.m5_this_sale_plan 
                              END
    , m5_sx_completion_amount = main.m5_sx_completion_amount
    , m5_sx_completion_rate = CASE
                                WHEN ISNULL ( {23}.m5_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m5_sx_completion_amount / {24}.m5_this_sale_plan 
                              END
    , m6_js_completion_amount = main.m6_js_completion_amount
    , m6_js_completion_rate = CASE
                                WHEN ISNULL ( {25}.m6_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m6_js_completion_amount / {26}.m6_this_sale_plan 
                              END
    , m6_sx_completion_amount = main.m6_sx_completion_amount
    , m6_sx_completion_rate = CASE
                                WHEN ISNULL ( {27}.m6_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m6_sx_completion_amount / {28}.m6_this_sale_plan 
                              END
    , m7_js_completion_amount = main.m7_js_completion_amount
    , m7_js_completion_rate = CASE
                                WHEN ISNULL ( {29}.m7_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m7_js_completion_amount / {30}.m7_this_sale_plan 
                              END
    , m7_sx_completion_amount = main.m7_sx_completion_amount
    , m7_sx_completion_rate = CASE
                                WHEN ISNULL ( {31}.m7_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m7_sx_completion_amount / {32}.m7_this_sale_plan 
                              END
    , m8_js_completion_amount = main.m8_js_completion_amount
    , m8_js_completion_rate = CASE
                                WHEN ISNULL ( {33}.m8_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m8_js_completion_amount / {34}.m8_this_sale_plan 
                              END
    , m8_sx_completion_amount = main.m8_sx_completion_amount
    , m8_sx_completion_rate = CASE
                                WHEN ISNULL ( {35}.m8_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m8_sx_completion_amount / {36}.m8_this_sale_plan 
                              END
    , m9_js_completion_amount = main.m9_js_completion_amount
    , m9_js_completion_rate = CASE
                                WHEN ISNULL ( {37}.m9_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m9_js_completion_amount / {38}.m9_this_sale_plan 
                              END
    , m9_sx_completion_amount = main.m9_sx_completion_amount
    , m9_sx_completion_rate = CASE
                                WHEN ISNULL ( {39}.m9_this_sale_plan, 0 ) = 0 THEN 0
                                ELSE
                                  main.m9_sx_completion_amount / {40}.m9_this_sale_plan 
                              END
    , m10_js_completion_amount = main.m10_js_completion_amount
    , m10_js_completion_rate = CASE
                                 WHEN ISNULL ( {41}.m10_this_sale_plan, 0 ) = 0 THEN 0
                                 ELSE
                                   main.m10_js_completion_amount / {42}.m10_this_sale_plan
                               END
    , m10_sx_completion_amount = main.m10_sx_completion_amount
    , m10_sx_completion_rate = CASE
                                 WHEN ISNULL ( {43}.m10_this_sale_plan, 0 ) = 0 THEN 0
                                 ELSE
                                   main.m10_sx_completion_amount / {44}.m10_this_sale_plan
                               END
    , m11_js_completion_amount = main.m11_js_completion_amount
    , m11_js_completion_rate = CASE
                                 WHEN ISNULL ( {45}.m11_this_sale_plan, 0 ) = 0 THEN 0
                                 ELSE
                                   main.m11_js_completion_amount / {46}.m11_this_sale_plan
                               END
    , m11_sx_completion_amount = main.m11_sx_completion_amount
    , m11_sx_completion_rate = CASE
                                 WHEN ISNULL ( {47}.m11_this_sale_plan, 0 ) = 0 THEN 0
                                 ELSE
                                   main.m11_sx_completion_amount / {48}.m11_this_sale_plan
                               END
    , m12_js_completion_amount = main.m12_js_completion_amount
    , m12_js_completion_rate = CASE
                                 WHEN ISNULL ( {49}.m12_this_sale_plan, 0 ) = 0 THEN 0
                                 ELSE
                                   main.m12_js_completion_amount / {50}.m12_this_sale_plan
                               END
    , m12_sx_completion_amount = main.m12_sx_completion_amount
    , m12_sx_completion_rate = CASE
                                 WHEN ISNULL ( {51}.m12_this_sale_plan, 0 ) = 0 THEN 0
                                 ELSE
                                   main.m12_sx_completion_amount / {52}.m12_this_sale_plan
                               END
FROM  (
  SELECT
              {53}
            , SUM ( ISNULL ( retail.spsums, 0 )) this_js_completion_amount
            , SUM ( ISNULL ( retail.fcalcsums, 0 )) this_sx_completion_amount
            ---1
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 1 THEN ISNULL ( retail.spsums, 0 )
                      ELSE 0
                    END
              ) m1_js_completion_amount
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 1 THEN ISNULL ( retail.fcalcsums, 0 )
                      ELSE 0
                    END
              ) m1_sx_completion_amount
            ---2
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 2 THEN ISNULL ( retail.spsums, 0 )
                      ELSE 0
                    END
              ) m2_js_completion_amount
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 2 THEN ISNULL ( retail.fcalcsums, 0 )
                      ELSE 0
                    END
              ) m2_sx_completion_amount
            ---3
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 3 THEN ISNULL ( retail.spsums, 0 )
                      ELSE 0
                    END
              ) m3_js_completion_amount
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 3 THEN ISNULL ( retail.fcalcsums, 0 )
                      ELSE 0
                    END
              ) m3_sx_completion_amount
            ---4
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 4 THEN ISNULL ( retail.spsums, 0 )
                      ELSE 0
                    END
              ) m4_js_completion_amount
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 4 THEN ISNULL ( retail.fcalcsums, 0 )
                      ELSE 0
                    END
              ) m4_sx_completion_amount
            ---5
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 5 THEN ISNULL ( retail.spsums, 0 )
                      ELSE 0
                    END
              ) m5_js_completion_amount
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 5 THEN ISNULL ( retail.fcalcsums, 0 )
                      ELSE 0
                    END
              ) m5_sx_completion_amount
            ---6
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 6 THEN ISNULL ( retail.spsums, 0 )
                      ELSE 0
                    END
              ) m6_js_completion_amount
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 6 THEN ISNULL ( retail.fcalcsums, 0 )
                      ELSE 0
                    END
              ) m6_sx_completion_amount
            ---7
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 7 THEN ISNULL ( retail.spsums, 0 )
                      ELSE 0
                    END
              ) m7_js_completion_amount
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 7 THEN ISNULL ( retail.fcalcsums, 0 )
                      ELSE 0
                    END
              ) m7_sx_completion_amount
            ---8
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 8 THEN ISNULL ( retail.spsums, 0 )
                      ELSE 0
                    END
              ) m8_js_completion_amount
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 8 THEN ISNULL ( retail.fcalcsums, 0 )
                      ELSE 0
                    END
              ) m8_sx_completion_amount
            ---9
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 9 THEN ISNULL ( retail.spsums, 0 )
                      ELSE 0
                    END
              ) m9_js_completion_amount
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 9 THEN ISNULL ( retail.fcalcsums, 0 )
                      ELSE 0
                    END
              ) m9_sx_completion_amount
            ---10
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 10 THEN ISNULL ( retail.spsums, 0 )
                      ELSE 0
                    END
              ) m10_js_completion_amount
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 10 THEN ISNULL ( retail.fcalcsums, 0 )
                      ELSE 0
                    END
              ) m10_sx_completion_amount
            ---11
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 11 THEN ISNULL ( retail.spsums, 0 )
                      ELSE 0
                    END
              ) m11_js_completion_amount
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 11 THEN ISNULL ( retail.fcalcsums, 0 )
                      ELSE 0
                    END
              ) m11_sx_completion_amount
            ---12
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 12 THEN ISNULL ( retail.spsums, 0 )
                      ELSE 0
                    END
              ) m12_js_completion_amount
            , SUM ( CASE
                      WHEN datepart ( MONTH, retail.set_date ) = 12 THEN ISNULL ( retail.fcalcsums, 0 )
                      ELSE 0
                    END
              ) m12_sx_completion_amount
  FROM b_merchant merchanto (NOLOCK)
  INNER JOIN b_depot depot (NOLOCK) ON depot.parentid = merchanto.id
  INNER JOIN u_retail retail (NOLOCK) ON retail.depot_id = depot.id
  WHERE retail.sure > 0 and CONVERT(CHAR(10), retail.set_date, 126) BETWEEN CONVERT(CHAR(10), @xs_begdate, 126) AND CONVERT(CHAR(10), @xs_enddate, 126)
              AND EXISTS ( SELECT 1 FROM #dpt dpt WHERE dpt.id = depot.id )
  GROUP BY {54}
) main
WHERE {55};
", tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename,
 tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, tablename, GetSalePlanFinishAnalysisSqlSplicing(param, tablename).GetString("filter"), GetSalePlanFinishAnalysisSqlSplicing(param, tablename).GetString("groupby"), GetSalePlanFinishAnalysisSqlSplicing(param, tablename).GetString("where")));
            // Must follow the this-period update, because the differences subtract rates already
            // stored in the working table (spfca). Last year's sales use the range moved back one
            // year and the same sure > 0 filter. Groups with no sales in that shifted range are
            // dropped by the inner joins and keep NULL in the same-period and difference columns.
            sql.AppendLine(string.Format(@"
----更新同期完成量&率&差异
UPDATE
      {0}
SET
      same_js_completion_amount = main.same_js_completion_amount
    , same_js_completion_rate = main.same_js_completion_rate
    , same_sx_completion_amount = main.same_sx_completion_amount
    , same_sx_completion_rate = main.same_sx_completion_rate
    , m1_js_same_completion_amount = main.m1_js_same_completion_amount
    , m1_js_same_completion_rate = main.m1_js_same_completion_rate
    , m1_sx_same_completion_amount = main.m1_sx_same_completion_amount
    , m1_sx_same_completion_rate = main.m1_sx_same_completion_rate
    , m2_js_same_completion_amount = main.m2_js_same_completion_amount
    , m2_js_same_completion_rate = main.m2_js_same_completion_rate
    , m2_sx_same_completion_amount = main.m2_sx_same_completion_amount
    , m2_sx_same_completion_rate = main.m2_sx_same_completion_rate
    , m3_js_same_completion_amount = main.m3_js_same_completion_amount
    , m3_js_same_completion_rate = main.m3_js_same_completion_rate
    , m3_sx_same_completion_amount = main.m3_sx_same_completion_amount
    , m3_sx_same_completion_rate = main.m3_sx_same_completion_rate
    , m4_js_same_completion_amount = main.m4_js_same_completion_amount
    , m4_js_same_completion_rate = main.m4_js_same_completion_rate
    , m4_sx_same_completion_amount = main.m4_sx_same_completion_amount
    , m4_sx_same_completion_rate = main.m4_sx_same_completion_rate
    , m5_js_same_completion_amount = main.m5_js_same_completion_amount
    , m5_js_same_completion_rate = main.m5_js_same_completion_rate
    , m5_sx_same_completion_amount = main.m5_sx_same_completion_amount
    , m5_sx_same_completion_rate = main.m5_sx_same_completion_rate
    , m6_js_same_completion_amount = main.m6_js_same_completion_amount
    , m6_js_same_completion_rate = main.m6_js_same_completion_rate
    , m6_sx_same_completion_amount = main.m6_sx_same_completion_amount
    , m6_sx_same_completion_rate = main.m6_sx_same_completion_rate
    , m7_js_same_completion_amount = main.m7_js_same_completion_amount
    , m7_js_same_completion_rate = main.m7_js_same_completion_rate
    , m7_sx_same_completion_amount = main.m7_sx_same_completion_amount
    , m7_sx_same_completion_rate = main.m7_sx_same_completion_rate
    , m8_js_same_completion_amount = main.m8_js_same_completion_amount
    , m8_js_same_completion_rate = main.m8_js_same_completion_rate
    , m8_sx_same_completion_amount = main.m8_sx_same_completion_amount
    , m8_sx_same_completion_rate = main.m8_sx_same_completion_rate
    , m9_js_same_completion_amount = main.m9_js_same_completion_amount
    , m9_js_same_completion_rate = main.m9_js_same_completion_rate
    , m9_sx_same_completion_amount = main.m9_sx_same_completion_amount
    , m9_sx_same_completion_rate = main.m9_sx_same_completion_rate
    , m10_js_same_completion_amount = main.m10_js_same_completion_amount
    , m10_js_same_completion_rate = main.m10_js_same_completion_rate
    , m10_sx_same_completion_amount = main.m10_sx_same_completion_amount
    , m10_sx_same_completion_rate = main.m10_sx_same_completion_rate
    , m11_js_same_completion_amount = main.m11_js_same_completion_amount
    , m11_js_same_completion_rate = main.m11_js_same_completion_rate
    , m11_sx_same_completion_amount = main.m11_sx_same_completion_amount
    , m11_sx_same_completion_rate = main.m11_sx_same_completion_rate
    , m12_js_same_completion_amount = main.m12_js_same_completion_amount
    , m12_js_same_completion_rate = main.m12_js_same_completion_rate
    , m12_sx_same_completion_amount = main.m12_sx_same_completion_amount
    , m12_sx_same_completion_rate = main.m12_sx_same_completion_rate
    , m1_js_yearonyear_diff = main.m1_js_completion_rate - main.m1_js_same_completion_rate
    , m1_sx_yearonyear_diff = main.m1_sx_completion_rate - main.m1_sx_same_completion_rate
    , m2_js_yearonyear_diff = main.m2_js_completion_rate - main.m2_js_same_completion_rate
    , m2_sx_yearonyear_diff = main.m2_sx_completion_rate - main.m2_sx_same_completion_rate
    , m3_js_yearonyear_diff = main.m3_js_completion_rate - main.m3_js_same_completion_rate
    , m3_sx_yearonyear_diff = main.m3_sx_completion_rate - main.m3_sx_same_completion_rate
    , m4_js_yearonyear_diff = main.m4_js_completion_rate - main.m4_js_same_completion_rate
    , m4_sx_yearonyear_diff = main.m4_sx_completion_rate - main.m4_sx_same_completion_rate
    , m5_js_yearonyear_diff = main.m5_js_completion_rate - main.m5_js_same_completion_rate
    , m5_sx_yearonyear_diff = main.m5_sx_completion_rate - main.m5_sx_same_completion_rate
    , m6_js_yearonyear_diff = main.m6_js_completion_rate - main.m6_js_same_completion_rate
    , m6_sx_yearonyear_diff = main.m6_sx_completion_rate - main.m6_sx_same_completion_rate
    , m7_js_yearonyear_diff = main.m7_js_completion_rate - main.m7_js_same_completion_rate
    , m7_sx_yearonyear_diff = main.m7_sx_completion_rate - main.m7_sx_same_completion_rate
    , m8_js_yearonyear_diff = main.m8_js_completion_rate - main.m8_js_same_completion_rate
    , m8_sx_yearonyear_diff = main.m8_sx_completion_rate - main.m8_sx_same_completion_rate
    , m9_js_yearonyear_diff = main.m9_js_completion_rate - main.m9_js_same_completion_rate
    , m9_sx_yearonyear_diff = main.m9_sx_completion_rate - main.m9_sx_same_completion_rate
    , m10_js_yearonyear_diff = main.m10_js_completion_rate - main.m10_js_same_completion_rate
    , m10_sx_yearonyear_diff = main.m10_sx_completion_rate - main.m10_sx_same_completion_rate
    , m11_js_yearonyear_diff = main.m11_js_completion_rate - main.m11_js_same_completion_rate
    , m11_sx_yearonyear_diff = main.m11_sx_completion_rate - main.m11_sx_same_completion_rate
    , m12_js_yearonyear_diff = main.m12_js_completion_rate - main.m12_js_same_completion_rate
    , m12_sx_yearonyear_diff = main.m12_sx_completion_rate - main.m12_sx_same_completion_rate
FROM  (
  SELECT
              {1}
            , main.same_js_completion_amount
            , CASE
                WHEN ISNULL ( spfca.same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.same_js_completion_amount / spfca.same_sale_plan 
              END same_js_completion_rate
            , main.same_sx_completion_amount
            , CASE
                WHEN ISNULL ( spfca.same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.same_sx_completion_amount / spfca.same_sale_plan 
              END same_sx_completion_rate
            , main.m1_js_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m1_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m1_js_same_completion_amount / spfca.m1_same_sale_plan 
              END m1_js_same_completion_rate
            , main.m1_sx_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m1_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m1_sx_same_completion_amount / spfca.m1_same_sale_plan 
              END m1_sx_same_completion_rate
            , main.m2_js_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m2_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m2_js_same_completion_amount / spfca.m2_same_sale_plan 
              END m2_js_same_completion_rate
            , main.m2_sx_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m2_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m2_sx_same_completion_amount / spfca.m2_same_sale_plan 
              END m2_sx_same_completion_rate
            , main.m3_js_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m3_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m3_js_same_completion_amount / spfca.m3_same_sale_plan 
              END m3_js_same_completion_rate
            , main.m3_sx_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m3_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m3_sx_same_completion_amount / spfca.m3_same_sale_plan 
              END m3_sx_same_completion_rate
            , main.m4_js_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m4_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m4_js_same_completion_amount / spfca.m4_same_sale_plan 
              END m4_js_same_completion_rate
            , main.m4_sx_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m4_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m4_sx_same_completion_amount / spfca.m4_same_sale_plan 
              END m4_sx_same_completion_rate
            , main.m5_js_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m5_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m5_js_same_completion_amount / spfca.m5_same_sale_plan 
              END m5_js_same_completion_rate
            , main.m5_sx_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m5_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m5_sx_same_completion_amount / spfca.m5_same_sale_plan 
              END m5_sx_same_completion_rate
            , main.m6_js_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m6_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m6_js_same_completion_amount / spfca.m6_same_sale_plan 
              END m6_js_same_completion_rate
            , main.m6_sx_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m6_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m6_sx_same_completion_amount / spfca.m6_same_sale_plan 
              END m6_sx_same_completion_rate
            , main.m7_js_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m7_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m7_js_same_completion_amount / spfca.m7_same_sale_plan 
              END m7_js_same_completion_rate
            , main.m7_sx_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m7_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m7_sx_same_completion_amount / spfca.m7_same_sale_plan 
              END m7_sx_same_completion_rate
            , main.m8_js_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m8_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m8_js_same_completion_amount / spfca.m8_same_sale_plan 
              END m8_js_same_completion_rate
            , main.m8_sx_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m8_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m8_sx_same_completion_amount / spfca.m8_same_sale_plan 
              END m8_sx_same_completion_rate
            , main.m9_js_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m9_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m9_js_same_completion_amount / spfca.m9_same_sale_plan 
              END m9_js_same_completion_rate
            , main.m9_sx_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m9_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m9_sx_same_completion_amount / spfca.m9_same_sale_plan 
              END m9_sx_same_completion_rate
            , main.m10_js_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m10_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m10_js_same_completion_amount / spfca.m10_same_sale_plan 
              END m10_js_same_completion_rate
            , main.m10_sx_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m10_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m10_sx_same_completion_amount / spfca.m10_same_sale_plan 
              END m10_sx_same_completion_rate
            , main.m11_js_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m11_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m11_js_same_completion_amount / spfca.m11_same_sale_plan 
              END m11_js_same_completion_rate
            , main.m11_sx_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m11_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m11_sx_same_completion_amount / spfca.m11_same_sale_plan 
              END m11_sx_same_completion_rate
            , main.m12_js_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m12_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m12_js_same_completion_amount / spfca.m12_same_sale_plan 
              END m12_js_same_completion_rate
            , main.m12_sx_same_completion_amount
            , CASE
                WHEN ISNULL ( spfca.m12_same_sale_plan, 0 ) = 0 THEN 0
                ELSE main.m12_sx_same_completion_amount / spfca.m12_same_sale_plan 
              END m12_sx_same_completion_rate
            , spfca.m1_js_completion_rate
            , spfca.m1_sx_completion_rate
            , spfca.m2_js_completion_rate
            , spfca.m2_sx_completion_rate
            , spfca.m3_js_completion_rate
            , spfca.m3_sx_completion_rate
            , spfca.m4_js_completion_rate
            , spfca.m4_sx_completion_rate
            , spfca.m5_js_completion_rate
            , spfca.m5_sx_completion_rate
            , spfca.m6_js_completion_rate
            , spfca.m6_sx_completion_rate
            , spfca.m7_js_completion_rate
            , spfca.m7_sx_completion_rate
            , spfca.m8_js_completion_rate
            , spfca.m8_sx_completion_rate
            , spfca.m9_js_completion_rate
            , spfca.m9_sx_completion_rate
            , spfca.m10_js_completion_rate
            , spfca.m10_sx_completion_rate
            , spfca.m11_js_completion_rate
            , spfca.m11_sx_completion_rate
            , spfca.m12_js_completion_rate
            , spfca.m12_sx_completion_rate
  FROM        (
    SELECT
                {2}
              , SUM ( ISNULL ( retail.spsums, 0 )) same_js_completion_amount
              , SUM ( ISNULL ( retail.fcalcsums, 0 )) same_sx_completion_amount
              ---1
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 1 THEN ISNULL ( retail.spsums, 0 )
                        ELSE 0
                      END
                ) m1_js_same_completion_amount
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 1 THEN ISNULL ( retail.fcalcsums, 0 )
                        ELSE 0
                      END
                ) m1_sx_same_completion_amount
              ---2
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 2 THEN ISNULL ( retail.spsums, 0 )
                        ELSE 0
                      END
                ) m2_js_same_completion_amount
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 2 THEN ISNULL ( retail.fcalcsums, 0 )
                        ELSE 0
                      END
                ) m2_sx_same_completion_amount
              ---3
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 3 THEN ISNULL ( retail.spsums, 0 )
                        ELSE 0
                      END
                ) m3_js_same_completion_amount
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 3 THEN ISNULL ( retail.fcalcsums, 0 )
                        ELSE 0
                      END
                ) m3_sx_same_completion_amount
              ---4
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 4 THEN ISNULL ( retail.spsums, 0 )
                        ELSE 0
                      END
                ) m4_js_same_completion_amount
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 4 THEN ISNULL ( retail.fcalcsums, 0 )
                        ELSE 0
                      END
                ) m4_sx_same_completion_amount
              ---5
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 5 THEN ISNULL ( retail.spsums, 0 )
                        ELSE 0
                      END
                ) m5_js_same_completion_amount
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 5 THEN ISNULL ( retail.fcalcsums, 0 )
                        ELSE 0
                      END
                ) m5_sx_same_completion_amount
              ---6
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 6 THEN ISNULL ( retail.spsums, 0 )
                        ELSE 0
                      END
                ) m6_js_same_completion_amount
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 6 THEN ISNULL ( retail.fcalcsums, 0 )
                        ELSE 0
                      END
                ) m6_sx_same_completion_amount
              ---7
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 7 THEN ISNULL ( retail.spsums, 0 )
                        ELSE 0
                      END
                ) m7_js_same_completion_amount
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 7 THEN ISNULL ( retail.fcalcsums, 0 )
                        ELSE 0
                      END
                ) m7_sx_same_completion_amount
              ---8
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 8 THEN ISNULL ( retail.spsums, 0 )
                        ELSE 0
                      END
                ) m8_js_same_completion_amount
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 8 THEN ISNULL ( retail.fcalcsums, 0 )
                        ELSE 0
                      END
                ) m8_sx_same_completion_amount
              ---9
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 9 THEN ISNULL ( retail.spsums, 0 )
                        ELSE 0
                      END
                ) m9_js_same_completion_amount
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 9 THEN ISNULL ( retail.fcalcsums, 0 )
                        ELSE 0
                      END
                ) m9_sx_same_completion_amount
              ---10
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 10 THEN ISNULL ( retail.spsums, 0 )
                        ELSE 0
                      END
                ) m10_js_same_completion_amount
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 10 THEN ISNULL ( retail.fcalcsums, 0 )
                        ELSE 0
                      END
                ) m10_sx_same_completion_amount
              ---11
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 11 THEN ISNULL ( retail.spsums, 0 )
                        ELSE 0
                      END
                ) m11_js_same_completion_amount
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 11 THEN ISNULL ( retail.fcalcsums, 0 )
                        ELSE 0
                      END
                ) m11_sx_same_completion_amount
              ---12
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 12 THEN ISNULL ( retail.spsums, 0 )
                        ELSE 0
                      END
                ) m12_js_same_completion_amount
              , SUM ( CASE
                        WHEN datepart ( MONTH, retail.set_date ) = 12 THEN ISNULL ( retail.fcalcsums, 0 )
                        ELSE 0
                      END
                ) m12_sx_same_completion_amount
    FROM b_merchant merchanto (NOLOCK)
    INNER JOIN b_depot depot (NOLOCK) ON depot.parentid = merchanto.id
    INNER JOIN u_retail retail (NOLOCK) ON retail.depot_id = depot.id
    WHERE retail.sure > 0 and CONVERT(CHAR(10), retail.set_date, 126) BETWEEN CONVERT(CHAR(10), DATEADD(YEAR,-1,@xs_begdate), 126) and CONVERT(CHAR(10),DATEADD(YEAR,-1,@xs_enddate), 126)
          AND EXISTS ( SELECT 1 FROM #dpt dpt WHERE dpt.id = depot.id )
    GROUP BY {3}
  ) main
  INNER JOIN  {4} spfca ON {5}
) main
WHERE {6};", tablename, GetSalePlanFinishAnalysisSqlSplicing(param, tablename).GetString("mainfilter"), GetSalePlanFinishAnalysisSqlSplicing(param, tablename).GetString("filter"), GetSalePlanFinishAnalysisSqlSplicing(param, tablename).GetString("groupby"), tablename, GetSalePlanFinishAnalysisSqlSplicing(param, tablename).GetString("joinwhere")
                , GetSalePlanFinishAnalysisSqlSplicing(param, tablename).GetString("where")));
            // Same formatting as the yearly output, except that plans are not multiplied by 10000,
            // because this version never divides rates by 10000. Rates are still rounded to two
            // decimals before ×100, so 0.756 is shown as "76.00%".
            sql.AppendLine(string.Format(@"
SELECT
 id
,merchanto_code
,merchanto_name
,depot_code
,depot_name
,CAST(same_sale_plan AS DECIMAL(18, 2)) same_sale_plan
,CAST(same_js_completion_amount AS DECIMAL(18, 2)) same_js_completion_amount
,CAST(same_sx_completion_amount AS DECIMAL(18, 2)) same_sx_completion_amount
,CAST(CAST(same_js_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' same_js_completion_rate
,CAST(CAST(same_sx_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' same_sx_completion_rate
,CAST(this_sale_plan AS DECIMAL(18, 2)) this_sale_plan
,CAST(this_js_completion_amount AS DECIMAL(18, 2)) this_js_completion_amount
,CAST(this_sx_completion_amount AS DECIMAL(18, 2)) this_sx_completion_amount
,CAST(CAST(this_js_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' this_js_completion_rate
,CAST(CAST(this_sx_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' this_sx_completion_rate
,CAST(m1_this_sale_plan AS DECIMAL(18, 2)) m1_this_sale_plan
,CAST(m1_same_sale_plan AS DECIMAL(18, 2)) m1_same_sale_plan
,CAST(m1_js_completion_amount AS DECIMAL(18, 2)) m1_js_completion_amount
,CAST(m1_sx_completion_amount AS DECIMAL(18, 2)) m1_sx_completion_amount
,CAST(CAST(m1_js_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m1_js_completion_rate
,CAST(CAST(m1_sx_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m1_sx_completion_rate
,CAST(m1_js_same_completion_amount AS DECIMAL(18, 2)) m1_js_same_completion_amount
,CAST(m1_sx_same_completion_amount AS DECIMAL(18, 2)) m1_sx_same_completion_amount
,CAST(CAST(m1_js_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m1_js_same_completion_rate
,CAST(CAST(m1_sx_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m1_sx_same_completion_rate
,CAST(m2_this_sale_plan AS DECIMAL(18, 2))  m2_this_sale_plan
,CAST(m2_same_sale_plan AS DECIMAL(18, 2))  m2_same_sale_plan
,CAST(m2_js_completion_amount AS DECIMAL(18, 2)) m2_js_completion_amount
,CAST(m2_sx_completion_amount AS DECIMAL(18, 2)) m2_sx_completion_amount
,CAST(CAST(m2_js_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m2_js_completion_rate
,CAST(CAST(m2_sx_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m2_sx_completion_rate
,CAST(m2_js_same_completion_amount AS DECIMAL(18, 2)) m2_js_same_completion_amount
,CAST(m2_sx_same_completion_amount AS DECIMAL(18, 2)) m2_sx_same_completion_amount
,CAST(CAST(m2_js_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m2_js_same_completion_rate
,CAST(CAST(m2_sx_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m2_sx_same_completion_rate
,CAST(m3_this_sale_plan AS DECIMAL(18, 2))  m3_this_sale_plan
,CAST(m3_same_sale_plan AS DECIMAL(18, 2))  m3_same_sale_plan
,CAST(m3_js_completion_amount AS DECIMAL(18, 2)) m3_js_completion_amount
,CAST(m3_sx_completion_amount AS DECIMAL(18, 2)) m3_sx_completion_amount
,CAST(CAST(m3_js_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m3_js_completion_rate
,CAST(CAST(m3_sx_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m3_sx_completion_rate
,CAST(m3_js_same_completion_amount AS DECIMAL(18, 2)) m3_js_same_completion_amount
,CAST(m3_sx_same_completion_amount AS DECIMAL(18, 2)) m3_sx_same_completion_amount
,CAST(CAST(m3_js_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m3_js_same_completion_rate
,CAST(CAST(m3_sx_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m3_sx_same_completion_rate
,CAST(m4_this_sale_plan AS DECIMAL(18, 2))  m4_this_sale_plan
,CAST(m4_same_sale_plan AS DECIMAL(18, 2))  m4_same_sale_plan
,CAST(m4_js_completion_amount AS DECIMAL(18, 2)) m4_js_completion_amount
,CAST(m4_sx_completion_amount AS DECIMAL(18, 2)) m4_sx_completion_amount
,CAST(CAST(m4_js_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m4_js_completion_rate
,CAST(CAST(m4_sx_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m4_sx_completion_rate
,CAST(m4_js_same_completion_amount AS DECIMAL(18, 2)) m4_js_same_completion_amount
,CAST(m4_sx_same_completion_amount AS DECIMAL(18, 2)) m4_sx_same_completion_amount
,CAST(CAST(m4_js_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m4_js_same_completion_rate
,CAST(CAST(m4_sx_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m4_sx_same_completion_rate
,CAST(m5_this_sale_plan AS DECIMAL(18, 2))  m5_this_sale_plan
,CAST(m5_same_sale_plan AS DECIMAL(18, 2))  m5_same_sale_plan
,CAST(m5_js_completion_amount AS DECIMAL(18, 2)) m5_js_completion_amount
,CAST(m5_sx_completion_amount AS DECIMAL(18, 2)) m5_sx_completion_amount
,CAST(CAST(m5_js_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m5_js_completion_rate
,CAST(CAST(m5_sx_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m5_sx_completion_rate
,CAST(m5_js_same_completion_amount AS DECIMAL(18, 2)) m5_js_same_completion_amount
,CAST(m5_sx_same_completion_amount AS DECIMAL(18, 2)) m5_sx_same_completion_amount
,CAST(CAST(m5_js_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m5_js_same_completion_rate
,CAST(CAST(m5_sx_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m5_sx_same_completion_rate
,CAST(m6_this_sale_plan AS DECIMAL(18, 2))  m6_this_sale_plan
,CAST(m6_same_sale_plan AS DECIMAL(18, 2))  m6_same_sale_plan
,CAST(m6_js_completion_amount AS DECIMAL(18, 2)) m6_js_completion_amount
,CAST(m6_sx_completion_amount AS DECIMAL(18, 2)) m6_sx_completion_amount
,CAST(CAST(m6_js_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m6_js_completion_rate
,CAST(CAST(m6_sx_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m6_sx_completion_rate
,CAST(m6_js_same_completion_amount AS DECIMAL(18, 2)) m6_js_same_completion_amount
,CAST(m6_sx_same_completion_amount AS DECIMAL(18, 2)) m6_sx_same_completion_amount
,CAST(CAST(m6_js_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m6_js_same_completion_rate
,CAST(CAST(m6_sx_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m6_sx_same_completion_rate
,CAST(m7_this_sale_plan AS DECIMAL(18, 2))  m7_this_sale_plan
,CAST(m7_same_sale_plan AS DECIMAL(18, 2))  m7_same_sale_plan
,CAST(m7_js_completion_amount AS DECIMAL(18, 2)) m7_js_completion_amount
,CAST(m7_sx_completion_amount AS DECIMAL(18, 2)) m7_sx_completion_amount
,CAST(CAST(m7_js_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m7_js_completion_rate
,CAST(CAST(m7_sx_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m7_sx_completion_rate
,CAST(m7_js_same_completion_amount AS DECIMAL(18, 2)) m7_js_same_completion_amount
,CAST(m7_sx_same_completion_amount AS DECIMAL(18, 2)) m7_sx_same_completion_amount
,CAST(CAST(m7_js_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m7_js_same_completion_rate
,CAST(CAST(m7_sx_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m7_sx_same_completion_rate
,CAST(m8_this_sale_plan AS DECIMAL(18, 2))  m8_this_sale_plan
,CAST(m8_same_sale_plan AS DECIMAL(18, 2))  m8_same_sale_plan
,CAST(m8_js_completion_amount AS DECIMAL(18, 2)) m8_js_completion_amount
,CAST(m8_sx_completion_amount AS DECIMAL(18, 2)) m8_sx_completion_amount
,CAST(CAST(m8_js_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m8_js_completion_rate
,CAST(CAST(m8_sx_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m8_sx_completion_rate
,CAST(m8_js_same_completion_amount AS DECIMAL(18, 2)) m8_js_same_completion_amount
,CAST(m8_sx_same_completion_amount AS DECIMAL(18, 2)) m8_sx_same_completion_amount
,CAST(CAST(m8_js_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m8_js_same_completion_rate
,CAST(CAST(m8_sx_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m8_sx_same_completion_rate
,CAST(m9_this_sale_plan AS DECIMAL(18, 2))  m9_this_sale_plan
,CAST(m9_same_sale_plan AS DECIMAL(18, 2))  m9_same_sale_plan
,CAST(m9_js_completion_amount AS DECIMAL(18, 2)) m9_js_completion_amount
,CAST(m9_sx_completion_amount AS DECIMAL(18, 2)) m9_sx_completion_amount
,CAST(CAST(m9_js_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m9_js_completion_rate
,CAST(CAST(m9_sx_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m9_sx_completion_rate
,CAST(m9_js_same_completion_amount AS DECIMAL(18, 2)) m9_js_same_completion_amount
,CAST(m9_sx_same_completion_amount AS DECIMAL(18, 2)) m9_sx_same_completion_amount
,CAST(CAST(m9_js_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m9_js_same_completion_rate
,CAST(CAST(m9_sx_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m9_sx_same_completion_rate
,CAST(m10_this_sale_plan AS DECIMAL(18, 2))  m10_this_sale_plan
,CAST(m10_same_sale_plan AS DECIMAL(18, 2))  m10_same_sale_plan
,CAST(m10_js_completion_amount AS DECIMAL(18, 2)) m10_js_completion_amount
,CAST(m10_sx_completion_amount AS DECIMAL(18, 2)) m10_sx_completion_amount
,CAST(CAST(m10_js_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m10_js_completion_rate
,CAST(CAST(m10_sx_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m10_sx_completion_rate
,CAST(m10_js_same_completion_amount AS DECIMAL(18, 2)) m10_js_same_completion_amount
,CAST(m10_sx_same_completion_amount AS DECIMAL(18, 2)) m10_sx_same_completion_amount
,CAST(CAST(m10_js_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m10_js_same_completion_rate
,CAST(CAST(m10_sx_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m10_sx_same_completion_rate
,CAST(m11_this_sale_plan AS DECIMAL(18, 2))  m11_this_sale_plan
,CAST(m11_same_sale_plan AS DECIMAL(18, 2))  m11_same_sale_plan
,CAST(m11_js_completion_amount AS DECIMAL(18, 2)) m11_js_completion_amount
,CAST(m11_sx_completion_amount AS DECIMAL(18, 2)) m11_sx_completion_amount
,CAST(CAST(m11_js_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m11_js_completion_rate
,CAST(CAST(m11_sx_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m11_sx_completion_rate
,CAST(m11_js_same_completion_amount AS DECIMAL(18, 2)) m11_js_same_completion_amount
,CAST(m11_sx_same_completion_amount AS DECIMAL(18, 2)) m11_sx_same_completion_amount
,CAST(CAST(m11_js_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m11_js_same_completion_rate
,CAST(CAST(m11_sx_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m11_sx_same_completion_rate
,CAST(m12_this_sale_plan AS DECIMAL(18, 2))  m12_this_sale_plan
,CAST(m12_same_sale_plan AS DECIMAL(18, 2))  m12_same_sale_plan
,CAST(m12_js_completion_amount AS DECIMAL(18, 2)) m12_js_completion_amount
,CAST(m12_sx_completion_amount AS DECIMAL(18, 2)) m12_sx_completion_amount
,CAST(CAST(m12_js_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m12_js_completion_rate
,CAST(CAST(m12_sx_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m12_sx_completion_rate
,CAST(m12_js_same_completion_amount AS DECIMAL(18, 2)) m12_js_same_completion_amount
,CAST(m12_sx_same_completion_amount AS DECIMAL(18, 2)) m12_sx_same_completion_amount
,CAST(CAST(m12_js_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m12_js_same_completion_rate
,CAST(CAST(m12_sx_same_completion_rate AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m12_sx_same_completion_rate
,CAST(CAST(m1_js_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m1_js_yearonyear_diff
,CAST(CAST(m1_sx_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m1_sx_yearonyear_diff
,CAST(CAST(m2_js_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m2_js_yearonyear_diff
,CAST(CAST(m2_sx_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m2_sx_yearonyear_diff
,CAST(CAST(m3_js_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m3_js_yearonyear_diff
,CAST(CAST(m3_sx_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m3_sx_yearonyear_diff
,CAST(CAST(m4_js_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m4_js_yearonyear_diff
,CAST(CAST(m4_sx_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m4_sx_yearonyear_diff
,CAST(CAST(m5_js_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m5_js_yearonyear_diff
,CAST(CAST(m5_sx_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m5_sx_yearonyear_diff
,CAST(CAST(m6_js_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m6_js_yearonyear_diff
,CAST(CAST(m6_sx_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m6_sx_yearonyear_diff
,CAST(CAST(m7_js_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m7_js_yearonyear_diff
,CAST(CAST(m7_sx_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m7_sx_yearonyear_diff
,CAST(CAST(m8_js_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m8_js_yearonyear_diff
,CAST(CAST(m8_sx_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m8_sx_yearonyear_diff
,CAST(CAST(m9_js_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m9_js_yearonyear_diff
,CAST(CAST(m9_sx_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m9_sx_yearonyear_diff
,CAST(CAST(m10_js_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m10_js_yearonyear_diff
,CAST(CAST(m10_sx_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m10_sx_yearonyear_diff
,CAST(CAST(m11_js_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m11_js_yearonyear_diff
,CAST(CAST(m11_sx_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m11_sx_yearonyear_diff
,CAST(CAST(m12_js_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m12_js_yearonyear_diff
,CAST(CAST(m12_sx_yearonyear_diff AS DECIMAL(18, 2)) * 100 AS VARCHAR(20)) + '%' m12_sx_yearonyear_diff
INTO @@temptable
FROM
  {0}
;
", tablename));
            // Only xs_begdate and xs_enddate are bound. The filter_* parameters belong to the
            // yearly method.
            sql.Execute(new { xs_begdate = param.Get("xs_begdate").Value, xs_enddate = param.Get("xs_enddate").Value });
            // As in the yearly method, this returns the builder's TableName after the batch that
            // ends in SELECT ... INTO @@temptable has run.
            return sql.TableName;
        }

        /// <summary>
        /// 插入传参表的汇总条件字段
        /// </summary>
        public DbObject GetSalePlanFinishAnalysisSqlSplicing(CloudParamEntity param, string tablename, params string[] temptablename)
        {
            // Returns the SQL fragments that set the grouping level, keyed by insert, filter,
            // mainfilter, groupby, orderby, where and joinwhere. Every fragment in one set refers
            // to the same two columns, so a change to one key must be repeated in all of them. The
            // query methods call this once per fragment, and each call builds a new object with
            // the same content.
            DbObject returnValue = new DbObject();
            // Only this exact string selects grouping by settlement party. Any other value goes to
            // the store branch, whether it is a different string or a value with extra spaces.
            if (param.Get("summary_condition").Value == "按一级结算方汇总")
            {
                // Settlement-party grouping fills merchanto_code and merchanto_name; depot_code
                // and depot_name stay NULL in the working table and in the output.
                returnValue.Add("insert", "merchanto_code , merchanto_name");
                // SELECT-list columns for settlement-party grouping. merchantid is aliased as
                // merchanto_code and s_name as merchanto_name. The INSERT receives them by
                // position into the columns named in insert. The UPDATEs compare them through main
                // in the where fragment.
                returnValue.Add("filter", "merchanto.merchantid merchanto_code , merchanto.s_name merchanto_name");
                // Used in the middle SELECT of the same-period sales UPDATE. It passes the key
                // columns from the aggregated subquery out to the outer level, where the where
                // fragment compares main.merchanto_code and main.merchanto_name with the working
                // table.
                returnValue.Add("mainfilter", "main.merchanto_code , main.merchanto_name");
                // Every non-aggregate column in filter must also appear here. Because both
                // merchantid and s_name are listed, each distinct pair becomes its own group. A
                // merchantid stored under two different names would therefore produce two separate
                // rows.
                returnValue.Add("groupby", "merchanto.merchantid , merchanto.s_name");
                // Appears only in the INSERT. SQL Server assigns IDENTITY values in the order
                // given by an INSERT ... SELECT ... ORDER BY. The working table's id therefore
                // follows merchantid and then name, and the output rows carry that id.
                returnValue.Add("orderby", "merchanto.merchantid , merchanto.s_name");
                // Finds the working-table row by both code and name. If either one is NULL, the
                // equality fails and the row is not updated.
                returnValue.Add("where", string.Format("main.merchanto_code = {0}.merchanto_code AND main.merchanto_name = {1}.merchanto_name", tablename, tablename));
                // The same pair of keys is used to join last year's sales to the stored
                // this-period row.
                returnValue.Add("joinwhere", "main.merchanto_code = spfca.merchanto_code AND main.merchanto_name = spfca.merchanto_name");
            }
            else
            {
                // Store grouping, used for every other value of summary_condition. merchanto_code
                // and merchanto_name stay NULL.
                returnValue.Add("insert", "depot_code , depot_name");
                // SELECT-list columns for store grouping. depotid is aliased as depot_code and
                // s_name as depot_name, and they are inserted by position into the depot_code and
                // depot_name columns named in insert. The settlement-party columns of the working
                // table are never filled in this branch.
                returnValue.Add("filter", "depot.depotid depot_code , depot.s_name depot_name");
                // Passes the store key out of the aggregated last-year subquery so that the outer
                // UPDATE can match on main.depot_code and main.depot_name through the where
                // fragment below.
                returnValue.Add("mainfilter", "main.depot_code , main.depot_name");
                // Has to list exactly the non-aggregate columns in filter for the grouped SELECTs
                // to compile. Each distinct pair of depotid and s_name becomes one row, so a store
                // appears once per name it is recorded under.
                returnValue.Add("groupby", "depot.depotid , depot.s_name");
                // Only the INSERT uses this. It fixes the order in which IDENTITY ids are handed
                // out, so id follows depotid and then store name.
                returnValue.Add("orderby", "depot.depotid , depot.s_name");
                // Matches working-table rows by store code and store name together, so a NULL in
                // either one leaves the row unmatched.
                returnValue.Add("where", string.Format("main.depot_code = {0}.depot_code AND main.depot_name = {1}.depot_name", tablename, tablename));
                // Pairs last year's aggregated store sales (main) with the stored this-period row
                // (spfca) by code and name. In every statement, both values are read from b_depot
                // through the same filter aliases, so a row inserted by the first statement is
                // found again by the later ones in the same batch.
                returnValue.Add("joinwhere", "main.depot_code = spfca.depot_code AND main.depot_name = spfca.depot_name");
            }

            // The returned object depends only on summary_condition and tablename. Each repeated
            // call made by the query methods therefore yields the same seven fragments, which
            // callers read with GetString by key.
            return returnValue;
        }
    }
}
