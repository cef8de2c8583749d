/*
 * Prepares a supplier statement for printing. The id request parameter is parsed as a JSON object
 * of filters, and its supplier and date range go to the data-access layer. The call also gets two
 * temp tables suffixed M and S, the company and the full request parameters. Only the two table
 * names are returned, as JSON under main_table and sub_table.
 */
using System.Text;
using Cloud.Public;
using RENVAREX.Print.DataAccess;

namespace RENVAREX.Print.BusinessLogic
{
    /// <summary>
    /// 描 述 : 打印供应商对账单  
    /// </summary>
    [ApiAttr("打印供应商对账单")]
    public class BLPrintSupplierStatement : PrintPublic
    {
        #region 获得打印供应商对账单

        /// <summary>
        /// 获得打印供应商对账单
        /// </summary>
        [ApiAttr("business.print.supplier.statement.get", "打印供应商对账单")]
        public CloudDataEntity GetPrintSupplierStatementTable()
        {
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbBase = self.GetDbBase())
            {
                string tempTableM = self.GetTempTable + "M";
                string tempTableS = self.GetTempTable + "S";

                // Here the id parameter carries JSON filter text rather than a record id. It is
                // read through Params, not through Get as the other print endpoints do.
                DbObject whereObject = JsonHelper.JsonToDbObject(self.Params["id"].Value);
                // GetString pulls each filter by key from the parsed object: the supplier, the
                // begin date and the end date.
                string filterSupplier = whereObject.GetString("filter_supplier");
                string filterBegDate = whereObject.GetString("filter_begdate");
                string filterEndDate = whereObject.GetString("filter_enddate");

                DAPrintSupplierStatement daPrintSupplierStatement = new DAPrintSupplierStatement();

                // self.Params is also passed whole, so the data-access layer gets every request
                // parameter and not just the three filters.
                daPrintSupplierStatement.GetPrintSupplierStatementTable(dbBase, tempTableM, tempTableS,
                                                                        filterSupplier, filterBegDate, filterEndDate,
                                                                        GetCompany(), self.Params);
                DbObject jsonDbObject = new DbObject();
                jsonDbObject.Add("main_table", tempTableM);
                jsonDbObject.Add("sub_table", tempTableS);
 
                result.Data = JsonHelper.ModelToJson(jsonDbObject);
            }

            return result;
        }

        #endregion
    }
}
