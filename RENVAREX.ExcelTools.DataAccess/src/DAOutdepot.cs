/*
 * Writes and reads one bill across u_outdepot (header), u_outdepotsub (lines) and u_outdepotstyle
 * (per-style rollup). The lines and rollup rows store the header id in code. The rollup and the
 * money totals are derived from the lines, so they cover only lines inserted before the call.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public;
namespace RENVAREX.ExcelTools.DataAccess
{
    public class DAOutdepot
    {
        public void AddSub(DbBase db, object data)
        {
            db.Insert("u_outdepotsub", data);
        }
        /// <summary>
        /// Grouping is by style_id and styleid; nums is summed and the remaining columns take their
        /// MAX, so differing prices within one style report the highest.
        /// </summary>
        public DbArray GetOutdepotStyle(DbBase db, string main_id)
        {
            string sql = @"SELECT ROW_NUMBER()OVER(ORDER BY c.styleid) AS boxid,
	MAX(a.style_code) AS id,b.style_id,SUM(a.nums) AS nums,
	MAX(a.j_cost) AS j_cost,MAX(a.j_price) AS j_price,MAX(a.x_price) AS x_price,
	MAX(a.discount) AS discount,MAX(a.s_price) AS s_price,MAX(a.comment) AS comment	
FROM u_outdepotsub a
INNER JOIN dbo.b_clothing b ON b.id=a.clothing_id
INNER JOIN dbo.b_style c ON b.style_id=c.id
WHERE a.clothing_id=b.id AND a.code=@main_id
GROUP BY b.style_id,c.styleid";
            return db.Query(sql, new { main_id });
        }
        public void AddOutdepotStyle(DbBase db, object data)
        {
            db.Insert("u_outdepotstyle", data);
        }
        /// <summary>
        /// Totals multiply by nums per line before summing: lines of 2 at 50 and 1 at 80 give
        /// spsums 180 and znums 3.
        /// </summary>
        public DbObject GetOutdepotSummany(DbBase db, string main_id)
        {
            return db.Single(@"select sum(nums) as znums,sum(nums*s_price) as spsums,sum(nums*j_cost) as jcsums,
sum(nums*x_price) as xpsums,sum(nums*j_price) as jpsums from u_outdepotsub where code=@main_id
             ", new { main_id });
        }
        public void UpdateSummany(DbBase db, object data, string main_id)
        {
            db.Update("u_outdepot", data, new { id = main_id });
        }
        public void delsub(DbBase db, string main_id)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine(@"delete from u_outdepotstyle where code=@main_id;
delete from u_outdepotsub where code=@main_id;");
            db.Execute(sql.ToString(), new { main_id });
        }
        public void Add(DbBase db, object data)
        {
            db.Insert("u_outdepot", data);
        }
    }
}
