/*
 * Defines the columns and filters of an issue-and-return report, then builds its query and column
 * list for each run. GetReport registers the filters, power entries and a default column layout,
 * and names "Query" as the query entry point. Query reads filter_dtype, filter_billtype and
 * filter_summary, picks one of four DAIssueReturnReport calls for the data, and picks one of six
 * private builders for the columns. The builders share no state: each reads the current filter
 * values from self and returns a new list. Every list starts with xuhao and ends with issue (fh),
 * return (th) and net (jf) measures. The builders compare filter_summary with exact option
 * strings, so those strings must stay the same as the options registered in GetReport.
 */
using Cloud.Public;
using RENVAREX.DefineReport.DataAccess;
using Cloud.Public.Entity;
using System;
using System.Collections.Generic;
namespace RENVAREX.DefineReport.BusinessLogic
{
    [ApiAttr("进货退货综合报表")]
    public class BLIssueReturnReport : BaseBusiness
    {
        /// <summary>
        /// Returns a description of the report, not its data: the filled register is serialized to
        /// JSON and placed in Data.
        /// </summary>
        [ApiAttr("report.define.issuereturn.get", "进货退货综合报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity d = new CloudDataEntity();

            // The register collects the report kind, power entries, filters, columns and query
            // name, in the order below. It is serialized only once, at the end, so any new entry
            // must be added before the JsonHelper call.
            DefineReportRegister register = new DefineReportRegister();


            // Marks the definition as a plain report, then adds the depot and report-access power
            // entries to the same register.
            register.report_type = EnumDefineReport.Report;
            register.AddPower(EnumDefinePower.Depot);
            register.AddPower(EnumDefinePower.ReportAccess);


            // Registers seven filters in one call, all under the 查询条件 group. filter_begdate's
            // default is a string whose format keeps a literal 01 as the day, so it is the first
            // day of the current month. filter_enddate is given the current DateTime object. The
            // three booleans default to false, so a default run takes Query's non-dtype, non-bill
            // path. filter_summary offers eight exact strings and defaults to 按店铺+款式汇总. The
            // builders and Query compare against these same literals, so renaming an option here
            // needs matching edits there.
            register.AddFilter(new DefineReportParam(EnumDefineParam.date, "filter_date", "按日期查询", "查询条件", null, null, false),
                              new DefineReportParam(EnumDefineParam.date, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01")),
                              new DefineReportParam(EnumDefineParam.date, "filter_enddate", "结束日期", "查询条件", DateTime.Now),
                              new DefineReportParam(EnumDefineParam.boolean, "filter_dtype", "显示款式属性", "查询条件", false),
                              new DefineReportParam(EnumDefineParam.boolean, "filter_billtype", "按单据汇总", "查询条件", false),
                              new DefineReportParam(EnumDefineParam.select, "filter_summary", "汇总方式", "查询条件", "按店铺+款式汇总", new DbArray {new DbObject{{"value", "按店铺汇总"}},
                                                                                      new DbObject{{"value", "按店铺+款式汇总"}}, new DbObject{{"value","按店铺+款色汇总"}},new DbObject{{"value","按店铺+款号汇总"}},
                                                                                     new DbObject{{"value","按结算方汇总"}}, new DbObject{{"value","按结算方+款式汇总"}},   new DbObject{{"value","按款式汇总"}}, new DbObject{{"value","结算方+金额汇总"}}
                              }),
                                  new DefineReportParam(EnumDefineParam.boolean, "filter_move", "显示同区调拨", "查询条件", false)
                              );

            // get_report_fields reads filter_summary from self when the register is built, so the
            // default grid follows whatever summary value this request carries. Query later sends
            // its own column list in MessageInfo.
            register.AddFields(get_report_fields());
            // The string matches the name of the Query method in this class.
            register.report_query = "Query";

            // Serializing after every Add call means the JSON holds the full register. Only Data
            // is set here; Value and MessageInfo stay untouched.
            d.Data = JsonHelper.ModelToJson(register);


            return d;
        }
        /// <summary>
        /// 表头
        /// </summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields()
        {
            // Builds the column list for the path where filter_dtype and filter_billtype are both
            // off. Dimension blocks are appended first, each keyed on the exact filter_summary
            // string, and then ten fixed measures. For 按店铺+款号汇总 the list is xuhao, four
            // merchant/depot columns, style, color and size id/name, then the measures: 1 + 4 + 2
            // + 2 + 2 + 10 = 21 columns. For 按结算方汇总 it is xuhao, merchant id/name and the
            // measures: 13 columns.
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();


            // xuhao always comes first. It carries 合计 in the same slot where measure columns carry
            // SUM or AVG.
            list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100001, "xuhao", "序号", 50,"","合计"),  });
            // The four store-based summaries add merchant columns and then depot columns, so in
            // this view the merchant columns always come before the depot columns.
            if (this.self.Get("filter_summary").Value == "按店铺汇总" || this.self.Get("filter_summary").Value == "按店铺+款式汇总"
                || this.self.Get("filter_summary").Value == "按店铺+款色汇总" || this.self.Get("filter_summary").Value == "按店铺+款号汇总")
            {
                list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100001, "merchantid", "结算方编号", 90), new CloudFieldEntity(100001, "merchantname", "结算方名称", 150), new CloudFieldEntity(100001, "depotid", "店铺编号", 100), new CloudFieldEntity(100001, "depotname", "店铺名称", 150) });
            }
            // The two merchant summaries add merchant columns only. This condition never matches
            // together with the store condition above, so merchant columns are added at most once.
            if (this.self.Get("filter_summary").Value == "按结算方汇总" || this.self.Get("filter_summary").Value == "按结算方+款式汇总")
            {
                list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100001, "merchantid", "结算方编号", 90), new CloudFieldEntity(100001, "merchantname", "结算方名称", 150) });
            }
            // Style columns are added for every summary except 按店铺汇总, 按结算方汇总 and 结算方+金额汇总.
            if (this.self.Get("filter_summary").Value == "按店铺+款式汇总" || this.self.Get("filter_summary").Value == "按店铺+款色汇总" || this.self.Get("filter_summary").Value == "按店铺+款号汇总"
                || this.self.Get("filter_summary").Value == "按结算方+款式汇总" || this.self.Get("filter_summary").Value == "按款式汇总")
            {
                list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100006, "styleid", "款式编号", 100), new CloudFieldEntity(100007, "stylename", "款式名称", 150)});
            }
            // Only the style-only summary shows x_price in this view, placed right after the style
            // name.
            if (this.self.Get("filter_summary").Value == "按款式汇总")
            {
                list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100041, "x_price", "款式现价", 80)});
            }
            // Color and size blocks are nested. 按店铺+款号汇总 matches both this block and the next, so
            // the size columns always follow the color columns.
            if (this.self.Get("filter_summary").Value == "按店铺+款色汇总" || this.self.Get("filter_summary").Value == "按店铺+款号汇总")
            {
                list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100008, "colorid", "颜色编号", 80), new CloudFieldEntity(100009, "colorname", "颜色名称", 80) });
            }
            if (this.self.Get("filter_summary").Value == "按店铺+款号汇总")
            {
                list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100010, "sizeid", "尺码编号", 70), new CloudFieldEntity(100011, "sizename", "尺码名称", 70) });
            }
            // The ten measures are the same for every summary. Quantities and amounts total with
            // SUM, discounts with AVG, and the price columns have no aggregate. A summary value
            // that matches no option leaves only xuhao plus these ten columns.
            list.AddRange(new CloudFieldEntity[] {

                   new CloudFieldEntity(100001, "fh_nums", "发货数量", 70,"","SUM"),
                   new CloudFieldEntity(100001, "fh_x_price", "发货现价", 70),
                   new CloudFieldEntity(100001, "fh_discount", "发货折扣", 70,"","AVG"),
                   new CloudFieldEntity(100001, "fh_money", "发货金额", 70,"","SUM"),


                   new CloudFieldEntity(100001, "th_nums", "退货数量", 70,"","SUM"),
                   new CloudFieldEntity(100001, "th_x_price", "退货现价", 70),
                   new CloudFieldEntity(100001, "th_discount", "退货折扣", 70,"","AVG"),
                   new CloudFieldEntity(100001, "th_money", "退货金额", 70,"","SUM"),

                   new CloudFieldEntity(100016, "jf_nums", "净发数量", 70,"","SUM"),
                   new CloudFieldEntity(100017, "jf_money", "净发金额", 70,"","SUM") });



            return list;
        }
        private List<CloudFieldEntity> get_money_report_fields()
        {
            // Builds the column list for the 结算方+金额汇总 summary when filter_dtype is off. It never
            // reads filter_summary and always groups by merchant only.
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();


            list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "合计"), });
            // Bill number and business type are inserted between xuhao and the merchant columns
            // only when filter_billtype is true. Because of this, Query uses this builder in both
            // its bill and non-bill branches.
            if (this.self.Params.Get("filter_billtype").ToBool())
            {
                list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100001, "code", "单据编号", 160), new CloudFieldEntity(100001, "bill_type", "业务类型", 120), });
            }
            // Issue, return and net each get four columns: quantity, then original-price,
            // current-price and settlement-price amounts. For issue and return only the quantity
            // and settlement amount carry SUM; all four net columns do. With filter_billtype on,
            // the list has 1 + 2 + 2 + 12 = 17 columns; with it off, 15.
            list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100001, "merchantid", "结算方编号", 90), new CloudFieldEntity(100001, "merchantname", "结算方名称", 150),
                 
                   new CloudFieldEntity(100001, "fh_nums", "发货数量", 70,"","SUM"),
                   new CloudFieldEntity(100001, "fh_j_price", "发货原价金额", 85),
                   new CloudFieldEntity(100001, "fh_x_price", "发货现价金额", 85),
                   new CloudFieldEntity(100001, "fh_s_price", "发货结算价金额", 90,"","SUM"),

                   new CloudFieldEntity(100001, "th_nums", "退货数量", 70,"","SUM"),
                   new CloudFieldEntity(100001, "th_j_price", "退货原价金额", 85),
                   new CloudFieldEntity(100001, "th_x_price", "退货现价金额", 85),
                   new CloudFieldEntity(100001, "th_s_price", "退货结算价金额", 90,"","SUM"),

                   new CloudFieldEntity(100016, "jf_nums", "净发数量", 70,"","SUM"),
                   new CloudFieldEntity(100017, "jf_j_price", "净发原价金额", 85,"","SUM"),
                   new CloudFieldEntity(100018, "jf_x_price", "净发现价金额", 85,"","SUM"),
                   new CloudFieldEntity(100019, "jf_s_price", "净发结算价金额", 90,"","SUM"),
                 
             });



            return list;
        }
        private List<CloudFieldEntity> get_bill_report_fields()
        {
            // Bill-level version of get_report_fields, used when filter_billtype is on. code and
            // bill_type follow xuhao, and then come the same summary-keyed dimension blocks and
            // ten measures. It adds no x_price column, so 按款式汇总 gives xuhao, code, bill_type,
            // style id/name and the measures: 15 columns.
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();


            list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "合计"),
                                                new CloudFieldEntity(100002, "code", "单据编号", 160),
                                                new CloudFieldEntity(100002, "bill_type", "业务类型", 120)});
            // Uses the same merchant-then-depot rule as get_report_fields for the four store-based
            // summaries.
            if (this.self.Get("filter_summary").Value == "按店铺汇总" || this.self.Get("filter_summary").Value == "按店铺+款式汇总"
                || this.self.Get("filter_summary").Value == "按店铺+款色汇总" || this.self.Get("filter_summary").Value == "按店铺+款号汇总")
            {
                list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100001, "merchantid", "结算方编号", 90), new CloudFieldEntity(100001, "merchantname", "结算方名称", 150), new CloudFieldEntity(100001, "depotid", "店铺编号", 100), new CloudFieldEntity(100001, "depotname", "店铺名称", 150) });
            }
            if (this.self.Get("filter_summary").Value == "按结算方汇总" || this.self.Get("filter_summary").Value == "按结算方+款式汇总")
            {
                list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100001, "merchantid", "结算方编号", 90), new CloudFieldEntity(100001, "merchantname", "结算方名称", 150) });
            }
            // Style, color and size blocks use the same conditions and nesting as in
            // get_report_fields.
            if (this.self.Get("filter_summary").Value == "按店铺+款式汇总" || this.self.Get("filter_summary").Value == "按店铺+款色汇总" || this.self.Get("filter_summary").Value == "按店铺+款号汇总"
                || this.self.Get("filter_summary").Value == "按结算方+款式汇总" || this.self.Get("filter_summary").Value == "按款式汇总")
            {
                list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100006, "styleid", "款式编号", 100), new CloudFieldEntity(100007, "stylename", "款式名称", 150) });
            }

            if (this.self.Get("filter_summary").Value == "按店铺+款色汇总" || this.self.Get("filter_summary").Value == "按店铺+款号汇总")
            {
                list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100008, "colorid", "颜色编号", 80), new CloudFieldEntity(100009, "colorname", "颜色名称", 80) });
            }
            if (this.self.Get("filter_summary").Value == "按店铺+款号汇总")
            {
                list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100010, "sizeid", "尺码编号", 70), new CloudFieldEntity(100011, "sizename", "尺码名称", 70) });
            }

            // The ten trailing measures and their SUM/AVG totals are the same as in
            // get_report_fields.
            list.AddRange(new CloudFieldEntity[] {

                   new CloudFieldEntity(100001, "fh_nums", "发货数量", 70,"","SUM"),
                   new CloudFieldEntity(100001, "fh_x_price", "发货现价", 70),
                   new CloudFieldEntity(100001, "fh_discount", "发货折扣", 70,"","AVG"),
                   new CloudFieldEntity(100001, "fh_money", "发货金额", 70,"","SUM"),


                   new CloudFieldEntity(100001, "th_nums", "退货数量", 70,"","SUM"),
                   new CloudFieldEntity(100001, "th_x_price", "退货现价", 70),
                   new CloudFieldEntity(100001, "th_discount", "退货折扣", 70,"","AVG"),
                   new CloudFieldEntity(100001, "th_money", "退货金额", 70,"","SUM"),

                   new CloudFieldEntity(100016, "jf_nums", "净发数量", 70,"","SUM"),
                   new CloudFieldEntity(100017, "jf_money", "净发金额", 70,"","SUM") });

            return list;
        }
        private List<CloudFieldEntity> get_report_allfields()
        {
            // Builds the wide column list used when filter_dtype is on and filter_billtype is off.
            // After the measures it appends 23 style attribute columns. Discounts appear only for
            // 按店铺+款式汇总. For that summary the count is 1 + 2 merchant + 2 depot + 2 style + x_price
            // + 2 issue + discount + 2 return + discount + 2 net + 23 attributes = 39 columns.
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();


            list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "合计"), });
            // Merchant and depot are separate blocks here. 按店铺汇总 gets depot columns only, while
            // the two merchant summaries and the three store-plus-item summaries get merchant
            // columns.
            if (this.self.Get("filter_summary").Value == "按店铺+款式汇总"
                || this.self.Get("filter_summary").Value == "按店铺+款色汇总" || this.self.Get("filter_summary").Value == "按店铺+款号汇总"
               || this.self.Get("filter_summary").Value == "按结算方汇总" || this.self.Get("filter_summary").Value == "按结算方+款式汇总")
            {
                list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100002, "merchantid", "结算方编号", 90), new CloudFieldEntity(100003, "merchantname", "结算方名称", 150) });
            }
            // Depot columns follow the merchant columns when both apply. The same four store-based
            // summaries match here as in the narrower builders.
            if (this.self.Get("filter_summary").Value == "按店铺汇总" || this.self.Get("filter_summary").Value == "按店铺+款式汇总"
                || this.self.Get("filter_summary").Value == "按店铺+款色汇总" || this.self.Get("filter_summary").Value == "按店铺+款号汇总")
            {
                list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100004, "depotid", "店铺编号", 100), new CloudFieldEntity(100005, "depotname", "店铺名称", 150) });
            }
            if (this.self.Get("filter_summary").Value == "按店铺+款式汇总" || this.self.Get("filter_summary").Value == "按店铺+款色汇总"
                || this.self.Get("filter_summary").Value == "按店铺+款号汇总" || this.self.Get("filter_summary").Value == "按结算方+款式汇总" || this.self.Get("filter_summary").Value == "按款式汇总")
            {
                list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100006, "styleid", "款式编号", 100), new CloudFieldEntity(100007, "stylename", "款式名称", 150) });
            }
            // x_price is shown for 按店铺+款式汇总 and 按款式汇总, captioned 款式价格 rather than the 款式现价 caption
            // used in get_report_fields.
            if (this.self.Get("filter_summary").Value == "按店铺+款式汇总"
               || this.self.Get("filter_summary").Value == "按款式汇总")
            {
                list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100041, "x_price", "款式价格", 80) });
            }
            if (this.self.Get("filter_summary").Value == "按店铺+款色汇总" || this.self.Get("filter_summary").Value == "按店铺+款号汇总")
            {
                list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100008, "colorid", "颜色编号", 80), new CloudFieldEntity(100009, "colorname", "颜色名称", 80) });
            }
            if (this.self.Get("filter_summary").Value == "按店铺+款号汇总")
            {
                list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100010, "sizeid", "尺码编号", 70), new CloudFieldEntity(100011, "sizename", "尺码名称", 70) });
            }
            // The issue measures are split so that, for 按店铺+款式汇总, fh_discount sits between the
            // issue amount and the return quantity. The return block below repeats this with
            // th_discount.
            list.AddRange(new CloudFieldEntity[] {

                   new CloudFieldEntity(100012, "fh_nums", "发货数量", 70,"","SUM"),
                   new CloudFieldEntity(100013, "fh_money", "发货金额", 70,"","SUM"),
               
                   });
            // The discount columns in this list carry no aggregate, unlike the AVG discounts in
            // the narrower lists.
            if (this.self.Get("filter_summary").Value == "按店铺+款式汇总")
            {
                list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100042, "fh_discount", "发货折扣", 80) });
            }
            list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100014, "th_nums", "退货数量", 70, "", "SUM"),
                   new CloudFieldEntity(100015, "th_money", "退货金额", 70,"","SUM")});
            if (this.self.Get("filter_summary").Value == "按店铺+款式汇总")
            {
                list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100043, "th_discount", "退货折扣", 80) });
            }
            // The net measures are followed by 23 attribute columns with no aggregate. They are in
            // the same order as the attribute columns in get_money_report_allfields and
            // get_bill_report_allfields.
            list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100016, "jf_nums", "净发数量", 70, "", "SUM"),
                   new CloudFieldEntity(100017, "jf_money", "净发金额", 70,"","SUM"),
              new CloudFieldEntity(100018, "helpid", "助记码", 70),
                   new CloudFieldEntity(100019, "j_price", "零售价", 70), 
                   new CloudFieldEntity(100020, "j_cost", "成本价", 70),
                   new CloudFieldEntity(100021, "h_cost", "计划成本", 70), 
                   new CloudFieldEntity(100022, "unit", "计量单位", 70), 
                   new CloudFieldEntity(100023, "comment", "描述", 70),  
                   new CloudFieldEntity(100024, "brand_code", "品牌编号", 70),
                   new CloudFieldEntity(100025, "brand_name", "品牌名称", 70),
                   new CloudFieldEntity(100026, "st_year", "款式年份", 70),
                   new CloudFieldEntity(100027, "st_month", "款式季节", 70),
                   new CloudFieldEntity(100028, "st_dl", "款式大类", 70),
                   new CloudFieldEntity(100029, "st_xl", "款式小类", 70),
                   new CloudFieldEntity(100030, "st_cloth", "款式布种", 70),
                   new CloudFieldEntity(100031, "st_xz", "款式科目", 70),
                   new CloudFieldEntity(100032, "st_type", "款式种类", 70), 
                   new CloudFieldEntity(100033, "st_sex", "款式性别", 70),
                   new CloudFieldEntity(100034, "st_pitch", "款式定位", 70),
                   new CloudFieldEntity(100035, "st_patern", "款式风格", 70),
                   new CloudFieldEntity(100036, "st_bd", "款式波段", 70),
                   new CloudFieldEntity(100037, "st_selltype", "销售类型", 70),
                   new CloudFieldEntity(100038, "st_form", "打板师傅", 70),
                   new CloudFieldEntity(100039, "st_stylist", "设计师", 70),
                   new CloudFieldEntity(100040, "st_price", "价格带", 70),
                   
             });



            return list;
        }

        private List<CloudFieldEntity> get_money_report_allfields()
        {
            // Wide version of get_money_report_fields. It has the same optional bill columns and
            // the same merchant grouping, but every measure totals with SUM, including the
            // original and current price amounts. The 23 attribute columns are then appended. The
            // list has 40 columns with filter_billtype on and 38 with it off.
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();


            list.AddRange(new CloudFieldEntity[] {
                                                   new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "合计")
                });
            // Reads filter_billtype through Params, as Query does, not through the self.Get lookup
            // that the summary-based builders use.
            if (this.self.Params.Get("filter_billtype").ToBool())
            {
                list.AddRange(new CloudFieldEntity[] {
                                                 new CloudFieldEntity(100002, "code", "单据编号", 160),
                                             new CloudFieldEntity(100003, "bill_type", "业务类型", 120)
                });
            }
            // Each measure group keeps the quantity, original, current, settlement order used in
            // get_money_report_fields, so the two money lists differ only in totals and the
            // appended attributes.
            list.AddRange(new CloudFieldEntity[] {new CloudFieldEntity(100004, "merchantid", "结算方编号", 90), new CloudFieldEntity(100005, "merchantname", "结算方名称", 150),
                 
                   new CloudFieldEntity(100006, "fh_nums", "发货数量", 70,"","SUM"),
                   new CloudFieldEntity(100007, "fh_j_price", "发货原价金额", 85,"","SUM"),
                   new CloudFieldEntity(100008, "fh_x_price", "发货现价金额", 85,"","SUM"),
                   new CloudFieldEntity(100009, "fh_s_price", "发货结算价金额", 90,"","SUM"),

                   new CloudFieldEntity(100010, "th_nums", "退货数量", 70,"","SUM"),
                   new CloudFieldEntity(100011, "th_j_price", "退货原价金额", 85,"","SUM"),
                   new CloudFieldEntity(100012, "th_x_price", "退货现价金额", 85,"","SUM"),
                   new CloudFieldEntity(100013, "th_s_price", "退货结算价金额", 90,"","SUM"),

                   new CloudFieldEntity(100014, "jf_nums", "净发数量", 70,"","SUM"),
                   new CloudFieldEntity(100015, "jf_j_price", "净发原价金额", 85,"","SUM"),
                   new CloudFieldEntity(100016, "jf_x_price", "净发现价金额", 85,"","SUM"),
                   new CloudFieldEntity(100017, "jf_s_price", "净发结算价金额", 90,"","SUM"),

                   new CloudFieldEntity(100018, "helpid", "助记码", 70),
                   new CloudFieldEntity(100019, "j_price", "零售价", 70), 
                   new CloudFieldEntity(100020, "j_cost", "成本价", 70),
                   new CloudFieldEntity(100021, "h_cost", "计划成本", 70), 
                   new CloudFieldEntity(100022, "unit", "计量单位", 70), 
                   new CloudFieldEntity(100023, "comment", "描述", 70),  
                   new CloudFieldEntity(100024, "brand_code", "品牌编号", 70),
                   new CloudFieldEntity(100025, "brand_name", "品牌名称", 70),
                   new CloudFieldEntity(100026, "st_year", "款式年份", 70),
                   new CloudFieldEntity(100027, "st_month", "款式季节", 70),
                   new CloudFieldEntity(100028, "st_dl", "款式大类", 70),
                   new CloudFieldEntity(100029, "st_xl", "款式小类", 70),
                   new CloudFieldEntity(100030, "st_cloth", "款式布种", 70),
                   new CloudFieldEntity(100031, "st_xz", "款式科目", 70),
                   new CloudFieldEntity(100032, "st_type", "款式种类", 70), 
                   new CloudFieldEntity(100033, "st_sex", "款式性别", 70),
                   new CloudFieldEntity(100034, "st_pitch", "款式定位", 70),
                   new CloudFieldEntity(100035, "st_patern", "款式风格", 70),
                   new CloudFieldEntity(100036, "st_bd", "款式波段", 70),
                   new CloudFieldEntity(100037, "st_selltype", "销售类型", 70),
                   new CloudFieldEntity(100038, "st_form", "打板师傅", 70),
                   new CloudFieldEntity(100039, "st_stylist", "设计师", 70),
                   new CloudFieldEntity(100040, "st_price", "价格带", 70),
                 
             });



            return list;
        }
        private List<CloudFieldEntity> get_bill_report_allfields()
        {
            // Used when filter_dtype and filter_billtype are both on and the summary is not
            // 结算方+金额汇总. It yields the same columns as get_report_allfields with code and bill_type
            // added after xuhao, so each summary's list is two columns longer; 按店铺+款式汇总 gives 41.
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();


            list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "合计"),
                                                new CloudFieldEntity(100002, "code", "单据编号", 160),
                                                new CloudFieldEntity(100002, "bill_type", "业务类型", 120)});
            // The merchant condition names the same five summaries as get_report_allfields, in a
            // different order. 按店铺汇总 again gets depot columns only.
            if (this.self.Get("filter_summary").Value == "按结算方汇总" || this.self.Get("filter_summary").Value == "按结算方+款式汇总"
                || this.self.Get("filter_summary").Value == "按店铺+款色汇总" || this.self.Get("filter_summary").Value == "按店铺+款号汇总"
               || this.self.Get("filter_summary").Value == "按店铺+款式汇总")
            {
                list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100002, "merchantid", "结算方编号", 90), new CloudFieldEntity(100003, "merchantname", "结算方名称", 150) });
            }
            if (this.self.Get("filter_summary").Value == "按店铺汇总" || this.self.Get("filter_summary").Value == "按店铺+款式汇总"
                || this.self.Get("filter_summary").Value == "按店铺+款色汇总" || this.self.Get("filter_summary").Value == "按店铺+款号汇总")
            {
                list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100004, "depotid", "店铺编号", 100), new CloudFieldEntity(100005, "depotname", "店铺名称", 150) });
            }
            if (this.self.Get("filter_summary").Value == "按店铺+款式汇总" || this.self.Get("filter_summary").Value == "按店铺+款色汇总"
                || this.self.Get("filter_summary").Value == "按店铺+款号汇总" || this.self.Get("filter_summary").Value == "按结算方+款式汇总" || this.self.Get("filter_summary").Value == "按款式汇总")
            {
                list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100006, "styleid", "款式编号", 100), new CloudFieldEntity(100007, "stylename", "款式名称", 150) });
            }
            // As in get_report_allfields, x_price is shown only for 按店铺+款式汇总 and 按款式汇总.
            if (this.self.Get("filter_summary").Value == "按店铺+款式汇总"
               || this.self.Get("filter_summary").Value == "按款式汇总")
            {
                list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100041, "x_price", "款式价格", 80) });
            }
            if (this.self.Get("filter_summary").Value == "按店铺+款色汇总" || this.self.Get("filter_summary").Value == "按店铺+款号汇总")
            {
                list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100008, "colorid", "颜色编号", 80), new CloudFieldEntity(100009, "colorname", "颜色名称", 80) });
            }
            if (this.self.Get("filter_summary").Value == "按店铺+款号汇总")
            {
                list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100010, "sizeid", "尺码编号", 70), new CloudFieldEntity(100011, "sizename", "尺码名称", 70) });
            }
            list.AddRange(new CloudFieldEntity[] {
                
                   new CloudFieldEntity(100012, "fh_nums", "发货数量", 70,"","SUM"),
                   new CloudFieldEntity(100013, "fh_money", "发货金额", 70,"","SUM"),
               
                   });
            // The discount columns are added only for 按店铺+款式汇总, between the issue amount and the
            // return quantity, and later between the return amount and the net quantity.
            if (this.self.Get("filter_summary").Value == "按店铺+款式汇总")
            {
                list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100042, "fh_discount", "发货折扣", 80) });
            }
            list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100014, "th_nums", "退货数量", 70, "", "SUM"),
                   new CloudFieldEntity(100015, "th_money", "退货金额", 70,"","SUM")});
            if (this.self.Get("filter_summary").Value == "按店铺+款式汇总")
            {
                list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100043, "th_discount", "退货折扣", 80) });
            }
            // The trailing net measures and 23 attribute columns match get_report_allfields one
            // for one.
            list.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100016, "jf_nums", "净发数量", 70, "", "SUM"),
                   new CloudFieldEntity(100017, "jf_money", "净发金额", 70,"","SUM"),
                   new CloudFieldEntity(100018, "helpid", "助记码", 70),
                   new CloudFieldEntity(100019, "j_price", "零售价", 70), 
                   new CloudFieldEntity(100020, "j_cost", "成本价", 70),
                   new CloudFieldEntity(100021, "h_cost", "计划成本", 70), 
                   new CloudFieldEntity(100022, "unit", "计量单位", 70), 
                   new CloudFieldEntity(100023, "comment", "描述", 70),  
                   new CloudFieldEntity(100024, "brand_code", "品牌编号", 70),
                   new CloudFieldEntity(100025, "brand_name", "品牌名称", 70),
                   new CloudFieldEntity(100026, "st_year", "款式年份", 70),
                   new CloudFieldEntity(100027, "st_month", "款式季节", 70),
                   new CloudFieldEntity(100028, "st_dl", "款式大类", 70),
                   new CloudFieldEntity(100029, "st_xl", "款式小类", 70),
                   new CloudFieldEntity(100030, "st_cloth", "款式布种", 70),
                   new CloudFieldEntity(100031, "st_xz", "款式科目", 70),
                   new CloudFieldEntity(100032, "st_type", "款式种类", 70), 
                   new CloudFieldEntity(100033, "st_sex", "款式性别", 70),
                   new CloudFieldEntity(100034, "st_pitch", "款式定位", 70),
                   new CloudFieldEntity(100035, "st_patern", "款式风格", 70),
                   new CloudFieldEntity(100036, "st_bd", "款式波段", 70),
                   new CloudFieldEntity(100037, "st_selltype", "销售类型", 70),
                   new CloudFieldEntity(100038, "st_form", "打板师傅", 70),
                   new CloudFieldEntity(100039, "st_stylist", "设计师", 70),
                   new CloudFieldEntity(100040, "st_price", "价格带", 70),

                   });
            return list;
        }
        public DbArray get_filter_dtype()
        {
            // Builds a new array of five option objects on each call. Each object holds only a
            // value key, the same shape used for the filter_summary options in GetReport.
            DbArray datalist = new DbArray();
            datalist.Add(new DbObject("value", "不显示二级加盟数据"));
            datalist.Add(new DbObject("value", "可用余额减去已配未确认的金额"));
            datalist.Add(new DbObject("value", "实际可用余额包含配货临时信誉额"));
            datalist.Add(new DbObject("value", "余额减去冻结金额"));
            datalist.Add(new DbObject("value", "实际可用余额减去冻结金额"));
            return datalist;
        }
        /// <summary>
        /// 查询报表数据
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity Query()
        {
            // Produces the data source and the column layout for one run. Data gets a select-star
            // over the text returned by the data-access layer, Value gets the xuhao column name,
            // and MessageInfo gets the JSON column list. The grid and the query agree only if the
            // chosen builder matches the chosen DA method. filter_dtype selects the _StyleAll
            // methods with the wide lists; 结算方+金额汇总 selects the money methods.
            CloudDataEntity d = new CloudDataEntity();
            // The report database handle is passed to each data-access call and disposed when the
            // block ends. Any DA work that needs it must finish inside the block; only strings
            // leave it.
            using (var dbreport = this.self.GetDbReport())
            {
                DAIssueReturnReport da = new DAIssueReturnReport();
                // Both flags are read once from Params. Their registered defaults are false.
                bool is_dtype = this.self.Params.Get("filter_dtype").ToBool();
                bool is_billtype = this.self.Params.Get("filter_billtype").ToBool();
                
                // summary is compared here only with the literal 结算方+金额汇总. Any other value,
                // including one that matches no option, takes the non-money path and leaves the
                // choice of dimensions to the builders.
                string summary = this.self.Params.Get("filter_summary").Value;
                if (is_dtype)
                {
                    if (summary == "结算方+金额汇总")
                    {
                        // The DA result is appended straight after "select * from ", so it must
                        // form a valid FROM source on its own.
                        d.Data = "select * from " + da.QuerymoneyInfo_StyleAll(dbreport, this.self.Params);
                        // xuhao is the first column in every builder's list, and each dtype/money
                        // branch sets the same value.
                        d.Value = "xuhao";
                    }
                    else
                    {
                        d.Data = "select * from " + da.QueryInfo_StyleAll(dbreport, this.self.Params);
                        d.Value = "xuhao";
                        
                    }
                    // For the money summary both branches pick get_money_report_allfields, which
                    // handles filter_billtype itself. Only the other summaries switch between the
                    // bill and plain wide lists.
                    if (is_billtype)
                    {
                        if (summary == "结算方+金额汇总")
                        {
                            d.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(get_money_report_allfields());
                        }
                        else
                        {
                        d.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(get_bill_report_allfields());
                           
                        }
                    }
                    else
                    {
                        if (summary == "结算方+金额汇总")
                        {
                            d.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(get_money_report_allfields());
                            
                        }
                        else
                        {
                            d.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(get_report_allfields());
                            
                        }
                    }
                }
                else
                {
                    // The non-dtype path mirrors the one above, using QuerymoneyInfo or QueryInfo
                    // and the narrower builders.
                    if (summary == "结算方+金额汇总")
                    {
                        d.Data = "select * from " + da.QuerymoneyInfo(dbreport, this.self.Params);
                        d.Value = "xuhao";
                    }
                    else
                    {
                        d.Data = "select * from " + da.QueryInfo(dbreport, this.self.Params);
                        d.Value = "xuhao";
                        
                    }
                    // The money summary again ignores is_billtype here, because
                    // get_money_report_fields adds the bill columns itself. Example: dtype off,
                    // billtype on, summary 按店铺汇总 uses get_bill_report_fields and gives xuhao,
                    // code, bill_type, merchant and depot id/name, and ten measures: 17 columns.
                    if (is_billtype)
                    {
                        if (summary == "结算方+金额汇总")
                        {
                            d.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(get_money_report_fields());
                        }
                        else
                        {
                        d.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(get_bill_report_fields());
                          
                        }
                    }
                    else
                    {
                        // With billtype off, the money summary still gets get_money_report_fields,
                        // which then leaves out code and bill_type. Other summaries get
                        // get_report_fields.
                        if (summary == "结算方+金额汇总")
                        {
                            d.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(get_money_report_fields());
                        }
                        else
                        {
                            d.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(get_report_fields());
                            
                        }
                    }
                }

            }
            // Every branch assigns Data, Value and MessageInfo, so all three are set when d is
            // returned.
            return d;
        }
    }
}
