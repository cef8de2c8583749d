/*
 * Describes a report of issued coupons and builds the SQL that fills it. GetReport fills a
 * DefineReportRegister and returns it as JSON in Data. The register holds a standard report type,
 * four filters, the column list and the query name "Query". Query asks DATichetInfoReport for a
 * table source built from self.Params. It wraps that source in a SELECT that numbers the rows, and
 * returns the SQL text in Data without running it.
 */
using System;
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.NewCustomReport.DataAccess;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    [ApiAttr(("查询券信息报表"))]
    public class BLTichetInfoReport : BaseBusiness
    {
        [ApiAttr("report.newcustom.ticket.info.get", "查询券信息报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity cloudDataEntity = new CloudDataEntity();

            DefineReportRegister reportRegister = new DefineReportRegister();
            // In the filter block below, the start date defaults to day 01 of the current month,
            // because "yyyy-MM-01" keeps the year and month and fixes the day. The end date
            // defaults to DateTime.Now.
            reportRegister.report_type = EnumDefineReport.标准报表;

            //参数
            reportRegister.AddFilter(
             new DefineReportParam(EnumDefineParam.datetime, "filter_begdate", "发券开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01")),
             new DefineReportParam(EnumDefineParam.datetime, "filter_enddate", "发券结束日期", "查询条件", DateTime.Now),
             new DefineReportParam(EnumDefineParam.text, "filter_text", "券号", "查询条件"),
             new DefineReportParam(EnumDefineParam.text, "filter_number", "VIP卡号/手机号","查询条件")
            );

            reportRegister.AddFields(this.get_report_fields());
            // This string matches the name of this class's Query method.
            reportRegister.report_query = "Query";
            cloudDataEntity.Data = JsonHelper.ModelToJson<DefineReportRegister>(reportRegister);
            return cloudDataEntity;

        }
        /// <summary>
        ///  参数--券类别
        /// </summary>
        /// <returns></returns>
        public DbArray get_filter_dtype()
        {
            DbArray array = new DbArray();
            array.Add(new DbObject("value", "现金券"));
            return array;
        }

        /// <summary>
        /// The xuhao column is not read from the data source; Query's ROW_NUMBER creates it. num is
        /// the only column with SUM as its fifth argument.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();
            list.AddRange(new CloudFieldEntity[] {
                new CloudFieldEntity(100001, "xuhao", "序号", 50),
                new CloudFieldEntity(100002, "code", "券号", 160),
                new CloudFieldEntity(100003, "ticket_name", "名称"),
                new CloudFieldEntity(100004, "value", "面值"),
                new CloudFieldEntity(100005, "begdate", "有效开始日期", 100),
                new CloudFieldEntity(100006, "enddate", "有效结束日期", 100),
                new CloudFieldEntity(100007, "num", "发券张数", 80, "", "SUM"),
                new CloudFieldEntity(100008, "cr_date", "发券日期", 140),
                new CloudFieldEntity(100015, "vipusercode", "VIP卡号"),
                new CloudFieldEntity(1000016, "mobtel", "VIP手机号", 140),
                new CloudFieldEntity(1000017, "name", "会员名称", 140),
                new CloudFieldEntity(100008, "use_date", "使用日期", 140),
                new CloudFieldEntity(100009, "depot_name", "使用门店"),
                new CloudFieldEntity(100010, "vipuser_name", "使用人"),
                new CloudFieldEntity(100011, "vipuser_code", "使用卡号"),
                new CloudFieldEntity(100012, "comment", "备注", 160),
                new CloudFieldEntity(100013, "retail_code", "促销赠送单号", 160)
             });
            return list;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity cloudDataEntity = new CloudDataEntity();
            // The helper is disposed when the block ends, so the data-access call has to happen
            // inside it.
            using (var reportHelper = self.GetDbReport())
            {
                DATichetInfoReport da = new DATichetInfoReport();
                
                // The text from GetSeatStyCol goes right after FROM, so it must form a table
                // source. Rows are numbered newest first: of three rows issued at t1<t2<t3, the t3
                // row gets xuhao 1.
                cloudDataEntity.Data = @"SELECT ROW_NUMBER() OVER(ORDER BY cr_date DESC) AS xuhao,* FROM " + da.GetSeatStyCol(reportHelper, self.Params);
            }
            return cloudDataEntity;
        }
    }
}
