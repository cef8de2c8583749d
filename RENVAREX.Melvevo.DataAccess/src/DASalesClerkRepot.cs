/*
 * Lists employees of the depots listed in #dpt. The list is numbered by employee code, shows the
 * depot name and dates as yyyy-mm-dd text, and turns the numeric states into a text label.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System.Data.SqlClient;

namespace RENVAREX.Melvevo.DataAccess
{
    public class DASalesClerkRepot
    {
        /// <summary>
        /// A states value of 1, -1 or -3 gets its own label. Any other value, including 0 or NULL,
        /// falls to the ELSE label.
        /// </summary>
        public DbArray GetTable(DbBase db, CloudParamEntity p)
        {

            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // The SELECT's INNER JOIN uses #dpt, which this text does not create, so this call
            // must stay before it.
            sql.AddPowerDepot(p);
            sql.AppendLine(" SELECT  ROW_NUMBER()OVER(ORDER BY a.code) xuhao, " +
                " code,name,a.helpid,b.s_name,st_sex,st_dut,st_num,st_sacle," +
                " CONVERT(VARCHAR(100),a.st_birthday,23) st_birthday," +
                " CONVERT(VARCHAR(100),a.st_entry,23) st_entry," +
                " CONVERT(VARCHAR(100),a.st_leave,23) st_leave," +
                " st_work,a.st_phone,st_address,a.comment," +
                "(CASE WHEN a.states=1 THEN '启用'" +
                " WHEN a.states=-1 THEN '停用'" +
                " WHEN a.states=-3 THEN '离职'" +
	            " ELSE '草稿' END) states " +
                " FROM dbo.b_employe a " +
                " LEFT JOIN dbo.b_depot b ON a.depot_id = b.id " +
                " INNER JOIN #dpt c on c.id = a.depot_id " +
                " ORDER BY xuhao ,code");
            return sql.Query(new { });
        }
    }
}
