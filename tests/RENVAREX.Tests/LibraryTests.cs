using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.StandIn;
using Newtonsoft.Json;
using RENVAREX.CysaVik.DataAccess;
using RENVAREX.DefineReport.DataAccess;
using RENVAREX.Melvevo.DataAccess;
using RENVAREX.Melvevo.DataAccess.jhhy;
using RENVAREX.Melvevo.DataAccess.Practice;
using Xunit;

namespace RENVAREX.Tests
{
    /// <summary>The library parts 004 and 012, called as a BL caller would: a request's parameters,
    /// a framework database over the database stand-in, and the rows the run gives it.</summary>
    [Collection("library")]
    public class LibraryTests
    {
        /// <summary>
        /// Returns the context as well as installing it, so a test can pass the same object to the
        /// method under test. The rows object is keyed by names such as b_color or tmp1, which the
        /// assertions then read back.
        /// </summary>
        static CloudContext Request(object rows, params string[] pairs)
        {
            SqlServer.Reset(rows == null ? null : JsonConvert.SerializeObject(rows));
            // Fixed identity for every test. UserId U1 is the value
            // MemberAnalysisReadsRetailInTheDateRange expects as power_user_id.
            CloudContext p = new CloudContext { UserId = "U1", UserName = "张三", Depot_Id = "D1" };
            // The key is the text before the first '=' and the value is everything after it, so a
            // value may itself hold '=': "a=b=c" gives key a and value b=c. A pair without '='
            // makes IndexOf return -1, so the whole pair becomes both key and value.
            foreach (string pair in pairs) p.Set(pair.Split('=')[0], pair.Substring(pair.IndexOf('=') + 1));
            CloudContext.Current = p;
            return p;
        }

        /// <summary>
        /// Every statement recorded since the last Request, in the order sent; positional checks
        /// such as Sent[0] or Sent[1] depend on that order.
        /// </summary>
        static List<SqlStatement> Sent { get { return SqlServer.Statements; } }

        /// <summary>
        /// Joined with newlines so Contains and DoesNotContain check every statement at once, and a
        /// pattern such as GROUP BY[\s\S]*b\.nums can match across statement boundaries.
        /// </summary>
        static string AllSql { get { return string.Join("\n", Sent.Select(s => s.Sql)); } }

        // ---- 004 CysaVik: each report fills its own temp table and answers its name

        [Fact]
        public void DepotCargoTrackingFillsTheTableForTheDepot()
        {
            // The depot argument D9 and the begin date are expected as quoted literals in the SQL
            // rather than as parameters, and the returned name must be the INTO target.
            CloudContext p = Request(null, "filter_begdate=2026-12-01", "filter_enddate=2026-12-13");
            string table = new DADepotCargoTracking().GetStyleInfo(new DbReport(), "D9", p);
            Assert.Contains("INTO " + table, AllSql);
            Assert.Contains("'D9'", AllSql);
            Assert.Contains("'2026-12-01'", AllSql);
        }

        /// <summary>
        /// Here the dates and the user are bound as parameters of the first statement;
        /// power_user_id comes from the UserId that Request sets.
        /// </summary>
        [Fact]
        public void MemberAnalysisReadsRetailInTheDateRange()
        {
            CloudContext p = Request(null, "filter_begdate=2026-12-01", "filter_enddate=2026-12-13");
            string table = new DAMemberAnalysisReport().GetStyleInfo(new DbReport(), p);
            Assert.Contains("INTO " + table, AllSql);
            Assert.Equal("2026-12-13", Sent[0].Parameters["filter_enddate"]);
            Assert.Equal("U1", Sent[0].Parameters["power_user_id"]);
        }

        [Fact]
        public void MemberAnalysisCountsThePivotColumns()
        {
            // The single tmp_cols row carries number 3, and QueryData_ColumnNumber must hand that
            // back as the int 3.
            Request(new { tmp_cols = new[] { new { number = 3 } } });
            Assert.Equal(3, new DAMemberAnalysisReport().QueryData_ColumnNumber(new DbReport(), "tmp_cols"));
        }

