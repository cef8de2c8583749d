/*
 * Serves three shipment report endpoints. Each one returns the rows in Data and a matching grid
 * column layout in MessageInfo. Every endpoint parses the request's Data JSON into a DbObject,
 * calls a DASellOutMsellReport query with the raw Params and a temp table name, and then builds
 * its layout from the same object's "summary" value. The first endpoint's query also returns,
 * through an out parameter, a list of month rows. GetFields turns each of those into three
 * month-specific columns, so the query has to run before the layout is built. The other two
 * endpoints have fixed column sets apart from the optional depot pair.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cloud.Public.Entity;
using RENVAREX.ExtReport.DataAccess;
using Cloud.Public;

namespace RENVAREX.ExtReport.BusinessLogic
{
    [ApiAttr("固定报表-库存销售报表")]
   public class BLSellOutMsellReport : BaseBusiness
    {
        /// <summary>
        /// First endpoint. Its column count is not fixed, because it depends on how many months
        /// GetRepot reports.
        /// </summary>
        [ApiAttr("report.define.selloutmsell.register", "发货包含退货报表4")]
        public CloudDataEntity ReportRegister()
        {
            // The connection is disposed only after the return value has been built, so all the
            // work happens while it is open.
            using (DbReport db = self.GetDbReport())
            {
                CloudDataEntity cde = new CloudDataEntity();
                DASellOutMsellReport das = new DASellOutMsellReport();
                string tabName = self.GetTempTable;
                // months is unassigned until GetRepot fills it through the out parameter. The C#
                // compiler rejects passing it to GetFields before that call, which enforces the
                // query-then-layout order.
                Cloud.Public.DbArray months;
                Cloud.Public.DbObject data = Cloud.Public.JsonHelper.JsonToDbObject(self.Data);
                // Besides the rows, GetRepot also yields the month list that GetFields needs to
                // name the per-month columns.
                cde.Data = JsonHelper.ModelToJson(das.GetRepot(db, self.Params, tabName, data, out months));
                // The layout receives both the month list and the parsed request, so its dynamic
                // column names match the keys GetRepot put into the rows.
                cde.MessageInfo = JsonHelper.ModelToJson(this.GetFields(months,data));
                // Tag is set to the same fixed value 88 used by every report method in this
                // document.
                cde.Tag = 88;
                return cde;
            }
        }

        /// <summary>
        /// Builds the columns in display order. It adds id and the settlement party pair, then the
        /// receiving location pair when "summary" is below SummaryColor, then three overall totals,
        /// and then three columns for each month row in dba. For example, two months with a low
        /// summary level give 3 + 2 + 3 + 2 × 3 = 14 columns. At SummaryColor or above, the same
        /// two months give 12.
        /// </summary>
        private List<DevGridViewColumns> GetFields(Cloud.Public.DbArray dba, Cloud.Public.DbObject data)
        {
            List<DevGridViewColumns> columns = new List<DevGridViewColumns>();
            columns.AddRange(new DevGridViewColumns[]
            {
               new   DevGridViewColumns()
               {
                    // FieldName values must match the row keys produced by GetRepot. The id column
                    // counts rows in its footer rather than summing them.
                    FieldName = "id",
                    Caption = "序号",
                    Visible = true,
                    Width = 60,
                    SummaryItem = SummaryItem.Count
               },
              new DevGridViewColumns()
              {
                    FieldName = "merchant_code",
                    Caption = "结算方编码",
                    Visible = true,
                    Width = 100,
                    SummaryItem = SummaryItem.None
              },
               new DevGridViewColumns()
                {
                    FieldName = "merchant_name",
                    Caption = "结算方名称",
                    Visible = true,
                    Width = 100,
                    SummaryItem = SummaryItem.None
                },
            });

            // The comparison is numeric against the SummaryColor value. Every summary value below
            // it shows location columns, and SummaryColor or higher omits them.
            if (data.GetInt16("summary") < (int)enumReportSummaryType.SummaryColor)
            {
                columns.AddRange(new DevGridViewColumns[]
                {
                 new DevGridViewColumns()
                {
                   FieldName = "depot_code",
                    Caption = "收货地编码",
                    Visible = true,
                    Width = 100,
                    SummaryItem = SummaryItem.None
                },
               new DevGridViewColumns()
                {
                    FieldName = "depot_name",
                    Caption = "收货地名称",
                    Visible = true,
                    Width = 100,
                    SummaryItem = SummaryItem.None
                }
                });
            }

            // These unsuffixed columns hold the totals for all months together and are always
            // present. They come before the per-month groups.
            columns.AddRange(new DevGridViewColumns[]
            {
                new DevGridViewColumns()
                {
                    FieldName = "nums",
                    Caption = "净发数量",
                    Visible = true,
                    Width =100,
                    SummaryItem = SummaryItem.Sum
                },
               new DevGridViewColumns()
                {
                    FieldName = "xpsums",
                    Caption = "现价金额",
                    Visible = true,
                    Width = 80,
                    SummaryItem = SummaryItem.Sum
                },
                new DevGridViewColumns()
                {
                    FieldName = "spsums",
                    Caption = "结算价金额",
                    Visible = true,
                    Width = 80,
                    SummaryItem = SummaryItem.Sum
                }

            });

            // Each month row adds three columns whose FieldName is the base name joined to its
            // st_month text. A month whose st_month is "05" yields nums05, xpsums05 and spsums05,
            // all grouped under the header "05". An empty dba adds no columns, and two months with
            // the same st_month would produce duplicate FieldNames.
            foreach (Cloud.Public.DbObject month in dba)
            {
                // Inside each group the captions repeat the total captions, because GroupTitle is
                // what tells the months apart.
                columns.Add(new DevGridViewColumns()
                {
                    FieldName = "nums"+ month.GetString("st_month"),
                    Caption = "净发数量",
                    Visible = true,
                    Width = 80,
                    SummaryItem = SummaryItem.Sum,
                    GroupTitle = month.GetString("st_month")
                });

                columns.Add(new DevGridViewColumns()
                {
                    FieldName = "xpsums"+ month.GetString("st_month"),
                    Caption = "现价金额",
                    Visible = true,
                    Width = 80,
                    SummaryItem = SummaryItem.Sum,
                    GroupTitle = month.GetString("st_month")
                });
                // The order inside each group is always quantity, current price amount, then
                // settlement price amount.
                columns.Add(new DevGridViewColumns()
                {
                    FieldName = "spsums"+ month.GetString("st_month"),
                    Caption = "结算价金额",
                    Visible = true,
                    Width = 80,
                    SummaryItem = SummaryItem.Sum,
                    GroupTitle = month.GetString("st_month")
                });
            }
            // The month groups follow the order of the rows in dba.
            return columns;
        }

        /// <summary>
        /// Second endpoint. GetRepot2 takes the parsed data before the temp table name, the reverse
        /// of GetRepot's argument order, and it returns no month list.
        /// </summary>
        [ApiAttr("report.define.selloutmsell2.register", "发货包含退货报表3")]
        public CloudDataEntity ReportRegister2()
        {
            using (DbReport db = self.GetDbReport())
            {
                CloudDataEntity cde = new CloudDataEntity();
                DASellOutMsellReport das = new DASellOutMsellReport();
                string tabName = self.GetTempTable;

                Cloud.Public.DbObject data = Cloud.Public.JsonHelper.JsonToDbObject(self.Data);
                // Rows are serialized while the connection is still open.
                cde.Data = JsonHelper.ModelToJson(das.GetRepot2(db, self.Params, data, tabName));
                // The layout depends only on the parsed request, so it has a fixed set of columns
                // for each summary level.
                cde.MessageInfo = JsonHelper.ModelToJson(this.GetFields2(data));
                cde.Tag = 88;
                return cde;
            }
        }


        /// <summary>
        /// Produces id, the receiving settlement party pair, the optional location pair, and seven
        /// descriptive and measure columns. That is 12 columns when "summary" is below SummaryColor
        /// and 10 otherwise.
        /// </summary>
        private List<DevGridViewColumns> GetFields2(Cloud.Public.DbObject data)
        {
            List<DevGridViewColumns> columns = new List<DevGridViewColumns>();
            columns.AddRange(new DevGridViewColumns[]
            {
               new   DevGridViewColumns()
               {
                    FieldName = "id",
                    Caption = "序号",
                    Visible = true,
                    Width = 60,
                    SummaryItem = SummaryItem.Count
               }
            });

            // The field names carry an s prefix, so they must match the keys returned by GetRepot2
            // and not the unprefixed names used by GetFields.
            columns.AddRange(new DevGridViewColumns[]
           {
              new DevGridViewColumns()
              {
                    FieldName = "smerchant_code",
                    Caption = "收货结算方编码",
                    Visible = true,
                    Width = 100,
                    SummaryItem = SummaryItem.None
              },
               new DevGridViewColumns()
                {
                    FieldName = "smerchant_name",
                    Caption = "收货结算方名称",
                    Visible = true,
                    Width = 100,
                    SummaryItem = SummaryItem.None
                },
            });

            // The same numeric test as GetFields: the location columns appear only for summary
            // values below SummaryColor.
            if (data.GetInt16("summary") < (int)enumReportSummaryType.SummaryColor)
            {
                columns.AddRange(new DevGridViewColumns[]
                {
                 new DevGridViewColumns()
                {
                   FieldName = "sdepot_code",
                    Caption = "收货地编码",
                    Visible = true,
                    Width = 100,
                    SummaryItem = SummaryItem.None
                },
               new DevGridViewColumns()
                {
                    FieldName = "sdepot_name",
                    Caption = "收货地名称",
                    Visible = true,
                    Width = 100,
                    SummaryItem = SummaryItem.None
                }
                });
            }

            // Type, shipment year and month, and style year and season are grouping labels with no
            // footer. Only nums and spsums are summed.
            columns.AddRange(new DevGridViewColumns[]
            {
               new DevGridViewColumns()
                {
                    FieldName = "selltype",
                    Caption = "发货类型",
                    Visible = true,
                    Width = 100,
                    SummaryItem = SummaryItem.None
                },
               new DevGridViewColumns()
                {
                    FieldName = "years",
                    Caption = "发货年份",
                    Visible = true,
                    Width = 100,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "months",
                    Caption = "发货月份",
                    Visible = true,
                    Width = 100,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "style_years",
                    Caption = "款式年份",
                    Visible = true,
                    Width = 100,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "style_months",
                    Caption = "款式季节",
                    Visible = true,
                    Width = 100,
                    SummaryItem = SummaryItem.None
                },
               new DevGridViewColumns()
                {
                    FieldName = "nums",
                    Caption = "净发数量",
                    Visible = true,
                    Width =100,
                    SummaryItem = SummaryItem.Sum
                },
                new DevGridViewColumns()
                {
                    FieldName = "spsums",
                    Caption = "结算金额",
                    Visible = true,
                    Width = 80,
                    SummaryItem = SummaryItem.Sum
                }
            });

            // Example: a summary value below SummaryColor gives id, smerchant_code,
            // smerchant_name, sdepot_code, sdepot_name, selltype, years, months, style_years,
            // style_months, nums, spsums.
            return columns;
        }



        /// <summary>
        /// Third endpoint. It has the same structure as ReportRegister2 but calls GetRepot3 and
        /// builds its layout with GetFields3.
        /// </summary>
        [ApiAttr("report.define.selloutmsell3.register", "发货包含退货报表2")]
        public CloudDataEntity ReportRegister3()
        {
            using (DbReport db = self.GetDbReport())
            {
                CloudDataEntity cde = new CloudDataEntity();
                DASellOutMsellReport das = new DASellOutMsellReport();
                string tabName = self.GetTempTable;

                Cloud.Public.DbObject data = Cloud.Public.JsonHelper.JsonToDbObject(self.Data);
                // GetRepot3 uses the same argument order as GetRepot2: parsed data first, then the
                // temp table name.
                cde.Data = JsonHelper.ModelToJson(das.GetRepot3(db, self.Params, data, tabName));
                cde.MessageInfo = JsonHelper.ModelToJson(this.GetFields3(data));
                cde.Tag = 88;
                return cde;
            }
        }

        /// <summary>
        /// Produces id, the settlement party pair, the optional location pair, and six type,
        /// category and measure columns. That is 11 columns when "summary" is below SummaryColor
        /// and 9 otherwise.
        /// </summary>
        private List<DevGridViewColumns> GetFields3(Cloud.Public.DbObject data)
        {
            List<DevGridViewColumns> columns = new List<DevGridViewColumns>();
            columns.AddRange(new DevGridViewColumns[]
            {
               new   DevGridViewColumns()
               {
                    // The party columns here use the unprefixed merchant_code and merchant_name
                    // keys, while the location columns below use the s-prefixed keys. Each must
                    // match the keys in GetRepot3's rows.
                    FieldName = "id",
                    Caption = "序号",
                    Visible = true,
                    Width = 60,
                    SummaryItem = SummaryItem.Count
               },
              new DevGridViewColumns()
              {
                    FieldName = "merchant_code",
                    Caption = "收货结算方编码",
                    Visible = true,
                    Width = 100,
                    SummaryItem = SummaryItem.None
              },
               new DevGridViewColumns()
                {
                    FieldName = "merchant_name",
                    Caption = "收货结算方名称",
                    Visible = true,
                    Width = 100,
                    SummaryItem = SummaryItem.None
                },
            });

            // The location pair is included only for summary values below SummaryColor, as in the
            // other two layouts.
            if (data.GetInt16("summary") < (int)enumReportSummaryType.SummaryColor)
            {
                columns.AddRange(new DevGridViewColumns[]
                {
                 new DevGridViewColumns()
                {
                   FieldName = "sdepot_code",
                    Caption = "收货地编码",
                    Visible = true,
                    Width = 100,
                    SummaryItem = SummaryItem.None
                },
               new DevGridViewColumns()
                {
                    FieldName = "sdepot_name",
                    Caption = "收货地名称",
                    Visible = true,
                    Width = 100,
                    SummaryItem = SummaryItem.None
                }
                });
            }

            // disc has no footer, because adding discount rates across rows gives no meaningful
            // total. nums, xpsums and spsums are summed.
            columns.AddRange(new DevGridViewColumns[]
            {
               new DevGridViewColumns()
                {
                    FieldName = "selltype",
                    Caption = "销售类型",
                    Visible = true,
                    Width = 80,
                    SummaryItem = SummaryItem.None
                },
               new DevGridViewColumns()
                {
                    FieldName = "st_xl",
                    Caption = "款式小类",
                    Visible = true,
                    Width = 100,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "nums",
                    Caption = "净发数量",
                    Visible = true,
                    Width =100,
                    SummaryItem = SummaryItem.Sum
                },
               new DevGridViewColumns()
                {
                    FieldName = "disc",
                    Caption = "折扣",
                    Visible = true,
                    Width = 100,
                    SummaryItem = SummaryItem.None
                },
               new DevGridViewColumns()
                {
                    FieldName = "xpsums",
                    Caption = "现价金额",
                    Visible = true,
                    Width = 100,
                    SummaryItem = SummaryItem.Sum
                },
                new DevGridViewColumns()
                {
                    FieldName = "spsums",
                    Caption = "结算金额",
                    Visible = true,
                    Width = 100,
                    SummaryItem = SummaryItem.Sum
                }
            });

            // With SummaryColor or above, the layout is id, merchant_code, merchant_name,
            // selltype, st_xl, nums, disc, xpsums, spsums.
            return columns;
        }
    }
}
