/*
 * Builds a sales comparison report across three date periods and answers its data query. GetReport
 * returns the report's registration: its export and field permissions, three begin/end date pairs,
 * and a grouping choice whose options come from get_filter_dtype. Query reads that grouping choice
 * and picks one of three column layouts, which are all built from a shared base list plus an
 * optional cost block. It pairs that layout with the matching DASalesCycleComparison source. The
 * grouping strings must be identical in get_filter_dtype, the GetReport default and the
 * comparisons in Query, or no branch is taken.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RENVAREX.ExtReport.BusinessLogic
{
    using Cloud.Public;
    using Cloud.Public.Entity;

    using RENVAREX.ExtReport.DataAccess;

    /// <summary>
    /// Holds the report's registration, its three column layouts and its query entry point; it
    /// relies on BaseBusiness for the self context that supplies the request parameters and the
    /// report database.
    /// </summary>
    public class BLSalesCycleComparison : BaseBusiness
    {
        /// <summary>
        /// Binds GetReport to the API name given in the attribute, so callers fetch the report
        /// definition through that name rather than by calling the method directly.
        /// </summary>
        [Cloud.Public.ApiAttr("report.fixedtype.SalesCycleComparison.get", "销售周期对比分析报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity cde = new CloudDataEntity();

            //注册
            DefineReportRegister reg = new DefineReportRegister();
            // Marks the report as a fixed-type report, so its columns come from the code in this
            // class.
            reg.report_type = EnumDefineReport.FixedType;
            // Grants the Export and Field permissions to the report, in that order.
            reg.AddPower(EnumDefinePower.Export);
            reg.AddPower(EnumDefinePower.Field);

            // Registers seven required filters: three period begin/end pairs and the grouping
            // choice. The "onefilter" pair is the period before last (上上期), "filter" is the
            // previous period (上期) and "twofilter" is the current period (本期). Each begin date
            // defaults to the first of the current month as a "yyyy-MM-01" string, so in mid-March
            // 2024 it would be "2024-03-01". Each end date defaults to the current DateTime
            // object, passed unformatted. The grouping default "按店查询" is one of the values
            // returned by get_filter_dtype.
            reg.AddFilter(
                // 上上期
                new DefineReportParam(EnumDefineParam.String, "onefilter_begdate", "上上期开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"), null, true),
                new DefineReportParam(EnumDefineParam.String, "onefilter_enddate", "上上期结束日期", "查询条件", DateTime.Now, null, true),
                // 上期
                new DefineReportParam(EnumDefineParam.String, "filter_begdate", "上期开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"), null, true),
                new DefineReportParam(EnumDefineParam.String, "filter_enddate", "上期结束日期", "查询条件", DateTime.Now, null, true),
                // 本期
                new DefineReportParam(EnumDefineParam.String, "twofilter_begdate", "本期开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"), null, true),
                new DefineReportParam(EnumDefineParam.String, "twofilter_enddate", "本期结束日期", "查询条件", DateTime.Now, null, true),
                new DefineReportParam(EnumDefineParam.StringList, "filter_dtype", "汇总方式", "查询条件", "按店查询", get_filter_dtype(), true)
                );

            // Names the data method by string; "Query" matches the public Query method further
            // down in this class.
            reg.report_query = "Query";
            // The serialized registration travels back in Data and not in MessageInfo, which Query
            // uses for the column list instead.
            cde.Data = JsonHelper.ModelToJson(reg);

            return cde;
        }
        #region 按分公司+店汇总
        /// <summary>
        /// Column layout for the "按分公司+店查询" choice, which groups by settlement party and then by
        /// store. It has three leading columns (xhao, merchantname, deptname) followed by six
        /// metric groups of five columns each, with ids 100001 to 100033. In every group the prefix
        /// "sone" marks the period before last, "one" the previous period and "two" the current
        /// period. The suffix "cy" is the difference from the previous period, and an "s…cy" key is
        /// the difference from the period before last.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields(DbObject obj_power)
        {
            // Read from the user's menu power object; only byviewcost changes the output, by
            // appending the cost and margin columns.
            bool byviewcost = obj_power.GetBoolean("byviewcost");
            bool byviewprice = obj_power.GetBoolean("byviewprice");

            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();

            #region 承载数据
            // The text before "|" in each caption is shared by the five columns of one metric:
            // quantity, amount, order count, average ticket, attach rate and average discount.
            fields.AddRange(new CloudFieldEntity[] {
                new CloudFieldEntity(100001, "xhao", "序号", 30),
                new CloudFieldEntity(100002, "merchantname", "结算方名称", 150),
                new CloudFieldEntity(100003, "deptname", "店铺名称", 150),
                // --销售数量
                new CloudFieldEntity(100004, "sonenums", "销售数量|上上期", 90),
                new CloudFieldEntity(100005, "onenums", "销售数量|上期", 90),
                new CloudFieldEntity(100006, "twonums", "销售数量|本期", 90),
                new CloudFieldEntity(100007, "numscy", "销售数量|上期差异", 90),
                new CloudFieldEntity(100008, "snumscy", "销售数量|上上期差异", 100),
                // -- 销售金额
                new CloudFieldEntity(100009, "sonessums", "销售金额|上上期", 100),
                new CloudFieldEntity(100010, "onessums", "销售金额|上期", 100),
                new CloudFieldEntity(100011, "twossums", "销售金额|本期", 100),
                new CloudFieldEntity(100012, "sumscy", "销售金额|上期差异", 100),
                new CloudFieldEntity(100013, "ssumscy", "销售金额|上上期差异", 100),
                // --销售单数
                new CloudFieldEntity(100014, "sonecodenums", "销售单数|上上期", 90),
                new CloudFieldEntity(100015, "onecodenums", "销售单数|上期", 90),
                new CloudFieldEntity(100016, "twocodenums", "销售单数|本期", 90),
                new CloudFieldEntity(100017, "codenumscy", "销售单数|上期差异", 90),
                new CloudFieldEntity(100018, "scodenumscy", "销售单数|上上期差异", 100),
                //——客单价
                new CloudFieldEntity(100019, "sonekdj", "客单价|上上期", 100),
                new CloudFieldEntity(100020, "onekdj", "客单价|上期", 100),
                new CloudFieldEntity(100021, "twokdj", "客单价|本期", 100),
                new CloudFieldEntity(100022, "kdjcy", "客单价|上期差异", 100),
                new CloudFieldEntity(100023, "skdjcy", "客单价|上上期差异", 100),
                // --连带率
                new CloudFieldEntity(100024, "soneldlv", "连带率|上上期", 80),
                new CloudFieldEntity(100025, "oneldlv", "连带率|上期", 80),
                new CloudFieldEntity(100026, "twoldlv", "连带率|本期", 80),
                new CloudFieldEntity(100027, "ldlvcy", "连带率|上期差异", 80),
                new CloudFieldEntity(100028, "sldlvcy", "连带率|上上期差异", 100),
                // --平均折扣
                new CloudFieldEntity(100029, "sonedis", "平均折扣|上上期", 80),
                new CloudFieldEntity(100030, "onedis", "平均折扣|上期", 80),
                new CloudFieldEntity(100031, "twodis", "平均折扣|本期", 80),
                new CloudFieldEntity(100032, "discy", "平均折扣|上期差异", 80),
                new CloudFieldEntity(100033, "sdiscy", "平均折扣|上上期差异", 100),
            });

            #endregion
            // Cost-based gross profit amounts and rates are appended only when the user may view
            // cost. Without that permission the list stops after the discount group, at 33
            // columns.
            if (byviewcost)
            {
                // Adds four groups of five columns with ids 100034 to 100053, keyed by style cost
                // and by document cost. The same ids and keys appear in all three layouts.
                fields.AddRange(new[] {
                // 款式成本毛利额
                new CloudFieldEntity(100034,"sonestyprofit", "款式成本毛利额|上上期",80),
                new CloudFieldEntity(100035,"onestyprofit","款式成本毛利额|上期",80),
                new CloudFieldEntity(100036,"twostyprofit", "款式成本毛利额|本期",80),
                new CloudFieldEntity(100037,"styprofitcy", "款式成本毛利额|上期差异",80),
                new CloudFieldEntity(100038,"sstyprofitcy", "款式成本毛利额|上上期差异",100),
                // -- 单据成本毛利额
                new CloudFieldEntity(100039, "sonebillprofit", "单据成本毛利额|上上期",80),
                new CloudFieldEntity(100040,"onebillprofit", "单据成本毛利额|上期",80),
                new CloudFieldEntity(100041,"twobillprofit", "单据成本毛利额|本期",80),
                new CloudFieldEntity(100042,"billprofitcy", "单据成本毛利额|上期差异",80),
                new CloudFieldEntity(100043,"sbillprofitcy", "单据成本毛利额|上上期差异",100),
                //  款式成本毛利率
                new CloudFieldEntity(100044, "sonestyprofit_rate", "款式成本毛利率|上上期", 80),
                new CloudFieldEntity(100045, "onestyprofit_rate","款式成本毛利率|上期",80),
                new CloudFieldEntity(100046,"twostyprofit_rate", "款式成本毛利率|本期",80),
                new CloudFieldEntity(100047,"styprofitcy_rate", "款式成本毛利率|上期差异",80),
                new CloudFieldEntity(100048,"sstyprofitcy_rate", "款式成本毛利率|上上期差异",100),
                // 单据成本毛利率
                new CloudFieldEntity(100049, "sonebillprofit_rate", "单据成本毛利率|上上期",80),
                new CloudFieldEntity(100050,"onebillprofit_rate", "单据成本毛利率|上期",80),
                new CloudFieldEntity(100051,"twobillprofit_rate", "单据成本毛利率|本期",80),
                new CloudFieldEntity(100052,"billprofitcy_rate", "单据成本毛利率|上期差异",80),
                new CloudFieldEntity(100053,"sbillprofitcy_rate", "单据成本毛利率|上上期差异",100),
                });
            }
            // The caller serializes this list into MessageInfo, so the order of items here is the
            // column order of the report.
            return fields;
        }

        #endregion
        #region 按分公司汇总
        /// <summary>
        /// Column layout for the "按分公司查询" choice, which groups by settlement party. It has a single
        /// name column, s_name, captioned as settlement party, so the ids run from 100001 to
        /// 100032. The cost block still starts at 100034, which leaves 100033 unused in this
        /// layout.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields2(DbObject obj_power)
        {
            bool byviewcost = obj_power.GetBoolean("byviewcost");
            bool byviewprice = obj_power.GetBoolean("byviewprice");

            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();

            #region 承载数据
            // Uses the same metric keys and captions as get_report_fields. Only the leading name
            // columns and the ids differ, because this layout has one name column where the other
            // has two.
            fields.AddRange(new CloudFieldEntity[] {
                new CloudFieldEntity(100001, "xhao", "序号", 30),
                new CloudFieldEntity(100002, "s_name", "结算方名称", 150),
                // --销售数量
                new CloudFieldEntity(100003, "sonenums", "销售数量|上上期", 90),
                new CloudFieldEntity(100004, "onenums", "销售数量|上期", 90),
                new CloudFieldEntity(100005, "twonums", "销售数量|本期", 90),
                new CloudFieldEntity(100006, "numscy", "销售数量|上期差异", 90),
                new CloudFieldEntity(100007, "snumscy", "销售数量|上上期差异", 100),
                // -- 销售金额
                new CloudFieldEntity(100008, "sonessums", "销售金额|上上期", 100),
                new CloudFieldEntity(100009, "onessums", "销售金额|上期", 100),
                new CloudFieldEntity(100010, "twossums", "销售金额|本期", 100),
                new CloudFieldEntity(100011, "sumscy", "销售金额|上期差异", 100),
                new CloudFieldEntity(100012, "ssumscy", "销售金额|上上期差异", 100),
                // --销售单数
                new CloudFieldEntity(100013, "sonecodenums", "销售单数|上上期", 90),
                new CloudFieldEntity(100014, "onecodenums", "销售单数|上期", 90),
                new CloudFieldEntity(100015, "twocodenums", "销售单数|本期", 90),
                new CloudFieldEntity(100016, "codenumscy", "销售单数|上期差异", 90),
                new CloudFieldEntity(100017, "scodenumscy", "销售单数|上上期差异", 100),
                //——客单价
                new CloudFieldEntity(100018, "sonekdj", "客单价|上上期", 100),
                new CloudFieldEntity(100019, "onekdj", "客单价|上期", 100),
                new CloudFieldEntity(100020, "twokdj", "客单价|本期", 100),
                new CloudFieldEntity(100021, "kdjcy", "客单价|上期差异", 100),
                new CloudFieldEntity(100022, "skdjcy", "客单价|上上期差异", 100),
                // --连带率
                new CloudFieldEntity(100023, "soneldlv", "连带率|上上期", 80),
                new CloudFieldEntity(100024, "oneldlv", "连带率|上期", 80),
                new CloudFieldEntity(100025, "twoldlv", "连带率|本期", 80),
                new CloudFieldEntity(100026, "ldlvcy", "连带率|上期差异", 80),
                new CloudFieldEntity(100027, "sldlvcy", "连带率|上上期差异", 100),
                // --平均折扣
                new CloudFieldEntity(100028, "sonedis", "平均折扣|上上期", 80),
                new CloudFieldEntity(100029, "onedis", "平均折扣|上期", 80),
                new CloudFieldEntity(100030, "twodis", "平均折扣|本期", 80),
                new CloudFieldEntity(100031, "discy", "平均折扣|上期差异", 80),
                new CloudFieldEntity(100032, "sdiscy", "平均折扣|上上期差异", 100),
            });

            #endregion
            // This check gates the same cost block as in get_report_fields, which adds 20 columns
            // when byviewcost is true.
            if (byviewcost)
            {
                fields.AddRange(new[] {
                // 款式成本毛利额
                new CloudFieldEntity(100034,"sonestyprofit", "款式成本毛利额|上上期",80),
                new CloudFieldEntity(100035,"onestyprofit","款式成本毛利额|上期",80),
                new CloudFieldEntity(100036,"twostyprofit", "款式成本毛利额|本期",80),
                new CloudFieldEntity(100037,"styprofitcy", "款式成本毛利额|上期差异",80),
                new CloudFieldEntity(100038,"sstyprofitcy", "款式成本毛利额|上上期差异",100),
                // -- 单据成本毛利额
                new CloudFieldEntity(100039, "sonebillprofit", "单据成本毛利额|上上期",80),
                new CloudFieldEntity(100040,"onebillprofit", "单据成本毛利额|上期",80),
                new CloudFieldEntity(100041,"twobillprofit", "单据成本毛利额|本期",80),
                new CloudFieldEntity(100042,"billprofitcy", "单据成本毛利额|上期差异",80),
                new CloudFieldEntity(100043,"sbillprofitcy", "单据成本毛利额|上上期差异",100),
                //  款式成本毛利率
                new CloudFieldEntity(100044, "sonestyprofit_rate", "款式成本毛利率|上上期", 80),
                new CloudFieldEntity(100045, "onestyprofit_rate","款式成本毛利率|上期",80),
                new CloudFieldEntity(100046,"twostyprofit_rate", "款式成本毛利率|本期",80),
                new CloudFieldEntity(100047,"styprofitcy_rate", "款式成本毛利率|上期差异",80),
                new CloudFieldEntity(100048,"sstyprofitcy_rate", "款式成本毛利率|上上期差异",100),
                // 单据成本毛利率
                new CloudFieldEntity(100049, "sonebillprofit_rate", "单据成本毛利率|上上期",80),
                new CloudFieldEntity(100050,"onebillprofit_rate", "单据成本毛利率|上期",80),
                new CloudFieldEntity(100051,"twobillprofit_rate", "单据成本毛利率|本期",80),
                new CloudFieldEntity(100052,"billprofitcy_rate", "单据成本毛利率|上期差异",80),
                new CloudFieldEntity(100053,"sbillprofitcy_rate", "单据成本毛利率|上上期差异",100),
                });
            }

            return fields;
        }
        #endregion

        #region 按店汇总
        /// <summary>
        /// Column layout for the "按店查询" choice, which groups by store. It matches
        /// get_report_fields2 except that s_name is captioned as the store name, so both
        /// single-group layouts read their name column from the same key.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields3(DbObject obj_power)
        {
            bool byviewcost = obj_power.GetBoolean("byviewcost");
            bool byviewprice = obj_power.GetBoolean("byviewprice");

            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();

            #region 承载数据
            // Ids 100001 to 100032 mirror get_report_fields2 one for one.
            fields.AddRange(new CloudFieldEntity[] {
                new CloudFieldEntity(100001, "xhao", "序号", 30),
                new CloudFieldEntity(100002, "s_name", "店铺名称", 150),
                // --销售数量
                new CloudFieldEntity(100003, "sonenums", "销售数量|上上期", 90),
                new CloudFieldEntity(100004, "onenums", "销售数量|上期", 90),
                new CloudFieldEntity(100005, "twonums", "销售数量|本期", 90),
                new CloudFieldEntity(100006, "numscy", "销售数量|上期差异", 90),
                new CloudFieldEntity(100007, "snumscy", "销售数量|上上期差异", 100),
                // -- 销售金额
                new CloudFieldEntity(100008, "sonessums", "销售金额|上上期", 100),
                new CloudFieldEntity(100009, "onessums", "销售金额|上期", 100),
                new CloudFieldEntity(100010, "twossums", "销售金额|本期", 100),
                new CloudFieldEntity(100011, "sumscy", "销售金额|上期差异", 100),
                new CloudFieldEntity(100012, "ssumscy", "销售金额|上上期差异", 100),
                // --销售单数
                new CloudFieldEntity(100013, "sonecodenums", "销售单数|上上期", 90),
                new CloudFieldEntity(100014, "onecodenums", "销售单数|上期", 90),
                new CloudFieldEntity(100015, "twocodenums", "销售单数|本期", 90),
                new CloudFieldEntity(100016, "codenumscy", "销售单数|上期差异", 90),
                new CloudFieldEntity(100017, "scodenumscy", "销售单数|上上期差异", 100),
                //——客单价
                new CloudFieldEntity(100018, "sonekdj", "客单价|上上期", 100),
                new CloudFieldEntity(100019, "onekdj", "客单价|上期", 100),
                new CloudFieldEntity(100020, "twokdj", "客单价|本期", 100),
                new CloudFieldEntity(100021, "kdjcy", "客单价|上期差异", 100),
                new CloudFieldEntity(100022, "skdjcy", "客单价|上上期差异", 100),
                // --连带率
                new CloudFieldEntity(100023, "soneldlv", "连带率|上上期", 80),
                new CloudFieldEntity(100024, "oneldlv", "连带率|上期", 80),
                new CloudFieldEntity(100025, "twoldlv", "连带率|本期", 80),
                new CloudFieldEntity(100026, "ldlvcy", "连带率|上期差异", 80),
                new CloudFieldEntity(100027, "sldlvcy", "连带率|上上期差异", 100),
                // --平均折扣
                new CloudFieldEntity(100028, "sonedis", "平均折扣|上上期", 80),
                new CloudFieldEntity(100029, "onedis", "平均折扣|上期", 80),
                new CloudFieldEntity(100030, "twodis", "平均折扣|本期", 80),
                new CloudFieldEntity(100031, "discy", "平均折扣|上期差异", 80),
                new CloudFieldEntity(100032, "sdiscy", "平均折扣|上上期差异", 100),
            });

            #endregion
            // This check gates the same cost block, again keeping ids 100034 to 100053.
            if (byviewcost)
            {
                fields.AddRange(new[] {
                // 款式成本毛利额
                new CloudFieldEntity(100034,"sonestyprofit", "款式成本毛利额|上上期",80),
                new CloudFieldEntity(100035,"onestyprofit","款式成本毛利额|上期",80),
                new CloudFieldEntity(100036,"twostyprofit", "款式成本毛利额|本期",80),
                new CloudFieldEntity(100037,"styprofitcy", "款式成本毛利额|上期差异",80),
                new CloudFieldEntity(100038,"sstyprofitcy", "款式成本毛利额|上上期差异",100),
                // -- 单据成本毛利额
                new CloudFieldEntity(100039, "sonebillprofit", "单据成本毛利额|上上期",80),
                new CloudFieldEntity(100040,"onebillprofit", "单据成本毛利额|上期",80),
                new CloudFieldEntity(100041,"twobillprofit", "单据成本毛利额|本期",80),
                new CloudFieldEntity(100042,"billprofitcy", "单据成本毛利额|上期差异",80),
                new CloudFieldEntity(100043,"sbillprofitcy", "单据成本毛利额|上上期差异",100),
                //  款式成本毛利率
                new CloudFieldEntity(100044, "sonestyprofit_rate", "款式成本毛利率|上上期", 80),
                new CloudFieldEntity(100045, "onestyprofit_rate","款式成本毛利率|上期",80),
                new CloudFieldEntity(100046,"twostyprofit_rate", "款式成本毛利率|本期",80),
                new CloudFieldEntity(100047,"styprofitcy_rate", "款式成本毛利率|上期差异",80),
                new CloudFieldEntity(100048,"sstyprofitcy_rate", "款式成本毛利率|上上期差异",100),
                // 单据成本毛利率
                new CloudFieldEntity(100049, "sonebillprofit_rate", "单据成本毛利率|上上期",80),
                new CloudFieldEntity(100050,"onebillprofit_rate", "单据成本毛利率|上期",80),
                new CloudFieldEntity(100051,"twobillprofit_rate", "单据成本毛利率|本期",80),
                new CloudFieldEntity(100052,"billprofitcy_rate", "单据成本毛利率|上期差异",80),
                new CloudFieldEntity(100053,"sbillprofitcy_rate", "单据成本毛利率|上上期差异",100),
                });
            }

            return fields;
        }
        #endregion



        /// <summary>
        /// Supplies the option list for the filter_dtype filter in GetReport. Query compares the
        /// chosen value against these exact strings.
        /// </summary>
        public DbArray get_filter_dtype()
        {
            DbArray arr = new DbArray();

            // Each option is an object with a single "value" entry; the three entries are store,
            // settlement party, and settlement party plus store.
            arr.Add(new DbObject("value", "按店查询"));
            arr.Add(new DbObject("value", "按分公司查询"));
            arr.Add(new DbObject("value", "按分公司+店查询"));
            return arr;
        }

        /// <summary>
        /// Builds the report data for the grouping chosen in filter_dtype. MessageInfo receives the
        /// serialized column list and Data receives a SQL text that selects every column from the
        /// source returned by the data-access class. If the value matches none of the three
        /// strings, both stay unset and only Value is filled.
        /// </summary>
        public CloudDataEntity Query()
        {
            CloudDataEntity cde = new CloudDataEntity();


            // The report database handle is passed to the data-access call and is disposed when
            // the block ends, after the SQL text has been built.
            using (DbReport rpt = this.self.GetDbReport())
            {
                // The user's menu permissions arrive as a JSON string under "user_menu_power".
                // Once parsed, they decide whether the cost columns are added.
                var obj_power = JsonHelper.JsonToDbObject(this.self.Get("user_menu_power").Value);
                // One data-access instance serves whichever of the three branches runs.
                DASalesCycleComparison da = new DASalesCycleComparison();

                #region 按店查询
                // The three checks are separate ifs, not else-ifs. The values cannot match more
                // than one string, so at most one branch assigns MessageInfo and Data.
                if (this.self.Get("filter_dtype").Value == "按店查询")
                {
                    cde.MessageInfo = JsonHelper.ModelToJson(get_report_fields3(obj_power));
                    // The data-access result is appended directly after "select * from ", so it
                    // must be something that can follow FROM, such as a table name or a subquery.
                    // The store grouping pairs get_report_fields3 with GetStyleInfo3.
                    cde.Data = "select * from " + da.GetStyleInfo3(rpt, this.self.Params);
                }
                #endregion
                #region 按分公司查询
                // The settlement-party grouping pairs get_report_fields2 with GetStyleInfo2, so
                // the source has to supply the s_name key and the metric keys that layout
                // declares.
                if (this.self.Get("filter_dtype").Value == "按分公司查询")
                {
                    cde.MessageInfo = JsonHelper.ModelToJson(get_report_fields2(obj_power));
                    cde.Data = "select * from " + da.GetStyleInfo2(rpt, this.self.Params);
                }
                #endregion
                #region 按分公司+店查询
                // The combined grouping uses the unnumbered get_report_fields and GetStyleInfo,
                // whose source has to supply merchantname and deptname instead of s_name.
                if (this.self.Get("filter_dtype").Value == "按分公司+店查询") {
                    cde.MessageInfo = JsonHelper.ModelToJson(get_report_fields(obj_power));
                    cde.Data = "select * from " + da.GetStyleInfo(rpt, this.self.Params);
                }

                #endregion


                // Set to "xhao" whatever the grouping, and that key is the first column in all
                // three layouts.
                cde.Value = "xhao";
            }
            // The result is returned after the using block has closed the report handle.
            return cde;
        }
    }
}
