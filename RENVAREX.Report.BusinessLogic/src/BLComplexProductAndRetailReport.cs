/*
 * Defines the composite sell-through rate custom report, built the same way as the
 * returns-approval report. RegisterReport serializes the fields from GetFields together with a
 * registration that carries only style permission, the help text and the data method name.
 * GetFields blanks cost and price amounts when the user lacks those rights, then adds quantity,
 * rate and date fields and the shared style fields. GetReportData fills a temporary data table and
 * a style table and returns a FROM clause joining just those two, with no depot view and no added
 * sort-order columns.
 */
using System.Collections.Generic;
using System.Text;
using Cloud.Public.DataAccess;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.Report.DataAccess;


namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// 逻辑类：综合产销率自定义报表
    /// </summary>
    [ApiAttr("报表管理-产销率-综合报表")]
    public class BLComplexProductAndRetailReport : BaseBusiness
    {
        #region apitip [实现接口]

        /// <summary>
        /// 注册自定义报表
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.complex.product.retail.page.register", "查询产销率综合自定义报表")]
        public CloudDataEntity RegisterReport()
        {
            CloudDataEntity de_r = new CloudDataEntity();
            DefineReportRegister register = new DefineReportRegister();
            // The returns-approval report leaves this flag at its default.
            register.bySelStates = false;//自定义报表作废查询过滤条件 
            // Only style permission is declared, which matches the absence of depot fields here
            // and of a depot join in GetReportData.
            register.AddPower(EnumDefinePower.byStyle);
            register.report_comment = get_report_comment();
            // Must stay equal to the name of the GetReportData method.
            register.report_query = "GetReportData";

            de_r.Data = JsonHelper.ModelToJson(GetFields());
            de_r.MessageInfo = JsonHelper.ModelToJson(register);
            return de_r;
        }

        /// <summary>
        /// 获取报表字段
        /// </summary>
        /// <returns></returns>
        public CustomReportFieldsArray GetFields()
        {

            CustomReportFieldsArray array = new CustomReportFieldsArray();
            BLPublicReportFields pfBLL = new BLPublicReportFields();
            DbObject db_object = self.GetDbObject;

            // Both flags are read once; byViewCost is also passed on to the shared style fields.
            bool byViewCost = db_object.GetBoolean("byviewcost");
            bool byViewPrice = db_object.GetBoolean("byviewprice");
            // Amount fields go in before masking so their ids exist when SetCalcField runs; unlike
            // in the returns report, each one repeats its own column as the second expression.
            array.AddRange(new CustomReportFields[] 
            { 
                new CustomReportFields(3018, 0,"data_table.sc_cost","生产成本金额",100,EnumFieldSummany.Sums,"data_table.sc_cost",false,false,true),
                new CustomReportFields(3019, 0,"data_table.gd_cost","固定成本金额",100,EnumFieldSummany.Sums,"data_table.gd_cost",false,false,true),
                new CustomReportFields(3020, 0,"data_table.fh_sums","发货金额",100,EnumFieldSummany.Sums,"data_table.fh_sums",false,false,true),
                new CustomReportFields(3021, 0,"data_table.zy_retail_sums","零售金额",100,EnumFieldSummany.Sums,"data_table.zy_retail_sums",false,false,true),
                new CustomReportFields(3022, 0,"data_table.zy_fcalcsums","实销零售金额",100,EnumFieldSummany.Sums,"data_table.zy_fcalcsums",false,false,true),
                new CustomReportFields(3026, 0,"data_table.zy_discount","平均折扣",100,EnumFieldSummany.Rate,"data_table.zy_discount",false,false,true),
            });

            // Without cost rights, the production and fixed cost amounts 3018 and 3019 become the
            // literal null.
            if (byViewCost == false)
            {
                array.SetCalcField(3018, "null", "无成本价权限，显示为空");
                array.SetCalcField(3019, "null", "无成本价权限，显示为空");
            }

            // Price masking covers 3020 to 3022 and also the average discount 3026, so a user
            // without price rights loses the discount column as well, even though it is a rate
            // rather than an amount.
            if (byViewPrice == false)
            {
                array.SetCalcField(3020, "null", "无结算价权限，显示为空");
                array.SetCalcField(3021, "null", "无结算价权限，显示为空");
                array.SetCalcField(3022, "null", "无结算价权限，显示为空");
                array.SetCalcField(3026, "null", "无结算价权限，显示为空");
            }

            // Quantity fields are summed, while 3017 产销率 uses Rate instead of Sums. The two date
            // fields group like descriptive columns, and sizes group by
            // MAX(data_table.size_showorder).
            array.AddRange(new CustomReportFields[] 
            {
                new CustomReportFields(3001, 0,"data_table.clothingid","款号",120,EnumFieldSummany.noSummary,"data_table.clothingid",true,true,false),
                new CustomReportFields(3002, 0,"data_table.styleid","款式编码",100,EnumFieldSummany.noSummary,"data_table.styleid",true,true,false),
                new CustomReportFields(3003, 0,"data_table.style_name","款式名称",150,EnumFieldSummany.noSummary,"data_table.style_name",true,true,false),
                new CustomReportFields(3004, 0,"data_table.style_help","款式助记码",100,EnumFieldSummany.noSummary,"data_table.style_help",true,true,false),
                new CustomReportFields(3005, 0,"data_table.colorid","颜色编号",77,EnumFieldSummany.noSummary,"data_table.colorid",true,true,false),
                new CustomReportFields(3006, 0,"data_table.color_name","颜色名称",77,EnumFieldSummany.noSummary,"data_table.color_name",true,true,false),            
                new CustomReportFields(3007, 0,"data_table.sizeid","款式尺码",77,EnumFieldSummany.noSummary,"MAX(data_table.size_showorder)",true,true,false),
                new CustomReportFields(3008, 0,"data_table.rk_nums","入库数量",100,EnumFieldSummany.Sums,"data_table.rk_nums",false,false,true),
                new CustomReportFields(3009, 0,"data_table.tc_nums","退厂数量",100,EnumFieldSummany.Sums,"data_table.tc_nums",false,false,true),
                new CustomReportFields(3010, 0,"data_table.crk_nums","纯入库数量",100,EnumFieldSummany.Sums,"data_table.crk_nums",false,false,true),
                new CustomReportFields(3011, 0,"data_table.jm_nums","加盟发货数量",100,EnumFieldSummany.Sums,"data_table.jm_nums",false,false,true),
                new CustomReportFields(3012, 0,"data_table.jmth_nums","加盟退货数量",100,EnumFieldSummany.Sums,"data_table.jmth_nums",false,false,true),
                new CustomReportFields(3013, 0,"data_table.cfh_nums","纯发货数量",100,EnumFieldSummany.Sums,"data_table.cfh_nums",false,false,true),
                new CustomReportFields(3014, 0,"data_table.zy_retail_nums","自营零售数量",100,EnumFieldSummany.Sums,"data_table.zy_retail_nums",false,false,true),
                new CustomReportFields(3015, 0,"data_table.cxs_nums","纯零售数量",100,EnumFieldSummany.Sums,"data_table.cxs_nums",false,false,true),
                new CustomReportFields(3016, 0,"data_table.kc_nums","总库存数量",100,EnumFieldSummany.Sums,"data_table.kc_nums",false,false,true),
                new CustomReportFields(3017, 0,"data_table.cx_rate","产销率",100,EnumFieldSummany.Rate,"data_table.cx_rate",false,false,true),
                new CustomReportFields(3023, 0,"data_table.llkc_nums","理论库存",100,EnumFieldSummany.Sums,"data_table.llkc_nums",false,false,true),
                new CustomReportFields(3024, 0,"data_table.zy_tz","自营投资量",100,EnumFieldSummany.Sums,"data_table.zy_tz",false,false,true),
                new CustomReportFields(3025, 0,"data_table.zy_tzls","自营投资零售量",100,EnumFieldSummany.Sums,"data_table.zy_tzls",false,false,true),
                new CustomReportFields(3027, 0,"data_table.cr_jpsums","纯入原价金额",100,EnumFieldSummany.Sums,"data_table.cr_jpsums",false,false,true),
                new CustomReportFields(3028, 0,"data_table.indepot_date","入库日期",100,EnumFieldSummany.noSummary,"data_table.indepot_date",true,true,false),
                new CustomReportFields(3029, 0,"data_table.sell_date","发货日期",100,EnumFieldSummany.noSummary,"data_table.sell_date",true,true,false),
            });
            // Only shared style fields are added, with no depot fields, which is consistent with
            // the data clause joining no depot table.
            array.AddRange(pfBLL.GetStyleFields(byViewCost));
            array.AddRange(pfBLL.GetStyleFields2(self.UserType, self.SystemParams));
            // The two extra fields use ids 99999001 and 99999002; 零售数量 is summed, while 旧货号 groups
            // like a descriptive field.
            array.AddRange(new CustomReportFields[] {
                new CustomReportFields(99999001, 0,"data_table.sum_retail_nums","零售数量",100,EnumFieldSummany.Sums,"data_table.sum_retail_nums",false,false,true),
                new CustomReportFields(99999002, 0,"data_table.oldclothing","旧货号",120,EnumFieldSummany.noSummary,"data_table.oldclothing",true,true,false)
            });


            return array;
        }

        /// <summary>
        /// 获取报表说明
        /// </summary>
        /// <returns></returns>
        public string get_report_comment()
        {
            // Help text only. Item 9, for example, gives 产销率 as (franchise net shipments + own
            // retail) / net stock-in, so 30 + 20 over 100 is 0.5, but nothing in this class
            // computes that figure.
            StringBuilder sbuValue = new StringBuilder();
            sbuValue.AppendLine("报表字段说明");
            sbuValue.AppendLine("1.入库数量 = 入库单数量");
            sbuValue.AppendLine("2.次退数量 = 次品退厂单数量");
            sbuValue.AppendLine("3.纯入数量 = 入库数量 - 次退数量");
            sbuValue.AppendLine("4.加盟发货数量 = 发货单(收货仓店类型为代理和加盟仓店) 和跨区发货单(发货为仓店类型自营收货仓店类型为代理和加盟)");
            sbuValue.AppendLine("5.加盟退货数量 = 退货单(退货货仓店类型为代理和加盟仓店) 和跨区发货单(发货仓店类型为加盟和代理收货仓店类型为自营)");
            sbuValue.AppendLine("6.纯发货数量 = 加盟发货数量 - 加盟退货数量");
            sbuValue.AppendLine("7.自营零售数 = 零售单(销售店铺类型为自营的仓店)");
            sbuValue.AppendLine("8.纯零售数量 = 加盟发货 - 加盟退货 + 自营零售");
            sbuValue.AppendLine("9.产销率 = (加盟商纯发货数 + 自营销售) / 纯入库数量");
            sbuValue.AppendLine("10.生产成本金额 = 入库结算金额 - 次品退厂结算金额");
            sbuValue.AppendLine("11.固定成本金额 = 入库成本金额 - 次品退厂成本金额");
            sbuValue.AppendLine("12.发货金额 = 加盟发货结算金额 - 加盟退货结算金额");
            sbuValue.AppendLine("13.零售金额 = 自营零售结算金额");
            sbuValue.AppendLine("14.理论库存 = 纯库数量 - 纯零售数量");
            sbuValue.AppendLine("15.吊牌价：取款式档案中现价字段");
            sbuValue.AppendLine("16.平均折扣：指所统计的自营零售单中的折扣的平均值");
            sbuValue.AppendLine("17.纯入原价金额＝（入库数量－次退数量）*款式原价");
            sbuValue.AppendLine("18.入库日期：取入库单登账日期，如有多次入库，取首次入库日期；");
            sbuValue.AppendLine("19.发货日期：取加盟发货单登账日期，如有多次发货，取首次发货日期；");
            sbuValue.AppendLine("20.零售数量：取登账日期的销售数量；");
            return sbuValue.ToString();
        }

        /// <summary>
        /// 获取报表数据
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity GetReportData()
        {
            CloudDataEntity cde_r = new CloudDataEntity();
            // The connection is disposed when the block ends, so both temp tables are built inside
            // it.
            using (DbReport db_rp = self.GetDbReport())
            {
                DAPublicReportFields daPublicReportFields = new DAPublicReportFields();
                DAComplexProductAndRetailReport daReport = new DAComplexProductAndRetailReport();
                string data_tableName = self.GetTempTable + "DATA";
                // Fills the data table; unlike the returns report, no sort-order columns are added
                // afterwards.
                daReport.Insertdata_table(db_rp, data_tableName, self.Params);

               

                string style_tableName = self.GetTempTable + "STY";
                // Builds the style table that is joined below as base_style.
                daPublicReportFields.UpdateBaseStyle(db_rp, style_tableName, self.Params);

                // The fragment starts at FROM and keeps the alias data_table used by every field
                // expression; the inner join drops any data row whose style_id has no match in the
                // style table.
                cde_r.Data = string.Format(@"
FROM {0} AS data_table 
INNER JOIN {1} AS base_style ON data_table.style_id = base_style.id ", data_tableName, style_tableName);

            }
            return cde_r;
        }
        #endregion
    }
}
