/*
 * Builds member card-type reports by sending T-SQL batches through SqlBuilderEntity on the
 * DbReport connection and returning the name of the result table. GetStyleInfo and GetStyleInfo2
 * produce one share row per card type plus a total row, and GetStyleInfo4 gives a per-store
 * reactivation table with the rate as display text. The pivoted reactivation report is a chain of
 * calls: QueryData_Rises_Main builds the per-store base table, QueryData_Column numbers its card
 * types as size keys, QueryData_ColumnNumber reads the key count, QueryData_Rises_Pivot spreads
 * the base table into columns, and QueryData_Rises_PivotSum appends a total row. Each step
 * receives the earlier table names as strings and concatenates them into its SQL.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public.Entity;
using Cloud.Public;
using System.Data;
namespace RENVAREX.CysaVik.DataAccess
{
    /// <summary>
    /// Holds no fields, so calls share no state on the C# side, and every method creates its own
    /// builder. On the SQL side the batches reuse temp table names such as #tmptiem_retail_hz, and
    /// each batch drops them after an object_id check before recreating them, so a batch can rerun
    /// where an earlier one left them behind.
    /// </summary>
    public class DAMemberAnalysisReport : BaseBusiness
    {
        /// <summary>
        /// Card-type share report. Share, visits per buyer and average ticket come from
        /// #tmptiem_retail_365sub, the 365 days up to the end date. #tmptiem_retailsub, the
        /// selected period, is built but never read here. Only receipts with sure &gt;= 1 and a
        /// non-empty viptype_id are counted.
        /// </summary>
        public string GetStyleInfo(DbReport db, CloudParamEntity p)
        {
            // The batch reads confirmed receipts in two windows: #tmptiem_retail holds the chosen
            // period and #tmptiem_retail_365 holds the 365 days up to filter_enddate. Each has one
            // row per receipt, with quantity and amounts summed from its lines, so count(distinct
            // retail_id) later counts receipts, not lines. The 365-day rows are grouped by card
            // type name in #tmptiem_retail_hz, so two card types with different codes but the same
            // name merge into one output row.
            SqlBuilderEntity pc = new SqlBuilderEntity(db);
            // The script joins #dpt but does not create it, because its own creation block is
            // commented out. The store set therefore has to exist in the batch before the script
            // runs, and this call is the only step added ahead of it.
            pc.AddPowerDepot(p);
            // WITH ROLLUP adds one row with a NULL viptypename, and the script renames it '总计'.
            // Every percentage divides by that row, so renaming it or removing the rollup turns
            // all shares into 0. For example, 30 buyers out of a total of 120 gives 0.25, shown as
            // '25.00%'. pjhgcs is retail_nums / people_nums, so 45 receipts from 30 buyers gives
            // 1.50. Zero denominators yield 0 rather than a divide error. The grand-total row is
            // also in the output, and xhao numbers rows by ascending people_nums, so the total row
            // comes last.
            pc.Sql.AppendLine(@"
                            
--declare @filter_begdate datetime ,@filter_enddate datetime ,@userid varchar(4)
--set @filter_begdate='2019-07-01 00:00:00.000'
--set @filter_enddate='2019-10-30 23:59:59.998'
--set @userid='1001'


--if object_id('tempdb.dbo.#dpt')<>0 drop table #dpt;
--         CREATE TABLE #dpt
--         (
--                id bigint
--         )
--         INSERT INTO #dpt( id )
--         EXEC TC_PROC_GetPower @Userid, 'DPT'


--查询VIP消费时间段内的会员消费
if object_id('tempdb.dbo.#tmptiem_retail')<>0 
drop table #tmptiem_retail;
select 
b.depot_id,
b.vipuser_id,
b.viptype_id,
b.id as retail_id,
b.code as retailid,
sum(a.nums) as retailnums ,
sum(a.j_price*a.nums) as jpsums,
sum(a.x_price*a.nums) as xpsums,
sum(a.s_price*a.nums) as spsums,
sum(a.fcalcprice*a.nums) as fcalsums,
sum(a.j_cost*a.nums) as jcostsums
into #tmptiem_retail
from u_retailsub a (NOLOCK) 
inner join u_retail b (NOLOCK) on a.code=b.id
inner join #dpt dpt on b.depot_id=dpt.id
where
	b.sure>=1 and isnull(b.viptype_id,'')!=''  and 
	b.sure_date between @filter_begdate  and @filter_enddate
group by b.depot_id,b.id,b.code,
b.vipuser_id,
b.viptype_id

--查询选择结束日期前365天的会员消费
if object_id('tempdb.dbo.#tmptiem_retail_365')<>0 
drop table #tmptiem_retail_365;
select 
b.depot_id,
b.vipuser_id,
b.viptype_id,
b.id as retail_id,
b.code as retailid,
sum(a.nums) as retailnums ,
sum(a.j_price*a.nums) as jpsums,
sum(a.x_price*a.nums) as xpsums,
sum(a.s_price*a.nums) as spsums,
sum(a.fcalcprice*a.nums) as fcalsums,
sum(a.j_cost*a.nums) as jcostsums
into #tmptiem_retail_365
from u_retailsub a (NOLOCK)
inner join u_retail b (NOLOCK) on a.code=b.id
inner join #dpt dpt on b.depot_id=dpt.id
where
	b.sure>=1 and isnull(b.viptype_id,'')!=''  and 
	b.sure_date between DATEADD(dd,-365,@filter_enddate)  and @filter_enddate
group by b.depot_id,b.id,b.code,
b.vipuser_id,
b.viptype_id

--时间段内的卡情况
if object_id('tempdb.dbo.#tmptiem_retailsub')<>0 
drop table #tmptiem_retailsub;
select 
b.code as viptypecode,
b.name as viptypename,
count(distinct vipuser_id) as people_nums,
count(distinct retail_id) as retail_nums,
sum(retailnums)as retailnums,
sum(jpsums)as jpsums,
sum(xpsums)as xpsums,
sum(spsums)as spsums,
sum(fcalsums)as fcalsums,
sum(jcostsums)as jcostsums
into #tmptiem_retailsub
from #tmptiem_retail a 
inner join vip_type b on a.viptype_id=b.id 
group by b.code, b.name 
order by b.code

--结束日期前365天卡类型情况
if object_id('tempdb.dbo.#tmptiem_retail_365sub')<>0 
drop table #tmptiem_retail_365sub;
select 
b.code as viptypecode,
b.name as viptypename,
count(distinct vipuser_id) as people_nums,
count(distinct retail_id) as retail_nums,
sum(retailnums)as retailnums,
sum(jpsums)as jpsums,
sum(xpsums)as xpsums,
sum(spsums)as spsums,
sum(fcalsums)as fcalsums,
sum(jcostsums)as jcostsums
into #tmptiem_retail_365sub
from #tmptiem_retail_365 a 
inner join vip_type b on a.viptype_id=b.id 
group by b.code, b.name 
order by b.code

--汇总总计
if object_id('tempdb.dbo.#tmptiem_retail_hz')<>0 
drop table #tmptiem_retail_hz;

	select 
	isnull(viptypename,'总计') as viptypename,
	sum (people_nums) as people_nums,
	sum (retail_nums) as retail_nums,
	sum(retailnums)as retailnums,
	sum(jpsums)as jpsums,
	sum(xpsums)as xpsums,
	sum(spsums)as spsums,
	sum(fcalsums)as fcalsums,
	sum(jcostsums)as jcostsums
	into #tmptiem_retail_hz
	from(
		select  
	    viptypename,
		people_nums,retail_nums,retailnums,jpsums,xpsums,spsums,fcalsums,jcostsums
		from #tmptiem_retail_365sub
	)a
	group by viptypename
	with rollup

--生成报表格式
if object_id('tempdb.dbo.#tmptiem_retail_hzsub')<>0 
drop table #tmptiem_retail_hzsub;
	select 
	a.viptypename,
	a.people_nums,
	convert(varchar(100),( Convert(decimal(18,2),
	(case  when isnull((select people_nums from #tmptiem_retail_hz where viptypename='总计'),0)!=0
	 then convert(numeric(18,6),a.people_nums)/(select people_nums from #tmptiem_retail_hz where viptypename='总计')
	 when  isnull((select people_nums from #tmptiem_retail_hz where viptypename='总计'),0)=0
	 then   0
	 end)*100) ))+'%'as peoplelv,
	 Convert(decimal(18,2),
	 ( 
	 case when isnull(a.people_nums,'')!=0
	      then convert(numeric(18,6),a.retail_nums)/a.people_nums
		  when isnull(a.people_nums,'')=0
		  then 0
		  end 	 
	 ) )as pjhgcs,
	 Convert(decimal(18,2),
	  ( 
	 case when isnull(a.retail_nums,'')!=0
	      then convert(numeric(18,6),a.jpsums)/a.retail_nums
		  when isnull(a.retail_nums,'')=0
		  then 0
		  end 	 
	 ))as j_pjkdj,
	 Convert(decimal(18,2),
	  ( 
	 case when isnull(a.retail_nums,'')!=0
	      then convert(numeric(18,6),a.xpsums)/a.retail_nums
		  when isnull(a.retail_nums,'')=0
		  then 0
		  end 	 
	 ))as x_pjkdj,
	Convert(decimal(18,2),
	  ( 
	 case when isnull(a.retail_nums,'')!=0
	      then convert(numeric(18,6),a.spsums)/a.retail_nums
		  when isnull(a.retail_nums,'')=0
		  then 0
		  end 	 
	 ))as s_pjkdj,
	 Convert(decimal(18,2),
	  ( 
	 case when isnull(a.retail_nums,'')!=0
	      then convert(numeric(18,6),a.fcalsums)/a.retail_nums
		  when isnull(a.retail_nums,'')=0
		  then 0
		  end 	 
	 ))as fcal_pjkdj,
   
   	convert(varchar(100),( Convert(decimal(18,2),
	(case  when isnull((select spsums from #tmptiem_retail_hz where viptypename='总计'),0)!=0
	 then convert(numeric(18,6),a.spsums)/(select spsums from #tmptiem_retail_hz where viptypename='总计')
	 when  isnull((select spsums from #tmptiem_retail_hz where viptypename='总计'),0)=0
	 then   0
	 end)*100) ))+'%'as s_sumszb, 
	 convert(varchar(100),( Convert(decimal(18,2),
	(case  when isnull((select fcalsums from #tmptiem_retail_hz where viptypename='总计'),0)!=0
	 then convert(numeric(18,6),a.fcalsums)/(select fcalsums from #tmptiem_retail_hz where viptypename='总计')
	 when  isnull((select fcalsums from #tmptiem_retail_hz where viptypename='总计'),0)=0
	 then   0
	 end)*100) ))+'%'as fcal_sumszb,
	retail_nums,retailnums,jpsums,xpsums,spsums,fcalsums,jcostsums
	into #tmptiem_retail_hzsub
	from #tmptiem_retail_hz a

	select 
	ROW_NUMBER()OVER(ORDER BY people_nums) as xhao,
	viptypename, people_nums,peoplelv,pjhgcs,s_pjkdj,spsums,s_sumszb	
	INTO @@temptable
	from #tmptiem_retail_hzsub
	order by people_nums
            ");
            // Only the two dates are bound. The 365-day window is counted back from filter_enddate
            // alone, so filter_begdate has no effect on the figures this report returns.
            pc.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
            // people_nums counts distinct members per card type, so a member who bought under two
            // card types is counted under both, and the '总计' row can exceed the number of distinct
            // members. In the zero guards, isnull(x,'') takes the integer type of x, so '' becomes
            // 0 and a NULL count falls into the zero branch. A zero share comes out as the text
            // '0.00%'. s_pjkdj is spsums / retail_nums, so 3000 over 45 receipts gives 66.67. The
            // final SELECT writes into @@temptable, and pc.TableName is the handle returned for
            // that result.
            return pc.TableName;
        }


        /// <summary>
        /// Same batch as GetStyleInfo. The only difference is the final projection, which returns
        /// the fcalcprice-based amount and its share (fcalsums, fcal_sumszb) instead of the
        /// s_price-based ones.
        /// </summary>
        public string GetStyleInfo2(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity pc = new SqlBuilderEntity(db);
            // As in GetStyleInfo, the script relies on #dpt being present and does not create it
            // itself.
            pc.AddPowerDepot(p);
            // The two scripts are kept as separate literal copies, so a change to the shared steps
            // has to be made in both methods.
            pc.Sql.AppendLine(@"                            
--declare @filter_begdate datetime ,@filter_enddate datetime ,@userid varchar(4)
--set @filter_begdate='2019-07-01 00:00:00.000'
--set @filter_enddate='2019-10-30 23:59:59.998'
--set @userid='1001'


--if object_id('tempdb.dbo.#dpt')<>0 drop table #dpt;
--         CREATE TABLE #dpt
--         (
--                id bigint
--         )
--         INSERT INTO #dpt( id )
--         EXEC TC_PROC_GetPower @Userid, 'DPT'


--查询VIP消费时间段内的会员消费
if object_id('tempdb.dbo.#tmptiem_retail')<>0 
drop table #tmptiem_retail;
select 
b.depot_id,
b.vipuser_id,
b.viptype_id,
b.id as retail_id,
b.code as retailid,
sum(a.nums) as retailnums ,
sum(a.j_price*a.nums) as jpsums,
sum(a.x_price*a.nums) as xpsums,
sum(a.s_price*a.nums) as spsums,
sum(a.fcalcprice*a.nums) as fcalsums,
sum(a.j_cost*a.nums) as jcostsums
into #tmptiem_retail
from u_retailsub a (NOLOCK) 
inner join u_retail b(NOLOCK)  on a.code=b.id
inner join #dpt dpt on b.depot_id=dpt.id
where
	b.sure>=1 and isnull(b.viptype_id,'')!=''  and 
	b.sure_date between @filter_begdate  and @filter_enddate
group by b.depot_id,b.id,b.code,
b.vipuser_id,
b.viptype_id

--查询选择结束日期前365天的会员消费
if object_id('tempdb.dbo.#tmptiem_retail_365')<>0 
drop table #tmptiem_retail_365;
select 
b.depot_id,
b.vipuser_id,
b.viptype_id,
b.id as retail_id,
b.code as retailid,
sum(a.nums) as retailnums ,
sum(a.j_price*a.nums) as jpsums,
sum(a.x_price*a.nums) as xpsums,
sum(a.s_price*a.nums) as spsums,
sum(a.fcalcprice*a.nums) as fcalsums,
sum(a.j_cost*a.nums) as jcostsums
into #tmptiem_retail_365
from u_retailsub a (NOLOCK) 
inner join u_retail b (NOLOCK) on a.code=b.id
inner join #dpt dpt on b.depot_id=dpt.id
where
	b.sure>=1 and isnull(b.viptype_id,'')!=''  and 
	b.sure_date between DATEADD(dd,-365,@filter_enddate)  and @filter_enddate
group by b.depot_id,b.id,b.code,
b.vipuser_id,
b.viptype_id

--时间段内的卡情况
if object_id('tempdb.dbo.#tmptiem_retailsub')<>0 
drop table #tmptiem_retailsub;
select 
b.code as viptypecode,
b.name as viptypename,
count(distinct vipuser_id) as people_nums,
count(distinct retail_id) as retail_nums,
sum(retailnums)as retailnums,
sum(jpsums)as jpsums,
sum(xpsums)as xpsums,
sum(spsums)as spsums,
sum(fcalsums)as fcalsums,
sum(jcostsums)as jcostsums
into #tmptiem_retailsub
from #tmptiem_retail a 
inner join vip_type b on a.viptype_id=b.id 
group by b.code, b.name 
order by b.code

--结束日期前365天卡类型情况
if object_id('tempdb.dbo.#tmptiem_retail_365sub')<>0 
drop table #tmptiem_retail_365sub;
select 
b.code as viptypecode,
b.name as viptypename,
count(distinct vipuser_id) as people_nums,
count(distinct retail_id) as retail_nums,
sum(retailnums)as retailnums,
sum(jpsums)as jpsums,
sum(xpsums)as xpsums,
sum(spsums)as spsums,
sum(fcalsums)as fcalsums,
sum(jcostsums)as jcostsums
into #tmptiem_retail_365sub
from #tmptiem_retail_365 a 
inner join vip_type b on a.viptype_id=b.id 
group by b.code, b.name 
order by b.code

--汇总总计
if object_id('tempdb.dbo.#tmptiem_retail_hz')<>0 
drop table #tmptiem_retail_hz;

	select 
	isnull(viptypename,'总计') as viptypename,
	sum (people_nums) as people_nums,
	sum (retail_nums) as retail_nums,
	sum(retailnums)as retailnums,
	sum(jpsums)as jpsums,
	sum(xpsums)as xpsums,
	sum(spsums)as spsums,
	sum(fcalsums)as fcalsums,
	sum(jcostsums)as jcostsums
	into #tmptiem_retail_hz
	from(
		select  
	    viptypename,
		people_nums,retail_nums,retailnums,jpsums,xpsums,spsums,fcalsums,jcostsums
		from #tmptiem_retail_365sub
	)a
	group by viptypename
	with rollup

--生成报表格式
if object_id('tempdb.dbo.#tmptiem_retail_hzsub')<>0 
drop table #tmptiem_retail_hzsub;
	select 
	a.viptypename,
	a.people_nums,
	convert(varchar(100),( Convert(decimal(18,2),
	(case  when isnull((select people_nums from #tmptiem_retail_hz where viptypename='总计'),0)!=0
	 then convert(numeric(18,6),a.people_nums)/(select people_nums from #tmptiem_retail_hz where viptypename='总计')
	 when  isnull((select people_nums from #tmptiem_retail_hz where viptypename='总计'),0)=0
	 then   0
	 end)*100) ))+'%'as peoplelv,
	 Convert(decimal(18,2),
	 ( 
	 case when isnull(a.people_nums,'')!=0
	      then convert(numeric(18,6),a.retail_nums)/a.people_nums
		  when isnull(a.people_nums,'')=0
		  then 0
		  end 	 
	 ) )as pjhgcs,
	 Convert(decimal(18,2),
	  ( 
	 case when isnull(a.retail_nums,'')!=0
	      then convert(numeric(18,6),a.jpsums)/a.retail_nums
		  when isnull(a.retail_nums,'')=0
		  then 0
		  end 	 
	 ))as j_pjkdj,
	 Convert(decimal(18,2),
	  ( 
	 case when isnull(a.retail_nums,'')!=0
	      then convert(numeric(18,6),a.xpsums)/a.retail_nums
		  when isnull(a.retail_nums,'')=0
		  then 0
		  end 	 
	 ))as x_pjkdj,
	Convert(decimal(18,2),
	  ( 
	 case when isnull(a.retail_nums,'')!=0
	      then convert(numeric(18,6),a.spsums)/a.retail_nums
		  when isnull(a.retail_nums,'')=0
		  then 0
		  end 	 
	 ))as s_pjkdj,
	 Convert(decimal(18,2),
	  ( 
	 case when isnull(a.retail_nums,'')!=0
	      then convert(numeric(18,6),a.fcalsums)/a.retail_nums
		  when isnull(a.retail_nums,'')=0
		  then 0
		  end 	 
	 ))as fcal_pjkdj,
   
   	convert(varchar(100),( Convert(decimal(18,2),
	(case  when isnull((select spsums from #tmptiem_retail_hz where viptypename='总计'),0)!=0
	 then convert(numeric(18,6),a.spsums)/(select spsums from #tmptiem_retail_hz where viptypename='总计')
	 when  isnull((select spsums from #tmptiem_retail_hz where viptypename='总计'),0)=0
	 then   0
	 end)*100) ))+'%'as s_sumszb, 
	 convert(varchar(100),( Convert(decimal(18,2),
	(case  when isnull((select fcalsums from #tmptiem_retail_hz where viptypename='总计'),0)!=0
	 then convert(numeric(18,6),a.fcalsums)/(select fcalsums from #tmptiem_retail_hz where viptypename='总计')
	 when  isnull((select fcalsums from #tmptiem_retail_hz where viptypename='总计'),0)=0
	 then   0
	 end)*100) ))+'%'as fcal_sumszb,
	retail_nums,retailnums,jpsums,xpsums,spsums,fcalsums,jcostsums
	into #tmptiem_retail_hzsub
	from #tmptiem_retail_hz a

	select 
	ROW_NUMBER()OVER(ORDER BY people_nums) as xhao,
	viptypename, people_nums,peoplelv,pjhgcs,s_pjkdj,fcalsums,fcal_sumszb	
	INTO @@temptable
	from #tmptiem_retail_hzsub
	order by people_nums            ");
            // Only filter_enddate affects the output here too, because the final rows come from
            // the 365-day tables.
            pc.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
            // fcal_sumszb divides each card type's fcalsums by the fcalsums of the '总计' row, so
            // 500 out of 2000 gives '25.00%', and a zero total gives '0.00%'.
            return pc.TableName;
        }


        //销售促活占比分析--BEGIN
        public string QueryData_Rises_Main(DbReport db, CloudParamEntity p)
        {
            // This script keeps depot_id through every grouping step, so counts are per store and
            // per card type, and a member who buys at two stores is counted once at each. Unlike
            // GetStyleInfo, it also reads the period table #tmptiem_retail, which supplies the
            // numerator of the rate.
            SqlBuilderEntity pc = new SqlBuilderEntity(db);
            //根据人员权限获取权限仓店
            pc.AddPowerDepot(p);

            // Reactivation base table, one row per store and card type. The period and the 365-day
            // figures are merged by UNION ALL with zero-filled columns and then summed. This keeps
            // a card type that has buyers in only one of the two windows. A join would need both
            // sides to be present.
            pc.Sql.AppendLine(@"   
--declare @filter_begdate datetime ,@filter_enddate datetime ,@userid varchar(4)
--set @filter_begdate='2019-07-01 00:00:00.000'
--set @filter_enddate='2019-10-30 23:59:59.998'
--set @userid='1001'


--if object_id('tempdb.dbo.#dpt')<>0 drop table #dpt;
--         CREATE TABLE #dpt
--         (
--                id bigint
--         )
--         INSERT INTO #dpt( id )
--         EXEC TC_PROC_GetPower @Userid, 'DPT'


--查询VIP消费时间段内的会员消费
if object_id('tempdb.dbo.#tmptiem_retail')<>0 
drop table #tmptiem_retail;
select 
b.depot_id,
b.vipuser_id,
b.viptype_id,
b.id as retail_id,
b.code as retailid,
sum(a.nums) as retailnums ,
sum(a.j_price*a.nums) as jpsums,
sum(a.x_price*a.nums) as xpsums,
sum(a.s_price*a.nums) as spsums,
sum(a.fcalcprice*a.nums) as fcalsums,
sum(a.j_cost*a.nums) as jcostsums
into #tmptiem_retail
from u_retailsub a (NOLOCK) 
inner join u_retail b (NOLOCK) on a.code=b.id
inner join #dpt dpt on b.depot_id=dpt.id
where
	b.sure>=1 and isnull(b.viptype_id,'')!=''  and 
	b.sure_date between @filter_begdate  and @filter_enddate
group by b.depot_id,b.id,b.code,
b.vipuser_id,
b.viptype_id

--查询选择结束日期前365天的会员消费
if object_id('tempdb.dbo.#tmptiem_retail_365')<>0 
drop table #tmptiem_retail_365;
select 
b.depot_id,
b.vipuser_id,
b.viptype_id,
b.id as retail_id,
b.code as retailid,
sum(a.nums) as retailnums ,
sum(a.j_price*a.nums) as jpsums,
sum(a.x_price*a.nums) as xpsums,
sum(a.s_price*a.nums) as spsums,
sum(a.fcalcprice*a.nums) as fcalsums,
sum(a.j_cost*a.nums) as jcostsums
into #tmptiem_retail_365
from u_retailsub a  (NOLOCK) 
inner join u_retail b (NOLOCK) on a.code=b.id
inner join #dpt dpt on b.depot_id=dpt.id
where
	b.sure>=1 and isnull(b.viptype_id,'')!=''  and 
	b.sure_date between DATEADD(dd,-365,@filter_enddate)  and @filter_enddate
group by b.depot_id,b.id,b.code,
b.vipuser_id,
b.viptype_id

--时间段内的卡情况
if object_id('tempdb.dbo.#tmptiem_retailsub')<>0 
drop table #tmptiem_retailsub;
select 
a.depot_id,
b.code as viptypecode,
b.name as viptypename,
count(distinct vipuser_id) as people_nums,
count(distinct retail_id) as retail_nums,
sum(retailnums)as retailnums,
sum(jpsums)as jpsums,
sum(xpsums)as xpsums,
sum(spsums)as spsums,
sum(fcalsums)as fcalsums,
sum(jcostsums)as jcostsums
into #tmptiem_retailsub
from #tmptiem_retail a 
inner join vip_type b on a.viptype_id=b.id  
group by a.depot_id,b.code, b.name 
order by  a.depot_id,b.code

--结束日期前365天卡类型情况
if object_id('tempdb.dbo.#tmptiem_retail_365sub')<>0 
drop table #tmptiem_retail_365sub;
select 
a.depot_id,
b.code as viptypecode,
b.name as viptypename,
count(distinct vipuser_id) as people_nums,
count(distinct retail_id) as retail_nums,
sum(retailnums)as retailnums,
sum(jpsums)as jpsums,
sum(xpsums)as xpsums,
sum(spsums)as spsums,
sum(fcalsums)as fcalsums,
sum(jcostsums)as jcostsums
into #tmptiem_retail_365sub
from #tmptiem_retail_365 a 
inner join vip_type b on a.viptype_id=b.id 
group by a.depot_id,b.code, b.name 
order by b.code

--当月和结算日期前365天数据汇总
if object_id('tempdb.dbo.#tmptiem_retail_hz')<>0 
drop table #tmptiem_retail_hz;
select 
	depot_id,viptypecode,viptypename,
	sum(people_nums)  as people_nums,
	sum(retail_nums)  as retail_nums,
	sum(retailnums)  as retailnums,
	sum(jpsums)  as jpsums,
	sum(xpsums)  as xpsums,
	sum(spsums)  as spsums,
	sum(fcalsums)  as fcalsums,
	sum(jcostsums)  as jcostsums,
	sum(people_nums_365)  as people_nums_365,
	sum(retail_nums_365)  as retail_nums_365,
	sum(retailnums_365)  as retailnums_365,
	sum(jpsums_365)  as jpsums_365,
	sum(xpsums_365)  as xpsums_365,
	sum(spsums_365)  as spsums_365,
	sum(fcalsums_365)  as fcalsums_365,
	sum(jcostsums_365)  as jcostsums_365
	into #tmptiem_retail_hz
from (
select 
	depot_id,viptypecode,viptypename,
	people_nums,retail_nums,retailnums,jpsums,xpsums,spsums,fcalsums,jcostsums, 
    0 as people_nums_365, 0 as retail_nums_365, 0 as retailnums_365, 0 as jpsums_365,
	0 as xpsums_365, 0 as spsums_365, 0 as fcalsums_365, 0 as jcostsums_365
from #tmptiem_retailsub
union all 
select 
	depot_id,viptypecode,viptypename,
	0 as people_nums,0 as retail_nums,0 as retailnums,0 as jpsums,0 as xpsums,0 as  spsums,0 as fcalsums,0 as jcostsums,
	people_nums as people_nums_365,retail_nums as retail_nums_365,retailnums as retailnums_365,
	jpsums as jpsums_365,xpsums as xpsums_365,spsums as spsums_365,fcalsums as fcalsums_365,jcostsums as jcostsums_365
 from #tmptiem_retail_365sub
)aa
group by depot_id,viptypecode,viptypename

--生成报表格式
if object_id('tempdb.dbo.#tmptiem_retail_hzsub')<>0 
drop table #tmptiem_retail_hzsub;
select 
b.depotid,b.s_name as depot_name,
a.viptypecode,a.viptypename,
rtrim(ltrim(a.viptypecode))+'-'+rtrim(ltrim(a.viptypename)) as viptypeidname,
a.people_nums,a.people_nums_365,
(Convert(decimal(18,2),
	  ( 
	 case when isnull(a.people_nums_365,'')!=0
	      then convert(numeric(18,6),a.people_nums)/a.people_nums_365
		  when isnull(a.people_nums_365,'')=0
		  then 0
		  end 	 
	 )*100))as people_hglv 
into #tmptiem_retail_hzsub
from #tmptiem_retail_hz a 
inner join  b_depot b on a.depot_id=b.id
order by b.depotid,a.viptypecode

--生成小计和总计
select depotid,depot_name,viptypeidname,people_nums,people_nums_365,people_hglv
INTO @@temptable
from #tmptiem_retail_hzsub
                       
");
            // people_hglv is people_nums / people_nums_365 × 100, rounded to two places, so 12
            // period buyers against 48 in the 365-day window gives 25.00. It can exceed 100 only
            // when filter_begdate lies more than 365 days before filter_enddate, because otherwise
            // every period buyer also falls in the 365-day window. viptypeidname joins the trimmed
            // code and name with '-', so code '01 ' and name 'A' give '01-A'. Rows whose depot_id
            // has no match in b_depot are dropped by the inner join.
            pc.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
            // The result has the columns depotid, depot_name, viptypeidname, people_nums,
            // people_nums_365 and people_hglv. QueryData_Column and QueryData_Rises_Pivot read
            // these columns from the table named by temp1.
            return pc.TableName;
        }

        /// <summary>
        /// Turns each distinct viptypeidname in temp1 into a pivot column key, 'size1', 'size2' and
        /// so on. Empty or NULL names are relabelled '未知卡类型' and sorted last, because they get 9999
        /// against 0 in the ordering. The other names all tie on 0, so their order among the size
        /// numbers is not fixed by this query.
        /// </summary>
        public string QueryData_Column(DbReport db, string temp1)
        {
            // No store filter is added, because the query reads only the table named by temp1.
            SqlBuilderEntity pc = new SqlBuilderEntity(db);
            // Example: the names '01-A', '02-B' and NULL give three rows. '01-A' and '02-B' get
            // size1 and size2 in either order, and the NULL row is relabelled and gets size3. The
            // final ORDER BY sorts only the returned rows and does not change which key a name
            // receives. A NULL viptypeidname arises in the base table when the code or the name is
            // NULL, because concatenating with NULL yields NULL under the default setting.
            pc.AppendLine(@"SELECT 
CASE when ISNULL(a.viptypeidname,'')='' then '未知卡类型' else a.viptypeidname end as viptypeidname,
'size' + cast(row_number() over(order by CASE when ISNULL(a.viptypeidname,'')='' then 9999 else 0 end) AS varchar(10)) as sizegroup
INTO @@temptable
FROM " + temp1 + @" a
GROUP BY   a.viptypeidname
ORDER BY a.viptypeidname;");
            // The SQL has no parameters, so an empty object is passed.
            pc.Execute(new
            {
            });
            // The returned name is used as temp2. QueryData_ColumnNumber reads its sizegroup
            // values, and QueryData_Rises_Pivot joins to it on viptypeidname.
            return pc.TableName;
        }

        /// <summary>
        /// Returns the highest size number in temp2. RIGHT(..., len-4) strips the four-character
        /// 'size' prefix, so 'size12' gives 12. The pivot builders use this value as the column
        /// count, so it must agree with the keys in temp2.
        /// </summary>
        public int QueryData_ColumnNumber(DbReport db, string temp2)
        {
            // The cast makes the ordering numeric. With keys up to size10, text ordering would
            // rank 'size9' above 'size10' and return 9, while the numeric ordering returns 10.
            // len(sizegroup)-4 is the number of digits, so 'size3' gives RIGHT('size3',1) = '3'.
            string Sql = @"
SELECT TOP 1 CAST(RIGHT(sizegroup,len(sizegroup)-4) AS INT) AS number
FROM " + temp2 + @"
ORDER BY CAST(RIGHT(sizegroup,LEN(sizegroup)-4) AS INT) DESC";

            // QueryItem fetches the single TOP 1 row, and GetInt32 reads its column by the alias
            // number.
            return db.QueryItem(Sql, new
            {
            }).GetInt32("number");
        }

        /// <summary>
        /// Returns temp1 unchanged. The table name is concatenated into the SQL text, so callers
        /// pass only names produced by the methods above.
        /// </summary>
        public DbArray QuerySizeGroup(DbReport db, string temp1, CloudParamEntity p)
        {
            // A plain StringBuilder is used instead of SqlBuilderEntity, so no store filters are
            // added and nothing is written to a result table. db.Query runs the text at once and
            // returns the rows as a DbArray.
            StringBuilder pc = new StringBuilder();
            pc.AppendLine("SELECT * FROM " + temp1);
            return db.Query(pc.ToString(), new
            {
            });
        }

        /// <summary>
        /// Pivots the base table in temp1 by the size keys in temp2 into three per-store blocks.
        /// gbN holds 365-day buyers, byN holds period buyers and hglN holds the rate. The loops
        /// emit size1..size{number}. The first item of each IN list gets no leading comma, which
        /// keeps the list valid. number must be at least 1, because gb1, by1 and hgl1 are written
        /// literally.
        /// </summary>
        public string QueryData_Rises_Pivot(DbReport db, string temp1, string temp2,int number, CloudParamEntity p)
        {
            // Every pivot block joins temp1 to temp2 with the same CASE that QueryData_Column used
            // to build the keys, which maps NULL or empty names to '未知卡类型'. If the two mappings
            // differed, rows would find no key and drop out of the inner join.
            SqlBuilderEntity pc = new SqlBuilderEntity(db);
            //根据人员权限获取权限柜台和权限仓店
            pc.AddPowerGetdpt(p);
            pc.AddPowerDepot(p);

            // The CTE keeps only the grouping columns, one value column and sizegroup, because
            // PIVOT groups by every column it does not pivot. Since viptypeidname stays in, each
            // output row is one card type at one store, with its own gbN filled and the other gb
            // columns NULL. For example, a store with types size1 and size2 gives two rows, (40,
            // NULL) and (NULL, 80). The semicolon after DROP TABLE is needed because a WITH clause
            // has to start a new statement.
            pc.AppendLine(@"IF OBJECT_ID('tempdb..#temp_pivot1') <> 0 DROP TABLE #temp_pivot1;
WITH sub AS
(
	SELECT a.depotid,a.depot_name,a.viptypeidname,a.people_nums_365,b.sizegroup
	FROM " + temp1 + @" a
	INNER JOIN "+ temp2 + @" b ON b.viptypeidname = CASE when ISNULL(a.viptypeidname,'')='' then '未知卡类型' else a.viptypeidname end
)
SELECT depotid,depot_name,viptypeidname");
            // For number = 3 this emits ',size1 AS gb1', ',size2 AS gb2' and ',size3 AS gb3', each
            // on its own line after viptypeidname.
            for (var i = 1; i <= number; i++)
            {
                pc.AppendLine(",size" + i + " AS gb" + i);
            }
            // The IN list below must name the same keys as the select list above. A sizegroup
            // value missing from the list is left out of the pivot, and a listed key with no rows
            // gives an all-NULL column.
            pc.AppendLine(@"
INTO #temp_pivot1
FROM sub a
PIVOT(SUM(people_nums_365) FOR sizegroup IN (");
            for (var j = 1; j <= number; j++)
            {
                if (j==1)
                {
                    pc.AppendLine("size" + j );
                }
                else
                {
                    pc.AppendLine(",size" + j);
                }
            }
            // This closes both the IN list and the PIVOT. The semicolon ends the statement so that
            // the next block's WITH can parse.
            pc.AppendLine(")) AS t1;");
            // The second block has the same shape as the first and pivots period buyers
            // (people_nums) into the byN columns of #temp_pivot2.
            pc.AppendLine(@"IF OBJECT_ID('tempdb..#temp_pivot2') <> 0 DROP TABLE #temp_pivot2;
WITH sub AS
(
	SELECT a.depotid,a.depot_name,a.viptypeidname,a.people_nums,b.sizegroup
	FROM " + temp1 + @" a
	INNER JOIN " + temp2 + @" b ON b.viptypeidname = CASE when ISNULL(a.viptypeidname,'')='' then '未知卡类型' else a.viptypeidname end
)
SELECT depotid,depot_name,viptypeidname");

            for (var j = 1; j <= number; j++)
            {
                pc.AppendLine(",size" + j + " AS by" + j);
            }
            pc.AppendLine(@"
INTO #temp_pivot2
FROM sub a
PIVOT(SUM(people_nums) FOR sizegroup IN (");
            for (var k = 1; k <= number; k++)
            {
                if (k==1)
                {
                    pc.AppendLine("size" + k + "");
                }
                else
                {
                    pc.AppendLine(",size" + k + "");
                }
            }
            pc.AppendLine(")) AS t1;");


            // The third block pivots people_hglv into hglN. SUM acts as a pick here, because the
            // base table from QueryData_Rises_Main is grouped by store and card type, so each cell
            // sums a single rate. This requires people_hglv to be numeric, as QueryData_Rises_Main
            // produces it.
            pc.AppendLine(@"IF OBJECT_ID('tempdb..#temp_pivot3') <> 0 DROP TABLE #temp_pivot3;
WITH sub AS
(
	SELECT a.depotid,a.depot_name,a.viptypeidname,a.people_hglv,b.sizegroup
	FROM " + temp1 + @" a
	INNER JOIN " + temp2 + @" b ON b.viptypeidname = CASE when ISNULL(a.viptypeidname,'')='' then '未知卡类型' else a.viptypeidname end
)
SELECT depotid,depot_name,viptypeidname");

            // The hglN aliases follow the same pattern. All three blocks must emit the same count
            // of keys, because sub, sub2 and sub3 later read gb1..gbN, by1..byN and hgl1..hglN.
            for (var j = 1; j <= number; j++)
            {
                pc.AppendLine(",size" + j + " AS hgl" + j );
            }
            pc.AppendLine(@"
INTO #temp_pivot3
FROM sub a
PIVOT(SUM(people_hglv) FOR sizegroup IN (");
            for (var k = 1; k <= number; k++)
            {
                if (k==1)
                {
                    pc.AppendLine("size" + k + "");
                }
                else
                {
                    pc.AppendLine(",size" + k + "");
                }
            }
            pc.AppendLine(")) AS t1;");
            // Per-store totals sum the pivoted columns with ISNULL, because PIVOT leaves NULL
            // where a store has no buyers for a card type.
            pc.AppendLine(@"
if object_id('tempdb.dbo.#temp_main')<>0 drop table #temp_main;
with sub as 
(
	select depotid,depot_name,sum(isnull(gb1,0)");
            // For each pivot row this adds gb1 through gbN with ISNULL and then sums those row
            // totals per store. The two rows (40, NULL) and (NULL, 80) give a gb_total of 120.
            for (int t = 2; t <= number; t++)
            {
                pc.AppendLine("+ isnull(gb" + t + ", 0)");
            }
            pc.AppendLine(") AS gb_total");
            // The per-size sums collapse the per-type rows into one row per store, so (40, NULL)
            // and (NULL, 80) become gb1 = 40 and gb2 = 80, with no NULL left for later sums.
            for (int t = 1; t <= number; t++)
            {
                pc.AppendLine(",sum(isnull(gb" + t + ",0)) as gb" + t + "");
            }
            pc.AppendLine(@"from #temp_pivot1 group by depotid,depot_name
),sub2 as 
(
	select depotid,depot_name,sum(isnull(by1,0)");
            // sub2 does the same collapse for the byN columns of #temp_pivot2.
            for (int s = 2; s <= number; s++)
            {
                pc.AppendLine("+ isnull(by" + s + ", 0)");
            }
            pc.AppendLine(") AS by_total");

            for (int s = 1; s <= number; s++)
            {
                pc.AppendLine(",sum(isnull(by" + s + ",0)) as by" + s + "");
            }
            pc.AppendLine(@"from #temp_pivot2 group by depotid,depot_name
)
,sub3 as 
(
	select depotid,depot_name,sum(isnull(hgl1,0)");
            // sub3 collapses the hglN rates the same way. Because each store has one row per type,
            // each hglN stays that store's single rate.
            for (int s = 2; s <= number; s++)
            {
                pc.AppendLine("+ isnull(hgl" + s + ", 0)");
            }
            pc.AppendLine(") AS hgl_total");

            for (int s = 1; s <= number; s++)
            {
                pc.AppendLine(",sum(isnull(hgl" + s + ",0)) as hgl" + s + "");
            }
            // hgl_total is recomputed from the store totals rather than by adding the per-type
            // rates. The rate is rounded to two places after the multiplication by 100. For
            // example, 30 / 120 gives 25.00, and 1 / 3 gives 33.33.
            pc.AppendLine(@"from #temp_pivot3 group by depotid,depot_name
)
select a.depotid,a.depot_name,sum(gb_total) as gb_total,sum(by_total) as by_total,
convert(decimal(18,2),(case when sum(gb_total)=0 then 0
      else
     convert(decimal(18,2),sum(by_total))/sum(gb_total)
 end)*100) as hgl_total
");
            // sub, sub2 and sub3 each hold one row per depotid and depot_name and are joined on
            // depotid, so each output sum covers one joined row. The overall rate divides the
            // store's total period buyers by its total 365-day buyers and returns 0 when gb_total
            // is 0.
            for (int t = 1; t <= number; t++)
            {
                // For number = 2 this yields gb1, by1, hgl1, gb2, by2, hgl2 after the three
                // totals.
                pc.AppendLine(",sum(a.gb" + t + ") AS gb" + t + ",sum(b.by" + t + ") AS by" + t + ",sum(c.hgl" + t + ") AS hgl" + t + "");
            }
            // The output column order is depotid, depot_name, gb_total, by_total, hgl_total,
            // followed by gb, by and hgl for each size. QueryData_Rises_PivotSum appends its total
            // row with UNION ALL by position, so this order must match there.
            pc.AppendLine(@" INTO @@temptable
from sub a
inner join sub2 b on a.depotid=b.depotid 
inner join sub3 c on a.depotid=c.depotid 
group by a.depotid,a.depot_name
order by  a.depotid,a.depot_name
");


            // The same two dates are bound as in the other builders. The pivot text itself has no
            // date parameters, because the dates were applied when QueryData_Rises_Main built the
            // base table.
            pc.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
            // QueryData_Rises_PivotSum takes a table of this shape as temp3 and relies on its
            // column order.
            return pc.TableName;
        }

        /// <summary>
        /// Appends a grand-total row to the pivot result in temp3. The row is labelled 'z合计' with
        /// an empty depotid. Each hglN and the overall rate are recomputed from the summed counts,
        /// with the same zero guard and two-place rounding, rather than by adding the store rates.
        /// number must equal the value used to build temp3, or the UNION ALL column counts differ.
        /// </summary>
        public string QueryData_Rises_PivotSum(DbReport db, string temp3,int number, CloudParamEntity p)
        {
            // No store filters are added. The text reads only temp3 and its own #temp_sum.
            SqlBuilderEntity pc = new SqlBuilderEntity(db);
            // #temp_sum is a single row of sums over all store rows of temp3. With no store rows
            // every sum is NULL, and so are the rates, so the total row carries NULLs.
            pc.AppendLine(@"
if object_id('tempdb..#temp_sum')<>0 drop table #temp_sum
select sum(gb1");
            // gb_sum adds gb1 through gbN inside one SUM without ISNULL. This relies on temp3
            // holding no NULL in those columns, which is true for a table from
            // QueryData_Rises_Pivot because it summed ISNULL values. A row with a NULL in any gb
            // column would drop out of gb_sum.
            for (int t = 2; t <= number; t++)
            {
                pc.AppendLine("+gb" + t + "");
            }
            pc.AppendLine(") AS gb_sum,sum(by1");
            for (int t = 2; t <= number; t++)
            {
                pc.AppendLine("+by" + t + "");
            }
            pc.AppendLine(") AS by_sum");
            // The per-size sums list all gb columns first and then all by columns, so the column
            // order of #temp_sum differs from temp3. The union below therefore picks them by name,
            // in temp3's order.
            for (int t = 1; t <= number; t++)
            {
                pc.AppendLine(",sum(gb"+t+") as gb" + t);
            }

            for (int t = 1; t <= number; t++)
            {
                pc.AppendLine(",sum(by" + t + ") as by" + t);
            }


            for (int t = 1; t <= number; t++)
            {
                // Each per-size rate is recomputed from summed counts. A gb1 total of 200 across
                // stores with a by1 total of 50 gives 25.00, whereas adding store rates of 25.00
                // and 50.00 would give 75.00.
                pc.AppendLine(@",convert(decimal(18,2),(case when sum(gb" + t + @")=0 then 0
          else
         convert(decimal(18, 2), sum(by" + t + @")) / sum(gb" + t + @")
     end)*100) as hgl" + t);
            }
            // temp3 is concatenated into the text, so it must name an existing table with the
            // pivot's columns.
            pc.AppendLine("into #temp_sum from " + temp3 );

            // xhao is ordered by getdate(), which is the same for every row. The numbering
            // therefore follows whatever order the union returns and does not guarantee that the
            // total row comes last.
            pc.AppendLine(@"
select ROW_NUMBER()OVER(ORDER BY getdate()) as xhao,*  
INTO @@temptable 
from (
    select * from " + temp3 + @"
    union all
    select '' as depotid,'z合计' as depot_name,gb_sum,by_sum,
    convert(decimal(18,2),(case when gb_sum=0 then 0
          else
         convert(decimal(18, 2), by_sum) / gb_sum
     end)*100) as hgl_sums");
            // For each size the total row lists gb, by and hgl in the same interleaved order as
            // temp3, so the UNION ALL lines up by position. The result takes its column names from
            // the first query, so the total rate appears under hgl_total and the alias hgl_sums is
            // not kept.
            for (int t = 1; t <= number; t++)
            {
                pc.AppendLine(@",gb" + t + @",by" + t + @",hgl" + t);
            }
            // The derived table needs the alias a so that the outer SELECT can number its rows.
            pc.AppendLine("from #temp_sum ) as a");

            pc.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
            // The total row is identified by depot_name 'z合计' and an empty depotid, not by its
            // xhao.
            return pc.TableName;

        }
        //销售促活占比分析--END



        public string GetStyleInfo4(DbReport db, CloudParamEntity p)
        {
            // Same batch as QueryData_Rises_Main, except that people_hglv becomes display text
            // such as '25.00%'. This table is meant for direct display and cannot feed the pivot
            // builders, which SUM that column.
            SqlBuilderEntity pc = new SqlBuilderEntity(db);
            //根据人员权限获取权限仓店
            pc.AddPowerDepot(p);

            // The shared steps are separate copies of QueryData_Rises_Main's script, so a change
            // there has to be repeated here. people_hglv is built as text: 12 out of 48 gives
            // '25.00%', and a zero people_nums_365 gives '0.00%'.
            pc.Sql.AppendLine(@"   
--declare @filter_begdate datetime ,@filter_enddate datetime ,@userid varchar(4)
--set @filter_begdate='2019-07-01 00:00:00.000'
--set @filter_enddate='2019-10-30 23:59:59.998'
--set @userid='1001'


--if object_id('tempdb.dbo.#dpt')<>0 drop table #dpt;
--         CREATE TABLE #dpt
--         (
--                id bigint
--         )
--         INSERT INTO #dpt( id )
--         EXEC TC_PROC_GetPower @Userid, 'DPT'


--查询VIP消费时间段内的会员消费
if object_id('tempdb.dbo.#tmptiem_retail')<>0 
drop table #tmptiem_retail;
select 
b.depot_id,
b.vipuser_id,
b.viptype_id,
b.id as retail_id,
b.code as retailid,
sum(a.nums) as retailnums ,
sum(a.j_price*a.nums) as jpsums,
sum(a.x_price*a.nums) as xpsums,
sum(a.s_price*a.nums) as spsums,
sum(a.fcalcprice*a.nums) as fcalsums,
sum(a.j_cost*a.nums) as jcostsums
into #tmptiem_retail
from u_retailsub a (NOLOCK) 
inner join u_retail b (NOLOCK) on a.code=b.id
inner join #dpt dpt on b.depot_id=dpt.id
where
	b.sure>=1 and isnull(b.viptype_id,'')!=''  and 
	b.sure_date between @filter_begdate  and @filter_enddate
group by b.depot_id,b.id,b.code,
b.vipuser_id,
b.viptype_id

--查询选择结束日期前365天的会员消费
if object_id('tempdb.dbo.#tmptiem_retail_365')<>0 
drop table #tmptiem_retail_365;
select 
b.depot_id,
b.vipuser_id,
b.viptype_id,
b.id as retail_id,
b.code as retailid,
sum(a.nums) as retailnums ,
sum(a.j_price*a.nums) as jpsums,
sum(a.x_price*a.nums) as xpsums,
sum(a.s_price*a.nums) as spsums,
sum(a.fcalcprice*a.nums) as fcalsums,
sum(a.j_cost*a.nums) as jcostsums
into #tmptiem_retail_365
from u_retailsub a  (NOLOCK) 
inner join u_retail b (NOLOCK) on a.code=b.id
inner join #dpt dpt on b.depot_id=dpt.id
where
	b.sure>=1 and isnull(b.viptype_id,'')!=''  and 
	b.sure_date between DATEADD(dd,-365,@filter_enddate)  and @filter_enddate
group by b.depot_id,b.id,b.code,
b.vipuser_id,
b.viptype_id

--时间段内的卡情况
if object_id('tempdb.dbo.#tmptiem_retailsub')<>0 
drop table #tmptiem_retailsub;
select 
a.depot_id,
b.code as viptypecode,
b.name as viptypename,
count(distinct vipuser_id) as people_nums,
count(distinct retail_id) as retail_nums,
sum(retailnums)as retailnums,
sum(jpsums)as jpsums,
sum(xpsums)as xpsums,
sum(spsums)as spsums,
sum(fcalsums)as fcalsums,
sum(jcostsums)as jcostsums
into #tmptiem_retailsub
from #tmptiem_retail a 
inner join vip_type b on a.viptype_id=b.id  
group by a.depot_id,b.code, b.name 
order by  a.depot_id,b.code

--结束日期前365天卡类型情况
if object_id('tempdb.dbo.#tmptiem_retail_365sub')<>0 
drop table #tmptiem_retail_365sub;
select 
a.depot_id,
b.code as viptypecode,
b.name as viptypename,
count(distinct vipuser_id) as people_nums,
count(distinct retail_id) as retail_nums,
sum(retailnums)as retailnums,
sum(jpsums)as jpsums,
sum(xpsums)as xpsums,
sum(spsums)as spsums,
sum(fcalsums)as fcalsums,
sum(jcostsums)as jcostsums
into #tmptiem_retail_365sub
from #tmptiem_retail_365 a 
inner join vip_type b on a.viptype_id=b.id 
group by a.depot_id,b.code, b.name 
order by b.code

--当月和结算日期前365天数据汇总
if object_id('tempdb.dbo.#tmptiem_retail_hz')<>0 
drop table #tmptiem_retail_hz;
select 
	depot_id,viptypecode,viptypename,
	sum(people_nums)  as people_nums,
	sum(retail_nums)  as retail_nums,
	sum(retailnums)  as retailnums,
	sum(jpsums)  as jpsums,
	sum(xpsums)  as xpsums,
	sum(spsums)  as spsums,
	sum(fcalsums)  as fcalsums,
	sum(jcostsums)  as jcostsums,
	sum(people_nums_365)  as people_nums_365,
	sum(retail_nums_365)  as retail_nums_365,
	sum(retailnums_365)  as retailnums_365,
	sum(jpsums_365)  as jpsums_365,
	sum(xpsums_365)  as xpsums_365,
	sum(spsums_365)  as spsums_365,
	sum(fcalsums_365)  as fcalsums_365,
	sum(jcostsums_365)  as jcostsums_365
	into #tmptiem_retail_hz
from (
select 
	depot_id,viptypecode,viptypename,
	people_nums,retail_nums,retailnums,jpsums,xpsums,spsums,fcalsums,jcostsums, 
    0 as people_nums_365, 0 as retail_nums_365, 0 as retailnums_365, 0 as jpsums_365,
	0 as xpsums_365, 0 as spsums_365, 0 as fcalsums_365, 0 as jcostsums_365
from #tmptiem_retailsub
union all 
select 
	depot_id,viptypecode,viptypename,
	0 as people_nums,0 as retail_nums,0 as retailnums,0 as jpsums,0 as xpsums,0 as  spsums,0 as fcalsums,0 as jcostsums,
	people_nums as people_nums_365,retail_nums as retail_nums_365,retailnums as retailnums_365,
	jpsums as jpsums_365,xpsums as xpsums_365,spsums as spsums_365,fcalsums as fcalsums_365,jcostsums as jcostsums_365
 from #tmptiem_retail_365sub
)aa
group by depot_id,viptypecode,viptypename

--生成报表格式
if object_id('tempdb.dbo.#tmptiem_retail_hzsub')<>0 
drop table #tmptiem_retail_hzsub;
select 
b.depotid,b.s_name as depot_name,
a.viptypecode,a.viptypename,
rtrim(ltrim(a.viptypecode))+'-'+rtrim(ltrim(a.viptypename)) as viptypeidname,
a.people_nums,a.people_nums_365,
(Convert(varchar(100),(Convert(decimal(18,2),
	  ( 
	 case when isnull(a.people_nums_365,'')!=0
	      then convert(numeric(18,6),a.people_nums)/a.people_nums_365
		  when isnull(a.people_nums_365,'')=0
		  then 0
		  end 	 
	 )*100)))+'%' )as people_hglv 
into #tmptiem_retail_hzsub
from #tmptiem_retail_hz a 
inner join  b_depot b on a.depot_id=b.id
order by b.depotid,a.viptypecode

--生成小计和总计
select depotid,depot_name,viptypeidname,people_nums,people_nums_365,people_hglv
INTO @@temptable
from #tmptiem_retail_hzsub
                         
");
            // The dates work as in QueryData_Rises_Main. filter_begdate bounds the period
            // numerator, and filter_enddate ends both windows.
            pc.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
            // The result has the same six columns as QueryData_Rises_Main and differs only in the
            // text type of people_hglv.
            return pc.TableName;
        }
    }
}
