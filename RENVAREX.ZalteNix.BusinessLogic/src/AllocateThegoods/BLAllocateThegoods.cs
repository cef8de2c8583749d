/*
 * Answers three independent API calls about a same-area transfer receipt summary, with no state
 * shared between them. QueryMain and QuerySub each open a database connection for the request,
 * hand the raw request parameters to the data-access class, and return its result serialized as
 * JSON in Data. QueryPower reads only the user's menu rights and returns its key in MessageInfo.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.ZalteNix.DataAccess;

namespace RENVAREX.ZalteNix.BusinessLogic.AllocateThegoods
{
    /// <summary>
    /// Same-area transfer receipt summary: header and detail queries, plus which money columns the
    /// user may see.
    /// </summary>
    public class BLAllocateThegoods : BaseBusiness
    {
        [ApiAttr("business.allocatethegoods.item.searchall", "查询同区调拨收货汇总单")]
        public CloudDataEntity QueryMain()
        {
            var result = new CloudDataEntity();
            // The connection is disposed when the using block ends, so the query and its JSON
            // serialization both finish inside it.
            using (DbBase db = self.GetDbBase())
            {
                DAallocateThegoods da = new DAallocateThegoods();
                result.Data = JsonHelper.ModelToJson(da.GetMianTable(db, self.Params));
            }

            return result;
        }
        [ApiAttr("business.allocatethegoods.item.power", "字段权限")]
        public CloudDataEntity QueryPower()
        {
            var result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAallocateThegoods da = new DAallocateThegoods();
                string rt="";
                // Both rights give "all" and price-only gives "price". Cost-only gives "cbmoney";
                // neither right gives an empty key.
                if (self.GetMenuPower.byViewpirce && self.GetMenuPower.byViewcost)
                {
                    rt="all";
                }
                else if (self.GetMenuPower.byViewpirce)
                {
                    rt = "price";

                }
                else if (self.GetMenuPower.byViewcost) {

                    rt = "cbmoney";
                }
                // The key is returned through MessageInfo, and Data is left unset, so callers must
                // read this field.
                result.MessageInfo = rt;
            }

            return result;
        }

        [ApiAttr("business.allocatethegoods.item.detail", "查询明细")]
        public CloudDataEntity QuerySub()
        {
            var result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAallocateThegoods da = new DAallocateThegoods();
                // Detail rows come from GetSubTable with the same unchanged parameters that
                // QueryMain uses for the header.
                result.Data = JsonHelper.ModelToJson(da.GetSubTable(db, self.Params));
            }

            return result;
        }
    }
}
