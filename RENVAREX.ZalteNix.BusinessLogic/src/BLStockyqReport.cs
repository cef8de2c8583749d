/*
 * Defines and serves an overdue-not-shelved warehouse report. It has four date filters and a
 * filter_dtype select with three grouping levels: style, style plus colour, and item number. Query
 * opens a DbReport connection, wraps the SQL from DAStockyqReport.QueryData1 as a derived table
 * named tb, and returns it with a header. get_report_fields adds columns according to
 * filter_dtype, so its string comparisons must match the get_filter_dtype options.
 */
using Cloud.Public;
using Cloud.Public.DataAccess;
using Cloud.Public.Entity;
using RENVAREX.ZalteNix.DataAccess;
using System;
using System.Collections.Generic;

namespace RENVAREX.ZalteNix.BusinessLogic
{
    public class BLStockyqReport : BaseBusiness
    {
        /// <summary>
        /// 获取报表定义
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.zaltenix.stockyqreport.get", "仓库逾期未上架报表(纤依定制)")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity result = new CloudDataEntity();
            {
                DefineReportRegister pReport = new DefineReportRegister();
                // listsql marks the report as one whose data arrives as SQL text, which matches
                // what Query returns.
                pReport.report_type = EnumDefineReport.listsql;
                pReport.AddPower(EnumDefinePower.less);
                pReport.AddPower(EnumDefinePower.zaltenix);
                // The begin dates default to day 01 of the current month through the "yyyy-MM-01"
                // format, and the end dates default to today.
                pReport.AddFilter(new[]{
                new DefineReportParam(EnumDefineParam.date,"filter_rkbegdate","入库开始时间","入库开始时间",DateTime.Now.ToString("yyyy-MM-01")),
                new DefineReportParam(EnumDefineParam.date,"filter_rkenddate","入库结束时间","入库结束时间",DateTime.Now.ToString("yyyy-MM-dd")),
                new DefineReportParam(EnumDefineParam.date,"filter_dbbegdate","调拨开始时间","调拨开始时间",DateTime.Now.ToString("yyyy-MM-01")),
                new DefineReportParam(EnumDefineParam.date,"filter_dbenddate","调拨结束时间","调拨结束时间",DateTime.Now.ToString("yyyy-MM-dd")),
                new DefineReportParam(EnumDefineParam.select,"filter_dtype","汇总方式","默认","按店铺+款式汇总",get_filter_dtype())
                }
                );
                pReport.report_query = "Query";
                result.Data = JsonHelper.ModelToJson(pReport);
                return result;
            }

        }

        /// <summary>
        /// 报表的库存参数说明
        /// </summary>
        DbArray get_filter_kc()
        {
            // Gives the two stock options 目前库存 and 可配库存 as value objects.
            DbArray result = new DbArray();
            result.Add(new DbObject("value", "目前库存"));
            result.Add(new DbObject("value", "可配库存"));
            return result;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();
            // Unlike the other stock reports, this one reads through a DbReport connection instead
            // of a DbBase.
            using (DbReport db = self.GetDbReport())
            {
                DAStockyqReport da = new DAStockyqReport();
                result.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                /*****报表数据******/
                result.Data = "SELECT * FROM " + da.QueryData1(db, self.Params)+ " AS tb";
                result.Value = "xuhao";
            }
            return result;
        }

        /// <summary>
        /// The first option, 按店铺+款式汇总, is also the filter's default in GetReport.
        /// </summary>
        private DbArray get_filter_dtype()
        {
            DbArray result = new DbArray();
            result.Add(new DbObject("value", "按店铺+款式汇总"));
            result.Add(new DbObject("value", "按店铺+款色汇总"));
            result.Add(new DbObject("value", "按店铺+款号汇总"));
            return result;
        }
        /// <summary>
        /// 报表的表头
        /// </summary>
        CustomReportFieldsArray get_report_fields()
        {
            CustomReportFieldsArray result = new CustomReportFieldsArray();
            result.AddRange(new[]{
            new CustomReportFields("xuhao","序号",55,EnumFieldSummany.none,"",""),
            new CustomReportFields("depotid","店铺编号",80,EnumFieldSummany.none,"",""),
            new CustomReportFields("depotname","店铺名称",100,EnumFieldSummany.none,"","")
            });
            // For 按店铺+款号汇总, clothingid is placed before the style columns.
            if (self.Get("filter_dtype").Value == "按店铺+款号汇总")
            {
                result.AddRange(new[] {
                    new CustomReportFields("clothingid","款号",100,EnumFieldSummany.none,"","")
                });
            }
            result.AddRange(new[]{
                new CustomReportFields("styleid","款式编码",80,EnumFieldSummany.none,"",""),
                new CustomReportFields("style_name","款式名称",80,EnumFieldSummany.none,"",""),
                new CustomReportFields("style_xprice","款式现价",55,EnumFieldSummany.none,"","")
            });
            // Colour columns appear for the colour and item-number levels: 按店铺+款式汇总 gives no
            // colour, while 按店铺+款色汇总 and 按店铺+款号汇总 both add colorid and colorname.
            if (self.Get("filter_dtype").Value != "按店铺+款式汇总")
            {
                result.AddRange(new[]{
            new CustomReportFields("colorid","颜色编号",65,EnumFieldSummany.none,"",""),
            new CustomReportFields("colorname","颜色名称",80,EnumFieldSummany.none,"","")
            });
            }
            // Only the item-number level adds sizeid, placed after the colour columns. That
            // level's header is therefore the longest, with clothingid, colour and size.
            if (self.Get("filter_dtype").Value == "按店铺+款号汇总")
            {
                result.AddRange(new[]{
                 new CustomReportFields("sizeid","尺码",35,EnumFieldSummany.none,"","")
                });
            }
            // Only the three quantity columns at the end are summed; every column before them has
            // no summary.
            result.AddRange(new[]{
            new CustomReportFields("supper_name","款式供应商",100,EnumFieldSummany.none,"",""),
            new CustomReportFields("st_year","款式年份",60,EnumFieldSummany.none,"",""),
            new CustomReportFields("st_month","款式季节",100,EnumFieldSummany.none,"",""),
            new CustomReportFields("st_dl","款式大类",55,EnumFieldSummany.none,"",""),
            new CustomReportFields("st_xl","款式小类",55,EnumFieldSummany.none,"",""),
            new CustomReportFields("rk_num","入库数量",70,EnumFieldSummany.sum,"",""),
            new CustomReportFields("db_num","调拨数量",70,EnumFieldSummany.sum,"",""),
            new CustomReportFields("yq_num","逾期数量",70,EnumFieldSummany.sum,"","")
            });
            return result;
        }

    }
}
