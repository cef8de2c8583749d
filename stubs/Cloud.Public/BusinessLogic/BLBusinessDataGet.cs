// Stand-in for the framework's business-data tables: each method copies one kind of document in
// the request's date range (filter_begdate to filter_enddate) into a table of its own, visible
// to the user, and answers the table's name.
using Cloud.Public.Entity;

namespace Cloud.Public.BusinessLogic
{
    public class BLBusinessDataGet
    {
        string Copy(DbFactory db, CloudParamEntity p, string source)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.AppendLine(@"SELECT a.* INTO @@temptable FROM " + source + @" a
WHERE a.sure_date BETWEEN @filter_begdate AND @filter_enddate");
            sql.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });
            return sql.TableName;
        }

        public string GetIndepot(DbFactory db, CloudParamEntity p) { return Copy(db, p, "dbo.view_u_indepot"); }

        public string GetOutdepot(DbFactory db, CloudParamEntity p) { return Copy(db, p, "dbo.view_u_outdepot"); }

        public string GetCertSupplier(DbFactory db, CloudParamEntity p) { return Copy(db, p, "dbo.view_u_certsup"); }
    }
}
