/*
 * Serves the print requests for return approval documents in seven-size and ten-size layouts, each
 * with a single-header and a multi-header form. Every endpoint opens a connection for the call,
 * names its temporary tables from the request's temp prefix with the suffixes M, S and, for
 * multi-header, G, and passes them to a DAOutIndentChk method along with the id, company and cost
 * and price view flags. Only a JSON object of those table names is returned.
 */
using Cloud.Public;
using RENVAREX.Print.DataAccess;

namespace RENVAREX.Print.BusinessLogic
{
    [ApiAttr("打印退货审批单")]
    public class BLOutIndentChk : PrintPublic
    {
        [ApiAttr("business.print.outindentchk.seven.get", "打印退货审批单（七尺码）")]
        public CloudDataEntity GetPrintOutIndentChkSevenSizeTable()
        {

            CloudDataEntity res = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                // The id is used exactly as sent in the id request parameter.
                var id = self.Get("id").Value;
                var MainTable = self.GetTempTable + "M";
                var SubTable = self.GetTempTable + "S";
                // Both permission flags are only passed through to the data access call.
                var ByViewcost = self.GetMenuPower.byViewcost;
                var ByViewpirce = self.GetMenuPower.byViewpirce;
                DAOutIndentChk da = new DAOutIndentChk();
                da.GetPrintOutIndentChkSevenSizeTable(db, MainTable, SubTable, id, GetCompany(), ByViewcost, ByViewpirce);
                // The response keys, not the suffixes, are what a caller sees: main_table for M
                // and sub_table for S.
                DbObject Json = new DbObject();
                Json.Add("main_table", MainTable);
                Json.Add("sub_table", SubTable);
                res.Data = JsonHelper.ModelToJson(Json);

            }
            return res;
        }

         [ApiAttr("business.print.outindentchk.ten.get", "打印退货审批单（十尺码）")]
        public CloudDataEntity GetPrintOutIndentChkTenSizeTable()
        {

            CloudDataEntity res = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                var id = self.Get("id").Value;
                var MainTable = self.GetTempTable + "M";
                var SubTable = self.GetTempTable + "S";
                var ByViewcost = self.GetMenuPower.byViewcost;
                var ByViewpirce = self.GetMenuPower.byViewpirce;
                DAOutIndentChk da = new DAOutIndentChk();
                da.GetPrintOutIndentChkTenSizeTable(db, MainTable, SubTable, id, GetCompany(), ByViewcost, ByViewpirce);
                DbObject Json = new DbObject();
                Json.Add("main_table", MainTable);
                Json.Add("sub_table", SubTable);
                res.Data = JsonHelper.ModelToJson(Json);

            }
            return res;
        }


        /// <summary>
        /// Multi-header variants return a third name under sub_table2.
        /// </summary>
        [ApiAttr("business.print.outindentchk.seven.risesget", "打印退货审批单(多抬头七尺码)")]
        public CloudDataEntity GetPrintOutIndentChkRisesSevenSizeTable()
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
                DAOutIndentChk da = new DAOutIndentChk();
                // The G table goes in the argument slot before the S table, the reverse of the key
                // order below, so the argument positions and the key mapping must change together.
                da.GetPrintOutIndentChkRisesSevenSizeTable(db, MainTable, SubTable2, SubTable, id, GetCompany(), ByViewcost, ByViewpirce);
                DbObject Json = new DbObject();
                Json.Add("main_table", MainTable);
                Json.Add("sub_table", SubTable);
                Json.Add("sub_table2", SubTable2);
                res.Data = JsonHelper.ModelToJson(Json);

            }
            return res;
        }

        /// <summary>
        /// Same steps and argument order as the seven-size multi-header endpoint, but it calls the
        /// ten-size data access method.
        /// </summary>
        [ApiAttr("business.print.outindentchk.ten.risesget", "打印退货审批单(多抬头十尺码)")]
        public CloudDataEntity GetPrintOutIndentChkRisesTenSizeTable()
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
                DAOutIndentChk da = new DAOutIndentChk();
                da.GetPrintOutIndentChkRisesTenSizeTable(db, MainTable, SubTable2, SubTable, id, GetCompany(), ByViewcost, ByViewpirce);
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
