/*
 * Defines a custom report for demand, allocation and dispatch documents, driven by a separate
 * dynamic query service. RegisterReport returns two JSON payloads: the column catalogue from
 * GetFields, and a register object that names GetReportData as the query entry point. GetFields
 * reads the session's cost and price permission flags and blanks the protected money columns when
 * a flag is off. GetReportData fills three temporary tables from the request parameters and adds
 * ordering columns to the data table. It then returns only a FROM clause joining those tables. The
 * dynamic query service combines that clause with the column expressions from GetFields, so table
 * aliases and column names must agree on both sides.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using RENVAREX.Report.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// 报表管理-需配发综合自定义报表-综合报表
    /// </summary>
    [ApiAttr("报表管理-需配发综合自定义报表-综合报表")]
    public class BLComplexNeedQuotaSellReport : BaseBusiness
    {
        /// <summary>
        /// 获取需配发综合自定义报表字段
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.complex.needquotasell.register", "获取需配发综合自定义报表字段")]
        public CloudDataEntity RegisterReport()
        {
            // Data and MessageInfo carry different payloads. Data gets the serialized field
            // catalogue and MessageInfo gets the serialized register, so a caller must read both.
            CloudDataEntity result = new CloudDataEntity();

            //调用该方法会调用动态查询接口进行查询
            //调用该方法需要传入Fields
            DefineReportRegister register = new DefineReportRegister();
            // Three powers are added to the register before it is serialized: Depot, Style and
            // ViewCost. What each power restricts is decided by DefineReportRegister, not here.
            register.AddPower(EnumDefinePower.Depot);
            register.AddPower(EnumDefinePower.Style);
            register.AddPower(EnumDefinePower.ViewCost);
            // The string is the literal name of GetReportData in this class. Renaming that method
            // means changing this value too, since nothing else links them.
            register.report_query = "GetReportData";

            // GetFields is rebuilt on every call, so the catalogue always reflects the cost and
            // price flags of the session making the request.
            result.Data = JsonHelper.ModelToJson(this.GetFields());
            result.MessageInfo = JsonHelper.ModelToJson(register);

            return result;
        }

        /// <summary>
        /// Builds the column catalogue in a fixed order. Money columns that depend on permissions
        /// come first, then grouping, quantity and price columns, then separately handled
        /// calculated columns, and finally the shared depot and style columns from
        /// BLPublicReportFields. Grouping entries carry GROUP with an expression over data_table.
        /// Measure entries carry Sum or Avg with an empty or plain column expression.
        /// </summary>
        public CustomReportFieldsArray GetFields()
        {
            CustomReportFieldsArray f = new CustomReportFieldsArray();
            BLPublicReportFields rf = new BLPublicReportFields();

            #region 可计算隐藏字段

            // Both permission flags come from the session's DbObject and are read once, so a
            // change during this call would not affect the list being built.
            DbObject obj = self.GetDbObject;
            bool can_view_cost = obj.GetBoolean("byviewcost");
            bool can_view_price = obj.GetBoolean("byviewprice");
            // These fields are added unconditionally, before the permission checks, because
            // SetCalcField below finds them by id. Hiding a column therefore keeps it in the
            // catalogue and only replaces its expression.
            f.AddRange(new CustomReportFields[]
            {
                new CustomReportFields(3029, 0, "data_table.j_cost", "成本价", 60, EnumFieldSummany.Avg, "", false, false, true, "", ""),
                new CustomReportFields(3033, 0, "data_table.jcsums", "成本金额", 60, EnumFieldSummany.Sum, "", false, false, true, "", ""),
                new CustomReportFields(3036, 0, "data_table.st_jcsums", "款式成本金额", 80, EnumFieldSummany.Sum, "", false, false, true, "", ""),
                new CustomReportFields(3026, 0, "data_table.discount", "折扣",  60, EnumFieldSummany.Avg, "", false, false, true, "", ""),
                new CustomReportFields(3027, 0, "data_table.s_price", "结算价",  60, EnumFieldSummany.Avg, "", false, false, true, "", ""),
                new CustomReportFields(3031, 0, "data_table.spsums", "结算金额",  60, EnumFieldSummany.Sum, "", false, false, true, "", ""),
                new CustomReportFields(3062, 0, "data_table.sp_spsums", "实配结算金额",  100, EnumFieldSummany.Sum, "", false, false, true, "", ""),
                new CustomReportFields(3064, 0, "data_table.sjxpcy_spsums", "实际需配差异结算金额",  150, EnumFieldSummany.Sum, "", false, false, true, "", ""),
                new CustomReportFields(3066, 0, "data_table.xpcy_spsums", "需配差结算金额",  100, EnumFieldSummany.Sum, "", false, false, true, "", ""),
                new CustomReportFields(3069, 0, "data_table.ph_spsums", "配货结算金额",  100, EnumFieldSummany.Sum, "", false, false, true, "", ""),
                new CustomReportFields(3072, 0, "data_table.fh_spsums", "发货结算金额",  100, EnumFieldSummany.Sum, "", false, false, true, "", ""),
                new CustomReportFields(3074, 0, "data_table.pfcy_spsums", "配发差异结算金额",  135, EnumFieldSummany.Sum, "", false, false, true, "", ""),
                new CustomReportFields(99999003, 0, "data_table.ph_s_price", "配货结算价",  100, EnumFieldSummany.Avg, "data_table.ph_s_price", false, false, true, "", ""),
                new CustomReportFields(99999005, 0, "data_table.fh_s_price", "发货结算价",  100, EnumFieldSummany.Avg, "data_table.fh_s_price", false, false, true, "", ""),
                new CustomReportFields(99999010, 0, "data_table.xfcy_spsums", "需发差结算金额",  100, EnumFieldSummany.Sum, "data_table.xfcy_spsums", false, false, true, "", ""),
            });

            // Only ids 3029, 3033 and 3036 depend on the cost flag. Each is given the calc
            // expression "null" with a note, so the column still exists but shows empty. Original
            // price (3028) and current price (3025) columns in the next block are not touched.
            if (!can_view_cost)
            {
                f.SetCalcField(3029, "null", "无成本价权限，显示为空");
                f.SetCalcField(3033, "null", "无成本价权限，显示为空");
                f.SetCalcField(3036, "null", "无成本价权限，显示为空");
            }
            // The twelve ids here are exactly the entries of the first block that are not cost
            // columns. Every entry of that block is therefore governed by exactly one of the two
            // flags. A new settlement-price column added to the first block must also be listed
            // here, or it will show values without the price permission.
            if (!can_view_price)
            {
                f.SetCalcField(3026, "null", "无结算价权限，显示为空");
                f.SetCalcField(3027, "null", "无结算价权限，显示为空");
                f.SetCalcField(3031, "null", "无结算价权限，显示为空");
                f.SetCalcField(3062, "null", "无结算价权限，显示为空");
                f.SetCalcField(3064, "null", "无结算价权限，显示为空");
                f.SetCalcField(3066, "null", "无结算价权限，显示为空");
                f.SetCalcField(3069, "null", "无结算价权限，显示为空");
                f.SetCalcField(3072, "null", "无结算价权限，显示为空");
                f.SetCalcField(3074, "null", "无结算价权限，显示为空");
                f.SetCalcField(99999003, "null", "无结算价权限，显示为空");
                f.SetCalcField(99999005, "null", "无结算价权限，显示为空");
                f.SetCalcField(99999010, "null", "无结算价权限，显示为空");
            }

            #endregion 可计算隐藏字段

            // Together with the first block, this block covers every id from 3001 to 3074 exactly
            // once. Fields 3004 and 3040 group on MAX of selltype_order and salestype_order. Those
            // columns exist only because GetReportData adds them to the data temp table. Field
            // 3023 uses MAX(data_table.size_showorder) instead of the sizeid column.
            f.AddRange(new CustomReportFields[]
            {
                new CustomReportFields(3001, 0, "data_table.bill_type", "业务类型", 70, EnumFieldSummany.GROUP, "data_table.bill_type", true, true, false, "", ""),
                new CustomReportFields(3002, 0, "data_table.code", "单据编号", 165, EnumFieldSummany.GROUP, "data_table.code", true, true, false, "", ""),
                new CustomReportFields(3003, 0, "data_table.bill", "自编单号", 165, EnumFieldSummany.GROUP, "data_table.bill", true, true, false, "", ""),
                new CustomReportFields(3004, 0, "data_table.selltype", "单据类型", 70, EnumFieldSummany.GROUP, "MAX(data_table.selltype_order),data_table.selltype", true, true, false, "", ""),
                new CustomReportFields(3005, 0, "data_table.setdepotid", "仓库编号", 77, EnumFieldSummany.GROUP, "data_table.setdepotid", true, true, false, "", ""),
                new CustomReportFields(3006, 0, "data_table.setdepot_name", "仓库名称", 99, EnumFieldSummany.GROUP, "data_table.setdepot_name", true, true, false, "", ""),
                new CustomReportFields(3007, 0, "data_table.depotid", "需求店铺编号", 100, EnumFieldSummany.GROUP, "data_table.depotid", true, true, false, "", ""),
                new CustomReportFields(3008, 0, "data_table.depot_name", "需求店铺名称", 100, EnumFieldSummany.GROUP, "data_table.depot_name", true, true, false, "", ""),
                new CustomReportFields(3009, 0, "data_table.set_date", "需求日期", 75, EnumFieldSummany.GROUP, "data_table.set_date", true, true, false, "", ""),
                new CustomReportFields(3010, 0, "data_table.bill_commment", "单据备注", 119, EnumFieldSummany.GROUP, "data_table.bill_commment", true, true, false, "", ""),
                new CustomReportFields(3011, 0, "data_table.cr_name", "制单人", 55, EnumFieldSummany.GROUP, "data_table.cr_name", true, true, false, "", ""),
                new CustomReportFields(3012, 0, "data_table.cr_date", "制单日期", 75, EnumFieldSummany.GROUP, "data_table.cr_date", true, true, false, "", ""),
                new CustomReportFields(3013, 0, "data_table.chk_name", "审核人", 55, EnumFieldSummany.GROUP, "data_table.chk_name", true, true, false, "", ""),
                new CustomReportFields(3014, 0, "data_table.chk_date", "审核日期", 75, EnumFieldSummany.GROUP, "data_table.chk_date", true, true, false, "", ""),
                new CustomReportFields(3015, 0, "data_table.sure_name", "登账人", 55, EnumFieldSummany.GROUP, "data_table.sure_name", true, true, false, "", ""),
                new CustomReportFields(3016, 0, "data_table.sure_date", "登账日期", 75, EnumFieldSummany.GROUP, "data_table.sure_date", true, true, false, "", ""),
                new CustomReportFields(3017, 0, "data_table.clothingid", "款号", 100, EnumFieldSummany.GROUP, "data_table.clothingid", true, true, false, "", ""),
                new CustomReportFields(3018, 0, "data_table.styleid", "款式编码", 80, EnumFieldSummany.GROUP, "data_table.styleid", true, true, false, "", ""),
                new CustomReportFields(3019, 0, "data_table.style_name", "款式名称", 100, EnumFieldSummany.GROUP, "data_table.style_name", true, true, false, "", ""),
                new CustomReportFields(3020, 0, "data_table.style_help", "款式助记码", 70, EnumFieldSummany.GROUP, "data_table.style_help", true, true, false, "", ""),
                new CustomReportFields(3021, 0, "data_table.colorid", "颜色编号", 70, EnumFieldSummany.GROUP, "data_table.colorid", true, true, false, "", ""),
                new CustomReportFields(3022, 0, "data_table.colorname", "颜色名称", 70, EnumFieldSummany.GROUP, "data_table.colorname", true, true, false, "", ""),
                new CustomReportFields(3023, 0, "data_table.sizeid", "款式尺码", 60, EnumFieldSummany.GROUP, "MAX(data_table.size_showorder)", true, true, false, "", ""),
                new CustomReportFields(3024, 0, "data_table.nums", "需求数量",  100, EnumFieldSummany.Sum, "", false, false, true, "", ""),
                new CustomReportFields(3025, 0, "data_table.x_price", "现价",  60, EnumFieldSummany.Avg, "", false, false, true, "", ""),
                new CustomReportFields(3028, 0, "data_table.j_price", "原价",  60, EnumFieldSummany.Avg, "", false, false, true, "", ""),
                new CustomReportFields(3030, 0, "data_table.xpsums", "现价金额",  60, EnumFieldSummany.Sum, "", false, false, true, "", ""),
                new CustomReportFields(3032, 0, "data_table.jpsums", "原价金额",  60, EnumFieldSummany.Sum, "", false, false, true, "", ""),
                new CustomReportFields(3034, 0, "data_table.st_xpsums", "款式现价金额",  80, EnumFieldSummany.Sum, "", false, false, true, "", ""),
                new CustomReportFields(3035, 0, "data_table.st_jpsums", "款式原价金额",  80, EnumFieldSummany.Sum, "", false, false, true, "", ""),
                new CustomReportFields(3037, 0, "data_table.bsureyear", "需求年份",  120, EnumFieldSummany.GROUP, "data_table.bsureyear", true, true, false, "", ""),
                new CustomReportFields(3038, 0, "data_table.bsuremonth", "需求月份",  120, EnumFieldSummany.GROUP, "data_table.bsuremonth", true, true, false, "", ""),
                new CustomReportFields(3039, 0, "data_table.bsureday", "需求天",  120, EnumFieldSummany.GROUP, "data_table.bsureday", true, true, false, "", ""),
                new CustomReportFields(3040, 0, "data_table.salestype", "销售类型",  120, EnumFieldSummany.GROUP, "MAX(data_table.salestype_order),data_table.salestype", true, true, false, "", ""),
                new CustomReportFields(3041, 0, "data_table.style_comment", "单据款式备注",  120, EnumFieldSummany.GROUP, "data_table.style_comment", true, true, false, "", ""),
                new CustomReportFields(3042, 0, "data_table.getdepotst_area", "收货店铺地区",  100, EnumFieldSummany.GROUP, "data_table.getdepotst_area", true, true, false, "", ""),
                new CustomReportFields(3043, 0, "data_table.getdepotst_level", "收货店铺等级",  100, EnumFieldSummany.GROUP, "data_table.getdepotst_level", true, true, false, "", ""),
                new CustomReportFields(3044, 0, "data_table.getst_depotclassify", "收货店铺分级",  100, EnumFieldSummany.GROUP, "data_table.getst_depotclassify", true, true, false, "", ""),
                new CustomReportFields(3045, 0, "data_table.getst_depotarea", "收货店铺分区",  100, EnumFieldSummany.GROUP, "data_table.getst_depotarea", true, true, false, "", ""),
                new CustomReportFields(3046, 0, "data_table.getst_commissioner", "收货专员分区",  100, EnumFieldSummany.GROUP, "data_table.getst_commissioner", true, true, false, "", ""),
                new CustomReportFields(3047, 0, "data_table.setdepotst_area", "发货店铺地区",  100, EnumFieldSummany.GROUP, "data_table.setdepotst_area", true, true, false, "", ""),
                new CustomReportFields(3048, 0, "data_table.setdepotst_level", "发货店铺等级",  100, EnumFieldSummany.GROUP, "data_table.setdepotst_level", true, true, false, "", ""),
                new CustomReportFields(3049, 0, "data_table.setst_depotclassify", "发货店铺分级",  100, EnumFieldSummany.GROUP, "data_table.setst_depotclassify", true, true, false, "", ""),
                new CustomReportFields(3050, 0, "data_table.setst_depotarea", "发货店铺分区",  100, EnumFieldSummany.GROUP, "data_table.setst_depotarea", true, true, false, "", ""),
                new CustomReportFields(3051, 0, "data_table.setst_commissioner", "发货专员分区",  100, EnumFieldSummany.GROUP, "data_table.setst_commissioner", true, true, false, "", ""),
                new CustomReportFields(3052, 0, "data_table.getst_mchclassfy", "收货结算方分级",  100, EnumFieldSummany.GROUP, "data_table.getst_mchclassfy", true, true, false, "", ""),
                new CustomReportFields(3053, 0, "data_table.getst_mcharea", "收货结算方分区",  100, EnumFieldSummany.GROUP, "data_table.getst_mcharea", true, true, false, "", ""),
                new CustomReportFields(3054, 0, "data_table.getst_mchcommissioner", "收货结算方专员",  100, EnumFieldSummany.GROUP, "data_table.getst_mchcommissioner", true, true, false, "", ""),
                new CustomReportFields(3055, 0, "data_table.setst_mchclassfy", "发货结算方分级",  100, EnumFieldSummany.GROUP, "data_table.setst_mchclassfy", true, true, false, "", ""),
                new CustomReportFields(3056, 0, "data_table.setst_mcharea", "发货结算方分区",  100, EnumFieldSummany.GROUP, "data_table.setst_mcharea", true, true, false, "", ""),
                new CustomReportFields(3057, 0, "data_table.setst_mchcommissioner", "发货结算方专员",  100, EnumFieldSummany.GROUP, "data_table.setst_mchcommissioner", true, true, false, "", ""),
                new CustomReportFields(3058, 0, "data_table.backrate", "退换货率",  100, EnumFieldSummany.GROUP, "data_table.backrate", true, true, false, "", ""),
                new CustomReportFields(3059, 0, "data_table.backdate", "退货日期",  100, EnumFieldSummany.GROUP, "data_table.backdate", true, true, false, "", ""),
                new CustomReportFields(3060, 0, "data_table.sp_nums", "实配数量",  100, EnumFieldSummany.Sum, "", false, false, true, "", ""),
                new CustomReportFields(3061, 0, "data_table.sp_xpsums", "实配现价金额",  100, EnumFieldSummany.Sum, "", false, false, true, "", ""),
                new CustomReportFields(3063, 0, "data_table.sjxpcy_nums", "实际需配差异数量",  135, EnumFieldSummany.Sum, "", false, false, true, "", ""),
                new CustomReportFields(3065, 0, "data_table.xpcy_nums", "需配差数量",  100, EnumFieldSummany.Sum, "", false, false, true, "", ""),
                new CustomReportFields(3067, 0, "data_table.ph_nums", "配货数量",  100, EnumFieldSummany.Sum, "", false, false, true, "", ""),
                new CustomReportFields(3068, 0, "data_table.ph_xpsums", "配货现价金额",  100, EnumFieldSummany.Sum, "", false, false, true, "", ""),
                new CustomReportFields(3070, 0, "data_table.fh_nums", "发货数量",  100, EnumFieldSummany.Sum, "", false, false, true, "", ""),
                new CustomReportFields(3071, 0, "data_table.fh_xpsums", "发货现价金额",  100, EnumFieldSummany.Sum, "", false, false, true, "", ""),
                new CustomReportFields(3073, 0, "data_table.pfcy_nums", "配发差异数量",  100, EnumFieldSummany.Sum, "", false, false, true, "", ""),
            });
            //单独处理的计算字段
            f.AddRange(new CustomReportFields[]
            {
                new CustomReportFields(99999001, 0, "data_table.oldclothing", "旧货号", 120, EnumFieldSummany.GROUP, "data_table.oldclothing", true, true, false, "", ""),
                new CustomReportFields(99999002, 0, "data_table.ph_x_price", "配货现价", 100, EnumFieldSummany.Avg, "data_table.ph_x_price", false, false, true, "", ""),
                new CustomReportFields(99999004, 0, "data_table.fh_x_price", "发货现价", 100, EnumFieldSummany.Avg, "data_table.fh_x_price", false, false, true, "", ""),
                new CustomReportFields(99999006, 0, "data_table.xfcy_nums", "需发差数量", 100, EnumFieldSummany.Sum, "data_table.xfcy_nums", false, false, true, "", ""),
                new CustomReportFields(99999008, 0, "data_table.xfcy_xpsums", "需发差现价金额", 100, EnumFieldSummany.Sum, "data_table.xfcy_xpsums", false, false, true, "", "")
            });
            // The shared depot field set is appended after this report's own fields. Ids must not
            // collide with the 3001–3074 range or the 99999xxx ids used above.
            f.AddRange(rf.GetDepotFields());
            // can_view_cost is passed on so the shared style columns follow the same cost
            // permission as this report's own cost columns.
            f.AddRange(rf.GetStyleFields(can_view_cost));
            f.AddRange(rf.GetDepotFields2());
            // The second shared style set depends on the session's user type and system parameters
            // rather than on the flags read above.
            f.AddRange(rf.GetStyleFields2(this.self.UserType, this.self.SystemParams));

            // The returned list contains both visible and hidden calculated entries. Permission
            // handling lives entirely in the expressions set by SetCalcField.
            return f;
        }

        /// <summary>
        /// 获取动态查询接口的数据
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity GetReportData()
        {
            CloudDataEntity result = new CloudDataEntity();

            // All temp table creation, inserts and the column changes below run on this one
            // DbReport. It is disposed when the block ends, after the FROM text has been built.
            using (DbReport db = this.self.GetDbReport())
            {
                DAPublicReportFields rf = new DAPublicReportFields();
                DAComplexNeedQuotaSellReport cds = new DAComplexNeedQuotaSellReport();
                #region 条件数据临时表名
                // The three names share the GetTempTable prefix and differ only by suffix. The
                // same variables are used in the FROM clause below, which keeps the insert targets
                // and the joined tables identical.
                string tb_Style = this.self.GetTempTable + "STYLE";
                string tb_Merco = this.self.GetTempTable + "MERCO";
                string tb_Data = this.self.GetTempTable + "DATA";
                #endregion

                #region 插入临时数据

                //初始化款式临时表
                rf.Insertbase_style(db, tb_Style, this.self.Params);
                //初始化店铺临时表
                rf.Insertbase_merc_one(db, tb_Merco, this.self.Params);
                //初始化数据临时表
                cds.Insertdata_table(db, tb_Data, this.self.Params);

                #endregion

                #region 单据类型临时表 1
                // The table name is concatenated directly into the SQL text. The column must be
                // added before UpdateMainShowOrder runs, because that call fills it. Field 3004's
                // group expression then reads it.
                db.Execute("ALTER TABLE " + tb_Data + " ADD selltype_order VARCHAR(50);", new { });
                // Fills selltype_order from the selltype column of the data table, using the
                // shared helper with this report's parameters.
                rf.UpdateMainShowOrder(db, tb_Data, "selltype_order",
                    "selltype", 3000, "", "", this.self.Params);
                #endregion

                #region 销售类型临时表 1
                // Same pattern as above, for sales type. The column has to exist before the next
                // call fills it, and field 3040's group expression depends on it.
                db.Execute("ALTER TABLE " + tb_Data + " ADD salestype_order VARCHAR(50);", new { });
                // Uses the same helper, with salestype as the source column and salestype_order as
                // the target.
                rf.UpdateMainShowOrder(db, tb_Data, "salestype_order",
                    "salestype", 3010, "", "", this.self.Params);
                #endregion

                #region 获取动态查询接口的数据
                // Only a FROM clause is returned; the select list comes from the field expressions
                // registered by GetFields. The aliases data_table, base_style and base_merc_one
                // must match the prefixes used in those expressions. The joins are inner joins, so
                // a data row whose style_id or depot_id has no row in the filtered style or depot
                // table is dropped from the report.
                result.Data = string.Format(
                @"FROM {0} AS data_table 
                  inner join {1} AS base_style ON data_table.style_id = base_style.id 
                  inner join {2} AS base_merc_one ON data_table.depot_id = base_merc_one.id",
                  tb_Data,
                  tb_Style,
                  tb_Merco);
                #endregion
            }

            // On success, result carries only the FROM text in Data. MessageInfo is left unset
            // here.
            return result;
        }
    }
}
