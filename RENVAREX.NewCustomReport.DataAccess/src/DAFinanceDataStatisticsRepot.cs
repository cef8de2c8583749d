/*
 * Builds a finance statistics report for one date range as a single SQL Server batch, runs it with
 * the two dates bound as parameters, and returns the name of the table that receives the result.
 * The batch first trims the depot filter. It then stages payments, shipments, returns, transfers,
 * expenses, retail and stock as sparse rows in #table, with each source filling only its own
 * columns. Those rows are merged per clothing, depot and day into #table_all, where the derived
 * figures are computed. One branch chosen by filter_type then groups #table_all into @@temptable.
 * Each step reads temp tables that earlier steps build, so the appended pieces depend on their
 * order.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.NewCustomReport.DataAccess
{
    /// <summary>
    /// The class has no fields and keeps nothing between calls, because each call to its method
    /// creates its own SqlBuilderEntity. Each temp table it creates (#table, #table_all, #table1,
    /// #qc_kc, #tempbq) is first dropped if it already exists. A repeated run in the same session
    /// therefore starts from empty tables.
    /// </summary>
    public class DAFinanceDataStatisticsRepot
    {
        /// <summary>
        /// Builds the whole statistics batch for the chosen date range and grouping, runs it once,
        /// and returns the result table name.
        /// </summary>
        public string GetFinanceDataStatisticsReport(DbReport db, CloudParamEntity param)
        {
            // Every piece of SQL in this method is appended to this builder's Sql text. The same
            // builder then supplies Execute and TableName at the end. The statements read temp
            // tables that earlier statements create, so they belong in this one builder and must
            // keep the order in which they are appended here.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // The SQL below reads #sty and #dpt but never creates them, so these two calls must
            // run before any of it executes.
            sql.AddPowerStyle(param);
            // Both calls take the same param, so its filters decide which depots and styles every
            // later step sees. Every staging insert, including the stock queries, joins or tests
            // #dpt, so an empty depot set leaves #table with no rows. The payment and expense
            // inserts never touch #sty. An empty style set still leaves those rows, and only
            // groupings that skip b_clothing show them.
            sql.AddPowerDepot(param);

            // Both dates are passed through as text; the SQL compares them with set_date and
            // sure_date, using BETWEEN for the period and < for the opening stock.
            string beg_date = param.Get("filter_begdate").Value;
            // The strings reach the SQL unchanged, so their format must be one SQL Server can
            // compare with every date column tested. Those are set_date in the staging inserts,
            // sure_date2 and sure_date in the stock figures, and sure_date and getsure_date in the
            // in-transit check. The end date bounds both BETWEEN filters inclusively. The
            // in-transit query counts a record whose sure_date is on or before the end date and
            // whose get_sure is 0 or whose getsure_date falls after that date.
            string end_date = param.Get("filter_enddate").Value;

// Depots with states = -1 are removed from #dpt here, so every later step that joins or tests
// against #dpt leaves them out. #table holds one column group per source, and each insert below
// fills only its own columns. sure_date is taken from set_date through CONVERT style 23, which
// drops the time part so figures group by day.
sql.Sql.AppendLine(@"
DELETE #dpt WHERE id IN(SELECT id FROM dbo.b_depot WHERE states=-1)

IF OBJECT_ID('tempdb..#table') <> 0 DROP TABLE #table; 
IF OBJECT_ID('tempdb..#table_all') <> 0 DROP TABLE #table_all;

CREATE TABLE #table
(
    fhnums INT,       --期间发货
	fhx_price NUMERIC(18, 2),--期间发货吊牌金额

	thnums INT,	      --期间退货
	thx_price NUMERIC(18, 2),--期间退货吊牌金额

	sjnums INT,	      --实际发货
	sjx_price NUMERIC(18, 2),--实际发货吊牌金额

	drnums INT,		  --调入数量
	drx_price NUMERIC(18, 2),--调入吊牌金额

	dcnums INT,	  --调出数量
	dcx_price NUMERIC(18, 2),--调出销吊牌金额

	lsnums INT,	  --期间零售数量
	lsx_price NUMERIC(18, 2),   --期间零售吊牌金额
	lsce_price NUMERIC(18, 2),--期间零售调价差额
	lszk_price NUMERIC(18, 2),  --期间零售折扣金额
	lsq_price NUMERIC(18, 2),   --期间零售券金额
	lsj_cost NUMERIC(18, 2),    --期间零售销售成本
	lsfcalcsums NUMERIC(18, 2), --期间零售实销金额
    lss_price NUMERIC(18, 2),   --期间零售结算金额

    hk_price NUMERIC(18, 2),   --实际回款

	kcnums INT,	      --库存数量
	kcx_price NUMERIC(18, 2),	 --库存吊牌金额
	kcj_cost NUMERIC(18, 2),     --库存成本金额

	skfy_price NUMERIC(18, 2),	 --收款费用金额
	fkfy_price NUMERIC(18, 2),	 --付款费用金额
	lr_price NUMERIC(18, 2),     --利润

    sure_date DATE,  --登账日期    

	style_id VARCHAR(50),
    clothing_id VARCHAR(50),
    depot_id VARCHAR(50)
);");

// Payments received are keyed by merchant and credited to the lowest-id depot of that merchant in
// #dpt, with d_type 0 and a confirmed sure. These rows have no clothing_id, as do the expense rows
// below. Any grouping that inner-joins b_clothing therefore drops them. Returns and transfers-out
// are attributed to setdepot_id, and transfers-in to depot_id. Transfers-in count only when
// get_sure > 0, transfers-out when sure > 0. Expenses use d_type 0 for receipts and 1 for
// payments.
sql.Sql.AppendLine(@"
            --实际回款（结算方收款凭证已收）
INSERT INTO #table(hk_price,sure_date,depot_id)
SELECT  SUM(s.yssums) hk_price,CONVERT(varchar(100), s.set_date, 23),
        m.id
FROM    dbo.u_certmch s(NOLOCK),
		(SELECT b.merchant_id,MIN(b.id) id FROM dbo.b_depot b(NOLOCK),#dpt d WHERE b.id=d.id GROUP BY b.merchant_id) m
WHERE   s.merchant_id=m.merchant_id
		AND s.d_type=0
        AND s.sure > 0
        AND s.set_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY m.id,CONVERT(varchar(100), s.set_date, 23);
            --期间发货（发货单）
INSERT INTO #table(fhnums,fhx_price,sure_date,clothing_id,depot_id)
SELECT SUM(ssub.nums) fhnums,
        SUM(ssub.nums * a.x_price) fhx_price,CONVERT(varchar(100), s.set_date, 23),
        clt.id,
        s.depot_id
FROM    dbo.u_sell s(NOLOCK),
        dbo.u_sellsub ssub(NOLOCK),
        dbo.b_clothing clt(NOLOCK),
        dbo.b_style a(NOLOCK),
		#dpt dpt ,
		#sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
		AND clt.style_id=a.id
        AND s.depot_id = dpt.id
        AND s.sure > 0
        AND s.set_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY clt.id, s.depot_id,CONVERT(varchar(100), s.set_date, 23);
            --期间退货（退货发货单）
INSERT INTO #table(thnums,thx_price,sure_date,clothing_id,depot_id)
SELECT SUM(ssub.nums) thnums,
        SUM(ssub.nums * a.x_price) thx_price,CONVERT(varchar(100), s.set_date, 23),
        clt.id,
        s.setdepot_id
FROM    dbo.u_outindentset s(NOLOCK),
        dbo.u_outindentsetsub ssub(NOLOCK),
        dbo.b_clothing clt(NOLOCK),
        dbo.b_style a(NOLOCK),
		#dpt dpt ,
		#sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
		AND clt.style_id=a.id
        AND s.setdepot_id = dpt.id
        AND s.sure > 0
        AND s.set_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY clt.id, s.setdepot_id,CONVERT(varchar(100), s.set_date, 23);
            --调入（仓店调拨收货，跨区调拨收货）
INSERT INTO #table(drnums,drx_price,sure_date,clothing_id,depot_id)
(SELECT  SUM(ssub.nums) drnums,
        SUM(ssub.nums * a.x_price) drx_price,CONVERT(varchar(100), s.set_date, 23),
        clt.id,
        s.depot_id
FROM    dbo.u_move s(NOLOCK),
        dbo.u_movesub ssub(NOLOCK),
        dbo.b_clothing clt(NOLOCK),
        dbo.b_style a(NOLOCK),
		#dpt dpt ,
		#sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
		AND clt.style_id=a.id
        AND s.depot_id = dpt.id
        AND s.get_sure > 0
        AND s.set_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY clt.id, s.depot_id,CONVERT(varchar(100), s.set_date, 23)
UNION ALL
SELECT  SUM(ssub.nums) drnums,
        SUM(ssub.nums * a.x_price) drx_price,CONVERT(varchar(100), s.set_date, 23),
        clt.id,
        s.depot_id
FROM    dbo.u_msell s(NOLOCK),
        dbo.u_msellsub ssub(NOLOCK),
        dbo.b_clothing clt(NOLOCK),
        dbo.b_style a(NOLOCK),
		#dpt dpt ,
		#sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
		AND clt.style_id=a.id
        AND s.depot_id = dpt.id
        AND s.get_sure > 0
        AND s.set_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY clt.id, s.depot_id,CONVERT(varchar(100), s.set_date, 23))
            --调出（仓店调拨发货，跨区调拨发货）
INSERT INTO #table(dcnums,dcx_price,s.sure_date,clothing_id,depot_id)
(SELECT  SUM(ssub.nums) dcnums,
        SUM(ssub.nums * a.x_price) dcx_price,CONVERT(varchar(100), s.set_date, 23),
        clt.id,
        s.setdepot_id
FROM    dbo.u_move s(NOLOCK),
        dbo.u_movesub ssub(NOLOCK),
        dbo.b_clothing clt(NOLOCK),
        dbo.b_style a(NOLOCK),
		#dpt dpt ,
		#sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
		AND clt.style_id=a.id
        AND s.setdepot_id = dpt.id
        AND s.sure > 0
        AND s.set_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY clt.id, s.setdepot_id,CONVERT(varchar(100), s.set_date, 23)
UNION ALL
SELECT  SUM(ssub.nums) dcnums,
        SUM(ssub.nums * a.x_price) dcx_price,CONVERT(varchar(100), s.set_date, 23),
        clt.id,
        s.setdepot_id
FROM    dbo.u_msell s(NOLOCK),
        dbo.u_msellsub ssub(NOLOCK),
        dbo.b_clothing clt(NOLOCK),
        dbo.b_style a(NOLOCK),
		#dpt dpt ,
		#sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
		AND clt.style_id=a.id
        AND s.setdepot_id = dpt.id
        AND s.sure > 0
        AND s.set_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY clt.id, s.setdepot_id,CONVERT(varchar(100), s.set_date, 23));
            --费用金额（店铺收款凭证）
INSERT INTO #table(skfy_price,s.sure_date,depot_id)
SELECT  SUM(s.yssums) skfy_price,CONVERT(varchar(100), s.set_date, 23),
        s.depot_id
FROM    dbo.u_certdpt s(NOLOCK),
		#dpt dpt 
WHERE   s.depot_id = dpt.id
        AND s.d_type=0
        AND s.sure > 0
        AND s.set_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY s.depot_id,CONVERT(varchar(100), s.set_date, 23);
            --费用金额（店铺付款凭证）
INSERT INTO #table(fkfy_price,s.sure_date,depot_id)
SELECT  SUM(s.yssums) fkfy_price,CONVERT(varchar(100), s.set_date, 23),
        s.depot_id
FROM    dbo.u_certdpt s(NOLOCK),
		#dpt dpt 
WHERE   s.depot_id = dpt.id
        AND s.d_type=1
        AND s.sure > 0
        AND s.set_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY s.depot_id,CONVERT(varchar(100), s.set_date, 23);");

// Retail is staged per receipt code so coupon value can be split across a receipt's lines. Only
// receipts that have a nonzero payment row with skfs_id '2007' go in first. Their lsq_price is
// that payment amount times the line's share of the receipt total spsums. For example, a 50 coupon
// on a 500 receipt with 200 of this clothing gives 20. A missing or zero spsums yields 0, and
// NULLIF turns that into NULL. The MERGE then adds every other receipt line with a NULL coupon
// amount, matching on code, clothing and depot. It must run after the coupon insert; otherwise
// those lines would enter without coupon values and be inserted twice. The MERGE source carries
// each receipt's set_date as its sure_date.
sql.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#table1') <> 0 DROP TABLE #table1; 
CREATE TABLE #table1
(
	code VARCHAR(50),
    lsnums INT,	  --期间零售数量
	lsx_price NUMERIC(18, 2),   --期间零售吊牌金额
	lsce_price NUMERIC(18, 2),--期间零售调价差额
	lszk_price NUMERIC(18, 2),  --期间零售折扣金额
	lsq_price NUMERIC(18, 2),   --期间零售券金额
	lsj_cost NUMERIC(18, 2),    --期间零售销售成本
	lsfcalcsums NUMERIC(18, 2), --期间零售实销金额
    lss_price NUMERIC(18, 2),   --期间零售结算金额
    sure_date DATE,             --登账日期  
	clothing_id VARCHAR(50),
    depot_id VARCHAR(50)
);INSERT #table1(code,lsnums,lsx_price,lsce_price,lszk_price,lsq_price,lsj_cost,lsfcalcsums,lss_price,sure_date,clothing_id,depot_id)
SELECT s.code,SUM(ssub.nums) AS lsnums,
       SUM(ssub.nums * a.x_price) AS lsx_price,
	   SUM(ssub.nums * (a.x_price - ssub.x_price)) AS lsce_price,
       SUM(ssub.nums * a.x_price * (1 - ssub.discount)) AS lszk_price,
       NULLIF(CASE WHEN MAX(isnull(s.spsums,0))=0 THEN 0 else 
	   CAST((MAX(skfs.sums) * (SUM(ssub.nums*ssub.s_price)/MAX(s.spsums))) AS DECIMAL(18,2))
	   END,0) AS lsq_price,
	   SUM(ssub.nums * a.j_cost) AS lsj_cost,
       SUM(ssub.nums * ssub.fcalcprice) AS lsfcalcsums,
       SUM(ssub.nums * ssub.s_price) AS lss_price,CONVERT(varchar(100), s.set_date, 23),
	   clt.id,
	   s.depot_id
FROM dbo.u_retail AS s (NOLOCK),
     dbo.u_retailsub AS ssub (NOLOCK),
	 dbo.u_retailskfs AS skfs(NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     dbo.b_style a(NOLOCK),
     #dpt dpt ,
     #sty sty
WHERE s.id = ssub.code AND s.id=skfs.code AND skfs.skfs_id='2007' AND ISNULL(skfs.sums,0)<>0
      AND ssub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND clt.style_id=a.id
      AND s.depot_id = dpt.id
      AND s.sure > 0
      AND s.set_date BETWEEN @filter_begdate AND @filter_enddate
	  GROUP BY s.code,clt.id,s.depot_id,CONVERT(varchar(100), s.set_date, 23);
MERGE #table1 AS aa
USING(SELECT s.code,SUM(ssub.nums) AS lsnums,
       SUM(ssub.nums * a.x_price) AS lsx_price,
	   SUM(ssub.nums * (a.x_price - ssub.x_price)) AS lsce_price,
       SUM(ssub.nums * a.x_price * (1 - ssub.discount)) AS lszk_price,
       NULL AS lsq_price,
	   SUM(ssub.nums * a.j_cost) AS lsj_cost,
       SUM(ssub.nums * ssub.fcalcprice) AS lsfcalcsums,
       SUM(ssub.nums * ssub.s_price) AS lss_price,
	   CONVERT(varchar(100), s.set_date, 23) AS sure_date,
	   clt.id AS clothing_id,
	   s.depot_id
FROM dbo.u_retail AS s (NOLOCK),
     dbo.u_retailsub AS ssub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     dbo.b_style a(NOLOCK),
     #dpt dpt ,
     #sty sty
WHERE s.id = ssub.code 
      AND ssub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND clt.style_id=a.id
      AND s.depot_id = dpt.id
      AND s.sure > 0
      AND s.set_date BETWEEN @filter_begdate AND @filter_enddate
	  GROUP BY s.code,clt.id,s.depot_id,CONVERT(varchar(100), s.set_date, 23)
	  )bb ON aa.code=bb.code AND aa.clothing_id=bb.clothing_id AND aa.depot_id=bb.depot_id
	  WHEN NOT MATCHED THEN INSERT (code,lsnums,lsx_price,lsce_price,lszk_price,lsq_price,lsj_cost,lsfcalcsums,lss_price,sure_date,clothing_id,depot_id)
	  VALUES(code,lsnums,lsx_price,lsce_price,lszk_price,lsq_price,lsj_cost,lsfcalcsums,lss_price,sure_date,clothing_id,depot_id);
INSERT INTO #table(lsnums,lsx_price,lsce_price,lszk_price,lsq_price,lsj_cost,lsfcalcsums,lss_price,sure_date,clothing_id,depot_id)
SELECT SUM(lsnums) AS lsnums,
       SUM(lsx_price) AS lsx_price,
	   SUM(lsce_price) AS lsce_price,
       SUM(lszk_price) AS lszk_price,
       SUM(lsq_price) AS lsq_price,
	   SUM(lsj_cost) AS lsj_cost,
       SUM(lsfcalcsums) AS lsfcalcsums,
       SUM(lss_price) AS lss_price,sure_date,
	  clothing_id,depot_id 
	  FROM #table1 
	  GROUP BY clothing_id,depot_id,sure_date;
");

// Closing stock is opening stock plus the period's movements, with io_type giving each record's
// sign. The opening figure uses sure_date2 strictly before the begin date, while the period uses
// sure_date within the range. The opening MERGE adds rows for clothing that had no movement in the
// period. It joins b_depot, so opening rows for depot ids absent from b_depot are dropped. The
// in-transit MERGE fills the zt columns, but the final insert reads only the opening and period
// columns. Stock rows carry no sure_date.
sql.Sql.AppendLine(@"
if object_id('tempdb..#qc_kc')<>0 drop table #qc_kc;
--计算期初
select a.depot_id,a.clothing_id,sum(a.io_type*a.nums) as nums,sum(a.io_type*a.nums*c.x_price) as qcx_price,sum(a.io_type*a.nums*c.j_cost) as qcj_cost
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
	SELECT a.formtype,a.depot_id,a.clothing_id,a.io_type,a.nums,c.x_price,c.j_cost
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

insert into #table(kcnums,kcx_price,kcj_cost,clothing_id,depot_id)
SELECT isnull(qc_kc,0)+isnull(qm_kc2,0) as qm_kc,isnull(qcx_price,0)+isnull(qmx_price2,0) as qmx_price,isnull(qcj_cost,0)+isnull(qmj_cost2,0) as qmj_cost,a.clothing_id,a.depot_id
FROM #tempbq a
");


// Each source insert above fills only its own columns and leaves the rest NULL, so grouping by
// clothing, depot and date merges those sparse rows into one. sjnums is shipped minus returned,
// and a zero result becomes NULL. fy_price is payments minus receipts (fkfy - skfy). lr_price is
// net retail sales minus retail cost minus fy_price. For example, sales 1000, cost 600, payments
// 150 and receipts 50 give fy 100 and profit 300. lrl is only a placeholder here; each grouping
// below recomputes it from the summed values. The discount comes from brands with looksub code
// '1000' and states 1, taking the largest merchant discount per clothing and depot. The closing
// UPDATE gives every row whose sure_date is NULL the latest date in #table_all. Those are the
// stock rows. Date-based groupings therefore report them on
// the last date present.
sql.Sql.AppendLine(@"
         SELECT SUM(a.fhnums) fhnums,       --期间发货数量
	            SUM(a.fhx_price) fhx_price,	  --期间发货吊牌金额

                MAX(b.p_bh_dis) discount,	  --折扣

	            SUM(a.thnums) thnums,	      --期间退货数量
	            SUM(a.thx_price) thx_price,	  --期间退货吊牌金额

				NULLIF(SUM(ISNULL(a.fhnums,0))-SUM(ISNULL(a.thnums,0)),0) sjnums,		  --实际发货数量
	            NULLIF(SUM(ISNULL(a.fhx_price,0))-SUM(ISNULL(a.thx_price,0)),0) sjx_price,--实际发货吊牌金额

	            SUM(a.drnums) drnums,	  --调入数量
	            SUM(a.drx_price) drx_price,  --调入吊牌金额

	            SUM(a.dcnums) dcnums,	  --调出数量
	            SUM(a.dcx_price) dcx_price,	  --调出吊牌金额

	            SUM(a.lsnums) lsnums,	      --期间零售数量
	            SUM(a.lsx_price) lsx_price,   --期间零售吊牌金额
	            SUM(a.lsce_price) lsce_price, --期间零售调价差额
                SUM(a.lszk_price) lszk_price, --期间零售折扣金额
	            SUM(a.lsq_price) lsq_price,   --期间零售券金额
	            SUM(a.lsj_cost) lsj_cost,     --期间零售销售成本
	            SUM(a.lsfcalcsums) lsfcalcsums, --期间零售实销金额
	            SUM(a.lss_price) lss_price, --期间零售结算金额

	            SUM(a.hk_price) hk_price, --期间零售结算金额

	            SUM(a.kcnums) kcnums,	      --库存数量
	            SUM(a.kcx_price) kcx_price,	  --库存吊牌
	            SUM(a.kcj_cost) kcj_cost,     --库存成本

                NULLIF(SUM(ISNULL(a.fkfy_price,0))-SUM(ISNULL(a.skfy_price,0)),0) fy_price,		  --费用金额
	            NULLIF(SUM(ISNULL(a.lsfcalcsums,0))-SUM(ISNULL(a.lsj_cost,0))-(SUM(ISNULL(a.fkfy_price,0))-SUM(ISNULL(a.skfy_price,0))),0) lr_price,--利润
                0 lrl,--利润率
                
                a.sure_date,
                a.clothing_id,
                a.depot_id
           INTO #table_all
           FROM #table a
           LEFT JOIN (SELECT MAX(b.p_bh_dis) as p_bh_dis,d.id AS clothing_id,e.id AS depot_id
           FROM dbo.b_looksub a
           LEFT JOIN b_merchantdis b ON a.id=b.brand_id 
           INNER JOIN dbo.b_style c ON a.id=c.brand_id 
           INNER JOIN dbo.b_clothing d ON c.id=d.style_id
           INNER JOIN dbo.b_depot e ON b.code=e.merchant_id
           INNER JOIN #sty sty ON c.id=sty.id
           INNER JOIN #dpt dpt ON e.id=dpt.id
           WHERE a.code='1000' AND a.states = 1
           GROUP BY d.id,e.id) b ON a.clothing_id=b.clothing_id AND a.depot_id=b.depot_id
           GROUP BY a.clothing_id,a.depot_id,a.sure_date;

           update #table_all set sure_date=(select MAX(sure_date) from #table_all) where sure_date is null
");

            // filter_type is compared as an exact string, and each branch writes its own SELECT
            // INTO @@temptable. A value that matches none of the branches adds no final select.
            if (param.Get("filter_type").Value == "按货号")
            {
// This branch groups by depot and by individual clothing together with its style attributes, so
// each output row is one clothing item in one depot. Rows are numbered by depot code, then style
// code, and items that share both have no defined order among themselves. The inner joins to
// b_clothing, b_style and b_depot drop every #table_all row with no clothing_id. As a result,
// hk_price and fy_price come out NULL here, and lr_price carries no expense deduction. lrl is
// summed profit over summed net retail sales: profit 300 on sales 1000 gives 0.3, and zero sales
// gives 0, which NULLIF turns into NULL.
sql.Sql.AppendLine(@"
select  ROW_NUMBER() OVER (ORDER BY c.depotid,b.styleid) AS xuhao,
        SUM(a.fhnums) fhnums,       --期间发货数量
	    SUM(a.fhx_price) fhx_price,	  --期间发货吊牌金额

	    MAX(a.discount) discount,	  --折扣

	    SUM(a.thnums) thnums,	      --期间退货数量
	    SUM(a.thx_price) thx_price,	  --期间退货吊牌金额

	    SUM(a.sjnums) sjnums,		  --实际发货数量
	    SUM(a.sjx_price) sjx_price,--实际发货吊牌金额

	    SUM(a.drnums) drnums,	  --调入数量
	    SUM(a.drx_price) drx_price,  --调入吊牌金额

	    SUM(a.dcnums) dcnums,	  --调出数量
	    SUM(a.dcx_price) dcx_price,	  --调出吊牌金额

	    SUM(a.lsnums) lsnums,	      --期间零售数量
	    SUM(a.lsx_price) lsx_price,   --期间零售吊牌金额
	    SUM(a.lsce_price) lsce_price, --期间零售调价差额
        SUM(a.lszk_price) lszk_price, --期间零售折扣金额
	    SUM(a.lsq_price) lsq_price,   --期间零售券金额
	    SUM(a.lsj_cost) lsj_cost,     --期间零售销售成本
	    SUM(a.lsfcalcsums) lsfcalcsums, --期间零售实销金额
	    SUM(a.lss_price) lss_price, --期间零售结算金额

	    SUM(a.hk_price) hk_price, --期间零售结算金额

	    SUM(a.kcnums) kcnums,	      --库存数量
	    SUM(a.kcx_price) kcx_price,	  --库存吊牌
	    SUM(a.kcj_cost) kcj_cost,     --库存成本

	    SUM(a.fy_price) fy_price,		  --费用金额
	    SUM(a.lr_price) lr_price,--利润
	    NULLIF(CASE WHEN SUM(ISNULL(a.lsfcalcsums,0))=0 THEN 0 ELSE SUM(ISNULL(a.lr_price,0))/SUM(ISNULL(a.lsfcalcsums,0))
                END,0) lrl,--利润率

        c.depotid,
        c.s_name as depot_name,
        clo.clothingid,
        b.styleid,
	    b.s_name as style_name,
	    b.st_dl,
	    b.st_year,
	    b.st_month,
        b.x_price,
        b.j_cost
INTO @@temptable
from #table_all a
INNER JOIN dbo.b_clothing clo on a.clothing_id=clo.id
INNER JOIN dbo.b_style b ON clo.style_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
GROUP BY c.depotid,c.s_name ,clo.clothingid,b.styleid,b.s_name,       b.st_dl,b.st_year,b.st_month,b.x_price,b.j_cost;");
            }
            // Grouping by date alone keeps every row, including payment and expense rows. The
            // undated stock rows fall on the latest date.
            if (param.Get("filter_type").Value == "按登账日期")
            {
// Each output row is one day's totals across all depots and clothing, numbered in date order. The
// stock columns are NULL on every day except the one the stock rows were moved to, because SUM
// over nothing but NULLs yields NULL. If #table_all holds only stock rows, that latest date is
// itself NULL, and all figures land in a single row whose sure_date is NULL. Days with payments or
// expenses show fy_price and the matching deduction inside lr_price.
sql.Sql.AppendLine(@"
select  ROW_NUMBER() OVER (ORDER BY a.sure_date) AS xuhao,
        SUM(a.fhnums) fhnums,       --期间发货数量
	    SUM(a.fhx_price) fhx_price,	  --期间发货吊牌金额

	    MAX(a.discount) discount,	  --折扣

	    SUM(a.thnums) thnums,	      --期间退货数量
	    SUM(a.thx_price) thx_price,	  --期间退货吊牌金额

	    SUM(a.sjnums) sjnums,		  --实际发货数量
	    SUM(a.sjx_price) sjx_price,--实际发货吊牌金额

	    SUM(a.drnums) drnums,	  --调入数量
	    SUM(a.drx_price) drx_price,  --调入吊牌金额

	    SUM(a.dcnums) dcnums,	  --调出数量
	    SUM(a.dcx_price) dcx_price,	  --调出吊牌金额

	    SUM(a.lsnums) lsnums,	      --期间零售数量
	    SUM(a.lsx_price) lsx_price,   --期间零售吊牌金额
	    SUM(a.lsce_price) lsce_price, --期间零售调价差额
        SUM(a.lszk_price) lszk_price, --期间零售折扣金额
	    SUM(a.lsq_price) lsq_price,   --期间零售券金额
	    SUM(a.lsj_cost) lsj_cost,     --期间零售销售成本
	    SUM(a.lsfcalcsums) lsfcalcsums, --期间零售实销金额
	    SUM(a.lss_price) lss_price, --期间零售结算金额

	    SUM(a.hk_price) hk_price, --期间零售结算金额

	    SUM(a.kcnums) kcnums,	      --库存数量
	    SUM(a.kcx_price) kcx_price,	  --库存吊牌
	    SUM(a.kcj_cost) kcj_cost,     --库存成本

	    SUM(a.fy_price) fy_price,		  --费用金额
	    SUM(a.lr_price) lr_price,--利润
	    NULLIF(CASE WHEN SUM(ISNULL(a.lsfcalcsums,0))=0 THEN 0 ELSE SUM(ISNULL(a.lr_price,0))/SUM(ISNULL(a.lsfcalcsums,0))
                END,0) lrl,--利润率

        a.sure_date
INTO @@temptable
from #table_all a
GROUP BY a.sure_date;");
            }
            // This branch groups by depot code and name through an inner join on b_depot, which
            // drops rows for depot ids absent from b_depot. Payment and expense rows carry a depot
            // but no clothing, so they are kept. A merchant's payment total therefore shows up
            // only under the single depot it was credited to, the one with the lowest id in #dpt.
            if (param.Get("filter_type").Value == "按店铺")
            {
// Rows are numbered by depot code. discount is the largest value over the depot's rows, and rows
// without clothing contribute NULL, which MAX ignores. lrl here includes the depot's expenses,
// because an expense-only row has a negative or positive lr_price of its own. For example,
// payments 150 and receipts 50 on one day give that row an lr_price of -100.
sql.Sql.AppendLine(@"
select  ROW_NUMBER() OVER (ORDER BY c.depotid) AS xuhao,
        SUM(a.fhnums) fhnums,       --期间发货数量
	    SUM(a.fhx_price) fhx_price,	  --期间发货吊牌金额

	    MAX(a.discount) discount,	  --折扣

	    SUM(a.thnums) thnums,	      --期间退货数量
	    SUM(a.thx_price) thx_price,	  --期间退货吊牌金额

	    SUM(a.sjnums) sjnums,		  --实际发货数量
	    SUM(a.sjx_price) sjx_price,--实际发货吊牌金额

	    SUM(a.drnums) drnums,	  --调入数量
	    SUM(a.drx_price) drx_price,  --调入吊牌金额

	    SUM(a.dcnums) dcnums,	  --调出数量
	    SUM(a.dcx_price) dcx_price,	  --调出吊牌金额

	    SUM(a.lsnums) lsnums,	      --期间零售数量
	    SUM(a.lsx_price) lsx_price,   --期间零售吊牌金额
	    SUM(a.lsce_price) lsce_price, --期间零售调价差额
        SUM(a.lszk_price) lszk_price, --期间零售折扣金额
	    SUM(a.lsq_price) lsq_price,   --期间零售券金额
	    SUM(a.lsj_cost) lsj_cost,     --期间零售销售成本
	    SUM(a.lsfcalcsums) lsfcalcsums, --期间零售实销金额
	    SUM(a.lss_price) lss_price, --期间零售结算金额

	    SUM(a.hk_price) hk_price, --期间零售结算金额

	    SUM(a.kcnums) kcnums,	      --库存数量
	    SUM(a.kcx_price) kcx_price,	  --库存吊牌
	    SUM(a.kcj_cost) kcj_cost,     --库存成本

	    SUM(a.fy_price) fy_price,		  --费用金额
	    SUM(a.lr_price) lr_price,--利润
	    NULLIF(CASE WHEN SUM(ISNULL(a.lsfcalcsums,0))=0 THEN 0 ELSE SUM(ISNULL(a.lr_price,0))/SUM(ISNULL(a.lsfcalcsums,0))
                END,0) lrl,--利润率

        c.depotid,
        c.s_name as depot_name
INTO @@temptable
from #table_all a
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
GROUP BY c.depotid,c.s_name;");
            }
            // Each depot's totals are split by day, so a depot has one row per date on which it
            // has any figure. The stock rows were given the latest date found anywhere in
            // #table_all. They therefore appear on that day for every depot, even a depot with no
            // other activity that day, and earlier days show NULL stock.
            if (param.Get("filter_type").Value == "按登账日期+店铺")
            {
// Rows are numbered by date, then depot code. On a day where a depot has only expense rows,
// lr_price comes from the expense figures alone. A day with only a payment received has NULL
// lr_price, because that row's profit works out to zero and NULLIF turns the zero into NULL.
sql.Sql.AppendLine(@"
select  ROW_NUMBER() OVER (ORDER BY a.sure_date,c.depotid) AS xuhao,
        SUM(a.fhnums) fhnums,       --期间发货数量
	    SUM(a.fhx_price) fhx_price,	  --期间发货吊牌金额

	    MAX(a.discount) discount,	  --折扣

	    SUM(a.thnums) thnums,	      --期间退货数量
	    SUM(a.thx_price) thx_price,	  --期间退货吊牌金额

	    SUM(a.sjnums) sjnums,		  --实际发货数量
	    SUM(a.sjx_price) sjx_price,--实际发货吊牌金额

	    SUM(a.drnums) drnums,	  --调入数量
	    SUM(a.drx_price) drx_price,  --调入吊牌金额

	    SUM(a.dcnums) dcnums,	  --调出数量
	    SUM(a.dcx_price) dcx_price,	  --调出吊牌金额

	    SUM(a.lsnums) lsnums,	      --期间零售数量
	    SUM(a.lsx_price) lsx_price,   --期间零售吊牌金额
	    SUM(a.lsce_price) lsce_price, --期间零售调价差额
        SUM(a.lszk_price) lszk_price, --期间零售折扣金额
	    SUM(a.lsq_price) lsq_price,   --期间零售券金额
	    SUM(a.lsj_cost) lsj_cost,     --期间零售销售成本
	    SUM(a.lsfcalcsums) lsfcalcsums, --期间零售实销金额
	    SUM(a.lss_price) lss_price, --期间零售结算金额

	    SUM(a.hk_price) hk_price, --期间零售结算金额

	    SUM(a.kcnums) kcnums,	      --库存数量
	    SUM(a.kcx_price) kcx_price,	  --库存吊牌
	    SUM(a.kcj_cost) kcj_cost,     --库存成本

	    SUM(a.fy_price) fy_price,		  --费用金额
	    SUM(a.lr_price) lr_price,--利润
	    NULLIF(CASE WHEN SUM(ISNULL(a.lsfcalcsums,0))=0 THEN 0 ELSE SUM(ISNULL(a.lr_price,0))/SUM(ISNULL(a.lsfcalcsums,0))
                END,0) lrl,--利润率

        c.depotid,
        c.s_name as depot_name,
        a.sure_date
INTO @@temptable
from #table_all a
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
GROUP BY c.depotid,c.s_name,a.sure_date;");
            }
            // Settlement-party totals go through the depot's merchant_id, so depots lacking a
            // b_merchant row are dropped.
            if (param.Get("filter_type").Value == "按结算方")
            {
// All depots of one merchant fold into one row, numbered by merchant code. The payment rows were
// credited to a depot chosen through that depot's merchant_id. This join reaches b_merchant
// through the same depot column, so a merchant's hk_price lands on the b_merchant row whose id
// equals that merchant_id, next to the figures of the merchant's other depots.
sql.Sql.AppendLine(@"
select  ROW_NUMBER() OVER (ORDER BY d.merchantid) AS xuhao,
        SUM(a.fhnums) fhnums,       --期间发货数量
	    SUM(a.fhx_price) fhx_price,	  --期间发货吊牌金额

	    MAX(a.discount) discount,	  --折扣

	    SUM(a.thnums) thnums,	      --期间退货数量
	    SUM(a.thx_price) thx_price,	  --期间退货吊牌金额

	    SUM(a.sjnums) sjnums,		  --实际发货数量
	    SUM(a.sjx_price) sjx_price,--实际发货吊牌金额

	    SUM(a.drnums) drnums,	  --调入数量
	    SUM(a.drx_price) drx_price,  --调入吊牌金额

	    SUM(a.dcnums) dcnums,	  --调出数量
	    SUM(a.dcx_price) dcx_price,	  --调出吊牌金额

	    SUM(a.lsnums) lsnums,	      --期间零售数量
	    SUM(a.lsx_price) lsx_price,   --期间零售吊牌金额
	    SUM(a.lsce_price) lsce_price, --期间零售调价差额
        SUM(a.lszk_price) lszk_price, --期间零售折扣金额
	    SUM(a.lsq_price) lsq_price,   --期间零售券金额
	    SUM(a.lsj_cost) lsj_cost,     --期间零售销售成本
	    SUM(a.lsfcalcsums) lsfcalcsums, --期间零售实销金额
	    SUM(a.lss_price) lss_price, --期间零售结算金额

	    SUM(a.hk_price) hk_price, --期间零售结算金额

	    SUM(a.kcnums) kcnums,	      --库存数量
	    SUM(a.kcx_price) kcx_price,	  --库存吊牌
	    SUM(a.kcj_cost) kcj_cost,     --库存成本

	    SUM(a.fy_price) fy_price,		  --费用金额
	    SUM(a.lr_price) lr_price,--利润
	    NULLIF(CASE WHEN SUM(ISNULL(a.lsfcalcsums,0))=0 THEN 0 ELSE SUM(ISNULL(a.lr_price,0))/SUM(ISNULL(a.lsfcalcsums,0))
                END,0) lrl,--利润率

        d.merchantid,
        d.s_name as merchant_name
INTO @@temptable
from #table_all a
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
INNER JOIN dbo.b_merchant d ON c.merchant_id = d.id
GROUP BY d.merchantid,d.s_name;");
            }
            // This uses the same merchant path as the grouping above, split by day. A merchant
            // gets one row per date on which any of its depots has a figure, and the stock rows
            // appear only on the latest date.
            if (param.Get("filter_type").Value == "按登账日期+结算方")
            {
// Rows are numbered by date, then merchant code. lrl is recomputed per merchant and day from the
// summed values, so it is not an average of depot-level ratios. For example, one depot with sales
// 1000 and profit 300 and another with sales 0 and profit -100 give 200 over 1000, or 0.2, rather
// than a mean of the two ratios.
sql.Sql.AppendLine(@"
select  ROW_NUMBER() OVER (ORDER BY a.sure_date,d.merchantid) AS xuhao,
        SUM(a.fhnums) fhnums,       --期间发货数量
	    SUM(a.fhx_price) fhx_price,	  --期间发货吊牌金额

	    MAX(a.discount) discount,	  --折扣

	    SUM(a.thnums) thnums,	      --期间退货数量
	    SUM(a.thx_price) thx_price,	  --期间退货吊牌金额

	    SUM(a.sjnums) sjnums,		  --实际发货数量
	    SUM(a.sjx_price) sjx_price,--实际发货吊牌金额

	    SUM(a.drnums) drnums,	  --调入数量
	    SUM(a.drx_price) drx_price,  --调入吊牌金额

	    SUM(a.dcnums) dcnums,	  --调出数量
	    SUM(a.dcx_price) dcx_price,	  --调出吊牌金额

	    SUM(a.lsnums) lsnums,	      --期间零售数量
	    SUM(a.lsx_price) lsx_price,   --期间零售吊牌金额
	    SUM(a.lsce_price) lsce_price, --期间零售调价差额
        SUM(a.lszk_price) lszk_price, --期间零售折扣金额
	    SUM(a.lsq_price) lsq_price,   --期间零售券金额
	    SUM(a.lsj_cost) lsj_cost,     --期间零售销售成本
	    SUM(a.lsfcalcsums) lsfcalcsums, --期间零售实销金额
	    SUM(a.lss_price) lss_price, --期间零售结算金额

	    SUM(a.hk_price) hk_price, --期间零售结算金额

	    SUM(a.kcnums) kcnums,	      --库存数量
	    SUM(a.kcx_price) kcx_price,	  --库存吊牌
	    SUM(a.kcj_cost) kcj_cost,     --库存成本

	    SUM(a.fy_price) fy_price,		  --费用金额
	    SUM(a.lr_price) lr_price,--利润
	    NULLIF(CASE WHEN SUM(ISNULL(a.lsfcalcsums,0))=0 THEN 0 ELSE SUM(ISNULL(a.lr_price,0))/SUM(ISNULL(a.lsfcalcsums,0)) END,0) lrl,--利润率

        d.merchantid,
        d.s_name as merchant_name,
        a.sure_date
INTO @@temptable
from #table_all a
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
INNER JOIN dbo.b_merchant d ON c.merchant_id = d.id
GROUP BY d.merchantid,d.s_name,a.sure_date;");
            }
            // This branch totals each style across every depot in #dpt. With no b_depot join, rows
            // for depot ids absent from b_depot still count. The join through b_clothing keeps
            // only rows with clothing, so payments and expenses are left out, and hk_price and
            // fy_price come out NULL.
            if (param.Get("filter_type").Value == "按款式编号")
            {
// Grouping on x_price and j_cost alongside styleid adds no extra split when each styleid maps to
// one b_style row, because all three come from the same row. Rows are numbered by style code. The
// x_price and j_cost shown are the style's own values, while the kcx_price and kcj_cost figures
// are quantities times those prices summed over movements.
sql.Sql.AppendLine(@"
select  ROW_NUMBER() OVER (ORDER BY b.styleid) AS xuhao,
        SUM(a.fhnums) fhnums,       --期间发货数量
	    SUM(a.fhx_price) fhx_price,	  --期间发货吊牌金额

	    MAX(a.discount) discount,	  --折扣

	    SUM(a.thnums) thnums,	      --期间退货数量
	    SUM(a.thx_price) thx_price,	  --期间退货吊牌金额

	    SUM(a.sjnums) sjnums,		  --实际发货数量
	    SUM(a.sjx_price) sjx_price,--实际发货吊牌金额

	    SUM(a.drnums) drnums,	  --调入数量
	    SUM(a.drx_price) drx_price,  --调入吊牌金额

	    SUM(a.dcnums) dcnums,	  --调出数量
	    SUM(a.dcx_price) dcx_price,	  --调出吊牌金额

	    SUM(a.lsnums) lsnums,	      --期间零售数量
	    SUM(a.lsx_price) lsx_price,   --期间零售吊牌金额
	    SUM(a.lsce_price) lsce_price, --期间零售调价差额
        SUM(a.lszk_price) lszk_price, --期间零售折扣金额
	    SUM(a.lsq_price) lsq_price,   --期间零售券金额
	    SUM(a.lsj_cost) lsj_cost,     --期间零售销售成本
	    SUM(a.lsfcalcsums) lsfcalcsums, --期间零售实销金额
	    SUM(a.lss_price) lss_price, --期间零售结算金额

	    SUM(a.hk_price) hk_price, --期间零售结算金额

	    SUM(a.kcnums) kcnums,	      --库存数量
	    SUM(a.kcx_price) kcx_price,	  --库存吊牌
	    SUM(a.kcj_cost) kcj_cost,     --库存成本

	    SUM(a.fy_price) fy_price,		  --费用金额
	    SUM(a.lr_price) lr_price,--利润
	    NULLIF(CASE WHEN SUM(ISNULL(a.lsfcalcsums,0))=0 THEN 0 ELSE SUM(ISNULL(a.lr_price,0))/SUM(ISNULL(a.lsfcalcsums,0)) END,0) lrl,--利润率

        b.styleid,
        b.x_price,
        b.j_cost
INTO @@temptable
from #table_all a
INNER JOIN dbo.b_clothing clo on a.clothing_id=clo.id
INNER JOIN dbo.b_style b ON clo.style_id = b.id
GROUP BY b.styleid,b.x_price,b.j_cost;");
            }
            // This gives the same style totals as the grouping above, kept apart per depot. The
            // added b_depot inner join drops rows whose depot id is not in b_depot.
            if (param.Get("filter_type").Value == "按店铺+款式编号")
            {
// Rows are numbered by depot code, then style code. The stock columns give each style's closing
// stock in each depot, summed over its clothing. Closing stock is the opening balance plus the
// period's signed movements, as staged earlier.
sql.Sql.AppendLine(@"
select  ROW_NUMBER() OVER (ORDER BY c.depotid,b.styleid) AS xuhao,
        SUM(a.fhnums) fhnums,       --期间发货数量
	    SUM(a.fhx_price) fhx_price,	  --期间发货吊牌金额

	    MAX(a.discount) discount,	  --折扣

	    SUM(a.thnums) thnums,	      --期间退货数量
	    SUM(a.thx_price) thx_price,	  --期间退货吊牌金额

	    SUM(a.sjnums) sjnums,		  --实际发货数量
	    SUM(a.sjx_price) sjx_price,--实际发货吊牌金额

	    SUM(a.drnums) drnums,	  --调入数量
	    SUM(a.drx_price) drx_price,  --调入吊牌金额

	    SUM(a.dcnums) dcnums,	  --调出数量
	    SUM(a.dcx_price) dcx_price,	  --调出吊牌金额

	    SUM(a.lsnums) lsnums,	      --期间零售数量
	    SUM(a.lsx_price) lsx_price,   --期间零售吊牌金额
	    SUM(a.lsce_price) lsce_price, --期间零售调价差额
        SUM(a.lszk_price) lszk_price, --期间零售折扣金额
	    SUM(a.lsq_price) lsq_price,   --期间零售券金额
	    SUM(a.lsj_cost) lsj_cost,     --期间零售销售成本
	    SUM(a.lsfcalcsums) lsfcalcsums, --期间零售实销金额
	    SUM(a.lss_price) lss_price, --期间零售结算金额

	    SUM(a.hk_price) hk_price, --期间零售结算金额

	    SUM(a.kcnums) kcnums,	      --库存数量
	    SUM(a.kcx_price) kcx_price,	  --库存吊牌
	    SUM(a.kcj_cost) kcj_cost,     --库存成本

	    SUM(a.fy_price) fy_price,		  --费用金额
	    SUM(a.lr_price) lr_price,--利润
	    NULLIF(CASE WHEN SUM(ISNULL(a.lsfcalcsums,0))=0 THEN 0 ELSE SUM(ISNULL(a.lr_price,0))/SUM(ISNULL(a.lsfcalcsums,0)) END,0) lrl,--利润率

        c.depotid,
        c.s_name as depot_name,
        b.styleid,
        b.x_price,
        b.j_cost
INTO @@temptable
from #table_all a
INNER JOIN dbo.b_clothing clo on a.clothing_id=clo.id
INNER JOIN dbo.b_style b ON clo.style_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
GROUP BY c.depotid,c.s_name,b.styleid,b.x_price,b.j_cost;");
            }
            // This branch groups by style name rather than style id, so different styles that
            // share an s_name are added into one row. Styles with a NULL name form a single group
            // of their own. No depot join is made, so depots absent from b_depot still count.
            if (param.Get("filter_type").Value == "按款式名称")
            {
// Rows are numbered by style name under the database's collation order. Only rows with clothing
// are counted, so hk_price and fy_price are NULL in every row.
sql.Sql.AppendLine(@"
select  ROW_NUMBER() OVER (ORDER BY b.s_name) AS xuhao,
        SUM(a.fhnums) fhnums,       --期间发货数量
	    SUM(a.fhx_price) fhx_price,	  --期间发货吊牌金额

	    MAX(a.discount) discount,	  --折扣

	    SUM(a.thnums) thnums,	      --期间退货数量
	    SUM(a.thx_price) thx_price,	  --期间退货吊牌金额

	    SUM(a.sjnums) sjnums,		  --实际发货数量
	    SUM(a.sjx_price) sjx_price,--实际发货吊牌金额

	    SUM(a.drnums) drnums,	  --调入数量
	    SUM(a.drx_price) drx_price,  --调入吊牌金额

	    SUM(a.dcnums) dcnums,	  --调出数量
	    SUM(a.dcx_price) dcx_price,	  --调出吊牌金额

	    SUM(a.lsnums) lsnums,	      --期间零售数量
	    SUM(a.lsx_price) lsx_price,   --期间零售吊牌金额
	    SUM(a.lsce_price) lsce_price, --期间零售调价差额
        SUM(a.lszk_price) lszk_price, --期间零售折扣金额
	    SUM(a.lsq_price) lsq_price,   --期间零售券金额
	    SUM(a.lsj_cost) lsj_cost,     --期间零售销售成本
	    SUM(a.lsfcalcsums) lsfcalcsums, --期间零售实销金额
	    SUM(a.lss_price) lss_price, --期间零售结算金额

	    SUM(a.hk_price) hk_price, --期间零售结算金额

	    SUM(a.kcnums) kcnums,	      --库存数量
	    SUM(a.kcx_price) kcx_price,	  --库存吊牌
	    SUM(a.kcj_cost) kcj_cost,     --库存成本

	    SUM(a.fy_price) fy_price,		  --费用金额
	    SUM(a.lr_price) lr_price,--利润
	    NULLIF(CASE WHEN SUM(ISNULL(a.lsfcalcsums,0))=0 THEN 0 ELSE SUM(ISNULL(a.lr_price,0))/SUM(ISNULL(a.lsfcalcsums,0)) END,0) lrl,--利润率

        b.s_name as style_name
INTO @@temptable
from #table_all a
INNER JOIN dbo.b_clothing clo on a.clothing_id=clo.id
INNER JOIN dbo.b_style b ON clo.style_id = b.id
GROUP BY b.s_name;");
            }
            // This is the style-name grouping split per depot. The b_depot inner join drops rows
            // for depots that are not in that table.
            if (param.Get("filter_type").Value == "按店铺+款式名称")
            {
// Rows are numbered by depot code, then style name. One style name in one depot is one output row,
// even when several styles and clothing items share that name.
sql.Sql.AppendLine(@"
select  ROW_NUMBER() OVER (ORDER BY c.depotid,b.s_name) AS xuhao,
        SUM(a.fhnums) fhnums,       --期间发货数量
	    SUM(a.fhx_price) fhx_price,	  --期间发货吊牌金额

	    MAX(a.discount) discount,	  --折扣

	    SUM(a.thnums) thnums,	      --期间退货数量
	    SUM(a.thx_price) thx_price,	  --期间退货吊牌金额

	    SUM(a.sjnums) sjnums,		  --实际发货数量
	    SUM(a.sjx_price) sjx_price,--实际发货吊牌金额

	    SUM(a.drnums) drnums,	  --调入数量
	    SUM(a.drx_price) drx_price,  --调入吊牌金额

	    SUM(a.dcnums) dcnums,	  --调出数量
	    SUM(a.dcx_price) dcx_price,	  --调出吊牌金额

	    SUM(a.lsnums) lsnums,	      --期间零售数量
	    SUM(a.lsx_price) lsx_price,   --期间零售吊牌金额
	    SUM(a.lsce_price) lsce_price, --期间零售调价差额
        SUM(a.lszk_price) lszk_price, --期间零售折扣金额
	    SUM(a.lsq_price) lsq_price,   --期间零售券金额
	    SUM(a.lsj_cost) lsj_cost,     --期间零售销售成本
	    SUM(a.lsfcalcsums) lsfcalcsums, --期间零售实销金额
	    SUM(a.lss_price) lss_price, --期间零售结算金额

	    SUM(a.hk_price) hk_price, --期间零售结算金额

	    SUM(a.kcnums) kcnums,	      --库存数量
	    SUM(a.kcx_price) kcx_price,	  --库存吊牌
	    SUM(a.kcj_cost) kcj_cost,     --库存成本

	    SUM(a.fy_price) fy_price,		  --费用金额
	    SUM(a.lr_price) lr_price,--利润
	    NULLIF(CASE WHEN SUM(ISNULL(a.lsfcalcsums,0))=0 THEN 0 ELSE SUM(ISNULL(a.lr_price,0))/SUM(ISNULL(a.lsfcalcsums,0)) END,0) lrl,--利润率

        c.depotid,
        c.s_name as depot_name,
	    b.s_name as style_name
INTO @@temptable
from #table_all a
INNER JOIN dbo.b_clothing clo on a.clothing_id=clo.id
INNER JOIN dbo.b_style b ON clo.style_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
GROUP BY c.depotid,c.s_name,b.s_name;");
            }
            // This branch groups by st_dl alone. The b_depot join adds no column to the output,
            // but it still drops rows whose depot id is not in b_depot. The style-code and
            // style-name groupings do not drop those rows.
            if (param.Get("filter_type").Value == "按款式大类")
            {
// Rows are numbered by st_dl. Rows without clothing drop out through the b_clothing join, so this
// grouping reports goods figures only, with NULL hk_price and fy_price.
sql.Sql.AppendLine(@"
select  ROW_NUMBER() OVER (ORDER BY b.st_dl) AS xuhao,
        SUM(a.fhnums) fhnums,       --期间发货数量
	    SUM(a.fhx_price) fhx_price,	  --期间发货吊牌金额

	    MAX(a.discount) discount,	  --折扣

	    SUM(a.thnums) thnums,	      --期间退货数量
	    SUM(a.thx_price) thx_price,	  --期间退货吊牌金额

	    SUM(a.sjnums) sjnums,		  --实际发货数量
	    SUM(a.sjx_price) sjx_price,--实际发货吊牌金额

	    SUM(a.drnums) drnums,	  --调入数量
	    SUM(a.drx_price) drx_price,  --调入吊牌金额

	    SUM(a.dcnums) dcnums,	  --调出数量
	    SUM(a.dcx_price) dcx_price,	  --调出吊牌金额

	    SUM(a.lsnums) lsnums,	      --期间零售数量
	    SUM(a.lsx_price) lsx_price,   --期间零售吊牌金额
	    SUM(a.lsce_price) lsce_price, --期间零售调价差额
        SUM(a.lszk_price) lszk_price, --期间零售折扣金额
	    SUM(a.lsq_price) lsq_price,   --期间零售券金额
	    SUM(a.lsj_cost) lsj_cost,     --期间零售销售成本
	    SUM(a.lsfcalcsums) lsfcalcsums, --期间零售实销金额
	    SUM(a.lss_price) lss_price, --期间零售结算金额

	    SUM(a.hk_price) hk_price, --期间零售结算金额

	    SUM(a.kcnums) kcnums,	      --库存数量
	    SUM(a.kcx_price) kcx_price,	  --库存吊牌
	    SUM(a.kcj_cost) kcj_cost,     --库存成本

	    SUM(a.fy_price) fy_price,		  --费用金额
	    SUM(a.lr_price) lr_price,--利润
	    NULLIF(CASE WHEN SUM(ISNULL(a.lsfcalcsums,0))=0 THEN 0 ELSE SUM(ISNULL(a.lr_price,0))/SUM(ISNULL(a.lsfcalcsums,0)) END,0) lrl,--利润率

	    b.st_dl
INTO @@temptable
from #table_all a
INNER JOIN dbo.b_clothing clo on a.clothing_id=clo.id
INNER JOIN dbo.b_style b ON clo.style_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
GROUP BY b.st_dl;");
            }
            // These are the same st_dl totals, split per depot code and name.
            if (param.Get("filter_type").Value == "按店铺+款式大类")
            {
// Rows are numbered by depot code, then st_dl. A depot gets one row for each st_dl value present
// among its clothing rows.
sql.Sql.AppendLine(@"
select  ROW_NUMBER() OVER (ORDER BY c.depotid,b.st_dl) AS xuhao,
        SUM(a.fhnums) fhnums,       --期间发货数量
	    SUM(a.fhx_price) fhx_price,	  --期间发货吊牌金额

	    MAX(a.discount) discount,	  --折扣

	    SUM(a.thnums) thnums,	      --期间退货数量
	    SUM(a.thx_price) thx_price,	  --期间退货吊牌金额

	    SUM(a.sjnums) sjnums,		  --实际发货数量
	    SUM(a.sjx_price) sjx_price,--实际发货吊牌金额

	    SUM(a.drnums) drnums,	  --调入数量
	    SUM(a.drx_price) drx_price,  --调入吊牌金额

	    SUM(a.dcnums) dcnums,	  --调出数量
	    SUM(a.dcx_price) dcx_price,	  --调出吊牌金额

	    SUM(a.lsnums) lsnums,	      --期间零售数量
	    SUM(a.lsx_price) lsx_price,   --期间零售吊牌金额
	    SUM(a.lsce_price) lsce_price, --期间零售调价差额
        SUM(a.lszk_price) lszk_price, --期间零售折扣金额
	    SUM(a.lsq_price) lsq_price,   --期间零售券金额
	    SUM(a.lsj_cost) lsj_cost,     --期间零售销售成本
	    SUM(a.lsfcalcsums) lsfcalcsums, --期间零售实销金额
	    SUM(a.lss_price) lss_price, --期间零售结算金额

	    SUM(a.hk_price) hk_price, --期间零售结算金额

	    SUM(a.kcnums) kcnums,	      --库存数量
	    SUM(a.kcx_price) kcx_price,	  --库存吊牌
	    SUM(a.kcj_cost) kcj_cost,     --库存成本

	    SUM(a.fy_price) fy_price,		  --费用金额
	    SUM(a.lr_price) lr_price,--利润
	    NULLIF(CASE WHEN SUM(ISNULL(a.lsfcalcsums,0))=0 THEN 0 ELSE SUM(ISNULL(a.lr_price,0))/SUM(ISNULL(a.lsfcalcsums,0)) END,0) lrl,--利润率

        c.depotid,
        c.s_name as depot_name,
	    b.st_dl
INTO @@temptable
from #table_all a
INNER JOIN dbo.b_clothing clo on a.clothing_id=clo.id
INNER JOIN dbo.b_style b ON clo.style_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
GROUP BY c.depotid,c.s_name,b.st_dl;");
            }
            // Only rows whose style's brand_id matches a b_looksub row with code 1000 are kept.
            if (param.Get("filter_type").Value == "按品牌")
            {
// This branch groups by the brand name taken from b_looksub and numbers rows by that name, so two
// brand rows with the same name merge into one output row. No depot join is made, so depots absent
// from b_depot still count. Rows without clothing are dropped.
sql.Sql.AppendLine(@"
select  ROW_NUMBER() OVER (ORDER BY c.name) AS xuhao,
        SUM(a.fhnums) fhnums,       --期间发货数量
	    SUM(a.fhx_price) fhx_price,	  --期间发货吊牌金额

	    MAX(a.discount) discount,	  --折扣

	    SUM(a.thnums) thnums,	      --期间退货数量
	    SUM(a.thx_price) thx_price,	  --期间退货吊牌金额

	    SUM(a.sjnums) sjnums,		  --实际发货数量
	    SUM(a.sjx_price) sjx_price,--实际发货吊牌金额

	    SUM(a.drnums) drnums,	  --调入数量
	    SUM(a.drx_price) drx_price,  --调入吊牌金额

	    SUM(a.dcnums) dcnums,	  --调出数量
	    SUM(a.dcx_price) dcx_price,	  --调出吊牌金额

	    SUM(a.lsnums) lsnums,	      --期间零售数量
	    SUM(a.lsx_price) lsx_price,   --期间零售吊牌金额
	    SUM(a.lsce_price) lsce_price, --期间零售调价差额
        SUM(a.lszk_price) lszk_price, --期间零售折扣金额
	    SUM(a.lsq_price) lsq_price,   --期间零售券金额
	    SUM(a.lsj_cost) lsj_cost,     --期间零售销售成本
	    SUM(a.lsfcalcsums) lsfcalcsums, --期间零售实销金额
	    SUM(a.lss_price) lss_price, --期间零售结算金额

	    SUM(a.hk_price) hk_price, --期间零售结算金额

	    SUM(a.kcnums) kcnums,	      --库存数量
	    SUM(a.kcx_price) kcx_price,	  --库存吊牌
	    SUM(a.kcj_cost) kcj_cost,     --库存成本

	    SUM(a.fy_price) fy_price,		  --费用金额
	    SUM(a.lr_price) lr_price,--利润
	    NULLIF(CASE WHEN SUM(ISNULL(a.lsfcalcsums,0))=0 THEN 0 ELSE SUM(ISNULL(a.lr_price,0))/SUM(ISNULL(a.lsfcalcsums,0)) END,0) lrl,--利润率

        c.name as brand_name
INTO @@temptable
from #table_all a
INNER JOIN dbo.b_clothing clo on a.clothing_id=clo.id
INNER JOIN dbo.b_style b ON clo.style_id = b.id
INNER JOIN dbo.b_looksub c ON b.brand_id = c.id and c.code=1000
GROUP BY c.name;");
            }
            // This branch groups by st_year with no depot join. Every clothing row in #table_all
            // counts whatever its depot, while payment and expense rows do not.
            if (param.Get("filter_type").Value == "按年份")
            {
// Rows are numbered by st_year. Styles with a NULL st_year fall into one group, which SQL Server
// sorts first in ascending order.
sql.Sql.AppendLine(@"
select  ROW_NUMBER() OVER (ORDER BY b.st_year) AS xuhao,
        SUM(a.fhnums) fhnums,       --期间发货数量
	    SUM(a.fhx_price) fhx_price,	  --期间发货吊牌金额

	    MAX(a.discount) discount,	  --折扣

	    SUM(a.thnums) thnums,	      --期间退货数量
	    SUM(a.thx_price) thx_price,	  --期间退货吊牌金额

	    SUM(a.sjnums) sjnums,		  --实际发货数量
	    SUM(a.sjx_price) sjx_price,--实际发货吊牌金额

	    SUM(a.drnums) drnums,	  --调入数量
	    SUM(a.drx_price) drx_price,  --调入吊牌金额

	    SUM(a.dcnums) dcnums,	  --调出数量
	    SUM(a.dcx_price) dcx_price,	  --调出吊牌金额

	    SUM(a.lsnums) lsnums,	      --期间零售数量
	    SUM(a.lsx_price) lsx_price,   --期间零售吊牌金额
	    SUM(a.lsce_price) lsce_price, --期间零售调价差额
        SUM(a.lszk_price) lszk_price, --期间零售折扣金额
	    SUM(a.lsq_price) lsq_price,   --期间零售券金额
	    SUM(a.lsj_cost) lsj_cost,     --期间零售销售成本
	    SUM(a.lsfcalcsums) lsfcalcsums, --期间零售实销金额
	    SUM(a.lss_price) lss_price, --期间零售结算金额

	    SUM(a.hk_price) hk_price, --期间零售结算金额

	    SUM(a.kcnums) kcnums,	      --库存数量
	    SUM(a.kcx_price) kcx_price,	  --库存吊牌
	    SUM(a.kcj_cost) kcj_cost,     --库存成本

	    SUM(a.fy_price) fy_price,		  --费用金额
	    SUM(a.lr_price) lr_price,--利润
	    NULLIF(CASE WHEN SUM(ISNULL(a.lsfcalcsums,0))=0 THEN 0 ELSE SUM(ISNULL(a.lr_price,0))/SUM(ISNULL(a.lsfcalcsums,0)) END,0) lrl,--利润率

	    b.st_year
INTO @@temptable
from #table_all a
INNER JOIN dbo.b_clothing clo on a.clothing_id=clo.id
INNER JOIN dbo.b_style b ON clo.style_id = b.id
GROUP BY b.st_year;");
            }
            // This branch groups by st_month. Unlike the year grouping, it also inner-joins
            // b_depot, so rows for depot ids absent from that table are left out, even though no
            // depot column appears in the output.
            if (param.Get("filter_type").Value == "按季节")
            {
// Rows are numbered by st_month. Each output row sums clothing rows across all depots for every
// style that shares that st_month value, so stock and sales of one month value are pooled
// regardless of year.
sql.Sql.AppendLine(@"
select  ROW_NUMBER() OVER (ORDER BY b.st_month) AS xuhao,
        SUM(a.fhnums) fhnums,       --期间发货数量
	    SUM(a.fhx_price) fhx_price,	  --期间发货吊牌金额

	    MAX(a.discount) discount,	  --折扣

	    SUM(a.thnums) thnums,	      --期间退货数量
	    SUM(a.thx_price) thx_price,	  --期间退货吊牌金额

	    SUM(a.sjnums) sjnums,		  --实际发货数量
	    SUM(a.sjx_price) sjx_price,--实际发货吊牌金额

	    SUM(a.drnums) drnums,	  --调入数量
	    SUM(a.drx_price) drx_price,  --调入吊牌金额

	    SUM(a.dcnums) dcnums,	  --调出数量
	    SUM(a.dcx_price) dcx_price,	  --调出吊牌金额

	    SUM(a.lsnums) lsnums,	      --期间零售数量
	    SUM(a.lsx_price) lsx_price,   --期间零售吊牌金额
	    SUM(a.lsce_price) lsce_price, --期间零售调价差额
        SUM(a.lszk_price) lszk_price, --期间零售折扣金额
	    SUM(a.lsq_price) lsq_price,   --期间零售券金额
	    SUM(a.lsj_cost) lsj_cost,     --期间零售销售成本
	    SUM(a.lsfcalcsums) lsfcalcsums, --期间零售实销金额
	    SUM(a.lss_price) lss_price, --期间零售结算金额

	    SUM(a.hk_price) hk_price, --期间零售结算金额

	    SUM(a.kcnums) kcnums,	      --库存数量
	    SUM(a.kcx_price) kcx_price,	  --库存吊牌
	    SUM(a.kcj_cost) kcj_cost,     --库存成本

	    SUM(a.fy_price) fy_price,		  --费用金额
	    SUM(a.lr_price) lr_price,--利润
	    NULLIF(CASE WHEN SUM(ISNULL(a.lsfcalcsums,0))=0 THEN 0 ELSE SUM(ISNULL(a.lr_price,0))/SUM(ISNULL(a.lsfcalcsums,0)) END,0) lrl,--利润率

	    b.st_month
INTO @@temptable
from #table_all a
INNER JOIN dbo.b_clothing clo on a.clothing_id=clo.id
INNER JOIN dbo.b_style b ON clo.style_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
GROUP BY b.st_month;");
            }
            // This grouping joins only b_depot, so rows without a clothing_id, such as payments
            // and expenses, still count here.
            if (param.Get("filter_type").Value == "按地区")
            {
// Rows are numbered by st_area, and depots with a NULL st_area form one group that sorts first.
// Each merchant's payments were credited to a single depot, so the area of that depot receives the
// merchant's whole payment total. Closing stock here sums across all depots in the area.
sql.Sql.AppendLine(@"
select  ROW_NUMBER() OVER (ORDER BY c.st_area) AS xuhao,
        SUM(a.fhnums) fhnums,       --期间发货数量
	    SUM(a.fhx_price) fhx_price,	  --期间发货吊牌金额

	    MAX(a.discount) discount,	  --折扣

	    SUM(a.thnums) thnums,	      --期间退货数量
	    SUM(a.thx_price) thx_price,	  --期间退货吊牌金额

	    SUM(a.sjnums) sjnums,		  --实际发货数量
	    SUM(a.sjx_price) sjx_price,--实际发货吊牌金额

	    SUM(a.drnums) drnums,	  --调入数量
	    SUM(a.drx_price) drx_price,  --调入吊牌金额

	    SUM(a.dcnums) dcnums,	  --调出数量
	    SUM(a.dcx_price) dcx_price,	  --调出吊牌金额

	    SUM(a.lsnums) lsnums,	      --期间零售数量
	    SUM(a.lsx_price) lsx_price,   --期间零售吊牌金额
	    SUM(a.lsce_price) lsce_price, --期间零售调价差额
        SUM(a.lszk_price) lszk_price, --期间零售折扣金额
	    SUM(a.lsq_price) lsq_price,   --期间零售券金额
	    SUM(a.lsj_cost) lsj_cost,     --期间零售销售成本
	    SUM(a.lsfcalcsums) lsfcalcsums, --期间零售实销金额
	    SUM(a.lss_price) lss_price, --期间零售结算金额

	    SUM(a.hk_price) hk_price, --期间零售结算金额

	    SUM(a.kcnums) kcnums,	      --库存数量
	    SUM(a.kcx_price) kcx_price,	  --库存吊牌
	    SUM(a.kcj_cost) kcj_cost,     --库存成本

	    SUM(a.fy_price) fy_price,		  --费用金额
	    SUM(a.lr_price) lr_price,--利润
	    NULLIF(CASE WHEN SUM(ISNULL(a.lsfcalcsums,0))=0 THEN 0 ELSE SUM(ISNULL(a.lr_price,0))/SUM(ISNULL(a.lsfcalcsums,0)) END,0) lrl,--利润率

        c.st_area
INTO @@temptable
from #table_all a
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
GROUP BY c.st_area;");
            }

            // The begin and end dates are bound as the @filter_begdate and @filter_enddate
            // parameters used throughout the SQL.
            sql.Execute(new { filter_begdate = beg_date, filter_enddate = end_date });
            // The grouped result is stored in the table this name refers to.
            return sql.TableName;
        }
    }
}
