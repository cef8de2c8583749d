/*
 * Builds a grid report that compares sales plan targets with completed amounts, per month and
 * against the same period. One API entry returns the report definition as JSON: a select
 * permission, seven filter parameters with defaults, and the name of the query method. The query
 * method reads the sales date range from the request parameters and rejects a range that crosses a
 * year. It then has DASalePlanFinishAnalysisReport work through temporary tables in a fixed order:
 * the month list, the prepared conditions, then the result table. It returns a SELECT over that
 * table plus JSON column definitions built from the same month list, so each data column has a
 * matching header.
 */
namespace RENVAREX.DefineReport.BusinessLogic
{
    using Cloud.Public;
    using Cloud.Public.Entity;
    using RENVAREX.DefineReport.DataAccess;
    using System;
    using System.Collections.Generic;
    using System.Data;

    /// <summary>
    /// Reaches request parameters, temporary table names and the report database through base.self.
    /// Each public method builds and returns a CloudDataEntity, and private helpers supply the
    /// drop-down choices and column lists.
    /// </summary>
    public class BLSalePlanFinishAnalysisReport : BaseBusiness
    {
        /// <summary>
        /// Publishes the report definition under this API key; the description is "sales plan
        /// completion comparison analysis report". No database is touched here, so the method only
        /// describes the report.
        /// </summary>
        [ApiAttr("report.DynamicType.saleplanfinishanalysis.get", "销售计划完成对比分析报表")]
        public CloudDataEntity SalePlanFinishAnalysisRegister()
        {
            CloudDataEntity entity = new CloudDataEntity();
            // Grid is the only layout set on the definition. The remaining settings follow as
            // separate steps before it is serialized.
            DefineReportRegister model = new DefineReportRegister
            {
                report_type = EnumDefineReport.Grid
            };
            // Select is the only permission added, so the definition offers querying and nothing
            // else.
            model.AddPower(EnumDefinePower.Select);
            // The seven filters, in order, are: query by year, current-period year, same-period
            // year, summary method, value method, sales start and sales end. The argument after
            // the caption is the default; for example, the sales start uses "yyyy-MM-01", which
            // gives the first day of the current month, while the other date defaults give today.
            // The two drop-downs default to summarizing by first-level settlement party and to
            // settlement amount. Both defaults must match one of the values in their option lists,
            // and they must also match the strings tested in the column builders.
            model.AddFilter(new DefineReportParam[] { new DefineReportParam(EnumDefineParam.Yearmonth, "filter_date", "按年份查询", "查询条件", null, null, false), new DefineReportParam(EnumDefineParam.Date, "filter_begdate", "本期年份", "查询条件", DateTime.Now.ToString("yyyy-MM-dd"), null, true), new DefineReportParam(EnumDefineParam.Date, "filter_enddate", "同期年份", "查询条件", DateTime.Now.ToString("yyyy-MM-dd"), null, true), new DefineReportParam(EnumDefineParam.DropdownListControl, "summary_condition", "汇总方式", "查询条件", "按一级结算方汇总", this.GetSalePlanFinishAnalysisSummaryCondition(), true), new DefineReportParam(EnumDefineParam.DropdownListControl, "filter_condition", "取值方式", "查询条件", "结算金额", this.GetSalePlanFinishAnalysisValue(), true), new DefineReportParam(EnumDefineParam.Date, "xs_begdate", "销售开始时间", "查询条件", DateTime.Now.ToString("yyyy-MM-01"), null, true), new DefineReportParam(EnumDefineParam.Date, "xs_enddate", "销售结束时间", "查询条件", DateTime.Now.ToString("yyyy-MM-dd"), null, true) });
            // This string matches the name of the query method below. If that method is renamed,
            // change this value at the same time.
            model.report_query = "GetSalePlanFinishAnalysisQuery";
            // The definition is returned as JSON text in Data rather than as an object, which is
            // why serialization is the final step after every setting is applied.
            entity.Data = JsonHelper.ModelToJson<DefineReportRegister>(model);
            return entity;
        }

