/*
 * Builds a deposit summary report in two calls. GetReport returns only a JSON report definition: a
 * grid, the Filter power for users who are not 厂商, and three filters whose defaults come from the
 * current date. It sets report_query to "Query", the name of the method below. Query does not
 * return rows. It returns a SQL source string built by DADjcountSeachall from the request
 * parameters and the current depot id, plus the column layout from get_report_fields. Both calls
 * read user type, parameters and depot id from the inherited self context.
 */
namespace RENVAREX.ZalteNix.BusinessLogic
{
    using Cloud.Public.BusinessLogic;
    using Cloud.Public.Entity;
    using System;
    using Cloud.Public;
    using System.Collections.Generic;
    using RENVAREX.ZalteNix.DataAccess;

    public class BLDjcountSeach : BaseBusiness
    {
        [ApiAttr("report.zaltenix.searchdjdepot.get", "查询订金汇总报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity cde = new CloudDataEntity();
            DefineReportRegister register = new DefineReportRegister()
            {
                report_type = EnumDefineReport.gridview,
            };
            // Users whose type is 厂商 get no Filter power on the definition; every other user type
            // does.
            if (self.UserType != EnumUserType.厂商)
            {
                register.AddPower(EnumDefinePower.Filter);
            }
            // The closing-state combo defaults to 所有未结. The date formats keep the current year and
            // month and fix the day, so the begin date is day 01 of this month and the end date is
            // today.
            register.AddFilter(
                new DefineReportParam(EnumDefineParam.combox,"filter_ov_states", "结案状态", "默认", "所有未结",get_filter_group()),
                new DefineReportParam(EnumDefineParam.time, "filter_begdate", "开始时间", "开始时间",DateTime.Now.ToString("yyyy-MM-01")),
                new DefineReportParam(EnumDefineParam.time, "filter_enddate", "结束时间", "结束时间",DateTime.Now.ToString("yyyy-MM-dd"))
                );
            register.report_query = "Query";
            cde.Data = JsonHelper.ModelToJson(register);
            return cde;
        }
        /// <summary>
        /// Supplies the two combo options, each stored under the key "value"; a new array is built
        /// on each call.
        /// </summary>
        private DbArray get_filter_group()
        {
            DbArray dba = new DbArray();
            dba.Add(new DbObject("value", "所有未结"));
            dba.Add(new DbObject("value", "所有已结"));
            return dba;
        }
        public CloudDataEntity Query()
        {
            CloudDataEntity cda = new CloudDataEntity();
            using (DbReport db = self.GetDbReport())
            {
                DADjcountSeachall da = new DADjcountSeachall();
                // Whatever GetDepotDjcount returns is appended after "select * from ", so it must
                // be text that is valid as a FROM source. The connection is disposed when the
                // using block ends.
                cda.Data = "select * from " + da.GetDepotDjcount(db,self.Params,self.Depot_Id);
                // Value names xuhao, the column that get_report_fields gives the COUNT summary.
                cda.Value = "xuhao";
                cda.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
            }
            return cda;
        }

        /// <summary>
        /// Field names here must match the columns produced by the query source. xuhao is counted,
        /// the five money columns are summed, and the rest have no summary.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> cfs = new List<CloudFieldEntity>();
            cfs.AddRange(
                new CloudFieldEntity(100000, "xuhao", "序号", 55, "", iCountType.COUNT),
                new CloudFieldEntity(100001, "depotid", "店铺编号", 90, "", iCountType.NONE),
                new CloudFieldEntity(100002, "depotname", "店铺名称", 120, "", iCountType.NONE),
                new CloudFieldEntity(100003, "name", "营业员", 80, "", iCountType.NONE),
                 new CloudFieldEntity(100004, "xpsums", "全价金额", 80, "", iCountType.SUM),
                new CloudFieldEntity(100005, "sums", "订金金额", 80, "", iCountType.SUM),
                new CloudFieldEntity(100006, "su_sums", "已用订金", 70, "", iCountType.SUM), 
                new CloudFieldEntity(100007, "yt_sums", "已退订金", 70, "", iCountType.SUM),
                new CloudFieldEntity(100008, "sy_sums", "剩余订金", 70, "", iCountType.SUM), 
                new CloudFieldEntity(100009, "code", "订金单号", 162, "", iCountType.NONE),
                new CloudFieldEntity(100009, "selltype", "订金单类型", 70, "", iCountType.NONE),
                  new CloudFieldEntity(100009, "set_date", "下订日期", 127, "", iCountType.NONE),
                new CloudFieldEntity(100009, "get_date", "提货日期", 127, "", iCountType.NONE),
                new CloudFieldEntity(100009, "st_name", "姓名", 70, "", iCountType.NONE),
                new CloudFieldEntity(100009, "st_mobile", "手机号码", 100, "", iCountType.NONE),
                new CloudFieldEntity(100009, "st_style", "所定款式", 90, "", iCountType.NONE),
                new CloudFieldEntity(100009, "comment", "备注", 100, "", iCountType.NONE)
                );
            return cfs;
        }
    }

}
