/*
 * Builds a five-level "store member star goods" table report and queues its calculation jobs.
 * GetReportParams first reads the store's saved plan for report code "1052123" to prefill the
 * previous date range. It then registers the filters and five table definitions, each tied by name
 * to one of Query1 through Query5 and given the column set from get_report_fields for its level.
 * Each Query method first calls check. When the submit checkbox is set, check inserts a new plan
 * row for the next date range and flags the response with Tag 10, so the query is skipped.
 * Otherwise the method returns the level's column definitions in MessageInfo and, in Data, SQL
 * text built from DATopicReport.QueryReport1052123. check's insert and GetReportParams' lookup use
 * the same depot id and report code "1052123".
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// The class-level ApiAttr gives the report its display name. GetReportParams carries its own
    /// ApiAttr key, while Query1 to Query5 carry none and are named here only through the
    /// report_query strings set in GetReportParams.
    /// </summary>
    [ApiAttr("主题报表-店铺会员明星商品分析")]
        public class BLTopicDepotVipRankGoodsAnalyze:BaseBusiness
    {
        /// <summary>
        /// 获取报表参数及报表定义（五层）
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.topic.vipgoods.analyze","主题报表-店铺会员明星商品分析")]
        public CloudDataEntity GetReportParams() {

            CloudDataEntity rt = new CloudDataEntity();

            // Both previous-period strings start empty, so the two read-only date text filters
            // show blank when this store has no plan stored under this report code.
            string lastDate1 = "";
            string lastDate2 = "";

            DATopicReport Ada = new DATopicReport();
            // The connection is scoped to the plan lookup alone and is disposed before the filter
            // group is built. Only the first row of the returned plan array is read, so if several
            // plans come back, the dates shown depend on the order getDepotPlan returns them in.
            using (DbReportStock dbReport = self.GetDbReportStock())
            {
                DbArray plan = Ada.getDepotPlan(dbReport,self.Depot_Id,"1052123");
                //如果存在配置 当前开始日期至结束日期
                if (plan != null && plan.Count > 0) {
                    // Formatting with yyyy-MM-dd drops the time part that check stores (00:00:00
                    // and 23:59:59), leaving only the day for display.
                    lastDate1 = plan[0].GetDateTime("start_date").ToString("yyyy-MM-dd");
                    lastDate2 = plan[0].GetDateTime("end_date").ToString("yyyy-MM-dd");
                }
            }


            // The filter names registered here are the keys that check reads back through self.Get
            // (filter_next, filter_nextbegdate, filter_nextenddate), so renaming a filter means
            // changing that lookup too. The next-task dates default to the day the parameters are
            // requested. Submitting without editing them therefore queues a one-day task from that
            // day's 00:00:00 to its 23:59:59. The price-type and rank-type defaults are the first
            // entries of their option lists below.
            DefineReportGroupRegister grp = new DefineReportGroupRegister();
            //请求参数
            grp.AddFilter(new DefineReportParam(EnumDefineParam.TEXT, "filter_begdate1", "上次开始日期", "默认", lastDate1, null, true),
                new DefineReportParam(EnumDefineParam.TEXT, "filter_enddate2", "上次结束日期", "默认", lastDate2, null, true),

               new DefineReportParam(EnumDefineParam.SELECT, "filter_pricetype", "金额类型", "默认", "按结算价", this.get_filter_pricetype(), true),
                new DefineReportParam(EnumDefineParam.SELECT, "filter_ranktype", "排名方式", "默认", "销售数量", this.get_filter_ranktype(), true),

                new DefineReportParam(EnumDefineParam.TEXT, "filter_1", "", "", "", null, true),

                //dateTimePicker，任务日期
                new DefineReportParam(EnumDefineParam.DATE, "filter_nextbegdate", "下次任务开始日期", "默认", DateTime.Now.ToString("yyyy-MM-dd"), null, true),
                new DefineReportParam(EnumDefineParam.DATE, "filter_nextenddate", "下次任务结束日期", "默认", DateTime.Now.ToString("yyyy-MM-dd"), null, true),
                //控制事件的元素
               new DefineReportParam(EnumDefineParam.CHECK, "filter_next", "提交任务", "", false, null, true)
                );


            //定义报表 1 Query1
            DefineReportRegister reg = new DefineReportRegister();
            // The five report blocks differ only in level, query name and caption. The level
            // string passed to get_report_fields here must equal the one the matching Query method
            // passes, so the header shown up front agrees with the columns sent with the data.
            reg.report_type = EnumDefineReport.TABLE; //设定报表类型为表格
            reg.AddFields(this.get_report_fields("1"));//生成报表的列表头数据
            // The string equals the name of the method below that produces this level's data. Keep
            // the two in step when renaming either one.
            reg.report_query = "Query1"; //设定报表请求的参数旧支持
            reg.report_caption = "第一层";
            // Reports are appended in order, so the group lists the layers from first to fifth.
            grp.AddReport(reg);

            //定义报表 2 Query2
            reg = new DefineReportRegister();
            reg.report_type = EnumDefineReport.TABLE; //设定报表类型为表格
            reg.AddFields(this.get_report_fields("2"));//生成报表的列表头数据
            reg.report_query = "Query2"; //设定报表请求的参数旧支持
            reg.report_caption = "第二层";
            grp.AddReport(reg);

            //定义报表 3 Query3
            reg = new DefineReportRegister();
            reg.report_type = EnumDefineReport.TABLE; //设定报表类型为表格
            reg.AddFields(this.get_report_fields("3"));//生成报表的列表头数据
            reg.report_query = "Query3"; //设定报表请求的参数旧支持
            reg.report_caption = "第三层";
            grp.AddReport(reg);

            //定义报表 4 Query4
            reg = new DefineReportRegister();
            reg.report_type = EnumDefineReport.TABLE; //设定报表类型为表格
            reg.AddFields(this.get_report_fields("4"));//生成报表的列表头数据
            reg.report_query = "Query4"; //设定报表请求的参数旧支持
            reg.report_caption = "第四层";
            grp.AddReport(reg);

            //定义报表 5 Query5
            reg = new DefineReportRegister();
            reg.report_type = EnumDefineReport.TABLE; //设定报表类型为表格
            reg.AddFields(this.get_report_fields("5"));//生成报表的列表头数据
            reg.report_query = "Query5"; //设定报表请求的参数旧支持
            reg.report_caption = "第五层";
            grp.AddReport(reg);

            // The whole filter-and-report definition travels as one JSON string in Data, and the
            // response Tag is copied from the group.
            rt.Data = JsonHelper.ModelToJson(grp);
            rt.Tag = grp.Tag;
            return rt;
        }


        /// <summary>
        /// The order matters: check runs before anything else is built, so a submit request never
        /// reaches the data access call. filter_dtype is read here before check, while Query4 and
        /// Query5 read it after.
        /// </summary>
        public CloudDataEntity Query1()
        {
            CloudDataEntity rt = new CloudDataEntity();

            string dtype = self.Get("filter_dtype").Value;

            this.check(rt);
            // 10 is the only Tag value check sets, and only after it has queued a task. Any other
            // value falls through to the normal query path.
            if (rt.Tag == 10)
            {
                return rt;
            }

            //物理列头
            rt.MessageInfo = JsonHelper.ModelToJson((this.get_report_fields("1")));

            using (DbReportStock dbReport = self.GetDbReportStock())
            {
                //逻辑列头
                DATopicReport Ada = new DATopicReport();

                // Data holds SQL text, not rows. "select * from " is prefixed to whatever
                // QueryReport1052123 returns for level "1", so that return value has to be
                // something a FROM clause accepts. The level string selects which layer the data
                // access builds, and self.Params carries the request's filter values to it.
                rt.Data = "select * from " + Ada.QueryReport1052123(dbReport, self.Params, self.Depot_Id, "1");
            }

            return rt;
        }

        /// <summary>
        /// Same flow as Query1, with level "2" for both the column list and the data access call.
        /// </summary>
        public CloudDataEntity Query2()
        {
            CloudDataEntity rt = new CloudDataEntity();

            string dtype = self.Get("filter_dtype").Value;

            this.check(rt);
            if (rt.Tag == 10)
            {
                return rt;
            }

            //物理列头
            rt.MessageInfo = JsonHelper.ModelToJson((this.get_report_fields("2")));

            using (DbReportStock dbReport = self.GetDbReportStock())
            {
                //逻辑列头
                DATopicReport Ada = new DATopicReport();

                rt.Data = "select * from " + Ada.QueryReport1052123(dbReport, self.Params, self.Depot_Id, "2");
            }

            return rt;
        }




        /// <summary>
        /// Same flow as Query1, with level "3" for both the column list and the data access call.
        /// </summary>
        public CloudDataEntity Query3()
        {
            CloudDataEntity rt = new CloudDataEntity();

            string dtype = self.Get("filter_dtype").Value;

            this.check(rt);
            if (rt.Tag == 10)
            {
                return rt;
            }

            //物理列头
            rt.MessageInfo = JsonHelper.ModelToJson((this.get_report_fields("3")));

            using (DbReportStock dbReport = self.GetDbReportStock())
            {
                //逻辑列头
                DATopicReport Ada = new DATopicReport();

                rt.Data = "select * from " + Ada.QueryReport1052123(dbReport, self.Params, self.Depot_Id, "3");
            }

            return rt;
        }


        /// <summary>
        /// Same flow as Query1 with level "4". Here check runs before filter_dtype is read, which
        /// does not change the result because that value is not used afterward.
        /// </summary>
        public CloudDataEntity Query4()
        {
            CloudDataEntity rt = new CloudDataEntity();


            this.check(rt);
            if (rt.Tag == 10)
            {
                return rt;
            }

            string dtype = self.Get("filter_dtype").Value;

            //物理列头
            rt.MessageInfo = JsonHelper.ModelToJson((this.get_report_fields("4")));

            using (DbReportStock dbReport = self.GetDbReportStock())
            {
                //逻辑列头
                DATopicReport Ada = new DATopicReport();

                rt.Data = "select * from " + Ada.QueryReport1052123(dbReport, self.Params, self.Depot_Id, "4");
            }

            return rt;
        }

        //五级报表
        public CloudDataEntity Query5() {

            // Fifth layer: same flow with level "5", whose column set is the style-level list with
            // no period grouping.
            CloudDataEntity rt = new CloudDataEntity();


            this.check(rt);
            if (rt.Tag == 10)
            {
                return rt;
            }

            string dtype = self.Get("filter_dtype").Value;

            //物理列头
            rt.MessageInfo = JsonHelper.ModelToJson((this.get_report_fields("5")));

            using (DbReportStock dbReport = self.GetDbReportStock())
            {
                //逻辑列头
                DATopicReport Ada = new DATopicReport();

                rt.Data = "select * from " + Ada.QueryReport1052123(dbReport, self.Params, self.Depot_Id, "5");
            }

            return rt;
        
        }


        /// <summary>
        /// 检查是否需要计算
        /// </summary>
        /// <param name="rt"></param>
        /// <returns></returns>
        private CloudDataEntity check(CloudDataEntity rt)
        {
            // When filter_next converts to false, nothing is written and rt is returned untouched,
            // so the caller proceeds to query.
            bool next = self.Get("filter_next").ToBool();
            string nextbegdate = self.Get("filter_nextbegdate").Value;
            string nextenddate = self.Get("filter_nextenddate").Value;

            //提交计算任务
            if (next)
            {
                // A new DATopicReport and its own connection are opened here, separate from the
                // ones the calling Query method opens afterward.
                DATopicReport Ada = new DATopicReport();

                using (DbReportStock factory = self.GetDbReportStock())
                {
                    // The day strings from the date pickers are widened to whole days. A begin
                    // value D becomes "D 00:00:00" and an end value E becomes "E 23:59:59", so
                    // both boundary days are fully covered. self.NewId supplies the plan's id, and
                    // the same depot id and report code are used that GetReportParams reads plans
                    // back with.
                    Ada.insertDepotPlan(factory, self.Params, self.NewId, self.Depot_Id, "1052123", nextbegdate + " 00:00:00", nextenddate + " 23:59:59");

                }

                // rt is the caller's own object, changed in place. The Query methods test its Tag
                // after the call and ignore the return value, so setting Tag and MessageInfo here
                // is what stops the query.
                rt.Tag = 10;
                rt.MessageInfo = "任务已提交,报表正在计算中";

            }

            return rt;
        }


        /// <summary>
        /// 获取报表字段
        /// </summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields(string level)
        {
            // The level string picks a fixed column set, and any other value yields an empty list.
            // Levels 1 to 4 share the same 27 metric columns and differ only in the leading
            // dimension columns. Level 1 has brand and type (29 columns). Level 2 puts vip_type in
            // front (30). Level 3 adds st_dl and st_xl after type (31). Level 4 has vip_type plus
            // all four (32).
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();

            if (level == "1")
            {
                // The CloudFieldEntity arguments are the column key, caption, and width (88, or
                // 100 for the longer share-of-sales caption), followed by a group header.
                // Dimension columns pass an empty header, so they stand outside the period groups.
                list.Add(new CloudFieldEntity(80000, "st_brand", "款式品牌", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80001, "st_type", "款式种类", 88, "", "", true, false, 0));
                // The nine metric columns under the 本期 header use bare keys. The hb and tb blocks
                // that follow repeat the same nine captions with prefixed keys under 环比 and 同比, so
                // each key must match a column name in the returned data.
                list.Add(new CloudFieldEntity(80003, "rankno", "排名", 88, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80003, "saleCount", "销售数量", 88, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80003, "saleAmt", "销售金额", 88, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80003, "saleAmtRate", "占总销售金额比", 100, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80004, "saleBillCount", "销售笔数", 88, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80005, "discountRate", "折扣率", 88, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80006, "connectRate", "连带率", 88, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80007, "customerPrice", "客单价", 88, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80008, "unitPrice", "件单价", 88, "本期", "", true, false, 0));
                // The hb prefix marks the 环比 group. Its order mirrors the 本期 block one for one,
                // from rank through unit price.
                list.Add(new CloudFieldEntity(80009, "hbrankno", "排名", 88, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80010, "hbsaleCount", "销售数量", 88, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80011, "hbsaleAmt", "销售金额", 88, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80012, "hbsaleAmtRate", "占总销售金额比", 100, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80012, "hbsaleBillCount", "销售笔数", 88, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80013, "hbdiscountRate", "折扣率", 88, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80014, "hbconnectRate", "连带率", 88, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80015, "hbcustomerPrice", "客单价", 88, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80016, "hbunitPrice", "件单价", 88, "环比", "", true, false, 0));
                // The tb prefix marks the 同比 group, again in the same nine-column order.
                list.Add(new CloudFieldEntity(80017, "tbrankno", "排名", 88, "同比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80018, "tbsaleCount", "销售数量", 88, "同比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80019, "tbsaleAmt", "销售金额", 88, "同比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80020, "tbsaleAmtRate", "占总销售金额比", 100, "同比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80020, "tbsaleBillCount", "销售笔数", 88, "同比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80021, "tbdiscountRate", "折扣率", 88, "同比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80022, "tbconnectRate", "连带率", 88, "同比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80023, "tbcustomerPrice", "客单价", 88, "同比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80024, "tbunitPrice", "件单价", 88, "同比", "", true, false, 0));
            }
            else if (level == "2")
            {
                // Level 2 is level 1 with vip_type added as the first column. The metric block
                // below is identical.
                list.Add(new CloudFieldEntity(80000, "vip_type", "会员类型", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80000, "st_brand", "款式品牌", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80001, "st_type", "款式种类", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80003, "rankno", "排名", 88, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80003, "saleCount", "销售数量", 88, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80003, "saleAmt", "销售金额", 88, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80003, "saleAmtRate", "占总销售金额比", 100, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80004, "saleBillCount", "销售笔数", 88, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80005, "discountRate", "折扣率", 88, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80006, "connectRate", "连带率", 88, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80007, "customerPrice", "客单价", 88, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80008, "unitPrice", "件单价", 88, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80009, "hbrankno", "排名", 88, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80010, "hbsaleCount", "销售数量", 88, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80011, "hbsaleAmt", "销售金额", 88, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80012, "hbsaleAmtRate", "占总销售金额比", 100, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80012, "hbsaleBillCount", "销售笔数", 88, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80013, "hbdiscountRate", "折扣率", 88, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80014, "hbconnectRate", "连带率", 88, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80015, "hbcustomerPrice", "客单价", 88, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80016, "hbunitPrice", "件单价", 88, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80017, "tbrankno", "排名", 88, "同比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80018, "tbsaleCount", "销售数量", 88, "同比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80019, "tbsaleAmt", "销售金额", 88, "同比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80020, "tbsaleAmtRate", "占总销售金额比", 100, "同比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80020, "tbsaleBillCount", "销售笔数", 88, "同比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80021, "tbdiscountRate", "折扣率", 88, "同比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80022, "tbconnectRate", "连带率", 88, "同比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80023, "tbcustomerPrice", "客单价", 88, "同比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80024, "tbunitPrice", "件单价", 88, "同比", "", true, false, 0));
            }
            else if (level == "3")
            {
                // Level 3 drops vip_type and adds st_dl and st_xl after st_type. The metric block
                // below is identical.
                list.Add(new CloudFieldEntity(80000, "st_brand", "款式品牌", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80001, "st_type", "款式种类", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80001, "st_dl", "款式大类", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80001, "st_xl", "款式小类", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80003, "rankno", "排名", 88, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80003, "saleCount", "销售数量", 88, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80003, "saleAmt", "销售金额", 88, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80003, "saleAmtRate", "占总销售金额比", 100, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80004, "saleBillCount", "销售笔数", 88, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80005, "discountRate", "折扣率", 88, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80006, "connectRate", "连带率", 88, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80007, "customerPrice", "客单价", 88, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80008, "unitPrice", "件单价", 88, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80009, "hbrankno", "排名", 88, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80010, "hbsaleCount", "销售数量", 88, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80011, "hbsaleAmt", "销售金额", 88, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80012, "hbsaleAmtRate", "占总销售金额比", 100, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80012, "hbsaleBillCount", "销售笔数", 88, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80013, "hbdiscountRate", "折扣率", 88, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80014, "hbconnectRate", "连带率", 88, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80015, "hbcustomerPrice", "客单价", 88, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80016, "hbunitPrice", "件单价", 88, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80017, "tbrankno", "排名", 88, "同比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80018, "tbsaleCount", "销售数量", 88, "同比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80019, "tbsaleAmt", "销售金额", 88, "同比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80020, "tbsaleAmtRate", "占总销售金额比", 100, "同比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80020, "tbsaleBillCount", "销售笔数", 88, "同比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80021, "tbdiscountRate", "折扣率", 88, "同比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80022, "tbconnectRate", "连带率", 88, "同比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80023, "tbcustomerPrice", "客单价", 88, "同比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80024, "tbunitPrice", "件单价", 88, "同比", "", true, false, 0));
            }
            else if (level == "4") {

                // Level 4 combines vip_type with all four style dimensions, the widest set at 32
                // columns.
                list.Add(new CloudFieldEntity(80000, "vip_type", "会员类型", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80000, "st_brand", "款式品牌", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80001, "st_type", "款式种类", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80001, "st_dl", "款式大类", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80001, "st_xl", "款式小类", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80003, "rankno", "排名", 88, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80003, "saleCount", "销售数量", 88, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80003, "saleAmt", "销售金额", 88, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80003, "saleAmtRate", "占总销售金额比", 100, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80004, "saleBillCount", "销售笔数", 88, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80005, "discountRate", "折扣率", 88, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80006, "connectRate", "连带率", 88, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80007, "customerPrice", "客单价", 88, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80008, "unitPrice", "件单价", 88, "本期", "", true, false, 0));
                list.Add(new CloudFieldEntity(80009, "hbrankno", "排名", 88, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80010, "hbsaleCount", "销售数量", 88, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80011, "hbsaleAmt", "销售金额", 88, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80012, "hbsaleAmtRate", "占总销售金额比", 100, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80012, "hbsaleBillCount", "销售笔数", 88, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80013, "hbdiscountRate", "折扣率", 88, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80014, "hbconnectRate", "连带率", 88, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80015, "hbcustomerPrice", "客单价", 88, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80016, "hbunitPrice", "件单价", 88, "环比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80017, "tbrankno", "排名", 88, "同比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80018, "tbsaleCount", "销售数量", 88, "同比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80019, "tbsaleAmt", "销售金额", 88, "同比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80020, "tbsaleAmtRate", "占总销售金额比", 100, "同比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80020, "tbsaleBillCount", "销售笔数", 88, "同比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80021, "tbdiscountRate", "折扣率", 88, "同比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80022, "tbconnectRate", "连带率", 88, "同比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80023, "tbcustomerPrice", "客单价", 88, "同比", "", true, false, 0));
                list.Add(new CloudFieldEntity(80024, "tbunitPrice", "件单价", 88, "同比", "", true, false, 0));
            
            }else if (level == "5")
            {

                // Level 5 lists single styles by code and name, with 13 flat columns and no period
                // grouping. Instead of one amount, it shows four amount columns on different price
                // bases. The captions of saleAmt1 and saleAmt2 match the two price-type filter
                // options.
                list.Add(new CloudFieldEntity(80000, "styleid", "款式编码", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80000, "stylename", "款式名称", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80003, "rankno", "排名", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80003, "saleCount", "销售数量", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80003, "saleJpriceAmt", "原价金额", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80003, "saleXpriceAmt", "现价金额", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80003, "saleAmt1", "结算价金额", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80003, "saleAmt2", "实销价金额", 88, "", "", true, false, 0));                
                
                list.Add(new CloudFieldEntity(80004, "saleBillCount", "销售笔数", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80005, "discountRate", "折扣率", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80006, "connectRate", "连带率", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80007, "customerPrice", "客单价", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80008, "unitPrice", "件单价", 88, "", "", true, false, 0));
            
            }

            // Callers serialize whatever comes back, so an unrecognized level yields an empty
            // column list rather than an error.
            return list;
        }

        /// <summary>
        /// Option values for the price-type select. GetReportParams' default "按结算价" is the first
        /// entry, so the default must stay one of these strings.
        /// </summary>
        private DbArray get_filter_pricetype()
        {
            DbArray list = new DbArray();
            list.Add(new DbObject("value", "按结算价"));
            list.Add(new DbObject("value", "按实销价"));
            return list;
        }

        /// <summary>
        /// The seven rank-type options match the captions of the 本期 metric columns other than rank
        /// and sales share. The default "销售数量" that GetReportParams sets is the first entry here.
        /// </summary>
        private DbArray get_filter_ranktype()
        {
            DbArray list = new DbArray();
            list.Add(new DbObject("value", "销售数量"));
            list.Add(new DbObject("value", "销售金额"));
            list.Add(new DbObject("value", "销售笔数"));
            list.Add(new DbObject("value", "折扣率"));
            list.Add(new DbObject("value", "连带率"));
            list.Add(new DbObject("value", "客单价"));
            list.Add(new DbObject("value", "件单价"));
            return list;
        }


        private string getFiledNames()
        {
            //dtype = 0 店铺 dtype = 1 区域
            DATopicReport ada = new DATopicReport();
            //扩展信息 depot
            DbArray subinfo1003 = new DbArray();

            //扩展信息 depot
            DbArray subinfo1007 = new DbArray();

            //扩展信息 depot
            DbArray subinfo1017 = new DbArray();


            string s = "";
            using (DbBase db = self.GetDbBase())
            {
                subinfo1003 = ada.getLookSub(db, "1003");
                subinfo1007 = ada.getLookSub(db, "1007");
                subinfo1017 = ada.getLookSub(db, "1017");
            }

            //库存加载
            for (int i = 1; i <= subinfo1003.Count; i++)
            {
                string key = subinfo1003[i - 1].GetString("name");

                s = s + key + "_1003数量," + key + "_1003金额," + key + "_1003占比";

                if (i < (subinfo1003.Count)) { s += ","; }

            }


            for (int i = 1; i <= subinfo1007.Count; i++)
            {
                string key = subinfo1007[i - 1].GetString("name");

                s += s == "" ? "" : ("," + key + "_1007数量," + key + "_1007金额," + key + "_1007占比");

            }


            for (int i = 1; i <= subinfo1017.Count; i++)
            {
                string key = subinfo1017[i - 1].GetString("name");

                s += s == "" ? "" : (","+key + "_1017数量," + key + "_1017金额," + key + "_1017占比 ");

            }

            return s;

        }

        
    }
}
