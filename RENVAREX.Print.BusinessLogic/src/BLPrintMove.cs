/*
 * Serves the stock-transfer print endpoints. Most methods read the record id, build temp-table
 * names from one base (XM header, XS lines and, for grouped layouts, XG), pass them with the
 * company and the caller's cost and price viewing flags to one DAPrintMove method, and return JSON
 * naming the tables. The transfer-in and transfer-out endpoints first call GetItemName to decide
 * which document tables hold the id. They then load the data and delete the matching row in
 * dbo.s_print_task. GetItemName opens its own connection, so the lookup runs apart from the
 * connection used for loading and deleting.
 */
using Cloud.Public;
using RENVAREX.Print.BusinessLogic;
using RENVAREX.Print.DataAccess;
using System.Linq;

namespace RENVAREX.Print.BusinessLogic
{
    /// <summary>
    /// Every method here handles its connection with a using block, so an exception from the data
    /// layer leaves the method before the response is built.
    /// </summary>
    [ApiAttr("打印商品仓店调拨单")]
    public class BLPrintMove: PrintPublic
    {
        #region 一维
        /// <summary>
        /// 打印商品仓店调拨单(一维)
        /// </summary>
        [ApiAttr("business.print.move.onedime.get", "打印商品仓店调拨单(一维)")]
        public CloudDataEntity GetPrintMoveSevenSizeByOneDime()
        {
            var result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                // The request value "id" is the transfer document to print; the data layer
                // receives it unchanged.
                var id = self.Get("id").Value;
                var tbm = self.GetTempTable + "M";
                var tbs = self.GetTempTable + "S";
                var isviewcost = self.GetMenuPower.byViewcost;
                var isviewpirce = self.GetMenuPower.byViewpirce;

                var data = new DAPrintMove();
                // The one-dimension layout uses the same two-table shape as the seven- and
                // ten-size layouts below.
                data.GetPrintMoveSevenSizeByOneDime(db, tbm, tbs, id, GetCompany(), isviewcost, isviewpirce);

                var obj = new DbObject();
                obj.Add("main_table", tbm);
                obj.Add("sub_table", tbs);
                // Only table names are returned, under main_table and sub_table.
                result.Data = JsonHelper.ModelToJson(obj);
            }

            return result;
        }
        #endregion

        #region 无汇总
        /// <summary>
        /// 打印商品仓店调拨单(七尺码)
        /// </summary>
        [ApiAttr("business.print.move.seven.get", "打印商品仓店调拨单(七尺码)")]
        public CloudDataEntity GetPrintMoveSevenSizeTable()
        {
            var result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                var id = self.Get("id").Value;
                var tbm = self.GetTempTable + "M";
                var tbs = self.GetTempTable + "S";
                var isviewcost = self.GetMenuPower.byViewcost;
                var isviewpirce = self.GetMenuPower.byViewpirce;

                var data = new DAPrintMove();
                // Seven-size and ten-size layouts differ only in the data-access method, not in
                // the table names or response keys.
                data.GetPrintMoveSevenSizeTable(db, tbm, tbs, id, GetCompany(), isviewcost, isviewpirce);

                var obj = new DbObject();
                obj.Add("main_table", tbm);
                obj.Add("sub_table", tbs);
                result.Data = JsonHelper.ModelToJson(obj);
            }

