/*
 * Returns the interface sync log as a compressed report. ReportRegister opens a log database
 * connection rather than a report one. It passes the request parameters and the JSON-parsed
 * request body to GetReport, and puts the resulting table in Data.
 */
using System.Data;

using Cloud;
using Cloud.Public;
using Cloud.Public.DataAccess;
using Cloud.Public.Entity;

using RENVAREX.ExtReport.DataAccess;

namespace RENVAREX.ExtReport.BusinessLogic
{
    [ApiAttr("固定报表-欧莎OMS接口同步日志报表")]
    public class BLOsOmsInterfaceLogReport : BaseBusiness
    {
        [ApiAttr("report.define.osomsinterfacelogreport.register", "欧莎OMS接口同步日志报表")]
        public CloudDataEntity ReportRegister()
        {
            using (DbLog dblog = this.self.GetDbLog())
            {
                CloudDataEntity entity;
                entity = new CloudDataEntity();

                DAOsOmsInterfaceLogReport dao = new DAOsOmsInterfaceLogReport();

                DbObject job_filter = JsonHelper.JsonToDbObject(this.self.Data);
                string temptable = this.self.GetTempTable;

                DataTable table = dao.GetReport(dblog, this.self.Params, job_filter);
                // When the query returns null or no rows, Data is left unset rather than holding
                // an empty table.
                if (table != null && table.Rows.Count > 0)
                {
                    entity.Data = JsonHelper.ModelToJson(table);
                }
                entity.Compression = true;

                return entity;
            }
        }
    }
}
