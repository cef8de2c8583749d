/*
 * Defines a configurable table report of goods issued to and returned from stores and settlement
 * parties, and answers its query requests. GetReport registers the report's permissions, filter
 * inputs and default columns, and names Query as the method that produces data. Query later reads
 * the same filter values from the request parameters, asks DACompanyIssueReturnReport for a data
 * source, and returns SQL text together with a matching column list. Two private builders produce
 * these column lists, one for the per-row view and one for the per-bill view. Both are keyed on
 * the five summary-mode strings offered by the filter_summary dropdown, and both can append style
 * attribute columns. The dropdown texts and the string comparisons must stay identical, because a
 * mode that matches none of them yields no base columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENVAREX.DefineReport.DataAccess;
using Cloud.Public.Entity;
using Cloud.Public;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// The class attribute carries the report title; the method attribute below pairs an API key
    /// with the same title.
    /// </summary>
    [ApiAttr("公司进货退货综合报表")]
    public class BLCompanyIssueReturnReport : BaseBusiness
    {
        /// <summary>
        /// Returns only the report definition, serialized as JSON in Data; no database access
        /// happens here, and rows come from the method named in report_query.
        /// </summary>
        [Cloud.Public.ApiAttr("report.define.companyissuereturn.get", "公司进货退货综合报表")]
        public CloudDataEntity GetReport()
        {
            var result = new CloudDataEntity();

            // The report type is fixed to the table kind of EnumDefineReport, and the filters and
            // fields added below attach to this one definition object.
            var define = new DefineReportRegister { report_type = EnumDefineReport.表格报表 };

            // Two power entries are registered on the same definition, tying the report to both
            // the operations-report and the management-report permission groups.
            define.AddPower(EnumDefinePower.营运报表);
            define.AddPower(EnumDefinePower.管理报表);

            // Filters are registered in this order. The start date defaults to a string for day 01
            // of the current month, built with the format yyyy-MM-01, and the end date defaults to
            // the current DateTime. An untouched form therefore covers the current month up to
            // now. filter_dtype and filter_billtype default to false; ToBool reads them later to
            // add attribute columns and to switch to the per-bill view. filter_summary defaults to
            // the store+style mode. Its five dropdown values are the exact strings that both field
            // builders compare against, so editing one text here needs the same edit in every
            // comparison.
            define.AddFilter(new DefineReportParam[] {
                new DefineReportParam(EnumDefineParam.日期类型, "filter_date", "按日期查询", "查询条件", null, null, false),
                new DefineReportParam(EnumDefineParam.日期类型, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"), null, true),
                new DefineReportParam(EnumDefineParam.日期类型, "filter_enddate", "结束日期", "查询条件", DateTime.Now, null, true),
                new DefineReportParam(EnumDefineParam.布尔类型, "filter_dtype", "显示款式属性", "查询条件", false, null, true),
                new DefineReportParam(EnumDefineParam.布尔类型, "filter_billtype", "按单据汇总", "查询条件", false, null, true),
                new DefineReportParam(EnumDefineParam.字符类型, "filter_summary", "汇总方式", "查询条件", "按店铺+款式汇总", new Cloud.Public.DbArray
                {
                    new Cloud.Public.DbObject { {"value","按店铺汇总"} },
                    new Cloud.Public.DbObject { {"value","按结算方汇总"} },
                    new Cloud.Public.DbObject { {"value","按店铺+款式汇总"} },
                    new Cloud.Public.DbObject { {"value","按店铺+款色汇总"} },
                    new Cloud.Public.DbObject { {"value","按店铺+款号汇总"} }
                }, true)
            });

            // Columns here come from whatever summary mode self.Get yields when the definition is
            // built; Query recomputes them for each request and sends them back in MessageInfo.
            define.AddFields(get_report_fields());

            // The string names the public Query method of this class, so keep the two in step when
            // renaming.
            define.report_query = "Query";

            // The whole definition object, including permissions, filters and fields, is
            // serialized into Data as JSON.
            result.Data = JsonHelper.ModelToJson(define);

            return result;
        }

        /// <summary>
        /// Builds the column list for the per-row view. The summary mode picks one base block, and
        /// each finer mode keeps the coarser columns and adds its own key columns after sure_date.
        /// The store mode has 15 columns and the settlement-party mode has 13, without the depot
        /// columns. Store+style has 18, adding styleid, stylename and x_price. Store+color has 20,
        /// adding colorid and colorname, and the 款号 mode has 22, adding sizeid and sizename.
        /// Columns carry SUM in the last argument, while xuhao carries 合计 in that slot.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields()
        {
            var list = new List<CloudFieldEntity>();

            // This check is a standalone if, and the next check starts a separate if/else chain.
            // Because the five mode strings are distinct, at most one block is added for any
            // value.
            if (self.Get("filter_summary").Value == "按店铺汇总")
            {
                // Store mode lists settlement party and store identity plus sure_date, then issue
                // (fh), return (th) and net (jf) columns. Issue and return each have quantity,
                // amount and discount; net has only quantity and amount.
                list.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "合计"),
                    new CloudFieldEntity(100002, "merchantid", "结算方编号", 80),
                    new CloudFieldEntity(100003, "merchantname", "结算方名称", 120),
                    new CloudFieldEntity(100004, "depotid", "店铺编号", 90),
                    new CloudFieldEntity(100005, "depotname", "店铺名称", 120),
                    new CloudFieldEntity(100101, "sure_date", "发货日期", 80),
                    new CloudFieldEntity(100012, "fh_nums", "发货数量", 60, "", "SUM"),
                    new CloudFieldEntity(100013, "fh_money", "发货金额", 60, "", "SUM"),
                    new CloudFieldEntity(100014, "fh_discount", "发货折扣", 60, "", "SUM"),
                    new CloudFieldEntity(100015, "th_nums", "退货数量", 60, "", "SUM"),
                    new CloudFieldEntity(100016, "th_money", "退货金额", 60, "", "SUM"),
                    new CloudFieldEntity(100017, "th_discount", "退货折扣", 60, "", "SUM"),
                    new CloudFieldEntity(100018, "jf_nums", "净发数量", 60, "", "SUM"),
                    new CloudFieldEntity(100019, "jf_money", "净发金额", 60, "", "SUM"),
                    new CloudFieldEntity(100020, "order_comment", "备注", 120)
                });
            }
            // The settlement-party mode drops depotid and depotname, so rows carry only merchant
            // identity and sure_date before the measure columns.
            if (self.Get("filter_summary").Value == "按结算方汇总")
            {
                list.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "合计"),
                    new CloudFieldEntity(100002, "merchantid", "结算方编号", 80),
                    new CloudFieldEntity(100003, "merchantname", "结算方名称", 120),
                    new CloudFieldEntity(100101, "sure_date", "发货日期", 80),
                    new CloudFieldEntity(100012, "fh_nums", "发货数量", 60, "", "SUM"),
                    new CloudFieldEntity(100013, "fh_money", "发货金额", 60, "", "SUM"),
                    new CloudFieldEntity(100014, "fh_discount", "发货折扣", 60, "", "SUM"),
                    new CloudFieldEntity(100015, "th_nums", "退货数量", 60, "", "SUM"),
                    new CloudFieldEntity(100016, "th_money", "退货金额", 60, "", "SUM"),
                    new CloudFieldEntity(100017, "th_discount", "退货折扣", 60, "", "SUM"),
                    new CloudFieldEntity(100018, "jf_nums", "净发数量", 60, "", "SUM"),
                    new CloudFieldEntity(100019, "jf_money", "净发金额", 60, "", "SUM"),
                    new CloudFieldEntity(100020, "order_comment", "备注", 120)
                });
            }
            else if (self.Get("filter_summary").Value == "按店铺+款式汇总")
            {
                // Store+style inserts the style id and name after sure_date, then x_price before
                // the issue columns; x_price is flagged SUM like the amounts.
                list.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "合计"),
                    new CloudFieldEntity(100002, "merchantid", "结算方编号", 80),
                    new CloudFieldEntity(100003, "merchantname", "结算方名称", 120),
                    new CloudFieldEntity(100004, "depotid", "店铺编号", 80),
                    new CloudFieldEntity(100005, "depotname", "店铺名称", 120),
                    new CloudFieldEntity(100101, "sure_date", "发货日期", 80),
                    new CloudFieldEntity(100006, "styleid", "款式编号", 90),
                    new CloudFieldEntity(100007, "stylename", "款式名称", 90),
                    new CloudFieldEntity(100020, "x_price", "款式现价", 60, "", "SUM"),
                    new CloudFieldEntity(100012, "fh_nums", "发货数量", 60, "", "SUM"),
                    new CloudFieldEntity(100013, "fh_money", "发货金额", 60, "", "SUM"),
                    new CloudFieldEntity(100014, "fh_discount", "发货折扣", 60, "", "SUM"),
                    new CloudFieldEntity(100015, "th_nums", "退货数量", 60, "", "SUM"),
                    new CloudFieldEntity(100016, "th_money", "退货金额", 60, "", "SUM"),
                    new CloudFieldEntity(100017, "th_discount", "退货折扣", 60, "", "SUM"),
                    new CloudFieldEntity(100018, "jf_nums", "净发数量", 60, "", "SUM"),
                    new CloudFieldEntity(100019, "jf_money", "净发金额", 60, "", "SUM"),
                    new CloudFieldEntity(100020, "order_comment", "备注", 120)
                });
            }
            else if (self.Get("filter_summary").Value == "按店铺+款色汇总")
            {
                // Store+color keeps the style columns and puts colorid and colorname between
                // stylename and x_price.
                list.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "合计"),
                    new CloudFieldEntity(100002, "merchantid", "结算方编号", 80),
                    new CloudFieldEntity(100003, "merchantname", "结算方名称", 120),
                    new CloudFieldEntity(100004, "depotid", "店铺编号", 80),
                    new CloudFieldEntity(100005, "depotname", "店铺名称", 120),
                    new CloudFieldEntity(100101, "sure_date", "发货日期", 80),
                    new CloudFieldEntity(100006, "styleid", "款式编号", 90),
                    new CloudFieldEntity(100007, "stylename", "款式名称", 90),
                    new CloudFieldEntity(100008, "colorid", "颜色编号", 60),
                    new CloudFieldEntity(100009, "colorname", "颜色名称", 60),
                    new CloudFieldEntity(100020, "x_price", "款式现价", 60, "", "SUM"),
                    new CloudFieldEntity(100012, "fh_nums", "发货数量", 60, "", "SUM"),
                    new CloudFieldEntity(100013, "fh_money", "发货金额", 60, "", "SUM"),
                    new CloudFieldEntity(100014, "fh_discount", "发货折扣", 60, "", "SUM"),
                    new CloudFieldEntity(100015, "th_nums", "退货数量", 60, "", "SUM"),
                    new CloudFieldEntity(100016, "th_money", "退货金额", 60, "", "SUM"),
                    new CloudFieldEntity(100017, "th_discount", "退货折扣", 60, "", "SUM"),
                    new CloudFieldEntity(100018, "jf_nums", "净发数量", 60, "", "SUM"),
                    new CloudFieldEntity(100019, "jf_money", "净发金额", 60, "", "SUM"),
                    new CloudFieldEntity(100020, "order_comment", "备注", 120)
                });
            }
            else if (self.Get("filter_summary").Value == "按店铺+款号汇总")
            {
                // The 款号 mode is the finest grouping: it adds sizeid and sizename after the color
                // columns, for 22 columns. Here depotid is 90 wide and stylename 100, against 80
                // and 90 in the style and color modes.
                list.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "合计"),
                    new CloudFieldEntity(100002, "merchantid", "结算方编号", 80),
                    new CloudFieldEntity(100003, "merchantname", "结算方名称", 120),
                    new CloudFieldEntity(100004, "depotid", "店铺编号", 90),
                    new CloudFieldEntity(100005, "depotname", "店铺名称", 120),
                    new CloudFieldEntity(100101, "sure_date", "发货日期", 80),
                    new CloudFieldEntity(100006, "styleid", "款式编号", 90),
                    new CloudFieldEntity(100007, "stylename", "款式名称", 100),
                    new CloudFieldEntity(100008, "colorid", "颜色编号", 60),
                    new CloudFieldEntity(100009, "colorname", "颜色名称", 60),
                    new CloudFieldEntity(100010, "sizeid", "尺码编号", 60),
                    new CloudFieldEntity(100011, "sizename", "尺码名称", 60),
                    new CloudFieldEntity(100020, "x_price", "款式现价", 60, "", "SUM"),
                    new CloudFieldEntity(100012, "fh_nums", "发货数量", 60, "", "SUM"),
                    new CloudFieldEntity(100013, "fh_money", "发货金额", 60, "", "SUM"),
                    new CloudFieldEntity(100014, "fh_discount", "发货折扣", 60, "", "SUM"),
                    new CloudFieldEntity(100015, "th_nums", "退货数量", 60, "", "SUM"),
                    new CloudFieldEntity(100016, "th_money", "退货金额", 60, "", "SUM"),
                    new CloudFieldEntity(100017, "th_discount", "退货折扣", 60, "", "SUM"),
                    new CloudFieldEntity(100018, "jf_nums", "净发数量", 60, "", "SUM"),
                    new CloudFieldEntity(100019, "jf_money", "净发金额", 60, "", "SUM"),
                    new CloudFieldEntity(100020, "order_comment", "备注", 120)
                });
            }

            // filter_dtype is read through self.Params, while the mode above is read through
            // self.Get. When it is true, 23 style attribute columns are appended after the base
            // block, whichever mode matched. For example, store+color with attributes on gives 20
            // + 23 = 43 columns; if no mode matched, only the 23 remain.
            bool viewSP = self.Params.Get("filter_dtype").ToBool();

            if (viewSP)
            {
                list.AddRange(new List<CloudFieldEntity>{
						new CloudFieldEntity(100020, "helpid", "助记码", 70),
						new CloudFieldEntity(100021, "j_price", "零售价", 70),
						new CloudFieldEntity(100022, "j_cost", "成本价", 70),
						new CloudFieldEntity(100023, "h_cost", "计划成本", 70),
						new CloudFieldEntity(100024, "unit", "计量单位", 70),
						new CloudFieldEntity(100025, "comment", "描述", 70),			
						new CloudFieldEntity(100026, "brand_code", "品牌编号",70),
						new CloudFieldEntity(100027, "brand_name", "品牌名称",70),
						new CloudFieldEntity(100028, "st_year", "款式年份",70),
						new CloudFieldEntity(100029, "st_month", "款式季节",70),
						new CloudFieldEntity(100030, "st_dl", "款式大类",70),
						new CloudFieldEntity(100031, "st_xl", "款式小类",70),
						new CloudFieldEntity(100032, "st_cloth", "款式布种",70),
						new CloudFieldEntity(100033, "st_xz", "款式科目",70),
						new CloudFieldEntity(100034, "st_type", "款式种类",70),
						new CloudFieldEntity(100035, "st_sex", "款式性别",70),
						new CloudFieldEntity(100036, "st_pitch", "款式定位",70),
						new CloudFieldEntity(100037, "st_patern", "款式风格",70),
						new CloudFieldEntity(100038, "st_bd", "款式波段",70),
						new CloudFieldEntity(100039, "st_selltype", "销售类型",70),
						new CloudFieldEntity(100040, "st_form", "打板师傅",70),
						new CloudFieldEntity(100041, "st_stylist", "设计师",70),
						new CloudFieldEntity(100042, "st_price", "价格带",70)
                });
            }

            // The list is empty when the mode matches none of the five strings and attributes are
            // off.
            return list;
        }

        /// <summary>
        /// Has the same structure as get_report_fields, for the per-bill view that Query uses when
        /// filter_billtype is true. Every block puts code and bill_type right after xuhao, so each
        /// mode has two more columns than its per-row counterpart: store 17, settlement party 15,
        /// store+style 20, store+color 22 and store+款号 24. The fh_money, th_money and jf_money
        /// widths are 70 instead of 60.
        /// </summary>
        private List<CloudFieldEntity> get_bill_report_fields()
        {
            var list = new List<CloudFieldEntity>();

            // This is the same standalone if followed by an if/else chain as in the per-row
            // builder; the distinct strings still let only one block match.
            if (self.Get("filter_summary").Value == "按店铺汇总")
            {
                // The bill code and business type columns come right after xuhao, ahead of the
                // settlement party and store columns.
                list.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "合计"),
                    new CloudFieldEntity(100002, "code", "单据编号", 160),
                    new CloudFieldEntity(100003, "bill_type", "业务类型", 90),
                    new CloudFieldEntity(100002, "merchantid", "结算方编号", 80),
                    new CloudFieldEntity(100003, "merchantname", "结算方名称", 120),
                    new CloudFieldEntity(100004, "depotid", "店铺编号", 90),
                    new CloudFieldEntity(100005, "depotname", "店铺名称", 120),
                    new CloudFieldEntity(100101, "sure_date", "发货日期", 80),
                    new CloudFieldEntity(100012, "fh_nums", "发货数量", 60, "", "SUM"),
                    new CloudFieldEntity(100013, "fh_money", "发货金额", 70, "", "SUM"),
                    new CloudFieldEntity(100014, "fh_discount", "发货折扣", 60, "", "SUM"),
                    new CloudFieldEntity(100015, "th_nums", "退货数量", 60, "", "SUM"),
                    new CloudFieldEntity(100016, "th_money", "退货金额", 70, "", "SUM"),
                    new CloudFieldEntity(100017, "th_discount", "退货折扣", 60, "", "SUM"),
                    new CloudFieldEntity(100018, "jf_nums", "净发数量", 60, "", "SUM"),
                    new CloudFieldEntity(100019, "jf_money", "净发金额", 70, "", "SUM"),
                    new CloudFieldEntity(100020, "order_comment", "备注", 120)
                });
            }
            // The settlement-party bill mode omits the depot columns, as its per-row counterpart
            // does.
            if (self.Get("filter_summary").Value == "按结算方汇总")
            {
                list.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "合计"),
                    new CloudFieldEntity(100002, "code", "单据编号", 160),
                    new CloudFieldEntity(100003, "bill_type", "业务类型", 90),
                    new CloudFieldEntity(100002, "merchantid", "结算方编号", 80),
                    new CloudFieldEntity(100003, "merchantname", "结算方名称", 120),
                    new CloudFieldEntity(100101, "sure_date", "发货日期", 80),
                    new CloudFieldEntity(100012, "fh_nums", "发货数量", 60, "", "SUM"),
                    new CloudFieldEntity(100013, "fh_money", "发货金额", 70, "", "SUM"),
                    new CloudFieldEntity(100014, "fh_discount", "发货折扣", 60, "", "SUM"),
                    new CloudFieldEntity(100015, "th_nums", "退货数量", 60, "", "SUM"),
                    new CloudFieldEntity(100016, "th_money", "退货金额", 70, "", "SUM"),
                    new CloudFieldEntity(100017, "th_discount", "退货折扣", 60, "", "SUM"),
                    new CloudFieldEntity(100018, "jf_nums", "净发数量", 60, "", "SUM"),
                    new CloudFieldEntity(100019, "jf_money", "净发金额", 70, "", "SUM"),
                    new CloudFieldEntity(100020, "order_comment", "备注", 120)
                });
            }
            else if (self.Get("filter_summary").Value == "按店铺+款式汇总")
            {
                // Store+style bill columns use 80 for depotid, the same as the per-row style mode.
                list.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "合计"),
                    new CloudFieldEntity(100002, "code", "单据编号", 160),
                    new CloudFieldEntity(100003, "bill_type", "业务类型", 90),
                    new CloudFieldEntity(100002, "merchantid", "结算方编号", 80),
                    new CloudFieldEntity(100003, "merchantname", "结算方名称", 120),
                    new CloudFieldEntity(100004, "depotid", "店铺编号", 80),
                    new CloudFieldEntity(100005, "depotname", "店铺名称", 120),
                    new CloudFieldEntity(100101, "sure_date", "发货日期", 80),
                    new CloudFieldEntity(100006, "styleid", "款式编号", 90),
                    new CloudFieldEntity(100007, "stylename", "款式名称", 90),
                    new CloudFieldEntity(100020, "x_price", "款式现价", 60, "", "SUM"),
                    new CloudFieldEntity(100012, "fh_nums", "发货数量", 60, "", "SUM"),
                    new CloudFieldEntity(100013, "fh_money", "发货金额", 70, "", "SUM"),
                    new CloudFieldEntity(100014, "fh_discount", "发货折扣", 60, "", "SUM"),
                    new CloudFieldEntity(100015, "th_nums", "退货数量", 60, "", "SUM"),
                    new CloudFieldEntity(100016, "th_money", "退货金额", 70, "", "SUM"),
                    new CloudFieldEntity(100017, "th_discount", "退货折扣", 60, "", "SUM"),
                    new CloudFieldEntity(100018, "jf_nums", "净发数量", 60, "", "SUM"),
                    new CloudFieldEntity(100019, "jf_money", "净发金额", 70, "", "SUM"),
                    new CloudFieldEntity(100020, "order_comment", "备注", 120)
                });
            }
            else if (self.Get("filter_summary").Value == "按店铺+款色汇总")
            {
                // Color columns are 70 wide in the bill view, against 60 in the per-row view.
                list.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "合计"),
                    new CloudFieldEntity(100002, "code", "单据编号", 160),
                    new CloudFieldEntity(100003, "bill_type", "业务类型", 90),
                    new CloudFieldEntity(100002, "merchantid", "结算方编号", 80),
                    new CloudFieldEntity(100003, "merchantname", "结算方名称", 120),
                    new CloudFieldEntity(100004, "depotid", "店铺编号", 80),
                    new CloudFieldEntity(100005, "depotname", "店铺名称", 120),
                    new CloudFieldEntity(100101, "sure_date", "发货日期", 80),
                    new CloudFieldEntity(100006, "styleid", "款式编号", 90),
                    new CloudFieldEntity(100007, "stylename", "款式名称", 90),
                    new CloudFieldEntity(100008, "colorid", "颜色编号", 70),
                    new CloudFieldEntity(100009, "colorname", "颜色名称", 70),
                    new CloudFieldEntity(100020, "x_price", "款式现价", 60, "", "SUM"),
                    new CloudFieldEntity(100012, "fh_nums", "发货数量", 60, "", "SUM"),
                    new CloudFieldEntity(100013, "fh_money", "发货金额", 70, "", "SUM"),
                    new CloudFieldEntity(100014, "fh_discount", "发货折扣", 60, "", "SUM"),
                    new CloudFieldEntity(100015, "th_nums", "退货数量", 60, "", "SUM"),
                    new CloudFieldEntity(100016, "th_money", "退货金额", 70, "", "SUM"),
                    new CloudFieldEntity(100017, "th_discount", "退货折扣", 60, "", "SUM"),
                    new CloudFieldEntity(100018, "jf_nums", "净发数量", 60, "", "SUM"),
                    new CloudFieldEntity(100019, "jf_money", "净发金额", 70, "", "SUM"),
                    new CloudFieldEntity(100020, "order_comment", "备注", 120)
                });
            }
            else if (self.Get("filter_summary").Value == "按店铺+款号汇总")
            {
                // In the finest bill grouping depotid is 80 wide, unlike the 90 used in the
                // per-row 款号 block; size columns stay at 60.
                list.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "合计"),
                    new CloudFieldEntity(100002, "code", "单据编号", 160),
                    new CloudFieldEntity(100003, "bill_type", "业务类型", 90),
                    new CloudFieldEntity(100002, "merchantid", "结算方编号", 80),
                    new CloudFieldEntity(100003, "merchantname", "结算方名称", 120),
                    new CloudFieldEntity(100004, "depotid", "店铺编号", 80),
                    new CloudFieldEntity(100005, "depotname", "店铺名称", 120),
                    new CloudFieldEntity(100101, "sure_date", "发货日期", 80),
                    new CloudFieldEntity(100006, "styleid", "款式编号", 90),
                    new CloudFieldEntity(100007, "stylename", "款式名称", 90),
                    new CloudFieldEntity(100008, "colorid", "颜色编号", 70),
                    new CloudFieldEntity(100009, "colorname", "颜色名称", 70),
                    new CloudFieldEntity(100010, "sizeid", "尺码编号", 60),
                    new CloudFieldEntity(100011, "sizename", "尺码名称", 60),
                    new CloudFieldEntity(100020, "x_price", "款式现价", 60, "", "SUM"),
                    new CloudFieldEntity(100012, "fh_nums", "发货数量", 60, "", "SUM"),
                    new CloudFieldEntity(100013, "fh_money", "发货金额", 70, "", "SUM"),
                    new CloudFieldEntity(100014, "fh_discount", "发货折扣", 60, "", "SUM"),
                    new CloudFieldEntity(100015, "th_nums", "退货数量", 60, "", "SUM"),
                    new CloudFieldEntity(100016, "th_money", "退货金额", 70, "", "SUM"),
                    new CloudFieldEntity(100017, "th_discount", "退货折扣", 60, "", "SUM"),
                    new CloudFieldEntity(100018, "jf_nums", "净发数量", 60, "", "SUM"),
                    new CloudFieldEntity(100019, "jf_money", "净发金额", 70, "", "SUM"),
                    new CloudFieldEntity(100020, "order_comment", "备注", 120)
                });
            }

            // The attribute block appended here is identical to the per-row one, so toggling
            // filter_billtype leaves the same 23 trailing attribute columns.
            bool viewSP = self.Params.Get("filter_dtype").ToBool();

            if (viewSP)
            {
                list.AddRange(new List<CloudFieldEntity>{
						new CloudFieldEntity(100020, "helpid", "助记码", 70),
						new CloudFieldEntity(100021, "j_price", "零售价", 70),
						new CloudFieldEntity(100022, "j_cost", "成本价", 70),
						new CloudFieldEntity(100023, "h_cost", "计划成本", 70),
						new CloudFieldEntity(100024, "unit", "计量单位", 70),
						new CloudFieldEntity(100025, "comment", "描述", 70),			
						new CloudFieldEntity(100026, "brand_code", "品牌编号",70),
						new CloudFieldEntity(100027, "brand_name", "品牌名称",70),
						new CloudFieldEntity(100028, "st_year", "款式年份",70),
						new CloudFieldEntity(100029, "st_month", "款式季节",70),
						new CloudFieldEntity(100030, "st_dl", "款式大类",70),
						new CloudFieldEntity(100031, "st_xl", "款式小类",70),
						new CloudFieldEntity(100032, "st_cloth", "款式布种",70),
						new CloudFieldEntity(100033, "st_xz", "款式科目",70),
						new CloudFieldEntity(100034, "st_type", "款式种类",70),
						new CloudFieldEntity(100035, "st_sex", "款式性别",70),
						new CloudFieldEntity(100036, "st_pitch", "款式定位",70),
						new CloudFieldEntity(100037, "st_patern", "款式风格",70),
						new CloudFieldEntity(100038, "st_bd", "款式波段",70),
						new CloudFieldEntity(100039, "st_selltype", "销售类型",70),
						new CloudFieldEntity(100040, "st_form", "打板师傅",70),
						new CloudFieldEntity(100041, "st_stylist", "设计师",70),
						new CloudFieldEntity(100042, "st_price", "价格带",70)
                });
            }

            // Can be empty under the same conditions as the per-row list.
            return list;
        }

        /// <summary>
        /// Runs the report for one request and does not read any rows itself. Data holds SQL text:
        /// the prefix select * from, followed by whatever the data-access method returns.
        /// MessageInfo holds the matching column list as JSON, and Value is the column name xuhao.
        /// </summary>
        public CloudDataEntity Query()
        {
            var result = new CloudDataEntity();

            // dbReport exists only inside this using block, so the data-access calls must finish
            // their work on it here; only the strings they return leave the block.
            using (var dbReport = self.GetDbReport())
            {
                // A new data-access object is created for each request and receives the same
                // dbReport and Params in either branch.
                var da = new DACompanyIssueReturnReport();

                // filter_billtype chooses both the data-access method and the column builder. Each
                // branch keeps the two paired, so the returned columns and the source come from
                // the same view.
                if (self.Params.Get("filter_billtype").ToBool())
                {
                    // The data-access result is appended directly after select * from, so it must
                    // be text that can follow FROM, such as a table name or a parenthesized
                    // subquery.
                    result.Data = "select * from " + da.QueryInfo_StyleAll(dbReport, self.Params);
                    // The per-bill column list goes out as JSON in MessageInfo alongside the SQL
                    // text.
                    result.MessageInfo = Cloud.Public.JsonHelper.ModelToJson<List<CloudFieldEntity>>(get_bill_report_fields());
                    // Value is xuhao in both branches; it is the first column of either list.
                    result.Value = "xuhao";
                }
                else
                {
                    // In the per-row view QueryInfo supplies the source, again appended after
                    // select * from.
                    result.Data = "select * from " + da.QueryInfo(dbReport, self.Params);
                    result.MessageInfo = Cloud.Public.JsonHelper.ModelToJson<List<CloudFieldEntity>>(get_report_fields());
                    result.Value = "xuhao";
                }
            }

            // The result is returned after the using block has disposed dbReport.
            return result;
        }
    }
}
