/*
 * Serves the print requests for return receiving documents, with one endpoint per layout:
 * seven-size, ten-size, by-box, multi-header and a plain ten-size form. Each endpoint opens a
 * database connection for the call and builds temporary table names from the request's temp
 * prefix. It passes those names, the document id, the company and the caller's cost and price view
 * flags to a DAPrintOutIndent method. The response holds no rows, only a JSON object that maps
 * main_table, sub_table and, for multi-header layouts, sub_table2 to those names.
 */
using Cloud.Public;
using RENVAREX.Print.DataAccess;
using System.Text;

namespace RENVAREX.Print.BusinessLogic
{
    /// <summary>
    /// All endpoints here follow the same steps and differ mainly in which DAPrintOutIndent method
    /// they call and how many table names they return.
    /// </summary>
    [ApiAttr("打印退货收货单")]
    public class BLOutIndent : PrintPublic
    {
        [ApiAttr("business.print.outindent.seven.get", "打印退货收货单（七尺码）")]
        public CloudDataEntity GetPrintOutIndentSevenSizeTable()
        {

            // Data is set only after the data access call returns, so an exception there escapes
            // the method with no response built.
            CloudDataEntity res = new CloudDataEntity();
            // The connection lives only for this call, and the using block disposes it before the
            // result is returned, so all data access work must finish inside the block.
            using (var db = self.GetDbBase())
            {
                // The document id is the raw value of the id request parameter and is not parsed
                // here.
                var id = self.Get("id").Value;
                // Both names come from the same prefix property and differ only by suffix; with a
                // prefix of tmp1 they become tmp1M and tmp1S.
                var MainTable = self.GetTempTable + "M";
                var SubTable = self.GetTempTable + "S";
                // Both flags come from the caller's menu permissions and are only passed through;
                // this method does nothing else with them.
                var ByViewcost = self.GetMenuPower.byViewcost;
                var ByViewpirce = self.GetMenuPower.byViewpirce;
                DAPrintOutIndent da = new DAPrintOutIndent();
                da.GetPrintOutIndentSevenSizeTable(db, MainTable, SubTable, id, GetCompany(),ByViewcost, ByViewpirce);
                // Only the table names go into the response, under the keys main_table and
                // sub_table.
                DbObject Json = new DbObject();
                Json.Add("main_table", MainTable);
                Json.Add("sub_table", SubTable);
                res.Data = JsonHelper.ModelToJson(Json);

            }
            return res;
        }

        /// <summary>
        /// Same steps as the seven-size endpoint, but it calls the ten-size data access method.
        /// </summary>
        [ApiAttr("business.print.outindent.ten.get", "打印退货收货单（十尺码）")]
        public CloudDataEntity GetPrintOutIndentTenSizeTable()
        {

            CloudDataEntity res = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                var id = self.Get("id").Value;
                var MainTable = self.GetTempTable + "M";
                var SubTable = self.GetTempTable + "S";
                var ByViewcost = self.GetMenuPower.byViewcost;
                var ByViewpirce = self.GetMenuPower.byViewpirce;
                DAPrintOutIndent da = new DAPrintOutIndent();
                da.GetPrintOutIndentTenSizeTable(db, MainTable, SubTable, id, GetCompany(), ByViewcost, ByViewpirce);
                DbObject Json = new DbObject();
                Json.Add("main_table", MainTable);
                Json.Add("sub_table", SubTable);
                res.Data = JsonHelper.ModelToJson(Json);

            }
            return res;
        }


