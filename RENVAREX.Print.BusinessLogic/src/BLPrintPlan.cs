/*
 * Serves print requests for a goods plan sheet in seven-size and ten-size layouts, each with a
 * multi-header variant, plus a seven-size variant with images. Each method opens a DbBase and
 * reads the record id from the request. It builds temp table names by appending a suffix to
 * GetTempTable and hands them, with the company, the two view rights and the file server URL, to
 * DAPrintPlan. GetPrintSupplier is then called for a separate supplier table. The reply is JSON
 * holding only the table names under fixed keys, not any rows.
 */
using Cloud.Public;
using RENVAREX.Print.DataAccess;
using Cloud.Public.BusinessLogic;
using Cloud.Public.Entity;
using System.Data;

namespace RENVAREX.Print.BusinessLogic
{
    [ApiAttr("打印商品计划单")]
    public class BLPrintPlan : PrintPublic
    {
        /// <summary>
        /// Seven-size plan sheet: one DA call for the main and sub tables, a second for the
        /// supplier table, so three names go back.
        /// </summary>
        [ApiAttr("business.print.plan.seven.get", "打印商品计划单(七尺码)")]
        public CloudDataEntity GetPrintPlanSevenSizeTable()
        {
            CloudDataEntity ret = new CloudDataEntity();

            // The same db object is shared by both DA calls and is disposed when the block ends,
            // after the names have been serialized.
            using (DbBase db = self.GetDbBase())
            {
                // The same id goes to both DA calls, so the main, sub and supplier tables all come
                // from one plan record.
                string strMasterID = self.Get("id").Value;
                //主表
                string tableMain = self.GetTempTable + "M";
                //子表
                string tableSub = self.GetTempTable + "S";
                //供应商表
                string tableSupplier = self.GetTempTable + "SUP";
                DAPrintPlan da = new DAPrintPlan();
                // The cost and price view rights are only passed on; this layer does no filtering
                // of its own.
                var byViewcost = self.GetMenuPower.byViewcost;
                var byViewpirce = self.GetMenuPower.byViewpirce;
                da.GetPrintPlanSevenSizeTable(db, tableMain, tableSub, strMasterID, GetCompany(), byViewcost, byViewpirce, GetFileServerUrl());
                da.GetPrintSupplier(db, tableSupplier, strMasterID);

                DbObject ob = new DbObject();
                // The keys are fixed. Here sub_table2 is the supplier table, while the
                // multi-header methods below use sub_table2 for the G table and sub_table3 for
                // suppliers.
                ob.Add("main_table", tableMain);
                ob.Add("sub_table", tableSub);
                ob.Add("sub_table2", tableSupplier);
                ret.Data = JsonHelper.ModelToJson(ob);
            }

            return ret;
        }

        /// <summary>
        /// Same steps as the seven-size method, but with the ten-size DA query; the reply has the
        /// same three keys.
        /// </summary>
        [ApiAttr("business.print.plan.ten.get", "打印商品计划单(十尺码)")]
        public CloudDataEntity GetPrintPlanTenSizeTable()
        {
            CloudDataEntity ret = new CloudDataEntity();

            using (DbBase db = self.GetDbBase())
            {
                string strMasterID = self.Get("id").Value;
                //主表
                string tableMain = self.GetTempTable + "M";
                //子表
                string tableSub = self.GetTempTable + "S";
                //供应商表
                string tableSupplier = self.GetTempTable + "SUP";
                var byViewcost = self.GetMenuPower.byViewcost;
                var byViewpirce = self.GetMenuPower.byViewpirce;
                DAPrintPlan da = new DAPrintPlan();
                string style = ConfigHelper.GetValue("FileServerUrl") + "/UploadFiles/styleimage/";
                da.GetPrintPlanTenSizeTable(db, tableMain, tableSub, strMasterID, GetCompany(), byViewcost, byViewpirce, GetFileServerUrl());
                da.GetPrintSupplier(db, tableSupplier, strMasterID);

                DbObject ob = new DbObject();
                ob.Add("main_table", tableMain);
                ob.Add("sub_table", tableSub);
                ob.Add("sub_table2", tableSupplier);
                ret.Data = JsonHelper.ModelToJson(ob);
            }

            return ret;
        }

