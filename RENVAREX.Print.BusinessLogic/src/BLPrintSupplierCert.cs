/*
 * Serves the supplier voucher print request. It reads the record id, names M and S temp tables
 * from GetTempTable, passes them with the company to DAPrintSupplierCert, and returns their names
 * as JSON.
 */
using Cloud.Public;
using RENVAREX.Print.DataAccess;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.Print.BusinessLogic
{
    [ApiAttr("打印供应商凭证")]
    public class BLPrintSupplierCert : PrintPublic
    {
        [ApiAttr("business.print.supplier.cert.get", "打印供应商凭证")]
        public CloudDataEntity GetPrintSupplierCert()
        {
            CloudDataEntity ret = new CloudDataEntity();

            using (DbBase db = self.GetDbBase())
            {
                string strMasterID = self.Get("id").Value;
                //主表
                string tableMain = self.GetTempTable + "M";
                //子表
                string tableSub = self.GetTempTable + "S";

                DAPrintSupplierCert da = new DAPrintSupplierCert();
                // Unlike the other print endpoints, no cost or price view rights are passed; the
                // DA gets only the names, id and company.
                da.GetPrintSupplierCertTable(db, tableMain, tableSub, strMasterID, GetCompany());

                // The collection initializer calls Add once per pair, giving the same two keys as
                // the plain print methods.
                DbObject ob = new DbObject
                {
                    { "main_table", tableMain },
                    { "sub_table", tableSub }
                };
                ret.Data = JsonHelper.ModelToJson(ob);
            }

            return ret;
        }

    }
}
