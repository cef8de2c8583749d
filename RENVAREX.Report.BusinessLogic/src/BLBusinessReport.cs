/*
 * Describes one custom report over many business document types: its column catalogue and its data
 * source. RegisterReport serializes the catalogue from GetFields together with a registration
 * record whose report_query names GetReportData. GetFields picks the cost and price columns on
 * each call from flags in the caller's cached object. GetReportData reads numeric business keys
 * from that same object, creates a temporary table, calls one DABusinessReport method for each key
 * that is set, may call ClearZero, and returns the FROM part of a query over that table. Field
 * names from GetFields must match the aliases inside that query, because the caller joins both
 * into one statement.
 */
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using Cloud.Public;
using RENVAREX.Report.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// RegisterReport and GetReportData each carry their own ApiAttr. GetFields has none, and
    /// within this class it is called only from RegisterReport, whose output is the column list
    /// that the data query has to satisfy.
    /// </summary>
    [ApiAttr("报表管理-自定义报表-所有业务报表")]
    public class BLBusinessReport : BaseBusiness
    {
        /// <summary>
        /// 注册报表列表信息和报表路径信息
        /// </summary>
        /// 报表路径: 报表管理-自定义报表-报表维护-【业务】-【所有业务报表】,在调用者缓存中获取参数
        [ApiAttr("report.business.alldata.register", "注册所有业务报表")]
        public CloudDataEntity RegisterReport()
        {
            // The field list goes into Data and the registration settings go into MessageInfo.
            // Both are serialized to JSON.
            var dataentity = new CloudDataEntity();

            //注册报告信息
            DefineReportRegister define_report = new DefineReportRegister();
            // The two permission kinds are added to the report definition before it is serialized.
            // They travel with the registration, so they are in place before any data is
            // requested.
            define_report.AddPower(EnumDefinePower.仓店);
            // AddPower is called once per permission kind. Adding another kind means one more call
            // in this block, and it still has to come before define_report is serialized below.
            define_report.AddPower(EnumDefinePower.调出方);
            // report_query holds the name of the method that produces the data. It has to stay the
            // same as GetReportData, or registration will point to a method that does not exist.
            define_report.report_query = "GetReportData";
            // GetFields reads the permission flags from the cache at the moment of registration.
            // The column set returned here reflects the user who is calling now.
            dataentity.Data = JsonHelper.ModelToJson(GetFields());
            // ModelToJson turns define_report into a string at this point. The AddPower calls and
            // report_query therefore have to be set above, and anything assigned to define_report
            // after this line would not reach MessageInfo.
            dataentity.MessageInfo = JsonHelper.ModelToJson(define_report);

            // The returned entity carries descriptions only: the field list in Data and the
            // settings in MessageInfo. No report rows are read or written during registration.
            return dataentity;
        }

        /// <summary>
        /// 获取字段列表
        /// </summary>
        /// <returns></returns>
        public CustomReportFieldsArray GetFields()
        {
            // Fields are added in display groups. The cost group and the document price group come
            // first and only appear when their permission flags are set. The remaining groups are
            // always added. The first argument of each field is a numeric id, and the ids in this
            // list are all different.
            var fields = new CustomReportFieldsArray();
            // GetReportData reads this same cached object again for its business keys. Here only
            // the two visibility flags are taken from it, and both are read once before any field
            // is added, so every conditional group in this call sees the same values.
            var cache = this.self.GetDbObject;
            // byviewcost controls the four style cost columns. When it is false they are not
            // registered at all, so they cannot be chosen for the report.
            bool byviewcost = cache.GetBoolean("byviewcost");
            // byviewprice controls the document settlement price, discount and actual sale
            // columns, the same way byviewcost controls the cost columns.
            bool byviewprice = cache.GetBoolean("byviewprice");
            //----成本信息列显视---------
            if (byviewcost == true)
            {
                // Measure fields follow one pattern: a summary of 最大值 for unit prices or 合计值 for
                // amounts, an empty expression, and the flags false, false, true. Dimension fields
                // use 唯一值, repeat their own name as the expression, and use the flags true, true,
                // false. A new field should follow whichever pattern fits its kind.
                fields.Add(new CustomReportFields(1086, 0, "style_h_cost", "款式计划成本", 80, EnumFieldSummany.最大值, "", false, false, true, "", ""));
                // Planned cost and actual cost are per-style unit values from b_style, so every
                // row of one style carries the same number. That is why they are registered with a
                // 最大值 summary instead of being added up across rows.
                fields.Add(new CustomReportFields(1087, 0, "style_j_cost", "款式实际成本", 80, EnumFieldSummany.最大值, "", false, false, true, "", ""));
                // The cost amounts come from ISNULL(cost, 0) * main.nums in the query. A style
                // with no planned cost therefore gives an amount of 0 instead of null. For
                // example, with nums 3 and h_cost null the amount is 0, and with h_cost 40 it is
                // 120.
                fields.Add(new CustomReportFields(1092, 0, "style_h_costsums", "款式计划成本金额", 80, EnumFieldSummany.合计值, "", false, false, true, "", ""));
                // The actual cost amount uses the same ISNULL rule as the planned one and keeps
                // the sign of the quantity. With nums -2 and j_cost 30 the row contributes -60, so
                // rows with a negative quantity reduce the 合计值 total.
                fields.Add(new CustomReportFields(1093, 0, "style_j_costsums", "款式实际成本金额", 80, EnumFieldSummany.合计值, "", false, false, true, "", ""));
            }
            //-----进销存查询-----------
            if (byviewprice == true)
            {
                // The document settlement price is main.s_price from the temporary table row
                // itself, not a b_style value. It can therefore differ between two documents for
                // the same style.
                fields.Add(new CustomReportFields(1102, 0, "main_s_price", "单据结算价", 80, EnumFieldSummany.最大值, "", false, false, true, "", ""));
                // main_discount is taken unchanged from main.discount. It is registered as a 最大值
                // measure like the unit prices, so it is not added across rows.
                fields.Add(new CustomReportFields(1103, 0, "main_discount", "单据折扣", 80, EnumFieldSummany.最大值, "", false, false, true, "", ""));
                // Document amounts multiply quantity by the document's own price, for example nums
                // 5 and s_price 80 give s_sums 400. These amounts are not wrapped in ISNULL, so a
                // null price gives a null amount. Negative quantities give negative amounts.
                fields.Add(new CustomReportFields(1107, 0, "s_sums", "单据结算价金额", 80, EnumFieldSummany.合计值, "", false, false, true, "", ""));
                // The field name sx_price does not follow the main_ prefix. Its value is
                // main.fcalcprice in the query, so a rename on either side has to keep the alias
                // sx_price intact.
                fields.Add(new CustomReportFields(1108, 0, "sx_price", "单据实销价", 80, EnumFieldSummany.最大值, "", false, false, true, "", ""));
                // spsums multiplies main.nums by main.fcalcprice with no ISNULL. Nums 2 with
                // fcalcprice 95 gives 190, and a row whose fcalcprice is null yields null for that
                // row.
                fields.Add(new CustomReportFields(1109, 0, "spsums", "单据实销价金额", 80, EnumFieldSummany.合计值, "", false, false, true, "", ""));
            }
            //----供应商信息列显视---------
            fields.Add(new CustomReportFields(1001, 0, "supp_supplierid", "供应商编号", 80, EnumFieldSummany.唯一值, "supp_supplierid", true, true, false,"",""));
            // Supplier columns come from b_supplier, joined on main.supp_id with a LEFT JOIN. A
            // document row with no supplier, or whose supp_id has no match, still appears with
            // these seven columns null.
            fields.Add(new CustomReportFields(1002, 0, "supp_s_name", "供应商名称", 80, EnumFieldSummany.唯一值, "supp_s_name", true, true, false,"",""));
            fields.Add(new CustomReportFields(1003, 0, "supp_f_name", "供应商全称", 80, EnumFieldSummany.唯一值, "supp_f_name", true, true, false,"",""));
            fields.Add(new CustomReportFields(1004, 0, "supp_helpid", "供应商助记码", 80, EnumFieldSummany.唯一值, "supp_helpid", true, true, false,"",""));
            // The contact name, phone and address are the supplier record's st_lx_name, st_tel and
            // st_add, renamed in the query only by adding the supp_ prefix.
            fields.Add(new CustomReportFields(1005, 0, "supp_st_lx_name", "供应商联系人", 80, EnumFieldSummany.唯一值, "supp_st_lx_name", true, true, false,"",""));
            fields.Add(new CustomReportFields(1006, 0, "supp_st_tel", "供应商联系人电话", 80, EnumFieldSummany.唯一值, "supp_st_tel", true, true, false,"",""));
            fields.Add(new CustomReportFields(1007, 0, "supp_st_add", "供应商联系地址", 80, EnumFieldSummany.唯一值, "supp_st_add", true, true, false,"",""));
            //----仓店信息列显视---------
            fields.Add(new CustomReportFields(1008, 0, "depot_depotid", "仓店编号", 80, EnumFieldSummany.唯一值, "depot_depotid", true, true, false,"",""));
            // Depot columns come from b_depot joined on main.storehouse_id, again with a LEFT
            // JOIN. Rows whose storehouse_id finds no depot stay in the result with the depot
            // group empty.
            fields.Add(new CustomReportFields(1009, 0, "depot_s_name", "仓店名称", 80, EnumFieldSummany.唯一值, "depot_s_name", true, true, false,"",""));
            fields.Add(new CustomReportFields(1010, 0, "depot_helpid", "仓店助记码", 80, EnumFieldSummany.唯一值, "depot_helpid", true, true, false,"",""));
            fields.Add(new CustomReportFields(1011, 0, "depot_st_area", "仓店地区", 80, EnumFieldSummany.唯一值, "depot_st_area", true, true, false,"",""));
            // These three names break the depot_ prefix. The query takes depot.st_province,
            // st_city and st_district and aliases them storehouse_prov, storehouse_city and
            // storehouse_region, and these fields must keep matching those aliases.
            fields.Add(new CustomReportFields(1012, 0, "storehouse_prov", "仓店省份", 80, EnumFieldSummany.唯一值, "storehouse_prov", true, true, false,"",""));
            fields.Add(new CustomReportFields(1013, 0, "storehouse_city", "仓店城市", 80, EnumFieldSummany.唯一值, "storehouse_city", true, true, false,"",""));
            fields.Add(new CustomReportFields(1014, 0, "storehouse_region", "仓店区域", 80, EnumFieldSummany.唯一值, "storehouse_region", true, true, false,"",""));
            fields.Add(new CustomReportFields(1015, 0, "depot_st_lx_name", "仓店联系人", 80, EnumFieldSummany.唯一值, "depot_st_lx_name", true, true, false,"",""));
            fields.Add(new CustomReportFields(1016, 0, "depot_st_tel", "仓店手机号码", 80, EnumFieldSummany.唯一值, "depot_st_tel", true, true, false,"",""));
            fields.Add(new CustomReportFields(1017, 0, "depot_st_fax", "仓店传真号码", 80, EnumFieldSummany.唯一值, "depot_st_fax", true, true, false,"",""));
            fields.Add(new CustomReportFields(1018, 0, "depot_st_add", "仓店联系地址", 80, EnumFieldSummany.唯一值, "depot_st_add", true, true, false,"",""));
            fields.Add(new CustomReportFields(1019, 0, "depot_st_floor", "仓店楼层", 80, EnumFieldSummany.唯一值, "depot_st_floor", true, true, false,"",""));
            fields.Add(new CustomReportFields(1020, 0, "depot_st_proportion", "仓店面积", 80, EnumFieldSummany.唯一值, "depot_st_proportion", true, true, false,"",""));
            fields.Add(new CustomReportFields(1021, 0, "depot_st_floor_manager", "仓店楼层经理", 80, EnumFieldSummany.唯一值, "depot_st_floor_manager", true, true, false,"",""));
            fields.Add(new CustomReportFields(1022, 0, "depot_st_container_type", "仓店货柜类别", 80, EnumFieldSummany.唯一值, "depot_st_container_type", true, true, false,"",""));
            fields.Add(new CustomReportFields(1023, 0, "depot_st_buss_circle", "仓店所属商圈", 80, EnumFieldSummany.唯一值, "depot_st_buss_circle", true, true, false,"",""));
            fields.Add(new CustomReportFields(1024, 0, "depot_st_disp_num", "仓店陈列数量", 80, EnumFieldSummany.唯一值, "depot_st_disp_num", true, true, false,"",""));
            // The depot's base deduction rate and guaranteed amount are numbers, but they are
            // registered as 唯一值 dimensions. They are shown per depot rather than summed.
            fields.Add(new CustomReportFields(1025, 0, "depot_st_shop_scale", "仓店商场基本扣点", 80, EnumFieldSummany.唯一值, "depot_st_shop_scale", true, true, false,"",""));
            fields.Add(new CustomReportFields(1026, 0, "depot_st_shop_bdsums", "仓店商场保底金额", 80, EnumFieldSummany.唯一值, "depot_st_shop_bdsums", true, true, false,"",""));
            // Entry and withdrawal dates are passed through as stored, while the contract start
            // and end dates below are cast to date in the query.
            fields.Add(new CustomReportFields(1027, 0, "depot_st_entry_date", "仓店进柜日期", 80, EnumFieldSummany.唯一值, "depot_st_entry_date", true, true, false,"",""));
            fields.Add(new CustomReportFields(1028, 0, "depot_st_take_date", "仓店撤柜日期", 80, EnumFieldSummany.唯一值, "depot_st_take_date", true, true, false,"",""));
            fields.Add(new CustomReportFields(1029, 0, "depot_st_bank_name", "仓店开户行", 80, EnumFieldSummany.唯一值, "depot_st_bank_name", true, true, false,"",""));
            fields.Add(new CustomReportFields(1030, 0, "depot_st_bank_account", "仓店账号", 80, EnumFieldSummany.唯一值, "depot_st_bank_account", true, true, false,"",""));
            fields.Add(new CustomReportFields(1031, 0, "depot_st_buss_empcount", "仓店营业员人数", 80, EnumFieldSummany.唯一值, "depot_st_buss_empcount", true, true, false,"",""));
            // CAST(... AS date) drops any time of day. Two contract timestamps on the same day
            // therefore become equal values in this column.
            fields.Add(new CustomReportFields(1032, 0, "depot_st_contract_bgdate", "仓店合同开始日期", 80, EnumFieldSummany.唯一值, "depot_st_contract_bgdate", true, true, false,"",""));
            fields.Add(new CustomReportFields(1033, 0, "depot_st_contract_eddate", "仓店合同结束日期", 80, EnumFieldSummany.唯一值, "depot_st_contract_eddate", true, true, false,"",""));
            fields.Add(new CustomReportFields(1034, 0, "depot_st_store_code", "仓店商场专柜代码", 80, EnumFieldSummany.唯一值, "depot_st_store_code", true, true, false,"",""));
            fields.Add(new CustomReportFields(1035, 0, "depot_st_finan_code", "仓店财务系统代码", 80, EnumFieldSummany.唯一值, "depot_st_finan_code", true, true, false,"",""));
            //----单据信息列显视---------
            fields.Add(new CustomReportFields(1036, 0, "main_code", "单据编号", 80, EnumFieldSummany.唯一值, "main_code", true, true, false,"",""));
            // Document identifiers come straight from columns of the temporary table (bill, code,
            // ref_code, business_type, bill_type). Their values depend only on that table's rows,
            // not on any joined master table.
            fields.Add(new CustomReportFields(1037, 0, "main_bill", "自编号", 80, EnumFieldSummany.唯一值, "main_bill", true, true, false,"",""));
            fields.Add(new CustomReportFields(1038, 0, "main_ref_code", "参照编号", 80, EnumFieldSummany.唯一值, "main_ref_code", true, true, false,"",""));
            fields.Add(new CustomReportFields(1039, 0, "main_business_type", "业务类型", 80, EnumFieldSummany.唯一值, "main_business_type", true, true, false,"",""));
            fields.Add(new CustomReportFields(1040, 0, "main_bill_type", "单据类型", 80, EnumFieldSummany.唯一值, "main_bill_type", true, true, false,"",""));
            //----款式信息列显视---------
            fields.Add(new CustomReportFields(1041, 0, "sku_clothingid", "款号", 80, EnumFieldSummany.唯一值, "sku_clothingid", true, true, false,"",""));
            // Clothing, style, color and size are reached through INNER JOINs starting from
            // main.sku_id. A temporary table row whose sku_id has no b_clothing match, or whose
            // clothing row has no matching style, color or size, is dropped from the whole result,
            // not just from these columns.
            fields.Add(new CustomReportFields(1042, 0, "sku_oldclothing", "旧款号", 80, EnumFieldSummany.唯一值, "sku_oldclothing", true, true, false,"",""));
            fields.Add(new CustomReportFields(1043, 0, "styleid", "款式编码", 80, EnumFieldSummany.唯一值, "styleid", true, true, false,"",""));
            fields.Add(new CustomReportFields(1044, 0, "style_s_name", "款式名称", 80, EnumFieldSummany.唯一值, "style_s_name", true, true, false,"",""));
            fields.Add(new CustomReportFields(1045, 0, "style_helpid", "款式助记码", 80, EnumFieldSummany.唯一值, "style_helpid", true, true, false,"",""));
            // colorid and color_colorname come from b_color through sku.color_id. Because this
            // join is an INNER JOIN, it filters rows as well as supplying columns.
            fields.Add(new CustomReportFields(1046, 0, "colorid", "颜色编号", 80, EnumFieldSummany.唯一值, "colorid", true, true, false,"",""));
            fields.Add(new CustomReportFields(1047, 0, "color_colorname", "颜色名称", 80, EnumFieldSummany.唯一值, "color_colorname", true, true, false,"",""));
            // For every other dimension field the seventh argument repeats the field name. For the
            // size field it is MAX(size_order), an aggregate over the size_order alias, which the
            // subquery takes from the size's showorder column. Because that column is numeric, it
            // gives the size field an ordering that follows the configured show order rather than
            // the text of sizeid. size_order must stay in the subquery or this expression cannot
            // be evaluated.
            fields.Add(new CustomReportFields(1048, 0, "sizeid", "款式尺码", 80, EnumFieldSummany.唯一值, "MAX(size_order)", true, true, false,"",""));
            // size_sizename is size.sizename and uses its own name as its expression, unlike
            // sizeid above, which is ordered through MAX(size_order).
            fields.Add(new CustomReportFields(1049, 0, "size_sizename", "尺码名称", 80, EnumFieldSummany.唯一值, "size_sizename", true, true, false,"",""));
            // The size group is looked up through style.rptsizegrp_id with a LEFT JOIN, not
            // through the size itself. A style without a size group keeps its rows and shows null
            // here.
            fields.Add(new CustomReportFields(1050, 0, "sizeg_code", "款式尺码组编号", 80, EnumFieldSummany.唯一值, "sizeg_code", true, true, false,"",""));
            fields.Add(new CustomReportFields(1051, 0, "sizeg_name", "款式尺码组名称", 80, EnumFieldSummany.唯一值, "sizeg_name", true, true, false,"",""));
            fields.Add(new CustomReportFields(1052, 0, "style_unit", "款式计量单位", 80, EnumFieldSummany.唯一值, "style_unit", true, true, false,"",""));
            // From here on, the style attributes are plain b_style columns, each aliased as style_
            // plus the column name; for example, style.st_year becomes style_st_year.
            fields.Add(new CustomReportFields(1053, 0, "style_st_year", "款式年份", 80, EnumFieldSummany.唯一值, "style_st_year", true, true, false,"",""));
            fields.Add(new CustomReportFields(1054, 0, "style_st_month", "款式季节", 80, EnumFieldSummany.唯一值, "style_st_month", true, true, false,"",""));
            fields.Add(new CustomReportFields(1055, 0, "style_st_dl", "款式大类", 80, EnumFieldSummany.唯一值, "style_st_dl", true, true, false,"",""));
            fields.Add(new CustomReportFields(1056, 0, "style_st_xl", "款式小类", 80, EnumFieldSummany.唯一值, "style_st_xl", true, true, false,"",""));
            fields.Add(new CustomReportFields(1057, 0, "style_st_cloth", "款式布种", 80, EnumFieldSummany.唯一值, "style_st_cloth", true, true, false,"",""));
            fields.Add(new CustomReportFields(1058, 0, "style_st_xz", "款式科目", 80, EnumFieldSummany.唯一值, "style_st_xz", true, true, false,"",""));
            fields.Add(new CustomReportFields(1059, 0, "style_st_type", "款式种类", 80, EnumFieldSummany.唯一值, "style_st_type", true, true, false,"",""));
            fields.Add(new CustomReportFields(1061, 0, "style_st_sex", "款式性别", 80, EnumFieldSummany.唯一值, "style_st_sex", true, true, false,"",""));
            fields.Add(new CustomReportFields(1062, 0, "style_st_patern", "款式风格", 80, EnumFieldSummany.唯一值, "style_st_patern", true, true, false,"",""));
            fields.Add(new CustomReportFields(1063, 0, "style_st_bd", "款式波段", 80, EnumFieldSummany.唯一值, "style_st_bd", true, true, false,"",""));
            fields.Add(new CustomReportFields(1064, 0, "style_st_selltype", "款式销售类型", 80, EnumFieldSummany.唯一值, "style_st_selltype", true, true, false,"",""));
            fields.Add(new CustomReportFields(1065, 0, "style_st_form", "打板师傅师傅", 80, EnumFieldSummany.唯一值, "style_st_form", true, true, false,"",""));
            fields.Add(new CustomReportFields(1066, 0, "style_st_stylist", "设计师", 80, EnumFieldSummany.唯一值, "style_st_stylist", true, true, false,"",""));
            fields.Add(new CustomReportFields(1067, 0, "style_st_price", "价格带", 80, EnumFieldSummany.唯一值, "style_st_price", true, true, false,"",""));
            fields.Add(new CustomReportFields(1068, 0, "style_st_material", "面料", 80, EnumFieldSummany.唯一值, "style_st_material", true, true, false,"",""));
            fields.Add(new CustomReportFields(1069, 0, "style_st_template", "版型", 80, EnumFieldSummany.唯一值, "style_st_template", true, true, false,"",""));
            fields.Add(new CustomReportFields(1070, 0, "style_st_element", "领型", 80, EnumFieldSummany.唯一值, "style_st_element", true, true, false,"",""));
            fields.Add(new CustomReportFields(1071, 0, "style_st_colour", "元素", 80, EnumFieldSummany.唯一值, "style_st_colour", true, true, false,"",""));
            fields.Add(new CustomReportFields(1072, 0, "style_st_clothlen", "衣长", 80, EnumFieldSummany.唯一值, "style_st_clothlen", true, true, false,"",""));
            fields.Add(new CustomReportFields(1073, 0, "style_st_outside", "袖长", 80, EnumFieldSummany.唯一值, "style_st_outside", true, true, false,"",""));
            fields.Add(new CustomReportFields(1074, 0, "style_st_thickness", "厚度", 80, EnumFieldSummany.唯一值, "style_st_thickness", true, true, false,"",""));
            fields.Add(new CustomReportFields(1075, 0, "style_st_buyer", "买手", 80, EnumFieldSummany.唯一值, "style_st_buyer", true, true, false,"",""));
            fields.Add(new CustomReportFields(1076, 0, "style_st_dh_month", "订货季度", 80, EnumFieldSummany.唯一值, "style_st_dh_month", true, true, false,"",""));
            fields.Add(new CustomReportFields(1077, 0, "style_st_dh_type", "订货类型", 80, EnumFieldSummany.唯一值, "style_st_dh_type", true, true, false,"",""));
            fields.Add(new CustomReportFields(1078, 0, "style_st_dh_date", "上货日期", 80, EnumFieldSummany.唯一值, "style_st_dh_date", true, true, false,"",""));
            fields.Add(new CustomReportFields(1079, 0, "style_st_attribute", "款式属性", 80, EnumFieldSummany.唯一值, "style_st_attribute", true, true, false,"",""));
            fields.Add(new CustomReportFields(1080, 0, "style_st_color_system", "款式色系", 80, EnumFieldSummany.唯一值, "style_st_color_system", true, true, false,"",""));
            fields.Add(new CustomReportFields(1081, 0, "style_st_color_block", "款式色块", 80, EnumFieldSummany.唯一值, "style_st_color_block", true, true, false,"",""));
            // ssupp is the supplier recorded on the style (style.supplier_id). It is distinct from
            // supp in the supplier group above, which is the document's own supplier
            // (main.supp_id), and the two can name different suppliers on the same row.
            fields.Add(new CustomReportFields(1082, 0, "ssupp_supplierid", "款式供应商编号", 80, EnumFieldSummany.唯一值, "ssupp_supplierid", true, true, false,"",""));
            fields.Add(new CustomReportFields(1083, 0, "ssupp_s_name", "款式供应商简称", 80, EnumFieldSummany.唯一值, "ssupp_s_name", true, true, false,"",""));
            fields.Add(new CustomReportFields(1084, 0, "style_style_label", "款式说明", 80, EnumFieldSummany.唯一值, "style_style_label", true, true, false,"",""));
            fields.Add(new CustomReportFields(1085, 0, "style_comment", "款式描述", 80, EnumFieldSummany.唯一值, "style_comment", true, true, false,"",""));
            // These style list prices sit outside both permission blocks, so they are registered
            // for every caller, whatever byviewcost and byviewprice hold.
            fields.Add(new CustomReportFields(1088, 0, "style_j_price", "款式原价", 80, EnumFieldSummany.最大值, "", false, false, true,"",""));
            fields.Add(new CustomReportFields(1089, 0, "style_x_price", "款式现价", 80, EnumFieldSummany.最大值, "", false, false, true,"",""));
            // The wholesale list prices pj_price and px_price are read from b_style unchanged; the
            // amounts built from them appear a few fields further down.
            fields.Add(new CustomReportFields(1090, 0, "style_pj_price", "款式批发原价", 80, EnumFieldSummany.最大值, "", false, false, true,"",""));
            fields.Add(new CustomReportFields(1091, 0, "style_px_price", "款式批发现价", 80, EnumFieldSummany.最大值, "", false, false, true,"",""));
            // Style price amounts multiply the style's list price by the document quantity after
            // ISNULL. For example, x_price 120 with nums 5 gives style_x_sums 600, and a null
            // price gives 0.
            fields.Add(new CustomReportFields(1094, 0, "style_j_sums", "款式原价金额", 80, EnumFieldSummany.合计值, "", false, false, true,"",""));
            fields.Add(new CustomReportFields(1095, 0, "style_x_sums", "款式现价金额", 80, EnumFieldSummany.合计值, "", false, false, true,"",""));
            // Wholesale amounts follow the same ISNULL rule and keep the sign of the quantity:
            // pj_price 60 with nums -4 gives style_pj_sums -240.
            fields.Add(new CustomReportFields(1096, 0, "style_pj_sums", "款式批发原价金额", 80, EnumFieldSummany.合计值, "", false, false, true,"",""));
            fields.Add(new CustomReportFields(1097, 0, "style_px_sums", "款式批发现价金额", 80, EnumFieldSummany.合计值, "", false, false, true,"",""));
            //----单据信息列显视---------
            fields.Add(new CustomReportFields(1098, 0, "main_nums", "单据数量", 80, EnumFieldSummany.合计值, "", false, false, true,"",""));
            // main_nums, just above, is the quantity that every amount in this report multiplies,
            // both the style-based amounts with ISNULL and the document-based amounts without it.
            // The document unit prices here are main.j_price and main.x_price from the temporary
            // table.
            fields.Add(new CustomReportFields(1100, 0, "main_j_price", "单据原价", 80, EnumFieldSummany.最大值, "", false, false, true,"",""));
            fields.Add(new CustomReportFields(1101, 0, "main_x_price", "单据现价", 80, EnumFieldSummany.最大值, "", false, false, true,"",""));
            // j_sums uses the document's price, not the style's. With nums 2, main.j_price 100 and
            // style.j_price 120, j_sums is 200 while style_j_sums is 240.
            fields.Add(new CustomReportFields(1105, 0, "j_sums", "单据原价金额", 80, EnumFieldSummany.合计值, "", false, false, true,"",""));
            // x_sums is main.nums times main.x_price without ISNULL, so a row with a null document
            // price contributes null rather than 0.
            fields.Add(new CustomReportFields(1106, 0, "x_sums", "单据现价金额", 80, EnumFieldSummany.合计值, "", false, false, true,"",""));
            //----调出地信息列显视---------
            fields.Add(new CustomReportFields(1110, 0, "fmerchant1_merchantid", "发货地一级结算方编号", 80, EnumFieldSummany.唯一值, "fmerchant1_merchantid", true, true, false,"",""));
            // The sending side is resolved from main.out_id: fdepot is that depot, fmerchant1 is
            // the merchant at fdepot.parentid and fmerchant2 is the merchant at
            // fdepot.merchant_id. All three are LEFT JOINs, so a row with no out_id keeps its
            // place with this whole group null.
            fields.Add(new CustomReportFields(1111, 0, "fmerchant1_s_name", "发货地一级结算方名称", 80, EnumFieldSummany.唯一值, "fmerchant1_s_name", true, true, false,"",""));
            fields.Add(new CustomReportFields(1112, 0, "fmerchant1_f_name", "发货地一级结算方全称", 80, EnumFieldSummany.唯一值, "fmerchant1_f_name", true, true, false,"",""));
            fields.Add(new CustomReportFields(1113, 0, "fmerchant1_helpid", "发货地一级结算方助记码", 80, EnumFieldSummany.唯一值, "fmerchant1_helpid", true, true, false,"",""));
            fields.Add(new CustomReportFields(1114, 0, "fmerchant2_merchantid", "发货地二级结算方编号", 80, EnumFieldSummany.唯一值, "fmerchant2_merchantid", true, true, false,"",""));
            fields.Add(new CustomReportFields(1115, 0, "fmerchant2_s_name", "发货地二级结算方名称", 80, EnumFieldSummany.唯一值, "fmerchant2_s_name", true, true, false,"",""));
            fields.Add(new CustomReportFields(1116, 0, "fmerchant2_f_name", "发货地二级结算方全称", 80, EnumFieldSummany.唯一值, "fmerchant2_f_name", true, true, false,"",""));
            fields.Add(new CustomReportFields(1117, 0, "fmerchant2_helpid", "发货地二级结算方助记码", 80, EnumFieldSummany.唯一值, "fmerchant2_helpid", true, true, false,"",""));
            // fdepot_f_name reads f_name from b_depot. The storehouse depot group above has no
            // f_name field.
            fields.Add(new CustomReportFields(1118, 0, "fdepot_depotid", "发货地编号", 80, EnumFieldSummany.唯一值, "fdepot_depotid", true, true, false,"",""));
            fields.Add(new CustomReportFields(1119, 0, "fdepot_s_name", "发货地名称", 80, EnumFieldSummany.唯一值, "fdepot_s_name", true, true, false,"",""));
            fields.Add(new CustomReportFields(1120, 0, "fdepot_f_name", "发货地全称", 80, EnumFieldSummany.唯一值, "fdepot_f_name", true, true, false,"",""));
            fields.Add(new CustomReportFields(1121, 0, "fdepot_helpid", "发货地助记码", 80, EnumFieldSummany.唯一值, "fdepot_helpid", true, true, false,"",""));
            //----调入方信息列显视---------
            fields.Add(new CustomReportFields(1122, 0, "smerchant1_merchantid", "收货地一级结算方编号", 80, EnumFieldSummany.唯一值, "smerchant1_merchantid", true, true, false,"",""));
            // The receiving side mirrors the sending side through main.in_id. sdepot is that
            // depot, smerchant1 is found by sdepot.parentid and smerchant2 by sdepot.merchant_id,
            // all through LEFT JOINs.
            fields.Add(new CustomReportFields(1123, 0, "smerchant1_s_name", "收货地一级结算方名称", 80, EnumFieldSummany.唯一值, "smerchant1_s_name", true, true, false,"",""));
            fields.Add(new CustomReportFields(1124, 0, "smerchant1_f_name", "收货地一级结算方全称", 80, EnumFieldSummany.唯一值, "smerchant1_f_name", true, true, false,"",""));
            fields.Add(new CustomReportFields(1125, 0, "smerchant1_helpid", "收货地一级结算方助记码", 80, EnumFieldSummany.唯一值, "smerchant1_helpid", true, true, false,"",""));
            fields.Add(new CustomReportFields(1126, 0, "smerchant2_merchantid", "收货地二级结算方编号", 80, EnumFieldSummany.唯一值, "smerchant2_merchantid", true, true, false,"",""));
            fields.Add(new CustomReportFields(1127, 0, "smerchant2_s_name", "收货地二级结算方名称", 80, EnumFieldSummany.唯一值, "smerchant2_s_name", true, true, false,"",""));
            fields.Add(new CustomReportFields(1128, 0, "smerchant2_f_name", "收货地二级结算方全称", 80, EnumFieldSummany.唯一值, "smerchant2_f_name", true, true, false,"",""));
            fields.Add(new CustomReportFields(1129, 0, "smerchant2_helpid", "收货地二级结算方助记码", 80, EnumFieldSummany.唯一值, "smerchant2_helpid", true, true, false,"",""));
            // When main.in_id is null, the receiving depot and both receiving merchants are null
            // together, because the merchant joins read their keys from sdepot.
            fields.Add(new CustomReportFields(1130, 0, "sdepot_depotid", "收货地编号", 80, EnumFieldSummany.唯一值, "sdepot_depotid", true, true, false,"",""));
            fields.Add(new CustomReportFields(1131, 0, "sdepot_s_name", "收货地名称", 80, EnumFieldSummany.唯一值, "sdepot_s_name", true, true, false,"",""));
            fields.Add(new CustomReportFields(1132, 0, "sdepot_f_name", "收货地全称", 80, EnumFieldSummany.唯一值, "sdepot_f_name", true, true, false,"",""));
            fields.Add(new CustomReportFields(1133, 0, "sdepot_helpid", "收货地助记码", 80, EnumFieldSummany.唯一值, "sdepot_helpid", true, true, false,"",""));
            //----制单人信息列显视---------
            fields.Add(new CustomReportFields(1134, 0, "cr_user", "制单人编号", 80, EnumFieldSummany.唯一值, "cr_user", true, true, false, "", ""));
            // cr_user is main.cr_code in the query, so the field name and the underlying column
            // differ. cr_name keeps its column name, and cr_date is main.cr_date cast to date.
            fields.Add(new CustomReportFields(1135, 0, "cr_name", "制单人", 80, EnumFieldSummany.唯一值, "cr_name", true, true, false, "", ""));
            fields.Add(new CustomReportFields(1136, 0, "cr_date", "制单日期", 80, EnumFieldSummany.唯一值, "cr_date", true, true, false, "", ""));
            //----审核人人信息列显视---------
            fields.Add(new CustomReportFields(1137, 0, "chk_user", "审核人编号", 80, EnumFieldSummany.唯一值, "chk_user", true, true, false, "", ""));
            // The approval fields read the shk_ columns of the temporary table: chk_user is
            // main.shk_code, chk_name is main.shk_name and chk_date is main.shk_date cast to date.
            fields.Add(new CustomReportFields(1138, 0, "chk_name", "审核人", 80, EnumFieldSummany.唯一值, "chk_name", true, true, false, "", ""));
            fields.Add(new CustomReportFields(1139, 0, "chk_date", "审核日期", 80, EnumFieldSummany.唯一值, "chk_date", true, true, false, "", ""));
            //----登账人人信息列显视---------
            fields.Add(new CustomReportFields(1140, 0, "sure_user", "登账人编号", 80, EnumFieldSummany.唯一值, "sure_user", true, true, false, "", ""));
            // sure_user is main.sure_code. sure_name and sure_date read columns of the same names,
            // and the date is again cast so that the time of day is dropped.
            fields.Add(new CustomReportFields(1141, 0, "sure_name", "登账人", 80, EnumFieldSummany.唯一值, "sure_name", true, true, false, "", ""));
            fields.Add(new CustomReportFields(1142, 0, "sure_date", "登账日期", 80, EnumFieldSummany.唯一值, "sure_date", true, true, false, "", ""));
            //----仓店一二级结算信息列显视---------
            fields.Add(new CustomReportFields(1143, 0, "merchant1_merchantid", "仓店一级结算方编号", 80, EnumFieldSummany.唯一值, "merchant1_merchantid", true, true, false, "", ""));
            // These merchants belong to the storehouse depot: merchant1 is looked up by
            // depot.parentid and merchant2 by depot.merchant_id. The sending and receiving groups
            // use the same pattern for their own depots.
            fields.Add(new CustomReportFields(1144, 0, "merchant1_s_name", "仓店一级结算方名称", 80, EnumFieldSummany.唯一值, "merchant1_s_name", true, true, false, "", ""));
            fields.Add(new CustomReportFields(1145, 0, "merchant1_f_name", "仓店一级结算方全称", 80, EnumFieldSummany.唯一值, "merchant1_f_name", true, true, false, "", ""));
            fields.Add(new CustomReportFields(1146, 0, "merchant1_helpid", "仓店一级结算方助记码", 80, EnumFieldSummany.唯一值, "merchant1_helpid", true, true, false, "", ""));
            fields.Add(new CustomReportFields(1147, 0, "merchant2_merchantid", "仓店二级结算方编号", 80, EnumFieldSummany.唯一值, "merchant2_merchantid", true, true, false, "", ""));
            fields.Add(new CustomReportFields(1148, 0, "merchant2_s_name", "仓店二级结算方名称", 80, EnumFieldSummany.唯一值, "merchant2_s_name", true, true, false, "", ""));
            fields.Add(new CustomReportFields(1149, 0, "merchant2_f_name", "仓店二级结算方全称", 80, EnumFieldSummany.唯一值, "merchant2_f_name", true, true, false, "", ""));
            fields.Add(new CustomReportFields(1150, 0, "merchant2_helpid", "仓店二级结算方助记码", 80, EnumFieldSummany.唯一值, "merchant2_helpid", true, true, false, "", ""));



            // style_st_pitch and style_st_weight read st_pitch and st_weight from b_style like the
            // other style attributes, although they are added after the merchant group.
            fields.Add(new CustomReportFields(1152, 0, "style_st_pitch", "款式定位", 80, EnumFieldSummany.唯一值, "style_st_pitch", true, true, false, "", ""));
            fields.Add(new CustomReportFields(1153, 0, "style_st_weight", "款式克重", 80, EnumFieldSummany.唯一值, "style_st_weight", true, true, false, "", ""));
            // The id 99999 lies outside the 1001–1153 range used by the other fields. It still has
            // to be unique within this list.
            fields.Add(new CustomReportFields(99999, 0, "color_st_color_system", "颜色色系", 80, EnumFieldSummany.唯一值, "color_st_color_system", true, true, false, "", ""));
            // A new array is built on every call. With byviewcost false and byviewprice true, for
            // example, the four cost fields are left out and the five document price fields are
            // included, while every other field is added in both cases.
            return fields;
        }

        /// <summary>
        /// 获取数据
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity GetReportData()
        {
            // The report connection is created once and shared by every step below: building the
            // temporary table, every insert, the zero clean-up and the returned query text that
            // names the table. The using block disposes the connection when the method returns,
            // including when an exception is thrown.
            using (DbReport db = this.self.GetDbReport())
            {
                // dataentity is filled only at the end, with query text; nothing before that
                // writes to it.
                var dataentity = new CloudDataEntity();
                //main临时表
                if (this.self.GetDbObject == null)
                    throw new ResultException("请选择一个业务!");
                // From this point on the cache is known not to be null.
                var cache = this.self.GetDbObject;
                var date_access = new DAPublicReportFields();
                // CreateTable is called on temp_table before any AddS method receives that name,
                // and ClearZero gets the name only after every flagged AddS call has returned. The
                // order of these blocks therefore has to stay as written.
                var business_report = new DABusinessReport();
                // The temporary table name is the caller's temp table prefix plus "main". The
                // returned query reads from this same name, so both places must build it
                // identically.
                string temp_table = this.self.GetTempTable + "main";
                //创建所有业务数据临时表
                business_report.CreateTable(db, temp_table);
                int i = 0;
                //产品类别-----------------
                if (cache.GetBoolean("1002"))
                { business_report.AddS1002(db, temp_table, this.self.Params); i++; }
                // Every business key is a numeric string read independently with GetBoolean, so
                // any mix can be set. When none is set, no AddS method runs, and CreateTable is
                // the only call that touches the table before the query text is built.
                if (cache.GetBoolean("1003"))
                { business_report.AddS1003(db, temp_table, this.self.Params); i++; }
                // Calls run in the order written here, not the order in which keys were chosen.
                // With only 6001 and 1003 set, AddS1003 runs first and AddS6001 runs last.
                if (cache.GetBoolean("1004"))
                { business_report.AddS1004(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("1005"))
                { business_report.AddS1005(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("1006"))
                { business_report.AddS1006(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("1007"))
                { business_report.AddS1007(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("1008"))
                { business_report.AddS1008(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("1009"))
                { business_report.AddS1009(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("1010"))
                { business_report.AddS1010(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("1011"))
                { business_report.AddS1011(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("1012"))
                { business_report.AddS1012(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("1013"))
                { business_report.AddS1013(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("1014"))
                { business_report.AddS1014(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("1015"))
                { business_report.AddS1015(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("1016"))
                { business_report.AddS1016(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("1017"))
                { business_report.AddS1017(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("1018"))
                { business_report.AddS1018(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("1019"))
                { business_report.AddS1019(db, temp_table, this.self.Params); i++; }
                //检查货号------------------
                if (cache.GetBoolean("2001"))
                { business_report.AddS2001(db, temp_table, this.self.Params); i++; }
                // Keys in the 2000 range follow the same rule of one key, one method. The number
                // after AddS always equals the cache key tested just above it.
                if (cache.GetBoolean("2002"))
                { business_report.AddS2002(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("2003"))
                { business_report.AddS2003(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("2004"))
                { business_report.AddS2004(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("2005"))
                { business_report.AddS2005(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("2006"))
                { business_report.AddS2006(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("2007"))
                { business_report.AddS2007(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("2008"))
                { business_report.AddS2008(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("2009"))
                { business_report.AddS2009(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("2010"))
                { business_report.AddS2010(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("2011"))
                { business_report.AddS2011(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("2012"))
                { business_report.AddS2012(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("2013"))
                { business_report.AddS2013(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("2014"))
                { business_report.AddS2014(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("2015"))
                { business_report.AddS2015(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("2016"))
                { business_report.AddS2016(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("2017"))
                { business_report.AddS2017(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("2018"))
                { business_report.AddS2018(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("2019"))
                { business_report.AddS2019(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("2020"))
                { business_report.AddS2020(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("2021"))
                { business_report.AddS2021(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("2022"))
                { business_report.AddS2022(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("2023"))
                { business_report.AddS2023(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("2024"))
                { business_report.AddS2024(db, temp_table, this.self.Params); i++; }
                if (cache.GetBoolean("2025"))
                { business_report.AddS2025(db, temp_table, this.self.Params); i++; }
            //收货-------------------
            if (cache.GetBoolean("3001"))
                { business_report.AddS3001(db, temp_table, this.self.Params); i++; }
            // Every call, in every group, receives this.self.Params, the same parameter collection
            // that later supplies filter_zero_nums to the ClearZero check.
            if (cache.GetBoolean("3002"))
                { business_report.AddS3002(db, temp_table, this.self.Params); i++; }
            if (cache.GetBoolean("3003"))
                { business_report.AddS3003(db, temp_table, this.self.Params); i++; }
            //批发销售----------------
            if (cache.GetBoolean("4001"))
            { business_report.AddS4001(db, temp_table, this.self.Params); i++; }
            // The wholesale keys 4001 to 4004 come after the receiving keys, so their calls run
            // after any receiving call in the same request.
            if (cache.GetBoolean("4002"))
            { business_report.AddS4002(db, temp_table, this.self.Params); i++; }
            if (cache.GetBoolean("4003"))
            { business_report.AddS4003(db, temp_table, this.self.Params); i++; }
            if (cache.GetBoolean("4004"))
            { business_report.AddS4004(db, temp_table, this.self.Params); i++; }
            //采购订货-------------
            if (cache.GetBoolean("5001"))
            { business_report.AddS5001(db, temp_table, this.self.Params); i++; }
            // Each key is checked exactly once, so a key set to true causes exactly one call to
            // its AddS method per request.
            if (cache.GetBoolean("5002"))
            { business_report.AddS5002(db, temp_table, this.self.Params); i++; }
            if (cache.GetBoolean("5003"))
            { business_report.AddS5003(db, temp_table, this.self.Params); i++; }
            if (cache.GetBoolean("5004"))
            { business_report.AddS5004(db, temp_table, this.self.Params); i++; }
            if (cache.GetBoolean("5005"))
            { business_report.AddS5005(db, temp_table, this.self.Params); i++; }
            if (cache.GetBoolean("5006"))
            { business_report.AddS5006(db, temp_table, this.self.Params); i++; }
            //零售销售----------
            if (cache.GetBoolean("6001"))
            { business_report.AddS6001(db, temp_table, this.self.Params); i++; }
            // An exception thrown by any AddS call ends the method at that point, so neither
            // ClearZero nor the query text is reached.
            if (cache.GetBoolean("6002"))
            { business_report.AddS6002(db, temp_table, this.self.Params); i++; }
            if (cache.GetBoolean("6003"))
            { business_report.AddS6003(db, temp_table, this.self.Params); i++; }
            if (cache.GetBoolean("6004"))
            { business_report.AddS6004(db, temp_table, this.self.Params); i++; }
            if (cache.GetBoolean("6005"))
            { business_report.AddS6005(db, temp_table, this.self.Params); i++; }
            if (cache.GetBoolean("6006"))
            { business_report.AddS6006(db, temp_table, this.self.Params); i++; }
            if (cache.GetBoolean("6007"))
            { business_report.AddS6007(db, temp_table, this.self.Params); i++; }
            if (cache.GetBoolean("6008"))
            { business_report.AddS6008(db, temp_table, this.self.Params); i++; }
            if (cache.GetBoolean("6009"))
            { business_report.AddS6009(db, temp_table, this.self.Params); i++; }
            if (cache.GetBoolean("6010"))
            { business_report.AddS6010(db, temp_table, this.self.Params); i++; }
            // 6011 is the last business key. After it, ClearZero runs only when Params holds
            // filter_zero_nums with the exact text "True"; C# string equality is case-sensitive,
            // so "true" would not match. The extra WHERE condition in the query is chosen
            // separately, by this.self.Get("filter_zero_nums").ToBool(). When that is true, {1}
            // becomes "AND main.nums <> 0", so a row with nums 0 is left out while rows with nums
            // -1 or 1 both remain.
            if (cache.GetBoolean("6011"))
            { business_report.AddS6011(db, temp_table, this.self.Params); i++; }
            
            //清0数组
            if (this.self.Params.Get("filter_zero_nums").Value == "True")
                business_report.ClearZero(db,temp_table);
            // The string returned here is only the tail of a statement and starts at FROM. The
            // caller has to put its own SELECT list in front of it, and that list can only use
            // aliases defined inside the tdb subquery. Every field name registered in GetFields
            // must therefore match one of those aliases exactly. If you rename an alias here
            // without renaming the field, or the other way round, that column stops resolving. {0}
            // is the temporary table filled above. {1} is either empty or an extra condition,
            // appended after WHERE 1 = 1 so it can always start with AND.
            dataentity.Data = string.Format(
            @" 
FROM (
    SELECT main.id main_id
        ,main.sid main_sid
        ,main.supp_id main_supp_id
        ,supp.supplierid supp_supplierid
        ,supp.s_name supp_s_name
        ,supp.f_name supp_f_name
        ,supp.helpid supp_helpid
        ,supp.st_lx_name supp_st_lx_name
        ,supp.st_tel supp_st_tel
        ,supp.st_add supp_st_add
        ,main.storehouse_id main_storehouse_id
        ,depot.depotid depot_depotid
        ,depot.s_name depot_s_name
        ,depot.helpid depot_helpid
        ,depot.st_area depot_st_areas
        ,depot.st_proportion depot_st_proportion
        ,depot.st_add depot_st_address
        ,depot.st_province storehouse_prov
        ,depot.st_city storehouse_city
        ,depot.st_district storehouse_region
        ,depot.st_lx_name depot_st_lx_name
        ,depot.st_tel depot_st_tel
        ,depot.st_fax depot_st_fax
        ,depot.st_add depot_st_add
        ,depot.st_floor depot_st_floor
        ,depot.st_area depot_st_area
        ,depot.st_floor_manager depot_st_floor_manager
        ,depot.st_container_type depot_st_container_type
        ,depot.st_buss_circle depot_st_buss_circle
        ,depot.st_disp_num depot_st_disp_num
        ,depot.st_shop_scale depot_st_shop_scale
        ,depot.st_shop_bdsums depot_st_shop_bdsums
        ,depot.st_entry_date depot_st_entry_date
        ,depot.st_take_date depot_st_take_date
        ,depot.st_bank_name depot_st_bank_name
        ,depot.st_bank_account depot_st_bank_account
        ,depot.st_buss_empcount depot_st_buss_empcount
        ,CAST(depot.st_contract_bgdate AS date) depot_st_contract_bgdate
        ,CAST(depot.st_contract_eddate AS date) depot_st_contract_eddate
        ,depot.st_store_code depot_st_store_code
        ,depot.st_finan_code depot_st_finan_code
        ,main.bill main_bill
        ,main.code main_code
        ,main.ref_code main_ref_code
        ,main.business_type main_business_type
        ,main.bill_type main_bill_type
        ,main.sku_id main_sku_id
        ,sku.clothingid sku_clothingid
        ,sku.oldclothing sku_oldclothing
        ,style.styleid styleid
        ,style.s_name style_s_name
        ,style.helpid style_helpid
        ,color.colorid colorid
        ,color.colorname color_colorname
        ,color.colorname color_st_color_system
        ,size.sizeid sizeid
        ,size.sizename size_sizename
        ,size.showorder size_order
        ,size.fieldindex size_fieldindex
        ,sizeg.code sizeg_code
        ,sizeg.name sizeg_name
        ,style.rptsizegrp_id size_showorder
        ,style.rptsizegrp_id sys_rptsizegrp_id
        ,style.unit style_unit
        ,style.st_year style_st_year
        ,style.st_month style_st_month
        ,style.st_dl style_st_dl
        ,style.st_xl style_st_xl
        ,style.st_cloth style_st_cloth
        ,style.st_xz style_st_xz
        ,style.st_type style_st_type
        ,style.st_sex style_st_sex
        ,style.st_pitch style_st_pitch
        ,style.st_weight style_st_weight
        ,style.st_patern style_st_patern
        ,style.st_bd style_st_bd
        ,style.st_selltype style_st_selltype
        ,style.st_form style_st_form
        ,style.st_stylist style_st_stylist
        ,style.st_price style_st_price
        ,style.st_material style_st_material
        ,style.st_template style_st_template
        ,style.st_element style_st_element
        ,style.st_colour style_st_colour
        ,style.st_clothlen style_st_clothlen
        ,style.st_outside style_st_outside
        ,style.st_thickness style_st_thickness
        ,style.st_buyer style_st_buyer
        ,style.st_dh_month style_st_dh_month
        ,style.st_dh_type style_st_dh_type
        ,style.st_dh_date style_st_dh_date
        ,style.st_attribute style_st_attribute
        ,style.st_color_system style_st_color_system
        ,style.st_color_block style_st_color_block
        ,ssupp.supplierid ssupp_supplierid
        ,ssupp.s_name ssupp_s_name
        ,style.style_label style_style_label
        ,style.comment style_comment
        ,style.h_cost style_h_cost
        ,style.j_cost style_j_cost
        ,style.j_price style_j_price
        ,style.x_price style_x_price
        ,style.pj_price style_pj_price
        ,style.px_price style_px_price
        ,ISNULL ( style.h_cost, 0 ) * main.nums style_h_costsums
        ,ISNULL ( style.j_cost, 0 ) * main.nums style_j_costsums
        ,ISNULL ( style.j_price, 0 ) * main.nums style_j_sums
        ,ISNULL ( style.x_price, 0 ) * main.nums style_x_sums
        ,ISNULL ( style.pj_price, 0 ) * main.nums style_pj_sums
        ,ISNULL ( style.px_price, 0 ) * main.nums style_px_sums
        ,main.nums main_nums
        ,main.j_cost main_j_cost
        ,main.j_price main_j_price
        ,main.x_price main_x_price
        ,main.s_price main_s_price
        ,main.discount main_discount
        ,CAST(main.discount AS decimal(18, 2)) two_discounts
        ,main.nums * main.j_cost j_costsums
        ,main.nums * main.j_price j_sums
        ,main.nums * main.x_price x_sums
        ,main.nums * main.s_price s_sums
        ,main.fcalcprice sx_price
        ,main.nums * main.fcalcprice spsums
        ,main.out_id main_out_id
        ,fdepot.depotid fdepot_depotid
        ,fdepot.s_name fdepot_s_name
        ,fdepot.f_name fdepot_f_name
        ,fdepot.helpid fdepot_helpid
        ,fmerchant1.merchantid fmerchant1_merchantid
        ,fmerchant1.s_name fmerchant1_s_name
        ,fmerchant1.f_name fmerchant1_f_name
        ,fmerchant1.helpid fmerchant1_helpid
        ,fmerchant2.merchantid fmerchant2_merchantid
        ,fmerchant2.s_name fmerchant2_s_name
        ,fmerchant2.f_name fmerchant2_f_name
        ,fmerchant2.helpid fmerchant2_helpid
        ,main.in_id main_in_id
        ,sdepot.depotid sdepot_depotid
        ,sdepot.s_name sdepot_s_name
        ,sdepot.f_name sdepot_f_name
        ,sdepot.helpid sdepot_helpid
        ,smerchant1.merchantid smerchant1_merchantid
        ,smerchant1.s_name smerchant1_s_name
        ,smerchant1.f_name smerchant1_f_name
        ,smerchant1.helpid smerchant1_helpid
        ,smerchant2.merchantid smerchant2_merchantid
        ,smerchant2.s_name smerchant2_s_name
        ,smerchant2.f_name smerchant2_f_name
        ,smerchant2.helpid smerchant2_helpid
        ,main.cr_code cr_user
        ,main.cr_name cr_name
        ,CAST(main.cr_date AS date) cr_date
        ,main.shk_code chk_user
        ,main.shk_name chk_name
        ,CAST(main.shk_date AS date) chk_date
        ,main.sure_code sure_user
        ,main.sure_name sure_name
        ,CAST(main.sure_date AS date) sure_date
        ,style.image_url style_image_url
        ,sku.rptsize_id rptsize_id
        ,merchant1.merchantid merchant1_merchantid
        ,merchant1.s_name merchant1_s_name
        ,merchant1.f_name merchant1_f_name
        ,merchant1.helpid merchant1_helpid
        ,merchant2.merchantid merchant2_merchantid
        ,merchant2.s_name merchant2_s_name
        ,merchant2.f_name merchant2_f_name
        ,merchant2.helpid merchant2_helpid
    FROM {0} AS main
    LEFT JOIN b_supplier AS supp ON supp.id = main.supp_id
    LEFT JOIN b_depot AS depot ON depot.id = main.storehouse_id
    INNER JOIN b_clothing AS sku ON sku.id = main.sku_id
    INNER JOIN b_style AS style ON style.id = sku.style_id
    INNER JOIN b_color AS color ON color.id = sku.color_id
    INNER JOIN b_size AS size ON size.id = sku.size_id
    LEFT JOIN b_sizegroup AS sizeg ON sizeg.id = style.rptsizegrp_id
    LEFT JOIN dbo.b_supplier AS ssupp ON ssupp.id = style.supplier_id
    LEFT JOIN b_depot AS fdepot ON fdepot.id = main.out_id
    LEFT JOIN b_depot AS sdepot ON sdepot.id = main.in_id
    LEFT JOIN b_merchant AS merchant1 ON merchant1.id = depot.parentid
    LEFT JOIN b_merchant AS merchant2 ON merchant2.id = depot.merchant_id
    LEFT JOIN b_merchant AS fmerchant1 ON fmerchant1.id = fdepot.parentid
    LEFT JOIN b_merchant AS fmerchant2 ON fmerchant2.id = fdepot.merchant_id
    LEFT JOIN b_merchant AS smerchant1 ON smerchant1.id = sdepot.parentid
    LEFT JOIN b_merchant AS smerchant2 ON smerchant2.id = sdepot.merchant_id
    WHERE 1 = 1 {1}
) AS tdb", temp_table, (this.self.Get("filter_zero_nums").ToBool()? "AND main.nums <> 0" : ""));
                // The result carries only query text. The rows stay in the temporary table for the
                // caller to read using that text.
                return dataentity;

            }
        }
        
    }
}