        [Fact]
        public void NetDeliveryFillsItsTable()
        {
            CloudContext p = Request(null, "filter_begdate=2026-11-01", "filter_enddate=2026-11-30");
            string table = new DANetDeliveryReport().GetStyleInfo(new DbReport(), p);
            Assert.Contains("INTO " + table, AllSql);
            Assert.Equal("2026-11-01", Sent[0].Parameters["filter_begdate"]);
        }

        /// <summary>
        /// QueryData_Rises_Main answers a table name; the test only requires that name somewhere in
        /// the SQL, not as an INTO target.
        /// </summary>
        [Fact]
        public void NewOldNetDeliveryFillsItsMainTable()
        {
            CloudContext p = Request(null, "filter_begdate=2026-11-01", "filter_enddate=2026-11-30");
            string table = new DANewOldNetDeliveryReport().QueryData_Rises_Main(new DbReport(), p);
            Assert.Contains(table, AllSql);
            Assert.Equal("2026-11-30", Sent[0].Parameters["filter_enddate"]);
        }

        [Fact]
        public void UserMenuQueryListsRightsIntoItsTable()
        {
            // No filters at all: the rights query must still fill its table and read
            // plat_rolemenu.
            CloudContext p = Request(null);
            string table = new DAUserMenuQueryReport().GetStyleInfo(new DbReport(), p);
            Assert.Contains("INTO " + table, AllSql);
            Assert.Contains("plat_rolemenu", AllSql);
        }

        // ---- 012 DefineReport data: rows come back from the stand-in

        [Fact]
        public void PanOutPotReportAnswersTheRows()
        {
            // The one view_user_supplier row must come back unchanged. No statement may sum
            // a.znums, and no GROUP BY may be followed later in the text by b.nums.
            CloudContext p = Request(new { view_user_supplier = new[] { new { id = "S1" } } });
            DbArray rows = new DAPanOutPotReport().GetReportData(new DbReport(), p);
            Assert.Equal("S1", rows.Single().GetString("id"));
            Assert.Contains("u_make", AllSql);
            Assert.DoesNotContain("SUM(a.znums)", AllSql);
            Assert.DoesNotMatch(@"GROUP BY[\s\S]*b\.nums", AllSql);
        }

        [Fact]
        public void PanPlanskedReportReadsPlanSchedules()
        {
            CloudContext p = Request(null);
            // The method is called by its declared name GetRepotData; the test only checks that
            // plan schedules and the #supp temp table appear.
            new DaPanPlanskedReport().GetRepotData(new DbReport(), p);
            Assert.Contains("u_plansked", AllSql);
            Assert.Contains("#supp", AllSql);
        }

        [Fact]
        public void PanTaskReportReadsPlans()
        {
            CloudContext p = Request(null);
            new DAPanTaskReport().GetReportData(new DbReport(), p);
            Assert.Contains("u_plan", AllSql);
        }

        // ---- 012 Melvevo

        [Fact]
        public void AddDepositInsertsTheBill()
        {
            Request(null);
            // The anonymous object's properties supply the inserted values. Assert.Equal compares
            // boxed objects here, so sums must stay an int 100, not another numeric type.
            new DAAddDeposit().add(new DbBase(), new { id = "R1", sums = 100 });
            Assert.StartsWith("INSERT INTO u_retaildj", Sent[0].Sql);
            Assert.Equal(100, Sent[0].Parameters["sums"]);
        }

        [Fact]
        public void DepositConfirmationSetsOrClearsOvSure()
        {
            // The sure flag is expected as a literal after "[ov_sure] =". The second Request
            // restarts the record, so Sent[0] below is the second update.
            CloudContext p = Request(null, "sure=1", "id=R1");
            new DAAddDeposit().UpDateov_sure(new DbBase(), p);
            Assert.Contains("[ov_sure] =1", Sent[0].Sql);
            p = Request(null, "sure=0", "id=R1");
            new DAAddDeposit().UpDateov_sure(new DbBase(), p);
            Assert.Contains("[ov_sure] =0", Sent[0].Sql);
        }

