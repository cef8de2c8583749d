/*
 * Registers and serves a report of stock held in other depots and warehouses, selected by style
 * and color. GetReport grants brand and role permissions, adds one style-color filter and names
 * Query. Query marks the parameters as a fuzzy search, fetches the main data set, derives the size
 * columns, and returns pivot SELECT text plus field definitions. When there are no size columns it
 * throws instead of returning an empty report.
 */
using System;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;
using System.Collections.Generic;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// 模糊查询其他仓店库存
    /// </summary>
    [ApiAttr("模糊查询其他仓店库存报表")]
    public class BLOtherStockReport : BaseBusiness
    {
        #region 报表
        [ApiAttr("report.define.otherstock.get", "模糊查询其他仓店库存报表")]
        public CloudDataEntity GetReport()
        {
            var result = new CloudDataEntity();

            var registerReport = new DefineReportRegister();

            registerReport.report_type = EnumDefineReport.Power;
            registerReport.AddPower(EnumDefinePower.Brand);
            registerReport.AddPower(EnumDefinePower.Role);

            registerReport.AddFilter(new[] {
                new DefineReportParam(EnumDefineParam.StyleColor,"filter_dtype","按款式查询","查询条件",null,null,true),
            });

            registerReport.report_query = "Query";

            result.Data = JsonHelper.ModelToJson<DefineReportRegister>(registerReport);

            return result;
        }
        #endregion

        #region 查询
        public CloudDataEntity Query()
        {
            var result = new CloudDataEntity();

            using (var report = self.GetDbReport())
            {
                var da_otherStock = new DAOtherStockReport();

                // Set before any data-access call, so every call below receives business_condition
                // inside self.Params.
                self.Params.Set("business_condition", "模糊查询", CloudDataType.String);

                // 主数据
                var dt_OtherStock = da_otherStock.QueryMainReport(report, self.Params);


                // 表字段
                var col_field = da_otherStock.QueryColumn(report, dt_OtherStock, self.Params);
                // 表字段数量
                var col_number = da_otherStock.QueryColumnNumber(report, col_field);

                // A zero column count aborts with a ResultException carrying "没有库存数据！" instead of
                // returning an empty entity.
                if (col_number > 0)
                {
                    // 表数据
                    var dt_column = da_otherStock.QueryColumnData(report, col_field);

                    result.MessageInfo = JsonHelper.ModelToJson<CustomReportFieldsArray>(this.get_report_fields(dt_column));
                    // The pivot result is wrapped as a derived table named tb, so Data carries SQL
                    // text; xuhao is the key column.
                    result.Data = "select * from " + da_otherStock.QueryData_Pivot(report, dt_OtherStock, col_field, col_number, self.Params) + " as tb";
                    result.Value = "xuhao";
                }
                else
                {
                    throw new ResultException("没有库存数据！");
                }
            }
            return result;
        }
        /// <summary>
        /// Seven fixed columns, with xuhao counted (Count) and the rest unsummed. Size columns
        /// follow, added by SingleRisesFields from rises_arr with "col_field", caption "库存明细", key
        /// "sizeid" and width 75.
        /// </summary>
        private CustomReportFieldsArray get_report_fields(DbArray rises_arr)
        {
            var fieldsArray = new CustomReportFieldsArray();

            fieldsArray.AddRange(new[] {
                new CustomReportFields("xuhao","序号",50,EnumFieldSummany.Count,"",""),
                new CustomReportFields("depotid","店铺编号",70,EnumFieldSummany.None,"",""),
                new CustomReportFields("depot_name","店铺名称",70,EnumFieldSummany.None,"",""),

                new CustomReportFields("styleid","款式编号",90,EnumFieldSummany.None,"",""),
                new CustomReportFields("style_name","款式名称",90,EnumFieldSummany.None,"",""),

                new CustomReportFields("colorid","颜色编号",70,EnumFieldSummany.None,"",""),
                new CustomReportFields("color_name","颜色名称",70,EnumFieldSummany.None,"","")
            });

            // 尺码合拼工具
            var rf = new BLPublicReportRisesFields();
            rf.SingleRisesFields(fieldsArray, rises_arr, "col_field", "库存明细", "sizeid", false, "", 75, EnumFieldSummany.None);

            return fieldsArray;
        }
        #endregion
    }
}
