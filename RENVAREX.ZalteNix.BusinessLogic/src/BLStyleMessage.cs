/*
 * QueryMSell returns a style's purchase history only to users who hold power 100027 in
 * plat_user_powerext. For anyone else, Data stays unset and the history query never runs.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;
using RENVAREX.ZalteNix.DataAccess;
namespace RENVAREX.ZalteNix.BusinessLogic
{
    public class BLStyleMessage : BaseBusiness
    {
        [ApiAttr("business.style.historyjh.get", "查看款式历史进货信息")]
        public CloudDataEntity QueryMSell()
        {
            CloudDataEntity cde = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAStyleMessage read = new DAStyleMessage();

                // The user row is matched on plat_user.userid against self.UserId through a bound
                // parameter.
                DbObject user_powerext = db.QueryItem(@"SELECT a.user_id,a.power_id,b.userid,b.username 
FROM plat_user_powerext a
LEFT JOIN plat_user b ON a.user_id = b.id
WHERE a.power_id = '100027' and userid=@id
ORDER BY b.userid; ", new { id = self.UserId });
                if (proc_check_edit2(db, user_powerext))
                {
                    cde.Data = JsonHelper.ModelToJson(read.GetStyleHistory(db, self.Params));
                }
            }
            return cde;
        }
        /// <summary>
        /// Returns false when the power lookup came back empty and true otherwise.
        /// </summary>
        bool proc_check_edit2(DbFactory db, DbObject data)
        {
            if (data.IsEmpty())
            {
                return false;
            }
            return true;
        }
    }
}
