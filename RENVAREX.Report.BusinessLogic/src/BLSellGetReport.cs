/*
 * Defines a custom report of shipped and received goods, built in two calls: a registration call
 * and a data call. RegisterReport returns the column set built by GetFields, plus a register
 * object holding access powers, an explanatory note, one combo-box filter and the name of the data
 * method, GetReportData. GetFields blanks the cost and settlement-price columns when the current
 * user's byviewcost or byviewprice flag is false, by setting their calculation to null.
 * GetReportData fills three temporary tables from the request parameters and adds sort-order
 * columns. It then returns only a SQL FROM clause whose aliases data_table, base_style and
 * base_merc_one are the prefixes used by every field expression in GetFields.
 */
using System.Collections.Generic;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using System.Data;
using RENVAREX.Report.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// 商品发货收货自定义报表
    /// </summary>
    [ApiAttr("自定义报表商品发货收货")]
    public class BLSellGetReport : BaseBusiness
    {
        /// <summary>
        /// Registration entry point: the result carries two JSON payloads, the field list in Data
        /// and the register settings in MessageInfo, so a caller must read both.
        /// </summary>
        [ApiAttr("report.customsellget.data.register", "获取商品发货单自定义报表数据")]
        public CloudDataEntity RegisterReport()
        {
            CloudDataEntity result = new CloudDataEntity();

            // Each AddPower call adds one access power; this report adds three: GSO, STO and GDO.
            DefineReportRegister reportRegister = new DefineReportRegister();
            reportRegister.AddPower(EnumDefinePower.GSO);
            reportRegister.AddPower(EnumDefinePower.STO);
            reportRegister.AddPower(EnumDefinePower.GDO);
            // bySelStates is switched off, so the only state choice offered is the filter_states
            // combo box added below.
            reportRegister.bySelStates = false;
            reportRegister.report_comment = get_report_comment();
            // Single filter named filter_states, shown with the caption 汇总方式, with 已收货
            // preselected; that default must match one of the values returned by get_filter_dtype
            // exactly, otherwise nothing in the list matches it.
            reportRegister.AddFilter(
                new DefineReportParam[]{
                    new DefineReportParam(EnumDefineParam.Comb, "filter_states", "汇总方式", "查询条件",
                        "已收货", get_filter_dtype(), true),
                });
            // The query is named by a string rather than a delegate, so renaming GetReportData
            // without changing this literal leaves the report with no data method under this name.
            reportRegister.report_query = "GetReportData";
            // GetFields reads the current user's permission flags, so the column list in Data
            // depends on the user who calls this.
            result.Data = JsonHelper.ModelToJson(GetFields());
            result.MessageInfo = JsonHelper.ModelToJson(reportRegister);
            return result;
        }

        /// <summary>
        /// 具体的报表格式
        /// </summary>
        public CustomReportFieldsArray GetFields()
        {
            // The columns are built in four groups: permission-sensitive cost and price measures,
            // this report's own dimensions and quantities, shared depot and style columns from
            // BLPublicReportFields, and two trailing extra columns.
            CustomReportFieldsArray customReportFields = new CustomReportFieldsArray();

            BLPublicReportFields blPublicReportFields = new BLPublicReportFields();

            // Permissions come from the current user's DbObject; byviewcost governs the cost group
            // and byviewprice the settlement-price group.
            DbObject user_params = self.GetDbObject;
            bool costlook = user_params.GetBoolean("byviewcost");//成本权限
            bool priceCheck = user_params.GetBoolean("byviewprice");//价格权限  

            // These nine measures are added first so the SetCalcField calls below can find them by
            // id; they have an empty grouping expression and a summary kind such as HeJi, JinE or
            // PingJun, unlike the dimension columns.
            customReportFields.AddRange(new CustomReportFields[]{
                new CustomReportFields(3302, 0, "data_table.j_cost", "实际成本", 80, EnumFieldSummany.HeJi, "", false, false, true, "", ""),
                new CustomReportFields(3303, 0, "data_table.jcsums", "实际成本金额", 90, EnumFieldSummany.JinE, "", false, false, true, "", ""),
                new CustomReportFields(3401, 0, "data_table.style_h_cost", "款式计划成本", 100, EnumFieldSummany.JinE, "", false, false, true, "", ""),
                new CustomReportFields(3402, 0, "data_table.style_hcsums", "款式计划成本金额", 120, EnumFieldSummany.JinE, "", false, false, true, "", ""),
                new CustomReportFields(3403, 0, "data_table.style_j_cost", "款式实际成本", 100, EnumFieldSummany.JinE, "", false, false, true, "", ""),
                new CustomReportFields(3404, 0, "data_table.style_jcsums", "款式实际成本金额", 120, EnumFieldSummany.JinE, "", false, false, true, "", ""),
                new CustomReportFields(3309, 0, "data_table.s_price", "结算价", 80, EnumFieldSummany.HeJi, "", false, false, true, "", ""),
                new CustomReportFields(3400, 0, "data_table.spsums", "结算金额", 90, EnumFieldSummany.JinE, "", false, false, true, "", ""),
                new CustomReportFields(3308, 0, "data_table.discount", "折扣", 60, EnumFieldSummany.PingJun, "", false, false, true, "", ""),
            });

            // Without the cost flag, the six cost ids (3302 to 3304 and 3401 to 3404 as listed)
            // stay in the list but are calculated as null with an explanatory note, so the column
            // layout is the same for every user.
            if (!costlook)
            {
                customReportFields.SetCalcField(3302, "null", "无成本价权限，显示为空");
                customReportFields.SetCalcField(3303, "null", "无成本价权限，显示为空");
                customReportFields.SetCalcField(3401, "null", "无成本价权限，显示为空");
                customReportFields.SetCalcField(3402, "null", "无成本价权限，显示为空");
                customReportFields.SetCalcField(3403, "null", "无成本价权限，显示为空");
                customReportFields.SetCalcField(3404, "null", "无成本价权限，显示为空");
            }

            // Without the price flag, settlement price, settlement amount and discount (3309,
            // 3400, 3308) are nulled the same way; the 原价 and 现价 columns added later are not part
            // of this group.
            if (!priceCheck)
            {
                customReportFields.SetCalcField(3309, "null", "无结算价权限，显示为空");
                customReportFields.SetCalcField(3400, "null", "无结算价权限，显示为空");
                customReportFields.SetCalcField(3308, "null", "无结算价权限，显示为空");
            }

            // In each dimension column the last argument is its grouping expression; most repeat
            // the field itself, but 单据类型 groups by MAX(data_table.selltype_order) as well, a
            // column that exists only after GetReportData adds and fills it, and 款式尺码 groups only
            // by MAX(data_table.size_showorder).
            customReportFields.AddRange(new CustomReportFields[]{
                new CustomReportFields(3001, 0, "data_table.code", "单据编号", 165, EnumFieldSummany.Empty, "data_table.code"),
                new CustomReportFields(3002, 0, "data_table.bill", "自编单号", 165, EnumFieldSummany.Empty, "data_table.bill"),
                new CustomReportFields(3003, 0, "data_table.cz_code", "参照单号", 165, EnumFieldSummany.Empty, "data_table.cz_code"),
                new CustomReportFields(3004, 0, "data_table.selltype", "单据类型", 80, EnumFieldSummany.Empty, "MAX(data_table.selltype_order),data_table.selltype"),
                new CustomReportFields(3005, 0, "data_table.setdepotid", "发货地编号", 90, EnumFieldSummany.Empty, "data_table.setdepotid"),
                new CustomReportFields(3006, 0, "data_table.setdepot_name", "发货地名称", 90, EnumFieldSummany.Empty, "data_table.setdepot_name"),
                new CustomReportFields(3007, 0, "data_table.getdepotid", "收货地编号", 90, EnumFieldSummany.Empty, "data_table.getdepotid"),
                new CustomReportFields(3008, 0, "data_table.getdepot_name", "收货地名称", 90, EnumFieldSummany.Empty, "data_table.getdepot_name"),
                new CustomReportFields(3009, 0, "data_table.set_date", "发货日期", 80, EnumFieldSummany.Empty, "data_table.set_date"),
                new CustomReportFields(3100, 0, "data_table.comment", "单据备注", 119, EnumFieldSummany.Empty, "data_table.comment"),
                new CustomReportFields(3101, 0, "data_table.cr_name", "制单人", 80, EnumFieldSummany.Empty, "data_table.cr_name"),
                new CustomReportFields(3102, 0, "data_table.cr_date", "制单日期", 130, EnumFieldSummany.Empty, "data_table.cr_date"),
                new CustomReportFields(3103, 0, "data_table.chk_name", "发货审核人", 80, EnumFieldSummany.Empty, "data_table.chk_name"),
                new CustomReportFields(3104, 0, "data_table.chk_date", "发货审核日期", 130, EnumFieldSummany.Empty, "data_table.chk_date"),
                new CustomReportFields(3105, 0, "data_table.sure_name", "发货登账人", 80, EnumFieldSummany.Empty, "data_table.sure_name"),
                new CustomReportFields(3106, 0, "data_table.sure_date", "发货登账日期", 130, EnumFieldSummany.Empty, "data_table.sure_date"),
                new CustomReportFields(3107, 0, "data_table.getchk_name", "收货审核人", 80, EnumFieldSummany.Empty, "data_table.getchk_name"),
                new CustomReportFields(3108, 0, "data_table.getchk_date", "收货审核日期", 130, EnumFieldSummany.Empty, "data_table.getchk_date"),
                new CustomReportFields(3109, 0, "data_table.getsure_name", "收货登账人", 80, EnumFieldSummany.Empty, "data_table.getsure_name"),
                new CustomReportFields(3200, 0, "data_table.getsure_date", "收货登账日期", 130, EnumFieldSummany.Empty, "data_table.getsure_date"),
                new CustomReportFields(3201, 0, "data_table.clothingid", "款号", 120, EnumFieldSummany.Empty, "data_table.clothingid"),
                new CustomReportFields(3202, 0, "data_table.styleid", "款式编码", 100, EnumFieldSummany.Empty, "data_table.styleid"),
                new CustomReportFields(3203, 0, "data_table.style_name", "款式名称", 100, EnumFieldSummany.Empty, "data_table.style_name"),
                new CustomReportFields(3204, 0, "data_table.style_help", "款式助记码", 90, EnumFieldSummany.Empty, "data_table.style_help"),
                new CustomReportFields(3205, 0, "data_table.colorid", "颜色编号", 80, EnumFieldSummany.Empty, "data_table.colorid"),
                new CustomReportFields(3206, 0, "data_table.colorname", "颜色名称", 80, EnumFieldSummany.Empty, "data_table.colorname"),
                new CustomReportFields(3207, 0, "data_table.sizeid", "款式尺码", 80, EnumFieldSummany.Empty, "MAX(data_table.size_showorder)"),
                new CustomReportFields(3208, 0, "data_table.nums", "发货数量", 65, EnumFieldSummany.Number, "", false, false, true, "", ""),
                new CustomReportFields(3209, 0, "data_table.d_nums", "扫描数量", 65, EnumFieldSummany.Number, "", false, false, true, "", ""),
                new CustomReportFields(3304, 0, "data_table.j_price", "原价", 80, EnumFieldSummany.HeJi, "", false, false, true, "", ""),
                new CustomReportFields(3305, 0, "data_table.jpsums", "原价金额", 90, EnumFieldSummany.JinE, "", false, false, true, "", ""),
                new CustomReportFields(3306, 0, "data_table.x_price", "现价", 80, EnumFieldSummany.HeJi, "", false, false, true, "", ""),
                new CustomReportFields(3307, 0, "data_table.xpsums", "现价金额", 90, EnumFieldSummany.JinE, "", false, false, true, "", ""),
                new CustomReportFields(3405, 0, "data_table.style_xpsums", "款式现价金额", 100, EnumFieldSummany.JinE, "", false, false, true, "", ""),
                new CustomReportFields(3406, 0, "data_table.style_jpsums", "款式原价金额", 100, EnumFieldSummany.JinE, "", false, false, true, "", ""),
                new CustomReportFields(3408, 0, "data_table.sureyear", "发货年份", 120, EnumFieldSummany.Empty, "data_table.sureyear"),
                new CustomReportFields(3409, 0, "data_table.suremonth", "发货月份", 120, EnumFieldSummany.Empty, "data_table.suremonth"),
                new CustomReportFields(3500, 0, "data_table.sureday", "发货天", 120, EnumFieldSummany.Empty, "data_table.sureday"),
                new CustomReportFields(3501, 0, "data_table.getdepotst_area", "收货店铺地区", 100, EnumFieldSummany.Empty, "data_table.getdepotst_area"),
                new CustomReportFields(3502, 0, "data_table.getdepotst_level", "收货店铺等级", 100, EnumFieldSummany.Empty, "data_table.getdepotst_level"),
                new CustomReportFields(3503, 0, "data_table.getst_depotclassify", "收货店铺分级", 100, EnumFieldSummany.Empty, "data_table.getst_depotclassify"),
                new CustomReportFields(3504, 0, "data_table.getst_depotarea", "收货店铺分区", 100, EnumFieldSummany.Empty, "data_table.getst_depotarea"),
                new CustomReportFields(3505, 0, "data_table.getst_commissioner", "收货专员分区", 100, EnumFieldSummany.Empty, "data_table.getst_commissioner"),
                new CustomReportFields(3506, 0, "data_table.setdepotst_area", "发货店铺地区", 100, EnumFieldSummany.Empty, "data_table.setdepotst_area"),
                new CustomReportFields(3507, 0, "data_table.setdepotst_level", "发货店铺等级", 100, EnumFieldSummany.Empty, "data_table.setdepotst_level"),
                new CustomReportFields(3508, 0, "data_table.setst_depotclassify", "发货店铺分级", 100, EnumFieldSummany.Empty, "data_table.setst_depotclassify"),
                new CustomReportFields(3509, 0, "data_table.setst_depotarea", "发货店铺分区", 100, EnumFieldSummany.Empty, "data_table.setst_depotarea"),
                new CustomReportFields(3600, 0, "data_table.setst_commissioner", "发货专员分区", 100, EnumFieldSummany.Empty, "data_table.setst_commissioner"),
                new CustomReportFields(3601, 0, "data_table.getst_mchclassfy", "收货结算方分级", 100, EnumFieldSummany.Empty, "data_table.getst_mchclassfy"),
                new CustomReportFields(3602, 0, "data_table.getst_mcharea", "收货结算方分区", 100, EnumFieldSummany.Empty, "data_table.getst_mcharea"),
                new CustomReportFields(3603, 0, "data_table.getst_mchcommissioner", "收货结算方专员", 100, EnumFieldSummany.Empty, "data_table.getst_mchcommissioner"),
                new CustomReportFields(3604, 0, "data_table.setst_mchclassfy", "发货结算方分级", 100, EnumFieldSummany.Empty, "data_table.setst_mchclassfy"),
                new CustomReportFields(3605, 0, "data_table.setst_mcharea", "发货结算方分区", 100, EnumFieldSummany.Empty, "data_table.setst_mcharea"),
                new CustomReportFields(3606, 0, "data_table.setst_mchcommissioner", "发货结算方专员", 100, EnumFieldSummany.Empty, "data_table.setst_mchcommissioner"),
                new CustomReportFields(3607, 0, "data_table.style_comment", "单据款式备注", 120, EnumFieldSummany.Empty, "data_table.style_comment"),
                new CustomReportFields(3608, 0, "data_table.setst_sup_area", "发货店铺督导分区", 120, EnumFieldSummany.Empty, "data_table.setst_sup_area"),
                new CustomReportFields(3609, 0, "data_table.getst_sup_area", "收货店铺督导分区", 120, EnumFieldSummany.Empty, "data_table.getst_sup_area"),
                new CustomReportFields(3610, 0, "data_table.get_nums", "收货数量", 65, EnumFieldSummany.Number, "", false, false, true, "", "")
            });

            // Shared column sets are appended in a fixed order after this report's own columns;
            // their ids must not clash with the 3001 to 3610 range used above.
            customReportFields.AddRange(blPublicReportFields.GetDepotFields());
            // costlook is passed on so the shared style columns can apply the same cost permission
            // as the group above.
            customReportFields.AddRange(blPublicReportFields.GetStyleFields(costlook));
            customReportFields.AddRange(blPublicReportFields.GetDepotFields2());
            

            // The second style set depends on the user type and system parameters, so its columns
            // can differ between users and installations.
            customReportFields.AddRange(blPublicReportFields.GetStyleFields2(self.UserType, self.SystemParams));

            // 销售类型 groups by MAX(data_table.salestype_order) as well as salestype, which relies on
            // the salestype_order column added in GetReportData.
            customReportFields.AddRange(new CustomReportFields[]{
                new CustomReportFields(999001, 0, "data_table.oldclothing", "旧货号", 120, EnumFieldSummany.Empty, "data_table.oldclothing"),
                new CustomReportFields(999002, 0, "data_table.salestype", "销售类型", 120, EnumFieldSummany.Empty, "MAX(data_table.salestype_order),data_table.salestype") 
            });

            // The same object is used for registration and, via the field expressions, for
            // building queries against the FROM clause from GetReportData.
            return customReportFields;
        }

        /// <summary>
        /// 获取报表的字段说明
        /// </summary>
        /// <returns></returns>
        public string get_report_comment()
        {
            // The note describes the four filter choices: all of them require the shipment to be
            // posted, and they differ in which posting date is tested against the chosen range.
            StringBuilder builder = new StringBuilder();
            // Example from the 历史在途 rule: with an end date of the 31st, a shipment posted on the
            // 20th and received on the 5th of the next month counts as in transit, but one
            // received on the 25th does not.
            builder.AppendLine("报表字段说明");
            builder.AppendLine("前提条件：已发货登账");
            builder.AppendLine("已收货：已收货登账 且 收货登账日期在选择日期内。");
            builder.AppendLine("未收货：未收货登账 且 发货登账日期在选择日期内");
            builder.AppendLine("历史在途：（发货登账日期小于等于选择结束日期） 且 （未收货登账 或者 收货登账日期大于结束日期）");            
            return builder.ToString();
        }

        /// <summary>
        /// 新版下拉框
        /// </summary>
        /// <returns></returns>
        public DbArray get_filter_dtype()
        {
            // Options for the filter_states combo box; each entry is a DbObject with a single
            // value key, and the strings are the values the filter sends back.
            DbArray dbArray = new DbArray();

            // 所有单据 comes first and applies no receipt condition; the other three match the rules
            // in get_report_comment.
            dbArray.Add(new DbObject("value", "所有单据"));
            dbArray.Add(new DbObject("value", "已收货"));
            dbArray.Add(new DbObject("value", "未收货"));
            dbArray.Add(new DbObject("value", "历史在途"));

            return dbArray;
        }

        /// <summary>
        /// 获取报表具体的数据
        /// </summary>
        public CloudDataEntity GetReportData()
        {
            CloudDataEntity result = new CloudDataEntity();

            // The report connection is disposed at the end of the block; all temporary tables are
            // created and filled through it.
            using (DbReport db = self.GetDbReport())
            {
                DAPublicReportFields daPublicReportFields = new DAPublicReportFields();
                DASellGetReport daReport = new DASellGetReport();

                // Each temporary table name is the session's temp-table prefix plus a fixed
                // suffix, so the three tables in one call get different names.
                string base_style = self.GetTempTable + "STYLE";
                // The style table is filled first from the request parameters; its id column is
                // joined to data_table.style_id in the FROM clause.
                daPublicReportFields.Insertbase_style(db, base_style, self.Params);

                string base_merc_one = self.GetTempTable + "MERCO";
                // The base_merc_one table is joined on its id to data_table.depot_id.
                daPublicReportFields.Insertbase_merc_one(db, base_merc_one, self.Params);

                string data_table = self.GetTempTable + "DATA";
                // The main rows come from DASellGetReport using the same parameters, which include
                // the filter_states choice.
                daReport.Insertdata_table(db, data_table, self.Params);

                //选择排序字段               
                db.Execute("ALTER TABLE " + data_table + " ADD selltype_order VARCHAR(50);", new object[] { new ExecuteOption() });
                // The sort column must be added by the ALTER TABLE above before
                // UpdateMainShowOrder writes to it; it fills selltype_order from selltype using
                // code 3000, and the 单据类型 grouping expression in GetFields depends on this column.
                daPublicReportFields.UpdateMainShowOrder(db, data_table, "selltype_order", "selltype", 3000, "", "", self.Params);
                // Same pattern for sales type: the column is added, then filled from salestype
                // with code 3010 for the 销售类型 grouping expression.
                db.Execute("ALTER TABLE " + data_table + " ADD salestype_order VARCHAR(50);", new object[] { new ExecuteOption() });
                daPublicReportFields.UpdateMainShowOrder(db, data_table, "salestype_order", "salestype", 3010, "", "", self.Params);

                // Only a FROM clause is returned, not rows; the aliases must stay data_table,
                // base_style and base_merc_one because every field expression uses them, and with
                // inner joins any data row without a matching style or depot id drops out of the
                // report.
                result.Data = string.Format(@"FROM {0} AS data_table 
                  inner join {1} AS base_style on data_table.style_id=base_style.id 
                  inner join {2} AS base_merc_one on base_merc_one.id=data_table.depot_id", data_table, base_style, base_merc_one);
            }
            // Data holds the SQL fragment; no MessageInfo is set on this path.
            return result;
        }
    }
}
