/*
 * Serves the cross-region transfer receipt screens with three endpoints. QueryMain and QuerySub
 * pass all request parameters to DATakeOverGoods for summary and detail rows and return them as
 * JSON. QueryPower reports which money fields the caller's menu rights allow.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.ZalteNix.DataAccess;

//跨区调拨收货
namespace RENVAREX.ZalteNix.BusinessLogic
{
    public class BLTakeOverGoods : BaseBusiness
    {
        [ApiAttr("business.takeovergoods.item.searchall", "查询跨区调拨收货汇总单")]
        public CloudDataEntity QueryMain()
        {
            CloudDataEntity data = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DATakeOverGoods da = new DATakeOverGoods();
                data.Data = JsonHelper.ModelToJson<DbArray>(da.GetMianTable(db, self.Params));
            }
            return data;

        }
        [ApiAttr("business.takeovergoods.item.power", "字段权限")]
        public CloudDataEntity QueryPower()
        {
            CloudDataEntity data = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DATakeOverGoods da = new DATakeOverGoods();
                string power = "";
                // The check order matters: both flags give all, price rights alone give price,
                // cost rights alone give cbmoney, and neither leaves the empty string. The result
                // is sent in MessageInfo, not Data.
                if (self.GetMenuPower.byViewpirce && self.GetMenuPower.byViewcost)
                {
                    power = "all";
                }
                else if (self.GetMenuPower.byViewpirce)
                {
                    power = "price";
                }
                else if (self.GetMenuPower.byViewcost)
                {
                    power = "cbmoney";
                }
                data.MessageInfo = power;
            }
            return data;

        }
        [ApiAttr("business.takeovergoods.item.detail", "查询明细")]
        public CloudDataEntity QuerySub()
        {
            CloudDataEntity data = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DATakeOverGoods da = new DATakeOverGoods();
                // Detail rows come from GetSubTable, the counterpart of the GetMianTable call in
                // QueryMain.
                data.Data = JsonHelper.ModelToJson<DbArray>(da.GetSubTable(db, self.Params));
            }
            return data;
        }
    }
    

}
