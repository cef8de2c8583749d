using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using ICSharpCode.SharpZipLib.Zip;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace RENVAREX.ExcelTools.BusinessLogic
{
    /// <summary>
    /// 公共Excel处理: reads the uploaded workbook into temp tables, checks the staged rows
    /// (states 0 可导入, -1 with states_text telling why not), hands the checked rows to the bill
    /// imports, and writes the statement exports.
    /// </summary>
    public class PublicExcelHandler
    {
        #region Excel读写

        /// <summary>
        /// One sheet as a table of text. With header the first row names the columns; without
        /// it the columns are F1, F2, … and the first row is data, as the staging SQL reads them.
        /// Rows with no text at all are skipped.
        /// </summary>
        static DataTable ReadSheet(string file, string sheetName, bool header)
        {
            IWorkbook book;
            using (FileStream stream = File.OpenRead(file)) book = WorkbookFactory.Create(stream);
            ISheet sheet = string.IsNullOrEmpty(sheetName) ? null : book.GetSheet(sheetName.Trim('\'').TrimEnd('$'));
            if (sheet == null) sheet = book.GetSheetAt(0);
            DataFormatter format = new DataFormatter();
            IFormulaEvaluator evaluator = book.GetCreationHelper().CreateFormulaEvaluator();
            List<string[]> rows = new List<string[]>();
            for (int r = sheet.FirstRowNum; r <= sheet.LastRowNum; r++)
            {
                IRow row = sheet.GetRow(r);
                if (row == null || row.LastCellNum <= 0) continue;
                string[] cells = new string[row.LastCellNum];
                for (int c = 0; c < cells.Length; c++)
                {
                    ICell cell = row.GetCell(c);
                    cells[c] = cell == null ? "" : CellText(cell, format, evaluator).Trim();
                }
                if (cells.Any(s => s != "")) rows.Add(cells);
            }
            DataTable table = new DataTable(sheet.SheetName);
            int width = rows.Count == 0 ? 0 : rows.Max(r => r.Length);
            for (int c = 0; c < width; c++)
            {
                string name = header && rows.Count > 0 && c < rows[0].Length && rows[0][c] != "" ? rows[0][c] : "F" + (c + 1);
                table.Columns.Add(table.Columns.Contains(name) ? name + "_" + (c + 1) : name, typeof(string));
            }
            foreach (string[] cells in rows.Skip(header ? 1 : 0))
            {
                DataRow dr = table.NewRow();
                for (int c = 0; c < cells.Length; c++) dr[c] = cells[c];
                table.Rows.Add(dr);
            }
            return table;
        }

        /// <summary>
        /// A cell's text: a number (or a formula's number) as its plain invariant number, so a
        /// 13-digit barcode stays its 13 digits, a date as yyyy-MM-dd, anything else as shown.
        /// </summary>
        static string CellText(ICell cell, DataFormatter format, IFormulaEvaluator evaluator)
        {
            CellType type = cell.CellType == CellType.Formula ? evaluator.EvaluateFormulaCell(cell) : cell.CellType;
            if (type != CellType.Numeric) return cell.CellType == CellType.Formula ? format.FormatCellValue(cell, evaluator) : format.FormatCellValue(cell);
            return DateUtil.IsCellDateFormatted(cell) ? cell.DateCellValue.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : cell.NumericCellValue.ToString("0.###############", CultureInfo.InvariantCulture);
        }

        static DbArray ToDbArray(DataTable table)
        {
            DbArray rows = new DbArray();
            foreach (DataRow dr in table.Rows)
            {
                DbObject row = new DbObject();
                foreach (DataColumn col in table.Columns) row[col.ColumnName] = dr[col];
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>
        /// Creates table on the connection given (the temp database's, whose connection the
        /// callers name in dbName) with one text column per field and writes every row into it,
        /// each value as a parameter.
        /// </summary>
        static void WriteTemp(DbFactory db, string table, IList<string> columns, IEnumerable<IDictionary<string, object>> rows)
        {
            db.Execute("CREATE TABLE " + table + "(" + string.Join(",", columns.Select(c => "[" + c.Replace("]", "]]") + "] NVARCHAR(500)")) + ")", null);
            string sql = "INSERT INTO " + table + "(" + string.Join(",", columns.Select(c => "[" + c.Replace("]", "]]") + "]")) + ") VALUES("
                + string.Join(",", columns.Select((c, i) => "@p" + i)) + ")";
            foreach (var row in rows)
            {
                Dictionary<string, object> values = new Dictionary<string, object>();
                for (int i = 0; i < columns.Count; i++)
                {
                    object value;
                    values["p" + i] = row.TryGetValue(columns[i], out value) && value != null && value != DBNull.Value ? Convert.ToString(value) : null;
                }
                db.Execute(sql, values);
            }
        }

        static DataTable Transfer(DbFactory db, string file, string sheetName, string dbName, string table, bool header)
        {
            DataTable data = ReadSheet(file, sheetName, header);
            WriteTemp(db, table, data.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList(),
                ToDbArray(data).Cast<IDictionary<string, object>>());
            return data;
        }

        /// <summary>
        /// 二维批量(按尺码组): the whole sheet, header rows included, as F1…Fn into the temp
        /// database; the first groups rows are the size groups' size rows.
        /// </summary>
        public void TransferDataRaise(string file, string sheetName, int groups, int sizecount, string dbName, string table)
        {
            using (DbTemp db = new DbTemp()) Transfer(db, file, sheetName, dbName, table, false);
        }

        /// <summary>
        /// 二维/一维批量: the sheet with its header row into the temp database. The columns from
        /// sizeStart on (sizecount of them) are sizes, headed by the size code; the table returned
        /// carries that start for the summaries.
        /// </summary>
        public DataTable TransferData(string file, string sheetName, int sizecount, string dbName, string table, int sizeStart, string isUse)
        {
            using (DbTemp db = new DbTemp())
            {
                DataTable data = Transfer(db, file, sheetName, dbName, table, true);
                data.ExtendedProperties["size_start"] = sizeStart;
                data.ExtendedProperties["size_count"] = sizecount;
                return data;
            }
        }

        /// <summary>The rows of the uploaded sheet (header row excluded).</summary>
        public DataTable GetExcelInfo(DbBase db, string file, int sizecount, string table)
        {
            return ReadSheet(file, null, true);
        }

        /// <summary>
        /// 基础档案: the sheet by its header names into the temp database; for the styles (1010006)
        /// also the empty table temp that their attribute entries are copied into.
        /// </summary>
        public void TransferDataArchives(DbTemp db, string file, string sheetName, string dbName, string table, int menuid, string temp)
        {
            Transfer(db, file, sheetName, dbName, table, true);
            if (menuid == 1010006) WriteTemp(db, temp, new[] { "styleid", "look_name", "name", "code" }, new IDictionary<string, object>[0]);
        }

        /// <summary>插件导入: the data rows below the header as F1…Fn.</summary>
        public void TransferDataPlugin(DbTemp db, string file, string sheetName, string dbName, string table, int menuid, string temp)
        {
            TransferNoHeader(db, file, sheetName, dbName, table);
        }

        /// <summary>权限导入: the data rows below the header as F1…Fn.</summary>
        public void TransferDataPower(DbTemp db, string file, string sheetName, string dbName, string table)
        {
            TransferNoHeader(db, file, sheetName, dbName, table);
        }

        static void TransferNoHeader(DbFactory db, string file, string sheetName, string dbName, string table)
        {
            DataTable data = ReadSheet(file, sheetName, false);
            if (data.Rows.Count > 0) data.Rows.RemoveAt(0);
            WriteTemp(db, table, data.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList(), ToDbArray(data).Cast<IDictionary<string, object>>());
        }

        /// <summary>一维按单: one row per sheet row, keyed by the header names.</summary>
        public DbArray GetDataTableOneDiMen(string file)
        {
            return ToDbArray(ReadSheet(file, null, true));
        }

        /// <summary>TM、箱号一维: one row per sheet row, keyed by the header names.</summary>
        public DbArray GetDataTableTmBoxOneDiMen(string file)
        {
            return ToDbArray(ReadSheet(file, null, true));
        }

        /// <summary>
        /// 二维按单: the last sizecount columns are sizes headed by the size code; each filled
        /// size cell becomes one row with the fixed columns, sizeid and nums.
        /// </summary>
        public DbArray GetDataTableTwoDiMen(int sizecount, string file)
        {
            DataTable data = ReadSheet(file, null, true);
            int fixedCount = Math.Max(0, data.Columns.Count - sizecount);
            DbArray rows = new DbArray();
            foreach (DataRow dr in data.Rows)
                for (int c = fixedCount; c < data.Columns.Count; c++)
                {
                    if (Convert.ToString(dr[c]) == "") continue;
                    DbObject row = new DbObject();
                    for (int f = 0; f < fixedCount; f++) row[data.Columns[f].ColumnName] = dr[f];
                    row["sizeid"] = data.Columns[c].ColumnName;
                    row["nums"] = dr[c];
                    rows.Add(row);
                }
            return rows;
        }

        /// <summary>The rows read from the sheet into a temp table of their own.</summary>
        public void DataTempByBill(DbBase db, DbArray rows, string table)
        {
            WriteTemp(db, table, rows.SelectMany(r => r.Keys).Distinct(StringComparer.OrdinalIgnoreCase).ToList(), rows);
        }

        /// <summary>The TM/box rows read from the sheet into a temp table of their own.</summary>
        public void DataTempByTmBox(DbBase db, DbArray rows, string table)
        {
            DataTempByBill(db, rows, table);
        }

        #endregion

        #region 二维批量(尺码组)

        public void AddTempSizeRaise(DbBase db, string sql)
        {
            db.Execute(sql, null);
        }

        public DataTable GetExcelSizeRaise(DbBase db, string table)
        {
            return db.QueryTable("SELECT sizegroup,groups,sizeid FROM " + table + " ORDER BY sizegroup,groups,sizeid", null);
        }

        public DataTable GetExcelMainRaise(DbBase db, string table)
        {
            return db.QueryTable("SELECT * FROM " + table, null);
        }

        /// <summary>
        /// The rows below the groups size rows, numbered, with their size quantities as
        /// nums1…numsN. firstFields names the fixed columns F1… of the layout.
        /// </summary>
        static void TakeTempMain(DbBase db, string excel, string table, int groups, int sizecount, string[] firstFields)
        {
            StringBuilder sql = new StringBuilder("WITH sub AS (SELECT ROW_NUMBER() OVER(ORDER BY (SELECT 0)) AS xuhao,* FROM " + excel + @" a)
SELECT xuhao");
            for (int i = 0; i < firstFields.Length; i++) sql.Append(",F" + (i + 1) + " AS " + firstFields[i]);
            for (int i = 0; i < sizecount; i++) sql.Append(",F" + (firstFields.Length + 1 + i) + " AS nums" + (i + 1));
            sql.Append("\nINTO " + table + "\nFROM sub WHERE xuhao > @groups");
            db.Execute(sql.ToString(), new { groups });
        }

        public void TakeTempMainByRetailRaise(DbBase db, string excel, string table, int groups, int sizecount)
        {
            TakeTempMain(db, excel, table, groups, sizecount, new[] { "set_date", "depotid", "styleid", "colorid", "sizegroup" });
        }

        public void TakeTempMainMSellRaise(DbBase db, string excel, string table, int groups, int sizecount)
        {
            TakeTempMain(db, excel, table, groups, sizecount, new[] { "set_date", "setdepotid", "getdepotid", "styleid", "colorid", "sizegroup" });
        }

        public void TakeTempMainOtherRaise(DbBase db, string excel, string table, int groups, int sizecount)
        {
            TakeTempMain(db, excel, table, groups, sizecount, new[] { "set_date", "setdepotid", "getdepotid", "styleid", "colorid", "sizegroup" });
        }

        /// <summary>
        /// One row per filled size: the sizeN column of a row takes its size code from the size
        /// rows of the row's size group.
        /// </summary>
        static void SummaryRaise(DbBase db, string columns, string sizeTable, string table, int sizecount, string fields)
        {
            StringBuilder sql = new StringBuilder();
            for (int i = 1; i <= sizecount; i++)
            {
                if (i > 1) sql.Append("\nUNION ALL\n");
                sql.Append("SELECT " + fields + ",b.sizeid,a.nums" + i + " AS nums FROM " + table + " a INNER JOIN " + sizeTable
                    + " b ON b.sizegroup=a.sizegroup AND b.groups='sizeid" + i + "' WHERE ISNULL(a.nums" + i + ",'')<>''");
            }
            db.Execute("SELECT * INTO " + columns + " FROM (\n" + sql + "\n) AS a", null);
        }

        public void SummaryTempByRetailRaise(DbBase db, string columns, string sizeTable, string table, int sizecount)
        {
            SummaryRaise(db, columns, sizeTable, table, sizecount, "a.set_date,a.depotid,a.styleid,a.colorid");
        }

        public void SummaryTempByMsellRaise(DbBase db, string columns, string sizeTable, string table, int sizecount)
        {
            SummaryRaise(db, columns, sizeTable, table, sizecount, "a.set_date,a.setdepotid,a.getdepotid,a.styleid,a.colorid");
        }

        public void SummaryTempByOtherRaise(DbBase db, string columns, string sizeTable, string table, int sizecount)
        {
            SummaryRaise(db, columns, sizeTable, table, sizecount, "a.set_date,a.setdepotid,a.getdepotid,a.styleid,a.colorid");
        }

        #endregion

        #region 二维批量(表头尺码)

        /// <summary>
        /// One row per filled size cell of the staged sheet: the columns before the sizes, the
        /// size code from the column's header, and the cell as nums.
        /// </summary>
        static void SummaryBySize(DbBase db, DataTable file, string excel, string columns)
        {
            int start = file.ExtendedProperties["size_start"] is int s ? s : 0;
            int count = file.ExtendedProperties["size_count"] is int n ? n : file.Columns.Count - start;
            string fields = string.Join(",", file.Columns.Cast<DataColumn>().Take(start).Select(c => "a.[" + c.ColumnName + "]"));
            List<string> parts = new List<string>();
            for (int i = start; i < Math.Min(file.Columns.Count, start + count); i++)
            {
                string size = file.Columns[i].ColumnName;
                parts.Add("SELECT " + (fields == "" ? "" : fields + ",") + "@size" + i + " AS sizeid,a.[" + size + "] AS nums FROM " + excel + " a WHERE ISNULL(a.[" + size + "],'')<>''");
            }
            Dictionary<string, object> values = new Dictionary<string, object>();
            for (int i = start; i < Math.Min(file.Columns.Count, start + count); i++) values["size" + i] = file.Columns[i].ColumnName;
            db.Execute("SELECT * INTO " + columns + " FROM (\n" + string.Join("\nUNION ALL\n", parts) + "\n) AS a", values);
        }

        public void SummaryTempByRetail(DbBase db, DataTable file, string excel, string columns) { SummaryBySize(db, file, excel, columns); }

        public void SummaryTempByProduct(DbBase db, DataTable file, string excel, string columns) { SummaryBySize(db, file, excel, columns); }

        public void SummaryTempByMsell(DbBase db, DataTable file, string excel, string columns) { SummaryBySize(db, file, excel, columns); }

        public void SummaryTempByOther(DbBase db, DataTable file, string excel, string columns) { SummaryBySize(db, file, excel, columns); }

        /// <summary>一维零售统计表: the staged rows as they are, one per clothing.</summary>
        public void SummaryTempByOneDimenRetail(DbBase db, string excel, string columns)
        {
            db.Execute("SELECT a.* INTO " + columns + " FROM " + excel + " a", null);
        }

        #endregion

        #region 数据校验

        const string Invalid = "UPDATE {0} SET states=-1,states_text={1} WHERE states=0 AND ";

        static void Mark(DbFactory db, string table, string text, string where, object param = null)
        {
            db.Execute(string.Format(Invalid, table, "'" + text + "'") + where, param);
        }

        /// <summary>
        /// 批量校验: stages fileColumns into billTable with the clothing each row names (style,
        /// colour and size codes, or clothingid), then marks rows whose clothing is unknown or
        /// whose quantity is no number. col also checks each size against its style's sizes; row
        /// keeps a single-store user to rows of the user's own depot.
        /// </summary>
        public void CheckBatchDataValidPublic(DbBase db, string billTable, string columns, bool col, string menuType, bool row, CloudParamEntity p)
        {
            string join = menuType == "one_retail"
                ? "LEFT JOIN dbo.b_clothing c ON c.clothingid=a.clothingid"
                : @"LEFT JOIN dbo.b_style s ON s.styleid=a.styleid
LEFT JOIN dbo.b_color co ON co.colorid=a.colorid
LEFT JOIN dbo.b_size si ON si.sizeid=a.sizeid
LEFT JOIN dbo.b_clothing c ON c.style_id=s.id AND c.color_id=co.id AND c.size_id=si.id";
            db.Execute(@"SELECT CAST(0 AS INT) AS states,CAST('可导入' AS VARCHAR(200)) AS states_text,@menu_type AS menu_type,a.*,
c.id AS clothing_id,c.style_id,c.color_id,c.size_id
INTO " + billTable + @"
FROM " + columns + @" a
" + join, new { menu_type = menuType });
            Mark(db, billTable, "商品不存在", "clothing_id IS NULL");
            Mark(db, billTable, "数量必须是整数", "(ISNUMERIC(nums)=0 OR CHARINDEX('.',nums)>0)");
            if (col) Mark(db, billTable, "尺码不属于款式尺码组", "NOT EXISTS(SELECT 1 FROM dbo.b_stylesize z WHERE z.style_id=" + billTable + ".style_id AND z.size_id=" + billTable + ".size_id)");
            if (row)
            {
                string depot = menuType == "retail" || menuType == "one_retail" || menuType == "inventory" ? "depotid" : "setdepotid";
                Mark(db, billTable, "只能导入当前店铺的数据", "NOT EXISTS(SELECT 1 FROM dbo.b_depot d WHERE d.depotid=" + billTable + "." + depot + " AND d.id=@depot_id)", new { depot_id = p.Depot_Id });
            }
        }

        /// <summary>
        /// 按单校验: stages the sheet rows into result with the clothing their clothingid names
        /// (二维: their style, colour and size codes) and its style prices (a price in the sheet
        /// wins; s_price and comment are added when the sheet has none), then marks unknown
        /// clothing, a quantity that is no number, and, with invalidCount, a tmcode given twice.
        /// </summary>
        public void CheckDataValidByBill(DbBase db, string result, string source, int invalidCount, int menuid, string billTable, CloudParamEntity p, string kind)
        {
            foreach (string column in new[] { "s_price", "comment" })
                db.Execute("IF COL_LENGTH(@source,@column) IS NULL ALTER TABLE " + source + " ADD " + column + " NVARCHAR(500)", new { source, column });
            string join = kind == "二维"
                ? @"LEFT JOIN dbo.b_style s ON s.styleid=a.styleid
LEFT JOIN dbo.b_color co ON co.colorid=a.colorid
LEFT JOIN dbo.b_size si ON si.sizeid=a.sizeid
LEFT JOIN dbo.b_clothing b ON b.style_id=s.id AND b.color_id=co.id AND b.size_id=si.id"
                : "LEFT JOIN dbo.b_clothing b ON b.clothingid=a.clothingid";
            db.Execute(@"SELECT CAST(0 AS INT) AS states,CAST('可导入' AS VARCHAR(200)) AS states_text,a.*,
b.id AS clothing_id,b.style_id,c.j_cost,c.j_price,c.x_price,c.s_price AS style_s_price,CAST(1 AS DECIMAL(18,4)) AS discount
INTO " + result + @"
FROM " + source + @" a
" + join + @"
LEFT JOIN dbo.b_style c ON c.id=b.style_id", null);
            db.Execute("UPDATE " + result + " SET s_price=style_s_price WHERE ISNULL(s_price,'')=''", null);
            Mark(db, result, "货号不存在", "clothing_id IS NULL");
            Mark(db, result, "数量必须是整数", "(ISNUMERIC(nums)=0 OR CHARINDEX('.',nums)>0)");
            if (invalidCount > 0)
                Mark(db, result, "流水码重复", "tmcode IN (SELECT tmcode FROM " + result + " GROUP BY tmcode HAVING COUNT(1)>1)");
        }

        /// <summary>TM、箱号校验: the clothing of each barcode, then unknown barcodes and quantities.</summary>
        public void CheckDataValidByTmBox(DbBase db, string result, string source, int invalidCount, CloudParamEntity p)
        {
            db.Execute(@"SELECT CAST(0 AS INT) AS states,CAST('可导入' AS VARCHAR(200)) AS states_text,a.*,
b.id AS clothing_id,b.clothingid,b.style_id
INTO " + result + @"
FROM " + source + @" a
LEFT JOIN dbo.b_clothing b ON b.tm=a.tmcode", null);
            Mark(db, result, "条码不存在", "clothing_id IS NULL");
            Mark(db, result, "数量必须是整数", "(ISNUMERIC(nums)=0 OR CHARINDEX('.',nums)>0)");
        }

        /// <summary>负数校验: a quantity below zero is not allowed when the menu's parameter says so.</summary>
        public void CheckNumsNegative(DbBase db, string table, CloudParamEntity p)
        {
            Mark(db, table, "数量不能为负数", "ISNUMERIC(nums)=1 AND CAST(nums AS DECIMAL(18,4))<0");
        }

        static void Power(DbFactory db, string table, string text, string exists)
        {
            Mark(db, table, text, "NOT EXISTS(" + exists + ")");
        }

        public void CheckPowerByStyle(DbBase db, string table, CloudParamEntity p)
        {
            Power(db, table, "没有此款式权限", p.GetStyle(1, table + ".style_id"));
        }

        public void CheckPowerByDepot(DbBase db, string table, CloudParamEntity p)
        {
            Power(db, table, "没有此店铺权限", p.GetDepot(1, "(SELECT d.id FROM dbo.b_depot d WHERE d.depotid=" + table + ".depotid)"));
        }

        public void CheckPowerByMerchant(DbBase db, string table, CloudParamEntity p)
        {
            Power(db, table, "没有此结算方权限", p.GetMerchant(1, "(SELECT m.id FROM dbo.b_merchant m WHERE m.merchantid=" + table + ".merchantid)"));
        }

        public void CheckPowerBySupplier(DbBase db, string table, CloudParamEntity p)
        {
            Power(db, table, "没有此供应商权限", p.GetSupplier(1, "(SELECT s.id FROM dbo.b_supplier s WHERE s.supplierid=" + table + ".supplierid)"));
        }

        /// <summary>零售/库存类: the depot of each row and its styles.</summary>
        public void CheckPowerTwoDiMenByBatchByRetail(DbBase db, string table, CloudParamEntity p)
        {
            CheckPowerByDepot(db, table, p);
            CheckPowerByStyle(db, table, p);
        }

        /// <summary>生产类: the styles only.</summary>
        public void CheckPowerTwoDiMenByBatchByProduce(DbBase db, string table, CloudParamEntity p)
        {
            CheckPowerByStyle(db, table, p);
        }

        /// <summary>出库委托: the sending depot and the styles.</summary>
        public void CheckPowerTwoDiMenByBatchByOutIndent(DbBase db, string table, CloudParamEntity p)
        {
            Power(db, table, "没有发货店铺权限", p.GetSetdpt(1, "(SELECT d.id FROM dbo.b_depot d WHERE d.depotid=" + table + ".setdepotid)"));
            CheckPowerByStyle(db, table, p);
        }

        /// <summary>其他: both depots and the styles.</summary>
        public void CheckPowerTwoDiMenByBatchByOther(DbBase db, string table, CloudParamEntity p)
        {
            Power(db, table, "没有发货店铺权限", p.GetSetdpt(1, "(SELECT d.id FROM dbo.b_depot d WHERE d.depotid=" + table + ".setdepotid)"));
            Power(db, table, "没有收货店铺权限", p.GetGetdpt(1, "(SELECT d.id FROM dbo.b_depot d WHERE d.depotid=" + table + ".getdepotid)"));
            CheckPowerByStyle(db, table, p);
        }

        /// <summary>首选仓库: the receiving depot must be the signed-in depot's preferred warehouse.</summary>
        public void CheckDepotParamPower(DbBase db, string table, CloudParamEntity p)
        {
            Mark(db, table, "收货仓库不是首选仓库", "NOT EXISTS(SELECT 1 FROM dbo.b_depot d WHERE d.depotid=" + table + ".getdepotid AND d.id=(SELECT TOP 1 e.depot_id FROM dbo.b_depot e WHERE e.id=@depot_id))", new { depot_id = p.Depot_Id });
        }

        /// <summary>按结算方授权: the merchant each row names (F1), unknown ones marked.</summary>
        public void InsertPowerDataValid(DbBase db, string result, string source, CloudParamEntity p)
        {
            db.Execute(@"SELECT CAST(0 AS INT) AS states,CAST('可导入' AS VARCHAR(200)) AS states_text,a.F1 AS merchantid,b.id AS merchant_id,b.s_name
INTO " + result + @"
FROM " + source + @" a
LEFT JOIN dbo.b_merchant b ON b.merchantid=a.F1", null);
            Mark(db, result, "结算方不存在", "merchant_id IS NULL");
            CheckPowerByMerchant(db, result, p);
        }

        #endregion

        #region 批量生成单据

        /// <summary>The rows that passed the checks (合格) into temp_main, for the bill procedures.</summary>
        static void Qualified(DbBase db, string invalid, string main, int menuid)
        {
            db.Execute("SELECT @menuid AS menuid,a.* INTO " + main + " FROM " + invalid + " a WHERE a.states=0", new { menuid });
        }

        public void GetBatchTempByProduct(DbBase db, string invalid, string main, int menuid) { Qualified(db, invalid, main, menuid); }

        public void GetBatchTempByOther(DbBase db, string invalid, string main, int menuid) { Qualified(db, invalid, main, menuid); }

        public void GetBatchTempByInventory(DbBase db, string invalid, string main) { Qualified(db, invalid, main, 0); }

        /// <summary>
        /// 零售: the qualified rows with one new bill id per depot and date, one style_code per
        /// bill and style, and the clothing's prices (a price in the sheet wins); the columns the
        /// retail reads take are added when the sheet has none.
        /// </summary>
        static void RetailBatch(DbBase db, string invalid, string main)
        {
            db.Execute(@"SELECT a.depotid,a.set_date,CAST(NEWID() AS VARCHAR(36)) AS id
INTO #retail_bill
FROM (SELECT DISTINCT depotid,set_date FROM " + invalid + @" WHERE states=0) a;
SELECT a.depotid,a.set_date,a.style_id,CAST(NEWID() AS VARCHAR(36)) AS style_code
INTO #retail_style
FROM (SELECT DISTINCT depotid,set_date,style_id FROM " + invalid + @" WHERE states=0) a;
SELECT b.id AS retail_id,d.id AS depot_id,a.*,s.j_cost,s.j_price,s.x_price,ISNULL(s.s_price,0) AS style_s_price,c.style_code
INTO " + main + @"
FROM " + invalid + @" a
INNER JOIN #retail_bill b ON b.depotid=a.depotid AND b.set_date=a.set_date
INNER JOIN #retail_style c ON c.depotid=a.depotid AND c.set_date=a.set_date AND c.style_id=a.style_id
LEFT JOIN dbo.b_depot d ON d.depotid=a.depotid
LEFT JOIN dbo.b_style s ON s.id=a.style_id
WHERE a.states=0", null);
            foreach (string column in new[] { "bill", "vipuser_id", "comment", "selltype", "salestype", "employe_id", "employeid", "stylecomment", "s_price" })
                db.Execute("IF COL_LENGTH(@main,@column) IS NULL ALTER TABLE " + main + " ADD " + column + " NVARCHAR(500)", new { main, column });
        }

        public void GetBatchTempByOneDimenRetail(DbBase db, string invalid, string main) { RetailBatch(db, invalid, main); }

        public void GetBatchTempByRetail(DbBase db, string invalid, string main) { RetailBatch(db, invalid, main); }

        const string RetailBills = @"SELECT retail_id AS id,MAX(bill) AS bill,MAX(depot_id) AS depot_id,MAX(set_date) AS set_date,MAX(vipuser_id) AS vipuser_id,
MAX(comment) AS comment,MAX(selltype) AS selltype,MAX(salestype) AS salestype
FROM {0} GROUP BY retail_id";

        const string RetailLines = @"SELECT style_id,MAX(style_code) AS style_code,clothing_id,SUM(CAST(nums AS INT)) AS nums,MAX(j_cost) AS j_cost,MAX(j_price) AS j_price,
MAX(x_price) AS x_price,1 AS discount,MAX(COALESCE(NULLIF(s_price,''),style_s_price)) AS s_price,MAX(employe_id) AS employe_id,MAX(stylecomment) AS style_comment
FROM {0} WHERE retail_id=@id GROUP BY style_id,clothing_id";

        public DbArray GetByOneDimenRetail(DbBase db, string main) { return db.Query(string.Format(RetailBills, main), null); }

        public DbArray GetRetail(DbBase db, string main) { return db.Query(string.Format(RetailBills, main), null); }

        public DbArray GetByOneDimenRetailSub(DbBase db, string main, string id) { return db.Query(string.Format(RetailLines, main), new { id }); }

        public DbArray GetRetailSub(DbBase db, string main, string id) { return db.Query(string.Format(RetailLines, main), new { id }); }

        /// <summary>The sales staff a retail bill names, each once.</summary>
        public DbArray GetRetailEmploye(DbBase db, string main, string id)
        {
            return db.Query("SELECT DISTINCT b.id FROM " + main + " a INNER JOIN dbo.b_employe b ON b.employeid=a.employeid WHERE a.retail_id=@id", new { id });
        }

        /// <summary>过滤标记: drops the rows of styles marked not for distribution (搭配款).</summary>
        public void AddDpStyle(DbBase db, string main)
        {
            db.Execute("DELETE a FROM " + main + " a INNER JOIN dbo.b_style b ON b.id=a.style_id WHERE ISNULL(b.bydp,0)=1", null);
        }

        #endregion

        #region 按单生成单据

        const string BillLines = "style_id,clothing_id,nums,j_cost,j_price,x_price,discount,s_price,comment";

        /// <summary>The checked rows (states 0) of the table, one per line.</summary>
        public DbArray GetDataByBill(DbBase db, string table)
        {
            return db.Query("SELECT " + BillLines + " FROM " + table + " WHERE states=0", null);
        }

        /// <summary>
        /// 汇总录入: the checked rows added to the lines the bill already has (bill_table + "sub",
        /// by code), one row per clothing with the quantities summed.
        /// </summary>
        public DbArray GetDataByBillGrandAdd(DbBase db, string table, string billTable, string id)
        {
            return db.Query(@"SELECT a.style_id,a.clothing_id,SUM(a.nums) AS nums,MAX(a.j_cost) AS j_cost,MAX(a.j_price) AS j_price,MAX(a.x_price) AS x_price,
MAX(a.discount) AS discount,MAX(a.s_price) AS s_price,MAX(a.comment) AS comment
FROM (
    SELECT " + BillLines + @" FROM " + table + @" WHERE states=0
    UNION ALL
    SELECT c.style_id,b.clothing_id,b.nums,b.j_cost,b.j_price,b.x_price,b.discount,b.s_price,b.comment
    FROM dbo." + billTable + @"sub b INNER JOIN dbo.b_clothing c ON c.id=b.clothing_id
    WHERE b.code=@id
) a
GROUP BY a.style_id,a.clothing_id", new { id });
        }

        /// <summary>The serial codes (tmcode) of the rows in the given states.</summary>
        public DbArray CheckDataValid_tmcode(DbBase db, string where, string table, int withCode, int states)
        {
            return db.Query("SELECT tmcode,clothingid,clothing_id,nums FROM " + table + " WHERE states=@states"
                + (withCode == 1 ? " AND ISNULL(tmcode,'')<>''" : "") + (string.IsNullOrEmpty(where) ? "" : " AND " + where), new { states });
        }

        /// <summary>The serial codes recorded for a bill are removed.</summary>
        public void DelLabel(DbFactory db, int menuid, string code)
        {
            db.Execute("DELETE FROM dbo.u_tmlist WHERE menuid=@menuid AND code=@code", new { menuid, code });
        }

        /// <summary>The record of a serial code in the menu's bills.</summary>
        public DbArray GetValues(DbFactory db, object obj)
        {
            return db.Query("SELECT * FROM dbo.u_tmlist WHERE menuid=@menuid AND tmcode=@tmcode", obj);
        }

        public void AddTmList(DbFactory db, object obj)
        {
            db.Insert("u_tmlist", obj);
        }

        public void DelTmList(DbFactory db, object obj)
        {
            db.Execute("DELETE FROM dbo.u_tmlist WHERE menuid=@menuid AND tmcode=@tmcode", obj);
        }

        #endregion

        #region 导出

        /// <summary>
        /// Writes the rows of data as a sheet of an .xlsx at path: the columns' widths (in
        /// characters) and the merged ranges as given, and thin borders on the rows from startRow
        /// to endRow.
        /// </summary>
        public void ExportToExcel2(DataTable data, string path, DbArray columns, DbArray ranges, int startRow, int endRow)
        {
            XSSFWorkbook book = new XSSFWorkbook();
            ISheet sheet = book.CreateSheet("Sheet1");
            ICellStyle border = book.CreateCellStyle();
            border.BorderTop = border.BorderBottom = border.BorderLeft = border.BorderRight = BorderStyle.Thin;
            for (int r = 0; data != null && r < data.Rows.Count; r++)
            {
                IRow row = sheet.CreateRow(r);
                for (int c = 0; c < data.Columns.Count; c++)
                {
                    ICell cell = row.CreateCell(c);
                    cell.SetCellValue(Convert.ToString(data.Rows[r][c]));
                    if (r >= startRow && r <= endRow && endRow > 0) cell.CellStyle = border;
                }
            }
            foreach (DbObject column in columns) sheet.SetColumnWidth(column.GetInt("id"), column.GetInt("width") * 256);
            foreach (DbObject range in ranges)
                sheet.AddMergedRegion(new CellRangeAddress(range.GetInt("firstRow"), range.GetInt("lastRow"), range.GetInt("firstCol"), range.GetInt("lastCol")));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream stream = File.Create(path)) book.Write(stream);
        }

        /// <summary>Packs the files into one zip at path, each under its own name.</summary>
        public void ZipFile(List<string> files, string path, int level)
        {
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(path)))
            {
                zip.SetLevel(level);
                zip.UseZip64 = UseZip64.Off;
                foreach (string file in files)
                {
                    zip.PutNextEntry(new ZipEntry(Path.GetFileName(file)) { DateTime = DateTime.Now, IsUnicodeText = true });
                    byte[] bytes = File.ReadAllBytes(file);
                    zip.Write(bytes, 0, bytes.Length);
                    zip.CloseEntry();
                }
            }
        }

        #endregion
    }
}
