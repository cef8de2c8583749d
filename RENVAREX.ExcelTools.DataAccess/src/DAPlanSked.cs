/*
 * Saves and reads a bill made of a header in u_plansked, lines in u_planskedsub and per-style rows
 * in u_planskedstyle, the latter two pointing at the header by code. main_id is the code filter
 * for reads and deletes and the header id for UpdateSummany. It therefore has to be the same value
 * in both roles.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public;
namespace RENVAREX.ExcelTools.DataAccess
{
    public class DAPlanSked
    {
        public void AddSub(DbBase db, object data)
        {
            db.Insert("u_planskedsub", data);
        }
        /// <summary>
        /// Lines missing a clothing or style match fall out of the inner joins and count toward no
        /// style.
        /// </summary>
        public DbArray GetPlanSkedStyle(DbBase db, string main_id)
        {
            string sql = @"SELECT ROW_NUMBER()OVER(ORDER BY c.styleid) AS boxid,
	MAX(a.style_code) AS id,b.style_id,SUM(a.nums) AS nums,
	MAX(a.j_cost) AS j_cost,MAX(a.j_price) AS j_price,MAX(a.x_price) AS x_price,
	MAX(a.discount) AS discount,MAX(a.s_price) AS s_price,MAX(a.comment) AS comment	
FROM u_planskedsub a
INNER JOIN dbo.b_clothing b ON b.id=a.clothing_id
INNER JOIN dbo.b_style c ON b.style_id=c.id
WHERE a.clothing_id=b.id AND a.code=@main_id
GROUP BY b.style_id,c.styleid";
            return db.Query(sql, new { main_id });
        }
        public void AddPlanSkedStyle(DbBase db, object data)
        {
            db.Insert("u_planskedstyle", data);
        }
        /// <summary>
        /// Each sum weights a price by nums, so lines of 4 at j_price 10 and 1 at j_price 30 give
        /// jpsums 70.
        /// </summary>
        public DbObject GetPlanSkedSummany(DbBase db, string main_id)
        {
            return db.Single(@"select sum(nums) as znums,sum(nums*s_price) as spsums,sum(nums*j_cost) as jcsums,
sum(nums*x_price) as xpsums,sum(nums*j_price) as jpsums from u_planskedsub where code=@main_id
             ", new { main_id });
        }
        public void UpdateSummany(DbBase db, object data, string main_id)
        {
            db.Update("u_plansked", data, new { id = main_id });
        }
        public void delsub(DbBase db, string main_id)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine(@"delete from u_planskedstyle where code=@main_id;
delete from u_planskedsub where code=@main_id;");
            db.Execute(sql.ToString(), new { main_id });
        }
        public void Add(DbBase db, object data)
        {
            db.Insert("u_plansked", data);
        }
    }
}
