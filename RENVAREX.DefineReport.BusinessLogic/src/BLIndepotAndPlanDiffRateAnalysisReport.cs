/*
 * Defines and runs a report comparing production warehouse-in quantities with planned quantities.
 * GetReport registers the report with the ManageSupplier and Export permissions, a date range from
 * the first of the current month to today, and "Query" as the run method. Query builds a main
 * result, a column source from it and the report parameters, and a column count. With no columns
 * it throws; otherwise the field layout goes into MessageInfo and a SELECT over the pivot result
 * goes into Data. get_report_fields puts fixed document, supplier, style and colour columns first,
 * then dynamic columns from the column rows, then price and total-difference columns.
 */
using System;
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// 生产入库数与计划数差异分析报表
    /// </summary>
    [ApiAttr("生产入库数与计划数差异分析报表")]
    public class BLIndepotAndPlanDiffRateAnalysisReport : BaseBusiness
    {
        [ApiAttr("report.indepotandplan.diff.ratio.analysis.get", "注册生产入库数与计划数差异分析报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity rst = new CloudDataEntity();

            DefineReportRegister define = new DefineReportRegister();
            define.report_type = EnumDefineReport.SY;
            //指定权限
            define.AddPower(EnumDefinePower.ManageSupplier);
            define.AddPower(EnumDefinePower.Export);

            //查询条件
            define.AddFilter(
                new DefineReportParam(EnumDefineParam.Date, "filter_date", "按日期查询", "查询条件", null, null, false),
                 new DefineReportParam(EnumDefineParam.Date, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"), null, true),
                 new DefineReportParam(EnumDefineParam.Date, "filter_enddate", "结束日期", "查询条件", DateTime.Now, null, true)
                );

            // Must name the public Query method below, which the framework invokes to run the
            // report.
            define.report_query = "Query";

            rst.Data = JsonHelper.ModelToJson(define);

            return rst;
        }

        private DbArray get_filter_summary()
        {
            DbArray rst = new DbArray();

            rst.Add(new DbObject("value", "按款式汇总"));
            rst.Add(new DbObject("value", "按款色汇总"));
            rst.Add(new DbObject("value", "按款号汇总"));

            return rst;

        }
        private CustomReportFieldsArray get_report_fields(DbArray rises_arr)
        {
            CustomReportFieldsArray rst = new CustomReportFieldsArray();

            rst.AddRange(
                new CustomReportFields("code", "单号", 160, EnumFieldSummany.None, "", ""),
                new CustomReportFields("rkrq", "入库日期", 90, EnumFieldSummany.None, "", ""),
                new CustomReportFields("shq", "款式定位(货期)", 90, EnumFieldSummany.None, "", ""),
                new CustomReportFields("supplierid", "供应商编号", 90, EnumFieldSummany.None, "", ""),
                new CustomReportFields("supplier_name", "供应商名称", 70, EnumFieldSummany.None, "", ""),
                new CustomReportFields("st_cloth", "款式布种", 70, EnumFieldSummany.None, "", ""),
                new CustomReportFields("styleid", "款式编号", 70, EnumFieldSummany.None, "", ""),
                new CustomReportFields("style_name", "款式名称", 70, EnumFieldSummany.None, "", ""),
                new CustomReportFields("colorid", "颜色编号", 110, EnumFieldSummany.None, "", ""),
                new CustomReportFields("color_name", "颜色名称", 110, EnumFieldSummany.None, "", "")
                );

            // BLPublicReportRisesFields is given rst before the price columns are added. Any
            // columns it builds from rises_arr therefore land between the fixed columns and
            // j_price.
            BLPublicReportRisesFields rk = new BLPublicReportRisesFields();
            // The dynamic columns are 40 wide and have no summary. The three names passed select
            // which keys of each rises_arr row are used.
            rk.SingleRisesFields2(rst, rises_arr, "col_field", "d_type", "sizeid", false, "", 40, EnumFieldSummany.None);
            rst.AddRange(
            new CustomReportFields("j_price", "零售单价", 50, EnumFieldSummany.None, "", ""),
             new CustomReportFields("jpsums", "总差异额", 70, EnumFieldSummany.None, "", "")
             );
            return rst;
        }
        public CloudDataEntity Query()
        {
            CloudDataEntity rst = new CloudDataEntity();

            using (DbReport db = self.GetDbReport())
            {
                DAIndepotAndPlanDiffRateAnalysisReport da = new DAIndepotAndPlanDiffRateAnalysisReport();

                string pekey_main = da.QueryMainReport(db, self.Params);
                // Unlike the main step's output alone, the column step also takes the report
                // parameters.
                string pekey_column = da.QueryColumn(db, pekey_main, self.Params);
                int column_number = da.QueryColumnNumber(db, pekey_column);

                // A zero count means the pivot would have no columns, so no layout or SQL is
                // produced.
                if (column_number > 0)
                {
                    DbArray rises_arr = da.QueryColumnData(db, pekey_column);

                    rst.MessageInfo = JsonHelper.ModelToJson(get_report_fields(rises_arr));
                    // Data holds SQL text that selects everything from the pivot result aliased as
                    // tb, not the rows themselves.
                    rst.Data = "select * from " + da.QueryData_Pivot(db, pekey_main, pekey_column, column_number, self.Params) + " as tb";
                    // Value is a comma-separated pair of field names, code and no_order.
                    rst.Value = "code,no_order";
                }
                else
                {
                    throw new ResultException("未查询到数据！");
                }
            }
            return rst;
        }
    }
}
