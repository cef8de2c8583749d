/*
 * Serves retail receipt print requests in a two-dimensional and a one-dimensional layout. Both
 * methods read the record id, name M and S temp tables from GetTempTable, and pass them with the
 * company and view rights to DAPrintRetail. The two-dimensional reply lists both tables; the
 * one-dimensional reply lists only the main table.
 */
using Cloud.Public;
using RENVAREX.Print.DataAccess;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.Print.BusinessLogic
{
    /// <summary>
    /// 打印零售单
    /// </summary>
    [ApiAttr("打印零售单")]
    class BLPrintRetail : PrintPublic
    {
        /// <summary>
        /// The two-dimensional layout is built by the DA's ten-size query.
        /// </summary>
        [ApiAttr("business.print.retail.get", "零售单打印(二维)")]
        public CloudDataEntity GetPrintretail()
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
                DAPrintRetail da = new DAPrintRetail();
                // A single DA call, with no supplier table or file server URL.
                da.GetPrintRetailTenSizeTable(db, tableMain, tableSub, strMasterID, GetCompany(), byViewcost, byViewpirce);

                DbObject ob = new DbObject();
                ob.Add("main_table", tableMain);
                ob.Add("sub_table", tableSub);
                ret.Data = JsonHelper.ModelToJson(ob);
            }

            return ret;
        }
        [ApiAttr("business.print.retail.One.get", "零售单打印(一维)")]
        public CloudDataEntity GetPrintretaily()
        {

            CloudDataEntity ret = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAPrintRetail da = new DAPrintRetail();

                // The record id; it is read after the DA object is created, but it is only used at
                // the call below.
                string id = self.Get("id").Value;
                // 零售表
                string Maintable = self.GetTempTable + "M";

                // 零售子表
                string Subtable = self.GetTempTable + "S";
                var byViewcost = self.GetMenuPower.byViewcost;
                var byViewpirce = self.GetMenuPower.byViewpirce;
                // The sub table name is passed to the DA but left out of the reply, so the client
                // receives main_table only.
                da.GetPrintRetailOneTable(db, Maintable, Subtable, id, GetCompany(), byViewcost, byViewpirce);

                DbObject ob = new DbObject();
                ob.Add("main_table", Maintable);
                ret.Data = JsonHelper.ModelToJson(ob);
                // Returning inside the using block still disposes db before the result reaches the
                // caller.
                return ret;
            }
        }
    }
}
