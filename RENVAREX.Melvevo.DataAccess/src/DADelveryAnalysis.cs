/*
 * Produces a delivery analysis of confirmed inbound records (u_indepot with sure>0) in a date
 * range, limited to the depots and styles in the caller's permission tables. One row per style and
 * color carries the total quantity, creation date, first confirmation date and distinct day count,
 * joined to a dynamic pivot that turns each size into its own quantity column. A second result
 * lists the sizes in display order so the caller can lay out those columns. Any failure, including
 * the error raised when no sizes are found, is replaced by one exception with a fixed message.
 */
using System;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using System.Data;

namespace RENVAREX.Melvevo.DataAccess
{
    public class DADelveryAnalysis
    {
        public DataSet GetTable(DbBase db, CloudParamEntity p)
        {
            try
            {
                SqlBuilderEntity sb = new SqlBuilderEntity(db);

                // The script inner-joins #dpt and #sty without creating them, so these permission
                // calls come before the query text, and those tables decide which depots and
                // styles can appear.
                sb.AddPowerDepot(p);
                sb.AddPowerStyle(p);
                // Dates are compared as yyyy-mm-dd text (style 23), so the filter values must use
                // that form for the range to hold. daynums counts days from style creation to the
                // first confirmed delivery. Size columns come from a dynamic PIVOT, so the final
                // join runs inside EXEC, which can still see the local temp tables made here.
                sb.AppendLine( @"
-- 款式助记码，款式编号，款式风格，款式波段，款色，款式名称，款式科目，零售价，颜色编码，颜色名称，
IF OBJECT_ID('tempdb..#main')<>0 DROP TABLE #main;
SELECT 
d.helpid,d.styleid,d.st_patern,d.st_bd,(c.styleid+c.colorid) AS style_color,
d.s_name,d.st_xz,d.x_price,e.colorid,e.colorname AS color_name,SUM(b.nums) AS znums,
d.cr_date,MIN(a.sure_date) AS sure_date,DATEDIFF(dd,d.cr_date,MIN(a.sure_date)) AS daynums,
CAST(NULL AS VARCHAR(100)) date_comment,
 CONVERT(VARCHAR(100),COUNT(DISTINCT a.set_date),23) AS rc_count
INTO #main
FROM dbo.u_indepot a
LEFT JOIN dbo.u_indepotsub b ON a.id = b.code
LEFT JOIN dbo.b_clothing c ON c.id = b.clothing_id
LEFT JOIN dbo.b_style d ON d.id = c.style_id
LEFT JOIN dbo.b_color e ON e.id = c.color_id 
inner join #sty f on f.id = c.style_id
inner join #dpt g on g.id = a.depot_id
WHERE  a.sure>0    AND  CONVERT(VARCHAR(100),a.sure_date,23) >=  @filer_date AND CONVERT(VARCHAR(100),a.sure_date,23)<= @filer_date_end
GROUP BY  d.helpid,d.styleid,d.st_patern,d.st_bd,(c.styleid+c.colorid),
d.s_name,d.st_xz,d.x_price,e.colorid,e.colorname,d.cr_date,e.showorder 
ORDER BY d.styleid,e.showorder

IF OBJECT_ID('tempdb..#size')<>0 DROP TABLE #size;
 SELECT d.colorname, c.sizeid,SUM(b.nums) AS nums ,f.showorder,c.styleid
 INTO #size FROM dbo.u_indepot a
 LEFT JOIN dbo.u_indepotsub b ON a.id = b.code
 LEFT JOIN dbo.b_clothing c ON c.id = b.clothing_id
 LEFT JOIN dbo.b_color d ON d.id = c.color_id
INNER JOIN #sty e on e.id = c.style_id
INNER JOIN #dpt g on g.id = a.depot_id
LEFT JOIN dbo.b_size f ON f.id = c.size_id
WHERE CONVERT(VARCHAR(100),a.sure_date,23) >= @filer_date AND CONVERT(VARCHAR(100),a.sure_date,23)<= @filer_date_end and a.sure>0
 group by c.sizeid,d.colorname,f.showorder,c.styleid
 order by f.showorder
  
DECLARE @sql_str VARCHAR(8000)
DECLARE @sql_col VARCHAR(8000)
SELECT @sql_col = ISNULL(@sql_col + ',','') + QUOTENAME(sizeid) FROM #size GROUP BY sizeid
SET @sql_str = 'SELECT *  FROM (SELECT colorname,sizeid,nums,styleid  FROM #size) p PIVOT (SUM(nums) FOR sizeid IN ('+@sql_col+')) AS pvt'						
IF @sql_col IS NULL RAISERROR(N'暂无款式数据!',16,1)
EXEC ('SELECT DISTINCT ROW_NUMBER()OVER(ORDER BY a.helpid) AS xuhao,* 
FROM #main a
LEFT	 JOIN ('+@sql_str+') b ON a.styleid = b.styleid AND a.color_name = b.colorname
order by xuhao')
 

  SELECT DISTINCT showorder, sizeid FROM #size ORDER BY showorder ");


                // QueryDataSet is used because the batch yields two result sets: first the pivoted
                // rows from EXEC, then the size list. Both dates arrive as text straight from the
                // parameters.
                return sb.QueryDataSet(new
                {
                    filer_date = p.Get("filer_date").Value,
                    filer_date_end =p.Get("filer_date_end").Value                  
                });
            }
            catch (Exception) { throw new Exception("暂无款式数据!"); }
        }
    }
}
