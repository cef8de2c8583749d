/*
 * Builds a member points summary report. Register describes the report's permissions and filters
 * and names Query as its query method. Query gets a SQL source from the data layer and returns it
 * together with the column layout from getDepotReportFields and the name of the row-number column.
 */
using System.Collections.Generic;
using RENVAREX.DefineReport.DataAccess;
using System;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.BusinessLogic
{
    [ApiAttr("自定义报表-积分进销存综合汇总报表")]
    public class BLJxcCentumReport : BaseBusiness
    {
        [ApiAttr("report.define.jxccentum.register", "积分进销存综合汇总报表")]
        public CloudDataEntity Register()
        {
            CloudDataEntity entity = new CloudDataEntity();
            DefineReportRegister register = new DefineReportRegister();
            register.report_type = EnumDefineReport.投资;
            // Every user type except Operator gets the per-store statistics permission.
            if (self.Params.UserType != EnumUserType.Operator)
            {
                register.AddPower(EnumDefinePower.按店铺统计);
            }
            // The begin date defaults to the first day of the current month, so on any day of a
            // month it starts at day 01 of that month. The end date defaults to the current time.
            // The last three filters pass true for their final argument, but the date-column
            // selector passes false.
            register.AddFilter(new[]{
                new DefineReportParam(EnumDefineParam.列选择, "filter_date", "按日期查询", "查询条件", null, null, false),
                new DefineReportParam(EnumDefineParam.日期, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"), null, true),
                new DefineReportParam(EnumDefineParam.日期, "filter_enddate", "结束日期", "查询条件", DateTime.Now, null, true),
                new DefineReportParam(EnumDefineParam.内容, "filter_screen", "按卡号或手机号模糊查询", "查询条件", "", null, true)});
            // This string matches the name of the Query method below, so the two must be kept in
            // step.
            register.report_query = "Query";
            entity.Data = JsonHelper.ModelToJson(register);
            return entity;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbReport reort = self.GetDbReport())
            {
                DAJxcCentumReport dal = new DAJxcCentumReport();
                // The data layer's return value is appended right after "SELECT * FROM", so it
                // must be something that can follow FROM, such as a table name or a parenthesized
                // subquery.
                entity.Data = "SELECT * FROM " + dal.GetReport(reort, self.Params);
                entity.MessageInfo = JsonHelper.ModelToJson(getDepotReportFields());
                // This names the xuhao column, which is the first field in the layout.
                entity.Value = "xuhao";
            }
            return entity;
        }

        private List<CloudFieldEntity> getDepotReportFields()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            // The fifth argument groups columns under the opening, income, expense and closing
            // headers. The last argument sets each column's footer: a text label, COUNT or SUM.
            fields.AddRange(new[]{
                new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "合计"),
                new CloudFieldEntity(100002, "vipcode", "会员卡号", 99, "", "COUNT"),
                new CloudFieldEntity(100003, "name", "会员名称", 85, "", ""),
                new CloudFieldEntity(100004, "viptype", "会员卡类型", 99, "", ""),
                new CloudFieldEntity(100005, "depotid", "店铺编号", 80, "", ""),
                new CloudFieldEntity(100006, "depotname", "店铺名称", 110, "", ""),
                new CloudFieldEntity(100007, "qc_jf", "积分", 90, "期初", "SUM"),
                new CloudFieldEntity(100008, "bq_in_xsjf", "销售", 90, "本期收入", "SUM"),
               new CloudFieldEntity(100009, "bq_in_tzjf", "调整", 90, "本期收入", "SUM"),
                new CloudFieldEntity(100010, "bq_out_xsjf", "退货", 90, "本期支出", "SUM"),
                new CloudFieldEntity(100012, "bq_out_dkjf", "积分抵扣", 90, "本期支出", "SUM"),
                new CloudFieldEntity(100013, "bq_out_hgjf", "积分换购", 90, "本期支出", "SUM"),
                new CloudFieldEntity(100014, "bq_out_hqjf", "积分换券", 90, "本期支出", "SUM"),

                new CloudFieldEntity(100015, "qm_jf", "积分", 90, "期末", "SUM"),
            });
            return fields;
        }
    }
}
