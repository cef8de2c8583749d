/*
 * Builds the print data for warehouse-to-store transfer notices (仓店调拨通知单) in seven-, ten- and
 * fifteen-size layouts, some of them multi-header. Each public method opens a DbBase, reads the
 * document id from the request and forms temp table names by adding the suffixes M, S and, in the
 * multi-header methods, G to self.GetTempTable. It passes these, with the company and two view
 * flags, to the DAPrintMovePlan method of matching name. The response holds only the table names
 * as JSON, and the methods keep no shared state.
 */
using RENVAREX.Print.DataAccess;
using Cloud.Public;
/// <summary>
/// 打印商品仓店调拨通知单
/// </summary>
namespace RENVAREX.Print.BusinessLogic
{
    [ApiAttr("打印商品仓店调拨通知单")]
    public class BLPrintMovePlan : PrintPublic
    {
        #region 打印商品仓店调拨通知单(七尺码)
        /// <summary>
        /// 打印商品仓店调拨通知单(七尺码)
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.print.moveplan.seven.get", "打印商品仓店调拨通知单(七尺码)")]
        public CloudDataEntity GetPrintMovePlanSevenSizeTable()
        {
            CloudDataEntity resInfo = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                // The id is forwarded as an unparsed string; validation, if any, happens below
                // this layer.
                string _id = self.Get("id").Value;
                // The suffixes separate the roles under one base: tmp01 yields tmp01M for main and
                // tmp01S for sub.
                string _temptablem = this.self.GetTempTable + "M";
                string _temptables = this.self.GetTempTable + "S";

                // Neither flag gates the request here; both are handed to DAPrintMovePlan, which
                // decides what they hide.
                bool _byViewcost = this.self.GetMenuPower.byViewcost;
                bool _byViewpirce = this.self.GetMenuPower.byViewpirce;

                var da = new DAPrintMovePlan();
                // Argument order is main table, sub table, id, company, cost flag, then price
                // flag.
                da.GetPrintMovePlanSevenSizeTable(dbBase, _temptablem, _temptables, _id, this.GetCompany(), _byViewcost, _byViewpirce);
                var datas = new DbObject();
                datas.Add("main_table", _temptablem);
                datas.Add("sub_table", _temptables);
                resInfo.Data = datas.ModelToJson();
            }
            return resInfo;
        }
        #endregion
        #region 打印商品仓店调拨通知单(十尺码)
        /// <summary>
        /// 打印商品仓店调拨通知单(十尺码)
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.print.moveplan.ten.get", "打印商品仓店调拨通知单(十尺码)")]
        public CloudDataEntity GetPrintMovePlanTenSizeTable()
        {
            CloudDataEntity resInfo = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                string _id = self.Get("id").Value;
                string _temptablem = this.self.GetTempTable + "M";
                string _temptables = this.self.GetTempTable + "S";
                bool _byViewcost = this.self.GetMenuPower.byViewcost;
                bool _byViewpirce = this.self.GetMenuPower.byViewpirce;
                var da = new DAPrintMovePlan();
                // Same argument order as the seven-size call; only the data-access method differs.
                da.GetPrintMovePlanTenSizeTable(dbBase, _temptablem, _temptables, _id, this.GetCompany(), _byViewcost, _byViewpirce);
                var datas = new DbObject();
                datas.Add("main_table", _temptablem);
                datas.Add("sub_table", _temptables);
                resInfo.Data = datas.ModelToJson();
            }
            return resInfo;
        }
        #endregion
        #region 打印商品仓店调拨通知单(七尺码)
        /// <summary>
        /// 打印商品仓店调拨通知单(七尺码)
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.print.moveplan.seven.risesget", "打印商品仓店调拨通知单(多抬头七尺码)")]
        public CloudDataEntity GetPrintMovePlanRisesSevenSizeTable()
        {
            CloudDataEntity resInfo = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                string _id = self.Get("id").Value;
                string _temptablem = this.self.GetTempTable + "M";
                string _temptables = this.self.GetTempTable + "S";
                // The multi-header layouts add a G table; with a base of tmp01 it is tmp01G.
                string _temptableg = this.self.GetTempTable + "G";
                bool _byViewcost = this.self.GetMenuPower.byViewcost;
                bool _byViewpirce = this.self.GetMenuPower.byViewpirce;

                var da = new DAPrintMovePlan();
                // The G name is passed before the S name in this call, the opposite of the
                // response key order below. Changing one order without the other would swap what
                // sub_table and sub_table2 refer to.
                da.GetPrintMovePlanRisesSevenSizeTable(dbBase, _temptablem, _temptableg, _temptables, _id, this.GetCompany(), _byViewcost, _byViewpirce);
                var datas = new DbObject();
                datas.Add("main_table", _temptablem);
                datas.Add("sub_table", _temptables);
                // sub_table2 exists only for multi-header layouts, so the single-header responses
                // from this class carry two keys.
                datas.Add("sub_table2", _temptableg);
                resInfo.Data = datas.ModelToJson();
            }
            return resInfo;
        }
        #endregion
        #region 打印商品仓店调拨通知单(十尺码)
        /// <summary>
        /// 打印商品仓店调拨通知单(十尺码)
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.print.moveplan.ten.risesget", "打印商品仓店调拨通知单(多抬头十尺码)")]
        public CloudDataEntity GetPrintMovePlanRisesTenSizeTable()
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
                var da = new DAPrintMovePlan();
                // Same main, G, S argument order as the seven-size multi-header call.
                da.GetPrintMovePlanRisesTenSizeTable(dbBase, _temptablem, _temptableg, _temptables, _id, this.GetCompany(), _byViewcost, _byViewpirce);
                var datas = new DbObject();
                datas.Add("main_table", _temptablem);
                datas.Add("sub_table", _temptables);
                datas.Add("sub_table2", _temptableg);
                resInfo.Data = datas.ModelToJson();
            }
            return resInfo;
        }
        #endregion
        #region 打印商品仓店调拨通知单(十五尺码)
        /// <summary>
        /// 打印商品仓店调拨通知单(十五尺码)
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.print.moveplan.tenfive.risesget", "打印商品仓店调拨通知单(多抬头十五尺码)")]
        public CloudDataEntity GetPrintMovePlanRisesTenFiveSizeTable()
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
                var da = new DAPrintMovePlan();
                // Same main, G, S argument order as the other multi-header calls.
                da.GetPrintMovePlanRisesTenFiveSizeTable(dbBase, _temptablem, _temptableg, _temptables, _id, this.GetCompany(), _byViewcost, _byViewpirce);
                var datas = new DbObject();
                datas.Add("main_table", _temptablem);
                datas.Add("sub_table", _temptables);
                datas.Add("sub_table2", _temptableg);
                resInfo.Data = datas.ModelToJson();
            }
            // If the data-access call throws, the using block still disposes dbBase and the
            // exception propagates; resInfo is returned only on success.
            return resInfo;
        }
        #endregion
    }
}
