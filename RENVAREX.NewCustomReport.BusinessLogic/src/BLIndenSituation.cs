/*
 * Registers and runs a report of order, replenishment and distribution quantities and amounts per
 * settlement party, optionally broken down by style, color and size. GetReport returns the report
 * definition as JSON: its filters, its export and print powers, and the name of the method that
 * runs it. Query reads the filter_group value chosen on that definition and asks DAIndenSituation
 * for the matching source. It returns a SQL select over that source together with the column
 * layout from get_report_fields or get_SKUreport_fields. The column keys in each layout must match
 * the columns that DAIndenSituation produces for the same branch.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using RENVAREX.NewCustomReport.DataAccess;
namespace RENVAREX.NewCustomReport.BusinessLogic
{
    [ApiAttr(@"订补铺发情况报表")]
    public class BLIndenSituation : BaseBusiness
    {
        [ApiAttr("report.newcustom.indent.situation.repot", @"订补铺发情况报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity cloudData = new CloudDataEntity();
            DefineReportRegister defineRepot = new Cloud.Public.Entity.DefineReportRegister();

            // Type, powers and filters are all set on the register before it is serialized below,
            // so anything added after serialization would not reach the caller.
            defineRepot.report_type = EnumDefineReport.ReportCustom_IndentAnalysisRepot;
            defineRepot.AddPower(EnumDefinePower.Power_Export);
            defineRepot.AddPower(EnumDefinePower.Power_Print);

            // The begin date defaults to the first day of the current month, built as a
            // "yyyy-MM-01" string; a run on the 17th yields that month's 1st. The end date
            // defaults to the current moment. The grouping filter defaults to the per-party option
            // and offers the choices built by get_filter_dtype.
            defineRepot.AddFilter(
                new DefineReportParam(EnumDefineParam.ParamDateTime, "filter_begdate", "开始日期", @"查询条件", DateTime.Now.ToString("yyyy-MM-01")),
                new DefineReportParam(EnumDefineParam.ParamDateTime, "filter_enddate", "结束日期", @"查询条件", DateTime.Now),
                new DefineReportParam(EnumDefineParam.ParamValue, "filter_group", @"汇总方式", @"默认", "按结算方汇总", get_filter_dtype()));

            // Holds the string "Query", the name of the method below that returns the report data,
            // so renaming that method must be mirrored here.
            defineRepot.report_query = "Query";

            cloudData.Data = JsonHelper.ModelToJson(defineRepot);

            return cloudData;
        }

        /// <summary>
        /// Builds the option list for filter_group. Query compares against the exact text of the
        /// first option, so changing that string here without changing Query sends every request to
        /// the detailed branch.
        /// </summary>
        public DbArray get_filter_dtype()
        {
            DbArray arr = new DbArray();
            arr.Add(new DbObject("value", "按结算方汇总"));
            arr.Add(new DbObject("value", "按结算方+款式+颜色+尺码汇总"));
            return arr;
        }

        public CloudDataEntity Query()
        {
            // The DbReport is disposed when the using block ends, after both DA calls have used it
            // to build their source.
            using(DbReport dbRepot=this.self.GetDbReport()){
                CloudDataEntity cloudData = new CloudDataEntity();
                DAIndenSituation dAIndenSituation = new DAIndenSituation();

                // Only the exact text "按结算方汇总" selects the per-party summary. Any other value,
                // including the second option from get_filter_dtype, falls to the style, color and
                // size breakdown.
                if (this.self.Get("filter_group").Value=="按结算方汇总")
                {
                    // The DA call returns what follows "select * from", so Data is a complete
                    // select statement rather than rows. MessageInfo carries the matching column
                    // layout as JSON.
                    cloudData.Data = @"select * from " + dAIndenSituation.GetRepot(dbRepot, this.self.Params);
                    cloudData.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                }
                else
                {
                    cloudData.Data = @"select * from " + dAIndenSituation.GetSKURepot(dbRepot, this.self.Params);
                    cloudData.MessageInfo = JsonHelper.ModelToJson(get_SKUreport_fields());
                }
                // Names the "xuhao" column, which is the first entry in both layouts.
                cloudData.Value = "xuhao";

                return cloudData;
            }
        }

        /// <summary>
        /// 固定表头
        /// </summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields()
        {
            // Fixed per-party layout: the numbered column, the party id and name, then eight
            // quantity/amount pairs. Within each pair both entries share the fifth argument, for
            // example "订货" for d_num and d_jsnums, while the captions "数量" and "金额" repeat. The
            // party id uses CountSum and every measure uses Sum.
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            fields.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100001, "xuhao", "序号", 60, "", "", true, false, 0),
                new CloudFieldEntity(100002, "merchantid", "结算方编号", 80, "", EnumSummaryType.CountSum._text_, true, false, 0),
                new CloudFieldEntity(100003, "merchant_name", @"结算方名称", 80, "", "", true, false, 0),
                new CloudFieldEntity(100004, "d_num", "数量", 80, "订货", EnumSummaryType.Sum._text_, true, false, 0),
                new CloudFieldEntity(100005, "d_jsnums", "金额", 80, "订货", EnumSummaryType.Sum._text_, true, false, 0),
                new CloudFieldEntity(100006, "yd_num", "数量", 80, "已发订货", EnumSummaryType.Sum._text_, true, false, 0),
                new CloudFieldEntity(100007, "yd_jsnums", "金额", 80, "已发订货", EnumSummaryType.Sum._text_, true, false, 0),
                new CloudFieldEntity(100008, "wd_num", "数量", 80, "未发订货", EnumSummaryType.Sum._text_, true, false, 0),
                new CloudFieldEntity(100009, "wd_jsnums", "金额", 80, "未发订货", EnumSummaryType.Sum._text_, true, false, 0),
                new CloudFieldEntity(100010, "b_num", "数量", 80, "补货", EnumSummaryType.Sum._text_, true, false, 0),
                new CloudFieldEntity(100011, "b_jsnums", "金额", 80, "补货", EnumSummaryType.Sum._text_, true, false, 0),
                new CloudFieldEntity(100012, "wb_num", "数量", 80, "未发补货", EnumSummaryType.Sum._text_, true, false, 0),
                new CloudFieldEntity(100013, "wb_jsnums", "金额", 80, "未发补货", EnumSummaryType.Sum._text_, true, false, 0),
                new CloudFieldEntity(100014, "p_num", "数量", 80, "铺货", EnumSummaryType.Sum._text_, true, false, 0),
                new CloudFieldEntity(100015, "p_jsnums", "金额", 80, "铺货", EnumSummaryType.Sum._text_, true, false, 0),
                new CloudFieldEntity(100016, "wp_num", "数量", 80, "未发铺货", EnumSummaryType.Sum._text_, true, false, 0),
                new CloudFieldEntity(100017, "wp_jsnums", "金额", 80, "未发铺货", EnumSummaryType.Sum._text_, true, false, 0),
                new CloudFieldEntity(100018, "ydbp_num", "数量", 80, "已发订（补铺）货", EnumSummaryType.Sum._text_, true, false, 0),
                new CloudFieldEntity(100019, "ydbp_jsnums", "金额", 80, "已发订（补铺）货", EnumSummaryType.Sum._text_, true, false, 0),
            });
            return fields;
        }

        private List<CloudFieldEntity> get_SKUreport_fields()
        {
            // Same measure columns and keys as get_report_fields, with style, color and size
            // columns inserted after the party name. The id and color code columns use CountSum,
            // and the name and size columns have no summary.
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            fields.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100001, "xuhao", "序号", 60, "", "", true, false, 0),
                new CloudFieldEntity(100002, "merchantid", "结算方编号", 80, "", EnumSummaryType.CountSum._text_, true, false, 0),
                new CloudFieldEntity(100003, "merchant_name", @"结算方名称", 80, "", "", true, false, 0),
                new CloudFieldEntity(100002, "styleid", "款式编码", 80, "", EnumSummaryType.CountSum._text_, true, false, 0),
                new CloudFieldEntity(100003, "stylename", @"款式名称", 110, "", "", true, false, 0),
                new CloudFieldEntity(100002, "colorid", "颜色编码", 80, "", EnumSummaryType.CountSum._text_, true, false, 0),
                new CloudFieldEntity(100003, "colorname", @"颜色名称", 80, "", "", true, false, 0),
                new CloudFieldEntity(100003, "sizeid", "尺码名称", 80, "", "", true, false, 0),
                new CloudFieldEntity(100004, "d_num", "数量", 80, "订货", EnumSummaryType.Sum._text_, true, false, 0),
                new CloudFieldEntity(100005, "d_jsnums", "金额", 80, "订货", EnumSummaryType.Sum._text_, true, false, 0),
                new CloudFieldEntity(100006, "yd_num", "数量", 80, "已发订货", EnumSummaryType.Sum._text_, true, false, 0),
                new CloudFieldEntity(100007, "yd_jsnums", "金额", 80, "已发订货", EnumSummaryType.Sum._text_, true, false, 0),
                new CloudFieldEntity(100008, "wd_num", "数量", 80, "未发订货", EnumSummaryType.Sum._text_, true, false, 0),
                new CloudFieldEntity(100009, "wd_jsnums", "金额", 80, "未发订货", EnumSummaryType.Sum._text_, true, false, 0),
                new CloudFieldEntity(100010, "b_num", "数量", 80, "补货", EnumSummaryType.Sum._text_, true, false, 0),
                new CloudFieldEntity(100011, "b_jsnums", "金额", 80, "补货", EnumSummaryType.Sum._text_, true, false, 0),
                new CloudFieldEntity(100012, "wb_num", "数量", 80, "未发补货", EnumSummaryType.Sum._text_, true, false, 0),
                new CloudFieldEntity(100013, "wb_jsnums", "金额", 80, "未发补货", EnumSummaryType.Sum._text_, true, false, 0),
                new CloudFieldEntity(100014, "p_num", "数量", 80, "铺货", EnumSummaryType.Sum._text_, true, false, 0),
                new CloudFieldEntity(100015, "p_jsnums", "金额", 80, "铺货", EnumSummaryType.Sum._text_, true, false, 0),
                new CloudFieldEntity(100016, "wp_num", "数量", 80, "未发铺货", EnumSummaryType.Sum._text_, true, false, 0),
                new CloudFieldEntity(100017, "wp_jsnums", "金额", 80, "未发铺货", EnumSummaryType.Sum._text_, true, false, 0),
                new CloudFieldEntity(100018, "ydbp_num", "数量", 80, "已发订（补铺）货", EnumSummaryType.Sum._text_, true, false, 0),
                new CloudFieldEntity(100019, "ydbp_jsnums", "金额", 80, "已发订（补铺）货", EnumSummaryType.Sum._text_, true, false, 0),
            });
            return fields;
        }
    }
}
