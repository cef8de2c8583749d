/*
 * Serves print requests for a goods delivery sheet. It offers seven-size and ten-size layouts, a
 * ten-size layout named for ordering by style, and multi-header layouts in seven, ten and fifteen
 * sizes. Each method reads the record id and builds temp table names from GetTempTable plus M, S
 * and, for multi-header, G. It then makes one DAPrintSell call, passing the company and the cost
 * and price view rights. The reply is JSON holding only the table names.
 */
using Cloud.Public;
using RENVAREX.Print.DataAccess;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.Print.BusinessLogic
{
    [ApiAttr("打印商品发货单")]
    public class BLPrintSell : PrintPublic
    {
        /// <summary>
        /// Seven-size delivery sheet: two temp tables are named and returned as main_table and
        /// sub_table.
        /// </summary>
        [ApiAttr("business.print.sell.seven.get", "打印商品发货单(七尺码)")]
        public CloudDataEntity GetPrintSellSevenSizeTable()
        {
            CloudDataEntity ret = new CloudDataEntity();

            using (DbBase db = self.GetDbBase())
            {
                // The record id of the delivery document; it is passed to the DA with no check
                // here.
                string strMasterID = self.Get("id").Value;
                //主表
                string tableMain = self.GetTempTable + "M";
                //子表
                string tableSub = self.GetTempTable + "S";

                var byViewcost = self.GetMenuPower.byViewcost;
                var byViewpirce = self.GetMenuPower.byViewpirce;
                DAPrintSell da = new DAPrintSell();
                // The argument order is db, main, sub, id, company, then the two rights, the same
                // order as the other plain layouts.
                da.GetPrintSellSevenSizeTable(db, tableMain,tableSub, strMasterID,GetCompany(),byViewcost, byViewpirce);

                DbObject ob = new DbObject();
                ob.Add("main_table", tableMain);
                ob.Add("sub_table", tableSub);
                ret.Data = JsonHelper.ModelToJson(ob);
            }

            return ret;
        }

        /// <summary>
        /// Ten-size delivery sheet: the same steps and keys, with the ten-size DA query.
        /// </summary>
        [ApiAttr("business.print.sell.ten.get", "打印商品发货单(十尺码)")]
        public CloudDataEntity GetPrintSellTenSizeTable()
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
                DAPrintSell da = new DAPrintSell();

                da.GetPrintSellTenSizeTable(db, tableMain, tableSub, strMasterID, GetCompany(), byViewcost, byViewpirce);

                DbObject ob = new DbObject();
                ob.Add("main_table", tableMain);
                ob.Add("sub_table", tableSub);
                ret.Data = JsonHelper.ModelToJson(ob);
            }

            return ret;
        }

        /// <summary>
        /// Same inputs and reply keys as the ten-size method, but it calls the DA query named for
        /// ordering by style. Any difference in row order comes from that query.
        /// </summary>
        [ApiAttr("business.print.sell.tenorderstyle.get", "打印商品发货单(十尺码)按款式排序")]
        public CloudDataEntity GetPrintSellTenSizeOrderStyleTable()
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
                DAPrintSell da = new DAPrintSell();

                // Only the DA method changes from the plain ten-size call; the table names and
                // rights are built the same way.
                da.GetPrintSellTenSizeOrderStyleTable(db, tableMain, tableSub, strMasterID, GetCompany(), byViewcost, byViewpirce);

                DbObject ob = new DbObject();
                ob.Add("main_table", tableMain);
                ob.Add("sub_table", tableSub);
                ret.Data = JsonHelper.ModelToJson(ob);
            }

            return ret;
        }

        /// <summary>
        /// Multi-header seven-size: adds a G-suffix table for the header, colour and size code
        /// data.
        /// </summary>
        [ApiAttr("business.print.sell.seven.risesget", "打印商品发货单(多抬头七尺码)")]
        public CloudDataEntity GetPrintSellRisesSevenSizeTable()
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
                DAPrintSell da = new DAPrintSell();
                // The DA takes the G table before the sub table; the reply lists G last as
                // sub_table2.
                da.GetPrintSellRisesSevenSizeTable(db, tableMain, tableSize, tableSub, strMasterID, GetCompany(), byViewcost, byViewpirce);

                DbObject ob = new DbObject();
                ob.Add("main_table", tableMain);
                ob.Add("sub_table", tableSub);
                ob.Add("sub_table2", tableSize);
                ret.Data = JsonHelper.ModelToJson(ob);
            }
            return ret;
        }

        /// <summary>
        /// Ten-size multi-header counterpart, with the same three tables and the same argument
        /// order.
        /// </summary>
        [ApiAttr("business.print.sell.ten.risesget", "打印商品发货单(多抬头十尺码)")]
        public CloudDataEntity GetPrintSellRisesTenSizeTable()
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
                DAPrintSell da = new DAPrintSell();
                // Same argument order as the seven-size multi-header call: main, G, sub.
                da.GetPrintSellRisesTenSizeTable(db, tableMain, tableSize, tableSub, strMasterID, GetCompany(), byViewcost, byViewpirce);

                DbObject ob = new DbObject();
                ob.Add("main_table", tableMain);
                ob.Add("sub_table", tableSub);
                ob.Add("sub_table2", tableSize);
                ret.Data = JsonHelper.ModelToJson(ob);
            }
            return ret;
        }

        /// <summary>
        /// Fifteen-size multi-header layout: only the DA query differs from the ten-size
        /// multi-header method.
        /// </summary>
        [ApiAttr("business.print.sell.tenfive.risesget", "打印商品发货单(多抬头十五尺码)")]
        public CloudDataEntity GetPrintSellRisesTenFiveSizeTable()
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
                DAPrintSell da = new DAPrintSell();
                // The G table is again passed before the sub table.
                da.GetPrintSellRisesTenFiveSizeTable(db, tableMain, tableSize, tableSub, strMasterID, GetCompany(), byViewcost, byViewpirce);

                DbObject ob = new DbObject();
                ob.Add("main_table", tableMain);
                ob.Add("sub_table", tableSub);
                // The key set is the same for all three multi-header sizes, so a client can read
                // them the same way.
                ob.Add("sub_table2", tableSize);
                ret.Data = JsonHelper.ModelToJson(ob);
            }
            return ret;
        }
    }
}
