/*
 * Builds one SQL Server batch for a depot stock-movement day report over a period that ends on the
 * report day. Document lines up to the end date are totalled into #tablesub, and shipments still
 * unreceived at that date go into #ztsub. These feed a series of inserts into #tab, one section
 * per no_order code. The sections run from opening stock, through inbound and outbound business by
 * counterpart depot, retail, discount, stocktake difference and in-transit stock, to closing
 * stock. Depot codes and names are then filled in and the rows are written INTO @@temptable.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    public class DADepotGetPayStockDayReport
    {
        /// <summary>
        /// Sections in #tab: 01 period opening stock and 02 day opening stock, with the date text
        /// in setdepot_name. 03 pairs shipments (c) with returns (f) and in-transit 1001; 04 pairs
        /// same-area receipts (e) with sends (d) and 1002; 05 pairs cross-area receipts (i) with
        /// sends (h) and 1003. 06 is retail at sale price, 07 is discount and stocktake difference
        /// (j), 08 is total in transit and 09 is closing stock. Day columns count only sure_date
        /// equal to the end date; period columns count everything from the begin date.
        /// </summary>
        public string GetDepotRetail(DbReport db, CloudParamEntity p)
        {
            //查询
            SqlBuilderEntity s = new SqlBuilderEntity(db);

            // Users other than the management portal get #dpt from AddPowerDepot. For the
            // management portal, #dpt is rebuilt to hold just the depot whose id is passed as
            // @depot_id, which Execute fills from p.Depot_Id.
            if (p.UserType != EnumUserType.管理门户)
                s.AddPowerDepot(p);
            else
                s.AppendLine(@"
if object_id('tempdb.dbo.#dpt')<>0 drop table #dpt;
select id into #dpt from b_depot where id=@depot_id");

            // #sty limits the styles and is joined by every aggregate below, so it must exist
            // before the batch reaches them.
            s.AddPowerStyle(p);


            // Dates are held as 10-character strings, so a longer parameter is cut to ten
            // characters. #tablesub groups sa_f22_djview by document type, date and depots,
            // summing nums, jxcnums, and amounts at x_price and at s_price. #ztsub holds, per
            // sending depot, u_sell (1001), u_move (1002) and u_msell (1003) lines sent by the end
            // date but not received by it. In sections 03 to 05, cc joins only to aa's depot, so
            // in-transit totals for a depot with no aa row form a row of their own. The isnull
            // chains pick whichever side's depot id exists.
            s.AppendLine(@"DECLARE @begintime varchar(10),@endtime varchar(10)
SET @begintime = @filter_begdate
SET @endtime = @filter_enddate

if object_id('tempdb..#tab')<>0 drop table #tab;
create table #tab(
    no_order varchar(10), --排序
	xuhao int identity(1,1),		--序号
	add_business varchar(32),		--增库业务
	setdepot_id bigint,				--发货店id
	setdepotid varchar(50),			--发货店编号
	setdepot_name varchar(50),		--发货店铺
	day_add_nums int,				--本日增数
	day_add_sums numeric(18,6),		--本日增额
	bq_add_nums int,				--本期增数
	bq_add_sums numeric(18,6),		--本期增额
	zt_nums int,					--在途数量
	zt_sums numeric(18,6),			--在途金额
	cut_business varchar(32),		--减库业务
	depot_id bigint,				--收货店id
	depotid varchar(50),			--收货店编号
	depot_name varchar(50),			--收货店铺
	day_cut_nums int,				--本日减数
	day_cut_sums numeric(18,6),		--本日减额
	bq_cut_nums int,				--本期减数
	bq_cut_sums numeric(18,6)		--本期减额
);

--初始化业务
if object_id('tempdb..#tablesub')<>0 drop table #tablesub;
select a.dtype,a.dt_name,a.sure_date,a.depot_id,a.setdepot_id,a.getdepot_id,sum(a.nums) as nums,sum(a.jxcnums) as jxcnums,
	sum(a.nums*e.x_price) as xpsums,sum(a.jxcnums*e.x_price) as jxcxpsums,sum(a.nums*a.s_price) as spsums 
into #tablesub 
from dbo.sa_f22_djview a
inner join #dpt b on a.depot_id=b.id
inner join b_clothing c on a.clothing_id=c.id
inner join #sty d on c.style_id=d.id
inner join b_style e on e.id=d.id
where a.sure_date <= @endtime
group by a.dtype,a.dt_name,a.sure_date,a.depot_id,a.setdepot_id,a.getdepot_id;

if object_id('tempdb..#ztsub')<>0 drop table #ztsub;
select 1001 as dtype,a.setdepot_id,sum(b.nums) as nums,sum(b.nums*f.x_price) as xpsums
	into #ztsub 
from u_sell a
inner join u_sellsub b on a.id=b.code
inner join #dpt c on a.depot_id=c.id
inner join b_clothing d on b.clothing_id=d.id
inner join #sty e on d.style_id=e.id 
inner join b_style f on f.id=e.id
where isnull(a.sure,0)>0 and a.sure_date <= @endtime
	  and ((isnull(a.get_sure,0)>0 and a.getsure_date > @endtime)	or isnull(a.get_sure,0)=0)
group by a.setdepot_id;	

insert into #ztsub
select 1002 as dtype,a.setdepot_id,sum(b.nums) as nums,sum(b.nums*f.x_price) as xpsums
from dbo.u_move a
inner join u_movesub b on a.id=b.code
inner join #dpt c on a.depot_id=c.id
inner join b_clothing d on b.clothing_id=d.id
inner join #sty e on d.style_id=e.id 
inner join b_style f on f.id=e.id
where isnull(a.sure,0)>0 and a.sure_date <= @endtime
	  and ((isnull(a.get_sure,0)>0 and a.getsure_date > @endtime) or isnull(a.get_sure,0)=0)
group by a.setdepot_id;	

insert into #ztsub
select 1003 as dtype,a.setdepot_id,sum(b.nums) as nums,sum(b.nums*f.x_price) as xpsums
from dbo.u_msell a
inner join u_msellsub b on a.id=b.code
inner join #dpt c on a.depot_id=c.id
inner join b_clothing d on b.clothing_id=d.id
inner join #sty e on d.style_id=e.id 
inner join b_style f on f.id=e.id
where isnull(a.sure,0)>0 and a.sure_date <= @endtime
	and ((isnull(a.get_sure,0)>0 and a.getsure_date > @endtime) or isnull(a.get_sure,0)=0)
group by a.setdepot_id;			

--计算期初库存、日初库存
insert into #tab(no_order,add_business,setdepot_name,bq_add_nums,bq_add_sums)
select '01' as no_order,'期初库存',@begintime,sum(jxcnums),sum(jxcxpsums)
from #tablesub where sure_date < @begintime;

insert into #tab(no_order,add_business,setdepot_name,day_add_nums,day_add_sums)
select '02' as no_order,'日初库存',@endtime,sum(jxcnums),sum(jxcxpsums)
from #tablesub where sure_date < @endtime;

--计算c发货收货 f退货发货
insert into #tab(no_order,add_business,setdepot_id,bq_add_nums,bq_add_sums,day_add_nums,day_add_sums,cut_business,depot_id,bq_cut_nums,bq_cut_sums,
		day_cut_nums,day_cut_sums,zt_nums,zt_sums)
select '03' as no_order,isnull(aa.业务类型,'发货收货'),isnull(aa.setdepot_id,isnull(bb.getdepot_id,cc.setdepot_id)),aa.nums,aa.xpsums,aa.brnums,aa.brxpsums,
		isnull(bb.业务类型,'店铺退仓'),isnull(bb.getdepot_id,isnull(aa.setdepot_id,cc.setdepot_id)),bb.nums,bb.xpsums,bb.brnums,bb.brxpsums,
		cc.nums,cc.xpsums
from (
	select '发货收货' as 业务类型,setdepot_id,sum(nums) as nums,sum(xpsums) as xpsums,
		sum(case sure_date when @endtime then nums end) as brnums,
		sum(case sure_date when @endtime then xpsums end) as brxpsums
	from #tablesub 
	where dtype='c' and sure_date >= @begintime 
	group by setdepot_id
	) aa
full join 
(
	select '店铺退仓' as 业务类型,getdepot_id,sum(nums) as nums,sum(xpsums) as xpsums,
		sum(case sure_date when @endtime then nums end) as brnums,
		sum(case sure_date when @endtime then xpsums end) as brxpsums	 
	from #tablesub 
	where dtype='f' and sure_date >= @begintime
	group by getdepot_id 
	) bb on aa.setdepot_id=bb.getdepot_id
full join
(
	select '发货收货' as 业务类型,setdepot_id,nums,xpsums
	from #ztsub where dtype=1001
	) cc on aa.setdepot_id=cc.setdepot_id;	

--计算e同区调收 d同区调发
insert into #tab(no_order,add_business,setdepot_id,bq_add_nums,bq_add_sums,day_add_nums,day_add_sums,cut_business,depot_id,bq_cut_nums,bq_cut_sums,day_cut_nums,day_cut_sums
	,zt_nums,zt_sums)
select '04' as no_order,isnull(aa.业务类型,'同区调收'),isnull(aa.setdepot_id,isnull(bb.getdepot_id,cc.setdepot_id)),aa.nums,aa.xpsums,aa.brnums,aa.brxpsums,
		isnull(bb.业务类型,'同区调发'),isnull(bb.getdepot_id,isnull(aa.setdepot_id,cc.setdepot_id)),bb.nums,bb.xpsums,bb.brnums,bb.brxpsums,
		cc.nums,cc.xpsums
from (
	select '同区调收' as 业务类型,setdepot_id,sum(nums) as nums,sum(xpsums) as xpsums,
		sum(case sure_date when @endtime then nums end) as brnums,
		sum(case sure_date when @endtime then xpsums end) as brxpsums
	from #tablesub 
	where dtype='e' and sure_date >= @begintime 
	group by setdepot_id
	) aa
full join 
(
	select '同区调发' as 业务类型,getdepot_id,sum(nums) as nums,sum(xpsums) as xpsums,
		sum(case sure_date when @endtime then nums end) as brnums,
		sum(case sure_date when @endtime then xpsums end) as brxpsums	 
	from #tablesub 
	where dtype='d' and sure_date >= @begintime
	group by getdepot_id 
	) bb on aa.setdepot_id=bb.getdepot_id
full join
(
	select '同区调收' as 业务类型,setdepot_id,nums,xpsums
	from #ztsub where dtype=1002
	) cc on aa.setdepot_id=cc.setdepot_id;		

--计算i.跨区收货与h.跨区发货
insert into #tab(no_order,add_business,setdepot_id,bq_add_nums,bq_add_sums,day_add_nums,day_add_sums,cut_business,depot_id,bq_cut_nums,bq_cut_sums,day_cut_nums,day_cut_sums
	,zt_nums,zt_sums)
select '05' as no_order,isnull(aa.业务类型,'调收跨区'),isnull(aa.setdepot_id,isnull(bb.getdepot_id,cc.setdepot_id)),aa.nums,aa.xpsums,aa.brnums,aa.brxpsums,
		isnull(bb.业务类型,'调发跨区'),isnull(bb.getdepot_id,isnull(aa.setdepot_id,cc.setdepot_id)),bb.nums,bb.xpsums,bb.brnums,bb.brxpsums,
		cc.nums,cc.xpsums
from (
	select '调收跨区' as 业务类型,setdepot_id,sum(nums) as nums,sum(xpsums) as xpsums,
		sum(case sure_date when @endtime then nums end) as brnums,
		sum(case sure_date when @endtime then xpsums end) as brxpsums
	from #tablesub 
	where dtype='i' and sure_date >= @begintime 
	group by setdepot_id
	) aa
full join 
(
	select '调发跨区' as 业务类型,getdepot_id,sum(nums) as nums,sum(xpsums) as xpsums,
		sum(case sure_date when @endtime then nums end) as brnums,
		sum(case sure_date when @endtime then xpsums end) as brxpsums	 
	from #tablesub 
	where dtype='h' and sure_date >= @begintime
	group by getdepot_id 
	) bb on aa.setdepot_id=bb.getdepot_id
full join
(
	select '调收跨区' as 业务类型,setdepot_id,nums,xpsums
	from #ztsub where dtype=1003
) cc on aa.setdepot_id=cc.setdepot_id;				

--计算k.零售数量
insert into #tab(no_order,cut_business,depot_name,bq_cut_nums,bq_cut_sums,day_cut_nums,day_cut_sums)
select  '06' as no_order,'店铺零售' as 业务类型,'收银',sum(nums) as nums,sum(spsums) as xpsums,
		sum(case sure_date when @endtime then nums end) as brnums,
		sum(case sure_date when @endtime then spsums end) as brxpsums  
from #tablesub 
where dtype='k' and sure_date >= @begintime;

insert into #tab(no_order,cut_business,depot_name,bq_cut_nums,bq_cut_sums,day_cut_nums,day_cut_sums)
select '07' as no_order,'店铺零售' as 业务类型,'折扣',null as nums,sum(isnull(xpsums,0)-isnull(spsums,0)) as xpsums,
		null as brnums,
		sum(case sure_date when @endtime then isnull(xpsums,0)-isnull(spsums,0) end) as brxpsums  
from #tablesub 
where dtype='k' and sure_date >= @begintime;

--计算j.盘点差异
insert into #tab(no_order,cut_business,depot_name,bq_cut_nums,bq_cut_sums)
select '07' as no_order,isnull(bb.业务类型,'店铺盘点'),'盘差',bb.nums,bb.xpsums
from (
	select '店铺盘点' as 业务类型,sum(nums) as nums,sum(xpsums) as xpsums  
	from #tablesub 
	where dtype='j' and sure_date >= @begintime
) bb;

--计算在途
insert into #tab(no_order,cut_business,depot_name,bq_cut_nums,bq_cut_sums)
select '08' as no_order,'在途库存',@endtime,sum(nums),sum(xpsums) from #ztsub;

--计算期末库存
insert into #tab(no_order,cut_business,depot_name,bq_cut_nums,bq_cut_sums)
select '09' as no_order,'期末库存',@endtime,sum(jxcnums),sum(jxcxpsums) from #tablesub;

--以下计算在途
update a set setdepotid=b.depotid,a.setdepot_name=b.s_name from #tab a,b_depot b where a.setdepot_id=b.id;
update a set depotid=b.depotid,a.depot_name=b.s_name from #tab a,b_depot b where a.depot_id=b.id;

--返回结果
select xuhao,add_business,setdepot_name,day_add_nums,day_add_sums,bq_add_nums,bq_add_sums,zt_nums,zt_sums,
       cut_business,depot_name,day_cut_nums,day_cut_sums,bq_cut_nums,bq_cut_sums
INTO @@temptable
FROM #tab
order by no_order,setdepotid,setdepot_name;");

            // Runs the batch with depot_id, which only the management-portal #dpt uses, and the
            // two dates. xuhao comes from the identity column in insert order, so it follows the
            // insert sequence rather than the final ORDER BY. The closing updates replace
            // setdepot_name and depot_name with b_depot names wherever an id is set, which leaves
            // the date text in rows 01, 02, 08 and 09.
            s.Execute(new
            {
                depot_id = p.Depot_Id,
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value,
            });
            // Returns the builder's TableName, not the rows themselves.
            return s.TableName;
        }
    }
}
