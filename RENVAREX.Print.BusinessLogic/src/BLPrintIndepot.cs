/*
 * Prepares print data for goods inbound documents. All six endpoints share one pattern. Each takes
 * the document id and builds temp table names by appending M, S and, in the three multi-header
 * variants, G to this.self.GetTempTable. It passes those names, the company from GetCompany and
 * the menu's cost and price view flags to one DAPrintIndepot method. The response carries only the
 * table names, under main_table, sub_table and, where present, sub_table2. The methods differ only
 * in the DA method called and in whether a third table exists.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;
using RENVAREX.Print.DataAccess;

namespace RENVAREX.Print.BusinessLogic
{
    [ApiAttr("打印商品入库单")]
    public class BLPrintIndepot : PrintPublic
    {
        #region 打印七尺码
        /// <summary>
        /// Two-table variant: the DA receives tableM and tableS for the given document id.
        /// </summary>
        [ApiAttr("business.print.indepot.seven.get", "打印商品入库单（七尺码）")]
        public CloudDataEntity GetPrintIndepotSevenSizeTable()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = this.self.GetDbBase())
            {
                #region 获取参数

                // The id goes to the DA without any check in this method.
                string oStockId = this.self.Get("id").Value;
                string tableM = this.self.GetTempTable + "M";
                string tableS = this.self.GetTempTable + "S";
                // The flags come from the current menu's permissions and are forwarded unchanged.
                // This method does no filtering of its own.
                bool byViewCost = this.self.GetMenuPower.byViewcost;
                bool byViewPrice = this.self.GetMenuPower.byViewpirce;

                #endregion

                #region 数据库操作
                DAPrintIndepot da = new DAPrintIndepot();
                da.GetPrintIndepotSevenSizeTable(db, tableM, tableS, oStockId, this.GetCompany(), byViewCost, byViewPrice);
                #endregion

                #region 返回数据

                // Only table names go back in the response, not rows.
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
        /// Same flow as the seven-size method, calling GetPrintIndepotTenSizeTable instead.
        /// </summary>
        [ApiAttr("business.print.indepot.ten.get", "打印商品入库单（十尺码）")]
        public CloudDataEntity GetPrintIndepotTenSizeTable()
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
                DAPrintIndepot da = new DAPrintIndepot();
                // The argument order here is tableM then tableS, which matches the keys set below.
                da.GetPrintIndepotTenSizeTable(db, tableM, tableS, oStockId, this.GetCompany(), byViewCost, byViewPrice);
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
        /// Three-table variant: a G-suffixed name is added and returned as sub_table2.
        /// </summary>
        [ApiAttr("business.print.indepot.seven.risesget", "打印商品入库单(多抬头七尺码)")]
        public CloudDataEntity GetPrintIndepotRisesSevenSizeTable()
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
                DAPrintIndepot da = new DAPrintIndepot();
                // The DA takes tableM, tableG, tableS in that order, while the response maps S to
                // sub_table and G to sub_table2. Keep the two orders matched when changing either.
                da.GetPrintIndepotRisesSevenSizeTable(db, tableM, tableG, tableS, oStockId, this.GetCompany(), byViewCost, byViewPrice);
                #endregion

                #region 返回数据

                DbObject obj = new DbObject();
                obj.Add("main_table", tableM);
                obj.Add("sub_table", tableS);
                // Example: if GetTempTable yields "T1", the response holds main_table "T1M",
                // sub_table "T1S" and sub_table2 "T1G".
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
        /// GetPrintIndepotRisesTenSizeTable.
        /// </summary>
        [ApiAttr("business.print.indepot.ten.risesget", "打印商品入库单(多抬头十尺码)")]
        public CloudDataEntity GetPrintIndepotRisesTenSizeTable()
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
                DAPrintIndepot da = new DAPrintIndepot();
                // Same G-before-S argument order as the other multi-header calls.
                da.GetPrintIndepotRisesTenSizeTable(db, tableM, tableG, tableS, oStockId, this.GetCompany(), byViewCost, byViewPrice);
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
        /// Same three-table flow, calling GetPrintIndepotRisesTenFiveSizeTable.
        /// </summary>
        [ApiAttr("business.print.indepot.tenfive.risesget", "打印商品入库单(多抬头十五尺码)")]
        public CloudDataEntity GetPrintIndepotRisesTenFiveSizeTable()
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
                DAPrintIndepot da = new DAPrintIndepot();
                // Argument order tableM, tableG, tableS; the response keys below follow S then G.
                da.GetPrintIndepotRisesTenFiveSizeTable(db, tableM, tableG, tableS, oStockId, this.GetCompany(), byViewCost, byViewPrice);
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
        /// Two-table variant that calls GetPrintIndepotByStyleTable. There is no G table, so the
        /// response has no sub_table2.
        /// </summary>
        [ApiAttr("business.print.indepot.style.get", "打印商品入库单按款汇总")]
        public CloudDataEntity GetPrintIndepotByStyleTable()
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
                DAPrintIndepot da = new DAPrintIndepot();
                // The same permission flags and company are passed as in the size-grid variants.
                da.GetPrintIndepotByStyleTable(db, tableM, tableS, oStockId, this.GetCompany(), byViewCost, byViewPrice);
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
