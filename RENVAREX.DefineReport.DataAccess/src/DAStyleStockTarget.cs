/*
 * Gathers stock quantities per depot and SKU for the allowed depots and styles. getSizeList reads
 * back the table GetData names and lists its sizes.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess {
    /// <summary>
    /// 查询报表款式库存比DAL层
    /// </summary>
    public class DAStyleStockTarget {
        /// <summary>
        /// 获取数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string GetData(DbReport db,CloudParamEntity p) {
            SqlBuilderEntity s=new SqlBuilderEntity(db);
            // The script reads #dpt and #sty without creating them; both calls come before it is
            // appended.
            s.AddPowerDepot(p);
            s.AddPowerStyle(p);
            // m_nums comes from the database named by p.StockDb_name, and k_num and p_num come
            // from b_stock. The FULL JOIN keeps pairs found on only one side, and ISNULL takes the
            // keys from whichever side has them.
            s.AppendFormat(@"
WITH M_STOCK AS 
(
    SELECT a.depot_id,a.clothing_id,a.m_nums 
    FROM {0}.dbo.stock_depot_data a (NOLOCK),dbo.b_clothing b (NOLOCK)
    WHERE a.clothing_id = b.id 
	    AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id = t1.id)
	    AND EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id = t2.id)
),
K_STOCK AS
(
    SELECT a.depot_id,a.clothing_id,a.k_num,a.p_num
    FROM b_stock a (NOLOCK),dbo.b_clothing b (NOLOCK)
    WHERE a.clothing_id = b.id 
	    AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id = t1.id)
	    AND EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id = t2.id)
)
SELECT ISNULL(A.DEPOT_ID,B.DEPOT_ID) AS depot_id,ISNULL(a.clothing_id,b.clothing_id) as clothing_id,
    a.m_nums,b.k_num,b.p_num
INTO @@temptable
FROM M_STOCK A (NOLOCK)
FULL JOIN K_STOCK B (NOLOCK) ON A.depot_id=b.depot_id AND a.clothing_id = b.clothing_id;",p.StockDb_name);
            s.Execute();
            return s.TableName;
        }
        public DbArray getSizeList(DbReport db,string table) {
            // Sizes are numbered by their largest showorder, then by sizeid; for example, M at 2
            // and S at 1 give S=1 and M=2.
            string sql = @"SELECT ROW_NUMBER()OVER(ORDER BY MAX(c.showorder),c.sizeid ) AS size_order,c.sizeid
FROM " + table + @" a,dbo.b_clothing b (NOLOCK),dbo.b_size c (NOLOCK)
WHERE a.clothing_id = b.id AND b.size_id = c.id
GROUP BY c.sizeid";
            return db.Query(sql);
        }
    }
}
