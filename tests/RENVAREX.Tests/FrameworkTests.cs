using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RENVAREX.Tests
{
    /// <summary>The jobs that rest on the framework stand-in's shared members: the style table, the
    /// custom order, the grid columns, the style attributes and a read that names no table.</summary>
    public class FrameworkTests
    {
        /// <summary>
        /// A date range, date type and form type as key=value arguments, appended after the api for
        /// jobs that filter by date.
        /// </summary>
        static readonly string[] Dates = { "filter_begdate=2026-01-15", "filter_enddate=2026-01-31", "filter_datetype=1", "filter_formtype=1" };

        static Reply Ok(object rows, params string[] args)
        {
            Reply reply = Host.Run(rows, args);
            Assert.True(reply.Exit == 0, reply.Error);
            return reply;
        }

        static JArray Message(Reply reply) { return JArray.Parse((string)reply.Result["MessageInfo"]); }

        static Dictionary<string, object> NoTable(object row) { return new Dictionary<string, object> { ["(no table)"] = new[] { row } }; }

        // Each builds the styles the user may see into the table its FROM joins as base_style.
        [Theory]
        [InlineData("report.complex.outindentchk.register")]
        [InlineData("report.complex.product.retail.page.register")]
        [InlineData("report.complex.product.page.register")]
        [InlineData("report.complex.sellretail.register")]
        [InlineData("report.complex.sellretailstock.register")]
        [InlineData("report.customretail.data.get")]
        [InlineData("report.custom.stylebox.register")]
        public void StyleTableIsBuiltForTheJoin(string api)
        {
            // Only apis ending in .register get --query; the empty entry for the others is
            // filtered out, leaving the api, the optional flag, then Dates.
            Reply r = Ok(null, new[] { api, api.EndsWith(".register") ? "--query" : "" }.Concat(Dates).Where(a => a != "").ToArray());
            // The temp table's name is read from the JOIN that aliases it as base_style in the
            // returned data.
            string sty = Regex.Match(r.Data, @"JOIN\s+(\S+)\s+AS\s+base_style", RegexOptions.IgnoreCase).Groups[1].Value;
            int built = r.Statements.ToList().FindIndex(s => ((string)s["Sql"]).Contains("INTO " + sty + " FROM dbo.view_report_base_style"));
            Assert.True(built >= 0, sty);
            // The build must be followed directly by the UPDATE that sets styleid, so the order of
            // the two statements is checked too.
            Assert.StartsWith("UPDATE a SET a.styleid", r.Sql(built + 1));
        }

        [Fact]
        public void SellRetailStockOrdersEachFormTypeOnItsOwnRows()
        {
            Reply r = Ok(null, new[] { "report.complex.sellretailstock.register", "--query" }.Concat(Dates).ToArray());
            // Each matching statement gives "field_id s1 formtype", taking the digit after WHERE
            // formtype = from its text. The expected list means form types 1, 2 and 3 are ordered
            // in that sequence, by field ids 3000, 3004 and 3003.
            var orders = r.Statements.Where(s => ((string)s["Sql"]).Contains("a.selltype_order = @s1"))
                .Select(s => s["Parameters"]["field_id"] + " " + s["Parameters"]["s1"] + " " + Regex.Match((string)s["Sql"], @"WHERE formtype = (\d)").Groups[1].Value);
            Assert.Equal(new[] { "3000 A 1", "3004 A 2", "3003 A 3" }, orders);
        }

        [Theory]
        [InlineData("report.define.jxcbillsummaryreport.register", ",\"businesslist\":{\"0\":1},\"billstates\":1", "typecode,menucode,bill_id")]
        [InlineData("report.define.branchnethairretailbyseasonreport.register", "", "")]
        [InlineData("report.define.indentplandiffratereport.register", "", "")]
        public void RegisteredColumnsShowButThoseTheCodeHides(string api, string more, string hidden)
        {
            // more is spliced in before the closing brace, so it must start with a comma.
            Reply r = Ok(null, api, "data={\"begdate\":\"2026-01-01\",\"enddate\":\"2026-01-31\"" + more + "}");
            Assert.NotEmpty(Message(r));
            // Hidden field names are joined in column order and must match exactly, so an empty
            // string means every column is visible.
            Assert.Equal(hidden, string.Join(",", Message(r).Where(c => !(bool)c["Visible"]).Select(c => (string)c["FieldName"])));
        }

        [Fact]
        public void SupperCheckAnswersTheWeekStartOfTheDate()
        {
            // The first statement must bind the request's date as @date.
            Reply r = Ok(NoTable(new { day = "2026-01-12" }), "report.evrirex.suppercheck.getweeknoe", "date=2026-01-15");
            Assert.Equal("2026-01-12", r.Data);
            Assert.Equal("2026-01-15", (string)r.Parameters(0)["date"]);
        }

        [Fact]
        public void StockRetailSubWeeksCaptionTheirNumbersAndShowTheStyleAttributes()
        {
            // The four week numbers come back through the no-table read. The fourth, 51, must
            // appear in the four_number caption.
            Reply r = Ok(NoTable(new { one_week = 2, two_week = 1, three_week = 52, four_week = 51 }), new[] { "report.define.stockretailsub.get", "--query",
                "filter_dtype=按店铺+款式+颜色汇总(销售周期)", "filter_styleattr_visible=True" }.Concat(Dates).ToArray());
            Assert.Contains(Message(r), c => (string)c["FieldName"] == "four_number" && (string)c["FieldText"] == "第51周销售|合计");
            Assert.Contains(Message(r), c => (string)c["FieldName"] == "st_stylist");
            Assert.Contains("MAX(c.st_stylist) AS st_stylist", r.AllSql);
        }
    }
}
