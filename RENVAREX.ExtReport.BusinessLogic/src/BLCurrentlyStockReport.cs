/*
 * Builds a stock report response that pairs a grid column layout with the report rows read from
 * the report database. GetReportParams opens a report connection for the call and serializes two
 * things to JSON: the columns from GetFields go into MessageInfo and the data-access result goes
 * into Data. GetFields parses the same request parameters that the query receives, so the column
 * layout follows the request's "summary" flag. When that flag is 1, three depot columns are
 * inserted after the row-number column.
 */
using System.Collections.Generic;
using Cloud.Public.Entity;
using Cloud.Public;
using RENVAREX.ExtReport.DataAccess;

namespace RENVAREX.ExtReport.BusinessLogic
{
    /// <summary>
    ///  目前库存报表
    /// </summary>
    [ApiAttr("目前库存报表查询")]
    public class BLCurrentlyStockReport : BaseBusiness
    {
        /// <summary>
        /// 目前库存报表
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.define.stock.onecurrently.get", "获取目前库存查询条件")]
        public CloudDataEntity GetReportParams()
        {
            // The using block disposes the report connection when the method returns, after both
            // the column list and the query result have been serialized.
            using (DbReport db = self.GetDbReport())
            {
                CloudDataEntity result = new CloudDataEntity();
                DACurrentlyStockReport da = new DACurrentlyStockReport();
                // Columns are returned in MessageInfo rather than Data, and are built from
                // self.Params, the same parameters handed to GetRepot below.
                result.MessageInfo = JsonHelper.ModelToJson(GetFields(self.Params));
                var table = self.GetTempTable;
                result.Data = JsonHelper.ModelToJson(da.GetRepot(db, self.Params, table));
                result.Tag = 88;
                return result;
            }
        }

        /// <summary>
        /// 获取 目前库存列定义
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private List<DevGridViewColumns> GetFields(CloudParamEntity param)
        {
            List<DevGridViewColumns> Columns = new List<DevGridViewColumns>();
            DbObject dparam = JsonHelper.JsonToDbObject(param.Data);
            // The row-number column always comes first and is the only column given a summary, a
            // row count.
            Columns.Add(new DevGridViewColumns { FieldName = "id", Caption = "序号", Visible = true, Width = 60, SummaryItem = SummaryItem.Count });
            // Only a value of exactly 1 adds the depot columns. For example, summary 1 gives 1 + 3
            // + 14 = 18 columns, and any other value gives 15.
            if (dparam.GetInt16("summary") == 1)
            {
                Columns.AddRange(new DevGridViewColumns[]{ new DevGridViewColumns()
                { FieldName = "depot_code" , Caption = "店铺编码" , Visible = true, Width = 80, SummaryItem = SummaryItem.None },
                new DevGridViewColumns(){FieldName = "depot_name" , Caption = "店铺名称" , Visible = true ,Width = 100, SummaryItem = SummaryItem.None },
                new DevGridViewColumns(){FieldName = "depot_helpcode" , Caption = "店铺助记码" , Visible = true , Width = 100, SummaryItem = SummaryItem.None }});
            }
            // The fourteen style, colour, size, quantity, price and amount columns are always
            // added after the optional depot columns, and none of them has a summary.
            Columns.AddRange(new DevGridViewColumns[]{ new DevGridViewColumns()
                                                    { FieldName = "style_code" , Caption = "款式编码" , Visible = true, Width = 80  , SummaryItem = SummaryItem.None },
                                                    new DevGridViewColumns(){FieldName = "style_name" , Caption = "款式名称" , Visible = true ,Width = 80 , SummaryItem = SummaryItem.None },
                                                    new DevGridViewColumns(){FieldName = "color_code" , Caption = "颜色编码" , Visible = true , Width = 80, SummaryItem = SummaryItem.None },
                                                    new DevGridViewColumns(){FieldName = "color_name" , Caption = "颜色名称" , Visible = true , Width = 80 , SummaryItem = SummaryItem.None},
                                                    new DevGridViewColumns(){FieldName = "size_code" , Caption = "尺码编码" , Visible = true, Width = 80 , SummaryItem = SummaryItem.None},
                                                    new DevGridViewColumns(){FieldName = "size_name" , Caption = "尺码名称" , Visible = true ,Width = 80, SummaryItem = SummaryItem.None },
                                                    new DevGridViewColumns(){FieldName = "k_nums" , Caption = "库存数量" , Visible = true , Width = 80, SummaryItem = SummaryItem.None },
                                                    new DevGridViewColumns(){FieldName = "p_nums" , Caption = "可配数量" , Visible = true , Width = 80 , SummaryItem = SummaryItem.None},
                                                    new DevGridViewColumns(){FieldName = "x_price" , Caption = "款式现价" , Visible = true, Width = 80, SummaryItem = SummaryItem.None },
                                                    new DevGridViewColumns(){FieldName = "h_cost" , Caption = "计划成本" , Visible = true , Width = 80  , SummaryItem = SummaryItem.None},
                                                    new DevGridViewColumns(){FieldName = "j_cost" , Caption = "实际成本" , Visible = true , Width = 80 , SummaryItem = SummaryItem.None},
                                                    new DevGridViewColumns(){FieldName = "spsums" , Caption = "库存金额" , Visible = true, Width = 80, SummaryItem = SummaryItem.None },
                                                    new DevGridViewColumns(){FieldName = "hcsums" , Caption = "计划成本金额" , Visible = true , Width = 80 , SummaryItem = SummaryItem.None},
                                                    new DevGridViewColumns(){FieldName = "jcsums" , Caption = "实际成本金额" , Visible = true , Width = 80, SummaryItem = SummaryItem.None }});

            // The grid shows columns in the order they were added to the list.
            return Columns;
        }
    }
}
