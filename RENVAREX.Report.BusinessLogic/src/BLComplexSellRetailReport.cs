/*
 * Registers and serves a custom report that combines shipment and retail figures. RegisterReport
 * builds the registration record: two permissions, help text, the filter parameters and the name
 * of the data method. It serializes the field catalogue from GetFields into Data and the
 * registration into MessageInfo. GetFields lists measure columns, calculated discount formulas and
 * dimension columns, and blanks out cost or price columns when the current database object lacks
 * the matching view flag. GetReportData fills a temp table, adds and populates two sort-order
 * columns, prepares a style temp table, and returns a SQL FROM clause joining them rather than
 * result rows.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using RENVAREX.Report.DataAccess;

/// <summary>
/// 注册发货零售综合自定义报表
/// </summary>
namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// Members reach the current database object, user type, system parameters, request parameters
    /// and temp-table prefix through self.
    /// </summary>
    [ApiAttr("报表管理-发货零售综合自定义报表-综合报表")]
    public class BLComplexSellRetailReport : BaseBusiness
    {
        #region 注册发货零售综合自定义报表
        /// <summary>
        /// 注册发货零售综合自定义报表
        /// </summary>
        /// <returns>CloudDataEntity</returns>
        [ApiAttr("report.complex.sellretail.register", "注册发货零售综合自定义报表")]
        public CloudDataEntity RegisterReport()
        {
            // One entity carries two JSON payloads: the field catalogue in Data and the
            // registration settings in MessageInfo.
            CloudDataEntity dataEntity = new CloudDataEntity();

            //注册信息实体
            DefineReportRegister reportRegister = new DefineReportRegister();

            //报表权限
            reportRegister.AddPower(EnumDefinePower.Shop);  //局部权限
            reportRegister.AddPower(EnumDefinePower.Client);  //局部权限

            //报表说明
            reportRegister.report_comment = get_report_comment();

            //添加报表过滤条件
            reportRegister.AddFilter(new DefineReportParam[] {
                new DefineReportParam(EnumDefineParam.CheckedBox, "filter_date", "是否拆分日期", "日期选项", false),
                new DefineReportParam(EnumDefineParam.Date, "filter_sell_begdate", "开始日期", "发货业务", DateTime.Now.ToString("yyyy-MM-01")),
                new DefineReportParam(EnumDefineParam.Date, "filter_sell_enddate", "结束日期", "发货业务", DateTime.Now.ToString("yyyy-MM-dd")),
                new DefineReportParam(EnumDefineParam.Date, "filter_retail_begdate", "开始日期", "零售业务", DateTime.Now.ToString("yyyy-MM-01")),
                new DefineReportParam(EnumDefineParam.Date, "filter_retail_enddate", "结束日期", "零售业务", DateTime.Now.ToString("yyyy-MM-dd")),
                new DefineReportParam(EnumDefineParam.CheckedBox, "filter_isgeneral", "只查询总部发货", "取值选项", true),
                new DefineReportParam(EnumDefineParam.CheckedBox, "filter_ismsell", "包含跨区", "取值选项", false),
                new DefineReportParam(EnumDefineParam.CheckedBox, "filter_isoutindent", "包含退货", "取值选项", false)
            });

            // This string matches the name of the GetReportData method below, so renaming that
            // method means changing this value as well.
            reportRegister.report_query = "GetReportData";

            // GetFields runs at registration time, so the serialized columns and their null
            // overrides reflect the cost and price flags of the database object current at that
            // moment.
            dataEntity.Data = JsonHelper.ModelToJson<CustomReportFieldsArray>(GetFields());
            dataEntity.MessageInfo = JsonHelper.ModelToJson<DefineReportRegister>(reportRegister);
            return dataEntity;
        }
        #endregion

        /// <summary>
        /// Builds the catalogue in a fixed order: summed or averaged measures, calculated discount
        /// formulas, permission overrides, then grouped text dimensions and the shared depot and
        /// style groups. Each field is keyed by its numeric id, which SetCalcField uses to attach a
        /// SQL expression and an explanatory note.
        /// </summary>
        public CustomReportFieldsArray GetFields()
        {
            //数组类型对象
            CustomReportFieldsArray fArray = new CustomReportFieldsArray();
            // Supplies the shared depot and style field groups appended at the end.
            BLPublicReportFields pubFields = new BLPublicReportFields();

            //判断查看权限
            DbObject dbObject = self.GetDbObject;
            // iscost and isprice come from the byviewcost and byviewprice flags and decide below
            // which columns are replaced by SQL null.
            bool iscost = dbObject.GetBoolean("byviewcost");
            bool isprice = dbObject.GetBoolean("byviewprice");

            //自定义报表字段
            fArray.AddRange(new CustomReportFields[] {
                new CustomReportFields(3024, 0, "data_table.j_cost", "成本", 88, EnumFieldSummany.Avg, "", false, false, true, "", ""),
                new CustomReportFields(3028, 0, "data_table.jcsums", "成本金额", 88, EnumFieldSummany.SUM, "", false, false, true, "", ""),
                new CustomReportFields(3023, 0, "data_table.s_price", "结算价", 88, EnumFieldSummany.Avg, "", false, false, true, "", ""),
                new CustomReportFields(3027, 0, "data_table.spsums", "结算金额", 88, EnumFieldSummany.SUM, "", false, false, true, "", ""),
                new CustomReportFields(3030, 0, "data_table.fcalcprice", "实销价", 88, EnumFieldSummany.Avg, "", false, false, true, "", ""),
                new CustomReportFields(3031, 0, "data_table.fcalcsums", "实销金额", 88, EnumFieldSummany.SUM, "", false, false, true, "", ""),
                new CustomReportFields(99999002, 0, "data_table.discount", "折扣", 88, EnumFieldSummany.Avg, "", false, false, true, "", ""),
                new CustomReportFields(99999003, 0, "data_table.fh_disc", "发货折扣", 88, EnumFieldSummany.Avg, "", false, false, true, "", ""),
                new CustomReportFields(99999004, 0, "data_table.ls_disc", "零售折扣", 88, EnumFieldSummany.Avg, "", false, false, true, "", ""),
                new CustomReportFields(99999005, 0, "data_table.ls_fcalcdisc", "实销折扣", 88, EnumFieldSummany.Avg, "", false, false, true, "", ""),
                new CustomReportFields(99999006, 0, "data_table.fh_s_price", "发货结算价", 88, EnumFieldSummany.Avg, "", false, false, true, "", ""),
                new CustomReportFields(99999007, 0, "data_table.ls_s_price", "零售结算价", 88, EnumFieldSummany.Avg, "", false, false, true, "", ""),
                new CustomReportFields(99999008, 0, "data_table.fh_spsums", "发货结算金额", 88, EnumFieldSummany.SUM, "", false, false, true, "", ""),
                new CustomReportFields(99999009, 0, "data_table.ls_spsums", "零售结算金额", 88, EnumFieldSummany.SUM, "", false, false, true, "", ""),
                new CustomReportFields(99999010, 0, "data_table.js_dis", "计算折扣", 88, EnumFieldSummany.Avg, "", false, false, true, "", ""),
                new CustomReportFields(99999011, 0, "data_table.js_fh_dis", "计算发货折扣", 88, EnumFieldSummany.Avg, "", false, false, true, "", ""),
                new CustomReportFields(99999012, 0, "data_table.js_ls_dis", "计算零售折扣", 88, EnumFieldSummany.Avg, "", false, false, true, "", ""),
                new CustomReportFields(99999013, 0, "data_table.js_fcalcdisc", "计算实销折扣", 88, EnumFieldSummany.Avg, "", false, false, true, "", "")
            });

            // The calculated discount is SUM(spsums)/SUM(xpsums) cast to numeric(18,2); the case
            // expression returns 0 when the current-price total is null or 0, so no division by
            // zero occurs. Example: settlement 80 over current price 100 gives 0.80.
            fArray.SetCalcField(99999010, "cast(case isnull(sum(data_table.xpsums),0) when 0 then 0 else sum(data_table.spsums) / sum(data_table.xpsums) end as numeric(18,2))", "【计算折扣】取值：SUM(结算金额)/SUM(现价金额)，保留2位小数");
            // Same pattern with the shipment settlement amount as numerator, e.g. fh_spsums 45
            // over xpsums 60 gives 0.75.
            fArray.SetCalcField(99999011, "cast(case isnull(sum(data_table.xpsums),0) when 0 then 0 else sum(data_table.fh_spsums) / sum(data_table.xpsums) end as numeric(18,2))", "【计算发货折扣】取值：SUM(发货结算金额)/SUM(现价金额)，保留2位小数");
            // Same pattern with the retail settlement amount as numerator.
            fArray.SetCalcField(99999012, "cast(case isnull(sum(data_table.xpsums),0) when 0 then 0 else sum(data_table.ls_spsums) / sum(data_table.xpsums) end as numeric(18,2))", "【计算零售折扣】取值：SUM(零售结算金额)/SUM(现价金额)，保留2位小数");
            // Same pattern with the real-sale amount fcalcsums as numerator.
            fArray.SetCalcField(99999013, "cast(case isnull(sum(data_table.xpsums),0) when 0 then 0 else sum(data_table.fcalcsums) / sum(data_table.xpsums) end as numeric(18,2))", "【计算实销折扣】取值：SUM(实销结算金额)/SUM(现价金额)，保留2位小数");

            // Without cost permission, average cost, cost amount and field 3033 are given the
            // expression null so the columns show empty.
            if (!iscost)
            {
                fArray.SetCalcField(3024, "null", "无成本价权限，显示为空");
                fArray.SetCalcField(3028, "null", "无成本价权限，显示为空");
                fArray.SetCalcField(3033, "null", "无成本价权限，显示为空");
            }
            // Without price permission, settlement and real-sale columns and every custom discount
            // field 99999002 to 99999013 get null, including the four calculated discounts whose
            // formulas were set just above.
            if (!isprice)
            {
                fArray.SetCalcField(3023, "null", "无结算价权限，显示为空");
                fArray.SetCalcField(3027, "null", "无结算价权限，显示为空");
                fArray.SetCalcField(3030, "null", "无结算价权限，显示为空");
                fArray.SetCalcField(3031, "null", "无结算价权限，显示为空");
                //自定义折扣字段
                fArray.SetCalcField(99999002, "null", "无结算价权限，显示为空");
                fArray.SetCalcField(99999003, "null", "无结算价权限，显示为空");
                fArray.SetCalcField(99999004, "null", "无结算价权限，显示为空");
                fArray.SetCalcField(99999005, "null", "无结算价权限，显示为空");
                fArray.SetCalcField(99999006, "null", "无结算价权限，显示为空");
                fArray.SetCalcField(99999007, "null", "无结算价权限，显示为空");
                fArray.SetCalcField(99999008, "null", "无结算价权限，显示为空");
                fArray.SetCalcField(99999009, "null", "无结算价权限，显示为空");
                fArray.SetCalcField(99999010, "null", "无结算价权限，显示为空");
                fArray.SetCalcField(99999011, "null", "无结算价权限，显示为空");
                fArray.SetCalcField(99999012, "null", "无结算价权限，显示为空");
                fArray.SetCalcField(99999013, "null", "无结算价权限，显示为空");
            }

            // Grouped text dimensions use TextMax, while quantity and amount columns are summed or
            // shown as text without grouping. The expressions for 3005, 3006 and 3020 refer to
            // selltype_order, salestype_order and size_showorder; the first two columns exist only
            // after GetReportData adds them to the temp table.
            fArray.AddRange(new CustomReportFields[] {
                new CustomReportFields(3001, 0, "data_table.bill_type", "业务类型", 70, EnumFieldSummany.TextMax, "data_table.bill_type", true, true, false, "", ""),
                new CustomReportFields(3002, 0, "data_table.code", "单据编号", 165, EnumFieldSummany.TextMax, "data_table.code", true, true, false, "", ""),
                new CustomReportFields(3003, 0, "data_table.bill", "自编单号", 165, EnumFieldSummany.TextMax, "data_table.bill", true, true, false, "", ""),
                new CustomReportFields(3004, 0, "data_table.sure_date", "登账日期", 80, EnumFieldSummany.TextMax, "data_table.sure_date", true, true, false, "", ""),
                new CustomReportFields(3005, 0, "data_table.selltype", "单据类型", 88, EnumFieldSummany.TextMax, "MAX(data_table.selltype_order),data_table.selltype", true, true, false, "", ""),
                new CustomReportFields(3006, 0, "data_table.salestype", "销售类型", 88, EnumFieldSummany.TextMax, "MAX(data_table.salestype_order),data_table.salestype", true, true, false, "", ""),
                new CustomReportFields(3007, 0, "data_table.depotid", "店铺编号", 100, EnumFieldSummany.TextMax, "data_table.depotid", true, true, false, "", ""),
                new CustomReportFields(3008, 0, "data_table.depot_name", "店铺名称", 120, EnumFieldSummany.TextMax, "data_table.depot_name", true, true, false, "", ""),
                new CustomReportFields(3009, 0, "data_table.bill_comment", "单据备注", 250, EnumFieldSummany.TextMax, "data_table.bill_comment", true, true, false, "", ""),
                new CustomReportFields(3010, 0, "data_table.sub_comment", "明细备注", 250, EnumFieldSummany.TextMax, "data_table.sub_comment", true, true, false, "", ""),
                new CustomReportFields(3011, 0, "data_table.supplier_name", "款式供应商名称", 250, EnumFieldSummany.TextMax, "data_table.supplier_name", true, true, false, "", ""),
                new CustomReportFields(3012, 0, "data_table.supplier_shutname", "款式供应商全称", 250, EnumFieldSummany.TextMax, "data_table.supplier_shutname", true, true, false, "", ""),
                new CustomReportFields(3013, 0, "data_table.supplier_tel", "款式供应商电话", 250, EnumFieldSummany.TextMax, "data_table.supplier_tel", true, true, false, "", ""),
                new CustomReportFields(3014, 0, "data_table.clothingid", "款号", 120, EnumFieldSummany.TextMax, "data_table.clothingid", true, true, false, "", ""),
                new CustomReportFields(3015, 0, "data_table.styleid", "款式编码", 100, EnumFieldSummany.TextMax, "data_table.styleid", true, true, false, "", ""),
                new CustomReportFields(3016, 0, "data_table.style_name", "款式名称", 150, EnumFieldSummany.TextMax, "data_table.style_name", true, true, false, "", ""),
                new CustomReportFields(3017, 0, "data_table.style_help", "款式助记码", 120, EnumFieldSummany.TextMax, "data_table.style_help", true, true, false, "", ""),
                new CustomReportFields(3018, 0, "data_table.colorid", "颜色编号", 77, EnumFieldSummany.TextMax, "data_table.colorid", true, true, false, "", ""),
                new CustomReportFields(3019, 0, "data_table.color_name", "颜色名称", 77, EnumFieldSummany.TextMax, "data_table.color_name", true, true, false, "", ""),
                new CustomReportFields(3020, 0, "data_table.sizeid", "款式尺码", 80, EnumFieldSummany.TextMax, "MAX(data_table.size_showorder)", true, true, false, "", ""),
                new CustomReportFields(3021, 0, "data_table.nums", "数量", 100, EnumFieldSummany.SUM, "", false, false, true, "", ""),
                new CustomReportFields(3022, 0, "data_table.x_price", "现价", 88, EnumFieldSummany.TextMax, "", false, false, true, "", ""),
                new CustomReportFields(3025, 0, "data_table.j_price", "原价", 88, EnumFieldSummany.TextMax, "", false, false, true, "", ""),
                new CustomReportFields(3026, 0, "data_table.xpsums", "现价金额", 88, EnumFieldSummany.SUM, "", false, false, true, "", ""),
                new CustomReportFields(3029, 0, "data_table.jpsums", "原价金额", 88, EnumFieldSummany.SUM, "", false, false, true, "", ""),
                new CustomReportFields(3032, 0, "data_table.sty_xpsums", "款式现价金额", 105, EnumFieldSummany.SUM, "", false, false, true, "", ""),
                new CustomReportFields(3033, 0, "data_table.sty_jpsums", "款式原价金额", 105, EnumFieldSummany.SUM, "", false, false, true, "", "")
            });

            //批发连锁专卖字段组合列表
            fArray.AddRange(pubFields.GetDepotFields());
            // The shared style group receives iscost, so it applies the same cost permission as
            // the columns above.
            fArray.AddRange(pubFields.GetStyleFields(iscost));
            fArray.AddRange(pubFields.GetDepotFields2());
            // This group depends on the current user type and system parameters.
            fArray.AddRange(pubFields.GetStyleFields2(self.UserType, self.SystemParams));
            // Old item number is appended last with id 99999001, in the same custom id range as
            // the discount fields.
            fArray.AddRange(new CustomReportFields[] { new CustomReportFields(99999001, 0, "data_table.oldclothing", "旧货号", 120, EnumFieldSummany.TextMax, "data_table.oldclothing", true, true, false, "", "") });

            // Callers receive the full list, with permission-based null expressions already
            // attached.
            return fArray;
        }

        #region 报表说明
        /// <summary>
        /// Builds the help text shown with the report, one AppendLine per item, so each item ends
        /// with a newline. Its six items describe the filters registered in RegisterReport and need
        /// editing whenever that filter list changes.
        /// </summary>
        public string get_report_comment()
        {
            // Lines are added in display order, heading first.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("报表参数说明");
            sb.AppendLine("1、日期选项 --> 是否拆分日期 参数，勾选后，则按下面拆分日期设置查询，否之，则按上面的日期设置查询");
            sb.AppendLine("2、发货业务 --> 开始日期 | 结束日期 参数，作用范围：发货单，跨区发货，跨区收货，退货发货");
            sb.AppendLine("3、零售业务 --> 开始日期 | 结束日期 参数，作用范围：销售单");
            sb.AppendLine("4、取值选项 --> 只查询总部发货 参数，作用范围：发货单，跨区发货，跨区收货，退货发货。该参数默认启用。");
            sb.AppendLine("5、取值选项 --> 包含跨区 参数，作用范围：跨区发货，跨区收货。");
            sb.AppendLine("6、取值选项 --> 包含退货 参数，作用范围：退货发货。");
            // Returns the joined text, including the trailing newline after item six.
            return sb.ToString();
        }
        #endregion

        #region 获取报表数据
        /// <summary>
        /// Fills temp tables and returns, in Data, only the FROM clause against which the
        /// data_table and base_style expressions from GetFields are evaluated.
        /// </summary>
        public CloudDataEntity GetReportData()
        {
            CloudDataEntity dataEntity = new CloudDataEntity();
            // Every step below runs on this one DbReport, which is disposed when the block ends.
            using (DbReport dbreport = self.GetDbReport())
            {
                DAPublicReportFields dapubfd = new DAPublicReportFields();
                DAComplexSellRetailReport dacompsr = new DAComplexSellRetailReport();

                // The data table name is the per-request temp prefix plus DATA.
                string dataname = self.GetTempTable + "DATA";

                // Fills the data table from the request parameters; the ALTER statements that
                // follow need the table to exist by then.
                dacompsr.Insertdata_table(dbreport, dataname,self.Params);

                // selltype_order is added empty here and filled by the two calls below; field 3005
                // reads it.
                dbreport.Execute("ALTER TABLE "+ dataname + " ADD selltype_order VARCHAR(50);", new { });

                // The sort order is filled in two passes: rows with formtype = 1 use code 3000 and
                // rows with formtype = 2 use 3003, both with prefix A.
                dapubfd.UpdateMainShowOrder(dbreport, dataname, "selltype_order", "selltype", 3000, "A", "WHERE formtype = 1", self.Params);
                // Rows whose formtype is neither 1 nor 2 keep a null selltype_order.
                dapubfd.UpdateMainShowOrder(dbreport, dataname, "selltype_order", "selltype", 3003, "A", "WHERE formtype = 2", self.Params);

                // salestype_order is added and filled in one pass over all rows with code 3010,
                // with no prefix and no filter; field 3006 reads it.
                dbreport.Execute("ALTER TABLE " + dataname + " ADD salestype_order VARCHAR(50);", new { });
                dapubfd.UpdateMainShowOrder(dbreport, dataname, "salestype_order", "salestype", 3010, "", "", self.Params);

                // The style table shares the same temp prefix with the suffix STY.
                string basestyle = self.GetTempTable + "STY";
                // Builds or refreshes the style temp table from the request parameters before the
                // join below refers to it.
                dapubfd.UpdateBaseStyle(dbreport, basestyle, self.Params);

                // Both joins are inner joins, so data rows without a matching style id in
                // base_style or depot id in view_report_basemercone drop out of the report.
                dataEntity.Data = string.Format(@"
FROM {0} AS data_table 
INNER JOIN {1} AS base_style on data_table.style_id = base_style.id 
INNER JOIN view_report_basemercone AS base_merc_one on base_merc_one.id = data_table.depot_id", dataname, basestyle);
            }
            // The entity holds only the FROM clause text; no rows are read in this method.
            return dataEntity;
        }
        #endregion
    }
}
