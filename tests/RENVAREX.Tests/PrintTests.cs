/*
 * Tests the print jobs and the print-format register by running each job through Host.Run and
 * inspecting the SQL statements and parameters it would issue, without a live database. Each call
 * passes the job's name and "key=value" arguments, and optionally a rows object naming tables and
 * the rows their lookups answer, so a test can steer a job into one branch. Ok wraps Host.Run for
 * the jobs expected to succeed and checks that every @variable a statement reads is bound or
 * declared. Filling then finds the statement that fills a given work table, and the tests assert
 * on its text and bindings. DataJson carries the names of the work tables the job filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RENVAREX.Tests
{
    /// <summary>The Print jobs (parts 001 and 013), each run through the host's dispatch. A print
    /// job fills work tables from the document and answers their names (main_table, sub_table, ...).</summary>
    public class PrintTests
    {
        /// <summary>
        /// A JSON list of two documents. The list jobs are expected to bind it to "id" as B1','B2,
        /// which means the ids are joined by a quote, comma and quote, and the SQL adds the outer
        /// quotes itself.
        /// </summary>
        const string Ids = "[{\"id\":\"B1\"},{\"id\":\"B2\"}]";

        /// <summary>
        /// Runs a job that must succeed. It passes the rows (null gives the lookups nothing) and
        /// the arguments through unchanged, and fails on any nonzero exit, showing the job's error
        /// as the message. It then checks the variable binding of every statement before handing
        /// the reply back, so each test that goes through Ok gets that check for free.
        /// </summary>
        static Reply Ok(object rows, params string[] args)
        {
            // Host.Run takes rows first. The error-path tests instead call the overload that takes
            // only arguments.
            Reply reply = Host.Run(rows, args);
            Assert.True(reply.Exit == 0, reply.Error);
            AssertBound(reply);
            return reply;
        }

        static readonly Regex Skipped = new Regex(@"--[^\n]*|/\*.*?\*/|'(?:[^']|'')*'", RegexOptions.Singleline);
        static readonly Regex Variable = new Regex(@"(?<![@\w])@(\w+)");

        /// <summary>Every @name a statement reads is one of its parameters or declared in it.</summary>
        static void AssertBound(Reply reply)
        {
            // A name counts as known if it is a parameter of the statement, with any leading @
            // trimmed, or if it appears on a line that starts at DECLARE. Any @name on that line
            // counts, including one in an initializer. Names are compared without regard to case,
            // and a failure shows the first 60 characters of the cleaned SQL.
            foreach (JObject statement in reply.Statements)
            {
                // Comments and literals are removed before the DECLARE scan too, so a DECLARE
                // written inside a comment binds nothing.
                string sql = Skipped.Replace((string)statement["Sql"], "''");
                var known = ((JObject)statement["Parameters"]).Properties().Select(p => p.Name.TrimStart('@'))
                    .Concat(Regex.Matches(sql, @"DECLARE[^\n]*", RegexOptions.IgnoreCase).Cast<Match>()
                        .SelectMany(d => Variable.Matches(d.Value).Cast<Match>().Select(m => m.Groups[1].Value))).ToList();
                foreach (Match used in Variable.Matches(sql))
                    Assert.True(known.Contains(used.Groups[1].Value, StringComparer.OrdinalIgnoreCase), "@" + used.Groups[1].Value + " is not bound in: " + new string(sql.Trim().Take(60).ToArray()));
            }
        }

        /// <summary>
        /// Returns the first statement whose SQL has INTO, whitespace and then the table name as a
        /// whole word. This catches both SELECT ... INTO and INSERT INTO. When several statements
        /// fill the same table, only the earliest is returned. The name goes into the pattern
        /// unescaped, which holds because table names here are word characters only.
        /// </summary>
        static JObject Filling(Reply reply, string table)
        {
            // Matching is case-insensitive, and \b keeps u_sell from matching inside u_sellsub.
            JObject fill = reply.Statements.FirstOrDefault(s => Regex.IsMatch((string)s["Sql"], @"\bINTO\s+" + table + @"\b", RegexOptions.IgnoreCase));
            Assert.True(fill != null, "nothing fills " + table);
            return fill;
        }

        /// <summary>
        /// Counts the statements whose SQL matches, case-insensitively. Without Multiline, a ^ in
        /// the pattern anchors to the start of the whole statement, so "^INSERT" counts only the
        /// statements that begin with an insert.
        /// </summary>
        static int Count(Reply reply, string pattern)
        {
            return reply.Statements.Count(s => Regex.IsMatch((string)s["Sql"], pattern, RegexOptions.IgnoreCase));
        }

        // ---- one job each: the document is read by its id into the tables the job names ----

        /// <summary>bound is "name=value" for a parameter of the statement that fills the first
        /// table.</summary>
        [Theory]
        [InlineData("business.print.outindent.ten.get", "B1", "u_outindent", "id=B1")]
        [InlineData("business.print.outindent.ten.get2", "{\"id\":\"B1\",\"box_id\":\"X1\"}", "u_tmbox", "box_id=X1")]
        [InlineData("business.print.outindentchk.ten.get", "B1", "u_outindentchk", "id=B1")]
        [InlineData("business.print.outindentsq.ten.get", "B1", "u_outindentsq", "id=B1")]
        [InlineData("business.print.outindentset.ten.get", "B1", "u_outindentset", "id=B1")]
        [InlineData("business.print.outindentset.ten2.get", "B1", "u_outindentset", "id=B1")]
        [InlineData("business.print.balance.get", "B1", "vip_balance", "id=B1")]
        [InlineData("business.print.depositreceipt.get", "B1", "u_retaildj", "id=B1")]
        [InlineData("business.print.depotdayknot.get", "", "u_retail", "user_id=U0001")]
        [InlineData("business.print.depotreceipt.get", "B1", "u_retail", "id=B1")]
        [InlineData("business.print.wholesale.order.ten.size.get", "B1", "u_order", "id=B1")]
        [InlineData("business.print.indent.ten.get", "B1", "u_indent", "id=B1")]
        [InlineData("business.print.wholesale.indent.ten.size.get", "B1", "u_indentsub", "id=B1")]
        [InlineData("business.print.indepot.ten.get", "B1", "u_indepot", "id=B1")]
        [InlineData("business.print.indepotplan.ten.get", "B1", "u_indepotplan", "id=B1")]
        [InlineData("business.print.inventory.ten.get", "B1", "u_inventory", "id=B1")]
        [InlineData("business.print.inventorycy.get", "B1", "u_inventorysub", "id=B1")]
        [InlineData("business.print.logisticsset.get", Ids, "u_express", "id=B1','B2")]
        [InlineData("business.print.msell.ten.get", "B1", "u_msell", "id=B1")]
        [InlineData("business.print.msellget.tenfive.get", "B1", "u_tmtake", "id=B1")]
        [InlineData("business.print.msellcy.ten.get", "B1", "u_msellsub", "id=B1")]
        [InlineData("business.print.msellplan.ten.get", "B1", "u_moveplan", "id=B1")]
        [InlineData("business.print.make.ten.get", "B1", "u_make", "id=B1")]
        [InlineData("business.print.merchant.cert.get", "B1", "u_certmch", "id=B1")]
        [InlineData("business.print.depot.cert.get", "B1", "u_certdpt", "id=B1")]
        [InlineData("business.print.dj.cert.get", "B1", "u_certmch", "id=B1")]
        [InlineData("business.print.merchant.statement.get", "{\"filter_merchant\":\"M1\",\"filter_begdate\":\"2026-01-01\",\"filter_enddate\":\"2026-01-31\"}", "u_certmch", "filter_merchant_id=M1")]
        [InlineData("business.print.supplier.cert.get", "B1", "u_certsup", "id=B1")]
        [InlineData("business.print.supplier.statement.get", "{\"filter_supplier\":\"P1\",\"filter_begdate\":\"2026-01-01\",\"filter_enddate\":\"2026-01-31\"}", "b_supplier", "filter_supplier=P1")]
        [InlineData("business.print.move.ten.get", "B1", "u_move", "id=B1")]
        [InlineData("business.print.moveget.tenfive.get", "B1", "u_tmtake", "id=B1")]
        [InlineData("business.print.movecy.ten.get", "B1", "u_movesub", "id=B1")]
        [InlineData("business.weixin.movein.print", "B1", "u_tmtake", "id=B1")]
        [InlineData("business.weixin.moveout.print", "B1", "u_tmtake", "id=B1")]
        [InlineData("business.print.moveplan.ten.get", "B1", "u_moveplan", "id=B1")]
        [InlineData("business.print.outdepot.ten.get", "B1", "u_outdepot", "id=B1")]
        [InlineData("business.print.outdepotplan.ten.get", "B1", "u_outdepotplan", "id=B1")]
        [InlineData("business.print.plan.ten.get", "B1", "u_plan", "id=B1")]
        [InlineData("business.print.plansked.ten.get", "B1", "u_plansked", "id=B1")]
        [InlineData("business.print.quota.ten.get", "B1", "u_quota", "id=B1")]
        [InlineData("business.print.retail.get", "B1", "u_retail", "id=B1")]
        [InlineData("business.print.sell.ten.get", "B1", "u_sell", "id=B1")]
        [InlineData("business.print.pick.tenfive.get", "B1", "u_sellsub", "id=B1")]
        [InlineData("business.print.merge.pick.ten.get", Ids, "u_sell", "id=B1','B2")]
        [InlineData("business.print.mergepick.tenfive.get", "B1", "u_selljhcode", "id=B1")]
        [InlineData("business.print.merge.mergepick.ten.get", Ids, "u_stylebox", "id=B1','B2")]
        [InlineData("business.print.mergepicksell.ten.get", "B1", "u_selljh", "jh_id=B1")]
        [InlineData("business.print.sellpickcy.get", "{\"id\":\"B1\"}", "u_sell", "id=B1")]
        [InlineData("business.print.selljhcy.get", "{\"id\":\"B1\"}", "u_selljh", "id=B1")]
        [InlineData("business.print.tmbox.ten.get", "B1", "u_tmbox", "id=B1")]
        [InlineData("business.print.selljh.tmbox.ten.get", "B1", "u_selljhcode", "id=B1")]
        [InlineData("business.print.tftmbox.ten.get", "B1", "u_outindentset", "id=B1")]
        [InlineData("business.print.rktmbox.ten.get", "B1", "u_indepot", "id=B1")]
        [InlineData("business.print.tctmbox.ten.get", "B1", "u_outdepot", "id=B1")]
        [InlineData("business.print.dftmbox.ten.get", "B1", "u_move", "id=B1")]
        [InlineData("business.print.kftmbox.ten.get", "B1", "u_msell", "id=B1")]
        [InlineData("business.print.pdtmbox.ten.get", "B1", "u_inventory", "id=B1")]
        [InlineData("business.print.xjselltmbox.ten.get", "B1", "u_sell", "id=B1")]
        [InlineData("business.print.xjselltmbox.ten2.get", "B1", "u_tmboxsub", "id=B1")]
        [InlineData("business.print.selltmboxdiffdata.get", Ids, "u_tmboxsub", "id=B1','B2")]
        [InlineData("business.print.pick.label.get", Ids, "u_stylebox", "id=B1','B2")]
        [InlineData("business.print.sellpick.label.get", "B1", "u_tmbox", "id=B1")]
        [InlineData("business.print.style.tmbox.merge.get", Ids, "u_styleboxsub", "id=B1','B2")]
        [InlineData("business.print.test.get", "B1", "u_indepotplan", "id=B1")]
        public void PrintJobFillsTheTablesItNamesFromTheDocument(string api, string id, string source, string bound)
        {
            // The id argument goes in as given, whether it is a bare id, a JSON object or the Ids
            // list. Every value of DataJson must name a table that some statement fills. The first
            // table in property order must read from the source table and bind the expected
            // parameter.
            Reply reply = Ok(null, api, "id=" + id);
            // DataJson is read as an object whose property values are table names, such as
            // main_table and sub_table.
            string[] tables = ((JObject)reply.DataJson).Properties().Select(p => (string)p.Value).ToArray();
            Assert.NotEmpty(tables);
            foreach (string table in tables) Filling(reply, table);
            JObject fill = Filling(reply, tables[0]);
            Assert.Matches(@"\b" + source + @"\b", (string)fill["Sql"]);
            // The bound value is split at its first '='. For "id=B1','B2" this gives the key "id"
            // and the expected value "B1','B2". For "box_id=X1" the fill must bind box_id to X1.
            // The key is looked up without an @.
            Assert.Equal(bound.Substring(bound.IndexOf('=') + 1), (string)fill["Parameters"][bound.Split('=')[0]]);
            // The inventorycy job is also checked on its second table, which must be filtered by
            // the @BillID parameter.
            if (api == "business.print.inventorycy.get") Assert.Contains("WHERE a.id=@BillID", (string)Filling(reply, tables[1])["Sql"]);
        }

        [Fact]
        public void MerchantStatementKeepsACustomerWithoutAccountRowsAndListsConfirmedDepositsOnly()
        {
            // The header comes from the customer row alone and must carry no formtype filter, so a
            // customer with no account rows still prints. The deposit lines are limited to sure>0.
            Reply reply = Ok(null, "business.print.merchant.statement.get", "id={\"filter_merchant\":\"M1\",\"filter_begdate\":\"2026-01-01\",\"filter_enddate\":\"2026-01-31\"}");
            string head = (string)Filling(reply, (string)reply.DataJson["main_table"])["Sql"];
            Assert.Contains("where b.id=@filter_merchant_id", head);
            Assert.DoesNotContain("where a.formtype", head);
            Assert.Contains("b.merchant_id=@filter_merchant_id and b.sure>0", (string)Filling(reply, (string)reply.DataJson["sub_table"])["Sql"]);
        }

        [Fact]
        public void LogisticsSheetMatchesEachIdOfTheList()
        {
            // The list-matching text below is T-SQL literals. ''',''' is the string ',' and a
            // comma between two quotes. With @id = B1','B2 the expression yields ','B1','B2',' so
            // that each id can be found between its delimiters.
            Reply reply = Ok(null, "business.print.logisticsset.get", "id=" + Ids);
            JObject fill = Filling(reply, (string)reply.DataJson["main_table"]);
            Assert.Contains("''',''' + @id + ''','''", (string)fill["Sql"]);
            Assert.Contains("inner join #setdpt sdpt on a.setdepot_id = sdpt.id", (string)fill["Sql"]);
            Assert.Contains("inner join #getdpt gdpt on a.depot_id = gdpt.id", (string)fill["Sql"]);
            // No power_user_id argument is passed, so U0001 is the running user's id, the same
            // value the format and user-default tests expect.
            Assert.Equal("U0001", (string)fill["Parameters"]["power_user_id"]);
        }

        /// <summary>A size past the group's last column lands in that column, and a style and colour
        /// split by discount or settlement price carries its own amounts on each row.</summary>
        [Theory]
        [InlineData("business.print.plansked.seven.risesget", "7")]
        [InlineData("business.print.indepotplan.seven.risesget", "7")]
        [InlineData("business.print.outindentchk.ten.risesget", "10")]
        [InlineData("business.print.msell.seven.risesget", "7")]
        public void SizeGroupPrintKeepsEveryLineAndTotalsEachPriceRow(string api, string last)
        {
            // The sub_table fill is expected to move any size past the group's last column into
            // 'Size'+last (Size7 for seven-column groups, Size10 for ten) instead of deleting
            // those lines. It must group by discount and s_price, and sum nums*x_price per row.
            Reply reply = Ok(null, api, "id=B1");
            string fill = (string)Filling(reply, (string)reply.DataJson["sub_table"])["Sql"];
            Assert.Contains("UPDATE #Temp SET KeyId = 'Size" + last + "'", fill);
            Assert.DoesNotContain("DELETE A FROM #Temp", fill);
            Assert.Contains("a.colorid,a.discount,a.s_price", fill);
            Assert.Contains("SUM(a.nums*a.x_price) AS xpsums", fill);
        }

        [Fact]
        public void StyleGroupPrintSumsEachRowOfAStyleAndColourOnItsOwn()
        {
            // The seven-size style groups split a style and colour into one row per discount and
            // settlement price. The merged two-dimension pick adds the document code and depot
            // ahead of those keys.
            foreach (string api in new[] { "business.print.quota.seven.risesget", "business.print.outindentsq.seven.risesget" })
            {
                Reply reply = Ok(null, api, "id=B1");
                string fill = (string)Filling(reply, (string)reply.DataJson["sub_table"])["Sql"];
                Assert.Contains("GROUP BY a.styleid,a.colorid,a.discount,a.s_price", fill);
                Assert.Contains("UPDATE #Temp SET KeyId = 'Size7'", fill);
            }
            Reply merged = Ok(null, "business.print.merge.pick.twodimen.get", "id=" + Ids);
            Assert.Contains("GROUP BY a.code,a.depotid,a.depot_name,a.styleid,a.colorid,a.discount,a.s_price", (string)Filling(merged, (string)merged.DataJson["sub_table"])["Sql"]);
        }

        [Fact]
        public void SupplierStatementTakesEachVoucherLineItsOwnAmounts()
        {
            // Each voucher line keeps its own st_zy, yfsums and yssums, with znums fixed at 0 in
            // that select.
            Reply reply = Ok(null, "business.print.supplier.statement.get", "id={\"filter_supplier\":\"P1\",\"filter_begdate\":\"2026-01-01\",\"filter_enddate\":\"2026-01-31\"}");
            Assert.Contains("b.st_zy,0 AS znums,b.yfsums,b.yssums,", (string)Filling(reply, (string)reply.DataJson["sub_table"])["Sql"]);
        }

        [Fact]
        public void FlatRetailSheetSumsTheLinesOfOneSizeAndPriceIntoOneRow()
        {
            // The flat retail sheet must sum quantity and settled amount per group, so several
            // lines of one size and price print as one row.
            Reply reply = Ok(null, "business.print.retail.One.get", "id=B1");
            string fill = (string)Filling(reply, (string)reply.DataJson["main_table"])["Sql"];
            Assert.Contains("SUM(b.nums) AS 数量,", fill);
            Assert.Contains("SUM(b.nums*b.s_price) AS 结算金额", fill);
            // CRLF is turned into LF and a newline is appended, so a raw ",b.nums" at a line end,
            // including the very end of the statement, is caught. For example "x,b.nums\r\nFROM"
            // becomes "x,b.nums\nFROM" and fails.
            Assert.DoesNotContain(",b.nums\n", fill.Replace("\r", "") + "\n");
        }

        [Fact]
        public void BoxPrintNamesEachDepotByItsFullNameElseItsShortName()
        {
            // The box print's sender (d) and receiver (c) must each use the full name when it is
            // non-empty after ISNULL, and otherwise the short name.
            Reply reply = Ok(null, "business.print.tftmbox.ten.get", "id=B1");
            string header = (string)Filling(reply, (string)reply.DataJson["main_table"])["Sql"];
            Assert.Contains("CASE WHEN ISNULL(d.f_name,'')!='' THEN d.f_name ELSE d.s_name END AS 寄件公司", header);
            Assert.Contains("CASE WHEN ISNULL(c.f_name,'')!='' THEN c.f_name ELSE c.s_name END AS 收件公司", header);
            // The other box layouts are checked only for the receiver, and for the absence of the
            // reversed short-name-first form for d.
            foreach (string api in new[] { "business.print.dftmbox.tenfive.get", "business.print.pdtmbox.tenfive.get", "business.print.tftmbox.seven.get" })
            {
                Reply box = Ok(null, api, "id=B1");
                string fill = (string)Filling(box, (string)box.DataJson["main_table"])["Sql"];
                Assert.Contains("CASE WHEN ISNULL(c.f_name,'')!='' THEN c.f_name ELSE c.s_name END AS 收件公司", fill);
                Assert.DoesNotContain("THEN d.s_name ELSE d.f_name", fill);
            }
        }

        [Fact]
        public void SevenSizeBoxPrintNamesEachItemByTheBoxLineEvenWithoutItsOrderLine()
        {
            // A LEFT JOIN to the clothing table from the box line keeps a box line whose item has
            // no matching order line.
            Reply reply = Ok(null, "business.print.tmbox.seven.get", "id=B1");
            Assert.Contains("LEFT JOIN dbo.b_clothing d ON d.id=b.clothing_id", (string)Filling(reply, (string)reply.DataJson["sub_table"])["Sql"]);
        }

        [Fact]
        public void BoxPrintBlanksThePricesAndTheirAmountsTheUserMayNotSee()
        {
            // Each blanking update has no real filter (WHERE 1=1), so it clears the listed columns
            // on every row of the job's own sub_table. The argument names are spelled as the jobs
            // read them.
            Reply box = Ok(null, "business.print.kftmbox.ten.get", "id=B1", "user.byViewpirce=false");
            Assert.Contains("UPDATE " + (string)box.DataJson["sub_table"] + " SET 原价=@原价,现价=@现价,原价金额=@原价金额,现价金额=@现价金额 WHERE 1=1", box.AllSql);
            Reply bySalePrice = Ok(null, "business.print.xjselltmbox.ten2.get", "id=B1", "user.byViewpirce=false");
            Assert.Contains("UPDATE " + (string)bySalePrice.DataJson["sub_table"] + " SET x_price=@x_price,xpsums=@xpsums WHERE 1=1", bySalePrice.AllSql);
            Reply move = Ok(null, "business.print.dftmbox.seven.get", "id=B1", "user.byViewcost=false");
            Assert.Contains("UPDATE " + (string)move.DataJson["sub_table"] + " SET 结算价=@结算价,结算金额=@结算金额 WHERE 1=1", move.AllSql);
        }

        [Fact]
        public void MergedBoxPrintsMatchEachIdOfTheQuotedList()
        {
            // The difference sheet matches each main.id, converted to NVARCHAR(MAX), between
            // delimiters within the quoted list. cynums is the document line quantity less the
            // boxed quantity, and ISNULL makes it the full quantity when nothing is boxed.
            Reply diff = Ok(null, "business.print.selltmboxdiffdata.get", "id=" + Ids);
            string fill = (string)Filling(diff, (string)diff.DataJson["main_table"])["Sql"];
            Assert.Contains("''',''' + CONVERT(NVARCHAR(MAX), main.id) + ''',''', ''',''' + @id + ''','''", fill);
            Assert.Contains("mainsub.nums - ISNULL(SUM ( tmboxsub.nums ), 0) cynums", fill);
            Reply label = Ok(null, "business.print.pick.label.get", "id=" + Ids);
            Assert.Contains("''',''' + @id + ''','''", (string)Filling(label, (string)label.DataJson["main_table"])["Sql"]);
        }

        // ---- the template register and lookup ----

        [Fact]
        public void PrintInfoNeedsTheFormTypeAndTheCaseNumber()
        {
            // The formtype check comes first: with only casenumber the first error is returned,
            // and with only formtype the second.
            Assert.Equal("没有定义业务类别！", Host.Run("business.print.info.item.get", "casenumber=0004").Error);
            Assert.Equal("没有定义格式编号！", Host.Run("business.print.info.item.get", "formtype=1001").Error);
        }

        [Fact]
        public void PrintInfoAnswersTheFormatOfTheTypeAndNumber()
        {
            // The rows stand in for the stored format that the lookup answers. Both arguments must
            // be bound as strings, so "0004" keeps its leading zeros.
            Reply reply = Ok(new { s_formprn = new[] { new { code = 1001, prn_code = "0004", name = "入库单" } } }, "business.print.info.item.get", "formtype=1001", "casenumber=0004");
            Assert.Equal("入库单", (string)reply.DataJson["name"]);
            Assert.Equal("1001", (string)reply.Parameters(0)["formtype"]);
            Assert.Equal("0004", (string)reply.Parameters(0)["casenumber"]);
        }

        [Fact]
        public void RegisterAddsInOneTransactionOnlyTheFormatsNotYetStored()
        {
            // With no rows, every existence check finds nothing. The checks and inserts must
            // therefore match one for one, inside one BEGIN/COMMIT pair.
            Reply fresh = Ok(null, "business.print.system.register");
            Assert.Equal("BEGIN TRANSACTION", fresh.Sql(0).Trim());
            Assert.Equal("COMMIT TRANSACTION", fresh.Sql(fresh.Statements.Length - 1).Trim());
            Assert.Equal(Count(fresh, @"^select \* from s_formprn where code=@code and prn_code=@prn_code"), Count(fresh, "^INSERT INTO s_formprn"));
            // Statement 0 is BEGIN TRANSACTION and statement 1 the first existence check, so
            // statement 2 is the first insert. Its printfile is built from code and prn_code, as
            // in PRN1001-0004.xml.
            JObject first = fresh.Parameters(2);
            Assert.Equal(1001, (int)first["code"]);
            Assert.Equal("0004", (string)first["prn_code"]);
            Assert.Equal("business.print.indepot.ten.get", (string)first["apicode"]);
            Assert.Equal("/UploadFiles/print/PRN1001-0004.xml", (string)first["printfile"]);
            Assert.Equal(1, (int)first["states"]);
            Assert.False((bool)first["bydefault"]);
            // When the check answers a row, the format counts as stored and no INSERT is issued at
            // all.
            Reply again = Ok(new { s_formprn = new[] { new { id = "F1" } } }, "business.print.system.register");
            Assert.Equal(0, Count(again, "^INSERT"));
        }

        // ---- template management ----

        [Fact]
        public void DefaultFormatIsTheUsersOwnElseTheSystemsOfTheMenusType()
        {
            // With no rows, the user's own format is looked up first by user_id. The second
            // statement then falls back to the format with bydefault=1 for code 1013.
            Reply none = Ok(null, "business.printdesigner.item.get", "code=1013");
            Assert.Equal("U0001", (string)none.Parameters(0)["user_id"]);
            Assert.Contains("ISNULL(a.bydefault,0)=1", none.Sql(1));
            Assert.Equal(1013, (int)none.Parameters(1)["code"]);
            // When the user's own format is found, it is answered after the first statement.
            // MenuId 1022006 makes the lookup use code 1050 instead of the code sent.
            Reply own = Ok(new { s_formprn = new[] { new { id = "F1" } } }, "business.printdesigner.item.get", "code=1013", "user.MenuId=1022006");
            Assert.Equal("F1", (string)own.DataJson["id"]);
            Assert.Single(own.Statements);
            Assert.Equal(1050, (int)own.Parameters(0)["code"]);
        }

        [Fact]
        public void StockingSheetTakesTheStoresFormatFirst()
        {
            // Code 1045 with a depot filter tries the store's format first, joining on
            // t1.p1019=a.name and binding depot_id D1. A found row ends the job after that one
            // statement.
            Reply reply = Ok(new { s_formprn = new[] { new { id = "F9" } } }, "business.printdesigner.item.get", "code=1045", "filter_depot=D1");
            Assert.Equal("F9", (string)reply.DataJson["id"]);
            Assert.Single(reply.Statements);
            Assert.Contains("t1.p1019=a.name", reply.Sql(0));
            Assert.Equal("D1", (string)reply.Parameters(0)["depot_id"]);
        }

        [Fact]
        public void FormatListKeepsToTheTypeAndTheFiltersSent()
        {
            // Only the filters that were sent are added as conditions: filter_default is absent
            // here, and filter_states is bound as the integer 1 parsed from "1". DataJson is an
            // array of the rows.
            Reply reply = Ok(new { s_formprn = new[] { new { id = "F1" } } }, "business.printdesigner.list.get", "code=1013", "filter_states=1");
            Assert.Equal("F1", (string)reply.DataJson[0]["id"]);
            Assert.Contains(" and code=@code", reply.Sql(0));
            Assert.Contains(" and states=@filter_states", reply.Sql(0));
            Assert.DoesNotContain("@filter_default", reply.Sql(0));
            Assert.Equal(1, (int)reply.Parameters(0)["filter_states"]);
        }

        [Fact]
        public void AddingAFormatNeedsANameAndAFreeNumber()
        {
            // A body with no name is refused before any lookup. When the lookup by id answers a
            // row the add is refused with no INSERT. With no rows the insert is statement 1, and
            // cr_name is the running user's name.
            string body = "data={\"id\":\"F2\",\"name\":\"装箱单\",\"code\":1013,\"prn_code\":\"0009\"}";
            Assert.Equal("名称不能为空！", Host.Run("business.printdesigner.item.add", "data={\"id\":\"F2\"}").Error);
            Reply taken = Host.Run(new { s_formprn = new[] { new { id = "F1" } } }, "business.printdesigner.item.add", body);
            Assert.Equal("打印格式编号重复，不允许此操作！", taken.Error);
            Assert.Equal(0, Count(taken, "^INSERT"));
            Reply added = Ok(null, "business.printdesigner.item.add", body);
            Assert.Equal("F2", (string)added.Parameters(0)["id"]);
            Assert.StartsWith("INSERT INTO s_formprn", added.Sql(1));
            Assert.Equal("装箱单", (string)added.Parameters(1)["name"]);
            Assert.Equal("管理员", (string)added.Parameters(1)["cr_name"]);
        }

        [Fact]
        public void EditingAFormatWritesItsRowButNotItsId()
        {
            // The id reaches the UPDATE only through where_id. The where_ prefix keeps the WHERE
            // value apart from the SET values, so the id column itself is never rewritten.
            Reply reply = Ok(null, "business.printdesigner.item.edit", "data={\"id\":\"F1\",\"name\":\"N\",\"code\":1013,\"prn_code\":\"0009\"}");
            Assert.Equal("F1", (string)reply.Parameters(0)["id"]);
            Assert.StartsWith("UPDATE s_formprn SET states=@states,prn_code=@prn_code,name=@name", reply.Sql(1));
            Assert.EndsWith("WHERE id=@where_id", reply.Sql(1));
            Assert.Equal("F1", (string)reply.Parameters(1)["where_id"]);
        }

        [Fact]
        public void DeletingOrSwitchingAFormatNeedsItsId()
        {
            // Both the delete and the state switch key on id. states arrives as "0" and must be
            // bound as the integer 0.
            Assert.Equal("id不能为空！", Host.Run("business.printdesigner.item.del").Error);
            Assert.Equal("DELETE FROM s_formprn WHERE id=@id", Ok(null, "business.printdesigner.item.del", "id=F1").Sql(0));
            Reply states = Ok(null, "business.printdesigner.states.edit", "id=F1", "states=0");
            Assert.Equal("UPDATE s_formprn SET states=@states WHERE id=@where_id", states.Sql(0));
            Assert.Equal(0, (int)states.Parameters(0)["states"]);
        }

        [Fact]
        public void SystemDefaultIsClearedForTheTypeBeforeOneIsSet()
        {
            // bydefault is first cleared for every format of the code (statement 1) and then set
            // on the chosen id (statement 2), before COMMIT (statement 3). In the opposite order
            // the clear would also wipe the new default.
            Reply reply = Ok(null, "business.printdesigner.default.edit", "id=F1", "code=1013");
            Assert.Equal("UPDATE s_formprn SET bydefault=@bydefault WHERE code=@where_code", reply.Sql(1));
            Assert.False((bool)reply.Parameters(1)["bydefault"]);
            Assert.Equal("UPDATE s_formprn SET bydefault=@bydefault WHERE id=@where_id", reply.Sql(2));
            Assert.True((bool)reply.Parameters(2)["bydefault"]);
            Assert.Equal("COMMIT TRANSACTION", reply.Sql(3));
        }

        [Fact]
        public void UserDefaultFormatIsAddedChangedOrCleared()
        {
            // A missing prn_id is refused. With no s_formprnuser row the default is inserted for
            // user U0001.
            Assert.Equal("格式文件不能为空！", Host.Run("business.printset.user.default.set", "form_code=1013").Error);
            Reply added = Ok(null, "business.printset.user.default.set", "form_code=1013", "prn_id=F1");
            Assert.StartsWith("INSERT INTO s_formprnuser", added.Sql(1));
            Assert.Equal("U0001", (string)added.Parameters(1)["user_id"]);
            // When an s_formprnuser row exists, the job updates that row by its id (U1) instead of
            // inserting.
            var mine = new { s_formprnuser = new[] { new { id = "U1" } } };
            Reply changed = Ok(mine, "business.printset.user.default.set", "form_code=1013", "prn_id=F2");
            Assert.Equal("U1", (string)changed.Parameters(1)["where_id"]);
            Assert.Equal("F2", (string)changed.Parameters(1)["prn_id"]);
            // With user_clear_prn=1 the user's row is deleted instead of updated. There are only
            // two statements, the lookup and the delete.
            Reply cleared = Ok(mine, "business.printset.user.default.set", "form_code=1013", "prn_id=F2", "user_clear_prn=1");
            Assert.StartsWith("delete from s_formprnuser", cleared.Sql(1));
            Assert.Equal(2, cleared.Statements.Length);
        }

        // ---- rules the print jobs rest on ----

        [Fact]
        public void PickSheetTakesTheCourierFromTheLogisticsRowElseFromTheDepots()
        {
            // When a u_logistics row answers for the document, the header (statement 2)
            // inner-joins it and prints its exp_number. Without one, logistics is not touched and
            // the receiver comes from the depot row c.
            string shipped = Ok(new { u_logistics = new[] { new { code = "B1" } } }, "business.print.pick.tenfive.get", "id=B1").Sql(2);
            Assert.Contains("INNER JOIN u_logistics e ON a.id=e.code", shipped);
            Assert.Contains("e.exp_number AS 快递单号", shipped);
            string unshipped = Ok(null, "business.print.pick.tenfive.get", "id=B1").Sql(2);
            Assert.DoesNotContain("u_logistics", unshipped);
            Assert.Contains("c.st_lx_name AS 收件人", unshipped);
            Assert.Contains("CASE WHEN ISNULL(c.f_name,'')!='' THEN c.f_name ELSE c.s_name END AS 收件公司", unshipped);
            // These pick layouts must apply the full-else-short name rule to both sender (b) and
            // receiver (c).
            foreach (string api in new[] { "business.print.pick.onediom.get", "business.print.pick.ten.order1.get" })
            {
                string header = Ok(null, api, "id=B1").Sql(2);
                Assert.Contains("CASE WHEN ISNULL(b.f_name,'')!='' THEN b.f_name ELSE b.s_name END AS 寄件公司", header);
                Assert.Contains("CASE WHEN ISNULL(c.f_name,'')!='' THEN c.f_name ELSE c.s_name END AS 收件公司", header);
            }
            // The merged pick uses a LEFT JOIN, so a document without a logistics row still
            // prints.
            Reply merged = Ok(new { u_logistics = new[] { new { code = "B1" } } }, "business.print.merge.pick.ten.get", "id=" + Ids);
            Assert.Contains("LEFT JOIN u_logistics j ON a.id=j.code", (string)Filling(merged, (string)merged.DataJson["main_table"])["Sql"]);
        }

        [Fact]
        public void PrintBlanksTheCostsAndPricesTheUserMayNotSee()
        {
            // Without the rights arguments no UPDATE is issued, so the rights count as granted by
            // default.
            Assert.Equal(0, Count(Ok(null, "business.print.pick.tenfive.get", "id=B1"), "^UPDATE"));
            // With both rights off, statements 4 to 7 blank cost on main, cost on sub, price on
            // main and price on sub, in that order.
            Reply reply = Ok(null, "business.print.pick.tenfive.get", "id=B1", "user.byViewcost=false", "user.byViewpirce=false");
            string main = (string)reply.DataJson["main_table"], sub = (string)reply.DataJson["sub_table"];
            Assert.Equal("UPDATE " + main + " SET jcsums=@jcsums WHERE 1=1", reply.Sql(4));
            Assert.Equal("UPDATE " + sub + " SET 成本价=@成本价,成本金额=@成本金额 WHERE 1=1", reply.Sql(5));
            Assert.Equal("UPDATE " + main + " SET jpsums=@jpsums WHERE 1=1", reply.Sql(6));
            Assert.Equal("UPDATE " + sub + " SET 原价=@原价,现价=@现价,原价金额=@原价金额 WHERE 1=1", reply.Sql(7));
            // For the rises and merged pick variants only the cost right is off. The listed price
            // amounts are blanked too, and sub_znums is never blanked.
            Reply rises = Ok(null, "business.print.mergepick.tenfive.risesget", "id=B1", "user.byViewcost=false");
            Assert.Contains("UPDATE " + (string)rises.DataJson["main_table"] + " SET jcsums=@jcsums,jpsums=@jpsums WHERE 1=1", rises.AllSql);
            Assert.Contains("UPDATE " + (string)rises.DataJson["sub_table"] + " SET 成本=@成本,成本金额=@成本金额,原价金额=@原价金额 WHERE 1=1", rises.AllSql);
            Reply merged = Ok(null, "business.print.mergepick.tenfive.get", "id=B1", "user.byViewcost=false");
            Assert.Contains("UPDATE " + (string)merged.DataJson["main_table"] + " SET jcsums=@jcsums WHERE 1=1", merged.AllSql);
            Assert.DoesNotContain("sub_znums=@", rises.AllSql + merged.AllSql);
        }

        /// <summary>Each column the blanking sets is one that the SELECT ... INTO named (a.* aside).</summary>
        [Theory]
        [InlineData("business.print.indent.ten.get")]
        [InlineData("business.print.indepot.seven.risesget")]
        [InlineData("business.print.pick.ten.get")]
        [InlineData("business.print.mergepick.tenfive.risesget")]
        [InlineData("business.print.plansked.ten.get")]
        [InlineData("business.print.retail.get")]
        [InlineData("business.print.tmbox.ten.get")]
        public void PrintBlanksOnlyColumnsItsTablesHold(string api)
        {
            // Finds each blanking statement, meaning one whose whole text is UPDATE t SET ...
            // WHERE 1=1. It cuts the fill of t down to the select list of the SELECT ... INTO that
            // creates it. Each SET column must then be named in that list.
            Reply reply = Ok(null, api, "id=B1", "user.byViewcost=false", "user.byViewpirce=false");
            var blanks = reply.Statements.Select(s => Regex.Match((string)s["Sql"], @"^UPDATE (\w+) SET (.*) WHERE 1=1$")).Where(m => m.Success).ToList();
            Assert.NotEmpty(blanks);
            foreach (Match blank in blanks)
            {
                string fill = (string)Filling(reply, blank.Groups[1].Value)["Sql"];
                // The fill is cut at INTO t, and then from the last line that starts with SELECT.
                // This leaves the select list of that SELECT, even when earlier SELECTs precede it
                // in the same statement.
                fill = fill.Substring(0, Regex.Match(fill, @"\bINTO\s+" + blank.Groups[1].Value + @"\b", RegexOptions.IgnoreCase).Index);
                fill = fill.Substring(Regex.Matches(fill, @"^\s*SELECT\b", RegexOptions.Multiline | RegexOptions.IgnoreCase).Cast<Match>().Last().Index);
                // A list with .* can hold any column, so it cannot be checked by name.
                if (fill.Contains(".*")) continue;
                // Splitting on ',' and then '=' takes the column names out of
                // "jcsums=@jcsums,jpsums=@jpsums". Each name must follow AS, a dot or a comma,
                // with optional brackets, and end at a comma or line end. For example, "SUM(...)
                // AS jcsums," passes.
                foreach (string column in blank.Groups[2].Value.Split(',').Select(a => a.Split('=')[0]))
                    Assert.True(Regex.IsMatch(fill, @"(\bAS\s+|[.,]\s*)\[?" + column + @"\]?\s*(,|$)", RegexOptions.Multiline | RegexOptions.IgnoreCase), api + ": " + column + " is not a column of " + blank.Groups[1].Value);
            }
        }

        /// <summary>Without the rights, an amount that shows a hidden cost or price is blanked too,
        /// in a column its table holds.</summary>
        [Theory]
        [InlineData("business.print.outindent.seven.get", "B1", "现价金额")]
        [InlineData("business.print.plan.seven.get", "B1", "成本金额")]
        [InlineData("business.print.plan.ten.get", "B1", "成本金额")]
        [InlineData("business.print.selljhcy.get", "{\"id\":\"B1\"}", "大写总额")]
        [InlineData("business.print.moveget.tenfive.get", "B1", "sub_xpsums")]
        public void PrintBlanksEachAmountThatShowsAHiddenCostOrPrice(string api, string id, string column)
        {
            // The column may come first or after other columns in the SET list, because of (.*,)?.
            // The table that update names must have that column as an AS alias in its fill.
            Reply reply = Ok(null, api, "id=" + id, "user.byViewcost=false", "user.byViewpirce=false");
            Match blank = reply.Statements.Select(s => Regex.Match((string)s["Sql"], @"^UPDATE (\w+) SET (.*,)?" + column + "=@")).FirstOrDefault(m => m.Success);
            Assert.True(blank != null, column + " is not blanked");
            Assert.Matches(new Regex(@"\bAS\s+" + column + @"\b", RegexOptions.IgnoreCase), (string)Filling(reply, blank.Groups[1].Value)["Sql"]);
        }

        [Fact]
        public void MergedPickOfDocumentsFromSeveralDepotsIsRefused()
        {
            // When the distinct count of setdepot_id is answered as 2, the job refuses. The count
            // query inlines the ids as a quoted IN list.
            Reply sell = Host.Run(new { u_sell = new[] { new { number = 2 } } }, "business.print.mergepick.onedpt.twodimen.get", "id=" + Ids);
            Assert.Equal("所选单据存在多个发货地！", sell.Error);
            Assert.Contains("COUNT(DISTINCT setdepot_id) AS number FROM u_sell WHERE id IN ('B1','B2')", sell.Sql(0));
            Reply merged = Host.Run(new { u_selljh = new[] { new { number = 2 } } }, "business.print.merge.mergepick.ten.get", "id=" + Ids);
            Assert.Equal("所选单据存在多个发货地！", merged.Error);
            Assert.Contains("FROM u_selljh WHERE id IN ('B1','B2')", merged.Sql(0));
        }

        [Fact]
        public void MergedPickQuotesEachIdOfTheList()
        {
            // An id holding a quote must be doubled inside the inlined IN list, so B'1 appears as
            // 'B''1' and never as 'B'1'.
            Reply reply = Ok(null, "business.print.mergepick.onedpt.twodimen.get", "id=[{\"id\":\"B'1\"},{\"id\":\"B2\"}]");
            Assert.Contains("IN ('B''1','B2')", reply.AllSql);
            Assert.DoesNotContain("'B'1'", reply.AllSql);
        }

        [Fact]
        public void MergedPickBindsItsIdList()
        {
            // The mergepicksell job also reads its document ids from u_selljh, so only it is given
            // those rows.
            var sellIds = new { u_selljh = new[] { new { id = "B'1" }, new { id = "B2" } } };
            foreach (string api in new[] { "business.print.merge.pick.ten.get", "business.print.merge.pick.twodimen.get", "business.print.merge.pick.twodimen.getorder1", "business.print.merge.mergepick.ten.get", "business.print.mergepicksell.ten.get" })
            {
                Reply reply = Ok(api.Contains("mergepicksell") ? sellIds : null, api, "id=[{\"id\":\"B'1\"},{\"id\":\"B2\"}]");
                Assert.DoesNotContain("'B'1'", reply.AllSql);
                // Where the list is bound rather than inlined, the parameter keeps the quote as is
                // (B'1','B2), because a parameter value is not parsed as SQL.
                Assert.Contains(reply.Statements, s => ((string)s["Sql"]).Contains("''',''' + @id + '''") && (string)s["Parameters"]["id"] == "B'1','B2");
            }
        }

        [Fact]
        public void PickLogisticsSheetReadsTheDocumentOfTheMenu()
        {
            // The menu picks the document table joined to the logistics row: 1021003 joins u_sell
            // and 1021012 joins u_selljh. Menu 1 reads no logistics at all.
            Reply sell = Ok(null, "business.print.logistics.jh.get", "id=L1", "user.MenuId=1021003");
            Assert.Contains("INNER JOIN dbo.u_sell AS b ON a.code = b.id", sell.AllSql);
            Assert.Equal("L1", (string)sell.Parameters(1)["id"]);
            Assert.Contains("INNER JOIN dbo.u_selljh AS b ON a.code = b.id", Ok(null, "business.print.logistics.jh.get", "id=L1", "user.MenuId=1021012").AllSql);
            Assert.DoesNotContain("u_logistics", Ok(null, "business.print.logistics.jh.get", "id=L1", "user.MenuId=1").AllSql);
        }

        [Fact]
        public void TopUpReceiptTakesTheIdFromAnObjectToo()
        {
            // The first statement is skipped. Each later one must bind the id taken from the JSON
            // object, not the raw object text.
            Reply reply = Ok(null, "business.print.balance.get", "id={\"id\":\"B7\"}");
            Assert.All(reply.Statements.Skip(1), s => Assert.Equal("B7", (string)s["Parameters"]["id"]));
        }

        [Fact]
        public void StyleBoxMergeSheetMarksEachBoxPrinted()
        {
            // One UPDATE of u_stylebox per listed id, issued in list order with print_number 1.
            Reply reply = Ok(null, "business.print.style.tmbox.merge.get", "id=" + Ids);
            JObject[] marks = reply.Statements.Where(s => ((string)s["Sql"]).StartsWith("UPDATE u_stylebox SET")).ToArray();
            Assert.Equal(new[] { "B1", "B2" }, marks.Select(s => (string)s["Parameters"]["where_id"]));
            Assert.All(marks, s => Assert.Equal(1, (int)s["Parameters"]["print_number"]));
        }

        [Fact]
        public void ImagePrintStoresAPlaceholderForAPictureThatCannotBeHad()
        {
            // A dictionary is used because the rows key and the picture column name are not C#
            // identifiers.
            var rows = new Dictionary<string, object> { ["tmp_*"] = new[] { new Dictionary<string, object> { ["style_id"] = "S1", ["图片"] = "http://127.0.0.1:9/S1.jpg" } } };
            Reply reply = Ok(rows, "business.print.make.sevenbyimage.get", "id=B1");
            string sub = (string)reply.DataJson["sub_table"];
            // The sub table gets an IMAGE column added. The last statement stores a picture for
            // style S1 read from that table, and the test expects the placeholder value "AA==" as
            // imgBytesIn when the picture cannot be fetched.
            Assert.Contains("ALTER TABLE " + sub + " ADD image_url IMAGE", reply.AllSql);
            JObject store = reply.Statements.Last();
            Assert.Contains("FROM " + sub + " AS a", (string)store["Sql"]);
            Assert.Equal("S1", (string)store["Parameters"]["style_id"]);
            Assert.Equal("AA==", (string)store["Parameters"]["imgBytesIn"]);
        }

        [Fact]
        public void MallReceiptPrintsTheOrderUntilItsRetailBillIsSettled()
        {
            // With no settled retail bill the receipt reads the order tables and binds the order
            // id O1 in statements 0 and 2.
            Reply open = Ok(null, "business.print.depotreceipt.get", "id=O1", "user.MenuId=2001002");
            Assert.Equal("O1", (string)open.Parameters(0)["id"]);
            Assert.Contains("FROM dbo.u_orderskfs", open.AllSql);
            Assert.Equal("O1", (string)open.Parameters(2)["id"]);
            // When u_retail answers a row for the order, the receipt switches to the retail tables
            // and binds that bill's id, R9, instead of the order id.
            Reply settled = Ok(new { u_retail = new[] { new { id = "R9", d_type = "9" } } }, "business.print.depotreceipt.get", "id=O1", "user.MenuId=2001002");
            Assert.Contains("FROM dbo.u_retailskfs", settled.AllSql);
            Assert.DoesNotContain("u_orderskfs", settled.AllSql);
            Assert.Equal("R9", (string)settled.Parameters(2)["id"]);
        }
    }
}
