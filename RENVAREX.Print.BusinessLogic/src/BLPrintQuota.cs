/*
 * Serves print requests for a goods allocation sheet in seven-size and ten-size layouts, each with
 * a multi-header variant. Each method reads the record id, builds temp table names from
 * GetTempTable with the suffix M, S or G, and makes one DAPrintQuota call with the company and the
 * cost and price view rights. No supplier table or file server URL is involved. The reply is JSON
 * holding only the table names under main_table, sub_table and, for multi-header, sub_table2.
 */
using Cloud.Public;
using RENVAREX.Print.DataAccess;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.Print.BusinessLogic
{
    [ApiAttr("打印商品配货单")]
    public class BLPrintQuota : PrintPublic
    {
        /// <summary>
        /// Seven-size allocation sheet: two temp tables are named and returned as main_table and
        /// sub_table.
        /// </summary>
        [ApiAttr("business.print.quota.seven.get", "打印商品配货单(七尺码)")]
        public CloudDataEntity GetPrintQuotaSevenSizeTable()
        {
            CloudDataEntity ret = new CloudDataEntity();

            using (DbBase db = self.GetDbBase())
            {
                // The record id from the request; the same value drives the one DA call below.
                string strMasterID = self.Get("id").Value;
                //主表
                string tableMain = self.GetTempTable + "M";
                //子表
                string tableSub = self.GetTempTable + "S";

                // The view rights are read per request from the menu power and passed to the DA
                // unchanged.
                var byViewcost = self.GetMenuPower.byViewcost;
                var byViewpirce = self.GetMenuPower.byViewpirce;
                DAPrintQuota da = new DAPrintQuota();
                da.GetPrintQuotaSevenSizeTable(db, tableMain, tableSub, strMasterID, GetCompany(), byViewcost, byViewpirce);

                DbObject ob = new DbObject();
                ob.Add("main_table", tableMain);
                ob.Add("sub_table", tableSub);
                ret.Data = JsonHelper.ModelToJson(ob);
            }

            return ret;
        }

        /// <summary>
        /// Ten-size allocation sheet: the same steps and keys as the seven-size method, only the DA
        /// query differs.
        /// </summary>
        [ApiAttr("business.print.quota.ten.get", "打印商品配货单(十尺码)")]
        public CloudDataEntity GetPrintQuotaTenSizeTable()
        {
            CloudDataEntity ret = new CloudDataEntity();

            using (DbBase db = self.GetDbBase())
            {
                string strMasterID = self.Get("id").Value;
                //主表
                string tableMain = self.GetTempTable + "M";
                //子表
                string tableSub = self.GetTempTable + "S";

                var byViewcost = self.GetMenuPower.byViewcost;
                var byViewpirce = self.GetMenuPower.byViewpirce;
                DAPrintQuota da = new DAPrintQuota();
                // Like every method here, this passes no file server URL, unlike the plan sheet
                // queries.
                da.GetPrintQuotaTenSizeTable(db, tableMain, tableSub, strMasterID, GetCompany(), byViewcost, byViewpirce);

                DbObject ob = new DbObject();
                ob.Add("main_table", tableMain);
                ob.Add("sub_table", tableSub);
                ret.Data = JsonHelper.ModelToJson(ob);
            }

            return ret;
        }

        /// <summary>
        /// Multi-header seven-size allocation sheet: adds a G-suffix table for the header, colour
        /// and size code data.
        /// </summary>
        [ApiAttr("business.print.quota.seven.risesget", "打印商品配货单(多抬头七尺码)")]
        public CloudDataEntity GetPrintQuotaRisesSevenSizeTable()
        {
            CloudDataEntity ret = new CloudDataEntity();

            using (DbBase db = self.GetDbBase())
            {
                string strMasterID = self.Get("id").Value;

                //主表
                string tableMain = self.GetTempTable + "M";
                //子表
                string tableSub = self.GetTempTable + "S";
                // 抬头颜色尺码规格代码表
                string tableSize = self.GetTempTable + "G";

                var byViewcost = self.GetMenuPower.byViewcost;
                var byViewpirce = self.GetMenuPower.byViewpirce;
                DAPrintQuota da = new DAPrintQuota();
                // The DA takes the G table before the sub table; keep that order, because the
                // reply lists G last.
                da.GetPrintQuotaRisesSevenSizeTable(db, tableMain, tableSize, tableSub, strMasterID, GetCompany(), byViewcost, byViewpirce);

                DbObject ob = new DbObject();
                ob.Add("main_table", tableMain);
                ob.Add("sub_table", tableSub);
                // sub_table2 carries the G table, so a client switching between plain and
                // multi-header layouts gains just this one key.
                ob.Add("sub_table2", tableSize);
                ret.Data = JsonHelper.ModelToJson(ob);
            }
            return ret;
        }

        /// <summary>
        /// Ten-size multi-header counterpart, with the same three tables, argument order and reply
        /// keys.
        /// </summary>
        [ApiAttr("business.print.quota.ten.risesget", "打印商品配货单(多抬头十尺码)")]
        public CloudDataEntity GetPrintQuotaRisesTenSizeTable()
        {
            CloudDataEntity ret = new CloudDataEntity();

            using (DbBase db = self.GetDbBase())
            {
                string strMasterID = self.Get("id").Value;

                //主表
                string tableMain = self.GetTempTable + "M";
                //子表
                string tableSub = self.GetTempTable + "S";
                //大项表
                string tableSize = self.GetTempTable + "G";

                var byViewcost = self.GetMenuPower.byViewcost;
                var byViewpirce = self.GetMenuPower.byViewpirce;
                DAPrintQuota da = new DAPrintQuota();
                // The G name is passed third and the sub name fourth, matching the seven-size
                // multi-header call.
                da.GetPrintQuotaRisesTenSizeTable(db, tableMain, tableSize, tableSub, strMasterID, GetCompany(), byViewcost, byViewpirce);

                DbObject ob = new DbObject();
                ob.Add("main_table", tableMain);
                ob.Add("sub_table", tableSub);
                ob.Add("sub_table2", tableSize);
                ret.Data = JsonHelper.ModelToJson(ob);
            }
            return ret;
        }
    }
}
