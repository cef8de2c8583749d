/*
 * Builds daily stock movement reports by depot, by depot and style, by depot, style and color, or
 * by depot and clothing item. Each method appends a chain of SQL batches to one SqlBuilderEntity
 * and runs them with a single Execute call. The steps are the same in each method: apply depot and
 * style permission filters, sum signed stock records per day into #temptable, merge in unreceived
 * transport quantities, place stock held before the begin date on each key's first day, then
 * compute running opening (qc_kc) and closing (qm_kc) balances. The four methods differ only in
 * the grouping key carried through every join and subquery.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.Entity;
namespace RENVAREX.ZalteNix.DataAccess
{
    /// <summary>
    /// The class holds no fields, so each call builds its SQL from a fresh SqlBuilderEntity and
    /// shares nothing with other calls.
    /// </summary>
    [ApiAttr("自定义报表-日期进销存综合汇总报表")]
    public class DADateJxcReport
    {
        /// <summary>
        /// 日期进销存综合汇总报表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public String getDepotReport(DbReport db, CloudParamEntity p)
        {
            // One builder per call keeps each report's batches together; nothing appended below
            // runs until Execute.
            var builderEntity = new SqlBuilderEntity(db);
            // Users of type zd get their depot filter from AddDptUserDepot and all others from
            // AddPowerDepot. The SQL below limits depots through #dpt and styles through #sty, so
            // these filter calls are made before that SQL is appended.
            if (p.UserType == EnumUserType.zd)
            {
                builderEntity.AddDptUserDepot(p);
            }
            else
            {
                builderEntity.AddPowerDepot(p);
            }
            // Style permissions are added for every user type, because each record's clothing
            // style_id is checked against #sty.
            builderEntity.AddPowerStyle(p);
            // Each (depot, day) row sums io_type*nums, so quantities carry their direction as a
            // sign. Each listed formtype gets its own column, for example 5 into sell_sh_nums and
            // 12 into retail_nums. qm_kc2 is the net of all formtypes that day, including any not
            // listed. A depot with no records on a day gets no row for that day. zt_nums starts as
            // NULL for the merge below to fill. Any old #temptable is dropped first, so a rerun on
            // the same connection starts empty.
            builderEntity.AppendLine(@"
--准备本期数据
if object_id('tempdb.dbo.#temptable')<>0 drop table #temptable;
WITH sub AS
(
	SELECT a.formtype,a.sure_date,a.depot_id,a.clothing_id,a.io_type,a.nums
	from b_stock_records a LEFT JOIN dbo.b_clothing b (nolock) ON a.clothing_id=b.id
	where   a.sure_date between @filter_js_begdate and @filter_enddate
	and exists(select 1 from #dpt t1 where a.depot_id=t1.id)
	and exists(select 1 from #sty t2 where b.style_id=t2.id)
	)
SELECT a.depot_id,
	b.depotid,b.s_name AS depot_name,b.helpid,CAST(a.sure_date AS DATE) AS sure_date,
	SUM(CASE WHEN a.formtype=1 AND a.sure_date >=@filter_js_begdate THEN a.io_type*a.nums END) AS indepot_nums,
	SUM(CASE WHEN a.formtype IN(7) AND a.sure_date >=@filter_js_begdate THEN a.io_type*a.nums END) AS db_sh_nums,
    SUM(CASE WHEN a.formtype IN(9) AND a.sure_date >=@filter_js_begdate THEN a.io_type*a.nums END) AS kq_sh_nums,
	SUM(CASE WHEN a.formtype IN(5) AND a.sure_date >=@filter_js_begdate THEN a.io_type*a.nums END) AS sell_sh_nums,
	SUM(CASE WHEN a.formtype IN(11) AND a.sure_date >=@filter_js_begdate THEN a.io_type*a.nums END) AS outindent_sh_nums,
	SUM(CASE WHEN a.formtype IN(6) AND a.sure_date >=@filter_js_begdate THEN a.io_type*a.nums END) AS db_fh_nums,
    SUM(CASE WHEN a.formtype IN(8) AND a.sure_date >=@filter_js_begdate THEN a.io_type*a.nums END) AS kq_fh_nums,
	SUM(CASE WHEN a.formtype IN(4) AND a.sure_date >=@filter_js_begdate THEN a.io_type*a.nums END) AS sell_fh_nums,
	SUM(CASE WHEN a.formtype IN(10) AND a.sure_date >=@filter_js_begdate THEN a.io_type*a.nums END) AS outindent_fh_nums,
	SUM(CASE WHEN a.formtype IN(12) AND a.sure_date >=@filter_js_begdate THEN a.io_type*a.nums END) AS retail_nums,
	SUM(CASE WHEN a.formtype IN(2) AND a.sure_date >=@filter_js_begdate THEN a.io_type*a.nums END) AS outdepot_nums,
	SUM(CASE WHEN a.formtype IN(13) AND a.sure_date >=@filter_js_begdate THEN a.io_type*a.nums END) AS inventory_nums,
	CAST(NULL as int) AS zt_nums,
	SUM(a.io_type*a.nums) AS qm_kc2
into #temptable
from sub a left join dbo.b_depot b (nolock) on  a.depot_id=b.id
left join b_clothing c (nolock) on a.clothing_id=c.id
group by a.depot_id,b.depotid,b.s_name,b.helpid,CAST(a.sure_date AS DATE);


");
            // Adds quantities from view_stock_transport dated within the range that are
            // unconfirmed (get_sure=0) or confirmed only after the end date. A (depot, day)
            // already in #temptable gets its zt_nums set. Otherwise a new row is inserted with
            // only the key, the names and zt_nums, leaving qm_kc2 and every movement column NULL.
            // The ISNULL calls below count those NULLs as zero.
            builderEntity.AppendLine(@"
MERGE INTO #temptable AS aa
USING
(
	select a.depot_id,c.depotid,c.s_name as depot_name,helpid,sum(a.nums) as zt_nums,CAST(a.sure_date AS DATE) AS sure_date
	from dbo.view_stock_transport a 
	LEFT JOIN dbo.b_clothing b (nolock) ON a.clothing_id= b.id
	left join dbo.b_depot c (nolock) on a.depot_id=c.id
	where 
		exists(select 1 from #dpt t1 where a.depot_id=t1.id)
		and exists(select 1 from #sty t2 where b.style_id=t2.id)
	    and a.sure_date between @filter_js_begdate and @filter_enddate
		and (a.get_sure=0 or a.getsure_date >@filter_enddate)
	group by a.depot_id,c.depotid,c.s_name,CAST(a.sure_date AS DATE) ,helpid
) bb ON aa.depot_id=bb.depot_id and  aa.sure_date=bb.sure_date
WHEN MATCHED THEN
    UPDATE SET aa.zt_nums = bb.zt_nums	
WHEN NOT MATCHED THEN  
    INSERT (depot_id,depotid,sure_date,depot_name,helpid,zt_nums)
    VALUES(bb.depot_id,bb.depotid,bb.sure_date,bb.depot_name,bb.helpid,bb.zt_nums); 

");
            // #bb finds each depot's earliest day, and #b sums b_stock_total before the begin date
            // onto that day. As a result, min_nums is set only on the first row of each depot. A
            // depot with no row in the range gets no row at all. qc_kc sums
            // min_nums+qm_kc2+zt_nums over strictly earlier days, which gives 0 on the first day,
            // so the update replaces it with min_nums. qm_kc repeats the sum including the current
            // day. qc_kc1 shows a zero opening as NULL.
            builderEntity.AppendLine(@"
ALTER TABLE #temptable ADD min_nums NUMERIC(18,6);

--计算期初
if object_id('tempdb..#b')<>0 drop table #b;
if object_id('tempdb..#bb')<>0 drop table #bb;
select min(sure_date)sure_date,depot_id into #bb from #temptable group by depot_id
select a.depot_id,sum(a.io_type*a.nums) as nums ,c.sure_date
into #b from b_stock_total a(nolock) 
LEFT JOIN b_clothing b ON a.clothing_id=b.id
inner JOIN #bb c on a.depot_id=c.depot_id
where a.sure_date <@filter_js_begdate
and exists(SELECT 1 FROM #dpt aa where aa.id=a.depot_id)
and exists(SELECT 1 FROM #sty aa where aa.id=b.style_id)
group by a.depot_id,c.sure_date;

update #temptable set min_nums=b.nums   from #temptable a inner join #b b on a.depot_id=b.depot_id and a.sure_date=b.sure_date

if object_id('tempdb..#total')<>0 drop table #total;
select  *, (select isnull(sum(min_nums),0)+isnull(sum(qm_kc2),0)+isnull(sum(zt_nums),0)  from #temptable t where t.depot_id=a.depot_id and t.sure_date<a.sure_date )qc_kc
into #total from #temptable a

update #total set qc_kc=min_nums where isnull(qc_kc,0)=0 and isnull(min_nums,0)<>0

if object_id('tempdb..#total_sum')<>0 drop table #total_sum;

select *,case when isnull(qc_kc,0)=0 then null else qc_kc end qc_kc1,
(select  isnull(sum(min_nums),0)+isnull(sum(qm_kc2),0)+isnull(sum(zt_nums),0) from #total t where t.depot_id=a.depot_id and t.sure_date<=a.sure_date)qm_kc
into #total_sum from #total a order by depotid,sure_date


SELECT row_number()over(order by depotid,sure_date) as xuhao,*
INTO @@temptable
FROM #total_sum ");
            // The SQL in this method names its start parameter @filter_js_begdate, so the
            // filter_begdate value from p is bound under that name. filter_enddate is bound as is.
            // Together they bound the record and transport queries, and the begin date also cuts
            // off the opening stock sum.
            builderEntity.Execute(new { Depot_Id = p.Depot_Id, filter_enddate = p.Get("filter_enddate").Value, filter_js_begdate = p.Get("filter_begdate").Value });
            // Returns no rows itself, only the builder's TableName string, once the batches have
            // run.
            return builderEntity.TableName;
        }
        public String getDepotStyleReport(DbReport db, CloudParamEntity p)
        {
            // A fresh builder for this report; the permission filters are added the same way as in
            // getDepotReport.
            var builderEntity = new SqlBuilderEntity(db);
            if (p.UserType == EnumUserType.zd)
            {
                builderEntity.AddDptUserDepot(p);
            }
            else
            {
                builderEntity.AddPowerDepot(p);
            }
            // Needed before the SQL below, which reads #sty when choosing records, transports and
            // opening stock.
            builderEntity.AddPowerStyle(p);
            // style_id comes from b_clothing joined again as c and is part of the GROUP BY. The
            // merge and balance steps below match on it, so a depot with two styles on one day
            // yields two rows.
            builderEntity.AppendLine(@"
--准备本期数据
if object_id('tempdb.dbo.#temptable')<>0 drop table #temptable;
WITH sub AS
(
	SELECT a.formtype,a.sure_date,a.depot_id,a.clothing_id,a.io_type,a.nums
	from b_stock_records a LEFT JOIN dbo.b_clothing b (nolock) ON a.clothing_id=b.id
	where   a.sure_date between @filter_begdate and @filter_enddate
	and exists(select 1 from #dpt t1 where a.depot_id=t1.id)
	and exists(select 1 from #sty t2 where b.style_id=t2.id)
	)
SELECT a.depot_id,
	b.depotid,b.s_name AS depot_name,b.helpid,CAST(a.sure_date AS DATE) AS sure_date,c.style_id,
	SUM(CASE WHEN a.formtype=1 AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS indepot_nums,
	SUM(CASE WHEN a.formtype IN(7) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS db_sh_nums,
    SUM(CASE WHEN a.formtype IN(9) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS kq_sh_nums,
	SUM(CASE WHEN a.formtype IN(5) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS sell_sh_nums,
	SUM(CASE WHEN a.formtype IN(11) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS outindent_sh_nums,
	SUM(CASE WHEN a.formtype IN(6) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS db_fh_nums,
    SUM(CASE WHEN a.formtype IN(8) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS kq_fh_nums,
	SUM(CASE WHEN a.formtype IN(4) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS sell_fh_nums,
	SUM(CASE WHEN a.formtype IN(10) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS outindent_fh_nums,
	SUM(CASE WHEN a.formtype IN(12) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS retail_nums,
	SUM(CASE WHEN a.formtype IN(2) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS outdepot_nums,
	SUM(CASE WHEN a.formtype IN(13) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS inventory_nums,
	CAST(NULL as int) AS zt_nums,
	SUM(a.io_type*a.nums) AS qm_kc2
into #temptable
from sub a left join dbo.b_depot b (nolock) on  a.depot_id=b.id
left join b_clothing c (nolock) on a.clothing_id=c.id
group by a.depot_id,b.depotid,b.s_name,b.helpid,CAST(a.sure_date AS DATE),c.style_id;


");
            // The merge key now includes style_id. A transport quantity for a depot and day
            // already present, but for a style with no record that day, is inserted as a new row
            // rather than added to an existing one.
            builderEntity.AppendLine(@"
MERGE INTO #temptable AS aa
USING
(
	select a.depot_id,c.depotid,c.s_name as depot_name,helpid,sum(a.nums) as zt_nums,CAST(a.sure_date AS DATE) AS sure_date,b.style_id
	from dbo.view_stock_transport a 
	LEFT JOIN dbo.b_clothing b (nolock) ON a.clothing_id= b.id
	left join dbo.b_depot c (nolock) on a.depot_id=c.id
	where 
		exists(select 1 from #dpt t1 where a.depot_id=t1.id)
		and exists(select 1 from #sty t2 where b.style_id=t2.id)
	    and a.sure_date between @filter_begdate and @filter_enddate
		and (a.get_sure=0 or a.getsure_date >@filter_enddate)
	group by a.depot_id,c.depotid,c.s_name,CAST(a.sure_date AS DATE) ,helpid,b.style_id
) bb ON aa.depot_id=bb.depot_id and  aa.sure_date=bb.sure_date and aa.style_id=bb.style_id
WHEN MATCHED THEN
    UPDATE SET aa.zt_nums = bb.zt_nums	
WHEN NOT MATCHED THEN  
    INSERT (depot_id,depotid,style_id,sure_date,depot_name,helpid,zt_nums)
    VALUES(bb.depot_id,bb.depotid,bb.style_id,bb.sure_date,bb.depot_name,bb.helpid,bb.zt_nums); 

");
            // Opening stock is found per depot and style, because #b joins b_stock_total to #bb on
            // both. Example: a style holds 100 units before the begin date, nets +20 on its first
            // day, then nets -5 with 3 in transit on the second. The first row's qc_kc is 0,
            // replaced by min_nums 100, and its qm_kc is 120. The second row gets qc_kc 100+20 =
            // 120 and qm_kc 120-5+3 = 118. Style code and name come from b_style after the
            // balances are computed.
            builderEntity.AppendLine(@"
ALTER TABLE #temptable ADD min_nums NUMERIC(18,6);

--计算期初
if object_id('tempdb..#b')<>0 drop table #b;
if object_id('tempdb..#bb')<>0 drop table #bb;
select min(sure_date)sure_date,depot_id,style_id into #bb from #temptable group by depot_id,style_id 

select a.depot_id,sum(a.io_type*a.nums) as nums ,c.sure_date,c.style_id 
into #b from b_stock_total a(nolock) 
LEFT JOIN b_clothing b ON a.clothing_id=b.id
inner JOIN #bb c on a.depot_id=c.depot_id and b.style_id=c.style_id
where a.sure_date <@filter_begdate
and exists(SELECT 1 FROM #dpt aa where aa.id=a.depot_id)
and exists(SELECT 1 FROM #sty aa where aa.id=b.style_id)
group by a.depot_id,c.sure_date,c.style_id;

update #temptable set min_nums=b.nums   from #temptable a inner join #b b on a.depot_id=b.depot_id and a.sure_date=b.sure_date and a.style_id=b.style_id

if object_id('tempdb..#total')<>0 drop table #total;
select  *, (select isnull(sum(min_nums),0)+isnull(sum(qm_kc2),0)+isnull(sum(zt_nums),0)  from #temptable t where t.depot_id=a.depot_id and t.style_id=a.style_id and t.sure_date<a.sure_date )qc_kc
into #total from #temptable a

update #total set qc_kc=min_nums where isnull(qc_kc,0)=0 and isnull(min_nums,0)<>0

if object_id('tempdb..#total_sum')<>0 drop table #total_sum;

select a.*,case when isnull(qc_kc,0)=0 then null else qc_kc end qc_kc1,b.styleid,b.s_name stylename,
(select  isnull(sum(min_nums),0)+isnull(sum(qm_kc2),0)+isnull(sum(zt_nums),0) from #total t where t.depot_id=a.depot_id and t.style_id=a.style_id and t.sure_date<=a.sure_date)qm_kc
into #total_sum from #total a 
left join b_style b on a.style_id=b.id


SELECT row_number()over(order by depotid,sure_date,styleid) as xuhao,*
INTO @@temptable
FROM #total_sum ");
            // filter_begdate is bound under its own name here, matching the @filter_begdate used
            // in this method's SQL.
            builderEntity.Execute(new { Depot_Id = p.Depot_Id, filter_enddate = p.Get("filter_enddate").Value, filter_begdate = p.Get("filter_begdate").Value });
            // The caller gets only the builder's table name, as in the other methods.
            return builderEntity.TableName;
        }
        /// <summary>
        /// Same process again, with rows split by depot, day, style and color. Every merge,
        /// opening-stock join and running-sum subquery matches on all four.
        /// </summary>
        public String getDepotStyleColorReport(DbReport db, CloudParamEntity p)
        {
            // A fresh builder for this report; the permission filters follow the same user-type
            // rule.
            var builderEntity = new SqlBuilderEntity(db);
            if (p.UserType == EnumUserType.zd)
            {
                builderEntity.AddDptUserDepot(p);
            }
            else
            {
                builderEntity.AddPowerDepot(p);
            }
            builderEntity.AddPowerStyle(p);
            // color_id is taken from the same b_clothing row as style_id, so items sharing a style
            // but differing in color are summed separately.
            builderEntity.AppendLine(@"
--准备本期数据
if object_id('tempdb.dbo.#temptable')<>0 drop table #temptable;
WITH sub AS
(
	SELECT a.formtype,a.sure_date,a.depot_id,a.clothing_id,a.io_type,a.nums
	from b_stock_records a LEFT JOIN dbo.b_clothing b (nolock) ON a.clothing_id=b.id
	where   a.sure_date between @filter_begdate and @filter_enddate
	and exists(select 1 from #dpt t1 where a.depot_id=t1.id)
	and exists(select 1 from #sty t2 where b.style_id=t2.id)
	)
SELECT a.depot_id,
	b.depotid,b.s_name AS depot_name,b.helpid,CAST(a.sure_date AS DATE) AS sure_date,c.style_id,c.color_id,
	SUM(CASE WHEN a.formtype=1 AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS indepot_nums,
	SUM(CASE WHEN a.formtype IN(7) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS db_sh_nums,
    SUM(CASE WHEN a.formtype IN(9) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS kq_sh_nums,
	SUM(CASE WHEN a.formtype IN(5) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS sell_sh_nums,
	SUM(CASE WHEN a.formtype IN(11) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS outindent_sh_nums,
	SUM(CASE WHEN a.formtype IN(6) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS db_fh_nums,
    SUM(CASE WHEN a.formtype IN(8) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS kq_fh_nums,
	SUM(CASE WHEN a.formtype IN(4) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS sell_fh_nums,
	SUM(CASE WHEN a.formtype IN(10) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS outindent_fh_nums,
	SUM(CASE WHEN a.formtype IN(12) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS retail_nums,
	SUM(CASE WHEN a.formtype IN(2) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS outdepot_nums,
	SUM(CASE WHEN a.formtype IN(13) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS inventory_nums,
	CAST(NULL as int) AS zt_nums,
	SUM(a.io_type*a.nums) AS qm_kc2
into #temptable
from sub a left join dbo.b_depot b (nolock) on  a.depot_id=b.id
left join b_clothing c (nolock) on a.clothing_id=c.id
group by a.depot_id,b.depotid,b.s_name,b.helpid,CAST(a.sure_date AS DATE),c.style_id,c.color_id;


");
            // The merge matches on depot, day, style and color. A transport quantity only lands in
            // the row for its own color, or creates one.
            builderEntity.AppendLine(@"
MERGE INTO #temptable AS aa
USING
(
	select a.depot_id,c.depotid,c.s_name as depot_name,helpid,sum(a.nums) as zt_nums,CAST(a.sure_date AS DATE) AS sure_date,b.style_id,b.color_id 
	from dbo.view_stock_transport a 
	LEFT JOIN dbo.b_clothing b (nolock) ON a.clothing_id= b.id
	left join dbo.b_depot c (nolock) on a.depot_id=c.id
	where 
		exists(select 1 from #dpt t1 where a.depot_id=t1.id)
		and exists(select 1 from #sty t2 where b.style_id=t2.id)
	    and a.sure_date between @filter_begdate and @filter_enddate
		and (a.get_sure=0 or a.getsure_date >@filter_enddate)
	group by a.depot_id,c.depotid,c.s_name,CAST(a.sure_date AS DATE) ,helpid,b.style_id,b.color_id 
) bb ON aa.depot_id=bb.depot_id and  aa.sure_date=bb.sure_date and aa.style_id=bb.style_id and aa.color_id=bb.color_id
WHEN MATCHED THEN
    UPDATE SET aa.zt_nums = bb.zt_nums	
WHEN NOT MATCHED THEN  
    INSERT (depot_id,depotid,style_id,color_id,sure_date,depot_name,helpid,zt_nums)
    VALUES(bb.depot_id,bb.depotid,bb.style_id,bb.color_id,bb.sure_date,bb.depot_name,bb.helpid,bb.zt_nums); 

");
            // Opening stock and both running sums are partitioned by depot, style and color. A
            // color with stock only before the begin date has no row in #temptable, so it never
            // reaches #bb and is absent from the report. Color code and name are joined from
            // b_color at the end.
            builderEntity.AppendLine(@"
ALTER TABLE #temptable ADD min_nums NUMERIC(18,6);

--计算期初
if object_id('tempdb..#b')<>0 drop table #b;

if object_id('tempdb..#bb')<>0 drop table #bb;
select min(sure_date)sure_date,depot_id,style_id,color_id into #bb from #temptable group by depot_id,style_id ,color_id
select a.depot_id,sum(a.io_type*a.nums) as nums ,c.sure_date,c.style_id ,c.color_id
into #b from b_stock_total a(nolock) 
LEFT JOIN b_clothing b ON a.clothing_id=b.id
inner JOIN #bb c on a.depot_id=c.depot_id and b.style_id=c.style_id and b.color_id=c.color_id
where a.sure_date <@filter_begdate
and exists(SELECT 1 FROM #dpt aa where aa.id=a.depot_id)
and exists(SELECT 1 FROM #sty aa where aa.id=b.style_id)
group by a.depot_id,c.sure_date,c.style_id,c.color_id;

update #temptable set min_nums=b.nums   from #temptable a inner join #b b on a.depot_id=b.depot_id and a.sure_date=b.sure_date and a.style_id=b.style_id and a.color_id=b.color_id

if object_id('tempdb..#total')<>0 drop table #total;
select  *, (select isnull(sum(min_nums),0)+isnull(sum(qm_kc2),0)+isnull(sum(zt_nums),0)  from #temptable t where t.depot_id=a.depot_id and t.style_id=a.style_id and t.color_id=a.color_id  and t.sure_date<a.sure_date )qc_kc
into #total from #temptable a

update #total set qc_kc=min_nums where isnull(qc_kc,0)=0 and isnull(min_nums,0)<>0

if object_id('tempdb..#total_sum')<>0 drop table #total_sum;

select a.*,case when isnull(qc_kc,0)=0 then null else qc_kc end qc_kc1,b.styleid,b.s_name stylename,c.colorid,c.colorname,
(select  isnull(sum(min_nums),0)+isnull(sum(qm_kc2),0)+isnull(sum(zt_nums),0) from #total t where t.depot_id=a.depot_id and t.style_id=a.style_id and t.color_id=a.color_id and t.sure_date<=a.sure_date)qm_kc
into #total_sum from #total a 
left join b_style b on a.style_id=b.id
left join b_color c on a.color_id=c.id

SELECT row_number()over(order by depotid,sure_date,styleid,colorid) as xuhao,*
INTO @@temptable
FROM #total_sum ");
            // Parameters are bound the same way as in getDepotStyleReport.
            builderEntity.Execute(new { Depot_Id = p.Depot_Id, filter_enddate = p.Get("filter_enddate").Value, filter_begdate = p.Get("filter_begdate").Value });
            return builderEntity.TableName;
        }
        /// <summary>
        /// Finest version of the report, keyed by depot, day and the id of the b_clothing row
        /// itself. Style, color and size details are looked up only at the end.
        /// </summary>
        public String getDepotSKUReport(DbReport db, CloudParamEntity p)
        {
            // A fresh builder for this report; the permission filters follow the same user-type
            // rule.
            var builderEntity = new SqlBuilderEntity(db);
            if (p.UserType == EnumUserType.zd)
            {
                builderEntity.AddDptUserDepot(p);
            }
            else
            {
                builderEntity.AddPowerDepot(p);
            }
            builderEntity.AddPowerStyle(p);
            // c.id, the b_clothing row's own id, is kept under the column name id. The merge, the
            // opening stock and the running sums all match on it.
            builderEntity.AppendLine(@"
--准备本期数据
if object_id('tempdb.dbo.#temptable')<>0 drop table #temptable;
WITH sub AS
(
	SELECT a.formtype,a.sure_date,a.depot_id,a.clothing_id,a.io_type,a.nums
	from b_stock_records a LEFT JOIN dbo.b_clothing b (nolock) ON a.clothing_id=b.id
	where   a.sure_date between @filter_begdate and @filter_enddate
	and exists(select 1 from #dpt t1 where a.depot_id=t1.id)
	and exists(select 1 from #sty t2 where b.style_id=t2.id)
	)
SELECT a.depot_id,
	b.depotid,b.s_name AS depot_name,b.helpid,CAST(a.sure_date AS DATE) AS sure_date,c.id,
	SUM(CASE WHEN a.formtype=1 AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS indepot_nums,
	SUM(CASE WHEN a.formtype IN(7) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS db_sh_nums,
    SUM(CASE WHEN a.formtype IN(9) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS kq_sh_nums,
	SUM(CASE WHEN a.formtype IN(5) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS sell_sh_nums,
	SUM(CASE WHEN a.formtype IN(11) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS outindent_sh_nums,
	SUM(CASE WHEN a.formtype IN(6) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS db_fh_nums,
    SUM(CASE WHEN a.formtype IN(8) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS kq_fh_nums,
	SUM(CASE WHEN a.formtype IN(4) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS sell_fh_nums,
	SUM(CASE WHEN a.formtype IN(10) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS outindent_fh_nums,
	SUM(CASE WHEN a.formtype IN(12) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS retail_nums,
	SUM(CASE WHEN a.formtype IN(2) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS outdepot_nums,
	SUM(CASE WHEN a.formtype IN(13) AND a.sure_date >=@filter_begdate THEN a.io_type*a.nums END) AS inventory_nums,
	CAST(NULL as int) AS zt_nums,
	SUM(a.io_type*a.nums) AS qm_kc2
into #temptable
from sub a left join dbo.b_depot b (nolock) on  a.depot_id=b.id
left join b_clothing c (nolock) on a.clothing_id=c.id
group by a.depot_id,b.depotid,b.s_name,b.helpid,CAST(a.sure_date AS DATE),c.id;


");
            // Transport rows are matched on b.id, the same b_clothing id used as the key above. A
            // matched row gets zt_nums set; an unmatched one is inserted with that id.
            builderEntity.AppendLine(@"
MERGE INTO #temptable AS aa
USING
(
	select a.depot_id,c.depotid,c.s_name as depot_name,helpid,sum(a.nums) as zt_nums,CAST(a.sure_date AS DATE) AS sure_date,b.id
	from dbo.view_stock_transport a 
	LEFT JOIN dbo.b_clothing b (nolock) ON a.clothing_id= b.id
	left join dbo.b_depot c (nolock) on a.depot_id=c.id
	where 
		exists(select 1 from #dpt t1 where a.depot_id=t1.id)
		and exists(select 1 from #sty t2 where b.style_id=t2.id)
	    and a.sure_date between @filter_begdate and @filter_enddate
		and (a.get_sure=0 or a.getsure_date >@filter_enddate)
	group by a.depot_id,c.depotid,c.s_name,CAST(a.sure_date AS DATE) ,helpid,b.id
) bb ON aa.depot_id=bb.depot_id and  aa.sure_date=bb.sure_date and bb.id=aa.id
WHEN MATCHED THEN
    UPDATE SET aa.zt_nums = bb.zt_nums	
WHEN NOT MATCHED THEN  
    INSERT (depot_id,depotid,id,sure_date,depot_name,helpid,zt_nums)
    VALUES(bb.depot_id,bb.depotid,bb.id,bb.sure_date,bb.depot_name,bb.helpid,bb.zt_nums); 

");
            // Opening stock is joined through #bb on depot and b_clothing id. After the balances
            // are computed, style, color and size are looked up through b_clothing by id. Because
            // that join is an inner join, it keeps only rows whose id is found there. The final
            // numbering orders sizes by b_size.showorder within each depot, day, style and color.
            builderEntity.AppendLine(@"
ALTER TABLE #temptable ADD min_nums NUMERIC(18,6);

--计算期初
if object_id('tempdb..#b')<>0 drop table #b;

if object_id('tempdb..#bb')<>0 drop table #bb;
select min(sure_date)sure_date,depot_id,id into #bb from #temptable group by depot_id,id
select a.depot_id,sum(a.io_type*a.nums) as nums ,c.sure_date,c.id
into #b from b_stock_total a(nolock) 
LEFT JOIN b_clothing b ON a.clothing_id=b.id
inner JOIN #bb c on a.depot_id=c.depot_id and c.id=b.id
where a.sure_date <@filter_begdate
and exists(SELECT 1 FROM #dpt aa where aa.id=a.depot_id)
and exists(SELECT 1 FROM #sty aa where aa.id=b.style_id)
group by a.depot_id,c.sure_date,c.id;

update #temptable set min_nums=b.nums   from #temptable a inner join #b b on a.depot_id=b.depot_id and a.sure_date=b.sure_date and a.id=b.id

if object_id('tempdb..#total')<>0 drop table #total;
select  *, (select isnull(sum(min_nums),0)+isnull(sum(qm_kc2),0)+isnull(sum(zt_nums),0)  from #temptable t where t.depot_id=a.depot_id and a.id=t.id  and t.sure_date<a.sure_date )qc_kc
into #total from #temptable a

update #total set qc_kc=min_nums where isnull(qc_kc,0)=0 and isnull(min_nums,0)<>0

if object_id('tempdb..#total_sum')<>0 drop table #total_sum;

select a.*,case when isnull(qc_kc,0)=0 then null else qc_kc end qc_kc1,b.styleid,b.s_name stylename,c.colorid,c.colorname,d.sizeid,sizename,d.showorder,
(select  isnull(sum(min_nums),0)+isnull(sum(qm_kc2),0)+isnull(sum(zt_nums),0) from #total t where t.depot_id=a.depot_id and a.id=t.id and t.sure_date<=a.sure_date)qm_kc
into #total_sum from #total a 
inner join b_clothing clo on a.id=clo.id
left join b_style b on clo.style_id=b.id
left join b_color c on clo.color_id=c.id
left join b_size  d on clo.size_id=d.id

SELECT row_number()over(order by depotid,sure_date,styleid,colorid,showorder) as xuhao,*
INTO @@temptable
FROM #total_sum ");
            // Binds the same three values as the style and color reports; the SQL in this method
            // reads @filter_begdate and @filter_enddate.
            builderEntity.Execute(new { Depot_Id = p.Depot_Id, filter_enddate = p.Get("filter_enddate").Value, filter_begdate = p.Get("filter_begdate").Value });
            // Returns the builder's TableName, as the other three methods do.
            return builderEntity.TableName;
        }
    }
}
