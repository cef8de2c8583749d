using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RENVAREX.Tests
{
    /// <summary>The NewCustomReport parts (002 over 011): each job through the host's dispatch.</summary>
    public class NewCustomReportTests
    {
        static string Fields(Reply r) { return (string)r.Result["MessageInfo"]; }

        static string Statement(Reply r, string text)
        {
            return r.Statements.Select(s => (string)s["Sql"]).First(s => s.Contains(text));
        }

        static JObject ParametersOf(Reply r, string text)
        {
            return (JObject)r.Statements.First(s => ((string)s["Sql"]).Contains(text))["Parameters"];
        }

        [Fact]
        public void BoxSingleDetailPivotsTheBoxSizesOverTheBillLines()
        {
            Reply r = Host.Run(new { u_tmboxsub = new[] { new { sizeid = "S" }, new { sizeid = "M" } } },
                "report.newcustom.boxsingle.detail.get", "filter_code=B1", "cz_id=C9", "itemid=1024127");
            Assert.Equal(0, r.Exit);
            Assert.Equal(new JObject { ["filter_code"] = "B1", ["cz_id"] = "C9" }, r.Parameters(1));
            Assert.Contains("SUM(case sz.sizeid when 'S'", r.Sql(1));
            Assert.Contains("SUM(case sz.sizeid when 'M'", r.Sql(1));
            Assert.Contains("inner join u_sellsub sub", r.Sql(1));
            Assert.Equal("[]", r.Data);
        }

        [Fact]
        public void ComGrossAnalysisHasColumnsForEachMonthOfTheRange()
        {
            Reply r = Host.Run(new Dictionary<string, object> { ["tmp_*"] = new[] { new { begdate = "2026-01-01", enddate = "2026-01-31 23:59:59.997", months = "2026-01" } } },
                "report.department.comgrossanalysis.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Equal("2026-01-01", (string)r.Parameters(0)["begdater"]);
            Assert.Equal("2026-01-20", (string)r.Parameters(1)["enddater"]);
            Assert.Contains("WHEN main.sure_date BETWEEN '2026-01-01' AND '2026-01-31 23:59:59.997'", r.Sql(1));
            Assert.Contains("[sl2026-01]", r.Sql(1));
            Assert.Contains("\"sl2026-01\"", Fields(r));
            Assert.StartsWith("select * from tmp_", r.Data);
        }

        [Fact]
        public void CurrentlyKFStockTakesTheCheckedRegionsOnly()
        {
            var regions = new { u_fh_regiondpt = new[] { new { id = "7", name = "East" }, new { id = "9", name = "West" } } };
            Reply r = Host.Run(regions, "report.newcustomer.fh.query", "filter_region_7=true", "filter_region_9=false", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Contains("aa.depot_id in(7)", Statement(r, "#tmp1"));
            Assert.Contains("xq_Z1nums", Fields(r));

            Reply none = Host.Run(regions, "report.newcustomer.fh.query", "--query");
            Assert.Equal(1, none.Exit);
            Assert.Equal("请选择区域仓！", none.Error);
        }
    }
}
