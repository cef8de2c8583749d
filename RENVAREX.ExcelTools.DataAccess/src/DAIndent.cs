/*
 * Stores one bill across u_indent (header), u_indentsub (detail) and u_indentstyle (per style),
 * all keyed by the bill's code. GetIndentStyle and GetIndentSummany read only u_indentsub, so they
 * reflect just the detail rows already added through AddSub. delsub clears the detail and style
 * rows but leaves the header row.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public;

namespace RENVAREX.ExcelTools.DataAccess
{
    /// <summary>
    /// 商品订货单
    /// </summary>
    public class DAIndent
    {
        /// <summary>
        /// 增加订货单明细单
        /// </summary>
        public void AddSub(DbBase db, object data)
        {
            db.Insert("u_indentsub", data);
        }
        /// <summary>
        /// 读取汇总数据
        /// </summary>
        public DbArray GetIndentStyle(DbBase db, string main_id)
        {
            // One row per style: nums is summed, so detail rows of 3 and 2 give 5. MAX picks the
            // largest price or comment in the group, and boxid counts 1, 2, ... in styleid order.
            string sql = @"SELECT ROW_NUMBER()OVER(ORDER BY c.styleid) AS boxid,
	MAX(a.style_code) AS id,b.style_id,SUM(a.nums) AS nums,
	MAX(a.j_cost) AS j_cost,MAX(a.j_price) AS j_price,MAX(a.x_price) AS x_price,
	MAX(a.discount) AS discount,MAX(a.s_price) AS s_price,MAX(a.comment) AS comment	
FROM u_indentsub a
INNER JOIN dbo.b_clothing b ON b.id=a.clothing_id
INNER JOIN dbo.b_style c ON b.style_id=c.id
WHERE a.clothing_id=b.id AND a.code=@main_id
GROUP BY b.style_id,c.styleid";
            return db.Query(sql, new { main_id });
        }
        /// <summary>
        /// 增加款式信息
        /// </summary>
        public void AddIndentStyle(DbBase db, object data)
        {
            db.Insert("u_indentstyle", data);
        }
        /// <summary>
        /// 汇总框架数量及金额信息
        /// </summary>
        public DbObject GetIndentSummany(DbBase db, string main_id)
        {
            // With no GROUP BY this always returns one row, and every sum is NULL when no detail
            // row has this code. Rows of 3 at s_price 10 and 2 at 15 give znums 5 and spsums 60.
            return db.Single(@"select sum(nums) as znums,sum(nums*s_price) as spsums,sum(nums*j_cost) as jcsums,
sum(nums*x_price) as xpsums,sum(nums*j_price) as jpsums from u_indentsub where code=@main_id
             ", new { main_id });
        }
        /// <summary>
        /// 修改底单表汇总信息
        /// </summary>
        public void UpdateSummany(DbBase db, object data, string main_id)
        {
            db.Update("u_indent", data, new { code = main_id });
        }
        /// <summary>
        /// 底单删除
        /// </summary>
        public void delsub(DbBase db, string main_id)
        {
            StringBuilder str = new StringBuilder();
            str.AppendLine(@"delete from u_indentstyle where code=@main_id;
delete from u_indentsub where code=@main_id;");
            // Both deletes go out as one batch bound to the same main_id.
            db.Execute(str.ToString(), new { main_id });
        }
        /// <summary>
        /// 增加订货单
        /// </summary>
        public void Add(DbBase db, object data)
        {
            db.Insert("u_indent", data);
        }
    }
}
