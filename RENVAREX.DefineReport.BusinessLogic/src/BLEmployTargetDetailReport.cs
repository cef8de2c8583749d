/*
 * Registers a fixed-type report of sales-clerk commission detail and supplies the SQL that fills
 * it. GetReportParams returns the registration as JSON and names Query as the method that runs the
 * report. Query wraps the SQL text built by DAEmployTargetDetailReport in an outer SELECT and
 * pairs it with a column layout. The filter_summary choice decides which base commission amount
 * column ends that layout.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// 导购提成明细报表
    /// </summary>
    [ApiAttr("查询导购提成明细报表")]
    public class BLEmployTargetDetailReport : BaseBusiness
    {
        [ApiAttr("report.define.employ.targetdetail.get", "查询导购提成明细报表")]
        public CloudDataEntity GetReportParams()
        {
            CloudDataEntity result = new CloudDataEntity();
            var defineReport = new DefineReportRegister();
            defineReport.report_type = EnumDefineReport.FixedType;
            // The employee permission scope is added for every user type except Employe; the
            // department scope below is added for all users.
            if (!(self.Params.UserType == EnumUserType.Employe))
            {
                defineReport.AddPower(EnumDefinePower.employ);
            }
            defineReport.AddPower(EnumDefinePower.dept);
            // The begin date defaults to the first day of the current month, as text, and the end
            // date to the current moment. The select filter defaults to the settlement-price
            // option, one of the two values from get_filter_summary.
            defineReport.AddFilter(
               new DefineReportParam(EnumDefineParam.Date, "filter_date", "按日期查询", "查询条件", null, null, false),
               new DefineReportParam(EnumDefineParam.Date, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01")),
               new DefineReportParam(EnumDefineParam.Date, "filter_enddate", "结束日期", "查询条件", DateTime.Now),
               new DefineReportParam(EnumDefineParam.Select,"filter_summary","取值方式","默认","取结算价",get_filter_summary())
               );
            defineReport.report_query = "Query";
            result.Data = JsonHelper.ModelToJson(defineReport);
            return result;
        }

        /// <summary>
        /// These two option strings are the exact values get_report_fields compares against, so a
        /// change here needs the same change there.
        /// </summary>
        private DbArray get_filter_summary()
        {
            DbArray result = new DbArray();
            result.Add(new DbObject("value", "取结算价"));
            result.Add(new DbObject("value", "取实销价"));
            return result;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();
            // The connection is only handed to the data-access call that builds the SQL; the SQL
            // is returned as text in Data, not run here.
            using (var db = self.GetDbReport())
            {
                var da = new DAEmployTargetDetailReport();
                StringBuilder sql = new StringBuilder();
                sql.AppendLine("SELECT * FROM");
                // The returned text goes after FROM and is aliased a, so it must form a valid
                // table source such as a parenthesised subquery.
                sql.AppendLine(da.GetRepotData(db, self.Params) + " AS a");
                result.Data = sql.ToString();
                result.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                // Value carries a fixed comma-separated list of five column names, each of which
                // is also a column in the layout from get_report_fields.
                result.Value = "employeid,depotid,sure_date,clothingid,royalty_interval";
            }
            return result;
        }

        private CustomReportFieldsArray get_report_fields()
        {
            CustomReportFieldsArray result = new CustomReportFieldsArray();
            result.AddRange(new CustomReportFields[] {
               new CustomReportFields("employeid", "营业员编号", 90),
               new CustomReportFields("employe_name", "营业员名称", 90),
               new CustomReportFields("sure_date", "销售日期", 130),
               new CustomReportFields("depotid", "店铺编号", 90),
               new CustomReportFields("depot_name", "店铺名称", 90),
               new CustomReportFields("code", "单号", 170),
               new CustomReportFields("clothingid", "货号", 113),
               new CustomReportFields("discount", "折扣", 65),
               new CustomReportFields("nums", "数量", 55, EnumFieldSummany.Sum),
               new CustomReportFields("s_price", "结算价", 75),
               new CustomReportFields("spsums","结算金额",80,EnumFieldSummany.Sum),
               new CustomReportFields("fcalcprice", "实销价", 75),
               new CustomReportFields("fcalcsums", "实销金额", 80, EnumFieldSummany.Sum),
               new CustomReportFields("emp_count", "营业员人数", 70),
               new CustomReportFields("royalty_interval", "提成区间",90),
               new CustomReportFields("base_rate", "基础提成比率", 90)
            });
            // At most one base commission amount column is appended, chosen by the exact option
            // text. Any other filter_summary value leaves the layout at the 16 fixed columns with
            // no base amount.
            if (self.Params.Get("filter_summary").Value == "取结算价")
            {
                result.AddRange(new CustomReportFields[] {
                   new CustomReportFields("base_spsums","基础提成金额",90,EnumFieldSummany.Sum)
                });
            }
            if (self.Params.Get("filter_summary").Value == "取实销价")
            {
                result.AddRange(new CustomReportFields[] {
                   new CustomReportFields("base_fcalcsums","基础提成金额",90,EnumFieldSummany.Sum)
                });
            }
            return result;
        }
    }
}
