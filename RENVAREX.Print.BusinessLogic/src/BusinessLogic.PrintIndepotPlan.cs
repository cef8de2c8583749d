/*
 * Five endpoints build the data for printing an arrival notice and all follow one flow. Each opens
 * a database connection, reads the id request parameter and derives temporary table names from the
 * context's temp-table base name. It passes those names, the company and two view-permission flags
 * to the matching DAPrintIndepotPlan method. It then returns only the table names, as JSON, so the
 * caller can read the filled tables by name. The seven-size, ten-size and by-style variants use
 * tables suffixed M and S, and the multi-header variants add a third table suffixed G.
 */
using Cloud.Public;
using RENVAREX.Print.DataAccess;

namespace RENVAREX.Print.BusinessLogic
{
    /// <summary>
    /// 描 述 : 商品打印  
    /// </summary>
    [ApiAttr("打印商品到货通知单")]
    public class BLPrintIndepotPlan : PrintPublic
    {
        #region 获得打印商品到货通知单（有打印设置 表头/表尾 按格式处理）七尺码

        /// <summary>
        /// 获得打印商品到货通知单（有打印设置 表头/表尾 按格式处理）七尺码
        /// </summary>
        [ApiAttr("business.print.indepotplan.seven.get", "打印商品到货通知单（七尺码）")]
        public CloudDataEntity GetPrintIndepotSevenSizeTable()
        {
            // Only Data is ever set on the result. An exception from the data-access call leaves
            // the method without a result, while the using block still disposes the connection.
            CloudDataEntity result = new CloudDataEntity();

            // The connection lives only for this block and is disposed after the table names are
            // serialized.
            using (DbBase dbBase = self.GetDbBase())
            {
                string id = self.Get("id").Value;
                // The suffixes keep the names apart: with a base name of T, the main table is TM
                // and the detail table is TS.
                string tempMainTable = self.GetTempTable + "M";
                string tempSubTable = self.GetTempTable + "S";
                // Both permission flags go to the data-access layer unchanged, and no column
                // filtering happens in this class.
                bool viewcost = self.GetMenuPower.byViewcost;
                bool viewpirce = self.GetMenuPower.byViewpirce;

                DAPrintIndepotPlan daPrintIndepot = new DAPrintIndepotPlan();

                // This call has to finish before the names are returned, since the response
                // carries only the names of the tables it fills.
                daPrintIndepot.GetPrintIndepotPlanSevenSizeTable(dbBase, tempMainTable, tempSubTable, id, GetCompany(), viewcost, viewpirce);
                DbObject jsonDbObject = new DbObject();
                jsonDbObject.Add("main_table", tempMainTable);
                jsonDbObject.Add("sub_table", tempSubTable);

                // Data holds just the table names, under the keys main_table and sub_table, and
                // never the printed rows themselves.
                result.Data = JsonHelper.ModelToJson(jsonDbObject);
            }

            return result;
        }

        #endregion

        #region 获得打印商品到货通知单（有打印设置 表头/表尾 按格式处理）十尺码

        /// <summary>
        /// 获得打印商品到货通知单（有打印设置 表头/表尾 按格式处理）十尺码
        /// </summary>
        [ApiAttr("business.print.indepotplan.ten.get", "打印商品到货通知单（十尺码）")]
        public CloudDataEntity GetPrintIndepotTenSizeTable()
        {
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbBase = self.GetDbBase())
            {
                string id = self.Get("id").Value;
                string tempMainTable = self.GetTempTable + "M";
                string tempSubTable = self.GetTempTable + "S";
                bool viewcost = self.GetMenuPower.byViewcost;
                bool viewpirce = self.GetMenuPower.byViewpirce;

                DAPrintIndepotPlan daPrintIndepot = new DAPrintIndepotPlan();

                // The flow matches the seven-size method, and only the data-access call differs.
                daPrintIndepot.GetPrintIndepotPlanTenSizeTable(dbBase, tempMainTable, tempSubTable, id, GetCompany(), viewcost, viewpirce);
                DbObject jsonDbObject = new DbObject();
                jsonDbObject.Add("main_table", tempMainTable);
                jsonDbObject.Add("sub_table", tempSubTable);

                result.Data = JsonHelper.ModelToJson(jsonDbObject);
            }

            return result;
        }

        #endregion

        #region 获得打印商品到货通知单（有打印设置 表头/表尾 按格式处理）七尺码(多抬头打印,一张单子多个抬头)

