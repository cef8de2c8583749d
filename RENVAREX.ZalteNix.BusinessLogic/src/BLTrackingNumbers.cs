/*
 * Answers the scan-document query. It fetches a result set through the data-access class using the
 * request parameters, then returns the first table as Data and the second as MessageInfo.
 */
using Cloud.Public;
using Cloud.Public.Entity;

using RENVAREX.ZalteNix.DataAccess;

namespace RENVAREX.ZalteNix.BusinessLogic
{
    public class BLTrackingNumbers:BaseBusiness          
    {
        [ApiAttr("business.trackingnumbers.item.searchall", "查询扫描单据")]
        public CloudDataEntity GetData()
        {
            CloudDataEntity d = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                DATrackingNumbers da = new DATrackingNumbers();
                var ds = da.GetTrackingnumber(db, self.Params);

                // The result set must hold at least two tables, since both Tables[0] and Tables[1]
                // are read.
                d.Data = JsonHelper.ModelToJson(ds.Tables[0]);
                d.MessageInfo= JsonHelper.ModelToJson(ds.Tables[1]);
                
            }
            return d;
        }
    }
}
