/*
 * Runs the 1301034 summary query: it opens a database connection, hands the request parameters to
 * DA1301034 and returns its rows with a record count.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    [ApiAttr("报表管理-综合汇总-1301034进销存查询-业务")]
    public class BL1301034 : BaseBusiness
    {
        [ApiAttr("report.define.report.jxcsummary.query", "查询进销存综合汇总报表")]
        public CloudDataEntity QueryData()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbBase ndb = self.GetDbBase())
            {
                    DA1301034 da = new DA1301034();
                    int recordcount = 0;
                    // The data access fills recordcount through ref; it starts at 0, so
                    // RecordCount is 0 when the call leaves it unchanged.
                    entity.Data = da.QueryData(ndb, self.Params, ref recordcount);
                    entity.RecordCount = recordcount;
            }
            return entity;
        }
    }
}
