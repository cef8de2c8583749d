/*
 * Registers and serves the seasonal sell-through-to-stock ratio report. GetReport returns the
 * registration as JSON: report type, permissions, and four query filters, including the
 * "filter_summary" dropdown. Its report_query value "Query" names the method that later supplies
 * the data. Query wraps the data-access result in a select statement and sets "xuhao" as the key
 * column. It also returns a column layout from get_report_fields. That layout grows with the
 * chosen summary option, so the option strings in get_filter_summary must match the literals
 * compared in get_report_fields exactly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using RENVAREX.DefineReport.DataAccess;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.BusinessLogic
{
    [ApiAttr("分季节销存比报表")]
    public class BLSeasonRetailStocRatioReport:BaseBusiness
    {
        /// <summary>
        /// 获取报表
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.define.season.retailstock.ratio.get", "注册分季节销存比报表报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity ce = new CloudDataEntity();
            DefineReportRegister reg = new DefineReportRegister();
            reg.report_type = EnumDefineReport.阳光报表;
            reg.AddPower(EnumDefinePower.报表查询权限);
            reg.AddPower(EnumDefinePower.条数设置权限);
            // The start date defaults to the first day of the current month through the
            // "yyyy-MM-01" format, while the end date is passed as the current DateTime itself.
            // The summary dropdown defaults to "按款式汇总", which matches neither extra branch in
            // get_report_fields, so by default only style-level columns are shown.
            reg.AddFilter(new DefineReportParam[]
            {
                new DefineReportParam(EnumDefineParam.文本, "filter_date", "按日期查询", "查询条件", null, null, false),
                new DefineReportParam(EnumDefineParam.文本, "filter_begdate", "开始日期", "查询条件", System.DateTime.Now.ToString("yyyy-MM-01"), null, true),
                new DefineReportParam(EnumDefineParam.文本, "filter_enddate", "结束日期", "查询条件", System.DateTime.Now, null, true),
                new DefineReportParam(EnumDefineParam.下拉单选, "filter_summary", "汇总方式", "默认", "按款式汇总", get_filter_summary(), true),
            });
            // The string is the name of this class's Query method, which is invoked by name when
            // data is requested.
            reg.report_query = "Query";
            ce.Data = JsonHelper.ModelToJson(reg);
            return ce;
        }
        /// <summary>
        /// 获取汇总方式
        /// </summary>
        /// <returns></returns>
        private DbArray get_filter_summary()
        {
            // Each entry is an object with a single "value" key. These exact strings are what
            // get_report_fields compares against, so renaming one here without changing it there
            // silently drops the extra columns.
            DbArray data = new DbArray();
            data.Add(new DbObject("value", "按款式汇总"));
            data.Add(new DbObject("value", "按款色汇总"));
            data.Add(new DbObject("value", "按款号汇总"));
            return data;
        }
        /// <summary>
        /// 动态字段
        /// </summary>
        /// <returns></returns>
        private CustomReportFieldsArray get_report_fields()
        {
            // These three identity columns always lead the layout, whichever summary option is
            // chosen.
            CustomReportFieldsArray results = new CustomReportFieldsArray
            {
                new CustomReportFields("xuhao","序号",55,EnumFieldSummany.无,"",""),
                new CustomReportFields("styleid","款式编号",100,EnumFieldSummany.无,"",""),
                new CustomReportFields("style_name","款式名称",120,EnumFieldSummany.无,"",""),
            };
            // The two checks test distinct literals, so at most one of them adds columns. Any
            // other value, including the default, adds nothing here.
            if (self.Params.Get("filter_summary").Value == "按款色汇总")
            {
                results.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields("colorid","颜色编号",80,EnumFieldSummany.无,"",""),
                    new CustomReportFields("color_name","颜色名称",80,EnumFieldSummany.无,"",""),
                });
            }
            // The size-level option adds color columns plus a size column. For example, it yields
            // 3 + 3 + 11 = 17 columns, against 14 for the default option.
            if (self.Params.Get("filter_summary").Value == "按款号汇总")
            {
                results.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields("colorid","颜色编号",80,EnumFieldSummany.无,"",""),
                    new CustomReportFields("color_name","颜色名称",80,EnumFieldSummany.无,"",""),
                    new CustomReportFields("sizeid","尺码编号",80,EnumFieldSummany.无,"","") 
                });
            }
            // The eleven measure columns are appended last for every option. All are summed except
            // xc_rate, which is marked EnumFieldSummany.无 and so gets no total.
            results.AddRange(new CustomReportFields[]
            { 
                new CustomReportFields("jh_nums","总计划数",70,EnumFieldSummany.求和,"",""),
                new CustomReportFields("rk_nums","总入库数",70,EnumFieldSummany.求和,"",""),
                new CustomReportFields("sc_nums","总实裁数",70,EnumFieldSummany.求和,"",""),
                new CustomReportFields("rkcy_nums","入库差异",70,EnumFieldSummany.求和,"",""),
                new CustomReportFields("jmch_nums","加盟总出货",70,EnumFieldSummany.求和,"",""),
                new CustomReportFields("zych_nums","自营出货",70,EnumFieldSummany.求和,"",""),
                new CustomReportFields("zyxs_nums","自营销售",70,EnumFieldSummany.求和,"",""),
                new CustomReportFields("k_nums","目前库存",70,EnumFieldSummany.求和,"",""),
                new CustomReportFields("zc_nums","目前[总仓/分货仓/订货仓]库存",70,EnumFieldSummany.求和,"",""),
                new CustomReportFields("xc_rate","自营销存比",70,EnumFieldSummany.无,"",""),
                new CustomReportFields("yxdwrk","已下单为入库数量",70,EnumFieldSummany.求和,"",""),
            });
            return results;
        }
        /// <summary>
        /// 动态数据源
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity Query()
        {
            CloudDataEntity ce = new CloudDataEntity();
            using (DbReport dbReport = self.GetDbReport())
            {
                // The DbReport is disposed when the using block ends. The returned Data is
                // therefore only the SQL text, built by prefixing "select * from " to whatever
                // GetDepotRetail returns for the current parameters.
                DASeasonRetailStocRatioReport da = new DASeasonRetailStocRatioReport();
                string filter_begdate = self.Get("filter_begdate").Value;
                string filter_enddate = self.Get("filter_enddate").Value;
                //供商服查询条件
                ce.Data = "select * from " + da.GetDepotRetail(dbReport, self.Params);
                //这个字段确定是哪一个字段，不让框架自动判断
                ce.Value = "xuhao";
                //动态字段
                ce.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
            }
            return ce;
        }
    }
}
