using System;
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
        const string Ids = "[{\"id\":\"B1\"},{\"id\":\"B2\"}]";

        static Reply Ok(object rows, params string[] args)
        {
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
            foreach (JObject statement in reply.Statements)
            {
                string sql = Skipped.Replace((string)statement["Sql"], "''");
                var known = ((JObject)statement["Parameters"]).Properties().Select(p => p.Name.TrimStart('@'))
                    .Concat(Regex.Matches(sql, @"DECLARE[^\n]*", RegexOptions.IgnoreCase).Cast<Match>()
                        .SelectMany(d => Variable.Matches(d.Value).Cast<Match>().Select(m => m.Groups[1].Value))).ToList();
                foreach (Match used in Variable.Matches(sql))
                    Assert.True(known.Contains(used.Groups[1].Value, StringComparer.OrdinalIgnoreCase), "@" + used.Groups[1].Value + " is not bound in: " + new string(sql.Trim().Take(60).ToArray()));
            }
        }

        static JObject Filling(Reply reply, string table)
        {
            JObject fill = reply.Statements.FirstOrDefault(s => Regex.IsMatch((string)s["Sql"], @"\bINTO\s+" + table + @"\b", RegexOptions.IgnoreCase));
            Assert.True(fill != null, "nothing fills " + table);
            return fill;
        }

        static int Count(Reply reply, string pattern)
        {
            return reply.Statements.Count(s => Regex.IsMatch((string)s["Sql"], pattern, RegexOptions.IgnoreCase));
        }

        // ---- one job each: the document is read by its id into the tables the job names ----

        /// <summary>bound is "name=value" for a parameter of the statement that fills the first
        /// table, or a quoted id list that its text holds.</summary>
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
        [InlineData("business.print.merge.pick.ten.get", Ids, "u_sell", "'B1','B2'")]
        [InlineData("business.print.mergepick.tenfive.get", "B1", "u_selljhcode", "id=B1")]
        [InlineData("business.print.merge.mergepick.ten.get", Ids, "u_stylebox", "'B1','B2'")]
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
            Reply reply = Ok(null, api, "id=" + id);
            string[] tables = ((JObject)reply.DataJson).Properties().Select(p => (string)p.Value).ToArray();
            Assert.NotEmpty(tables);
            foreach (string table in tables) Filling(reply, table);
            JObject fill = Filling(reply, tables[0]);
            Assert.Matches(@"\b" + source + @"\b", (string)fill["Sql"]);
            if (bound.StartsWith("'")) Assert.Contains(bound, (string)fill["Sql"]);
            else Assert.Equal(bound.Substring(bound.IndexOf('=') + 1), (string)fill["Parameters"][bound.Split('=')[0]]);
        }
    }
}
