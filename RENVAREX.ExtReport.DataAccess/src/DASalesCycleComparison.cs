/*
 * Produces a three-period retail sales comparison as a server-side temp table and hands its name
 * back to the caller. Each public method follows the same path. It creates a SqlBuilderEntity over
 * the DbReport, calls AddPowerStyle and AddPowerDepot with the parameter object, appends one T-SQL
 * batch, binds six period bounds read from that same parameter object through Execute, and returns
 * the builder's TableName. Inside the batch, confirmed retail lines are pulled per period, reduced
 * to per-store totals, full-joined across the periods, regrouped, and written with ROLLUP into the
 * result table. The class holds no fields, so calls share no state on the C# side.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ExtReport.DataAccess
{
    /// <summary>
    /// Builds the three-period sales comparison report (period before last, last period, current
    /// period) over the styles and stores the caller may see. Each public method runs one SQL
    /// script that writes its result into a temp table and returns that table's name. The three
    /// methods share the same per-period queries and metric formulas and differ only in how rows
    /// are grouped: store within settlement party, settlement party, or store.
    /// </summary>
    public class DASalesCycleComparison
    {
        /// <summary>
        /// 获取款式信息
        /// </summary>
        public string GetStyleInfo(DbReport db, CloudParamEntity p)
        {
            // One builder per call. The script is appended to its Sql buffer, and its TableName
            // identifies the table that receives the final SELECT INTO @@temptable.
            SqlBuilderEntity oSql = new SqlBuilderEntity(db);
            // The script joins #sty and #dpt but never creates them, so both must exist before it
            // runs. These two calls come before the script text is appended.
            oSql.AddPowerStyle(p);
            // In the batch, #dpt acts as a store filter. Each period query inner-joins u_retail to
            // it on depot_id, so a store not listed there adds nothing to any period, and #sty
            // narrows #cloth the same way by style id. Only receipts whose sure value is at least
            // 1 count, because a NULL sure is read as 0, and BETWEEN keeps both bounds. The final
            // GROUP BY uses party and store names, so two same-named stores under one party merge.
            // ROW_NUMBER sorts the NULL rollup keys first, so 合计 gets xhao 1 and each 小计 comes
            // just before its party's stores.
            oSql.AddPowerDepot(p);
            #region  SQL语句           
            // The per-period work runs in a fixed order: filter line rows, count receipts, sum
            // quantities and amounts, join those two, then full-join the three periods. Each temp
            // table is dropped before it is rebuilt, so the script can run again on the same
            // connection without "object already exists" errors. The final SELECT groups by
            // settlement party and store name WITH ROLLUP. GROUPING() labels a party's summary row
            // 小计 and the overall row 合计, and the grand total is summed from the same store rows as
            // the subtotals. The ratio columns are recomputed from summed totals, not averaged
            // across stores. Example: store X has 1000 sales on 8 receipts and store Y has 500 on
            // 2. Their subtotal 客单价 is 1500 / 10 = 150.00, not the mean of 125.00 and 250.00.
            oSql.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#cloth')<>0 DROP TABLE #cloth;
SELECT a.id AS clothing_id,a.clothingid,a.style_id,a.color_id,a.size_id,b.j_cost
INTO #cloth
FROM dbo.b_clothing AS a
INNER JOIN dbo.b_style AS b ON a.style_id = b.id
INNER JOIN #sty AS t1 ON b.id = t1.id

--上上期销售查询
IF OBJECT_ID('tempdb.dbo.#soneretail')<>0 DROP TABLE #soneretail;
SELECT c.depot_id,c.id AS retail_id,c.code,a.clothing_id,b.clothingid,b.style_id,b.color_id,
        b.size_id,a.nums,a.x_price,a.s_price,a.j_cost AS bill_j_cost,b.j_cost AS sty_j_cost
INTO #soneretail
FROM u_retailsub a (NOLOCK)
INNER JOIN #cloth b ON a.clothing_id = b.clothing_id
INNER JOIN u_retail c (NOLOCK) ON a.code=c.id
INNER JOIN #dpt dpt ON c.depot_id=dpt.id
WHERE ISNULL(c.sure,0)>=1 AND c.sure_date BETWEEN @onefilter_begdate AND @onefilter_enddate 

--时间段1销售查询上期
IF OBJECT_ID('tempdb.dbo.#oneretail')<>0 DROP TABLE #oneretail;
SELECT c.depot_id,c.id AS retail_id,c.code,a.clothing_id,b.clothingid,b.style_id,b.color_id,
        b.size_id,a.nums,a.x_price,a.s_price,a.j_cost AS bill_j_cost,b.j_cost AS sty_j_cost
INTO #oneretail
FROM u_retailsub a (NOLOCK)
INNER JOIN #cloth b ON a.clothing_id = b.clothing_id
INNER JOIN u_retail c (NOLOCK) ON a.code=c.id
INNER JOIN #dpt dpt ON c.depot_id=dpt.id
WHERE ISNULL(c.sure,0)>=1 AND c.sure_date BETWEEN @filter_begdate AND @filter_enddate 

--时间段2本期销售查询
IF OBJECT_ID('tempdb.dbo.#tworetail')<>0 DROP TABLE #tworetail;
SELECT c.depot_id,c.id AS retail_id,c.code,a.clothing_id,b.clothingid,b.style_id,b.color_id,
        b.size_id,a.nums,a.x_price,a.s_price,a.j_cost AS bill_j_cost,b.j_cost AS sty_j_cost
INTO #tworetail
FROM u_retailsub a (NOLOCK)
INNER JOIN #cloth b ON a.clothing_id = b.clothing_id
INNER JOIN u_retail c (NOLOCK) ON a.code=c.id
INNER JOIN #dpt dpt ON c.depot_id=dpt.id
WHERE ISNULL(c.sure,0)>=1 AND c.sure_date BETWEEN @twofilter_begdate AND @twofilter_enddate

--销售数量
--销售金额
--销售单数
--客单价=销售总额÷成交总笔数
--连带率 = 销售总数量 ÷ 销售小票数量
--平均折扣 = 销售金额 ÷ 单据现价金额
--款式毛利额 = 销售金额 - 款式实际成本金额   {受人的成本价权限控制}
--单据毛利额 = 销售金额 - 单据实际成本金额   {受人的成本价权限控制}
--款式毛利率 = [(销售金额 - 款式实际成本金额) ÷ 销售金额] * 100%   {受人的成本价权限控制}
--单据毛利率 = [(销售金额 - 单据实际成本金额) ÷ 销售金额] * 100%   {受人的成本价权限控制}

/*上上期计算*/
--查询单数
IF OBJECT_ID('tempdb..#soneld')<>0 DROP TABLE #soneld;
SELECT depot_id,COUNT(code) AS onecodenums
INTO #soneld
FROM (
    SELECT depot_id,code
    FROM #soneretail
    GROUP BY depot_id,code                
) b
GROUP BY depot_id

--查询销售数量和金额
IF OBJECT_ID('tempdb..#soneretailnums')<>0 DROP TABLE #soneretailnums;
SELECT a.depot_id,SUM(a.nums) AS onenums,
       SUM(a.nums * a.x_price) AS onexsums,
       SUM(a.nums * a.s_price) AS onessums,
       SUM(a.nums * a.bill_j_cost) AS onebilljcsums,
       SUM(a.nums * a.sty_j_cost) AS onestyjcsums
INTO #soneretailnums
FROM #soneretail AS a 
GROUP BY a.depot_id

--汇总查询上上期
IF OBJECT_ID('tempdb..#soneretailnumssub')<>0 DROP TABLE #soneretailnumssub;
SELECT a.depot_id,a.onenums,a.onexsums,a.onessums,a.onebilljcsums,a.onestyjcsums,b.onecodenums
INTO #soneretailnumssub
FROM #soneretailnums a 
INNER JOIN #soneld b ON a.depot_id=b.depot_id

/*上期计算*/
--查询单数
IF OBJECT_ID('tempdb.dbo.#oneld')<>0 DROP TABLE #oneld;
SELECT depot_id,count(code) AS onecodenums
INTO #oneld
FROM (
    SELECT depot_id,code
    FROM #oneretail
    GROUP BY depot_id,code                
) b
GROUP BY depot_id

--查询销售数量和金额
IF OBJECT_ID('tempdb.dbo.#oneretailnums')<>0 DROP TABLE #oneretailnums;
SELECT a.depot_id,SUM(a.nums) AS onenums,
       SUM(a.nums*a.x_price) AS onexsums,
       SUM(a.nums*a.s_price) AS onessums,
       SUM(a.nums*a.bill_j_cost) AS onebilljcsums,
       SUM(a.nums*a.sty_j_cost) AS onestyjcsums
INTO #oneretailnums
FROM #oneretail a 
GROUP BY a.depot_id

--汇总查询时间段1
IF OBJECT_ID('tempdb.dbo.#oneretailnumssub')<>0 DROP TABLE #oneretailnumssub;
SELECT a.depot_id,a.onenums,a.onexsums,a.onessums,a.onebilljcsums,a.onestyjcsums,b.onecodenums
INTO #oneretailnumssub
FROM #oneretailnums a 
INNER JOIN #oneld b ON a.depot_id=b.depot_id

/*本期*/
/*时间1计算*/
--查询单数
IF OBJECT_ID('tempdb.dbo.#twold')<>0 DROP TABLE #twold;
SELECT depot_id,count(code) AS twocodenums
INTO #twold
FROM (
    SELECT depot_id,code
    FROM #tworetail
    GROUP BY depot_id,code                
) b
GROUP BY depot_id

--查询销售数量和金额
IF OBJECT_ID('tempdb.dbo.#tworetaillnums')<>0 DROP TABLE #tworetaillnums;
SELECT a.depot_id,SUM(a.nums) AS twonums, 
       SUM(a.nums * a.x_price) AS twoxsums, 
       SUM(a.nums * a.s_price) AS twossums,
       SUM(a.nums * a.bill_j_cost) AS twobilljcsums,
       SUM(a.nums * a.sty_j_cost) AS twostyjcsums
INTO #tworetaillnums
FROM #tworetail a 
GROUP BY a.depot_id

--汇总查询时间段2
IF OBJECT_ID('tempdb.dbo.#tworetailnumssub')<>0 DROP TABLE #tworetailnumssub;
SELECT a.depot_id,a.twonums,a.twoxsums,a.twossums,a.twobilljcsums,a.twostyjcsums,b.twocodenums
INTO #tworetailnumssub
FROM #tworetaillnums a 
INNER JOIN #twold b 
ON a.depot_id=b.depot_id

