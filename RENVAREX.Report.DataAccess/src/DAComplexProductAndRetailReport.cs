/*
 * Builds one SQL Server batch that gathers per-SKU stock movements for the styles listed in #sty
 * between two confirmation dates, then writes a per-SKU summary into a table named by the caller.
 * Each source document type adds rows to the staging table #temp1 and fills only its own columns,
 * leaving the rest NULL. #temp_summery then collapses those rows per SKU, derives net quantities
 * and two rates, and the last statement adds style, color and size attributes. Nothing reaches the
 * database until the closing Execute call runs the accumulated text with the two date parameters.
 */
using Cloud.Public;
using Cloud.Public.Entity;


namespace RENVAREX.Report.DataAccess
{
    public class DAComplexProductAndRetailReport
    {
        /// <summary>
        /// data_table is concatenated verbatim after SELECT INTO, so it must be a valid table name
        /// that does not exist yet in that scope; p must carry filter_begdate and filter_enddate.
        /// </summary>
        public void Insertdata_table(DbFactory db, string data_table, CloudParamEntity p)
        {
            // j accumulates the whole script, so every temp table created below exists only within
            // the single Execute run at the end.
            SqlBuilderEntity j = new SqlBuilderEntity(db);

            // Called before any text is appended, so anything it writes into j comes ahead of the
            // report SQL.
            j.AddPowerStyle(p);

            // #temp1 is a sparse union: each INSERT below fills its own quantity and amount
            // columns and leaves the others NULL. The summary step relies on ISNULL and GROUP BY
            // to merge them. Dates are kept as yyyy-mm-dd strings, which sort in date order for
            // the MIN calls later.
            j.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp1')<>0 DROP TABLE #temp1;
CREATE TABLE #temp1
(
	oldclothing VARCHAR(50) ,
	clothingid VARCHAR(50) ,
	style_id BIGINT ,
	color_id BIGINT ,
	size_id BIGINT ,
	rk_nums INT , --nums 入库单数量
	tc_nums INT , --次品退厂单数量
	jm_nums INT , --jmnums 加盟发货数量=发货单(收货仓店类型为代理和加盟仓店) 和跨区发货单(发货为仓店类型自营收货仓店类型为代理和加盟)
	jmth_nums INT , --jmthnums 加盟退货数量=退货单(退货货仓店类型为代理和加盟仓店) 和跨区发货单(发货仓店类型为加盟和代理收货仓店类型为自营)
	zy_retail_nums INT , --zynums 自营零售数=零售单(销售店铺类型为自营的仓店)
	sc_cost NUMERIC(18,6) , -- djcb 生产成本金额=入库结算金额-次品退厂结算金额
	gd_cost NUMERIC(18,6) , -- stcb 固定成本金额=入库成本金额-次品退厂成本金额
	jmxs NUMERIC(18,6) , -- 加盟发货结算金额
	jmth NUMERIC(18,6) , -- 加盟退货结算金额
	scthdj NUMERIC(18,6) ,
	scthst NUMERIC(18,6) ,
	zy_retail_sums NUMERIC(18,6) ,
	--scmlv NUMERIC(18,6) ,
	--stmlv NUMERIC(18,6) ,
	zy_fcalcsums NUMERIC(18,6) ,
	zy_discount NUMERIC(18,6) ,
	cr_jpsums NUMERIC(18,6) , --crJSums 纯入原价金额
	indepot_date VARCHAR(10) ,
	sell_date VARCHAR(10) , 
    sum_retail_nums INT , -- 总销售数据
)");

            // Limits every later query to SKUs whose style is in #sty and carries the style's
            // j_cost and j_price onto each SKU row.
            j.Sql.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#cloth')<>0 DROP TABLE #cloth;
SELECT a.id AS clothing_id,a.oldclothing,a.clothingid,a.style_id,a.color_id,a.size_id,b.j_cost,b.j_price
INTO #cloth
FROM dbo.b_clothing AS a (NOLOCK)
INNER JOIN #sty AS t1 ON a.style_id = t1.id
INNER JOIN b_style AS b (NOLOCK) ON a.style_id = b.id");

            // Only confirmed headers (sure > 0) with a non-zero line quantity inside the inclusive
            // BETWEEN range are taken. The same filter repeats in every block below.
            j.Sql.AppendLine(@"
--入库单
INSERT INTO #temp1(oldclothing,clothingid,style_id,color_id,size_id,rk_nums,sc_cost,gd_cost,cr_jpsums,indepot_date) 
SELECT t1.oldclothing,t1.clothingid,t1.style_id,t1.color_id,t1.size_id,
       ISNULL(b.nums, 0) AS rk_nums,
       ISNULL(b.nums * b.s_price, 0) AS sc_cost,
       ISNULL(b.nums * t1.j_cost, 0) AS gd_cost,
       b.nums * t1.j_price AS cr_jpsums,
       CONVERT(CHAR(10), a.sure_date, 126) AS indepot_date
FROM dbo.u_indepot AS a (NOLOCK)
INNER JOIN dbo.u_indepotsub AS b (NOLOCK) ON a.id = b.code
INNER JOIN #cloth AS t1 ON b.clothing_id = t1.clothing_id
WHERE a.sure_date BETWEEN @filter_begdate AND @filter_enddate
AND ISNULL(a.sure, 0) > 0 AND ISNULL(b.nums, 0) <> 0");

            // Columns are matched by position, so the spsums and stcostsums aliases land in scthdj
            // and scthst. cr_jpsums is negated so that returns reduce the net original-price
            // amount.
            j.Sql.AppendLine(@"
--退厂单
INSERT INTO #temp1(oldclothing,clothingid,style_id,color_id,size_id,tc_nums,scthdj,scthst,cr_jpsums)
SELECT t1.oldclothing,t1.clothingid,t1.style_id,t1.color_id,t1.size_id,
       ISNULL(b.nums, 0) AS tc_nums,
       ISNULL(b.nums * b.s_price, 0) AS spsums,
       ISNULL(b.nums * t1.j_cost, 0) AS stcostsums,
       -1 * b.nums * t1.j_price AS cr_jpsums
FROM dbo.u_outdepot AS a (NOLOCK)
INNER JOIN dbo.u_outdepotsub AS b (NOLOCK) ON a.id = b.code
INNER JOIN #cloth AS t1 ON b.clothing_id = t1.clothing_id
WHERE a.sure_date BETWEEN @filter_begdate AND @filter_enddate
AND ISNULL(a.sure, 0) > 0 AND ISNULL(b.nums, 0) <> 0");

            // Counts only shipments where the setdepot has d_type 0 or 1 and the receiving depot
            // has d_type above 79.
            j.Sql.AppendLine(@"
--发货单
INSERT INTO #temp1(oldclothing,clothingid,style_id,color_id,size_id,jm_nums,jmxs,sell_date)
SELECT t1.oldclothing,t1.clothingid,t1.style_id,t1.color_id,t1.size_id,
	   ISNULL(b.nums, 0) AS jm_nums, 
       ISNULL(b.nums * b.s_price, 0) AS jmxs,
	   CONVERT(CHAR(10), a.sure_date, 126) AS sell_date
FROM dbo.u_sell AS a (NOLOCK)
INNER JOIN dbo.u_sellsub AS b (NOLOCK) ON a.id = b.code
INNER JOIN #cloth AS t1 ON b.clothing_id = t1.clothing_id
INNER JOIN dbo.b_depot AS e (NOLOCK) ON a.setdepot_id = e.id
INNER JOIN dbo.b_depot AS f (NOLOCK) ON a.depot_id = f.id
WHERE e.d_type IN (0, 1) AND f.d_type > 79
AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
AND ISNULL(a.sure, 0) > 0 AND ISNULL(b.nums, 0) <> 0");

            // Same columns as the previous block, but for u_msell where the setdepot d_type is
            // below 12 and the receiving depot is above 79. Both blocks add to jm_nums and jmxs.
            j.Sql.AppendLine(@"
--跨区调拨发货单
INSERT INTO #temp1(oldclothing,clothingid,style_id,color_id,size_id,jm_nums,jmxs,sell_date) 
SELECT t1.oldclothing,t1.clothingid,t1.style_id,t1.color_id,t1.size_id,
       ISNULL(b.nums, 0) AS jm_nums,
       ISNULL(b.nums * b.s_price, 0) AS jmxs,
       CONVERT(CHAR(10), a.sure_date, 126) AS sell_date
FROM dbo.u_msell AS a (NOLOCK)
INNER JOIN dbo.u_msellsub AS b (NOLOCK) ON a.id = b.code
INNER JOIN #cloth AS t1 ON b.clothing_id = t1.clothing_id
INNER JOIN dbo.b_depot AS e (NOLOCK) ON a.setdepot_id = e.id
INNER JOIN dbo.b_depot AS f (NOLOCK) ON a.depot_id = f.id
WHERE e.d_type < 12 AND f.d_type > 79
AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
AND ISNULL(a.sure, 0) > 0 AND ISNULL(b.nums, 0) <> 0");

            // Returns go into jmth_nums and jmth, which the summary subtracts from jm_nums and
            // jmxs.
            j.Sql.AppendLine(@"
--退货收货单
INSERT INTO #temp1(oldclothing,clothingid,style_id,color_id,size_id,jmth_nums,jmth) 
SELECT t1.oldclothing,t1.clothingid,t1.style_id,t1.color_id,t1.size_id,
       ISNULL(b.nums, 0) AS jmth_nums,
       ISNULL(b.nums * b.s_price, 0) AS jmth
FROM dbo.u_outindent AS a (NOLOCK)
INNER JOIN dbo.u_outindentsub AS b (NOLOCK) ON a.id = b.code
INNER JOIN #cloth AS t1 ON b.clothing_id = t1.clothing_id
INNER JOIN dbo.b_depot AS e (NOLOCK) ON a.setdepot_id = e.id
INNER JOIN dbo.b_depot AS f (NOLOCK) ON a.depot_id = f.id
WHERE e.d_type IN (0, 1) AND f.d_type > 79
AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
AND ISNULL(a.sure, 0) > 0 AND ISNULL(b.nums, 0) <> 0");

            // Reuses u_msell with the depot roles reversed (setdepot above 79, receiver below 12),
            // so these transfers count as returns rather than shipments.
            j.Sql.AppendLine(@"
--跨区调拨发货单
INSERT INTO #temp1(oldclothing,clothingid,style_id,color_id,size_id,jmth_nums,jmth) 
SELECT t1.oldclothing,t1.clothingid,t1.style_id,t1.color_id,t1.size_id,
       ISNULL(b.nums, 0), ISNULL(b.nums * b.s_price, 0)
FROM dbo.u_msell AS a (NOLOCK)
INNER JOIN dbo.u_msellsub AS b (NOLOCK) ON a.id = b.code
INNER JOIN #cloth AS t1 ON b.clothing_id = t1.clothing_id
INNER JOIN dbo.b_depot AS e (NOLOCK) ON a.setdepot_id = e.id
INNER JOIN dbo.b_depot AS f (NOLOCK) ON a.depot_id = f.id
WHERE e.d_type > 79 AND f.d_type < 12
AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
AND ISNULL(a.sure, 0) > 0 AND ISNULL(b.nums, 0) <> 0");

            // #temp_retail keeps each line's depot d_type, so one scan feeds two inserts. Only
            // rows with d_type below 80 count as zy retail, while sum_retail_nums takes every
            // retail row regardless of depot type.
            j.Sql.AppendLine(@"
--销售单
IF OBJECT_ID('tempdb..#temp_retail')<>0 DROP TABLE #temp_retail;
SELECT t1.oldclothing,t1.clothingid,t1.style_id,t1.color_id,t1.size_id,
       ISNULL(b.nums, 0) AS retail_nums,
       ISNULL(b.nums * b.s_price, 0) AS retail_sums, 
       ISNULL(b.fcalcsums, 0) AS fcalcsums,
       b.discount,c.d_type
INTO #temp_retail
FROM dbo.u_retail AS a (NOLOCK)
INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id = b.code
INNER JOIN #cloth AS t1 ON b.clothing_id = t1.clothing_id
INNER JOIN b_depot AS c (NOLOCK) ON a.depot_id = c.id
AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
AND ISNULL(a.sure, 0) > 0 AND ISNULL(b.nums, 0) <> 0

--直营销售
INSERT INTO #temp1(oldclothing,clothingid,style_id,color_id,size_id,zy_retail_nums,zy_retail_sums,zy_fcalcsums,zy_discount)
SELECT a.oldclothing,a.clothingid,a.style_id,a.color_id,a.size_id,a.retail_nums,a.retail_sums,a.fcalcsums,a.discount
FROM #temp_retail AS a
WHERE a.d_type < 80

--总销售
INSERT INTO #temp1(oldclothing,clothingid,style_id,color_id,size_id,sum_retail_nums)
SELECT a.oldclothing,a.clothingid,a.style_id,a.color_id,a.size_id,a.retail_nums AS sum_retail_nums
FROM #temp_retail AS a");

            // cx_rate = (jm - jmth + zy) / (rk - tc). For example, rk 100, tc 10, jm 50, jmth 5
            // and zy 20 give 65 / 90 = 0.722222. The CASE has no ELSE, so cx_rate is NULL when rk
            // - tc is 0. zy_tz = rk - tc - jm + jmth (45 in that example), and the UPDATE sets
            // zy_tzls = 20 / 45 = 0.444444, leaving 0 where zy_tz is 0. AVG(zy_discount) ignores
            // the NULLs on non-retail rows. The final inner joins drop SKUs with no matching
            // style, color or size record.
            j.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_summery')<>0 DROP TABLE #temp_summery;
SELECT a.oldclothing,a.clothingid,a.style_id,a.size_id,a.color_id,
    CONVERT(NUMERIC(18, 6), CASE WHEN SUM(ISNULL(rk_nums, 0) - ISNULL(tc_nums, 0)) <> 0
         THEN SUM(ISNULL(jm_nums, 0) - ISNULL(jmth_nums, 0) + ISNULL(zy_retail_nums, 0)) * 1.0 / SUM(ISNULL(rk_nums, 0) - ISNULL(tc_nums, 0))
    END) AS cx_rate,
    SUM(rk_nums) AS rk_nums, 
    SUM(tc_nums) AS tc_nums,
    SUM(ISNULL(rk_nums, 0) - ISNULL(tc_nums, 0)) AS crk_nums,
    SUM(ISNULL(jm_nums, 0)) AS jm_nums,
    SUM(ISNULL(jmth_nums, 0)) AS jmth_nums,
    SUM(ISNULL(jm_nums, 0) - ISNULL(jmth_nums, 0)) AS cfh_nums,
    SUM(ISNULL(jm_nums, 0) - ISNULL(jmth_nums, 0) + ISNULL(zy_retail_nums, 0)) AS cxs_nums,
    SUM(ISNULL(zy_retail_nums, 0)) AS zy_retail_nums,
    SUM((ISNULL(rk_nums, 0) - ISNULL(tc_nums, 0) ) - ISNULL(zy_retail_nums, 0) - (ISNULL(jm_nums, 0) - ISNULL(jmth_nums, 0) )) AS kc_nums,
    SUM(ISNULL(sc_cost, 0) - ISNULL(scthdj, 0)) AS sc_cost,
    SUM(ISNULL(gd_cost, 0) - ISNULL(scthst, 0)) AS gd_cost,
    SUM(ISNULL(jmxs, 0) - ISNULL(jmth, 0)) AS fh_sums,
    SUM(ISNULL(zy_retail_sums, 0)) AS zy_retail_sums,
    SUM(ISNULL(zy_retail_sums, 0) - ISNULL(sc_cost, 0) - ISNULL(scthdj, 0)) * 0 AS scmlje,
    SUM(ISNULL(zy_retail_sums, 0) - ISNULL(gd_cost, 0) - ISNULL(scthst, 0)) * 0 AS stmlje,
    SUM(ISNULL(zy_fcalcsums, 0)) AS zy_fcalcsums,
    SUM((ISNULL(rk_nums, 0) - ISNULL(tc_nums, 0) ) - (ISNULL(jm_nums, 0) - ISNULL(jmth_nums, 0) + ISNULL(zy_retail_nums, 0))) AS llkc_nums,
    SUM(ISNULL(rk_nums, 0) - ISNULL(tc_nums, 0) - ISNULL(jm_nums, 0) + ISNULL(jmth_nums, 0)) AS zy_tz,
    CAST(0.0 AS NUMERIC(20, 8)) AS zy_tzls, 
    AVG(zy_discount) AS zy_discount,
    SUM(cr_jpsums) AS cr_jpsums, 
    MIN(indepot_date) AS indepot_date, 
    MIN(sell_date) AS sell_date,
    SUM(sum_retail_nums) AS sum_retail_nums
INTO #temp_summery
FROM #temp1 AS a
GROUP BY a.oldclothing,a.clothingid,a.style_id,a.size_id,a.color_id;

UPDATE a SET zy_tzls = CONVERT(NUMERIC(18, 6), zy_retail_nums * 1.0 / zy_tz)
FROM #temp_summery AS a
WHERE ISNULL(zy_tz, 0) <> 0;

SELECT a.*,b.styleid,b.s_name AS style_name,b.helpid AS style_help,
       c.colorid,c.colorname AS color_name,d.sizeid,d.showorder AS size_showorder
INTO " + data_table + @"
FROM #temp_summery AS a
INNER JOIN b_style AS b ON a.style_id = b.id
INNER JOIN b_color AS c ON a.color_id = c.id
INNER JOIN b_size AS d ON a.size_id = d.id");

            // Runs the whole accumulated script once. Both dates bound every BETWEEN filter above.
            j.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
        }
    }
}
