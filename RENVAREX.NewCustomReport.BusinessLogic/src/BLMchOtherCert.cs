/*
 * Registers and runs a report of other receipt vouchers for settlement parties over a date range.
 * GetReport defines a table report with region-level permission and begin and end date filters,
 * then names Query as the method to run. Query returns DAMchOtherCert.GetData's query text in Data
 * and the column list in MessageInfo, keyed on merchantid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.NewCustomReport.DataAccess;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    public class BLMchOtherCert : BaseBusiness
    {
        [ApiAttr("report.newcustom.mchothercert.query", "结算方其他收款凭证查询报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity ce = new CloudDataEntity();

            DefineReportRegister register = new DefineReportRegister();
            register.report_type = EnumDefineReport.表格报表;
            // Only the region-level view permission is added, so this report sets no view-all or
            // own-shop permission.
            register.AddPower(EnumDefinePower.查看本区域);

            register.AddFilter(new DefineReportParam[]{
                new DefineReportParam(EnumDefineParam.文本,"filter_begdate","开始日期","查询条件",DateTime.Now.ToString("yyyy-MM-01")),
                new DefineReportParam(EnumDefineParam.文本, "filter_enddate", "结束日期", "查询条件", DateTime.Now),
            });

            register.report_query = "Query";

            ce.Data = JsonHelper.ModelToJson(register);

            return ce;
        }

        /// <summary>
        /// merchantid counts rows, every money column is summed, and the two current-period columns
        /// share the 本期 group label.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();

            fields.AddRange(new CloudFieldEntity[] 
            {
                new CloudFieldEntity(1, "merchantid", "结算方编号", 100, "", "COUNT"), 
                new CloudFieldEntity(1, "merchantname", "结算方名称", 130), 
                new CloudFieldEntity(1, "helpid", "助记码", 100), 
                new CloudFieldEntity(1, "qcsums", "期初结余", 100, "", "SUM"), 
                new CloudFieldEntity(1, "bqyfsums", "本期应收", 100, "本期", "SUM"), 
                new CloudFieldEntity(1, "bqyssums", "本期已收", 100, "本期", "SUM"), 
                new CloudFieldEntity(1, "qmsums", "期末结余", 100, "", "SUM"),
            });

            return fields;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity ce = new CloudDataEntity();

            using (DbReport db = self.GetDbReport())
            {
                DAMchOtherCert da = new DAMchOtherCert();


                ce.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                // The text is built while the DbReport is open, and the using block disposes it
                // right after Value is set.
                ce.Data = "select * from " + da.GetData(db, self.Params);
                ce.Value = "merchantid";

            }

            return ce;
        }
    }
}