        /// <summary>
        /// Unlike the other endpoints, this one reads the id parameter through Params and expects
        /// it to hold a JSON object, not a plain id.
        /// </summary>
        [ApiAttr("business.print.outindent.ten.get2", "打印退货收货单（按箱）")]
        public CloudDataEntity GetPrintOutIndentTenSizeTable2()
        {

            CloudDataEntity res = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                // A value of {"id":"A1","box_id":"B2"} yields id A1 and box_id B2, which are
                // passed to the data access call with box_id placed right after id.
                var json = JsonHelper.JsonToDbObject(self.Params["id"].Value);
                var id = json.GetString("id");
                var box_id = json.GetString("box_id");
                var MainTable = self.GetTempTable + "M";
                var SubTable = self.GetTempTable + "S";
                var ByViewcost = self.GetMenuPower.byViewcost;
                var ByViewpirce = self.GetMenuPower.byViewpirce;
                DAPrintOutIndent da = new DAPrintOutIndent();
                da.GetPrintOutIndentTenSizeTable2(db, MainTable, SubTable, id, box_id,GetCompany(), ByViewcost, ByViewpirce);
                DbObject Json = new DbObject();
                Json.Add("main_table", MainTable);
                Json.Add("sub_table", SubTable);
                res.Data = JsonHelper.ModelToJson(Json);

            }
            return res;
        }

         /// <summary>
         /// The multi-header layouts add a third table, whose name takes the suffix G.
         /// </summary>
         [ApiAttr("business.print.outindent.seven.risesget", "打印退货收货单(多抬头七尺码)")]
        public CloudDataEntity GetPrintOutIndentRisesSevenSizeTable()
        {

            CloudDataEntity res = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                var id = self.Get("id").Value;
                var MainTable = self.GetTempTable + "M";
                var SubTable = self.GetTempTable + "S";
                var SubTable2 = self.GetTempTable + "G";
                var ByViewcost = self.GetMenuPower.byViewcost;
                var ByViewpirce = self.GetMenuPower.byViewpirce;
                DAPrintOutIndent da = new DAPrintOutIndent();
                // Argument order differs from the response keys: the G table is passed before the
                // S table, yet the response maps sub_table to S and sub_table2 to G, so swapping
                // either side would mix up which table each key names.
                da.GetPrintOutIndentRisesSevenSizeTable(db, MainTable, SubTable2, SubTable, id, GetCompany(), ByViewcost, ByViewpirce);
                DbObject Json = new DbObject();
                Json.Add("main_table", MainTable);
                Json.Add("sub_table", SubTable);
                Json.Add("sub_table2", SubTable2);
                res.Data = JsonHelper.ModelToJson(Json);

            }
            return res;
        }

         /// <summary>
         /// Multi-header ten-size variant; same three tables and the same G-before-S argument order
         /// as the seven-size one.
         /// </summary>
         [ApiAttr("business.print.outindent.ten.risesget", "打印退货收货单(多抬头十尺码)")]
        public CloudDataEntity GetPrintOutIndentRisesTenSizeTable()
        {

            CloudDataEntity res = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                var id = self.Get("id").Value;
                var MainTable = self.GetTempTable + "M";
                var SubTable = self.GetTempTable + "S";
                var SubTable2 = self.GetTempTable + "G";
                var ByViewcost = self.GetMenuPower.byViewcost;
                var ByViewpirce = self.GetMenuPower.byViewpirce;
                DAPrintOutIndent da = new DAPrintOutIndent();
                da.GetPrintOutIndentRisesTenSizeTable(db, MainTable, SubTable2, SubTable, id, GetCompany(), ByViewcost, ByViewpirce);
                DbObject Json = new DbObject();
                Json.Add("main_table", MainTable);
                Json.Add("sub_table", SubTable);
                Json.Add("sub_table2", SubTable2);
                res.Data = JsonHelper.ModelToJson(Json);

            }
            return res;
        }



         /// <summary>
         /// Multi-header fifteen-size variant, built the same way as the other multi-header
         /// endpoints.
         /// </summary>
         [ApiAttr("business.print.outindent.tenfive.risesget", "打印退货收货单(多抬头十五尺码)")]
        public CloudDataEntity GetPrintOutIndentRisesTenFiveSizeTable()
        {

            CloudDataEntity res = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                var id = self.Get("id").Value;
                var MainTable = self.GetTempTable + "M";
                var SubTable = self.GetTempTable + "S";
                var SubTable2 = self.GetTempTable + "G";
                var ByViewcost = self.GetMenuPower.byViewcost;
                var ByViewpirce = self.GetMenuPower.byViewpirce;
                DAPrintOutIndent da = new DAPrintOutIndent();
                da.GetPrintOutIndentRisesTenFiveSizeTable(db, MainTable, SubTable2, SubTable, id, GetCompany(), ByViewcost, ByViewpirce);
                DbObject Json = new DbObject();
                Json.Add("main_table", MainTable);
                Json.Add("sub_table", SubTable);
                Json.Add("sub_table2", SubTable2);
                res.Data = JsonHelper.ModelToJson(Json);
            }
            return res;
        }

        /// <summary>
        /// Two-table endpoint with the same steps as the ten-size one, but it calls the separate
        /// GetPrintOutIndentGetTenSizeTable data access method.
        /// </summary>
        [ApiAttr("business.print.outindentget.ten.get", "打印退货收货单")]
        public CloudDataEntity GetPrintOutIndentGetTenSizeTable()
        {

            CloudDataEntity res = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                var id = self.Get("id").Value;
                var MainTable = self.GetTempTable + "M";
                var SubTable = self.GetTempTable + "S";
                var ByViewcost = self.GetMenuPower.byViewcost;
                var ByViewpirce = self.GetMenuPower.byViewpirce;
                DAPrintOutIndent da = new DAPrintOutIndent();
                da.GetPrintOutIndentGetTenSizeTable(db, MainTable, SubTable, id, GetCompany(), ByViewcost, ByViewpirce);
                DbObject Json = new DbObject();
                Json.Add("main_table", MainTable);
                Json.Add("sub_table", SubTable);
                res.Data = JsonHelper.ModelToJson(Json);
            }
            return res;
        }
    }
}
