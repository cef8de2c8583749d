/*
 * Serves the print request for deposit receipts. It resolves the id the same way as the top-up
 * receipt, from the id field of a JSON object or else the raw value, and asks
 * DAPrintDepositReceipt for a single main table. Only that table's name is returned.
 */
using Cloud.Public;
using RENVAREX.Print.DataAccess;
using System.Text;

namespace RENVAREX.Print.BusinessLogic
{
    [ApiAttr("打印订金小票")]
    public class BLPrintDepositReceipt : PrintPublic
    {
        [ApiAttr("business.print.depositreceipt.get", "打印订金小票")]
        public CloudDataEntity GetPrintDepTable()
        {
            CloudDataEntity res = new CloudDataEntity();

            using (var db = self.GetDbBase())
            {
                var id = self.Get("id").Value;
                // When the parsed object has no entries, id keeps the raw parameter value.
                var Json = JsonHelper.JsonToDbObject(id);

                if (Json.Count != 0)
                {
                    id = Json.GetString("id");
                }

               
                // This endpoint uses only the main table, so the response has no sub_table keys.
                var MainTable = self.GetTempTable+"M";
                
                DAPrintDepositReceipt dp = new DAPrintDepositReceipt();
                dp.GetPrintPosit(db, MainTable, id, GetCompany());

                DbObject Json2 = new DbObject();
                
                Json2.Add("main_table", MainTable);
                
                res.Data = JsonHelper.ModelToJson(Json2);
            }
            return res;
        }
    }
}
