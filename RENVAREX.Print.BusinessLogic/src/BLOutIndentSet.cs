/*
 * Serves the print requests for return shipping documents: a one-dimension layout, seven-size and
 * ten-size layouts, a one-dimension ten-size form, a price-level summary and multi-header seven-,
 * ten- and fifteen-size layouts. Each endpoint opens a connection for the call, names its
 * temporary tables from the request's temp prefix, and hands them with the id, company and cost
 * and price view flags to a DAOutIndentSet method. The summary endpoint also passes the caller's
 * depot id. Every endpoint returns only a JSON object of the table names.
 */
using Cloud.Public;
using RENVAREX.Print.DataAccess;

namespace RENVAREX.Print.BusinessLogic
{
    /// <summary>
    /// The endpoints are nearly identical, so a change to the shared steps has to be repeated in
    /// every method.
    /// </summary>
    [ApiAttr("打印退货发货单")]
    public class BLOutIndentSet : PrintPublic
    {
        /// <summary>
        /// The one-dimension endpoint uses the same two tables as the sized layouts; only its data
        /// access method differs.
        /// </summary>
        [ApiAttr("business.print.outindentset.onedime.get", "打印退货发货单(一维)")]
        public CloudDataEntity GetPrintOutIndentsetSevenSizeByOneDime()
        {

            CloudDataEntity res = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                // The id is the raw id parameter value, with no JSON parsing.
                var id = self.Get("id").Value;
                var MainTable = self.GetTempTable + "M";
                var SubTable = self.GetTempTable + "S";
                // The view flags come from the caller's menu permissions and are handed on
                // unchanged.
                var ByViewcost = self.GetMenuPower.byViewcost;
                var ByViewpirce = self.GetMenuPower.byViewpirce;
                DAOutIndentSet da = new DAOutIndentSet();
                da.GetPrintOutIndentsetSevenSizeByOneDime(db, MainTable, SubTable, id, GetCompany(), ByViewcost, ByViewpirce);
                // The response lists main_table and sub_table, which name the M and S tables.
                DbObject Json = new DbObject();
                Json.Add("main_table", MainTable);
                Json.Add("sub_table", SubTable);
                res.Data = JsonHelper.ModelToJson(Json);

            }
            return res;
        }