        /// <summary>
        /// Builds the report data in four steps. It validates the sales range, creates the month
        /// table, prepares the query conditions, and builds the result table. It returns a SELECT
        /// over the result table, the key column name and the column definitions for the grid. The
        /// steps must run in this order: the result table needs both the prepared table and the
        /// month array, and the column list needs that same array.
        /// </summary>
        public CloudDataEntity GetSalePlanFinishAnalysisQuery()
        {
            // The using block disposes the report connection when the method returns, including
            // when the cross-year check throws. Every temporary table below is therefore created
            // through one connection.
            using (DbReport dbReport = base.self.GetDbReport())
            {
                CloudDataEntity entity = new CloudDataEntity();
                DASalePlanFinishAnalysisReport sdr = new DASalePlanFinishAnalysisReport();
                // Only the first four characters of each sales date are compared, which is the
                // year part of a value in the yyyy-MM-dd form used by the defaults. A value
                // shorter than four characters makes Substring throw before the check. A missing
                // parameter also fails here, because .Value is read directly on the result of Get.
                string startYear = base.self.Params.Get("xs_begdate").Value.Substring(0, 4);
                string endYear = base.self.Params.Get("xs_enddate").Value.Substring(0, 4);
                // Ranges in different years are rejected with "the query period cannot cross
                // years". This check runs before any temporary table is created. Dates in the same
                // year pass even if the start is later than the end, because only the year parts
                // are compared.
                if (startYear != endYear)
                {
                    throw new ResultException("查询时间段不能跨年份！");
                }
                // This name goes to GetMonth as the table that holds the months. GetTempTable is
                // read again below for the condition table, and the two names are kept in separate
                // variables because they feed different calls.
                string table = base.self.GetTempTable;
                //建立一张月列合法的临时表
                DbArray months = sdr.GetMonth(dbReport, base.self.Params, table);                
                //查询条件整理
                string temp_salereport = base.self.GetTempTable;
                // This call fills temp_salereport from the request parameters. The next call reads
                // that table together with the months array and returns the name of the table that
                // the SELECT reads from. Calling that step first would find the prepared table not
                // yet filled.
                sdr.CreateSalePlanFinishAnalysis(dbReport, base.self.Params, temp_salereport);
                //销售实现情况
                entity.Data = string.Format("SELECT * FROM {0}", sdr.GetSalePlanFinishAnalysisQueryxs(dbReport, base.self.Params, temp_salereport, months));
                // Names "id" as the key column. It matches the first field that the column builder
                // always adds.
                entity.Value = "id";
                // The column definitions come from the same months array that shaped the result
                // table. As a result, the m{month}_ columns offered to the grid are the ones the
                // query produced, and the summary and value choices pick the same branches as in
                // the query.
                entity.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(this.GetSalePlanFinishAnalysisFilterxs(months));
                return entity;
            }
        }

