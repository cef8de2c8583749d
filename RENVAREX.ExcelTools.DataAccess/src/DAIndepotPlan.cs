/*
 * Stores one plan bill across u_indepotplan (header), u_indepotplansub (detail) and
 * u_indepotplanstyle (per style), all matched on the code column. GetInDepotPlanStyle and
 * GetInDepotPlanSummany aggregate only u_indepotplansub, so they see just the detail rows already
 * added through AddSub. UpdateSummany sets fields on the header with the given code, and delsub
 * empties the detail and style rows while keeping the header.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public;

namespace RENVAREX.ExcelTools.DataAccess
{
    /// <summary>
    /// 进货计划
    /// </summary>
    public class DAIndepotPlan
    {
        /// <summary>
        /// 增加进货计划单明细单
        /// </summary>
        public void AddSub(DbBase db, object data)
        {
            db.Insert("u_indepotplansub", data);
        }
        /// <summary>
        /// 读取汇总数据
        /// </summary>
        public DbArray GetInDepotPlanStyle(DbBase db, string main_id)
        {
            // Sums nums per style, for example 6 and 4 into 10. Prices, discount and comment take
            // the group's MAX, and boxid runs 1, 2, ... ordered by styleid.
            string sql = @"SELECT ROW_NUMBER()OVER(ORDER BY c.styleid) AS boxid,
	MAX(a.style_code) AS id,b.style_id,SUM(a.nums) AS nums,
	MAX(a.j_cost) AS j_cost,MAX(a.j_price) AS j_price,MAX(a.x_price) AS x_price,
	MAX(a.discount) AS discount,MAX(a.s_price) AS s_price,MAX(a.comment) AS comment	
FROM u_indepotplansub a
INNER JOIN dbo.b_clothing b ON b.id=a.clothing_id
INNER JOIN dbo.b_style c ON b.style_id=c.id
WHERE a.clothing_id=b.id AND a.code=@main_id
GROUP BY b.style_id,c.styleid";
            return db.Query(sql, new { main_id });
        }
        /// <summary>
        /// 增加款式信息
        /// </summary>
        public void AddInDepotPlanStyle(DbBase db, object data)
        {
            db.Insert("u_indepotplanstyle", data);
        }
        /// <summary>
        /// 汇总框架数量及金额信息
        /// </summary>
        public DbObject GetInDepotPlanSummany(DbBase db, string main_id)
        {
            // One row always comes back, with NULL sums when the code has no detail rows. Rows of
            // 1 at x_price 20 and 2 at 30 give znums 3 and xpsums 80.
            return db.Single(@"select sum(nums) as znums,sum(nums*s_price) as spsums,sum(nums*j_cost) as jcsums,
sum(nums*x_price) as xpsums,sum(nums*j_price) as jpsums from u_indepotplansub where code=@main_id
             ", new { main_id });
        }
        /// <summary>
        /// 修改底单表汇总信息
        /// </summary>
        public void UpdateSummany(DbBase db, object data, string main_id)
        {
            db.Update("u_indepotplan", data, new { code = main_id });
        }
        /// <summary>
        /// 底单删除
        /// </summary>
        public void delsub(DbBase db, string main_id)
        {
            StringBuilder str = new StringBuilder();
            str.AppendLine(@"delete from u_indepotplanstyle where code=@main_id;
delete from u_indepotplansub where code=@main_id;");
            // A single batch deletes the style rows and then the detail rows for the same main_id.
            db.Execute(str.ToString(), new { main_id });
        }
        /// <summary>
        /// 增加进货计划单
        /// </summary>
        public void Add(DbBase db, object data)
        {
            db.Insert("u_indepotplan", data);
        }
    }
}
