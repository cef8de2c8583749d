/*
 * Serves two read-only endpoints for the deposit merchant statement, a summary and a detail
 * listing. Each opens a report database connection, passes the request parameters to the matching
 * data-access method, and returns the resulting array serialized as JSON in Data.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    public class BLDJMerchantStatementReport : BaseBusiness
    {
        #region 查询自定义报表
        [ApiAttr("report.define.merchantdj.report.get", "注册订金对账单报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity ret = new CloudDataEntity();

            using (DbReport db = this.self.GetDbReport())
            {
                DADJMerchantStatementReport da = new DADJMerchantStatementReport();
                // All request parameters are passed through unchanged, so any filtering on them
                // happens in the data-access call.
                ret.Data = JsonHelper.ModelToJson<DbArray>(da.GetReportData(db, self.Params));
            }

            return ret;
        }
        #endregion

        #region 查询明细报表
        [ApiAttr("report.define.merchantdjsub.report.get", "注册订金对账单明细报表")]
        public CloudDataEntity GetSubReport()
        {
            CloudDataEntity ret = new CloudDataEntity();

            using (DbReport db = this.self.GetDbReport())
            {
                DADJMerchantStatementReport da = new DADJMerchantStatementReport();
                ret.Data = JsonHelper.ModelToJson<DbArray>(da.GetSubReportData(db, self.Params));
            }

            return ret;
        }
        #endregion
    }
}
