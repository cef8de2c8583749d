/*
 * Builds pick-list (捡货单) print data on request. Each endpoint opens one DbBase, reads the
 * request's "id", names temp tables from self.GetTempTable plus a one-letter suffix, reads the
 * cost and retail view permissions, and hands all of it to one DAPrintPick method that fills those
 * tables. The endpoints differ in three ways: which DAPrintPick method they call, which sort
 * fragment they pass, and how they turn "id" into keys. The id can be passed as is, joined from a
 * JSON array, fetched through GetSellId, or read from a JSON object. The response carries only
 * temp table names, under main_table, sub_table or sub_table2, so the client reads the printed
 * rows from those tables.
 */
using System;
using System.Data;
using Cloud.Public;
using RENVAREX.Print.DataAccess;
using Cloud.Public.Entity;

namespace RENVAREX.Print.BusinessLogic
{
    /// <summary>
    /// 打印捡货单部分
    /// </summary>
    [ApiAttr("打印捡货单")]
    public class BLPrintPick : PrintPublic
    {
        #region 打印捡货单(十尺码)
        /// <summary>
        /// 打印捡货单(十尺码)
        /// </summary>
        [ApiAttr("business.print.pick.ten.get", "打印捡货单(十尺码)")]
        public CloudDataEntity GetPrintPickTable()
        {
            // The result starts with no Data and gets it only after the data-access call returns;
            // if any step throws, the exception leaves the method and nothing partial is returned.
            CloudDataEntity result = new CloudDataEntity();
            // Every database call below, including the temp table fill, runs on this one DbBase;
            // the using block disposes it after the JSON is built, whether or not a step throws.
            using (DbBase dbBase = self.GetDbBase())
            {
                // The raw request value goes to the data-access call unchanged, so it must already
                // be in whatever form that call expects for a single pick list.
                string id = self.Get("id").Value;
                // Both names share one base from GetTempTable and differ only by suffix, M for the
                // header and S for the detail; the response reports these exact names, so changing
                // a suffix changes what the client is told to read.
                string temp_table = self.GetTempTable + "M";
                string temp_table_sub = self.GetTempTable + "S";

                //权限值--成本价权限,零售价权限
                bool bBool_Cost = self.GetMenuPower.byViewcost;
                // The two flags are only forwarded; nothing in this class hides a price column, so
                // the permission effect depends entirely on how DAPrintPick uses them.
                bool bBool_Retail = self.GetMenuPower.byViewpirce;

                DAPrintPick oPick = new DAPrintPick();
                //表头(临时表格)

                string orderStr = "A.仓位,A.款式种类,A.款式编号,A.颜色编号";

                // Unlike the numbered sort variants, this endpoint calls GetPrintPickTable, not
                // GetPrintPickTableAllSize. Its fragment sorts by 仓位, 款式种类, 款式编号, then 颜色编号, all
                // through alias A, so it only fits a query that exposes that alias with these
                // column names.
                oPick.GetPrintPickTable(dbBase, temp_table, temp_table_sub,
                    id, GetCompany(), orderStr, bBool_Cost, bBool_Retail);

                // The response is a map of names, not data: main_table and sub_table point to the
                // two temp tables the call above has just filled.
                DbObject dbObject = new DbObject();
                dbObject.Add("main_table", temp_table);
                dbObject.Add("sub_table", temp_table_sub);
                // ModelToJson turns the name map into the JSON string the client receives in Data.
                result.Data = JsonHelper.ModelToJson<DbObject>(dbObject);
            }
            return result;
        }

        /// <summary>
        /// 打印捡货单(十尺码)排序方式1
        /// </summary>
        [ApiAttr("business.print.pick.ten.order1.get", "打印捡货单(十尺码)排序方式1")]
        public CloudDataEntity GetPrintPickTableOrder1()
        {
            // Same flow as the unnumbered ten-size endpoint, but it fills through
            // GetPrintPickTableAllSize with a sort keyed on parts of 助记码.
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                string id = self.Get("id").Value;
                string temp_table = self.GetTempTable + "M";
                string temp_table_sub = self.GetTempTable + "S";

                //权限值--成本价权限,零售价权限
                bool bBool_Cost = self.GetMenuPower.byViewcost;
                bool bBool_Retail = self.GetMenuPower.byViewpirce;

                DAPrintPick oPick = new DAPrintPick();
                //表头(临时表格)

                string orderStr = "LEFT(A.助记码,2),RIGHT(A.助记码,3),A.颜色编号";

                // LEFT(A.助记码,2) takes the first two characters and RIGHT(A.助记码,3) the last three.
                // For AB0457, rows sort by AB, then 457, then color number, so any characters in
                // between never affect the order.
                oPick.GetPrintPickTableAllSize(dbBase, temp_table, temp_table_sub,
                    id, GetCompany(), orderStr, bBool_Cost, bBool_Retail);

                DbObject dbObject = new DbObject();
                dbObject.Add("main_table", temp_table);
                dbObject.Add("sub_table", temp_table_sub);
                result.Data = JsonHelper.ModelToJson<DbObject>(dbObject);
            }
            return result;
        }

