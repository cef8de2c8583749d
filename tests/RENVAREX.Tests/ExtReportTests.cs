/*
 * Runs each report job through Host.Run and checks the columns, rows and SQL it returns. Ok runs a
 * job and fails with the reply's error when the exit code is not zero; Body turns an object into
 * the data= JSON argument most reports read; Query runs a define-report's register, checks that it
 * names a Query data method, then runs again with --query and the filters; Message and Field read
 * the column list MessageInfo holds as JSON text. The tests pin the parameters each script binds,
 * how end dates are widened, which statement holds which step, and the columns added per summary
 * level or per row found.
 */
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
        /// <summary>
        /// rows may be null when a run needs none. The error text becomes the assertion message, so
        /// a failed job shows why.
        /// </summary>
        static Reply Ok(object rows, params string[] args)
        {
            Reply reply = Host.Run(rows, args);
            Assert.True(reply.Exit == 0, reply.Error);
            return reply;
        }

        /// <summary>
        /// Body(new { id = "C1" }) yields data={"id":"C1"}.
        /// </summary>
        static string Body(object data) { return "data=" + JsonConvert.SerializeObject(data); }

        /// <summary>Runs a define-report's register, then its data method with the filters.</summary>
        static Reply Query(string api, params string[] filters)
        {
            // The register call must answer report_query as Query; the data call then passes the
            // api, --query and the filters in that order.
            Assert.Equal("Query", (string)Ok(null, api).DataJson["report_query"]);
            return Ok(null, new[] { api, "--query" }.Concat(filters).ToArray());
        }

        /// <summary>
        /// Reads the i-th column's FieldName, counting from 0.
        /// </summary>
        static string Field(Reply reply, int i) { return (string)Message(reply)[i]["FieldName"]; }

        /// <summary>
        /// MessageInfo is JSON text, so it is parsed again on every read.
        /// </summary>
        static JToken Message(Reply reply) { return JToken.Parse((string)reply.Result["MessageInfo"]); }

        /// <summary>
        /// A one-month filter shared by the reports that take begdate and enddate.
        /// </summary>
        static readonly object January = new { begdate = "2026-01-01", enddate = "2026-01-31" };

        // ---- guide commission schemes: list, read, write and the state steps ----

        [Fact]
        public void AchievementRoyaltyListsAPageOfSchemesByStateDateAndOwner()
        {
            // pageindex 2 with states 1, datetype 2 and own set exercises each page filter at
            // once.
            Reply reply = Ok(new { c_ata_achievementroyalty = new[] { new { id = "R1", code = "C1" } } }, "report.fix.achievementroyalty.pagelist",
                Body(new { pageindex = 2, states = "1", datetype = "2", begdate = "2026-01-01", enddate = "2026-01-31", own = true }));
            Assert.Equal("C1", (string)reply.DataJson["rows"][0]["code"]);
            // The first statement orders by m DESC; the third holds the page query.
            Assert.Matches(@"ORDER BY\s+m DESC", reply.Sql(0));
            string page = reply.Sql(2);
            // states 1 must become chk_sure=1 with sure=0, datetype 2 a chk_date range, and own a
            // cr_user match.
            Assert.Contains("states = 1 AND chk_sure = 1 AND sure = 0", page);
            Assert.Contains("AND chk_date BETWEEN @begdate AND @enddate", page);
            Assert.Contains("AND cr_user = @userid", page);
            Assert.Equal("R1", (string)reply.Parameters(2)["effectiveid"]);
            // effectiveid comes from the row the run returned; page_begin is expected as 100001
            // for page 2.
            Assert.Equal(100001, (int)reply.Parameters(2)["page_begin"]);
        }

        [Fact]
        public void AchievementRoyaltyReadsTheSchemeAndItsTiers()
        {
            // The scheme row comes back as info and its tier rows as datalist; the tier query
            // binds the scheme id as code.
            Reply reply = Ok(new { c_ata_achievementroyalty = new[] { new { id = "C1", code = "A1" } }, c_ata_achievementroyaltysub = new[] { new { s_name = "t1" } } },
                "report.fix.achievementroyalty.infos", Body(new { id = "C1" }));
            Assert.Equal("A1", (string)reply.DataJson["info"]["code"]);
            Assert.Equal("t1", (string)reply.DataJson["datalist"][0]["s_name"]);
            Assert.Equal("C1", (string)reply.Parameters(1)["code"]);
        }

        [Fact]
        public void AchievementRoyaltyWritesTheSchemeAndReplacesItsTiers()
        {
            // The add returns the new id as _id, the same value its insert binds, and the bill
            // goes in as _bill.
            Reply add = Ok(null, "report.fix.achievementroyalty.add", Body(new { bill = "B", date = "2026-01-02", comment = "c" }));
            Assert.StartsWith("INSERT INTO c_ata_achievementroyalty ", add.Sql(1));
            Assert.Equal((string)add.DataJson["_id"], (string)add.Parameters(1)["id"]);
            Assert.Equal("B", (string)add.Parameters(1)["_bill"]);

            // Tiers are replaced wholesale: delete by _pid, then insert each sent tier.
            Reply edit = Ok(null, "report.fix.achievementroyalty.edit",
                Body(new { id = "C1", bill = "B2", datasub = new[] { new { id = "new", s_name = "t" }, new { id = "1234567890123456789", s_name = "u" } } }));
            Assert.Equal("B2", (string)edit.Parameters(0)["_bill"]);
            Assert.Equal("DELETE FROM c_ata_achievementroyaltysub WHERE _pid=@_pid", edit.Sql(1));
            Assert.StartsWith("INSERT INTO c_ata_achievementroyaltysub ", edit.Sql(2));
            // A tier sent with id "new" gets a fresh 32-character id, while a tier with a real id
            // keeps it as sent.
            Assert.Equal(32, ((string)edit.Parameters(2)["id"]).Length);
            Assert.Equal("1234567890123456789", (string)edit.Parameters(3)["id"]);

            // subedit with no tiers, del and subdel each bind the scheme id, as _pid or _id.
            Assert.Equal("C1", (string)Ok(null, "report.fix.achievementroyalty.subedit", Body(new { id = "C1", datasub = new object[0] })).Parameters(0)["_pid"]);
            Assert.Equal("C1", (string)Ok(null, "report.fix.achievementroyalty.del", Body(new { id = "C1" })).Parameters(0)["_id"]);
            Assert.Equal("C1", (string)Ok(null, "report.fix.achievementroyalty.subdel", Body(new { id = "C1" })).Parameters(0)["_pid"]);
        }

        [Fact]
        public void AchievementRoyaltyStepsFollowTheSchemeState()
        {
            // A checked but unconfirmed scheme: chk_sure 1, sure 0.
            var check = new { c_ata_achievementroyalty = new[] { new { id = "C1", chk_sure = 1, sure = 0 } } };
            // states 2 from this state is allowed; the update binds where_id and the comment.
            Reply post = Ok(check, "report.fix.achievementroyalty.editstates", Body(new { id = "C1", states = 2, date = "2026-01-05", comment = "ok" }));
            Assert.StartsWith("UPDATE c_ata_achievementroyalty SET states=@states,sure=@sure", post.Sql(1));
            Assert.Equal("C1", (string)post.Parameters(1)["where_id"]);
            Assert.Equal("ok", (string)post.Parameters(1)["comment"]);

            // states 1 on the same scheme is refused with the already-audited error.
            Assert.Equal("单据已审核，不允许此操作！", Host.Run(check, "report.fix.achievementroyalty.editstates", Body(new { id = "C1", states = 1 })).Error);
            // With no scheme row the step is refused as missing, and without an id it is refused
            // as lacking a bill number.
            Assert.Equal("单据不存在，不允许此操作！", Host.Run("report.fix.achievementroyalty.editstates", Body(new { id = "C1", states = 3 })).Error);
            Assert.Equal("单据编号不能为空！", Host.Run("report.fix.achievementroyalty.editstates", Body(new { states = 1 })).Error);
        }

        // ---- fixed reports answered in one call: columns in MessageInfo, rows in Data ----

        [Fact]
        public void AlMerchantAccountReadsTheStatementAndItsDetail()
        {
            // The first statement builds #jms and the shipped-amount difference; enddate is bound
            // as sent, without a time.
            Reply main = Ok(new { view_user_merchant = new[] { new { merchantid = "M1", sums = 5 } } }, "report.define.almerchantaccount.register", Body(January));
            Assert.Equal("M1", (string)main.DataJson[0]["merchantid"]);
            Assert.Contains("#jms", main.Sql(0));
            Assert.Contains("isnull(e.zssums,0)-isnull(l.[zssums], 0) as wlfh_je", main.Sql(0));
            Assert.Equal("2026-01-31", (string)main.Parameters(0)["enddate"]);

            // No rows answer as the JSON text [] rather than null; merchantid is bound from the
            // body.
            Reply sub = Ok(null, "report.define.almerchantaccountsub.register", Body(new { merchantid = "M7", begdate = "2026-01-01", enddate = "2026-01-31" }));
            Assert.Equal("[]", (string)sub.Result["Data"]);
            Assert.Equal("M7", (string)sub.Parameters(0)["merchantid"]);
            Assert.Contains("set @sq_dbye=isnull((select top 1", sub.Sql(0));
        }

        [Fact]
        public void AreaDepotSaleDiscReadsRetailsOfTheDays()
        {
            // enddate gains 23:59:59.997, the last instant a SQL Server datetime holds on that
            // day, so the whole last day counts.
            Reply reply = Ok(new { view_user_depot = new[] { new { depot_code = "D1", disc = 0.8 } } }, "report.define.areadepotsalediscreport.register", Body(January));
            Assert.Equal("D1", (string)reply.DataJson[0]["depot_code"]);
            Assert.Equal("st_area", (string)Message(reply)[1]["FieldName"]);
            Assert.Contains("INNER JOIN  u_retail retail", reply.Sql(0));
            Assert.Equal("2026-01-31 23:59:59.997", (string)reply.Parameters(0)["enddate"]);
        }

        [Fact]
        public void AtaGetAndReturnGoodsAnswersColumnsAndRows()
        {
            // Rows come from the temp tables the script fills: #tempColumn gives the columns and
            // #tempSum the data.
            var rows = new Dictionary<string, object> { ["#tempColumn"] = new[] { new { ColumnName = "进货_数量" } }, ["#tempSum"] = new[] { new { merchantid = "M1" } } };
            // zbtype is bound as the integer 2, and the column insert must start on a line of its
            // own.
            Reply reply = Ok(rows, "report.define.atagetandreturngooodssummaryreport.register", Body(new { begdate = "2026-01-01", enddate = "2026-01-31", zbtype = 2 }));
            Assert.Equal("进货_数量", (string)Message(reply)[0]["ColumnName"]);
            Assert.Equal("M1", (string)reply.DataJson[0]["merchantid"]);
            Assert.Equal(2, (int)reply.Parameters(0)["zbtype"]);
            Assert.Matches(@"\ninsert into #tempColumn\(ColumnName,Caption,Width,GroupName\) values\('进货_数量'", reply.Sql(0));
            Assert.Equal("2026-01-01", (string)reply.Parameters(0)["begdate"]);
        }

        [Fact]
        public void AtaRetailDateAnswersTheDynamicRowsOfTheDay()
        {
            // The rows come from #tempretaillist, built through dynamic SQL; MessageInfo is an
            // empty list since the columns are not fixed.
            Reply reply = Ok(new Dictionary<string, object> { ["#tempretaillist"] = new[] { new { depotid = "D1", rsums = 5 } } }, "report.define.ataretaildatereport.register",
                Body(new { begdate = "2026-01-01", enddate = "2026-01-31", saledate = "2026-01-15", pricetype = 1 }));
            Assert.Equal("D1", (string)reply.DataJson[0]["depotid"]);
            Assert.Equal("[]", (string)reply.Result["MessageInfo"]);
            Assert.Equal("2026-01-15", (string)reply.Parameters(0)["saledate"]);
            Assert.Contains("exec(@deptsql)", reply.Sql(0));
            Assert.Contains("group by (case when isnull(b.[st_mbtype],'未知目标类别') !=''", reply.Sql(0));
        }

        [Fact]
        public void BranchNethairRetailAddsColumnsForEachSeason()
        {
            // The first run finds no season rows, the second one season; each season adds a shnums
            // column suffixed with its name.
            Reply reply = Ok(null, "report.define.branchnethairretailbyseasonreport.register", Body(January));
            Reply seasons = Ok(new Dictionary<string, object> { ["tmp_*"] = new[] { new { jj = "春" } } }, "report.define.branchnethairretailbyseasonreport.register", Body(January));
            Assert.DoesNotContain(Message(reply), c => (string)c["FieldName"] == "shnums春");
            Assert.Contains(Message(seasons), c => (string)c["FieldName"] == "shnums春");
            Assert.Contains("[shnums春]", seasons.Sql(2));
            // begdater is bound as sent on the first statement, while enddater is bound widened on
            // the third.
            Assert.Equal("2026-01-01", (string)seasons.Parameters(0)["begdater"]);
            Assert.Equal("2026-01-31 23:59:59.997", (string)seasons.Parameters(2)["enddater"]);
        }

        [Fact]
        public void CollectPayDepositBillJCostRunsOnlyForOneDepot()
        {
            // A single depot gives the full report: Tag 88, zkyw as the second column, and a
            // second statement reading u_msell.
            Reply one = Ok(new { view_user_depot = new[] { new { num = 1 } } }, "report.define.collectpaydepositbilljcost.register", Body(January));
            Assert.Equal(88, (int)one.Result["Tag"]);
            Assert.Equal("zkyw", (string)Message(one)[1]["FieldName"]);
            Assert.Equal("2026-01-31 23:59:59.997", (string)one.Parameters(1)["enddater"]);
            Assert.Matches(@"'跨区调发' jkyw[^;]*FROM\s+u_msell main", one.Sql(1));
            // The sure_date branch on @enddate must not appear in that statement.
            Assert.DoesNotContain("WHEN main.sure_date <= @enddate THEN", one.Sql(1));

            // Several depots stop after the count: only one statement runs and RecordCount carries
            // 9999999.
            Reply many = Ok(new { view_user_depot = new[] { new { num = 2 } } }, "report.define.collectpaydepositbilljcost.register", Body(January));
            Assert.Equal(9999999, (int)many.Result["RecordCount"]);
            Assert.Single(many.Statements);
        }

        [Fact]
        public void CollectPayDepositBillXPriceCountsADepartmentUsersDepots()
        {
            // A Dpt user counts depots through view_dpt_user_depot; with no row found the report
            // ends with RecordCount 9999999.
            Reply one = Ok(new { view_dpt_user_depot = new[] { new { num = 1 } } }, "report.define.collectpaydepositbillxprice.register", Body(January), "user.UserType=Dpt");
            Assert.Equal(88, (int)one.Result["Tag"]);
            Assert.Contains("view_dpt_user_depot", one.Sql(1));
            Assert.Equal("2026-01-01", (string)one.Parameters(1)["begdater"]);
            Assert.DoesNotContain("WHEN main.sure_date <= @enddate THEN", one.Sql(1));
            Assert.Equal(9999999, (int)Ok(null, "report.define.collectpaydepositbillxprice.register", Body(January), "user.UserType=Dpt").Result["RecordCount"]);
        }

        [Fact]
        public void CollectPayDepositStyleXPriceRunsForAdminsOverManyDepots()
        {
            // An admin runs both statements over all depots, while a Depot user gets the
            // RecordCount 9999999 answer.
            Reply admin = Ok(null, "report.define.collectpaydepositstylexprice.register", Body(January));
            Assert.Equal(2, admin.Statements.Length);
            Assert.Equal("2026-01-31 23:59:59.997", (string)admin.Parameters(1)["enddater"]);
            Assert.DoesNotContain("main.sure_date >= @begdate AND main.getstates = 0", admin.Sql(1));
            Assert.Equal(9999999, (int)Ok(null, "report.define.collectpaydepositstylexprice.register", Body(January), "user.UserType=Depot").Result["RecordCount"]);
        }

        [Fact]
        public void CurrentlyStockAddsDepotColumnsAtSummaryOne()
        {
            // summary 1 adds depot_code as the second column and groups by depot; summary 0 groups
            // by style and values stock at x_price.
            Reply byDepot = Ok(null, "report.define.stock.onecurrently.get", Body(new { summary = 1, begdate = "2026-01-01", enddate = "2026-01-31" }));
            Reply byStyle = Ok(null, "report.define.stock.onecurrently.get", Body(new { summary = 0, begdate = "2026-01-01", enddate = "2026-01-31" }));
            Assert.Equal("depot_code", (string)Message(byDepot)[1]["FieldName"]);
            Assert.NotEqual("depot_code", (string)Message(byStyle)[1]["FieldName"]);
            Assert.Contains("depot.depotid ,", byDepot.Sql(0));
            Assert.DoesNotContain("depot.depotid ,", byStyle.Sql(0));
            Assert.Contains("SUM(ISNULL(style.x_price, 0) * ISNULL(main.k_num, 0)) spsums", byStyle.Sql(0));
            // The parameter is named endDate, with a capital D.
            Assert.Equal("2026-01-31 23:59:59.997", (string)byDepot.Parameters(0)["endDate"]);
        }

        [Fact]
        public void DeliverAllocationBindsItsDatesAndPivotsTheSizes()
        {
            // summary 3 with one size row: size S is pivoted in the third statement and returned
            // as data.
            Reply reply = Ok(new Dictionary<string, object> { ["tmp_*"] = new[] { new { sizeid = "S", showorder = 1 } } }, "report.define.deliverallocationReport.register",
                Body(new { begdate = "2026-01-01", enddate = "2026-01-31", summary = 3 }));
            // The script declares @begdate from the bound @begdater, so the one value drives every
            // date filter.
            Assert.Contains("@begdate DATETIME = @begdater", reply.Sql(0));
            // the shipments, transfers, orders and transfer plans each keep to the chosen dates
            Assert.Equal(4, System.Text.RegularExpressions.Regex.Matches(reply.Sql(0), @"main\.sure_date BETWEEN @begdate AND @enddate").Count);
            // No fixed date may be left in the script.
            Assert.DoesNotContain("2019-05-31", reply.Sql(0));
            Assert.Equal("2026-01-01", (string)reply.Parameters(0)["begdater"]);
            Assert.Equal("2026-01-31 23:59:59.997", (string)reply.Parameters(0)["enddater"]);
            Assert.Contains("'S'", reply.Sql(2));
            Assert.Equal("S", (string)reply.DataJson[0]["sizeid"]);
        }

        [Fact]
        public void DepotStyleStockInputSearchesTheStyleText()
        {
            // A 挂靠用户 user with Depot_Id D5 is limited to that depot through #dpt, and only stock
            // not equal to zero is listed.
            Reply own = Ok(null, "report.extreport.depotstylestock.input.get", "filter_style=ST1", "filter_by1=1", "user.UserType=挂靠用户", "user.Depot_Id=D5");
            Assert.StartsWith("select * from tmp_", (string)own.Result["Data"]);
            Assert.Contains("select id into #dpt from b_depot where id = @filter_depot", own.Sql(0));
            Assert.Contains("isnull(a.k_num,0)<>0", own.Sql(0));
            Assert.Contains("pw.style_id = c.style_id", own.Sql(0));
            Assert.Equal("ST1", (string)own.Parameters(0)["filter_style"]);
            Assert.Equal("D5", (string)own.Parameters(0)["filter_depot"]);

            // Other users read depots through view_user_depot, and a missing style filter is
            // refused.
            Assert.Contains("view_user_depot", Ok(null, "report.extreport.depotstylestock.input.get", "filter_style=ST1").Sql(0));
            Assert.Equal("款式不能为空！", Host.Run("report.extreport.depotstylestock.input.get").Error);
        }

        [Fact]
        public void GuideAchievementNeedsACommissionSchemeAndReadsTheDays()
        {
            // With no commission scheme, Data holds the no-scheme message instead of rows.
            Assert.Equal("无有效导购提成设置!", (string)Ok(null, "report.custom.guideachievement.get", Body(new { filter_begdate = "2026-01-01" })).Result["Data"]);

            // One scheme tier: discounts from 0.5 to 1 at a royalty_rate of 0.02.
            var scheme = new { c_ata_achievementroyalty = new[] { new { id = "R1", begin_disc = 0.5, end_disc = 1, royalty_rate = 0.02 } } };
            var days = new { filter_begdate = "2026-01-01", filter_enddate = "2026-01-31", summary = 2 };
            Reply custom = Ok(scheme, "report.custom.guideachievement.get", Body(days));
            Assert.Equal("R1", (string)custom.DataJson["filter"][0]["id"]);
            // summary 2 reads day by day, grouping sales by the date part of sure_date.
            Assert.Contains("CAST(retail.sure_date AS date) sale_date", custom.Sql(1));
            Assert.Equal("2026-01-31", (string)custom.Parameters(1)["filter_enddate"]);

            // Both fixed variants return data as JSON text, parsed here, and bind the start date
            // on their first statement.
            foreach (string api in new[] { "report.custom.guideachievement.fixget", "report.custom.guideachievement.newfixget" })
            {
                Reply fix = Ok(new { view_user_depot = new[] { new { use_name = "A" } } }, api, Body(days));
                Assert.Equal("A", (string)JToken.Parse((string)fix.DataJson["data"])[0]["use_name"]);
                Assert.Equal("2026-01-01", (string)fix.Parameters(0)["filter_begdate"]);
            }
        }

        [Fact]
        public void InOutGoodsDetailBuildsTheMovementsOfTheLevel()
        {
            // summary 1 is the merchant level and reads shipments only; summary 2, the depot
            // level, also reads retail lines.
            Reply merchant = Ok(null, "report.define.inoutgoodsdetail.register", Body(new { begdate = "2026-01-01", enddate = "2026-01-31", summary = 1 }));
            Reply depot = Ok(null, "report.define.inoutgoodsdetail.register", Body(new { begdate = "2026-01-01", enddate = "2026-01-31", summary = 2 }));
            Assert.Contains("u_sellsub", merchant.Sql(0));
            Assert.Equal("smerchant_code", Field(merchant, 3));
            Assert.DoesNotContain("u_retailsub", merchant.Sql(0));
            Assert.Contains("u_retailsub", depot.Sql(0));
            Assert.Equal("2026-01-31 23:59:59.997", (string)depot.Parameters(0)["enddater"]);
        }

        [Fact]
        public void IndentPlanDiffRateBindsItsDatesAndPivotsTheSizes()
        {
            // A supplier row with size S and id Z1 becomes column s1 captioned S, filled by a CASE
            // on size_id Z1.
            Reply reply = Ok(new { view_user_supplier = new[] { new { dtype = "1jh", id = "Z1", sizeid = "S" } } }, "report.define.indentplandiffratereport.register", Body(January));
            Assert.Equal("2026-01-01", (string)reply.Parameters(0)["begdater"]);
            Assert.Equal("2026-01-31 23:59:59.997", (string)reply.Parameters(0)["enddater"]);
            Assert.Contains("AND main.size_id = 'Z1' THEN main.nums", reply.Sql(1));
            // Split() with no arguments splits on whitespace, so joining the parts strips all of
            // it and the check ignores layout.
            Assert.Contains("GROUPBYmain.code,style.st_dh_date", string.Concat(reply.Sql(1).Split()));
            Assert.Contains(Message(reply), c => (string)c["FieldName"] == "s1" && (string)c["Caption"] == "S");
        }

        [Fact]
        public void JxcBillSummaryReadsTheChosenBusinesses()
        {
            // businesslist maps business keys to 1; adding key 3 must lengthen the script, and key
            // 10 alone must leave out the b_depot join.
            Reply reply = Ok(null, "report.define.jxcbillsummaryreport.register",
                Body(new { begdate = "2026-01-01", enddate = "2026-01-31", businesslist = new Dictionary<string, int> { ["0"] = 1 }, billstates = 1 }));
            Reply more = Ok(null, "report.define.jxcbillsummaryreport.register",
                Body(new { begdate = "2026-01-01", enddate = "2026-01-31", businesslist = new Dictionary<string, int> { ["0"] = 1, ["3"] = 1 }, billstates = 1 }));
            Assert.True(more.Sql(0).Length > reply.Sql(0).Length);
            Assert.DoesNotContain("INNER JOIN b_depot dpt", Ok(null, "report.define.jxcbillsummaryreport.register",
                Body(new { begdate = "2026-01-01", enddate = "2026-01-31", businesslist = new Dictionary<string, int> { ["10"] = 1 }, billstates = 1 })).Sql(0));
            Assert.Equal("2026-01-01", (string)reply.Parameters(0)["begdater"]);
            Assert.Equal("typecode", (string)Message(reply)[1]["FieldName"]);
        }

        [Fact]
        public void MainWarehouseJxcBindsItsDates()
        {
            // The W1 row is given under view_user_depot, the report's power view.
            Reply reply = Ok(new { view_user_depot = new[] { new { depotid = "W1" } } }, "report.define.mainwarehousejxcreport.register", Body(January));
            Assert.Equal("W1", (string)reply.DataJson[0]["depotid"]);
            Assert.Contains("@filter_js_begdate DATETIME = @begdater", reply.Sql(0));
            Assert.Equal("2026-01-31 23:59:59.997", (string)reply.Parameters(0)["enddater"]);
            // Each column name must appear in the script after a space or dot and before a space,
            // keeping columns and script in step; column 28 is qm_sums.
            Assert.All(Message(reply), c => Assert.Matches(@"[\s.]" + c["FieldName"] + @"\s", reply.Sql(0)));
            Assert.Equal("qm_sums", Field(reply, 28));
        }

        [Fact]
        public void OsOmsInterfaceLogFiltersTheLogBySentValues()
        {
            // status and apicode are bound as sent; with no enddate the end filter is left out
            // entirely.
            Reply reply = Ok(new { api_logmsg = new[] { new { logid = 9, status = -1 } } }, "report.define.osomsinterfacelogreport.register", Body(new { status = "-1", apicode = "oms", begdate = "2026-01-01" }));
            Assert.Equal(9, (int)reply.DataJson[0]["logid"]);
            Assert.Contains("isnull(a.status,0)=@status", reply.Sql(0));
            Assert.Contains("like '%' + @apicode + '%'", reply.Sql(0));
            Assert.DoesNotContain("<=@enddate", reply.Sql(0));
            // An end date is compared with the same-length prefix of crdate, so a date-only end
            // includes that whole day.
            Assert.Contains("left(convert(varchar(23), [crdate], 120), len(@enddate))<=@enddate",
                Ok(null, "report.define.osomsinterfacelogreport.register", Body(new { enddate = "2026-01-31" })).Sql(0));
            Assert.Equal("oms", (string)reply.Parameters(0)["apicode"]);
            // An empty body answers null data.
            Assert.Null(Ok(null, "report.define.osomsinterfacelogreport.register", Body(new { })).Result["Data"].ToObject<string>());
        }

        // ---- define-reports: the register names its data method, which the filters drive ----

        [Fact]
        public void DayJxcSummarisesStockRecordsAtTheChosenLevel()
        {
            // Colour level with a code filter answers a tmp_ table and a colorid column; style
            // level drops that column and builds a different script.
            Reply color = Query("report.define.dayjxcreport.register", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31", "filter_summarymode=按款色汇总", "filter_code=ST");
            Reply style = Query("report.define.dayjxcreport.register", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31", "filter_summarymode=按款式汇总");
            Assert.StartsWith("select * from tmp_", (string)color.Result["Data"]);
            Assert.Contains(Message(color), c => (string)c["FieldName"] == "colorid");
            Assert.DoesNotContain(Message(style), c => (string)c["FieldName"] == "colorid");
            Assert.Equal("2026-01-31", (string)color.Parameters(0)["enddate"]);
            Assert.NotEqual(color.Sql(0), style.Sql(0));
            // An unknown summary mode answers null data.
            Assert.Null(Query("report.define.dayjxcreport.register", "filter_summarymode=x").Result["Data"].ToObject<string>());
            // with only bill rows shown, each group's balance still starts from its opening row, dropped after the balance pass
            Reply bills = Query("report.define.dayjxcreport.register", "filter_summarymode=按款式汇总", "filter_code=True");
            // filter_code=True keeps only bill rows, yet the fill must not drop the codeless rows
            // itself.
            Assert.DoesNotContain("code is not null", bills.Sql(0));
            // Data reads select * from name, so word 3 is the table; the third statement then
            // deletes its codeless rows.
            Assert.StartsWith("delete from " + bills.Data.Split(' ')[3] + " where code is null", bills.Sql(2).Trim());
        }

        [Fact]
        public void DepotVipTrackingListsTheDepotsMembersByTheChosenRule()
        {
            // Two modes: a points threshold checked as centum>=@filter_code, and a birthday window
            // on st_birthday; the user's depot is bound as depot_id.
            Reply points = Query("report.fixedtype.DepotVipTracking.get", "filter_dtype=大于多少积分会员", "filter_code=100", "user.Depot_Id=D3");
            Reply birthday = Query("report.fixedtype.DepotVipTracking.get", "filter_dtype=临近过多少天生日的", "filter_code=7", "user.Depot_Id=D3");
            Assert.Equal("xhao", (string)points.Result["Value"]);
            Assert.Contains("b.centum>=@filter_code", points.Sql(0));
            Assert.Contains("st_birthday", birthday.Sql(0));
            // The next birthday is the birth date plus one more year than its age in calendar
            // years.
            Assert.Contains("DATEADD(YEAR, DATEDIFF(YEAR, a.st_birthday, GETDATE()) + 1, a.st_birthday)", birthday.Sql(0));
            Assert.Equal("100", (string)points.Parameters(0)["filter_code"]);
            Assert.Equal("D3", (string)birthday.Parameters(0)["depot_id"]);
        }

        [Fact]
        public void EmployeSaleRegistersItsDataMethodAndBindsTheRoleUsersDepot()
        {
            // A 角色 user is limited to the depot of Depot_Id; the grouping text with 日期 binds
            // filter_type 1, the one without binds 0.
            Reply reply = Query("business.extreport.employesale.ata.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31", "filter_type=按店铺+日期+营业员汇总", "user.UserType=角色", "user.Depot_Id=D7");
            Assert.StartsWith("select * from tmp_", (string)reply.Result["Data"]);
            Assert.Contains("where id = @filter_depot", reply.Sql(0));
            Assert.Equal("D7", (string)reply.Parameters(0)["filter_depot"]);
            Assert.Equal(1, (int)reply.Parameters(0)["filter_type"]);
            Assert.Equal(0, (int)Query("business.extreport.employesale.ata.get", "filter_type=按店铺+营业员汇总").Parameters(0)["filter_type"]);
        }

        [Fact]
        public void OrderExecutionRateGroupsAtTheChosenLevel()
        {
            // Depot level has no colorid column; the depot-and-colour level adds it and builds a
            // different script.
            Reply depot = Query("report.define.orderecextate.register", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31", "filter_summarymode=按店铺汇总");
            Reply color = Query("report.define.orderecextate.register", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31", "filter_summarymode=按店铺+款色汇总");
            Assert.Equal("xuhao", (string)depot.Result["Value"]);
            Assert.DoesNotContain(Message(depot), c => (string)c["FieldName"] == "colorid");
            Assert.Contains(Message(color), c => (string)c["FieldName"] == "colorid");
            Assert.NotEqual(depot.Sql(0), color.Sql(0));
            Assert.Equal("2026-01-01", (string)depot.Parameters(0)["filter_begdate"]);
        }

        [Fact]
        public void ReturnTrackingReadsTheReturnsOfTheDays()
        {
            // By bill, the dates filter a.sure_date; by return shipment time they filter
            // c.sure_date, both compared as yyyy-MM-dd text.
            Reply reply = Query("report.fixedtype.returntracking.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31", "filter_dtype=按单查询");
            Assert.Equal("sqcode", Field(reply, 1));
            Assert.Contains("CONVERT(varchar(10),a.sure_date,126) between @filter_begdate", reply.Sql(0));
            // Only shipments with sure>=1 are joined.
            Assert.Contains("on b.id=c.cz_id and c.sure>=1", reply.Sql(0));
            Assert.Equal("2026-01-31", (string)reply.Parameters(0)["filter_enddate"]);
            Assert.Contains("CONVERT(varchar(10),c.sure_date,126) between @filter_begdate",
                Query("report.fixedtype.returntracking.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31", "filter_dtype=按退货发货时间查询").Sql(0));
        }

        [Fact]
        public void ReturnTrackingDepotReadsTheDepotsReturnsAndTheirDetail()
        {
            // The depot variant binds the user's depot; its detail call takes the sqcode of a main
            // row.
            Reply main = Query("report.fixedtype.depotreturntracking.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31", "filter_dtype=按单查询", "user.Depot_Id=D2");
            Assert.Equal("sqcode", Field(main, 1));
            Assert.Equal("D2", (string)main.Parameters(0)["depot_id"]);
            Reply sub = Ok(null, "report.fixedtype.depotreturntracking.sub.get", "sqcode=Q1");
            Assert.Contains("where b.code=@sqcode", sub.Sql(0));
            Assert.Equal("Q1", (string)sub.Parameters(0)["sqcode"]);
        }

        [Fact]
        public void SaleStockhzReadsSalesAndStockOfTheDays()
        {
            // The by-depot mode reads retail sales, and Value names the row key column.
            Reply reply = Query("report.fixedtype.SaleStockhzReport.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31", "filter_dtype=按店查询原价实销折扣");
            Assert.Equal("xhao", (string)reply.Result["Value"]);
            Assert.Contains("u_retail", reply.Sql(0));
            Assert.Equal("2026-01-01", (string)reply.Parameters(0)["filter_begdate"]);
        }

        [Fact]
        public void SalesCycleComparisonComparesTheTwoPeriods()
        {
            // Periods one and two each get their own begin and end filters.
            Reply reply = Query("report.fixedtype.SalesCycleComparison.get", "onefilter_begdate=2026-01-01", "onefilter_enddate=2026-01-31",
                "twofilter_begdate=2025-01-01", "twofilter_enddate=2025-01-31", "filter_dtype=按分公司查询");
            Assert.Equal("xhao", (string)reply.Result["Value"]);
            // Start dates are bound with 00:00:00.000, end dates with 23:59:59.996.
            Assert.Equal("2026-01-01 00:00:00.000", (string)reply.Parameters(0)["onefilter_begdate"]);
            Assert.Equal("2025-01-31 23:59:59.996", (string)reply.Parameters(0)["twofilter_enddate"]);
            // Period rows are matched by depot through COALESCE, so a depot present in only one
            // period still shows; the by-depot mode builds a different script.
            Assert.Contains("SELECT COALESCE(a.depot_id,b.depot_id,c.depot_id) AS depot_id", reply.Sql(0));
            Assert.NotEqual(reply.Sql(0), Query("report.fixedtype.SalesCycleComparison.get", "onefilter_begdate=2026-01-01", "onefilter_enddate=2026-01-31",
                "twofilter_begdate=2025-01-01", "twofilter_enddate=2025-01-31", "filter_dtype=按店查询").Sql(0));
        }

        [Fact]
        public void SellTrackingReadsTheBoxesOfTheShipments()
        {
            // Shipments are traced through their boxes in u_tmbox.
            Reply reply = Query("report.fixedtype.selltracking.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31", "filter_dtype=按单查询");
            Assert.Equal("cztype", Field(reply, 1));
            Assert.Contains("u_tmbox", reply.Sql(0));
            Assert.Equal("2026-01-31", (string)reply.Parameters(0)["filter_enddate"]);
        }

        [Fact]
        public void StyleInfosListsTheStylesTheUserMaySee()
        {
            Reply reply = Query("report.define.styleinfos.register");
            // Line endings are normalised on both sides, so the check holds whether the script
            // uses CRLF or LF.
            Assert.Contains("FROM\r\n  tmp_".Replace("\r\n", "\n"), ((string)reply.Result["Data"]).Replace("\r\n", "\n"));
            Assert.Equal("id", (string)reply.Result["Value"]);
            Assert.Contains("view_user_style", reply.Sql(0));
        }

        // ---- the remaining fixed reports ----

        [Fact]
        public void OutFlowQueryShowsTheLinkedDocumentsOfARecord()
        {
            // A 商厂 user's first filter field is dtype; others start with fdepot_code.
            Assert.Equal("dtype", (string)Ok(null, "report.define.outflowquery.filter", "user.UserType=商厂").DataJson[0]["FieldName"]);
            Assert.Equal("fdepot_code", (string)Ok(null, "report.define.outflowquery.filter").DataJson[0]["FieldName"]);

            // A 货源方 user reads depots through view_user_depot2, and the record id is bound as
            // text.
            Reply flow = Ok(null, "report.define.outflowquery.report", "id=9", "user.UserType=货源方");
            Assert.StartsWith("SELECT * FROM tmp_", (string)flow.Result["Data"]);
            Assert.Contains("view_user_depot2", flow.Sql(0));
            Assert.Equal("9", (string)flow.Parameters(0)["id"]);

            // The request trace returns its rows directly as data.
            Reply sq = Ok(new { view_user_depot = new[] { new { tmid = "T1" } } }, "report.define.outindentsq.report", "id=9");
            Assert.Equal("T1", (string)sq.DataJson[0]["tmid"]);
            Assert.Equal("9", (string)sq.Parameters(0)["id"]);
        }

        [Fact]
        public void ReplenishRetailPivotsTheSizesOfBothPeriods()
        {
            // Two periods and two sizes: each size gives a z_ column for one period and an x_
            // column for the other, lowercased, after the first seven columns.
            var days = new { begdate_retail = "2026-01-01", enddate_retail = "2026-01-31", begdate_replenish = "2026-02-01", enddate_replenish = "2026-02-28" };
            Reply reply = Ok(new { view_user_depot = new[] { new { sizeid = "S" }, new { sizeid = "M" } } }, "report.define.replenishretailreport.register", Body(days));
            Assert.Equal(new[] { "z_s", "z_m", "x_s", "x_m" }, Message(reply).Skip(7).Select(c => (string)c["FieldName"]));
            // The sizes pivot as [S], [M] in the second statement.
            Assert.Contains("[S], [M]", reply.Sql(1));
            Assert.Matches(@"--, z_110\s+, \[x_S\], \[x_M\]", reply.Sql(1));
            // No sizes gives the JSON text [] as data.
            Assert.Equal("[]", Ok(null, "report.define.replenishretailreport.register", Body(days)).Data);
            // The replenishment end is widened and bound as endDate_replenish; the retail start
            // goes on the second statement.
            Assert.Equal("2026-02-28 23:59:59.997", (string)reply.Parameters(0)["endDate_replenish"]);
            Assert.Equal("2026-01-01", (string)reply.Parameters(1)["begdate_retail"]);
        }

        [Fact]
        public void SeasonSaleGoodsPriceBindsItsDates()
        {
            // summary 1 gives st_dh_date as the second column and counts distinct styles.
            Reply reply = Ok(null, "report.define.seasonsalegoodspricereport.register", Body(new { begdate = "2026-01-01", enddate = "2026-01-31", summary = 1 }));
            Assert.Equal("st_dh_date", Field(reply, 1));
            Assert.Contains("u_indentsub", reply.Sql(0));
            Assert.Contains("COUNT(DISTINCT style.id) style_count", reply.Sql(0));
            Assert.Equal("2026-01-31 23:59:59.997", (string)reply.Parameters(0)["enddater"]);
            // Splitting on the filter text gives one more piece than there are matches: 5 pieces
            // mean it appears four times.
            Assert.Equal(5, reply.Sql(0).Split(new[] { "main.sure_date BETWEEN @begdater AND @enddater" }, System.StringSplitOptions.None).Length);
        }

        [Fact]
        public void SeasonSaleGoodsBindsItsDatesAndAddsAColumnPerWarehouse()
        {
            // Each warehouse row adds a column named by its depot_id.
            Reply reply = Ok(new Dictionary<string, object> { ["tmp_*"] = new[] { new { depot_id = "D1", depot_name = "一店" } } }, "report.define.seasonsalegoodsreport.register", Body(January));
            Assert.Contains("@begdate DATETIME = @begdater", reply.Sql(0));
            Assert.Equal("2026-01-01", (string)reply.Parameters(0)["begdater"]);
            Assert.Equal("2026-01-31 23:59:59.997", (string)reply.Parameters(0)["enddater"]);
            Assert.Contains(Message(reply), c => (string)c["FieldName"] == "D1");
            Assert.Contains("COUNT(DISTINCT style.id) style_nums", reply.AllSql);
            Assert.Contains("CASE WHEN yp.d_type = 1 THEN yp.nums", reply.Sql(0));
            Assert.Contains("AND vicesub.clothing_id = mainsub.clothing_id", reply.Sql(0));
            // an order allocated or shipped in several bills joins its lines once: #yp has one row per order and SKU
            Assert.Matches(@"SUM\(vicesub\.nums\) nums\s+INTO\s+#yp[^;]+GROUP BY\s+indent\.id\s+, indent\.depot_id\s+, indent\.d_type\s+, vicesub\.clothing_id\s+;", reply.Sql(0));
            Assert.Equal("zych_nums", Field(reply, 17));
            // Every column must appear, bracketed or not, between whitespace in the third
            // statement.
            Assert.All(Message(reply), c => Assert.Matches(@"\s\[?" + c["FieldName"] + @"\]?\s", reply.Sql(2)));
        }

        [Fact]
        public void SeasonSaleStockAddsTheWeeksOfThePeriod()
        {
            // Each week row adds a column of nums followed by the week's start date, and a BETWEEN
            // over that week's bounds.
            Reply reply = Ok(new Dictionary<string, object> { ["tmp_*"] = new[] { new { begdate = "2026-01-05", enddate = "2026-01-11" } } }, "report.define.seasonsalestock.register",
                Body(new { begdate = "2026-01-01", enddate = "2026-01-31", summary = 1 }));
            Assert.Equal("depot_code", Field(reply, 1));
            Assert.Contains(Message(reply), c => (string)c["FieldName"] == "nums2026-01-05");
            Assert.Contains("BETWEEN '2026-01-05' AND '2026-01-11'", reply.Sql(1));
            Assert.Equal("2026-01-01", (string)reply.Parameters(1)["begdater"]);
        }

        [Fact]
        public void SeasonSaleStockrateAddsColourAndSizeAtSizeLevel()
        {
            // summary 3 adds colour and size columns; summary 1 has neither and leaves out the
            // cost sum and the depot join.
            Reply size = Ok(null, "report.define.seasonsalestockrate.register", Body(new { begdate = "2026-01-01", enddate = "2026-01-31", summary = 3 }));
            Reply style = Ok(null, "report.define.seasonsalestockrate.register", Body(new { begdate = "2026-01-01", enddate = "2026-01-31", summary = 1 }));
            Assert.Contains(Message(size), c => (string)c["FieldName"] == "sizeid");
            Assert.DoesNotContain(Message(style), c => (string)c["FieldName"] == "colorid");
            Assert.NotEqual(size.Sql(0), style.Sql(0));
            Assert.DoesNotContain("SUM(xcb)", style.Sql(0));
            Assert.DoesNotContain("depotid = b.depotid", style.Sql(0));
            Assert.Equal("2026-01-31 23:59:59.997", (string)size.Parameters(0)["enddater"]);
        }

        [Fact]
        public void SeasonStickGoodsAnswersUnderItsOwnName()
        {
            // summary 2 adds colorid only, summary 3 adds sizeid; stock comes from
            // view_stock_records, and no fixed start date is left in the script.
            Reply color = Ok(null, "report.define.seasonstickgoods.register", Body(new { begdate = "2026-01-01", enddate = "2026-01-31", summary = 2 }));
            Reply size = Ok(null, "report.define.seasonstickgoods.register", Body(new { begdate = "2026-01-01", enddate = "2026-01-31", summary = 3 }));
            Assert.Contains(Message(color), c => (string)c["FieldName"] == "colorid");
            Assert.DoesNotContain(Message(color), c => (string)c["FieldName"] == "sizeid");
            Assert.Contains(Message(size), c => (string)c["FieldName"] == "sizeid");
            Assert.Contains("view_stock_records", color.Sql(0));
            Assert.DoesNotContain("'2019-01-01'", color.Sql(0));
            Assert.Equal("2026-01-01", (string)color.Parameters(0)["begdater"]);
        }

        [Fact]
        public void SellOutMsellReportsBindTheirDatesAndGroupByDepotBelowColour()
        {
            foreach (string api in new[] { "report.define.selloutmsell.register", "report.define.selloutmsell2.register", "report.define.selloutmsell3.register" })
            {
                Reply depot = Ok(null, api, Body(new { begdate = "2026-01-01", enddate = "2026-01-31", summary = 1 }));
                Reply color = Ok(null, api, Body(new { begdate = "2026-01-01", enddate = "2026-01-31", summary = 2 }));
                // The first report creates its temp table in a batch of its own, so that the
                // parameterised fill does not drop it when it ends.
                int fill = api == "report.define.selloutmsell.register" ? 1 : 0;
                // fill is the statement that binds the dates: 1 after the separate CREATE TABLE
                // batch, else 0.
                Assert.Equal(fill == 1, depot.Sql(0).Trim().StartsWith("CREATE TABLE"));
                Assert.Equal("2026-01-01", (string)depot.Parameters(fill)["begdater"]);
                Assert.Equal("2026-01-31 23:59:59.997", (string)depot.Parameters(fill)["enddater"]);
                // summary 1 has a depot_code column; summary 2 does not.
                Assert.Contains(Message(depot), c => ((string)c["FieldName"]).Contains("depot_code"));
                Assert.DoesNotContain(Message(color), c => ((string)c["FieldName"]).Contains("depot_code"));
            }
        }

        [Fact]
        public void SkuOutindentsqDiffBindsTheRequestItsScriptNames()
        {
            // order_id and order_code are bound as id and code, the names the script uses.
            Reply reply = Ok(new Dictionary<string, object> { ["#tempcolumn"] = new[] { new { ColumnName = "sp_cy" } } }, "report.define.skuoutindentsqdiffreport.register",
                Body(new { order_id = 5, order_code = "SQ5" }));
            Assert.Equal("sp_cy", (string)Message(reply)[0]["ColumnName"]);
            Assert.Contains("AND a.[code] = @code", reply.Sql(0));
            Assert.Equal(5, (int)reply.Parameters(0)["id"]);
            Assert.Equal("SQ5", (string)reply.Parameters(0)["code"]);
        }

        [Fact]
        public void SkuSellOutindentReadsTheOrdersRecords()
        {
            // order_id and merchant_id are bound as integers.
            Reply reply = Ok(null, "report.define.skuselloutindentreport.register", Body(new { order_id = 5, merchant_id = 7 }));
            Assert.Equal(5, (int)reply.Parameters(0)["order_id"]);
            Assert.Equal(7, (int)reply.Parameters(0)["merchant_id"]);
            Assert.Contains("@merchant_id", reply.Sql(0));
        }

        [Fact]
        public void SmDepotSellTypeDeliveryAnswersTheTypeColumnsAndTheDynamicRows()
        {
            // Columns come from #tempColumn and rows from #tempMain; enddate is bound unwidened.
            var rows = new Dictionary<string, object> { ["#tempColumn"] = new[] { new { ColumnName = "补货" } }, ["#tempMain"] = new[] { new { depotid = "D1", znums = 5 } } };
            Reply reply = Ok(rows, "report.define.blsmdepotselltypedeliveryreport.register", Body(January));
            Assert.Equal("补货", (string)Message(reply)[0]["ColumnName"]);
            Assert.Equal("D1", (string)reply.DataJson[0]["depotid"]);
            Assert.Equal("2026-01-31", (string)reply.Parameters(0)["enddate"]);
        }

        [Fact]
        public void SmNeedMatchSellContrastAnswersTheSizesAndTheDynamicRows()
        {
            var rows = new Dictionary<string, object> { ["#tempsize"] = new[] { new { sizeid = "S" } }, ["#tempxq"] = new[] { new { depotid = "D1" } } };
            Reply reply = Ok(rows, "report.define.blsmneedmatchsellcontrastreport.register", Body(January));
            Assert.Equal("S", (string)Message(reply)[0]["sizeid"]);
            // An empty d_type list must not be written, since IN () is a SQL syntax error.
            Assert.DoesNotContain("a.[d_type] in ()", reply.Sql(0));
            Assert.Contains("case b.sizeid when", reply.Sql(0));
            Assert.Equal("D1", (string)reply.DataJson[0]["depotid"]);
            Assert.Equal("2026-01-01", (string)reply.Parameters(0)["begdate"]);
        }

        [Fact]
        public void StockSalesAddsAPairOfColumnsPerDepot()
        {
            // Each depot row adds columns containing its depot_id; the end date goes on the second
            // statement, widened.
            Reply reply = Ok(new { view_user_depot = new[] { new { depot_id = "D1", depot_name = "一店" } } }, "report.define.stocksalesreport.register", Body(January));
            Assert.Contains(Message(reply), c => ((string)c["FieldName"]).Contains("D1"));
            Assert.Contains("D1", reply.Sql(1));
            Assert.Equal("2026-01-31 23:59:59.997", (string)reply.Parameters(1)["enddater"]);
        }

        [Fact]
        public void StyleLableInfosHidesTheSupplierFromSuppliersAndReadsAStylesLabels()
        {
            Reply all = Ok(null, "report.define.stylelableinfos.register", Body(new { filter_code = "L1" }));
            // An ExternalUser with system.P1002023=1 does not see supplier_name.
            Reply supplier = Ok(null, "report.define.stylelableinfos.register", Body(new { filter_code = "L1" }), "user.UserType=ExternalUser", "system.P1002023=1");
            Assert.Contains(Message(all), c => (string)c["FieldName"] == "supplier_name");
            Assert.DoesNotContain(Message(supplier), c => (string)c["FieldName"] == "supplier_name");
            Assert.Equal("L1", (string)all.Parameters(0)["filter_code"]);

            // The label view returns its rows under data, bound by style_id.
            Reply labels = Ok(new { b_style_tmlabel = new[] { new { fieldlabel = "面料", content = "棉" } } }, "report.define.stylelablesinfos.register", Body(new { style_id = "S9" }));
            Assert.Equal("棉", (string)labels.DataJson["data"][0]["content"]);
            Assert.Equal("S9", (string)labels.Parameters(0)["style_id"]);
        }

        // ---- difference views over the selected bills ----

        [Theory]
        [InlineData("report.define.selldiffdata.register")]
        [InlineData("report.define.quotadiffdata.register")]
        [InlineData("report.define.tqmovediffdata.register")]
        [InlineData("report.define.kqmovediffdata.register")]
        [InlineData("report.define.indepotdiffdata.register")]
        [InlineData("report.define.plandiffdata.register")]
        [InlineData("report.define.makediffdata.register")]
        [InlineData("report.define.outindentchkdiffdata.register")]
        [InlineData("report.define.outindentapplydiffdata.register")]
        [InlineData("report.define.selltmboxdiffdata.register")]
        [InlineData("report.define.selljhtmboxdiffdata.register")]
        [InlineData("report.define.inventrydiffdata.register")]
        [InlineData("report.define.inventrydiff2ddata.register")]
        [InlineData("report.define.indepotcznoticediff.data")]
        [InlineData("report.define.outindentsetdiffdata.register")]
        public void DifferenceDataFillsATableForTheSelectedBills(string api)
        {
            // Each difference view gets two bill ids and answers a select from a tmp_ table.
            Reply reply = Ok(null, api, "data=[{\"id\":\"B1\"},{\"id\":\"B2\"}]");
            Assert.StartsWith("select * from tmp_", (string)reply.Result["Data"]);
            // Word 3 of Data is the table name; whitespace is stripped so the fill is matched as
            // INTO followed by that name.
            Assert.Contains("INTO" + reply.Data.Split(' ')[3], string.Concat(reply.AllSql.Split()));
            // The ids are inlined as N'B1',N'B2' in an IN list.
            Assert.Contains(reply.Statements, st => ((string)st["Sql"]).Replace(" ", "").Contains("IN(N'B1',N'B2')"));
            // An empty id list is refused; the error's last word is the message.
            Assert.Equal("请传入正确ID!", Host.Run(api, "data=[]").Error.Split(' ').Last());
        }

        [Fact]
        public void QuotaDifferenceCountsEachDemandLineOnceAndKeepsBillsWithoutReferenceRows()
        {
            // a demand bill's reference rows are summed per bill first; joined bare, each line repeats per row, and a bill with none drops
            string sql = Ok(null, "report.define.quotadiffdata.register", "data=[{\"id\":\"B1\"}]").Sql(0);
            // The pattern ends with a space, so only a bare join is refused; the summed subquery
            // names the table after FROM instead.
            Assert.DoesNotMatch(@"JOIN u_form_refsub ", sql);
            Assert.Contains("LEFT JOIN (SELECT code,SUM(xqph_nums) AS xqph_nums FROM u_form_refsub GROUP BY code) AS ref ON ref.code = a.id", sql);
        }

        [Theory]
        [InlineData("report.define.selltmboxdiffdata.register")]
        [InlineData("report.define.selljhtmboxdiffdata.register")]
        public void TmboxDifferenceCountsEachShippedLineAmountOnceHoweverManyBoxesHoldIt(string api)
        {
            // a line packed in two boxes joins two box rows: its amount, like its shipped quantity, is taken once
            string sql = Ok(null, api, "data=[{\"id\":\"B1\"}]").Sql(0);
            // Each MAX runs over rows that share one line, so the values come through unchanged: a
            // line of 3 at 10 packed in two boxes yields fhnums 3 and spsums 30.
            Assert.Contains("MAX(mainsub.nums) fhnums", sql);
            Assert.Contains("MAX(mainsub.s_price * mainsub.nums) spsums", sql);
        }

        [Fact]
        public void DifferencePluginsAndFieldsAnswerForTheSelectedBills()
        {
            foreach (string api in new[] { "report.define.selldiffdata.plugin.register", "report.define.indetdata.plugin.register",
                "report.define.outindentchkdiffdata.plugin.register", "report.define.outindentapplydiffdata.plugin.register" })
            {
                // The rows are given under the * key; each plugin must return nums 3 and inline
                // B1.
                Reply plugin = Ok(new Dictionary<string, object> { ["*"] = new[] { new { nums = 3 } } }, api, "data=[{\"id\":\"B1\"}]");
                Assert.Equal(3, (int)plugin.DataJson[0]["nums"]);
                Assert.Contains("N'B1'", plugin.AllSql);
            }
            // These plugins take a single bill_id, inlined as N'B5' in the first statement.
            foreach (string api in new[] { "report.define.outindentsqdiffdata.plugin.register", "report.define.outindentsetdiffdata.plugin.register" })
                Assert.Contains("N'B5'", Ok(null, api, "bill_id=B5").Sql(0));

            // The sell difference filter offers a cynums field.
            Assert.Equal("cynums", (string)Ok(null, "report.define.selldifffilter.register").DataJson.First(f => (string)f["FieldName"] == "cynums")["FieldName"]);
            // Each size row adds a field cy plus its id, captioned with the size name: Z1 and S
            // give cyZ1 shown as S.
            Reply sizes = Ok(new { view_user_style = new[] { new { id = "Z1", sizeid = "S" } } }, "report.define.inventrydiff2dfilter.register", "data=[{\"id\":\"B1\"}]");
            Assert.Contains(sizes.DataJson, f => (string)f["FieldName"] == "cyZ1" && (string)f["FieldText"] == "S");
        }
    }
}
