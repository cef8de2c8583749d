/*
 * Exposes five API endpoints that prepare printouts of goods return-to-factory notices. Each
 * endpoint reads the request's "id" value, builds table names by adding suffixes to
 * self.GetTempTable, and reads two view flags from self.GetMenuPower. It passes these, along with
 * GetCompany(), to a matching DAPrintOutdepotPlan method on a DbBase opened for that call. It then
 * returns only the table names as JSON in CloudDataEntity.Data. The seven-size, ten-size and
 * by-style endpoints use two names, while the multi-header endpoints add a third "G" name reported
 * as sub_table2.
 */
using Cloud.Public;
using RENVAREX.Print.DataAccess;


namespace RENVAREX.Print.BusinessLogic
{

    /// <summary>
    /// The class-level ApiAttr carries only a caption, while each method's ApiAttr adds its own
    /// route string before the caption.
    /// </summary>
    [ApiAttr("打印商品退厂通知单")]
    public class BLPrintOutdepotPlan : PrintPublic
    {
        #region 七尺码打印商品退厂通知单接口

        /// <summary>
        /// 打印商品退厂通知单（七尺码）
        /// </summary>
        [ApiAttr("business.print.outdepotplan.seven.get", "打印商品退厂通知单（七尺码）")]

        public CloudDataEntity GetPrintOutdepotPlanSevenSizeTable()
        {
            // Only Data is assigned on this entity; every other member keeps what the constructor
            // gives it.
            CloudDataEntity ent = new CloudDataEntity();
            // db is disposed when the using block ends, so the data-access call must stay inside
            // the block.
            using (DbBase db = self.GetDbBase())
            {
                // Value is read directly and passed on as a string with no check in this method.
                string Id = self.Get("id").Value;
                // Both names share the GetTempTable prefix and differ only by suffix; for example,
                // a prefix P gives PM here and PS on the next line.
                string maintable = self.GetTempTable + "M";
                string subtable = self.GetTempTable + "S";
                // Both flags are handed unchanged to the data-access call, and nothing else in
                // this method reads them.
                bool menucost = self.GetMenuPower.byViewcost;
                bool menuprice = self.GetMenuPower.byViewpirce;

                DAPrintOutdepotPlan da = new DAPrintOutdepotPlan();
                // No return value is used. The caller learns where to look only through the table
                // names sent back below.
                da.GetPrintOutdepotPlanSevenSizeTable(db, maintable, subtable, Id,GetCompany(),menucost,menuprice);
                // The response holds only the table names, under the fixed keys main_table and
                // sub_table, so any client must read those keys.
                DbObject pObj = new DbObject();
                pObj.Add("main_table", maintable);
                pObj.Add("sub_table", subtable);
                ent.Data = JsonHelper.ModelToJson(pObj);
            }
            // ent is returned after the using block, so db is already disposed by the time the
            // caller gets it.
            return ent;
        }

        #endregion
        #region 十尺码打印商品退厂通知单接口

        /// <summary>
        /// 打印商品退厂通知单（十尺码）
        /// </summary>
        [ApiAttr("business.print.outdepotplan.ten.get", "打印商品退厂通知单（十尺码）")]

        public CloudDataEntity GetPrintOutdepotPlanTenSizeTable()
        {
            // Same steps as the seven-size endpoint; only the data-access method differs.
            CloudDataEntity ent = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                string Id = self.Get("id").Value;
                string maintable = self.GetTempTable + "M";
                string subtable = self.GetTempTable + "S";
                bool menucost = self.GetMenuPower.byViewcost;
                bool menuprice = self.GetMenuPower.byViewpirce;

                DAPrintOutdepotPlan da = new DAPrintOutdepotPlan();
                da.GetPrintOutdepotPlanTenSizeTable(db, maintable, subtable, Id, GetCompany(), menucost, menuprice);
                DbObject pObj = new DbObject();
                pObj.Add("main_table", maintable);
                pObj.Add("sub_table", subtable);
                ent.Data = JsonHelper.ModelToJson(pObj);
            }
            return ent;
        }