        /// <summary>
        /// 打印捡货单(十尺码)排序方式2
        /// </summary>
        [ApiAttr("business.print.pick.ten.order2.get", "打印捡货单(十尺码)排序方式1")]
        public CloudDataEntity GetPrintPickTableOrder2()
        {
            // Differs from the other numbered variants only in its sort fragment.
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                string id = self.Get("id").Value;
                string temp_table = self.GetTempTable + "M";
                string temp_table_sub = self.GetTempTable + "S";

                //权限值--成本价权限,零售价权限
                bool bBool_Cost = self.GetMenuPower.byViewcost;
                bool bBool_Retail = self.GetMenuPower.byViewpirce;

                DAPrintPick oPick = new DAPrintPick();
                //表头(临时表格)

                string orderStr = "A.助记码,A.款式编号,A.颜色编号";

                // The whole 助记码 is the first key here, then style number and color number, so two
                // rows with the same 助记码 fall back to style order.
                oPick.GetPrintPickTableAllSize(dbBase, temp_table, temp_table_sub,
                    id, GetCompany(), orderStr, bBool_Cost, bBool_Retail);

                DbObject dbObject = new DbObject();
                dbObject.Add("main_table", temp_table);
                dbObject.Add("sub_table", temp_table_sub);
                result.Data = JsonHelper.ModelToJson<DbObject>(dbObject);
            }
            return result;
        }

        /// <summary>
        /// 打印捡货单(十尺码)排序方式3
        /// </summary>
        [ApiAttr("business.print.pick.ten.order3.get", "打印捡货单(十尺码)排序方式3")]
        public CloudDataEntity GetPrintPickTableOrder3()
        {
            // Groups rows by 款式波段 before style and color; the fill call and response shape match
            // the other numbered variants.
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                string id = self.Get("id").Value;
                string temp_table = self.GetTempTable + "M";
                string temp_table_sub = self.GetTempTable + "S";

                //权限值--成本价权限,零售价权限
                bool bBool_Cost = self.GetMenuPower.byViewcost;
                bool bBool_Retail = self.GetMenuPower.byViewpirce;

                DAPrintPick oPick = new DAPrintPick();
                //表头(临时表格)

                string orderStr = "A.款式波段,A.款式编号,A.颜色编号";

                // If 款式波段 is empty for some rows, they still sort among themselves by style and
                // color number.
                oPick.GetPrintPickTableAllSize(dbBase, temp_table, temp_table_sub,
                    id, GetCompany(), orderStr, bBool_Cost, bBool_Retail);

                DbObject dbObject = new DbObject();
                dbObject.Add("main_table", temp_table);
                dbObject.Add("sub_table", temp_table_sub);
                result.Data = JsonHelper.ModelToJson<DbObject>(dbObject);
            }
            return result;
        }

        /// <summary>
        /// 打印捡货单(十尺码)排序方式4
        /// </summary>
        [ApiAttr("business.print.pick.ten.order4.get", "打印捡货单(十尺码)排序方式4")]
        public CloudDataEntity GetPrintPickTableOrder4()
        {
            // Uses the same three keys as the unnumbered endpoint except 款式种类, and fills through
            // the all-size method rather than GetPrintPickTable.
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                string id = self.Get("id").Value;
                string temp_table = self.GetTempTable + "M";
                string temp_table_sub = self.GetTempTable + "S";

                //权限值--成本价权限,零售价权限
                bool bBool_Cost = self.GetMenuPower.byViewcost;
                bool bBool_Retail = self.GetMenuPower.byViewpirce;

                DAPrintPick oPick = new DAPrintPick();
                //表头(临时表格)

                string orderStr = "A.仓位,A.款式编号,A.颜色编号";

                // Sorting starts at 仓位, so rows for one location print together, then by style and
                // color number.
                oPick.GetPrintPickTableAllSize(dbBase, temp_table, temp_table_sub,
                    id, GetCompany(), orderStr, bBool_Cost, bBool_Retail);

                DbObject dbObject = new DbObject();
                dbObject.Add("main_table", temp_table);
                dbObject.Add("sub_table", temp_table_sub);
                result.Data = JsonHelper.ModelToJson<DbObject>(dbObject);
            }
            return result;
        }

        /// <summary>
        /// 打印捡货单(十尺码)排序方式5
        /// </summary>
        [ApiAttr("business.print.pick.ten.order5.get", "打印捡货单(十尺码)排序方式5")]
        public CloudDataEntity GetPrintPickTableOrder5()
        {
            // Has the longest fragment of the numbered variants, with five keys.
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                string id = self.Get("id").Value;
                string temp_table = self.GetTempTable + "M";
                string temp_table_sub = self.GetTempTable + "S";

                //权限值--成本价权限,零售价权限
                bool bBool_Cost = self.GetMenuPower.byViewcost;
                bool bBool_Retail = self.GetMenuPower.byViewpirce;

                DAPrintPick oPick = new DAPrintPick();
                //表头(临时表格)

                string orderStr = "A.款式年份,A.款式季节,A.款式小类,A.助记码,A.颜色编号";

                // Order is year, season, subclass, then 助记码 and color number; a change in any
                // earlier key starts a new run regardless of the later ones.
                oPick.GetPrintPickTableAllSize(dbBase, temp_table, temp_table_sub,
                    id, GetCompany(), orderStr, bBool_Cost, bBool_Retail);

                DbObject dbObject = new DbObject();
                dbObject.Add("main_table", temp_table);
                dbObject.Add("sub_table", temp_table_sub);
                result.Data = JsonHelper.ModelToJson<DbObject>(dbObject);
            }
            return result;
        }
        #endregion


        #region 打印捡货单(十五尺码)
        /// <summary>
        /// 打印捡货单(十五尺码)
        /// </summary>
        [ApiAttr("business.print.pick.tenfive.get", "打印捡货单(十五尺码)")]
        public CloudDataEntity GetPrintPickTenFiveSizeTable()
        {
            // Fifteen-size layout with two temp tables and no sort fragment.
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                string id = self.Get("id").Value;
                string temp_table = self.GetTempTable + "M";
                string temp_table_sub = self.GetTempTable + "S";

                //权限值--成本价权限,零售价权限
                bool bBool_Cost = self.GetMenuPower.byViewcost;
                bool bBool_Retail = self.GetMenuPower.byViewpirce;

                // No sort string is passed, so ordering is left to the data-access method. This
                // endpoint calls the same GetPrintPickTenFiveSizeByOrderStyleTable, with the same
                // arguments, as the by-style endpoint below, so both routes fill the tables alike.
                DAPrintPick oPick = new DAPrintPick();
                //表头(临时表格)
                oPick.GetPrintPickTenFiveSizeByOrderStyleTable(dbBase, temp_table, temp_table_sub,
                    id, GetCompany(), bBool_Cost, bBool_Retail);

                DbObject dbObject = new DbObject();
                dbObject.Add("main_table", temp_table);
                dbObject.Add("sub_table", temp_table_sub);
                result.Data = JsonHelper.ModelToJson<DbObject>(dbObject);
            }
            return result;
        }

        /// <summary>
        /// 按款式排序
        /// </summary>
        [ApiAttr("business.print.pick.tenfivebystyle.get", "打印捡货单(十五尺码)按款式排序")]
        public CloudDataEntity GetPrintPickTenFiveSizeByOrderStyleTable()
        {
            // Passes exactly what the endpoint above passes, so the two responses name tables
            // filled the same way.
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                string id = self.Get("id").Value;
                string temp_table = self.GetTempTable + "M";
                string temp_table_sub = self.GetTempTable + "S";

                //权限值--成本价权限,零售价权限
                bool bBool_Cost = self.GetMenuPower.byViewcost;
                bool bBool_Retail = self.GetMenuPower.byViewpirce;

                // The style ordering named in the route is not chosen here; it comes from inside
                // the data-access method, since no order string is supplied.
                DAPrintPick oPick = new DAPrintPick();
                //表头(临时表格)

                oPick.GetPrintPickTenFiveSizeByOrderStyleTable(dbBase, temp_table, temp_table_sub,
                    id, GetCompany(), bBool_Cost, bBool_Retail);

                DbObject dbObject = new DbObject();
                dbObject.Add("main_table", temp_table);
                dbObject.Add("sub_table", temp_table_sub);
                result.Data = JsonHelper.ModelToJson<DbObject>(dbObject);
            }
            return result;
        }
        #endregion

        #region 打印捡货单(多抬头十五尺码)
        /// <summary>
        /// 打印捡货单(多抬头十五尺码)
        /// </summary>
        [ApiAttr("business.print.pick.tenfive.risesget", "打印捡货单(多抬头十五尺码)")]
        public CloudDataEntity GetPrintPickRisesTenFiveSizeTable()
        {
            // Multi-header fifteen-size layout; it needs a third temp table alongside the header
            // and detail tables.
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                string id = self.Get("id").Value;
                string temp_table = self.GetTempTable + "M";
                string temp_table_sub = self.GetTempTable + "S";
                // The G suffix appears only in the multi-header layouts, and its table is reported
                // to the client as sub_table2.
                string temp_table_sub2 = self.GetTempTable + "G";
                
                //权限值--成本价权限,零售价权限
                bool bBool_Cost = self.GetMenuPower.byViewcost;
                bool bBool_Retail = self.GetMenuPower.byViewpirce;

                // Unlike the ten-size fragments, these keys are lower-case names with no table
                // alias: seat first, then style and color.
                string orderBy = "seatid,styleid,colorid";

                // The tables are passed as M, G, S, so the G table precedes the S table in the
                // argument list. Swapping them would put each table's rows under the other's
                // response key.
                DAPrintPick oPick = new DAPrintPick();
                //表头(临时表格)
                oPick.GetPrintPickRisesTenFiveSizeTable(dbBase, temp_table,temp_table_sub2, temp_table_sub,
                    id, GetCompany(), orderBy, bBool_Cost, bBool_Retail);

                DbObject dbObject = new DbObject();
                dbObject.Add("main_table", temp_table);
                dbObject.Add("sub_table", temp_table_sub);
                // All three names are returned, so a client of this route can read header, detail
                // and the extra G table.
                dbObject.Add("sub_table2", temp_table_sub2);
                result.Data = JsonHelper.ModelToJson<DbObject>(dbObject);
            }
            return result;
        }

        /// <summary>
        /// 按照大类进行排序
        /// </summary>
        [ApiAttr("business.print.pick.tenfivebydl.risesget", "打印捡货单(多抬头十五尺码)按大类排序")]
        public CloudDataEntity GetPrintPickRisesTenFiveSizeByOrderDlTable()
        {
            // Same as the multi-header endpoint above except for one extra leading sort key.
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                string id = self.Get("id").Value;
                string temp_table = self.GetTempTable + "M";
                string temp_table_sub = self.GetTempTable + "S";
                string temp_table_sub2 = self.GetTempTable + "G";

                //权限值--成本价权限,零售价权限
                bool bBool_Cost = self.GetMenuPower.byViewcost;
                bool bBool_Retail = self.GetMenuPower.byViewpirce;

                // st_dl is placed first, so rows group by that field and then fall back to the
                // same seat, style, color order as the endpoint above.
                string orderBy = "st_dl,seatid,styleid,colorid";

                DAPrintPick oPick = new DAPrintPick();
                //表头(临时表格)
                oPick.GetPrintPickRisesTenFiveSizeTable(dbBase, temp_table, temp_table_sub2, temp_table_sub,
                    id, GetCompany(), orderBy, bBool_Cost, bBool_Retail);

                DbObject dbObject = new DbObject();
                dbObject.Add("main_table", temp_table);
                dbObject.Add("sub_table", temp_table_sub);
                dbObject.Add("sub_table2", temp_table_sub2);
                result.Data = JsonHelper.ModelToJson<DbObject>(dbObject);
            }
            return result;

        }

        #endregion

        #region 打印捡货单(二维)二维
        /// <summary>
        /// 合并打印捡货单(十尺码)
        /// </summary>
        [ApiAttr("business.print.merge.pick.ten.get", "合并打印捡货单（十尺码）")]
        public CloudDataEntity GetPrintMergePickTable()
        {
            // Merged ten-size print over several pick lists identified in one request.
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                DAPrintPick oPick = new DAPrintPick();
                string temp_table = self.GetTempTable + "M";
                string temp_table_sub = self.GetTempTable + "S";

                // Here id is a JSON array of objects, not a single value; only each element's id
                // field is used.
                DbArray dArray = JsonHelper.JsonToDbArray(self.Get("id").Value);
                // The ids are joined with a quote, comma, quote separator, so A1 and B2 give
                // A1','B2. Every later call receives this one string in place of a single id.
                string returnInnerValue = sfStringHelper.GetArrayJoinStr(dArray, "id", "','");

                //权限值--成本价权限,零售价权限
                bool bBool_Cost = self.GetMenuPower.byViewcost;
                bool bBool_Retail = self.GetMenuPower.byViewpirce;

                // Both an M and an S table are passed in, so the call may fill either.
                oPick.GetPrintMergePickTable(dbBase, temp_table, temp_table_sub, returnInnerValue, GetCompany(), bBool_Cost, bBool_Retail);

                // Only main_table is reported, so a client of this route receives no sub_table
                // name even though an S name was passed to the call.
                DbObject dbObject = new DbObject();
                dbObject.Add("main_table", temp_table);
                result.Data = JsonHelper.ModelToJson<DbObject>(dbObject);
            }
            return result;
        }

        /// <summary>
        /// 合并打印捡货单
        /// </summary>
        [ApiAttr("business.print.merge.pick.twodimen.get", "合并打印捡货单(二维)")]
        public CloudDataEntity GetPrintMergePickTableTow()
        {
            // Two-dimensional merged layout; it joins the array ids the same way as the route
            // above but reports both tables.
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                DAPrintPick oPick = new DAPrintPick();
                string temp_table = self.GetTempTable + "M";
                string temp_table_sub = self.GetTempTable + "S";

                DbArray dArray = JsonHelper.JsonToDbArray(self.Get("id").Value);
                string returnInnerValue = sfStringHelper.GetArrayJoinStr(dArray, "id", "','");

                //权限值--成本价权限,零售价权限
                bool bBool_Cost = self.GetMenuPower.byViewcost;
                bool bBool_Retail = self.GetMenuPower.byViewpirce;

                // No sort string is passed, so row order is decided inside
                // GetPrintMergePickTableTwoDimen.
                oPick.GetPrintMergePickTableTwoDimen(dbBase, temp_table, temp_table_sub, returnInnerValue, GetCompany(), bBool_Cost, bBool_Retail);

                DbObject dbObject = new DbObject();
                dbObject.Add("main_table", temp_table);
                dbObject.Add("sub_table", temp_table_sub);
                result.Data = JsonHelper.ModelToJson<DbObject>(dbObject);
            }
            return result;
        }
        /// <summary>
        /// 合并打印捡货单(二维)按店+仓位排序
        /// </summary>
        [ApiAttr("business.print.merge.pick.twodimen.getorder1", "合并打印捡货单(二维)按店+仓位排序")]
        public CloudDataEntity GetPrintMergePickTableTowByOrder1()
        {
            // Same as the two-dimensional merge above, plus an explicit sort by store and
            // location.
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                DAPrintPick oPick = new DAPrintPick();
                string temp_table = self.GetTempTable + "M";
                string temp_table_sub = self.GetTempTable + "S";

                DbArray dArray = JsonHelper.JsonToDbArray(self.Get("id").Value);
                string returnInnerValue = sfStringHelper.GetArrayJoinStr(dArray, "id", "','");

                // Rows group by depot id and name, then seat, style, color and code. total desc
                // puts larger totals first among equal codes. styleid, colorid and total carry no
                // alias, so they must be unambiguous in the query this string reaches.
                var orderby = "a.depotid,a.depot_name,a.seatid,styleid,colorid,a.code,total desc";
                
                //权限值--成本价权限,零售价权限
                bool bBool_Cost = self.GetMenuPower.byViewcost;
                bool bBool_Retail = self.GetMenuPower.byViewpirce;

                // Uses its own data-access method, GetPrintMergePickTableTwoDimenOrder1, because
                // the plain two-dimensional method takes no order argument.
                oPick.GetPrintMergePickTableTwoDimenOrder1(dbBase, temp_table, temp_table_sub, returnInnerValue, GetCompany(), orderby, bBool_Cost, bBool_Retail);

                DbObject dbObject = new DbObject();
                dbObject.Add("main_table", temp_table);
                dbObject.Add("sub_table", temp_table_sub);
                result.Data = JsonHelper.ModelToJson<DbObject>(dbObject);
            }
            return result;
        }
        /// <summary>
        /// 合并打印捡货单(二维)
        /// </summary>
        [ApiAttr("business.print.mergepick.onedpt.twodimen.get", "合并打印捡货单(二维)单个发货地收货地")]
        public CloudDataEntity GetPrintMergePickOneDptTable()
        {
            // Two-dimensional merge for a single sending and receiving location; it checks the
            // selected lists before building.
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                DAPrintPick oPick = new DAPrintPick();
                string temp_table = self.GetTempTable + "M";
                string temp_table_sub = self.GetTempTable + "S";

                DbArray dArray = JsonHelper.JsonToDbArray(self.Get("id").Value);
                string returnInnerValue = sfStringHelper.GetArrayJoinStr(dArray, "id", "','");

                // Both checks run on the joined id list before any temp table is filled. Nothing
                // here reads a result from them, so any effect on the flow has to come from inside
                // the calls themselves.
                oPick.CheckSetDepotRepeat(dbBase, returnInnerValue);
                oPick.CheckGetDepotRepeat(dbBase, returnInnerValue);

                //权限值--成本价权限,零售价权限
                bool bBool_Cost = self.GetMenuPower.byViewcost;
                bool bBool_Retail = self.GetMenuPower.byViewpirce;

                // The fill runs only after both checks have returned normally; if either throws,
                // no table work starts and the using block still disposes dbBase.
                oPick.GetPrintMergePickOneDptTable(dbBase, temp_table, temp_table_sub, returnInnerValue, GetCompany(), bBool_Cost, bBool_Retail);

                DbObject dbObject = new DbObject();
                dbObject.Add("main_table", temp_table);
                dbObject.Add("sub_table", temp_table_sub);
                result.Data = JsonHelper.ModelToJson<DbObject>(dbObject);
            }
            return result;
        }
        #endregion


        #region 打印捡货单(一维)一维格式
        /// <summary>
        /// 打印捡货单(一维)
        /// </summary>
        [ApiAttr("business.print.pick.onediom.get", "打印捡货单一维打印格式")]
        public CloudDataEntity GetPrintPickOneDiomTable()
        {
            // One-dimensional pick list for a single request id, with an explicit sort.
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                string id = self.Get("id").Value;
                string temp_table = self.GetTempTable + "M";
                string temp_table_sub = self.GetTempTable + "S";

                //权限值--成本价权限,零售价权限
                bool bBool_Cost = self.GetMenuPower.byViewcost;
                bool bBool_Retail = self.GetMenuPower.byViewpirce;
                
                // The last two keys are size fields, so within one color sizes follow showorder,
                // with sizeid breaking ties. The aliases g, b, c and d must match those used in
                // the data-access query.
                string strOrder = "g.seatid,b.styleid,c.colorid,d.showorder,d.sizeid";
                
                DAPrintPick oPick = new DAPrintPick();
                //表头(临时表格)
                oPick.GetPrintPickOneDiomTable(dbBase, temp_table, temp_table_sub,
                    id, GetCompany(), strOrder, bBool_Cost, bBool_Retail);

                DbObject dbObject = new DbObject();
                dbObject.Add("main_table", temp_table);
                dbObject.Add("sub_table", temp_table_sub);
                result.Data = JsonHelper.ModelToJson<DbObject>(dbObject);
            }
            return result;
        }
        #endregion


        #region 合并打印捡货单(多抬头十五尺码)
        /// <summary>
        /// 合并打印捡货单(多抬头十五尺码)
        /// </summary>
        [ApiAttr("business.print.mergepick.tenfive.risesget", "打印捡货合并单(多抬头十五尺码)")]
        public CloudDataEntity GetPrintPickMergeRisesTenFiveSizeTable()
        {
            // Merged multi-header fifteen-size layout with three temp tables.
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                // Although the layout is merged, id is passed raw, not parsed as an array, so any
                // splitting of several ids happens inside the data-access call.
                string id = self.Get("id").Value;
                string temp_table = self.GetTempTable + "M";
                string temp_table_sub = self.GetTempTable + "S";
                string temp_table_sub2 = self.GetTempTable + "G";

                DAPrintPick oPick = new DAPrintPick();
                //权限值--成本价权限,零售价权限
                bool bBool_Cost = self.GetMenuPower.byViewcost;
                bool bBool_Retail = self.GetMenuPower.byViewpirce;
                // As in the single multi-header route, G goes before S in the arguments, and no
                // sort string is given.
                oPick.GetPrintMergePickRisesTenFiveSizeTable(dbBase, temp_table, temp_table_sub2, temp_table_sub,
                    id, GetCompany(), bBool_Cost, bBool_Retail);

                DbObject dbObject = new DbObject();
                dbObject.Add("main_table", temp_table);
                dbObject.Add("sub_table", temp_table_sub);
                dbObject.Add("sub_table2", temp_table_sub2);
                result.Data = JsonHelper.ModelToJson<DbObject>(dbObject);
            }
            return result;
        }
        #endregion

        #region 打印捡货合并单(十五尺码)
        /// <summary>
        /// 打印捡货合并单(十五尺码)
        /// </summary>
        [ApiAttr("business.print.mergepick.tenfive.get", "打印捡货合并单(十五尺码)")]
        public CloudDataEntity GetPrintPickMergeTenFiveSizeTable()
        {
            // Merged fifteen-size layout with a header and a detail table.
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                // The raw id is passed on here as well, with no JSON parsing in this method.
                string id = self.Get("id").Value;
                string temp_table = self.GetTempTable + "M";
                string temp_table_sub = self.GetTempTable + "S";

                DAPrintPick oPick = new DAPrintPick();

                //权限值--成本价权限,零售价权限
                bool bBool_Cost = self.GetMenuPower.byViewcost;
                bool bBool_Retail = self.GetMenuPower.byViewpirce;

                //表头(临时表格)
                oPick.GetPrintPickMergeTenFiveSizeTable(dbBase, temp_table, temp_table_sub,
                    id, GetCompany(), bBool_Cost, bBool_Retail);

                DbObject dbObject = new DbObject();
                dbObject.Add("main_table", temp_table);
                dbObject.Add("sub_table", temp_table_sub);
                result.Data = JsonHelper.ModelToJson<DbObject>(dbObject);
            }
            return result;
        }
        #endregion

        #region 合并打印捡货合并单(十尺码)
        /// <summary>
        /// 合并打印捡货合并单(十尺码)
        /// </summary>
        [ApiAttr("business.print.merge.mergepick.ten.get", "合并打印捡货合并单(十尺码)")]
        public CloudDataEntity GetPrintMergePickMergeTenSizeTable()
        {
            // Merged print of merged pick lists in ten sizes; it builds a single temp table.
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                DAPrintPick oPick = new DAPrintPick();
                // The one table takes the S suffix. The response reports it under sub_table and
                // has no main_table key, so clients must not expect a header table here.
                string temp_table = self.GetTempTable + "S";
                
                DbArray dArray = JsonHelper.JsonToDbArray(self.Get("id").Value);
                string returnInnerValue = sfStringHelper.GetArrayJoinStr(dArray, "id", "','");

                // The depot check runs on the joined ids before the fill, in the same order as in
                // the single-location two-dimensional route.
                oPick.CheckSelljhDepotRepeat(dbBase, returnInnerValue);
                
                //权限值--成本价权限,零售价权限
                bool bBool_Cost = self.GetMenuPower.byViewcost;
                bool bBool_Retail = self.GetMenuPower.byViewpirce;

                // This call takes one table name, unlike the other merge calls.
                oPick.GetPrintMergePickMergeTenSizeTable(dbBase, temp_table, returnInnerValue, GetCompany(), bBool_Cost, bBool_Retail);

                DbObject dbObject = new DbObject();
                dbObject.Add("sub_table", temp_table);
                result.Data = JsonHelper.ModelToJson<DbObject>(dbObject);
            }
            return result;
        }
        #endregion

        #region 打印捡货合并单-发货单(十尺码)
        /// <summary>
        /// 打印捡货合并单-发货单(十尺码)
        /// </summary>
        [ApiAttr("business.print.mergepicksell.ten.get", "打印捡货合并单-发货单(十尺码)")]
        public CloudDataEntity GetPrintPickMergeBySellTenTable()
        {
            // Merged pick list printed by its sell (发货) documents; the id list comes from the
            // database, not the request body.
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                DAPrintPick oPick = new DAPrintPick();
                string temp_table = self.GetTempTable + "M";
                string temp_table_sub = self.GetTempTable + "S";

                // GetSellId derives the array from the raw request id; the rows' id fields are
                // then joined with the same quote, comma, quote separator used in the merge
                // routes.
                DbArray dArray = oPick.GetSellId(dbBase, self.Get("id").Value);
                string returnInnerValue = sfStringHelper.GetArrayJoinStr(dArray, "id", "','");

                //权限值--成本价权限,零售价权限
                bool bBool_Cost = self.GetMenuPower.byViewcost;
                bool bBool_Retail = self.GetMenuPower.byViewpirce;


                // The call receives both the raw request id and the joined sell id list, so it can
                // use either the merged list itself or its sell documents.
                oPick.GetPrintPickMergeBySellTenTable(dbBase, temp_table, temp_table_sub,
                    self.Get("id").Value, returnInnerValue, GetCompany(), bBool_Cost, bBool_Retail);

                DbObject dbObject = new DbObject();
                dbObject.Add("main_table", temp_table);
                dbObject.Add("sub_table", temp_table_sub);
                result.Data = JsonHelper.ModelToJson<DbObject>(dbObject);
            }
            return result;
        }
        #endregion

        #region 打印捡货单差异
        /// <summary>
        /// 打印捡货单差异
        /// </summary>
        [ApiAttr("business.print.sellpickcy.get", "打印捡货单差异")]
        public CloudDataEntity GetPrintSellPickCyTable()
        {
            // Difference report for a pick list, sorted by seat, style, color and size.
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                string id = self.Get("id").Value;
                string temp_table = self.GetTempTable + "M";
                string temp_table_sub = self.GetTempTable + "S";

                //权限值--成本价权限,零售价权限
                bool bBool_Cost = self.GetMenuPower.byViewcost;
                bool bBool_Retail = self.GetMenuPower.byViewpirce;

                // The id actually used comes from parsing the request id as a JSON object and
                // reading its id field, so this route expects an object with an id field, not a
                // bare value.
                DbObject dbObject1 = JsonHelper.JsonToDbObject(self.Params["id"].Value);

                DAPrintPick oPick = new DAPrintPick();

                // The keys go through aliases g, cc, dd and ee; sizes end the order by showorder,
                // then sizeid, as in the one-dimensional layout.
                String strOrder = "g.seatid,cc.styleid,dd.colorid,ee.showorder,ee.sizeid";

                //表头(临时表格)
                oPick.GetPrintSellPickCyTable(dbBase, temp_table, temp_table_sub,
                    dbObject1.GetString("id"), strOrder, GetCompany(), bBool_Cost, bBool_Retail);

                DbObject dbObject = new DbObject();
                dbObject.Add("main_table", temp_table);
                dbObject.Add("sub_table", temp_table_sub);
                result.Data = JsonHelper.ModelToJson<DbObject>(dbObject);

            }
            return result;
        }
        /// <summary>
        /// 打印捡货单差异排序方式1
        /// </summary>
        [ApiAttr("business.print.sellpickcy.order1.get", "打印捡货单差异排序方式1")]
        public CloudDataEntity GetPrintSellPickCyTableOrder1()
        {
            // Same difference report as above, with a sort led by helpid.
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                string id = self.Get("id").Value;
                string temp_table = self.GetTempTable + "M";
                string temp_table_sub = self.GetTempTable + "S";

                //权限值--成本价权限,零售价权限
                bool bBool_Cost = self.GetMenuPower.byViewcost;
                bool bBool_Retail = self.GetMenuPower.byViewpirce;

                DbObject dbObject1 = JsonHelper.JsonToDbObject(self.Params["id"].Value);

                DAPrintPick oPick = new DAPrintPick();

                // helpid replaces seat and style as the leading key, so rows with equal helpid
                // order by color, then size showorder and sizeid.
                String strOrder = "cc.helpid,dd.colorid,ee.showorder,ee.sizeid";

                //表头(临时表格)
                oPick.GetPrintSellPickCyTable(dbBase, temp_table, temp_table_sub,
                    dbObject1.GetString("id"), strOrder, GetCompany(), bBool_Cost, bBool_Retail);

                DbObject dbObject = new DbObject();
                dbObject.Add("main_table", temp_table);
                dbObject.Add("sub_table", temp_table_sub);
                result.Data = JsonHelper.ModelToJson<DbObject>(dbObject);
            }
            return result;
        }
        #endregion
        #region 打印合并捡货单差异
        /// <summary>
        /// Difference report for merged pick lists. The id is read from a JSON object as in the
        /// difference routes above, the same permission flags are forwarded, and no sort string is
        /// passed, so ordering is left to GetPrintSelljhCyTable.
        /// </summary>
        [ApiAttr("business.print.selljhcy.get", "打印合并捡货单差异")]
        public CloudDataEntity GetPrintSelljhCyTable()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                string id = self.Get("id").Value;
                string temp_table = self.GetTempTable + "M";
                string temp_table_sub = self.GetTempTable + "S";
                DbObject dbObject1 = JsonHelper.JsonToDbObject(self.Params["id"].Value);
                DAPrintPick oPick = new DAPrintPick();

                //权限值--成本价权限,零售价权限
                bool bBool_Cost = self.GetMenuPower.byViewcost;
                bool bBool_Retail = self.GetMenuPower.byViewpirce;

                //表头(临时表格)
                oPick.GetPrintSelljhCyTable(dbBase, temp_table, temp_table_sub,
                    dbObject1.GetString("id"), GetCompany(), bBool_Cost, bBool_Retail);

                // Both table names are returned under the usual keys, matching the single pick
                // list difference routes.
                DbObject dbObject = new DbObject();
                dbObject.Add("main_table", temp_table);
                dbObject.Add("sub_table", temp_table_sub);
                result.Data = JsonHelper.ModelToJson<DbObject>(dbObject);

            }
            return result;
        }
        #endregion
    }
}
