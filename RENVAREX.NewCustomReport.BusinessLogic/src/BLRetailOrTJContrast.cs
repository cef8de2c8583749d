/*
 * Serves the fixed sales-versus-price-adjustment comparison report. The API entry reads the date
 * range and two checkbox flags from the request. It hands them, with the request parameters and a
 * temp table name, to DARetailOrTJContrast.GetReport and returns the rows serialized into Data.
 * The same response carries the column layout built by GetFields in MessageInfo, so the client
 * gets rows and grid definition in one call. Each request opens and disposes its own DbReport.
 */
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.NewCustomReport.DataAccess;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    [ApiAttr(remark = "固定报表-销售与调价对照报表")]
    public class BLRetailOrTJContrast : BaseBusiness
    {
        /// <summary>
        /// Entry point registered under the type string in the attribute. Every filter is read as
        /// raw text and passed through unchanged, and the dates are not parsed or checked here, so
        /// any format rules belong to GetReport.
        /// </summary>
        [ApiAttr(remark = "销售与调价对照报表", type = "report.newcustom.retailortj.contrast")]
        public CloudDataEntity ReportRegister()
        {
            // The report connection exists only inside this block. Both the query and its JSON
            // serialization run before the block ends, so the result is fully built while the
            // connection is still open.
            using (DbReport report = self.GetDbReport())
            {
                CloudDataEntity returnData = new CloudDataEntity();
                DARetailOrTJContrast dbHandle = new DARetailOrTJContrast();
                //查询主体
                string date_start = self.Get("filter_datestar").Value;
                string date_end = self.Get("filter_dateend").Value;
                // Both flags are forwarded as their raw string values, and any meaning attached to
                // a given value is decided inside GetReport.
                string checkBoxgc = self.Get("checkBoxgc").Value;//一吕汇总 0表示选中
                string checkBoxdy = self.Get("checkBoxdy").Value;//调用过程   0
                DbObject dbObject = JsonHelper.JsonToDbObject(self.Data);

                // The temporary table name comes from the request context and goes to the data
                // layer together with the filters.
                string tablename = self.GetTempTable;

                // self.Params is passed as well, so GetReport can see request parameters beyond
                // the four read above.
                returnData.Data = JsonHelper.ModelToJson(dbHandle.GetReport(report, self.Params, tablename, date_start, date_end, checkBoxgc, checkBoxdy));
                // The column layout travels in MessageInfo rather than Data, so one response
                // delivers both the rows and their grid definition.
                returnData.MessageInfo = JsonHelper.ModelToJson(GetFields());
                returnData.Tag = 88;
                return returnData;
            }
        }

        /// <summary>
        /// Builds the fixed column list. It does not depend on the request, so every call returns
        /// the same 29 columns in this order.
        /// </summary>
        private List<DevGridViewColumns> GetFields()
        {
            List<DevGridViewColumns> _dgvcSystemSet = new List<DevGridViewColumns>();

            // The first twelve columns identify the sale line and carry no GroupTitle. The
            // captions 销售单价, 销售现价, 折扣 and 结算价 repeat under 实际销售表 and under 调价表, so only the
            // GroupTitle and FieldName tell the two sets apart. Every column uses
            // SummaryItem.None, so no column requests a total.
            _dgvcSystemSet.AddRange(new DevGridViewColumns[] {
                  new DevGridViewColumns(){ FieldName = "xuhao",Caption = "序号",Visible = true,Width = 60,SummaryItem = SummaryItem.None},
                  new DevGridViewColumns(){ FieldName = "sure_date",Caption = "销售日期",Visible = true,Width = 100,SummaryItem = SummaryItem.None},
                  new DevGridViewColumns(){ FieldName = "retail_code",Caption = "销售单号",Visible = true,Width = 160,SummaryItem = SummaryItem.None},
                  new DevGridViewColumns(){ FieldName = "depotid",Caption = "店铺编码",Visible = true,Width = 100,SummaryItem = SummaryItem.None},
                  new DevGridViewColumns(){ FieldName = "depot_name",Caption = "店铺名称",Visible = true,Width = 100,SummaryItem = SummaryItem.None},
                  new DevGridViewColumns(){ FieldName = "styleid",Caption = "款式编号",Visible = true,Width = 100,SummaryItem = SummaryItem.None},
                  new DevGridViewColumns(){ FieldName = "style_name",Caption = "款式名称",Visible = true,Width = 100,SummaryItem = SummaryItem.None},
                  new DevGridViewColumns(){ FieldName = "clothingid",Caption = "货品编号",Visible = true,Width = 100,SummaryItem = SummaryItem.None},
                  new DevGridViewColumns(){ FieldName = "colorid",Caption = "颜色编码",Visible = true,Width = 80,SummaryItem = SummaryItem.None},
                  new DevGridViewColumns(){ FieldName = "colorname",Caption = "颜色名称",Visible = true,Width = 80,SummaryItem = SummaryItem.None},
                  new DevGridViewColumns(){ FieldName = "sizeid",Caption = "尺码",Visible = true,Width = 80,SummaryItem = SummaryItem.None},
                  new DevGridViewColumns(){ FieldName = "j_cost",Caption = "成本价",Visible = true,Width = 80,SummaryItem = SummaryItem.None},
                  new DevGridViewColumns(){ FieldName = "rej_price", Caption="销售单价", Visible=true, Width=100, SummaryItem= SummaryItem.None,GroupTitle="实际销售表"},
                  new DevGridViewColumns(){ FieldName = "rex_price", Caption="销售现价", Visible=true, Width=100, SummaryItem= SummaryItem.None,GroupTitle="实际销售表"},
                  new DevGridViewColumns(){ FieldName = "rediscount", Caption="折扣", Visible=true, Width=100, SummaryItem= SummaryItem.None,GroupTitle="实际销售表"},
                  new DevGridViewColumns(){ FieldName = "res_price", Caption="结算价", Visible=true, Width=100, SummaryItem= SummaryItem.None,GroupTitle="实际销售表"},
                  new DevGridViewColumns(){ FieldName = "renums", Caption="数量", Visible=true, Width=100, SummaryItem= SummaryItem.None,GroupTitle="实际销售表"},
                  new DevGridViewColumns(){ FieldName = "tjj_price", Caption="销售单价", Visible=true, Width=100, SummaryItem= SummaryItem.None,GroupTitle="调价表"},
                  new DevGridViewColumns(){ FieldName = "tjx_price", Caption="销售现价", Visible=true, Width=100, SummaryItem= SummaryItem.None,GroupTitle="调价表"},
                  new DevGridViewColumns(){ FieldName = "tjdiscount", Caption="折扣", Visible=true, Width=100, SummaryItem= SummaryItem.None,GroupTitle="调价表"},
                  new DevGridViewColumns(){ FieldName = "tjs_price", Caption="结算价", Visible=true, Width=100, SummaryItem= SummaryItem.None,GroupTitle="调价表"},
                  new DevGridViewColumns(){ FieldName = "xssums", Caption="实销金额", Visible=true, Width=100, SummaryItem= SummaryItem.None,GroupTitle="差异表"},
                  new DevGridViewColumns(){ FieldName = "tjsums", Caption="调价金额", Visible=true, Width=100, SummaryItem= SummaryItem.None,GroupTitle="差异表"},
                  new DevGridViewColumns(){ FieldName = "cysums", Caption="差异金额", Visible=true, Width=100, SummaryItem= SummaryItem.None,GroupTitle="差异表"},
                  new DevGridViewColumns(){ FieldName = "vipcode", Caption="VIP卡号", Visible=true, Width=80, SummaryItem= SummaryItem.None,GroupTitle=" "},
                  new DevGridViewColumns(){ FieldName = "mxcomment", Caption="明细备注", Visible=true, Width=80, SummaryItem= SummaryItem.None,GroupTitle=" "},
                  new DevGridViewColumns(){ FieldName = "comment", Caption="整单备注", Visible=true, Width=80, SummaryItem= SummaryItem.None,GroupTitle=" "},
                  new DevGridViewColumns(){ FieldName = "tjcomment", Caption="调价备注", Visible=true, Width=80, SummaryItem= SummaryItem.None,GroupTitle=" "},
                  new DevGridViewColumns(){ FieldName = "tj_code", Caption="调价单号", Visible=true, Width=160, SummaryItem= SummaryItem.None,GroupTitle=" "}
               });
            return _dgvcSystemSet;
        }
    }
}
