/*
 * Exposes one report endpoint: it passes the request parameters to DAComposite.GetSearchll and
 * returns the rows as JSON in a CloudDataEntity, using a DbBase scoped to the call.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.ZalteNix.DataAccess;

namespace RENVAREX.ZalteNix.BusinessLogic
{
    public class BLComposite : BaseBusiness
    {
        [ApiAttr("report.evrirex.composite.searchall", "查询订补断铺综合信息")]
        public CloudDataEntity GetVipMessage()
        {
            var result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAComposite da = new DAComposite();
                result.Data = JsonHelper.ModelToJson(da.GetSearchll(db, self.Params));
            }

            return result;
        }
    }
}
