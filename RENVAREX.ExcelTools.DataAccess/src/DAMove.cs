/*
 * Keeps a bill as a header row in u_move, detail rows in u_movesub and style rows in u_movestyle.
 * Detail and style rows carry the header id in their code column. The queries and deletes here
 * filter on that column, while UpdateSummany matches the same value against the header's id.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public;
namespace RENVAREX.ExcelTools.DataAccess
{
    public class DAMove
    {
        public void AddSub(DbBase db, object data)
        {
            db.Insert("u_movesub", data);
        }
        /// <summary>
        /// Detail rows are joined to b_clothing and b_style and grouped by style, so a row whose
        /// clothing_id or style has no match is left out of the result.
        /// </summary>
        public DbArray GetMoveStyle(DbBase db, string main_id)
        {
            string sql = @"SELECT ROW_NUMBER()OVER(ORDER BY c.styleid) AS boxid,
	MAX(a.style_code) AS id,b.style_id,SUM(a.nums) AS nums,
	MAX(a.j_cost) AS j_cost,MAX(a.j_price) AS j_price,MAX(a.x_price) AS x_price,
	MAX(a.discount) AS discount,MAX(a.s_price) AS s_price,MAX(a.comment) AS comment	
FROM u_movesub a
INNER JOIN dbo.b_clothing b ON b.id=a.clothing_id
INNER JOIN dbo.b_style c ON b.style_id=c.id
WHERE a.clothing_id=b.id AND a.code=@main_id
GROUP BY b.style_id,c.styleid";
            return db.Query(sql, new { main_id });
        }
        public void AddMoveStyle(DbBase db, object data)
        {
            db.Insert("u_movestyle", data);
        }
        /// <summary>
        /// Each total weighs a price by nums: rows of 3 at 100 and 5 at 120 give spsums 300 + 600 =
        /// 900.
        /// </summary>
        public DbObject GetMoveSummany(DbBase db, string main_id)
        {
            return db.Single(@"select sum(nums) as znums,sum(nums*s_price) as spsums,sum(nums*j_cost) as jcsums,
sum(nums*x_price) as xpsums,sum(nums*j_price) as jpsums from u_movesub where code=@main_id
             ", new { main_id });
        }
        public void UpdateSummany(DbBase db, object data, string main_id)
        {
            db.Update("u_move", data, new { id = main_id });
        }
        public void delsub(DbBase db, string main_id)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine(@"delete from u_movestyle where code=@main_id;
delete from u_movesub where code=@main_id;");
            db.Execute(sql.ToString(), new { main_id });
        }
        public void Add(DbBase db, object data)
        {
            db.Insert("u_move", data);
        }
    }
}