        [Fact]
        public void AtaRetailDateReportReadsTheDaysOfTheRange()
        {
            // The whole filter arrives as one JSON string under data. An enddate with time 10:00
            // must appear among the bound values as that day at 23:59:59, dropping the time that
            // was sent.
            CloudContext p = Request(null, "data={\"begdate\":\"2026-12-01\",\"enddate\":\"2026-12-13 10:00\",\"mb_edate\":\"2026-12-31\",\"up_month_end\":\"2026-11-30\"}");
            new DAAtaRetailDateNewReport().GetReport(new DbReport(), p, null);
            Assert.Contains(Sent.SelectMany(s => s.Parameters.Values), v => Equals(v, "2026-12-13 23:59:59"));
            Assert.Contains("a.upmonth_count=b.upmonth_count", AllSql);
            Assert.Contains("where new_old_dpttype = 2", AllSql);
            Assert.Contains("WHERE new_old_dpttype IN(1,2,3)", AllSql);
            // The SQL must join on upmonth_count, restrict new_old_dpttype both to 2 and to 1, 2
            // and 3, and never divide the upmonth_sums sum by 1.
            Assert.DoesNotContain("sum(b.upmonth_sums))/1", AllSql);
        }

        [Fact]
        public void BranchSystemReportBuildsEveryPowerTable()
        {
            // With no filters, both depot power temp tables, #getdpt and #setdpt, must still be
            // built.
            CloudContext p = Request(null);
            new DABranchSystemReport().GetData(new DbBase(), p);
            Assert.Contains("#getdpt", AllSql);
            Assert.Contains("#setdpt", AllSql);
        }

        [Fact]
        public void BranchSystemReportTakesClosingStockUpToTheEndDate()
        {
            // The end date is expected as a literal in the closing-stock condition, so stock dated
            // after the period end is left out.
            CloudContext p = Request(null, "filer_date=2026-12-01", "filer_date_end=2026-12-13");
            new DABranchSystemReport().GetData(new DbBase(), p);
            Assert.Contains("a.cr_date<='2026-12-13'", AllSql);
        }

        [Fact]
        public void BranchSystemReportCountsOnlyTheDocumentsConfirmedInThePeriod()
        {
            // Nine occurrences of the parameterised sure_date BETWEEN condition are required. The
            // two dates are checked on the last statement, so that statement must carry the
            // bindings.
            CloudContext p = Request(null, "filer_date=2026-12-01", "filer_date_end=2026-12-13");
            new DABranchSystemReport().GetData(new DbBase(), p);
            Assert.Equal(9, System.Text.RegularExpressions.Regex.Matches(AllSql, "a.sure_date BETWEEN @filer_date AND @filer_date_end").Count);
            Assert.Equal("2026-12-01", Sent.Last().Parameters["filer_date"]);
            Assert.Equal("2026-12-13", Sent.Last().Parameters["filer_date_end"]);
        }

        [Fact]
        public void ColorSizeListsTheColors()
        {
            // A b_color row with a Chinese colorname must come back through GetColor with the text
            // intact.
            CloudContext p = Request(new { b_color = new[] { new { colorid = "01", colorname = "红" } } });
            DbArray rows = new DAColorSizeRepot().GetColor(new DbBase(), p);
            Assert.Equal("红", rows.Single().GetString("colorname"));
        }

        [Fact]
        public void DelMessageDeletesAllOrOnlyNumericIds()
        {
            // The first id value must yield a DELETE with no WHERE clause at all.
            CloudContext p = Request(null, "id=全部删除");
            new DADelMessage().DelDataByid(new DbBase(), p);
            Assert.Equal("DELETE  FROM dbo.sms_message", Sent[0].Sql);
            // "4,x;1,9" splits at commas into 4, x;1 and 9. The entry x;1 is not a number and is
            // dropped, and the expected list ends with 0, giving in(4,9,0).
            p = Request(null, "id=4,x;1,9");
            new DADelMessage().DelDataByid(new DbBase(), p);
            Assert.Equal("DELETE  FROM dbo.sms_message WHERE id in(4,9,0)", Sent[0].Sql);
        }

