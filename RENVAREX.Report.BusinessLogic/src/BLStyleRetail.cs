/*
 * Builds a custom style-archive report. RegisterReport serialises the column list from GetFields
 * into Data and the registration settings into MessageInfo: market department power, comment text
 * and the query method name. GetFields defines 73 columns, each read straight from the data_table
 * alias. It then blanks the supplier and cost columns according to user type, a system parameter
 * and the byviewcost flag. GetReportData fills one temporary table through DAStyleRetail and
 * returns a FROM clause naming that table as data_table, with styleid in Value.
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
    /// Function Description: 自定义款式档案报表
    /// </summary>
    [ApiAttr("自定义款式档案报表")]
    public class BLStyleRetail : BaseBusiness
    {
        #region Custom Report
        /// <summary>
        /// Registers the report with only the market department power and without any AddFilter
        /// call, so no filter list is defined for it here.
        /// </summary>
        [ApiAttr("report.archives.style.data.register", "查询款式档案自定义报表")]
        public CloudDataEntity RegisterReport()
        {
            CloudDataEntity res = new CloudDataEntity();
            // drr is serialised only at the end, so every setting must be made before the JSON
            // conversion.
            DefineReportRegister drr = new DefineReportRegister();
            drr.AddPower(EnumDefinePower.作用于市场部);
            drr.bySelStates = false;        //此报表为统计值报表，按月账存无须启用数据日期与年月查询条件
            drr.report_comment = get_report_comment();
            // Names the GetReportData method below as the query for this report.
            drr.report_query = "GetReportData";
            // 表字段定义
            res.Data = JsonHelper.ModelToJson(GetFields());
            // 报表消息定义
            res.MessageInfo = JsonHelper.ModelToJson(drr);
            // Data carries the field definitions and MessageInfo carries the registration
            // settings; the two are serialised separately.
            return res;
        }

        /// <summary>
        /// Returns a heading line and one numbered item. Each line is ended by AppendLine, so the
        /// text ends with a line break.
        /// </summary>
        public string get_report_comment()
        {
            StringBuilder html = new StringBuilder();
            html.AppendLine("报表字段说明");
            html.AppendLine("1. 查询条件选择");
            return html.ToString();
        }

        /// <summary>
        /// Field ids run from 1001 to 1073 in order, and SetCalcField refers to fields by these ids
        /// below. Renumbering a field means updating those calls as well.
        /// </summary>
        public CustomReportFieldsArray GetFields()
        {
            CustomReportFieldsArray field_array = new CustomReportFieldsArray();
            BLPublicReportFields bl_fields = new BLPublicReportFields();

            // Each entry maps a data_table column to a label and a width. Fields 1001–1063 and
            // 1073 use the group-only summary, the flags true, true, false and their own column as
            // group expression. Fields 1064–1072 cover the enabled state and the supplier details;
            // they use the no-total summary, and their first flag is false. No entry is a
            // calculated total; every value is read directly from the data table.
            field_array.AddRange(new CustomReportFields[] {
                new CustomReportFields(1001, 0,"data_table.styleid","款式编号",95, EnumFieldSummany.仅分组值,"data_table.styleid",true,true,false,"",""),
                new CustomReportFields(1002, 0,"data_table.s_name","款式名称",140, EnumFieldSummany.仅分组值,"data_table.s_name",true,true,false,"",""),
                new CustomReportFields(1003, 0,"data_table.brand_name","品牌名称",80, EnumFieldSummany.仅分组值,"data_table.brand_name",true,true,false,"",""),
                new CustomReportFields(1004, 0,"data_table.x_price","零售价",88,EnumFieldSummany.仅分组值,"data_table.x_price",true,true,false,"",""),
                new CustomReportFields(1005, 0,"data_table.unit","计量单位",65,EnumFieldSummany.仅分组值,"data_table.unit",true,true,false,"",""),
                new CustomReportFields(1006, 0,"data_table.comment","描述",165,EnumFieldSummany.仅分组值,"data_table.comment",true,true,false,"",""),
                new CustomReportFields(1007, 0,"data_table.st_year","款式年份",80,EnumFieldSummany.仅分组值,"data_table.st_year",true,true,false,"",""),
                new CustomReportFields(1008, 0,"data_table.st_month","款式季节",80,EnumFieldSummany.仅分组值,"data_table.st_month",true,true,false,"",""),
                new CustomReportFields(1009, 0,"data_table.st_dl","款式大类",80,EnumFieldSummany.仅分组值,"data_table.st_dl",true,true,false,"",""),
                new CustomReportFields(1010, 0,"data_table.st_xl","款式小类",80,EnumFieldSummany.仅分组值,"data_table.st_xl",true,true,false,"",""),
                new CustomReportFields(1011, 0,"data_table.st_cloth","款式布种",80,EnumFieldSummany.仅分组值,"data_table.st_cloth",true,true,false,"",""),
                new CustomReportFields(1012, 0,"data_table.st_xz","款式科目",80,EnumFieldSummany.仅分组值,"data_table.st_xz",true,true,false,"",""),
                new CustomReportFields(1013, 0,"data_table.st_type","款式种类",80,EnumFieldSummany.仅分组值,"data_table.st_type",true,true,false,"",""),
                new CustomReportFields(1014, 0,"data_table.st_sex","款式性别",80,EnumFieldSummany.仅分组值,"data_table.st_sex",true,true,false,"",""),
                new CustomReportFields(1015, 0,"data_table.st_pitch","款式定位",80,EnumFieldSummany.仅分组值,"data_table.st_pitch",true,true,false,"",""),
                new CustomReportFields(1016, 0,"data_table.st_patern","款式风格",80,EnumFieldSummany.仅分组值,"data_table.st_patern",true,true,false,"",""),
                new CustomReportFields(1017, 0,"data_table.st_bd","款式波段",80,EnumFieldSummany.仅分组值,"data_table.st_bd",true,true,false,"",""),
                new CustomReportFields(1018, 0,"data_table.st_selltype","销售类型",80,EnumFieldSummany.仅分组值,"data_table.st_selltype",true,true,false,"",""),
                new CustomReportFields(1019, 0,"data_table.st_form","打板师傅",80,EnumFieldSummany.仅分组值,"data_table.st_form",true,true,false,"",""),
                new CustomReportFields(1020, 0,"data_table.st_stylist","设计师",80,EnumFieldSummany.仅分组值,"data_table.st_stylist",true,true,false,"",""),
                new CustomReportFields(1021, 0,"data_table.st_price","价格带",80,EnumFieldSummany.仅分组值,"data_table.st_price",true,true,false,"",""),
                new CustomReportFields(1022, 0,"data_table.st_material","面料",80,EnumFieldSummany.仅分组值,"data_table.st_material",true,true,false,"",""),
                new CustomReportFields(1023, 0,"data_table.st_template","版型",80,EnumFieldSummany.仅分组值,"data_table.st_template",true,true,false,"",""),
                new CustomReportFields(1024, 0,"data_table.st_element","领型",80,EnumFieldSummany.仅分组值,"data_table.st_element",true,true,false,"",""),
                new CustomReportFields(1025, 0,"data_table.st_colour","元素",80,EnumFieldSummany.仅分组值,"data_table.st_colour",true,true,false,"",""),
                new CustomReportFields(1026, 0,"data_table.st_clothlen","衣长",80,EnumFieldSummany.仅分组值,"data_table.st_clothlen",true,true,false,"",""),
                new CustomReportFields(1027, 0,"data_table.st_outside","袖长",80,EnumFieldSummany.仅分组值,"data_table.st_outside",true,true,false,"",""),
                new CustomReportFields(1028, 0,"data_table.st_thickness","厚度",80,EnumFieldSummany.仅分组值,"data_table.st_thickness",true,true,false,"",""),
                new CustomReportFields(1029, 0,"data_table.st_buyer","买手",80,EnumFieldSummany.仅分组值,"data_table.st_buyer",true,true,false,"",""),
                new CustomReportFields(1030, 0,"data_table.st_dh_month","订货季度",80,EnumFieldSummany.仅分组值,"data_table.st_dh_month",true,true,false,"",""),
                new CustomReportFields(1031, 0,"data_table.st_dh_type","订货类型",80,EnumFieldSummany.仅分组值,"data_table.st_dh_type",true,true,false,"",""),
                new CustomReportFields(1032, 0,"data_table.st_dh_date","上货日期",80,EnumFieldSummany.仅分组值,"data_table.st_dh_date",true,true,false,"",""),
                new CustomReportFields(1033, 0,"data_table.st_attribute","款式属性",80,EnumFieldSummany.仅分组值,"data_table.st_attribute",true,true,false,"",""),
                new CustomReportFields(1034, 0,"data_table.st_color_system","款式色系",80,EnumFieldSummany.仅分组值,"data_table.st_color_system",true,true,false,"",""),
                new CustomReportFields(1035, 0,"data_table.st_color_block","款式色块",80,EnumFieldSummany.仅分组值,"data_table.st_color_block",true,true,false,"",""),
                new CustomReportFields(1036, 0,"data_table.supplier_name","款式供应商名称",120,EnumFieldSummany.仅分组值,"data_table.supplier_name",true,true,false,"",""),
                new CustomReportFields(1037, 0,"data_table.st_ages","年龄段",80,EnumFieldSummany.仅分组值,"data_table.st_ages",true,true,false,"",""),
                new CustomReportFields(1038, 0,"data_table.st_mbtype","目标类别",80,EnumFieldSummany.仅分组值,"data_table.st_mbtype",true,true,false,"",""),
                new CustomReportFields(1039, 0,"data_table.st_sell_label","卖点说明",140,EnumFieldSummany.仅分组值,"data_table.st_sell_label",true,true,false,"",""),
                new CustomReportFields(1040, 0,"data_table.colorid_join","颜色编码【拼接】",165,EnumFieldSummany.仅分组值,"data_table.colorid_join",true,true,false,"",""),
                new CustomReportFields(1041, 0,"data_table.color_name_join","颜色名称【拼接】",165,EnumFieldSummany.仅分组值,"data_table.color_name_join",true,true,false,"",""),
                new CustomReportFields(1042, 0,"data_table.sizeid_join","尺码编码【拼接】",165,EnumFieldSummany.仅分组值,"data_table.sizeid_join",true,true,false,"",""),
                new CustomReportFields(1043, 0,"data_table.color_count","颜色数量",77,EnumFieldSummany.仅分组值,"data_table.color_count",true,true,false,"",""),
                new CustomReportFields(1044, 0,"data_table.size_count","尺码数量",77,EnumFieldSummany.仅分组值,"data_table.size_count",true,true,false,"",""),
                new CustomReportFields(1045, 0,"data_table.sizegroup_code","尺码组编号",80,EnumFieldSummany.仅分组值,"data_table.sizegroup_code",true,true,false,"",""),
                new CustomReportFields(1046, 0,"data_table.sizegroup_name","尺码组名称",80,EnumFieldSummany.仅分组值,"data_table.sizegroup_name",true,true,false,"",""),
                new CustomReportFields(1047, 0,"data_table.sizegroup","尺码组",165,EnumFieldSummany.仅分组值,"data_table.sizegroup",true,true,false,"",""),
                new CustomReportFields(1048, 0,"data_table.size_contain","是否包含尺码",77,EnumFieldSummany.仅分组值,"data_table.size_contain",true,true,false,"",""),
                new CustomReportFields(1049, 0,"data_table.image_contain","图片是否存在",77,EnumFieldSummany.仅分组值,"data_table.image_contain",true,true,false,"",""),
                new CustomReportFields(1050, 0,"data_table.cr_name","创建人",80,EnumFieldSummany.仅分组值,"data_table.cr_name",true,true,false,"",""),
                new CustomReportFields(1051, 0,"data_table.cr_date","创建时间",132,EnumFieldSummany.仅分组值,"data_table.cr_date",true,true,false,"",""),
                new CustomReportFields(1052, 0,"data_table.update_name","最后修改人",80,EnumFieldSummany.仅分组值,"data_table.update_name",true,true,false,"",""),
                new CustomReportFields(1053, 0,"data_table.update_date","最后修改时间",132,EnumFieldSummany.仅分组值,"data_table.update_date",true,true,false,"",""),
                new CustomReportFields(1054, 0,"data_table.style_label","款式说明",165,EnumFieldSummany.仅分组值,"data_table.style_label",true,true,false,"",""),
                new CustomReportFields(1055, 0,"data_table.st_produces","产地",80,EnumFieldSummany.仅分组值,"data_table.st_produces",true,true,false,"",""),
                new CustomReportFields(1056, 0,"data_table.helpid","款式助记码",95,EnumFieldSummany.仅分组值,"data_table.helpid",true,true,false,"",""),
                new CustomReportFields(1057, 0,"data_table.st_weight","克重",88,EnumFieldSummany.仅分组值,"data_table.st_weight",true,true,false,"",""),
                new CustomReportFields(1058, 0,"data_table.st_wl","是否为物料",77,EnumFieldSummany.仅分组值,"data_table.st_wl",true,true,false,"",""),
                new CustomReportFields(1059, 0,"data_table.j_price","原价",88,EnumFieldSummany.仅分组值,"data_table.j_price",true,true,false,"",""),
                new CustomReportFields(1060, 0,"data_table.px_price","批发现价",88,EnumFieldSummany.仅分组值,"data_table.px_price",true,true,false,"",""),
                new CustomReportFields(1061, 0,"data_table.k_price","大客价",88,EnumFieldSummany.仅分组值,"data_table.k_price",true,true,false,"",""),
                new CustomReportFields(1062, 0,"data_table.j_cost","款式成本",88,EnumFieldSummany.仅分组值,"data_table.j_cost",true,true,false,"",""),
                new CustomReportFields(1063, 0,"data_table.supplierid","款式供应商编码",120,EnumFieldSummany.仅分组值,"data_table.supplierid",true,true,false,"",""),
                new CustomReportFields(1064, 0,"data_table.style_states","是否启用",70,EnumFieldSummany.不含合计值,"data_table.style_states",false,true,false,"",""),
                new CustomReportFields(1065, 0,"data_table.st_supplier1","供应商1",70,EnumFieldSummany.不含合计值,"data_table.st_supplier1",false,true,false,"",""),
                new CustomReportFields(1066, 0,"data_table.st_supplier2","供应商2",70,EnumFieldSummany.不含合计值,"data_table.st_supplier2",false,true,false,"",""),
                new CustomReportFields(1067, 0,"data_table.st_supplier3","供应商3",70,EnumFieldSummany.不含合计值,"data_table.st_supplier3",false,true,false,"",""),
                new CustomReportFields(1068, 0,"data_table.st_supplier4","供应商4",70,EnumFieldSummany.不含合计值,"data_table.st_supplier4",false,true,false,"",""),
                new CustomReportFields(1069, 0,"data_table.st_sup_stycode","供应商款式编号",110,EnumFieldSummany.不含合计值,"data_table.st_sup_stycode",false,true,false,"",""),
                new CustomReportFields(1070, 0,"data_table.st_sup_styprice","供应商款式吊牌价",110,EnumFieldSummany.不含合计值,"data_table.st_sup_styprice",false,true,false,"",""),
                new CustomReportFields(1071, 0,"data_table.st_sup_stydis","供应商供货折扣",110,EnumFieldSummany.不含合计值,"data_table.st_sup_stydis",false,true,false,"",""),
                new CustomReportFields(1072, 0,"data_table.st_sup_stycard","供应商包装卡片",110,EnumFieldSummany.不含合计值,"data_table.st_sup_stycard",false,true,false,"",""),
                new CustomReportFields(1073, 0,"data_table.h_cost","计划成本",88,EnumFieldSummany.仅分组值,"data_table.h_cost",true,true,false,"",""),
            });

            // 特殊处理
            if (self.Params.UserType == EnumUserType.店铺)
            {
                // Applies only to store users. When the system parameter checked here is true, the
                // two supplier columns, name 1036 and code 1063, are replaced by the literal null
                // with an explanatory note. The supplier fields 1065–1072 are not changed by this
                // check.
                if (self.SystemParams.GetBoolean("P1002023"))
                {
                    field_array.SetCalcField(1036, "null", "系统参数【P1002023】店铺无权限查看供应商信息，显示为空");
                    field_array.SetCalcField(1063, "null", "系统参数【P1002023】店铺无权限查看供应商信息，显示为空");
                }
            }

            // byviewcost is read from the request object on every call, independently of the store
            // check above.
            DbObject param = self.GetDbObject;
            bool byviewcost = param.GetBoolean("byviewcost");
            // When cost viewing is not allowed, only style cost 1062 is replaced by null. Planned
            // cost 1073 and the price columns 1059–1061 remain visible.
            if (!byviewcost)
            {
                field_array.SetCalcField(1062, "null", "无成本价权限，显示为空");
            }

            // The two adjustments target different ids, so their order does not change the result.
            return field_array;
        }

        /// <summary>
        /// Fills the temporary table and returns a FROM clause without joins. That is enough
        /// because every column in GetFields uses only the data_table alias.
        /// </summary>
        public CloudDataEntity GetReportData()
        {
            CloudDataEntity result = new CloudDataEntity();

            // The DbReport helper is disposed when the block ends, after Insertdata_table has run.
            using (DbReport helper = self.GetDbReport())
            {
                DAPublicReportFields da_report = new DAPublicReportFields();
                DAStyleRetail da = new DAStyleRetail();

                // The table name is the GetTempTable prefix plus "DATA", and the returned clause
                // must use this same name.
                string tt_data_name = self.GetTempTable + "DATA";
                // The request parameters are passed unchanged to the data-access method that fills
                // the table.
                da.Insertdata_table(helper, tt_data_name, self.Params);

                // Only the FROM part is built here; no select list or grouping is added in this
                // method.
                result.Data = $@"FROM {tt_data_name} AS data_table ";

                // Value holds the column name styleid, the same column that field 1001 shows.
                result.Value = "styleid";
            }
            return result;
        }
        #endregion
    }
}
