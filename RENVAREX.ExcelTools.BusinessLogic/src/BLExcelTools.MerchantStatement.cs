/*
 * Writes one Excel statement per entry in the request's array, each for the merchant in that
 * entry's merchant_id, and returns a download address for the result. The company name is read
 * once from the master database and passed into every export query. For each entry, export_code
 * picks a query variant together with its column widths, merged-cell ranges and a start/end row
 * pair, and all of these go to the Excel handler to write the file under the site's
 * UploadFiles\ExcelExport folder. When more than one file is written they are zipped together, and
 * the address returned points at the zip instead of a single workbook.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;
using System.Web;
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.BusinessLogic.system;
using Cloud.Public.Entity;
using RENVAREX.ExcelTools.DataAccess;

namespace RENVAREX.ExcelTools.BusinessLogic
{
    /// <summary>
    /// 单据导入-Excel导入 业务层
    /// </summary>
    public partial class BLExcelTools : BaseBusiness
    {                  
        /// <summary>
        /// 接口-结算方对账单导出Excel
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.exceltools.merchant.statement.add", "结算方对账单导出Excel")]
        public CloudDataEntity MerchantStatementToExcel()
        {
            // The returned entity; its Data ends up holding only a URL string built from the
            // user's api_url, not file contents.
            var cdEntity = new CloudDataEntity();
            // The company name is fetched first, on its own master connection that is disposed
            // before the base connection opens, so only one connection is held at a time.
            var company = "";
            using (var m = self.GetDbMaster())
            {
                var blSystem = new BLSystem();
                company = blSystem.CompanyName(m);
            }
            // Every per-merchant query and the file writing below run on this one base-database
            // connection, which is disposed once the loop and the zip step are done.
            using (var p = self.GetDbBase())
            {
                var handler = new PublicExcelHandler();
                // Collects the forward-slash path of each written workbook; its count later
                // decides between returning a zip and returning a single file.
                List<string> arrExportFile = new List<string>();
                // Declared outside the loop so that after the loop it still holds the last
                // merchant's file name, which the single-file branch uses. If the array is empty
                // it stays "", and the returned URL then ends at the folder.
                string exportFileName = "";

                // Each element of the request array is one merchant to export; only its
                // merchant_id field is read.
                DbArray arrTrans = self.GetDbArray;
                foreach (DbObject din in arrTrans)
                {
                    // The two temp-table names come from the same base name with "M" and "S"
                    // appended, and both are passed to the preparation call and to the chosen
                    // variant query.
                    string tempTable = self.GetTempTable + "M";
                    string tempSubTable = self.GetTempTable + "S";
                    var dPublicExport = new PublicExport();
                    // Runs before any export_code branch, with the same parameters, temp tables
                    // and merchant id that the variant queries get afterwards.
                    dPublicExport.MerchantStatementExport(p, self.Params, tempTable, tempSubTable, din.GetString("merchant_id"));
                    // Server.MapPath("/") needs HttpContext.Current, so this method only works
                    // inside a live web request. The resulting folder is the site's physical root
                    // plus UploadFiles\ExcelExport.
                    var pathUrl = HttpContext.Current.Server.MapPath("/");
                    var urlFile = pathUrl + @"UploadFiles\ExcelExport\";
                    // Merchant details are read separately from the statement data so the file
                    // name can carry the merchant's merchantid and s_name.
                    var merchantInoObject = dPublicExport.GetMerchantInfo(p, din.GetString("merchant_id"));
                    // The file name depends only on merchantid and s_name, with no time stamp. An
                    // array that lists the same merchant twice writes to the same path twice and
                    // puts that path into the list twice.
                    exportFileName = "结算方对账单" + "," + merchantInoObject.GetString("merchantid") + "~" + merchantInoObject.GetString("s_name") + ".xlsx";
                    var fileNamePath = urlFile + exportFileName;
                    // These five values describe the layout; each branch below fills them before
                    // the shared ExportToExcel2 call.
                    DataTable resultData = null;
                    var exportColumn = new DbArray();
                    var rangeDbArr = new DbArray();
                    // Stay 0 unless a branch sets them; export_code 4 never does.
                    int startRowNo = 0;
                    int endRowNo = 0;
                    // export_code is compared as a string, so only the exact texts "1" to "5"
                    // select a branch.
                    if (self.Get("export_code").AsString == "1")
                    {
                        // Layout 1 has twelve columns, ids 0 to 11. The merges below assume the
                        // table returned by this query has a fixed block at the top and two footer
                        // rows at the bottom.
                        resultData = dPublicExport.MerchantStatementExport1(p, self.Params, tempTable, tempSubTable,company,din.GetString("merchant_id"));
                        // Each entry pairs a column id with a width, in the units ExportToExcel2
                        // expects.
                        exportColumn.Add(new DbObject { { "id", 0 }, { "width", 20 } });
                        exportColumn.Add(new DbObject { { "id", 1 }, { "width", 42 } });
                        exportColumn.Add(new DbObject { { "id", 2 }, { "width", 9 } });
                        exportColumn.Add(new DbObject { { "id", 3 }, { "width", 17 } });
                        exportColumn.Add(new DbObject { { "id", 4 }, { "width", 17 } });
                        exportColumn.Add(new DbObject { { "id", 5 }, { "width", 18 } });
                        exportColumn.Add(new DbObject { { "id", 6 }, { "width", 14 } });
                        exportColumn.Add(new DbObject { { "id", 7 }, { "width", 18 } });
                        exportColumn.Add(new DbObject { { "id", 8 }, { "width", 18 } });
                        exportColumn.Add(new DbObject { { "id", 9 }, { "width", 10 } });
                        exportColumn.Add(new DbObject { { "id", 10 }, { "width", 18 } });
                        exportColumn.Add(new DbObject { { "id", 11 }, { "width", 50 } });
                        // Row 0 is merged across all twelve columns (0 to 11).
                        rangeDbArr.Add(new DbObject{ { "firstRow", 0 }, { "lastRow", 0 }, { "firstCol", 0 }, { "lastCol", 11 } });
                        // Rows 1 to 3 are each split into the same three merged blocks: columns
                        // 0-4, 5-7 and 8-11.
                        rangeDbArr.Add(new DbObject { { "firstRow", 1 }, { "lastRow", 1 }, { "firstCol", 0 }, { "lastCol", 4 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 1 }, { "lastRow", 1 }, { "firstCol", 5 }, { "lastCol", 7 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 1 }, { "lastRow", 1 }, { "firstCol", 8 }, { "lastCol", 11 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 2 }, { "lastRow", 2 }, { "firstCol", 0 }, { "lastCol", 4 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 2 }, { "lastRow", 2 }, { "firstCol", 5 }, { "lastCol", 7 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 2 }, { "lastRow", 2 }, { "firstCol", 8 }, { "lastCol", 11 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 3 }, { "lastRow", 3 }, { "firstCol", 0 }, { "lastCol", 4 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 3 }, { "lastRow", 3 }, { "firstCol", 5 }, { "lastCol", 7 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 3 }, { "lastRow", 3 }, { "firstCol", 8 }, { "lastCol", 11 } });
                        // Footer merges are counted from the end of the result, so they move with
                        // the number of data rows. With 20 rows, the rows are 18 (columns 0-4 and
                        // 5-7) and 19 (columns 0-4, 5-7 and 8-11).
                        rangeDbArr.Add(new DbObject { { "firstRow", resultData.Rows.Count - 2 }, { "lastRow", resultData.Rows.Count - 2 }, { "firstCol", 0 }, { "lastCol", 4 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", resultData.Rows.Count - 2 }, { "lastRow", resultData.Rows.Count - 2 }, { "firstCol", 5 }, { "lastCol", 7 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", resultData.Rows.Count - 1 }, { "lastRow", resultData.Rows.Count - 1 }, { "firstCol", 0 }, { "lastCol", 4 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", resultData.Rows.Count - 1 }, { "lastRow", resultData.Rows.Count - 1 }, { "firstCol", 5 }, { "lastCol", 7 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", resultData.Rows.Count - 1 }, { "lastRow", resultData.Rows.Count - 1 }, { "firstCol", 8 }, { "lastCol", 11 } });
                        // Row 3 is the last of the fixed merged rows at the top of layout 1.
                        startRowNo = 3;
                        // Equals the first footer row, e.g. 18 when the result has 20 rows.
                        endRowNo = resultData.Rows.Count - 2;
                    }
                    else if (self.Get("export_code").AsString == "2")
                    {
                        // Layout 2 keeps the twelve widths of layout 1 but changes the merges and
                        // adds a two-row block at rows 4-5.
                        resultData = dPublicExport.MerchantStatementExport2(p, self.Params, tempTable, tempSubTable,company, din.GetString("merchant_id"));
                        exportColumn.Add(new DbObject { { "id", 0 }, { "width", 20 } });
                        exportColumn.Add(new DbObject { { "id", 1 }, { "width", 42 } });
                        exportColumn.Add(new DbObject { { "id", 2 }, { "width", 9 } });
                        exportColumn.Add(new DbObject { { "id", 3 }, { "width", 17 } });
                        exportColumn.Add(new DbObject { { "id", 4 }, { "width", 17 } });
                        exportColumn.Add(new DbObject { { "id", 5 }, { "width", 18 } });
                        exportColumn.Add(new DbObject { { "id", 6 }, { "width", 14 } });
                        exportColumn.Add(new DbObject { { "id", 7 }, { "width", 18 } });
                        exportColumn.Add(new DbObject { { "id", 8 }, { "width", 18 } });
                        exportColumn.Add(new DbObject { { "id", 9 }, { "width", 10 } });
                        exportColumn.Add(new DbObject { { "id", 10 }, { "width", 18 } });
                        exportColumn.Add(new DbObject { { "id", 11 }, { "width", 50 } });
                        // Row 0 is merged over columns 0-10 only, although twelve column widths
                        // (ids 0 to 11) are set.
                        rangeDbArr.Add(new DbObject { { "firstRow", 0 }, { "lastRow", 0 }, { "firstCol", 0 }, { "lastCol", 10 } });
                        // Rows 1 to 3 are each split into columns 0-1, 2-4 and 5-10.
                        rangeDbArr.Add(new DbObject { { "firstRow", 1 }, { "lastRow", 1 }, { "firstCol", 0 }, { "lastCol", 1 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 1 }, { "lastRow", 1 }, { "firstCol", 2 }, { "lastCol", 4 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 1 }, { "lastRow", 1 }, { "firstCol", 5 }, { "lastCol", 10 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 2 }, { "lastRow", 2 }, { "firstCol", 0 }, { "lastCol", 1 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 2 }, { "lastRow", 2 }, { "firstCol", 2 }, { "lastCol", 4 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 2 }, { "lastRow", 2 }, { "firstCol", 5 }, { "lastCol", 10 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 3 }, { "lastRow", 3 }, { "firstCol", 0 }, { "lastCol", 1 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 3 }, { "lastRow", 3 }, { "firstCol", 2 }, { "lastCol", 4 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 3 }, { "lastRow", 3 }, { "firstCol", 5 }, { "lastCol", 10 } });
                        // On row 4, columns 2-4 and 7-9 merge across. The calls that follow merge
                        // columns 0, 1, 5, 6 and 10 down over rows 4 and 5, so row 5 holds cells
                        // under the two row-4 spans.
                        rangeDbArr.Add(new DbObject { { "firstRow", 4 }, { "lastRow", 4 }, { "firstCol", 2 }, { "lastCol", 4 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 4 }, { "lastRow", 4 }, { "firstCol", 7 }, { "lastCol", 9 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 4 }, { "lastRow", 5 }, { "firstCol", 0 }, { "lastCol", 0 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 4 }, { "lastRow", 5 }, { "firstCol", 1 }, { "lastCol", 1 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 4 }, { "lastRow", 5 }, { "firstCol", 5 }, { "lastCol", 5 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 4 }, { "lastRow", 5 }, { "firstCol", 6 }, { "lastCol", 6 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 4 }, { "lastRow", 5 }, { "firstCol", 10 }, { "lastCol", 10 } });
                        // Three footer rows are placed from the end. With 20 rows: row 17 merges
                        // columns 0-1 and 2-5, row 18 merges 0-1, 2-4 and 5-10, and row 19 spans
                        // 0-10.
                        rangeDbArr.Add(new DbObject { { "firstRow", resultData.Rows.Count - 3 }, { "lastRow", resultData.Rows.Count - 3 }, { "firstCol", 0 }, { "lastCol", 1 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", resultData.Rows.Count - 3 }, { "lastRow", resultData.Rows.Count - 3 }, { "firstCol", 2 }, { "lastCol", 5 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", resultData.Rows.Count - 2 }, { "lastRow", resultData.Rows.Count - 2 }, { "firstCol", 0 }, { "lastCol", 1 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", resultData.Rows.Count - 2 }, { "lastRow", resultData.Rows.Count - 2 }, { "firstCol", 2 }, { "lastCol", 4 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", resultData.Rows.Count - 2 }, { "lastRow", resultData.Rows.Count - 2 }, { "firstCol", 5 }, { "lastCol", 10 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", resultData.Rows.Count -1 }, { "lastRow", resultData.Rows.Count -1 }, { "firstCol", 0 }, { "lastCol", 10 } });
                        // startRowNo stays 3 here, although the merged block at the top of this
                        // layout reaches row 5.
                        startRowNo = 3;
                        // Equals the first of the three footer rows, e.g. 17 for a 20-row result.
                        endRowNo = resultData.Rows.Count - 3;
                    }
                    else if (self.Get("export_code").AsString == "3")
                    {
                        // Layout 3 widens the table to fourteen columns (ids 0 to 13) and uses the
                        // same three-footer arrangement as layout 2.
                        resultData = dPublicExport.MerchantStatementExport3(p, self.Params, tempTable, tempSubTable, company, din.GetString("merchant_id"));
                        exportColumn.Add(new DbObject { { "id", 0 }, { "width", 20 } });
                        exportColumn.Add(new DbObject { { "id", 1 }, { "width", 42 } });
                        exportColumn.Add(new DbObject { { "id", 2 }, { "width", 17 } });
                        exportColumn.Add(new DbObject { { "id", 3 }, { "width", 17 } });
                        exportColumn.Add(new DbObject { { "id", 4 }, { "width", 9 } });
                        exportColumn.Add(new DbObject { { "id", 5 }, { "width", 17 } });
                        exportColumn.Add(new DbObject { { "id", 6 }, { "width", 17 } });
                        exportColumn.Add(new DbObject { { "id", 7 }, { "width", 18 } });
                        exportColumn.Add(new DbObject { { "id", 8 }, { "width", 14 } });
                        exportColumn.Add(new DbObject { { "id", 9 }, { "width", 18 } });
                        exportColumn.Add(new DbObject { { "id", 10 }, { "width", 18 } });
                        exportColumn.Add(new DbObject { { "id", 11 }, { "width", 10 } });
                        exportColumn.Add(new DbObject { { "id", 12 }, { "width", 18 } });
                        exportColumn.Add(new DbObject { { "id", 13 }, { "width", 50 } });
                        // Row 0 spans columns 0-12, so the width set for column 13 lies outside
                        // this merge.
                        rangeDbArr.Add(new DbObject { { "firstRow", 0 }, { "lastRow", 0 }, { "firstCol", 0 }, { "lastCol", 12 } });
                        // Rows 1 to 3 are each split into columns 0-3, 4-6 and 7-12.
                        rangeDbArr.Add(new DbObject { { "firstRow", 1 }, { "lastRow", 1 }, { "firstCol", 0 }, { "lastCol", 3 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 1 }, { "lastRow", 1 }, { "firstCol", 4 }, { "lastCol", 6 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 1 }, { "lastRow", 1 }, { "firstCol", 7 }, { "lastCol", 12 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 2 }, { "lastRow", 2 }, { "firstCol", 0 }, { "lastCol", 3 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 2 }, { "lastRow", 2 }, { "firstCol", 4 }, { "lastCol", 6 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 2 }, { "lastRow", 2 }, { "firstCol", 7 }, { "lastCol", 12 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 3 }, { "lastRow", 3 }, { "firstCol", 0 }, { "lastCol", 3 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 3 }, { "lastRow", 3 }, { "firstCol", 4 }, { "lastCol", 6 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 3 }, { "lastRow", 3 }, { "firstCol", 7 }, { "lastCol", 12 } });
                        // Columns 0, 1, 2, 3, 7, 8 and 12 merge down over rows 4-5. Columns 4-6
                        // and 9-11 merge only across row 4, so row 5 keeps their separate cells.
                        rangeDbArr.Add(new DbObject { { "firstRow", 4 }, { "lastRow", 5 }, { "firstCol", 0 }, { "lastCol", 0 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 4 }, { "lastRow", 5 }, { "firstCol", 1 }, { "lastCol", 1 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 4 }, { "lastRow", 5 }, { "firstCol", 2 }, { "lastCol", 2 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 4 }, { "lastRow", 5 }, { "firstCol", 3 }, { "lastCol", 3 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 4 }, { "lastRow", 4 }, { "firstCol", 4 }, { "lastCol", 6 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 4 }, { "lastRow", 5 }, { "firstCol", 7 }, { "lastCol", 7 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 4 }, { "lastRow", 5 }, { "firstCol", 8 }, { "lastCol", 8 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 4 }, { "lastRow", 4 }, { "firstCol", 9 }, { "lastCol", 11 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 4 }, { "lastRow", 5 }, { "firstCol", 12 }, { "lastCol", 12 } });
                        // With 20 rows, row 17 merges columns 0-3 and 4-12, row 18 merges 0-3, 4-6
                        // and 7-12, and row 19 spans 0-12.
                        rangeDbArr.Add(new DbObject { { "firstRow", resultData.Rows.Count - 3 }, { "lastRow", resultData.Rows.Count - 3 }, { "firstCol", 0 }, { "lastCol", 3 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", resultData.Rows.Count - 3 }, { "lastRow", resultData.Rows.Count - 3 }, { "firstCol", 4 }, { "lastCol", 12 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", resultData.Rows.Count - 2 }, { "lastRow", resultData.Rows.Count - 2 }, { "firstCol", 0 }, { "lastCol", 3 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", resultData.Rows.Count - 2 }, { "lastRow", resultData.Rows.Count - 2 }, { "firstCol", 4 }, { "lastCol", 6 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", resultData.Rows.Count - 2 }, { "lastRow", resultData.Rows.Count - 2 }, { "firstCol", 7 }, { "lastCol", 12 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", resultData.Rows.Count - 1 }, { "lastRow", resultData.Rows.Count - 1 }, { "firstCol", 0 }, { "lastCol", 12 } });
                        startRowNo = 3;
                        // Same rule as layout 2: start 3 and end at the first footer row,
                        // Rows.Count - 3.
                        endRowNo = resultData.Rows.Count - 3;
                    }
                    else if (self.Get("export_code").AsString == "4")
                    {
                        // Layout 4 has twenty-five columns (ids 0 to 24) and uses no merges
                        // counted from the end of the result.
                        resultData = dPublicExport.MerchantStatementExport4(p, self.Params, tempTable, tempSubTable, company, din.GetString("merchant_id"));
                        exportColumn.Add(new DbObject { { "id", 0 }, { "width", 12 } });
                        exportColumn.Add(new DbObject { { "id", 1 }, { "width", 43 } });
                        exportColumn.Add(new DbObject { { "id", 2 }, { "width", 16 } });
                        exportColumn.Add(new DbObject { { "id", 3 }, { "width", 16 } });
                        exportColumn.Add(new DbObject { { "id", 4 }, { "width", 16 } });
                        exportColumn.Add(new DbObject { { "id", 5 }, { "width", 16 } });
                        exportColumn.Add(new DbObject { { "id", 6 }, { "width", 9 } });
                        exportColumn.Add(new DbObject { { "id", 7 }, { "width", 11 } });
                        exportColumn.Add(new DbObject { { "id", 8 }, { "width", 9 } });
                        exportColumn.Add(new DbObject { { "id", 9 }, { "width", 11 } });
                        exportColumn.Add(new DbObject { { "id", 10 }, { "width", 11 } });
                        exportColumn.Add(new DbObject { { "id", 11 }, { "width", 11 } });
                        exportColumn.Add(new DbObject { { "id", 12 }, { "width", 24 } });
                        exportColumn.Add(new DbObject { { "id", 13 }, { "width", 24 } });
                        exportColumn.Add(new DbObject { { "id", 14 }, { "width", 24 } });
                        exportColumn.Add(new DbObject { { "id", 15 }, { "width", 9 } });
                        exportColumn.Add(new DbObject { { "id", 16 }, { "width", 9 } });
                        exportColumn.Add(new DbObject { { "id", 17 }, { "width", 13 } });
                        exportColumn.Add(new DbObject { { "id", 18 }, { "width", 13 } });
                        exportColumn.Add(new DbObject { { "id", 19 }, { "width", 15 } });
                        exportColumn.Add(new DbObject { { "id", 20 }, { "width", 15 } });
                        exportColumn.Add(new DbObject { { "id", 21 }, { "width", 16 } });
                        exportColumn.Add(new DbObject { { "id", 22 }, { "width", 15 } });
                        exportColumn.Add(new DbObject { { "id", 23 }, { "width", 15 } });
                        exportColumn.Add(new DbObject { { "id", 24 }, { "width", 16 } });
                        // Rows 0 and 2 to 7 each span all of columns 0-24, and row 1 is split into
                        // 0-4 and 5-24. Because startRowNo and endRowNo are never set here, both
                        // go to the handler as 0.
                        rangeDbArr.Add(new DbObject { { "firstRow", 0 }, { "lastRow", 0 }, { "firstCol", 0 }, { "lastCol", 24 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 1 }, { "lastRow", 1 }, { "firstCol", 0 }, { "lastCol", 4 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 1 }, { "lastRow", 1 }, { "firstCol", 5 }, { "lastCol", 24 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 2 }, { "lastRow", 2 }, { "firstCol", 0 }, { "lastCol", 24 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 3 }, { "lastRow", 3 }, { "firstCol", 0 }, { "lastCol", 24 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 4 }, { "lastRow", 4 }, { "firstCol", 0 }, { "lastCol", 24 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 5 }, { "lastRow", 5 }, { "firstCol", 0 }, { "lastCol", 24 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 6 }, { "lastRow", 6 }, { "firstCol", 0 }, { "lastCol", 24 } });
                        rangeDbArr.Add(new DbObject { { "firstRow", 7 }, { "lastRow", 7 }, { "firstCol", 0 }, { "lastCol", 24 } });
                    }
                    else if (self.Get("export_code").AsString == "5")
                    {
                        // Code 5 is accepted as a value but rejected here. The exception ends the
                        // whole request, and files written for earlier entries in the array stay
                        // on disk.
                        throw new Exception("当前未配置的导出格式！");
                    }
                    // Writes the workbook to the physical path with the chosen widths, merges and
                    // row bounds. It runs for every entry, whichever branch was taken.
                    handler.ExportToExcel2(resultData, fileNamePath, exportColumn, rangeDbArr, startRowNo, endRowNo);
                    // Backslashes are replaced with forward slashes before the path is stored for
                    // zipping, and the zip target gets the same treatment.
                    arrExportFile.Add(fileNamePath.Replace(@"\", @"/"));
                }
                // A single file, or an empty array, skips zipping and returns a direct file
                // address.
                if (arrExportFile.Count > 1)
                {
                    var pathUrl = HttpContext.Current.Server.MapPath("/");
                    var urlFile = pathUrl + @"UploadFiles\ExcelExport\";
                    // The zip name adds the user id and a time stamp in milliseconds to the
                    // Chinese prefix, so repeated requests by the same user get distinct archives.
                    // The per-merchant workbooks, by contrast, are reused by name.
                    string zipFileName = "结算方对账单" + self.UserId + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".zip";
                    var zipFilePath = urlFile + zipFileName;
                    // Packs every path gathered in the loop into one archive in the same export
                    // folder.
                    handler.ZipFile(arrExportFile, zipFilePath.Replace(@"\", @"/"), 2);
                    // The download address is the api_url value taken from the JSON in the user's
                    // user_login_book field, followed by the export folder and the zip name. This
                    // part of the address keeps backslashes.
                    cdEntity.Data = JsonHelper.JsonToDbObject(self.FP.UserInfo.GetString("user_login_book")).GetString("api_url") + @"\UploadFiles\ExcelExport\" + zipFileName;
                }
                else
                {
                    // Uses the name from the last loop pass, which is the only file when exactly
                    // one was written.
                    cdEntity.Data = JsonHelper.JsonToDbObject(self.FP.UserInfo.GetString("user_login_book")).GetString("api_url") + @"\UploadFiles\ExcelExport\" + exportFileName;
                }
                       
                
            }
            // The result is a URL only; the workbooks and the zip stay on disk after the request
            // ends.
            return cdEntity;
        }
    }
}
