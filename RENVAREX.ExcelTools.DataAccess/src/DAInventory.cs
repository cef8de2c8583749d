/*
 * Stores one stock-count bill across u_inventory (header), u_inventorysub (detail) and
 * u_inventorystyle (per style), keyed by the bill's code, and also assigns bill ids to staged
 * import rows. The style and summary queries read only u_inventorysub, so they reflect the rows
 * already added through AddSub. delsub clears the detail and style rows, not the header. GetBatch
 * gives each distinct set_date and depotid pair in a caller-named table one new id from
 * dbo.func_newid().
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Cloud.Public;

namespace RENVAREX.ExcelTools.DataAccess
{
    /// <summary>
    /// 盘点单
    /// </summary>
    public class DAInventory
    {
        /// <summary>
        /// 增加盘点单明细单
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
            // One row always; the sums are NULL when no detail row has this code.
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
            db.Execute(str.ToString(), new { main_id });
        }
        /// <summary>
        /// 按日期和仓库为临时表数据批量生成单号
        /// </summary>
        /// <param name="temp">临时表</param>
        public DbArray GetBatch(DbBase db, string temp)
        {
            // The name is spliced into the SQL text, so only word characters, '#', '.', '[' and
            // ']' are accepted, as in '#imp' or '[dbo].[t1]'. A null or empty name skips this
            // check.
            if (!string.IsNullOrEmpty(temp) && !Regex.IsMatch(temp, @"^[\w#.\[\]]+$"))
                throw new ArgumentException("Invalid table name.", "temp");
            // Source rows (d1,W1), (d1,W1) and (d1,W2) yield two ids, with the first two rows
            // sharing one. Rows whose set_date or depotid is NULL find no match in the final join
            // and are left out.
            string sql = @"IF OBJECT_ID('tempdb..#Temp_NewID')<>0 DROP TABLE #Temp_NewID
CREATE TABLE #Temp_NewID
(
id VARCHAR(36),
set_date DATETIME,
depotid VARCHAR(50)
)
INSERT INTO #Temp_NewID(id,set_date,depotid)
SELECT dbo.func_newid(),a.set_date,a.depotid FROM (
SELECT DISTINCT a.set_date,a.depotid
FROM "+temp+@" a
) AS a

SELECT b.id,a.set_date,a.depotid,a.clothingid,a.styleid,a.colorid,a.sizeid,a.nums,a.s_price,a.bill,a.selltype,a.stylecomment,a.comment
FROM "+temp+@" a
INNER JOIN #Temp_NewID b ON a.set_date=b.set_date AND b.depotid = a.depotid";            
            
            // No parameters are bound; the table name is already part of the SQL text.
            return db.Query(sql,null);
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
