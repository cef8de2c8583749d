/*
 * Defines the filters, column layouts and query entry points of a six-level drill-down report on a
 * depot's sales staff and the goods they sell, built on BaseBusiness. GetReportParams reads the
 * depot's stored plan period, registers the filters and six single-grid reports, and serializes
 * them to JSON. Each QueryN then either submits a new computation task through check, or returns a
 * SELECT over the source that DATopicReport.QueryReport1052124 builds for level N. The field lists
 * from get_report_fields serve both registration and every query response, so both sides see the
 * same columns for a level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;

using Cloud.Public;
using Cloud.Public.Entity;

using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// Report class exposed through ApiAttr. Every public method works against the current depot
    /// given by self.Depot_Id and opens its own database handle inside a using block, so no
    /// connection is held between calls.
    /// </summary>
    [ApiAttr("主题报表-店铺导购明星商品分析")]
    public class BLTopicDepotEmpRankGoodsAnalyze:BaseBusiness
    {
        /// <summary>
        /// Returns the report definition: Data holds the JSON of the whole register and Tag copies
        /// reg.Tag. No filter values are read here; only the stored plan decides the two date
        /// defaults.
        /// </summary>
        [ApiAttr("report.topic.empgoods.analyze", "主题报表-店铺导购明星商品分析")]
        public CloudDataEntity GetReportParams()
        {
            CloudDataEntity rt = new CloudDataEntity();
            string beg_date = "";
            string end_date = "";
            DATopicReport dy = new DATopicReport();
            // The handle is disposed before the filters are built; only the two date strings leave
            // the block.
            using (DbReportStock rsdb = self.GetDbReportStock())
            {
                // The plan is looked up for the current depot under the same key that check passes
                // to insertDepotPlan when a task is submitted.
                DbArray plan = dy.getDepotPlan(rsdb, self.Depot_Id, "1052124");
                // Only the first plan row is used. With no plan (null or empty), both dates stay
                // empty strings, so the two date filters open with no default.
                if (plan != null && plan.Count > 0)
                {
                    beg_date = plan[0].GetDateTime("start_date").ToString("yyyy-MM-dd");
                    end_date = plan[0].GetDateTime("end_date").ToString("yyyy-MM-dd");
                }
            }

            DefineReportGroupRegister reg = new DefineReportGroupRegister();
            // The popup defaults equal one of the option values supplied beside them: 按结算价 is the
            // first entry of get_filter_pricetype and 销售数量 the first of get_filter_ranktype. Both
            // next-task dates default to today in yyyy-MM-dd, which check later widens to a
            // whole-day range. filter_next starts as false, so opening the report does not submit
            // a task by itself.
            reg.AddFilter(new DefineReportParam(EnumDefineParam.Date, "filter_begdate1", "上次开始日期", "默认", beg_date, null, true),
            new DefineReportParam(EnumDefineParam.Date, "filter_enddate2", "上次结束日期", "默认", end_date, null, true),
            new DefineReportParam(EnumDefineParam.Popup, "filter_pricetype", "金额类型", "默认", "按结算价", get_filter_pricetype(), true),
            new DefineReportParam(EnumDefineParam.Popup, "filter_ranktype", "排名方式", "默认", "销售数量", get_filter_ranktype(), true),
            new DefineReportParam(EnumDefineParam.Date, "filter_1", "", "", "", null, true),
            new DefineReportParam(EnumDefineParam.Normal, "filter_nextbegdate", "下次任务开始日期", "默认", DateTime.Now.ToString("yyyy-MM-dd"), null, true),
        new DefineReportParam(EnumDefineParam.Normal, "filter_nextenddate", "下次任务结束日期", "默认", DateTime.Now.ToString("yyyy-MM-dd"), null, true),
            new DefineReportParam(EnumDefineParam.YesNo, "filter_next", "提交任务", "", false, null, true));
            // Each of the six registers pairs a level number with three things that must agree:
            // the field list from get_report_fields for that level, the query name and the
            // caption. The same pattern repeats for levels two to six.
            DefineReportRegister reg1 = new DefineReportRegister();
            reg1.report_type = EnumDefineReport.SingleGrid;
            reg1.AddFields(get_report_fields("1"));
            // This string matches the method name Query1 below, so rename both together.
            reg1.report_query = "Query1";
            reg1.report_caption = "第一层";
            reg.AddReport(reg1);

            DefineReportRegister reg2 = new DefineReportRegister();
            reg2.report_type = EnumDefineReport.SingleGrid;
            reg2.AddFields(get_report_fields("2"));
            reg2.report_query = "Query2";
            reg2.report_caption = "第二层";
            reg.AddReport(reg2);

            DefineReportRegister reg3 = new DefineReportRegister();
            reg3.report_type = EnumDefineReport.SingleGrid;
            reg3.AddFields(get_report_fields("3"));
            reg3.report_query = "Query3";
            reg3.report_caption = "第三层";
            reg.AddReport(reg3);

            DefineReportRegister reg4 = new DefineReportRegister();
            reg4.report_type = EnumDefineReport.SingleGrid;
            reg4.AddFields(get_report_fields("4"));
            reg4.report_query = "Query4";
            reg4.report_caption = "第四层";
            reg.AddReport(reg4);

            DefineReportRegister reg5 = new DefineReportRegister();
            reg5.report_type = EnumDefineReport.SingleGrid;
            reg5.AddFields(get_report_fields("5"));
            reg5.report_query = "Query5";
            reg5.report_caption = "第五层";
            reg.AddReport(reg5);

            DefineReportRegister reg6 = new DefineReportRegister();
            reg6.report_type = EnumDefineReport.SingleGrid;
            reg6.AddFields(get_report_fields("6"));
            reg6.report_query = "Query6";
            reg6.report_caption = "第六层";
            reg.AddReport(reg6);

            // The whole register, with its filters and six reports, is serialized to JSON for the
            // caller.
            rt.Data = JsonHelper.ModelToJson(reg);
            rt.Tag = reg.Tag;

            return rt;
        }

        /// <summary>
        /// Level-one query. The order of steps matters: check runs first, and when it has submitted
        /// a task (Tag 10) the method returns at once, so no SQL is built and MessageInfo keeps the
        /// submission notice. Otherwise MessageInfo is overwritten with the level-one field list as
        /// JSON, and Data receives SQL text rather than rows.
        /// </summary>
        public CloudDataEntity Query1()
        {
            CloudDataEntity rt = new CloudDataEntity();
            string dtype = self.Get("filter_dtype").Value;
            check(rt);
            if (rt.Tag == 10) { return rt; }
            rt.MessageInfo = JsonHelper.ModelToJson(get_report_fields("1"));
            using (DbReportStock rsdb = self.GetDbReportStock())
            {
                DATopicReport dy = new DATopicReport();
                // Data is the text "select * from" followed by whatever QueryReport1052124 returns
                // for level 1, built from all request parameters and the depot id. This method
                // returns the SQL without running it.
                rt.Data = "select * from " + dy.QueryReport1052124(rsdb, self.Params, self.Depot_Id, "1");
            }
            return rt;
        }
        /// <summary>
        /// Same steps as Query1 with level 2. The level passed to get_report_fields and to
        /// QueryReport1052124 must match.
        /// </summary>
        public CloudDataEntity Query2()
        {
            CloudDataEntity rt = new CloudDataEntity();
            string dtype = self.Get("filter_dtype").Value;
            check(rt);
            if (rt.Tag == 10) { return rt; }
            rt.MessageInfo = JsonHelper.ModelToJson(get_report_fields("2"));
            using (DbReportStock rsdb = self.GetDbReportStock())
            {
                DATopicReport dy = new DATopicReport();
                rt.Data = "select * from " + dy.QueryReport1052124(rsdb, self.Params, self.Depot_Id, "2");
            }
            return rt;
        }
        /// <summary>
        /// Same steps as Query1 with level 3.
        /// </summary>
        public CloudDataEntity Query3()
        {
            CloudDataEntity rt = new CloudDataEntity();
            string dtype = self.Get("filter_dtype").Value;
            check(rt);
            if (rt.Tag == 10) { return rt; }
            rt.MessageInfo = JsonHelper.ModelToJson(get_report_fields("3"));
            using (DbReportStock rsdb = self.GetDbReportStock())
            {
                DATopicReport dy = new DATopicReport();
                rt.Data = "select * from " + dy.QueryReport1052124(rsdb, self.Params, self.Depot_Id, "3");
            }
            return rt;
        }
        /// <summary>
        /// Same steps as Query1 with level 4, except that filter_dtype is read after the early
        /// return rather than before it.
        /// </summary>
        public CloudDataEntity Query4()
        {
            CloudDataEntity rt = new CloudDataEntity();
            check(rt);
            if (rt.Tag == 10) { return rt; }
            string dtype = self.Get("filter_dtype").Value;
            rt.MessageInfo = JsonHelper.ModelToJson(get_report_fields("4"));
            using (DbReportStock rsdb = self.GetDbReportStock())
            {
                DATopicReport dy = new DATopicReport();
                
                rt.Data = "select * from " + dy.QueryReport1052124(rsdb, self.Params, self.Depot_Id, "4");
            }
            return rt;
        }
        /// <summary>
        /// Same steps as Query1 with level 5, whose fields carry no period groups.
        /// </summary>
        public CloudDataEntity Query5()
        {
            CloudDataEntity rt = new CloudDataEntity();
            check(rt);
            if (rt.Tag == 10) { return rt; }
            string dtype = self.Get("filter_dtype").Value;
            rt.MessageInfo = JsonHelper.ModelToJson(get_report_fields("5"));
            using (DbReportStock rsdb = self.GetDbReportStock())
            {
                DATopicReport dy = new DATopicReport();
                rt.Data = "select * from " + dy.QueryReport1052124(rsdb, self.Params, self.Depot_Id, "5");
            }
            return rt;
        }
        /// <summary>
        /// Same steps as Query1 with level 6, the style-and-colour list.
        /// </summary>
        public CloudDataEntity Query6()
        {
            CloudDataEntity rt = new CloudDataEntity();
            check(rt);
            if (rt.Tag == 10) { return rt; }
            string dtype = self.Get("filter_dtype").Value;
            rt.MessageInfo = JsonHelper.ModelToJson(get_report_fields("6"));
            using (DbReportStock rsdb = self.GetDbReportStock())
            {
                DATopicReport dy = new DATopicReport();
                rt.Data = "select * from " + dy.QueryReport1052124(rsdb, self.Params, self.Depot_Id, "6");
            }
            return rt;
        }



        /// <summary>
        /// Submits a computation task when the filter_next switch is on, and marks rt so the caller
        /// can stop. It changes the rt it is given and returns that same object. Callers ignore the
        /// return value and test rt.Tag afterwards. When the switch is off, rt comes back
        /// unchanged.
        /// </summary>
        private CloudDataEntity check(CloudDataEntity rt)
        {
            bool exec = self.Get("filter_next").ToBool();
            string begDate = self.Get("filter_nextbegdate").Value;
            string endDate = self.Get("filter_nextenddate").Value;
            // Only a true filter_next writes anything. The two dates are read either way but are
            // used only inside this branch.
            if (exec)
            {
                DATopicReport dy = new DATopicReport();
                using (DbReportStock rsdb = self.GetDbReportStock())
                {
                    // The same key is passed to getDepotPlan in GetReportParams, which takes its
                    // date defaults from the first plan row it gets back. Times are appended to
                    // cover whole days: begDate and endDate both set to one day give a range from
                    // that day's 00:00:00 to its 23:59:59. An empty date value yields just the
                    // time part.
                    dy.insertDepotPlan(rsdb, self.Params, self.NewId, self.Depot_Id, "1052124", begDate + " 00:00:00", endDate + " 23:59:59");
                }
                // Tag 10 is the value each QueryN tests to return early. MessageInfo carries this
                // notice instead of field JSON.
                rt.Tag = 10;
                rt.MessageInfo = "任务已提交,报表正在计算中";
            }
            return rt;
        }

        /// <summary>
        /// Builds the column list for one drill level. Levels 1 to 4 share three staff columns,
        /// then add one more goods dimension per level (st_type, then st_dl, then st_xl) before
        /// three groups of the same eight metrics under the headers 本期, 环比 and 同比, giving 27, 28,
        /// 29 and 30 fields. Levels 5 and 6 switch to style and colour keys with one ungrouped set
        /// of eight metrics, giving 13 and 15 fields. Any other level string returns an empty list.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields(string level)
        {
            List<CloudFieldEntity> rt = new List<CloudFieldEntity>();
            // Comparison is by exact string, so a level such as "01" or " 1" falls through to the
            // empty list.
            if (level == "1")
            {
                // The first field of every level uses the longer constructor with three extra
                // arguments; all the other fields use the short form.
                rt.Add(new CloudFieldEntity(80000, "emp_code", "导购编号", 88, "", "", true, false, 0));
                rt.Add(new CloudFieldEntity(80001, "emp_name", "导购姓名", 88, "", ""));
                rt.Add(new CloudFieldEntity(80002, "emp_st_dut", "导购职务", 88, "", ""));

                // The 本期 block. The hb and tb blocks below repeat its eight metric names, in the
                // same order, with a prefix and a different group header.
                rt.Add(new CloudFieldEntity(80003, "rankno", "排名", 88, "本期", ""));
                rt.Add(new CloudFieldEntity(80003, "saleCount", "销售数量", 88, "本期", ""));
                rt.Add(new CloudFieldEntity(80003, "saleAmt", "销售金额", 88, "本期", ""));
                rt.Add(new CloudFieldEntity(80004, "saleBillCount", "销售笔数", 88, "本期", ""));
                rt.Add(new CloudFieldEntity(80005, "discountRate", "折扣率", 88, "本期", ""));
                rt.Add(new CloudFieldEntity(80006, "connectRate", "连带率", 88, "本期", ""));
                rt.Add(new CloudFieldEntity(80007, "customerPrice", "客单价", 88, "本期", ""));
                rt.Add(new CloudFieldEntity(80008, "unitPrice", "件单价", 88, "本期", ""));
                rt.Add(new CloudFieldEntity(80009, "hbrankno", "排名", 88, "环比", ""));
                rt.Add(new CloudFieldEntity(80010, "hbsaleCount", "销售数量", 88, "环比", ""));
                rt.Add(new CloudFieldEntity(80011, "hbsaleAmt", "销售金额", 88, "环比", ""));
                rt.Add(new CloudFieldEntity(80012, "hbsaleBillCount", "销售笔数", 88, "环比", ""));
                rt.Add(new CloudFieldEntity(80013, "hbdiscountRate", "折扣率", 88, "环比", ""));
                rt.Add(new CloudFieldEntity(80014, "hbconnectRate", "连带率", 88, "环比", ""));
                rt.Add(new CloudFieldEntity(80015, "hbcustomerPrice", "客单价", 88, "环比", ""));
                rt.Add(new CloudFieldEntity(80016, "hbunitPrice", "件单价", 88, "环比", ""));

                rt.Add(new CloudFieldEntity(80017, "tbrankno", "排名", 88, "同比", ""));
                rt.Add(new CloudFieldEntity(80018, "tbsaleCount", "销售数量", 88, "同比", ""));
                rt.Add(new CloudFieldEntity(80019, "tbsaleAmt", "销售金额", 88, "同比", ""));
                rt.Add(new CloudFieldEntity(80020, "tbsaleBillCount", "销售笔数", 88, "同比", ""));
                rt.Add(new CloudFieldEntity(80021, "tbdiscountRate", "折扣率", 88, "同比", ""));
                rt.Add(new CloudFieldEntity(80022, "tbconnectRate", "连带率", 88, "同比", ""));
                rt.Add(new CloudFieldEntity(80023, "tbcustomerPrice", "客单价", 88, "同比", ""));
                rt.Add(new CloudFieldEntity(80024, "tbunitPrice", "件单价", 88, "同比", ""));
            }
            else if (level == "2")
            {
                // Level 2 is the level-1 layout plus st_type, placed before the metric groups.
                rt.Add(new CloudFieldEntity(80000, "emp_code", "导购编号", 88, "", "", true, false, 0));
                rt.Add(new CloudFieldEntity(80001, "emp_name", "导购姓名", 88, "", ""));
                rt.Add(new CloudFieldEntity(80002, "emp_st_dut", "导购职务", 88, "", ""));

                rt.Add(new CloudFieldEntity(80003, "st_type", "款式种类", 88, "", ""));
                rt.Add(new CloudFieldEntity(80003, "rankno", "排名", 88, "本期", ""));
                rt.Add(new CloudFieldEntity(80003, "saleCount", "销售数量", 88, "本期", ""));
                rt.Add(new CloudFieldEntity(80003, "saleAmt", "销售金额", 88, "本期", ""));
                rt.Add(new CloudFieldEntity(80004, "saleBillCount", "销售笔数", 88, "本期", ""));
                rt.Add(new CloudFieldEntity(80005, "discountRate", "折扣率", 88, "本期", ""));
                rt.Add(new CloudFieldEntity(80006, "connectRate", "连带率", 88, "本期", ""));
                rt.Add(new CloudFieldEntity(80007, "customerPrice", "客单价", 88, "本期", ""));
                rt.Add(new CloudFieldEntity(80008, "unitPrice", "件单价", 88, "本期", ""));
                rt.Add(new CloudFieldEntity(80009, "hbrankno", "排名", 88, "环比", ""));
                rt.Add(new CloudFieldEntity(80010, "hbsaleCount", "销售数量", 88, "环比", ""));
                rt.Add(new CloudFieldEntity(80011, "hbsaleAmt", "销售金额", 88, "环比", ""));
                rt.Add(new CloudFieldEntity(80012, "hbsaleBillCount", "销售笔数", 88, "环比", ""));
                rt.Add(new CloudFieldEntity(80013, "hbdiscountRate", "折扣率", 88, "环比", ""));
                rt.Add(new CloudFieldEntity(80014, "hbconnectRate", "连带率", 88, "环比", ""));
                rt.Add(new CloudFieldEntity(80015, "hbcustomerPrice", "客单价", 88, "环比", ""));
                rt.Add(new CloudFieldEntity(80016, "hbunitPrice", "件单价", 88, "环比", ""));

                rt.Add(new CloudFieldEntity(80017, "tbrankno", "排名", 88, "同比", ""));
                rt.Add(new CloudFieldEntity(80018, "tbsaleCount", "销售数量", 88, "同比", ""));
                rt.Add(new CloudFieldEntity(80019, "tbsaleAmt", "销售金额", 88, "同比", ""));
                rt.Add(new CloudFieldEntity(80020, "tbsaleBillCount", "销售笔数", 88, "同比", ""));
                rt.Add(new CloudFieldEntity(80021, "tbdiscountRate", "折扣率", 88, "同比", ""));
                rt.Add(new CloudFieldEntity(80022, "tbconnectRate", "连带率", 88, "同比", ""));
                rt.Add(new CloudFieldEntity(80023, "tbcustomerPrice", "客单价", 88, "同比", ""));
                rt.Add(new CloudFieldEntity(80024, "tbunitPrice", "件单价", 88, "同比", ""));
            }
            else if (level == "3")
            {
                // Level 3 adds st_dl after st_type.
                rt.Add(new CloudFieldEntity(80000, "emp_code", "导购编号", 88, "", "", true, false, 0));
                rt.Add(new CloudFieldEntity(80001, "emp_name", "导购姓名", 88, "", ""));
                rt.Add(new CloudFieldEntity(80002, "emp_st_dut", "导购职务", 88, "", ""));

                rt.Add(new CloudFieldEntity(80003, "st_type", "款式种类", 88, "", ""));
                rt.Add(new CloudFieldEntity(80003, "st_dl", "款式大类", 88, "", ""));
                rt.Add(new CloudFieldEntity(80003, "rankno", "排名", 88, "本期", ""));
                rt.Add(new CloudFieldEntity(80003, "saleCount", "销售数量", 88, "本期", ""));
                rt.Add(new CloudFieldEntity(80003, "saleAmt", "销售金额", 88, "本期", ""));
                rt.Add(new CloudFieldEntity(80004, "saleBillCount", "销售笔数", 88, "本期", ""));
                rt.Add(new CloudFieldEntity(80005, "discountRate", "折扣率", 88, "本期", ""));
                rt.Add(new CloudFieldEntity(80006, "connectRate", "连带率", 88, "本期", ""));
                rt.Add(new CloudFieldEntity(80007, "customerPrice", "客单价", 88, "本期", ""));
                rt.Add(new CloudFieldEntity(80008, "unitPrice", "件单价", 88, "本期", ""));
                rt.Add(new CloudFieldEntity(80009, "hbrankno", "排名", 88, "环比", ""));
                rt.Add(new CloudFieldEntity(80010, "hbsaleCount", "销售数量", 88, "环比", ""));
                rt.Add(new CloudFieldEntity(80011, "hbsaleAmt", "销售金额", 88, "环比", ""));
                rt.Add(new CloudFieldEntity(80012, "hbsaleBillCount", "销售笔数", 88, "环比", ""));
                rt.Add(new CloudFieldEntity(80013, "hbdiscountRate", "折扣率", 88, "环比", ""));
                rt.Add(new CloudFieldEntity(80014, "hbconnectRate", "连带率", 88, "环比", ""));
                rt.Add(new CloudFieldEntity(80015, "hbcustomerPrice", "客单价", 88, "环比", ""));
                rt.Add(new CloudFieldEntity(80016, "hbunitPrice", "件单价", 88, "环比", ""));

                rt.Add(new CloudFieldEntity(80017, "tbrankno", "排名", 88, "同比", ""));
                rt.Add(new CloudFieldEntity(80018, "tbsaleCount", "销售数量", 88, "同比", ""));
                rt.Add(new CloudFieldEntity(80019, "tbsaleAmt", "销售金额", 88, "同比", ""));
                rt.Add(new CloudFieldEntity(80020, "tbsaleBillCount", "销售笔数", 88, "同比", ""));
                rt.Add(new CloudFieldEntity(80021, "tbdiscountRate", "折扣率", 88, "同比", ""));
                rt.Add(new CloudFieldEntity(80022, "tbconnectRate", "连带率", 88, "同比", ""));
                rt.Add(new CloudFieldEntity(80023, "tbcustomerPrice", "客单价", 88, "同比", ""));
                rt.Add(new CloudFieldEntity(80024, "tbunitPrice", "件单价", 88, "同比", ""));
            }
            else if (level == "4")
            {
                // Level 4 adds st_xl, the last goods dimension before the metrics.
                rt.Add(new CloudFieldEntity(80000, "emp_code", "导购编号", 88, "", "", true, false, 0));
                rt.Add(new CloudFieldEntity(80001, "emp_name", "导购姓名", 88, "", ""));
                rt.Add(new CloudFieldEntity(80002, "emp_st_dut", "导购职务", 88, "", ""));
                rt.Add(new CloudFieldEntity(80003, "st_type", "款式种类", 88, "", ""));
                rt.Add(new CloudFieldEntity(80003, "st_dl", "款式大类", 88, "", ""));
                rt.Add(new CloudFieldEntity(80003, "st_xl", "款式小类", 88, "", ""));
                rt.Add(new CloudFieldEntity(80003, "rankno", "排名", 88, "本期", ""));
                rt.Add(new CloudFieldEntity(80003, "saleCount", "销售数量", 88, "本期", ""));
                rt.Add(new CloudFieldEntity(80003, "saleAmt", "销售金额", 88, "本期", ""));
                rt.Add(new CloudFieldEntity(80004, "saleBillCount", "销售笔数", 88, "本期", ""));
                rt.Add(new CloudFieldEntity(80005, "discountRate", "折扣率", 88, "本期", ""));
                rt.Add(new CloudFieldEntity(80006, "connectRate", "连带率", 88, "本期", ""));
                rt.Add(new CloudFieldEntity(80007, "customerPrice", "客单价", 88, "本期", ""));
                rt.Add(new CloudFieldEntity(80008, "unitPrice", "件单价", 88, "本期", ""));
                rt.Add(new CloudFieldEntity(80009, "hbrankno", "排名", 88, "环比", ""));
                rt.Add(new CloudFieldEntity(80010, "hbsaleCount", "销售数量", 88, "环比", ""));
                rt.Add(new CloudFieldEntity(80011, "hbsaleAmt", "销售金额", 88, "环比", ""));
                rt.Add(new CloudFieldEntity(80012, "hbsaleBillCount", "销售笔数", 88, "环比", ""));
                rt.Add(new CloudFieldEntity(80013, "hbdiscountRate", "折扣率", 88, "环比", ""));
                rt.Add(new CloudFieldEntity(80014, "hbconnectRate", "连带率", 88, "环比", ""));
                rt.Add(new CloudFieldEntity(80015, "hbcustomerPrice", "客单价", 88, "环比", ""));
                rt.Add(new CloudFieldEntity(80016, "hbunitPrice", "件单价", 88, "环比", ""));

                rt.Add(new CloudFieldEntity(80017, "tbrankno", "排名", 88, "同比", ""));
                rt.Add(new CloudFieldEntity(80018, "tbsaleCount", "销售数量", 88, "同比", ""));
                rt.Add(new CloudFieldEntity(80019, "tbsaleAmt", "销售金额", 88, "同比", ""));
                rt.Add(new CloudFieldEntity(80020, "tbsaleBillCount", "销售笔数", 88, "同比", ""));
                rt.Add(new CloudFieldEntity(80021, "tbdiscountRate", "折扣率", 88, "同比", ""));
                rt.Add(new CloudFieldEntity(80022, "tbconnectRate", "连带率", 88, "同比", ""));
                rt.Add(new CloudFieldEntity(80023, "tbcustomerPrice", "客单价", 88, "同比", ""));
                rt.Add(new CloudFieldEntity(80024, "tbunitPrice", "件单价", 88, "同比", ""));
            }
            else if (level == "5")
            {
                // Level 5 drops the type columns and the comparison groups. Rows are keyed by
                // styleid and stylename, with the eight metrics under an empty group header.
                rt.Add(new CloudFieldEntity(80000, "emp_code", "导购编号", 88, "", "", true, false, 0));
                rt.Add(new CloudFieldEntity(80001, "emp_name", "导购姓名", 88, "", ""));
                rt.Add(new CloudFieldEntity(80002, "emp_st_dut", "导购职务", 88, "", ""));
                rt.Add(new CloudFieldEntity(80003, "styleid", "款式编码", 88, "", ""));
                rt.Add(new CloudFieldEntity(80003, "stylename", "款式名称", 88, "", ""));
                rt.Add(new CloudFieldEntity(80004, "rankno", "排名", 88, "", ""));
                rt.Add(new CloudFieldEntity(80005, "saleCount", "销售数量", 88, "", ""));
                rt.Add(new CloudFieldEntity(80006, "saleAmt", "销售金额", 88, "", ""));
                rt.Add(new CloudFieldEntity(80007, "saleBillCount", "销售笔数", 88, "", ""));
                rt.Add(new CloudFieldEntity(80008, "discountRate", "折扣率", 88, "", ""));
                rt.Add(new CloudFieldEntity(80009, "connectRate", "连带率", 88, "", ""));
                rt.Add(new CloudFieldEntity(80010, "customerPrice", "客单价", 88, "", ""));
                rt.Add(new CloudFieldEntity(80011, "unitPrice", "件单价", 88, "", ""));
            }
            else if (level == "6")
            {
                // Level 6 is level 5 plus colorid and colorname, so each row is a style and colour
                // pair.
                rt.Add(new CloudFieldEntity(80000, "emp_code", "导购编号", 88, "", "", true, false, 0));
                rt.Add(new CloudFieldEntity(80001, "emp_name", "导购姓名", 88, "", ""));
                rt.Add(new CloudFieldEntity(80002, "emp_st_dut", "导购职务", 88, "", ""));
                rt.Add(new CloudFieldEntity(80003, "styleid", "款式编码", 88, "", ""));
                rt.Add(new CloudFieldEntity(80003, "stylename", "款式名称", 88, "", ""));
                rt.Add(new CloudFieldEntity(80003, "colorid", "款式颜色", 88, "", ""));
                rt.Add(new CloudFieldEntity(80003, "colorname", "颜色名称", 88, "", ""));
                rt.Add(new CloudFieldEntity(80004, "rankno", "排名", 88, "", ""));
                rt.Add(new CloudFieldEntity(80005, "saleCount", "销售数量", 88, "", ""));
                rt.Add(new CloudFieldEntity(80006, "saleAmt", "销售金额", 88, "", ""));
                rt.Add(new CloudFieldEntity(80007, "saleBillCount", "销售笔数", 88, "", ""));
                rt.Add(new CloudFieldEntity(80008, "discountRate", "折扣率", 88, "", ""));
                rt.Add(new CloudFieldEntity(80009, "connectRate", "连带率", 88, "", ""));
                rt.Add(new CloudFieldEntity(80010, "customerPrice", "客单价", 88, "", ""));
                rt.Add(new CloudFieldEntity(80011, "unitPrice", "件单价", 88, "", ""));
            }
            // A new list is built on every call, so a caller can change it without affecting later
            // calls.
            return rt;
        }

        /// <summary>
        /// Options for the 金额类型 popup. The default set in GetReportParams is the first entry.
        /// </summary>
        private DbArray get_filter_pricetype()
        {
            DbArray dbArray = new DbArray();
            dbArray.Add(new DbObject("value", "按结算价"));
            dbArray.Add(new DbObject("value", "按实销价"));
            return dbArray;
        }
        /// <summary>
        /// Options for the 排名方式 popup. The seven values are the labels of the seven non-rank
        /// metrics in each level's field list, in the same order.
        /// </summary>
        private DbArray get_filter_ranktype()
        {
            DbArray dbArray = new DbArray();
            dbArray.Add(new DbObject("value", "销售数量"));
            dbArray.Add(new DbObject("value", "销售金额"));
            dbArray.Add(new DbObject("value", "销售笔数"));
            dbArray.Add(new DbObject("value", "折扣率"));
            dbArray.Add(new DbObject("value", "连带率"));
            dbArray.Add(new DbObject("value", "客单价"));
            dbArray.Add(new DbObject("value", "件单价"));
            return dbArray;
        }

        /// <summary>
        /// Builds a comma-separated list of column names from three lookup sets fetched with
        /// getLookSub under the keys 1003, 1007 and 1017. Each lookup entry yields three names: its
        /// name field, an underscore, the key, then 数量, 金额 or 占比. For example, entries A and B
        /// under 1003 give A_1003数量,A_1003金额,A_1003占比,B_1003数量,B_1003金额,B_1003占比. If all three sets
        /// are empty, the result is an empty string.
        /// </summary>
        private string getFiledNames()
        {
            DATopicReport dy = new DATopicReport();
            DbArray subinfo1003 = new DbArray();
            DbArray subinfo1007 = new DbArray();
            DbArray subinfo1017 = new DbArray();
            string filed_names = "";
            // The connection is released once the three sets are loaded. The loops below only read
            // the in-memory arrays.
            using (DbBase db = self.GetDbBase())
            {
                subinfo1003 = dy.getLookSub(db, "1003");
                subinfo1007 = dy.getLookSub(db, "1007");
                subinfo1017 = dy.getLookSub(db, "1017");
            }
            // The loop counts from 1 so the comparison with Count can tell the last entry; items
            // are read at i - 1.
            for (int i = 1; i <= subinfo1003.Count; i++)
            {
                string _name = subinfo1003[i - 1].GetString("name");
                filed_names += _name + "_1003数量," + _name + "_1003金额," + _name + "_1003占比";
                // A comma goes only between entries, so the 1003 part never ends with one.
                if (i < subinfo1003.Count)
                {
                    filed_names += ",";
                }
            }
            // The later sets prepend a comma only when something has already been written. This
            // also keeps the result from starting with a comma when the 1003 set is empty.
            for (int i = 1; i <= subinfo1007.Count; i++)
            {
                string _name = subinfo1007[i - 1].GetString("name");
                filed_names += (filed_names == "" ? "" : ",") + _name + "_1007数量," + _name + "_1007金额," + _name + "_1007占比";
            }
            for (int i = 1; i <= subinfo1017.Count; i++)
            {
                string _name = subinfo1017[i - 1].GetString("name");
                // Each 1017 triple here ends with a space after 占比, and that space stays in the
                // returned names.
                filed_names += (filed_names == "" ? "" : ",") + _name + "_1017数量," + _name + "_1017金额," + _name + "_1017占比 ";
            }
            // Returned as one string with no trailing comma and three names per lookup entry.
            return filed_names;
        }
    }
}
