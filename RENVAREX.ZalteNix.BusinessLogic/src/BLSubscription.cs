/*
 * Serves the deposit flow detail query through one endpoint. It passes the request parameters to
 * DASubscription.GetSeatStyCol and returns the result as JSON in Data, disposing the connection
 * before returning.
 */
using Cloud.Public.Entity;
using RENVAREX.ZalteNix.DataAccess;
using Cloud.Public;

namespace RENVAREX.ZalteNix.BusinessLogic
{
    public class BLSubscription : BaseBusiness
    {
        #region 订金流水
        [ApiAttrAttribute("report.define.subscription.query", "查询订金流水明细")]
        public CloudDataEntity Query()
        {
            CloudDataEntity returnTableData = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DASubscription da = new DASubscription();
                returnTableData.Data = JsonHelper.ModelToJson(da.GetSeatStyCol(db, self.Params));
            }
            return returnTableData;
        }
        #endregion
    }
}
