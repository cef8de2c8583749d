using System;
using System.Collections.Generic;
using System.Text;

using Cloud.Public;
using Cloud.Public.DataAccess;
using Cloud.Public.Entity;
using RENVAREX.Report.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// 报表管理-净入库综合自定义报表-综合报表
    /// </summary>
    [ApiAttr("报表管理-净入库综合自定义报表-综合报表")]
    public class BLComplexProductReport : BaseBusiness
    {
        [ApiAttr("report.complex.product.page.register", "注册净入库综合自定义报表")]
        public CloudDataEntity RegisterReport()
        {
            CloudDataEntity cbde = new CloudDataEntity();
            // 注册综合报表
            DefineReportRegister drr = new DefineReportRegister();
            // 添加仓库授权
            drr.AddPower(EnumDefinePower.Depot);
            // 授权款式
            drr.AddPower(EnumDefinePower.DepotStyle);
            // 添加款式授权
            drr.AddPower(EnumDefinePower.Style);
            // 设置报表说明
            drr.report_comment = get_report_comment();
            // Only goods receipt and return-to-factory are checked by default; the report comment
            // states this default, so the two must be changed together.
            drr.AddFilter(new DefineReportParam[] {
                new DefineReportParam(EnumDefineParam.CheckBox, "filter_plan", "商品计划单", "业务类型", false,null,true),
                new DefineReportParam(EnumDefineParam.CheckBox, "filter_make", "生产制造单", "业务类型",false,null,true),
                new DefineReportParam(EnumDefineParam.CheckBox, "filter_plansked", "生产裁床单", "业务类型", false,null,true),
                new DefineReportParam(EnumDefineParam.CheckBox, "filter_indepotplan", "到货通知单", "业务类型",false,null,true),
                new DefineReportParam(EnumDefineParam.CheckBox, "filter_indepot", "商品入库单", "业务类型", true,null,true),
                new DefineReportParam(EnumDefineParam.CheckBox, "filter_outdepotplan", "退厂通知单", "业务类型",false,null,true),
                new DefineReportParam(EnumDefineParam.CheckBox, "filter_outdepot", "商品退厂单", "业务类型", true,null,true)
            });
            // The registered query name must match the GetReportData method in this class, which
            // the report calls to build its data source.
            drr.report_query = "GetReportData";
            // Data carries the field list and MessageInfo carries the registration; callers read
            // the two from these slots.
            cbde.Data = JsonHelper.ModelToJson(GetFields());
            cbde.MessageInfo = JsonHelper.ModelToJson(drr);
            return cbde;
        }
        /// <summary>
        /// 报表字段
        /// </summary>
        /// <returns></returns>
        public CustomReportFieldsArray GetFields()
        {
            CustomReportFieldsArray crf = new CustomReportFieldsArray();
            BLPublicReportFields brpf = new BLPublicReportFields();
            DbObject sp = self.GetDbObject;
            // The two permissions are read once and used for blanking here and for GetStyleFields
            // below; one flag does not cover the other.
            bool byviewcost = sp.GetBoolean("byviewcost");
            bool byviewprice = sp.GetBoolean("byviewprice");
            // The cost and settlement fields are added first so that the permission checks below
            // can overwrite them before the rest of the fields are added.
            crf.AddRange(new CustomReportFields[] {
                //成本价字段
                new CustomReportFields(3028,0,"data_table.rk_j_cost","入库成本",70,EnumFieldSummany.AVG,"data_table.rk_j_cost",false,false,true),
                new CustomReportFields(3029,0,"data_table.rk_jcsums","入库成本金额",90,EnumFieldSummany.SUM,"data_table.rk_jcsums",false,false,true),
                new CustomReportFields(3030,0,"data_table.sty_rk_hpsums","款式入库计划成本金额",130,EnumFieldSummany.SUM,"data_table.sty_rk_hpsums",false,false,true),
                new CustomReportFields(3031,0,"data_table.sty_rk_jcsums","款式入库实际成本金额",130,EnumFieldSummany.SUM,"data_table.sty_rk_jcsums",false,false,true),
                new CustomReportFields(3042,0,"data_table.tc_j_cost","退厂成本",70,EnumFieldSummany.AVG,"data_table.tc_j_cost",false,false,true),
                new CustomReportFields(3043,0,"data_table.tc_jcsums","退厂成本金额",90,EnumFieldSummany.SUM,"data_table.tc_jcsums",false,false,true),
                new CustomReportFields(3044,0,"data_table.sty_tc_hpsums","款式退厂计划成本金额",130,EnumFieldSummany.SUM,"data_table.sty_tc_hpsums",false,false,true),
                new CustomReportFields(3045,0,"data_table.sty_tc_jcsums","款式退厂实际成本金额",130,EnumFieldSummany.SUM,"data_table.sty_tc_jcsums",false,false,true),
                
                new CustomReportFields(3052,0,"data_table.jrk_jcsums","净入库实际成本金额",135,EnumFieldSummany.SUM,"data_table.jrk_jcsums",false,false,true),
                //结算价字段
                new CustomReportFields(3022,0,"data_table.rk_s_price","入库结算价",85,EnumFieldSummany.AVG,"data_table.rk_s_price",false,false,true),
                new CustomReportFields(3023,0,"data_table.rk_discount","入库折扣",70,EnumFieldSummany.MAX,"data_table.rk_discount",false,false,true),
                new CustomReportFields(3027,0,"data_table.rk_spsums","入库结算金额",90,EnumFieldSummany.SUM,"data_table.rk_spsums",false,false,true),
                
                new CustomReportFields(3036,0,"data_table.tc_s_price","退厂结算价",85,EnumFieldSummany.AVG,"data_table.tc_s_price",false,false,true),
                new CustomReportFields(3037,0,"data_table.tc_discount","退厂折扣",70,EnumFieldSummany.MAX,"data_table.tc_discount",false,false,true),
                new CustomReportFields(3041,0,"data_table.tc_spsums","退厂结算金额",90,EnumFieldSummany.SUM,"data_table.tc_spsums",false,false,true),
                
                new CustomReportFields(3051,0,"data_table.jrk_spsums","净入库结算金额",100,EnumFieldSummany.SUM,"data_table.jrk_spsums",false,false,true)
            });
            //判断是否显示成本价
            if (!byviewcost)
            {
                // The cost fields were registered above with their real expressions; SetCalcField
                // replaces them by their id, so each id here must match an entry in the first
                // AddRange, or the value is not blanked.
                crf.SetCalcField(3028, "null", "无成本价权限，显示为空");
                crf.SetCalcField(3029, "null", "无成本价权限，显示为空");
                crf.SetCalcField(3030, "null", "无成本价权限，显示为空");
                crf.SetCalcField(3031, "null", "无成本价权限，显示为空");
                crf.SetCalcField(3042, "null", "无成本价权限，显示为空");
                crf.SetCalcField(3043, "null", "无成本价权限，显示为空");
                crf.SetCalcField(3044, "null", "无成本价权限，显示为空");
                crf.SetCalcField(3045, "null", "无成本价权限，显示为空");
                crf.SetCalcField(3052, "null", "无成本价权限，显示为空");
            }
            //判断是否显示结算价
            if (!byviewprice)
            {
                // Settlement price, discount and settlement amounts are blanked as a set, so no
                // settlement figure can be rebuilt from the others.
                crf.SetCalcField(3022, "null", "无结算价权限，显示为空");
                crf.SetCalcField(3023, "null", "无结算价权限，显示为空");
                crf.SetCalcField(3027, "null", "无结算价权限，显示为空");

                crf.SetCalcField(3036, "null", "无结算价权限，显示为空");
                crf.SetCalcField(3037, "null", "无结算价权限，显示为空");
                crf.SetCalcField(3041, "null", "无结算价权限，显示为空");

                crf.SetCalcField(3051, "null", "无结算价权限，显示为空");
            }
            // Grouping fields pass true for the two flags and false for the last one, while
            // quantity and amount fields do the reverse; summary types take effect only on the
            // value fields.
            crf.AddRange(new CustomReportFields[] {
                new CustomReportFields(3001,0,"data_table.dtype","业务类型",100,EnumFieldSummany.AVG,"MAX(data_table.orderby)",true,true,false),
                new CustomReportFields(3002,0,"data_table.code","单据编号",165,EnumFieldSummany.AVG,"data_table.code",true,true,false),
                new CustomReportFields(3003,0,"data_table.bill","自编单号",165,EnumFieldSummany.AVG,"data_table.bill",true,true,false),
                new CustomReportFields(3004,0,"data_table.sure_date","登账日期",80,EnumFieldSummany.AVG,"data_table.sure_date",true,true,false),
                new CustomReportFields(3008,0,"data_table.selltype","单据类型",88,EnumFieldSummany.AVG,"MAX(data_table.selltype_order),data_table.selltype",true,true,false),
                new CustomReportFields(3009,0,"data_table.depotid","店铺编号",100,EnumFieldSummany.AVG,"data_table.depotid",true,true,false),
                new CustomReportFields(3010,0,"data_table.depot_name","店铺名称",120,EnumFieldSummany.AVG,"data_table.depot_name",true,true,false),
                new CustomReportFields(3011,0,"data_table.bill_commment","备注",250,EnumFieldSummany.AVG,"data_table.bill_commment",true,true,false),
                new CustomReportFields(3012,0,"data_table.clothingid","款号",120,EnumFieldSummany.AVG,"data_table.clothingid",true,true,false),
                new CustomReportFields(3013,0,"data_table.styleid","款式编码",100,EnumFieldSummany.AVG,"data_table.styleid",true,true,false),
                new CustomReportFields(3014,0,"data_table.style_name","款式名称",150,EnumFieldSummany.AVG,"data_table.style_name",true,true,false),
                new CustomReportFields(3015,0,"data_table.style_help","款式助记码",120,EnumFieldSummany.AVG,"data_table.style_help",true,true,false),
                new CustomReportFields(3016,0,"data_table.colorid","颜色编号",77,EnumFieldSummany.AVG,"data_table.colorid",true,true,false),
                new CustomReportFields(3017,0,"data_table.color_name","颜色名称",77,EnumFieldSummany.AVG,"data_table.color_name",true,true,false),
                new CustomReportFields(3018,0,"data_table.sizeid","款式尺码",80,EnumFieldSummany.AVG,"MAX(data_table.size_showorder)",true,true,false),
                new CustomReportFields(3019,0,"data_table.nums","数量",100,EnumFieldSummany.SUM,"data_table.nums",false,false,true)
            });
            //入库
            crf.AddRange(new CustomReportFields[] {
                new CustomReportFields(3020,0,"data_table.rk_j_price","入库原价",70,EnumFieldSummany.AVG,"data_table.rk_j_price",false,false,true),
                new CustomReportFields(3021,0,"data_table.rk_x_price","入库现价",70,EnumFieldSummany.AVG,"data_table.rk_x_price",false,false,true),
                new CustomReportFields(3024,0,"data_table.rk_nums","入库数量",100,EnumFieldSummany.SUM,"data_table.rk_nums",false,false,true),
                new CustomReportFields(3025,0,"data_table.rk_jpsums","入库原价金额",90,EnumFieldSummany.SUM,"data_table.rk_jpsums",false,false,true),
                new CustomReportFields(3026,0,"data_table.rk_xpsums","入库现价金额",90,EnumFieldSummany.SUM,"data_table.rk_xpsums",false,false,true),
                new CustomReportFields(3032,0,"data_table.sty_rk_jpsums","款式入库原价金额",110,EnumFieldSummany.SUM,"data_table.sty_rk_jpsums",false,false,true),
                new CustomReportFields(3033,0,"data_table.sty_rk_xpsums","款式入库现价金额",110,EnumFieldSummany.SUM,"data_table.sty_rk_xpsums",false,false,true)
            });
            //退厂
            crf.AddRange(new CustomReportFields[] {
                new CustomReportFields(3034,0,"data_table.tc_j_price","退厂原价",70,EnumFieldSummany.AVG,"data_table.tc_j_price",false,false,true),
                new CustomReportFields(3035,0,"data_table.tc_x_price","退厂现价",70,EnumFieldSummany.AVG,"data_table.tc_x_price",false,false,true),
                new CustomReportFields(3038,0,"data_table.tc_nums","退厂数量",100,EnumFieldSummany.SUM,"data_table.tc_nums",false,false,true),
                new CustomReportFields(3039,0,"data_table.tc_jpsums","退厂原价金额",90,EnumFieldSummany.SUM,"data_table.tc_jpsums",false,false,true),
                new CustomReportFields(3040,0,"data_table.tc_xpsums","退厂现价金额",90,EnumFieldSummany.SUM,"data_table.tc_xpsums",false,false,true),
                new CustomReportFields(3046,0,"data_table.sty_tc_jpsums","款式退厂原价金额",110,EnumFieldSummany.SUM,"data_table.sty_tc_jpsums",false,false,true),
                new CustomReportFields(3047,0,"data_table.sty_tc_xpsums","款式退厂现价金额",110,EnumFieldSummany.SUM,"data_table.sty_tc_xpsums",false,false,true),
            });
            //净入库
            crf.AddRange(new CustomReportFields[] {
                new CustomReportFields(3048,0,"data_table.jrk_nums","净入库数量",100,EnumFieldSummany.SUM,"data_table.jrk_nums",false,false,true),
                new CustomReportFields(3049,0,"data_table.jrk_jpsums","净入库原价金额",105,EnumFieldSummany.SUM,"data_table.jrk_jpsums",false,false,true),
                new CustomReportFields(3050,0,"data_table.jrk_xpsums","净入库现价金额",105,EnumFieldSummany.SUM,"data_table.jrk_xpsums",false,false,true)
            });
            //门店类型
            crf.AddRange(brpf.GetDepotFields());
            //款式资料项
            crf.AddRange(brpf.GetStyleFields(byviewcost));
            //门店类型
            crf.AddRange(brpf.GetDepotFields2());
            //款式资料项
            crf.AddRange(brpf.GetStyleFields2(self.UserType, self.SystemParams));
            //供应商编号
            crf.AddRange(new CustomReportFields[] {
                new CustomReportFields(99999000,0,"data_table.supplierid","供应商编号",90,EnumFieldSummany.AVG,"data_table.supplierid",true,true,false),
                new CustomReportFields(99999001,0,"data_table.supplier_name","供应商名称",105,EnumFieldSummany.AVG,"data_table.supplier_name",true,true,false)
            });
            crf.AddRange(new CustomReportFields[] {
                //旧款号
                new CustomReportFields(99999002,0,"data_table.oldclothing","旧货号",120,EnumFieldSummany.AVG,"data_table.oldclothing",true,true,false),
                //销售类型
                new CustomReportFields(99999003,0,"data_table.salestype","销售类型",120,EnumFieldSummany.AVG,"MAX(data_table.salestype_order),data_table.salestype",true,true,false),
                //登账年份
                new CustomReportFields(99999004,0,"data_table.date_year","登账年份",100,EnumFieldSummany.AVG,"data_table.date_year",true,true,false),
                //登账月份
                new CustomReportFields(99999005,0,"data_table.date_month","登账月份",100,EnumFieldSummany.AVG,"data_table.date_month",true,true,false)
            });
            // The ids in the report comment, such as 052 and 076, refer to the shown order of this
            // list, so inserting fields earlier moves those numbers.
            return crf;
        }
        /// <summary>
        /// 报表说明
        /// </summary>
        /// <returns></returns>
        public string get_report_comment()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("报表字段说明");
            sb.AppendLine("1.业务类型默认商品入库单和商品退厂单为选中状态。");
            sb.AppendLine("2.查询方式。");
            // The net quantity equals the receipt quantity less the return-to-factory quantity,
            // for example 100 received and 20 returned gives 80.
            sb.AppendLine("（1）、需要查净入库数量，则数量字段选择【052.入库数量字段】、【066.退厂数量】、【076.净入库数量】。");
            sb.AppendLine("（2）、需要查生产各业务数量，则数量字段选择【047.数量】 (备注：需要和【029.业务类型】配合使用)。");
            return sb.ToString();
        }
        /// <summary>
        /// 获取报表数据源
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity GetReportData()
        {
            CloudDataEntity cbde = new CloudDataEntity();
            // The temporary tables are filled and altered inside this block, and the join text
            // returned below names them, so they are expected to still exist when the report query
            // runs after this method returns.
            using (DbReport db_report = self.GetDbReport())
            {
                //报表公用类
                DAPublicReportFields dprf = new DAPublicReportFields();
                //综合报表类
                DAComplexProductReport dcpr = new DAComplexProductReport();
                #region 1.创建数据结源表
                //1.创建数据结源
                string source_table = this.self.GetTempTable + "DATA";
                //2.根据条件插入相应的数据
                dcpr.Insertdata_table(db_report,source_table,self.Params);
                //3.增加STR-Varchar排序字段
                db_report.Execute("ALTER TABLE " + source_table + " ADD selltype_order VARCHAR(50);", new { });
                //4.计算DTYPE排序
                dprf.UpdateMainShowOrder(db_report, source_table, "selltype_order", "selltype",
                     3001, @"A", @"WHERE formtype = 1", self.Params);
                //5.增加STR-Varchar排序字段
                db_report.Execute("ALTER TABLE " + source_table + " ADD salestype_order VARCHAR(50);", new { });
                // The sort key for sales type uses field 3010 with an empty prefix and no WHERE
                // filter, unlike the sell type above; field 99999003 orders by
                // MAX(data_table.salestype_order).
                dprf.UpdateMainShowOrder(db_report, source_table, "salestype_order", "salestype",
                      3010, "", @"", self.Params);
                #endregion
                #region 2.创建款式信息表
                //款式资料
                string source_style = self.GetTempTable + "STY";
                // The style table is built separately under the STY suffix, so it can share the
                // session temp prefix with the DATA table without a name clash.
                dprf.UpdateBaseStyle(db_report, source_style, self.Params);
                #endregion
                // The returned text is only the FROM/JOIN part of the report query; the select
                // list comes from the registered fields, all of which refer to the aliases
                // data_table, base_style and base_merc_one, so these alias names must not change.
                cbde.Data = String.Format(@"
FROM {0} AS data_table
INNER JOIN {1} AS base_style on data_table.style_id = base_style.id 
INNER JOIN view_report_basemercone AS base_merc_one on base_merc_one.id = data_table.depot_id", source_table, source_style);
            }
            return cbde;
        }
    }
}
