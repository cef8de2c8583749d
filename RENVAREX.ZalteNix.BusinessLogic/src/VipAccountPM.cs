/*
 * Describes and runs the VIP customer spending-rank report. GetReport returns only a report
 * definition: its filters with defaults, its permission, and "Query" as the query name. Query then
 * runs against the report database and returns, as Data, a select statement over the name the
 * data-access call yields, with the field captions as MessageInfo.
 */
using System;
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.ZalteNix.DataAccess;
namespace RENVAREX.ZalteNix.BusinessLogic
{
    /// <summary>
    /// 业务逻辑
    /// </summary>
   public class VipAccountPM : BaseBusiness
    {
        [ApiAttr("report.evrirex.vipaccount.select", "查询VIP顾客消费排名")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity d = new CloudDataEntity();
            // The definition is a filter-only data report that needs the 自助 permission. The client
            // receives it as JSON rather than as rows.
            DefineReportRegister drr = new DefineReportRegister();
            drr.report_type = EnumDefineReport.只带报表过滤器的数据报表;
            drr.AddPower(EnumDefinePower.自助);
            // The date defaults span the current month so far: "yyyy-MM-01" resolves to the first
            // day of the current month, and the end date is today. The rank filter defaults to 20,
            // and both toggles default to true.
            drr.AddFilter(new DefineReportParam[] {
             new DefineReportParam(EnumDefineParam.日期, "filter_begdate"
             , "开始时间", "开始时间"
             , DateTime.Now.ToString("yyyy-MM-01"))
             , new DefineReportParam(EnumDefineParam.日期,"filter_enddate"
             , "结束时间", "结束时间",DateTime.Now.ToString("yyyy-MM-dd"))
            ,new DefineReportParam(EnumDefineParam.数值型,"filter_salepm","消费排名","查询条件",20),
                    new DefineReportParam(EnumDefineParam.单选, "filter_group","按店铺汇总消费次数","", true),
                      new DefineReportParam(EnumDefineParam.单选, "filter_present","包含赠送","", true)
            });
            // This holds the plain string "Query", which matches the name of the method below.
            drr.report_query = "Query";
            d.Data = JsonHelper.ModelToJson(drr);
            return d;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity d = new CloudDataEntity();
            // This uses the report database, not the business database used by GetReport's sibling
            // classes.
            using (var db = self.GetDbReport())
            {
                DAVipAccountPM DA = new DAVipAccountPM();
                // Data carries SQL text rather than rows. Whatever GetVipmessage returns is
                // appended after "select * from", so it must be a table or view name.
                d.Data = "select * from " + DA.GetVipmessage(db, self.Params);
                d.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
            } 
            return d;
        }
        /// <summary>
        /// Each entry pairs a result column name with a caption and a width. The order of entries
        /// sets the display order, so the names must match the columns of the table named in Query.
        /// </summary>
        private CustomReportFieldsArray get_report_fields()
        {
            CustomReportFieldsArray fields = new CustomReportFieldsArray();
            
            fields.AddRange( new CustomReportFields[]
            {
                new CustomReportFields("depotid","店铺编号",100),
                new CustomReportFields("depot_name","店铺名称",100),

                  new CustomReportFields("viptype_name","VIP卡类型",85),
                new CustomReportFields("vip_name","顾客姓名",85),

                  new CustomReportFields("vipcode","VIP卡号",100),
                      new CustomReportFields("cr_date","办卡日期",80),
                new CustomReportFields("cr_date","顾客开卡日期",80),

                  new CustomReportFields("fkdepot_id","发卡店铺",80),
                new CustomReportFields("fkdepot_name","发卡店铺名称",100),

                  new CustomReportFields("maxdate","最后消费日期",80),
                      new CustomReportFields("spsums","消费金额",85),
                new CustomReportFields("fclsums","实销金额",85),

                  new CustomReportFields("d_nums","消费数量",65),
                      new CustomReportFields("b_nums","消费次数",65),
                new CustomReportFields("account_centum","有效积分",85),

                  new CustomReportFields("ljxfcentum","累计消费积分",90),
                      new CustomReportFields("account_amount","总储值",75),
                new CustomReportFields("st_sex","性别",40),
                new CustomReportFields("st_birthday","生日",72),
                new CustomReportFields("mobtel","联系电话",100),
                new CustomReportFields("st_address","通讯地址",160),
                new CustomReportFields("st_tzname","拓展人",75),

            });
            return fields;
        }

    }
}
