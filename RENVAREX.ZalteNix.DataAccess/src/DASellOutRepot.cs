/*
 * Builds a per-style summary of stock and sales for the depots and styles the caller may see. Four
 * temp tables each sum one quantity by styleid, and string.Format splices an optional date
 * condition into each. #ddd then left-joins them onto every style, and the numbered rows are
 * returned. The ok parameter picks which of the four date conditions apply.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System.Linq;

namespace RENVAREX.ZalteNix.DataAccess
{
    /// <summary>
    /// Gives, per style, the quantities received, shipped, sold and in stock, plus sell-through sq
    /// = sold / (stock + sold). For example, 30 sold and 70 in stock gives 0.30. A missing stock or
    /// sales figure counts as zero, so a sold-out style gives 1.00 and an unsold one 0; sq is null
    /// only when the two add up to zero. Styles with all four quantities at zero are left out.
    /// </summary>
    public class DASellOutRepot : BaseBusiness
    {
        /// <summary>
        /// Returns one numbered row per style, ordered by styleid.
        /// </summary>
        public DbArray GetSellOut(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            string deliveryFilter = null;
            string inboundFilter = null;
            string salesFilter = null;
            string stockFilter = null;
            // These calls run before the SQL is appended because every quantity query joins #sty
            // and #dpt.
            builder.AddPowerStyle(p);
            builder.AddPowerDepot(p);



            // An ok value that matches none of the branches below leaves all four filters null,
            // the same as 全部时间. string.Format writes a null argument as empty text, so the queries
            // then have no date condition.
            if (p.Get("ok").Value == "全部时间")
            {
                deliveryFilter = null;
                inboundFilter = null;
                salesFilter = null;
                stockFilter = null;
            }
            else if (p.Get("ok").Value == "按入库日期查询")
            {
                // The inbound range runs from @setbegindate to @getbegindate on the u_indepot
                // date.
                inboundFilter = "AND c.set_date BETWEEN @setbegindate AND @getbegindate";
            }
            else if (p.Get("ok").Value == "按发货日期查询")
            {
                deliveryFilter = "AND a.set_date BETWEEN @fhbegindate AND @fhenddate ";
            }
            else if (p.Get("ok").Value == "按销售日期查询")
            {
                salesFilter = " AND b.set_date BETWEEN @xsbegindate AND @xsenddate ";
            }
            else if (p.Get("ok").Value == "按截止日期查询")
            {
                // Stock is cut off by sure_date up to @jzbegindate, an end point only, not a
                // range.
                stockFilter = "AND a.sure_date <= @jzbegindate";
            }
            else if (p.Get("ok").Value == "按所有条件查询")
            {
                inboundFilter = "AND c.set_date BETWEEN @setbegindate AND @getbegindate";
                deliveryFilter = "AND a.set_date BETWEEN @fhbegindate AND @fhenddate ";
                salesFilter = " AND b.set_date BETWEEN @xsbegindate AND @xsenddate ";
                stockFilter = "AND a.sure_date <= @jzbegindate";
            }


            // {0} to {3} take the delivery, inbound, sales and stock filters, which land in
            // #fhsub, #rksub, #xssub and #kcsub, and the aliases a, c, b and a there match the
            // filter text. Stock is SUM(io_type*nums), so rows with a negative io_type subtract.
            // In #ddd the four sums sit in GROUP BY, so joining clothing and inbound lines does
            // not inflate them. Only MIN(sure_date), the earliest confirmed inbound date as
            // yyyy-mm-dd, aggregates over those joined lines, and no date filter applies to it.
            builder.AppendLine(string.Format(@"  
                                                                --发货数量
IF OBJECT_ID('tempdb..#fhsub')<>0 DROP TABLE	#fhsub;
SELECT SUM(c.nums)  fhnums ,d.styleid
INTO #fhsub
FROM  dbo.u_sell a 
LEFT JOIN dbo.u_sellsub c ON a.id = c.code
LEFT JOIN dbo.b_clothing d ON c.clothing_id = d.id
LEFT JOIN dbo.b_style e ON e.id = d.style_id 
inner join #dpt dt on a.depot_id=dt.id
LEFT JOIN #sty f ON f.id = e.id
WHERE    a.sure>0  and f.id = e.id {0}
GROUP BY d.styleid

--入库数量 
IF OBJECT_ID('tempdb..#rksub')<>0 DROP TABLE #rksub; 
SELECT SUM(a.nums) znums ,b.styleid
INTO #rksub
FROM dbo.u_indepotsub a 
LEFT JOIN dbo.b_clothing b ON a.clothing_id = b.id
LEFT JOIN dbo.u_indepot c ON a.code = c.id
LEFT JOIN #sty d ON d.id = b.style_id
inner join #dpt dt on c.depot_id=dt.id
WHERE c.sure>=1 AND d.id = b.style_id {1}
GROUP BY b.styleid


--销售数量
IF OBJECT_ID('tempdb..#xssub')<>0 DROP TABLE	#xssub;  
SELECT  SUM(a.nums) xsnums,c.styleid
INTO #xssub
FROM  dbo.u_retailsub  a   
INNER  JOIN dbo.b_clothing c   ON  a.clothing_id=c.id 
INNER  JOIN dbo.u_retail b   ON  a.code=b.id 
LEFT JOIN #sty e on e.id = c.style_id 
inner join #dpt dt on b.depot_id=dt.id
where b.sure>=1 AND e.id = c.style_id  {2} 
group by  c.styleid


--库存数量
IF OBJECT_ID('tempdb..#kcsub')<>0 DROP TABLE #kcsub;
SELECT 
SUM(a.io_type*a.nums) AS k_num ,b.styleid       
INTO #kcsub
FROM dbo.view_stock_records a
INNER JOIN dbo.b_clothing b ON a.clothing_id = b.id
inner join #dpt dt on a.depot_id=dt.id
INNER JOIN #sty c on c.id = b.style_id
WHERE 1=1 {3}
GROUP BY b.styleid  

IF OBJECT_ID('tempdb..#style')<>0 DROP TABLE #style;
SELECT  id,st_year,st_month,styleid,brand_id  INTO #style FROM dbo.b_style

IF OBJECT_ID('tempdb..#ddd')<>0 DROP TABLE #ddd;
SELECT     
c.[name] brand,--款式品牌
a.st_year, --款式年份
a.st_month, --款式季节
a.styleid,--款式编号
d.znums rknums,--入库数量 
CONVERT(varchar(10),MIN(i.sure_date),120) set_date,--入库时间
e.fhnums fhnums,--发货数量
f.xsnums xsnums,--销售数量
g.k_num kcnums,--库存数量 
case when ((ISNULL(g.k_num,0)*1.00)+(ISNULL(f.xsnums,0)*1.00))=0 then null else CAST((ISNULL(f.xsnums,0)*1.00)/((ISNULL(g.k_num,0)*1.00)+(ISNULL(f.xsnums,0)*1.00)) AS DEC(10,2)) end AS sq 
into #ddd FROM #style a 
LEFT JOIN dbo.b_clothing b ON b.style_id = a.id
LEFT JOIN dbo.view_brand c ON a.brand_id = c.id
LEFT JOIN #rksub d ON d.styleid = a.styleid 
LEFT JOIN #fhsub e ON e.styleid = a.styleid
LEFT JOIN #xssub f ON f.styleid = a.styleid
LEFT JOIN #kcsub g ON g.styleid = a.styleid
LEFT JOIN dbo.u_indepotsub h ON h.clothing_id = b.id
LEFT JOIN u_indepot i ON i.id = h. code
WHERE  1=1  and (isnull(d.znums,0) <> 0 or isnull(e.fhnums,0) <> 0 or isnull(f.xsnums,0) <> 0 or isnull(g.k_num,0) <> 0) 
GROUP BY a.styleid,c.[name] , a.st_year, a.st_month ,d.znums,e.fhnums,f.xsnums,g.k_num

select row_number()over(order by styleid)xuhao,* from #ddd 
", deliveryFilter, inboundFilter, salesFilter, stockFilter));
            // All eight date parameters are bound every time, including those the chosen filters
            // do not reference.
            return builder.Query(new { ok = p.Get("ok").Value, setbegindate = p.Get("setbegindate").Value, getbegindate = p.Get("getbegindate").Value, fhbegindate = p.Get("fhbegindate").Value, fhenddate = p.Get("fhenddate").Value, xsbegindate = p.Get("xsbegindate").Value, xsenddate = p.Get("xsenddate").Value, jzbegindate = p.Get("jzbegindate").Value });

        }
    }
}
