/*
 * Runs report jobs by name with key=value arguments and checks the Reply each run gives back: its
 * exit code and error, the SQL statements it recorded with their bound parameters, and the data or
 * field list it returned. Run puts the api name first, then the shared January 2026 date filters
 * in Dates, then the test's own arguments. Flat flattens SQL so fragments can be matched as plain
 * text, and Filling finds the statement that fills the table the returned FROM clause reads.
 * Field-list tests call Host.Run or Fields directly, so Dates is not sent. Some cases also supply
 * rows under table names and check what comes back.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RENVAREX.Tests
{
    /// <summary>The Report parts (014 over 015): custom-report fields, data and layouts.</summary>
    public class ReportTests
    {
        static readonly string[] Dates = { "filter_begdate=2026-01-01", "filter_enddate=2026-01-31", "filter_datetype=1", "filter_formtype=1" };

        /// <summary>
        /// The argument order is the api name, then every entry of Dates, then args. A test that
        /// sends one of the Dates keys again in args sends that key twice. The parameter lookup in
        /// DataJobBuildsItsTableUnderTheFilters uses Single, so a repeated key there fails the
        /// test.
        /// </summary>
        static Reply Run(object rows, string api, params string[] args) { return Host.Run(rows, new[] { api }.Concat(Dates).Concat(args).ToArray()); }

        /// <summary>
        /// Replaces each run of whitespace, including newlines, with one space, then lowercases the
        /// result. For example, "FROM\n   u_sell  A" becomes "from u_sell a". Every fragment or
        /// pattern compared against Flat output must therefore be lowercase with single spaces.
        /// Because the result has no newlines, a pattern's ".*" can reach across statements.
        /// </summary>
        static string Flat(string sql) { return Regex.Replace(sql, @"\s+", " ").ToLowerInvariant(); }

        /// <summary>The statement that fills the table the returned FROM clause reads first.</summary>
        static JObject Filling(Reply r)
        {
            // Takes the first token after the first FROM in the returned data, matched
            // case-insensitively; \S+ stops at whitespace, so "FROM #t a" gives "#t". If the data
            // has no FROM, the group is empty and the Single below finds no match.
            string table = Regex.Match(r.Data, @"FROM\s+(\S+)", RegexOptions.IgnoreCase).Groups[1].Value;
            // Exactly one statement must write that table, either by SELECT ... INTO or by CREATE
            // TABLE. The \b after the name keeps "#t" from matching "#t2". If no statement or more
            // than one statement writes it, Single throws, which is why callers may invoke Filling
            // only for this check.
            return r.Statements.Single(s => Regex.IsMatch((string)s["Sql"], @"(INTO|CREATE TABLE)\s+" + table + @"\b", RegexOptions.IgnoreCase));
        }

        // One case per report job: its data method builds the table it returns from its own
        // documents, under the filters sent.
        [Theory]
        [InlineData("report.customsell.data.get", "u_sell", "a.chk_date between @filter_begdate", "")]
        [InlineData("report.customsellget.data.register", "u_sell", "a.getsure_date between @filter_begdate", "filter_states=已收货")]
        [InlineData("report.custommsellget.data.register", "u_msell", "a.getsure_date between @filter_begdate", "filter_states=已收货")]
        [InlineData("report.custommoveget.data.register", "u_move", "a.getsure_date between @filter_begdate", "filter_states=已收货")]
        [InlineData("report.customoutindent.data.get", "u_outindent", "a.sure_date between @filter_begdate", "filter_states=已收货")]
        [InlineData("report.customoutindent.item.register", "u_outindent", "a.sure_date between @filter_begdate", "filter_states=已收货")]
        [InlineData("report.custom.advance.retail.item.register", "u_order", "a.cr_date between @filter_begdate", "filter_states=已取货")]
        [InlineData("report.complex.advanceandback.fields.get", "u_sell", "chk_date between @filter_begdate", "filter_isdistrict=true")]
        [InlineData("report.complex.needquotasell.register", "u_indent", "chk_date between @filter_begdate", "")]
        [InlineData("report.complex.outindentchk.register", "u_outindentchk", "chk_date between @filter_begdate", "")]
        [InlineData("report.complex.product.retail.page.register", "u_indepot", "a.sure_date between @filter_begdate", "")]
        [InlineData("report.complex.product.page.register", "u_plan", "chk_date between @filter_begdate", "filter_plan=true")]
        [InlineData("report.complex.quotasell.register", "u_quota", "chk_date between @filter_begdate", "")]
        [InlineData("report.complex.sellretail.register", "u_sell", "a.chk_date between @filter_sell_begdate", "filter_date=true filter_sell_begdate=2026-02-01")]
        [InlineData("report.complex.sellretailstock.register", "u_sell", "a.chk_date between @filter_retail_begdate", "filter_date=true filter_retail_begdate=2026-02-01")]
        [InlineData("report.business.BLComprehensiveSellMoveOutindetReport.register", "u_sellsub", "chk_date between @filter_begdate", "")]
        [InlineData("report.customcurrently.data.get", "stock_records", "a.sure_date <= @filter_enddate", "")]
        [InlineData("report.depotcertreport.data.get", "u_certdpt", "sure_date between @filter_begdate", "")]
        [InlineData("report.merchantcertreport.data.get", "u_certmch", "a.sure_date between @filter_begdate", "")]
        [InlineData("report.suppliercertreport.data.get", "u_certsup", "sure_date between @filter_begdate", "")]
        [InlineData("report.custom.depotclothing.register", "view_u_retail", "a.chk_date between @filter_begdate", "")]
        [InlineData("report.customindentbh.data.get", "u_indent", "chk_date between @filter_begdate", "")]
        [InlineData("report.customreport.item.register", "u_indent", "chk_date between @filter_begdate", "")]
        [InlineData("report.customdhbget.data.register", "u_indent", "a.d_type in (0,4)", "filter_dh=true filter_bh=false filter_ph=false filter_dx=false filter_md=true")]
        [InlineData("report.customindentdh.data.get", "u_indent", "chk_date between @filter_begdate", "")]
        [InlineData("report.customindentdx.data.get", "u_indent", "chk_date between @filter_begdate", "")]
        [InlineData("report.customindentmd.data.get", "u_indent", "chk_date between @filter_begdate", "")]
        [InlineData("report.customindentph.data.get", "u_indent", "chk_date between @filter_begdate", "")]
        [InlineData("report.customindepotplan.data.get", "u_indepotplan", "chk_date between @filter_begdate", "")]
        [InlineData("report.customindepot.data.get", "u_indepot", "chk_date between @filter_begdate", "")]
        [InlineData("report.custominventory.data.get", "u_inventory", "a.sure_date between '1900-01-01 00:00:00' and @filter_enddate", "")]
        [InlineData("report.custom.make.data.register", "u_make", "chk_date between @filter_begdate", "")]
        [InlineData("report.custommovefh.data.get", "u_move", "chk_date between @filter_begdate", "")]
        [InlineData("report.custommovekqfh.data.get", "u_msell", "chk_date between @filter_begdate", "")]
        [InlineData("report.custommoveplankq.data.get", "u_moveplan", "chk_date between @filter_begdate", "")]
        [InlineData("report.custommoveplan.data.get", "u_moveplan", "chk_date between @filter_begdate", "")]
        [InlineData("report.customoutindentchk.data.get", "u_outindentchk", "chk_date between @filter_begdate", "")]
        [InlineData("report.customoutindentfh.data.get", "u_outindentset", "chk_date between @filter_begdate", "")]
        [InlineData("report.customoutindentsq.data.get", "u_outindentsq", "chk_date between @filter_begdate", "")]
        [InlineData("report.customoutindenttssq.data.get", "u_outindentsq", "chk_date between @filter_begdate", "")]
        [InlineData("report.customoutdepotplan.data.get", "u_outdepotplan", "chk_date between @filter_begdate", "")]
        [InlineData("report.customoutdepot.data.get", "u_outdepot", "chk_date between @filter_begdate", "")]
        [InlineData("report.customplan.data.get", "u_plan", "chk_date between @filter_begdate", "")]
        [InlineData("report.customplansked.data.get", "u_plansked", "chk_date between @filter_begdate", "")]
        [InlineData("report.customquota.data.get", "u_quota", "chk_date between @filter_begdate", "")]
        [InlineData("report.customretail.data.get", "u_retail", "chk_date between @filter_begdate", "")]
        [InlineData("report.shoparchives.item.register", "u_retail", "view_user_depot", "")]
        [InlineData("report.custom.stylebox.register", "u_stylebox", "a.sure > 0 and a.cr_date between @filter_begdate", "filter_states=已审核")]
        [InlineData("report.archives.style.data.register", "b_style", "#sty", "")]
        [InlineData("report.custom.tmbox.data.register", "u_tmbox", "chk_date between @filter_begdate", "")]
        [InlineData("report.archives.vipuser.retail.data.register", "u_retail", "a.sure_date between @filter_begdate", "")]
        [InlineData("report.business.warehouseinventorydetails.register", "u_inventory", "chk_date between @filter_begdate", "")]
        public void DataJobBuildsItsTableUnderTheFilters(string api, string source, string fragment, string filters)
        {
            // The filters column is space-separated key=value pairs, so no value may contain a
            // space. An empty column gives an empty array because RemoveEmptyEntries drops the
            // empty piece.
            string[] args = filters.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            // Register jobs, and this one fields job, are run with --query so they execute their
            // query. Without the flag a register job gives a different answer:
            // StyleSearChFindsTheBoxesOfStyles shows one returning a report_query marker instead.
            if (api.EndsWith(".register") || api.EndsWith("advanceandback.fields.get")) args = args.Concat(new[] { "--query" }).ToArray();
            // No rows are supplied, so only the recorded SQL and the returned clause are checked,
            // not any data.
            Reply r = Run(null, api, args);
            Assert.True(r.Exit == 0, r.Error);
            // The data method returns a clause that starts at FROM. Trim removes the single
            // leading space that Flat leaves when the clause began with whitespace.
            Assert.StartsWith("from", Flat(r.Data).Trim());
            // AllSql covers every recorded statement, so the source table may be read in any of
            // them.
            Assert.Contains(source, Flat(r.AllSql));
            // Called only for the assertions inside Filling: exactly one statement must fill the
            // table that the returned clause reads first.
            Filling(r);
            // The fragment is the date or kind condition the case expects. It is written lowercase
            // to match Flat output, such as "a.getsure_date between @filter_begdate".
            Assert.Contains(fragment, Flat(r.AllSql));
            // Only the first @name in the fragment is checked. Fragments with no parameter, such
            // as "a.d_type in (0,4)" or "#sty", skip the binding check.
            Match bound = Regex.Match(fragment, @"@(\w+)");
            if (bound.Success)
            {
                // Looks up the value sent for that name, in Dates first and then in the case's
                // filters. For "@filter_sell_begdate" the match is
                // "filter_sell_begdate=2026-02-01", so sent is "2026-02-01". A name sent zero
                // times or twice makes Single throw.
                string sent = Dates.Concat(args).Single(a => a.StartsWith(bound.Groups[1].Value + "=")).Split('=')[1];
                // A single statement must both contain the fragment and bind the parameter, keyed
                // without the '@', to the value sent. This way the date in the condition is the
                // one the caller chose and not another statement's binding.
                Assert.Contains(r.Statements, s => Flat((string)s["Sql"]).Contains(fragment) && (string)s["Parameters"][bound.Groups[1].Value] == sent);
            }
        }

        // Scripts of single jobs, under plain filters: no order kind ticked still gives an IN
        // list, receipts without scans keep their lines, in transit needs a shipment by the end
        // date, suppliers are named only on receipts and returns, the first purchase is a
        // confirmed bill, sizes fit their group entry by entry, a quota item shipped in several
        // documents counts every shipment, a box's sender code is the sending depot's, box
        // lines keep to the user's styles, and an order's promotions and activities are joined
        // into one row per order.
        [Theory]
        [InlineData("report.customdhbget.data.register", @"a\.d_type in \(null\)", "filter_dh=false filter_bh=false filter_ph=false filter_dx=false filter_md=false")]
        [InlineData("report.complex.outindentchk.register", @"left join #temp_sm as d", "")]
        [InlineData("report.custom.depotclothing.register", @"or \(a\.sure_date<=@filter_enddate and a\.getsure_date>@filter_enddate", "data=[{\"FieldId\":30232}]")]
        [InlineData("report.custom.tmbox.data.register", @"a\.dtype in \(1,2\) .*on a\.setdepot_id = b\.id and a\.dtype not in \(1,2\)", "")]
        [InlineData("report.archives.vipuser.retail.data.register", @"--首次购买 ((?!--最后购买).)*isnull\(a\.sure, 0\) > 0", "")]
        [InlineData("report.archives.style.data.register", @"not like '%,'\+z\.sizeid\+',%'", "")]
        [InlineData("report.complex.quotasell.register", @"sum\(t1\.fh_nums\) as fh_nums,sum\(t1\.fh_xpsums\) as fh_xpsums,sum\(t1\.fh_spsums\) as fh_spsums.* group by t1\.quota_id,t1\.clothing_id \) as b", "")]
        [InlineData("report.custom.stylebox.register", @"t1\.setdepotid as setdepotid,t1\.setdepot_name,t1\.depotid", "filter_states=已审核")]
        [InlineData("report.custom.stylebox.register", @"inner join #sty as t3 on c\.style_id = t3\.id", "filter_states=已审核")]
        [InlineData("report.custom.advance.retail.item.register", @"into (#\w+) from #tmpsc a group by a\.order_id;.*select distinct ltrim\(rtrim\(convert\(varchar\(20\),act_id.*left join \1 ordersc on a\.id = ordersc\.order_id", "filter_states=已取货")]
        public void DataJobScriptKeepsItsRowsRight(string api, string pattern, string filters)
        {
            // Each case sends its filters plus --query, and Run adds the shared dates. The pattern
            // is then matched against the flattened SQL of every statement.
            Reply r = Run(null, api, filters.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries).Concat(new[] { "--query" }).ToArray());
            Assert.True(r.Exit == 0, r.Error);
            // The patterns are lowercase regular expressions with escaped dots and parentheses.
            // Backreferences such as \1 require the temp table named in one statement to be the
            // very one joined later.
            Assert.Matches(pattern, Flat(r.AllSql));
        }

        // An order with two promotions keeps one row per receipt line: its promotions, and its
        // activities, are each joined into one row per receipt before the lines take them.
        [Fact]
        public void RetailDataTakesOnePromotionRowPerReceipt()
        {
            // Plain run with only the shared dates and no --query.
            string sql = Flat(Run(null, "report.customretail.data.get").AllSql);
            // The temp table built by grouping #tmpsc per retail_id must be the same table,
            // captured as \1, that is joined as retailsc on the receipt id. This gives each
            // receipt one promotion row before its lines take it.
            Assert.Matches(@"into (#\w+) from #tmpsc a group by a\.retail_id;.*left join \1 retailsc on a\.id = retailsc\.retail_id", sql);
            // The activity ids are trimmed, converted to varchar(200) and made distinct before
            // they are joined.
            Assert.Contains("select distinct ltrim(rtrim(convert(varchar(200),act_id)))", sql);
        }

        /// <summary>
        /// Runs a fields job without the shared dates, fails the test on a nonzero exit, and parses
        /// the returned data as an array of field definitions. Each definition has FieldId,
        /// FieldName and Expression.
        /// </summary>
        static JArray Fields(string api, params string[] args) { Reply r = Host.Run(new[] { api }.Concat(args).ToArray()); Assert.True(r.Exit == 0, r.Error); return JArray.Parse(r.Data); }

        /// <summary>
        /// Each call grants only one of the two powers and checks fields that depend on the other
        /// one. Those fields keep their place but get the literal text "null" as their Expression.
        /// That is a string comparison: a JSON null would cast to a C# null and fail it. The
        /// checked fields are price fields when only byviewcost is sent, and cost fields when only
        /// byviewprice is sent.
        /// </summary>
        [Fact]
        public void RegisteredFieldsStayBlankWithoutTheirPower()
        {
            JArray advance = Fields("report.custom.advance.retail.item.register", "byviewcost=true");
            Assert.Equal("null", (string)advance.Single(f => (int)f["FieldId"] == 99999907)["Expression"]);
            JArray stock = Fields("report.complex.sellretailstock.register", "byviewprice=true");
            foreach (int id in new[] { 99999026, 99999027 })
                Assert.Equal("null", (string)stock.Single(f => (int)f["FieldId"] == id)["Expression"]);
            JArray indent = Fields("report.customdhbget.data.register", "byviewcost=true");
            foreach (int id in new[] { 3032, 3042 })
                Assert.Equal("null", (string)indent.Single(f => (int)f["FieldId"] == id)["Expression"]);
            JArray retail = Fields("report.customretail.fields.get", "byviewprice=true");
            foreach (int id in new[] { 99999949, 99999950 })
                Assert.Equal("null", (string)retail.Single(f => (int)f["FieldId"] == id)["Expression"]);
        }

        /// <summary>
        /// Both powers are granted so every conditional field is listed. Grouping by FieldId and
        /// keeping groups larger than one yields the repeated ids, so a failure names them.
        /// </summary>
        [Theory]
        [InlineData("report.depotcertreport.fields.get")]
        [InlineData("report.suppliercertreport.fields.get")]
        [InlineData("report.custom.depotclothing.register")]
        [InlineData("report.customdhbget.data.register")]
        [InlineData("report.custominventoryfields.get")]
        [InlineData("report.custommovefh.fields.get")]
        [InlineData("report.customoutindent.item.register")]
        [InlineData("report.customreport.item.register")]
        public void EachFieldHasAnIdOfItsOwn(string api)
        {
            JArray fields = Fields(api, "byviewcost=true", "byviewprice=true");
            Assert.Empty(fields.GroupBy(f => (int)f["FieldId"]).Where(g => g.Count() > 1).Select(g => g.Key));
        }

        /// <summary>
        /// The date kind picks the column the fill statement filters on. Kind 1, sent through
        /// Dates, uses a.chk_date. Kind 2 uses a.cr_date, and c.cr_date in a joined part, and no
        /// longer uses a.chk_date.
        /// </summary>
        [Fact]
        public void ReportDataFollowsTheChosenDateKind()
        {
            Reply chk = Run(null, "report.customsell.data.get");
            // Host.Run is called directly so that filter_datetype=2 is the only date kind sent;
            // Run would also send filter_datetype=1 from Dates. No form type is sent here.
            Reply cr = Host.Run("report.customsell.data.get", "filter_begdate=2026-01-01", "filter_enddate=2026-01-31", "filter_datetype=2");
            Assert.Contains("a.chk_date between", Flat((string)Filling(chk)["Sql"]));
            Assert.Contains("a.cr_date between", Flat((string)Filling(cr)["Sql"]));
            Assert.DoesNotContain("a.chk_date between", Flat((string)Filling(cr)["Sql"]));
            Assert.Contains("c.cr_date between", Flat((string)Filling(cr)["Sql"]));
        }

        /// <summary>
        /// Every column a field reads as data_table.&lt;name&gt; must appear as a whole word in the
        /// statement that fills the data table. Otherwise the layout would refer to a column the
        /// data never holds.
        /// </summary>
        [Fact]
        public void ReplenishmentFieldsReadColumnsTheDataHolds()
        {
            // The first run uses --query, giving the SQL that fills the table.
            Reply r = Run(null, "report.customreport.item.register", "byviewcost=true", "byviewprice=true", "--query");
            string filling = (string)Filling(r)["Sql"];
            // The second run has no --query, and its field list is read as a JSON string from
            // Result["Data"]. Each data_table.<column> in the FieldNames becomes a \b-bounded
            // pattern checked against the fill statement.
            foreach (Match column in Regex.Matches(string.Join(" ", JArray.Parse((string)Run(null, "report.customreport.item.register", "byviewcost=true", "byviewprice=true").Result["Data"]).Select(f => (string)f["FieldName"])), @"data_table\.(\w+)"))
                Assert.Matches(@"\b" + column.Groups[1].Value + @"\b", filling);
        }

        /// <summary>
        /// Field 3025 depends on the cost power: its Expression is "null" without that power and
        /// empty with it. Field 3028 stays empty either way. The equal counts show that blanked
        /// fields remain in the list rather than being removed.
        /// </summary>
        [Fact]
        public void FieldsBlankTheCostColumnsWithoutTheCostPower()
        {
            JArray without = JArray.Parse(Host.Run("report.customsell.fields.get", "byviewprice=true").Data);
            JArray with = JArray.Parse(Host.Run("report.customsell.fields.get", "byviewcost=true", "byviewprice=true").Data);
            Assert.Equal("null", (string)without.Single(f => (int)f["FieldId"] == 3025)["Expression"]);
            Assert.Equal("", (string)with.Single(f => (int)f["FieldId"] == 3025)["Expression"]);
            Assert.Equal("", (string)without.Single(f => (int)f["FieldId"] == 3028)["Expression"]);
            Assert.Equal(with.Count, without.Count);
        }

        /// <summary>
        /// The public style fields come from a separate entry point that returns JSON with a
        /// "result" array; with byviewcost=false the j_cost field's Expression is "null". Then
        /// report.define.report.data.get runs the temp_sql it is given: its first statement is that
        /// SQL verbatim, and the row supplied under tmp_rpt comes back as data.
        /// </summary>
        [Fact]
        public void PublicFieldsAnswerAndTheirQueryReadsTheGivenSql()
        {
            JToken fields = JObject.Parse(Cloud.Host.Program.Run("款式属性公共字段", "byviewcost=false"))["result"];
            Assert.Equal("null", (string)fields.Single(f => (string)f["FieldName"] == "base_style.j_cost")["Expression"]);
            Reply r = Host.Run(new { tmp_rpt = new[] { new { styleid = "S1" } } }, "report.define.report.data.get", "temp_sql=SELECT * FROM tmp_rpt");
            Assert.Equal("S1", (string)r.DataJson[0]["styleid"]);
            Assert.Equal("SELECT * FROM tmp_rpt", r.Sql(0));
        }

        /// <summary>
        /// Only the tables behind the chosen fields are staged. Here that is retail.code and
        /// data_table.styleid, so the data aliases retail and no depot table is read. The first
        /// statement binds the shared begin date. A promotion field joins the retail head to a
        /// staged id table as saless. An unknown field name ends the run with the expected error
        /// text.
        /// </summary>
        [Fact]
        public void RetailCustomReportStagesOnlyTheTablesOfTheChosenFields()
        {
            Reply r = Run(null, "report.custom.retail.item.register", "data=[{\"FieldName\":\"retail.code\"},{\"FieldName\":\"data_table.styleid\"}]", "--query");
            Assert.True(r.Exit == 0, r.Error);
            Assert.Equal("2026-01-01", (string)r.Parameters(0)["filter_begdate"]);
            Assert.Contains(r.Statements, s => Flat((string)s["Sql"]).Contains("select a.id,a.code into"));
            Assert.Contains(r.Statements, s => Flat((string)s["Sql"]).Contains("style.styleid"));
            Assert.Contains("AS retail", r.Data);
            Assert.DoesNotContain("base_depot", r.Data);
            Reply promo = Run(null, "report.custom.retail.item.register", "data=[{\"FieldName\":\"retail.cx_sales_code\"},{\"FieldName\":\"retailsub.nums\"}]", "--query");
            Assert.Matches(@"from u_retail \( nolock \) a inner join \w+ as t2 on a\.id = t2\.id \) as saless on a\.id = saless\.retail_id", Flat(promo.AllSql));
            Reply bad = Run(null, "report.custom.retail.item.register", "data=[{\"FieldName\":\"retail.nothing\"}]", "--query");
            Assert.Equal("未找到选中的字段！", bad.Error);
        }

        /// <summary>
        /// The chosen box fields decide the staged columns and aliases. tmbox.code stages a.id and
        /// a.code, and business.type_code brings in the business alias but not data_table. This
        /// regex runs on raw SQL with IgnoreCase and tolerates spacing around the comma. The alias
        /// exp_set_date must be read from f.set_date.
        /// </summary>
        [Fact]
        public void BoxReportStagesTheChosenBoxColumns()
        {
            Reply r = Run(null, "report.custom.tmbox2.data.register", "data=[{\"FieldName\":\"tmbox.code\"},{\"FieldName\":\"business.type_code\"}]", "--query");
            Assert.True(r.Exit == 0, r.Error);
            Assert.Contains(r.Statements, s => Regex.IsMatch((string)s["Sql"], @"SELECT\s+a\.id\s*,\s*a\.code", RegexOptions.IgnoreCase));
            Assert.Contains("AS business", r.Data);
            Assert.DoesNotContain("AS data_table", r.Data);
            Reply date = Run(null, "report.custom.tmbox2.data.register", "data=[{\"FieldName\":\"business.exp_set_date\"}]", "--query");
            Assert.Contains("f.set_date AS exp_set_date", date.AllSql);
        }

        /// <summary>
        /// Each ticked business code gets its own statement, with business_code bound in the order
        /// sent (1002 then 6011), and each is limited by shk_date from the begin date.
        /// filter_zero_nums=True adds a DELETE and a "main.nums &lt;&gt; 0" condition in the data.
        /// </summary>
        [Fact]
        public void BusinessReportAddsTheTickedBusinessesAndDropsZeroLines()
        {
            Reply r = Run(null, "report.business.alldata.register", "1002=true", "6011=true", "filter_zero_nums=True", "--query");
            Assert.True(r.Exit == 0, r.Error);
            JObject[] added = r.Statements.Where(s => s["Parameters"]["business_code"] != null).ToArray();
            Assert.Equal(new[] { "1002", "6011" }, added.Select(s => (string)s["Parameters"]["business_code"]));
            Assert.All(added, s => Assert.Contains("a.shk_date BETWEEN @filter_begdate", (string)s["Sql"]));
            Assert.Contains("DELETE FROM", r.AllSql);
            Assert.Contains("main.nums <> 0", r.Data);
            // The \s after the alias makes sure sx_price is the whole alias and not the start of a
            // longer name.
            Assert.Matches(@",main\.fcalcprice sx_price\s", r.Data);
            // Without the zero flag, and without the shared dates, neither the DELETE nor the nums
            // condition appears.
            Reply all = Host.Run("report.business.alldata.register", "1002=true", "--query");
            Assert.DoesNotContain("DELETE FROM", all.AllSql);
            Assert.DoesNotContain("main.nums <> 0", all.Data);
        }

        /// <summary>
        /// The test report records its run number: xuhao=7 becomes index_id 7 in the first
        /// statement's insert into temp_table_2.
        /// </summary>
        [Fact]
        public void TestReportRecordsTheRunUnderItsNumber()
        {
            Reply r = Host.Run("customreport.test.fields.get", "xuhao=7");
            Assert.Equal("INSERT INTO temp_table_2 (index_id,time) VALUES (@index_id,@time)", r.Sql(0));
            Assert.Equal(7, (int)r.Parameters(0)["index_id"]);
        }

        /// <summary>
        /// Saved layouts belong to the user who made them. Adding binds cr_user as U0001 even
        /// though no cr_user was sent, and deleting matches both id and cr_user. Listing turns the
        /// stored crossfields field sum_nums into its caption. Adding a field inserts only when no
        /// matching s_custom_reports row exists.
        /// </summary>
        [Fact]
        public void SavedLayoutsAreKeptPerMaker()
        {
            Reply add = Host.Run("report.custom.item.add", "id=R1", "name=月报", "code=1051");
            Assert.Equal("U0001", (string)add.Parameters(0)["cr_user"]);
            Assert.Contains("cr_user", add.Sql(0));
            Reply del = Host.Run("report.custom.item.del", "id=R1");
            Assert.Equal("DELETE FROM s_custom_report WHERE id=@id AND cr_user=@cr_user", del.Sql(0));
            var rows = new { s_custom_report = new[] { new { id = "R1", stype = 0, crossfields = "[{\"field\":\"sum_nums\"}]" } }, s_custom_reports = new[] { new { caption = "数量" } } };
            Reply list = Host.Run(rows, "report.custom.list.get", "keyid=1051");
            // The cross field "sum_nums" comes back as the caption of the supplied
            // s_custom_reports row.
            Assert.Equal("[{\"field\":\"数量\"}]", (string)list.DataJson[0]["crossfields"]);
            // The second statement looks the caption up by fieldlabel "nums", which is "sum_nums"
            // without its "sum_" prefix.
            Assert.Equal("nums", (string)list.Parameters(1)["fieldlabel"]);
            // Editing without an id fails with the expected error text, before any layout is
            // written.
            Assert.Equal("报表id不能为空！", Host.Run("report.custom.item.edit", "name=月报").Error);
            string field = "data=[{\"FieldName\":\"data_table.nums\",\"FieldLabel\":\"nums\",\"Caption\":\"数量\"}]";
            Reply fresh = Host.Run("report.custom.report.fields.add", field, "user.MenuId=1051");
            // The third statement binds the field's FieldLabel and takes code 1051 from
            // user.MenuId.
            Assert.Equal("nums", (string)fresh.Parameters(2)["fieldlabel"]);
            Assert.Equal(1051, (int)fresh.Parameters(2)["code"]);
            // When a matching s_custom_reports row already exists, the field is not inserted
            // again.
            Reply known = Host.Run(new { s_custom_reports = new[] { new { id = "F1" } } }, "report.custom.report.fields.add", field, "user.MenuId=1051");
            Assert.DoesNotContain("INSERT", known.AllSql);
        }
    }
}
