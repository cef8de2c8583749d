/*
 * Defines a cross-tab report on store, name and znums fields and serves its data. GetReportParams
 * builds the definition, serializes it to JSON and names QueryBillSub as its query method.
 * QueryBillSub then opens a report database handle and returns the data access result for the
 * request parameters.
 */
#region

using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;

#endregion

namespace RENVAREX.DefineReport.BusinessLogic
{
    [ApiAttr("各部类实际销售占比")]
    public class BLSalesRatioReport : BaseBusiness
    {
        [ApiAttr("report.define.salesratio.get", "注册各部类实际销售占比")]
        public CloudDataEntity GetReportParams()
        {
            var returnValue = new CloudDataEntity();
            var reportJson = new DefineReportRegister
            {
                bycross = true,
                report_type = EnumDefineReport.ReportData
            };
            reportJson.AddPower(EnumDefinePower.Power_Object);
            reportJson.report_col_summary = false;
            var reportFields = new CustomReportFieldsArray
            {
                new CustomReportFields(1001, 0, "tb.depot_name", "店铺名称", 90, EnumFieldSummany.NO,
                    "tb.depot_name", false, true, false, true, "", ""),
                new CustomReportFields(1002, 0, "tb.name", "品牌", 80, EnumFieldSummany.NO, "tb.name", true,
                    true, false, "", ""),
                new CustomReportFields(1003, 0, "tb.znums", "销售占比", 80, EnumFieldSummany.SUM, "tb.znums", true,
                    true, false, "", ""),
            };
            reportJson.AddGroupFields(reportFields);
            // Items are looked up by field id, so the ids passed here and below must match ids
            // declared in reportFields.
            reportJson.AddCrossFields(new[] { reportFields.GetCrossItem(1002) });
            // Field 1003 is the summed value, consistent with its EnumFieldSummany.SUM setting.
            reportJson.AddSummanyFields(new[] { reportFields.GetSummanyItem(1003) });
            reportJson.AddPower(EnumDefinePower.Power_Object);
            // Holds the query method's name as a string, so renaming QueryBillSub requires
            // changing this value too.
            reportJson.report_query = "QueryBillSub";
            returnValue.Data = JsonHelper.ModelToJson(reportJson);
            return returnValue;
        }

        public CloudDataEntity QueryBillSub()
        {
            var returnValue = new CloudDataEntity();
            // The using block disposes the handle once GetSalesRatioInfo returns, so the data must
            // be fully read inside it.
            using (var dbReport = self.GetDbReport())
            {
                var dataAccess = new DASalesRatioReport();
                returnValue.Data = dataAccess.GetSalesRatioInfo(dbReport, self.Params);
            }
            return returnValue;
        }
    }
}
