/*
 * Builds SQL Server report queries over the topic_report_* tables and hands them to a
 * SqlBuilderEntity. The QueryReport methods return the builder's TableName rather than rows. Each
 * one reads filters from CloudParamEntity and turns filter_pricetype into a suffix of 1 or 2,
 * which picks between paired columns such as saleAmt1 and saleAmt2. It then picks a fixed SQL
 * template by the level string and fills it with string.Format. The builder runs with an empty
 * parameter object, so values are inlined into the text: depot ids and codes go through SqlNumber,
 * and the plan fields written by insertDepotPlan go through SqlText. The remaining methods read
 * lookup names and saved plans, or replace a draft plan row.
 */
using System;
using System.Globalization;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;
using System.Data.SqlClient;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// The class has no fields. Each report method builds its own SqlBuilderEntity from the
    /// DbFactory it is given, so calls on one instance share no state and need no particular order.
    /// </summary>
    public class DATopicReport
    {
        /// <summary>
        /// 查询商品分析
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="param">参数</param>
        /// <param name="depot_id">根据那个门店查询</param>
        /// <param name="level">分析层级</param>
        /// <returns>查询结果的表名</returns>
        public string QueryReport1052120(DbFactory db, CloudParamEntity param,string depot_id,string level)
        {
            // depot_id is formatted without quotes into the WHERE clause, so it must be a plain
            // number. SqlNumber throws ArgumentException before any SQL is built if it is not:
            // '12' passes, while '12;' or an empty string throws.
            depot_id = SqlNumber(depot_id);
            // level becomes the groupby_type literal in the WHERE clause, so it gets the same
            // numeric check. Unlike in QueryReport1052121, it is never compared with fixed strings
            // here.
            level = SqlNumber(level);
            //获得是否过滤零售数量
            bool filter_zero = param.Get("filter_zero").ToBool();

            // Stays empty when filter_zero is true, so every group for the depot and level is
            // kept.
            string filter_zero_str = "";

            // When filter_zero is false, only group_ids that have at least one row with a
            // saleCount other than 0 survive the extra condition.
            if (!filter_zero)
            {
                // The subquery has no depot_id or groupby_type condition. A group_id therefore
                // qualifies if any row for it anywhere in topic_report_goods_analyze has a nonzero
                // saleCount, not only the rows selected here. The leading and trailing spaces let
                // the fragment sit between the groupby_type condition and ORDER BY.
                filter_zero_str = " and group_id in (select a.group_id from topic_report_goods_analyze a where a.saleCount<>0) ";
            }
            //获取按哪种价格进行分组
            string grade_flag = param.Get("filter_pricetype").Value == "按结算价" ? "1" : "2";

            SqlBuilderEntity b = new SqlBuilderEntity(db);

            // {1} is grade_flag: '1' when filter_pricetype is exactly 按结算价 and '2' for any other
            // value. So saleAmt{1} becomes saleAmt1 or saleAmt2, and the same suffix is applied to
            // every rate column, each aliased back to an unsuffixed name. {0} is depot_id, {2} is
            // level as a numeric literal, and {3} is the optional zero-sale filter. The CASE turns
            // date_type codes 10 to 32 into period labels, and any other code gets an empty
            // string.
            string sql = string.Format(@"
SELECT *,
CASE date_type WHEN 10 THEN '本期'
               WHEN 20 THEN '环比'
               WHEN 21 THEN '环比增长率'
               WHEN 22 THEN '环比增长值'
               WHEN 30 THEN '同比'
               WHEN 31 THEN '同比增长率'
               WHEN 32 THEN '同比增长值'
               ELSE '' END AS timeScope,
saleAmt{1} as saleAmt,
customerPrice{1} as customerPrice,
unitPrice{1} as unitPrice,
discountRate{1} as discountRate,
profitRate{1} as profitRate,
vipSaleRate{1} as vipSaleRate,
newVipSaleRate{1} as newVipSaleRate,
oldVipSaleRate{1} as oldVipSaleRate,
proportionRate{1} as proportionRate,
empRate{1} as empRate
into @@temptable
FROM topic_report_goods_analyze
WHERE depot_id={0} AND groupby_type={2} {3} order by group_id asc,date_type ASC", depot_id, grade_flag, level, filter_zero_str);

            //加入权限过滤
            b.AddPowerStyle(param);
            // The report text is appended only after AddPowerStyle has been called on the same
            // builder. Keeping this order puts anything that call adds to b.Sql ahead of the
            // report query.
            b.Sql.AppendLine(sql);
            // An empty anonymous object is passed because every value is already inlined by
            // string.Format and nothing is bound as a parameter. That is why depot_id and level
            // were checked by SqlNumber first.
            b.Execute(new { });
            // Only the builder's TableName comes back. The query's rows are written INTO
            // @@temptable rather than returned to this method.
            return b.TableName;
        }

        /// <summary>
        /// 查询销售概况分析
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="param">参数</param>
        /// <param name="depot_id">根据那个门店查询</param>
        /// <param name="level">分析层级</param>
        /// <returns>查询结果的表名</returns>
        public string QueryReport1052121(DbFactory db, CloudParamEntity param, string depot_id, string level, string filedNames = "")
        {
            // Only depot_id is inlined as a number in the templates below. level is compared with
            // the literals "1" to "6" and never reaches the SQL text, so it needs no check. A
            // level outside that set leaves sql as the empty string, and that empty string is
            // still appended and executed.
            depot_id = SqlNumber(depot_id);
            //获取按哪种价格进行分组
            string grade_flag = param.Get("filter_pricetype").Value == "按结算价" ? "1" : "2";

            SqlBuilderEntity b = new SqlBuilderEntity(db);

            // At most one branch assigns sql. The branches are separate ifs, but each tests a
            // different literal, so no two can match the same level.
            string sql = "";

            // Level 1 summarises the whole depot over ten time_type buckets (10, 20 … 100), each
            // as plan, sales and completion rate. bq, hb and tb each filter one date_type (10, 20,
            // 30) and group by it, so each holds at most one row. The union then adds derived
            // rows: date_type 21 is (bq−hb)/hb and 22 is bq−hb, column by column, and 31/32 do the
            // same against tb. For example, sales of 120 in bq and 100 in hb give 0.2 in row 21
            // and 20 in row 22.
            if (level == "1")
            {
                // With ANSI_WARNINGS and ARITHABORT both OFF, SQL Server returns NULL instead of
                // raising an error on division by zero. A bucket with sales 80 and plan 100 gets a
                // completion rate of 0.8; with plan 0 it gets NULL, and the report still runs.
                // FROM bq,hb is a cross join of one-row sets, so if hb has no row, rows 21 and 22
                // are missing. UNION matches columns by position, so each literal code must stay
                // first, like date_type in bq. UNION also drops duplicate rows. Rate columns grow
                // too: 0.8 against 0.5 gives 0.6.
                sql = string.Format(@"
SET ANSI_WARNINGS OFF; 
 SET ARITHABORT OFF;
 
--第一层
WITH bq AS(
SELECT 
MAX(date_type) AS 'date_type',
SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日计划金额',
SUM(CASE time_type WHEN 10 THEN saleAmt{1} ELSE 0 end)'昨日销售金额',
SUM(CASE time_type WHEN 10 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日完成率',
SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年计划金额',
SUM(CASE time_type WHEN 20 THEN saleAmt{1} ELSE 0 end)'全年销售金额',
SUM(CASE time_type WHEN 20 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年完成率',
SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段计划金额',
SUM(CASE time_type WHEN 30 THEN saleAmt{1} ELSE 0 end)'时间段销售金额',
SUM(CASE time_type WHEN 30 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段完成率',
SUM(CASE time_type WHEN 40 THEN salePlan ELSE 0 end)'近3天计划金额',
SUM(CASE time_type WHEN 40 THEN saleAmt{1} ELSE 0 end)'近3天销售金额',
SUM(CASE time_type WHEN 40 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 40 THEN salePlan ELSE 0 end)'近3天完成率',
SUM(CASE time_type WHEN 50 THEN salePlan ELSE 0 end)'近7天计划金额',
SUM(CASE time_type WHEN 50 THEN saleAmt{1} ELSE 0 end)'近7天销售金额',
SUM(CASE time_type WHEN 50 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 50 THEN salePlan ELSE 0 end)'近7天完成率',
SUM(CASE time_type WHEN 60 THEN salePlan ELSE 0 end)'近15天计划金额',
SUM(CASE time_type WHEN 60 THEN saleAmt{1} ELSE 0 end)'近15天销售金额',
SUM(CASE time_type WHEN 60 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 60 THEN salePlan ELSE 0 end)'近15天完成率',
SUM(CASE time_type WHEN 70 THEN salePlan ELSE 0 end)'近30天计划金额',
SUM(CASE time_type WHEN 70 THEN saleAmt{1} ELSE 0 end)'近30天销售金额',
SUM(CASE time_type WHEN 70 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 70 THEN salePlan ELSE 0 end)'近30天完成率',
SUM(CASE time_type WHEN 80 THEN salePlan ELSE 0 end)'近45天计划金额',
SUM(CASE time_type WHEN 80 THEN saleAmt{1} ELSE 0 end)'近45天销售金额',
SUM(CASE time_type WHEN 80 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 80 THEN salePlan ELSE 0 end)'近45天完成率',
SUM(CASE time_type WHEN 90 THEN salePlan ELSE 0 end)'近60天计划金额',
SUM(CASE time_type WHEN 90 THEN saleAmt{1} ELSE 0 end)'近60天销售金额',
SUM(CASE time_type WHEN 90 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 90 THEN salePlan ELSE 0 end)'近60天完成率',
SUM(CASE time_type WHEN 100 THEN salePlan ELSE 0 end)'近90天计划金额',
SUM(CASE time_type WHEN 100 THEN saleAmt{1} ELSE 0 end)'近90天销售金额',
SUM(CASE time_type WHEN 100 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 100 THEN salePlan ELSE 0 end)'近90天完成率'
FROM dbo.topic_report_target_analyze_metadata1
WHERE depot_id={0} AND date_type=10
GROUP BY date_type
),

hb AS (
SELECT 
MAX(date_type) AS 'date_type',
SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日计划金额',
SUM(CASE time_type WHEN 10 THEN saleAmt{1} ELSE 0 end)'昨日销售金额',
SUM(CASE time_type WHEN 10 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日完成率',
SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年计划金额',
SUM(CASE time_type WHEN 20 THEN saleAmt{1} ELSE 0 end)'全年销售金额',
SUM(CASE time_type WHEN 20 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年完成率',
SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段计划金额',
SUM(CASE time_type WHEN 30 THEN saleAmt{1} ELSE 0 end)'时间段销售金额',
SUM(CASE time_type WHEN 30 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段完成率',
SUM(CASE time_type WHEN 40 THEN salePlan ELSE 0 end)'近3天计划金额',
SUM(CASE time_type WHEN 40 THEN saleAmt{1} ELSE 0 end)'近3天销售金额',
SUM(CASE time_type WHEN 40 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 40 THEN salePlan ELSE 0 end)'近3天完成率',
SUM(CASE time_type WHEN 50 THEN salePlan ELSE 0 end)'近7天计划金额',
SUM(CASE time_type WHEN 50 THEN saleAmt{1} ELSE 0 end)'近7天销售金额',
SUM(CASE time_type WHEN 50 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 50 THEN salePlan ELSE 0 end)'近7天完成率',
SUM(CASE time_type WHEN 60 THEN salePlan ELSE 0 end)'近15天计划金额',
SUM(CASE time_type WHEN 60 THEN saleAmt{1} ELSE 0 end)'近15天销售金额',
SUM(CASE time_type WHEN 60 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 60 THEN salePlan ELSE 0 end)'近15天完成率',
SUM(CASE time_type WHEN 70 THEN salePlan ELSE 0 end)'近30天计划金额',
SUM(CASE time_type WHEN 70 THEN saleAmt{1} ELSE 0 end)'近30天销售金额',
SUM(CASE time_type WHEN 70 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 70 THEN salePlan ELSE 0 end)'近30天完成率',
SUM(CASE time_type WHEN 80 THEN salePlan ELSE 0 end)'近45天计划金额',
SUM(CASE time_type WHEN 80 THEN saleAmt{1} ELSE 0 end)'近45天销售金额',
SUM(CASE time_type WHEN 80 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 80 THEN salePlan ELSE 0 end)'近45天完成率',
SUM(CASE time_type WHEN 90 THEN salePlan ELSE 0 end)'近60天计划金额',
SUM(CASE time_type WHEN 90 THEN saleAmt{1} ELSE 0 end)'近60天销售金额',
SUM(CASE time_type WHEN 90 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 90 THEN salePlan ELSE 0 end)'近60天完成率',
SUM(CASE time_type WHEN 100 THEN salePlan ELSE 0 end)'近90天计划金额',
SUM(CASE time_type WHEN 100 THEN saleAmt{1} ELSE 0 end)'近90天销售金额',
SUM(CASE time_type WHEN 100 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 100 THEN salePlan ELSE 0 end)'近90天完成率'

FROM dbo.topic_report_target_analyze_metadata1
WHERE depot_id={0} AND date_type=20
GROUP BY date_type
),

tb AS (
SELECT 
MAX(date_type) AS 'date_type',
SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日计划金额',
SUM(CASE time_type WHEN 10 THEN saleAmt{1} ELSE 0 end)'昨日销售金额',
SUM(CASE time_type WHEN 10 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日完成率',
SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年计划金额',
SUM(CASE time_type WHEN 20 THEN saleAmt{1} ELSE 0 end)'全年销售金额',
SUM(CASE time_type WHEN 20 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年完成率',
SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段计划金额',
SUM(CASE time_type WHEN 30 THEN saleAmt{1} ELSE 0 end)'时间段销售金额',
SUM(CASE time_type WHEN 30 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段完成率',
SUM(CASE time_type WHEN 40 THEN salePlan ELSE 0 end)'近3天计划金额',
SUM(CASE time_type WHEN 40 THEN saleAmt{1} ELSE 0 end)'近3天销售金额',
SUM(CASE time_type WHEN 40 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 40 THEN salePlan ELSE 0 end)'近3天完成率',
SUM(CASE time_type WHEN 50 THEN salePlan ELSE 0 end)'近7天计划金额',
SUM(CASE time_type WHEN 50 THEN saleAmt{1} ELSE 0 end)'近7天销售金额',
SUM(CASE time_type WHEN 50 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 50 THEN salePlan ELSE 0 end)'近7天完成率',
SUM(CASE time_type WHEN 60 THEN salePlan ELSE 0 end)'近15天计划金额',
SUM(CASE time_type WHEN 60 THEN saleAmt{1} ELSE 0 end)'近15天销售金额',
SUM(CASE time_type WHEN 60 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 60 THEN salePlan ELSE 0 end)'近15天完成率',
SUM(CASE time_type WHEN 70 THEN salePlan ELSE 0 end)'近30天计划金额',
SUM(CASE time_type WHEN 70 THEN saleAmt{1} ELSE 0 end)'近30天销售金额',
SUM(CASE time_type WHEN 70 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 70 THEN salePlan ELSE 0 end)'近30天完成率',
SUM(CASE time_type WHEN 80 THEN salePlan ELSE 0 end)'近45天计划金额',
SUM(CASE time_type WHEN 80 THEN saleAmt{1} ELSE 0 end)'近45天销售金额',
SUM(CASE time_type WHEN 80 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 80 THEN salePlan ELSE 0 end)'近45天完成率',
SUM(CASE time_type WHEN 90 THEN salePlan ELSE 0 end)'近60天计划金额',
SUM(CASE time_type WHEN 90 THEN saleAmt{1} ELSE 0 end)'近60天销售金额',
SUM(CASE time_type WHEN 90 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 90 THEN salePlan ELSE 0 end)'近60天完成率',
SUM(CASE time_type WHEN 100 THEN salePlan ELSE 0 end)'近90天计划金额',
SUM(CASE time_type WHEN 100 THEN saleAmt{1} ELSE 0 end)'近90天销售金额',
SUM(CASE time_type WHEN 100 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 100 THEN salePlan ELSE 0 end)'近90天完成率'

FROM dbo.topic_report_target_analyze_metadata1
WHERE depot_id={0} AND date_type=30
GROUP BY date_type
)

SELECT 
case date_type 
when 10 then '本期'
when 20 then '环比'
when 21 then '环比增长率'
when 22 then '环比增长值'
when 30 then '同比'
when 31 then '同比增长率'
when 32 then '同比增长值'
else '' end as '期间',
*  into @@temptable FROM (
SELECT * FROM bq
UNION
SELECT * FROM hb
UNION
SELECT 
21,
(bq.昨日计划金额-hb.昨日计划金额)/hb.昨日计划金额,
(bq.昨日销售金额-hb.昨日销售金额)/hb.昨日销售金额,
(bq.昨日完成率-hb.昨日完成率)/hb.昨日完成率,
(bq.全年计划金额-hb.全年计划金额)/hb.全年计划金额,
(bq.全年销售金额-hb.全年销售金额)/hb.全年销售金额,
(bq.全年完成率-hb.全年完成率)/hb.全年完成率,
(bq.时间段计划金额-hb.时间段计划金额)/hb.时间段计划金额,
(bq.时间段销售金额-hb.时间段销售金额)/hb.时间段销售金额,
(bq.时间段完成率-hb.时间段完成率)/hb.时间段完成率,
(bq.近3天计划金额-hb.近3天计划金额)/hb.近3天计划金额,
(bq.近3天销售金额-hb.近3天销售金额)/hb.近3天销售金额,
(bq.近3天完成率-hb.近3天完成率)/hb.近3天完成率,
(bq.近7天计划金额-hb.近7天计划金额)/hb.近7天计划金额,
(bq.近7天销售金额-hb.近7天销售金额)/hb.近7天销售金额,
(bq.近7天完成率-hb.近7天完成率)/hb.近7天完成率,
(bq.近15天计划金额-hb.近15天计划金额)/hb.近15天计划金额,
(bq.近15天销售金额-hb.近15天销售金额)/hb.近15天销售金额,
(bq.近15天完成率-hb.近15天完成率)/hb.近15天完成率,
(bq.近30天计划金额-hb.近30天计划金额)/hb.近30天计划金额,
(bq.近30天销售金额-hb.近30天销售金额)/hb.近30天销售金额,
(bq.近30天完成率-hb.近30天完成率)/hb.近30天完成率,
(bq.近45天计划金额-hb.近45天计划金额)/hb.近45天计划金额,
(bq.近45天销售金额-hb.近45天销售金额)/hb.近45天销售金额,
(bq.近45天完成率-hb.近45天完成率)/hb.近45天完成率,
(bq.近60天计划金额-hb.近60天计划金额)/hb.近60天计划金额,
(bq.近60天销售金额-hb.近60天销售金额)/hb.近60天销售金额,
(bq.近60天完成率-hb.近60天完成率)/hb.近60天完成率,
(bq.近90天计划金额-hb.近90天计划金额)/hb.近90天计划金额,
(bq.近90天销售金额-hb.近90天销售金额)/hb.近90天销售金额,
(bq.近90天完成率-hb.近90天完成率)/hb.近90天完成率
FROM bq,hb
UNION
SELECT 
22,
(bq.昨日计划金额-hb.昨日计划金额),
(bq.昨日销售金额-hb.昨日销售金额),
(bq.昨日完成率-hb.昨日完成率),
(bq.全年计划金额-hb.全年计划金额),
(bq.全年销售金额-hb.全年销售金额),
(bq.全年完成率-hb.全年完成率),
(bq.时间段计划金额-hb.时间段计划金额),
(bq.时间段销售金额-hb.时间段销售金额),
(bq.时间段完成率-hb.时间段完成率),
(bq.近3天计划金额-hb.近3天计划金额),
(bq.近3天销售金额-hb.近3天销售金额),
(bq.近3天完成率-hb.近3天完成率),
(bq.近7天计划金额-hb.近7天计划金额),
(bq.近7天销售金额-hb.近7天销售金额),
(bq.近7天完成率-hb.近7天完成率),
(bq.近15天计划金额-hb.近15天计划金额),
(bq.近15天销售金额-hb.近15天销售金额),
(bq.近15天完成率-hb.近15天完成率),
(bq.近30天计划金额-hb.近30天计划金额),
(bq.近30天销售金额-hb.近30天销售金额),
(bq.近30天完成率-hb.近30天完成率),
(bq.近45天计划金额-hb.近45天计划金额),
(bq.近45天销售金额-hb.近45天销售金额),
(bq.近45天完成率-hb.近45天完成率),
(bq.近60天计划金额-hb.近60天计划金额),
(bq.近60天销售金额-hb.近60天销售金额),
(bq.近60天完成率-hb.近60天完成率),
(bq.近90天计划金额-hb.近90天计划金额),
(bq.近90天销售金额-hb.近90天销售金额),
(bq.近90天完成率-hb.近90天完成率)
FROM bq,hb
UNION
SELECT * FROM tb
UNION
SELECT 
31,
(bq.昨日计划金额-tb.昨日计划金额)/tb.昨日计划金额,
(bq.昨日销售金额-tb.昨日销售金额)/tb.昨日销售金额,
(bq.昨日完成率-tb.昨日完成率)/tb.昨日完成率,
(bq.全年计划金额-tb.全年计划金额)/tb.全年计划金额,
(bq.全年销售金额-tb.全年销售金额)/tb.全年销售金额,
(bq.全年完成率-tb.全年完成率)/tb.全年完成率,
(bq.时间段计划金额-tb.时间段计划金额)/tb.时间段计划金额,
(bq.时间段销售金额-tb.时间段销售金额)/tb.时间段销售金额,
(bq.时间段完成率-tb.时间段完成率)/tb.时间段完成率,
(bq.近3天计划金额-tb.近3天计划金额)/tb.近3天计划金额,
(bq.近3天销售金额-tb.近3天销售金额)/tb.近3天销售金额,
(bq.近3天完成率-tb.近3天完成率)/tb.近3天完成率,
(bq.近7天计划金额-tb.近7天计划金额)/tb.近7天计划金额,
(bq.近7天销售金额-tb.近7天销售金额)/tb.近7天销售金额,
(bq.近7天完成率-tb.近7天完成率)/tb.近7天完成率,
(bq.近15天计划金额-tb.近15天计划金额)/tb.近15天计划金额,
(bq.近15天销售金额-tb.近15天销售金额)/tb.近15天销售金额,
(bq.近15天完成率-tb.近15天完成率)/tb.近15天完成率,
(bq.近30天计划金额-tb.近30天计划金额)/tb.近30天计划金额,
(bq.近30天销售金额-tb.近30天销售金额)/tb.近30天销售金额,
(bq.近30天完成率-tb.近30天完成率)/tb.近30天完成率,
(bq.近45天计划金额-tb.近45天计划金额)/tb.近45天计划金额,
(bq.近45天销售金额-tb.近45天销售金额)/tb.近45天销售金额,
(bq.近45天完成率-tb.近45天完成率)/tb.近45天完成率,
(bq.近60天计划金额-tb.近60天计划金额)/tb.近60天计划金额,
(bq.近60天销售金额-tb.近60天销售金额)/tb.近60天销售金额,
(bq.近60天完成率-tb.近60天完成率)/tb.近60天完成率,
(bq.近90天计划金额-tb.近90天计划金额)/tb.近90天计划金额,
(bq.近90天销售金额-tb.近90天销售金额)/tb.近90天销售金额,
(bq.近90天完成率-tb.近90天完成率)/tb.近90天完成率
FROM bq,tb
UNION
SELECT 
32,
(bq.昨日计划金额-tb.昨日计划金额),
(bq.昨日销售金额-tb.昨日销售金额),
(bq.昨日完成率-tb.昨日完成率),
(bq.全年计划金额-tb.全年计划金额),
(bq.全年销售金额-tb.全年销售金额),
(bq.全年完成率-tb.全年完成率),
(bq.时间段计划金额-tb.时间段计划金额),
(bq.时间段销售金额-tb.时间段销售金额),
(bq.时间段完成率-tb.时间段完成率),
(bq.近3天计划金额-tb.近3天计划金额),
(bq.近3天销售金额-tb.近3天销售金额),
(bq.近3天完成率-tb.近3天完成率),
(bq.近7天计划金额-tb.近7天计划金额),
(bq.近7天销售金额-tb.近7天销售金额),
(bq.近7天完成率-tb.近7天完成率),
(bq.近15天计划金额-tb.近15天计划金额),
(bq.近15天销售金额-tb.近15天销售金额),
(bq.近15天完成率-tb.近15天完成率),
(bq.近30天计划金额-tb.近30天计划金额),
(bq.近30天销售金额-tb.近30天销售金额),
(bq.近30天完成率-tb.近30天完成率),
(bq.近45天计划金额-tb.近45天计划金额),
(bq.近45天销售金额-tb.近45天销售金额),
(bq.近45天完成率-tb.近45天完成率),
(bq.近60天计划金额-tb.近60天计划金额),
(bq.近60天销售金额-tb.近60天销售金额),
(bq.近60天完成率-tb.近60天完成率),
(bq.近90天计划金额-tb.近90天计划金额),
(bq.近90天销售金额-tb.近90天销售金额),
(bq.近90天完成率-tb.近90天完成率)
FROM bq,tb) a
", depot_id, grade_flag);
            }

            // Level 2 keeps only buckets 10, 20 and 30. It adds member-sales columns taken from
            // topic_report_target_analyze_metadata2.
            if (level == "2")
            {
                // t1 is the same set of period rows as level 1: 10, 20, 21, 22, 30, 31 and 32 when
                // all base periods exist. t2 groups metadata2 by date_type for the depot and
                // computes each member share as its sum over SUM(saleAmt{1}); for example,
                // vipSaleAmt 30 out of saleAmt 120 gives 0.25. The LEFT JOIN keeps every t1 row. A
                // date_type with no t2 row gets NULL member columns, which includes the derived
                // codes unless metadata2 stores them.
                sql = string.Format(@"
SET ANSI_WARNINGS OFF; 
SET ARITHABORT OFF;
 
--第二层
WITH bq AS(
SELECT 
MAX(date_type) AS date_type,
SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日计划金额',
SUM(CASE time_type WHEN 10 THEN saleAmt{1} ELSE 0 end)'昨日销售金额',
SUM(CASE time_type WHEN 10 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日完成率',
SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年计划金额',
SUM(CASE time_type WHEN 20 THEN saleAmt{1} ELSE 0 end)'全年销售金额',
SUM(CASE time_type WHEN 20 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年完成率',
SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段计划金额',
SUM(CASE time_type WHEN 30 THEN saleAmt{1} ELSE 0 end)'时间段销售金额',
SUM(CASE time_type WHEN 30 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段完成率'

FROM dbo.topic_report_target_analyze_metadata1
WHERE depot_id={0} AND date_type=10
GROUP BY date_type
),

hb AS (
SELECT 
MAX(date_type) AS date_type,
SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日计划金额',
SUM(CASE time_type WHEN 10 THEN saleAmt{1} ELSE 0 end)'昨日销售金额',
SUM(CASE time_type WHEN 10 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日完成率',
SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年计划金额',
SUM(CASE time_type WHEN 20 THEN saleAmt{1} ELSE 0 end)'全年销售金额',
SUM(CASE time_type WHEN 20 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年完成率',
SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段计划金额',
SUM(CASE time_type WHEN 30 THEN saleAmt{1} ELSE 0 end)'时间段销售金额',
SUM(CASE time_type WHEN 30 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段完成率'
FROM dbo.topic_report_target_analyze_metadata1
WHERE depot_id={0} AND date_type=20
GROUP BY date_type
),

tb AS (
SELECT 
MAX(date_type) AS date_type,
SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日计划金额',
SUM(CASE time_type WHEN 10 THEN saleAmt{1} ELSE 0 end)'昨日销售金额',
SUM(CASE time_type WHEN 10 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日完成率',
SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年计划金额',
SUM(CASE time_type WHEN 20 THEN saleAmt{1} ELSE 0 end)'全年销售金额',
SUM(CASE time_type WHEN 20 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年完成率',
SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段计划金额',
SUM(CASE time_type WHEN 30 THEN saleAmt{1} ELSE 0 end)'时间段销售金额',
SUM(CASE time_type WHEN 30 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段完成率'
FROM dbo.topic_report_target_analyze_metadata1
WHERE depot_id={0} AND date_type=30
GROUP BY date_type
),

t1 AS(
SELECT * FROM bq
UNION
SELECT * FROM hb
UNION
SELECT 
21,
(bq.昨日计划金额-hb.昨日计划金额)/hb.昨日计划金额,
(bq.昨日销售金额-hb.昨日销售金额)/hb.昨日销售金额,
(bq.昨日完成率-hb.昨日完成率)/hb.昨日完成率,
(bq.全年计划金额-hb.全年计划金额)/hb.全年计划金额,
(bq.全年销售金额-hb.全年销售金额)/hb.全年销售金额,
(bq.全年完成率-hb.全年完成率)/hb.全年完成率,
(bq.时间段计划金额-hb.时间段计划金额)/hb.时间段计划金额,
(bq.时间段销售金额-hb.时间段销售金额)/hb.时间段销售金额,
(bq.时间段完成率-hb.时间段完成率)/hb.时间段完成率
FROM bq,hb
UNION
SELECT 
22,
(bq.昨日计划金额-hb.昨日计划金额),
(bq.昨日销售金额-hb.昨日销售金额),
(bq.昨日完成率-hb.昨日完成率),
(bq.全年计划金额-hb.全年计划金额),
(bq.全年销售金额-hb.全年销售金额),
(bq.全年完成率-hb.全年完成率),
(bq.时间段计划金额-hb.时间段计划金额),
(bq.时间段销售金额-hb.时间段销售金额),
(bq.时间段完成率-hb.时间段完成率)

FROM bq,hb
UNION
SELECT * FROM tb
UNION
SELECT 
31,
(bq.昨日计划金额-tb.昨日计划金额)/tb.昨日计划金额,
(bq.昨日销售金额-tb.昨日销售金额)/tb.昨日销售金额,
(bq.昨日完成率-tb.昨日完成率)/tb.昨日完成率,
(bq.全年计划金额-tb.全年计划金额)/tb.全年计划金额,
(bq.全年销售金额-tb.全年销售金额)/tb.全年销售金额,
(bq.全年完成率-tb.全年完成率)/tb.全年完成率,
(bq.时间段计划金额-tb.时间段计划金额)/tb.时间段计划金额,
(bq.时间段销售金额-tb.时间段销售金额)/tb.时间段销售金额,
(bq.时间段完成率-tb.时间段完成率)/tb.时间段完成率
FROM bq,tb
UNION
SELECT 
32,
(bq.昨日计划金额-tb.昨日计划金额),
(bq.昨日销售金额-tb.昨日销售金额),
(bq.昨日完成率-tb.昨日完成率),
(bq.全年计划金额-tb.全年计划金额),
(bq.全年销售金额-tb.全年销售金额),
(bq.全年完成率-tb.全年完成率),
(bq.时间段计划金额-tb.时间段计划金额),
(bq.时间段销售金额-tb.时间段销售金额),
(bq.时间段完成率-tb.时间段完成率)
FROM bq,tb),

t2 AS(SELECT MAX(date_type) AS date_type,
SUM(noVipSaleAmt{1}) AS noVipSaleAmt,
SUM(noVipSaleAmt{1})/SUM(saleAmt{1}) AS noVipSaleRate,
SUM(vipSaleAmt{1}) AS vipSaleAmt,
SUM(vipSaleAmt{1})/SUM(saleAmt{1}) AS vipSaleRate,
SUM(newVipSaleAmt{1}) AS newVipSaleAmt,
SUM(newVipSaleAmt{1})/SUM(saleAmt{1}) AS newVipSaleRate,
SUM(oldVipSaleAmt{1}) AS oldVipSaleAmt,
SUM(oldVipSaleAmt{1})/SUM(saleAmt{1}) AS oldVipSaleRate
  FROM [dbo].[topic_report_target_analyze_metadata2]
where depot_id={0}
  GROUP BY date_type)
  
SELECT case t1.date_type 
when 10 then '本期'
when 20 then '环比'
when 21 then '环比增长率'
when 22 then '环比增长值'
when 30 then '同比'
when 31 then '同比增长率'
when 32 then '同比增长值'
else '' end as '期间',t1.*,
t2.noVipSaleAmt,
t2.noVipSaleRate,
t2.vipSaleAmt,
t2.vipSaleRate,
t2.newVipSaleAmt,
t2.newVipSaleRate,
t2.oldVipSaleAmt,
t2.oldVipSaleRate
into @@temptable
FROM t1 LEFT JOIN t2 ON t1.date_type=t2.date_type
", depot_id, grade_flag);
            }

            // Level 3 builds the level-2 period rows into #main, then joins nine tables made by
            // dbo.procTopicDepotTargetAnalyzeDoPIVOT. Its extra columns come from filedNames
            // rather than from grade_flag. filedNames is inlined twice: in SUB's select list,
            // where a to i are the nine tables, and after a.* in the outer query, where a is #main
            // and b is SUB. Its text must therefore be valid in both places. SUB's INNER JOINs
            // keep only date_types present in all nine tables, and the LEFT JOIN keeps every #main
            // row.
            if (level == "3")
            {
                // The nine table names are TEMP plus dbo.func_newid(). Each is passed to the
                // procedure with depot_id, 0, one of 1003/1007/1017, and 1, 2 or 3. The later text
                // joins them as tables by date_type, so each call must leave such a table behind.
                // Because table names cannot be variables in static T-SQL, the final query is
                // assembled in @sql and run with EXEC. #main, created in the outer batch, is
                // visible inside that EXEC. The template hard-codes saleAmt1, and only depot_id
                // and filedNames are formatted in. The CATCH block drops whichever of the nine
                // tables exist.
                sql = string.Format(@"
 SET ANSI_WARNINGS OFF; 
 SET ARITHABORT OFF;
 
 DECLARE @t1 VARCHAR(50);
 DECLARE @t2 VARCHAR(50);
 DECLARE @t3 VARCHAR(50);
 DECLARE @t4 VARCHAR(50);
 DECLARE @t5 VARCHAR(50);
 DECLARE @t6 VARCHAR(50);
 DECLARE @t7 VARCHAR(50);
 DECLARE @t8 VARCHAR(50);
 DECLARE @t9 VARCHAR(50);
 DECLARE @temp VARCHAR(50);
 SELECT 
 @t1='TEMP'+dbo.func_newid(),
 @t2='TEMP'+dbo.func_newid(),
 @t3='TEMP'+dbo.func_newid(),
 @t4='TEMP'+dbo.func_newid(),
 @t5='TEMP'+dbo.func_newid(),
 @t6='TEMP'+dbo.func_newid(),
 @t7='TEMP'+dbo.func_newid(),
 @t8='TEMP'+dbo.func_newid(),
 @t9='TEMP'+dbo.func_newid();

BEGIN TRY

IF OBJECT_ID('tempdb.dbo.#main') IS NOT NULL DROP TABLE #main;

EXEC dbo.procTopicDepotTargetAnalyzeDoPIVOT @t1,{0},0,1003,1;
EXEC dbo.procTopicDepotTargetAnalyzeDoPIVOT @t2,{0},0,1003,2;
EXEC dbo.procTopicDepotTargetAnalyzeDoPIVOT @t3,{0},0,1003,3;
EXEC dbo.procTopicDepotTargetAnalyzeDoPIVOT @t4,{0},0,1007,1;
EXEC dbo.procTopicDepotTargetAnalyzeDoPIVOT @t5,{0},0,1007,2;
EXEC dbo.procTopicDepotTargetAnalyzeDoPIVOT @t6,{0},0,1007,3;
EXEC dbo.procTopicDepotTargetAnalyzeDoPIVOT @t7,{0},0,1017,1;
EXEC dbo.procTopicDepotTargetAnalyzeDoPIVOT @t8,{0},0,1017,2;
EXEC dbo.procTopicDepotTargetAnalyzeDoPIVOT @t9,{0},0,1017,3;
 
 WITH bq AS(
SELECT 
MAX(date_type) AS date_type,
SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日计划金额',
SUM(CASE time_type WHEN 10 THEN saleAmt1 ELSE 0 end)'昨日销售金额',
SUM(CASE time_type WHEN 10 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日完成率',
SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年计划金额',
SUM(CASE time_type WHEN 20 THEN saleAmt1 ELSE 0 end)'全年销售金额',
SUM(CASE time_type WHEN 20 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年完成率',
SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段计划金额',
SUM(CASE time_type WHEN 30 THEN saleAmt1 ELSE 0 end)'时间段销售金额',
SUM(CASE time_type WHEN 30 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段完成率'
FROM dbo.topic_report_target_analyze_metadata1
WHERE depot_id={0} AND date_type=10
GROUP BY date_type
),

hb AS (
SELECT 
MAX(date_type) AS date_type,
SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日计划金额',
SUM(CASE time_type WHEN 10 THEN saleAmt1 ELSE 0 end)'昨日销售金额',
SUM(CASE time_type WHEN 10 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日完成率',
SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年计划金额',
SUM(CASE time_type WHEN 20 THEN saleAmt1 ELSE 0 end)'全年销售金额',
SUM(CASE time_type WHEN 20 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年完成率',
SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段计划金额',
SUM(CASE time_type WHEN 30 THEN saleAmt1 ELSE 0 end)'时间段销售金额',
SUM(CASE time_type WHEN 30 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段完成率'
FROM dbo.topic_report_target_analyze_metadata1
WHERE depot_id={0}  AND date_type=20
GROUP BY date_type
),

tb AS (
SELECT 
MAX(date_type) AS date_type,
SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日计划金额',
SUM(CASE time_type WHEN 10 THEN saleAmt1 ELSE 0 end)'昨日销售金额',
SUM(CASE time_type WHEN 10 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日完成率',
SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年计划金额',
SUM(CASE time_type WHEN 20 THEN saleAmt1 ELSE 0 end)'全年销售金额',
SUM(CASE time_type WHEN 20 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年完成率',
SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段计划金额',
SUM(CASE time_type WHEN 30 THEN saleAmt1 ELSE 0 end)'时间段销售金额',
SUM(CASE time_type WHEN 30 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段完成率'
FROM dbo.topic_report_target_analyze_metadata1
WHERE depot_id={0} AND date_type=30
GROUP BY date_type
)

SELECT * INTO #main FROM(
SELECT * FROM bq
UNION
SELECT * FROM hb
UNION
SELECT 
21,
(bq.昨日计划金额-hb.昨日计划金额)/hb.昨日计划金额,
(bq.昨日销售金额-hb.昨日销售金额)/hb.昨日销售金额,
(bq.昨日完成率-hb.昨日完成率)/hb.昨日完成率,
(bq.全年计划金额-hb.全年计划金额)/hb.全年计划金额,
(bq.全年销售金额-hb.全年销售金额)/hb.全年销售金额,
(bq.全年完成率-hb.全年完成率)/hb.全年完成率,
(bq.时间段计划金额-hb.时间段计划金额)/hb.时间段计划金额,
(bq.时间段销售金额-hb.时间段销售金额)/hb.时间段销售金额,
(bq.时间段完成率-hb.时间段完成率)/hb.时间段完成率
FROM bq,hb
UNION
SELECT 
22,
(bq.昨日计划金额-hb.昨日计划金额),
(bq.昨日销售金额-hb.昨日销售金额),
(bq.昨日完成率-hb.昨日完成率),
(bq.全年计划金额-hb.全年计划金额),
(bq.全年销售金额-hb.全年销售金额),
(bq.全年完成率-hb.全年完成率),
(bq.时间段计划金额-hb.时间段计划金额),
(bq.时间段销售金额-hb.时间段销售金额),
(bq.时间段完成率-hb.时间段完成率)
FROM bq,hb
UNION
SELECT * FROM tb
UNION
SELECT 
31,
(bq.昨日计划金额-tb.昨日计划金额)/tb.昨日计划金额,
(bq.昨日销售金额-tb.昨日销售金额)/tb.昨日销售金额,
(bq.昨日完成率-tb.昨日完成率)/tb.昨日完成率,
(bq.全年计划金额-tb.全年计划金额)/tb.全年计划金额,
(bq.全年销售金额-tb.全年销售金额)/tb.全年销售金额,
(bq.全年完成率-tb.全年完成率)/tb.全年完成率,
(bq.时间段计划金额-tb.时间段计划金额)/tb.时间段计划金额,
(bq.时间段销售金额-tb.时间段销售金额)/tb.时间段销售金额,
(bq.时间段完成率-tb.时间段完成率)/tb.时间段完成率
FROM bq,tb
UNION
SELECT 
32,
(bq.昨日计划金额-tb.昨日计划金额),
(bq.昨日销售金额-tb.昨日销售金额),
(bq.昨日完成率-tb.昨日完成率),
(bq.全年计划金额-tb.全年计划金额),
(bq.全年销售金额-tb.全年销售金额),
(bq.全年完成率-tb.全年完成率),
(bq.时间段计划金额-tb.时间段计划金额),
(bq.时间段销售金额-tb.时间段销售金额),
(bq.时间段完成率-tb.时间段完成率)
FROM bq,tb) a

 DECLARE @sql VARCHAR(max);
 SET @sql=';WITH SUB AS(
 SELECT a.date_type, {1} FROM 
 '+@t1+' a INNER JOIN 
 '+@t2+' b ON a.date_type=b.date_type INNER JOIN 
 '+@t3+' c ON a.date_type=c.date_type INNER JOIN 
 '+@t4+' d ON a.date_type=d.date_type INNER JOIN 
 '+@t5+' e ON a.date_type=e.date_type INNER JOIN 
 '+@t6+' f ON a.date_type=f.date_type INNER JOIN 
 '+@t7+' g ON a.date_type=g.date_type INNER JOIN 
 '+@t8+' h ON a.date_type=h.date_type INNER JOIN 
 '+@t9+' i ON a.date_type=i.date_type)
 SELECT 
case a.date_type 
when 10 then ''本期''
when 20 then ''环比''
when 21 then ''环比增长率''
when 22 then ''环比增长值''
when 30 then ''同比''
when 31 then ''同比增长率''
when 32 then ''同比增长值''
else NULL end as 期间,
a.*,{1} into @@temptable FROM #main a left join SUB b on a.date_type=b.date_type;
DROP TABLE '+@t1+';
DROP TABLE '+@t2+';
DROP TABLE '+@t3+';
DROP TABLE '+@t4+';
DROP TABLE '+@t5+';
DROP TABLE '+@t6+';
DROP TABLE '+@t7+';
DROP TABLE '+@t8+';
DROP TABLE '+@t9+';
 ';
 EXEC(@sql);
END TRY
BEGIN CATCH
	  IF OBJECT_ID('dbo.'+@t1) IS NOT NULL EXEC('DROP TABLE '+@t1);
	  IF OBJECT_ID('dbo.'+@t2) IS NOT NULL EXEC('DROP TABLE '+@t2);
	  IF OBJECT_ID('dbo.'+@t3) IS NOT NULL EXEC('DROP TABLE '+@t3);
	  IF OBJECT_ID('dbo.'+@t4) IS NOT NULL EXEC('DROP TABLE '+@t4);
	  IF OBJECT_ID('dbo.'+@t5) IS NOT NULL EXEC('DROP TABLE '+@t5);
	  IF OBJECT_ID('dbo.'+@t6) IS NOT NULL EXEC('DROP TABLE '+@t6);
	  IF OBJECT_ID('dbo.'+@t7) IS NOT NULL EXEC('DROP TABLE '+@t7);
	  IF OBJECT_ID('dbo.'+@t8) IS NOT NULL EXEC('DROP TABLE '+@t8);
	  IF OBJECT_ID('dbo.'+@t9) IS NOT NULL EXEC('DROP TABLE '+@t9);    
 END CATCH
", depot_id, filedNames);
            }

            // Level 4 repeats level 1's ten buckets per employee, because each CTE groups by
            // date_type and emp_id. rankno numbers employees by their time_type 30 sales in
            // ascending order, so rankno 1 goes to the smallest sum. Only depot_id is formatted in
            // and saleAmt1 is written literally, so filter_pricetype does not change this level.
            if (level == "4")
            {
                // The derived rows pair bq with hb or tb on emp_id, so an employee missing from
                // either side gets no 21/22 or 31/32 row. Their rankno is recomputed over the
                // derived time_type 30 value. For row 21 that is the ratio (bq−hb)/hb; a NULL
                // ratio from a zero base sorts first in ascending order. rankno must stay fifth,
                // because UNION aligns each derived select by position with bq's order: emp_id,
                // emp_code, emp_name, date_type, rankno, then the bucket columns.
                sql = string.Format(@"

 SET ANSI_WARNINGS OFF; 
 SET ARITHABORT OFF;
 
--第一层
WITH bq AS(
SELECT 
MAX(emp_id) AS emp_id,
MAX(emp_code) AS emp_code,
MAX(emp_name) AS emp_name,
MAX(date_type) AS date_type,
ROW_NUMBER() OVER(ORDER BY SUM(CASE time_type WHEN 30 THEN saleAmt1 ELSE 0 end)) AS rankno,
SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日计划金额',
SUM(CASE time_type WHEN 10 THEN saleAmt1 ELSE 0 end)'昨日销售金额',
SUM(CASE time_type WHEN 10 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日完成率',
SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年计划金额',
SUM(CASE time_type WHEN 20 THEN saleAmt1 ELSE 0 end)'全年销售金额',
SUM(CASE time_type WHEN 20 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年完成率',
SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段计划金额',
SUM(CASE time_type WHEN 30 THEN saleAmt1 ELSE 0 end)'时间段销售金额',
SUM(CASE time_type WHEN 30 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段完成率',
SUM(CASE time_type WHEN 40 THEN salePlan ELSE 0 end)'近3天计划金额',
SUM(CASE time_type WHEN 40 THEN saleAmt1 ELSE 0 end)'近3天销售金额',
SUM(CASE time_type WHEN 40 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 40 THEN salePlan ELSE 0 end)'近3天完成率',
SUM(CASE time_type WHEN 50 THEN salePlan ELSE 0 end)'近7天计划金额',
SUM(CASE time_type WHEN 50 THEN saleAmt1 ELSE 0 end)'近7天销售金额',
SUM(CASE time_type WHEN 50 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 50 THEN salePlan ELSE 0 end)'近7天完成率',
SUM(CASE time_type WHEN 60 THEN salePlan ELSE 0 end)'近15天计划金额',
SUM(CASE time_type WHEN 60 THEN saleAmt1 ELSE 0 end)'近15天销售金额',
SUM(CASE time_type WHEN 60 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 60 THEN salePlan ELSE 0 end)'近15天完成率',
SUM(CASE time_type WHEN 70 THEN salePlan ELSE 0 end)'近30天计划金额',
SUM(CASE time_type WHEN 70 THEN saleAmt1 ELSE 0 end)'近30天销售金额',
SUM(CASE time_type WHEN 70 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 70 THEN salePlan ELSE 0 end)'近30天完成率',
SUM(CASE time_type WHEN 80 THEN salePlan ELSE 0 end)'近45天计划金额',
SUM(CASE time_type WHEN 80 THEN saleAmt1 ELSE 0 end)'近45天销售金额',
SUM(CASE time_type WHEN 80 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 80 THEN salePlan ELSE 0 end)'近45天完成率',
SUM(CASE time_type WHEN 90 THEN salePlan ELSE 0 end)'近60天计划金额',
SUM(CASE time_type WHEN 90 THEN saleAmt1 ELSE 0 end)'近60天销售金额',
SUM(CASE time_type WHEN 90 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 90 THEN salePlan ELSE 0 end)'近60天完成率',
SUM(CASE time_type WHEN 100 THEN salePlan ELSE 0 end)'近90天计划金额',
SUM(CASE time_type WHEN 100 THEN saleAmt1 ELSE 0 end)'近90天销售金额',
SUM(CASE time_type WHEN 100 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 100 THEN salePlan ELSE 0 end)'近90天完成率'
FROM dbo.topic_report_target_analyze_metadata1
WHERE depot_id={0} AND date_type=10
GROUP BY date_type,emp_id
),

hb AS (
SELECT 
MAX(emp_id) AS emp_id,
MAX(emp_code) AS emp_code,
MAX(emp_name) AS emp_name,
MAX(date_type) AS date_type,
ROW_NUMBER() OVER(ORDER BY SUM(CASE time_type WHEN 30 THEN saleAmt1 ELSE 0 end)) AS rankno,
SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日计划金额',
SUM(CASE time_type WHEN 10 THEN saleAmt1 ELSE 0 end)'昨日销售金额',
SUM(CASE time_type WHEN 10 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日完成率',
SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年计划金额',
SUM(CASE time_type WHEN 20 THEN saleAmt1 ELSE 0 end)'全年销售金额',
SUM(CASE time_type WHEN 20 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年完成率',
SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段计划金额',
SUM(CASE time_type WHEN 30 THEN saleAmt1 ELSE 0 end)'时间段销售金额',
SUM(CASE time_type WHEN 30 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段完成率',
SUM(CASE time_type WHEN 40 THEN salePlan ELSE 0 end)'近3天计划金额',
SUM(CASE time_type WHEN 40 THEN saleAmt1 ELSE 0 end)'近3天销售金额',
SUM(CASE time_type WHEN 40 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 40 THEN salePlan ELSE 0 end)'近3天完成率',
SUM(CASE time_type WHEN 50 THEN salePlan ELSE 0 end)'近7天计划金额',
SUM(CASE time_type WHEN 50 THEN saleAmt1 ELSE 0 end)'近7天销售金额',
SUM(CASE time_type WHEN 50 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 50 THEN salePlan ELSE 0 end)'近7天完成率',
SUM(CASE time_type WHEN 60 THEN salePlan ELSE 0 end)'近15天计划金额',
SUM(CASE time_type WHEN 60 THEN saleAmt1 ELSE 0 end)'近15天销售金额',
SUM(CASE time_type WHEN 60 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 60 THEN salePlan ELSE 0 end)'近15天完成率',
SUM(CASE time_type WHEN 70 THEN salePlan ELSE 0 end)'近30天计划金额',
SUM(CASE time_type WHEN 70 THEN saleAmt1 ELSE 0 end)'近30天销售金额',
SUM(CASE time_type WHEN 70 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 70 THEN salePlan ELSE 0 end)'近30天完成率',
SUM(CASE time_type WHEN 80 THEN salePlan ELSE 0 end)'近45天计划金额',
SUM(CASE time_type WHEN 80 THEN saleAmt1 ELSE 0 end)'近45天销售金额',
SUM(CASE time_type WHEN 80 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 80 THEN salePlan ELSE 0 end)'近45天完成率',
SUM(CASE time_type WHEN 90 THEN salePlan ELSE 0 end)'近60天计划金额',
SUM(CASE time_type WHEN 90 THEN saleAmt1 ELSE 0 end)'近60天销售金额',
SUM(CASE time_type WHEN 90 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 90 THEN salePlan ELSE 0 end)'近60天完成率',
SUM(CASE time_type WHEN 100 THEN salePlan ELSE 0 end)'近90天计划金额',
SUM(CASE time_type WHEN 100 THEN saleAmt1 ELSE 0 end)'近90天销售金额',
SUM(CASE time_type WHEN 100 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 100 THEN salePlan ELSE 0 end)'近90天完成率'

FROM dbo.topic_report_target_analyze_metadata1
WHERE depot_id={0} AND date_type=20
GROUP BY date_type,emp_id
),

tb AS (
SELECT 
MAX(emp_id) AS emp_id,
MAX(emp_code) AS emp_code,
MAX(emp_name) AS emp_name,
MAX(date_type) AS date_type,
ROW_NUMBER() OVER(ORDER BY SUM(CASE time_type WHEN 30 THEN saleAmt1 ELSE 0 end)) AS rankno,
SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日计划金额',
SUM(CASE time_type WHEN 10 THEN saleAmt1 ELSE 0 end)'昨日销售金额',
SUM(CASE time_type WHEN 10 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日完成率',
SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年计划金额',
SUM(CASE time_type WHEN 20 THEN saleAmt1 ELSE 0 end)'全年销售金额',
SUM(CASE time_type WHEN 20 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年完成率',
SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段计划金额',
SUM(CASE time_type WHEN 30 THEN saleAmt1 ELSE 0 end)'时间段销售金额',
SUM(CASE time_type WHEN 30 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段完成率',
SUM(CASE time_type WHEN 40 THEN salePlan ELSE 0 end)'近3天计划金额',
SUM(CASE time_type WHEN 40 THEN saleAmt1 ELSE 0 end)'近3天销售金额',
SUM(CASE time_type WHEN 40 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 40 THEN salePlan ELSE 0 end)'近3天完成率',
SUM(CASE time_type WHEN 50 THEN salePlan ELSE 0 end)'近7天计划金额',
SUM(CASE time_type WHEN 50 THEN saleAmt1 ELSE 0 end)'近7天销售金额',
SUM(CASE time_type WHEN 50 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 50 THEN salePlan ELSE 0 end)'近7天完成率',
SUM(CASE time_type WHEN 60 THEN salePlan ELSE 0 end)'近15天计划金额',
SUM(CASE time_type WHEN 60 THEN saleAmt1 ELSE 0 end)'近15天销售金额',
SUM(CASE time_type WHEN 60 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 60 THEN salePlan ELSE 0 end)'近15天完成率',
SUM(CASE time_type WHEN 70 THEN salePlan ELSE 0 end)'近30天计划金额',
SUM(CASE time_type WHEN 70 THEN saleAmt1 ELSE 0 end)'近30天销售金额',
SUM(CASE time_type WHEN 70 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 70 THEN salePlan ELSE 0 end)'近30天完成率',
SUM(CASE time_type WHEN 80 THEN salePlan ELSE 0 end)'近45天计划金额',
SUM(CASE time_type WHEN 80 THEN saleAmt1 ELSE 0 end)'近45天销售金额',
SUM(CASE time_type WHEN 80 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 80 THEN salePlan ELSE 0 end)'近45天完成率',
SUM(CASE time_type WHEN 90 THEN salePlan ELSE 0 end)'近60天计划金额',
SUM(CASE time_type WHEN 90 THEN saleAmt1 ELSE 0 end)'近60天销售金额',
SUM(CASE time_type WHEN 90 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 90 THEN salePlan ELSE 0 end)'近60天完成率',
SUM(CASE time_type WHEN 100 THEN salePlan ELSE 0 end)'近90天计划金额',
SUM(CASE time_type WHEN 100 THEN saleAmt1 ELSE 0 end)'近90天销售金额',
SUM(CASE time_type WHEN 100 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 100 THEN salePlan ELSE 0 end)'近90天完成率'

FROM dbo.topic_report_target_analyze_metadata1
WHERE depot_id={0} AND date_type=30
GROUP BY date_type,emp_id
)

select 
case a.date_type 
when 10 then '本期'
when 20 then '环比'
when 21 then '环比增长率'
when 22 then '环比增长值'
when 30 then '同比'
when 31 then '同比增长率'
when 32 then '同比增长值'
else NULL end as 期间,
a.* into @@temptable from(
SELECT * FROM bq
UNION
SELECT * FROM hb
UNION
SELECT 
bq.emp_id,
bq.emp_code,
bq.emp_name,
21,
ROW_NUMBER() OVER(ORDER BY (bq.时间段销售金额-hb.时间段销售金额)/hb.时间段销售金额) AS rankno,
(bq.昨日计划金额-hb.昨日计划金额)/hb.昨日计划金额,
(bq.昨日销售金额-hb.昨日销售金额)/hb.昨日销售金额,
(bq.昨日完成率-hb.昨日完成率)/hb.昨日完成率,
(bq.全年计划金额-hb.全年计划金额)/hb.全年计划金额,
(bq.全年销售金额-hb.全年销售金额)/hb.全年销售金额,
(bq.全年完成率-hb.全年完成率)/hb.全年完成率,
(bq.时间段计划金额-hb.时间段计划金额)/hb.时间段计划金额,
(bq.时间段销售金额-hb.时间段销售金额)/hb.时间段销售金额,
(bq.时间段完成率-hb.时间段完成率)/hb.时间段完成率,
(bq.近3天计划金额-hb.近3天计划金额)/hb.近3天计划金额,
(bq.近3天销售金额-hb.近3天销售金额)/hb.近3天销售金额,
(bq.近3天完成率-hb.近3天完成率)/hb.近3天完成率,
(bq.近7天计划金额-hb.近7天计划金额)/hb.近7天计划金额,
(bq.近7天销售金额-hb.近7天销售金额)/hb.近7天销售金额,
(bq.近7天完成率-hb.近7天完成率)/hb.近7天完成率,
(bq.近15天计划金额-hb.近15天计划金额)/hb.近15天计划金额,
(bq.近15天销售金额-hb.近15天销售金额)/hb.近15天销售金额,
(bq.近15天完成率-hb.近15天完成率)/hb.近15天完成率,
(bq.近30天计划金额-hb.近30天计划金额)/hb.近30天计划金额,
(bq.近30天销售金额-hb.近30天销售金额)/hb.近30天销售金额,
(bq.近30天完成率-hb.近30天完成率)/hb.近30天完成率,
(bq.近45天计划金额-hb.近45天计划金额)/hb.近45天计划金额,
(bq.近45天销售金额-hb.近45天销售金额)/hb.近45天销售金额,
(bq.近45天完成率-hb.近45天完成率)/hb.近45天完成率,
(bq.近60天计划金额-hb.近60天计划金额)/hb.近60天计划金额,
(bq.近60天销售金额-hb.近60天销售金额)/hb.近60天销售金额,
(bq.近60天完成率-hb.近60天完成率)/hb.近60天完成率,
(bq.近90天计划金额-hb.近90天计划金额)/hb.近90天计划金额,
(bq.近90天销售金额-hb.近90天销售金额)/hb.近90天销售金额,
(bq.近90天完成率-hb.近90天完成率)/hb.近90天完成率
FROM bq,hb WHERE bq.emp_id=hb.emp_id
UNION
SELECT 
bq.emp_id, 
bq.emp_code,
bq.emp_name,
22,
ROW_NUMBER() OVER(ORDER BY (bq.时间段销售金额-hb.时间段销售金额)) AS rankno,
(bq.昨日计划金额-hb.昨日计划金额),
(bq.昨日销售金额-hb.昨日销售金额),
(bq.昨日完成率-hb.昨日完成率),
(bq.全年计划金额-hb.全年计划金额),
(bq.全年销售金额-hb.全年销售金额),
(bq.全年完成率-hb.全年完成率),
(bq.时间段计划金额-hb.时间段计划金额),
(bq.时间段销售金额-hb.时间段销售金额),
(bq.时间段完成率-hb.时间段完成率),
(bq.近3天计划金额-hb.近3天计划金额),
(bq.近3天销售金额-hb.近3天销售金额),
(bq.近3天完成率-hb.近3天完成率),
(bq.近7天计划金额-hb.近7天计划金额),
(bq.近7天销售金额-hb.近7天销售金额),
(bq.近7天完成率-hb.近7天完成率),
(bq.近15天计划金额-hb.近15天计划金额),
(bq.近15天销售金额-hb.近15天销售金额),
(bq.近15天完成率-hb.近15天完成率),
(bq.近30天计划金额-hb.近30天计划金额),
(bq.近30天销售金额-hb.近30天销售金额),
(bq.近30天完成率-hb.近30天完成率),
(bq.近45天计划金额-hb.近45天计划金额),
(bq.近45天销售金额-hb.近45天销售金额),
(bq.近45天完成率-hb.近45天完成率),
(bq.近60天计划金额-hb.近60天计划金额),
(bq.近60天销售金额-hb.近60天销售金额),
(bq.近60天完成率-hb.近60天完成率),
(bq.近90天计划金额-hb.近90天计划金额),
(bq.近90天销售金额-hb.近90天销售金额),
(bq.近90天完成率-hb.近90天完成率)
FROM bq,hb WHERE bq.emp_id=hb.emp_id
UNION
SELECT * FROM tb
UNION
SELECT 
bq.emp_id, 
bq.emp_code,
bq.emp_name,
31,
ROW_NUMBER() OVER(ORDER BY (bq.时间段销售金额-tb.时间段销售金额)/tb.时间段销售金额) AS rankno,
(bq.昨日计划金额-tb.昨日计划金额)/tb.昨日计划金额,
(bq.昨日销售金额-tb.昨日销售金额)/tb.昨日销售金额,
(bq.昨日完成率-tb.昨日完成率)/tb.昨日完成率,
(bq.全年计划金额-tb.全年计划金额)/tb.全年计划金额,
(bq.全年销售金额-tb.全年销售金额)/tb.全年销售金额,
(bq.全年完成率-tb.全年完成率)/tb.全年完成率,
(bq.时间段计划金额-tb.时间段计划金额)/tb.时间段计划金额,
(bq.时间段销售金额-tb.时间段销售金额)/tb.时间段销售金额,
(bq.时间段完成率-tb.时间段完成率)/tb.时间段完成率,
(bq.近3天计划金额-tb.近3天计划金额)/tb.近3天计划金额,
(bq.近3天销售金额-tb.近3天销售金额)/tb.近3天销售金额,
(bq.近3天完成率-tb.近3天完成率)/tb.近3天完成率,
(bq.近7天计划金额-tb.近7天计划金额)/tb.近7天计划金额,
(bq.近7天销售金额-tb.近7天销售金额)/tb.近7天销售金额,
(bq.近7天完成率-tb.近7天完成率)/tb.近7天完成率,
(bq.近15天计划金额-tb.近15天计划金额)/tb.近15天计划金额,
(bq.近15天销售金额-tb.近15天销售金额)/tb.近15天销售金额,
(bq.近15天完成率-tb.近15天完成率)/tb.近15天完成率,
(bq.近30天计划金额-tb.近30天计划金额)/tb.近30天计划金额,
(bq.近30天销售金额-tb.近30天销售金额)/tb.近30天销售金额,
(bq.近30天完成率-tb.近30天完成率)/tb.近30天完成率,
(bq.近45天计划金额-tb.近45天计划金额)/tb.近45天计划金额,
(bq.近45天销售金额-tb.近45天销售金额)/tb.近45天销售金额,
(bq.近45天完成率-tb.近45天完成率)/tb.近45天完成率,
(bq.近60天计划金额-tb.近60天计划金额)/tb.近60天计划金额,
(bq.近60天销售金额-tb.近60天销售金额)/tb.近60天销售金额,
(bq.近60天完成率-tb.近60天完成率)/tb.近60天完成率,
(bq.近90天计划金额-tb.近90天计划金额)/tb.近90天计划金额,
(bq.近90天销售金额-tb.近90天销售金额)/tb.近90天销售金额,
(bq.近90天完成率-tb.近90天完成率)/tb.近90天完成率
FROM bq,tb WHERE bq.emp_id=tb.emp_id
UNION
SELECT
bq.emp_id,  
bq.emp_code,
bq.emp_name,
32,
ROW_NUMBER() OVER(ORDER BY (bq.时间段销售金额-tb.时间段销售金额)) AS rankno,
(bq.昨日计划金额-tb.昨日计划金额),
(bq.昨日销售金额-tb.昨日销售金额),
(bq.昨日完成率-tb.昨日完成率),
(bq.全年计划金额-tb.全年计划金额),
(bq.全年销售金额-tb.全年销售金额),
(bq.全年完成率-tb.全年完成率),
(bq.时间段计划金额-tb.时间段计划金额),
(bq.时间段销售金额-tb.时间段销售金额),
(bq.时间段完成率-tb.时间段完成率),
(bq.近3天计划金额-tb.近3天计划金额),
(bq.近3天销售金额-tb.近3天销售金额),
(bq.近3天完成率-tb.近3天完成率),
(bq.近7天计划金额-tb.近7天计划金额),
(bq.近7天销售金额-tb.近7天销售金额),
(bq.近7天完成率-tb.近7天完成率),
(bq.近15天计划金额-tb.近15天计划金额),
(bq.近15天销售金额-tb.近15天销售金额),
(bq.近15天完成率-tb.近15天完成率),
(bq.近30天计划金额-tb.近30天计划金额),
(bq.近30天销售金额-tb.近30天销售金额),
(bq.近30天完成率-tb.近30天完成率),
(bq.近45天计划金额-tb.近45天计划金额),
(bq.近45天销售金额-tb.近45天销售金额),
(bq.近45天完成率-tb.近45天完成率),
(bq.近60天计划金额-tb.近60天计划金额),
(bq.近60天销售金额-tb.近60天销售金额),
(bq.近60天完成率-tb.近60天完成率),
(bq.近90天计划金额-tb.近90天计划金额),
(bq.近90天销售金额-tb.近90天销售金额),
(bq.近90天完成率-tb.近90天完成率)
FROM bq,tb WHERE bq.emp_id=tb.emp_id) a

", depot_id);
            }

            // Level 5 is level 2 per employee. It uses three buckets with grade_flag-selected
            // sales, t1 unions the period and derived rows per emp_id, and t2 adds member sales
            // grouped by date_type and emp_id.
            if (level == "5")
            {
                // The final LEFT JOIN matches on both date_type and emp_id, so each employee
                // receives only its own t2 figures, and rows without a match keep NULL member
                // columns. rankno in bq, hb and tb sorts employees ascending by time_type 30 sales
                // using saleAmt{1}, so switching filter_pricetype can reorder the ranks. Zero
                // divisors yield NULL here because of the two SET OFF statements.
                sql = string.Format(@"
SET ANSI_WARNINGS OFF; 
SET ARITHABORT OFF;
 
--第五层
WITH bq AS(
SELECT 
MAX(emp_id) AS emp_id,
MAX(emp_code) AS emp_code,
MAX(emp_name) AS emp_name,
MAX(date_type) AS date_type,
ROW_NUMBER() OVER(ORDER BY SUM(CASE time_type WHEN 30 THEN saleAmt{1} ELSE 0 end)) AS rankno,
SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日计划金额',
SUM(CASE time_type WHEN 10 THEN saleAmt{1} ELSE 0 end)'昨日销售金额',
SUM(CASE time_type WHEN 10 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日完成率',
SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年计划金额',
SUM(CASE time_type WHEN 20 THEN saleAmt{1} ELSE 0 end)'全年销售金额',
SUM(CASE time_type WHEN 20 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年完成率',
SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段计划金额',
SUM(CASE time_type WHEN 30 THEN saleAmt{1} ELSE 0 end)'时间段销售金额',
SUM(CASE time_type WHEN 30 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段完成率'

FROM dbo.topic_report_target_analyze_metadata1
WHERE depot_id={0} AND date_type=10
GROUP BY date_type,emp_id
),

hb AS (
SELECT 
MAX(emp_id) AS emp_id,
MAX(emp_code) AS emp_code,
MAX(emp_name) AS emp_name,
MAX(date_type) AS date_type,
ROW_NUMBER() OVER(ORDER BY SUM(CASE time_type WHEN 30 THEN saleAmt{1} ELSE 0 end)) AS rankno,
SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日计划金额',
SUM(CASE time_type WHEN 10 THEN saleAmt{1} ELSE 0 end)'昨日销售金额',
SUM(CASE time_type WHEN 10 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日完成率',
SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年计划金额',
SUM(CASE time_type WHEN 20 THEN saleAmt{1} ELSE 0 end)'全年销售金额',
SUM(CASE time_type WHEN 20 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年完成率',
SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段计划金额',
SUM(CASE time_type WHEN 30 THEN saleAmt{1} ELSE 0 end)'时间段销售金额',
SUM(CASE time_type WHEN 30 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段完成率'
FROM dbo.topic_report_target_analyze_metadata1
WHERE depot_id={0} AND date_type=20
GROUP BY date_type,emp_id
),

tb AS (
SELECT 
MAX(emp_id) AS emp_id,
MAX(emp_code) AS emp_code,
MAX(emp_name) AS emp_name,
MAX(date_type) AS date_type,
ROW_NUMBER() OVER(ORDER BY SUM(CASE time_type WHEN 30 THEN saleAmt{1} ELSE 0 end)) AS rankno,
SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日计划金额',
SUM(CASE time_type WHEN 10 THEN saleAmt{1} ELSE 0 end)'昨日销售金额',
SUM(CASE time_type WHEN 10 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日完成率',
SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年计划金额',
SUM(CASE time_type WHEN 20 THEN saleAmt{1} ELSE 0 end)'全年销售金额',
SUM(CASE time_type WHEN 20 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年完成率',
SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段计划金额',
SUM(CASE time_type WHEN 30 THEN saleAmt{1} ELSE 0 end)'时间段销售金额',
SUM(CASE time_type WHEN 30 THEN saleAmt{1} ELSE 0 end)/SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段完成率'
FROM dbo.topic_report_target_analyze_metadata1
WHERE depot_id={0} AND date_type=30
GROUP BY date_type,emp_id
),

t1 AS(
SELECT * FROM bq
UNION
SELECT * FROM hb
UNION
SELECT 
bq.emp_id,
bq.emp_code,
bq.emp_name,
21,
ROW_NUMBER() OVER(ORDER BY (bq.时间段销售金额-hb.时间段销售金额)/hb.时间段销售金额) AS rankno,
(bq.昨日计划金额-hb.昨日计划金额)/hb.昨日计划金额,
(bq.昨日销售金额-hb.昨日销售金额)/hb.昨日销售金额,
(bq.昨日完成率-hb.昨日完成率)/hb.昨日完成率,
(bq.全年计划金额-hb.全年计划金额)/hb.全年计划金额,
(bq.全年销售金额-hb.全年销售金额)/hb.全年销售金额,
(bq.全年完成率-hb.全年完成率)/hb.全年完成率,
(bq.时间段计划金额-hb.时间段计划金额)/hb.时间段计划金额,
(bq.时间段销售金额-hb.时间段销售金额)/hb.时间段销售金额,
(bq.时间段完成率-hb.时间段完成率)/hb.时间段完成率
FROM bq,hb  WHERE bq.emp_id=hb.emp_id
UNION
SELECT 
bq.emp_id,
bq.emp_code,
bq.emp_name,
22,
ROW_NUMBER() OVER(ORDER BY (bq.时间段销售金额-hb.时间段销售金额)) AS rankno,
(bq.昨日计划金额-hb.昨日计划金额),
(bq.昨日销售金额-hb.昨日销售金额),
(bq.昨日完成率-hb.昨日完成率),
(bq.全年计划金额-hb.全年计划金额),
(bq.全年销售金额-hb.全年销售金额),
(bq.全年完成率-hb.全年完成率),
(bq.时间段计划金额-hb.时间段计划金额),
(bq.时间段销售金额-hb.时间段销售金额),
(bq.时间段完成率-hb.时间段完成率)

FROM bq,hb  WHERE bq.emp_id=hb.emp_id
UNION
SELECT * FROM tb
UNION
SELECT 
bq.emp_id,
bq.emp_code,
bq.emp_name,
31,
ROW_NUMBER() OVER(ORDER BY (bq.时间段销售金额-tb.时间段销售金额)/tb.时间段销售金额) AS rankno,
(bq.昨日计划金额-tb.昨日计划金额)/tb.昨日计划金额,
(bq.昨日销售金额-tb.昨日销售金额)/tb.昨日销售金额,
(bq.昨日完成率-tb.昨日完成率)/tb.昨日完成率,
(bq.全年计划金额-tb.全年计划金额)/tb.全年计划金额,
(bq.全年销售金额-tb.全年销售金额)/tb.全年销售金额,
(bq.全年完成率-tb.全年完成率)/tb.全年完成率,
(bq.时间段计划金额-tb.时间段计划金额)/tb.时间段计划金额,
(bq.时间段销售金额-tb.时间段销售金额)/tb.时间段销售金额,
(bq.时间段完成率-tb.时间段完成率)/tb.时间段完成率
FROM bq,tb  WHERE bq.emp_id=tb.emp_id
UNION
SELECT 
bq.emp_id,
bq.emp_code,
bq.emp_name,
32,
ROW_NUMBER() OVER(ORDER BY (bq.时间段销售金额-tb.时间段销售金额)) AS rankno,
(bq.昨日计划金额-tb.昨日计划金额),
(bq.昨日销售金额-tb.昨日销售金额),
(bq.昨日完成率-tb.昨日完成率),
(bq.全年计划金额-tb.全年计划金额),
(bq.全年销售金额-tb.全年销售金额),
(bq.全年完成率-tb.全年完成率),
(bq.时间段计划金额-tb.时间段计划金额),
(bq.时间段销售金额-tb.时间段销售金额),
(bq.时间段完成率-tb.时间段完成率)
FROM bq,tb WHERE bq.emp_id=tb.emp_id),

t2 AS(
SELECT 
MAX(emp_id) AS emp_id,
MAX(emp_code) AS emp_code,
MAX(emp_name) AS emp_name,
MAX(date_type) AS date_type,
SUM(noVipSaleAmt{1}) AS noVipSaleAmt,
SUM(noVipSaleAmt{1})/SUM(saleAmt{1}) AS noVipSaleRate,
SUM(vipSaleAmt{1}) AS vipSaleAmt,
SUM(vipSaleAmt{1})/SUM(saleAmt{1}) AS vipSaleRate,
SUM(newVipSaleAmt{1}) AS newVipSaleAmt,
SUM(newVipSaleAmt{1})/SUM(saleAmt{1}) AS newVipSaleRate,
SUM(oldVipSaleAmt{1}) AS oldVipSaleAmt,
SUM(oldVipSaleAmt{1})/SUM(saleAmt{1}) AS oldVipSaleRate
  FROM [dbo].[topic_report_target_analyze_metadata2]
where depot_id={0}
  GROUP BY date_type,emp_id)
  
SELECT case t1.date_type 
when 10 then '本期'
when 20 then '环比'
when 21 then '环比增长率'
when 22 then '环比增长值'
when 30 then '同比'
when 31 then '同比增长率'
when 32 then '同比增长值'
else '' end as '期间',t1.*,
t2.noVipSaleAmt,
t2.noVipSaleRate,
t2.vipSaleAmt,
t2.vipSaleRate,
t2.newVipSaleAmt,
t2.newVipSaleRate,
t2.oldVipSaleAmt,
t2.oldVipSaleRate
into @@temptable
FROM t1 LEFT JOIN t2 ON t1.date_type=t2.date_type and t1.emp_id=t2.emp_id
", depot_id, grade_flag);
            }

            // Level 6 is level 3 per employee. The procedure's third argument is 1 instead of 0,
            // #main carries emp_id, emp_code, emp_name and rankno, and every join to the nine
            // tables and to SUB matches on both date_type and emp_id.
            if (level == "6")
            {
                // As in level 3, the nine names are generated per call and the final SELECT runs
                // through EXEC(@sql), with filedNames inlined into both SUB and the outer select.
                // The CATCH drops any of the tables that exist. SUB keeps only (date_type, emp_id)
                // pairs present in all nine tables. The LEFT JOIN from #main leaves the filedNames
                // columns NULL for any other pair. saleAmt1 is fixed here too, so grade_flag is
                // not used.
                sql = string.Format(@"
 SET ANSI_WARNINGS OFF; 
 SET ARITHABORT OFF;
 
 DECLARE @t1 VARCHAR(50);
 DECLARE @t2 VARCHAR(50);
 DECLARE @t3 VARCHAR(50);
 DECLARE @t4 VARCHAR(50);
 DECLARE @t5 VARCHAR(50);
 DECLARE @t6 VARCHAR(50);
 DECLARE @t7 VARCHAR(50);
 DECLARE @t8 VARCHAR(50);
 DECLARE @t9 VARCHAR(50);
 DECLARE @temp VARCHAR(50);
 SELECT 
 @t1='TEMP'+dbo.func_newid(),
 @t2='TEMP'+dbo.func_newid(),
 @t3='TEMP'+dbo.func_newid(),
 @t4='TEMP'+dbo.func_newid(),
 @t5='TEMP'+dbo.func_newid(),
 @t6='TEMP'+dbo.func_newid(),
 @t7='TEMP'+dbo.func_newid(),
 @t8='TEMP'+dbo.func_newid(),
 @t9='TEMP'+dbo.func_newid();

BEGIN TRY

IF OBJECT_ID('tempdb.dbo.#main') IS NOT NULL DROP TABLE #main;

EXEC dbo.procTopicDepotTargetAnalyzeDoPIVOT @t1,{0},1,1003,1;
EXEC dbo.procTopicDepotTargetAnalyzeDoPIVOT @t2,{0},1,1003,2;
EXEC dbo.procTopicDepotTargetAnalyzeDoPIVOT @t3,{0},1,1003,3;
EXEC dbo.procTopicDepotTargetAnalyzeDoPIVOT @t4,{0},1,1007,1;
EXEC dbo.procTopicDepotTargetAnalyzeDoPIVOT @t5,{0},1,1007,2;
EXEC dbo.procTopicDepotTargetAnalyzeDoPIVOT @t6,{0},1,1007,3;
EXEC dbo.procTopicDepotTargetAnalyzeDoPIVOT @t7,{0},1,1017,1;
EXEC dbo.procTopicDepotTargetAnalyzeDoPIVOT @t8,{0},1,1017,2;
EXEC dbo.procTopicDepotTargetAnalyzeDoPIVOT @t9,{0},1,1017,3;
 
 WITH bq AS(
SELECT 
MAX(emp_id) AS emp_id,
MAX(emp_code) AS emp_code,
MAX(emp_name) AS emp_name,
MAX(date_type) AS date_type,
ROW_NUMBER() OVER(ORDER BY SUM(CASE time_type WHEN 30 THEN saleAmt1 ELSE 0 end)) AS rankno,
SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日计划金额',
SUM(CASE time_type WHEN 10 THEN saleAmt1 ELSE 0 end)'昨日销售金额',
SUM(CASE time_type WHEN 10 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日完成率',
SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年计划金额',
SUM(CASE time_type WHEN 20 THEN saleAmt1 ELSE 0 end)'全年销售金额',
SUM(CASE time_type WHEN 20 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年完成率',
SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段计划金额',
SUM(CASE time_type WHEN 30 THEN saleAmt1 ELSE 0 end)'时间段销售金额',
SUM(CASE time_type WHEN 30 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段完成率'
FROM dbo.topic_report_target_analyze_metadata1
WHERE depot_id={0} AND date_type=10
GROUP BY date_type,emp_id
),

hb AS (
SELECT 
MAX(emp_id) AS emp_id,
MAX(emp_code) AS emp_code,
MAX(emp_name) AS emp_name,
MAX(date_type) AS date_type,
ROW_NUMBER() OVER(ORDER BY SUM(CASE time_type WHEN 30 THEN saleAmt1 ELSE 0 end)) AS rankno,
SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日计划金额',
SUM(CASE time_type WHEN 10 THEN saleAmt1 ELSE 0 end)'昨日销售金额',
SUM(CASE time_type WHEN 10 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日完成率',
SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年计划金额',
SUM(CASE time_type WHEN 20 THEN saleAmt1 ELSE 0 end)'全年销售金额',
SUM(CASE time_type WHEN 20 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年完成率',
SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段计划金额',
SUM(CASE time_type WHEN 30 THEN saleAmt1 ELSE 0 end)'时间段销售金额',
SUM(CASE time_type WHEN 30 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段完成率'
FROM dbo.topic_report_target_analyze_metadata1
WHERE depot_id={0}  AND date_type=20
GROUP BY date_type,emp_id
),

tb AS (
SELECT 
MAX(emp_id) AS emp_id,
MAX(emp_code) AS emp_code,
MAX(emp_name) AS emp_name,
MAX(date_type) AS date_type,
ROW_NUMBER() OVER(ORDER BY SUM(CASE time_type WHEN 30 THEN saleAmt1 ELSE 0 end)) AS rankno,
SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日计划金额',
SUM(CASE time_type WHEN 10 THEN saleAmt1 ELSE 0 end)'昨日销售金额',
SUM(CASE time_type WHEN 10 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 10 THEN salePlan ELSE 0 end)'昨日完成率',
SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年计划金额',
SUM(CASE time_type WHEN 20 THEN saleAmt1 ELSE 0 end)'全年销售金额',
SUM(CASE time_type WHEN 20 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 20 THEN salePlan ELSE 0 end)'全年完成率',
SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段计划金额',
SUM(CASE time_type WHEN 30 THEN saleAmt1 ELSE 0 end)'时间段销售金额',
SUM(CASE time_type WHEN 30 THEN saleAmt1 ELSE 0 end)/SUM(CASE time_type WHEN 30 THEN salePlan ELSE 0 end)'时间段完成率'
FROM dbo.topic_report_target_analyze_metadata1
WHERE depot_id={0} AND date_type=30
GROUP BY date_type,emp_id
)

SELECT * INTO #main FROM(
SELECT * FROM bq
UNION
SELECT * FROM hb
UNION
SELECT 
bq.emp_id,
bq.emp_code,
bq.emp_name,
21,
ROW_NUMBER() OVER(ORDER BY (bq.时间段销售金额-hb.时间段销售金额)/hb.时间段销售金额) AS rankno,
(bq.昨日计划金额-hb.昨日计划金额)/hb.昨日计划金额,
(bq.昨日销售金额-hb.昨日销售金额)/hb.昨日销售金额,
(bq.昨日完成率-hb.昨日完成率)/hb.昨日完成率,
(bq.全年计划金额-hb.全年计划金额)/hb.全年计划金额,
(bq.全年销售金额-hb.全年销售金额)/hb.全年销售金额,
(bq.全年完成率-hb.全年完成率)/hb.全年完成率,
(bq.时间段计划金额-hb.时间段计划金额)/hb.时间段计划金额,
(bq.时间段销售金额-hb.时间段销售金额)/hb.时间段销售金额,
(bq.时间段完成率-hb.时间段完成率)/hb.时间段完成率
FROM bq,hb where bq.emp_id=hb.emp_id
UNION
SELECT 
bq.emp_id,
bq.emp_code,
bq.emp_name,
22,
ROW_NUMBER() OVER(ORDER BY (bq.时间段销售金额-hb.时间段销售金额)) AS rankno,
(bq.昨日计划金额-hb.昨日计划金额),
(bq.昨日销售金额-hb.昨日销售金额),
(bq.昨日完成率-hb.昨日完成率),
(bq.全年计划金额-hb.全年计划金额),
(bq.全年销售金额-hb.全年销售金额),
(bq.全年完成率-hb.全年完成率),
(bq.时间段计划金额-hb.时间段计划金额),
(bq.时间段销售金额-hb.时间段销售金额),
(bq.时间段完成率-hb.时间段完成率)
FROM bq,hb where bq.emp_id=hb.emp_id
UNION
SELECT * FROM tb
UNION
SELECT 
bq.emp_id,
bq.emp_code,
bq.emp_name,
31,
ROW_NUMBER() OVER(ORDER BY (bq.时间段销售金额-tb.时间段销售金额)/tb.时间段销售金额) AS rankno,
(bq.昨日计划金额-tb.昨日计划金额)/tb.昨日计划金额,
(bq.昨日销售金额-tb.昨日销售金额)/tb.昨日销售金额,
(bq.昨日完成率-tb.昨日完成率)/tb.昨日完成率,
(bq.全年计划金额-tb.全年计划金额)/tb.全年计划金额,
(bq.全年销售金额-tb.全年销售金额)/tb.全年销售金额,
(bq.全年完成率-tb.全年完成率)/tb.全年完成率,
(bq.时间段计划金额-tb.时间段计划金额)/tb.时间段计划金额,
(bq.时间段销售金额-tb.时间段销售金额)/tb.时间段销售金额,
(bq.时间段完成率-tb.时间段完成率)/tb.时间段完成率
FROM bq,tb where bq.emp_id=tb.emp_id
UNION
SELECT 
bq.emp_id,
bq.emp_code,
bq.emp_name,
32,
ROW_NUMBER() OVER(ORDER BY (bq.时间段销售金额-tb.时间段销售金额)) AS rankno,
(bq.昨日计划金额-tb.昨日计划金额),
(bq.昨日销售金额-tb.昨日销售金额),
(bq.昨日完成率-tb.昨日完成率),
(bq.全年计划金额-tb.全年计划金额),
(bq.全年销售金额-tb.全年销售金额),
(bq.全年完成率-tb.全年完成率),
(bq.时间段计划金额-tb.时间段计划金额),
(bq.时间段销售金额-tb.时间段销售金额),
(bq.时间段完成率-tb.时间段完成率)
FROM bq,tb where bq.emp_id=tb.emp_id) a

 DECLARE @sql VARCHAR(max);
 SET @sql=';WITH SUB AS(
 SELECT 
a.emp_id,
a.date_type,
{1} FROM 
 '+@t1+' a INNER JOIN 
 '+@t2+' b ON (a.date_type=b.date_type and a.emp_id=b.emp_id) INNER JOIN 
 '+@t3+' c ON (a.date_type=c.date_type and a.emp_id=c.emp_id) INNER JOIN 
 '+@t4+' d ON (a.date_type=d.date_type and a.emp_id=d.emp_id) INNER JOIN 
 '+@t5+' e ON (a.date_type=e.date_type and a.emp_id=e.emp_id) INNER JOIN 
 '+@t6+' f ON (a.date_type=f.date_type and a.emp_id=f.emp_id) INNER JOIN 
 '+@t7+' g ON (a.date_type=g.date_type and a.emp_id=g.emp_id) INNER JOIN 
 '+@t8+' h ON (a.date_type=h.date_type and a.emp_id=h.emp_id) INNER JOIN 
 '+@t9+' i ON (a.date_type=i.date_type and a.emp_id=i.emp_id))
 SELECT 
case a.date_type 
when 10 then ''本期''
when 20 then ''环比''
when 21 then ''环比增长率''
when 22 then ''环比增长值''
when 30 then ''同比''
when 31 then ''同比增长率''
when 32 then ''同比增长值''
else NULL end as 期间,
a.*,{1} into @@temptable FROM #main a left join SUB b on (a.date_type=b.date_type and a.emp_id=b.emp_id);
DROP TABLE '+@t1+';
DROP TABLE '+@t2+';
DROP TABLE '+@t3+';
DROP TABLE '+@t4+';
DROP TABLE '+@t5+';
DROP TABLE '+@t6+';
DROP TABLE '+@t7+';
DROP TABLE '+@t8+';
DROP TABLE '+@t9+';
 ';
 EXEC(@sql);
END TRY
BEGIN CATCH
	  IF OBJECT_ID('dbo.'+@t1) IS NOT NULL EXEC('DROP TABLE '+@t1);
	  IF OBJECT_ID('dbo.'+@t2) IS NOT NULL EXEC('DROP TABLE '+@t2);
	  IF OBJECT_ID('dbo.'+@t3) IS NOT NULL EXEC('DROP TABLE '+@t3);
	  IF OBJECT_ID('dbo.'+@t4) IS NOT NULL EXEC('DROP TABLE '+@t4);
	  IF OBJECT_ID('dbo.'+@t5) IS NOT NULL EXEC('DROP TABLE '+@t5);
	  IF OBJECT_ID('dbo.'+@t6) IS NOT NULL EXEC('DROP TABLE '+@t6);
	  IF OBJECT_ID('dbo.'+@t7) IS NOT NULL EXEC('DROP TABLE '+@t7);
	  IF OBJECT_ID('dbo.'+@t8) IS NOT NULL EXEC('DROP TABLE '+@t8);
	  IF OBJECT_ID('dbo.'+@t9) IS NOT NULL EXEC('DROP TABLE '+@t9);    
 END CATCH
", depot_id, filedNames);
            }

            //加入权限过滤
            b.AddPowerStyle(param);
            // Appends whichever template ran, or the empty string when level matched none, after
            // AddPowerStyle.
            b.Sql.AppendLine(sql);
            // The whole multi-statement text, including the SET options, CTEs and any dynamic
            // EXEC, goes through this single Execute with no bound parameters.
            b.Execute(new { });
            // As in the other report methods, the caller gets a table name, not data.
            return b.TableName;
        }


        /// <summary>
        /// 查询VIP会员商品畅滞销排行
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="param">参数</param>
        /// <param name="depot_id">根据那个门店查询</param>
        /// <param name="level">分析层级</param>
        /// <returns>查询结果的表名</returns>
        public string QueryReport1052123(DbFactory db, CloudParamEntity param, string depot_id, string level)
        {
            // depot_id is inlined into all five templates, so it is checked first. level is only
            // compared with literals.
            depot_id = SqlNumber(depot_id);
            //获取按哪种价格进行分组
            string grade_flag = param.Get("filter_pricetype").Value == "按结算价" ? "1" : "2";
            //获取排行方式
            string ranktype = param.Get("filter_ranktype").Value;

            // rankstr is built from fixed text plus grade_flag and inlined as {1} at the end of
            // each CTE's select list. Those CTEs use GROUP BY, so the ROW_NUMBER ordering must be
            // an aggregate, which is why every option wraps its columns in SUM. Only the seven
            // labels below assign it; any other filter_ranktype value leaves it empty. Each CTE
            // ranks its own period separately.
            string rankstr = "";
            switch (ranktype)
            {
                // Ranks by total quantity, largest first: a group with SUM(saleCount) 50 gets
                // rankno 1 ahead of one with 30.
                case "销售数量":
                    rankstr = "ROW_NUMBER() over(order by SUM(saleCount) desc) as rankno";
                    break;
                // Ranks by total sales in the column chosen by grade_flag, for example saleAmt2
                // when filter_pricetype is anything other than 按结算价.
                case "销售金额":
                    rankstr = "ROW_NUMBER() over(order by SUM(saleAmt" + grade_flag + ") desc) as rankno";
                    break;
                // Ranks by summed saleBillCount, largest first.
                case "销售笔数":
                    rankstr = "ROW_NUMBER() over(order by SUM(saleBillCount) desc) as rankno";
                    break;
                // Ranks by SUM(saleAmt)/SUM(saleXpriceAmt); 800 over 1000 gives 0.8. Under the
                // template's SET options a zero denominator gives NULL, and SQL Server places
                // NULLs last in a descending order.
                case "折扣率":
                    rankstr = "ROW_NUMBER() over(order by SUM(saleAmt" + grade_flag + ")/SUM(saleXpriceAmt) DESC) as rankno";
                    break;
                // Ranks by items per bill, SUM(saleCount)/SUM(saleBillCount), for example 10 items
                // over 4 bills. This option does not depend on grade_flag.
                case "连带率":
                    rankstr = "ROW_NUMBER() over(order by SUM(saleCount)/SUM(saleBillCount) DESC) as rankno";
                    break;
                // Ranks by average sales per bill: 600 over 4 bills gives 150.
                case "客单价":
                    rankstr = "ROW_NUMBER() over(order by SUM(saleAmt" + grade_flag + ")/SUM(saleBillCount) DESC) as rankno";
                    break;
                // Ranks by average sales per item: 600 over 10 items gives 60.
                case "件单价":
                    rankstr = "ROW_NUMBER() over(order by SUM(saleAmt" + grade_flag + ")/SUM(saleCount) DESC) as rankno";
                    break;
            }

            SqlBuilderEntity b = new SqlBuilderEntity(db);

            string sql = "";

            // Level 1 takes group_type 1007 rows and groups them by st_brand and st_type, with one
            // CTE per date_type (10, 20, 30).
            if (level == "1") //品牌
            {
                // Each CTE keeps both price variants (saleAmt1/2, discountRate1/2,
                // customerPrice1/2, unitPrice1/2), and {2} picks one of each for the final select.
                // hbrankno and tbrankno are ranks within date_type 20 and 30, not positions in bq.
                // The LEFT JOINs keep every bq group; a brand and type missing from hb or tb gets
                // NULL hb* or tb* columns, and groups present only there do not appear.
                // saleAmtRate is summed like the amounts.
                sql = string.Format(@"
SET ANSI_WARNINGS OFF; 
SET ARITHABORT OFF;

WITH bq as(
  SELECT 
 MAX(st_brand) AS st_brand,
 MAX(st_type) AS st_type,
 SUM(saleCount) as saleCount, 
 SUM(saleAmt1) as saleAmt1,
 SUM(saleAmt2) as saleAmt2,
 SUM(saleAmtRate1) AS saleAmtRate1,
 SUM(saleAmtRate2) AS saleAmtRate2,
 SUM(saleBillCount) AS saleBillCount,
 SUM(saleAmt1)/SUM(saleXpriceAmt) AS discountRate1,
 SUM(saleAmt2)/SUM(saleXpriceAmt)  AS discountRate2,
 SUM(saleCount)/SUM(saleBillCount) AS connectRate,
 SUM(saleAmt1)/SUM(saleBillCount) AS customerPrice1,
 SUM(saleAmt2)/SUM(saleBillCount) AS customerPrice2,
 SUM(saleAmt1)/SUM(saleCount)  AS unitPrice1,
 SUM(saleAmt2)/SUM(saleCount) AS unitPrice2
,{1} FROM 
  [topic_report_vip_rankgoods_analyze_metadata]
  WHERE depot_id={0}  AND date_type=10 AND group_type=1007 GROUP BY st_brand,st_type
  ),
  hb as(
  SELECT 
 MAX(st_brand) AS st_brand,
 MAX(st_type) AS st_type,
 SUM(saleCount) as saleCount, 
 SUM(saleAmt1) as saleAmt1,
 SUM(saleAmt2) as saleAmt2,
 SUM(saleAmtRate1) AS saleAmtRate1,
 SUM(saleAmtRate2) AS saleAmtRate2,
 SUM(saleBillCount) AS saleBillCount,
 SUM(saleAmt1)/SUM(saleXpriceAmt) AS discountRate1,
 SUM(saleAmt2)/SUM(saleXpriceAmt)  AS discountRate2,
 SUM(saleCount)/SUM(saleBillCount) AS connectRate,
 SUM(saleAmt1)/SUM(saleBillCount) AS customerPrice1,
 SUM(saleAmt2)/SUM(saleBillCount) AS customerPrice2,
 SUM(saleAmt1)/SUM(saleCount)  AS unitPrice1,
 SUM(saleAmt2)/SUM(saleCount) AS unitPrice2
,{1} FROM 
  [topic_report_vip_rankgoods_analyze_metadata]
  WHERE depot_id={0}  AND date_type=20 AND group_type=1007 GROUP BY st_brand,st_type
  ),
  tb as(
  SELECT 
 MAX(st_brand) AS st_brand,
 MAX(st_type) AS st_type,
 SUM(saleCount) as saleCount, 
 SUM(saleAmt1) as saleAmt1,
 SUM(saleAmt2) as saleAmt2,
 SUM(saleAmtRate1) AS saleAmtRate1,
 SUM(saleAmtRate2) AS saleAmtRate2,
 SUM(saleBillCount) AS saleBillCount,
 SUM(saleAmt1)/SUM(saleXpriceAmt) AS discountRate1,
 SUM(saleAmt2)/SUM(saleXpriceAmt)  AS discountRate2,
 SUM(saleCount)/SUM(saleBillCount) AS connectRate,
 SUM(saleAmt1)/SUM(saleBillCount) AS customerPrice1,
 SUM(saleAmt2)/SUM(saleBillCount) AS customerPrice2,
 SUM(saleAmt1)/SUM(saleCount)  AS unitPrice1,
 SUM(saleAmt2)/SUM(saleCount) AS unitPrice2
,{1} FROM 
  [topic_report_vip_rankgoods_analyze_metadata]
  WHERE depot_id={0} AND date_type=30 AND group_type=1007 GROUP BY st_brand,st_type
  )
  
  SELECT 
  bq.st_brand,
  bq.st_type,
  bq.rankno,
  bq.saleCount, 
  bq.saleAmt{2} AS saleAmt,
  bq.saleAmtRate{2} as saleAmtRate,
  bq.saleBillCount,
  bq.discountRate{2} AS discountRate,
  bq.connectRate,
  bq.customerPrice{2} AS customerPrice,
  bq.unitPrice{2} AS unitPrice,
  hb.rankno as hbrankno,
  hb.saleCount as hbsaleCount, 
  hb.saleAmt{2} AS hbsaleAmt,
  hb.saleAmtRate{2} as hbsaleAmtRate,
  hb.saleBillCount AS hbsaleBillCount,
  hb.discountRate{2} AS hbdiscountRate,
  hb.connectRate AS hbconnectRate,
  hb.customerPrice{2} AS hbcustomerPrice,
  hb.unitPrice{2} AS hbunitPrice,
  tb.rankno as tbrankno,
  tb.saleCount as tbsaleCount, 
  tb.saleAmt{2} AS tbsaleAmt,
  tb.saleAmtRate{2} as tbsaleAmtRate,
  tb.saleBillCount AS tbsaleBillCount,
  tb.discountRate{2} AS tbdiscountRate,
  tb.connectRate AS tbconnectRate,
  tb.customerPrice{2} AS tbcustomerPrice,
  tb.unitPrice{2} AS tbunitPrice
  INTO @@temptable
  FROM
  bq LEFT JOIN hb ON (bq.st_brand=hb.st_brand and bq.st_type=hb.st_type)
  LEFT JOIN tb ON (bq.st_brand=tb.st_brand and bq.st_type=tb.st_type)
  ORDER BY bq.rankno ASC", depot_id, rankstr, grade_flag);
            }

            // Level 2 adds vip_type to the grouping and to every join key. New-member and
            // old-member figures for the same brand and type therefore become separate rows.
            if (level == "2") //品牌+会员类型
            {
                // The output CASE maps vip_type 10 to 新会员 and every other value, NULL included, to
                // 老会员. Ranking covers all (vip_type, brand, type) groups of a period together and
                // is not restarted per vip_type.
                sql = string.Format(@"
SET ANSI_WARNINGS OFF; 
SET ARITHABORT OFF;

WITH bq as(
  SELECT 
 MAX(vip_type) AS vip_type,
 MAX(st_brand) AS st_brand,
 MAX(st_type) AS st_type,
 SUM(saleCount) as saleCount, 
 SUM(saleAmt1) as saleAmt1,
 SUM(saleAmt2) as saleAmt2,
 SUM(saleAmtRate1) AS saleAmtRate1,
 SUM(saleAmtRate2) AS saleAmtRate2,
 SUM(saleBillCount) AS saleBillCount,
 SUM(saleAmt1)/SUM(saleXpriceAmt) AS discountRate1,
 SUM(saleAmt2)/SUM(saleXpriceAmt)  AS discountRate2,
 SUM(saleCount)/SUM(saleBillCount) AS connectRate,
 SUM(saleAmt1)/SUM(saleBillCount) AS customerPrice1,
 SUM(saleAmt2)/SUM(saleBillCount) AS customerPrice2,
 SUM(saleAmt1)/SUM(saleCount)  AS unitPrice1,
 SUM(saleAmt2)/SUM(saleCount) AS unitPrice2
,{1} FROM 
  [topic_report_vip_rankgoods_analyze_metadata]
  WHERE depot_id={0}  AND date_type=10 AND group_type=1007 GROUP BY vip_type,st_brand,st_type
  ),
  hb as(
  SELECT 
 MAX(vip_type) AS vip_type,
 MAX(st_brand) AS st_brand,
 MAX(st_type) AS st_type,
 SUM(saleCount) as saleCount, 
 SUM(saleAmt1) as saleAmt1,
 SUM(saleAmt2) as saleAmt2,
 SUM(saleAmtRate1) AS saleAmtRate1,
 SUM(saleAmtRate2) AS saleAmtRate2,
 SUM(saleBillCount) AS saleBillCount,
 SUM(saleAmt1)/SUM(saleXpriceAmt) AS discountRate1,
 SUM(saleAmt2)/SUM(saleXpriceAmt)  AS discountRate2,
 SUM(saleCount)/SUM(saleBillCount) AS connectRate,
 SUM(saleAmt1)/SUM(saleBillCount) AS customerPrice1,
 SUM(saleAmt2)/SUM(saleBillCount) AS customerPrice2,
 SUM(saleAmt1)/SUM(saleCount)  AS unitPrice1,
 SUM(saleAmt2)/SUM(saleCount) AS unitPrice2
,{1} FROM 
  [topic_report_vip_rankgoods_analyze_metadata]
  WHERE depot_id={0}  AND date_type=20 AND group_type=1007 GROUP BY vip_type,st_brand,st_type
  ),
  tb as(
  SELECT 
 MAX(vip_type) AS vip_type,
 MAX(st_brand) AS st_brand,
 MAX(st_type) AS st_type,
 SUM(saleCount) as saleCount, 
 SUM(saleAmt1) as saleAmt1,
 SUM(saleAmt2) as saleAmt2,
 SUM(saleAmtRate1) AS saleAmtRate1,
 SUM(saleAmtRate2) AS saleAmtRate2,
 SUM(saleBillCount) AS saleBillCount,
 SUM(saleAmt1)/SUM(saleXpriceAmt) AS discountRate1,
 SUM(saleAmt2)/SUM(saleXpriceAmt)  AS discountRate2,
 SUM(saleCount)/SUM(saleBillCount) AS connectRate,
 SUM(saleAmt1)/SUM(saleBillCount) AS customerPrice1,
 SUM(saleAmt2)/SUM(saleBillCount) AS customerPrice2,
 SUM(saleAmt1)/SUM(saleCount)  AS unitPrice1,
 SUM(saleAmt2)/SUM(saleCount) AS unitPrice2
,{1} FROM 
  [topic_report_vip_rankgoods_analyze_metadata]
  WHERE depot_id={0} AND date_type=30 AND group_type=1007 GROUP BY vip_type,st_brand,st_type
  )
  
  SELECT 
  CASE bq.vip_type WHEN 10 THEN '新会员' ELSE '老会员' END AS vip_type,
  bq.st_brand,
  bq.st_type,
  bq.rankno,
  bq.saleCount, 
  bq.saleAmt{2} AS saleAmt,
  bq.saleAmtRate{2} as saleAmtRate,
  bq.saleBillCount,
  bq.discountRate{2} AS discountRate,
  bq.connectRate,
  bq.customerPrice{2} AS customerPrice,
  bq.unitPrice{2} AS unitPrice,
  hb.rankno as hbrankno,
  hb.saleCount as hbsaleCount, 
  hb.saleAmt{2} AS hbsaleAmt,
  hb.saleAmtRate{2} as hbsaleAmtRate,
  hb.saleBillCount AS hbsaleBillCount,
  hb.discountRate{2} AS hbdiscountRate,
  hb.connectRate AS hbconnectRate,
  hb.customerPrice{2} AS hbcustomerPrice,
  hb.unitPrice{2} AS hbunitPrice,
  tb.rankno as tbrankno,
  tb.saleCount as tbsaleCount, 
  tb.saleAmt{2} AS tbsaleAmt,
  tb.saleAmtRate{2} as tbsaleAmtRate,
  tb.saleBillCount AS tbsaleBillCount,
  tb.discountRate{2} AS tbdiscountRate,
  tb.connectRate AS tbconnectRate,
  tb.customerPrice{2} AS tbcustomerPrice,
  tb.unitPrice{2} AS tbunitPrice
  INTO @@temptable
  FROM
  bq LEFT JOIN hb ON (bq.vip_type=hb.vip_type and bq.st_brand=hb.st_brand and bq.st_type=hb.st_type)
  LEFT JOIN tb ON (bq.vip_type=tb.vip_type and bq.st_brand=tb.st_brand and bq.st_type=tb.st_type)
  ORDER BY bq.rankno ASC", depot_id, rankstr, grade_flag);
            }

            // Level 3 reads group_type 1004 rows and groups them by st_brand, st_type, st_dl and
            // st_xl.
            if (level == "3") //品牌+大类
            {
                // The joins compare all four keys with =. A group with NULL in any key column
                // never finds its hb or tb partner, because NULL = NULL is not true, and it shows
                // NULL comparison columns.
                sql = string.Format(@"
SET ANSI_WARNINGS OFF; 
SET ARITHABORT OFF;

WITH bq as(
  SELECT 
 MAX(st_brand) AS st_brand,
 MAX(st_type) AS st_type,
 MAX(st_dl) AS st_dl,
 MAX(st_xl) AS st_xl,
 SUM(saleCount) as saleCount, 
 SUM(saleAmt1) as saleAmt1,
 SUM(saleAmt2) as saleAmt2,
 SUM(saleAmtRate1) AS saleAmtRate1,
 SUM(saleAmtRate2) AS saleAmtRate2,
 SUM(saleBillCount) AS saleBillCount,
 SUM(saleAmt1)/SUM(saleXpriceAmt) AS discountRate1,
 SUM(saleAmt2)/SUM(saleXpriceAmt)  AS discountRate2,
 SUM(saleCount)/SUM(saleBillCount) AS connectRate,
 SUM(saleAmt1)/SUM(saleBillCount) AS customerPrice1,
 SUM(saleAmt2)/SUM(saleBillCount) AS customerPrice2,
 SUM(saleAmt1)/SUM(saleCount)  AS unitPrice1,
 SUM(saleAmt2)/SUM(saleCount) AS unitPrice2
,{1} FROM 
  [topic_report_vip_rankgoods_analyze_metadata]
  WHERE depot_id={0}  AND date_type=10 AND group_type=1004 GROUP BY st_brand,st_type,st_dl,st_xl
  ),
  hb as(
  SELECT 
 MAX(st_brand) AS st_brand,
 MAX(st_type) AS st_type,
 MAX(st_dl) AS st_dl,
 MAX(st_xl) AS st_xl,
 SUM(saleCount) as saleCount, 
 SUM(saleAmt1) as saleAmt1,
 SUM(saleAmt2) as saleAmt2,
 SUM(saleAmtRate1) AS saleAmtRate1,
 SUM(saleAmtRate2) AS saleAmtRate2,
 SUM(saleBillCount) AS saleBillCount,
 SUM(saleAmt1)/SUM(saleXpriceAmt) AS discountRate1,
 SUM(saleAmt2)/SUM(saleXpriceAmt)  AS discountRate2,
 SUM(saleCount)/SUM(saleBillCount) AS connectRate,
 SUM(saleAmt1)/SUM(saleBillCount) AS customerPrice1,
 SUM(saleAmt2)/SUM(saleBillCount) AS customerPrice2,
 SUM(saleAmt1)/SUM(saleCount)  AS unitPrice1,
 SUM(saleAmt2)/SUM(saleCount) AS unitPrice2
,{1} FROM 
  [topic_report_vip_rankgoods_analyze_metadata]
  WHERE depot_id={0}  AND date_type=20 AND group_type=1004 GROUP BY st_brand,st_type,st_dl,st_xl
  ),
  tb as(
  SELECT 
 MAX(st_brand) AS st_brand,
 MAX(st_type) AS st_type,
 MAX(st_dl) AS st_dl,
 MAX(st_xl) AS st_xl,
 SUM(saleCount) as saleCount, 
 SUM(saleAmt1) as saleAmt1,
 SUM(saleAmt2) as saleAmt2,
 SUM(saleAmtRate1) AS saleAmtRate1,
 SUM(saleAmtRate2) AS saleAmtRate2,
 SUM(saleBillCount) AS saleBillCount,
 SUM(saleAmt1)/SUM(saleXpriceAmt) AS discountRate1,
 SUM(saleAmt2)/SUM(saleXpriceAmt)  AS discountRate2,
 SUM(saleCount)/SUM(saleBillCount) AS connectRate,
 SUM(saleAmt1)/SUM(saleBillCount) AS customerPrice1,
 SUM(saleAmt2)/SUM(saleBillCount) AS customerPrice2,
 SUM(saleAmt1)/SUM(saleCount)  AS unitPrice1,
 SUM(saleAmt2)/SUM(saleCount) AS unitPrice2
,{1} FROM 
  [topic_report_vip_rankgoods_analyze_metadata]
  WHERE depot_id={0} AND date_type=30 AND group_type=1004 GROUP BY st_brand,st_type,st_dl,st_xl
  )
  
  SELECT 
  bq.st_brand,
  bq.st_type,
  bq.st_dl,
  bq.st_xl,
  bq.rankno,
  bq.saleCount, 
  bq.saleAmt{2} AS saleAmt,
  bq.saleAmtRate{2} as saleAmtRate,
  bq.saleBillCount,
  bq.discountRate{2} AS discountRate,
  bq.connectRate,
  bq.customerPrice{2} AS customerPrice,
  bq.unitPrice{2} AS unitPrice,
  hb.rankno as hbrankno,
  hb.saleCount as hbsaleCount, 
  hb.saleAmt{2} AS hbsaleAmt,
  hb.saleAmtRate{2} as hbsaleAmtRate,
  hb.saleBillCount AS hbsaleBillCount,
  hb.discountRate{2} AS hbdiscountRate,
  hb.connectRate AS hbconnectRate,
  hb.customerPrice{2} AS hbcustomerPrice,
  hb.unitPrice{2} AS hbunitPrice,
  tb.rankno as tbrankno,
  tb.saleCount as tbsaleCount, 
  tb.saleAmt{2} AS tbsaleAmt,
  tb.saleAmtRate{2} as tbsaleAmtRate,
  tb.saleBillCount AS tbsaleBillCount,
  tb.discountRate{2} AS tbdiscountRate,
  tb.connectRate AS tbconnectRate,
  tb.customerPrice{2} AS tbcustomerPrice,
  tb.unitPrice{2} AS tbunitPrice
  INTO @@temptable
  FROM
  bq LEFT JOIN hb ON (bq.st_brand=hb.st_brand and bq.st_type=hb.st_type and bq.st_dl=hb.st_dl and bq.st_xl=hb.st_xl)
  LEFT JOIN tb ON (bq.st_brand=tb.st_brand and bq.st_type=tb.st_type and bq.st_dl=tb.st_dl and bq.st_xl=tb.st_xl)
  ORDER BY bq.rankno ASC", depot_id, rankstr, grade_flag);
            }

            // Level 4 combines level 3's four product keys with vip_type. The vip_type label is
            // mapped the same way as in level 2.
            if (level == "4") //品牌+大类+会员类型
            {
                // With five join keys, each output row is one vip_type and product group from
                // date_type 10. Beside it sit that group's rank and totals from date_types 20 and
                // 30, each ranked within its own period.
                sql = string.Format(@"
SET ANSI_WARNINGS OFF; 
SET ARITHABORT OFF;

WITH bq as(
  SELECT 
MAX(vip_type) AS vip_type,
 MAX(st_brand) AS st_brand,
 MAX(st_type) AS st_type,
 MAX(st_dl) AS st_dl,
 MAX(st_xl) AS st_xl,
 SUM(saleCount) as saleCount, 
 SUM(saleAmt1) as saleAmt1,
 SUM(saleAmt2) as saleAmt2,
 SUM(saleAmtRate1) AS saleAmtRate1,
 SUM(saleAmtRate2) AS saleAmtRate2,
 SUM(saleBillCount) AS saleBillCount,
 SUM(saleAmt1)/SUM(saleXpriceAmt) AS discountRate1,
 SUM(saleAmt2)/SUM(saleXpriceAmt)  AS discountRate2,
 SUM(saleCount)/SUM(saleBillCount) AS connectRate,
 SUM(saleAmt1)/SUM(saleBillCount) AS customerPrice1,
 SUM(saleAmt2)/SUM(saleBillCount) AS customerPrice2,
 SUM(saleAmt1)/SUM(saleCount)  AS unitPrice1,
 SUM(saleAmt2)/SUM(saleCount) AS unitPrice2
,{1} FROM 
  [topic_report_vip_rankgoods_analyze_metadata]
  WHERE depot_id={0}  AND date_type=10 AND group_type=1004 GROUP BY VIP_TYPE,st_brand,st_type,st_dl,st_xl
  ),
  hb as(
  SELECT 
MAX(vip_type) AS vip_type,
 MAX(st_brand) AS st_brand,
 MAX(st_type) AS st_type,
 MAX(st_dl) AS st_dl,
 MAX(st_xl) AS st_xl,
 SUM(saleCount) as saleCount, 
 SUM(saleAmt1) as saleAmt1,
 SUM(saleAmt2) as saleAmt2,
 SUM(saleAmtRate1) AS saleAmtRate1,
 SUM(saleAmtRate2) AS saleAmtRate2,
 SUM(saleBillCount) AS saleBillCount,
 SUM(saleAmt1)/SUM(saleXpriceAmt) AS discountRate1,
 SUM(saleAmt2)/SUM(saleXpriceAmt)  AS discountRate2,
 SUM(saleCount)/SUM(saleBillCount) AS connectRate,
 SUM(saleAmt1)/SUM(saleBillCount) AS customerPrice1,
 SUM(saleAmt2)/SUM(saleBillCount) AS customerPrice2,
 SUM(saleAmt1)/SUM(saleCount)  AS unitPrice1,
 SUM(saleAmt2)/SUM(saleCount) AS unitPrice2
,{1} FROM 
  [topic_report_vip_rankgoods_analyze_metadata]
  WHERE depot_id={0}  AND date_type=20 AND group_type=1004 GROUP BY VIP_TYPE,st_brand,st_type,st_dl,st_xl
  ),
  tb as(
  SELECT 
MAX(vip_type) AS vip_type,
 MAX(st_brand) AS st_brand,
 MAX(st_type) AS st_type,
 MAX(st_dl) AS st_dl,
 MAX(st_xl) AS st_xl,
 SUM(saleCount) as saleCount, 
 SUM(saleAmt1) as saleAmt1,
 SUM(saleAmt2) as saleAmt2,
 SUM(saleAmtRate1) AS saleAmtRate1,
 SUM(saleAmtRate2) AS saleAmtRate2,
 SUM(saleBillCount) AS saleBillCount,
 SUM(saleAmt1)/SUM(saleXpriceAmt) AS discountRate1,
 SUM(saleAmt2)/SUM(saleXpriceAmt)  AS discountRate2,
 SUM(saleCount)/SUM(saleBillCount) AS connectRate,
 SUM(saleAmt1)/SUM(saleBillCount) AS customerPrice1,
 SUM(saleAmt2)/SUM(saleBillCount) AS customerPrice2,
 SUM(saleAmt1)/SUM(saleCount)  AS unitPrice1,
 SUM(saleAmt2)/SUM(saleCount) AS unitPrice2
,{1} FROM 
  [topic_report_vip_rankgoods_analyze_metadata]
  WHERE depot_id={0} AND date_type=30 AND group_type=1004 GROUP BY VIP_TYPE,st_brand,st_type,st_dl,st_xl
  )
  
  SELECT 
CASE bq.vip_type WHEN 10 THEN '新会员' ELSE '老会员' END AS vip_type,
  bq.st_brand,
  bq.st_type,
  bq.st_dl,
  bq.st_xl,
  bq.rankno,
  bq.saleCount, 
  bq.saleAmt{2} AS saleAmt,
  bq.saleAmtRate{2} as saleAmtRate,
  bq.saleBillCount,
  bq.discountRate{2} AS discountRate,
  bq.connectRate,
  bq.customerPrice{2} AS customerPrice,
  bq.unitPrice{2} AS unitPrice,
  hb.rankno as hbrankno,
  hb.saleCount as hbsaleCount, 
  hb.saleAmt{2} AS hbsaleAmt,
  hb.saleAmtRate{2} as hbsaleAmtRate,
  hb.saleBillCount AS hbsaleBillCount,
  hb.discountRate{2} AS hbdiscountRate,
  hb.connectRate AS hbconnectRate,
  hb.customerPrice{2} AS hbcustomerPrice,
  hb.unitPrice{2} AS hbunitPrice,
  tb.rankno as tbrankno,
  tb.saleCount as tbsaleCount, 
  tb.saleAmt{2} AS tbsaleAmt,
  tb.saleAmtRate{2} as tbsaleAmtRate,
  tb.saleBillCount AS tbsaleBillCount,
  tb.discountRate{2} AS tbdiscountRate,
  tb.connectRate AS tbconnectRate,
  tb.customerPrice{2} AS tbcustomerPrice,
  tb.unitPrice{2} AS tbunitPrice
  INTO @@temptable
  FROM
  bq LEFT JOIN hb ON (BQ.VIP_TYPE=HB.VIP_TYPE AND bq.st_brand=hb.st_brand and bq.st_type=hb.st_type and bq.st_dl=hb.st_dl and bq.st_xl=hb.st_xl)
  LEFT JOIN tb ON (BQ.VIP_TYPE=TB.VIP_TYPE AND bq.st_brand=tb.st_brand and bq.st_type=tb.st_type and bq.st_dl=tb.st_dl and bq.st_xl=tb.st_xl)
  ORDER BY bq.rankno ASC", depot_id, rankstr, grade_flag);
            }

            // Level 5 ranks styles within date_type 10 only, using group_type 1001 rows grouped by
            // styleid.
            if (level == "5") //货号
            {
                // Unlike levels 1 to 4, grade_flag ({2}) is applied inside the aggregates.
                // discountRate, customerPrice and unitPrice therefore come out for the chosen
                // price, while saleAmt1 and saleAmt2 are both kept. SELECT * also copies rankno
                // into the result. There is no comparison period and no ORDER BY.
                sql = string.Format(@"
SET ANSI_WARNINGS OFF; 
SET ARITHABORT OFF;

WITH bq as(
  SELECT 
 MAX(styleid) AS styleid,
 MAX(stylename) AS stylename,
 SUM(saleCount) as saleCount, 
 SUM(saleAmt1) as saleAmt1,
 SUM(saleAmt2) as saleAmt2,
 SUM(saleJpriceAmt) AS saleJpriceAmt,
 SUM(saleXpriceAmt) AS saleXpriceAmt,
 SUM(saleBillCount) AS saleBillCount,
 SUM(saleAmt{2})/SUM(saleXpriceAmt) AS discountRate,
 SUM(saleCount)/SUM(saleBillCount) AS connectRate,
 SUM(saleAmt{2})/SUM(saleBillCount) AS customerPrice,
 SUM(saleAmt{2})/SUM(saleCount) AS unitPrice
,{1} 
FROM 
  [topic_report_vip_rankgoods_analyze_metadata]
  WHERE depot_id={0}  AND date_type=10 AND group_type=1001 GROUP BY styleid
  )
select * into @@temptable from bq;
", depot_id, rankstr, grade_flag);
            }

            // The SQL is appended directly. Unlike QueryReport1052120 and QueryReport1052121, this
            // method has no AddPowerStyle step.
            b.Sql.AppendLine(sql);
            b.Execute(new { });
            // Returns the builder's table name, as the other report methods do.
            return b.TableName;
        }



        /// <summary>
        /// Ranks rows of topic_report_emp_rankgoods_analyze_metadata for one depot at six levels of
        /// detail. Metrics are read as stored per row, so unlike QueryReport1052123 there is no
        /// GROUP BY, and rankstr orders by stored columns. Levels 1 to 4 set date_types 10, 20 and
        /// 30 side by side, joined on the level's keys. Levels 5 and 6 return date_type 10 only.
        /// The SQL goes through the builder without an AddPowerStyle step, and the method returns
        /// its TableName.
        /// </summary>
        public string QueryReport1052124(DbFactory db, CloudParamEntity param, string depot_id, string level)
        {
            // depot_id is the only caller value formatted into these templates; grade_flag and
            // rankstr are built from fixed text.
            depot_id = SqlNumber(depot_id);
            //获取按哪种价格进行分组
            string grade_flag = param.Get("filter_pricetype").Value == "按结算价" ? "1" : "2";
            //获取排行方式
            string ranktype = param.Get("filter_ranktype").Value;

            // Inlined as {1} after SELECT *, so each CTE row carries its own rankno, computed
            // across all rows of that date_type and group_type for the depot. No aggregate is
            // needed because rows are not grouped. filter_ranktype values other than the seven
            // below leave it empty.
            string rankstr = "";
            switch (ranktype)
            {
                // Orders by the row's stored saleCount; the highest gets rankno 1.
                case "销售数量":
                    rankstr = "ROW_NUMBER() over(order by saleCount desc) as rankno";
                    break;
                // Orders by saleAmt1 or saleAmt2 from the row itself, chosen by grade_flag.
                case "销售金额":
                    rankstr = "ROW_NUMBER() over(order by saleAmt" + grade_flag + " desc) as rankno";
                    break;
                // Orders by the stored saleBillCount.
                case "销售笔数":
                    rankstr = "ROW_NUMBER() over(order by saleBillCount desc) as rankno";
                    break;
                // Uses the stored discountRate1 or discountRate2 instead of recomputing it. The
                // final selects also read discountRate{2}, so both columns must exist in the
                // table.
                case "折扣率":
                    rankstr = "ROW_NUMBER() over(order by discountRate" + grade_flag + " DESC) as rankno";
                    break;
                // connectRate has no price variant, so grade_flag is not appended.
                case "连带率":
                    rankstr = "ROW_NUMBER() over(order by connectRate DESC) as rankno";
                    break;
                // Orders by the stored customerPrice1 or customerPrice2.
                case "客单价":
                    rankstr = "ROW_NUMBER() over(order by customerPrice" + grade_flag + " DESC) as rankno";
                    break;
                // Orders by the stored unitPrice1 or unitPrice2.
                case "件单价":
                    rankstr = "ROW_NUMBER() over(order by unitPrice" + grade_flag + " DESC) as rankno";
                    break;
            }

            SqlBuilderEntity b = new SqlBuilderEntity(db);

            string sql = "";

            // Level 1 takes group_type 1000 rows and matches the three periods on emp_id alone. An
            // employee absent from hb or tb keeps NULL comparison columns, and one found only in
            // hb or tb is left out.
            if (level == "1") //导购
            {

                // No SET ANSI_WARNINGS or ARITHABORT lines appear here because these templates do
                // no division in SQL. ROW_NUMBER gives distinct numbers even to equal values, so
                // the order among ties is not fixed.
                sql = string.Format(@"WITH bq as(
  SELECT *,{1} FROM 
  [topic_report_emp_rankgoods_analyze_metadata]
  WHERE depot_id={0}  AND date_type=10 AND group_type=1000
  ),
  hb as(
  SELECT *,{1} FROM 
  [topic_report_emp_rankgoods_analyze_metadata]
  WHERE depot_id={0}  AND date_type=20 AND group_type=1000
  ),
  tb as(
  SELECT *,{1} FROM 
  [topic_report_emp_rankgoods_analyze_metadata]
  WHERE depot_id={0} AND date_type=30 AND group_type=1000
  )
  
  SELECT 
  bq.emp_id,
  bq.emp_code,
  bq.emp_name,
  bq.emp_st_dut,
  bq.rankno,
  bq.saleCount, 
  bq.saleAmt{2} AS saleAmt,
  bq.saleBillCount,
  bq.discountRate{2} AS discountRate,
  bq.connectRate,
  bq.customerPrice{2} AS customerPrice,
  bq.unitPrice{2} AS unitPrice,
  hb.rankno as hbrankno,
  hb.saleCount AS hbsaleCount, 
  hb.saleAmt{2} AS hbsaleAmt,
  hb.saleBillCount AS hbsaleBillCount,
  hb.discountRate{2} AS hbdiscountRate,
  hb.connectRate AS hbconnectRate,
  hb.customerPrice{2} AS hbcustomerPrice,
  hb.unitPrice{2} AS hbunitPrice,
  tb.rankno AS tbrankno,
  tb.saleCount AS tbsaleCount,
  tb.saleAmt{2} AS tbsaleAmt,
  tb.saleBillCount AS tbsaleBillCount,
  tb.discountRate{2} AS tbdiscountRate,
  tb.connectRate AS tbconnectRate,
  tb.customerPrice{2} AS tbcustomerPrice,
  tb.unitPrice{2} AS tbunitPrice
  INTO @@temptable
  FROM
  bq LEFT JOIN hb ON bq.emp_id=hb.emp_id
  LEFT JOIN tb ON bq.emp_id=tb.emp_id
  ORDER BY bq.rankno ASC", depot_id, rankstr, grade_flag);
            }

            // Level 2 uses group_type 1007 rows and adds st_type to both the output and the join
            // keys.
            if (level == "2") //导购+青春
            {
                // An employee with several st_type rows gets a separate rankno for each. The
                // ranking spans every row of the period and is not restarted per employee or per
                // st_type.
                sql = string.Format(@"WITH bq as(
  SELECT *,{1} FROM 
  [topic_report_emp_rankgoods_analyze_metadata]
  WHERE depot_id={0}  AND date_type=10 AND group_type=1007
  ),
  hb as(
  SELECT *,{1} FROM 
  [topic_report_emp_rankgoods_analyze_metadata]
  WHERE depot_id={0}  AND date_type=20 AND group_type=1007
  ),
  tb as(
  SELECT *,{1} FROM 
  [topic_report_emp_rankgoods_analyze_metadata]
  WHERE depot_id={0} AND date_type=30 AND group_type=1007
  )
  
  SELECT 
  bq.emp_id,
  bq.emp_code,
  bq.emp_name,
  bq.emp_st_dut,
  bq.st_type,
  bq.rankno,
  bq.saleCount, 
  bq.saleAmt{2} AS saleAmt,
  bq.saleBillCount,
  bq.discountRate{2} AS discountRate,
  bq.connectRate,
  bq.customerPrice{2} AS customerPrice,
  bq.unitPrice{2} AS unitPrice,
  hb.rankno as hbrankno,
  hb.saleCount AS hbsaleCount, 
  hb.saleAmt{2} AS hbsaleAmt,
  hb.saleBillCount AS hbsaleBillCount,
  hb.discountRate{2} AS hbdiscountRate,
  hb.connectRate AS hbconnectRate,
  hb.customerPrice{2} AS hbcustomerPrice,
  hb.unitPrice{2} AS hbunitPrice,
  tb.rankno AS tbrankno,
  tb.saleCount AS tbsaleCount,
  tb.saleAmt{2} AS tbsaleAmt,
  tb.saleBillCount AS tbsaleBillCount,
  tb.discountRate{2} AS tbdiscountRate,
  tb.connectRate AS tbconnectRate,
  tb.customerPrice{2} AS tbcustomerPrice,
  tb.unitPrice{2} AS tbunitPrice
  INTO @@temptable
  FROM
  bq LEFT JOIN hb ON (bq.emp_id=hb.emp_id and bq.st_type=hb.st_type)
  LEFT JOIN tb ON (bq.emp_id=tb.emp_id and bq.st_type=tb.st_type)
  ORDER BY bq.rankno ASC", depot_id, rankstr, grade_flag);
            }

            // Level 3 uses group_type 1003 rows and joins on emp_id, st_type and st_dl.
            if (level == "3") //导购+青春+商品大类
            {
                // A NULL in any key column keeps a row from matching in hb or tb, because = does
                // not hold for NULL.
                sql = string.Format(@"WITH bq as(
  SELECT *,{1} FROM 
  [topic_report_emp_rankgoods_analyze_metadata]
  WHERE depot_id={0}  AND date_type=10 AND group_type=1003
  ),
  hb as(
  SELECT *,{1} FROM 
  [topic_report_emp_rankgoods_analyze_metadata]
  WHERE depot_id={0}  AND date_type=20 AND group_type=1003
  ),
  tb as(
  SELECT *,{1} FROM 
  [topic_report_emp_rankgoods_analyze_metadata]
  WHERE depot_id={0} AND date_type=30 AND group_type=1003
  )
  
  SELECT 
  bq.emp_id,
  bq.emp_code,
  bq.emp_name,
  bq.emp_st_dut,
  bq.st_type,
bq.st_dl,
  bq.rankno,
  bq.saleCount, 
  bq.saleAmt{2} AS saleAmt,
  bq.saleBillCount,
  bq.discountRate{2} AS discountRate,
  bq.connectRate,
  bq.customerPrice{2} AS customerPrice,
  bq.unitPrice{2} AS unitPrice,
  hb.rankno as hbrankno,
  hb.saleCount AS hbsaleCount, 
  hb.saleAmt{2} AS hbsaleAmt,
  hb.saleBillCount AS hbsaleBillCount,
  hb.discountRate{2} AS hbdiscountRate,
  hb.connectRate AS hbconnectRate,
  hb.customerPrice{2} AS hbcustomerPrice,
  hb.unitPrice{2} AS hbunitPrice,
  tb.rankno AS tbrankno,
  tb.saleCount AS tbsaleCount,
  tb.saleAmt{2} AS tbsaleAmt,
  tb.saleBillCount AS tbsaleBillCount,
  tb.discountRate{2} AS tbdiscountRate,
  tb.connectRate AS tbconnectRate,
  tb.customerPrice{2} AS tbcustomerPrice,
  tb.unitPrice{2} AS tbunitPrice
  INTO @@temptable
  FROM
  bq LEFT JOIN hb ON (bq.emp_id=hb.emp_id and bq.st_type=hb.st_type and bq.st_dl=hb.st_dl)
  LEFT JOIN tb ON (bq.emp_id=tb.emp_id and bq.st_type=tb.st_type and bq.st_dl=tb.st_dl)
  ORDER BY bq.rankno ASC", depot_id, rankstr, grade_flag);
            }


            // Level 4 uses group_type 1004 rows and adds st_xl as a fourth join key.
            if (level == "4") //导购+青春+商品大类+小类
            {
                // Rows must agree on all four keys to pick up their period 20 and 30 figures;
                // otherwise those columns stay NULL.
                sql = string.Format(@"WITH bq as(
  SELECT *,{1} FROM 
  [topic_report_emp_rankgoods_analyze_metadata]
  WHERE depot_id={0}  AND date_type=10 AND group_type=1004
  ),
  hb as(
  SELECT *,{1} FROM 
  [topic_report_emp_rankgoods_analyze_metadata]
  WHERE depot_id={0}  AND date_type=20 AND group_type=1004
  ),
  tb as(
  SELECT *,{1} FROM 
  [topic_report_emp_rankgoods_analyze_metadata]
  WHERE depot_id={0} AND date_type=30 AND group_type=1004
  )
  
  SELECT 
  bq.emp_id,
  bq.emp_code,
  bq.emp_name,
  bq.emp_st_dut,
  bq.st_type,
bq.st_dl,
bq.st_xl,
  bq.rankno,
  bq.saleCount, 
  bq.saleAmt{2} AS saleAmt,
  bq.saleBillCount,
  bq.discountRate{2} AS discountRate,
  bq.connectRate,
  bq.customerPrice{2} AS customerPrice,
  bq.unitPrice{2} AS unitPrice,
  hb.rankno as hbrankno,
  hb.saleCount AS hbsaleCount, 
  hb.saleAmt{2} AS hbsaleAmt,
  hb.saleBillCount AS hbsaleBillCount,
  hb.discountRate{2} AS hbdiscountRate,
  hb.connectRate AS hbconnectRate,
  hb.customerPrice{2} AS hbcustomerPrice,
  hb.unitPrice{2} AS hbunitPrice,
  tb.rankno AS tbrankno,
  tb.saleCount AS tbsaleCount,
  tb.saleAmt{2} AS tbsaleAmt,
  tb.saleBillCount AS tbsaleBillCount,
  tb.discountRate{2} AS tbdiscountRate,
  tb.connectRate AS tbconnectRate,
  tb.customerPrice{2} AS tbcustomerPrice,
  tb.unitPrice{2} AS tbunitPrice
  INTO @@temptable
  FROM
  bq LEFT JOIN hb ON (bq.emp_id=hb.emp_id and bq.st_type=hb.st_type and bq.st_dl=hb.st_dl and bq.st_xl=hb.st_xl)
  LEFT JOIN tb ON (bq.emp_id=tb.emp_id and bq.st_type=tb.st_type and bq.st_dl=tb.st_dl and bq.st_xl=tb.st_xl)
  ORDER BY bq.rankno ASC", depot_id, rankstr, grade_flag);
            }

            // Level 5 lists style rows (group_type 1001) for date_type 10 only, so this level has
            // no hb or tb columns.
            if (level == "5") //导购+货号
            {
                // The ranking runs across every employee's style rows together, so rankno is not a
                // per-employee position.
                sql = string.Format(@"WITH bq as(
  SELECT *,{1} FROM 
  [topic_report_emp_rankgoods_analyze_metadata]
  WHERE depot_id={0}  AND date_type=10 AND group_type=1001
  )
  
  SELECT 
  bq.emp_id,
  bq.emp_code,
  bq.emp_name,
  bq.emp_st_dut,
  bq.styleid,
  bq.stylename,
  bq.rankno,
  bq.saleCount, 
  bq.saleAmt{2} AS saleAmt,
  bq.saleBillCount,
  bq.discountRate{2} AS discountRate,
  bq.connectRate,
  bq.customerPrice{2} AS customerPrice,
  bq.unitPrice{2} AS unitPrice
  INTO @@temptable
  FROM
  bq
  ORDER BY bq.rankno ASC", depot_id, rankstr, grade_flag);
            }

            // Level 6 is level 5 split by colour, reading group_type 1002 rows and adding colorid
            // and colorname.
            if (level == "6") //导购+货号+颜色
            {
                // As in level 5, only date_type 10 is read, and rows are returned in rankno order.
                sql = string.Format(@"WITH bq as(
  SELECT *,{1} FROM 
  [topic_report_emp_rankgoods_analyze_metadata]
  WHERE depot_id={0}  AND date_type=10 AND group_type=1002
  )
  
  SELECT 
  bq.emp_id,
  bq.emp_code,
  bq.emp_name,
  bq.emp_st_dut,
  bq.styleid,
  bq.stylename,
 bq.colorid,
  bq.colorname,
  bq.rankno,
  bq.saleCount, 
  bq.saleAmt{2} AS saleAmt,
  bq.saleBillCount,
  bq.discountRate{2} AS discountRate,
  bq.connectRate,
  bq.customerPrice{2} AS customerPrice,
  bq.unitPrice{2} AS unitPrice
  INTO @@temptable
  FROM
  bq
  ORDER BY bq.rankno ASC", depot_id, rankstr, grade_flag);
            }

            // As in QueryReport1052123, there is no AddPowerStyle step, and a level outside 1 to 6
            // appends the empty string.
            b.Sql.AppendLine(sql);
            b.Execute(new { });
            // Returns the builder's TableName rather than the ranked rows.
            return b.TableName;
        }





        /// <summary>
        /// 取辅助窗口数据
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="code">配置表参数</param>
        /// <returns>窗口数据</returns>
        public DbArray getLookSub(DbFactory db, string code)
        {
            // code is inlined after SqlNumber, so a non-numeric code throws ArgumentException
            // before any query runs. Names come back ordered by showorder, ascending.
            string sql = string.Format(@"select name from b_looksub where code={0} order by showorder asc", SqlNumber(code));
            // db.Query returns the rows directly, unlike the report methods, which return a table
            // name.
            return db.Query(sql);
        }

        /// <summary>
        /// 查询计划方案
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="depot_id">门店ID</param>
        /// <returns>计划方案</returns>
        public DbArray getDepotPlan(DbFactory db, string depot_id, string repot_type)
        {
            // Only rows with [states]=1 are read, newest cr_date first, so the first element is
            // the latest saved plan. Rows written by insertDepotPlan have states 0 and are not
            // returned here. Both ids pass through SqlNumber.
            string sql = string.Format("select * from topic_report_plan where depot_id={0} and report_type={1} and [states]=1 order by cr_date desc",SqlNumber(depot_id),SqlNumber(repot_type));
            return db.Query(sql);
        }

        /// <summary>
        /// 暂存计划方案
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="id">计划方案ID</param>
        /// <param name="depot_id">门店ID</param>
        /// <param name="start_time">开始时间</param>
        /// <param name="endtime">结束时间</param>
        public void insertDepotPlan(DbFactory db, CloudParamEntity param, string id, string depot_id, string repot_type,string start_time, string endtime)
        {
            // First deletes every states=0 row for the depot and report type, then inserts the new
            // row with states 0, so earlier drafts for that pair are cleared while states=1 plans
            // are left alone. Numbers pass through SqlNumber; id, the two times, the user id and
            // the user name pass through SqlText. {7} and {8} are DateTime.Now, formatted by
            // string.Format in the current culture and written into quoted literals.
            string sql = string.Format(@"
                delete from topic_report_plan where depot_id={0} and report_type={1} and [states]=0; 
                insert into topic_report_plan(id,states,depot_id,report_type,start_date,end_date,userid,username,cr_date,update_date)
                select '{2}',0,'{0}',{1},'{3}','{4}','{5}','{6}','{7}','{8}'", SqlNumber(depot_id), SqlNumber(repot_type), SqlText(id), SqlText(start_time), SqlText(endtime), SqlText(Convert.ToString(param.UserId)), SqlText(Convert.ToString(param.UserName)), System.DateTime.Now, System.DateTime.Now);
            // The delete and the insert are sent together as one command text, and nothing is
            // returned to the caller.
            db.Execute(sql);
        }

        /// <summary>
        /// Checks a value that will be written without quotes into SQL. It must parse as a decimal
        /// allowing only a leading sign and a decimal point, using the invariant culture so the
        /// point is always '.'. The trimmed original text is returned, not the parsed number: '
        /// -3.50 ' gives '-3.50' and '+7' gives '+7'. null, '', '1,000', '1e3' and '12abc' all
        /// throw ArgumentException.
        /// </summary>
        private static string SqlNumber(string value)
        {
            decimal number;
            // Trimming first lets padded input through. Leading and trailing white space are not
            // among the allowed styles, so untrimmed spaces would fail the parse.
            string text = value == null ? null : value.Trim();
            // Passing the parse is the only requirement. A digit string beyond decimal's range,
            // about 7.9×10^28, fails the parse and throws as well.
            if (text == null || !decimal.TryParse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out number))
            {
                // The message carries the raw value as given, and the caller's SQL is never built
                // once this throws.
                throw new ArgumentException("数值参数格式不正确: " + value);
            }
            // Returning the text keeps the caller's own formatting, such as trailing zeros, in the
            // SQL.
            return text;
        }

        /// <summary>
        /// Prepares a value for use inside a single-quoted SQL literal by doubling each quote, so
        /// a'b becomes a''b; null becomes an empty string. It adds no surrounding quotes, since the
        /// format strings supply them.
        /// </summary>
        private static string SqlText(string value)
        {
            return (value ?? "").Replace("'", "''");
        }
    }
}
