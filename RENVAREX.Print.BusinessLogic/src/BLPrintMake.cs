/*
 * Serves the production-order print endpoints. Each public method reads the record id from the
 * request and builds result-table names from one temp-table base. It passes those names, the
 * company and the caller's cost and price viewing flags to one DAPrintMake method. It returns JSON
 * that maps fixed keys to those table names. The image variants also load supplier rows and run
 * UpdateImage on the sub table before answering. Each call opens a connection, does its work and
 * disposes it, so no state carries over between endpoints.
 */
using Cloud.Public;
using RENVAREX.Print.BusinessLogic;
using RENVAREX.Print.DataAccess;

namespace RENVAREX.Print.BusinessLogic
{
    /// <summary>
    /// All endpoints share one shape and differ only in the data-access method they call and in how
    /// many result tables they name: two for plain output, three for the grouped and image
    /// variants.
    /// </summary>
    [ApiAttr("打印生产制造单格式")]
    public class BLPrintMake : PrintPublic
    {
        #region 打印生产制造单无汇总
        /// <summary>
        /// 打印生产制造单(七尺码)
        /// </summary>
        [ApiAttr("business.print.make.seven.get", "打印生产制造单(七尺码)")]
        public CloudDataEntity GetPrintIndentSevenSizeTable()
        {
            var result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                // The request value "id" identifies the order to print and is passed on to the
                // data layer unchanged.
                var id = self.Get("id").Value;
                // Suffixes keep each result table of one request distinct: with a base name X, the
                // tables are XM for the header and XS for the lines.
                var tbm = self.GetTempTable + "M";
                var tbs = self.GetTempTable + "S";
                // Both flags come from the caller's menu rights and go to the data layer as they
                // are; this layer never checks them itself.
                var isviewcost = self.GetMenuPower.byViewcost;
                var isviewpirce = self.GetMenuPower.byViewpirce;

                var data = new DAPrintMake();
                // The data layer receives the target names before anything is returned, so the
                // names built above must match the ones added to the response below.
                data.GetPrintMakeSevenSizeTable(db, tbm, tbs, id, GetCompany(), isviewcost, isviewpirce);

                var obj = new DbObject();
                obj.Add("main_table", tbm);
                obj.Add("sub_table", tbs);
                // The response holds only table names under the keys main_table and sub_table, not
                // rows, so the client must read the data by those names.
                result.Data = JsonHelper.ModelToJson(obj);
            }

            return result;
        }

        /// <summary>
        /// 打印生产制造单(十尺码)
        /// </summary>
        [ApiAttr("business.print.make.ten.get", "打印生产制造单(十尺码)")]
        public CloudDataEntity GetPrintIndentTenSizeTable()
        {
            var result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                var id = self.Get("id").Value;
                var tbm = self.GetTempTable + "M";
                var tbs = self.GetTempTable + "S";
                var isviewcost = self.GetMenuPower.byViewcost;
                var isviewpirce = self.GetMenuPower.byViewpirce;
               
                var data = new DAPrintMake();
                data.GetPrintMakeTenSizeTable(db, tbm, tbs, id, GetCompany(), isviewcost, isviewpirce);

                var obj = new DbObject();
                obj.Add("main_table", tbm);
                obj.Add("sub_table", tbs);
                result.Data = JsonHelper.ModelToJson(obj);
            }

