/*
 * Builds print data for stock-count documents: the adjustment sheet in one-dimension, seven-size
 * and ten-size layouts, a count difference sheet, and a count summary by price level. Every
 * endpoint reads the id and names an M and an S table from the per-request prefix. It passes those
 * names, the company and the cost and price viewing rights to a DAPrintInventory method, then
 * returns table names as JSON. The one-dimension endpoint returns only the main table name, even
 * though the DAO receives both.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.Print.DataAccess;

namespace RENVAREX.Print.BusinessLogic
{
    /// <summary>
    /// 打印盘点库存调整单
    /// </summary>
    [ApiAttr("打印盘点库存调整单")]
    public class BLPrintInventory : PrintPublic
    {

        /// <summary>
        /// The DAO is handed both M and S, but only main_table goes into the response, so callers
        /// of this endpoint get no sub_table key.
        /// </summary>
        [ApiAttr("business.print.inventory.get", "打印盘点库存调整单（一维）")]
        public CloudDataEntity GetPrintInventoryChangeTable()
        {
            var response = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                // The DAO is created before the id is read; the order has no effect, since nothing
                // runs until the call below.
                DAPrintInventory dao = new DAPrintInventory();
                //盘点库存调整单流水ID
                string f_id = self.Get("id").Value;
                //临时表名
                string tempTableM = self.GetTempTable + "M";
                string tempTableS = self.GetTempTable + "S";

                // These rights are taken from the current menu's permissions and forwarded as they
                // are.
                bool isViewCost = self.GetMenuPower.byViewcost;

                bool isViewPrice = self.GetMenuPower.byViewpirce;

                dao.GetPrintInventoryChangeTable(db, tempTableM, tempTableS, f_id, GetCompany(), isViewCost,
                        isViewPrice);

                var data = new DbObject();

                data.Add("main_table", tempTableM);
                response.Data = JsonHelper.ModelToJson(data);
            }

            return response;
        }


        /// <summary>
        /// Returns both M and S, as sub_table and main_table, after the seven-size DAO method runs.
        /// </summary>
        [ApiAttr("business.print.inventory.seven.get", "打印盘点库存调整单（七尺码）")]
        public CloudDataEntity GetPrintInventorySevenSizeTable()
        {
            var response = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                //盘点库存调整单流水ID
                string f_id = self.Get("id").Value;

                //临时表名
                string tempTableM = self.GetTempTable + "M";
                string tempTableS = self.GetTempTable + "S";

                bool isViewCost = self.GetMenuPower.byViewcost;

                bool isViewPrice = self.GetMenuPower.byViewpirce;

                DAPrintInventory dao = new DAPrintInventory();

                dao.GetPrintInventorySevenSizeTable(db, tempTableM, tempTableS, f_id, GetCompany(), isViewCost,
                        isViewPrice);

                var data = new DbObject();

                data.Add("main_table", tempTableM);
                data.Add("sub_table", tempTableS);
                response.Data = JsonHelper.ModelToJson(data);
            }

            return response;
        }
        /// <summary>
        /// Follows the same two-table flow as the seven-size endpoint, routed to the ten-size DAO
        /// method.
        /// </summary>
        [ApiAttr("business.print.inventory.ten.get", "打印盘点库存调整单（十尺码）")]
        public CloudDataEntity GetPrintInventoryTenSizeTable()
        {
            var response = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                //盘点库存调整单流水ID
                string f_id = self.Get("id").Value;

                //临时表名
                string tempTableM = self.GetTempTable + "M";
                string tempTableS = self.GetTempTable + "S";

                bool isViewCost = self.GetMenuPower.byViewcost;

                bool isViewPrice = self.GetMenuPower.byViewpirce;

                DAPrintInventory dao = new DAPrintInventory();

                dao.GetPrintInventoryTenSizeTable(db, tempTableM, tempTableS, f_id, GetCompany(), isViewCost,
                        isViewPrice);

                var data = new DbObject();

                data.Add("main_table", tempTableM);
                data.Add("sub_table", tempTableS);
                response.Data = JsonHelper.ModelToJson(data);
            }

            return response;
        }

        /// <summary>
        /// Prints the count difference sheet for the given id, returning both table names.
        /// </summary>
        [ApiAttr("business.print.inventorycy.get", "打印盘点差异单")]
        public CloudDataEntity GetPrintInventoryCyTable()
        {
            var response = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAPrintInventory dao = new DAPrintInventory();
                //盘点库存调整单流水ID
                string f_id = self.Get("id").Value;
                //临时表名
                string tempTableM = self.GetTempTable + "M";
                string tempTableS = self.GetTempTable + "S";

                bool isViewCost = self.GetMenuPower.byViewcost;

                bool isViewPrice = self.GetMenuPower.byViewpirce;

                dao.GetPrintInventoryCyTable(db, tempTableM, tempTableS, f_id, GetCompany(), isViewCost,
                        isViewPrice);

                var data = new DbObject();

                data.Add("main_table", tempTableM);
                data.Add("sub_table", tempTableS);
                response.Data = JsonHelper.ModelToJson(data);
            }

            return response;
        }


        /// <summary>
        /// Summarises a count by price level. The endpoint name differs from the DAO method it
        /// calls, GetPrintInventoryPriceTable.
        /// </summary>
        [ApiAttr("business.print.inventory.price.get", "按价位汇总盘点单")]
        public CloudDataEntity GetPrintMovePriceTable()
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

                DAPrintInventory dao = new DAPrintInventory();

                dao.GetPrintInventoryPriceTable(db, tempTableM, tempTableS, f_id, GetCompany(), isViewCost, isViewPrice);

                var data = new DbObject();

                data.Add("main_table", tempTableM);
                data.Add("sub_table", tempTableS);
                response.Data = JsonHelper.ModelToJson(data);
            }

            return response;
        }
    }
}
