/*
 * Builds and runs one T-SQL batch that reports, per style number, inbound, shipped, retail-sold
 * and in-stock quantities plus a sales-to-stock ratio. GetSellOut picks optional date filters from
 * the "ok" parameter and splices them into four temp-table queries that pre-aggregate totals. It
 * then joins those totals onto styles and executes the batch with every date value bound as a
 * named parameter. The batch joins #sty, which it never creates, so that temp table must already
 * exist on the connection.
 */
using Cloud.Public;
using Cloud.Public.Entity;


namespace RENVAREX.Melvevo.DataAccess.jhhy
{
    public class DASellOutRepot
    {
        /// <summary>
        /// 销售流水报表
        /// </summary>
        public DbArray GetSellOut(DbBase db, CloudParamEntity p)
        {

            var builder = new SqlBuilderEntity(db);
            // Each fragment fills one placeholder: {0} shipping, {1} inbound, {2} retail, {3}
            // stock; a null fragment formats as an empty string, leaving that query unfiltered.
            string bySelSql = null;
            string byGetSql = null;
            string sellSql = null;
            string jzSql = null;


            builder.AddPowerStyle(p);


            // A value that matches no branch leaves all four fragments null, giving the same
            // unfiltered report as 全部时间.
            if (p.Get("ok").Value == "全部时间")
            {
                bySelSql = null;
                byGetSql = null;
                sellSql = null;
                jzSql = null;
            }
            else if (p.Get("ok").Value == "按入库日期查询")
            {
                // @getbegindate serves as the upper bound of the inbound-date range, not as a
                // second start date.
                byGetSql = "AND c.set_date BETWEEN @setbegindate AND @getbegindate";
            }
            else if (p.Get("ok").Value == "按发货日期查询")
            {
                bySelSql = "AND a.set_date BETWEEN @fhbegindate AND @fhenddate ";
            }
            else if (p.Get("ok").Value == "按销售日期查询")
            {
                sellSql = " AND b.set_date BETWEEN @xsbegindate AND @xsenddate ";
            }
            else if (p.Get("ok").Value == "按截止日期查询")
            {
                // In the stock query alias a is view_stock_records, so stock is summed only over
                // movements confirmed on or before the cutoff.
                jzSql = "AND a.sure_date <= @jzbegindate";
            }
            else if (p.Get("ok").Value == "按所有条件查询")
            {
                byGetSql = "AND c.set_date BETWEEN @setbegindate AND @getbegindate";
                bySelSql = "AND a.set_date BETWEEN @fhbegindate AND @fhenddate ";
                sellSql = " AND b.set_date BETWEEN @xsbegindate AND @xsenddate ";
                jzSql = "AND a.sure_date <= @jzbegindate";
            }

            // Quantities are summed per styleid in temp tables first because the final query also
            // joins b_clothing and u_indepotsub rows to find the earliest inbound date; summing
            // there would multiply totals, whereas pre-aggregated values only repeat and collapse
            // under GROUP BY. Styles whose four totals are all zero or missing are dropped. sq is
            // sales over stock to two decimals, e.g. 30 sold with 120 in stock gives 0.25; zero
            // stock yields NULL through NULLIF.
            builder.AppendLine(string.Format(@"  
                                   --发货数量
IF OBJECT_ID('tempdb..#fhsub')<>0 DROP TABLE	#fhsub;
SELECT SUM(c.nums)  fhnums ,d.styleid
INTO #fhsub
FROM  dbo.u_sell a 
LEFT JOIN dbo.u_sellsub c ON a.id = c.code
LEFT JOIN dbo.b_clothing d ON c.clothing_id = d.id
LEFT JOIN dbo.b_style e ON e.id = d.style_id 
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
where b.sure>=1 AND e.id = c.style_id  {2} 
group by  c.styleid


--库存数量
IF OBJECT_ID('tempdb..#kcsub')<>0 DROP TABLE #kcsub;
SELECT 
SUM(a.io_type*a.nums) AS k_num ,b.styleid       
INTO #kcsub
FROM dbo.view_stock_records a
INNER JOIN dbo.b_clothing b ON a.clothing_id = b.id
INNER JOIN #sty c on c.id = b.style_id
WHERE 1=1 {3}
GROUP BY b.styleid  

IF OBJECT_ID('tempdb..#style')<>0 DROP TABLE #style;
SELECT  id,st_year,st_month,styleid,brand_id  INTO #style FROM dbo.b_style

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
LTRIM(CAST((f.xsnums*1.00)/((NULLIF(g.k_num,0)*1.00)) AS DEC(10,2))) AS sq
FROM #style a 
LEFT JOIN dbo.b_clothing b ON b.style_id = a.id
LEFT JOIN dbo.view_brand c ON a.brand_id = c.id
LEFT JOIN #rksub d ON d.styleid = a.styleid 
LEFT JOIN #fhsub e ON e.styleid = a.styleid
LEFT JOIN #xssub f ON f.styleid = a.styleid
LEFT JOIN #kcsub g ON g.styleid = a.styleid
LEFT JOIN dbo.u_indepotsub h ON h.clothing_id = b.id
LEFT JOIN u_indepot i ON i.id = h. code
LEFT JOIN #sty  j ON j.id =b.style_id
WHERE  1=1 and j.id = b.style_id and (isnull(d.znums,0) <> 0 or isnull(e.fhnums,0) <> 0 or isnull(f.xsnums,0) <> 0 or isnull(g.k_num,0) <> 0) 
GROUP BY a.styleid,c.[name] , a.st_year, a.st_month ,d.znums,e.fhnums,f.xsnums,g.k_num", bySelSql, byGetSql, sellSql, jzSql));


            // All date parameters are bound on every call, whichever mode is active, since the SQL
            // text alone decides which of them are referenced.
            return builder.Query(new
            {
                ok = p.Get("ok").Value,
                setbegindate = p.Get("setbegindate").Value,
                getbegindate = p.Get("getbegindate").Value,
                fhbegindate = p.Get("fhbegindate").Value,
                fhenddate = p.Get("fhenddate").Value,
                xsbegindate = p.Get("xsbegindate").Value,
                xsenddate = p.Get("xsenddate").Value,
                jzbegindate = p.Get("jzbegindate").Value
            });
        }
    }
}
