/*
 * Builds a stock and sales report whose columns depend on the depots found for the request.
 * ReportRegister fetches the depot list once and passes that same DbArray both to GetFields, which
 * makes the per-depot column definitions, and to GetRepot, which builds the data. The column
 * layout is serialized into MessageInfo. The resulting DataTable, built with the session's temp
 * table name, goes into Data.
 */
namespace RENVAREX.ExtReport.BusinessLogic
{
    using Cloud.Public;
    using Cloud.Public.Entity;
    using RENVAREX.ExtReport.DataAccess;
    using System.Collections.Generic;
    using System.Data;

    /// <summary>
    /// 报表
    /// </summary>
    [ApiAttr("固定报表-库存销售报表")]
    public class BLStockSalesReport : BaseBusiness
    {
        [ApiAttr("report.define.stocksalesreport.register", "库存销售报表")]
        public CloudDataEntity ReportRegister()
        {
            CloudDataEntity entity;
            using (DbReport report = base.self.GetDbReport())
            {
                CloudDataEntity entity2 = new CloudDataEntity();
                DAStockSalesReport da = new DAStockSalesReport();
                // Both GetFields and GetRepot take this array, so it has to be fetched before
                // either of them runs.
                DbArray depotArray = da.GetDepot(report, base.self.Params);
                entity2.MessageInfo = JsonHelper.ModelToJson<List<DevGridViewColumns>>(GetFields(depotArray));
                string tableName = base.self.GetTempTable;
                entity2.Data = JsonHelper.ModelToJson<DataTable>(da.GetRepot(report, base.self.Params, depotArray, tableName));
                entity2.Tag = 0x58;
                entity = entity2;
            }
            return entity;
        }

        /// <summary>
        /// Lays out 8 fixed style columns, then two Sum columns for each depot, then three Sum
        /// total columns under one group title. With 3 depots that gives 8 + 6 + 3 = 17 columns,
        /// and with no depots it gives 11.
        /// </summary>
        private List<DevGridViewColumns> GetFields(DbArray dba)
        {
            List<DevGridViewColumns> list = new List<DevGridViewColumns>();
            list.AddRange(new DevGridViewColumns[] { new DevGridViewColumns { FieldName = "id", Caption = "序号", Visible = true, Width = 60, SummaryItem = SummaryItem.Count }, new DevGridViewColumns { FieldName = "style_code", Caption = "款式编码", Visible = true, Width = 80, SummaryItem = SummaryItem.None }, new DevGridViewColumns { FieldName = "style_name", Caption = "款式名称", Visible = true, Width = 100, SummaryItem = SummaryItem.None }, new DevGridViewColumns { FieldName = "upgoodsdate", Caption = "上货期", Visible = true, Width = 100, SummaryItem = SummaryItem.None }, new DevGridViewColumns { FieldName = "outgoodsdate", Caption = "最后发货期", Visible = true, Width = 80, SummaryItem = SummaryItem.None }, new DevGridViewColumns { FieldName = "j_price", Caption = "款式原价", Visible = true, Width = 80, SummaryItem = SummaryItem.None }, new DevGridViewColumns { FieldName = "x_price", Caption = "款式现价", Visible = true, Width = 80, SummaryItem = SummaryItem.None }, new DevGridViewColumns { FieldName = "selltype", Caption = "款式销售类型", Visible = true, Width = 80, SummaryItem = SummaryItem.None } });
            foreach (DbObject depot in (List<DbObject>) dba)
            {
                // Each per-depot field name joins a prefix to the depot id, so depot_id 12 yields
                // xs12 for sales and kc12 for stock, both grouped under that depot's name. Two
                // depots with the same id would give duplicate field names.
                list.Add(new DevGridViewColumns { FieldName = string.Format("xs{0}", depot.GetString("depot_id")), Caption = "销售", Visible = true, Width = 80, SummaryItem = SummaryItem.Sum, GroupTitle = depot.GetString("depot_name") });
                list.Add(new DevGridViewColumns { FieldName = string.Format("kc{0}", depot.GetString("depot_id")), Caption = "库存", Visible = true, Width = 80, SummaryItem = SummaryItem.Sum, GroupTitle = depot.GetString("depot_name") });
            }
            list.AddRange(new DevGridViewColumns[] { new DevGridViewColumns { FieldName = "salesums", Caption = "总销售", Visible = true, Width = 80, SummaryItem = SummaryItem.Sum, GroupTitle = "总计" }, new DevGridViewColumns { FieldName = "stocksums", Caption = "总库存", Visible = true, Width = 80, SummaryItem = SummaryItem.Sum, GroupTitle = "总计" }, new DevGridViewColumns { FieldName = "warehousesums", Caption = "总仓库存", Visible = true, Width = 80, SummaryItem = SummaryItem.Sum, GroupTitle = "总计" } });
            return list;
        }
    }
}
