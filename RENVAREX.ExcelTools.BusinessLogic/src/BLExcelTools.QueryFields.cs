/*
 * Builds the list of result-grid column definitions for the Excel import screens, chosen by the
 * calling menu id. GetQueryFields reads system_menu_id and then runs a long chain of independent
 * if blocks. The block whose id matches appends a fixed CustomReportFields array to one shared
 * collection. Some blocks first branch on the string parameter field_iscover. No two blocks test
 * the same id, so at most one array is appended per call. The collection is serialized to JSON
 * once, after all tests, and placed in the Data of a new CloudDataEntity.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data.SqlClient;

using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ExcelTools.BusinessLogic
{
    [ApiAttr("单据导入-Excel导入-业务")]
    public partial class BLExcelTools : BaseBusiness
    {
        /// <summary>
        /// Exposed through ApiAttr with the key business.exceltools.onedimen.fields.get; its
        /// description reads as the query-field setup for the grid after an Excel import. The
        /// method takes no arguments. Both inputs, the menu id and field_iscover, are read through
        /// self. It returns a CloudDataEntity whose Data holds the serialized column list and
        /// changes no other state visible here. An id that matches no block does not raise an error
        /// in this method. It gives the serialized form of an empty CustomReportFieldsArray, and
        /// the caller has to tell that apart from a real column set.
        /// </summary>
        [ApiAttr("business.exceltools.onedimen.fields.get", "Excel导入数据后表格查询字段配置")]
        public CloudDataEntity GetQueryFields()
        {
            // The menu id picks the column set. It arrives through self.Get and is converted with
            // ToInt32. The largest ids tested below, such as 110101504, are under the Int32
            // maximum of 2,147,483,647, so they survive the conversion. Every later branch
            // compares against this one local, so the id is read once per call. field_iscover, by
            // contrast, is read again each time a block tests it.
            int menuid = self.Get("system_menu_id").ToInt32();

            // Only Data is assigned on this entity, and only at the very end. Every other property
            // keeps whatever the parameterless constructor gives it, for any menu id.
            CloudDataEntity resEntity = new CloudDataEntity();

            // Shared accumulator for all the menu blocks below. Blocks only append with AddRange
            // and nothing removes or reorders entries. At serialization time the collection
            // therefore holds exactly the array of the one block that matched, or nothing. Entries
            // are handed to AddRange in the order they are written in each array literal.
            CustomReportFieldsArray querFields = new CustomReportFieldsArray();

            // 供应商
            if (menuid == 1010001)
            {
                // Supplier columns. The first argument runs 1001 to 1017 in step with the list
                // position, every entry uses EnumFieldSummany.Last, and the seventh argument
                // repeats the field name. Most lists in this method start the same way: states
                // with 70 after the caption, then states_text with 120, then domain columns with
                // 85. This block does not look at field_iscover, so the seventeen columns come
                // back whatever that parameter holds.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Last, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.Last, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "supplierid",                "供应商编码",    85,  EnumFieldSummany.Last, "supplierid", true, true, false,"",""), 
                    new CustomReportFields (1004, 0, "s_name",                   "供应商名称",    85,  EnumFieldSummany.Last, "s_name", true, true, false,"",""), 
                    new CustomReportFields (1005, 0, "f_name",                   "公司全称",    85,  EnumFieldSummany.Last, "f_name", true, true, false,"",""), 
                    new CustomReportFields (1006, 0, "helpid",                   "助记码",    85,  EnumFieldSummany.Last, "helpid", true, true, false,"","") ,
                    new CustomReportFields(1007, 0, "st_area",                   "地区",    85,  EnumFieldSummany.Last, "st_area", true, true, false,"",""),
                    new CustomReportFields(1008, 0, "st_lx_name",                "联系人",    85,  EnumFieldSummany.Last, "st_lx_name", true, true, false,"",""),
                    new CustomReportFields(1009, 0, "st_add",                    "联系地址",    85,  EnumFieldSummany.Last, "st_add", true, true, false,"",""),
                    new CustomReportFields (1010, 0, "st_tel",                   "手机号码",    85,  EnumFieldSummany.Last, "st_tel", true, true, false,"",""), 
                    new CustomReportFields (1011, 0, "st_phone",                 "联系电话",    85,  EnumFieldSummany.Last, "st_phone", true, true, false,"",""), 
                    new CustomReportFields (1012, 0, "st_fax",                   "传真号码",    85,  EnumFieldSummany.Last, "st_fax", true, true, false,"",""), 
                    new CustomReportFields (1013, 0, "st_mail",                  "电子邮箱",    85,  EnumFieldSummany.Last, "st_mail", true, true, false,"",""), 
                    new CustomReportFields (1014, 0, "st_bank_name",             "开户银行",    85,  EnumFieldSummany.Last, "st_bank_name", true, true, false,"",""), 
                    new CustomReportFields (1015, 0, "st_bank_account",          "银行账号",    85,  EnumFieldSummany.Last, "st_bank_account", true, true, false,"","") ,
                    new CustomReportFields(1016, 0, "st_scale",                  "税点",    85,  EnumFieldSummany.Last, "st_scale", true, true, false,"",""),
                    new CustomReportFields(1017, 0, "comment",                   "描述",    85,  EnumFieldSummany.Last, "comment", true, true, false,"",""),


                });
            }
            //颜色
            if (menuid == 1010002)
            {
                // Colour columns: the two status columns, then colorid, colorname, comment and
                // showorder (captioned display order), six entries in all. Like the supplier list,
                // every entry uses Last and no field_iscover branch applies. The first argument
                // runs 1001 to 1006 in list order.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Last, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.Last, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "colorid",                "颜色编码",    85,  EnumFieldSummany.Last, "colorid", true, true, false,"",""), 
                    new CustomReportFields (1004, 0, "colorname",                   "颜色名称",    85,  EnumFieldSummany.Last, "colorname", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "comment",                   "描述",    85,  EnumFieldSummany.Last, "comment", true, true, false,"",""), 
                    new CustomReportFields (1006, 0, "showorder",                   "显示次序",    85,  EnumFieldSummany.Last, "showorder", true, true, false,"",""), 
                });
            }
            //尺码
            if (menuid == 1010003)
            {
                // Size columns, built the same way as the colour list, with sizeid and sizename in
                // place of colorid and colorname; six entries, all using Last. Each array is
                // written out in full, so a change to one of these two lists has to be repeated by
                // hand in the other to keep them alike.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Last, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.Last, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "sizeid",                "尺码编码",    85,  EnumFieldSummany.Last, "sizeid", true, true, false,"",""), 
                    new CustomReportFields (1004, 0, "sizename",                   "尺码名称",    85,  EnumFieldSummany.Last, "sizename", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "comment",                   "描述",    85,  EnumFieldSummany.Last, "comment", true, true, false,"",""), 
                    new CustomReportFields (1006, 0, "showorder",                   "显示次序",    85,  EnumFieldSummany.Last, "showorder", true, true, false,"",""), 
                });
            }
            //款式
            if (menuid == 1010006)
            {
                // Style imports have three column sets chosen by field_iscover. The value is
                // compared as a string with ==, which is ordinal and exact. "1" picks the first
                // list and "2" the second. Anything else, including "01", " 1" or an empty value,
                // falls to the final else. The parameter is fetched afresh for each comparison
                // rather than held in a local.
                if (self.Params.Get("field_iscover").Value == "1")
                {
                    // Chosen when field_iscover is "1". This style list holds descriptive
                    // attributes: year, season, major and minor class, fabric, subject, type, sex,
                    // positioning, pattern, band, sales type, pattern maker, designer, price band
                    // and so on. It has no cost, price, colour, size, size group or brand columns,
                    // which the other two style branches carry. Its first arguments skip numbers,
                    // for example 1005 to 1010 and 1011 to 1018, so they do not follow list
                    // positions.
                    querFields.AddRange(new CustomReportFields[]
                    {
                        new CustomReportFields(1001,  0, "states",          "状态",           70,     EnumFieldSummany.Last, "styleid", true, true, false, "", ""),
                        new CustomReportFields( 1002, 0, "states_text",     "状态描述",       120,    EnumFieldSummany.Last, "styleid", true, true, false, "", ""),
                        new CustomReportFields( 1003, 0, "styleid",         "款式编码",       85,     EnumFieldSummany.Last, "styleid", true, true, false, "", ""),
                        new CustomReportFields( 1004, 0, "style_name",      "款式名称",       85,     EnumFieldSummany.Last, "style_name", true, true, false, "", ""),
                        new CustomReportFields( 1005, 0, "helpid",          "助记码",         85,     EnumFieldSummany.Last, "helpid", true, true, false, "", ""),
                        new CustomReportFields( 1010, 0, "unit",            "计量单位",       85,     EnumFieldSummany.Last, "unit", true, true, false, "", ""),
                        new CustomReportFields( 1011, 0, "comment",         "描述",           85,     EnumFieldSummany.Last, "comment", true, true, false, "", ""),
                        new CustomReportFields( 1018, 0, "st_year",         "款式年份",       85,     EnumFieldSummany.Last, "st_year", true, true, false, "", ""),
                        new CustomReportFields( 1019, 0, "st_month",        "款式季节",       85,     EnumFieldSummany.Last, "st_month", true, true, false, "", ""),
                        new CustomReportFields( 1020, 0, "st_dl",           "款式大类",       85,     EnumFieldSummany.Last, "st_dl", true, true, false, "", ""),
                        new CustomReportFields( 1021, 0, "st_xl",           "款式小类",       85,     EnumFieldSummany.Last, "st_xl", true, true, false, "", ""),
                        new CustomReportFields( 1022, 0, "st_cloth",        "款式布种",       85,     EnumFieldSummany.Last, "st_cloth", true, true, false, "", ""),
                        new CustomReportFields( 1023, 0, "st_xz",           "款式科目",       85,     EnumFieldSummany.Last, "st_xz", true, true, false, "", ""),
                        new CustomReportFields( 1024, 0, "st_type",         "款式种类",       85,     EnumFieldSummany.Last, "st_type", true, true, false, "", ""),
                        new CustomReportFields( 1025, 0, "st_sex",          "款式性别",       85,     EnumFieldSummany.Last, "st_sex", true, true, false, "", ""),
                        new CustomReportFields( 1026, 0, "st_pitch",        "款式定位",       85,     EnumFieldSummany.Last, "st_pitch", true, true, false, "", ""),
                        new CustomReportFields( 1027, 0, "st_patern",       "款式风格",       85,     EnumFieldSummany.Last, "st_patern", true, true, false, "", ""),
                        new CustomReportFields( 1028, 0, "st_bd",           "款式波段",       85,     EnumFieldSummany.Last, "st_bd", true, true, false, "", ""),
                        new CustomReportFields( 1029, 0, "st_selltype",     "销售类型",       85,     EnumFieldSummany.Last, "st_selltype", true, true, false, "", ""),
                        new CustomReportFields( 1030, 0, "st_form",         "打板师傅",       85,     EnumFieldSummany.Last, "st_form", true, true, false, "", ""),
                        new CustomReportFields( 1031, 0, "st_stylist",      "设计师",         85,     EnumFieldSummany.Last, "st_stylist", true, true, false, "", ""),
                        new CustomReportFields( 1032, 0, "st_price",        "价格带",         85,     EnumFieldSummany.Last, "st_price", true, true, false, "", ""),
                        new CustomReportFields( 1033, 0, "st_material",     "面料",           85,     EnumFieldSummany.Last, "st_material", true, true, false, "", ""),
                        new CustomReportFields( 1034, 0, "st_style",        "风格",           85,     EnumFieldSummany.Last, "st_style", true, true, false, "", ""),
                        new CustomReportFields( 1035, 0, "st_template",     "版型",           85,     EnumFieldSummany.Last, "st_template", true, true, false, "", ""),
                        new CustomReportFields( 1036, 0, "st_element",      "领型",           85,     EnumFieldSummany.Last, ",'st_element", true, true, false, "", ""),
                        new CustomReportFields( 1037, 0, "st_colour",       "元素",            85,    EnumFieldSummany.Last, "st_colour", true, true, false, "", ""),
                        new CustomReportFields( 1039, 0, "st_clothlen",     "衣长",           85,     EnumFieldSummany.Last, "st_clothlen", true, true, false, "", ""),
                        new CustomReportFields( 1040, 0, "st_outside",      "袖长",           85,     EnumFieldSummany.Last, "st_outside", true, true, false, "", ""),
                        new CustomReportFields( 1041, 0, "st_thickness",    "厚度",           85,     EnumFieldSummany.Last, "st_thickness", true, true, false, "", ""),
                        new CustomReportFields( 1042, 0, "st_buyer",        "买手",           85,     EnumFieldSummany.Last, "st_buyer", true, true, false, "", ""),
                        new CustomReportFields( 1043, 0, "st_dh_month",     "订货季度",       85,     EnumFieldSummany.Last, "st_dh_month", true, true, false, "", ""),
                        new CustomReportFields( 1044, 0, "st_dh_type",      "订货类型",       85,     EnumFieldSummany.Last, "st_dh_type", true, true, false, "", ""),
                        new CustomReportFields( 1045, 0, "st_dh_date",      "上货日期",       85,     EnumFieldSummany.Last, "st_dh_date", true, true, false, "", ""),
                        new CustomReportFields( 1046, 0, "st_attribute",    "款式属性",       85,     EnumFieldSummany.Last, "st_attribute", true, true, false, "", ""),
                        new CustomReportFields( 1047, 0, "st_color_system", "款式色系",       85,     EnumFieldSummany.Last, "st_color_system", true, true, false, "", ""),
                        new CustomReportFields( 1048, 0, "st_color_block",  "款式色块",       85,     EnumFieldSummany.Last, "st_color_block", true, true, false, "", ""),
                        new CustomReportFields( 1049, 0, "supplierid",      "供应商编号",     85,     EnumFieldSummany.Last, "supplier_name", true, true, false, "", ""),
                        new CustomReportFields( 1050, 0, "supplier_name",   "款式供应名称商", 85,     EnumFieldSummany.Last, "supplier_name", true, true, false, "", ""),
                        new CustomReportFields( 1051, 0, "st_ages",         "年龄段",         85,     EnumFieldSummany.Last, "st_ages", true, true, false, "", ""),
                        new CustomReportFields( 1052, 0, "st_mbtype",       "目标类别",       85,     EnumFieldSummany.Last, "st_mbtype", true, true, false, "", ""),
                        new CustomReportFields( 1053, 0, "style_label",     "款式说明",       85,     EnumFieldSummany.Last, "style_label", true, true, false, "", ""),
                        new CustomReportFields( 1054, 0, "st_sell_label",   "卖点说明",       85,     EnumFieldSummany.Last, "st_sell_label", true, true, false, "", ""),
                        new CustomReportFields( 1055, 0, "st_produces",     "产地",            85,     EnumFieldSummany.Last, "st_produces", true, true, false, "", ""),
                        new CustomReportFields( 1056, 0, "comment",         "描述",           85,     EnumFieldSummany.Last, "comment", true, true, false, "", ""),
                        new CustomReportFields( 1058, 0, "st_supplier1",    "供应商1",        85,     EnumFieldSummany.Last, "st_supplier1", true, true, false, "", ""),
                        new CustomReportFields( 1059, 0, "st_supplier2",    "供应商2",        85,     EnumFieldSummany.Last, "st_supplier2", true, true, false, "", ""),
                        new CustomReportFields( 1060, 0, "st_supplier3",    "供应商3",        85,     EnumFieldSummany.Last, "st_supplier3", true, true, false, "", ""),
                        new CustomReportFields( 1061, 0, "st_supplier4",    "供应商4",        85,     EnumFieldSummany.Last, "st_supplier4", true, true, false, "", ""),
                        new CustomReportFields( 1062, 0, "st_sup_stycode",  "供应商款式编号", 85,     EnumFieldSummany.Last, "st_sup_stycode", true, true, false, "", ""),
                        new CustomReportFields( 1063, 0, "st_sup_styprice", "供应商款式吊牌价",85,     EnumFieldSummany.Last, "st_sup_styprice", true, true, false, "", ""),
                        new CustomReportFields( 1064, 0, "st_sup_stydis",   "供应商供货折扣", 85,     EnumFieldSummany.Last, "st_sup_stydis", true, true, false, "", ""),
                        new CustomReportFields( 1065, 0, "st_sup_stycard",  "供应商包装卡片", 85,     EnumFieldSummany.Last, "st_sup_stycard", true, true, false, "", ""),

                    });
                }
                else if (self.Params.Get("field_iscover").Value == "2")
                {
                    // Chosen when field_iscover is "2". This is the broadest style list and among
                    // the longest arrays in the method. It opens with oldclothingid, captioned old
                    // barcode, and gives styleid and style_name wider columns (110 and 120) than
                    // the other style branches. After that come cost price, retail price, actual
                    // and planned cost, unit, comment, colour, size, size group and brand. These
                    // are followed by the same descriptive attributes and supplier fields as the
                    // other style lists. Its first arguments run 1001 to 1038, then 1040 to 1065.
                    querFields.AddRange(new CustomReportFields[]
                    {
                        new CustomReportFields(1001,  0, "states",          "状态",       70,     EnumFieldSummany.Last, "styleid", true, true, false,"","" ),
                        new CustomReportFields(1002,  0, "states_text",     "状态描述",   120,    EnumFieldSummany.Last, "styleid", true, true, false,"","" ),
                        new CustomReportFields(1003,  0, "oldclothingid",       "旧条码",   120,    EnumFieldSummany.Last, "oldclothingid",true,true ,false,"","" ),
                        new CustomReportFields(1004,  0, "styleid",         "款式编码",   110,    EnumFieldSummany.Last, "styleid",       true,true ,false,"","" ),
                        new CustomReportFields(1005,  0, "style_name",      "款式名称",   120,    EnumFieldSummany.Last, "style_name",    true,true ,false,"","" ),
                        new CustomReportFields(1006,  0, "helpid",          "助记码",     85,     EnumFieldSummany.Last, "helpid",        true,true ,false,"","" ),
                        new CustomReportFields(1007,  0, "j_cost",          "成本价",     85,     EnumFieldSummany.Last, "j_cost",        true,true ,false,"","" ),
                        new CustomReportFields(1008,  0, "x_price",         "零售价",     85,     EnumFieldSummany.Last, "x_price",       true,true ,false,"","" ),
                        new CustomReportFields(1009,  0, "j_cost",          "实际成本",   85,     EnumFieldSummany.Last, "j_cost",        true,true ,false,"","" ),
                        new CustomReportFields(1010,  0, "h_cost",          "计划成本",   85,     EnumFieldSummany.Last, "h_cost",        true,true ,false,"","" ),
                        new CustomReportFields(1011,  0, "unit",            "计量单位",   85,     EnumFieldSummany.Last, "unit",          true,true ,false,"","" ),
                        new CustomReportFields(1012,  0, "comment",         "描述",       85,     EnumFieldSummany.Last, "comment",       true,true ,false,"","" ),
                        new CustomReportFields(1013,  0, "colorid",         "颜色",       85,     EnumFieldSummany.Last, "colorid",       true,true ,false,"","" ),
                        new CustomReportFields(1014,  0, "sizeid",          "尺码",       85,     EnumFieldSummany.Last, "sizeid",        true,true ,false,"","" ),
                        new CustomReportFields(1015,  0, "sizegroupid",     "尺码组编号", 85,     EnumFieldSummany.Last, "sizegroupid",   true,true ,false,"","" ),
                        new CustomReportFields(1016,  0, "sizegroup_name",  "尺码组名称", 85,     EnumFieldSummany.Last, "sizegroup_name",true,true ,false,"","" ),
                        new CustomReportFields(1017,  0, "brandid",         "品牌编号",   85,     EnumFieldSummany.Last, "brand_name",    true,true ,false,"","" ),
                        new CustomReportFields(1018,  0, "brand_name",      "款式品牌",   85,     EnumFieldSummany.Last, "brand_name",    true,true ,false,"","" ),
                        new CustomReportFields(1019,  0, "st_year",         "款式年份",   85,     EnumFieldSummany.Last, "st_year",       true,true ,false,"","" ),
                        new CustomReportFields(1020,  0, "st_month",        "款式季节",   85,     EnumFieldSummany.Last, "st_month",      true,true ,false,"","" ),
                        new CustomReportFields(1021,  0, "st_dl",           "款式大类",   85,     EnumFieldSummany.Last, "st_dl",         true,true ,false,"","" ),
                        new CustomReportFields(1022,  0, "st_xl",           "款式小类",   85,     EnumFieldSummany.Last, "st_xl",         true,true ,false,"","" ),
                        new CustomReportFields(1023,  0, "st_cloth",        "款式布种",   85,     EnumFieldSummany.Last, "st_cloth",      true,true ,false,"","" ),
                        new CustomReportFields(1024,  0, "st_xz",           "款式科目",   85,     EnumFieldSummany.Last, "st_xz",         true,true ,false,"","" ),
                        new CustomReportFields(1025,  0, "st_type",         "款式种类",   85,     EnumFieldSummany.Last, "st_type",       true,true ,false,"","" ),
                        new CustomReportFields(1026,  0, "st_sex",          "款式性别",   85,     EnumFieldSummany.Last, "st_sex",        true,true ,false,"","" ),
                        new CustomReportFields(1027,  0, "st_pitch",        "款式定位",   85,     EnumFieldSummany.Last, "st_pitch",      true,true ,false,"","" ),
                        new CustomReportFields(1028,  0, "st_patern",       "款式风格",   85,     EnumFieldSummany.Last, "st_patern",     true,true ,false,"","" ),
                        new CustomReportFields(1029,  0, "st_bd",           "款式波段",   85,     EnumFieldSummany.Last, "st_bd",         true,true ,false,"","" ),
                        new CustomReportFields(1030,  0, "st_selltype",     "销售类型",   85,     EnumFieldSummany.Last, "st_selltype",   true,true ,false,"","" ),
                        new CustomReportFields(1031,  0, "st_form",         "打板师傅",   85,     EnumFieldSummany.Last, "st_form",       true,true ,false,"","" ),
                        new CustomReportFields(1032,  0, "st_stylist",      "设计师",     85,     EnumFieldSummany.Last, "st_stylist",    true,true ,false,"","" ),
                        new CustomReportFields(1033,  0, "st_price",        "价格带",     85,     EnumFieldSummany.Last, "st_price",      true,true ,false,"","" ),
                        new CustomReportFields(1034,  0, "st_material",     "面料",       85,     EnumFieldSummany.Last, "st_material",   true,true ,false,"","" ),
                        new CustomReportFields(1035,  0, "st_style",        "风格",       85,     EnumFieldSummany.Last, "st_style",      true,true ,false,"","" ),
                        new CustomReportFields(1036,  0, "st_template",     "版型",       85,     EnumFieldSummany.Last, "st_template",   true,true ,false,"","" ),
                        new CustomReportFields(1037,  0, "st_element",      "领型",       85,     EnumFieldSummany.Last, ",'st_element",  true,true ,false,"","" ),
                        new CustomReportFields(1038,  0, "st_colour",       "元素",       85,     EnumFieldSummany.Last, "st_colour",     true,true ,false,"","" ),
                        new CustomReportFields(1040,  0, "st_clothlen",     "衣长",       85,     EnumFieldSummany.Last, "st_clothlen",   true,true ,false,"","" ),
                        new CustomReportFields(1041,  0, "st_outside",      "袖长",       85,     EnumFieldSummany.Last, "st_outside",    true,true ,false,"","" ),
                        new CustomReportFields(1042,  0, "st_thickness",    "厚度",       85,     EnumFieldSummany.Last, "st_thickness",  true, true,false,"","" ),
                        new CustomReportFields(1043,  0, "st_buyer",        "买手",       85,     EnumFieldSummany.Last, "st_buyer",      true,true ,false,"","" ),
                        new CustomReportFields(1044,  0, "st_dh_month",     "订货季度",   85,     EnumFieldSummany.Last, "st_dh_month",   true,true ,false,"","" ),
                        new CustomReportFields(1045,  0, "st_dh_type",      "订货类型",   85,     EnumFieldSummany.Last, "st_dh_type",    true,true ,false,"","" ),
                        new CustomReportFields(1046,  0, "st_dh_date",      "上货日期",   85,     EnumFieldSummany.Last, "st_dh_date",    true,true ,false,"","" ),
                        new CustomReportFields(1047,  0, "st_attribute",    "款式属性",   85,     EnumFieldSummany.Last, "st_attribute",  true,true ,false,"","" ),
                        new CustomReportFields(1048,  0, "st_color_system", "款式色系",   85,     EnumFieldSummany.Last, "st_color_system",true,true,false,"","" ),
                        new CustomReportFields(1049,  0, "st_color_block",  "款式色块",   85,     EnumFieldSummany.Last, "st_color_block", true,true,false,"","" ),
                        new CustomReportFields(1050,  0, "supplierid",      "供应商编号", 85,     EnumFieldSummany.Last, "supplier_name", true,true,false,"","" ),
                        new CustomReportFields(1051,  0, "supplier_name",   "款式供应名称商",85,   EnumFieldSummany.Last, "supplier_name", true,true,false,"","" ),
                        new CustomReportFields(1052,  0, "st_ages",         "年龄段",     85,     EnumFieldSummany.Last, "st_ages",       true,true,false,"","" ),
                        new CustomReportFields(1053,  0, "st_mbtype",       "目标类别",   85,     EnumFieldSummany.Last, "st_mbtype",     true,true,false,"","" ),
                        new CustomReportFields(1054,  0, "style_label",     "款式说明",   85,     EnumFieldSummany.Last, "style_label",   true,true,false,"","" ),
                        new CustomReportFields(1055,  0, "st_sell_label",   "卖点说明",   85,     EnumFieldSummany.Last, "st_sell_label", true,true,false,"","" ),
                        new CustomReportFields(1056,  0, "st_produces",     "产地",       85,     EnumFieldSummany.Last, "st_produces",   true,true,false,"","" ),
                        new CustomReportFields(1057,  0, "comment",         "描述",       85,     EnumFieldSummany.Last, "comment",       true,true,false,"","" ),
                        new CustomReportFields(1058,  0, "st_supplier1",    "供应商1",    85,     EnumFieldSummany.Last, "st_supplier1",  true,true,false,"","" ),
                        new CustomReportFields(1059,  0, "st_supplier2",    "供应商2",    85,     EnumFieldSummany.Last, "st_supplier2",  true,true,false,"","" ),
                        new CustomReportFields(1060,  0, "st_supplier3",    "供应商3",    85,     EnumFieldSummany.Last, "st_supplier3",  true,true,false,"","" ),
                        new CustomReportFields(1061,  0, "st_supplier4",    "供应商4",    85,     EnumFieldSummany.Last, "st_supplier4",  true,true,false,"","" ),
                        new CustomReportFields(1062,  0, "st_sup_stycode",  "供应商款式编号",85,  EnumFieldSummany.Last, "st_sup_stycode", true,true,false,"","" ),
                        new CustomReportFields(1063,  0, "st_sup_styprice", "供应商款式吊牌价",85, EnumFieldSummany.Last, "st_sup_styprice",true,true,false,"","" ),
                        new CustomReportFields(1064,  0, "st_sup_stydis",   "供应商供货折扣",85,  EnumFieldSummany.Last, "st_sup_stydis",  true,true,false,"","" ),
                        new CustomReportFields(1065,  0, "st_sup_stycard",  "供应商包装卡片",85,  EnumFieldSummany.Last, "st_sup_stycard", true,true,false,"","" ),
                    });
                }
                else
                {
                    // Fallback for any other field_iscover value. It has the same columns as the
                    // "2" branch without oldclothingid, with styleid and style_name back at 85.
                    // This else catches every value that is not exactly "1" or "2", so a new
                    // parameter value lands here unless a new branch is added above it.
                    querFields.AddRange(new CustomReportFields[]
                    {
                        new CustomReportFields (1001, 0, "states",         "状态",       70,   EnumFieldSummany.Last, "styleid", true, true, false,"",""),
                        new CustomReportFields (1002, 0, "states_text",    "状态描述",   120,   EnumFieldSummany.Last, "styleid", true, true, false,"",""),
                        new CustomReportFields (1003, 0, "styleid",        "款式编码",   85,    EnumFieldSummany.Last, "styleid", true, true, false,"",""), 
                        new CustomReportFields (1004, 0, "style_name",     "款式名称",   85,    EnumFieldSummany.Last, "style_name", true, true, false,"",""), 
                        new CustomReportFields (1005, 0, "helpid",         "助记码",     85,    EnumFieldSummany.Last, "helpid", true, true, false,"",""), 
                        new CustomReportFields (1006, 0, "j_cost",         "成本价",     85,    EnumFieldSummany.Last, "j_cost", true, true, false,"",""), 
                        new CustomReportFields (1007, 0, "x_price",        "零售价",     85,    EnumFieldSummany.Last, "x_price", true, true, false,"",""), 
                        new CustomReportFields (1008, 0, "j_cost",         "实际成本",   85,    EnumFieldSummany.Last, "j_cost", true, true, false,"",""), 
                        new CustomReportFields (1009, 0, "h_cost",         "计划成本",   85,    EnumFieldSummany.Last, "h_cost", true, true, false,"",""), 
                        new CustomReportFields (1010, 0, "unit",           "计量单位",   85,    EnumFieldSummany.Last, "unit", true, true, false,"",""), 
                        new CustomReportFields (1011, 0, "comment",        "描述",       85,    EnumFieldSummany.Last, "comment", true, true, false,"",""), 
                        new CustomReportFields (1012, 0, "colorid",        "颜色",       85,    EnumFieldSummany.Last, "colorid", true, true, false,"",""), 
                        new CustomReportFields (1013, 0, "sizeid",         "尺码",       85,    EnumFieldSummany.Last, "sizeid", true, true, false,"",""), 
                        new CustomReportFields (1014, 0, "sizegroupid",    "尺码组编号", 85,    EnumFieldSummany.Last, "sizegroupid", true, true, false,"",""), 
                        new CustomReportFields (1015, 0, "sizegroup_name", "尺码组名称", 85,    EnumFieldSummany.Last, "sizegroup_name", true, true, false,"",""), 
                        new CustomReportFields (1016, 0, "brandid",        "品牌编号",   85,    EnumFieldSummany.Last, "brand_name", true, true, false,"",""), 
                        new CustomReportFields (1017, 0, "brand_name",     "款式品牌",   85,    EnumFieldSummany.Last, "brand_name", true, true, false,"",""), 
                        new CustomReportFields (1018, 0, "st_year",        "款式年份",   85,    EnumFieldSummany.Last, "st_year", true, true, false,"",""), 
                        new CustomReportFields (1019, 0, "st_month",       "款式季节",   85,    EnumFieldSummany.Last, "st_month", true, true, false,"",""), 
                        new CustomReportFields (1020, 0, "st_dl",          "款式大类",   85,    EnumFieldSummany.Last, "st_dl", true, true, false,"",""), 
                        new CustomReportFields (1021, 0, "st_xl",          "款式小类",   85,    EnumFieldSummany.Last, "st_xl", true, true, false,"",""), 
                        new CustomReportFields (1022, 0, "st_cloth",       "款式布种",   85,    EnumFieldSummany.Last, "st_cloth", true, true, false,"",""), 
                        new CustomReportFields (1023, 0, "st_xz",          "款式科目",   85,    EnumFieldSummany.Last, "st_xz", true, true, false,"",""), 
                        new CustomReportFields (1024, 0, "st_type",        "款式种类",   85,    EnumFieldSummany.Last, "st_type", true, true, false,"",""), 
                        new CustomReportFields (1025, 0, "st_sex",         "款式性别",   85,    EnumFieldSummany.Last, "st_sex", true, true, false,"",""), 
                        new CustomReportFields (1026, 0, "st_pitch",       "款式定位",   85,    EnumFieldSummany.Last, "st_pitch", true, true, false,"",""), 
                        new CustomReportFields (1027, 0, "st_patern",      "款式风格",   85,    EnumFieldSummany.Last, "st_patern", true, true, false,"",""),
                        new CustomReportFields (1028, 0, "st_bd",          "款式波段",   85,    EnumFieldSummany.Last, "st_bd", true, true, false,"",""), 
                        new CustomReportFields (1029, 0, "st_selltype",    "销售类型",   85,    EnumFieldSummany.Last, "st_selltype", true, true, false,"",""), 
                        new CustomReportFields (1030, 0, "st_form",        "打板师傅",   85,    EnumFieldSummany.Last, "st_form", true, true, false,"",""), 
                        new CustomReportFields (1031, 0, "st_stylist",     "设计师",     85,    EnumFieldSummany.Last, "st_stylist", true, true, false,"",""), 
                        new CustomReportFields (1032, 0, "st_price",       "价格带",     85,    EnumFieldSummany.Last, "st_price", true, true, false,"",""), 
                        new CustomReportFields (1033, 0, "st_material",    "面料",       85,    EnumFieldSummany.Last, "st_material", true, true, false,"",""), 
                        new CustomReportFields (1034, 0, "st_style",       "风格",       85,    EnumFieldSummany.Last, "st_style", true, true, false,"",""), 
                        new CustomReportFields (1035, 0, "st_template",    "版型",       85,    EnumFieldSummany.Last, "st_template", true, true, false,"",""), 
                        new CustomReportFields (1036, 0, "st_element",     "领型",       85,    EnumFieldSummany.Last, ",'st_element", true, true, false,"",""), 
                        new CustomReportFields (1037, 0, "st_colour",      "元素",        85,   EnumFieldSummany.Last, "st_colour", true, true, false,"",""), 
                        new CustomReportFields (1039, 0, "st_clothlen",    "衣长",       85,    EnumFieldSummany.Last, "st_clothlen", true, true, false,"",""), 
                        new CustomReportFields (1040, 0, "st_outside",     "袖长",       85,    EnumFieldSummany.Last, "st_outside", true, true, false,"",""), 
                        new CustomReportFields (1041, 0, "st_thickness",   "厚度",       85,    EnumFieldSummany.Last, "st_thickness", true, true, false,"",""), 
                        new CustomReportFields (1042, 0, "st_buyer",       "买手",       85,    EnumFieldSummany.Last, "st_buyer", true, true, false,"",""), 
                        new CustomReportFields (1043, 0, "st_dh_month",    "订货季度",   85,    EnumFieldSummany.Last, "st_dh_month", true, true, false,"",""), 
                        new CustomReportFields (1044, 0, "st_dh_type",     "订货类型",   85,    EnumFieldSummany.Last, "st_dh_type", true, true, false,"",""), 
                        new CustomReportFields (1045, 0, "st_dh_date",     "上货日期",   85,    EnumFieldSummany.Last, "st_dh_date", true, true, false,"",""), 
                        new CustomReportFields (1046, 0, "st_attribute",   "款式属性",   85,    EnumFieldSummany.Last, "st_attribute", true, true, false,"",""), 
                        new CustomReportFields (1047, 0, "st_color_system","款式色系",   85,    EnumFieldSummany.Last, "st_color_system", true, true, false,"",""), 
                        new CustomReportFields (1048, 0, "st_color_block", "款式色块",   85,    EnumFieldSummany.Last, "st_color_block", true, true, false,"",""), 
                        new CustomReportFields (1049, 0, "supplierid",     "供应商编号", 85,    EnumFieldSummany.Last, "supplier_name", true, true, false,"",""), 
                        new CustomReportFields (1050, 0, "supplier_name",  "款式供应名称商",85,   EnumFieldSummany.Last, "supplier_name", true, true, false,"",""), 
                        new CustomReportFields (1051, 0, "st_ages",        "年龄段",     85,    EnumFieldSummany.Last, "st_ages", true, true, false,"",""), 
                        new CustomReportFields (1052, 0, "st_mbtype",      "目标类别",   85,    EnumFieldSummany.Last, "st_mbtype", true, true, false,"",""), 
                        new CustomReportFields (1053, 0, "style_label",    "款式说明",   85,    EnumFieldSummany.Last, "style_label", true, true, false,"",""), 
                        new CustomReportFields (1054, 0, "st_sell_label",    "卖点说明", 85,    EnumFieldSummany.Last, "st_sell_label", true, true, false,"",""), 
                        new CustomReportFields (1055, 0, "st_produces",      "产地",       85,    EnumFieldSummany.Last, "st_produces", true, true, false,"",""), 
                        new CustomReportFields (1056, 0, "comment",          "描述",       85,    EnumFieldSummany.Last, "comment", true, true, false,"",""), 
                        new CustomReportFields (1058, 0, "st_supplier1",     "供应商1",    85,    EnumFieldSummany.Last, "st_supplier1", true, true, false,"",""), 
                        new CustomReportFields (1059, 0, "st_supplier2",     "供应商2",    85,    EnumFieldSummany.Last, "st_supplier2", true, true, false,"",""), 
                        new CustomReportFields (1060, 0, "st_supplier3",     "供应商3",    85,    EnumFieldSummany.Last, "st_supplier3", true, true, false,"",""), 
                        new CustomReportFields (1061, 0, "st_supplier4",     "供应商4",    85,    EnumFieldSummany.Last, "st_supplier4", true, true, false,"",""), 
                        new CustomReportFields (1062, 0, "st_sup_stycode",  "供应商款式编号",  85,    EnumFieldSummany.Last, "st_sup_stycode", true, true, false,"",""), 
                        new CustomReportFields (1063, 0, "st_sup_styprice","供应商款式吊牌价", 85,    EnumFieldSummany.Last, "st_sup_styprice", true, true, false,"",""), 
                        new CustomReportFields (1064, 0, "st_sup_stydis",   "供应商供货折扣",  85,    EnumFieldSummany.Last, "st_sup_stydis", true, true, false,"",""), 
                        new CustomReportFields (1065, 0, "st_sup_stycard",  "供应商包装卡片",  85,    EnumFieldSummany.Last, "st_sup_stycard", true, true, false,"",""), 
                    });
                }

            }
            //会员
            if (menuid == 1090003)
            {
                // Member imports branch only on "1". Every other field_iscover value, "2"
                // included, takes the else list. There is no second named case here, unlike the
                // style block above.
                if (self.Params.Get("field_iscover").Value == "1")
                {
                    // With field_iscover "1" the member grid starts with the VIP card number. It
                    // then holds personal details: name, sex, referrer, profession, birthday,
                    // WeChat, QQ, email, address and note, thirteen entries in all. It has no
                    // store, mobile phone, card type or assigned sales guide columns. The first
                    // argument runs 1001 to 1013 in order.
                    querFields.AddRange(new CustomReportFields[]
                    {
                        new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Last, "states", true, true, false,"",""),
                        new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.Last, "states_text", true, true, false,"",""),
                        new CustomReportFields (1003, 0, "vipcode",                "VIP卡号",    85,  EnumFieldSummany.Last, "vipcode", true, true, false,"",""), 
                        new CustomReportFields (1004, 0, "name",                   "姓名",    85,  EnumFieldSummany.Last, "name", true, true, false,"",""), 
                        new CustomReportFields (1005, 0, "st_sex",                   "性别",    85,  EnumFieldSummany.Last, "st_sex", true, true, false,"",""), 
                        new CustomReportFields (1006, 0, "expvip_code",                   "推荐人",    85,  EnumFieldSummany.Last, "expvip_code", true, true, false,"",""), 
                        new CustomReportFields (1007, 0, "st_profession",                   "职业",    85,  EnumFieldSummany.Last, "st_profession", true, true, false,"",""), 
                        new CustomReportFields (1008, 0, "birthday",             "生日",    85,  EnumFieldSummany.Last, "birthday", true, true, false,"",""), 
                        new CustomReportFields (1009, 0, "st_weixin",                  "微信",    85,  EnumFieldSummany.Last, "st_weixin", true, true, false,"",""), 
                        new CustomReportFields (1010, 0, "st_lx_qq",                   "QQ",    85,  EnumFieldSummany.Last, "st_lx_qq", true, true, false,"",""), 
                        new CustomReportFields (1011, 0, "st_lx_email",                  "邮箱",    85,  EnumFieldSummany.Last, "st_lx_email", true, true, false,"",""), 
                        new CustomReportFields (1012, 0, "st_address",                   "地址",    85,  EnumFieldSummany.Last, "st_address", true, true, false,"",""), 
                        new CustomReportFields (1013, 0, "comment",                   "备注",    85,  EnumFieldSummany.Last, "comment", true, true, false,"",""), 
                    });
                }
                else
                {
                    // The default member list adds the store code, mobile number, card type and
                    // assigned sales guide ahead of the personal columns. It leaves out
                    // st_lx_email, which only the "1" list has. Its first arguments jump from 1007
                    // to 1012, so 1008 to 1011 are not used in this array. Note comes last in both
                    // member lists, captioned remark.
                    querFields.AddRange(new CustomReportFields[]
                    {
                        new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Last, "states", true, true, false,"",""),
                        new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.Last, "states_text", true, true, false,"",""),
                        new CustomReportFields (1003, 0, "depotid",          "店铺编码",    85,  EnumFieldSummany.Last, "depotid", true, true, false,"",""), 
                        new CustomReportFields (1004, 0, "mobtel",           "手机号码",    85,  EnumFieldSummany.Last, "mobtel", true, true, false,"",""), 
                        new CustomReportFields (1005, 0, "name",             "姓名",    85,  EnumFieldSummany.Last, "name", true, true, false,"",""), 
                        new CustomReportFields (1006, 0, "viptype_code",     "卡类型",    85,  EnumFieldSummany.Last, "viptype_code", true, true, false,"",""), 
                        new CustomReportFields (1007, 0, "vipcode",          "VIP卡号",    85,  EnumFieldSummany.Last, "vipcode", true, true, false,"",""), 
                        new CustomReportFields (1012, 0, "employe_code",     "专属导购",    85,  EnumFieldSummany.Last, "employe_code", true, true, false,"",""), 
                        new CustomReportFields (1013, 0, "st_sex",           "性别",        85,  EnumFieldSummany.Last, "st_sex", true, true, false,"",""), 
                        new CustomReportFields (1014, 0, "expvip_code",      "推荐人",      85,  EnumFieldSummany.Last, "expvip_code", true, true, false,"",""), 
                        new CustomReportFields (1015, 0, "st_profession",    "职业",        85,  EnumFieldSummany.Last, "st_profession", true, true, false,"",""), 
                        new CustomReportFields (1016, 0, "birthday",         "生日",        85,  EnumFieldSummany.Last, "birthday", true, true, false,"",""), 
                        new CustomReportFields (1017, 0, "st_weixin",        "微信",        85,  EnumFieldSummany.Last, "st_weixin", true, true, false,"",""), 
                        new CustomReportFields (1018, 0, "st_lx_qq",         "QQ",          85,  EnumFieldSummany.Last, "st_lx_qq", true, true, false,"",""), 
                        new CustomReportFields (1019, 0, "st_address",       "地址",        85,  EnumFieldSummany.Last, "st_address", true, true, false,"",""), 
                        new CustomReportFields (1020, 0, "comment",          "备注",        85,  EnumFieldSummany.Last, "comment", true, true, false,"",""), 
                    });
                }
            }

            //仓位
            if (menuid == 1010019)
            {
                // Storage-location columns: warehouse number, location number, maximum stored
                // quantity (maxnums), volume (cubnums) and a remark, seven entries using Last. No
                // field_iscover test is made here.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Last, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.Last, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "depotid",          "仓库编号",    85,  EnumFieldSummany.Last, "depotid", true, true, false,"",""), 
                    new CustomReportFields (1004, 0, "seatid",           "仓位编号",    85,  EnumFieldSummany.Last, "seatid", true, true, false,"",""), 
                    new CustomReportFields (1005, 0, "maxnums",           "最大储存数量",    85,  EnumFieldSummany.Last, "maxnums", true, true, false,"",""), 
                    new CustomReportFields (1006, 0, "cubnums",           "容积",    85,  EnumFieldSummany.Last, "cubnums", true, true, false,"",""), 
                    new CustomReportFields (1007, 0, "comment",           "备注",    85,  EnumFieldSummany.Last, "comment", true, true, false,"","")
                });
            }
            //款式搭配
            if (menuid == 1010021)
            {
                // Same "1" versus everything-else split as the member block. Here the two lists
                // differ only by columns added at the end of the default list, so the first six
                // entries are identical in both.
                if (self.Params.Get("field_iscover").Value == "1")
                {
                    // With field_iscover "1" the list stops at the default location and its
                    // quantity (defseatid, defseatnums). That gives six entries and no seatid or
                    // seatnums columns.
                    querFields.AddRange(new CustomReportFields[]
                    {
                        new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Last, "states", true, true, false,"",""),
                        new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.Last, "states_text", true, true, false,"",""),
                        new CustomReportFields (1003, 0, "depotid",          "仓库编号",    85,  EnumFieldSummany.Last, "depotid", true, true, false,"",""), 
                        new CustomReportFields (1004, 0, "styleid",          "款式编号",    85,  EnumFieldSummany.Last, "styleid", true, true, false,"",""), 
                        new CustomReportFields (1005, 0, "defseatid",           "默认仓位",    85,  EnumFieldSummany.Last, "defseatid", true, true, false,"",""), 
                        new CustomReportFields (1006, 0, "defseatnums",           "默认仓位数量",    85,  EnumFieldSummany.Last, "defseatnums", true, true, false,"",""), 
                    });
                }
                else
                {
                    // Default list for this menu: the six columns of the "1" case followed by
                    // seatid (location) and seatnums (stored quantity), eight entries. The shared
                    // prefix is written twice rather than built once. An edit to the first six
                    // entries has to be made in both arrays, or the two grids drift apart.
                    querFields.AddRange(new CustomReportFields[]
                    {
                        new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Last, "states", true, true, false,"",""),
                        new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.Last, "states_text", true, true, false,"",""),
                        new CustomReportFields (1003, 0, "depotid",          "仓库编号",    85,  EnumFieldSummany.Last, "depotid", true, true, false,"",""), 
                        new CustomReportFields (1004, 0, "styleid",          "款式编号",    85,  EnumFieldSummany.Last, "styleid", true, true, false,"",""), 
                        new CustomReportFields (1005, 0, "defseatid",           "默认仓位",    85,  EnumFieldSummany.Last, "defseatid", true, true, false,"",""), 
                        new CustomReportFields (1006, 0, "defseatnums",           "默认仓位数量",    85,  EnumFieldSummany.Last, "defseatnums", true, true, false,"",""), 
                        new CustomReportFields (1007, 0, "seatid",           "仓位",    85,  EnumFieldSummany.Last, "seatid", true, true, false,"",""), 
                        new CustomReportFields (1008, 0, "seatnums",           "存放数量",    85,  EnumFieldSummany.Last, "seatnums", true, true, false,"","")
                    });
                }
            }

            //颜色尺码搭配
            if (menuid == 1010022)
            {
                // Colour-and-size assignment uses the same two-way test as the block above. In
                // both of its lists colorid is added right after styleid.
                if (self.Params.Get("field_iscover").Value == "1")
                {
                    // With field_iscover "1": seven entries ending at the default location and its
                    // quantity, with no per-location columns. All seven use Last, as every entry
                    // in the two lists of this menu does.
                    querFields.AddRange(new CustomReportFields[]
                    {
                        new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Last, "states", true, true, false,"",""),
                        new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.Last, "states_text", true, true, false,"",""),
                        new CustomReportFields (1003, 0, "depotid",          "仓库编号",    85,  EnumFieldSummany.Last, "depotid", true, true, false,"",""), 
                        new CustomReportFields (1004, 0, "styleid",          "款式编号",    85,  EnumFieldSummany.Last, "styleid", true, true, false,"",""), 
                        new CustomReportFields (1005, 0, "colorid",           "颜色编号",    85,  EnumFieldSummany.Last, "colorid", true, true, false,"",""), 
                        new CustomReportFields (1006, 0, "defseatid",           "默认仓位",    85,  EnumFieldSummany.Last, "defseatid", true, true, false,"",""), 
                        new CustomReportFields(1007, 0, "defseatnums",           "默认仓位数量",    85,  EnumFieldSummany.Last, "defseatnums", true, true, false,"",""), 
                    });
                }
                else
                {
                    // Default list: the seven columns of the "1" case plus seatid and seatnums,
                    // nine entries. The first arguments run 1001 to 1009 in order, continuing the
                    // numbering of the shared prefix.
                    querFields.AddRange(new CustomReportFields[]
                    {
                        new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Last, "states", true, true, false,"",""),
                        new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.Last, "states_text", true, true, false,"",""),
                        new CustomReportFields (1003, 0, "depotid",          "仓库编号",    85,  EnumFieldSummany.Last, "depotid", true, true, false,"",""), 
                        new CustomReportFields (1004, 0, "styleid",          "款式编号",    85,  EnumFieldSummany.Last, "styleid", true, true, false,"",""), 
                        new CustomReportFields (1005, 0, "colorid",           "颜色编号",    85,  EnumFieldSummany.Last, "colorid", true, true, false,"",""), 
                        new CustomReportFields (1006, 0, "defseatid",           "默认仓位",    85,  EnumFieldSummany.Last, "defseatid", true, true, false,"",""), 
                        new CustomReportFields (1007, 0, "defseatnums",           "默认仓位数量",    85,  EnumFieldSummany.Last, "defseatnums", true, true, false,"",""), 
                        new CustomReportFields (1008, 0, "seatid",           "仓位",    85,  EnumFieldSummany.Last, "seatid", true, true, false,"",""), 
                        new CustomReportFields (1009, 0, "seatnums",           "存放数量",    85,  EnumFieldSummany.Last, "seatnums", true, true, false,"","")
                    });
                }
            }

            // Two menu ids share this column set. Any id added to this condition gets exactly the
            // same nine columns, since nothing inside the block depends on which id matched.
            if (menuid == 1081001 || menuid == 3001025)
            {
                // Style-and-colour pricing columns: style and colour code and name, then current
                // price, discount and settlement price. No field_iscover test is made, so these
                // nine columns come back for both ids whatever the parameter holds. All entries
                // use Last.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Last, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.Last, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "styleid",          "款式编码",    85,  EnumFieldSummany.Last, "styleid", true, true, false,"",""),
                    new CustomReportFields (1004, 0, "style_name",       "款式名称",    85,  EnumFieldSummany.Last, "style_name", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "colorid",          "颜色编码",    85,  EnumFieldSummany.Last, "colorid", true, true, false,"",""),
                    new CustomReportFields (1006, 0, "color_name",       "颜色名称",    85,  EnumFieldSummany.Last, "color_name", true, true, false,"",""),
                    new CustomReportFields (1007, 0, "x_price",          "现价",        85,  EnumFieldSummany.Last, "x_price", true, true, false,"",""),
                    new CustomReportFields (1008, 0, "discount",         "折扣",        85,  EnumFieldSummany.Last, "discount", true, true, false,"",""),
                    new CustomReportFields (1009, 0, "s_price",          "结算价",      85,  EnumFieldSummany.Last, "s_price", true, true, false,"","")
                });
            }

            // Like the block above but at style level, again shared by two ids with no parameter
            // branch.
            if (menuid == 1081002 || menuid == 3001027)
            {
                // Seven entries: the pricing columns of the previous block without colorid and
                // color_name, numbered 1001 to 1007 in order. The numbers therefore differ from
                // those the previous list gives the same price columns.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Last, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.Last, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "styleid",          "款式编码",    85,  EnumFieldSummany.Last, "styleid", true, true, false,"",""),
                    new CustomReportFields (1004, 0, "style_name",       "款式名称",    85,  EnumFieldSummany.Last, "style_name", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "x_price",          "现价",        85,  EnumFieldSummany.Last, "x_price", true, true, false,"",""),
                    new CustomReportFields (1006, 0, "discount",         "折扣",        85,  EnumFieldSummany.Last, "discount", true, true, false,"",""),
                    new CustomReportFields (1007, 0, "s_price",          "结算价",      85,  EnumFieldSummany.Last, "s_price", true, true, false,"","")
                });
            }

            // Two ids, each with a layout that may or may not include the store, chosen by
            // field_iscover.
            if (menuid == 1081003 || menuid == 3001028)
            {
                // Here "1" and "2" are treated alike, and only a value outside those two adds the
                // store columns. With field_iscover "3", for example, neither equality holds and
                // the else list with depotid and depot_name is returned. An absent or empty value
                // also reaches the else list.
                if (self.Params.Get("field_iscover").Value == "1" || self.Params.Get("field_iscover").Value == "2")
                {
                    // Store-less list for "1" or "2". It has seven entries whose first arguments
                    // go 1001, 1002 and then 1005. 1005 to 1009 are the same numbers the else list
                    // gives its style and price columns, so shared columns carry equal numbers in
                    // both lists.
                    querFields.AddRange(new CustomReportFields[]
                    {
                        new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Last, "states", true, true, false,"",""),
                        new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.Last, "states_text", true, true, false,"",""),
                        new CustomReportFields (1005, 0, "styleid",          "款式编码",    85,  EnumFieldSummany.Last, "styleid", true, true, false,"",""),
                        new CustomReportFields (1006, 0, "style_name",       "款式名称",    85,  EnumFieldSummany.Last, "style_name", true, true, false,"",""),
                        new CustomReportFields (1007, 0, "x_price",          "现价",        85,  EnumFieldSummany.Last, "x_price", true, true, false,"",""),
                        new CustomReportFields (1008, 0, "discount",         "折扣",        85,  EnumFieldSummany.Last, "discount", true, true, false,"",""),
                        new CustomReportFields (1009, 0, "s_price",          "结算价",      85,  EnumFieldSummany.Last, "s_price", true, true, false,"","")
                    });
                }
                else
                {
                    // Store-level pricing list: store code and name (1003, 1004) before the style
                    // and price columns, nine entries, all using Last.
                    querFields.AddRange(new CustomReportFields[]
                    {
                        new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Last, "states", true, true, false,"",""),
                        new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.Last, "states_text", true, true, false,"",""),
                        new CustomReportFields (1003, 0, "depotid",          "店铺编码",    85,  EnumFieldSummany.Last, "depotid", true, true, false,"",""),
                        new CustomReportFields (1004, 0, "depot_name",       "店铺名称",    85,  EnumFieldSummany.Last, "depot_name", true, true, false,"",""),
                        new CustomReportFields (1005, 0, "styleid",          "款式编码",    85,  EnumFieldSummany.Last, "styleid", true, true, false,"",""),
                        new CustomReportFields (1006, 0, "style_name",       "款式名称",    85,  EnumFieldSummany.Last, "style_name", true, true, false,"",""),
                        new CustomReportFields (1007, 0, "x_price",          "现价",        85,  EnumFieldSummany.Last, "x_price", true, true, false,"",""),
                        new CustomReportFields (1008, 0, "discount",         "折扣",        85,  EnumFieldSummany.Last, "discount", true, true, false,"",""),
                        new CustomReportFields (1009, 0, "s_price",          "结算价",      85,  EnumFieldSummany.Last, "s_price", true, true, false,"","")
                    });
                }
            }

            // Three ids share this block. Like the one above it splits on "1" or "2" versus any
            // other value, but both lists here also carry colour columns.
            if (menuid == 1081024 || menuid == 3001026 || menuid == 1301069)
            {
                // Same two-value test as the style pricing block above. "1" and "2" give the
                // store-less list, and any other value gives the store list.
                if (self.Params.Get("field_iscover").Value == "1" || self.Params.Get("field_iscover").Value == "2")
                {
                    // Store-less colour pricing list of nine entries. styleid starts at 1005,
                    // matching the numbers the else list below uses for the same columns.
                    querFields.AddRange(new CustomReportFields[]
                    {
                        new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Last, "states", true, true, false,"",""),
                        new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.Last, "states_text", true, true, false,"",""),
                        new CustomReportFields (1005, 0, "styleid",          "款式编码",    85,  EnumFieldSummany.Last, "styleid", true, true, false,"",""),
                        new CustomReportFields (1006, 0, "style_name",       "款式名称",    85,  EnumFieldSummany.Last, "style_name", true, true, false,"",""),
                        new CustomReportFields (1007, 0, "colorid",          "颜色编码",    85,  EnumFieldSummany.Last, "colorid", true, true, false,"",""),
                        new CustomReportFields (1008, 0, "color_name",       "颜色名称",    85,  EnumFieldSummany.Last, "color_name", true, true, false,"",""),
                        new CustomReportFields (1009, 0, "x_price",          "现价",        85,  EnumFieldSummany.Last, "x_price", true, true, false,"",""),
                        new CustomReportFields (1010, 0, "discount",         "折扣",        85,  EnumFieldSummany.Last, "discount", true, true, false,"",""),
                        new CustomReportFields (1011, 0, "s_price",          "结算价",      85,  EnumFieldSummany.Last, "s_price", true, true, false,"","")
                    });
                }
                else
                {
                    // Store-level colour pricing list with depotid and depot_name first, eleven
                    // entries numbered 1001 to 1011 in order.
                    querFields.AddRange(new CustomReportFields[]
                    {
                        new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Last, "states", true, true, false,"",""),
                        new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.Last, "states_text", true, true, false,"",""),
                        new CustomReportFields (1003, 0, "depotid",          "店铺编码",    85,  EnumFieldSummany.Last, "depotid", true, true, false,"",""),
                        new CustomReportFields (1004, 0, "depot_name",       "店铺名称",    85,  EnumFieldSummany.Last, "depot_name", true, true, false,"",""),
                        new CustomReportFields (1005, 0, "styleid",          "款式编码",    85,  EnumFieldSummany.Last, "styleid", true, true, false,"",""),
                        new CustomReportFields (1006, 0, "style_name",       "款式名称",    85,  EnumFieldSummany.Last, "style_name", true, true, false,"",""),
                        new CustomReportFields (1007, 0, "colorid",          "颜色编码",    85,  EnumFieldSummany.Last, "colorid", true, true, false,"",""),
                        new CustomReportFields (1008, 0, "color_name",       "颜色名称",    85,  EnumFieldSummany.Last, "color_name", true, true, false,"",""),
                        new CustomReportFields (1009, 0, "x_price",          "现价",        85,  EnumFieldSummany.Last, "x_price", true, true, false,"",""),
                        new CustomReportFields (1010, 0, "discount",         "折扣",        85,  EnumFieldSummany.Last, "discount", true, true, false,"",""),
                        new CustomReportFields (1011, 0, "s_price",          "结算价",      85,  EnumFieldSummany.Last, "s_price", true, true, false,"","")
                    });
                }
            }

            //会员积分调整
            if (menuid == 1090008)
            {
                // Member points adjustment: card number and the points change (centrum) after the
                // two status columns, four entries, all using Last.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Last, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.Last, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "vipcode",          "会员卡号",    85,  EnumFieldSummany.Last, "vipcode", true, true, false,"",""), 
                    new CustomReportFields (1004, 0, "centrum",          "调整积分",    85,  EnumFieldSummany.Last, "centrum", true, true, false,"","")
                });
            }

            // Two ids share this fifteen-column receivables list.
            if (menuid == 1081023 || menuid == 1081007)
            {
                // Receivable lines per settlement party: party code and name, collection method,
                // collection date, account name, bill, remark, subject code and name, summary,
                // amount due, amount received and a detail remark. yfsums and yssums are the only
                // entries here using EnumFieldSummany.Sum and the only ones passing true as the
                // ninth argument. All other entries use Last and false. Several values after the
                // caption differ from the usual 85: 120, 99, 160 and 90.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Last, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.Last, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "merchantid",       "结算方编号",  85,  EnumFieldSummany.Last, "merchantid", true, true, false,"",""),
                    new CustomReportFields (1004, 0, "merchant_name",    "结算方名称",  85,  EnumFieldSummany.Last, "merchant_name", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "set_fktype",       "收款方式",    85,  EnumFieldSummany.Last, "set_fktype", true, true, false,"",""),
                    new CustomReportFields (1006, 0, "set_date",         "收款时间",    85,  EnumFieldSummany.Last, "set_date", true, true, false,"",""),
                    new CustomReportFields (1007, 0, "account_name",     "账号名称",    85,  EnumFieldSummany.Last, "account_name", true, true, false,"",""),
                    new CustomReportFields (1008, 0, "bill",             "账单编号",    85,  EnumFieldSummany.Last, "bill", true, true, false,"",""),
                    new CustomReportFields (1009, 0, "comment",          "备注",        120,  EnumFieldSummany.Last, "comment", true, true, false,"",""),
                    new CustomReportFields (1010, 0, "st_km_code",       "科目编号",    85,  EnumFieldSummany.Last, "st_km_code", true, true, false,"",""),
                    new CustomReportFields (1011, 0, "st_km_name",       "科目名称",    99,  EnumFieldSummany.Last, "st_km_name", true, true, false,"",""),
                    new CustomReportFields (1012, 0, "st_zy",            "摘要",        160,  EnumFieldSummany.Last, "st_zy", true, true, false,"",""),
                    new CustomReportFields (1013, 0, "yfsums",           "应收金额",    90,  EnumFieldSummany.Sum, "yfsums", true, true, true,"",""),
                    new CustomReportFields (1014, 0, "yssums",           "已收金额",    90,  EnumFieldSummany.Sum, "yssums", true, true, true,"",""),
                    new CustomReportFields (1015, 0, "sub_comment",      "明细备注",    120,  EnumFieldSummany.Last, "sub_comment", true, true, false,"","")
                });
            }

            //货号切换
            if (menuid == 1010035)
            {
                // Item swap columns: shipping item number, matching item number and matching
                // quantity. From roughly this point on, many lists use Count on states, None on
                // descriptive columns and Sum on quantities, instead of Last throughout. The field
                // name dp_nums is paired with nums as its seventh argument. In most other entries
                // those two strings are equal.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Count, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.None, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "clothingid",          "发货货号",    85,  EnumFieldSummany.None, "clothingid", true, true, false,"",""), 
                    new CustomReportFields (1004, 0, "dp_clothingid",          "搭配货号",    85,  EnumFieldSummany.None, "dp_clothingid", true, true, false,"",""), 
                    new CustomReportFields (1005, 0, "dp_nums",          "搭配数量",    85,  EnumFieldSummany.Sum, "nums", true, true, false,"",""), 
                });
            }

            // Allocation lines, one row per item with its quantity.
            if (menuid == 1021018)
            {
                // Fourteen columns: the allocating warehouse and the regional warehouse (code and
                // name each), then style, colour and size code and name, the item number, and nums
                // captioned allocation quantity. nums is the only Sum column. states uses Count
                // and all others use None.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Count, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.None, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "setdepotid",       "分货仓编码",  85,  EnumFieldSummany.None, "setdepotid", true, true, false,"",""),
                    new CustomReportFields (1004, 0, "setdepotname",     "分货仓名称",  85,  EnumFieldSummany.None, "setdepotname", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "getdepotid",       "区域仓编码",  85,  EnumFieldSummany.None, "getdepotid", true, true, false,"",""),
                    new CustomReportFields (1006, 0, "getdepotname",     "区域仓名称",  85,  EnumFieldSummany.None, "getdepotname", true, true, false,"",""),
                    new CustomReportFields (1007, 0, "styleid",          "款式编码",    85,  EnumFieldSummany.None, "styleid", true, true, false,"",""),
                    new CustomReportFields (1008, 0, "stylename",        "款式名称",    85,  EnumFieldSummany.None, "stylename", true, true, false,"",""),
                    new CustomReportFields (1009, 0, "colorid",          "颜色编码",    85,  EnumFieldSummany.None, "colorid", true, true, false,"",""),
                    new CustomReportFields (1010, 0, "colorname",        "颜色名称",    85,  EnumFieldSummany.None, "colorname", true, true, false,"",""),
                    new CustomReportFields (1011, 0, "sizeid",           "尺码编码",    85,  EnumFieldSummany.None, "sizeid", true, true, false,"",""),
                    new CustomReportFields (1012, 0, "sizename",         "尺码名称",    85,  EnumFieldSummany.None, "sizename", true, true, false,"",""),
                    new CustomReportFields (1013, 0, "clothingid",       "货号",        85,  EnumFieldSummany.None, "clothingid", true, true, false,"",""),
                    new CustomReportFields (1014, 0, "nums",             "分货数量",    85,  EnumFieldSummany.Sum, "nums", true, true, false,"","")
                });
            }

            // Adjustment lines with the same fourteen-field shape as the allocation list above.
            if (menuid == 1021020)
            {
                // Same fields, order and summary modes as the allocation list. Only the captions
                // change: the depots read as shipping place and receiving place, and nums as
                // adjusted quantity. Since the field names match, the two lists differ only in
                // what the user reads.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Count, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.None, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "setdepotid",       "发货地编码",  85,  EnumFieldSummany.None, "setdepotid", true, true, false,"",""),
                    new CustomReportFields (1004, 0, "setdepotname",     "发货地名称",  85,  EnumFieldSummany.None, "setdepotname", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "getdepotid",       "收货地编码",  85,  EnumFieldSummany.None, "getdepotid", true, true, false,"",""),
                    new CustomReportFields (1006, 0, "getdepotname",     "收货地名称",  85,  EnumFieldSummany.None, "getdepotname", true, true, false,"",""),
                    new CustomReportFields (1007, 0, "styleid",          "款式编码",    85,  EnumFieldSummany.None, "styleid", true, true, false,"",""),
                    new CustomReportFields (1008, 0, "stylename",        "款式名称",    85,  EnumFieldSummany.None, "stylename", true, true, false,"",""),
                    new CustomReportFields (1009, 0, "colorid",          "颜色编码",    85,  EnumFieldSummany.None, "colorid", true, true, false,"",""),
                    new CustomReportFields (1010, 0, "colorname",        "颜色名称",    85,  EnumFieldSummany.None, "colorname", true, true, false,"",""),
                    new CustomReportFields (1011, 0, "sizeid",           "尺码编码",    85,  EnumFieldSummany.None, "sizeid", true, true, false,"",""),
                    new CustomReportFields (1012, 0, "sizename",         "尺码名称",    85,  EnumFieldSummany.None, "sizename", true, true, false,"",""),
                    new CustomReportFields (1013, 0, "clothingid",       "货号",        85,  EnumFieldSummany.None, "clothingid", true, true, false,"",""),
                    new CustomReportFields (1014, 0, "nums",             "调整数量",    85,  EnumFieldSummany.Sum, "nums", true, true, false,"","")
                });
            }

            // Recovery lines with the same field names again.
            if (menuid == 1021021)
            {
                // Unlike the neighbouring allocation and adjustment lists, every entry here, nums
                // included, uses EnumFieldSummany.Last rather than Count, None and Sum. The
                // captions call the sending side the recovery warehouse and nums the recovered
                // quantity.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Last, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.Last, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "setdepotid",       "回收仓编码",  85,  EnumFieldSummany.Last, "setdepotid", true, true, false,"",""),
                    new CustomReportFields (1004, 0, "setdepotname",     "回收仓名称",  85,  EnumFieldSummany.Last, "setdepotname", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "getdepotid",       "区域仓编码",  85,  EnumFieldSummany.Last, "getdepotid", true, true, false,"",""),
                    new CustomReportFields (1006, 0, "getdepotname",     "区域仓名称",  85,  EnumFieldSummany.Last, "getdepotname", true, true, false,"",""),
                    new CustomReportFields (1007, 0, "styleid",          "款式编码",    85,  EnumFieldSummany.Last, "styleid", true, true, false,"",""),
                    new CustomReportFields (1008, 0, "stylename",        "款式名称",    85,  EnumFieldSummany.Last, "stylename", true, true, false,"",""),
                    new CustomReportFields (1009, 0, "colorid",          "颜色编码",    85,  EnumFieldSummany.Last, "colorid", true, true, false,"",""),
                    new CustomReportFields (1010, 0, "colorname",        "颜色名称",    85,  EnumFieldSummany.Last, "colorname", true, true, false,"",""),
                    new CustomReportFields (1011, 0, "sizeid",           "尺码编码",    85,  EnumFieldSummany.Last, "sizeid", true, true, false,"",""),
                    new CustomReportFields (1012, 0, "sizename",         "尺码名称",    85,  EnumFieldSummany.Last, "sizename", true, true, false,"",""),
                    new CustomReportFields (1013, 0, "clothingid",       "货号",        85,  EnumFieldSummany.Last, "clothingid", true, true, false,"",""),
                    new CustomReportFields (1014, 0, "nums",             "回收数量",    85,  EnumFieldSummany.Last, "nums", true, true, false,"","")
                });
            }

            // Item quantities without any depot columns.
            if (menuid == 6002402)
            {
                // Ten entries: status, style, colour, size, item number and quantity. The first
                // arguments jump from 1002 to 1007, so style through quantity keep the numbers
                // that the depot-bearing lists above give them.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Count, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.None, "states_text", true, true, false,"",""),
                    new CustomReportFields (1007, 0, "styleid",          "款式编码",    85,  EnumFieldSummany.None, "styleid", true, true, false,"",""),
                    new CustomReportFields (1008, 0, "stylename",        "款式名称",    85,  EnumFieldSummany.None, "stylename", true, true, false,"",""),
                    new CustomReportFields (1009, 0, "colorid",          "颜色编码",    85,  EnumFieldSummany.None, "colorid", true, true, false,"",""),
                    new CustomReportFields (1010, 0, "colorname",        "颜色名称",    85,  EnumFieldSummany.None, "colorname", true, true, false,"",""),
                    new CustomReportFields (1011, 0, "sizeid",           "尺码编码",    85,  EnumFieldSummany.None, "sizeid", true, true, false,"",""),
                    new CustomReportFields (1012, 0, "sizename",         "尺码名称",    85,  EnumFieldSummany.None, "sizename", true, true, false,"",""),
                    new CustomReportFields (1013, 0, "clothingid",       "货号",        85,  EnumFieldSummany.None, "clothingid", true, true, false,"",""),
                    new CustomReportFields (1014, 0, "nums",             "数量",        85,  EnumFieldSummany.Sum, "nums", true, true, false,"","")
                });
            }

            // Carton-level item quantities.
            if (menuid == 1023016)
            {
                // Like the list above, with boxid (carton number) as 1003 between the status
                // columns and the style columns. Eleven entries, with nums the only Sum.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Count, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.None, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "boxid",            "箱号",        85,  EnumFieldSummany.None, "boxid", true, true, false,"",""),
                    new CustomReportFields (1007, 0, "styleid",          "款式编码",    85,  EnumFieldSummany.None, "styleid", true, true, false,"",""),
                    new CustomReportFields (1008, 0, "stylename",        "款式名称",    85,  EnumFieldSummany.None, "stylename", true, true, false,"",""),
                    new CustomReportFields (1009, 0, "colorid",          "颜色编码",    85,  EnumFieldSummany.None, "colorid", true, true, false,"",""),
                    new CustomReportFields (1010, 0, "colorname",        "颜色名称",    85,  EnumFieldSummany.None, "colorname", true, true, false,"",""),
                    new CustomReportFields (1011, 0, "sizeid",           "尺码编码",    85,  EnumFieldSummany.None, "sizeid", true, true, false,"",""),
                    new CustomReportFields (1012, 0, "sizename",         "尺码名称",    85,  EnumFieldSummany.None, "sizename", true, true, false,"",""),
                    new CustomReportFields (1013, 0, "clothingid",       "货号",        85,  EnumFieldSummany.None, "clothingid", true, true, false,"",""),
                    new CustomReportFields (1014, 0, "nums",             "数量",        85,  EnumFieldSummany.Sum, "nums", true, true, false,"","")
                });
            }

            // Four ids share one list. The two captions that differ between them are decided by
            // the flag computed next.
            if (menuid == 110101501 || menuid == 110101502 || menuid == 110101503 || menuid == 110101504)
            {
                // True for 110101501 and 110101503, false for 110101502 and 110101504. For
                // 110101501 the depot column reads as the inbound warehouse and nums as inbound
                // quantity. For 110101502 they read as the return-to-factory warehouse and return
                // quantity. Only the captions change. The field names depotid and nums, and every
                // other argument, are the same for all four ids.
                bool isInStock = menuid == 110101501 || menuid == 110101503;

                // Supplier-based stock movement lines: supplier code and name, the depot with its
                // name, style, colour, size, barcode (tmid) and item number, then the quantity.
                // Compared with the other lists, states_text is wider here (130), tmid and
                // clothingid use 110, and nums is narrower at 60. Several entries share
                // first-argument values, such as 1003.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Count, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    130,  EnumFieldSummany.None, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "supplierid",       "供应商编号",  85,  EnumFieldSummany.None, "supplierid", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "suppliername",     "供应商名称",  85,  EnumFieldSummany.None, "suppliername", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "depotid",          isInStock ? "入库仓" : "退厂仓",  85,  EnumFieldSummany.None, "depotid", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "depotname",        "仓库名称",    85,  EnumFieldSummany.None, "depotname", true, true, false,"",""),
                    new CustomReportFields (1007, 0, "styleid",          "款式编码",    85,  EnumFieldSummany.None, "styleid", true, true, false,"",""),
                    new CustomReportFields (1008, 0, "stylename",        "款式名称",    85,  EnumFieldSummany.None, "stylename", true, true, false,"",""),
                    new CustomReportFields (1009, 0, "colorid",          "颜色编码",    85,  EnumFieldSummany.None, "colorid", true, true, false,"",""),
                    new CustomReportFields (1010, 0, "colorname",        "颜色名称",    85,  EnumFieldSummany.None, "colorname", true, true, false,"",""),
                    new CustomReportFields (1011, 0, "sizeid",           "尺码编码",    85,  EnumFieldSummany.None, "sizeid", true, true, false,"",""),
                    new CustomReportFields (1012, 0, "sizename",         "尺码名称",    85,  EnumFieldSummany.None, "sizename", true, true, false,"",""),
                    new CustomReportFields (1013, 0, "tmid",             "条码",        110,  EnumFieldSummany.None, "tmid", true, true, false,"",""),
                    new CustomReportFields (1013, 0, "clothingid",       "货号",        110,  EnumFieldSummany.None, "clothingid", true, true, false,"",""),
                    new CustomReportFields (1014, 0, "nums",             isInStock ? "入库数量" : "退厂数量",  60,  EnumFieldSummany.Sum, "nums", true, true, false,"","")
                });
            }

            // Allocation lines that also carry an allocation type.
            if (menuid == 6002403)
            {
                // Fifteen entries: itemtype (allocation type, 120) right after the status columns,
                // then the allocating warehouse and the region (code and name), style, colour,
                // size, item number, and allocation quantity summed.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Count, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.None, "states_text", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "itemtype",         "分货类型",    120,  EnumFieldSummany.None, "itemtype", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "setdepotid",       "分货仓编码",  85,  EnumFieldSummany.None, "setdepotid", true, true, false,"",""),
                    new CustomReportFields (1004, 0, "setdepotname",     "分货仓名称",  85,  EnumFieldSummany.None, "setdepotname", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "getdepotid",       "区域编码",    85,  EnumFieldSummany.None, "getdepotid", true, true, false,"",""),
                    new CustomReportFields (1006, 0, "getdepotname",     "区域名称",    85,  EnumFieldSummany.None, "getdepotname", true, true, false,"",""),
                    new CustomReportFields (1007, 0, "styleid",          "款式编码",    85,  EnumFieldSummany.None, "styleid", true, true, false,"",""),
                    new CustomReportFields (1008, 0, "stylename",        "款式名称",    85,  EnumFieldSummany.None, "stylename", true, true, false,"",""),
                    new CustomReportFields (1009, 0, "colorid",          "颜色编码",    85,  EnumFieldSummany.None, "colorid", true, true, false,"",""),
                    new CustomReportFields (1010, 0, "colorname",        "颜色名称",    85,  EnumFieldSummany.None, "colorname", true, true, false,"",""),
                    new CustomReportFields (1011, 0, "sizeid",           "尺码编码",    85,  EnumFieldSummany.None, "sizeid", true, true, false,"",""),
                    new CustomReportFields (1012, 0, "sizename",         "尺码名称",    85,  EnumFieldSummany.None, "sizename", true, true, false,"",""),
                    new CustomReportFields (1013, 0, "clothingid",       "货号",        85,  EnumFieldSummany.None, "clothingid", true, true, false,"",""),
                    new CustomReportFields (1014, 0, "nums",             "分货数量",    85,  EnumFieldSummany.Sum, "nums", true, true, false,"","")
                });
            }

            // Same allocation list as the one above without itemtype: fourteen entries, with
            // region captions for the receiving side.
            if (menuid == 6002451)
            {
                // Fields, order and summary modes match the 6002403 list apart from the missing
                // itemtype column. The two arrays are separate literals, so each has to be edited
                // on its own.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Count, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.None, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "setdepotid",       "分货仓编码",  85,  EnumFieldSummany.None, "setdepotid", true, true, false,"",""),
                    new CustomReportFields (1004, 0, "setdepotname",     "分货仓名称",  85,  EnumFieldSummany.None, "setdepotname", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "getdepotid",       "区域编码",    85,  EnumFieldSummany.None, "getdepotid", true, true, false,"",""),
                    new CustomReportFields (1006, 0, "getdepotname",     "区域名称",    85,  EnumFieldSummany.None, "getdepotname", true, true, false,"",""),
                    new CustomReportFields (1007, 0, "styleid",          "款式编码",    85,  EnumFieldSummany.None, "styleid", true, true, false,"",""),
                    new CustomReportFields (1008, 0, "stylename",        "款式名称",    85,  EnumFieldSummany.None, "stylename", true, true, false,"",""),
                    new CustomReportFields (1009, 0, "colorid",          "颜色编码",    85,  EnumFieldSummany.None, "colorid", true, true, false,"",""),
                    new CustomReportFields (1010, 0, "colorname",        "颜色名称",    85,  EnumFieldSummany.None, "colorname", true, true, false,"",""),
                    new CustomReportFields (1011, 0, "sizeid",           "尺码编码",    85,  EnumFieldSummany.None, "sizeid", true, true, false,"",""),
                    new CustomReportFields (1012, 0, "sizename",         "尺码名称",    85,  EnumFieldSummany.None, "sizename", true, true, false,"",""),
                    new CustomReportFields (1013, 0, "clothingid",       "货号",        85,  EnumFieldSummany.None, "clothingid", true, true, false,"",""),
                    new CustomReportFields (1014, 0, "nums",             "分货数量",    85,  EnumFieldSummany.Sum, "nums", true, true, false,"","")
                });
            }

            // Adjustment lines under another menu id.
            if (menuid == 6002406)
            {
                // Identical in fields, captions, summary modes and values to the list for 1021020:
                // shipping place, receiving place and adjusted quantity.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Count, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.None, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "setdepotid",       "发货地编码",  85,  EnumFieldSummany.None, "setdepotid", true, true, false,"",""),
                    new CustomReportFields (1004, 0, "setdepotname",     "发货地名称",  85,  EnumFieldSummany.None, "setdepotname", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "getdepotid",       "收货地编码",  85,  EnumFieldSummany.None, "getdepotid", true, true, false,"",""),
                    new CustomReportFields (1006, 0, "getdepotname",     "收货地名称",  85,  EnumFieldSummany.None, "getdepotname", true, true, false,"",""),
                    new CustomReportFields (1007, 0, "styleid",          "款式编码",    85,  EnumFieldSummany.None, "styleid", true, true, false,"",""),
                    new CustomReportFields (1008, 0, "stylename",        "款式名称",    85,  EnumFieldSummany.None, "stylename", true, true, false,"",""),
                    new CustomReportFields (1009, 0, "colorid",          "颜色编码",    85,  EnumFieldSummany.None, "colorid", true, true, false,"",""),
                    new CustomReportFields (1010, 0, "colorname",        "颜色名称",    85,  EnumFieldSummany.None, "colorname", true, true, false,"",""),
                    new CustomReportFields (1011, 0, "sizeid",           "尺码编码",    85,  EnumFieldSummany.None, "sizeid", true, true, false,"",""),
                    new CustomReportFields (1012, 0, "sizename",         "尺码名称",    85,  EnumFieldSummany.None, "sizename", true, true, false,"",""),
                    new CustomReportFields (1013, 0, "clothingid",       "货号",        85,  EnumFieldSummany.None, "clothingid", true, true, false,"",""),
                    new CustomReportFields (1014, 0, "nums",             "调整数量",    85,  EnumFieldSummany.Sum, "nums", true, true, false,"","")
                });
            }

            // Recovery lines with an allocation type.
            if (menuid == 6002405)
            {
                // itemtype first, then the recovery warehouse and the region (code and name),
                // style, colour, size, item number, and recovered quantity summed. Fifteen
                // entries, with Count on states and None elsewhere.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Count, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.None, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "itemtype",         "分货类型",    85,  EnumFieldSummany.None, "itemtype", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "setdepotid",       "回收仓编码",  85,  EnumFieldSummany.None, "setdepotid", true, true, false,"",""),
                    new CustomReportFields (1004, 0, "setdepotname",     "回收仓名称",  85,  EnumFieldSummany.None, "setdepotname", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "getdepotid",       "区域编码",    85,  EnumFieldSummany.None, "getdepotid", true, true, false,"",""),
                    new CustomReportFields (1006, 0, "getdepotname",     "区域名称",    85,  EnumFieldSummany.None, "getdepotname", true, true, false,"",""),
                    new CustomReportFields (1007, 0, "styleid",          "款式编码",    85,  EnumFieldSummany.None, "styleid", true, true, false,"",""),
                    new CustomReportFields (1008, 0, "stylename",        "款式名称",    85,  EnumFieldSummany.None, "stylename", true, true, false,"",""),
                    new CustomReportFields (1009, 0, "colorid",          "颜色编码",    85,  EnumFieldSummany.None, "colorid", true, true, false,"",""),
                    new CustomReportFields (1010, 0, "colorname",        "颜色名称",    85,  EnumFieldSummany.None, "colorname", true, true, false,"",""),
                    new CustomReportFields (1011, 0, "sizeid",           "尺码编码",    85,  EnumFieldSummany.None, "sizeid", true, true, false,"",""),
                    new CustomReportFields (1012, 0, "sizename",         "尺码名称",    85,  EnumFieldSummany.None, "sizename", true, true, false,"",""),
                    new CustomReportFields (1013, 0, "clothingid",       "货号",        85,  EnumFieldSummany.None, "clothingid", true, true, false,"",""),
                    new CustomReportFields (1014, 0, "nums",             "回收数量",    85,  EnumFieldSummany.Sum, "nums", true, true, false,"","")
                });
            }

            // Recovery lines without an allocation type.
            if (menuid == 6002452)
            {
                // Same as the 6002405 list without itemtype: fourteen entries, with nums captioned
                // recovered quantity and the only Sum column.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Count, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.None, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "setdepotid",       "回收仓编码",  85,  EnumFieldSummany.None, "setdepotid", true, true, false,"",""),
                    new CustomReportFields (1004, 0, "setdepotname",     "回收仓名称",  85,  EnumFieldSummany.None, "setdepotname", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "getdepotid",       "区域编码",    85,  EnumFieldSummany.None, "getdepotid", true, true, false,"",""),
                    new CustomReportFields (1006, 0, "getdepotname",     "区域名称",    85,  EnumFieldSummany.None, "getdepotname", true, true, false,"",""),
                    new CustomReportFields (1007, 0, "styleid",          "款式编码",    85,  EnumFieldSummany.None, "styleid", true, true, false,"",""),
                    new CustomReportFields (1008, 0, "stylename",        "款式名称",    85,  EnumFieldSummany.None, "stylename", true, true, false,"",""),
                    new CustomReportFields (1009, 0, "colorid",          "颜色编码",    85,  EnumFieldSummany.None, "colorid", true, true, false,"",""),
                    new CustomReportFields (1010, 0, "colorname",        "颜色名称",    85,  EnumFieldSummany.None, "colorname", true, true, false,"",""),
                    new CustomReportFields (1011, 0, "sizeid",           "尺码编码",    85,  EnumFieldSummany.None, "sizeid", true, true, false,"",""),
                    new CustomReportFields (1012, 0, "sizename",         "尺码名称",    85,  EnumFieldSummany.None, "sizename", true, true, false,"",""),
                    new CustomReportFields (1013, 0, "clothingid",       "货号",        85,  EnumFieldSummany.None, "clothingid", true, true, false,"",""),
                    new CustomReportFields (1014, 0, "nums",             "回收数量",    85,  EnumFieldSummany.Sum, "nums", true, true, false,"","")
                });
            }

            // Per-store monthly figures.
            if (menuid == 1101101)
            {
                // Store code and name followed by twelve columns, m1 to m12, captioned January to
                // December. Each month uses Sum, so every month column has its own summary. All
                // twelve month entries pass 1005 as the first argument.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Count, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.None, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "depotid",          "店铺编号",    85,  EnumFieldSummany.None, "depotid", true, true, false,"",""),
                    new CustomReportFields (1004, 0, "depotname",        "店铺名称",    85,  EnumFieldSummany.None, "depotname", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "m1",               "1月",         85,  EnumFieldSummany.Sum, "m1", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "m2",               "2月",         85,  EnumFieldSummany.Sum, "m2", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "m3",               "3月",         85,  EnumFieldSummany.Sum, "m3", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "m4",               "4月",         85,  EnumFieldSummany.Sum, "m4", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "m5",               "5月",         85,  EnumFieldSummany.Sum, "m5", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "m6",               "6月",         85,  EnumFieldSummany.Sum, "m6", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "m7",               "7月",         85,  EnumFieldSummany.Sum, "m7", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "m8",               "8月",         85,  EnumFieldSummany.Sum, "m8", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "m9",               "9月",         85,  EnumFieldSummany.Sum, "m9", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "m10",              "10月",        85,  EnumFieldSummany.Sum, "m10", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "m11",              "11月",        85,  EnumFieldSummany.Sum, "m11", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "m12",              "12月",        85,  EnumFieldSummany.Sum, "m12", true, true, false,"","")
                });
            }

            // Per-item adjustment list that starts directly with the item number and has no status
            // columns.
            if (menuid == 1101102)
            {
                // clothingid comes first with Count and 155 after the caption, and its seventh
                // argument is clothing_id with an underscore. s_name is captioned style-colour
                // number, and its seventh argument is stylename. nums uses None here rather than
                // the Sum it gets in most other lists.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "clothingid",           "款号",        155,  EnumFieldSummany.Count, "clothing_id", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "styleid",         "款式编号",  120,  EnumFieldSummany.None, "styleid", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "s_name",          "款色编号",  85,  EnumFieldSummany.None, "stylename", true, true, false,"",""), 
                    new CustomReportFields (1004, 0, "colorid",          "颜色编码",  85,  EnumFieldSummany.None, "colorid", true, true, false,"",""), 
                    new CustomReportFields (1005, 0, "colorname",          "颜色名称",  85,  EnumFieldSummany.None, "colorname", true, true, false,"",""), 
                    new CustomReportFields (1005, 0, "sizeid",          "尺码编码",  85,  EnumFieldSummany.None, "sizeid", true, true, false,"",""), 
                    new CustomReportFields (1005, 0, "nums",          "调整数量",  85,  EnumFieldSummany.None, "nums", true, true, false,"",""), 
                });
            }

            // Points redemption list, again without a states column.
            if (menuid == 1090024)
            {
                // states_text comes first, captioned import status, using Count and 155, with
                // clothing_id as its seventh argument. The remaining columns are style, points
                // required (centum), extra payment (s_price) and points-only redemption
                // (s_centum), all with None.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states_text",       "导入状态",       155,  EnumFieldSummany.Count, "clothing_id", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "styleid",       "款式编号",  120,  EnumFieldSummany.None, "styleid", true, true, false,"",""),
                    new CustomReportFields (1006, 0, "centum",        "兑换积分",  85,  EnumFieldSummany.None, "centum", true, true, false,"",""),
                    new CustomReportFields (1007, 0, "s_price",       "换购加钱",  85,  EnumFieldSummany.None, "s_price", true, true, false,"",""),
                    new CustomReportFields (1008, 0, "s_centum",       "纯积分换购",  85,  EnumFieldSummany.None, "s_centum", true, true, false,"",""),
                });
            }

            // Store plan amounts by date.
            if (menuid == 1101103)
            {
                // The first three entries (states, states_text, depotid) all use Count and 80. The
                // first arguments are not in list order here: 1006, then 1000, 1001, 1002, 1004,
                // 1005. After the store name come the planned amount (money, 65) and the date
                // (120).
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1006, 0, "states",           "状态",        80,  EnumFieldSummany.Count, "states", true, true, false,"",""),
                    new CustomReportFields (1000, 0, "states_text",      "状态描述",    80,  EnumFieldSummany.Count, "states_text", true, true, false,"",""),
                    new CustomReportFields (1001, 0, "depotid",          "店铺编号",    80,  EnumFieldSummany.Count, "depotid", true, true, false,"",""), 
                    new CustomReportFields (1002, 0, "s_name",          "店铺名称",     85,  EnumFieldSummany.None, "s_name", true, true, false,"",""), 
                    new CustomReportFields (1004, 0, "money",          "计划金额",      65,  EnumFieldSummany.None, "money", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "date",          "日期",      120,  EnumFieldSummany.None, "date", true, true, false,"","")
                });
            }

            // Stock warning limits per item, without status columns.
            if (menuid == 1020121)
            {
                // Like the 1101102 list, it starts with clothingid (Count, 155) and maps s_name to
                // stylename, but here s_name is captioned style name. showorder is captioned size.
                // It is followed by the upper and lower warning limits kc_up_nums and kc_dw_nums.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "clothingid",       "款号",        155,  EnumFieldSummany.Count, "clothing_id", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "styleid",          "款式编码",    120,  EnumFieldSummany.None, "styleid", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "s_name",           "款式名称",    85,  EnumFieldSummany.None, "stylename", true, true, false,"",""),
                    new CustomReportFields (1004, 0, "colorid",          "颜色编码",    85,  EnumFieldSummany.None, "colorid", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "colorname",        "颜色名称",    85,  EnumFieldSummany.None, "colorname", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "showorder",        "尺码",        85,  EnumFieldSummany.None, "showorder", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "kc_up_nums",       "警戒上限",    85,  EnumFieldSummany.None, "kc_up_nums", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "kc_dw_nums",       "警戒下限",    85,  EnumFieldSummany.None, "kc_dw_nums", true, true, false,"","")
                });
            }

            // Monthly style settlement prices.
            if (menuid == 6001700)
            {
                // set_yearmonth (year-month), style code and name, and settlement price after the
                // status columns. The last two entries both pass 1005 as the first argument.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Count, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.None, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "set_yearmonth",          "年月",    85,  EnumFieldSummany.None, "set_yearmonth", true, true, false,"",""), 
                    new CustomReportFields (1004, 0, "styleid",          "款式编号",    85,  EnumFieldSummany.None, "styleid", true, true, false,"",""), 
                    new CustomReportFields (1005, 0, "stylename",           "款式名称",    85,  EnumFieldSummany.None, "stylename", true, true, false,"",""), 
                    new CustomReportFields (1005, 0, "s_price",           "结算价",    85,  EnumFieldSummany.None, "s_price", true, true, false,"",""), 
                });
            }

            // Per-store monthly commission rates.
            if (menuid == 6002010)
            {
                // Eight entries: year-month, store code and name, style code and name, and rate
                // captioned commission ratio, with first arguments 1001 to 1008 in order.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Count, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.None, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "set_yearmonth",    "年月",        85,  EnumFieldSummany.None, "set_yearmonth", true, true, false,"",""),
                    new CustomReportFields (1004, 0, "depotid",          "店铺编号",    85,  EnumFieldSummany.None, "depotid", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "depotname",        "店铺名称",    85,  EnumFieldSummany.None, "depotname", true, true, false,"",""),
                    new CustomReportFields (1006, 0, "styleid",          "款式编号",    85,  EnumFieldSummany.None, "styleid", true, true, false,"",""),
                    new CustomReportFields (1007, 0, "stylename",        "款式名称",    85,  EnumFieldSummany.None, "stylename", true, true, false,"",""),
                    new CustomReportFields (1008, 0, "rate",             "提成比例",    85,  EnumFieldSummany.None, "rate", true, true, false,"","")
                });
            }

            // Monthly commission rates per settlement party.
            if (menuid == 6002200)
            {
                // Same layout as the per-store commission list, with merchantid and merchantname
                // in place of depotid and depotname. The first arguments again run 1001 to 1008.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Count, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.None, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "set_yearmonth",    "年月",        85,  EnumFieldSummany.None, "set_yearmonth", true, true, false,"",""),
                    new CustomReportFields (1004, 0, "merchantid",       "结算方编号",  85,  EnumFieldSummany.None, "merchantid", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "merchantname",     "结算方名称",  85,  EnumFieldSummany.None, "merchantname", true, true, false,"",""),
                    new CustomReportFields (1006, 0, "styleid",          "款式编号",    85,  EnumFieldSummany.None, "styleid", true, true, false,"",""),
                    new CustomReportFields (1007, 0, "stylename",        "款式名称",    85,  EnumFieldSummany.None, "stylename", true, true, false,"",""),
                    new CustomReportFields (1008, 0, "rate",             "提成比例",    85,  EnumFieldSummany.None, "rate", true, true, false,"","")
                });
            }

            // Daily commission rates.
            if (menuid == 6002203)
            {
                // set_day (date) in place of a year-month, no store or party columns, then style
                // and rate. The first arguments jump from 1003 to 1006, matching the numbers the
                // two monthly commission lists give style and rate.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Count, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.None, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "set_day",          "日期",        85,  EnumFieldSummany.None, "set_day", true, true, false,"",""),
                    new CustomReportFields (1006, 0, "styleid",          "款式编号",    85,  EnumFieldSummany.None, "styleid", true, true, false,"",""),
                    new CustomReportFields (1007, 0, "stylename",        "款式名称",    85,  EnumFieldSummany.None, "stylename", true, true, false,"",""),
                    new CustomReportFields (1008, 0, "rate",             "提成比例",    85,  EnumFieldSummany.None, "rate", true, true, false,"","")
                });
            }

            // Latest return dates per style.
            if (menuid == 6002503)
            {
                // Two date columns, nums_enddate and sums_enddate, captioned latest return date by
                // quantity and by amount. Both use 130, wider than the usual 85.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Count, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.None, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "styleid",          "款式编号",    85,  EnumFieldSummany.None, "styleid", true, true, false,"",""),
                    new CustomReportFields (1004, 0, "stylename",        "款式名称",    85,  EnumFieldSummany.None, "stylename", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "nums_enddate",     "最迟退货日期(数量)",  130,  EnumFieldSummany.None, "nums_enddate", true, true, false,"",""),
                    new CustomReportFields (1006, 0, "sums_enddate",     "最迟退货日期(金额)",  130,  EnumFieldSummany.None, "sums_enddate", true, true, false,"","")
                });
            }

            // Monthly style list without prices.
            if (menuid == 6001701)
            {
                // Five entries: status columns, year-month, and style code and name.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Count, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.None, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "set_yearmonth",    "年月",        85,  EnumFieldSummany.None, "set_yearmonth", true, true, false,"",""),
                    new CustomReportFields (1004, 0, "styleid",          "款式编号",    85,  EnumFieldSummany.None, "styleid", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "stylename",        "款式名称",    85,  EnumFieldSummany.None, "stylename", true, true, false,"","")
                });
            }

            // Style-only list.
            if (menuid == 6001706)
            {
                // Four entries: the status columns and the style code and name, nothing else.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Count, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.None, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "styleid",          "款式编号",    85,  EnumFieldSummany.None, "styleid", true, true, false,"",""),
                    new CustomReportFields (1004, 0, "stylename",        "款式名称",    85,  EnumFieldSummany.None, "stylename", true, true, false,"","")
                });
            }

            //经销商期初账款
            if (menuid == 1081033 || menuid == 1081034)
            {
                // Dealer opening balances, shared by two ids: dealer id and name, collection
                // method, summary, amount due, amount received and remark. Several entries use Sum
                // here, yfsums and yssums among them. mch_sup_dpt_id and merchant_name both pass
                // 1003 as the first argument.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Count, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.None, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "mch_sup_dpt_id",          "经销商",    85,  EnumFieldSummany.None, "mch_sup_dpt_id", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "merchant_name",          "经销商名称",    85,  EnumFieldSummany.None, "merchant_name", true, true, false,"",""),
                    new CustomReportFields (1004, 0, "st_sk_type",          "收款方式",    85,  EnumFieldSummany.None, "st_sk_type", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "st_zy",          "摘要",    75,  EnumFieldSummany.Sum, "st_zy", true, true, false,"",""),
                    new CustomReportFields (1006, 0, "yfsums",          "应收",    75,  EnumFieldSummany.Sum, "yfsums", true, true, false,"",""),
                    new CustomReportFields (1007, 0, "yssums",          "已收",    75,  EnumFieldSummany.Sum, "yssums", true, true, false,"",""),
                    new CustomReportFields (1008, 0, "comment",          "备注",    90,  EnumFieldSummany.Sum, "comment", true, true, false,"","")
                });
            }

            //店铺小类折扣导入
            if (menuid == 1081029)
            {
                // Store minor-class discount import: style and colour codes, then discount and
                // settlement price, both using Sum. This list matches the one for 1081045 at the
                // end of the method entry for entry.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Count, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.None, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "styleid",          "款式编码",    85,  EnumFieldSummany.None, "styleid", true, true, false,"",""),
                    new CustomReportFields (1004, 0, "colorid",          "颜色编码",    85,  EnumFieldSummany.None, "colorid", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "discount",          "折扣",    85,  EnumFieldSummany.Sum, "discount", true, true, false,"",""),
                    new CustomReportFields (1006, 0, "s_price",          "结算价",    85,  EnumFieldSummany.Sum, "s_price", true, true, false,"",""),
                });
            }

            //货号吊牌调整
            if (menuid == 1010042)
            {
                // Item tag adjustment: item number, style, colour, size, th_code captioned old
                // item number, and a remark. Eight entries, with Count on states and None on the
                // rest.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Count, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.None, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "clothingid",          "货号",    85,  EnumFieldSummany.None, "clothingid", true, true, false,"",""), 
                    new CustomReportFields (1004, 0, "styleid",          "款式编号",    85,  EnumFieldSummany.None, "styleid", true, true, false,"",""), 
                    new CustomReportFields (1005, 0, "colorid",          "颜色",    85,  EnumFieldSummany.None, "colorid", true, true, false,"",""), 
                    new CustomReportFields (1006, 0, "sizeid",          "尺码",    85,  EnumFieldSummany.None, "sizeid", true, true, false,"",""), 
                    new CustomReportFields (1007, 0, "th_code",          "旧货号",    85,  EnumFieldSummany.None, "th_code", true, true, false,"",""), 
                    new CustomReportFields (1008, 0, "comment",          "备注",    85,  EnumFieldSummany.None, "comment", true, true, false,"",""), 
                });
            }

            //箱号回收
            if (menuid == 1021025)
            {
                // Carton recovery lines under 1021025: the regional warehouse as sender and the
                // receiving place, then style, colour, size, item number, and nums captioned
                // allocation quantity and summed.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Count, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.None, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "setdepotid",      "区域仓编码",    85,  EnumFieldSummany.None, "setdepotid", true, true, false,"",""),
                    new CustomReportFields (1004, 0, "setdepotname",    "区域仓名称",    85,  EnumFieldSummany.None, "setdepotname", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "getdepotid",      "收货地编码",    85,  EnumFieldSummany.None, "getdepotid", true, true, false,"",""),
                    new CustomReportFields (1006, 0, "getdepotname",    "收货地名称",    85,  EnumFieldSummany.None, "getdepotname", true, true, false,"",""),
                    new CustomReportFields (1007, 0, "styleid",         "款式编码",    85,  EnumFieldSummany.None, "styleid", true, true, false,"",""), 
                    new CustomReportFields (1008, 0, "stylename",         "款式名称",    85,  EnumFieldSummany.None, "stylename", true, true, false,"",""), 
                    new CustomReportFields (1009, 0, "colorid",         "颜色编码",    85,  EnumFieldSummany.None, "colorid", true, true, false,"",""), 
                    new CustomReportFields (1010, 0, "colorname",         "颜色名称",    85,  EnumFieldSummany.None, "colorname", true, true, false,"",""), 
                    new CustomReportFields (1011, 0, "sizeid",         "尺码编码",    85,  EnumFieldSummany.None, "sizeid", true, true, false,"",""), 
                    new CustomReportFields (1012, 0, "sizename",         "尺码名称",    85,  EnumFieldSummany.None, "sizename", true, true, false,"",""), 
                    new CustomReportFields (1013, 0, "clothingid",         "货号",    85,  EnumFieldSummany.None, "clothingid", true, true, false,"",""), 
                    new CustomReportFields (1014, 0, "nums",         "分货数量",    85,  EnumFieldSummany.Sum, "nums", true, true, false,"","")
                });
            }

            //箱号回收
            if (menuid == 6002404)
            {
                // Second carton recovery list: itemtype, then regioncode and regionname in place
                // of the sending warehouse, followed by the receiving place and the usual item
                // columns. Its field names differ from the 1021025 list even though both carry the
                // same comment above them.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Count, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.None, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "itemtype",      "分货类型",    85,  EnumFieldSummany.None, "itemtype", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "regioncode",      "区域编码",    85,  EnumFieldSummany.None, "regioncode", true, true, false,"",""),
                    new CustomReportFields (1004, 0, "regionname",    "区域名称",    85,  EnumFieldSummany.None, "regionname", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "getdepotid",      "收货地编码",    85,  EnumFieldSummany.None, "getdepotid", true, true, false,"",""),
                    new CustomReportFields (1006, 0, "getdepotname",    "收货地名称",    85,  EnumFieldSummany.None, "getdepotname", true, true, false,"",""),
                    new CustomReportFields (1007, 0, "styleid",         "款式编码",    85,  EnumFieldSummany.None, "styleid", true, true, false,"",""), 
                    new CustomReportFields (1008, 0, "stylename",         "款式名称",    85,  EnumFieldSummany.None, "stylename", true, true, false,"",""), 
                    new CustomReportFields (1009, 0, "colorid",         "颜色编码",    85,  EnumFieldSummany.None, "colorid", true, true, false,"",""), 
                    new CustomReportFields (1010, 0, "colorname",         "颜色名称",    85,  EnumFieldSummany.None, "colorname", true, true, false,"",""), 
                    new CustomReportFields (1011, 0, "sizeid",         "尺码编码",    85,  EnumFieldSummany.None, "sizeid", true, true, false,"",""), 
                    new CustomReportFields (1012, 0, "sizename",         "尺码名称",    85,  EnumFieldSummany.None, "sizename", true, true, false,"",""), 
                    new CustomReportFields (1013, 0, "clothingid",         "货号",    85,  EnumFieldSummany.None, "clothingid", true, true, false,"",""), 
                    new CustomReportFields (1014, 0, "nums",         "分货数量",    85,  EnumFieldSummany.Sum, "nums", true, true, false,"","")
                });
            }

            //货号更新
            if (menuid == 1010045)
            {
                // Item update list: item number, old item number (oldclothing), style, colour and
                // size codes and names, then thirty free label columns, label_1 to label_30,
                // captioned label 1 to label 30. That is forty entries in total. states and
                // states_text pass styleid as their seventh argument here.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Count, "styleid", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.None, "styleid", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "clothingid",          "货号",    85,  EnumFieldSummany.None, "clothingid", true, true, false,"",""),
                    new CustomReportFields (1004, 0, "oldclothing",          "旧货号",    85,  EnumFieldSummany.None, "oldclothing", true, true, false,"",""), 
                    new CustomReportFields (1005, 0, "styleid",          "款式编码",    85,  EnumFieldSummany.None, "styleid", true, true, false,"",""), 
                    new CustomReportFields (1006, 0, "style_name",          "款式名称",    85,  EnumFieldSummany.None, "style_name", true, true, false,"",""), 
                    new CustomReportFields (1007, 0, "colorid",          "颜色编码",    85,  EnumFieldSummany.None, "colorid", true, true, false,"",""), 
                    new CustomReportFields (1008, 0, "colorname",          "颜色名称",    85,  EnumFieldSummany.None, "colorname", true, true, false,"",""), 
                    new CustomReportFields (1009, 0, "sizeid",          "尺码编码",    85,  EnumFieldSummany.None, "sizeid", true, true, false,"",""), 
                    new CustomReportFields (1010, 0, "sizename",          "尺码名称",    85,  EnumFieldSummany.None, "sizename", true, true, false,"",""),
                    new CustomReportFields (1018, 0, "label_1",          "标签1",    85,  EnumFieldSummany.None, "label_1", true, true, false,"",""),
                    new CustomReportFields (1019, 0, "label_2",          "标签2",    85,  EnumFieldSummany.None, "label_2", true, true, false,"",""),
                    new CustomReportFields (1020, 0, "label_3",          "标签3",    85,  EnumFieldSummany.None, "label_3", true, true, false,"",""),
                    new CustomReportFields (1021, 0, "label_4",          "标签4",    85,  EnumFieldSummany.None, "label_4", true, true, false,"",""),
                    new CustomReportFields (1022, 0, "label_5",          "标签5",    85,  EnumFieldSummany.None, "label_5", true, true, false,"",""),
                    new CustomReportFields (1023, 0, "label_6",          "标签6",    85,  EnumFieldSummany.None, "label_6", true, true, false,"",""),
                    new CustomReportFields (1024, 0, "label_7",          "标签7",    85,  EnumFieldSummany.None, "label_7", true, true, false,"",""),
                    new CustomReportFields (1025, 0, "label_8",          "标签8",    85,  EnumFieldSummany.None, "label_8", true, true, false,"",""),
                    new CustomReportFields (1026, 0, "label_9",          "标签9",    85,  EnumFieldSummany.None, "label_9", true, true, false,"",""),
                    new CustomReportFields (1027, 0, "label_10",          "标签10",    85,  EnumFieldSummany.None, "label_10", true, true, false,"",""),
                    new CustomReportFields (1028, 0, "label_11",          "标签11",    85,  EnumFieldSummany.None, "label_11", true, true, false,"",""),
                    new CustomReportFields (1007, 0, "label_12",          "标签12",    85,  EnumFieldSummany.None, "label_12", true, true, false,"",""),
                    new CustomReportFields (1029, 0, "label_13",          "标签13",    85,  EnumFieldSummany.None, "label_13", true, true, false,"",""),
                    new CustomReportFields (1030, 0, "label_14",          "标签14",    85,  EnumFieldSummany.None, "label_14", true, true, false,"",""),
                    new CustomReportFields (1031, 0, "label_15",          "标签15",    85,  EnumFieldSummany.None, "label_15", true, true, false,"",""),
                    new CustomReportFields (1032, 0, "label_16",          "标签16",    85,  EnumFieldSummany.None, "label_16", true, true, false,"",""),
                    new CustomReportFields (1033, 0, "label_17",          "标签17",    85,  EnumFieldSummany.None, "label_17", true, true, false,"",""),
                    new CustomReportFields (1034, 0, "label_18",          "标签18",    85,  EnumFieldSummany.None, "label_18", true, true, false,"","") ,
                    new CustomReportFields (1035, 0, "label_19",          "标签19",    85,  EnumFieldSummany.None, "label_19", true, true, false,"","") ,
                    new CustomReportFields (1035, 0, "label_20",          "标签20",    85,  EnumFieldSummany.None, "label_20", true, true, false,"",""),
                    new CustomReportFields (1035, 0, "label_21",          "标签21",    85,  EnumFieldSummany.None, "label_21", true, true, false,"",""),
                    new CustomReportFields (1035, 0, "label_22",          "标签22",    85,  EnumFieldSummany.None, "label_22", true, true, false,"",""),
                    new CustomReportFields (1035, 0, "label_23",          "标签23",    85,  EnumFieldSummany.None, "label_23", true, true, false,"",""),
                    new CustomReportFields (1035, 0, "label_24",          "标签24",    85,  EnumFieldSummany.None, "label_24", true, true, false,"",""),
                    new CustomReportFields (1035, 0, "label_25",          "标签25",    85,  EnumFieldSummany.None, "label_25", true, true, false,"",""),
                    new CustomReportFields (1035, 0, "label_26",          "标签26",    85,  EnumFieldSummany.None, "label_26", true, true, false,"",""),
                    new CustomReportFields (1035, 0, "label_27",          "标签27",    85,  EnumFieldSummany.None, "label_27", true, true, false,"",""),
                    new CustomReportFields (1035, 0, "label_28",          "标签28",    85,  EnumFieldSummany.None, "label_28", true, true, false,"",""),
                    new CustomReportFields (1035, 0, "label_29",          "标签29",    85,  EnumFieldSummany.None, "label_29", true, true, false,"",""),
                    new CustomReportFields (1035, 0, "label_30",          "标签30",    85,  EnumFieldSummany.None, "label_30", true, true, false,"","")   
                });
            }

            //款式
            if (menuid == 1010014)
            {
                // Style base data with prices. styleid carries Count with 155, and states_text is
                // 100 instead of 120. After brand, year, season and the major and minor classes
                // come planned and actual cost, original and current retail price, and original
                // and current wholesale price, all with None.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Last, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    100,  EnumFieldSummany.Last, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "styleid",          "款式编码",    155,  EnumFieldSummany.Count, "styleid", true, true, false,"",""),
                    new CustomReportFields (1004, 0, "style_name",       "款式名称",    85,  EnumFieldSummany.None, "style_name", true, true, false,"",""), 
                    new CustomReportFields (1005, 0, "helpid",           "助记码",      85,  EnumFieldSummany.None, "helpid", true, true, false,"",""),
                    new CustomReportFields (1006, 0, "brand_name",       "品牌",        85,  EnumFieldSummany.None, "brand_name", true, true, false,"",""),
                    new CustomReportFields (1007, 0, "st_year",          "年份",        85,  EnumFieldSummany.None, "st_year", true, true, false,"",""),
                    new CustomReportFields (1008, 0, "st_month",         "季节",        85,  EnumFieldSummany.None, "st_month", true, true, false,"",""),
                    new CustomReportFields (1009, 0, "st_dl",            "大类",        85,  EnumFieldSummany.None, "st_dl", true, true, false,"",""),
                    new CustomReportFields (1010, 0, "st_xl",            "小类",        85,  EnumFieldSummany.None, "st_xl", true, true, false,"",""),
                    new CustomReportFields (1011, 0, "h_cost",           "计划成本",    85,  EnumFieldSummany.None, "h_cost", true, true, false,"",""), 
                    new CustomReportFields (1012, 0, "j_cost",           "实际成本",    85,  EnumFieldSummany.None, "j_cost", true, true, false,"",""),
                    new CustomReportFields (1013, 0, "j_price",          "零售原价",    85,  EnumFieldSummany.None, "j_price", true, true, false,"",""),
                    new CustomReportFields (1014, 0, "x_price",          "零售现价",    85,  EnumFieldSummany.None, "x_price", true, true, false,"",""),
                    new CustomReportFields (1015, 0, "pj_price",         "批发原价",    85,  EnumFieldSummany.None, "pj_price", true, true, false,"",""),
                    new CustomReportFields (1016, 0, "px_price",         "批发现价",    85,  EnumFieldSummany.None, "px_price", true, true, false,"",""), 
                });
            }
            //品牌供应商
            if (menuid == 1010009)
            {
                // Brand and supplier type list: code, captioned type number, has type as its
                // seventh argument and uses Count. It is followed by name (150), showorder (80)
                // and comment (280), which vary more than most lists in this method.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Last, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.Last, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "code",          "类型编号",    100,  EnumFieldSummany.Count, "type", true, true, false,"",""),
                    new CustomReportFields (1004, 0, "name",          "名称",    150,  EnumFieldSummany.None, "name", true, true, false,"",""), 
                    new CustomReportFields (1005, 0, "showorder",          "显示次序",    80,  EnumFieldSummany.None, "showorder", true, true, false,"",""),
                    new CustomReportFields (1006, 0, "comment",           "描述",    280,  EnumFieldSummany.None, "comment", true, true, false,"","")
                });
            }

            // Same item swap columns as the 1010035 list, written as a separate array.
            if (menuid == 1010048)
            {
                // Five entries, with dp_nums again paired with nums as its seventh argument and
                // summed.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Count, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.None, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "clothingid",       "发货货号",    85,  EnumFieldSummany.None, "clothingid", true, true, false,"",""),
                    new CustomReportFields (1004, 0, "dp_clothingid",    "搭配货号",    85,  EnumFieldSummany.None, "dp_clothingid", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "dp_nums",          "搭配数量",    85,  EnumFieldSummany.Sum, "nums", true, true, false,"","")
                });
            }

            //物流单导入
            if (menuid == 1021003 || menuid == 1021012)
            {
                // Logistics list for two ids: bill (175, with code as its seventh argument),
                // express number, carrier, send time, receiving company, recipient, phone,
                // address, cartons, payment method, remark, freight and piece count. All use None
                // apart from states.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Count, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.None, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "bill",          "单号",    175,  EnumFieldSummany.None, "code", true, true, false,"",""), 
                    new CustomReportFields (1004, 0, "exp_number",          "快递单号",    85,  EnumFieldSummany.None, "exp_number", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "exp_name",          "快递公司",    85,  EnumFieldSummany.None, "exp_name", true, true, false,"",""), 
                    new CustomReportFields (1006, 0, "set_date",          "寄件时间",    85,  EnumFieldSummany.None, "set_date", true, true, false,"",""), 
                    new CustomReportFields (1007, 0, "get_company",          "收件公司",    85,  EnumFieldSummany.None, "get_company", true, true, false,"",""), 
                    new CustomReportFields (1008, 0, "get_name",         "收件人",    85,  EnumFieldSummany.None, "get_name", true, true, false,"",""), 
                    new CustomReportFields (1009, 0, "get_phone",         "联系电话",    85,  EnumFieldSummany.None, "get_phone", true, true, false,"",""), 
                    new CustomReportFields (1010, 0, "get_address",          "收件地址",    85,  EnumFieldSummany.None, "get_address", true, true, false,"",""), 
                    new CustomReportFields (1011, 0, "exp_cartons",          "箱数",    85,  EnumFieldSummany.None, "exp_cartons", true, true, false,"",""), 
                    new CustomReportFields (1012, 0, "exp_fkfs",          "付款方式",    85,  EnumFieldSummany.None, "exp_fkfs", true, true, false,"",""), 
                    new CustomReportFields (1013, 0, "comment",          "备注信息",    85,  EnumFieldSummany.None, "comment", true, true, false,"",""), 
                    new CustomReportFields (1014, 0, "exp_extra",          "运费",    85,  EnumFieldSummany.None, "exp_extra", true, true, false,"",""), 
                    new CustomReportFields (1015, 0, "exp_nums",          "件数",    85,  EnumFieldSummany.None, "exp_nums", true, true, false,"","")
                });
            }

            //会员充值导入
            if (menuid == 1090017)
            {
                // Member top-up import: card number, top-up amount (balance), bonus amount
                // (waysums) and remark after the status columns, all using Last.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Last, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.Last, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "vipcode",          "会员卡号",    85,  EnumFieldSummany.Last, "vipcode", true, true, false,"",""),
                    new CustomReportFields (1004, 0, "balance",          "充值金额",    85,  EnumFieldSummany.Last, "balance", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "waysums",          "赠送金额",    85,  EnumFieldSummany.Last, "waysums", true, true, false,"",""),
                    new CustomReportFields (1006, 0, "comment",          "备注",    85,  EnumFieldSummany.Last, "waysums", true, true, false,"","")
                });
            }

            //期初应付账款
            if (menuid == 1081004)
            {
                // Opening payables per supplier: supplier code and name, payment method and date,
                // bill, account, subject code and name, summary, amount payable and amount paid
                // (both Sum), remark and detail remark. Unlike the receivables list for 1081023,
                // the ninth argument stays false on the summed columns.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Count, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.None, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "supplierid",          "供应商编号",    85,  EnumFieldSummany.None, "supplierid", true, true, false,"",""),
                    new CustomReportFields (1004, 0, "supplier_name",          "供应商名称",    85,  EnumFieldSummany.None, "supplier_name", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "set_fktype",          "付款方式",    85,  EnumFieldSummany.None, "set_fktype", true, true, false,"",""),
                    new CustomReportFields (1006, 0, "set_date",          "付款日期",    85,  EnumFieldSummany.None, "set_date", true, true, false,"",""),
                    new CustomReportFields (1007, 0, "bill",          "账单编号",    85,  EnumFieldSummany.None, "bill", true, true, false,"",""),
                    new CustomReportFields (1008, 0, "account_name",          "账户名称",    85,  EnumFieldSummany.None, "account_name", true, true, false,"",""),
                    new CustomReportFields (1009, 0, "st_km_code",          "科目编号",    75,  EnumFieldSummany.None, "st_km_code", true, true, false,"",""),
                    new CustomReportFields (1010, 0, "st_km_name",          "科目名称",    75,  EnumFieldSummany.None, "st_km_name", true, true, false,"",""),
                    new CustomReportFields (1011, 0, "st_zy",          "摘要",    75,  EnumFieldSummany.None, "st_zy", true, true, false,"",""),
                    new CustomReportFields (1012, 0, "yfsums",          "应付金额",    75,  EnumFieldSummany.Sum, "yfsums", true, true, false,"",""),
                    new CustomReportFields (1013, 0, "yssums",          "已付金额",    75,  EnumFieldSummany.Sum, "yssums", true, true, false,"",""),
                    new CustomReportFields (1014, 0, "comment",          "备注",    90,  EnumFieldSummany.None, "comment", true, true, false,"",""),
                    new CustomReportFields (1015, 0, "sub_comment",          "明细备注",    90,  EnumFieldSummany.None, "sub_comment", true, true, false,"","")
                });
            }

            //条码信息调整
            if (menuid == 1010050)
            {
                // Barcode information adjustment: item number, style, colour and size codes and
                // names, and oldclothingid last. Ten entries, with 120 after the caption on every
                // one.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Count, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.None, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "clothingid",          "货号",    120,  EnumFieldSummany.None, "clothingid", true, true, false,"",""),
                    new CustomReportFields (1004, 0, "styleid",         "款式编码",    120,  EnumFieldSummany.None, "clothingid", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "style_name",         "款式名称",    120,  EnumFieldSummany.None, "clothingid", true, true, false,"",""),
                    new CustomReportFields (1006, 0, "colorid",         "颜色编号",    120,  EnumFieldSummany.None, "clothingid", true, true, false,"",""),
                    new CustomReportFields (1007, 0, "color_name",         "颜色名称",    120,  EnumFieldSummany.None, "clothingid", true, true, false,"",""),
                    new CustomReportFields (1008, 0, "sizeid",         "尺码编号",    120,  EnumFieldSummany.None, "clothingid", true, true, false,"",""),
                    new CustomReportFields (1009, 0, "size_name",         "尺码名称",    120,  EnumFieldSummany.None, "clothingid", true, true, false,"",""),
                    new CustomReportFields (1010, 0, "oldclothingid",          "   ",    120,  EnumFieldSummany.None, "oldclothingid", true, true, false,"","")
                });
            }

            //供应商统一结算价格导入
            if (menuid == 1081045)
            {
                // Supplier unified settlement price: the same six entries as the store minor-class
                // discount list, with discount and settlement price summed.
                querFields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields (1001, 0, "states",           "状态",        70,  EnumFieldSummany.Count, "states", true, true, false,"",""),
                    new CustomReportFields (1002, 0, "states_text",      "状态描述",    120,  EnumFieldSummany.None, "states_text", true, true, false,"",""),
                    new CustomReportFields (1003, 0, "styleid",          "款式编码",    85,  EnumFieldSummany.None, "styleid", true, true, false,"",""),
                    new CustomReportFields (1004, 0, "colorid",          "颜色编码",    85,  EnumFieldSummany.None, "colorid", true, true, false,"",""),
                    new CustomReportFields (1005, 0, "discount",          "折扣",    85,  EnumFieldSummany.Sum, "discount", true, true, false,"",""),
                    new CustomReportFields (1006, 0, "s_price",          "结算价",    85,  EnumFieldSummany.Sum, "s_price", true, true, false,"",""),
                });
            }

            // Serialization happens once, after every menu test, so the caller receives whatever
            // the matched block appended. An unmatched id yields the serialized empty collection.
            // The generic argument names CustomReportFieldsArray explicitly as the type to
            // serialize.
            resEntity.Data = JsonHelper.ModelToJson<CustomReportFieldsArray>(querFields);

            // The entity is returned whether or not any columns were added. Nothing in this method
            // marks an unknown menu id as an error.
            return resEntity;
        }
    }
}