        /// <summary>
        /// Multi-header seven-size: a fourth temp table with the G suffix is named, and the reply
        /// grows to four keys.
        /// </summary>
        [ApiAttr("business.print.plan.seven.risesget", "打印商品计划单(多抬头七尺码)")]
        public CloudDataEntity GetPrintPlanRisesSevenSizeTable()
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

                string tableSupplier = self.GetTempTable + "SUP";

                var byViewcost = self.GetMenuPower.byViewcost;
                var byViewpirce = self.GetMenuPower.byViewpirce;
                DAPrintPlan da = new DAPrintPlan();

                // The DA takes tableSize before tableSub, the reverse of the reply key order
                // below, so keep this argument order when editing.
                da.GetPrintPlanRisesSevenSizeTable(db, tableMain, tableSize, tableSub, strMasterID, GetCompany(), byViewcost, byViewpirce, GetFileServerUrl());
                // The supplier table is filled by its own call, as in the plain layouts, but it is
                // returned under a different key.
                da.GetPrintSupplier(db, tableSupplier, strMasterID);


                DbObject ob = new DbObject();
                ob.Add("main_table", tableMain);
                ob.Add("sub_table", tableSub);
                // A client that reads sub_table2 as suppliers in the plain layouts must read
                // sub_table3 here, because sub_table2 now carries the G table.
                ob.Add("sub_table2", tableSize);
                ob.Add("sub_table3", tableSupplier);
                ret.Data = JsonHelper.ModelToJson(ob);
            }
            return ret;
        }

        /// <summary>
        /// Ten-size counterpart of the multi-header method above: same four tables, same argument
        /// order and same four reply keys.
        /// </summary>
        [ApiAttr("business.print.plan.ten.risesget", "打印商品计划单(多抬头十尺码)")]
        public CloudDataEntity GetPrintPlanRisesTenSizeTable()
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
                string tableSupplier = self.GetTempTable + "SUP";
                var byViewcost = self.GetMenuPower.byViewcost;
                var byViewpirce = self.GetMenuPower.byViewpirce;
                DAPrintPlan da = new DAPrintPlan();
                // As in the seven-size multi-header call, the G table name comes before the sub
                // table name.
                da.GetPrintPlanRisesTenSizeTable(db, tableMain, tableSize, tableSub, strMasterID, GetCompany(), byViewcost, byViewpirce, GetFileServerUrl());
                da.GetPrintSupplier(db, tableSupplier, strMasterID);


                DbObject ob = new DbObject();
                ob.Add("main_table", tableMain);
                ob.Add("sub_table", tableSub);
                ob.Add("sub_table2", tableSize);
                ob.Add("sub_table3", tableSupplier);
                ret.Data = JsonHelper.ModelToJson(ob);
            }
            return ret;
        }

        /// <summary>
        /// Same steps and reply keys as GetPrintPlanSevenSizeTable, with one extra UpdateImage pass
        /// on the sub table.
        /// </summary>
        [ApiAttr("business.print.plan.sevenbyimage.get", "打印商品计划单(七尺码)含图片")]
        public CloudDataEntity GetPrintPlanSevenSizeTableByImage()
        {
            CloudDataEntity ret = new CloudDataEntity();

            using (DbBase db = self.GetDbBase())
            {
                string strMasterID = self.Get("id").Value;
                //主表
                string tableMain = self.GetTempTable + "M";
                //子表
                string tableSub = self.GetTempTable + "S";
                //供应商表
                string tableSupplier = self.GetTempTable + "SUP";
                DAPrintPlan da = new DAPrintPlan();
                var byViewcost = self.GetMenuPower.byViewcost;
                var byViewpirce = self.GetMenuPower.byViewpirce;
                da.GetPrintPlanSevenSizeTable(db, tableMain, tableSub, strMasterID, GetCompany(), byViewcost, byViewpirce, GetFileServerUrl());
                da.GetPrintSupplier(db, tableSupplier, strMasterID);
                // This runs after both DA calls and is given only the sub table, so the main and
                // supplier tables are untouched by it.
                UpdateImage(db, tableSub);

                DbObject ob = new DbObject();
                ob.Add("main_table", tableMain);
                ob.Add("sub_table", tableSub);
                ob.Add("sub_table2", tableSupplier);
                ret.Data = JsonHelper.ModelToJson(ob);
            }

            return ret;
        }
    }
}
