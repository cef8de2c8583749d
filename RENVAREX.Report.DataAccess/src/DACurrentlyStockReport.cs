/*
 * Builds and runs one T-SQL batch that writes a per-depot, per-SKU stock snapshot as of
 * @filter_enddate into the table named by data_table. Ledger balance, current allocatable quantity
 * and in-transit quantity are each totalled into their own temp table. These are merged into
 * #temp_hz, then joined to depot, style, color, size, supplier and seat data for the final SELECT
 * INTO. When filter_zero_nums is "True", an extra OR group is appended that drops rows whose
 * chosen quantity columns are all zero; which columns count depends on the field names found in
 * list.
 */
using System.Linq;
using System.Text;

using Cloud.Public;
using Cloud.Public.Entity;
namespace RENVAREX.Report.DataAccess
{
    public class DACurrentlyStockReport
    {
        public void Insertdata_table(DbFactory db, string data_table, CloudParamEntity p,DbArray list)
        {
            // The statements below join #dpt and #sty to limit rows by depot and style, so these
            // permission steps go into the builder ahead of the main SQL.
            SqlBuilderEntity sqlBuilder = new SqlBuilderEntity(db);
            ////权限
            sqlBuilder.AddPowerDepot(p);
            sqlBuilder.AddPowerStyle(p);
            ////存储历史库存
            sqlBuilder.AppendLine(
               string.Format(@"
IF OBJECT_ID('tempdb..#temp_k_num') <> 0 DROP TABLE #temp_k_num;

--取按店+sku计算库存
SELECT a.depot_id,a.clothing_id,SUM(a.io_type * a.nums) AS k_num
INTO #temp_k_num
FROM b_stock_records (NOLOCK) a
INNER JOIN b_clothing (NOLOCK) b ON a.clothing_id = b.id
INNER JOIN #dpt dpt ON dpt.id = a.depot_id
INNER JOIN #sty sty ON sty.id = b.style_id
WHERE a.byjxc = 1 AND a.sure_date <= @filter_enddate
GROUP BY a.depot_id, a.clothing_id;

--取按店+sku当前可配
IF OBJECT_ID('tempdb..#temp_kp_zt_num') <> 0DROP TABLE #temp_kp_zt_num;
SELECT a.depot_id,a.clothing_id,SUM(ISNULL(p_num, 0)) kp_num,SUM(ISNULL(zt_num, 0)) AS zt_num
INTO #temp_kp_zt_num
FROM b_stock (NOLOCK) a
INNER JOIN b_clothing (NOLOCK) b ON a.clothing_id = b.id
INNER JOIN #dpt dpt ON dpt.id = a.depot_id
INNER JOIN #sty sty ON sty.id = b.style_id
GROUP BY a.depot_id, a.clothing_id;

--计算在途
IF OBJECT_ID('tempdb..#temp_zt_num') <> 0 DROP TABLE #temp_zt_num;
SELECT a.depot_id,a.clothing_id,SUM(a.nums) AS jszt_nums
INTO #temp_zt_num
FROM b_stock_transport (NOLOCK) a
INNER JOIN b_clothing (NOLOCK) b ON b.id = a.clothing_id
INNER JOIN b_depot (NOLOCK) c ON c.id = a.depot_id
INNER JOIN #dpt dpt ON dpt.id = a.depot_id
INNER JOIN #sty sty ON sty.id = b.style_id
WHERE a.sure_date <= @filter_enddate
      AND ( a.get_sure = 0 OR a.getsure_date > @filter_enddate)
GROUP BY a.depot_id,a.clothing_id;

IF OBJECT_ID('tempdb..#temp_hz') <> 0 DROP TABLE #temp_hz;
SELECT aa.depot_id,aa.clothing_id,SUM(aa.k_num) AS k_num,SUM(aa.kp_num) AS kp_num,SUM(aa.zt_num) AS zt_num
INTO #temp_hz
FROM
(
    SELECT a.depot_id,a.clothing_id,a.k_num,0 AS kp_num,0 AS zt_num
    FROM #temp_k_num a
    UNION ALL
    SELECT a.depot_id, a.clothing_id, 0 AS k_num, a.kp_num, 0 AS zt_num
    FROM #temp_kp_zt_num a
    UNION ALL
    SELECT a.depot_id, a.clothing_id, 0 AS k_num, 0 AS kp_num, jszt_nums AS zt_num
    FROM #temp_zt_num a
) aa
GROUP BY aa.depot_id , aa.clothing_id;

--取款式默认仓位
if object_id('tempdb..#defseatid') <> 0 drop table #defseatid
select b.depot_id,a.style_id,b.seatid AS defseatid
into #defseatid
from b_seatstyle(nolock)  a 
inner join b_seat (nolock) b  on a.defseat_id=b.id and a.depot_id=b.depot_id
inner join #sty style on a.style_id=style.id
inner join #dpt dpt on dpt.id = b.depot_id
where isnull(b.seatid,'') <>''

--取仓位
IF OBJECT_ID('tempdb..#temp_seat')<>0 DROP TABLE #temp_seat
select a.depot_id,b.style_id,b.color_id,c.seatid 
INTO #temp_seat
from view_depot_clothing_seat AS a 
left join b_clothing b on a.clothing_id = b.id
inner join #sty AS t1 on t1.id = b.style_id
inner join #dpt AS t2 on t2.id = a.depot_id
left join b_seat AS c on a.seat_id = c.id
WHERE ISNULL(c.id,'')!=''
group by a.depot_id,b.style_id,b.color_id,c.seatid 

SELECT
    dep.depotid
    ,dep.s_name AS depot_name
    ,dep.st_area as depotst_area,
    dep.st_level as depotst_level,
    dep.st_depotclassify,
    dep.st_depotarea,
    dep.st_commissioner
  ,c.style_label
  ,c.st_sell_label
  , a.depot_id
  , a.clothing_id
  , ISNULL(a.k_num, 0) AS k_num
  , ISNULL(a.kp_num, 0) AS kp_num
  , ISNULL(a.zt_num, 0) AS zt_num
  , (ISNULL(a.k_num, 0) + ISNULL(a.zt_num, 0)) AS allnum
  , b.style_id
  , size.showorder AS size_showorder
  , b.oldclothing
  , b.clothingid
  , c.styleid
  , c.s_name AS style_name
  , col.colorid
  , col.colorname AS color_name
  , size.sizeid
  , size.sizename AS size_name
  , c.helpid AS style_help
  , c.j_cost
  , c.h_cost
  , c.j_price
  , c.x_price
  , c.unit
  , c.px_price
  , c.k_price
  , c.j_cost * a.k_num AS jcsums
  , c.h_cost * a.k_num AS hcsums
  , c.j_price * a.k_num AS jpsums
  , c.x_price * a.k_num AS xpsums
  , c.x_price *ISNULL(a.zt_num, 0) AS zt_xnums
  , c.j_price *ISNULL(a.zt_num, 0) AS zt_jnums
  , c.j_cost *ISNULL(a.zt_num, 0) AS zt_jcostnums
  , c.h_cost *ISNULL(a.zt_num, 0) AS zt_jhostnums
  , (ISNULL(a.k_num, 0)*c.j_price + ISNULL(a.zt_num, 0)*c.j_price) AS jallnums
  , (ISNULL(a.k_num, 0)*c.x_price + ISNULL(a.zt_num, 0)*c.x_price) AS xallnums
  , (ISNULL(a.k_num, 0)*c.j_cost + ISNULL(a.zt_num, 0)*c.j_cost) AS jcostallnums
  , (ISNULL(a.k_num, 0)*c.h_cost + ISNULL(a.zt_num, 0)*c.h_cost) AS hcostallnums
  , b.rptsize_id
  , dep.st_level
  , dep.st_sup_area 
  , seat.defseatid
  , g.seatid 
  , c.st_sup_stycode
  , sup.s_name suppliername
INTO {0}
FROM #temp_hz a
LEFT JOIN b_depot (NOLOCK) dep ON a.depot_id = dep.id
LEFT JOIN b_clothing (NOLOCK) b ON a.clothing_id = b.id
LEFT JOIN b_style (NOLOCK) c ON b.style_id = c.id
LEFT JOIN b_color (NOLOCK) col ON b.color_id = col.id
LEFT JOIN b_size (NOLOCK) size ON b.size_id = size.id
LEFT JOIN b_supplier (NOLOCK) sup ON c.supplier_id=sup.id
LEFT JOIN #defseatid AS seat ON seat.depot_id = a.depot_id AND seat.style_id = b.style_id
LEFT JOIN (
    SELECT a.depot_id,a.style_id,a.color_id,
        STUFF((SELECT ','+seatid 
                FROM #temp_seat t1 
                WHERE t1.depot_id = a.depot_id AND t1.style_id = a.style_id AND t1.color_id = a.color_id FOR XML PATH('')),1,1,'') AS seatid
    FROM #temp_seat AS a 
    GROUP BY a.depot_id,a.style_id,a.color_id
) AS g ON g.depot_id = a.depot_id AND g.style_id = c.id AND g.color_id = col.id
WHERE 1 = 1", data_table));

            // Set when at least one quantity column is among the listed fields; it decides whether
            // the group is closed with 1=1 or trimmed.
            bool IsHavenums = false;
            if (p.Get("filter_zero_nums").Value == "True") 
            {
                // Opens an OR group; each matching field below appends one condition ending in "
                // or".
                sqlBuilder.Sql.Append("AND (");
                // Matches each list entry's FieldName exactly, e.g. "data_table.Allnum" stands for
                // k_num plus zt_num.
                if (list.Exists(v1 => v1.GetString("FieldName") == "data_table.Allnum"))
                {
                    IsHavenums = true;
                    sqlBuilder.Sql.Append(" ISNULL(a.k_num,0) + ISNULL(a.zt_num,0) !=0 or");
                }

                if (list.Exists(v1 => v1.GetString("FieldName") == "data_table.k_num"))
                {
                    IsHavenums = true;
                    sqlBuilder.Sql.Append(" ISNULL(a.k_num,0)!=0 or");
                }

                if (list.Exists(v1 => v1.GetString("FieldName") == "data_table.kp_num"))
                {
                    IsHavenums = true;
                    sqlBuilder.Sql.Append(" ISNULL(a.kp_num,0)!=0 or");
                }

                if (list.Exists(v1 => v1.GetString("FieldName") == "data_table.zt_num"))
                {
                    IsHavenums = true;
                    sqlBuilder.Sql.Append(" ISNULL(a.zt_num,0)!=0 or");
                }

                // With no quantity field listed the group becomes "AND (1=1)", so nothing is
                // filtered.
                if (!IsHavenums)
                {
                    sqlBuilder.Sql.Append("1=1)");
                }
                else
                {
                    string sql = sqlBuilder.Sql.ToString();
                    // Cuts the last two characters, the trailing "or", and rebuilds the builder's
                    // text; e.g. with only data_table.k_num listed the clause ends "AND (
                    // ISNULL(a.k_num,0)!=0 )".
                    sql = sql.Substring(0, sql.Length - 2);
                    sqlBuilder.Sql.Length = 0;
                    sqlBuilder.Sql.AppendLine(sql);

                    sqlBuilder.Sql.Append(")");
                }

            }

            // Binds @filter_enddate from p's filter_enddate value; each dated query treats it as
            // an inclusive (<=) cutoff.
            sqlBuilder.Execute(
                new
                {
                    filter_enddate = p.Get("filter_enddate").Value,
                    filter_begdate = p.Get("filter_begdate").Value,
                }
                );
        }
    }
}
