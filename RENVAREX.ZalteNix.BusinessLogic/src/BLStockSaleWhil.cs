/*
 * Serves the warehouse and store stock-sale query by running a chain of DAStockSaleWhil queries on
 * one DbBase connection. The row-field SQL string feeds the column query, and that column SQL
 * feeds the column count and the size grouping. All of these feed GetTable, which builds the main
 * table. An image_url column is then added to each row, and the table and the matching column-name
 * table are returned as JSON.
 */
using Cloud.Public;
using Cloud.Public.DataAccess;
using Cloud.Public.Entity;
using RENVAREX.ZalteNix.DataAccess;
using System.Data;

namespace RENVAREX.ZalteNix.BusinessLogic
{
    public class BLStockSaleWhil : BaseBusiness
    {
        #region 公司以及门店后台库存查询
        /// <summary>
        /// 公司以及门店后台库存查询
        /// </summary>
        [ApiAttr("report.evrirex.searchstock.select", "仓店销售库存查询")]
        public CloudDataEntity QueryStocksale()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAStockSaleWhil stocksale = new DAStockSaleWhil();

                // 所有临时库的数据
                DbArray arr_data_tmp = stocksale.QueryStockSale(db, self.Params);
                // 其他条件查询，查询出行表
                string sql_rowfield_others = stocksale.QueryData_Rises_Main(db,self.Params);
                //  查询出列表
                string sql_colfield_other = stocksale.QueryData_Column(db, self.Params,sql_rowfield_others);
                // 计算出列表中字段数量
                var count = stocksale.QueryData_ColumnNumber(db, sql_colfield_other);
                // 尺码分组
                DbArray group_item_sale = stocksale.QuerySizeGroup(db, sql_colfield_other, self.Params);
                /**** 两种情况下参与条件查询出四大主表 ****/
                DataTable m_table_dt = stocksale.GetTable(db, self.Params, arr_data_tmp, sql_rowfield_others,sql_colfield_other,count);
                // 根据传入进来的时间，查询出匹配的列名
                DataTable resultsql_field_otehrs = stocksale.QueryData_ColumnField(db, self.Params, sql_rowfield_others);
                /**** END *****/

                // 获取返回主数据
                m_table_dt.Columns.Add("image_url", typeof(string));
                // The image_url column is added before this loop so that every row already has the
                // cell being written.
                for (int i = 0; i < m_table_dt.Rows.Count; i++)
                {
                    // The link is the configured UpdateUrl, a fixed upload path and the row's
                    // img_url; a base B and img_url "a.jpg" give "B/UploadFiles/styleimage/a.jpg".
                    m_table_dt.Rows[i]["image_url"] = ConfigHelper.GetValue("UpdateUrl") + "/UploadFiles/styleimage/" +
                       @m_table_dt.Rows[i]["img_url"];
                }
                // Data holds the rows with their new image_url column, while MessageInfo carries
                // the column names so the caller can lay out the size columns.
                result.Data = JsonHelper.ModelToJson(m_table_dt);
                // 动态获取大小码列名
                result.MessageInfo = JsonHelper.ModelToJson(resultsql_field_otehrs);
            }
            return result;
        }
        #endregion
    }
}
