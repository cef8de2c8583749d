/*
 * Serves the print request for a store's daily closing document. It names a main table and two
 * more tables with the suffixes K and J, passes them with the whole request parameter set and the
 * company to DAPrintDepotDayKnot, and returns the three names.
 */
using Cloud.Public;
using RENVAREX.Print.DataAccess;

namespace RENVAREX.Print.BusinessLogic
{
    [ApiAttr("打印店铺日结单")]
    public class BLPrintDepotDayKnot : PrintPublic
    {
        [ApiAttr("business.print.depotdayknot.get", "打印店铺日结单")]
        public CloudDataEntity GetPrintDayKnotTable()
        {
            CloudDataEntity res = new CloudDataEntity();

            using (var db = self.GetDbBase())
            {
                var id = self.Get("id").Value;

               
                var MainTable = self.GetTempTable+"M";
                var SubTable3 = self.GetTempTable+"K";
                var SubTable4 = self.GetTempTable+"J";
                DAPrintDepotDayKnot dp = new DAPrintDepotDayKnot();
                // The data access call receives self.Params as a whole, so it reads its own inputs
                // from the request rather than from the id read above.
                dp.GetPrintDepotReceipt(db, MainTable, SubTable3, SubTable4, self.Params,GetCompany());

                DbObject Json2 = new DbObject();
                
                Json2.Add("main_table", MainTable);
                // The keys are sub_table3 and sub_table4, with no sub_table or sub_table2, so
                // callers must look the tables up under these names.
                Json2.Add("sub_table3", SubTable3);
                Json2.Add("sub_table4", SubTable4);
                res.Data = JsonHelper.ModelToJson(Json2);
            }
            return res;
        }
    }
}
