/*
 * Runs the sales and stock summary report in two calls. GetReport returns a registration object
 * that declares the report as fixed and grants two powers. It also declares three filters and
 * names Query as the method to call for data. Query reads the posted filter_dtype and, when it
 * equals the single option that get_filter_dtype offers, returns a column list, a SQL statement
 * text and the sequence column name. get_report_fields supplies Query's columns, while
 * get_report_fields2 builds a longer field list.
 */
namespace RENVAREX.ExtReport.BusinessLogic
{
    #region using namespace
    using System;
    using System.Collections.Generic;
    using Cloud.Public;
    using Cloud.Public.Entity;
    using RENVAREX.ExtReport.DataAccess;

    #endregion

    /// <summary>
    /// 销售库存汇总分析报表
    /// </summary>
    public class BLSaleStockhzReport : BaseBusiness
    {
        #region 报表动态注册
        /// <summary>
        /// 获取报表数据
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.fixedtype.SaleStockhzReport.get","查询销售库存汇总分析报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity result = new CloudDataEntity();

            //动态注册固定报表
            DefineReportRegister drr = new DefineReportRegister();
            // The registration is marked Fixed and given the User and Register powers before the
            // filters are added.
            drr.report_type = EnumDefineReport.Fixed;
            drr.AddPower(EnumDefinePower.User);
            drr.AddPower(EnumDefinePower.Register);

            //查询条件
            drr.AddFilter(new DefineReportParam[] {
                new DefineReportParam(EnumDefineParam.Date, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"),null,true),
                new DefineReportParam(EnumDefineParam.Date, "filter_enddate", "结束日期", "查询条件", DateTime.Now, null, true),
                new DefineReportParam(EnumDefineParam.CheckBox, "filter_dtype", "汇总方式", "查询条件", "按店查询原价实销折扣",get_filter_dtype(), true)
            });

            //支持虚拟报表，对报表自定义值
            drr.report_query = "Query";
            // The whole registration is serialized into Data. This includes report_query, which
            // names Query. It also includes the filter defaults: the begin date is the string
            // "yyyy-MM-01", which gives day 01 of whatever month the call runs in, and the end
            // date is the current DateTime.
            result.Data = JsonHelper.ModelToJson<DefineReportRegister>(drr);

            return result;
        }
        #endregion

        /// <summary>
        /// Twelve columns with ids 100001 to 100012, in display order. Query sends this list as the
        /// column layout for the summary-by-store mode.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();
            list.AddRange(new CloudFieldEntity[] { 
                new CloudFieldEntity(100001,"xhao","序号",30),
                new CloudFieldEntity(100002,"merchantid","结算方编号",120),
                new CloudFieldEntity(100003,"merchants_name","结算方名称",180),
                new CloudFieldEntity(100004,"depotid","仓店编号",120),
                new CloudFieldEntity(100005,"deptname","仓店名称",180),
                new CloudFieldEntity(100006,"st_year","款式年份",100),
                new CloudFieldEntity(100007,"st_month","款式季节",100),
                new CloudFieldEntity(100008,"retailnums","销售数量",120),
                new CloudFieldEntity(100009,"stylejsnums","款式原价金额",100),
                new CloudFieldEntity(100010,"discont","折扣",120),
                new CloudFieldEntity(100011,"fcsnums","实销金额",100),
                new CloudFieldEntity(100012,"knums","库存数量",80)
            });
            return list;
        }

