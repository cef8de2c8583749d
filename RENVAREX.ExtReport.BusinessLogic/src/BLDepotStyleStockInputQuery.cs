/*
 * Queries stock for a style code entered by the user. The "filter_style" value is validated before
 * any connection is opened, then passed with all request parameters to the data-access query. That
 * result is placed in Data without JSON serialization.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ExtReport.BusinessLogic
{
    /// <summary>
    /// 扩展报表-单款库存查询-报表查询
    /// </summary>
    [Cloud.Public.ApiAttr("扩展报表-单款库存查询-报表查询")]
    public class BLDepotStyleStockInputQuery : BaseBusiness
    {

        /// <summary>
        /// 录入款式模糊查询 库存
        /// </summary>
        /// <returns></returns>
        [Cloud.Public.ApiAttr("report.extreport.depotstylestock.input.get", "录入款式模糊查询库存")]
        public CloudDataEntity QueryDepotStyleStockInput()
        {
            string styleCode = self.Get("filter_style").Value;
            // This check runs before GetDbBase, so input it rejects never opens a connection.
            self.CheckStringParams("款式", styleCode, true, 301);

            CloudDataEntity result = new CloudDataEntity();
            using (Cloud.Public.DbBase db = self.GetDbBase())
            {
                DataAccess.DADepotStyleStockInputQuery repot = new DataAccess.DADepotStyleStockInputQuery();
                result.Data = repot.getQueryDepotStyleStockInput(db, self.Params,styleCode);
            }

            return result;
        }
    }
}
