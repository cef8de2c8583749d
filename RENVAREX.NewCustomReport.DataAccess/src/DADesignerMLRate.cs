/*
 * Builds a per-style sales report for a date range and leaves it in a temporary result table whose
 * name is returned. One SQL batch gathers four per-style sets, each limited to the permitted
 * depots and styles: current stock, sales confirmed within the range, all-time confirmed sales and
 * net inbound quantity. It then left-joins the last three onto the range sales, so only styles
 * sold within the range produce rows.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.NewCustomReport.DataAccess
{
    public class DADesignerMLRate
    {
        /// <summary>
        /// Returns the name of the filled table rather than the rows, so callers read the result
        /// from that table afterwards.
        /// </summary>
        public string GetSeatStyCol(DbReport db, CloudParamEntity param)
        {
            SqlBuilderEntity cmd = new SqlBuilderEntity(db);
            // The batch joins #dpt and #sty but never creates them, so these two calls have to run
            // before Execute for those joins to find their rows.
            cmd.AddPowerStyle(param);
            cmd.AddPowerDepot(param);

            string begdate = param.Get("filter_begdate").Value;
            string enddate = param.Get("filter_enddate").Value;

            // Net inbound per style is confirmed inbound minus confirmed outbound, with a missing
            // side counted as zero: 100 in and 30 out gives 70, and 100 in with no outbound gives
            // 100. Styles with only outbound never appear, because the inbound set is the base of
            // that join. The xuhao numbering follows stylist, year, month and style code.
            cmd.Sql.AppendLine(@"
if object_id('tempdb..#temp1')<>0 drop table #temp1;
if object_id('tempdb..#temp2')<>0 drop table #temp2;
if object_id('tempdb..#temp3')<>0 drop table #temp3;
if object_id('tempdb..#temp4')<>0 drop table #temp4;
--库存信息
SELECT clo.style_id,sum(k_num) as k_nums,sum(p_num) as p_nums
into #temp1
FROM dbo.view_b_stock a
INNER JOIN #dpt dpt ON dpt.id = a.depot_id
INNER JOIN dbo.b_clothing clo ON a.clothing_id=clo.id
INNER JOIN #sty sty on sty.id = clo.style_id
group by clo.style_id;

--时间段内销售信息
SELECT e.id AS style_id,e.st_stylist,e.st_year,e.st_month,e.styleid,e.s_name AS style_name,
SUM(sub.nums) AS nums,SUM(sub.fcalcsums) AS fcalcsums,sum(sub.nums*sub.x_price) as dpmoney
,sum(sub.nums*sub.s_price) as jsmoney
into #temp3
FROM dbo.u_retail a (NOLOCK)
INNER JOIN dbo.u_retailsub sub (NOLOCK) ON a.id=sub.code
INNER JOIN #dpt dpt ON dpt.id = a.depot_id
INNER JOIN dbo.b_clothing clo ON sub.clothing_id=clo.id
INNER JOIN #sty sty on sty.id = clo.style_id
INNER JOIN dbo.b_style e ON e.id = clo.style_id
WHERE isnull(a.sure,0) > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
group by e.id,e.st_stylist,e.styleid,e.s_name ,e.st_year,e.st_month;

--累计销售信息
SELECT e.id AS style_id,e.st_stylist,e.st_year,e.st_month,e.styleid,e.s_name AS style_name,
SUM(sub.nums) AS ljnums,SUM(sub.fcalcsums) AS ljfcalcsums,sum(sub.nums*sub.x_price) as ljdpmoney
,sum(sub.nums*sub.s_price) as ljjsmoney
into #temp2
FROM dbo.u_retail a (NOLOCK)
INNER JOIN dbo.u_retailsub sub (NOLOCK) ON a.id=sub.code
INNER JOIN #dpt dpt ON dpt.id = a.depot_id
INNER JOIN dbo.b_clothing clo ON sub.clothing_id=clo.id
INNER JOIN #sty sty on sty.id = clo.style_id
INNER JOIN dbo.b_style e ON e.id = clo.style_id
WHERE isnull(a.sure,0) > 0
group by e.id,e.st_stylist,e.styleid,e.s_name ,e.st_year,e.st_month;

--累计净入库
SELECT t1.style_id,(ISNULL(t1.nums,0) - ISNULL(t2.nums,0)) AS ljjrnums 
into #temp4
FROM 
(SELECT clo.style_id,SUM(sub.nums) AS nums FROM u_indepot a
INNER JOIN dbo.u_indepotsub sub ON a.id=sub.code
INNER JOIN #dpt dpt ON dpt.id = a.depot_id
INNER JOIN dbo.b_clothing clo ON sub.clothing_id=clo.id
INNER JOIN #sty sty on sty.id = clo.style_id
WHERE ISNULL(a.sure,0) > 0 AND ISNULL(sub.nums,0) <> 0
GROUP BY clo.style_id) t1
LEFT JOIN (
SELECT clo.style_id,SUM(sub.nums) AS nums
FROM u_outdepot a
INNER JOIN dbo.u_outdepotsub sub ON a.id=sub.code
INNER JOIN #dpt dpt ON dpt.id = a.depot_id
INNER JOIN dbo.b_clothing clo ON sub.clothing_id=clo.id
INNER JOIN #sty sty on sty.id = clo.style_id
WHERE ISNULL(a.sure,0) > 0 AND ISNULL(sub.nums,0) <> 0
GROUP BY clo.style_id) t2 ON t1.style_id=t2.style_id;

SELECT ROW_NUMBER() OVER (ORDER BY t3.st_stylist,t3.st_year,t3.st_month,t3.styleid) xuhao,
t3.st_stylist,t3.st_year,t3.st_month,t3.styleid,t3.style_name,
t3.nums,t3.jsmoney,t3.dpmoney,
t2.ljnums,t2.ljjsmoney,t2.ljdpmoney,
t1.k_nums,t4.ljjrnums
INTO @@temptable
FROM #temp3 t3
left join #temp2 t2 on t3.style_id = t2.style_id
left join #temp1 t1 on t3.style_id = t1.style_id
left join #temp4 t4 on t3.style_id = t4.style_id;
");

            // The two range strings are bound as @filter_begdate and @filter_enddate; they limit
            // only the period sales, not the cumulative, stock or inbound sets.
            cmd.Execute(new
            {
                filter_begdate = begdate,
                filter_enddate = enddate
            });
            return cmd.TableName;
        }
    }
}
