/*
 * Builds the data for a box-code detail report from the rows of one box code in u_tmboxsub.
 * GetStockSizeType returns the sizes in that box as an ordered list for column headers.
 * GetStockTwo writes one row per style and colour into a caller-named temp table, with one
 * quantity column per size. Both methods add the style permission step to the command first and
 * inner join #sty, so only styles present in #sty are counted.
 */
using System;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using System.Data.SqlClient;
using System.Data;

namespace RENVAREX.NewCustomReport.DataAccess
{
    /// <summary>
    /// 箱明细查询报表
    /// </summary>
    public class DABoxSingleDetail
    {
        #region 获取箱码明细的尺寸横栏
        /// <summary>
        /// 获取箱码明细的尺寸横栏
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <param name="filter_code">箱码单号</param>
        /// <returns>箱码明细尺寸集合</returns>
        public DbArray GetStockSizeType(DbReport db, CloudParamEntity p, string filter_code)
        {
            SqlBuilderEntity cmd = new SqlBuilderEntity(db);
            cmd.AddPowerStyle(p);
            // DISTINCT covers showorder and sizeid together, so a size id stored with two
            // showorder values appears twice; null size ids are dropped.
            cmd.Append($@"
SELECT distinct c.showorder,c.sizeid as sizename
FROM u_tmboxsub a (NOLOCK)
INNER JOIN b_clothing b (NOLOCK) on a.clothing_id=b.id
INNER JOIN b_size c (NOLOCK) on b.size_id=c.id
INNER JOIN #sty sty on b.style_id=sty.id
WHERE a.code=@filter_code AND c.sizeid IS NOT NULL
ORDER BY c.showorder,c.sizeid
");
            return db.Query(cmd.Sql.ToString(),
                new { filter_code = filter_code }
                );
        }
        #endregion

        #region 获取箱码明细
        /// <summary>
        /// 获取箱码明细(分货品汇总)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="filter_code">箱码单号</param>
        /// <returns>结果临时表名</returns>
        public string GetStockTwo(DbReport db, string filter_code, CloudParamEntity param, string temptable, string cz_id,string tab)
        {
            SqlBuilderEntity cmd = new SqlBuilderEntity(db);
            cmd.AddPowerStyle(param);
            // Sizes are grouped and sorted by their largest showorder, which sets the
            // left-to-right order of the size columns built below.
            string sql = $@"
SELECT c.sizeid
FROM u_tmboxsub a (NOLOCK)
INNER JOIN b_clothing b (NOLOCK) on a.clothing_id=b.id
INNER JOIN b_size c (NOLOCK) on b.size_id=c.id
INNER JOIN #sty sty on b.style_id=sty.id
WHERE a.code=@filter_code
GROUP BY c.sizeid
ORDER BY MAX(c.showorder)";
            // The command's existing SQL is put in front so the size query runs after the
            // permission step it depends on.
            sql = cmd.ToSql() + sql;

            DataTable datasize = db.QueryTable(sql,
                new { filter_code = filter_code });
            // Dropping any earlier copy keeps the SELECT INTO below from failing when the same
            // session runs the report again.
            cmd.Sql.Append($@"IF OBJECT_ID('tempdb..#Temp_StyleColorSize') <> 0 DROP TABLE #Temp_StyleColorSize;
                            ");
            cmd.Sql.Append($@"SELECT s.styleid ,
						            s.s_name as style_name,
						            MAX(s.x_price) x_price ,
                                    MAX(sub.s_price) s_price ,
                                    MAX(sk.discount) discount ,
                                    cl.colorid,
						            cl.colorname ,
						            SUM(sk.nums) nums ,
                                    SUM(sub.s_price * sk.nums) spsums,
						            SUM(s.x_price * sk.nums) s_money,
		    ");
            // With no sizes found, the result has only the style, colour, price and total columns
            // plus s_order.
            if (datasize != null && datasize.Rows.Count != 0)
            {
                foreach (DataRow dr in datasize.Rows)
                {
                    // Single quotes are doubled so a size id containing a quote stays a valid SQL
                    // literal and column alias.
                    string sizeid = Convert.ToString(dr["sizeid"]).Replace("'", "''");
                    // For sizes S and M this emits SUM(case sz.sizeid when 'S' THEN sk.nums ELSE
                    // NULL END) as 'S', and likewise for M, each ending in a comma.
                    cmd.Sql.Append(" SUM(case sz.sizeid when '" + sizeid + "' ").
                        Append(" THEN  sk.nums ELSE NULL END ) as  '" + sizeid + "',");
                }
            }
            // The constant column closes the list left open by the trailing comma of the last size
            // column.
            cmd.Sql.Append("  1  as s_order ");
            // Prices come from the {tab} rows whose code is cz_id, matched by clothing; spsums
            // multiplies that price by quantity, e.g. s_price 50 with nums 3 gives 150.
            cmd.Sql.Append($@"into #Temp_StyleColorSize
			                            from u_tmboxsub sk
                                        inner join dbo.b_clothing clt (NOLOCK) on sk.clothing_id = clt.id
                                        inner join dbo.b_style s (NOLOCK) on clt.style_id = s.id
                                        inner join #sty sty on s.id = sty.id
                                        inner join dbo.b_color cl (NOLOCK) on clt.color_id = cl.id
                                        inner join dbo.b_size sz (NOLOCK) on clt.size_id = sz.id       
                                        inner join {tab} sub (NOLOCK) on sk.clothing_id = sub.clothing_id            where sk.code = @filter_code AND sub.code=@cz_id
                                        group by s.styleid,s.s_name,cl.colorid,cl.colorname
                                       ");
            // xuhao numbers the rows by style id, so rows of the same style receive consecutive
            // numbers.
            cmd.Sql.Append($@"          SELECT  ROW_NUMBER() OVER ( ORDER BY z.styleid ) AS xuhao ,
                                    * 
                            into {temptable}
                            FROM    ( SELECT    *
                                      FROM #Temp_StyleColorSize ");
            cmd.Sql.Append(") z " +
                "\r\n                            ORDER BY z.styleid,z.s_order;");
            cmd.Sql.Append($@"select * from {temptable};");
            cmd.Execute(new
            {
                filter_code = filter_code,
                cz_id = cz_id,
            });

            // The caller's table name is returned unchanged; the rows are read from it afterwards.
            return temptable;
        }
        #endregion
    }
}
