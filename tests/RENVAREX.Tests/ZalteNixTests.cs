using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RENVAREX.Tests
{
    /// <summary>The ZalteNix jobs (parts 005 and 016), each run through the host's dispatch.</summary>
    public class ZalteNixTests
    {
        static Reply Ok(object rows, params string[] args)
        {
            Reply reply = Host.Run(rows, args);
            Assert.True(reply.Exit == 0, reply.Error);
            return reply;
        }

        static string Message(Reply reply) { return (string)reply.Result["MessageInfo"]; }

        // ---- receipt summaries: same-area, shipment, return and cross-area transfers ----

        [Fact]
        public void AllocateThegoodsFiltersReceiptsAndReadsLines()
        {
            Reply main = Ok(new { u_move = new[] { new { id = 1, code = "M1" } } }, "business.allocatethegoods.item.searchall",
                "filter_states=check", "filter_datetype=按收货日期查询", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31", "filter_cr_user=True", "filter_search_text=XS");
            Assert.Equal("M1", (string)main.DataJson[0]["code"]);
            Assert.Contains("a.get_sure = 1", main.Sql(0));
            Assert.Contains("a.getsure_date between @begdate AND @enddate", main.Sql(0));
            Assert.Contains("a.cr_name = @username", main.Sql(0));
            Assert.DoesNotContain("##power@", main.Sql(0));
            Assert.Equal("2026-01-31", (string)main.Parameters(0)["enddate"]);
            Assert.Equal("XS", (string)main.Parameters(0)["filter_search_text"]);

            Reply sub = Ok(null, "business.allocatethegoods.item.detail", "id=42");
            Assert.Contains("FROM dbo.u_movesub a", sub.Sql(0));
            Assert.Equal("42", (string)sub.Parameters(0)["id"]);

            Assert.Equal("price", Message(Ok(null, "business.allocatethegoods.item.power", "user.byViewcost=false")));
            Assert.Equal("cbmoney", Message(Ok(null, "business.allocatethegoods.item.power", "user.byViewpirce=false")));
        }

        [Fact]
        public void DeliverTheGoodsSearchesShipmentsByText()
        {
            Reply main = Ok(null, "report.evrirex.deliverThegoods.searchall", "filter_states=Uncheck", "filter_datetype=按发货日期查询",
                "filter_begdate=2026-02-01", "filter_enddate=2026-02-28", "filter_cr_user=False", "filter_search_text=S9");
            Assert.Contains("get_sure = 0", main.Sql(0));
            Assert.Contains("a.sure_date between @begdate AND @enddate", main.Sql(0));
            Assert.DoesNotContain("a.cr_name = @username", main.Sql(0));
            Assert.Equal("S9", (string)main.Parameters(0)["filter_search_text"]);
            Assert.Equal("2026-02-01", (string)main.Parameters(0)["begdate"]);

            Reply sub = Ok(null, "business.deliverThegoods.item.detail", "id=7");
            Assert.Contains("from dbo.u_sellsub a", sub.Sql(0));
            Assert.Equal("all", Message(Ok(null, "business.deliverThegoods.item.power")));
        }

        [Fact]
        public void OutindentGoodsFiltersReturnsByReturnDate()
        {
            Reply main = Ok(null, "business.outindentgoods.item.searchall", "filter_states=Uncheck", "filter_datetype=按退货日期查询",
                "filter_begdate=2026-03-01", "filter_enddate=2026-03-31", "filter_cr_user=True");
            Assert.Contains("sure<1", main.Sql(0));
            Assert.Contains("a.set_date between @begdate AND @enddate", main.Sql(0));
            Assert.Contains("ORDER BY set_date DESC", main.Sql(0));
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
            Assert.Contains("FROM dbo.u_msellsub a", Ok(null, "business.takeovergoods.item.detail", "id=3").Sql(0));
            Assert.Equal("cbmoney", Message(Ok(null, "business.takeovergoods.item.power", "user.byViewpirce=false", "user.byViewcost=false")));
        }
        // ---- order planning, coupons, transit documents ----

        [Fact]
        public void DocumentsInTransitQueriesTheChosenKinds()
        {
            Reply reply = Ok(null, "report.zaltenix.Documentsintransit.get", "--query", "filter_summary=按单+款式汇总", "filter_usell=true",
                "filter_umove=false", "filter_umsell=false", "filter_uoutindent=true", "filter_style=true", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31");
            Assert.StartsWith("select * from tmp_", reply.Data);
            Assert.Contains("FROM dbo.u_sell a", reply.Sql(0));
            Assert.Contains("FROM dbo.u_outindentset a", reply.Sql(0));
            Assert.DoesNotContain("FROM dbo.u_move a", reply.Sql(0));
            Assert.Equal("2026-01-31", (string)reply.Parameters(0)["enddate"]);
            var fields = JArray.Parse(Message(reply)).Select(f => (string)f["FieldName"]).ToList();
            Assert.Contains("styleid", fields);
            Assert.Contains("st_year", fields);
            Assert.DoesNotContain("colorid", fields);
        }

        [Fact]
        public void ArrangePlanorderReplacesAStyleInTheChosenPlans()
        {
            var rows = new JObject { ["tmp_*"] = JArray.FromObject(new[] { new { id = 5 } }), ["b_style"] = JArray.FromObject(new[] { new { id = "S1" } }) };
            Reply stop = Ok(rows, "business.planorder.subplan.replace", "data=[{\"id\":\"5\"},{\"id\":\"6\"}]", "rep_states=0", "txt_old=A01", "txt_new=A02");
            Assert.False((bool)stop.Result["Success"]);
            Assert.Equal(2, (int)stop.Result["Tag"]);
            Assert.Equal("5','6", (string)stop.Parameters(0)["id"]);
            Assert.DoesNotContain(stop.Statements, s => (string)s["Sql"] == "BEGIN TRANSACTION");

            Reply done = Ok(rows, "business.planorder.subplan.replace", "data=[{\"id\":\"5\"}]", "rep_states=0", "txt_old=A01", "txt_new=A02", "ckbox_screen=1", "rep_price=1");
            Assert.True((bool)done.Result["Success"]);
            Assert.Contains("UPDATE a SET a.style_id = @new_style_id", done.AllSql);
            Assert.Contains("INSERT INTO dbo.u_plansub", done.AllSql);
            Assert.Contains("WHERE dtype = 1", done.AllSql);
            Assert.Equal("COMMIT TRANSACTION", done.Sql(done.Statements.Length - 1));
            var insert = done.Statements.First(s => ((string)s["Sql"]).Contains("INSERT INTO dbo.u_plansub"));
            Assert.Equal("S1", (string)insert["Parameters"]["new_style_id"]);
            // the plans, their lines and the style codes are three work tables
            Assert.Equal(3, System.Text.RegularExpressions.Regex.Matches(done.AllSql, @"tmp_\w{32}").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Value).Distinct().Count());
        }

        [Fact]
        public void ArrangePlanorderDeletesAStyleColour()
        {
            var rows = new JObject { ["tmp_*"] = JArray.FromObject(new[] { new { id = 5 } }), ["b_style"] = JArray.FromObject(new[] { new { id = "S1" } }) };
            Reply reply = Ok(rows, "business.planorder.subplan.del", "data=[{\"id\":\"5\"}]", "rep_states=3", "txt_del=A01,RED", "ckbox_screen=1");
            Assert.Contains("WHERE b.style_id = @del_style_id AND b.color_id = @del_color_id", reply.AllSql);
            Assert.Equal("S1", (string)reply.Statements.First(s => s["Parameters"]["del_style_id"] != null)["Parameters"]["del_style_id"]);
            Assert.Equal("旧值请‘，’分割款式和颜色！", Host.Run(rows, "business.planorder.subplan.del", "data=[{\"id\":\"5\"}]", "rep_states=3", "txt_del=A01", "ckbox_screen=1").Error);
            Assert.Equal("根据删除值查询不到单据,请检查删除值或操作条件", Host.Run("business.planorder.subplan.del", "data=[{\"id\":\"5\"}]", "rep_states=0", "txt_del=A01").Error);
        }

        [Fact]
        public void ArrangePlanorderListsPlansAndDetail()
        {
            Reply plans = Ok(null, "report.zaltenix.arrangerplan.data.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31", "filter_search_text=P");
            Assert.Contains("into #plan from u_plan a", plans.Sql(0));
            Assert.Equal("P", (string)plans.Parameters(0)["filter_search_text"]);
            Reply detail = Ok(null, "report.zaltenix.arrangerplandetail.data.get", "id=9");
            Assert.Equal("9", (string)detail.Parameters(0)["code"]);
            Assert.Equal("[]", Message(detail));
        }

        [Fact]
        public void AutoSetcouponsSavesCardTypeRules()
        {
            Reply insert = Ok(null, "business.autoviptype.item.edit", "id=5", "viptype_id=V1", "viptype_name=金卡", "code=C9", "d_type=4", "ticketid=T1");
            Assert.StartsWith("insert into vip_auto_ticket", insert.Sql(1));
            Assert.Equal("T1", (string)insert.Parameters(1)["ticket_id"]);
            Assert.Equal("V1", (string)insert.Parameters(1)["viptype_id"]);

            var existing = new { vip_auto_ticket = new[] { new { id = "5", states = "1" } } };
            Reply update = Ok(existing, "business.autoviptype.item.edit", "id=5", "viptype_id=V2", "d_type=4", "param_json=PJ");
            Assert.StartsWith("update vip_auto_ticket set viptype_id=@viptype_id", update.Sql(1));
            Assert.Equal("PJ", (string)update.Parameters(1)["param_json"]);

            Reply edit = Ok(existing, "business.autocoupon.item.edit", "id=5", "d_type=2", "ticketid=T7", "code=C9", "param_json=PJ");
            Assert.Contains("ticket_id=@ticket_id, comment=@comment", edit.Sql(1));
            Assert.Equal("T7", (string)edit.Parameters(1)["ticket_id"]);

            Assert.Single(Ok(existing, "business.autocoupons.item.del", "id=5").Statements);
            Reply delete = Ok(new { vip_auto_ticket = new[] { new { id = "5", states = "0" } } }, "business.autocoupons.item.del", "id=5");
            Assert.Equal("delete from vip_auto_ticket where id=@id", delete.Sql(1).Trim());
        }

        [Fact]
        public void AutoSetcouponsIssuesBirthdayCouponsOfTheMonth()
        {
            string month = System.DateTime.Now.ToString("MM");
            var rows = new JObject
            {
                ["vip_auto_ticket"] = JArray.FromObject(new[] { new { ticket_id = "T1", param_json = "{\"" + month + "\"}", viptype_id = "V1, 'V2'" } }),
                ["vip_user"] = JArray.FromObject(new[] { new { id = "U1" }, new { id = "U2" } }),
                ["vip_ticket"] = JArray.FromObject(new[] { new { id = "T1", useday = 30, d_type = 1, usetype = 2, ticket_value = 50, ticktype_id = "K" } }),
            };
            Reply reply = Ok(rows, "business.autosetcoupons.auto.time");
            Assert.Equal("V1,V2", (string)reply.Parameters(1)["ids"]);
            Assert.Equal(int.Parse(month), (int)reply.Parameters(1)["month"]);
            var issued = reply.Statements.Where(s => ((string)s["Sql"]).StartsWith("INSERT INTO vip_ticketsub")).ToList();
            Assert.Equal(new[] { "U1", "U2" }, issued.Select(s => (string)s["Parameters"]["vipuser_id"]));
            Assert.All(issued, s => Assert.Equal("T1", (string)s["Parameters"]["ticket_id"]));

            rows["vip_user"] = JArray.FromObject(new[] { new { id = "U1" } });
            rows["vip_ticket"][0]["useday"] = 0;
            Assert.DoesNotContain(Ok(rows, "business.autosetcoupons.auto.time").Statements, s => ((string)s["Sql"]).StartsWith("INSERT"));
        }
    }
}
