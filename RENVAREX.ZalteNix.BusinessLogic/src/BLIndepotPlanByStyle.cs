/*
 * Exposes one report endpoint that reads the request's id, asks DAIndepotbyStyle for the matching
 * rows and returns them as JSON in the Data field.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.ZalteNix.DataAccess;

namespace RENVAREX.ZalteNix.BusinessLogic
{
    /// <summary>
    /// 入库参照查看差异按款
    /// </summary>
    public class BLIndepotPlanByStyle : BaseBusiness
    {
        [ApiAttr("report.evrirex.indepotbystyle.summy", "入库参照查看差异按款汇总")]
        public CloudDataEntity GetIndepotQuery()
        {
            CloudDataEntity data = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {               
                DAIndepotbyStyle da = new DAIndepotbyStyle();
                string id = self.Get("id").Value;

                // The query must finish inside the using block, since the DbBase handle is
                // disposed when the block ends.
                DbArray ar = da.GetIndepotbyStyle(db, id);
                data.Data = JsonHelper.ModelToJson<DbArray>(ar);
        
            }
            return data;
        }
        
       
    }
}
