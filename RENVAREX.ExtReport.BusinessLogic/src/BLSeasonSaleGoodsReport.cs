/*
 * Builds the seasonal goods overview report. ReportRegister parses the request JSON and asks the
 * data-access class for a main temporary table through GetMain, passing it three fresh temp table
 * names. It then reads header rows from that table with GetTemp and the report rows with
 * GetReport. The calls must run in that order, since the table name GetMain returns is the input
 * to both later calls. The header rows also feed GetFields, which appends one column per depot
 * after the fixed columns; rows and columns go back as JSON in Data and MessageInfo.
 */
using Cloud.Public;
using Cloud.Public.Entity;
//声明命名空间
using System.Collections.Generic;
using System.Text;
using System.Data;
namespace RENVAREX.ExtReport.BusinessLogic
{
    /// <summary>
    /// 固定报表-分季节货品情况一览表
    /// </summary>
    [ApiAttr("固定报表-分季节货品情况一览表")]
    public class BLSeasonSaleGoodsReport: BaseBusiness
    {
        /// <summary>
        /// 报表注册
        /// </summary>
        [ApiAttr("report.define.seasonsalegoodsreport.register", "分季节货品情况一览表")]
        public CloudDataEntity ReportRegister()
        {
            // The using block disposes the report handle once the three data-access calls and the
            // response assembly are done.
            using (DbReport df = self.GetDbReport())
            {
                CloudDataEntity datas = new CloudDataEntity();
                RENVAREX.ExtReport.DataAccess.DASeasonSaleGoodsReport da = new DataAccess.DASeasonSaleGoodsReport();
                DbObject data = JsonHelper.JsonToDbObject(self.Data);
                // Three of these generated names are handed to GetMain as its working tables.
                string storename = self.GetTempTable;
                string goodstoreqty = self.GetTempTable;
                string warexgoodsqty = self.GetTempTable;
                string tempname = self.GetTempTable;
                // storemain is the table name GetMain returns; GetTemp and GetReport both work
                // from it rather than from the names passed in.
                string storemain = da.GetMain(df, self.Params, storename, goodstoreqty, warexgoodsqty, data);
                // The same header array goes to GetReport and to GetFields, so the query and the
                // column layout both draw on one depot list.
                DbArray temphead = da.GetTemp(df,self.Params,storemain);
                // this.self.Params is the same Params object used by the earlier calls.
                datas.Data = JsonHelper.ModelToJson(da.GetReport(df, this.self.Params, storemain, temphead, data));

                // The column layout travels in MessageInfo beside the rows in Data.
                datas.MessageInfo = JsonHelper.ModelToJson(this.GetFields(data, temphead));
                datas.Tag = 88;
                return datas;
            }
        }

