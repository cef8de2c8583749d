/*
 * Answers the serial-code issue and return query. It reads a code and a date range from the
 * request, widens the dates to whole days, and returns the rows that DAPipelinedHairLoss builds
 * using a temp table name from the session.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.NewCustomReport.DataAccess;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    [ApiAttr("流水码发退查询")]
    public class BLPipelinedHairLoss : BaseBusiness
    {
        [ApiAttr("report.newcustom.pipelined.hairloss.get", "流水码发退查询")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity result = new CloudDataEntity();

            using (DbReport report = this.self.GetDbReport())
            {
                string code = this.self.Get("filter_code").Value;
                // Appending the times makes the filter cover all of the begin day and the end day.
                string begdate = this.self.Get("filter_begdate").Value + " 00:00:00.000";
                string enddate = this.self.Get("filter_enddate").Value + " 23:59:59.997";
                DAPipelinedHairLoss daBLPipelinedHairLoss = new DAPipelinedHairLoss();
                string tempTable = this.self.GetTempTable;
                result.Data = JsonHelper.ModelToJson<DbArray>(daBLPipelinedHairLoss.GetReport(report,this.self.Params, code, begdate, enddate, tempTable));
            }

            return result;
        }
    }
}
