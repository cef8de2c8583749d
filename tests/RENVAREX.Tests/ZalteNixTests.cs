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
    }
}
