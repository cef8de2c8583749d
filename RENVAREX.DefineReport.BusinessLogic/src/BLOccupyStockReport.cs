/*
 * Registers and serves an occupied-stock report listing documents with their shipping and
 * receiving depots, notification status, style and color attributes, and per-size stock columns.
 * GetReportParams and RegisterReport1 build nearly identical registrations: the first adds begin
 * and end dates and names Query, while the second has no dates and names QueryReport. Both query
 * methods branch on the multi-header checkbox, derive size columns from a base data set, and
 * return SELECT text with column definitions keyed on xuhao. The two differ only in the
 * data-access call that produces that base set. When no size columns are found, the returned
 * entity carries no data.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;
namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// 占用库存
    /// </summary>
    [ApiAttr("占用库存报表")]
    public class BLOccupyStockReport : BaseBusiness
    {
        // 自定义报表参数
        [ApiAttr("report.define.occupystock.get", "占用库存报表")]
        public CloudDataEntity GetReportParams()
        {
            var result = new CloudDataEntity();

            var registerReport = new DefineReportRegister();

            // bycross, report_type and ShowStyleImage are set the same way in RegisterReport1.
            registerReport.bycross = true;
            registerReport.report_type = EnumDefineReport.Power;
            registerReport.ShowStyleImage = true;

            // WXUser users get only the role permission; every other user type also gets the depot
            // permission.
            if (self.Params.UserType != EnumUserType.WXUser)
            {
                registerReport.AddPower(EnumDefinePower.Depot);
            }
            registerReport.AddPower(EnumDefinePower.Role);

            registerReport.AddFilter(new[] {
                new DefineReportParam(EnumDefineParam.Date, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"), null, true),                
                new DefineReportParam(EnumDefineParam.Date, "filter_enddate", "结束日期", "查询条件", DateTime.Now, null, true),         
                new DefineReportParam(EnumDefineParam.CheckBox,"filter_rises_visible","尺码多抬头","查询条件",false,null,true),
                new DefineReportParam(EnumDefineParam.Combox,"filter_tzstates","通知状态","查询条件","不限",this.get_filter_tzstates(),true)
            });

            // Names the Query method of this class, which takes its base data from QueryReport1.
            registerReport.report_query = "Query";

            result.Data = JsonHelper.ModelToJson<DefineReportRegister>(registerReport);

            return result;
        }
        /// <summary>
        /// Same as GetReportParams but without the date filters, and it names QueryReport, which
        /// takes its base data from GetReportData.
        /// </summary>
        [ApiAttr("report.define.occupystock.new.register", "占用库存报表（不包含日期选择）")]
        public CloudDataEntity RegisterReport1( )
        {
            var result = new CloudDataEntity();

            var registerReport = new DefineReportRegister();

            registerReport.bycross = true;
            registerReport.report_type = EnumDefineReport.Power;
            registerReport.ShowStyleImage = true;

            if (self.Params.UserType != EnumUserType.WXUser)
            {
                registerReport.AddPower(EnumDefinePower.Depot);
            }
            registerReport.AddPower(EnumDefinePower.Role);

            registerReport.AddFilter(new[] {               
                new DefineReportParam(EnumDefineParam.CheckBox,"filter_rises_visible","尺码多抬头","查询条件",false,null,true),
                new DefineReportParam(EnumDefineParam.Combox,"filter_tzstates","通知状态","查询条件","不限",this.get_filter_tzstates(),true)
            });

            registerReport.report_query = "QueryReport";

            result.Data = JsonHelper.ModelToJson<DefineReportRegister>(registerReport);
            return result;
        }
        // combox数值
        private DbArray get_filter_tzstates()
        {
            // Options are objects with one "value" key. "不限" comes first and is the default in
            // both registrations.
            var tzotates = new DbArray();
            tzotates.Add(new DbObject("value", "不限"));
            tzotates.Add(new DbObject("value", "未通知发货"));
            tzotates.Add(new DbObject("value", "已通知发货"));
            return tzotates;
        }
        // 报表数据集
        private CustomReportFieldsArray get_report_fields(DbArray arr_size)
        {
            var fieldsArray = new CustomReportFieldsArray();

            fieldsArray.AddRange(new CustomReportFields[] {
                new CustomReportFields("xuhao","序号",55,EnumFieldSummany.None,"",""),

                new CustomReportFields("code","单据编号",180,EnumFieldSummany.None,"",""),
                new CustomReportFields("tz_states","通知状态",90,EnumFieldSummany.None,"",""),
                new CustomReportFields("setdepotid","发货地编号",90,EnumFieldSummany.None,"",""),
                new CustomReportFields("setdepotname","发货地名称",90,EnumFieldSummany.None,"",""),
                new CustomReportFields("depotid","收货地编号",90,EnumFieldSummany.None,"",""),
                new CustomReportFields("depotname","收货地名称",90,EnumFieldSummany.None,"",""),
                new CustomReportFields("d_type","单据类型",99,EnumFieldSummany.None,"",""),
                new CustomReportFields("sure_name","登账人",70,EnumFieldSummany.None,"",""),
                new CustomReportFields("sure_date","登账日期",80,EnumFieldSummany.None,"",""),             
                new CustomReportFields("styleid","款式编号",80,EnumFieldSummany.None,"",""),
                new CustomReportFields("stylename","款式名称",80,EnumFieldSummany.None,"",""),
                new CustomReportFields("st_type","款式种类",80,EnumFieldSummany.None,"",""),
                new CustomReportFields("st_pitch","款式定位",80,EnumFieldSummany.None,"",""),
                new CustomReportFields("st_sex","款式性别",80,EnumFieldSummany.None,"",""),
                new CustomReportFields("st_xl","款式小类",80,EnumFieldSummany.None,"",""),
                new CustomReportFields("colorid","颜色编号",80,EnumFieldSummany.None,"",""),
                new CustomReportFields("colorname","颜色名称",80,EnumFieldSummany.None,"","")
            });

            foreach (DbObject dr in arr_size)
            {
                fieldsArray.AddRange(new CustomReportFields[] {
                    new CustomReportFields("stock_"+dr.GetString("sizegroup"),dr.GetString("sizeid")??"",55,EnumFieldSummany.None,"",""),
                });
            }

            // Only stock_total is summed (Summany); every other column, size columns included,
            // uses None.
            fieldsArray.AddRange(new CustomReportFields[] {                
                new CustomReportFields("stock_total","合计",55,EnumFieldSummany.Summany,"",""),                
            });

            return fieldsArray;
        }
        // 报表数据集
        private CustomReportFieldsArray get_report_fields1(DbArray rises_arr)
        {
            var fieldsArray = new CustomReportFieldsArray();

            fieldsArray.AddRange(new CustomReportFields[] {
                new CustomReportFields("xuhao","序号",55,EnumFieldSummany.None,"",""),

                new CustomReportFields("code","单据编号",180,EnumFieldSummany.None,"",""),
                new CustomReportFields("tz_states","通知状态",90,EnumFieldSummany.None,"",""),
                new CustomReportFields("setdepotid","发货地编号",90,EnumFieldSummany.None,"",""),
                new CustomReportFields("setdepotname","发货地名称",90,EnumFieldSummany.None,"",""),
                new CustomReportFields("depotid","收货地编号",90,EnumFieldSummany.None,"",""),
                new CustomReportFields("depotname","收货地名称",90,EnumFieldSummany.None,"",""),
                new CustomReportFields("d_type","单据类型",99,EnumFieldSummany.None,"",""),
                new CustomReportFields("sure_name","登账人",70,EnumFieldSummany.None,"",""),
                new CustomReportFields("sure_date","登账日期",80,EnumFieldSummany.None,"",""),             
                new CustomReportFields("styleid","款式编号",80,EnumFieldSummany.None,"",""),
                new CustomReportFields("stylename","款式名称",80,EnumFieldSummany.None,"",""),
                new CustomReportFields("st_type","款式种类",80,EnumFieldSummany.None,"",""),
                new CustomReportFields("st_pitch","款式定位",80,EnumFieldSummany.None,"",""),
                new CustomReportFields("st_sex","款式性别",80,EnumFieldSummany.None,"",""),
                new CustomReportFields("st_xl","款式小类",80,EnumFieldSummany.None,"",""),
                new CustomReportFields("colorid","颜色编号",80,EnumFieldSummany.None,"",""),
                new CustomReportFields("colorname","颜色名称",80,EnumFieldSummany.None,"","")
            });

            // 尺码合拼工具
            var rf = new BLPublicReportRisesFields();

            // CompleteColumnFields runs on rises_arr before it goes to MuchRisesFields. That call
            // is given prefix "stock", group caption "尺码组", total column "stock_total" at width
            // 75, and Summany for both summary arguments.
            rf.CompleteColumnFields(rises_arr);
            rf.MuchRisesFields(fieldsArray, rises_arr, "stock", "尺码组", true, "stock_total", 75, EnumFieldSummany.Summany, EnumFieldSummany.Summany);

            return fieldsArray;
        }
        // 占用库存报表数据
        public CloudDataEntity Query()
        {
            // Starts empty. If the size checks below find nothing, the entity is returned with no
            // Data, MessageInfo or Value.
            var result = new CloudDataEntity();

            using (var report = self.GetDbReport())
            {
                var da_occupyStock = new DAOccupyStockReport();

                // Compared with the string "True", so only a checked box takes the multi-header
                // branch. Any other value, including the default false, takes the single-header
                // branch.
                if (self.Params.Get("filter_rises_visible").Value == "True")
                {
                    // 录单数据集
                    var dt_balanceStock_taskid = da_occupyStock.QueryReport1(report, self.Params);

                    // 尺码组
                    var sqlSizeGroup = da_occupyStock.QueryData_Rises_SizeGroup(report, dt_balanceStock_taskid, self.Params);
                    // 尺码数量
                    var sizeNumber = da_occupyStock.QueryData_SizeNumber(report, sqlSizeGroup);

                    // sqlSizeGroup feeds both this count and the pivot below; a count of zero
                    // skips building any result.
                    if (sizeNumber > 0)
                    {
                        // 尺码组数据集
                        var dt_sizeGroup = da_occupyStock.QuerySizeGroup(report, dt_balanceStock_taskid, self.Params);

                        // Column definitions come from QuerySizeGroup while the data SQL comes
                        // from QueryData_Rises_Pivot, and both are built from the same
                        // dt_balanceStock_taskid.
                        result.MessageInfo = JsonHelper.ModelToJson<CustomReportFieldsArray>(this.get_report_fields1(dt_sizeGroup));
                        // The data-access result is wrapped as a derived table named tb, so Data
                        // holds SQL text, not rows.
                        result.Data = "select * from " + da_occupyStock.QueryData_Rises_Pivot(report, dt_balanceStock_taskid, sqlSizeGroup, sizeNumber, self.Params) + " as tb";
                        // xuhao is the first column in both field layouts.
                        result.Value = "xuhao";
                    }
                }
                else
                {
                    // 录单数据集
                    var dt_occupystock = da_occupyStock.QueryReport1(report, self.Params);

                    // Each size entry becomes a stock_ column in get_report_fields and is also
                    // passed to QueryData, so both are built from the same list.
                    var arr_size = da_occupyStock.QueryData_Size(report, dt_occupystock);

                    if (arr_size.Count > 0)
                    {
                        result.MessageInfo = JsonHelper.ModelToJson<CustomReportFieldsArray>(this.get_report_fields(arr_size));
                        result.Data = "select * from " + da_occupyStock.QueryData(report, dt_occupystock, arr_size, self.Params) + " as tb";
                        result.Value = "xuhao";
                    }
                }
            }
            // 返回数据集
            return result;
        }
        /// <summary>
        /// Same two branches as Query; only the base data set differs, coming from GetReportData to
        /// match RegisterReport1, which offers no date filters.
        /// </summary>
        public CloudDataEntity QueryReport()
        {
            var result = new CloudDataEntity();

            using (var report = self.GetDbReport())
            {
                var da_occupyStock = new DAOccupyStockReport();

                if (self.Params.Get("filter_rises_visible").Value == "True")
                {
                    // 录单数据集
                    var dt_balanceStock_taskid = da_occupyStock.GetReportData(report, self.Params);

                    // 尺码组
                    var sqlSizeGroup = da_occupyStock.QueryData_Rises_SizeGroup(report, dt_balanceStock_taskid, self.Params);
                    // 尺码数量
                    var sizeNumber = da_occupyStock.QueryData_SizeNumber(report, sqlSizeGroup);

                    if (sizeNumber > 0)
                    {
                        // 尺码组数据集
                        var dt_sizeGroup = da_occupyStock.QuerySizeGroup(report, dt_balanceStock_taskid, self.Params);

                        result.MessageInfo = JsonHelper.ModelToJson<CustomReportFieldsArray>(this.get_report_fields1(dt_sizeGroup));
                        result.Data = "select * from " + da_occupyStock.QueryData_Rises_Pivot(report, dt_balanceStock_taskid, sqlSizeGroup, sizeNumber, self.Params) + " as tb";
                        result.Value = "xuhao";
                    }
                }
                else
                {
                    // 录单数据集
                    var dt_occupystock = da_occupyStock.GetReportData(report, self.Params);

                    var arr_size = da_occupyStock.QueryData_Size(report, dt_occupystock);

                    if (arr_size.Count > 0)
                    {
                        result.MessageInfo = JsonHelper.ModelToJson<CustomReportFieldsArray>(this.get_report_fields(arr_size));
                        result.Data = "select * from " + da_occupyStock.QueryData(report, dt_occupystock, arr_size, self.Params) + " as tb";
                        result.Value = "xuhao";
                    }
                }
            }
            // 返回数据集
            return result;
        }
    }
}
