/*
 * Stores one bill across u_indepot (header), u_indepotsub (detail) and u_indepotstyle (per style),
 * all keyed by the bill's code. The style and summary reads touch only u_indepotsub, so they show
 * just the detail rows already passed to AddSub. UpdateSummany writes totals onto the header row
 * whose code matches, and delsub removes detail and style rows but not the header.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public;

namespace RENVAREX.ExcelTools.DataAccess
{
    /// <summary>
    /// 进货单
    /// </summary>
    public class DAIndepot
    {
        /// <summary>
        /// 增加进货单明细单
        /// </summary>
        public void AddSub(DbBase db, object data)
        {
            db.Insert("u_indepotsub", data);
        }
        /// <summary>
        /// 读取汇总数据
        /// </summary>
        public DbArray GetIndepotStyle(DbBase db, string main_id)
        {
            // Collapses detail rows into one row per style. Nums of 4 and 1 give 5, the other
            // columns take the group's largest value, and boxid numbers the groups from 1 by
            // styleid.
            string sql = @"SELECT ROW_NUMBER()OVER(ORDER BY c.styleid) AS boxid,
	MAX(a.style_code) AS id,b.style_id,SUM(a.nums) AS nums,
	MAX(a.j_cost) AS j_cost,MAX(a.j_price) AS j_price,MAX(a.x_price) AS x_price,
	MAX(a.discount) AS discount,MAX(a.s_price) AS s_price,MAX(a.comment) AS comment	
FROM u_indepotsub a
INNER JOIN dbo.b_clothing b ON b.id=a.clothing_id
INNER JOIN dbo.b_style c ON b.style_id=c.id
WHERE a.clothing_id=b.id AND a.code=@main_id
GROUP BY b.style_id,c.styleid";
            return db.Query(sql, new { main_id });
        }
        /// <summary>
        /// 增加款式信息
        /// </summary>
        public void AddIndepotStyle(DbBase db, object data)
        {
            db.Insert("u_indepotstyle", data);
        }
        /// <summary>
        /// 汇总框架数量及金额信息
        /// </summary>
        public DbObject GetIndepotSummany(DbBase db, string main_id)
        {
            // Always a single row whose sums are NULL when no detail row matches. Rows of 2 at
            // j_cost 8 and 3 at j_cost 10 give znums 5 and jcsums 46.
            return db.Single(@"select sum(nums) as znums,sum(nums*s_price) as spsums,sum(nums*j_cost) as jcsums,
sum(nums*x_price) as xpsums,sum(nums*j_price) as jpsums from u_indepotsub where code=@main_id
             ", new { main_id });
        }
        /// <summary>
        /// 修改底单表汇总信息
        /// </summary>
        public void UpdateSummany(DbBase db, object data, string main_id)
        {
            db.Update("u_indepot", data, new { code = main_id });
        }
        /// <summary>
        /// 底单删除
        /// </summary>
        public void delsub(DbBase db, string main_id)
        {
            StringBuilder str = new StringBuilder();
            str.AppendLine(@"delete from u_indepotstyle where code=@main_id;
delete from u_indepotsub where code=@main_id;");
            // Style rows and detail rows are removed in one batch that shares the main_id
            // parameter.
            db.Execute(str.ToString(), new { main_id });
        }
        /// <summary>
        /// 增加进货单
        /// </summary>
        public void Add(DbBase db, object data)
        {
            db.Insert("u_indepot", data);
        }
    }
}