--汇总上上期、上期、本期
IF OBJECT_ID('tempdb.dbo.#hznums')<>0 DROP TABLE #hznums;
SELECT COALESCE(a.depot_id,b.depot_id,c.depot_id) AS depot_id,
    --销售数量
    c.onenums AS sonenums,
    b.onenums,
    a.twonums,
    CONVERT(DECIMAL(18,2),a.twonums) -CONVERT(DECIMAL(18,2),ISNULL(b.onenums,0)) AS numscy,  --上期差异
    CONVERT(DECIMAL(18,2),a.twonums) -CONVERT(DECIMAL(18,2),ISNULL(c.onenums,0)) AS snumscy, --上上期差异
    --现价金额
    CONVERT(DECIMAL(18,2),c.onexsums) AS sonexsums,
    CONVERT(DECIMAL(18,2),b.onexsums) AS onexsums,
    CONVERT(DECIMAL(18,2),a.twoxsums) AS twoxsums,
    CONVERT(DECIMAL(18,2),a.twoxsums) - CONVERT(DECIMAL(18,2),ISNULL(b.onexsums,0)) AS xsumscy,
    CONVERT(DECIMAL(18,2),a.twoxsums) - CONVERT(DECIMAL(18,2),ISNULL(c.onexsums,0)) AS sxsumscy,
    --销售金额
    CONVERT(DECIMAL(18,2),c.onessums) AS sonessums,
    CONVERT(DECIMAL(18,2),b.onessums) AS onessums,
    CONVERT(DECIMAL(18,2),a.twossums) AS twossums,
    CONVERT(DECIMAL(18,2),a.twossums) -CONVERT(DECIMAL(18,2),ISNULL(b.onessums,0)) AS sumscy,
    CONVERT(DECIMAL(18,2),a.twossums) -CONVERT(DECIMAL(18,2),ISNULL(c.onessums,0)) AS ssumscy,
    --款式成本金额
    CONVERT(DECIMAL(18,2),c.onestyjcsums) AS sonestyjcsums,
    CONVERT(DECIMAL(18,2),b.onestyjcsums) AS onestyjcsums,
    CONVERT(DECIMAL(18,2),a.twostyjcsums) AS twostyjcsums,
    CONVERT(DECIMAL(18,2),a.twostyjcsums) - CONVERT(DECIMAL(18,2),ISNULL(b.onestyjcsums,0)) AS styjcsumscy,
    CONVERT(DECIMAL(18,2),a.twostyjcsums) - CONVERT(DECIMAL(18,2),ISNULL(c.onestyjcsums,0)) AS sstyjcsumscy,
    --单据成本金额
    CONVERT(DECIMAL(18,2),c.onebilljcsums) AS sonebilljcsums,
    CONVERT(DECIMAL(18,2),b.onebilljcsums) AS onebilljcsums,
    CONVERT(DECIMAL(18,2),a.twobilljcsums) AS twobilljcsums,
    CONVERT(DECIMAL(18,2),a.twobilljcsums) - CONVERT(DECIMAL(18,2),ISNULL(b.onebilljcsums,0)) AS billjcsumscy,
    CONVERT(DECIMAL(18,2),a.twobilljcsums) - CONVERT(DECIMAL(18,2),ISNULL(c.onebilljcsums,0)) AS sbilljcsumscy,
    --销售单数
    c.onecodenums AS sonecodenums,
    b.onecodenums,
    a.twocodenums,
    CONVERT(DECIMAL(18,2),a.twocodenums)-CONVERT(DECIMAL(18,2),ISNULL(b.onecodenums,0)) AS codenumscy,
    CONVERT(DECIMAL(18,2),a.twocodenums)-CONVERT(DECIMAL(18,2),ISNULL(c.onecodenums,0)) AS scodenumscy
INTO #hznums
FROM #tworetailnumssub a 
FULL JOIN #oneretailnumssub b
ON a.depot_id=b.depot_id
FULL JOIN #soneretailnumssub c 
ON a.depot_id=c.depot_id

--按店汇总
IF OBJECT_ID('tempdb.dbo.#depthznums')<>0 DROP TABLE #depthznums;
SELECT c.s_name AS merchantname,
        b.s_name AS deptname,
        CONVERT(DECIMAL(18,2),ISNULL(a.sonenums,0)) AS sonenums , 
		CONVERT(DECIMAL(18,2),ISNULL(a.onenums,0)) AS onenums,
		CONVERT(DECIMAL(18,2),ISNULL(a.twonums,0)) AS twonums,
        a.numscy,
        a.snumscy,
	    CONVERT(DECIMAL(18,2),ISNULL(a.sonexsums,0)) AS sonexsums,
	    CONVERT(DECIMAL(18,2),ISNULL(a.onexsums,0)) AS onexsums,
	    CONVERT(DECIMAL(18,2),ISNULL(a.twoxsums,0)) AS twoxsums,
	    a.xsumscy,
        a.sxsumscy,
	    CONVERT(DECIMAL(18,2),ISNULL(a.sonessums,0)) AS sonessums,
		CONVERT(DECIMAL(18,2),ISNULL(a.onessums,0)) AS onessums,
		CONVERT(DECIMAL(18,2),ISNULL(a.twossums,0)) AS twossums,
        a.sumscy,
        a.ssumscy,
	    CONVERT(DECIMAL(18,2),ISNULL(a.sonestyjcsums,0)) AS sonestyjcsums,
		CONVERT(DECIMAL(18,2),ISNULL(a.onestyjcsums,0)) AS onestyjcsums,
		CONVERT(DECIMAL(18,2),ISNULL(a.twostyjcsums,0)) AS twostyjcsums,
        a.styjcsumscy,
        a.sstyjcsumscy,
	    CONVERT(DECIMAL(18,2),ISNULL(a.sonebilljcsums,0)) AS sonebilljcsums,
		CONVERT(DECIMAL(18,2),ISNULL(a.onebilljcsums,0)) AS onebilljcsums,
		CONVERT(DECIMAL(18,2),ISNULL(a.twobilljcsums,0)) AS twobilljcsums,
        a.billjcsumscy,
        a.sbilljcsumscy,
	    CONVERT(DECIMAL(18,2),ISNULL(a.sonecodenums,0)) AS sonecodenums,
		CONVERT(DECIMAL(18,2),ISNULL(a.onecodenums,0)) AS onecodenums,
		CONVERT(DECIMAL(18,2),ISNULL(a.twocodenums,0)) AS twocodenums,a.codenumscy,a.scodenumscy
INTO #depthznums
FROM #hznums a
INNER JOIN b_depot b ON a.depot_id = b.id
INNER JOIN b_merchant c ON b.parentid = c.id

