using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RENVAREX.Tests
{
    /// <summary>The DefineReport parts (006 over 007), the jobs of BL1301034 and BLA… to BLR…:
    /// each through the host's dispatch.</summary>
    public class DefineReportATests
    {
        const string Nov1 = "filter_begdate=2026-11-01", Nov30 = "filter_enddate=2026-11-30";

        /// <summary>Runs a define-report's register and then its data method.</summary>
        static Reply Q(object rows, string api, params string[] args)
        {
            Reply r = Host.Run(rows, new[] { api }.Concat(args).Concat(new[] { "--query" }).ToArray());
            Assert.True(r.Exit == 0, r.Error);
            return r;
        }

        static Reply Q(string api, params string[] args) { return Q(null, api, args); }

        static string Fields(Reply r) { return (string)r.Result["MessageInfo"]; }

        static string P(Reply r, int i, string name) { return (string)r.Parameters(i)[name]; }

        [Fact]
        public void JxcSummaryNumbersTheStockRecordsAndCountsThem()
        {
            Reply r = Host.Run(new System.Collections.Generic.Dictionary<string, object> { ["tmp_*"] = new[] { new { r_count = 5 } } },
                "report.define.report.jxcsummary.query");
            Assert.Equal(0, r.Exit);
            Assert.Contains("FROM dbo.b_stock_records", r.Sql(0));
            Assert.Contains("from " + r.Data, r.Sql(1));
            Assert.Equal(5, (int)r.Result["RecordCount"]);
        }

        [Fact]
        public void AttendanceReadsTheClockInsOfTheDates()
        {
            Reply r = Q("report.attendance.get", Nov1, Nov30);
            Assert.Equal("2026-11-01", P(r, 0, "startDate"));
            Assert.Equal("2026-11-30", P(r, 0, "endDate"));
            Assert.Contains("from u_attendance", r.Sql(0));
            Assert.StartsWith("select * from tmp_", r.Data);
        }

        [Fact]
        public void CargoTrackingTakesItsSourceAndColumnsFromTheSummaryMode()
        {
            Reply get = Q("report.fixedtype.CargoTracking.get", Nov1, Nov30, "filter_dtype=按收货地通知单查询");
            Reply set = Q("report.fixedtype.CargoTracking.get", Nov1, Nov30, "filter_dtype=按发货地通知单+款号查询");
            Assert.Equal("2026-11-01", P(get, 0, "filter_begdate"));
            Assert.NotEqual(get.Sql(0), set.Sql(0));
            Assert.NotEqual(Fields(get), Fields(set));
            Assert.Empty(Q("report.fixedtype.CargoTracking.get", "filter_dtype=x").Statements);
        }

        [Fact]
        public void JxcCentumFiltersTheCardOrPhoneOnlyWhenOneIsSent()
        {
            Reply all = Q("report.define.jxccentum.register", Nov1, Nov30);
            Reply one = Q("report.define.jxccentum.register", Nov1, Nov30, "filter_screen=138");
            Assert.Equal("138", P(one, 0, "filter_screen"));
            string inPeriod = "WHERE a.sure_date BETWEEN @filter_begdate and @filter_enddate\r\nAND (b.vipcode like";
            Assert.Contains(inPeriod, one.Sql(0).Replace("\r\n", "\n").Replace("\n", "\r\n"));
            Assert.DoesNotContain(inPeriod, all.Sql(0).Replace("\r\n", "\n").Replace("\n", "\r\n"));
        }

        [Fact]
        public void JxcBindsThePeriodStartUnderTheNameItsSqlReads()
        {
            foreach (string dtype in new[] { "按店铺汇总", "按款号汇总", "按店铺+款式汇总", "按店铺+款号汇总", "按年份+款式大类汇总" })
            {
                Reply r = Q("report.define.jxc.register", Nov1, Nov30, "filter_dtype=" + dtype);
                Assert.Contains("@filter_js_begdate", r.AllSql);
                Assert.Equal("2026-11-01", P(r, 0, "filter_js_begdate"));
                Assert.Equal("2026-11-30", P(r, 0, "filter_enddate"));
            }
            Reply tz = Q("report.define.jxctz.register", Nov1, Nov30, "filter_dtype=按款式汇总");
            Assert.Equal("2026-11-01", P(tz, 0, "filter_js_begdate"));
        }

        [Fact]
        public void JxcDrillThroughBindsTheRowAndDatesUnderTheNamesItsSqlReads()
        {
            const string row = "data={\"depot_id\":\"D1\",\"style_id\":\"S1\",\"color_id\":\"C1\",\"size_id\":\"Z1\"}";
            Reply r = Q("report.define.jxc.sub.register", "fieldid=100006", "filter_dtype=按店铺+款号汇总", Nov1, Nov30, row);
            Assert.Contains("a.depot_id=@filter_depot", r.Sql(0));
            Assert.Equal("D1", P(r, 0, "filter_depot"));
            Assert.Equal("S1", P(r, 0, "filter_style"));
            Assert.Equal("C1", P(r, 0, "filter_color"));
            Assert.Equal("Z1", P(r, 0, "filter_size"));
            Assert.Equal("2026-11-01", P(r, 0, "filter_begdate"));
            Assert.Contains("INTO " + r.Data.Split(' ')[1], r.Sql(0));

            Reply none = Host.Run("report.define.jxc.sub.register", "fieldid=1");
            Assert.Null((string)JObject.Parse(none.Data)["report_query"]);
        }

        [Fact]
        public void JxcMoneyBuildsItsTableStepByStepAndPagesItAtTheLastStep()
        {
            Reply first = Q("report.define.jxcprice.register", "exec_step=01,期初商品入库", Nov1, Nov30, "filter_dtype=按店铺汇总", "money_dtype=单据现价金额");
            Assert.Equal("2026-11-01 00:00:00.000", P(first, 0, "filter_begdate"));
            Assert.Contains("INTO " + first.Data, first.Sql(0));
            Reply last = Q("report.define.jxcprice.register", "exec_step=35,期末盘点差异", "exec_temptable=tmp_x", Nov1, Nov30, "filter_dtype=按款式汇总", "money_dtype=单据现价金额");
            Assert.Equal(1, (int)last.Result["Tag"]);
            Assert.Contains("stylename", (string)JObject.Parse(Fields(last))["cols"]);
            Reply middle = Q("report.define.jxcprice.register", "exec_step=13,本期商品入库", "exec_temptable=tmp_x", Nov1, Nov30, "filter_dtype=按店铺汇总", "money_dtype=单据现价金额");
            Assert.Equal("tmp_x", middle.Data);
            Assert.Contains("tmp_x", middle.AllSql);

            Reply blind = Host.Run("report.define.jxcprice.register", "money_dtype=款式实际成本+款式现价金额", "user.byViewcost=false", "--query");
            Assert.False((bool)blind.Result["Success"]);
            Assert.Equal("权限不足", Fields(blind));
            Assert.Empty(blind.Statements);
        }

        [Fact]
        public void JxcZcRegisterNamesItsDataMethod()
        {
            Reply r = Q("report.define.jxcreport.zc.register", Nov1, Nov30);
            Assert.Equal("2026-11-01", P(r, 0, "filter_begdate"));
            Assert.Contains("@filter_begdate", r.Sql(0));
            Assert.StartsWith("select * from tmp_", r.Data);
        }

        [Fact]
        public void DepotPaymentMethodReportReadsTheSignedInStoresReceipts()
        {
            Reply r = Q("report.define.depotretailskfsnewreport.get", Nov1, Nov30, "user.Depot_Id=D9");
            Assert.Equal("D9", P(r, 0, "depot_id"));
            Assert.Equal("2026-11-30", P(r, 0, "filter_enddate"));
            Assert.Contains("dbo.u_retailskfs", r.Sql(0));
            Assert.Contains("\"FieldName\":\"sums\"", Fields(r));
        }

        [Fact]
        public void ReportTestRegistersRunTheirDataMethods()
        {
            Reply rpt2 = Q("report.define.test.rpt2.set", Nov1, Nov30);
            Assert.Contains("FROM dbo.b_stock a", rpt2.Sql(0));
            Assert.Equal("报表计算完成，正在整理结果", Fields(rpt2));
            Assert.Equal("select * from b_style", Q("report.define.testparams.get").Data);
            Reply cross = Q("report.define.crossrepot.quotasub.get");
            Assert.StartsWith("from tmp_", cross.Data);
        }
        [Fact]
        public void CompanyIssueReturnTakesTheBillQueryOnlyPerBill()
        {
            Reply sum = Q("report.define.companyissuereturn.get", Nov1, Nov30, "filter_summary=按店铺汇总");
            Reply bill = Q("report.define.companyissuereturn.get", Nov1, Nov30, "filter_summary=按店铺汇总", "filter_billtype=True");
            Assert.Equal("2026-11-01", P(sum, 0, "begdate"));
            Assert.NotEqual(sum.Sql(0), bill.Sql(0).Replace(bill.Data.Substring(14), sum.Data.Substring(14)));
            Assert.NotEqual(Fields(sum), Fields(bill));
        }

        [Fact]
        public void CurrentStockGroupsByTheSummaryModeAndDropsZeroRowsOnRequest()
        {
            Reply kf = Q("report.define.stockkf.currently.get", "filter_dtype=按款色汇总", "filter_zero_nums=True", "filter_show_type=True");
            Assert.Contains("select row_number() over (order by c.styleid,c.colorid) as xuhao", kf.AllSql);
            Reply all = Q("report.define.stock.currently.get", "filter_dtype=按店铺+款式汇总", "filter_zero_nums=False", "filter_kp_nums=False");
            Reply nonzero = Q("report.define.stock.currently.get", "filter_dtype=按店铺+款式汇总", "filter_zero_nums=True", "filter_kp_nums=False");
            Assert.Contains("order by b.depotid,c.styleid", all.AllSql);
            Assert.True(nonzero.AllSql.Length > all.AllSql.Length);
        }

        [Fact]
        public void GetPayStockDayReadsTheSignedInStoreAndDates()
        {
            Reply r = Q("report.define.getpaystock.day.get", Nov1, Nov30, "user.Depot_Id=D3");
            Assert.Equal("D3", P(r, 0, "depot_id"));
            Assert.Equal("2026-11-30", P(r, 0, "filter_enddate"));
            Assert.Equal("xuhao", (string)r.Result["Value"]);
        }

        [Fact]
        public void DepotRetailReadsTheStoresSettingsThenItsSales()
        {
            Reply r = Q("report.define.depot.retail.get", Nov1, Nov30, "user.Depot_Id=D3");
            Assert.Equal("D3", P(r, 0, "id"));
            Assert.Contains("paramjson", r.Sql(0));
            Assert.Equal("2026-11-01", P(r, 1, "filter_begdate"));
            Assert.Equal("U0001", P(r, 1, "user_id"));
        }

        [Fact]
        public void DepositStatementAndItsDetailReadTheMerchantsRows()
        {
            Reply sum = Host.Run("report.define.merchantdj.report.get", Nov1, Nov30);
            Assert.Equal(0, sum.Exit);
            Assert.Equal("2026-11-01", P(sum, 0, "filter_begdate"));
            Assert.Contains("INTO #jms", sum.Sql(0));
            Reply sub = Host.Run(new { view_u_certmch = new[] { new { code = "DJ1", yfsums = 100 } } }, "report.define.merchantdjsub.report.get", Nov1, Nov30, "filter_merchant_id=M1");
            Assert.Equal("M1", P(sub, 0, "filter_merchant_id"));
            Assert.Equal("DJ1", (string)sub.DataJson[0]["code"]);
        }
    }
}
