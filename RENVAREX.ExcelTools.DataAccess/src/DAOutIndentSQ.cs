/*
 * Keeps a bill as one header in u_outindentsq, line rows in u_outindentsqsub and per-style rows in
 * u_outindentsqstyle, and each method runs a single statement on the DbBase it is given. Lines and
 * style rows point at the header through code. The same main_id value therefore drives the
 * queries, the header update by id, and the deletes.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public;
namespace RENVAREX.ExcelTools.DataAccess
{
    public class DAOutIndentSQ
    {
        public void AddSub(DbBase db, object data)
        {
            db.Insert("u_outindentsqsub", data);
        }
        /// <summary>
        /// Lines of one style collapse into a single row: nums are added up, prices, discount and
        /// comment are taken as their MAX, and boxid is a 1-based rank by styleid.
        /// </summary>
        public DbArray GetOutIndentSQStyle(DbBase db, string main_id)
        {
            string sql = @"SELECT ROW_NUMBER()OVER(ORDER BY c.styleid) AS boxid,
	MAX(a.style_code) AS id,b.style_id,SUM(a.nums) AS nums,
	MAX(a.j_cost) AS j_cost,MAX(a.j_price) AS j_price,MAX(a.x_price) AS x_price,
	MAX(a.discount) AS discount,MAX(a.s_price) AS s_price,MAX(a.comment) AS comment	
FROM u_outindentsqsub a
INNER JOIN dbo.b_clothing b ON b.id=a.clothing_id
INNER JOIN dbo.b_style c ON b.style_id=c.id
WHERE a.clothing_id=b.id AND a.code=@main_id
GROUP BY b.style_id,c.styleid";
            return db.Query(sql, new { main_id });
        }
        public void AddOutIndentSQStyle(DbBase db, object data)
        {
            db.Insert("u_outindentsqstyle", data);
        }
        public DbObject GetOutIndentSQSummany(DbBase db, string main_id)
        {
            return db.Single(@"select sum(nums) as znums,sum(nums*s_price) as spsums,sum(nums*j_cost) as jcsums,
sum(nums*x_price) as xpsums,sum(nums*j_price) as jpsums from u_outindentsqsub where code=@main_id
             ", new { main_id });
        }
        public void UpdateSummany(DbBase db, object data, string main_id)
        {
            db.Update("u_outindentsq", data, new { id = main_id });
        }
        /// <summary>
        /// Only child rows are deleted; the header stays.
        /// </summary>
        public void delsub(DbBase db, string main_id)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine(@"delete from u_outindentsqstyle where code=@main_id;
delete from u_outindentsqsub where code=@main_id;");
            db.Execute(sql.ToString(), new { main_id });
        }
        public void Add(DbBase db, object data)
        {
            db.Insert("u_outindentsq", data);
        }
    }
}
