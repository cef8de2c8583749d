/*
 * Copies every column and row of f22d.dbo.j_style into a new table named by base_style;
 * Insertdata_table runs nothing.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Report.DataAccess
{
    public class DACustomReportTest
    {
        public void Insertbase_style(DbBase db, string base_style, CloudParamEntity p)
        {
            string sql = @"select * into {0} from f22d.dbo.j_style";
            ((DbFactory)db).Execute(string.Format(sql, base_style), null);

        }

        public void Insertdata_table(DbBase db, string data_table, CloudParamEntity p)
        {
        }
    }
}
