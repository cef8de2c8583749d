/*
 * Builds the print data for cross-region transfer documents (跨区调拨单), with receipt (收货单) and
 * difference (差异单) variants. Every public method follows one pattern. It opens a DbBase and reads
 * the document id from the request. It then derives temp table names by appending a one-letter
 * suffix to self.GetTempTable and passes them, with the company and the user's two view flags, to
 * the DAPrintMSell method of matching name. The response carries only those table names as JSON
 * under fixed keys, not any rows, so whatever consumes it must read the rows from the named
 * tables. The methods share no fields and need no call order.
 */
using RENVAREX.Print.DataAccess;
using Cloud.Public;
/// <summary>
/// 打印商品跨区调拨单
/// </summary>
namespace RENVAREX.Print.BusinessLogic
{
    /// <summary>
    /// The class attribute holds only a label, while each method's attribute adds a dotted key
    /// first; every key in this class is different, so the key is what tells the endpoints apart.
    /// </summary>
    [ApiAttr("打印商品跨区调拨单")]
    public class BLPrintMSell : PrintPublic
    {
        #region 打印商品跨区调拨单(一维)
        /// <summary>
        /// 打印商品跨区调拨单(一维)
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.print.msell.onedime.get", "打印商品跨区调拨单(一维)")]
        public CloudDataEntity GetPrintMSellSizeByOneDime()
        {
            // resInfo is declared outside the using block so it can still be returned after the
            // database handle is disposed; only its Data property is ever set.
            CloudDataEntity resInfo = new CloudDataEntity();
            // The using block disposes dbBase when the method leaves, including when the
            // data-access call throws; in that case the exception propagates and nothing is
            // returned.
            using (DbBase dbBase = self.GetDbBase())
            {
                // The id stays a string and is passed on unchanged; no parsing or range check
                // happens at this layer.
                string _id = self.Get("id").Value;
                // Both names share the GetTempTable base and differ only by suffix, so the two
                // roles never collide: with a base of tmp01 the main table is tmp01M and the sub
                // table tmp01S.
                string _temptablem = this.self.GetTempTable + "M";
                string _temptables = this.self.GetTempTable + "S";
                // The two permission flags are not checked here. They are handed to the
                // data-access call, so this method never refuses a request for lack of them, and
                // what they change is decided in DAPrintMSell.
                bool _byViewcost = this.self.GetMenuPower.byViewcost;
                bool _byViewpirce = this.self.GetMenuPower.byViewpirce;

                var da = new DAPrintMSell();
                // This endpoint calls GetPrintMSellSevenSizeByOneDime with the same argument order
                // as the seven-size endpoint: main table, sub table, id, company, then the two
                // flags.
                da.GetPrintMSellSevenSizeByOneDime(dbBase, _temptablem, _temptables, _id, this.GetCompany(), _byViewcost, _byViewpirce);
                var datas = new DbObject();
                datas.Add("main_table", _temptablem);
                datas.Add("sub_table", _temptables);
                // The keys main_table and sub_table are what the consumer looks up, so renaming
                // either one changes the response contract for every endpoint that shares it.
                resInfo.Data = datas.ModelToJson();
            }
            return resInfo;
        }
        #endregion
        #region 打印商品跨区调拨单(七尺码)
        /// <summary>
        /// 打印商品跨区调拨单(七尺码)
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.print.msell.seven.get", "打印商品跨区调拨单(七尺码)")]
        public CloudDataEntity GetPrintMSellSevenSizeTable()
        {
            CloudDataEntity resInfo = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                string _id = self.Get("id").Value;
                string _temptablem = this.self.GetTempTable + "M";
                string _temptables = this.self.GetTempTable + "S";
                bool _byViewcost = this.self.GetMenuPower.byViewcost;
                bool _byViewpirce = this.self.GetMenuPower.byViewpirce;

                var da = new DAPrintMSell();
                // Same argument order as the one-dimension call: main table first, then sub table.
                da.GetPrintMSellSevenSizeTable(dbBase, _temptablem, _temptables, _id, this.GetCompany(), _byViewcost, _byViewpirce);
                var datas = new DbObject();
                datas.Add("main_table", _temptablem);
                datas.Add("sub_table", _temptables);
                resInfo.Data = datas.ModelToJson();
            }
            return resInfo;
        }
        #endregion
        #region 打印商品跨区调拨单(十尺码)
        /// <summary>
        /// 打印商品跨区调拨单(十尺码)
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.print.msell.ten.get", "打印商品跨区调拨单(十尺码)")]
        public CloudDataEntity GetPrintMSellTenSizeTable()
        {
            CloudDataEntity resInfo = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                string _id = self.Get("id").Value;
                string _temptablem = this.self.GetTempTable + "M";
                string _temptables = this.self.GetTempTable + "S";

                bool _byViewcost = this.self.GetMenuPower.byViewcost;
                bool _byViewpirce = this.self.GetMenuPower.byViewpirce;

                var da = new DAPrintMSell();
                // Same argument shape as the seven-size call; only the data-access method differs.
                da.GetPrintMSellTenSizeTable(dbBase, _temptablem, _temptables, _id, this.GetCompany(), _byViewcost, _byViewpirce);
                var datas = new DbObject();
                datas.Add("main_table", _temptablem);
                datas.Add("sub_table", _temptables);
                resInfo.Data = datas.ModelToJson();
            }
            return resInfo;
        }
        #endregion
        #region 打印商品跨区调拨单(七尺码)
        /// <summary>
        /// 打印商品跨区调拨单(七尺码)
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.print.msell.seven.risesget", "打印商品跨区调拨单(多抬头七尺码)")]
        public CloudDataEntity GetPrintMSellRisesSevenSizeTable()
        {
            CloudDataEntity resInfo = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                string _id = self.Get("id").Value;
                string _temptablem = this.self.GetTempTable + "M";
                string _temptables = this.self.GetTempTable + "S";
                // The multi-header (多抬头) variants add a third table with suffix G; with a base of
                // tmp01 it is tmp01G.
                string _temptableg = this.self.GetTempTable + "G";
                bool _byViewcost = this.self.GetMenuPower.byViewcost;
                bool _byViewpirce = this.self.GetMenuPower.byViewpirce;

                var da = new DAPrintMSell();
                // Here the argument order is main, G table, then S table, while the response below
                // lists sub_table (S) before sub_table2 (G). Swapping the two names in this call
                // would give the data-access method each table in the other's place.
                da.GetPrintMSellRisesSevenSizeTable(dbBase, _temptablem, _temptableg, _temptables, _id, this.GetCompany(), _byViewcost, _byViewpirce);
                var datas = new DbObject();
                datas.Add("main_table", _temptablem);
                datas.Add("sub_table", _temptables);
                // Only the multi-header endpoints return sub_table2; the single-header ones return
                // just two keys.
                datas.Add("sub_table2", _temptableg);
                resInfo.Data = datas.ModelToJson();
            }
            return resInfo;
        }
        #endregion
        #region 打印商品跨区调拨单(十尺码)
        /// <summary>
        /// 打印商品跨区调拨单(十尺码)
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.print.msell.ten.risesget", "打印商品跨区调拨单(多抬头十尺码)")]
        public CloudDataEntity GetPrintMSellRisesTenSizeTable()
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
                var da = new DAPrintMSell();
                // Same main, G, S argument order as the seven-size multi-header call.
                da.GetPrintMSellRisesTenSizeTable(dbBase, _temptablem, _temptableg, _temptables, _id, this.GetCompany(), _byViewcost, _byViewpirce);
                var datas = new DbObject();
                datas.Add("main_table", _temptablem);
                datas.Add("sub_table", _temptables);
                datas.Add("sub_table2", _temptableg);
                resInfo.Data = datas.ModelToJson();
            }
            return resInfo;
        }
        #endregion
        #region 打印商品跨区调拨单(十五尺码)
        /// <summary>
        /// 打印商品跨区调拨单(十五尺码)
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.print.msell.tenfive.risesget", "打印商品跨区调拨单(多抬头十五尺码)")]
        public CloudDataEntity GetPrintMSellRisesTenFiveSizeTable()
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
                var da = new DAPrintMSell();
                // Same main, G, S argument order as the other multi-header calls.
                da.GetPrintMSellRisesTenFiveSizeTable(dbBase, _temptablem, _temptableg, _temptables, _id, this.GetCompany(), _byViewcost, _byViewpirce);
                var datas = new DbObject();
                datas.Add("main_table", _temptablem);
                datas.Add("sub_table", _temptables);
                datas.Add("sub_table2", _temptableg);
                resInfo.Data = datas.ModelToJson();
            }
            return resInfo;
        }
        #endregion
        #region 打印商品跨区调拨收货单(十五尺码)
        /// <summary>
        /// 打印商品跨区调拨收货单(十五尺码)
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.print.msellget.tenfive.get", "打印商品跨区调拨收货单(十五尺码)")]
        public CloudDataEntity GetPrintMSellShTenFiveSizeTable()
        {
            CloudDataEntity resInfo = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                string _id = self.Get("id").Value;
                string _temptablem = this.self.GetTempTable + "M";
                string _temptables = this.self.GetTempTable + "S";
                bool _byViewcost = this.self.GetMenuPower.byViewcost;
                bool _byViewpirce = this.self.GetMenuPower.byViewpirce;
                var da = new DAPrintMSell();
                // The receipt variant goes back to the two-table shape with no G table, so its
                // arguments are main, sub, id, company and the flags.
                da.GetPrintMSellShTenFiveSizeTable(dbBase, _temptablem, _temptables, _id, this.GetCompany(), _byViewcost, _byViewpirce);
                var datas = new DbObject();
                datas.Add("main_table", _temptablem);
                datas.Add("sub_table", _temptables);
                resInfo.Data = datas.ModelToJson();
            }
            return resInfo;
        }
        #endregion
        #region 打印商品跨区调拨收货单取扫描数量(十五尺码)
        /// <summary>
        /// 打印商品跨区调拨收货单取扫描数量(十五尺码)
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.print.msellgetsm.tenfive.get", "打印商品跨区调拨收货单取扫描数量(十五尺码)")]
        public CloudDataEntity GetPrintMSellShBySMTenFiveSizeTable()
        {
            CloudDataEntity resInfo = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                string _id = self.Get("id").Value;
                string _temptablem = this.self.GetTempTable + "M";
                string _temptables = this.self.GetTempTable + "S";
                bool _byViewcost = this.self.GetMenuPower.byViewcost;
                bool _byViewpirce = this.self.GetMenuPower.byViewpirce;
                var da = new DAPrintMSell();
                // Differs from the receipt endpoint above only in the data-access method it calls;
                // the tables, id, flags and response keys are built the same way.
                da.GetPrintMSellShBySMTenFiveSizeTable(dbBase, _temptablem, _temptables, _id, this.GetCompany(), _byViewcost, _byViewpirce);
                var datas = new DbObject();
                datas.Add("main_table", _temptablem);
                datas.Add("sub_table", _temptables);
                resInfo.Data = datas.ModelToJson();
            }
            return resInfo;
        }
        #endregion
        #region 打印商品跨区调拨差异单(十尺码)
        /// <summary>
        /// 打印商品跨区调拨差异单(十尺码)
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.print.msellcy.ten.get", "打印商品跨区调拨差异单(十尺码)")]
        public CloudDataEntity GetPrintMSellGetTenSizeTable()
        {
            CloudDataEntity resInfo = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                string _id = self.Get("id").Value;
                string _temptablem = this.self.GetTempTable + "M";
                string _temptables = this.self.GetTempTable + "S";
                bool _byViewcost = this.self.GetMenuPower.byViewcost;
                bool _byViewpirce = this.self.GetMenuPower.byViewpirce;
                var da = new DAPrintMSell();
                // The difference endpoint also uses the two-table shape; its method name says Get,
                // while its key says msellcy.
                da.GetPrintMSellGetTenSizeTable(dbBase, _temptablem, _temptables, _id, this.GetCompany(), _byViewcost, _byViewpirce);

                var datas = new DbObject();
                datas.Add("main_table", _temptablem);
                datas.Add("sub_table", _temptables);
                resInfo.Data = datas.ModelToJson();
            }
            // Nothing here inspects what the data-access call produced, so the response is the
            // same pair of names whatever was written.
            return resInfo;
        }
        #endregion
    }
}
