/*
 * Defines a store receiving-by-box tracking report and answers its data request. GetReport
 * registers a single-table report with date filters and a summary-mode dropdown, grants store
 * viewing, serializes the definition to JSON and names Query as its data method. For the mode
 * 按单查询, Query returns three things: the column layout from get_report_fields as JSON, SQL text
 * selecting from a source built by DASellTrackingReport, and the xhao key. get_report_fields2
 * holds a separate column layout covering settlement parties, stores, style attributes, and sales
 * and stock figures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.Public.Entity;
using Cloud.Public;
using RENVAREX.ExtReport.DataAccess;
namespace RENVAREX.ExtReport.BusinessLogic
{
    /// <summary>
    /// Unlike the staff-sales report class, this class carries no ApiAttr of its own; only
    /// GetReport is tagged.
    /// </summary>
    public class BLSellTrackingReport : BaseBusiness
    {
        /// <summary>
        /// Returns only the report definition, not data; rows come from the method named in
        /// report_query.
        /// </summary>
        [ApiAttr("report.fixedtype.selltracking.get", "店铺收货按箱跟踪报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity baseView = new CloudDataEntity();
            DefineReportRegister register = new DefineReportRegister();
            // 单表 sets the report type to a single table.
            register.report_type = EnumDefineReport.单表;
            // Store viewing is granted unconditionally here, with no user-type check and no
            // store-manager power.
            register.AddPower(EnumDefinePower.店铺可查看);
            // Begin date defaults to the first of the current month, formatted yyyy-MM-01, and end
            // date defaults to the current time. The dropdown default 按单查询 is the only value
            // get_filter_dtype offers and the only one Query acts on.
            register.AddFilter(new DefineReportParam(EnumDefineParam.文本框, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01")),
                new DefineReportParam(EnumDefineParam.文本框, "filter_enddate", "结束日期", "查询条件", DateTime.Now),
                new DefineReportParam(EnumDefineParam.下拉框, "filter_dtype", "汇总方式", "查询条件", "按单查询", get_filter_dtype())
                );
            // report_query holds the name of the Query method below as the definition's data
            // method.
            register.report_query = "Query";
            baseView.Data = JsonHelper.ModelToJson(register);
            return baseView;
        }

        /// <summary>
        /// Each entry gives a numeric id, the result column name, a caption and a width. znums
        /// alone passes an extra empty argument and SUM, making it the only column in this layout
        /// marked for summing.
        /// </summary>
        List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> define = new List<CloudFieldEntity>();
            define.AddRange(new CloudFieldEntity[] {
                              new CloudFieldEntity(100001,"xhao","序号",30),
                              new CloudFieldEntity(100002,"cztype", "业务类型",100),
                              new CloudFieldEntity(100033,"salestype", "销售类型(品类)",100),
                              new CloudFieldEntity(100032,"selltype", "单据类型",120),
                              new CloudFieldEntity(100003,"czcode", "发/合单流水号",180),
                              new CloudFieldEntity(100004,"setdepotid", "发货地编号",100),
                              new CloudFieldEntity(100005,"setd_name", "发货地名称",100),
                              new CloudFieldEntity(100006,"getdepotid", "收货地编号",100),
                              new CloudFieldEntity(100007,"getd_name", "收货地名称",100),
                              new CloudFieldEntity(100008,"sure_date", "发/合单发货登账时间",150),
                              new CloudFieldEntity(100009,"sure_name", "发/合单发货登账人",130),
                              new CloudFieldEntity(100010,"czgetsure", "发/合单收货登账标识",120),
                              new CloudFieldEntity(100011,"getsure_date", "发/合单收货登账时间",150),
                              new CloudFieldEntity(100012,"getsure_name", "发/合单收货登账人",130),
                              new CloudFieldEntity(100013,"cy_date", "发收时长",80),
                              new CloudFieldEntity(100014,"boxcode", "装箱单流水号",180),
                              new CloudFieldEntity(100014,"cr_date", "装箱时间",150),                              
                              new CloudFieldEntity(100015,"sellbox", "装箱单号",120),
                              new CloudFieldEntity(100016,"znums", "装箱单数量",100,"","SUM"),                          
                              new CloudFieldEntity(100018,"boxget_msg", "收货装箱确认",180),                             
                              new CloudFieldEntity(100019,"boxgetsure_name", "收货装箱确认人",120),
                              new CloudFieldEntity(100020,"boxgetsure_date", "收货装箱确认时间",120),
                              new CloudFieldEntity(100021,"exp_name", "物流公司名称",120),
                              new CloudFieldEntity(100022,"exp_number", "物流单号",120),
                              new CloudFieldEntity(100023,"exp_nums", "物流件数",120),
                              new CloudFieldEntity(100024,"exp_cartons", "物流箱数",120),
                              new CloudFieldEntity(100025,"exp_weight", "计费重量",120),
                              new CloudFieldEntity(100026,"exp_weight_sure", "实际重量",120),
                              new CloudFieldEntity(100027,"exp_extra", "物流运费",120),
                              new CloudFieldEntity(100028,"exp_fkfs", "付款方式",120),
                              new CloudFieldEntity(100029,"exp_capacity", "体积",120),
                              new CloudFieldEntity(100030,"exp_comment", "物流备注",120),
                              new CloudFieldEntity(100031,"exp_crdate", "物流单建立日期",130),
                              new CloudFieldEntity(100032,"exp_cr_name", "物流单建立人",120),
                              new CloudFieldEntity(100032,"fhqrname", "物流出货确认人",120),
                              new CloudFieldEntity(100032,"fhqrdate", "物流出货确认时间",120),
                              new CloudFieldEntity(100032,"fhshqrname", "物流收货确认人",120),
                              new CloudFieldEntity(100032,"fhshqrdate", "物流收货确认时间",120)
                              });
            return define;
        }

        /// <summary>
        /// Uses the same entry shape as get_report_fields. The sales (retail_*) and stock (kc_*)
        /// quantity and amount columns carry SUM, while identifiers, names, style attributes and
        /// unit prices or costs do not.
        /// </summary>
        List<CloudFieldEntity> get_report_fields2()
        {
            List<CloudFieldEntity> define = new List<CloudFieldEntity>();
            define.AddRange(new CloudFieldEntity[] {
                              new CloudFieldEntity(100001,"xhao","序号",30),
                              new CloudFieldEntity(100003,"merchantid", "一级结算方编号",90),
                              new CloudFieldEntity(100004,"merchant_s_name", "一级结算方名称",90),
                              new CloudFieldEntity(100005,"depotid", "仓店编号",80),
                              new CloudFieldEntity(100006,"depot_s_name", "仓店名称",80),
                              new CloudFieldEntity(100007,"styleid", "款式编码",80),
                              new CloudFieldEntity(100008,"colorid", "颜色编码",80),
                              new CloudFieldEntity(100009,"colorname", "颜色名称",80),
                              new CloudFieldEntity(100010,"sizeid", "尺码编号",80),
                              new CloudFieldEntity(100011,"style_s_name", "款式名称",80),
                              new CloudFieldEntity(100012,"st_year", "款式年份",80),
                              new CloudFieldEntity(100013,"st_month", "款式季节",80),
                              new CloudFieldEntity(100014,"st_type", "款式种类",80),
                              new CloudFieldEntity(100015,"st_pitch", "款式定位",80),
                              new CloudFieldEntity(100016,"st_sex", "款式性别",80),
                              new CloudFieldEntity(100017,"st_xl", "款式小类",80),
                              new CloudFieldEntity(100018,"st_patern", "款式风格",80),
                              new CloudFieldEntity(100019,"st_selltype", "款式销售类型",80),
                              new CloudFieldEntity(100020,"st_xz", "款式科目",80),
                              new CloudFieldEntity(100021,"st_dl", "款式大类",80),
                              new CloudFieldEntity(100022,"supplier_s_name", "款式供应商",80),
                              new CloudFieldEntity(100023,"x_price", "款式现价",80),
                              new CloudFieldEntity(100024,"j_cost", "款式实际成本",80),
                              new CloudFieldEntity(100025,"h_cost", "款式计划成本",80),
                              new CloudFieldEntity(100026,"retail_nums", "销售数量",80,"","SUM"),
                              new CloudFieldEntity(100027,"retail_xpnums", "销售单据现价金额",80,"","SUM"),
                              new CloudFieldEntity(100028,"retail_spnums", "销售单据结算价金额",80,"","SUM"),
                              new CloudFieldEntity(100029,"retail_jcnums", "销售款式实际成本金额",80,"","SUM"),
                              new CloudFieldEntity(100030,"retail_hcnums", "销售款式计划成本金额",80,"","SUM"),
                              new CloudFieldEntity(100031,"kc_nums", "库存(含在途)数量",80,"","SUM"),
                              new CloudFieldEntity(100032,"kc_xpnums", "库存款式现价金额",80,"","SUM"),
                              new CloudFieldEntity(100033,"kc_jcnums", "库存款式实际成本金额",80,"","SUM"),
                              new CloudFieldEntity(100034,"kc_hcnums", "库存款式计划成本金额",80,"","SUM")
            });
            return define;
        }


        /// <summary>
        /// Offers one option only, so the dropdown cannot select anything other than the branch
        /// Query handles.
        /// </summary>
        public DbArray get_filter_dtype()
        {
            DbArray array = new DbArray();
            array.Add(new DbObject("value", "按单查询")); 
            return array;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity obj = new CloudDataEntity();
            // Uses a report connection from GetDbReport, which is disposed when the block ends,
            // before obj is returned.
            using (DbReport db = self.GetDbReport())
            {
                DASellTrackingReport da = new DASellTrackingReport();
                // The mode is read by filter name from the request; for any other value, obj is
                // returned with Data, MessageInfo and Value left unset.
                if (self.Get("filter_dtype").Value == "按单查询")
                {
                    // MessageInfo carries the column layout as JSON alongside the SQL in Data.
                    obj.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                    // Data is SQL text, not rows: select * from whatever source GetStyleInfo
                    // returns for the current parameters.
                    obj.Data = "select * from " + da.GetStyleInfo(db, self.Params);
                    // Value names xhao, the first column in the layout.
                    obj.Value = "xhao";
                }
                
            }
            return obj;
        }
    }
}
