/*
 * Exposes the cross-region transfer receipt summary through three endpoints: QueryMain and
 * QuerySub pass the request Params to DAOutindentGoods for header and detail rows and return them
 * as JSON in Data, while QueryPower reports the caller's price and cost viewing rights as a key
 * string.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.ZalteNix.DataAccess;

namespace RENVAREX.ZalteNix.BusinessLogic
{
    /// <summary>
    /// 跨区调拨收货汇总单
    /// </summary>
    public class BLOutindentGoods : BaseBusiness
    {
        [ApiAttr("business.outindentgoods.item.searchall", "查询跨区调拨收货汇总单")]
        public CloudDataEntity QueryMain()
        {
            CloudDataEntity ret = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAOutindentGoods op = new DAOutindentGoods();
                // Each request opens its own DbBase, which is disposed when the using block ends
                // after the rows are serialized.
                ret.Data = JsonHelper.ModelToJson<DbArray>(op.GetMainTable(db, self.Params));
            }
            return ret;
        }

        [ApiAttr("business.outindentgoods.item.power",
             "字段权限")]
        public CloudDataEntity QueryPower()
        {
            CloudDataEntity ret = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAOutindentGoods op = new DAOutindentGoods();
                string sKey = "";
                // Both rights give "all" and price rights alone give "price". Cost rights alone
                // give "cbmoney"; a user with neither right gets an empty key.
                if (self.GetMenuPower.byViewpirce && self.GetMenuPower.byViewcost)
                {
                    sKey = "all";
                }
                else if (self.GetMenuPower.byViewpirce)
                {
                    sKey = "price";
                }
                else if (self.GetMenuPower.byViewcost)
                {
                    sKey = "cbmoney";
                }
                
                // The key goes out in MessageInfo and Data is left unset, so a client reads the
                // field rights from MessageInfo only.
                ret.MessageInfo = sKey;
            }
            return ret;
        }

        [ApiAttr("business.outindentgoods.item.detail", "查询明细")]
        public CloudDataEntity QuerySub()
        {
            CloudDataEntity ret = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAOutindentGoods op = new DAOutindentGoods();
                // Selection of detail rows is left to GetSubTable, which receives the full request
                // Params.
                ret.Data = JsonHelper.ModelToJson<DbArray>(op.GetSubTable(db, self.Params));
            }
            return ret;
        }
        }
 }
