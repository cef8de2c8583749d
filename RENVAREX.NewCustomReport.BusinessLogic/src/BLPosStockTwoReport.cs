/*
 * Builds a two-dimensional stock report for the till screen, returning grid rows in Data and
 * column definitions in MessageInfo. QueryIndepotBill opens one report connection and has
 * DAPosStockTwoReport fill a first temp table with GetGetdpt. It then calls GetStockTwo to write
 * the grid rows into a second temp table, reads those rows and attaches the column list built by
 * GetFields. GetFields chooses a long or a short fixed column set from the checkBoxsy parameter,
 * then appends one summed column per size name. It gets those names through GetStockSizeType,
 * which opens a second connection and filters with the same date, code and depot values.
 * Everything the methods share comes from self: the request parameters, the session depot id and
 * the temp table names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RENVAREX.NewCustomReport.DataAccess;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using System.Data.SqlClient;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    /// <summary>
    /// Till-side stock grid: fixed style and price columns, followed by one column per size name.
    /// </summary>
    [ApiAttr("收银界面库存查询(二维)")]
    public class BLPosStockTwoReport : BaseBusiness
    {
        /// <summary>
        /// 收银界面库存查询(二维)
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.newcustom.stocktwo.pos.get", "收银界面库存查询(二维)报表")]
        public CloudDataEntity QueryIndepotBill()
        {
            // Every query in this method, including the reads of both temp tables, runs on this
            // connection. The using block disposes it when the method returns or when any call
            // inside it throws.
            using (DbReport dbReport = self.GetDbReport())
            {
                // Data and MessageInfo are filled separately further down, so the caller gets the
                // rows and the column definitions in one entity.
                CloudDataEntity result = new CloudDataEntity();
                // One data-access instance handles both steps that build the grid, GetGetdpt and
                // GetStockTwo.
                DAPosStockTwoReport da_break = new DAPosStockTwoReport();
                // filter_date and filter_code are read through self.Get, but checkBoxsy in
                // GetFields is read through self.Params. GetStockSizeType reads these same two
                // keys again, so renaming a key here means renaming it there too, or the size
                // columns stop matching the rows.
                string filter_date = this.self.Get("filter_date").Value;
                string filter_code = this.self.Get("filter_code").Value;
                // The depot of the current session goes both to GetStockTwo and, through
                // GetStockSizeType, to the size lookup. This keeps rows and size columns scoped to
                // the same store.
                string depotid = self.Depot_Id;
                //查询销售店铺

                string temptable = self.GetTempTable;

                // The returned array is not read here, but the call fills temptable, which
                // GetStockTwo then takes as input, so the two calls must stay in this order.
                DbArray d = da_break.GetGetdpt(dbReport, self.Params, temptable);

                // A second temp table name receives the grid rows, and the final select reads from
                // it.
                string GiftListView = self.GetTempTable;

                // GetStockTwo gets the depot, both filters, the parameters, the name of the table
                // to fill and the table GetGetdpt filled. Its returned name is used only for the
                // sample-row query below, while the rows sent back are read from GiftListView.
                string giftlistvie = da_break.GetStockTwo(dbReport, depotid, filter_date, filter_code, self.Params, GiftListView,temptable);

                // GetFields runs while dbReport is still open. Through GetStockSizeType it opens
                // and closes a second report connection before this method goes on.
                List<DevGridViewColumns> columns = GetFields();

                // One sample row is read so the column list can be compared against the columns
                // that really exist. It is null when the view is empty.
                DbObject sampleRow = dbReport.Single("SELECT TOP 1 * FROM "+giftlistvie+"");

                // Walks backwards so RemoveAt does not shift the indexes still to be visited. It
                // stops before index 0, so the first column, xuhao, is never checked.
                for (int i = columns.Count - 1; i > 0; i--)
                {
                    // FieldName is read once per index and compared against the sample row's keys.
                    // Since the loop runs from Count-1 down to 1, a list of only one column skips
                    // the loop entirely.
                    string field = columns[i].FieldName;

                    // Only columns with no field name are removed. A column that is missing from
                    // the sample row is kept, since the existence check just continues.
                    if (field == null)
                    {//去除为空的值
                        columns.RemoveAt(i);
                    }//判断视图里面是否有值
                    else if (sampleRow != null && sampleRow.Keys.Contains(field))
                    {
                        continue;
                    }
                }

                // The whole temp table is serialized, so every column it holds reaches the client,
                // whether or not the column list below names it. An empty table yields an empty
                // JSON result, not an error.
                result.Data = JsonHelper.ModelToJson(dbReport.QueryTable("select * from " + GiftListView + ""));
                
                // The column order sent to the client is the order built by GetFields: xuhao
                // first, then the fixed columns, then the size columns in the order the size query
                // returned them.
                result.MessageInfo = JsonHelper.ModelToJson(columns);

                // The result is built before the using block ends, so disposing the connection on
                // return does not affect the JSON strings already stored in it.
                return result;
            }
        }

        /// <summary>
        /// Builds the grid columns as two parts: a fixed set picked by checkBoxsy, then one column
        /// per size row. With the short set of 14 columns and three size rows, for example, the
        /// method returns 17 columns. Size names are appended after the fixed fields, so the fixed
        /// columns always keep their positions.
        /// </summary>
        private List<Cloud.Public.Entity.DevGridViewColumns> GetFields()
        {
            // Filled once by one of the two branches and then extended by the size loop. The list
            // is returned directly to QueryIndepotBill, which may remove entries from it.
            List<Cloud.Public.Entity.DevGridViewColumns> fields1 = new List<Cloud.Public.Entity.DevGridViewColumns>();
            
            // The flag is compared to the exact string "True", so any other casing or value picks
            // the short column set.
            if (self.Params.Get("checkBoxsy").Value == "True")
            {
                //是否款式属性
                fields1.AddRange(
                    #region new Cloud.Public.Entity.DevGridViewColumns[]
                   new Cloud.Public.Entity.DevGridViewColumns[]{
                   new Cloud.Public.Entity.DevGridViewColumns{
                       // xuhao comes first in both sets, and its Count summary gives the grid a
                       // row count. QueryIndepotBill's pruning loop never checks index 0, so this
                       // column is always kept.
                       FieldName = "xuhao",
                       Caption = "序号",
                       Visible =true,
                       Width =60,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.Count
                   },

                    new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "merchantid",
                       Caption = "一级结算方编号",
                       Visible =true,
                       Width =110,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.None
                   },
                        
                    new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "merchant_name",
                       Caption = "一级结算方名称",
                       Visible =true,
                       Width =110,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.None
                   },
                    
                   new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "depotid",
                       Caption = "店铺编号",
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.None
                   },
                    
                   new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "depot_name",
                       Caption = "店铺名称",
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.None
                   },

                   new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "styleid",
                       Caption = "款式编号",
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.None
                   },

                   new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "s_name",
                       Caption = "款式名称",
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.None
                   },

                   new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "st_patern",
                       Caption = "款式风格",
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.None
                   },

                   new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "colorid",
                       Caption = "颜色编码",
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.None
                   },

                   new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "colorname",
                       Caption = "颜色名称",
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.None
                   },

                   new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "nums",
                       Caption = "可配库存",
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.Sum
                   },

                   new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "j_price",
                       Caption = "原价",
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.Sum
                   },

                   new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "x_price",
                       Caption = "现价",
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.Sum
                   },

                    new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "jpsums",
                       Caption = "原价金额",
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.Sum
                   },

                    new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "s_money",
                       Caption = "现价金额",
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.Sum
                   },

                    new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "st_sex",
                       Caption = "款式性别",
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.None
                   },

                    new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "st_pitch",
                       Caption = "款式定位",
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.None
                   },

                    new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "st_patern",
                       Caption = "款式风格",
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.None
                   },

                    new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "suppliername",
                       Caption = "款式供应商",
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.None
                   },
                    new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "st_year",
                       Caption = "款式年份",
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.None
                   },
                    new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "st_month",
                       Caption = "款式季节",
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.None
                   },
                    new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "st_dl",
                       Caption = "款式大类",
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.None
                   },
                    new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "st_xl",
                       Caption = "款式小类",
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.None
                   },
                    new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "st_type",
                       Caption = "款式种类",
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.None
                   }
                   
                    #endregion
                   });
            }
            else
            {
                // Short column set without style attributes. Its stock column caption differs from
                // the long set's, though both use the nums field.
                fields1.AddRange(
                    #region new Cloud.Public.Entity.DevGridViewColumns[]
                   new Cloud.Public.Entity.DevGridViewColumns[]{
                   new Cloud.Public.Entity.DevGridViewColumns{
                       // This set matches the long set's first fields (xuhao, merchant, depot,
                       // style id and name) but leaves out st_patern and all the later
                       // style-attribute columns. The colour, quantity, price and amount columns
                       // follow in the same order as in the long set.
                       FieldName = "xuhao",
                       Caption = "序号",
                       Visible =true,
                       Width =60,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.Count
                   },

                    new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "merchantid",
                       Caption = "一级结算方编号",
                       Visible =true,
                       Width =110,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.None
                   },
                        
                    new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "merchant_name",
                       Caption = "一级结算方名称",
                       Visible =true,
                       Width =110,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.None
                   },
                    
                   new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "depotid",
                       Caption = "店铺编号",
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.None
                   },
                    
                   new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "depot_name",
                       Caption = "店铺名称",
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.None
                   },

                   new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "styleid",
                       Caption = "款式编号",
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.None
                   },

                   new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "s_name",
                       Caption = "款式名称",
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.None
                   },

                   new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "colorid",
                       Caption = "颜色编码",
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.None
                   },

                   new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "colorname",
                       Caption = "颜色名称",
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.None
                   },

                   new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "nums",
                       Caption = "可配数量",
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.Sum
                   },

                   new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "j_price",
                       Caption = "原价",
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.Sum
                   },

                   new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "x_price",
                       Caption = "现价",
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.Sum
                   },

                    new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "jpsums",
                       Caption = "原价金额",
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.Sum
                   },

                    new Cloud.Public.Entity.DevGridViewColumns{
                       FieldName = "s_money",
                       Caption = "现价金额",
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.Sum
                   }
                    #endregion
                   });
            }

            // Size columns come last, one for each size row that matches the same date, code and
            // depot filters as the data query.
            DbArray r = GetStockSizeType();

            // Each size row adds exactly one column, so two rows with the same sizename would add
            // two columns with the same field name. No size rows leaves only the fixed set.
            foreach (var size in r)
            {
                // AddRange is given a one-element array here, so each pass through the loop
                // appends a single column at the end of the list.
                fields1.AddRange(
                    new Cloud.Public.Entity.DevGridViewColumns[]{
                    new Cloud.Public.Entity.DevGridViewColumns{
                       // The field name is upper-cased to match the query's size column names,
                       // while the caption keeps the original text. A null sizename would throw
                       // here.
                       FieldName = string.Format("{0}", size.GetString("sizename").ToUpper()),
                       Caption = string.Format("{0}", size.GetString("sizename")),
                       Visible =true,
                       Width =80,
                       SummaryItem = Cloud.Public.Entity.SummaryItem.Sum
                   }
                    });
            }

            // The list returned has no duplicate checking or trimming; any pruning is left to
            // QueryIndepotBill.
            return fields1;
        }

        /// <summary>
        /// Fetches the size rows that become the trailing size columns. It gives the data-access
        /// layer the same parameters, depot and filters as the data query and returns the resulting
        /// array unchanged.
        /// </summary>
        private DbArray GetStockSizeType()
        {
            // Opens a separate report connection from the one held by QueryIndepotBill, because
            // GetFields is called while that one is still open.
            using (DbReport dbReport = self.GetDbReport())
            {
                // A separate data-access instance is created here, apart from the one in
                // QueryIndepotBill. Only its GetStockSizeType method is called, and nothing is
                // kept between the two.
                DAPosStockTwoReport da_break = new DAPosStockTwoReport();
                // Reads the same filter_date and filter_code values as QueryIndepotBill, so the
                // size columns line up with the rows it returns.
                string filter_date = this.self.Get("filter_date").Value;
                // filter_code is read through self.Get in the same way as in QueryIndepotBill. A
                // different source would let the size columns drift away from the grid rows.
                string filter_code = this.self.Get("filter_code").Value;
                // The session depot id is read again here rather than passed in, so both reads see
                // the same depot during one request.
                string depotid = self.Depot_Id;

                // The array is returned from inside the using block. Its rows are then read after
                // this connection has been disposed, when GetFields loops over them by sizename.
                return da_break.GetStockSizeType(dbReport,self.Params,depotid,filter_date,filter_code);
            }
        }
    }
}