        /// <summary>
        /// Seven-size layout with two tables, built the same way as the one-dimension endpoint.
        /// </summary>
        [ApiAttr("business.print.outindentset.seven.get", "打印退货发货单（七尺码）")]
        public CloudDataEntity GetPrintOutIndentSetSevenSizeTable()
        {

            CloudDataEntity res = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                var id = self.Get("id").Value;
                var MainTable = self.GetTempTable + "M";
                var SubTable = self.GetTempTable + "S";
                var ByViewcost = self.GetMenuPower.byViewcost;
                var ByViewpirce = self.GetMenuPower.byViewpirce;
                DAOutIndentSet da = new DAOutIndentSet();
                da.GetPrintOutIndentSetSevenSizeTable(db, MainTable, SubTable, id, GetCompany(), ByViewcost, ByViewpirce);
                DbObject Json = new DbObject();
                Json.Add("main_table", MainTable);
                Json.Add("sub_table", SubTable);
                res.Data = JsonHelper.ModelToJson(Json);

            }
            return res;
        }

        /// <summary>
        /// Ten-size layout with two tables; only the data access method differs from the seven-size
        /// one.
        /// </summary>
        [ApiAttr("business.print.outindentset.ten.get", "打印退货发货单（十尺码）")]
        public CloudDataEntity GetPrintOutIndentSetTenSizeTable()
        {

            CloudDataEntity res = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                var id = self.Get("id").Value;
                var MainTable = self.GetTempTable + "M";
                var SubTable = self.GetTempTable + "S";
                var ByViewcost = self.GetMenuPower.byViewcost;
                var ByViewpirce = self.GetMenuPower.byViewpirce;
                DAOutIndentSet da = new DAOutIndentSet();
                da.GetPrintOutIndentSetTenSizeTable(db, MainTable, SubTable, id, GetCompany(), ByViewcost, ByViewpirce);
                DbObject Json = new DbObject();
                Json.Add("main_table", MainTable);
                Json.Add("sub_table", SubTable);
                res.Data = JsonHelper.ModelToJson(Json);

            }
            return res;
        }

        /// <summary>
        /// The attribute key and the method name order their words differently from the data access
        /// method called below, so search for each name separately.
        /// </summary>
        [ApiAttr("business.print.outindentsoneet.ten.get", "打印一维退货发货单（十尺码）")]
        public CloudDataEntity GetPrintOutIndentOneSetTenSizeTable()
        {

            CloudDataEntity res = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                var id = self.Get("id").Value;
                var MainTable = self.GetTempTable + "M";
                var SubTable = self.GetTempTable + "S";
                var ByViewcost = self.GetMenuPower.byViewcost;
                var ByViewpirce = self.GetMenuPower.byViewpirce;
                DAOutIndentSet da = new DAOutIndentSet();
                // This calls GetPrintOutIndentSetTenOneSizeTable, with "One" after "Ten", not the
                // method's own name pattern.
                da.GetPrintOutIndentSetTenOneSizeTable(db, MainTable, SubTable, id, GetCompany(), ByViewcost, ByViewpirce);
                DbObject Json = new DbObject();
                Json.Add("main_table", MainTable);
                Json.Add("sub_table", SubTable);
                res.Data = JsonHelper.ModelToJson(Json);

            }
            return res;
        }


        /// <summary>
        /// The price-level summary is the only endpoint in this class whose data access call also
        /// takes the caller's depot.
        /// </summary>
        [ApiAttr("business.print.outindentset.ten2.get", "退货价位汇总")]
        public CloudDataEntity GetPrintOutIndentSetTenSizeTable2()
        {

            CloudDataEntity res = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                var id = self.Get("id").Value;
                var MainTable = self.GetTempTable + "M";
                var SubTable = self.GetTempTable + "S";
                var ByViewcost = self.GetMenuPower.byViewcost;
                var ByViewpirce = self.GetMenuPower.byViewpirce;
                DAOutIndentSet da = new DAOutIndentSet();
                // self.Depot_Id sits between the company and the permission flags in the argument
                // list, so the call's argument order differs from the other endpoints here.
                da.GetPrintOutIndentSetTenSizeTable2(db, MainTable, SubTable, id, GetCompany(), self.Depot_Id, ByViewcost, ByViewpirce);
                DbObject Json = new DbObject();
                Json.Add("main_table", MainTable);
                Json.Add("sub_table", SubTable);
                res.Data = JsonHelper.ModelToJson(Json);

            }
            return res;
        }

        /// <summary>
        /// The multi-header layouts add a third table with the suffix G, returned under sub_table2.
        /// </summary>
        [ApiAttr("business.print.outindentset.seven.risesget", "打印退货发货单(多抬头七尺码)")]
        public CloudDataEntity GetPrintOutIndentSetRisesSevenSizeTable()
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
                DAOutIndentSet da = new DAOutIndentSet();
                // The G table is passed before the S table, while the response maps sub_table to S
                // and sub_table2 to G.
                da.GetPrintOutIndentSetRisesSevenSizeTable(db, MainTable, SubTable2, SubTable, id, GetCompany(), ByViewcost, ByViewpirce);
                DbObject Json = new DbObject();
                Json.Add("main_table", MainTable);
                Json.Add("sub_table", SubTable);
                Json.Add("sub_table2", SubTable2);
                res.Data = JsonHelper.ModelToJson(Json);

            }
            return res;
        }


        /// <summary>
        /// Multi-header ten-size variant with the same table suffixes and argument order as the
        /// seven-size one.
        /// </summary>
        [ApiAttr("business.print.outindentset.ten.risesget", "打印退货发货单(多抬头十尺码)")]
        public CloudDataEntity GetPrintOutIndentSetRisesTenSizeTable()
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
                DAOutIndentSet da = new DAOutIndentSet();
                da.GetPrintOutIndentSetRisesTenSizeTable(db, MainTable, SubTable2, SubTable, id, GetCompany(), ByViewcost, ByViewpirce);
                DbObject Json = new DbObject();
                Json.Add("main_table", MainTable);
                Json.Add("sub_table", SubTable);
                Json.Add("sub_table2", SubTable2);
                res.Data = JsonHelper.ModelToJson(Json);

            }
            return res;
        }



        /// <summary>
        /// Multi-header fifteen-size variant, built like the other multi-header endpoints.
        /// </summary>
        [ApiAttr("business.print.outindentset.tenfive.risesget", "打印退货发货单(多抬头十五尺码)")]
        public CloudDataEntity GetPrintOutIndentSetRisesTenFiveSizeTable()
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
                DAOutIndentSet da = new DAOutIndentSet();
                da.GetPrintOutIndentSetRisesTenFiveSizeTable(db, MainTable, SubTable2, SubTable, id, GetCompany(), ByViewcost, ByViewpirce);
                DbObject Json = new DbObject();
                Json.Add("main_table", MainTable);
                Json.Add("sub_table", SubTable);
                Json.Add("sub_table2", SubTable2);
                res.Data = JsonHelper.ModelToJson(Json);
            }
            return res;
        }
    }
}
