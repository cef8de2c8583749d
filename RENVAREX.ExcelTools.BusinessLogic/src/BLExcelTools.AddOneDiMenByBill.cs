/*
 * Imports spreadsheet rows, staged in a temporary table named by invalid_temp, into the existing
 * bill given by id. In box-list mode it checks the bill, merges the staged quantities into
 * dbo.u_tmboxsub and returns. In every other mode it reads the staged rows, and menuid picks one
 * data-access class. That class deletes and rebuilds the bill's lines, writes per-style box rows
 * and refreshes the bill summary, all in one transaction on the DbBase connection. After the
 * commit it re-reads the staged rows with CheckDataValid_tmcode. When invalid_cunt is positive,
 * each resulting row adds or removes a serial-code record through a second DbLabel connection.
 */
using System.Text;
using System.Text.RegularExpressions;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using Cloud.Public.BusinessLogic.domain;
using RENVAREX.ExcelTools.DataAccess;
using Cloud.Public.BusinessLogic.system;

namespace RENVAREX.ExcelTools.BusinessLogic
{
    [ApiAttr("单据导入-Excel导入-业务")]
    public partial class BLExcelTools : BaseBusiness
    {
        /// <summary>
        /// Takes all of its input from base.self request values and returns nothing. Its effect is
        /// the database writes below, plus any message or ResultException raised on the way.
        /// </summary>
        [ApiAttr("business.exceltools.onedimen.bill.add", "一维Excel按单导入获取校验数据公共处理接口")]
        public void AddOneDiMenByBill()
        {
            // menuid is only compared against fixed integer lists further down. A value that
            // matches none of them leaves the bill's lines untouched, but the transaction is still
            // opened and committed and the final check and serial-code step still run.
            int menuid = base.self.Get("menuid").ToInt32();
            // invalid_temp names the staging table. It goes to every reader below and, in box-list
            // mode, it is pasted directly into SQL text, which is why that path checks it against
            // a pattern first.
            string invalid_temp = base.self.Get("invalid_temp").Value;
            // invalid_cunt only gates the serial-code step at the end. Zero or any negative value
            // skips that step entirely.
            int invalid_cunt = base.self.Get("invalid_cunt").ToInt32();
            // When this flag is set, the whole request takes the box-list path and returns before
            // any menuid branch or serial-code handling runs.
            bool filter_tmbox_input = base.self.Params.CheckParameter("filter_tmbox_input");
            // Read here but only consulted when filter_czform is 1, where it turns on the
            // over-reference check against the box list.
            bool filter_tmbox_refout = base.self.Params.CheckParameter("filter_tmbox_refout");
            int filter_czform = base.self.Get("filter_czform").AsInt32; //类型1参照装箱单2参照码单
            // bill_id is the key of the bill being filled. Every lookup, delete, insert, refresh
            // and label call below is scoped by it, and it travels as code in each row object.
            string bill_id = base.self.Get("id").Value;
            // A single handler instance serves both connections: it reads the staged rows under
            // DbBase and writes serial-code records under DbLabel.
            PublicExcelHandler ce = new PublicExcelHandler();
            // dt stays null only on the box-list path, which returns before dt is read. Every
            // other path assigns it at least twice, the last time through CheckDataValid_tmcode.
            DbArray dt = null;
            // The using block disposes this connection on every exit, including the two early
            // returns in box-list mode and any exception thrown in the middle of an import.
            using (DbBase db = base.self.GetDbBase())
            {
                //装箱单录入
                if (filter_tmbox_input)
                {
                    DATmbox data = new DATmbox();
                    // getTmbox looks up the box-list bill by bill_id. An empty result means the
                    // bill record no longer exists, which the next check reports as deleted.
                    DbObject data_box = data.getTmbox(db, bill_id);

                    //装箱单校验
                    if (data_box.IsEmpty())
                    {
                        base.self.ShowRaiseMessage("装箱单已删除，不允许此操作！");
                    }

                    // The reference check applies only when the form type is 1 and
                    // filter_tmbox_refout is also set. Type 2, or any other value, goes straight
                    // on to the table-name check.
                    if (filter_czform == 1)
                    {
                        if (filter_tmbox_refout)
                        {
                            // getTmboxExcelCy compares the staged table with this bill. Any row it
                            // returns is reported as exceeding the referenced detail, so only an
                            // empty result lets the import go on.
                            DbArray sz = data.getTmboxExcelCy(db, invalid_temp, bill_id);
                            if (!sz.IsEmpty())
                            {
                                base.self.ShowRaiseMessage("超出参照明细，不允许此操作！");
                            }
                        }
                    }

                    //临时表名只允许字母、数字、下划线、#、点和方括号
                    if (!Regex.IsMatch(invalid_temp ?? string.Empty, @"^[\w#.\[\]]+$"))
                    {
                        base.self.ShowRaiseMessage("临时表名无效，不允许此操作！");
                        // Returning here keeps a rejected name away from string.Format below. For
                        // example, "#imp_01" and "dbo.[tmp]" match the pattern. "tmp x" fails on
                        // the space, and null or empty fails because the pattern needs at least
                        // one character.
                        return;
                    }

                    // The table name can only enter the SQL by formatting, because SQL parameters
                    // bind values, not identifiers; the bill id still binds as @code. The source
                    // sums nums over staged rows whose states is 0, grouped by the matched
                    // b_clothing id. Example: two staged rows for one clothingid with nums 3 and 2
                    // give a source row of 5. If the bill already holds that clothing_id with nums
                    // 4, it becomes 9; otherwise a new row with 5 is inserted, with dbo.func_id()
                    // supplying the id.
                    string sql = string.Format(@"MERGE INTO dbo.u_tmboxsub AS a 
USING
(
	SELECT b.id AS clothing_id,sum(a.nums) as nums
	FROM {0} a,dbo.b_clothing(NOLOCK) AS b 
	WHERE a.clothingid = b.clothingid AND a.states = 0
    GROUP BY B.ID
	) AS b ON a.code = @code AND a.clothing_id = b.clothing_id
WHEN NOT MATCHED THEN INSERT(id,code,clothing_id,nums,update_date)
		VALUES(dbo.func_id(),@code,b.clothing_id,b.nums,GETDATE())
WHEN MATCHED THEN UPDATE SET a.nums = ISNULL(a.nums,0) + ISNULL(b.nums,0),
	a.update_date = GETDATE();", invalid_temp);
                    // The anonymous object supplies @code. This single statement is the whole
                    // write in box-list mode; no explicit transaction is started on this path, and
                    // a NULL nums on either side counts as 0 in the update.
                    db.Execute(sql, new { code = bill_id });
                    // Because the MERGE adds the source nums to the current value, importing the
                    // same staged rows twice doubles the quantities instead of replacing them. The
                    // return also skips the serial-code step.
                    return;
                }

                // Every non-box-list request reads the staged rows here, before the transaction
                // starts. Each branch rebuilds the bill from this dt unless the summed-entry flag
                // replaces it.
                dt = ce.GetDataByBill(db, invalid_temp); 
                // From here to Commit, whichever branch runs deletes the bill's lines and writes
                // new ones. The transaction makes the delete, the inserts and the summary refresh
                // commit as one unit.
                db.BeginTransaction();
                //订货单
                if (menuid == 1020101 || menuid == 1020102 || menuid == 1020103 || menuid == 1020104 || menuid == 1020105 || menuid == 2001004 || menuid == 2001005 || menuid == 3001001 || menuid == 3001002 || menuid == 3001005 || menuid == 3001006 || menuid == 3001007)
                {
                    // Each menuid value appears in exactly one of the lists in this else-if chain,
                    // so the order of the branches does not change which one runs. Every branch
                    // follows the same steps with its own class, table name and refresh call: an
                    // optional summed rebuild of dt, delsub, a style-id map, one AddSub per row,
                    // box rows read back and inserted, then a summary refresh. A change made to
                    // one branch leaves the others as they were.
                    DAIndent data = new DAIndent();
                    //汇总录入
                    if (base.self.Get("issum").ToBool())
                    {
                        // This call runs before delsub, so anything it draws from u_indent for
                        // this bill is still in place. Its result fully replaces the rows read at
                        // the top.
                        dt = ce.GetDataByBillGrandAdd(db, invalid_temp, "u_indent", bill_id);  //明细汇总
                    }
                    // Clearing first makes the import a full replacement: the rows in dt become
                    // the bill's only lines, and an empty dt leaves the bill with no lines and no
                    // box rows.
                    data.delsub(db,bill_id);//删除明细
                    // Keyed by the style_id string as read by GetString. The stored value is a
                    // newly minted id that becomes the lines' style_code, not the style itself.
                    DbObject style_t = new DbObject();
                    foreach (DbObject item in dt)
                    {
                        // Fills the whole style map before any line is built, so every line of the
                        // same style gets the same style_code. If a style_id repeats, the later NewId
                        // overwrites the earlier one, and all lines see only the final id.
                        style_t.Set(item.GetString("style_id"), base.self.NewId);
                    }
                    // Example: rows A-S and A-M of style 7 and row B-S of style 9 give two map
                    // entries. The first two lines share one style_code and the third gets
                    // another.
                    foreach (DbObject item in dt)
                    {
                        // Each line gets its own new id, and code ties it to the bill. Quantity,
                        // the three cost and price fields, discount, s_price and comment pass
                        // through from the staged row as read.
                        var obj = new
                        {
                            id = base.self.NewId,//新生成
                            code = bill_id,
                            style_code = style_t.GetValue(item.GetString("style_id")),//查询
                            clothing_id = item.GetValue("clothing_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        // AddSub writes one line per staged row. Nothing in this loop merges rows
                        // with the same clothing_id, so repeated rows in dt reach AddSub as
                        // separate lines.
                        data.AddSub(db, obj);
                    }
                    // Called only after every line has been written, so whatever it derives from
                    // this bill sees the complete new set of lines.
                    DbArray dt_box = data.GetIndentStyle(db, bill_id);//分箱
                    foreach (DbObject item in dt_box)
                    {
                        // Keeps the id returned by the query instead of minting a new one. boxid
                        // becomes L followed by the number left-padded with zeros to five
                        // characters: "12" becomes "L00012", while "123456" stays "L123456"
                        // because PadLeft never truncates.
                        var box = new
                        {
                            id = item.GetString("id"),
                            code = bill_id,
                            boxid = "L" + item.GetString("boxid").PadLeft(5, '0'),
                            style_id = item.GetValue("style_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        // One insert per row of the style query; an empty query result leaves the
                        // bill with lines but no box rows.
                        data.AddIndentStyle(db, box);
                    }
                    // The summary refresh runs after both insert loops and inside the same
                    // transaction, so it commits together with them.
                    BLRefreshSummary summary = new BLRefreshSummary();
                    summary.RefreshIndent(db, bill_id);
                }
                else if (menuid == 1021001 || menuid == 3001008)//批发价调整
                {
                    // Chosen for menuid 1021001 or 3001008. The flow is the same as the order
                    // branch, with u_quota as the summed-entry table and DAQuota handling the
                    // lines and box rows.
                    DAQuota data = new DAQuota();
                    //汇总录入
                    if (base.self.Get("issum").ToBool())
                    {
                        // Same rebuild as orders, for wholesale price adjustments.
                        dt = ce.GetDataByBillGrandAdd(db, invalid_temp, "u_quota", bill_id);
                    }
                    // In summed mode, dt was already rebuilt from u_quota above while the old
                    // lines still existed, and this delete clears them.
                    data.delsub(db, bill_id);//删除明细
                    DbObject style_t = new DbObject();
                    foreach (DbObject item in dt)
                    {
                        style_t.Set(item.GetString("style_id"), base.self.NewId);
                    }
                    // Every style_id looked up in this loop was inserted by the pass just above
                    // over the same dt, so each line finds a style_code.
                    foreach (DbObject item in dt)
                    {
                        var obj = new
                        {
                            id = base.self.NewId,//新生成
                            code = bill_id,
                            style_code = style_t.GetValue(item.GetString("style_id")),//查询
                            clothing_id = item.GetValue("clothing_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        data.AddSub(db, obj);
                    }
                    // GetQuotaStyle is read only after the loop above has written every quota line
                    // for bill_id.
                    DbArray dt_box = data.GetQuotaStyle(db, bill_id);//分箱
                    foreach (DbObject item in dt_box)
                    {
                        var box = new
                        {
                            id = item.GetString("id"),
                            code = bill_id,
                            boxid = "L" + item.GetString("boxid").PadLeft(5, '0'),
                            style_id = item.GetValue("style_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        // Box ids from the query are kept as they are; only boxid is reformatted
                        // with the L prefix and zero padding.
                        data.AddQuotaStyle(db, box);
                    }
                    BLRefreshSummary summary = new BLRefreshSummary();
                    // RefreshQuota ends this branch; the shared Commit after the chain makes
                    // everything in it permanent.
                    summary.RefreshQuota(db, bill_id);
                }
                else if (menuid == 1021002 || menuid == 3001009)
                {
                    // Menu values 1021002 and 3001009 land here. DASell handles the lines and box
                    // rows, and u_sell feeds summed entry.
                    DASell data = new DASell();
                    //汇总录入
                    if (base.self.Get("issum").ToBool())
                    {
                        // Same rebuild.
                        dt = ce.GetDataByBillGrandAdd(db, invalid_temp, "u_sell", bill_id);
                    }
                    // Runs after any summed rebuild, so summed mode reads u_sell before this
                    // clears the bill's lines.
                    data.delsub(db,bill_id);//删除明细
                    DbObject style_t = new DbObject();
                    foreach (DbObject item in dt)
                    {
                        // If the same style_id shows up on several rows, only the id from its last
                        // row remains in the map.
                        style_t.Set(item.GetString("style_id"), base.self.NewId);
                    }
                    foreach (DbObject item in dt)
                    {
                        var obj = new
                        {
                            id = base.self.NewId,//新生成
                            code = bill_id,
                            style_code = style_t.GetValue(item.GetString("style_id")),//查询
                            clothing_id = item.GetValue("clothing_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        // One AddSub call per row of dt, each line carrying its own new id and the
                        // shared style_code of its style.
                        data.AddSub(db, obj);
                    }
                    // Queried by bill_id after all sell lines are written, inside the open
                    // transaction.
                    DbArray dt_box = data.GetSellStyle(db, bill_id);//分箱
                    foreach (DbObject item in dt_box)
                    {
                        var box = new
                        {
                            id = item.GetString("id"),
                            code = bill_id,
                            boxid = "L" + item.GetString("boxid").PadLeft(5, '0'),
                            style_id = item.GetValue("style_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        data.AddSellStyle(db, box);
                    }
                    BLRefreshSummary summary = new BLRefreshSummary();
                    // RefreshSell runs after the box rows are written, still inside the
                    // transaction.
                    summary.RefreshSell(db, bill_id);
                }
                else if (menuid == 1021008 || menuid == 1021009|| menuid == 3001021 || menuid == 3001020)
                {
                    // Menu values 1021008, 1021009, 3001020 and 3001021. This branch differs from
                    // the others in the fields of its line rows and in the extra steps after the
                    // box rows.
                    DARetail data = new DARetail();
                    //汇总录入
                    if (base.self.Get("issum").ToBool())
                    {
                        // As in the other branches, the summed rows come from the named table,
                        // here u_retail, and replace the staged rows read at the top.
                        dt = ce.GetDataByBillGrandAdd(db, invalid_temp, "u_retail", bill_id);
                    }
                    // Deleting after the summed rebuild keeps the same order as every other
                    // branch.
                    data.delsub(db,bill_id);//删除明细
                    DbObject style_t = new DbObject();
                    foreach (DbObject item in dt)
                    {
                        style_t.Set(item.GetString("style_id"), base.self.NewId);
                    }
                    foreach (DbObject item in dt)
                    {
                        // Only retail lines carry two extra fields. s_price2 starts as a copy of
                        // s_price, and s_amount is s_price times nums: 59.90 with nums 3 gives
                        // 179.70. GetDecimal and GetInt32 are used here instead of the raw
                        // GetValue used for the other fields.
                        var obj = new
                        {
                            id = base.self.NewId,//新生成
                            code = bill_id,
                            style_code = style_t.GetValue(item.GetString("style_id")),//查询
                            clothing_id = item.GetValue("clothing_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            s_price2 = item.GetValue("s_price"),
                            s_amount = item.GetDecimal("s_price") * item.GetInt32("nums"),
                            comment = item.GetValue("comment")
                        };
                        data.AddSub(db, obj);
                    }
                    // Read after every retail line is written, like the box queries of the other
                    // branches.
                    DbArray dt_box = data.GetRetailStyle(db, bill_id);//分箱
                    foreach (DbObject item in dt_box)
                    {
                        var box = new
                        {
                            id = item.GetString("id"),
                            code = bill_id,
                            boxid = "L" + item.GetString("boxid").PadLeft(5, '0'),
                            style_id = item.GetValue("style_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        // Each style row becomes one retail box row, keeping the id from the
                        // query.
                        data.AddRetailStyle(db, box);
                    }

                    // Retail is the only branch that refreshes prices. It passes the request
                    // parameters and menuid, and it runs before RefreshRetail so that the summary
                    // refresh comes after the price refresh.
                    BLStylePriceRefreshPublic priceRefresh = new BLStylePriceRefreshPublic(base.self.Params);
                    priceRefresh.RefreshPricePublic(db, bill_id, menuid);
                    BLRefreshSummary summary = new BLRefreshSummary();
                    summary.RefreshRetail(db, bill_id);
                    // The summary is read after both refreshes and handed to PushSkfs together
                    // with the bill id, all before the shared Commit.
                    var dr = data.GetRetailSummany(db, bill_id);
                    PushSkfs(db, bill_id, dr);

                }
                else if (menuid == 1022001 || menuid == 3001017 || menuid == 1022002 || menuid == 3001038)
                {
                    // Menu values 1022001, 1022002, 3001017 and 3001038 use DAMovePlan, with
                    // u_moveplan as the summed-entry table.
                    DAMovePlan data = new DAMovePlan();
                    //汇总录入
                    if (base.self.Get("issum").ToBool())
                    {
                        // Same rebuild.
                        dt = ce.GetDataByBillGrandAdd(db, invalid_temp, "u_moveplan", bill_id);
                    }
                    // An empty dt at this point leaves the move plan with no lines once the
                    // transaction commits.
                    data.delsub(db, bill_id);//删除明细
                    DbObject style_t = new DbObject();
                    foreach (DbObject item in dt)
                    {
                        style_t.Set(item.GetString("style_id"), base.self.NewId);
                    }
                    foreach (DbObject item in dt)
                    {
                        var obj = new
                        {
                            id = base.self.NewId,//新生成
                            code = bill_id,
                            style_code = style_t.GetValue(item.GetString("style_id")),//查询
                            clothing_id = item.GetValue("clothing_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        // Lines are written in the order of dt; style_code groups them by style.
                        data.AddSub(db, obj);
                    }
                    // Built from the move-plan lines just written for bill_id.
                    DbArray dt_box = data.GetMovePlanStyle(db, bill_id);//分箱
                    foreach (DbObject item in dt_box)
                    {
                        var box = new
                        {
                            id = item.GetString("id"),
                            code = bill_id,
                            boxid = "L" + item.GetString("boxid").PadLeft(5, '0'),
                            style_id = item.GetValue("style_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        data.AddMovePlanStyle(db, box);
                    }
                    BLRefreshSummary summary = new BLRefreshSummary();
                    // RefreshMoveplan is the last write in this branch before the shared Commit.
                    summary.RefreshMoveplan(db, bill_id);
                }
                else if (menuid == 1022003 || menuid == 2001006 || menuid == 3001018)
                {
                    // Menu values 1022003, 2001006 and 3001018 use DAMove, with u_move as the
                    // summed-entry table.
                    DAMove data = new DAMove();
                    //汇总录入
                    if (base.self.Get("issum").ToBool())
                    {
                        // Same rebuild.
                        dt = ce.GetDataByBillGrandAdd(db, invalid_temp, "u_move", bill_id);
                    }
                    // The old lines are removed inside the transaction, so if a later step throws
                    // before Commit, the Commit call is never reached.
                    data.delsub(db, bill_id);//删除明细
                    DbObject style_t = new DbObject();
                    foreach (DbObject item in dt)
                    {
                        style_t.Set(item.GetString("style_id"), base.self.NewId);
                    }
                    foreach (DbObject item in dt)
                    {
                        var obj = new
                        {
                            id = base.self.NewId,//新生成
                            code = bill_id,
                            style_code = style_t.GetValue(item.GetString("style_id")),//查询
                            clothing_id = item.GetValue("clothing_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        // Fields other than id, code and style_code are copied straight from the
                        // staged row.
                        data.AddSub(db, obj);
                    }
                    // Box rows for the move bill are derived only after every line is in place.
                    DbArray dt_box = data.GetMoveStyle(db, bill_id);//分箱
                    foreach (DbObject item in dt_box)
                    {
                        var box = new
                        {
                            id = item.GetString("id"),
                            code = bill_id,
                            boxid = "L" + item.GetString("boxid").PadLeft(5, '0'),
                            style_id = item.GetValue("style_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        data.AddMoveStyle(db, box);
                    }

                    BLRefreshSummary summary = new BLRefreshSummary();
                    // RefreshMove runs after both loops so that it covers the finished lines and
                    // box rows.
                    summary.RefreshMove(db, bill_id);
                }
                else if (menuid == 1022005 || menuid == 2001008 || menuid == 3001036 || menuid == 3001039)
                {
                    // Menu values 1022005, 2001008, 3001036 and 3001039 use DAMSell, with u_msell
                    // as the summed-entry table.
                    DAMSell data = new DAMSell();
                    //汇总录入
                    if (base.self.Get("issum").ToBool())
                    {
                        // Same rebuild.
                        dt = ce.GetDataByBillGrandAdd(db, invalid_temp, "u_msell", bill_id);
                    }
                    // Same full replacement: whatever lines the bill had before are dropped.
                    data.delsub(db, bill_id);//删除明细
                    DbObject style_t = new DbObject();
                    foreach (DbObject item in dt)
                    {
                        style_t.Set(item.GetString("style_id"), base.self.NewId);
                    }
                    foreach (DbObject item in dt)
                    {
                        var obj = new
                        {
                            id = base.self.NewId,//新生成
                            code = bill_id,
                            style_code = style_t.GetValue(item.GetString("style_id")),//查询
                            clothing_id = item.GetValue("clothing_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        data.AddSub(db, obj);
                    }
                    // GetMSellStyle is read per bill after all lines are added.
                    DbArray dt_box = data.GetMSellStyle(db, bill_id);//分箱
                    foreach (DbObject item in dt_box)
                    {
                        var box = new
                        {
                            id = item.GetString("id"),
                            code = bill_id,
                            boxid = "L" + item.GetString("boxid").PadLeft(5, '0'),
                            style_id = item.GetValue("style_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        data.AddMSellStyle(db, box);
                    }
                    BLRefreshSummary summary = new BLRefreshSummary();
                    // RefreshMsell ends the branch.
                    summary.RefreshMsell(db, bill_id);
                }
                else if (menuid == 1023001 || menuid == 1023002 || menuid == 2001011 || menuid == 3001003 || menuid == 3001012 || menuid == 3001013)
                {
                    // Six menu values, 1023001, 1023002, 2001011, 3001003, 3001012 and 3001013,
                    // share DAOutIndentSQ, with u_outindentsq as the summed-entry table.
                    DAOutIndentSQ data = new DAOutIndentSQ();
                    //汇总录入
                    if (base.self.Get("issum").ToBool())
                    {
                        // Same rebuild.
                        dt = ce.GetDataByBillGrandAdd(db, invalid_temp, "u_outindentsq", bill_id);
                    }
                    // In summed mode the rebuild from u_outindentsq has already run, so clearing
                    // the lines here does not lose what it read.
                    data.delsub(db, bill_id);//删除明细
                    DbObject style_t = new DbObject();
                    foreach (DbObject item in dt)
                    {
                        style_t.Set(item.GetString("style_id"), base.self.NewId);
                    }
                    foreach (DbObject item in dt)
                    {
                        var obj = new
                        {
                            id = base.self.NewId,//新生成
                            code = bill_id,
                            style_code = style_t.GetValue(item.GetString("style_id")),//查询
                            clothing_id = item.GetValue("clothing_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        // One line per row of dt.
                        data.AddSub(db, obj);
                    }
                    // Derived per bill once the lines exist.
                    DbArray dt_box = data.GetOutIndentSQStyle(db, bill_id);//分箱
                    foreach (DbObject item in dt_box)
                    {
                        var box = new
                        {
                            id = item.GetString("id"),
                            code = bill_id,
                            boxid = "L" + item.GetString("boxid").PadLeft(5, '0'),
                            style_id = item.GetValue("style_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        data.AddOutIndentSQStyle(db, box);
                    }
                    BLRefreshSummary summary = new BLRefreshSummary();
                    // RefreshOutindentsq closes the branch inside the transaction.
                    summary.RefreshOutindentsq(db, bill_id);
                }
                else if (menuid == 1023003 || menuid == 3001014)
                {
                    // Menu values 1023003 and 3001014 use DAOutIndentChk, with u_outindentchk as
                    // the summed-entry table.
                    DAOutIndentChk data = new DAOutIndentChk();
                    //汇总录入
                    if (base.self.Get("issum").ToBool())
                    {
                        // Same rebuild.
                        dt = ce.GetDataByBillGrandAdd(db, invalid_temp, "u_outindentchk", bill_id);
                    }
                    // Old lines are cleared before the new ones are inserted, as in every branch.
                    data.delsub(db, bill_id);//删除明细
                    DbObject style_t = new DbObject();
                    foreach (DbObject item in dt)
                    {
                        style_t.Set(item.GetString("style_id"), base.self.NewId);
                    }
                    foreach (DbObject item in dt)
                    {
                        var obj = new
                        {
                            id = base.self.NewId,//新生成
                            code = bill_id,
                            style_code = style_t.GetValue(item.GetString("style_id")),//查询
                            clothing_id = item.GetValue("clothing_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        data.AddSub(db, obj);
                    }
                    // Box rows come from the lines just written.
                    DbArray dt_box = data.GetOutIndentChkStyle(db, bill_id);//分箱
                    foreach (DbObject item in dt_box)
                    {
                        var box = new
                        {
                            id = item.GetString("id"),
                            code = bill_id,
                            boxid = "L" + item.GetString("boxid").PadLeft(5, '0'),
                            style_id = item.GetValue("style_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        data.AddOutIndentChkStyle(db, box);
                    }
                    BLRefreshSummary summary = new BLRefreshSummary();
                    // Refreshed after both loops.
                    summary.RefreshOutindentchk(db, bill_id);
                }
                else if (menuid == 1023004 || menuid == 2001012 || menuid == 3001004 || menuid == 3001015)
                {
                    // Menu values 1023004, 2001012, 3001004 and 3001015 use DAOutIndentSet, with
                    // u_outindentset as the summed-entry table.
                    DAOutIndentSet data = new DAOutIndentSet();
                    //汇总录入
                    if (base.self.Get("issum").ToBool())
                    {
                        // Same rebuild.
                        dt = ce.GetDataByBillGrandAdd(db, invalid_temp, "u_outindentset", bill_id);
                    }
                    // The bill's lines are replaced in full by the rows in dt.
                    data.delsub(db,bill_id);//删除明细
                    DbObject style_t = new DbObject();
                    foreach (DbObject item in dt)
                    {
                        style_t.Set(item.GetString("style_id"), base.self.NewId);
                    }
                    foreach (DbObject item in dt)
                    {
                        var obj = new
                        {
                            id = base.self.NewId,//新生成
                            code = bill_id,
                            style_code = style_t.GetValue(item.GetString("style_id")),//查询
                            clothing_id = item.GetValue("clothing_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        data.AddSub(db, obj);
                    }
                    // Queried after all lines are written.
                    DbArray dt_box = data.GetOutIndentSetStyle(db, bill_id);//分箱
                    foreach (DbObject item in dt_box)
                    {
                        var box = new
                        {
                            id = item.GetString("id"),
                            code = bill_id,
                            boxid = "L" + item.GetString("boxid").PadLeft(5, '0'),
                            style_id = item.GetValue("style_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        data.AddOutIndentSetStyle(db, box);
                    }
                    BLRefreshSummary summary = new BLRefreshSummary();
                    // RefreshOutindentset ends the branch.
                    summary.RefreshOutindentset(db, bill_id);
                }
                else if (menuid == 1020113 || menuid == 1020114 || menuid == 1020117 || menuid == 2001013 || menuid == 2001014 || menuid == 2001017 || menuid == 3001022 || menuid == 3001023|| menuid == 3001024)
                {
                    // Nine menu values share DAinventorySet. Its summed-entry table is
                    // u_inventory, and its box rows are handled by GetInventoryStyle and
                    // AddInventoryStyle.
                    DAinventorySet data = new DAinventorySet();
                    //汇总录入
                    if (base.self.Get("issum").ToBool())
                    {
                        // Same rebuild for stock-taking.
                        dt = ce.GetDataByBillGrandAdd(db, invalid_temp, "u_inventory", bill_id);
                    }
                    // Count lines are replaced in full; an empty dt leaves the count bill empty.
                    data.delsub(db, bill_id);//删除明细
                    DbObject style_t = new DbObject();
                    foreach (DbObject item in dt)
                    {
                        style_t.Set(item.GetString("style_id"), base.self.NewId);
                    }
                    foreach (DbObject item in dt)
                    {
                        var obj = new
                        {
                            id = base.self.NewId,//新生成
                            code = bill_id,
                            style_code = style_t.GetValue(item.GetString("style_id")),//查询
                            clothing_id = item.GetValue("clothing_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        data.AddSub(db, obj);
                    }
                    // Box rows are derived from the inventory lines just added.
                    DbArray dt_box = data.GetInventoryStyle(db, bill_id);//分箱
                    foreach (DbObject item in dt_box)
                    {
                        var box = new
                        {
                            id = item.GetString("id"),
                            code = bill_id,
                            boxid = "L" + item.GetString("boxid").PadLeft(5, '0'),
                            style_id = item.GetValue("style_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        data.AddInventoryStyle(db, box);
                    }

                    BLRefreshSummary summary = new BLRefreshSummary();
                    // RefreshInventory runs last in the branch.
                    summary.RefreshInventory(db, bill_id);
                }
                else if (menuid == 1020106)//计划任务单
                {
                    // Only menuid 1020106 reaches this branch, which uses DAPlan and u_plan.
                    DAPlan data = new DAPlan();
                    //汇总录入
                    if (base.self.Get("issum").ToBool())
                    {
                        // Same rebuild for plan tasks.
                        dt = ce.GetDataByBillGrandAdd(db, invalid_temp, "u_plan", bill_id);
                    }
                    // Cleared after any summed rebuild from u_plan.
                    data.delsub(db, bill_id);//删除明细
                    DbObject style_t = new DbObject();
                    foreach (DbObject item in dt)
                    {
                        style_t.Set(item.GetString("style_id"), base.self.NewId);
                    }
                    foreach (DbObject item in dt)
                    {
                        var obj = new
                        {
                            id = base.self.NewId,//新生成
                            code = bill_id,
                            style_code = style_t.GetValue(item.GetString("style_id")),//查询
                            clothing_id = item.GetValue("clothing_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        data.AddSub(db, obj);
                    }
                    // Read after the plan lines exist.
                    DbArray dt_box = data.GetPlanStyle(db, bill_id);//分箱
                    foreach (DbObject item in dt_box)
                    {
                        var box = new
                        {
                            id = item.GetString("id"),
                            code = bill_id,
                            boxid = "L" + item.GetString("boxid").PadLeft(5, '0'),
                            style_id = item.GetValue("style_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        data.AddPlanStyle(db, box);
                    }
                    BLRefreshSummary summary = new BLRefreshSummary();
                    // RefreshPlan ends the branch.
                    summary.RefreshPlan(db, bill_id);
                }
                else if (menuid == 1020115)
                {
                    // Only menuid 1020115 reaches this branch, which uses DAMake and u_make.
                    DAMake data = new DAMake();
                    //汇总录入
                    if (base.self.Get("issum").ToBool())
                    {
                        // Same rebuild.
                        dt = ce.GetDataByBillGrandAdd(db, invalid_temp, "u_make", bill_id);
                    }
                    // Full replacement of the bill's lines.
                    data.delsub(db, bill_id);//删除明细
                    DbObject style_t = new DbObject();
                    foreach (DbObject item in dt)
                    {
                        style_t.Set(item.GetString("style_id"), base.self.NewId);
                    }
                    foreach (DbObject item in dt)
                    {
                        var obj = new
                        {
                            id = base.self.NewId,//新生成
                            code = bill_id,
                            style_code = style_t.GetValue(item.GetString("style_id")),//查询
                            clothing_id = item.GetValue("clothing_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        data.AddSub(db, obj);
                    }
                    // Box rows are derived from the new lines.
                    DbArray dt_box = data.GetMakeStyle(db, bill_id);//分箱
                    foreach (DbObject item in dt_box)
                    {
                        var box = new
                        {
                            id = item.GetString("id"),
                            code = bill_id,
                            boxid = "L" + item.GetString("boxid").PadLeft(5, '0'),
                            style_id = item.GetValue("style_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        data.AddMakeStyle(db, box);
                    }
                    BLRefreshSummary summary = new BLRefreshSummary();
                    // RefreshMake ends the branch.
                    summary.RefreshMake(db, bill_id);
                }
                else if (menuid == 1020107)
                {
                    // Only menuid 1020107 reaches this branch, which uses DAPlanSked and
                    // u_plansked.
                    DAPlanSked data = new DAPlanSked();
                    //汇总录入
                    if (base.self.Get("issum").ToBool())
                    {
                        // Same rebuild.
                        dt = ce.GetDataByBillGrandAdd(db, invalid_temp, "u_plansked", bill_id);
                    }
                    // Full replacement of the bill's lines.
                    data.delsub(db, bill_id);//删除明细
                    DbObject style_t = new DbObject();
                    foreach (DbObject item in dt)
                    {
                        style_t.Set(item.GetString("style_id"), base.self.NewId);
                    }
                    foreach (DbObject item in dt)
                    {
                        var obj = new
                        {
                            id = base.self.NewId,//新生成
                            code = bill_id,
                            style_code = style_t.GetValue(item.GetString("style_id")),//查询
                            clothing_id = item.GetValue("clothing_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        data.AddSub(db, obj);
                    }
                    // Read after the lines are written.
                    DbArray dt_box = data.GetPlanSkedStyle(db, bill_id);//分箱
                    foreach (DbObject item in dt_box)
                    {
                        var box = new
                        {
                            id = item.GetString("id"),
                            code = bill_id,
                            boxid = "L" + item.GetString("boxid").PadLeft(5, '0'),
                            style_id = item.GetValue("style_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        data.AddPlanSkedStyle(db, box);
                    }
                    BLRefreshSummary summary = new BLRefreshSummary();
                    // RefreshPlansked ends the branch.
                    summary.RefreshPlansked(db, bill_id);
                }
                else if (menuid == 1020108)
                {
                    // Only menuid 1020108 reaches this branch, which uses DAIndepotPlan and
                    // u_indepotplan.
                    DAIndepotPlan data = new DAIndepotPlan();
                    //汇总录入
                    if (base.self.Get("issum").ToBool())
                    {
                        // Same rebuild.
                        dt = ce.GetDataByBillGrandAdd(db, invalid_temp, "u_indepotplan", bill_id);
                    }
                    // Full replacement of the bill's lines.
                    data.delsub(db, bill_id);//删除明细
                    DbObject style_t = new DbObject();
                    foreach (DbObject item in dt)
                    {
                        style_t.Set(item.GetString("style_id"), base.self.NewId);
                    }
                    foreach (DbObject item in dt)
                    {
                        var obj = new
                        {
                            id = base.self.NewId,//新生成
                            code = bill_id,
                            style_code = style_t.GetValue(item.GetString("style_id")),//查询
                            clothing_id = item.GetValue("clothing_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        data.AddSub(db, obj);
                    }
                    // Read after the lines are written.
                    DbArray dt_box = data.GetInDepotPlanStyle(db, bill_id);//分箱
                    foreach (DbObject item in dt_box)
                    {
                        var box = new
                        {
                            id = item.GetString("id"),
                            code = bill_id,
                            boxid = "L" + item.GetString("boxid").PadLeft(5, '0'),
                            style_id = item.GetValue("style_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        data.AddInDepotPlanStyle(db, box);
                    }
                    BLRefreshSummary summary = new BLRefreshSummary();
                    // RefreshIndepotplan ends the branch.
                    summary.RefreshIndepotplan(db, bill_id);
                }
                else if (menuid == 1020109)
                {
                    // Only menuid 1020109 reaches this branch, which uses DAIndepot and u_indepot.
                    DAIndepot data = new DAIndepot();
                    //汇总录入
                    if (base.self.Get("issum").ToBool())
                    {
                        // Same rebuild.
                        dt = ce.GetDataByBillGrandAdd(db, invalid_temp, "u_indepot", bill_id);
                    }
                    // Full replacement of the bill's lines.
                    data.delsub(db, bill_id);//删除明细
                    DbObject style_t = new DbObject();
                    foreach (DbObject item in dt)
                    {
                        style_t.Set(item.GetString("style_id"), base.self.NewId);
                    }
                    foreach (DbObject item in dt)
                    {
                        var obj = new
                        {
                            id = base.self.NewId,//新生成
                            code = bill_id,
                            style_code = style_t.GetValue(item.GetString("style_id")),//查询
                            clothing_id = item.GetValue("clothing_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        data.AddSub(db, obj);
                    }
                    // Read after the lines are written.
                    DbArray dt_box = data.GetIndepotStyle(db, bill_id);//分箱
                    foreach (DbObject item in dt_box)
                    {
                        var box = new
                        {
                            id = item.GetString("id"),
                            code = bill_id,
                            boxid = "L" + item.GetString("boxid").PadLeft(5, '0'),
                            style_id = item.GetValue("style_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        data.AddIndepotStyle(db, box);
                    }
                    BLRefreshSummary summary = new BLRefreshSummary();
                    // RefreshIndepot ends the branch.
                    summary.RefreshIndepot(db, bill_id);
                }
                else if (menuid == 1020110)
                {
                    // Only menuid 1020110 reaches this branch, which uses DAOutdepotplan and
                    // u_outdepotplan.
                    DAOutdepotplan data = new DAOutdepotplan();
                    //汇总录入
                    if (base.self.Get("issum").ToBool())
                    {
                        // Same rebuild.
                        dt = ce.GetDataByBillGrandAdd(db, invalid_temp, "u_outdepotplan", bill_id);
                    }
                    // Full replacement of the bill's lines.
                    data.delsub(db, bill_id);//删除明细
                    DbObject style_t = new DbObject();
                    foreach (DbObject item in dt)
                    {
                        style_t.Set(item.GetString("style_id"), base.self.NewId);
                    }
                    foreach (DbObject item in dt)
                    {
                        var obj = new
                        {
                            id = base.self.NewId,//新生成
                            code = bill_id,
                            style_code = style_t.GetValue(item.GetString("style_id")),//查询
                            clothing_id = item.GetValue("clothing_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        data.AddSub(db, obj);
                    }
                    // Read after the lines are written.
                    DbArray dt_box = data.GetOutdepotplanStyle(db, bill_id);//分箱
                    foreach (DbObject item in dt_box)
                    {
                        var box = new
                        {
                            id = item.GetString("id"),
                            code = bill_id,
                            boxid = "L" + item.GetString("boxid").PadLeft(5, '0'),
                            style_id = item.GetValue("style_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        data.AddOutdepotplanStyle(db, box);
                    }
                    BLRefreshSummary summary = new BLRefreshSummary();
                    // RefreshOutdepotplan ends the branch.
                    summary.RefreshOutdepotplan(db, bill_id);
                }
                else if (menuid == 1020111)
                {
                    // Only menuid 1020111 reaches this branch, which uses DAOutdepot and
                    // u_outdepot.
                    DAOutdepot data = new DAOutdepot();
                    //汇总录入
                    if (base.self.Get("issum").ToBool())
                    {
                        // Same rebuild.
                        dt = ce.GetDataByBillGrandAdd(db, invalid_temp, "u_outdepot", bill_id);
                    }
                    // Full replacement of the bill's lines.
                    data.delsub(db, bill_id);//删除明细
                    DbObject style_t = new DbObject();
                    foreach (DbObject item in dt)
                    {
                        style_t.Set(item.GetString("style_id"), base.self.NewId);
                    }
                    foreach (DbObject item in dt)
                    {
                        var obj = new
                        {
                            id = base.self.NewId,//新生成
                            code = bill_id,
                            style_code = style_t.GetValue(item.GetString("style_id")),//查询
                            clothing_id = item.GetValue("clothing_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        data.AddSub(db, obj);
                    }
                    // Read after the lines are written.
                    DbArray dt_box = data.GetOutdepotStyle(db, bill_id);//分箱
                    foreach (DbObject item in dt_box)
                    {
                        var box = new
                        {
                            id = item.GetString("id"),
                            code = bill_id,
                            boxid = "L" + item.GetString("boxid").PadLeft(5, '0'),
                            style_id = item.GetValue("style_id"),
                            nums = item.GetValue("nums"),
                            j_cost = item.GetValue("j_cost"),
                            j_price = item.GetValue("j_price"),
                            x_price = item.GetValue("x_price"),
                            discount = item.GetValue("discount"),
                            s_price = item.GetValue("s_price"),
                            comment = item.GetValue("comment")
                        };
                        data.AddOutdepotStyle(db, box);
                    }
                    BLRefreshSummary summary = new BLRefreshSummary();
                    // RefreshOutdepot is the last step in the chain.
                    summary.RefreshOutdepot(db, bill_id);
                }
                // Commit covers whichever branch ran. If anything above throws, this call is
                // skipped and the using block still disposes the connection.
                db.Commit();

                // Re-reads the staging table after the commit, with null, 1 and 0 as the other
                // arguments, on the same connection before it is disposed. This result, not the
                // imported lines, drives the serial-code step below.
                dt = ce.CheckDataValid_tmcode(db, null, invalid_temp, 1, 0);
            }
            // Only a positive count starts serial-code handling. The summed-entry flag then
            // decides whether existing records are cleared first.
            if (invalid_cunt > 0)
            {
                // The label connection is separate from the committed transaction above, so a
                // failure from here on leaves the imported lines in place.
                using (DbLabel db = base.self.GetDbLabel())
                {
                    if (!base.self.Get("issum").ToBool())//不是汇总录入才先删除
                    {
                        // A normal import replaces all serial codes for this menuid and bill. In
                        // summed mode they are kept, so the rows below add to them or remove from
                        // them.
                        ce.DelLabel(db, menuid, bill_id);
                    }
                    // If the check result is empty, nothing is added or removed, although in
                    // normal mode DelLabel has already cleared the bill's codes.
                    foreach (DbObject item in dt)
                    {
                        // The record's menuid comes from base.self.MenuId, while DelLabel above
                        // received the parsed request value. nums is read as an int, and its sign
                        // picks the branch below.
                        var obj = new
                        {
                            id = base.self.NewId,
                            menuid = base.self.MenuId,
                            code = bill_id,
                            tmcode = item.GetValue("tmcode"),
                            clothingid = item.GetValue("clothingid"),
                            clothing_id = item.GetValue("clothing_id"),
                            nums = item.GetInt32("nums"),
                            username = base.self.UserName,
                            addtime = base.self.GetDate
                        };
                        // A positive nums adds a code; zero or a negative nums removes one.
                        // Examples: nums 1 with no existing match is added, nums 1 with a match
                        // throws, nums -1 with a match is deleted, and nums 0 with no match
                        // throws.
                        if (obj.nums > 0)
                        {
                            // GetValues receives the whole record object. A non-empty result means
                            // a matching serial-code record already exists.
                            DbArray dv = ce.GetValues(db, obj);
                            if (dv.Count > 0)
                            {
                                // Throwing ends the loop at the first duplicate; this code does
                                // not remove codes added earlier in the loop.
                                throw new ResultException("款式流水码重复！");
                            }
                            // The record is stored only after the duplicate check passes.
                            ce.AddTmList(db, obj);
                        }
                        else
                        {
                            // The removal path uses the same lookup that blocks duplicates, here
                            // to prove that the code was recorded before.
                            DbArray dc = ce.GetValues(db, obj);
                            if (dc.Count == 0)
                            {
                                // Without a prior record there is nothing to remove, so the loop
                                // stops at this row.
                                throw new ResultException("单据没有扫描过此流水码或已扫出！");
                            }
                            // Removes the matched record, using the same object that the lookup
                            // was given.
                            ce.DelTmList(db, obj);
                        }
                    }

                }
            }
        }
    }
}
