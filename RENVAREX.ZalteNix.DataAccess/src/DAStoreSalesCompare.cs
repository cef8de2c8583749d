/*
 * Builds a per-style report that compares two twelve-month periods of retail sales and stock,
 * limited to the depots and styles that the permission steps allow. GetTable adds those steps and
 * appends one T-SQL script that fills a chain of temp tables. It then may append a search filter
 * and ordering to the script's final SELECT, binds the two start dates and the search text, and
 * runs the query. Each period starts at one of the two date parameters. For each period the script
 * works out sales, margin over cost, shop and warehouse stock and several rates, and then the
 * differences between the two periods.
 */
using Cloud.Public.Entity;
using Cloud.Public;
using System.Data.SqlClient;

namespace RENVAREX.ZalteNix.DataAccess
{
    /// <summary>
    /// 门店销售对比表
    /// </summary>
    public class DAStoreSalesCompare : BaseBusiness
    {
        /// <summary>
        ///查询表格数据
        /// </summary>
        /// <param name="db">数据库</param>
        /// <param name="p">参数</param>
        /// <returns>数据表格</returns>
        public DbArray GetTable(DbBase db, CloudParamEntity p)
        {
            // The script below joins #dpt and #sty but never creates them (their creation is
            // commented out), so the depot and style permission steps must be added before it.
            SqlBuilderEntity entity = new SqlBuilderEntity(db);
            // The depot list that this step supplies as #dpt is joined by every sales query and
            // every stock query in the script. Any depot outside it, shop or warehouse, adds
            // nothing to any total.
            entity.AddPowerDepot(p);
            // The style list supplied as #sty is joined only once, into #cloth. Every sales and
            // stock query reaches clothing through #cloth, so a style missing from this list
            // cannot appear in any row of the report.
            entity.AddPowerStyle(p);

            // Each period runs from its start date for twelve months less 3 ms. A start at
            // midnight on the first of a month therefore ends at the last datetime value before
            // the same day a year later, and the inclusive BETWEEN stops short of that day.
            // #retail has no date limit and totals all confirmed sales. Stock is split by depot
            // d_type: the listed codes count as warehouse (ck) and the rest as shop (mk). Each of
            // the four stock tables fills one column and zeroes the others, so their union can be
            // summed per style. Zero totals then become NULL, which keeps the cost products built
            // from them NULL instead of 0.
            entity.AppendLine(string.Format(@"
--IF OBJECT_ID('tempdb.dbo.#dpt')<>0 DROP TABLE #dpt;
--SELECT id INTO #dpt FROM CloudPower.dbo.power_dpt1123 WHERE selection=1 AND access = 1;

--IF OBJECT_ID('tempdb.dbo.#sty')<>0 DROP TABLE #sty;
--SELECT id INTO #sty FROM CloudPower.dbo.power_sty1123 WHERE selection=1 AND access = 1;

declare @begin datetime =@filer_date_first
declare @end datetime =@filer_date_end_last
declare @filer_date datetime =@begin

declare @filer_datebegin datetime =DATEADD(ms,-3,DATEADD(mm,12,@begin))

declare @filer_date_end datetime=@end
declare @filer_dateend datetime =DATEADD(ms,-3,DATEADD(mm,12,@end))




IF OBJECT_ID('tempdb..#cloth') <> 0 DROP TABLE #cloth
SELECT a.id,a.style_id
INTO #cloth
FROM dbo.b_clothing AS a
INNER JOIN #sty AS b ON a.style_id = b.id

--1、计算累计销售数据
IF OBJECT_ID('tempdb..#retail') <> 0 DROP TABLE #retail
SELECT t2.style_id,sum(b.nums)nums,SUM(b.nums*b.x_price) AS xpsums,SUM(b.nums*b.s_price) AS spsums,SUM(s_price*b.nums-c.j_cost*b.nums) maolie,sum(b.x_price*b.nums) '吊牌金额'
INTO #retail
FROM dbo.u_retail AS a (NOLOCK)
INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id = b.code
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #cloth AS t2 ON b.clothing_id = t2.id
INNER JOIN b_style c ON t2.style_id=c.id
where a.sure>0 
GROUP BY t2.style_id 

--今年销售数量
IF OBJECT_ID('tempdb..#retail18') <> 0 DROP TABLE #retail18
SELECT t2.style_id,sum(b.nums)nums,SUM(b.nums*b.x_price) AS xpsums,SUM(b.nums*b.s_price) AS spsums,SUM(s_price*b.nums-c.j_cost*b.nums) maolie,sum(b.x_price*b.nums) '吊牌金额'
INTO #retail18
FROM dbo.u_retail AS a (NOLOCK)
INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id = b.code
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #cloth AS t2 ON b.clothing_id = t2.id
INNER JOIN b_style c ON t2.style_id=c.id
where a.sure_date between @begin and @filer_datebegin and  a.sure>0
GROUP BY t2.style_id 

--今年销售数量
IF OBJECT_ID('tempdb..#retail19') <> 0 DROP TABLE #retail19
SELECT  t2.style_id,sum(b.nums)nums,SUM(b.nums*b.x_price) AS xpsums,SUM(b.nums*b.s_price) AS spsums,SUM(s_price*b.nums-c.j_cost*b.nums) maolie,sum(b.x_price*b.nums) '吊牌金额'
INTO #retail19
FROM dbo.u_retail AS a (NOLOCK)
INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id = b.code
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #cloth AS t2 ON b.clothing_id = t2.id
INNER JOIN b_style c ON t2.style_id=c.id
where a.sure_date between @end and @filer_dateend  and  a.sure>0
GROUP BY t2.style_id 

--2、计算今年库存数据(所有店铺数据)
IF OBJECT_ID('tempdb..#stock_18all') <> 0 DROP TABLE #stock_18all
SELECT a.depot_id,t2.style_id,a.k_num
INTO #stock_18all
FROM dbo.view_b_stock AS a
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #cloth AS t2 ON a.clothing_id = t2.id
where a.cr_date between @begin and @filer_datebegin


IF OBJECT_ID('tempdb..#stock_19all') <> 0 DROP TABLE #stock_19all
SELECT a.depot_id,t2.style_id,a.k_num
INTO #stock_19all
FROM dbo.view_b_stock AS a
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #cloth AS t2 ON a.clothing_id = t2.id
where a.cr_date between @end and @filer_dateend 

--3、计算出门店库存数据
IF OBJECT_ID('tempdb..#stock_18dpt') <> 0 DROP TABLE #stock_18dpt
SELECT a.depot_id, a.style_id,SUM(a.k_num) AS mk18_num ,CAST(0 as int) ck18_num,CAST(0 as int) mk19_num,CAST(0 as int) ck19_num
INTO #stock_18dpt
FROM #stock_18all AS a
INNER JOIN dbo.b_depot AS b ON a.depot_id = b.id
WHERE b.d_type not IN ('0','1','10','80','81','90','91')
GROUP BY a.depot_id,a.style_id;

IF OBJECT_ID('tempdb..#stock_19dpt') <> 0 DROP TABLE #stock_19dpt
SELECT a.depot_id, a.style_id,CAST(0 as int) AS mk18_num ,CAST(0 as int) ck18_num,SUM(a.k_num) mk19_num,CAST(0 as int) ck19_num
INTO #stock_19dpt
FROM #stock_19all AS a
INNER JOIN dbo.b_depot AS b ON a.depot_id = b.id
WHERE b.d_type not IN ('0','1','10','80','81','90','91')
GROUP BY a.depot_id,a.style_id;

--4、计算总仓店库存数据
IF OBJECT_ID('tempdb..#stock_18cmp') <> 0 DROP TABLE #stock_18cmp
SELECT a.depot_id,a.style_id,CAST(0 as int) mk18_num,sum(isnull(a.k_num,0)) AS ck18_num ,CAST(0 as int) mk19_num,CAST(0 as int) ck19_num
INTO #stock_18cmp
FROM #stock_18all AS a
INNER JOIN dbo.b_depot AS b ON a.depot_id = b.id
WHERE b.d_type IN ('0','1','10','80','81','90','91')
GROUP BY a.depot_id,a.style_id;


IF OBJECT_ID('tempdb..#stock_19cmp') <> 0 DROP TABLE #stock_19cmp
SELECT a.depot_id,a.style_id,CAST(0 as int) mk18_num,CAST(0 as int)  AS ck18_num ,CAST(0 as int) mk19_num,sum(isnull(a.k_num,0)) ck19_num
INTO #stock_19cmp
FROM #stock_19all AS a
INNER JOIN dbo.b_depot AS b ON a.depot_id = b.id
WHERE b.d_type IN ('0','1','10','80','81','90','91')
GROUP BY a.depot_id,a.style_id;
--整合去年，今年的门店数和仓库数
if object_id('tempdb..#stock_typecount')<>0 drop table #stock_typecount
select style_id,sum(mk18_num)mk18_num,sum(ck18_num)ck18_num,sum(mk19_num)mk19_num,sum(ck19_num)ck19_num into #stock_typecount from 
(
select * from #stock_18dpt 
union 
select * from #stock_18cmp
union 
select * from #stock_19dpt
union 
select * from #stock_19cmp
)as a group by style_id


if object_id ('tempdb..#stock_type')<>0 drop table #stock_type
select style_id,
case mk18_num when 0 then null else  mk18_num end mk18_num,
case ck18_num when 0 then null else  ck18_num end ck18_num,
case mk19_num when 0 then null else  mk19_num end mk19_num,
case ck19_num when 0 then null else  ck19_num end ck19_num
into #stock_type from #stock_typecount 
--去年 今年门店和仓库数 及其他
if object_id ('tempdb..#stock_sum')<>0 drop table #stock_sum
select a.style_id,sum(a.ck18_num)ck18_num,sum(a.ck19_num)ck19_num,sum(a.mk18_num)mk18_num,
sum(a.mk19_num)mk19_num,sum(b.j_cost)j_cost,sum(b.x_price)x_price,sum(a.ck18_num*b.j_cost)ck18price,
sum(a.ck19_num*b.j_cost)ck19price,sum(a.mk18_num*b.j_cost)mk18price,sum(a.mk19_num*b.j_cost)mk19price,
sum(isnull(ck18_num,0)+isnull(mk18_num,0)) sumnums18,sum(isnull(ck19_num,0)+isnull(mk19_num,0)) sumnums19,sum(case b.j_cost when 0 then 0 else b.x_price/b.j_cost end) '定价倍率',
isnull(sum(a.ck18_num*b.j_cost),0)+isnull(sum(a.mk18_num*b.j_cost),0) cmkznums18,isnull(sum(a.ck19_num*b.j_cost),0)+isnull(sum(a.mk19_num*b.j_cost),0) cmkznums19
into #stock_sum from #stock_type a  
left join b_style b on a.style_id=b.id
group by a.style_id

--整合今年数据
if object_id ('tempdb..#retail_stock')<>0 drop table #retail_stock
select a.style_id,a.nums,a.xpsums,a.spsums,a.maolie,a.吊牌金额 ,b.mk18_num mk_num,b.ck18_num ck_num,b.ck18price ckprice,b.mk18price mkprice,
str((case a.吊牌金额 when 0 then null else  CONVERT(decimal(15,2),a.maolie)/CONVERT(decimal(15,2),a.吊牌金额)end)*100,10,2)+'%' '毛利率',str((case b.sumnums18+a.nums when 0 then 0 else CONVERT(decimal(15,2),a.nums) /CONVERT(decimal(15,2),b.sumnums18+a.nums)end)*100,10,2)+'%' '消化率'
,str(case b.sumnums18 when 0 then null  else CONVERT(decimal(15,2), c.nums)/CONVERT(decimal(15,2),b.sumnums18)end*100,10,2)+'%' '动销率', case a.吊牌金额 when 0 then 0 else a.spsums/a.吊牌金额 end '平均折扣',b.定价倍率
into #retail_stock from #retail18 a  
left join #stock_sum b on (  a.style_id=b.style_id)
left join #retail c on (  c.style_id=a.style_id)

--整合今年数据
if object_id ('tempdb..#retail_19stock')<>0 drop table #retail_19stock
select a.style_id,a.nums,a.xpsums,a.spsums,a.maolie,a.吊牌金额 ,b.mk19_num mk_num,b.ck19_num ck_num,b.ck19price ckprice,b.mk19price mkprice,
str((case a.吊牌金额  when 0 then null else  CONVERT(decimal(15,2),a.maolie)/CONVERT(decimal(15,2),a.吊牌金额)end)*100,10,2)+'%' '毛利率',str((case b.sumnums19+a.nums when 0 then 0 else CONVERT(decimal(15,2),a.nums) /CONVERT(decimal(15,2),b.sumnums19+a.nums)end)*100,10,2)+'%' '消化率'
,str(case b.sumnums19  when 0 then null  else CONVERT(decimal(15,2), c.nums)/CONVERT(decimal(15,2),b.sumnums19)end*100,10,2)+'%' '动销率',case a.吊牌金额 when 0 then 0 else a.spsums/a.吊牌金额 end '平均折扣',b.定价倍率
into #retail_19stock from #retail19 a  
left join #stock_sum b on ( a.style_id=b.style_id)
left join #retail c on ( c.style_id=a.style_id)

--今年跟去年差异
if object_id ('tempdb..#retail_compare')<>0 drop table #retail_compare
select a.style_id, isnull(a.spsums,0)-isnull(b.spsums,0) '销售金额增长',isnull(a.maolie,0)-isnull(b.maolie,0) '毛利额',isnull(c.cmkznums19,0)-isnull(c.cmkznums18,0) '库存成本增长',
str((case b.spsums  when 0 then 0 else  (CONVERT(decimal(15,2),a.spsums)/CONVERT(decimal(15,2),b.spsums) -1)end)*100,10,2)+'%' '销售金额增长比例',
str((case b.maolie  when 0 then 0 else  CONVERT(decimal(15,2),a.maolie)/CONVERT(decimal(15,2),b.maolie)end)*100,10,2)+'%' '毛利额比例',
str((case c.mk18price  when 0 then 0 else  (CONVERT(decimal(15,2),c.mk19price)/CONVERT(decimal(15,2),c.mk18price)-1)end)*100,10,2)+'%' '门店增长',
str((case c.ck18price  when 0 then 0 else  (CONVERT(decimal(15,2),c.ck19price)/CONVERT(decimal(15,2),c.ck18price)-1)end)*100,10,2)+'%' '仓库增长'
,ck18price,c.ck19price,c.mk18price,c.mk19price  
into #retail_compare from #retail19 a
left join #retail18 b on ( a.style_id=b.style_id)
left join #stock_sum c on ( a.style_id=c.style_id)

 --合并
if OBJECT_ID('tempdb..#retail_count')<>0 drop table #retail_count
	select case isnull(a.style_id,0) when 0 then d.style_id else a.style_id end style_id ,
	a.nums,a.spsums,a.maolie, a.mk_num, a.ck_num, a.mkprice, a.ckprice, a.毛利率 mlv, a.消化率 xhv, a.动销率 dxv,a.平均折扣 acount, a.定价倍率 dpv,
	 d.nums dnums, d.spsums dspsums, d.maolie dmaolie, d.mk_num dmk_num, d.ck_num dck_num, d.mkprice  dmkprice, d.ckprice dckprice, d.毛利率 dmlv, d.消化率 dxhv, d.动销率 ddxv, d.平均折扣 dacount, d.定价倍率 ddpv,
	 b.销售金额增长 moneyup, b.毛利额 maoliup, b.库存成本增长 whidup,
	 b.销售金额增长比例 moneybiliup, b.毛利额比例 maoliebiliup, b.门店增长 mk_up, b.仓库增长 ck_up
	into #retail_count from #retail_stock a left join #retail_compare b on ( a.style_id=b.style_id)
	full outer join #retail_19stock d on  ( a.style_id=d.style_id)

	if OBJECT_ID('tempdb..#style_detail')<>0 drop table #style_detail
	select b.id,b.styleid, b.st_type,b.st_dl,b.st_xl,b.s_name,b.st_month into #style_detail from #retail_count a inner join b_style b on a.style_id=b.id  



    if object_id ('tempdb..#retail_stylecount')<>0 drop table #retail_stylecount
	create table #retail_stylecount
	(
	 styleid varchar(50),
	 style_id varchar(50),
	 st_type varchar(30),
	 st_dl varchar(30),
	 st_xl varchar(30),
	 s_name varchar(70),
	 st_month varchar(30),
	 nums int,
	 spsums decimal (15,2),
	 maolie decimal (15,2),
	 mk_num decimal (15,2),
	 ck_num decimal (15,2),
	 mkprice decimal (15,2),   
	 ckprice decimal (15,2),
	 mlv varchar(30),
	 xhv varchar(30),
	 dxv varchar(30),
	 acount decimal (15,2),
	 dpv decimal (15,2),
	 dnums int,
	 dspsums decimal (15,2),
	 dmaolie decimal (15,2),
	 dmk_num decimal (15,2),
	 dck_num decimal (15,2),
	 dmkprice decimal (15,2),   
	 dckprice decimal (15,2),
	 dmlv varchar (30),
	 dxhv varchar(30),
	 ddxv varchar(30),
	 dcount decimal (15,2),
	 ddpv decimal (15,2),
	 moneyup  decimal (15,2),
	 maoliup  decimal (15,2),
	 whidup decimal (15,2),
	 moneybiliup varchar(30),
	 maolibiliup varchar(30),
	 mk_up varchar(30),
	 ck_up varchar(30),
	)

	insert into  #retail_Stylecount(styleid,style_id,st_type,st_dl,st_xl,s_name,st_month,nums,spsums,maolie,mk_num,ck_num,mkprice,ckprice,mlv,xhv,dxv,acount,dpv,dnums,dspsums,dmaolie,dmk_num,dck_num,dmkprice,dckprice,dmlv,dxhv,ddxv,dcount,ddpv,moneyup,maoliup,whidup,moneybiliup,maolibiliup,mk_up,ck_up)
	select DISTINCT styleid, style_id,b.st_type,b.st_dl,b.st_xl,b.s_name,b.st_month,nums,spsums,maolie,mk_num,ck_num,mkprice,ckprice,mlv,xhv,dxv,acount,dpv,dnums,dspsums,dmaolie,dmk_num,dck_num,dmkprice,dckprice,dmlv,dxhv,ddxv,dacount,ddpv,moneyup,maoliup,whidup,moneybiliup,maoliebiliup,mk_up,ck_up
    from #retail_count a inner join #style_detail b  on a.style_id=b.id 
	 
	select  ROW_NUMBER()over(order by styleid)xuhao,* from #retail_stylecount a where 1=1

"));

            // This text is appended straight after "where 1=1" in the final SELECT, and its
            // columns refer to the alias a of #retail_stylecount. ORDER BY is only added when the
            // search parameter is present. Without it, row order is not fixed, even though xuhao
            // is numbered by styleid.
            if (p.CheckParameter("filter_search_text"))
            {
                // An empty search string adds no filter, only the ordering.
                if (p.Get("filter_search_text").Value != "")
                {
                    // Matches the bound search text as a substring of any of six style fields, so
                    // one match in any field keeps the row. A code fragment or a month label both
                    // work. A % or _ in the typed text acts as a LIKE wildcard. The ORDER BY has
                    // to follow the closing parenthesis, because it ends the whole final
                    // statement.
                    entity.AppendLine(@"
AND (a.st_type  like '%'+@filter_search_text+'%'   
OR a.st_dl like '%'+@filter_search_text+'%' 
OR a.st_xl like '%'+@filter_search_text+'%' 
OR a.s_name like '%'+@filter_search_text+'%' 
OR a.st_month like '%'+@filter_search_text+'%' 
OR a.styleid like '%'+@filter_search_text+'%'
)
order by styleid
");

                }
                else
                {
                    // Sorts by the style code column of #retail_stylecount, the same key that
                    // ROW_NUMBER uses. Sorting by it makes xuhao count upward down the returned
                    // rows, apart from ties, whether or not search text was given.
                    entity.AppendLine(" order by styleid");
                }
            }
            // The member names of this object become the SQL parameter names. Changing one breaks
            // every @name in the script that uses it.
            var col = new
            {
                filer_date_first = p.Get("filer_date").Value,
                filer_date_end_last = p.Get("filer_date_end").Value,
                filter_search_text = p.Get("filter_search_text").Value
            };
            // Only the last SELECT yields rows. Plain columns hold the first period, d-prefixed
            // columns hold the second, and the up columns compare the two; these are filled only
            // for styles sold in both periods. Rates are text built with STR(...,10,2) plus '%'.
            // For example, selling 30 with 70 in stock gives 消化率 30/(70+30) = 30.00%. 动销率 divides
            // all-time confirmed sales by that period's stock. acount is sold value over tag
            // value, so 150 against a 200 tag gives 0.75. moneybiliup is current over previous
            // minus one, so 120 against 100 gives 20.00%, while maolibiliup is the plain ratio.
            return entity.Query(col);
        }
    }
}
