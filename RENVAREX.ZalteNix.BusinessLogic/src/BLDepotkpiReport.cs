/*
 * Registers and runs the store performance report. GetReport describes a grid report with begin
 * and end date filters and names Query as its query method; users whose type is not Depot also get
 * the ByUserToDepots power. Query returns the SQL text built by DADepotkpiReport, the ten-column
 * layout and xuhao as the key column.
 */
using System;
using System.Collections.Generic;

using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.BusinessLogic
{
    public class BLDepotkpiReport : BaseBusiness
    {
        [ApiAttr("report.zaltenix.searchdepot.get", "查询店铺业绩报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity result = new CloudDataEntity();

            DefineReportRegister reg = new DefineReportRegister();
            reg.report_type = EnumDefineReport.XBillGridReport;
            // Unlike the date stock report, no ByXBillToDepots power is added here, so depot-type
            // users get no power entry from this method.
            if (self.UserType != EnumUserType.Depot) reg.AddPower(EnumDefinePower.ByUserToDepots);
            // Both defaults are formatted strings: the first of the current month and today's
            // date, so the default range covers the month so far.
            reg.AddFilter(new DefineReportParam[] {
                new DefineReportParam(EnumDefineParam.RangeDate, "filter_begdate", "开始时间", "开始时间", DateTime.Now.ToString("yyyy-MM-01"), null, true),
                new DefineReportParam(EnumDefineParam.RangeDate, "filter_enddate", "结束时间", "结束时间", DateTime.Now.ToString("yyyy-MM-dd"), null, true),
            });
            reg.report_query = "Query";
            result.Data = JsonHelper.ModelToJson<DefineReportRegister>(reg);

            return result;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();

            using (DbReport dbReport = self.GetDbReport())
            {
                RENVAREX.ZalteNix.DataAccess.DADepotkpiReport da = new RENVAREX.ZalteNix.DataAccess.DADepotkpiReport();
                // The data-access result is placed after select * from, so it has to be something
                // a FROM clause accepts.
                result.Data = "select * from " + da.GetDepotKpi(dbReport, self.Params);
                result.Value = "xuhao";
                result.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(get_report_fields());
            }

            return result;
        }
        /// <summary>
        /// Ten columns. Here xuhao uses COUNT, the two depot columns use NONE, and every amount and
        /// quantity column uses SUM.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();
            list.AddRange(new CloudFieldEntity[] {
               new CloudFieldEntity(100000, "xuhao", "序号", 55, "",        "COUNT",  true, false, 0),
               new CloudFieldEntity(100001, "depotid", "店铺编号", 110,  "",       "NONE",  true, false, 0),
               new CloudFieldEntity(100002, "depotname", "店铺名称",140,   "",       "NONE",  true, false, 0),
               new CloudFieldEntity(100003, "znums", "店铺销售数量", 80,  "",        "SUM",  true, false, 0),
               new CloudFieldEntity(100004, "spsums","店铺销售业绩",80 ,  "",        "SUM",  true, false, 0),
                new CloudFieldEntity(100005, "falcsumss","实销金额(除订金消费)",80 ,  "",        "SUM",  true, false, 0),
               new CloudFieldEntity(100006, "zdj","收订金",70 ,  "",        "SUM",  true, false, 0),
                new CloudFieldEntity(100007, "tdj","退订金",70 ,  "",        "SUM",  true, false, 0),
                 new CloudFieldEntity(100008, "djxf","订金消费",70 ,  "",        "SUM",  true, false, 0),
                  new CloudFieldEntity(100009, "tdjxf","退订金消费",70 ,  "",        "SUM",  true, false, 0)

            });
            return list;
        }
    }
}