SELECT ROW_NUMBER()OVER(ORDER BY merchantname,deptname) AS xhao, 	
        CASE WHEN grouping(merchantname) =1 THEN '合计' ELSE CAST( merchantname AS varchar) END merchantname,
	    CASE WHEN grouping(deptname) =1  AND  grouping(merchantname) =0  THEN '小计' ELSE CAST( deptname AS varchar) END deptname,			   
	    SUM(ISNULL(sonenums,0)) AS sonenums,SUM(onenums) AS onenums,SUM(twonums) AS twonums ,
		SUM(numscy) AS numscy,SUM(snumscy) AS snumscy,
        SUM(sonessums) AS sonessums,SUM(onessums) AS onessums,SUM(twossums) AS twossums,
		SUM(sumscy) AS sumscy,SUM(ssumscy) AS ssumscy,
	    SUM(sonecodenums) AS sonecodenums,SUM(onecodenums) AS onecodenums,SUM(twocodenums) AS twocodenums,
		SUM(codenumscy) AS codenumscy,SUM(scodenumscy) AS scodenumscy,
	    --客单价
		CONVERT(DECIMAL(18,2),(CASE WHEN SUM(sonecodenums)=0 THEN 0 WHEN SUM(sonecodenums)!=0 THEN SUM(ISNULL(sonessums,0))/ SUM(sonecodenums) END)) AS sonekdj ,
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(onecodenums)=0 THEN 0 WHEN SUM(onecodenums)!=0 THEN SUM(onessums)/ SUM(onecodenums) END)) AS onekdj ,
        CONVERT(DECIMAL(18,2),(CASE WHEN SUM(twocodenums)=0 THEN 0 WHEN SUM(twocodenums)!=0 THEN SUM(twossums) /SUM(twocodenums) END)) AS twokdj ,
		(CONVERT(DECIMAL(18,2), (CASE WHEN SUM(twocodenums)=0 THEN 0 WHEN SUM(twocodenums)!=0 THEN SUM(twossums) /SUM(twocodenums) END) -
		(CASE WHEN SUM(onecodenums)=0 THEN 0 WHEN SUM(onecodenums)!=0 THEN SUM(onessums)/ SUM(onecodenums) END))) AS kdjcy,
		(CONVERT(DECIMAL(18,2), (CASE WHEN SUM(twocodenums)=0 THEN 0 WHEN SUM(twocodenums)!=0 THEN SUM(twossums) /SUM(twocodenums) END) -
		(CASE WHEN SUM(sonecodenums)=0 THEN 0 WHEN SUM(sonecodenums)!=0 THEN SUM(sonessums)/SUM(sonecodenums) END))) AS skdjcy,
		--连带率
		CONVERT(DECIMAL(18,2),(CASE WHEN SUM(CONVERT(DECIMAL(18,2),sonecodenums))=0 THEN 0 
            WHEN SUM(CONVERT(DECIMAL(18,2),sonecodenums))!=0 THEN SUM( CONVERT(DECIMAL(18,2),sonenums) )/ SUM(CONVERT(DECIMAL(18,2),sonecodenums)) END)) AS soneldlv,
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(CONVERT(DECIMAL(18,2),onecodenums))=0 THEN 0 
            WHEN SUM(CONVERT(DECIMAL(18,2),onecodenums))!=0 THEN SUM( CONVERT(DECIMAL(18,2),onenums) )/ SUM(CONVERT(DECIMAL(18,2),onecodenums)) END)) AS oneldlv,
		CONVERT(DECIMAL(18,2),(CASE WHEN SUM(twocodenums)=0 THEN 0 WHEN SUM(twocodenums)!=0 THEN SUM(CONVERT(DECIMAL(18,2),twonums)) /SUM(twocodenums) END)) AS twoldlv,
		(CONVERT(DECIMAL(18,2), (CASE WHEN SUM(twocodenums)=0 THEN 0
            WHEN SUM(twocodenums)!=0 THEN SUM(CONVERT(DECIMAL(18,2),twonums)) / SUM(CONVERT(DECIMAL(18,2),twocodenums)) END) -
		(CASE WHEN SUM(CONVERT(DECIMAL(18,2),onecodenums))=0 THEN 0
			WHEN SUM(CONVERT(DECIMAL(18,2),onecodenums))!=0 THEN SUM(CONVERT(DECIMAL(18,2),onenums))/ SUM(CONVERT(DECIMAL(18,2),onecodenums)) END))) AS ldlvcy, 
		(CONVERT(DECIMAL(18,2), (CASE WHEN SUM(twocodenums)=0 THEN 0 WHEN SUM(twocodenums)!=0 THEN SUM(CONVERT(DECIMAL(18,2),twonums)) /SUM(CONVERT(DECIMAL(18,2),twocodenums)) END) -
		(CASE WHEN SUM(CONVERT(DECIMAL(18,2),sonecodenums))=0 THEN 0 
            WHEN SUM(CONVERT(DECIMAL(18,2),sonecodenums))!=0 THEN SUM(CONVERT(DECIMAL(18,2),sonenums))/ SUM(CONVERT(DECIMAL(18,2),sonecodenums)) END))) AS sldlvcy,
	    --平均折扣
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(sonexsums)=0 THEN 0 WHEN SUM(sonexsums)!=0 THEN SUM(ISNULL(sonessums,0)) / SUM(sonexsums) END)) AS sonedis,
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(onexsums)=0 THEN 0 WHEN SUM(onexsums)!=0 THEN SUM(onessums) / SUM(onexsums) END)) AS onedis,
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(twoxsums)=0 THEN 0 WHEN SUM(twoxsums)!=0 THEN SUM(twossums) / SUM(twoxsums) END)) AS twodis,
	   (CONVERT(DECIMAL(18,2),(CASE WHEN SUM(twoxsums)=0 THEN 0 WHEN SUM(twoxsums)!=0 THEN SUM(twossums) / SUM(twoxsums) END) -
	   (CASE WHEN SUM(onexsums)=0 THEN 0 WHEN SUM(onexsums)!=0 THEN SUM(onessums) / SUM(onexsums) END))) AS discy,
	   (CONVERT(DECIMAL(18,2), (CASE WHEN SUM(twoxsums)=0 THEN 0 WHEN SUM(twoxsums)!=0 THEN SUM(twossums) / SUM(twoxsums) END) -
	   (CASE WHEN SUM(sonexsums)=0 THEN 0 WHEN SUM(sonexsums)!=0 THEN SUM(sonessums)/SUM(sonexsums) END))) AS sdiscy,
        --款式成本毛利额
		SUM(ISNULL(sonessums,0)) - SUM(ISNULL(sonestyjcsums,0)) AS sonestyprofit ,
	    SUM(ISNULL(onessums,0)) - SUM(ISNULL(onestyjcsums,0)) AS onestyprofit ,
        SUM(ISNULL(twossums,0)) - SUM(ISNULL(twostyjcsums,0)) AS twostyprofit ,
	   (SUM(ISNULL(twossums,0)) - SUM(ISNULL(twostyjcsums,0))) - (SUM(ISNULL(onessums,0)) - SUM(ISNULL(onestyjcsums,0))) AS styprofitcy,
	   (SUM(ISNULL(twossums,0)) - SUM(ISNULL(twostyjcsums,0))) - (SUM(ISNULL(sonessums,0)) - SUM(ISNULL(sonestyjcsums,0))) AS sstyprofitcy,
        --单据成本毛利额
		SUM(ISNULL(sonessums,0)) - SUM(ISNULL(sonebilljcsums,0)) AS sonebillprofit ,
	    SUM(ISNULL(onessums,0)) - SUM(ISNULL(onebilljcsums,0)) AS onebillprofit ,
        SUM(ISNULL(twossums,0)) - SUM(ISNULL(twobilljcsums,0)) AS twobillprofit ,
	   (SUM(ISNULL(twossums,0)) - SUM(ISNULL(twobilljcsums,0))) - (SUM(ISNULL(onessums,0)) - SUM(ISNULL(onebilljcsums,0))) AS billprofitcy,
	   (SUM(ISNULL(twossums,0)) - SUM(ISNULL(twobilljcsums,0))) - (SUM(ISNULL(sonessums,0)) - SUM(ISNULL(sonebilljcsums,0))) AS sbillprofitcy,  
        --款式成本毛利率
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(sonessums)=0 THEN 0 WHEN SUM(sonessums)!=0 THEN (SUM(ISNULL(sonessums,0)) - SUM(ISNULL(sonestyjcsums,0))) / SUM(sonessums) END)) AS sonestyprofit_rate,
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(onessums)=0 THEN 0 WHEN SUM(onessums)!=0 THEN (SUM(ISNULL(onessums,0)) - SUM(ISNULL(onestyjcsums,0))) / SUM(onessums) END)) AS onestyprofit_rate,
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(twossums)=0 THEN 0 WHEN SUM(twossums)!=0 THEN (SUM(ISNULL(twossums,0)) - SUM(ISNULL(twostyjcsums,0))) / SUM(twossums) END)) AS twostyprofit_rate,
	   (CONVERT(DECIMAL(18,2),(CASE WHEN SUM(twossums)=0 THEN 0 WHEN SUM(twossums)!=0 THEN (SUM(ISNULL(twossums,0)) - SUM(ISNULL(twostyjcsums,0))) / SUM(twossums) END) -
	   (CASE WHEN SUM(onessums)=0 THEN 0 WHEN SUM(onessums)!=0 THEN (SUM(ISNULL(onessums,0)) - SUM(ISNULL(onestyjcsums,0))) / SUM(onessums) END))) AS styprofitcy_rate,
	   (CONVERT(DECIMAL(18,2), (CASE WHEN SUM(twossums)=0 THEN 0 WHEN SUM(twossums)!=0 THEN (SUM(ISNULL(twossums,0)) - SUM(ISNULL(twostyjcsums,0))) / SUM(twossums) END) -
	   (CASE WHEN SUM(sonessums)=0 THEN 0 WHEN SUM(sonessums)!=0 THEN (SUM(ISNULL(sonessums,0)) - SUM(ISNULL(sonestyjcsums,0))) / SUM(sonessums) END))) AS sstyprofitcy_rate,
        --单据成本毛利率
	   	CONVERT(DECIMAL(18,2),(CASE WHEN SUM(sonessums)=0 THEN 0 WHEN SUM(sonessums)!=0 THEN (SUM(ISNULL(sonessums,0)) - SUM(ISNULL(sonebilljcsums,0))) / SUM(sonessums) END)) AS sonebillprofit_rate,
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(onessums)=0 THEN 0 WHEN SUM(onessums)!=0 THEN (SUM(ISNULL(onessums,0)) - SUM(ISNULL(onebilljcsums,0))) / SUM(onessums) END)) AS onebillprofit_rate,
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(twossums)=0 THEN 0 WHEN SUM(twossums)!=0 THEN (SUM(ISNULL(twossums,0)) - SUM(ISNULL(twobilljcsums,0))) / SUM(twossums) END)) AS twobillprofit_rate,
	   (CONVERT(DECIMAL(18,2),(CASE WHEN SUM(twossums)=0 THEN 0 WHEN SUM(twossums)!=0 THEN (SUM(ISNULL(twossums,0)) - SUM(ISNULL(twobilljcsums,0))) / SUM(twossums) END) -
	   (CASE WHEN SUM(onessums)=0 THEN 0 WHEN SUM(onessums)!=0 THEN (SUM(ISNULL(onessums,0)) - SUM(ISNULL(onebilljcsums,0))) / SUM(onessums) END))) AS billprofitcy_rate,
	   (CONVERT(DECIMAL(18,2), (CASE WHEN SUM(twossums)=0 THEN 0 WHEN SUM(twossums)!=0 THEN (SUM(ISNULL(twossums,0)) - SUM(ISNULL(twobilljcsums,0))) / SUM(twossums) END) -
	   (CASE WHEN SUM(sonessums)=0 THEN 0 WHEN SUM(sonessums)!=0 THEN (SUM(ISNULL(sonessums,0)) - SUM(ISNULL(sonebilljcsums,0))) / SUM(sonessums) END))) AS sbillprofitcy_rate
