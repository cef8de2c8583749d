/*
 * Builds a salesperson performance report in the same two steps as the deposit report. GetReport
 * returns a JSON grid definition with begin and end date filters, adds Filter power for every user
 * type except 厂商, and names Query as the query method. Query returns a SQL source string from
 * DAEmploy_Salemp, built from the request parameters alone, and puts the column layout as JSON in
 * MessageInfo.
 */
namespace RENVAREX.ZalteNix.BusinessLogic
{
    using Cloud.Public.BusinessLogic;
    using Cloud.Public.Entity;
    using System;
    using Cloud.Public;
    using System.Collections.Generic;
    using RENVAREX.ZalteNix.DataAccess;

    public class BLEmploy_Salemp : BaseBusiness
    {
        [ApiAttr("report.zaltenix.searchemploymp.get", "查询营业员业绩报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity cde = new CloudDataEntity();
            DefineReportRegister register = new DefineReportRegister()
            {
                report_type = EnumDefineReport.gridview,
            };
            if (self.UserType != EnumUserType.厂商)
            {
                register.AddPower(EnumDefinePower.Filter);
            }
            // Begin defaults to day 01 of the current month and end defaults to today, both as
            // yyyy-MM-dd text.
            register.AddFilter(
                new DefineReportParam(EnumDefineParam.time, "filter_begdate", "开始时间", "开始时间", DateTime.Now.ToString("yyyy-MM-01")),
                new DefineReportParam(EnumDefineParam.time, "filter_enddate", "结束时间", "结束时间", DateTime.Now.ToString("yyyy-MM-dd"))
                );
            register.report_query = "Query";
            cde.Data = JsonHelper.ModelToJson(register);
            return cde;
        }
        public CloudDataEntity Query()
        {
            CloudDataEntity cda = new CloudDataEntity();
            using (DbReport db = self.GetDbReport())
            {
                DAEmploy_Salemp da = new DAEmploy_Salemp();
                // The data-access result follows "select * from ", so it must be valid as a FROM
                // source. Unlike the deposit report, no depot id is passed here.
                cda.Data = "select * from " + da.GetEmploy_Sale(db, self.Params);
                // Value names xuhao, the counted column in the layout below.
                cda.Value = "xuhao";
                cda.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
            }
            return cda;
        }
        /// <summary>
        /// xuhao is counted; the quantity, order-count, rate and money columns are all summed;
        /// name, depotname and states have no summary. Field names must match the columns the query
        /// produces.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> cfs = new List<CloudFieldEntity>();
            cfs.AddRange(
                new CloudFieldEntity(100000, "xuhao", "序号", 55, "", iCountType.COUNT),
                new CloudFieldEntity(100001, "name", "营业员名称", 110, "", iCountType.NONE),
                new CloudFieldEntity(100002, "depotname", "店铺名称", 140, "", iCountType.NONE),
                new CloudFieldEntity(100003, "znums", "销售数量", 70, "", iCountType.SUM),
                new CloudFieldEntity(100004, "sale_ds", "销售单数", 70, "", iCountType.SUM),
                new CloudFieldEntity(100005, "join_salee", "连带率", 70, "", iCountType.SUM),
                  new CloudFieldEntity(100005, "employ_yjj", "营业员业绩", 100, "", iCountType.SUM),
                   new CloudFieldEntity(100005, "falcsumss", "实销金额(除订金消费)", 80, "", iCountType.SUM),
                new CloudFieldEntity(100006, "zdj", "收订金", 70, "", iCountType.SUM), 
                new CloudFieldEntity(100007, "tdj", "退订金", 70, "", iCountType.SUM),
                new CloudFieldEntity(100008, "djxf", "订金消费", 70, "", iCountType.SUM), 
                new CloudFieldEntity(100009, "tdjxf", "退订金消费", 70, "", iCountType.SUM),
                new CloudFieldEntity(100019, "states", "是否离职", 70, "", iCountType.NONE)
                 
                );
            return cfs;
        }
    }

}
