/*
 * Builds a custom box-list report in two steps. RegisterReport packs the column list from
 * GetFields into Data as JSON. It packs the registration settings into MessageInfo: powers,
 * comment text, a status filter whose choices come from get_filter_dtype, and the query method
 * name. GetReportData fills two temporary tables through the data-access classes and returns only
 * a FROM clause that joins them with a base view. The column expressions in GetFields use the
 * data_table alias that this FROM clause declares, so the two methods must be changed together.
 */
using Cloud.Public;
using Cloud.Public.DataAccess;
using Cloud.Public.Entity;
using RENVAREX.Report.DataAccess;
using System.Collections.Generic;
using System.Text;

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// Function Description: 装箱单档案自定义报表
    /// </summary>
    [ApiAttr("报表管理-装箱单档案自定义报表")]
    public class BLStyleBoxReport : BaseBusiness
    {
        #region Custom Report
        [ApiAttr("report.custom.stylebox.register", "装箱单档案自定义报表")]
        public CloudDataEntity RegisterReport()
        {
            CloudDataEntity res = new CloudDataEntity();
            // drr collects every registration setting and is only turned into JSON at the end, so
            // all settings must be made before that conversion.
            DefineReportRegister drr = new DefineReportRegister();
            // The three powers mark the report as public, as applying to head office and as
            // applying to the market department.
            drr.AddPower(EnumDefinePower.公共);
            drr.AddPower(EnumDefinePower.作用于总公司);
            drr.AddPower(EnumDefinePower.作用于市场部);
            drr.report_comment = get_report_comment();
            drr.bySelStates = false;        //此报表为统计值报表，按月账存无须启用数据日期与年月查询条件
            // Adds one list filter, filter_states, labelled as the summary method under query
            // conditions. Its default "已审核" (audited) must match one of the three values that
            // get_filter_dtype offers, or the default has no matching choice.
            drr.AddFilter(new DefineReportParam[] { new DefineReportParam(EnumDefineParam.筛选列表,
                "filter_states",
                "汇总方式",
                "查询条件",
                "已审核",
                get_filter_dtype(),
                true) });

            // Matches the name of the GetReportData method below, which supplies the FROM clause
            // for this report.
            drr.report_query = "GetReportData";

            // 表字段定义
            res.Data = JsonHelper.ModelToJson(GetFields());
            // 报表消息定义
            res.MessageInfo = JsonHelper.ModelToJson(drr);
            return res;
        }

        public DbArray get_filter_dtype()
        {
            // Each option is a DbObject with a single "value" key, in the order all documents,
            // unaudited, audited.
            DbArray arr_hzdlb = new DbArray();
            arr_hzdlb.Add(new DbObject("value", "所有单据"));
            arr_hzdlb.Add(new DbObject("value", "未审核"));
            arr_hzdlb.Add(new DbObject("value", "已审核"));
            return arr_hzdlb;
        }

        public CustomReportFieldsArray GetFields()
        {
            CustomReportFieldsArray field_array = new CustomReportFieldsArray();
            BLPublicReportFields bl_fields = new BLPublicReportFields();

            // byviewcost is read from the request object and controls the cost column here as well
            // as the shared style fields added below.
            DbObject param = self.GetDbObject;
            bool byviewcost = param.GetBoolean("byviewcost");
            bool byviewprice = param.GetBoolean("byviewprice");

            // Calculated fields pass an empty group expression and the flags false, false, true.
            // The grouping fields below pass their own column and true, true, false.
            field_array.AddRange(new CustomReportFields[] {
                // 计算项
                new CustomReportFields(3021, 0, "data_table.sty_jcsums", "款式成本金额", 100, EnumFieldSummany.有合计值, "", false, false, true, "", ""),
            });

            // Without cost permission, field 3021 is kept but its expression becomes the SQL
            // literal null, with the note explaining why it shows empty.
            if(!byviewcost)
            {
                field_array.SetCalcField(3021, "null", "无成本价权限，显示为空");
            }

            // Size field 3017 is the only grouping field whose group expression is an aggregate,
            // MAX(data_table.size_showorder), rather than its own column.
            field_array.AddRange(new CustomReportFields[] {
                // 单据信息
                new CustomReportFields(3001, 0, "data_table.boxid", "箱号", 100, EnumFieldSummany.仅分组值, "data_table.boxid", true, true, false, "", ""),
                new CustomReportFields(3002, 0, "data_table.cr_date", "创建时间", 100, EnumFieldSummany.仅分组值, "data_table.cr_date", true, true, false, "", ""),
                new CustomReportFields(3003, 0, "data_table.cr_name", "创建人", 100, EnumFieldSummany.仅分组值, "data_table.cr_name", true, true, false, "", ""),
                new CustomReportFields(3004, 0, "data_table.sure_date", "审核时间", 100, EnumFieldSummany.仅分组值, "data_table.sure_date", true, true, false, "", ""),
                new CustomReportFields(3005, 0, "data_table.sure_name", "审核人", 100, EnumFieldSummany.仅分组值, "data_table.sure_name", true, true, false, "", ""),
                new CustomReportFields(3006, 0,"data_table.comment","备注",200, EnumFieldSummany.仅分组值,"data_table.comment",true,true,false,"",""),
                new CustomReportFields(3007, 0, "data_table.setdepotid", "发货地编号", 110, EnumFieldSummany.仅分组值, "data_table.setdepotid", true, true, false, "", ""),
                new CustomReportFields(3008, 0, "data_table.setdepot_name", "发货地名称", 120, EnumFieldSummany.仅分组值, "data_table.setdepot_name", true, true, false, "", ""),
                new CustomReportFields(3009, 0, "data_table.depotid", "收货地编号", 110, EnumFieldSummany.仅分组值, "data_table.depotid", true, true, false, "", ""),
                new CustomReportFields(3010, 0, "data_table.depot_name", "收货地名称", 120, EnumFieldSummany.仅分组值, "data_table.depot_name", true, true, false, "", ""),
                new CustomReportFields(3011, 0, "data_table.clothingid", "货号", 120, EnumFieldSummany.仅分组值, "data_table.clothingid", true, true, false, "", ""),
                new CustomReportFields(3012, 0, "data_table.styleid", "款式编号", 120, EnumFieldSummany.仅分组值, "data_table.styleid", true, true, false, "", ""),
                new CustomReportFields(3013, 0, "data_table.style_name", "款式名称", 140, EnumFieldSummany.仅分组值, "data_table.style_name", true, true, false, "", ""),
                new CustomReportFields(3014, 0, "data_table.style_help", "款式助记码", 90, EnumFieldSummany.仅分组值, "data_table.style_help", true, true, false, "", ""),
                new CustomReportFields(3015, 0, "data_table.colorid", "颜色编号", 100, EnumFieldSummany.仅分组值, "data_table.colorid", true, true, false, "", ""),
                new CustomReportFields(3016, 0, "data_table.colorname", "颜色名称", 100, EnumFieldSummany.仅分组值, "data_table.colorname", true, true, false, "", ""),
                new CustomReportFields(3017, 0, "data_table.sizeid", "款式尺码", 100, EnumFieldSummany.仅分组值, "MAX(data_table.size_showorder)", true, true, false, "", ""),
                // 很多值均为计算值
                new CustomReportFields(3018, 0, "data_table.nums", "数量", 100, EnumFieldSummany.有合计值, "", false, false, true, "", ""),
                new CustomReportFields(3019, 0, "data_table.sty_xpsums", "款式现价金额", 100, EnumFieldSummany.有合计值, "", false, false, true, "", ""),
                new CustomReportFields(3020, 0, "data_table.sty_jpsums", "款式原价金额", 100, EnumFieldSummany.有合计值, "", false, false, true, "", "")
            });

            // 基础表添加字段
            // 发货地档案
            field_array.AddRange(bl_fields.GetDepotFields());
            // 款式档案
            field_array.AddRange(bl_fields.GetStyleFields(byviewcost));

            field_array.AddRange(bl_fields.GetDepotFields2());
            // Unlike the other shared sets, these style fields also depend on the user type and
            // the system parameters.
            field_array.AddRange(bl_fields.GetStyleFields2(self.UserType, self.SystemParams));

            return field_array;
        }

        public string get_report_comment()
        {
            StringBuilder html = new StringBuilder();
            html.AppendLine("报表字段说明");
            // AppendLine ends the single heading line with a newline, so the returned text ends
            // with a line break.
            return html.ToString();
        }

        public CloudDataEntity GetReportData()
        {
            CloudDataEntity result = new CloudDataEntity();
        
            // helper is disposed when the block ends, after both temporary tables have been
            // filled.
            using (DbReport helper = self.GetDbReport())
            {
                DAPublicReportFields da_report = new DAPublicReportFields();
                DAStyleBoxReport da = new DAStyleBoxReport();
                // Both temp table names share the GetTempTable prefix and differ only by the DATA
                // and STY suffixes, which keeps the two tables distinct within one call.
                string tt_data_name = self.GetTempTable + "DATA";
                da.Insertdata_table(helper, tt_data_name, self.Params);
                string tt_sty_name = self.GetTempTable + "STY";
                da_report.UpdateBaseStyle(helper, tt_sty_name, self.Params);
                // The join conditions need style_id and depot_id in the DATA table. Because both
                // joins are INNER, a data row with no matching style in the STY table, or no
                // matching row in view_report_basemercone, drops out of the report.
                result.Data = $@"
FROM {tt_data_name} AS data_table
INNER JOIN {tt_sty_name} AS base_style on data_table.style_id = base_style.id 
INNER JOIN view_report_basemercone AS base_merc_one on base_merc_one.id = data_table.depot_id";
            }
            return result;
        }
        #endregion
    }
}
