/*
 * Manages a bill stored as a header in u_quota, lines in u_quotasub and style rows in
 * u_quotastyle, where child rows hold the header id in code. Style groups and totals are computed
 * from the lines on request. AddQuotaStyle and UpdateSummany write whatever object they are given.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public;
namespace RENVAREX.ExcelTools.DataAccess
{
    public class DAQuota
    {
        public void AddSub(DbBase db, object data)
        {
            db.Insert("u_quotasub", data);
        }
        /// <summary>
        /// For each style, nums is the sum and the other columns the MAX over its lines, with boxid
        /// ranking the styles by styleid from 1.
        /// </summary>
        public DbArray GetQuotaStyle(DbBase db, string main_id)
        {
            string sql = @"SELECT ROW_NUMBER()OVER(ORDER BY c.styleid) AS boxid,
	MAX(a.style_code) AS id,b.style_id,SUM(a.nums) AS nums,
	MAX(a.j_cost) AS j_cost,MAX(a.j_price) AS j_price,MAX(a.x_price) AS x_price,
	MAX(a.discount) AS discount,MAX(a.s_price) AS s_price,MAX(a.comment) AS comment	
FROM u_quotasub a
INNER JOIN dbo.b_clothing b ON b.id=a.clothing_id
INNER JOIN dbo.b_style c ON b.style_id=c.id
WHERE a.clothing_id=b.id AND a.code=@main_id
GROUP BY b.style_id,c.styleid";
            return db.Query(sql, new { main_id });
        }
        public void AddQuotaStyle(DbBase db, object data)
        {
            db.Insert("u_quotastyle", data);
        }
        public DbObject GetQuotaSummany(DbBase db, string main_id)
        {
            return db.Single(@"select sum(nums) as znums,sum(nums*s_price) as spsums,sum(nums*j_cost) as jcsums,
sum(nums*x_price) as xpsums,sum(nums*j_price) as jpsums from u_quotasub where code=@main_id
             ", new { main_id });
        }
        public void UpdateSummany(DbBase db, object data, string main_id)
        {
            db.Update("u_quota", data, new { id = main_id });
        }
        /// <summary>
        /// Clears the bill's style rows and lines in one batch; the u_quota header is left in
        /// place.
        /// </summary>
        public void delsub(DbBase db, string main_id)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine(@"delete from u_quotastyle where code=@main_id;
delete from u_quotasub where code=@main_id;");
            db.Execute(sql.ToString(), new { main_id });
        }
        public void Add(DbBase db, object data)
        {
            db.Insert("u_quota", data);
        }
    }
}
