/*
 * Describes a custom report of order and replenishment adjustment details, then supplies the SQL
 * source its columns read from. RegisterReport sends two JSON payloads: the column definitions
 * from GetFields, and a registration descriptor with permissions, document-type filters and a
 * comment text. The descriptor names GetReportData as the query method. GetReportData fills
 * temporary style, merchant and data tables, adds order columns, and returns a FROM clause that
 * aliases the data table as data_table. Every column name and expression in GetFields is written
 * against that alias. GetFields also reads the caller's cost and settlement-price permissions and
 * blanks the columns the caller may not see.
 */
using System.Collections.Generic;
using System.Text;
using Cloud.Public.Entity;
using RENVAREX.Report.BusinessLogic;
using RENVAREX.Report.DataAccess;
using Cloud.Public.DataAccess;
using Cloud.Public;

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// 自定义的报表：订补货调整明细报表
    /// </summary>
    [ApiAttr("自定义报表订补货调整单")]
    public class BLIndentDBMXHReport : BaseBusiness
    {
        /// <summary>
        /// 登记报表
        /// </summary>
        [ApiAttr("report.customdhbget.data.register", "获取订补货调整单自定义报表数据")]
        public CloudDataEntity RegisterReport()
        {
            var result = new CloudDataEntity();
            // The descriptor collects permission levels, the comment, the filters and the query
            // method name, and is serialised once all of them are set.
            var report_par = new DefineReportRegister();
            // Three permission levels are added in turn: public, personal and setup.
            report_par.AddPower(EnumDefinePower.Public);
            report_par.AddPower(EnumDefinePower.Person);
            report_par.AddPower(EnumDefinePower.Setup);
            // The text comes from get_report_comment, so changes to the help text belong there
            // rather than here.
            report_par.report_comment = get_report_comment();    //报表字段说明
            // There are five single-check filters, one for each document type: order,
            // replenishment, distribution, proxy and buyout. Each passes true as its last
            // argument, and all five sit under the same query-condition group label.
            report_par.AddFilter(new DefineReportParam[] { 
                new DefineReportParam(EnumDefineParam.SingleCheck, "filter_dh", "订货单", "查询条件",true),
                new DefineReportParam(EnumDefineParam.SingleCheck, "filter_bh", "补货单", "查询条件",true),
                new DefineReportParam(EnumDefineParam.SingleCheck, "filter_ph", "铺货单", "查询条件",true),
                new DefineReportParam(EnumDefineParam.SingleCheck, "filter_dx", "代货单", "查询条件",true),
                new DefineReportParam(EnumDefineParam.SingleCheck, "filter_md", "买断单", "查询条件",true)
            });
            // This string matches the name of the GetReportData method below, which builds the
            // FROM clause; renaming that method without changing this value would break the link.
            report_par.report_query = "GetReportData";
            // The column list from GetFields goes into Data, while the descriptor goes into
            // MessageInfo, so the two serialised models travel in separate properties of one
            // result.
            result.Data = JsonHelper.ModelToJson(GetFields());
            result.MessageInfo = JsonHelper.ModelToJson(report_par);
            return result;
        }   

        /// <summary>
        /// 报表字段说明。
        /// 换行采用AppendLine
        /// </summary>
        /// <returns></returns>
        public string get_report_comment()
        {
            // Each AppendLine ends its text with Environment.NewLine, so the returned string ends
            // with a line break after the second line.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("报表字段说明");
            sb.AppendLine("1. 查询条件选择");
            return sb.ToString();
        }

        /// <summary>
        /// Builds the full column list: amounts, document and item details, shared depot and style
        /// fields, then demand-date and region fields. The columns visible to the caller depend on
        /// two permission flags read from the database object.
        /// </summary>
        public CustomReportFieldsArray GetFields()
        {
            CustomReportFieldsArray result = new CustomReportFieldsArray();
            BLPublicReportFields bl = new BLPublicReportFields();

            // Both flags are read once and reused, including the cost flag passed to the shared
            // style fields further down.
            var dbObject = self.GetDbObject;
            bool byviewcost = dbObject.GetBoolean("byviewcost");
            bool byviewprice = dbObject.GetBoolean("byviewprice");

            #region 金额数据
            // In these amount columns, unit prices use SAME, discount uses MAX and totals use SUM.
            // Each passes an empty grouping expression, unlike the document columns below.
            result.AddRange(new CustomReportFields[]{
                new CustomReportFields(3025,0,"data_table.j_cost","成本价",70, EnumFieldSummany.SAME,"",false,false,true),
                new CustomReportFields(3030,0,"data_table.jcsums","成本金额",60,EnumFieldSummany.SUM,"",false,false,true),
                new CustomReportFields(3036,0,"data_table.st_jcsums","款式成本金额",80,EnumFieldSummany.SUM,"",false,false,true),
                new CustomReportFields(3028,0,"data_table.s_price","结算价",60, EnumFieldSummany.SAME,"",false,false,true),
                new CustomReportFields(3029,0,"data_table.discount","折扣",60, EnumFieldSummany.MAX,"",false,false,true),
                new CustomReportFields(3033,0,"data_table.spsums","结算金额",60,EnumFieldSummany.SUM,"",false,false,true)
            });

            //无权限权限时替换为null
            if (!byviewcost)
            {
                // SetCalcField is keyed by field id and runs before the later AddRange calls, so
                // it acts on the cost and settlement columns added just above.
                result.SetCalcField(3025, "null", "无成本价权限，显示为空");
                result.SetCalcField(3030, "null", "无成本价权限，显示为空");
                result.SetCalcField(3036, "null", "无成本价权限，显示为空");
            }
            // Without settlement-price permission, settlement price, discount and settlement
            // amount are all replaced with null, so discount is hidden along with the prices.
            if (!byviewprice)
            {
                result.SetCalcField(3028, "null", "无结算价权限，显示为空");
                result.SetCalcField(3029, "null", "无结算价权限，显示为空");
                result.SetCalcField(3033, "null", "无结算价权限，显示为空");
            }
            #endregion

            #region report_fields_dhb & public
            // The document and item columns pass a grouping expression as well as a name. For
            // example, 3004 groups by MAX(data_table.selltype_order) together with selltype, and
            // 3023 uses MAX(data_table.size_showorder) for sizes, so those helper columns must
            // exist in the data table.
            result.AddRange(
                #region 单据信息
                new CustomReportFields[]
                {
                    new CustomReportFields(3001, 0, "data_table.code", "单据编号", 165, EnumFieldSummany.SAME, "data_table.code",true,true),
                    new CustomReportFields(3002, 0, "data_table.bill", "自编单号", 165, EnumFieldSummany.SAME, "data_table.bill",true,true),
                    new CustomReportFields(3003, 0, "data_table.cz_code", "参照单号", 165, EnumFieldSummany.SAME, "data_table.cz_code",true,true),
                    new CustomReportFields(3004, 0, "data_table.selltype", "单据类型", 80, EnumFieldSummany.SAME, "MAX(data_table.selltype_order),data_table.selltype",true,true),

                    new CustomReportFields(3005, 0, "data_table.setdepotid", "仓库编号", 80, EnumFieldSummany.SAME, "data_table.setdepotid",true,true),
                    new CustomReportFields(3006, 0, "data_table.setdepot_name", "仓库名称", 80, EnumFieldSummany.SAME, "data_table.setdepot_name",true,true),
                    new CustomReportFields(3007, 0, "data_table.depotid", "订货店铺", 80, EnumFieldSummany.SAME, "data_table.depotid",true,true),
                    new CustomReportFields(3008, 0, "data_table.depot_name", "店铺名称", 80, EnumFieldSummany.SAME, "data_table.depot_name",true,true),
                    new CustomReportFields(3009, 0, "data_table.set_date", "订货日期", 80, EnumFieldSummany.SAME, "data_table.set_date",true,true),
                    new CustomReportFields(3010, 0, "data_table.bill_commment", "单据备注", 80, EnumFieldSummany.SAME, "data_table.bill_commment",true,true),
                    new CustomReportFields(3011, 0, "data_table.cr_name", "制单人", 80, EnumFieldSummany.SAME, "data_table.cr_name",true,true),
                    new CustomReportFields(3012, 0, "data_table.cr_date", "制单日期", 80, EnumFieldSummany.SAME, "data_table.cr_date",true,true),
                    new CustomReportFields(3013, 0, "data_table.chk_name", "审核人", 80, EnumFieldSummany.SAME, "data_table.chk_name",true,true),
                    new CustomReportFields(3014, 0, "data_table.chk_date", "审核日期", 80, EnumFieldSummany.SAME, "data_table.chk_date",true,true),
                    new CustomReportFields(3015, 0, "data_table.sure_name", "登账人", 80, EnumFieldSummany.SAME, "data_table.sure_name",true,true),
                    new CustomReportFields(3016, 0, "data_table.sure_date", "登账日期", 80, EnumFieldSummany.SAME, "data_table.sure_date",true,true),
                    new CustomReportFields(3017, 0, "data_table.clothingid", "款号", 90, EnumFieldSummany.SAME, "data_table.clothingid",true,true),
                    new CustomReportFields(3018, 0, "data_table.styleid", "款式编码", 80, EnumFieldSummany.SAME, "data_table.styleid",true,true),
                    new CustomReportFields(3019, 0, "data_table.style_name", "款式名称", 80, EnumFieldSummany.SAME, "data_table.style_name",true,true),
                    new CustomReportFields(3020, 0, "data_table.style_help", "款式助记码", 90, EnumFieldSummany.SAME, "data_table.style_help", true, true),
                    new CustomReportFields(3021, 0, "data_table.colorid", "颜色编号", 80, EnumFieldSummany.SAME, "data_table.colorid",true,true),
                    new CustomReportFields(3022, 0, "data_table.colorname", "颜色名称", 80, EnumFieldSummany.SAME, "data_table.colorname",true,true),
                    new CustomReportFields(3023, 0, "data_table.sizeid", "款式尺码", 80, EnumFieldSummany.SAME, "MAX(data_table.size_showorder)", true, true),
                    new CustomReportFields(3024, 0, "data_table.nums", "需求数量", 80, EnumFieldSummany.SUM,"",false,false,true),
                    new CustomReportFields(3039, 0, "data_table.y_nums", "调整前数量", 80, EnumFieldSummany.SUM, "", false, false, true),
                    new CustomReportFields(3026, 0, "data_table.j_price", "原价", 60, EnumFieldSummany.SAME, "", false, false, true), 
                    new CustomReportFields(3027, 0, "data_table.x_price", "现价", 60, EnumFieldSummany.SAME,"",false,false,true),
                    new CustomReportFields(3040, 0, "data_table.cynums", "调整数量", 80, EnumFieldSummany.SUM,"",false,false,true),
                    new CustomReportFields(3041, 0, "data_table.yxpsums", "调整前现价金额", 100, EnumFieldSummany.SUM, "", false, false, true),
                    new CustomReportFields(3042, 0, "data_table.yspsums", "调整前结算金额", 100, EnumFieldSummany.SUM, "", false, false, true),
                    new CustomReportFields(3031, 0, "data_table.cyxprice", "调整现价金额", 85, EnumFieldSummany.SUM,"",false,false,true),
                    new CustomReportFields(3032, 0, "data_table.cysprice", "调整结算金额", 85,EnumFieldSummany.SUM,"",false,false,true),
                    new CustomReportFields(3037, 0, "data_table.jpsums", "原价金额", 80,EnumFieldSummany.SUM,"",false,false,true),
                    new CustomReportFields(3038, 0, "data_table.xpsums", "现价金额", 80,EnumFieldSummany.SUM,"",false,false,true),
                    
                    new CustomReportFields(3034, 0, "data_table.st_xpsums", "款式现价金额", 100, EnumFieldSummany.SUM, "", false, false, true),
                    new CustomReportFields(3035, 0, "data_table.st_jpsums", "款式原价金额", 100, EnumFieldSummany.SUM, "", false, false, true),
                });
                #endregion
            // Fields 3042 and 3032 are defined in the block just above, so this second
            // settlement-price check has to follow that AddRange instead of joining the earlier
            // one.
            if (!byviewprice)
            {
                result.SetCalcField(3042, "null", "无结算价权限，显示为空");
                result.SetCalcField(3032, "null", "无结算价权限，显示为空");
            }
            // The shared depot and style field sets come from BLPublicReportFields and are
            // appended after this report's own columns, in this order.
            result.AddRange(bl.GetDepotFields());
            // The cost permission is passed on, so cost-related style fields follow the same
            // visibility rule as the amount columns above.
            result.AddRange(bl.GetStyleFields(byviewcost));
            result.AddRange(bl.GetDepotFields2());
            // The second style set depends on the current user type and the system parameters
            // rather than on the two permission flags.
            result.AddRange(bl.GetStyleFields2(self.UserType, self.SystemParams));
            // The 999xxx ids cover demand year, month and day, sales type, the style remark on the
            // document, and the area, level, classification and commissioner groupings for the
            // receiving and sending depots and settlement parties. The old item number comes last.
            // Sales type uses salestype_order in the same way that document type uses
            // selltype_order.
            result.AddRange(
                new CustomReportFields[]
                {
                    new CustomReportFields(999001, 0, "data_table.bsureyear", "需求年份", 120, EnumFieldSummany.SAME, "data_table.bsureyear", true,true),
                    new CustomReportFields(999002, 0, "data_table.bsuremonth", "需求月份", 120, EnumFieldSummany.SAME, "data_table.bsuremonth", true, true),
                    new CustomReportFields(999003, 0, "data_table.bsureday", "需求天", 120, EnumFieldSummany.SAME, "data_table.bsureday", true, true),

                    new CustomReportFields(999004, 0, "data_table.salestype", "销售类型", 120, EnumFieldSummany.SAME, "MAX(data_table.salestype_order),data_table.salestype",true,true),

                    new CustomReportFields(999005, 0, "data_table.style_comment", "单据款式备注", 120, EnumFieldSummany.SAME, "data_table.style_comment", true, true),

                    new CustomReportFields(999006, 0, "data_table.getdepotst_area", "收货店铺地区", 100, EnumFieldSummany.SAME, "data_table.getdepotst_area",true,true),
                    new CustomReportFields(999007, 0, "data_table.getdepotst_level", "收货店铺等级", 100, EnumFieldSummany.SAME, "data_table.getdepotst_level",true,true),
                    new CustomReportFields(999008, 0, "data_table.getst_depotclassify", "收货店铺分级", 100, EnumFieldSummany.SAME, "data_table.getst_depotclassify",true,true),
                    new CustomReportFields(999009, 0, "data_table.getst_depotarea", "收货店铺分区", 100, EnumFieldSummany.SAME, "data_table.getst_depotarea",true,true),
                    new CustomReportFields(999010, 0, "data_table.getst_commissioner", "收货专员分区", 100, EnumFieldSummany.SAME, "data_table.getst_commissioner",true,true),

                    new CustomReportFields(999011, 0, "data_table.setdepotst_area", "发货店铺地区", 100, EnumFieldSummany.SAME, "data_table.setdepotst_area",true,true),
                    new CustomReportFields(999012, 0, "data_table.setdepotst_level", "发货店铺等级", 100, EnumFieldSummany.SAME, "data_table.setdepotst_level",true,true),
                    new CustomReportFields(999013, 0, "data_table.setst_depotclassify", "发货店铺分级", 100, EnumFieldSummany.SAME, "data_table.setst_depotclassify",true,true),
                    new CustomReportFields(999014, 0, "data_table.setst_depotarea", "发货店铺分区", 100, EnumFieldSummany.SAME, "data_table.setst_depotarea",true,true),
                    new CustomReportFields(999015, 0, "data_table.setst_commissioner", "发货专员分区", 100, EnumFieldSummany.SAME, "data_table.setst_commissioner",true,true),

                    new CustomReportFields(999016, 0, "data_table.getst_mchclassfy", "收货结算方分级", 100, EnumFieldSummany.SAME, "data_table.getst_mchclassfy",true,true),
                    new CustomReportFields(999017, 0,"data_table.getst_mcharea","收货结算方分区",100, EnumFieldSummany.SAME, "data_table.getst_mcharea",true,true),
                    new CustomReportFields(999018, 0, "data_table.getst_mchcommissioner", "收货结算方专员", 100, EnumFieldSummany.SAME, "data_table.getst_mchcommissioner",true,true),
                    new CustomReportFields(999019, 0, "data_table.setst_mchclassfy", "发货结算方分级", 100, EnumFieldSummany.SAME, "data_table.setst_mchclassfy",true,true),
                    new CustomReportFields(999020, 0, "data_table.setst_mcharea", "发货结算方分区", 100, EnumFieldSummany.SAME, "data_table.setst_mcharea",true,true),
                    new CustomReportFields(999021, 0, "data_table.setst_mchcommissioner", "发货结算方专员", 100, EnumFieldSummany.SAME, "data_table.setst_mchcommissioner", true, true),

                    new CustomReportFields(999022, 0, "data_table.oldclothing", "旧货号", 120, EnumFieldSummany.SAME, "data_table.oldclothing",true,true),

                });
            #endregion

            return result;
        }

        /// <summary>
        /// Returns only a FROM clause in Data; the SELECT and GROUP BY are built elsewhere from the
        /// field expressions of GetFields.
        /// </summary>
        public CloudDataEntity GetReportData()
        {
            var result = new CloudDataEntity();
            // The report database object is disposed when the block ends, after all temporary
            // tables have been filled and altered.
            using (var report = self.GetDbReport())
            {
                var data = new DAPublicReportFields();
                var daReport = new DAIndentDBMXHReport();

                // The three table names share the GetTempTable prefix and differ by suffix, so
                // with a prefix P they are PSTYLE, PMERCO and PDATA. Each insert receives the same
                // request parameters.
                var stable = self.GetTempTable + "STYLE";
                data.Insertbase_style(report, stable, self.Params);

                var mtable = self.GetTempTable + "MERCO";
                data.Insertbase_merc_one(report, mtable, self.Params);


                // The data table has to exist before the ALTER TABLE statements below, which add
                // columns to it.
                var table = self.GetTempTable + "DATA";
                daReport.Insertdata_table(report, table, self.Params);

                // selltype_order is added here and filled from selltype by UpdateMainShowOrder
                // with 3000. Field 3004 in GetFields refers to this column, so removing this step
                // would break that column's grouping expression.
                report.Execute("ALTER TABLE " + table + " ADD selltype_order VARCHAR(50);");
                data.UpdateMainShowOrder(report, table, "selltype_order", "selltype", 3000, "", "", self.Params);
                // salestype_order is added and filled the same way, with 3010, for field 999004.
                report.Execute("ALTER TABLE " + table + " ADD salestype_order VARCHAR(50);");
                data.UpdateMainShowOrder(report, table, "salestype_order", "salestype", 3010, "", "", self.Params);

                // Both joins are inner joins, so a data row with no matching style id or merchant
                // id drops out of the report. The aliases data_table, base_style and base_merc_one
                // are the prefixes the field expressions have to use.
                result.Data = string.Format("FROM {0} AS data_table \r\n                  inner join {1} AS base_style on data_table.style_id=base_style.id \r\n                  inner join {2} AS base_merc_one on base_merc_one.id=data_table.depot_id", table, stable, mtable);

            }

            // When the using block ends, only the FROM clause string leaves this method; the
            // temporary tables themselves are not part of the result.
            return result;
        }
    }
}
