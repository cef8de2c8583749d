/*
 * Builds the in/out goods detail report as one API call that returns both the rows and the grid
 * layout. ReportRegister opens a report database connection, reserves three temp table names and
 * parses the request data once. That parsed object goes to the data-access query, together with
 * the request parameters and the in table name. The same object then goes to GetFields, whose
 * summary value picks which organization columns appear. Rows and columns are each serialized to
 * JSON and returned in one result.
 */
namespace RENVAREX.ExtReport.BusinessLogic
{
    #region using namespace

    using System.Data;
    using Cloud.Public.Entity;
    using Cloud.Public;
    using RENVAREX.ExtReport.DataAccess;
    using System.Collections.Generic;

    #endregion

    /// <summary>
    /// 进退货明细报表
    /// </summary>
    [ApiAttr("固定报表-进退货明细报表")]
    public class BLInOutGoodsDetailReport : BaseBusiness
    {
        #region 进退货明细报表

        /// <summary>
        /// 获取进退货明细报表注册
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.define.inoutgoodsdetail.register", "进退货明细报表")]
        public CloudDataEntity ReportRegister()
        {
            // The connection lives only inside this block. GetRepot's DataTable is serialized to
            // JSON before the block ends, so Data is complete before the connection is disposed.
            using (DbReport db = self.GetDbReport())
            {
                CloudDataEntity result = new CloudDataEntity();
                DAInOutGoodsDetailReport da = new DAInOutGoodsDetailReport();
                string out_table = self.GetTempTable;//out 表
                string in_table = self.GetTempTable;//in 表
                string sale_table = self.GetTempTable;//零售/销售表

                // The request body is parsed once, and the same object is handed to both the query
                // and GetFields, so both work from one reading of the request.
                DbObject data = JsonHelper.JsonToDbObject(self.Data);

                // Data carries the query rows as JSON, and MessageInfo carries the column
                // definitions as JSON, so a caller needs both to render the grid.
                result.Data = JsonHelper.ModelToJson<DataTable>(da.GetRepot(db, self.Params, in_table, data));
                result.MessageInfo = JsonHelper.ModelToJson<List<DevGridViewColumns>>(GetFields(data));
                result.Tag = 88;
                return result;
            }
        }


        /// <summary>
        /// Builds the columns in display order: three leading columns, optionally four organization
        /// columns, then eleven detail columns. No column gets a summary item. A summary of 2 or 1
        /// gives 18 columns, and any other value, such as 0, gives 3 + 11 = 14.
        /// </summary>
        private List<DevGridViewColumns> GetFields(DbObject data)
        {
            short summary = data.GetInt16("summary");
            List<DevGridViewColumns> fields = new List<DevGridViewColumns>(){
                new DevGridViewColumns{FieldName = "oid",Caption = "序号",Visible = true,Width = 60,SummaryItem = SummaryItem.NO},
                new DevGridViewColumns{FieldName = "nature",Caption = "性质",Visible = true,Width = 60,SummaryItem = SummaryItem.NO},
                new DevGridViewColumns{FieldName = "d_type",Caption = "单据类型",Visible = true,Width = 80,SummaryItem = SummaryItem.NO},
            };
            // The two branches share captions but read different fields. A summary of 2 shows the
            // depot_* code and name fields, while 1 shows the merchant_* fields. Only one branch
            // can run for a single summary value.
            if (summary == 2)
            { 
                fields.AddRange(new DevGridViewColumns[]
                    {
                        new DevGridViewColumns{FieldName = "sdepot_code",Caption = "发货机构编码",Visible = true,Width = 100,SummaryItem = SummaryItem.NO},
                        new DevGridViewColumns{FieldName = "sdepot_name",Caption = "发货机构名称",Visible = true,Width = 100,SummaryItem = SummaryItem.NO},
                        new DevGridViewColumns{FieldName = "depot_code",Caption = "收货机构编码",Visible = true,Width = 100,SummaryItem = SummaryItem.NO},
                        new DevGridViewColumns{FieldName = "depot_name",Caption = "收货机构名称",Visible = true,Width = 100,SummaryItem = SummaryItem.NO}
                    });
            }
            if (summary == 1)
            {
                fields.AddRange(new DevGridViewColumns[]
                    {
                        new DevGridViewColumns{FieldName = "smerchant_code",Caption = "发货机构编码",Visible = true,Width = 100,SummaryItem = SummaryItem.NO},
                        new DevGridViewColumns{FieldName = "smerchant_name",Caption = "发货机构名称",Visible = true,Width = 100,SummaryItem = SummaryItem.NO},
                        new DevGridViewColumns{FieldName = "merchant_code",Caption = "收货机构编码",Visible = true,Width = 100,SummaryItem = SummaryItem.NO},
                        new DevGridViewColumns{FieldName = "merchant_name",Caption = "收货机构名称",Visible = true,Width = 100,SummaryItem = SummaryItem.NO}
                    });
            }
            // These detail columns are appended whatever the summary value, so they always follow
            // the organization columns when those are present.
            fields.AddRange(new DevGridViewColumns[]
            {
                new DevGridViewColumns{FieldName = "code",Caption = "单号",Visible = true,Width = 100,SummaryItem = SummaryItem.NO},
                new DevGridViewColumns{FieldName = "selltype",Caption = "发退货类型",Visible = true,Width = 80,SummaryItem = SummaryItem.NO},
                new DevGridViewColumns{FieldName = "sure_date",Caption = "日期",Visible = true,Width = 80,SummaryItem = SummaryItem.NO},
                new DevGridViewColumns{FieldName = "clothingid",Caption = "货号",Visible = true,Width = 120,SummaryItem = SummaryItem.NO},
                new DevGridViewColumns{FieldName = "nums",Caption = "数量",Visible = true,Width = 80,SummaryItem = SummaryItem.NO},
                new DevGridViewColumns{FieldName = "j_price",Caption = "现价",Visible = true,Width = 80,SummaryItem = SummaryItem.NO},
                new DevGridViewColumns{FieldName = "xums",Caption = "现价金额",Visible = true,Width = 80,SummaryItem = SummaryItem.NO},
                new DevGridViewColumns{FieldName = "s_price",Caption = "结算价",Visible = true,Width = 80,SummaryItem = SummaryItem.NO},
                new DevGridViewColumns{FieldName = "sums",Caption = "结算金额",Visible = true,Width = 80,SummaryItem = SummaryItem.NO},
                new DevGridViewColumns{FieldName = "discount",Caption = "折扣",Visible = true,Width = 80,SummaryItem = SummaryItem.NO},
                new DevGridViewColumns{FieldName = "comment",Caption = "备注",Visible = true,Width = 120,SummaryItem = SummaryItem.NO}
            });
            return fields;
        }
        #endregion
    }
}
