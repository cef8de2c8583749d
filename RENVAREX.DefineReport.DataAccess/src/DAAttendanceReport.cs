/*
 * Copies attendance rows whose ope_date falls between two dates into a temporary table, adding
 * clock-time strings and worked minutes, and returns the builder's table name for reading the
 * result.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    public class DAAttendanceReport
    {
        public string QueryReport(DbFactory db, CloudParamEntity param, string startDate, string endDate)
        {

            var sqlBuilder = new SqlBuilderEntity(db);

            // The hours text counts hours past whole days plus leftover minutes: 135 minutes gives
            // 2小时15分, and 1500 minutes gives 1小时0分.
            string querysql = @"
SELECT * ,
CONVERT(varchar(100), in_time, 24) as intime,
CONVERT(varchar(100), out_time, 24) as outtime,
DATEDIFF(mi,in_time,out_time) as [minutes],
  (cast(floor((datediff(minute,in_time,out_time) % 1440)/60) as varchar)+'小时'+ 
       cast(((datediff(minute,in_time,out_time))-
           (floor(datediff(minute,in_time,out_time) / 1440) *1440)-
           (floor((datediff(minute,in_time,out_time) % 1440)/60)*60)) as varchar)+'分') as [hours]
into @@temptable
from u_attendance(nolock)
where ope_date between @startDate and @endDate
order by ope_depotid asc,userid asc
";

            sqlBuilder.AddPowerDepot(param);
            sqlBuilder.Sql.AppendLine(querysql);

            // The anonymous object's members supply values for @startDate and @endDate.
            sqlBuilder.Execute(new
            {
                startDate,
                endDate
            });

            return sqlBuilder.TableName;
        }
    }
}
