/*
 * Builds the print data for cross-region transfer notices (跨区调拨通知单) in seven-, ten- and
 * fifteen-size layouts, some of them multi-header. Each public method opens a DbBase, reads the
 * document id from the request and derives temp table names from self.GetTempTable with the
 * suffixes M, S and, in the multi-header methods, G. It hands these, with the company and two view
 * flags, to the DAPrintMSellPlan method of matching name. The response holds only the table names
 * as JSON, never rows, and the methods share no state.
 */
using RENVAREX.Print.DataAccess;
using Cloud.Public;
/// <summary>
/// 打印商品跨区调拨通知单
/// </summary>
namespace RENVAREX.Print.BusinessLogic
{
    /// <summary>
    /// The class attribute carries only a label; each method's attribute adds its own dotted key,
    /// and no two keys in this class are the same.
    /// </summary>
    [ApiAttr("打印商品跨区调拨通知单")]
    public class BLPrintMSellPlan : PrintPublic
    {
        #region 打印商品跨区调拨通知单(七尺码)
        /// <summary>
        /// 打印商品跨区调拨通知单(七尺码)
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.print.msellplan.seven.get", "打印商品跨区调拨通知单(七尺码)")]
        public CloudDataEntity GetPrintMSellPlanSevenSizeTable()
        {
            CloudDataEntity resInfo = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                // The id is passed to the data-access layer as a raw string, with no check at this
                // level.
                string _id = self.Get("id").Value;
                // One base name with distinct suffixes keeps the tables apart: a base of tmp01
                // gives tmp01M and tmp01S.
                string _temptablem = this.self.GetTempTable + "M";
                string _temptables = this.self.GetTempTable + "S";
                // The flags are not enforced here. They only travel to the data-access call, so
                // any effect they have on cost or price columns is decided there.
                bool _byViewcost = this.self.GetMenuPower.byViewcost;
                bool _byViewpirce = this.self.GetMenuPower.byViewpirce;

                var da = new DAPrintMSellPlan();
                // Argument order is main table, sub table, id, company, then the two flags,
                // matching the other single-header calls.
                da.GetPrintMSellPlanSevenSizeTable(dbBase, _temptablem, _temptables, _id, this.GetCompany(), _byViewcost, _byViewpirce);
                var datas = new DbObject();
                datas.Add("main_table", _temptablem);
                datas.Add("sub_table", _temptables);
                resInfo.Data = datas.ModelToJson();
            }
            return resInfo;
        }
        #endregion
        #region 打印商品跨区调拨通知单(十尺码)
        /// <summary>
        /// 打印商品跨区调拨通知单(十尺码)
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.print.msellplan.ten.get", "打印商品跨区调拨通知单(十尺码)")]
        public CloudDataEntity GetPrintMSellPlanTenSizeTable()
        {
            CloudDataEntity resInfo = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                string _id = self.Get("id").Value;
                string _temptablem = this.self.GetTempTable + "M";
                string _temptables = this.self.GetTempTable + "S";
                bool _byViewcost = this.self.GetMenuPower.byViewcost;
                bool _byViewpirce = this.self.GetMenuPower.byViewpirce;
                var da = new DAPrintMSellPlan();
                da.GetPrintMSellPlanTenSizeTable(dbBase, _temptablem, _temptables, _id, this.GetCompany(), _byViewcost, _byViewpirce);
                var datas = new DbObject();
                datas.Add("main_table", _temptablem);
                datas.Add("sub_table", _temptables);
                resInfo.Data = datas.ModelToJson();
            }
            return resInfo;
        }
        #endregion
        #region 打印商品跨区调拨通知单(七尺码)
        /// <summary>
        /// 打印商品跨区调拨通知单(七尺码)
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.print.msellplan.seven.risesget", "打印商品跨区调拨通知单(多抬头七尺码)")]
        public CloudDataEntity GetPrintMSellPlanRisesSevenSizeTable()
        {
            CloudDataEntity resInfo = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                string _id = self.Get("id").Value;
                string _temptablem = this.self.GetTempTable + "M";
                string _temptables = this.self.GetTempTable + "S";
                // The multi-header variants need a third table; with a base of tmp01 it is tmp01G.
                string _temptableg = this.self.GetTempTable + "G";
                bool _byViewcost = this.self.GetMenuPower.byViewcost;
                bool _byViewpirce = this.self.GetMenuPower.byViewpirce;

                var da = new DAPrintMSellPlan();
                // The G table is passed before the S table here, while the response lists S under
                // sub_table and G under sub_table2. Keep this order in step with the data-access
                // signature, or the two tables trade roles.
                da.GetPrintMSellPlanRisesSevenSizeTable(dbBase, _temptablem, _temptableg, _temptables, _id, this.GetCompany(), _byViewcost, _byViewpirce);
                var datas = new DbObject();
                datas.Add("main_table", _temptablem);
                datas.Add("sub_table", _temptables);
                // sub_table2 appears only in the multi-header responses, so the consumer has to
                // handle both two-key and three-key payloads.
                datas.Add("sub_table2", _temptableg);
                resInfo.Data = datas.ModelToJson();
            }
            return resInfo;
        }
        #endregion
        #region 打印商品跨区调拨通知单(十尺码)
        /// <summary>
        /// 打印商品跨区调拨通知单(十尺码)
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.print.msellplan.ten.risesget", "打印商品跨区调拨通知单(多抬头十尺码)")]
        public CloudDataEntity GetPrintMSellPlanRisesTenSizeTable()
        {
            CloudDataEntity resInfo = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                string _id = self.Get("id").Value;
                string _temptablem = this.self.GetTempTable + "M";
                string _temptables = this.self.GetTempTable + "S";
                string _temptableg = this.self.GetTempTable + "G";
                bool _byViewcost = this.self.GetMenuPower.byViewcost;
                bool _byViewpirce = this.self.GetMenuPower.byViewpirce;
                var da = new DAPrintMSellPlan();
                // Same main, G, S order as the seven-size multi-header call.
                da.GetPrintMSellPlanRisesTenSizeTable(dbBase, _temptablem, _temptableg, _temptables, _id, this.GetCompany(), _byViewcost, _byViewpirce);
                var datas = new DbObject();
                datas.Add("main_table", _temptablem);
                datas.Add("sub_table", _temptables);
                datas.Add("sub_table2", _temptableg);
                resInfo.Data = datas.ModelToJson();
            }
            return resInfo;
        }
        #endregion
        #region 打印商品跨区调拨通知单(十五尺码)
        /// <summary>
        /// 打印商品跨区调拨通知单(十五尺码)
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.print.msellplan.tenfive.risesget", "打印商品跨区调拨通知单(多抬头十五尺码)")]
        public CloudDataEntity GetPrintMSellPlanRisesTenFiveSizeTable()
        {
            CloudDataEntity resInfo = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                string _id = self.Get("id").Value;
                string _temptablem = this.self.GetTempTable + "M";
                string _temptables = this.self.GetTempTable + "S";
                string _temptableg = this.self.GetTempTable + "G";
                bool _byViewcost = this.self.GetMenuPower.byViewcost;
                bool _byViewpirce = this.self.GetMenuPower.byViewpirce;
                var da = new DAPrintMSellPlan();
                // Same main, G, S order as the other multi-header calls.
                da.GetPrintMSellPlanRisesTenFiveSizeTable(dbBase, _temptablem, _temptableg, _temptables, _id, this.GetCompany(), _byViewcost, _byViewpirce);
                var datas = new DbObject();
                datas.Add("main_table", _temptablem);
                datas.Add("sub_table", _temptables);
                datas.Add("sub_table2", _temptableg);
                resInfo.Data = datas.ModelToJson();
            }
            // The dbBase handle is already disposed by this point; only the names survive in the
            // response, and nothing here reports what the data-access call wrote.
            return resInfo;
        }
        #endregion
    }
}
