/*
 * Serves three voucher print endpoints. Each reads the record id, builds a header table XM and a
 * line table XS from one temp-table base, and calls one DAPrintMerchantCert method with the
 * company. It returns JSON naming both tables. Unlike the order endpoints, none of these pass cost
 * or price viewing flags, so the data layer gets no rights information from here.
 */
using Cloud.Public;
using RENVAREX.Print.BusinessLogic;
using RENVAREX.Print.DataAccess;

namespace RENVAREX.Print.BusinessLogic
{
    [ApiAttr("打印结算方凭证")]
    public class BLPrintMerchantCert : PrintPublic
    {
        #region 打印结算方收款凭证
        /// <summary>
        /// 打印结算方收款凭证
        /// </summary>
        [ApiAttr("business.print.merchant.cert.get", "打印结算方收款凭证")]
        public CloudDataEntity GetPrintSupplierCert()
        {
            var result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                // The request value "id" picks the voucher; it is passed to the data layer as
                // read.
                var id = self.Get("id").Value;
                var tbm = self.GetTempTable + "M";
                var tbs = self.GetTempTable + "S";

                var data = new DAPrintMerchantCert();
                // The settlement-party variant; the depot and deposit endpoints below differ only
                // in the method they call.
                data.GetPrintMerchantCertTable(db, tbm, tbs, id, GetCompany());

                var obj = new DbObject();
                obj.Add("main_table", tbm);
                obj.Add("sub_table", tbs);
                // Only the two table names go back, under main_table and sub_table.
                result.Data = JsonHelper.ModelToJson(obj);
            }

            return result;
        }
        #endregion

        #region 打印店铺收款凭证
        /// <summary>
        /// 打印店铺收款凭证
        /// </summary>
        [ApiAttr("business.print.depot.cert.get", "打印店铺收款凭证")]
        public CloudDataEntity GetPrintDepotCert()
        {
            var result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                var id = self.Get("id").Value;
                var tbm = self.GetTempTable + "M";
                var tbs = self.GetTempTable + "S";

                var data = new DAPrintMerchantCert();
                // Same table names and response keys as the settlement-party voucher, so a client
                // can read every voucher type the same way.
                data.GetPrintDepotCertTable(db, tbm, tbs, id, GetCompany());

                var obj = new DbObject();
                obj.Add("main_table", tbm);
                obj.Add("sub_table", tbs);
                result.Data = JsonHelper.ModelToJson(obj);
            }

            return result;
        }
        #endregion


        #region 打印订金收款凭证
        /// <summary>
        /// 打印订金收款凭证
        /// </summary>
        [ApiAttr("business.print.dj.cert.get", "打印订金收款凭证")]
        public CloudDataEntity GetPrintDJCert()
        {
            var result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                var id = self.Get("id").Value;
                var tbm = self.GetTempTable + "M";
                var tbs = self.GetTempTable + "S";

                var data = new DAPrintMerchantCert();
                // Deposit voucher data is loaded the same way, with the same inputs as the other
                // two.
                data.GetPrintDJCertTable(db, tbm, tbs, id, GetCompany());

                var obj = new DbObject();
                obj.Add("main_table", tbm);
                obj.Add("sub_table", tbs);
                result.Data = JsonHelper.ModelToJson(obj);
            }

            return result;
        }
        #endregion

    }
}
