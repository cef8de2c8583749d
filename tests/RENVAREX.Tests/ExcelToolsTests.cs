/*
 * Drives the Excel import and export jobs through Host.Run and checks the SQL statements,
 * parameters and files each run yields. Book writes an input workbook to a temp file, and its path
 * goes to an import as fileurl. Exported maps an export's returned link back to a file on disk so
 * NPOI or SharpZipLib can open it. Statement picks the first recorded statement whose SQL holds a
 * fragment. Imports are judged by what they stage into tmp_ tables and by the checks they run
 * against reply.Data, the table they answer with; the add jobs are fed staged rows and judged by
 * the writes they issue.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace RENVAREX.Tests
{
    /// <summary>The Excel imports and exports of 008/009 (BLExcelTools), through the host.</summary>
    public class ExcelToolsTests
    {
        /// <summary>
        /// A workbook the run supplies: each row's cells comma-separated; a yyyy-MM-dd cell is a
        /// date, a number not led by 0 a number, any other a text.
        /// </summary>
        static string Book(params string[] rows)
        {
            // Each call makes a fresh workbook with a single sheet, so nothing carries over
            // between tests.
            XSSFWorkbook book = new XSSFWorkbook();
            ISheet sheet = book.CreateSheet("导入");
            // One shared date style serves every date cell; a date written without a date number
            // format reads back in Excel as a bare serial number.
            ICellStyle date = book.CreateCellStyle();
            date.DataFormat = 14;
            // Sheet row r holds rows[r], so the first string is the header and data starts at
            // sheet row 1; a call with only a header gives a sheet with no data rows, which the
            // empty-sheet case relies on.
            for (int r = 0; r < rows.Length; r++)
            {
                // Split keeps empty entries, so a trailing comma still makes a blank cell:
                // "ST1,01,1," yields four cells, the last an empty text cell.
                string[] cells = rows[r].Split(',');
                IRow row = sheet.CreateRow(r);
                for (int c = 0; c < cells.Length; c++)
                {
                    ICell cell = row.CreateCell(c);
                    DateTime d;
                    double n;
                    // Checks run in order: date, then number, else text. "01" is led by 0, so it
                    // stays the text 01 and keeps its zero; "-1" and "6901234567890" become
                    // numbers; an empty string fails both parses and becomes an empty text cell.
                    if (DateTime.TryParseExact(cells[c], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) { cell.SetCellValue(d); cell.CellStyle = date; }
                    else if (!cells[c].StartsWith("0") && double.TryParse(cells[c], NumberStyles.Float, CultureInfo.InvariantCulture, out n)) cell.SetCellValue(n);
                    else cell.SetCellValue(cells[c]);
                }
            }
            // GetTempFileName creates an empty file and returns its name; appending .xlsx gives a
            // different path, which File.Create makes, so the empty file stays behind.
            string file = Path.GetTempFileName() + ".xlsx";
            // The stream is disposed before the path is returned, so the import can open the
            // finished file.
            using (FileStream stream = File.Create(file)) book.Write(stream);
            return file;
        }

        /// <summary>A file the export wrote under the site's UploadFiles\ExcelExport\.</summary>
        static string Exported(string link)
        {
            // TrimEnd drops the trailing separator first; otherwise GetDirectoryName would return
            // the base directory itself. A base of app/bin/ gives app as the site.
            string site = Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/', '\\'));
            // The link is split on backslashes only; with no backslash LastIndexOf gives -1, so
            // the whole link is taken as the name.
            string name = link.Substring(link.LastIndexOf('\\') + 1);
            string mapped = Path.Combine(site, "UploadFiles", "ExcelExport", name);
            // The Path.Combine form is used when that file exists; otherwise the folder is
            // appended as one literal backslashed segment, the same text the returned link
            // carries.
            return File.Exists(mapped) ? mapped : Path.Combine(site, @"UploadFiles\ExcelExport\" + name);
        }

        /// <summary>
        /// First throws when no statement matches, so an expected statement that never ran fails
        /// the test at this call.
        /// </summary>
        static JObject Statement(Reply reply, string sqlPart)
        {
            return reply.Statements.First(s => ((string)s["Sql"]).Contains(sqlPart));
        }

        /// <summary>
        /// Nine rows for the tmp_ table the statement export reads; only the dated entry, the
        /// sixth, carries 发货 and 5 in B and C. The export test expects the first entry at sheet row
        /// 0 and this one at row index 5.
        /// </summary>
        static readonly object Statement9Rows = new[] { "标题", "名称", "日期", "期初", "日期", "2026-12-01", "本期发生额", "期末", "打印" }
            .Select(a => new { A = a, B = a == "2026-12-01" ? "发货" : "", C = a == "2026-12-01" ? "5" : "" }).ToArray();

        [Fact]
        public void MerchantStatementWritesAnXlsxOfTheStatementRows()
        {
            // The tmp_* key is a pattern because the statement table's name differs per run; the
            // test recovers that name by regex further down.
            var rows = new Dictionary { ["b_merchant"] = new[] { new { id = "M1", merchantid = "JM001", s_name = "东门店" } }, ["tmp_*"] = Statement9Rows };
            // export_code=1 with a single merchant is the single-file case: the link names an
            // .xlsx built from the merchant code and name, not a zip.
            Reply reply = Host.Run(rows, "business.exceltools.merchant.statement.add", "export_code=1", "filter_begdate=2026-12-01", "filter_enddate=2026-12-31", "data=[{\"merchant_id\":\"M1\"}]");
            Assert.Null(reply.Error);
            Assert.EndsWith(@"\UploadFiles\ExcelExport\结算方对账单,JM001~东门店.xlsx", (string)reply.Result["Data"]);
            // The merchant lookup must bind the id sent in the data array.
            Assert.Equal("M1", (string)Statement(reply, "FROM b_merchant").SelectToken("Parameters.merchant_id"));
            // The fill of #merch_dj carries the filter end date exactly as sent, with no time part
            // appended.
            JObject fill = Statement(reply, "INTO #merch_dj");
            Assert.Equal("2026-12-31", (string)fill["Parameters"]["filter_enddate"]);
            // Pulls the tmp_…M table named after FROM in the statement that numbers the rows, so
            // the next assertion can require that the fill wrote into that same table.
            string main = System.Text.RegularExpressions.Regex.Match((string)Statement(reply, "SELECT 1 AS xuhao")["Sql"], @"FROM (tmp_\w+M) a").Groups[1].Value;
            Assert.Contains("INTO " + main, (string)fill["Sql"]);
            using (FileStream stream = File.OpenRead(Exported((string)reply.Result["Data"])))
            {
                // Only the first sheet is read; the statement is expected there.
                ISheet sheet = new XSSFWorkbook(stream).GetSheetAt(0);
                Assert.Equal("标题", sheet.GetRow(0).GetCell(0).StringCellValue);
                Assert.Equal("发货", sheet.GetRow(5).GetCell(1).StringCellValue);
                // NPOI column widths are in 1/256ths of a character, so 42 * 256 means column B is
                // 42 characters wide; the merged-region count pins the sheet's merged layout.
                Assert.Equal(15, sheet.NumMergedRegions);
                Assert.Equal(42 * 256, sheet.GetColumnWidth(1));
            }
        }

        [Fact]
        public void MerchantStatementZipsSeveralPartiesAndRefusesAnUnknownLayout()
        {
            var rows = new Dictionary { ["b_merchant"] = new[] { new { id = "M1", merchantid = "JM001", s_name = "东门店" } }, ["tmp_*"] = Statement9Rows };
            // export_code=2 with two merchants must give a zip holding one entry per merchant.
            Reply two = Host.Run(rows, "business.exceltools.merchant.statement.add", "export_code=2", "filter_begdate=2026-12-01", "filter_enddate=2026-12-31", "data=[{\"merchant_id\":\"M1\"},{\"merchant_id\":\"M2\"}]");
            Assert.EndsWith(".zip", (string)two.Result["Data"]);
            using (ZipFile zip = new ZipFile(Exported((string)two.Result["Data"])))
                Assert.Equal(2, zip.Count);
            // The merchant lookups run once per party, in the order the data array lists them.
            Assert.Equal(new[] { "M1", "M2" }, two.Statements.Where(s => ((string)s["Sql"]).Contains("FROM b_merchant")).Select(s => (string)s["Parameters"]["merchant_id"]));

            // An export_code with no layout configured comes back as an error carrying that
            // message.
            Reply five = Host.Run(rows, "business.exceltools.merchant.statement.add", "export_code=5", "data=[{\"merchant_id\":\"M1\"}]");
            Assert.Contains("当前未配置的导出格式！", five.Error);
        }

        [Fact]
        public void DjStatementAnswersTheDepositRowsOfTheMerchant()
        {
            // Rows keyed view_u_certmch become the reply's data; only the first row's A is
            // checked.
            Reply reply = Host.Run(new { view_u_certmch = new[] { new { A = "订金对账单", B = "" } } }, "business.exceltools.dj.statement.add", "filter_merchant=M1", "filter_begdate=2026-12-01", "filter_enddate=2026-12-31");
            Assert.Equal("订金对账单", (string)reply.DataJson[0]["A"]);
            JObject p = (JObject)Statement(reply, "#merch_dj_main")["Parameters"];
            Assert.Equal("M1", (string)p["filter_merchant"]);
            // The request sends no user, so user_id is bound from the run's current user.
            Assert.Equal("U0001", (string)p["user_id"]);
            // The regex needs the sub select to take yfsums and yssums, write #merch_dj_sub, and
            // filter d_type=1 and sure>0 just before ORDER BY; [^#]* keeps a match from running on
            // into another temp table.
            Assert.Matches(@"b\.yfsums,b\.yssums,[^#]*INTO #merch_dj_sub[^#]*a\.d_type=1 AND a\.sure>0\s*ORDER BY", (string)Statement(reply, "INTO #merch_dj_sub")["Sql"]);
        }

        [Fact]
        public void InterfaceExportFootsTheBillOfTheMenusTable()
        {
            // menuid=1021008 selects the retail bill, so the lines come from u_retailsub; spsums
            // 59.7 shows in brackets after the amount in words, as 金额：伍拾玖元柒角【59.7】.
            Reply reply = Host.Run(new { u_retail = new[] { new { id = "B1", comment = "备注1", spsums = 59.7, amount = "伍拾玖元柒角" } } }, "business.exceltools.interface.business.exceltool", "id=B1", "menuid=1021008");
            Assert.Contains("金额：伍拾玖元柒角【59.7】", (string)reply.DataJson["foot"]);
            Assert.Contains("备注：备注1", (string)reply.DataJson["foot"]);
            Assert.Contains("[u_retailsub]", reply.Sql(0));
            Assert.Equal("B1", (string)reply.Parameters(0)["id"]);
        }

        [Fact]
        public void QueryFieldsAreTheColumnsOfTheMenusGrid()
        {
            // Field names come back in grid order; a menu with no grid, id 1, yields an empty list
            // rather than an error.
            Reply color = Host.Run("business.exceltools.onedimen.fields.get", "system_menu_id=1010002");
            Assert.Equal(new[] { "states", "states_text", "colorid", "colorname", "comment", "showorder" }, color.DataJson.Select(f => (string)f["FieldName"]));
            Assert.Empty(Host.Run("business.exceltools.onedimen.fields.get", "system_menu_id=1").DataJson);
        }

        [Fact]
        public void OneDimenBillGetStagesTheSheetAndChecksItsRows()
        {
            // Header plus two rows: 6901234567890 becomes a numeric cell, C002 text and -1 a
            // number. The staged p0 must read 6901234567890 with no decimal part or exponent.
            string file = Book("clothingid,nums", "6901234567890,3", "C002,-1");
            // system.P1002001=true turns on the negative-quantity check; the rerun without it
            // further down must not contain that message.
            Reply reply = Host.Run("business.exceltools.onedimen.bill.get", "menuid=1020101", "fileurl=" + file, "system.P1002001=true");
            string result = reply.Data;
            Assert.Equal("6901234567890", (string)Statement(reply, "INSERT INTO tmp_")["Parameters"]["p0"]);
            // The two ALTER TABLE steps add s_price and comment, in that order, since the sheet
            // has neither column.
            Assert.Equal(new[] { "s_price", "comment" }, reply.Statements.Where(s => ((string)s["Sql"]).Contains("ALTER TABLE")).Select(s => (string)s["Parameters"]["column"]));
            // A blank s_price is filled from the style's price, so rows sent without a price still
            // get one.
            Assert.Contains("UPDATE " + result + " SET s_price=style_s_price WHERE ISNULL(s_price,'')=''", reply.AllSql);
            // ElementAt(1) is the second staged row, C002 with -1; ElementAt throws if fewer than
            // two inserts ran.
            JObject second = reply.Statements.Where(s => ((string)s["Sql"]).StartsWith("INSERT INTO tmp_")).ElementAt(1);
            Assert.Equal("C002", (string)second["Parameters"]["p0"]);
            Assert.Equal("-1", (string)second["Parameters"]["p1"]);
            Assert.Contains("INTO " + result, reply.AllSql);
            // An unknown item number marks the row states=-1 with its message in the answer table
            // instead of failing the import.
            Assert.Contains("UPDATE " + result + " SET states=-1,states_text='货号不存在'", reply.AllSql);
            Assert.Contains("'数量不能为负数'", reply.AllSql);
            Assert.DoesNotContain("'数量不能为负数'", Host.Run("business.exceltools.onedimen.bill.get", "menuid=1020101", "fileurl=" + file).AllSql);

            // A sheet with only a header row is refused with the empty-data error, and COMMIT
            // TRANSACTION must be absent from its SQL.
            Reply empty = Host.Run("business.exceltools.onedimen.bill.get", "menuid=1020101", "fileurl=" + Book("clothingid,nums"));
            Assert.Equal("Excel表数据为空！", empty.Error);
            Assert.DoesNotContain("COMMIT TRANSACTION", empty.AllSql);
        }

        /// <summary>
        /// One staged row as the check step leaves it: prices, discount, serial code T1 and item
        /// C001.
        /// </summary>
        static readonly object[] Checked = { new { style_id = "S1", clothing_id = "K1", nums = 2, j_cost = 10, j_price = 20, x_price = 30, discount = 1, s_price = 25, comment = "c", tmcode = "T1", clothingid = "C001" } };

        /// <summary>
        /// Rows for the add jobs: tmp_ok is the table invalid_temp names, and the u_indentsub row
        /// gives the bill one existing line in box 1.
        /// </summary>
        static readonly object CheckedRows = new { tmp_ok = Checked, u_indentsub = new[] { new { id = "X1", boxid = 1, style_id = "S1", nums = 2 } } };

        [Fact]
        public void OneDimenBillAddRebuildsTheBillAndRecordsItsSerialCodes()
        {
            // id is the bill, so every written line and box carries code B1; invalid_cunt=1 gives
            // the count of staged rows.
            Reply reply = Host.Run(CheckedRows, "business.exceltools.onedimen.bill.add", "menuid=1020101", "invalid_temp=tmp_ok", "id=B1", "invalid_cunt=1", "user.MenuId=1020101");
            Assert.Null(reply.Error);
            JObject line = (JObject)Statement(reply, "INSERT INTO u_indentsub")["Parameters"];
            Assert.Equal("B1", (string)line["code"]);
            Assert.Equal("K1", (string)line["clothing_id"]);
            Assert.Equal(10, (int)line["j_cost"]);
            JObject box = (JObject)Statement(reply, "INSERT INTO u_indentstyle")["Parameters"];
            // The box written to u_indentstyle is expected as L00001 for this bill.
            Assert.Equal("L00001", (string)box["boxid"]);
            Assert.Equal("B1", (string)box["code"]);
            // The run also reads the bill head from dbo.u_indent.
            Assert.Contains("FROM dbo.u_indent a", reply.AllSql);
            Assert.Equal("T1", (string)Statement(reply, "INSERT INTO u_tmlist")["Parameters"]["tmcode"]);
            // The bill's earlier serial codes are deleted by menuid and code, with menuid bound as
            // the integer 1020101, alongside the insert of T1.
            Assert.Equal(1020101, (int)Statement(reply, "DELETE FROM dbo.u_tmlist WHERE menuid=@menuid AND code=@code")["Parameters"]["menuid"]);
        }

        [Fact]
        public void OneDimenBillAddRefusesARepeatedSerialCodeAndADeletedPackingList()
        {
            // u_tmlist already holds T1, so the staged row's serial code repeats.
            var rows = new { tmp_ok = Checked, u_tmlist = new[] { new { tmcode = "T1" } } };
            Reply repeat = Host.Run(rows, "business.exceltools.onedimen.bill.add", "menuid=1020101", "invalid_temp=tmp_ok", "id=B1", "invalid_cunt=1", "issum=true");
            // The repeat is refused, and no u_tmlist delete appears, so the check comes before the
            // old codes are removed.
            Assert.Equal("款式流水码重复！", repeat.Error);
            // The UNION ALL lookup must compare against the bill itself through b.code=@id.
            Assert.Contains("b.code=@id", Statement(reply: repeat, sqlPart: "UNION ALL")["Sql"].ToString());
            Assert.DoesNotContain("DELETE FROM dbo.u_tmlist", repeat.AllSql);

            // With no rows at all and filter_tmbox_input=1, packing list X9 is not found and the
            // job stops with the deleted-list error; the first statement binds id X9.
            Reply box = Host.Run("business.exceltools.onedimen.bill.add", "invalid_temp=tmp_ok", "id=X9", "filter_tmbox_input=1");
            Assert.Equal("装箱单已删除，不允许此操作！", box.Error);
            Assert.Equal("X9", (string)box.Parameters(0)["id"]);
        }

        [Fact]
        public void TwoDimenBillGetMakesARowOfEachSizeCell()
        {
            // sizecount=2 matches the two size headers S and M. Each non-blank size cell becomes
            // one staged row: ST1 and 01 with S=1, ST2 and 02 with M=4; the blank cells make none.
            Reply reply = Host.Run("business.exceltools.twodimen.bill.get", "menuid=1020101", "sizecount=2", "fileurl=" + Book("styleid,colorid,S,M", "ST1,01,1,", "ST2,02,,4"));
            // Each staged insert's parameter values are joined with / in order, so ST1/01/S/1
            // reads style, colour, size, quantity.
            var staged = reply.Statements.Where(s => ((string)s["Sql"]).StartsWith("INSERT INTO tmp_")).Select(s => string.Join("/", ((JObject)s["Parameters"]).Properties().Select(p => (string)p.Value))).ToArray();
            Assert.Equal(new[] { "ST1/01/S/1", "ST2/02/M/4" }, staged);
            // The statement filling the answer table joins on style, colour and size ids together.
            Assert.Contains("b.style_id=s.id AND b.color_id=co.id AND b.size_id=si.id", (string)Statement(reply, "INTO " + reply.Data)["Sql"]);
            Assert.Contains("UPDATE " + reply.Data + " SET states=-1,states_text='没有此款式权限'", reply.AllSql);
        }

        [Fact]
        public void TwoDimenBillAddWritesTheLinesUnderTheBill()
        {
            // menuid=1021002 selects the u_sell bill; the staged nums of 2 must reach the written
            // line.
            Reply reply = Host.Run(CheckedRows, "business.exceltools.twodimen.bill.add", "menuid=1021002", "invalid_temp=tmp_ok", "id=B2");
            JObject line = (JObject)Statement(reply, "INSERT INTO u_sellsub")["Parameters"];
            Assert.Equal("B2", (string)line["code"]);
            Assert.Equal(2, (int)line["nums"]);
            Assert.Equal("B2", (string)Statement(reply, "delete from u_sellstyle")["Parameters"]["main_id"]);
            Assert.Contains("FROM dbo.u_sell a", reply.AllSql);
            // The run's last statement ends with the commit.
            Assert.EndsWith("COMMIT TRANSACTION", reply.Sql(reply.Statements.Length - 1));
        }

        [Fact]
        public void TwoDimenBatchGetStagesEachSizeOfTheSheetAndChecksBothDepots()
        {
            // The date cell must come back as yyyy-MM-dd text in the first staged parameter;
            // sizecount=3 covers S, M and L, and the blank L cell yields no row.
            string file = Book("set_date,setdepotid,getdepotid,styleid,colorid,S,M,L", "2026-12-01,D1,D2,ST1,01,1,2,");
            Reply reply = Host.Run("business.exceltools.twodimen.batch.get", "menuid=1022003", "sizecount=3", "fileurl=" + file);
            Assert.Equal("2026-12-01", (string)Statement(reply, "INSERT INTO tmp_")["Parameters"]["p0"]);
            // The size header names are bound in sheet order.
            JObject sizes = (JObject)Statement(reply, "@size5 AS sizeid")["Parameters"];
            Assert.Equal(new[] { "S", "M", "L" }, sizes.Properties().Select(p => (string)p.Value));
            // menuid=1022003 binds menu_type as move, and both the sending and the receiving depot
            // rights are checked.
            Assert.Equal("move", (string)Statement(reply, "INTO " + reply.Data)["Parameters"]["menu_type"]);
            Assert.Contains("'没有发货店铺权限'", reply.AllSql);
            Assert.Contains("'没有收货店铺权限'", reply.AllSql);
        }

        [Fact]
        public void TwoDimenBatchAddMakesTheRetailBillWithItsCashPayment()
        {
            // One staged retail line of 2 at 50, line totals of 100, payment XJ with byfcalc 1,
            // and 30 already recorded as paid.
            var rows = new Dictionary
            {
                ["tmp_*"] = new[] { new { id = "R1", bill = "B001", depot_id = "D1", style_id = "S1", clothing_id = "K1", nums = 2, s_price = 50 } },
                ["u_retailsub"] = new[] { new { spsums = 100 } },
                ["view_skfs"] = new[] { new { id = "XJ", byfcalc = 1 } },
                ["u_retailskfs"] = new[] { new { sums = 30 } },
            };
            Reply reply = Host.Run(rows, "business.exceltools.twodimen.batch.add", "menuid=1021008", "invalid_temp=tmp_ret");
            Assert.Equal("R1", (string)Statement(reply, "INSERT INTO u_retail (")["Parameters"]["id"]);
            Assert.Equal("R1", (string)Statement(reply, "INSERT INTO u_retailsub")["Parameters"]["code"]);
            JObject cash = (JObject)Statement(reply, "MERGE INTO dbo.u_retailskfs")["Parameters"];
            Assert.Equal("R1", (string)cash["code"]);
            Assert.Equal("XJ", (string)cash["skfs_id"]);
            // 70 is expected: the 100 of line totals less the 30 already recorded.
            Assert.Equal(70m, (decimal)cash["sums"]);
            // The #retail_style select must carry the style's price and style_code for the later
            // steps.
            string main = (string)Statement(reply, "INTO #retail_style")["Sql"];
            Assert.Contains("ISNULL(s.s_price,0) AS style_s_price,c.style_code", main);
            // Nine columns the sheet lacks are added, in exactly this order.
            Assert.Equal(new[] { "bill", "vipuser_id", "comment", "selltype", "salestype", "employe_id", "employeid", "stylecomment", "s_price" }, reply.Statements.Where(s => ((string)s["Sql"]).Contains("ALTER TABLE")).Select(s => (string)s["Parameters"]["column"]));
            // The per-bill summary groups by retail_id, so style_code is kept through MAX.
            Assert.Contains("MAX(style_code) AS style_code", (string)Statement(reply, "WHERE retail_id=@id")["Sql"]);
        }

        [Fact]
        public void ArchivesGetStagesTheSheetByItsHeadersAndRunsTheMenusCheck()
        {
            // Headers name the staged columns: the first CREATE TABLE starts with [颜色编码], and the
            // second statement, the first data insert, binds 红 as p1.
            Reply reply = Host.Run("business.exceltools.archives.get", "menuid=1010002", "fileurl=" + Book("颜色编码,颜色名称,描述,显示次序", "01,红,,1"));
            string staged = System.Text.RegularExpressions.Regex.Match(reply.Sql(0), @"CREATE TABLE (tmp_\w+)\(\[颜色编码\]").Groups[1].Value;
            Assert.Equal("红", (string)reply.Parameters(1)["p1"]);
            // The duplicate-code check reads the staged table and writes into the answer table.
            string check = (string)Statement(reply, "'颜色编码重复'")["Sql"];
            Assert.Contains("FROM " + staged, check);
            Assert.Contains("INTO " + reply.Data, check);

            // For menu 1010006 the third statement creates four NVARCHAR(500) columns under mapped
            // names, though the sheet has two headers.
            Reply style = Host.Run("business.exceltools.archives.get", "menuid=1010006", "fileurl=" + Book("款式编码,款式名称", "ST1,衬衫"));
            Assert.Matches(@"^CREATE TABLE tmp_\w+\(\[styleid\] NVARCHAR\(500\),\[look_name\] NVARCHAR\(500\),\[name\] NVARCHAR\(500\),\[code\] NVARCHAR\(500\)\)$", style.Sql(2));

            // In the VIP check, blank and 0 card numbers are left out of the duplicate test, and a
            // referrer is checked only when its code is given.
            Reply vip = Host.Run("business.exceltools.archives.get", "menuid=1090003", "field_iscover=1", "fileurl=" + Book("姓名,VIP卡号", "张三,13800000000"));
            Assert.Contains("WHERE ISNULL(CAST(a.VIP卡号 AS NVARCHAR(MAX)),'') NOT IN ('','0')", (string)Statement(vip, "'卡号重复'")["Sql"]);
            Assert.Contains("'推荐人不存在' WHERE ISNULL(isexpvip,'')='' and ISNULL(expvip_code,'')!=''", (string)Statement(vip, "'卡号重复'")["Sql"]);

            // The packing import unpivots every column but box, style and colour, turning each
            // size column into rows.
            Reply box = Host.Run("business.exceltools.archives.get", "menuid=1023016", "flag=2", "code=C1", "fileurl=" + Book("箱号,款式编码,颜色编码,S,M", "1,ST1,01,2,3"));
            Assert.Contains("Name NOT IN('箱号','款式编码','颜色编码')", (string)Statement(box, "unpivot")["Sql"]);

            // 5 is a numeric cell read back as 5; the pay_scale check counts the digits before a
            // decimal point, using the whole length when there is none.
            Reply presale = Host.Run("business.exceltools.archives.get", "menuid=1021032", "fileurl=" + Book("款式编号,颜色编号,尺码编号,数量,支付比例", "ST1,01,S,2,5"));
            Assert.Equal("5", (string)presale.Parameters(1)["p4"]);
            Assert.Contains("CHARINDEX('.', pay_scale) = 0 THEN LEN(pay_scale)+1 ELSE", (string)Statement(presale, "'支付比例必须为数值")["Sql"]);
        }

        [Fact]
        public void PluginImportChecksByDepotAndAddsTheTargets()
        {
            // bytype=2 imports by depot: the first data insert binds the depot as p0, then the
            // depot rights and existence checks follow.
            Reply get = Host.Run("business.exceltools.plugin.get", "menuid=1010036", "bytype=2", "fileurl=" + Book("店铺,类型,1月", "D1,A,100"));
            Assert.Equal("D1", (string)get.Parameters(1)["p0"]);
            Assert.Contains("'没有此店铺权限'", get.AllSql);
            Assert.Contains("into " + get.Data, (string)Statement(get, "'店铺编码不存在'")["Sql"]);

            // Without an id the add is refused.
            Assert.Equal("单据编号不能为空！", Host.Run("business.exceltools.plugin.add", "menuid=1010036", "bytype=2", "invalid_temp=tmp_t").Error);
            // bytype=1 binds the single depot_id sent with the request.
            Reply add = Host.Run("business.exceltools.plugin.add", "menuid=1010036", "bytype=1", "invalid_temp=tmp_t", "id=T1", "depot_id=D1");
            Assert.Equal("D1", (string)Statement(add, "u_targetsetsub")["Parameters"]["depot_id"]);
            // bytype=2 instead joins staged rows to depots by depotid and skips rows marked
            // states=-1; the regex needs that WHERE at the very end of the insert.
            Reply byDepot = Host.Run("business.exceltools.plugin.add", "menuid=1010036", "bytype=2", "invalid_temp=tmp_t", "id=T1");
            Assert.Matches(@"ON a\.depotid=b\.depotid\s+WHERE a\.states!=-1\s*$", (string)Statement(byDepot, "INSERT INTO dbo.u_targetsetsub")["Sql"]);
        }

        [Fact]
        public void PowerImportChecksTheMerchantsOfTheSheet()
        {
            // dtype picks the merchant check; the sheet's merchant code is bound in the first data
            // insert, and then missing or unpermitted merchants are marked.
            Reply reply = Host.Run("business.exceltools.power.select.add", "business_type=dpt", "dtype=按结算方", "fileurl=" + Book("结算方", "JM001"));
            Assert.Equal("JM001", (string)reply.Parameters(1)["p0"]);
            Assert.Contains("UPDATE " + reply.Data + " SET states=-1,states_text='结算方不存在'", reply.AllSql);
            Assert.Contains("'没有此结算方权限'", reply.AllSql);
        }

        /// <summary>Rows for the database stand-in, by table.</summary>
        class Dictionary : System.Collections.Generic.Dictionary<string, object> { }
    }
}
