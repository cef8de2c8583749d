/*
 * Builds the response for the seasonal sell-through report. ReportRegister reserves several temp
 * table names, parses the request JSON, and passes the names and parsed data to
 * DASeasonSaleStockrate.GetRepot for the rows. It then serialises the column layout from GetFields
 * into MessageInfo. Unlike the goods price report, the layout depends on the request. Its
 * "summary" value decides whether colour and size columns sit between the style columns and the
 * figure columns.
 */
using System.Collections.Generic;
using System.Data;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.ExtReport.DataAccess;

namespace RENVAREX.ExtReport.BusinessLogic
{
    /// <summary>
    /// 分季节销存比表    
    /// </summary>
    [ApiAttr("固定报表-分季节销存比表")]
    public class BLSeasonSaleStockrate : BaseBusiness
    {
        /// <summary>
        /// 报表注册
        /// </summary>
        [ApiAttr("report.define.seasonsalestockrate.register", "分季节销存比表")]
        public CloudDataEntity ReportRegister()
        {
            using (DbReport dbReport = self.GetDbReport())
            {
                CloudDataEntity model = new CloudDataEntity();
                DASeasonSaleStockrate da = new DASeasonSaleStockrate();
                string tempGoodsTableName = self.GetTempTable; //暂存表
                string tempcolor = self.GetTempTable;
                string tempsize = self.GetTempTable;
                string tempjhTable = self.GetTempTable;     //计划数量
                string tempxsTable = self.GetTempTable;     //销售数量
                string temprkTable = self.GetTempTable;     //入库数量

                DbObject data = JsonHelper.JsonToDbObject(self.Data);
                // GetRepot receives five temp table names as strings, in the order colour, size,
                // plan, sales, inbound. The compiler cannot catch a swap between them, so the
                // argument order must stay aligned with GetRepot's parameters.
                model.Data = JsonHelper.ModelToJson(da.GetRepot(dbReport, self.Params, tempcolor, tempsize, tempjhTable, tempxsTable, temprkTable, data));
                // GetFields reads the same parsed data, so the header's grouping level follows the
                // same "summary" value that GetRepot receives.
                model.MessageInfo = JsonHelper.ModelToJson(GetFields(data));

                model.Tag = 88;

                return model;
            }
        }

        /// <summary>
        /// 获取表头
        /// </summary>
        private List<DevGridViewColumns> GetFields(DbObject data)
        {
            List<DevGridViewColumns> fields = new List<DevGridViewColumns>();

            DevGridViewColumns[] fieldStyleArray = new DevGridViewColumns[] //货品表字段
            {
                new DevGridViewColumns{FieldName="xh",Caption="序号",Visible=true, Width=60,SummaryItem= SummaryItem.Count },
                new DevGridViewColumns{FieldName="styleid",Caption="款式编号",Visible=true, Width=120,SummaryItem= SummaryItem.None },
                new DevGridViewColumns{FieldName="s_name",Caption="款式名称",Visible=true, Width=80,SummaryItem= SummaryItem.None },
            };
            fields.AddRange(fieldStyleArray);

            // SummaryColor adds the colour id and name columns. SummarySize also passes this
            // check, so the size level always includes colour as well. Any other summary value
            // leaves only xh, styleid and s_name before the figures.
            if (data.GetInt16("summary") == (int)enumReportSummaryType.SummaryColor || data.GetInt16("summary") == (int)enumReportSummaryType.SummarySize)
            {
                fields.AddRange(new DevGridViewColumns[] //表字段
                {
                    new DevGridViewColumns{FieldName="colorid",Caption="颜色编号",Visible=true, Width=80,SummaryItem= SummaryItem.None },
                    new DevGridViewColumns{FieldName="colorname",Caption="颜色名称",Visible=true, Width=80,SummaryItem= SummaryItem.None },
                });
            }
            // This check is separate from the one above so that sizeid is appended after the
            // colour columns. With summary equal to SummarySize, the layout is 3 style, 2 colour,
            // 1 size and 11 figure columns, 17 in total. SummaryColor gives 16 columns, and any
            // other value gives 14.
            if (data.GetInt16("summary") == (int)enumReportSummaryType.SummarySize)
            {
                fields.AddRange(new DevGridViewColumns[] //表字段
                {
                    new DevGridViewColumns{FieldName="sizeid",Caption="尺码编号",Visible=true, Width=80,SummaryItem= SummaryItem.None },
                });
            }
            // Every figure column shows a footer sum except xcb, the sell-through ratio, because
            // adding ratios across rows gives no meaningful total. The xh column counts rows
            // instead.
            DevGridViewColumns[] fieldSalesArray = new DevGridViewColumns[] //销售表字段
            {
                new DevGridViewColumns{FieldName="jhs",  Caption="总计划数",Visible=true, Width=80,SummaryItem= SummaryItem.Sum },
                new DevGridViewColumns{FieldName="rks",  Caption="总入库数",Visible=true, Width=80,SummaryItem= SummaryItem.Sum },
                new DevGridViewColumns{FieldName="scs",  Caption="总实裁数",Visible=true, Width=80,SummaryItem= SummaryItem.Sum },
                new DevGridViewColumns{FieldName="rkcy",  Caption="入库差异",Visible=true, Width=80,SummaryItem= SummaryItem.Sum },
                new DevGridViewColumns{FieldName="jmch",  Caption="加盟总出货",Visible=true, Width=80,SummaryItem= SummaryItem.Sum },
                new DevGridViewColumns{FieldName="zych",  Caption="自营出货",Visible=true, Width=80,SummaryItem= SummaryItem.Sum },
                new DevGridViewColumns{FieldName="zyxs",  Caption="自营销售",Visible=true, Width=80,SummaryItem= SummaryItem.Sum },
                new DevGridViewColumns{FieldName="kc",  Caption="目前库存",Visible=true, Width=80,SummaryItem= SummaryItem.Sum },
                new DevGridViewColumns{FieldName="zkc",  Caption="目前总仓/分货仓/订货仓库存",Visible=true, Width=180,SummaryItem= SummaryItem.Sum },
                new DevGridViewColumns{FieldName="xcb",  Caption="自营销存比",Visible=true, Width=80,SummaryItem= SummaryItem.None },
                new DevGridViewColumns{FieldName="yxdwrk",  Caption="已下单未入库数量",Visible=true, Width=120,SummaryItem= SummaryItem.Sum },
            };
            fields.AddRange(fieldSalesArray);

            return fields;
        }
    }
}
