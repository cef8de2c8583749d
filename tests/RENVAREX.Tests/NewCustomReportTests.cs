using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RENVAREX.Tests
{
    /// <summary>The NewCustomReport parts (002 over 011): each job through the host's dispatch.</summary>
    public class NewCustomReportTests
    {
        /// <summary>
        /// MessageInfo holds the field list as JSON text; tests either search it as a string or
        /// parse it with JArray.
        /// </summary>
        static string Fields(Reply r) { return (string)r.Result["MessageInfo"]; }

        /// <summary>
        /// Finding by content keeps the test independent of the statement's position. First throws
        /// InvalidOperationException when no statement holds the text, which fails the test.
        /// </summary>
        static string Statement(Reply r, string text)
        {
            return r.Statements.Select(s => (string)s["Sql"]).First(s => s.Contains(text));
        }

        /// <summary>
        /// Same lookup as Statement but answers the Parameters object; when several statements hold
        /// the text, only the first counts.
        /// </summary>
        static JObject ParametersOf(Reply r, string text)
        {
            return (JObject)r.Statements.First(s => ((string)s["Sql"]).Contains(text))["Parameters"];
        }

        [Fact]
        public void BoxSingleDetailPivotsTheBoxSizesOverTheBillLines()
        {
            // itemid is sent, but statement 1 must bind exactly filter_code, cz_id and the default
            // power_user_id U0001.
            Reply r = Host.Run(new { view_user_style = new[] { new { sizeid = "S" }, new { sizeid = "M" } } },
                "report.newcustom.boxsingle.detail.get", "filter_code=B1", "cz_id=C9", "itemid=1024127");
            Assert.Equal(0, r.Exit);
            Assert.Equal(new JObject { ["filter_code"] = "B1", ["cz_id"] = "C9", ["power_user_id"] = "U0001" }, r.Parameters(1));
            Assert.Contains("inner join #sty sty on s.id = sty.id", r.Sql(1));
            Assert.Contains("INNER JOIN #sty sty on b.style_id=sty.id", r.Sql(2));
            // Each view_user_style size row becomes its own SUM(case ...) column, so the two rows
            // give an S column and an M column.
            Assert.Contains("SUM(case sz.sizeid when 'S'", r.Sql(1));
            Assert.Contains("SUM(case sz.sizeid when 'M'", r.Sql(1));
            Assert.Contains("inner join u_sellsub sub", r.Sql(1));
            Assert.Equal("[]", r.Data);
        }

        [Fact]
        public void ComGrossAnalysisHasColumnsForEachMonthOfTheRange()
        {
            // The single tmp_* month row supplies one bucket. Its begin and end bound the CASE,
            // and its months value names the column sl plus that month in both the SQL and the
            // field list.
            Reply r = Host.Run(new Dictionary<string, object> { ["tmp_*"] = new[] { new { begdate = "2026-01-01", enddate = "2026-01-31 23:59:59.997", months = "2026-01" } } },
                "report.department.comgrossanalysis.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20", "--query");
            Assert.Equal(0, r.Exit);
            // begdater is bound in statement 0 but enddater in statement 1, so the two dates
            // travel in different statements.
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
            // Region 7 is ticked and 9 is not, so only 7 enters the depot IN list of the #tmp1
            // statement.
            Reply r = Host.Run(regions, "report.newcustomer.fh.query", "filter_region_7=true", "filter_region_9=false", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Contains("aa.depot_id in(7)", Statement(r, "#tmp1"));
            Assert.Contains("xq_Z1nums", Fields(r));

            // With no region ticked, the job ends with exit 1 and the region error text, compared
            // literally.
            Reply none = Host.Run(regions, "report.newcustomer.fh.query", "--query");
            Assert.Equal(1, none.Exit);
            Assert.Equal("请选择区域仓！", none.Error);
        }

        [Fact]
        public void CurrentlyKFStockListsEachTotalColumnOnce()
        {
            // One region and one tmp_* row whose totals repeat under the xq, yf and qf prefixes.
            var rows = new Dictionary<string, object> { ["u_fh_regiondpt"] = new[] { new { id = "7", name = "East" } },
                ["tmp_*"] = new[] { new { xq_S = 2, yf_S = 1, qf_S = 1, xq_Z1nums = 2, yf_Z1nums = 1, qf_Z1nums = 1 } } };
            List<string> names = JArray.Parse(Fields(Host.Run(rows, "report.newcustomer.fh.query", "filter_region_7=true", "--query"))).Select(f => (string)f["FieldName"]).ToList();
            Assert.Contains("qf_S", names);
            // Comparing the list with its Distinct fails as soon as any FieldName is listed twice.
            Assert.Equal(names.Distinct(), names);
        }
            [Fact]
        public void CustomerProfitReadsTheSalesOfTheRange()
        {
            // Both dates stay parameters. The Data's table name, after the "select * from "
            // prefix, must be the INTO target of statement 0.
            Reply r = Host.Run("report.newcustom.profitanalysis.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Equal("2026-01-01", (string)r.Parameters(0)["filter_begdate"]);
            Assert.Equal("2026-01-20", (string)r.Parameters(0)["filter_enddate"]);
            Assert.Contains("a.sure_date BETWEEN @filter_begdate AND @filter_enddate", r.Sql(0));
            Assert.Contains("INTO " + r.Data.Substring("select * from ".Length), r.Sql(0));
            // jfmoney must be t1.fhxj less t2.thxj, with each null taken as 0.
            Assert.Contains("(ISNULL(t1.fhxj,0) - ISNULL(t2.thxj,0)) as jfmoney", r.Sql(0));
        }

        [Fact]
        public void DJPriceGroupSumsByTheChosenGrouping()
        {
            // This filter_dtype value with a MerchantsMain user groups by merchant and price, not
            // by depot. Data must end with the xuhao ordering.
            Reply r = Host.Run("report.newcustom.djprice.group.get", "filter_dtype=分公司+价位", "user.UserType=MerchantsMain", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Contains("GROUP BY cc.merchantid,cc.s_name,aa.x_price", r.Sql(0));
            Assert.DoesNotContain("bb.depotid,bb.s_name,aa.x_price", r.Sql(0));
            Assert.EndsWith(" ORDER BY xuhao ASC;", r.Data);
            Assert.Contains("\"merchantid\"", Fields(r));
        }

        [Fact]
        public void DJReportFiltersByPriceListOrRange()
        {
            // List mode puts the prices in as literals: "100,250.5" becomes in (100,250.5).
            Reply list = Host.Run("report.newcustomer.dj.query", "filter_dtype=true", "prices=100,250.5", "user.UserType=Merchant", "--query");
            Assert.Equal(0, list.Exit);
            Assert.Contains("a.s_price in (100,250.5)", list.Sql(0));
            Assert.Contains("#jms", list.Sql(0));

            // Range mode binds both price bounds; for a SysUser the merchant comes from
            // user.Merchant_Id as merchant_id.
            Reply range = Host.Run("report.newcustomer.dj.query", "filter_dtype=false", "begprice=10", "endprice=50", "user.UserType=SysUser", "user.Merchant_Id=M7", "--query");
            Assert.Contains("a.s_price between @begprice and @endprice", range.Sql(0));
            Assert.Equal(new JObject { ["begprice"] = "10", ["endprice"] = "50", ["merchant_id"] = "M7" }, range.Parameters(0));

            // A non-numeric price stops the job with exit 1 before any statement is sent.
            Reply bad = Host.Run("report.newcustomer.dj.query", "filter_dtype=true", "prices=100,abc", "user.UserType=Merchant", "--query");
            Assert.Equal(1, bad.Exit);
            Assert.Empty(bad.Statements);
        }

        [Fact]
        public void DepotExpressListsTheLogisticsOfTheRange()
        {
            Reply r = Host.Run("report.define.logistics.express.get", "filter_begdate=2026-02-01", "filter_enddate=2026-02-05", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Equal("2026-02-05", (string)r.Parameters(0)["filter_enddate"]);
            Assert.Contains("FROM u_logistics a,u_msell b", r.Sql(0));
            Assert.Contains("#getdpt", r.Sql(0));
        }

        [Fact]
        public void DepotStockSearchesTheBarcodeOrKeepsTheStylePower()
        {
            // The first filter_dtype value with a search text filters clothingid by a LIKE literal
            // and leaves out the #sty style power.
            Reply search = Host.Run("report.newcustom.depotstock.get", "filter_dtype=按款式", "filter_seach=AB1", "--query");
            Assert.Equal(0, search.Exit);
            Assert.Contains("b.clothingid like '%AB1%'", search.Sql(0));
            Assert.DoesNotContain("#sty", search.Sql(0));

            // The second value keeps the power as an EXISTS on #sty and adds sizeid to both the
            // SQL and the fields.
            Reply all = Host.Run("report.newcustom.depotstock.get", "filter_dtype=按款式+颜色+尺码", "--query");
            Assert.Contains("EXISTS(SELECT 1 FROM #sty t2 WHERE t2.id=c.id)", all.Sql(0));
            Assert.Contains("e.sizeid", all.Sql(0));
            Assert.Contains("\"sizeid\"", Fields(all));
        }

        [Fact]
        public void DepotStockGroupGroupsByTheChosenAttribute()
        {
            // Season grouping selects st_month as itemname, the field that Result Value names, and
            // joins stock on both style and depot.
            Reply r = Host.Run("report.newcustom.depotstockgroup.get", "filter_dtype=按季节汇总", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Contains("[a].[st_month] as itemname", r.Sql(0));
            Assert.Contains("c on a.id=c.style_id AND c.depot_id=b.id", r.Sql(0));
            Assert.Equal("itemname", (string)r.Result["Value"]);
        }

        [Fact]
        public void DepotStyleStockTwoGetPivotsTheSizesOfTheStyle()
        {
            // One size row under tmp_* feeds the size steps. filter_style1 is bound as
            // filter_style and matched with a LIKE on both sides.
            var sizes = new Dictionary<string, object> { ["tmp_*"] = new[] { new { size_id = 5, sizeid = "S", sizegroup = "size1" } } };
            Reply r = Host.Run(sizes, "report.extreport.depotstystock.two.get", "filter_style1=ST9", "filter_by1=True", "filter_knum=True", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Equal("ST9", (string)r.Parameters(0)["filter_style"]);
            Assert.Contains("a.styleid LIKE '%'+@filter_style+'%'", r.Sql(0));
            // With these flags the query must also keep rows whose p_num is nonzero.
            Assert.Contains("OR ISNULL(a.p_num,0) <> 0", r.Sql(0));
            Assert.Contains("pw.style_id = a.id", r.Sql(0));
            // Assert.Single over the matches requires #sty to be filled exactly once in statement
            // 0.
            Assert.Single(Regex.Matches(r.Sql(0), @"INTO #sty\b").Cast<Match>());
            Assert.Contains("ORDER BY b.showorder,a.size_id", r.Sql(1));
            Assert.Contains("size1", r.Sql(2));
            Assert.StartsWith("SELECT * FROM tmp_", r.Data);

            // Without any rows the job ends with exit 1 and the no-stock error.
            Reply none = Host.Run("report.extreport.depotstystock.two.get", "filter_style1=ST9", "--query");
            Assert.Equal(1, none.Exit);
            Assert.Equal("没有库存数据！", none.Error);
        }

        [Fact]
        public void DepotVIPExpandCountsCardsByMonthOrDay()
        {
            var periods = new Dictionary<string, object> { ["tmp_*"] = new[] { new { begdate = "2026-01-01", enddate = "2026-01-31", months = "2026-01", day = "2026-01-01" } } };
            // With the first dtype value and store grouping, the dates bind in statement 1 and
            // statement 2 holds no @dtype condition.
            Reply month = Host.Run(periods, "report.newcustom.depotvip.expand.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20", "filter_dtype=不限", "filter_gtype=按店铺汇总", "--query");
            Assert.Equal(0, month.Exit);
            Assert.Equal(new JObject { ["begdater"] = "2026-01-01", ["enddater"] = "2026-01-20" }, month.Parameters(1));
            Assert.Contains("[fz2026-01]", month.Sql(2));
            Assert.DoesNotContain("= @dtype", month.Sql(2));

            // A card-kind dtype together with filter_day binds dtype in statement 2 and adds the
            // equality condition.
            Reply day = Host.Run(periods, "report.newcustom.depotvip.expand.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20", "filter_dtype=J 金卡", "filter_day=True", "filter_gtype=按店铺类型汇总", "--query");
            Assert.Equal("J 金卡", (string)day.Parameters(2)["dtype"]);
            Assert.Contains("= @dtype", day.Sql(2));
        }

        [Fact]
        public void DesignerMLRateReadsTheRange()
        {
            Reply r = Host.Run("report.newcustom.designer.mlrate.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Equal("2026-01-20", (string)r.Parameters(0)["filter_enddate"]);
            Assert.StartsWith("select * from tmp_", r.Data);
        }
            [Fact]
        public void DtpMonthRetailHasAColumnPerStore()
        {
            // With a store row, the fields include sx and Data ends with the alias "as tb".
            // Without rows, the job fails with the no-data error.
            var stores = new Dictionary<string, object> { ["tmp_*"] = new[] { new { xuhao = 1, depotname = "D1" } } };
            Reply r = Host.Run(stores, "report.newcustom.dtpmonthretail.repot", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20", "filter_dtype=实销金额", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Equal("2026-01-20", (string)r.Parameters(0)["filter_enddate"]);
            Assert.Contains("sx", Fields(r));
            Assert.EndsWith(" as tb", r.Data);

            Reply none = Host.Run("report.newcustom.dtpmonthretail.repot", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20", "--query");
            Assert.Equal("没有数据！", none.Error);
        }

        [Fact]
        public void DtpMonthRetailComparesEachWeekWithTheWeekBefore()
        {
            // Three week rows numbered 1, 2 and 4. For dday 4 the compared week is dday 3, one
            // less by number rather than the previous row's 2, so the SQL reads a week that has no
            // row of its own.
            var weeks = new Dictionary<string, object> { ["tmp_*"] = new[] { new { xuhao = 1, depotname = "D1", dday = 1 }, new { xuhao = 2, depotname = "D2", dday = 2 }, new { xuhao = 3, depotname = "D3", dday = 4 } } };
            Reply r = Host.Run(weeks, "report.newcustom.dtpmonthretail.repot", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31", "filter_dtype=结算金额", "--query");
            Assert.Equal(0, r.Exit);
            string sql = Statement(r, "#tempst1");
            Assert.Contains("FROM #temp2 where dday=4 group by dday", sql);
            Assert.Contains("from #temp2 where dday=3 group by dday;", sql);
        }

        [Fact]
        public void EmpAchievementSkfsPivotsThePaymentMethods()
        {
            // b_depot supplies the depot's parameter JSON and tmp_* one payment method, whose name
            // must reach the fields.
            var rows = new Dictionary<string, object>
            {
                ["b_depot"] = new[] { new { paramjson = "{\"P1021\":6}" } },
                ["tmp_*"] = new[] { new { skfs_id = 1, skfs_name = "现金", col_field = "column1", number = 1 } },
            };
            Reply r = Host.Run(rows, "report.newcustom.emp.achievement.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20", "user.Depot_Id=D5", "user.UserType=DepotAdmin", "--query");
            Assert.Equal(0, r.Exit);
            // user.Depot_Id D5 is bound as id in the first statement and again as depot_id in the
            // #temp1 statement.
            Assert.Equal("D5", (string)r.Parameters(0)["id"]);
            string main = Statement(r, "#temp1");
            Assert.Contains("DATEADD(DAY,-7,@filter_enddate)", main);
            // Equal first and last indexes mean "declare @begdate" occurs at most once; if it were
            // absent, both would be -1 and this check would still pass.
            Assert.Equal(main.IndexOf("declare @begdate"), main.LastIndexOf("declare @begdate"));
            Assert.Equal("D5", (string)ParametersOf(r, "#temp1")["depot_id"]);
            Assert.Contains("现金", Fields(r));

            // Without rows the job fails with the no-sales error.
            Reply none = Host.Run("report.newcustom.emp.achievement.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20", "--query");
            Assert.Equal("没有销售数据！", none.Error);
        }

        [Fact]
        public void FinanceDataStatisticsGroupsByTheChosenWay()
        {
            // Store grouping numbers rows by depotid and takes each merchant's smallest depot id
            // within #dpt; no ordering by merchantid may remain.
            Reply r = Host.Run("report.newcustom.finance.statistics.report", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20", "filter_type=按店铺", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Equal("2026-01-01", (string)r.Parameters(0)["filter_begdate"]);
            Assert.Contains("ROW_NUMBER() OVER (ORDER BY c.depotid) AS xuhao", r.Sql(0));
            Assert.Contains("MIN(b.id) id FROM dbo.b_depot b(NOLOCK),#dpt d WHERE b.id=d.id GROUP BY b.merchant_id) m", r.Sql(0));
            Assert.Contains("INSERT (code,lsnums,lsx_price,lsce_price,lszk_price,lsq_price,lsj_cost,lsfcalcsums,lss_price,sure_date,", r.Sql(0));
            Assert.DoesNotContain("ORDER BY c.merchantid", r.Sql(0));
        }

        [Fact]
        public void GrossProfitMarginxlHasColumnsForEachMonth()
        {
            // Both dates bind in statement 0; the month from the tmp_* row must show in statement
            // 1 and in the fields.
            var months = new Dictionary<string, object> { ["tmp_*"] = new[] { new { begdate = "2026-01-01", enddate = "2026-01-31", months = "2026-01" } } };
            Reply r = Host.Run(months, "report.newcustom.profitmarginxl.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Equal(new JObject { ["begdater"] = "2026-01-01", ["enddater"] = "2026-01-20" }, r.Parameters(0));
            Assert.Contains("2026-01", r.Sql(1));
            Assert.Contains("2026-01", Fields(r));
        }

        [Fact]
        public void IndenSituationSumsByMerchantOrSku()
        {
            // Same range, two groupings: statement 0 and the field list must differ, and neither
            // may contain the "cz_id IN (SELECT id FROM #tmp1))" text.
            Reply merchant = Host.Run("report.newcustom.indent.situation.repot", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20", "filter_group=按结算方汇总", "--query");
            Reply sku = Host.Run("report.newcustom.indent.situation.repot", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20", "filter_group=按SKU汇总", "--query");
            Assert.Equal(0, merchant.Exit);
            Assert.Equal(new JObject { ["begdate"] = "2026-01-01", ["enddate"] = "2026-01-20", ["power_user_id"] = "U0001" }, merchant.Parameters(0));
            Assert.NotEqual(merchant.Sql(0), sku.Sql(0));
            Assert.NotEqual(Fields(merchant), Fields(sku));
            Assert.DoesNotContain("cz_id IN (SELECT id FROM #tmp1))", merchant.Sql(0));
            Assert.DoesNotContain("cz_id IN (SELECT id FROM #tmp1))", sku.Sql(0));
        }

        [Fact]
        public void IndentAnalysisTakesTheTickedBillTypes()
        {
            var sizes = new Dictionary<string, object> { ["tmp_*"] = new[] { new { size_id = 5, sizeid = "S", sizegroup = "size1" } } };
            // The three ticked bill types must yield d_type IN(0,2). The size row's group size1
            // must reach the fields, and statement 2 orders sizes by showorder then size_id.
            Reply r = Host.Run(sizes, "report.newcustom.indentanalysis.repot", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20", "filter_dh=True", "filter_ph=True", "filter_pfc=True", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Contains("a.d_type IN(0,2)", r.Sql(0));
            Assert.Contains("SUM(s.k_num) AS k_nums", r.Sql(0));
            Assert.Equal("2026-01-20", (string)r.Parameters(0)["filter_enddate"]);
            Assert.Contains("size1", Fields(r));
            Assert.Contains("ORDER BY b.showorder,a.size_id", r.Sql(2));

            // With filter_pfc False and no other type ticked, the job fails asking for a bill
            // type.
            Reply none = Host.Run("report.newcustom.indentanalysis.repot", "filter_pfc=False", "--query");
            Assert.Equal("请选择一种单据类型！", none.Error);
        }
            [Fact]
        public void InventryTwoQueryPivotsTheCountedSizes()
        {
            // The u_inventory row gives size id 3 named S, so the pivot column is [S] AS cy_3 over
            // the temp table #temp_pivot3.
            var sizes = new { u_inventory = new[] { new { id = 3, sizeid = "S", sizename = "S" } } };
            Reply r = Host.Run(sizes, "report.newcustom.inventry.cysub.get", "filter_code=101, 102");
            Assert.Equal(0, r.Exit);
            // "101, 102" loses its space and becomes IN ( 101,102 ).
            Assert.Contains("main.id IN ( 101,102 )", r.Sql(0));
            Assert.Contains("[S] AS cy_3", Statement(r, "PIVOT"));
            Assert.Contains("#temp_pivot3 c ON a.id=c.id AND", Statement(r, "PIVOT"));
            Assert.Contains("cy_3", Fields(r));
            Assert.Equal(88, (int)r.Result["Tag"]);

            // A code list with a non-numeric entry ends with exit 2.
            Assert.Equal(2, Host.Run("report.newcustom.inventry.cysub.get", "filter_code=1;DROP").Exit);
        }

        [Fact]
        public void JxcReportByDateTakesTheDepotsOfTheUserKind()
        {
            // UserType Departmnet takes a different depot source from the default user, whose SQL
            // reads view_user_depot.
            Reply dept = Host.Run("report.newcustom.jxcbydate.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20", "user.UserType=Departmnet", "--query");
            Reply other = Host.Run("report.newcustom.jxcbydate.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20", "--query");
            Assert.Equal(0, dept.Exit);
            Assert.Equal("2026-01-20", (string)dept.Parameters(0)["enddate"]);
            Assert.Contains("a.sure_date between @begdate and @enddate", dept.Sql(0));
            Assert.Contains("view_user_depot", other.Sql(0));
            // Substring throws ArgumentOutOfRangeException if either statement is shorter than 120
            // characters.
            Assert.NotEqual(dept.Sql(0).Substring(0, 120), other.Sql(0).Substring(0, 120));
        }

        [Fact]
        public void LabelRecordsCountsThePrintsOfTheRange()
        {
            Reply r = Host.Run("report.define.tmstylelabel.records.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Equal("2026-01-01", (string)r.Parameters(0)["filter_begdate"]);
            // The INTO target must be the table named in Data after the "select * from " prefix.
            Assert.Contains("INTO " + r.Data.Substring("select * from ".Length), r.Sql(0));
        }

        [Fact]
        public void LogisticsMessageKeepsBothDepotsToThePowerAndCanTakeUnsureOnly()
        {
            // filter_Unsure=true keeps only rows whose exp.states is null or 0. Both depots are
            // limited through exists subqueries, and Data numbers rows by sure_date, code and
            // depotid.
            Reply r = Host.Run("report.newcustom.logistics.message.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20", "filter_Unsure=true", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Contains("exists(SELECT", r.Sql(0));
            Assert.Contains("a.setdepot_id", r.Sql(0));
            Assert.Contains("isnull(exp.states,0)=0", r.Sql(0));
            Assert.Equal("2026-01-20", (string)r.Parameters(0)["filter_enddate"]);
            Assert.StartsWith("select ROW_NUMBER()OVER(ORDER BY sure_date,code,depotid) AS xuhao,* from tmp_", r.Data);

            // filter_Unsure=false drops the exp.states condition entirely.
            Reply sure = Host.Run("report.newcustom.logistics.message.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20", "filter_Unsure=false", "--query");
            Assert.DoesNotContain("exp.states", sure.Sql(0));
        }

        [Fact]
        public void MchOtherCertSpansWholeDays()
        {
            // The begin date becomes midnight .000, and an end with time 10:00 becomes that day at
            // 23:59:59.888, so the time that was sent is ignored.
            Reply r = Host.Run("report.newcustom.mchothercert.query", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20T10:00", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Equal("2026-01-01 00:00:00.000", (string)r.Parameters(0)["begdate"]);
            Assert.Equal("2026-01-20 23:59:59.888", (string)r.Parameters(0)["enddate"]);
            Assert.Equal("merchantid", (string)r.Result["Value"]);
        }

        [Fact]
        public void NextRetailSearchesOnlyTheTextsSent()
        {
            // Only the texts sent are bound: filter_text as a vipcode LIKE and filter_text3 as an
            // exact code; filter_text1 must not appear.
            Reply r = Host.Run("report.newcustom.next.retail.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20", "filter_text=Li", "filter_text3=R9", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Contains("b.vipcode like '%'+@filter_text+'%'", r.Sql(0));
            Assert.Contains("a.code= @filter_text3", r.Sql(0));
            Assert.DoesNotContain("@filter_text1", r.Sql(0));
            Assert.Equal("R9", (string)r.Parameters(0)["filter_text3"]);
        }

        [Fact]
        public void OneStyleReceiveTrackListsTheStyleAndItsBillDetail()
        {
            // The filter arrives as JSON in data. begdt widens to 00:00:00.001 and enddt to
            // 23:59:59.997, and the depot comes from user.Depot_Id.
            Reply list = Host.Run("report.newcustom.stybytrack.pos.get", "data={\"begdt\":\"2026-01-01\",\"enddt\":\"2026-01-20\",\"styleid\":\"ST1\"}", "user.Depot_Id=D5");
            Assert.Equal(0, list.Exit);
            Assert.Equal(new JObject { ["begdt"] = "2026-01-01 00:00:00.001", ["enddt"] = "2026-01-20 23:59:59.997", ["depotid"] = "D5", ["styleid"] = "ST1" }, list.Parameters(0));
            Assert.DoesNotContain("'d_outindentsub'", list.Sql(0));
            Assert.Contains("SELECT '发货',a.id AS msellid,a.code,", list.Sql(0));

            var sizes = new { u_sell = new[] { new { sizeid = "M" } } };
            // The tbname u_sellsub is joined by name, and code and styleid bind in statement 1,
            // whose size list holds M from the u_sell row.
            Reply sub = Host.Run(sizes, "report.newcustom.stybytracksub.pos.get", "data={\"tbname\":\"u_sellsub\",\"code\":\"C1\",\"styleid\":\"ST1\"}");
            Assert.Equal(0, sub.Exit);
            Assert.Contains("INNER JOIN u_sellsub sub", sub.Sql(0));
            Assert.Equal(new JObject { ["code"] = "C1", ["styleid"] = "ST1" }, sub.Parameters(1));
            Assert.Contains("'M'", sub.Sql(1));

            // A tbname that is not a bare table name fails the job, and no statement may contain
            // it.
            Reply bad = Host.Run("report.newcustom.stybytracksub.pos.get", "data={\"tbname\":\"u_sell;--\",\"code\":\"C1\"}");
            Assert.NotEqual(0, bad.Exit);
            Assert.DoesNotContain(bad.Statements, st => ((string)st["Sql"]).Contains("u_sell;"));
        }

        [Fact]
        public void PipelinedHairLossSearchesTheLabelCode()
        {
            // The dates widen to .000 and .997 bounds, and the label code is matched with a LIKE
            // against tm_formlist in the _Label database.
            Reply r = Host.Run("report.newcustom.pipelined.hairloss.get", "filter_code=LS1", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20", "user.Depot_Id=D5");
            Assert.Equal(0, r.Exit);
            Assert.Equal(new JObject { ["filter_begdate"] = "2026-01-01 00:00:00.000", ["filter_enddate"] = "2026-01-20 23:59:59.997", ["filter_code"] = "LS1" }, r.Parameters(0));
            Assert.Contains("tm.tmid like '%'+@filter_code+'%'", r.Sql(0));
            Assert.Contains("_Label.dbo.tm_formlist", r.Sql(0));
        }

        [Fact]
        public void PosStockTwoReportHasAColumnPerSize()
        {
            var rows = new Dictionary<string, object> { ["b_style"] = new[] { new { sizename = "xl" } } };
            // The size name xl from b_style must become the field XL in upper case. The @depot_Id
            // lookup finds the statement that binds both depot and date.
            Reply r = Host.Run(rows, "report.newcustom.stocktwo.pos.get", "filter_date=2026-01-20", "filter_code=ST1", "user.Depot_Id=D5");
            Assert.Equal(0, r.Exit);
            Assert.Equal("D5", (string)ParametersOf(r, "@depot_Id")["depot_Id"]);
            Assert.Equal("2026-01-20", (string)ParametersOf(r, "@depot_Id")["filter_date"]);
            Assert.Contains("\"FieldName\":\"XL\"", Fields(r));
            Assert.Contains("and s1.by3=1", Statement(r, "#merchant"));
        }

        [Fact]
        public void PriceDiscountListsTheDiscountChanges()
        {
            // With no filters, discount changes are the d_type 3 rows, and Result Value is
            // system_xuhao.
            Reply r = Host.Run("report.newcustom.pricechangestytj.get", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Contains("where a.d_type=3", r.Sql(0));
            Assert.Equal("system_xuhao", (string)r.Result["Value"]);
        }
            [Fact]
        public void RechargeReportReadsTheRange()
        {
            Reply r = Host.Run("report.newcustom.viprecharge.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Equal("2026-01-20", (string)r.Parameters(0)["filter_enddate"]);
            // Data numbers the rows by depotid then vipcode over the filled tmp_ table.
            Assert.StartsWith("select ROW_NUMBER()OVER(ORDER BY depotid,vipcode) AS xuhao,* from tmp_", r.Data);
        }

        [Fact]
        public void RetailAchievementsBindsTheMonthsAndBothPeriods()
        {
            var months = new Dictionary<string, object> { ["tmp_*"] = new[] { new { begdate = "2026-01-01", enddate = "2026-01-31", months = "2026-01" } } };
            // Statement 0 binds the current range as begdater and enddater.
            Reply r = Host.Run(months, "report.newcustom.retail.achievements.get", "filter_begdate=2026-01-01", "filter_enddate=2026-03-10",
                "filter_begdatetq=2025-01-01", "filter_enddatetq=2025-03-10", "filter_type=结算金额", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Equal(new JObject { ["begdater"] = "2026-01-01", ["enddater"] = "2026-03-10" }, r.Parameters(0));
            // Statement 1 binds the range again, plus the comparison period widened to .000 and
            // .888 bounds, and year taken from the begin date.
            JObject p = r.Parameters(1);
            Assert.Equal("2026-01-01", (string)p["begdate"]);
            Assert.Equal("2026-03-10", (string)p["enddate"]);
            Assert.Equal("2025-01-01 00:00:00.000", (string)p["begdatetq"]);
            Assert.Equal("2025-03-10 23:59:59.888", (string)p["enddatetq"]);
            Assert.Equal("2026", (string)p["year"]);
            Assert.Contains("BETWEEN @begdatetq AND @enddatetq", r.Sql(1));
            Assert.Contains("from #temp1 group by depot_id) main", r.Sql(1));

            // A range that crosses a year boundary fails with the cross-year error.
            Reply cross = Host.Run("report.newcustom.retail.achievements.get", "filter_begdate=2025-12-01", "filter_enddate=2026-01-10", "--query");
            Assert.Equal("查询时间段不能跨年份！", cross.Error);
        }

        [Fact]
        public void RetailOrTJContrastBindsTheDatesItsSqlReads()
        {
            // checkBoxgc=True keeps rows where res_price exceeds tjs_price and never the reverse;
            // Tag is expected to be 88.
            Reply r = Host.Run("report.newcustom.retailortj.contrast", "filter_datestar=2026-01-01", "filter_dateend=2026-01-20", "checkBoxgc=True");
            Assert.Equal(0, r.Exit);
            Assert.Contains("@begdater", r.Sql(0));
            Assert.Equal("2026-01-01", (string)r.Parameters(0)["begdater"]);
            Assert.Equal("2026-01-20", (string)r.Parameters(0)["enddater"]);
            Assert.Contains("isnull(a.res_price,0)>isnull(a.tjs_price,0)", r.Sql(0));
            Assert.DoesNotContain("isnull(a.res_price,0)<isnull(a.tjs_price,0)", r.Sql(0));
            Assert.Equal(88, (int)r.Result["Tag"]);
        }

        [Fact]
        public void ReturnedGoodsTakesTheReturnAndTheSaleRanges()
        {
            // Statement 0 binds the return range. Statement 1 reuses the filter_begdate and
            // filter_enddate names for the xs sale range.
            Reply r = Host.Run("report.newcustom.returnedgoods.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20", "xsfilter_begdate=2025-12-01", "xsfilter_enddate=2025-12-31", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Equal("2026-01-01", (string)r.Parameters(0)["filter_begdate"]);
            Assert.Equal("2025-12-01", (string)r.Parameters(1)["filter_begdate"]);
            Assert.Equal("2025-12-31", (string)r.Parameters(1)["filter_enddate"]);
            Assert.Contains("(a.d_type not in (7,8,13,14) AND not EXISTS", r.Sql(1));
            Assert.Contains(" xuhao,* from tmp_", r.Data);
        }

        [Fact]
        public void StockImpJcostWritesDownEachMonthOfTheYear()
        {
            var rows = new { b_stockimp_xs = new[] { new { costxs = "0.8" } }, view_user_depot = new[] { new { bianhao = "ST1", money2 = 5 } } };
            // For year Y, the twelve month windows run from begdate0 on the first of February of Y
            // to enddate11, ending 23:59:59.889 on the last day of January of Y+1, with index 11
            // holding month 1. This report uses st_year Y-1.
            Reply last = Host.Run(rows, "report.newcustom.stockimpjcost.report", "filter_datestar=2025");
            Assert.Equal(0, last.Exit);
            Assert.Equal("2025", (string)last.Parameters(0)["years"]);
            JObject months = last.Parameters(1);
            Assert.Equal("2025-02-01 00:00:00.000", (string)months["begdate0"]);
            Assert.Equal("1", (string)months["months11"]);
            Assert.Equal("2026-01-31 23:59:59.889", (string)months["enddate11"]);
            JObject report = last.Parameters(2);
            Assert.Equal("2024", (string)report["st_year"]);
            Assert.Equal("0.8", (string)report["costxs"]);
            Assert.Contains("AS money2", last.Sql(2));
            Assert.Contains("t.money2 + t.money3", last.Sql(2));
            Assert.Equal("ST1", (string)last.DataJson[0]["bianhao"]);
            Assert.Contains("\"money12\"", Fields(last));
            // Result Fields names the temp table that statement 2 fills, which the add job later
            // reads through exec_temptable.
            Assert.Contains("INTO " + (string)last.Result["Fields"], last.Sql(2));

            // The dyear job for the same year uses st_year Y itself and adds the current-year
            // column to the fields.
            Reply current = Host.Run(rows, "report.newcustom.stockimpjcost.dyear.report", "filter_dateend=2025");
            Assert.Equal("2025", (string)current.Parameters(2)["st_year"]);
            Assert.Contains("当年成衣", Fields(current));

            Reply export = Host.Run(new Dictionary<string, object> { ["tmp_*"] = new[] { new { bianhao = "ST1" } } }, "report.newcustom.stockimpjcost.add", "exec_temptable=" + (string)last.Result["Fields"]);
            Assert.Equal("ST1", (string)export.DataJson[0]["bianhao"]);

            // Without the costxs row the job stops with exit 1 after exactly one statement.
            Reply unset = Host.Run("report.newcustom.stockimpjcost.report", "filter_datestar=2025");
            Assert.Equal(1, unset.Exit);
            Assert.Single(unset.Statements);
        }

        [Fact]
        public void StockSellStatusWindowsEndOnTheDayBefore()
        {
            var styles = new { view_user_style = new[] { new { style_id = 11, styleid = "ST1" } } };
            // Style id 11 is written as a literal. An end with no time becomes that day's .001 to
            // .998, and each window ends one day earlier: -2 to -1 and -7 to -1.
            Reply r = Host.Run(styles, "report.newcustom.stocksell.status.report", "filter_enddate=2026-01-20", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Equal("2026-01-20 00:00:00.001", (string)r.Parameters(1)["begdate"]);
            Assert.Equal("2026-01-20 23:59:59.998", (string)r.Parameters(1)["enddate"]);
            Assert.Contains("c.style_id='11' AND a.sure_date BETWEEN DATEADD(day, -2, @begdate) AND DATEADD(day, -1, @enddate)", r.Sql(1));
            Assert.Contains("c.style_id='11' AND a.sure_date BETWEEN DATEADD(day, -7, @begdate) AND DATEADD(day, -1, @enddate)", r.Sql(1));

            // Twenty-one styles exceed the limit of 20 that the error names.
            var many = new { view_user_style = Enumerable.Range(1, 21).Select(i => new { style_id = i, styleid = "S" + i }).ToArray() };
            Assert.Equal("每次最多查询20个款式！", Host.Run(many, "report.newcustom.stocksell.status.report", "filter_enddate=2026-01-20", "--query").Error);
        }

        [Fact]
        public void StockSellStatusGivesEachStyleColumnItsOwnId()
        {
            // Two styles give 14 fields, and no two of them may share a FieldId.
            var styles = new { view_user_style = new[] { new { style_id = 11, styleid = "ST1" }, new { style_id = 12, styleid = "ST2" } } };
            List<int> ids = JArray.Parse(Fields(Host.Run(styles, "report.newcustom.stocksell.status.report", "filter_enddate=2026-01-20", "--query"))).Select(f => (int)f["FieldId"]).ToList();
            Assert.Equal(14, ids.Count);
            Assert.Equal(ids.Distinct(), ids);
        }

        [Fact]
        public void StyleLifeCycleReadsTheRange()
        {
            // Grouping by style with year adds st_year. wrknums is dhtznums less rknums, with a
            // null rknums sum taken as 0.
            Reply r = Host.Run("report.newcustom.style.lifecycle.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20", "filter_dtype=按款式", "filter_year=true", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Equal("2026-01-20", (string)r.Parameters(0)["filter_enddate"]);
            Assert.Contains("st_year", Fields(r));
            Assert.Contains("(SUM(dhtznums) - ISNULL(SUM(rknums),0)) wrknums", r.Sql(0));

            // Grouping by cloth groups by st_cloth and j_price and lists st_cloth as a field.
            Reply cloth = Host.Run("report.newcustom.style.lifecycle.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20", "filter_dtype=按布种", "--query");
            Assert.Contains("\"st_cloth\"", Fields(cloth));
            Assert.Contains("GROUP BY b.st_cloth,b.j_price", cloth.Sql(0));
        }

        [Fact]
        public void THReportTakesTheYearSeasonAndClassOfTheUsersDepot()
        {
            var depot = new { b_depot = new[] { new { depotid = "D005", depotname = "Shop 5" } } };
            // The user's depot D5 is looked up by id, and its row's depotid D005 is what the last
            // statement binds, along with year, season and class.
            Reply r = Host.Run(depot, "report.newcustomer.th.query", "filter_rate=true", "filter_dtype=2026", "filter_dtype2=春", "filter_dtype3=上衣", "user.Depot_Id=D5", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Equal("D5", (string)ParametersOf(r, "from b_depot where id=@id")["id"]);
            JObject p = r.Statements.Last()["Parameters"] as JObject;
            Assert.Equal("2026", (string)p["st_year"]);
            Assert.Equal("春", (string)p["st_month"]);
            Assert.Equal("上衣", (string)p["st_dl"]);
            Assert.Equal("D005", (string)p["depotid"]);
            // totalsykt_sums starts from fh_sums times rate1 plus fh_sums times rate2, each null
            // taken as 0.
            Assert.Contains("a.totalsykt_sums=isnull(a.fh_sums*a.rate1,0)+isnull(a.fh_sums*a.rate2,0)-", r.AllSql);
        }

        [Fact]
        public void TichetInfoReportSearchesTheTicketAndCard()
        {
            // All four filters are bound as parameters, and statement 0 binds exactly these four.
            Reply r = Host.Run("report.newcustom.ticket.info.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20", "filter_text=Q1", "filter_number=138", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Contains("a.code like '%'+@filter_text+'%'", r.Sql(0));
            Assert.Equal(new JObject { ["filter_begdate"] = "2026-01-01", ["filter_enddate"] = "2026-01-20", ["filter_text"] = "Q1", ["filter_number"] = "138" }, r.Parameters(0));
        }

        [Fact]
        public void TichetReportReadsTheRange()
        {
            // Tickets must lie inside the range: begdate at or after the start, and enddate at or
            // before the end.
            Reply r = Host.Run("report.newcustom.ticket.sub.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20", "filter_text=Q1", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Equal("Q1", (string)r.Parameters(0)["filter_text"]);
            Assert.Equal("begdate,ticket_name,code", (string)r.Result["Value"]);
            Assert.Contains("a.begdate >= @filter_begdate AND a.enddate <= @filter_enddate", r.Sql(0));
        }

        [Fact]
        public void TichetReportTakesTheCashTypeAndTheTicketCode()
        {
            // The cash-ticket dtype value is written as the literal c.dtype '1'.
            Reply r = Host.Run("report.newcustom.ticket.sub.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20", "filter_text=Q1", "filter_dtype=现金券", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Contains("AND c.dtype ='1'", r.Sql(0));
            Assert.Contains("a.code like '%'+@filter_text+'%'", r.Sql(0));
        }

        [Fact]
        public void VIPTipsReportTakesTheKindAndThreshold()
        {
            // The threshold 700 is a literal in the centum condition, and the depot binds as
            // depot_id.
            Reply r = Host.Run("report.newcustomer.viptips.query", "filter_dtype=超积分顾客", "filter_value=700", "user.Depot_Id=D5", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Equal("D5", (string)r.Parameters(0)["depot_id"]);
            Assert.Contains("where d.centum>=700", r.Sql(0));
            Assert.Contains("select a.lastbuydate,", r.Sql(0));
            Assert.Contains("\"FieldName\":\"lastbuydate\"", Fields(r));
            Assert.Contains("AS xuhao,* from tmp_", r.Data);
            // The other two kinds change the SQL: the unspent kind has no birthday range, while
            // the birthday kind checks 0 to the given 7 days.
            Assert.DoesNotContain("st_birthday between", Host.Run("report.newcustomer.viptips.query", "filter_dtype=未消费顾客", "filter_value=30", "--query").Sql(0));
            Assert.Contains("a.st_birthday)) between 0 and 7", Host.Run("report.newcustomer.viptips.query", "filter_dtype=临近生日顾客", "filter_value=7", "--query").Sql(0));
        }

        [Fact]
        public void VipRechargeConsumptionReadsTheRangeAndCard()
        {
            Reply r = Host.Run("report.newcustom.viprecharge.consumption.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20", "filter_text=V1", "user.Depot_Id=D5", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Equal("V1", (string)r.Parameters(0)["filter_text"]);
            Assert.Equal("D5", (string)r.Parameters(0)["depot_id"]);
        }

        [Fact]
        public void WeekRetailGroupsByTheChosenMode()
        {
            // SET DATEFIRST 1 makes Monday the first weekday in SQL Server. Comparing with the day
            // after @month_ed includes the whole end day.
            Reply r = Host.Run("report.newcustom.weekretail.repot", "filter_begdate=2026-01-05", "filter_enddate=2026-01-11", "comboBox=按店");
            Assert.Equal(0, r.Exit);
            Assert.Contains("SET DATEFIRST 1;", r.Sql(0));
            Assert.Contains("a.sure_date >= @month_bg AND a.sure_date < dateadd(day, 1, @month_ed)", r.Sql(0));
            Assert.Contains("2026", r.Sql(0));
            Assert.Contains("\"depotid\"", Fields(r));
            // Summing by style must produce a different statement 0 than summing by store.
            Reply style = Host.Run("report.newcustom.weekretail.repot", "filter_begdate=2026-01-05", "filter_enddate=2026-01-11", "comboBox=按款式汇总");
            Assert.NotEqual(r.Sql(0), style.Sql(0));
        }

        [Fact]
        public void WeeklyReportSumsByAreaOrStore()
        {
            // For each grouping, one window runs @ts days before filter_begdate and another @ts
            // days from @sdrq, and both sum jh_nums negated.
            Reply area = Host.Run("report.newcustom.weekly.report", "filter_type=按区域汇总", "filter_begdate=2026-01-05", "filter_enddate=2026-01-11", "--query");
            Reply store = Host.Run("report.newcustom.weekly.report", "filter_type=按店铺汇总", "filter_begdate=2026-01-05", "filter_enddate=2026-01-11", "--query");
            Assert.Equal(0, area.Exit);
            Assert.Equal("2026-01-11", (string)area.Parameters(0)["filter_enddate"]);
            Assert.NotEqual(area.Sql(0), store.Sql(0));
            Assert.NotEqual(Fields(area), Fields(store));
            foreach (Reply w in new[] { area, store })
            {
                Assert.Contains("s.sure_date >= DATEADD(dd,-@ts,@filter_begdate) AND s.sure_date < @filter_begdate", w.Sql(0));
                Assert.Contains("s.sure_date >= @sdrq AND s.sure_date < DATEADD(dd,@ts,@sdrq)", w.Sql(0));
                Assert.Equal(2, Regex.Matches(w.Sql(0), @"SELECT  -SUM\(ssub.nums\) jh_nums").Count);
            }
        }

        [Fact]
        public void MerchantProfitBindsTheMonthOfEachStep()
        {
            // Step 01 binds the begin date's year and month as set_yearmonth and answers two tmp_
            // table names joined by '@'.
            Reply first = Host.Run("report.define.merchantprofit.query", "exec_step=01,查询销售数据", "filter_begdate=2026-01-15", "filter_dtype=零售单实销价", "--query");
            Assert.Equal(0, first.Exit);
            Assert.Equal("2026-01", (string)first.Parameters(0)["set_yearmonth"]);
            Assert.Contains("sum(aa.fcalcprice*aa.nums) as retail_spsums", first.Sql(0));
            string tables = first.Data;
            Assert.Matches("^tmp_\\w+@tmp_\\w+$", tables);

            // Later steps get those names back through exec_temptable, return them unchanged, and
            // read the first one as aa.
            Reply next = Host.Run("report.define.merchantprofit.query", "exec_step=02,固定款式提成金额", "exec_temptable=" + tables, "filter_begdate=2026-01-15", "--query");
            Assert.Equal(tables, next.Data);
            Assert.Equal("2026-01", (string)next.Parameters(0)["set_yearmonth"]);
            Assert.Contains("FROM " + tables.Split('@')[0] + " aa,c_jhhy_stysprice_bymonth bb", next.Sql(0));

            // Step 06 must not join u_certmch_retailsub.
            Reply cut = Host.Run("report.define.merchantprofit.query", "exec_step=06,折扣&物料&折让", "exec_temptable=" + tables, "filter_begdate=2026-01-15", "--query");
            Assert.Equal(0, cut.Exit);
            Assert.DoesNotContain("left join u_certmch_retailsub", cut.Sql(0));
        }

        [Fact]
        public void StyleBusinessRunsItsSteps()
        {
            // Step 01 widens the dates to .000 and .888 bounds and answers one tmp_ table.
            Reply first = Host.Run("report.define.stybusiness.query", "exec_step=01,生产计划", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20 14:00", "--query");
            Assert.Equal(0, first.Exit);
            Assert.Equal("2026-01-01 00:00:00.000", (string)first.Parameters(0)["begdate"]);
            Assert.Equal("2026-01-20 23:59:59.888", (string)first.Parameters(0)["enddate"]);
            Assert.StartsWith("tmp_", first.Data);

            // Step 10 must read that table and set Tag to 1.
            Reply last = Host.Run("report.define.stybusiness.query", "exec_step=10,汇总数据", "exec_temptable=" + first.Data, "filter_dtype=按款式汇总", "filter_begdate=2026-01-01", "filter_enddate=2026-01-20", "--query");
            Assert.Equal(1, (int)last.Result["Tag"]);
            Assert.Contains(first.Data, last.Sql(0));
        }
    }
}
