/*
 * Confirms stock-count bills using the same u_inventory, u_inventorysub and u_inventorystyle
 * tables that DAInventory writes, keyed by the bill's code. The style and summary queries read
 * only u_inventorysub, so they reflect the detail rows already added by AddSub. UpdateSummany
 * writes onto the header whose code matches, and delsub clears the detail and style rows but not
 * the header.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public;

namespace RENVAREX.ExcelTools.DataAccess
{
    /// <summary>
    /// 盘点单确认
    /// </summary>
    public class DAinventorySet
    {
        /// <summary>
        /// 增加明细单
        /// </summary>
        public void AddSub(DbBase db, object data)
        {
            db.Insert("u_inventorysub", data);
        }
        /// <summary>
        /// 读取汇总数据
        /// </summary>
        public DbArray GetInventoryStyle(DbBase db, string main_id)
        {
            // Produces one row per style. Nums of 2 and 8 sum to 10, the other columns take the
            // group's MAX, and boxid numbers the groups from 1 by styleid.
            string sql = @"SELECT ROW_NUMBER()OVER(ORDER BY c.styleid) AS boxid,
	MAX(a.style_code) AS id,b.style_id,SUM(a.nums) AS nums,
	MAX(a.j_cost) AS j_cost,MAX(a.j_price) AS j_price,MAX(a.x_price) AS x_price,
	MAX(a.discount) AS discount,MAX(a.s_price) AS s_price,MAX(a.comment) AS comment	
FROM u_inventorysub a
INNER JOIN dbo.b_clothing b ON b.id=a.clothing_id
INNER JOIN dbo.b_style c ON b.style_id=c.id
WHERE a.clothing_id=b.id AND a.code=@main_id
GROUP BY b.style_id,c.styleid";
            return db.Query(sql, new { main_id });
        }
        /// <summary>
        /// 增加款式信息
        /// </summary>
        public void AddInventoryStyle(DbBase db, object data)
        {
            db.Insert("u_inventorystyle", data);
        }
        /// <summary>
        /// 汇总框架数量及金额信息
        /// </summary>
        public DbObject GetInventorySummany(DbBase db, string main_id)
        {
            // Always a single row, with all sums NULL when no detail row has this code. Rows of 3
            // at s_price 4 and 2 at 6 give znums 5 and spsums 24.
            return db.Single(@"select sum(nums) as znums,sum(nums*s_price) as spsums,sum(nums*j_cost) as jcsums,
sum(nums*x_price) as xpsums,sum(nums*j_price) as jpsums from u_inventorysub where code=@main_id
             ", new { main_id });
        }
        /// <summary>
        /// 修改底单表汇总信息
        /// </summary>
        public void UpdateSummany(DbBase db, object data, string main_id)
        {
            db.Update("u_inventory", data, new { code = main_id });
        }
        /// <summary>
        /// 底单删除
        /// </summary>
        public void delsub(DbBase db, string main_id)
        {
            StringBuilder str = new StringBuilder();
            str.AppendLine(@"delete from u_inventorystyle where code=@main_id;
delete from u_inventorysub where code=@main_id;");
            // One batch removes both the style rows and the detail rows for main_id.
            db.Execute(str.ToString(), new { main_id });
        }
        /// <summary>
        /// 增加盘点单
        /// </summary>
        public void Add(DbBase db, object data)
        {
            db.Insert("u_inventory", data);
        }
    }
}
