/*
 * Exposes two report endpoints backed by DASaleDepot, each opening its own base connection for the
 * duration of the call. One passes the request parameters to GetQuerySql and returns the resulting
 * rows as JSON. The other passes the requested id and the current depot to checkDptOut, but only
 * when system parameter P1009050 is enabled.
 */
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;
using Cloud.Public;
using Cloud.Public.DataAccess;
using RENVAREX.ZalteNix.DataAccess;
namespace RENVAREX.ZalteNix.BusinessLogic
{
    /// <summary>
    /// 查询销售额类型
    /// </summary>
    public class BLSaledepot : BaseBusiness
    {
        /// <summary>
        /// 查询获取销售额type类型
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.evrirex.saletype.get", "销售类型查询")]
        public CloudDataEntity GetquotaQuery()
        {
            var data = new CloudDataEntity();
            using (DbBase db_report = this.self.GetDbBase())
            {
                DASaleDepot sale = new DASaleDepot();
                // The rows come straight from the data-access call and are serialised without any
                // filtering.
                DbArray arr = sale.GetQuerySql(db_report,self.Params);
                data.Data = JsonHelper.ModelToJson(arr);
              
            }
            return data;
        }
        /// <summary>
        /// 判断是否本店销售单
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.evrirex.salechange.exists", "判断是否本店销售单")]
        public CloudDataEntity Getdata()
        {
            var data = new CloudDataEntity();
            using (DbBase db_report = this.self.GetDbBase())
            {
                DASaleDepot sale = new DASaleDepot();
                var id = self.Get("id").Value;
                //开启管理本店销售参数
                if (self.SystemParams.GetBoolean("P1009050"))
                {
                    sale.checkDptOut(db_report, id, self.Depot_Id);
                }
            }
            return data;
        }
    }
}
