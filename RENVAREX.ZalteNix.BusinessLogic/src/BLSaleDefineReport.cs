/*
 * Defines a custom stock and sales detail report in two stages. GetReport returns a JSON
 * registration with the report type, toolbar powers and filter controls, and names "Query" as the
 * query method. Query loads the size rows once through DASaleDefineReport. It then picks either a
 * flat column layout or one with a column per size, based on filter_dtype, and returns that column
 * list together with a SELECT statement built from the data-access SQL. The column builders
 * compare filter values with the exact option strings offered in the dropdowns, so those strings
 * must stay identical in both places.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;

using Cloud.Public.Entity;
using Cloud.Public;
using Cloud.Public.DataAccess;
using RENVAREX.ZalteNix.DataAccess;
namespace RENVAREX.ZalteNix.BusinessLogic
{
    /// <summary>
    /// 定制库存销售明细报表类
    /// </summary>
    public class BLSaleDefineReport : BaseBusiness
    {
        /// <summary>
        /// 库存销售明细报表配置接口
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.zaltenix.saledefinereport.get", "库存销售明细报表(示例客户定制)")]
        public CloudDataEntity GetReport()
        {
            var data = new CloudDataEntity();
            DefineReportRegister register = new DefineReportRegister();
            register.report_type = EnumDefineReport.数据报表_与明细无关;
           register.AddPower(EnumDefinePower.清除缓存按钮);
           register.AddPower(EnumDefinePower.创建自定义报表按钮);
           // The dates are pre-filled as text: the start is the first day of the current month,
           // built from the "yyyy-MM-01" pattern, and the end is today. The checkbox defaults are
           // false for style attributes and true for the other three. Each dropdown's default is
           // one of the options its helper lists.
           register.AddFilter(new DefineReportParam[] {
                        new DefineReportParam(EnumDefineParam.文本框,"filter_begdate", "开始时间", "开始时间", DateTime.Now.ToString("yyyy-MM-01")),
                        new DefineReportParam(EnumDefineParam.文本框, "filter_enddate", "结束时间", "结束时间", DateTime.Now.ToString("yyyy-MM-dd")),
                        new DefineReportParam(EnumDefineParam.复选框,"filter_styleattr_visible", "显示款式属性", "查询条件", false),
                        new DefineReportParam(EnumDefineParam.复选框,"filter_unsell", "已配未捡",  "",true),
                        new DefineReportParam(EnumDefineParam.复选框,"filter_unexecute", "调拨单通知未执行", "", true),
                        new DefineReportParam(EnumDefineParam.复选框,"filter_zt_visible", "包含在途",  "", true),
                        new DefineReportParam(EnumDefineParam.下拉框,"filter_kc", "库存数量计算方式", "默认", "目前库存", get_filter_kc()),
                        new DefineReportParam(EnumDefineParam.下拉框,"filter_dtype", "汇总方式", "默认", "按店铺+款式汇总", get_filter_dtype()),
                    });
           // This string matches the name of the Query method in this class, so renaming that
           // method means changing this value too.
           register.report_query = "Query";
           data.Data = JsonHelper.ModelToJson(register);
            return data;
        }
        /// <summary>
        /// 库存数量计算方式
        /// </summary>
        /// <returns></returns>
        private DbArray get_filter_kc()
        {
            // These two values are compared word for word in get_two_report_fields to choose
            // between the k-prefixed and p-prefixed stock columns.
            var arr_data = new DbArray();
            arr_data.Add(new DbObject("value", "目前库存"));
            arr_data.Add(new DbObject("value", "可配库存"));
            return arr_data;
        }
        /// <summary>
        /// 库存销售明细报表查询接口
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity Query()
        {
            var data = new CloudDataEntity();
            // The report connection lives only inside this using block, and both data-access calls
            // use it.
            using (var db_report = this.self.GetDbReport())
            {
                var da_depot = new DASaleDefineReport();
                // The size rows are fetched once and shared by the column builder and QueryData1.
                // This keeps the per-size field names in the column list in step with the SQL.
                var arr_size = da_depot.QueryData_Size(db_report, base.Self.Params);
                // Only these two exact values give the flat layout. Any other value, including the
                // two "(二维)" options or an empty value, falls through to the per-size layout.
                if (base.self.Get("filter_dtype").Value == "按店铺+款式汇总" || base.self.Get("filter_dtype").Value == "按店铺+款式+颜色汇总")
                {
                    //单维表
                    data.MessageInfo = JsonHelper.ModelToJson(get_one_report_fields());
                }
                else
                {
                    //二维表
                    data.MessageInfo = JsonHelper.ModelToJson(get_two_report_fields(arr_size));
                }
                // Data holds an SQL statement, not rows. The text from QueryData1 is wrapped as a
                // derived table aliased tb, so it must be a valid table expression.
                data.Data = "SELECT * FROM " + da_depot.QueryData1(db_report, arr_size, self.Params) + " AS tb";
                // xuhao is also the first field in both column layouts.
                data.Value = "xuhao";
            }
            return data;
        }
        /// <summary>
        /// The first option here is the default that GetReport sets for filter_dtype.
        /// </summary>
        private DbArray get_filter_dtype()
        {
            var arr_data = new DbArray();
            arr_data.Add(new DbObject("value", "按店铺+款式汇总"));
            arr_data.Add(new DbObject("value", "按店铺+款式+尺码汇总(二维)"));
            arr_data.Add(new DbObject("value", "按店铺+款式+颜色汇总"));
            arr_data.Add(new DbObject("value", "按店铺+款式+颜色+尺码汇总(二维)"));            
            return arr_data;
        }
        /// <summary>
        /// 单维表字段
        /// </summary>
        /// <returns></returns>
        private CustomReportFieldsArray get_one_report_fields()
        {
            // These leading columns are shared by both flat modes. All of them carry no summary.
            var fields = new CustomReportFieldsArray();
            fields.AddRange(new CustomReportFields[]{
                new CustomReportFields("xuhao", "序号", 55, EnumFieldSummany.None),
                new CustomReportFields("st_type", "款式种类", 55, EnumFieldSummany.None),
                new CustomReportFields("st_year", "款式年份", 55, EnumFieldSummany.None),
                new CustomReportFields("st_month", "款式季节", 55, EnumFieldSummany.None),
                new CustomReportFields("st_pitch", "款式定位", 55, EnumFieldSummany.None),
                new CustomReportFields("st_patern", "款式风格", 55, EnumFieldSummany.None),
                new CustomReportFields("st_xl", "款式小类", 55, EnumFieldSummany.None),
                new CustomReportFields("st_area", "仓店地区", 55, EnumFieldSummany.None),
                new CustomReportFields("merchantname", "仓店一级结算方名称", 80, EnumFieldSummany.None),
                new CustomReportFields("depot_name", "仓店名称", 100, EnumFieldSummany.None),
                new CustomReportFields("styleid", "款式编码", 55, EnumFieldSummany.None),
                new CustomReportFields("style_name", "款式名称", 55, EnumFieldSummany.None)});
            // The colour columns appear only in the style+colour mode, placed between the style
            // name and the price columns.
            if (self.Get("filter_dtype").Value == "按店铺+款式+颜色汇总")
            {
                fields.AddRange(new CustomReportFields[]{
                   new CustomReportFields("colorid", "颜色编号", 55, EnumFieldSummany.None),
                   new CustomReportFields("color_name", "颜色名称", 55, EnumFieldSummany.None)});
            }
            // In this layout, sales and stock are single totals with no summary flag, unlike the
            // per-size layout.
            fields.AddRange(new CustomReportFields[]{
                new CustomReportFields("style_xprice", "款式现价", 55, EnumFieldSummany.None),
                new CustomReportFields("h_cost", "款式计划成本", 55, EnumFieldSummany.None),
                new CustomReportFields("supplier_name", "款式供应商简称", 80, EnumFieldSummany.None),
                new CustomReportFields("retail_total", "销售数量", 55, EnumFieldSummany.None),
                new CustomReportFields("xpsums", "销售金额", 55, EnumFieldSummany.None),
                new CustomReportFields("jpsums", "销售成本金额", 70, EnumFieldSummany.None),
                new CustomReportFields("stock_total", "库存数量", 55, EnumFieldSummany.None),
                new CustomReportFields("stock_price", "库存成本金额", 70, EnumFieldSummany.None)});
            // This filter is read from Params rather than through self.Get and compared with the
            // literal text "True". Any other value, including a missing one, leaves the attribute
            // columns out.
            if (base.self.Params.Get("filter_styleattr_visible").Value == "True")
            {
                //自定义属性
                var fieldsAttr = new Cloud.Public.BusinessLogic.report.BLReportBaseFieldsAttr();
                // The style attribute fields are always appended last, after the stock columns.
                fields.AddRange(fieldsAttr.GetStyleRisesFields());
            }
            return fields;
        }
        /// <summary>
        /// 二维数据表_字段
        /// </summary>
        /// <returns></returns>
        private CustomReportFieldsArray get_two_report_fields(DbArray arr_size)
        {
            // These fifteen leading columns are present in every per-size mode.
            var fields = new CustomReportFieldsArray();
            fields.AddRange(new CustomReportFields[]{
                    new CustomReportFields("xuhao", "序号", 55, EnumFieldSummany.None),
                    new CustomReportFields("st_type", "款式种类", 55, EnumFieldSummany.None),
                    new CustomReportFields("st_year", "款式年份", 55, EnumFieldSummany.None),
                    new CustomReportFields("st_month", "款式季节", 55, EnumFieldSummany.None),
                    new CustomReportFields("st_pitch", "款式定位", 55, EnumFieldSummany.None),
                    new CustomReportFields("st_patern", "款式风格", 55, EnumFieldSummany.None),
                    new CustomReportFields("st_xl", "款式小类", 55, EnumFieldSummany.None),
                    new CustomReportFields("st_area", "仓店地区", 55, EnumFieldSummany.None),
                    new CustomReportFields("merchantname", "仓店一级结算方名称", 80, EnumFieldSummany.None),
                    new CustomReportFields("depot_name", "仓店名称", 100, EnumFieldSummany.None),
                    new CustomReportFields("styleid", "款式编码", 55, EnumFieldSummany.None),
                    new CustomReportFields("style_name", "款式名称", 55, EnumFieldSummany.None),  
                    new CustomReportFields("style_xprice", "款式现价", 55, EnumFieldSummany.None),
                    new CustomReportFields("h_cost", "款式计划成本", 55, EnumFieldSummany.None),
                    new CustomReportFields("supplier_name", "款式供应商简称", 80, EnumFieldSummany.None)});
                    // The arrival, departure and last-sale date columns and the rolling sales
                    // counts are added only for the style+colour+size option. The sales-count
                    // columns are summed.
                    if (self.Get("filter_dtype").Value == "按店铺+款式+颜色+尺码汇总(二维)") {
                    fields.AddRange(new CustomReportFields[]{
                        new CustomReportFields("minday", "最早到店日期", 100, EnumFieldSummany.None),
                        new CustomReportFields("maxday", "最后到店日期", 100, EnumFieldSummany.None),
                        new CustomReportFields("thmaxday", "最后离店日期", 100, EnumFieldSummany.None),
                        new CustomReportFields("maxsetday", "最后销售日期", 100, EnumFieldSummany.None),
                        new CustomReportFields("ljretail_nums", "累计销售", 80, EnumFieldSummany.Sums),
                        new CustomReportFields("ljretail_two_nums", "前15天销售", 80, EnumFieldSummany.Sums),
                        new CustomReportFields("ljretail_seven_nums", "前7天销售", 80, EnumFieldSummany.Sums),
                        new CustomReportFields("ljretail_week_nums", "本周销售", 80, EnumFieldSummany.Sums)});
                    }
                    // For the style+colour+size option, the colour columns come after the date and
                    // rolling-sales columns.
                    if (self.Get("filter_dtype").Value == "按店铺+款式+颜色+尺码汇总(二维)" || self.Get("filter_dtype").Value == "按店铺+款式+颜色汇总") {
                         fields.AddRange(new CustomReportFields[]{
                             new CustomReportFields("colorid", "颜色编号", 55, EnumFieldSummany.None),
                             new CustomReportFields("color_name", "颜色名称", 55, EnumFieldSummany.None)});
                    }                    
                    // Each size row adds one summed sales column named "r" plus its sizeid. For
                    // example, sizeid "38" gives field r38 with the caption "销售数量|38". If arr_size
                    // is empty, no per-size sales columns are added and only the totals follow.
                    foreach (DbObject dr in arr_size) {
                        fields.AddRange(new CustomReportFields[]{
                           new CustomReportFields("r"+dr.GetString("sizeid"), "销售数量|" + dr.GetString("sizeid"), 55, EnumFieldSummany.Sums)});
                    }  
                    fields.AddRange(new CustomReportFields[]{
                        new CustomReportFields("retail_total", "销售合计", 55, EnumFieldSummany.Sums),
                        new CustomReportFields("xpsums", "销售金额", 55, EnumFieldSummany.None),
                        new CustomReportFields("jpsums", "销售成本金额", 70, EnumFieldSummany.None)});
                    // With "目前库存", each size gets a "k"-prefixed stock column in the same order as
                    // the sales columns, for example k38.
                    if (base.self.Get("filter_kc").Value == "目前库存") {
                        foreach (DbObject dr in arr_size) {
                            fields.AddRange(new CustomReportFields[]{
                               new CustomReportFields("k"+dr.GetString("sizeid"), "目前库存数量|"+dr.GetString("sizeid"), 55, EnumFieldSummany.Sums)});
                        }
                    }
                    // With "可配库存", the prefix is "p" instead. A filter_kc value that matches
                    // neither option adds no per-size stock columns, but the stock totals below
                    // are still added.
                    if (base.self.Get("filter_kc").Value == "可配库存") {
                        foreach (DbObject dr in arr_size) {
                            fields.AddRange(new CustomReportFields[]{
                               new CustomReportFields("p"+dr.GetString("sizeid"), "可配库存数量|"+dr.GetString("sizeid"), 55, EnumFieldSummany.Sums)});
                        }
                    }
                    // The stock total is summed here, while the stock cost amount has no summary.
                    fields.AddRange(new CustomReportFields[]{
                       new CustomReportFields("stock_total", "库存合计", 55, EnumFieldSummany.Sums),
                       new CustomReportFields("stock_price", "库存成本金额", 70, EnumFieldSummany.None)});
                    // This works the same way as the flat layout: the attribute fields are
                    // appended last, but only when the Params value is exactly "True".
                    if (base.self.Params.Get("filter_styleattr_visible").Value == "True") {
                       //自定义属性
                       var fieldsAttr = new Cloud.Public.BusinessLogic.report.BLReportBaseFieldsAttr();
                       fields.AddRange(fieldsAttr.GetStyleRisesFields());
                    }
            return fields;
        }
    }
}
