/*
 * Serves the reference screen for cross-region transfer notices through DAMsell: a paged notice
 * list, the detail lines of one notice with view-permission flags, a size-pivoted version of the
 * detail lines, and one notice header. The two detail calls put the rows in Data and side
 * information in MessageInfo: the flags object for the plain detail and the size list for the
 * pivoted detail.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.BusinessLogic
{
    public class BLMsell : BaseBusiness
    {
        //查询调拨通知单
        [ApiAttr("business.msell.mselldata.refdpt", "参照界面查询跨区调拨通知")]
        public CloudDataEntity QueryMSell() {
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbBase = self.GetDbBase())
            {
                RENVAREX.ZalteNix.DataAccess.DAMsell daBill = new RENVAREX.ZalteNix.DataAccess.DAMsell();

                Cloud.Public.Entity.DbPageTable page = new Cloud.Public.Entity.DbPageTable();
                page.PageIndex = self.Get("pageindex").ToInt32();

                page = daBill.QueryMovePlan(dbBase, page, self.Params);
                result.Data = page.ToJson();
                result.RecordCount = page.RecordCount;
            }

            return result;
        }

        [ApiAttr("business.msellsub.mselldata.refdpt", "查询参照界面查询跨区调拨通知明细")]
        public CloudDataEntity QueryMSellsub()
        {
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbBase = self.GetDbBase())
            {
                RENVAREX.ZalteNix.DataAccess.DAMsell daBill = new RENVAREX.ZalteNix.DataAccess.DAMsell();
                // Each flag starts at 0 and is set to 1 only when its condition holds. For
                // example, a user with the price right but no cost right, while P1002023 is true,
                // gets byViewpirce 1, byViewcost 0 and supplier_name 0.
                DbObject obj = new DbObject();
                obj.Add("supplier_name", 0);
                obj.Add("byViewcost", 0);
                obj.Add("byViewpirce", 0);

                if (self.GetMenuPower.byViewpirce)
                {
                    obj["byViewpirce"] = 1;
                }
                // This flag works the other way from the two permission flags: supplier_name
                // becomes 1 when the P1002023 system parameter is false.
                if (!self.SystemParams.GetBoolean("P1002023"))
                {
                    obj["supplier_name"] = 1;
                }
                if (self.GetMenuPower.byViewcost)
                {
                    obj["byViewcost"] = 1;
                }

                result.Data = JsonHelper.ModelToJson<DbArray>(daBill.GetMovePlanSub(dbBase, self.Get("id").Value));
                result.MessageInfo = JsonHelper.ModelToJson<DbObject>(obj);
            }
            return result;
        }

        //查询二维调拨通知单
        [ApiAttr("business.mselltwosub.mselldata.refdpt", "查询参照界面查询跨区调拨通知明细(二维)")]
        public CloudDataEntity QuerytwoMSellsub()
        {
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbBase = self.GetDbBase())
            {
                RENVAREX.ZalteNix.DataAccess.DAMsell daBill = new RENVAREX.ZalteNix.DataAccess.DAMsell();

                // The size list is read first because the pivoted detail query takes it as input.
                // The same array is then returned in MessageInfo, so the size columns and the row
                // values come from one read.
                DbArray arr = daBill.Get_size(dbBase, base.Params, self.Get("id").Value);
                result.Data = JsonHelper.ModelToJson<DbArray>(daBill.GetMovetwoPlanSub(dbBase, self.Get("id").Value, arr));
                result.MessageInfo = JsonHelper.ModelToJson<DbArray>(arr);
            }
            return result;
        }

        //查看单据的基本信息
        [ApiAttr("business.msell.mselldata.billdpt", "查看调拨单据明细")]
        public CloudDataEntity QueryMSellbill()
        {
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbBase = self.GetDbBase())
            {
                RENVAREX.ZalteNix.DataAccess.DAMsell daBill = new RENVAREX.ZalteNix.DataAccess.DAMsell();
                result.Data = JsonHelper.ModelToJson<DbObject>(daBill.GetMsellBill(dbBase, self.Get("id").Value));
            }

            return result;
        }
    }
}
