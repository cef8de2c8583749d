/*
 * Serves five print endpoints for a return request document: one-dimension, seven-size, ten-size,
 * and two multi-header layouts. Each endpoint reads the document id from the request and builds
 * table names from one per-request prefix plus a suffix letter. It hands those names, the company
 * and the user's cost and price viewing rights to a DAOutIndentSQ method, then returns only the
 * names as JSON. The data-access call runs inside the using block, so it finishes before the
 * connection is released. No response carries any rows.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.Print.DataAccess;

namespace RENVAREX.Print.BusinessLogic
{
    /// <summary>
    /// 打印退货申请
    /// </summary>
    [ApiAttr("打印退货申请单")]
    public class BLOutIndentSQ : PrintPublic
    {

        /// <summary>
        /// Builds a two-table result, M and S, from the same self.GetTempTable prefix, so for
        /// prefix P the tables are P+"M" and P+"S". The response maps them to main_table and
        /// sub_table, and any reader of this response depends on those key strings.
        /// </summary>
        [ApiAttr("business.print.outindentsq.onedime.get", "打印退货申请单(一维)")]
        public CloudDataEntity GetPrintOutIndentSqSizeByOneDime()
        {
            var response = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                //退货申请单流水ID
                string f_id = self.Get("id").Value;

                //临时表名
                string tempTableM = self.GetTempTable + "M";
                string tempTableS = self.GetTempTable + "S";

                // Both rights flags come from the current menu's permissions and are passed
                // through unchanged. This layer hides no columns itself.
                bool isViewCost = self.GetMenuPower.byViewcost;

                bool isViewPrice = self.GetMenuPower.byViewpirce;

                DAOutIndentSQ dao = new DAOutIndentSQ();


                // The id goes to the DAO exactly as received, with no check here for an empty or
                // missing value. The call shares the connection opened above and must return
                // before the names are serialized.
                dao.GetPrintOutIndentSqSizeByOneDime(db, tempTableM, tempTableS, f_id, GetCompany(), isViewCost,
                        isViewPrice);

                var data = new DbObject();

                data.Add("main_table", tempTableM);
                data.Add("sub_table", tempTableS);
                // The serialized object holds nothing but the two table names.
                response.Data = JsonHelper.ModelToJson(data);
            }

            return response;
        }


        /// <summary>
        /// Follows the same flow as the one-dimension endpoint but is routed to the seven-size DAO
        /// method.
        /// </summary>
        [ApiAttr("business.print.outindentsq.seven.get", "打印退货申请单(七尺码)")]
        public CloudDataEntity GetPrintOutIndentSQSevenSizeTable()
        {
            var response = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                //退货申请单流水ID
                string f_id = self.Get("id").Value;

                //临时表名
                string tempTableM = self.GetTempTable + "M";
                string tempTableS = self.GetTempTable + "S";

                bool isViewCost = self.GetMenuPower.byViewcost;

                bool isViewPrice = self.GetMenuPower.byViewpirce;

                DAOutIndentSQ dao = new DAOutIndentSQ();

                dao.GetPrintOutIndentSQSevenSizeTable(db, tempTableM, tempTableS, f_id, GetCompany(), isViewCost,
                        isViewPrice);

                var data = new DbObject();

                data.Add("main_table", tempTableM);
                data.Add("sub_table", tempTableS);
                response.Data = JsonHelper.ModelToJson(data);
            }

            return response;
        }
        /// <summary>
        /// Follows the same flow as the one-dimension endpoint but is routed to the ten-size DAO
        /// method.
        /// </summary>
        [ApiAttr("business.print.outindentsq.ten.get", "打印退货申请单(十尺码)")]
        public CloudDataEntity GetPrintOutIndentSQTenSizeTable()
        {
            var response = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                //退货申请单流水ID
                string f_id = self.Get("id").Value;

                //临时表名
                string tempTableM = self.GetTempTable + "M";
                string tempTableS = self.GetTempTable + "S";

                bool isViewCost = self.GetMenuPower.byViewcost;

                bool isViewPrice = self.GetMenuPower.byViewpirce;

                DAOutIndentSQ dao = new DAOutIndentSQ();

                dao.GetPrintOutIndentSQTenSizeTable(db, tempTableM, tempTableS, f_id, GetCompany(), isViewCost,
                        isViewPrice);

                var data = new DbObject();

                data.Add("main_table", tempTableM);
                data.Add("sub_table", tempTableS);
                response.Data = JsonHelper.ModelToJson(data);
            }

            return response;
        }

        /// <summary>
        /// The multi-header layout adds a third table, G, built from the same prefix.
        /// </summary>
        [ApiAttr("business.print.outindentsq.seven.risesget", "打印退货申请单(多抬头七尺码)")]
        public CloudDataEntity GetPrintOutIndentSQRisesSevenSizeTable()
        {
            var response = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                //退货申请单流水ID
                string f_id = self.Get("id").Value;

                //临时表名
                string tempTableM = self.GetTempTable + "M";
                string tempTableS = self.GetTempTable + "S";
                string tempTableG = self.GetTempTable + "G";

                bool isViewCost = self.GetMenuPower.byViewcost;

                bool isViewPrice = self.GetMenuPower.byViewpirce;

                DAOutIndentSQ dao = new DAOutIndentSQ();

                // The DAO takes the names in the order M, G, S, while the response lists S as
                // sub_table and G as sub_table2. Reordering these arguments would bind each key to
                // the wrong table.
                dao.GetPrintOutIndentSQRisesSevenSizeTable(db, tempTableM, tempTableG, tempTableS, f_id, GetCompany(), isViewCost,
                        isViewPrice);

                var data = new DbObject();

                data.Add("main_table", tempTableM);
                data.Add("sub_table", tempTableS);
                data.Add("sub_table2", tempTableG);
                response.Data = JsonHelper.ModelToJson(data);
            }

            return response;
        }


        /// <summary>
        /// Uses the same three-table flow and the same M, G, S argument order as the seven-size
        /// multi-header endpoint.
        /// </summary>
        [ApiAttr("business.print.outindentsq.ten.risesget", "打印退货申请单(多抬头十尺码)")]
        public CloudDataEntity GetPrintOutIndentSQRisesTenSizeTable()
        {
            var response = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                //退货申请单流水ID
                string f_id = self.Get("id").Value;

                //临时表名
                string tempTableM = self.GetTempTable + "M";
                string tempTableS = self.GetTempTable + "S";
                string tempTableG = self.GetTempTable + "G";

                bool isViewCost = self.GetMenuPower.byViewcost;

                bool isViewPrice = self.GetMenuPower.byViewpirce;

                DAOutIndentSQ dao = new DAOutIndentSQ();

                dao.GetPrintOutIndentSQRisesTenSizeTable(db, tempTableM, tempTableG, tempTableS, f_id, GetCompany(), isViewCost,
                        isViewPrice);

                var data = new DbObject();

                data.Add("main_table", tempTableM);
                data.Add("sub_table", tempTableS);
                data.Add("sub_table2", tempTableG);
                response.Data = JsonHelper.ModelToJson(data);
            }

            return response;
        }
    }
}
