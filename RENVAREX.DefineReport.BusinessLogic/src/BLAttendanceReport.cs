/*
 * Defines an attendance clock-in report in two steps. GetReportParams returns a serialized
 * DefineReportRegister holding the report type, the Report power and two date filters, and names
 * Query as the method that produces the data. Query reads the date filters and returns two things:
 * the column list from get_report_fields as JSON in MessageInfo, and, in Data, SQL text that
 * selects everything from what DAAttendanceReport.QueryReport builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Cloud.Public;
using Cloud.Public.Entity;

using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    [ApiAttr("考勤打卡报表")]
    internal class BLAttendanceReport : BaseBusiness
    {
        [ApiAttr("report.attendance.get", "考勤打卡报表")]
        public CloudDataEntity GetReportParams()
        {
            CloudDataEntity result = new CloudDataEntity();

            DefineReportRegister register = new DefineReportRegister();
            register.report_type = EnumDefineReport.BaseSubject;
            register.AddPower(EnumDefinePower.Report);
            // Both defaults are strings formatted from the current clock in yyyy-MM-dd form. The
            // start date fixes the day part to 01, so it is the first day of the current month,
            // and the end date is today.
            register.AddFilter(new DefineReportParam[] {
            new DefineReportParam(EnumDefineParam.DateTime, "filter_begdate", "开始日期", @"查询条件", System.DateTime.Now.ToString("yyyy-MM-01")),
            new DefineReportParam(EnumDefineParam.DateTime, "filter_enddate","结束日期", @"查询条件",  System.DateTime.Now.ToString("yyyy-MM-dd")) 
            });

            // The name given here matches the Query method of this class.
            register.report_query = "Query";
            result.Data = JsonHelper.ModelToJson(register);

            return result; ;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();

            String stype = self.Get("filter_dtype").Value;
            // The two date strings go to QueryReport unchanged, alongside the whole parameter set
            // in self.Params.
            String bdate = self.Get("filter_begdate").Value;
            String edate = self.Get("filter_enddate").Value;

            result.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(get_report_fields());

            using (DbBase db = self.GetDbBase())
            {
               DAAttendanceReport dataAccess = new DAAttendanceReport();
               // Data holds SQL text, not rows: "select * from " is put in front of whatever
               // QueryReport returns, and the connection is disposed once that text is built.
               result.Data = "select * from " + dataAccess.QueryReport(db,self.Params, bdate, edate);
               // Two of the column names defined in get_report_fields, separated by a comma.
               result.Value = "ope_depotid,userid";
           }

            return result;
        }

        /// <summary>
        /// Each entry passes an id, the result column name, its display label, a width of 88 and
        /// the same three remaining arguments.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            fields.AddRange(new CloudFieldEntity[] {
            new CloudFieldEntity(100001, "ope_depotid","店铺编号",88,"","",true),
            new CloudFieldEntity(100002, "ope_depotname","店铺名称",88,"","",true),
            new CloudFieldEntity(100003, "userid","用户编号",88,"","",true),
            new CloudFieldEntity(100004, "username","用户名称",88,"","",true),
            new CloudFieldEntity(100005, "ope_date","打卡日期",88,"","",true),
            new CloudFieldEntity(100006, "intime","上班时间",88,"","",true),
            new CloudFieldEntity(100007, "outtime","下班时间",88,"","",true),
            new CloudFieldEntity(100006, "minutes","时长（分钟）",88,"","",true),
            new CloudFieldEntity(100007, "hours","时长（小时）",88,"","",true)
            });
            return fields;
        }
    }
}
