/*
 * Serves print requests for a goods cutting sheet in seven-size and ten-size layouts, each with a
 * multi-header variant. Each method reads the record id and names temp tables from GetTempTable
 * plus M and S, and also G for multi-header. It then makes a single DAPrintPlanSked call, passing
 * the company and the cost and price view rights. Unlike the plan sheet, no supplier table is
 * built and no file server URL is passed. The reply is JSON holding only the table names.
 */
using Cloud.Public;
using RENVAREX.Print.DataAccess;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.Print.BusinessLogic
{
    [ApiAttr("打印商品裁床单")]
    public class BLPrintPlanSked : PrintPublic
    {
        /// <summary>
        /// Seven-size cutting sheet: two temp tables are named, and both come back as main_table
        /// and sub_table.
        /// </summary>
        [ApiAttr("business.print.plansked.seven.get", "打印商品裁床单(七尺码)")]
        public CloudDataEntity GetPrintPlanSkedSevenSizeTable()
        {
            CloudDataEntity ret = new CloudDataEntity();

            using (DbBase db = self.GetDbBase())
            {
                // The id of the record to print; it is passed straight to the DA with no check
                // here.
                string strMasterID = self.Get("id").Value;
                //主表
                string tableMain = self.GetTempTable + "M";
                //子表
                string tableSub = self.GetTempTable + "S";

                // Both view rights come from the current menu power and are only passed through to
                // the DA.
                var byViewcost = self.GetMenuPower.byViewcost;
                var byViewpirce = self.GetMenuPower.byViewpirce;
                DAPrintPlanSked da = new DAPrintPlanSked();
                // This is a single DA call; without a supplier step, the reply has two keys
                // instead of three.
                da.GetPrintPlanSkedSevenSizeTable(db, tableMain, tableSub, strMasterID, GetCompany(), byViewcost, byViewpirce);

                DbObject ob = new DbObject();
                ob.Add("main_table", tableMain);
                ob.Add("sub_table", tableSub);
                ret.Data = JsonHelper.ModelToJson(ob);
            }

            return ret;
        }

        /// <summary>
        /// Same as the seven-size method but uses the ten-size DA query; the reply keys are
        /// identical.
        /// </summary>
        [ApiAttr("business.print.plansked.ten.get", "打印商品裁床单(十尺码)")]
        public CloudDataEntity GetPrintPlanSkedTenSizeTable()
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
                DAPrintPlanSked da = new DAPrintPlanSked();
                da.GetPrintPlanSkedTenSizeTable(db, tableMain, tableSub, strMasterID, GetCompany(), byViewcost, byViewpirce);

                DbObject ob = new DbObject();
                ob.Add("main_table", tableMain);
                ob.Add("sub_table", tableSub);
                ret.Data = JsonHelper.ModelToJson(ob);
            }

            return ret;
        }

        /// <summary>
        /// Multi-header seven-size: adds the G table, which the DA takes before the sub table and
        /// the reply lists last.
        /// </summary>
        [ApiAttr("business.print.plansked.seven.risesget", "打印商品裁床单(多抬头七尺码)")]
        public CloudDataEntity GetPrintPlanSkedRisesSevenSizeTable()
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
                DAPrintPlanSked da = new DAPrintPlanSked();
                // Argument order is main, G, sub; the reply order is main, sub, G, so don't align
                // one to the other.
                da.GetPrintPlanSkedRisesSevenSizeTable(db, tableMain, tableSize, tableSub, strMasterID, GetCompany(), byViewcost, byViewpirce);

                DbObject ob = new DbObject();
                ob.Add("main_table", tableMain);
                ob.Add("sub_table", tableSub);
                // Here sub_table2 is the G table, since the cutting sheet has no supplier table to
                // take that key.
                ob.Add("sub_table2", tableSize);
                ret.Data = JsonHelper.ModelToJson(ob);
            }
            return ret;
        }

        /// <summary>
        /// Ten-size multi-header counterpart: same three tables and the same main, G, sub argument
        /// order.
        /// </summary>
        [ApiAttr("business.print.plansked.ten.risesget", "打印商品裁床单(多抬头十尺码)")]
        public CloudDataEntity GetPrintPlanSkedRisesTenSizeTable()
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
                DAPrintPlanSked da = new DAPrintPlanSked();
                da.GetPrintPlanSkedRisesTenSizeTable(db, tableMain, tableSize, tableSub, strMasterID, GetCompany(), byViewcost, byViewpirce);

                DbObject ob = new DbObject();
                ob.Add("main_table", tableMain);
                ob.Add("sub_table", tableSub);
                ob.Add("sub_table2", tableSize);
                // The reply keys match the seven-size multi-header method, so a client can read
                // both the same way.
                ret.Data = JsonHelper.ModelToJson(ob);
            }
            return ret;
        }
    }
}