INTO @@temptable
FROM  #depthznums
GROUP BY merchantname,deptname 
with rollup");

            #endregion

            // The previous-previous and current ranges are cut to their first ten characters and
            // widened to cover whole days: begin at 00:00:00.000, end at 23:59:59.996. A SQL
            // Server datetime stores 1/300-second ticks, so .996 rounds to .997, the last tick of
            // the day; .999 would round up to the next midnight and pull in the following day's
            // sales. Substring(0, 10) throws ArgumentOutOfRangeException when a value is shorter
            // than ten characters. The last-period bounds are passed through unchanged, so BETWEEN
            // uses whatever time of day those strings carry.
            oSql.Execute(new
            {
                onefilter_begdate = p.Get("onefilter_begdate").Value.Substring(0, 10) + " 00:00:00.000",
                onefilter_enddate = p.Get("onefilter_enddate").Value.Substring(0, 10) + " 23:59:59.996",
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value,
                twofilter_begdate = p.Get("twofilter_begdate").Value.Substring(0, 10) + " 00:00:00.000",
                twofilter_enddate = p.Get("twofilter_enddate").Value.Substring(0, 10) + " 23:59:59.996"
            });

            // The caller reads the report rows from this temp table name. The name is only useful
            // while the temp table still exists for the caller.
            return oSql.TableName;
        }

        /// <summary>
        /// Same three-period comparison as GetStyleInfo, but summed per settlement party
        /// (b_merchant.s_name) with one ROLLUP level. The result has one row per party plus a 合计
        /// grand-total row. Stores are first aggregated by party name, so two parties with the same
        /// s_name merge into one row.
        /// </summary>
        public string GetStyleInfo2(DbReport db, CloudParamEntity p)
        {
            // A new builder per call gives this report its own script buffer and result table
            // name. In this method the split from the store-level report comes at #mercanthznums,
            // which sums the per-store rows by party name after ISNULL and DECIMAL(18,2) casts.
            // The final ROLLUP therefore adds whole party rows, and its 合计 row is the sum of those
            // party rows. Because receipt counts reach the ratios as decimals, 客单价 and 连带率 divide
            // decimals rather than integers. With integers, 20 items on 8 receipts would give 2 in
            // T-SQL instead of 2.50.
            SqlBuilderEntity oSql = new SqlBuilderEntity(db);
            // The script below joins #sty and #dpt without creating either, so both must already
            // exist when it runs.
            oSql.AddPowerStyle(p);
            // A store that passes #dpt can still drop out here, because #hznums is inner-joined to
            // b_depot by id and then to b_merchant through parentid. A missing store row or parent
            // party removes all of that store's periods. The party label is produced by CAST to
            // varchar with no length, which keeps at most 30 characters, while grouping still uses
            // the full s_name. Every total is held as DECIMAL(18,2), so any sum must stay below
            // 10^16 or the conversion raises an arithmetic overflow error. The current-price and
            // cost totals reach the result only through the discount and profit columns.
            oSql.AddPowerDepot(p);
            #region SQL语句
            // Receipt counts come from distinct (depot_id, code) pairs per store. A receipt with
            // several lines therefore counts once, while the same code in two stores counts twice.
            // Line amounts are quantity times unit price or cost: x_price gives the amount at
            // current price, s_price the sales amount, the bill's j_cost the bill cost, and the
            // style's j_cost the style cost. A store counts in a period only if it has a matching
            // line there, because the receipt count and sums are inner-joined by depot_id. The
            // FULL JOINs keep a store that sold in any one period. A period where the store has no
            // row yields NULL, which ISNULL turns into 0 in the difference columns, so each
            // difference is the current value minus the earlier one.
            oSql.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#cloth')<>0 DROP TABLE #cloth;
SELECT a.id AS clothing_id,a.clothingid,a.style_id,a.color_id,a.size_id,b.j_cost
INTO #cloth
FROM dbo.b_clothing AS a
INNER JOIN dbo.b_style AS b ON a.style_id = b.id
INNER JOIN #sty AS t1 ON b.id = t1.id

--上上期销售查询
IF OBJECT_ID('tempdb.dbo.#soneretail')<>0 DROP TABLE #soneretail;
SELECT c.depot_id,c.id AS retail_id,c.code,a.clothing_id,b.clothingid,b.style_id,b.color_id,b.size_id,a.nums,a.x_price,a.s_price,a.j_cost AS bill_j_cost,b.j_cost AS sty_j_cost
INTO #soneretail
FROM u_retailsub a (NOLOCK)
INNER JOIN #cloth b ON a.clothing_id = b.clothing_id
INNER JOIN u_retail c (NOLOCK) ON a.code=c.id
INNER JOIN #dpt dpt ON c.depot_id=dpt.id
WHERE ISNULL(c.sure,0)>=1 AND c.sure_date BETWEEN @onefilter_begdate AND @onefilter_enddate 

--时间段1销售查询上期
IF OBJECT_ID('tempdb.dbo.#oneretail')<>0 DROP TABLE #oneretail;
SELECT c.depot_id,c.id AS retail_id,c.code,a.clothing_id,b.clothingid,b.style_id,b.color_id,b.size_id,a.nums,a.x_price,a.s_price,a.j_cost AS bill_j_cost,b.j_cost AS sty_j_cost
INTO #oneretail
FROM u_retailsub a (NOLOCK)
INNER JOIN #cloth b ON a.clothing_id = b.clothing_id
INNER JOIN u_retail c (NOLOCK) ON a.code=c.id
INNER JOIN #dpt dpt ON c.depot_id=dpt.id
WHERE ISNULL(c.sure,0)>=1 AND c.sure_date BETWEEN @filter_begdate AND @filter_enddate 

--时间段2本期销售查询
IF OBJECT_ID('tempdb.dbo.#tworetail')<>0 DROP TABLE #tworetail;
SELECT c.depot_id,c.id AS retail_id,c.code,a.clothing_id,b.clothingid,b.style_id,b.color_id,b.size_id,a.nums,a.x_price,a.s_price,a.j_cost AS bill_j_cost,b.j_cost AS sty_j_cost
INTO #tworetail
FROM u_retailsub a (NOLOCK)
INNER JOIN #cloth b ON a.clothing_id = b.clothing_id
INNER JOIN u_retail c (NOLOCK) ON a.code=c.id
INNER JOIN #dpt dpt ON c.depot_id=dpt.id
WHERE ISNULL(c.sure,0)>=1 AND c.sure_date BETWEEN @twofilter_begdate AND @twofilter_enddate

--销售数量
--销售金额
--销售单数
--客单价 = 销售金额 ÷ 成交总笔数
--连带率 = 销售数量 ÷ 销售小票数量
--平均折扣 = 销售金额 ÷ 单据现价金额
--款式毛利额 = 销售金额 - 款式实际成本价 * 销售数量   {受人的成本价权限控制}
--单据毛利额 = 销售金额 - 单据成本价 * 销售数量   {受人的成本价权限控制}
--款式毛利率 = [(销售金额 - 款式实际成本价 * 销售数量) ÷ 销售金额] * 100%   {受人的成本价权限控制}
--单据毛利率 = [(销售金额 - 单据成本价 * 销售数量) ÷ 销售金额] * 100%   {受人的成本价权限控制}
---------------------------------------------------------------------------------
/*上上期计算*/
--查询单数
IF OBJECT_ID('tempdb.dbo.#soneld')<>0 DROP TABLE #soneld;
SELECT depot_id,count(code) AS onecodenums
INTO #soneld
FROM (
    SELECT depot_id,code
    FROM #soneretail
    GROUP BY depot_id,code
) b
GROUP BY depot_id

--查询销售数量和金额
IF OBJECT_ID('tempdb.dbo.#soneretailnums')<>0 DROP TABLE #soneretailnums;
SELECT a.depot_id,SUM(a.nums) AS onenums,
       SUM(a.nums*a.x_price) AS onexsums,
       SUM(a.nums*a.s_price) AS onessums,
       SUM(a.nums*a.bill_j_cost) AS onebilljcsums,
       SUM(a.nums*a.sty_j_cost) AS onestyjcsums
INTO #soneretailnums
FROM #soneretail a 
GROUP BY a.depot_id

--汇总查询上上期
IF OBJECT_ID('tempdb.dbo.#soneretailnumssub')<>0 DROP TABLE #soneretailnumssub;
SELECT a.depot_id,a.onenums,a.onexsums,a.onessums,a.onebilljcsums,a.onestyjcsums,b.onecodenums
INTO #soneretailnumssub
FROM #soneretailnums a 
INNER JOIN #soneld b ON a.depot_id = b.depot_id
---------------------------------------------------------------------------------
/*上期计算*/
--查询单数
IF OBJECT_ID('tempdb.dbo.#oneld')<>0 DROP TABLE #oneld;
SELECT depot_id,count(code) AS onecodenums
INTO #oneld
FROM (
    SELECT depot_id,code
    FROM #oneretail
    GROUP BY depot_id,code
) b
GROUP BY depot_id;

--查询销售数量和金额
IF OBJECT_ID('tempdb.dbo.#oneretailnums')<>0 DROP TABLE #oneretailnums;
SELECT a.depot_id,SUM(a.nums) AS onenums,
       SUM(a.nums*a.x_price) AS onexsums,
       SUM(a.nums*a.s_price) AS onessums,
       SUM(a.nums*a.bill_j_cost) AS onebilljcsums,
       SUM(a.nums*a.sty_j_cost) AS onestyjcsums
INTO #oneretailnums
FROM #oneretail a 
GROUP BY a.depot_id

--汇总查询上期
IF OBJECT_ID('tempdb.dbo.#oneretailnumssub')<>0 DROP TABLE #oneretailnumssub;
SELECT a.depot_id,a.onenums,a.onexsums,a.onessums,a.onebilljcsums,a.onestyjcsums,b.onecodenums
INTO #oneretailnumssub
FROM #oneretailnums a 
INNER JOIN #oneld b ON a.depot_id=b.depot_id
---------------------------------------------------------------------------------
/*本期*/
/*时间1计算*/
--查询单数
IF OBJECT_ID('tempdb.dbo.#twold')<>0 DROP TABLE #twold;
SELECT depot_id,count(code) AS twocodenums
INTO #twold
FROM (
    SELECT depot_id,code
    FROM #tworetail
    GROUP BY depot_id,code
) b
GROUP BY depot_id

--查询销售数量和金额
IF OBJECT_ID('tempdb.dbo.#tworetaillnums')<>0 DROP TABLE #tworetaillnums;
SELECT a.depot_id,SUM(a.nums) AS twonums,
       SUM(a.nums*a.x_price) AS twoxsums,
       SUM(a.nums*a.s_price) AS twossums,
       SUM(a.nums*a.bill_j_cost) AS twobilljcsums,
       SUM(a.nums*a.sty_j_cost) AS twostyjcsums
INTO #tworetaillnums
FROM #tworetail a 
GROUP BY a.depot_id

--汇总查询本期
IF OBJECT_ID('tempdb.dbo.#tworetailnumssub')<>0 DROP TABLE #tworetailnumssub;
SELECT a.depot_id,a.twonums,a.twoxsums,a.twossums,a.twobilljcsums,a.twostyjcsums,b.twocodenums
INTO #tworetailnumssub
FROM #tworetaillnums AS a 
INNER JOIN #twold AS b ON a.depot_id=b.depot_id
---------------------------------------------------------------------------------

--汇总上上期、上期、本期
IF OBJECT_ID('tempdb.dbo.#hznums')<>0 DROP TABLE #hznums;
SELECT COALESCE(a.depot_id,b.depot_id,c.depot_id) AS depot_id,
    --销售数量
	c.onenums AS sonenums,
	b.onenums,
	a.twonums,
    CONVERT(DECIMAL(18,2),a.twonums) -CONVERT(DECIMAL(18,2),ISNULL(b.onenums,0)) AS numscy,  --上期差异
	CONVERT(DECIMAL(18,2),a.twonums) -CONVERT(DECIMAL(18,2),ISNULL(c.onenums,0)) AS snumscy, --上上期差异
	--销售现价金额
	CONVERT(DECIMAL(18,2),c.onexsums) AS sonexsums,
    CONVERT(DECIMAL(18,2),b.onexsums) AS onexsums,
	CONVERT(DECIMAL(18,2),a.twoxsums) AS twoxsums,
    CONVERT(DECIMAL(18,2),a.twoxsums) -CONVERT(DECIMAL(18,2),ISNULL(b.onexsums,0)) AS xsumscy,
	CONVERT(DECIMAL(18,2),a.twoxsums) -CONVERT(DECIMAL(18,2),ISNULL(c.onexsums,0)) AS sxsumscy,
	--销售金额
	CONVERT(DECIMAL(18,2),c.onessums) AS sonessums,
    CONVERT(DECIMAL(18,2),b.onessums) AS onessums,
	CONVERT(DECIMAL(18,2),a.twossums) AS twossums,
    CONVERT(DECIMAL(18,2),a.twossums) -CONVERT(DECIMAL(18,2),ISNULL(b.onessums,0)) AS sumscy,
	CONVERT(DECIMAL(18,2),a.twossums) -CONVERT(DECIMAL(18,2),ISNULL(c.onessums,0)) AS ssumscy,
    --款式成本金额
    CONVERT(DECIMAL(18,2),c.onestyjcsums) AS sonestyjcsums,
    CONVERT(DECIMAL(18,2),b.onestyjcsums) AS onestyjcsums,
    CONVERT(DECIMAL(18,2),a.twostyjcsums) AS twostyjcsums,
    CONVERT(DECIMAL(18,2),a.twostyjcsums) - CONVERT(DECIMAL(18,2),ISNULL(b.onestyjcsums,0)) AS styjcsumscy,
    CONVERT(DECIMAL(18,2),a.twostyjcsums) - CONVERT(DECIMAL(18,2),ISNULL(c.onestyjcsums,0)) AS sstyjcsumscy,
    --单据成本金额
    CONVERT(DECIMAL(18,2),c.onebilljcsums) AS sonebilljcsums,
    CONVERT(DECIMAL(18,2),b.onebilljcsums) AS onebilljcsums,
    CONVERT(DECIMAL(18,2),a.twobilljcsums) AS twobilljcsums,
    CONVERT(DECIMAL(18,2),a.twobilljcsums) - CONVERT(DECIMAL(18,2),ISNULL(b.onebilljcsums,0)) AS billjcsumscy,
    CONVERT(DECIMAL(18,2),a.twobilljcsums) - CONVERT(DECIMAL(18,2),ISNULL(c.onebilljcsums,0)) AS sbilljcsumscy,
	--销售单数
	c.onecodenums AS sonecodenums,
    b.onecodenums,
	a.twocodenums,
	CONVERT(DECIMAL(18,2),a.twocodenums)-CONVERT(DECIMAL(18,2),ISNULL(b.onecodenums,0)) AS codenumscy,
	CONVERT(DECIMAL(18,2),a.twocodenums)-CONVERT(DECIMAL(18,2),ISNULL(c.onecodenums,0)) AS scodenumscy
INTO #hznums
FROM #tworetailnumssub AS a 
FULL JOIN #oneretailnumssub AS b ON a.depot_id = b.depot_id
FULL JOIN #soneretailnumssub AS c ON a.depot_id = c.depot_id

--按结算方汇总
IF OBJECT_ID('tempdb.dbo.#mercanthznums')<>0 DROP TABLE #mercanthznums;
SELECT c.s_name,
    SUM(CONVERT(DECIMAL(18,2),ISNULL(a.sonenums,0))) AS sonenums , 
	SUM(CONVERT(DECIMAL(18,2),ISNULL(a.onenums,0))) AS onenums,
	SUM(CONVERT(DECIMAL(18,2),ISNULL(a.twonums,0))) AS twonums,
	SUM(a.numscy) AS numscy,
    SUM(a.snumscy) AS snumscy ,
	SUM(CONVERT(DECIMAL(18,2),ISNULL(a.sonexsums,0))) AS sonexsums,
	SUM(CONVERT(DECIMAL(18,2),ISNULL(a.onexsums,0))) AS onexsums,
	SUM(CONVERT(DECIMAL(18,2),ISNULL(a.twoxsums,0))) AS twoxsums,
	SUM(a.xsumscy) AS xsumscy,
    SUM(a.sxsumscy) AS sxsumscy,
	SUM(CONVERT(DECIMAL(18,2),ISNULL(a.sonessums,0))) AS sonessums,
	SUM(CONVERT(DECIMAL(18,2),ISNULL(a.onessums,0))) AS onessums,
	SUM(CONVERT(DECIMAL(18,2),ISNULL(a.twossums,0))) AS twossums,
	SUM(a.sumscy) AS sumscy,
    SUM(a.ssumscy) AS ssumscy,
	SUM(CONVERT(DECIMAL(18,2),ISNULL(a.sonestyjcsums,0))) AS sonestyjcsums,
	SUM(CONVERT(DECIMAL(18,2),ISNULL(a.onestyjcsums,0))) AS onestyjcsums,
	SUM(CONVERT(DECIMAL(18,2),ISNULL(a.twostyjcsums,0))) AS twostyjcsums,
    SUM(a.styjcsumscy) AS styjcsumscy,
    SUM(a.sstyjcsumscy) AS sstyjcsumscy,
	SUM(CONVERT(DECIMAL(18,2),ISNULL(a.sonebilljcsums,0))) AS sonebilljcsums,
	SUM(CONVERT(DECIMAL(18,2),ISNULL(a.onebilljcsums,0))) AS onebilljcsums,
	SUM(CONVERT(DECIMAL(18,2),ISNULL(a.twobilljcsums,0))) AS twobilljcsums,
    SUM(a.billjcsumscy) AS billjcsumscy,
    SUM(a.sbilljcsumscy) AS sbilljcsumscy,
	SUM(CONVERT(DECIMAL(18,2),ISNULL(a.sonecodenums,0))) AS sonecodenums,
	SUM(CONVERT(DECIMAL(18,2),ISNULL(a.onecodenums,0))) AS onecodenums,
	SUM(CONVERT(DECIMAL(18,2),ISNULL(a.twocodenums,0))) AS twocodenums,
	SUM(a.codenumscy) AS codenumscy,
    SUM(a.scodenumscy) AS scodenumscy
INTO #mercanthznums
FROM #hznums a
INNER JOIN b_depot b ON a.depot_id = b.id
INNER JOIN b_merchant c ON b.parentid = c.id
GROUP BY c.s_name

SELECT  ROW_NUMBER()OVER(ORDER BY s_name) AS xhao,CASE WHEN grouping(s_name) =1 THEN '合计' ELSE CAST(s_name AS varchar) END s_name,		   
	    SUM(ISNULL(sonenums,0)) AS sonenums,SUM(onenums) AS onenums,SUM(twonums) AS twonums,SUM(numscy) AS numscy,SUM(snumscy) AS snumscy,
        SUM(sonessums) AS sonessums,SUM(onessums) AS onessums,SUM(twossums) AS twossums,SUM(sumscy) AS sumscy,SUM(ssumscy) AS ssumscy,
	    SUM(sonecodenums) AS sonecodenums,SUM(onecodenums) AS onecodenums,SUM(twocodenums) AS twocodenums,
	    SUM(codenumscy) AS codenumscy,SUM(scodenumscy) AS scodenumscy,
	    --客单价
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(sonecodenums)=0 THEN 0 WHEN SUM(sonecodenums)!=0 THEN SUM(ISNULL(sonessums,0)) / SUM(sonecodenums) END)) AS sonekdj ,
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(onecodenums)=0 THEN 0 WHEN SUM(onecodenums)!=0 THEN SUM(onessums) / SUM(onecodenums) END)) AS onekdj ,
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(twocodenums)=0 THEN 0 WHEN SUM(twocodenums)!=0 THEN SUM(twossums) / SUM(twocodenums) END)) AS twokdj ,
	    (CONVERT(DECIMAL(18,2),(CASE WHEN SUM(twocodenums)=0 THEN 0 WHEN SUM(twocodenums)!=0 THEN SUM(twossums) / SUM(twocodenums) END) -
	    (CASE WHEN SUM(onecodenums)=0 THEN 0 WHEN SUM(onecodenums)!=0 THEN SUM(onessums) / SUM(onecodenums) END))) AS kdjcy,
	    (CONVERT(DECIMAL(18,2), (CASE WHEN SUM(twocodenums)=0 THEN 0 WHEN SUM(twocodenums)!=0 THEN SUM(twossums) / SUM(twocodenums) END) -
	    (CASE WHEN SUM(sonecodenums)=0 THEN 0 WHEN SUM(sonecodenums)!=0 THEN SUM(sonessums)/SUM(sonecodenums) END))) AS skdjcy, 
        --连带率
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(CONVERT(DECIMAL(18,2),sonecodenums))=0 THEN 0 WHEN SUM(CONVERT(DECIMAL(18,2),sonecodenums))!=0 THEN SUM( CONVERT(DECIMAL(18,2),sonenums) )/ SUM(CONVERT(DECIMAL(18,2),sonecodenums)) END)) AS soneldlv,
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(CONVERT(DECIMAL(18,2),onecodenums))=0 THEN 0 WHEN SUM(CONVERT(DECIMAL(18,2),onecodenums))!=0 THEN SUM( CONVERT(DECIMAL(18,2),onenums) )/ SUM(CONVERT(DECIMAL(18,2),onecodenums)) END )) AS oneldlv ,
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(twocodenums)=0 THEN 0 WHEN SUM(twocodenums)!=0 THEN SUM(CONVERT(DECIMAL(18,2),twonums)) /SUM(twocodenums) END )) AS twoldlv,
	    (CONVERT(DECIMAL(18,2),(CASE WHEN SUM(twocodenums)=0 THEN 0 WHEN SUM(twocodenums)!=0 THEN SUM(CONVERT(DECIMAL(18,2),twonums)) /SUM(CONVERT(DECIMAL(18,2),twocodenums)) END) -
	    (CASE WHEN SUM(CONVERT(DECIMAL(18,2),onecodenums))=0 THEN 0  WHEN SUM(CONVERT(DECIMAL(18,2),onecodenums))!=0 THEN SUM(CONVERT(DECIMAL(18,2),onenums))/ SUM(CONVERT(DECIMAL(18,2),onecodenums)) END))) AS ldlvcy, 
	    (CONVERT(DECIMAL(18,2),(CASE WHEN SUM(twocodenums)=0 THEN 0 WHEN SUM(twocodenums)!=0 THEN SUM(CONVERT(DECIMAL(18,2),twonums)) /SUM(CONVERT(DECIMAL(18,2),twocodenums)) END)-
	    (CASE WHEN SUM(CONVERT(DECIMAL(18,2),sonecodenums))=0 THEN 0 WHEN SUM(CONVERT(DECIMAL(18,2),sonecodenums))!=0 THEN SUM(CONVERT(DECIMAL(18,2),sonenums))/ SUM(CONVERT(DECIMAL(18,2),sonecodenums)) END))) AS sldlvcy,
	    --平均折扣
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(sonexsums)=0 THEN 0 WHEN SUM(sonexsums)!=0 THEN SUM(ISNULL(sonessums,0)) / SUM(sonexsums) END)) AS sonedis,
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(onexsums)=0 THEN 0 WHEN SUM(onexsums)!=0 THEN SUM(onessums) / SUM(onexsums) END)) AS onedis,
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(twoxsums)=0 THEN 0 WHEN SUM(twoxsums)!=0 THEN SUM(twossums) / SUM(twoxsums) END)) AS twodis,
	    (CONVERT(DECIMAL(18,2),(CASE WHEN SUM(twoxsums)=0 THEN 0 WHEN SUM(twoxsums)!=0 THEN SUM(twossums) / SUM(twoxsums) END) -
	    (CASE WHEN SUM(onexsums)=0 THEN 0 WHEN SUM(onexsums)!=0 THEN SUM(onessums) / SUM(onexsums) END))) AS discy,
	    (CONVERT(DECIMAL(18,2), (CASE WHEN SUM(twoxsums)=0 THEN 0 WHEN SUM(twoxsums)!=0 THEN SUM(twossums) / SUM(twoxsums) END) -
	    (CASE WHEN SUM(sonexsums)=0 THEN 0 WHEN SUM(sonexsums)!=0 THEN SUM(sonessums)/SUM(sonexsums) END))) AS sdiscy,
        --款式成本毛利额
		SUM(ISNULL(sonessums,0)) - SUM(ISNULL(sonestyjcsums,0)) AS sonestyprofit ,
	    SUM(ISNULL(onessums,0)) - SUM(ISNULL(onestyjcsums,0)) AS onestyprofit ,
        SUM(ISNULL(twossums,0)) - SUM(ISNULL(twostyjcsums,0)) AS twostyprofit ,
	   (SUM(ISNULL(twossums,0)) - SUM(ISNULL(twostyjcsums,0))) - (SUM(ISNULL(onessums,0)) - SUM(ISNULL(onestyjcsums,0))) AS styprofitcy,
	   (SUM(ISNULL(twossums,0)) - SUM(ISNULL(twostyjcsums,0))) - (SUM(ISNULL(sonessums,0)) - SUM(ISNULL(sonestyjcsums,0))) AS sstyprofitcy,
        --单据成本毛利额
		SUM(ISNULL(sonessums,0)) - SUM(ISNULL(sonebilljcsums,0)) AS sonebillprofit ,
	    SUM(ISNULL(onessums,0)) - SUM(ISNULL(onebilljcsums,0)) AS onebillprofit ,
        SUM(ISNULL(twossums,0)) - SUM(ISNULL(twobilljcsums,0)) AS twobillprofit ,
	   (SUM(ISNULL(twossums,0)) - SUM(ISNULL(twobilljcsums,0))) - (SUM(ISNULL(onessums,0)) - SUM(ISNULL(onebilljcsums,0))) AS billprofitcy,
	   (SUM(ISNULL(twossums,0)) - SUM(ISNULL(twobilljcsums,0))) - (SUM(ISNULL(sonessums,0)) - SUM(ISNULL(sonebilljcsums,0))) AS sbillprofitcy,  
        --款式成本毛利率
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(sonessums)=0 THEN 0 WHEN SUM(sonessums)!=0 THEN (SUM(ISNULL(sonessums,0)) - SUM(ISNULL(sonestyjcsums,0))) / SUM(sonessums) END)) AS sonestyprofit_rate,
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(onessums)=0 THEN 0 WHEN SUM(onessums)!=0 THEN (SUM(ISNULL(onessums,0)) - SUM(ISNULL(onestyjcsums,0))) / SUM(onessums) END)) AS onestyprofit_rate,
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(twossums)=0 THEN 0 WHEN SUM(twossums)!=0 THEN (SUM(ISNULL(twossums,0)) - SUM(ISNULL(twostyjcsums,0))) / SUM(twossums) END)) AS twostyprofit_rate,
	   (CONVERT(DECIMAL(18,2),(CASE WHEN SUM(twossums)=0 THEN 0 WHEN SUM(twossums)!=0 THEN (SUM(ISNULL(twossums,0)) - SUM(ISNULL(twostyjcsums,0))) / SUM(twossums) END) -
	   (CASE WHEN SUM(onessums)=0 THEN 0 WHEN SUM(onessums)!=0 THEN (SUM(ISNULL(onessums,0)) - SUM(ISNULL(onestyjcsums,0))) / SUM(onessums) END))) AS styprofitcy_rate,
	   (CONVERT(DECIMAL(18,2), (CASE WHEN SUM(twossums)=0 THEN 0 WHEN SUM(twossums)!=0 THEN (SUM(ISNULL(twossums,0)) - SUM(ISNULL(twostyjcsums,0))) / SUM(twossums) END) -
	   (CASE WHEN SUM(sonessums)=0 THEN 0 WHEN SUM(sonessums)!=0 THEN (SUM(ISNULL(sonessums,0)) - SUM(ISNULL(sonestyjcsums,0))) / SUM(sonessums) END))) AS sstyprofitcy_rate,
        --单据成本毛利率
	   	CONVERT(DECIMAL(18,2),(CASE WHEN SUM(sonessums)=0 THEN 0 WHEN SUM(sonessums)!=0 THEN (SUM(ISNULL(sonessums,0)) - SUM(ISNULL(sonebilljcsums,0))) / SUM(sonessums) END)) AS sonebillprofit_rate,
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(onessums)=0 THEN 0 WHEN SUM(onessums)!=0 THEN (SUM(ISNULL(onessums,0)) - SUM(ISNULL(onebilljcsums,0))) / SUM(onessums) END)) AS onebillprofit_rate,
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(twossums)=0 THEN 0 WHEN SUM(twossums)!=0 THEN (SUM(ISNULL(twossums,0)) - SUM(ISNULL(twobilljcsums,0))) / SUM(twossums) END)) AS twobillprofit_rate,
	   (CONVERT(DECIMAL(18,2),(CASE WHEN SUM(twossums)=0 THEN 0 WHEN SUM(twossums)!=0 THEN (SUM(ISNULL(twossums,0)) - SUM(ISNULL(twobilljcsums,0))) / SUM(twossums) END) -
	   (CASE WHEN SUM(onessums)=0 THEN 0 WHEN SUM(onessums)!=0 THEN (SUM(ISNULL(onessums,0)) - SUM(ISNULL(onebilljcsums,0))) / SUM(onessums) END))) AS billprofitcy_rate,
	   (CONVERT(DECIMAL(18,2), (CASE WHEN SUM(twossums)=0 THEN 0 WHEN SUM(twossums)!=0 THEN (SUM(ISNULL(twossums,0)) - SUM(ISNULL(twobilljcsums,0))) / SUM(twossums) END) -
	   (CASE WHEN SUM(sonessums)=0 THEN 0 WHEN SUM(sonessums)!=0 THEN (SUM(ISNULL(sonessums,0)) - SUM(ISNULL(sonebilljcsums,0))) / SUM(sonessums) END))) AS sbillprofitcy_rate
