/*
 * Persists a bill whose header sits in u_outindentset, whose lines sit in u_outindentsetsub and
 * whose style rollup sits in u_outindentsetstyle, with child rows naming the header id in code.
 * Nothing is cached: the style rows and totals returned here are recomputed from the lines on
 * every call. UpdateSummany writes whatever totals object it is given onto the header.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public;
namespace RENVAREX.ExcelTools.DataAccess
{
    public class DAOutIndentSet
    {
        public void AddSub(DbBase db, object data)
        {
            db.Insert("u_outindentsetsub", data);
        }
        /// <summary>
        /// Inner joins keep only lines whose clothing and style exist; lines of 2 and 4 pieces in
        /// one style show that style with nums 6.
        /// </summary>
        public DbArray GetOutIndentSetStyle(DbBase db, string main_id)
        {
            string sql = @"SELECT ROW_NUMBER()OVER(ORDER BY c.styleid) AS boxid,
	MAX(a.style_code) AS id,b.style_id,SUM(a.nums) AS nums,
	MAX(a.j_cost) AS j_cost,MAX(a.j_price) AS j_price,MAX(a.x_price) AS x_price,
	MAX(a.discount) AS discount,MAX(a.s_price) AS s_price,MAX(a.comment) AS comment	
FROM u_outindentsetsub a
INNER JOIN dbo.b_clothing b ON b.id=a.clothing_id
INNER JOIN dbo.b_style c ON b.style_id=c.id
WHERE a.clothing_id=b.id AND a.code=@main_id
GROUP BY b.style_id,c.styleid";
            return db.Query(sql, new { main_id });
        }
        public void AddOutIndentSetStyle(DbBase db, object data)
        {
            db.Insert("u_outindentsetstyle", data);
        }
        /// <summary>
        /// A bill with no lines yields NULL sums.
        /// </summary>
        public DbObject GetOutIndentSetSummany(DbBase db, string main_id)
        {
            return db.Single(@"select sum(nums) as znums,sum(nums*s_price) as spsums,sum(nums*j_cost) as jcsums,
sum(nums*x_price) as xpsums,sum(nums*j_price) as jpsums from u_outindentsetsub where code=@main_id
             ", new { main_id });
        }
        public void UpdateSummany(DbBase db, object data, string main_id)
        {
            db.Update("u_outindentset", data, new { id = main_id });
        }
        public void delsub(DbBase db, string main_id)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine(@"delete from u_outindentsetstyle where code=@main_id;
delete from u_outindentsetsub where code=@main_id;");
            db.Execute(sql.ToString(), new { main_id });
        }
        public void Add(DbBase db, object data)
        {
            db.Insert("u_outindentset", data);
        }
    }
}
