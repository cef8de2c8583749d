/*
 * Builds a packing-detail grid for one bill. QueryIndepotBill reads filter_code, cz_id and itemid
 * from the request and has the data-access layer fill a temporary table. It then returns that
 * table's rows and a column layout, both as JSON. GetFields assembles the layout from fixed
 * leading and trailing columns placed around one column per size. GetStockSizeType supplies those
 * sizes through its own report connection, keyed by the same filter_code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using System.Data;
using RENVAREX.NewCustomReport.DataAccess;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    public class BLBoxSingleDetail : BaseBusiness
    {
        /// <summary>
        /// 查询
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.newcustom.boxsingle.detail.get", "查询装箱明细")]
        public CloudDataEntity QueryIndepotBill()
        {
            using (DbReport db = self.GetDbReport())
            {
                CloudDataEntity entity = new CloudDataEntity();
                DABoxSingleDetail da = new DABoxSingleDetail();
                string filter_code = self.Get("filter_code").Value;//单据编号
                string cz_id = self.Get("cz_id").Value;
                string itemid = self.Get("itemid").Value;
                string detailTable = "";
                // itemid picks the detail table passed to GetStockTwo: 1024117 or 1024116 give
                // u_movesub, 1024127 gives u_sellsub, and any other value leaves it as the empty
                // string.
                if (itemid == "1024117" || itemid == "1024116") 
                {
                    detailTable = "u_movesub";
                }
                if (itemid == "1024127") 
                {
                    detailTable = "u_sellsub";
                }
                // GetStockTwo receives this temp table name and returns a separate table name. The
                // rows sent back are read from temp_stock, while main_table is only sampled below.
                string temp_stock = self.GetTempTable;
                string main_table = da.GetStockTwo(db, filter_code, self.Params, temp_stock, cz_id,detailTable);
                List<DevGridViewColumns> columns = GetFields();
                // tablelook holds the first row of main_table, or null when that table has no
                // rows.
                DbObject tablelook = db.Single(@"SELECT TOP 1 * FROM " + main_table);
                // Walking backward lets RemoveAt drop entries without shifting ones not yet
                // visited. The condition i > 0 leaves index 0, the xuhao column, unchecked.
                for (int i = columns.Count - 1; i > 0; i--)
                {
                    string field = columns[i].FieldName;
                    if (field == null)
                    {
                        columns.RemoveAt(i);
                    }
                    else if (tablelook == null || !tablelook.Keys.Contains(field))
                    {
                        continue;
                    }
                }
                // Data carries the whole temp table as JSON and MessageInfo carries the remaining
                // column list, so the client gets rows and layout in one response.
                entity.Data = JsonHelper.ModelToJson<DataTable>(db.QueryTable("select * from " + temp_stock));
                entity.MessageInfo = JsonHelper.ModelToJson<List<DevGridViewColumns>>(columns);
                return entity;
            }
        }

        /// <summary>
        /// 列头
        /// </summary>
        /// <returns></returns>
        private List<DevGridViewColumns> GetFields()
        {
            // Column order is fixed: six identifying columns, then the sizes in the order
            // GetStockSizeType returns them, then six quantity and price columns. xuhao is
            // summarised by COUNT, sizes and amounts by SUM, and discount by nothing.
            List<DevGridViewColumns> cells = new List<DevGridViewColumns>();
            cells.AddRange(new DevGridViewColumns[] { 
                new DevGridViewColumns(){ FieldName="xuhao",Caption="序号",Visible=true,Width=60 ,SummaryItem =SummaryItem.COUNT},
                new DevGridViewColumns(){ FieldName="styleid",Caption="款式编号",Visible=true,Width=80,SummaryItem =SummaryItem.NONE},
                new DevGridViewColumns(){ FieldName="style_name",Caption="款式名称",Visible=true,Width=80,SummaryItem =SummaryItem.NONE},                
                new DevGridViewColumns(){ FieldName="stock_cw",Caption="仓位",Visible=true,Width=80,SummaryItem =SummaryItem.NONE},
                new DevGridViewColumns(){ FieldName="colorid",Caption="颜色编码",Visible=true,Width=80,SummaryItem =SummaryItem.NONE},
                new DevGridViewColumns(){ FieldName="colorname",Caption="颜色名称",Visible=true,Width=80,SummaryItem =SummaryItem.NONE}
            });
            DbArray arr = GetStockSizeType();
            foreach (DbObject obj in arr)
            {
                // Each size row yields one column whose FieldName is the upper-cased sizename and
                // whose Caption keeps the original text, e.g. sizename "xl" gives FieldName "XL"
                // and Caption "xl".
                cells.AddRange(new DevGridViewColumns[] { 
                    new DevGridViewColumns() { FieldName = string.Format("{0}", obj.GetString("sizename").ToUpper()), Caption = string.Format("{0}", obj.GetString("sizename")), Visible = true, Width = 80, SummaryItem = SummaryItem.SUM}
                });
            }
            cells.AddRange(new DevGridViewColumns[] { 
                new DevGridViewColumns(){ FieldName="nums",Caption="数量",Visible=true,Width=80,SummaryItem=SummaryItem.SUM},
                new DevGridViewColumns(){ FieldName="x_price",Caption="现价",Visible=true,Width=80,SummaryItem=SummaryItem.SUM},
                new DevGridViewColumns(){ FieldName="s_money",Caption="现价金额",Visible=true,Width=80,SummaryItem=SummaryItem.SUM},
                new DevGridViewColumns(){ FieldName="discount",Caption="折扣",Visible=true,Width=80 ,SummaryItem =SummaryItem.NONE},
                new DevGridViewColumns(){ FieldName="s_price",Caption="结算价",Visible=true,Width=80,SummaryItem=SummaryItem.SUM},
                new DevGridViewColumns(){ FieldName="spsums",Caption="结算价金额",Visible=true,Width=80,SummaryItem =SummaryItem.SUM}
            });
            return cells;
        }

        /// <summary>
        /// 查询出尺码组
        /// </summary>
        /// <returns></returns>
        private DbArray GetStockSizeType()
        {
            // Opens a second report connection while the caller's is still open, because GetFields
            // runs inside QueryIndepotBill's using block.
            using (DbReport db = self.GetDbReport())
            {

                DABoxSingleDetail da = new DABoxSingleDetail();
                string filter_code = self.Get("filter_code").Value;
                return da.GetStockSizeType(db, self.Params, filter_code);
            }
        }
    }
}