        /// <summary>
        /// Thirty-three columns. The ids run from 100001 and then jump to 100003, so 100002 is
        /// absent. The nine retail_* and kc_* quantity and amount columns pass an empty string and
        /// "SUM" as extra arguments, unlike the rest.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields2()
        {
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();
            list.AddRange(new CloudFieldEntity[] { 
               new CloudFieldEntity(100001,"xhao","序号",30),
               new CloudFieldEntity(100003,"merchantid","一级结算方编号",90),
               new CloudFieldEntity(100004,"merchant_s_name","一级结算方名称",90),
               new CloudFieldEntity(100005,"depotid","仓店编号",80),
               new CloudFieldEntity(100006,"depot_s_name","仓店名称",80),
               new CloudFieldEntity(100007,"styleid","款式编码",80),
               new CloudFieldEntity(100008,"colorid","颜色编码",80),
               new CloudFieldEntity(100009,"colorname","颜色名称",80),
               new CloudFieldEntity(100010,"sizeid","尺码编号",80),
               new CloudFieldEntity(100011,"style_s_name","款式名称",80),
               new CloudFieldEntity(100012,"st_year","款式年份",80),
               new CloudFieldEntity(100013,"st_month","款式季节",80),
               new CloudFieldEntity(100014,"st_type","款式种类",80),
               new CloudFieldEntity(100015,"st_pitch","款式定位",80),
               new CloudFieldEntity(100016,"st_sex","款式性别",80),
               new CloudFieldEntity(100017,"st_xl","款式小类",80),
               new CloudFieldEntity(100018,"st_patern","款式风格",80),
               new CloudFieldEntity(100019,"st_selltype","款式销售类型",80),
               new CloudFieldEntity(100020,"st_xz","款式科目",80),
               new CloudFieldEntity(100021,"st_dl","款式大类",80),
               new CloudFieldEntity(100022,"supplier_s_name","款式供应商",80),
               new CloudFieldEntity(100023,"x_price","款式现价",80),
               new CloudFieldEntity(100024,"j_cost","款式实际成本",80),
               new CloudFieldEntity(100025,"h_cost","款式计划成本",80),
               new CloudFieldEntity(100026,"retail_nums","销售数量",80,"","SUM"),
               new CloudFieldEntity(100027,"retail_xpnums","销售单据现价金额",80,"","SUM"),
               new CloudFieldEntity(100028,"retail_spnums","销售单据结算价金额",80,"","SUM"),
               new CloudFieldEntity(100029,"retail_jcnums","销售款式实际成本金额",80,"","SUM"),
               new CloudFieldEntity(100030,"retail_hcnums","销售款式计划成本金额",80,"","SUM"),
               new CloudFieldEntity(100031,"kc_nums","库存(含在途)数量",80,"","SUM"),
               new CloudFieldEntity(100032,"kc_xpnums","库存款式现价金额",80,"","SUM"),
               new CloudFieldEntity(100033,"kc_jcnums","库存款式实际成本金额",80,"","SUM"),
               new CloudFieldEntity(100034,"kc_hcnums","库存款式计划成本金额",80,"","SUM")
            });
            return list;
        }


        /// <summary>
        /// Offers exactly one checkbox option. Its text must stay identical to the filter default
        /// in GetReport and to the string Query compares against. If one is changed without the
        /// others, Query returns an empty result.
        /// </summary>
        public DbArray get_filter_dtype()
        {
            DbArray arr = new DbArray();

            arr.Add(new DbObject("value", "按店查询原价实销折扣"));

            return arr;
        }

        /// <summary>
        /// 报表查询
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity Query()
        {
            // The result is created outside the using block, so it is still returned after the
            // connection is disposed. If the filter does not match, Data, MessageInfo and Value
            // stay unset.
            CloudDataEntity result = new CloudDataEntity();
            using (DbReport db = self.GetDbReport())
            {
                DASaleStockhzReport da = new DASaleStockhzReport();
                // Only the exact option text selects this branch. Any other posted value skips it.
                if (self.Get("filter_dtype").Value == "按店查询原价实销折扣")
                {
                    result.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(get_report_fields());
                    // Data holds SQL text rather than rows: "select * from " joined with whatever
                    // GetStyleInfo returns. For example, a return of "t1" gives "select * from
                    // t1".
                    result.Data = "select * from " + da.GetStyleInfo(db, self.Params);
                    // Value names xhao, the sequence column that heads get_report_fields.
                    result.Value = "xhao";
                }
            }
            return result;
        }
    }
}
