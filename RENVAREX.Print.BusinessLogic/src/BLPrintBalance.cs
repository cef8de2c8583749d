 /*
  * Serves the print request for top-up receipts. The id parameter may hold either a JSON object
  * with an id field or a value that parses to no entries. It names three temporary tables with the
  * suffixes M, S and X, passes them to DAPrintBalance with the id and company, and returns only
  * their names, with no permission flags involved.
  */
 using Cloud.Public;
using System.Text;
using RENVAREX.Print.DataAccess;

namespace RENVAREX.Print.BusinessLogic
{
    [ApiAttr("打印充值小票")]
    public class BLPrintBalance : PrintPublic
    {
        [ApiAttr("business.print.balance.get", "打印充值小票")]
        public CloudDataEntity GetPrintBalanceTable()
        {

            CloudDataEntity res = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                var id = self.Get("id").Value;
                // If the parsed object has any entries, its id field replaces the raw value;
                // otherwise the raw parameter value is used unchanged as the id.
                var Json = JsonHelper.JsonToDbObject(id);

                if (Json.Count != 0)
                {
                    id = Json.GetString("id");
                }

                var MainTable = self.GetTempTable+"M";
                var SubTable1 = self.GetTempTable+"S";
                var SubTable2 = self.GetTempTable+"X";
                DbObject Json2 = new DbObject();
                DAPrintBalance dp = new DAPrintBalance();
                dp.GetPrintBalanceTable(db, MainTable, SubTable1, SubTable2, id, GetCompany());
                Json2.Add("main_table", MainTable);
                Json2.Add("sub_table", SubTable1);
                Json2.Add("sub_table2", SubTable2);
                res.Data = JsonHelper.ModelToJson(Json2);

            }
            return res;
        }

    }
}
