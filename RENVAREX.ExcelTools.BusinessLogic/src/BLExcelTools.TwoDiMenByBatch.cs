/*
 * Implements two Excel import endpoints that are picked by menu id. GetTwoDiMenByBill reads an
 * uploaded two-dimensional sheet into a temp table and runs validity and style-permission checks
 * inside one transaction. For some menu groups it also runs a negative-quantity check, gated by a
 * system switch, and then returns the name of the temp table the checks ran against.
 * AddTwoDiMenByBatch takes an invalid_temp table name and a menu id and builds bills from it.
 * Distribution, transfer and inventory menus hand the work to stored procedures; the two retail
 * menu pairs insert header, detail, style and employee rows one bill at a time.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Cloud.Public;
using Cloud.Public.DataAccess.system;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic.domain;
using RENVAREX.ExcelTools.DataAccess;

namespace RENVAREX.ExcelTools.BusinessLogic
{
    /// <summary>
    /// Excel导入(二维、多维)
    /// </summary>
    public partial class BLExcelTools : BaseBusiness
    {

        #region 二维Excel导入

        /// <summary>
        /// Batch bill creation. Each recognised menu id runs exactly one branch: a
        /// PublicExcelHandler call fills a fresh working temp table, and then either a stored
        /// procedure or per-bill inserts turn it into bills. For distribution, transfer and
        /// inventory menus, an optional price refresh runs before the bill procedure, and that
        /// refresh gets a compact JSON string of rounding and menu-specific parameters.
        /// </summary>
        [ApiAttr("business.exceltools.twodimen.batch.add", "二维Excel批量导入获取校验数据公共处理接口")]
        public void AddTwoDiMenByBatch()
        {
            // Only this value decides the branch. An id that appears in none of the lists falls
            // through every branch, and the method returns without touching the database.
            int u_menuid = self.Get("menuid").ToInt32();
            // Passed, together with the new working temp table, to each branch's GetBatchTemp*
            // handler call.
            string u_invalid_temp = self.Get("invalid_temp").Value;
            // Stays null in the distribution, transfer and inventory branches; only the two retail
            // branches fill it with the header rows to loop over.
            DbArray filter_data = null;

            using (DbBase db = self.GetDbBase())
            {
                // Passed as stock_data_name to each of the three bill procedures; the retail
                // branches do not use it.
                string stockdbname = CloudHelper.StockDB();
                // The working temp table for this call. The handler fills it first, and the
                // procedures below receive it as temp_main or temp_name, so the handler call must
                // come before them.
                string u_temp_main = self.GetTempTable;
                // Distribution menus: seven ids, each of which has its own price parameter below.
                if (u_menuid == 1020106 || u_menuid == 1020115 || u_menuid == 1020107 || u_menuid == 1020108 || u_menuid == 1020109 ||
                    u_menuid == 1020110 || u_menuid == 1020111)
                {
                    #region 铺货
                    DAPlan planDa = new DAPlan();
                    // GetBatchTempByProduct receives the menu id as well as both table names,
                    // unlike the inventory handler further down.
                    PublicExcelHandler publicExcelPlan = new PublicExcelHandler();
                    //合格
                    publicExcelPlan.GetBatchTempByProduct(db, u_invalid_temp, u_temp_main, u_menuid);
                    //还原参数
                    string u_digit_name_pd = self.SystemParams.GetString("P1002115");
                    // The two rounding settings fall back to "不变" and "6" when the system
                    // parameter returns null; an empty string is kept as it is.
                    string u_digit_p_pd = self.SystemParams.GetString("P1002116");
                    // Starts as P1003001 and is then replaced per menu: 1020106 stays on P1003001,
                    // 1020115 uses P1003011, 1020107 uses P1003012, 1020108 uses P1003013, 1020109
                    // uses P1003014, 1020110 uses P1003015 and 1020111 uses P1003016. Every id
                    // admitted by this branch hits one of these cases.
                    string u_price_param = self.SystemParams.GetString("P1003001");
                    if (u_menuid == 1020106)
                    {
                        u_price_param = self.SystemParams.GetString("P1003001");
                    }
                    if (u_menuid == 1020115)
                    {
                        u_price_param = self.SystemParams.GetString("P1003011");
                    }
                    if (u_menuid == 1020107)
                    {
                        u_price_param = self.SystemParams.GetString("P1003012");
                    }
                    if (u_menuid == 1020108)
                    {
                        u_price_param = self.SystemParams.GetString("P1003013");
                    }
                    if (u_menuid == 1020109)
                    {
                        u_price_param = self.SystemParams.GetString("P1003014");
                    }
                    if (u_menuid == 1020110)
                    {
                        u_price_param = self.SystemParams.GetString("P1003015");
                    }
                    if (u_menuid == 1020111)
                    {
                        u_price_param = self.SystemParams.GetString("P1003016");
                    }
                    // Whichever price parameter was chosen, it is stored under the single key
                    // "P1003014", so the procedure reads the same key for all seven menus.
                    DbObject u_sys_param_pd = new DbObject();
                    u_sys_param_pd.Add("digit_name", u_digit_name_pd == null ? "不变" : u_digit_name_pd);
                    u_sys_param_pd.Add("digit", u_digit_p_pd == null ? "6" : u_digit_p_pd);
                    u_sys_param_pd.Add("P1003014", u_price_param);
                    // Newlines, tabs and spaces are all removed from the serialized JSON. Any
                    // space inside a parameter value is therefore removed as well; for example, "a
                    // b" is sent as "ab".
                    string u_sys_param_json = JsonHelper.ModelToJson(u_sys_param_pd).Replace("\n", "").Replace(" ", "").Replace("\t", "").Replace("\r", "");

                    // P1002008 turns the price refresh on. batch = 1 with an empty bill_id makes
                    // the procedure work on the whole temp table instead of a single bill, and
                    // this call must come before proc_addbill_produce reads the same table.
                    if (self.SystemParams.GetBoolean("P1002008"))
                    {
                        db.Execute("EXEC dbo.proc_refresh_formsellprice @menuid,@batch,@bill_id,@temp_name,@sys_param", new { menuid = u_menuid, batch = 1, bill_id = "", temp_name = u_temp_main, sys_param = u_sys_param_json });
                    }

                    // Creates the distribution bills from the filled temp table under the current
                    // user's id and name.
                    db.Execute("EXEC proc_addbill_produce @temp_main,@menuid,@userid,@username,@stock_data_name",
                        new
                        {
                            temp_main = u_temp_main,
                            menuid = u_menuid,
                            userid = self.UserId,
                            username = self.UserName,
                            stock_data_name = stockdbname
                        });


                    #endregion
                }
                else if (u_menuid == 1020101 || u_menuid == 1020102 || u_menuid == 1020103 || u_menuid == 1020104 || u_menuid == 1020105
                    || u_menuid == 2001004 || u_menuid == 2001005 || u_menuid == 3001001 || u_menuid == 3001002 || u_menuid == 3001005
                    || u_menuid == 3001006 || u_menuid == 3001007 || u_menuid == 1021001 || u_menuid == 3001008 || u_menuid == 1022001
                    || u_menuid == 1022002 || u_menuid == 3001017 || u_menuid == 3001038 || u_menuid == 1023001 || u_menuid == 1023002
                    || u_menuid == 2001011 || u_menuid == 3001003 || u_menuid == 3001012 || u_menuid == 3001013 || u_menuid == 1023004
                    || u_menuid == 2001012 || u_menuid == 3001004 || u_menuid == 3001015 || u_menuid == 1021002 || u_menuid == 3001009
                    || u_menuid == 1022003 || u_menuid == 1022005 || u_menuid == 3001018 || u_menuid == 3001036 || u_menuid == 3001039)
                {
                    #region 调拨类型（2001004,2001005,3001001,3001002,3001005,3001006,3001007,1021001,3001008,1022001,1022002,3001017,3001038,1023001）

                    DAMovePlan moveDa = new DAMovePlan();
                    // Transfer, replenishment and return menus. GetBatchTempByOther receives the
                    // menu id so that it can tell these menus apart while filling the temp table.
                    PublicExcelHandler publicExcelMove = new PublicExcelHandler();

                    //合格
                    publicExcelMove.GetBatchTempByOther(db, u_invalid_temp, u_temp_main, u_menuid);
                    // Only the first eighteen ids of the outer list can apply the style filter.
                    // The remaining ids (1023001 onwards in the outer condition) never reach
                    // AddDpStyle, whatever filter_dpstyle says.
                    if (u_menuid == 1020101 || u_menuid == 1020102 || u_menuid == 1020103 || u_menuid == 1020104 || u_menuid == 1020105
                   || u_menuid == 2001004 || u_menuid == 2001005 || u_menuid == 3001001 || u_menuid == 3001002 || u_menuid == 3001005
                   || u_menuid == 3001006 || u_menuid == 3001007 || u_menuid == 1021001 || u_menuid == 3001008 || u_menuid == 1022001
                   || u_menuid == 1022002 || u_menuid == 3001017 || u_menuid == 3001038)
                    {

                        //过滤标记
                        if (self.Get("filter_dpstyle").ToBool())
                        {
                            // Runs against the working temp table only when the request's
                            // filter_dpstyle flag is true, and it runs before the bill procedure
                            // reads that table.
                            publicExcelMove.AddDpStyle(db, u_temp_main);
                        }
                    }

                    //还原参数
                    string u_digit_name_md = self.SystemParams.GetString("P1002115");
                    string u_digit_p_md = self.SystemParams.GetString("P1002116");
                    // The back type is read as an integer, and the two depot codes as strings with
                    // no fallback, so a null code is serialized as it is.
                    int u_back_type = self.SystemParams.GetInt32("P1007009");
                    string u_out_depot_code = self.SystemParams.GetString("P1006005");
                    string u_in_depot_code = self.SystemParams.GetString("P1006008");
                    // Unlike the distribution JSON, this one carries the back type and the out/in
                    // depot codes under their parameter names instead of a price parameter.
                    DbObject u_sys_param_md = new DbObject();
                    u_sys_param_md.Add("digit_name", u_digit_name_md == null ? "不变" : u_digit_name_md);
                    u_sys_param_md.Add("digit", u_digit_p_md == null ? "6" : u_digit_p_md);
                    u_sys_param_md.Add("P1007009", u_back_type);
                    u_sys_param_md.Add("P1006005", u_out_depot_code);
                    u_sys_param_md.Add("P1006008", u_in_depot_code);
                    // Uses the same whitespace stripping as the distribution branch, so spaces
                    // inside the depot codes are removed too.
                    string u_sys_param_json = JsonHelper.ModelToJson(u_sys_param_md).Replace("\n", "").Replace(" ", "").Replace("\t", "").Replace("\r", "");

                    if (self.SystemParams.GetBoolean("P1002008"))
                    {
                        db.Execute("EXEC dbo.proc_refresh_formsellprice @menuid,@batch,@bill_id,@temp_name,@sys_param", new { menuid = u_menuid, batch = 1, bill_id = "", temp_name = u_temp_main, sys_param = u_sys_param_json });
                    }
                    // Creates the transfer-type bills from the temp table that was filled, and
                    // optionally price-refreshed, above.
                    db.Execute("EXEC proc_addbill_base @temp_main,@menuid,@userid,@username,@stock_data_name",
                        new
                        {
                            temp_main = u_temp_main,
                            menuid = u_menuid,
                            userid = self.UserId,
                            username = self.UserName,
                            stock_data_name = stockdbname
                        });
                    #endregion
                }
                else if (u_menuid == 1020113 || u_menuid == 1020114 || u_menuid == 1020117 || u_menuid == 2001013 || u_menuid == 2001014 || u_menuid == 2001017
                    || u_menuid == 3001022 || u_menuid == 3001023 || u_menuid == 3001024)
                {
                    #region 库存类型（2001013,2001014,2001017）
                    DAInventory inventoryDa = new DAInventory();
                    // Inventory menus. GetBatchTempByInventory takes no menu id, so every id in
                    // this list fills the temp table in the same way.
                    PublicExcelHandler publicExcelInventory = new PublicExcelHandler();

                    //合格
                    publicExcelInventory.GetBatchTempByInventory(db, u_invalid_temp, u_temp_main);
                    //还原参数
                    string u_digit_name_pd = self.SystemParams.GetString("P1002115");
                    string u_digit_p_pd = self.SystemParams.GetString("P1002116");
                    // Only the two rounding settings go into this JSON; no price or depot
                    // parameter is added.
                    DbObject u_sys_param_pd = new DbObject();
                    u_sys_param_pd.Add("digit_name", u_digit_name_pd == null ? "不变" : u_digit_name_pd);
                    u_sys_param_pd.Add("digit", u_digit_p_pd == null ? "6" : u_digit_p_pd);
                    string u_sys_param_json = JsonHelper.ModelToJson(u_sys_param_pd).Replace("\n", "").Replace(" ", "").Replace("\t", "").Replace("\r", "");

                    if (self.SystemParams.GetBoolean("P1002008"))
                    {
                        db.Execute("EXEC dbo.proc_refresh_formsellprice @menuid,@batch,@bill_id,@temp_name,@sys_param", new { menuid = u_menuid, batch = 1, bill_id = "", temp_name = u_temp_main, sys_param = u_sys_param_json });
                    }

                    // Creates the inventory bills after the optional price refresh has run on the
                    // same temp table.
                    db.Execute("EXEC proc_addbill_inventory @temp_main,@menuid,@userid,@username,@stock_data_name",
                        new
                        {
                            temp_main = u_temp_main,
                            menuid = u_menuid,
                            userid = self.UserId,
                            username = self.UserName,
                            stock_data_name = stockdbname
                        });
                    #endregion
                }
                else if (u_menuid == 1021009 || u_menuid == 3001020)
                {
                    #region 导入零售一维
                    // One-dimensional retail import. Instead of calling a procedure, this branch
                    // inserts each bill's header, detail, style, payment and employee rows itself.
                    DARetail retailDa = new DARetail();
                    DASystemFormBill billDa = new DASystemFormBill();
                    PublicExcelHandler publicExcelRetail = new PublicExcelHandler();
                    // Reassigned for every header row by the switch below, so no value carries
                    // over from one bill to the next.
                    string u_bill_old = "";

                    //大类拼主子表
                    publicExcelRetail.GetBatchTempByOneDimenRetail(db, u_invalid_temp, u_temp_main);
                    // Each returned row is one bill header. Its id is reused as the code on every
                    // child row inserted for that bill.
                    filter_data = publicExcelRetail.GetByOneDimenRetail(db, u_temp_main);

                    foreach (var item in filter_data)
                    {
                        // Both cases make the same lookup: a RetailSales form id for the current
                        // user and this header id.
                        switch (u_menuid)
                        {
                            case 1021009:
                                u_bill_old = billDa.GetID(db, EnumFormType.RetailSales, self.UserId, item.GetString("id"));
                                break;
                            case 3001020:
                                u_bill_old = billDa.GetID(db, EnumFormType.RetailSales, self.UserId, item.GetString("id"));
                                break;
                        }
                        //整理数据
                        //主表
                        var tempRetailM = new
                        {
                            id = item.GetString("id"),
                            comid = 0,
                            bill_old = u_bill_old,
                            bill = item.GetValue("bill"),
                            retail_type = enum_u_retail_d_type.Retail,
                            depot_id = item.GetValue("depot_id"),
                            set_date = item.GetValue("set_date"),
                            vipuser_id = item.GetValue("vipuser_id"),
                            rq = self.GetDate,
                            is_valid = 0,
                            finished = 0,
                            finished_time = self.GetDate,
                            finished_user = self.UserId,
                            finished_user_name = self.UserName,
                            comment = item.GetValue("comment"),
                            selltype = item.GetValue("selltype"),
                            salestype = item.GetValue("salestype"),
                            finished_flag = 1,
                            reckon_account = 0
                        };
                        // The header row is inserted first because the sub, style and employee
                        // rows that follow reference it through code.
                        retailDa.Add(db, tempRetailM);

                        //从表
                        var retailDataSub = publicExcelRetail.GetByOneDimenRetailSub(db, u_temp_main, item.GetString("id"));
                        // Detail rows for this header only, selected by the header id.
                        foreach (var citem in retailDataSub)
                        {
                            // Each detail row gets a new id. curmoney copies s_price, and
                            // temp_summany is s_price times nums; for example, 59.90 × 3 gives
                            // 179.70.
                            var retailSub = new
                            {
                                id = self.NewId,
                                code = item.GetString("id"),
                                style_code = citem.GetValue("style_code"),
                                clothing_id = citem.GetValue("clothing_id"),
                                nums = citem.GetValue("nums"),
                                j_cost = citem.GetValue("j_cost"),
                                j_price = citem.GetValue("j_price"),
                                x_price = citem.GetValue("x_price"),
                                discount = citem.GetValue("discount"),
                                s_price = citem.GetValue("s_price"),
                                curmoney = citem.GetValue("s_price"),
                                temp_summany = citem.GetDecimal("s_price") * citem.GetInt32("nums"),
                                employe_id = citem.GetValue("employe_id"),//零售4.0
                                style_comment = citem.GetValue("style_comment")
                            };
                            retailDa.AddSub(db, retailSub);
                        }
                        // Reads style-level rows for this bill back after the detail inserts, so
                        // it must run after the AddSub loop.
                        var retail_list = retailDa.GetRetailStyle(db, item.GetString("id"));
                        foreach (var ystem in retail_list)
                        {
                            // boxid is "L" plus the source boxid left-padded with zeros to five
                            // characters: "12" becomes "L00012". PadLeft never shortens a longer
                            // value, so "123456" becomes "L123456".
                            var tempRetailA = new
                            {
                                id = ystem.GetString("id"),
                                code = item.GetString("id"),
                                boxid = "L" + ystem.GetString("boxid").PadLeft(5, '0'),
                                style_id = ystem.GetValue("style_id"),
                                nums = ystem.GetValue("nums"),
                                j_cost = ystem.GetValue("j_cost"),
                                j_price = ystem.GetValue("j_price"),
                                x_price = ystem.GetValue("x_price"),
                                discount = ystem.GetValue("discount"),
                                s_price = ystem.GetValue("s_price"),
                                comment = ystem.GetValue("comment")
                            };
                            retailDa.AddRetailStyle(db, tempRetailA);
                        }

                        // The summary is read after both the detail and the style rows are
                        // inserted. It feeds both PushSkfs and the spsums total shared among
                        // employees.
                        var retailSumItemA = retailDa.GetRetailSummany(db, tempRetailM.id);
                        // Called once per bill with the header id and the summary row just read.
                        PushSkfs(db, tempRetailM.id, retailSumItemA);

                        //营业员分摊金额
                        var retailEmploye = publicExcelRetail.GetRetailEmploye(db, u_temp_main, item.GetString("id"));
                        // Splits spsums across this bill's employees in cents. Every employee
                        // except the last gets the same truncated share, and the last one takes
                        // the remainder, so the shares add up exactly to spsums. With no
                        // employees, the loop does not run.
                        int u_emp_count = retailEmploye.Count;
                        decimal u_spsums = retailSumItemA.GetDecimal("spsums");
                        decimal u_allot_sum = 0;
                        decimal u_allot = 0;
                        int u_emp_index = 1;
                        foreach (var eitem in retailEmploye)
                        {
                            // The remainder step: u_allot_sum holds the total of all shares handed
                            // out so far.
                            if (u_emp_index == u_emp_count)
                            {
                                u_allot = u_spsums - u_allot_sum;
                            }
                            else
                            {
                                // Truncates toward zero to two decimals. For spsums 100 and three
                                // employees, the first two get Truncate(3333.33…)/100 = 33.33 each
                                // and the last gets 100 − 66.66 = 33.34. A negative total splits
                                // the same way with the signs reversed.
                                u_allot = Math.Truncate(u_spsums / u_emp_count * 100) / 100;
                                u_allot_sum += u_allot;
                            }
                            var tempRetailEmp = new
                            {
                                id = self.NewId,
                                code = item.GetString("id"),
                                employe_id = eitem.GetString("id"),
                                sums = u_allot,
                                user_name = self.UserName,
                                rq = self.GetDate
                            };
                            // One u_retailemp row per employee, linked to the bill by code.
                            self.TableInsert(db, "u_retailemp", tempRetailEmp);
                            u_emp_index++;
                        }

                        //刷新表头金额字段
                        BLRefreshSummary summary = new BLRefreshSummary();
                        // In this branch the header refresh runs after the summary, PushSkfs and
                        // employee rows are written.
                        summary.RefreshRetail(db, tempRetailM.id);
                    }
                    #endregion
                }
                else if (u_menuid == 1021008 || u_menuid == 3001021)
                {
                    #region 导入零售
                    // Multi-size retail import. The flow matches the one-dimensional branch, but
                    // detail rows are grouped by style through a shared style_code, and no
                    // employee allocation is done.
                    DARetail retailDa = new DARetail();
                    DASystemFormBill billDa = new DASystemFormBill();
                    PublicExcelHandler publicExcelRetail = new PublicExcelHandler();
                    string u_bill_old = "";
                    int s_days = 0;

                    //大类拼主子表
                    publicExcelRetail.GetBatchTempByRetail(db, u_invalid_temp, u_temp_main);
                    // Each returned row is one bill header for the loop below.
                    filter_data = publicExcelRetail.GetRetail(db, u_temp_main);

                    foreach (var item in filter_data)
                    {
                        // Both menu ids run the same lookup of the previous RetailSales form id.
                        switch (u_menuid)
                        {
                            case 1021008:
                                s_days = 0;
                                u_bill_old = billDa.GetID(db, EnumFormType.RetailSales, self.UserId, item.GetString("id"));
                                break;
                            case 3001021:
                                s_days = 0;
                                u_bill_old = billDa.GetID(db, EnumFormType.RetailSales, self.UserId, item.GetString("id"));
                                break;
                        }
                        //整理数据
                        //主表
                        var tempRetailM = new
                        {
                            id = item.GetString("id"),
                            comid = 0,
                            bill_old = u_bill_old,
                            bill = item.GetValue("bill"),
                            retail_type = enum_u_retail_d_type.Retail,
                            depot_id = item.GetValue("depot_id"),
                            set_date = item.GetValue("set_date"),
                            rq = this.self.GetDate,
                            is_valid = 0,
                            finished = 0,
                            finished_time = this.self.GetDate,
                            finished_user = this.self.UserId,
                            finished_user_name = this.self.UserName,
                            comment = item.GetValue("comment"),
                            selltype = item.GetValue("selltype"),
                            salestype = item.GetValue("salestype"),
                            finished_flag = 1,
                            reckon_account = 0
                        };
                        // The header is inserted before the details, which reference it through
                        // code.
                        retailDa.Add(db, tempRetailM);
                        //款号对颜色码
                        var retailSubCheckClothing = publicExcelRetail.GetRetailSub(db, u_temp_main, item.GetString("id"));

                        //子表
                        DbObject dicRetailSub = new DbObject();
                        // First pass: maps each style_id to one new id. A style that repeats
                        // simply overwrites its entry. Because the map is complete before the
                        // second pass starts, every row of the same style gets the same
                        // style_code; for example, style A in red and in blue share one id.
                        foreach (var citem in retailSubCheckClothing)
                        {
                            dicRetailSub.Set(citem.GetString("style_id"), self.NewId);
                        }


                        //从表
                        foreach (var citem in retailSubCheckClothing)
                        {
                            // Second pass: each row gets its own new id, while style_code comes
                            // from the map filled in the first pass.
                            var tempRetailS = new
                            {
                                id = this.self.NewId,
                                code = item.GetString("id"),
                                style_code = dicRetailSub.GetValue(citem.GetString("style_id")),
                                clothing_id = citem.GetValue("clothing_id"),
                                nums = citem.GetValue("nums"),
                                j_cost = citem.GetValue("j_cost"),
                                j_price = citem.GetValue("j_price"),
                                x_price = citem.GetValue("x_price"),
                                discount = citem.GetValue("discount"),
                                s_price = citem.GetValue("s_price"),
                                curmoney = citem.GetValue("s_price"),
                                temp_summany = citem.GetDecimal("s_price") * citem.GetInt32("nums"),
                                style_comment = citem.GetValue("style_comment")
                            };
                            retailDa.AddSub(db, tempRetailS);
                        }
                        // Style rows are read back after all detail rows exist and are then
                        // inserted with the "L" plus five-digit boxid format.
                        var retail_list = retailDa.GetRetailStyle(db, item.GetString("id"));
                        foreach (var ystem in retail_list)
                        {
                            var tempRetailA = new
                            {
                                id = ystem.GetString("id"),
                                code = item.GetString("id"),
                                boxid = "L" + ystem.GetString("boxid").PadLeft(5, '0'),
                                style_id = ystem.GetValue("style_id"),
                                nums = ystem.GetValue("nums"),
                                j_cost = ystem.GetValue("j_cost"),
                                j_price = ystem.GetValue("j_price"),
                                x_price = ystem.GetValue("x_price"),
                                discount = ystem.GetValue("discount"),
                                s_price = ystem.GetValue("s_price"),
                                comment = ystem.GetValue("comment")
                            };
                            retailDa.AddRetailStyle(db, tempRetailA);
                        }
                        //刷新表头金额字段
                        BLRefreshSummary summary = new BLRefreshSummary();
                        // Here the header totals are refreshed before the summary is read, so the
                        // row passed to PushSkfs reflects that refresh. The one-dimensional branch
                        // does these steps in the opposite order.
                        summary.RefreshRetail(db, tempRetailM.id);

                        var retailSumItemA = retailDa.GetRetailSummany(db, tempRetailM.id);
                        // PushSkfs receives this bill's id and its summary row, as in the
                        // one-dimensional branch.
                        PushSkfs(db, tempRetailM.id, retailSumItemA);
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// 二维Excel获取数据校验
        /// </summary>
        [ApiAttr("business.exceltools.twodimen.bill.get", "二维Excel按单导入获取校验数据公共处理接口")]
        public CloudDataEntity GetTwoDiMenByBill()
        {
            // Reads the sheet at fileurl, loads it into a temp table and runs the checks, all
            // inside one transaction that is committed only when every step has finished.
            CloudDataEntity result = new CloudDataEntity();
            int u_menuid = self.Get("menuid").ToInt32();
            string u_fileurl = self.Get("fileurl").Value;
            // Passed to the Excel reader together with the file location.
            int u_sizecount = self.Get("sizecount").ToInt32();
            PublicExcelHandler publicExcelClass = new PublicExcelHandler();

            using (DbBase db = self.GetDbBase())
            {
                // Every temp-table write and check below belongs to this transaction. An exception
                // thrown before Commit skips the commit.
                db.BeginTransaction();
                // Created before the file is read. Every check below receives this table, and its
                // name is what the method returns.
                string u_upexcel_temp = self.GetTempTable;
                //整理数据

                var excel_data = publicExcelClass.GetDataTableTwoDiMen(u_sizecount, u_fileurl);
                // The reader's result is cast to List<DbObject> to get its count. An empty sheet
                // stops the import with a ResultException before any temp table is filled.
                if (((List<DbObject>)excel_data).Count == 0)
                {
                    throw new ResultException("Excel表数据为空！");
                }
                //文件转成excel_temp_by_bill
                string temp_main = self.GetTempTable;
                // Copies the rows read from the file into temp_main, which the validity check
                // below reads.
                publicExcelClass.DataTempByBill(db, excel_data, temp_main);
                //检查门店与商品的权限(款号+颜色码)
                string u_invalid_by_bill = self.GetTempTable;
                // Receives both temp tables, a fixed 0, the menu id, a separate table for invalid
                // rows, the request parameters and the "二维" label.
                publicExcelClass.CheckDataValidByBill(db, u_upexcel_temp, temp_main, 0, u_menuid, u_invalid_by_bill, self.Params, "二维");
                // The style-permission check always runs after the validity check, whatever the
                // menu id.
                publicExcelClass.CheckPowerByStyle(db, u_upexcel_temp, self.Params);

                //调入铺货
                if (u_menuid == 1020101 || u_menuid == 1020102 || u_menuid == 1020103 || u_menuid == 1020104 || u_menuid == 1020105
                    || u_menuid == 2001004 || u_menuid == 2001005 || u_menuid == 3001001 || u_menuid == 3001002 || u_menuid == 3001005
                    || u_menuid == 3001006 || u_menuid == 3001007)
                {
                    //调入铺货
                    if (self.SystemParams.GetBoolean("P1002001"))
                    {
                        // The menu groups below do not overlap, so at most one negative-quantity
                        // check runs. Each group has its own system switch, and a menu id in none
                        // of the groups skips this check entirely.
                        publicExcelClass.CheckNumsNegative(db, u_upexcel_temp, self.Params);
                    }
                }

                //调出铺货
                if (u_menuid == 1021001 || u_menuid == 3001008)
                {
                    if (self.SystemParams.GetBoolean("P1002002"))
                    {
                        publicExcelClass.CheckNumsNegative(db, u_upexcel_temp, self.Params);
                    }
                }

                //调出退货
                if (u_menuid == 1021002 || u_menuid == 3001009)
                {
                    if (self.SystemParams.GetBoolean("P1002028"))
                    {
                        publicExcelClass.CheckNumsNegative(db, u_upexcel_temp, self.Params);
                    }
                }

                //要货方案
                if (u_menuid == 1022001 || u_menuid == 3001017)
                {
                    if (self.SystemParams.GetBoolean("P1002003"))
                    {
                        publicExcelClass.CheckNumsNegative(db, u_upexcel_temp, self.Params);
                    }
                }

                //要货需求
                if (u_menuid == 1022002 || u_menuid == 3001038)
                {
                    if (self.SystemParams.GetBoolean("P1002004"))
                    {
                        publicExcelClass.CheckNumsNegative(db, u_upexcel_temp, self.Params);
                    }
                }

                //要货执行
                if (u_menuid == 1022003 || u_menuid == 2001006 || u_menuid == 3001018)
                {
                    if (self.SystemParams.GetBoolean("P1002026"))
                    {
                        publicExcelClass.CheckNumsNegative(db, u_upexcel_temp, self.Params);
                    }
                }

                //补货执行
                if (u_menuid == 1022005 || u_menuid == 2001008 || u_menuid == 3001036 || u_menuid == 3001039)
                {
                    if (self.SystemParams.GetBoolean("P1002027"))
                    {
                        publicExcelClass.CheckNumsNegative(db, u_upexcel_temp, self.Params);
                    }
                }

                //配货单
                if (u_menuid == 1023001 || u_menuid == 1023002 || u_menuid == 2001011 || u_menuid == 3001003 || u_menuid == 3001012 || u_menuid == 3001013)
                {
                    if (self.SystemParams.GetBoolean("P1002005"))
                    {
                        publicExcelClass.CheckNumsNegative(db, u_upexcel_temp, self.Params);
                    }
                }

                //调入铺货
                if (u_menuid == 1023003 || u_menuid == 3001014)
                {
                    if (self.SystemParams.GetBoolean("P1002035"))
                    {
                        publicExcelClass.CheckNumsNegative(db, u_upexcel_temp, self.Params);
                    }
                }

                //调入退货
                if (u_menuid == 1023004 || u_menuid == 2001012 || u_menuid == 3001004 || u_menuid == 3001015)
                {
                    if (self.SystemParams.GetBoolean("P1002036"))
                    {
                        publicExcelClass.CheckNumsNegative(db, u_upexcel_temp, self.Params);
                    }
                }

                // Commits only after the file load and every applicable check have finished
                // without throwing.
                db.Commit();
                // Returns the name of the temp table that all the checks ran against.
                result.Data = u_upexcel_temp;
                return result;
            }
        }

        #endregion
    }
}
