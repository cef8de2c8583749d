/*
 * Defines a custom report that combines dispatched and returned goods by document, style, colour,
 * size and shop. RegisterReport packages the column list from GetFields with a registration object
 * that sets three permissions, one dropdown filter, the help text from get_report_comment and the
 * name of the data method. GetFields hides cost and settlement-price columns according to two
 * viewing flags. GetReportData fills three temporary tables in the report database, adds two
 * ordering columns, and returns a FROM clause joining the tables under the aliases that the field
 * expressions use.
 */
#region Using directives

using System.Collections.Generic;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using RENVAREX.Report.DataAccess;

#endregion

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// Exposes the class as an API group; each public method carrying an ApiAttr with a key is
    /// reachable by that key.
    /// </summary>
    [ApiAttr("报表管理-进货退货自定义报表-综合报表")]
    public class BLComplexAdvanceAndBackReport :BaseBusiness
    {
        #region 自定义报表
        /// <summary>
        /// Returns the column definitions as JSON in Data and the report registration as JSON in
        /// MessageInfo, so a caller needs both properties to set up the report.
        /// </summary>
        [ApiAttr("report.complex.advanceandback.fields.get", "获取进货退货综合自定义报表字段")]
        public CloudDataEntity RegisterReport()
        {
            var res = new CloudDataEntity();
            var defRe = new DefineReportRegister();
            defRe.AddPower(EnumDefinePower.用户调用);
            defRe.AddPower(EnumDefinePower.以UI形式调用);
            defRe.AddPower(EnumDefinePower.可以进行默认报表设置);
            // Registers one dropdown filter keyed filter_isdistrict; its default behaviour is
            // described in the text returned by get_report_comment.
            defRe.AddFilter(new List<DefineReportParam>
            {
                new DefineReportParam(
                    EnumDefineParam.下拉选择框, "filter_isdistrict", "是否包含同区发退", "业务类型", true, null, true)
            });

            defRe.report_comment = get_report_comment();
            // Holds the data method's name as a plain string, so renaming GetReportData means
            // updating this value too.
            defRe.report_query = "GetReportData";
            res.Data = JsonHelper.ModelToJson(this.GetFields());
            res.MessageInfo = JsonHelper.ModelToJson(defRe);
            return res;
        }

        /// <summary>
        /// Builds the column list in four stages: price and cost measures, the remaining dimensions
        /// and measures, settlement-party and location columns, and then the shared depot and style
        /// columns from BLPublicReportFields.
        /// </summary>
        public CustomReportFieldsArray GetFields()
        {
            var fieldsAry = new CustomReportFieldsArray();
            var blField = new BLPublicReportFields();
            // Both viewing flags come from the caller's parameter object; everything masked below
            // depends on them.
            var ds_params = base.self.GetDbObject;
            var costpower = ds_params.GetBoolean("byviewcost");
            var priceview = ds_params.GetBoolean("byviewprice");

            // Every column that the masking blocks below change is in this first list, which is
            // added before those SetCalcField calls run, so keep any newly masked id in this list.
            fieldsAry.AddRange(new List<CustomReportFields>()
            {
                new CustomReportFields(3039, 0, "data_table.j_cost", "实际成本", 70, EnumFieldSummany.平均, "data_table.j_cost", false, false, true, "", ""),
                new CustomReportFields(3040, 0, "data_table.jf_jcsums", "净发实际成本金额", 88, EnumFieldSummany.求和, "data_table.jf_jcsums", false, false, true, "", ""),
                new CustomReportFields(3041, 0, "data_table.jf_style_jcsums", "净发款式实际成本金额", 88, EnumFieldSummany.求和, "data_table.jf_style_jcsums", false, false, true, "", ""),
                new CustomReportFields(3042, 0, "data_table.jf_style_hcsums", "净发款式计划成本金额", 88, EnumFieldSummany.求和, "data_table.jf_style_hcsums", false, false, true, "", ""),
                new CustomReportFields(3021, 0, "data_table.fh_s_price", "发货结算价", 70, EnumFieldSummany.平均, "data_table.fh_s_price", false, false, true, "", ""),
                new CustomReportFields(3022, 0, "data_table.fh_discount", "发货折扣", 70, EnumFieldSummany.统计, "data_table.fh_discount", false, false, true, "", ""),
                new CustomReportFields(3026, 0, "data_table.fh_spsums", "发货结算金额", 88, EnumFieldSummany.求和, "data_table.fh_spsums", false, false, true, "", ""),
                new CustomReportFields(3029, 0, "data_table.th_s_price", "退货结算价", 70, EnumFieldSummany.平均, "data_table.th_s_price", false, false, true, "", ""),
                new CustomReportFields(3030, 0, "data_table.th_discount", "退货折扣", 70, EnumFieldSummany.统计, "data_table.th_discount", false, false, true, "", ""),
                new CustomReportFields(3034, 0, "data_table.th_spsums", "退货结算金额", 88, EnumFieldSummany.求和, "data_table.th_spsums", false, false, true, "", ""),
                new CustomReportFields(3038, 0, "data_table.jf_spsums", "净发结算金额", 88, EnumFieldSummany.求和, "data_table.jf_spsums", false, false, true, "", ""),
                new CustomReportFields(3043, 0, "data_table.j_profit", "款式实际成本毛利额", 125, EnumFieldSummany.求和, "data_table.j_profit", false, false, true, "", ""),
                new CustomReportFields(99999009, 0, "data_table.h_profit", "款式计划成本毛利额", 125, EnumFieldSummany.求和, "data_table.h_profit", false, false, true, "", "")
            });

            // Without cost permission, the four actual or planned cost columns get the expression
            // "null", so they still appear but carry no value.
            if (!costpower)
            {
                fieldsAry.SetCalcField(3039, "null", "无成本价权限，显示为空");
                fieldsAry.SetCalcField(3040, "null", "无成本价权限，显示为空");
                fieldsAry.SetCalcField(3041, "null", "无成本价权限，显示为空");
                fieldsAry.SetCalcField(3042, "null", "无成本价权限，显示为空");
            }

            // Without settlement-price permission, the seven settlement price, discount and amount
            // columns are set to null the same way.
            if (!priceview)
            {
                fieldsAry.SetCalcField(3021, "null", "无结算价权限，显示为空");
                fieldsAry.SetCalcField(3022, "null", "无结算价权限，显示为空");
                fieldsAry.SetCalcField(3026, "null", "无结算价权限，显示为空");
                fieldsAry.SetCalcField(3029, "null", "无结算价权限，显示为空");
                fieldsAry.SetCalcField(3030, "null", "无结算价权限，显示为空");
                fieldsAry.SetCalcField(3034, "null", "无结算价权限，显示为空");
                fieldsAry.SetCalcField(3038, "null", "无结算价权限，显示为空");
            }
            // Gross profit columns need both permissions; for example costpower true and priceview
            // false masks the 7 settlement columns and these 2 profit columns, leaving the 4 cost
            // columns visible.
            if (!costpower || !priceview)
            {
                fieldsAry.SetCalcField(3043, "null", "无成本价和结算价权限，显示为空");
                fieldsAry.SetCalcField(99999009, "null", "无成本价和结算价权限，显示为空");
            }
            // Columns whose last three flags are true, true, false are descriptive dimensions
            // averaged in summaries; those with false, false, true are quantities or amounts,
            // mostly summed. None of them depend on the viewing flags.
            fieldsAry.AddRange(new List<CustomReportFields>()
            {
                new CustomReportFields(3001, 0, "data_table.dtype", "业务类型", 100, EnumFieldSummany.平均, "data_table.dtype", true, true, false, "", ""),
                new CustomReportFields(3002, 0, "data_table.code", "单据编号", 165, EnumFieldSummany.平均, "data_table.code", true, true, false, "", ""),
                new CustomReportFields(3003, 0, "data_table.bill", "自编单号", 165, EnumFieldSummany.平均, "data_table.bill", true, true, false, "", ""),
                new CustomReportFields(3004, 0, "data_table.sure_date", "登账日期", 80, EnumFieldSummany.平均, "data_table.sure_date", true, true, false, "", ""),
                new CustomReportFields(3005, 0, "data_table.sure_year", "登账年份", 80, EnumFieldSummany.平均, "data_table.sure_year", true, true, false, "", ""),
                new CustomReportFields(3006, 0, "data_table.sure_month", "登账月份", 80, EnumFieldSummany.平均, "data_table.sure_month", true, true, false, "", ""),
                new CustomReportFields(3007, 0, "data_table.sure_day", "登账天", 80, EnumFieldSummany.平均, "data_table.sure_day", true, true, false, "", ""),
                new CustomReportFields(3008, 0, "data_table.selltype", "单据类型", 88, EnumFieldSummany.平均, "MAX(data_table.selltype_order),data_table.selltype", true, true, false, "", ""),
                new CustomReportFields(3009, 0, "data_table.depotid", "店铺编号", 100, EnumFieldSummany.平均, "data_table.depotid", true, true, false, "", ""),
                new CustomReportFields(3010, 0, "data_table.depot_name", "店铺名称", 120, EnumFieldSummany.平均, "data_table.depot_name", true, true, false, "", ""),
                new CustomReportFields(3011, 0, "data_table.comment", "备注", 250, EnumFieldSummany.平均, "data_table.comment", true, true, false, "", ""),
                new CustomReportFields(3012, 0, "data_table.clothingid", "款号", 120, EnumFieldSummany.平均, "data_table.clothingid", true, true, false, "", ""),
                new CustomReportFields(3013, 0, "data_table.styleid", "款式编码", 100, EnumFieldSummany.平均, "data_table.styleid", true, true, false, "", ""),
                new CustomReportFields(3014, 0, "data_table.style_name", "款式名称", 150, EnumFieldSummany.平均, "data_table.style_name", true, true, false, "", ""),
                new CustomReportFields(3015, 0, "data_table.style_help", "款式助记码", 120, EnumFieldSummany.平均, "data_table.style_help", true, true, false, "", ""),
                new CustomReportFields(3016, 0, "data_table.colorid", "颜色编号", 77, EnumFieldSummany.平均, "data_table.colorid", true, true, false, "", ""),
                new CustomReportFields(3017, 0, "data_table.color_name", "颜色名称", 77, EnumFieldSummany.平均, "data_table.color_name", true, true, false, "", ""),
                new CustomReportFields(3018, 0, "data_table.sizeid", "款式尺码", 55, EnumFieldSummany.平均, "MAX(data_table.size_showorder)", true, true, false, "", ""),
                new CustomReportFields(3019, 0, "data_table.fh_j_price", "发货原价", 70, EnumFieldSummany.平均, "data_table.fh_j_price", false, false, true, "", ""),
                new CustomReportFields(3020, 0, "data_table.fh_x_price", "发货现价", 70, EnumFieldSummany.平均, "data_table.fh_x_price", false, false, true, "", ""),
                new CustomReportFields(3023, 0, "data_table.fh_nums", "发货数量", 100, EnumFieldSummany.求和, "data_table.fh_nums", false, false, true, "", ""),
                new CustomReportFields(3024, 0, "data_table.fh_jpsums", "发货原价金额", 88, EnumFieldSummany.求和, "data_table.fh_jpsums", false, false, true, "", ""),
                new CustomReportFields(3025, 0, "data_table.fh_xpsums", "发货现价金额", 88, EnumFieldSummany.求和, "data_table.fh_xpsums", false, false, true, "", ""),
                new CustomReportFields(3027, 0, "data_table.th_j_price", "退货原价", 70, EnumFieldSummany.平均, "data_table.th_j_price", false, false, true, "", ""),
                new CustomReportFields(3028, 0, "data_table.th_x_price", "退货现价", 70, EnumFieldSummany.平均, "data_table.th_x_price", false, false, true, "", ""),
                new CustomReportFields(3031, 0, "data_table.th_nums", "退货数量", 100, EnumFieldSummany.求和, "data_table.th_nums", false, false, true, "", ""),
                new CustomReportFields(3032, 0, "data_table.th_jpsums", "退货原价金额", 88, EnumFieldSummany.求和, "data_table.th_jpsums", false, false, true, "", ""),
                new CustomReportFields(3033, 0, "data_table.th_xpsums", "退货现价金额", 88, EnumFieldSummany.求和, "data_table.th_xpsums", false, false, true, "", ""),
                new CustomReportFields(3035, 0, "data_table.jf_nums", "净发数量", 100, EnumFieldSummany.求和, "data_table.jf_nums", false, false, true, "", ""),
                new CustomReportFields(3036, 0, "data_table.jf_jpsums", "净发原价金额", 88, EnumFieldSummany.求和, "data_table.jf_jpsums", false, false, true, "", ""),
                new CustomReportFields(3037, 0, "data_table.jf_xpsums", "净发现价金额", 88, EnumFieldSummany.求和, "data_table.jf_xpsums", false, false, true, "", ""),
            });
            // Ids from 99999001 upward cover the dispatching and receiving settlement parties and
            // locations, the old item number and the sales type. 99999009 was already added in the
            // first list.
            fieldsAry.AddRange(new List<CustomReportFields>()
            {
                new CustomReportFields(99999001, 0, "data_table.setmerchantid", "发货结算方编号", 88, EnumFieldSummany.平均, "data_table.setmerchantid", true, true, false, "", ""),
                new CustomReportFields(99999002, 0, "data_table.setmerchant_name", "发货结算方名称", 88, EnumFieldSummany.平均, "data_table.setmerchant_name", true, true, false, "", ""),
                new CustomReportFields(99999003, 0, "data_table.setdepotid", "发货地编号", 88, EnumFieldSummany.平均, "data_table.setdepotid", true, true, false, "", ""),
                new CustomReportFields(99999004, 0, "data_table.setdepot_name", "发货地名称", 88, EnumFieldSummany.平均, "data_table.setdepot_name", true, true, false, "", ""),
                new CustomReportFields(99999005, 0, "data_table.getmerchantid", "收货结算方编号", 88, EnumFieldSummany.平均, "data_table.getmerchantid", true, true, false, "", ""),
                new CustomReportFields(99999006, 0, "data_table.getmerchant_name", "收货结算方名称", 88, EnumFieldSummany.平均, "data_table.getmerchant_name", true, true, false, "", ""),
                new CustomReportFields(99999007, 0, "data_table.getdepotid", "收货地编号", 88, EnumFieldSummany.平均, "data_table.getdepotid", true, true, false, "", ""),
                new CustomReportFields(99999008, 0, "data_table.getdepot_name", "收货地名称", 88, EnumFieldSummany.平均, "data_table.getdepot_name", true, true, false, "", ""),
                new CustomReportFields(99999010, 0, "data_table.oldclothing", "旧货号", 120, EnumFieldSummany.平均, "data_table.oldclothing", true, true, false, "", ""),
                new CustomReportFields(99999011, 0, "data_table.salestype", "销售类型", 120, EnumFieldSummany.平均, "MAX(data_table.salestype_order),data_table.salestype", true, true, false, "", "")
            });

            // Appends the shared depot and style columns; GetStyleFields receives the cost flag,
            // so cost masking for those columns happens inside that method.
            fieldsAry.AddRange(blField.GetDepotFields());
            fieldsAry.AddRange(blField.GetStyleFields(costpower));
            fieldsAry.AddRange(blField.GetDepotFields2());
            // The second style set depends on the user type and system parameters rather than on
            // the two viewing flags.
            fieldsAry.AddRange(blField.GetStyleFields2(base.self.UserType, base.self.SystemParams));
            return fieldsAry;
        }

        /// <summary>
        /// Produces the help text stored in report_comment: a heading line and a note that the
        /// district filter includes same-district dispatches and returns by default.
        /// </summary>
        public string get_report_comment()
        {
            var sb = new StringBuilder();
            sb.AppendLine("报表字段说明");
            sb.AppendLine("1.是否包含同区发退：默认包含同区发货和退货。");
            return sb.ToString();
        }

        #region 报表数据

        /// <summary>
        /// Prepares the report data inside the report database and returns only the SQL FROM text
        /// in Data; selecting, grouping and summing are left to the columns built by GetFields.
        /// </summary>
        public CloudDataEntity GetReportData()
        {
            var res = new CloudDataEntity();
            // The report database handle is disposed when this block ends, after every temporary
            // table has been created and updated.
            using (var db = base.self.GetDbReport())
            {
                var da_defreport = new DAPublicReportFields();
                var da = new DAComplexAdvanceAndBackReport();

                // Adding a distinct suffix to the session's temporary table prefix keeps the
                // style, merchant and data tables separate from each other.
                var temp_style = base.self.GetTempTable + "STYLE";
                // Loads the style rows selected by the request parameters; only data rows whose
                // style_id matches one of these rows survive the inner join below.
                da_defreport.Insertbase_style(
                    db,
                    temp_style,
                    base.self.Params);

                var temp_depot = base.self.GetTempTable + "MERCO";
                // Loads the merchant or shop rows that the join matches against
                // data_table.depot_id.
                da_defreport.Insertbase_merc_one(
                    db,
                    temp_depot,
                    base.self.Params);

                var temp_table = base.self.GetTempTable + "DATA";
                // Creates and fills the main data table; the two ALTER statements below need it to
                // exist first.
                da.Insertdata_table(
                    db,
                    temp_table,
                    base.self.Params);

                // Adds the column that field 3008 references through
                // MAX(data_table.selltype_order), so it must exist before the report query runs.
                db.Execute("ALTER TABLE " + temp_table + " ADD selltype_order VARCHAR(50);", new { });

                // Fills selltype_order in three passes; each pass passes a WHERE clause for one
                // formtype value (1, 2 or 3) together with its own numeric argument.
                da_defreport.UpdateMainShowOrder(db, temp_table, "selltype_order", "selltype", 3000, "A", "WHERE formtype = 1", base.self.Params);
                da_defreport.UpdateMainShowOrder(db, temp_table, "selltype_order", "selltype", 3002, "A", "WHERE formtype = 2", base.self.Params);
                da_defreport.UpdateMainShowOrder(db, temp_table, "selltype_order", "selltype", 3004, "A", "WHERE formtype = 3", base.self.Params);

                // Adds the ordering column that field 99999011 references next to salestype.
                db.Execute("ALTER TABLE " + temp_table + " ADD salestype_order VARCHAR(50);", new { });

                // Unlike the selltype passes, this call passes an empty filter and prefix, so it
                // is not limited by formtype.
                da_defreport.UpdateMainShowOrder(db, temp_table, "salestype_order", "salestype", 3010, "", "", base.self.Params);

                // The aliases data_table, base_style and base_merc_one must match the prefixes in
                // the field expressions. Because both joins are inner joins, a data row whose
                // style or depot is missing from its temporary table is dropped.
                res.Data = string.Format(@"FROM {0} AS data_table 
                  INNER JOIN {1} AS base_style ON data_table.style_id = base_style.id 
                  INNER JOIN {2} AS base_merc_one ON data_table.depot_id = base_merc_one.id",
      temp_table, temp_style, temp_depot);
            }
            // Returns the entity with only Data set, holding the FROM clause text.
            return res;
        }

        #endregion

        #endregion
    }
}
