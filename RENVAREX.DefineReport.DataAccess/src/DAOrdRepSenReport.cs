/*
 * Combines three row tables whose names the caller passes in, the first two of which are matched
 * on style_id, color_id and size_id. GetIndentTableSize runs a query listing every size code found
 * in any of them. GetIndentTable only returns SQL text, for the caller to run, that totals
 * quantities and price sums per style, color and size code across four labelled branches. Both
 * format the names straight into the SQL, so the tables must exist on the connection that runs it
 * and carry size_id (and, for GetIndentTable, style_id, color_id, nums and the three price
 * columns).
 */
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    public class DAOrdRepSenReport
    {

        /// <summary>
        /// Each branch maps size_id to b_size.sizeid; UNION and then GROUP BY sizeid collapse the
        /// labelled branches so each size code comes back once.
        /// </summary>
        public DbArray GetIndentTableSize(DbReport db, string indent_temp, string indent_sell, string indent_stock)
        {
            StringBuilder pSql = new StringBuilder();
            pSql.AppendFormat(@"SELECT A.sizeid FROM (
                                   SELECT DISTINCT '订补货' AS btype, B.sizeid AS sizeid FROM {0} AS A
                                   INNER JOIN dbo.b_size B ON A.size_id = B.id
                                   UNION
                                   SELECT DISTINCT '发货' AS btype, B.sizeid AS sizeid FROM {1} AS A
                                   INNER JOIN dbo.b_size B ON A.size_id = B.id
                                   UNION
                                   SELECT DISTINCT '未发' AS btype, C.sizeid AS sizeid FROM {0} AS A
                                   LEFT JOIN {1} AS B ON A.style_id = B.style_id AND A.color_id = B.color_id AND A.size_id = B.size_id
                                   INNER JOIN dbo.b_size C ON A.size_id = C.id
                                   UNION
                                   SELECT DISTINCT '库存' AS btype, C.sizeid AS sizeid FROM {2} AS A
                                   INNER JOIN dbo.b_size C ON A.size_id = C.id
                               ) AS A
                               GROUP BY A.sizeid"
                                , indent_temp
                                , indent_sell
                                , indent_stock
                            );

            // No parameters are passed because the only inputs are the table names already
            // formatted into the text.
            return db.Query(pSql.ToString(), null);
        }

        /// <summary>
        /// Inner branches total each source per style_id, color_id and size_id, including nums
        /// times j_price, x_price and s_price; the third keeps only first-table rows with no
        /// matching second-table row. The btype label keeps equal rows from different branches
        /// apart under UNION, and the outer GROUP BY adds all branches together. Example: a size
        /// with 10 in the first table, 4 in the second and 3 in the third gives nums 17; with no
        /// second-table row it gives 10 + 10 + 3 = 23.
        /// </summary>
        public string GetIndentTable(DbReport db, string indent_temp, string indent_sell, string indent_stock)
        {

            StringBuilder pSql = new StringBuilder();

            pSql.AppendFormat(@"SELECT B.styleid ,C.colorid,D.sizeid,SUM(A.nums) AS nums,SUM(A.jsums) AS jsums,SUM(A.xsums) AS xsums,SUM(A.ssums) AS sums FROM (SELECT DISTINCT '订补货' AS btype, A.style_id ,A.color_id,A.size_id,SUM(A.nums) AS nums,SUM(A.nums * A.j_price) AS jsums,SUM(A.nums * A.x_price) AS xsums,SUM(A.nums * A.s_price) AS ssums FROM {0} AS A GROUP BY A.style_id, A.color_id, A.size_id
                                 UNION
                                 SELECT DISTINCT '发货' AS btype, A.style_id ,A.color_id,A.size_id,SUM(A.nums) AS nums,SUM(A.nums * A.j_price) AS jsums,SUM(A.nums * A.x_price) AS xsums,SUM(A.nums * A.s_price) AS ssums FROM {1} AS A GROUP BY A.style_id, A.color_id, A.size_id
                                 UNION
                                 SELECT DISTINCT '未发' AS btype, A.style_id ,A.color_id,A.size_id,SUM(A.nums) AS nums,SUM(A.nums * A.j_price) AS jsums,SUM(A.nums * A.x_price) AS xsums,SUM(A.nums * A.s_price) AS ssums FROM {0} AS A
                                 LEFT JOIN {1} AS B ON A.style_id = B.style_id AND A.color_id = B.color_id AND A.size_id = B.size_id WHERE B.size_id IS NULL GROUP BY A.style_id, A.color_id, A.size_id
                                 UNION
                                 SELECT DISTINCT '库存' AS btype, A.style_id ,A.color_id,A.size_id,SUM(A.nums) AS nums,SUM(A.nums * A.j_price) AS jsums,SUM(A.nums * A.x_price) AS xsums,SUM(A.nums * A.s_price) AS ssums FROM {2} AS A GROUP BY A.style_id, A.color_id, A.size_id
                                 ) AS A
                                 INNER JOIN dbo.b_style B ON A.style_id = B.id
                                 INNER JOIN dbo.b_color C ON A.color_id = C.id
                                 INNER JOIN dbo.b_size D ON A.size_id = D.id
                                 GROUP BY B.styleid,C.colorid,D.sizeid"
                                , indent_temp
                                , indent_sell
                                , indent_stock
                            );

            // The SQL is returned unexecuted, and the inner ssums total comes out under the name
            // sums.
            return pSql.ToString();
        }
    }
}
