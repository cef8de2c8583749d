/*
 * Builds one long T-SQL batch that totals retail sales, stock and inflow quantities and amounts
 * for a date range, per depot and clothing item, and then rolls those totals into a result table.
 * Each method reads the two filter dates, appends its SQL blocks to builder.Sql in a fixed order,
 * and calls Execute once with the dates as @filter_begdate and @filter_enddate. Inside the batch,
 * each block writes only its own group of columns into the wide #table, keyed by clothing_id and
 * depot_id. #table_all then collapses those rows to one per key, and a last grouping SELECT writes
 * into @@temptable. GetWeeklyReport groups by area, depot and style attributes, GetWeeklyReport1
 * by depot alone, and both return builder.TableName.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using System.Data.SqlClient;

namespace RENVAREX.NewCustomReport.DataAccess
{
    /// <summary>
    /// The class has no fields, so calls share nothing on the C# side and each call builds its own
    /// SqlBuilderEntity. The two methods use the same temp table names (#table, #table_all,
    /// #table_jh, #qc_kc, #tempbq, #qc_kc1, #tempbq1). Two runs on one connection therefore depend
    /// on the IF OBJECT_ID ... DROP lines at the head of each block to remove tables a previous run
    /// left behind.
    /// </summary>
    public class DAWeeklyReport
    {
       
        #region 周销售查询
        /// <summary>
        /// Returns the name of the table that receives one row per combination of depot area, depot
        /// names and style attributes. Each row carries nine measure groups: sales in the range, in
        /// the window before it, in the same range one year earlier, and in the two windows after
        /// that; closing stock at the end of the range and one year earlier; inflow up to the end
        /// date; and inflow inside the range. The db argument is used only to construct the
        /// builder.
        /// </summary>
        public string GetWeeklyReport(DbReport db, CloudParamEntity param)
        {
            // The builder collects SQL text in builder.Sql and runs it in Execute. Every block
            // below is only appended here, so nothing reaches the database until the Execute call
            // near the end of the method.
            SqlBuilderEntity builder = new SqlBuilderEntity(db);

            // Both permission calls receive param before any report text is appended. Every query
            // below narrows its rows by joining or EXISTS-testing #dpt against depot ids and #sty
            // against style ids. Neither table is created anywhere in this method's SQL, so the
            // batch needs both to be present in the session when it runs.
            builder.AddPowerStyle(param);
            builder.AddPowerDepot(param);

            // The dates are kept as the raw strings from param and are passed unchanged to
            // Execute. The SQL therefore works on implicit conversion wherever they meet DATEDIFF,
            // DATEADD and the date column comparisons. The end date is inclusive in the BETWEEN
            // filters and exclusive in the cumulative inflow filters, which use <.
            string begindate = param.Get("filter_begdate").Value;
            // @ts is the inclusive day count taken from these two values. Begin and end six days
            // apart give @ts = 7, and equal dates give @ts = 1. An end date one day before the
            // begin date gives @ts = 0, so the previous window [begin, begin) is empty; a larger
            // gap makes @ts negative and the windows reversed, so they match nothing.
            string enddate = param.Get("filter_enddate").Value;           

            // When a temp table exists, OBJECT_ID returns its nonzero id and the table is dropped.
            // When it doesn't, OBJECT_ID returns NULL, the comparison is not true, and nothing
            // happens. @sdrq is last year's begin date plus @ts days, which is normally the day
            // after last year's copy of the range: with @ts = 7 it is begin minus one year plus
            // seven days. #table_jh keeps six decimal places, and its sums are rounded to two
            // places when moved into #table's NUMERIC(18,2) columns.
            builder.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#table') <> 0 DROP TABLE #table; 
IF OBJECT_ID('tempdb..#table_all') <> 0 DROP TABLE #table_all; 
IF OBJECT_ID('tempdb..#table_jh') <> 0 DROP TABLE #table_jh; 

DECLARE @sdrq DATETIME;
declare @ts INT;
SET @ts = datediff(day,@filter_begdate,@filter_enddate)+1;
SET @sdrq = DATEADD(dd,@ts,DATEADD(YEAR,-1,@filter_begdate));

CREATE TABLE #table
(
    --id VARCHAR(50),
    --code VARCHAR(50),
    bxnums INT,       --本销数量
	bxj_cost NUMERIC(18, 2),	  --本销成本金额
	bxfcalcsums NUMERIC(18, 2),  --本销销售金额
	bxx_price NUMERIC(18, 2),	  --本销吊牌金额

	sxnums INT,	      --上销数量
	sxj_cost NUMERIC(18, 2),	  --上销成本金额
	sxfcalcsums NUMERIC(18, 2),  --上销销售金额
	sxx_price NUMERIC(18, 2),	  --上销吊牌金额

	txnums INT,		  --同销数量
	txj_cost NUMERIC(18, 2),	  --同销成本金额
	txfcalcsums NUMERIC(18, 2),  --同销销售金额
	txx_price NUMERIC(18, 2),	  --同销吊牌金额

	txxnums INT,	  --同下销数量
	txxj_cost NUMERIC(18, 2),	  --同下销成本金额
	txxfcalcsums NUMERIC(18, 2), --同下销销售金额
	txxx_price NUMERIC(18, 2),	  --同下销吊牌金额

	txxxnums INT,	  --同下下销数量
	txxxj_cost NUMERIC(18, 2),	  --同下下销成本金额
	txxxfcalcsums NUMERIC(18, 2),--同下下销销售金额
	txxxx_price NUMERIC(18, 2),  --同下下销吊牌金额

	bknums INT,	      --本库数量
	bkx_price NUMERIC(18, 2),	  --本库吊牌
	bkj_cost NUMERIC(18, 2),     --本库成本

	lnums INT,	      --累数量
	lj_cost NUMERIC(18, 2),	  --累成本金额
	lx_price NUMERIC(18, 2),     --累金额

	bjnums INT,	      --本进数量
	bjj_cost NUMERIC(18, 2),	  --本进成本金额
	bjx_price NUMERIC(18, 2),    --本进金额

	tknums INT,	      --同库数量
	tkx_price NUMERIC(18, 2),	  --同库吊牌
	tkj_cost NUMERIC(18, 2),     --同库成本

	style_id VARCHAR(50),
    clothing_id VARCHAR(50),
    depot_id VARCHAR(50)
);
--进货
CREATE TABLE #table_jh
(
    jh_nums NUMERIC ,
    jh_price NUMERIC(18, 6) ,
    jh_cost NUMERIC(18, 6) ,

    bjh_nums NUMERIC ,
    bjh_price NUMERIC(18, 6) ,
    bjh_cost NUMERIC(18, 6) ,

    style_id VARCHAR(50),
    clothing_id VARCHAR(50),
    depot_id VARCHAR(50)
);
");

            // Each of the five sales inserts fills only its own four columns and leaves the rest
            // NULL, so one store and item can have up to five rows in #table; they are merged only
            // by the later GROUP BY, and SUM there skips the NULLs. The previous and following
            // windows end before the next one begins (>= and <), so no sale is counted twice.
            builder.Sql.AppendLine(@"
--本期销
INSERT INTO #table(bxnums,bxj_cost,bxfcalcsums,bxx_price,clothing_id,depot_id)
SELECT SUM(ssub.nums) AS bxnums,SUM(ssub.nums * ssub.j_cost) AS bxj_cost,
SUM(ssub.nums * ssub.s_price) AS bxfcalcsums,SUM(ssub.nums * ssub.x_price) AS bxx_price,
	   clt.id,
	   s.depot_id
FROM dbo.u_retail AS s (NOLOCK),
     dbo.u_retailsub AS ssub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt dpt ,
     #sty sty
WHERE s.id = ssub.code
      AND ssub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND s.depot_id = dpt.id
      AND s.sure > 0
      AND s.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY clt.id,s.depot_id;
--上期销
INSERT INTO #table(sxnums,sxj_cost,sxfcalcsums,sxx_price,clothing_id,depot_id)
SELECT SUM(ssub.nums) AS sxnums,SUM(ssub.nums * ssub.j_cost) AS sxj_cost,
SUM(ssub.nums * ssub.s_price) AS sxfcalcsums,SUM(ssub.nums * ssub.x_price) AS sxx_price,
	   clt.id,
	   s.depot_id
FROM dbo.u_retail AS s (NOLOCK),
     dbo.u_retailsub AS ssub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt dpt ,
     #sty sty
WHERE s.id = ssub.code
      AND ssub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND s.depot_id = dpt.id
      AND s.sure > 0
      AND s.sure_date >= DATEADD(dd,-@ts,@filter_begdate) AND s.sure_date < @filter_begdate
GROUP BY clt.id,s.depot_id;
--同期销
INSERT INTO #table(txnums,txj_cost,txfcalcsums,txx_price,clothing_id,depot_id)
SELECT SUM(ssub.nums) AS txnums,SUM(ssub.nums * ssub.j_cost) AS txj_cost,
SUM(ssub.nums * ssub.s_price) AS txfcalcsums,SUM(ssub.nums * ssub.x_price) AS txx_price,
	   clt.id,
	   s.depot_id
FROM dbo.u_retail AS s (NOLOCK),
     dbo.u_retailsub AS ssub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt dpt ,
     #sty sty
WHERE s.id = ssub.code
      AND ssub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND s.depot_id = dpt.id
      AND s.sure > 0
      AND s.sure_date BETWEEN DATEADD(YEAR,-1,@filter_begdate) AND DATEADD(YEAR,-1,@filter_enddate)
GROUP BY clt.id,s.depot_id;
--同下期销
INSERT INTO #table(txxnums,txxj_cost,txxfcalcsums,txxx_price,clothing_id,depot_id)
SELECT SUM(ssub.nums) AS txxnums,SUM(ssub.nums * ssub.j_cost) AS txxj_cost,
SUM(ssub.nums * ssub.s_price) AS txxfcalcsums,SUM(ssub.nums * ssub.x_price) AS txxx_price,
	   clt.id,
	   s.depot_id
FROM dbo.u_retail AS s (NOLOCK),
     dbo.u_retailsub AS ssub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt dpt ,
     #sty sty
WHERE s.id = ssub.code
      AND ssub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND s.depot_id = dpt.id
      AND s.sure > 0
      AND s.sure_date >= @sdrq AND s.sure_date < DATEADD(dd,@ts,@sdrq)
GROUP BY clt.id,s.depot_id;
--同下下期销
INSERT INTO #table(txxxnums,txxxj_cost,txxxfcalcsums,txxxx_price,clothing_id,depot_id)
SELECT SUM(ssub.nums) AS txxxnums,SUM(ssub.nums * ssub.j_cost) AS txxxj_cost,
SUM(ssub.nums * ssub.s_price) AS txxxfcalcsums,SUM(ssub.nums * ssub.x_price) AS txxxx_price,
	   clt.id,
	   s.depot_id
FROM dbo.u_retail AS s (NOLOCK),
     dbo.u_retailsub AS ssub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt dpt ,
     #sty sty
WHERE s.id = ssub.code
      AND ssub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND s.depot_id = dpt.id
      AND s.sure > 0
      AND s.sure_date >= DATEADD(dd,@ts,@sdrq) AND s.sure_date < DATEADD(dd,@ts,DATEADD(dd,@ts,@sdrq))
GROUP BY clt.id,s.depot_id;
");

            // Closing stock for the range goes into the bk columns. #qc_kc sums io_type*nums per
            // depot and item over records with sure_date2 before the begin date, which gives the
            // opening stock. #tempbq sums the same product over records inside the range. Its
            // CAST(NULL ...) columns fix the types that SELECT INTO creates, so the later MERGE
            // can fill opening and in-transit values. #qc_kc is already grouped by depot and item,
            // so each MERGE source row is unique per key. Example: opening 10 and movement -3 give
            // bknums 7. An item with opening 10 and no movement is added by the MERGE and gives 10
            // + 0.
            builder.Sql.AppendLine(@"
if object_id('tempdb..#qc_kc')<>0 drop table #qc_kc;
--计算期初
select a.depot_id,a.clothing_id,sum(a.io_type*a.nums) as nums,sum(a.io_type*a.nums*a.x_price) as qcx_price,sum(a.io_type*a.nums*c.j_cost) as qcj_cost
into #qc_kc
from b_stock_records a 
LEFT JOIN b_clothing b ON a.clothing_id=b.id
LEFT JOIN dbo.b_style c ON b.style_id=c.id
where a.sure_date2 < @filter_begdate
and exists(SELECT 1 FROM #dpt aa where aa.id=a.depot_id)
and exists(SELECT 1 FROM #sty aa where aa.id=b.style_id)
group by a.depot_id,a.clothing_id;

            --准备本期数据
if object_id('tempdb..#tempbq')<>0 drop table #tempbq;
WITH sub AS
(
	SELECT a.formtype,a.sure_date,a.depot_id,a.clothing_id,a.io_type,a.nums,a.x_price,c.j_cost
	from b_stock_records a LEFT JOIN dbo.b_clothing b (nolock) ON a.clothing_id=b.id
    LEFT JOIN dbo.b_style c (nolock) ON b.style_id=c.id
	where   a.sure_date between @filter_begdate and @filter_enddate
	and exists(select 1 from #dpt t1 where a.depot_id=t1.id)
	and exists(select 1 from #sty t2 where b.style_id=t2.id)
	)
SELECT a.depot_id,a.clothing_id,
	cast(null as int) AS qc_kc,
    CAST(NULL as DECIMAL(18,2)) AS qcx_price,
    CAST(NULL as DECIMAL(18,2)) AS qcj_cost,
	CAST(NULL as int) AS zt_nums,
    CAST(NULL as DECIMAL(18,2)) AS ztx_price,
    CAST(NULL as DECIMAL(18,2)) AS ztj_cost,
	SUM(a.io_type*a.nums) AS qm_kc2,
	SUM(a.io_type*a.nums*a.x_price) AS qmx_price2,
	SUM(a.io_type*a.nums*a.j_cost) AS qmj_cost2
into #tempbq
from sub a left join dbo.b_depot b (nolock) on  a.depot_id=b.id
left join b_clothing c (nolock) on a.clothing_id=c.id
group by a.depot_id,a.clothing_id;

--期初按店汇总
merge into #tempbq as aa
using
(
	select a.depot_id,a.clothing_id,sum(nums) as nums,sum(qcx_price) as qcx_price,sum(qcj_cost) as qcj_cost
	from  #qc_kc a,b_depot b
	where a.depot_id = b.id
	group by a.depot_id,a.clothing_id
	) as bb on aa.depot_id = bb.depot_id and aa.clothing_id = bb.clothing_id
when matched then
    update set aa.qc_kc = bb.nums,aa.qcx_price = bb.qcx_price,aa.qcj_cost = bb.qcj_cost	
when not matched then  
    insert (depot_id,clothing_id,qc_kc,qcx_price,qcj_cost)
    values(bb.depot_id,bb.clothing_id,bb.nums,bb.qcx_price,bb.qcj_cost);

--按店铺计算在途库存
MERGE INTO #tempbq AS aa
USING
(
	select a.depot_id,a.clothing_id,sum(a.nums) as zt_nums,sum(a.nums*a.x_price) as ztx_price,sum(a.nums*a.j_cost) as ztj_cost
	from dbo.view_stock_transport a 
	LEFT JOIN dbo.b_clothing b (nolock) ON a.clothing_id= b.id
	left join dbo.b_depot c (nolock) on a.depot_id=c.id
	where 
		exists(select 1 from #dpt t1 where a.depot_id=t1.id)
		and exists(select 1 from #sty t2 where b.style_id=t2.id)
		and a.sure_date <=@filter_enddate
		and (a.get_sure=0 or a.getsure_date >@filter_enddate)
	group by a.depot_id,a.clothing_id
) bb ON aa.depot_id=bb.depot_id and aa.clothing_id=bb.clothing_id
WHEN MATCHED THEN
    UPDATE SET aa.zt_nums = bb.zt_nums,aa.ztx_price = bb.ztx_price,aa.ztj_cost = bb.ztj_cost		
WHEN NOT MATCHED THEN  
    INSERT (depot_id,clothing_id,zt_nums,ztx_price,ztj_cost)
    VALUES(bb.depot_id,bb.clothing_id,bb.zt_nums,bb.ztx_price,bb.ztj_cost);  

insert into #table(bknums,bkx_price,bkj_cost,clothing_id,depot_id)
SELECT isnull(qc_kc,0)+isnull(qm_kc2,0) as qm_kc,isnull(qcx_price,0)+isnull(qmx_price2,0) as qmx_price,isnull(qcj_cost,0)+isnull(qmj_cost2,0) as qmj_cost,a.clothing_id,a.depot_id
FROM #tempbq a
");

            // This repeats the closing stock calculation with every bound moved back one year, and
            // writes the result to the tk columns. The opening covers records before begin minus
            // one year. The movement covers last year's copy of the range. In-transit rows are
            // those sent by end minus one year and not received by then. A key that reaches
            // #tempbq1 only through the in-transit MERGE has NULL opening and movement, so the
            // ISNULL sums insert a row of zeros for it.
            builder.Sql.AppendLine(@"
if object_id('tempdb..#qc_kc1')<>0 drop table #qc_kc1;
--计算期初
select a.depot_id,a.clothing_id,sum(a.io_type*a.nums) as nums,sum(a.io_type*a.nums*a.x_price) as qcx_price,sum(a.io_type*a.nums*c.j_cost) as qcj_cost
into #qc_kc1
from b_stock_records a 
LEFT JOIN b_clothing b ON a.clothing_id=b.id
LEFT JOIN dbo.b_style c ON b.style_id=c.id
where a.sure_date2 < DATEADD(YEAR,-1,@filter_begdate)
and exists(SELECT 1 FROM #dpt aa where aa.id=a.depot_id)
and exists(SELECT 1 FROM #sty aa where aa.id=b.style_id)
group by a.depot_id,a.clothing_id;

            --准备本期数据
if object_id('tempdb..#tempbq1')<>0 drop table #tempbq1;
WITH sub AS
(
	SELECT a.formtype,a.sure_date,a.depot_id,a.clothing_id,a.io_type,a.nums,a.x_price,c.j_cost
	from b_stock_records a LEFT JOIN dbo.b_clothing b (nolock) ON a.clothing_id=b.id
    LEFT JOIN dbo.b_style c ON b.style_id=c.id
	where   a.sure_date between DATEADD(YEAR,-1,@filter_begdate) and DATEADD(YEAR,-1,@filter_enddate)
	and exists(select 1 from #dpt t1 where a.depot_id=t1.id)
	and exists(select 1 from #sty t2 where b.style_id=t2.id)
	)
SELECT a.depot_id,a.clothing_id,
	cast(null as int) AS qc_kc,
    CAST(NULL as DECIMAL(18,2)) AS qcx_price,
    CAST(NULL as DECIMAL(18,2)) AS qcj_cost,
	CAST(NULL as int) AS zt_nums,
    CAST(NULL as DECIMAL(18,2)) AS ztx_price,
    CAST(NULL as DECIMAL(18,2)) AS ztj_cost,
	SUM(a.io_type*a.nums) AS qm_kc2,
	SUM(a.io_type*a.nums*a.x_price) AS qmx_price2,
	SUM(a.io_type*a.nums*a.j_cost) AS qmj_cost2
into #tempbq1
from sub a left join dbo.b_depot b (nolock) on  a.depot_id=b.id
left join b_clothing c (nolock) on a.clothing_id=c.id
group by a.depot_id,a.clothing_id;

--期初按店汇总
merge into #tempbq1 as aa
using
(
	select a.depot_id,a.clothing_id,sum(nums) as nums,sum(qcx_price) as qcx_price,sum(qcj_cost) as qcj_cost
	from  #qc_kc1 a,b_depot b
	where a.depot_id = b.id
	group by a.depot_id,a.clothing_id
	) as bb on aa.depot_id = bb.depot_id and aa.clothing_id = bb.clothing_id
when matched then
    update set aa.qc_kc = bb.nums,aa.qcx_price = bb.qcx_price,aa.qcj_cost = bb.qcj_cost	
when not matched then  
    insert (depot_id,clothing_id,qc_kc,qcx_price,qcj_cost)
    values(bb.depot_id,bb.clothing_id,bb.nums,bb.qcx_price,bb.qcj_cost);

--按店铺计算在途库存
MERGE INTO #tempbq1 AS aa
USING
(
	select a.depot_id,a.clothing_id,sum(a.nums) as zt_nums,sum(a.nums*a.x_price) as ztx_price,sum(a.nums*a.j_cost) as ztj_cost
	from dbo.view_stock_transport a 
	LEFT JOIN dbo.b_clothing b (nolock) ON a.clothing_id= b.id
	left join dbo.b_depot c (nolock) on a.depot_id=c.id
	where 
		exists(select 1 from #dpt t1 where a.depot_id=t1.id)
		and exists(select 1 from #sty t2 where b.style_id=t2.id)
		and a.sure_date <=DATEADD(YEAR,-1,@filter_enddate)
		and (a.get_sure=0 or a.getsure_date >DATEADD(YEAR,-1,@filter_enddate))
	group by a.depot_id,a.clothing_id
) bb ON aa.depot_id=bb.depot_id and aa.clothing_id=bb.clothing_id
WHEN MATCHED THEN
    UPDATE SET aa.zt_nums = bb.zt_nums,aa.ztx_price = bb.ztx_price,aa.ztj_cost = bb.ztj_cost		
WHEN NOT MATCHED THEN  
    INSERT (depot_id,clothing_id,zt_nums,ztx_price,ztj_cost)
    VALUES(bb.depot_id,bb.clothing_id,bb.zt_nums,bb.ztx_price,bb.ztj_cost);  

insert into #table(tknums,tkx_price,tkj_cost,clothing_id,depot_id)
SELECT isnull(qc_kc,0)+isnull(qm_kc2,0) as qm_kc,isnull(qcx_price,0)+isnull(qmx_price2,0) as qmx_price,isnull(qcj_cost,0)+isnull(qmj_cost2,0) as qmj_cost,a.clothing_id,a.depot_id
FROM #tempbq1 a
");

            // Inflow from the earliest record up to the end date (strict <) is collected into the
            // jh columns. Incoming documents add and outgoing ones are negated. u_indepot and
            // u_outdepot are filtered on the first d_type list and on sure and sure_date. The
            // others use the second list: the receiving side is keyed by depot_id with get_sure
            // and getsure_date, and the sending side by setdepot_id with sure and sure_date.
            // Example: a u_move of 5 units between two listed depots gives +5 to the receiver and
            // -5 to the sender. The last INSERT maps jh_nums, jh_cost and jh_price to lnums,
            // lj_cost and lx_price.
            builder.Sql.AppendLine(@"
            --入库单
INSERT  INTO #table_jh(jh_nums,jh_price,jh_cost,clothing_id,depot_id)
SELECT  SUM(ssub.nums) jh_nums ,
        SUM(ssub.nums * ssub.s_price) jh_price,
        SUM(ssub.nums * ssub.j_cost) jh_cost,
        clt.id,
	    s.depot_id
FROM    dbo.u_indepot s (NOLOCK),
        dbo.u_indepotsub ssub (NOLOCK),
        dbo.b_clothing clt (NOLOCK),
		dbo.b_depot c (NOLOCK),
        #dpt dpt ,
        #sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.depot_id = dpt.id
		AND s.depot_id=c.id AND c.d_type IN (0,1,10,80,81,90,91)
        AND s.sure > 0
        AND s.sure_date < @filter_enddate
        --AND s.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY clt.id,s.depot_id;
            --商品退厂
insert into #table_jh(jh_nums,jh_price,jh_cost,clothing_id,depot_id)
SELECT  -SUM(ssub.nums) jh_nums ,
        -SUM(ssub.nums * ssub.s_price) jh_price,
        -SUM(ssub.nums * ssub.j_cost) jh_cost,
        clt.id,
	    s.depot_id
FROM    dbo.u_outdepot s (NOLOCK),
        dbo.u_outdepotsub ssub (NOLOCK),
        dbo.b_clothing clt (NOLOCK),
		dbo.b_depot c (NOLOCK),
        #dpt dpt ,
        #sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.depot_id = dpt.id
		AND s.depot_id=c.id AND c.d_type IN (0,1,10,80,81,90,91)
        AND s.sure > 0
        AND s.sure_date < @filter_enddate
GROUP BY clt.id,s.depot_id;

--发货收货
INSERT  INTO #table_jh(jh_nums,jh_price,jh_cost,clothing_id,depot_id)
SELECT SUM(ssub.nums) jh_nums,
        SUM(ssub.nums * ssub.s_price) jh_price,
        SUM(ssub.nums * ssub.j_cost) jh_cost,
        clt.id,
        s.depot_id
FROM    dbo.u_sell s(NOLOCK),
        dbo.u_sellsub ssub(NOLOCK),
        dbo.b_clothing clt(NOLOCK),
		dbo.b_depot c (NOLOCK),
		#dpt dpt ,
		#sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.depot_id = dpt.id
		AND s.depot_id=c.id AND c.d_type IN (2,3,4,5,6,7,8,9,11,82,92,93)
        AND s.get_sure > 0
        AND s.getsure_date < @filter_enddate
GROUP BY clt.id, s.depot_id;
            --退货发货
INSERT  INTO #table_jh(jh_nums,jh_price,jh_cost,clothing_id,depot_id)
SELECT  -SUM(ssub.nums)jh_nums,
        -SUM(ssub.nums * ssub.s_price) jh_price,
        -SUM(ssub.nums * ssub.j_cost) jh_cost,
        clt.id,
        s.setdepot_id
FROM    dbo.u_outindentset s(NOLOCK),
        dbo.u_outindentsetsub ssub(NOLOCK),
        dbo.b_clothing clt(NOLOCK),
		dbo.b_depot c (NOLOCK),
		#dpt dpt ,
		#sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.setdepot_id = dpt.id
		AND s.setdepot_id=c.id AND c.d_type IN (2,3,4,5,6,7,8,9,11,82,92,93)
        AND s.sure > 0
		AND s.sure_date < @filter_enddate
GROUP BY clt.id, s.setdepot_id;
            --仓店调拨收货
INSERT  INTO #table_jh(jh_nums,jh_price,jh_cost,clothing_id,depot_id)
SELECT SUM(ssub.nums)jh_nums,
        SUM(ssub.nums * ssub.s_price) jh_price,
        SUM(ssub.nums * ssub.j_cost) jh_cost,
        clt.id,
        s.depot_id
FROM    dbo.u_move s(NOLOCK),
        dbo.u_movesub ssub(NOLOCK),
        dbo.b_clothing clt(NOLOCK),
		dbo.b_depot c (NOLOCK),
		#dpt dpt ,
		#sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.depot_id = dpt.id
		AND s.depot_id=c.id AND c.d_type IN (2,3,4,5,6,7,8,9,11,82,92,93)
        AND s.get_sure > 0 
		AND s.getsure_date < @filter_enddate
GROUP BY clt.id, s.depot_id;
			--仓店调拨发货
INSERT  INTO #table_jh(jh_nums,jh_price,jh_cost,clothing_id,depot_id)
SELECT  -SUM(ssub.nums)jh_nums,
        -SUM(ssub.nums * ssub.s_price) jh_price,
        -SUM(ssub.nums * ssub.j_cost) jh_cost,
        clt.id,
        s.setdepot_id
FROM    dbo.u_move s(NOLOCK),
        dbo.u_movesub ssub(NOLOCK),
        dbo.b_clothing clt(NOLOCK),
		dbo.b_depot c (NOLOCK),
		#dpt dpt ,
		#sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.setdepot_id = dpt.id
		AND s.setdepot_id=c.id AND c.d_type IN (2,3,4,5,6,7,8,9,11,82,92,93)
        AND s.sure > 0
		AND s.sure_date < @filter_enddate
GROUP BY clt.id, s.setdepot_id;
            --跨区调拨收货
INSERT  INTO #table_jh(jh_nums,jh_price,jh_cost,clothing_id,depot_id)
SELECT SUM(ssub.nums)jh_nums,
        SUM(ssub.nums * ssub.s_price) jh_price,
        SUM(ssub.nums * ssub.j_cost) jh_cost,
        clt.id,
        s.depot_id
FROM    dbo.u_msell s(NOLOCK),
        dbo.u_msellsub ssub(NOLOCK),
        dbo.b_clothing clt(NOLOCK),
		dbo.b_depot c (NOLOCK),
		#dpt dpt ,
		#sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.depot_id = dpt.id
		AND s.depot_id=c.id AND c.d_type IN (2,3,4,5,6,7,8,9,11,82,92,93)
        AND s.get_sure > 0
		AND s.getsure_date < @filter_enddate
GROUP BY clt.id, s.depot_id;
            --跨区调拨发货
INSERT  INTO #table_jh(jh_nums,jh_price,jh_cost,clothing_id,depot_id)
SELECT  -SUM(ssub.nums)jh_nums,
        -SUM(ssub.nums * ssub.s_price) jh_price,
        -SUM(ssub.nums * ssub.j_cost) jh_cost,
        clt.id,
        s.setdepot_id
FROM    dbo.u_msell s(NOLOCK),
        dbo.u_msellsub ssub(NOLOCK),
        dbo.b_clothing clt(NOLOCK),
		dbo.b_depot c (NOLOCK),
		#dpt dpt ,
		#sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.setdepot_id = dpt.id
		AND s.setdepot_id=c.id AND c.d_type IN (2,3,4,5,6,7,8,9,11,82,92,93)
        AND s.sure > 0
		AND s.sure_date < @filter_enddate
GROUP BY clt.id, s.setdepot_id;

INSERT INTO #table(lnums,lj_cost,lx_price,clothing_id,depot_id)
SELECT  SUM(a.jh_nums) jh_nums ,
        SUM(a.jh_cost) jh_cost ,
        SUM(a.jh_price) jh_price ,
        a.clothing_id ,
        a.depot_id 
        FROM #table_jh a
        GROUP BY a.clothing_id,a.depot_id;");

            // The same document queries run again, limited to the range with BETWEEN, and write to
            // the bjh columns of the same #table_jh. The final INSERT groups all of #table_jh,
            // including the earlier jh rows whose bjh columns are NULL. A key that had only
            // cumulative inflow therefore adds a row to #table with NULL bj values. The later SUMs
            // ignore that row, so it doesn't change the totals for the key.
            builder.Sql.AppendLine(@"
            --入库单
INSERT  INTO #table_jh(bjh_nums,bjh_price,bjh_cost,clothing_id,depot_id)
SELECT  SUM(ssub.nums) jh_nums ,
        SUM(ssub.nums * ssub.s_price) jh_price,
        SUM(ssub.nums * ssub.j_cost) jh_cost,
        clt.id,
	    s.depot_id
FROM    dbo.u_indepot s (NOLOCK),
        dbo.u_indepotsub ssub (NOLOCK),
        dbo.b_clothing clt (NOLOCK),
		dbo.b_depot c (NOLOCK),
        #dpt dpt ,
        #sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.depot_id = dpt.id
		AND s.depot_id=c.id AND c.d_type IN (0,1,10,80,81,90,91)
        AND s.sure > 0
        AND s.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY clt.id,s.depot_id;
            --商品退厂
INSERT  INTO #table_jh(bjh_nums,bjh_price,bjh_cost,clothing_id,depot_id)
SELECT  -SUM(ssub.nums) jh_nums ,
        -SUM(ssub.nums * ssub.s_price) jh_price,
        -SUM(ssub.nums * ssub.j_cost) jh_cost,
        clt.id,
	    s.depot_id
FROM    dbo.u_outdepot s (NOLOCK),
        dbo.u_outdepotsub ssub (NOLOCK),
        dbo.b_clothing clt (NOLOCK),
		dbo.b_depot c (NOLOCK),
        #dpt dpt ,
        #sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.depot_id = dpt.id
		AND s.depot_id=c.id AND c.d_type IN (0,1,10,80,81,90,91)
        AND s.sure > 0
        AND s.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY clt.id,s.depot_id;

--发货收货
INSERT  INTO #table_jh(bjh_nums,bjh_price,bjh_cost,clothing_id,depot_id)
SELECT SUM(ssub.nums) jh_nums,
        SUM(ssub.nums * ssub.s_price) jh_price,
        SUM(ssub.nums * ssub.j_cost) jh_cost,
        clt.id,
        s.depot_id
FROM    dbo.u_sell s(NOLOCK),
        dbo.u_sellsub ssub(NOLOCK),
        dbo.b_clothing clt(NOLOCK),
		dbo.b_depot c (NOLOCK),
		#dpt dpt ,
		#sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.depot_id = dpt.id
		AND s.depot_id=c.id AND c.d_type IN (2,3,4,5,6,7,8,9,11,82,92,93)
        AND s.get_sure > 0
        AND s.getsure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY clt.id, s.depot_id;
            --退货发货
INSERT  INTO #table_jh(bjh_nums,bjh_price,bjh_cost,clothing_id,depot_id)
SELECT  -SUM(ssub.nums)jh_nums,
        -SUM(ssub.nums * ssub.s_price) jh_price,
        -SUM(ssub.nums * ssub.j_cost) jh_cost,
        clt.id,
        s.setdepot_id
FROM    dbo.u_outindentset s(NOLOCK),
        dbo.u_outindentsetsub ssub(NOLOCK),
        dbo.b_clothing clt(NOLOCK),
		dbo.b_depot c (NOLOCK),
		#dpt dpt ,
		#sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.setdepot_id = dpt.id
		AND s.setdepot_id=c.id AND c.d_type IN (2,3,4,5,6,7,8,9,11,82,92,93)
        AND s.sure > 0
        AND s.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY clt.id, s.setdepot_id;
            --仓店调拨收货
INSERT  INTO #table_jh(bjh_nums,bjh_price,bjh_cost,clothing_id,depot_id)
SELECT SUM(ssub.nums)jh_nums,
        SUM(ssub.nums * ssub.s_price) jh_price,
        SUM(ssub.nums * ssub.j_cost) jh_cost,
        clt.id,
        s.depot_id
FROM    dbo.u_move s(NOLOCK),
        dbo.u_movesub ssub(NOLOCK),
        dbo.b_clothing clt(NOLOCK),
		dbo.b_depot c (NOLOCK),
		#dpt dpt ,
		#sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.depot_id = dpt.id
		AND s.depot_id=c.id AND c.d_type IN (2,3,4,5,6,7,8,9,11,82,92,93)
        AND s.get_sure > 0
        AND s.getsure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY clt.id, s.depot_id;
			--仓店调拨发货
INSERT  INTO #table_jh(bjh_nums,bjh_price,bjh_cost,clothing_id,depot_id)
SELECT  -SUM(ssub.nums)jh_nums,
        -SUM(ssub.nums * ssub.s_price) jh_price,
        -SUM(ssub.nums * ssub.j_cost) jh_cost,
        clt.id,
        s.setdepot_id
FROM    dbo.u_move s(NOLOCK),
        dbo.u_movesub ssub(NOLOCK),
        dbo.b_clothing clt(NOLOCK),
		dbo.b_depot c (NOLOCK),
		#dpt dpt ,
		#sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.setdepot_id = dpt.id
		AND s.setdepot_id=c.id AND c.d_type IN (2,3,4,5,6,7,8,9,11,82,92,93)
        AND s.sure > 0
		AND s.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY clt.id, s.setdepot_id;
            --跨区调拨收货
INSERT  INTO #table_jh(bjh_nums,bjh_price,bjh_cost,clothing_id,depot_id)
SELECT SUM(ssub.nums)jh_nums,
        SUM(ssub.nums * ssub.s_price) jh_price,
        SUM(ssub.nums * ssub.j_cost) jh_cost,
        clt.id,
        s.depot_id
FROM    dbo.u_msell s(NOLOCK),
        dbo.u_msellsub ssub(NOLOCK),
        dbo.b_clothing clt(NOLOCK),
		dbo.b_depot c (NOLOCK),
		#dpt dpt ,
		#sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.depot_id = dpt.id
		AND s.depot_id=c.id AND c.d_type IN (2,3,4,5,6,7,8,9,11,82,92,93)
        AND s.get_sure > 0
		AND s.getsure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY clt.id, s.depot_id;
            --跨区调拨发货
INSERT  INTO #table_jh(bjh_nums,bjh_price,bjh_cost,clothing_id,depot_id)
SELECT  -SUM(ssub.nums)jh_nums,
        -SUM(ssub.nums * ssub.s_price) jh_price,
        -SUM(ssub.nums * ssub.j_cost) jh_cost,
        clt.id,
        s.setdepot_id
FROM    dbo.u_msell s(NOLOCK),
        dbo.u_msellsub ssub(NOLOCK),
        dbo.b_clothing clt(NOLOCK),
		dbo.b_depot c (NOLOCK),
		#dpt dpt ,
		#sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.setdepot_id = dpt.id
		AND s.setdepot_id=c.id AND c.d_type IN (2,3,4,5,6,7,8,9,11,82,92,93)
        AND s.sure > 0
		AND s.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY clt.id, s.setdepot_id;

INSERT INTO #table(bjnums,bjj_cost,bjx_price,clothing_id,depot_id)
SELECT  SUM(a.bjh_nums) jh_nums ,
        SUM(a.bjh_cost) jh_cost ,
        SUM(a.bjh_price) jh_price ,
        a.clothing_id ,
        a.depot_id 
        FROM #table_jh a
        GROUP BY a.clothing_id,a.depot_id");

            // The inner query merges the several partial rows that each key holds in #table, one
            // from each block that found data for it. SUM ignores the NULL columns that a block
            // left unset. When every row for a key is NULL in a column, the result is NULL rather
            // than 0. For example, an item with stock but no sales comes out of this step with
            // NULL sales columns. The outer SELECT groups by the same two keys and writes
            // #table_all.
            builder.Sql.AppendLine(@"
SELECT  SUM(f.bxnums) bxnums,       --本销数量
	    SUM(f.bxj_cost) bxj_cost,	  --本销成本金额
	    SUM(f.bxfcalcsums) bxfcalcsums,  --本销销售金额
	    SUM(f.bxx_price) bxx_price,	  --本销吊牌金额

	    SUM(f.sxnums) sxnums,	      --上销数量
	    SUM(f.sxj_cost) sxj_cost,	  --上销成本金额
	    SUM(f.sxfcalcsums) sxfcalcsums,  --上销销售金额
	    SUM(f.sxx_price) sxx_price,	  --上销吊牌金额

	    SUM(f.txnums) txnums,		  --同销数量
	    SUM(f.txj_cost) txj_cost,	  --同销成本金额
	    SUM(f.txfcalcsums) txfcalcsums,  --同销销售金额
	    SUM(f.txx_price) txx_price,	  --同销吊牌金额

	    SUM(f.txxnums) txxnums,	  --同下销数量
	    SUM(f.txxj_cost) txxj_cost,	  --同下销成本金额
	    SUM(f.txxfcalcsums) txxfcalcsums, --同下销销售金额
	    SUM(f.txxx_price) txxx_price,	  --同下销吊牌金额

	    SUM(f.txxxnums) txxxnums,	  --同下下销数量
	    SUM(f.txxxj_cost) txxxj_cost,	  --同下下销成本金额
	    SUM(f.txxxfcalcsums) txxxfcalcsums,--同下下销销售金额
	    SUM(f.txxxx_price) txxxx_price,  --同下下销吊牌金额

	    SUM(f.bknums) bknums,	      --本库数量
	    SUM(f.bkx_price) bkx_price,	  --本库吊牌
	    SUM(f.bkj_cost) bkj_cost,     --本库成本

	    SUM(f.lnums) lnums,	      --累数量
	    SUM(f.lj_cost) lj_cost,	  --累成本金额
	    SUM(f.lx_price) lx_price,     --累金额

	    SUM(f.bjnums) bjnums,	      --本进数量
	    SUM(f.bjj_cost) bjj_cost,	  --本进成本金额
	    SUM(f.bjx_price) bjx_price,    --本进金额

	    SUM(f.tknums) tknums,	      --同库数量
	    SUM(f.tkx_price) tkx_price,	  --同库吊牌
	    SUM(f.tkj_cost) tkj_cost,     --同库成本

        f.clothing_id,
        f.depot_id
INTO    #table_all
FROM    (SELECT SUM(bxnums) bxnums,       --本销数量
	            SUM(bxj_cost) bxj_cost,	  --本销成本金额
	            SUM(bxfcalcsums) bxfcalcsums,  --本销销售金额
	            SUM(bxx_price) bxx_price,	  --本销吊牌金额

	            SUM(sxnums) sxnums,	      --上销数量
	            SUM(sxj_cost) sxj_cost,	  --上销成本金额
	            SUM(sxfcalcsums) sxfcalcsums,  --上销销售金额
	            SUM(sxx_price) sxx_price,	  --上销吊牌金额

	            SUM(txnums) txnums,		  --同销数量
	            SUM(txj_cost) txj_cost,	  --同销成本金额
	            SUM(txfcalcsums) txfcalcsums,  --同销销售金额
	            SUM(txx_price) txx_price,	  --同销吊牌金额

	            SUM(txxnums) txxnums,	  --同下销数量
	            SUM(txxj_cost) txxj_cost,	  --同下销成本金额
	            SUM(txxfcalcsums) txxfcalcsums, --同下销销售金额
	            SUM(txxx_price) txxx_price,	  --同下销吊牌金额

	            SUM(txxxnums) txxxnums,	  --同下下销数量
	            SUM(txxxj_cost) txxxj_cost,	  --同下下销成本金额
	            SUM(txxxfcalcsums) txxxfcalcsums,--同下下销销售金额
	            SUM(txxxx_price) txxxx_price,  --同下下销吊牌金额

	            SUM(bknums) bknums,	      --本库数量
	            SUM(bkx_price) bkx_price,	  --本库吊牌
	            SUM(bkj_cost) bkj_cost,     --本库成本

	            SUM(lnums) lnums,	      --累数量
	            SUM(lj_cost) lj_cost,	  --累成本金额
	            SUM(lx_price) lx_price,     --累金额

	            SUM(bjnums) bjnums,	      --本进数量
	            SUM(bjj_cost) bjj_cost,	  --本进成本金额
	            SUM(bjx_price) bjx_price,    --本进金额

	            SUM(tknums) tknums,	      --同库数量
	            SUM(tkx_price) tkx_price,	  --同库吊牌
	            SUM(tkj_cost) tkj_cost,     --同库成本

                clothing_id,
                depot_id
           FROM #table a
           GROUP BY a.clothing_id,a.depot_id
        ) f
GROUP BY f.clothing_id,f.depot_id;");

            // INNER JOINs to b_clothing, b_style and b_depot drop any key whose item, style or
            // depot row isn't found. The remaining keys are grouped by area, depot names and the
            // style attributes st_type, st_dl, st_xl, st_year and st_month. ROW_NUMBER is
            // evaluated after GROUP BY, so it numbers output rows, ordered by st_area. Rows that
            // share an area get numbers in no set order among themselves.
            builder.Sql.AppendLine(@"
select  ROW_NUMBER() OVER (ORDER BY c.st_area) AS xuhao,
        SUM(a.bxnums) bxnums,       --本销数量
	    SUM(a.bxj_cost) bxj_cost,	  --本销成本金额
	    SUM(a.bxfcalcsums) bxfcalcsums,  --本销销售金额
	    SUM(a.bxx_price) bxx_price,	  --本销吊牌金额

	    SUM(a.sxnums) sxnums,	      --上销数量
	    SUM(a.sxj_cost) sxj_cost,	  --上销成本金额
	    SUM(a.sxfcalcsums) sxfcalcsums,  --上销销售金额
	    SUM(a.sxx_price) sxx_price,	  --上销吊牌金额

	    SUM(a.txnums) txnums,		  --同销数量
	    SUM(a.txj_cost) txj_cost,	  --同销成本金额
	    SUM(a.txfcalcsums) txfcalcsums,  --同销销售金额
	    SUM(a.txx_price) txx_price,	  --同销吊牌金额

	    SUM(a.txxnums) txxnums,	  --同下销数量
	    SUM(a.txxj_cost) txxj_cost,	  --同下销成本金额
	    SUM(a.txxfcalcsums) txxfcalcsums, --同下销销售金额
	    SUM(a.txxx_price) txxx_price,	  --同下销吊牌金额

	    SUM(a.txxxnums) txxxnums,	  --同下下销数量
	    SUM(a.txxxj_cost) txxxj_cost,	  --同下下销成本金额
	    SUM(a.txxxfcalcsums) txxxfcalcsums,--同下下销销售金额
	    SUM(a.txxxx_price) txxxx_price,  --同下下销吊牌金额

	    SUM(a.bknums) bknums,	      --本库数量
	    SUM(a.bkx_price) bkx_price,	  --本库吊牌
	    SUM(a.bkj_cost) bkj_cost,     --本库成本

	    SUM(a.lnums) lnums,	      --累数量
	    SUM(a.lj_cost) lj_cost,	  --累成本金额
	    SUM(a.lx_price) lx_price,     --累金额

	    SUM(a.bjnums) bjnums,	      --本进数量
	    SUM(a.bjj_cost) bjj_cost,	  --本进成本金额
	    SUM(a.bjx_price) bjx_price,    --本进金额

	    SUM(a.tknums) tknums,	      --同库数量
	    SUM(a.tkx_price) tkx_price,	  --同库吊牌
	    SUM(a.tkj_cost) tkj_cost,     --同库成本

        c.st_area,
        '' as timeq,
        c.f_name as depot_fname,
        b.st_type,
	    b.st_dl,
	    b.st_xl,
	    b.st_year,
	    b.st_month,
        c.s_name as depot_sname,
        '' as newold
INTO @@temptable
from #table_all a
INNER JOIN dbo.b_clothing clo on a.clothing_id=clo.id
INNER JOIN dbo.b_style b ON clo.style_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
GROUP BY c.st_area,c.f_name,b.st_type,b.st_dl,b.st_xl,b.st_year,b.st_month,c.s_name;");


            // Execute is called once for all the appended text. @ts and @sdrq are declared in the
            // first block and used in the sales block, and T-SQL variables last for one batch
            // only, so the text has to reach the server as a single batch. The temp tables created
            // in early blocks and read in later ones also need the same session. The anonymous
            // object's property names match the @filter_begdate and @filter_enddate names in the
            // SQL.
            builder.Execute(new
            {
                filter_begdate = begindate,
                filter_enddate = enddate
            });
            // The table name is read only after Execute returns. If Execute throws, the exception
            // leaves the method, because nothing here catches it, and no name is returned.
            return builder.TableName;

        }

        /// <summary>
        /// Runs the same pipeline as GetWeeklyReport, with the same date windows, stock, inflow and
        /// #table_all steps. Only the final SELECT differs: rows are grouped by the depot's
        /// depotid, s_name and helpid, with no style attributes. It joins only b_depot, so keys
        /// whose item or style rows are absent still count here, although GetWeeklyReport's INNER
        /// JOINs drop them.
        /// </summary>
        public string GetWeeklyReport1(DbReport db, CloudParamEntity param)
        { 
              // This is a new builder, separate from any used by GetWeeklyReport, so the two
              // methods can be called in any order. Their SQL still reuses the same temp table
              // names within a session.
              SqlBuilderEntity builder = new SqlBuilderEntity(db);

            // As in GetWeeklyReport, both calls are made before any report text is appended. Every
            // block below reads #dpt for depot ids and #sty for style ids, and none of the SQL in
            // this method creates either table.
            builder.AddPowerStyle(param);
            builder.AddPowerDepot(param);

            // The two strings go unchanged into Execute. Their values set @ts and @sdrq, so every
            // sales, stock and inflow window below is measured from them.
            string begindate = param.Get("filter_begdate").Value;
            string enddate = param.Get("filter_enddate").Value;           

            // The setup text matches GetWeeklyReport's. The figures of the two reports agree only
            // while both copies stay the same. With a one-day range, begin and end are equal and
            // @ts = 1. @sdrq is then begin minus one year plus one day, and each of the two later
            // windows is a single day.
            builder.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#table') <> 0 DROP TABLE #table; 
IF OBJECT_ID('tempdb..#table_all') <> 0 DROP TABLE #table_all; 
IF OBJECT_ID('tempdb..#table_jh') <> 0 DROP TABLE #table_jh; 

DECLARE @sdrq DATETIME;
declare @ts INT;
SET @ts = datediff(day,@filter_begdate,@filter_enddate)+1;
SET @sdrq = DATEADD(dd,@ts,DATEADD(YEAR,-1,@filter_begdate));

CREATE TABLE #table
(
    --id VARCHAR(50),
    --code VARCHAR(50),
    bxnums INT,       --本销数量
	bxj_cost NUMERIC(18, 2),	  --本销成本金额
	bxfcalcsums NUMERIC(18, 2),  --本销销售金额
	bxx_price NUMERIC(18, 2),	  --本销吊牌金额

	sxnums INT,	      --上销数量
	sxj_cost NUMERIC(18, 2),	  --上销成本金额
	sxfcalcsums NUMERIC(18, 2),  --上销销售金额
	sxx_price NUMERIC(18, 2),	  --上销吊牌金额

	txnums INT,		  --同销数量
	txj_cost NUMERIC(18, 2),	  --同销成本金额
	txfcalcsums NUMERIC(18, 2),  --同销销售金额
	txx_price NUMERIC(18, 2),	  --同销吊牌金额

	txxnums INT,	  --同下销数量
	txxj_cost NUMERIC(18, 2),	  --同下销成本金额
	txxfcalcsums NUMERIC(18, 2), --同下销销售金额
	txxx_price NUMERIC(18, 2),	  --同下销吊牌金额

	txxxnums INT,	  --同下下销数量
	txxxj_cost NUMERIC(18, 2),	  --同下下销成本金额
	txxxfcalcsums NUMERIC(18, 2),--同下下销销售金额
	txxxx_price NUMERIC(18, 2),  --同下下销吊牌金额

	bknums INT,	      --本库数量
	bkx_price NUMERIC(18, 2),	  --本库吊牌
	bkj_cost NUMERIC(18, 2),     --本库成本

	lnums INT,	      --累数量
	lj_cost NUMERIC(18, 2),	  --累成本金额
	lx_price NUMERIC(18, 2),     --累金额

	bjnums INT,	      --本进数量
	bjj_cost NUMERIC(18, 2),	  --本进成本金额
	bjx_price NUMERIC(18, 2),    --本进金额

	tknums INT,	      --同库数量
	tkx_price NUMERIC(18, 2),	  --同库吊牌
	tkj_cost NUMERIC(18, 2),     --同库成本

	style_id VARCHAR(50),
    clothing_id VARCHAR(50),
    depot_id VARCHAR(50)
);
--进货
CREATE TABLE #table_jh
(
    jh_nums NUMERIC ,
    jh_price NUMERIC(18, 6) ,
    jh_cost NUMERIC(18, 6) ,

    bjh_nums NUMERIC ,
    bjh_price NUMERIC(18, 6) ,
    bjh_cost NUMERIC(18, 6) ,

    style_id VARCHAR(50),
    clothing_id VARCHAR(50),
    depot_id VARCHAR(50)
);
");

            // Each insert sums every line's nums, nums*j_cost, nums*s_price and nums*x_price for
            // documents with sure > 0. Traced with @ts = 7, the windows are [begin-7, begin) for
            // the previous period, and begin-1yr through end-1yr inclusive for last year. The two
            // windows after that are [@sdrq, @sdrq+7) and [@sdrq+7, @sdrq+14).
            builder.Sql.AppendLine(@"
--本期销
INSERT INTO #table(bxnums,bxj_cost,bxfcalcsums,bxx_price,clothing_id,depot_id)
SELECT SUM(ssub.nums) AS bxnums,SUM(ssub.nums * ssub.j_cost) AS bxj_cost,
SUM(ssub.nums * ssub.s_price) AS bxfcalcsums,SUM(ssub.nums * ssub.x_price) AS bxx_price,
	   clt.id,
	   s.depot_id
FROM dbo.u_retail AS s (NOLOCK),
     dbo.u_retailsub AS ssub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt dpt ,
     #sty sty
WHERE s.id = ssub.code
      AND ssub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND s.depot_id = dpt.id
      AND s.sure > 0
      AND s.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY clt.id,s.depot_id;
--上期销
INSERT INTO #table(sxnums,sxj_cost,sxfcalcsums,sxx_price,clothing_id,depot_id)
SELECT SUM(ssub.nums) AS sxnums,SUM(ssub.nums * ssub.j_cost) AS sxj_cost,
SUM(ssub.nums * ssub.s_price) AS sxfcalcsums,SUM(ssub.nums * ssub.x_price) AS sxx_price,
	   clt.id,
	   s.depot_id
FROM dbo.u_retail AS s (NOLOCK),
     dbo.u_retailsub AS ssub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt dpt ,
     #sty sty
WHERE s.id = ssub.code
      AND ssub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND s.depot_id = dpt.id
      AND s.sure > 0
      AND s.sure_date >= DATEADD(dd,-@ts,@filter_begdate) AND s.sure_date < @filter_begdate
GROUP BY clt.id,s.depot_id;
--同期销
INSERT INTO #table(txnums,txj_cost,txfcalcsums,txx_price,clothing_id,depot_id)
SELECT SUM(ssub.nums) AS txnums,SUM(ssub.nums * ssub.j_cost) AS txj_cost,
SUM(ssub.nums * ssub.s_price) AS txfcalcsums,SUM(ssub.nums * ssub.x_price) AS txx_price,
	   clt.id,
	   s.depot_id
FROM dbo.u_retail AS s (NOLOCK),
     dbo.u_retailsub AS ssub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt dpt ,
     #sty sty
WHERE s.id = ssub.code
      AND ssub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND s.depot_id = dpt.id
      AND s.sure > 0
      AND s.sure_date BETWEEN DATEADD(YEAR,-1,@filter_begdate) AND DATEADD(YEAR,-1,@filter_enddate)
GROUP BY clt.id,s.depot_id;
--同下期销
INSERT INTO #table(txxnums,txxj_cost,txxfcalcsums,txxx_price,clothing_id,depot_id)
SELECT SUM(ssub.nums) AS txxnums,SUM(ssub.nums * ssub.j_cost) AS txxj_cost,
SUM(ssub.nums * ssub.s_price) AS txxfcalcsums,SUM(ssub.nums * ssub.x_price) AS txxx_price,
	   clt.id,
	   s.depot_id
FROM dbo.u_retail AS s (NOLOCK),
     dbo.u_retailsub AS ssub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt dpt ,
     #sty sty
WHERE s.id = ssub.code
      AND ssub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND s.depot_id = dpt.id
      AND s.sure > 0
      AND s.sure_date >= @sdrq AND s.sure_date < DATEADD(dd,@ts,@sdrq)
GROUP BY clt.id,s.depot_id;
--同下下期销
INSERT INTO #table(txxxnums,txxxj_cost,txxxfcalcsums,txxxx_price,clothing_id,depot_id)
SELECT SUM(ssub.nums) AS txxxnums,SUM(ssub.nums * ssub.j_cost) AS txxxj_cost,
SUM(ssub.nums * ssub.s_price) AS txxxfcalcsums,SUM(ssub.nums * ssub.x_price) AS txxxx_price,
	   clt.id,
	   s.depot_id
FROM dbo.u_retail AS s (NOLOCK),
     dbo.u_retailsub AS ssub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt dpt ,
     #sty sty
WHERE s.id = ssub.code
      AND ssub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND s.depot_id = dpt.id
      AND s.sure > 0
      AND s.sure_date >= DATEADD(dd,@ts,@sdrq) AND s.sure_date < DATEADD(dd,@ts,DATEADD(dd,@ts,@sdrq))
GROUP BY clt.id,s.depot_id;
");

            // The CAST(NULL AS ...) columns make SELECT INTO create #tempbq with int and
            // DECIMAL(18,2) slots, which both MERGE statements then fill. The final INSERT wraps
            // each part in ISNULL. Without that, a key with opening stock but no movement would
            // get NULL + value = NULL in bknums. With it, the key gets its opening figure.
            builder.Sql.AppendLine(@"
if object_id('tempdb..#qc_kc')<>0 drop table #qc_kc;
--计算期初
select a.depot_id,a.clothing_id,sum(a.io_type*a.nums) as nums,sum(a.io_type*a.nums*a.x_price) as qcx_price,sum(a.io_type*a.nums*c.j_cost) as qcj_cost
into #qc_kc
from b_stock_records a 
LEFT JOIN b_clothing b ON a.clothing_id=b.id
LEFT JOIN dbo.b_style c ON b.style_id=c.id
where a.sure_date2 < @filter_begdate
and exists(SELECT 1 FROM #dpt aa where aa.id=a.depot_id)
and exists(SELECT 1 FROM #sty aa where aa.id=b.style_id)
group by a.depot_id,a.clothing_id;

            --准备本期数据
if object_id('tempdb..#tempbq')<>0 drop table #tempbq;
WITH sub AS
(
	SELECT a.formtype,a.sure_date,a.depot_id,a.clothing_id,a.io_type,a.nums,a.x_price,c.j_cost
	from b_stock_records a LEFT JOIN dbo.b_clothing b (nolock) ON a.clothing_id=b.id
    LEFT JOIN dbo.b_style c (nolock) ON b.style_id=c.id
	where   a.sure_date between @filter_begdate and @filter_enddate
	and exists(select 1 from #dpt t1 where a.depot_id=t1.id)
	and exists(select 1 from #sty t2 where b.style_id=t2.id)
	)
SELECT a.depot_id,a.clothing_id,
	cast(null as int) AS qc_kc,
    CAST(NULL as DECIMAL(18,2)) AS qcx_price,
    CAST(NULL as DECIMAL(18,2)) AS qcj_cost,
	CAST(NULL as int) AS zt_nums,
    CAST(NULL as DECIMAL(18,2)) AS ztx_price,
    CAST(NULL as DECIMAL(18,2)) AS ztj_cost,
	SUM(a.io_type*a.nums) AS qm_kc2,
	SUM(a.io_type*a.nums*a.x_price) AS qmx_price2,
	SUM(a.io_type*a.nums*a.j_cost) AS qmj_cost2
into #tempbq
from sub a left join dbo.b_depot b (nolock) on  a.depot_id=b.id
left join b_clothing c (nolock) on a.clothing_id=c.id
group by a.depot_id,a.clothing_id;

--期初按店汇总
merge into #tempbq as aa
using
(
	select a.depot_id,a.clothing_id,sum(nums) as nums,sum(qcx_price) as qcx_price,sum(qcj_cost) as qcj_cost
	from  #qc_kc a,b_depot b
	where a.depot_id = b.id
	group by a.depot_id,a.clothing_id
	) as bb on aa.depot_id = bb.depot_id and aa.clothing_id = bb.clothing_id
when matched then
    update set aa.qc_kc = bb.nums,aa.qcx_price = bb.qcx_price,aa.qcj_cost = bb.qcj_cost	
when not matched then  
    insert (depot_id,clothing_id,qc_kc,qcx_price,qcj_cost)
    values(bb.depot_id,bb.clothing_id,bb.nums,bb.qcx_price,bb.qcj_cost);

--按店铺计算在途库存
MERGE INTO #tempbq AS aa
USING
(
	select a.depot_id,a.clothing_id,sum(a.nums) as zt_nums,sum(a.nums*a.x_price) as ztx_price,sum(a.nums*a.j_cost) as ztj_cost
	from dbo.view_stock_transport a 
	LEFT JOIN dbo.b_clothing b (nolock) ON a.clothing_id= b.id
	left join dbo.b_depot c (nolock) on a.depot_id=c.id
	where 
		exists(select 1 from #dpt t1 where a.depot_id=t1.id)
		and exists(select 1 from #sty t2 where b.style_id=t2.id)
		and a.sure_date <=@filter_enddate
		and (a.get_sure=0 or a.getsure_date >@filter_enddate)
	group by a.depot_id,a.clothing_id
) bb ON aa.depot_id=bb.depot_id and aa.clothing_id=bb.clothing_id
WHEN MATCHED THEN
    UPDATE SET aa.zt_nums = bb.zt_nums,aa.ztx_price = bb.ztx_price,aa.ztj_cost = bb.ztj_cost		
WHEN NOT MATCHED THEN  
    INSERT (depot_id,clothing_id,zt_nums,ztx_price,ztj_cost)
    VALUES(bb.depot_id,bb.clothing_id,bb.zt_nums,bb.ztx_price,bb.ztj_cost);  

insert into #table(bknums,bkx_price,bkj_cost,clothing_id,depot_id)
SELECT isnull(qc_kc,0)+isnull(qm_kc2,0) as qm_kc,isnull(qcx_price,0)+isnull(qmx_price2,0) as qmx_price,isnull(qcj_cost,0)+isnull(qmj_cost2,0) as qmj_cost,a.clothing_id,a.depot_id
FROM #tempbq a
");

            // For last year, the transit MERGE counts documents sent on or before end minus one
            // year that were not received by that date, either with get_sure = 0 or a later
            // getsure_date. It fills the zt columns of #tempbq1, while the tk columns take only
            // the opening figure plus the movement.
            builder.Sql.AppendLine(@"
if object_id('tempdb..#qc_kc1')<>0 drop table #qc_kc1;
--计算期初
select a.depot_id,a.clothing_id,sum(a.io_type*a.nums) as nums,sum(a.io_type*a.nums*a.x_price) as qcx_price,sum(a.io_type*a.nums*c.j_cost) as qcj_cost
into #qc_kc1
from b_stock_records a 
LEFT JOIN b_clothing b ON a.clothing_id=b.id
LEFT JOIN dbo.b_style c ON b.style_id=c.id
where a.sure_date2 < DATEADD(YEAR,-1,@filter_begdate)
and exists(SELECT 1 FROM #dpt aa where aa.id=a.depot_id)
and exists(SELECT 1 FROM #sty aa where aa.id=b.style_id)
group by a.depot_id,a.clothing_id;

            --准备本期数据
if object_id('tempdb..#tempbq1')<>0 drop table #tempbq1;
WITH sub AS
(
	SELECT a.formtype,a.sure_date,a.depot_id,a.clothing_id,a.io_type,a.nums,a.x_price,c.j_cost
	from b_stock_records a LEFT JOIN dbo.b_clothing b (nolock) ON a.clothing_id=b.id
    LEFT JOIN dbo.b_style c ON b.style_id=c.id
	where   a.sure_date between DATEADD(YEAR,-1,@filter_begdate) and DATEADD(YEAR,-1,@filter_enddate)
	and exists(select 1 from #dpt t1 where a.depot_id=t1.id)
	and exists(select 1 from #sty t2 where b.style_id=t2.id)
	)
SELECT a.depot_id,a.clothing_id,
	cast(null as int) AS qc_kc,
    CAST(NULL as DECIMAL(18,2)) AS qcx_price,
    CAST(NULL as DECIMAL(18,2)) AS qcj_cost,
	CAST(NULL as int) AS zt_nums,
    CAST(NULL as DECIMAL(18,2)) AS ztx_price,
    CAST(NULL as DECIMAL(18,2)) AS ztj_cost,
	SUM(a.io_type*a.nums) AS qm_kc2,
	SUM(a.io_type*a.nums*a.x_price) AS qmx_price2,
	SUM(a.io_type*a.nums*a.j_cost) AS qmj_cost2
into #tempbq1
from sub a left join dbo.b_depot b (nolock) on  a.depot_id=b.id
left join b_clothing c (nolock) on a.clothing_id=c.id
group by a.depot_id,a.clothing_id;

--期初按店汇总
merge into #tempbq1 as aa
using
(
	select a.depot_id,a.clothing_id,sum(nums) as nums,sum(qcx_price) as qcx_price,sum(qcj_cost) as qcj_cost
	from  #qc_kc1 a,b_depot b
	where a.depot_id = b.id
	group by a.depot_id,a.clothing_id
	) as bb on aa.depot_id = bb.depot_id and aa.clothing_id = bb.clothing_id
when matched then
    update set aa.qc_kc = bb.nums,aa.qcx_price = bb.qcx_price,aa.qcj_cost = bb.qcj_cost	
when not matched then  
    insert (depot_id,clothing_id,qc_kc,qcx_price,qcj_cost)
    values(bb.depot_id,bb.clothing_id,bb.nums,bb.qcx_price,bb.qcj_cost);

--按店铺计算在途库存
MERGE INTO #tempbq1 AS aa
USING
(
	select a.depot_id,a.clothing_id,sum(a.nums) as zt_nums,sum(a.nums*a.x_price) as ztx_price,sum(a.nums*a.j_cost) as ztj_cost
	from dbo.view_stock_transport a 
	LEFT JOIN dbo.b_clothing b (nolock) ON a.clothing_id= b.id
	left join dbo.b_depot c (nolock) on a.depot_id=c.id
	where 
		exists(select 1 from #dpt t1 where a.depot_id=t1.id)
		and exists(select 1 from #sty t2 where b.style_id=t2.id)
		and a.sure_date <=DATEADD(YEAR,-1,@filter_enddate)
		and (a.get_sure=0 or a.getsure_date >DATEADD(YEAR,-1,@filter_enddate))
	group by a.depot_id,a.clothing_id
) bb ON aa.depot_id=bb.depot_id and aa.clothing_id=bb.clothing_id
WHEN MATCHED THEN
    UPDATE SET aa.zt_nums = bb.zt_nums,aa.ztx_price = bb.ztx_price,aa.ztj_cost = bb.ztj_cost		
WHEN NOT MATCHED THEN  
    INSERT (depot_id,clothing_id,zt_nums,ztx_price,ztj_cost)
    VALUES(bb.depot_id,bb.clothing_id,bb.zt_nums,bb.ztx_price,bb.ztj_cost);  

insert into #table(tknums,tkx_price,tkj_cost,clothing_id,depot_id)
SELECT isnull(qc_kc,0)+isnull(qm_kc2,0) as qm_kc,isnull(qcx_price,0)+isnull(qmx_price2,0) as qmx_price,isnull(qcj_cost,0)+isnull(qmj_cost2,0) as qmj_cost,a.clothing_id,a.depot_id
FROM #tempbq1 a
");

            // Depots whose d_type is in neither list, and documents whose depot has no b_depot
            // row, add no inflow, because the comma-joined b_depot c must match. Each insert
            // groups by item and depot. #table_jh can therefore hold one signed row per document
            // kind for the same key, and the closing INSERT nets those rows into the l columns.
            builder.Sql.AppendLine(@"
            --入库单
INSERT  INTO #table_jh(jh_nums,jh_price,jh_cost,clothing_id,depot_id)
SELECT  SUM(ssub.nums) jh_nums ,
        SUM(ssub.nums * ssub.s_price) jh_price,
        SUM(ssub.nums * ssub.j_cost) jh_cost,
        clt.id,
	    s.depot_id
FROM    dbo.u_indepot s (NOLOCK),
        dbo.u_indepotsub ssub (NOLOCK),
        dbo.b_clothing clt (NOLOCK),
		dbo.b_depot c (NOLOCK),
        #dpt dpt ,
        #sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.depot_id = dpt.id
		AND s.depot_id=c.id AND c.d_type IN (0,1,10,80,81,90,91)
        AND s.sure > 0
        AND s.sure_date < @filter_enddate
        --AND s.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY clt.id,s.depot_id;
            --商品退厂
insert into #table_jh(jh_nums,jh_price,jh_cost,clothing_id,depot_id)
SELECT  -SUM(ssub.nums) jh_nums ,
        -SUM(ssub.nums * ssub.s_price) jh_price,
        -SUM(ssub.nums * ssub.j_cost) jh_cost,
        clt.id,
	    s.depot_id
FROM    dbo.u_outdepot s (NOLOCK),
        dbo.u_outdepotsub ssub (NOLOCK),
        dbo.b_clothing clt (NOLOCK),
		dbo.b_depot c (NOLOCK),
        #dpt dpt ,
        #sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.depot_id = dpt.id
		AND s.depot_id=c.id AND c.d_type IN (0,1,10,80,81,90,91)
        AND s.sure > 0
        AND s.sure_date < @filter_enddate
GROUP BY clt.id,s.depot_id;

--发货收货
INSERT  INTO #table_jh(jh_nums,jh_price,jh_cost,clothing_id,depot_id)
SELECT SUM(ssub.nums) jh_nums,
        SUM(ssub.nums * ssub.s_price) jh_price,
        SUM(ssub.nums * ssub.j_cost) jh_cost,
        clt.id,
        s.depot_id
FROM    dbo.u_sell s(NOLOCK),
        dbo.u_sellsub ssub(NOLOCK),
        dbo.b_clothing clt(NOLOCK),
		dbo.b_depot c (NOLOCK),
		#dpt dpt ,
		#sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.depot_id = dpt.id
		AND s.depot_id=c.id AND c.d_type IN (2,3,4,5,6,7,8,9,11,82,92,93)
        AND s.get_sure > 0
        AND s.getsure_date < @filter_enddate
GROUP BY clt.id, s.depot_id;
            --退货发货
INSERT  INTO #table_jh(jh_nums,jh_price,jh_cost,clothing_id,depot_id)
SELECT  -SUM(ssub.nums)jh_nums,
        -SUM(ssub.nums * ssub.s_price) jh_price,
        -SUM(ssub.nums * ssub.j_cost) jh_cost,
        clt.id,
        s.setdepot_id
FROM    dbo.u_outindentset s(NOLOCK),
        dbo.u_outindentsetsub ssub(NOLOCK),
        dbo.b_clothing clt(NOLOCK),
		dbo.b_depot c (NOLOCK),
		#dpt dpt ,
		#sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.setdepot_id = dpt.id
		AND s.setdepot_id=c.id AND c.d_type IN (2,3,4,5,6,7,8,9,11,82,92,93)
        AND s.sure > 0
		AND s.sure_date < @filter_enddate
GROUP BY clt.id, s.setdepot_id;
            --仓店调拨收货
INSERT  INTO #table_jh(jh_nums,jh_price,jh_cost,clothing_id,depot_id)
SELECT SUM(ssub.nums)jh_nums,
        SUM(ssub.nums * ssub.s_price) jh_price,
        SUM(ssub.nums * ssub.j_cost) jh_cost,
        clt.id,
        s.depot_id
FROM    dbo.u_move s(NOLOCK),
        dbo.u_movesub ssub(NOLOCK),
        dbo.b_clothing clt(NOLOCK),
		dbo.b_depot c (NOLOCK),
		#dpt dpt ,
		#sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.depot_id = dpt.id
		AND s.depot_id=c.id AND c.d_type IN (2,3,4,5,6,7,8,9,11,82,92,93)
        AND s.get_sure > 0 
		AND s.getsure_date < @filter_enddate
GROUP BY clt.id, s.depot_id;
			--仓店调拨发货
INSERT  INTO #table_jh(jh_nums,jh_price,jh_cost,clothing_id,depot_id)
SELECT  -SUM(ssub.nums)jh_nums,
        -SUM(ssub.nums * ssub.s_price) jh_price,
        -SUM(ssub.nums * ssub.j_cost) jh_cost,
        clt.id,
        s.setdepot_id
FROM    dbo.u_move s(NOLOCK),
        dbo.u_movesub ssub(NOLOCK),
        dbo.b_clothing clt(NOLOCK),
		dbo.b_depot c (NOLOCK),
		#dpt dpt ,
		#sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.setdepot_id = dpt.id
		AND s.setdepot_id=c.id AND c.d_type IN (2,3,4,5,6,7,8,9,11,82,92,93)
        AND s.sure > 0
		AND s.sure_date < @filter_enddate
GROUP BY clt.id, s.setdepot_id;
            --跨区调拨收货
INSERT  INTO #table_jh(jh_nums,jh_price,jh_cost,clothing_id,depot_id)
SELECT SUM(ssub.nums)jh_nums,
        SUM(ssub.nums * ssub.s_price) jh_price,
        SUM(ssub.nums * ssub.j_cost) jh_cost,
        clt.id,
        s.depot_id
FROM    dbo.u_msell s(NOLOCK),
        dbo.u_msellsub ssub(NOLOCK),
        dbo.b_clothing clt(NOLOCK),
		dbo.b_depot c (NOLOCK),
		#dpt dpt ,
		#sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.depot_id = dpt.id
		AND s.depot_id=c.id AND c.d_type IN (2,3,4,5,6,7,8,9,11,82,92,93)
        AND s.get_sure > 0
		AND s.getsure_date < @filter_enddate
GROUP BY clt.id, s.depot_id;
            --跨区调拨发货
INSERT  INTO #table_jh(jh_nums,jh_price,jh_cost,clothing_id,depot_id)
SELECT  -SUM(ssub.nums)jh_nums,
        -SUM(ssub.nums * ssub.s_price) jh_price,
        -SUM(ssub.nums * ssub.j_cost) jh_cost,
        clt.id,
        s.setdepot_id
FROM    dbo.u_msell s(NOLOCK),
        dbo.u_msellsub ssub(NOLOCK),
        dbo.b_clothing clt(NOLOCK),
		dbo.b_depot c (NOLOCK),
		#dpt dpt ,
		#sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.setdepot_id = dpt.id
		AND s.setdepot_id=c.id AND c.d_type IN (2,3,4,5,6,7,8,9,11,82,92,93)
        AND s.sure > 0
		AND s.sure_date < @filter_enddate
GROUP BY clt.id, s.setdepot_id;

INSERT INTO #table(lnums,lj_cost,lx_price,clothing_id,depot_id)
SELECT  SUM(a.jh_nums) jh_nums ,
        SUM(a.jh_cost) jh_cost ,
        SUM(a.jh_price) jh_price ,
        a.clothing_id ,
        a.depot_id 
        FROM #table_jh a
        GROUP BY a.clothing_id,a.depot_id;");

            // These rows fill only the bjh columns, so the lnums INSERT above (which runs first)
            // is unaffected by them. The closing INSERT here sums bjh across every #table_jh row.
            // Keys that had jh rows only give bj values of NULL, and #table_all's sums absorb
            // them.
            builder.Sql.AppendLine(@"
            --入库单
INSERT  INTO #table_jh(bjh_nums,bjh_price,bjh_cost,clothing_id,depot_id)
SELECT  SUM(ssub.nums) jh_nums ,
        SUM(ssub.nums * ssub.s_price) jh_price,
        SUM(ssub.nums * ssub.j_cost) jh_cost,
        clt.id,
	    s.depot_id
FROM    dbo.u_indepot s (NOLOCK),
        dbo.u_indepotsub ssub (NOLOCK),
        dbo.b_clothing clt (NOLOCK),
		dbo.b_depot c (NOLOCK),
        #dpt dpt ,
        #sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.depot_id = dpt.id
		AND s.depot_id=c.id AND c.d_type IN (0,1,10,80,81,90,91)
        AND s.sure > 0
        AND s.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY clt.id,s.depot_id;
            --商品退厂
INSERT  INTO #table_jh(bjh_nums,bjh_price,bjh_cost,clothing_id,depot_id)
SELECT  -SUM(ssub.nums) jh_nums ,
        -SUM(ssub.nums * ssub.s_price) jh_price,
        -SUM(ssub.nums * ssub.j_cost) jh_cost,
        clt.id,
	    s.depot_id
FROM    dbo.u_outdepot s (NOLOCK),
        dbo.u_outdepotsub ssub (NOLOCK),
        dbo.b_clothing clt (NOLOCK),
		dbo.b_depot c (NOLOCK),
        #dpt dpt ,
        #sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.depot_id = dpt.id
		AND s.depot_id=c.id AND c.d_type IN (0,1,10,80,81,90,91)
        AND s.sure > 0
        AND s.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY clt.id,s.depot_id;

--发货收货
INSERT  INTO #table_jh(bjh_nums,bjh_price,bjh_cost,clothing_id,depot_id)
SELECT SUM(ssub.nums) jh_nums,
        SUM(ssub.nums * ssub.s_price) jh_price,
        SUM(ssub.nums * ssub.j_cost) jh_cost,
        clt.id,
        s.depot_id
FROM    dbo.u_sell s(NOLOCK),
        dbo.u_sellsub ssub(NOLOCK),
        dbo.b_clothing clt(NOLOCK),
		dbo.b_depot c (NOLOCK),
		#dpt dpt ,
		#sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.depot_id = dpt.id
		AND s.depot_id=c.id AND c.d_type IN (2,3,4,5,6,7,8,9,11,82,92,93)
        AND s.get_sure > 0
        AND s.getsure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY clt.id, s.depot_id;
            --退货发货
INSERT  INTO #table_jh(bjh_nums,bjh_price,bjh_cost,clothing_id,depot_id)
SELECT  -SUM(ssub.nums)jh_nums,
        -SUM(ssub.nums * ssub.s_price) jh_price,
        -SUM(ssub.nums * ssub.j_cost) jh_cost,
        clt.id,
        s.setdepot_id
FROM    dbo.u_outindentset s(NOLOCK),
        dbo.u_outindentsetsub ssub(NOLOCK),
        dbo.b_clothing clt(NOLOCK),
		dbo.b_depot c (NOLOCK),
		#dpt dpt ,
		#sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.setdepot_id = dpt.id
		AND s.setdepot_id=c.id AND c.d_type IN (2,3,4,5,6,7,8,9,11,82,92,93)
        AND s.sure > 0
        AND s.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY clt.id, s.setdepot_id;
            --仓店调拨收货
INSERT  INTO #table_jh(bjh_nums,bjh_price,bjh_cost,clothing_id,depot_id)
SELECT SUM(ssub.nums)jh_nums,
        SUM(ssub.nums * ssub.s_price) jh_price,
        SUM(ssub.nums * ssub.j_cost) jh_cost,
        clt.id,
        s.depot_id
FROM    dbo.u_move s(NOLOCK),
        dbo.u_movesub ssub(NOLOCK),
        dbo.b_clothing clt(NOLOCK),
		dbo.b_depot c (NOLOCK),
		#dpt dpt ,
		#sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.depot_id = dpt.id
		AND s.depot_id=c.id AND c.d_type IN (2,3,4,5,6,7,8,9,11,82,92,93)
        AND s.get_sure > 0
        AND s.getsure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY clt.id, s.depot_id;
			--仓店调拨发货
INSERT  INTO #table_jh(bjh_nums,bjh_price,bjh_cost,clothing_id,depot_id)
SELECT  -SUM(ssub.nums)jh_nums,
        -SUM(ssub.nums * ssub.s_price) jh_price,
        -SUM(ssub.nums * ssub.j_cost) jh_cost,
        clt.id,
        s.setdepot_id
FROM    dbo.u_move s(NOLOCK),
        dbo.u_movesub ssub(NOLOCK),
        dbo.b_clothing clt(NOLOCK),
		dbo.b_depot c (NOLOCK),
		#dpt dpt ,
		#sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.setdepot_id = dpt.id
		AND s.setdepot_id=c.id AND c.d_type IN (2,3,4,5,6,7,8,9,11,82,92,93)
        AND s.sure > 0
		AND s.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY clt.id, s.setdepot_id;
            --跨区调拨收货
INSERT  INTO #table_jh(bjh_nums,bjh_price,bjh_cost,clothing_id,depot_id)
SELECT SUM(ssub.nums)jh_nums,
        SUM(ssub.nums * ssub.s_price) jh_price,
        SUM(ssub.nums * ssub.j_cost) jh_cost,
        clt.id,
        s.depot_id
FROM    dbo.u_msell s(NOLOCK),
        dbo.u_msellsub ssub(NOLOCK),
        dbo.b_clothing clt(NOLOCK),
		dbo.b_depot c (NOLOCK),
		#dpt dpt ,
		#sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.depot_id = dpt.id
		AND s.depot_id=c.id AND c.d_type IN (2,3,4,5,6,7,8,9,11,82,92,93)
        AND s.get_sure > 0
		AND s.getsure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY clt.id, s.depot_id;
            --跨区调拨发货
INSERT  INTO #table_jh(bjh_nums,bjh_price,bjh_cost,clothing_id,depot_id)
SELECT  -SUM(ssub.nums)jh_nums,
        -SUM(ssub.nums * ssub.s_price) jh_price,
        -SUM(ssub.nums * ssub.j_cost) jh_cost,
        clt.id,
        s.setdepot_id
FROM    dbo.u_msell s(NOLOCK),
        dbo.u_msellsub ssub(NOLOCK),
        dbo.b_clothing clt(NOLOCK),
		dbo.b_depot c (NOLOCK),
		#dpt dpt ,
		#sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.setdepot_id = dpt.id
		AND s.setdepot_id=c.id AND c.d_type IN (2,3,4,5,6,7,8,9,11,82,92,93)
        AND s.sure > 0
		AND s.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY clt.id, s.setdepot_id;

INSERT INTO #table(bjnums,bjj_cost,bjx_price,clothing_id,depot_id)
SELECT  SUM(a.bjh_nums) jh_nums ,
        SUM(a.bjh_cost) jh_cost ,
        SUM(a.bjh_price) jh_price ,
        a.clothing_id ,
        a.depot_id 
        FROM #table_jh a
        GROUP BY a.clothing_id,a.depot_id");

            // The grouping into #table_all is the same as in GetWeeklyReport. After it, each
            // clothing_id and depot_id pair has exactly one row. A measure group that no block
            // filled for a key stays NULL there, and the final per-depot SUM passes that NULL
            // through only when every key of the depot is NULL.
            builder.Sql.AppendLine(@"
SELECT  SUM(f.bxnums) bxnums,       --本销数量
	    SUM(f.bxj_cost) bxj_cost,	  --本销成本金额
	    SUM(f.bxfcalcsums) bxfcalcsums,  --本销销售金额
	    SUM(f.bxx_price) bxx_price,	  --本销吊牌金额

	    SUM(f.sxnums) sxnums,	      --上销数量
	    SUM(f.sxj_cost) sxj_cost,	  --上销成本金额
	    SUM(f.sxfcalcsums) sxfcalcsums,  --上销销售金额
	    SUM(f.sxx_price) sxx_price,	  --上销吊牌金额

	    SUM(f.txnums) txnums,		  --同销数量
	    SUM(f.txj_cost) txj_cost,	  --同销成本金额
	    SUM(f.txfcalcsums) txfcalcsums,  --同销销售金额
	    SUM(f.txx_price) txx_price,	  --同销吊牌金额

	    SUM(f.txxnums) txxnums,	  --同下销数量
	    SUM(f.txxj_cost) txxj_cost,	  --同下销成本金额
	    SUM(f.txxfcalcsums) txxfcalcsums, --同下销销售金额
	    SUM(f.txxx_price) txxx_price,	  --同下销吊牌金额

	    SUM(f.txxxnums) txxxnums,	  --同下下销数量
	    SUM(f.txxxj_cost) txxxj_cost,	  --同下下销成本金额
	    SUM(f.txxxfcalcsums) txxxfcalcsums,--同下下销销售金额
	    SUM(f.txxxx_price) txxxx_price,  --同下下销吊牌金额

	    SUM(f.bknums) bknums,	      --本库数量
	    SUM(f.bkx_price) bkx_price,	  --本库吊牌
	    SUM(f.bkj_cost) bkj_cost,     --本库成本

	    SUM(f.lnums) lnums,	      --累数量
	    SUM(f.lj_cost) lj_cost,	  --累成本金额
	    SUM(f.lx_price) lx_price,     --累金额

	    SUM(f.bjnums) bjnums,	      --本进数量
	    SUM(f.bjj_cost) bjj_cost,	  --本进成本金额
	    SUM(f.bjx_price) bjx_price,    --本进金额

	    SUM(f.tknums) tknums,	      --同库数量
	    SUM(f.tkx_price) tkx_price,	  --同库吊牌
	    SUM(f.tkj_cost) tkj_cost,     --同库成本

        f.clothing_id,
        f.depot_id
INTO    #table_all
FROM    (SELECT SUM(bxnums) bxnums,       --本销数量
	            SUM(bxj_cost) bxj_cost,	  --本销成本金额
	            SUM(bxfcalcsums) bxfcalcsums,  --本销销售金额
	            SUM(bxx_price) bxx_price,	  --本销吊牌金额

	            SUM(sxnums) sxnums,	      --上销数量
	            SUM(sxj_cost) sxj_cost,	  --上销成本金额
	            SUM(sxfcalcsums) sxfcalcsums,  --上销销售金额
	            SUM(sxx_price) sxx_price,	  --上销吊牌金额

	            SUM(txnums) txnums,		  --同销数量
	            SUM(txj_cost) txj_cost,	  --同销成本金额
	            SUM(txfcalcsums) txfcalcsums,  --同销销售金额
	            SUM(txx_price) txx_price,	  --同销吊牌金额

	            SUM(txxnums) txxnums,	  --同下销数量
	            SUM(txxj_cost) txxj_cost,	  --同下销成本金额
	            SUM(txxfcalcsums) txxfcalcsums, --同下销销售金额
	            SUM(txxx_price) txxx_price,	  --同下销吊牌金额

	            SUM(txxxnums) txxxnums,	  --同下下销数量
	            SUM(txxxj_cost) txxxj_cost,	  --同下下销成本金额
	            SUM(txxxfcalcsums) txxxfcalcsums,--同下下销销售金额
	            SUM(txxxx_price) txxxx_price,  --同下下销吊牌金额

	            SUM(bknums) bknums,	      --本库数量
	            SUM(bkx_price) bkx_price,	  --本库吊牌
	            SUM(bkj_cost) bkj_cost,     --本库成本

	            SUM(lnums) lnums,	      --累数量
	            SUM(lj_cost) lj_cost,	  --累成本金额
	            SUM(lx_price) lx_price,     --累金额

	            SUM(bjnums) bjnums,	      --本进数量
	            SUM(bjj_cost) bjj_cost,	  --本进成本金额
	            SUM(bjx_price) bjx_price,    --本进金额

	            SUM(tknums) tknums,	      --同库数量
	            SUM(tkx_price) tkx_price,	  --同库吊牌
	            SUM(tkj_cost) tkj_cost,     --同库成本

                clothing_id,
                depot_id
           FROM #table a
           GROUP BY a.clothing_id,a.depot_id
        ) f
GROUP BY f.clothing_id,f.depot_id;");

            // Items are summed over whole depots here. Rows are numbered by depotid after
            // grouping. Two b_depot rows that share a depotid but differ in s_name or helpid would
            // appear as separate rows with consecutive numbers in no set order.
            builder.Sql.AppendLine(@"
select  ROW_NUMBER() OVER (ORDER BY c.depotid) AS xuhao,
        SUM(a.bxnums) bxnums,       --本销数量
	    SUM(a.bxj_cost) bxj_cost,	  --本销成本金额
	    SUM(a.bxfcalcsums) bxfcalcsums,  --本销销售金额
	    SUM(a.bxx_price) bxx_price,	  --本销吊牌金额

	    SUM(a.sxnums) sxnums,	      --上销数量
	    SUM(a.sxj_cost) sxj_cost,	  --上销成本金额
	    SUM(a.sxfcalcsums) sxfcalcsums,  --上销销售金额
	    SUM(a.sxx_price) sxx_price,	  --上销吊牌金额

	    SUM(a.txnums) txnums,		  --同销数量
	    SUM(a.txj_cost) txj_cost,	  --同销成本金额
	    SUM(a.txfcalcsums) txfcalcsums,  --同销销售金额
	    SUM(a.txx_price) txx_price,	  --同销吊牌金额

	    SUM(a.txxnums) txxnums,	  --同下销数量
	    SUM(a.txxj_cost) txxj_cost,	  --同下销成本金额
	    SUM(a.txxfcalcsums) txxfcalcsums, --同下销销售金额
	    SUM(a.txxx_price) txxx_price,	  --同下销吊牌金额

	    SUM(a.txxxnums) txxxnums,	  --同下下销数量
	    SUM(a.txxxj_cost) txxxj_cost,	  --同下下销成本金额
	    SUM(a.txxxfcalcsums) txxxfcalcsums,--同下下销销售金额
	    SUM(a.txxxx_price) txxxx_price,  --同下下销吊牌金额

	    SUM(a.bknums) bknums,	      --本库数量
	    SUM(a.bkx_price) bkx_price,	  --本库吊牌
	    SUM(a.bkj_cost) bkj_cost,     --本库成本

	    SUM(a.lnums) lnums,	      --累数量
	    SUM(a.lj_cost) lj_cost,	  --累成本金额
	    SUM(a.lx_price) lx_price,     --累金额

	    SUM(a.bjnums) bjnums,	      --本进数量
	    SUM(a.bjj_cost) bjj_cost,	  --本进成本金额
	    SUM(a.bjx_price) bjx_price,    --本进金额

	    SUM(a.tknums) tknums,	      --同库数量
	    SUM(a.tkx_price) tkx_price,	  --同库吊牌
	    SUM(a.tkj_cost) tkj_cost,     --同库成本

        c.depotid,
        c.s_name as depot_name,
        c.helpid
INTO @@temptable
from #table_all a
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
GROUP BY c.depotid,c.s_name,c.helpid;");

            // As in GetWeeklyReport, the appended blocks run as one batch in one call, so the
            // declared @ts and @sdrq and the session temp tables stay visible from the setup block
            // through the final SELECT.
            builder.Execute(new
            {
                filter_begdate = begindate,
                filter_enddate = enddate
            });
            // The builder's table name is returned after a successful Execute. An exception from
            // Execute passes through to the caller, because nothing here catches it.
            return builder.TableName;
        }
        #endregion
    }
}
