/*
 * Builds and runs one T-SQL script that gives, for each permitted store, an account balance plus a
 * long list of labelled figures for the period. The figures are retail takings, optional day-knot
 * takings, payments, cost, gross margin, margin rate, expenses and net profit, and each is tagged
 * with a type_number from 1001 to 1016. The script's statements depend on each other in order.
 * First #retail, #daykont and #certdpt are filled; then opening totals, detail rows and their
 * subtotals go into #temp; #bq_retail and #bq_certdpt are built from those subtotals; the margin
 * and profit rows read all of these. Every temp table name ends in p.UserId, so each user gets
 * separately named tables.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
namespace RENVAREX.DefineReport.DataAccess
{
    public class DASelfDepotMerchantReport
    {
        /// <summary>
        /// The begin and end dates are bound as SQL parameters when the script runs.
        /// filter_isdayknot and filter_reorday are only compared in C# to decide which statements
        /// get appended.
        /// </summary>
        public string QueryReport(DbReport db, CloudParamEntity p)
        {
            var t = new SqlBuilderEntity(db);
            // Every later statement filters stores through #dpt, which this method never creates,
            // so AddPowerDepot is called before any SQL is appended.
            t.AddPowerDepot(p);
            // #retail holds confirmed retail payment lines (sure >= 1) up to the end date, with no
            // lower date bound. That lets the opening figures (before begdate) and the period
            // figures (from begdate) both come from this one table.
            t.AppendLine(@"IF OBJECT_ID('tempdb.dbo.#retail" + p.UserId + @"')<>0 DROP TABLE #retail" + p.UserId + @";
SELECT a.depot_id,a.sure_date,c.name,b.sums
INTO #retail" + p.UserId + @"
FROM dbo.u_retail a (NOLOCK)
INNER JOIN u_retailskfs b (NOLOCK) ON a.id=b.code
INNER JOIN dbo.b_looksub c (NOLOCK) ON c.id=b.skfs_id
WHERE a.sure_date<=@filter_enddate and isnull(a.sure,0)>=1
AND EXISTS (SELECT 1 from #dpt t1 WHERE t1.id=a.depot_id)");
            // #daykont holds the confirmed day-knot payment lines in the same shape, dated by
            // cr_date instead of sure_date.
            t.AppendLine(@"IF OBJECT_ID('tempdb.dbo.#daykont" + p.UserId + @"')<>0 DROP TABLE #daykont" + p.UserId + @";
SELECT a.depot_id,a.cr_date,c.name,b.sure_sums AS sums 
INTO #daykont" + p.UserId + @"
FROM dbo.u_depotknot a (NOLOCK)
INNER JOIN dbo.u_depotknot_skfs b (NOLOCK) ON a.id=b.code
INNER JOIN dbo.b_looksub c (NOLOCK) ON c.id=b.skfs_id
WHERE a.cr_date<=@filter_enddate and isnull(a.sure,0)>=1
AND EXISTS (SELECT 1 from #dpt t1 WHERE t1.id=a.depot_id)");
            // #certdpt keeps only d_type=0 documents. A missing subject name becomes a fixed
            // placeholder label, so those amounts still group under one name.
            t.AppendLine(@"IF OBJECT_ID('tempdb.dbo.#certdpt" + p.UserId + @"')<>0 DROP TABLE #certdpt" + p.UserId + @";
SELECT a.depot_id,a.sure_date,ISNULL(b.st_km_name,'无科目') AS name,b.yssums AS sums 
INTO #certdpt" + p.UserId + @"
FROM dbo.u_certdpt a (NOLOCK)
INNER JOIN dbo.u_certsub b (NOLOCK) ON a.id=b.code
WHERE a.d_type=0 AND a.sure_date<=@filter_enddate and isnull(a.sure,0)>=1
AND EXISTS (SELECT 1 from #dpt t1 WHERE t1.id=a.depot_id)");
            // Opening totals add up everything dated before begdate. For example, 8000 of earlier
            // sales and 5000 of earlier payments give an opening balance of 3000 in the final
            // select.
            t.AppendLine(@"--期初销售
IF OBJECT_ID('tempdb.dbo.#qc_retail" + p.UserId + @"')<>0 DROP TABLE #qc_retail" + p.UserId + @";
SELECT depot_id,SUM(a.sums) AS qc_retail_sums
INTO #qc_retail" + p.UserId + @"
FROM #retail" + p.UserId + @" a
WHERE a.sure_date<@filter_begdate
GROUP BY depot_id;
--期初已回款
IF OBJECT_ID('tempdb.dbo.#qc_certdpt" + p.UserId + @"')<>0 DROP TABLE #qc_certdpt" + p.UserId + @";
SELECT depot_id,SUM(a.sums) AS qc_certdpt_sums
INTO #qc_certdpt" + p.UserId + @"
FROM #certdpt" + p.UserId + @" a
WHERE a.sure_date<@filter_begdate
GROUP BY depot_id;");

            // Each section of #temp first inserts detail rows per store and name, then a '合计'
            // subtotal row per store computed from those same rows. The subtotal must be appended
            // after its detail insert. For example, cash 300 and card 700 give two 1001 rows and
            // one 1002 row of 1000.
            t.AppendLine(@"IF OBJECT_ID('tempdb.dbo.#temp" + p.UserId + @"')<>0 DROP TABLE #temp" + p.UserId + @";
CREATE TABLE #temp" + p.UserId + @"
(
type_number int,
dtype VARCHAR(50),
depot_id BIGINT,
[name][varchar](100),
sums NUMERIC(18, 2)
)
--店铺零售单
INSERT INTO #temp" + p.UserId + @"(type_number,dtype,depot_id,name,sums)
SELECT 1001 as type_number,'本期零售单' AS dtype, a.depot_id, a.name, SUM(a.sums) AS sums
FROM #retail" + p.UserId + @" a
WHERE a.sure_date >= @filter_begdate
AND EXISTS(SELECT 1 from #dpt t1 WHERE t1.id=a.depot_id)
GROUP BY depot_id, a.name;
--本期零售单小计
INSERT INTO #temp" + p.UserId + @"(type_number,dtype,depot_id,name,sums)
SELECT 1002 as type_number,'本期零售单' AS dtype, depot_id,'合计',SUM(sums) AS sums
FROM #temp" + p.UserId + @"
WHERE dtype = '本期零售单'
GROUP BY depot_id;");
            // Only the exact text "True" adds the day-knot rows 1003/1004. Any other value leaves
            // them out of #temp.
            if (p.Get("filter_isdayknot").Value == "True")
            {
                t.AppendLine(@"
            --店铺日结单
INSERT INTO #temp" + p.UserId + @"(type_number,dtype,depot_id,name,sums)
SELECT 1003 as type_number,'本期日结单' AS dtype, a.depot_id,a.name,SUM(a.sums) sums
 FROM #daykont" + p.UserId + @" a
WHERE a.cr_date >= @filter_begdate
AND EXISTS (SELECT 1 from #dpt t1 WHERE t1.id=a.depot_id)
GROUP BY depot_id, a.name;
--本期店铺日结单小计
INSERT INTO #temp" + p.UserId + @"(type_number,dtype,depot_id,name,sums)
SELECT 1004 as type_number,'本期日结单' AS dtype, depot_id,'合计',SUM(sums) AS sums
FROM #temp" + p.UserId + @"
WHERE dtype = '本期日结单'
GROUP BY depot_id;
--本期已回款");
            }
            t.AppendLine(@"
INSERT INTO #temp" + p.UserId + @"(type_number,dtype,depot_id,name,sums)
SELECT 1005 as type_number,'本期已回款' AS dtype, a.depot_id,ISNULL(a.name, '无科目') AS name, SUM(a.sums)AS sums
  FROM #certdpt" + p.UserId + @" a
WHERE a.sure_date >= @filter_begdate
  AND EXISTS(SELECT 1 from #dpt t1 WHERE t1.id=a.depot_id)
GROUP BY a.depot_id, a.name;
--本期已回款小计
INSERT INTO #temp" + p.UserId + @"(type_number,dtype,depot_id,name,sums)
SELECT 1006 as type_number,'本期已回款' AS dtype, depot_id,'合计',SUM(sums) AS sums
FROM #temp" + p.UserId + @"
WHERE dtype = '本期已回款'
GROUP BY depot_id; ");

            // #bq_retail holds one period-sales figure per store. It is taken from the retail
            // subtotal or the day-knot subtotal, depending on filter_reorday.
            if (p.Get("filter_reorday").Value == "按零售单")
            {
                t.AppendLine(@"IF OBJECT_ID('tempdb.dbo.#bq_retail" + p.UserId + @"')<>0 DROP TABLE #bq_retail" + p.UserId + @";
SELECT depot_id,a.sums AS bq_retail_sums
INTO #bq_retail" + p.UserId + @"
FROM #temp" + p.UserId + @" a
WHERE dtype='本期零售单' AND name='合计';");
            }
            else if (p.Get("filter_reorday").Value == "按店铺日结单")
            {
                // The day-knot basis works only if the 1004 subtotals were inserted above. When
                // they were not, the retail subtotal is used instead, so #bq_retail is never empty
                // because of the switch.
                if (p.Get("filter_isdayknot").Value == "True")
                {
                    t.AppendLine(@"IF OBJECT_ID('tempdb.dbo.#bq_retail" + p.UserId + @"')<>0 DROP TABLE #bq_retail" + p.UserId + @";
SELECT depot_id,a.sums AS bq_retail_sums
INTO #bq_retail" + p.UserId + @"
FROM #temp" + p.UserId + @" a
WHERE dtype='本期日结单' AND name='合计';");
                }
                else
                {
                    t.AppendLine(@"IF OBJECT_ID('tempdb.dbo.#bq_retail" + p.UserId + @"')<>0 DROP TABLE #bq_retail" + p.UserId + @";
SELECT depot_id,a.sums AS bq_retail_sums
INTO #bq_retail" + p.UserId + @"
FROM #temp" + p.UserId + @" a
WHERE dtype='本期零售单' AND name='合计';");
                }
            }

            // #bq_certdpt takes each store's period payment total from the 1006 subtotal row. It
            // feeds the closing balance in the final select.
            t.AppendLine(@"IF OBJECT_ID('tempdb.dbo.#bq_certdpt" + p.UserId + @"')<>0 DROP TABLE #bq_certdpt" + p.UserId + @";
SELECT depot_id,a.sums AS bq_certdpt_sums
INTO #bq_certdpt" + p.UserId + @"
FROM #temp" + p.UserId + @" a
WHERE a.dtype='本期已回款' AND name='合计';");


            // Cost rows are computed per store as quantity times planned (h_cost) or actual
            // (j_cost) style cost over confirmed retail in the period; they have no store filter.
            t.AppendLine(@"--本期成本金额(计划成本)
INSERT INTO #temp" + p.UserId + @"(type_number,dtype,depot_id,name,sums)
SELECT 1007 as type_number,'本期成本金额' AS dtype,a.depot_id,'计划成本',SUM(b.nums*d.h_cost) AS hpsums
FROM dbo.u_retail a (NOLOCK)
INNER JOIN dbo.u_retailsub b (NOLOCK) ON a.id=b.code
INNER JOIN dbo.b_clothing c (NOLOCK) ON b.clothing_id=c.id
INNER JOIN dbo.b_style d (NOLOCK) ON c.style_id=d.id
WHERE a.sure_date BETWEEN @filter_begdate AND @filter_enddate AND isnull(a.sure,0)>=1
GROUP BY a.depot_id

INSERT INTO #temp" + p.UserId + @"(type_number,dtype,depot_id,name,sums)
SELECT 1008 as type_number,'本期成本金额' AS dtype,a.depot_id,'实际成本',SUM(b.nums*d.j_cost) AS jpsums
FROM dbo.u_retail a (NOLOCK)
INNER JOIN dbo.u_retailsub b (NOLOCK) ON a.id=b.code
INNER JOIN dbo.b_clothing c (NOLOCK) ON b.clothing_id=c.id
INNER JOIN dbo.b_style d (NOLOCK) ON c.style_id=d.id
WHERE a.sure_date BETWEEN @filter_begdate AND @filter_enddate AND isnull(a.sure,0)>=1
GROUP BY a.depot_id;

--本期毛利--计划成本毛利
INSERT INTO #temp" + p.UserId + @"(type_number,dtype,depot_id,name,sums)
SELECT 1009 as type_number,'本期毛利' AS dtype,a.id depot_id,'计划成本',SUM(b.bq_retail_sums-c.sums) AS jh_cost_gross 
FROM #dpt a
LEFT JOIN #bq_retail" + p.UserId + @" b ON a.id=b.depot_id  
LEFT JOIN #temp" + p.UserId + @" c ON a.id = c.depot_id
WHERE c.dtype IN('本期成本金额') AND c.name='计划成本'
GROUP BY a.id;

--本期毛利--实际成本毛利
INSERT INTO #temp" + p.UserId + @"(type_number,dtype,depot_id,name,sums)
SELECT 1010 as type_number,'本期毛利' AS dtype,a.id depot_id,'实际成本',SUM(b.bq_retail_sums-c.sums) AS sj_cost_gross 
FROM #dpt a
LEFT JOIN #bq_retail" + p.UserId + @" b ON a.id=b.depot_id  
LEFT JOIN #temp" + p.UserId + @" c ON a.id = c.depot_id
WHERE c.dtype IN('本期成本金额') AND c.name='实际成本'
GROUP BY a.id;

--本期毛利率--计划成本毛利
INSERT INTO #temp" + p.UserId + @"(type_number,dtype,depot_id,name,sums)
SELECT 1011 as type_number,'本期毛利率' AS dtype,a.id depot_id,'计划成本',
CONVERT(NUMERIC(10,2),CASE ISNULL(b.bq_retail_sums,0) WHEN 0 THEN 0 ELSE (ISNULL(b.bq_retail_sums,0)-ISNULL(c.sums,0))/ISNULL(b.bq_retail_sums,0) END) AS jh_cost_gross
FROM #dpt a
LEFT JOIN #bq_retail" + p.UserId + @" b ON a.id=b.depot_id  
LEFT JOIN #temp" + p.UserId + @" c ON a.id = c.depot_id
WHERE c.dtype IN('本期成本金额') AND c.name='计划成本';

--本期毛利率--实际成本毛利
INSERT INTO #temp" + p.UserId + @"(type_number,dtype,depot_id,name,sums)
SELECT 1012 as type_number,'本期毛利率' AS dtype,a.id depot_id,'实际成本',
CONVERT(NUMERIC(10,2),CASE ISNULL(b.bq_retail_sums,0) WHEN 0 THEN 0 ELSE (ISNULL(b.bq_retail_sums,0)-ISNULL(c.sums,0))/ISNULL(b.bq_retail_sums,0) END) AS sj_cost_gross
FROM #dpt a
LEFT JOIN #bq_retail" + p.UserId + @" b ON a.id=b.depot_id  
LEFT JOIN #temp" + p.UserId + @" c ON a.id = c.depot_id
WHERE c.dtype IN('本期成本金额') AND c.name='实际成本';
");

            // Expense rows come from d_type=1 documents dated within the period. They are inserted
            // per document line without grouping and without the #dpt filter; the 1014 subtotal
            // then adds them up per store.
            t.AppendLine(@"--本期费用
INSERT INTO #temp" + p.UserId + @"(type_number,dtype,depot_id,name,sums)
SELECT 1013 as type_number,'本期费用' AS dtype,a.depot_id,b.st_km_name AS name,b.yssums
FROM dbo.u_certdpt a (NOLOCK)
INNER JOIN dbo.u_certsub b (NOLOCK) ON a.id=b.code
WHERE d_type=1 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate AND isnull(a.sure,0)>=1

--本期费用小计
INSERT INTO #temp" + p.UserId + @"(type_number,dtype,depot_id,name,sums)
SELECT 1014 as type_number,'本期费用' AS dtype,depot_id,'合计',SUM(sums) AS sums 
FROM #temp" + p.UserId + @"
WHERE dtype='本期费用'
GROUP BY depot_id;");

            // Net profit is period sales minus cost minus expenses, e.g. 10000 - 6000 - 1500 =
            // 2500; because the joins are LEFT JOINs, a store with no sales or cost gets NULL,
            // while missing expenses count as zero.
            t.AppendLine(@"--本期净利
WITH sub1 AS 
(
SELECT a.depot_id,a.sums
FROM #temp" + p.UserId + @" a 
WHERE a.dtype='本期成本金额' AND a.name='计划成本'
),
sub2 AS 
(
SELECT a.depot_id,a.sums
FROM #temp" + p.UserId + @" a 
WHERE a.dtype='本期费用' AND a.name='合计'
)
INSERT INTO #temp" + p.UserId + @"(type_number,dtype,depot_id,name,sums)
SELECT 1015 as type_number,'本期净利' AS dtype,a.id AS depot_id,'计划成本',b.bq_retail_sums-c.sums-ISNULL(d.sums,0) AS bq_jh_profit
FROM #dpt a
LEFT JOIN #bq_retail" + p.UserId + @" b ON a.id=b.depot_id  
LEFT JOIN sub1 c ON c.depot_id= a.id
LEFT JOIN sub2 d ON d.depot_id= a.id;

--本期净利
WITH sub1 AS 
(
SELECT a.depot_id,a.sums
FROM #temp" + p.UserId + @" a 
WHERE a.dtype='本期成本金额' AND a.name='实际成本'
),
sub2 AS 
(
SELECT a.depot_id,a.sums
FROM #temp" + p.UserId + @" a 
WHERE a.dtype='本期费用' AND a.name='合计'
)
INSERT INTO #temp" + p.UserId + @"(type_number,dtype,depot_id,name,sums)
SELECT 1016 as type_number,'本期净利' AS dtype,a.id AS depot_id,'实际成本',b.bq_retail_sums-c.sums-ISNULL(d.sums,0) AS bq_jh_profit
FROM #dpt a
LEFT JOIN #bq_retail" + p.UserId + @" b ON a.id=b.depot_id  
LEFT JOIN sub1 c ON c.depot_id= a.id
LEFT JOIN sub2 d ON d.depot_id= a.id");
            // The result has one row per store and #temp row, and the balance columns are repeated
            // on every detail row of that store. qm_sums is the opening balance plus period sales
            // minus period payments, e.g. 3000 + 10000 - 7000 = 6000. The INNER JOIN to b_depot
            // drops ids that have no store record.
            t.AppendLine(@"SELECT ROW_NUMBER() OVER(ORDER BY depotid) as system_xuhao,
g.depotid,g.helpid AS depot_hel,
'' AS sys_finance,
s_name AS depot_name,
ISNULL(c.qc_retail_sums,0)-ISNULL(d.qc_certdpt_sums,0) AS qc_sums ,
ISNULL(e.bq_retail_sums,0) as bq_retail_sums ,
ISNULL(f.bq_certdpt_sums,0) as bq_certdpt_sums ,
(ISNULL(c.qc_retail_sums,0)-ISNULL(d.qc_certdpt_sums,0))+ISNULL(e.bq_retail_sums,0)-ISNULL(f.bq_certdpt_sums,0) AS qm_sums ,
type_number,dtype,name,sums
into @@temptable 
FROM #dpt a
LEFT JOIN #temp" + p.UserId + @" b ON b.depot_id=a.id
LEFT JOIN #qc_retail" + p.UserId + @" c ON c.depot_id=a.id
LEFT JOIN #qc_certdpt" + p.UserId + @" d ON d.depot_id=a.id
LEFT JOIN #bq_retail" + p.UserId + @" e ON e.depot_id=a.id
LEFT JOIN #bq_certdpt" + p.UserId + @" f ON f.depot_id=a.id
INNER JOIN dbo.b_depot g (NOLOCK) ON g.id=a.id");

            // Only the two dates are bound, taken straight from the parameter values; every other
            // filter has already been decided in C#.
            t.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });

            // The caller gets a FROM fragment aliased tb and supplies its own select list.
            return "from " + t.TableName + " as tb";
        }
    }
}
