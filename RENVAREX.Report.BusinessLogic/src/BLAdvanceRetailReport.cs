/*
 * Registers and serves a custom presale report for a report engine. RegisterReport builds a
 * registration with search and view rights, a pickup-status filter and a description, and returns
 * it as JSON together with the column list from GetFields. GetFields adds the column definitions
 * in several batches. Between the first and second batch it blanks cost or settlement-price
 * columns with SetCalcField when the session lacks the matching right, and it sets one formula at
 * the end. GetReportData is the method the registration names as the data query: it fills a
 * session temp table through the data layer and returns only the FROM clause that joins that table
 * to a style view and a store view. get_report_comment and get_filter_dtype supply the filter's
 * description and choices, which have to stay in step with each other and with the filter's
 * default.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using RENVAREX.Report.DataAccess;
namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// The class-level attribute labels the whole group. Only RegisterReport carries a method-level
    /// attribute with a string key. GetReportData is reached through the name stored in
    /// report_query, and the two helper methods are called directly from RegisterReport.
    /// </summary>
    [ApiAttr("预售单自定义报表")]
    public class BLAdvanceRetailReport:BaseBusiness
    {
        /// <summary>
        /// 注册生成预售单自定义报表
        /// </summary>
        [ApiAttr("report.custom.advance.retail.item.register","获取预售单自定义报表")]
        public CloudDataEntity RegisterReport()
        {
            // result is the only object returned. Its two string slots are filled at the very end,
            // once both the registration and the column list are complete.
            CloudDataEntity result = new CloudDataEntity();
            // register collects every report-level setting. It is serialized only after all
            // settings are applied, so anything assigned to it after the JSON conversion would not
            // reach the caller.
            DefineReportRegister register = new DefineReportRegister();
            //add business power
            register.AddPower(EnumDefinePower.Search);
            // Only Search and View are granted. Any further right needs its own AddPower call
            // before register is serialized below.
            register.AddPower(EnumDefinePower.View);
            // This names the method the report engine calls to get the data source, so renaming
            // GetReportData breaks the report.
            register.report_query = "GetReportData";
            //报表涉及成本价和结算价权限
            DbObject permParam = this.self.GetDbObject;
            // Both flags come from the session object and are read once. The same values are
            // passed to GetFields, so every permission decision in the column list for this
            // request uses them.
            bool byviewcost = permParam.GetBoolean("byviewcost");
            // byviewprice controls the settlement-price group independently of byviewcost. A user
            // may hold either right, both or neither, and each combination blanks a different set
            // of columns in GetFields.
            bool byviewprice = permParam.GetBoolean("byviewprice");

            // bySelStates is set to false on the registration before it is serialized, so the JSON
            // carries that value explicitly.
            register.bySelStates = false;

            // The description is built fresh for each registration. Its explanatory lines name the
            // same three labels that get_filter_dtype offers as filter choices.
            register.report_comment = get_report_comment();
            // The pickup-status filter defaults to "未取货". Its choices come from get_filter_dtype,
            // and the default must be one of those values.
            register.AddFilter(new DefineReportParam[] {
                new DefineReportParam(EnumDefineParam.SortField, "filter_states", "汇总方式", "查询条件", "未取货", get_filter_dtype(), true)
            });

            // Data carries the column definitions and MessageInfo carries the report registration,
            // both serialized to JSON for the caller.
            result.Data = JsonHelper.ModelToJson(GetFields(byviewcost, byviewprice));
            // Serializing register last means every AddPower, AddFilter and property assignment
            // above is included. Calling ModelToJson earlier would capture an incomplete
            // registration.
            result.MessageInfo = JsonHelper.ModelToJson(register);
            // No rows are fetched here. The caller gets only the column and report definitions,
            // and the data comes from GetReportData, the method named in report_query.
            return result;
        }

        /// <summary>
        /// This builds every selectable column. Ids must be unique because SetCalcField addresses
        /// columns by id. Amount columns use count summaries, and unit prices and discounts use no
        /// summary or avg.
        /// </summary>
        public CustomReportFieldsArray GetFields(bool byviewcost,bool byviewprice)
        {
            // fields accumulates columns in insertion order across five AddRange calls.
            // SetCalcField can only reach columns already added, which is why the permission pass
            // sits between the first and second batch.
            CustomReportFieldsArray fields = new CustomReportFieldsArray();
            //读取公共定义字段信息
            BLPublicReportFields blFields = new BLPublicReportFields();

            // This first batch holds exactly the columns that depend on cost or settlement-price
            // rights: eight for cost (3034, 3035, 3036, 3041, 3042, 3045, 99999908, 99999909) and
            // ten for settlement price. Checked id by id, every column here is blanked by one of
            // the two blocks below, so a new price-sensitive column belongs in this array and in
            // the matching block.
            fields.AddRange(new CustomReportFields[] {
	            new CustomReportFields(3034,0, "data_table.j_cost", "成本价", 60, EnumFieldSummany.no, "", true, true, false, "", ""),
	            new CustomReportFields(3035,0, "data_table.jcsums", "成本金额", 60, EnumFieldSummany.count, "", false, false, true, "", ""),
	            new CustomReportFields(3036,0, "data_table.st_hcsums", "款式计划成本金额", 80, EnumFieldSummany.count, "", false, false, true, "", ""),
	            new CustomReportFields(3041,0, "data_table.hmlsums", "款式计划成本毛利额", 100, EnumFieldSummany.count, "", false, false, true, "", ""),
	            new CustomReportFields(3042,0, "data_table.jmlsums", "款式实际成本毛利额", 100, EnumFieldSummany.count, "", false, false, true, "", ""),
                new CustomReportFields(3045,0, "data_table.st_jcsums", "款式实际成本金额", 100, EnumFieldSummany.count, "", false, false, true, "", ""),
	            new CustomReportFields(99999908,0, "data_table.fcal_hmlsums", "实销-款式计划成本毛利额", 100, EnumFieldSummany.count, "", false, false, true, "", ""),
	            new CustomReportFields(99999909,0, "data_table.fcal_jmlsums", "实销-款式实际成本毛利额", 100, EnumFieldSummany.count, "", false, false, true, "", ""),
	            new CustomReportFields(3026,0, "data_table.discount", "折扣", 60, EnumFieldSummany.avg, "", true, true, false, "", ""),
	            new CustomReportFields(3037,0, "data_table.s_price", "结算价", 60, EnumFieldSummany.no, "", true, true, false, "", ""),
	            new CustomReportFields(3038,0, "data_table.fcalcprice", "实销价", 60, EnumFieldSummany.avg, "", true, true, false, "", ""),
	            new CustomReportFields(3039,0, "data_table.spsums", "结算金额", 80, EnumFieldSummany.count, "", false, false, true, "", ""),
	            new CustomReportFields(3040,0, "data_table.fcalcsums", "实销金额", 80, EnumFieldSummany.count, "", false, false, true, "", ""),
                new CustomReportFields(3057,0, "data_table.billdisc", "单据折扣", 80, EnumFieldSummany.avg, "data_table.billdisc", true, true, false, "", ""),
	            new CustomReportFields(99999901,0, "data_table.fcalcdisc", "实销折扣", 60, EnumFieldSummany.avg, "", true, true, false, "", ""),
	            new CustomReportFields(99999907,0, "data_table.data_js_dis", "计算折扣", 80, EnumFieldSummany.avg, "data_table.data_js_dis", true, true, false, "", ""),
	            new CustomReportFields(99999920,0, "data_table.pay_scale", "预售支付比率", 80, EnumFieldSummany.avg, "data_table.pay_scale", true, true, false, "", ""),
	            new CustomReportFields(99999921,0, "data_table.pay_sums", "还需支付金额", 80, EnumFieldSummany.avg, "data_table.pay_sums", true, true, false, "", "")                
            });
            //成本价权限
            if(!byviewcost) {
                // Cost columns are registered first so their ids exist before SetCalcField
                // replaces their expressions with "null". The rows stay in the report and only
                // show empty values, so saved layouts that reference these ids keep working.
                fields.SetCalcField(3034, "null","无成本价权限，显示为空");
                fields.SetCalcField(3035, "null", "无成本价权限，显示为空");
                fields.SetCalcField(3036, "null", "无成本价权限，显示为空");
                fields.SetCalcField(3041, "null", "无成本价权限，显示为空");
                fields.SetCalcField(3042, "null", "无成本价权限，显示为空");
                fields.SetCalcField(3045, "null", "无成本价权限，显示为空");
                // 99999908 and 99999909 are the actual-sale forms of the planned and actual cost
                // margins. They are blanked together with 3041 and 3042, so neither form shows a
                // cost-based margin to a user without the cost right.
                fields.SetCalcField(99999908, "null", "无成本价权限，显示为空");
                fields.SetCalcField(99999909, "null", "无成本价权限，显示为空");
            }
            //结算价权限
            if(!byviewprice)
            {
                // Settlement-price rights cover the discount, settlement and actual-sale price and
                // amount columns, bill and computed discount, and the presale payment ratio and
                // remaining amount. Each id here has to match one added in the array above, or
                // that column stays visible.
                fields.SetCalcField(3026, "null", "无结算价权限，显示为空");
                fields.SetCalcField(3037, "null", "无结算价权限，显示为空");
                fields.SetCalcField(3038, "null", "无结算价权限，显示为空");
                fields.SetCalcField(3039, "null", "无结算价权限，显示为空");
                fields.SetCalcField(3040, "null", "无结算价权限，显示为空");
                fields.SetCalcField(3057, "null", "无结算价权限，显示为空");
                fields.SetCalcField(99999901, "null", "无结算价权限，显示为空");
                fields.SetCalcField(99999907, "null", "无结算价权限，显示为空");
                // The presale payment ratio and the remaining amount are also under the settlement
                // right. A user without it sees neither column's values, though both columns stay
                // listed.
                fields.SetCalcField(99999920, "null", "无结算价权限，显示为空");
                fields.SetCalcField(99999921, "null", "无结算价权限，显示为空");
                
            }
            // The inline numbers in this batch follow the id minus 3000. Some numbers are absent,
            // namely 26, 34 to 42, 45 and 57, because those ids were added in the first array so
            // the permission pass could reach them.
            fields.AddRange(new CustomReportFields[] {
	            #region 基础信息
                // 1
		        new CustomReportFields(3001,0, "data_table.code", "预售单号", 165, EnumFieldSummany.no, "data_table.code", true, true, false, "", ""),
                // 2
		        new CustomReportFields(3002,0, "data_table.bill", "自编单号", 165, EnumFieldSummany.no, "data_table.bill", true, true, false, "", ""),
                // 3
                new CustomReportFields(3003,0, "data_table.selltype", "单据类型", 80, EnumFieldSummany.no, "data_table.selltype", true, true, false, "", ""),
		        // 4
                new CustomReportFields(3004,0, "data_table.depotid", "店铺编号", 80, EnumFieldSummany.no, "data_table.depotid", true, true, false, "", ""),
                // 5
		        new CustomReportFields(3005,0, "data_table.depot_name", "店铺名称", 150, EnumFieldSummany.no, "data_table.depot_name", true, true, false, "", ""),
                // 6
		        new CustomReportFields(3006,0, "data_table.set_date", "预售日期", 80, EnumFieldSummany.no, "data_table.set_date", true, true, false, "", ""),
                // 7
		        new CustomReportFields(3007,0, "data_table.bill_commment", "单据备注", 250, EnumFieldSummany.no, "data_table.bill_commment", true, true, false, "", ""),
                // 8
		        new CustomReportFields(3008,0, "data_table.cr_name", "制单人", 70, EnumFieldSummany.no, "data_table.cr_name", true, true, false, "", ""),
                // 9
		        new CustomReportFields(3009,0, "data_table.cr_date", "制单日期", 80, EnumFieldSummany.no, "data_table.cr_date", true, true, false, "", ""),
                // 10
		        new CustomReportFields(3010,0, "data_table.chk_name", "审核人", 70, EnumFieldSummany.no, "data_table.chk_name", true, true, false, "", ""),
                // 11
		        new CustomReportFields(3011,0, "data_table.chk_date", "审核日期", 80, EnumFieldSummany.no, "data_table.chk_date", true, true, false, "", ""),
                // 12
		        new CustomReportFields(3012,0, "data_table.sure_name", "登账人", 70, EnumFieldSummany.no, "data_table.sure_name", true, true, false, "", ""),
                // 13
		        new CustomReportFields(3013,0, "data_table.sure_date", "登账日期", 80, EnumFieldSummany.no, "data_table.sure_date", true, true, false, "", ""),
                // 14
		        new CustomReportFields(3014,0, "data_table.vipcode", "会员卡号", 86, EnumFieldSummany.no, "data_table.vipcode", true, true, false, "", ""),
                // 15
		        new CustomReportFields(3015,0, "data_table.vipname", "会员姓名", 70, EnumFieldSummany.no, "data_table.vipname", true, true, false, "", ""),
                // 16
		        new CustomReportFields(3016,0, "data_table.clothingid", "款号", 150, EnumFieldSummany.no, "data_table.clothingid", true, true, false, "", ""),
                // 17
		        new CustomReportFields(3017,0, "data_table.styleid", "款式编码", 120, EnumFieldSummany.no, "data_table.styleid", true, true, false, "", ""),
                // 18
		        new CustomReportFields(3018,0, "data_table.style_name", "款式名称", 200, EnumFieldSummany.no, "data_table.style_name", true, true, false, "", ""),
                // 19
		        new CustomReportFields(3019,0, "data_table.style_help", "款式助记码", 90, EnumFieldSummany.no, "data_table.style_help", true, true, false, "", ""),
                //20
		        new CustomReportFields(3020,0, "data_table.colorid", "颜色编号", 80, EnumFieldSummany.no, "data_table.colorid", true, true, false, "", ""),
                //21
		        new CustomReportFields(3021,0, "data_table.colorname", "颜色名称", 80, EnumFieldSummany.no, "data_table.colorname", true, true, false, "", ""),
                //22
                new CustomReportFields(3022,0, "data_table.sizeid", "款式尺码", 80, EnumFieldSummany.no, "MAX(data_table.size_showorder)", true, true, false, "", ""),
		        // 23
                new CustomReportFields(3023,0, "data_table.nums", "预售数量", 70, EnumFieldSummany.count, "", false, false, true, "", ""),
                //24
		        new CustomReportFields(3024,0, "data_table.j_price", "原价", 60, EnumFieldSummany.no, "", true, true, false, "", ""),
                //25
		        new CustomReportFields(3025,0, "data_table.x_price", "现价", 60, EnumFieldSummany.no, "", true, true, false, "", ""),
                //27
		        new CustomReportFields(3027,0, "data_table.jpsums", "原价金额", 80, EnumFieldSummany.count, "", false, false, true, "", ""),
                //28
		        new CustomReportFields(3028,0, "data_table.xpsums", "现价金额", 80, EnumFieldSummany.count, "", false, false, true, "", ""),
                //29
		        new CustomReportFields(3029,0, "data_table.st_xpsums", "款式现价金额", 100, EnumFieldSummany.count, "", false, false, true, "", ""),
                //30
                new CustomReportFields(3030,0, "data_table.st_jpsums", "款式原价金额", 100, EnumFieldSummany.count, "", false, false, true, "", ""),
                //31
                new CustomReportFields(3031,0, "data_table.t_dis", "商场倍率", 100, EnumFieldSummany.no, "", false, false, true, "", ""),
		       //32
                new CustomReportFields(3032,0, "data_table.t_price", "商场结算价", 100, EnumFieldSummany.no, "", false, false, true, "", ""),
                //33
		        new CustomReportFields(3033,0, "data_table.tpsums", "商场结算价金额", 100, EnumFieldSummany.count, "", false, false, true, "", ""),
                //47
                new CustomReportFields(3047,0, "data_table.empcode", "营业员编码", 100, EnumFieldSummany.no, "data_table.empcode", true, true, false, "", ""),
                //48
		        new CustomReportFields(3048,0, "data_table.empname", "营业员姓名", 100, EnumFieldSummany.no, "data_table.empname", true, true, false, "", ""),
                //49
                new CustomReportFields(3049,0, "data_table.sale_year", "预售年份", 100, EnumFieldSummany.no, "data_table.sale_year", true, true, false, "", ""),
                //50
		        new CustomReportFields(3050,0, "data_table.sale_month", "预售月份", 100, EnumFieldSummany.no, "data_table.sale_month", true, true, false, "", ""),
                //51
                new CustomReportFields(3051,0, "data_table.sale_week", "预售周", 100, EnumFieldSummany.no, "data_table.sale_week", true, true, false, "", ""),
                //52
                new CustomReportFields(3052,0, "data_table.sale_day", "预售天", 100, EnumFieldSummany.no, "data_table.sale_day", true, true, false, "", ""),
                //53
		        new CustomReportFields(3053,0, "data_table.scyh_sums", "商场优惠金额", 80, EnumFieldSummany.no, "max(data_table.scyh_sums)", false, true, false, "", ""),
                //54
                new CustomReportFields(3054,0, "data_table.xssums", "虚销金额", 80, EnumFieldSummany.no, "max(data_table.xssums)", false, true, false, "", ""),
                //55
                new CustomReportFields(3055,0, "data_table.st_level", "店铺等级", 80, EnumFieldSummany.no, "data_table.st_level", true, true, false, "", ""),
                //56
		        new CustomReportFields(3056,0, "data_table.sale_status", "预售状态", 80, EnumFieldSummany.no, "data_table.sale_status", true, true, false, "", ""),
                //58
                new CustomReportFields(3058,0, "data_table.stylecomment", "款式备注", 80, EnumFieldSummany.no, "data_table.stylecomment", true, true, false, "", ""),
                //59
                new CustomReportFields(3059,0, "data_table.subcomment", "明细备注", 80, EnumFieldSummany.no, "data_table.subcomment", true, true, false, "", "")
	            #endregion
            });
            //读取店铺字段信息
            fields.AddRange(blFields.GetDepotFields());
            //款式字段
            fields.AddRange(blFields.GetStyleFields(byviewcost));
            // Style fields come from the shared field definitions. The first set takes the cost
            // right so cost-related style columns follow the same permission as the columns above.
            // The second set depends on user type and system parameters.
            fields.AddRange(blFields.GetStyleFields2(this.self.UserType, this.self.SystemParams));
            // This batch adds store-attribute, posting-time, invoicing, promotion, member and
            // store-contact columns. Each expression names a column under the data_table alias
            // that GetReportData binds to the temp table, so the table filled by the data layer
            // has to contain each named column for the engine's select to resolve.
            fields.AddRange(new CustomReportFields[]{
                new CustomReportFields(9401, 0, "data_table.depotst_area", "店铺属性-地区档案", 120, EnumFieldSummany.no, "data_table.depotst_area", true, true, false, "", ""),
                new CustomReportFields(9402, 0, "data_table.depotst_level", "店铺属性-店铺等级", 120, EnumFieldSummany.no, "data_table.depotst_level", true, true, false, "", ""),
                new CustomReportFields(9403, 0, "data_table.st_depotclassify", "店铺属性-店铺分级", 120, EnumFieldSummany.no, "data_table.st_depotclassify",true, true, false, "",""),
                new CustomReportFields(9405, 0, "data_table.st_depotarea", "店铺属性-店铺分区", 120, EnumFieldSummany.no, "data_table.st_depotarea", true, true, false, "", ""),
                new CustomReportFields(9406, 0, "data_table.st_commissioner", "店铺属性-专员分区", 120, EnumFieldSummany.no, "data_table.st_commissioner", true, true, false, "", ""),
                new CustomReportFields(9407, 0, "data_table.orderempname", "按单登账后营业员逗号隔开", 160, EnumFieldSummany.no, "data_table.orderempname", true, true, false, "", ""),
                new CustomReportFields(9408, 0, "data_table.sure_date_hmx", "登账时间", 160, EnumFieldSummany.no, "data_table.sure_date_hmx", true, true, false, "", ""),
                new CustomReportFields(9409, 0, "data_table.sure_date_hh", "登账小时", 60, EnumFieldSummany.no, "data_table.sure_date_hh", true, true, false, "", ""),
                new CustomReportFields(9410, 0, "data_table.sure_date_mi", "登账分钟", 60, EnumFieldSummany.no, "data_table.sure_date_mi", true, true, false, "", ""),
                new CustomReportFields(9411, 0, "data_table.sure_date_ss", "登账秒", 60, EnumFieldSummany.no, "data_table.sure_date_ss", true, true, false, "", ""),
                new CustomReportFields(9412, 0, "data_table.dep_st_floor", "楼层", 60, EnumFieldSummany.no, "data_table.dep_st_floor", true, true, false, "", ""),
                new CustomReportFields(9413, 0, "data_table.dep_st_proportion", "面积", 60, EnumFieldSummany.no, "data_table.dep_st_proportion", true, true, false, "", ""),
                new CustomReportFields(9414, 0, "data_table.dep_st_floor_manager", "楼层经理", 80, EnumFieldSummany.no, "data_table.dep_st_floor_manager", true, true, false, "", ""),
                new CustomReportFields(9415, 0, "data_table.dep_st_container_type", "货柜类别", 60, EnumFieldSummany.no, "data_table.dep_st_container_type", true, true, false, "", ""),
                new CustomReportFields(9416, 0, "data_table.dep_st_buss_circle", "所属商圈", 60, EnumFieldSummany.no, "data_table.dep_st_buss_circle", true, true, false, "", ""),
                new CustomReportFields(9417, 0, "data_table.dep_st_shop_scale", "商场基本扣点", 120, EnumFieldSummany.no, "data_table.dep_st_shop_scale", true, true, false, "", ""),
                new CustomReportFields(9418, 0, "data_table.dep_st_shop_bdsums", "商场保底金额", 120, EnumFieldSummany.no, "data_table.dep_st_shop_bdsums", true, true, false, "", ""),
                new CustomReportFields(9419, 0, "data_table.dep_st_entry_date", "进柜日期", 120, EnumFieldSummany.no, "data_table.dep_st_entry_date", true, true, false, "", ""),
                new CustomReportFields(9420, 0, "data_table.dep_st_take_date", "撤柜日期", 120, EnumFieldSummany.no, "data_table.dep_st_take_date", true, true, false, "", ""),
                new CustomReportFields(9421, 0, "data_table.dep_st_bank_name", "开户行", 120, EnumFieldSummany.no, "data_table.dep_st_bank_name", true, true, false, "", ""),
                new CustomReportFields(9422, 0, "data_table.dep_st_bank_account", "账号", 120, EnumFieldSummany.no, "data_table.dep_st_bank_account", true, true, false, "", ""),
                new CustomReportFields(9423, 0, "data_table.dep_st_buss_empcount", "营业员人数", 80, EnumFieldSummany.no, "data_table.dep_st_buss_empcount", true, true, false, "", ""),
                new CustomReportFields(9424, 0, "data_table.dep_st_contract_bgdate", "合同开始日期", 120, EnumFieldSummany.no, "data_table.dep_st_contract_bgdate", true, true, false, "", ""),
                new CustomReportFields(9425, 0, "data_table.dep_st_contract_eddate", "合同结束日期", 120, EnumFieldSummany.no, "data_table.dep_st_contract_eddate", true, true, false, "", ""),
                new CustomReportFields(9426, 0, "data_table.dep_st_store_code", "商场专柜代码", 120, EnumFieldSummany.no, "data_table.dep_st_store_code", true, true, false, "", ""),
                new CustomReportFields(9427, 0, "data_table.dep_st_finan_code", "财务系统代码", 120, EnumFieldSummany.no, "data_table.dep_st_finan_code", true, true, false, "", ""),
                new CustomReportFields(9428, 0, "data_table.dep_st_longitude", "经度", 100, EnumFieldSummany.no, "data_table.dep_st_longitude", true, true, false, "", ""),
                new CustomReportFields(9429, 0, "data_table.dep_st_latitude", "维度", 100, EnumFieldSummany.no, "data_table.dep_st_latitude", true, true, false, "", ""),
                new CustomReportFields(9430, 0, "data_table.dep_st_sale_begdate", "开业时间", 120, EnumFieldSummany.no, "data_table.dep_st_sale_begdate", true, true, false, "", ""),
                new CustomReportFields(9431, 0, "data_table.dep_st_sale_enddate", "停业时间", 120, EnumFieldSummany.no, "data_table.dep_st_sale_enddate", true, true, false, "", ""),
                new CustomReportFields(9432, 0, "data_table.dep_st_sale_name", "商场名称", 120, EnumFieldSummany.no, "data_table.dep_st_sale_name", true, true, false, "", ""),

                new CustomReportFields(9433, 0, "data_table.sc_discount", "开票折扣", 120, EnumFieldSummany.no, "data_table.sc_discount", true, true, false, "", ""),
                new CustomReportFields(9435, 0, "data_table.sc_price", "开票单价", 120, EnumFieldSummany.no, "data_table.sc_price", true, true, false, "", ""),
                new CustomReportFields(9436, 0, "data_table.sc_sums", "开票金额", 120, EnumFieldSummany.count, "data_table.sc_sums",false, false, true, "", ""),

                new CustomReportFields(9437, 0, "data_table.cx_sales_code", "促销单号", 165, EnumFieldSummany.no, "data_table.cx_sales_code", true, true, false, "", ""),
                new CustomReportFields(9438, 0, "data_table.cx_sales_name", "促销方案名称", 100, EnumFieldSummany.no, "data_table.cx_sales_name", true, true, false, "", ""),
                new CustomReportFields(9439, 0, "data_table.cx_comment", "促销单备注", 100, EnumFieldSummany.no, "data_table.cx_comment", true, true, false, "", ""),
                new CustomReportFields(9441, 0, "data_table.cx_act_name", "活动编号名称", 200, EnumFieldSummany.no, "data_table.cx_act_name", true, true, false, "", ""),
                new CustomReportFields(9442, 0, "data_table.centum", "有效积分", 80, EnumFieldSummany.no, "data_table.centum", true, true, false, "", ""),
                new CustomReportFields(9443, 0, "data_table.vipcentum", "本单积分", 80, EnumFieldSummany.no, "data_table.vipcentum", true, true, false, "", ""),

                new CustomReportFields(9444, 0, "data_table.vipmobtel", "会员电话", 80, EnumFieldSummany.no, "data_table.vipmobtel", true, true, false, "", ""),

                new CustomReportFields(9446, 0, "data_table.vipst_birthday", "会员生日", 80, EnumFieldSummany.no, "data_table.vipst_birthday", true, true, false, "", ""),

                new CustomReportFields(9447, 0, "data_table.vipst_address", "会员地址", 80, EnumFieldSummany.no, "data_table.vipst_address", true, true, false, "", ""),

                new CustomReportFields(99999902, 0, "data_table.single_code", "连单编号", 165, EnumFieldSummany.no, "data_table.single_code", true, true, false, "", ""),
                new CustomReportFields(99999903, 0, "data_table.viptype_name", "会员卡类型", 88, EnumFieldSummany.no, "data_table.viptype_name", true, true, false, "", ""),
                new CustomReportFields(99999904, 0,"data_table.st_sup_area", "店铺属性-督导分区", 88, EnumFieldSummany.no, "data_table.st_sup_area", true, true, false, "", ""),

                new CustomReportFields(99999905, 0, "data_table.last_date", "最后销售时间", 130, EnumFieldSummany.no, "data_table.last_date", true, true, false, "", ""),
                new CustomReportFields(99999906, 0, "data_table.last_code", "最后销售单号", 158, EnumFieldSummany.no, "data_table.last_code", true, true, false, "", ""),
                
                new CustomReportFields(99999911, 0, "data_table.dep_st_lx_name", "门店联系人", 80, EnumFieldSummany.sum, "data_table.dep_st_lx_name", true, true, false, "", ""),
                new CustomReportFields(99999912, 0, "data_table.dep_st_mail", "门店邮箱", 150, EnumFieldSummany.sum, "data_table.dep_st_mail", true, true, false, "", ""),
                new CustomReportFields(99999913, 0, "data_table.dep_st_phone", "联系电话", 150, EnumFieldSummany.sum, "data_table.dep_st_phone", true, true, false, "", ""),
		        new CustomReportFields(99999914, 0, "data_table.emp_st_dut", "职务", 60, EnumFieldSummany.sum, "data_table.emp_st_dut", true, true, false, "", ""),
                new CustomReportFields(99999915, 0, "data_table.dep_st_add", "门店地址", 200, EnumFieldSummany.no, "data_table.dep_st_add", true, true, false, "", ""),
                 new CustomReportFields(99999916, 0, "data_table.acc_price", "预售业绩单价", 100, EnumFieldSummany.no, "", true, true, false, "", ""),
                new CustomReportFields(99999917, 0, "data_table.acc_sums", "预售业绩金额", 125, EnumFieldSummany.count, "", false, false, true, "", ""),
                new CustomReportFields(99999918, 0, "data_table.balance", "充值使用金额", 80, EnumFieldSummany.count, "data_table.balance", true, true, false, "", ""),

                new CustomReportFields(99999919, 0, "data_table.size_name", "尺码名称", 80, EnumFieldSummany.no, "MAX(data_table.size_showorder)", true, true, false, "", ""),
                new CustomReportFields(99999922, 0, "data_table.form_type", "业务类型", 80, EnumFieldSummany.no, "data_table.form_type", true, true, false, "", "")
            });
            // Sets the computed-discount column after the permission pass, only for users with
            // settlement-price rights, so the "null" blanking set earlier for 99999907 stays for
            // users without them. The guard returns 0 when the summed current-price amount is null or zero,
            // avoiding a divide-by-zero; for example settlement total 850 over current-price total
            // 1000 gives 0.85, cast to two decimals.
            if (byviewprice)
                fields.SetCalcField(99999907, "cast(case isnull(sum(data_table.xpsums),0) when 0 then 0 else sum(data_table.spsums) / sum(data_table.xpsums) end as numeric(18,2))", "取值：SUM(结算金额)/SUM(现价金额)，保留2位小数");

            // The computed-discount formula for 99999907 has already been set by this point, so
            // the caller receives the list with all permission and formula overrides applied.
            // Nothing in this class changes it after it is returned.
            return fields;
        }

        /// <summary>
        /// 生成报表数据
        /// </summary>
        /// <returns>生成结果</returns>
        public CloudDataEntity GetReportData()
        {
            // model carries only an SQL fragment in Data, and no rows are loaded into it here.
            CloudDataEntity model = new CloudDataEntity();
            // The using block disposes dbReport once the insert is done, so the report connection
            // is released before the method returns. The fragment returned afterwards refers to
            // the temp table only by its name.
            using (DbReport dbReport = this.self.GetDbReport())
            {
                DAPublicReportFields daProduct = new DAPublicReportFields();
                // The data-layer object does the row selection. This method passes it the report
                // connection, the temp table name and the request parameters, and applies no
                // filtering of its own.
                DAAdvanceRetailReport da = new DAAdvanceRetailReport();
                // For example, with a prefix tmp_ab from GetTempTable the name becomes tmp_abDATA.
                // The same string is passed to the insert and substituted for {0} in the FROM
                // clause, so the table written and the table read always match.
                String tempTableName = this.self.GetTempTable + "DATA";

                // The temporary table has to be filled before the FROM clause is returned, because
                // the report engine runs its select against this table name. The name is the
                // session's temp table prefix plus "DATA".
                da.Insertdata_table(dbReport, tempTableName, this.self.Params);
                
                //组织查询结果
                model.Data = string.Format(@"
FROM {0} AS data_table 
INNER JOIN view_report_basestyle AS base_style on data_table.style_id=base_style.id 
INNER JOIN view_report_basemercone AS base_merc_one on base_merc_one.id=data_table.depot_id", tempTableName);
                

            }
            // The clause assigned above starts with FROM and uses two INNER JOINs. A temp row
            // whose style_id has no match in view_report_basestyle, or whose depot_id has no match
            // in view_report_basemercone, is dropped and never reaches the report rows or totals.
            return model;
        }

        /// <summary>
        /// These lines explain the three choices offered by get_filter_dtype. Keep the wording in
        /// step with that list and with how the data layer filters on it.
        /// </summary>
        public string get_report_comment()
        {
            // Each AppendLine ends its text with a newline, so the result is four lines, the last
            // one also newline-terminated. It is stored unchanged in register.report_comment.
            StringBuilder str = new StringBuilder();
            str.AppendLine("报表字段说明");
            // The exclusions for all bills are the two exclusions below combined: unapproved and
            // rejected from the not-picked-up case, and returned from the picked-up case.
            str.AppendLine("所有单据：时间段内,所有未取货和与取货的单据（不包含未审批、已驳回、已退货）。");
            // This line describes the default filter choice set in RegisterReport. Rewording it
            // without changing the matching label in get_filter_dtype leaves the two out of step.
            str.AppendLine("未取货：时间段内,未取货的预售单（不包含未审批、已驳回）。");
            str.AppendLine("已取货：时间段内,已取货的预售单（不包含已退货）。");
            return str.ToString();
        }

        //查询范围下拉
        public DbArray get_filter_dtype()
        {
            // Each entry is a DbObject with the single key value, and the label string itself is
            // the value. The default in RegisterReport is one of these strings, so renaming a
            // label also means updating that default and the description lines.
            DbArray items = new DbArray();

            // 所有单据 is listed first. The three entries match the three explanatory lines in
            // get_report_comment and appear in the same order.
            items.Add(new DbObject("value", "所有单据"));
            items.Add(new DbObject("value", "未取货"));
            items.Add(new DbObject("value", "已取货"));
            // A new array is built on every call, so a change to the returned items does not carry
            // over to a later registration.
            return items;
        }
    }
}
