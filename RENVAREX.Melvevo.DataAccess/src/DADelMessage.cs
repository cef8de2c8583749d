/*
 * Reads and deletes rows of dbo.sms_message: GetData returns every row numbered by id, and
 * DelDataByid removes either all rows or only the ids given as a comma-separated list.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public;
using System.Data.SqlClient;
using Cloud.Public.Entity;

namespace RENVAREX.Melvevo.DataAccess
{
    public class DADelMessage
    {
        public DbArray GetData(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);

            sb.Append("SELECT ROW_NUMBER()OVER(ORDER BY id) AS xuhao,* FROM dbo.sms_message");

            return sb.Query(new { });
        }

        public DbArray DelDataByid(DbBase db, CloudParamEntity p)
        {

            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            string id = p.Get("id").Value;

            // Only this exact marker text clears the whole table; any other value is treated as a
            // list of ids.
            if (id == "全部删除")
            {
              

                sb.Append("DELETE  FROM dbo.sms_message");
            }
            else
            {
                StringBuilder ids = new StringBuilder();
                foreach (string part in (id ?? "").Split(','))
                {
                    long value;
                    if (long.TryParse(part.Trim(), out value))
                        ids.Append(value).Append(',');
                }
                // Parts that do not parse as a long are dropped, and the trailing 0 closes the
                // list after the last comma, so " 5, x,7" gives in(5,7,0) and an empty or null id
                // gives in(0).
                sb.Append(string.Format("DELETE  FROM dbo.sms_message WHERE id in({0}0)", ids));
            }
            return sb.Query(new { });
        }
    }
}
