/*
 * Builds VIP sales-analysis report tables in SQL Server. Each of the four public methods assembles
 * one T-SQL batch in a SqlBuilderEntity, runs it once with the date range as parameters, and
 * returns the builder's TableName. The batches share one pipeline and differ only in the grouping
 * key: month and store, day and store, day alone, or store alone. Each batch sets up the store
 * scope #dpt and the style scope #sty, builds #cloth and a wide #temp1, seeds #temp1 from
 * confirmed sales, fills the other columns with a fixed sequence of UPDATEs over helper temp
 * tables, and copies #temp1 with a row number into @@temptable. The flags filter_exc_zs,
 * filter_exc_zd, filter_exc_bf and filter_exc_hh are read from param while the SQL text is built,
 * so they change the text of the batch rather than being bound as parameters.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// VIP销售分析报表 数据访问类
    /// </summary>
    public class DAVIPSaleAnalysisReport
    {
        /// <summary>
        /// 按月柜台统计
        /// </summary>
        public string GetVIPSaleAnalysisMonth(Cloud.Public.DbReport db, CloudParamEntity param)
        {
            // Builds one SQL batch that fills #temp1 step by step and copies it into the report
            // table. The statement order matters: derived columns read columns filled by earlier
            // UPDATEs.
            SqlBuilderEntity p = new SqlBuilderEntity(db);
            // For a member login, #dpt is limited to the login's own store (@depot_id). Other
            // logins get the store list from AddPowerDepot. Every later query joins #dpt, so it
            // has to exist first.
            if (param.UserType == EnumUserType.VIP)
            {
                // The object_id check drops any #dpt left in the session so that the SELECT INTO
                // below can create it again. Without the drop, a second run on the same connection
                // would fail because the temp table already exists.
                p.AppendLine(@"
if object_id('tempdb.dbo.#dpt')<>0 drop table #dpt;
select id into #dpt from b_depot where id=@depot_id");
            }
            else
            {
                // The rest of the batch only needs AddPowerDepot to leave a #dpt table with an id
                // column, because every later join uses dpt.id and nothing else from it.
                p.AddPowerDepot(param);
            }
            // AddPowerStyle supplies #sty, which #cloth below is built from. Every item-level
            // query joins #cloth.
            p.AddPowerStyle(param);
            // In #temp1 the identity id is the key that the derived-column UPDATEs join back on,
            // while date_month plus depot_id is the key that the aggregate UPDATEs match. Columns
            // start as NULL and stay NULL when no aggregate row matches, so a seeded row can show
            // NULL instead of 0 for counts such as ordernums or newvipnums. #cloth turns the style
            // scope into a list of clothing ids, so item lines can be filtered with a plain join.
            p.AppendLine(@"
IF object_id ('tempdb..#temp1') <> 0 DROP TABLE #temp1;
CREATE TABLE #temp1(
	id bigint identity(1,1) PRIMARY KEY,
	date_month int,
	depot_id bigint, 
	depot_code varchar(200), 
	depot_name varchar(200), 
    spsums NUMERIC(18,2), 
	fcalcsums NUMERIC(18,2), 
	vipsalesums NUMERIC(18,2), 
	nonvipsalesums NUMERIC(18,2),
	vipsalerate NUMERIC(18,2), 
	ordernums int, 
	nums int, 
    vipjnums int,
    vipordernums int, 
    vipsalenums int,
	jointrate NUMERIC(18,2), 
    bigordernums int, 
    bignums int,
    bigjointrate NUMERIC(18,2), 
	customerprice NUMERIC(18,2), 
    unit_price NUMERIC(18,2), 
	newvipnums int,
    newvipprice NUMERIC(18,2), 
	backbuy_cnt_bydate int,
	backbuy_cnt int,
	backbuy_sums NUMERIC(18,2)
);

IF OBJECT_ID ('tempdb..#cloth') <> 0 DROP TABLE #cloth;
SELECT a.id AS clothing_id
INTO #cloth
FROM b_clothing AS a
INNER JOIN #sty sty on sty.id = a.style_id");

            // Seeds one row per month and store that had confirmed sales. Every later UPDATE joins
            // to these rows, so a month/store with no sale here never appears, even if it has new
            // members. date_month holds MONTH() only, so the same month number from different
            // years falls into one row.
            p.AppendLine(@"
--写入基础数据
INSERT #temp1(date_month,depot_id,depot_code,depot_name,spsums,fcalcsums)
SELECT MONTH(a.sure_date),depot.id AS depot_id,depot.depotid AS depot_code,depot.s_name AS depot_name,SUM(b.s_price * b.nums) AS spsums,SUM(b.fcalcsums) AS fcalcsums
FROM u_retail a (NOLOCK)
INNER JOIN u_retailsub b (NOLOCK) on b.code = a.id
INNER JOIN b_depot depot (NOLOCK) ON depot.id = a.depot_id
INNER JOIN #dpt dpt on dpt.id = a.depot_id
INNER JOIN #cloth cloth on cloth.clothing_id = b.clothing_id
WHERE a.sure>0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
");
            // The same optional line-state filter is appended to every query over u_retailsub so
            // that amounts and counts stay comparable. It must sit after the WHERE text and before
            // GROUP BY.
            if (param.Get("filter_exc_zs").ToBool())
            {
                // ISNULL turns a NULL state into 0, so only lines whose states is exactly -1 are
                // dropped, and only when filter_exc_zs is set.
                p.AppendLine(" and isnull(b.states,0)<>-1  ");
            }
            // spsums multiplies s_price by nums for each line, while fcalcsums adds the stored
            // line amount, so the two totals can differ. For example, 2 items at s_price 100.00
            // with a stored fcalcsums of 150.00 give spsums 200.00 and fcalcsums 150.00. The ORDER
            // BY sets the order in which identity ids are assigned; xuhao at the end uses its own
            // ordering.
            p.AppendLine(@"
GROUP BY MONTH(a.sure_date),depot.id,depot.depotid,depot.s_name
ORDER by MONTH(a.sure_date),depot.id;");

            // The member sales amount only covers receipts with a non-empty vipuser_id. The
            // filters match the base insert, so nonvipsalesums below is the remainder of the same
            // total.
            p.AppendLine(@"
--计算vip销售额
UPDATE #temp1
SET vipsalesums = main.vipsalesums
FROM (
	SELECT MONTH(a.sure_date) date_month,a.depot_id,SUM(b.fcalcsums) AS vipsalesums
	FROM u_retail AS a (NOLOCK)
	INNER JOIN u_retailsub AS b (NOLOCK) on a.id = b.code
    INNER JOIN #dpt dpt ON dpt.id = a.depot_id
    INNER JOIN #cloth cloth on cloth.clothing_id = b.clothing_id
	WHERE a.sure_date BETWEEN @filter_begdate and @filter_enddate AND a.sure > 0 AND ISNULL(a.vipuser_id,'')!=''
	");
            // This must match the seed query's states filter. If it were left out here,
            // vipsalesums could include line amounts that fcalcsums excluded, and the
            // nonvipsalesums remainder could then turn negative.
            if (param.Get("filter_exc_zs").ToBool())
            {
                p.AppendLine(" and isnull(b.states,0)<>-1  ");
            }
            // Months and stores without member sales find no match and keep vipsalesums NULL. The
            // next two steps read that NULL as 0.
            p.AppendLine(@"
            GROUP BY MONTH(a.sure_date),a.depot_id
) main
WHERE main.date_month = #temp1.date_month AND main.depot_id = #temp1.depot_id;");

            // This step must run after vipsalesums is filled. Rows with no member sales have NULL
            // vipsalesums, which ISNULL turns into 0, so nonvipsalesums then equals fcalcsums.
            p.AppendLine(@"
--计算非会员销售额
UPDATE #temp1
SET nonvipsalesums=main.nonvipsalesums
FROM (
    SELECT id,isnull(fcalcsums,0)-ISNULL(vipsalesums,0) AS nonvipsalesums
    FROM #temp1
) main
WHERE main.id=#temp1.id;");

            // The share is vipsalesums / fcalcsums; for example 300.00 over 1200.00 gives 0.25. A
            // zero or NULL total gives 0. The result is cast to 6 places but stored in a
            // NUMERIC(18,2) column, so it keeps 2 decimals.
            p.AppendLine(@"
--计算vip销售占比=vip销售金额/总销售金额
UPDATE #temp1
SET vipsalerate = main.vipsalerate
FROM (
    SELECT id,CAST(CASE WHEN ISNULL(fcalcsums,0)=0 THEN 0 ELSE ISNULL(vipsalesums,0)/ISNULL(fcalcsums,-1) END AS NUMERIC(18,6)) vipsalerate
    FROM #temp1
) main
WHERE main.id = #temp1.id;");

            // Rows are grouped by receipt (sure_date, depot_id, d_type), so one row stands for one
            // order. COUNT(1) over this table gives the order count. The exclusion DELETEs below
            // therefore have to run before that count.
            p.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_number') <> 0 DROP TABLE #temp_number
SELECT a.sure_date,a.depot_id,d_type,SUM(b.nums) AS nums,MAX(CAST(a.back AS int)) AS zd_back,MAX(CAST(b.back AS int)) AS bf_back
INTO #temp_number
FROM dbo.u_retail AS a
INNER JOIN dbo.u_retailsub AS b ON a.id = b.code
INNER JOIN #dpt AS dpt ON dpt.id = a.depot_id
INNER JOIN #cloth AS cloth ON cloth.clothing_id = b.clothing_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
");
            // The states filter runs before GROUP BY, so it lowers SUM(b.nums) for each grouped
            // row. With filter_exc_hh also on, a group whose remaining lines net to 0 is then
            // deleted.
            if (param.Get("filter_exc_zs").ToBool())
            {
                p.AppendLine(" and isnull(b.states,0)<>-1  ");
            }
            // MAX over CAST(back AS int) keeps the largest back value in each group, so a single
            // flagged line is enough to mark the whole grouped row in bf_back. bf_back is the
            // value the filter_exc_bf DELETE tests.
            p.AppendLine(@"
GROUP BY a.sure_date,a.depot_id,d_type");

            // Each optional exclusion removes whole grouped rows by d_type, or by the back flag on
            // rows with d_type 0. The codes are compared exactly as written; changing them changes
            // which orders are counted.
            if (param.Get("filter_exc_zd").ToBool())
            {
                // ISNULL maps a NULL d_type to 0, so this statement never removes NULL-typed rows.
                // The filter_exc_bf statement below can still remove them.
                p.AppendLine("DELETE #temp_number WHERE ISNULL(d_type,0) = 7");
            }
            if (param.Get("filter_exc_bf").ToBool())
            {
                // A row is removed only when both conditions hold: d_type is 0 or NULL, and
                // bf_back is 1. A flagged row of any other d_type stays and is counted.
                p.AppendLine("DELETE #temp_number WHERE ISNULL(d_type,0) = 0 AND ISNULL(bf_back,0) = 1");
            }
            // With this filter on, rows whose summed nums is 0 are also dropped. A receipt whose
            // lines net to zero items then adds neither an order nor items.
            if (param.Get("filter_exc_hh").ToBool())
            {
                // filter_exc_hh is the only flag that adds two DELETEs. Both remove whole grouped
                // rows before ordernums is counted, so they can only lower the count.
                p.AppendLine("DELETE #temp_number WHERE ISNULL(d_type,0) = 8");
                p.AppendLine("DELETE #temp_number WHERE ISNULL(nums,0)  = 0");
            }

            // COUNT(1) counts the grouped rows left after the DELETEs, bucketed by
            // MONTH(sure_date). For example, receipts on two different days of March at one store
            // give ordernums 2 on that store's month-3 row.
            p.AppendLine(@"
--计算订单数
UPDATE a SET a.ordernums = b.ordernums
FROM #temp1 AS a
INNER JOIN (
    SELECT MONTH(a.sure_date) AS date_month,a.depot_id,COUNT(1) ordernums
    FROM #temp_number AS a
    GROUP BY MONTH(a.sure_date),a.depot_id
) AS b ON a.date_month = b.date_month AND a.depot_id = b.depot_id;");

            // This repeats the #temp_number build with an extra non-empty vipuser_id condition.
            // vipordernums and vipjnums are therefore the member-only counterparts of ordernums
            // and nums, worked out the same way.
            p.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_vipnumber') <> 0 DROP TABLE #temp_vipnumber
SELECT a.sure_date,a.depot_id,d_type,SUM(b.nums) AS nums,MAX(CAST(a.back AS int)) AS zd_back,MAX(CAST(b.back AS int)) AS bf_back
INTO #temp_vipnumber
FROM dbo.u_retail AS a
INNER JOIN dbo.u_retailsub AS b ON a.id = b.code
INNER JOIN #dpt AS dpt ON dpt.id = a.depot_id
INNER JOIN #cloth AS cloth ON cloth.clothing_id = b.clothing_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate  AND ISNULL(a.vipuser_id,'')!=''
");
            if (param.Get("filter_exc_zs").ToBool())
            {
                p.AppendLine(" and isnull(b.states,0)<>-1  ");
            }
            // The grouping has to match #temp_number exactly; otherwise member orders would be
            // counted on a different basis than all orders.
            p.AppendLine(@"
GROUP BY a.sure_date,a.depot_id,d_type");

            // These are the same optional exclusions as for #temp_number, but they are separate
            // statements. Changing one list does not change the other, so keep both in step.
            if (param.Get("filter_exc_zd").ToBool())
            {
                p.AppendLine("DELETE #temp_vipnumber WHERE ISNULL(d_type,0) = 7");
            }
            if (param.Get("filter_exc_bf").ToBool())
            {
                p.AppendLine("DELETE #temp_vipnumber WHERE ISNULL(d_type,0) = 0 AND ISNULL(bf_back,0) = 1");
            }
            if (param.Get("filter_exc_hh").ToBool())
            {
                p.AppendLine("DELETE #temp_vipnumber WHERE ISNULL(d_type,0) = 8");
                p.AppendLine("DELETE #temp_vipnumber WHERE ISNULL(nums,0)  = 0");
            }

            // vipordernums counts the remaining member grouped rows per month and store. jointrate
            // and customerprice use ordernums and do not read this column.
            p.AppendLine(@"
--计算订单数
UPDATE a SET a.vipordernums = b.vipordernums
FROM #temp1 AS a
INNER JOIN (
    SELECT MONTH(a.sure_date) AS date_month,a.depot_id,COUNT(1) vipordernums
    FROM #temp_vipnumber AS a
    GROUP BY MONTH(a.sure_date),a.depot_id
) AS b ON a.date_month = b.date_month AND a.depot_id = b.depot_id;");

            // vipjnums adds up the item counts of the same filtered member rows. For example,
            // member rows of 2 and 3 items in one month give vipjnums 5.
            p.AppendLine(@"
--计算销售件数
UPDATE a SET a.vipjnums = b.vipjnums
FROM #temp1 AS a
INNER JOIN 
(
    SELECT MONTH(a.sure_date) AS date_month,a.depot_id,SUM(a.nums) vipjnums
    FROM #temp_vipnumber AS a
    GROUP BY MONTH(a.sure_date),a.depot_id
) AS b ON a.date_month = b.date_month AND a.depot_id = b.depot_id;");


            // vipsalenums is the number of distinct members who bought at the store in the month.
            // The CTE removes duplicates by month, store and member. The outer query only yields
            // one row per month and store to carry that count.
            p.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_vipsale') <> 0 DROP TABLE #temp_vipsale;
with b as(
select distinct MONTH(a.sure_date) AS date_month,a.depot_id,a.vipuser_id from u_retail a
WHERE a.sure_date BETWEEN  @filter_begdate AND @filter_enddate AND a.sure > 0 AND ISNULL(a.vipuser_id,'')!=''
)
select a.depot_id,(select count(*) from b where b.date_month=MONTH(a.sure_date) and a.depot_id=b.depot_id) vipsalenums,MONTH(a.sure_date) sure_Date
into #temp_vipsale From u_retail a 
WHERE a.sure_date BETWEEN  @filter_begdate AND @filter_enddate AND a.sure > 0 AND ISNULL(a.vipuser_id,'')!=''
group by  a.depot_id,MONTH(a.sure_date) 

UPDATE a SET a.vipsalenums = b.vipsalenums
FROM #temp1 AS a
INNER JOIN (
    SELECT depot_id,vipsalenums,sure_Date
    FROM #temp_vipsale 
) AS b ON  a.date_month=b.sure_Date and a.depot_id=b.depot_id;");

            // #temp_nums is built with the same query and exclusions as #temp_number but kept as
            // its own table. nums is summed from it, so the items-per-order figure in jointrate
            // stays consistent only while both builds keep the same filters.
            p.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_nums') <> 0 DROP TABLE #temp_nums
SELECT a.sure_date,a.depot_id,a.d_type,SUM(b.nums) AS nums,MAX(CAST(a.back AS int)) AS zd_back,MAX(CAST(b.back AS int)) AS bf_back
INTO #temp_nums
FROM u_retail AS a (NOLOCK)
INNER JOIN u_retailsub AS b (NOLOCK) ON b.code = a.id
INNER JOIN #dpt AS dpt ON dpt.id = a.depot_id
INNER JOIN #cloth AS cloth ON cloth.clothing_id = b.clothing_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate");
            if (param.Get("filter_exc_zs").ToBool())
            {
                p.AppendLine(" and isnull(b.states,0)<>-1  ");
            }
            // It groups again by sure_date, depot_id and d_type, so an exclusion here removes the
            // same grouped lines that it removes from #temp_number.
            p.AppendLine(@"
GROUP BY a.sure_date,a.depot_id,a.d_type");
            // Keep this list of DELETEs identical to the #temp_number list, because jointrate
            // divides the nums built here by the ordernums built there.
            if (param.Get("filter_exc_zd").ToBool())
            {
                p.AppendLine("DELETE #temp_nums WHERE ISNULL(d_type,0) = 7");
            }
            if (param.Get("filter_exc_bf").ToBool())
            {
                p.AppendLine("DELETE #temp_nums WHERE ISNULL(d_type,0) = 0 AND ISNULL(bf_back,0) = 1");
            }
            if (param.Get("filter_exc_hh").ToBool())
            {
                p.AppendLine("DELETE #temp_nums WHERE ISNULL(d_type,0) = 8");
                p.AppendLine("DELETE #temp_nums WHERE ISNULL(nums,0)  = 0");
            }
            // nums is the month total of the remaining grouped rows' item counts. For example,
            // rows of 3 and 7 items in one month at one store give nums 10.
            p.AppendLine(@"
--计算销售件数
UPDATE a SET a.nums = b.nums
FROM #temp1 AS a
INNER JOIN 
(
    SELECT MONTH(a.sure_date) AS date_month,a.depot_id,SUM(a.nums) nums
    FROM #temp_nums AS a
    GROUP BY MONTH(a.sure_date),a.depot_id
) AS b ON a.date_month = b.date_month AND a.depot_id = b.depot_id;");

            // The rate is nums / ordernums, and the *1.0 forces decimal division so that 10 items
            // over 4 orders gives 2.5 rather than 2. Zero or NULL orders give 0. The
            // ISNULL(...,-1) in the divisor is never reached, because the CASE already handles 0
            // and NULL.
            p.AppendLine(@"
--计算连带率=件数/单数
UPDATE #temp1 SET jointrate = main.jointrate
FROM (
    SELECT id,CASE WHEN ISNULL(ordernums, 0) = 0 THEN 0 ELSE ISNULL(nums,0)*1.0/ISNULL(ordernums,-1) END jointrate 
    FROM #temp1
) main
WHERE main.id = #temp1.id;");

            // Average order value is fcalcsums / ordernums; for example 1000.00 over 4 orders
            // gives 250.00. Zero orders give 0. The order count comes from the filtered
            // #temp_number table, while fcalcsums is unaffected by the d_type exclusions.
            p.AppendLine(@"
--客单价=总销售金额/单数
UPDATE #temp1 SET customerprice = main.customerprice 
FROM (
    SELECT id,CASE WHEN ISNULL(ordernums,0) = 0 THEN 0 ELSE ISNULL(fcalcsums,0)/ISNULL(ordernums,-1) END customerprice 
    FROM #temp1
) main
WHERE main.id = #temp1.id;");

            // Average item price is fcalcsums / nums; for example 1000.00 over 10 items gives
            // 100.00. Zero items give 0.
            p.AppendLine(@"
--件单价=总销售金额/件数
UPDATE #temp1 SET unit_price = main.unit_price 
FROM (
    SELECT id,CASE WHEN ISNULL(nums,0) = 0 THEN 0 ELSE ISNULL(fcalcsums,0)/ISNULL(nums,-1) END unit_price 
    FROM #temp1
) main
WHERE main.id = #temp1.id;");

            // The HAVING clause keeps only grouped orders with at least 2 items. bigordernums and
            // bignums therefore describe multi-item orders only. For example, orders of 1, 2 and 5
            // items give bigordernums = 2 and bignums = 7.
            p.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_bignumber') <> 0 DROP TABLE #temp_bignumber
SELECT a.sure_date,a.depot_id,d_type,SUM(b.nums) AS nums,MAX(CAST(a.back AS int)) AS zd_back,MAX(CAST(b.back AS int)) AS bf_back
INTO #temp_bignumber
FROM dbo.u_retail AS a
INNER JOIN dbo.u_retailsub AS b ON a.id = b.code
INNER JOIN #dpt AS dpt ON dpt.id = a.depot_id
INNER JOIN #cloth AS cloth ON cloth.clothing_id = b.clothing_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate and @filter_enddate");
            // The states filter applies before HAVING. With filter_exc_zs on, a 2-item receipt in
            // which one line has states -1 falls to 1 item and drops out of the multi-item set.
            if (param.Get("filter_exc_zs").ToBool())
            {
                p.AppendLine(" and isnull(b.states,0)<>-1  ");
            }
            // HAVING tests the summed nums before the optional DELETEs run. An order later removed
            // by filter_exc_zd or filter_exc_bf has already passed the 2-item test and is then
            // taken out.
            p.AppendLine(@"
GROUP BY a.sure_date,a.depot_id,d_type
HAVING SUM(b.nums) >= 2");

            if (param.Get("filter_exc_zd").ToBool())
            {
                p.AppendLine("DELETE #temp_bignumber WHERE ISNULL(d_type,0) = 7");
            }
            if (param.Get("filter_exc_bf").ToBool())
            {
                p.AppendLine("DELETE #temp_bignumber WHERE ISNULL(d_type,0) = 0 AND ISNULL(bf_back,0) = 1");
            }
            if (param.Get("filter_exc_hh").ToBool())
            {
                p.AppendLine("DELETE #temp_bignumber WHERE ISNULL(d_type,0) = 8");
                p.AppendLine("DELETE #temp_bignumber WHERE ISNULL(nums,0)  = 0");
            }

            // bigordernums counts the multi-item grouped rows that remain after the exclusions,
            // per month and store.
            p.AppendLine(@"
--计算订单数
UPDATE a SET a.bigordernums = b.bigordernums
FROM #temp1 AS a
INNER JOIN (
    SELECT MONTH(a.sure_date) AS date_month,a.depot_id,COUNT(1) bigordernums
    FROM #temp_bignumber AS a
    GROUP BY MONTH(a.sure_date),a.depot_id
) AS b ON a.date_month = b.date_month AND a.depot_id = b.depot_id;");

            // #temp_bignums is built the same way as #temp_bignumber, including the 2-item HAVING,
            // and supplies bignums. bigjointrate therefore describes multi-item orders only.
            p.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_bignums') <> 0 DROP TABLE #temp_bignums
SELECT a.sure_date,a.depot_id,a.d_type,SUM(b.nums) AS nums,MAX(CAST(a.back AS int)) AS zd_back,MAX(CAST(b.back AS int)) AS bf_back
INTO #temp_bignums
FROM u_retail AS a (NOLOCK)
INNER JOIN u_retailsub AS b (NOLOCK) ON b.code = a.id
INNER JOIN #dpt AS dpt ON dpt.id = a.depot_id
INNER JOIN #cloth AS cloth ON cloth.clothing_id = b.clothing_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate");
            if (param.Get("filter_exc_zs").ToBool())
            {
                p.AppendLine(" and isnull(b.states,0)<>-1  ");
            }
            p.AppendLine(@"
GROUP BY a.sure_date,a.depot_id,a.d_type
HAVING SUM(b.nums) >= 2");

            if (param.Get("filter_exc_zd").ToBool())
            {
                p.AppendLine("DELETE #temp_bignums WHERE ISNULL(d_type,0) = 7");
            }
            if (param.Get("filter_exc_bf").ToBool())
            {
                p.AppendLine("DELETE #temp_bignums WHERE ISNULL(d_type,0) = 0 AND ISNULL(bf_back,0) = 1");
            }
            if (param.Get("filter_exc_hh").ToBool())
            {
                p.AppendLine("DELETE #temp_bignums WHERE ISNULL(d_type,0) = 8");
                p.AppendLine("DELETE #temp_bignums WHERE ISNULL(nums,0)  = 0");
            }

            // bignums adds up items only over rows that passed the HAVING test, so single-item
            // orders add nothing to it. Stores with no multi-item orders keep bignums NULL.
            p.AppendLine(@"
--计算销售件数
UPDATE a SET a.bignums = b.bignums
FROM #temp1 AS a
INNER JOIN 
(
    SELECT MONTH(a.sure_date) AS date_month,a.depot_id,SUM(a.nums) bignums
    FROM #temp_bignums AS a
    GROUP BY MONTH(a.sure_date),a.depot_id
) AS b ON a.date_month = b.date_month AND a.depot_id = b.depot_id;");

            // The multi-item rate is bignums / bigordernums. With 7 items over 2 orders it gives
            // 3.5; it is 0 when there are no multi-item orders. It must run after both inputs are
            // filled in above.
            p.AppendLine(@"
--计算连带率=件数/单数
UPDATE a SET a.bigjointrate = b.bigjointrate
FROM #temp1 AS a
INNER JOIN (
    SELECT id,CASE WHEN ISNULL(bigordernums, 0) = 0 THEN 0 ELSE ISNULL(bignums,0)*1.0/ISNULL(bigordernums,-1) END bigjointrate 
    FROM #temp1
) AS b ON a.id = b.id;");

            // New members are grouped by the month of cr_date and by vip_user.depot_id. Only
            // months and stores already seeded in #temp1 receive a value.
            p.AppendLine(@"
--新开会员数
UPDATE #temp1 SET newvipnums = main.newvipnums
FROM (
    SELECT month(cr_date) date_month,depot_id,COUNT(1) newvipnums
    FROM vip_user a (NOLOCK)
    WHERE a.cr_date BETWEEN @filter_begdate and @filter_enddate
    GROUP BY month(cr_date),depot_id
) AS main
WHERE main.date_month = #temp1.date_month AND main.depot_id = #temp1.depot_id");
            // This is the spending of members created within the period, limited to their
            // confirmed receipts within the period. The INNER JOINs to #dpt and #cloth, together
            // with the b.sure filter, make the LEFT JOINs behave as inner joins, so members
            // without purchases add nothing.
            p.AppendLine(@"
--计算新卡Vip消费金额
UPDATE #temp1
SET newvipprice = main.newvipprice
FROM (
	SELECT MONTH(b.sure_date) date_month,b.depot_id,SUM(c.fcalcsums) AS newvipprice
    FROM vip_user a (NOLOCK)
	left join u_retail b ON a.id=b.vipuser_id
	left join u_retailsub c ON b.id=c.code
    INNER JOIN #dpt dpt ON dpt.id = b.depot_id
    INNER JOIN #cloth cloth ON cloth.clothing_id = c.clothing_id
	WHERE a.cr_date BETWEEN @filter_begdate AND @filter_enddate and b.sure > 0
    AND b.sure_date BETWEEN @filter_begdate AND @filter_enddate 
");
            // In this query the line table has the alias c, so the states filter is written
            // against c instead of b.
            if (param.Get("filter_exc_zs").ToBool())
            {
                p.AppendLine(" and isnull(c.states,0)<>-1  ");
            }
            // Spending is grouped by the receipt's month and store (b.depot_id). newvipnums, in
            // contrast, groups by vip_user.depot_id, so the two columns on a row can refer to
            // members from different stores.
            p.AppendLine(@"GROUP BY MONTH(b.sure_date),b.depot_id
) main
WHERE main.date_month = #temp1.date_month AND main.depot_id = #temp1.depot_id;");


            // backbuy_cnt_bydate counts only members with at least two qualifying receipts at the
            // same store in the same month. Unlike backbuy_cnt, it ignores purchases made before
            // the period. For example, a member with 3 receipts in a month adds 1 here, while a
            // member with 1 receipt plus an earlier purchase adds 0.
            p.AppendLine(@"
UPDATE a SET a.backbuy_cnt_bydate = b.backbuy_cnt_bydate
FROM #temp1 AS a
INNER JOIN (
    SELECT t1.date_month,t1.depot_id,COUNT(1) AS backbuy_cnt_bydate
    FROM (
        SELECT MONTH(k1.sure_date) AS date_month,k1.depot_id,k1.vipuser_id,COUNT(1) AS cnt
        FROM dbo.u_retail AS k1 (NOLOCK)
        INNER JOIN #dpt dpt ON dpt.id = k1.depot_id
        WHERE k1.sure > 0 
        AND k1.sure_date BETWEEN @filter_begdate and @filter_enddate
        AND k1.znums > 0
        AND ISNULL(k1.vipuser_id,'')!=''
        AND EXISTS(
	        SELECT TOP 1 1 
	        FROM dbo.u_retailsub AS k2 (NOLOCK) 
	        INNER JOIN #cloth cloth ON cloth.clothing_id = k2.clothing_id
	        WHERE k1.id = k2.code
        )
        GROUP BY MONTH(k1.sure_date),k1.depot_id,k1.vipuser_id
        HAVING COUNT(1) >= 2
    ) AS t1
    GROUP BY t1.date_month,t1.depot_id
) AS b ON a.date_month = b.date_month AND a.depot_id = b.depot_id");
            // Repeat buyers in the period are counted per month and store, from the #temp rows
            // with cnt >= 2. A member with one receipt in the month (cnt = 1) is also counted if
            // the same member already had a confirmed receipt with znums > 0 at the same store
            // before @filter_begdate. The two groups are joined with UNION ALL and summed; they
            // cannot overlap because one needs cnt >= 2 and the other cnt = 1.
            p.AppendLine(@"
--时间段内的回购会员
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp
SELECT MONTH(k1.sure_date) AS date_month,k1.depot_id,k1.vipuser_id,COUNT(1) AS cnt,SUM(k1.fcalcsums) AS backbuy_sums
INTO #temp
FROM dbo.u_retail AS k1 (NOLOCK)
INNER JOIN #dpt dpt ON dpt.id = k1.depot_id
WHERE k1.sure > 0 
AND k1.sure_date BETWEEN @filter_begdate and @filter_enddate
AND k1.znums > 0
AND ISNULL(k1.vipuser_id,'') != ''
AND EXISTS(
	SELECT TOP 1 1 
	FROM dbo.u_retailsub AS k2 (NOLOCK) 
	INNER JOIN #cloth cloth ON cloth.clothing_id = k2.clothing_id
	WHERE k1.id = k2.code 
) 
GROUP BY MONTH(k1.sure_date),k1.depot_id,k1.vipuser_id

UPDATE a SET a.backbuy_cnt = b.backbuy_cnt,a.backbuy_sums = b.backbuy_sums
FROM #temp1 AS a
INNER JOIN (
    SELECT t1.depot_id,t1.date_month,SUM(backbuy_cnt) AS backbuy_cnt,SUM(backbuy_sums) AS backbuy_sums
    FROM (
        SELECT t1.depot_id,t1.date_month,COUNT(1) AS backbuy_cnt,SUM(t1.backbuy_sums) AS backbuy_sums
        FROM #temp AS t1
        WHERE cnt >= 2
        GROUP BY t1.depot_id,t1.date_month
	    UNION ALL 
        --时间段之前的回购会员
	    SELECT a.depot_id,a.date_month,COUNT(1) as backbuy_cnt,SUM(a.backbuy_sums) AS backbuy_sums
	    FROM (
             SELECT t1.depot_id,t1.date_month,t1.vipuser_id,t1.backbuy_sums
             FROM #temp AS t1
             WHERE cnt = 1
	    ) AS a
	    INNER JOIN (
		    SELECT k1.depot_id,k1.vipuser_id
		    FROM dbo.u_retail AS k1 (NOLOCK)
		    WHERE k1.sure > 0 
		    AND k1.sure_date < @filter_begdate
		    AND k1.znums > 0
		    AND ISNULL(k1.vipuser_id,'') != ''
		    GROUP BY k1.depot_id,k1.vipuser_id
	    ) AS b ON a.depot_id= b.depot_id AND a.vipuser_id = b.vipuser_id
        GROUP BY a.depot_id,a.date_month
    ) AS t1
    GROUP BY t1.depot_id,t1.date_month
) AS b ON a.depot_id = b.depot_id AND a.date_month = b.date_month");

            // xuhao gives a row number in month and store-code order. @@temptable is the target
            // that p.TableName returns to the caller.
            p.AppendLine(@"
SELECT ROW_NUMBER() OVER(ORDER BY date_month,depot_code) AS xuhao,* 
INTO @@temptable 
FROM #temp1");

            // depot_id is passed for the member-login branch that filters #dpt by @depot_id. The
            // dates are bound as parameters, not written into the SQL text.
            p.Execute(new
            {
                depot_id = param.Depot_Id,
                filter_begdate = param.Get("filter_begdate").Value,
                filter_enddate = param.Get("filter_enddate").Value
            });

            // The method returns only this table name, not the report rows.
            return p.TableName;
        }


        /// <summary>
        /// 日期柜台统计
        /// </summary>
        public string GetVIPSaleAnalysis(Cloud.Public.DbReport db, CloudParamEntity param)
        {
            // Same pipeline as the monthly version, but keyed by calendar day (CAST AS DATE) and
            // store.
            SqlBuilderEntity p = new SqlBuilderEntity(db);
            // Member logins get a one-store #dpt, the same as in the monthly method. @depot_id is
            // bound in Execute at the end of this method.
            if (param.UserType == EnumUserType.VIP)
            {
                // It is dropped first so that SELECT INTO can create #dpt again when the batch
                // runs a second time in the same session.
                p.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#dpt') <> 0 DROP TABLE #dpt;
SELECT id INTO #dpt FROM b_depot WHERE id = @depot_id");
            }
            else
            {
                // The later joins only need AddPowerDepot to leave a #dpt table with an id column.
                p.AddPowerDepot(param);
            }
            // #sty has to exist before the #cloth SELECT in the next text block runs.
            p.AddPowerStyle(param);
            // date_day is a date column with no time part, so it matches the CAST(... AS DATE)
            // keys that every UPDATE in this method groups by.
            p.AppendLine(@"
IF OBJECT_ID ('tempdb..#temp1') <> 0 DROP TABLE #temp1;
CREATE TABLE #temp1 (
	id bigint identity(1,1) PRIMARY KEY,
	date_day date,
	depot_id bigint, 
	depot_code varchar(200), 
	depot_name varchar(200), 
    spsums NUMERIC(18,2), 
	fcalcsums NUMERIC(18,2), 
	vipsalesums NUMERIC(18,2), 
	nonvipsalesums NUMERIC(18,2),
	vipsalerate NUMERIC(18,2), 
	ordernums int, 
    vipjnums int,
    vipordernums int, 
    vipsalenums int,
	nums int, 
	jointrate NUMERIC(18,2),     
    bigordernums int, 
    bignums int,
    bigjointrate NUMERIC(18,2), 
	customerprice NUMERIC(18,2), 
    unit_price NUMERIC(18,2), 
	newvipnums int,
    newvipprice NUMERIC(18,2), 
	backbuy_cnt_bydate int,
	backbuy_cnt int,
	backbuy_sums NUMERIC(18,2)
);

IF OBJECT_ID ('tempdb..#cloth') <> 0 DROP TABLE #cloth;
SELECT a.id AS clothing_id
INTO #cloth
FROM b_clothing AS a
INNER JOIN #sty sty on sty.id = a.style_id");
            // Seeds one row per day and store with confirmed sales. Later UPDATEs only fill days
            // and stores present here.
            p.AppendLine(@"
--写入基础数据
INSERT #temp1(date_day,depot_id,depot_code,depot_name,spsums,fcalcsums)
SELECT CAST(a.sure_date AS DATE) day,depot.id AS depot_id,depot.depotid AS depot_code,depot.s_name AS depot_name,SUM(b.s_price * b.nums) AS spsums,SUM(b.fcalcsums) AS fcalcsums
FROM u_retail a (NOLOCK)
INNER JOIN u_retailsub b (NOLOCK) on b.code = a.id
INNER JOIN b_depot depot (NOLOCK) ON depot.id = a.depot_id
INNER JOIN #dpt dpt on dpt.id = a.depot_id
INNER JOIN #cloth cloth on cloth.clothing_id = b.clothing_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate and @filter_enddate ");
            if (param.Get("filter_exc_zs").ToBool())
            {
                p.AppendLine(" and isnull(b.states,0)<>-1 ");
            }
            // Grouping on CAST(sure_date AS DATE) folds receipts from any time of day into one
            // row. For example, receipts at 09:00 and 18:30 on the same day at one store give a
            // single seeded row.
            p.AppendLine(@"
GROUP BY CAST(a.sure_date AS DATE),depot.id,depot.depotid,depot.s_name
ORDER by CAST(a.sure_date AS DATE),depot.id;");

            // Member sales per day and store use the same joins and filters as the seed query.
            // When line amounts are non-negative, vipsalesums is therefore never more than the
            // day's fcalcsums.
            p.AppendLine(@"
--计算vip销售额
UPDATE #temp1
SET vipsalesums = main.vipsalesums
FROM (
    SELECT CAST(a.sure_date AS DATE) date_day,a.depot_id,SUM(b.fcalcsums) AS vipsalesums
	FROM u_retail AS a (NOLOCK)
	INNER JOIN u_retailsub AS b (NOLOCK) on a.id = b.code
    INNER JOIN #dpt dpt ON dpt.id = a.depot_id
    INNER JOIN #cloth cloth on cloth.clothing_id = b.clothing_id
	WHERE a.sure_date BETWEEN @filter_begdate and @filter_enddate AND a.sure > 0 AND ISNULL(a.vipuser_id,'')!=''
	");
            if (param.Get("filter_exc_zs").ToBool())
            {
                p.AppendLine(" and isnull(b.states,0)<>-1 ");
            }
            // Days or stores without member sales get no match and keep vipsalesums NULL.
            p.AppendLine(@"
GROUP BY CAST(a.sure_date AS DATE),a.depot_id
) main
WHERE main.date_day = #temp1.date_day AND main.depot_id = #temp1.depot_id;");

            // This must run after vipsalesums is filled. For example, fcalcsums 800.00 with
            // vipsalesums NULL gives nonvipsalesums 800.00.
            p.AppendLine(@"
--计算非会员销售额
UPDATE #temp1
SET nonvipsalesums=main.nonvipsalesums
FROM (
    SELECT id,isnull(fcalcsums,0)-ISNULL(vipsalesums,0) AS nonvipsalesums
    FROM #temp1
) main
WHERE main.id=#temp1.id;");

            // The share is vipsalesums / fcalcsums, 0 when the total is 0. It is stored with 2
            // decimals; for example 300/1200 gives 0.25.
            p.AppendLine(@"
--计算vip销售占比 =vip销售金额/总销售金额
UPDATE #temp1
SET vipsalerate = main.vipsalerate
FROM (
    SELECT id,CAST(CASE WHEN ISNULL(fcalcsums,0)=0 THEN 0 ELSE ISNULL(vipsalesums,0)/ISNULL(fcalcsums,-1) END AS NUMERIC(18,6)) vipsalerate
    FROM #temp1
) main
WHERE main.id = #temp1.id;");

            // The grouping uses the full sure_date value, not the day. Two receipts at different
            // times on one day therefore form two grouped rows and count as two orders.
            p.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_number') <> 0 DROP TABLE #temp_number
SELECT a.sure_date,a.depot_id,d_type,SUM(b.nums) AS nums,MAX(CAST(a.back AS int)) AS zd_back,MAX(CAST(b.back AS int)) AS bf_back
INTO #temp_number
FROM dbo.u_retail AS a
INNER JOIN dbo.u_retailsub AS b ON a.id = b.code
INNER JOIN #dpt AS dpt ON dpt.id = a.depot_id
INNER JOIN #cloth AS cloth ON cloth.clothing_id = b.clothing_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
	");
            if (param.Get("filter_exc_zs").ToBool())
            {
                p.AppendLine(" and isnull(b.states,0)<>-1 ");
            }
            p.AppendLine(@"
GROUP BY a.sure_date,a.depot_id,d_type");

            // Only rows matching a flag that is switched on are deleted. With all flags off, every
            // grouped row counts as an order.
            if (param.Get("filter_exc_zd").ToBool())
            {
                p.AppendLine("DELETE #temp_number WHERE ISNULL(d_type,0) = 7");
            }
            if (param.Get("filter_exc_bf").ToBool())
            {
                p.AppendLine("DELETE #temp_number WHERE ISNULL(d_type,0) = 0 AND ISNULL(bf_back,0) = 1");
            }
            if (param.Get("filter_exc_hh").ToBool())
            {
                p.AppendLine("DELETE #temp_number WHERE ISNULL(d_type,0) = 8");
                p.AppendLine("DELETE #temp_number WHERE ISNULL(nums,0)  = 0");
            }

            // The full sure_date is cast to a date so that the bucket matches date_day in #temp1.
            // Grouped rows from different times of the same day add up to one count.
            p.AppendLine(@"
--计算订单数
UPDATE a SET a.ordernums = b.ordernums
FROM #temp1 AS a
INNER JOIN (
    SELECT CAST(a.sure_date AS DATE) AS date_day,a.depot_id,COUNT(1) ordernums
    FROM #temp_number AS a
    GROUP BY CAST(a.sure_date AS DATE),a.depot_id
) AS b ON a.date_day = b.date_day AND a.depot_id = b.depot_id;");

            // This is the member-only copy of #temp_number, feeding vipordernums and vipjnums. It
            // needs the same states filter and exclusions to stay comparable with the overall
            // counts.
            p.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_vipnumber') <> 0 DROP TABLE #temp_vipnumber
SELECT a.sure_date,a.depot_id,d_type,SUM(b.nums) AS nums,MAX(CAST(a.back AS int)) AS zd_back,MAX(CAST(b.back AS int)) AS bf_back
INTO #temp_vipnumber
FROM dbo.u_retail AS a
INNER JOIN dbo.u_retailsub AS b ON a.id = b.code
INNER JOIN #dpt AS dpt ON dpt.id = a.depot_id
INNER JOIN #cloth AS cloth ON cloth.clothing_id = b.clothing_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate  AND ISNULL(a.vipuser_id,'')!=''
	");
            if (param.Get("filter_exc_zs").ToBool())
            {
                p.AppendLine(" and isnull(b.states,0)<>-1 ");
            }
            p.AppendLine(@"
GROUP BY a.sure_date,a.depot_id,d_type");

            if (param.Get("filter_exc_zd").ToBool())
            {
                p.AppendLine("DELETE #temp_vipnumber WHERE ISNULL(d_type,0) = 7");
            }
            if (param.Get("filter_exc_bf").ToBool())
            {
                p.AppendLine("DELETE #temp_vipnumber WHERE ISNULL(d_type,0) = 0 AND ISNULL(bf_back,0) = 1");
            }
            if (param.Get("filter_exc_hh").ToBool())
            {
                p.AppendLine("DELETE #temp_vipnumber WHERE ISNULL(d_type,0) = 8");
                p.AppendLine("DELETE #temp_vipnumber WHERE ISNULL(nums,0)  = 0");
            }

            // vipordernums counts the remaining member grouped rows per day and store.
            p.AppendLine(@"
--计算订单数
UPDATE a SET a.vipordernums = b.vipordernums
FROM #temp1 AS a
INNER JOIN (
    SELECT CAST(a.sure_date AS DATE) AS date_day,a.depot_id,COUNT(1) vipordernums
    FROM #temp_vipnumber AS a
    GROUP BY CAST(a.sure_date AS DATE),a.depot_id
) AS b ON a.date_day = b.date_day AND a.depot_id = b.depot_id;");

            // vipjnums adds up the item counts of the same member rows per day and store. For
            // example, member orders of 1 and 4 items give 5.
            p.AppendLine(@"
--计算销售件数
UPDATE a SET a.vipjnums = b.vipjnums
FROM #temp1 AS a
INNER JOIN (
    SELECT CAST(a.sure_date AS DATE) AS date_day,a.depot_id,SUM(a.nums) vipjnums
    FROM #temp_vipnumber AS a
    GROUP BY CAST(a.sure_date AS DATE),a.depot_id
) AS b ON a.date_day = b.date_day AND a.depot_id = b.depot_id;");

            // Distinct members per day and store who bought in the period. The CTE keys by the
            // day-truncated date, and the outer rows match on the same truncation.
            p.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_vipsale') <> 0 DROP TABLE #temp_vipsale;
with b as(
select distinct CAST(a.sure_Date as date)sure_date,a.depot_id,a.vipuser_id from u_retail a
WHERE a.sure_date BETWEEN  @filter_begdate AND @filter_enddate AND a.sure > 0 AND ISNULL(a.vipuser_id,'')!=''
)
select a.depot_id,(select count(*) from b where b.depot_id=a.depot_id and b.sure_date=CAST(a.sure_Date as date)) vipsalenums,CAST(a.sure_Date as date)sure_Date
into #temp_vipsale From u_retail a 
WHERE a.sure_date BETWEEN  @filter_begdate AND @filter_enddate AND a.sure > 0 AND ISNULL(a.vipuser_id,'')!=''
group by  a.depot_id,CAST(a.sure_Date as date)

UPDATE a SET a.vipsalenums = b.vipsalenums
FROM #temp1 AS a
INNER JOIN (
    SELECT depot_id,vipsalenums,sure_Date
    FROM #temp_vipsale 
) AS b ON a.depot_id = b.depot_id and a.date_day=b.sure_Date;");

            // The item totals come from their own grouped table, which carries the same filters as
            // #temp_number.
            p.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_nums') <> 0 DROP TABLE #temp_nums
SELECT a.sure_date,a.depot_id,a.d_type,SUM(b.nums) AS nums,MAX(CAST(a.back AS int)) AS zd_back,MAX(CAST(b.back AS int)) AS bf_back
INTO #temp_nums
FROM u_retail AS a (NOLOCK)
INNER JOIN u_retailsub AS b (NOLOCK) ON b.code = a.id
INNER JOIN #dpt AS dpt ON dpt.id = a.depot_id
INNER JOIN #cloth AS cloth ON cloth.clothing_id = b.clothing_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
	");
            if (param.Get("filter_exc_zs").ToBool())
            {
                p.AppendLine(" and isnull(b.states,0)<>-1 ");
            }
            p.AppendLine(@"
GROUP BY a.sure_date,a.depot_id,a.d_type");
            if (param.Get("filter_exc_zd").ToBool())
            {
                p.AppendLine("DELETE #temp_nums WHERE ISNULL(d_type,0) = 7");
            }
            if (param.Get("filter_exc_bf").ToBool())
            {
                p.AppendLine("DELETE #temp_nums WHERE ISNULL(d_type,0) = 0 AND ISNULL(bf_back,0) = 1");
            }
            if (param.Get("filter_exc_hh").ToBool())
            {
                p.AppendLine("DELETE #temp_nums WHERE ISNULL(d_type,0) = 8");
                p.AppendLine("DELETE #temp_nums WHERE ISNULL(nums,0)  = 0");
            }
            // nums per day and store. Grouped rows removed by an exclusion add nothing, so a day
            // whose rows were all removed keeps nums NULL.
            p.AppendLine(@"
--计算销售件数
UPDATE a SET a.nums = b.nums
FROM #temp1 AS a
INNER JOIN (
    SELECT CAST(a.sure_date AS DATE) AS date_day,a.depot_id,SUM(a.nums) nums
    FROM #temp_nums AS a
    GROUP BY CAST(a.sure_date AS DATE),a.depot_id
) AS b ON a.date_day = b.date_day AND a.depot_id = b.depot_id;");

            // jointrate is stored with 2 decimals. For example, 10 items over 3 orders gives 3.33.
            p.AppendLine(@"
--计算连带率=件数/单数
UPDATE #temp1 SET jointrate = main.jointrate
FROM (
    SELECT id,CASE WHEN ISNULL ( ordernums, 0) = 0 THEN 0 ELSE ISNULL(nums,0)*1.0/ISNULL(ordernums,-1) END jointrate 
    FROM #temp1
) main
WHERE main.id = #temp1.id;");

            // If every grouped row of a day was deleted, ordernums stays NULL and customerprice
            // becomes 0, even though fcalcsums for that day may be non-zero.
            p.AppendLine(@"
--客单价=总销售金额/单数
UPDATE #temp1 SET customerprice = main.customerprice 
FROM (
    SELECT id,CASE WHEN ISNULL(ordernums,0) = 0 THEN 0 ELSE ISNULL(fcalcsums,0)/ISNULL(ordernums,-1) END customerprice 
    FROM #temp1
) main
WHERE main.id = #temp1.id;");

            // unit_price is 0 when nums is NULL or 0, for example on a day whose only receipts
            // were removed by filter_exc_hh.
            p.AppendLine(@"
--件单价=总销售金额/件数
UPDATE #temp1 SET unit_price = main.unit_price 
FROM (
    SELECT id,CASE WHEN ISNULL(nums,0) = 0 THEN 0 ELSE ISNULL(fcalcsums,0)/ISNULL(nums,-1) END unit_price 
    FROM #temp1
) main
WHERE main.id = #temp1.id;");

            // Only orders with at least 2 items are kept here. The d_type exclusions below are
            // applied afterwards.
            p.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_bignumber') <> 0 DROP TABLE #temp_bignumber
SELECT a.sure_date,a.depot_id,d_type,SUM(b.nums) AS nums,MAX(CAST(a.back AS int)) AS zd_back,MAX(CAST(b.back AS int)) AS bf_back
INTO #temp_bignumber
FROM dbo.u_retail AS a
INNER JOIN dbo.u_retailsub AS b ON a.id = b.code
INNER JOIN #dpt AS dpt ON dpt.id = a.depot_id
INNER JOIN #cloth AS cloth ON cloth.clothing_id = b.clothing_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate and @filter_enddate
");
            if (param.Get("filter_exc_zs").ToBool())
            {
                p.AppendLine(" and isnull(b.states,0)<>-1 ");
            }
            p.AppendLine(@"
GROUP BY a.sure_date,a.depot_id,d_type
HAVING SUM(b.nums) >= 2");

            if (param.Get("filter_exc_zd").ToBool())
            {
                p.AppendLine("DELETE #temp_bignumber WHERE ISNULL(d_type,0) = 7");
            }
            if (param.Get("filter_exc_bf").ToBool())
            {
                p.AppendLine("DELETE #temp_bignumber WHERE ISNULL(d_type,0) = 0 AND ISNULL(bf_back,0) = 1");
            }
            if (param.Get("filter_exc_hh").ToBool())
            {
                p.AppendLine("DELETE #temp_bignumber WHERE ISNULL(d_type,0) = 8");
                p.AppendLine("DELETE #temp_bignumber WHERE ISNULL(nums,0)  = 0");
            }

            // bigordernums per day and store, counted from the multi-item rows that remain.
            p.AppendLine(@"
--计算订单数
UPDATE a SET a.bigordernums = b.bigordernums
FROM #temp1 AS a
INNER JOIN (
    SELECT CAST(a.sure_date AS DATE) AS date_day,a.depot_id,COUNT(1) bigordernums
    FROM #temp_bignumber AS a
    GROUP BY CAST(a.sure_date AS DATE),a.depot_id
) AS b ON a.date_day = b.date_day AND a.depot_id = b.depot_id;");

            // It is built like #temp_bignumber, including HAVING SUM(b.nums) >= 2, to supply
            // bignums for the same rows.
            p.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_bignums') <> 0 DROP TABLE #temp_bignums
SELECT a.sure_date,a.depot_id,a.d_type,SUM(b.nums) AS nums,MAX(CAST(a.back AS int)) AS zd_back,MAX(CAST(b.back AS int)) AS bf_back
INTO #temp_bignums
FROM u_retail AS a (NOLOCK)
INNER JOIN u_retailsub AS b (NOLOCK) ON b.code = a.id
INNER JOIN #dpt AS dpt ON dpt.id = a.depot_id
INNER JOIN #cloth AS cloth ON cloth.clothing_id = b.clothing_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
	");
            if (param.Get("filter_exc_zs").ToBool())
            {
                p.AppendLine(" and isnull(b.states,0)<>-1 ");
            }
            p.AppendLine(@"
GROUP BY a.sure_date,a.depot_id,a.d_type
HAVING SUM(b.nums) >= 2");

            if (param.Get("filter_exc_zd").ToBool())
            {
                p.AppendLine("DELETE #temp_bignums WHERE ISNULL(d_type,0) = 7");
            }
            if (param.Get("filter_exc_bf").ToBool())
            {
                p.AppendLine("DELETE #temp_bignums WHERE ISNULL(d_type,0) = 0 AND ISNULL(bf_back,0) = 1");
            }
            if (param.Get("filter_exc_hh").ToBool())
            {
                p.AppendLine("DELETE #temp_bignums WHERE ISNULL(d_type,0) = 8");
                p.AppendLine("DELETE #temp_bignums WHERE ISNULL(nums,0)  = 0");
            }

            // bignums per day and store, counted only over multi-item rows.
            p.AppendLine(@"
--计算销售件数
UPDATE a SET a.bignums = b.bignums
FROM #temp1 AS a
INNER JOIN 
(
    SELECT CAST(a.sure_date AS DATE) AS date_day,a.depot_id,SUM(a.nums) bignums
    FROM #temp_bignums AS a
    GROUP BY CAST(a.sure_date AS DATE),a.depot_id
) AS b ON a.date_day = b.date_day AND a.depot_id = b.depot_id;");

            // bigjointrate uses only the multi-item figures. If bigordernums is NULL, the CASE
            // gives 0.
            p.AppendLine(@"
--计算连带率=件数/单数
UPDATE a SET a.bigjointrate = b.bigjointrate
FROM #temp1 AS a
INNER JOIN (
    SELECT id,CASE WHEN ISNULL(bigordernums, 0) = 0 THEN 0 ELSE ISNULL(bignums,0)*1.0/ISNULL(bigordernums,-1) END bigjointrate 
    FROM #temp1
) AS b ON a.id = b.id;");

            // New members per day of creation. The #dpt join restricts them to the stores in
            // scope.
            p.AppendLine(@"
--新VIP数
UPDATE a SET a.newvipnums = b.newvipnums
FROM #temp1 AS a
INNER JOIN (
    SELECT CAST(cr_date AS DATE) date_day,depot_id,COUNT(1) newvipnums
    FROM vip_user a (NOLOCK)
    INNER JOIN #dpt dpt ON dpt.id = a.depot_id
    WHERE a.cr_date BETWEEN @filter_begdate and @filter_enddate
    GROUP BY cast(cr_date AS DATE),depot_id
) AS b ON a.date_day = b.date_day AND a.depot_id = b.depot_id");

            // Spending of members created in the period, counting their confirmed receipts in the
            // period. It is grouped by the day of the receipt and the member's vip_user.depot_id.
            p.AppendLine(@"
--新VIP数
UPDATE a SET a.newvipprice = b.newvipprice
FROM #temp1 AS a
INNER JOIN (
     SELECT CAST(b.sure_date AS DATE) date_day,a.depot_id,SUM(c.fcalcsums) AS newvipprice
    FROM vip_user a (NOLOCK)
	left join u_retail b on a.id=b.vipuser_id
	left join u_retailsub c on b.id=c.code
    INNER JOIN #dpt dpt ON dpt.id = b.depot_id
    INNER JOIN #cloth cloth ON cloth.clothing_id = c.clothing_id
    WHERE a.cr_date BETWEEN @filter_begdate and @filter_enddate AND b.sure > 0
AND b.sure_date BETWEEN @filter_begdate AND @filter_enddate 
");
            // In this query the line table has the alias c, so the states filter refers to c.
            if (param.Get("filter_exc_zs").ToBool())
            {
                p.AppendLine(" and isnull(c.states,0)<>-1 ");
            }
            // A member created at one store who buys at another store in scope adds to the
            // creating store's row for that day. The amount shows only if that store was seeded
            // for the same day.
            p.AppendLine(@"
    GROUP BY cast(b.sure_date AS DATE),a.depot_id
) AS b ON a.date_day = b.date_day AND a.depot_id = b.depot_id");

            // This counts members with two or more qualifying receipts at the same store on the
            // same day. A receipt qualifies when it is confirmed, has znums > 0, has a member and
            // has at least one line in #cloth. COUNT(t1.vipuser_id) equals the number of grouped
            // members, because the WHERE clause leaves no NULL vipuser_id. For example, receipts
            // at 10:00 and 15:00 add 1; a third receipt that day still adds only 1.
            p.AppendLine(@"
UPDATE a SET a.backbuy_cnt_bydate = b.backbuy_cnt_bydate
FROM #temp1 AS a
INNER JOIN (
    SELECT t1.date_day,t1.depot_id,COUNT(t1.vipuser_id) AS backbuy_cnt_bydate
    FROM (
        SELECT CAST(k1.sure_date AS DATE) date_day,k1.depot_id,k1.vipuser_id,COUNT(1) AS cnt
        FROM dbo.u_retail AS k1 (NOLOCK)
        INNER JOIN #dpt dpt ON dpt.id = k1.depot_id
        WHERE k1.sure > 0 
        AND k1.sure_date BETWEEN @filter_begdate and @filter_enddate
        AND k1.znums > 0
        AND ISNULL(k1.vipuser_id,'')!=''
        AND EXISTS(
	        SELECT TOP 1 1 
	        FROM dbo.u_retailsub AS k2 (NOLOCK) 
	        INNER JOIN #cloth cloth ON cloth.clothing_id = k2.clothing_id
	        WHERE k1.id = k2.code
        )
        GROUP BY CAST(k1.sure_date AS DATE),k1.depot_id,k1.vipuser_id
        HAVING COUNT(1) >= 2
    ) AS t1
    GROUP BY t1.date_day,t1.depot_id
) AS b ON a.date_day = b.date_day AND a.depot_id = b.depot_id");

            // Repeat buyers are worked out per day and store. cnt is the number of a member's
            // receipts on that day. A single receipt on the day still counts when the member
            // bought at the same store before @filter_begdate. backbuy_sums adds up k1.fcalcsums
            // over the member's receipts in each bucket.
            p.AppendLine(@"
--时间段内的回购会员
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp
SELECT CAST(k1.sure_date AS DATE) AS date_day,k1.depot_id,k1.vipuser_id,COUNT(1) AS cnt,SUM(k1.fcalcsums) AS backbuy_sums
INTO #temp
FROM dbo.u_retail AS k1 (NOLOCK)
INNER JOIN #dpt dpt ON dpt.id = k1.depot_id
WHERE k1.sure > 0 
AND k1.sure_date BETWEEN @filter_begdate and @filter_enddate
AND k1.znums > 0
AND ISNULL(k1.vipuser_id,'') != ''
AND EXISTS(
	SELECT TOP 1 1 
	FROM dbo.u_retailsub AS k2 (NOLOCK) 
	INNER JOIN #cloth cloth ON cloth.clothing_id = k2.clothing_id
	WHERE k1.id = k2.code
) 
GROUP BY CAST(k1.sure_date AS DATE),k1.depot_id,k1.vipuser_id

UPDATE a SET a.backbuy_cnt = b.backbuy_cnt,a.backbuy_sums = b.backbuy_sums
FROM #temp1 AS a
INNER JOIN (
    SELECT t1.depot_id,t1.date_day,SUM(backbuy_cnt) AS backbuy_cnt,SUM(backbuy_sums) AS backbuy_sums
    FROM (
        SELECT t1.depot_id,t1.date_day,COUNT(1) AS backbuy_cnt,SUM(t1.backbuy_sums) AS backbuy_sums
        FROM #temp AS t1
        WHERE cnt >= 2
        GROUP BY t1.depot_id,t1.date_day
	    UNION ALL 
        --时间段之前的回购会员
	    SELECT a.depot_id,a.date_day,COUNT(1) as backbuy_cnt,SUM(a.backbuy_sums) AS backbuy_sums
	    FROM (
             SELECT t1.depot_id,t1.date_day,t1.vipuser_id,t1.backbuy_sums
             FROM #temp AS t1
             WHERE cnt = 1
	    ) AS a
	    INNER JOIN (
		    SELECT k1.depot_id,k1.vipuser_id
		    FROM dbo.u_retail AS k1 (NOLOCK)
		    WHERE k1.sure > 0 
		    AND k1.sure_date < @filter_begdate
		    AND k1.znums > 0
		    AND ISNULL(k1.vipuser_id,'') != ''
		    GROUP BY k1.depot_id,k1.vipuser_id
	    ) AS b ON a.depot_id= b.depot_id AND a.vipuser_id = b.vipuser_id
        GROUP BY a.depot_id,a.date_day
    ) AS t1
    GROUP BY t1.depot_id,t1.date_day
) AS b ON a.depot_id = b.depot_id AND a.date_day = b.date_day");


            // Row number ordered by day, then store code.
            p.AppendLine(@"
SELECT ROW_NUMBER() OVER(ORDER BY date_day,depot_code) AS xuhao,* 
INTO @@temptable 
FROM #temp1");

            // This binds depot_id for the member-login #dpt query and the two dates that every
            // BETWEEN and the earlier-purchase check use.
            p.Execute(new
            {
                depot_id = param.Depot_Id,
                filter_begdate = param.Get("filter_begdate").Value,
                filter_enddate = param.Get("filter_enddate").Value
            });

            // The caller receives only the table name of the per-day, per-store result.
            return p.TableName;
        }

        /// <summary>
        /// 日统计
        /// </summary>
        public string GetVIPSaleAnalysisByDate(Cloud.Public.DbReport db, CloudParamEntity param)
        {
            // Same pipeline keyed by day only; all stores in #dpt are added together. The member
            // branch uses AddPowerDepot2 instead of a single-store #dpt.
            SqlBuilderEntity p = new SqlBuilderEntity(db);
            // Here member logins get their store scope from AddPowerDepot2. The batch below only
            // needs a #dpt table with an id column.
            if (param.UserType == EnumUserType.VIP)
            {
                p.AddPowerDepot2(param);
            }
            else
            {
                p.AddPowerDepot(param);
            }
            // #sty has to exist before #cloth is built in the next block.
            p.AddPowerStyle(param);
            // This #temp1 has no store columns, so every aggregate below is keyed by date_day
            // alone. The store scope only filters which receipts take part.
            p.AppendLine(@"
IF object_id ('tempdb..#temp1') <> 0 DROP TABLE #temp1;
CREATE TABLE #temp1(
	id bigint identity(1,1) PRIMARY KEY,
	date_day date, 
	spsums NUMERIC(18,2), 
	fcalcsums NUMERIC(18,2), 
	vipsalesums NUMERIC(18,2), 
	nonvipsalesums NUMERIC(18,2),
	vipsalerate NUMERIC(18,2), 
	ordernums int, 
    vipjnums int,
    vipordernums int, 
    vipsalenums int,
	nums int, 
	jointrate NUMERIC(18,2),      
    bigordernums int, 
    bignums int,
    bigjointrate NUMERIC(18,2), 
	customerprice NUMERIC(18,2), 
    unit_price NUMERIC(18,2), 
	newvipnums int,
    newvipprice NUMERIC(18,2), 
	backbuy_cnt_bydate int,
	backbuy_cnt int,
	backbuy_sums NUMERIC(18,2)
);

IF OBJECT_ID ('tempdb..#cloth') <> 0 DROP TABLE #cloth;
SELECT a.id AS clothing_id
INTO #cloth
FROM b_clothing AS a
INNER JOIN #sty sty on sty.id = a.style_id");
            // Seeds one row per day with confirmed sales across all stores in scope.
            p.AppendLine(@"
--写入基础数据
INSERT #temp1(date_day,spsums,fcalcsums)
SELECT CAST(a.sure_date AS DATE) day,SUM(b.s_price * b.nums) AS spsums,SUM(b.fcalcsums) AS fcalcsums
FROM u_retail a (NOLOCK)
INNER JOIN u_retailsub b (NOLOCK) on b.code = a.id
INNER JOIN #dpt dpt ON dpt.id = a.depot_id
INNER JOIN #cloth cloth on cloth.clothing_id = b.clothing_id
WHERE a.sure_date BETWEEN @filter_begdate and @filter_enddate AND a.sure>0
");
            if (param.Get("filter_exc_zs").ToBool())
            {
                p.AppendLine(" and isnull(b.states,0)<>-1 ");
            }
            // One row per day. For example, sales of 300.00 and 500.00 at two stores on the same
            // day give a single row with fcalcsums 800.00.
            p.AppendLine(@"
GROUP BY CAST(a.sure_date AS DATE)
ORDER by CAST(a.sure_date AS DATE);");

            // Member sales per day, added across all stores in scope.
            p.AppendLine(@"
--计算vip销售额
UPDATE #temp1
SET vipsalesums = main.vipsalesums
FROM (
    SELECT CAST(a.sure_date AS DATE) date_day,SUM(b.fcalcsums) AS vipsalesums
	FROM u_retail AS a (NOLOCK)
	INNER JOIN u_retailsub AS b (NOLOCK) on a.id = b.code
    INNER JOIN #dpt dpt ON dpt.id = a.depot_id
    INNER JOIN #cloth cloth on cloth.clothing_id = b.clothing_id
	WHERE a.sure_date BETWEEN @filter_begdate and @filter_enddate AND a.sure > 0 AND ISNULL(a.vipuser_id,'')!=''
");
            if (param.Get("filter_exc_zs").ToBool())
            {
                p.AppendLine(" and isnull(b.states,0)<>-1 ");
            }
            // The match has no store key, so the member sales of every store for that day land on
            // the single day row.
            p.AppendLine(@"
	GROUP BY CAST(a.sure_date AS DATE)
) main
WHERE main.date_day = #temp1.date_day");

            // This must run after vipsalesums is filled. The result is the day's total minus its
            // member sales.
            p.AppendLine(@"
--计算非会员销售额
UPDATE #temp1
SET nonvipsalesums=main.nonvipsalesums
FROM (
    SELECT id,isnull(fcalcsums,0)-ISNULL(vipsalesums,0) AS nonvipsalesums
    FROM #temp1
) main
WHERE main.id=#temp1.id;");

            // The share is cast to DECIMAL(18,2) directly; 300/1200 gives 0.25.
            p.AppendLine(@"
--计算vip销售占比=vip销售金额/总销售金额
UPDATE #temp1
SET vipsalerate = main.vipsalerate
FROM (
    SELECT id,CAST(CASE WHEN ISNULL(fcalcsums,0)=0 THEN 0 ELSE ISNULL(vipsalesums,0)/ISNULL(fcalcsums,-1) END AS DECIMAL(18,2)) vipsalerate
    FROM #temp1
) main
WHERE main.id = #temp1.id;");


            // depot_id stays in the grouping even though ordernums is summed per day. Receipts of
            // two stores with the same sure_date therefore remain two orders instead of merging
            // into one.
            p.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_number') <> 0 DROP TABLE #temp_number
SELECT a.sure_date,a.depot_id,d_type,SUM(b.nums) AS nums,MAX(CAST(a.back AS int)) AS zd_back,MAX(CAST(b.back AS int)) AS bf_back
INTO #temp_number
FROM dbo.u_retail AS a
INNER JOIN dbo.u_retailsub AS b ON a.id = b.code
INNER JOIN #dpt AS dpt ON dpt.id = a.depot_id
INNER JOIN #cloth AS cloth ON cloth.clothing_id = b.clothing_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
");
            if (param.Get("filter_exc_zs").ToBool())
            {
                p.AppendLine(" and isnull(b.states,0)<>-1 ");
            }
            p.AppendLine(@"
GROUP BY a.sure_date,a.depot_id,d_type");

            // The optional exclusions are the same as in the per-store methods and take effect
            // before the per-day count.
            if (param.Get("filter_exc_zd").ToBool())
            {
                p.AppendLine("DELETE #temp_number WHERE ISNULL(d_type,0) = 7");
            }
            if (param.Get("filter_exc_bf").ToBool())
            {
                p.AppendLine("DELETE #temp_number WHERE ISNULL(d_type,0) = 0 AND ISNULL(bf_back,0) = 1");
            }
            if (param.Get("filter_exc_hh").ToBool())
            {
                p.AppendLine("DELETE #temp_number WHERE ISNULL(d_type,0) = 8");
                p.AppendLine("DELETE #temp_number WHERE ISNULL(nums,0)  = 0");
            }
            // Orders per day add up the grouped receipts of every store in scope.
            p.AppendLine(@"
--计算订单数
UPDATE a SET a.ordernums = b.ordernums
FROM #temp1 AS a
INNER JOIN (
    SELECT CAST(a.sure_date AS DATE) AS date_day,COUNT(1) ordernums
    FROM #temp_number AS a
    GROUP BY CAST(a.sure_date AS DATE)
) AS b ON a.date_day = b.date_day;");


            // This member copy of #temp_number feeds the per-day member order and item counts.
            p.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_vipnumber') <> 0 DROP TABLE #temp_vipnumber
SELECT a.sure_date,a.depot_id,d_type,SUM(b.nums) AS nums,MAX(CAST(a.back AS int)) AS zd_back,MAX(CAST(b.back AS int)) AS bf_back
INTO #temp_vipnumber
FROM dbo.u_retail AS a
INNER JOIN dbo.u_retailsub AS b ON a.id = b.code
INNER JOIN #dpt AS dpt ON dpt.id = a.depot_id
INNER JOIN #cloth AS cloth ON cloth.clothing_id = b.clothing_id 
WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate  AND ISNULL(a.vipuser_id,'')!=''
");
            if (param.Get("filter_exc_zs").ToBool())
            {
                p.AppendLine(" and isnull(b.states,0)<>-1 ");
            }
            p.AppendLine(@"
GROUP BY a.sure_date,a.depot_id,d_type");

            if (param.Get("filter_exc_zd").ToBool())
            {
                p.AppendLine("DELETE #temp_vipnumber WHERE ISNULL(d_type,0) = 7");
            }
            if (param.Get("filter_exc_bf").ToBool())
            {
                p.AppendLine("DELETE #temp_vipnumber WHERE ISNULL(d_type,0) = 0 AND ISNULL(bf_back,0) = 1");
            }
            if (param.Get("filter_exc_hh").ToBool())
            {
                p.AppendLine("DELETE #temp_vipnumber WHERE ISNULL(d_type,0) = 8");
                p.AppendLine("DELETE #temp_vipnumber WHERE ISNULL(nums,0)  = 0");
            }

            // vipordernums per day across all stores in scope.
            p.AppendLine(@"
--计算订单数
UPDATE a SET a.vipordernums = b.vipordernums
FROM #temp1 AS a
INNER JOIN (
    SELECT CAST(a.sure_date AS DATE) AS date_day,COUNT(1) vipordernums
    FROM #temp_vipnumber AS a
    GROUP BY CAST(a.sure_date AS DATE)
) AS b ON a.date_day = b.date_day;");

            // vipjnums per day across all stores in scope.
            p.AppendLine(@"
--计算销售件数
UPDATE a SET a.vipjnums = b.vipjnums
FROM #temp1 AS a
INNER JOIN (
    SELECT CAST(a.sure_date AS DATE) AS date_day,SUM(a.nums) vipjnums
    FROM #temp_vipnumber AS a
    GROUP BY CAST(a.sure_date AS DATE)
) AS b ON a.date_day = b.date_day;");

            // Distinct members per day across the stores in #dpt; a member buying at two stores on
            // one day counts once.
            p.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_vipsale') <> 0 DROP TABLE #temp_vipsale;
with b as(
select distinct CAST(a.sure_Date as date)sure_date,a.vipuser_id from u_retail a
INNER JOIN #dpt dpt ON dpt.id = a.depot_id
WHERE a.sure_date BETWEEN  @filter_begdate AND @filter_enddate AND a.sure > 0 AND ISNULL(a.vipuser_id,'')!=''
)
select (select count(*) from b where b.sure_date=CAST(a.sure_Date as date)) vipsalenums,CAST(a.sure_Date as date)sure_Date
into #temp_vipsale From u_retail a 
WHERE a.sure_date BETWEEN  @filter_begdate AND @filter_enddate AND a.sure > 0 AND ISNULL(a.vipuser_id,'')!=''
group by CAST(a.sure_Date as date)

UPDATE a SET a.vipsalenums = b.vipsalenums
FROM #temp1 AS a
INNER JOIN (
    SELECT vipsalenums,sure_Date
    FROM #temp_vipsale 
) AS b ON  a.date_day=b.sure_Date;");

            // #temp_nums supplies the day's item total and uses the same filters as #temp_number.
            p.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_nums') <> 0 DROP TABLE #temp_nums
SELECT a.sure_date,a.depot_id,a.d_type,SUM(b.nums) AS nums,MAX(CAST(a.back AS int)) AS zd_back,MAX(CAST(b.back AS int)) AS bf_back
INTO #temp_nums
FROM u_retail AS a (NOLOCK)
INNER JOIN u_retailsub AS b (NOLOCK) ON b.code = a.id
INNER JOIN #dpt AS dpt ON dpt.id = a.depot_id
INNER JOIN #cloth AS cloth ON cloth.clothing_id = b.clothing_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
");
            if (param.Get("filter_exc_zs").ToBool())
            {
                p.AppendLine(" and isnull(b.states,0)<>-1 ");
            }
            p.AppendLine(@"
GROUP BY a.sure_date,a.depot_id,a.d_type");
            if (param.Get("filter_exc_zd").ToBool())
            {
                p.AppendLine("DELETE #temp_nums WHERE ISNULL(d_type,0) = 7");
            }
            if (param.Get("filter_exc_bf").ToBool())
            {
                p.AppendLine("DELETE #temp_nums WHERE ISNULL(d_type,0) = 0 AND ISNULL(bf_back,0) = 1");
            }
            if (param.Get("filter_exc_hh").ToBool())
            {
                p.AppendLine("DELETE #temp_nums WHERE ISNULL(d_type,0) = 8");
                p.AppendLine("DELETE #temp_nums WHERE ISNULL(nums,0)  = 0");
            }
            // nums per day, added over all stores in scope.
            p.AppendLine(@"
--计算销售件数
UPDATE a SET a.nums = b.nums
FROM #temp1 AS a
INNER JOIN (
    SELECT CAST(a.sure_date AS DATE) AS date_day,SUM(a.nums) nums
    FROM #temp_nums AS a
    GROUP BY CAST(a.sure_date AS DATE)
) AS b ON a.date_day = b.date_day;");

            // jointrate per day. It is 0 when no orders remain after the exclusions.
            p.AppendLine(@"
--计算连带率=件数/单数
UPDATE #temp1 SET jointrate = main.jointrate
FROM (
    SELECT id,CASE WHEN ISNULL ( ordernums, 0) = 0 THEN 0 ELSE ISNULL(nums,0)*1.0/ISNULL(ordernums,-1) END jointrate 
    FROM #temp1
) main
WHERE main.id = #temp1.id;");

            // customerprice per day. It is 0 when ordernums is NULL or 0.
            p.AppendLine(@"
--客单价=总销售金额/单数
UPDATE #temp1 SET customerprice = main.customerprice 
FROM (
    SELECT id,CASE WHEN ISNULL(ordernums,0) = 0 THEN 0 ELSE ISNULL(fcalcsums,0)/ISNULL(ordernums,-1) END customerprice 
    FROM #temp1
) main
WHERE main.id = #temp1.id;");

            // unit_price per day. It is 0 when nums is NULL or 0.
            p.AppendLine(@"
--件单价=总销售金额/件数
UPDATE #temp1 SET unit_price = main.unit_price 
FROM (
    SELECT id,CASE WHEN ISNULL(nums,0) = 0 THEN 0 ELSE ISNULL(fcalcsums,0)/ISNULL(nums,-1) END unit_price 
    FROM #temp1
) main
WHERE main.id = #temp1.id;");


            // The 2-item test applies per grouped row, and the grouping still includes depot_id.
            // One item at each of two stores with the same timestamp therefore forms two
            // single-item rows, not one 2-item order.
            p.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_bignumber') <> 0 DROP TABLE #temp_bignumber
SELECT a.sure_date,a.depot_id,d_type,SUM(b.nums) AS nums,MAX(CAST(a.back AS int)) AS zd_back,MAX(CAST(b.back AS int)) AS bf_back
INTO #temp_bignumber
FROM dbo.u_retail AS a
INNER JOIN dbo.u_retailsub AS b ON a.id = b.code
INNER JOIN #dpt AS dpt ON dpt.id = a.depot_id
INNER JOIN #cloth AS cloth ON cloth.clothing_id = b.clothing_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate and @filter_enddate
");
            if (param.Get("filter_exc_zs").ToBool())
            {
                p.AppendLine(" and isnull(b.states,0)<>-1 ");
            }
            p.AppendLine(@"
GROUP BY a.sure_date,a.depot_id,d_type
HAVING SUM(b.nums) >= 2");

            if (param.Get("filter_exc_zd").ToBool())
            {
                p.AppendLine("DELETE #temp_bignumber WHERE ISNULL(d_type,0) = 7");
            }
            if (param.Get("filter_exc_bf").ToBool())
            {
                p.AppendLine("DELETE #temp_bignumber WHERE ISNULL(d_type,0) = 0 AND ISNULL(bf_back,0) = 1");
            }
            if (param.Get("filter_exc_hh").ToBool())
            {
                p.AppendLine("DELETE #temp_bignumber WHERE ISNULL(d_type,0) = 8");
                p.AppendLine("DELETE #temp_bignumber WHERE ISNULL(nums,0)  = 0");
            }

            // bigordernums per day across all stores in scope.
            p.AppendLine(@"
--计算订单数
UPDATE a SET a.bigordernums = b.bigordernums
FROM #temp1 AS a
INNER JOIN (
    SELECT CAST(a.sure_date AS DATE) AS date_day,COUNT(1) bigordernums
    FROM #temp_bignumber AS a
    GROUP BY CAST(a.sure_date AS DATE)
) AS b ON a.date_day = b.date_day;");

            // Built like #temp_bignumber, to supply the per-day bignums.
            p.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_bignums') <> 0 DROP TABLE #temp_bignums
SELECT a.sure_date,a.depot_id,a.d_type,SUM(b.nums) AS nums,MAX(CAST(a.back AS int)) AS zd_back,MAX(CAST(b.back AS int)) AS bf_back
INTO #temp_bignums
FROM u_retail AS a (NOLOCK)
INNER JOIN u_retailsub AS b (NOLOCK) ON b.code = a.id
INNER JOIN #dpt AS dpt ON dpt.id = a.depot_id
INNER JOIN #cloth AS cloth ON cloth.clothing_id = b.clothing_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
");
            if (param.Get("filter_exc_zs").ToBool())
            {
                p.AppendLine(" and isnull(b.states,0)<>-1 ");
            }
            p.AppendLine(@"
GROUP BY a.sure_date,a.depot_id,a.d_type
HAVING SUM(b.nums) >= 2");

            if (param.Get("filter_exc_zd").ToBool())
            {
                p.AppendLine("DELETE #temp_bignums WHERE ISNULL(d_type,0) = 7");
            }
            if (param.Get("filter_exc_bf").ToBool())
            {
                p.AppendLine("DELETE #temp_bignums WHERE ISNULL(d_type,0) = 0 AND ISNULL(bf_back,0) = 1");
            }
            if (param.Get("filter_exc_hh").ToBool())
            {
                p.AppendLine("DELETE #temp_bignums WHERE ISNULL(d_type,0) = 8");
                p.AppendLine("DELETE #temp_bignums WHERE ISNULL(nums,0)  = 0");
            }
            // bignums per day, counted only over multi-item rows.
            p.AppendLine(@"
--计算销售件数
UPDATE a SET a.bignums = b.bignums
FROM #temp1 AS a
INNER JOIN 
(
    SELECT CAST(a.sure_date AS DATE) AS date_day,SUM(a.nums) bignums
    FROM #temp_bignums AS a
    GROUP BY CAST(a.sure_date AS DATE)
) AS b ON a.date_day = b.date_day;");

            // bigjointrate per day. It is 0 when there are no multi-item orders.
            p.AppendLine(@"
--计算连带率=件数/单数
UPDATE a SET a.bigjointrate = b.bigjointrate
FROM #temp1 AS a
INNER JOIN (
    SELECT id,CASE WHEN ISNULL(bigordernums, 0) = 0 THEN 0 ELSE ISNULL(bignums,0)*1.0/ISNULL(bigordernums,-1) END bigjointrate 
    FROM #temp1
) AS b ON a.id = b.id;");

            // New members per creation day, with no store key. Only days seeded in #temp1 receive
            // a value.
            p.AppendLine(@"
--新开会员数
UPDATE #temp1 SET newvipnums = main.newvipnums
FROM (
    SELECT CAST(cr_date AS DATE) date_day,COUNT(1) newvipnums
    FROM vip_user a (NOLOCK)
    INNER JOIN #dpt dpt ON dpt.id = a.depot_id
    WHERE a.cr_date BETWEEN @filter_begdate and @filter_enddate
    GROUP BY cast(cr_date AS DATE)
) main
WHERE main.date_day = #temp1.date_day;");
            // Spending of members created in the period, grouped by receipt day across the stores
            // in #dpt.
            p.AppendLine(@"
--新VIP数
UPDATE a SET a.newvipprice = b.newvipprice
FROM #temp1 AS a
INNER JOIN (
     SELECT CAST(b.sure_date AS DATE) date_day,SUM(c.fcalcsums) AS newvipprice
    FROM vip_user a (NOLOCK)
	left join u_retail b on a.id=b.vipuser_id
	left join u_retailsub c on b.id=c.code
    INNER JOIN #dpt dpt ON dpt.id = b.depot_id
    INNER JOIN #cloth cloth ON cloth.clothing_id = c.clothing_id
    WHERE a.cr_date BETWEEN @filter_begdate and @filter_enddate AND b.sure > 0
AND b.sure_date BETWEEN @filter_begdate AND @filter_enddate 
");
            // The states filter refers to c, the line alias in this query.
            if (param.Get("filter_exc_zs").ToBool())
            {
                p.AppendLine(" and isnull(c.states,0)<>-1 ");
            }
            // The grouping is by receipt day only, so a new member's purchases at any store in
            // scope add to that day's row.
            p.AppendLine(@"
    GROUP BY cast(b.sure_date AS DATE)
) AS b ON a.date_day = b.date_day");

            // depot_id is not grouped here, so a member with two qualifying receipts on one day is
            // counted once even if the receipts come from different stores in scope.
            // COUNT(t1.vipuser_id) counts members, not receipts.
            p.AppendLine(@"
UPDATE a SET a.backbuy_cnt_bydate = b.backbuy_cnt_bydate
FROM #temp1 AS a
INNER JOIN (
    SELECT t1.date_day,COUNT(t1.vipuser_id) AS backbuy_cnt_bydate
    FROM (
        SELECT CAST(sure_date AS DATE) date_day,k1.vipuser_id,COUNT(1) AS cnt
        FROM dbo.u_retail AS k1 (NOLOCK)
        INNER JOIN #dpt dpt ON dpt.id = k1.depot_id
        WHERE k1.sure > 0 
        AND k1.sure_date BETWEEN @filter_begdate and @filter_enddate
        AND k1.znums > 0
        AND ISNULL(k1.vipuser_id,'')!=''
        AND EXISTS(
	        SELECT TOP 1 1 
	        FROM dbo.u_retailsub AS k2 (NOLOCK) 
	        INNER JOIN #cloth cloth ON cloth.clothing_id = k2.clothing_id
	        WHERE k1.id = k2.code
        )
        GROUP BY CAST(k1.sure_date AS DATE),k1.vipuser_id
        HAVING COUNT(1) >= 2
    ) AS t1
    GROUP BY t1.date_day
) AS b ON a.date_day = b.date_day");

            // Here repeat buyers are bucketed by day only, with no store key. The earlier-purchase
            // lookup matches on vipuser_id alone, so a purchase before the period at any store
            // qualifies a single receipt on the day.
            p.AppendLine(@"
--时间段内的回购会员
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp
SELECT CAST(k1.sure_date AS DATE) AS date_day,k1.vipuser_id,COUNT(1) AS cnt,SUM(k1.fcalcsums) AS backbuy_sums
INTO #temp
FROM dbo.u_retail AS k1 (NOLOCK)
INNER JOIN #dpt dpt ON dpt.id = k1.depot_id
WHERE k1.sure > 0 
AND k1.sure_date BETWEEN @filter_begdate and @filter_enddate
AND k1.znums > 0
AND ISNULL(k1.vipuser_id,'') != ''
AND EXISTS(
	SELECT TOP 1 1 
	FROM dbo.u_retailsub AS k2 (NOLOCK) 
	INNER JOIN #cloth cloth ON cloth.clothing_id = k2.clothing_id
	WHERE k1.id = k2.code
) 
GROUP BY CAST(k1.sure_date AS DATE),k1.vipuser_id

UPDATE a SET a.backbuy_cnt = b.backbuy_cnt,a.backbuy_sums = b.backbuy_sums
FROM #temp1 AS a
INNER JOIN (
    SELECT t1.date_day,SUM(backbuy_cnt) AS backbuy_cnt,SUM(backbuy_sums) AS backbuy_sums
    FROM (
        SELECT t1.date_day,COUNT(1) AS backbuy_cnt,SUM(t1.backbuy_sums) AS backbuy_sums
        FROM #temp AS t1
        WHERE cnt >= 2
        GROUP BY t1.date_day
	    UNION ALL 
        --时间段之前的回购会员
	    SELECT a.date_day,COUNT(1) as backbuy_cnt,SUM(a.backbuy_sums) AS backbuy_sums
	    FROM (
             SELECT t1.date_day,t1.vipuser_id,t1.backbuy_sums
             FROM #temp AS t1
             WHERE cnt = 1
	    ) AS a
	    INNER JOIN (
		    SELECT k1.vipuser_id
		    FROM dbo.u_retail AS k1 (NOLOCK)
		    WHERE k1.sure > 0 
		    AND k1.sure_date < @filter_begdate
		    AND k1.znums > 0
		    AND ISNULL(k1.vipuser_id,'') != ''
		    GROUP BY k1.vipuser_id
	    ) AS b ON a.vipuser_id = b.vipuser_id
        GROUP BY a.date_day
    ) AS t1
    GROUP BY t1.date_day
) AS b ON a.date_day = b.date_day");

            // xuhao follows date_day order. Since there is one row per day, no tie-breaker is
            // needed.
            p.AppendLine(@"
SELECT ROW_NUMBER() OVER(ORDER BY date_day) AS xuhao,* 
INTO @@temptable 
FROM #temp1");

            // No @depot_id is bound here; this method's batch does not reference it.
            p.Execute(new
            {
                filter_begdate = param.Get("filter_begdate").Value,
                filter_enddate = param.Get("filter_enddate").Value
            });

            // Returns the name of the per-day result table.
            return p.TableName;
        }

        /// <summary>
        ///  按店铺统计
        /// </summary>
        public string GetVIPSaleAnalysisByDepot(Cloud.Public.DbReport db, CloudParamEntity param)
        {
          
            // Same pipeline keyed by store only, covering the whole period.
            SqlBuilderEntity p = new SqlBuilderEntity(db);
            // As in the per-day method, member logins use AddPowerDepot2 and other logins use
            // AddPowerDepot.
            if (param.UserType == EnumUserType.VIP)
            {
                p.AddPowerDepot2(param);
            }
            else
            {
                p.AddPowerDepot(param);
            }
            // #sty has to exist before the #cloth block below.
            p.AddPowerStyle(param);
            // Here #temp1 has one row per store. It also has a vipnums column that only this
            // method fills.
            p.AppendLine(@"
IF object_id ('tempdb..#temp1') <> 0 DROP TABLE #temp1;
CREATE TABLE #temp1(
	id bigint identity(1,1) PRIMARY KEY,
	depot_id bigint, 
	depot_code varchar(200), 
	depot_name varchar(200), 
	spsums NUMERIC(18,2), 
	fcalcsums NUMERIC(18,2), 
	vipsalesums NUMERIC(18,2), 
	nonvipsalesums NUMERIC(18,2),
	vipsalerate NUMERIC(18,2), 
	ordernums int, 
    vipsalenums int,
    vipjnums int,
    vipordernums int, 
	nums int, 
	jointrate NUMERIC(18,2),      
    bigordernums int, 
    bignums int,
    bigjointrate NUMERIC(18,2), 
	customerprice NUMERIC(18,2), 
    unit_price NUMERIC(18,2), 
	newvipnums int,
    newvipprice NUMERIC(18,2), 
    vipnums int,
	backbuy_cnt_bydate int,
	backbuy_cnt int,
	backbuy_sums NUMERIC(18,2)
);

IF OBJECT_ID ('tempdb..#cloth') <> 0 DROP TABLE #cloth;
SELECT a.id AS clothing_id
INTO #cloth
FROM b_clothing AS a
INNER JOIN #sty sty on sty.id = a.style_id");
            // Seeds one row per store with confirmed sales in the period.
            p.AppendLine(@"
--写入基础数据
INSERT #temp1(depot_id,depot_code,depot_name,spsums,fcalcsums)
SELECT depot.id AS depot_id,depot.depotid AS depot_code,depot.s_name AS depot_name,SUM(b.s_price * b.nums) AS spsums,SUM(b.fcalcsums) AS fcalcsums
FROM u_retail a (NOLOCK)
INNER JOIN u_retailsub b (NOLOCK) ON b.code = a.id
INNER JOIN b_depot depot (NOLOCK) ON depot.id = a.depot_id
INNER JOIN #dpt dpt ON dpt.id = a.depot_id
INNER JOIN #cloth cloth on cloth.clothing_id = b.clothing_id
WHERE a.sure_date BETWEEN @filter_begdate and @filter_enddate AND a.sure>0
");
            if (param.Get("filter_exc_zs").ToBool())
            {
                p.AppendLine(" and isnull(b.states,0)<>-1 ");
            }
            // One row per store for the whole period. ORDER BY depot.id sets the order in which
            // identity ids are assigned.
            p.AppendLine(@"
GROUP BY depot.id,depot.depotid,depot.s_name
ORDER BY depot.id;");

            // Member sales per store over the whole period, with the same joins and filters as the
            // seed query.
            p.AppendLine(@"
--计算vip销售额
UPDATE #temp1
SET vipsalesums = main.vipsalesums
FROM (
	SELECT a.depot_id,SUM(b.fcalcsums) AS vipsalesums
	FROM u_retail AS a (NOLOCK)
	INNER JOIN u_retailsub AS b (NOLOCK) on a.id = b.code
    INNER JOIN #dpt dpt ON dpt.id = a.depot_id
    INNER JOIN #cloth cloth on cloth.clothing_id = b.clothing_id
	WHERE a.sure_date BETWEEN @filter_begdate and @filter_enddate AND a.sure > 0 AND ISNULL(a.vipuser_id,'')!=''
	");
            if (param.Get("filter_exc_zs").ToBool())
            {
                p.AppendLine(" and isnull(b.states,0)<>-1 ");
            }
            // Stores without member sales in the period keep vipsalesums NULL.
            p.AppendLine(@"
GROUP BY a.depot_id
) main
WHERE main.depot_id = #temp1.depot_id;");

            // The store's period total minus its member sales. A NULL vipsalesums counts as 0.
            p.AppendLine(@"
--计算非会员销售额
UPDATE #temp1
SET nonvipsalesums=main.nonvipsalesums
FROM (
    SELECT id,isnull(fcalcsums,0)-ISNULL(vipsalesums,0) AS nonvipsalesums
    FROM #temp1
) main
WHERE main.id=#temp1.id;");

            // The share is cast to DECIMAL(18,2) inside the query. For example, a third of the
            // total gives 0.33.
            p.AppendLine(@"
--计算vip销售占比=vip销售金额/总销售金额
UPDATE #temp1
SET vipsalerate = main.vipsalerate
FROM (
    SELECT id,CAST(CASE WHEN ISNULL(fcalcsums,0)=0 THEN 0 ELSE ISNULL(vipsalesums,0)/ISNULL(fcalcsums,-1) END AS DECIMAL(18,2)) vipsalerate
    FROM #temp1
) main
WHERE main.id = #temp1.id;");


            // The grouping still uses the full sure_date, so each distinct timestamp per store and
            // d_type counts as one order over the period.
            p.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_number') <> 0 DROP TABLE #temp_number
SELECT a.sure_date,a.depot_id,d_type,SUM(b.nums) AS nums,MAX(CAST(a.back AS int)) AS zd_back,MAX(CAST(b.back AS int)) AS bf_back
INTO #temp_number
FROM dbo.u_retail AS a
INNER JOIN dbo.u_retailsub AS b ON a.id = b.code
INNER JOIN #dpt AS dpt ON dpt.id = a.depot_id
INNER JOIN #cloth AS cloth ON cloth.clothing_id = b.clothing_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
");
            if (param.Get("filter_exc_zs").ToBool())
            {
                p.AppendLine(" and isnull(b.states,0)<>-1 ");
            }
            p.AppendLine(@"
GROUP BY a.sure_date,a.depot_id,d_type");

            // These optional exclusions decide which grouped rows count as orders for the whole
            // period.
            if (param.Get("filter_exc_zd").ToBool())
            {
                p.AppendLine("DELETE #temp_number WHERE ISNULL(d_type,0) = 7");
            }
            if (param.Get("filter_exc_bf").ToBool())
            {
                p.AppendLine("DELETE #temp_number WHERE ISNULL(d_type,0) = 0 AND ISNULL(bf_back,0) = 1");
            }
            if (param.Get("filter_exc_hh").ToBool())
            {
                p.AppendLine("DELETE #temp_number WHERE ISNULL(d_type,0) = 8");
                p.AppendLine("DELETE #temp_number WHERE ISNULL(nums,0)  = 0");
            }
            // Orders per store over the period, from the filtered grouped receipts.
            p.AppendLine(@"
--计算订单数
UPDATE a
SET a.ordernums = b.ordernums
FROM #temp1 AS a
INNER JOIN (
    SELECT depot_id,COUNT(1) ordernums
    FROM #temp_number AS a
    GROUP BY depot_id
) AS b ON a.depot_id = b.depot_id;");

            // Member-only grouped rows per store, feeding vipordernums and vipjnums.
            p.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_vipnumber') <> 0 DROP TABLE #temp_vipnumber
SELECT a.sure_date,a.depot_id,d_type,SUM(b.nums) AS nums,MAX(CAST(a.back AS int)) AS zd_back,MAX(CAST(b.back AS int)) AS bf_back
INTO #temp_vipnumber
FROM dbo.u_retail AS a
INNER JOIN dbo.u_retailsub AS b ON a.id = b.code
INNER JOIN #dpt AS dpt ON dpt.id = a.depot_id
INNER JOIN #cloth AS cloth ON cloth.clothing_id = b.clothing_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate AND ISNULL(a.vipuser_id,'')!=''
");
            if (param.Get("filter_exc_zs").ToBool())
            {
                p.AppendLine(" and isnull(b.states,0)<>-1 ");
            }
            p.AppendLine(@"
GROUP BY a.sure_date,a.depot_id,d_type");

            if (param.Get("filter_exc_zd").ToBool())
            {
                p.AppendLine("DELETE #temp_vipnumber WHERE ISNULL(d_type,0) = 7");
            }
            if (param.Get("filter_exc_bf").ToBool())
            {
                p.AppendLine("DELETE #temp_vipnumber WHERE ISNULL(d_type,0) = 0 AND ISNULL(bf_back,0) = 1");
            }
            if (param.Get("filter_exc_hh").ToBool())
            {
                p.AppendLine("DELETE #temp_vipnumber WHERE ISNULL(d_type,0) = 8");
                p.AppendLine("DELETE #temp_vipnumber WHERE ISNULL(nums,0)  = 0");
            }
            // vipordernums per store for the whole period.
            p.AppendLine(@"
--计算订单数
UPDATE a
SET a.vipordernums = b.vipordernums
FROM #temp1 AS a
INNER JOIN (
    SELECT depot_id,COUNT(1) vipordernums
    FROM #temp_vipnumber AS a
    GROUP BY depot_id
) AS b ON a.depot_id = b.depot_id;");

            // vipjnums per store, taken from the same member rows.
            p.AppendLine(@"
--计算VIP销售件数
UPDATE a SET a.vipjnums = b.vipjnums
FROM #temp1 AS a
INNER JOIN (
    SELECT depot_id,SUM(a.nums) vipjnums
    FROM #temp_vipnumber AS a
    GROUP BY depot_id
) AS b ON a.depot_id = b.depot_id;");

            // Distinct members who bought at each store during the period.
            p.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_vipsale') <> 0 DROP TABLE #temp_vipsale;
with b as(
select distinct a.depot_id,a.vipuser_id from u_retail a
WHERE a.sure_date BETWEEN  @filter_begdate AND @filter_enddate AND a.sure > 0 AND ISNULL(a.vipuser_id,'')!=''
)
select a.depot_id,(select count(*) from b where b.depot_id=a.depot_id) vipsalenums
into #temp_vipsale From u_retail a 
WHERE a.sure_date BETWEEN  @filter_begdate AND @filter_enddate AND a.sure > 0 AND ISNULL(a.vipuser_id,'')!=''
group by  a.depot_id

UPDATE a SET a.vipsalenums = b.vipsalenums
FROM #temp1 AS a
INNER JOIN (
    SELECT depot_id,vipsalenums
    FROM #temp_vipsale 
) AS b ON a.depot_id = b.depot_id;");

            // The item totals per store come from #temp_nums, which uses the same filters as
            // #temp_number.
            p.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_nums') <> 0 DROP TABLE #temp_nums
SELECT a.sure_date,a.depot_id,a.d_type,SUM(b.nums) AS nums,MAX(CAST(a.back AS int)) AS zd_back,MAX(CAST(b.back AS int)) AS bf_back
INTO #temp_nums
FROM u_retail AS a (NOLOCK)
INNER JOIN u_retailsub AS b (NOLOCK) ON b.code = a.id
INNER JOIN #dpt AS dpt ON dpt.id = a.depot_id
INNER JOIN #cloth AS cloth ON cloth.clothing_id = b.clothing_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
");
            if (param.Get("filter_exc_zs").ToBool())
            {
                p.AppendLine(" and isnull(b.states,0)<>-1 ");
            }
            p.AppendLine(@"
GROUP BY a.sure_date,a.depot_id,a.d_type");
            if (param.Get("filter_exc_zd").ToBool())
            {
                p.AppendLine("DELETE #temp_nums WHERE ISNULL(d_type,0) = 7");
            }
            if (param.Get("filter_exc_bf").ToBool())
            {
                p.AppendLine("DELETE #temp_nums WHERE ISNULL(d_type,0) = 0 AND ISNULL(bf_back,0) = 1");
            }
            if (param.Get("filter_exc_hh").ToBool())
            {
                p.AppendLine("DELETE #temp_nums WHERE ISNULL(d_type,0) = 8");
                p.AppendLine("DELETE #temp_nums WHERE ISNULL(nums,0)  = 0");
            }
            // nums per store over the period.
            p.AppendLine(@"
--计算销售件数
UPDATE a SET a.nums = b.nums
FROM #temp1 AS a
INNER JOIN (
    SELECT depot_id,SUM(a.nums) nums
    FROM #temp_nums AS a
    GROUP BY depot_id
) AS b ON a.depot_id = b.depot_id;");

            // jointrate per store. For example, 250 items over 100 orders gives 2.50.
            p.AppendLine(@"
--计算连带率=件数/单数
UPDATE #temp1 SET jointrate = main.jointrate
FROM (
    SELECT id,CASE WHEN ISNULL ( ordernums, 0) = 0 THEN 0 ELSE ISNULL(nums,0)*1.0/ISNULL(ordernums,-1) END jointrate 
    FROM #temp1
) main
WHERE main.id = #temp1.id;");

            // customerprice per store over the period. It is 0 when no orders remain.
            p.AppendLine(@"
--客单价=总销售金额/单数
UPDATE #temp1 SET customerprice = main.customerprice 
FROM (
    SELECT id,CASE WHEN ISNULL(ordernums,0) = 0 THEN 0 ELSE ISNULL(fcalcsums,0)/ISNULL(ordernums,-1) END customerprice 
    FROM #temp1
) main
WHERE main.id = #temp1.id;");

            // unit_price per store over the period. It is 0 when nums is NULL or 0.
            p.AppendLine(@"
--件单价=总销售金额/件数
UPDATE #temp1 SET unit_price = main.unit_price 
FROM (
    SELECT id,CASE WHEN ISNULL(nums,0) = 0 THEN 0 ELSE ISNULL(fcalcsums,0)/ISNULL(nums,-1) END unit_price 
    FROM #temp1
) main
WHERE main.id = #temp1.id;");


            // Multi-item grouped rows for bigordernums. HAVING SUM(b.nums) >= 2 is tested before
            // the exclusions run.
            p.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_bignumber') <> 0 DROP TABLE #temp_bignumber
SELECT a.sure_date,a.depot_id,d_type,SUM(b.nums) AS nums,MAX(CAST(a.back AS int)) AS zd_back,MAX(CAST(b.back AS int)) AS bf_back
INTO #temp_bignumber
FROM dbo.u_retail AS a
INNER JOIN dbo.u_retailsub AS b ON a.id = b.code
INNER JOIN #dpt AS dpt ON dpt.id = a.depot_id
INNER JOIN #cloth AS cloth ON cloth.clothing_id = b.clothing_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate and @filter_enddate
");
            if (param.Get("filter_exc_zs").ToBool())
            {
                p.AppendLine(" and isnull(b.states,0)<>-1 ");
            }
            p.AppendLine(@"
GROUP BY a.sure_date,a.depot_id,d_type
HAVING SUM(b.nums) >= 2");

            if (param.Get("filter_exc_zd").ToBool())
            {
                p.AppendLine("DELETE #temp_bignumber WHERE ISNULL(d_type,0) = 7");
            }
            if (param.Get("filter_exc_bf").ToBool())
            {
                p.AppendLine("DELETE #temp_bignumber WHERE ISNULL(d_type,0) = 0 AND ISNULL(bf_back,0) = 1");
            }
            if (param.Get("filter_exc_hh").ToBool())
            {
                p.AppendLine("DELETE #temp_bignumber WHERE ISNULL(d_type,0) = 8");
                p.AppendLine("DELETE #temp_bignumber WHERE ISNULL(nums,0)  = 0");
            }

            // bigordernums per store, counting the multi-item rows that remain.
            p.AppendLine(@"
--计算订单数
UPDATE a SET a.bigordernums = b.bigordernums
FROM #temp1 AS a
INNER JOIN (
    SELECT a.depot_id,COUNT(1) bigordernums
    FROM #temp_bignumber AS a
    GROUP BY a.depot_id
) AS b ON a.depot_id = b.depot_id;");

            // Built like #temp_bignumber, to supply bignums per store.
            p.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_bignums') <> 0 DROP TABLE #temp_bignums
SELECT a.sure_date,a.depot_id,a.d_type,SUM(b.nums) AS nums,MAX(CAST(a.back AS int)) AS zd_back,MAX(CAST(b.back AS int)) AS bf_back
INTO #temp_bignums
FROM u_retail AS a (NOLOCK)
INNER JOIN u_retailsub AS b (NOLOCK) ON b.code = a.id
INNER JOIN #dpt AS dpt ON dpt.id = a.depot_id
INNER JOIN #cloth AS cloth ON cloth.clothing_id = b.clothing_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
");
            if (param.Get("filter_exc_zs").ToBool())
            {
                p.AppendLine(" and isnull(b.states,0)<>-1 ");
            }
            p.AppendLine(@"
GROUP BY a.sure_date,a.depot_id,a.d_type
HAVING SUM(b.nums) >= 2");

            if (param.Get("filter_exc_zd").ToBool())
            {
                p.AppendLine("DELETE #temp_bignums WHERE ISNULL(d_type,0) = 7");
            }
            if (param.Get("filter_exc_bf").ToBool())
            {
                p.AppendLine("DELETE #temp_bignums WHERE ISNULL(d_type,0) = 0 AND ISNULL(bf_back,0) = 1");
            }
            if (param.Get("filter_exc_hh").ToBool())
            {
                p.AppendLine("DELETE #temp_bignums WHERE ISNULL(d_type,0) = 8");
                p.AppendLine("DELETE #temp_bignums WHERE ISNULL(nums,0)  = 0");
            }

            // bignums per store, counted only over multi-item rows.
            p.AppendLine(@"
--计算销售件数
UPDATE a SET a.bignums = b.bignums
FROM #temp1 AS a
INNER JOIN 
(
    SELECT a.depot_id,SUM(a.nums) bignums
    FROM #temp_bignums AS a
    GROUP BY a.depot_id
) AS b ON a.depot_id = b.depot_id;");

            // bigjointrate per store. It is 0 when bigordernums is NULL or 0.
            p.AppendLine(@"
--计算连带率=件数/单数
UPDATE a SET a.bigjointrate = b.bigjointrate
FROM #temp1 AS a
INNER JOIN (
    SELECT id,CASE WHEN ISNULL(bigordernums, 0) = 0 THEN 0 ELSE ISNULL(bignums,0)*1.0/ISNULL(bigordernums,-1) END bigjointrate 
    FROM #temp1
) AS b ON a.id = b.id;");

            // New members created in the period, grouped by vip_user.depot_id. They fill only
            // stores seeded above.
            p.AppendLine(@"
--新开会员数
UPDATE #temp1 SET newvipnums = main.newvipnums
FROM (
    SELECT depot_id,COUNT(1) newvipnums
    FROM vip_user a (NOLOCK)
    WHERE a.cr_date BETWEEN @filter_begdate and @filter_enddate
    GROUP BY depot_id
) main
WHERE main.depot_id = #temp1.depot_id;");
            // Period spending of members created in the period, grouped by the member's store.
            p.AppendLine(@"
--新开VIP消费金额
UPDATE #temp1 SET newvipprice = main.newvipprice
FROM (
    SELECT a.depot_id,SUM(c.fcalcsums) AS newvipprice
    FROM vip_user a (NOLOCK)
	left join u_retail b on a.id=b.vipuser_id
	left join u_retailsub c on b.id=c.code
    INNER JOIN #dpt dpt ON dpt.id = b.depot_id
    INNER JOIN #cloth cloth ON cloth.clothing_id = c.clothing_id
    WHERE a.cr_date BETWEEN @filter_begdate and @filter_enddate AND b.sure > 0
AND b.sure_date BETWEEN @filter_begdate AND @filter_enddate 
");
            // The states filter refers to c, the line alias in this query.
            if (param.Get("filter_exc_zs").ToBool())
            {
                p.AppendLine(" and isnull(c.states,0)<>-1 ");
            }
            // The grouping is by a.depot_id, the store on the vip_user record. A member's purchase
            // at another store in scope therefore adds to the member's own store row.
            p.AppendLine(@"GROUP BY a.depot_id
) main
WHERE main.depot_id = #temp1.depot_id;");

            // vipnums counts every member record per store, without a date filter, so it is a
            // running total rather than a period figure.
            p.AppendLine(@"
--总VIP数量
UPDATE #temp1 SET vipnums = main.vipnums
FROM (
    SELECT depot_id,COUNT(1) vipnums
    FROM vip_user a (NOLOCK)
    GROUP BY depot_id
) main
WHERE main.depot_id = #temp1.depot_id;");

            // A member is counted here only with two or more qualifying receipts at the store
            // within the period. Earlier purchases play no part.
            p.AppendLine(@"
UPDATE a SET a.backbuy_cnt_bydate = b.backbuy_cnt_bydate
FROM #temp1 AS a
INNER JOIN (
    SELECT t1.depot_id,COUNT(t1.vipuser_id) AS backbuy_cnt_bydate
    FROM (
        SELECT k1.depot_id,k1.vipuser_id,COUNT(1) AS cnt
        FROM dbo.u_retail AS k1 (NOLOCK)
        INNER JOIN #dpt dpt ON dpt.id = k1.depot_id
        WHERE k1.sure > 0 
        AND k1.sure_date BETWEEN @filter_begdate and @filter_enddate
        AND k1.znums > 0
        AND ISNULL(k1.vipuser_id,'')!=''
        AND EXISTS(
	        SELECT TOP 1 1 
	        FROM dbo.u_retailsub AS k2 (NOLOCK) 
	        INNER JOIN #cloth cloth ON cloth.clothing_id = k2.clothing_id
	        WHERE k1.id = k2.code
        )
        GROUP BY k1.depot_id,k1.vipuser_id
        HAVING COUNT(1) >= 2
    ) AS t1
    GROUP BY t1.depot_id
) AS b ON a.depot_id = b.depot_id");


            // Repeat buyers are bucketed per store over the whole period. cnt is the member's
            // receipt count at that store. A member with one receipt still counts when a confirmed
            // receipt with znums > 0 exists at the same store before @filter_begdate.
            p.AppendLine(@"
--时间段内的回购会员
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp
SELECT k1.depot_id,k1.vipuser_id,COUNT(1) AS cnt,SUM(k1.fcalcsums) AS backbuy_sums
INTO #temp
FROM dbo.u_retail AS k1 (NOLOCK)
INNER JOIN #dpt dpt ON dpt.id = k1.depot_id
WHERE k1.sure > 0 
AND k1.sure_date BETWEEN @filter_begdate and @filter_enddate
AND k1.znums > 0
AND ISNULL(k1.vipuser_id,'') != ''
AND EXISTS(
	SELECT TOP 1 1 
	FROM dbo.u_retailsub AS k2 (NOLOCK) 
	INNER JOIN #cloth cloth ON cloth.clothing_id = k2.clothing_id
	WHERE k1.id = k2.code
) 
GROUP BY k1.depot_id,k1.vipuser_id

UPDATE a SET a.backbuy_cnt = b.backbuy_cnt,a.backbuy_sums = b.backbuy_sums
FROM #temp1 AS a
INNER JOIN (
    SELECT t1.depot_id,SUM(backbuy_cnt) AS backbuy_cnt,SUM(backbuy_sums) AS backbuy_sums
    FROM (
        SELECT t1.depot_id,COUNT(1) AS backbuy_cnt,SUM(t1.backbuy_sums) AS backbuy_sums
        FROM #temp AS t1
        WHERE cnt >= 2
        GROUP BY t1.depot_id
	    UNION ALL 
        --时间段之前的回购会员
	    SELECT a.depot_id,COUNT(1) as backbuy_cnt,SUM(a.backbuy_sums) AS backbuy_sums
	    FROM (
             SELECT t1.depot_id,t1.vipuser_id,t1.backbuy_sums
             FROM #temp AS t1
             WHERE cnt = 1
	    ) AS a
	    INNER JOIN (
		    SELECT k1.depot_id,k1.vipuser_id
		    FROM dbo.u_retail AS k1 (NOLOCK)
		    WHERE k1.sure > 0 
		    AND k1.sure_date < @filter_begdate
		    AND k1.znums > 0
		    AND ISNULL(k1.vipuser_id,'') != ''
		    GROUP BY k1.depot_id,k1.vipuser_id
	    ) AS b ON a.depot_id= b.depot_id AND a.vipuser_id = b.vipuser_id
        GROUP BY a.depot_id
    ) AS t1
    GROUP BY t1.depot_id
) AS b ON a.depot_id = b.depot_id");

            // Row number ordered by store code.
            p.AppendLine(@"
SELECT ROW_NUMBER() OVER(ORDER BY depot_code) AS xuhao,* 
INTO @@temptable 
FROM #temp1");

            // Only the two dates are bound. The SQL text this method appends itself refers only to
            // @filter_begdate and @filter_enddate.
            p.Execute(new
            {
                filter_begdate = param.Get("filter_begdate").Value,
                filter_enddate = param.Get("filter_enddate").Value
            });

            // Returns the name of the per-store result table.
            return p.TableName;
        }

    }
}
