/*
 * Builds the fixed sales-discount report by area and depot. ReportRegister opens a report database
 * connection and gets a temporary table name. It has the data-access object fill a DataTable from
 * the request parameters, then returns the rows as JSON in Data. The grid column layout goes as
 * JSON in MessageInfo. GetFields always returns the same nine columns, so the layout does not
 * depend on the query parameters.
 */
using Cloud.Public;
using RENVAREX.ExtReport.DataAccess;
using System.Collections.Generic;
using System.Data;
using Cloud.Public.Entity;

namespace RENVAREX.ExtReport.BusinessLogic
{
    [ApiAttr("固定报表-查询销售折扣报表")]
    public class BLAreaDepotSaleDiscReport: BaseBusiness
    {
        /// <summary>
        /// 注册 查询销售折扣报表
        /// </summary>
        [ApiAttr("report.define.areadepotsalediscreport.register", "查询销售折扣报表")]
        public CloudDataEntity ReportRegister()
        {
            // The using block disposes the report connection when the method returns, so
            // GetRepot's DataTable is serialized inside the block while the connection is still
            // open.
            using (DbReport o = self.GetDbReport())
            {
                CloudDataEntity ret = new CloudDataEntity();
                DAAreaDepotSaleDiscReport _da = new DAAreaDepotSaleDiscReport();
                // The column layout travels in MessageInfo, apart from the row data in Data, so a
                // client can build the grid columns and the rows from separate fields.
                ret.MessageInfo = JsonHelper.ModelToJson(GetFields());
                string tablename = self.GetTempTable;
                // The request parameters and the temporary table name go unchanged to the
                // data-access query, which returns the finished rows.
                ret.Data = JsonHelper.ModelToJson<DataTable>(_da.GetRepot(o, self.Params, tablename));
                ret.Tag = 88;
                return ret;
            }
        }

        /// <summary>
        /// 获取显示的字段情况
        /// </summary>
        private List<DevGridViewColumns> GetFields()
        {
            List<DevGridViewColumns> fields = new List<DevGridViewColumns>();

            // Each FieldName has to match a column name in the DataTable from GetRepot for the
            // grid to show its values. Only "id" has a Count summary, so the footer shows a row
            // count but no totals for quantities, amounts or discount.
            fields.AddRange(new DevGridViewColumns[]
             { 
             new DevGridViewColumns(){FieldName="id",Caption="序号",Visible=true,Width=60,SummaryItem=SummaryItem.Count},
             new DevGridViewColumns(){FieldName="st_area",Caption="地区名称",Visible=true,Width=80,SummaryItem=SummaryItem.None},
             new DevGridViewColumns(){FieldName="depot_code",Caption="店铺编号",Visible=true,Width=100,SummaryItem=SummaryItem.None},
             new DevGridViewColumns(){FieldName="depot_name",Caption="店铺名称",Visible=true,Width=100,SummaryItem=SummaryItem.None},
             new DevGridViewColumns(){FieldName="nums",Caption="销售数量",Visible=true,Width=80,SummaryItem=SummaryItem.None},
             new DevGridViewColumns(){FieldName="j_sums",Caption="原价金额",Visible=true,Width=80,SummaryItem=SummaryItem.None},
             new DevGridViewColumns(){FieldName="x_sums",Caption="现价金额",Visible=true,Width=80,SummaryItem=SummaryItem.None},
             new DevGridViewColumns(){FieldName="s_sums",Caption="结算价金额",Visible=true,Width=80,SummaryItem=SummaryItem.None},
             new DevGridViewColumns(){FieldName="disc",Caption="折扣",Visible=true,Width=80,SummaryItem=SummaryItem.None}
            });
            return fields;
        }
    }
}