        [Fact]
        public void DelveryAnalysisAnswersADataSet()
        {
            // The ids arrive as a JSON array in id. The result must be a DataSet with tables,
            // built on the local #main, with no global ## temp table.
            CloudContext p = Request(null, "id=[{\"id\":\"7\"}]");
            DataSet set = new DADelveryAnalysis().GetTable(new DbBase(), p);
            Assert.NotEmpty(set.Tables);
            Assert.Contains("#main", AllSql);
            Assert.DoesNotContain("##", AllSql);
            // The #dpt join on depot_id must appear exactly twice, matched without regard to case.
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(AllSql, "join #dpt g on g.id = a.depot_id", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Count);
        }

        [Fact]
        public void DeportReturnFillsItsTable()
        {
            CloudContext p = Request(null);
            string table = new DADeportReturnReport().QueryInfo(new DbReport(), p);
            Assert.Contains(table, AllSql);
        }

        [Fact]
        public void EditLogisticsDocFiltersByDateOnlyWhenGiven()
        {
            // Without sure_date the update must not mention @sure_date; adding it adds the
            // condition. new_code is bound as a parameter in both runs.
            CloudContext p = Request(null, "code=C1", "new_code=E2");
            new DAEditLogisticsDoc().EditCode(new DbBase(), p);
            Assert.DoesNotContain("@sure_date", Sent[0].Sql);
            Assert.Equal("E2", Sent[0].Parameters["new_code"]);
            p = Request(null, "code=C1", "new_code=E2", "sure_date=2026-12-01");
            new DAEditLogisticsDoc().EditCode(new DbBase(), p);
            Assert.Contains("= @sure_date", Sent[0].Sql);
        }

        [Fact]
        public void GeneralVipSalesubReadsRetail()
        {
            CloudContext p = Request(null, "begdate=2026-12-01", "enddate=2026-12-13");
            new DAGeneralVipSalesub().GetTable(new DbBase(), p);
            Assert.Equal("2026-12-01", Sent[0].Parameters["begdate"]);
            Assert.Contains("u_retail", AllSql);
        }

        [Fact]
        public void GoodsPurchaseReadsTheDates()
        {
            // The end date is bound, and the first statement must not use ##fh_size or ##th_size;
            // \b makes the pattern refuse only those exact names.
            CloudContext p = Request(null, "filer_date=2026-12-01", "filer_date_end=2026-12-13");
            new DAGoodsPurchaseRepot().GetTable(new DbBase(), p);
            Assert.Equal("2026-12-13", Sent[0].Parameters["filer_date_end"]);
            Assert.DoesNotMatch(@"##(fh|th)_size\b", Sent[0].Sql);
        }

        [Fact]
        public void JxcCentumReportReadsVipAccounts()
        {
            // Without filter_screen, the vip account table is read with both dates bound.
            CloudContext p = Request(null, "filter_begdate=2026-12-01", "filter_enddate=2026-12-13");
            new RENVAREX.Melvevo.DataAccess.DAJxcCentumReport().GetReport(new DbReport(), p);
            Assert.Contains("vip_account_records", AllSql);
            Assert.Equal("2026-12-01", Sent[0].Parameters["filter_begdate"]);
            // With filter_screen=138, AllSql for that second run must hold exactly two 'b.vipcode
            // like' conditions.
            p = Request(null, "filter_begdate=2026-12-01", "filter_enddate=2026-12-13", "filter_screen=138");
            new RENVAREX.Melvevo.DataAccess.DAJxcCentumReport().GetReport(new DbReport(), p);
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(AllSql, "b.vipcode like").Count);
        }

