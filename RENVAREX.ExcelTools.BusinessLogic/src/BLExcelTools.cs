/*
 * Validates an uploaded Excel sheet for batch bill import, and returns the name of the temp table
 * that every check step was given. One API method reads the request parameters and loads the sheet
 * into a temp table through PublicExcelHandler. It then reshapes the rows into summary tables and
 * runs data, permission, negative-quantity and depot checks, all on one connection inside one
 * transaction. The menu id picks the load, summary and check variants. The filter_sizegroup flag
 * switches between a path that builds size-group SQL here and a path where the handler reads sizes
 * from a fixed start index. Each step reads temp tables written by the step before it, so the
 * order of calls matters.
 */
using System;
using System.Linq;
using System.Data;

using Cloud.Public;
using Cloud.Public.Entity;

using RENVAREX.ExcelTools.DataAccess;
using Cloud.Public.DataAccess;

namespace RENVAREX.ExcelTools.BusinessLogic
{
    /// <summary>
    /// Excel 工具
    /// </summary>
    [ApiAttr("单据导入-Excel导入-业务")]
    public partial class BLExcelTools : BaseBusiness
    {
        /// <summary>
        /// 二维Excel批量导入获取校验数据
        /// </summary>
        /// <returns></returns>
        [ApiAttr("business.exceltools.twodimen.batch.get", "二维Excel批量导入获取校验数据公共处理接口")]
        public CloudDataEntity GetTwoDiMenByBatch()
        {
            // Only Data is set on this result, and only after every step below has run without
            // throwing.
            var resultData = new CloudDataEntity();

            // menuid drives every branch below by comparison against fixed id lists; an id found
            // in no list falls through to the last (other) variant at each branch.
            var MenuId = self.Get("menuid").ToInt32();
            var FilePath = self.Get("fileurl").Value;
            // groups caps how many sheet rows the size-group path reads, through TOP in the
            // generated SQL.
            var Groups = self.Get("groups").ToInt32();
            // sizecount is the number of size columns after the size-group column; it sets how
            // many sizeidN aliases and UNION ALL branches are generated, and it is passed to every
            // load call.
            var SizeCount = self.Get("sizecount").ToInt32();

            var PublicExcelHandler = new PublicExcelHandler();

            // An empty filter_sheet means no sheet was named, so the sheet name then comes from
            // ExcelTool.GetSheetName on the uploaded file.
            var FilterSheet = self.Get("filter_sheet").Value;
            string SheetName = null;
            if (FilterSheet == "")
            {
                var ExcelTool = new ExcelTool();
                SheetName = ExcelTool.GetSheetName(FilePath);
            }
            else
            {
                SheetName = FilterSheet;
            }

            // All temp-table work and every check below share this connection and its transaction.
            using (var db = self.GetDbBase())
            {
                // BillTempTable is handed to every validation and permission check and is also the
                // value returned to the caller, so the same name must be used from here to the
                // end.
                var BillTempTable = self.GetTempTable;

                // The transaction opens before any temp table is loaded, and Commit is reached
                // only if no step throws first.
                db.BeginTransaction();

                // When filter_sizegroup is set, the size groups are read from the sheet's own
                // columns through the handler's Raise methods. Otherwise TransferData reads sizes
                // starting at a fixed SizeStartIndex.
                if (self.Get("filter_sizegroup").ToBool())
                {
                    // These eleven ids use the retail-rule layout, with the size group in column
                    // F5. Nine of them (all but 1021008 and 3001021) are validated as inventory
                    // further down.
                    if (MenuId == 1021008 || MenuId == 1020113
                        || MenuId == 1020114 || MenuId == 1020117
                        || MenuId == 2001013 || MenuId == 2001014
                        || MenuId == 2001017 || MenuId == 3001021
                        || MenuId == 3001024 || MenuId == 3001023
                        || MenuId == 3001022)
                    {
                        // DbTemp comes from configuration and is passed to the load call together
                        // with the name of the target temp table.
                        var DbTemp = ConfigHelper.GetValue("DbTemp");
                        // Three separate temp names are used: FileTable for the main rows,
                        // FileColumns for the summary and ExcelTempTable for the raw sheet.
                        var FileTable = self.GetTempTable;
                        string FileColumns = null;
                        var ExcelTempTable = self.GetTempTable;

                        // This loads the sheet into ExcelTempTable. The SQL built below reads that
                        // table's columns by their F-numbered names, so this call must run first.
                        PublicExcelHandler.TransferDataRaise(FilePath, SheetName, Groups, SizeCount, DbTemp, ExcelTempTable);

                        //按零售规则分组
                        string AddTempSize = null;
                        // This builds #filds from the first Groups rows of the loaded sheet,
                        // numbered as xuhao, with F5 as sizegroup. ROW_NUMBER over (select 0)
                        // numbers the rows without sorting them. Any leftover #filds is dropped
                        // first, so SELECT INTO does not fail on an existing table.
                        AddTempSize = @"
IF OBJECT_ID('tempdb..#filds')<>0 DROP TABLE #filds;
IF OBJECT_ID('tempdb..#nums')<>0 DROP TABLE #nums;

WITH sub AS
(
SELECT TOP " + Groups + @" ROW_NUMBER() OVER(order by (select 0)) AS xuhao,*
FROM " + ExcelTempTable + @" a
)
SELECT xuhao,F5 AS sizegroup,";
                        // This adds one alias per size column, starting at F6. For SizeCount 3 the
                        // loop appends F6 AS sizeid1,F7 AS sizeid2,F8 AS sizeid3, which leaves a
                        // trailing comma.
                        for (int i = 0; i < SizeCount; i++)
                        {
                            AddTempSize = AddTempSize + "F" + (i + 6) + " AS sizeid" + (i + 1) + ",";
                        }
                        // Trim strips that trailing comma, so the select list ends directly before
                        // INTO.
                        AddTempSize = AddTempSize.Trim(',');
                        AddTempSize += @"
INTO #filds
FROM sub a;";
                        //按零售规则分组的尺码
                        var ExcelTempSizeTable = self.GetTempTable;
                        // This unpivots #filds into ExcelTempSizeTable, with one row per non-empty
                        // size cell. Each row holds sizegroup, the source column label in groups
                        // (such as 'sizeid2') and the size value. The sizeid1 branch is always
                        // written, so the statement expects SizeCount of at least 1.
                        AddTempSize = AddTempSize + @"
IF OBJECT_ID('tempdb..#size_nums')<>0 DROP TABLE #size_nums;
SELECT sizegroup,groups,sizeid
INTO " + ExcelTempSizeTable + @"
FROM 
(
SELECT 'sizeid1' AS groups,sizegroup,sizeid1 AS sizeid 
FROM #filds a
WHERE ISNULL(sizeid1,'')!=''";
                        // This adds UNION ALL branches for sizeid2 through sizeidN. For SizeCount
                        // 3 it adds two branches, which makes three with the sizeid1 branch.
                        // ISNULL(x,'') drops both null and empty cells.
                        for (int i = 1; i < SizeCount; i++)
                        {
                            AddTempSize = AddTempSize + @"
UNION ALL
SELECT 'sizeid" + (i + 1) + @"' AS groups,sizegroup,sizeid" + (i + 1) + @" AS sizeid 
FROM #filds a
WHERE ISNULL(sizeid" + (i + 1) + @",'')!=''";
                        }
                        AddTempSize += @"              
) a
ORDER BY sizegroup,groups,sizeid";
                        // The whole script runs in one call, so the unpivot can read the #filds
                        // table created earlier in the same script.
                        PublicExcelHandler.AddTempSizeRaise(db, AddTempSize);
                        // The unpivoted sizes are read back. If the first Groups rows hold no size
                        // cell at all, there is nothing to import and the call stops with a
                        // ResultException.
                        DataTable ExcelSizeRaise = PublicExcelHandler.GetExcelSizeRaise(db, ExcelTempSizeTable);
                        if (ExcelSizeRaise.Rows.Count == 0)
                        {
                            throw new ResultException("Excel表尺码数量数据为空！");
                        }
                        // This fills FileTable with the main rows by the retail rule, limited by
                        // Groups and SizeCount, taken from the same ExcelTempTable. An empty
                        // FileTable stops the import.
                        PublicExcelHandler.TakeTempMainByRetailRaise(db, ExcelTempTable, FileTable, Groups, SizeCount);
                        DataTable ExcelMainRaise = PublicExcelHandler.GetExcelMainRaise(db, FileTable);
                        if (ExcelMainRaise.Rows.Count == 0)
                        {
                            throw new ResultException("Excel表主数据为空！");
                        }
                        //重新汇总Excel数据的数量
                        FileColumns = self.GetTempTable;
                        PublicExcelHandler.SummaryTempByRetailRaise(db, FileColumns, ExcelTempSizeTable, FileTable, SizeCount);

                        //二维表数据校验
                        if (self.UserType == EnumUserType.Single)
                        {
                            // On this path the column check flag is always true. MenuType is
                            // inventory for nine of the eleven ids and retail for 1021008 and
                            // 3001021. The row check is on only for single users.
                            bool CheckTwoDiMenByBatchCol = true;
                            string MenuType = "retail";
                            if (MenuId == 1020113 || MenuId == 1020114
                                || MenuId == 1020117 || MenuId == 2001013
                                || MenuId == 2001014 || MenuId == 2001017
                                || MenuId == 3001024 || MenuId == 3001023
                                || MenuId == 3001022)
                            {
                                MenuType = "inventory";
                            }
                            else
                            {
                                MenuType = "retail";
                            }
                            bool CheckTwoDiMenByBatchRow = true;
                            PublicExcelHandler.CheckBatchDataValidPublic(db, BillTempTable, FileColumns, CheckTwoDiMenByBatchCol, MenuType, CheckTwoDiMenByBatchRow, self.Params);
                        }
                        else
                        {
                            // This makes the same MenuType choice as the single-user branch, but
                            // with the row check turned off for every other user type.
                            bool CheckTwoDiMenByBatchCol = true;
                            string MenuType = "retail";
                            if (MenuId == 1020113 || MenuId == 1020114
                                || MenuId == 1020117 || MenuId == 2001013
                                || MenuId == 2001014 || MenuId == 2001017
                                || MenuId == 3001024 || MenuId == 3001023
                                || MenuId == 3001022)
                            {
                                MenuType = "inventory";
                            }
                            else
                            {
                                MenuType = "retail";
                            }
                            bool CheckTwoDiMenByBatchRow = false;
                            PublicExcelHandler.CheckBatchDataValidPublic(db, BillTempTable, FileColumns, CheckTwoDiMenByBatchCol, MenuType, CheckTwoDiMenByBatchRow, self.Params);
                        }
                    }
                    else
                    {
                        // Every other id with filter_sizegroup set comes here. Its layout is
                        // shifted one column right, with the size group in F6 and sizes from F7.
                        var DbTemp = ConfigHelper.GetValue("DbTemp");
                        var FileTable = self.GetTempTable;
                        string FileColumns = "";
                        var ExcelTempTable = self.GetTempTable;

                        PublicExcelHandler.TransferDataRaise(FilePath, SheetName, Groups, SizeCount, DbTemp, ExcelTempTable);

                        //按生产规则分组
                        string AddTempSize = null;
                        // This is the same #filds build as the retail path, except that sizegroup
                        // comes from F6.
                        AddTempSize = @"
IF OBJECT_ID('tempdb..#filds')<>0 DROP TABLE #filds;
IF OBJECT_ID('tempdb..#nums')<>0 DROP TABLE #nums;

WITH sub AS
(
SELECT TOP " + Groups + @" ROW_NUMBER() OVER(order by (select 0)) AS xuhao,*
FROM " + ExcelTempTable + @" a
)
SELECT xuhao,F6 AS sizegroup,";
                        // Size aliases start at F7 here. For SizeCount 2 the list is F7 AS
                        // sizeid1,F8 AS sizeid2.
                        for (int i = 0; i < SizeCount; i++)
                        {
                            AddTempSize = AddTempSize + "F" + (i + 7) + " AS sizeid" + (i + 1) + ",";
                        }
                        AddTempSize = AddTempSize.Trim(',');
                        AddTempSize += @"
INTO #filds
FROM sub a;";
                        //按生产规则分组的尺码
                        var ExcelTempSizeTable = self.GetTempTable;
                        // This is the same unpivot into ExcelTempSizeTable as the retail path,
                        // with one row per non-empty size cell.
                        AddTempSize = AddTempSize + @"
IF OBJECT_ID('tempdb..#size_nums')<>0 DROP TABLE #size_nums;
SELECT sizegroup,groups,sizeid
INTO " + ExcelTempSizeTable + @"
FROM 
(
SELECT 'sizeid1' AS groups,sizegroup,sizeid1 AS sizeid 
FROM #filds a
WHERE ISNULL(sizeid1,'')!=''";
                        for (int i = 1; i < SizeCount; i++)
                        {
                            AddTempSize = AddTempSize + @"
UNION ALL
SELECT 'sizeid" + (i + 1) + @"' AS groups,sizegroup,sizeid" + (i + 1) + @" AS sizeid 
FROM #filds a
WHERE ISNULL(sizeid" + (i + 1) + @",'')!=''";
                        }
                        AddTempSize += @"              
) a
ORDER BY sizegroup,groups,sizeid";
                        // The build and unpivot run together in one call, and an empty size table
                        // stops the import before any main rows are taken.
                        PublicExcelHandler.AddTempSizeRaise(db, AddTempSize);
                        DataTable ExcelSizeRaise = PublicExcelHandler.GetExcelSizeRaise(db, ExcelTempSizeTable);
                        if (ExcelSizeRaise.Rows.Count == 0)
                        {
                            throw new ResultException("Excel表尺码数量数据为空！");
                        }
                        // These five ids use the MSell take and summary methods. Every other id
                        // here uses the Other methods, including the seven ids validated as
                        // produce below.
                        if (MenuId == 1022002 || MenuId == 3001038
                            || MenuId == 1022005 || MenuId == 3001036
                            || MenuId == 3001039)
                        {
                            PublicExcelHandler.TakeTempMainMSellRaise(db, ExcelTempTable, FileTable, Groups, SizeCount);
                        }
                        else
                        {
                            PublicExcelHandler.TakeTempMainOtherRaise(db, ExcelTempTable, FileTable, Groups, SizeCount);
                        }
                        // If neither take method produced main rows, the import stops.
                        DataTable ExcelMainRaise = PublicExcelHandler.GetExcelMainRaise(db, FileTable);
                        if (ExcelMainRaise.Rows.Count == 0)
                        {
                            throw new ResultException("Excel表主数据为空！");
                        }
                        //重新汇总Excel数据的数量
                        if (MenuId == 1022002 || MenuId == 3001038
                            || MenuId == 1022005 || MenuId == 3001036
                            || MenuId == 3001039)
                        {
                            // Both branches allocate a new FileColumns name, and the summary
                            // method chosen matches the take method chosen above, so FileTable is
                            // read by the same rule that wrote it.
                            FileColumns = self.GetTempTable;
                            PublicExcelHandler.SummaryTempByMsellRaise(db, FileColumns, ExcelTempSizeTable, FileTable, SizeCount);
                        }
                        else
                        {
                            FileColumns = self.GetTempTable;
                            PublicExcelHandler.SummaryTempByOtherRaise(db, FileColumns, ExcelTempSizeTable, FileTable, SizeCount);
                        }

                        //二维表数据校验                    
                        if (MenuId == 1020106 || MenuId == 1020115
                            || MenuId == 1020107 || MenuId == 1020108
                            || MenuId == 1020109 || MenuId == 1020110
                            || MenuId == 1020111)
                        {
                            // The seven produce ids are checked with the row flag off for every
                            // user type. Every other id on this path runs the row check only for
                            // single users.
                            bool CheckTwoDiMenByBatchCol = true;
                            string MenuType = "produce";
                            bool CheckTwoDiMenByBatchRow = false;
                            PublicExcelHandler.CheckBatchDataValidPublic(db, BillTempTable, FileColumns, CheckTwoDiMenByBatchCol, MenuType, CheckTwoDiMenByBatchRow, self.Params);
                        }
                        else
                        {
                            // These four ids are validated as move, and the row check follows the
                            // user type.
                            if (MenuId == 1022001 || MenuId == 1022003
                                || MenuId == 3001017 || MenuId == 3001018)
                            {
                                if (self.UserType == EnumUserType.Single)
                                {
                                    bool CheckTwoDiMenByBatchCol = true;
                                    string MenuType = "move";
                                    bool CheckTwoDiMenByBatchRow = true;
                                    PublicExcelHandler.CheckBatchDataValidPublic(db, BillTempTable, FileColumns, CheckTwoDiMenByBatchCol, MenuType, CheckTwoDiMenByBatchRow, self.Params);
                                }
                                else
                                {
                                    bool CheckTwoDiMenByBatchCol = true;
                                    string MenuType = "move";
                                    bool CheckTwoDiMenByBatchRow = false;
                                    PublicExcelHandler.CheckBatchDataValidPublic(db, BillTempTable, FileColumns, CheckTwoDiMenByBatchCol, MenuType, CheckTwoDiMenByBatchRow, self.Params);
                                }
                            }
                            else
                            {
                                // The same five ids that used the MSell take and summary are
                                // validated as msell here.
                                if (MenuId == 1022002 || MenuId == 3001038
                                    || MenuId == 1022005 || MenuId == 3001036
                                    || MenuId == 3001039)
                                {
                                    if (self.UserType == EnumUserType.Single)
                                    {
                                        bool CheckTwoDiMenByBatchCol = true;
                                        string MenuType = "msell";
                                        bool CheckTwoDiMenByBatchRow = true;
                                        PublicExcelHandler.CheckBatchDataValidPublic(db, BillTempTable, FileColumns, CheckTwoDiMenByBatchCol, MenuType, CheckTwoDiMenByBatchRow, self.Params);
                                    }
                                    else
                                    {
                                        bool CheckTwoDiMenByBatchCol = true;
                                        string MenuType = "msell";
                                        bool CheckTwoDiMenByBatchRow = false;
                                        PublicExcelHandler.CheckBatchDataValidPublic(db, BillTempTable, FileColumns, CheckTwoDiMenByBatchCol, MenuType, CheckTwoDiMenByBatchRow, self.Params);
                                    }
                                }
                                else
                                {
                                    // Any id in none of the lists above is validated as other.
                                    if (self.UserType == EnumUserType.Single)
                                    {
                                        bool CheckTwoDiMenByBatchCol = true;
                                        string MenuType = "other";
                                        bool CheckTwoDiMenByBatchRow = true;
                                        PublicExcelHandler.CheckBatchDataValidPublic(db, BillTempTable, FileColumns, CheckTwoDiMenByBatchCol, MenuType, CheckTwoDiMenByBatchRow, self.Params);
                                    }
                                    else
                                    {
                                        bool CheckTwoDiMenByBatchCol = true;
                                        string MenuType = "other";
                                        bool CheckTwoDiMenByBatchRow = false;
                                        PublicExcelHandler.CheckBatchDataValidPublic(db, BillTempTable, FileColumns, CheckTwoDiMenByBatchCol, MenuType, CheckTwoDiMenByBatchRow, self.Params);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without filter_sizegroup, TransferData reads sizes from SizeStartIndex. The
                    // same eleven retail ids start at index 4.
                    if (MenuId == 1021008 || MenuId == 1020113
                        || MenuId == 1020114 || MenuId == 1020117
                        || MenuId == 2001013 || MenuId == 2001014
                        || MenuId == 2001017 || MenuId == 3001021
                        || MenuId == 3001024 || MenuId == 3001023
                        || MenuId == 3001022)
                    {
                        var DbTemp = ConfigHelper.GetValue("DbTemp");
                        var SizeStartIndex = 4;
                        var ExcelTempTable = self.GetTempTable;
                        var IsUse = "Yes";
                        // TransferData loads the sheet into ExcelTempTable and returns the
                        // FileTable name that the retail summary reads.
                        var FileTable = PublicExcelHandler.TransferData(FilePath, SheetName, SizeCount, DbTemp, ExcelTempTable, SizeStartIndex, IsUse);
                        // GetExcelInfo reads the loaded data back, and no rows stops the import
                        // before any summary is built.
                        var ExcelInfo = PublicExcelHandler.GetExcelInfo(db, FilePath, SizeCount, ExcelTempTable);
                        if (ExcelInfo.Rows.Count == 0)
                        {
                            throw new ResultException("Excel表数据为空！");
                        }
                        //获取Excel信息
                        var FileColumns = self.GetTempTable;
                        // This builds FileColumns from FileTable and ExcelTempTable by the retail
                        // rule.
                        PublicExcelHandler.SummaryTempByRetail(db, FileTable, ExcelTempTable, FileColumns);
                        //二维表数据校验
                        if (self.UserType == EnumUserType.Single)
                        {
                            // On this path the column check flag is false. MenuType and the row
                            // flag are chosen exactly as in the size-group retail branch.
                            bool CheckTwoDiMenByBatchCol = false;
                            string MenuType = "retail";
                            if (MenuId == 1020113 || MenuId == 1020114
                                || MenuId == 1020117 || MenuId == 2001013
                                || MenuId == 2001014 || MenuId == 2001017
                                || MenuId == 3001024 || MenuId == 3001023
                                || MenuId == 3001022)
                            {
                                MenuType = "inventory";
                            }
                            else
                            {
                                MenuType = "retail";
                            }
                            bool CheckTwoDiMenByBatchRow = true;
                            PublicExcelHandler.CheckBatchDataValidPublic(db, BillTempTable, FileColumns, CheckTwoDiMenByBatchCol, MenuType, CheckTwoDiMenByBatchRow, self.Params);
                        }
                        else
                        {
                            // For other user types only the row check is switched off.
                            bool CheckTwoDiMenByBatchCol = false;
                            string MenuType = "retail";
                            if (MenuId == 1020113 || MenuId == 1020114
                                || MenuId == 1020117 || MenuId == 2001013
                                || MenuId == 2001014 || MenuId == 2001017
                                || MenuId == 3001024 || MenuId == 3001023
                                || MenuId == 3001022)
                            {
                                MenuType = "inventory";
                            }
                            else
                            {
                                MenuType = "retail";
                            }
                            bool CheckTwoDiMenByBatchRow = false;
                            PublicExcelHandler.CheckBatchDataValidPublic(db, BillTempTable, FileColumns, CheckTwoDiMenByBatchCol, MenuType, CheckTwoDiMenByBatchRow, self.Params);
                        }
                    }
                    else if (MenuId == 1021009 || MenuId == 3001020)
                    {
                        //单据导入(一维表 - 零售统计表)
                        var DbTemp = ConfigHelper.GetValue("DbTemp");
                        // In the one-dimensional layout sizes start at index 0. The returned table
                        // name is not kept, because the summary reads ExcelTempTable directly.
                        var SizeStartIndex = 0;
                        var ExcelTempTable = self.GetTempTable;
                        var IsUse = "Yes";
                        PublicExcelHandler.TransferData(FilePath, SheetName, SizeCount, DbTemp, ExcelTempTable, SizeStartIndex, IsUse);
                        // As on the other load paths, an empty read-back stops the import.
                        var ExcelInfo = PublicExcelHandler.GetExcelInfo(db, FilePath, SizeCount, ExcelTempTable);
                        if (ExcelInfo.Rows.Count == 0)
                        {
                            throw new ResultException("Excel表数据为空！");
                        }
                        //获取Excel信息
                        var FileColumns = self.GetTempTable;
                        // This builds FileColumns by the one-dimensional retail rule, from
                        // ExcelTempTable alone.
                        PublicExcelHandler.SummaryTempByOneDimenRetail(db, ExcelTempTable, FileColumns);
                        //二维表数据校验
                        if (self.UserType == EnumUserType.Single)
                        {
                            // Both one-dimensional ids are validated as one_retail with the column
                            // check off. The row check depends on the user type.
                            bool CheckTwoDiMenByBatchCol = false;
                            string MenuType = "one_retail";
                            bool CheckTwoDiMenByBatchRow = true;
                            PublicExcelHandler.CheckBatchDataValidPublic(db, BillTempTable, FileColumns, CheckTwoDiMenByBatchCol, MenuType, CheckTwoDiMenByBatchRow, self.Params);
                        }
                        else
                        {
                            bool CheckTwoDiMenByBatchCol = false;
                            string MenuType = "one_retail";
                            bool CheckTwoDiMenByBatchRow = false;
                            PublicExcelHandler.CheckBatchDataValidPublic(db, BillTempTable, FileColumns, CheckTwoDiMenByBatchCol, MenuType, CheckTwoDiMenByBatchRow, self.Params);
                        }

                    }
                    else
                    {
                        //单据导入(二维表 - 工厂生产/交收 | 自营交收)
                        var DbTemp = ConfigHelper.GetValue("DbTemp");
                        // All remaining ids read sizes from index 5.
                        var SizeStartIndex = 5;
                        var ExcelTempTable = self.GetTempTable;
                        var IsUse = "Yes";
                        // The FileTable name returned here feeds whichever of the three summaries
                        // is chosen below.
                        var FileTable = PublicExcelHandler.TransferData(FilePath, SheetName, SizeCount, DbTemp, ExcelTempTable, SizeStartIndex, IsUse);
                        var ExcelInfo = PublicExcelHandler.GetExcelInfo(db, FilePath, SizeCount, ExcelTempTable);
                        if (ExcelInfo.Rows.Count == 0)
                        {
                            throw new ResultException("Excel表数据为空！");
                        }
                        //获取Excel信息
                        var FileColumns = self.GetTempTable;
                        // Produce ids get the product summary, the five msell ids get the msell
                        // summary, and all others get the other summary. FileColumns is the target
                        // in every case.
                        if (MenuId == 1020106 || MenuId == 1020115
                            || MenuId == 1020107 || MenuId == 1020108
                            || MenuId == 1020109 || MenuId == 1020110
                            || MenuId == 1020111)
                        {
                            PublicExcelHandler.SummaryTempByProduct(db, FileTable, ExcelTempTable, FileColumns);
                        }
                        else
                        {
                            if (MenuId == 1022002 || MenuId == 3001038
                                || MenuId == 1022005 || MenuId == 3001036
                                || MenuId == 3001039)
                            {
                                PublicExcelHandler.SummaryTempByMsell(db, FileTable, ExcelTempTable, FileColumns);
                            }
                            else
                            {
                                PublicExcelHandler.SummaryTempByOther(db, FileTable, ExcelTempTable, FileColumns);
                            }
                        }
                        //二维表数据校验
                        if (MenuId == 1020106 || MenuId == 1020115
                            || MenuId == 1020107 || MenuId == 1020108
                            || MenuId == 1020109 || MenuId == 1020110
                            || MenuId == 1020111)
                        {
                            // On this path the produce ids have the row check on for all user
                            // types, which is the reverse of the size-group path. The column check
                            // stays off for every menu on this path.
                            bool CheckTwoDiMenByBatchCol = false;
                            string MenuType = "produce";
                            bool CheckTwoDiMenByBatchRow = true;
                            PublicExcelHandler.CheckBatchDataValidPublic(db, BillTempTable, FileColumns, CheckTwoDiMenByBatchCol, MenuType, CheckTwoDiMenByBatchRow, self.Params);
                        }
                        else
                        {
                            // These four ids are validated as move, with the row check on only for
                            // single users.
                            if (MenuId == 1022001 || MenuId == 1022003
                                || MenuId == 3001017 || MenuId == 3001018)
                            {
                                if (self.UserType == EnumUserType.Single)
                                {
                                    bool CheckTwoDiMenByBatchCol = false;
                                    string MenuType = "move";
                                    bool CheckTwoDiMenByBatchRow = true;
                                    PublicExcelHandler.CheckBatchDataValidPublic(db, BillTempTable, FileColumns, CheckTwoDiMenByBatchCol, MenuType, CheckTwoDiMenByBatchRow, self.Params);
                                }
                                else
                                {
                                    bool CheckTwoDiMenByBatchCol = false;
                                    string MenuType = "move";
                                    bool CheckTwoDiMenByBatchRow = false;
                                    PublicExcelHandler.CheckBatchDataValidPublic(db, BillTempTable, FileColumns, CheckTwoDiMenByBatchCol, MenuType, CheckTwoDiMenByBatchRow, self.Params);
                                }
                            }
                            else
                            {
                                // These five ids are validated as msell, with the row check on
                                // only for single users.
                                if (MenuId == 1022002 || MenuId == 3001038
                                    || MenuId == 1022005 || MenuId == 3001036
                                    || MenuId == 3001039)
                                { 
                                    if (self.UserType == EnumUserType.Single)
                                    {
                                        bool CheckTwoDiMenByBatchCol = false;
                                        string MenuType = "msell";
                                        bool CheckTwoDiMenByBatchRow = true;
                                        PublicExcelHandler.CheckBatchDataValidPublic(db, BillTempTable, FileColumns, CheckTwoDiMenByBatchCol, MenuType, CheckTwoDiMenByBatchRow, self.Params);
                                    }
                                    else
                                    {
                                        bool CheckTwoDiMenByBatchCol = false;
                                        string MenuType = "msell";
                                        bool CheckTwoDiMenByBatchRow = false;
                                        PublicExcelHandler.CheckBatchDataValidPublic(db, BillTempTable, FileColumns, CheckTwoDiMenByBatchCol, MenuType, CheckTwoDiMenByBatchRow, self.Params);
                                    }
                                }
                                else
                                {
                                    // Any id in none of the lists above is validated as other.
                                    if (self.UserType == EnumUserType.Single)
                                    {
                                        bool CheckTwoDiMenByBatchCol = false;
                                        string MenuType = "other";
                                        bool CheckTwoDiMenByBatchRow = true;
                                        PublicExcelHandler.CheckBatchDataValidPublic(db, BillTempTable, FileColumns, CheckTwoDiMenByBatchCol, MenuType, CheckTwoDiMenByBatchRow, self.Params);
                                    }
                                    else
                                    {
                                        bool CheckTwoDiMenByBatchCol = false;
                                        string MenuType = "other";
                                        bool CheckTwoDiMenByBatchRow = false;
                                        PublicExcelHandler.CheckBatchDataValidPublic(db, BillTempTable, FileColumns, CheckTwoDiMenByBatchCol, MenuType, CheckTwoDiMenByBatchRow, self.Params);
                                    }
                                }
                            }
                        }
                    }
                }

                //二维表权限校验
                if (MenuId == 1021008 || MenuId == 1020113
                        || MenuId == 1020114 || MenuId == 1020117
                        || MenuId == 2001013 || MenuId == 2001014
                        || MenuId == 2001017 || MenuId == 3001021
                        || MenuId == 3001024 || MenuId == 3001023
                        || MenuId == 3001022 || MenuId == 1021009
                        || MenuId == 3001020)
                {
                    //零售权限校验
                    PublicExcelHandler.CheckPowerTwoDiMenByBatchByRetail(db, BillTempTable, self.Params);
                }
                else
                {
                    // Exactly one permission check runs per request. The retail list above adds
                    // the two one-dimensional ids. The else chain then catches the seven produce
                    // ids, then 1023001 to 1023004, then every other id.
                    if (MenuId == 1020106 || MenuId == 1020115
                        || MenuId == 1020107 || MenuId == 1020108
                        || MenuId == 1020109 || MenuId == 1020110
                        || MenuId == 1020111)
                    {
                        //生产权限校验
                        PublicExcelHandler.CheckPowerTwoDiMenByBatchByProduce(db, BillTempTable, self.Params);
                    }
                    else
                    {
                        // These four ids get the outbound permission check, and they appear in no
                        // earlier list of this chain.
                        if (MenuId == 1023001 || MenuId == 1023002
                            || MenuId == 1023003 || MenuId == 1023004)
                        {
                            //出库委托权限校验
                            PublicExcelHandler.CheckPowerTwoDiMenByBatchByOutIndent(db, BillTempTable, self.Params);
                        }
                        else
                        {
                            //其他
                            PublicExcelHandler.CheckPowerTwoDiMenByBatchByOther(db, BillTempTable, self.Params);
                        }
                    }
                }

                //负数数量校验
                if (MenuId == 1020101 || MenuId == 1020102
                    || MenuId == 1020103 || MenuId == 1020104
                    || MenuId == 1020105 || MenuId == 2001004
                    || MenuId == 2001005 || MenuId == 3001001
                    || MenuId == 3001002 || MenuId == 3001005
                    || MenuId == 3001006 || MenuId == 3001007)
                {
                    // Each negative-quantity block pairs a menu list with its own system
                    // parameter, and CheckNumsNegative runs only when that parameter is true.
                    if (self.SystemParams.GetBoolean("P1002001"))
                    {
                        PublicExcelHandler.CheckNumsNegative(db, BillTempTable, self.Params);
                    }
                }
                // The negative-quantity blocks are independent ifs, not an else chain. No id
                // appears in two of these lists, so at most one CheckNumsNegative call runs, and
                // ids in no list skip the check.
                if (MenuId == 1021001 || MenuId == 3001008)
                {
                    if (self.SystemParams.GetBoolean("P1002002"))
                    {
                        PublicExcelHandler.CheckNumsNegative(db, BillTempTable, self.Params);
                    }
                }
                // This is the same pattern gated by P1002003. Its two ids are also in the move
                // validation list.
                if (MenuId == 1022001 || MenuId == 3001017)
                {
                    if (self.SystemParams.GetBoolean("P1002003"))
                    {
                        PublicExcelHandler.CheckNumsNegative(db, BillTempTable, self.Params);
                    }
                }
                // Gated by P1002004. These two ids are a subset of the msell list.
                if (MenuId == 1022002 || MenuId == 3001038)
                {
                    if (self.SystemParams.GetBoolean("P1002004"))
                    {
                        PublicExcelHandler.CheckNumsNegative(db, BillTempTable, self.Params);
                    }
                }
                if (MenuId == 1021002 || MenuId == 3001009)
                {
                    if (self.SystemParams.GetBoolean("P1002028"))
                    {
                        PublicExcelHandler.CheckNumsNegative(db, BillTempTable, self.Params);
                    }
                }
                if (MenuId == 1022003 || MenuId == 3001018)
                {
                    if (self.SystemParams.GetBoolean("P1002026"))
                    {
                        PublicExcelHandler.CheckNumsNegative(db, BillTempTable, self.Params);
                    }
                }
                // These three ids are the same ones that get the depot check below.
                if (MenuId == 1022005 || MenuId == 3001036 || MenuId == 3001039)
                {
                    if (self.SystemParams.GetBoolean("P1002027"))
                    {
                        PublicExcelHandler.CheckNumsNegative(db, BillTempTable, self.Params);
                    }
                }
                // Ids 1023001 and 1023002 here are also in the outbound permission list, but
                // 1023003 and 1023004 are gated by separate parameters below.
                if (MenuId == 1023001 || MenuId == 1023002
                    || MenuId == 2001011 || MenuId == 3001003
                    || MenuId == 3001012 || MenuId == 3001013)
                {
                    if (self.SystemParams.GetBoolean("P1002005"))
                    {
                        PublicExcelHandler.CheckNumsNegative(db, BillTempTable, self.Params);
                    }
                }
                if (MenuId == 1023003 || MenuId == 3001014)
                {
                    if (self.SystemParams.GetBoolean("P1002035"))
                    {
                        PublicExcelHandler.CheckNumsNegative(db, BillTempTable, self.Params);
                    }
                }
                if (MenuId == 1023004 || MenuId == 2001012
                    || MenuId == 3001004 || MenuId == 3001015)
                {
                    if (self.SystemParams.GetBoolean("P1002036"))
                    {
                        PublicExcelHandler.CheckNumsNegative(db, BillTempTable, self.Params);
                    }
                }

                //首选仓库权限校验
                if (MenuId == 1022005 || MenuId == 3001036 || MenuId == 3001039)
                {
                    // This check runs for the same three ids as the P1002027 negative check, gated
                    // independently by P1007007.
                    if (self.SystemParams.GetBoolean("P1007007"))
                    {
                        PublicExcelHandler.CheckDepotParamPower(db, BillTempTable, self.Params);
                    }
                }

                // Commit comes after every check, so any exception above skips it and nothing is
                // committed here.
                db.Commit();

                // Data carries the BillTempTable value that every check above received, so the
                // caller can read the validated bill rows from that table.
                resultData.Data = BillTempTable;
                return resultData;
            }
        }
    }
}
