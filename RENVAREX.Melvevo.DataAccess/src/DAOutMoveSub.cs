/*
 * Reads outbound order lines for a set of order ids and returns them either as a grid with one
 * quantity column per size or as the list of sizes involved. Both methods read a JSON array from
 * the "id" parameter and keep only entries whose "id" parses as a long. They join those ids with
 * trailing commas, and the SQL appends a literal 0 to close the IN list. Both queries use the same
 * joins and filter, so GetSize lists the sizes that GetTable spreads into columns.
 */
using System.Linq;
using System.Text;

using Cloud.Public;
using Cloud.Public.Entity;
using System.Data;
using System.Data.SqlClient;

namespace RENVAREX.Melvevo.DataAccess
{
    public class DAOutMoveSub
    {
        /// <summary>
        /// Returns one row per order code, style, color and depot, with the summed quantity of each
        /// size in its own column and a running number xuhao ordered by code.
        /// </summary>
        public DbArray GetTable(DbBase db, CloudParamEntity p)
        {
            // The ids are written into the SQL text rather than passed as parameters, so only
            // values that parse as long are kept.
            DbArray arry = JsonHelper.JsonToDbArray(p.Get("id").Value);
            string ids = "";
            foreach (var item in arry)
            {
                long idValue;
                // Example: [{"id":"12"},{"id":"x"},{"id":"7"}] gives "12,7,", so the IN list
                // becomes (12,7,0). An empty array gives (0).
                if (long.TryParse(item.GetString("id"), out idValue))
                {
                    ids += idValue + ",";
                }
            }

            // First copies the joined rows into #main. It then builds a bracketed, comma-separated
            // list of the distinct sizeid values, for example [S],[M]. PIVOT needs literal column
            // names, so the pivot is run as dynamic SQL that sums nums for each size.
            var sql = new SqlBuilderEntity(db);
            sql.Append(string.Format(@"IF OBJECT_ID('tempdb..#main')<>0 DROP TABLE #main;
                                     SELECT 
                                     d.st_type AS style_zl,
                                     d.st_pitch AS style_dw,
                                     d.st_xl AS style_xl,
                                     d.styleid AS style_id,
                                     d.s_name AS style_name,
                                     e.colorid AS color_id,
                                     e.colorname AS color_name,
                                     f.sizeid AS sizeid,
                                     g.s_name AS depot_name,
                                     a.code AS code,
                                     b.nums AS nums INTO #main
                                     FROM dbo.u_outindentset a
                                     LEFT JOIN dbo.u_outindentsetsub b ON a.id = b.code 
                                     LEFT JOIN dbo.b_clothing c ON c.id = b.clothing_id
                                     LEFT JOIN dbo.b_style d ON d.id = c.style_id
                                     LEFT JOIN dbo.b_color e ON e.id = c.color_id
                                     LEFT JOIN dbo.b_size f ON f.id = c.size_id
                                     LEFT JOIN dbo.b_depot g ON g.id = a.depot_id
                                     WHERE
                                     a.id in ( {0}0 )
                                      ORDER BY
                                      d.st_type
                                    , d.st_pitch
                                    , d.st_xl
                                    , d.styleid
                                    , e.colorid

                                    IF object_id('tempdb..##th_size')<>0 drop table ##th_size;
                                    declare @th_sql_str varchar(MAX)
                                    declare @th_sql_col varchar(MAX)
                                    select @th_sql_col = isnull(@th_sql_col + ',','') + quotename(sizeid)   from #main group by  sizeid
                                    set @th_sql_str = 'select row_number() over (order by code) as xuhao,*  from (select *  from #main) p pivot (sum(nums) for sizeid in ('+@th_sql_col+')) as pvt'						
                                    exec (@th_sql_str) "
                                    , ids));
          
            // No parameters are bound, because the ids are already part of the text.
            return sql.Query(new { });
        }

        /// <summary>
        /// Returns each distinct size id once, with its showorder, sorted by showorder, for the
        /// same orders that GetTable reads.
        /// </summary>
        public DbArray GetSize(DbBase db, CloudParamEntity p)
        {
            DbArray arry = JsonHelper.JsonToDbArray(p.Get("id").Value);
            string ids = "";
            foreach (var item in arry)
            {
                long idValue;
                if (long.TryParse(item.GetString("id"), out idValue))
                {
                    ids += idValue + ",";
                }
            }

            var sql = new SqlBuilderEntity(db);
            sql.Append(string.Format(@" 
                             SELECT  DISTINCT f.sizeid,f.showorder
                             FROM dbo.u_outindentset a
                             LEFT JOIN dbo.u_outindentsetsub b ON a.id = b.code 
                             LEFT JOIN dbo.b_clothing c ON c.id = b.clothing_id
                             LEFT JOIN dbo.b_style d ON d.id = c.style_id
                             LEFT JOIN dbo.b_color e ON e.id = c.color_id
                             LEFT JOIN dbo.b_size f ON f.id = c.size_id
                             LEFT JOIN dbo.b_depot g ON g.id = a.depot_id
                             WHERE
                             a.id in ( {0}0 )
                             ORDER BY f.showorder"
                                   , ids));

            // No parameters are needed, because the ids are already in the SQL text.
            return sql.Query(new { });
        }
    }
}
