/*
 * Defines the returns-approval composite custom report. RegisterReport packs two JSON strings into
 * one response: the field list from GetFields, and a registration carrying depot and style
 * permissions, the help text from get_report_comment and the data method name "GetReportData".
 * GetFields reads the user's cost and price viewing rights and blanks the protected columns before
 * appending the remaining fields. GetReportData fills a temporary data table, adds the two
 * sort-order columns that some field definitions group by, builds a style table, and returns only
 * a FROM/JOIN clause using the alias data_table, which the field expressions are written against.
 */
using System.Collections.Generic;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using RENVAREX.Report.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// 逻辑类：退货审批综合自定义报表
    /// </summary>
    [ApiAttr("报表管理-退货审批综合自定义报表-综合报表")]
    public class BLComplexOutIndentChkReport : BaseBusiness
    {
        #region apitip [实现接口]

        /// <summary>
        /// 注册自定义报表
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.complex.outindentchk.register", "注册退货审批综合自定义报表")]
        public CloudDataEntity RegisterReport()
        {
            // The field list goes in Data and the registration in MessageInfo, both serialized to
            // JSON, so whoever reads this response must take each one from its own slot.
            CloudDataEntity de_r = new CloudDataEntity();
            DefineReportRegister register = new DefineReportRegister();
            // Depot and style permissions are both declared here, unlike the product-and-retail
            // report, which registers style only.
            register.AddPower(EnumDefinePower.byDepot);
            register.AddPower(EnumDefinePower.byStyle);
            register.report_comment = get_report_comment();
            // The data method is named as a plain string, so renaming GetReportData without
            // changing this value breaks the link between them.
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
            // Both permission flags are read once from the current user's database object and used
            // twice: for the masking below and for the shared style fields.
            DbObject db_object = self.GetDbObject;

            bool byViewCost = db_object.GetBoolean("byviewcost");
            bool byViewPrice = db_object.GetBoolean("byviewprice");
            // Cost and price fields are added first, so the masking below finds their ids already
            // in the array; they carry an empty grouping expression, unlike the descriptive fields
            // added later.
            array.AddRange(new CustomReportFields[] 
            { 
            new CustomReportFields(3022, 0, "data_table.j_cost", "成本",88, EnumFieldSummany.Rep, "", false, false, true),
            new CustomReportFields(3026, 0, "data_table.jcsums", "成本金额" ,88, EnumFieldSummany.Sums, "", false, false, true),
            new CustomReportFields(3030, 0, "data_table.st_jcsums", "款式实际成本金额" ,80, EnumFieldSummany.Sums, "", false, false, true),
            new CustomReportFields(3031, 0, "data_table.st_hcsums", "款式计划成本金额" ,80, EnumFieldSummany.Sums, "", false, false, true),
            
            new CustomReportFields(3021, 0,"data_table.s_price","结算价",88,EnumFieldSummany.Rep,"", false, false, true),
            new CustomReportFields(3025, 0,"data_table.spsums","结算金额",88,EnumFieldSummany.Sums,"", false, false, true),
            new CustomReportFields(3034, 0,"data_table.fh_spsums","退发结算金额",100,EnumFieldSummany.Sums,"", false, false, true),
            new CustomReportFields(3038, 0,"data_table.sh_spsums","退收结算金额",100,EnumFieldSummany.Sums,"", false, false, true),
            new CustomReportFields(3040, 0,"data_table.spfhcy_spsums","审发差金额",100,EnumFieldSummany.Sums,"", false, false, true),
            new CustomReportFields(3042, 0,"data_table.fhshcy_spsums","发收差金额",100,EnumFieldSummany.Sums,"", false, false, true),
            new CustomReportFields(3044, 0,"data_table.spshcy_spsums","审收差金额",100,EnumFieldSummany.Sums,"", false, false, true),
            });

            // Without cost rights, the four cost columns 3022, 3026, 3030 and 3031 become
            // calculated fields whose expression is the literal null, so they appear but show
            // empty.
            if (byViewCost == false)
            {
                array.SetCalcField(3022, "null", "无成本价权限，显示为空");
                array.SetCalcField(3026, "null", "无成本价权限，显示为空");
                array.SetCalcField(3030, "null", "无成本价权限，显示为空");
                array.SetCalcField(3031, "null", "无成本价权限，显示为空");
            }

            // Price rights work the same way over the seven settlement columns 3021, 3025, 3034,
            // 3038, 3040, 3042 and 3044; a user with cost rights but no price rights sees 成本
            // filled and 结算金额 empty.
            if (byViewPrice == false)
            {
                array.SetCalcField(3021, "null", "无结算价权限，显示为空");
                array.SetCalcField(3025, "null", "无结算价权限，显示为空");
                array.SetCalcField(3034, "null", "无结算价权限，显示为空");
                array.SetCalcField(3038, "null", "无结算价权限，显示为空");
                array.SetCalcField(3040, "null", "无结算价权限，显示为空");
                array.SetCalcField(3042, "null", "无结算价权限，显示为空");
                array.SetCalcField(3044, "null", "无结算价权限，显示为空");
            }

            // Most descriptive fields group by their own column, with a few exceptions. Fields
            // 3004 and 3005 group by MAX of selltype_order or salestype_order plus the type value,
            // and those columns exist only after GetReportData adds them. Field 3018 groups by
            // MAX(data_table.size_showorder) rather than by the size id, so the data table must
            // provide that column.
            array.AddRange(new CustomReportFields[] 
            {

            new CustomReportFields (3001, 0,"data_table.code","单据编号",165 , EnumFieldSummany.noSummary,"data_table.code",true,true,false),
            new CustomReportFields (3002, 0,"data_table.bill","自编单号",165 , EnumFieldSummany.noSummary,"data_table.bill",true,true,false),
            new CustomReportFields(3003, 0,"data_table.sure_date","登账日期",80 ,EnumFieldSummany.noSummary,"data_table.sure_date",true,true,false),
            new CustomReportFields (3004, 0,"data_table.selltype","单据类型",88 ,EnumFieldSummany.noSummary,"MAX(data_table.selltype_order),data_table.selltype",true,true,false),
            new CustomReportFields (3005, 0,"data_table.salestype","销售类型",88 ,EnumFieldSummany.noSummary,"MAX(data_table.salestype_order),data_table.salestype",true,true,false),
            new CustomReportFields(3006, 0,"data_table.setdepotid","退货店铺编号",100,EnumFieldSummany.noSummary,"data_table.setdepotid",true,true,false),
            new CustomReportFields(3007, 0,"data_table.setdepot_name","退货店铺名称",120,EnumFieldSummany.noSummary,"data_table.setdepot_name",true,true,false),
            new CustomReportFields(3008, 0,"data_table.depotid","收货仓库编号",100,EnumFieldSummany.noSummary,"data_table.depotid",true,true,false),
            new CustomReportFields(3009, 0,"data_table.depot_name","收货仓库名称",120,EnumFieldSummany.noSummary,"data_table.depot_name",true,true,false),
            new CustomReportFields(3010, 0,"data_table.bill_comment","备注",250,EnumFieldSummany.noSummary,"data_table.bill_comment",true,true,false),
            new CustomReportFields(3011, 0,"data_table.style_comment","备注",250,EnumFieldSummany.noSummary,"data_table.style_comment",true,true,false),
            new CustomReportFields(3012, 0,"data_table.clothingid","款号",120,EnumFieldSummany.noSummary,"data_table.clothingid",true,true,false),
            new CustomReportFields(3013, 0,"data_table.styleid","款式编码",100,EnumFieldSummany.noSummary,"data_table.styleid",true,true,false),
            new CustomReportFields(3014, 0,"data_table.style_name","款式名称",150,EnumFieldSummany.noSummary,"data_table.style_name",true,true,false),
            new CustomReportFields(3015, 0,"data_table.style_help","款式助记码",120,EnumFieldSummany.noSummary,"data_table.style_help",true,true,false),
            new CustomReportFields(3016, 0,"data_table.colorid","颜色编号",77,EnumFieldSummany.noSummary,"data_table.colorid",true,true,false),
            new CustomReportFields(3017, 0,"data_table.colorname","颜色名称",77,EnumFieldSummany.noSummary,"data_table.colorname",true,true,false),            
            new CustomReportFields(3018, 0,"data_table.sizeid","款式尺码",80,EnumFieldSummany.noSummary,"MAX(data_table.size_showorder)",true,true,false),
            new CustomReportFields(3019, 0, "data_table.nums", "审批数量",100,EnumFieldSummany.Sums, "", false, false, true),
            new CustomReportFields (3020, 0,"data_table.x_price","现价",88 ,EnumFieldSummany.Rep,"", false, false, true),
            new CustomReportFields (3023, 0,"data_table.j_price","原价",88 ,EnumFieldSummany.Rep,"", false, false, true),
            new CustomReportFields (3024, 0,"data_table.xpsums","现价金额",88 ,EnumFieldSummany.Sums,"", false, false, true),
            new CustomReportFields (3027, 0,"data_table.jpsums","原价金额",88 ,EnumFieldSummany.Sums,"", false, false, true),
            new CustomReportFields (3028, 0,"data_table.st_xpsums","款式现价金额",80 ,EnumFieldSummany.Sums,"", false, false, true),
            new CustomReportFields (3029, 0,"data_table.st_jpsums","款式原价金额",80 ,EnumFieldSummany.Sums,"", false, false, true),
            new CustomReportFields(3032, 0, "data_table.fh_nums", "退发数量",100, EnumFieldSummany.Sums, "", false, false, true),
            new CustomReportFields(3033, 0, "data_table.fh_xpsums", "退发现价金额",100,EnumFieldSummany.Sums, "", false, false, true),
             new CustomReportFields(3035, 0, "data_table.d_nums", "扫描数量",105, EnumFieldSummany.Sums, "", false, false, true),
            new CustomReportFields(3036, 0, "data_table.sh_nums", "退收数量",100, EnumFieldSummany.Sums, "", false, false, true),
            new CustomReportFields(3037, 0, "data_table.sh_xpsums", "退收现价金额",100, EnumFieldSummany.Sums, "", false, false, true),
            new CustomReportFields(3039, 0, "data_table.spfhcy_nums", "审发差数量",100, EnumFieldSummany.Sums, "", false, false, true),
            new CustomReportFields(3041, 0, "data_table.fhshcy_nums", "发收差数量",100, EnumFieldSummany.Sums, "", false, false, true),
            new CustomReportFields(3043, 0, "data_table.spshcy_nums", "审收差数量",100, EnumFieldSummany.Sums, "", false, false, true)});
            // Shared fields from BLPublicReportFields follow: depot sets, one style set given the
            // cost flag, and another given the user type and system parameters.
            array.AddRange(pfBLL.GetDepotFields());
            array.AddRange(pfBLL.GetStyleFields(byViewCost));
            array.AddRange(pfBLL.GetDepotFields2());
            array.AddRange(pfBLL.GetStyleFields2(self.UserType, self.SystemParams));
            // The 旧货号 field uses id 99999001, outside the 30xx range of this report's own fields.
            array.AddRange(new CustomReportFields[] {
                                new CustomReportFields(99999001, 0,"data_table.oldclothing","旧货号",120,EnumFieldSummany.noSummary,"data_table.oldclothing",true,true,false),
            });
            return array;
        }

        /// <summary>
        /// 获取报表说明
        /// </summary>
        /// <returns></returns>
        public string get_report_comment()
        {
            // AppendLine ends every line with a newline, so the help text arrives as separate
            // lines; it only describes the rules and computes none of the values it names.
            StringBuilder sbuValue = new StringBuilder();
            sbuValue.AppendLine("报表字段说明");
            sbuValue.AppendLine("1、退货发货单数据统计规则：只记录参照退货审批单的退货发货单数据，新增的退货发货单，则不会统计到改报表中！");
            sbuValue.AppendLine("2、字段取值");
            sbuValue.AppendLine("   （1）扫描数量：取货品扫描数量！");
            sbuValue.AppendLine("   （2）退收数量：当货品没有扫描直接取发货数量，反之，则取扫描数量！");
            sbuValue.AppendLine("   （3）退收现价金额：退收数量 * 单据现价价【退收数量参照（2）取值】");
            sbuValue.AppendLine("   （4）退收结算金额：退收数量 * 单据结算价【退收数量参照（2）取值】");
            sbuValue.AppendLine("   （5）审发差数量：审批数量 - 退发数量");
            sbuValue.AppendLine("   （6）审发差金额：审批结算金额 - 退发结算金额");
            sbuValue.AppendLine("   （7）发收差数量：退发数量 - 退收数量");
            sbuValue.AppendLine("   （8）发收差金额：退发结算金额 - 退收结算金额【退收结算金额参照（4）取值】");
            sbuValue.AppendLine("   （9）审收差数量：审批数量 - 退收数量");
            sbuValue.AppendLine("   （10）审收差金额：审批结算金额 - 退收结算金额【退收结算金额参照（4）取值】");
            return sbuValue.ToString();
        }

        /// <summary>
        /// 获取报表数据
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity GetReportData()
        {
            CloudDataEntity cde_r = new CloudDataEntity();
            // The report connection is disposed when this block ends, so every temp-table step
            // below runs on this one connection.
            using (DbReport db_rp = self.GetDbReport())
            {
                DAPublicReportFields daPublicReportFields = new DAPublicReportFields();
                DAComplexOutIndentChkReport daReport = new DAComplexOutIndentChkReport();
                // Both temp table names share the per-request prefix from GetTempTable, with
                // suffix DATA for rows and STY for styles; the returned clause refers to the
                // tables by these names.
                string data_tableName = self.GetTempTable + "DATA";
                // Fills the data table from the request parameters; this has to come first,
                // because the ALTER statements below change that table.
                daReport.Insertdata_table(db_rp, data_tableName, self.Params);

                //创建临时单据类型数据
                db_rp.Execute("ALTER TABLE " + data_tableName + " ADD selltype_order VARCHAR(50);", new { });
                // Once the column exists it is filled from selltype, which lets field 3004 group
                // by MAX(selltype_order); dropping either step leaves that field's expression
                // pointing at a missing or empty column.
                daPublicReportFields.UpdateMainShowOrder(db_rp, data_tableName, "selltype_order", "selltype", 3004, "", "", self.Params);

                //创建临时销售类型数据
                db_rp.Execute("ALTER TABLE " + data_tableName + " ADD salestype_order VARCHAR(50);", new { });
                // Same pattern for the sales type, giving field 3005 its salestype_order column.
                daPublicReportFields.UpdateMainShowOrder(db_rp, data_tableName, "salestype_order", "salestype", 3010, "", "", self.Params);


                string style_tableName = self.GetTempTable + "STY";
                // Builds the style table that the returned clause joins as base_style.
                daPublicReportFields.UpdateBaseStyle(db_rp, style_tableName, self.Params);

                // The fragment starts at FROM and keeps the alias data_table, which every field
                // expression above uses. Both joins are inner, so a data row is dropped when its
                // style_id is not in the style table or its depot_id is not in
                // view_report_basemercone.
                cde_r.Data = string.Format(@"
FROM {0} AS data_table 
INNER JOIN {1} AS base_style on data_table.style_id = base_style.id 
INNER JOIN view_report_basemercone AS base_merc_one on base_merc_one.id = data_table.depot_id", data_tableName, style_tableName);

            }

            return cde_r;

        }
        #endregion
    }
}
