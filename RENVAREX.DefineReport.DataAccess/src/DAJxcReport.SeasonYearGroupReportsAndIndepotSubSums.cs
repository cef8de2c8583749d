/*
 * Builds stock-movement and inbound-receipt reports by assembling T-SQL in a SqlBuilderEntity,
 * running it, and returning the builder's table name; the final SELECT of each method writes INTO
 * @@temptable. The three summary reports share one pipeline. The builder's depot and style power
 * calls come first, and the SQL then filters every source through #dpt and #sty. It sums opening
 * stock before the start date into #qc_kc_data and sums in-period movements by formtype into
 * #temptable. It then MERGEs opening and in-transit figures onto those rows, numbers them and adds
 * closing stock. The three receipt queries list formtype 1 lines with bill, supplier, style,
 * colour and size details, filtered by depot, merchant or style.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// 商品报表数据访问层
    /// </summary>
    public partial class DAJxcReport
    {
        /// <summary>
        /// 取季节汇总表数据方法
        /// </summary>
        /// <returns></returns>
        public string getDdepotSeasonReport(DbReport db, CloudParamEntity p)
        {
            // Each statement appended below reads a temp table made by an earlier one, so the
            // appends must stay in this order.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // The branch only chooses which builder call limits depots; the SQL that follows
            // filters on #dpt the same way for both kinds of user.
            if (p.UserType == EnumUserType.DepotLogin)                  //登录帐套是当前登录用户只能查看自己店铺
            {
                s.AddDptUserDepot(p);
            }
            else                                      //否则管理员查看所有店铺
            {
                s.AddPowerDepot(p);
            }
            // Style limiting is added before any SQL text, since every source query below also
            // filters on #sty.
            s.AddPowerStyle(p);

            // Opening stock per depot and st_month is the signed sum io_type*nums of all stock
            // rows dated before the start date; for example, rows of +1×5 and −1×2 give 3.
            s.AppendLine(@"
--计算期初
select a.depot_id,c.st_month,sum(a.io_type*a.nums) as nums 
into #qc_kc_data
from b_stock_total a(nolock) 
LEFT JOIN b_clothing b ON a.clothing_id=b.id
LEFT JOIN b_style c on b.style_id=c.id
where a.sure_date < @filter_js_begdate
and exists(SELECT 1 FROM #dpt aa where aa.id=a.depot_id)
and exists(SELECT 1 FROM #sty aa where aa.id=b.style_id)
group by a.depot_id,c.st_month;");
            

            // Each formtype bucket sums nums only for its codes, so a depot-month with no rows of
            // a code gets NULL there, not 0; qm_kc2 is the signed net of all period rows. The
            // leading DROP lets SELECT INTO succeed when #temptable already exists in the session;
            // object_id returns NULL when it doesn't, so the test is then false. The MERGE writes
            // opening stock onto matching depot-month rows and inserts depot-months that have
            // opening stock but no period movement, leaving their movement columns NULL.
            s.AppendLine(@"
--准备本期数据

if object_id('tempdb.dbo.#temptable')<>0 drop table #temptable;
WITH sub AS
(
	SELECT c.id depot_id,c.depotid,c.s_name depot_name,c.helpid,d.st_month,
		cast(null as int) AS qc_kc,
		SUM(CASE WHEN a.formtype=1 AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS rk_nums,
		SUM(CASE WHEN a.formtype IN(7,9) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS move_sh_nums,
		SUM(CASE WHEN a.formtype IN(5) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS sell_sh_nums,
		SUM(CASE WHEN a.formtype IN(11) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS outindent_sh_nums,
		SUM(CASE WHEN a.formtype IN(6,8) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS move_fh_nums,
		SUM(CASE WHEN a.formtype IN(4) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS sell_fh_nums,
		SUM(CASE WHEN a.formtype IN(10) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS outindent_fh_nums,
		SUM(CASE WHEN a.formtype IN(12) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS retail_nums,
		SUM(CASE WHEN a.formtype IN(2) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS outdepot_nums,
		SUM(CASE WHEN a.formtype IN(13) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS inventory_nums,
		CAST(NULL as int) AS zt_nums,
		SUM(a.io_type*a.nums) AS qm_kc2 
	FROM dbo.view_stock_records a left join dbo.b_clothing b (NOLOCK) on a.clothing_id=b.id
    left join dbo.b_depot c (NOLOCK) on a.depot_id=c.id left join b_style d on b.style_id=d.id
	WHERE a.byjxc=1
		AND a.sure_date between @filter_js_begdate and @filter_enddate
		AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
		AND EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id=t2.id)
	GROUP BY  c.id,c.depotid,c.s_name,c.helpid,d.st_month
	)			
SELECT a.*	
INTO #temptable
FROM  sub a;

--期初按店汇总
merge into #temptable as aa
using
(
	select a.depot_id,b.depotid,b.s_name as depot_name,b.helpid,a.st_month, sum(nums) as nums 
	from  #qc_kc_data a,b_depot b
	where a.depot_id = b.id
	group by a.depot_id,b.depotid,b.s_name,b.helpid,a.st_month
	) as bb on aa.depot_id = bb.depot_id and aa.st_month=bb.st_month
when matched then
    update set aa.qc_kc = bb.nums	
when not matched then  
    insert (depot_id,depotid,depot_name,st_month,helpid,qc_kc)
    values(bb.depot_id,bb.depotid,bb.depot_name,bb.st_month,bb.helpid,bb.nums); 
");
            


            // In-transit quantity counts transport rows confirmed by the end date but not received
            // by it: get_sure is 0 or getsure_date is after the end, so goods sent on the end date
            // and received a day later count. Unmatched depot-months are inserted with only
            // zt_nums. The final SELECT numbers rows by depotid and sets qm_kc =
            // isnull(qc_kc,0)+isnull(qm_kc2,0): opening 10 and net −3 give 7, and an
            // in-transit-only row gives 0.
            s.AppendLine(@"MERGE INTO #temptable AS aa
USING
(
	select a.depot_id,c.depotid,c.s_name as depot_name,c.helpid,d.st_month,sum(a.nums) as zt_nums
	from dbo.view_stock_transport a 
	LEFT JOIN dbo.b_clothing b (nolock) ON a.clothing_id= b.id
	left join dbo.b_depot c (nolock) on a.depot_id=c.id 
    left join dbo.b_style d on b.style_id=d.id
	where 
		exists(select 1 from #dpt t1 where a.depot_id=t1.id)
		and exists(select 1 from #sty t2 where b.style_id=t2.id)
		and a.sure_date <=@filter_enddate
		and (a.get_sure=0 or a.getsure_date >@filter_enddate)
	group by a.depot_id,c.depotid,c.s_name,c.helpid,d.st_month
) bb ON aa.depot_id=bb.depot_id and  aa.st_month=bb.st_month
WHEN MATCHED THEN
    UPDATE SET aa.zt_nums = bb.zt_nums	
WHEN NOT MATCHED THEN  
    INSERT (depot_id,depotid,depot_name,helpid,zt_nums,st_month)
    VALUES(bb.depot_id,bb.depotid,bb.depot_name,bb.helpid,bb.zt_nums,bb.st_month);       
SELECT row_number()over(order by a.depotid) as xuhao,*,isnull(qc_kc,0)+isnull(qm_kc2,0) as qm_kc
INTO @@temptable
FROM #temptable a");

            // Depot_Id, filter_enddate and, as @filter_js_begdate, filter_begdate are passed in.
            s.Execute(new { p.Depot_Id, filter_enddate = p.Get("filter_enddate").Value, filter_js_begdate = p.Get("filter_begdate").Value });
            // Only the table name is returned; the numbered rows stay in that table for the caller
            // to read.
            return s.TableName;
        }
        
        
        /// <summary>
        /// 取年款大类汇总表数据方法
        /// </summary>
        /// <returns></returns>
        public string getYearStyleDLReport(DbReport db, CloudParamEntity p)
        {
	  // Same pipeline as the season report, but keyed by the style's st_year and st_dl and the
	  // depot's helpid, so rows from different depots sharing a helpid fall into one row.
	  SqlBuilderEntity s = new SqlBuilderEntity(db);
            if (p.UserType == EnumUserType.DepotLogin)                  //登录帐套是当前登录用户只能查看自己店铺
            {
                s.AddDptUserDepot(p);
            }
            else                                      //否则管理员查看所有店铺
            {
                s.AddPowerDepot(p);
            }
            s.AddPowerStyle(p);

            // b_depot is joined here only to supply helpid as a grouping key; depot filtering
            // still goes through #dpt on depot_id.
            s.AppendLine(@"
--计算期初
select c.st_year,c.st_dl,d.helpid,sum(a.io_type*a.nums) as nums 
into #qc_kc_data
from b_stock_total a(nolock) 
LEFT JOIN b_clothing b ON a.clothing_id=b.id
LEFT JOIN b_style c on b.style_id=c.id
LEFT JOIN b_depot d on a.depot_id=d.id
where a.sure_date < @filter_js_begdate
and exists(SELECT 1 FROM #dpt aa where aa.id=a.depot_id)
and exists(SELECT 1 FROM #sty aa where aa.id=b.style_id)
group by  c.st_year,c.st_dl,d.helpid;");
            

            // The MERGE matches on st_year, st_dl and helpid with plain equality, so an
            // opening-stock key with NULL in any of them never matches and is inserted as a
            // separate row carrying only qc_kc.
            s.AppendLine(@"
--准备本期数据

if object_id('tempdb.dbo.#temptable')<>0 drop table #temptable;
WITH sub AS
(
	SELECT d.st_year,d.st_dl,c.helpid,
		cast(null as int) AS qc_kc,
		SUM(CASE WHEN a.formtype=1 AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS rk_nums,
		SUM(CASE WHEN a.formtype IN(7,9) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS move_sh_nums,
		SUM(CASE WHEN a.formtype IN(5) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS sell_sh_nums,
		SUM(CASE WHEN a.formtype IN(11) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS outindent_sh_nums,
		SUM(CASE WHEN a.formtype IN(6,8) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS move_fh_nums,
		SUM(CASE WHEN a.formtype IN(4) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS sell_fh_nums,
		SUM(CASE WHEN a.formtype IN(10) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS outindent_fh_nums,
		SUM(CASE WHEN a.formtype IN(12) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS retail_nums,
		SUM(CASE WHEN a.formtype IN(2) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS outdepot_nums,
		SUM(CASE WHEN a.formtype IN(13) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS inventory_nums,
		CAST(NULL as int) AS zt_nums,
		SUM(a.io_type*a.nums) AS qm_kc2 
	FROM dbo.view_stock_records a left join dbo.b_clothing b (NOLOCK) on a.clothing_id=b.id
    left join dbo.b_depot c (NOLOCK) on a.depot_id=c.id left join b_style d on b.style_id=d.id
	WHERE a.byjxc=1
		AND a.sure_date between @filter_js_begdate and @filter_enddate
		AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
		AND EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id=t2.id)
	GROUP BY d.st_year,d.st_dl,c.helpid
	)			
SELECT a.*	
INTO #temptable
FROM  sub a;

--期初按店汇总
merge into #temptable as aa
using
(
	select a.st_year,a.st_dl,a.helpid, sum(nums) as nums 
	from  #qc_kc_data a
	group by a.st_year,a.st_dl,a.helpid
	) as bb on aa.st_year = bb.st_year and aa.st_dl=bb.st_dl and aa.helpid=bb.helpid
when matched then
    update set aa.qc_kc = bb.nums	
when not matched then  
    insert (st_year,st_dl,helpid,qc_kc)
    values(bb.st_year,bb.st_dl,bb.helpid,bb.nums); 
");
            


            // In-transit totals use the same end-date rule as the season report and the same three
            // keys; rows are numbered by st_year then st_dl, and qm_kc again counts a missing
            // opening or period figure as 0.
            s.AppendLine(@"MERGE INTO #temptable AS aa
USING
(
	select d.st_year,d.st_dl,c.helpid,sum(a.nums) as zt_nums
	from dbo.view_stock_transport a 
	LEFT JOIN dbo.b_clothing b (nolock) ON a.clothing_id= b.id
	left join dbo.b_depot c (nolock) on a.depot_id=c.id 
    left join dbo.b_style d on b.style_id=d.id
	where 
		exists(select 1 from #dpt t1 where a.depot_id=t1.id)
		and exists(select 1 from #sty t2 where b.style_id=t2.id)
		and a.sure_date <=@filter_enddate
		and (a.get_sure=0 or a.getsure_date >@filter_enddate)
	group by d.st_year,d.st_dl,c.helpid
) bb ON aa.st_year=bb.st_year and  aa.st_dl=bb.st_dl and aa.helpid=bb.helpid
WHEN MATCHED THEN
    UPDATE SET aa.zt_nums = bb.zt_nums	
WHEN NOT MATCHED THEN  
    INSERT (st_year,st_dl,helpid,zt_nums)
    VALUES(bb.st_year,bb.st_dl,bb.helpid,bb.zt_nums);       
SELECT row_number()over(order by a.st_year,a.st_dl) as xuhao,*,isnull(qc_kc,0)+isnull(qm_kc2,0) as qm_kc
INTO @@temptable
FROM #temptable a");

            // This passes the same parameters as the season report.
            s.Execute(new { p.Depot_Id, filter_enddate = p.Get("filter_enddate").Value, filter_js_begdate = p.Get("filter_begdate").Value });
            // The call passes the same three values as the season report, so the SQL sees the same
            // start and end dates.
            return s.TableName;
        }
        
        
        
        /// <summary>
        /// 按店统计报表[进销存按" 款式,月份,店铺"]
        /// </summary>
        public string GetGroup1Report(DbReport db, CloudParamEntity p)
        {
            // Works in two stages: first sums per depot and style, then rolls those sums up per
            // depotid, brand, st_year and st_month.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            if (p.UserType == EnumUserType.DepotLogin)                  //登录帐套是当前登录用户只能查看自己店铺
            {
                s.AddDptUserDepot(p);
            }
            else                                      //否则管理员查看所有店铺
            {
                s.AddPowerDepot(p);
            }
            s.AddPowerStyle(p);

            // Opening stock is kept here per depot and clothing item; it is mapped to its style
            // later in the merge, through b_clothing.
            s.AppendLine(@"
--计算期初
SELECT a.depot_id,a.clothing_id,SUM(a.io_type * a.nums) AS nums
INTO #qc_kc_data
FROM dbo.b_stock_total AS a (NOLOCK)
LEFT JOIN dbo.b_clothing AS b (NOLOCK) ON a.clothing_id= b.id
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #sty AS t2 ON b.style_id = t2.id
WHERE a.sure_date < @filter_js_begdate
AND EXISTS(SELECT 1 FROM #dpt AS t1 WHERE t1.id = a.depot_id)
AND EXISTS(SELECT 1 FROM #sty AS t2 WHERE t2.id = b.style_id)
GROUP BY a.depot_id, a.clothing_id;");

// Period movements go straight into #temptable keyed by depot_id and style_id, with the same
// formtype buckets and signed qm_kc2 as the other summaries.
s.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#temptable') <> 0 DROP TABLE #temptable;
--计算进销存数据
SELECT a.depot_id,b.style_id,CAST(NULL AS INT) AS qc_kc,
		SUM(CASE WHEN a.formtype=1 AND a.sure_date >= @filter_js_begdate THEN a.nums END) AS rk_nums,
		SUM(CASE WHEN a.formtype IN(7,9) AND a.sure_date >= @filter_js_begdate THEN a.nums END) AS move_sh_nums,
		SUM(CASE WHEN a.formtype IN(5) AND a.sure_date >= @filter_js_begdate THEN a.nums END) AS sell_sh_nums,
		SUM(CASE WHEN a.formtype IN(11) AND a.sure_date >= @filter_js_begdate THEN a.nums END) AS outindent_sh_nums,
		SUM(CASE WHEN a.formtype IN(6,8) AND a.sure_date >= @filter_js_begdate THEN a.nums END) AS move_fh_nums,
		SUM(CASE WHEN a.formtype IN(4) AND a.sure_date >= @filter_js_begdate THEN a.nums END) AS sell_fh_nums,
		SUM(CASE WHEN a.formtype IN(10) AND a.sure_date >= @filter_js_begdate THEN a.nums END) AS outindent_fh_nums,
		SUM(CASE WHEN a.formtype IN(12) AND a.sure_date >= @filter_js_begdate THEN a.nums END) AS retail_nums,
		SUM(CASE WHEN a.formtype IN(2) AND a.sure_date >= @filter_js_begdate THEN a.nums END) AS outdepot_nums,
		SUM(CASE WHEN a.formtype IN(13) AND a.sure_date >= @filter_js_begdate THEN a.nums END) AS inventory_nums,
		CAST(NULL AS INT) AS zt_nums,SUM(a.io_type * a.nums) AS qm_kc2
INTO #temptable
FROM view_stock_records AS a 
LEFT JOIN dbo.b_clothing AS b (NOLOCK) ON a.clothing_id = b.id
WHERE a.byjxc = 1
AND a.sure_date BETWEEN @filter_js_begdate and @filter_enddate
AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
AND EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id=t2.id)
GROUP BY b.style_id,a.depot_id");
        
            // Clothing items are mapped to their style and summed per depot and style. The HAVING
            // drops pairs whose opening stock nets to 0, such as +4 and −4, so they add no row.
            // Unmatched pairs are inserted with only qc_kc set.
            s.AppendLine(@"
--期初按店铺+款式汇总
MERGE INTO #temptable AS aa USING
( 
    SELECT a.depot_id,b.style_id,SUM(nums) AS nums
    FROM #qc_kc_data AS a
    INNER JOIN b_clothing AS b (NOLOCK) ON a.clothing_id = b.id
    GROUP BY a.depot_id,b.style_id
    HAVING ISNULL(SUM(nums), 0) != 0 
) AS bb ON aa.depot_id = bb.depot_id AND aa.style_id = bb.style_id
WHEN MATCHED THEN UPDATE SET aa.qc_kc = bb.nums
WHEN NOT MATCHED THEN INSERT(style_id,qc_kc,depot_id)
VALUES (bb.style_id, bb.nums, bb.depot_id);");
            
            
            // In-transit quantities are summed per depot and style, and zero totals are dropped by
            // the HAVING; here the inner joins to #dpt and #sty do the depot and style filtering.
            s.AppendLine(@"
MERGE INTO #temptable AS aa
USING
(
	SELECT a.depot_id,b.style_id,SUM(a.nums) AS zt_nums
	FROM dbo.view_stock_transport AS a 
	LEFT JOIN dbo.b_clothing AS b (NOLOCK) ON a.clothing_id = b.id
    INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
    INNER JOIN #sty AS t2 ON b.style_id = t2.id
	WHERE a.sure_date <= @filter_enddate
	AND (a.get_sure = 0 OR a.getsure_date > @filter_enddate)
	GROUP BY b.style_id,a.depot_id
	HAVING ISNULL(SUM(nums), 0) != 0
) AS bb ON aa.depot_id = bb.depot_id AND aa.style_id = bb.style_id
WHEN MATCHED THEN UPDATE SET aa.zt_nums = bb.zt_nums	
WHEN NOT MATCHED THEN INSERT (depot_id,style_id,zt_nums)
VALUES(bb.depot_id,bb.style_id,bb.zt_nums);");
            
            // ISNULL turns a missing brand, year or month into '', so such rows share one group,
            // and MAX picks a single depot and brand name per group. SUM skips NULLs, so a group
            // whose rows all lack a figure shows NULL for it. qm_kc, by contrast, adds opening and
            // net per row with missing values counted as 0 before summing.
            s.AppendLine(@"
--生成字段列表插入到临时表 
SELECT ROW_NUMBER() OVER(ORDER BY c.depotid,ISNULL(b.brand_id,''),ISNULL(b.st_year,''),ISNULL(b.st_month,'')) AS xuhao, 
       c.depotid,
       MAX(c.s_name) AS depot_name,
       ISNULL(b.brand_id,'') AS brand_id,
       MAX(d.name) AS brand_name,
	   ISNULL(b.st_year,'') AS st_year,
       ISNULL(b.st_month,'') AS st_month,
       SUM(a.qc_kc) AS qc_kc,
       SUM(a.rk_nums) AS rk_nums,
       SUM(a.move_sh_nums) AS move_sh_nums,
       SUM(a.sell_sh_nums) AS sell_sh_nums,
       SUM(a.outindent_sh_nums) AS outindent_sh_nums,
       SUM(a.move_fh_nums) AS move_fh_nums,
       SUM(a.sell_fh_nums) AS sell_fh_nums,
       SUM(a.outindent_fh_nums) AS outindent_fh_nums,
       SUM(a.retail_nums) AS retail_nums,
       SUM(a.outdepot_nums) AS outdepot_nums,
       SUM(a.inventory_nums) AS inventory_nums,
       SUM(a.zt_nums) AS zt_nums,
       SUM(ISNULL(a.qc_kc, 0) + ISNULL(a.qm_kc2, 0)) AS qm_kc
INTO @@temptable
FROM #temptable a
LEFT JOIN dbo.b_style AS b (NOLOCK) ON b.id = a.style_id
LEFT JOIN dbo.b_depot AS c (NOLOCK) ON c.id = a.depot_id
LEFT JOIN dbo.b_looksub AS d (NOLOCK) ON d.id = b.brand_id
GROUP BY c.depotid,ISNULL(b.brand_id,''),ISNULL(b.st_year,''),ISNULL(b.st_month,'')
ORDER BY c.depotid,ISNULL(b.brand_id,''),ISNULL(b.st_year,''),ISNULL(b.st_month,'')");
            // Unlike the other two summaries, no Depot_Id is passed; only the two dates are sent.
            s.Execute(new { filter_enddate = p.Get("filter_enddate").Value, filter_js_begdate = p.Get("filter_begdate").Value });
            return s.TableName;
        }
        
        
        

        /// <summary>
        /// 店铺入库统计
        /// </summary>
        /// <returns></returns>
        public string queryIndepotSubDepotSum(DbReport db, object where, CloudParamEntity p)
        {
            // Only style limiting is added, because the depot comes from @filter_depot rather than
            // from #dpt.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerStyle(p);
            // The CTE keeps formtype 1 lines of the chosen depot whose dates fall within both
            // bounds inclusive, and prices each line as nums times each price. The outer inner
            // joins drop any line missing its bill, style, depot, supplier, size, colour or brand
            // row. The left join keeps lines without a formname, and lines whose nums is NULL or 0
            // are removed.
            s.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 1 AND a.clothing_id=b.id
    AND exists(SELECT 1 FROM #sty t1 where b.style_id=t1.id)
    AND a.depot_id=@filter_depot
    AND a.sure_date between @filter_begdate AND @filter_enddate
) 
SELECT e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    t1.supplierid,--供应商编号
    t1.s_name as supplier_name,--供应商名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
    g.colorid , --颜色编号
    f.sizeid,--款式尺码
    a.nums,--数量
    a.j_price,--原价
    a.nums*a.j_price as jpsums,--原价金额
    a.x_price,--现价
    a.nums*a.x_price as xpsums,--现价金额
    a.discount,--折扣
    a.s_price,--结算价
    a.nums*a.s_price as spsums,--结算金额
    b.sure_name,--登帐人
    b.sure_date,--登帐日期
    b.comment,--单据备注
    f.showorder as size_order
INTO @@temptable
FROM sub a
inner join u_indepot b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // The where object is the parameter source, so it has to carry filter_depot,
            // filter_begdate and filter_enddate for the SQL above.
            s.Execute(where);
            // Returns a FROM clause that aliases the result table as tb, so the caller can put its
            // own SELECT list in front.
            return "FROM " + s.TableName + " as tb";
        }

        /// <summary>
        /// 商户入库统计
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string queryIndepotSubMerchantSum(DbReport db, object where, CloudParamEntity p)
        {
            // Produces the same columns as the depot receipts, but chooses lines by the depot's
            // merchant_id and also limits them to #dpt.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerStyle(p);
            // Depot limiting is needed here because the CTE filters on #dpt as well as on the
            // merchant.
            s.AddPowerDepot(p);//根据登录用户调整权限
            // The join to b_depot inside the CTE serves only to test c.merchant_id against
            // @filter_merchant.
            s.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK),dbo.b_depot c (nolock)
    where a.formtype = 1 AND a.clothing_id=b.id and a.depot_id=c.id
    AND exists(SELECT 1 FROM #sty t1 where b.style_id=t1.id)
    and exists(SELECT 1 FROM #dpt t2 where a.depot_id=t2.id)
    and c.merchant_id=@filter_merchant
    AND a.sure_date between @filter_begdate AND @filter_enddate
) 
SELECT e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    t1.supplierid,--供应商编号
    t1.s_name as supplier_name,--供应商名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
    g.colorid , --颜色编号
    f.sizeid,--款式尺码
    a.nums,--数量
    a.j_price,--原价
    a.nums*a.j_price as jpsums,--原价金额
    a.x_price,--现价
    a.nums*a.x_price as xpsums,--现价金额
    a.discount,--折扣
    a.s_price,--结算价
    a.nums*a.s_price as spsums,--结算金额
    b.sure_name,--登帐人
    b.sure_date,--登帐日期
    b.comment,--单据备注
    f.showorder as size_order
INTO @@temptable
FROM sub a
inner join u_indepot b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // The where object supplies filter_merchant and the two date bounds.
            s.Execute(where);
            return "FROM " + s.TableName + " as tb";
        }

        /// <summary>
        /// 款式入库统计
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string queryIndepotSubStyleSum(DbReport db, object where, CloudParamEntity p)
        {
            // Style receipts select one style through @filter_style and add that style's attribute
            // columns and brand name to the output.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);//根据登录用户调整权限
            s.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 1 AND a.clothing_id=b.id"
            );
            // The CTE's WHERE clause is built across three appends: the fixed start, one depot
            // condition from this branch, then the style and date conditions, so they must stay in
            // this order.
            if (p.UserType == EnumUserType.DepotLogin)//店铺登录控制
            {
                // A depot login gets its own depot written as a literal: a null Depot_Id becomes
                // an empty string, and each single quote is doubled, so A'B is written as 'A''B'.
                s.AppendLine(string.Format("and a.depot_id='{0}'", (p.Depot_Id ?? string.Empty).Replace("'", "''")));
            }
            else //管理员
            {
                // Any other user is limited to the depots listed in #dpt.
                s.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            }
              // The leading AND continues whichever depot condition was appended; BETWEEN includes
              // both dates.
              s.AppendLine(@"AND b.style_id=@filter_style
    AND a.sure_date between @filter_begdate AND @filter_enddate
) 
SELECT e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    t1.supplierid,--供应商编号
    t1.s_name as supplier_name,--供应商名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
    g.colorid , --颜色编号
    f.sizeid,--款式尺码
    a.nums,--数量
    a.j_price,--原价
    a.nums*a.j_price as jpsums,--原价金额
    a.x_price,--现价
    a.nums*a.x_price as xpsums,--现价金额
    a.discount,--折扣
    a.s_price,--结算价
    a.nums*a.s_price as spsums,--结算金额
    b.sure_name,--登帐人
    b.sure_date,--登帐日期
    b.comment,--单据备注
    f.showorder as size_order,
    h.[name] AS brand_name ,
    c.[st_year] ,
    c.[st_month] ,
    c.[st_dl] ,
    c.[st_xl] ,
    c.[st_cloth] ,
    c.[st_xz] ,
    c.[st_type] ,
    c.[st_sex] ,
    c.[st_pitch] ,
    c.[st_patern] ,
    c.[st_bd] ,
    c.[st_selltype] ,
    c.[st_form] ,
    c.[st_stylist] ,
    c.[st_price] ,
    c.[unit],
    c.[comment] AS style_comment
INTO @@temptable
FROM sub a
inner join u_indepot b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // The where object supplies filter_style and the two date bounds.
            s.Execute(where);
            return "FROM " + s.TableName + " as tb";
        }
    }
}
