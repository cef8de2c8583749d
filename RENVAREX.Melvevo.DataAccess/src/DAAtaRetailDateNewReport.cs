/*
 * Produces a retail sales report as one parameterised T-SQL batch and returns its result sets as a
 * DataSet. The batch puts each selected store into a class, an area manager and a group: closed if
 * it has a sale end date, old if its sale start is more than 365 days ago, otherwise new. It
 * crosses those groups with every style target category and fills today's sales, period sales, the
 * same period a year earlier, a comparison period, and base and stretch targets. It then derives
 * growth and achievement percentages and per-group totals. Finally it builds a dynamic pivot with
 * one column set per category, unioning detail, area, class, old-store and grand-total rows.
 */
using System.Data;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Melvevo.DataAccess
{
    /// <summary>
    /// Data access for the retail daily and period sales report, grouped by store class, area
    /// manager and new/old/closed store, with one column set per style target category.
    /// </summary>
    public class DAAtaRetailDateNewReport
    {
        /// <summary>
        /// Builds the whole report as one T-SQL batch and runs it with parameters taken from the
        /// JSON in param.Data. The returned DataSet holds the header list table followed by the
        /// report table.
        /// </summary>
        public DataSet GetReport(DbReport db, CloudParamEntity param, DbObject data)
        {
            // One builder carries the whole batch, and QueryDataSet below sends it with the
            // parameters, so every temp table and the final exec run in one session. Each rate in
            // the script is a ratio with a zero guard. For example, period sales of 1500 against
            // 1000 a year earlier give (1500-1000)/1000 = 0.5, shown as '50%'. A zero denominator
            // yields '0%' instead of an error, and the closed-store delete relies on that text
            // when @dptclosestate > 0. Line amounts use fcalcsums when @pricetype > 1, otherwise
            // s_price times nums.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // The store scope of every figure comes from joins on #dpt. The store list
            // #tempdptlist is built from it, dropping depots whose d_type is 0 or 1, and every
            // sales and target query inner-joins that list. A store missing there therefore adds
            // nothing to any row. A store with no sale start date counts as new, because its start
            // falls back to getdate() and the day difference is 0.
            sql.AddPowerDepot(param);
            // #sty sets both the category columns and the sales lines counted, since each sales
            // query inner-joins it on style_id. Target rows from u_targetdptset are not filtered
            // by style. They reach the report only when their tar_type equals a listed category,
            // because the updates write into existing grid rows and never add new ones. The same
            // holds for any sales category absent from #tempst_mbype.
            sql.AddPowerStyle(param);
            // The json values feed only the query parameters below. Each key read there must be
            // present in param.Data.
            var json = JsonHelper.JsonToDbObject(param.Data);
            // The script reads the temp tables #dpt and #sty, so they must exist in this session
            // before it runs. The two Add calls above come first for that reason. It returns two
            // result sets: first the header list of target categories, closed by a '合计' entry with
            // show order 999999 so it always sorts last; then the pivoted report.
            sql.Append(@"--	DECLARE 
--	@begdate VARCHAR(10),--累销开始 
--	@enddate VARCHAR(10),--累销结束
--	@saledate VARCHAR(10),--日销
--	@pricetype INT,--价格类型
--	@mb_sdate VARCHAR(10),--销售目标开始
--	@mb_edate VARCHAR(10), --销售目标结束
--	@up_month_beg VARCHAR(10), -- 上月同销开始
--	@up_month_end VARCHAR(10),
--	@dptclosestate INT ; --【闭店】的日销,累销,同销,目标,若均无记录,则报表才不显示：0 不判断，1 判断

--	SELECT @begdate='2019-11-07',@enddate='2019-11-14',@saledate='2019-11-14',@pricetype=0,
--		   @mb_sdate='2019-11-07',@mb_edate='2019-11-14',
--		   @dptclosestate=0,@up_month_beg='2018-08-04',@up_month_end = '2019-09-04';

--if object_id('tempdb.dbo.#sty')<>0 drop table #sty;--当前用户所选款
--if object_id('tempdb.dbo.#dpt')<>0 drop table #dpt;--当前用户所选店

--	--选款，选店 
--SELECT id into #dpt from f100_power.dbo.power_dpt1001 where selection=1 and access = 1;  
--select id into #sty from f100_power.dbo.power_sty1001 where selection=1 and access = 1;



	----if object_id('tempdb..#tempColumn')<>0 drop table #tempColumn;--表头字段列表

	if object_id('tempdb..#temp_dtpnewold')<>0 drop table #temp_dtpnewold;--新旧店铺类别
	if object_id('tempdb..#tempst_mbype')<>0 drop table #tempst_mbype;--款式目标类别

	if object_id('tempdb..#tempdptlist')<>0 drop table #tempdptlist;--店铺：店铺分级,专员分区,新店/老店 的类型明细
	if object_id('tempdb..#tempdpttypelist')<>0 drop table #tempdpttypelist;--店铺：按店铺分级,专员分区,新店/老店 的类型汇总
	if object_id('tempdb..#tempdptsub')<>0 drop table #tempdptsub;--店铺：按店铺分级,专员分区,新店/老店 的类型汇总

	if object_id('tempdb..#tempretailtodaylist')<>0 drop table #tempretailtodaylist;--今日销售
	if object_id('tempdb..#tempretailtodaysum')<>0 drop table #tempretailtodaysum;--今日销售按类型汇总

	if object_id('tempdb..#tempretailtimelist')<>0 drop table #tempretailtimelist;--时间段销售
	if object_id('tempdb..#tempretailtimesum')<>0 drop table #tempretailtimesum;--时间段销售按类型汇总

	if object_id('tempdb..#tempretaillastyearlist')<>0 drop table #tempretaillastyearlist;--去年同期销售
	if object_id('tempdb..#tempretaillastyearsum')<>0 drop table #tempretaillastyearsum;--去年同期销售按类型汇总 
 
	if object_id('tempdb..#temptargetlist')<>0 drop table #temptargetlist;--时间段内的争取目标金额
	if object_id('tempdb..#temptargetsum')<>0 drop table #temptargetsum;--时间段内的争取目标金额按类型汇总

	if object_id('tempdb..#tempretaillist')<>0 drop table #tempretaillist;--按类型获取的销售明细
	if object_id('tempdb..#tempretaillistxj')<>0 drop table #tempretaillistxj;--按类型获取的销售明细小计

	if object_id('tempdb..#tempretailupmonthlist')<>0 drop table #tempretailupmonthlist;--上月同期
	if object_id('tempdb..#tempretailupmonthsum')<>0 drop table #tempretailupmonthsum;--上月同期销售按类型汇总

	--字段列
	--create table #tempColumn  
	--(
	--  [id] int IDENTITY (1, 1) NOT NULL ,
	--  ColumnName varchar(50),        
	--  Caption varchar(50),                
	--  Width int default 80,              
	--  GroupName varchar(100),
	--  SummaryType INT DEFAULT(6)
	--);

	/*
	SummaryType:
	Sum = 0,
	Min = 1,
	Max = 2,
	Count = 3,
	Average = 4,
	Custom = 5,
	None = 6
	*/


	--insert into #tempColumn(ColumnName,Caption,Width) values('st_depotclassify','店铺类型',100);
	--insert into #tempColumn(ColumnName,Caption,Width) values('st_commissioner','区域负责人',100);
	--insert into #tempColumn(ColumnName,Caption,Width) values('new_old_dptdesc','新店/老店合计',100);

	--新旧店铺类别
	select * into #temp_dtpnewold
	from 
	(
	select '新店' as new_old_dptdesc,1 as new_old_dpttype
	union all
	select '老店' as new_old_dptdesc,2 as new_old_dpttype
	union all
	select '闭店' as new_old_dptdesc,3 as new_old_dpttype 
	) a

	--款式目标类别
	select
		(case when isnull(b.[st_mbtype],'未知目标类别') !='' then isnull(b.[st_mbtype],'未知目标类别') else '未知目标类别' end) as st_mbtype,
		max(isnull(c.[showorder],0)) as sty_showorder
	into #tempst_mbype
	from 
		#sty a
		inner join [dbo].[b_style] b on a.[id]=b.[id]
		left join [dbo].[b_looksub] c on b.st_mbtype=c.[name] and c.[code]='1035'
	where 1=1
	and isnull(b.[st_mbtype],'未知目标类别') !=''
	group by isnull(b.[st_mbtype],'未知目标类别')
	order by max(isnull(c.[showorder],0));

	--select * from #tempst_mbype;
	--return;

	--店铺类型明细：店铺分级,专员分区,新店/老店/闭店
select
	b.[id],
	a.[depotid],
	a.[s_name],
    (case when isnull(a.[st_depotclassify],'未知店铺类型') !='' then isnull(a.[st_depotclassify],'未知店铺类型') else '未知店铺类型' end) as st_depotclassify,--店铺分级
    isnull(c.[showorder],0) as dpt_showorder,
    (case when isnull(a.[st_commissioner],'未知负责人') !='' then isnull(a.[st_commissioner],'未知负责人') else '未知负责人' end) as st_commissioner,--专员分区
    isnull(d.[showorder],0) as comm_showorder,
    (case when isnull(a.[st_sale_enddate],'')!='' then '闭店' else (case when datediff(dd,isnull(a.[st_sale_begdate],getdate()),getdate()) >365 then '老店' else '新店' end) end) as new_old_dptdesc,
    (case when isnull(a.[st_sale_enddate],'')!='' then 3 else (case when datediff(dd,isnull(a.[st_sale_begdate],getdate()),getdate()) >365 then 2 else 1 end) end) as new_old_dpttype,
    --a.[st_sale_begdate]
    isnull(a.[st_sale_begdate],getdate()) as st_sale_begdate
into #tempdptlist
	from
		#dpt b 
		inner join [dbo].[b_depot] a on b.[id]=a.[id]	
		left join [dbo].[b_looksub] c on a.[st_depotclassify]=c.[name] and c.[code]='2008'
		left join [dbo].[b_looksub] d on a.[st_commissioner]=d.[name] and d.[code]='2010'
	where 1=1
	--AND (case when isnull(a.[st_sale_enddate],'')!='' then 2   end) = 2
	   --and isnull(a.[st_depotclassify], '') != ''
	   and a.[d_type] not in (0,1)
	  -- and datediff(dd,a.cr_date,getdate())<=365;
	order by a.[depotid];

	--select * from #tempdptlist;
	--return;

	--店铺类型汇总    
	select 
		[st_depotclassify] ,
		max(dpt_showorder) as dpt_showorder,
		[st_commissioner] ,
		max(comm_showorder) as comm_showorder
		--new_old_dptdesc,
		--max(new_old_dpttype) as new_old_dpttype
	into
	  #tempdpttypelist
	from
	  #tempdptlist 
	group by
		[st_depotclassify] ,
		[st_commissioner]
		--new_old_dptdesc
	order by
		[st_depotclassify],
		[st_commissioner] 
		--[new_old_dpttype];
	--select * from #tempdptlist;
	--select * from #tempdpttypelist;
	--select * from #tempst_mbype;

	select
		*
	into #tempdptsub
	from
		#tempdpttypelist a
		left join #temp_dtpnewold b on 1 = 1;

	--select * from #tempdptsub;    
	--return;

	--销售明细初始化
	select
		a.* ,
		b.st_mbtype,
		b.[sty_showorder],
    
		cast(0 as decimal(18,4)) as today_sums,--今日销售
		cast(0 as decimal(18,4)) as today_count,--今日销售合计
    
		cast(0 as decimal(18,4)) as times_sums,--时间段
		cast(0 as decimal(18,4)) as times_count,
    
		cast(0 as decimal(18,4)) as last_sums,
		cast(0 as decimal(18,4)) as last_count,
   
		cast(0 as decimal(18,4)) as zzl_sums,--同期涨幅
		cast('' as varchar(50)) as zzl_scale,--同期涨幅增长率

		cast(0 as decimal(18,4)) as zzl_count,--同期涨幅汇总
		cast('' as varchar(50)) as zzl_scalecount,--同期涨幅增长率汇总
    
		CAST(0 AS DECIMAL(18,4)) AS upmonth_sums, --上月同期
		CAST(0 AS DECIMAL(18,4)) AS upmonth_count,--上月同期汇总

		CAST(  0  AS DECIMAL(18,4)) AS chain_ratio_snums ,--环比涨幅
		CAST('' AS VARCHAR(50)) AS chain_ratio_scale , --环比涨幅增长率
		
		CAST(0 AS DECIMAL(18,4)) AS chain_ratio_count, --环比涨幅汇总
	  CAST('' AS VARCHAR(50)) AS chain_ratio_scalecount , --环比涨幅增长率汇总
		--cast(0 as decimal(18,4)) as zzl_s_sums,--同期涨幅
		--cast('' as varchar(50)) as zzl_s_scale,--同期涨幅增长率
    
		--cast(0 as decimal(18,4)) as zzl_s_count,--同期涨幅汇总
		--cast('' as varchar(50)) as zzl_s_scalecount,--同期涨幅增长率汇总
    
		--cast(0 as decimal(18,4)) as zzl_fcalcsums,--同期涨幅实销
		--cast('' as varchar(50)) as zzl_f_scale,--同期涨幅实销增长率

		--cast(0 as decimal(18,4)) as zzl_f_count,--同期涨幅实销汇总
		--cast('' as varchar(50)) as zzl_f_scalecount,--同期涨幅实销增长率汇总
    
		cast(0 as decimal(18,4)) as base_target_sums,	--基础目标分类金额
		cast(0 as decimal(18,4)) as base_target_sumscount, --基础目标分类金额汇总
    
		cast(0 as decimal(18,4)) as over_target_sums,	--争取目标分类金额
		cast(0 as decimal(18,4)) as over_target_sumscount, --争取目标分类金额汇总

		cast('' as varchar(50)) as base_target_scale,--基础达标分类达成率
		cast('' as varchar(50)) as base_target_scalecount, --基础达标分类达成率汇总
    
		cast('' as varchar(50)) as over_target_scale,--争取达标分类达成率
		cast('' as varchar(50)) as over_target_scalecount--争取达标分类达成率汇总
    
		--cast('' as varchar(50)) as target_s_scale,--争取指标达成率
		--cast('' as varchar(50)) as target_s_scalecount,--争取指标达成率汇总

		--cast('' as varchar(50)) as target_f_scale,--争取指标达成率实销
		--cast('' as varchar(50)) as target_f_scalecount--争取指标达成率实销汇总
	into #tempretaillist
	from
		#tempdptsub a
		left join #tempst_mbype b on 1 = 1
	order by a.dpt_showorder,a.comm_showorder,a.[new_old_dpttype],b.[sty_showorder];

	--select * from #tempretaillist;
	--return;


/**************今日销售 BEGIN ******************/

		--今日销售
	select
		td.[st_depotclassify],
		td.[st_commissioner],
		td.[new_old_dpttype],
		convert(varchar(10),a.[sure_date],126) as sure_date,
		a.[code],
		s.[s_name] ,
		s.[styleid] ,
		(case when isnull(s.[st_mbtype],'未知目标类别') !='' then isnull(s.[st_mbtype],'未知目标类别') else '未知目标类别' end) as st_mbtype,--款式目标类别
		(case when @pricetype>1 then isnull(c.[fcalcsums], 0) else isnull(c.[s_price], 0) * isnull(c.[nums], 0) end) as retail_sums
		--isnull(c.[s_price], 0) * isnull(c.[nums], 0) as s_sums ,
		--isnull(c.[fcalcsums], 0) as fcalcsums
	into #tempretailtodaylist
	from
		[dbo].[u_retail] a (NOLOCK) --inner join [dbo].[u_retailstyle] b on a.[id] = b.[code]
		inner join [dbo].[u_retailsub] c (NOLOCK) on a.[id] = c.[code]
		inner join [dbo].[b_clothing] cl on c.[clothing_id] = cl.[id]
		inner join #sty st on cl.[style_id]=st.id
		left join [dbo].[b_style] s on cl.[style_id] = s.[id]
		inner join #tempdptlist td on a.[depot_id]=td.id
	where
		1 = 1 
		and a.[sure] = 1
		and convert(varchar(10),a.[sure_date],126)=convert(varchar(10),@saledate,126)
		--and a.[code] = 'ps2001-20190620-000001'
	order by
		a.[sure_date];

	--select * from #tempretailtodaylist; 
   
	select
		st_depotclassify ,
		st_commissioner ,
		new_old_dpttype ,
		st_mbtype ,
		sum(retail_sums) as retail_sums
		--sum(s_sums) as s_sums ,
		--sum(fcalcsums) as fcalcsums
	into #tempretailtodaysum
	from
		#tempretailtodaylist
	group by
		st_depotclassify ,
		st_commissioner ,
		new_old_dpttype ,
		st_mbtype; 

	update
		a
	set
		a.today_sums = isnull(b.retail_sums,0)
		--a.[today_fcalcsums]=isnull(b.[fcalcsums],0)
	from
		#tempretaillist a
		left join #tempretailtodaysum b on a.[st_depotclassify] = b.[st_depotclassify] and a.[st_commissioner] = b.[st_commissioner] and a.[new_old_dpttype] = b.[new_old_dpttype] and a.[st_mbtype] = b.[st_mbtype];

/**************今日销售 END ******************/
	

/**************月销日期段销售 BEGIN ******************/
	--所选月销日期段销售
	select
		td.[st_depotclassify],
		td.[st_commissioner],
		td.[new_old_dpttype],
		convert(varchar(10),a.[sure_date],126) as sure_date,
		a.[code],
		s.[s_name] ,
		s.[styleid] ,
		(case when isnull(s.[st_mbtype],'未知目标类别') !='' then isnull(s.[st_mbtype],'未知目标类别') else '未知目标类别' end) as st_mbtype,--款式目标类别
		(case when @pricetype>1 then isnull(c.[fcalcsums], 0) else isnull(c.[s_price], 0) * isnull(c.[nums], 0) end) as retail_sums
		--isnull(c.[s_price], 0) * isnull(c.[nums], 0) as s_sums ,
		--isnull(c.[fcalcsums], 0) as fcalcsums
	into #tempretailtimelist
	from
		[dbo].[u_retail] a (NOLOCK) --inner join [dbo].[u_retailstyle] b on a.[id] = b.[code]
		inner join [dbo].[u_retailsub] c (NOLOCK) on a.[id] = c.[code]
		inner join [dbo].[b_clothing] cl on c.[clothing_id] = cl.[id]
		inner join #sty st on cl.[style_id]=st.id
		left join [dbo].[b_style] s on cl.[style_id] = s.[id]
		inner join #tempdptlist td on a.[depot_id]=td.id
	where
		1 = 1 
		and a.[sure] = 1
		and convert(varchar(10),a.[sure_date],126)>=@begdate --月销日期开始
		and convert(varchar(10),a.[sure_date],126)<=@enddate --月销日期结束
		--and a.[code] = 'ps2001-20190620-000001'
	order by
		a.[sure_date];
    
	--select * from #tempretailtimelist;

	select
		st_depotclassify ,
		st_commissioner ,
		new_old_dpttype ,
		st_mbtype ,
		sum(retail_sums) as retail_sums
		--sum(s_sums) as s_sums ,
		--sum(fcalcsums) as fcalcsums
	into #tempretailtimesum
	from
		#tempretailtimelist
	group by
		st_depotclassify ,
		st_commissioner ,
		new_old_dpttype ,
		st_mbtype; 

	--select * from #tempretailtimesum;

	update
		a
	set
		a.[times_sums] = isnull(b.retail_sums,0)
		--a.[times_fcalcsums]=isnull(b.[fcalcsums],0)
	from
		#tempretaillist a
		left join #tempretailtimesum b on a.[st_depotclassify] = b.[st_depotclassify] and a.[st_commissioner] = b.[st_commissioner] and a.[new_old_dpttype] = b.[new_old_dpttype] and a.[st_mbtype] = b.[st_mbtype];

/**************月销日期段销售 END ******************/


/**************月销日期段去年同期销售 BEGIN ******************/

	--所选时间段的去年同期销售
	select
		td.[st_depotclassify],
		td.[st_commissioner],
		td.[new_old_dpttype],
		convert(varchar(10),a.[sure_date],126) as sure_date,
		a.[code],
		s.[s_name] ,
		s.[styleid] ,
		(case when isnull(s.[st_mbtype],'未知目标类别') !='' then isnull(s.[st_mbtype],'未知目标类别') else '未知目标类别' end) as st_mbtype,--款式目标类别
		(case when @pricetype>1 then isnull(c.[fcalcsums], 0) else isnull(c.[s_price], 0) * isnull(c.[nums], 0) end) as retail_sums
		--isnull(c.[s_price], 0) * isnull(c.[nums], 0) as s_sums ,
		--isnull(c.[fcalcsums], 0) as fcalcsums
	into #tempretaillastyearlist
	from
		[dbo].[u_retail] a (NOLOCK) --inner join [dbo].[u_retailstyle] b on a.[id] = b.[code]
		inner join [dbo].[u_retailsub] c (NOLOCK) on a.[id] = c.[code]
		inner join [dbo].[b_clothing] cl on c.[clothing_id] = cl.[id]
		inner join #sty st on cl.[style_id]=st.id
		left join [dbo].[b_style] s on cl.[style_id] = s.[id]
		inner join #tempdptlist td on a.[depot_id]=td.id
	where
		1 = 1 
		and a.[sure] = 1
		and convert(varchar(10),a.[sure_date],126)>=convert(varchar(10),dateadd(yy, -1, @begdate),126)  --月销日期去年同期开始
		and convert(varchar(10),a.[sure_date],126)<=convert(varchar(10),dateadd(yy, -1, @enddate),126)  --月销日期去年同期结束
		--and a.[code] = 'ps2001-20190620-000001'
	order by
		a.[sure_date];

	--select * from #tempretaillastyearlist;
	select
		st_depotclassify ,
		st_commissioner ,
		new_old_dpttype ,
		st_mbtype ,
		sum(retail_sums) as retail_sums
		--sum(s_sums) as s_sums ,
		--sum(fcalcsums) as fcalcsums
	into #tempretaillastyearsum
	from
		#tempretaillastyearlist
	group by
		st_depotclassify ,
		st_commissioner ,
		new_old_dpttype ,
		st_mbtype; 

	update
		a
	set
		a.last_sums = isnull(b.retail_sums,0),

		--a.zzl_sums=(a.times_sums- isnull(b.[retail_sums],0))/(case isnull(b.[retail_sums],0) when 0 then 1 else isnull(b.[retail_sums],0) end), --同期涨幅
		--a.zzl_scale=convert(varchar(50),CAST(ROUND(cast((a.times_sums- isnull(b.[retail_sums],0))/(case isnull(b.[retail_sums],0) when 0 then 1 else isnull(b.[retail_sums],0) end) as decimal(18,2))*100,0) AS BIGINT))+'%' --同期涨幅增长率
    
		a.zzl_sums=(case ISNULL(b.[retail_sums],0) WHEN 0 then 0 else (a.times_sums- isnull(b.[retail_sums],0))/isnull(b.[retail_sums],0) end), --同期涨幅
		a.zzl_scale=convert(varchar(50),CAST(ROUND(cast((case  ISNULL(b.[retail_sums],0) WHEN 0 THEN 0 else (a.times_sums- isnull(b.[retail_sums],0))/isnull(b.[retail_sums],0) end) as decimal(18,2))*100,0) AS BIGINT))+'%' --同期涨幅增长率
	from
		#tempretaillist a
		left join #tempretaillastyearsum b on a.[st_depotclassify] = b.[st_depotclassify] and a.[st_commissioner] = b.[st_commissioner] and a.[new_old_dpttype] = b.[new_old_dpttype] and a.[st_mbtype] = b.[st_mbtype];

/**************月销日期段去年同期销售 END ******************/


/**************环比日期段销售 BEGIN ******************/
    
	--取环比日期的销售 
	select
		td.[st_depotclassify],
		td.[st_commissioner],
		td.[new_old_dpttype],
		convert(varchar(10),a.[sure_date],126) as sure_date,
		a.[code],
		s.[s_name] ,
		s.[styleid] ,
		(case when isnull(s.[st_mbtype],'未知目标类别') !='' then isnull(s.[st_mbtype],'未知目标类别') else '未知目标类别' end) as st_mbtype,--款式目标类别
		(case when @pricetype>1 then isnull(c.[fcalcsums], 0) else isnull(c.[s_price], 0) * isnull(c.[nums], 0) end) as retail_sums
		--isnull(c.[s_price], 0) * isnull(c.[nums], 0) as s_sums ,
		--isnull(c.[fcalcsums], 0) as fcalcsums
	into #tempretailupmonthlist
	from
		[dbo].[u_retail] a (NOLOCK) --inner join [dbo].[u_retailstyle] b on a.[id] = b.[code]
		inner join [dbo].[u_retailsub] c (NOLOCK) on a.[id] = c.[code]
		inner join [dbo].[b_clothing] cl on c.[clothing_id] = cl.[id]
		inner join #sty st on cl.[style_id]=st.id
		left join [dbo].[b_style] s on cl.[style_id] = s.[id]
		inner join #tempdptlist td on a.[depot_id]=td.id
	where
		1 = 1 
		and a.[sure] = 1
		and convert(varchar(10),a.[sure_date],126)>=convert(varchar(10),@up_month_beg,126)  --环比日期开始
		and convert(varchar(10),a.[sure_date],126)<=convert(varchar(10),@up_month_end,126) --环比日期结束

		--and convert(varchar(10),a.[sure_date],126)>=convert(varchar(10),dateadd(yy, -1, @up_month_beg),126)  --上月同期开始时间
		--and convert(varchar(10),a.[sure_date],126)<=convert(varchar(10),dateadd(yy, -1, @up_month_end),126) --上月同期结束时间
		--and a.[code] = 'ps2001-20190620-000001'
	order by
		a.[sure_date];

	--select * from ##tempretailupmonthlist;

	--环比日期：按店铺类型+区域负责人+(新旧老店)类型 汇总销售
	select
		st_depotclassify ,
		st_commissioner ,
		new_old_dpttype ,
		st_mbtype ,
		sum(retail_sums) as retail_sums
		--sum(s_sums) as s_sums ,
		--sum(fcalcsums) as fcalcsums
	into #tempretailupmonthsum
	from
		#tempretailupmonthlist
	group by
		st_depotclassify ,
		st_commissioner ,
		new_old_dpttype ,
		st_mbtype; 

	
	update
		a
	set
		a.upmonth_sums = isnull(b.retail_sums,0),
		--a.chain_ratio_snums=(case ISNULL(b.[retail_sums],0) WHEN 0 then 0 else (a.times_sums- isnull(b.[retail_sums],0))/isnull(b.[retail_sums],0) end), --同期涨幅
		a.chain_ratio_scale=convert(varchar(50),CAST(ROUND(cast((case  ISNULL(b.[retail_sums],0) WHEN 0 THEN 0 else a.times_sums/isnull(b.[retail_sums],0)-1 end) as decimal(18,2))*100,0) AS BIGINT))+'%' --环比增长：（月销/环比销售-1）*100%
	from
		#tempretaillist a
		left join #tempretailupmonthsum b on a.[st_depotclassify] = b.[st_depotclassify] and a.[st_commissioner] = b.[st_commissioner] and a.[new_old_dpttype] = b.[new_old_dpttype] and a.[st_mbtype] = b.[st_mbtype];
    
/**************环比日期段销售 END ******************/



/**************目标日期段金额 BEGIN ******************/
	--目标时间段内：基础目标和争取目标 #temptargetlist
	select
		st_depotclassify ,
		st_commissioner ,
		new_old_dpttype ,
		a.depot_id ,
		b.[depotid],
		--a.set_year ,
		--a.set_month ,
		a.tar_type as st_mbtype,
		--a.tar_day ,
		ISNULL(a.base_target,0) AS base_target,--基础目标
		ISNULL(a.over_target,0) AS over_target,--争取目标
		--a.set_year+'-'+a.set_month+'-'+convert(varchar(10),a.tar_day) as target_date,
		convert(varchar(10),convert(datetime,isnull(a.set_year,'2000')+'-'+isnull(a.set_month,'01')+'-'+convert(varchar(10),isnull(a.tar_day,1))),126) as target_date
	into #temptargetlist
	from
		dbo.u_targetdptset a
		inner join [#tempdptlist] b on a.[depot_id] = b.[id]
	where
		1 = 1 
		and convert(varchar(10),convert(datetime,isnull(a.set_year,'2000')+'-'+isnull(a.set_month,'01')+'-'+convert(varchar(10),isnull(a.tar_day,1))),126)>=@mb_sdate
		and convert(varchar(10),convert(datetime,isnull(a.set_year,'2000')+'-'+isnull(a.set_month,'01')+'-'+convert(varchar(10),isnull(a.tar_day,1))),126)<=@mb_edate

	select
		st_depotclassify ,
		st_commissioner ,
		new_old_dpttype ,
		st_mbtype ,
		--a.depot_id ,
		--a.depotid ,
		sum(a.base_target) as base_target,
		sum(a.over_target) as over_target
	into #temptargetsum
	from
		#temptargetlist a
	group by
		st_depotclassify ,
		st_commissioner ,
		new_old_dpttype ,
		st_mbtype 
		--a.depot_id ,
		--a.depotid 
	order by
		st_depotclassify ,
		st_commissioner ,
		new_old_dpttype ,
		st_mbtype;

	update
		a
	SET
		a.base_target_sums = isnull(b.base_target,0),--基础目标
		a.over_target_sums = isnull(b.over_target,0),--争取目标
    
		a.base_target_scale=convert(varchar(50),CAST(ROUND(cast((case isnull(b.base_target,0) when 0 then 0 else a.times_sums/isnull(b.base_target,0) end )*100 as decimal(18,2)),0) AS BIGINT))+'%', --基础达标达成率
		a.over_target_scale=convert(varchar(50),CAST(ROUND(cast((case isnull(b.over_target,0) when 0 then 0 else a.times_sums/isnull(b.over_target,0) end )*100 as decimal(18,2)),0) AS BIGINT))+'%' --争取达标达成率
	from
		#tempretaillist a
		left join #temptargetsum b on a.[st_depotclassify] = b.[st_depotclassify] and a.[st_commissioner] = b.[st_commissioner] and a.[new_old_dpttype] = b.[new_old_dpttype] and a.[st_mbtype] = b.[st_mbtype];

/**************目标日期段金额 END ******************/

	--日销，累销，横向合计
	with crosssums as 
	(
	select
		st_depotclassify ,
		st_commissioner ,
		new_old_dptdesc ,
		--st_mbtype ,
		sum(today_sums) as today_count ,
		--sum(today_fcalcsums) as today_f_count ,
		sum(times_sums) as times_count ,
		--sum(times_fcalcsums) as times_f_count ,
		sum(last_sums) as last_count ,
		sum(upmonth_sums) as upmonth_count ,
		--sum(last_fcalcsums) as last_f_count, 
		sum(base_target_sums) as base_target_count,
		sum(over_target_sums) as over_target_count
	from
		#tempretaillist
	group by
		st_depotclassify ,
		st_commissioner ,
		new_old_dptdesc 
		--st_mbtype 
	)
	update a
		set a.today_count=b.today_count,
			--a.today_f_count=b.today_f_count,
			a.times_count=b.times_count,
			--a.times_f_count=b.times_f_count,
			a.last_count=b.last_count,
			a.upmonth_count=b.upmonth_count,
			a.chain_ratio_scalecount=convert(varchar(50),CAST(ROUND(cast((case ISNULL(b.upmonth_count,0) when 0 then 0 else b.times_count/isnull(b.upmonth_count,0)-1 end)*100 as decimal(18,2)),0) AS BIGINT))+'%',--环比涨幅增长率汇总
			--a.last_f_count=b.last_f_count,
		
			a.zzl_count=(case ISNULL(b.last_count,0) when 0 then 0 else (b.times_count- isnull(b.last_count,0))/isnull(b.last_count,0) end), --同期涨幅汇总
			a.zzl_scalecount=convert(varchar(50),CAST(ROUND(cast((case ISNULL(b.last_count,0) when 0 then 0 else (b.times_count- isnull(b.last_count,0))/isnull(b.last_count,0) end)*100 as decimal(18,2)),0) AS BIGINT))+'%',--同期涨幅增长率汇总

			a.base_target_sumscount=b.base_target_count,--基础目标汇总
			a.over_target_sumscount=b.over_target_count,--争取目标汇总
		
			a.base_target_scalecount=convert(varchar(50),CAST(ROUND(cast((case isnull(b.base_target_count,0) when 0 then 0 else b.times_count/isnull(b.base_target_count,0) end )*100 as decimal(18,2)),0) AS BIGINT))+'%', --基础达标达成率汇总
			a.over_target_scalecount=convert(varchar(50),CAST(ROUND(cast((case isnull(b.over_target_count,0) when 0 then 0 else b.times_count/isnull(b.over_target_count,0) end )*100 as decimal(18,2)),0) AS BIGINT))+'%' --争取达标达成率汇总
		
	from #tempretaillist a inner join crosssums b on a.st_depotclassify=b.st_depotclassify and a.st_commissioner=b.st_commissioner and a.new_old_dptdesc=b.new_old_dptdesc ;
	--and a.st_mbtype=b.st_mbtype;

	--select * from #tempst_mbype order by sty_showorder;
	--select * from #tempretaillist order by  [new_old_dpttype];

	--动态抬头列：款式档案中的【目标类别】作为动态抬头
	select * from
	(
	select * from #tempst_mbype 
	union all
	select '合计' as st_mbtype,999999 as sty_showorder
	) a
	order by a.sty_showorder

	----动态抬头列：
	--SELECT ID,ColumnName,Caption,Width,GroupName,SummaryType FROM #tempColumn;

	--清除闭店无效的数据
	if (isnull(@dptclosestate,0) > 0)
	begin
		delete from
			#tempretaillist
		where
			new_old_dpttype = 3    --闭店
			and isnull(today_count, 0) = 0  --日销_合计
			and isnull(times_count,0) = 0 --累销_合计
			and isnull(last_count,0) = 0 --同销_合计
			and isnull(zzl_scalecount,'') ='0%' --同期涨幅_合计
			and isnull(base_target_sumscount,0) = 0 --基础目标_合计
			and isnull(over_target_sumscount,0) = 0 --争取目标_合计
			and isnull(base_target_scalecount,'') ='0%' --基础达标_合计
			and isnull(over_target_scalecount,'') ='0%' --争取达标_合计
			AND ISNULL(upmonth_count,0) = 0;  --上月同期_合计
	end;

	--SELECT * FROM  #tempretaillist b ;
	--RETURN;

	--目标类别以字符串常量拼入动态列，其中的单引号按 T-SQL 规则转义
	alter table #tempst_mbype alter column st_mbtype nvarchar(max);
	update #tempst_mbype set st_mbtype = replace(st_mbtype,'''','''''');

	declare @deptsql varchar(max); 
	set @deptsql = '
	select * from
	(
	--明细
	select  
		st_depotclassify,	
		dpt_showorder,	
		st_commissioner	,
		comm_showorder	,
		new_old_dptdesc,	
		new_old_dpttype '
		select @deptsql = @deptsql + ',
		sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.today_sums,0) else 0 end) as ''日销_'+a.st_mbtype+''',
		sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.times_sums,0) else 0 end) as ''累销_'+a.st_mbtype+''',
		sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.last_sums,0) else 0 end) as ''同销_'+a.st_mbtype+''',

       sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.upmonth_sums,0) else 0 end) as ''上月同期_'+a.st_mbtype+''',
 
		max(case st_mbtype when '''+a.st_mbtype+''' then b.zzl_scale else null end) as ''同期涨幅_'+a.st_mbtype+''',
		max(case st_mbtype when '''+a.st_mbtype+''' then b.chain_ratio_scale else null end) as ''环比涨幅_'+a.st_mbtype+''',


		sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.base_target_sums,0) else 0 end) as ''基础目标_'+a.st_mbtype+''',
		sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.over_target_sums,0) else 0 end) as ''争取目标_'+a.st_mbtype+''',

		max(case st_mbtype when '''+a.st_mbtype+''' then b.base_target_scale else null end) as ''基础达标_'+a.st_mbtype+''',
		max(case st_mbtype when '''+a.st_mbtype+''' then b.over_target_scale else null end) as ''争取达标_'+a.st_mbtype+''''

		from #tempst_mbype as a
	select @deptsql = @deptsql+',
	max(today_count) as 日销_合计,
	max(times_count) as 累销_合计,
	max(last_count) as 同销_合计,
	max(upmonth_count) as 上月同期_合计,
	max(zzl_scalecount) as 同期涨幅_合计,
	max(chain_ratio_scalecount) as 环比涨幅_合计,

	
	max(base_target_sumscount) as 基础目标_合计, 
	max(base_target_sumscount) as 基础目标_合计1, 
	max(over_target_sumscount) as 争取目标_合计,

	max(base_target_scalecount) as 基础达标_合计, 
	max(base_target_scalecount) as 基础达标_合计1, 
	max(over_target_scalecount) as 争取达标_合计,



	max(over_target_sumscount) as 争取目标_月销,
	max(over_target_scalecount) as 争取达标_月销
from #tempretaillist b 
WHERE new_old_dpttype IN(1,2,3)
group by
	st_depotclassify,	
	dpt_showorder,	
	st_commissioner	,
	comm_showorder,
	new_old_dptdesc,	
	new_old_dpttype		
		
union all

--区域合计
select  
	st_depotclassify,	
	dpt_showorder,	
	st_commissioner	,
	comm_showorder	,
	''合计'' as new_old_dptdesc,	
	4 as new_old_dpttype '
	select @deptsql = @deptsql + ',
	sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.today_sums,0) else 0 end) as ''日销_'+a.st_mbtype+''',
	sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.times_sums,0) else 0 end) as ''累销_'+a.st_mbtype+''',
	sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.last_sums,0) else 0 end) as ''同销_'+a.st_mbtype+''',
	sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.upmonth_sums,0) else 0 end) as ''上月同期_'+a.st_mbtype+''',
	convert(varchar(50),cast(ROUND(cast((case sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.last_sums,0) else 0 end)  when 0 then 0 else (sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.times_sums,0) else 0 end)-sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.last_sums,0) else 0 end))/sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.last_sums,0) else 0 end) end )*100 as decimal(18,2)),0) AS BIGINT))+''%'' as ''同期涨幅_'+a.st_mbtype+''',
 	convert(varchar(50),cast(ROUND(cast((case sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.upmonth_sums,0) else 0 end) when 0 then 0 else (sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.times_sums,0) else 0 end)/sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.upmonth_sums,0) else 0 end))-1 end )*100 as decimal(18,2)),0) AS BIGINT))+''%'' as ''环比涨幅_'+a.st_mbtype+''',
 

	sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.base_target_sums,0) else 0 end) as ''基础目标_'+a.st_mbtype+''',
	sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.over_target_sums,0) else 0 end) as ''争取目标_'+a.st_mbtype+''',
	convert(varchar(50),CAST(ROUND(cast(((case sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.base_target_sums,0) else 0 end) when 0 then 0 else sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.times_sums,0) else 0 end)/sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.base_target_sums,0) else 0 end) end))*100 as decimal(18,2)),0) AS BIGINT))+''%'' as ''基础达标_'+a.st_mbtype+''',
	convert(varchar(50),CAST(ROUND(cast(((case sum(case st_mbtype when '''+a.st_mbtype+''' 
	then isnull(b.over_target_sums,0) else 0 end) when 0 then 0 else sum(case st_mbtype when '''+a.st_mbtype+''' 
	then isnull(b.times_sums,0) else 0 end)/sum(case st_mbtype when '''+a.st_mbtype+''' 
	then isnull(b.over_target_sums,0) else 0 end) end))*100 as decimal(18,2)),0) AS BIGINT))+''%'' as ''争取达标_'+a.st_mbtype+''''
	from #tempst_mbype as a
	select @deptsql = @deptsql+',
	sum(b.today_sums) as 日销_合计,
	sum(b.times_sums) as 累销_合计,
	sum(b.last_sums) as 同销_合计,
	sum(b.upmonth_sums) as 上月同期_合计,
	convert(varchar(50),CAST(ROUND(cast((case sum(b.last_sums) when 0 then 0 else (sum(b.times_sums)-sum(b.last_sums))/sum(b.last_sums) end)*100 as decimal(18,2)),0) AS BIGINT))+''%'' as 同期涨幅_合计,
	convert(varchar(50),CAST(ROUND(cast((case sum(b.upmonth_sums) when 0 then 0 else (sum(b.times_sums)/sum(b.upmonth_sums))-1 end)*100 as decimal(18,2)),0) AS BIGINT))+''%'' as 环比涨幅_合计,
	
	max(base_target_sumscount) as 基础目标_合计,
	max(base_target_sumscount) as 基础目标_合计1,
	max(over_target_sumscount) as 争取目标_合计,
	convert(varchar(50),CAST(ROUND(cast((case sum(b.base_target_sums) when 0 then 0 else sum(b.times_sums)/sum(b.base_target_sums) end)*100 as decimal(18,2)),0) AS BIGINT))+''%'' as 基础达标_合计,
	convert(varchar(50),CAST(ROUND(cast((case sum(b.base_target_sums) when 0 then 0 else sum(b.times_sums)/sum(b.base_target_sums) end)*100 as decimal(18,2)),0) AS BIGINT))+''%'' as 基础达标_合计1,
	convert(varchar(50),CAST(ROUND(cast((case sum(b.over_target_sums) when 0 then 0 else sum(b.times_sums)/sum(b.over_target_sums) end)*100 as decimal(18,2)),0) AS BIGINT))+''%'' as 争取达标_合计,

	max(over_target_sumscount) as 争取目标,
	max(over_target_scalecount) as 争取达标

from #tempretaillist b 
group by
	st_depotclassify,	
	dpt_showorder,	
	st_commissioner,
	comm_showorder	
	
union all

--店铺类型合计
select  
	st_depotclassify,	
	dpt_showorder,	
	''合  计'' as st_commissioner	,
	9999 as comm_showorder	,
	'''' as new_old_dptdesc,	
	5 as new_old_dpttype '
	select @deptsql = @deptsql + ',
	sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.today_sums,0) else 0 end) as ''日销_'+a.st_mbtype+''',
	sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.times_sums,0) else 0 end) as ''累销_'+a.st_mbtype+''',
	sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.last_sums,0) else 0 end) as ''同销_'+a.st_mbtype+''',
	sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.upmonth_sums,0) else 0 end) as ''上月同期_'+a.st_mbtype+''',
	convert(varchar(50),CAST(ROUND(cast((case sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.last_sums,0) else 0 end) when 0 then 0 else (sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.times_sums,0) else 0 end)-sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.last_sums,0) else 0 end))/sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.last_sums,0) else 0 end) end )*100 as decimal(18,2)),0) AS BIGINT))+''%'' as ''同期涨幅_'+a.st_mbtype+''',
	convert(varchar(50),cast(ROUND(cast((case sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.upmonth_sums,0) else 0 end) when 0 then 0 else (sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.times_sums,0) else 0 end)/sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.upmonth_sums,0) else 0 end))-1 end )*100 as decimal(18,2)),0) AS BIGINT))+''%'' as ''环比涨幅_'+a.st_mbtype+''',


	sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.base_target_sums,0) else 0 end) as ''基础目标_'+a.st_mbtype+''',
	sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.over_target_sums,0) else 0 end) as ''争取目标_'+a.st_mbtype+''',

	convert(varchar(50),CAST(ROUND(cast(((case sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.base_target_sums,0) else 0 end) 
	when 0 then 0 else sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.times_sums,0) else 0 end)/sum(case st_mbtype when '''+a.st_mbtype+''' 
	then isnull(b.base_target_sums,0) else 0 end) end))*100 as decimal(18,2)),0) AS BIGINT))+''%'' as ''基础达标_'+a.st_mbtype+''',

	convert(varchar(50),CAST(ROUND(cast(((case sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.over_target_sums,0) else 0 end) 
	when 0 then 0 else sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.times_sums,0) else 0 end)/sum(case st_mbtype when '''+a.st_mbtype+''' then 
	isnull(b.over_target_sums,0) else 0 end) end))*100 as decimal(18,2)),0) AS BIGINT))+''%'' as ''争取达标_'+a.st_mbtype+''''


	from #tempst_mbype as a
	select @deptsql = @deptsql+',
	sum(b.today_sums) as 日销_合计,
	sum(b.times_sums) as 累销_合计,
	sum(b.last_sums) as 同销_合计,
	sum(b.upmonth_sums) as 上月同期_合计,
	convert(varchar(50),CAST(ROUND(cast((case sum(b.last_sums) when 0 then 0 else (sum(b.times_sums)-sum(b.last_sums))/sum(b.last_sums) end)*100 as decimal(18,2)),0) AS BIGINT))+''%'' as 同期涨幅_合计,
	convert(varchar(50),CAST(ROUND(cast((case sum(b.upmonth_sums) when 0 then 0 else (sum(b.times_sums)/sum(b.upmonth_sums))-1 end)*100 as decimal(18,2)),0) AS BIGINT))+''%'' as 环比涨幅_合计,

	max(base_target_sumscount) as 基础目标_合计,
	max(base_target_sumscount) as 基础目标_合计1,
	max(over_target_sumscount) as 争取目标_合计,
	convert(varchar(50),CAST(ROUND(cast((case sum(b.base_target_sums) when 0 then 0 else sum(b.times_sums)/sum(b.base_target_sums) end)*100 as decimal(18,2)),0) AS BIGINT))+''%'' as 基础达标_合计,
	convert(varchar(50),CAST(ROUND(cast((case sum(b.base_target_sums) when 0 then 0 else sum(b.times_sums)/sum(b.base_target_sums) end)*100 as decimal(18,2)),0) AS BIGINT))+''%'' as 基础达标_合计1,
	convert(varchar(50),CAST(ROUND(cast((case sum(b.over_target_sums) when 0 then 0 else sum(b.times_sums)/sum(b.over_target_sums) end)*100 as decimal(18,2)),0) AS BIGINT))+''%'' as 争取达标_合计,

	max(over_target_sumscount) as 争取目标,
	max(over_target_scalecount) as 争取达标

from #tempretaillist b 
group by
	st_depotclassify,	
	dpt_showorder

union all

--老店合计
select  
	st_depotclassify,	
	dpt_showorder,	
	''老  店'' as st_commissioner	,
	9999 as comm_showorder	,
	'''' as new_old_dptdesc,	
	5 as new_old_dpttype '
	select @deptsql = @deptsql + ',
	sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.today_sums,0) else 0 end) as ''日销_'+a.st_mbtype+''',
	sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.times_sums,0) else 0 end) as ''累销_'+a.st_mbtype+''',
	sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.last_sums,0) else 0 end) as ''同销_'+a.st_mbtype+''',
	sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.upmonth_sums,0) else 0 end) as ''上月同期_'+a.st_mbtype+''',
	convert(varchar(50),CAST(ROUND(cast((case sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.last_sums,0) else 0 end) when 0 then 0 else (sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.times_sums,0) else 0 end)-sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.last_sums,0) else 0 end))/sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.last_sums,0) else 0 end) end )*100 as decimal(18,2)),0) AS BIGINT))+''%'' as ''同期涨幅_'+a.st_mbtype+''',
	convert(varchar(50),cast(ROUND(cast((case sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.upmonth_sums,0) else 0 end) when 0 then 0 else (sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.times_sums,0) else 0 end)/sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.upmonth_sums,0) else 0 end))-1 end )*100 as decimal(18,2)),0) AS BIGINT))+''%'' as ''环比涨幅_'+a.st_mbtype+''',


	sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.base_target_sums,0) else 0 end) as ''基础目标_'+a.st_mbtype+''',
	sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.over_target_sums,0) else 0 end) as ''争取目标_'+a.st_mbtype+''',

	convert(varchar(50),CAST(ROUND(cast(((case sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.base_target_sums,0) else 0 end) 
	when 0 then 0 else sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.times_sums,0) else 0 end)/sum(case st_mbtype when '''+a.st_mbtype+''' 
	then isnull(b.base_target_sums,0) else 0 end) end))*100 as decimal(18,2)),0) AS BIGINT))+''%'' as ''基础达标_'+a.st_mbtype+''',

	convert(varchar(50),CAST(ROUND(cast(((case sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.over_target_sums,0) else 0 end) 
	when 0 then 0 else sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.times_sums,0) else 0 end)/sum(case st_mbtype when '''+a.st_mbtype+''' then 
	isnull(b.over_target_sums,0) else 0 end) end))*100 as decimal(18,2)),0) AS BIGINT))+''%'' as ''争取达标_'+a.st_mbtype+''''


	from #tempst_mbype as a
	select @deptsql = @deptsql+',
	sum(b.today_sums) as 日销_合计,
	sum(b.times_sums) as 累销_合计,
	sum(b.last_sums) as 同销_合计,
	sum(b.upmonth_sums) as 上月同期_合计,
	convert(varchar(50),CAST(ROUND(cast((case sum(b.last_sums) when 0 then 0 else (sum(b.times_sums)-sum(b.last_sums))/sum(b.last_sums) end)*100 as decimal(18,2)),0) AS BIGINT))+''%'' as 同期涨幅_合计,
	convert(varchar(50),CAST(ROUND(cast((case sum(b.upmonth_sums) when 0 then 0 else (sum(b.times_sums)/sum(b.upmonth_sums))-1 end)*100 as decimal(18,2)),0) AS BIGINT))+''%'' as 环比涨幅_合计,

	max(base_target_sumscount) as 基础目标_合计,
	max(base_target_sumscount) as 基础目标_合计1,
	max(over_target_sumscount) as 争取目标_合计,
	convert(varchar(50),CAST(ROUND(cast((case sum(b.base_target_sums) when 0 then 0 else sum(b.times_sums)/sum(b.base_target_sums) end)*100 as decimal(18,2)),0) AS BIGINT))+''%'' as 基础达标_合计,
	convert(varchar(50),CAST(ROUND(cast((case sum(b.base_target_sums) when 0 then 0 else sum(b.times_sums)/sum(b.base_target_sums) end)*100 as decimal(18,2)),0) AS BIGINT))+''%'' as 基础达标_合计1,
	convert(varchar(50),CAST(ROUND(cast((case sum(b.over_target_sums) when 0 then 0 else sum(b.times_sums)/sum(b.over_target_sums) end)*100 as decimal(18,2)),0) AS BIGINT))+''%'' as 争取达标_合计,

	max(over_target_sumscount) as 争取目标,
	max(over_target_scalecount) as 争取达标

from #tempretaillist b 
where new_old_dpttype = 2
group by
	st_depotclassify,	
	dpt_showorder

union all


--总计
select  
	''总  计'' as st_depotclassify,	
	9999999 as dpt_showorder,	
	'''' as st_commissioner	,
	9999 as comm_showorder	,
	'''' as new_old_dptdesc,	
	6 as new_old_dpttype '
	select @deptsql = @deptsql + ',
	sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.today_sums,0) else 0 end) as ''日销_'+a.st_mbtype+''',
	sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.times_sums,0) else 0 end) as ''累销_'+a.st_mbtype+''',
	sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.last_sums,0) else 0 end) as ''同销_'+a.st_mbtype+''',
	sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.upmonth_sums,0) else 0 end) as ''上月同期_'+a.st_mbtype+''', 
	convert(varchar(50),CAST(ROUND(cast((case sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.last_sums,0) else 0 end) when 0 then 0 else (sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.times_sums,0) else 0 end)-sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.last_sums,0) else 0 end))/sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.last_sums,0) else 0 end) end )*100 as decimal(18,2)),0) AS BIGINT))+''%'' as ''同期涨幅_'+a.st_mbtype+''',
	convert(varchar(50),cast(ROUND(cast((case sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.upmonth_sums,0) else 0 end) when 0 then 0 else (sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.times_sums,0) else 0 end)/sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.upmonth_sums,0) else 0 end))-1 end )*100 as decimal(18,2)),0) AS BIGINT))+''%'' as ''环比涨幅_'+a.st_mbtype+''',

	sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.base_target_sums,0) else 0 end) as ''基础目标_'+a.st_mbtype+''',
	sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.over_target_sums,0) else 0 end) as ''争取目标_'+a.st_mbtype+''',
	convert(varchar(50),CAST(ROUND(cast(((case sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.base_target_sums,0) else 0 end) when 0 then 0 else sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.times_sums,0) else 0 end)/sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.base_target_sums,0) else 0 end) end))*100 as decimal(18,2)),0) AS BIGINT))+''%'' as ''基础达标_'+a.st_mbtype+''',
	convert(varchar(50),CAST(ROUND(cast(((case sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.over_target_sums,0) else 0 end) when 0 then 0 else sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.times_sums,0) else 0 end)/sum(case st_mbtype when '''+a.st_mbtype+''' then isnull(b.over_target_sums,0) else 0 end) end))*100 as decimal(18,2)),0) AS BIGINT))+''%'' as ''争取达标_'+a.st_mbtype+''''
	from #tempst_mbype as a
	select @deptsql = @deptsql+',
	sum(b.today_sums) as 日销_合计,
	sum(b.times_sums) as 累销_合计,
	sum(b.last_sums) as 同销_合计,
	sum(b.upmonth_sums) as 上月同期_合计, 
	convert(varchar(50),CAST(ROUND(cast((case sum(b.last_sums) when 0 then 0 else (sum(b.times_sums)-sum(b.last_sums))/sum(b.last_sums) end)*100 as decimal(18,2)),0) AS BIGINT))+''%'' as 同期涨幅_合计,
	convert(varchar(50),CAST(ROUND(cast((case sum(b.upmonth_sums) when 0 then 0 else (sum(b.times_sums)/sum(b.upmonth_sums))-1 end)*100 as decimal(18,2)),0) AS BIGINT))+''%'' as 环比涨幅_合计,

	max(base_target_sumscount) as 基础目标_合计,
	max(base_target_sumscount) as 基础目标_合计1,
	max(over_target_sumscount) as 争取目标_合计,
 
	convert(varchar(50),CAST(ROUND(cast((case sum(b.base_target_sums) when 0 then 0 else sum(b.times_sums)/sum(b.base_target_sums) end)*100 as decimal(18,2)),0) AS BIGINT))+''%'' as 基础达标_合计,
	convert(varchar(50),CAST(ROUND(cast((case sum(b.base_target_sums) when 0 then 0 else sum(b.times_sums)/sum(b.base_target_sums) end)*100 as decimal(18,2)),0) AS BIGINT))+''%'' as 基础达标_合计1,
	convert(varchar(50),CAST(ROUND(cast((case sum(b.over_target_sums) when 0 then 0 else sum(b.times_sums)/sum(b.over_target_sums) end)*100 as decimal(18,2)),0) AS BIGINT))+''%'' as 争取达标_合计,

	max(over_target_sumscount) as 争取目标,
	max(over_target_scalecount) as 争取达标

from #tempretaillist b 
) a
order by 
	a.dpt_showorder,
	a.comm_showorder,
    a.st_commissioner,
	a.new_old_dpttype';
--print (@deptsql);
exec(@deptsql);

--203.0.113.10
");
            // Every end bound gets " 23:59:59" so the last day is included: the script compares
            // 10-character "yyyy-MM-dd" strings against it, and "yyyy-MM-dd" sorts at or before
            // "yyyy-MM-dd 23:59:59" of the same day. Substring(0, 10) throws if enddate, mb_edate
            // or up_month_end is shorter than 10 characters, so each must start with a full
            // "yyyy-MM-dd".
            return sql.QueryDataSet(new
            {
                begdate = json.GetDateTime("begdate"),
                enddate = json.GetString("enddate").Substring(0, 10) + " 23:59:59",
                saledate = json.GetString("saledate"),
                pricetype = json.GetString("pricetype"),
                mb_sdate = json.GetString("mb_sdate"),
                mb_edate = json.GetString("mb_edate").Substring(0, 10) + " 23:59:59",
                dptclosestate = json.GetInt32("dptclosestate"),
                up_month_beg = json.GetString("up_month_beg"),
                up_month_end = json.GetString("up_month_end").Substring(0, 10) + " 23:59:59",
            });
        }
    }
}
