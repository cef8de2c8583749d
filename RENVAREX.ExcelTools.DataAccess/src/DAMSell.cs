/*
 * Reads and writes one bill spread over three tables: a header in u_msell, detail rows in
 * u_msellsub and per-style rows in u_msellstyle. The detail and style rows hold the header id in
 * their code column. The class keeps no state, and both the style rollup and the totals are
 * computed from u_msellsub alone.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public;
namespace RENVAREX.ExcelTools.DataAccess
{
    public class DAMSell
    {
        public void AddSub(DbBase db, object data)
        {
            db.Insert("u_msellsub", data);
        }
        /// <summary>
        /// For each style, nums is summed and every other column takes its MAX, so two rows with
        /// s_price 100 and 120 report 120; boxid numbers the groups 1..n by styleid.
        /// </summary>
        public DbArray GetMSellStyle(DbBase db, string main_id)
        {
            string sql = @"SELECT ROW_NUMBER()OVER(ORDER BY c.styleid) AS boxid,
	MAX(a.style_code) AS id,b.style_id,SUM(a.nums) AS nums,
	MAX(a.j_cost) AS j_cost,MAX(a.j_price) AS j_price,MAX(a.x_price) AS x_price,
	MAX(a.discount) AS discount,MAX(a.s_price) AS s_price,MAX(a.comment) AS comment	
FROM u_msellsub a
INNER JOIN dbo.b_clothing b ON b.id=a.clothing_id
INNER JOIN dbo.b_style c ON b.style_id=c.id
WHERE a.clothing_id=b.id AND a.code=@main_id
GROUP BY b.style_id,c.styleid";
            return db.Query(sql, new { main_id });
        }
        public void AddMSellStyle(DbBase db, object data)
        {
            db.Insert("u_msellstyle", data);
        }
        /// <summary>
        /// When no detail rows match, every total comes back NULL.
        /// </summary>
        public DbObject GetMSellSummany(DbBase db, string main_id)
        {
            return db.Single(@"select sum(nums) as znums,sum(nums*s_price) as spsums,sum(nums*j_cost) as jcsums,
sum(nums*x_price) as xpsums,sum(nums*j_price) as jpsums from u_msellsub where code=@main_id
             ", new { main_id });
        }
        public void UpdateSummany(DbBase db, object data, string main_id)
        {
            db.Update("u_msell", data, new { id = main_id });
        }
        public void delsub(DbBase db, string main_id)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine(@"delete from u_msellstyle where code=@main_id;
delete from u_msellsub where code=@main_id;");
            db.Execute(sql.ToString(), new { main_id });
        }
        public void Add(DbBase db, object data)
        {
            db.Insert("u_msell", data);
        }
    }
}
