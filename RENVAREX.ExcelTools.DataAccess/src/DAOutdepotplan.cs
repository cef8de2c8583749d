/*
 * Stores a bill as a header in u_outdepotplan, plus lines in u_outdepotplansub and style rows in
 * u_outdepotplanstyle, with the header id repeated in the code column of the child rows. All
 * methods take the connection as a parameter and run one statement each. Reads of style groups and
 * totals use only the lines table.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public;
namespace RENVAREX.ExcelTools.DataAccess
{
    public class DAOutdepotplan
    {
        public void AddSub(DbBase db, object data)
        {
            db.Insert("u_outdepotplansub", data);
        }
        /// <summary>
        /// boxid is numbered 1..n by styleid anew on each call; lines whose clothing_id or style_id
        /// has no match in b_clothing or b_style are dropped.
        /// </summary>
        public DbArray GetOutdepotplanStyle(DbBase db, string main_id)
        {
            string sql = @"SELECT ROW_NUMBER()OVER(ORDER BY c.styleid) AS boxid,
	MAX(a.style_code) AS id,b.style_id,SUM(a.nums) AS nums,
	MAX(a.j_cost) AS j_cost,MAX(a.j_price) AS j_price,MAX(a.x_price) AS x_price,
	MAX(a.discount) AS discount,MAX(a.s_price) AS s_price,MAX(a.comment) AS comment	
FROM u_outdepotplansub a
INNER JOIN dbo.b_clothing b ON b.id=a.clothing_id
INNER JOIN dbo.b_style c ON b.style_id=c.id
WHERE a.clothing_id=b.id AND a.code=@main_id
GROUP BY b.style_id,c.styleid";
            return db.Query(sql, new { main_id });
        }
        public void AddOutdepotplanStyle(DbBase db, object data)
        {
            db.Insert("u_outdepotplanstyle", data);
        }
        public DbObject GetOutdepotplanSummany(DbBase db, string main_id)
        {
            return db.Single(@"select sum(nums) as znums,sum(nums*s_price) as spsums,sum(nums*j_cost) as jcsums,
sum(nums*x_price) as xpsums,sum(nums*j_price) as jpsums from u_outdepotplansub where code=@main_id
             ", new { main_id });
        }
        public void UpdateSummany(DbBase db, object data, string main_id)
        {
            db.Update("u_outdepotplan", data, new { id = main_id });
        }
        /// <summary>
        /// Style rows are deleted before lines, both keyed by code; the header row is untouched.
        /// </summary>
        public void delsub(DbBase db, string main_id)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine(@"delete from u_outdepotplanstyle where code=@main_id;
delete from u_outdepotplansub where code=@main_id;");
            db.Execute(sql.ToString(), new { main_id });
        }
        public void Add(DbBase db, object data)
        {
            db.Insert("u_outdepotplan", data);
        }
    }
}