        /// <summary>
        /// 获得打印商品到货通知单（有打印设置 表头/表尾 按格式处理）七尺码(多抬头打印,一张单子多个抬头)
        /// </summary>
        [ApiAttr("business.print.indepotplan.seven.risesget", "打印商品到货通知单(多抬头七尺码)")]
        public CloudDataEntity GetPrintIndepotPlanRisesSevenSizeTable()
        {
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbBase = self.GetDbBase())
            {
                string id = self.Get("id").Value;
                string tempMainTable = self.GetTempTable + "M";
                string tempSubTable = self.GetTempTable + "S";
                // The multi-header variants add a third table suffixed G, so with a base name of T
                // it is TG, reported as sub_table2.
                string tempSubTable2 = self.GetTempTable + "G";
                bool viewcost = self.GetMenuPower.byViewcost;
                bool viewpirce = self.GetMenuPower.byViewpirce;
                 

                DAPrintIndepotPlan daPrintIndepot = new DAPrintIndepotPlan();

                // The G table is passed before the S table. The JSON below maps them back to
                // sub_table2 and sub_table, so any change to this argument order must be matched
                // there.
                daPrintIndepot.GetPrintIndepotPlanRisesSevenSizeTable(dbBase, tempMainTable, tempSubTable2, tempSubTable, id, GetCompany(), viewcost, viewpirce);
                DbObject jsonDbObject = new DbObject();
                jsonDbObject.Add("main_table", tempMainTable);
                jsonDbObject.Add("sub_table", tempSubTable);
                jsonDbObject.Add("sub_table2", tempSubTable2);

                result.Data = JsonHelper.ModelToJson(jsonDbObject);
            }

            return result;
        }
        #endregion

        #region 获得打印商品到货通知单（有打印设置 表头/表尾 按格式处理）十尺码(多抬头打印,一张单子多个抬头)

        /// <summary>
        /// 获得打印商品到货通知单（有打印设置 表头/表尾 按格式处理）十尺码(多抬头打印,一张单子多个抬头)
        /// </summary>
        [ApiAttr("business.print.indepotplan.ten.risesget", "打印商品到货通知单(多抬头十尺码)")]
        public CloudDataEntity GetPrintIndepotPlanRisesTenSizeTable()
        {
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbBase = self.GetDbBase())
            {
                string id = self.Get("id").Value;
                string tempMainTable = self.GetTempTable + "M";
                string tempSubTable = self.GetTempTable + "S";
                string tempSubTable2 = self.GetTempTable + "G";
                bool viewcost = self.GetMenuPower.byViewcost;
                bool viewpirce = self.GetMenuPower.byViewpirce;


                DAPrintIndepotPlan daPrintIndepot = new DAPrintIndepotPlan();

                // The G and S tables are passed in the same order as in the seven-size
                // multi-header method.
                daPrintIndepot.GetPrintIndepotPlanRisesTenSizeTable(dbBase, tempMainTable, tempSubTable2, tempSubTable, id, GetCompany(), viewcost, viewpirce);
                DbObject jsonDbObject = new DbObject();
                jsonDbObject.Add("main_table", tempMainTable);
                jsonDbObject.Add("sub_table", tempSubTable);
                jsonDbObject.Add("sub_table2", tempSubTable2);

                result.Data = JsonHelper.ModelToJson(jsonDbObject);
            }

            return result;
        }
        #endregion

		#region 获得打印商品到货通知单（按款汇总）

        /// <summary>
        /// 获得打印商品到货通知单（按款汇总）
        /// </summary>
        [ApiAttr("business.print.indepotplan.style.get", "打印商品到货通知单按款汇总")]
        public CloudDataEntity GetPrintIndepotPlanByStyleTable()
        {
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbBase = self.GetDbBase())
            {
                string id = self.Get("id").Value;
                string tempMainTable = self.GetTempTable + "M";
                string tempSubTable = self.GetTempTable + "S";
                bool viewcost = self.GetMenuPower.byViewcost;
                bool viewpirce = self.GetMenuPower.byViewpirce;

                DAPrintIndepotPlan daPrintIndepot = new DAPrintIndepotPlan();

                // The by-style summary uses the same two-table layout and JSON keys as the
                // single-header size methods.
                daPrintIndepot.GetPrintIndepotPlanByStyleTable(dbBase, tempMainTable, tempSubTable, id, GetCompany(), viewcost, viewpirce);
                DbObject jsonDbObject = new DbObject();
                jsonDbObject.Add("main_table", tempMainTable);
                jsonDbObject.Add("sub_table", tempSubTable);

                result.Data = JsonHelper.ModelToJson(jsonDbObject);
            }

            return result;
        }
        #endregion
    }
}
