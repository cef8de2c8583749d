/*
 * Builds a two-dimensional difference report for the stock-take bill chosen by filter_code, with
 * one column per size for counted, stock and difference quantities. QueryIndepotBill gets the size
 * list, has DAInventryTwoQuery.GetStockTwo fill the session's temp table from that list, then
 * returns the table's rows ordered by xuhao in Data and the grid layout from GetFields in
 * MessageInfo. GetFields fetches the size list again through GetStockSizeType, so the per-size
 * columns agree with the filled table only while both calls return the same sizes. Each
 * GetStockSizeType call opens its own DbReport.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.NewCustomReport.DataAccess;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    [ApiAttr("盘点单查询差异明细(二维)")]
    public class BLInventryTwoQuery : BaseBusiness
    {
        [ApiAttr("report.newcustom.inventry.cysub.get", "盘点单查询差异明细(二维)")]
        public CloudDataEntity QueryIndepotBill()
        {
            using (DbReport db = self.GetDbReport())
            {
                CloudDataEntity ce = new CloudDataEntity();
                DAInventryTwoQuery da = new DAInventryTwoQuery();

                string filter_code = self.Get("filter_code").Value;
                // The table name comes from the session, and GetStockTwo must fill it before the
                // select below reads it.
                string TabeName = self.GetTempTable;
                DbArray dba = GetStockSizeType();

                da.GetStockTwo(db, self.Params, filter_code, TabeName, dba);
                List<DevGridViewColumns> list = GetFields();

                // Unlike the other reports here, Data holds the rows themselves serialised to
                // JSON, not query text.
                ce.Data = JsonHelper.ModelToJson(db.QueryTable("select * from " + TabeName + " order by xuhao;"));
                ce.MessageInfo = JsonHelper.ModelToJson(list);
                ce.Tag = 88;
                return ce;
            }
        }

        private List<DevGridViewColumns> GetFields()
        {
            List<DevGridViewColumns> list = new List<DevGridViewColumns>();

            #region 名称与报表右上角的设置无关，表示写死了

            // These seven columns come first on every bill; xuhao counts rows in its summary, and
            // the other six have no summary.
            list.AddRange(new DevGridViewColumns[] 
                {
                    new DevGridViewColumns(){FieldName="xuhao",Caption="序号",Visible=true,Width=60,SummaryItem=SummaryItem.COUNT},
                    new DevGridViewColumns(){FieldName="st_selltype",Caption="销售类型",Visible=true,Width=80,SummaryItem=SummaryItem.NONE},
                    new DevGridViewColumns(){FieldName="style_code",Caption="款式编号",Visible=true,Width=80,SummaryItem=SummaryItem.NONE},
                    new DevGridViewColumns(){FieldName="style_name",Caption="款式名称",Visible=true,Width=80,SummaryItem=SummaryItem.NONE},
                    new DevGridViewColumns(){FieldName="style_helpcode",Caption="助记码",Visible=true,Width=80,SummaryItem=SummaryItem.NONE},
                    new DevGridViewColumns(){FieldName="color_code",Caption="颜色编码",Visible=true,Width=80,SummaryItem=SummaryItem.NONE},
                    new DevGridViewColumns(){FieldName="color_name",Caption="颜色名称",Visible=true,Width=80,SummaryItem=SummaryItem.NONE},
                });

            DbArray dba = GetStockSizeType();

            ///盘点数量
            foreach (DbObject size in dba)
            {
                // Each field name joins a prefix with the size's id, and the caption shows its
                // sizeid. For example, a size with id 3 yields pd_3, kc_3 and cy_3, one under each
                // of the three group titles.
                list.AddRange(new DevGridViewColumns[] 
                {
                    new DevGridViewColumns(){FieldName=string.Format("pd_{0}",size.GetString("id")),Caption=string.Format("{0}",size.GetString("sizeid")),Visible=true,Width=80,SummaryItem=SummaryItem.SUM,GroupTitle="盘点数量"},
                });
            }

            ///库存数量
            foreach (DbObject size in dba)
            {
                list.AddRange(new DevGridViewColumns[] 
                {
                    new DevGridViewColumns(){FieldName=string.Format("kc_{0}",size.GetString("id")),Caption=string.Format("{0}",size.GetString("sizeid")),Visible=true,Width=80,SummaryItem=SummaryItem.SUM,GroupTitle="库存数量"},
                });

            }

            ///差异数量
            foreach (DbObject size in dba)
            {
                list.AddRange(new DevGridViewColumns[] 
                {
                    new DevGridViewColumns(){FieldName=string.Format("cy_{0}",size.GetString("id")),Caption=string.Format("{0}",size.GetString("sizeid")),Visible=true,Width=80,SummaryItem=SummaryItem.SUM,GroupTitle="差异数量"},
                });
            }
            #endregion

            #region 数量

            // The total quantity and amount columns are summed, while the prices, discount,
            // comment and bill code have no summary.
            list.AddRange(new DevGridViewColumns[] 
                {
                    new DevGridViewColumns(){FieldName="pdnums",Caption="盘点数量",Visible=true,Width=80,SummaryItem=SummaryItem.SUM,GroupTitle=" "},
                    new DevGridViewColumns(){FieldName="kcnums",Caption="库存数量",Visible=true,Width=80,SummaryItem=SummaryItem.SUM,GroupTitle=" "},
                    new DevGridViewColumns(){FieldName="cynums",Caption="差异数量",Visible=true,Width=80,SummaryItem=SummaryItem.SUM,GroupTitle=" "},
                    new DevGridViewColumns(){FieldName="x_price",Caption="现价",Visible=true,Width=80,SummaryItem=SummaryItem.NONE,GroupTitle=" "},
                    new DevGridViewColumns(){FieldName="s_price",Caption="结算价",Visible=true,Width=80,SummaryItem=SummaryItem.NONE,GroupTitle=" "},
                    new DevGridViewColumns(){FieldName="discount",Caption="折扣",Visible=true,Width=80,SummaryItem=SummaryItem.NONE,GroupTitle=" "},
                    new DevGridViewColumns(){FieldName="xpsums",Caption="现价金额",Visible=true,Width=80,SummaryItem=SummaryItem.SUM,GroupTitle=" "},
                    new DevGridViewColumns(){FieldName="spsums",Caption="结算价金额",Visible=true,Width=80,SummaryItem=SummaryItem.SUM,GroupTitle=" "},
                    new DevGridViewColumns(){FieldName="comment",Caption="单据备注",Visible=true,Width=80,SummaryItem=SummaryItem.NONE,GroupTitle=" "},
                    new DevGridViewColumns(){FieldName="code",Caption="单据编号",Visible=true,Width=80,SummaryItem=SummaryItem.NONE,GroupTitle=" "},
                });

            #endregion

            return list;
        }

        /// <summary>
        /// This reads filter_code again and opens a separate DbReport, which the using block
        /// disposes once the list has been returned.
        /// </summary>
        private DbArray GetStockSizeType()
        {
            using (DbReport db = self.GetDbReport())
            {
                DAInventryTwoQuery da = new DAInventryTwoQuery();
                string filter_code = self.Get("filter_code").Value;
                return da.GetStockSizeType(db, filter_code, self.Params);
            }
        }
    }
}
