/*
 * Serves the reference screen for warehouse-to-store transfer notices through DAMoveSet.
 * QueryMSell returns one page of notices together with the total record count, and QueryMSellbill
 * returns one bill's header by id.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.BusinessLogic
{
    public class BLMoveset : BaseBusiness
    {
        //查询调拨通知单
        [ApiAttr("business.move.mselldata.refdpt", "参照界面查询仓店调拨通知")]
        public CloudDataEntity QueryMSell() 
        {
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbBase = self.GetDbBase())
            {
                RENVAREX.ZalteNix.DataAccess.DAMoveSet daBill = new RENVAREX.ZalteNix.DataAccess.DAMoveSet();

                Cloud.Public.Entity.DbPageTable page = new Cloud.Public.Entity.DbPageTable();
                // Only the page index comes from the request; the rest of the paging state is left
                // to DbPageTable's defaults and the data-access call.
                page.PageIndex = self.Get("pageindex").ToInt32();

                // The data-access call returns the page to use, and the result takes both the JSON
                // rows and RecordCount from that returned object.
                page = daBill.QueryMovePlan(dbBase, page, self.Params);
                result.Data = page.ToJson();
                result.RecordCount = page.RecordCount;
            }

            return result;
        }

        //查看单据的基本信息
        [ApiAttr("business.move.movedata.billdpt", "查看调拨单据明细")]
        public CloudDataEntity QueryMSellbill()
        {
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbBase = self.GetDbBase())
            {
                RENVAREX.ZalteNix.DataAccess.DAMoveSet daBill = new RENVAREX.ZalteNix.DataAccess.DAMoveSet();
                result.Data = JsonHelper.ModelToJson<DbObject>(daBill.GetMoveBill(dbBase, self.Get("id").Value));
            }

            return result;
        }
    }
}
