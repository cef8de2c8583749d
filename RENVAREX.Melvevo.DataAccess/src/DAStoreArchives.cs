/*
 * Builds and runs queries that list depots with their merchant names, limited to depot ids present
 * in the temporary table #dpt. Each method calls AddPowerDepot before appending a SELECT that
 * joins #dpt, then passes GridEx to Query, which supplies the sort-key mapping and empty table
 * setup and cleanup hooks.
 */
using System;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Melvevo.DataAccess
{
    public class DAStoreArchives
    {
        #region GetGridEx
        public DbArray GetTable(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerDepot(p);

            sb.AppendLine(@"
SELECT 
a.s_name AS merchant_name,
b.depotid,
b.s_name AS depot_name,
b.f_name AS depot_fname,
b.st_add,
b.st_lx_name,
b.st_phone,
b.st_depotarea,
b.st_district,
b.st_province,
b.st_city,
b.st_mail,
b.comment
FROM dbo.b_merchant a
LEFT JOIN dbo.b_depot b ON a.id = b.merchant_id
INNER JOIN #dpt c ON c.id = b.id
WHERE 1=1  
AND b.states =1  
");
            // With no parentheses, AND binds tighter than OR, so when states is "0" the filter
            // becomes (active) OR (states below zero).
            if (p.Get("states").Value == "0")
            {
                sb.Append(@" OR b.states<0 ");
            }


            return sb.Query(new GridEx());
        }
        private class GridEx : IGridInfoEx
        {
            #region IGridInfoEx 成员

            /// <summary>
            /// Maps sort keys from the request parameters to the SQL expressions used for ordering.
            /// </summary>
            public SqlOrderByBuilder OrderBy(CloudParamEntity p)
            {
                SqlOrderByBuilder by = new SqlOrderByBuilder(p);
                by.UseTable("dbo.b_merchant");
                by.Add("id", "m.id");
                by.Add("fileName", "m.s_name");
                by.Add("mta_time", "m.mta_time");
                by.Add("mitiTM", "m.mitiTM");
                by.Add("mitiPersonId", "u2.s_name");
                by.Add("templateTM", "m.templateTM");
                by.Add("tempPersonId", "u3.s_name");
                by.Add("appcompanyTM", "m.appcompanyTM");
                by.Add("appCompanyPersonId", "u4.s_name");
                by.Add("ticketId", "v.ticketId");
                by.Add("fkAward", "m.fkAward");

                return by;
            }

            /// <summary>
            /// Creates no table, so the query depends only on #dpt.
            /// </summary>
            public void CreateTable(Cloud.Public.DbBase db, Cloud.Public.DbSession ss)
            {
            }

            public void ClearTable(Cloud.Public.DbBase db, Cloud.Public.DbSession ss)
            {
            }

            #endregion
        }
        #endregion

        #region GetGridEx2
        public DbArray GetTable2(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerDepot(p);
            // A null name becomes empty, giving LIKE '%%'; doubling quotes turns O'Neil into
            // O''Neil so it stays inside the literal.
            string depotName = (p.Get("depot_name").Value ?? string.Empty).Replace("'", "''");
            sb.AppendLine(string.Format(@" 
SELECT a.s_name AS merchant_name,
b.depotid,
b.s_name AS depot_name,
b.f_name AS depot_fname,
b.st_add,
b.st_lx_name,
b.st_phone,
b.st_depotarea,
b.st_district,
b.st_province,
b.st_city,
b.st_mail,
b.comment
FROM dbo.b_merchant a
LEFT JOIN dbo.b_depot b ON a.id = b.merchant_id
INNER JOIN #dpt c ON c.id = b.id
WHERE 1=1  
AND	b.s_name LIKE '%{0}%' 
AND (b.states =1 
", depotName));
            // The parenthesis opened before b.states is closed next, so the name filter applies to
            // both branches: (states = 1 OR states < 0).
            if (p.Get("states").Value == "0")
            {
                sb.Append(@" OR b.states<0 ");
            }
            sb.Append(") ");


            return sb.Query(new GridEx());
        }
        #endregion
    }
}
