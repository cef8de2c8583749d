using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RENVAREX.Tests
{
    /// <summary>The ExtReport jobs (parts 003 and 010), each run through the host's dispatch. A
    /// builder script starts with its power tables, so the stand-in answers it from the first
    /// power view it names (view_user_depot, view_user_style, ...).</summary>
    public class ExtReportTests
    {
        static Reply Ok(object rows, params string[] args)
        {
            Reply reply = Host.Run(rows, args);
            Assert.True(reply.Exit == 0, reply.Error);
            return reply;
        }

        static string Body(object data) { return "data=" + JsonConvert.SerializeObject(data); }

        static JToken Message(Reply reply) { return JToken.Parse((string)reply.Result["MessageInfo"]); }

        static readonly object January = new { begdate = "2026-01-01", enddate = "2026-01-31" };

        // ---- guide commission schemes: list, read, write and the state steps ----

        [Fact]
        public void AchievementRoyaltyListsAPageOfSchemesByStateDateAndOwner()
        {
            Reply reply = Ok(new { c_ata_achievementroyalty = new[] { new { id = "R1", code = "C1" } } }, "report.fix.achievementroyalty.pagelist",
                Body(new { pageindex = 2, states = "1", datetype = "2", begdate = "2026-01-01", enddate = "2026-01-31", own = true }));
            Assert.Equal("C1", (string)reply.DataJson["rows"][0]["code"]);
            string page = reply.Sql(2);
            Assert.Contains("states = 1 AND chk_sure = 1 AND sure = 0", page);
            Assert.Contains("AND chk_date BETWEEN @begdate AND @enddate", page);
            Assert.Contains("AND cr_user = @userid", page);
            Assert.Equal("R1", (string)reply.Parameters(2)["effectiveid"]);
            Assert.Equal(100001, (int)reply.Parameters(2)["page_begin"]);
        }

        [Fact]
        public void AchievementRoyaltyReadsTheSchemeAndItsTiers()
        {
            Reply reply = Ok(new { c_ata_achievementroyalty = new[] { new { id = "C1", code = "A1" } }, c_ata_achievementroyaltysub = new[] { new { s_name = "t1" } } },
                "report.fix.achievementroyalty.infos", Body(new { id = "C1" }));
            Assert.Equal("A1", (string)reply.DataJson["info"]["code"]);
            Assert.Equal("t1", (string)reply.DataJson["datalist"][0]["s_name"]);
            Assert.Equal("C1", (string)reply.Parameters(1)["code"]);
        }

        [Fact]
        public void AchievementRoyaltyWritesTheSchemeAndReplacesItsTiers()
        {
            Reply add = Ok(null, "report.fix.achievementroyalty.add", Body(new { bill = "B", date = "2026-01-02", comment = "c" }));
            Assert.StartsWith("INSERT INTO c_ata_achievementroyalty ", add.Sql(1));
            Assert.Equal((string)add.DataJson["_id"], (string)add.Parameters(1)["id"]);
            Assert.Equal("B", (string)add.Parameters(1)["_bill"]);

            Reply edit = Ok(null, "report.fix.achievementroyalty.edit",
                Body(new { id = "C1", bill = "B2", datasub = new[] { new { id = "new", s_name = "t" }, new { id = "1234567890123456789", s_name = "u" } } }));
            Assert.Equal("B2", (string)edit.Parameters(0)["_bill"]);
            Assert.Equal("DELETE FROM c_ata_achievementroyaltysub WHERE _pid=@_pid", edit.Sql(1));
            Assert.StartsWith("INSERT INTO c_ata_achievementroyaltysub ", edit.Sql(2));
            Assert.Equal(32, ((string)edit.Parameters(2)["id"]).Length);
            Assert.Equal("1234567890123456789", (string)edit.Parameters(3)["id"]);

            Assert.Equal("C1", (string)Ok(null, "report.fix.achievementroyalty.subedit", Body(new { id = "C1", datasub = new object[0] })).Parameters(0)["_pid"]);
            Assert.Equal("C1", (string)Ok(null, "report.fix.achievementroyalty.del", Body(new { id = "C1" })).Parameters(0)["_id"]);
            Assert.Equal("C1", (string)Ok(null, "report.fix.achievementroyalty.subdel", Body(new { id = "C1" })).Parameters(0)["_pid"]);
        }

        [Fact]
        public void AchievementRoyaltyStepsFollowTheSchemeState()
        {
            var check = new { c_ata_achievementroyalty = new[] { new { id = "C1", chk_sure = 1, sure = 0 } } };
            Reply post = Ok(check, "report.fix.achievementroyalty.editstates", Body(new { id = "C1", states = 2, date = "2026-01-05", comment = "ok" }));
            Assert.StartsWith("UPDATE c_ata_achievementroyalty SET states=@states,sure=@sure", post.Sql(1));
            Assert.Equal("C1", (string)post.Parameters(1)["where_id"]);
            Assert.Equal("ok", (string)post.Parameters(1)["comment"]);

            Assert.Equal("单据已审核，不允许此操作！", Host.Run(check, "report.fix.achievementroyalty.editstates", Body(new { id = "C1", states = 1 })).Error);
            Assert.Equal("单据不存在，不允许此操作！", Host.Run("report.fix.achievementroyalty.editstates", Body(new { id = "C1", states = 3 })).Error);
            Assert.Equal("单据编号不能为空！", Host.Run("report.fix.achievementroyalty.editstates", Body(new { states = 1 })).Error);
        }

        // ---- fixed reports answered in one call: columns in MessageInfo, rows in Data ----

        [Fact]
        public void AlMerchantAccountReadsTheStatementAndItsDetail()
        {
            Reply main = Ok(new { view_user_merchant = new[] { new { merchantid = "M1", sums = 5 } } }, "report.define.almerchantaccount.register", Body(January));
            Assert.Equal("M1", (string)main.DataJson[0]["merchantid"]);
            Assert.Contains("#jms", main.Sql(0));
            Assert.Equal("2026-01-31", (string)main.Parameters(0)["enddate"]);

            Reply sub = Ok(null, "report.define.almerchantaccountsub.register", Body(new { merchantid = "M7", begdate = "2026-01-01", enddate = "2026-01-31" }));
            Assert.Equal("[]", (string)sub.Result["Data"]);
            Assert.Equal("M7", (string)sub.Parameters(0)["merchantid"]);
        }

        [Fact]
        public void AreaDepotSaleDiscReadsRetailsOfTheDays()
        {
            Reply reply = Ok(new { view_user_depot = new[] { new { depot_code = "D1", disc = 0.8 } } }, "report.define.areadepotsalediscreport.register", Body(January));
            Assert.Equal("D1", (string)reply.DataJson[0]["depot_code"]);
            Assert.Equal("st_area", (string)Message(reply)[1]["FieldName"]);
            Assert.Contains("INNER JOIN  u_retail retail", reply.Sql(0));
            Assert.Equal("2026-01-31 23:59:59.997", (string)reply.Parameters(0)["enddate"]);
        }

        [Fact]
        public void AtaGetAndReturnGoodsAnswersColumnsAndRows()
        {
            var rows = new Dictionary<string, object> { ["#tempColumn"] = new[] { new { ColumnName = "进货_数量" } }, ["#tempSum"] = new[] { new { merchantid = "M1" } } };
            Reply reply = Ok(rows, "report.define.atagetandreturngooodssummaryreport.register", Body(new { begdate = "2026-01-01", enddate = "2026-01-31", zbtype = 2 }));
            Assert.Equal("进货_数量", (string)Message(reply)[0]["ColumnName"]);
            Assert.Equal("M1", (string)reply.DataJson[0]["merchantid"]);
            Assert.Equal(2, (int)reply.Parameters(0)["zbtype"]);
            Assert.Equal("2026-01-01", (string)reply.Parameters(0)["begdate"]);
        }

        [Fact]
        public void AtaRetailDateAnswersTheDynamicRowsOfTheDay()
        {
            Reply reply = Ok(new Dictionary<string, object> { ["#tempretaillist"] = new[] { new { depotid = "D1", rsums = 5 } } }, "report.define.ataretaildatereport.register",
                Body(new { begdate = "2026-01-01", enddate = "2026-01-31", saledate = "2026-01-15", pricetype = 1 }));
            Assert.Equal("D1", (string)reply.DataJson[0]["depotid"]);
            Assert.Equal("[]", (string)reply.Result["MessageInfo"]);
            Assert.Equal("2026-01-15", (string)reply.Parameters(0)["saledate"]);
            Assert.Contains("exec(@deptsql)", reply.Sql(0));
        }

        [Fact]
        public void BranchNethairRetailAddsColumnsForEachSeason()
        {
            Reply reply = Ok(null, "report.define.branchnethairretailbyseasonreport.register", Body(January));
            Reply seasons = Ok(new Dictionary<string, object> { ["tmp_*"] = new[] { new { jj = "春" } } }, "report.define.branchnethairretailbyseasonreport.register", Body(January));
            Assert.DoesNotContain(Message(reply), c => (string)c["FieldName"] == "shnums春");
            Assert.Contains(Message(seasons), c => (string)c["FieldName"] == "shnums春");
            Assert.Contains("[shnums春]", seasons.Sql(2));
            Assert.Equal("2026-01-01", (string)seasons.Parameters(0)["begdater"]);
            Assert.Equal("2026-01-31 23:59:59.997", (string)seasons.Parameters(2)["enddater"]);
        }
    }
}
