/*
 * Serves one report endpoint that returns both the report rows and the grid column layout that
 * shows them. The request's Data JSON is parsed once into a DbObject. That object goes with the
 * raw Params and a temp table name to DASeasonStickGoods.GetRepot, and the rows it returns are
 * serialized into Data. GetFields reads the same object's "summary" value to build the column
 * list, which is serialized into MessageInfo. Because one parsed object drives both the query and
 * the layout, the column set always matches the grouping level that was requested.
 */
using System.Collections.Generic;
using Cloud.Public.Entity;
using RENVAREX.ExtReport.DataAccess;
using Cloud.Public;
using System.Data;

namespace RENVAREX.ExtReport.BusinessLogic
{
    [ApiAttr("固定报表-分季节销存比表")]
    public class BLSeasonStickGoods : BaseBusiness
    {
        /// <summary>
        /// Returns rows as JSON in Data and the matching column definitions as JSON in MessageInfo,
        /// so the caller needs nothing else to render the grid.
        /// </summary>
        [ApiAttr("report.define.seasonstickgoods.register", "季上货统计报表")]
        public CloudDataEntity ReportRegister()
        {
            // The report connection is disposed when the using block exits, and that happens after
            // the return value is built. Both the query and the serialization must therefore run
            // inside the block.
            using (DbReport db = self.GetDbReport())
            {
                CloudDataEntity cde = new CloudDataEntity();
                DASeasonStickGoods das = new DASeasonStickGoods();
                // Three temp table names are taken from self.GetTempTable. tabName2 is the one
                // passed to GetRepot.
                string tabName = self.GetTempTable;
                string tabName2 = self.GetTempTable;
                string tabName3 = self.GetTempTable;
                // Parsed once and shared by GetRepot and GetFields, so both see the same "summary"
                // level.
                DbObject data = JsonHelper.JsonToDbObject(self.Data);  
                // The rows are serialized right away, while the connection is still open.
                cde.Data = JsonHelper.ModelToJson(das.GetRepot(db, self.Params, tabName2, data));
                cde.MessageInfo = JsonHelper.ModelToJson(this.GetFields(data));
                // Tag is set to the fixed value 88, the same constant used by the other report
                // methods in this document.
                cde.Tag = 88;
                return cde;
            }
        }

