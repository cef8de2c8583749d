/*
 * Builds fixed lists of report columns for a custom-report feature and returns each as a new
 * CustomReportFieldsArray of CustomReportFields entries. The lists cover style attributes and the
 * attributes of stores, settlement parties, and shipping and receiving depots. Every method builds
 * its list anew on each call, so changing a returned list does not affect later calls. Some
 * builders then blank chosen columns by calling SetCalcField with the text "null" on an entry id.
 * This depends on a cost-viewing flag, or on the user type together with system parameter
 * P1002023. GetReportData is the only method that touches the database: it runs the SQL text held
 * in the temp_sql value of self on the report connection and returns the rows as JSON.
 */
using Cloud.Public;
using Cloud.Public.DataAccess;
using Cloud.Public.Entity;
namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// Holds the column-list builders, most of them tagged with an ApiAttr description. It inherits
    /// BaseBusiness; self, used by GetReportData, is not declared in this class, so it comes from
    /// that base.
    /// </summary>
    [ApiAttr("自定义报表公共字段")]
    public class BLPublicReportFields : BaseBusiness
    {
        /// <summary>
        /// Returns 21 base_style columns with ids 1001–1021. When byviewcost is false, the
        /// actual-cost column 1020 and the planned-cost column 1021 are blanked, while the
        /// current-price and original-price columns 1018 and 1019 stay visible.
        /// </summary>
        [ApiAttr("款式属性公共字段")]
        public CustomReportFieldsArray GetStyleFields(bool byviewcost)
        {
            // The first constructor argument is the entry id that SetCalcField is called with
            // below, and the second is 2002 for every style entry. Entries 1001–1005 carry an
            // expression of the form MAX(base_style.X_order),base_style.X, entries 1006–1017
            // repeat the plain column, and price and cost entries 1018–1021 leave that argument
            // empty. Only 1017, the style description with width 150, has false as its first flag.
            Cloud.Public.Entity.CustomReportFieldsArray items = new CustomReportFieldsArray() 
            { 
                new CustomReportFields(1001, 2002, "base_style.brand_name", "款式品牌", 70, EnumFieldSummany.GROUP, "MAX(base_style.brand_name_order),base_style.brand_name", true, true, false, "", ""),
			    new CustomReportFields(1002, 2002, "base_style.st_year", "款式年份", 70, EnumFieldSummany.GROUP, "MAX(base_style.st_year_order),base_style.st_year", true, true, false, "", ""),
			    new CustomReportFields(1003, 2002, "base_style.st_month", "款式季节", 70, EnumFieldSummany.GROUP, "MAX(base_style.st_month_order),base_style.st_month", true, true, false, "", ""),
			    new CustomReportFields(1004, 2002, "base_style.st_dl", "款式大类", 70, EnumFieldSummany.GROUP, "MAX(base_style.st_dl_order),base_style.st_dl", true, true, false, "", ""),
			    new CustomReportFields(1005, 2002, "base_style.st_xl", "款式小类", 70, EnumFieldSummany.GROUP, "MAX(base_style.st_xl_order),base_style.st_xl", true, true, false, "", ""),
			    new CustomReportFields(1006, 2002, "base_style.st_cloth", "款式布种", 70, EnumFieldSummany.GROUP, "base_style.st_cloth", true, true, false, "", ""),
			    new CustomReportFields(1007, 2002, "base_style.st_xz", "款式科目", 70, EnumFieldSummany.GROUP, "base_style.st_xz", true, true, false, "", ""),
			    new CustomReportFields(1008, 2002, "base_style.st_type", "款式种类", 70, EnumFieldSummany.GROUP, "base_style.st_type", true, true, false, "", ""),
			    new CustomReportFields(1009, 2002, "base_style.st_sex", "款式性别", 70, EnumFieldSummany.GROUP, "base_style.st_sex", true, true, false, "", ""),
			    new CustomReportFields(1010, 2002, "base_style.st_pitch", "款式定位", 70, EnumFieldSummany.GROUP, "base_style.st_pitch", true, true, false, "", ""),
			    new CustomReportFields(1011, 2002, "base_style.st_patern", "款式风格", 70, EnumFieldSummany.GROUP, "base_style.st_patern", true, true, false, "", ""),
			    new CustomReportFields(1012, 2002, "base_style.st_bd", "款式波段", 70, EnumFieldSummany.GROUP, "base_style.st_bd", true, true, false, "", ""),
			    new CustomReportFields(1013, 2002, "base_style.st_selltype", "款式销售类型", 100, EnumFieldSummany.GROUP, "base_style.st_selltype", true, true, false, "", ""),
			    new CustomReportFields(1014, 2002, "base_style.st_form", "打板师傅", 70, EnumFieldSummany.GROUP, "base_style.st_form", true, true, false, "", ""),
			    new CustomReportFields(1015, 2002, "base_style.st_stylist", "设计师", 70, EnumFieldSummany.GROUP, "base_style.st_stylist", true, true, false, "", ""),
			    new CustomReportFields(1016, 2002, "base_style.st_price", "价格带", 70, EnumFieldSummany.GROUP, "base_style.st_price", true, true, false, "", ""),
			    new CustomReportFields(1017, 2002, "base_style.style_comment", "款式描述", 150, EnumFieldSummany.GROUP, "base_style.style_comment", false, true, false, "", ""),
			    new CustomReportFields(1018, 2002, "base_style.x_price", "款式现价", 70, EnumFieldSummany.GROUP, "", true, true, false, "", ""),
			    new CustomReportFields(1019, 2002, "base_style.j_price", "款式原价", 70, EnumFieldSummany.GROUP, "", true, true, false, "", ""),
			    new CustomReportFields(1020, 2002, "base_style.j_cost", "款式实际成本价", 100, EnumFieldSummany.GROUP, "", true, true, false, "", ""),
			    new CustomReportFields(1021, 2002, "base_style.h_cost", "款式计划成本价", 100, EnumFieldSummany.GROUP, "", true, true, false, "", "")
            };
            // Masking runs only after the whole list exists, because SetCalcField targets entries
            // that must already be in items. When byviewcost is true, all four price and cost
            // columns return as built.
            if (byviewcost == false)
            {
                // 1020 and 1021 must match the constructor ids of the actual-cost and planned-cost
                // entries above. Renumbering either entry without updating these calls would point
                // the mask at the wrong column or at none. The calc text is the string "null", not
                // a C# null. The note reads "no cost-price permission, shown as empty".
                items.SetCalcField(1020, "null", "无成本价权限，显示为空");
                items.SetCalcField(1021, "null", "无成本价权限，显示为空");
            }
            // The same instance that SetCalcField changed is returned, so the masking is visible
            // to the caller.
            return items;
        }
        /// <summary>
        /// Returns seven base_merc_one columns: three settlement-party identity columns (ids
        /// 2002–2004) and four store region columns (2008–2011). Ids 2001 and 2005–2007 are unused
        /// here, and every entry shares the second value 3002. Nothing is masked, so the method
        /// takes no parameters.
        /// </summary>
        [ApiAttr("（收货）店铺属性公共字段")]
        public CustomReportFieldsArray GetDepotFields()
        {
            Cloud.Public.Entity.CustomReportFieldsArray items = new CustomReportFieldsArray();
            // items starts empty, so exactly the entries given to AddRange make up the result.
            items.AddRange(new CustomReportFieldsArray(){
                new CustomReportFields(2002, 3002, "base_merc_one.onemer_merchantid", "结算方编号",99, EnumFieldSummany.GROUP, "base_merc_one.onemer_merchantid", true, true, false,"",""),
                new CustomReportFields(2003, 3002, "base_merc_one.onemer_merchant_s_name", "结算方名称",99, EnumFieldSummany.GROUP, "base_merc_one.onemer_merchant_s_name", true, true, false,"",""),
                new CustomReportFields(2004, 3002, "base_merc_one.onemer_merchant_helpid", "结算方助记码",99, EnumFieldSummany.GROUP, "base_merc_one.onemer_merchant_helpid", true, true, false,"",""),
			    new CustomReportFields(2008, 3002, "base_merc_one.depot_st_area", "店铺地区",60, EnumFieldSummany.GROUP, "base_merc_one.depot_st_area", true, true, false,"",""),
                new CustomReportFields(2009, 3002, "base_merc_one.depot_st_province", "店铺省份",60, EnumFieldSummany.GROUP, "base_merc_one.depot_st_province", true, true, false,"",""),
                new CustomReportFields(2010, 3002, "base_merc_one.depot_st_city", "店铺城市",60, EnumFieldSummany.GROUP, "base_merc_one.depot_st_city", true, true, false,"",""),
                new CustomReportFields(2011, 3002, "base_merc_one.depot_st_district", "店铺区域",60, EnumFieldSummany.GROUP, "base_merc_one.depot_st_district", true, true, false,"","")
            });
            return items;
        }

        /// <summary>
        /// Adds four first-level settlement-party region columns from base_merc_one, with ids
        /// 9001–9004, second value 3002 and width 90. These ids differ from the 2002–2011 used by
        /// GetDepotFields. Unlike most builders here, it carries no ApiAttr.
        /// </summary>
        public CustomReportFieldsArray GetDepotFields2()
        {
            Cloud.Public.Entity.CustomReportFieldsArray items = new CustomReportFieldsArray();
            items.AddRange(new CustomReportFieldsArray(){
			    new CustomReportFields(9001, 3002, "base_merc_one.onemer_merchant_st_area", "一级结算方地区",90, EnumFieldSummany.GROUP, "base_merc_one.onemer_merchant_st_area", true, true, false,"",""),
                new CustomReportFields(9002, 3002, "base_merc_one.onemer_merchant_st_province", "一级结算方省份",90, EnumFieldSummany.GROUP, "base_merc_one.onemer_merchant_st_province", true, true, false,"",""),
                new CustomReportFields(9003, 3002, "base_merc_one.onemer_merchant_st_city", "一级结算方城市",90, EnumFieldSummany.GROUP, "base_merc_one.onemer_merchant_st_city", true, true, false,"",""),
                new CustomReportFields(9004, 3002, "base_merc_one.onemer_merchant_st_district", "一级结算方区域",90, EnumFieldSummany.GROUP, "base_merc_one.onemer_merchant_st_district", true, true, false,"","")
            });
            return items;
        }
        
        /// <summary>
        /// Returns 21 more base_style columns with ids 9300–9320, covering material, label, fit,
        /// collar, lengths, ordering season and type, colour, buyer, origin and supplier. When
        /// userType is S and system parameter P1002023 reads true, the supplier id and name columns
        /// 9319 and 9320 are blanked. Any other combination returns every column as built.
        /// </summary>
        public CustomReportFieldsArray GetStyleFields2(EnumUserType userType, DbObject systemParams)
        {
            // Every entry repeats its plain column as the expression and has true as its first
            // flag. Widths are 70 except for the style label (150) and the date, colour-system,
            // target-category and supplier columns (100).
            Cloud.Public.Entity.CustomReportFieldsArray items = new CustomReportFieldsArray() 
            { 
                new CustomReportFields(9300, 2002, "base_style.st_material", "面料", 70, EnumFieldSummany.GROUP, "base_style.st_material", true, true, false, "", ""),
			    new CustomReportFields(9301, 2002, "base_style.style_style_label", "款式说明", 150, EnumFieldSummany.GROUP, "base_style.style_style_label", true, true, false, "", ""),
			    new CustomReportFields(9302, 2002, "base_style.style_st_template", "版型", 70, EnumFieldSummany.GROUP, "base_style.style_st_template", true, true, false, "", ""),
			    new CustomReportFields(9303, 2002, "base_style.style_st_element", "领型", 70, EnumFieldSummany.GROUP, "base_style.style_st_element", true, true, false, "", ""),
			    new CustomReportFields(9304, 2002, "base_style.style_st_colour", "元素", 70, EnumFieldSummany.GROUP, "base_style.style_st_colour", true, true, false, "", ""),
			    new CustomReportFields(9305, 2002, "base_style.style_st_clothlen", "衣长", 70, EnumFieldSummany.GROUP, "base_style.style_st_clothlen", true, true, false, "", ""),
			    new CustomReportFields(9306, 2002, "base_style.style_st_outside", "袖长", 70, EnumFieldSummany.GROUP, "base_style.style_st_outside", true, true, false, "", ""),
			    new CustomReportFields(9307, 2002, "base_style.style_st_thickness", "厚度", 70, EnumFieldSummany.GROUP, "base_style.style_st_thickness", true, true, false, "", ""),
			    new CustomReportFields(9308, 2002, "base_style.style_st_dh_month", "订货季度", 70, EnumFieldSummany.GROUP, "base_style.style_st_dh_month", true, true, false, "", ""),
			    new CustomReportFields(9309, 2002, "base_style.style_st_dh_type", "订货类型", 70, EnumFieldSummany.GROUP, "base_style.style_st_dh_type", true, true, false, "", ""),
			    new CustomReportFields(9310, 2002, "base_style.style_st_dh_date", "款式上货日期", 100, EnumFieldSummany.GROUP, "base_style.style_st_dh_date", true, true, false, "", ""),
			    new CustomReportFields(9311, 2002, "base_style.style_st_attribute", "款式属性", 70, EnumFieldSummany.GROUP, "base_style.style_st_attribute", true, true, false, "", ""),
			    new CustomReportFields(9312, 2002, "base_style.style_st_color_system", "款式色系", 100, EnumFieldSummany.GROUP, "base_style.style_st_color_system", true, true, false, "", ""),
			    new CustomReportFields(9313, 2002, "base_style.style_st_color_block", "款式色块", 70, EnumFieldSummany.GROUP, "base_style.style_st_color_block", true, true, false, "", ""),
			    new CustomReportFields(9314, 2002, "base_style.style_st_buyer", "买手", 70, EnumFieldSummany.GROUP, "base_style.style_st_buyer", true, true, false, "", ""),
			    new CustomReportFields(9315, 2002, "base_style.style_st_ages", "年龄段", 70, EnumFieldSummany.GROUP, "base_style.style_st_ages", true, true, false, "", ""),
			    new CustomReportFields(9316, 2002, "base_style.style_st_mbtype", "款式目标类别", 100, EnumFieldSummany.GROUP, "base_style.style_st_mbtype", true, true, false, "", ""),
			    new CustomReportFields(9317, 2002, "base_style.style_st_sell_label", "卖点说明", 70, EnumFieldSummany.GROUP, "base_style.style_st_sell_label", true, true, false, "", ""),
			    new CustomReportFields(9318, 2002, "base_style.style_st_produces", "产地", 70, EnumFieldSummany.GROUP, "base_style.style_st_produces", true, true, false, "", ""),
			    new CustomReportFields(9319, 2002, "base_style.supplierid", "款式供应商编号", 100, EnumFieldSummany.GROUP, "base_style.supplierid", true, true, false, "", ""),
			    new CustomReportFields(9320, 2002, "base_style.supplier_s_name", "款式供应商名称", 100, EnumFieldSummany.GROUP, "base_style.supplier_s_name", true, true, false, "", "")

            };
            // The user type is tested before the parameter is read, so systemParams is used only
            // for S. For other user types a null systemParams causes no error in this method.
            if (userType == EnumUserType.S)
            {
                // A parameter that reads false leaves the supplier columns visible even for S.
                if (systemParams.GetBoolean("P1002023") == true)
                {
                    // 9319 and 9320 must stay the ids of the supplier id and supplier name
                    // entries. The note gives parameter P1002023 as the reason the value shows
                    // empty.
                    items.SetCalcField(9319, "null", "系统参数【P1002023】店铺无权限查看供应商信息，显示为空");
                    items.SetCalcField(9320, "null", "系统参数【P1002023】店铺无权限查看供应商信息，显示为空");
                }
            }
     
            return items;
        }


        /// <summary>
        /// Builds one list that covers the columns of GetStyleFields and GetStyleFields2, reading
        /// every style column from data_table instead of base_style, and applies both of their
        /// masking rules. Ids run 1001–1042. Here 1018–1021 mean material, label, template and
        /// collar, not the prices and costs they mean in GetStyleFields. Cost columns move to 1041
        /// and 1042, and supplier columns to 1037 and 1038.
        /// </summary>
        [ApiAttr("款式属性公共字段(自定义)")]
        public CustomReportFieldsArray GetNewStyleFields(bool byviewcost, EnumUserType userType, DbObject systemParams)
        {
            // Unlike GetStyleFields, brand, year, season and categories use the plain data_table
            // column as their expression, with no MAX(..._order) part. Price and cost entries
            // 1039–1042 again leave it empty, and only the description 1017 has false as its first
            // flag. Some column names differ from the base_style ones: comment replaces
            // style_comment, and supplier_name replaces supplier_s_name.
            Cloud.Public.Entity.CustomReportFieldsArray items = new CustomReportFieldsArray() 
            { 
			    new CustomReportFields(1001, 2002, "data_table.brand_name", "款式品牌", 70, EnumFieldSummany.GROUP, "data_table.brand_name", true, true, false, "", ""),
			    new CustomReportFields(1002, 2002, "data_table.st_year", "款式年份", 70, EnumFieldSummany.GROUP, "data_table.st_year", true, true, false, "", ""),
			    new CustomReportFields(1003, 2002, "data_table.st_month", "款式季节", 70, EnumFieldSummany.GROUP, "data_table.st_month", true, true, false, "", ""),
			    new CustomReportFields(1004, 2002, "data_table.st_dl", "款式大类", 70, EnumFieldSummany.GROUP, "data_table.st_dl", true, true, false, "", ""),
			    new CustomReportFields(1005, 2002, "data_table.st_xl", "款式小类", 70, EnumFieldSummany.GROUP, "data_table.st_xl", true, true, false, "", ""),
			    new CustomReportFields(1006, 2002, "data_table.st_cloth", "款式布种", 70, EnumFieldSummany.GROUP, "data_table.st_cloth", true, true, false, "", ""),
			    new CustomReportFields(1007, 2002, "data_table.st_xz", "款式科目", 70, EnumFieldSummany.GROUP, "data_table.st_xz", true, true, false, "", ""),
			    new CustomReportFields(1008, 2002, "data_table.st_type", "款式种类", 70, EnumFieldSummany.GROUP, "data_table.st_type", true, true, false, "", ""),
			    new CustomReportFields(1009, 2002, "data_table.st_sex", "款式性别", 70, EnumFieldSummany.GROUP, "data_table.st_sex", true, true, false, "", ""),
			    new CustomReportFields(1010, 2002, "data_table.st_pitch", "款式定位", 70, EnumFieldSummany.GROUP, "data_table.st_pitch", true, true, false, "", ""),
			    new CustomReportFields(1011, 2002, "data_table.st_patern", "款式风格", 70, EnumFieldSummany.GROUP, "data_table.st_patern", true, true, false, "", ""),
			    new CustomReportFields(1012, 2002, "data_table.st_bd", "款式波段", 70, EnumFieldSummany.GROUP, "data_table.st_bd", true, true, false, "", ""),
			    new CustomReportFields(1013, 2002, "data_table.st_selltype", "款式销售类型", 100, EnumFieldSummany.GROUP, "data_table.st_selltype", true, true, false, "", ""),
			    new CustomReportFields(1014, 2002, "data_table.st_form", "打板师傅", 70, EnumFieldSummany.GROUP, "data_table.st_form", true, true, false, "", ""),
			    new CustomReportFields(1015, 2002, "data_table.st_stylist", "设计师", 70, EnumFieldSummany.GROUP, "data_table.st_stylist", true, true, false, "", ""),
			    new CustomReportFields(1016, 2002, "data_table.st_price", "价格带", 70, EnumFieldSummany.GROUP, "data_table.st_price", true, true, false, "", ""),
			    new CustomReportFields(1017, 2002, "data_table.comment", "款式描述", 150, EnumFieldSummany.GROUP, "data_table.comment", false, true, false, "", ""),
                new CustomReportFields(1018, 2002, "data_table.st_material", "面料", 70, EnumFieldSummany.GROUP, "data_table.st_material", true, true, false, "", ""),
			    new CustomReportFields(1019, 2002, "data_table.style_label", "款式说明", 150, EnumFieldSummany.GROUP, "data_table.style_label", true, true, false, "", ""),
			    new CustomReportFields(1020, 2002, "data_table.st_template", "版型", 70, EnumFieldSummany.GROUP, "data_table.st_template", true, true, false, "", ""),
			    new CustomReportFields(1021, 2002, "data_table.st_element", "领型", 70, EnumFieldSummany.GROUP, "data_table.st_element", true, true, false, "", ""),
			    new CustomReportFields(1022, 2002, "data_table.st_colour", "元素", 70, EnumFieldSummany.GROUP, "data_table.st_colour", true, true, false, "", ""),
			    new CustomReportFields(1023, 2002, "data_table.st_clothlen", "衣长", 70, EnumFieldSummany.GROUP, "data_table.st_clothlen", true, true, false, "", ""),
			    new CustomReportFields(1024, 2002, "data_table.st_outside", "袖长", 70, EnumFieldSummany.GROUP, "data_table.st_outside", true, true, false, "", ""),
			    new CustomReportFields(1025, 2002, "data_table.st_thickness", "厚度", 70, EnumFieldSummany.GROUP, "data_table.st_thickness", true, true, false, "", ""),
			    new CustomReportFields(1026, 2002, "data_table.st_dh_month", "订货季度", 70, EnumFieldSummany.GROUP, "data_table.st_dh_month", true, true, false, "", ""),
			    new CustomReportFields(1027, 2002, "data_table.st_dh_type", "订货类型", 70, EnumFieldSummany.GROUP, "data_table.st_dh_type", true, true, false, "", ""),
			    new CustomReportFields(1028, 2002, "data_table.st_dh_date", "款式上货日期", 100, EnumFieldSummany.GROUP, "data_table.st_dh_date", true, true, false, "", ""),
			    new CustomReportFields(1029, 2002, "data_table.st_attribute", "款式属性", 70, EnumFieldSummany.GROUP, "data_table.st_attribute", true, true, false, "", ""),
			    new CustomReportFields(1030, 2002, "data_table.st_color_system", "款式色系", 100, EnumFieldSummany.GROUP, "data_table.st_color_system", true, true, false, "", ""),
			    new CustomReportFields(1031, 2002, "data_table.st_color_block", "款式色块", 70, EnumFieldSummany.GROUP, "data_table.st_color_block", true, true, false, "", ""),
			    new CustomReportFields(1032, 2002, "data_table.st_buyer", "买手", 70, EnumFieldSummany.GROUP, "data_table.st_buyer", true, true, false, "", ""),
			    new CustomReportFields(1033, 2002, "data_table.st_ages", "年龄段", 70, EnumFieldSummany.GROUP, "data_table.st_ages", true, true, false, "", ""),
			    new CustomReportFields(1034, 2002, "data_table.st_mbtype", "款式目标类别", 100, EnumFieldSummany.GROUP, "data_table.st_mbtype", true, true, false, "", ""),
			    new CustomReportFields(1035, 2002, "data_table.st_sell_label", "卖点说明", 70, EnumFieldSummany.GROUP, "data_table.st_sell_label", true, true, false, "", ""),
			    new CustomReportFields(1036, 2002, "data_table.st_produces", "产地", 70, EnumFieldSummany.GROUP, "data_table.st_produces", true, true, false, "", ""),
			    new CustomReportFields(1037, 2002, "data_table.supplierid", "款式供应商编号", 100, EnumFieldSummany.GROUP, "data_table.supplierid", true, true, false, "", ""),
			    new CustomReportFields(1038, 2002, "data_table.supplier_name", "款式供应商名称", 100, EnumFieldSummany.GROUP, "data_table.supplier_name", true, true, false, "", ""),
			
			    new CustomReportFields(1039, 2002, "data_table.x_price", "款式现价", 70, EnumFieldSummany.GROUP, "", true, true, false, "", ""),
			    new CustomReportFields(1040, 2002, "data_table.j_price", "款式原价", 70, EnumFieldSummany.GROUP, "", true, true, false, "", ""),
			    new CustomReportFields(1041, 2002, "data_table.j_cost", "款式实际成本价", 100, EnumFieldSummany.GROUP, "", true, true, false, "", ""),
			    new CustomReportFields(1042, 2002, "data_table.h_cost", "款式计划成本价", 100, EnumFieldSummany.GROUP, "", true, true, false, "", "")
            };
            // Example: byviewcost false, userType S and P1002023 true mask four entries (1041,
            // 1042, 1037 and 1038). With byviewcost true and a user type other than S, nothing is
            // masked and all 42 columns return as built. The two checks target different ids and
            // are independent of each other.
            if (byviewcost == false)
            {
                // These ids follow this method's own numbering. Reusing 1020 and 1021 from
                // GetStyleFields here would blank the template and collar columns instead of the
                // costs.
                items.SetCalcField(1041, "null", "无成本价权限，显示为空");
                items.SetCalcField(1042, "null", "无成本价权限，显示为空");
            }

            // Same order as GetStyleFields2: user type first, then the parameter, so systemParams
            // is read only for S.
            if (userType == EnumUserType.S)
            {
                if (systemParams.GetBoolean("P1002023") == true)
                {
                    // 1037 and 1038 are the supplier id and supplier name entries in this list's
                    // numbering.
                    items.SetCalcField(1037, "null", "系统参数【P1002023】店铺无权限查看供应商信息，显示为空");
                    items.SetCalcField(1038, "null", "系统参数【P1002023】店铺无权限查看供应商信息，显示为空");
                }
            }
            return items;
        }

        /// <summary>
        /// Returns the shipping-side list. It holds ten base_setdpt store columns with second value
        /// 3003 (ids 2001–2005 and 2007–2011; 2006 unused), then ten base_setmer_one
        /// settlement-party columns with second value 3005 (ids 2012–2021). Nothing is masked.
        /// These ids do not overlap the receiving-side ids 2022–2041 in GetNewGetDepotFields, and
        /// the two lists mirror each other column for column.
        /// </summary>
        [ApiAttr("发货地仓店属性公共字段(自定义)")]
        public CustomReportFieldsArray GetNewSetDepotFields()
        {
            Cloud.Public.Entity.CustomReportFieldsArray items = new CustomReportFieldsArray();
            // Widths are 60 for store region columns and 99 for identity columns. First-level
            // region columns get 90, classification, area and commissioner columns get 100, and
            // the supervisor-area column gets 120. The receiving-side list uses the same widths.
            items.AddRange(new CustomReportFieldsArray(){
                new CustomReportFields(2001, 3003, "base_setdpt.helpid", "发货店铺助记码",99, EnumFieldSummany.GROUP, "base_setdpt.helpid", true, true, false,"",""),
                new CustomReportFields(2002, 3003, "base_setdpt.st_area", "发货店铺地区",60, EnumFieldSummany.GROUP, "base_setdpt.st_area", true, true, false,"",""),
                new CustomReportFields(2003, 3003, "base_setdpt.st_province", "发货店铺省份",60, EnumFieldSummany.GROUP, "base_setdpt.st_province", true, true, false,"",""),
                new CustomReportFields(2004, 3003, "base_setdpt.st_city", "发货店铺城市",60, EnumFieldSummany.GROUP, "base_setdpt.st_city", true, true, false,"",""),
                new CustomReportFields(2005, 3003, "base_setdpt.st_district", "发货店铺区域",60, EnumFieldSummany.GROUP, "base_setdpt.st_district", true, true, false,"",""),
                new CustomReportFields(2007, 3003, "base_setdpt.st_level", "发货店铺等级",100, EnumFieldSummany.GROUP, "base_setdpt.st_level", true, true, false,"",""),
                new CustomReportFields(2008, 3003, "base_setdpt.st_depotclassify", "发货店铺分级",100, EnumFieldSummany.GROUP, "base_setdpt.st_depotclassify", true, true, false,"",""),
                new CustomReportFields(2009, 3003, "base_setdpt.st_depotarea", "发货店铺分区",100, EnumFieldSummany.GROUP, "base_setdpt.st_depotarea", true, true, false,"",""),
                new CustomReportFields(2010, 3003, "base_setdpt.st_commissioner", "发货店铺专员分区",100, EnumFieldSummany.GROUP, "base_setdpt.st_commissioner", true, true, false,"",""),
                new CustomReportFields(2011, 3003, "base_setdpt.st_sup_area", "发货店铺督导分区",120, EnumFieldSummany.GROUP, "base_setdpt.st_sup_area", true, true, false,"",""),
                new CustomReportFields(2012, 3005, "base_setmer_one.merchantid", "发货结算方编号",99, EnumFieldSummany.GROUP, "base_setmer_one.merchantid", true, true, false,"",""),
                new CustomReportFields(2013, 3005, "base_setmer_one.s_name", "发货结算方名称",99, EnumFieldSummany.GROUP, "base_setmer_one.s_name", true, true, false,"",""),
                new CustomReportFields(2014, 3005, "base_setmer_one.helpid", "发货结算方助记码",99, EnumFieldSummany.GROUP, "base_setmer_one.helpid", true, true, false,"",""),
                new CustomReportFields(2015, 3005, "base_setmer_one.st_area", "一级发货结算方地区",90, EnumFieldSummany.GROUP, "base_setmer_one.st_area", true, true, false,"",""),
                new CustomReportFields(2016, 3005, "base_setmer_one.st_province", "一级发货结算方省份",90, EnumFieldSummany.GROUP, "base_setmer_one.st_province", true, true, false,"",""),
                new CustomReportFields(2017, 3005, "base_setmer_one.st_city", "一级发货结算方城市",90, EnumFieldSummany.GROUP, "base_setmer_one.st_city", true, true, false,"",""),
                new CustomReportFields(2018, 3005, "base_setmer_one.st_district", "一级发货结算方区域",90, EnumFieldSummany.GROUP, "base_setmer_one.st_district", true, true, false,"",""),
                new CustomReportFields(2019, 3005, "base_setmer_one.st_mchclassfy", "发货结算方分级",100, EnumFieldSummany.GROUP, "base_setmer_one.st_mchclassfy", true, true, false,"",""),
                new CustomReportFields(2020, 3005, "base_setmer_one.st_mcharea", "发货结算方分区",100, EnumFieldSummany.GROUP, "base_setmer_one.st_mcharea", true, true, false,"",""),
                new CustomReportFields(2021, 3005, "base_setmer_one.st_mchcommissioner", "发货结算方专员",100, EnumFieldSummany.GROUP, "base_setmer_one.st_mchcommissioner", true, true, false,"","")

            });
            return items;
        }

        /// <summary>
        /// Builds the receiving-side counterpart of GetNewSetDepotFields, with the same twenty
        /// columns read from base_getdpt (second value 3004, ids 2022–2031) and base_getmer_one
        /// (3006, ids 2032–2041). Ids here run without gaps. Changing a column in either list
        /// breaks the column-for-column mirror unless the other list gets the same change.
        /// </summary>
        [ApiAttr("收货地仓店属性公共字段(自定义)")]
        public CustomReportFieldsArray GetNewGetDepotFields()
        {
            Cloud.Public.Entity.CustomReportFieldsArray items = new CustomReportFieldsArray();
            items.AddRange(new CustomReportFieldsArray(){
                new CustomReportFields(2022, 3004, "base_getdpt.helpid", "收货店铺助记码",99, EnumFieldSummany.GROUP, "base_getdpt.helpid", true, true, false,"",""),
                new CustomReportFields(2023, 3004, "base_getdpt.st_area", "收货店铺地区",60, EnumFieldSummany.GROUP, "base_getdpt.st_area", true, true, false,"",""),
                new CustomReportFields(2024, 3004, "base_getdpt.st_province", "收货店铺省份",60, EnumFieldSummany.GROUP, "base_getdpt.st_province", true, true, false,"",""),
                new CustomReportFields(2025, 3004, "base_getdpt.st_city", "收货店铺城市",60, EnumFieldSummany.GROUP, "base_getdpt.st_city", true, true, false,"",""),
                new CustomReportFields(2026, 3004, "base_getdpt.st_district", "收货店铺区域",60, EnumFieldSummany.GROUP, "base_getdpt.st_district", true, true, false,"",""),
                new CustomReportFields(2027, 3004, "base_getdpt.st_level", "收货店铺等级",100, EnumFieldSummany.GROUP, "base_getdpt.st_level", true, true, false,"",""),
                new CustomReportFields(2028, 3004, "base_getdpt.st_depotclassify", "收货店铺分级",100, EnumFieldSummany.GROUP, "base_getdpt.st_depotclassify", true, true, false,"",""),
                new CustomReportFields(2029, 3004, "base_getdpt.st_depotarea", "收货店铺分区",100, EnumFieldSummany.GROUP, "base_getdpt.st_depotarea", true, true, false,"",""),
                new CustomReportFields(2030, 3004, "base_getdpt.st_commissioner", "收货店铺专员分区",100, EnumFieldSummany.GROUP, "base_getdpt.st_commissioner", true, true, false,"",""),
                new CustomReportFields(2031, 3004, "base_getdpt.st_sup_area", "收货店铺督导分区",120, EnumFieldSummany.GROUP, "base_getdpt.st_sup_area", true, true, false,"",""),
                new CustomReportFields(2032, 3006, "base_getmer_one.merchantid", "收货结算方编号",99, EnumFieldSummany.GROUP, "base_getmer_one.merchantid", true, true, false,"",""),
                new CustomReportFields(2033, 3006, "base_getmer_one.s_name", "收货结算方名称",99, EnumFieldSummany.GROUP, "base_getmer_one.s_name", true, true, false,"",""),
                new CustomReportFields(2034, 3006, "base_getmer_one.helpid", "收货结算方助记码",99, EnumFieldSummany.GROUP, "base_getmer_one.helpid", true, true, false,"",""),
                new CustomReportFields(2035, 3006, "base_getmer_one.st_area", "一级收货结算方地区",90, EnumFieldSummany.GROUP, "base_getmer_one.st_area", true, true, false,"",""),
                new CustomReportFields(2036, 3006, "base_getmer_one.st_province", "一级收货结算方省份",90, EnumFieldSummany.GROUP, "base_getmer_one.st_province", true, true, false,"",""),
                new CustomReportFields(2037, 3006, "base_getmer_one.st_city", "一级收货结算方城市",90, EnumFieldSummany.GROUP, "base_getmer_one.st_city", true, true, false,"",""),
                new CustomReportFields(2038, 3006, "base_getmer_one.st_district", "一级收货结算方区域",90, EnumFieldSummany.GROUP, "base_getmer_one.st_district", true, true, false,"",""),
                new CustomReportFields(2039, 3006, "base_getmer_one.st_mchclassfy", "收货结算方分级",100, EnumFieldSummany.GROUP, "base_getmer_one.st_mchclassfy", true, true, false,"",""),
                new CustomReportFields(2040, 3006, "base_getmer_one.st_mcharea", "收货结算方分区",100, EnumFieldSummany.GROUP, "base_getmer_one.st_mcharea", true, true, false,"",""),
                new CustomReportFields(2041, 3006, "base_getmer_one.st_mchcommissioner", "收货结算方专员",100, EnumFieldSummany.GROUP, "base_getmer_one.st_mchcommissioner", true, true, false,"","")

            });
            return items;
        }

        /// <summary>
        /// Returns eleven columns for a single depot and its first-level settlement party. Four
        /// base_depot region columns have second value 3001 (ids 2004–2007), and seven base_mer_one
        /// columns have 3002 (ids 2008–2014). These ids reuse numbers that GetDepotFields and
        /// GetNewSetDepotFields give to other columns, so an id has meaning only together with the
        /// list it came from.
        /// </summary>
        [ApiAttr("仓店属性公共字段(自定义)")]
        public CustomReportFieldsArray GetNewDepotFields()
        {
            Cloud.Public.Entity.CustomReportFieldsArray items = new CustomReportFieldsArray();
            items.AddRange(new CustomReportFieldsArray(){
                new CustomReportFields(2004, 3001, "base_depot.st_area", "店铺地区",60, EnumFieldSummany.GROUP, "base_depot.st_area", true, true, false,"",""),
                new CustomReportFields(2005, 3001, "base_depot.st_province", "店铺省份",60, EnumFieldSummany.GROUP, "base_depot.st_province", true, true, false,"",""),
                new CustomReportFields(2006, 3001, "base_depot.st_city", "店铺城市",60, EnumFieldSummany.GROUP, "base_depot.st_city", true, true, false,"",""),
                new CustomReportFields(2007, 3001, "base_depot.st_district", "店铺区域",60, EnumFieldSummany.GROUP, "base_depot.st_district", true, true, false,"",""),
                new CustomReportFields(2008, 3002, "base_mer_one.merchantid", "结算方编号",99, EnumFieldSummany.GROUP, "base_mer_one.merchantid", true, true, false,"",""),
                new CustomReportFields(2009, 3002, "base_mer_one.s_name", "结算方名称",99, EnumFieldSummany.GROUP, "base_mer_one.s_name", true, true, false,"",""),
                new CustomReportFields(2010, 3002, "base_mer_one.helpid", "结算方助记码",99, EnumFieldSummany.GROUP, "base_mer_one.helpid", true, true, false,"",""),
                new CustomReportFields(2011, 3002, "base_mer_one.st_area", "一级结算方地区",90, EnumFieldSummany.GROUP, "base_mer_one.st_area", true, true, false,"",""),
                new CustomReportFields(2012, 3002, "base_mer_one.st_province", "一级结算方省份",90, EnumFieldSummany.GROUP, "base_mer_one.st_province", true, true, false,"",""),
                new CustomReportFields(2013, 3002, "base_mer_one.st_city", "一级结算方城市",90, EnumFieldSummany.GROUP, "base_mer_one.st_city", true, true, false,"",""),
                new CustomReportFields(2014, 3002, "base_mer_one.st_district", "一级结算方区域",90, EnumFieldSummany.GROUP, "base_mer_one.st_district", true, true, false,"","")
            });
            return items;
        }

        /// <summary>
        /// Runs the SQL text held in the temp_sql value through DAPublicReportFields.QueryData on
        /// the report connection and returns the rows as JSON in CloudDataEntity.Data. The method
        /// takes no parameters, because both the connection and the SQL come from self.
        /// </summary>
        [ApiAttr("report.define.report.data.get", "查询报表临时表数据")]
        public CloudDataEntity GetReportData()
        {
            // Only Data is assigned on this result.
            var result = new CloudDataEntity();
            // The connection from self.GetDbReport is disposed when the using block ends. Both the
            // query and the JSON conversion run inside the block, while the connection is still
            // open.
            using (var report = self.GetDbReport())
            {
                // The SQL text goes to QueryData exactly as read, with nothing added or checked in
                // this method.
                var sql = self.Get("temp_sql").Value;
                // A new data-access object is made on every call, and the open report connection
                // is passed to it as the first argument of QueryData.
                var access = new DAPublicReportFields();
                // Data receives JSON text, not the query's result object, so callers must parse
                // it. If the query or the conversion throws, the exception leaves the using block,
                // the connection is disposed, and no result is returned.
                result.Data = JsonHelper.ModelToJson(access.QueryData(report, sql));
            }
            return result;
        }
    }
}
