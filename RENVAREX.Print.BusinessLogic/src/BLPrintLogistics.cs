/*
 * Builds print data for logistics shipping documents. One endpoint accepts several ids as a JSON
 * array; the other takes a single pick-list id. Both fill one M table, return only its name, and
 * pass the full request parameters to the DAO as well.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.Print.DataAccess;

namespace RENVAREX.Print.BusinessLogic
{
    /// <summary>
    /// 打印物流发货确认业务逻辑层类
    /// </summary>
    [ApiAttr("打印物流发货确认")]
    public class BLPrintLogistics : PrintPublic
    {

        /// <summary>
        /// 获取打印信息
        /// </summary>
        /// <returns>数据集合</returns>
        [ApiAttr("business.print.logisticsset.get", "打印物流发货确认")]
        public CloudDataEntity GetPrintLogisticsTable()
        {
            var response = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                string tempTableM = self.GetTempTable + "M";
                // The id parameter must be a JSON array whose items carry an id field.
                DbArray fids = JsonHelper.JsonToDbArray(self.Get("id").Value);
                string joinedIds = Cloud.Public.Entity.sfStringHelper.GetArrayJoinStr(fids, "id", "\u0001");
                string f_id = joinedIds == null ? null : joinedIds.Replace("'", "''").Replace("\u0001", "','");
                DAPrintLogistics dao = new DAPrintLogistics();
                dao.GetPrintLogisticsTable(db, tempTableM, f_id, GetCompany(), self.Params);
                var data = new DbObject();
                data.Add("main_table", tempTableM);
                response.Data = JsonHelper.ModelToJson(data);
            }

            return response;
        }


        [ApiAttr("business.print.logistics.jh.get", "打印捡货单物流单信息")]
        public CloudDataEntity GetPrintSellJHLogistics()
        {
            var response = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAPrintLogistics dao = new DAPrintLogistics();
                // Here the id is passed unchanged, without the quote escaping applied by the
                // multi-id endpoint.
                string f_id = self.Get("id").Value;
                string tempTableM = self.GetTempTable + "M";
                dao.GetPrintSellJHLogistics(db, tempTableM, f_id, GetCompany(), self.Params);
                var data = new DbObject();
                data.Add("main_table", tempTableM);
                response.Data = JsonHelper.ModelToJson(data);
            }

            return response;
        }
    }
}
