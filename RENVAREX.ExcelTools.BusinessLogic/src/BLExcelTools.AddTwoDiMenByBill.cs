/*
 * Imports the lines of one bill from a temporary Excel import table into the detail tables of the
 * bill type that the menu id selects, and then recomputes that bill's totals. AddTwoDiMenByBill
 * reads the rows once and begins a transaction on a single connection. It then runs at most one of
 * eighteen blocks, because no menu id appears in more than one condition. Every block keeps the
 * same order: optionally swap in merged rows, delete the bill's old detail rows, map each style to
 * a generated id, write one detail row per line, read back the style rows and write them with a
 * padded box id, then refresh the summary. The retail block also refreshes prices and passes the
 * bill summary to PushSkfs before the single commit.
 */
using System.Data;
using System.Text;
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.Entity;
using RENVAREX.ExcelTools.DataAccess;
using Cloud.Public.DataAccess;
using Cloud.Public.BusinessLogic.system;
using Cloud.Public.BusinessLogic.domain;

namespace RENVAREX.ExcelTools.BusinessLogic
{
    public partial class BLExcelTools : BaseBusiness
    {
        #region 公共处理业务，依据业务可拆分，目前未拆分
        /// <summary>
        /// 二维Excel按单导入获取校验数据公共处理接口
        /// </summary>
        [ApiAttr("business.exceltools.twodimen.bill.add", "二维Excel按单导入获取校验数据公共处理接口")]
        public void AddTwoDiMenByBill()
        {
            // The menu id alone chooses the target bill type. A value that is in none of the lists
            // below leaves the transaction with no writes, and only the commit runs.
            int menuid = self.Get("menuid").ToInt32();
            // Name of the temporary table that holds the parsed import rows. It goes to
            // GetDataByBill below and to GetDataByBillGrandAdd in the merge branch of whichever
            // block runs.
            string tableName = self.Get("invalid_temp").Value; //临时表名
            // Id of the bill being filled. Each block uses it to delete the old detail rows, as
            // the code column of every new row, and as the key for reading back style rows and
            // refreshing totals.
            string id = self.Get("id").Value;//明细ID
            PublicExcelHandler excelhandler = new PublicExcelHandler();
            // Every read, delete, insert and refresh below uses this one connection, so all of
            // them share the transaction that is begun on it. The using block disposes the
            // connection after the commit.
            using (DbBase dbbase = self.GetDbBase())
            {
                // This read runs before the transaction begins. When issum is true, the block that
                // runs overwrites this array, and this result is then not used for inserting.
                DbArray arra = excelhandler.GetDataByBill(dbbase, tableName);
                // The refresh helpers take a DbFactory while the data-access calls take DbBase,
                // and both references point to the same object. The cast throws
                // InvalidCastException if GetDbBase returns a DbBase of any other type.
                DbFactory dbfactory = (DbFactory)dbbase;
                // Commit at the end of the method is reached only if none of the calls between
                // here and there throws.
                dbfactory.BeginTransaction();

                //调价单，此处可拆分，每种单据类型对应一个方法，放在不同类里面
                if (menuid == 1020101
                    || menuid == 1020102
                    || menuid == 1020103
                    || menuid == 1020104
                    || menuid == 1020105
                    || menuid == 2001004
                    || menuid == 2001005
                    || menuid == 3001001
                    || menuid == 3001002
                    || menuid == 3001005
                    || menuid == 3001006
                    || menuid == 3001007
                    )
                {
                    // DAIndent supplies this block's delete, line insert, style read and style
                    // insert. Each later block has the same shape and differs only in its
                    // data-access class, its table name and its refresh call.
                    DAIndent da = new DAIndent();
                    // When issum is true, GetDataByBillGrandAdd receives the bill's own table and
                    // id as well as the temporary table. It is called before delsub, while the
                    // bill's existing detail rows are still in place.
                    if (self.Get("issum").ToBool())
                    {
                        arra = excelhandler.GetDataByBillGrandAdd(dbbase, tableName, "u_indent", id);
                    }
                    // The old rows are removed before any insert. The inserts that follow
                    // therefore make up the bill's whole detail set rather than adding to it.
                    da.delsub(dbbase, id);//:将原单据子档，单品款式档，box档数据木掉
                    // Keys are style_id strings and values are read from self.NewId. When a style
                    // appears on several lines, its key is set once per line, and the value left
                    // in the map is the one that every line of that style reads back.
                    DbObject styleid = new DbObject();//为每个款式绑定一个独立的id
                    foreach (DbObject dbobj in arra)
                    {
                        // The map is filled completely before any row is written. Lines of one
                        // style therefore all get the same stored value, wherever they sit: with
                        // lines A(S1), B(S2), C(S1), lines A and C carry the same style_code.
                        styleid.Set(dbobj.GetString("style_id"), self.NewId);
                    }
                    // Each line gets its own new id, and code ties it to the bill. style_code holds
                    // the bound id from the map, not the raw style value.
                    foreach (DbObject dbobj in arra)
                    {
                        // Quantity, the cost and price columns, discount and comment are copied
                        // with GetValue and are not converted. The row id is read from self.NewId
                        // separately from the style value in the map.
                        var param = new { id = self.NewId, code = id, style_code = styleid.GetValue(dbobj.GetString("style_id")), clothing_id = dbobj.GetValue("clothing_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };
                        da.AddSub(dbbase, param);
                    }
                    // This read runs after every AddSub, so it returns style rows built from the
                    // lines just written. The id and boxid used below come from this query, not
                    // from the import.
                    DbArray stylebox = da.GetIndentStyle(dbbase, id);//查询绑定ID后的子档数据
                    foreach (DbObject dbobj in stylebox)
                    {
                        // The queried box id is left-padded with zeros to five characters and
                        // prefixed with L, so "12" becomes "L00012". PadLeft never truncates, so
                        // "123456" becomes "L123456".
                        var param = new { id = dbobj.GetString("id"), code = id, boxid = "L" + dbobj.GetString("boxid").PadLeft(5, '0'), style_id = dbobj.GetValue("style_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };
                        da.AddIndentStyle(dbbase, param);
                    }
                    // The refresh runs last, after both the line rows and the style rows exist. It
                    // receives the DbFactory reference, so it runs on the same connection and
                    // inside the same transaction.
                    BLRefreshSummary update = new BLRefreshSummary();
                    update.RefreshIndent(dbfactory, id);
                }

                //定牌将业务单
                if (menuid == 1021001 || menuid == 3001008)
                {
                    // DAQuota supplies this block's calls, and "u_quota" names the bill table for
                    // the merge branch. Otherwise the steps match the first block.
                    DAQuota da = new DAQuota();
                    if (self.Get("issum").ToBool())
                    {
                        // The merged rows replace arra completely. The array read from the
                        // temporary table at the start is not combined with them here.
                        arra = excelhandler.GetDataByBillGrandAdd(dbbase, tableName, "u_quota", id);
                    }
                    da.delsub(dbbase, id);//:将原单据子档，单品款式档，box档数据木掉
                    // This map is local to the block and starts empty. No style key carries over
                    // from another block or from an earlier call.
                    DbObject styleid = new DbObject();//为每个款式绑定一个独立的id
                    foreach (DbObject dbobj in arra)
                    {
                        styleid.Set(dbobj.GetString("style_id"), self.NewId);
                    }
                    foreach (DbObject dbobj in arra)
                    {
                        var param = new { id = self.NewId, code = id, style_code = styleid.GetValue(dbobj.GetString("style_id")), clothing_id = dbobj.GetValue("clothing_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };
                        da.AddSub(dbbase, param);
                    }
                    // The style rows are read by bill id only, so they reflect the lines that
                    // AddSub has just inserted for this bill.
                    DbArray stylebox = da.GetQuotaStyle(dbbase, id);//查询绑定ID后的子档数据
                    foreach (DbObject dbobj in stylebox)
                    {
                        var param = new { id = dbobj.GetString("id"), code = id, boxid = "L" + dbobj.GetString("boxid").PadLeft(5, '0'), style_id = dbobj.GetValue("style_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };
                        // Each style row keeps the id returned by the query. Only boxid is
                        // reshaped before the insert.
                        da.AddQuotaStyle(dbbase, param);
                    }
                    BLRefreshSummary update = new BLRefreshSummary();
                    // The quota totals are recomputed only after all inserts in this block have
                    // finished.
                    update.RefreshQuota(dbfactory, id);
                }

                //销售出库单
                if (menuid == 1021002 || menuid == 3001009)
                {
                    // DASell supplies the calls for this block, and "u_sell" is the merge table.
                    // The block runs for two menu ids.
                    DASell da = new DASell();
                    if (self.Get("issum").ToBool())
                    {
                        // The parameter issum is read again in every block. It is not cached, and
                        // its value only changes which array feeds the loops below.
                        arra = excelhandler.GetDataByBillGrandAdd(dbbase, tableName, "u_sell", id);
                    }
                    // If the import array is empty, the delete still runs and both loops do
                    // nothing. The bill is then left with no detail rows, and the refresh runs
                    // over what remains.
                    da.delsub(dbbase, id);//:将原单据子档，单品款式档，box档数据木掉
                    DbObject styleid = new DbObject();//为每个款式绑定一个独立的id
                    foreach (DbObject dbobj in arra)
                    {
                        styleid.Set(dbobj.GetString("style_id"), self.NewId);
                    }
                    foreach (DbObject dbobj in arra)
                    {
                        // There is one AddSub call per element of arra, so N imported lines
                        // produce N inserts, even when two lines repeat the same style and
                        // clothing.
                        var param = new { id = self.NewId, code = id, style_code = styleid.GetValue(dbobj.GetString("style_id")), clothing_id = dbobj.GetValue("clothing_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };
                        da.AddSub(dbbase, param);
                    }
                    // GetSellStyle is keyed on the same bill id that was passed to delsub. The
                    // read therefore cannot see any line rows that delsub has just removed.
                    DbArray stylebox = da.GetSellStyle(dbbase, id);//查询绑定ID后的子档数据
                    foreach (DbObject dbobj in stylebox)
                    {
                        // The style insert copies the queried quantity and price columns as they
                        // are. Only boxid is rebuilt, as L plus five or more digits.
                        var param = new { id = dbobj.GetString("id"), code = id, boxid = "L" + dbobj.GetString("boxid").PadLeft(5, '0'), style_id = dbobj.GetValue("style_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };
                        da.AddSellStyle(dbbase, param);
                    }
                    BLRefreshSummary update = new BLRefreshSummary();
                    // RefreshSell is the last step for sales bills, and no price refresh or push
                    // follows it here.
                    update.RefreshSell(dbfactory, id);
                }

                //零售单,实销单，批发退货（按单导入，批量导入）都用到同一个单据
                if (menuid == 1021008
                    || menuid == 1021009
                    || menuid == 3001021
                    || menuid == 3001020)
                {

                    // Four menu ids share this retail table. This is the only block that also
                    // refreshes prices, reads a summary and calls PushSkfs.
                    DARetail da = new DARetail();
                    if (self.Get("issum").ToBool())
                    {
                        // The merge reads against "u_retail" for the bill given by id.
                        arra = excelhandler.GetDataByBillGrandAdd(dbbase, tableName, "u_retail", id);
                    }
                    // The delete runs before the price and money columns below are written.
                    da.delsub(dbbase, id);//:将原单据子档，单品款式档，box档数据木掉
                    DbObject styleid = new DbObject();//为每个款式绑定一个独立的id
                    foreach (DbObject dbobj in arra)
                    {
                        // This pass only fills the style map and writes nothing to the database.
                        styleid.Set(dbobj.GetString("style_id"), self.NewId);
                    }
                    foreach (DbObject dbobj in arra)
                    {
                        // Only retail lines carry price and money. Price repeats s_price, and
                        // money is GetDecimal(s_price) times GetInt32(nums). For example, 19.90 ×
                        // 3 gives 59.70, computed in decimal with no float rounding.
                        var param = new { id = self.NewId, code = id, style_code = styleid.GetValue(dbobj.GetString("style_id")), clothing_id = dbobj.GetValue("clothing_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), price = dbobj.GetValue("s_price"), money = dbobj.GetDecimal("s_price") * dbobj.GetInt32("nums"), comment = dbobj.GetValue("comment") };
                        da.AddSub(dbbase, param);
                    }


                    // The style rows are read after all retail lines, including their money
                    // values, have been inserted.
                    DbArray stylebox = da.GetRetailStyle(dbbase, id);//查询绑定ID后的子档数据
                    foreach (DbObject dbobj in stylebox)
                    {
                        // The style rows take the same field set as in the other blocks. Price and
                        // money are not passed here.
                        var param = new { id = dbobj.GetString("id"), code = id, boxid = "L" + dbobj.GetString("boxid").PadLeft(5, '0'), style_id = dbobj.GetValue("style_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };
                        da.AddRetailStyle(dbbase, param);
                    }
                    // The price helper is built from the request's parameters and is called with
                    // the bill id and menu id. It runs before RefreshRetail, so the totals refresh
                    // sees any prices it has written.
                    BLStylePriceRefreshPublic stylepriceupdate = new BLStylePriceRefreshPublic(self.Params);
                    stylepriceupdate.RefreshPricePublic(dbbase, id, menuid);
                    BLRefreshSummary update = new BLRefreshSummary();
                    // The retail totals are recomputed after the price refresh and before the
                    // summary is read.
                    update.RefreshRetail(dbfactory, id);
                    // The summary is read only after both refresh calls have run on this
                    // connection within the open transaction.
                    DbObject summany = da.GetRetailSummany(dbbase, id);
                    // PushSkfs receives the connection, the bill id and the summary just read. It
                    // runs before Commit, so if it throws, Commit is not reached.
                    PushSkfs(dbbase, id, summany);
                }

                //调拨计划单,门店，工厂调拨
                if (menuid == 1022001
                    || menuid == 3001017
                    || menuid == 1022002
                    || menuid == 3001038)
                {
                    // DAMovePlan supplies this block's calls, and "u_moveplan" is its merge table.
                    // Four menu ids lead here.
                    DAMovePlan da = new DAMovePlan();
                    if (self.Get("issum").ToBool())
                    {
                        // The rows returned here replace the temporary-table rows for both insert
                        // loops.
                        arra = excelhandler.GetDataByBillGrandAdd(dbbase, tableName, "u_moveplan", id);
                    }
                    da.delsub(dbbase, id);//:将原单据子档，单品款式档，box档数据木掉
                    DbObject styleid = new DbObject();//为每个款式绑定一个独立的id
                    foreach (DbObject dbobj in arra)
                    {
                        styleid.Set(dbobj.GetString("style_id"), self.NewId);
                    }
                    foreach (DbObject dbobj in arra)
                    {
                        // The anonymous object is split across two lines but carries the same
                        // fields as the first block's line insert.
                        var param = new { id = self.NewId, code = id, style_code = styleid.GetValue(dbobj.GetString("style_id")), clothing_id = dbobj.GetValue("clothing_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price")
                            , x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };
                        da.AddSub(dbbase, param);
                    }
                    // Only the rows that belong to this bill id are read back.
                    DbArray stylebox = da.GetMovePlanStyle(dbbase, id);//查询绑定ID后的子档数据
                    foreach (DbObject dbobj in stylebox)
                    {
                        // The padding example holds here as well: a box id of "7" becomes
                        // "L00007".
                        var param = new { id = dbobj.GetString("id"), code = id, boxid = "L" + dbobj.GetString("boxid").PadLeft(5, '0'), style_id = dbobj.GetValue("style_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };
                        da.AddMovePlanStyle(dbbase, param);
                    }
                    BLRefreshSummary update = new BLRefreshSummary();
                    // RefreshMoveplan runs after both insert loops for move plans.
                    update.RefreshMoveplan(dbfactory, id);
                }

                //调拨出库单,门店，工厂调拨
                if (menuid == 1022003
                    || menuid == 2001006
                    || menuid == 3001018)
                {
                    // DAMove supplies this block's calls, and "u_move" is its merge table. Three
                    // menu ids lead here.
                    DAMove da = new DAMove();
                    if (self.Get("issum").ToBool())
                    {
                        // The merge uses the bill table "u_move" with the same bill id that the
                        // delete uses.
                        arra = excelhandler.GetDataByBillGrandAdd(dbbase, tableName, "u_move", id);
                    }
                    da.delsub(dbbase, id);//:将原单据子档，单品款式档，box档数据木掉
                    DbObject styleid = new DbObject();//为每个款式绑定一个独立的id
                    foreach (DbObject dbobj in arra)
                    {
                        styleid.Set(dbobj.GetString("style_id"), self.NewId);
                    }
                    foreach (DbObject dbobj in arra)
                    {
                        // Each line is tied to the bill through code = id, and its style_code is
                        // the value taken from the map.
                        var param = new { id = self.NewId, code = id, style_code = styleid.GetValue(dbobj.GetString("style_id")), clothing_id = dbobj.GetValue("clothing_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price")
                            , x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };
                        da.AddSub(dbbase, param);
                    }
                    // GetMoveStyle must run after the AddSub loop. Read any earlier, it would not
                    // include the lines imported in this call.
                    DbArray stylebox = da.GetMoveStyle(dbbase, id);//查询绑定ID后的子档数据
                    foreach (DbObject dbobj in stylebox)
                    {
                        // The style-row id comes from the query, so AddMoveStyle writes rows that
                        // line up with what GetMoveStyle returned.
                        var param = new { id = dbobj.GetString("id"), code = id, boxid = "L" + dbobj.GetString("boxid").PadLeft(5, '0'), style_id = dbobj.GetValue("style_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };
                        da.AddMoveStyle(dbbase, param);
                    }
                    BLRefreshSummary update = new BLRefreshSummary();
                    // The totals for the move bill are refreshed inside the same transaction.
                    update.RefreshMove(dbfactory, id);
                }

                //定单入库，定单出库，门店补货计划单
                if (menuid == 1022005
                    || menuid == 2001008
                    || menuid == 3001036
                    || menuid == 3001039)
                {
                    // DAMSell supplies this block's calls, and "u_msell" is its merge table. Four
                    // menu ids lead here.
                    DAMSell da = new DAMSell();
                    if (self.Get("issum").ToBool())
                    {
                        // The merged array, rather than the temporary-table read, feeds this block
                        // when issum is true.
                        arra = excelhandler.GetDataByBillGrandAdd(dbbase, tableName, "u_msell", id);
                    }
                    da.delsub(dbbase, id);//:将原单据子档，单品款式档，box档数据木掉
                    DbObject styleid = new DbObject();//为每个款式绑定一个独立的id
                    foreach (DbObject dbobj in arra)
                    {
                        styleid.Set(dbobj.GetString("style_id"), self.NewId);
                    }
                    foreach (DbObject dbobj in arra)
                    {
                        // This row has the same shape as in the other non-retail blocks: no price
                        // or money fields are added.
                        var param = new { id = self.NewId, code = id, style_code = styleid.GetValue(dbobj.GetString("style_id")), clothing_id = dbobj.GetValue("clothing_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price")
                            , x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };
                        da.AddSub(dbbase, param);
                    }
                    // The style rows are read back by bill id after the line inserts.
                    DbArray stylebox = da.GetMSellStyle(dbbase, id);//查询绑定ID后的子档数据
                    foreach (DbObject dbobj in stylebox)
                    {
                        var param = new { id = dbobj.GetString("id"), code = id, boxid = "L" + dbobj.GetString("boxid").PadLeft(5, '0'), style_id = dbobj.GetValue("style_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };
                        da.AddMSellStyle(dbbase, param);
                    }
                    BLRefreshSummary update = new BLRefreshSummary();
                    // RefreshMsell runs last in this block, after both insert loops.
                    update.RefreshMsell(dbfactory, id);
                }


                //工厂出库通知管理申请单，工厂出库通知单管理，工厂入库通知审核，车间出库通知管理，车间出库通知审核，
                if (menuid == 1023001
                    || menuid == 1023002
                    || menuid == 2001011
                    || menuid == 3001003
                    || menuid == 3001012
                    || menuid == 3001013)
                {
                    // DAOutIndentSQ supplies this block's calls, and "u_outindentsq" is its merge
                    // table. Six menu ids lead here.
                    DAOutIndentSQ da = new DAOutIndentSQ();
                    if (self.Get("issum").ToBool())
                    {
                        // The table name passed here differs from "u_outindentchk" and
                        // "u_outindentset" in the two blocks that follow.
                        arra = excelhandler.GetDataByBillGrandAdd(dbbase, tableName, "u_outindentsq", id);
                    }
                    da.delsub(dbbase, id);//:将原单据子档，单品款式档，box档数据木掉
                    DbObject styleid = new DbObject();//为每个款式绑定一个独立的id
                    foreach (DbObject dbobj in arra)
                    {
                        styleid.Set(dbobj.GetString("style_id"), self.NewId);
                    }
                    foreach (DbObject dbobj in arra)
                    {
                        // A line whose style_id is already in the map reuses that key's stored
                        // value as its style_code.
                        var param = new { id = self.NewId, code = id, style_code = styleid.GetValue(dbobj.GetString("style_id")), clothing_id = dbobj.GetValue("clothing_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };
                        da.AddSub(dbbase, param);
                    }
                    // GetOutIndentSQStyle reads by this bill id after the line inserts.
                    DbArray stylebox = da.GetOutIndentSQStyle(dbbase, id);//查询绑定ID后的子档数据
                    foreach (DbObject dbobj in stylebox)
                    {
                        var param = new { id = dbobj.GetString("id"), code = id, boxid = "L" + dbobj.GetString("boxid").PadLeft(5, '0'), style_id = dbobj.GetValue("style_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };
                        da.AddOutIndentSQStyle(dbbase, param);
                    }
                    BLRefreshSummary update = new BLRefreshSummary();
                    // The totals refresh uses RefreshOutindentsq, which matches this block's
                    // data-access class.
                    update.RefreshOutindentsq(dbfactory, id);
                }
                //工厂出库通知审核单，车间出库管理
                if (menuid == 1023003
                    || menuid == 3001014)
                {
                    // DAOutIndentChk supplies this block's calls, and "u_outindentchk" is its
                    // merge table. Two menu ids lead here.
                    DAOutIndentChk da = new DAOutIndentChk();
                    if (self.Get("issum").ToBool())
                    {
                        // The merge for this block reads against "u_outindentchk".
                        arra = excelhandler.GetDataByBillGrandAdd(dbbase, tableName, "u_outindentchk", id);
                    }
                    da.delsub(dbbase, id);//:将原单据子档，单品款式档，box档数据木掉
                    DbObject styleid = new DbObject();//为每个款式绑定一个独立的id
                    foreach (DbObject dbobj in arra)
                    {
                        styleid.Set(dbobj.GetString("style_id"), self.NewId);
                    }
                    foreach (DbObject dbobj in arra)
                    {
                        // The line insert is built from arra, which is either the temporary-table
                        // read or the merged rows chosen above.
                        var param = new { id = self.NewId, code = id, style_code = styleid.GetValue(dbobj.GetString("style_id")), clothing_id = dbobj.GetValue("clothing_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };
                        da.AddSub(dbbase, param);
                    }
                    DbArray stylebox = da.GetOutIndentChkStyle(dbbase, id);//查询绑定ID后的子档数据
                    foreach (DbObject dbobj in stylebox)
                    {
                        var param = new { id = dbobj.GetString("id"), code = id, boxid = "L" + dbobj.GetString("boxid").PadLeft(5, '0'), style_id = dbobj.GetValue("style_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };
                        // The padded boxid is the only value changed between the style query and
                        // this insert.
                        da.AddOutIndentChkStyle(dbbase, param);
                    }
                    BLRefreshSummary update = new BLRefreshSummary();
                    // RefreshOutindentchk is called through the DbFactory reference.
                    update.RefreshOutindentchk(dbfactory, id);
                }

                //工厂出库管理，车间出库管理
                if (menuid == 1023004
                    || menuid == 2001012
                    || menuid == 3001004
                    || menuid == 3001015)
                {
                    // DAOutIndentSet supplies this block's calls, and "u_outindentset" is its
                    // merge table. Four menu ids lead here.
                    DAOutIndentSet da = new DAOutIndentSet();
                    if (self.Get("issum").ToBool())
                    {
                        // The merge result overwrites arra before delsub runs.
                        arra = excelhandler.GetDataByBillGrandAdd(dbbase, tableName, "u_outindentset", id);
                    }
                    da.delsub(dbbase, id);//:将原单据子档，单品款式档，box档数据木掉
                    DbObject styleid = new DbObject();//为每个款式绑定一个独立的id
                    foreach (DbObject dbobj in arra)
                    {
                        styleid.Set(dbobj.GetString("style_id"), self.NewId);
                    }
                    foreach (DbObject dbobj in arra)
                    {
                        // Every line is written with code = id, so after the delete only this
                        // call's lines belong to the bill.
                        var param = new { id = self.NewId, code = id, style_code = styleid.GetValue(dbobj.GetString("style_id")), clothing_id = dbobj.GetValue("clothing_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };
                        da.AddSub(dbbase, param);
                    }
                    // The style rows returned here drive the AddOutIndentSetStyle loop.
                    DbArray stylebox = da.GetOutIndentSetStyle(dbbase, id);//查询绑定ID后的子档数据
                    foreach (DbObject dbobj in stylebox)
                    {
                        var param = new { id = dbobj.GetString("id"), code = id, boxid = "L" + dbobj.GetString("boxid").PadLeft(5, '0'), style_id = dbobj.GetValue("style_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };
                        da.AddOutIndentSetStyle(dbbase, param);
                    }
                    BLRefreshSummary update = new BLRefreshSummary();
                    // The outindentset totals are refreshed after all inserts.
                    update.RefreshOutindentset(dbfactory, id);
                }

                //盘点单，车间初始库存
                if (menuid == 1020113
                    || menuid == 1020114
                    || menuid == 1020117
                    || menuid == 2001013
                    || menuid == 2001014
                    || menuid == 2001017
                    || menuid == 3001024
                    || menuid == 3001023
                    || menuid == 3001022)
                {
                    // DAinventorySet supplies this block's calls, and "u_inventory" is its merge
                    // table. Nine menu ids lead here, the most of any block.
                    DAinventorySet da = new DAinventorySet();
                    if (self.Get("issum").ToBool())
                    {
                        // The merge reads the inventory table for this bill.
                        arra = excelhandler.GetDataByBillGrandAdd(dbbase, tableName, "u_inventory", id);
                    }
                    da.delsub(dbbase, id);//:将原单据子档，单品款式档，box档数据木掉
                    DbObject styleid = new DbObject();//为每个款式绑定一个独立的id
                    foreach (DbObject dbobj in arra)
                    {
                        styleid.Set(dbobj.GetString("style_id"), self.NewId);
                    }
                    foreach (DbObject dbobj in arra)
                    {
                        // The line fields are the same as for order bills, and inventory rows get
                        // no extra columns.
                        var param = new { id = self.NewId, code = id, style_code = styleid.GetValue(dbobj.GetString("style_id")), clothing_id = dbobj.GetValue("clothing_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };
                        da.AddSub(dbbase, param);
                    }
                    // The style rows are read back after all inventory lines have been inserted.
                    DbArray stylebox = da.GetInventoryStyle(dbbase, id);//查询绑定ID后的子档数据
                    foreach (DbObject dbobj in stylebox)
                    {
                        var param = new { id = dbobj.GetString("id"), code = id, boxid = "L" + dbobj.GetString("boxid").PadLeft(5, '0'), style_id = dbobj.GetValue("style_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };

                        // One AddInventoryStyle call is made per row returned by the query above.
                        da.AddInventoryStyle(dbbase, param);
                    }
                    BLRefreshSummary update = new BLRefreshSummary();
                    // RefreshInventory is the last step of this block.
                    update.RefreshInventory(dbfactory, id);
                }

                //生产订单
                if (menuid == 1020106
                    )
                {
                    // DAPlan supplies this block's calls, and "u_plan" is its merge table. This
                    // block runs for a single menu id.
                    DAPlan da = new DAPlan();
                    if (self.Get("issum").ToBool())
                    {
                        // The merged rows for "u_plan" replace arra when issum is true.
                        arra = excelhandler.GetDataByBillGrandAdd(dbbase, tableName, "u_plan", id);
                    }
                    da.delsub(dbbase, id);//:将原单据子档，单品款式档，box档数据木掉
                    DbObject styleid = new DbObject();//为每个款式绑定一个独立的id
                    foreach (DbObject dbobj in arra)
                    {
                        styleid.Set(dbobj.GetString("style_id"), self.NewId);
                    }
                    foreach (DbObject dbobj in arra)
                    {
                        var param = new { id = self.NewId, code = id, style_code = styleid.GetValue(dbobj.GetString("style_id")), clothing_id = dbobj.GetValue("clothing_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };
                        da.AddSub(dbbase, param);
                    }
                    // The plan's style rows are queried after the line inserts.
                    DbArray stylebox = da.GetPlanStyle(dbbase, id);//查询绑定ID后的子档数据
                    foreach (DbObject dbobj in stylebox)
                    {
                        var param = new { id = dbobj.GetString("id"), code = id, boxid = "L" + dbobj.GetString("boxid").PadLeft(5, '0'), style_id = dbobj.GetValue("style_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };

                        da.AddPlanStyle(dbbase, param);
                    }
                    BLRefreshSummary update = new BLRefreshSummary();
                    // RefreshPlan recomputes the plan's totals on the same connection.
                    update.RefreshPlan(dbfactory, id);
                }
                //车间加工单管理
                if (menuid == 1020115)
                {
                    // DAMake supplies this block's calls, and "u_make" is its merge table. This
                    // block runs for a single menu id.
                    DAMake da = new DAMake();
                    if (self.Get("issum").ToBool())
                    {
                        // The merge for this block reads "u_make".
                        arra = excelhandler.GetDataByBillGrandAdd(dbbase, tableName, "u_make", id);
                    }
                    da.delsub(dbbase, id);//:将原单据子档，单品款式档，box档数据木掉
                    DbObject styleid = new DbObject();//为每个款式绑定一个独立的id
                    foreach (DbObject dbobj in arra)
                    {
                        styleid.Set(dbobj.GetString("style_id"), self.NewId);
                    }
                    foreach (DbObject dbobj in arra)
                    {
                        var param = new { id = self.NewId, code = id, style_code = styleid.GetValue(dbobj.GetString("style_id")), clothing_id = dbobj.GetValue("clothing_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };
                        da.AddSub(dbbase, param);
                    }
                    // GetMakeStyle returns the style rows for this bill after the AddSub loop.
                    DbArray stylebox = da.GetMakeStyle(dbbase, id);//查询绑定ID后的子档数据
                    foreach (DbObject dbobj in stylebox)
                    {
                        var param = new { id = dbobj.GetString("id"), code = id, boxid = "L" + dbobj.GetString("boxid").PadLeft(5, '0'), style_id = dbobj.GetValue("style_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };

                        da.AddMakeStyle(dbbase, param);
                    }
                    BLRefreshSummary update = new BLRefreshSummary();
                    // RefreshMake runs after both insert loops have finished.
                    update.RefreshMake(dbfactory, id);
                }

                //生产计划排料
                if (menuid == 1020107)
                {
                    // DAPlanSked supplies this block's calls, and "u_plansked" is its merge table.
                    // This block runs for a single menu id.
                    DAPlanSked da = new DAPlanSked();
                    if (self.Get("issum").ToBool())
                    {
                        // The merge for this block reads "u_plansked".
                        arra = excelhandler.GetDataByBillGrandAdd(dbbase, tableName, "u_plansked", id);
                    }
                    da.delsub(dbbase, id);//:将原单据子档，单品款式档，box档数据木掉
                    DbObject styleid = new DbObject();//为每个款式绑定一个独立的id
                    foreach (DbObject dbobj in arra)
                    {
                        styleid.Set(dbobj.GetString("style_id"), self.NewId);
                    }
                    foreach (DbObject dbobj in arra)
                    {
                        var param = new { id = self.NewId, code = id, style_code = styleid.GetValue(dbobj.GetString("style_id")), clothing_id = dbobj.GetValue("clothing_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };
                        da.AddSub(dbbase, param);
                    }
                    // The style read depends on the style_code values written in the line loop
                    // just above.
                    DbArray stylebox = da.GetPlanSkedStyle(dbbase, id);//查询绑定ID后的子档数据
                    foreach (DbObject dbobj in stylebox)
                    {
                        var param = new { id = dbobj.GetString("id"), code = id, boxid = "L" + dbobj.GetString("boxid").PadLeft(5, '0'), style_id = dbobj.GetValue("style_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };

                        da.AddPlanSkedStyle(dbbase, param);
                    }
                    BLRefreshSummary update = new BLRefreshSummary();
                    // RefreshPlansked recomputes this bill's totals.
                    update.RefreshPlansked(dbfactory, id);
                }

                //工厂入库通知管理
                if (menuid == 1020108)
                {
                    // DAIndepotPlan supplies this block's calls, and "u_indepotplan" is its merge
                    // table. This block runs for a single menu id.
                    DAIndepotPlan da = new DAIndepotPlan();
                    if (self.Get("issum").ToBool())
                    {
                        // The merge for this block reads "u_indepotplan".
                        arra = excelhandler.GetDataByBillGrandAdd(dbbase, tableName, "u_indepotplan", id);
                    }
                    da.delsub(dbbase, id);//:将原单据子档，单品款式档，box档数据木掉
                    DbObject styleid = new DbObject();//为每个款式绑定一个独立的id
                    foreach (DbObject dbobj in arra)
                    {
                        styleid.Set(dbobj.GetString("style_id"), self.NewId);
                    }
                    foreach (DbObject dbobj in arra)
                    {
                        var param = new { id = self.NewId, code = id, style_code = styleid.GetValue(dbobj.GetString("style_id")), clothing_id = dbobj.GetValue("clothing_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };
                        da.AddSub(dbbase, param);
                    }
                    DbArray stylebox = da.GetInDepotPlanStyle(dbbase, id);//查询绑定ID后的子档数据
                    foreach (DbObject dbobj in stylebox)
                    {
                        var param = new { id = dbobj.GetString("id"), code = id, boxid = "L" + dbobj.GetString("boxid").PadLeft(5, '0'), style_id = dbobj.GetValue("style_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };

                        // Each queried style row is written back with its padded box id.
                        da.AddInDepotPlanStyle(dbbase, param);
                    }
                    BLRefreshSummary update = new BLRefreshSummary();
                    // RefreshIndepotplan runs last in this block.
                    update.RefreshIndepotplan(dbfactory, id);
                }

                //工厂入库通知审核
                if (menuid == 1020109)
                {
                    // DAIndepot supplies this block's calls, and "u_indepot" is its merge table.
                    // This block runs for a single menu id.
                    DAIndepot da = new DAIndepot();
                    if (self.Get("issum").ToBool())
                    {
                        // The merge for this block reads "u_indepot".
                        arra = excelhandler.GetDataByBillGrandAdd(dbbase, tableName, "u_indepot", id);
                    }
                    da.delsub(dbbase, id);//:将原单据子档，单品款式档，box档数据木掉
                    DbObject styleid = new DbObject();//为每个款式绑定一个独立的id
                    foreach (DbObject dbobj in arra)
                    {
                        styleid.Set(dbobj.GetString("style_id"), self.NewId);
                    }
                    foreach (DbObject dbobj in arra)
                    {
                        var param = new { id = self.NewId, code = id, style_code = styleid.GetValue(dbobj.GetString("style_id")), clothing_id = dbobj.GetValue("clothing_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };
                        da.AddSub(dbbase, param);
                    }
                    DbArray stylebox = da.GetIndepotStyle(dbbase, id);//查询绑定ID后的子档数据
                    foreach (DbObject dbobj in stylebox)
                    {
                        var param = new { id = dbobj.GetString("id"), code = id, boxid = "L" + dbobj.GetString("boxid").PadLeft(5, '0'), style_id = dbobj.GetValue("style_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };

                        // The style inserts follow the order in which the query returned its rows.
                        da.AddIndepotStyle(dbbase, param);
                    }
                    BLRefreshSummary update = new BLRefreshSummary();
                    // RefreshIndepot runs after all inserts and before the commit.
                    update.RefreshIndepot(dbfactory, id);
                }

                //工厂出库通知单管理
                if (menuid == 1020110)
                {
                    // DAOutdepotplan supplies this block's calls, and "u_outdepotplan" is its
                    // merge table. This block runs for a single menu id.
                    DAOutdepotplan da = new DAOutdepotplan();
                    if (self.Get("issum").ToBool())
                    {
                        // The merge for this block reads "u_outdepotplan".
                        arra = excelhandler.GetDataByBillGrandAdd(dbbase, tableName, "u_outdepotplan", id);
                    }
                    da.delsub(dbbase, id);//:将原单据子档，单品款式档，box档数据木掉
                    DbObject styleid = new DbObject();//为每个款式绑定一个独立的id
                    foreach (DbObject dbobj in arra)
                    {
                        styleid.Set(dbobj.GetString("style_id"), self.NewId);
                    }
                    foreach (DbObject dbobj in arra)
                    {
                        var param = new { id = self.NewId, code = id, style_code = styleid.GetValue(dbobj.GetString("style_id")), clothing_id = dbobj.GetValue("clothing_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };
                        da.AddSub(dbbase, param);
                    }
                    DbArray stylebox = da.GetOutdepotplanStyle(dbbase, id);//查询绑定ID后的子档数据
                    foreach (DbObject dbobj in stylebox)
                    {
                        var param = new { id = dbobj.GetString("id"), code = id, boxid = "L" + dbobj.GetString("boxid").PadLeft(5, '0'), style_id = dbobj.GetValue("style_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };

                        // The padding rule is the same as in every other block: "L" followed by
                        // the box id left-padded to at least five digits.
                        da.AddOutdepotplanStyle(dbbase, param);
                    }
                    BLRefreshSummary update = new BLRefreshSummary();
                    // RefreshOutdepotplan recomputes this bill's totals inside the transaction.
                    update.RefreshOutdepotplan(dbfactory, id);
                }

                //工厂出库通知审核
                if (menuid == 1020111)
                {
                    // DAOutdepot supplies this block's calls, and "u_outdepot" is its merge table.
                    // This is the last of the eighteen blocks and runs for a single menu id.
                    DAOutdepot da = new DAOutdepot();
                    if (self.Get("issum").ToBool())
                    {
                        // The merge for this block reads "u_outdepot".
                        arra = excelhandler.GetDataByBillGrandAdd(dbbase, tableName, "u_outdepot", id);
                    }
                    da.delsub(dbbase, id);//:将原单据子档，单品款式档，box档数据木掉
                    DbObject styleid = new DbObject();//为每个款式绑定一个独立的id
                    foreach (DbObject dbobj in arra)
                    {
                        styleid.Set(dbobj.GetString("style_id"), self.NewId);
                    }
                    foreach (DbObject dbobj in arra)
                    {
                        var param = new { id = self.NewId, code = id, style_code = styleid.GetValue(dbobj.GetString("style_id")), clothing_id = dbobj.GetValue("clothing_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };
                        da.AddSub(dbbase, param);
                    }
                    DbArray stylebox = da.GetOutdepotStyle(dbbase, id);//查询绑定ID后的子档数据
                    foreach (DbObject dbobj in stylebox)
                    {
                        var param = new { id = dbobj.GetString("id"), code = id, boxid = "L" + dbobj.GetString("boxid").PadLeft(5, '0'), style_id = dbobj.GetValue("style_id"), nums = dbobj.GetValue("nums"), j_cost = dbobj.GetValue("j_cost"), j_price = dbobj.GetValue("j_price"), x_price = dbobj.GetValue("x_price"), discount = dbobj.GetValue("discount"), s_price = dbobj.GetValue("s_price"), comment = dbobj.GetValue("comment") };

                        // One style insert is made per queried row, after which this block's
                        // summary is refreshed.
                        da.AddOutdepotStyle(dbbase, param);
                    }
                    BLRefreshSummary update = new BLRefreshSummary();
                    // RefreshOutdepot is the final write before the commit.
                    update.RefreshOutdepot(dbfactory, id);
                }

                // This is the only commit. It makes durable whatever the selected block wrote, and
                // when no menu id matched, it commits a transaction with no writes.
                dbfactory.Commit();
            }
        }
        #endregion

    }
}
