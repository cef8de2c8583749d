/*
 * Answers the allocation-by-style query by fetching the size list first and reusing it for both
 * the data query and the grid column layout. GetquotaQuery sends the rows in Data and the column
 * definitions in MessageInfo, so the grid's size headers come from the same sizes the query was
 * built with.
 */
using System.Collections.Generic;
using System.Text;
using Cloud.Public;
using RENVAREX.ZalteNix.DataAccess;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.BusinessLogic
{
    /// <summary>
    /// 配货单按款查询
    /// </summary>
    public class BLQuota : BaseBusiness
    {

        [ApiAttr("report.evrirex.quotaquery.summy", "配货单按款查询")]
        public CloudDataEntity GetquotaQuery()
        {
            CloudDataEntity ret = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAQuota op = new DAQuota();
                string id = self.Get("id").Value;
                // GetQueryField has to run before GetQuerySql because the size rows it returns are
                // an input to that query and to GetFields.
                DbArray sizeid = op.GetQueryField(db, self.Params);
                ret.Data = JsonHelper.ModelToJson<DbArray>(op.GetQuerySql(db, self.Params, sizeid));
                // The size columns are named S_ plus the size id, drawn from the same sizeid array
                // that GetQuerySql received.
                ret.MessageInfo = JsonHelper.ModelToJson<List<DevGridViewColumns>>(GetFields(sizeid));
            }
            return ret;
        }

        /// <summary>
        /// 报表字段显示
        /// </summary>
        private List<DevGridViewColumns> GetFields(DbArray sizeid)
        {
            List<DevGridViewColumns> list = new List<DevGridViewColumns>();

            // Eleven fixed identity columns come first, sharing a single-space group title; only
            // the sequence column uses a custom summary.
            list.AddRange(new DevGridViewColumns[]{ 
                new DevGridViewColumns() { FieldName = "system_xuhao", Caption = "序号", Visible = true,Width =35,GroupTitle= " ",SummaryItem =SummaryItem.Custom},
                new DevGridViewColumns() { FieldName = "code", Caption = "流水号", Visible = true,Width =160,GroupTitle= " ",SummaryItem =SummaryItem.None},
                new DevGridViewColumns() { FieldName = "set_date", Caption = "单据日期", Visible = true,Width =80,GroupTitle= " ",SummaryItem =SummaryItem.None},
                new DevGridViewColumns() { FieldName = "setdepotid", Caption = "发货地编号", Visible = true,Width =90,GroupTitle= " ",SummaryItem =SummaryItem.None},
                new DevGridViewColumns() { FieldName = "setdepot_name", Caption = "发货地名称", Visible = true,Width =100,GroupTitle= " ",SummaryItem =SummaryItem.None},
                new DevGridViewColumns() { FieldName = "depotid", Caption = "收货地编号", Visible = true,Width =90,GroupTitle= " ",SummaryItem =SummaryItem.None},
                new DevGridViewColumns() { FieldName = "depot_name", Caption = "收货地名称", Visible = true,Width =100,GroupTitle= " ",SummaryItem =SummaryItem.None},
                new DevGridViewColumns() { FieldName = "styleid", Caption = "款式编号", Visible = true,Width =100,GroupTitle= " ",SummaryItem =SummaryItem.None},
                new DevGridViewColumns() { FieldName = "stylename", Caption = "款式名称", Visible = true,Width =100,GroupTitle= " ",SummaryItem =SummaryItem.None},
                new DevGridViewColumns() { FieldName = "colorid", Caption = "颜色编号", Visible = true,Width =60,GroupTitle= " ",SummaryItem =SummaryItem.None},
                new DevGridViewColumns() { FieldName = "colorname", Caption = "颜色名称", Visible = true,Width =80,GroupTitle= " ",SummaryItem =SummaryItem.None},
                
            });
            // Unlike the factory-return report, size columns use the size id itself rather than a
            // position: sizes 36 and 38 give S_36 and S_38, both summed under the size group. With
            // no sizes the block is skipped and the layout is the 11 fixed plus 4 trailing
            // columns, 15 in all; two sizes make 17.
            if (sizeid.Count > 0)
            {
                foreach (DbObject size in sizeid)
                {
                    list.AddRange(new DevGridViewColumns[]{ 
                        new DevGridViewColumns() { FieldName = "S_"+size.GetString("sizeid"), Caption = size.GetString("sizeid"), Visible = true,Width =60,GroupTitle= "尺码",SummaryItem =SummaryItem.Sum},
                    });
                }
            }
            // Price and amount columns trail the sizes; discount is not summed, while settlement
            // price and both amounts are.
            list.AddRange(new DevGridViewColumns[]{    
                new DevGridViewColumns() { FieldName = "s_price", Caption = "结算价", Visible = true,Width =55,GroupTitle= "",SummaryItem =SummaryItem.Sum},

                new DevGridViewColumns() { FieldName = "discount", Caption = "折扣", Visible = true,Width =55,GroupTitle= "",SummaryItem =SummaryItem.None},
                new DevGridViewColumns() { FieldName = "xpsums", Caption = "零售金额", Visible = true,Width =65,GroupTitle= "",SummaryItem =SummaryItem.Sum},
                new DevGridViewColumns() { FieldName = "spsums", Caption = "结算金额", Visible = true,Width =65,GroupTitle= "",SummaryItem =SummaryItem.Sum},
                
            });
            return list;
        }
    }
}