        [Fact]
        public void MessageReportAnswersTheMessages()
        {
            // The sms_message row comes back as it was given, and filter_end is bound as the end
            // date.
            CloudContext p = Request(new { sms_message = new[] { new { msg = "到货" } } }, "filter_began=2026-12-01", "filter_end=2026-12-13");
            DbArray rows = new DAMessageReport().GetData(new DbBase(), p);
            Assert.Equal("到货", rows.Single().GetString("msg"));
            Assert.Equal("2026-12-13", Sent[0].Parameters["filter_end"]);
        }

        [Fact]
        public void MoveSubKeepsOnlyNumericIds()
        {
            // Of the two JSON ids, only the numeric 12 may reach the SQL; x' must appear in no
            // statement.
            CloudContext p = Request(null, "id=[{\"id\":\"12\"},{\"id\":\"x'\"}]");
            new DAMoveSub().GetTable(new DbBase(), p);
            Assert.Contains("12", AllSql);
            Assert.DoesNotContain("x'", AllSql);
        }

        [Fact]
        public void OutMoveSubReadsOutIndentSets()
        {
            CloudContext p = Request(null, "id=[{\"id\":\"5\"}]");
            new DAOutMoveSub().GetTable(new DbBase(), p);
            Assert.Contains("u_outindentsetsub", AllSql);
        }

        [Fact]
        public void SalesClerkListsEmployees()
        {
            CloudContext p = Request(null);
            new DASalesClerkRepot().GetTable(new DbBase(), p);
            Assert.Contains("b_employe", AllSql);
        }

        [Fact]
        public void ShopSalesPlanPagesTheBills()
        {
            // Sent[1] is the page query, so both filter checks and the page bound are read from
            // index 1, not 0.
            CloudContext p = Request(null, "filter_states=1");
            DbPageTable page = new DAShopSalesPlan().GetBillsPager(new DbBase(), new DbPageTable { PageIndex = 2, PageSize = 10, PrimaryKey = "cr_date desc" }, p);
            Assert.Contains("a.states=@filter_states", Sent[1].Sql);
            Assert.Equal(11, Sent[1].Parameters["page_begin"]);
            Assert.Equal(0, page.RecordCount);
        }

        [Fact]
        public void ShopVipSalesubReadsTheDepot()
        {
            CloudContext p = Request(null, "begdate=2026-12-01", "enddate=2026-12-13");
            // The depot passed as the third argument, rather than a request field, is what gets
            // bound as depotid.
            new DAShopVipSalesub().GetTable(new DbBase(), p, "D7");
            Assert.Equal("D7", Sent[0].Parameters["depotid"]);
        }

        [Fact]
        public void SingleTrackReadsTheStyle()
        {
            CloudContext p = Request(null, "styleid=ST1");
            new DASingleTrackRepot().GetTable(new DbBase(), p);
            Assert.Equal("ST1", Sent[0].Parameters["styleid"]);
        }

        [Fact]
        public void SingleTrackByDateStartsFromTheOpeningRowAndNamesTheReturnReceiver()
        {
            // This filter_date_order value switches the row numbering to sure_date then formtype.
            // The return rows must join depot c on setdepot_id and depot d on depot_id.
            CloudContext p = Request(null, "styleid=ST1", "filter_date_order=按时间");
            new DASingleTrackRepot().GetTable(new DbBase(), p);
            Assert.Contains("ROW_NUMBER()OVER (ORDER BY sure_date,formtype)", Sent[0].Sql);
            Assert.Contains("u_outindentset b LEFT JOIN dbo.b_depot c ON c.id =b.setdepot_id LEFT JOIN dbo.b_depot d ON d.id = b.depot_id ", Sent[0].Sql);
        }

        [Fact]
        public void StoreArchivesSortsByTheGridField()
        {
            // The grid field fileName maps to m.s_name, and order=desc must close the statement.
            // Only states=0 adds the negative-states condition.
            CloudContext p = Request(null, "sort=fileName", "order=desc");
            new DAStoreArchives().GetTable(new DbBase(), p);
            Assert.EndsWith("ORDER BY m.s_name DESC", Sent[0].Sql.TrimEnd());
            Assert.DoesNotContain("b.states<0", Sent[0].Sql);
            p = Request(null, "states=0");
            new DAStoreArchives().GetTable(new DbBase(), p);
            Assert.Contains("OR b.states<0", Sent[0].Sql);
        }

