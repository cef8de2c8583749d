/*
 * Registers and runs a stock-detail report that pivots stock into one column per size. GetReport
 * declares a style checkbox and a display-mode select whose options come from business_condition.
 * Query builds a main SQL, derives a column SQL from it and counts the columns. If there are none
 * it throws. Otherwise it loads the column rows, turns them into field definitions through
 * get_report_fields and BLPublicReportRisesFields, and returns a pivot select over the same SQL.
 * The two display modes differ in the pivot query used and in whether the size columns carry a Sum
 * summary.
 */
using System;
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    [ApiAttr("查询总部库存明细数量")]
    public class BLOtherStockByMerchantReport : BaseBusiness
    {
        [ApiAttr("report.define.otherstockbymerchant.get", "查询总部库存明细数量")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity result = new CloudDataEntity();

            DefineReportRegister entity = new DefineReportRegister();
            entity.report_type = EnumDefineReport.Group4;
            // Group4 type with the States and Filter powers. The checkbox has no default, and the
            // select defaults to the first business_condition option.
            entity.AddPower(EnumDefinePower.States);
            entity.AddPower(EnumDefinePower.Filter);
            entity.AddFilter(
               new DefineReportParam(EnumDefineParam.Checkbox, "filter_dtype", "按款式查询", "查询条件", null, null, true)
               , new DefineReportParam(EnumDefineParam.Select, "business_condition", "显示方式选择", "查询条件", "模糊查询", business_condition(), true)
            );

            entity.report_query = "Query";

            result.Data = JsonHelper.ModelToJson(entity);

            return result;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();
          
            using (var db = base.self.GetDbReport())
            {
                DAOtherStockReport dap = new DAOtherStockReport();
                // sql is the base query. sql_c is derived from it and describes the pivot columns.
                // Both are passed on to the pivot call, so all three steps must use the same
                // Params.
                string sql = dap.QueryMainReport(db,base.self.Params);
                string sql_c = dap.QueryColumn(db, sql, base.self.Params);
                // A count of zero or less means there are no columns to pivot on, and the else
                // branch throws.
                int n = dap.QueryColumnNumber(db, sql_c);
                if (n > 0)
                {
                    if (base.self.Params.Get("business_condition").Value == "模糊查询")
                    {
                        // Column rows are read from the same sql_c given to the pivot query, so
                        // field keys and pivot columns come from one source.
                        DbArray columndata = dap.QueryColumnData(db, sql_c);
                        result.MessageInfo = Cloud.Public.JsonHelper.ModelToJson(get_report_fields(columndata));
                        // The pivot SQL is wrapped as a derived table aliased tb and sorted by
                        // xuhao.
                        result.Data = "select * from " + dap.QueryData_Pivot(db, sql, sql_c, n, base.self.Params) + " as tb";
                        result.Value = "xuhao";
                    }
                    if (base.self.Params.Get("business_condition").Value== "按数量显示")
                    {
                        DbArray columndata = dap.QueryColumnData(db,sql_c);
                        result.MessageInfo = Cloud.Public.JsonHelper.ModelToJson(get_report_fields(columndata));
                      
                        // Same shape as the first mode, but the data comes from
                        // QueryData_PivotByNums.
                        result.Data = "select * from " + dap.QueryData_PivotByNums(db, sql, sql_c, n, base.self.Params) + " as tb";
                        result.Value = "xuhao";
                    }
                }
                else
                {
                       
                    throw new ResultException("没有库存数据！");
                }
            }
            return result;
        }

        /// <summary>
        /// Seven fixed columns come first; xuhao carries a Count summary and the rest carry none.
        /// One column per row of rises_arr follows. For example, a row with col_field "c1" and
        /// sizeid "S" becomes key "c1" with caption "库存明细|S" and width 75. istotal is false, so no
        /// total column is added.
        /// </summary>
        private CustomReportFieldsArray get_report_fields(DbArray rises_arr)
        {
            CustomReportFieldsArray qarr = new CustomReportFieldsArray();
            qarr.AddRange(new[]{new CustomReportFields("xuhao", "序号", 50, EnumFieldSummany.Count, "", ""),
                new CustomReportFields("depotid", "店铺编号", 70, EnumFieldSummany.None, "", ""),
                new CustomReportFields("depot_name", "店铺名称", 70, EnumFieldSummany.None, "", ""),
                new CustomReportFields("styleid", "款式编号", 90, EnumFieldSummany.None, "", ""),
                new CustomReportFields("style_name", "款式名称", 90, EnumFieldSummany.None, "", ""),
                new CustomReportFields("colorid", "颜色编号", 70, EnumFieldSummany.None, "", ""),
                new CustomReportFields("color_name", "颜色名称", 70, EnumFieldSummany.None, "", ""), });

            if (base.self.Params.Get("business_condition").Value == "模糊查询")
            {
                BLPublicReportRisesFields blpub = new BLPublicReportRisesFields();
                // In this mode the size columns have no summary.
                blpub.SingleRisesFields(qarr, rises_arr, "col_field", "库存明细", "sizeid", false, "", 75, EnumFieldSummany.None);
            }

            if (base.self.Params.Get("business_condition").Value == "按数量显示")
            {
                BLPublicReportRisesFields blpub = new BLPublicReportRisesFields();
                // In this mode the size columns are summed, which is the only difference from the
                // other branch.
                blpub.SingleRisesFields(qarr, rises_arr, "col_field", "库存明细", "sizeid", false, "", 75, EnumFieldSummany.Sum);
            }
            return qarr;
        }

        /// <summary>
        /// The option texts must match the comparisons in Query and get_report_fields exactly.
        /// </summary>
        private DbArray business_condition()
        {
            var array = new DbArray();
            array.Add(new DbObject("value", "模糊查询"));
            array.Add(new DbObject("value", "按数量显示"));
            return array;
        }
    }
}
