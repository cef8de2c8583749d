/*
 * Stores, changes, deletes and lists saved report layouts in s_custom_report through DbFactory;
 * each method casts its DbBase to DbFactory.
 */
using Cloud.Public;


namespace RENVAREX.Report.DataAccess
{
    public class DACustomReport
    {
        public void add(DbBase db, object data)
        {
            ((DbFactory)db).Insert("s_custom_report", data);
        }

        public void edit(DbBase db, object data, string id)
        {
            ((DbFactory)db).Update("s_custom_report", data, new
            {
                id = id,
            });
        }

        /// <summary>
        /// Deletes only when both id and cr_user match, so a user removes only rows they created.
        /// </summary>
        public void del(DbBase db, string id, string cr_user)
        {
            ((DbFactory)db).Delete("s_custom_report", new
            {
                id = id,
                cr_user = cr_user,
            });
        }

        /// <summary>
        /// 个人报表列表
        /// </summary>
        /// <returns></returns>
        public DbArray getlist(DbBase db, string key_id, string user_id)
        {
            // stype 0 rows are returned only to their creator, while stype 1 and 2 rows go to
            // everyone; all results are limited to the given code.
            string sql = @"SELECT id,code,stype,name,datafields,crossfields,comment,cr_user,cr_name,
    cr_date,paramsjson
FROM dbo.s_custom_report  ( NOLOCK )
WHERE (CASE stype WHEN 0 THEN cr_user END=@user_id OR stype IN(1,2))
	AND code = @key_id
ORDER BY stype,name;";
            return ((DbFactory)db).Query(sql, new
            {
                key_id = key_id,
                user_id = user_id
            });
        }
    }
}
