/*
 * Runs each report job through Host.Run and checks the Reply it returns: the SQL statements in
 * order, their bound parameters, the Data text, the field list in MessageInfo, and the Exit code
 * and Error message. The helpers Into, Statement and ReadsTheDates tie these together. A test
 * usually finds the tmp_ table a statement fills with SELECT … INTO and checks that Data reads
 * that same table. Some runs pass a first argument mapping table names, or the pattern tmp_*, to
 * rows; each test reads those rows through the report's pivots, field lists and no-data errors.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RENVAREX.Tests
{
    /// <summary>The DefineReport parts (006 over 007), the jobs of BLS… to BLV…, Bl…, the
    /// RENVAREX.DefineReport.* files and S00: each through the host's dispatch.</summary>
    public class DefineReportBTests
    {
        /// <summary>
        /// Returns the MessageInfo entry of the reply as a string. It holds the report's field
        /// definitions as JSON text, which some tests search as text and others parse with
        /// JArray.Parse to read each FieldName.
        /// </summary>
        static string Fields(Reply r) { return (string)r.Result["MessageInfo"]; }

        /// <summary>The (last) table a statement fills with SELECT … INTO.</summary>
        static string Into(string sql)
        {
            // Only table names starting with tmp_ match, in any case. Last() takes the final
            // match, so a statement holding several INTO clauses gives its last one. A statement
            // with no such clause makes Last() throw, and the test fails.
            return Regex.Matches(sql, @"\bINTO\s+(tmp_\w+)", RegexOptions.IgnoreCase).Cast<Match>().Last().Groups[1].Value;
        }

        /// <summary>
        /// Returns the first statement whose Sql text contains the given fragment. First() throws
        /// when none does, which fails the test.
        /// </summary>
        static string Statement(Reply r, string text)
        {
            return r.Statements.Select(s => (string)s["Sql"]).First(s => s.Contains(text));
        }

        [Fact]
        public void DaySalesAnalysisSumsTheDatesIntoDetailSubtotalAndTotalRows()
        {
            // Four numbered statements are read: statement 0 fills the sales table, statement 1
            // reads it into the rows table, statement 2 adds subtotal rows and statement 4 the
            // grand total.
            Reply r = Host.Run("report.fixed.daysalesanalysis.report", "filter_begdate=2026-11-01", "filter_enddate=2026-11-30", "--query");
            Assert.Equal(0, r.Exit);
            // The chosen dates reach statement 0 unchanged, as strings under begdate and enddate.
            Assert.Equal("2026-11-01", (string)r.Parameters(0)["begdate"]);
            Assert.Equal("2026-11-30", (string)r.Parameters(0)["enddate"]);
            string sales = Into(r.Sql(0)), rows = Into(r.Sql(1));
            Assert.Contains("FROM " + sales, r.Sql(1));
            Assert.Contains("'小计'", r.Sql(2));
            Assert.Contains("'总计'", r.Sql(4));
            // Data must read the rows table that statement 1 filled, not the first sales table.
            Assert.Contains("FROM " + rows, r.Data);
        }

        [Fact]
        public void MoveProcAnalysisHasAColumnForEachSizeOrPivotsTheSizePositions()
        {
            // The b_size rows name two sizes, S and M. The asserts expect a column [S] and a total
            // expression that adds each size column plus U.zt_nums.
            Reply r = Host.Run(new { b_size = new[] { new { size_name = "S" }, new { size_name = "M" } } },
                "report.fixed.moveprocanlysus.report", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Contains("AS [S]", r.AllSql);
            Assert.Contains("depot.s_name AS 专柜", r.AllSql);
            Assert.Contains("AS \"ISNULL([S],0)+ISNULL([M],0)+ISNULL(U.zt_nums,0)\"", r.AllSql);
            // Exactly one field definition is named S, so a size gives one column and is not
            // repeated.
            Assert.Single(Regex.Matches(Fields(r), "\"FieldName\":\"S\"").Cast<Match>());

            // The tmp_* rows give a number of 2, and the b_sizegroup rows map sizes S and M of
            // group G1 to the positions size1 and size2.
            var sizes = new System.Collections.Generic.Dictionary<string, object>
            {
                ["tmp_*"] = new[] { new { number = 2 } },
                ["b_sizegroup"] = new[] { new { code = "G1", name = "上衣", sizeid = "S", sizegroup = "size1" }, new { code = "G1", name = "上衣", sizeid = "M", sizegroup = "size2" } },
            };
            Reply rises = Host.Run(sizes, "report.fixed.moveprocanlysus.report", "filter_rises_visible=True", "--query");
            Assert.Equal(0, rises.Exit);
            // With filter_rises_visible set, the sizes are pivoted by their positions
            // (size1,size2) instead of by size name.
            Assert.Contains("IN (size1,size2)", rises.AllSql);
            Assert.Contains("style.st_type AS 商品系列名称", rises.AllSql);
            // Field captions pair a stock column with its size, joined by a bar, as in 库存数量|M.
            Assert.Contains("库存数量|M", Fields(rises));

            // The same option with no size group rows fails with Exit 1 and the fixed
            // no-sales-or-no-stock message, not with an empty report.
            Reply none = Host.Run("report.fixed.moveprocanlysus.report", "filter_rises_visible=True", "--query");
            Assert.Equal(1, none.Exit);
            Assert.Equal("没有销售数据或没有库存数据！", none.Error);
        }

        [Fact]
        public void KDAnalysisComparesThePreviousPeriodAndLastYearByStoreOnly()
        {
            Reply r = Host.Run("report.fixed.kdprocanlysis.report", "filter_begdate=2026-11-01", "filter_enddate=2026-11-30",
                "filter_sumstype=按店铺汇总", "filter_dtype=款式实际成本", "--query");
            Assert.Equal(0, r.Exit);
            // Seventeen statements are built for this combination of grouping and cost type.
            Assert.Equal(17, r.Statements.Length);
            // The previous period keeps the chosen length and shifts it back by that many days.
            // Traced: a 30-day range starting on day 1 of a month moves back 30 days, starting on
            // day 2 of the previous 31-day month and ending on its day 31.
            Assert.Equal(new DateTime(2026, 10, 2), (DateTime)r.Parameters(7)["begdate"]);
            Assert.Equal(new DateTime(2026, 10, 31), (DateTime)r.Parameters(7)["enddate"]);
            // Statement 12 holds the same period one year earlier, bound as a DateTime and not as
            // a string.
            Assert.Equal(new DateTime(2025, 11, 1), (DateTime)r.Parameters(12)["begdate"]);
            // Choosing the style actual cost type adds the tb_styjcost_sums field.
            Assert.Contains("tb_styjcost_sums", Fields(r));

            // The same request made as a shop user builds only 7 statements and drops the
            // hb_sale_nums field.
            Reply shop = Host.Run("report.fixed.kdprocanlysis.report", "filter_begdate=2026-11-01", "filter_enddate=2026-11-30",
                "filter_sumstype=按店铺汇总", "user.UserType=shop", "--query");
            Assert.Equal(0, shop.Exit);
            Assert.Equal(7, shop.Statements.Length);
            // A shop user's rows group by depot and sale type, with an empty string standing in
            // for a null selltype.
            Assert.Contains("GROUP BY depot.id,ISNULL(retail.selltype,'')", shop.AllSql);
            Assert.DoesNotContain("hb_sale_nums", Fields(shop));
        }

        [Fact]
        public void DepotStyleTypeRateHasColumnsForEachStyleTypeSold()
        {
            // The u_retail rows give two style types, so two value columns are built.
            Reply r = Host.Run(new { u_retail = new[] { new { st_type = "T恤" }, new { st_type = "裤" } } },
                "report.fixed.depotstyletyperate.report", "filter_begdate=2026-11-01", "filter_enddate=2026-11-30", "--query");
            Assert.Equal(0, r.Exit);
            string build = Statement(r, "@st_type1");
            // The statement that compares with @st_type1 also binds st_type0 to the first type.
            // The parameters are numbered from 0 in the order of the rows.
            Assert.Equal("T恤", (string)r.Statements.First(s => ((string)s["Sql"]).Contains("@st_type1"))["Parameters"]["st_type0"]);
            Assert.Contains("AS [裤销售额]", build);
            // An empty or null style type is reported under the fixed 未分类 label.
            Assert.Contains("SELECT ISNULL(NULLIF(style.st_type,''),'未分类') AS st_type", r.AllSql);
            Assert.Contains("WHEN ISNULL(NULLIF(style.st_type,''),'未分类') = @st_type1", build);
            // The column-building statement must not contain the whole word plan.
            Assert.DoesNotMatch(@"\bplan\b", build);
            // The SQL text holds two spaces after FROM, so the assert matches them exactly.
            Assert.Contains("FROM  " + Into(build), r.Data);
            // Field captions join the style type with 销售额, one per type sold.
            Assert.Contains("T恤销售额", Fields(r));
        }

        [Fact]
        public void LargeCategoryEntryGroupsByTheChosenSummary()
        {
            // The store summary groups by merchant and depot. The document cost type decides the
            // fields that follow.
            Reply r = Host.Run("report.fixed.largecategoryentry.report", "filter_begdate=2026-11-01", "filter_enddate=2026-11-30",
                "filter_summarytype=按店汇总查询", "filter_costtype=单据实际成本", "--query");
            Assert.Equal(0, r.Exit);
            // The end date is bound as a string in the first statement.
            Assert.Equal("2026-11-30", (string)r.Parameters(0)["enddate"]);
            Assert.Contains("GROUP BY merchanto_name,depot_code,depot_name;", r.Sql(0));
            // b_sale_stock_rate_diff is expected and h_gross_rate is not, for this summary and
            // cost type.
            Assert.Contains("b_sale_stock_rate_diff", Fields(r));
            Assert.DoesNotContain("h_gross_rate", Fields(r));
        }

        /// <summary>A report whose data method fills one table from the chosen dates: the dates are
        /// bound, the SQL reads them, and Data reads the table the statement filled.</summary>
        static void ReadsTheDates(Reply r, string condition, string begdate = "filter_begdate")
        {
            Assert.Equal(0, r.Exit);
            // The first statement whose parameters have the begin-date key supplies the date. Most
            // reports use filter_begdate, and callers may pass begdate instead.
            JObject values = r.Statements.Select(s => (JObject)s["Parameters"]).First(v => v[begdate] != null);
            Assert.Equal("2026-11-01", (string)values[begdate]);
            // The statement holding the given date condition must fill the table that Data reads.
            Assert.Contains(Into(Statement(r, condition)), r.Data);
        }

        [Fact]
        public void SkcJxcBuildsItsTableOnTheFirstStepAndHandsItOnAfter()
        {
            // Step 01 creates the temp table, and the reply's Data is its name, which statement 0
            // fills.
            Reply r = Host.Run("report.fixed.skcjxc.report", "filter_begdate=2026-11-01", "filter_enddate=2026-11-30", "exec_step=01,创建临时表", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Equal("2026-11-01", (string)r.Parameters(0)["filter_begdate"]);
            Assert.Contains("sure_date between @filter_begdate and @filter_enddate", r.Sql(0));
            // Data must be the exact table name between INTO and FROM.
            Assert.Contains("INTO " + r.Data + " FROM", r.Sql(0));

            // Step 02 builds no table. It hands back the name given in exec_temptable as Data, so
            // the caller must carry the step 01 name forward.
            Reply next = Host.Run("report.fixed.skcjxc.report", "exec_step=02,查询数据", "exec_temptable=tmp_1", "--query");
            Assert.Equal("tmp_1", next.Data);
        }

        [Fact]
        public void SaleAnalysisSummaryShowsPurchaseColumnsOnRequest()
        {
            // filter_attr5 set to true adds the purchase field jhspsums. Without it, the field is
            // left out.
            Reply r = Host.Run("report.define.vipsaleanalysissummary.register", "filter_begdate=2026-11-01", "filter_enddate=2026-11-30", "filter_attr5=true", "--query");
            ReadsTheDates(r, "a.sure_date BETWEEN @filter_begdate AND @filter_enddate");
            Assert.Contains("jhspsums", Fields(r));
            Assert.DoesNotContain("jhspsums", Fields(Host.Run("report.define.vipsaleanalysissummary.register", "--query")));
        }

        [Fact]
        public void SalePlanFinishAnalysisTakesTheSalesRangeWithinOneYear()
        {
            // The dates come in as xs_begdate and xs_enddate, not as the filter_ pair.
            Reply r = Host.Run("report.DynamicType.saleplanfinishanalysis.get", "xs_begdate=2026-03-01", "xs_enddate=2026-05-31",
                "summary_condition=按店铺汇总", "filter_condition=结算金额", "--query");
            Assert.Equal(0, r.Exit);
            // Statement 0 binds the sales begin date under the name begdater, and statement 2
            // keeps xs_enddate.
            Assert.Equal("2026-03-01", (string)r.Parameters(0)["begdater"]);
            Assert.Equal("2026-05-31", (string)r.Parameters(2)["xs_enddate"]);
            Assert.Contains("depot.depotid depot_code", r.Sql(2));
            // Into(AllSql) takes the last tmp_ table across all the SQL, and Data must read it.
            Assert.Contains(Into(r.AllSql), r.Data);

            // A range that runs from one calendar year into the next fails with Exit 1 and the
            // cross-year message.
            Reply across = Host.Run("report.DynamicType.saleplanfinishanalysis.get", "xs_begdate=2025-12-01", "xs_enddate=2026-01-31", "--query");
            Assert.Equal(1, across.Exit);
            Assert.Equal("查询时间段不能跨年份！", across.Error);
        }

        [Fact]
        public void SaleStatisticsSumsByTheChosenGrouping()
        {
            Reply r = Host.Run("report.define.salestatisticsreport.get", "filter_begdate=2026-11-01", "filter_enddate=2026-11-30", "filter_attr=按款式大类汇总", "--query");
            Assert.Equal(0, r.Exit);
            // The dates are written into the SQL as quoted literals, not bound as parameters.
            Assert.Contains("r.sure_date BETWEEN '2026-11-01' AND '2026-11-30'", r.AllSql);
            // Depots are limited by an EXISTS check against the #dpt table.
            Assert.Contains("EXISTS ( SELECT 1 FROM #dpt dpt WHERE dpt.id = r.depot_id )", r.AllSql);
            Assert.Contains(Into(r.AllSql), r.Data);

            // A Depot user gets their own depot id as a literal condition in the SQL.
            Reply depot = Host.Run("report.define.salestatisticsreport.get", "filter_attr=按款式大类汇总", "user.UserType=Depot", "user.Depot_Id=D1", "--query");
            Assert.Contains("r.depot_id= 'D1'", depot.AllSql);

            // The grouping by promotion, store and kind adds st_type to the field names.
            Reply kind = Host.Run("report.define.salestatisticsreport.get", "filter_attr=按促销活动+店铺+种类", "--query");
            Assert.Contains("st_type", JArray.Parse(Fields(kind)).Select(f => (string)f["FieldName"]));
            // Both salesperson groupings divide by NULLIF(hzretailssnums, 0), so a zero count
            // gives NULL and not a divide error.
            Assert.Contains("/ NULLIF(hzretailssnums, 0)", Host.Run("report.define.salestatisticsreport.get", "filter_attr=按单营业员逗号隔开查询业绩", "--query").AllSql);
            Assert.Contains("/ NULLIF(hzretailssnums, 0)", Host.Run("report.define.salestatisticsreport.get", "filter_attr=按店+按单营业员逗号隔开", "--query").AllSql);
        }

        [Fact]
        public void SaleStatisticsPivotsTheSizeIdsAndKeepsTheWindowWithinTheDates()
        {
            // One size row, S01, comes from view_user_style, and a SUM(CASE …) column is built for
            // it.
            var sizes = new System.Collections.Generic.Dictionary<string, object> { ["view_user_style"] = new[] { new { sizename = "S01", showorder = 1 } } };
            Reply sku = Host.Run(sizes, "report.define.salestatisticsreport.get", "filter_begdate=2026-11-01", "filter_enddate=2026-11-30", "filter_attr=按SKU汇总", "--query");
            Assert.Contains("sum(case sz.sizeid when 'S01' then xstj.nums", sku.AllSql);

            // The depot's paramjson sets P1021 to 3. The assert expects the lower bound to become
            // the variable @begdate, while the end stays the chosen date as a literal.
            var window = new System.Collections.Generic.Dictionary<string, object> { ["b_depot"] = new[] { new { paramjson = "{\"P1021\":3}" } } };
            Reply bd = Host.Run(window, "report.define.salestatisticsreport.get", "filter_begdate=2026-11-01", "filter_enddate=2026-11-30", "filter_attr=按款式波段汇总", "user.UserType=Staff", "user.Depot_Id=D1", "--query");
            // That windowed condition appears exactly twice in the SQL.
            Assert.Equal(2, Regex.Matches(bd.AllSql, "r.sure_date BETWEEN @begdate AND '2026-11-30'").Count);
        }

        [Fact]
        public void SalesRatioFillsTheTableTheReportReads()
        {
            Reply r = Host.Run("report.define.salesratio.get", "--query");
            Assert.Equal(0, r.Exit);
            // Data is trimmed before comparing, so only the text around the table name is checked.
            Assert.Equal("from " + Into(r.Sql(0)) + " as tb", r.Data.Trim());
        }

        [Fact]
        public void SeasonRetailStockRatioGroupsByTheChosenSummary()
        {
            // The colour summary brings in color_name and leaves out sizeid.
            Reply r = Host.Run("report.define.season.retailstock.ratio.get", "filter_begdate=2026-11-01", "filter_enddate=2026-11-30", "filter_summary=按款色汇总", "--query");
            ReadsTheDates(r, "sure_date between @filter_begdate and @filter_enddate");
            Assert.Contains("color_name", Fields(r));
            Assert.DoesNotContain("sizeid", Fields(r));
        }

        [Fact]
        public void SeatStyleColourKeepsEmptySeatsOnlyWhenAsked()
        {
            // With filter_seatname False, only styles that have seat rows are kept, through an
            // INNER JOIN. True keeps empty seats through a LEFT JOIN.
            Reply r = Host.Run("report.define.seat.stycol.get", "filter_seatname=False", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Contains("INNER JOIN b_seatstylecsub AS b", r.Sql(0));
            Assert.Contains("from " + Into(r.Sql(0)), r.Data);
            Assert.Contains("LEFT JOIN b_seatstylecsub AS b", Host.Run("report.define.seat.stycol.get", "filter_seatname=True", "--query").Sql(0));
        }

        [Fact]
        public void SellReturnDifferenceReadsTheReceiptDates()
        {
            // filter_sf switches the filter to the receipt date getsure_date. Without it,
            // getsure_date does not appear at all.
            Reply r = Host.Run("report.define.selretdif.get", "filter_begdate=2026-11-01", "filter_enddate=2026-11-30", "filter_sf=True", "--query");
            ReadsTheDates(r, "a.getsure_date BETWEEN @filter_begdate AND @filter_enddate");
            Assert.DoesNotContain("getsure_date", Host.Run("report.define.selretdif.get", "--query").AllSql);
            // With both filter_thsf and filter_thff set, the SQL must not subtract d.nums from
            // itself.
            Assert.DoesNotContain("ISNULL(d.nums,0)-ISNULL(d.nums,0)", Host.Run("report.define.selretdif.get", "filter_thsf=True", "filter_thff=True", "--query").AllSql);
        }

        [Fact]
        public void SelfDepotMerchantBalancesOpeningAndPeriod()
        {
            Reply r = Host.Run("report.define.selfdepot.merchant.get", "filter_begdate=2026-11-01", "filter_enddate=2026-11-30", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Equal("2026-11-01", (string)r.Parameters(0)["filter_begdate"]);
            // The opening balance takes everything before the begin date, and the period takes the
            // BETWEEN range.
            Assert.Contains("a.sure_date<@filter_begdate", r.Sql(0));
            // The period condition after the style join appears twice, and so does the sums
            // difference with a null d treated as 0.
            Assert.Equal(2, Regex.Matches(r.Sql(0), @"ON c\.style_id=d\.id\s+WHERE a\.sure_date BETWEEN @filter_begdate AND @filter_enddate").Count);
            Assert.Equal(2, Regex.Matches(r.Sql(0), @"c\.sums-ISNULL\(d\.sums,0\)").Count);
            Assert.Equal("from " + Into(r.Sql(0)) + " as tb", r.Data);
        }

        [Fact]
        public void SellAndOutIndepotReadsTheShipmentAndReceiptDates()
        {
            Reply r = Host.Run("report.define.sellandoutindent.get", "filter_begdate=2026-11-01", "filter_enddate=2026-11-30", "--query");
            ReadsTheDates(r, "a.getsure_date between @filter_begdate and @filter_enddate");
        }

        [Fact]
        public void SellDiscountListsTheMerchantsTheUserMaySee()
        {
            Reply r = Host.Run("report.define.selldiscount.get", "--query");
            Assert.Equal(0, r.Exit);
            // The merchants the user may see are first copied into #jms from view_user_merchant.
            Assert.Contains("INTO #jms FROM dbo.view_user_merchant", r.Sql(0));
            Assert.Equal("from " + Into(r.Sql(0)) + " as tb", r.Data);
        }

        [Fact]
        public void SellPriceChangeAndFollowFillTheirTables()
        {
            // Both jobs share one output shape: Data is select * from the table statement 0 fills.
            foreach (string api in new[] { "report.define.sell.changetj.get", "report.define.sell.follow.get" })
            {
                Reply r = Host.Run(api, "--query");
                Assert.Equal(0, r.Exit);
                Assert.Equal("select * from " + Into(r.Sql(0)), r.Data);
            }
        }

        [Fact]
        public void SettlementCurrentBalanceIsTheSignedInMerchants()
        {
            // The signed-in user's Parent_Id is bound as parentid.
            Reply r = Host.Run("report.define.settlementcurrentbalance.get", "user.Parent_Id=P7", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Equal("P7", (string)r.Parameters(0)["parentid"]);
            Assert.Contains(Into(r.Sql(0)), r.Data);
        }

        [Fact]
        public void StockByCategoryGroupsByTheChosenAttribute()
        {
            // The year grouping binds the user's Depot_Id in statement 0.
            Reply r = Host.Run("report.define.stock.category.get", "filter_dtype=按年份汇总", "user.Depot_Id=D1", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Equal("D1", (string)r.Parameters(0)["Depot_Id"]);
            Assert.Contains(Into(r.Sql(0)), r.Data);
            // An unknown grouping value leaves Data as null instead of failing.
            Assert.Null(Host.Run("report.define.stock.category.get", "filter_dtype=其他", "--query").Result["Data"].Value<string>());
        }

        [Fact]
        public void StockRecordsSumsByTheChosenGrouping()
        {
            Reply r = Host.Run("report.define.stockrecords.get", "filter_begdate=2026-11-01", "filter_enddate=2026-11-30", "filter_dtype=按款色汇总", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Equal("2026-11-30", (string)r.Parameters(0)["filter_enddate"]);
            // The style-colour grouping is applied in Data, which groups the filled table by form,
            // date, depot, style and colour.
            Assert.Contains("from " + Into(r.Sql(0)) + " group by formtype,formname,sure_date,depotid,depot_name,styleid,style_name,colorid,color_name", r.Data);
        }

        [Fact]
        public void StockRetailSubReadsTheSalesOfTheDates()
        {
            Reply r = Host.Run("report.define.stockretailsub.get", "filter_begdate=2026-11-01", "filter_enddate=2026-11-30", "filter_dtype=按结算方+款式汇总", "--query");
            Assert.Equal(0, r.Exit);
            // The dates are bound in statement 1, not statement 0, and statement 1 fills the table
            // Data reads.
            Assert.Equal("2026-11-01", (string)r.Parameters(1)["filter_begdate"]);
            Assert.Contains("a.sure_date BETWEEN @filter_begdate AND @filter_enddate", r.Sql(1));
            Assert.Equal("SELECT * FROM " + Into(r.Sql(1)) + " AS tb", r.Data);
            // With both visibility filters off, the text "!= 0;" must not be followed directly by
            // AND EXISTS or GROUP BY.
            Assert.DoesNotMatch(@"!= 0;\s*(AND EXISTS|GROUP BY)", Host.Run("report.define.stockretailsub.get", "filter_begdate=2026-11-01", "filter_enddate=2026-11-30", "filter_zt_visible=False", "filter_noretail_visible=False", "--query").Sql(1));
        }

        [Fact]
        public void StockTwoSumsTheRecordsUpToTheChosenDateOrTakesTheCurrentStock()
        {
            Reply r = Host.Run("report.define.stocktwo.get", "filter_enddate=2026-11-30", "filter_code=ST1", "filter_zdrq=True", "user.Depot_Id=D1", "--query");
            Assert.Equal(0, r.Exit);
            // The parameters are exactly these three. The depot key is spelled depot_Id, and
            // filter_enddate is bound as filter_date.
            Assert.Equal(new JObject { ["depot_Id"] = "D1", ["filter_code"] = "ST1", ["filter_date"] = "2026-11-30" }, r.Parameters(0));
            // filter_zdrq True adds a cut-off that compares dates only, so movements on the chosen
            // day still count. False leaves the cut-off out.
            Assert.Contains("CAST(sk.sure_date AS DATE) <= CAST(@filter_date AS DATE)", r.Sql(0));
            Assert.DoesNotContain("CAST(sk.sure_date AS DATE) <= CAST(@filter_date AS DATE)",
                Host.Run("report.define.stocktwo.get", "filter_enddate=2026-11-30", "filter_zdrq=False", "--query").Sql(0));

            // The style has sizes S and M, but the tmp_* row holds a quantity only for S.
            var stock = new System.Collections.Generic.Dictionary<string, object>
            {
                ["b_style"] = new[] { new { sizename = "S", sizeid = "S" }, new { sizename = "M", sizeid = "M" } },
                ["tmp_*"] = new[] { new { xuhao = 1, S = 2 } },
            };
            string sized = Fields(Host.Run(stock, "report.define.stocktwo.get", "filter_enddate=2026-11-30", "filter_code=ST1", "--query"));
            Assert.Contains("\"FieldName\":\"S\"", sized);
            // Size columns appear only for sizes that have data, so M gets no field while
            // colorname does.
            Assert.DoesNotContain("\"FieldName\":\"M\"", sized);
            Assert.Contains("\"FieldName\":\"colorname\"", sized);
            // filter_less keeps only items whose summed signed stock, io_type times nums, is below
            // zero.
            Assert.Contains("having SUM(ISNULL(sk.io_type * sk.nums,0))<0", Host.Run("report.define.stocktwo.get", "filter_enddate=2026-11-30", "filter_zdrq=True", "filter_less=True", "--query").AllSql);
        }

        [Fact]
        public void StyleColorInfoFillsItsTable()
        {
            Reply r = Host.Run("report.define.stylecolorinfo.register", "--query");
            Assert.Equal(0, r.Exit);
            // Statement 0 joins colours on the color_code of the very table it fills.
            Assert.Contains("color.colorid = " + Into(r.Sql(0)) + ".color_code", r.Sql(0));
            Assert.Equal("select * from " + Into(r.Sql(0)), r.Data);
        }

        [Fact]
        public void StyleReportSearchesTheKeywordInTheChosenGrouping()
        {
            Reply r = Host.Run("report.define.style.get", "filter_code=ST9", "filter_attr=按款式+色汇总方式", "--query");
            Assert.Equal(0, r.Exit);
            // The keyword is written into the SQL inside LIKE wildcards and matched against
            // styleid, among others.
            Assert.Contains("OR a.styleid LIKE '%ST9%'", r.Sql(0));
            Assert.Equal("select * from " + Into(r.Sql(0)), r.Data);
            Assert.Contains("colorid", Fields(r));
        }

        [Fact]
        public void StyleReportBySkuCountsTheColoursAndSizesOfTheStyle()
        {
            // The style-number grouping counts distinct colours and sizes per style in separate
            // subqueries.
            Reply r = Host.Run("report.define.style.get", "filter_attr=按款号汇总方式", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Contains("SELECT style_id,COUNT(DISTINCT color_id) AS count_color", r.Sql(0));
            Assert.Contains("SELECT style_id,COUNT(DISTINCT size_id) AS count_size", r.Sql(0));
        }

        [Fact]
        public void StyleStockTargetFillsItsTable()
        {
            Reply r = Host.Run("report.define.style.stocktarget.get", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Contains(Into(r.AllSql), r.Data);
        }

        [Fact]
        public void StyleTargetCategoryReadsTheDates()
        {
            Reply r = Host.Run("report.fixedtype.styletargetcategory.get", "filter_begdate=2026-11-01", "filter_enddate=2026-11-30", "filter_dtype=按结算方+款式目标类别", "--query");
            Assert.Equal(0, r.Exit);
            // The days of cover are worked out as stock cost times queried days divided by the
            // style's retail cost over the same span.
            Assert.Contains("kc_lj_hcsums * queryday / style_ljretail_hcsums", r.Sql(0));
            Assert.Equal("2026-11-01", (string)r.Parameters(0)["filter_begdate"]);
            Assert.Equal("select * from " + Into(r.Sql(0)), r.Data);
        }

        [Fact]
        public void SupplierStatementListsTheBillsOfASupplier()
        {
            Reply r = Host.Run("report.define.supplierbill.get", "filter_begdate=2026-11-01", "filter_enddate=2026-11-30", "--query");
            Assert.Equal(0, r.Exit);
            // The bound filter_begdate is copied into the local @begdate inside statement 0.
            Assert.Contains("SET @begdate = @filter_begdate", r.Sql(0));
            Assert.Equal("select * from " + Into(r.Sql(0)) + " order by xuhao;", r.Data);

            Reply sub = Host.Run("report.define.suppliersubbill.get", "filter_begdate=2026-11-01", "filter_enddate=2026-11-30", "supplier_id=S1", "--query");
            // The sub-statement binds supplier_id under the name filter_supplier_id.
            Assert.Equal("S1", (string)sub.Parameters(0)["filter_supplier_id"]);

            Reply bill = Host.Run("report.define.supplierbill.sub.get", "id=9", "supplier_id=S1", "--query");
            // The bill lines bind only id and supplier_id, both as strings.
            Assert.Equal(new JObject { ["id"] = "9", ["supplier_id"] = "S1" }, bill.Parameters(0));
            Assert.Equal("from " + Into(bill.Sql(0)) + " as tb", bill.Data);
            // formtype 0 reads the bill from u_certsup.
            Assert.Contains("FROM    dbo.u_certsup t_m", Host.Run("report.define.supplierbill.sub.get", "formtype=0", "id=9", "--query").Sql(0));
        }

        [Fact]
        public void TheStoresSalesSumsTheUsersStoresByTheChosenGrouping()
        {
            Reply r = Host.Run("report.fixed.ThestoresSales.report", "filter_begdate=2026-11-01", "filter_enddate=2026-11-30", "filter_dtype=按店铺", "--query");
            Assert.Equal(0, r.Exit);
            // Statement 0 fills the user's store list, and statement 2 reads it under the alias
            // dpt with the dates as literals.
            string stores = Into(r.Sql(0));
            Assert.Contains("FROM  " + stores + " dpt", r.Sql(2));
            Assert.Contains("retail.sure_date BETWEEN '2026-11-01' AND '2026-11-30'", r.Sql(2));
            Assert.Contains(Into(r.Sql(2)), r.Data);
            // An unknown grouping leaves Data as null.
            Assert.Null(Host.Run("report.fixed.ThestoresSales.report", "filter_dtype=其他", "--query").Result["Data"].Value<string>());
        }

        [Fact]
        public void TopicReportsServeEachLevelAndQueueARecalculation()
        {
            // All four topic jobs at query level 2 write the depot id into the SQL and read their
            // last filled tmp_ table.
            foreach (string api in new[] { "report.topic.goods.analyze", "report.topic.target.analyze", "report.topic.vipgoods.analyze", "report.topic.empgoods.analyze" })
            {
                Reply r = Host.Run(api, "user.Depot_Id=1001", "report_query=Query2", "filter_pricetype=按零售价", "--query");
                Assert.Equal(0, r.Exit);
                Assert.Contains("depot_id=1001", r.AllSql);
                Assert.Contains("select * from " + Into(r.AllSql), r.Data);
            }
            // Level 1 of the target topic lists the field 近7天销售金额.
            Reply level1 = Host.Run("report.topic.target.analyze", "user.Depot_Id=1001", "report_query=Query1", "--query");
            Assert.Contains("近7天销售金额", JArray.Parse(Fields(level1)).Select(f => (string)f["FieldName"]));
            // The member and employee topics read rows stored with date_type=30.
            foreach (string api in new[] { "report.topic.vipgoods.analyze", "report.topic.empgoods.analyze" })
                Assert.Contains("date_type=30 AND group_type", Host.Run(api, "user.Depot_Id=1001", "report_query=Query2", "--query").AllSql);

            // Asking for the next period returns Tag 10 and writes to topic_report_plan, which
            // queues a recalculation for the given dates.
            Reply next = Host.Run("report.topic.target.analyze", "user.Depot_Id=1001", "filter_next=true",
                "filter_nextbegdate=2026-11-01", "filter_nextenddate=2026-11-30", "--query");
            Assert.Equal(0, next.Exit);
            Assert.Equal(10, (int)next.Result["Tag"]);
            Assert.Contains("topic_report_plan", next.AllSql);

            // With no depot id and no query level, the run ends with Exit 2, apart from the Exit 1
            // used with a message.
            Assert.Equal(2, Host.Run("report.topic.target.analyze", "--query").Exit);
        }

        [Fact]
        public void UniqueCodeWhereaboutsTracesTheTickedBusinesses()
        {
            // Each ticked filter whose name ends in a number adds that number to the menuid IN
            // list, in the given order, and the search text is bound as filter_seach.
            Reply r = Host.Run("report.fixedtype.uniquecodewhereabouts.get", "filter_begdate=2026-11-01", "filter_enddate=2026-11-30",
                "filter_1020109=True", "filter_2001014=True", "filter_seach=TM1", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Equal("TM1", (string)r.Parameters(0)["filter_seach"]);
            Assert.Contains("AND a.menuid IN (1020109,2001014)", r.Sql(0));
            Assert.Equal("SELECT * FROM " + Into(r.Sql(0)) + " AS tb", r.Data);
            // Ticking business 1020108 selects supplier_id as setdepot_id.
            Assert.Contains("b.code,b.supplier_id AS setdepot_id,b.depot_id,", Host.Run("report.fixedtype.uniquecodewhereabouts.get", "filter_1020108=True", "--query").Sql(0));

            // With no business ticked, the run fails with Exit 1 and a message asking for one.
            Reply none = Host.Run("report.fixedtype.uniquecodewhereabouts.get", "--query");
            Assert.Equal(1, none.Exit);
            Assert.Equal("请选择一个业务!", none.Error);
        }

        [Fact]
        public void VipComprehensiveAnalysisReadsTheDates()
        {
            Reply r = Host.Run("report.define.vipsalecomprehensiveanalysis.register", "filter_begdate=2026-11-01", "filter_enddate=2026-11-30", "--query");
            ReadsTheDates(r, "main.sure_date BETWEEN @filter_begdate AND @filter_enddate");
        }

        [Fact]
        public void VipNonSaleAnalysisTakesTheDaysSinceTheLastSale()
        {
            // The day bounds stay strings and bound a BETWEEN on days since the last sale.
            Reply r = Host.Run("report.define.vipnonsaleanalysis.register", "begday=30", "endday=90", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Equal("30", (string)r.Parameters(0)["begday"]);
            Assert.Contains("BETWEEN @begday AND @endday", r.Sql(0));
            Assert.Equal("select * from " + Into(r.Sql(0)), r.Data);
        }

        [Fact]
        public void VipSaleAnalysisSumsByTheChosenGrouping()
        {
            Reply r = Host.Run("report.define.vipsaleanalysis.register", "filter_begdate=2026-11-01", "filter_enddate=2026-11-30", "filter_dtype=按店铺汇总", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Equal("2026-11-01", (string)r.Parameters(0)["filter_begdate"]);
            Assert.Equal("select * from " + Into(r.Sql(0)), r.Data);
        }

        [Fact]
        public void VipAccountRecordsAreTheMembersOfTheCode()
        {
            // These record jobs run without --query. The vip_jfchange and vip_ticket rows give one
            // code, J1, and each job filters members by the bound filter_code.
            foreach (string api in new[] { "report.define.jfchange.record.get", "report.define.jfchangehg.record.get", "report.define.jfchangedk.record.get", "report.define.vipticket.record.get" })
            {
                Reply r = Host.Run(new { vip_jfchange = new[] { new { code = "J1" } }, vip_ticket = new[] { new { code = "J1" } } }, api, "filter_code=C1");
                Assert.Equal(0, r.Exit);
                Assert.Equal("C1", (string)r.Parameters(0)["filter_code"]);
                Assert.Contains("d.vipcode = @filter_code", r.Sql(0));
            }
            Reply balance = Host.Run("report.define.vipbalance.record.get", "filter_code=C1", "filter_states=1");
            Assert.Equal(0, balance.Exit);
            // The balance statement binds at least one filter_ parameter.
            Assert.Contains("@filter_", balance.Sql(0));
            // The code R1 from vip_account_records must appear in Data, and MessageInfo must hold
            // the @filter_code placeholder.
            Reply retail = Host.Run(new { vip_account_records = new[] { new { code = "R1" } } }, "report.define.vipretail.record.get", "filter_code=C1");
            Assert.Equal("C1", (string)retail.Parameters(0)["filter_code"]);
            Assert.Contains("R1", retail.Data);
            Assert.Contains("@filter_code", retail.Result["MessageInfo"].Value<string>());
        }

        [Fact]
        public void VipBalanceConsumeAndBalanceReadTheCardAndDates()
        {
            foreach (string api in new[] { "report.define.vipbalance.consume.get", "report.define.vipbalance.get" })
            {
                // Both jobs bind the card text and the begin date unchanged in statement 0.
                Reply r = Host.Run(api, "filter_begdate=2026-11-01", "filter_enddate=2026-11-30", "filter_text=C1", "--query");
                Assert.Equal(0, r.Exit);
                Assert.Equal("C1", (string)r.Parameters(0)["filter_text"]);
                Assert.Equal("2026-11-01", (string)r.Parameters(0)["filter_begdate"]);
                Assert.Equal("select * from " + Into(r.Sql(0)), r.Data);
            }
            Reply consume = Host.Run("report.define.vipbalance.consume.get", "filter_begdate=2026-11-01", "filter_enddate=2026-11-30", "--query");
            // The consume job binds the day after the chosen end date, with no separators, and
            // compares with a strict less-than, so the whole end day is included.
            Assert.Equal("20261201", (string)consume.Parameters(0)["filter_enddate"]);
            Assert.Contains("a.sure_date < @filter_enddate", consume.Sql(0));
        }

        [Fact]
        public void VipInfoSearchesTheCodeAndTheDepotListRunsInSteps()
        {
            // The code is matched as a substring, and the creation date is filtered by the chosen
            // range.
            Reply r = Host.Run("report.define.vipinfo.get", "filter_code=C1", "filter_alluser=False", "filter_begdate=2026-11-01", "filter_enddate=2026-11-30", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Contains("v_u.vipcode like '%'+@filter_code+'%'", r.Sql(0));
            Assert.Contains("v_u.cr_date between @filter_begdate and @filter_enddate", r.Sql(0));
            Assert.Equal("select * from " + Into(r.Sql(0)), r.Data);

            // Step 02 of the depot list returns Tag 1 and binds the month text as given.
            Reply depot = Host.Run("report.define.depot.vipinfo.get", "filter_dtype=按会员生日月查询", "filter_month=3月", "exec_step=02,查询数据", "user.Depot_Id=D1", "--query");
            Assert.Equal(1, (int)depot.Result["Tag"]);
            Assert.Equal("3月", (string)depot.Parameters(0)["filter_month"]);
            // The month is read by dropping the last character. Traced: 3月 has length 2, so
            // left(…,1) gives 3, which is compared with MONTH of the birthday.
            Assert.Contains("MONTH(v_u.st_birthday)=left(@filter_month,len(@filter_month)-1)", depot.Sql(0));
            Assert.Contains("FROM " + Into(depot.Sql(0)) + " a", depot.Data);
            // Step 01 of the depot list issues no statements at all.
            Assert.Empty(Host.Run("report.define.depot.vipinfo.get", "exec_step=01,创建临时表", "--query").Statements);
        }

        [Fact]
        public void VipRechargeRecordPivotsThePaymentMethodsByCard()
        {
            // The tmp_* row maps the payment column column1 to the method name 现金, which becomes a
            // field caption.
            var methods = new System.Collections.Generic.Dictionary<string, object>
            {
                ["tmp_*"] = new[] { new { number = 1, col_field = "column1", skfs_name = "现金" } },
            };
            Reply r = Host.Run(methods, "report.define.viprecharge.record.get", "filter_begdate=2026-11-01", "filter_enddate=2026-11-30", "filter_summary=按卡号汇总", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Equal("2026-11-01", (string)r.Parameters(0)["filter_begdate"]);
            Assert.Contains("现金", Fields(r));
            Assert.Equal("select * from " + Into(r.AllSql) + " AS tb", r.Data);
            // The store and date summary joins #dpt to limit depots.
            Assert.Contains("inner join #dpt dpt on a.depot_id=dpt.id", Host.Run("report.define.viprecharge.record.get", "filter_summary=按店铺+日期汇总", "--query").Sql(0));

            // With no payment-method rows, the card summary fails with Exit 1 and the no-sales
            // message.
            Reply none = Host.Run("report.define.viprecharge.record.get", "filter_summary=按卡号汇总", "--query");
            Assert.Equal(1, none.Exit);
            Assert.Equal("没有销售数据！", none.Error);
        }

        [Fact]
        public void ParentSelloutIndentReadsTheShipmentAndReceiptDates()
        {
            Reply r = Host.Run("report.definereport.parentselloutindentmsell.get", "filter_begdate=2026-11-01", "filter_enddate=2026-11-30", "--query");
            // This job binds its begin date as begdate, so the key is passed in.
            ReadsTheDates(r, "a.getsure_date BETWEEN @begdate AND @enddate", "begdate");
        }

        [Fact]
        public void ProductByStyleColorFollowSumsByTheChosenGrouping()
        {
            Reply r = Host.Run("report.define.productbystylereport.get", "filter_begdate=2026-11-01", "filter_enddate=2026-11-30", "filter_dtype=按款色汇总", "--query");
            Assert.Equal(0, r.Exit);
            Assert.Equal("2026-11-01", (string)r.Parameters(0)["filter_begdate"]);
            Assert.Equal("select * from " + Into(r.Sql(0)), r.Data);
            Assert.Contains("colorid", Fields(r));
            // The item-number grouping works out the open quantity as planned minus confirmed plus
            // received, with a null confirmed treated as 0.
            Reply sku = Host.Run("report.define.productbystylereport.get", "filter_begdate=2026-11-01", "filter_enddate=2026-11-30", "filter_dtype=按货号汇总", "--query");
            Assert.Contains("isnull(a.plannums-isnull(c.planovsurenums,0)+a.indepotnums,0)", sku.AllSql);
        }

        [Fact]
        public void PurchaseRetreatSubReadsTheBillDates()
        {
            Reply r = Host.Run("report.define.purchaseretreatsub.get", "filter_begdate=2026-11-01", "filter_enddate=2026-11-30", "--query");
            ReadsTheDates(r, "a.set_date BETWEEN @begdate AND @enddate", "begdate");
            // The SQL must not group by a.id together with b.nums.
            Assert.DoesNotContain("GROUP BY a.id,b.nums", r.AllSql);
        }

        [Fact]
        public void OrderReplenishmentConditionsAreTheFiltersAndPowers()
        {
            // An empty job name returns the condition set in DataJson: 8 filter entries and 3
            // power entries under report_pwoer.
            Reply r = Host.Run("");
            Assert.Equal(0, r.Exit);
            Assert.Equal(8, r.DataJson["report_param"].Count());
            Assert.Equal(3, r.DataJson["report_pwoer"].Count());
            JToken filters = r.DataJson["report_param"];
            // Entries 2 and 7 hold boolean Values, true and false, and entry 5 holds the number
            // 55.
            Assert.True((bool)filters[2]["Values"]);
            Assert.False((bool)filters[7]["Values"]);
            Assert.Equal(55, (int)filters[5]["Values"]);
            // Entries 0 and 6 must have different ParamType values.
            Assert.NotEqual((int)filters[0]["ParamType"], (int)filters[6]["ParamType"]);
        }
    }
}