        #endregion
        #region 多抬头七尺码打印商品退厂通知单接口

        /// <summary>
        /// 打印商品退厂通知单(多抬头七尺码)
        /// </summary>
        [ApiAttr("business.print.outdepotplan.seven.risesget", "打印商品退厂通知单(多抬头七尺码)")]

        public CloudDataEntity GetPrintOutdepotPlanRisesSevenSizeTable()
        {
            CloudDataEntity ent = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                string Id = self.Get("id").Value;
                string maintable = self.GetTempTable + "M";
                string subtable = self.GetTempTable + "S";
                // The G-suffixed name is built only in the two multi-header endpoints and is
                // reported under sub_table2.
                string subtable2 = self.GetTempTable + "G";
                bool menucost = self.GetMenuPower.byViewcost;
                bool menuprice = self.GetMenuPower.byViewpirce;

                DAPrintOutdepotPlan da = new DAPrintOutdepotPlan();
                // Here the G name goes in the third argument position and the S name in the
                // fourth, which is the reverse of their order in the response object.
                da.GetPrintOutdepotPlanRisesSevenSizeTable(db, maintable,subtable2, subtable, Id, GetCompany(), menucost, menuprice);
                DbObject pObj = new DbObject();
                pObj.Add("main_table", maintable);
                pObj.Add("sub_table", subtable);
                pObj.Add("sub_table2", subtable2);
                ent.Data = JsonHelper.ModelToJson(pObj);
            }
            return ent;
        }

        #endregion
        #region 多抬头十尺码打印商品退厂通知单接口

        /// <summary>
        /// 打印商品退厂通知单(多抬头十尺码)
        /// </summary>
        [ApiAttr("business.print.outdepotplan.ten.risesget", "打印商品退厂通知单(多抬头十尺码)")]

        public CloudDataEntity GetPrintOutdepotPlanRisesTenSizeTable()
        {
            CloudDataEntity ent = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                string Id = self.Get("id").Value;
                string maintable = self.GetTempTable + "M";
                string subtable = self.GetTempTable + "S";
                string subtable2 = self.GetTempTable + "G";
                bool menucost = self.GetMenuPower.byViewcost;
                bool menuprice = self.GetMenuPower.byViewpirce;

                DAPrintOutdepotPlan da = new DAPrintOutdepotPlan();
                // Same argument order as the seven-size multi-header call, with the G name third
                // and the S name fourth.
                da.GetPrintOutdepotPlanRisesTenSizeTable(db, maintable,subtable2, subtable, Id, GetCompany(), menucost, menuprice);
                DbObject pObj = new DbObject();
                pObj.Add("main_table", maintable);
                pObj.Add("sub_table", subtable);
                pObj.Add("sub_table2", subtable2);
                ent.Data = JsonHelper.ModelToJson(pObj);
            }
            return ent;
        }

        #endregion
        #region 打印商品退厂通知单按款汇总表

        /// <summary>
        /// 打印商品退厂通知单按款汇总表
        /// </summary>
        [ApiAttr("business.print.outdepotplan.style.get", "打印商品退厂通知单按款汇总")]

        public CloudDataEntity GetPrintOutdepotPlanByStyleTable()
        {
            // Same two-table flow as the seven-size endpoint, but it calls the by-style summary
            // method instead.
            CloudDataEntity ent = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                string Id = self.Get("id").Value;
                string maintable = self.GetTempTable + "M";
                string subtable = self.GetTempTable + "S";
                bool menucost = self.GetMenuPower.byViewcost;
                bool menuprice = self.GetMenuPower.byViewpirce;

                DAPrintOutdepotPlan da = new DAPrintOutdepotPlan();
                da.GetPrintOutdepotPlanByStyleTable(db, maintable, subtable, Id, GetCompany(), menucost, menuprice);
                DbObject pObj = new DbObject();
                pObj.Add("main_table", maintable);
                pObj.Add("sub_table", subtable);
                ent.Data = JsonHelper.ModelToJson(pObj);
            }
            return ent;
        }

        #endregion
    }
}
