/*
 * Registers a fixed sales analysis summary report and serves its query. The register method
 * declares permissions, two date filters, a purchase-amount flag and the name of the query method.
 * GetData asks DASaleAnalysisSummaryReport for a result table and returns a select over it, along
 * with the column layout from GetFilter. GetFilter reads the flag filter_attr5 declared at
 * registration, so which columns it returns depends on that filter's value at query time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.Public.Entity;
using Cloud.Public;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{

    [ApiAttr("固定报表-销售分析汇总报表")]
    public class BLSaleAnalysisSummaryReport : BaseBusiness
    {
        [ApiAttr("report.define.vipsaleanalysissummary.register", "销售分析汇总报表")]
        public CloudDataEntity SaleAnalysisSummaryReport()
        {
            var result = new CloudDataEntity();

            DefineReportRegister p = new DefineReportRegister();
            p.report_type = EnumDefineReport.固定报表;
            // Callers of the member user type get no store-user permission; the report-management
            // permission below is added for every caller.
            if (self.Params.UserType != EnumUserType.会员)
            {
                p.AddPower(EnumDefinePower.店铺用户);
            }
            p.AddPower(EnumDefinePower.报表管理);
            // Dates are formatted as text. The 01 in the begin pattern is copied literally, so
            // begin defaults to the first day of the current month at 00:00:00 and end defaults to
            // today at 23:59:59.
            p.AddFilter(new DefineReportParam[] {
                new DefineReportParam(EnumDefineParam.日期, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01 00:00:00"), null),
                new DefineReportParam(EnumDefineParam.日期, "filter_enddate", "结束日期", "查询条件", DateTime.Now.ToString("yyyy-MM-dd 23:59:59"), null),
                new DefineReportParam(EnumDefineParam.布尔, "filter_attr5", "显示进货金额", "默认", false, null)
            });

            // Matches the name of the GetData method below.
            p.report_query = "GetData";

            result.Data = JsonHelper.ModelToJson<DefineReportRegister>(p);

            return result;
        }
        
        public List<CloudFieldEntity> GetFilter()
        {
            List<CloudFieldEntity> result = new List<CloudFieldEntity>();

            result.AddRange(new CloudFieldEntity[] {
                  new CloudFieldEntity(100001001,"xuhao","序号",60),
                    new CloudFieldEntity(100001002,"depotid","店铺编号",88),
                        new CloudFieldEntity(100001003,"depotname","店铺名称",120),
                        new CloudFieldEntity(100001004,"nums","销售数量",80,"","SUM"),
                        new CloudFieldEntity(100001005,"xpsums","现价金额",100,"","SUM"),
                        new CloudFieldEntity(100001006,"spsums","结算金额",100,"","SUM"),
                        new CloudFieldEntity(100001007,"fcalcsums","实销金额",100,"","SUM"),
                        new CloudFieldEntity(100001008,"discount","折扣",60,"","AVG")
            });

            // The purchase and difference columns are appended after discount only when the
            // show-purchase flag is true, so the layout has eight or ten columns.
            if (self.Get("filter_attr5").ToBool())
            {
                result.AddRange(new CloudFieldEntity[] {
                      new CloudFieldEntity(100001010,"jhspsums","进货金额",100,"","SUM"),
                      new CloudFieldEntity(100001011,"cyspsums","差异金额",100,"","SUM") 
                });
            }

            return result;
        }

        public CloudDataEntity GetData()
        {
            using (var db = self.GetDbReport())
            {
                var dareport = new DASaleAnalysisSummaryReport();

                CloudDataEntity result = new CloudDataEntity();
                // The SQL is returned as text and is not run here; the report connection is
                // disposed when the using block ends, after the DA call has used it.
                result.Data = string.Format("select * from {0};",dareport.GetDbReport(db,self.Params));
                result.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(GetFilter());
                result.Value = "xuhao";

                return result;

            }
        }
    }
}
