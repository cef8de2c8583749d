/*
 * Builds a six-level store goods-structure report. GetReportParams describes the filters and six
 * table layouts, and Query1 to Query6 each return the column list and a SQL text for one level.
 * The "last" date filters are seeded from the first plan row stored under code 1052120, and each
 * registered report names its matching Query method. Every Query method calls check first: when
 * the filter_next flag is set, check inserts a new plan for the chosen dates and marks the result
 * with Tag 10, and the query returns without data. Otherwise the level's field list from
 * get_report_fields goes out as MessageInfo, so the columns match the layout registered here.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RENVAREX.DefineReport.BusinessLogic
{
	/// <summary>
	/// 店铺商品结构分析
	/// </summary>
    [ApiAttr("主题报表-店铺商品结构分析")]
    public class BLTopicGoodsStructureAnalyze : BaseBusiness
    {
        #region 获取报表参数及字段
        /// <summary>
        /// 获取报表参数及字段
        /// </summary>
        [ApiAttr("report.topic.goods.analyze", "主题报表-店铺商品结构分析")]
        public CloudDataEntity GetReportParams()
        {
            CloudDataEntity result = new CloudDataEntity();
            // These stay empty strings when no plan row exists, so the two read-only "last
            // start/end date" filters then show blank values.
            string begdate = "";
            string enddate = "";

            DATopicReport dal = new DATopicReport();
            // The using block disposes the report database connection as soon as the plan lookup
            // ends, before the layout is built.
            using (DbReportStock dbfactory = self.GetDbReportStock())
            {
                // Looks up the plans saved for this store under the same code that check writes
                // with insertDepotPlan, so the filters show the dates of a previously submitted
                // task.
                DbArray dt = dal.getDepotPlan(dbfactory, self.Depot_Id, "1052120");
                if (dt != null && dt.Count > 0)
                {
                    // Only the first returned row is used, even when several plans exist; its
                    // timestamps are cut to date-only text in yyyy-MM-dd form.
                    begdate = dt[0].GetDateTime("start_date").ToString("yyyy-MM-dd");
                    enddate = dt[0].GetDateTime("end_date").ToString("yyyy-MM-dd");
                }
            }

            DefineReportGroupRegister reportgroup = new DefineReportGroupRegister();
            // The filter order here is the order the parameters are registered in. The price type
            // defaults to the first option from get_filter_pricetype. The next-task dates default
            // to today, and filter_next defaults to false, so a plain query does not submit a
            // task.
            reportgroup.AddFilter(new[]{
                new DefineReportParam(EnumDefineParam.normal, "filter_begdate1", "上次开始日期", "默认",begdate,null, true),
                new DefineReportParam(EnumDefineParam.normal, "filter_enddate2", "上次结束日期", "默认", enddate, null, true),
                new DefineReportParam(EnumDefineParam.select, "filter_pricetype", "金额类型", "默认", "按结算价", get_filter_pricetype(), true),
                new DefineReportParam(EnumDefineParam.yesno, "filter_zero", "显示本期销售为0的数据", "", false, null, true),
                new DefineReportParam(EnumDefineParam.normal, "filter_1", "", "", "", null, true),
                new DefineReportParam(EnumDefineParam.datetime, "filter_nextbegdate", "下次任务开始日期", "默认",DateTime.Now.ToString("yyyy-MM-dd"), null, true),
                new DefineReportParam(EnumDefineParam.datetime, "filter_nextenddate", "下次任务结束日期", "默认", DateTime.Now.ToString("yyyy-MM-dd"), null, true),
                new DefineReportParam(EnumDefineParam.yesno, "filter_next", "提交任务", "", false, null, true),
            });

            // Each report_query string matches a Query method name below, and the level passed to
            // get_report_fields must be the same one that method uses; otherwise the registered
            // columns and the returned MessageInfo would disagree.
            DefineReportRegister report = new DefineReportRegister();
            report.report_type = EnumDefineReport.table;
            report.AddFields(get_report_fields("1"));
            report.report_query = "Query1";
            report.report_caption = "第一层";
            reportgroup.AddReport(report);

            // The report variable is reused for each level; a fresh DefineReportRegister is
            // created every time because the previous instance has already been handed to
            // AddReport.
            report = new DefineReportRegister();
            report.report_type = EnumDefineReport.table;
            report.AddFields(get_report_fields("2"));
            report.report_query = "Query2";
            report.report_caption = "第二层";
            reportgroup.AddReport(report);

            report = new DefineReportRegister();
            report.report_type = EnumDefineReport.table;
            report.AddFields(get_report_fields("3"));
            report.report_query = "Query3";
            report.report_caption = "第三层";
            reportgroup.AddReport(report);

            report = new DefineReportRegister();
            report.report_type = EnumDefineReport.table;
            report.AddFields(get_report_fields("4"));
            report.report_query = "Query4";
            report.report_caption = "第四层";
            reportgroup.AddReport(report);

            report = new DefineReportRegister();
            report.report_type = EnumDefineReport.table;
            report.AddFields(get_report_fields("5"));
            report.report_query = "Query5";
            report.report_caption = "第五层";
            reportgroup.AddReport(report);

            report = new DefineReportRegister();
            report.report_type = EnumDefineReport.table;
            report.AddFields(get_report_fields("6"));
            report.report_query = "Query6";
            report.report_caption = "第六层";
            reportgroup.AddReport(report);

            // The whole group, filters and six reports, is serialized to JSON as the response
            // data, and the group's Tag is copied onto the result.
            result.Data = JsonHelper.ModelToJson(reportgroup);
            result.Tag = reportgroup.Tag;
            return result;
        }

        #endregion
        /// <summary>
        /// 第一层
        /// </summary>
        public CloudDataEntity Query1()
        {
            CloudDataEntity result = new CloudDataEntity();
            string filter_dtype = self.Get("filter_dtype").Value;

            // check writes into result directly; its return value is the same object, so it is not
            // reassigned.
            check(result);

            // Tag 10 is set only by check after a task was submitted; the query then returns just
            // the "task submitted" message and no field list or data.
            if (result.Tag == 10)
            {
                return result;
            }

            // Sends the level-1 column list, which holds only the 32 shared metric fields, so the
            // client can lay out the returned rows.
            result.MessageInfo = JsonHelper.ModelToJson(get_report_fields("1"));
            using (DbReportStock dbfactory = self.GetDbReportStock())
            {
                DATopicReport dal = new DATopicReport();
                // Data is SQL text, not rows: "select * from " is prefixed to whatever
                // QueryReport1052120 returns for level "1", built from the current filter
                // parameters and store.
                result.Data = "select * from " + dal.QueryReport1052120(dbfactory, self.Params, self.Depot_Id, "1"); //根据报表参数查询
            }
            return result;
        }
        /// <summary>
        /// 第二层
        /// </summary>
        public CloudDataEntity Query2()
        {
            CloudDataEntity result = new CloudDataEntity();
            string filter_dtype = self.Get("filter_dtype").Value;

            // Same flow as Query1, but with level "2", whose columns add the style-type dimension
            // before the metrics.
            check(result);
            if (result.Tag == 10)
            {
                return result;
            }

            result.MessageInfo = JsonHelper.ModelToJson(get_report_fields("2"));
            using (DbReportStock dbfactory = self.GetDbReportStock())
            {
                DATopicReport dal = new DATopicReport();
                result.Data = "select * from " + dal.QueryReport1052120(dbfactory, self.Params, self.Depot_Id, "2"); //根据报表参数查询
            }
            return result;
        }

        /// <summary>
        /// 第三层
        /// </summary>
        public CloudDataEntity Query3()
        {
            CloudDataEntity result = new CloudDataEntity();
            string filter_dtype = self.Get("filter_dtype").Value;
            check(result);
            if (result.Tag == 10)
            {
                return result;
            }
            result.MessageInfo = JsonHelper.ModelToJson(get_report_fields("3"));
            using (DbReportStock dbfactory = self.GetDbReportStock())
            {
                DATopicReport dal = new DATopicReport();
                // Level "3" groups by style type and style positioning, so the DAL is given "3" to
                // match the two dimension columns.
                result.Data = "select * from " + dal.QueryReport1052120(dbfactory, self.Params, self.Depot_Id, "3"); //根据报表参数查询
            }
            return result;
        }

        /// <summary>
        /// 第四层
        /// </summary>
        public CloudDataEntity Query4()
        {
            CloudDataEntity result = new CloudDataEntity();
            // Unlike Query1 to Query3, this method runs check before reading any filter, but the
            // submit-then-return behaviour is the same.
            check(result);
            if (result.Tag == 10)
            {
                return result;
            }
            string filter_dtype = self.Get("filter_dtype").Value;
            result.MessageInfo = JsonHelper.ModelToJson(get_report_fields("4"));
            using (DbReportStock dbfactory = self.GetDbReportStock())
            {
                DATopicReport dal = new DATopicReport();
                // Level "4" adds the style major category as a third dimension; the level string
                // must match the one used for get_report_fields just above.
                result.Data = "select * from " + dal.QueryReport1052120(dbfactory, self.Params, self.Depot_Id, "4"); //根据报表参数查询
            }
            return result;
        }

        /// <summary>
        /// 第五层
        /// </summary>
        public CloudDataEntity Query5()
        {
            CloudDataEntity result = new CloudDataEntity();
            check(result);
            if (result.Tag == 10)
            {
                return result;
            }
            string filter_dtype = self.Get("filter_dtype").Value;
            result.MessageInfo = JsonHelper.ModelToJson(get_report_fields("5"));
            using (DbReportStock dbfactory = self.GetDbReportStock())
            {
                DATopicReport dal = new DATopicReport();
                // Level "5" adds the style minor category, giving four dimension columns ahead of
                // the metrics.
                result.Data = "select * from " + dal.QueryReport1052120(dbfactory, self.Params, self.Depot_Id, "5"); //根据报表参数查询
            }
            return result;
        }

        /// <summary>
        /// 第六层
        /// </summary>
        public CloudDataEntity Query6()
        {
            CloudDataEntity result = new CloudDataEntity();
            check(result);
            if (result.Tag == 10)
            {
                return result;
            }
            string filter_dtype = self.Get("filter_dtype").Value;
            result.MessageInfo = JsonHelper.ModelToJson(get_report_fields("6"));
            using (DbReportStock dbfactory = self.GetDbReportStock())
            {
                DATopicReport dal = new DATopicReport();
                // Level "6" is the finest grouping, down to the individual style number, with five
                // dimension columns.
                result.Data = "select * from " + dal.QueryReport1052120(dbfactory, self.Params, self.Depot_Id, "6"); //根据报表参数查询
            }
            return result;
        }

        /// <summary>
        /// 提交报表计算任务
        /// </summary>
        /// <param name="rt"></param>
        /// <returns></returns>
        private CloudDataEntity check(CloudDataEntity rt)
        {
            // Reads the submit flag and next-task dates from the request parameters defined in
            // GetReportParams; the dates arrive as yyyy-MM-dd text from the datetime filters.
            bool next = self.Get("filter_next").ToBool();
            string begdate = self.Get("filter_nextbegdate").Value;
            string enddate = self.Get("filter_nextenddate").Value;
            // When the flag is false nothing is written, rt is left untouched, and the calling
            // query goes on to build its SQL.
            if (next)
            {
                DATopicReport dal = new DATopicReport();
                using (DbReportStock dbfactory = self.GetDbReportStock())
                {
                    // Saves a new plan with a fresh id for this store under the report code. The
                    // start date gets " 00:00:00" and the end date " 23:59:59", so a task from one
                    // day to the next covers both whole days.
                    dal.insertDepotPlan(dbfactory, self.Params, self.NewId, self.Depot_Id,
                        "1052120", begdate + " 00:00:00",
                        enddate + " 23:59:59");
                }
                // Tag 10 is the signal every Query method checks to stop early, and MessageInfo
                // tells the user the report is being calculated.
                rt.Tag = 10;
                rt.MessageInfo = "任务已提交,报表正在计算中";
            }
            return rt;
        }

        #region 表格字段
        /// <summary>
        /// 表格字段
        /// </summary>
        private List<CloudFieldEntity> get_report_fields(string level)
        {
            // Dimension columns for the level come first, ids from 80000 upward, then the shared
            // metric columns, ids from 100000 upward.
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();

            // Level "1" adds no dimension column, so it returns only the 32 metrics. Any
            // unrecognised level string falls through every branch and gets the same result.
            if (level == "1")
            {
            }
            else if (level == "2")
            {
                // Each deeper level repeats the previous level's dimensions and adds one more. For
                // example, level "4" yields ids 80000 to 80002 plus the 32 metrics, 35 fields in
                // total, and level "6" yields 37.
                list.Add(new CloudFieldEntity(80000, "st_type", "款式种类", 88, "", "", true, false, 0));
            }
            else if (level == "3")
            {
                list.Add(new CloudFieldEntity(80000, "st_type", "款式种类", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80001, "st_pitch", "款式定位", 88, "", "", true, false, 0));
            }
            else if (level == "4")
            {
                list.Add(new CloudFieldEntity(80000, "st_type", "款式种类", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80001, "st_pitch", "款式定位", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80002, "st_dl", "款式大类", 88, "", "", true, false, 0));
            }
            else if (level == "5")
            {
                list.Add(new CloudFieldEntity(80000, "st_type", "款式种类", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80001, "st_pitch", "款式定位", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80002, "st_dl", "款式大类", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80003, "st_xl", "款式小类", 88, "", "", true, false, 0));
            }
            else if (level == "6")
            {
                list.Add(new CloudFieldEntity(80000, "st_type", "款式种类", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80001, "st_pitch", "款式定位", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80002, "st_dl", "款式大类", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80003, "st_xl", "款式小类", 88, "", "", true, false, 0));
                list.Add(new CloudFieldEntity(80004, "styleid", "款式编号", 88, "", "", true, false, 0));
            }
            // All 32 metric fields, ids 100000 to 100031, are appended for every level. Most use
            // width 88; a few longer captions get 90 or 100.
            list.AddRange(new [] {
                new CloudFieldEntity(100000, "timeScope", "查询期间", 88, "", "", true, false, 0),
                new CloudFieldEntity(100001, "saleCount", "销售数量", 88, "", "", true, false, 0),
                new CloudFieldEntity(100002, "saleAmt", "销售金额", 88, "", "", true, false, 0),
                new CloudFieldEntity(100003, "saleBillCount", "成交笔数", 88, "", "", true, false, 0),
                new CloudFieldEntity(100004, "customerPrice", "客单价", 90, "", "", true, false, 0),
                new CloudFieldEntity(100005, "unitPrice", "件单价", 88, "", "", true, false, 0),
                new CloudFieldEntity(100006, "completeRate", "成交率", 88, "", "", true, false, 0),
                new CloudFieldEntity(100007, "connectRate", "连带率", 88, "", "", true, false, 0),
                new CloudFieldEntity(100008, "discountRate", "折扣率", 88, "", "", true, false, 0),
                new CloudFieldEntity(100009, "saleOutRate", "售罄率", 88, "", "", true, false, 0),
                new CloudFieldEntity(100010, "inSaleRate", "存销比率", 88, "", "", true, false, 0),

                new CloudFieldEntity(100011, "consumeRate", "消化率", 88, "", "", true, false, 0),
                new CloudFieldEntity(100012, "stockRate", "库存率", 88, "", "", true, false, 0),
                new CloudFieldEntity(100013, "turnPeriod", "周转期", 88, "", "", true, false, 0),
                new CloudFieldEntity(100014, "profitRate", "毛利率", 88, "", "", true, false, 0),
                new CloudFieldEntity(100015, "curVipCount", "累计会员", 88, "", "", true, false, 0),
                new CloudFieldEntity(100016, "newVipCount", "新增会员", 88, "", "", true, false, 0),
                new CloudFieldEntity(100017, "vipSaleRate", "会员销售占比", 88, "", "", true, false, 0),
                new CloudFieldEntity(100018, "newVipSaleRate", "新会员销售占比", 100, "", "", true, false, 0),
                new CloudFieldEntity(100019, "oldVipSaleRate", "老会员销售占比", 100, "", "", true, false, 0),
                new CloudFieldEntity(100020, "oldVipBackRate", "回头率", 88, "", "", true, false, 0),
                new CloudFieldEntity(100021, "customerCount", "客流量", 88, "", "", true, false, 0),
                new CloudFieldEntity(100022, "proportionRate", "坪效", 88, "", "", true, false, 0),
                new CloudFieldEntity(100023, "empRate", "人效", 88, "", "", true, false, 0),
                new CloudFieldEntity(100024, "stockCount", "库存数量", 88, "", "", true, false, 0),
                new CloudFieldEntity(100025, "stockAmt", "库存金额", 88, "", "", true, false, 0),
                new CloudFieldEntity(100026, "curRoadCount", "当前在途数量", 100, "", "", true, false, 0),
                new CloudFieldEntity(100027, "inStockCountRate", "占总库存数量比", 100, "", "", true, false, 0),
                new CloudFieldEntity(100028, "inStockAmtRate", "占总库存金额比", 100, "", "", true, false, 0),
                new CloudFieldEntity(100029, "styleCount", "款数", 88, "", "", true, false, 0),
                new CloudFieldEntity(100030, "styleRate", "占总款比", 88, "", "", true, false, 0),
                new CloudFieldEntity(100031, "colorCount", "色数", 88, "", "", true, false, 0)
            });

            return list;
        }
        #endregion
        /// <summary>
        /// 金额类型
        /// </summary>
        /// <returns></returns>
        private DbArray get_filter_pricetype()
        {
            // Supplies the two options for the price-type select filter, each as a DbObject with a
            // "value" key. The filter's default text must equal one of these values.
            DbArray array = new DbArray();
            array.Add(new DbObject("value", "按结算价"));
            array.Add(new DbObject("value", "按实销价"));
            return array;
        }
    }
}