            return result;
        }

        /// <summary>
        /// 打印商品仓店调拨单(十尺码)
        /// </summary>
        [ApiAttr("business.print.move.ten.get", "打印商品仓店调拨单(十尺码)")]
        public CloudDataEntity GetPrintMoveTenSizeTable()
        {
            var result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                var id = self.Get("id").Value;
                var tbm = self.GetTempTable + "M";
                var tbs = self.GetTempTable + "S";
                var isviewcost = self.GetMenuPower.byViewcost;
                var isviewpirce = self.GetMenuPower.byViewpirce;

                var data = new DAPrintMove();
                data.GetPrintMoveTenSizeTable(db, tbm, tbs, id, GetCompany(), isviewcost, isviewpirce);

                var obj = new DbObject();
                obj.Add("main_table", tbm);
                obj.Add("sub_table", tbs);
                result.Data = JsonHelper.ModelToJson(obj);
            }

            return result;
        }

        #endregion

        #region 多抬头汇总
        /// <summary>
        /// 打印商品仓店调拨单(多抬头七尺码)
        /// </summary>
        [ApiAttr("business.print.move.seven.risesget", "打印商品仓店调拨单(多抬头七尺码)")]
        public CloudDataEntity GetPrintMoveRisesSevenSizeTable()
        {
            var result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                var id = self.Get("id").Value;
                var tbm = self.GetTempTable + "M";
                var tbs = self.GetTempTable + "S";
                // Grouped layouts add XG from the same base.
                var tbg = self.GetTempTable + "G";
                var isviewcost = self.GetMenuPower.byViewcost;
                var isviewpirce = self.GetMenuPower.byViewpirce;

                var data = new DAPrintMove();
                // The group table is passed before the line table (tbm, tbg, tbs); the response
                // lists it as sub_table2, after sub_table.
                data.GetPrintMoveRisesSevenSizeTable(db, tbm, tbg, tbs, id, GetCompany(), isviewcost, isviewpirce);

                var obj = new DbObject();
                obj.Add("main_table", tbm);
                obj.Add("sub_table", tbs);
                obj.Add("sub_table2", tbg);
                result.Data = JsonHelper.ModelToJson(obj);
            }

            return result;
        }

        /// <summary>
        /// 打印商品仓店调拨单(多抬头十尺码)
        /// </summary>
        [ApiAttr("business.print.move.ten.risesget", "打印商品仓店调拨单(多抬头十尺码)")]
        public CloudDataEntity GetPrintMoveRisesTenSizeTable()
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

                var data = new DAPrintMove();
                // Ten-size grouped layout, same argument order as the seven-size one.
                data.GetPrintMoveRisesTenSizeTable(db, tbm, tbg, tbs, id, GetCompany(), isviewcost, isviewpirce);

                var obj = new DbObject();
                obj.Add("main_table", tbm);
                obj.Add("sub_table", tbs);
                obj.Add("sub_table2", tbg);
                result.Data = JsonHelper.ModelToJson(obj);
            }

            return result;
        }

        /// <summary>
        /// 打印商品仓店调拨单(多抬头十五尺码)
        /// </summary>
        [ApiAttr("business.print.move.tenfive.risesget", "打印商品仓店调拨单(多抬头十五尺码)")]
        public CloudDataEntity GetPrintMoveRisesTenFiveSizeTable()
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

                var data = new DAPrintMove();
                // Fifteen-size grouped layout; it keeps the same three tables and argument order.
                data.GetPrintMoveRisesTenFiveSizeTable(db, tbm, tbg, tbs, id, GetCompany(), isviewcost, isviewpirce);

                var obj = new DbObject();
                obj.Add("main_table", tbm);
                obj.Add("sub_table", tbs);
                obj.Add("sub_table2", tbg);
                result.Data = JsonHelper.ModelToJson(obj);
            }

            return result;
        }
        #endregion

        #region 按价位汇总导出调拨发货单
        /// <summary>
        /// 按价位汇总调拨发货单
        /// </summary>
        [ApiAttr("business.print.move.price.get", "按价位汇总调拨发货单")]
        public CloudDataEntity GetPrintMovePriceTable()
        {
            var result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                var id = self.Get("id").Value;
                var tbm = self.GetTempTable + "M";
                var tbs = self.GetTempTable + "S";
                var isviewcost = self.GetMenuPower.byViewcost;
                var isviewpirce = self.GetMenuPower.byViewpirce;

                var data = new DAPrintMove();
                // The price summary layout returns only the header and line tables, like the
                // ungrouped layouts.
                data.GetPrintMovePriceTable(db, tbm, tbs, id, GetCompany(), isviewcost, isviewpirce);

                var obj = new DbObject();
                obj.Add("main_table", tbm);
                obj.Add("sub_table", tbs);
                result.Data = JsonHelper.ModelToJson(obj);
            }

            return result;
        }
        #endregion

        #region 打印商品仓店调拨收货单
        /// <summary>
        /// 打印商品仓店调拨收货单(十五尺码)
        /// </summary>
        [ApiAttr("business.print.moveget.tenfive.get", "打印商品仓店调拨收货单(十五尺码)")]
        public CloudDataEntity GetPrintMoveShTenFiveSizeTable()
        {
            var result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                var id = self.Get("id").Value;
                var tbm = self.GetTempTable + "M";
                var tbs = self.GetTempTable + "S";
                var isviewcost = self.GetMenuPower.byViewcost;
                var isviewpirce = self.GetMenuPower.byViewpirce;

                var data = new DAPrintMove();
                // Receiving-note layout with fifteen sizes, built the same way as the dispatch
                // layouts.
                data.GetPrintMoveShTenFiveSizeTable(db, tbm, tbs, id, GetCompany(), isviewcost, isviewpirce);

                var obj = new DbObject();
                obj.Add("main_table", tbm);
                obj.Add("sub_table", tbs);
                result.Data = JsonHelper.ModelToJson(obj);
            }

            return result;
        }
        /// <summary>
        /// 打印商品仓店调拨收货单取扫描数量(十五尺码)
        /// </summary>
        [ApiAttr("business.print.movegetsm.tenfive.get", "打印商品仓店调拨收货单取扫描数量(十五尺码)")]
        public CloudDataEntity GetPrintMoveShSMTenFiveSizeTable()
        {
            var result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                var id = self.Get("id").Value;
                var tbm = self.GetTempTable + "M";
                var tbs = self.GetTempTable + "S";
                var isviewcost = self.GetMenuPower.byViewcost;
                var isviewpirce = self.GetMenuPower.byViewpirce;

                var data = new DAPrintMove();
                // The variant that takes scanned quantities differs from the one above only in
                // this data-access method.
                data.GetPrintMoveShSMTenFiveSizeTable(db, tbm, tbs, id, GetCompany(), isviewcost, isviewpirce);

                var obj = new DbObject();
                obj.Add("main_table", tbm);
                obj.Add("sub_table", tbs);
                result.Data = JsonHelper.ModelToJson(obj);
            }

            return result;
        }

        /// <summary>
        /// 打印商品仓店调拨差异单(十尺码)
        /// </summary>
        [ApiAttr("business.print.movecy.ten.get", "打印商品仓店调拨差异单(十尺码)")]
        public CloudDataEntity GetPrintMoveGetTenSizeTable()
        {
            var result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                var id = self.Get("id").Value;
                var tbm = self.GetTempTable + "M";
                var tbs = self.GetTempTable + "S";
                var isviewcost = self.GetMenuPower.byViewcost;
                var isviewpirce = self.GetMenuPower.byViewpirce;

                var data = new DAPrintMove();
                // Same inputs and response keys as the other two-table layouts.
                data.GetPrintMoveGetTenSizeTable(db, tbm, tbs, id, GetCompany(), isviewcost, isviewpirce);

                var obj = new DbObject();
                obj.Add("main_table", tbm);
                obj.Add("sub_table", tbs);
                result.Data = JsonHelper.ModelToJson(obj);
            }

            return result;
        }
        #endregion

        #region 打印商品仓店调拨调入单
        /// <summary>
        /// 打印调入(十五尺码)
        /// </summary>
        [ApiAttr("business.weixin.movein.print", "打印调入(十五尺码)")]
        public CloudDataEntity PrintMoveIn()
        {
            var result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                var id = self.Get("id").Value;
                // Read from the request, but nothing below passes it on.
                var itemname = self.Get("itemname").Value;

                var tbm = self.GetTempTable + "M";
                var tbs = self.GetTempTable + "S";
                // GetItemName assigns both out parameters on every branch, so these empty values
                // are always replaced.
                var head_tableName = "";
                var head_tablesubName = "";
                // This runs before the data call because the data layer needs the chosen header
                // and line table names.
                GetItemName(id, out head_tableName, out head_tablesubName);

                var isviewcost = self.GetMenuPower.byViewcost;
                var isviewpirce = self.GetMenuPower.byViewpirce;

                var data = new DAPrintMove();
                // The resolved table pair is passed with the usual inputs, so the same endpoint
                // can print from whichever document table holds the id.
                data.GetPrintMoveIn(db, tbm, tbs, head_tableName, head_tablesubName, id, GetCompany(), isviewcost, isviewpirce);

                // The print task row with the same id is deleted on the outer connection only
                // after the data call returns; if that call throws, the task row stays in place.
                db.Delete("dbo.s_print_task", new { ID = id });

                var obj = new DbObject();
                obj.Add("main_table", tbm);
                obj.Add("sub_table", tbs);
                // The response has the same two keys as the other transfer layouts.
                result.Data = JsonHelper.ModelToJson(obj);
            }

            return result;
        }
        #endregion

        #region 打印商品仓店调拨出单
        /// <summary>
        /// 打印调出(十五尺码)
        /// </summary>
        [ApiAttr("business.weixin.moveout.print", "打印调出(十五尺码)")]
        public CloudDataEntity PrintMoveOut()
        {
            var result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                var id = self.Get("id").Value;
                var tbm = self.GetTempTable + "M";
                var tbs = self.GetTempTable + "S";
                var itemname = self.Get("itemname").Value;

                var head_tableName="";
                var head_tablesubName="";

                // Same lookup as in PrintMoveIn, run before the data call for the same reason.
                GetItemName(id,out head_tableName,out head_tablesubName);

                var isviewcost = self.GetMenuPower.byViewcost;
                var isviewpirce = self.GetMenuPower.byViewpirce;

                var data = new DAPrintMove();

                // The outbound data call takes the same arguments as the inbound one.
                data.GetPrintMoveOut(db, tbm, tbs, head_tableName, head_tablesubName, id, GetCompany(), isviewcost, isviewpirce);


                // As in PrintMoveIn, the task is removed only after a successful data call.
                db.Delete("dbo.s_print_task", new { ID = id });

                var obj = new DbObject();
                obj.Add("main_table", tbm);
                obj.Add("sub_table", tbs);
                result.Data = JsonHelper.ModelToJson(obj);
            }

            return result;
        }
        #endregion

        #region 通用获取表名
        /// <summary>
        /// 获取表名 调入/调拨
        /// </summary>
        private void GetItemName(string id,out string tablename, out string tablesubname)
        {
            // Opens its own connection rather than reusing the caller's, so this lookup is
            // separate from the caller's work.
            using (DbBase db = self.GetDbBase())
            {
                // Checks run in a fixed order and the first match wins: an id present in both
                // u_move and u_sell resolves to u_move.
                if (db.ExistsSql("select top 1 1 from u_move where id=@id", new { id = id }))
                {
                    tablename = "u_move";
                    tablesubname = "u_movesub";
                }
                else if (db.ExistsSql("select top 1 1 from u_msell where id=@id", new { id = id }))
                {
                    // Reached only when the id is absent from u_move.
                    tablename = "u_msell";
                    tablesubname = "u_msellsub";
                }
                else if (db.ExistsSql("select top 1 1 from u_sell where id=@id", new { id = id }))
                {
                    // Reached only when the id is in neither u_move nor u_msell.
                    tablename = "u_sell";
                    tablesubname = "u_sellsub";
                }
                else
                {
                    // An id found in none of the three tables still falls back to the u_move pair,
                    // so callers never receive empty names.
                    tablename = "u_move";
                    tablesubname = "u_movesub";
                }
            }
        }
        #endregion
    }
}
