using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.BusinessLogic
{
    #region 店铺按单查询收款方式报表
    /// <summary>
    /// Placeholder: both methods return an empty entity and register no filters or fields.
    /// </summary>
    [ApiAttr("店铺按单查询收款方式报表")]
    public class BLDepotRetailSkfsNewReport : BaseBusiness
    {
        #region 查询自定义报表
        [ApiAttr("report.define.depotretailskfsnewreport.get","店铺按单查询收款方式报表")]
        public CloudDataEntity GetReportParams()
        {
            CloudDataEntity ret = new CloudDataEntity();
            return ret;
        }
        #endregion

        #region 店铺按单查询收款方式报表
        /// <summary>
        /// No report_query points here, since GetReportParams registers nothing.
        /// </summary>
        public CloudDataEntity Query()
        {
            CloudDataEntity ret = new CloudDataEntity();
            
            return ret;
        }
        #endregion

    }
    #endregion
}
