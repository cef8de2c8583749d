/*
 * Exposes one endpoint. It serializes to JSON whatever DAIndepotWhidComposite.GetQuerySql produces
 * from the request parameters, using a base database connection that is disposed before the
 * response is returned.
 */
namespace RENVAREX.ZalteNix.BusinessLogic
{
    using Cloud.Public.BusinessLogic;
    using Cloud.Public.Entity;
    using Cloud.Public;
    using RENVAREX.ZalteNix.DataAccess;

    /// <summary>
    /// 跟进表*到货进货该店报表
    /// </summary>
    public class IndepotWhidComposite : BaseBusiness
    {
        [ApiAttr("report.zaltenix.indepotwhidcomposite.get", "查询到货、入库、订、配、库存跟进报表")]
        public CloudDataEntity GetSeachall()
        {
            CloudDataEntity cde = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAIndepotWhidComposite read = new DAIndepotWhidComposite();

                cde.Data = JsonHelper.ModelToJson(read.GetQuerySql(db,self.Params));
           
            }
            return cde;
        }
    }

}
