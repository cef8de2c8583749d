/*
 * Tests a broad set of business and report jobs, each named by its api string and run with
 * key=value arguments. Ok runs a job that must succeed and fails with the job's error text
 * otherwise; cases that expect a refusal call Host.Run directly and compare Error. Rows are
 * supplied under table names, or under "tmp_*" for the work tables a job names itself, and the
 * tests then check the recorded statements by index (Sql, Parameters), the Data string or
 * DataJson, and the second payload in MessageInfo, read by Message. That payload is often a field
 * list as JSON, a table name or a short flag.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RENVAREX.Tests
{
    /// <summary>The ZalteNix jobs (parts 005 and 016), each run through the host's dispatch.</summary>
    public class ZalteNixTests
    {
        /// <summary>
        /// Shared by every test that expects success. reply.Error becomes the failure message, so a
        /// failing job shows its own error instead of just "False".
        /// </summary>
        static Reply Ok(object rows, params string[] args)
        {
            Reply reply = Host.Run(rows, args);
            Assert.True(reply.Exit == 0, reply.Error);
            return reply;
        }

        /// <summary>
        /// Result["MessageInfo"] cast to string. It is null when the job sets none, as the merchant
        /// size query with filter_size=false and the balance detail both expect.
        /// </summary>
        static string Message(Reply reply) { return (string)reply.Result["MessageInfo"]; }

        // ---- receipt summaries: same-area, shipment, return and cross-area transfers ----

        [Fact]
        public void AllocateThegoodsFiltersReceiptsAndReadsLines()
        {
            // The receipt search maps each filter onto SQL. filter_states=check gives get_sure =
            // 1, the receipt-date kind filters getsure_date, and filter_cr_user=True limits rows
            // to the current creator. No "##power@" placeholder may be left in the final text.
            Reply main = Ok(new { u_move = new[] { new { id = 1, code = "M1" } } }, "business.allocatethegoods.item.searchall",
                "filter_states=check", "filter_datetype=按收货日期查询", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31", "filter_cr_user=True", "filter_search_text=XS");
            // The supplied u_move row comes back as the first data row.
            Assert.Equal("M1", (string)main.DataJson[0]["code"]);
            Assert.Contains("a.get_sure = 1", main.Sql(0));
            Assert.Contains("a.getsure_date between @begdate AND @enddate", main.Sql(0));
            Assert.Contains("a.cr_name = @username", main.Sql(0));
            Assert.DoesNotContain("##power@", main.Sql(0));
            // The dates are bound under the names the SQL uses, begdate and enddate, not under the
            // filter names sent.
            Assert.Equal("2026-01-31", (string)main.Parameters(0)["enddate"]);
            // The search text is bound as a parameter rather than written into the SQL.
            Assert.Equal("XS", (string)main.Parameters(0)["filter_search_text"]);

            // Reading detail lines by id queries u_movesub, with the id bound as the string "42".
            Reply sub = Ok(null, "business.allocatethegoods.item.detail", "id=42");
            Assert.Contains("FROM dbo.u_movesub a", sub.Sql(0));
            Assert.Equal("42", (string)sub.Parameters(0)["id"]);

            // The power job names, in MessageInfo, the column the user may not see. It expects
            // "price" when only the cost power is withheld and "cbmoney" when only the price power
            // is withheld. The price power is sent as byViewpirce, the key this job reads.
            Assert.Equal("price", Message(Ok(null, "business.allocatethegoods.item.power", "user.byViewcost=false")));
            Assert.Equal("cbmoney", Message(Ok(null, "business.allocatethegoods.item.power", "user.byViewpirce=false")));
            // With both powers withheld the answer is empty, and with neither sent it is "all", as
            // the shipment test below expects.
            Assert.Equal("", Message(Ok(null, "business.allocatethegoods.item.power", "user.byViewpirce=false", "user.byViewcost=false")));
        }

        [Fact]
        public void DeliverTheGoodsSearchesShipmentsByText()
        {
            // Shipments use the opposite states and another date column. Uncheck gives get_sure =
            // 0, the ship-date kind filters a.sure_date, and cr_user False leaves out the creator
            // condition.
            Reply main = Ok(null, "report.evrirex.deliverThegoods.searchall", "filter_states=Uncheck", "filter_datetype=按发货日期查询",
                "filter_begdate=2026-02-01", "filter_enddate=2026-02-28", "filter_cr_user=False", "filter_search_text=S9");
            Assert.Contains("get_sure = 0", main.Sql(0));
            Assert.Contains("a.sure_date between @begdate AND @enddate", main.Sql(0));
            Assert.DoesNotContain("a.cr_name = @username", main.Sql(0));
            Assert.Equal("S9", (string)main.Parameters(0)["filter_search_text"]);
            Assert.Equal("2026-02-01", (string)main.Parameters(0)["begdate"]);

            // Shipment lines come from u_sellsub, and with no power arguments the power job
            // answers "all".
            Reply sub = Ok(null, "business.deliverThegoods.item.detail", "id=7");
            Assert.Contains("from dbo.u_sellsub a", sub.Sql(0));
            Assert.Equal("all", Message(Ok(null, "business.deliverThegoods.item.power")));
        }

        [Fact]
        public void OutindentGoodsFiltersReturnsByReturnDate()
        {
            // Returns filter on the return date, set_date. Uncheck gives sure<1, and rows are
            // ordered newest first.
            Reply main = Ok(null, "business.outindentgoods.item.searchall", "filter_states=Uncheck", "filter_datetype=按退货日期查询",
                "filter_begdate=2026-03-01", "filter_enddate=2026-03-31", "filter_cr_user=True");
            Assert.Contains("sure<1", main.Sql(0));
            Assert.Contains("a.set_date between @begdate AND @enddate", main.Sql(0));
            Assert.Contains("ORDER BY set_date DESC", main.Sql(0));
            // cr_user True binds the default user name as username even though no user argument
            // was sent.
            Assert.Equal("管理员", (string)main.Parameters(0)["username"]);
            Assert.Contains("from dbo.u_outindentsub a", Ok(null, "business.outindentgoods.item.detail", "id=3").Sql(0));
        }

        [Fact]
        public void TakeOverGoodsBindsTheDatesItsSqlNames()
        {
            Reply main = Ok(null, "business.takeovergoods.item.searchall", "filter_states=check", "filter_datetype=按发货日期查询",
                "filter_begdate=2026-04-01", "filter_enddate=2026-04-30", "filter_cr_user=False");
            Assert.Contains("a.sure_date between @begdate AND @enddate", main.Sql(0));
            Assert.Equal("2026-04-01", (string)main.Parameters(0)["begdate"]);
            Assert.Equal("2026-04-30", (string)main.Parameters(0)["enddate"]);
            // Take-over detail lines read u_msellsub.
            Assert.Contains("FROM dbo.u_msellsub a", Ok(null, "business.takeovergoods.item.detail", "id=3").Sql(0));
            Assert.Equal("", Message(Ok(null, "business.takeovergoods.item.power", "user.byViewpirce=false", "user.byViewcost=false")));
        }

        /// <summary>
        /// Both receipt searches must not join the per-bill reference or print tables. The trailing
        /// space in the pattern keeps "u_form_ref " from matching the longer "u_form_refsub".
        /// </summary>
        [Fact]
        public void ReceiptListsJoinNoPerBillRowsThatRepeatTheBill()
        {
            // a bill may have several reference-line, reference or print-info rows; joined as they are, it is listed once per row
            foreach (string api in new[] { "business.takeovergoods.item.searchall", "business.allocatethegoods.item.searchall" })
                Assert.DoesNotMatch(@"JOIN (dbo\.)?(u_form_refsub|u_form_ref|s_print_info) ", Ok(null, api, "filter_cr_user=False").Sql(0));
        }
        // ---- order planning, coupons, transit documents ----

        [Fact]
        public void DocumentsInTransitQueriesTheChosenKinds()
        {
            // Only the ticked document kinds are queried: sell and outindent are on and move is
            // off, so u_sell and u_outindentset are read and u_move is not. The by-bill-and-style
            // summary decides the field list returned in MessageInfo.
            Reply reply = Ok(null, "report.zaltenix.Documentsintransit.get", "--query", "filter_summary=按单+款式汇总", "filter_usell=true",
                "filter_umove=false", "filter_umsell=false", "filter_uoutindent=true", "filter_style=true", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31");
            // The data is a select over the generated tmp_ table holding the result.
            Assert.StartsWith("select * from tmp_", reply.Data);
            Assert.Contains("FROM dbo.u_sell a", reply.Sql(0));
            Assert.Contains("FROM dbo.u_outindentset a", reply.Sql(0));
            Assert.DoesNotContain("FROM dbo.u_move a", reply.Sql(0));
            Assert.Equal("2026-01-31", (string)reply.Parameters(0)["enddate"]);
            // A by-style summary lists style columns such as styleid and st_year but no colorid.
            var fields = JArray.Parse(Message(reply)).Select(f => (string)f["FieldName"]).ToList();
            Assert.Contains("styleid", fields);
            Assert.Contains("st_year", fields);
            Assert.DoesNotContain("colorid", fields);
        }

        [Fact]
        public void ArrangePlanorderReplacesAStyleInTheChosenPlans()
        {
            // The "tmp_*" row gives the chosen plans one plan, id 5. The b_style row makes the new
            // style code resolve to S1.
            var rows = new JObject { ["tmp_*"] = JArray.FromObject(new[] { new { id = 5 } }), ["b_style"] = JArray.FromObject(new[] { new { id = "S1" } }) };
            // Without ckbox_screen the job stops before changing anything. It reports Success
            // false with Tag 2, binds the plan ids as "5','6" for a quoted IN list, and begins no
            // transaction.
            Reply stop = Ok(rows, "business.planorder.subplan.replace", "data=[{\"id\":\"5\"},{\"id\":\"6\"}]", "rep_states=0", "txt_old=A01", "txt_new=A02");
            Assert.False((bool)stop.Result["Success"]);
            Assert.Equal(2, (int)stop.Result["Tag"]);
            Assert.Equal("5','6", (string)stop.Parameters(0)["id"]);
            Assert.DoesNotContain(stop.Statements, s => (string)s["Sql"] == "BEGIN TRANSACTION");

            // With ckbox_screen=1 and rep_price=1 the replace goes through. The style is updated,
            // price rows are inserted into u_plansub, a dtype = 1 condition is used, and the last
            // statement commits.
            Reply done = Ok(rows, "business.planorder.subplan.replace", "data=[{\"id\":\"5\"}]", "rep_states=0", "txt_old=A01", "txt_new=A02", "ckbox_screen=1", "rep_price=1");
            Assert.True((bool)done.Result["Success"]);
            Assert.Contains("UPDATE a SET a.style_id = @new_style_id", done.AllSql);
            Assert.Contains("INSERT INTO dbo.u_plansub", done.AllSql);
            Assert.Contains("WHERE dtype = 1", done.AllSql);
            Assert.Equal("COMMIT TRANSACTION", done.Sql(done.Statements.Length - 1));
            // The inserted price rows bind new_style_id to S1, the id found in b_style for the new
            // code.
            var insert = done.Statements.First(s => ((string)s["Sql"]).Contains("INSERT INTO dbo.u_plansub"));
            Assert.Equal("S1", (string)insert["Parameters"]["new_style_id"]);
            // the plans, their lines and the style codes are three work tables
            Assert.Equal(3, System.Text.RegularExpressions.Regex.Matches(done.AllSql, @"tmp_\w{32}").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Value).Distinct().Count());
        }

        [Fact]
        public void ArrangePlanorderReplacesAColourCheckingTheNewItemsAndSummingEachLineOnce()
        {
            // rep_states=1 replaces a colour. The b_color row gives the new colour id C2.
            var rows = new JObject { ["tmp_*"] = JArray.FromObject(new[] { new { id = 5 } }), ["b_color"] = JArray.FromObject(new[] { new { id = "C2" } }) };
            Reply done = Ok(rows, "business.planorder.subplan.replace", "data=[{\"id\":\"5\"}]", "rep_states=1", "txt_old=RED", "txt_new=BLUE", "ckbox_screen=1");
            // the missing-item listing looks up the line's style and size in the NEW colour, and groups what it selects
            string listing = done.Statements.Select(s => (string)s["Sql"]).Last(s => s.Contains("AS clothingid"));
            Assert.Contains("t3.style_id=t1.style_id AND t3.color_id = t2.color_id AND t3.size_id=t1.size_id", listing);
            // Only the start of the grouping is checked: the listing groups by the plan's id and
            // code.
            Assert.Contains("GROUP by a.id,a.code,", listing);
            // the price rows join once per plan and style, so SUM(a.nums) is not multiplied
            string insert = done.Statements.Select(s => (string)s["Sql"]).First(s => s.Contains("INSERT INTO dbo.u_plansub"));
            // The price rows are taken from a derived table d grouped by id and style_id, with any
            // whitespace allowed before the closing parenthesis.
            Assert.Matches(@"GROUP BY id,style_id\s*\) AS d", insert);
        }

        [Fact]
        public void ArrangePlanorderDeletesAStyleColour()
        {
            // rep_states=3 deletes one style and colour pair from the chosen plans.
            var rows = new JObject { ["tmp_*"] = JArray.FromObject(new[] { new { id = 5 } }), ["b_style"] = JArray.FromObject(new[] { new { id = "S1" } }) };
            // txt_del "A01,RED" is split at the comma into a style and a colour, and both
            // conditions are applied to the plan lines.
            Reply reply = Ok(rows, "business.planorder.subplan.del", "data=[{\"id\":\"5\"}]", "rep_states=3", "txt_del=A01,RED", "ckbox_screen=1");
            Assert.Contains("WHERE b.style_id = @del_style_id AND b.color_id = @del_color_id", reply.AllSql);
            // The style code resolves to S1 through the supplied b_style row, and that id is bound
            // as del_style_id.
            Assert.Equal("S1", (string)reply.Statements.First(s => s["Parameters"]["del_style_id"] != null)["Parameters"]["del_style_id"]);
            // A delete value without the comma separator is refused with the expected error text.
            Assert.Equal("旧值请‘，’分割款式和颜色！", Host.Run(rows, "business.planorder.subplan.del", "data=[{\"id\":\"5\"}]", "rep_states=3", "txt_del=A01", "ckbox_screen=1").Error);
            // With rep_states=0 and no rows supplied, nothing matches the delete value, and the
            // job ends with the not-found error text.
            Assert.Equal("根据删除值查询不到单据,请检查删除值或操作条件", Host.Run("business.planorder.subplan.del", "data=[{\"id\":\"5\"}]", "rep_states=0", "txt_del=A01").Error);
        }

        [Fact]
        public void ArrangePlanorderListsPlansAndDetail()
        {
            // Plans are first copied into #plan from u_plan, and the search text is bound.
            Reply plans = Ok(null, "report.zaltenix.arrangerplan.data.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31", "filter_search_text=P");
            Assert.Contains("into #plan from u_plan a", plans.Sql(0));
            Assert.Equal("P", (string)plans.Parameters(0)["filter_search_text"]);
            Reply detail = Ok(null, "report.zaltenix.arrangerplandetail.data.get", "id=9");
            // The detail job binds the sent id under the name code. With no rows its MessageInfo
            // is an empty array.
            Assert.Equal("9", (string)detail.Parameters(0)["code"]);
            Assert.Equal("[]", Message(detail));
        }

        [Fact]
        public void AutoSetcouponsSavesCardTypeRules()
        {
            // With no existing vip_auto_ticket row the edit inserts a rule as the second
            // statement. The ticketid argument is bound as ticket_id, alongside the card type.
            Reply insert = Ok(null, "business.autoviptype.item.edit", "id=5", "viptype_id=V1", "viptype_name=金卡", "code=C9", "d_type=4", "ticketid=T1");
            Assert.StartsWith("insert into vip_auto_ticket", insert.Sql(1));
            Assert.Equal("T1", (string)insert.Parameters(1)["ticket_id"]);
            Assert.Equal("V1", (string)insert.Parameters(1)["viptype_id"]);

            // The existing row has states "1". Its presence turns the edit into an update, and its
            // states value decides the deletes below.
            var existing = new { vip_auto_ticket = new[] { new { id = "5", states = "1" } } };
            // With the row present the edit updates the card type and param_json.
            Reply update = Ok(existing, "business.autoviptype.item.edit", "id=5", "viptype_id=V2", "d_type=4", "param_json=PJ");
            Assert.StartsWith("update vip_auto_ticket set viptype_id=@viptype_id", update.Sql(1));
            Assert.Equal("PJ", (string)update.Parameters(1)["param_json"]);

            // The coupon edit with d_type=2 updates ticket_id and comment on the same row.
            Reply edit = Ok(existing, "business.autocoupon.item.edit", "id=5", "d_type=2", "ticketid=T7", "code=C9", "param_json=PJ");
            Assert.Contains("ticket_id=@ticket_id, comment=@comment", edit.Sql(1));
            Assert.Equal("T7", (string)edit.Parameters(1)["ticket_id"]);

            // A rule whose states is "1" is not deleted: only one statement, the lookup, is
            // recorded.
            Assert.Single(Ok(existing, "business.autocoupons.item.del", "id=5").Statements);
            // With states "0" the second statement deletes the rule by id.
            Reply delete = Ok(new { vip_auto_ticket = new[] { new { id = "5", states = "0" } } }, "business.autocoupons.item.del", "id=5");
            Assert.Equal("delete from vip_auto_ticket where id=@id", delete.Sql(1).Trim());
        }

        [Fact]
        public void AutoSetcouponsIssuesBirthdayCouponsOfTheMonth()
        {
            // The month comes from the clock, so the supplied param_json holds the month the test
            // runs in. "{\"03\"}" in March, for example, makes this month a birthday month for the
            // rule.
            string month = System.DateTime.Now.ToString("MM");
            var rows = new JObject
            {
                ["vip_auto_ticket"] = JArray.FromObject(new[] { new { ticket_id = "T1", param_json = "{\"" + month + "\"}", viptype_id = "V1, 'V2'" } }),
                ["vip_user"] = JArray.FromObject(new[] { new { id = "U1" }, new { id = "U2" } }),
                ["vip_ticket"] = JArray.FromObject(new[] { new { id = "T1", useday = 30, d_type = 1, usetype = 2, ticket_value = 50, ticktype_id = "K" } }),
            };
            // Issuing reads the rules, the members of the rule's card types, and the ticket, then
            // inserts one vip_ticketsub row per member.
            Reply reply = Ok(rows, "business.autosetcoupons.auto.time");
            // The card type list "V1, 'V2'" is bound as "V1,V2", without its quotes and spaces.
            Assert.Equal("V1,V2", (string)reply.Parameters(1)["ids"]);
            // The month is bound as a number, so "03" becomes 3.
            Assert.Equal(int.Parse(month), (int)reply.Parameters(1)["month"]);
            var issued = reply.Statements.Where(s => ((string)s["Sql"]).StartsWith("INSERT INTO vip_ticketsub")).ToList();
            // One coupon per supplied member, in member order.
            Assert.Equal(new[] { "U1", "U2" }, issued.Select(s => (string)s["Parameters"]["vipuser_id"]));
            Assert.All(issued, s => Assert.Equal("T1", (string)s["Parameters"]["ticket_id"]));

            // The fourth statement checks whether this member already has this coupon, with the
            // ticket id bound as code.
            Assert.Contains("from  vip_ticketsub where ticket_id=@code and vipuser_id=@vipuser_id", reply.Sql(3));
            Assert.Equal("T1", (string)reply.Parameters(3)["code"]);

            // a member who had the coupon this month is skipped; a ticket without valid days reaches no member
            rows["vip_ticketsub"] = JArray.FromObject(new[] { new { cr_dates = System.DateTime.Now.ToString("yyyy-MM-dd") } });
            // A vip_ticketsub row dated today counts as already issued this month, so no member
            // gets a coupon.
            Assert.DoesNotContain(Ok(rows, "business.autosetcoupons.auto.time").Statements, s => ((string)s["Sql"]).StartsWith("INSERT"));
            rows.Remove("vip_ticketsub");
            // With useday 0 the ticket has no valid days, and no coupon is inserted.
            rows["vip_ticket"][0]["useday"] = 0;
            Assert.DoesNotContain(Ok(rows, "business.autosetcoupons.auto.time").Statements, s => ((string)s["Sql"]).StartsWith("INSERT"));
        }
        // ---- composite, age and date reports ----

        [Fact]
        public void CompositeUnitesTheChosenIndentKinds()
        {
            // Each ticked order kind has its own temp tables, and the mapping these two cases fix
            // is kind 0 to DH and kind 2 to PH. Kinds 1 and 3, whose #BHD and #MDD tables are not
            // built here, are the BH and MD kinds of the next test.
            Reply reply = Ok(null, "report.evrirex.composite.searchall", "filter_dtype0=true", "filter_dtype2=true");
            Assert.Contains("into #DHD from #DH a", reply.Sql(0));
            Assert.Contains("into #PHD from #PH a", reply.Sql(0));
            Assert.DoesNotContain("#BHD", reply.Sql(0));
            Assert.DoesNotContain("#MDD", reply.Sql(0));
        }

        [Fact]
        public void CompositeSumsAnItemOrderedAtSeveralPrices()
        {
            // an item ordered at two prices for one pair of depots gives two lines; each kind adds them up
            string sql = Ok(null, "report.evrirex.composite.searchall", "filter_dtype0=true", "filter_dtype1=true", "filter_dtype2=true", "filter_dtype3=true").Sql(0);
            // With all four kinds ticked, each kind's summary table sums nums, spsums and xpsums.
            // [^;]* keeps each match inside a single statement.
            foreach (string kind in new[] { "DH", "BH", "PH", "MD" })
                Assert.Matches(@"sum\(a\.nums\)nums,[^;]*sum\(a\.spsums\)spsums,[^;]*sum\(a\.xpsums\)xpsums\s+into #" + kind + "D from", sql);
        }

        [Fact]
        public void ConSumptionShowsTheAgeBandsThatSold()
        {
            // The supplied totals give nonzero sums only for the age bands 20 and 31. Only those
            // two bands come back as columns.
            var totals = new JObject { ["tmp_*"] = JArray.FromObject(new[] { new { total = 3, sums_20 = 5, sums_21 = 0, sums_26 = 0, sums_31 = 1, sums_36 = 0, sums_41 = 0, sums_46 = 0, sums_56 = 0 } }) };
            Reply reply = Ok(totals, "report.evrirex.constomage.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31");
            Assert.Equal("2026-01-31", (string)reply.Parameters(0)["filter_enddate"]);
            // The first statement selects into a generated tmp_ table, and the second reads from
            // that same table.
            var table = System.Text.RegularExpressions.Regex.Match(reply.Sql(0), @"select \*into (tmp_\w+)").Groups[1].Value;
            Assert.Contains("from " + table, reply.Sql(1));
            var columns = JArray.Parse(Message(reply)).Select(f => (string)f["FieldName"]).ToList();
            // The column order is fixed: row number, depot id and name, then sums, rate and nums
            // for each band that sold.
            Assert.Equal(new[] { "xuhao", "depotid", "depotname", "sums_20", "rate_20", "nums_20", "sums_31", "rate_31", "nums_31" }, columns);
        }

        [Fact]
        public void DateJxcReportSummarisesByDepotStyleColour()
        {
            // The depot+style+colour summary for a user of type zd reads view_dpt_user_depot and
            // lists colour and inventory columns.
            Reply reply = Ok(null, "report.define.datejxc.register", "--query", "filter_dtype=按店铺+款色汇总", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31", "user.UserType=zd");
            Assert.StartsWith("select * from tmp_", reply.Data);
            Assert.Contains("FROM dbo.view_dpt_user_depot", reply.Sql(0));
            Assert.Equal("2026-01-01", (string)reply.Parameters(0)["filter_begdate"]);
            Assert.Contains("colorid", Message(reply));
            Assert.Contains("\"inventory_nums\"", Message(reply));
            // The depot-only summary without a user type reads view_user_depot. It binds the begin
            // date a second time as filter_js_begdate for the sure_date range.
            Reply depot = Ok(null, "report.define.datejxc.register", "--query", "filter_dtype=按店铺汇总", "filter_begdate=2026-01-01");
            Assert.Contains("FROM dbo.view_user_depot", depot.Sql(0));
            Assert.Contains("a.sure_date between @filter_js_begdate and @filter_enddate", depot.Sql(0));
            Assert.Equal("2026-01-01", (string)depot.Parameters(0)["filter_js_begdate"]);
        }

        [Fact]
        public void DeliveryFollowUpReadsTheDueDates()
        {
            // The filter keys are spelled filer_date and filer_date_end, as this job reads them.
            // Plans are first copied into #plan from u_plan.
            Reply reply = Ok(null, "report.evrirex.deliverytime.getmessage", "filer_date=2026-01-01", "filer_date_end=2026-02-01");
            Assert.Contains("into #plan  from u_plan a", reply.Sql(0));
            Assert.Equal("2026-02-01", (string)reply.Parameters(0)["filer_date_end"]);
        }

        [Fact]
        public void DeliveryFollowUpCostsEachPlanOnceAndShowsOpenPlans()
        {
            string sql = Ok(null, "report.evrirex.deliverytime.getmessage", "filer_date=2026-01-01", "filer_date_end=2026-02-01").Sql(0);
            // #style keeps one row per plan, style and colour (not one per size), so z_cost is not multiplied.
            Assert.Contains("select distinct s.st_pitch", sql);
            // A plan with no close flag (null or 0) is open.
            Assert.Contains("case when isnull(a.ov_sure,0)=0 then '未结案'", sql);
        }

        // ---- demand adjustment ----

        [Fact]
        public void DemandadjustRecordsBatchAdjustments()
        {
            // The "tmp_*" row is the batch being saved: item 33 of document 66 with an adjustment
            // of 4. n=0 in u_indentsub_tz means no adjustment exists yet. The u_indentsub totals
            // are what the header is updated to.
            var rows = new JObject
            {
                ["tmp_*"] = JArray.FromObject(new[] { new { codeid = "66", clothing_id = "33", tznums = 4, comment = "" } }),
                ["u_indentsub_tz"] = JArray.FromObject(new[] { new { n = 0 } }),
                ["u_indentsub"] = JArray.FromObject(new[] { new { znums = 10, spsums = 1, jcsums = 2, xpsums = 3, jpsums = 4 } }),
            };
            // The batch is written into #a as literal values: obj's clothing_id and tznums, plus
            // codeid, give values(33,4,66). The fifth statement inserts the adjustment, the
            // seventh updates the header totals, and the eighth commits.
            Reply reply = Ok(rows, "report.define.DeMdijust.update", "codeid=66", "code=IND1", "obj=[{\"clothing_id\":\"33\",\"tznums\":\"4\"}]");
            Assert.Contains("insert into #a (clothing_id, tznums,codeid) values(33,4,66);", reply.Sql(1));
            Assert.StartsWith("insert into u_indentsub_tz values(@id,@code,@clothing_id,@tznums,@username,@date,null)", reply.Sql(4));
            Assert.Equal(4, (int)reply.Parameters(4)["tznums"]);
            Assert.Equal("UPDATE u_indent SET nums=@nums,spsums=@spsums,jcsums=@jcsums,xpsums=@xpsums,jpsums=@jpsums WHERE id=@where_id", reply.Sql(6));
            // The header's nums takes znums, 10, from the summed lines.
            Assert.Equal(10, (int)reply.Parameters(6)["nums"]);
            Assert.Equal("COMMIT TRANSACTION", reply.Sql(7));

            // With n=2 an adjustment already exists, so the fifth statement adds to it instead of
            // inserting.
            rows["u_indentsub_tz"][0]["n"] = 2;
            Reply again = Ok(rows, "report.define.DeMdijust.update", "codeid=66", "code=IND1", "obj=[{\"clothing_id\":\"33\",\"tznums\":\"4\"}]", "comment=x");
            Assert.StartsWith("update sub set sub.tz_nums+=@tznums", again.Sql(4));
        }

        [Fact]
        public void DemandadjustBatchSumsAllocationsAndKeepsCommentedRows()
        {
            // Even with an adjustment of 0, the statements must sum allocations per item and keep
            // rows that carry only a comment.
            Reply reply = Ok(new { u_indentsub = new[] { new { znums = 10, spsums = 1, jcsums = 2, xpsums = 3, jpsums = 4 } } }, "report.define.DeMdijust.update", "codeid=66", "code=IND1", "obj=[{\"clothing_id\":\"33\",\"tznums\":\"0\"}]");
            // several allocations of one item count once, summed; a row with only a comment is written too
            Assert.Contains("select b.id,sub.clothing_id,sum(sub.nums) nums", reply.Sql(1));
            Assert.Contains("group by b.id,sub.clothing_id", reply.Sql(1));
            Assert.Contains("where (tznums<>0 or comment is not null)", reply.Sql(2));
        }

        [Fact]
        public void DemandadjustAddsToAnExistingAdjustment()
        {
            // For a single item with n=0 a new adjustment is inserted. codeid is bound as code,
            // and tznums as the number 4.
            Reply none = Ok(new { u_indentsub_tz = new[] { new { n = 0 } } }, "report.define.DeMdijust.insert", "codeid=66", "clothing_id=33", "tznums=4");
            Assert.StartsWith("insert into u_indentsub_tz values(@id,@code,@clothing_id,@tznums,@username,@date,null)", none.Sql(1));
            Assert.Equal("66", (string)none.Parameters(1)["code"]);
            Assert.Equal(4, (int)none.Parameters(1)["tznums"]);
            // Success is reported through MessageInfo with the expected text.
            Assert.Equal("添加修改记录成功", Message(none));
            // With n=1 the existing row is updated and its comment is set from the sent comment.
            Reply some = Ok(new { u_indentsub_tz = new[] { new { n = 1 } } }, "report.define.DeMdijust.insert", "codeid=66", "clothing_id=33", "tznums=4", "comment=c");
            Assert.Contains("update sub set sub.comment=@comment", some.Sql(1));
            Assert.Equal("c", (string)some.Parameters(1)["comment"]);
        }

        [Fact]
        public void DemandadjustQueriesHeadersAndDetail()
        {
            // The header query binds the end date as enddate.
            Reply head = Ok(null, "report.define.Demanadjust.query", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31");
            Assert.Equal("2026-01-31", (string)head.Parameters(0)["enddate"]);
            // The job names its own work table and reports it in MessageInfo; the first statement
            // selects into that name.
            Reply tz = Ok(null, "report.define.Demanadjust.tznum", "table=tmp_given", "code=22");
            Assert.StartsWith("tmp_", Message(tz));
            Assert.Contains("into " + Message(tz), tz.Sql(0));
            // The sent clothing_id is bound as clothingid. The second statement looks up the
            // indent id by code.
            Reply sub = Ok(null, "report.define.DeMdijust.query", "code=22", "clothing_id=33");
            Assert.Equal("33", (string)sub.Parameters(0)["clothingid"]);
            Assert.Equal("Select id from u_indent where code=@code", sub.Sql(1).Trim());
            Assert.Equal("22", (string)Ok(null, "report.define.DeMdijust.subtznums", "code=22").Parameters(0)["code"]);
        }

        [Fact]
        public void DemandadjustShowsTheFullRemainderOfAnUnallocatedOrder()
        {
            // With order kinds 0 and 4 ticked, the remainder expression must appear twice, and the
            // bare subtraction must not appear at all.
            Reply head = Ok(null, "report.define.Demanadjust.query", "filter_dtype0=true", "filter_dtype4=true", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31");
            // no allocation yet (refnums null) must leave cynums at the ordered quantity, not 0
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(head.Sql(0), @"isnull\(sum\(f\.nums\),0\)-isnull\(max\(d\.refnums\),0\) cynums").Count);
            Assert.DoesNotContain("sum(f.nums)-max(d.refnums)", head.Sql(0));
        }

        // ---- price changes, depot and staff reports, images ----

        [Fact]
        public void DepotSetTjCopiesAnUnapprovedBill()
        {
            // The price-change list is limited by set_date between the sent dates.
            Assert.Contains("set_date BETWEEN @filter_begdate AND @filter_enddate", Ok(null, "report.define.dptsetprice.tj", "filter_begdate=2026-01-01").Sql(0));
            // Copying into bill B2 is allowed because B2 is not approved (chk_sure 0). The second
            // statement merges the lines of source bill B1 into u_pricechangestytjdpt.
            Reply copy = Ok(new { u_pricechangestytj = new[] { new { id = "B2", chk_sure = 0 } } }, "business.pricechangestytj.dptsetprice.copy.set", "code=B2", "id=B1");
            Assert.StartsWith("MERGE INTO u_pricechangestytjdpt", copy.Sql(1));
            Assert.Equal("B1", (string)copy.Parameters(1)["source_id"]);
            Assert.Equal("B2", (string)copy.Parameters(1)["code"]);
            // An approved bill (chk_sure 1) is refused.
            Assert.Equal("单据已审核，不允许此操作！", Host.Run(new { u_pricechangestytj = new[] { new { id = "B2", chk_sure = 1 } } }, "business.pricechangestytj.dptsetprice.copy.set", "code=B2", "id=B1").Error);
            // A missing bill is refused, and with no code at all the job refuses before any
            // lookup.
            Assert.Equal("单据不存在，不允许此操作！", Host.Run("business.pricechangestytj.dptsetprice.copy.set", "code=B2").Error);
            Assert.Equal("单据编号不能为空！", Host.Run("business.pricechangestytj.dptsetprice.copy.set").Error);
        }

        [Fact]
        public void DepotkpiReportLimitsABrandUserToTheirDepot()
        {
            // A BrandUser sees only their own depot. The first statement fills #dpt from b_depot
            // by the bound depot id. The data then selects from the tmp_ table that statement
            // fills.
            Reply brand = Ok(null, "report.zaltenix.searchdepot.get", "--query", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31", "user.UserType=BrandUser", "user.Depot_Id=D1");
            Assert.Contains("select id into #dpt from b_depot where id=@depot_id", brand.Sql(0));
            Assert.Equal("D1", (string)brand.Parameters(0)["depot_id"]);
            Assert.Equal("2026-01-01", (string)brand.Parameters(0)["begdate"]);
            Assert.Equal("select * from " + System.Text.RegularExpressions.Regex.Match(brand.Sql(0), @"into (tmp_\w+)").Groups[1].Value, brand.Data);
            // Without the brand user type the depots come from view_user_depot.
            Assert.Contains("FROM dbo.view_user_depot", Ok(null, "report.zaltenix.searchdepot.get", "--query").Sql(0));
        }

        [Fact]
        public void EmploySalempLimitsABrandUserToTheirDepot()
        {
            // This job treats the user type value sent here as a brand user and limits the report
            // to the bound depot. The field list includes employ_yjj.
            Reply brand = Ok(null, "report.zaltenix.searchemploymp.get", "--query", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31", "user.UserType=品牌", "user.Depot_Id=D1");
            Assert.Contains("where id=@depot_id", brand.Sql(0));
            Assert.Equal("D1", (string)brand.Parameters(0)["depot_id"]);
            Assert.Equal("2026-01-31", (string)brand.Parameters(0)["filter_enddate"]);
            Assert.Contains("employ_yjj", Message(brand));
        }

        [Fact]
        public void EmploySalempCountsADepositOncePerSaleNotPerLine()
        {
            string sql = Ok(null, "report.zaltenix.searchemploymp.get", "--query", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31").AllSql;
            // Deposit use (sale) and its refund (return) join each sale's employees, not its lines.
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(sql, @"inner join \(select distinct code,emp_id from u_retailsub\) sub on a\.id=sub\.code").Count);
            // Sales are also counted with COUNT(distinct a.id), so a sale with several lines
            // counts once.
            Assert.Contains("COUNT(distinct a.id)", sql);
        }

        [Fact]
        public void DjcountSeachListsSettledDeposits()
        {
            // The user's depot is bound as sel_depot_id, and the field list includes sy_sums.
            Reply reply = Ok(null, "report.zaltenix.searchdjdepot.get", "--query", "filter_ov_states=所有已结", "filter_begdate=2026-01-01", "user.Depot_Id=D1");
            Assert.StartsWith("select * from tmp_", reply.Data);
            Assert.Equal("D1", (string)reply.Parameters(0)["sel_depot_id"]);
            Assert.Contains("sy_sums", Message(reply));
        }

        [Fact]
        public void ImageBuildsDownloadAddresses()
        {
            // a builder script reads the user's style power view first
            Reply colours = Ok(new { view_user_style = new[] { new { styleid = "S1", image_url = "a.jpg" } } }, "report.define.download.image");
            // The stored file name a.jpg comes back as a full download path under
            // UploadFiles/styleimage.
            Assert.Equal("http://localhost:8080/UploadFiles/styleimage/a.jpg", (string)colours.DataJson[0]["image_url"]);
            // The single-style job binds styleid and turns the image column into image_url the
            // same way.
            Reply style = Ok(new { view_user_style = new[] { new { image = "b.jpg" } } }, "report.define.download.styleimage", "styleid=S1");
            Assert.Equal("http://localhost:8080/UploadFiles/styleimage/b.jpg", (string)style.DataJson[0]["image_url"]);
            Assert.Equal("S1", (string)style.Parameters(0)["styleid"]);
            // Without the export power the style download answers with Tag 0.
            Assert.Equal(0, (int)Ok(null, "report.define.download.style", "user.byExport=false").Result["Tag"]);
            // The export reads b_styleimage joined to #sty, the user's styles.
            Assert.Contains("from b_styleimage a inner join  #sty b", Ok(null, "report.define.download.exportimage").Sql(0));
        }

        [Fact]
        public void StyleImagesKeepToTheUsersStyles()
        {
            // Both the style lookup and its image lookup join #sty, so a style outside the user's
            // list returns nothing.
            string sql = Ok(null, "report.define.download.styleimage", "styleid=S1").Sql(0);
            Assert.Contains("from b_style a inner join  #sty b on a.id=b.id where styleid=@styleid", sql);
            Assert.Contains("from b_styleimage a inner join  #sty b on a.style_id=b.id where style_code=@styleid", sql);
        }
        // ---- plans, margins, discounts, transfers, returns, allocations ----

        [Fact]
        public void IndepotPlanByStyleSumsOnePlan()
        {
            // The supplied plan row comes back as data, and the plan id is bound as "7".
            Reply reply = Ok(new { u_indepotplan = new[] { new { code = "IP1", styleid = "S1" } } }, "report.evrirex.indepotbystyle.summy", "id=7");
            Assert.Equal("S1", (string)reply.DataJson[0]["styleid"]);
            Assert.Equal("7", (string)reply.Parameters(0)["id"]);
        }

        [Fact]
        public void MaolilvWritesOneRowPerSubjectAndMonth()
        {
            // The two "tmp_*" rows stand for the months January and February 2026, each with its
            // own begin and end.
            var months = new JObject { ["tmp_*"] = JArray.FromObject(new[] { new { months = "2026-01", begdate = "2026-01-01", enddate = "2026-01-31" }, new { months = "2026-02", begdate = "2026-02-01", enddate = "2026-02-28" } }) };
            Reply reply = Ok(months, "report.zaltenix.seachmaolv.get", "--query", "filter_group=含占总比", "filter_begdate=2026-01-01", "filter_enddate=2026-02-28");
            // The end date is bound as enddater.
            Assert.Equal("2026-02-28", (string)reply.Parameters(0)["enddater"]);
            // The "with share" grouping writes 23 rows into #Main per month, so two months give 46
            // inserts.
            Assert.Equal(2 * 23, System.Text.RegularExpressions.Regex.Matches(reply.Sql(1), "insert into #Main").Count);
            // Each month's rows use that month's own dates written into the SQL. February runs
            // from 2026-02-01 to 2026-02-28 for the settlement-income subject.
            Assert.Contains("between '2026-02-01' and '2026-02-28' and b.st_km_name='结算收入'", reply.Sql(1));
            Assert.Contains("spsumslv", reply.Sql(1));
            Assert.Contains("spsumslv", Message(reply));
            // Without the share, the spsumslv column is not computed.
            Assert.DoesNotContain("spsumslv", Ok(months, "report.zaltenix.seachmaolv.get", "--query", "filter_group=不含占总比").Sql(1));
        }

        [Fact]
        public void MaolilvEndsASameMonthRangeOnTheChosenEndDate()
        {
            // 2026-03-05 to 2026-03-20 is one interval, and it ends on the 20th, not on 31 March
            Reply reply = Ok(null, "report.zaltenix.seachmaolv.get", "--query", "filter_begdate=2026-03-05", "filter_enddate=2026-03-20");
            // When @months is 0 the interval ends on @enddate. Otherwise it ends 3 ms before the
            // first day of the month after @begdate. For 2026-03-05 that is 2026-04-01 minus 3 ms,
            // or 2026-03-31 23:59:59.997, the last value the datetime type holds in March.
            Assert.Contains("(@begdate, CASE WHEN @months = 0 THEN @enddate ELSE DATEADD(ms,-3,DATEADD(mm, DATEDIFF(m,0,@begdate)+1, 0)) END,", reply.Sql(0));
            Assert.Equal("2026-03-20", (string)reply.Parameters(0)["enddater"]);
        }

        [Fact]
        public void MinDiscountFiltersByTheChosenDate()
        {
            // states=2 filters on sure_date. The code search wraps filter_text in wildcards as a
            // bound parameter.
            Reply reply = Ok(null, "report.newcustom.mindiscount.get", "states=2", "filter_text=AB", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31");
            Assert.Contains("and a.sure_date between @begdate AND @enddate", reply.Sql(0));
            Assert.Contains("a.code like '%'+@filter_text+'%'", reply.Sql(0));
            Assert.Equal("2026-01-01", (string)reply.Parameters(0)["begdate"]);
            Assert.Equal("2026-01-31", (string)reply.Parameters(0)["enddate"]);
        }

        [Fact]
        public void MovesetPagesTheUsersMovePlans()
        {
            // pageindex=2 gives page_begin 21, which is (2 - 1) * 20 + 1 for 20 rows a page.
            // filter_style=true adds the u_moveplanstyle exists condition, and filter_date=0
            // filters on cr_date.
            Reply reply = Ok(null, "business.move.mselldata.refdpt", "pageindex=2", "filter_style=true", "filter_getdpt=false", "filter_date=0",
                "filter_begdate=2026-01-01", "filter_enddate=2026-01-31", "filter_search_text=Q", "user.Depot_Id=D1");
            // With no rows the page is an empty total/rows object.
            Assert.Equal("{\"total\":0,\"rows\":[]}", reply.Data);
            Assert.Contains("FROM dbo.u_moveplanstyle a WHERE exists(", reply.Sql(0));
            Assert.Contains("a.cr_date between @filter_begdate and @filter_enddate", reply.Sql(0));
            // The user's depot is bound as setdepot_id in the second statement.
            Assert.Equal("D1", (string)reply.Parameters(1)["setdepot_id"]);
            Assert.Equal(21, (int)reply.Parameters(1)["page_begin"]);
            // Move bills linked to a plan are found by cz_id.
            Assert.Equal("select * from u_move WHERE cz_id = @id;", Ok(null, "business.move.movedata.billdpt", "id=9").Sql(0).Trim());
        }

        [Fact]
        public void MsellShowsPlansAndTheirSizes()
        {
            // filter_date=2 filters on sure_date. filter_style=false drops the u_moveplanstyle
            // exists condition.
            Reply page = Ok(null, "business.msell.mselldata.refdpt", "pageindex=1", "filter_style=false", "filter_getdpt=true", "filter_date=2", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31");
            Assert.Contains("a.sure_date between @filter_begdate and @filter_enddate", page.Sql(0));
            Assert.DoesNotContain("u_moveplanstyle a WHERE exists", page.Sql(0));
            // The detail job returns its column switches as JSON in MessageInfo. With system
            // option P1002023=1 and without the cost power, both supplier_name and byViewcost are
            // 0.
            Reply sub = Ok(null, "business.msellsub.mselldata.refdpt", "id=5", "system.P1002023=1", "user.byViewcost=false");
            Assert.Equal(0, (int)JObject.Parse(Message(sub))["supplier_name"]);
            Assert.Equal(0, (int)JObject.Parse(Message(sub))["byViewcost"]);
            // The sizes found for the plan come back in MessageInfo, and each is written quoted
            // into the second statement.
            Reply two = Ok(new { u_moveplansub = new[] { new { sizeid = "M" } } }, "business.mselltwosub.mselldata.refdpt", "id=5");
            Assert.Equal("[{\"sizeid\":\"M\"}]", Message(two));
            Assert.Contains("'M'", two.Sql(1));
            Assert.Equal("5", (string)Ok(null, "business.msell.mselldata.billdpt", "id=5").Parameters(0)["id"]);
        }

        [Fact]
        public void OutdepotComparesPackedAndReturned()
        {
            // The first statement builds a tmp_ table with a 32-character suffix, and the second
            // selects from it. With no rows the message is an empty array.
            Reply one = Ok(null, "report.evrirex.outdepotboxcy.outdepot", "id=5");
            string table = System.Text.RegularExpressions.Regex.Match(one.Sql(0), @"tmp_\w{32}").Value;
            Assert.StartsWith("select * from " + table + ";", one.Sql(1));
            Assert.Equal("[]", Message(one));
            // Sizes are numbered in the order given: M is tc_0 and L is tc_1, so L's count is
            // summed into column tc_1.
            Reply two = Ok(new JObject { ["tmp_*"] = JArray.FromObject(new[] { new { sizeid = "M" }, new { sizeid = "L" } }) }, "report.evrirex.outdepotboxcy.twooutdepot", "id=5");
            Assert.Contains("sum(case when sizeid='L' then tcnums end )as tc_1", two.Sql(2));
            Assert.Contains("tc_1", Message(two));
            // The boxes of a return are found through cz_id.
            Assert.Equal("select id from u_tmbox where cz_id=@id", Ok(null, "report.evrirex.outdepotboxcy.Tmboxid", "id=5").Sql(0).Trim());
        }

        [Fact]
        public void QuotaListsAllocationsBySize()
        {
            // the size list is read through the builder's power view
            Reply reply = Ok(new { view_user_depot = new[] { new { sizeid = "M" }, new { sizeid = "L" } } }, "report.evrirex.quotaquery.summy",
                "filter_states=0,1", "filter_datetype=2", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31", "filter_search_text=Q", "filter_cr_user=1");
            // filter_states "0,1" becomes an IN list, filter_datetype=2 filters on sure_date, and
            // filter_cr_user=1 limits rows to the creator.
            Assert.Contains("and a.states in(0,1)", reply.Sql(1));
            Assert.Contains("and a.sure_date between @begdate and @enddate", reply.Sql(1));
            Assert.Contains("a.cr_name = @userName", reply.Sql(1));
            // Each size becomes a column named S_<size>, so L gives S_L in both the SQL and the
            // field list.
            Assert.Contains("S_L", reply.Sql(1));
            // The search text is bound as search.
            Assert.Equal("Q", (string)reply.Parameters(1)["search"]);
            Assert.Contains("S_L", Message(reply));
        }

        [Fact]
        public void QuotaSizeDetailFiltersOnTheChosenDate()
        {
            // filter_datetype=1 filters the quotas on chk_date.
            Reply reply = Ok(null, "report.evrirex.quotaquery.summy", "filter_states=0", "filter_datetype=1", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31");
            // the per-size detail must follow the check-date filter, or quotas created outside the range lose their sizes
            Assert.Contains("where a.chk_date between @begdate and @enddate", reply.Sql(1));
            Assert.DoesNotContain("a.cr_date", reply.Sql(1));
        }

        [Fact]
        public void QuotaListsEachBillOnceWhateverItsReferenceRows()
        {
            // a quota with several reference-line or reference rows would be listed once per row
            Assert.DoesNotMatch(@"JOIN (dbo\.)?(u_form_refsub|u_form_ref) ", Ok(null, "report.evrirex.quotaquery.summy", "filter_states=0").Sql(1));
        }

        [Fact]
        public void SaleDefineReportPivotsSalesAndStockBySize()
        {
            // The supplied sizes M and L become per-size columns. pM and pL are in the SQL, and
            // pM, pL, rM and rL are in the field list.
            Reply reply = Ok(new { view_user_depot = new[] { new { size_id = 1, sizeid = "M" }, new { size_id = 2, sizeid = "L" } } }, "report.zaltenix.saledefinereport.get", "--query",
                "filter_dtype=按店铺+款式+颜色+尺码汇总(二维)", "filter_kc=可配库存", "filter_unsell=true", "filter_unexecute=false", "filter_zt_visible=False",
                "filter_styleattr_visible=True", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31");
            Assert.StartsWith("SELECT * FROM tmp_", reply.Data);
            Assert.Contains("AS 'pM'", reply.Sql(1));
            Assert.Contains("from u_quota a", reply.Sql(1));
            var fields = JArray.Parse(Message(reply)).Select(f => (string)f["FieldName"]).ToList();
            // Selecting two-character names that start with r or p picks out the per-size columns.
            // Their order follows the size order supplied.
            Assert.Equal(new[] { "rM", "rL" }, fields.Where(f => f.StartsWith("r") && f.Length == 2));
            Assert.Equal(new[] { "pM", "pL" }, fields.Where(f => f.StartsWith("p") && f.Length == 2));
            // These fields are present under the filters sent here; st_stylist comes with style
            // attributes made visible.
            Assert.Contains("minday", fields);
            Assert.Contains("st_stylist", fields);
        }

        [Fact]
        public void SaledepotRefusesAnotherDepotsSale()
        {
            // The sale types come back from the b_looksub rows supplied.
            Reply types = Ok(new { b_looksub = new[] { new { lookid = "1", name = "销售类型01" } } }, "report.evrirex.saletype.get");
            Assert.Equal("销售类型01", (string)types.DataJson[0]["name"]);
            // Without system option P1009050 the exchange check runs no statement at all.
            Assert.Empty(Ok(null, "report.evrirex.salechange.exists", "id=R1").Statements);
            // With the option on and no sale found for this depot, the exchange is refused, and
            // the user's depot is bound for the check.
            Reply refused = Host.Run("report.evrirex.salechange.exists", "id=R1", "system.P1009050=1", "user.Depot_Id=D1");
            Assert.Equal("该销售单非本店铺产生,不允许换货！", refused.Error);
            Assert.Equal("D1", (string)refused.Parameters(0)["depot_id"]);
            // When the sale is found for the depot, the check passes.
            Ok(new { u_retail = new[] { new { one = 1 } } }, "report.evrirex.salechange.exists", "id=R1", "system.P1009050=1", "user.Depot_Id=D1");
        }

        [Fact]
        public void SeachAllDBHDetailLaysOutSizeGroups()
        {
            // With checkstates=dh, the size "m" becomes the field kM under the ordered group
            // title, with the width sent. The unallocated column wfM is also listed.
            Reply reply = Ok(new { view_user_depot = new[] { new { sizeid = "m" } } }, "business.seachalldbh.item.searchall", "checkstates=dh", "width=45", "visible=true",
                "filter_begdate=2026-01-01", "filter_enddate=2026-01-31");
            var fields = JArray.Parse(Message(reply));
            var ordered = fields.First(f => (string)f["FieldName"] == "kM");
            Assert.Equal("A订货", (string)ordered["GroupTitle"]);
            Assert.Equal(45, (int)ordered["Width"]);
            Assert.Contains(fields, f => (string)f["FieldName"] == "wfM");
            // The job records four statements, and the fourth binds the end date.
            Assert.Equal(4, reply.Statements.Length);
            Assert.Equal("2026-01-31", (string)reply.Parameters(3)["filter_enddate"]);
        }

        [Fact]
        public void SeachAllDBHDetailCountsOnlyTheChosenOrderType()
        {
            Reply reply = Ok(new { view_user_depot = new[] { new { sizeid = "m" } } }, "business.seachalldbh.item.searchall", "checkstates=dh", "width=45", "visible=true");
            // Only order type 0 is counted: the fourth statement filters d_type=0 three times and
            // never uses the (0,1) list.
            Assert.DoesNotContain("a.d_type in (0,1)", reply.Sql(3));
            Assert.Equal(3, System.Text.RegularExpressions.Regex.Matches(reply.Sql(3), @"where a\.sure>0 and a\.d_type=0").Count);
        }
        // ---- merchants, deposits, sell-out, stock reports ----

        [Fact]
        public void SearchAllMerchantPivotsSizesWhenAsked()
        {
            // The rows stand for the merchants the user may see, the #ccc result and the #size
            // list.
            var rows = new JObject
            {
                ["view_user_merchant"] = JArray.FromObject(new[] { new { id = 1 } }),
                ["#ccc"] = JArray.FromObject(new[] { new { code = "C1" } }),
                ["#size"] = JArray.FromObject(new[] { new { sizeid = "M", showorder = 1 } }),
            };
            // With filter_size=true the data is the #ccc rows, and the sizes come back in
            // MessageInfo. The end date is bound as enddate in the second statement.
            Reply two = Ok(rows, "report.zaltenix.parentselloutindentmsell.get", "--query", "filter_size=true", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31");
            Assert.Equal("C1", (string)two.DataJson[0]["code"]);
            Assert.Equal("M", (string)JArray.Parse(Message(two))[0]["sizeid"]);
            Assert.Equal("2026-01-31", (string)two.Parameters(1)["enddate"]);
            // Without the size pivot the query job sets no MessageInfo and records two statements.
            Reply one = Ok(rows, "report.zaltenix.parentselloutindentmsell.query", "filter_size=false");
            Assert.Null(Message(one));
            Assert.Equal(2, one.Statements.Length);
            // With the size pivot on but no sizes supplied, the message is an empty array.
            Assert.Equal("[]", Message(Ok(null, "report.zaltenix.parentselloutindentmsell.query", "filter_size=true")));
        }

        [Fact]
        public void SearchAllMerchantSizeReportTakesSentRowsBySendDate()
        {
            // The first statement must not filter on getsure_date. In the second, both sent-row
            // joins, one of them with the size condition, filter on sure_date. The result goes
            // into the session table #main and not into a global ##sub.
            Reply reply = Ok(new { view_user_merchant = new[] { new { id = 1 } } }, "report.zaltenix.parentselloutindentmsell.query", "filter_size=true");
            Assert.DoesNotContain("a.setparent_id = b.id AND b.id = c.id  and s1.size_id=size.id  AND a.getsure_date", reply.Sql(0));
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(reply.Sql(1), @"a\.setparent_id = b\.id AND b\.id = c\.id +(and s1\.size_id=size\.id +)?AND a\.sure_date BETWEEN").Count);
            Assert.Contains("cast(0 AS varchar(300)) merchant_f_name  into #main", reply.Sql(1));
            Assert.DoesNotContain("##sub", reply.Sql(1));
        }

        [Fact]
        public void SearchllDJReportSpreadsDepositsByPayment()
        {
            // Payment kinds become columns: the cash name supplied in u_retaildj appears in the
            // field list. The begin date is bound as begdater, and the user's depot is bound in
            // the first two statements.
            Reply reply = Ok(new { u_retaildj = new[] { new { skfs_id = 1, name = "现金" } } }, "report.define.depotdj.register", "--query", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31", "user.Depot_Id=D1", "user.UserType=具体用户");
            Assert.StartsWith("select * from tmp_", reply.Data);
            Assert.Equal("2026-01-01", (string)reply.Parameters(0)["begdater"]);
            Assert.Equal("D1", (string)reply.Parameters(0)["depot_id"]);
            Assert.Equal("D1", (string)reply.Parameters(1)["depot_id"]);
            Assert.Contains("现金", Message(reply));
        }

        [Fact]
        public void SearchllDJReportListsPaymentsOfTheWholeEndDay()
        {
            // Comparing the dates cast to date includes every time on the end day; a deposit at
            // 2026-01-31 18:00 is listed.
            Reply reply = Ok(null, "report.define.depotdj.register", "--query", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31");
            Assert.Contains("WHERE CAST(a.set_date as date) BETWEEN CAST(@begdate as date) AND CAST(@enddate as date)", reply.Sql(0));
        }

        [Fact]
        public void SellOutRepotFiltersTheChosenPeriods()
        {
            // Each period has its own begin and end pair, and "ok" picks which ones filter.
            string[] dates = { "setbegindate=2026-01-01", "getbegindate=2026-01-31", "fhbegindate=2026-02-01", "fhenddate=2026-02-28", "xsbegindate=2026-03-01", "xsenddate=2026-03-31", "jzbegindate=2026-04-01" };
            // The sales-date mode filters b.set_date on the xs pair and leaves the jz date unused.
            Reply sales = Ok(null, new[] { "report.define.dptselloutrepot.get", "ok=按销售日期查询" }.Concat(dates).ToArray());
            Assert.Contains("AND b.set_date BETWEEN @xsbegindate AND @xsenddate", sales.Sql(0));
            Assert.DoesNotContain("@jzbegindate", sales.Sql(0));
            Assert.Equal("2026-03-31", (string)sales.Parameters(0)["xsenddate"]);
            // The all-conditions mode filters c.set_date from setbegindate to getbegindate, and
            // a.set_date on the fh pair.
            Reply all = Ok(null, new[] { "report.define.dptselloutrepot.get", "ok=按所有条件查询" }.Concat(dates).ToArray());
            Assert.Contains("AND c.set_date BETWEEN @setbegindate AND @getbegindate", all.Sql(0));
            Assert.Contains("AND a.set_date BETWEEN @fhbegindate AND @fhenddate", all.Sql(0));
        }

        [Fact]
        public void SellOutRepotGivesSoldOutAndUnsoldStylesASellThrough()
        {
            // 30 sold with no stock left is 1.00 and 70 in stock with none sold is 0, not null
            string sql = Ok(null, "report.define.dptselloutrepot.get", "ok=全部时间").Sql(0);
            // The rate is cast to DEC(10,2), and it is null only when both stock and sales are
            // zero.
            Assert.Contains("case when ((ISNULL(g.k_num,0)*1.00)+(ISNULL(f.xsnums,0)*1.00))=0 then null else CAST((ISNULL(f.xsnums,0)*1.00)/((ISNULL(g.k_num,0)*1.00)+(ISNULL(f.xsnums,0)*1.00)) AS DEC(10,2)) end AS sq", sql);
        }

        [Fact]
        public void StockSaleWhilPivotsStockAndSalesPerDepot()
        {
            // The "tmp_*" row gives size group 3. The view_user_depot row supplies an image file
            // name, which comes back as a full path.
            var rows = new JObject { ["tmp_*"] = JArray.FromObject(new[] { new { number = 3, sizegroup = "size3" } }), ["view_user_depot"] = JArray.FromObject(new[] { new { img_url = "x.jpg" } }) };
            Reply reply = Ok(rows, "report.evrirex.searchstock.select", "filter_count=按款式汇总", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31");
            Assert.Equal("http://localhost:8080/UploadFiles/styleimage/x.jpg", (string)reply.DataJson[0]["image_url"]);
            // The pivot into #temp_pivot1 names only the size columns the group has, up to size3
            // and no size4.
            string pivot = reply.Statements.Select(st => (string)st["Sql"]).First(q => q.Contains("#temp_pivot1"));
            Assert.Contains("size3 AS stock3", pivot);
            Assert.DoesNotContain("size4", pivot);
            // The end date is bound as Enddate, with a capital E.
            Assert.Equal("2026-01-31", (string)reply.Parameters(0)["Enddate"]);
        }

        [Fact]
        public void StockSaleWhilNumbersStoresAlikeForDataAndHeaders()
        {
            var rows = new JObject { ["tmp_*"] = JArray.FromObject(new[] { new { number = 2, sizegroup = "size2" } }) };
            Reply reply = Ok(rows, "report.evrirex.searchstock.select", "filter_count=按款式汇总");
            // Two statements build the sizegroup label, one for the data and one for the headers.
            // Both must number stores with the same expression so the two line up.
            var labels = reply.Statements.Select(st => (string)st["Sql"]).Where(q => q.Contains("as sizegroup")).ToList();
            Assert.Equal(2, labels.Count);
            Assert.All(labels, q => Assert.Contains("else 0 end, depot_id) AS varchar(10)) as sizegroup", q));
        }

        [Fact]
        public void StockSeachallPosGroupsStockBySeason()
        {
            // The season summary numbers its rows by st_month. The user's depot is bound as
            // Depot_Id.
            Reply reply = Ok(null, "report.define.stock.zaltenix.get", "--query", "filter_dtype=按季节汇总", "user.Depot_Id=D1");
            Assert.Contains("order by st_month)xuhao,st_month", reply.Sql(0));
            Assert.Equal("D1", (string)reply.Parameters(0)["Depot_Id"]);
            Assert.Contains("st_month", Message(reply));
        }

        [Fact]
        public void StockWhidupComparesStockWithItsLimits()
        {
            // The data is a select over the generated tmp_ table, and the limits are compared
            // through #sumcount.
            Reply reply = Ok(null, "report.define.stock.whidupreport.get", "--query");
            Assert.StartsWith("select * from tmp_", reply.Data);
            Assert.Contains("#sumcount", reply.Sql(0));
        }

        [Fact]
        public void StockyqReportListsOverdueStockBySku()
        {
            // The entry dates bound the range. This summary kind lists clothingid and sizeid, and
            // the other date pair is bound too.
            Reply reply = Ok(null, "report.zaltenix.stockyqreport.get", "--query", "filter_dtype=按店铺+款号汇总", "filter_rkbegdate=2026-01-01", "filter_rkenddate=2026-01-31", "filter_dbbegdate=2026-02-01", "filter_dbenddate=2026-02-28");
            Assert.Contains("between @filter_rkbegdate AND @filter_rkenddate", reply.Sql(0));
            Assert.Equal("2026-02-28", (string)reply.Parameters(0)["filter_dbenddate"]);
            var fields = JArray.Parse(Message(reply)).Select(f => (string)f["FieldName"]).ToList();
            Assert.Contains("clothingid", fields);
            Assert.Contains("sizeid", fields);
            // The depot+style summary lists no colorid.
            Assert.DoesNotContain("colorid", JArray.Parse(Message(Ok(null, "report.zaltenix.stockyqreport.get", "--query", "filter_dtype=按店铺+款式汇总"))).Select(f => (string)f["FieldName"]));
        }

        [Fact]
        public void StoreSalesCompareTitlesTheTwoYears()
        {
            // The store comparison answers with Tag 88. It binds the sent dates as
            // filer_date_first and filer_date_end_last, and matches st_type against the search
            // text.
            Reply reply = Ok(null, "repot.evrirex.StoreSalesreport.get", "filer_date=2025-03-01", "filer_date_end=2025-03-31", "filter_search_text=T");
            Assert.Equal(88, (int)reply.Result["Tag"]);
            Assert.Equal("2025-03-01", (string)reply.Parameters(0)["filer_date_first"]);
            Assert.Equal("2025-03-31", (string)reply.Parameters(0)["filer_date_end_last"]);
            Assert.Contains("declare @begin datetime =@filer_date_first", reply.Sql(0));
            Assert.Contains("a.st_type  like '%'+@filter_search_text+'%'", reply.Sql(0));
            // The field groups are titled with the chosen year and the one after it: 2025 and 2026
            // for dates in 2025.
            var titles = JArray.Parse(Message(reply)).Select(f => (string)f["GroupTitle"]).Distinct().ToList();
            Assert.Contains("2025", titles);
            Assert.Contains("2026", titles);
            Assert.Contains("xhv", JArray.Parse(Message(reply)).Select(f => (string)f["FieldName"]));
        }

        [Fact]
        public void StoreSalesCompareCountsOneYearAndAllStock()
        {
            // Each period runs 12 months from its own start. @begin 2025-03-01 gives 2026-03-01
            // minus 3 ms, 2026-02-28 23:59:59.997.
            string sql = Ok(null, "repot.evrirex.StoreSalesreport.get", "filer_date=2025-03-01", "filer_date_end=2026-03-01").Sql(0);
            Assert.Contains("@filer_datebegin datetime =DATEADD(ms,-3,DATEADD(mm,12,@begin))", sql);
            Assert.Contains("@filer_dateend datetime =DATEADD(ms,-3,DATEADD(mm,12,@end))", sql);
            // Stock counts both kinds of stock, ck18 and mk18, summed per row.
            Assert.Contains("sum(isnull(ck18_num,0)+isnull(mk18_num,0)) sumnums18", sql);
        }

        // ---- styles ----

        [Fact]
        public void StyleDelPowerDeletesTheChosenStyles()
        {
            // The chosen ids are written into the SQL as quoted literals, with single quotes
            // doubled, so "1'2" becomes '1''2'. All the deletes run in one statement between BEGIN
            // and COMMIT.
            Reply reply = Ok(null, "report.zaltenix.style.data.del", "data=[{\"id\":\"11\"},{\"id\":\"1'2\"}]");
            Assert.Equal("BEGIN TRANSACTION", reply.Sql(0));
            Assert.Contains("DELETE FROM b_style WHERE id = '11';", reply.Sql(1));
            Assert.Contains("DELETE FROM b_style WHERE id = '1''2';", reply.Sql(1));
            Assert.Equal("COMMIT TRANSACTION", reply.Sql(2));
            Assert.Contains("b_style", Ok(null, "report.zaltenix.getstyle.data.get").Sql(0));
        }

        [Fact]
        public void StyleMessageNeedsThePowerExtension()
        {
            // Without a plat_user_powerext row for the user, the job stops after its power check:
            // one statement and no data.
            Reply denied = Ok(null, "business.style.historyjh.get", "id=S1");
            Assert.Single(denied.Statements);
            Assert.Null(denied.Data);
            // With the power extension, the supplier rows come back, and the style id is bound in
            // the second statement.
            Reply shown = Ok(new { plat_user_powerext = new[] { new { user_id = 1 } }, u_indepot = new[] { new { supplierid = "SUP" } } }, "business.style.historyjh.get", "id=S1");
            Assert.Equal("SUP", (string)shown.DataJson[0]["supplierid"]);
            Assert.Equal("S1", (string)shown.Parameters(1)["id"]);
        }

        [Fact]
        public void StyleSearChFindsTheBoxesOfStyles()
        {
            // Without --query the register job answers with a report_query marker of "Query"
            // instead of running.
            Reply register = Ok(null, "report.zaltenix.StyleSeachAll.data.get");
            Assert.Equal("Query", (string)register.DataJson["report_query"]);
            Reply reply = Ok(null, "report.zaltenix.StyleSeachAll.data.get", "--query");
            // With --query the data selects from the tmp_ table the first statement fills, taken
            // from style boxes and their lines.
            Assert.Equal("select * from " + System.Text.RegularExpressions.Regex.Match(reply.Sql(0), @"into (tmp_\w+)").Groups[1].Value, reply.Data);
            Assert.Contains("from u_stylebox a inner join u_styleboxsub b", reply.Sql(0));
        }

        [Fact]
        public void StyleWhidWaterlineMarksStockAgainstLimits()
        {
            var rows = new JObject
            {
                ["view_user_style"] = JArray.FromObject(new[] { new { styleid = "S1" } }),
                ["#main"] = JArray.FromObject(new[] { new { styleid = "S1", states = "超出" } }),
                ["#size"] = JArray.FromObject(new[] { new { sizeid = "M" } }),
            };
            // The #main rows come back as data, and the #size rows as the message; the lines stay
            // in session tables, not ##sub.
            Reply reply = Ok(rows, "report.define.stylewhidwaterline.query", "id=2");
            Assert.Equal("超出", (string)reply.DataJson[0]["states"]);
            Assert.Equal("M", (string)JArray.Parse(Message(reply))[0]["sizeid"]);
            Assert.DoesNotContain("##sub", reply.Sql(1));
            // With no rows the size message is an empty array.
            Assert.Equal("[]", Message(Ok(null, "report.define.stylewhidwaterline.query", "id=2")));
        }
        [Fact]
        public void StyleLabelTempSavesLabelsAndQuantities()
        {
            // The label name sent in fieldName is looked up in b_style_tmlabelset to find its
            // column, f_brand. With no label row for the style, the third statement inserts one.
            Reply add = Ok(new { b_style_tmlabelset = new[] { new { fieldname = "f_brand" } } }, "report.zaltenix.gettempsub.data.edit", "style_id=44", "fieldName=品牌", "value=V");
            Assert.Equal("品牌", (string)add.Parameters(0)["fieldlabel"]);
            Assert.Contains("insert into b_style_tmlabel (style_id,[f_brand],cr_name,cr_date)", add.Sql(2));
            // With a label row for style 44 already present, the value is updated in that column
            // instead.
            Reply edit = Ok(new { b_style_tmlabelset = new[] { new { fieldname = "f_brand" } }, b_style_tmlabel = new[] { new { style_id = "44" } } }, "report.zaltenix.gettempsub.data.edit", "style_id=44", "fieldName=品牌", "value=V");
            Assert.StartsWith("update b_style_tmlabel set [f_brand]=@value", edit.Sql(2));

            // The row type "行" saves one line per clothing item of the style and colour, taken
            // from the supplied b_clothing rows C1 and C2.
            Reply row = Ok(new { b_clothing = new[] { new { clothing_id = "C1", nums = "2" }, new { clothing_id = "C2", nums = "2" } } }, "business.prnstylelab.sub.linshi.save",
                "style_id=44", "color_id=55", "sizeid=M", "nums=2", "code=P9", "type=行");
            Assert.Contains("WHERE style_id=@style_id AND color_id=@color_id)", row.Sql(2));
            Assert.Equal(new[] { "C1", "C2" }, row.Statements.Where(st => ((string)st["Sql"]).StartsWith("insert into u_prnstylelabsub")).Select(st => (string)st["Parameters"]["clothing_id"]));
            // Without an id the save is refused.
            Assert.Equal("id不能为空！", Host.Run("business.prnstylelab.sub.linshi.save", "type=行").Error);

            // Copying a template writes each field's content into the SQL as a quoted literal with
            // quotes doubled, so "it's" becomes 'it''s'. The style id is bound.
            Reply copy = Ok(new { c_stylelabel_tempsub = new[] { new { fieldname = "f1", content = "it's" } } }, "report.zaltenix.gettempsub.data.get", "id=44", "add=1", "code=T1");
            Assert.Contains("insert into b_style_tmlabel(style_id,[f1])", copy.Sql(2));
            Assert.Contains("select @style_id,'it''s'", copy.Sql(2));
            Assert.Equal("44", (string)copy.Parameters(2)["style_id"]);

            // Deleting with a tempid limits the delete to that template. states=all leaves the
            // tempid condition out.
            Assert.Contains("and tempid=@tempid", Ok(null, "report.zaltenix.gettempsub.data.del", "code=T1", "tempid=3").Sql(0));
            Assert.DoesNotContain("tempid", Ok(null, "report.zaltenix.gettempsub.data.del", "code=T1", "states=all").Sql(0));
            // type=sub calls the stored procedure with its four bound arguments.
            Assert.Equal("[c_proc_stylabeltempsub] @code,@tempid,@fieldName,@value", Ok(null, "report.zaltenix.gettemp.data.add", "type=sub", "code=7", "tempid=3", "fieldName=f", "value=v").Sql(0));
        }

        [Fact]
        public void StyleLabelTempSizeRowKeepsItsTemplate()
        {
            // The new size row is inserted with the tempid bound as "3", so it stays under its
            // template.
            Reply reply = Ok(new { c_stylelabel_tempsize = new[] { new { id = "TS1" } } }, "report.zaltenix.labelsize.datasub.edit", "code=T1", "tempid=3", "fieldName=s1", "value=M");
            Assert.Contains("insert into c_stylelabel_tempsizesub(id,code,tempid,[s1]) values(@newid,@code,@tempid,@value)", reply.Sql(1));
            Assert.Equal("3", (string)reply.Parameters(1)["tempid"]);
        }

        // ---- deposits, scans, suppliers ----

        [Fact]
        public void SubscriptionSearchesDepositFlows()
        {
            // The search text matches the mobile number with wildcards and is bound as a
            // parameter.
            Reply reply = Ok(null, "report.define.subscription.query", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31", "filter_search_text=AB");
            Assert.Contains("st_mobile like  '%'+@filter_search_text+'%'", reply.Sql(0));
            Assert.Equal("AB", (string)reply.Parameters(0)["filter_search_text"]);
        }

        [Fact]
        public void SubscriptionKeepsTheBillDateOfAUse()
        {
            Reply reply = Ok(null, "report.define.subscription.query", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31");
            // A deposit use keeps its own bill date, and the creation date is used only when
            // bill_date is null.
            Assert.Contains("case when bill_date is not null then bill_date else b.cr_date end bill_date", reply.Sql(0));
        }

        [Fact]
        public void SummaryScanChoosesColumnsBySummary()
        {
            // The data is numbered by plantc over the tmp_ table, and the end date is bound as
            // enddate.
            Reply reply = Ok(null, "report.define.sunmmaryscan.get", "--query", "filter_dtype=按扫描人汇总", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31");
            Assert.StartsWith("select ROW_number()over(order by plantc) xuhao,* from tmp_", reply.Data);
            Assert.Equal("2026-01-31", (string)reply.Parameters(0)["enddate"]);
            // The scanner summary and the bill-number summary return different field lists.
            Assert.NotEqual(Message(reply), Message(Ok(null, "report.define.sunmmaryscan.get", "--query", "filter_dtype=按单据号汇总")));
        }

        [Fact]
        public void SupperCheckConfirmsTheChosenBills()
        {
            // The chosen bill ids are written into an IN list as quoted literals. The default user
            // name is bound as sure_name, and the supplier id is bound in the second statement.
            // MessageInfo "1" reports the confirmation.
            Reply reply = Ok(null, "report.evrirex.suppercheck.suredzcheck", "data=[{\"bill_id\":\"B1\"},{\"bill_id\":\"B2\"}]", "filter_supplier_id=8", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31");
            Assert.Contains("WHERE a.bill_id IN ('B1','B2')", reply.Sql(0));
            Assert.Equal("管理员", (string)reply.Parameters(0)["sure_name"]);
            Assert.Equal("8", (string)reply.Parameters(1)["filter_supplier_id"]);
            Assert.Equal("1", Message(reply));

            // With formtype=1 the bill is read by i.id and the supplier id is bound as
            // supplier_id. With formtype=0 only the id is bound.
            Reply bill = Ok(new { u_indepot = new[] { new { code = "I1" } } }, "report.define.supplierbill.sub.getparms", "id=5", "formtype=1", "filter_supplier_id=8");
            Assert.Contains("AND i.id=@id", bill.Sql(0));
            Assert.Equal("8", (string)bill.Parameters(0)["supplier_id"]);
            Assert.Equal("5", (string)Ok(null, "report.define.supplierbill.sub.getparms", "id=5", "formtype=0").Parameters(0)["id"]);
            // getweeknoe runs no statement.
            Assert.Empty(Ok(null, "report.evrirex.suppercheck.getweeknoe").Statements);
            Assert.Contains("@filter_supplier_id", Ok(null, "report.evrirex.suppercheck.supperdetail", "filter_supplier_id=8").Sql(0));
            Assert.Contains("@filter_begdate", Ok(null, "report.evrirex.suppercheck.suppercount", "filter_begdate=2026-01-01").Sql(0));
        }

        [Fact]
        public void SupperCheckConfirmsAVoucherWithTwoSummaryTextsOnce()
        {
            // #main has a row per voucher and summary text; the MERGE takes one per bill, so the bill gets one reconciliation row
            string sql = Ok(null, "report.evrirex.suppercheck.suredzcheck", "data=[{\"bill_id\":\"V1\"}]", "filter_supplier_id=8", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31").Sql(0);
            Assert.Matches(@"USING \(\s+SELECT DISTINCT a\.bill_id, a\.d_type, a\.supplier_id\s+FROM #main AS a", sql);
        }

        [Fact]
        public void SupperCheckBillSizesKeepToTheSession()
        {
            // a global ##sub is shared by every session, so two users opening bills at once collide
            Assert.DoesNotContain("##sub", Ok(null, "report.define.supplierbill.sub.getparms", "id=5", "formtype=1", "filter_supplier_id=8").Sql(0));
        }

        [Fact]
        public void SupperlierBalanceSearchesSuppliers()
        {
            // The search text is bound and the SQL refers to it by name.
            Reply reply = Ok(null, "business.supplierbalance.item.searchall", "filter_search_text=SUP");
            Assert.Equal("SUP", (string)reply.Parameters(0)["filter_search_text"]);
            Assert.Contains("@filter_search_text", reply.Sql(0));
        }

        [Fact]
        public void SupperlierBalanceJoinsEachCertificateToItsOwnLines()
        {
            string sql = Ok(null, "business.supplierbalance.item.searchall").Sql(0);
            // Supplier certificates are joined to their own lines through b.code = a.id.
            Assert.Matches(@"FROM dbo\.view_u_certsup a,dbo\.view_u_certsub b\s+where a\.id = b\.code", sql);
        }

        // ---- labels, tracking, receipts against plans ----

        [Fact]
        public void TmLabelPagesDocumentsAndPivotsTheirSizes()
        {
            // UserId 7 comes back as Tag. pageindex=2 gives page_begin 21, 20 rows a page. The
            // search text is bound.
            Reply page = Ok(null, "business.tmlabel.form.yhcdata.get", "user.UserId=7", "pageindex=2", "filter_type=1", "filter_d_type=1", "filter_states=1",
                "filter_begdate=2026-01-01", "filter_enddate=2026-02-01", "filter_search_text=ab");
            Assert.Equal(7, (int)page.Result["Tag"]);
            Assert.Equal(21, (int)page.Parameters(0)["page_begin"]);
            Assert.Equal("ab", (string)page.Parameters(0)["filter_search_text"]);

            // states=1 with the two-dimensional layout reads plan lines. The sizes found come back
            // in MessageInfo.
            Reply two = Ok(new { u_plansub = new[] { new { sizeid = "M" } } }, "business.produce.sub.data.get", "states=1", "type=二维", "id=5");
            Assert.Equal("5", (string)two.Parameters(0)["id"]);
            Assert.Contains("FROM u_plansub a", two.Sql(0));
            Assert.Contains("\"M\"", Message(two));
            // states=6 reads stock-take lines and keeps those with nonzero k_num. The last
            // statement reads #billsub.
            Reply stocktake = Ok(null, "business.produce.sub.data.get", "states=6", "type=一维", "id=5");
            Assert.Contains("FROM u_inventorysub a", stocktake.Sql(0));
            Assert.Contains("a.k_num<>0", stocktake.Sql(1));
            Assert.Contains("#billsub", stocktake.Sql(stocktake.Statements.Length - 1));
        }

        [Fact]
        public void TrackingNumbersReadsLabelsAndTheBill()
        {
            // The bill comes from view_stock_bill and its label codes from tm_formlist. The labels
            // come back as data, and the bill as the message.
            var rows = new { view_stock_bill = new[] { new { id = "1", code = "B1", setdepot_id = "D1" } }, tm_formlist = new[] { new { clothingid = "C1", tmid = "T1" } } };
            Reply reply = Ok(rows, "business.trackingnumbers.item.searchall", "code=B1");
            Assert.Equal("T1", (string)reply.DataJson[0]["tmid"]);
            Assert.Equal("B1", (string)JArray.Parse(Message(reply))[0]["code"]);
            Assert.Contains("from CloudLabel.dbo.tm_formlist a", reply.Sql(0));
            Assert.Equal("B1", (string)reply.Parameters(0)["code"]);
        }

        [Fact]
        public void FormCheckIndepotListsOverReceivedItems()
        {
            // n=2 in the "tmp_*" row means there are differences to list. The third statement then
            // deletes the rows whose difference is not negative, leaving only over-received items,
            // and the fifth binds the receipt id.
            Reply over = Ok(new JObject { ["tmp_*"] = JArray.FromObject(new[] { new { n = 2 } }), ["u_indepot"] = JArray.FromObject(new[] { new { code = "IN9" } }) }, "report.evrirex.checkindepot.Detail", "id=5");
            Assert.Equal("IN9", Message(over));
            string table = System.Text.RegularExpressions.Regex.Match(over.Sql(0), @"INTO (tmp_\w+)").Groups[1].Value;
            Assert.Equal("delete from " + table + " where isnull(cy_nums,0) >= 0", over.Sql(2));
            Assert.Equal("5", (string)over.Parameters(4)["id"]);
            // With no differences the job stops after two statements.
            Assert.Equal(2, Ok(null, "report.evrirex.checkindepot.Detail", "id=5").Statements.Length);
            // The plan version compares against planned schedule lines, and the plan code comes
            // back as the message.
            Reply plan = Ok(new JObject { ["tmp_*"] = JArray.FromObject(new[] { new { n = 1 } }), ["u_indepotplan"] = JArray.FromObject(new[] { new { code = "IP9" } }) }, "report.evrirex.checkindepotplan.Detail", "id=5");
            Assert.Equal("IP9", Message(plan));
            Assert.Contains("FROM u_plansked a,dbo.u_planskedsub b", plan.Sql(0));
        }

        [Fact]
        public void IndepotCopyTmidHandsOnTheRepeatedCodes()
        {
            // The job answers with Tag 9996. It clears the label rows of codes 5 and 6, bound as
            // "5,6", copies into a work table, and returns that table's name in DataJson["data"].
            Reply reply = Ok(new { tm_formlist = new[] { new { tmid = "T1" } } }, "report.zaltenix.indepotcopytmid.data.get", "id=9", "data=[{\"id\":\"5\"},{\"id\":\"6\"}]", "filter_refnums=true");
            Assert.Equal(9996, (int)reply.Result["Tag"]);
            Assert.StartsWith("delete from  CloudLabel.dbo.tm_formlist", reply.Sql(0).Trim());
            Assert.Equal("5,6", (string)reply.Parameters(0)["codes"]);
            string table = (string)reply.DataJson["data"];
            Assert.Contains("into [" + table + "]", reply.Sql(1));

            // A later call reads the returned table back by name.
            Reply repeated = Ok(new JObject { ["tmp_*"] = JArray.FromObject(new[] { new { tmid = "T1" } }) }, "report.zaltenix.indepotcopytmid.data.getting", "data=" + table);
            Assert.Equal("select *from " + table, repeated.Sql(0));
            Assert.Equal("T1", (string)repeated.DataJson[0]["tmid"]);
            // A table name with a semicolon and spaces runs no statement.
            Assert.Empty(Ok(null, "report.zaltenix.indepotcopytmid.data.getting", "data=x;drop table y").Statements);
        }

        [Fact]
        public void IndepotWhidCompositeBindsItsDates()
        {
            // Both dates are bound under the filer_ names the SQL uses.
            Reply reply = Ok(null, "report.zaltenix.indepotwhidcomposite.get", "filer_date=2026-01-01", "filer_date_end=2026-01-31");
            Assert.Contains("a.sure_date between  @filer_date and @filer_date_end", reply.Sql(0));
            Assert.Equal("2026-01-01", (string)reply.Parameters(0)["filer_date"]);
            Assert.Equal("2026-01-31", (string)reply.Parameters(0)["filer_date_end"]);
        }

        [Fact]
        public void MakeindepotImageLinksTheStyleImages()
        {
            // the builder's script reads the supplier power view first
            Reply reply = Ok(new { view_user_supplier = new[] { new { make_code = "M1", img_url = "m.jpg" } } }, "report.define.makeindepot.image", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31");
            // The image file name from the supplier view becomes a full download path.
            Assert.Equal("http://localhost:8080/UploadFiles/styleimage/m.jpg", (string)reply.DataJson[0]["image_url"]);
            Assert.Equal("2026-01-31", (string)reply.Parameters(0)["filter_enddate"]);
        }

        // ---- VIP reports and point exchange ----

        [Fact]
        public void VipAccountPMRanksTheTopCustomers()
        {
            // filter_present=false leaves out members whose state is -1. filter_salepm=5 keeps the
            // top five by purchase count.
            Reply reply = Ok(null, "report.evrirex.vipaccount.select", "--query", "filter_present=false", "filter_group=false", "filter_salepm=5", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31");
            Assert.Contains("and isnull(b.states,0)<>-1", reply.Sql(0));
            Assert.Contains("select top 5 ROW_NUMBER()over(order by b_nums desc)xuhao", reply.Sql(0));
            Assert.Equal("2026-01-01", (string)reply.Parameters(0)["filter_begdate"]);
            // With filter_present=true that state condition is not added.
            Assert.DoesNotContain("and isnull(b.states,0)<>-1", Ok(null, "report.evrirex.vipaccount.select", "--query", "filter_present=true", "filter_group=true").Sql(0));
        }

        [Fact]
        public void VipAccountPMKeepsTheMostFrequentCustomers()
        {
            // top N takes the N highest purchase counts, with or without the per-depot numbering
            foreach (string group in new[] { "false", "true" })
                Assert.Matches(@"#Vip b on a\.vipuser_id=b\.id\s*order by b_nums desc", Ok(null, "report.evrirex.vipaccount.select", "--query", "filter_present=true", "filter_group=" + group, "filter_salepm=5").Sql(0));
        }

        [Fact]
        public void VipCardmoneyReportsBalances()
        {
            // The card number search wraps filter_text in wildcards. The summary sets a
            // MessageInfo, and the detail leaves it null.
            Reply reply = Ok(new { vip_cardmoney = new[] { new { vipcode = "V1" } } }, "report.evrirex.vipbalance.select", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31", "filter_text=V");
            Assert.Contains("AND a.vipcode like '%'+@filter_text+'%'", reply.Sql(0));
            Assert.Equal("V", (string)reply.Parameters(0)["filter_text"]);
            Assert.NotNull(Message(reply));
            Reply sub = Ok(null, "report.evrirex.vipbalance.sub", "vipuserid=9", "depotid=4", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31");
            Assert.Equal("9", (string)sub.Parameters(0)["vipuserid"]);
            Assert.Null(Message(sub));
        }

        [Fact]
        public void VipCentumTjPostsAnAuditedPlan()
        {
            // Posting needs an approved (chk_sure 1) and unposted (sure 0) plan. It merges into
            // s_followcentum, then updates the plan with sure 2.
            Reply reply = Ok(new { u_vipcentumtj = new[] { new { id = "5", chk_sure = 1, sure = 0 } } }, "business.viptumtj.task.tjnum.sure", "id=5");
            Assert.StartsWith("MERGE INTO s_followcentum AS aa", reply.Sql(2));
            Assert.Equal("UPDATE u_vipcentumtj SET sure=@sure,chk=@chk,sureid=@sureid,surename=@surename,own=@own,suredate=@suredate WHERE id=@where_id", reply.Sql(3));
            Assert.Equal(2, (int)reply.Parameters(3)["sure"]);
            Assert.Equal("5", (string)reply.Parameters(3)["where_id"]);
            // An unapproved plan, an already posted one (sure 2) and a missing one are each
            // refused with their own text.
            Assert.Equal("单据未审核！", Host.Run(new { u_vipcentumtj = new[] { new { id = "5", chk_sure = 0, sure = 0 } } }, "business.viptumtj.task.tjnum.sure", "id=5").Error);
            Assert.Equal("单据已登帐！", Host.Run(new { u_vipcentumtj = new[] { new { id = "5", chk_sure = 1, sure = 2 } } }, "business.viptumtj.task.tjnum.sure", "id=5").Error);
            Assert.Equal("单据不存在！", Host.Run("business.viptumtj.task.tjnum.sure", "id=5").Error);
        }

        [Fact]
        public void VipPointexChangeExchangesPointsForAGoods()
        {
            // The member has 100 points and card type VT, and view_skfs supplies the payment name.
            var vip = new { vip_user = new[] { new { id = "9", centum = 100, viptype_id = "VT" } }, view_skfs = new[] { new { name = "现金" } } };
            // Exchanging 30 points for item 33 writes a retail head for the user's depot, a sale
            // line for the item, and a vip_centum row of -30. It ends with a commit.
            Reply reply = Ok(vip, "business.vipjfchange.yhcstyle.centum.set", "vipuser_id=9", "centum=30", "clothing_id=33", "type=2001", "s_price=0", "user.Depot_Id=D1");
            var insertRetail = reply.Statements.First(st => ((string)st["Sql"]).StartsWith("INSERT INTO u_retail "));
            Assert.Equal("D1", (string)insertRetail["Parameters"]["depot_id"]);
            Assert.Equal(-30m, (decimal)reply.Statements.First(st => ((string)st["Sql"]).StartsWith("INSERT INTO vip_centum"))["Parameters"]["centum"]);
            Assert.Contains(reply.Statements, st => ((string)st["Sql"]).StartsWith("INSERT INTO u_retailsub") && (string)st["Parameters"]["clothing_id"] == "33");
            Assert.Equal("COMMIT TRANSACTION", reply.Sql(reply.Statements.Length - 1));

            // A nonzero s_price also records a payment, named from view_skfs.
            Reply extra = Ok(vip, "business.vipjfchange.yhcstyle.centum.set", "vipuser_id=9", "centum=30", "clothing_id=33", "type=2001", "s_price=5");
            Assert.Contains(extra.Statements, st => ((string)st["Sql"]).StartsWith("INSERT INTO u_retail "));
            Assert.Equal("现金", (string)extra.Statements.Last(st => ((string)st["Sql"]).StartsWith("INSERT INTO u_retailskfs"))["Parameters"]["skfs_name"]);

            // Asking for 300 points against a balance of 100 is refused, and so is a negative
            // amount.
            Assert.Equal("会员积分小于允许兑换积分，不允许此操作！", Host.Run(vip, "business.vipjfchange.yhcstyle.centum.set", "vipuser_id=9", "centum=300", "s_price=0").Error);
            Assert.Equal("兑换积分不能小于0，不允许此操作！", Host.Run(vip, "business.vipjfchange.yhcstyle.centum.set", "vipuser_id=9", "centum=-1", "s_price=0").Error);
            // The check refuses a member it cannot find, and accepts an amount equal to the
            // balance.
            Assert.Equal("会员不存在，不允许此操作！", Host.Run("business.vipjfchange.yhcstyle.centum.judge", "vipuser_id=9", "centum=1").Error);
            Ok(vip, "business.vipjfchange.yhcstyle.centum.judge", "vipuser_id=9", "centum=100");
        }

        [Fact]
        public void VipPointexChangeBuildsAnOrder()
        {
            // vipuser_id=0 is stored as null. The new order id comes back in MessageInfo and is
            // the id inserted. A delete by that id runs first.
            Reply order = Ok(null, "business.yhcorder.item.add", "vipuser_id=0", "selltype=订货单", "viptype_id=VT", "spsums=8");
            string id = Message(order);
            Assert.Equal("DELETE FROM u_order WHERE id=@id", order.Sql(0));
            var insert = order.Statements.Last();
            Assert.StartsWith("INSERT INTO u_order ", (string)insert["Sql"]);
            Assert.Equal(id, (string)insert["Parameters"]["id"]);
            Assert.Equal(JValue.CreateNull(), insert["Parameters"]["vipuser_id"]);

            // s_price 5 becomes the line price, and the style id comes from the clothing row. The
            // fifth statement adds the staff share.
            Reply sub = Ok(new { b_clothing = new[] { new { clothing_id = "33", style_id = "44", x_price = 10 } } }, "business.viporder.sub.save", "code=O1", "s_price=5", "clothing_id=33");
            Assert.Equal(5.0, (double)sub.Parameters(0)["price"]);
            Assert.Equal("44", (string)sub.Parameters(3)["style_id"]);
            Assert.Contains("INSERT INTO u_orderemp(id,code,emp_id,sums)", sub.Sql(4));
            // Saving a line without an order code is refused.
            Assert.Equal("销售单号不能为空！", Host.Run("business.viporder.sub.save", "s_price=5").Error);

            // The staff names are joined by commas into Data, and 10 is split between three staff.
            // Each of the first two gets 3.33 and the last gets the remainder, 10 - 6.66 = 3.34,
            // so the shares add up to the total.
            Reply staff = Ok(null, "business.order.yhcemployee.add", "code=O1", "spsums=10", "data=[{\"id\":\"E1\",\"value\":\"甲\"},{\"id\":\"E2\",\"value\":\"乙\"},{\"id\":\"E3\",\"value\":\"丙\"}]");
            Assert.Equal("甲,乙,丙", staff.Data);
            var fees = staff.Statements.Where(st => ((string)st["Sql"]).StartsWith("INSERT INTO u_orderemp")).ToList();
            Assert.Equal(new[] { 3.33m, 3.33m, 3.34m }, fees.Select(st => (decimal)st["Parameters"]["fee"]));
            Assert.All(fees, st => Assert.Equal("O1", (string)st["Parameters"]["code"]));
            Assert.Equal("DELETE FROM u_order WHERE code=@code", Ok(null, "business.yhcorder.item.delete", "code=O1").Sql(0));
        }

        [Fact]
        public void VipPointexChangeLooksUpMembersStaffAndPayments()
        {
            // The member lookup binds the search text. The member's card type VT and the user's
            // depot are bound in the third statement, which matches styles by styleid.
            Reply member = Ok(new { vip_user = new[] { new { id = "9", viptype_id = "VT" } } }, "report.evrirex.vippointchange.vipmessage", "vipmessage=138", "styleid=S1", "user.Depot_Id=D1");
            Assert.Equal("138", (string)member.Parameters(0)["vipmessage"]);
            Assert.Equal("VT", (string)member.Parameters(2)["vipid"]);
            Assert.Equal("D1", (string)member.Parameters(2)["depotid"]);
            Assert.Contains("aa.styleid like '%'+@styleid+'%'", member.Sql(2));

            // The first staff list, #one, comes back as data and the second, #others, as the
            // message.
            Reply staff = Ok(new JObject { ["#one"] = JArray.FromObject(new[] { new { name = "A" } }), ["#others"] = JArray.FromObject(new[] { new { name = "B" } }) }, "report.evrirex.searchallassissant.like", "code=1", "user.Depot_Id=D1");
            Assert.Equal("A", (string)staff.DataJson[0]["name"]);
            Assert.Equal("B", (string)JArray.Parse(Message(staff))[0]["name"]);
            // The payment and staff lookups each bind their single argument under the name their
            // SQL uses: money, orderid, depotid and clothing_id.
            Assert.Equal("1", (string)Ok(null, "report.evrirex.searchalltype.collecttype", "money=1").Parameters(0)["money"]);
            Assert.Equal("1", (string)Ok(null, "report.evrirex.searchalltype.collecttypeback", "money=1").Parameters(0)["money"]);
            Assert.Equal("C1", (string)Ok(null, "business.vipjfchange.yhcstyle.centum.collecttype", "code=C1").Parameters(0)["orderid"]);
            Assert.Equal("D1", (string)Ok(null, "report.evrirex.searchallassissant.select", "user.Depot_Id=D1").Parameters(0)["depotid"]);
            Assert.Equal("33", (string)Ok(null, "business.viporder.style.select", "clothing_id=33").Parameters(0)["clothing_id"]);
        }
    }
}