INTO @@temptable
FROM  #mercanthznums 
GROUP BY s_name
with rollup");

            #endregion

            // Same date handling as in GetStyleInfo. Previous-previous and current ends become
            // whole-day bounds ending at 23:59:59.996, which rounds to the last datetime tick of
            // the day. The last-period bounds are passed verbatim. Any value shorter than ten
            // characters makes Substring throw before the query runs.
            oSql.Execute(new
            {
                onefilter_begdate = p.Get("onefilter_begdate").Value.Substring(0, 10) + " 00:00:00.000",
                onefilter_enddate = p.Get("onefilter_enddate").Value.Substring(0, 10) + " 23:59:59.996",
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value,
                twofilter_begdate = p.Get("twofilter_begdate").Value.Substring(0, 10) + " 00:00:00.000",
                twofilter_enddate =  p.Get("twofilter_enddate").Value.Substring(0, 10) + " 23:59:59.996"
            });

            // In this table the 合计 row carries xhao 1. Inside ROW_NUMBER the OVER clause sees the
            // grouping column s_name, which is NULL on the rollup row, not the '合计' label. NULL
            // sorts first in ascending order. For example, parties A and B give 合计 = 1, A = 2 and
            // B = 3. SELECT INTO stores no row order, so readers of the table have to sort by xhao
            // themselves.
            return oSql.TableName;
        }

        /// <summary>
        /// Same three-period comparison, but summed per store name (b_depot.s_name), with a single
        /// 合计 rollup row and no party subtotals. Stores are still inner-joined to b_merchant, so a
        /// store whose parentid matches no merchant drops out of the report. Stores that share an
        /// s_name are merged into one row.
        /// </summary>
        public string GetStyleInfo3(DbReport db, CloudParamEntity p)
        {
            // The profit amounts are plain differences of summed sales and summed cost, left
            // unrounded, and their *cy columns subtract whole-period profits. The rate columns
            // round each period separately, but their differences are rounded only once. For
            // example, a current margin of 0.255 shows as 0.26 and an earlier one of 0.2449 shows
            // as 0.24. Yet styprofitcy_rate rounds 0.0101 to 0.01, not 0.02, so a displayed
            // difference need not equal the gap between the two displayed rates.
            SqlBuilderEntity oSql = new SqlBuilderEntity(db);
            // Same setup as the other methods. The script reads #sty and #dpt and does not create
            // them, so both must exist before the text appended below runs.
            oSql.AddPowerStyle(p);
            // This report groups by b.s_name alone. The b_merchant join therefore only decides
            // which stores stay in, and with a single grouping column ROLLUP adds just the one 合计
            // row and no 小计. In #mercanthznums_depot each store name already has one row, so the
            // outer SUMs for a named row return that row's values unchanged. The period queries
            // read with NOLOCK, so rows from transactions not yet committed can be counted, and
            // two runs over the same ranges can differ while sales are being posted.
            oSql.AddPowerDepot(p);
            #region  SQL语句
            // Metric rules applied in the final SELECT, each computed from summed totals and
            // rounded to DECIMAL(18,2). 客单价 is sales amount ÷ receipts, e.g. 1000 / 8 = 125.00.
            // 连带率 is quantity ÷ receipts, e.g. 20 / 8 = 2.50. 平均折扣 is sales amount ÷ current-price
            // amount, e.g. 800 / 1000 = 0.80. The margin rates are (sales − cost) ÷ sales, kept as
            // a fraction rather than multiplied by 100, e.g. (1000 − 750) / 1000 = 0.25. Every
            // divisor is tested first, and a zero divisor yields 0 instead of a divide-by-zero
            // error. Each *cy column subtracts an earlier period's unrounded ratio from the
            // current one and rounds only the difference.
            oSql.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#cloth')<>0 DROP TABLE #cloth;
SELECT a.id AS clothing_id,a.clothingid,a.style_id,a.color_id,a.size_id,b.j_cost
INTO #cloth
FROM dbo.b_clothing AS a
INNER JOIN dbo.b_style AS b ON a.style_id = b.id
INNER JOIN #sty AS t1 ON b.id = t1.id

--上上期销售查询
IF OBJECT_ID('tempdb.dbo.#soneretail')<>0 DROP TABLE #soneretail;
SELECT c.depot_id,c.id AS retail_id,c.code,a.clothing_id,b.clothingid,b.style_id,b.color_id,b.size_id,a.nums,a.x_price,a.s_price,a.j_cost AS bill_j_cost,b.j_cost AS sty_j_cost
INTO #soneretail
FROM u_retailsub a (NOLOCK)
INNER JOIN #cloth b ON a.clothing_id = b.clothing_id
INNER JOIN u_retail c (NOLOCK) ON a.code=c.id
INNER JOIN #dpt dpt ON c.depot_id=dpt.id
WHERE ISNULL(c.sure,0)>=1 AND c.sure_date BETWEEN @onefilter_begdate AND @onefilter_enddate 

--时间段1销售查询上期
IF OBJECT_ID('tempdb.dbo.#oneretail')<>0 DROP TABLE #oneretail;
SELECT c.depot_id,c.id AS retail_id,c.code,a.clothing_id,b.clothingid,b.style_id,b.color_id,b.size_id,a.nums,a.x_price,a.s_price,a.j_cost AS bill_j_cost,b.j_cost AS sty_j_cost
INTO #oneretail
FROM u_retailsub a (NOLOCK)
INNER JOIN #cloth b ON a.clothing_id = b.clothing_id
INNER JOIN u_retail c (NOLOCK) ON a.code=c.id
INNER JOIN #dpt dpt ON c.depot_id=dpt.id
WHERE ISNULL(c.sure,0)>=1 AND c.sure_date BETWEEN @filter_begdate AND @filter_enddate 

--时间段2本期销售查询
IF OBJECT_ID('tempdb.dbo.#tworetail')<>0 DROP TABLE #tworetail;
SELECT c.depot_id,c.id AS retail_id,c.code,a.clothing_id,b.clothingid,b.style_id,b.color_id,b.size_id,a.nums,a.x_price,a.s_price,a.j_cost AS bill_j_cost,b.j_cost AS sty_j_cost
INTO #tworetail
FROM u_retailsub a (NOLOCK)
INNER JOIN #cloth b ON a.clothing_id = b.clothing_id
INNER JOIN u_retail c (NOLOCK) ON a.code=c.id
INNER JOIN #dpt dpt ON c.depot_id=dpt.id
WHERE ISNULL(c.sure,0)>=1 AND c.sure_date BETWEEN @twofilter_begdate AND @twofilter_enddate

--销售数量
--销售金额
--销售单数
--客单价=销售总额÷成交总笔数
--连带率 = 销售总数量 ÷ 销售小票数量
--平均折扣 = 销售金额 ÷ 单据现价金额
--款式毛利额 = 销售金额 - 款式实际成本价 * 销售数量   {受人的成本价权限控制}
--单据毛利额 = 销售金额 - 单据成本价 * 销售数量   {受人的成本价权限控制}
--款式毛利率 = [(销售金额 - 款式实际成本价 * 销售数量) ÷ 销售金额] * 100%   {受人的成本价权限控制}
--单据毛利率 = [(销售金额 - 单据成本价 * 销售数量) ÷ 销售金额] * 100%   {受人的成本价权限控制}

/*上上期计算*/
--查询单数
IF OBJECT_ID('tempdb.dbo.#soneld')<>0 DROP TABLE #soneld;
SELECT depot_id,count(code) AS onecodenums
INTO #soneld
FROM (
    SELECT depot_id,code
    FROM #soneretail
    GROUP BY depot_id,code
) b
GROUP BY depot_id
--查询销售数量和金额
IF OBJECT_ID('tempdb.dbo.#soneretailnums')<>0 DROP TABLE #soneretailnums;
SELECT a.depot_id,SUM(a.nums) AS onenums,
       SUM(a.nums*a.x_price) AS onexsums,
       SUM(a.nums*a.s_price) AS onessums,
       SUM(a.nums*a.bill_j_cost) AS onebilljcsums,
       SUM(a.nums*a.sty_j_cost) AS onestyjcsums
INTO #soneretailnums
FROM #soneretail a 
GROUP BY a.depot_id

--汇总查询上上期
IF OBJECT_ID('tempdb.dbo.#soneretailnumssub')<>0 DROP TABLE #soneretailnumssub;
SELECT a.depot_id,a.onenums,a.onexsums,a.onessums,a.onebilljcsums,a.onestyjcsums,b.onecodenums
INTO #soneretailnumssub
FROM #soneretailnums a 
INNER JOIN #soneld b 
ON a.depot_id=b.depot_id

/*上期计算*/
--查询单数
IF OBJECT_ID('tempdb.dbo.#oneld')<>0 DROP TABLE #oneld;
SELECT depot_id,count(code) AS onecodenums
INTO #oneld
FROM (
    SELECT depot_id,code
    FROM #oneretail
    GROUP BY depot_id,code                
) b
GROUP BY depot_id
--查询销售数量和金额
IF OBJECT_ID('tempdb.dbo.#oneretailnums')<>0 DROP TABLE #oneretailnums;
SELECT a.depot_id,SUM(a.nums) AS onenums,
       SUM(a.nums*a.x_price) AS onexsums,
       SUM(a.nums*a.s_price) AS onessums,
       SUM(a.nums*a.bill_j_cost) AS onebilljcsums,
       SUM(a.nums*a.sty_j_cost) AS onestyjcsums
INTO #oneretailnums
FROM #oneretail a 
GROUP BY a.depot_id

--汇总查询时间段1
IF OBJECT_ID('tempdb.dbo.#oneretailnumssub')<>0 DROP TABLE #oneretailnumssub;
SELECT a.depot_id,a.onenums,a.onexsums,a.onessums,a.onebilljcsums,a.onestyjcsums,b.onecodenums
INTO #oneretailnumssub
FROM #oneretailnums a 
INNER JOIN #oneld b ON a.depot_id=b.depot_id

/*本期*/
/*时间1计算*/
--查询单数
IF OBJECT_ID('tempdb.dbo.#twold')<>0 DROP TABLE #twold;
SELECT depot_id,count(code) AS twocodenums
INTO #twold
FROM (
    SELECT depot_id,code
    FROM #tworetail
    GROUP BY depot_id,code                
) b
GROUP BY depot_id
--查询销售数量和金额
IF OBJECT_ID('tempdb.dbo.#tworetaillnums')<>0 DROP TABLE #tworetaillnums;
SELECT a.depot_id,SUM(a.nums) AS twonums,
       SUM(a.nums*a.x_price) AS twoxsums,
       SUM(a.nums*a.s_price) AS twossums,
       SUM(a.nums*a.bill_j_cost) AS twobilljcsums,
       SUM(a.nums*a.sty_j_cost) AS twostyjcsums
INTO #tworetaillnums
FROM #tworetail a 
GROUP BY a.depot_id

--汇总查询时间段2
IF OBJECT_ID('tempdb.dbo.#tworetailnumssub')<>0 DROP TABLE #tworetailnumssub;
SELECT a.depot_id,a.twonums,a.twoxsums,a.twossums,a.twobilljcsums,a.twostyjcsums,b.twocodenums
INTO #tworetailnumssub
FROM #tworetaillnums a 
INNER JOIN #twold b ON a.depot_id=b.depot_id

--汇总上上期、上期、本期
IF OBJECT_ID('tempdb.dbo.#hznums')<>0 DROP TABLE #hznums;
SELECT  COALESCE(a.depot_id,b.depot_id,c.depot_id) AS depot_id,
		--销售数量
		c.onenums AS sonenums,
		b.onenums,
		a.twonums,
        CONVERT(DECIMAL(18,2),a.twonums) -CONVERT(DECIMAL(18,2),ISNULL(b.onenums,0)) AS numscy,  --上期差异
		CONVERT(DECIMAL(18,2),a.twonums) -CONVERT(DECIMAL(18,2),ISNULL(c.onenums,0)) AS snumscy, --上上期差异
		--销售现价金额
		CONVERT(DECIMAL(18,2),c.onexsums) AS sonexsums,
        CONVERT(DECIMAL(18,2),b.onexsums) AS onexsums,
		CONVERT(DECIMAL(18,2),a.twoxsums) AS twoxsums,
        CONVERT(DECIMAL(18,2),a.twoxsums) -CONVERT(DECIMAL(18,2),ISNULL(b.onexsums,0)) AS xsumscy,
		CONVERT(DECIMAL(18,2),a.twoxsums) -CONVERT(DECIMAL(18,2),ISNULL(c.onexsums,0)) AS sxsumscy,
		--销售金额
		CONVERT(DECIMAL(18,2),c.onessums) AS sonessums,
        CONVERT(DECIMAL(18,2),b.onessums) AS onessums,
		CONVERT(DECIMAL(18,2),a.twossums) AS twossums,
        CONVERT(DECIMAL(18,2),a.twossums) -CONVERT(DECIMAL(18,2),ISNULL(b.onessums,0)) AS sumscy,
		CONVERT(DECIMAL(18,2),a.twossums) -CONVERT(DECIMAL(18,2),ISNULL(c.onessums,0)) AS ssumscy,
        --款式成本金额
        CONVERT(DECIMAL(18,2),c.onestyjcsums) AS sonestyjcsums,
        CONVERT(DECIMAL(18,2),b.onestyjcsums) AS onestyjcsums,
        CONVERT(DECIMAL(18,2),a.twostyjcsums) AS twostyjcsums,
        CONVERT(DECIMAL(18,2),a.twostyjcsums) - CONVERT(DECIMAL(18,2),ISNULL(b.onestyjcsums,0)) AS styjcsumscy,
        CONVERT(DECIMAL(18,2),a.twostyjcsums) - CONVERT(DECIMAL(18,2),ISNULL(c.onestyjcsums,0)) AS sstyjcsumscy,
        --单据成本金额
        CONVERT(DECIMAL(18,2),c.onebilljcsums) AS sonebilljcsums,
        CONVERT(DECIMAL(18,2),b.onebilljcsums) AS onebilljcsums,
        CONVERT(DECIMAL(18,2),a.twobilljcsums) AS twobilljcsums,
        CONVERT(DECIMAL(18,2),a.twobilljcsums) - CONVERT(DECIMAL(18,2),ISNULL(b.onebilljcsums,0)) AS billjcsumscy,
        CONVERT(DECIMAL(18,2),a.twobilljcsums) - CONVERT(DECIMAL(18,2),ISNULL(c.onebilljcsums,0)) AS sbilljcsumscy,
		--销售单数
		c.onecodenums AS sonecodenums,
        b.onecodenums,
		a.twocodenums,
		CONVERT(DECIMAL(18,2),a.twocodenums)-CONVERT(DECIMAL(18,2),ISNULL(b.onecodenums,0)) AS codenumscy,
		CONVERT(DECIMAL(18,2),a.twocodenums)-CONVERT(DECIMAL(18,2),ISNULL(c.onecodenums,0)) AS scodenumscy
INTO #hznums
FROM #tworetailnumssub a 
FULL JOIN #oneretailnumssub b ON a.depot_id=b.depot_id
FULL JOIN #soneretailnumssub c ON a.depot_id=c.depot_id

--按店铺方汇总
IF OBJECT_ID('tempdb.dbo.#mercanthznums_depot')<>0 DROP TABLE #mercanthznums_depot;
SELECT b.s_name,
        SUM(CONVERT(DECIMAL(18,2),ISNULL(a.sonenums,0))) AS sonenums , 
		SUM(CONVERT(DECIMAL(18,2),ISNULL(a.onenums,0))) AS onenums,
		SUM(CONVERT(DECIMAL(18,2),ISNULL(a.twonums,0))) AS twonums,
		SUM(a.numscy) AS numscy,SUM(a.snumscy) AS snumscy ,
	    SUM(CONVERT(DECIMAL(18,2),ISNULL(a.sonexsums,0))) AS sonexsums,
		SUM(CONVERT(DECIMAL(18,2),ISNULL(a.onexsums,0))) AS onexsums,
		SUM(CONVERT(DECIMAL(18,2),ISNULL(a.twoxsums,0))) AS twoxsums,
		SUM(a.xsumscy) AS xsumscy,SUM(a.sxsumscy) AS sxsumscy,
	    SUM(CONVERT(DECIMAL(18,2),ISNULL(a.sonessums,0))) AS sonessums,
		SUM(CONVERT(DECIMAL(18,2),ISNULL(a.onessums,0))) AS onessums,
		SUM(CONVERT(DECIMAL(18,2),ISNULL(a.twossums,0))) AS twossums,
		SUM(a.sumscy) AS sumscy,SUM(a.ssumscy) AS ssumscy,
        SUM(CONVERT(DECIMAL(18,2),ISNULL(a.sonestyjcsums,0))) AS sonestyjcsums,
        SUM(CONVERT(DECIMAL(18,2),ISNULL(a.onestyjcsums,0))) AS onestyjcsums,
        SUM(CONVERT(DECIMAL(18,2),ISNULL(a.twostyjcsums,0))) AS twostyjcsums,
        SUM(a.styjcsumscy) AS styjcsumscy,
        SUM(a.sstyjcsumscy) AS sstyjcsumscy,
        SUM(CONVERT(DECIMAL(18,2),ISNULL(a.sonebilljcsums,0))) AS sonebilljcsums,
        SUM(CONVERT(DECIMAL(18,2),ISNULL(a.onebilljcsums,0))) AS onebilljcsums,
        SUM(CONVERT(DECIMAL(18,2),ISNULL(a.twobilljcsums,0))) AS twobilljcsums,
        SUM(a.billjcsumscy) AS billjcsumscy,
        SUM(a.sbilljcsumscy) AS sbilljcsumscy,
	    SUM(CONVERT(DECIMAL(18,2),ISNULL(a.sonecodenums,0))) AS sonecodenums,
		SUM(CONVERT(DECIMAL(18,2),ISNULL(a.onecodenums,0))) AS onecodenums,
		SUM(CONVERT(DECIMAL(18,2),ISNULL(a.twocodenums,0))) AS twocodenums,
		SUM(a.codenumscy) AS codenumscy,SUM(a.scodenumscy) AS scodenumscy
INTO #mercanthznums_depot
FROM #hznums a
INNER JOIN b_depot b ON a.depot_id = b.id
INNER JOIN b_merchant c ON b.parentid = c.id
GROUP BY b.s_name

SELECT ROW_NUMBER()OVER(ORDER BY s_name) AS xhao, 	
        CASE WHEN grouping(s_name) =1 THEN '合计' ELSE CAST( s_name AS varchar) END s_name,		   
	    SUM(ISNULL(sonenums,0)) AS sonenums,SUM(onenums) AS onenums,SUM(twonums) AS twonums ,
		SUM(numscy) AS numscy,SUM(snumscy) AS snumscy,
        SUM(sonessums) AS sonessums,SUM(onessums) AS onessums,SUM(twossums) AS twossums,
		SUM(sumscy) AS sumscy,SUM(ssumscy) AS ssumscy,
	    SUM(sonecodenums) AS sonecodenums,SUM(onecodenums) AS onecodenums,SUM(twocodenums) AS twocodenums,
		SUM(codenumscy) AS codenumscy,SUM(scodenumscy) AS scodenumscy,
	    --客单价
		CONVERT(DECIMAL(18,2),(CASE WHEN SUM(sonecodenums)=0 THEN 0 WHEN SUM(sonecodenums)!=0 THEN SUM(ISNULL(sonessums,0))/ SUM(sonecodenums) END)) AS sonekdj ,
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(onecodenums)=0 THEN 0 WHEN SUM(onecodenums)!=0 THEN SUM(onessums)/ SUM(onecodenums) END)) AS onekdj ,
		CONVERT(DECIMAL(18,2),(CASE WHEN SUM(twocodenums)=0 THEN 0 WHEN SUM(twocodenums)!=0 THEN SUM(twossums) /SUM(twocodenums) END)) AS twokdj ,
		(CONVERT(DECIMAL(18,2), (CASE WHEN SUM(twocodenums)=0 THEN 0 WHEN SUM(twocodenums)!=0 THEN SUM(twossums) /SUM(twocodenums) END) -
		(CASE WHEN SUM(onecodenums)=0 THEN 0 WHEN SUM(onecodenums)!=0 THEN SUM(onessums)/ SUM(onecodenums) END))) AS kdjcy,
		(CONVERT(DECIMAL(18,2), (CASE WHEN SUM(twocodenums)=0 THEN 0 WHEN SUM(twocodenums)!=0 THEN SUM(twossums) /SUM(twocodenums) END) -
		(CASE WHEN SUM(sonecodenums)=0 THEN 0 WHEN SUM(sonecodenums)!=0 THEN SUM(sonessums)/SUM(sonecodenums) END))) AS skdjcy,
		--连带率
		CONVERT(DECIMAL(18,2),(CASE WHEN SUM(CONVERT(DECIMAL(18,2),sonecodenums))=0 THEN 0 
            WHEN SUM(CONVERT(DECIMAL(18,2),sonecodenums))!=0 THEN SUM( CONVERT(DECIMAL(18,2),sonenums) )/ SUM(CONVERT(DECIMAL(18,2),sonecodenums)) END)) AS soneldlv,
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(CONVERT(DECIMAL(18,2),onecodenums))=0 THEN 0
            WHEN SUM(CONVERT(DECIMAL(18,2),onecodenums))!=0 THEN SUM( CONVERT(DECIMAL(18,2),onenums) )/ SUM(CONVERT(DECIMAL(18,2),onecodenums)) END)) AS oneldlv ,
		CONVERT(DECIMAL(18,2),(CASE WHEN SUM(twocodenums)=0 THEN 0 WHEN SUM(twocodenums)!=0 THEN SUM(CONVERT(DECIMAL(18,2),twonums)) /SUM(twocodenums) END)) AS twoldlv,
		(CONVERT(DECIMAL(18,2), (CASE WHEN SUM(twocodenums)=0 THEN 0 
            WHEN SUM(twocodenums)!=0 THEN SUM(CONVERT(DECIMAL(18,2),twonums)) /SUM(CONVERT(DECIMAL(18,2),twocodenums)) END) -
		(CASE WHEN SUM(CONVERT(DECIMAL(18,2),onecodenums))=0 THEN 0 
            WHEN SUM(CONVERT(DECIMAL(18,2),onecodenums))!=0 THEN SUM(CONVERT(DECIMAL(18,2),onenums))/ SUM(CONVERT(DECIMAL(18,2),onecodenums)) END))) AS ldlvcy, 
		(CONVERT(DECIMAL(18,2), (CASE WHEN SUM(twocodenums)=0 THEN 0 
            WHEN SUM(twocodenums)!=0 THEN SUM(CONVERT(DECIMAL(18,2),twonums)) /SUM(CONVERT(DECIMAL(18,2),twocodenums)) END) -
		(CASE WHEN SUM(CONVERT(DECIMAL(18,2),sonecodenums))=0 THEN 0
			WHEN SUM(CONVERT(DECIMAL(18,2),sonecodenums))!=0 THEN SUM(CONVERT(DECIMAL(18,2),sonenums))/ SUM(CONVERT(DECIMAL(18,2),sonecodenums)) END))) AS sldlvcy,
	    --平均折扣
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(sonexsums)=0 THEN 0 WHEN SUM(sonexsums)!=0 THEN SUM(ISNULL(sonessums,0)) / SUM(sonexsums) END)) AS sonedis,
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(onexsums)=0 THEN 0 WHEN SUM(onexsums)!=0 THEN SUM(onessums) / SUM(onexsums) END)) AS onedis,
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(twoxsums)=0 THEN 0 WHEN SUM(twoxsums)!=0 THEN SUM(twossums) / SUM(twoxsums) END)) AS twodis,
	    (CONVERT(DECIMAL(18,2),(CASE WHEN SUM(twoxsums)=0 THEN 0 WHEN SUM(twoxsums)!=0 THEN SUM(twossums) / SUM(twoxsums) END) -
	    (CASE WHEN SUM(onexsums)=0 THEN 0 WHEN SUM(onexsums)!=0 THEN SUM(onessums) / SUM(onexsums) END))) AS discy,
	    (CONVERT(DECIMAL(18,2), (CASE WHEN SUM(twoxsums)=0 THEN 0 WHEN SUM(twoxsums)!=0 THEN SUM(twossums) / SUM(twoxsums) END) -
	    (CASE WHEN SUM(sonexsums)=0 THEN 0 WHEN SUM(sonexsums)!=0 THEN SUM(sonessums)/SUM(sonexsums) END))) AS sdiscy,
        --款式成本毛利额
		SUM(ISNULL(sonessums,0)) - SUM(ISNULL(sonestyjcsums,0)) AS sonestyprofit ,
	    SUM(ISNULL(onessums,0)) - SUM(ISNULL(onestyjcsums,0)) AS onestyprofit ,
        SUM(ISNULL(twossums,0)) - SUM(ISNULL(twostyjcsums,0)) AS twostyprofit ,
	   (SUM(ISNULL(twossums,0)) - SUM(ISNULL(twostyjcsums,0))) - (SUM(ISNULL(onessums,0)) - SUM(ISNULL(onestyjcsums,0))) AS styprofitcy,
	   (SUM(ISNULL(twossums,0)) - SUM(ISNULL(twostyjcsums,0))) - (SUM(ISNULL(sonessums,0)) - SUM(ISNULL(sonestyjcsums,0))) AS sstyprofitcy,
        --单据成本毛利额
		SUM(ISNULL(sonessums,0)) - SUM(ISNULL(sonebilljcsums,0)) AS sonebillprofit ,
	    SUM(ISNULL(onessums,0)) - SUM(ISNULL(onebilljcsums,0)) AS onebillprofit ,
        SUM(ISNULL(twossums,0)) - SUM(ISNULL(twobilljcsums,0)) AS twobillprofit ,
	   (SUM(ISNULL(twossums,0)) - SUM(ISNULL(twobilljcsums,0))) - (SUM(ISNULL(onessums,0)) - SUM(ISNULL(onebilljcsums,0))) AS billprofitcy,
	   (SUM(ISNULL(twossums,0)) - SUM(ISNULL(twobilljcsums,0))) - (SUM(ISNULL(sonessums,0)) - SUM(ISNULL(sonebilljcsums,0))) AS sbillprofitcy,  
        --款式成本毛利率
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(sonessums)=0 THEN 0 WHEN SUM(sonessums)!=0 THEN (SUM(ISNULL(sonessums,0)) - SUM(ISNULL(sonestyjcsums,0))) / SUM(sonessums) END)) AS sonestyprofit_rate,
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(onessums)=0 THEN 0 WHEN SUM(onessums)!=0 THEN (SUM(ISNULL(onessums,0)) - SUM(ISNULL(onestyjcsums,0))) / SUM(onessums) END)) AS onestyprofit_rate,
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(twossums)=0 THEN 0 WHEN SUM(twossums)!=0 THEN (SUM(ISNULL(twossums,0)) - SUM(ISNULL(twostyjcsums,0))) / SUM(twossums) END)) AS twostyprofit_rate,
	   (CONVERT(DECIMAL(18,2),(CASE WHEN SUM(twossums)=0 THEN 0 WHEN SUM(twossums)!=0 THEN (SUM(ISNULL(twossums,0)) - SUM(ISNULL(twostyjcsums,0))) / SUM(twossums) END) -
	   (CASE WHEN SUM(onessums)=0 THEN 0 WHEN SUM(onessums)!=0 THEN (SUM(ISNULL(onessums,0)) - SUM(ISNULL(onestyjcsums,0))) / SUM(onessums) END))) AS styprofitcy_rate,
	   (CONVERT(DECIMAL(18,2), (CASE WHEN SUM(twossums)=0 THEN 0 WHEN SUM(twossums)!=0 THEN (SUM(ISNULL(twossums,0)) - SUM(ISNULL(twostyjcsums,0))) / SUM(twossums) END) -
	   (CASE WHEN SUM(sonessums)=0 THEN 0 WHEN SUM(sonessums)!=0 THEN (SUM(ISNULL(sonessums,0)) - SUM(ISNULL(sonestyjcsums,0))) / SUM(sonessums) END))) AS sstyprofitcy_rate,
        --单据成本毛利率
	   	CONVERT(DECIMAL(18,2),(CASE WHEN SUM(sonessums)=0 THEN 0 WHEN SUM(sonessums)!=0 THEN (SUM(ISNULL(sonessums,0)) - SUM(ISNULL(sonebilljcsums,0))) / SUM(sonessums) END)) AS sonebillprofit_rate,
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(onessums)=0 THEN 0 WHEN SUM(onessums)!=0 THEN (SUM(ISNULL(onessums,0)) - SUM(ISNULL(onebilljcsums,0))) / SUM(onessums) END)) AS onebillprofit_rate,
	    CONVERT(DECIMAL(18,2),(CASE WHEN SUM(twossums)=0 THEN 0 WHEN SUM(twossums)!=0 THEN (SUM(ISNULL(twossums,0)) - SUM(ISNULL(twobilljcsums,0))) / SUM(twossums) END)) AS twobillprofit_rate,
	   (CONVERT(DECIMAL(18,2),(CASE WHEN SUM(twossums)=0 THEN 0 WHEN SUM(twossums)!=0 THEN (SUM(ISNULL(twossums,0)) - SUM(ISNULL(twobilljcsums,0))) / SUM(twossums) END) -
	   (CASE WHEN SUM(onessums)=0 THEN 0 WHEN SUM(onessums)!=0 THEN (SUM(ISNULL(onessums,0)) - SUM(ISNULL(onebilljcsums,0))) / SUM(onessums) END))) AS billprofitcy_rate,
	   (CONVERT(DECIMAL(18,2), (CASE WHEN SUM(twossums)=0 THEN 0 WHEN SUM(twossums)!=0 THEN (SUM(ISNULL(twossums,0)) - SUM(ISNULL(twobilljcsums,0))) / SUM(twossums) END) -
	   (CASE WHEN SUM(sonessums)=0 THEN 0 WHEN SUM(sonessums)!=0 THEN (SUM(ISNULL(sonessums,0)) - SUM(ISNULL(sonebilljcsums,0))) / SUM(sonessums) END))) AS sbillprofitcy_rate
INTO @@temptable
FROM  #mercanthznums_depot
GROUP BY s_name
with rollup");
            #endregion

            // Whole-day widening applies to the previous-previous and current ranges only; the
            // last-period strings go in as given. The .996 end value rounds to the final datetime
            // tick of the day, while .999 would spill into the next day.
            oSql.Execute(new
            {
                onefilter_begdate = p.Get("onefilter_begdate").Value.Substring(0, 10) + " 00:00:00.000",
                onefilter_enddate = p.Get("onefilter_enddate").Value.Substring(0, 10) + " 23:59:59.996",
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value,
                twofilter_begdate = p.Get("twofilter_begdate").Value.Substring(0, 10) + " 00:00:00.000",
                twofilter_enddate = p.Get("twofilter_enddate").Value.Substring(0, 10) + " 23:59:59.996"
            });

            // Returns the name of the table holding one row per store name plus the 合计 row,
            // numbered by xhao in s_name order.
            return oSql.TableName;
        }
    }
}