        [Fact]
        public void StoreArchivesByNameKeepsTheNameFilterForClosedDepots()
        {
            // GetTable2 must keep the name LIKE. For states=0 it must then accept states 1 or
            // below 0 inside one parenthesised group.
            CloudContext p = Request(null, "depot_name=东", "states=0");
            new DAStoreArchives().GetTable2(new DbBase(), p);
            Assert.Matches(@"LIKE '%东%'\s+AND \(b\.states =1\s+OR b\.states<0\s*\)", Sent[0].Sql);
        }

        [Fact]
        public void StoreSalesPlanUpdatesTheBill()
        {
            Request(null);
            // The third argument is bound as where_id, while the anonymous object supplies the
            // updated columns.
            new DAStoreSalesPlan().UpdateBill(new DbBase(), new { comment = "月计划" }, "B1");
            Assert.StartsWith("UPDATE u_salesplan", Sent[0].Sql);
            Assert.Equal("B1", Sent[0].Parameters["where_id"]);
        }

        [Fact]
        public void StoreSalesPlanTotalsThePlanLinesOfTheYear()
        {
            // One plan line is given as strings for month, amount, depot and year. The first
            // statement must not match plan lines by a.id=b.id.
            Request(null);
            DataTable t = new DataTable();
            foreach (string c in new[] { "sale_month", "m_sums", "depot_id", "sale_year" }) t.Columns.Add(c);
            t.Rows.Add("3", "100", "D1", "2026");
            new DAStoreSalesPlan().Editsalesplansub(new DbBase(), t);
            Assert.DoesNotContain("a.id=b.id", Sent[0].Sql);
        }

        [Fact]
        public void SellOutReadsSellsWithTheDates()
        {
            CloudContext p = Request(null, "fhbegindate=2026-12-01", "fhenddate=2026-12-13");
            new DASellOutRepot().GetSellOut(new DbBase(), p);
            Assert.Equal("2026-12-01", Sent[0].Parameters["fhbegindate"]);
            Assert.Contains("u_sellsub", AllSql);
        }

        [Fact]
        public void DeliverRepotAnswersADataSet()
        {
            CloudContext p = Request(null);
            // An empty anonymous object is the third argument. The SQL must build #zxsub, match it
            // by cz_id and clothing_id, and compute cynums as summed nums less zxnums, with nulls
            // as 0.
            DataSet set = new DADeliverRepot().GetReportData(new DbReport(), p, new { });
            Assert.NotNull(set);
            Assert.Contains("#zxsub", AllSql);
            Assert.Contains("h.cz_id = a.id AND h.clothing_id = d.clothing_id", AllSql);
            Assert.Contains("GROUP BY a.cz_id,b.clothing_id", AllSql);
            Assert.Contains("ISNULL(SUM(d.nums)-ISNULL(h.zxnums,0),0) cynums", AllSql);
            Assert.DoesNotContain("g1.showorder,d.nums", AllSql);
        }

        [Fact]
        public void SalesSubRepotListsTheSizes()
        {
            Request(new { tmp1 = new[] { new { sizeid = "S" }, new { sizeid = "M" } } });
            DbArray sizes = new DASalesSubRepot().QueryData_Size(new DbReport(), "tmp1");
            Assert.Equal(new[] { "S", "M" }, sizes.Select(r => r.GetString("sizeid")));
        }

        [Fact]
        public void SalesSubRisesMainWithoutAStockChoiceAddsNoStockFilter()
        {
            // With both visibility flags False, no statement may join #temp1 as t3.
            CloudContext p = Request(null, "filter_zt_visible=False", "filter_noretail_visible=False");
            new DASalesSubRepot().QueryData_Rises_Main(new DbReport(), p);
            Assert.DoesNotContain("#temp1 t3", AllSql);
        }
    }
}
