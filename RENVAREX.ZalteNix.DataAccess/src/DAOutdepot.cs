/*
 * Builds and reads a per-item comparison between an outbound order's lines and the box contents
 * recorded against that order. QueryReport runs first: it sums order quantities (tcnums) and boxed
 * quantities (zxnums) per clothing item and keeps items where they differ. It adds stock, style,
 * colour, size and joined seat codes, then returns the name of the table it filled. That name is
 * the table argument for GetTable, getTempTableSizeList and GetOutdepotTwo, which read its
 * columns. GetOutdepotTwo also needs the size rows from getTempTableSizeList to build one group of
 * columns per size.
 */
using System.Data;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
    /// <summary>
    /// 出库单摸盒单查询数据层
    /// </summary>
    public class DAOutdepot : BaseBusiness
    {
        /// <summary>
        /// 返回出库单号，摸盒单明细，生成临时表
        /// </summary>
        /// <param name="db">数据库操作类实例</param>
        /// <param name="id">出库单_id</param>
        /// <param name="p">查询参数实体</param>
        /// <returns>返回出库单号，摸盒单明细</returns>
        public string QueryReport(DbBase db, string id, CloudParamEntity p)
        {
            var builder = new SqlBuilderEntity(db);
            builder.AppendLine($@"
if object_id('tempdb..#a') <> 0 drop table #a;
with sub as
(select clothing_id, CAST(NULL AS INT) as zxnums,nums tcnums from u_outdepotsub  where code = @id
UNION ALL
select clothing_id, b.nums zxnums, CAST(NULL AS INT) as tcnums from u_tmbox a left
                                                               join u_tmboxsub b on a.id = b.code  where a.cz_id = @id
)
select @id as id ,sub.clothing_id,sum(tcnums)tcnums,sum(zxnums)zxnums into #a from sub  group by sub.clothing_id


SELECT a.*,ISNULL(a.tcnums, 0) - ISNULL(a.zxnums, 0) AS cynums,
      c.k_num AS kcnums,
	s2.styleid,s2.s_name AS style_name,
	s3.colorid,s3.colorname AS color_name,
	s4.sizeid,CAST(NULL AS VARCHAR(500)) AS seat_value,
    ROW_NUMBER()OVER(ORDER BY s2.styleid, s3.colorid, s4.showorder, s4.sizeid) AS xuhao,
       c.depot_id,s1.style_id,s1.color_id
   into @@temptable
FROM #a a
LEFT JOIN u_outdepot b ON a.id = b.id
LEFT JOIN view_b_stock c ON b.depot_id = c.depot_id AND a.clothing_id = c.clothing_id
LEFT JOIN dbo.b_clothing s1 ON a.clothing_id = s1.id
LEFT JOIN b_style s2 ON s1.style_id = s2.id
LEFT JOIN b_color s3 ON s1.color_id = s3.id
LEFT JOIN dbo.b_size s4 ON s1.size_id = s4.id
WHERE ISNULL(a.tcnums,0) -ISNULL(a.zxnums, 0) <> 0;


IF OBJECT_ID('tempdb..#table2')<> 0 DROP TABLE #table2
select xuhao, b.id,d1.style_id,d1.color_id,d2.seatid
 INTO #table2
from @@temptable b
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on b.depot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
group by xuhao,b.id,d1.style_id,d1.color_id,d2.seatid;

            WITH sub AS
            (
                SELECT xuhao, STUFF((SELECT ',' + t1.seatid  FROM #table2 AS t1
						WHERE t1.xuhao = a.xuhao
            
                                        FOR XML PATH('')), 1, 1, '')   AS seatid

    FROM #table2 AS a
	WHERE ISNULL(seatid, '') <> ''

    GROUP BY xuhao
	)
UPDATE aa
SET aa.seat_value = bb.seatid
FROM @@temptable aa,sub bb 
WHERE aa.xuhao = bb.xuhao;

");
            builder.Execute(new
            {
                id = id

            });
            // Returns the name the builder gave the @@temptable target, so later calls can read
            // the rows filled above.
            return builder.TableName;
        }
        /// <summary>
        /// 查询出库单摸盒单的两个表进行合并
        /// </summary>
        /// <param name="db">数据库操作类实例</param>
        /// <param name="table">出库单号，摸盒单表明细</param>
        /// <param name="id">出库单_Id</param>
        /// <param name="p">查询参数实体</param>
        /// <returns>查询出库单摸盒单的两个表进行合并</returns>
        public DataSet GetTable(DbBase db, string table, string id, CloudParamEntity p)
        {
            var builder = new SqlBuilderEntity(db);
            // Yields two result sets: every row of the report table, then one row of order and box
            // totals over all lines of the order, including items whose difference is zero and so
            // are absent from the first set.
            builder.AppendLine($@"select * from {table};

with sub as
(select clothing_id, CAST(NULL AS INT) as zxnums,nums tcnums from u_outdepotsub  where code = @id
UNION ALL
select clothing_id, b.nums zxnums, CAST(NULL AS INT) as tcnums from u_tmbox a left
                                                               join u_tmboxsub b on a.id = b.code  where a.cz_id = @id
)
select sum(tcnums)tcnums,sum(zxnums)zxnums  from sub  
");
            return builder.QueryDataSet(new 
            {
                id = id
            });
        }

        /// <summary>
        /// 获取临时表中存在的尺码列表
        /// </summary>
        /// <param name="db">数据库操作类实例</param>
        /// <param name="table">生成分解的库单摸盒单的表头</param>
        /// <returns>返回尺码列表</returns>
        public DbArray getTempTableSizeList(DbBase db, string table)
        {
            // Lists each size id among rows with a non-zero difference, ordered by display order
            // and then by size id; GetOutdepotTwo numbers its columns in this order.
            string cmdText = string.Format(@"SELECT c.sizeid
FROM {0} a
LEFT JOIN dbo.b_clothing b ON a.clothing_id = b.id 
LEFT JOIN dbo.b_size c ON b.size_id = c.id 
WHERE ISNULL(a.tcnums,0) -ISNULL(a.zxnums, 0) <> 0
GROUP BY c.sizeid
ORDER BY MAX(c.showorder),c.sizeid;", table);
            return db.Query(cmdText);
        }

        /// <summary>
        /// Returns the ids of the boxes whose cz_id is this order id, the same boxes whose lines
        /// QueryReport counts as zxnums.
        /// </summary>
        public DbArray QueryReportBoxid(DbBase db, string id)
        {
            var builder = new SqlBuilderEntity(db);
            builder.AppendLine($@"select id from u_tmbox where cz_id=@id");
            return builder.Query(new
            {
                id = id
            });
        }

      
        /// <summary>
        /// 出库单明细转第二行格式2转换
        /// </summary>
        /// <param name="db">数据库操作类实例</param>
        /// <param name="sizelist">尺码表</param>
        /// <param name="p">查询参数实体</param>
        /// <param name="table">表名</param>
        /// <returns>按款色汇总的尺码明细</returns>
        public DbArray GetOutdepotTwo(DbBase db, DbArray sizelist,CloudParamEntity p,string table)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            builder.AppendLine("select styleid,style_name,colorid,color_name");
            // t is the zero-based position of a size in sizelist and names its columns, e.g. sizes
            // S and M give tc_0, zx_0, cy_0 for S and tc_1, zx_1, cy_1 for M.
            int t = 0;
            foreach (var item in sizelist)
            {
                // A CASE without ELSE yields NULL for other sizes, so each column sums only that
                // size's rows and stays NULL when the style and colour have none of it.
                builder.AppendLine($@",sum(case when sizeid='{ item.GetString("sizeid")}' then tcnums end )as {"tc_" + t} ");
                builder.AppendLine($@",sum(case when sizeid='{item.GetString("sizeid")}' then zxnums end )as {"zx_" + t} ");
                builder.AppendLine($@",sum(case when sizeid='{item.GetString("sizeid")}' then cynums end )as {"cy_" + t} ");
                t++;

            }
            // Row totals follow the size columns; seat_value takes the greatest of the rows' seat
            // strings within each style and colour.
            builder.AppendLine($@",sum(tcnums)tcnums,sum(zxnums)zxnums,sum(cynums)cynums,max(seat_value) as seat_value
from {table} group by styleid,style_name,colorid,color_name order by styleid,colorid
");
            // The SQL uses no parameters, hence the empty object.
            return builder.Query(new
            {
            });
        }

    }
}
