/*
 * Produces print data for a goods requirement document in seven-size, ten-size and multi-header
 * seven- and ten-size layouts, plus a ten-size replenishment layout. Each endpoint reads the id
 * from the request and names tables from the per-request prefix with a suffix letter. It passes
 * those names, the company and the user's cost and price viewing rights to a DAPrintIndent method
 * on one connection, and returns only the names as JSON. The multi-header endpoints add a third
 * table, G, and hand the DAO their names in M, G, S order.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.Print.DataAccess;

namespace RENVAREX.Print.BusinessLogic
{
    /// <summary>
    /// 打印商品需求单
    /// </summary>
    [ApiAttr("打印商品需求单")]
    public class BLPrintIndent : PrintPublic
    {

        /// <summary>
        /// Builds two tables, M and S; with prefix P the response is main_table = P+"M" and
        /// sub_table = P+"S".
        /// </summary>
        [ApiAttr("business.print.indent.seven.get", "打印商品需求单(七尺码)")]
        public CloudDataEntity GetPrintIndentSevenSizeTable()
        {
            var response = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                string f_id = self.Get("id").Value;
                //临时表名
                string tempTableM = self.GetTempTable + "M";
                string tempTableS = self.GetTempTable + "S";

                // Both permission flags are read from the current menu and forwarded unchanged.
                // Nothing in this class filters columns by them.
                bool isViewCost = self.GetMenuPower.byViewcost;

                bool isViewPrice = self.GetMenuPower.byViewpirce;

                DAPrintIndent dao = new DAPrintIndent();

                // The id is forwarded without validation, and the DAO call completes on this
                // connection before the response is built.
                dao.GetPrintIndentSevenSizeTable(db, tempTableM, tempTableS, f_id, GetCompany(), isViewCost,
                        isViewPrice);

                var data = new DbObject();

                data.Add("main_table", tempTableM);
                data.Add("sub_table", tempTableS);
                response.Data = JsonHelper.ModelToJson(data);
            }

            return response;
        }
        /// <summary>
        /// Follows the same two-table flow as the seven-size endpoint but is routed to the ten-size
        /// DAO method.
        /// </summary>
        [ApiAttr("business.print.indent.ten.get", "打印商品需求单(十尺码)")]
        public CloudDataEntity GetPrintIndentTenSizeTable()
        {
            var response = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                string f_id = self.Get("id").Value;

                //临时表名
                string tempTableM = self.GetTempTable + "M";
                string tempTableS = self.GetTempTable + "S";

                bool isViewCost = self.GetMenuPower.byViewcost;

                bool isViewPrice = self.GetMenuPower.byViewpirce;

                DAPrintIndent dao = new DAPrintIndent();

                dao.GetPrintIndentTenSizeTable(db, tempTableM, tempTableS, f_id, GetCompany(), isViewCost,
                        isViewPrice);

                var data = new DbObject();

                data.Add("main_table", tempTableM);
                data.Add("sub_table", tempTableS);
                response.Data = JsonHelper.ModelToJson(data);
            }

            return response;
        }

        /// <summary>
        /// Returns three names; G, the extra multi-header table, is listed as sub_table2.
        /// </summary>
        [ApiAttr("business.print.indent.seven.risesget", "打印商品需求单(多抬头七尺码)")]
        public CloudDataEntity GetPrintIndentRisesSevenSizeTable()
        {
            var response = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                string f_id = self.Get("id").Value;

                //临时表名
                string tempTableM = self.GetTempTable + "M";
                string tempTableS = self.GetTempTable + "S";
                string tempTableG = self.GetTempTable + "G";

                bool isViewCost = self.GetMenuPower.byViewcost;

                bool isViewPrice = self.GetMenuPower.byViewpirce;

                DAPrintIndent dao = new DAPrintIndent();

                // G precedes S in this argument list but is returned after it. Keep the two orders
                // in step when changing either one.
                dao.GetPrintIndentRisesSevenSizeTable(db, tempTableM, tempTableG, tempTableS, f_id, GetCompany(), isViewCost,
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
        /// Uses the same three-table flow and argument order as the seven-size multi-header
        /// endpoint, routed to the ten-size method.
        /// </summary>
        [ApiAttr("business.print.indent.ten.risesget", "打印商品需求单(多抬头十尺码)")]
        public CloudDataEntity GetPrintIndentRisesTenSizeTable()
        {
            var response = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                string f_id = self.Get("id").Value;

                //临时表名
                string tempTableM = self.GetTempTable + "M";
                string tempTableS = self.GetTempTable + "S";
                string tempTableG = self.GetTempTable + "G";

                bool isViewCost = self.GetMenuPower.byViewcost;

                bool isViewPrice = self.GetMenuPower.byViewpirce;

                DAPrintIndent dao = new DAPrintIndent();

                dao.GetPrintIndentRisesTenSizeTable(db, tempTableM, tempTableG, tempTableS, f_id, GetCompany(), isViewCost,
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
        /// Uses the same two-table flow as the seven-size endpoint, routed to the replenishment DAO
        /// method. Unlike the wholesale order endpoint in the receipt class, it opens no
        /// transaction and deletes no print tasks.
        /// </summary>
        [ApiAttr("business.print.wholesale.indent.ten.size.get", "IPAD需求补货单打印格式(10尺码)")]
        public CloudDataEntity GetWholesaleIndent()
        {
            var response = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                string f_id = self.Get("id").Value;
                //临时表名
                string tempTableM = self.GetTempTable + "M";
                string tempTableS = self.GetTempTable + "S";

                bool isViewCost = self.GetMenuPower.byViewcost;

                bool isViewPrice = self.GetMenuPower.byViewpirce;

                DAPrintIndent dao = new DAPrintIndent();

                dao.GetWholesaleIndent(db, tempTableM, tempTableS, f_id, GetCompany(), isViewCost, isViewPrice);

                var data = new DbObject();

                data.Add("main_table", tempTableM);
                data.Add("sub_table", tempTableS);
                response.Data = JsonHelper.ModelToJson(data);
            }

            return response;
        }
    }
}
