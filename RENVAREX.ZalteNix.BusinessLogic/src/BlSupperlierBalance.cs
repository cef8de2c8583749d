/*
 * Serves the supplier balance report through one endpoint. It opens a DbBase, passes all request
 * parameters to DASupperlierBalance.GetBillsPager and returns the result serialized as JSON in
 * Data, disposing the connection before returning.
 */
using Cloud.Public.Entity;
using RENVAREX.ZalteNix.DataAccess;
using Cloud.Public;


namespace RENVAREX.ZalteNix.BusinessLogic
{
    /// <summary>
    /// 供应商余额报表
    /// </summary>
    public class BlSupperlierBalance : BaseBusiness
    {
        [ApiAttrAttribute("business.supplierbalance.item.searchall", "查询供应商余额")]
        public CloudDataEntity GetData()
        {
            CloudDataEntity returnTableData = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DASupperlierBalance dasupperlier = new DASupperlierBalance();
                returnTableData.Data = JsonHelper.ModelToJson(dasupperlier.GetBillsPager(db, self.Params));
            }
            return returnTableData;
        }
    }
}