        /// <summary>
        /// Builds the column layout in display order, because each AddRange appends to the end of
        /// the list. Every layout starts with three style columns. It adds two color columns when
        /// "summary" is SummaryColor or SummarySize, then two size columns only for SummarySize,
        /// and finally eleven measure columns. For example, SummarySize gives 3 + 2 + 2 + 11 = 18
        /// columns, SummaryColor gives 16, and any other value gives 14.
        /// </summary>
        private List<DevGridViewColumns> GetFields(DbObject data)
        {
            List<DevGridViewColumns> columns = new List<DevGridViewColumns>();
           
            columns.AddRange(new DevGridViewColumns[]
            {
               new   DevGridViewColumns()
               {
                    // Each FieldName must equal a key in the row objects returned by GetRepot, or
                    // the column stays empty. The id column counts rows in its footer instead of
                    // summing them.
                    FieldName = "id",
                    Caption = "序号",
                    Visible = true,
                    Width = 60,
                    SummaryItem = SummaryItem.Count
               },
              new   DevGridViewColumns()
              {
                   FieldName = "styleid",
                    Caption = "款式编号",
                    Visible = true,
                    Width = 120,
                    SummaryItem = SummaryItem.None
              },

              new   DevGridViewColumns()
              {
                   FieldName = "s_name",
                    Caption = "款式名称",
                    Visible = true,
                    Width = 80,
                    SummaryItem = SummaryItem.None
              }
            });

            // Color columns are added for both SummaryColor and SummarySize, so rows grouped by
            // size still show their color.
            if (data.GetInt16("summary")== (int)enumReportSummaryType.SummaryColor || data.GetInt16("summary") == (int)enumReportSummaryType.SummarySize)
            {
                columns.AddRange(new DevGridViewColumns[]
                    {
                          new DevGridViewColumns()
                        {
                             FieldName = "colorid",
                             Caption = "颜色编号",
                             Visible = true,
                             Width = 80,
                             SummaryItem = SummaryItem.None
                         },

                        new DevGridViewColumns()
                        {
                             FieldName = "colorname",
                             Caption = "颜色名称",
                             Visible = true,
                             Width = 80,
                             SummaryItem = SummaryItem.None
                         }
                    });
            }

            // This test runs after the color block, so the size columns always sit to the right of
            // the color columns.
            if (data.GetInt16("summary") == (int)enumReportSummaryType.SummarySize)
            {
                columns.AddRange(new DevGridViewColumns[]
                {
                    new DevGridViewColumns()
                    {
                        FieldName = "sizeid",
                        Caption = "尺码编号",
                        Visible = true,
                        Width = 80,
                        SummaryItem = SummaryItem.None
                    },
                    new DevGridViewColumns()
                    {
                        FieldName = "sizename",
                        Caption = "尺码名称",
                        Visible = true,
                        Width = 80,
                        SummaryItem = SummaryItem.None
                    }
                });
            }

            // These measure columns are appended at every summary level. All of them show a footer
            // sum except stockretailrate. That column is a ratio, and the sum of per-row ratios
            // would not equal the ratio of the totals.
            columns.AddRange(new DevGridViewColumns[]
            {
               new   DevGridViewColumns()
               {
                    FieldName = "plannums",
                    Caption = "总计划数",
                    Visible = true,
                    Width = 80,
                    SummaryItem = SummaryItem.Sum
               },
              new   DevGridViewColumns()
              {
                  
                    FieldName = "indepotnums",
                    Caption = "总入库数",
                    Visible = true,
                    Width =80 ,
                    SummaryItem = SummaryItem.Sum
              },
               new   DevGridViewColumns()
                {
                    
                    FieldName = "planskednums",
                    Caption = "总实裁数",
                    Visible = true,
                    Width = 80,
                    SummaryItem = SummaryItem.Sum
                },

                new   DevGridViewColumns()
                {
                    FieldName = "rkdiff",
                    Caption = "入库差异",
                    Visible = true,
                    Width = 80,
                    SummaryItem = SummaryItem.Sum
                },
               new   DevGridViewColumns()
                {
                    FieldName = "joinoutgoodsnums",
                    Caption = "加盟总出货",
                    Visible = true,
                    Width = 80,
                    SummaryItem = SummaryItem.Sum
                },
               new   DevGridViewColumns()
                {
                    FieldName = "sellnums",
                    Caption = "自营出货",
                    Visible = true,
                    Width = 80,
                    SummaryItem = SummaryItem.Sum
                },
              new   DevGridViewColumns()
                {
                    
                    FieldName = "retailnums",
                    Caption = "自营销售",
                    Visible = true,
                    Width = 80,
                    SummaryItem = SummaryItem.Sum
                },
                new   DevGridViewColumns()
                {
                    FieldName = "stocknums",
                    Caption = "目前库存",
                    Visible = true,
                    Width = 80,
                    SummaryItem = SummaryItem.Sum
                },
              new   DevGridViewColumns()
                {
                    
                    FieldName = "zfdstocknums",
                    Caption = "目前总仓/分货仓/订货仓库存",
                    Visible = true,
                    Width = 180,
                    SummaryItem = SummaryItem.Sum
                },
                new   DevGridViewColumns()
                {
                    FieldName = "stockretailrate",
                    Caption = "自营销存比",
                    Visible = true,
                    Width = 80,
                    SummaryItem = SummaryItem.None
                },
               new   DevGridViewColumns()
                {
                    
                    FieldName = "notindentnums",
                    Caption = "已下单未入库数量",
                    Visible = true,
                    Width = 120,
                    SummaryItem = SummaryItem.Sum
                }
            });
            // With SummaryColor the result ends as id, styleid, s_name, colorid, colorname,
            // followed by the eleven measures.
            return columns;
        }

    }
}
