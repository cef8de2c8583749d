/*
 * Returns the sell-through analysis as JSON. GetRepot opens a DbBase, passes the request
 * parameters to DASellOutRepot.GetSellOut and serialises its result into Data before the
 * connection is disposed.
 */
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using RENVAREX.ZalteNix.DataAccess;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.BusinessLogic
{
    [ApiAttr("商品售罄率分析报表")]
    public class BLSellOutRepot : BaseBusiness
    {
        [ApiAttr("report.define.dptselloutrepot.get", "商品售罄率分析报表")]
        public CloudDataEntity GetRepot()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase query = this.self.GetDbBase())
            {
                DASellOutRepot da = new DASellOutRepot();
                result.Data = JsonHelper.ModelToJson(da.GetSellOut(query, self.Params));
            }
            return result;
        }
    }
}
