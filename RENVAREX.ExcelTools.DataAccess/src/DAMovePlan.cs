/*
 * Stores one bill in u_moveplan, its detail lines in u_moveplansub and a per-style rollup in
 * u_moveplanstyle, linked by the header id kept in the code column. Each method runs a single
 * statement on the DbBase it is given. The style groups and totals are derived from the lines
 * alone, so they reflect only lines already inserted.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public;
namespace RENVAREX.ExcelTools.DataAccess
{
    public class DAMovePlan
    {
        public void AddSub(DbBase db, object data)
        {
            db.Insert("u_moveplansub", data);
        }
        /// <summary>
        /// boxid is a ROW_NUMBER over styleid, so it is numbered 1..n anew on each call; columns
        /// other than nums take their MAX within the group.
        /// </summary>
        public DbArray GetMovePlanStyle(DbBase db, string main_id)
        {
            string sql = @"SELECT ROW_NUMBER()OVER(ORDER BY c.styleid) AS boxid,
	MAX(a.style_code) AS id,b.style_id,SUM(a.nums) AS nums,
	MAX(a.j_cost) AS j_cost,MAX(a.j_price) AS j_price,MAX(a.x_price) AS x_price,
	MAX(a.discount) AS discount,MAX(a.s_price) AS s_price,MAX(a.comment) AS comment	
FROM u_moveplansub a
INNER JOIN dbo.b_clothing b ON b.id=a.clothing_id
INNER JOIN dbo.b_style c ON b.style_id=c.id
WHERE a.clothing_id=b.id AND a.code=@main_id
GROUP BY b.style_id,c.styleid";
            return db.Query(sql, new { main_id });
        }
        public void AddMovePlanStyle(DbBase db, object data)
        {
            db.Insert("u_moveplanstyle", data);
        }
        public DbObject GetMovePlanSummany(DbBase db, string main_id)
        {
            return db.Single(@"select sum(nums) as znums,sum(nums*s_price) as spsums,sum(nums*j_cost) as jcsums,
sum(nums*x_price) as xpsums,sum(nums*j_price) as jpsums from u_moveplansub where code=@main_id
             ", new { main_id });
        }
        public void UpdateSummany(DbBase db, object data, string main_id)
        {
            db.Update("u_moveplan", data, new { id = main_id });
        }
        public void delsub(DbBase db, string main_id)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine(@"delete from u_moveplanstyle where code=@main_id;
delete from u_moveplansub where code=@main_id;");
            db.Execute(sql.ToString(), new { main_id });
        }
        public void Add(DbBase db, object data)
        {
            db.Insert("u_moveplan", data);
        }
    }
}
