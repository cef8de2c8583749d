/*
 * Exposes two endpoints over DAStyleDelPower. One returns, as JSON, the styles the data layer
 * finds for the request parameters. The other deletes the styles whose ids arrive in the request
 * array, inside one transaction.
 */
using Cloud.Public.Entity;
using Cloud.Public;
using RENVAREX.ZalteNix.DataAccess;

namespace RENVAREX.ZalteNix.BusinessLogic
{
    /// <summary>
    /// 停用且无业务单据款式的查询与删除
    /// </summary>
    public class BLStyleDelPower : BaseBusiness
    {
        [ApiAttr("report.zaltenix.getstyle.data.get", "获取停用且不在业务中的款式")]
        public CloudDataEntity GetReportTmid()
        {
            var result = new CloudDataEntity();
            using (var mis = self.GetDbBase())
            {
                var dataaccess = new DAStyleDelPower();
                result.Data = JsonHelper.ModelToJson(dataaccess.SeachStyle(mis, self.Params));
            }
            return result;
        }
        [ApiAttr("report.zaltenix.style.data.del", "删除已停用没有业务单据款式")]
        public CloudDataEntity DelStyle()
        {
            var result = new CloudDataEntity();
            using (var mis = self.GetDbBase())
            {
                var dataaccess = new DAStyleDelPower();
                var tmids = self.GetDbArray;
                // Commit is reached only if DelStyle returns without throwing, so a failure leaves
                // the deletions uncommitted. The returned entity carries no data.
                mis.BeginTransaction();
                dataaccess.DelStyle(mis, self.Params, tmids);
                mis.Commit();
            }
            return result;
        }
    }
}