            return result;
        }
        #endregion

        #region 打印生产制造单多抬头汇总
        /// <summary>
        /// 打印生产制造单(多抬头七尺码)
        /// </summary>
        [ApiAttr("business.print.make.seven.risesget", "打印生产制造单(多抬头七尺码)")]
        public CloudDataEntity GetPrintMakeRisesSevenSizeTable()
        {
            var result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                var id = self.Get("id").Value;
                var tbm = self.GetTempTable + "M";
                var tbs = self.GetTempTable + "S";
                // The grouped variants add a third table, XG, built from the same base as XM and
                // XS.
                var tbg = self.GetTempTable + "G";
                var isviewcost = self.GetMenuPower.byViewcost;
                var isviewpirce = self.GetMenuPower.byViewpirce;

                var data = new DAPrintMake();
                // The group table is passed before the sub table here (tbm, tbg, tbs), which
                // differs from the order of the response keys; swapping them would fill the wrong
                // table.
                data.GetPrintMakeRisesSevenSizeTable(db, tbm, tbg, tbs, id, GetCompany(), isviewcost, isviewpirce);

                var obj = new DbObject();
                obj.Add("main_table", tbm);
                obj.Add("sub_table", tbs);
                // The group table is exposed as sub_table2, after the line table.
                obj.Add("sub_table2", tbg);
                result.Data = JsonHelper.ModelToJson(obj);
            }

            return result;
        }

        /// <summary>
        /// 打印生产制造单(多抬头十尺码)
        /// </summary>
        [ApiAttr("business.print.make.ten.risesget", "打印生产制造单(多抬头十尺码)")]
        public CloudDataEntity GetPrintMakeRisesTenSizeTable()
        {
            var result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                var id = self.Get("id").Value;
                var tbm = self.GetTempTable + "M";
                var tbs = self.GetTempTable + "S";
                var tbg = self.GetTempTable + "G";
                var isviewcost = self.GetMenuPower.byViewcost;
                var isviewpirce = self.GetMenuPower.byViewpirce;

                var data = new DAPrintMake();
                // Same flow as the seven-size grouped variant; only the data-access method
                // differs.
                data.GetPrintMakeRisesTenSizeTable(db, tbm, tbg, tbs, id, GetCompany(), isviewcost, isviewpirce);

                var obj = new DbObject();
                obj.Add("main_table", tbm);
                obj.Add("sub_table", tbs);
                obj.Add("sub_table2", tbg);
                result.Data = JsonHelper.ModelToJson(obj);
            }

            return result;
        }
        #endregion

        #region 打印生产制造单无汇总 图片
        /// <summary>
        /// 打印生产制造单(七尺码)含图片
        /// </summary>
        [ApiAttr("business.print.make.sevenbyimage.get", "打印生产制造单(七尺码)含图片")]
        public CloudDataEntity GetPrintMakeSevenSizeTableByImage()
        {
            var result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                var id = self.Get("id").Value;
                var tbm = self.GetTempTable + "M";
                var tbs = self.GetTempTable + "S";
                // XSUP receives the supplier details for the same order id.
                var tbsup = self.GetTempTable + "SUP";

                var data = new DAPrintMake();
                var isviewcost = self.GetMenuPower.byViewcost;
                var isviewpirce = self.GetMenuPower.byViewpirce;
                // The file server URL is handed to the data layer along with the other inputs for
                // the image variant.
                data.GetPrintMakeSevenSizeTableByImage(db, tbm, tbs, id, GetCompany(), isviewcost, isviewpirce, GetFileServerUrl());
                //供应商信息
                data.GetPrintSupplier(db, tbsup, id);

                // UpdateImage works on the filled line table, so it must stay after the
                // data-access call; moving it earlier would leave it nothing to act on.
                UpdateImage(db, tbs);

                var obj = new DbObject();
                obj.Add("main_table", tbm);
                obj.Add("sub_table", tbs);
                // In the image variants sub_table2 names the supplier table, not a group table as
                // in the grouped variants.
                obj.Add("sub_table2", tbsup);
                result.Data = JsonHelper.ModelToJson(obj);
            }

            return result;
        }
        #endregion

        #region 生产制造单联系单
        /// <summary>
        /// 打印生产制造单一维含图片
        /// </summary>
        [ApiAttr("business.print.make.sevenbyimage.onedimenget", "打印生产制造单一维含图片")]
        public CloudDataEntity GetPrintMakeSevenSizeTableOneDimenByImage()
        {
            var result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                var id = self.Get("id").Value;
                var tbm = self.GetTempTable + "M";
                var tbs = self.GetTempTable + "S";
                var tbsup = self.GetTempTable + "SUP";

                var data = new DAPrintMake();
                var isviewcost = self.GetMenuPower.byViewcost;
                var isviewpirce = self.GetMenuPower.byViewpirce;
                // Apart from this data-access method, the flow matches the seven-size image
                // endpoint, including the supplier table and the image step.
                data.GetPrintMakeSevenSizeTableOneDimenByImage(db, tbm, tbs, id, GetCompany(), isviewcost, isviewpirce, GetFileServerUrl());
                //供应商信息
                data.GetPrintSupplier(db, tbsup, id);

                UpdateImage(db, tbs);

                var obj = new DbObject();
                obj.Add("main_table", tbm);
                obj.Add("sub_table", tbs);
                obj.Add("sub_table2", tbsup);
                result.Data = JsonHelper.ModelToJson(obj);
            }

            return result;
        }
        #endregion
    }
}
