/*
 * Serves the minimum-discount report: the full request parameter set goes to
 * DAMinDiscount.GetMianTable, and the rows it returns are sent back as JSON in Data while the
 * DbBase connection is still open.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.ZalteNix.DataAccess;

//最低折扣报表
namespace RENVAREX.ZalteNix.BusinessLogic
{
    [ApiAttr("最低折扣报表")]
    public class BLMinDiscount : BaseBusiness
    {
        [ApiAttr("report.newcustom.mindiscount.get", "最低折扣报表")]
        public CloudDataEntity QueryMain()
        {
            CloudDataEntity data = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAMinDiscount da = new DAMinDiscount();
                data.Data = JsonHelper.ModelToJson<DbArray>(da.GetMianTable(db, self.Params));
            }
            return data;

        }    

    }
}
