/*
 * Answers three reads for the delivery-and-receipt bill screens. QueryMain returns the main bill
 * rows and QuerySub the detail rows; both are fetched through DADeliverTheGoods with the request
 * parameters and returned as JSON in Data. QueryPower returns in MessageInfo a short key
 * describing which of the price and cost view rights the current user holds.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.ZalteNix.DataAccess;

namespace RENVAREX.ZalteNix.BusinessLogic
{
    public class BLDeliverTheGoods : BaseBusiness
    {
        //查询发货收货订单
        [ApiAttr("report.evrirex.deliverThegoods.searchall", "查询发货收货订单信息")]
        public CloudDataEntity QueryMain()
        {
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbBase = self.GetDbBase())
            {
                DADeliverTheGoods daBill = new DADeliverTheGoods();

                // The request parameters are passed on as a whole; this class makes no check of
                // its own before the read.
                DbArray table = daBill.GetMainTable(dbBase, self.Params);

                result.Data = JsonHelper.ModelToJson<DbArray>(table);
            }

            return result;
        }
        [ApiAttr("business.deliverThegoods.item.power", "字段权限")]
        public CloudDataEntity QueryPower()
        {
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbBase = self.GetDbBase())
            {
                DADeliverTheGoods daBill = new DADeliverTheGoods();
                string mPower = "";

                // Both price and cost rights give "all". Price right alone gives "price". Cost
                // right alone gives "cbmoney"; having no right at all gives an empty key.
                if (self.GetMenuPower.byViewpirce && self.GetMenuPower.byViewcost)
                {
                    mPower = "all";
                }
                else
                {
                    if (self.GetMenuPower.byViewpirce)
                    {
                        mPower = "price";
                    }
                    else if (self.GetMenuPower.byViewcost)
                    {
                        mPower = "cbmoney";
                    }
                }
                // The key goes in MessageInfo and Data is left unset, so callers of this API read
                // only MessageInfo.
                result.MessageInfo = mPower;
            }
            return result;
        }
        [ApiAttr("business.deliverThegoods.item.detail", "查询明细")]
        public CloudDataEntity QuerySub()
        {
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbBase = self.GetDbBase())
            {
                DADeliverTheGoods daBill = new DADeliverTheGoods();

                // Same pattern as QueryMain, using the detail read; the array is serialized as
                // JSON.
                DbArray table = daBill.GetSubTable(dbBase, self.Params);

                result.Data = JsonHelper.ModelToJson<DbArray>(table);
            }

            return result;
        }
    }
}
