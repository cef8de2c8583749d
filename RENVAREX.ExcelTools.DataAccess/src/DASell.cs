/*
 * Covers one bill across u_sell (header), u_sellsub (lines) and u_sellstyle (per-style rows), with
 * the child tables carrying the header id in code. No state is held; each call runs one statement
 * on the DbBase passed in. The style and total queries read only the lines.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public;
namespace RENVAREX.ExcelTools.DataAccess
{
    public class DASell
    {
        public void AddSub(DbBase db, object data)
        {
            db.Insert("u_sellsub", data);
        }
        /// <summary>
        /// Lines sharing a style merge into one row with summed nums and the MAX of each other
        /// field, so prices 90 and 95 in one style show 95.
        /// </summary>
        public DbArray GetSellStyle(DbBase db, string main_id)
        {
            string sql = @"SELECT ROW_NUMBER()OVER(ORDER BY c.styleid) AS boxid,
	MAX(a.style_code) AS id,b.style_id,SUM(a.nums) AS nums,
	MAX(a.j_cost) AS j_cost,MAX(a.j_price) AS j_price,MAX(a.x_price) AS x_price,
	MAX(a.discount) AS discount,MAX(a.s_price) AS s_price,MAX(a.comment) AS comment	
FROM u_sellsub a
INNER JOIN dbo.b_clothing b ON b.id=a.clothing_id
INNER JOIN dbo.b_style c ON b.style_id=c.id
WHERE a.clothing_id=b.id AND a.code=@main_id
GROUP BY b.style_id,c.styleid";
            return db.Query(sql, new { main_id });
        }
        public void AddSellStyle(DbBase db, object data)
        {
            db.Insert("u_sellstyle", data);
        }
        /// <summary>
        /// A bill with no lines gives NULL in every total, and a line with a NULL price adds
        /// nothing to that total.
        /// </summary>
        public DbObject GetSellSummany(DbBase db, string main_id)
        {
            return db.Single(@"select sum(nums) as znums,sum(nums*s_price) as spsums,sum(nums*j_cost) as jcsums,
sum(nums*x_price) as xpsums,sum(nums*j_price) as jpsums from u_sellsub where code=@main_id
             ", new { main_id });
        }
        public void UpdateSummany(DbBase db, object data, string main_id)
        {
            db.Update("u_sell", data, new { id = main_id });
        }
        public void delsub(DbBase db, string main_id)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine(@"delete from u_sellstyle where code=@main_id;
delete from u_sellsub where code=@main_id;");
            db.Execute(sql.ToString(), new { main_id });
        }
        public void Add(DbBase db, object data)
        {
            db.Insert("u_sell", data);
        }
    }
}