        /// <summary>
        /// Builds a fixed column list that covers all twelve months, with the month names written
        /// out rather than taken from a month table. Its structure matches
        /// GetSalePlanFinishAnalysisFilterxs: an id column, two name columns chosen by the summary
        /// method, a same-period target, then a block chosen by the value method.
        /// </summary>
        private List<CloudFieldEntity> GetSalePlanFinishAnalysisFilter()
        {
            List<CloudFieldEntity> listFields = new List<CloudFieldEntity>();
            // The id column is added before either branch, so it is present whatever the
            // parameters hold.
            listFields.Add(new CloudFieldEntity(0x989681L, "id", "序号", 60, "", "", true, false, 0));
            // Compares against the exact drop-down strings: "summarize by first-level settlement
            // party" adds merchanto code and name, and "summarize by store" adds depot code and
            // name. Any other value adds neither pair, leaving the list without name columns.
            if (base.self.Params.Get("summary_condition").Value == "按一级结算方汇总")
            {
                listFields.Add(new CloudFieldEntity(10010002L, "merchanto_code", "一级结算方编号", 100, "", "", true, false, 0));
                listFields.Add(new CloudFieldEntity(10010003L, "merchanto_name", "一级结算方名称", 100, "", "", true, false, 0));
            }
            else if (base.self.Params.Get("summary_condition").Value == "按店铺汇总")
            {
                listFields.Add(new CloudFieldEntity(10010102L, "depot_code", "店铺编号", 80, "", "", true, false, 0));
                listFields.Add(new CloudFieldEntity(10010103L, "depot_name", "店铺名称", 80, "", "", true, false, 0));
            }
            // The same-period target is added outside the value-method branch, so it appears for
            // both settlement and actual-sales amounts.
            listFields.Add(new CloudFieldEntity(10020001L, "same_sale_plan", "目标", 80, "同期", "SUM", true, false, 0));
            // Settlement amount selects the js_ fields. Actual-sales amount, tested below, selects
            // the sx_ fields. A value matching neither leaves only the id, name and same-period
            // target columns.
            if (base.self.Params.Get("filter_condition").Value == "结算金额")
            {
                //同期
                listFields.Add(new CloudFieldEntity(10020000L, "same_js_completion_amount", "完成量", 80, "同期", "SUM", true, false, 0));
                // The fifth argument carries the group label (same period, current period or a
                // month). The sixth is SUM on target and amount columns and empty on rate and
                // year-on-year columns.
                listFields.Add(new CloudFieldEntity(10020001L, "same_js_completion_rate", "完成率", 80, "同期", "", true, false, 0));
                //总体月份
                listFields.Add(new CloudFieldEntity(10020002L, "this_sale_plan", "目标", 80, "本期", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020003L, "this_js_completion_amount", "完成量", 80, "本期", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020004L, "this_js_completion_rate", "完成率", 80, "本期", "", true, false, 0));
                //1月
                listFields.Add(new CloudFieldEntity(10020005L, "m1_this_sale_plan", "目标", 80, "1月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020006L, "m1_js_completion_amount", "完成量", 80, "1月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020007L, "m1_js_completion_rate", "完成率", 80, "1月", "", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020008L, "m1_js_same_completion_amount", "同期完成量", 80, "1月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020009L, "m1_js_yearonyear_diff", "同比", 80, "1月", "", true, false, 0));
                //2月
                listFields.Add(new CloudFieldEntity(10020010L, "m2_this_sale_plan", "目标", 80, "2月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020011L, "m2_js_completion_amount", "完成量", 80, "2月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020012L, "m2_js_completion_rate", "完成率", 80, "2月", "", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020013L, "m2_js_same_completion_amount", "同期完成量", 80, "2月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020014L, "m2_js_yearonyear_diff", "同比", 80, "2月", "", true, false, 0));
                //3月
                listFields.Add(new CloudFieldEntity(10020015L, "m3_this_sale_plan", "目标", 80, "3月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020016L, "m3_js_completion_amount", "完成量", 80, "3月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020017L, "m3_js_completion_rate", "完成率", 80, "3月", "", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020018L, "m3_js_same_completion_amount", "同期完成量", 80, "3月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020019L, "m3_js_yearonyear_diff", "同比", 80, "3月", "", true, false, 0));
                //4月
                listFields.Add(new CloudFieldEntity(10020020L, "m4_this_sale_plan", "目标", 80, "4月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020021L, "m4_js_completion_amount", "完成量", 80, "4月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020022L, "m4_js_completion_rate", "完成率", 80, "4月", "", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020023L, "m4_js_same_completion_amount", "同期完成量", 80, "4月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020024L, "m4_js_yearonyear_diff", "同比", 80, "4月", "", true, false, 0));
                //5月
                listFields.Add(new CloudFieldEntity(10020025L, "m5_this_sale_plan", "目标", 80, "5月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020026L, "m5_js_completion_amount", "完成量", 80, "5月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020027L, "m5_js_completion_rate", "完成率", 80, "5月", "", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020028L, "m5_js_same_completion_amount", "同期完成量", 80, "5月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020029L, "m5_js_yearonyear_diff", "同比", 80, "5月", "", true, false, 0));
                //6月
                listFields.Add(new CloudFieldEntity(10020030L, "m6_this_sale_plan", "目标", 80, "6月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020031L, "m6_js_completion_amount", "完成量", 80, "6月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020032L, "m6_js_completion_rate", "完成率", 80, "6月", "", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020033L, "m6_js_same_completion_amount", "同期完成量", 80, "6月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020034L, "m6_js_yearonyear_diff", "同比", 80, "6月", "", true, false, 0));
                //7月
                listFields.Add(new CloudFieldEntity(10020035L, "m7_this_sale_plan", "目标", 80, "7月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020036L, "m7_js_completion_amount", "完成量", 80, "7月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020037L, "m7_js_completion_rate", "完成率", 80, "7月", "", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020038L, "m7_js_same_completion_amount", "同期完成量", 80, "7月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020039L, "m7_js_yearonyear_diff", "同比", 80, "7月", "", true, false, 0));
                //8月
                listFields.Add(new CloudFieldEntity(10020040L, "m8_this_sale_plan", "目标", 80, "8月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020041L, "m8_js_completion_amount", "完成量", 80, "8月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020042L, "m8_js_completion_rate", "完成率", 80, "8月", "", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020043L, "m8_js_same_completion_amount", "同期完成量", 80, "8月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020044L, "m8_js_yearonyear_diff", "同比", 80, "8月", "", true, false, 0));
                //9月
                listFields.Add(new CloudFieldEntity(10020045L, "m9_this_sale_plan", "目标", 80, "9月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020046L, "m9_js_completion_amount", "完成量", 80, "9月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020047L, "m9_js_completion_rate", "完成率", 80, "9月", "", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020048L, "m9_js_same_completion_amount", "同期完成量", 80, "9月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020049L, "m9_js_yearonyear_diff", "同比", 80, "9月", "", true, false, 0));
                //10月
                listFields.Add(new CloudFieldEntity(10020050L, "m10_this_sale_plan", "目标", 80, "10月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020051L, "m10_js_completion_amount", "完成量", 80, "10月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020052L, "m10_js_completion_rate", "完成率", 80, "10月", "", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020053L, "m10_js_same_completion_amount", "同期完成量", 80, "10月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020054L, "m10_js_yearonyear_diff", "同比", 80, "10月", "", true, false, 0));
                //11月
                listFields.Add(new CloudFieldEntity(10020055L, "m11_this_sale_plan", "目标", 80, "11月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020056L, "m11_js_completion_amount", "完成量", 80, "11月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020057L, "m11_js_completion_rate", "完成率", 80, "11月", "", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020058L, "m11_js_same_completion_amount", "同期完成量", 80, "11月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020059L, "m11_js_yearonyear_diff", "同比", 80, "11月", "", true, false, 0));
                //12月
                listFields.Add(new CloudFieldEntity(10020060L, "m12_this_sale_plan", "目标", 80, "12月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020061L, "m12_js_completion_amount", "完成量", 80, "12月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020062L, "m12_js_completion_rate", "完成率", 80, "12月", "", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020063L, "m12_js_same_completion_amount", "同期完成量", 80, "12月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020064L, "m12_js_yearonyear_diff", "同比", 80, "12月", "", true, false, 0));
            }
            else if (base.self.Params.Get("filter_condition").Value == "实销金额")
            {
                //同期
                listFields.Add(new CloudFieldEntity(10020100L, "same_sx_completion_amount", "完成量", 80, "同期", "SUM", true, false, 0));
                // This branch mirrors the settlement branch field for field, with sx_ in place of
                // js_. The current-period and monthly target fields keep the same names in both
                // branches.
                listFields.Add(new CloudFieldEntity(10020101L, "same_sx_completion_rate", "完成率", 80, "同期", "", true, false, 0));
                //总体月份
                listFields.Add(new CloudFieldEntity(10020102L, "this_sale_plan", "目标", 80, "本期", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020103L, "this_sx_completion_amount", "完成量", 80, "本期", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020104L, "this_sx_completion_rate", "完成率", 80, "本期", "", true, false, 0));
                //1月
                listFields.Add(new CloudFieldEntity(10020105L, "m1_this_sale_plan", "目标", 80, "1月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020106L, "m1_sx_completion_amount", "完成量", 80, "1月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020107L, "m1_sx_completion_rate", "完成率", 80, "1月", "", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020108L, "m1_sx_same_completion_amount", "同期完成量", 80, "1月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020109L, "m1_sx_yearonyear_diff", "同比", 80, "1月", "", true, false, 0));
                //2月
                listFields.Add(new CloudFieldEntity(10020110L, "m2_this_sale_plan", "目标", 80, "2月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020111L, "m2_sx_completion_amount", "完成量", 80, "2月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020112L, "m2_sx_completion_rate", "完成率", 80, "2月", "", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020113L, "m2_sx_same_completion_amount", "同期完成量", 80, "2月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020114L, "m2_sx_yearonyear_diff", "同比", 80, "2月", "", true, false, 0));
                //3月
                listFields.Add(new CloudFieldEntity(10020115L, "m3_this_sale_plan", "目标", 80, "3月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020116L, "m3_sx_completion_amount", "完成量", 80, "3月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020117L, "m3_sx_completion_rate", "完成率", 80, "3月", "", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020118L, "m3_sx_same_completion_amount", "同期完成量", 80, "3月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020119L, "m3_sx_yearonyear_diff", "同比", 80, "3月", "", true, false, 0));
                //4月
                listFields.Add(new CloudFieldEntity(10020120L, "m4_this_sale_plan", "目标", 80, "4月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020121L, "m4_sx_completion_amount", "完成量", 80, "4月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020122L, "m4_sx_completion_rate", "完成率", 80, "4月", "", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020123L, "m4_sx_same_completion_amount", "同期完成量", 80, "4月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020124L, "m4_sx_yearonyear_diff", "同比", 80, "4月", "", true, false, 0));
                //5月
                listFields.Add(new CloudFieldEntity(10020125L, "m5_this_sale_plan", "目标", 80, "5月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020126L, "m5_sx_completion_amount", "完成量", 80, "5月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020127L, "m5_sx_completion_rate", "完成率", 80, "5月", "", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020128L, "m5_sx_same_completion_amount", "同期完成量", 80, "5月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020129L, "m5_sx_yearonyear_diff", "同比", 80, "5月", "", true, false, 0));
                //6月
                listFields.Add(new CloudFieldEntity(10020130L, "m6_this_sale_plan", "目标", 80, "6月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020131L, "m6_sx_completion_amount", "完成量", 80, "6月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020132L, "m6_sx_completion_rate", "完成率", 80, "6月", "", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020133L, "m6_sx_same_completion_amount", "同期完成量", 80, "6月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020134L, "m6_sx_yearonyear_diff", "同比", 80, "6月", "", true, false, 0));
                //7月
                listFields.Add(new CloudFieldEntity(10020135L, "m7_this_sale_plan", "目标", 80, "7月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020136L, "m7_sx_completion_amount", "完成量", 80, "7月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020137L, "m7_sx_completion_rate", "完成率", 80, "7月", "", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020138L, "m7_sx_same_completion_amount", "同期完成量", 80, "7月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020139L, "m7_sx_yearonyear_diff", "同比", 80, "7月", "", true, false, 0));
                //8月
                listFields.Add(new CloudFieldEntity(10020140L, "m8_this_sale_plan", "目标", 80, "8月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020141L, "m8_sx_completion_amount", "完成量", 80, "8月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020142L, "m8_sx_completion_rate", "完成率", 80, "8月", "", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020143L, "m8_sx_same_completion_amount", "同期完成量", 80, "8月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020144L, "m8_sx_yearonyear_diff", "同比", 80, "8月", "", true, false, 0));
                //9月
                listFields.Add(new CloudFieldEntity(10020145L, "m9_this_sale_plan", "目标", 80, "9月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020146L, "m9_sx_completion_amount", "完成量", 80, "9月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020147L, "m9_sx_completion_rate", "完成率", 80, "9月", "", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020148L, "m9_sx_same_completion_amount", "同期完成量", 80, "9月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020149L, "m9_sx_yearonyear_diff", "同比", 80, "9月", "", true, false, 0));
                //10月
                listFields.Add(new CloudFieldEntity(10020150L, "m10_this_sale_plan", "目标", 80, "10月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020151L, "m10_sx_completion_amount", "完成量", 80, "10月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020152L, "m10_sx_completion_rate", "完成率", 80, "10月", "", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020153L, "m10_sx_same_completion_amount", "同期完成量", 80, "10月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020154L, "m10_sx_yearonyear_diff", "同比", 80, "10月", "", true, false, 0));
                //11月
                listFields.Add(new CloudFieldEntity(10020155L, "m11_this_sale_plan", "目标", 80, "11月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020156L, "m11_sx_completion_amount", "完成量", 80, "11月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020157L, "m11_sx_completion_rate", "完成率", 80, "11月", "", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020158L, "m11_sx_same_completion_amount", "同期完成量", 80, "11月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020159L, "m11_sx_yearonyear_diff", "同比", 80, "11月", "", true, false, 0));
                //12月
                listFields.Add(new CloudFieldEntity(10020160L, "m12_this_sale_plan", "目标", 80, "12月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020161L, "m12_sx_completion_amount", "完成量", 80, "12月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020162L, "m12_sx_completion_rate", "完成率", 80, "12月", "", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020163L, "m12_sx_same_completion_amount", "同期完成量", 80, "12月", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020164L, "m12_sx_yearonyear_diff", "同比", 80, "12月", "", true, false, 0));
            }
            // The list holds one id column plus at most two name columns. It then adds the
            // same-period target and, when a value method matches, seventeen period columns
            // followed by five per month.
            return listFields;
        }

        /// <summary>
        /// Builds the grid columns for the query result. The monthly block is driven by the rows of
        /// arr, the month table returned by GetMonth, rather than a fixed twelve months, so only
        /// months present there get columns. An empty arr leaves only the id, name, same-period and
        /// current-period columns.
        /// </summary>
        private List<CloudFieldEntity> GetSalePlanFinishAnalysisFilterxs(DbArray arr)
        {
            List<CloudFieldEntity> listFields = new List<CloudFieldEntity>();
            // The id column is always added first; GetSalePlanFinishAnalysisQuery names it as the
            // key.
            listFields.Add(new CloudFieldEntity(0x989681L, "id", "序号", 60, "", "", true, false, 0));
            // These drop-down strings must equal the values from
            // GetSalePlanFinishAnalysisSummaryCondition character for character. A value that
            // differs in any way adds no name columns.
            if (base.self.Params.Get("summary_condition").Value == "按一级结算方汇总")
            {
                listFields.Add(new CloudFieldEntity(10010002L, "merchanto_code", "一级结算方编号", 100, "", "", true, false, 0));
                listFields.Add(new CloudFieldEntity(10010003L, "merchanto_name", "一级结算方名称", 100, "", "", true, false, 0));
            }
            else if (base.self.Params.Get("summary_condition").Value == "按店铺汇总")
            {
                listFields.Add(new CloudFieldEntity(10010102L, "depot_code", "店铺编号", 80, "", "", true, false, 0));
                listFields.Add(new CloudFieldEntity(10010103L, "depot_name", "店铺名称", 80, "", "", true, false, 0));
            }
            // The same-period target sits before the value-method branch, so both settlement and
            // actual-sales results include it.
            listFields.Add(new CloudFieldEntity(10020001L, "same_sale_plan", "目标", 80, "同期", "SUM", true, false, 0));
            // The field names chosen here (js_ for settlement, sx_ for actual sales) must match
            // the column names in the table built by GetSalePlanFinishAnalysisQueryxs under the
            // same parameter.
            if (base.self.Params.Get("filter_condition").Value == "结算金额")
            {
                //同期
                listFields.Add(new CloudFieldEntity(10020000L, "same_js_completion_amount", "完成量", 80, "同期", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020001L, "same_js_completion_rate", "完成率", 80, "同期", "", true, false, 0));
                //总体月份
                listFields.Add(new CloudFieldEntity(10020002L, "this_sale_plan", "目标", 80, "本期", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020003L, "this_js_completion_amount", "完成量", 80, "本期", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020004L, "this_js_completion_rate", "完成率", 80, "本期", "", true, false, 0));

                // Each row of arr yields five columns in a fixed order: target, completed amount,
                // completion rate, same-period completed amount, then year-on-year. All five take
                // their group label from that row's months value.
                int i = 0;foreach (DbObject item in arr)
                {
                    // The counter is incremented before use, so the first row starts from 100200 +
                    // 1.
                    i++;
                    // Field names are built from the row's months string. For example, a months
                    // value of "3" gives "m3_this_sale_plan", "m3_js_completion_amount" and so on,
                    // all grouped under "3月". The string is used exactly as returned, so its form
                    // decides the column names.
                    listFields.Add(new CloudFieldEntity(100200 + i, "m" + item.GetString("months") + "_this_sale_plan", "目标", 80, item.GetString("months") + "月", "SUM", true, false, 0));
                    listFields.Add(new CloudFieldEntity(100201 + i, "m" + item.GetString("months") + "_js_completion_amount", "完成量", 80, item.GetString("months") + "月", "SUM", true, false, 0));
                    // The rate and year-on-year columns pass an empty aggregate, while target and
                    // amount columns pass SUM.
                    listFields.Add(new CloudFieldEntity(100202 + i, "m" + item.GetString("months") + "_js_completion_rate", "完成率", 80, item.GetString("months") + "月", "", true, false, 0));
                    listFields.Add(new CloudFieldEntity(100203 + i, "m" + item.GetString("months") + "_js_same_completion_amount", "同期完成量", 80, item.GetString("months") + "月", "SUM", true, false, 0));
                    listFields.Add(new CloudFieldEntity(100204 + i, "m" + item.GetString("months") + "_js_yearonyear_diff", "同比", 80, item.GetString("months") + "月", "", true, false, 0));
                }
            }
            else if (base.self.Params.Get("filter_condition").Value == "实销金额")
            {
                //同期
                listFields.Add(new CloudFieldEntity(10020100L, "same_sx_completion_amount", "完成量", 80, "同期", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020101L, "same_sx_completion_rate", "完成率", 80, "同期", "", true, false, 0));
                //总体月份
                listFields.Add(new CloudFieldEntity(10020102L, "this_sale_plan", "目标", 80, "本期", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020103L, "this_sx_completion_amount", "完成量", 80, "本期", "SUM", true, false, 0));
                listFields.Add(new CloudFieldEntity(10020104L, "this_sx_completion_rate", "完成率", 80, "本期", "", true, false, 0));

                // Same loop as the settlement branch, but it builds sx_ amount, rate, same-period
                // and year-on-year names. The target column name is shared between the two
                // branches.
                int i = 0; foreach (DbObject item in arr)
                {
                    i++;
                    // For a months value of "11", this row adds "m11_this_sale_plan" through
                    // "m11_sx_yearonyear_diff", all grouped under "11月".
                    listFields.Add(new CloudFieldEntity(100200 + i, "m" + item.GetString("months") + "_this_sale_plan", "目标", 80, item.GetString("months") + "月", "SUM", true, false, 0));
                    listFields.Add(new CloudFieldEntity(100201 + i, "m" + item.GetString("months") + "_sx_completion_amount", "完成量", 80, item.GetString("months") + "月", "SUM", true, false, 0));
                    listFields.Add(new CloudFieldEntity(100202 + i, "m" + item.GetString("months") + "_sx_completion_rate", "完成率", 80, item.GetString("months") + "月", "", true, false, 0));
                    listFields.Add(new CloudFieldEntity(100203 + i, "m" + item.GetString("months") + "_sx_same_completion_amount", "同期完成量", 80, item.GetString("months") + "月", "SUM", true, false, 0));
                    listFields.Add(new CloudFieldEntity(100204 + i, "m" + item.GetString("months") + "_sx_yearonyear_diff", "同比", 80, item.GetString("months") + "月", "", true, false, 0));
                }
            }
            
            // The order of the returned list is id, names, same-period columns, current-period
            // columns, then five columns per month in the order of arr.
            return listFields;
        }

        /// <summary>
        /// Supplies the value-method choices: settlement amount and actual sales amount. The column
        /// builders test for exactly these two strings, and the registration uses the first one as
        /// its default.
        /// </summary>
        private DbArray GetSalePlanFinishAnalysisValue()
        {
            // Each option is a DbObject with a single "value" key.
            return new DbArray(new DbObject[] { new DbObject("value", "结算金额"), new DbObject("value", "实销金额") });
        }

        /// <summary>
        /// Supplies the summary-method choices: by first-level settlement party and by store. The
        /// registration default and both column builders compare against these exact strings.
        /// </summary>
        private DbArray GetSalePlanFinishAnalysisSummaryCondition()
        {
            // The order here sets the order of the drop-down options. The default in the
            // registration is given separately as a string, not by position.
            return new DbArray(new DbObject[] { new DbObject("value", "按一级结算方汇总"), new DbObject("value", "按店铺汇总") });
        }
    }
}
