/*
 * Prepares print data for goods return-to-factory documents, following the same pattern as the
 * inbound set. Each of the six endpoints reads the document id and builds temp table names from
 * this.self.GetTempTable plus M, S and, for the multi-header variants, G. It hands them, with the
 * company and the menu's cost and price view flags, to one DAPrintOutdepot method. The response
 * carries only the names, as main_table, sub_table and, where built, sub_table2. The methods
 * differ only in the DA method called and in whether the G table exists.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;
using RENVAREX.Print.DataAccess;

namespace RENVAREX.Print.BusinessLogic
{
    [ApiAttr("打印商品退厂单")]
    public class BLPrintOutdepot : PrintPublic
    {
        #region 打印七尺码
        /// <summary>
        /// Two-table variant: the DA receives tableM and tableS for the given document id.
        /// </summary>
        [ApiAttr("business.print.outdepot.seven.get", "打印商品退厂单（七尺码）")]
        public CloudDataEntity GetPrintOutdepotSevenSizeTable()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = this.self.GetDbBase())
            {
                #region 获取参数

                // The id is passed to the DA without any check in this method.
                string oStockId = this.self.Get("id").Value;
                string tableM = this.self.GetTempTable + "M";
                string tableS = this.self.GetTempTable + "S";
                // These view flags come from the current menu's permissions and are forwarded
                // unchanged. No filtering happens here.
                bool byViewCost = this.self.GetMenuPower.byViewcost;
                bool byViewPrice = this.self.GetMenuPower.byViewpirce;

                #endregion

                #region 数据库操作
                DAPrintOutdepot da = new DAPrintOutdepot();
                da.GetPrintOutdepotSevenSizeTable(db, tableM, tableS, oStockId, this.GetCompany(), byViewCost, byViewPrice);
                #endregion

                #region 返回数据

                // The response holds table names, not rows.
                DbObject obj = new DbObject();
                obj.Add("main_table", tableM);
                obj.Add("sub_table", tableS);
                result.Data = JsonHelper.ModelToJson(obj);
                #endregion
            }
            return result;
        }
        #endregion

        #region 打印十尺码
        /// <summary>
        /// Same flow as the seven-size method, calling GetPrintOutdepotTenSizeTable instead.
        /// </summary>
        [ApiAttr("business.print.outdepot.ten.get", "打印商品退厂单（十尺码）")]
        public CloudDataEntity GetPrintOutdepotTenSizeTable()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = this.self.GetDbBase())
            {
                #region 获取参数

                string oStockId = this.self.Get("id").Value;
                string tableM = this.self.GetTempTable + "M";
                string tableS = this.self.GetTempTable + "S";
                bool byViewCost = this.self.GetMenuPower.byViewcost;
                bool byViewPrice = this.self.GetMenuPower.byViewpirce;

                #endregion

                #region 数据库操作
                DAPrintOutdepot da = new DAPrintOutdepot();
                // The argument order is tableM then tableS, matching the keys set below.
                da.GetPrintOutdepotTenSizeTable(db, tableM, tableS, oStockId, this.GetCompany(), byViewCost, byViewPrice);
                #endregion

                #region 返回数据

                DbObject obj = new DbObject();
                obj.Add("main_table", tableM);
                obj.Add("sub_table", tableS);
                result.Data = JsonHelper.ModelToJson(obj);
                #endregion
            }
            return result;
        }
        #endregion



        #region 打印七尺码(多抬头)
        /// <summary>
        /// Three-table variant: a G-suffixed name is built and returned as sub_table2.
        /// </summary>
        [ApiAttr("business.print.outdepot.seven.risesget", "打印商品退厂单(多抬头七尺码)")]
        public CloudDataEntity GetPrintOutdepotRisesSevenSizeTable()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = this.self.GetDbBase())
            {
                #region 获取参数

                string oStockId = this.self.Get("id").Value;
                string tableM = this.self.GetTempTable + "M";
                string tableS = this.self.GetTempTable + "S";
                string tableG = this.self.GetTempTable + "G";
                bool byViewCost = this.self.GetMenuPower.byViewcost;
                bool byViewPrice = this.self.GetMenuPower.byViewpirce;

                #endregion

                #region 数据库操作
                DAPrintOutdepot da = new DAPrintOutdepot();
                // The DA takes tableM, tableG, tableS in that order, while the response maps S to
                // sub_table and G to sub_table2. Keep both orders matched when editing.
                da.GetPrintOutdepotRisesSevenSizeTable(db, tableM, tableG, tableS, oStockId, this.GetCompany(), byViewCost, byViewPrice);
                #endregion

                #region 返回数据

                DbObject obj = new DbObject();
                obj.Add("main_table", tableM);
                obj.Add("sub_table", tableS);
                // Example: if GetTempTable yields "T1", the keys hold "T1M", "T1S" and "T1G".
                obj.Add("sub_table2", tableG);
                result.Data = JsonHelper.ModelToJson(obj);
                #endregion
            }
            return result;
        }
        #endregion

        #region 打印十尺码(多抬头)
        /// <summary>
        /// Same three-table flow as the multi-header seven-size method, calling
        /// GetPrintOutdepotRisesTenSizeTable.
        /// </summary>
        [ApiAttr("business.print.outdepot.ten.risesget", "打印商品退厂单(多抬头十尺码)")]
        public CloudDataEntity GetPrintOutdepotRisesTenSizeTable()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = this.self.GetDbBase())
            {
                #region 获取参数

                string oStockId = this.self.Get("id").Value;
                string tableM = this.self.GetTempTable + "M";
                string tableS = this.self.GetTempTable + "S";
                string tableG = this.self.GetTempTable + "G";
                bool byViewCost = this.self.GetMenuPower.byViewcost;
                bool byViewPrice = this.self.GetMenuPower.byViewpirce;

                #endregion

                #region 数据库操作
                DAPrintOutdepot da = new DAPrintOutdepot();
                // Same G-before-S argument order as the other multi-header calls.
                da.GetPrintOutdepotRisesTenSizeTable(db, tableM, tableG, tableS, oStockId, this.GetCompany(), byViewCost, byViewPrice);
                #endregion

                #region 返回数据

                DbObject obj = new DbObject();
                obj.Add("main_table", tableM);
                obj.Add("sub_table", tableS);
                obj.Add("sub_table2", tableG);
                result.Data = JsonHelper.ModelToJson(obj);
                #endregion
            }
            return result;
        }
        #endregion

        #region 打印十五尺码(多抬头)
        /// <summary>
        /// Same three-table flow, calling GetPrintOutdepotRisesTenFveSizeTable. The method name and
        /// the DA name are spelled alike, so rename both together.
        /// </summary>
        [ApiAttr("business.print.outdepot.tenfive.risesget", "打印商品退厂单(多抬头十五尺码)")]
        public CloudDataEntity GetPrintOutdepotRisesTenFveSizeTable()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = this.self.GetDbBase())
            {
                #region 获取参数

                string oStockId = this.self.Get("id").Value;
                string tableM = this.self.GetTempTable + "M";
                string tableS = this.self.GetTempTable + "S";
                string tableG = this.self.GetTempTable + "G";
                bool byViewCost = this.self.GetMenuPower.byViewcost;
                bool byViewPrice = this.self.GetMenuPower.byViewpirce;

                #endregion

                #region 数据库操作
                DAPrintOutdepot da = new DAPrintOutdepot();
                // Argument order tableM, tableG, tableS; the response keys below follow S then G.
                da.GetPrintOutdepotRisesTenFveSizeTable(db, tableM, tableG, tableS, oStockId, this.GetCompany(), byViewCost, byViewPrice);
                #endregion

                #region 返回数据

                DbObject obj = new DbObject();
                obj.Add("main_table", tableM);
                obj.Add("sub_table", tableS);
                obj.Add("sub_table2", tableG);
                result.Data = JsonHelper.ModelToJson(obj);
                #endregion
            }
            return result;
        }
        #endregion
        #region 按款汇总
        /// <summary>
        /// Two-table variant that calls GetPrintOutdepotByStyleTable. No G table is built, so the
        /// response has no sub_table2.
        /// </summary>
        [ApiAttr("business.print.outdepot.style.get", "打印商品退厂单按款汇总")]
        public CloudDataEntity GetPrintOutdepotByStyleTable()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = this.self.GetDbBase())
            {
                #region 获取参数

                string oStockId = this.self.Get("id").Value;
                string tableM = this.self.GetTempTable + "M";
                string tableS = this.self.GetTempTable + "S";
                bool byViewCost = this.self.GetMenuPower.byViewcost;
                bool byViewPrice = this.self.GetMenuPower.byViewpirce;

                #endregion

                #region 数据库操作
                DAPrintOutdepot da = new DAPrintOutdepot();
                // The same company and permission flags are passed as in the size-grid variants.
                da.GetPrintOutdepotByStyleTable(db, tableM, tableS, oStockId, this.GetCompany(), byViewCost, byViewPrice);
                #endregion

                #region 返回数据

                DbObject obj = new DbObject();
                obj.Add("main_table", tableM);
                obj.Add("sub_table", tableS);
                result.Data = JsonHelper.ModelToJson(obj);
                #endregion
            }
            return result;
        }
        #endregion
    
    
    }
}
