/*
 * Defines a six-level store target analysis report: one entry point describes the filters and the
 * six listing reports, and six query methods return data for each level. GetReportParams fills the
 * "last" date filters from the latest stored plan for the current depot and registers each level
 * against a query method named Query1 to Query6. Each QueryN first runs check. If the submit box
 * is ticked, check stores a new plan and the query stops there; otherwise it returns that level's
 * column definitions and a select statement built by DATopicReport. The column names built for
 * levels 3 and 6 must match the names in getFiledNames, because both derive them from the same
 * lookup lists.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RENVAREX.DefineReport.BusinessLogic
{
   [ApiAttr("主题报表-店铺目标分析")]
   public class BLTopicDepotTargetAnalyze : BaseBusiness
    {
       /// <summary>
       /// Builds the report description that the client uses to draw the filter panel and the six
       /// result tabs; the filter names registered here are the keys that check and the query
       /// methods later read through this.self.Get.
       /// </summary>
       [ApiAttr("report.topic.target.analyze","主题报表-店铺目标分析")]
       public CloudDataEntity GetReportParams()
       {
           // Both date strings stay empty when the depot has no stored plan, so the two "last"
           // filters then show blank defaults.
           CloudDataEntity r = new CloudDataEntity();
           string last_begdate = "";
           string last_enddate = "";

           DATopicReport da = new DATopicReport();
           // The connection is disposed before the filters are built, so no database handle is
           // held during the serialization below.
           using (var f = this.self.GetDbReportStock())
           {
               // Only the first returned row is read, so whichever plan DATopicReport returns
               // first supplies the displayed period.
               DbArray plan = da.getDepotPlan(f, this.self.Depot_Id, "1052121");
               if (plan != null && plan.Count > 0)
               {
                   // Dates are formatted as yyyy-MM-dd to match the format used for the two date
                   // filters defined below.
                   last_begdate = plan[0].GetDateTime("start_date").ToString("yyyy-MM-dd");
                   last_enddate = plan[0].GetDateTime("end_date").ToString("yyyy-MM-dd");
               }
           }



           // The group collects the filters and every level's report, and it is serialized as a
           // whole at the end of the method.
           DefineReportGroupRegister rg = new DefineReportGroupRegister();
           // Filter order here is display order. The names filter_next, filter_nextbegdate and
           // filter_nextenddate must stay in step with check, which reads them by these exact
           // strings. Both next-task dates default to today's date. The price type default must
           // equal one of the values from get_filter_pricetype.
           rg.AddFilter(
              new DefineReportParam[]{
               new DefineReportParam(EnumDefineParam.String,"filter_begdate1","上次开始日期","默认",last_begdate,null,true),
               new DefineReportParam(EnumDefineParam.String,"filter_enddate2","上次结束日期","默认",last_enddate,null,true),
               new DefineReportParam(EnumDefineParam.SelectString,"filter_pricetype","金额类型","默认","按结算价",this.get_filter_pricetype(),true),
                new DefineReportParam(EnumDefineParam.String,"filter_1","","","",null,true),
               new DefineReportParam(EnumDefineParam.Date,"filter_nextbegdate","下次任务开始日期","默认",DateTime.Now.ToString("yyyy-MM-dd"),null,true),
               new DefineReportParam(EnumDefineParam.Date,"filter_nextenddate","下次任务结束日期","默认",DateTime.Now.ToString("yyyy-MM-dd"),null,true),
               new DefineReportParam(EnumDefineParam.Check,"filter_next","提交任务","",false,null,true)
      }
          );
           //第一层
           DefineReportRegister reg = new DefineReportRegister();
           // Each level is a separate listing whose report_query names the method that serves it.
           // Renaming Query1 without changing this string would break the link between tab and
           // data.
           reg.report_type = EnumDefineReport.Listing;
           // The same get_report_fields call is repeated in Query1, so the registered columns and
           // the columns returned with the data stay the same.
           reg.AddFields(this.get_report_fields("1"));
           reg.report_query = "Query1";
           reg.report_caption = "第一层";
           rg.AddReport(reg);
           //第二层
           reg = new DefineReportRegister();
           reg.report_type = EnumDefineReport.Listing;
           reg.AddFields(this.get_report_fields("2"));
           reg.report_query = "Query2";
           reg.report_caption = "第二层";
           rg.AddReport(reg);
           //第三层
           reg = new DefineReportRegister();
           reg.report_type = EnumDefineReport.Listing;
           reg.AddFields(this.get_report_fields("3"));
           reg.report_query = "Query3";
           reg.report_caption = "第三层";
           rg.AddReport(reg);
           //第四层
           reg = new DefineReportRegister();
           reg.report_type = EnumDefineReport.Listing;
           reg.AddFields(this.get_report_fields("4"));
           reg.report_query = "Query4";
           reg.report_caption = "第四层";
           rg.AddReport(reg);
           //第五层
           reg = new DefineReportRegister();
           reg.report_type = EnumDefineReport.Listing;
           reg.AddFields(this.get_report_fields("5"));
           reg.report_query = "Query5";
           reg.report_caption = "第五层";
           rg.AddReport(reg);
           //第六层
           reg = new DefineReportRegister();
           reg.report_type = EnumDefineReport.Listing;
           reg.AddFields(this.get_report_fields("6"));
           reg.report_query = "Query6";
           reg.report_caption = "第六层";
           rg.AddReport(reg);

           // The serialized group goes into Data, and its Tag is copied so the caller sees the
           // same status the group carries.
           r.Data = JsonHelper.ModelToJson(rg);
           r.Tag = rg.Tag;
           return r;
       }

       /// <summary>
       /// Serves level 1. The order matters: check may write a plan and set Tag to 10, and in that
       /// case the method returns at once without building any query.
       /// </summary>
       public CloudDataEntity Query1()
       {
           CloudDataEntity r = new CloudDataEntity();
           // date_type is read but not used in the rest of the method.
           string date_type = this.self.Get("filter_dtype").Value;
           this.check(r);
           if (r.Tag == 10) return r;

           // The column definitions travel in MessageInfo next to the SQL in Data, so the client
           // can label the result columns without calling GetReportParams again.
           r.MessageInfo = JsonHelper.ModelToJson(this.get_report_fields("1"));

           // The statement returned is the text "select * from " followed by whatever
           // QueryReport1052121 produces for level "1". The last argument is empty because level 1
           // has no columns built from lookups.
           using (DbReportStock f = this.self.GetDbReportStock())
           {
               DATopicReport da = new DATopicReport();
               r.Data = "select * from " + da.QueryReport1052121(f, this.self.Params, this.self.Depot_Id, "1","");
           }
           return r;
       }
       /// <summary>
       /// Same flow as Query1 for level "2", whose columns add member and non-member contribution
       /// figures.
       /// </summary>
       public CloudDataEntity Query2()
       {
           CloudDataEntity r = new CloudDataEntity();
           string date_type = this.self.Get("filter_dtype").Value;
           this.check(r);
           if (r.Tag == 10) return r;

           r.MessageInfo = JsonHelper.ModelToJson(this.get_report_fields("2"));

           using (DbReportStock f = this.self.GetDbReportStock())
           {
               DATopicReport da = new DATopicReport();
               r.Data = "select * from " + da.QueryReport1052121(f, this.self.Params, this.self.Depot_Id, "2", "");
               
           }
           return r;
       }
       /// <summary>
       /// Level 3 is one of the two levels whose columns depend on lookup data, so getFiledNames
       /// passes the generated column list into the query builder. It must produce the same names
       /// that get_report_fields("3") registers.
       /// </summary>
       public CloudDataEntity Query3()
       {
           CloudDataEntity r = new CloudDataEntity();
           string date_type = this.self.Get("filter_dtype").Value;
           this.check(r);
           if (r.Tag == 10) return r;

           r.MessageInfo = JsonHelper.ModelToJson(this.get_report_fields("3"));

           using (DbReportStock f = this.self.GetDbReportStock())
           {
               DATopicReport da = new DATopicReport();
               r.Data = "select * from " + da.QueryReport1052121(f, this.self.Params, this.self.Depot_Id, "3", this.getFiledNames());

           }
           return r;
       }
       /// <summary>
       /// Same flow for level "4". Here check runs before the unused date_type read, so a submitted
       /// task returns before any filter is read.
       /// </summary>
       public CloudDataEntity Query4()
       {
           CloudDataEntity r = new CloudDataEntity();
           this.check(r);
           if (r.Tag == 10) return r;

           string date_type = this.self.Get("filter_dtype").Value;

           r.MessageInfo = JsonHelper.ModelToJson(this.get_report_fields("4"));

           using (DbReportStock f = this.self.GetDbReportStock())
           {
               DATopicReport da = new DATopicReport();
               r.Data = "select * from " + da.QueryReport1052121(f, this.self.Params, this.self.Depot_Id, "4", "");
               
           }

           return r;
       }
       /// <summary>
       /// Serves level "5", the per-employee counterpart of level 2's contribution columns.
       /// </summary>
       public CloudDataEntity Query5()
       {
           CloudDataEntity r = new CloudDataEntity();
           this.check(r);
           if (r.Tag == 10) return r;

           string date_type = this.self.Get("filter_dtype").Value;

           r.MessageInfo = JsonHelper.ModelToJson(this.get_report_fields("5"));

           using (DbReportStock f = this.self.GetDbReportStock())
           {
               DATopicReport da = new DATopicReport();
               r.Data = "select * from " + da.QueryReport1052121(f, this.self.Params, this.self.Depot_Id, "5", "");

           }
           return r;
       }
       /// <summary>
       /// Serves level "6", which pairs the employee columns with the same lookup-driven column
       /// list as level 3, so it too passes getFiledNames.
       /// </summary>
       public CloudDataEntity Query6()
       {
           CloudDataEntity r = new CloudDataEntity();
           this.check(r);
           if (r.Tag == 10) return r;

           string date_type = this.self.Get("filter_dtype").Value;

           r.MessageInfo = JsonHelper.ModelToJson(this.get_report_fields("6"));

           using (DbReportStock f = this.self.GetDbReportStock())
           {
               DATopicReport da = new DATopicReport();
               r.Data = "select * from " + da.QueryReport1052121(f, this.self.Params, this.self.Depot_Id, "6", this.getFiledNames());

           }
           return r;
       }


       /// <summary>
       /// Shared gate for all six queries. It changes the entity passed in rather than a new one,
       /// and the same object is returned. Tag 10 is the signal each QueryN checks to stop early.
       /// </summary>
       private CloudDataEntity check(CloudDataEntity rt)
       {
           // With the box unticked nothing is written, and rt comes back unchanged with its
           // default Tag.
           bool next = this.self.Get("filter_next").ToBool();
           string nextbegdate = this.self.Get("filter_nextbegdate").Value;
           string nextenddate = this.self.Get("filter_nextenddate").Value;

           if (next == true)
           {
               DATopicReport da = new DATopicReport();
               using (var f = this.self.GetDbReportStock())
               {
                   // The two dates are widened to whole days: a start day D is stored as D
                   // 00:00:00 and an end day E as E 23:59:59, so the plan covers both end days in
                   // full. The plan gets a fresh id from this.self.NewId and the same report code
                   // that GetReportParams uses to read plans back.
                   da.insertDepotPlan(f, this.self.Params, this.self.NewId, this.self.Depot_Id, "1052121", nextbegdate + " 00:00:00", nextenddate + " 23:59:59");
               }
               // Setting Tag to 10 and a status message replaces the normal result, so the client
               // shows the message instead of a grid.
               rt.Tag = 10;
               rt.MessageInfo = "任务已提交,报表正在计算中";
           }
           return rt;
       }

       /// <summary>
       /// Returns the column list for one level, as a string from "1" to "6". Any other value falls
       /// through every branch and returns an empty list. The constructor arguments used here are a
       /// numeric id, the column name, the caption, the width (88, or 100 for two wider columns),
       /// and a group header such as a time window or lookup name.
       /// </summary>
       private List<CloudFieldEntity> get_report_fields(string level)
       {
           List<CloudFieldEntity> fs = new List<CloudFieldEntity>();

           // Level 1 is store-wide: a period column, then target, sales and completion-rate
           // triples for yesterday, the full year, a time span, and rolling windows of 3 to 90
           // days.
           if (level == "1")
           {
               fs.Add(new CloudFieldEntity(80000, "期间", "期间", 88, "", "", true, false,0));
               fs.Add(new CloudFieldEntity(80001, "昨日计划金额", "销售目标", 88, "昨日", "", true, false,0));
               fs.Add(new CloudFieldEntity(80002, "昨日销售金额", "销售金额", 88, "昨日", "", true, false,0));
               fs.Add(new CloudFieldEntity(80003, "昨日完成率", "完成率", 88, "昨日", "", true, false,0));
               fs.Add(new CloudFieldEntity(80004, "全年计划金额", "销售目标", 88, "全年", "", true, false,0));
               fs.Add(new CloudFieldEntity(80005, "全年销售金额", "销售金额", 88, "全年", "", true, false,0));
               fs.Add(new CloudFieldEntity(80006, "全年完成率", "完成率", 88, "全年", "", true, false,0));
               // The time-span triple reuses ids 80004 to 80006 from the full-year triple. The
               // names and captions still differ, so the second and fifth arguments are what tell
               // them apart.
               fs.Add(new CloudFieldEntity(80004, "时间段计划金额", "销售目标", 88, "时间段", "", true, false,0));
               fs.Add(new CloudFieldEntity(80005, "时间段销售金额", "销售金额", 88, "时间段", "", true, false,0));
               fs.Add(new CloudFieldEntity(80006, "时间段完成率", "完成率", 88, "时间段", "", true, false,0));
               // The rolling windows continue the numbering from 80007, three ids per window,
               // ending at 80027 for the 90-day triple.
               fs.Add(new CloudFieldEntity(80007, "近3天计划金额", "销售目标", 88, "近3天", "", true, false,0));
               fs.Add(new CloudFieldEntity(80008, "近3天销售金额", "销售金额", 88, "近3天", "", true, false,0));
               fs.Add(new CloudFieldEntity(80009, "近3天完成率", "完成率", 88, "近3天", "", true, false,0));
               fs.Add(new CloudFieldEntity(80010, "近7天计划金额", "销售目标", 88, "近7天", "", true, false,0));
               fs.Add(new CloudFieldEntity(80011, "近7天销售金额", "销售金额", 88, "近7天", "", true, false,0));
               fs.Add(new CloudFieldEntity(80012, "近7天完成率", "完成率", 88, "近7天", "", true, false,0));
               fs.Add(new CloudFieldEntity(80013, "近15天计划金额", "销售目标", 88, "近15天", "", true, false,0));
               fs.Add(new CloudFieldEntity(80014, "近15天销售金额", "销售金额", 88, "近15天", "", true, false,0));
               fs.Add(new CloudFieldEntity(80015, "近15天完成率", "完成率", 88, "近15天", "", true, false,0));
               fs.Add(new CloudFieldEntity(80016, "近30天计划金额", "销售目标", 88, "近30天", "", true, false,0));
               fs.Add(new CloudFieldEntity(80017, "近30天销售金额", "销售金额", 88, "近30天", "", true, false,0));
               fs.Add(new CloudFieldEntity(80018, "近30天完成率", "完成率", 88, "近30天", "", true, false,0));
               fs.Add(new CloudFieldEntity(80019, "近45天计划金额", "销售目标", 88, "近45天", "", true, false,0));
               fs.Add(new CloudFieldEntity(80020, "近45天销售金额", "销售金额", 88, "近45天", "", true, false,0));
               fs.Add(new CloudFieldEntity(80021, "近45天完成率", "完成率", 88, "近45天", "", true, false,0));
               fs.Add(new CloudFieldEntity(80022, "近60天计划金额", "销售目标", 88, "近60天", "", true, false,0));
               fs.Add(new CloudFieldEntity(80023, "近60天销售金额", "销售金额", 88, "近60天", "", true, false,0));
               fs.Add(new CloudFieldEntity(80024, "近60天完成率", "完成率", 88, "近60天", "", true, false,0));
               fs.Add(new CloudFieldEntity(80025, "近90天计划金额", "销售目标", 88, "近90天", "", true, false,0));
               fs.Add(new CloudFieldEntity(80026, "近90天销售金额", "销售金额", 88, "近90天", "", true, false,0));
               fs.Add(new CloudFieldEntity(80027, "近90天完成率", "完成率", 88, "近90天", "", true, false,0));
           }
           else if (level == "2")
           {
               // Level 2 keeps the first ten level-1 columns and then adds the contribution-source
               // group instead of the rolling windows.
               fs.Add(new CloudFieldEntity(80000, "期间", "期间", 88, "", "", true, false,0));
               fs.Add(new CloudFieldEntity(80001, "昨日计划金额", "销售目标", 88, "昨日", "", true, false,0));
               fs.Add(new CloudFieldEntity(80002, "昨日销售金额", "销售金额", 88, "昨日", "", true, false,0));
               fs.Add(new CloudFieldEntity(80003, "昨日完成率", "完成率", 88, "昨日", "", true, false,0));
               fs.Add(new CloudFieldEntity(80004, "全年计划金额", "销售目标", 88, "全年", "", true, false,0));
               fs.Add(new CloudFieldEntity(80005, "全年销售金额", "销售金额", 88, "全年", "", true, false,0));
               fs.Add(new CloudFieldEntity(80006, "全年完成率", "完成率", 88, "全年", "", true, false,0));
               fs.Add(new CloudFieldEntity(80004, "时间段计划金额", "销售目标", 88, "时间段", "", true, false,0));
               fs.Add(new CloudFieldEntity(80005, "时间段销售金额", "销售金额", 88, "时间段", "", true, false,0));
               fs.Add(new CloudFieldEntity(80006, "时间段完成率", "完成率", 88, "时间段", "", true, false,0));
               // The eight contribution columns are amount and share pairs for non-members,
               // members, new members and old members, all under one group header.
               fs.Add(new CloudFieldEntity(80007, "noVipSaleAmt", "非会员贡献额", 88, "贡献来源", "", true, false,0));
               fs.Add(new CloudFieldEntity(80008, "noVipSaleRate", "非会员占比", 88, "贡献来源", "", true, false,0));
               fs.Add(new CloudFieldEntity(80009, "vipSaleAmt", "会员贡献额", 88, "贡献来源", "", true, false,0));
               fs.Add(new CloudFieldEntity(80010, "vipSaleRate", "会员占比", 88, "贡献来源", "", true, false,0));
               fs.Add(new CloudFieldEntity(80011, "newVipSaleAmt", "新会员贡献额", 88, "贡献来源", "", true, false,0));
               // The two share columns for new and old members are 100 wide instead of 88, likely
               // to fit their longer captions.
               fs.Add(new CloudFieldEntity(80012, "newVipSaleRate", "新会员贡献占比", 100, "贡献来源", "", true, false,0));
               fs.Add(new CloudFieldEntity(80013, "oldVipSaleAmt", "老会员贡献额", 88, "贡献来源", "", true, false,0));
               fs.Add(new CloudFieldEntity(80014, "oldVipSaleRate", "老会员贡献占比", 100, "贡献来源", "", true, false,0));
               
           }
           else
           {
               // Levels 3 to 6 are handled in this nested branch; levels 3 and 6 build columns
               // from lookup data at run time.
               if (level == "3")
               {
                   // Level 3 opens with the same ten fixed columns as levels 1 and 2.
                   fs.Add(new CloudFieldEntity(80000, "期间", "期间", 88, "", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80001, "昨日计划金额", "销售目标", 88, "昨日", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80002, "昨日销售金额", "销售金额", 88, "昨日", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80003, "昨日完成率", "完成率", 88, "昨日", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80004, "全年计划金额", "销售目标", 88, "全年", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80005, "全年销售金额", "销售金额", 88, "全年", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80006, "全年完成率", "完成率", 88, "全年", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80004, "时间段计划金额", "销售目标", 88, "时间段", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80005, "时间段销售金额", "销售金额", 88, "时间段", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80006, "时间段完成率", "完成率", 88, "时间段", "", true, false,0));
                   // Three lookup lists are read, keyed by the codes passed to getLookSub. Each
                   // entry's "name" becomes a column group with quantity, amount and share
                   // columns.
                   DATopicReport da = new DATopicReport();
                   DbArray subinfo1003 = new DbArray();
                  
                   DbArray subinfo1007 = new DbArray();
                   
                   DbArray subinfo1017 = new DbArray();

                   // The lookups come from the base database (GetDbBase), not the report database
                   // used by the queries. The connection is closed before the loops run.
                   using (DbBase f = this.self.GetDbBase())
                   {
                        subinfo1003 = da.getLookSub(f,"1003");

                        subinfo1007 = da.getLookSub(f, "1007");

                        subinfo1017 = da.getLookSub(f, "1017");
                   }
                   // The loop is 1-based only so the id arithmetic reads as offsets; entry i is
                   // read at index i - 1. With an entry named A at i = 1, the ids are 80007, 80008
                   // and 80009 and the names are A_1003数量, A_1003金额 and A_1003占比. An empty lookup
                   // adds no columns.
                   for (int i = 1; i <= subinfo1003.Count; i++)
                   {
                       string n = subinfo1003[i - 1].GetString("name");
                       fs.Add(new CloudFieldEntity(80006 + (i - 1) * 3 + 1, n + "_1003数量", "销售数量", 88, n, "", true, false,0));
                       
                       fs.Add(new CloudFieldEntity(80006 + (i - 1) * 3 + 2, n + "_1003金额", "销售金额", 88, n, "", true, false,0));

                       fs.Add(new CloudFieldEntity(80006 + (i - 1) * 3 + 3, n + "_1003占比", "销售占比", 88, n, "", true, false,0));
                   }
                   // Ids for this second lookup start from 80006 plus the count of the first
                   // lookup. The names carry the _1007 suffix, so an entry that appears in more
                   // than one lookup still gets distinct column names.
                   for (int i = 1; i <= subinfo1007.Count; i++)
                   {
                       string n = subinfo1007[i - 1].GetString("name");
                       fs.Add(new CloudFieldEntity(80006 + subinfo1003.Count + (i - 1) * 3 + 1, n + "_1007数量", "销售数量", 88, n, "", true, false,0));

                       fs.Add(new CloudFieldEntity(80006 + subinfo1003.Count + (i - 1) * 3 + 2, n + "_1007金额", "销售金额", 88, n, "", true, false,0));

                       fs.Add(new CloudFieldEntity(80006 + subinfo1003.Count + (i - 1) * 3 + 3, n + "_1007占比", "销售占比", 88, n, "", true, false,0));
                   }
                   // The third lookup's ids are offset by the counts of both earlier lists. The
                   // _1017 suffix keeps its names apart from the other two groups.
                   for (int i = 1; i <= subinfo1017.Count; i++)
                   {
                       string n = subinfo1017[i - 1].GetString("name");
                       fs.Add(new CloudFieldEntity(80006 + subinfo1003.Count + subinfo1007.Count + (i - 1) * 3 + 1, n + "_1017数量", "销售数量", 88, n, "", true, false,0));

                       fs.Add(new CloudFieldEntity(80006 + subinfo1003.Count + subinfo1007.Count + (i - 1) * 3 + 2, n + "_1017金额", "销售金额", 88, n, "", true, false,0));

                       fs.Add(new CloudFieldEntity(80006 + subinfo1003.Count + subinfo1007.Count + (i - 1) * 3 + 3, n + "_1017占比", "销售占比", 88, n, "", true, false,0));
                   }              
               }
               else if (level == "4")
               {
                   // Levels 4 to 6 are per employee. They put employee code and name and the
                   // period at ids 70000 to 70002, ahead of a rank column, and the fixed columns
                   // follow.
                   fs.Add(new CloudFieldEntity(70000, "emp_code", "导购编号", 88, "", "", true, false,0));
                   fs.Add(new CloudFieldEntity(70001, "emp_name", "导购名称", 88, "", "", true, false,0));
                   fs.Add(new CloudFieldEntity(70002, "期间", "期间", 88, "", "", true, false,0));
                   // The rank column takes id 80000, which the store-level layouts use for the
                   // period, since the period here has moved to 70002.
                   fs.Add(new CloudFieldEntity(80000, "rankno", "排名", 88, "", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80001, "昨日计划金额", "销售目标", 88, "昨日", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80002, "昨日销售金额", "销售金额", 88, "昨日", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80003, "昨日完成率", "完成率", 88, "昨日", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80004, "全年计划金额", "销售目标", 88, "全年", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80005, "全年销售金额", "销售金额", 88, "全年", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80006, "全年完成率", "完成率", 88, "全年", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80004, "时间段计划金额", "销售目标", 88, "时间段", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80005, "时间段销售金额", "销售金额", 88, "时间段", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80006, "时间段完成率", "完成率", 88, "时间段", "", true, false,0));


                   // From here level 4 repeats level 1's rolling 3 to 90 day triples with the same
                   // ids and names, so the two layouts differ only in the leading employee and
                   // rank columns.
                   fs.Add(new CloudFieldEntity(80007, "近3天计划金额", "销售目标", 88, "近3天", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80008, "近3天销售金额", "销售金额", 88, "近3天", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80009, "近3天完成率", "完成率", 88, "近3天", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80010, "近7天计划金额", "销售目标", 88, "近7天", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80011, "近7天销售金额", "销售金额", 88, "近7天", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80012, "近7天完成率", "完成率", 88, "近7天", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80013, "近15天计划金额", "销售目标", 88, "近15天", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80014, "近15天销售金额", "销售金额", 88, "近15天", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80015, "近15天完成率", "完成率", 88, "近15天", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80016, "近30天计划金额", "销售目标", 88, "近30天", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80017, "近30天销售金额", "销售金额", 88, "近30天", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80018, "近30天完成率", "完成率", 88, "近30天", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80019, "近45天计划金额", "销售目标", 88, "近45天", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80020, "近45天销售金额", "销售金额", 88, "近45天", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80021, "近45天完成率", "完成率", 88, "近45天", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80022, "近60天计划金额", "销售目标", 88, "近60天", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80023, "近60天销售金额", "销售金额", 88, "近60天", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80024, "近60天完成率", "完成率", 88, "近60天", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80025, "近90天计划金额", "销售目标", 88, "近90天", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80026, "近90天销售金额", "销售金额", 88, "近90天", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80027, "近90天完成率", "完成率", 88, "近90天", "", true, false,0));
               }
               else if (level == "5")
               {
                   // Level 5 is level 2's layout with the same four leading employee and rank
                   // columns added in front.
                   fs.Add(new CloudFieldEntity(70000, "emp_code", "导购编号", 88, "", "", true, false,0));
                   fs.Add(new CloudFieldEntity(70001, "emp_name", "导购名称", 88, "", "", true, false,0));
                   fs.Add(new CloudFieldEntity(70002, "期间", "期间", 88, "", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80000, "rankno", "排名", 88, "", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80001, "昨日计划金额", "销售目标", 88, "昨日", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80002, "昨日销售金额", "销售金额", 88, "昨日", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80003, "昨日完成率", "完成率", 88, "昨日", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80004, "全年计划金额", "销售目标", 88, "全年", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80005, "全年销售金额", "销售金额", 88, "全年", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80006, "全年完成率", "完成率", 88, "全年", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80004, "时间段计划金额", "销售目标", 88, "时间段", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80005, "时间段销售金额", "销售金额", 88, "时间段", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80006, "时间段完成率", "完成率", 88, "时间段", "", true, false,0));
                   // The contribution columns match level 2 in id, name and width, so any change
                   // to one layout usually has to be made in both.
                   fs.Add(new CloudFieldEntity(80007, "noVipSaleAmt", "非会员贡献额", 88, "贡献来源", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80008, "noVipSaleRate", "非会员占比", 88, "贡献来源", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80009, "vipSaleAmt", "会员贡献额", 88, "贡献来源", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80010, "vipSaleRate", "会员占比", 88, "贡献来源", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80011, "newVipSaleAmt", "新会员贡献额", 88, "贡献来源", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80012, "newVipSaleRate", "新会员贡献占比", 100, "贡献来源", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80013, "oldVipSaleAmt", "老会员贡献额", 88, "贡献来源", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80014, "oldVipSaleRate", "老会员贡献占比", 100, "贡献来源", "", true, false,0));
               
               }
               else if (level == "6")
               {
                   // Level 6 is level 3's layout with the employee and rank columns added in
                   // front.
                   fs.Add(new CloudFieldEntity(70000, "emp_code", "导购编号", 88, "", "", true, false,0));
                   fs.Add(new CloudFieldEntity(70001, "emp_name", "导购名称", 88, "", "", true, false,0));
                   fs.Add(new CloudFieldEntity(70002, "期间", "期间", 88, "", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80000, "rankno", "排名", 88, "", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80001, "昨日计划金额", "销售目标", 88, "昨日", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80002, "昨日销售金额", "销售金额", 88, "昨日", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80003, "昨日完成率", "完成率", 88, "昨日", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80004, "全年计划金额", "销售目标", 88, "全年", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80005, "全年销售金额", "销售金额", 88, "全年", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80006, "全年完成率", "完成率", 88, "全年", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80004, "时间段计划金额", "销售目标", 88, "时间段", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80005, "时间段销售金额", "销售金额", 88, "时间段", "", true, false,0));
                   fs.Add(new CloudFieldEntity(80006, "时间段完成率", "完成率", 88, "时间段", "", true, false,0));
                   // This repeats the three lookups and column loops from level 3. The column
                   // names must stay identical to those from getFiledNames, which Query6 passes
                   // into the query builder.
                   DATopicReport da = new DATopicReport();
                   DbArray subinfo1003 = new DbArray();

                   DbArray subinfo1007 = new DbArray();

                   DbArray subinfo1017 = new DbArray();

                   // A separate base-database connection is opened just for these lookups, as in
                   // level 3.
                   using (DbBase f = this.self.GetDbBase())
                   {
                       subinfo1003 = da.getLookSub(f, "1003");
                       subinfo1007 = da.getLookSub(f, "1007");
                       subinfo1017 = da.getLookSub(f, "1017");
                   }
                   // Same id and name scheme as the level 3 loops, so level 3 and level 6 have
                   // identical lookup-driven columns.
                   for (int i = 1; i <= subinfo1003.Count; i++)
                   {
                       string n = subinfo1003[i - 1].GetString("name");
                       fs.Add(new CloudFieldEntity(80006 + (i - 1) * 3 + 1, n + "_1003数量", "销售数量", 88, n, "", true, false,0));

                       fs.Add(new CloudFieldEntity(80006 + (i - 1) * 3 + 2, n + "_1003金额", "销售金额", 88, n, "", true, false,0));

                       fs.Add(new CloudFieldEntity(80006 + (i - 1) * 3 + 3, n + "_1003占比", "销售占比", 88, n, "", true, false,0));
                   }
                   for (int i = 1; i <= subinfo1007.Count; i++)
                   {
                       string n = subinfo1007[i - 1].GetString("name");
                       fs.Add(new CloudFieldEntity(80006 + subinfo1003.Count + (i - 1) * 3 + 1, n + "_1007数量", "销售数量", 88, n, "", true, false,0));

                       fs.Add(new CloudFieldEntity(80006 + subinfo1003.Count + (i - 1) * 3 + 2, n + "_1007金额", "销售金额", 88, n, "", true, false,0));

                       fs.Add(new CloudFieldEntity(80006 + subinfo1003.Count + (i - 1) * 3 + 3, n + "_1007占比", "销售占比", 88, n, "", true, false,0));
                   }
                   for (int i = 1; i <= subinfo1017.Count; i++)
                   {
                       string n = subinfo1017[i - 1].GetString("name");
                       fs.Add(new CloudFieldEntity(80006 + subinfo1003.Count + subinfo1007.Count + (i - 1) * 3 + 1, n + "_1017数量", "销售数量", 88, n, "", true, false,0));

                       fs.Add(new CloudFieldEntity(80006 + subinfo1003.Count + subinfo1007.Count + (i - 1) * 3 + 2, n + "_1017金额", "销售金额", 88, n, "", true, false,0));

                       fs.Add(new CloudFieldEntity(80006 + subinfo1003.Count + subinfo1007.Count + (i - 1) * 3 + 3, n + "_1017占比", "销售占比", 88, n, "", true, false,0));
                   }
               }
           
           }
           // Levels with no branch, and any unknown level string, return the list empty.
           return fs;

       }

       /// <summary>
       /// Supplies the choices for the price type filter; the default passed in GetReportParams
       /// must equal one of these values.
       /// </summary>
       private DbArray get_filter_pricetype()
       {
           DbArray array = new DbArray();
           // Each option is a DbObject with one "value" key, which the SelectString filter uses as
           // its option list.
           array.Add(new DbObject("value", "按结算价"));
           array.Add(new DbObject("value", "按实销价"));
           return array;
       }

       /// <summary>
       /// Builds the comma-separated list of lookup-driven column names for Query3 and Query6. It
       /// reads the same three lookups in the same order as get_report_fields, so both produce the
       /// same names.
       /// </summary>
       private string getFiledNames()
       {
           DATopicReport da = new DATopicReport();
           DbArray subinfo1003 = new DbArray();

           DbArray subinfo1007 = new DbArray();

           DbArray subinfo1017 = new DbArray();

           // The list starts empty and stays empty when all three lookups return no rows.
           string its = "";

           // The lookups use the base database, like get_report_fields, and the connection is
           // closed before the string is built.
           using (DbBase f = this.self.GetDbBase())
           {

               subinfo1003 = da.getLookSub(f, "1003");

               subinfo1007 = da.getLookSub(f, "1007");

               subinfo1017 = da.getLookSub(f, "1017");
           }


           // For the first lookup, commas go between entries only (i < Count), so two entries A
           // and B give A_1003数量,A_1003金额,A_1003占比,B_1003数量,B_1003金额,B_1003占比 with no trailing
           // comma.
           for (int i = 1; i <= subinfo1003.Count; i++)
           {
               string n = subinfo1003[i - 1].GetString("name");
               its = its + n + "_1003数量," +n + "_1003金额," +n + "_1003占比";

               if (i < subinfo1003.Count)
               {
                   its = its + ",";
               }

           }
           // The later lookups add a leading comma only when the string is already non-empty. With
           // no 1003 entries, the first 1007 entry therefore starts the list with no stray comma.
           for (int i = 1; i <= subinfo1007.Count; i++)
           {
               string n = subinfo1007[i - 1].GetString("name");
               its = its + (its == "" ? "" : ",") + n + "_1007数量," + n + "_1007金额," + n + "_1007占比";
           }
           for (int i = 1; i <= subinfo1017.Count; i++)
           {
               string n = subinfo1017[i - 1].GetString("name");
               // The last name in each 1017 group ends with a space after 占比, so the returned text
               // ends in a space when this lookup has entries.
               its = its + (its == "" ? "" : ",") + n + "_1017数量," +n + "_1017金额," + n + "_1017占比 ";
           }

           // Each lookup entry adds three names in the order quantity, amount, share, matching the
           // order in which get_report_fields adds the columns.
           return its;
       }
    }
}
