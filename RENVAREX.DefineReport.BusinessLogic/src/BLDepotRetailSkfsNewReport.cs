/*
 * Serves a store receipt report in which each receipt appears once per payment method.
 * GetReportParams returns the report definition: two date filters, defaulting to the first of the
 * current month and today, plus the name of the method that runs the query. Query opens a report
 * database connection and passes the request parameters and the session's Depot_Id to the
 * data-access query. It returns the rows as Data and the column layout as MessageInfo.
 */
using System;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    #region 店铺按单查询收款方式报表
    /// <summary>
    /// The signed-in store's receipts in a date range, one row per payment method of a receipt.
    /// </summary>
    [ApiAttr("店铺按单查询收款方式报表")]
    public class BLDepotRetailSkfsNewReport : BaseBusiness
    {
        #region 查询自定义报表
        [ApiAttr("report.define.depotretailskfsnewreport.get","店铺按单查询收款方式报表")]
        public CloudDataEntity GetReportParams()
        {
            CloudDataEntity ret = new CloudDataEntity();
            DefineReportRegister model = new DefineReportRegister();
            // Defaults come from the server clock; for example, on the 17th the range runs from
            // the 1st to the 17th of that month.
            model.AddFilter(new DefineReportParam[]{
                new DefineReportParam(EnumDefineParam.Date, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01")),
                new DefineReportParam(EnumDefineParam.Date, "filter_enddate", "结束日期", "查询条件", DateTime.Now.ToString("yyyy-MM-dd"))
            });
            // Refers by name to the Query method below.
            model.report_query = "Query";
            ret.Data = JsonHelper.ModelToJson(model);
            return ret;
        }
        #endregion

        #region 店铺按单查询收款方式报表
        public CloudDataEntity Query()
        {
            CloudDataEntity ret = new CloudDataEntity();
            // The using block disposes the connection as soon as the data-access call returns,
            // before the column list is built.
            using (DbReport db = self.GetDbReport())
            {
                ret.Data = new DADepotRetailSkfsNewReport().QueryReport(db, self.Params, self.Depot_Id);
            }
            // Each entry gives a field key, a caption and a width. Only the quantity and amount
            // columns are marked EnumFieldSummany.sum.
            ret.MessageInfo = JsonHelper.ModelToJson(new CustomReportFields[]{
                new CustomReportFields("cr_date", "制单日期", 80),
                new CustomReportFields("code", "单据编号", 160),
                new CustomReportFields("selltype", "单据类型", 75),
                new CustomReportFields("depotid", "店铺编号", 75),
                new CustomReportFields("depotname", "店铺名称", 75),
                new CustomReportFields("znums", "销售数量", 75, EnumFieldSummany.sum),
                new CustomReportFields("fcalcsums", "实销金额", 75, EnumFieldSummany.sum),
                new CustomReportFields("spsums", "结算金额", 75, EnumFieldSummany.sum),
                new CustomReportFields("xpsums", "现价金额", 75, EnumFieldSummany.sum),
                new CustomReportFields("ssums", "实收金额", 75, EnumFieldSummany.sum),
                new CustomReportFields("zlsums", "找零金额", 75, EnumFieldSummany.sum),
                new CustomReportFields("name", "收款方式", 75),
                new CustomReportFields("sums", "收款金额", 75, EnumFieldSummany.sum)
            });
            return ret;
        }
        #endregion

    }
    #endregion
}
