/*
 * Serves the delivery-schedule follow-up report: a single API call passes all request parameters
 * to DADeliveryFollowUp.GetSearchll and returns the resulting rows serialized as JSON in Data.
 */
using Cloud.Public;
using Cloud.Public.Entity;

using RENVAREX.ZalteNix.DataAccess;

namespace RENVAREX.ZalteNix.BusinessLogic
{
    public class BLDeliveryFollowUp : BaseBusiness
    {

        [ApiAttr("report.evrirex.deliverytime.getmessage", "货期跟进报表")]
        public CloudDataEntity GetDeliveryMessage()
        {

            CloudDataEntity result = new CloudDataEntity();
            using (DbBase dbReport = self.GetDbBase())
            {
                DADeliveryFollowUp daBill = new DADeliveryFollowUp();
                DbArray table = daBill.GetSearchll(dbReport, self.Params);
                result.Data = JsonHelper.ModelToJson<DbArray>(table);
            }
            return result;
        }
    }
}
