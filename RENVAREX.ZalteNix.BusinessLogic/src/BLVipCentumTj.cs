/*
 * Posts a card-type change document on the system's behalf. It loads the document by the request
 * id, refuses one that is unaudited or already posted, then syncs its data and marks it posted
 * inside one transaction.
 */
using System.Text;
using System.Data;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.ZalteNix.DataAccess;

namespace RENVAREX.ZalteNix.BusinessLogic
{
    public class BLVipCentumTj : BaseBusiness
    {
        [ApiAttr("business.viptumtj.task.tjnum.sure", "设置卡方案预约登账")]
        public void AutoSureVipCardChange()
        {
            var param = self.GetDbObject;
            using (var mis = self.GetDbBase())
            {
                var dataaccess = new DAVipCentumTj();
                var record = dataaccess.getVipcardtypeItem(mis, param.GetString("id"));
                if (record.IsEmpty()) { self.ShowRaiseMessage("单据不存在！"); }
                if (record.GetInt32("chk_sure") == 0) { self.ShowRaiseMessage("单据未审核！"); }
                if (record.GetInt32("sure") > 0) { self.ShowRaiseMessage("单据已登帐！"); }

                string bid = param.GetString("id");
                // sure is fixed at 2, so the switch always takes the posting branch.
                int sure = 2;
                var date = self.GetDate;
                string surename = "系统预约自动登帐";
                switch (sure)
                {
                    case 2://登帐
                        // These checks throw ResultException, so an unaudited or already posted
                        // document never reaches the transaction, whatever the earlier messages
                        // do.
                        if (record.GetInt32("sure") > 0)
                        {
                            throw new ResultException("单据已登帐，不允许此操作！");
                        }
                        if (record.GetInt32("chk_sure") == 0)
                        {
                            throw new ResultException("单据没有审核，不允许此操作！");
                        }
                        mis.BeginTransaction();
                        // SyncData runs before the status update in the same transaction. The
                        // update writes sure 2, chk 1, a fixed system id and name, and the
                        // automatic-posting label into own.
                        dataaccess.SyncData(mis, bid);
                        dataaccess.edit(mis, new { sure = sure, chk = 1, sureid = "0000", surename = "系统管理员", own = surename, suredate = date }, bid);
                        mis.Commit(); break;
                }
            }
        }
    }
}
