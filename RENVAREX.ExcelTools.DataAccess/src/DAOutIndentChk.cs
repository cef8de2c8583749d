/*
 * Stores one confirmation bill across u_outindentchk (header), u_outindentchksub (detail) and
 * u_outindentchkstyle (per style), all matched on code. The style and summary reads use only
 * u_outindentchksub, so they reflect just the detail rows already inserted by AddSub.
 * UpdateSummany updates the header row with the given code, and delsub deletes the detail and
 * style rows but not the header.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public;

namespace RENVAREX.ExcelTools.DataAccess
{
    /// <summary>
    /// 要货单确认单
    /// </summary>
    public class DAOutIndentChk
    {
        /// <summary>
        /// 增加明细单
        /// </summary>
        public void AddSub(DbBase db, object data)
        {
            db.Insert("u_outindentchksub", data);
        }
        /// <summary>
        /// 读取汇总数据
        /// </summary>
        public DbArray GetOutIndentChkStyle(DbBase db, string main_id)
        {
            // Each style becomes one row: nums is summed, so 7 and 3 give 10, while the price
            // columns and comment take the group's largest value. boxid counts 1, 2, ... by
            // styleid.
            string sql = @"SELECT ROW_NUMBER()OVER(ORDER BY c.styleid) AS boxid,
	MAX(a.style_code) AS id,b.style_id,SUM(a.nums) AS nums,
	MAX(a.j_cost) AS j_cost,MAX(a.j_price) AS j_price,MAX(a.x_price) AS x_price,
	MAX(a.discount) AS discount,MAX(a.s_price) AS s_price,MAX(a.comment) AS comment	
FROM u_outindentchksub a
INNER JOIN dbo.b_clothing b ON b.id=a.clothing_id
INNER JOIN dbo.b_style c ON b.style_id=c.id
WHERE a.clothing_id=b.id AND a.code=@main_id
GROUP BY b.style_id,c.styleid";
            return db.Query(sql, new { main_id });
        }
        /// <summary>
        /// 增加款式信息
        /// </summary>
        public void AddOutIndentChkStyle(DbBase db, object data)
        {
            db.Insert("u_outindentchkstyle", data);
        }
        /// <summary>
        /// 汇总框架数量及金额信息
        /// </summary>
        public DbObject GetOutIndentChkSummany(DbBase db, string main_id)
        {
            // A single row is always returned, with NULL sums when the code has no detail rows.
            // Rows of 4 at s_price 5 and 1 at 10 give znums 5 and spsums 30.
            return db.Single(@"select sum(nums) as znums,sum(nums*s_price) as spsums,sum(nums*j_cost) as jcsums,
sum(nums*x_price) as xpsums,sum(nums*j_price) as jpsums from u_outindentchksub where code=@main_id
             ", new { main_id });
        }
        /// <summary>
        /// 修改底单表汇总信息
        /// </summary>
        public void UpdateSummany(DbBase db, object data, string main_id)
        {
            db.Update("u_outindentchk", data, new { code = main_id });
        }
        /// <summary>
        /// 底单删除
        /// </summary>
        public void delsub(DbBase db, string main_id)
        {
            StringBuilder str = new StringBuilder();
            str.AppendLine(@"delete from u_outindentchkstyle where code=@main_id;
delete from u_outindentchksub where code=@main_id;");
            // Style rows and detail rows for main_id are deleted in one batch.
            db.Execute(str.ToString(), new { main_id });
        }
        /// <summary>
        /// 增加要货确认单
        /// </summary>
        public void Add(DbBase db, object data)
        {
            db.Insert("u_outindentchk", data);
        }
    }
}