        /// <summary>
        /// Returns the fixed columns first, then one column per entry in tempname, which receives
        /// the header array from GetTemp.
        /// </summary>
        private List<DevGridViewColumns> GetFields(DbObject data, DbArray tempname)
        {
            List<DevGridViewColumns> fields = new List<DevGridViewColumns>();
            // Fixed columns in display order. GroupTitle places columns under a shared heading:
            // two under arrived at warehouse, two under arrival difference, five franchisee
            // dispatch counts under dispatched, and two shipment columns under a title of two
            // spaces.
            fields.AddRange(new[]
            {
                new DevGridViewColumns()
                {
                    // The serial column has no summary, while every other fixed column uses a
                    // custom summary.
                    FieldName=@"id",
                    Caption=@"序号",
                    Visible=true,
                    Width=60,
                    SummaryItem=SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName=@"st_dh_date",
                    Caption=@"款式上货日期",
                    Visible=true,
                    Width=100,
                    SummaryItem=SummaryItem.Custom
                },
                new DevGridViewColumns()
                {
                    FieldName=@"jmnums",
                    Caption=@"加盟订货数量",
                    Visible=true,
                    Width=100,
                    SummaryItem=SummaryItem.Custom
                },
                new DevGridViewColumns()
                {
                    FieldName=@"zynums",
                    Caption=@"自营及联营上货",
                    Visible=true,
                    Width=100,
                    SummaryItem=SummaryItem.Custom
                },
                new DevGridViewColumns()
                {
                    FieldName=@"style_nums",
                    Caption=@"款式数量",
                    Visible=true,
                    Width=100,
                    SummaryItem=SummaryItem.Custom
                },
                new DevGridViewColumns()
                {
                    FieldName=@"sdnums",
                    Caption=@"首批落单",
                    Visible=true,
                    Width=100,
                    SummaryItem=SummaryItem.Custom
                },
                new DevGridViewColumns()
                {
                    FieldName=@"zdnums",
                    Caption=@"追单数量",
                    Visible=true,
                    Width=100,
                    SummaryItem=SummaryItem.Custom
                },
                new DevGridViewColumns()
                {
                    FieldName=@"ljnums",
                    Caption=@"累计数量",
                    Visible=true,
                    Width=100,
                    SummaryItem=SummaryItem.Custom
                },
                new DevGridViewColumns()
                {
                    FieldName=@"sdc_style_nums",
                    Caption=@"款数",
                    Visible=true,
                    Width=100,
                    SummaryItem=SummaryItem.Custom,
                    GroupTitle="实到仓"
                },
                new DevGridViewColumns()
                {
                    FieldName=@"sdc_nums",
                    Caption=@"入库数量",
                    Visible=true,
                    Width=100,
                    SummaryItem=SummaryItem.Custom,
                        GroupTitle="实到仓"
                },
                new DevGridViewColumns()
                {
                    FieldName=@"cy_style_nums",
                    Caption=@"款数",
                    Visible=true,
                    Width=100,
                    SummaryItem=SummaryItem.Custom,
                        GroupTitle="到仓差异"
                },
                new DevGridViewColumns()
                {
                    FieldName=@"cy_nums",
                    Caption=@"入库数量",
                    Visible=true,
                    Width=100,
                    SummaryItem=SummaryItem.Custom,
                        GroupTitle="到仓差异"
                },
                new DevGridViewColumns()
                {
                    FieldName=@"dhnums",
                    Caption=@"加盟商订货数量",
                    Visible=true,
                    Width=100,
                    SummaryItem=SummaryItem.Custom,
                        GroupTitle="已派"
                },
                new DevGridViewColumns()
                {
                    FieldName=@"bhnums",
                    Caption=@"加盟商补货数量",
                    Visible=true,
                    Width=100,
                    SummaryItem=SummaryItem.Custom,
                        GroupTitle="已派"
                },
                new DevGridViewColumns()
                {
                    FieldName=@"phnums",
                    Caption=@"加盟商铺货数量",
                    Visible=true,
                    Width=100,
                    SummaryItem=SummaryItem.Custom,
                        GroupTitle="已派"
                },
                new DevGridViewColumns()
                {
                    FieldName=@"dxnums",
                    Caption=@"加盟商代销数量",
                    Visible=true,
                    Width=100,
                    SummaryItem=SummaryItem.Custom,
                        GroupTitle="已派"
                },
                new DevGridViewColumns()
                {
                    FieldName=@"mdnums",
                    Caption=@"加盟商买断数量",
                    Visible=true,
                    Width=100,
                    SummaryItem=SummaryItem.Custom,
                        GroupTitle="已派"
                },
                new DevGridViewColumns()
                {
                    FieldName=@"zych_nums",
                    Caption=@"自营出货",
                    Visible=true,
                    Width=100,
                    SummaryItem=SummaryItem.Custom ,
                        GroupTitle="  "
                },
                new DevGridViewColumns()
                {
                    FieldName=@"sdc_nums",
                    Caption=@"总出货",
                    Visible=true,
                    Width=100,
                    SummaryItem=SummaryItem.Custom,
                        GroupTitle="  "
                }
            });
               // Adds one column per header row, so the number of depot columns follows what
               // GetTemp returned; an empty array adds none.
               foreach(DbObject headitem in  tempname)
                {
                    fields.AddRange(new[]
                    {
                        new DevGridViewColumns()
                          {
                                // The field name is the depot_id value itself and the caption is
                                // depot_name. string.Format with {0} turns a null value into an
                                // empty string instead of throwing. All depot columns share a
                                // title of three spaces, which is a different string from the
                                // two-space title on the shipment columns.
                                FieldName=string.Format(@"{0}",headitem.GetString("depot_id")),
                                Caption=string.Format(@"{0}",headitem.GetString("depot_name")),
                                Visible=true,
                                Width=100,
                                SummaryItem=SummaryItem.Custom ,
                                 GroupTitle="   "
                            }
                    });
                }

            return fields;
        }
    }
}
