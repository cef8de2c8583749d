/*
 * Builds a style-data report in two steps: GetReport describes the report and its filters, and
 * Query returns the rows for the chosen grouping. GetReport fills a DefineReportRegister, adds a
 * free-text filter and a grouping combo whose options come from get_filter_dtype, and serialises
 * the register to JSON. Query reads the chosen grouping string and picks one of three
 * DAStyleReport calls and one of three column builders. It returns a "select * from" text, the
 * column list as JSON and the key column name. The three builders share one trimming rule: cost
 * columns are dropped without the cost-view power, and the supplier column is dropped for supplier
 * users when system parameter P1002023 is true.
 */
using System.Collections.Generic;
using System.Data;
using Cloud.Public.Entity;
using Cloud.Public;
using RENVAREX.DefineReport.DataAccess;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// The attribute strings on the class and on GetReport are labels and keys read by the hosting
    /// framework; the class inherits base.Get and this.self from BaseBusiness, which Query and the
    /// field builders rely on for request parameters, user context and the report database.
    /// </summary>
    [ApiAttr("款式资料查询")]
    public class BLStyleReport : BaseBusiness
    {
        /// <summary>
        /// Returns only the report description, not data: the register object is turned into JSON
        /// and placed in result.Data, with no database access here.
        /// </summary>
        [ApiAttr("report.define.style.get", "注册款式资料查询报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity result = new CloudDataEntity();
            DefineReportRegister register = new DefineReportRegister();
            // StyleFieldName and ColorFieldName name the row columns that carry the style and
            // colour codes; "styleid" appears in all three column lists, while "colorid" appears
            // in the style+colour and clothing lists and the per-style list uses "tb_colorid"
            // instead.
            register.ShowStyleImage = true;
            register.StyleFieldName = "styleid";
            register.ColorFieldName = "colorid";
            // Marked as a basic-data report, and View is the sole power added, so no other
            // operations are registered for it.
            register.report_type = EnumDefineReport.BasicData;
            register.AddPower(EnumDefinePower.View);
            // Two filters: filter_code is an edit box, and filter_attr is a custom combo fed by
            // get_filter_dtype; its fifth argument is the same string as the first option and as
            // the first branch tested in Query, so the per-style grouping is the one the combo
            // starts from.
            register.AddFilter(new DefineReportParam[]{new DefineReportParam(EnumDefineParam.Edit, "filter_code", "关键字搜索", "", "", null, true), new DefineReportParam(EnumDefineParam.CustomCombox, "filter_attr", "汇总方式", "默认", "按款式汇总方式", get_filter_dtype(), true)});
            // The string matches the name of the Query method in this class; renaming either one
            // without the other breaks the link between this description and the data call.
            register.report_query = "Query";
            // The whole register, filters and powers included, is serialised with JsonHelper into
            // Data; MessageInfo and Value are left as constructed.
            result.Data = JsonHelper.ModelToJson(register);
            return result;
        }

        /// <summary>
        /// Column list for the per-style grouping; Query serialises it into MessageInfo next to the
        /// rows from GetStyleInfo, so its names must match the columns that call's source returns.
        /// </summary>
        private List<CloudFieldEntity> get_report_spu_fields()
        {
            List<CloudFieldEntity> output = new List<CloudFieldEntity>();
            // Unlike the other two lists, this one carries "tb_colorid" for the colour code and
            // has both count_color and count_size; after the numbering column system_xuhao the
            // columns run from style identity through style attributes, prices and costs, colour
            // and size data, to audit fields.
            output.AddRange(new CloudFieldEntity[]
            {
                new CloudFieldEntity( 100001, "system_xuhao", "序号", 50, "", "", true, false, 0),
                new CloudFieldEntity( 100003, "styleid", "款式编号", 99, "", "", true, false, 0),
                new CloudFieldEntity( 100004, "s_name", "款式名称", 88, "", "", true, false, 0),
                new CloudFieldEntity( 100005, "brand_name", "品牌名称", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100006, "st_year", "款式年份", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100007, "st_month", "款式季节", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100008, "st_dl", "款式大类", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100009, "st_xl", "款式小类", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100010, "st_cloth", "款式布种", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100011, "st_xz", "款式科目", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100012, "st_type", "款式种类", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100013, "st_sex", "款式性别", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100014, "st_pitch", "款式定位", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100015, "st_patern", "款式风格", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100016, "st_bd", "款式波段", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100017, "st_selltype", "销售类型", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100018, "st_form", "打板师傅", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100019, "st_stylist", "设计师", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100019, "st_price", "价格带", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100019, "x_price", "零售价", 70, "", "", true, false, 0),
                new CloudFieldEntity( 100020, "j_cost", "实际成本", 70, "", "", true, false, 0),
                new CloudFieldEntity( 100021, "h_cost", "计划成本", 70, "", "", true, false, 0),
                new CloudFieldEntity( 100022, "unit", "计量单位", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100023, "comment", "描述", 150, "", "", true, false, 0),
                new CloudFieldEntity( 100024, "st_material", "面料", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100025, "st_template", "版型", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100026, "st_element", "领型", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100027, "st_colour", "元素", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100028, "st_clothlen", "衣长", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100029, "st_outside", "袖长", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100030, "st_thickness", "厚度", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100031, "st_buyer", "买手", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100032, "st_dh_month", "订货季度", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100033, "st_dh_type", "订货类型", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100034, "st_dh_date", "上货日期", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100035, "st_attribute", "款式属性", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100036, "st_color_system", "款式色系", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100037, "st_color_block", "款式色块", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100038, "supplier_name", "款式供应商", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100039, "st_ages", "年龄段", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100040, "st_mbtype", "目标类别", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100041, "st_sell_label", "卖点说明", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100043, "tb_colorid", "颜色编码", 200, "", "", true, false, 0),
                new CloudFieldEntity( 100044, "colorname", "颜色名称", 200, "", "", true, false, 0),
                new CloudFieldEntity( 100045, "sizeid", "尺码编码", 200, "", "", true, false, 0),
                new CloudFieldEntity( 100046, "count_color", "颜色数量", 70, "", "", true, false, 0),
                new CloudFieldEntity( 100047, "count_size", "尺码数量", 70, "", "", true, false, 0),
                new CloudFieldEntity( 100048, "sizegroup_code", "尺码组编号", 70, "", "", true, false, 0),
                new CloudFieldEntity( 100049, "sizegroup_name", "尺码组名称", 70, "", "", true, false, 0),
                new CloudFieldEntity( 100050, "sizegroup", "尺码组", 165, "", "", true, false, 0),
                new CloudFieldEntity( 100051, "size_contain", "是否包含尺码", 88, "", "", true, false, 0),
                new CloudFieldEntity( 100052, "image_contain", "图片是否存在", 88, "", "", true, false, 0),
                new CloudFieldEntity( 100053, "cr_name", "创建人", 140, "", "", true, false, 0),
                new CloudFieldEntity( 100054, "cr_date", "创建时间", 140, "", "", true, false, 0),
                new CloudFieldEntity( 100055, "update_name", "最后修改人", 75, "", "", true, false, 0),
                new CloudFieldEntity( 100056, "update_date", "最后修改时间", 140, "", "", true, false, 0),
                new CloudFieldEntity( 100057, "style_label", "款式说明", 140, "", "", true, false, 0),
                new CloudFieldEntity( 100058, "st_produces", "产地", 140, "", "", true, false, 0),
                new CloudFieldEntity( 100059, "helpid", "款式助记码", 90, "", "", true, false, 0),
                new CloudFieldEntity( 100060, "st_weight", "克重", 65, "", "", true, false, 0),
                new CloudFieldEntity( 100061, "st_wl", "是否为物料", 65, "", "", true, false, 0)
            });

            // Trimming runs after the full list is built; without the cost-view menu power,
            // entries 100020 and 100021 (j_cost and h_cost) are removed, and the same flag is
            // passed to the data call in Query.
            if (!this.self.GetMenuPower.byViewcost)
            {
                // Find returns the first entry whose FieldId matches, and Remove takes that
                // instance out; the two ids used here appear once in the list.
                output.Remove(output.Find(j => j.FieldId == 100020));
                output.Remove(output.Find(j => j.FieldId == 100021));
            }//j_cost,h_cost
            // Both conditions must hold to drop the supplier column: the user type is Supplier and
            // the boolean system parameter is true; for any other user type the parameter is not
            // read.
            if (this.self.Params.UserType == EnumUserType.Supplier)
            {
                if (this.self.SystemParams.GetBoolean("P1002023"))
                {
                    // Id 100038 is supplier_name, so supplier users under that setting get the
                    // list without it.
                    output.Remove(output.Find(j => j.FieldId == 100038));
                }
            }
            // The caller receives a new list on every call, so the removals above never carry over
            // to later requests.
            return output;
        }

        /// <summary>
        /// Column list for the style+colour grouping, paired in Query with GetStyleColorInfo.
        /// </summary>
        private List<CloudFieldEntity> get_report_stycolor_fields()
        {
            List<CloudFieldEntity> output = new List<CloudFieldEntity>();
            // Compared with the per-style list, the colour code column is named "colorid" rather
            // than "tb_colorid" and count_color is absent, because each row already stands for one
            // colour; everything else, order included, is the same.
            output.AddRange(new CloudFieldEntity[]
            {
                new CloudFieldEntity( 100001, "system_xuhao", "序号", 50, "", "", true, false, 0),
                new CloudFieldEntity( 100003, "styleid", "款式编号", 99, "", "", true, false, 0),
                new CloudFieldEntity( 100004, "s_name", "款式名称", 88, "", "", true, false, 0),
                new CloudFieldEntity( 100005, "brand_name", "品牌名称", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100006, "st_year", "款式年份", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100007, "st_month", "款式季节", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100008, "st_dl", "款式大类", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100009, "st_xl", "款式小类", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100010, "st_cloth", "款式布种", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100011, "st_xz", "款式科目", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100012, "st_type", "款式种类", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100013, "st_sex", "款式性别", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100014, "st_pitch", "款式定位", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100015, "st_patern", "款式风格", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100016, "st_bd", "款式波段", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100017, "st_selltype", "销售类型", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100018, "st_form", "打板师傅", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100019, "st_stylist", "设计师", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100019, "st_price", "价格带", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100019, "x_price", "零售价", 70, "", "", true, false, 0),
                new CloudFieldEntity( 100020, "j_cost", "实际成本", 70, "", "", true, false, 0),
                new CloudFieldEntity( 100021, "h_cost", "计划成本", 70, "", "", true, false, 0),
                new CloudFieldEntity( 100022, "unit", "计量单位", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100023, "comment", "描述", 150, "", "", true, false, 0),
                new CloudFieldEntity( 100024, "st_material", "面料", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100025, "st_template", "版型", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100026, "st_element", "领型", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100027, "st_colour", "元素", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100028, "st_clothlen", "衣长", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100029, "st_outside", "袖长", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100030, "st_thickness", "厚度", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100031, "st_buyer", "买手", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100032, "st_dh_month", "订货季度", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100033, "st_dh_type", "订货类型", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100034, "st_dh_date", "上货日期", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100035, "st_attribute", "款式属性", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100036, "st_color_system", "款式色系", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100037, "st_color_block", "款式色块", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100038, "supplier_name", "款式供应商", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100039, "st_ages", "年龄段", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100040, "st_mbtype", "目标类别", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100041, "st_sell_label", "卖点说明", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100043, "colorid", "颜色编码", 200, "", "", true, false, 0),
                new CloudFieldEntity( 100044, "colorname", "颜色名称", 200, "", "", true, false, 0),
                new CloudFieldEntity( 100045, "sizeid", "尺码编码", 200, "", "", true, false, 0),
                new CloudFieldEntity( 100047, "count_size", "尺码数量", 70, "", "", true, false, 0),
                new CloudFieldEntity( 100048, "sizegroup_code", "尺码组编号", 70, "", "", true, false, 0),
                new CloudFieldEntity( 100049, "sizegroup_name", "尺码组名称", 70, "", "", true, false, 0),
                new CloudFieldEntity( 100050, "sizegroup", "尺码组", 165, "", "", true, false, 0),
                new CloudFieldEntity( 100051, "size_contain", "是否包含尺码", 88, "", "", true, false, 0),
                new CloudFieldEntity( 100052, "image_contain", "图片是否存在", 88, "", "", true, false, 0),
                new CloudFieldEntity( 100053, "cr_name", "创建人", 140, "", "", true, false, 0),
                new CloudFieldEntity( 100054, "cr_date", "创建时间", 140, "", "", true, false, 0),
                new CloudFieldEntity( 100055, "update_name", "最后修改人", 75, "", "", true, false, 0),
                new CloudFieldEntity( 100056, "update_date", "最后修改时间", 140, "", "", true, false, 0),
                new CloudFieldEntity( 100057, "style_label", "款式说明", 140, "", "", true, false, 0),
                new CloudFieldEntity( 100058, "st_produces", "产地", 140, "", "", true, false, 0),
                new CloudFieldEntity( 100059, "helpid", "款式助记码", 90, "", "", true, false, 0),
                new CloudFieldEntity( 100060, "st_weight", "克重", 65, "", "", true, false, 0),
                new CloudFieldEntity( 100061, "st_wl", "是否为物料", 65, "", "", true, false, 0)
            });

            // Same cost rule as the per-style list: without byViewcost the j_cost and h_cost
            // entries are removed.
            if (!this.self.GetMenuPower.byViewcost)
            {
                output.Remove(output.Find(j => j.FieldId == 100020));
                output.Remove(output.Find(j => j.FieldId == 100021));
            }//j_cost,h_cost
            // Same supplier rule: for Supplier users with P1002023 true, supplier_name is removed.
            if (this.self.Params.UserType == EnumUserType.Supplier)
            {
                if (this.self.SystemParams.GetBoolean("P1002023"))
                {
                    output.Remove(output.Find(j => j.FieldId == 100038));
                }
            }
            // A fresh list per call, as in the other builders.
            return output;
        }
        
        /// <summary>
        /// Column list for the clothing-number grouping, paired in Query with GetClothingInfo.
        /// </summary>
        private List<CloudFieldEntity> get_report_sku_fields()
        {
            List<CloudFieldEntity> output = new List<CloudFieldEntity>();
            // Here the per-item columns clothingid, oldclothing, colorid, colorname and sizeid
            // come right after the style code and name, the colour and size columns take the value
            // 75 where the other lists use 200, size_contain is absent, and th_code is added last.
            output.AddRange(new CloudFieldEntity[]
            {
                new CloudFieldEntity( 100001, "system_xuhao", "序号", 50, "", "", true, false, 0),
                new CloudFieldEntity(190001, "clothingid", "款号", 130, "", "", true, false, 0),
                new CloudFieldEntity(190001, "oldclothing", "旧货号", 130, "", "", true, false, 0),
                new CloudFieldEntity( 100003, "styleid", "款式编号", 99, "", "", true, false, 0),
                new CloudFieldEntity( 100004, "s_name", "款式名称", 88, "", "", true, false, 0),
                new CloudFieldEntity( 100043, "colorid", "颜色编码", 75, "", "", true, false, 0),
                new CloudFieldEntity( 100044, "colorname", "颜色名称", 75, "", "", true, false, 0),
                new CloudFieldEntity( 100045, "sizeid", "尺码编码", 75, "", "", true, false, 0),
                new CloudFieldEntity( 100005, "brand_name", "品牌名称", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100006, "st_year", "款式年份", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100007, "st_month", "款式季节", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100008, "st_dl", "款式大类", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100009, "st_xl", "款式小类", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100010, "st_cloth", "款式布种", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100011, "st_xz", "款式科目", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100012, "st_type", "款式种类", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100013, "st_sex", "款式性别", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100014, "st_pitch", "款式定位", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100015, "st_patern", "款式风格", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100016, "st_bd", "款式波段", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100017, "st_selltype", "销售类型", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100018, "st_form", "打板师傅", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100019, "st_stylist", "设计师", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100019, "st_price", "价格带", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100019, "x_price", "零售价", 70, "", "", true, false, 0),
                new CloudFieldEntity( 100020, "j_cost", "实际成本", 70, "", "", true, false, 0),
                new CloudFieldEntity( 100021, "h_cost", "计划成本", 70, "", "", true, false, 0),
                new CloudFieldEntity( 100022, "unit", "计量单位", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100023, "comment", "描述", 150, "", "", true, false, 0),
                new CloudFieldEntity( 100024, "st_material", "面料", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100025, "st_template", "版型", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100026, "st_element", "领型", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100027, "st_colour", "元素", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100028, "st_clothlen", "衣长", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100029, "st_outside", "袖长", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100030, "st_thickness", "厚度", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100031, "st_buyer", "买手", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100032, "st_dh_month", "订货季度", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100033, "st_dh_type", "订货类型", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100034, "st_dh_date", "上货日期", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100035, "st_attribute", "款式属性", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100036, "st_color_system", "款式色系", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100037, "st_color_block", "款式色块", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100038, "supplier_name", "款式供应商", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100039, "st_ages", "年龄段", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100040, "st_mbtype", "目标类别", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100041, "st_sell_label", "卖点说明", 80, "", "", true, false, 0),
                new CloudFieldEntity( 100046, "count_color", "颜色数量", 70, "", "", true, false, 0),
                new CloudFieldEntity( 100047, "count_size", "尺码数量", 70, "", "", true, false, 0),
                new CloudFieldEntity( 100048, "sizegroup_code", "尺码组编号", 70, "", "", true, false, 0),
                new CloudFieldEntity( 100049, "sizegroup_name", "尺码组名称", 70, "", "", true, false, 0),
                new CloudFieldEntity( 100050, "sizegroup", "尺码组", 165, "", "", true, false, 0),
                new CloudFieldEntity( 100052, "image_contain", "图片是否存在", 88, "", "", true, false, 0),
                new CloudFieldEntity( 100053, "cr_name", "创建人", 75, "", "", true, false, 0),
                new CloudFieldEntity( 100054, "cr_date", "创建时间", 140, "", "", true, false, 0),
                new CloudFieldEntity( 100055, "update_name", "最后修改人", 75, "", "", true, false, 0),
                new CloudFieldEntity( 100056, "update_date", "最后修改时间", 140, "", "", true, false, 0),
                new CloudFieldEntity( 100057, "style_label", "款式说明", 140, "", "", true, false, 0),
                new CloudFieldEntity( 100058, "st_produces", "产地", 140, "", "", true, false, 0),
                new CloudFieldEntity( 100059, "helpid", "款式助记码", 90, "", "", true, false, 0),
                new CloudFieldEntity( 100060, "st_weight", "克重", 65, "", "", true, false, 0),
                new CloudFieldEntity( 100061, "st_wl", "是否为物料", 65, "", "", true, false, 0),
                new CloudFieldEntity( 100061, "th_code", "国标码", 115, "", "", true, false, 0)
            });

            // The cost rule again: without byViewcost the entries with ids 100020 and 100021 are
            // removed.
            if (!this.self.GetMenuPower.byViewcost)
            {
                output.Remove(output.Find(j => j.FieldId == 100020));
                output.Remove(output.Find(j => j.FieldId == 100021));
            }//j_cost,h_cost
            // The supplier rule again: Supplier users with P1002023 true lose supplier_name.
            if (this.self.Params.UserType == EnumUserType.Supplier)
            {
                if (this.self.SystemParams.GetBoolean("P1002023"))
                {
                    output.Remove(output.Find(j => j.FieldId == 100038));
                }
            }
            return output;
        }

        /// <summary>
        /// Supplies the three grouping options for the filter_attr combo, each a DbObject under the
        /// key "value"; they are compared by exact string in Query, so renaming one here without
        /// doing the same there makes that choice return an empty result.
        /// </summary>
        public DbArray get_filter_dtype()
        {
            DbArray array = new DbArray();
            // First option: grouping by style, matched by the first branch in Query and also
            // passed in GetReport as the combo's fifth argument.
            array.Add(new DbObject("value", "按款式汇总方式"));
            // Second option: grouping by clothing number, served by GetClothingInfo and
            // get_report_sku_fields.
            array.Add(new DbObject("value", "按款号汇总方式"));
            // Third option: grouping by style plus colour, served by GetStyleColorInfo and
            // get_report_stycolor_fields.
            array.Add(new DbObject("value", "按款式+色汇总方式"));

            return array;
        }

        /// <summary>
        /// Returns three things for the chosen grouping: Data holds a "select * from" text,
        /// MessageInfo holds the column list as JSON, and Value names the key column. For example,
        /// filter_attr equal to the clothing-number string yields GetClothingInfo's source and the
        /// list with clothingid and th_code.
        /// </summary>
        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();
            // The report database handle is opened from the user context and disposed when the
            // block ends, so the DA call has to finish inside it; only the text it returns leaves
            // the block.
            using (DbReport dr = this.self.GetDbReport())
            {
                // A single data-access instance serves whichever branch runs.
                DAStyleReport pDA = new DAStyleReport();
                // The three tests are separate ifs, not else-if; since the three strings differ,
                // for a given filter_attr value at most one branch runs.
                if (base.Get("filter_attr").Value == "按款式汇总方式")
                {
                    // The DA call gets the database handle, the user parameters and the cost-view
                    // flag, and its returned text is placed after "select * from"; the rows
                    // themselves are not read here.
                    result.Data = "select * from " + pDA.GetStyleInfo(dr, this.self.Params,this.self.GetMenuPower.byViewcost);
                    // The column list is built from the same user context as the data, so its cost
                    // and supplier columns follow the same rules.
                    result.MessageInfo = JsonHelper.ModelToJson(get_report_spu_fields());
                    // system_xuhao is the first entry in all three column lists, and each branch
                    // names it as the key column.
                    result.Value = "system_xuhao";
                }
                // Clothing-number grouping: data from GetClothingInfo, columns from
                // get_report_sku_fields.
                if (base.Get("filter_attr").Value == "按款号汇总方式")
                {
                    result.Data = "select * from " + pDA.GetClothingInfo(dr, this.self.Params, this.self.GetMenuPower.byViewcost);
                    result.MessageInfo = JsonHelper.ModelToJson(get_report_sku_fields());
                    result.Value = "system_xuhao";
                }
                // Style+colour grouping: data from GetStyleColorInfo, columns from
                // get_report_stycolor_fields.
                if (base.Get("filter_attr").Value == "按款式+色汇总方式")
                {
                    result.Data = "select * from " + pDA.GetStyleColorInfo(dr, this.self.Params, this.self.GetMenuPower.byViewcost);
                    result.MessageInfo = JsonHelper.ModelToJson(get_report_stycolor_fields());
                    result.Value = "system_xuhao";
                }
            }
            // When filter_attr matches none of the three strings, no branch runs and the result is
            // returned as freshly constructed, with Data, MessageInfo and Value left unset.
            return result;
        }
    }
}
