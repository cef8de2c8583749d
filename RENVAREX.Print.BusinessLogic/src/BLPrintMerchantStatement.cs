/*
 * Builds a settlement-party statement across four result tables: a header and three sub tables.
 * The filter values come from a JSON string in the request parameter "id", not from separate
 * fields. The response maps each key to its table name.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.Print.BusinessLogic;
using RENVAREX.Print.DataAccess;
using System.Text;

namespace RENVAREX.Print.BusinessLogic
{
    [ApiAttr("打印结算方对账单")]
    public class BLPrintMerchantStatement : PrintPublic
    {
        #region 打印结算方对账单
        /// <summary>
        /// 打印结算方对账单
        /// </summary>
        [ApiAttr("business.print.merchant.statement.get", "打印结算方对账单")]
        public CloudDataEntity GetPrintMerchantStatementTable()
        {
            var result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                var id = self.Get("merchant_id").Value;
                var tbm = self.GetTempTable + "M";
                var tbs = self.GetTempTable + "S";
                // S2 and S3 extend the usual M and S suffixes so all four tables stay distinct
                // within one request.
                var tbs2 = self.GetTempTable + "S2";
                var tbs3 = self.GetTempTable + "S3";

                // The "id" parameter must hold a JSON object. A missing key yields whatever
                // GetString returns for it, and that value is passed on unchecked.
                var param = JsonHelper.JsonToDbObject(self.Params["id"].Value);
                var FilterMerchant = param.GetString("filter_merchant");
                var FilterBegDate = param.GetString("filter_begdate");
                var FilterEndDate = param.GetString("filter_enddate");

                var data = new DAPrintMerchantStatement();
                // The filter merchant and the begin and end dates go to the data layer as strings,
                // so no date parsing or range check happens here.
                data.GetPrintMerchantStatementTable(db, tbm, tbs, tbs2, tbs3, FilterMerchant, FilterBegDate, FilterEndDate, GetCompany());

                var obj = new DbObject();
                obj.Add("main_table", tbm);
                obj.Add("sub_table", tbs);
                obj.Add("sub_table2", tbs2);
                obj.Add("sub_table3", tbs3);
                result.Data = JsonHelper.ModelToJson(obj);
            }

            return result;
        }
        #endregion
    }
}
