/*
 * Registers a fixed VIP non-consumption analysis report with two numeric day filters, and serves
 * its query. Query gets a table name from DAVIPNonSaleAnalysisReport.GetVIPNonSaleAnalysisReport
 * and returns a select over it, together with the fixed column layout from Filter.
 */
using System.Collections.Generic;
using System.Linq;
using Cloud.Public.Entity;
using Cloud.Public;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    [ApiAttr("固定报表-VIP未消费分析报表")]
    public class BLVIPNonSaleAnalysisReport : BaseBusiness
    {
        [ApiAttr("report.define.vipnonsaleanalysis.register", "VIP未消费分析报表")]
        public CloudDataEntity RegisterReport()
        {
            var result = new CloudDataEntity();

            DefineReportRegister p = new DefineReportRegister();
            p.report_type = EnumDefineReport.固定报表;

            // Non-member callers get the store-user permission; unlike the other reports in this
            // group, no report-management permission is added for any caller.
            if (self.Params.UserType != EnumUserType.会员)
            {
                p.AddPower(EnumDefinePower.店铺用户);
            }
            // The day window defaults to 30 for begday and 90 for endday, both given as whole
            // numbers.
            p.AddFilter(new DefineReportParam[] {
                new DefineReportParam(EnumDefineParam.数值, "begday", "最近天数", "查询条件", 30, null),
                new DefineReportParam(EnumDefineParam.数值, "endday", "最远天数", "查询条件", 90, null)
            });

            p.report_query = "Query";

            result.Data = JsonHelper.ModelToJson<DefineReportRegister>(p);

            return result;
        }

        public List<CloudFieldEntity> Filter()
        {
            List<CloudFieldEntity> result = new List<CloudFieldEntity>();

            // The layout is the same for every caller, with no optional or permission-dependent
            // column. retailsum and centum carry a SUM tag, while the cumulative quantity and
            // amount columns at the end carry none.
            result.AddRange(new CloudFieldEntity[] {
                new CloudFieldEntity(100001001,"xuhao","序号",40),
                new CloudFieldEntity(100001002,"intervalday","间隔(天)",60),
                new CloudFieldEntity(100001003,"vipname","会员名称",100),
                new CloudFieldEntity(100001004,"cardcode","VIP卡号",100),
                   new CloudFieldEntity(100001005,"vipmobile","手机号码",100),
                new CloudFieldEntity(100001006,"viptypename","VIP卡类型",100),
                   new CloudFieldEntity(100001007,"depotname","所属店铺",100),
                new CloudFieldEntity(100001008,"retailsum","来店次数（零售单数）",140,"","SUM"),                
                new CloudFieldEntity(100001009,"lastretaildate","最后消费时间",80),           
                new CloudFieldEntity(100001010,"centum","积分",60,"","SUM"),
                 new CloudFieldEntity(100001010,"st_tzname","拓展人",100),
                  new CloudFieldEntity(100001010,"employe_name","专属导购",100),
                   new CloudFieldEntity(100001010,"cr_date","会员档案建立日期",100),
                    new CloudFieldEntity(100001010,"minsale_date","首单销售日期",100),
                     new CloudFieldEntity(100001010,"znums","累计消费数量",100),
                      new CloudFieldEntity(100001010,"fcalcsums","累计消费实销金额",100)
            });

            return result;
        }

        public CloudDataEntity Query()
        {
            // The connection is disposed when the block ends; the select is returned as text for
            // later use.
            using (var dbr = self.GetDbReport())
            {

                CloudDataEntity result = new CloudDataEntity();

                DAVIPNonSaleAnalysisReport da = new DAVIPNonSaleAnalysisReport();


                // The empty initial value is always overwritten by the name the DA call returns.
                string tmptable = "";
                tmptable = da.GetVIPNonSaleAnalysisReport(dbr, self.Params);
      

                result.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(Filter());

                result.Data = string.Format("select * from {0}", tmptable);

                // xuhao is the first column in Filter's layout.
                result.Value = "xuhao";

                return result;


            }
        }
    }
}
