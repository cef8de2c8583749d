/*
 * Builds SQL Server batches for a report that compares orders, shipments and stock for each style
 * and color. Confirmed order lines (u_indent), confirmed sell lines (u_sell) and stock (b_stock)
 * are each summed per size into temp tables. Those totals are then pivoted into one column per
 * size and joined into one row per style-color pair. QueryReport builds the report rows, and the
 * size methods return ordered size_id/sizeid lists, the same field QueryReport reads to name its
 * pivot columns. Every method adds its access-scope calls first and then appends SQL in a fixed
 * order, because later statements read temp tables made by earlier ones.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public.Entity;
using Cloud.Public;
using System.Data;

namespace RENVAREX.ZalteNix.DataAccess
{
    public class DASeachAllDBHDetail : BaseBusiness
    {
        /// <summary>
        /// Doubles each single quote so a sizeid can sit inside a quoted SQL literal and a quoted
        /// column alias; for example O'S becomes O''S. Null stays null, which string concatenation
        /// then renders as empty text.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns one row per style-color pair. data_size names both the ordered (k) and unshipped
        /// (wf) size columns, fh_size names the shipped (f) columns, and stock_size names the stock
        /// (whid) columns. The parameter checkstates picks which order types count, and states set
        /// to "Only" limits shipments and stock to pairs that were ordered.
        /// </summary>
        public DbArray QueryReport(DbReport db, DbArray data_size, DbArray fh_size, DbArray stock_size, CloudParamEntity p)
        {
            // The batch joins #sty, #getdpt and #setdpt but never creates them itself, so these
            // three calls come before any report SQL is appended.
            SqlBuilderEntity b = new SqlBuilderEntity(db);
            b.AddPowerGetdpt(p);
            b.AddPowerSetdpt(p);
            b.AddPowerStyle(p);
            // #temp holds ordered quantity per size_id, sizeid, style and color. The WHERE clause
            // is appended separately because it depends on checkstates.
            b.Sql.AppendLine(@"
--订货单
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS
(
SELECT   b.nums,c.style_id,c.color_id,c.size_id
FROM dbo.u_indent AS a
INNER JOIN u_indentsub AS b ON a.id = b.code
INNER JOIN dbo.b_clothing AS c ON b.clothing_id = c.id
INNER JOIN #sty sty on c.style_id=sty.id
INNER JOIN #getdpt ( nolock ) gdpt ON gdpt.id = a.depot_id
INNER JOIN #setdpt ( nolock ) sdpt ON sdpt.id = a.setdepot_id
");
            // "all" counts order types 0 and 1, "dh" counts only type 0, and any other value,
            // including an unset one, counts only type 1. The same mapping is repeated for
            // #tempsum and #tempsizenums, so all three order tables must be changed together.
            if (p.Get("checkstates").Value == "all")//审核状态
            {
                b.Sql.AppendLine(@" where a.sure>0 and a.d_type in (0,1)");
            }
            else if (p.Get("checkstates").Value == "dh")
            {
                b.Sql.AppendLine(@" where a.sure>0 and a.d_type=0");
            }
            else 
            {
                b.Sql.AppendLine(@" where a.sure>0 and a.d_type=1");
            }

            // Opens with " and", so it needs the WHERE text appended just before it. BETWEEN
            // includes both dates, and the closing parenthesis ends the sub CTE.
            b.Sql.AppendLine(@" and  a.sure_date between @filter_begdate and @filter_enddate
)SELECT b.id AS size_id,b.sizeid,sum(a.nums)nums,style_id,color_id
 into  #temp  from sub a
INNER JOIN dbo.b_size b (NOLOCK) ON b.id=a.size_id
GROUP BY b.id,b.sizeid,b.showorder,style_id,color_id
ORDER BY b.showorder;

IF OBJECT_ID('tempdb..#tempsum')<>0 DROP TABLE #tempsum;
with dd as 
(
SELECT  sum(b.nums)znums,c.style_id,c.color_id,b.s_price ,b.x_price,b.j_price
FROM dbo.u_indent AS a
INNER JOIN u_indentsub AS b ON a.id = b.code
INNER JOIN dbo.b_clothing AS c ON b.clothing_id = c.id
INNER JOIN #sty sty on c.style_id=sty.id
INNER JOIN #getdpt ( nolock ) gdpt ON gdpt.id = a.depot_id
INNER JOIN #setdpt ( nolock ) sdpt ON sdpt.id = a.setdepot_id
");
            if (p.Get("checkstates").Value == "all")//审核状态
            {
                b.Sql.AppendLine(@" where a.sure>0 and a.d_type in (0,1)");
            }
            else if (p.Get("checkstates").Value == "dh")
            {
                b.Sql.AppendLine(@" where a.sure>0 and a.d_type=0");
            }
            else 
            {
                b.Sql.AppendLine(@" where a.sure>0 and a.d_type=1");
            }

            // #tempsum first groups lines by price and then multiplies price by quantity. For
            // example, 3 units at 100 plus 2 at 120 give znums 5 and s_price 540, so these columns
            // hold amounts rather than unit prices.
            b.Sql.AppendLine(@" and  a.sure_date between @filter_begdate and @filter_enddate
 group by c.style_id,c.color_id,b.s_price ,b.x_price,b.j_price)
select 
 b.style_id ,b.color_id , sum(znums)znums,sum(b.s_price*b.znums) s_price,sum(b.x_price*b.znums)x_price,sum(b.j_price*b.znums)j_price
into #tempsum from dd b
group by b.style_id,b.color_id



IF OBJECT_ID('tempdb..#tempsizenums')<>0 DROP TABLE #tempsizenums;
with dd as 
(
SELECT  sum(b.nums)znums, size_id,c.style_id,c.color_id,b.s_price ,b.x_price,b.j_price
FROM dbo.u_indent AS a
INNER JOIN u_indentsub AS b ON a.id = b.code
INNER JOIN dbo.b_clothing AS c ON b.clothing_id = c.id
INNER JOIN #sty sty on c.style_id=sty.id
INNER JOIN #getdpt ( nolock ) gdpt ON gdpt.id = a.depot_id
INNER JOIN #setdpt ( nolock ) sdpt ON sdpt.id = a.setdepot_id

");
            if (p.Get("checkstates").Value == "all")//审核状态
            {
                b.Sql.AppendLine(@" where a.sure>0 and a.d_type in (0,1)");
            }
            else if (p.Get("checkstates").Value == "dh")
            {
                b.Sql.AppendLine(@" where a.sure>0 and a.d_type=0");
            }
            else 
            {
                b.Sql.AppendLine(@" where a.sure>0 and a.d_type=1");
            }

            // Same totals as #tempsum but kept per size_id. #wfprice subtracts the matching
            // shipment amounts from these size by size.
            b.Sql.AppendLine(@" and  a.sure_date between @filter_begdate and @filter_enddate
 group by c.style_id,c.color_id,b.s_price ,b.x_price,b.j_price,c.size_id)
select 
 b.style_id ,b.color_id , b.size_id, sum(znums)znums,sum(b.s_price*b.znums) s_price,sum(b.x_price*b.znums)x_price,sum(b.j_price*b.znums)j_price
into #tempsizenums from dd b
group by b.style_id,b.color_id,b.size_id

");


            //#temp 即为订单数据
            b.Sql.AppendLine(@" 
IF OBJECT_ID('tempdb..#dbh_count')<>0 DROP TABLE #dbh_count;
select 
");
            // Each data_size entry adds one column that keeps only that size's quantity. With
            // sizeids S and M, the columns are kS and kM. A sizeid in #temp that is missing from
            // data_size gets no column, but it is still counted in znums.
            foreach (DbObject item in data_size)
            {
                // Each column ends with a comma because the fixed columns below always follow, so
                // an empty data_size still gives valid SQL.
                b.Sql.AppendLine("SUM(case sizeid when '" + SqlText(item.GetString("sizeid")) + "' then nums else null end) as 'k" + SqlText(item.GetString("sizeid")) + "',");
            }
            // Totals of 0 become NULL, so the report shows blanks. The totals appear in GROUP BY
            // because they come from #tempsum, which has one row per pair, so they do not split
            // groups.
            b.Sql.AppendLine(@"case b.znums when 0 then null else b.znums end znums,case b.s_price when 0 then null else b.s_price end s_price,case b.x_price when 0 then null else b.x_price end x_price ,case b.j_price when 0 then null else b.j_price end j_price,a.style_id dhb_style,a.color_id dhb_color into #dbh_count from #temp  a
 left join #tempsum b on (a.style_id=b.style_id and a.color_id=b.color_id)
 group by a.style_id,a.color_id,b.znums,b.s_price,b.x_price ,b.j_price");



            // Shipped quantities per size. The WHERE strings below also close this sub CTE with
            // their trailing parenthesis.
            b.Sql.AppendLine(@" 
 IF OBJECT_ID('tempdb..#yf_temp')<>0 DROP TABLE #yf_temp;
with sub as(
SELECT   b.nums,c.style_id,c.color_id,c.size_id ,a.code
FROM dbo.u_sell AS a
INNER JOIN u_sellsub AS b ON a.id = b.code
INNER JOIN dbo.b_clothing AS c ON b.clothing_id = c.id
INNER JOIN b_color col on c.color_id=col.id
INNER JOIN #sty sty on c.style_id=sty.id
INNER JOIN #getdpt ( nolock ) gdpt ON gdpt.id = a.depot_id
INNER JOIN #setdpt ( nolock ) sdpt ON sdpt.id = a.setdepot_id
");

            // "Only" keeps shipments whose style and color appear in #temp, so shipments of items
            // that were never ordered drop out. Any other value keeps all confirmed shipments in
            // the date range.
            if (p.Get("states").Value == "Only")
            {
                b.Sql.AppendLine(@" where a.sure>0 and  a.sure_date between @filter_begdate and @filter_enddate and  exists(select top 1 1 from #temp t1 where t1.style_id=c.style_id and t1.color_id=c.color_id))");
            }
            else
            {
                b.Sql.AppendLine(@" where a.sure>0 and  a.sure_date between @filter_begdate and @filter_enddate)");
            }

            // #yftemp_sum and #yftemp_sizesum apply neither the "Only" filter nor checkstates,
            // only confirmation and the date range.
            b.Sql.AppendLine(@"
SELECT b.id AS size_id,b.sizeid,sum(a.nums)nums,a.color_id,style_id
 into  #yf_temp  from sub a
INNER JOIN dbo.b_size b (NOLOCK) ON b.id=a.size_id
GROUP BY b.id,b.sizeid,b.showorder,a.color_id,style_id
ORDER BY b.showorder;
IF OBJECT_ID('tempdb..#yftemp_sum')<>0 DROP TABLE #yftemp_sum;
with dd as (
SELECT  sum(b.nums)znums,c.style_id,c.color_id,b.s_price ,b.x_price,b.j_price
FROM dbo.u_sell AS a
INNER JOIN u_sellsub AS b ON a.id = b.code
INNER JOIN dbo.b_clothing AS c ON b.clothing_id = c.id
INNER JOIN #sty sty on c.style_id=sty.id
INNER JOIN #getdpt ( nolock ) gdpt ON gdpt.id = a.depot_id
INNER JOIN #setdpt ( nolock ) sdpt ON sdpt.id = a.setdepot_id
 where a.sure>0 
 and  a.sure_date between @filter_begdate and @filter_enddate
group by c.style_id,c.color_id,b.s_price ,b.x_price,b.j_price
)select 
 b.style_id ,b.color_id , sum(znums)znums,sum(b.s_price*b.znums) s_price,sum(b.x_price*b.znums)x_price,sum(b.j_price*b.znums)j_price
into #yftemp_sum from dd b
group by b.style_id,b.color_id


IF OBJECT_ID('tempdb..#yftemp_sizesum')<>0 DROP TABLE #yftemp_sizesum;
with dd as (
SELECT  sum(b.nums)znums,c.style_id,c.color_id,b.s_price ,b.x_price,b.j_price,c.size_id
FROM dbo.u_sell AS a
INNER JOIN u_sellsub AS b ON a.id = b.code
INNER JOIN dbo.b_clothing AS c ON b.clothing_id = c.id
INNER JOIN #sty sty on c.style_id=sty.id
INNER JOIN #getdpt ( nolock ) gdpt ON gdpt.id = a.depot_id
INNER JOIN #setdpt ( nolock ) sdpt ON sdpt.id = a.setdepot_id
 where a.sure>0 
 and  a.sure_date between @filter_begdate and @filter_enddate
group by c.style_id,c.color_id,b.s_price ,b.x_price,b.j_price,c.size_id
)select 
 b.style_id ,b.color_id , b.size_id, sum(znums)znums,sum(b.s_price*b.znums) s_price,sum(b.x_price*b.znums)x_price,sum(b.j_price*b.znums)j_price
into #yftemp_sizesum from dd b
group by b.style_id,b.color_id,b.size_id




IF OBJECT_ID('tempdb..#fh_count')<>0 DROP TABLE #fh_count;
select  
");
            //#yf_temp ,即为求发数据
            //发货数据统计
            foreach (DbObject item in fh_size)
            {
                // Shipped columns are named f plus sizeid, and they are driven by fh_size rather
                // than data_size.
                b.Sql.AppendLine("SUM(case sizeid when '" + SqlText(item.GetString("sizeid")) + "' then nums else null end) as 'f" + SqlText(item.GetString("sizeid")) + "',");
            }
            // Gives the total columns distinct names (fnums, fsprice, and so on) and aliases style
            // and color, so they don't clash with the dbh columns when the tables are joined
            // later.
            b.Sql.AppendLine(@"case b.znums when 0 then null else b.znums end fnums,
case b.s_price when 0 then null else b.s_price end fsprice ,case b.x_price when 0 then null else b.x_price end fxprice  ,case b.j_price when 0 then null else b.j_price end fjprice ,a.style_id style,a.color_id color into #fh_count from #yf_temp  a
 left join #yftemp_sum b on (a.style_id=b.style_id and a.color_id=b.color_id)
 group by a.style_id,a.color_id,b.znums,b.s_price,b.x_price ,b.j_price ");


                // Unshipped quantity per size is ordered minus shipped. For example, 10 ordered
                // and 4 shipped gives 6, while 5 ordered and 5 shipped gives NULL. The LEFT JOIN
                // from #temp ignores shipments that have no matching order row.
                b.Sql.AppendLine(@"
--未发
IF OBJECT_ID('tempdb..#wf_temp')<>0 DROP TABLE #wf_temp;
select a.style_id,a.color_id,a.sizeid,(case sum(a.nums-isnull(b.nums,0)) when 0 then null else  sum(a.nums-isnull(b.nums,0))  end)  nums
into #wf_temp  from #temp a left join #yf_temp b
on (a.style_id= b.style_id and a.color_id=b.color_id and a.size_id=b.size_id)
group by a.style_id,a.color_id,a.sizeid

IF OBJECT_ID('tempdb..#wfprice')<>0 DROP TABLE #wfprice;
select a.style_id,a.color_id,sum(a.s_price-isnull(c.s_price,0)) s_price,sum(a.x_price-isnull(c.x_price,0)) x_price,sum(a.j_price-isnull(c.j_price,0)) j_price ,sum(a.znums-isnull(c.znums,0)) znums 
into #wfprice from #tempsizenums a
left join #yftemp_sizesum c on (a.style_id= c.style_id and a.color_id=c.color_id and a.size_id=c.size_id) 
group by a.style_id,a.color_id


IF OBJECT_ID('tempdb..#wf_count')<>0 DROP TABLE #wf_count;
select
");
            //#temp,订货数，#yf_temp,发货数
            foreach (DbObject item in data_size)
            {
                // Unshipped columns reuse data_size, so they line up with the ordered k columns,
                // named wf plus sizeid.
                b.Sql.AppendLine("SUM(case sizeid when '" + SqlText(item.GetString("sizeid")) + "' then nums else null end) as 'wf" + SqlText(item.GetString("sizeid")) + "',");
            }
            // a.nums>0 drops NULL and negative sizes before pivoting. For example, 5 ordered and 7
            // shipped gives -2, which shows no wf value, yet that size's difference still counts
            // in wfnums from #wfprice.
            b.Sql.AppendLine(@"case b.znums when 0 then null else b.znums end wfnums,
case b.s_price when 0 then null else b.s_price end wfsprice ,
case b.x_price when 0 then null else b.x_price end wfxprice ,
case b.j_price when 0 then null else b.j_price end wfjprice 
,a.style_id wf_style,a.color_id wf_color into #wf_count from #wf_temp  a
 left join #wfprice b on (a.style_id=b.style_id and a.color_id=b.color_id)
where a.nums>0
 group by a.style_id,a.color_id,b.znums,b.znums,b.s_price,b.x_price,b.j_price ");



            //库存数据统计



            if (p.Get("states").Value == "Only")
            {
                // Stock is taken only for pairs in #dbh_count, that is, ordered pairs. Rows
                // without a depot match or with p_num 0 are excluded, and the cast to bigint keeps
                // large stock sums from overflowing int.
                b.Sql.AppendLine(@"
--库存
if object_id('tempdb..#Temp_STOCK')<>0 drop table #Temp_STOCK;
WITH sub AS
(
    SELECT b.size_id,b.id,b.style_id,b.color_id,a.p_num
    FROM   dbo.b_stock a (NOLOCK) 
	left join b_depot c (NOLOCK)  on a.depot_id=c.id
    INNER JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id = b.id
    INNER JOIN #dbh_count ( nolock ) sty ON (sty.dhb_style = b.style_id and b.color_id=sty.dhb_color)
	where c.d_type in (0,1) and a.p_num<>0
)
SELECT b.id AS size_id,b.sizeid,sum(cast(a.p_num as bigint))nums,style_id,color_id,a.id
INTO #Temp_STOCK FROM  sub a 
INNER JOIN dbo.b_size b (NOLOCK) ON b.id=a.size_id
GROUP BY b.id,b.sizeid,b.showorder,style_id,color_id,a.id
ORDER BY b.showorder;

");
            }
            else
            {
                // #dbfh_count merges shipped and ordered pairs with a full outer join. Its
                // style_id and color_id come from whichever side is present, treating NULL or 0 as
                // absent, and stock is then taken for every pair in the merge.
                b.Sql.AppendLine(@"
if OBJECT_ID('tempdb..#dbfh_count')<>0 DROP TABLE #dbfh_count;
select case isnull(a.style,0) when 0 then b.dhb_style  else a.style end style_id,
case isnull(a.color,0) when 0 then b.dhb_color  else a.color end color_id,
a.*,b.* into #dbfh_count from  #fh_count a 
full outer join #dbh_count b on (a.style=b.dhb_style and b.dhb_color=a.color) 


--库存
if object_id('tempdb..#Temp_STOCK')<>0 drop table #Temp_STOCK;
WITH sub AS
(
    SELECT b.size_id,b.id,b.style_id,b.color_id,a.p_num
    FROM dbo.b_stock a (NOLOCK) 
	left join b_depot c (NOLOCK)  on a.depot_id=c.id
    INNER JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id = b.id
    INNER JOIN #dbfh_count ( nolock ) sty ON (sty.style_id = b.style_id and sty.color_id=b.color_id)
	where c.d_type in (0,1)  and a.p_num<>0
)
SELECT b.id AS size_id,b.sizeid,sum(cast(a.p_num as bigint))nums,style_id,color_id,a.id
INTO #Temp_STOCK FROM  sub a 
INNER JOIN dbo.b_size b (NOLOCK) ON b.id=a.size_id
GROUP BY b.id,b.sizeid,b.showorder,style_id,color_id,a.id
ORDER BY b.showorder;

");

            }



            // Stock amounts use the style's list prices from b_style. px_price feeds the s_price
            // column here, while the order and shipment amounts use prices stored on each line.
            b.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#whidtemp_sum')<>0 DROP TABLE #whidtemp_sum;
with dd as (
  select sum(nums)nums,a.style_id ,a.color_id ,c.px_price,c.x_price,c.j_price
from #Temp_STOCK a  left join b_clothing b on a.id=b.id
left join b_style c on b.style_id=c.id
group by a.style_id,a.color_id,c.px_price,c.x_price,c.j_price
)
select  b.style_id ,b.color_id ,nums znums,  sum(cast(b.px_price*b.nums as bigint)) s_price,sum(cast(b.x_price*b.nums as bigint))x_price,sum(cast(b.j_price*b.nums as bigint))j_price
into #whidtemp_sum 
from  dd b
group by b.style_id,b.color_id,nums

IF OBJECT_ID('tempdb..#whid_count')<>0 DROP TABLE #whid_count;
select
");
            //#Temp_STOCK 明细库存数，#whidtemp_sum 库存金额汇总
            foreach (DbObject item in stock_size)
            {
                // Stock columns are named whid plus sizeid, and they follow stock_size.
                b.Sql.AppendLine("SUM(case sizeid when '" + SqlText(item.GetString("sizeid")) + "' then nums else null end) as 'whid" + SqlText(item.GetString("sizeid")) + "',");
            }
            // The same zero-to-NULL blanking as the other total columns. #whidtemp_sum should give
            // one row per pair, so the join does not multiply stock rows.
            b.Sql.AppendLine(@" case b.znums when 0 then null else b.znums end whidnums,
case b.s_price when 0 then null else b.s_price end whidsprice ,
case b.x_price when 0 then null else b.x_price end whidxprice ,
case b.j_price when 0 then null else b.j_price end whidjprice 
,a.style_id whid_style,a.color_id whid_color into #whid_count from #Temp_STOCK  a
 left join #whidtemp_sum b on (a.style_id=b.style_id and a.color_id=b.color_id)
 group by a.style_id,a.color_id,b.znums,b.s_price,b.x_price ,b.j_price


if OBJECT_ID('tempdb..#all_count')<>0 DROP TABLE #all_count;
");
            //组合所有数据为一张表
            if (p.Get("states").Value == "Only")
            {
                // With "Only", ordered pairs drive the result, and shipment, unshipped and stock
                // data attach only where the pair was ordered.
                b.Sql.AppendLine(@"
select sty.styleid,sty.s_name stylename,col.colorid,col.colorname,st_bd
,a.*,b.*,c.*,d.* into #all_count from  #dbh_count a 
left join #fh_count b on (a.dhb_style=b.style and a.dhb_color=b.color) 
left join #wf_count c on (a.dhb_style=c.wf_style and a.dhb_color=c.wf_color) 
left join #whid_count d on (a.dhb_style=d.whid_style and a.dhb_color=d.whid_color) 
left join b_style sty on a.dhb_style=sty.id 
left join b_color col on a.dhb_color=col.id 
");
            }
            else
            {
                // Otherwise the merged pairs from #dbfh_count drive the result, and that table
                // already carries the columns of both #fh_count and #dbh_count.
                b.Sql.AppendLine(@"
select sty.styleid,sty.s_name stylename,col.colorid,col.colorname,st_bd,a.*,c.*,d.*
into #all_count from #dbfh_count a 
left join #wf_count c on (a.style_id=c.wf_style and a.color_id=c.wf_color) 
left join #whid_count d on (a.style_id=d.whid_style and a.color_id=d.whid_color) 
left join b_style sty on a.style_id=sty.id 
left join b_color col on a.color_id=col.id
");

            }

            // xuhao numbers the rows by style code and then color code.
            b.Sql.AppendLine(@" select ROW_NUMBER()over(order by styleid,colorid)xuhao,* from #all_count");
           
            // Only these two named parameters are bound, so @filter_begdate and @filter_enddate
            // are the only placeholders the batch may use.
            return b.Query(new
            {
                filter_begdate = p.Get("filter_begdate").Value, //开始日期；
                filter_enddate = p.Get("filter_enddate").Value, //结束日期；
            });
        }

        /// <summary>
        /// Returns the distinct sizes found in stock for the report's pairs, in b_size showorder.
        /// It rebuilds #temp and #yf_temp the same way QueryReport does, so that the pair set
        /// matches.
        /// </summary>
        public DbArray GetSize(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity b = new SqlBuilderEntity(db);
            b.AddPowerGetdpt(p);
            b.AddPowerSetdpt(p);
            b.AddPowerStyle(p);
            // Same order-line filter as QueryReport, including the checkstates mapping.
            b.Sql.AppendLine(@"
--订货单
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS
(
SELECT   b.nums,c.style_id,c.color_id,c.size_id
FROM dbo.u_indent AS a
INNER JOIN u_indentsub AS b ON a.id = b.code
INNER JOIN dbo.b_clothing AS c ON b.clothing_id = c.id
INNER JOIN #sty sty on c.style_id=sty.id
INNER JOIN #getdpt ( nolock ) gdpt ON gdpt.id = a.depot_id
INNER JOIN #setdpt ( nolock ) sdpt ON sdpt.id = a.setdepot_id
");
            if (p.Get("checkstates").Value == "all")//审核状态
            {
                b.Sql.AppendLine(@" where a.sure>0 and a.d_type in (0,1)");
            }
            else if (p.Get("checkstates").Value == "dh")
            {
                b.Sql.AppendLine(@" where a.sure>0 and a.d_type=0");
            }
            else 
            {
                b.Sql.AppendLine(@" where a.sure>0 and a.d_type=1");
            }

            b.Sql.AppendLine(@" and  a.sure_date between @filter_begdate and @filter_enddate
)SELECT b.id AS size_id,b.sizeid,sum(a.nums)nums,style_id,color_id
 into  #temp  from sub a
INNER JOIN dbo.b_size b (NOLOCK) ON b.id=a.size_id
GROUP BY b.id,b.sizeid,b.showorder,style_id,color_id
ORDER BY b.showorder;
");
            b.Sql.AppendLine(@" 
 IF OBJECT_ID('tempdb..#yf_temp')<>0 DROP TABLE #yf_temp;
with sub as(
SELECT   b.nums,c.style_id,c.color_id,c.size_id ,a.code
FROM dbo.u_sell AS a
INNER JOIN u_sellsub AS b ON a.id = b.code
INNER JOIN dbo.b_clothing AS c ON b.clothing_id = c.id
INNER JOIN b_color col on c.color_id=col.id
INNER JOIN #sty sty on c.style_id=sty.id
INNER JOIN #getdpt ( nolock ) gdpt ON gdpt.id = a.depot_id
INNER JOIN #setdpt ( nolock ) sdpt ON sdpt.id = a.setdepot_id
");

            // "Only" again limits shipments to ordered style-color pairs.
            if (p.Get("states").Value == "Only")
            {
                b.Sql.AppendLine(@" where a.sure>0 and  a.sure_date between @filter_begdate and @filter_enddate and  exists(select top 1 1 from #temp t1 where t1.style_id=c.style_id and t1.color_id=c.color_id))");
            }
            else
            {
                b.Sql.AppendLine(@" where a.sure>0 and  a.sure_date between @filter_begdate and @filter_enddate)");
            }

            // #yftemp_sum is built here, but the final SELECT of this batch reads only
            // #Temp_STOCK.
            b.Sql.AppendLine(@"
SELECT b.id AS size_id,b.sizeid,sum(a.nums)nums,a.color_id,style_id
 into  #yf_temp  from sub a
INNER JOIN dbo.b_size b (NOLOCK) ON b.id=a.size_id
GROUP BY b.id,b.sizeid,b.showorder,a.color_id,style_id
ORDER BY b.showorder;
IF OBJECT_ID('tempdb..#yftemp_sum')<>0 DROP TABLE #yftemp_sum;
with dd as (
SELECT  sum(b.nums)znums,c.style_id,c.color_id,b.s_price ,b.x_price,b.j_price
FROM dbo.u_sell AS a
INNER JOIN u_sellsub AS b ON a.id = b.code
INNER JOIN dbo.b_clothing AS c ON b.clothing_id = c.id
INNER JOIN #sty sty on c.style_id=sty.id
INNER JOIN #getdpt ( nolock ) gdpt ON gdpt.id = a.depot_id
INNER JOIN #setdpt ( nolock ) sdpt ON sdpt.id = a.setdepot_id
 where a.sure>0 
 and  a.sure_date between @filter_begdate and @filter_enddate
group by c.style_id,c.color_id,b.s_price ,b.x_price,b.j_price
)select 
 b.style_id ,b.color_id , sum(znums)znums,sum(b.s_price*b.znums) s_price,sum(b.x_price*b.znums)x_price,sum(b.j_price*b.znums)j_price
into #yftemp_sum from dd b
group by b.style_id,b.color_id  ");

            if (p.Get("states").Value == "Only")
            {
                // Stock is limited to ordered pairs from #temp. There is no p_num filter, so stock
                // rows with zero quantity still put their size in the list.
                b.Sql.AppendLine(@"
--库存
if object_id('tempdb..#Temp_STOCK')<>0 drop table #Temp_STOCK;
WITH sub AS
(
    SELECT b.size_id,b.id,b.style_id,b.color_id,a.p_num
    FROM   dbo.b_stock a (NOLOCK) 
	left join b_depot c (NOLOCK)  on a.depot_id=c.id
    INNER JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id = b.id
    INNER JOIN #temp ( nolock ) sty ON (sty.style_id = b.style_id and b.color_id=sty.color_id)
	where c.d_type in (0,1)
)
SELECT b.id AS size_id,b.sizeid,sum(a.p_num)nums,style_id,color_id,a.id
INTO #Temp_STOCK FROM  sub a 
INNER JOIN dbo.b_size b (NOLOCK) ON b.id=a.size_id
GROUP BY b.id,b.sizeid,b.showorder,style_id,color_id,a.id
ORDER BY b.showorder;

");
            }
            else
            {
                // Pairs with orders or shipments are merged, taking whichever side is not NULL or
                // 0, and stock is read for all of them.
                b.Sql.AppendLine(@"
if OBJECT_ID('tempdb..#dbfh_count')<>0 DROP TABLE #dbfh_count;
 select case isnull(a.style_id,0) when 0 then b.style_id  else a.style_id end style_id,
case isnull(a.color_id,0) when 0 then b.color_id  else a.color_id end color_id into #dbfh_count from #temp a full outer join #yf_temp b on a.style_id=b.style_id and a.color_id=b.color_id

--库存
if object_id('tempdb..#Temp_STOCK')<>0 drop table #Temp_STOCK;
WITH sub AS
(
    SELECT b.size_id,b.id,b.style_id,b.color_id,a.p_num
    FROM dbo.b_stock a (NOLOCK) 
	left join b_depot c (NOLOCK)  on a.depot_id=c.id
    INNER JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id = b.id
    INNER JOIN #dbfh_count ( nolock ) sty ON (sty.style_id = b.style_id and sty.color_id=b.color_id)
	where c.d_type in (0,1)
)
SELECT b.id AS size_id,b.sizeid,sum(cast(a.p_num as bigint))nums,style_id,color_id,a.id
INTO #Temp_STOCK FROM  sub a 
INNER JOIN dbo.b_size b (NOLOCK) ON b.id=a.size_id
GROUP BY b.id,b.sizeid,b.showorder,style_id,color_id,a.id
ORDER BY b.showorder;
");
            }




            // Grouping by id, sizeid and showorder gives one row per size, sorted for column
            // order.
            b.Sql.AppendLine(@"SELECT b.id AS size_id,b.sizeid
FROM #Temp_STOCK a
INNER JOIN dbo.b_size b (NOLOCK) ON b.id=a.size_id
GROUP BY b.id,b.sizeid,b.showorder
ORDER BY b.showorder;");
            return b.Query(new
            {
                filter_begdate = p.Get("filter_begdate").Value, //开始日期；
                filter_enddate = p.Get("filter_enddate").Value, //结束日期；
            });
        }


        /// <summary>
        /// Returns sizeids whose total unshipped quantity, summed across all styles and colors, is
        /// not zero. That total can be negative: red ordered 10 and shipped 10, plus blue ordered 3
        /// and shipped 5, gives -2, so the size is still listed.
        /// </summary>
        public DbArray GetWFSize(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity b = new SqlBuilderEntity(db);
            b.AddPowerGetdpt(p);
            b.AddPowerSetdpt(p);
            b.AddPowerStyle(p);
            b.Sql.AppendLine(@"
--订货单
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS
(
SELECT   b.nums,c.style_id,c.color_id,c.size_id
FROM dbo.u_indent AS a
INNER JOIN u_indentsub AS b ON a.id = b.code
INNER JOIN dbo.b_clothing AS c ON b.clothing_id = c.id
INNER JOIN #sty sty on c.style_id=sty.id
INNER JOIN #getdpt ( nolock ) gdpt ON gdpt.id = a.depot_id
INNER JOIN #setdpt ( nolock ) sdpt ON sdpt.id = a.setdepot_id
");
            if (p.Get("checkstates").Value == "all")//审核状态
            {
                b.Sql.AppendLine(@" where a.sure>0 and a.d_type in (0,1)");
            }
            else if (p.Get("checkstates").Value == "dh")
            {
                b.Sql.AppendLine(@" where a.sure>0 and a.d_type=0");
            }
            else 
            {
                b.Sql.AppendLine(@" where a.sure>0 and a.d_type=1");
            }

            // Unlike the #temp in QueryReport, this one also carries showorder, so #wf_temp can
            // sort without joining b_size again.
            b.Sql.AppendLine(@" and  a.sure_date between @filter_begdate and @filter_enddate
)SELECT b.id AS size_id,b.sizeid,sum(a.nums)nums,style_id,color_id,b.showorder
 into  #temp  from sub a
INNER JOIN dbo.b_size b (NOLOCK) ON b.id=a.size_id
GROUP BY b.id,b.sizeid,b.showorder,style_id,color_id
ORDER BY b.showorder;
");
            b.Sql.AppendLine(@" 
 IF OBJECT_ID('tempdb..#yf_temp')<>0 DROP TABLE #yf_temp;
with sub as(
SELECT   b.nums,c.style_id,c.color_id,c.size_id ,a.code
FROM dbo.u_sell AS a
INNER JOIN u_sellsub AS b ON a.id = b.code
INNER JOIN dbo.b_clothing AS c ON b.clothing_id = c.id
INNER JOIN b_color col on c.color_id=col.id
INNER JOIN #sty sty on c.style_id=sty.id
INNER JOIN #getdpt ( nolock ) gdpt ON gdpt.id = a.depot_id
INNER JOIN #setdpt ( nolock ) sdpt ON sdpt.id = a.setdepot_id
");

            if (p.Get("states").Value == "Only")
            {
                b.Sql.AppendLine(@" where a.sure>0 and  a.sure_date between @filter_begdate and @filter_enddate and  exists(select top 1 1 from #temp t1 where t1.style_id=c.style_id and t1.color_id=c.color_id))");
            }
            else
            {
                b.Sql.AppendLine(@" where a.sure>0 and  a.sure_date between @filter_begdate and @filter_enddate)");
            }

            // #wf_temp groups by sizeid only, and a net zero becomes NULL, which the final filter
            // removes.
            b.Sql.AppendLine(@"
SELECT b.id AS size_id,b.sizeid,sum(a.nums)nums,a.color_id,style_id
 into  #yf_temp  from sub a
INNER JOIN dbo.b_size b (NOLOCK) ON b.id=a.size_id
GROUP BY b.id,b.sizeid,b.showorder,a.color_id,style_id
ORDER BY b.showorder;

IF OBJECT_ID('tempdb..#wf_temp')<>0 DROP TABLE #wf_temp;
select a.sizeid,(case sum(a.nums-isnull(b.nums,0)) when 0 then null else sum(a.nums-isnull(b.nums,0))  end)  nums,a.showorder
into #wf_temp  from #temp a left join #yf_temp b
on (a.style_id= b.style_id and a.color_id=b.color_id and a.size_id=b.size_id)
group by a.showorder,a.sizeid
ORDER BY a.showorder;

select sizeid from #wf_temp where nums is not null 
");
            // Runs with the same two date parameters as the other methods.
            return b.Query(new
            {
                filter_begdate = p.Get("filter_begdate").Value, //开始日期；
                filter_enddate = p.Get("filter_enddate").Value, //结束日期；
            });
        }

        /// <summary>
        /// Returns the distinct sizes on confirmed orders that pass the checkstates filter in the
        /// date range, ordered by showorder.
        /// </summary>
        public DbArray GetDBHSize(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity b = new SqlBuilderEntity(db);
            b.AddPowerGetdpt(p);
            b.AddPowerSetdpt(p);
            b.AddPowerStyle(p);
            // Append adds no trailing newline, but the WHERE text that follows starts with a
            // space, so the SQL stays separated.
            b.Sql.Append(@"
 if object_id('tempdb..#Temp_DHD')<>0 drop table #Temp_DHD;
WITH sub AS
(
    SELECT b.size_id
    FROM dbo.u_indent a (NOLOCK) 
	left join u_indentsub sub (NOLOCK) on a.id=sub.code
    INNER JOIN dbo.b_clothing b (NOLOCK) ON sub.clothing_id = b.id
	INNER JOIN #getdpt ( nolock ) gdpt ON gdpt.id = a.depot_id
    INNER JOIN #setdpt ( nolock ) sdpt ON sdpt.id = a.setdepot_id
    INNER JOIN #sty ( nolock ) sty ON sty.id = b.style_id
");
            // The same checkstates mapping as QueryReport: "all" means types 0 and 1, "dh" means
            // 0, and anything else means 1.
            if (p.Get("checkstates").Value == "all")//审核状态
            {
                b.Sql.AppendLine(@" where a.sure>0 and a.d_type in (0,1)");
            }
            else if (p.Get("checkstates").Value == "dh")
            {
                b.Sql.AppendLine(@" where a.sure>0 and a.d_type=0");
            }
            else 
            {
                b.Sql.AppendLine(@" where a.sure>0 and a.d_type=1");
            }

            // Closes the sub CTE and lists each size once, sorted by b_size showorder.
            b.Sql.AppendLine(@" and a.sure_date between @filter_begdate and @filter_enddate)
SELECT * INTO #Temp_DHD FROM sub a

SELECT b.id AS size_id,b.sizeid
FROM #Temp_DHD a
INNER JOIN dbo.b_size b (NOLOCK) ON b.id=a.size_id
GROUP BY b.id,b.sizeid,b.showorder
ORDER BY b.showorder;
");
            return b.Query(new
            {
                filter_begdate = p.Get("filter_begdate").Value, //开始日期；
                filter_enddate = p.Get("filter_enddate").Value, //结束日期；
            });
        }
        /// <summary>
        /// Returns sizes on confirmed orders of type 1 only, whatever checkstates holds, in
        /// showorder.
        /// </summary>
        public DbArray GetBHSize(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity b = new SqlBuilderEntity(db);
            b.AddPowerGetdpt(p);
            b.AddPowerSetdpt(p);
            b.AddPowerStyle(p);
            // Requiring a match on b_clothing drops order lines without clothing.
            b.Sql.Append(@"
if object_id('tempdb..#Temp_BHD')<>0 drop table #Temp_BHD;
WITH sub AS
(
    SELECT b.size_id,b.id
    FROM dbo.u_indent a (NOLOCK) 
	left join u_indentsub sub (NOLOCK) on a.id=sub.code
    INNER JOIN dbo.b_clothing b (NOLOCK) ON sub.clothing_id = b.id
	INNER JOIN #getdpt ( nolock ) gdpt ON gdpt.id = a.depot_id
    INNER JOIN #setdpt ( nolock ) sdpt ON sdpt.id = a.setdepot_id
    INNER JOIN #sty ( nolock ) sty ON sty.id = b.style_id
	where a.sure>0 and a.d_type=1 and a.sure_date between @filter_begdate and @filter_enddate
)
SELECT * INTO #Temp_BHD FROM sub a

SELECT b.id AS size_id,b.sizeid
FROM #Temp_BHD a
INNER JOIN dbo.b_size b (NOLOCK) ON b.id=a.size_id
GROUP BY b.id,b.sizeid,b.showorder
ORDER BY b.showorder;
");
            return b.Query(new
            {
                filter_begdate = p.Get("filter_begdate").Value, //开始日期；
                filter_enddate = p.Get("filter_enddate").Value, //结束日期；
            });
        }
        /// <summary>
        /// Returns sizes on confirmed shipments in the date range, in showorder. Unlike #yf_temp,
        /// it ignores the "Only" option.
        /// </summary>
        public DbArray GetFHSize(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity b = new SqlBuilderEntity(db);
            b.AddPowerGetdpt(p);
            b.AddPowerSetdpt(p);
            b.AddPowerStyle(p);
            // Sell lines must match b_clothing and the #sty, #getdpt and #setdpt scope tables to
            // count.
            b.Sql.Append(@"
if object_id('tempdb..#Temp_FHD')<>0 drop table #Temp_FHD;
WITH sub AS
(
    SELECT b.size_id,b.id
    FROM dbo.u_sell a (NOLOCK) 
	left join u_sellsub sub (NOLOCK) on a.id=sub.code
    INNER JOIN dbo.b_clothing b (NOLOCK) ON sub.clothing_id = b.id
	INNER JOIN #getdpt ( nolock ) gdpt ON gdpt.id = a.depot_id
    INNER JOIN #setdpt ( nolock ) sdpt ON sdpt.id = a.setdepot_id
    INNER JOIN #sty ( nolock ) sty ON sty.id = b.style_id
	where a.sure>0 and a.sure_date between @filter_begdate and @filter_enddate
)
SELECT * INTO #Temp_FHD FROM sub a

SELECT b.id AS size_id,b.sizeid
FROM #Temp_FHD a
INNER JOIN dbo.b_size b (NOLOCK) ON b.id=a.size_id
GROUP BY b.id,b.sizeid,b.showorder
ORDER BY b.showorder;

");
            return b.Query(new
            {
                filter_begdate = p.Get("filter_begdate").Value, //开始日期；
                filter_enddate = p.Get("filter_enddate").Value, //结束日期；
            });
        }
    }
}
