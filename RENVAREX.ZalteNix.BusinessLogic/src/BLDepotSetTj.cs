/*
 * Handles shipment price-adjustment bills. Query returns adjustment rows from DADepotSetTj as
 * JSON. CopytjForm copies an existing bill after checking that it exists and is not yet audited;
 * it returns nothing on success and throws ResultException when a check fails.
 */
using Cloud.Public;
using Cloud.Public.Entity;

using RENVAREX.ZalteNix.DataAccess;

namespace RENVAREX.ZalteNix.BusinessLogic
{
    public class BLDepotSetTj : BaseBusiness
    {
        [ApiAttr("report.define.dptsetprice.tj", "发货调价")]
        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                DADepotSetTj daBill = new DADepotSetTj();

                DbArray table = daBill.GetSeatStyCol(dbBase, self.Params);

                result.Data = JsonHelper.ModelToJson<DbArray>(table);
            }
            return result;
        }

        [ApiAttr("business.pricechangestytj.dptsetprice.copy.set", "拷贝调价单")]
        public void CopytjForm()
        {
            string billCode = self.Get("code").Value;
            // The true argument marks the bill code as required, and this check runs before any
            // connection is opened.
            self.CheckStringParams("单据编号", billCode, true, 301);

            using (DbBase dbBase = self.GetDbBase())
            {
                DADepotSetTj daBill = new DADepotSetTj();

                DbObject objUser = self.GetDbObject;
                DbObject objBill = daBill.getItem(dbBase, billCode);

                if (objBill.IsEmpty())
                    throw new ResultException("单据不存在，不允许此操作！");

                // Any chk_sure above zero blocks the copy; the copying procedure runs with the
                // current user's id only after both checks pass.
                if (objBill.GetInt32("chk_sure") > 0)
                    throw new ResultException("单据已审核，不允许此操作！");

                daBill.procCopytjForm(dbBase, billCode, objUser.GetString("id"));
            }
        }

    }
}
