/*
 * Tests that run report API names through Host.Run with key=value arguments and assert on what
 * comes back: the SQL statements in order, the parameters bound to each statement, the Data text
 * and fields of Result. Some tests also pass rows keyed by table name, and the report reads those
 * rows back. Q adds the trailing "--query" flag and requires a zero exit code. Tests that expect a
 * refusal or a no-data message call Host.Run directly. Norm replaces each run's own tmp_ table
 * names so two runs can be compared on the text of their SQL alone.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RENVAREX.Tests
{
    /// <summary>The DefineReport parts (006 over 007), the jobs of BL1301034 and BLA… to BLR…:
    /// each through the host's dispatch.</summary>
    public class DefineReportATests
    {
        /// <summary>
        /// Shared date arguments. Reports bind them under their own names and formats: plain
        /// "2026-11-01" as filter_begdate, begdate or startDate, a full "2026-11-01 00:00:00.000"
        /// in the stepwise reports, and an end of "2026-11-30 23:59:59.996" in inoutdetail.
        /// </summary>
        const string Nov1 = "filter_begdate=2026-11-01", Nov30 = "filter_enddate=2026-11-30";

        /// <summary>Runs a define-report's register and then its data method.</summary>
        static Reply Q(object rows, string api, params string[] args)
        {
            // The argument vector is the API name, then the caller's arguments, with "--query"
            // last. For example, Q("x", Nov1) sends ["x", "filter_begdate=2026-11-01", "--query"].
            Reply r = Host.Run(rows, new[] { api }.Concat(args).Concat(new[] { "--query" }).ToArray());
            // The host's error text is the failure message, so a report that fails shows why
            // instead of just a wrong exit code.
            Assert.True(r.Exit == 0, r.Error);
            return r;
        }

        /// <summary>
        /// Runs without row fixtures, so rows is null.
        /// </summary>
        static Reply Q(string api, params string[] args) { return Q(null, api, args); }

        /// <summary>
        /// MessageInfo holds the report's column layout as JSON text. For most reports it is an
        /// array of FieldName entries. jxcprice's last step returns an object with a "cols" member
        /// instead.
        /// </summary>
        static string Fields(Reply r) { return (string)r.Result["MessageInfo"]; }

        /// <summary>
        /// Reads one parameter bound to statement i. The index i matches the index passed to
        /// Sql(i).
        /// </summary>
        static string P(Reply r, int i, string name) { return (string)r.Parameters(i)[name]; }

        [Fact]
        public void JxcSummaryNumbersTheStockRecordsAndCountsThem()
        {
            // The "tmp_*" fixture supplies one row with r_count = 5. The RecordCount asserted
            // below must come from that row.
            Reply r = Host.Run(new System.Collections.Generic.Dictionary<string, object> { ["tmp_*"] = new[] { new { r_count = 5 } } },
                "report.define.report.jxcsummary.query");
            // Calls Host.Run without "--query", so the exit code is checked here instead of inside
            // Q.
            Assert.Equal(0, r.Exit);
            Assert.Contains("FROM dbo.b_stock_records", r.Sql(0));
            // The second statement selects from r.Data, so here Data is the bare table name, not a
            // select statement.
            Assert.Contains("from " + r.Data, r.Sql(1));
            Assert.Equal(5, (int)r.Result["RecordCount"]);
        }

        [Fact]
        public void AttendanceReadsTheClockInsOfTheDates()
        {
            // Attendance rebinds the two dates as startDate and endDate instead of the filter_
            // names.
            Reply r = Q("report.attendance.get", Nov1, Nov30);
            Assert.Equal("2026-11-01", P(r, 0, "startDate"));
            Assert.Equal("2026-11-30", P(r, 0, "endDate"));
            Assert.Contains("from u_attendance", r.Sql(0));
            Assert.StartsWith("select * from tmp_", r.Data);
        }

        [Fact]
        public void CargoTrackingTakesItsSourceAndColumnsFromTheSummaryMode()
        {
            // Both runs use the same dates and differ only in the filter_dtype summary mode. Each
            // mode must pick its own source SQL and its own column layout.
            Reply get = Q("report.fixedtype.CargoTracking.get", Nov1, Nov30, "filter_dtype=按收货地通知单查询");
            Reply set = Q("report.fixedtype.CargoTracking.get", Nov1, Nov30, "filter_dtype=按发货地通知单+款号查询");
            Assert.Equal("2026-11-01", P(get, 0, "filter_begdate"));
            Assert.NotEqual(get.Sql(0), set.Sql(0));
            Assert.NotEqual(Fields(get), Fields(set));
            // The set-quantity subquery sums b2.znums in one mode and c2.nums in the other. That
            // is how the two modes are told apart in the SQL text.
            Assert.Contains("a.setznums=(SELECT SUM(b2.znums) FROM dbo.u_msell b2", get.Sql(0));
            Assert.Contains("a.setznums = (SELECT SUM(c2.nums) FROM dbo.u_msell b2", set.Sql(0));
            // An unknown mode produces no statements at all. Q still requires exit 0, so an
            // unknown mode is not treated as an error.
            Assert.Empty(Q("report.fixedtype.CargoTracking.get", "filter_dtype=x").Statements);
        }

        [Fact]
        public void JxcCentumFiltersTheCardOrPhoneOnlyWhenOneIsSent()
        {
            Reply all = Q("report.define.jxccentum.register", Nov1, Nov30);
            // filter_screen=138 is the card or phone text. Without it the card/phone condition
            // must be absent.
            Reply one = Q("report.define.jxccentum.register", Nov1, Nov30, "filter_screen=138");
            Assert.Equal("138", P(one, 0, "filter_screen"));
            string inPeriod = "WHERE a.sure_date BETWEEN @filter_begdate and @filter_enddate\r\nAND (b.vipcode like";
            // Line endings are normalised to CRLF so the two-line expected text matches whichever
            // line ending the SQL uses. The first Replace collapses existing CRLFs so the second
            // cannot turn them into CR CR LF.
            Assert.Contains(inPeriod, one.Sql(0).Replace("\r\n", "\n").Replace("\n", "\r\n"));
            Assert.DoesNotContain(inPeriod, all.Sql(0).Replace("\r\n", "\n").Replace("\n", "\r\n"));
            // The base selection of form types with negative centum is present even when no card
            // or phone is sent.
            Assert.Contains("WHERE a.formtype IN (0, 12) AND a.centum < 0", all.Sql(0));
        }

        [Fact]
        public void JxcBindsThePeriodStartUnderTheNameItsSqlReads()
        {
            // Each of the five summary modes must read @filter_js_begdate somewhere in its
            // statements and bind the period start under that name.
            foreach (string dtype in new[] { "按店铺汇总", "按款号汇总", "按店铺+款式汇总", "按店铺+款号汇总", "按年份+款式大类汇总" })
            {
                Reply r = Q("report.define.jxc.register", Nov1, Nov30, "filter_dtype=" + dtype);
                Assert.Contains("@filter_js_begdate", r.AllSql);
                Assert.Equal("2026-11-01", P(r, 0, "filter_js_begdate"));
                Assert.Equal("2026-11-30", P(r, 0, "filter_enddate"));
            }
            // jxctz is checked with one mode to show it uses the same binding.
            Reply tz = Q("report.define.jxctz.register", Nov1, Nov30, "filter_dtype=按款式汇总");
            Assert.Equal("2026-11-01", P(tz, 0, "filter_js_begdate"));
        }

        [Fact]
        public void JxcDrillThroughBindsTheRowAndDatesUnderTheNamesItsSqlReads()
        {
            // The data argument carries the clicked row as JSON. Its depot, style, color and size
            // keys are bound as filter_depot, filter_style, filter_color and filter_size.
            const string row = "data={\"depot_id\":\"D1\",\"style_id\":\"S1\",\"color_id\":\"C1\",\"size_id\":\"Z1\"}";
            // fieldid selects which column of the summary row is drilled into.
            Reply r = Q("report.define.jxc.sub.register", "fieldid=100006", "filter_dtype=按店铺+款号汇总", Nov1, Nov30, row);
            Assert.Contains("a.depot_id=@filter_depot", r.Sql(0));
            Assert.Equal("D1", P(r, 0, "filter_depot"));
            Assert.Equal("S1", P(r, 0, "filter_style"));
            Assert.Equal("C1", P(r, 0, "filter_color"));
            Assert.Equal("Z1", P(r, 0, "filter_size"));
            Assert.Equal("2026-11-01", P(r, 0, "filter_begdate"));
            // The second space-separated word of Data must be the table that the first statement
            // fills with INTO.
            Assert.Contains("INTO " + r.Data.Split(' ')[1], r.Sql(0));

            Reply money = Q("report.define.jxcprice.sub.register", "fieldid=100006", "filter_dtype=按店铺+款号汇总", Nov1, Nov30, row);
            Assert.Equal("D1", P(money, 0, "filter_depot"));
            // Without dates or "--query", Data comes back as a JSON object. For field 100016, its
            // first cross field is tb.sizeid.
            Assert.Equal("tb.sizeid", (string)JObject.Parse(Host.Run("report.define.jxc.sub.register", "fieldid=100016").Data)["cross_fields"][0]["FieldName"]);

            Reply retail = Q("report.define.jxc.sub.register", "fieldid=100013", "filter_dtype=按店铺+款色汇总", Nov1, Nov30, row);
            // Field 100013 limits the stores through the #dpt table under alias t2 and groups by
            // a.id.
            Assert.Contains("exists(SELECT 1 FROM #dpt t2 where a.depot_id=t2.id)", retail.Sql(0));
            Assert.Contains("group by a.id", retail.Sql(0));

            Reply outindent = Q("report.define.jxc.sub.register", "fieldid=100012", "filter_dtype=按店铺+款式汇总", Nov1, Nov30, row);
            Assert.Contains("exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)", outindent.Sql(0));
            // With a shop-clerk user type, the signed-in store D2 is written into the SQL as a
            // literal. It is not bound as a parameter.
            Reply clerk = Q("report.define.jxc.sub.register", "fieldid=100012", "filter_dtype=按省份+款号汇总", Nov1, Nov30, row, "user.UserType=营业员", "user.Depot_Id=D2");
            Assert.Contains("and a.depot_id='D2'", clerk.Sql(0));

            // The year-and-category mode drills in with st_year and st_dl instead of store and
            // style keys.
            const string year = "data={\"st_year\":\"2026\",\"st_dl\":\"T\"}";
            Reply msell = Q("report.define.jxc.sub.register", "fieldid=100010", "filter_dtype=按年份+款式大类汇总", Nov1, Nov30, year);
            // Field 100010 must apply the #dpt store limit exactly twice.
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(msell.Sql(0), "#dpt t2 where a.depot_id=t2.id").Count);
            // Every field id from 100006 through 100016 (eleven ids) must carry the #dpt store
            // limit. The alias number and letter case may vary.
            for (int id = 100006; id <= 100016; id++)
                Assert.Matches("(?i)#dpt t\\d where a.depot_id=t\\d.id", Q("report.define.jxc.sub.register", "fieldid=" + id, "filter_dtype=按年份+款式大类汇总", Nov1, Nov30, year).Sql(0));

            // Field id 1 is not a known column, so the definition's report_query comes back null.
            Reply none = Host.Run("report.define.jxc.sub.register", "fieldid=1");
            Assert.Null((string)JObject.Parse(none.Data)["report_query"]);
        }

        [Fact]
        public void JxcMoneyBuildsItsTableStepByStepAndPagesItAtTheLastStep()
        {
            // exec_step is "number,label". Step 01 creates the table named in Data through INTO
            // and binds the start date with its time part.
            Reply first = Q("report.define.jxcprice.register", "exec_step=01,期初商品入库", Nov1, Nov30, "filter_dtype=按店铺汇总", "money_dtype=单据现价金额");
            Assert.Equal("2026-11-01 00:00:00.000", P(first, 0, "filter_begdate"));
            Assert.Contains("INTO " + first.Data, first.Sql(0));
            // Step 35 is the last step. It reuses the table passed in exec_temptable, returns Tag
            // 1 and returns a layout object whose cols include stylename for the style summary.
            Reply last = Q("report.define.jxcprice.register", "exec_step=35,期末盘点差异", "exec_temptable=tmp_x", Nov1, Nov30, "filter_dtype=按款式汇总", "money_dtype=单据现价金额");
            Assert.Equal(1, (int)last.Result["Tag"]);
            Assert.Contains("stylename", (string)JObject.Parse(Fields(last))["cols"]);
            // A middle step returns the same table name it was given and writes into it.
            Reply middle = Q("report.define.jxcprice.register", "exec_step=13,本期商品入库", "exec_temptable=tmp_x", Nov1, Nov30, "filter_dtype=按店铺汇总", "money_dtype=单据现价金额");
            Assert.Equal("tmp_x", middle.Data);
            Assert.Contains("tmp_x", middle.AllSql);

            // Asking for cost money without the byViewcost right is refused before any SQL runs.
            // Host.Run is used directly so no exit code is required.
            Reply blind = Host.Run("report.define.jxcprice.register", "money_dtype=款式实际成本+款式现价金额", "user.byViewcost=false", "--query");
            Assert.False((bool)blind.Result["Success"]);
            Assert.Equal("权限不足", Fields(blind));
            // No statements means the refusal happens before the query is built.
            Assert.Empty(blind.Statements);
        }

        [Fact]
        public void JxcZcRegisterNamesItsDataMethod()
        {
            // The zc register binds the start under the name its SQL reads, @filter_begdate.
            Reply r = Q("report.define.jxcreport.zc.register", Nov1, Nov30);
            Assert.Equal("2026-11-01", P(r, 0, "filter_begdate"));
            Assert.Contains("@filter_begdate", r.Sql(0));
            Assert.StartsWith("select * from tmp_", r.Data);
        }

        [Fact]
        public void DepotPaymentMethodReportReadsTheSignedInStoresReceipts()
        {
            // The signed-in store from user.Depot_Id is bound as depot_id. Receipts come from
            // u_retailskfs and the layout includes the sums column.
            Reply r = Q("report.define.depotretailskfsnewreport.get", Nov1, Nov30, "user.Depot_Id=D9");
            Assert.Equal("D9", P(r, 0, "depot_id"));
            Assert.Equal("2026-11-30", P(r, 0, "filter_enddate"));
            Assert.Contains("dbo.u_retailskfs", r.Sql(0));
            Assert.Contains("\"FieldName\":\"sums\"", Fields(r));
        }

        [Fact]
        public void ReportTestRegistersRunTheirDataMethods()
        {
            // The default summary lists depot_id in its layout. The 按款色汇总 mode adds selltype.
            Reply rpt2 = Q("report.define.test.rpt2.set", Nov1, Nov30);
            Assert.Contains("FROM dbo.b_stock a", rpt2.Sql(0));
            Assert.Contains("\"depot_id\"", Fields(rpt2));
            Assert.Contains("\"selltype\"", Fields(Q("report.define.test.rpt2.set", Nov1, Nov30, "filter_dtype=按款色汇总")));
            // testparams returns a fixed select as its Data.
            Assert.Equal("select * from b_style", Q("report.define.testparams.get").Data);
            Reply cross = Q("report.define.crossrepot.quotasub.get");
            // quotasub's Data starts with a FROM clause, not a full select.
            Assert.StartsWith("from tmp_", cross.Data);
        }
        [Fact]
        public void CompanyIssueReturnTakesTheBillQueryOnlyPerBill()
        {
            // The two runs differ only in filter_billtype=True, which switches to the per-bill
            // query.
            Reply sum = Q("report.define.companyissuereturn.get", Nov1, Nov30, "filter_summary=按店铺汇总");
            Reply bill = Q("report.define.companyissuereturn.get", Nov1, Nov30, "filter_summary=按店铺汇总", "filter_billtype=True");
            Assert.Equal("2026-11-01", P(sum, 0, "begdate"));
            // The end date is made exclusive by comparing with the next day, so sales on the end
            // date itself are included.
            Assert.Contains("a.sure_date < DATEADD(DAY, 1, CAST(@enddate AS DATE))", sum.Sql(0));
            Assert.DoesNotContain("BETWEEN @begdate AND @enddate", bill.Sql(0));
            // Substring(14) drops a 14-character prefix such as "select * from ", leaving the
            // table name. Swapping the bill run's table name for the summary run's means the
            // statements differ in more than their table names.
            Assert.NotEqual(sum.Sql(0), bill.Sql(0).Replace(bill.Data.Substring(14), sum.Data.Substring(14)));
            Assert.NotEqual(Fields(sum), Fields(bill));
        }

        [Fact]
        public void CurrentStockGroupsByTheSummaryModeAndDropsZeroRowsOnRequest()
        {
            // In the style-and-color mode, rows are numbered in style, color order.
            Reply kf = Q("report.define.stockkf.currently.get", "filter_dtype=按款色汇总", "filter_zero_nums=True", "filter_show_type=True");
            Assert.Contains("select row_number() over (order by c.styleid,c.colorid) as xuhao", kf.AllSql);
            Reply all = Q("report.define.stock.currently.get", "filter_dtype=按店铺+款式汇总", "filter_zero_nums=False", "filter_kp_nums=False");
            Reply nonzero = Q("report.define.stock.currently.get", "filter_dtype=按店铺+款式汇总", "filter_zero_nums=True", "filter_kp_nums=False");
            Assert.Contains("order by b.depotid,c.styleid", all.AllSql);
            // Dropping zero rows adds a condition, so the SQL with filter_zero_nums=True is longer
            // than without it.
            Assert.True(nonzero.AllSql.Length > all.AllSql.Length);
        }

        [Fact]
        public void GetPayStockDayReadsTheSignedInStoreAndDates()
        {
            // The store is the signed-in one. Result's Value carries xuhao.
            Reply r = Q("report.define.getpaystock.day.get", Nov1, Nov30, "user.Depot_Id=D3");
            Assert.Equal("D3", P(r, 0, "depot_id"));
            Assert.Equal("2026-11-30", P(r, 0, "filter_enddate"));
            Assert.Equal("xuhao", (string)r.Result["Value"]);
        }

        [Fact]
        public void DepotRetailReadsTheStoresSettingsThenItsSales()
        {
            // Statement 0 reads the store's paramjson settings by id. Statement 1 reads the sales.
            Reply r = Q("report.define.depot.retail.get", Nov1, Nov30, "user.Depot_Id=D3");
            Assert.Equal("D3", P(r, 0, "id"));
            Assert.Contains("paramjson", r.Sql(0));
            Assert.Equal("2026-11-01", P(r, 1, "filter_begdate"));
            // U0001 is not passed in these arguments, so it is the host's default signed-in user
            // id.
            Assert.Equal("U0001", P(r, 1, "user_id"));
        }

        [Fact]
        public void DepositStatementAndItsDetailReadTheMerchantsRows()
        {
            // Called without "--query", and the summary still builds the #jms table from the
            // dates.
            Reply sum = Host.Run("report.define.merchantdj.report.get", Nov1, Nov30);
            Assert.Equal(0, sum.Exit);
            Assert.Equal("2026-11-01", P(sum, 0, "filter_begdate"));
            Assert.Contains("INTO #jms", sum.Sql(0));
            // The view_u_certmch fixture row comes back in DataJson, so the detail's result rows
            // are the rows the query read.
            Reply sub = Host.Run(new { view_u_certmch = new[] { new { code = "DJ1", yfsums = 100 } } }, "report.define.merchantdjsub.report.get", Nov1, Nov30, "filter_merchant_id=M1");
            Assert.Equal("M1", P(sub, 0, "filter_merchant_id"));
            Assert.Equal("DJ1", (string)sub.DataJson[0]["code"]);
            Assert.Contains("b.yfsums,b.yssums", sub.Sql(0));
        }
        /// <summary>Rows for the tables a pivot report reads back: one column, column1.</summary>
        static readonly object OneColumn = new System.Collections.Generic.Dictionary<string, object>
        {
            ["tmp_*"] = new[] { new { number = 1, col_field = "column1", sizegroup = "size1", st_area = "华东" } }
        };

        [Fact]
        public void ClothingRetailRankPivotsItsAreasOrSaysThereIsNoData()
        {
            // The OneColumn fixture supplies sizegroup size1 and area 华东. The pivot runs over
            // sizegroup, and the layout heads a column with that area joined by "|" to a label.
            Reply r = Q(OneColumn, "report.define.clothing.retail.rank.get", Nov1, Nov30, "filter_summary=按款式查", "filter_show=按店");
            Assert.Equal("2026-11-01", P(r, 0, "filter_begdate"));
            Assert.Contains("PIVOT(SUM(retail_nums) FOR sizegroup IN (", r.AllSql);
            Assert.Contains("华东|销售数量", Fields(r));
            // Only rows of d_type above 1 that have stock or in-transit quantity are kept.
            Assert.Contains("WHERE b.d_type>1 and isnull(a.k_num,0)+isnull(a.zt_num,0)!=0", r.Sql(0));
            // Without fixture rows the report returns its no-data message as the error text.
            Reply none = Host.Run("report.define.clothing.retail.rank.get", Nov1, Nov30, "--query");
            Assert.Equal("没有销售数据或没有库存数据！", none.Error);
        }

        [Fact]
        public void EmployeAchievementViewsReadTheDatesAndTheirOwnGrouping()
        {
            // The two zbsummary modes must give different layouts.
            Reply day = Q("report.define.employeachievement.get", Nov1, Nov30, "zbsummary=按天+营业员汇总");
            Reply emp = Q("report.define.employeachievement.get", Nov1, Nov30, "zbsummary=按营业员汇总");
            Assert.Equal("2026-11-30", P(day, 0, "filter_enddate"));
            Assert.NotEqual(Fields(day), Fields(emp));
            // The store view binds the signed-in store as id and reports emp_code as its Value.
            Reply store = Q("report.thestore.employeachievement.get", Nov1, Nov30, "summary=按营业员汇总", "user.Depot_Id=D3");
            Assert.Equal("D3", P(store, 0, "id"));
            Assert.Equal("emp_code", (string)store.Result["Value"]);
            Reply total = Q("report.totalquery.employeachievement.get", Nov1, Nov30, "summary=按营业员汇总", "saletype=线下销售");
            Assert.Equal("2026-11-01", P(total, 0, "filter_begdate"));
            // Summarising by store joins the stores that have retail rows, taken as DISTINCT
            // depot_id from u_retail.
            Assert.Contains("INNER JOIN (SELECT DISTINCT depot_id FROM u_retail) AS b", Q("report.define.salespersonperformance.get", Nov1, Nov30, "summary=按店铺汇总").Sql(0));
            // The day-and-clerk mode groups by the sale date cast to DATE together with c.st_dut.
            Assert.Contains("CAST(a.sure_date AS DATE),c.st_dut", Q("report.thestore.employeachievement.get", Nov1, Nov30, "summary=按天+营业员汇总", "user.Depot_Id=D3").AllSql);
        }

        [Fact]
        public void EmployTargetDetailReadsTheStoresCommissionLines()
        {
            // The store is bound as depot_id. Data is a select of everything from a table.
            Reply r = Q("report.define.employ.targetdetail.get", Nov1, Nov30, "filter_summary=取结算价", "user.Depot_Id=D3");
            Assert.Equal("D3", P(r, 0, "depot_id"));
            Assert.Equal("2026-11-01", P(r, 0, "filter_begdate"));
            Assert.StartsWith("SELECT * FROM", r.Data);
        }

        [Fact]
        public void EmployTargetSummaryPivotsTheTargetTypesOrSaysThereIsNoData()
        {
            Reply r = Q(OneColumn, "report.define.employ.targetsummary.get", Nov1, Nov30, "filter_summary=按日期+店铺+营业员汇总", "filter_show=取结算价");
            // The end date is bound on the fifth statement, index 4. The pivot is over sizegroup,
            // and sure_date is in the layout.
            Assert.Equal("2026-11-30", P(r, 4, "filter_enddate"));
            Assert.Contains(") FOR sizegroup IN (", r.AllSql);
            Assert.Contains("\"FieldName\":\"sure_date\"", Fields(r));
            Reply none = Host.Run("report.define.employ.targetsummary.get", Nov1, Nov30, "--query");
            // With no fixture rows the no-data message is returned.
            Assert.Equal("无数据，请重新选择查询条件！", none.Error);
        }

        [Fact]
        public void IndepotAndPlanDiffPivotsTheSizesOrSaysThereIsNoData()
        {
            Reply r = Q(OneColumn, "report.indepotandplan.diff.ratio.analysis.get", Nov1, Nov30);
            Assert.Equal("2026-11-01", P(r, 0, "filter_begdate"));
            // The pivot column list is built from the fixture's col_field values, here just
            // column1. The same name appears as a layout field.
            Assert.Contains("FOR col_field IN (column1", r.AllSql);
            Assert.Contains("\"FieldName\":\"column1\"", Fields(r));
            Assert.Equal("未查询到数据！", Host.Run("report.indepotandplan.diff.ratio.analysis.get", Nov1, Nov30, "--query").Error);
        }
        /// <summary>All statements with the run's own table names taken out, to compare two runs.</summary>
        static string Norm(Reply r) { return System.Text.RegularExpressions.Regex.Replace(r.AllSql, "tmp_[0-9a-f]{32}", "tmp"); }

        [Fact]
        public void IndentInfoCreatesItsTableAtTheFirstStepAndPagesItAtTheLast()
        {
            // Step 1 creates the table named in Data and binds begdate with its time part.
            Reply first = Q("report.fixedtype.indentinfo.get", Nov1, Nov30, "exec_step=1,创建临时表", "filter_dtype=按款式");
            Assert.Equal("2026-11-01 00:00:00.000", P(first, 0, "begdate"));
            Assert.Contains(first.Data, first.Sql(0));
            // Step 6 is last and returns Tag 1. Its Data pages with TOP @@ROWCOUNT.
            Reply last = Q("report.fixedtype.indentinfo.get", Nov1, Nov30, "exec_step=6,组织数据", "filter_dtype=按款式");
            Assert.Equal(1, (int)last.Result["Tag"]);
            Assert.Contains("SELECT TOP @@ROWCOUNT a.*", last.Data);
            // At the last step, two summary modes must differ beyond their table names.
            Assert.NotEqual(Norm(last), Norm(Q("report.fixedtype.indentinfo.get", Nov1, Nov30, "exec_step=6,组织数据", "filter_dtype=按结算方+款+色+码")));
        }

        [Fact]
        public void InOutDetailQueriesByBranchOrStoreAndNothingElse()
        {
            Reply branch = Q("report.fixedtype.inoutdetail.get", Nov1, Nov30, "filter_dtype=按分支机构查询");
            Reply store = Q("report.fixedtype.inoutdetail.get", Nov1, Nov30, "filter_dtype=按店铺查询");
            // The end date is bound as the last moment of the day, 23:59:59.996.
            Assert.Equal("2026-11-30 23:59:59.996", P(branch, 0, "enddate"));
            Assert.NotEqual(Norm(branch), Norm(store));
            // Any mode other than branch or store produces no statements.
            Assert.Empty(Q("report.fixedtype.inoutdetail.get", Nov1, Nov30, "filter_dtype=x").Statements);
        }

        [Fact]
        public void InventoryGroupsTheStockRecordsByTheSummaryMode()
        {
            Reply depot = Q("report.define.inventory.get", Nov1, Nov30, "filter_dtype=按仓店汇总");
            Reply style = Q("report.define.inventory.get", Nov1, Nov30, "filter_dtype=按款式汇总");
            Assert.Equal("2026-11-01", P(depot, 0, "filter_begdate"));
            // The movements are limited to the period, and the dates join with a null-safe
            // equality so rows with no date still match.
            Assert.Contains("between @filter_begdate and @filter_enddate", depot.Sql(0));
            Assert.Contains("AND (c.sure_date = a.sure_date OR (c.sure_date IS NULL AND a.sure_date IS NULL))", depot.Sql(0));
            Assert.NotEqual(Norm(depot), Norm(style));
        }

        [Fact]
        public void IssueReturnTakesTheMoneyQueryForTheMoneySummary()
        {
            // Only the settlement-and-money summary reads the original price fh_j_price and shows
            // the original-price money column.
            Reply money = Q("report.define.issuereturn.get", Nov1, Nov30, "filter_summary=结算方+金额汇总");
            Reply nums = Q("report.define.issuereturn.get", Nov1, Nov30, "filter_summary=按店铺+款式汇总");
            Assert.Equal("2026-11-30", P(money, 0, "filter_enddate"));
            Assert.Contains("fh_j_price", money.Sql(0));
            Assert.DoesNotContain("fh_j_price", nums.Sql(0));
            Assert.Contains("发货原价金额", Fields(money));
        }

        [Fact]
        public void JxcComplexFillsOneRowTypePerMovementThenPivotsTheSizes()
        {
            // With filter_qckc=True, the row-type label is bound per movement statement. The
            // opening-stock type lands on statement 3 and the head-warehouse type on statement 16.
            Reply r = Q(OneColumn, "report.complex.jxc.stock.get", Nov1, Nov30, "filter_qckc=True");
            Assert.Equal("2026-11-01", P(r, 0, "filter_begdate"));
            Assert.Equal("A期初库存", P(r, 3, "d_type"));
            Assert.Equal("L总仓库存", P(r, 16, "d_type"));
            // With filter_qmkc=False and filter_zckc=True, the first statement still fills the J
            // row type by depot and style.
            Assert.Contains("'J期末库存' AS d_type,a.depot_id,t2.style_id", Q(OneColumn, "report.complex.jxc.stock.get", Nov1, Nov30, "filter_qmkc=False", "filter_zckc=True").Sql(0));
            Assert.StartsWith("select * from tmp_", r.Data);
        }

        [Fact]
        public void LogisticsAchieveReadsTheDates()
        {
            Reply r = Q("report.define.logistics.achieve.get", Nov1, Nov30);
            Assert.Equal("2026-11-01", P(r, 0, "filter_begdate"));
            Assert.Equal("2026-11-30", P(r, 0, "filter_enddate"));
            // Substring(14) strips a prefix such as "select * from " to get the table the first
            // statement fills.
            Assert.Contains("INTO " + r.Data.Substring(14), r.Sql(0));
            // The ratio converts the count to NUMERIC(10, 2) before dividing, so the result is not
            // whole-number division.
            Assert.Contains("CONVERT ( NUMERIC(10, 2), ISNULL ( c.sellpick_count, 0 )) / c.sellpick_tz_count", r.Sql(0));
            Assert.DoesNotContain("INNER JOIN  dbo.u_movesub b", r.Sql(0));
        }

        [Fact]
        public void MemberConsumptionBuildsItsTableStepByStepForTheCard()
        {
            // Step 01 reads the card from vipcard_code and the signed-in store. It also creates
            // the table named in Data, including the card's cr_date.
            Reply first = Q("report.fixedtype.memberconsumptionanalysis.get", Nov1, Nov30, "exec_step=01,查询VIP信息", "vipcard_code=V1", "user.Depot_Id=D3");
            Assert.Equal("V1", P(first, 0, "vipcard_code"));
            Assert.Equal("D3", P(first, 0, "depot_id"));
            Assert.Contains(first.Data, first.Sql(0));
            Assert.Contains(",vipcard.cr_date", first.Sql(0));
            // Step 05 is last and returns Tag 1.
            Reply last = Q("report.fixedtype.memberconsumptionanalysis.get", Nov1, Nov30, "exec_step=05,VIP信息汇总", "exec_temptable=tmp_x");
            Assert.Equal(1, (int)last.Result["Tag"]);
        }

        [Fact]
        public void MerchantLedgerReadsTheDates()
        {
            Reply r = Q("report.define.merchant.ledger.get", Nov1, Nov30);
            Assert.Equal("2026-11-01", P(r, 0, "filter_begdate"));
            Assert.StartsWith("select * from tmp_", r.Data);
        }

        [Fact]
        public void MerchantStatementReadsTheUsersMerchantTheChosenMerchantAndTheBill()
        {
            // The statement takes its merchant from the signed-in user's Merchant_Id. The sub
            // statement takes it from the merchant_id argument.
            Reply bill = Q("report.define.merchantbill.get", Nov1, Nov30, "filter_date=True", "user.Merchant_Id=M7");
            Assert.Equal("M7", P(bill, 0, "filter_merchant"));
            Reply sub = Q("report.define.merchantsubbill.get", Nov1, Nov30, "merchant_id=M1");
            Assert.Equal("M1", P(sub, 0, "filter_merchant"));
            // The bill row's id and merchant are bound on statement 1.
            Reply row = Q("report.define.merchantbill.sub.get", "id=B1", "merchant_id=M1");
            Assert.Equal("B1", P(row, 1, "id"));
            Assert.Equal("M1", P(row, 1, "merchant_id"));
        }

        [Fact]
        public void ModifyPriceByStyleDateReadsTheChosenBusinessUpToTheDay()
        {
            // The appointed date is bound as the end of that day, 23:59:59.997. The retail and
            // dispatch businesses differ in both SQL and layout.
            Reply retail = Q("report.define.modifypricebystyledate.register", "filter_appointdate=2026-11-15", "businesstype=零售调价");
            Reply sell = Q("report.define.modifypricebystyledate.register", "filter_appointdate=2026-11-15", "businesstype=发货调价");
            Assert.Equal("2026-11-15 23:59:59.997", P(retail, 0, "filter_appointdate"));
            Assert.NotEqual(Norm(retail), Norm(sell));
            Assert.NotEqual(Fields(retail), Fields(sell));
        }
        [Fact]
        public void OccupyStockPivotsTheSizesOfTheOccupiedStock()
        {
            Reply r = Q(OneColumn, "report.define.occupystock.get", Nov1, Nov30, "filter_rises_visible=False");
            Assert.Equal("2026-11-01", P(r, 0, "filter_begdate"));
            // The third statement orders sizes by their show order and then by size_id.
            Assert.Contains("ORDER BY b.showorder,a.size_id", r.Sql(2));
            Assert.StartsWith("select * from tmp_", r.Data);
            Assert.Equal("xuhao", (string)r.Result["Value"]);
            // The new register, run without dates, returns no Data.
            Reply empty = Q("report.define.occupystock.new.register", "filter_rises_visible=False");
            Assert.Null(empty.Data);
            // The two registers' SQL differs even after the date parameter is removed.
            Assert.NotEqual(Norm(r).Replace("@filter_begdate", ""), Norm(empty));
        }

        [Fact]
        public void OtherDepotStockSearchesTheStyleTextWithOrWithoutAttributes()
        {
            Reply plain = Q("report.define.otherdepotstock.register", "filter_attr=False", "filter_seach=ABC");
            Reply attr = Q("report.define.otherdepotstock.register", "filter_attr=True", "filter_seach=ABC");
            // The search text is bound on statement 2.
            Assert.Equal("ABC", P(plain, 2, "filter_seach"));
            Assert.NotEqual(Norm(plain), Norm(attr));
            // Leaving out ".by3" references, the attribute search must not use by3 as a bare
            // column.
            Assert.DoesNotContain(" by3", attr.AllSql.Replace(".by3", ""));
        }

        [Fact]
        public void OtherStockPivotsTheSizesOrSaysThereIsNoStock()
        {
            Reply mine = Q(OneColumn, "report.define.otherstock.get", "filter_dtype=按款式");
            // The summary mode is bound on statement 1, and the pivot adds column1 to the layout.
            Assert.Equal("按款式", P(mine, 1, "filter_dtype"));
            Assert.Contains("\"FieldName\":\"column1\"", Fields(mine));
            Reply hq = Q(OneColumn, "report.define.otherstockbymerchant.get", "business_condition=按数量显示", "filter_dtype=按款式");
            Assert.StartsWith("select * from tmp_", hq.Data);
            // An unknown business_condition returns no Data.
            Assert.Null(Q(OneColumn, "report.define.otherstockbymerchant.get", "business_condition=x").Data);
            Assert.Equal("没有库存数据！", Host.Run("report.define.otherstock.get", "--query").Error);
        }

        [Fact]
        public void PlanAndStockContrastTakesOnlyTheChosenDocuments()
        {
            // Every document flag is switched on.
            string[] all = { Nov1, Nov30, "filter_dtype=按款式汇总", "filter_plan=True", "filter_make=True", "filter_plansked=True", "filter_dptplan=True", "filter_indepot=True", "filter_outdepot=True", "filter_isstock=True" };
            Reply r = Q("report.define.planandstockcontrastreport.get", all);
            // Appending filter_plan=False after the True relies on the later value taking effect.
            // Leaving out the plan documents must shorten the SQL.
            Reply noPlan = Q("report.define.planandstockcontrastreport.get", all.Concat(new[] { "filter_plan=False" }).ToArray());
            Assert.Contains("u_plan", r.AllSql);
            Assert.True(Norm(noPlan).Length < Norm(r).Length);
            // The start date appears as a quoted literal in the SQL, not only as a parameter.
            Assert.Contains("'2026-11-01'", r.AllSql);
        }

        [Fact]
        public void PromotionDiscountReadsTheDates()
        {
            Reply r = Q("report.define.promotion.discount.get", Nov1, Nov30);
            Assert.Equal("2026-11-30", P(r, 0, "filter_enddate"));
            Assert.StartsWith("SELECT * FROM tmp_", r.Data);
        }

        [Fact]
        public void RegionStockTakesTheTickedRegionsOrAsksForOne()
        {
            // The fixture lists regions with ids 1 and 3. Each filter_region_<id> argument ticks
            // one of them.
            var regions = new { c_hr_virtual_regiondpt = new[] { new { id = 1, name = "华东" }, new { id = 3, name = "华南" } } };
            Reply r = Q(regions, "report.define.stockkf.region.get", "filter_region_1=True", "filter_region_3=True", "filter_dtype=按款色汇总");
            Assert.Contains("where (a.id in (1,3))", r.AllSql);
            Assert.Contains("colorid", Fields(r));
            // With no region ticked, the report asks for one instead of querying.
            Reply none = Host.Run(regions, "report.define.stockkf.region.get", "filter_region_1=False", "filter_dtype=按款色汇总", "--query");
            Assert.Equal("请选择区域！", none.Error);
        }
        [Fact]
        public void RetailDayGroupsTheStoresSalesByTheChosenMode()
        {
            Reply date = Q("report.define.retailday.get", Nov1, Nov30, "filter_attr=按日期查询", "filter_attr1=True", "user.Depot_Id=D3");
            Reply brand = Q("report.define.retailday.get", Nov1, Nov30, "filter_attr=按日期+品牌", "filter_attr1=True", "user.Depot_Id=D3");
            // The store is bound as id on statement 0 and as depot_id on statement 1.
            Assert.Equal("D3", P(date, 0, "id"));
            Assert.Equal("D3", P(date, 1, "depot_id"));
            Assert.NotEqual(Norm(date), Norm(brand));
            // An unknown filter_attr mode returns no Data.
            Assert.Null(Q("report.define.retailday.get", "filter_attr=x").Data);
        }

        [Fact]
        public void RetailInventoryBuildsItsSourceAndTheGroupingsReadIt()
        {
            Reply r = Q("report.fixedtype.retailinventory.get", Nov1, Nov30, "filter_dtype=按款色数据源", "filter_zt=True");
            Assert.Equal("2026-11-01", P(r, 0, "filter_begdate"));
            // The data-source step returns Tag 88, and its MessageInfo text appears in statement
            // 1.
            Reply ds = Host.Run("report.retailinventory.ds.get", "filter_dtype=按款色数据源", Nov1, Nov30);
            Assert.Equal(88, (int)ds.Result["Tag"]);
            Assert.Contains((string)ds.Result["MessageInfo"], ds.Sql(1));
            // ds1 and dscube take their table name and day count from the data JSON. The cube
            // groups with GROUPING over st_type.
            Reply one = Host.Run("report.retailinventory.ds1.get", "data={\"tablename\":\"tmp_t\",\"days\":7}");
            Assert.Contains("tmp_t", one.Sql(0));
            Reply cube = Host.Run("report.retailinventory.dscube.get", "data={\"tablename\":\"tmp_t\",\"days\":7,\"type\":1}");
            Assert.Contains("GROUPING(a.[st_type])", cube.Sql(0));
        }

        [Fact]
        public void RetailOtherStockSearchesTheStyleTextAsAParameter()
        {
            var rows = new System.Collections.Generic.Dictionary<string, object> { ["tmp_*"] = new[] { new { number = 1, col_field = "column1" } } };
            // filter_dtype is the style search text. It is bound as dtype on statement 1 and used
            // inside a LIKE pattern.
            Reply r = Q(rows, "report.define.retailotherstockreport.get", "filter_dtype=AB");
            Assert.Equal("AB", P(r, 1, "dtype"));
            Assert.Contains("styleid like '%' + @dtype + '%'", r.Sql(1));
            Reply hq = Q(rows, "report.define.retailotherstockbymerchantreport.get", "business_condition=模糊查询", "filter_dtype=AB");
            Assert.Equal("AB", P(hq, 1, "dtype"));
            // With no search text, the LIKE condition and its parameter are left out.
            Assert.DoesNotContain("@dtype", Q(rows, "report.define.retailotherstockreport.get").Sql(1));
        }

        [Fact]
        public void RetailPriceReportsAreLimitedToTheUsersPower()
        {
            Reply change = Q("report.define.retail.changetj.get", "user.UserId=U7");
            // Both price reports limit rows to the user id bound as power_user_id.
            Assert.Equal("U7", P(change, 0, "power_user_id"));
            Reply follow = Q("report.define.retail.follow.get", "user.UserId=U7");
            Assert.Equal("U7", P(follow, 0, "power_user_id"));
            Assert.NotEqual(Norm(change), Norm(follow));
        }

        [Fact]
        public void RetailPaymentMethodsPivotTheMethodsOverTheLookBackDays()
        {
            // The b_depot fixture gives the store a paramjson setting, and the tmp_ row supplies
            // one payment method to pivot.
            var rows = new System.Collections.Generic.Dictionary<string, object>
            {
                ["tmp_*"] = new[] { new { number = 1, col_field = "column1", skfs_name = "现金" } },
                ["b_depot"] = new[] { new { paramjson = "{\"P1021\":3}" } }
            };
            Reply r = Q(rows, "report.define.retailskfsnewreport.get", Nov1, Nov30, "user.Depot_Id=D3", "user.UserType=Depot");
            Assert.Equal("D3", P(r, 1, "depot_id"));
            // For a store user, the look-back window is counted back from @query_enddate, and
            // sales start at @begdate.
            Assert.Contains("DATEADD(DAY,-4,@query_enddate)", r.AllSql);
            Assert.Contains("bb.sure_date between @begdate and @filter_enddate", r.AllSql);
            Assert.Contains("收款方式|现金", Fields(r));
            Reply all = Q(rows, "report.define.retailskfsnewreport.get", Nov1, Nov30);
            // Without a store user, the plain start date is used and is bound on statement 6.
            Assert.Contains("bb.sure_date between @filter_begdate and @filter_enddate", all.AllSql);
            Assert.Equal("2026-11-01", P(all, 6, "filter_begdate"));
            // With no fixture rows the no-sales message is returned.
            Assert.Equal("没有销售数据！", Host.Run("report.define.retailskfsnewreport.get", Nov1, Nov30, "--query").Error);
        }

        [Fact]
        public void RetailPaymentSummaryGroupsByTheChosenMode()
        {
            Reply day = Q("report.define.retailskfs.get", Nov1, Nov30, "filter_attr=日期汇总方式");
            Reply bill = Q("report.define.retailskfs.get", Nov1, Nov30, "filter_attr=日期+单号汇总方式");
            Assert.Equal("2026-11-30", P(day, 0, "filter_enddate"));
            Assert.NotEqual(Norm(day), Norm(bill));
            Assert.NotEqual(Fields(day), Fields(bill));
            // The date-store-daily-statement mode must not pivot a cash payment column.
            Assert.DoesNotContain("[skfs_c现金]", Q("report.define.retailskfs.get", Nov1, Nov30, "filter_attr=日期+店铺+日结单汇总方式").AllSql);
        }

        [Fact]
        public void RetailSubFiltersTheStoresLinesByDateKindAndStyle()
        {
            // The 按制单日期 mode filters on the creation date. The store and style text are bound on
            // statement 1.
            Reply r = Q("report.define.retailsub.get", Nov1, Nov30, "filter_dtype=按制单日期", "filter_styleid=S1", "user.Depot_Id=D3");
            Assert.Equal("D3", P(r, 1, "depot_id"));
            Assert.Equal("S1", P(r, 1, "styleid"));
            Assert.Contains("r.cr_date >= @filter_begdate", r.Sql(1));
            Assert.Contains("s.styleid like '%' + @styleid + '%'", r.Sql(1));
            // Without a style, the style condition and its parameter are dropped.
            Assert.DoesNotContain("@styleid", Q("report.define.retailsub.get", Nov1, Nov30, "filter_dtype=按制单日期").Sql(1));
            Reply emp = Q("report.define.retailsub.subemp.get", Nov1, Nov30, "user.Depot_Id=D3");
            // The sub-employee view binds the signed-in store under the name user_id.
            Assert.Equal("D3", P(emp, 1, "user_id"));
            Assert.Equal("2026-11-01", P(emp, 1, "filter_begdate"));
            // With the b_depot setting and this user type, even an unknown mode binds the store on
            // statement 1.
            Reply late = Q(new { b_depot = new[] { new { paramjson = "{\"P1021\":3}" } } }, "report.define.retailsub.get", Nov1, Nov30, "filter_dtype=x", "user.Depot_Id=D3", "user.UserType=b0069");
            Assert.Equal("D3", P(late, 1, "depot_id"));
            // The @user_id parameter is directly followed by an OBJECT_ID check.
            Assert.Contains("@user_id IF OBJECT_ID", late.Sql(1));
            // The fixture returns one hour window on the single day queried.
            var hour = new System.Collections.Generic.Dictionary<string, object> { ["tmp_*"] = new[] { new { begdate = "2026-11-01T10:00:00", enddate = "2026-11-01T10:59:59" } } };
            Reply hours = Q(hour, "report.define.retailsub.get", Nov1, "filter_enddate=2026-11-01", "filter_dtype=按销售时间点汇总", "user.Depot_Id=D3");
            Assert.Equal("D3", P(hours, 2, "depot_id"));
            // The sale-time-point mode limits the store twice within statement 2.
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(hours.Sql(2), "and r.depot_id = @depot_id").Count);
        }

        [Fact]
        public void StyleColorInfoShowsEachColumnOnceAndTheFabricFromItsOwnColumn()
        {
            string fields = Fields(Q("report.define.stylecolorinfo.register"));
            // The layout is a JSON array. No FieldName may repeat, and the fabric column is
            // style_st_material.
            var names = JArray.Parse(fields).Select(f => (string)f["FieldName"]).ToList();
            Assert.Equal(names.Count, names.Distinct().Count());
            Assert.Contains("\"FieldName\":\"style_st_material\",\"FieldText\":\"面料\"", fields);
        }
    }
}
