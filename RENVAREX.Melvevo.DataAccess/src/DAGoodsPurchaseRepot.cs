/*
 * Reports shipments and returns between depots over a date range, restricted by three permission
 * tables covering the sending depot, the receiving depot and the style. GetTable gathers the
 * matching rows and separates shipments (form_type 1001 or 1004) from returns (1003). It pivots
 * each side's per-size quantities into one column per size and returns one row per document, style
 * and color, with both pivots joined beside the totals. GetSize applies the same filters to return
 * the distinct sizes in display order, which the caller can use to lay out those columns. Both
 * methods replace any failure with one exception carrying a fixed message.
 */
using System;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Melvevo.DataAccess
{
    public class DAGoodsPurchaseRepot
    {
        public DbArray GetTable(DbBase db, CloudParamEntity p)
        {
            try
            {
                SqlBuilderEntity sb = new SqlBuilderEntity(db);
                // The 32-digit hex suffix makes the ## table names unique per call. Global temp
                // tables are used because a single-# table created inside EXEC is dropped when
                // that dynamic batch ends, while a ## table survives for the final select. Because
                // ## tables are shared across sessions, their names must not collide between
                // concurrent reports.
                string tableSuffix = Guid.NewGuid().ToString("N");
                // The script inner-joins #getdpt, #setdpt and #sty without creating them, so these
                // three calls come before the query text.
                sb.AddPowerGetdpt(p);
                sb.AddPowerSetdpt(p);
                sb.AddPowerStyle(p);
                // In #data_main the fh columns are filled only for shipment rows and the th
                // columns only for return rows; the rest stay NULL. The final select multiplies
                // each count by its unit price, so 3 pieces at 50 give an fh_s_price of 150.
                // Return size columns carry a fixed text prefix, so size S becomes column S on the
                // shipment side and a distinct prefixed column on the return side, which lets b.*
                // and c.* sit in one row. Both column lists are built from every size in #main.
                sb.AppendLine(@" 
--if object_id('tempdb.dbo.#getdpt')<>0 drop table #getdpt;
--select id into #getdpt from cloudpower.dbo.power_getdpt1091 where selection=1 and access = 1;

--if object_id('tempdb.dbo.#setdpt')<>0 drop table #setdpt;
--select id into #setdpt from cloudpower.dbo.power_setdpt1091 where selection=1 and access = 1;

--if object_id('tempdb.dbo.#sty')<>0 drop table #sty;
--select id into #sty from cloudpower.dbo.power_sty1091 where selection=1 and access = 1;
 


IF OBJECT_ID('tempdb..#main') <> 0 DROP TABLE #main;
SELECT a.form_type,a.id,a.code,a.sure_date,a.clothing_id,b.sizeid,a.nums,
a.depot_id,a.setdepot_id,a.selltype AS set_type,b.style_id,b.color_id,
a.x_price,a.discount,a.s_price,a.form_type_name AS selltype,a.comment ,a.j_price
INTO #main
FROM dbo.view_report_depot_selloutindentmsell a 
LEFT JOIN dbo.b_clothing b ON b.id = a.clothing_id 
INNER JOIN #sty c ON c.id = b.style_id
INNER JOIN #getdpt d ON d.id = a.depot_id
INNER JOIN #setdpt e ON e.id = a.setdepot_id
WHERE  CONVERT(VARCHAR(100),a.sure_date,23)>=@filer_date  AND CONVERT(VARCHAR(100),a.sure_date,23)<=@filer_date_end
  
 --发货日期    店铺名称    发货类型   款式编号   款式名称   颜色名称  （尺码 发货数量 退货数量）发货数量  发货现价金额    
--发货折扣   发货金额   退货数量   退货现价金额  退货折扣   发货金额   退货数量  退货现价金额  退货折扣  退货金额  单据编号  单据类型  发货备注 
--汇总
IF OBJECT_ID('tempdb..#data_main') <> 0 DROP TABLE #data_main;
SELECT a.id,a.code,a.sure_date as set_date,b.style_id,b.color_id,a.depot_id,a.setdepot_id,a.selltype,
CASE  WHEN a.form_type = 1001 or a.form_type = 1004 THEN SUM(a.nums) END  fhnums,
CASE  WHEN a.form_type = 1001 or a.form_type = 1004 THEN a.x_price END fh_x_price,
CASE  WHEN a.form_type = 1001 or a.form_type = 1004 THEN a.discount END fh_discount,
CASE  WHEN a.form_type = 1001 or a.form_type = 1004 THEN a.s_price END fh_s_price,
CASE a.form_type WHEN 1003 THEN SUM(a.nums) END  thnums,
CASE a.form_type WHEN 1003 THEN a.x_price END th_x_price,
CASE a.form_type WHEN 1003 THEN a.discount END th_discount,
CASE a.form_type WHEN 1003 THEN a.s_price END th_s_price,
a.set_type,a.comment ,a.j_price
INTO #data_main
FROM #main a
INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
GROUP BY a.id,a.code,a.sure_date,b.style_id,b.color_id,a.depot_id,a.selltype,a.form_type,a.x_price,a.discount,comment,a.set_type,a.s_price ,a.j_price,a.setdepot_id
 
 

IF OBJECT_ID('tempdb..#fh') <> 0 DROP TABLE #fh;
SELECT a.id,b.style_id,b.color_id,c.sizeid,SUM(a.nums) AS fh_nums
INTO #fh
FROM #main a
LEFT JOIN dbo.b_clothing b ON b.id = a.clothing_id
INNER JOIN dbo.b_size c ON c.id=b.size_id
WHERE a.form_type='1001' OR a.form_type='1004'
GROUP BY a.id,b.style_id,b.color_id,c.sizeid

IF OBJECT_ID('tempdb..#th') <> 0 DROP TABLE #th;
SELECT a.id,b.style_id,b.color_id,'退货数量_'+CONVERT(VARCHAR(50),c.sizeid) AS sizeid,SUM(a.nums) AS th_nums
INTO #th
FROM #main a
INNER JOIN dbo.b_clothing b ON a.clothing_id = b.id
INNER JOIN dbo.b_size c ON c.id=b.size_id
WHERE  a.form_type='1003'
GROUP BY a.id,b.style_id,b.color_id,c.sizeid 

if object_id('tempdb..##fh_size_" + tableSuffix + @"')<>0 drop table ##fh_size_" + tableSuffix + @";
declare @sql_str varchar(MAX	)
declare @sql_col varchar(MAX)
select @sql_col = ISNULL(@sql_col + ',','') +quotename(sizeid)   from #main group by  sizeid
set @sql_str = 'select *  from #fh p pivot (sum(fh_nums) for sizeid in ('+@sql_col+')) as pvt'						
exec ('select * into ##fh_size_" + tableSuffix + @"  from ('+@sql_str+') t')

if object_id('tempdb..##th_size_" + tableSuffix + @"')<>0 drop table ##th_size_" + tableSuffix + @";
declare @th_sql_str varchar(MAX)
declare @th_sql_col varchar(MAX)
select @th_sql_col = isnull(@th_sql_col + ',','') + quotename('退货数量_'+sizeid)   from #main group by  sizeid
set @th_sql_str = 'select *  from (select *  from #th) p pivot (sum(th_nums) for sizeid in ('+@th_sql_col+')) as pvt'						
exec ('select * into ##th_size_" + tableSuffix + @"  from ('+@th_sql_str+') t')
  
SELECT  
ROW_NUMBER()OVER	(ORDER BY d.styleid) xuhao,
a.set_date, 
e.s_name AS depot_name,
g.s_name AS setdepot_name,
a.set_type,
d.styleid,d.s_name AS stylename,
f.colorname,
a.j_price,
b.* ,c.*,
a.fhnums AS fh_znums,
a.fh_x_price,a.fh_discount,a.fhnums *  fh_s_price as fh_s_price,
a.thnums AS th_znums,
a.th_x_price,a.th_discount,a.thnums *  th_s_price as th_s_price,
a.code,a.selltype,a.comment 
FROM #data_main a
LEFT JOIN  ##fh_size_" + tableSuffix + @" b ON b.id = a.id AND b.style_id = a.style_id AND b.color_id = a.color_id
LEFT  JOIN  ##th_size_" + tableSuffix + @" c ON c.id = a.id AND c.style_id = a.style_id AND c.color_id = a.color_id
LEFT JOIN dbo.b_style d ON d.id = a.style_id  
LEFT JOIN dbo.b_depot e  ON e.id = a.depot_id
LEFT JOIN dbo.b_color f ON f.id = a.color_id 
LEFT JOIN dbo.b_depot g ON g.id = a.setdepot_id
ORDER BY xuhao, d.styleid,f.showorder,a.code,a.set_date

if object_id('tempdb..##fh_size_" + tableSuffix + @"')<>0 drop table ##fh_size_" + tableSuffix + @";
if object_id('tempdb..##th_size_" + tableSuffix + @"')<>0 drop table ##th_size_" + tableSuffix + @";
  

 
");

                // When no rows match, the size column lists stay NULL, the pivot tables are not
                // built and the final select fails, so an empty range reaches the caller as the
                // fixed message.
                return sb.Query(new
                {
                    filer_date = p.Get("filer_date").Value,
                    filer_date_end = p.Get("filer_date_end").Value

                });
            }
            catch (Exception)
            {
                // The original exception is not kept, so callers see this message whichever step
                // failed.
                throw new Exception("暂无款式数据!");
            }
        }

        public DbArray GetSize(DbBase db, CloudParamEntity p)
        {
            try
            {
                SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerGetdpt(p);
            sb.AddPowerSetdpt(p);
            sb.AddPowerStyle(p);
            // Uses the same view, permission joins and date filter as #main in GetTable, but
            // inner-joins b_size, so only sizes that have a b_size row are returned, ordered by
            // showorder.
            sb.AppendLine(@"  
SELECT DISTINCT b.sizeid,f.showorder
FROM dbo.view_report_depot_selloutindentmsell a 
LEFT JOIN dbo.b_clothing b ON b.id = a.clothing_id 
INNER JOIN #sty c ON c.id = b.style_id
INNER JOIN #getdpt d ON d.id = a.depot_id
INNER JOIN #setdpt e ON e.id = a.setdepot_id
INNER JOIN dbo.b_size f ON f.id = b.size_id
WHERE  CONVERT(VARCHAR(100),a.sure_date,23)>=  @filer_date  AND CONVERT(VARCHAR(100),a.sure_date,23)<= @filer_date_end
ORDER BY f.showorder
 
");


                return sb.Query(new
                {
                    filer_date = p.Get("filer_date").Value,
                    filer_date_end = p.Get("filer_date_end").Value

                });
            }
            catch (Exception)
            {
                throw new Exception("暂无款式数据!");
            }
        }
    }
}
