/*
 * Builds two merchant account reports by writing one long T-SQL script per call and running it
 * with date and merchant parameters. GetReport first sets up the merchant scope table #jms, either
 * from one depot or through AddPowerMerchant. It then fills one row per merchant with deposit
 * balances, opening balances, current-period shipment, return and payment figures and closing
 * balances, and adds subtotals per comment group and a grand total. GetReportSub uses the same
 * scope step for a single merchantid and returns the merchant header plus a running ledger. Both
 * scripts split documents into prior and current periods by comparing text dates with @begdate.
 */
using System.Linq;
using System.Text;
using System.Data;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ExtReport.DataAccess
{
    public class DAAlMerchantAccountReport
    {

        #region
        /// <summary>
        /// Returns one DataTable, with every figure rendered as text. It holds a row per scoped
        /// merchant, a subtotal row per comment group and one grand-total row. The inputs are
        /// param.Data, param.Depot_Id and, through AddPowerMerchant, param itself. begdate and
        /// enddate are compared as text against yyyy-mm-dd values, so they must use that same form.
        /// A document dated the day before begdate goes to the prior period, and one dated begdate
        /// itself goes to the current period. A document dated enddate is still included, because
        /// each document date is cut to its first ten characters before the comparison.
        /// </summary>
        public DataTable GetReport(Cloud.Public.DbReport db, CloudParamEntity param, DbObject data)
        {

            // Each call writes its SQL into a new builder bound to the report database passed in.
            // The scope statements and then the report script are appended in that order. The temp
            // tables they create, #jms first, must exist in the same session when the later
            // queries run, or the joins on #jms cannot resolve.
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // Parses the JSON text in param.Data into a DbObject. The three keys this method reads
            // from it are depot, which picks the scope mode, and begdate and enddate, which are
            // bound as SQL parameters at the end.
            DbObject paramData = JsonHelper.JsonToDbObject(param.Data);

            // Depot mode is chosen only when the depot entry is exactly the text "depot"; any
            // other value goes to the else branch. Either branch must leave a temp table #jms
            // whose id column holds merchant ids. Every query in the script below joins on
            // #jms.id, and the script never creates #jms itself.
            if (paramData.GetString("depot") == "depot")
            {
                // Drops any #jms already in the session first, so running the report twice on one
                // connection does not fail on an existing table. It then fills #jms with the
                // merchant_id of each b_depot row whose id equals Depot_Id, aliased as id to match
                // the joins below. If no b_depot row matches, #jms is empty. In that case no
                // merchant or subtotal rows appear, and the result is the single grand-total row
                // of nulls rendered as empty text.
                builder.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb.dbo.#jms')<>0 DROP TABLE #jms;
select merchant_id as id into #jms from b_depot where id={0}
", param.Depot_Id));

            }
            else
            {
                // Every mode other than depot hands the scope to AddPowerMerchant with the whole
                // param. The script below then relies on that call having produced #jms with an id
                // column in the same session.
                builder.AddPowerMerchant(param);
            }

            // The stages share temp tables and must run in order: #tempbzj_djje gets one zeroed
            // row per #jms merchant, and each later stage updates it. qc_dj sums yfsums minus
            // yssums over d_type 1 vouchers, and qm_dj subtracts the djkj_sums occupancy: deposits
            // of 800 with occupancy of 300 give 800 and 500. Documents are split at @begdate into
            // prior (sq) and current (bq) tables. Opening qc_syjy adds the lzj_jmsaccountqc_main
            // figure to prior increases minus decreases. Closing qm_byjy then adds current
            // increases minus decreases: 1000 + 500 − 200 = 1300. Missing pieces count as zero
            // through left joins and isnull.
            builder.AppendLine(@"
--declare
--@begdate varchar(10),
--@enddate varchar(10)
----as
----begin
	
--	select @begdate='2019-01-01',@enddate='2019-12-31';
--	if object_id('tempdb..#jms')<>0 drop table #jms;	
--	select id into #jms 
--	from cloudpower..power_jms1087 a 
--	where 1=1
--	and a.[selection]=1 
--	and a.access = 1;
	
	--业务单据起始时间为2019-11-01
	declare @orderstatrdate varchar(10)='2019-11-01';

	if object_id('tempdb..#merch_dj')<>0 drop table #merch_dj;--结算方计算订金
	if object_id('tempdb..#tempmerchantzy')<>0 drop table #tempmerchantzy;--结算方余额占用情况
	
	if object_id('tempdb..#tempqcqmdjlist')<>0 drop table #tempqcqmdjlist;--期初期末明细
	if object_id('tempdb..#tempqcqmdjsum')<>0 drop table #tempqcqmdjsum;--期初期末汇总
	if object_id('tempdb..#tempbzj_djje')<>0 drop table #tempbzj_djje;--定金保证金
	if object_id('tempdb..#tempqtys')<>0 drop table #tempqtys;--其他（应收）：收款凭证单据摘要为调账的应收字段

	if object_id('tempdb..#tempselllist')<>0 drop table #tempselllist;--发货明细
	if object_id('tempdb..#tempsellmain')<>0 drop table #tempsellmain;--发货类型汇总

	--if object_id('tempdb..#cwoutindenttmp')<>0 drop table #cwoutindenttmp;--开始日期以后的所有退货
	if object_id('tempdb..#cwoutindent1tmp')<>0 drop table #cwoutindent1tmp;--本期退货
	if object_id('tempdb..#cwoutindent1')<>0 drop table #cwoutindent1;--本期退货汇总

	if object_id('tempdb..#tempsfkpz')<>0 drop table #tempsfkpz;--收付款凭证

	--create table #jms ( merchantid varchar(50) );
	--insert into #jms(merchantid)
	--exec tc_proc_getpower @userid,'jms'
	
	create table #tempqcqmdjlist
	(
	  merchantid varchar(100) ,
	  begdj numeric(12, 2) ,
	  enddj numeric(12, 2)
	);

	create table #tempselllist
	(
	  order_type varchar(20) ,
	  merchant_id bigint ,
	  --merchantid varchar(100) ,
	  selltype varchar(100) ,
	  sure_date  varchar(10) ,
	  znums int,
	  zssums numeric(12, 2)
	);

	--create table #cwoutindenttmp
	--(
	--  merchantid varchar(100) ,
	--  selltype varchar(100) ,
	--  znums int,
	--  zssums numeric(12, 2)
	--);

	create table #cwoutindent1tmp
	(
	  order_type varchar(20) ,
	  merchant_id bigint ,
	  --merchantid varchar(100) ,
	  selltype varchar(100) ,
	  sure_date  varchar(10) ,
	  znums int,
	  zssums numeric(12, 2)
	);

	/*******************类型,客户,保证金,冻结金额,加盟商期初金额 begin ********************/
	select
		isnull(a.[comment],'未知类型') as comment,
		a.s_name as [shutname] ,
		a.[id] as merchant_id,
		a.merchantid ,
		--isnull(a.sums, 0) as sums, --期初金额
		0 as sums, --期初金额
	    
		cast(0 as decimal(12,2)) as qc_dj, --期初订金
		cast(0 as decimal(12,2)) as qc_yszk, --期初:应收账款上期结余
		cast(0 as decimal(12,2)) as qc_wtdx, --期初:委托代销上期结余
		cast(0 as decimal(12,2)) as qc_syjy, --期初:上期结余
		
		--isnull(c.yszk_jy,0) as qc_yszk, --期初:应收账款上期结余
		--isnull(c.wtdx_jy,0) as qc_wtdx, --期初:委托代销上期结余
		--isnull(c.syjy,0) as qc_syjy, --期初:上期结余
	    
		cast(0 as int) as bq_dbfhsl, --本期:本期订补销售数量
		cast(0 as decimal(12,2)) as bq_dbfhje, --本期:本期订补销售金额
		cast(0 as decimal(12,4)) as bq_dbfhbl, --本期:本期订补销售比例

		cast(0 as int) as bq_hhfhsl, --本期:本期换货销售数量
		cast(0 as decimal(12,2)) as bq_hhfhje, --本期:本期换货销售金额
		cast(0 as decimal(12,4)) as bq_hhfhbl, --本期:本期换货销售比例

		cast(0 as int) as bq_phfhsl, --本期:本期铺货销售数量
		cast(0 as decimal(12,2)) as bq_phfhje, --本期:本期铺货销售金额
		cast(0 as decimal(12,4)) as bq_phfhbl, --本期:本期铺货销售比例

		cast(0 as decimal(12,2)) as bq_wlfh, --本期:物料款=物料发货-物料退货
		cast(0 as decimal(12,2)) as bq_qtyspz_zj, --本期:其他应收
		cast(0 as decimal(12,2)) as bq_ysxj_zj, --本期:小计增加

		cast(0 as int) as bq_dbthsl, --本期:本期订补退货数量
		cast(0 as decimal(12,2)) as bq_dbthje, --本期:本期订补退货金额
		cast(0 as decimal(12,4)) as bq_dbthbl, --本期:本期订补退货比例

		cast(0 as int) as bq_hhthsl, --本期:本期换货退货数量
		cast(0 as decimal(12,2)) as bq_hhthje, --本期:本期换货退货金额
		cast(0 as decimal(12,4)) as bq_hhthbl, --本期:本期换货退货比例

		cast(0 as int) as bq_phthsl, --本期:本期铺货退货数量
		cast(0 as decimal(12,2)) as bq_phthje, --本期:本期铺货退货金额
		cast(0 as decimal(12,4)) as bq_phthbl, --本期:本期铺货退货比例

		cast(0 as decimal(12,2)) as bq_dbhkpz, --本期:订补回款凭证
		cast(0 as decimal(12,2)) as bq_phhkpz, --本期:铺货回款凭证
		cast(0 as decimal(12,2)) as bq_wlhkpz, --本期:物料回款凭证
	    
		cast(0 as decimal(12,2)) as bq_hkxjpz, --本期:回款凭证小计
	    
		cast(0 as decimal(12,2)) as bq_qtyspz_js, --本期:其他已收
		cast(0 as decimal(12,2)) as bq_ysxj_js, --本期:小计减少
	    
		cast(0 as decimal(12,2)) as qm_byjy, --期末:本期结余
		cast(0 as decimal(12,2)) as qm_yszk, --期末:应收账款结余
		cast(0 as decimal(12,2)) as qm_wtdx, --期末:委托代销结余
		cast(0 as decimal(12,2)) as qm_dj, --期末订金
	    
		isnull(a.p_pzsums, 0) as bzj ,--保证金
		isnull(a.p_djsums, 0) as djje ,--冻结金额
		isnull(a.p_sphksums,0) AS spdk --首批贷款
	into
		#tempbzj_djje
	from
		b_merchant a
		inner join #jms b on a.id = b.id
	where 1=1
		--and isnull(a.[states],0)=1 
		--and isnull(a.[comment],'')!=''
	order by
		a.merchantid; 
	    
	--select * from #tempbzj_djje a order by a.[merchantid];
	--return;
	
	/*******************类型,客户,保证金,冻结金额,批发商期初金额 end ********************/


	/*******************期初订金与期末订金 begin ********************/
	----加盟商初始
	--insert into #tempqcqmdjlist
	--select
	--	a.merchantid ,
	--	-isnull(a.begindentsums, 0) as begdj ,
	--	-isnull(a.begindentsums, 0) as enddj
	--from
	--	b_merchant a inner join	#jms b on a.id = b.id
	--where 1=1;

	----加盟商订金单
	--insert into #tempqcqmdjlist      
	--select
	--	a.merchantid ,
	--	sum(v.credit) as begdj ,
	--	0 as enddj
	--from
	--	c_indent a
	--	inner join vd_cindent v on a.beditid = v.beditid
	--	inner join #jms b on a.merchantid = b.merchantid
	--where
	--	a.sure > 0 
	--	and isnull(v.credit, 0) <> 0 
	--	and convert(char(10), a.surdate, 126) < @begdate
	--	and convert(char(10), a.surdate, 126) >=@orderstatrdate
	--group by
	--	a.merchantid; 

	--insert into #tempqcqmdjlist  
	--select
	--	a.merchantid ,
	--	-sum(v.bedit) as begdj ,
	--	0 as enddj
	--from
	--	c_indent a
	--	inner join vd_cindent v on a.beditid = v.beditid
	--	inner join #jms b on a.merchantid = b.merchantid
	--where
	--	a.sure > 0 
	--	and isnull(v.bedit, 0) <> 0 
	--	and convert(char(10), a.surdate, 126) < @begdate
	--	and convert(char(10), a.surdate, 126) >= @orderstatrdate
	--group by
	--	a.merchantid;

	--insert into #tempqcqmdjlist  
	--select
	--	a.get_mchid as merchantid ,
	--	-sum(a.indentsums) as begdj ,
	--	0 as enddj
	--from
	--	d_sell a
	--	inner join j_merchant j on a.get_mchid = j.merchantid
	--	inner join #jms b on a.get_mchid = b.merchantid
	--where
	--	1 = 1 
	--	and isnull(a.set_sure, 0) > 0 
	--	and isnull(a.indentsums, 0) > 0 
	--	and convert(char(10),a.setsure_date,126)<@begdate
	--	and convert(char(10),a.setsure_date,126)>=@orderstatrdate
	--group by
	--	a.get_mchid;
	   
	--insert into #tempqcqmdjlist      
	--select
	--	a.merchantid ,
	--	0 as begdj ,
	--	sum(v.credit) as enddj
	--from
	--	c_indent a
	--	inner join vd_cindent v on a.beditid = v.beditid
	--	inner join #jms b on a.merchantid = b.merchantid
	--where
	--	a.sure > 0 
	--	and isnull(v.credit, 0) <> 0 
	--	and convert(char(10),a.surdate,126)<=@enddate
	--group by
	--	a.merchantid;
	  
	--insert into #tempqcqmdjlist           
	--select
	--	a.merchantid ,
	--	0 as begdj ,
	--	-sum(v.bedit) as enddj
	--from
	--	c_indent a
	--	inner join vd_cindent v on a.beditid = v.beditid
	--	inner join #jms b on a.merchantid = b.merchantid
	--where
	--	a.sure > 0 
	--	and isnull(v.bedit, 0) <> 0 
	--	and convert(char(10), a.surdate, 126) <= @enddate
	--group by
	--	a.merchantid;    

	--insert into #tempqcqmdjlist           
	--select
	--	a.get_mchid as merchantid ,
	--	0 as begdj ,
	--	-sum(a.indentsums) as enddj
	--from
	--	d_sell a
	--	inner join j_merchant j on a.get_mchid = j.merchantid
	--	inner join #jms b on a.get_mchid = b.merchantid
	--where
	--	isnull(a.set_sure, 0) > 0 
	--	and isnull(a.indentsums, 0) > 0 
	--	and convert(char(10), a.setsure_date, 126) <= @enddate
	--group by
	--	a.get_mchid;    
	        
	--select
	--	--rtrim(ltrim(replace(replace(merchantid, char(13), ''), char(10), ''))) as merchantid ,
	--	merchantid,
	--	-1 * sum(begdj) as begdj ,
	--	-1 * sum(enddj) as enddj
	--into
	--	#tempqcqmdjsum
	--from
	--	#tempqcqmdjlist
	--group by
	--	--rtrim(ltrim(replace(replace(merchantid, char(13), ''), char(10), '')));
	--	merchantid;

	----select * from #tempqcqmdjsum;
	----select * from #tempbzj_djje;

	----期初期末定金
	--with dj as 
	--(
	--	select * from #tempqcqmdjsum
	--)
	--update a 
	--set a.[qc_dj]=b.[begdj],a.[qm_dj]=b.[enddj]
	--from #tempbzj_djje a inner join dj b on a.[merchantid]=b.[merchantid];
	
	--订金
    select
        a.merchant_id ,
        sum(isnull(b.yfsums, 0) - isnull(b.yssums, 0)) as djye
    into
        #merch_dj
    from
        dbo.u_certmch a ( nolock )
        inner join dbo.u_certsub b ( nolock ) on a.id = b.code
        inner join #jms t1 on t1.id = a.merchant_id
    where
        1 = 1 and a.d_type = 1 and a.sure > 0
    group by
        a.merchant_id;

	--定金占用
    select
        a.merchant_id ,
        sum(a.phwf_sums) as phwf_sums ,
        sum(a.phfc_sums) as phfc_sums ,
        sum(a.djkj_sums) as djkj_sums
    into #tempmerchantzy
    from
        dbo.view_merchant_account_records_ovsure a
        inner join #jms t1 on t1.id = a.merchant_id
    where
        1 = 1
    group by
        a.merchant_id;
	
	--期初期末定金
	update a 
	set a.[qc_dj]=d2.djye, --期初定金余额
		a.[qm_dj]=isnull(d2.djye,0) - isnull(s1.djkj_sums,0) --期末可用定金=定金可用余额-定金占用
	from #tempbzj_djje a 
		left join #tempmerchantzy s1 on a.merchant_id=s1.merchant_id
		left join #merch_dj d2 on a.merchant_id = d2.merchant_id;
		
	--select * from #tempbzj_djje a order by a.[merchantid];
	--return;
	/*******************期初订金与期末订金 end ********************/


	/*******************加盟商 收付款凭证 begin ********************/

	--其他（应收）：收款凭证单据摘要为调账的应收字段

	--订补回款：取收款凭证摘要为收订补货款的单据的已收
	--铺货回款：取收款凭证摘要为收铺货货款的单据的已收
	--物料回款：取收款凭证摘要为收物料款的单据的已收
	--其他（已收）：收款凭证单据摘要为调账的已收

	--select
	--	a.merchantid ,
	--	convert(varchar(10),[a].[surdate],126) as surdate,
	--	ltrim(rtrim(b.[pricis])) as pricis,
	--	sum(isnull(b.bedit,0)) as bedit ,--应收
	--	sum(isnull(b.credit,0)) as credit ,--已收
	--	sum(isnull(b.bedit, 0) - isnull(b.credit, 0)) as sums --未收
	--into #tempsfkpz
	--from
	--	c_bedit a
	--	inner join c_beditsub b on a.beditid = b.beditid
	--	inner join #jms c 
	--	--on replace(replace(a.merchantid,char(13),''),char(10),'')=c.merchantid
	--	on a.[merchantid]=c.[merchantid]
	--where
	--	1 = 1  
	--	and isnull(a.sure,0) > 0
	--	and convert(varchar(10),[a].[surdate],126)>=@orderstatrdate
	--	and convert(varchar(10),[a].[surdate],126)<=@enddate
	--	and ltrim(rtrim(b.[pricis]))in ('订补调账','铺货调账','收订补货款','收铺货货款','收物料款')
	--group by a.merchantid,convert(varchar(10),[a].[surdate],126),ltrim(rtrim(b.[pricis]))
	--order by a.merchantid,convert(varchar(10),[a].[surdate],126),ltrim(rtrim(b.[pricis]));
	
	--明细数据
	--select
	--	a.merchantid ,
	--	convert(varchar(10),[a].[surdate],126) as surdate,
	--	ltrim(rtrim(b.[pricis])) as pricis,
	--	isnull(b.bedit,0) as bedit ,--应收
	--	isnull(b.credit,0) as credit ,--已收
	--	isnull(b.bedit, 0) - isnull(b.credit, 0) as sums, --未收
	--	(case when isnull(b.bedit,0)>0 then 1 else -1 end) as bedit_type,
	--	(case when isnull(b.credit,0)>0 then 1 else -1 end) as credit_type
	--into #tempsfkpz
	--from
	--	c_bedit a
	--	inner join c_beditsub b on a.beditid = b.beditid
	--	inner join #jms c 
	--	--on replace(replace(a.merchantid,char(13),''),char(10),'')=c.merchantid
	--	on a.[merchantid]=c.[merchantid]
	--where
	--	1 = 1  
	--	and isnull(a.sure,0) > 0
	--	and convert(varchar(10),[a].[surdate],126)>=@orderstatrdate
	--	and convert(varchar(10),[a].[surdate],126)<=@enddate
	--	and ltrim(rtrim(b.[pricis]))in ('订补调账','铺货调账','收订补货款','收铺货货款','收物料款')
	----group by a.merchantid,convert(varchar(10),[a].[surdate],126),ltrim(rtrim(b.[pricis]))
	--order by a.merchantid,convert(varchar(10),[a].[surdate],126),ltrim(rtrim(b.[pricis]));
	
	select
		a.[merchant_id] ,
		d.merchantid,
		convert(varchar(10),[a].[sure_date],126) as surdate,
		ltrim(rtrim(b.st_zy)) as pricis,
		isnull(b.[yfsums],0) as bedit ,--应收
		isnull(b.[yssums],0) as credit ,--已收
		isnull(b.[yfsums], 0) - isnull(b.[yssums], 0) as sums, --未收
		(case when isnull(b.[yfsums],0)>0 then 1 else -1 end) as bedit_type,
		(case when isnull(b.[yssums],0)>0 then 1 else -1 end) as credit_type
	into #tempsfkpz
	from
		u_certmch a
		inner join u_certsub b on a.id = b.code
		inner join #jms c on a.[merchant_id]=c.id
		left join #tempbzj_djje d on a.[merchant_id]=d.[merchant_id]
	where
		1 = 1  
		and isnull(a.sure,0) > 0
		and convert(varchar(10),[a].[sure_date],126)>=@orderstatrdate
		and convert(varchar(10),[a].[sure_date],126)<=@enddate
		and ltrim(rtrim(b.st_zy))in ('订补调账','铺货调账','收订补货款','收铺货货款','收物料款')
	--group by a.merchantid,convert(varchar(10),[a].[surdate],126),ltrim(rtrim(b.[st_zy]))
	order by a.[merchant_id],convert(varchar(10),[a].[sure_date],126),ltrim(rtrim(b.st_zy));

	--select * from #tempsfkpz
	--return;
	
	--本期业务
	if object_id('tempdb..#tempbq_dbphtzpz_bedit_z')<>0 drop table #tempbq_dbphtzpz_bedit_z;--本期订补调账+铺货调账的应收凭证，取正数，显示正数
	if object_id('tempdb..#tempbq_dbphtzpz_credit_f')<>0 drop table #tempbq_dbphtzpz_credit_f;--本期订补调账+铺货调账的已收凭证，取负数，显示正数

	if object_id('tempdb..#tempbq_dbtzpz_bedit_z')<>0 drop table #tempbq_dbtzpz_bedit_z;--本期订补调账的应收凭证，取正数
	if object_id('tempdb..#tempbq_dbtzpz_credit_f')<>0 drop table #tempbq_dbtzpz_credit_f;--本期订补调账的已收凭证，取负数

	if object_id('tempdb..#tempbq_phtzpz_bedit_z')<>0 drop table #tempbq_phtzpz_bedit_z;--本期铺货调账的应收凭证，取正数
	if object_id('tempdb..#tempbq_phtzpz_credit_f')<>0 drop table #tempbq_phtzpz_credit_f;--本期铺货调账的已收凭证，取负数

	if object_id('tempdb..#tempbq_dbhkpz')<>0 drop table #tempbq_dbhkpz;--本期订补回款凭证
	if object_id('tempdb..#tempbq_phhkpz')<>0 drop table #tempbq_phhkpz;--本期铺货回款凭证
	if object_id('tempdb..#tempbq_wlhkpz')<>0 drop table #tempbq_wlhkpz;--本期物料回款凭证

	--本期订补调账的应收凭证，取正数
	select merchantid,sum(isnull(bedit,0)) as bedit into #tempbq_dbtzpz_bedit_z from #tempsfkpz where surdate>=@begdate and pricis ='订补调账' and bedit_type=1 group by merchantid ;
	--本期订补调账的已收凭证，取负数
	select merchantid,sum(isnull(bedit,0)) as bedit into #tempbq_dbtzpz_credit_f from #tempsfkpz where surdate>=@begdate and pricis ='订补调账' and bedit_type=-1 group by merchantid ;

	--本期铺货调账的应收凭证，取正数
	select merchantid,sum(isnull(bedit,0)) as bedit into #tempbq_phtzpz_bedit_z from #tempsfkpz where surdate>=@begdate and pricis ='铺货调账' and bedit_type=1 group by merchantid ;
	--本期铺货调账的已收凭证，取负数
	select merchantid,sum(isnull(bedit,0)) as bedit into #tempbq_phtzpz_credit_f from #tempsfkpz where surdate>=@begdate and pricis ='铺货调账' and bedit_type=-1 group by merchantid ;

	--本期订补调账+铺货调账的应收凭证，取正数，显示正数
	select merchantid,sum(isnull(bedit,0)) as bedit into #tempbq_dbphtzpz_bedit_z from #tempsfkpz where surdate>=@begdate and pricis in ('订补调账','铺货调账') and bedit_type=1 group by merchantid ;
	--本期订补调账+铺货调账的已收凭证，取负数，显示正数
	select merchantid,sum(isnull(bedit,0)) as bedit into #tempbq_dbphtzpz_credit_f from #tempsfkpz where surdate>=@begdate and pricis in ('订补调账','铺货调账') and bedit_type=-1 group by merchantid ;

	select merchantid,sum(isnull(credit,0)) as credit into #tempbq_dbhkpz from #tempsfkpz where surdate>=@begdate and pricis='收订补货款' group by merchantid ;
	select merchantid,sum(isnull(credit,0)) as credit into #tempbq_phhkpz from #tempsfkpz where surdate>=@begdate and pricis='收铺货货款' group by merchantid ;
	select merchantid,sum(isnull(credit,0)) as credit into #tempbq_wlhkpz from #tempsfkpz where surdate>=@begdate and pricis='收物料款' group by merchantid ;

	--上期业务
	if object_id('tempdb..#tempsq_dbphtzpz_bedit_z')<>0 drop table #tempsq_dbphtzpz_bedit_z;--上期订补调账+铺货调账的应收凭证，取正数，显示正数
	if object_id('tempdb..#tempsq_dbphtzpz_credit_f')<>0 drop table #tempsq_dbphtzpz_credit_f;--上期订补调账+铺货调账的已收凭证，取负数，显示正数

	if object_id('tempdb..#tempsq_dbtzpz_bedit_z')<>0 drop table #tempsq_dbtzpz_bedit_z;--上期订补调账的应收凭证，取正数
	if object_id('tempdb..#tempsq_dbtzpz_credit_f')<>0 drop table #tempsq_dbtzpz_credit_f;--上期订补调账的已收凭证，取负数

	if object_id('tempdb..#tempsq_phtzpz_bedit_z')<>0 drop table #tempsq_phtzpz_bedit_z;--上期铺货调账的应收凭证，取正数
	if object_id('tempdb..#tempsq_phtzpz_credit_f')<>0 drop table #tempsq_phtzpz_credit_f;--上期铺货调账的已收凭证，取负数

	if object_id('tempdb..#tempsq_dbhkpz')<>0 drop table #tempsq_dbhkpz;--上期订补回款凭证
	if object_id('tempdb..#tempsq_phhkpz')<>0 drop table #tempsq_phhkpz;--上期铺货回款凭证
	if object_id('tempdb..#tempsq_wlhkpz')<>0 drop table #tempsq_wlhkpz;--上期物料回款凭证


	--上期订补调账的应收凭证，取正数
	select merchantid,sum(isnull(bedit,0)) as bedit into #tempsq_dbtzpz_bedit_z from #tempsfkpz where surdate<@begdate and pricis ='订补调账' and bedit_type=1 group by merchantid ;
	--上期订补调账的已收凭证，取负数
	select merchantid,sum(isnull(bedit,0)) as bedit into #tempsq_dbtzpz_credit_f from #tempsfkpz where surdate<@begdate and pricis ='订补调账' and bedit_type=-1 group by merchantid ;

	--上期铺货调账的应收凭证，取正数
	select merchantid,sum(isnull(bedit,0)) as bedit into #tempsq_phtzpz_bedit_z from #tempsfkpz where surdate<@begdate and pricis ='铺货调账' and bedit_type=1 group by merchantid ;
	--上期铺货调账的已收凭证，取负数
	select merchantid,sum(isnull(bedit,0)) as bedit into #tempsq_phtzpz_credit_f from #tempsfkpz where surdate<@begdate and pricis ='铺货调账' and bedit_type=-1 group by merchantid ;

	--上期订补调账+铺货调账的应收凭证，取正数，显示正数
	select merchantid,sum(isnull(bedit,0)) as bedit into #tempsq_dbphtzpz_bedit_z from #tempsfkpz where surdate<@begdate and pricis in ('订补调账','铺货调账') and bedit_type=1 group by merchantid ;
	--上期订补调账+铺货调账的已收凭证，取负数，显示正数
	select merchantid,sum(isnull(bedit,0)) as bedit into #tempsq_dbphtzpz_credit_f from #tempsfkpz where surdate<@begdate and pricis in ('订补调账','铺货调账') and bedit_type=-1 group by merchantid ;

	select merchantid,sum(isnull(credit,0)) as credit into #tempsq_dbhkpz from #tempsfkpz where surdate<@begdate and pricis='收订补货款' group by merchantid ;
	select merchantid,sum(isnull(credit,0)) as credit into #tempsq_phhkpz from #tempsfkpz where surdate<@begdate and pricis='收铺货货款' group by merchantid ;
	select merchantid,sum(isnull(credit,0)) as credit into #tempsq_wlhkpz from #tempsfkpz where surdate<@begdate and pricis='收物料款' group by merchantid ;

	/*******************加盟商 收付款凭证 end ********************/




	/*******************正常发货-统计单据明细 begin ********************/

	--1.总部发货
	--insert into #tempselllist
	--select
	--	'发货收货单' as order_type, 
	--	a.parentid as merchantid,
	--	a.[selltype],
	--	convert(varchar(10), a.[setsure_date], 126) as sure_date,
	--	--sum(isnull(a.[znums],0)) as znums,
	--	--sum(isnull(a.[zssums],0)) as zssums
	--	 sum(d.set_nums) as znums,
	--	 sum(d.s_price*d.set_nums) as zssums
	--from
	--	[dbo].[d_sell] a
	--	inner join d_sellsub d on a.[sellid]=d.[sellid]
	--	inner join [dbo].[j_depot] b on a.[set_depotid]=b.[depotid]
	--	inner join #jms c on a.parentid =c.[merchantid]
	--where
	--	1 = 1
	--	and a.get_mchid<>b.unitid
	--	--and b.[m_type] in (0,1)
	--	and isnull(a.dtype,0)=0
	--	and isnull(a.[set_sure],0)=1
	--	and convert(varchar(10),[a].[setsure_date],126)>=@orderstatrdate
	--	and convert(varchar(10),[a].[setsure_date],126)<=@enddate
	--	and isnull(selltype,'')!=''
	--group by a.parentid,a.[selltype],convert(varchar(10), a.[setsure_date], 126)
	--order by a.parentid,a.[selltype];

	--2.分支发货
	--insert into #tempselllist
	--select 
	--	'发货收货单' as order_type, 
	--	a.get_mchid as merchantid,
	--	a.[selltype],
	--	convert(varchar(10), a.[setsure_date], 126) as sure_date,
	--	--sum(isnull(a.[znums],0)) as znums,
	--	--sum(isnull(a.[zssums],0)) as zssums
	--	 sum(d.set_nums) as znums,
	--	 sum(d.s_price*d.set_nums) as zssums
	--from
	--	[dbo].[d_sell] a
	--	inner join d_sellsub d on a.[sellid]=d.[sellid]
	--	inner join [dbo].[j_depot] b on a.[set_depotid]=b.[depotid]
	--	inner join #jms c on a.get_mchid =c.[merchantid]
	--where
	--	1 = 1
	--	and a.get_mchid<>b.unitid
	--	and isnull(a.dtype,0)=1
	--	and isnull(a.[set_sure],0)=1
	--	and convert(varchar(10),[a].[setsure_date],126)>=@orderstatrdate
	--	and convert(varchar(10),[a].[setsure_date],126)<=@enddate
	--	and isnull(selltype,'')!=''
	--group by a.[get_mchid],a.[selltype],convert(varchar(10), a.[setsure_date], 126)
	--order by a.[get_mchid],a.[selltype];

	--3.总部跨区调拨发货:总部收
	--insert into #tempselllist
	--select
	--	'跨区调拨收货单' as order_type, 
	--	a.get_parentid as merchantid ,
	--	a.getselltype as selltype ,
	--	convert(varchar(10), a.[setsure_date], 126) as sure_date,
	--	--sum(isnull(a.[znums], 0)) as znums ,
	--	--sum(isnull(a.[zssums], 0)) as zssums
	--	sum(b.set_nums) as znums ,
	--	sum(b.s_price*b.set_nums) as zssums
	--from
	--	d_msell a
	--	inner join d_msellsub b  on a.[msellid]=b.[msellid]
	--	inner join #jms c on a.get_parentid = c.[merchantid]
	--where
	--	1 = 1 
	--	and isnull(a.set_sure, 0) > 0 
	--	and convert(varchar(10),[a].[setsure_date],126)>=@orderstatrdate
	--	and convert(varchar(10),[a].[setsure_date],126)<=@enddate
	--	and not (a.set_parentid=a.get_parentid and a.set_mchid<>a.get_mchid and a.get_mchid=a.set_parentid)--总部收
	--	and isnull(a.dtype,0)=0
	--	and isnull(getselltype,'')!=''
	--group by a.get_parentid,a.getselltype,convert(varchar(10), a.[setsure_date], 126)
	--order by a.get_parentid,a.getselltype;

	--4.分支跨区调拨发货:分支收
	--insert into #tempselllist
	--select
	--	'跨区调拨收货单' as order_type, 
	--	a.get_mchid as merchantid ,
	--	a.getselltype as selltype ,
	--	convert(varchar(10), a.[setsure_date], 126) as sure_date,
	--	--sum(isnull(a.[znums], 0)) as znums ,
	--	--sum(isnull(a.[zssums], 0)) as zssums
	--	sum(b.set_nums) as znums ,
	--	sum(b.s_price*b.set_nums) as zssums
	--from
	--	d_msell a
	--	inner join d_msellsub b  on a.[msellid]=b.[msellid]
	--	inner join #jms c on a.get_mchid = c.[merchantid]
	--where
	--	1 = 1 
	--	and isnull(a.set_sure, 0) > 0 
	--	and convert(varchar(10),[a].[setsure_date],126)>=@orderstatrdate
	--	and convert(varchar(10),[a].[setsure_date],126)<=@enddate
	--	and not (a.set_parentid=a.get_parentid and a.set_mchid<>a.get_mchid and a.get_mchid=a.set_parentid)--分支收
	--	and isnull(a.dtype,0)=1
	--	and isnull(a.getselltype,'')!=''
	--group by a.get_mchid,a.getselltype,convert(varchar(10),[a].[setsure_date],126)
	--order by a.get_mchid,a.getselltype;

	--select * from #tempselllist a where a.[sure_date]>='2018-12-01'	order by a.[sure_date] 
	
	--1.总部发货-店铺收货
	insert into #tempselllist
	select
		'发货收货单' as order_type, 
		a.[merchant_id],
		--max(c.[merchantid]) as merchantid,
		a.[selltype],
		convert(varchar(10), a.sure_date, 126) as sure_date,
		 sum(d.nums) as znums,
		 sum(d.s_price*d.nums) as zssums
	from
		[dbo].[u_sell] a
		inner join u_sellsub d on a.id=d.code
		--inner join [dbo].[j_depot] b on a.[set_depotid]=b.[depotid]
		inner join #jms c on a.[merchant_id] =c.[id]
        inner join dbo.b_merchant mf ON A.setmerchant_id=mf.id
        inner join dbo.b_merchant ms ON A.merchant_id=ms.id
	where
		1 = 1
		and isnull(a.sure,0)=1
		and convert(varchar(10),[a].sure_date,126)>=@orderstatrdate
		and convert(varchar(10),[a].sure_date,126)<=@enddate
		and isnull(selltype,'')!=''
        and a.[setmerchant_id] <> a.[merchant_id] --同一个机构下面的同级店铺发货数据不取
        AND mf.parentid<>ms.parentid --1级和自己下面2级的不取
	group by a.[merchant_id],a.[selltype],convert(varchar(10), a.sure_date, 126)
	order by a.[merchant_id],a.[selltype];
	
	--2.跨区调拨：跨区调入
	insert into #tempselllist
	select
		'跨区调拨收货单' as order_type, 
		a.merchant_id,
		--max(c.[merchantid]) as merchantid,
		a.getselltype as selltype ,
		convert(varchar(10), a.[sure_date], 126) as sure_date,
		sum(b.[nums]) as znums ,
		sum(b.get_s_price*b.nums) as zssums  --get_s_price
	from
		u_msell a
		inner join u_msellsub b on a.[id] = b.[code]
		inner join #jms c on a.[merchant_id]=c.[id] 
        inner join dbo.b_merchant mf ON A.setmerchant_id=mf.id
        inner join dbo.b_merchant ms ON A.merchant_id=ms.id
	where
		1 = 1 
		and isnull(a.sure, 0) =1
		and convert(varchar(10),[a].sure_date,126)>=@orderstatrdate
		and convert(varchar(10),[a].sure_date,126)<=@enddate
		and isnull(getselltype,'')!=''
        AND mf.parentid<>ms.parentid --1级和自己下面2级的不取
	group by a.[merchant_id],a.getselltype,convert(varchar(10), a.[sure_date], 126)
	order by a.[merchant_id],a.getselltype;
	
	--汇总明细
	select order_type,a.[merchant_id],max(b.[merchantid]) as [merchantid] ,[selltype] ,sure_date,sum(isnull(a.[znums], 0)) as znums ,sum(isnull(a.[zssums], 0)) as zssums 
	into #tempsellmain	
	from #tempselllist a left join #tempbzj_djje b on a.[merchant_id]=b.[merchant_id]
	group by order_type,a.[merchant_id] ,[selltype],sure_date 
	order by a.[merchant_id] ,[selltype];
	
	--select * from #tempsellmain a where a.[sure_date]>='2018-12-01'	order by a.[sure_date] 

	/*******************正常发货-统计单据明细 end ********************/




	/*******************退货发货-统计单据明细 begin ********************/
	----总部退货
	--insert into #cwoutindent1tmp
	--select
	--	'退货发货单' as order_type, 
	--	a.parentid as merchantid ,
	--	a.[selltype] ,
	--	convert(varchar(10),[a].sure_date,126) as sure_date,
	--	--sum(isnull(a.[znums], 0)) as znums ,
	--	--sum(isnull(a.[zssums], 0)) as zssums
	--	sum(b.nums) as znums ,
	--	sum(b.s_price*b.nums) as zssums
	--from
	--	d_outindent a
	--	inner join d_outindentsub b on a.[outindentid]=b.[outindentid]
	--	inner join j_depot c on a.depotid = c.depotid
	--	inner join #jms d 
	--	--on replace(replace(a.parentid,char(13),''),char(10),'')=d.merchantid
	--	on a.parentid = d.[merchantid]
	--where 1=1
	--	and a.merchantid <> c.unitid
	--	and convert(varchar(10),[a].sure_date,126)>=@orderstatrdate
	--	and convert(varchar(10),[a].sure_date,126)<=@enddate
	--	and isnull(a.sure,0)>0  
	--	and isnull(a.dtype,0)=0
	--	and isnull(selltype,'')!=''
	--group by 
	--	a.parentid,
	--	a.[selltype],
	--	convert(varchar(10),[a].sure_date,126)

	----分支退货
	--insert into #cwoutindent1tmp
	--select
	--	'退货发货单' as order_type, 
	--	a.merchantid ,
	--	a.[selltype] ,
	--	convert(varchar(10),[a].sure_date,126) as sure_date,
	--	--sum(isnull(a.[znums], 0)) as znums ,
	--	--sum(isnull(a.[zssums], 0)) as zssums
	--	sum(b.nums) as znums ,
	--	sum(b.s_price*b.nums) as zssums
	--from
	--	d_outindent a
	--	inner join d_outindentsub b on a.[outindentid]=b.[outindentid]
	--	inner join j_depot c on a.depotid = c.depotid
	--	inner join #jms d --on replace(replace(a.merchantid,char(13),''),char(10),'')=d.merchantid
	--	on a.merchantid = d.[merchantid]
	--where
	--	a.merchantid <> c.unitid
	--	and convert(varchar(10),[a].sure_date,126)>=@orderstatrdate
	--	and convert(varchar(10),[a].sure_date,126)<=@enddate
	--	and isnull(a.sure, 0) > 0 
	--	and isnull(a.dtype, 0) = 1
	--	and isnull(selltype,'')!=''
	--group by 
	--	a.merchantid,
	--	a.[selltype],
	--	convert(varchar(10),[a].sure_date,126);

	----总部跨区调拨:总部发
	--insert into #cwoutindent1tmp
	--select
	--	'跨区调拨发货单' as order_type, 
	--	a.set_parentid as merchantid ,
	--	a.[selltype] ,
	--	convert(varchar(10),[a].setsure_date,126) as sure_date,
	--	--sum(isnull(a.[znums], 0)) as znums ,
	--	--sum(isnull(a.[zssums], 0)) as zssums
	--	sum(b.set_nums) as znums ,
	--	sum(b.s_price1*b.set_nums) as zssums
	--from
	--	d_msell a
	--	inner join d_msellsub b  on a.[msellid]=b.[msellid]
	--	inner join #jms d --on replace(replace(a.set_parentid,char(13),''),char(10),'')=c.merchantid
	--	on a.[set_parentid] = d.merchantid
	--where
	--	1 = 1
	--	and not (a.set_parentid=a.get_parentid and a.set_mchid<>a.get_mchid and a.set_mchid=a.set_parentid)--总部发
	--	and convert(varchar(10),[a].setsure_date,126)>=@orderstatrdate
	--	and convert(varchar(10),[a].setsure_date,126)<=@enddate
	--	and isnull(a.set_sure, 0) > 0 
	--	and isnull(a.dtype, 0) = 0
	--	and isnull(selltype,'')!=''
	--group by
	--	a.set_parentid ,
	--	a.[selltype],
	--	convert(varchar(10),[a].setsure_date,126);

	----分支跨区调拨:分支发
	--insert into #cwoutindent1tmp
	--select
	--	'跨区调拨发货单' as order_type, 
	--	a.set_mchid as merchantid ,
	--	a.[selltype] ,
	--	convert(varchar(10),[a].setsure_date,126) as sure_date,
	--	--sum(isnull(a.[znums], 0)) as znums ,
	--	--sum(isnull(a.[zssums], 0)) as zssums
	--	sum(b.set_nums) as znums ,
	--	sum(b.s_price1*b.set_nums) as zssums
	--from
	--	d_msell a
	--	inner join d_msellsub b  on a.[msellid]=b.[msellid]
	--	inner join #jms d --on replace(replace(a.set_mchid,char(13),''),char(10),'')=c.merchantid
	--	on a.set_mchid = d.merchantid
	--where
	--	1 = 1
	--	and not (a.set_parentid=a.get_parentid and a.set_mchid<>a.get_mchid and a.set_mchid=a.set_parentid)--分支发
	--	and convert(varchar(10),[a].setsure_date,126)>=@orderstatrdate
	--	and convert(varchar(10),[a].setsure_date,126)<=@enddate
	--	and isnull(a.set_sure, 0) > 0 
	--	and isnull(a.dtype, 0) = 1
	--	and isnull(selltype,'')!=''
	--group by
	--	a.set_mchid ,
	--	a.[selltype],
	--	convert(varchar(10),[a].setsure_date,126);

	--select * from #cwoutindent1tmp a where a.[sure_date]>='2018-12-01' order by a.[sure_date] 

	--1.门店退货
	insert into #cwoutindent1tmp
	select
		'退货发货单' as order_type, 
		a.setmerchant_id as merchant_id,
		--max(d.[merchantid]) as merchantid,
		a.[selltype] ,
		convert(varchar(10),[a].sure_date,126) as sure_date,
		sum(b.nums) as znums ,
		sum(b.s_price*b.nums) as zssums
	from
		u_outindent a
		inner join u_outindentsub b on a.id=b.code
		--inner join j_depot c on a.depotid = c.depotid
		inner join #jms d on a.setmerchant_id = d.[id]
		INNER JOIN dbo.b_merchant mf ON A.setmerchant_id=mf.id
		INNER JOIN dbo.b_merchant ms ON A.merchant_id=ms.id
	where 1=1
		and isnull(a.sure,0)=1
		and convert(varchar(10),[a].sure_date,126)>=@orderstatrdate
		and convert(varchar(10),[a].sure_date,126)<=@enddate
		and isnull(a.selltype,'')!=''
        and a.[setmerchant_id] <> a.[merchant_id] --同一个机构下面的同级店铺退货数据不取
        AND mf.parentid<>ms.parentid --1级和自己下面2级的不取
	group by 
		a.setmerchant_id,
		a.[selltype],
		convert(varchar(10),[a].sure_date,126)
	order by a.setmerchant_id,a.selltype,convert(varchar(10), a.[sure_date], 126);
	
	--2.跨区调出
	insert into #cwoutindent1tmp
	select
		'跨区调拨发货单' as order_type, 
		a.setmerchant_id as merchant_id,
		--max(c.[merchantid]) as merchantid,
		a.getselltype as selltype ,
		convert(varchar(10), a.[sure_date], 126) as sure_date,
		sum(b.[nums]) as znums ,
		sum(b.s_price*b.nums) as zssums  --get_s_price
	from
		u_msell a
		inner join u_msellsub b on a.[id] = b.[code]
		inner join #jms c on a.setmerchant_id=c.[id] 
		INNER JOIN dbo.b_merchant mf ON A.setmerchant_id=mf.id
		INNER JOIN dbo.b_merchant ms ON A.merchant_id=ms.id
	where
		1 = 1 
		and isnull(a.sure, 0) =1
		and convert(varchar(10),[a].sure_date,126)>=@orderstatrdate
		and convert(varchar(10),[a].sure_date,126)<=@enddate
		and isnull(getselltype,'')!=''
        AND mf.parentid<>ms.parentid --1级和自己下面2级的不取
	group by a.setmerchant_id,a.getselltype,convert(varchar(10), a.[sure_date], 126)
	order by a.setmerchant_id,a.getselltype,convert(varchar(10), a.[sure_date], 126);

	--汇总明细
	select order_type,a.[merchant_id],max(b.merchantid) as merchantid ,a.[selltype] ,sure_date,sum(isnull(a.[znums], 0)) as znums ,sum(isnull(a.[zssums], 0)) as zssums	
	into #cwoutindent1	
	from #cwoutindent1tmp a	left join #tempbzj_djje b on a.[merchant_id]=b.[merchant_id]
	group by order_type,a.[merchant_id] ,a.[selltype],sure_date	
	order by a.[merchant_id] ,a.[selltype];
	 
	--select * from #cwoutindent1 a where a.[sure_date]>='2018-12-01' order by a.[sure_date] 
	
	/*******************退货发货-统计单据明细 end ********************/


	/*******************正常发货-按发货类型统计单据 begin ********************/
	--订补发货,换货发货,铺货发货,物料发货

	--本期业务
	if object_id('tempdb..#tempsellbq_dbfh')<>0 drop table #tempsellbq_dbfh;--本期订补销售
	if object_id('tempdb..#tempsellbq_hhfh')<>0 drop table #tempsellbq_hhfh;--本期换货销售
	if object_id('tempdb..#tempsellbq_phfh')<>0 drop table #tempsellbq_phfh;--本期铺货销售
	
	if object_id('tempdb..#tempsellbq_wlfh')<>0 drop table #tempsellbq_wlfh;--本期物料款：物料发货
	if object_id('tempdb..#tempsellbq_wlth')<>0 drop table #tempsellbq_wlth;--本期物料款：物料退货

	if object_id('tempdb..#tempbq_yszj')<>0 drop table #tempbq_yszj;--本期应收账款增加

	select [merchantid],sum(isnull(a.[znums], 0)) as znums,sum(isnull(a.[zssums], 0)) as zssums into #tempsellbq_dbfh from #tempsellmain a where [a].[sure_date]>=@begdate and [selltype] in ( '订货发货','补货发货','买断发货','调货发货','现货订货','退收差异','赠送' ) group by [merchantid];
	select [merchantid],sum(isnull(a.[znums], 0)) as znums,sum(isnull(a.[zssums], 0)) as zssums into #tempsellbq_hhfh from #tempsellmain a where [a].[sure_date]>=@begdate and [selltype] ='换货发货' group by [merchantid];
	select [merchantid],sum(isnull(a.[znums], 0)) as znums,sum(isnull(a.[zssums], 0)) as zssums into #tempsellbq_phfh from #tempsellmain a where [a].[sure_date]>=@begdate and [selltype] in ('铺货发货','代销发货') group by [merchantid];
	
	--物料发货
	select [merchantid],sum(isnull(a.[znums], 0)) as znums,sum(isnull(a.[zssums], 0)) as zssums into #tempsellbq_wlfh from #tempsellmain a where [selltype] ='物料发货' and [sure_date]>=@begdate group by [merchantid];
	--物料退货
	select [merchantid],sum(isnull(a.[znums], 0)) as znums ,sum(isnull(a.[zssums],0)) as zssums into #tempsellbq_wlth from #cwoutindent1 a where [selltype] ='物料退货' and [sure_date]>=@begdate group by [merchantid];   

	--select * from #tempsellbq_dbfh;
	--select * from #tempsellbq_hhfh;
	--select * from #tempsellbq_phfh;
	--select * from #tempsellbq_wlfh;
	--select * from #tempsellbq_wlth;

	select
		a.[merchantid] ,
		isnull(b.znums,0) as dbfh_sl ,
		isnull(b.zssums,0) as dbfh_je ,
	    
		isnull(c.znums,0) as hhfh_sl ,
		isnull(c.zssums,0) as hhfh_je ,
	    
		isnull(d.znums,0) as phfh_sl ,
		isnull(d.zssums,0) as phfh_je ,
	    
		isnull(e.znums,0) as wlfh_sl ,
		isnull(e.zssums,0)-isnull(l.[zssums], 0) as wlfh_je,--本期物料款：物料发货-物料退货
	    
		isnull(f.[bedit],0) as qtys_bedit, --本期其他应收:本期订补调账+铺货调账的应收凭证，取正数，显示正数
		isnull(b.zssums,0)+isnull(c.zssums,0)+isnull(d.zssums,0)+isnull(e.zssums,0)-isnull(l.[zssums], 0)+isnull(f.[bedit],0) as byys_zj_xj,	--本期应收账款增加小计
		isnull(b.zssums,0)+isnull(c.zssums,0)+isnull(e.zssums,0)+isnull(g.[bedit],0) as byyszk_zj_jy, --本期应收账款增加结余:本期订补销售金额+本期换货销售金额+本期物料款+本期收款凭证摘要为订补调账应收列正数
		isnull(d.zssums,0)+isnull(h.[bedit],0) as wtdx_zj_jy --本期委托代销增加小计:本期铺货销售金额+本期收款凭证摘要为铺货调账应收列正数
	into #tempbq_yszj
	from
		#tempbzj_djje a
		left join #tempsellbq_dbfh b on a.[merchantid] = b.[merchantid]
		left join #tempsellbq_hhfh c on a.[merchantid] = c.[merchantid]
		left join #tempsellbq_phfh d on a.[merchantid] = d.[merchantid]
		left join #tempsellbq_wlfh e on a.[merchantid] = e.[merchantid]
		left join #tempbq_dbphtzpz_bedit_z f on a.[merchantid]=f.[merchantid] 
		left join #tempbq_dbtzpz_bedit_z g on a.[merchantid]=g.[merchantid]
		left join #tempbq_phtzpz_bedit_z h on a.[merchantid]=h.[merchantid]
		left join #tempsellbq_wlth l on a.[merchantid]=l.[merchantid];
	
	--本期应收账款增加明细
	with bqzj as 
	(
		select * from #tempbq_yszj
	)
	update
		a
	set
		a.[bq_dbfhsl] = b.dbfh_sl ,
		a.[bq_dbfhje] = b.[dbfh_je] ,
		a.[bq_hhfhsl] = b.hhfh_sl ,
		a.[bq_hhfhje] = b.hhfh_je ,
		a.[bq_phfhsl] = b.phfh_sl ,
		a.[bq_phfhje] = b.phfh_je ,
		a.[bq_wlfh] = b.[wlfh_je] ,--本期物料款：物料发货-物料退货
		a.[bq_qtyspz_zj] = b.[qtys_bedit] ,
		a.bq_ysxj_zj = b.[byys_zj_xj]
	from
		#tempbzj_djje a
		inner join [bqzj] b on a.[merchantid] = b.[merchantid];
	  
	--上期业务 
	if object_id('tempdb..#tempsellsq_dbfh')<>0 drop table #tempsellsq_dbfh;--上期订补销售
	if object_id('tempdb..#tempsellsq_hhfh')<>0 drop table #tempsellsq_hhfh;--上期换货销售
	if object_id('tempdb..#tempsellsq_phfh')<>0 drop table #tempsellsq_phfh;--上期铺货销售
	
	if object_id('tempdb..#tempsellsq_wlfh')<>0 drop table #tempsellsq_wlfh;--上期物料款：物料发货
	if object_id('tempdb..#tempsellsq_wlth')<>0 drop table #tempsellsq_wlth;--上期物料款：物料退货

	if object_id('tempdb..#tempsq_yszj')<>0 drop table #tempsq_yszj;--上期应收账款增加

	select [merchantid],sum(isnull(a.[znums], 0)) as znums,sum(isnull(a.[zssums], 0)) as zssums into #tempsellsq_dbfh from #tempsellmain a where [a].[sure_date]<@begdate and [selltype] in ( '订货发货','补货发货','买断发货','调货发货','现货订货','退收差异','赠送' )	group by [merchantid];
	select [merchantid],sum(isnull(a.[znums], 0)) as znums,sum(isnull(a.[zssums], 0)) as zssums into #tempsellsq_hhfh from #tempsellmain a where [a].[sure_date]<@begdate and [selltype] ='换货发货' group by [merchantid];
	select [merchantid],sum(isnull(a.[znums], 0)) as znums,sum(isnull(a.[zssums], 0)) as zssums into #tempsellsq_phfh from #tempsellmain a where [a].[sure_date]<@begdate and [selltype] in ('铺货发货','代销发货') group by [merchantid];
	
	--物料发货
	select [merchantid],sum(isnull(a.[znums], 0)) as znums,sum(isnull(a.[zssums], 0)) as zssums into #tempsellsq_wlfh from #tempsellmain a where [sure_date]<@begdate and [selltype] ='物料发货' group by [merchantid];
	--物料退货
	select [merchantid],sum(isnull(a.[znums], 0)) as znums,sum(isnull(a.[zssums], 0)) as zssums into #tempsellsq_wlth from #cwoutindent1 a where [sure_date]<@begdate and [selltype] ='物料退货' group by [merchantid];

	select
		a.[merchantid] ,
		isnull(b.znums,0) as dbfh_sl ,
		isnull(b.zssums,0) as dbfh_je ,
		isnull(c.znums,0) as hhfh_sl ,
		isnull(c.zssums,0) as hhfh_je ,
		isnull(d.znums,0) as phfh_sl ,
		isnull(d.zssums,0) as phfh_je ,
		isnull(e.znums,0) as wlfh_sl ,
		isnull(e.zssums,0)-isnull(l.[zssums], 0) as wlfh_je,--上期期物料款：上期物料发货-上期物料退货
		isnull(f.[bedit],0) as qtys_bedit, --上期其他应收:上期订补调账+铺货调账的应收凭证，取正数，显示正数
		isnull(b.zssums,0)+isnull(c.zssums,0)+isnull(d.zssums,0)+isnull(e.zssums,0)-isnull(l.[zssums], 0)+isnull(f.[bedit],0) as byys_zj_xj,	--上期应收账款增加小计
		isnull(b.zssums,0)+isnull(c.zssums,0)+isnull(e.zssums,0)+isnull(g.[bedit],0) as byyszk_zj_jy, --上期应收账款增加结余：上期订补销售金额+上期换货销售金额+上期物料款+上期收款凭证摘要为订补调账应收列正数
		isnull(d.zssums,0)+isnull(h.[bedit],0) as wtdx_zj_jy --上期委托代销增加小计:上期铺货销售金额+上期收款凭证摘要为铺货调账应收列正数
	into #tempsq_yszj
	from
		#tempbzj_djje a
		left join #tempsellsq_dbfh b on a.[merchantid] = b.[merchantid]
		left join #tempsellsq_hhfh c on a.[merchantid] = c.[merchantid]
		left join #tempsellsq_phfh d on a.[merchantid] = d.[merchantid]
		left join #tempsellsq_wlfh e on a.[merchantid] = e.[merchantid]
		left join #tempsq_dbphtzpz_bedit_z f on a.[merchantid]=f.[merchantid]
		left join #tempsq_dbtzpz_bedit_z g on a.[merchantid]=g.[merchantid]
		left join #tempsq_phtzpz_bedit_z h on a.[merchantid]=h.[merchantid]
		left join #tempsellsq_wlth l on a.[merchantid]=l.[merchantid];

		
	--select * from #tempbq_yszj;
	--select * from #tempsq_yszj;

	/*******************正常发货-按发货类型统计单据 end ********************/




	/*******************退货发货-按发货类型统计单据---begin********************/
	--订补退货,换货退货,铺货退货,物料退货

	--本期业务
	
	--本月订补退货明细：退货类型（订货退货、订补残次、特殊退货、跨季退货、调货退货）+跨区调拨发货单（订货发货、补发发货、调货发货、现货订货）
	if object_id('tempdb..#tempsellbq_dbth_sub')<>0 drop table #tempsellbq_dbth_sub;
	create table #tempsellbq_dbth_sub
	(
	  merchantid varchar(100) ,
	  znums int,
	  zssums numeric(12, 2)
	);
	
	--本月换货退货：取退货单退货类型为换货退货的单据数量，结算价金额 +跨区发货单类型为换货发货的数量和结算金额
	if object_id('tempdb..#tempsellbq_hhth_sub')<>0 drop table #tempsellbq_hhth_sub;
	create table #tempsellbq_hhth_sub
	(
	  merchantid varchar(100) ,
	  znums int,
	  zssums numeric(12, 2)
	);
	
	--本月铺货退货明细：铺货类型（铺货退货、代销退货、直营退货、铺货残次）+跨区调拨发货单（铺货发货）
	if object_id('tempdb..#tempsellbq_phth_sub')<>0 drop table #tempsellbq_phth_sub;
	create table #tempsellbq_phth_sub
	(
	  merchantid varchar(100) ,
	  znums int,
	  zssums numeric(12, 2)
	);
	
	if object_id('tempdb..#tempsellbq_dbth')<>0 drop table #tempsellbq_dbth;--本期订补退货
	if object_id('tempdb..#tempsellbq_hhth')<>0 drop table #tempsellbq_hhth;--本期换货退货
	if object_id('tempdb..#tempsellbq_phth')<>0 drop table #tempsellbq_phth;--本期铺货退货
	if object_id('tempdb..#tempbq_ysjs')<>0 drop table #tempbq_ysjs;--本期应收账款减少
	
	--select * from #tempsellbq_dbth_sub
	--select * from #cwoutindent1 a where sure_date>='2018-12-01' and [a].[order_type]='跨区调拨发货单' and [selltype] in ('订货发货','补货发货','调货发货','现货订货') order by [a].[sure_date]
	
	--本月订补退货：退货类型（订货退货、订补残次、特殊退货、跨季退货、调货退货）+跨区调拨发货单（订货发货、补发发货、调货发货、现货订货）
	--select [merchantid],sum(isnull(a.[znums], 0)) as znums ,sum(isnull(a.[zssums], 0)) as zssums into #tempsellbq_dbth from #cwoutindent1 a where sure_date>=@begdate and [selltype] in ('订货退货','订补残次','特殊退货','跨季退货','调货退货') group by [merchantid];
	insert into #tempsellbq_dbth_sub select [merchantid],sum(isnull(a.[znums], 0)) as znums ,sum(isnull(a.[zssums], 0)) as zssums from #cwoutindent1 a where sure_date>=@begdate and [a].[order_type]='退货发货单' and [selltype] in ('订货退货','订补残次','特殊退货','跨季退货','调货退货') group by [merchantid];
	insert into #tempsellbq_dbth_sub select [merchantid],sum(isnull(a.[znums], 0)) as znums ,sum(isnull(a.[zssums], 0)) as zssums from #cwoutindent1 a where sure_date>=@begdate and [a].[order_type]='跨区调拨发货单' and [selltype] in ('订货发货','补货发货','跨季发货','调货发货') group by [merchantid];
	select [merchantid],sum(isnull(a.[znums], 0)) as znums ,sum(isnull(a.[zssums], 0)) as zssums into #tempsellbq_dbth from #tempsellbq_dbth_sub a group by [merchantid];
	
	--本月换货退货：退货类型（换货退货）+跨区调拨发货单（换货发货）
	--select [merchantid],sum(isnull(a.[znums], 0)) as znums ,sum(isnull(a.[zssums], 0)) as zssums into #tempsellbq_hhth from #cwoutindent1 a where sure_date>=@begdate and [selltype] ='换货退货' group by [a].[merchantid];   
	insert into #tempsellbq_hhth_sub select [merchantid],sum(isnull(a.[znums], 0)) as znums ,sum(isnull(a.[zssums], 0)) as zssums from #cwoutindent1 a where sure_date>=@begdate and [a].[order_type]='退货发货单' and [selltype]= '换货退货' group by [merchantid];
	insert into #tempsellbq_hhth_sub select [merchantid],sum(isnull(a.[znums], 0)) as znums ,sum(isnull(a.[zssums], 0)) as zssums from #cwoutindent1 a where sure_date>=@begdate and [a].[order_type]='跨区调拨发货单' and [selltype]= '换货发货' group by [merchantid];
	select [merchantid],sum(isnull(a.[znums], 0)) as znums ,sum(isnull(a.[zssums], 0)) as zssums into #tempsellbq_hhth from #tempsellbq_hhth_sub a group by [a].[merchantid];   
	
	--本月铺货退货明细：铺货类型（铺货退货、代销退货、直营退货、铺货残次）+跨区调拨发货单（铺货发货）
	--select [merchantid],sum(isnull(a.[znums], 0)) as znums ,sum(isnull(a.[zssums], 0)) as zssums into #tempsellbq_phth from #cwoutindent1 a where sure_date>=@begdate and [selltype] in ('铺货退货','代销退货','直营退货','铺货残次') group by [a].[merchantid];    
	insert into #tempsellbq_phth_sub select [merchantid],sum(isnull(a.[znums], 0)) as znums ,sum(isnull(a.[zssums], 0)) as zssums from #cwoutindent1 a where sure_date>=@begdate and [a].[order_type]='退货发货单' and [selltype] in ('铺货退货','代销退货','直营退货','铺货残次') group by [a].[merchantid];    
	insert into #tempsellbq_phth_sub select [merchantid],sum(isnull(a.[znums], 0)) as znums ,sum(isnull(a.[zssums], 0)) as zssums from #cwoutindent1 a where sure_date>=@begdate and [a].[order_type]='跨区调拨发货单' and [selltype] ='铺货发货' group by [a].[merchantid];    
	select [merchantid],sum(isnull(a.[znums], 0)) as znums ,sum(isnull(a.[zssums], 0)) as zssums into #tempsellbq_phth from #tempsellbq_phth_sub a group by [merchantid];

	--select * from #tempsellbq_dbth;
	--select * from #tempsellbq_hhth;
	--select * from #tempsellbq_phth;
		
	select
		a.[merchantid] ,
		isnull(b.[znums], 0) as dbth_sl ,
		isnull(b.[zssums], 0) as dbth_je ,
		isnull(c.[znums], 0) as hhth_sl ,
		isnull(c.[zssums], 0) as hhth_je ,
		isnull(d.[znums], 0) as phth_sl ,
		isnull(d.[zssums], 0) as phth_je,
		isnull(f.[credit], 0) as dbhk_sums,
		isnull(g.[credit], 0) as phhk_sums,
		isnull(h.[credit], 0) as wlhk_sums,
		isnull(f.[credit], 0) +isnull(g.[credit], 0)+isnull(h.[credit], 0) as hkzp_xj,--回款小计
		abs(isnull(i.[bedit], 0)) as qtys_credit, --本期其他已收:本期订补调账+铺货调账的应收凭证，取负数，显示正数
		isnull(b.[zssums], 0) +isnull(c.[zssums], 0) +isnull(d.[zssums], 0)+isnull(f.[credit], 0) +isnull(g.[credit], 0)+isnull(h.[credit], 0)+abs(isnull(i.[bedit], 0)) as byys_js_xj, --本期应收账款减少小计
		isnull(b.[zssums], 0) -isnull(c.[zssums], 0) -isnull(f.[credit], 0)-isnull(h.[credit], 0) +isnull(k.[bedit], 0) as byyszk_js_jy, --本期应收账款减少结余：本期订补退货金额-本期换货退货金额-本期订补回款-本期物料回款+本期收款凭证摘要为订补调账应收列负数
		isnull(d.[zssums], 0) -isnull(g.[credit], 0) +isnull(j.[bedit], 0) as wtdx_js_jy --本期委托代销减少小计:本期铺货退货金额-本期铺货回款凭证金额+本期收款凭证摘要为铺货调账应收列负数
	into #tempbq_ysjs   
	from
		[#tempbzj_djje] a
		left join #tempsellbq_dbth b on a.[merchantid] = b.[merchantid]
		left join #tempsellbq_hhth c on a.[merchantid] = c.[merchantid]
		left join #tempsellbq_phth d on a.[merchantid] = d.[merchantid]
		left join #tempbq_dbhkpz f on a.[merchantid] = f.[merchantid]
		left join #tempbq_phhkpz g on a.[merchantid] = g.[merchantid]
		left join #tempbq_wlhkpz h on a.[merchantid] = h.[merchantid]
		left join #tempbq_dbphtzpz_credit_f i on a.[merchantid]=i.[merchantid]
		left join #tempbq_phtzpz_credit_f j on a.[merchantid]=j.[merchantid]
		left join #tempbq_dbtzpz_credit_f k on a.[merchantid]=k.[merchantid];
		
	--select * from #tempbq_dbphtzpz_credit_f;
	--select * from #tempbq_ysjs;

	--本期应收账款减少明细
	with bqjs as 
	(
		select * from #tempbq_ysjs
	)
	update
		a
	set
		a.[bq_dbthsl] = b.dbth_sl ,
		a.[bq_dbthje] = b.dbth_je ,
		a.[bq_hhthsl] = b.hhth_sl ,
		a.[bq_hhthje] = b.hhth_je ,
		a.[bq_phthsl] = b.phth_sl ,
		a.[bq_phthje] = b.phth_je ,
		a.[bq_dbhkpz]=b.dbhk_sums,
		a.[bq_phhkpz]=b.[phhk_sums],
		a.[bq_wlhkpz]=b.[wlhk_sums],
		a.[bq_hkxjpz]=b.hkzp_xj,
		a.[bq_qtyspz_js]=b.[qtys_credit],
		a.[bq_ysxj_js]=b.byys_js_xj
	from
		#tempbzj_djje a
		inner join bqjs b on a.[merchantid] = b.[merchantid];

	--上期业务

	--上期订补退货明细：退货类型（订货退货、订补残次、特殊退货、跨季退货、调货退货）+跨区调拨发货单（订货发货、补发发货、调货发货、现货订货）
	if object_id('tempdb..#tempsellsq_dbth_sub')<>0 drop table #tempsellsq_dbth_sub;
	create table #tempsellsq_dbth_sub
	(
	  merchantid varchar(100) ,
	  znums int,
	  zssums numeric(12, 2)
	);

	--上期换货退货：取退货单退货类型为换货退货的单据数量，结算价金额 +跨区发货单类型为换货发货的数量和结算金额
	if object_id('tempdb..#tempsellsq_hhth_sub')<>0 drop table #tempsellsq_hhth_sub;
	create table #tempsellsq_hhth_sub
	(
	  merchantid varchar(100) ,
	  znums int,
	  zssums numeric(12, 2)
	);
		
	--上期铺货退货明细：铺货类型（铺货退货、代销退货、直营退货、铺货残次）+跨区调拨发货单（铺货发货）
	if object_id('tempdb..#tempsellsq_phth_sub')<>0 drop table #tempsellsq_phth_sub;
	create table #tempsellsq_phth_sub
	(
	  merchantid varchar(100) ,
	  znums int,
	  zssums numeric(12, 2)
	);
	
	if object_id('tempdb..#tempsellsq_dbth')<>0 drop table #tempsellsq_dbth;--上期订补退货
	if object_id('tempdb..#tempsellsq_hhth')<>0 drop table #tempsellsq_hhth;--上期换货退货
	if object_id('tempdb..#tempsellsq_phth')<>0 drop table #tempsellsq_phth;--上期铺货退货
	if object_id('tempdb..#tempsq_ysjs')<>0 drop table #tempsq_ysjs;--上期应收账款减少

	--上期订补退货：上期退货+上期跨区调拨发货单
	--select [merchantid],sum(isnull(a.[znums], 0)) as znums ,sum(isnull(a.[zssums], 0)) as zssums into #tempsellsq_dbth from #cwoutindent1 a	where sure_date<@begdate and [selltype] in ('订货退货','订补残次','特殊退货','跨季退货','调货退货') group by [merchantid];
	insert into #tempsellsq_dbth_sub select [merchantid],sum(isnull(a.[znums], 0)) as znums ,sum(isnull(a.[zssums], 0)) as zssums from #cwoutindent1 a where sure_date<@begdate and [a].[order_type]='退货发货单' and [selltype] in ('订货退货','订补残次','特殊退货','跨季退货','调货退货') group by [merchantid];
	insert into #tempsellsq_dbth_sub select [merchantid],sum(isnull(a.[znums], 0)) as znums ,sum(isnull(a.[zssums], 0)) as zssums from #cwoutindent1 a where sure_date<@begdate and [a].[order_type]='跨区调拨发货单' and [selltype] in ('订货发货','补货发货','跨季发货','调货发货') group by [merchantid];
	select [merchantid],sum(isnull(a.[znums], 0)) as znums ,sum(isnull(a.[zssums], 0)) as zssums into #tempsellsq_dbth from #tempsellsq_dbth_sub a group by [merchantid];
	
	--上期换货退货：退货类型（换货退货）+跨区调拨发货单（换货发货）
	--select [merchantid],sum(isnull(a.[znums], 0)) as znums ,sum(isnull(a.[zssums], 0)) as zssums into #tempsellsq_hhth from #cwoutindent1 a where sure_date<@begdate and [selltype] = '换货退货' group by [a].[merchantid];   
	insert into #tempsellsq_hhth_sub select [merchantid],sum(isnull(a.[znums], 0)) as znums ,sum(isnull(a.[zssums], 0)) as zssums from #cwoutindent1 a where sure_date<@begdate and [a].[order_type]='退货发货单' and [selltype]= '换货退货' group by [merchantid];
	insert into #tempsellsq_hhth_sub select [merchantid],sum(isnull(a.[znums], 0)) as znums ,sum(isnull(a.[zssums], 0)) as zssums from #cwoutindent1 a where sure_date<@begdate and [a].[order_type]='跨区调拨发货单' and [selltype]= '换货发货' group by [merchantid];
	select [merchantid],sum(isnull(a.[znums], 0)) as znums ,sum(isnull(a.[zssums], 0)) as zssums into #tempsellsq_hhth from #tempsellsq_hhth_sub a group by [a].[merchantid];   
	
	--上期铺货退货明细：铺货类型（铺货退货、代销退货、直营退货、铺货残次）+跨区调拨发货单（铺货发货）
	--select [merchantid],sum(isnull(a.[znums], 0)) as znums ,sum(isnull(a.[zssums], 0)) as zssums into #tempsellsq_phth from #cwoutindent1 a where sure_date<@begdate and [selltype] in ('铺货退货','代销退货','直营退货','铺货残次') group by [a].[merchantid];
	insert into #tempsellsq_phth_sub select [merchantid],sum(isnull(a.[znums], 0)) as znums ,sum(isnull(a.[zssums], 0)) as zssums from #cwoutindent1 a where sure_date<@begdate and [a].[order_type]='退货发货单' and [selltype] in ('铺货退货','代销退货','直营退货','铺货残次') group by [a].[merchantid];    
	insert into #tempsellsq_phth_sub select [merchantid],sum(isnull(a.[znums], 0)) as znums ,sum(isnull(a.[zssums], 0)) as zssums from #cwoutindent1 a where sure_date<@begdate and [a].[order_type]='跨区调拨发货单' and [selltype] ='铺货发货' group by [a].[merchantid];    
	select [merchantid],sum(isnull(a.[znums], 0)) as znums ,sum(isnull(a.[zssums], 0)) as zssums into #tempsellsq_phth from #tempsellsq_phth_sub a group by [merchantid];

	select
		a.[merchantid] ,
		isnull(b.[znums], 0) as dbth_sl ,
		isnull(b.[zssums], 0) as dbth_je ,
		isnull(c.[znums], 0) as hhth_sl ,
		isnull(c.[zssums], 0) as hhth_je ,
		isnull(d.[znums], 0) as phth_sl ,
		isnull(d.[zssums], 0) as phth_je,
		isnull(f.[credit], 0) as dbhk_sums,
		isnull(g.[credit], 0) as phhk_sums,
		isnull(h.[credit], 0) as wlhk_sums,
		isnull(f.[credit], 0) +isnull(g.[credit], 0)+isnull(h.[credit], 0) as hkzp_xj,
		abs(isnull(i.[bedit], 0)) as qtys_credit, --上期其他已收:上期订补调账+铺货调账的应收凭证，取负数，显示正数
		isnull(b.[zssums], 0) +isnull(c.[zssums], 0) +isnull(d.[zssums], 0)+isnull(f.[credit], 0) +isnull(g.[credit], 0)+isnull(h.[credit], 0)+abs(isnull(i.[bedit], 0)) as byys_js_xj, --上期应收账款减少小计
		isnull(b.[zssums], 0) -isnull(c.[zssums], 0) -isnull(f.[credit], 0) -isnull(h.[credit], 0)+isnull(k.[bedit], 0) as byyszk_js_jy, --上期应收账款减少结余：上期订补退货金额-上期换货退货金额-上期订补回款-上期物料回款+上期收款凭证摘要为订补调账应收列负数
		isnull(d.[zssums], 0) -isnull(g.[credit], 0)+isnull(j.[bedit], 0) as wtdx_js_jy --上期委托代销减少小计:上期铺货退货金额-上期铺货回款凭证金额+上期收款凭证摘要为铺货调账应收列负数
	into #tempsq_ysjs   
	from
		[#tempbzj_djje] a
		left join #tempsellsq_dbth b on a.[merchantid] = b.[merchantid]
		left join #tempsellsq_hhth c on a.[merchantid] = c.[merchantid]
		left join #tempsellsq_phth d on a.[merchantid] = d.[merchantid]
		left join #tempsq_dbhkpz f on a.[merchantid] = f.[merchantid]
		left join #tempsq_phhkpz g on a.[merchantid] = g.[merchantid]
		left join #tempsq_wlhkpz h on a.[merchantid] = h.[merchantid]
		left join #tempsq_dbphtzpz_credit_f i on a.[merchantid]=i.[merchantid]
		left join #tempsq_phtzpz_credit_f j on a.[merchantid]=j.[merchantid]
		left join #tempsq_dbtzpz_credit_f k on a.[merchantid]=k.[merchantid];

	--select * from #tempsq_ysjs;    
	/*******************退货发货-按发货类型统计单据---end********************/

	--select * from #tempbq_yszj;
	--select * from #tempsq_yszj;

	--select * from #tempbq_ysjs;    
	--select * from #tempsq_ysjs;    

	/* 上期结余,期末结余---begin*/

	--上期结余,应收账款上期结余,委托代销上期结余
	if object_id('tempdb..#tempsqjy')<>0 drop table #tempsqjy;

	select
		a.[merchantid],
		--isnull(a.[byys_zj_xj],0)-isnull(b.[byys_js_xj],0) as syjy, --上期结余=上期增加小计 - 上期减少小计
		isnull(c.yszk_jy,0)+isnull(a.byyszk_zj_jy,0)- isnull(b.byyszk_js_jy,0) as yszk_syjy,	--应收账款上期结余=上期应收账款增加结余-上期应收账款减少结余
		--isnull(c.wtdx_jy,0)+isnull(a.[phfh_je],0)-isnull(b.wtdx_js_jy,0) as wtdx_syjy,	--委托代销上期结余=上期铺货销售-上期委托代销减少小计
		--isnull(c.syjy,0)+isnull(a.byyszk_zj_jy,0)- isnull(b.byyszk_js_jy,0)+isnull(a.[phfh_je],0)-isnull(b.wtdx_js_jy,0) as syjy --上期结余=应收账款上期结余+委托代销上期结余
		isnull(c.wtdx_jy,0)+isnull(a.wtdx_zj_jy,0)-isnull(b.wtdx_js_jy,0) as wtdx_syjy,	--委托代销上期结余=上期委托代销增加小计-上期委托代销减少小计
		isnull(c.syjy,0)+isnull(a.byyszk_zj_jy,0)- isnull(b.byyszk_js_jy,0)+isnull(a.wtdx_zj_jy,0)-isnull(b.wtdx_js_jy,0) as syjy --上期结余=应收账款上期结余+委托代销上期结余
	into #tempsqjy
	from
		#tempsq_yszj a
		inner join #tempsq_ysjs b on a.[merchantid] = b.[merchantid]
		left join lzj_jmsaccountqc_main c on a.[merchantid]=c.merchantid

	--select * from #tempsq_ysjs where [merchantid]='h022'

	--本期结余发生额,应收账款本期结余,委托代销本期结余    
	if object_id('tempdb..#tempqm')<>0 drop table #tempqm;
	with sub as 
	(
		select
			a.[merchantid],
			isnull(a.[byys_zj_xj],0)-isnull(b.[byys_js_xj],0) as byxj, --本期结余发生额=本期增加小计 - 本期减少小计
			isnull(a.byyszk_zj_jy,0)- isnull(b.byyszk_js_jy,0) as yszk_byjy,	--应收账款本期结余=本期应收账款增加结余-本期应收账款减少结余
			--isnull(a.[phfh_je],0)-isnull(b.wtdx_js_jy,0) as wtdx_byjy		--委托代销本期结余=本期铺货销售-本期委托代销减少小计
			isnull(a.wtdx_zj_jy,0)-isnull(b.wtdx_js_jy,0) as wtdx_byjy		--委托代销本期结余=本期委托代销增加小计-本期委托代销减少小计
		--into #tempbqjy
		from
			#tempbq_yszj a
			inner join #tempbq_ysjs b on a.[merchantid] = b.[merchantid]
	)
	select
		a.[merchantid] ,
		isnull(yszk_syjy, 0) as sq_yszk_syjy ,	--应收账款上期结余
		isnull(wtdx_syjy, 0) as sq_wtdx_syjy ,	--委托代销上期结余
		isnull(syjy, 0) as sq_syjy ,	--上期结余
		isnull(syjy, 0) + isnull(b.byxj, 0) as qm_jy ,	--期末结余=上期结余+本期结余发生额
		isnull(yszk_syjy, 0) + isnull(yszk_byjy, 0) as qm_yszk_qmjy ,	--应收账款期末结余=应收账款上期结余+应收账款本期结余
		isnull(wtdx_syjy, 0) + isnull(wtdx_byjy, 0) as qm_wtdx_qmjy	--委托代销期末结余=委托代销上期结余+委托代销本期结余
	into
		#tempqm
	from
		#tempsqjy a
		inner join sub b on a.[merchantid] = b.[merchantid];
	
	
	--select
	--		a.[merchantid],
	--		isnull(a.byyszk_zj_jy,0),
	--		isnull(b.byyszk_js_jy,0),
	--		--isnull(a.[byys_zj_xj],0)-isnull(b.[byys_js_xj],0) as byxj, --本期结余发生额=本期增加小计 - 本期减少小计
	--		isnull(a.byyszk_zj_jy,0)- isnull(b.byyszk_js_jy,0) as yszk_byjy,	--应收账款本期结余=本期应收账款增加结余-本期应收账款减少结余
			
	--		isnull(a.wtdx_zj_jy,0),
	--		isnull(b.wtdx_js_jy,0),
	--		isnull(a.wtdx_zj_jy,0)-isnull(b.wtdx_js_jy,0) as wtdx_byjy		--委托代销本期结余=本期委托代销增加小计-本期委托代销减少小计
	--	from
	--		#tempbq_yszj a
	--		inner join #tempbq_ysjs b on a.[merchantid] = b.[merchantid]
			
	--select * from #tempqm where [merchantid]='b002'
	--select * from #tempsqjy where merchantid='b002'    
	--select * from #tempbq_yszj a where a.merchantid='b002'    
	--select * from #tempbq_ysjs a where a.merchantid='b002'    

	--期初期末
	with qcqm as 
	(
		select * from #tempqm
	)
	update
		a
	set
		a.[qc_yszk]=a.[qc_yszk]+isnull(b.[sq_yszk_syjy],0),
		a.[qc_wtdx]=a.[qc_wtdx]+isnull(b.[sq_wtdx_syjy],0),
		a.[qc_syjy]=a.[qc_syjy]+isnull(b.[sq_syjy],0),
		a.[qm_byjy]=b.[qm_jy],
		a.[qm_yszk]=b.[qm_yszk_qmjy],
		a.[qm_wtdx]=b.[qm_wtdx_qmjy]
	from
		#tempbzj_djje a
		inner join qcqm b on a.[merchantid] = b.[merchantid];
	    
	/* 上期结余,期末结余---end*/

	--总计
	if object_id('tempdb..#tempzj')<>0 drop table #tempzj;

	select
		'' as shutname,
		null as merchant_id,
		'' as merchantid,
		null as sums,
		null as qc_jd,
		sum(qc_yszk) as qc_yszk,
		sum(qc_wtdx) as qc_wtdx,
		sum(qc_syjy) as qc_syjy,
			
		sum(bq_dbfhsl) as bq_dbfhsl,
		sum(bq_dbfhje) as bq_dbfhje,
		cast(0 as decimal(12,4)) as bq_dbfhbl, --本期:本期订补销售比例
		
		sum(bq_hhfhsl) as bq_hhfhsl,
		sum(bq_hhfhje) as bq_hhfhje,
		cast(0 as decimal(12,4)) as bq_hhfhbl, --本期:本期换货销售比例

		sum(bq_phfhsl) as bq_phfhsl,
		sum(bq_phfhje) as bq_phfhje,
		cast(0 as decimal(12,4)) as bq_phfhbl, --本期:本期铺货销售比例
		
		sum(bq_wlfh) as bq_wlfh,
		sum(bq_qtyspz_zj) as bq_qtyspz_zj,
		sum(bq_ysxj_zj) as bq_ysxj_zj,
		
		sum(bq_dbthsl) as bq_dbthsl,
		sum(bq_dbthje) as bq_dbthje,
		cast(0 as decimal(12,4)) as bq_dbthbl, --本期:本期订补退货比例

		sum(bq_hhthsl) as bq_hhthsl,
		sum(bq_hhthje) as bq_hhthje,
		cast(0 as decimal(12,4)) as bq_hhthbl, --本期:本期换货退货比例

		sum(bq_phthsl) as bq_phthsl,
		sum(bq_phthje) as bq_phthje,
		cast(0 as decimal(12,4)) as bq_phthbl, --本期:本期铺货退货比例

		sum(bq_dbhkpz) as bq_dbhkpz,
		sum(bq_phhkpz) as bq_phhkpz,
		sum(bq_wlhkpz) as bq_wlhkpz,

		sum(bq_hkxjpz) as bq_hkxjpz,
		sum(bq_qtyspz_js) as bq_qtyspz_js,
		sum(bq_ysxj_js) as bq_ysxj_js,
		
		sum(qm_byjy) as qm_byjy,
		sum(qm_yszk) as qm_yszk,
		sum(qm_wtdx) as qm_wtdx
	into #tempzj
	from
		#tempbzj_djje;

	--select * from #tempzj;

	update a 
	set 
	a.bq_dbfhbl=isnull(a.bq_dbfhje,0)/(case isnull(b.bq_dbfhje,0) when 0 then 1 else isnull(b.bq_dbfhje,0) end),
	a.bq_hhfhbl=isnull(a.bq_hhfhje,0)/(case isnull(b.bq_hhfhje,0) when 0 then 1 else isnull(b.bq_hhfhje,0) end),
	a.bq_phfhbl=isnull(a.bq_phfhje,0)/(case isnull(b.bq_phfhje,0) when 0 then 1 else isnull(b.bq_phfhje,0) end),

	a.bq_dbthbl=isnull(a.bq_dbthje,0)/(case isnull(b.bq_dbthje,0) when 0 then 1 else isnull(b.bq_dbthje,0) end),
	a.bq_hhthbl=isnull(a.bq_hhthje,0)/(case isnull(b.bq_hhthje,0) when 0 then 1 else isnull(b.bq_hhthje,0) end),
	a.bq_phthbl=isnull(a.bq_phthje,0)/(case isnull(b.bq_phthje,0) when 0 then 1 else isnull(b.bq_phthje,0) end)
	from #tempbzj_djje a,#tempzj b where 1=1;

	--更新总计比率
	with blhj as 
	(
		select
			sum(bq_dbfhbl) as bq_dbfhbl ,
			sum(bq_hhfhbl) as bq_hhfhbl ,
			sum(bq_phfhbl) as bq_phfhbl,
			sum(bq_dbthbl) as bq_dbthbl,
			sum(bq_hhthbl) as bq_hhthbl,
			sum(bq_phthbl) as bq_phthbl
		from
			#tempbzj_djje
	)
	update a
	set 
	a.bq_dbfhbl=b.bq_dbfhbl,
	a.bq_hhfhbl=b.bq_hhfhbl,
	a.bq_phfhbl=b.bq_phfhbl,
	a.bq_dbthbl=b.bq_dbthbl,
	a.bq_hhthbl=b.bq_hhthbl,
	a.bq_phthbl=b.bq_phthbl
	from #tempzj a,blhj b where 1=1;

	--select * from #tempzj;

	--小计
	if object_id('tempdb..#tempxj')<>0 drop table #tempxj;

	select
		comment+'-小 计' as comment,
		'' as shutname,
		null as merchant_id,
		'' as merchantid,
		null as sums,
		null as qc_jd,
		sum(qc_yszk) as qc_yszk,
		sum(qc_wtdx) as qc_wtdx,
		sum(qc_syjy) as qc_syjy,
			
		sum(bq_dbfhsl) as bq_dbfhsl,
		sum(bq_dbfhje) as bq_dbfhje,
		sum(bq_dbfhbl) as bq_dbfhbl, --本期:本期订补销售比例
		
		sum(bq_hhfhsl) as bq_hhfhsl,
		sum(bq_hhfhje) as bq_hhfhje,
		sum(bq_hhfhbl) as bq_hhfhbl, --本期:本期换货销售比例

		sum(bq_phfhsl) as bq_phfhsl,
		sum(bq_phfhje) as bq_phfhje,
		sum(bq_phfhbl) as bq_phfhbl, --本期:本期铺货销售比例
		
		sum(bq_wlfh) as bq_wlfh,
		sum(bq_qtyspz_zj) as bq_qtyspz_zj,
		sum(bq_ysxj_zj) as bq_ysxj_zj,
		
		sum(bq_dbthsl) as bq_dbthsl,
		sum(bq_dbthje) as bq_dbthje,
		sum(bq_dbthbl) as bq_dbthbl, --本期:本期订补退货比例

		sum(bq_hhthsl) as bq_hhthsl,
		sum(bq_hhthje) as bq_hhthje,
		sum(bq_hhthbl) as bq_hhthbl, --本期:本期换货退货比例

		sum(bq_phthsl) as bq_phthsl,
		sum(bq_phthje) as bq_phthje,
		sum(bq_phthbl) as bq_phthbl, --本期:本期铺货退货比例

		sum(bq_dbhkpz) as bq_dbhkpz,
		sum(bq_phhkpz) as bq_phhkpz,
		sum(bq_wlhkpz) as bq_wlhkpz,

		sum(bq_hkxjpz) as bq_hkxjpz,
		sum(bq_qtyspz_js) as bq_qtyspz_js,
		sum(bq_ysxj_js) as bq_ysxj_js,
		
		sum(qm_byjy) as qm_byjy,
		sum(qm_yszk) as qm_yszk,
		sum(qm_wtdx) as qm_wtdx
	into #tempxj
	from
		#tempbzj_djje
	group by [comment];

	--select * from #tempbzj_djje order by [comment],[merchantid];
	--select * from #tempxj;
	--select * from #tempzj;
	    
	--数据展现
	select
		(case when plantype =1 then row_number() over (partition by id,[comment] order by id,[comment],[merchantid]) else null end) as rid,
		comment ,
		merchantid,
		shutname ,
	    
		(case when isnull(qc_dj,0)=0 then '' else convert(varchar(50),qc_dj) end) as qc_dj ,
		(case when isnull(qc_yszk,0)=0 then '' else convert(varchar(50),qc_yszk) end) as qc_yszk ,
		(case when isnull(qc_wtdx,0)=0 then '' else convert(varchar(50),qc_wtdx) end) as qc_wtdx ,
		(case when isnull(qc_syjy,0)=0 then '' else convert(varchar(50),qc_syjy) end) as qc_syjy ,
	    
		(case when isnull(bq_dbfhsl,0)=0 then '' else convert(varchar(50),bq_dbfhsl) end) as bq_dbfhsl ,
		(case when isnull(bq_dbfhje,0)=0 then '' else convert(varchar(50),bq_dbfhje) end) as bq_dbfhje ,
		--(case when isnull(bq_dbfhbl,0)=0 then null else bq_dbfhbl end) as bq_dbfhbl ,
		(case when isnull(bq_dbfhbl,0)=0 then '' else  convert(varchar(10),cast(round(bq_dbfhbl*100,2) as decimal(8,2)))+'%' end) as bq_dbfhbl ,

		(case when isnull(bq_hhfhsl,0)=0 then '' else convert(varchar(50),bq_hhfhsl) end) as bq_hhfhsl ,
		(case when isnull(bq_hhfhje,0)=0 then '' else convert(varchar(50),bq_hhfhje) end) as bq_hhfhje ,
		--(case when isnull(bq_hhfhbl,0)=0 then null else bq_hhfhbl end) as bq_hhfhbl ,
		(case when isnull(bq_hhfhbl,0)=0 then '' else  convert(varchar(10),cast(round(bq_hhfhbl*100,2) as decimal(8,2)))+'%' end) as bq_hhfhbl ,
	    
		(case when isnull(bq_phfhsl,0)=0 then '' else convert(varchar(50),bq_phfhsl) end) as bq_phfhsl ,
		(case when isnull(bq_phfhje,0)=0 then '' else convert(varchar(50),bq_phfhje) end) as bq_phfhje ,
		--(case when isnull(bq_phfhbl,0)=0 then null else bq_phfhbl end) as bq_phfhbl ,
		(case when isnull(bq_phfhbl,0)=0 then '' else  convert(varchar(10),cast(round(bq_phfhbl*100,2) as decimal(8,2)))+'%' end) as bq_phfhbl ,
	    
		(case when isnull(bq_wlfh,0)=0 then '' else convert(varchar(50),bq_wlfh) end) as bq_wlfh ,
		(case when isnull(bq_qtyspz_zj,0)=0 then '' else convert(varchar(50),bq_qtyspz_zj) end) as bq_qtyspz_zj ,
		(case when isnull(bq_ysxj_zj,0)=0 then '' else convert(varchar(50),bq_ysxj_zj) end) as bq_ysxj_zj ,
	    
		(case when isnull(bq_dbthsl,0)=0 then '' else convert(varchar(50),bq_dbthsl) end) as bq_dbthsl ,
		(case when isnull(bq_dbthje,0)=0 then '' else convert(varchar(50),bq_dbthje) end) as bq_dbthje ,
		--(case when isnull(bq_dbthbl,0)=0 then null else bq_dbthbl end) as bq_dbthbl ,
		(case when isnull(bq_dbthbl,0)=0 then '' else  convert(varchar(10),cast(round(bq_dbthbl*100,2) as decimal(8,2)))+'%' end) as bq_dbthbl ,
	    
		(case when isnull(bq_hhthsl,0)=0 then '' else convert(varchar(50),bq_hhthsl) end) as bq_hhthsl ,
		(case when isnull(bq_hhthje,0)=0 then '' else convert(varchar(50),bq_hhthje) end) as bq_hhthje ,
		--(case when isnull(bq_hhthbl,0)=0 then null else bq_hhthbl end) as bq_hhthbl ,
		(case when isnull(bq_hhthbl,0)=0 then '' else  convert(varchar(10),cast(round(bq_hhthbl*100,2) as decimal(8,2)))+'%' end) as bq_hhthbl ,
	    
		(case when isnull(bq_phthsl,0)=0 then '' else convert(varchar(50),bq_phthsl) end) as bq_phthsl ,
		(case when isnull(bq_phthje,0)=0 then '' else convert(varchar(50),bq_phthje) end) as bq_phthje ,
		--(case when isnull(bq_phthbl,0)=0 then null else bq_phthbl end) as bq_phthbl ,
		(case when isnull(bq_phthbl,0)=0 then '' else  convert(varchar(10),cast(round(bq_phthbl*100,2) as decimal(8,2)))+'%' end) as bq_phthbl ,
	    
		(case when isnull(bq_dbhkpz,0)=0 then '' else convert(varchar(50),bq_dbhkpz) end) as bq_dbhkpz ,
		(case when isnull(bq_phhkpz,0)=0 then '' else convert(varchar(50),bq_phhkpz) end) as bq_phhkpz ,
		(case when isnull(bq_wlhkpz,0)=0 then '' else convert(varchar(50),bq_wlhkpz) end) as bq_wlhkpz ,
		(case when isnull(bq_hkxjpz,0)=0 then '' else convert(varchar(50),bq_hkxjpz) end) as bq_hkxjpz ,
	    
		(case when isnull(bq_qtyspz_js,0)=0 then '' else convert(varchar(50),bq_qtyspz_js) end) as bq_qtyspz_js ,
		(case when isnull(bq_ysxj_js,0)=0 then '' else convert(varchar(50),bq_ysxj_js) end) as bq_ysxj_js ,
	    
		(case when isnull(qm_byjy,0)=0 then '' else convert(varchar(50),qm_byjy) end) as qm_byjy ,
		(case when isnull(qm_yszk,0)=0 then '' else convert(varchar(50),qm_yszk) end) as qm_yszk ,
		(case when isnull(qm_wtdx,0)=0 then '' else convert(varchar(50),qm_wtdx) end) as qm_wtdx ,
	    
		(case when isnull(qm_dj,0)=0 then '' else convert(varchar(50),qm_dj) end) as qm_dj ,
		(case when isnull(bzj,0)=0 then '' else convert(varchar(50),bzj) end) as bzj ,
		(case when isnull(djje,0)=0 then '' else convert(varchar(50),djje) end) as djje ,
        (case when isnull(spdk,0)=0 then '' else convert(varchar(50),spdk) end) as spdk
	from 
	(
	select 1 as id,1 as plantype,* from #tempbzj_djje
	union all
	select 1 as id,2 as plantype,*,0 as qm_dj,0 as bzj,0 as djje,0 AS spdk from #tempxj 
	union all
	select 2 as id,3 as plantype,'合	计' as comment,*,0 as qm_dj,0 as bzj,0 as djje,0 AS spdk from #tempzj 
	) a order by id,[comment],[merchantid] 
");

            // The script's final select is its only uncommented statement that returns rows, so
            // the table holds exactly those rows. They are merchant rows (plantype 1, numbered by
            // rid within each comment group), subtotal rows (plantype 2) and the total row
            // (plantype 3), ordered by id, comment and merchantid. Any zero or null figure appears
            // as empty text. A merchant's ratio is its amount over the grand total, with a zero
            // total replaced by 1: 300 of 1200 gives 0.25, shown as "25.00%". Subtotal and total
            // ratios are sums of merchant ratios. begdate and enddate are bound only here, because
            // the script does not declare them.
            return builder.QueryTable(new
            {
                @begdate = paramData.GetString("begdate"),
                @enddate = paramData.GetString("enddate"),
            });
        }
        #endregion

        #region
        /// <summary>
        /// Returns a DataSet for the merchant named by the merchantid entry of param.Data, and only
        /// when that merchant's id is also in #jms. If it is not, the header table is empty and no
        /// dated movement rows appear. The first table is the header: the merchant's deposit,
        /// frozen and first-batch amounts negated, its available deposit dj_ye, and the comment,
        /// phone and address of a fixed b_depot row. The second table is the current-period ledger,
        /// with running balances kept separately for the db and ph accounts.
        /// </summary>
        public DataSet GetReportSub(Cloud.Public.DbReport db, CloudParamEntity param, DbObject data)
        {
            // A new builder for this call; the scope statements and the script below go into it in
            // order, and their temp tables must share one session.
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // The keys read from the parsed data are merchantid, begdate and enddate, all bound as
            // SQL parameters at the end.
            DbObject paramData = JsonHelper.JsonToDbObject(param.Data);
            // Unlike GetReport, there is no depot mode, so the scope always comes from
            // AddPowerMerchant. The script joins #jms while building #tempjms, so the scope acts
            // as a filter on the requested merchantid.
            builder.AddPowerMerchant(param);
            // Detail tables carry no merchant column, so their totals mix every row in #tempjms;
            // the @merchantid filter is what keeps them to one merchant. Returns are stored
            // negated with -1 * SUM, so their sums lower the balance directly. Payment credits
            // become negative only in sums and stay positive in dbhk or phhk. Detail rows keep the
            // full yyyy-mm-dd hh:mi:ss timestamp, one row per type and timestamp. The opening
            // balances @sq_dbye and @sq_phye add the lzj_jmsaccountqc_sub carried figure to prior
            // sales, returns and adjustments, minus prior payments. Each prior-period sum table
            // has exactly one row, with empty sums counted as zero.
            builder.Append(@"
--declare
--@merchantid varchar(100),
--@begdate varchar(10),
--@enddate varchar(10)
----as
----begin
--	select @begdate='2019-01-01',@enddate='2019-10-01',@merchantid='2000';

	--业务单据起始时间为2019-11-01
	declare @orderstatrdate varchar(10)='2019-11-01'

	if object_id('tempdb..#tempadd')<>0 drop table #tempadd;
	if object_id('tempdb..#tempjms')<>0 drop table #tempjms;	
	if object_id('tempdb..#merch_dj')<>0 drop table #merch_dj;--结算方计算订金
	if object_id('tempdb..#tempmerchantzy')<>0 drop table #tempmerchantzy;--结算方余额占用情况
	if object_id('tempdb..#tempqcqmdjlist')<>0 drop table #tempqcqmdjlist;--期初期末明细
	if object_id('tempdb..#tempqcqmdjsum')<>0 drop table #tempqcqmdjsum;--期初期末汇总

	if object_id('tempdb..#tempselllist')<>0 drop table #tempselllist;--发货明细
	if object_id('tempdb..#tempsellmain')<>0 drop table #tempsellmain;--发货类型汇总

	if object_id('tempdb..#cwoutindent1tmp')<>0 drop table #cwoutindent1tmp;--本期退货
	if object_id('tempdb..#cwoutindent1')<>0 drop table #cwoutindent1;--本期退货汇总


	create table #tempqcqmdjlist
	(
	  merchantid varchar(100) ,
	  begdj numeric(12, 2) ,
	  enddj numeric(12, 2)
	);

	create table #tempselllist
	(
	  order_type varchar(20) ,
	  --merchantid varchar(100) ,
	  selltype varchar(20) ,
	  sure_date  varchar(23) ,
	  znums int,
	  zssums numeric(12, 2)
	);

	create table #cwoutindent1tmp
	(
	  order_type varchar(20) ,
	  --merchantid varchar(100) ,
	  selltype varchar(20) ,
	  sure_date  varchar(23) ,
	  znums int,
	  zssums numeric(12, 2)
	);

	/*******************类型,客户,保证金,冻结金额,批发商期初金额 begin ********************/
	select isnull(a.[comment],'') as fuzhu,isnull(a.[st_phone],'') as tel,isnull([st_add],'') as address into #tempadd from [dbo].[b_depot] a where a.[depotid]='1001';

	select
		isnull(a.[comment],'未知类型') as comment,
		a.s_name AS shutname,
		a.[id] as merchant_id,
		a.merchantid ,
		--ISNULL(a.sums, 0) as sums, --批发商期初金额
		0 as sums,
		isnull(a.p_pzsums, 0)*-1 as bzj ,--保证金
		isnull(a.p_djsums, 0)*-1 as djje, --冻结金额
		cast(0 as decimal(12,2)) as dj_ye, --订金余额:当前余额
		isnull(a.p_sphksums,0)*-1 as spdk, --首批贷款
		b.fuzhu,
		B.tel,
		B.[address]
	into
		#tempjms
	from
		b_merchant a
		inner join #jms j on a.id = j.id
		left join #tempadd b on 1=1
	where 1=1 and a.[merchantid]=@merchantid;
	    
	/*******************类型,客户,保证金,冻结金额,批发商期初金额 end ********************/

	/*******************订金当前余额 begin ********************/
	----加盟商初始
	--insert into #tempqcqmdjlist
	--select
	--	a.merchantid ,
	--	-isnull(a.begindentsums, 0) as begdj ,
	--	-isnull(a.begindentsums, 0) as enddj
	--from
	--	j_merchant a ,
	--	#tempjms b
	--where
	--	a.merchantid = b.merchantid; 

	----加盟商订金单:定金为当前余额，不取时间段
	--insert into #tempqcqmdjlist      
	--select
	--	a.merchantid ,
	--	0 as begdj ,
	--	sum(v.credit) as enddj
	--from
	--	c_indent a
	--	inner join vd_cindent v on a.beditid = v.beditid
	--	inner join #tempjms b on a.merchantid = b.merchantid
	--where
	--	a.sure > 0 
	--	and isnull(v.credit, 0) <> 0 
	--	and convert(char(10),a.surdate,120)<=@enddate
	--	--and convert(char(10), a.surdate, 120) >=@orderstatrdate
	--group by
	--	a.merchantid;
	  
	--insert into #tempqcqmdjlist           
	--select
	--	a.merchantid ,
	--	0 as begdj ,
	--	-sum(v.bedit) as enddj
	--from
	--	c_indent a
	--	inner join vd_cindent v on a.beditid = v.beditid
	--	inner join #tempjms b on a.merchantid = b.merchantid
	--where
	--	a.sure > 0 
	--	and isnull(v.bedit, 0) <> 0 
	--	and convert(char(10), a.surdate, 120) <= @enddate
	--	--and convert(char(10), a.surdate, 120) >=@orderstatrdate
	--group by
	--	a.merchantid;    

	--insert into #tempqcqmdjlist           
	--select
	--	a.get_mchid as merchantid ,
	--	0 as begdj ,
	--	-sum(a.indentsums) as enddj
	--from
	--	d_sell a
	--	inner join j_merchant j on a.get_mchid = j.merchantid
	--	inner join #tempjms b on a.get_mchid = b.merchantid
	--where
	--	isnull(a.set_sure, 0) > 0 
	--	and isnull(a.indentsums, 0) > 0 
	--	and convert(char(10), a.setsure_date, 120) <= @enddate
	--	--and convert(char(10), a.setsure_date, 120) >=@orderstatrdate
	--group by
	--	a.get_mchid;    
	        
	--select
	--	--rtrim(ltrim(replace(replace(merchantid, char(13), ''), char(10), ''))) as merchantid ,
	--	merchantid,
	--	-1 * sum(begdj) as begdj ,
	--	-1 * sum(enddj) as enddj
	--into
	--	#tempqcqmdjsum
	--from
	--	#tempqcqmdjlist
	--group by
	--	--rtrim(ltrim(replace(replace(merchantid, char(13), ''), char(10), '')));
	--	merchantid;

	----订金当前余额	
	--with dj as 
	--(
	--	select * from #tempqcqmdjsum
	--)
	--update a 
	--set a.[dj_ye]=b.[enddj]
	--from #tempjms a inner join dj b on a.[merchantid]=b.[merchantid];
	
	--订金
    select
        a.merchant_id ,
        sum(isnull(b.yfsums, 0) - isnull(b.yssums, 0)) as djye
    into
        #merch_dj
    from
        dbo.u_certmch a ( nolock )
        inner join dbo.u_certsub b ( nolock ) on a.id = b.code
        inner join #tempjms t1 on t1.[merchant_id] = a.merchant_id
    where
        1 = 1 and a.d_type = 1 and a.sure > 0
    group by
        a.merchant_id;

	--定金占用
    select
        a.merchant_id ,
        sum(a.phwf_sums) as phwf_sums ,
        sum(a.phfc_sums) as phfc_sums ,
        sum(a.djkj_sums) as djkj_sums
    into #tempmerchantzy
    from
        dbo.view_merchant_account_records_ovsure a
        inner join #tempjms t1 on t1.[merchant_id] = a.merchant_id
    where
        1 = 1
    group by
        a.merchant_id;
	
	--期初期末定金
	update a 
	SET a.[dj_ye]=isnull(d2.djye,0) - isnull(s1.djkj_sums,0) --期末可用定金=定金可用余额-定金占用
	from #tempjms a 
		left join #tempmerchantzy s1 on a.merchant_id=s1.merchant_id
		left join #merch_dj d2 on a.merchant_id = d2.merchant_id;

	/*******************订金当前余额 end ********************/

	/*******************加盟商 收款凭证 begin ********************/

	--物料（应收）：收款凭证摘要为收物料款的应收
	--其他（应收）：收款凭证单据摘要为调账的应收字段
	--订补回款（应收）：取收款凭证摘要为收订补货款的应收
	--铺货回款（应收：取收款凭证摘要为收铺货货款的应收

	if object_id('tempdb..#tempskpz')<>0 drop table #tempskpz;--收款凭证
	if object_id('tempdb..#tempskpz_qc')<>0 drop table #tempskpz_qc;--收款凭证上期明细

	--select
	--	--a.merchantid ,
	--	convert(varchar(10),[a].[surdate],120) as sure_date,
	--	ltrim(rtrim(b.[pricis])) as pricis,
	--	isnull(b.bedit,0) as bedit ,--应收
	--	isnull(b.credit,0) as credit ,--已收
	--	isnull(b.bedit, 0) - isnull(b.credit, 0) as sums, --未收
	--	(case when isnull(b.bedit,0)>0 then 1 else -1 end) as bedit_type,
	--	(case when isnull(b.credit,0)>0 then 1 else -1 end) as credit_type
	--into #tempskpz
	--from
	--	c_bedit a
	--	inner join c_beditsub b on a.beditid = b.beditid
	--	inner join #tempjms c 
	--	--on replace(replace(a.merchantid,char(13),''),char(10),'')=c.merchantid
	--	on a.[merchantid]=c.[merchantid]
	--where
	--	1 = 1  
	--	and isnull(a.sure,0) > 0
	--	and convert(varchar(10),[a].[surdate],120)>=@orderstatrdate
	--	and convert(varchar(10),[a].[surdate],120)<=@enddate
	--	and ltrim(rtrim(b.[pricis]))in ('订补调账','铺货调账','收订补货款','收铺货货款','收物料款')
	----group by convert(varchar(10),[a].[surdate],120),ltrim(rtrim(b.[pricis]))
	--order by convert(varchar(10),[a].[surdate],120),ltrim(rtrim(b.[pricis]));
	
	select
		--a.merchantid ,
		convert(varchar(10),[a].[sure_date],120) as sure_date,
		ltrim(rtrim(b.st_zy)) as pricis,
		--isnull(b.[yfsums],0) as bedit ,--应收
		--isnull(b.[yssums],0) as credit ,--已收
		--isnull(b.[yfsums], 0) - isnull(b.[yssums], 0) as sums, --未收
		CAST(isnull(b.[yfsums],0) AS DECIMAL(12,2)) as bedit ,--应收
		CAST(isnull(b.[yssums],0) AS DECIMAL(12,2)) as credit ,--已收
		CAST(isnull(b.[yfsums],0) AS DECIMAL(12,2))-CAST(isnull(b.[yssums],0) AS DECIMAL(12,2)) as sums, --未收
		(case when isnull(b.[yfsums],0)>0 then 1 else -1 end) as bedit_type,
		(case when isnull(b.[yssums],0)>0 then 1 else -1 end) as credit_type
	into #tempskpz
	from
		u_certmch a
		inner join u_certsub b on a.id = b.code
		inner join #tempjms c on a.[merchant_id]=c.[merchant_id]
	where
		1 = 1  
		and isnull(a.sure,0) > 0
		and convert(varchar(10),[a].[sure_date],120)>=@orderstatrdate
		and convert(varchar(10),[a].[sure_date],120)<=@enddate
		and ltrim(rtrim(b.st_zy))in ('订补调账','铺货调账','收订补货款','收铺货货款','收物料款')
	--group by convert(varchar(10),[a].[surdate],120),ltrim(rtrim(b.[pricis]))
	order by convert(varchar(10),[a].[sure_date],120),ltrim(rtrim(b.st_zy));
	
	--本期凭证业务明细
	--if object_id('tempdb..#tempbq_tzys')<>0 drop table #tempbq_tzys;--本期调账的应收
	if object_id('tempdb..#tempbq_dbtzpz_bedit')<>0 drop table #tempbq_dbtzpz_bedit;--本期订补调账的应收凭证
	if object_id('tempdb..#tempbq_dbhk_credit')<>0 drop table #tempbq_dbhk_credit;--本期订补货款的已收
	if object_id('tempdb..#tempbq_wlhk_credit')<>0 drop table #tempbq_wlhk_credit;--本期物料款的已收
	if object_id('tempdb..#tempbq_phhk_credit')<>0 drop table #tempbq_phhk_credit;--本期铺货货款的已收

	if object_id('tempdb..#tempbq_phtzpz_bedit_z')<>0 drop table #tempbq_phtzpz_bedit_z;--本期铺货调账应收列的正数
	if object_id('tempdb..#tempbq_phtzpz_credit_f')<>0 drop table #tempbq_phtzpz_credit_f;--本期铺货调账应收列的负数

	--select sure_date,pricis,bedit,credit into #tempbq_tzys from #tempskpz where sure_date>=@begdate and pricis='调账' ;--本期调账的应收
	select sure_date,pricis,bedit  into #tempbq_dbtzpz_bedit  from #tempskpz where sure_date>=@begdate and pricis='订补调账' ;
	select sure_date,pricis,credit into #tempbq_dbhk_credit from #tempskpz where sure_date>=@begdate and pricis='收订补货款' ;
	select sure_date,pricis,credit into #tempbq_wlhk_credit from #tempskpz where sure_date>=@begdate and pricis='收物料款' ;
	select sure_date,pricis,credit into #tempbq_phhk_credit from #tempskpz where sure_date>=@begdate and pricis='收铺货货款';

	select sure_date,pricis,bedit into #tempbq_phtzpz_bedit_z from #tempskpz where sure_date>=@begdate and pricis='铺货调账' and bedit_type=1;
	select sure_date,pricis,bedit into #tempbq_phtzpz_credit_f from #tempskpz where sure_date>=@begdate and pricis='铺货调账' and bedit_type=-1;

	--上期订货补货应收凭证=上期物料回款的应收+上期调账的应收-上期订补回款的应收

	--if object_id('tempdb..#tempsq_dbpz')<>0 drop table #tempsq_dbpz;--上期订货补货应收凭证
	if object_id('tempdb..#tempsq_dbtzpz_bedit')<>0 drop table #tempsq_dbtzpz_bedit;--上期订补调账的应收凭证
	if object_id('tempdb..#tempsq_dbhk_credit')<>0 drop table #tempsq_dbhk_credit;--上期订补货款的已收
	if object_id('tempdb..#tempsq_wlhk_credit')<>0 drop table #tempsq_wlhk_credit;--上期物料款的已收
	if object_id('tempdb..#tempsq_phhk_credit')<>0 drop table #tempsq_phhk_credit;--上期铺货货款的已收

	if object_id('tempdb..#tempsq_phtzpz_bedit_z')<>0 drop table #tempsq_phtzpz_bedit_z;--上期铺货调账应收列的正数
	if object_id('tempdb..#tempsq_phtzpz_credit_f')<>0 drop table #tempsq_phtzpz_credit_f;--上期铺货调账应收列的负数

	select sum(isnull(bedit, 0)) as bedit   into #tempsq_dbtzpz_bedit  from #tempskpz where sure_date<@begdate and pricis='订补调账' ;
	select sum(isnull(credit, 0)) as credit into #tempsq_dbhk_credit from #tempskpz where sure_date<@begdate and pricis='收订补货款' ;
	select sum(isnull(credit, 0)) as credit into #tempsq_wlhk_credit from #tempskpz where sure_date<@begdate and pricis='收物料款' ;
	select sum(isnull(credit, 0)) as credit into #tempsq_phhk_credit from #tempskpz where sure_date<@begdate and pricis='收铺货货款';

	select sum(isnull(bedit, 0)) as bedit into #tempsq_phtzpz_bedit_z from #tempskpz where sure_date<@begdate and pricis='铺货调账' and bedit_type=1;
	select sum(isnull(bedit, 0)) as bedit into #tempsq_phtzpz_credit_f from #tempskpz where sure_date<@begdate and pricis='铺货调账' and bedit_type=-1;

	--select sum(case when pricis='收订补货款' then isnull(bedit, 0)* -1 else isnull(bedit, 0) end ) as bedit into #tempsq_dbpz from #tempskpz where sure_date < @begdate and pricis in ('收物料款','调账','收订补货款');
	--select sum(isnull(bedit, 0)) as bedit into #tempsq_phpz from #tempskpz where sure_date < @begdate and pricis in ('收铺货货款');

	--select * from #tempsq_dbpz;
	--select * from #tempsq_phpz;

	/*******************加盟商 收款凭证 end ********************/




	/*******************正常发货-统计单据明细 begin ********************/
	----1.总部发货
	--insert into #tempselllist
	--select 
	--	'发货收货单' as order_type, 
	--	--a.parentid as merchantid,
	--	a.[selltype],
	--	--convert(varchar(10), a.[setsure_date], 120) as sure_date,
	--	convert(varchar(23), a.[setsure_date], 120) as sure_date,
	--	--sum(isnull(a.[znums],0)) as znums,
	--	--sum(isnull(a.[zssums],0)) as zssums
	--	isnull(a.[znums],0) as znums,
	--	isnull(a.[zssums],0) as zssums
	--from
	--	[dbo].[d_sell] a
	--	inner join [dbo].[j_depot] b on a.[set_depotid]=b.[depotid]
	--	inner join #tempjms c on a.parentid =c.[merchantid]
	--where
	--	1 = 1
	--	and a.get_mchid<>b.unitid
	--	--and b.[m_type] in (0,1)
	--	and isnull(a.dtype,0)=0
	--	and isnull(a.[set_sure],0)=1
	--	and convert(varchar(10),[a].[setsure_date],120)>=@orderstatrdate
	--	and convert(varchar(10),[a].[setsure_date],120)<=@enddate
	--	and isnull(selltype,'')!=''
	--group by 
	----a.parentid,
	--a.[selltype],convert(varchar(10), a.[setsure_date], 120)
	--order by 
	--a.parentid,
	--a.[selltype];

	----2.分支发货
	--insert into #tempselllist
	--select 
	--	'发货收货单' as order_type, 
	--	--a.get_mchid as merchantid,
	--	a.[selltype],
	--	convert(varchar(23), a.[setsure_date], 120) as sure_date,
	--	--sum(isnull(a.[znums],0)) as znums,
	--	--sum(isnull(a.[zssums],0)) as zssums
	--	isnull(a.[znums],0) as znums,
	--	isnull(a.[zssums],0) as zssums
	--from
	--	[dbo].[d_sell] a
	--	inner join [dbo].[j_depot] b on a.[set_depotid]=b.[depotid]
	--	inner join #tempjms c on a.get_mchid =c.[merchantid]
	--where
	--	1 = 1
	--	and a.get_mchid<>b.unitid
	--	and isnull(a.dtype,0)=1
	--	and isnull(a.[set_sure],0)=1
	--	and convert(varchar(10),[a].[setsure_date],120)>=@orderstatrdate
	--	and convert(varchar(10),[a].[setsure_date],120)<=@enddate
	--	and isnull(selltype,'')!=''
	----group by 
	------a.[get_mchid],
	----a.[selltype],convert(varchar(10), a.[setsure_date], 120)
	----order by 
	------a.[get_mchid],
	----a.[selltype];

	----3.总部跨区调拨发货:总部收
	--insert into #tempselllist
	--select
	--	'跨区调拨收货单' as order_type, 
	--	--a.get_parentid as merchantid ,
	--	a.getselltype as selltype ,
	--	convert(varchar(23), a.[setsure_date], 120) as sure_date,
	--	--sum(isnull(a.[znums], 0)) as znums ,
	--	--sum(isnull(a.[zssums], 0)) as zssums
	--	isnull(a.[znums],0) as znums,
	--	isnull(a.[zssums],0) as zssums
	--from
	--	d_msell a
	--	inner join #tempjms c on a.get_parentid = c.[merchantid]
	--where
	--	1 = 1 
	--	and isnull(a.set_sure, 0) > 0 
	--	and convert(varchar(10),[a].[setsure_date],120)>=@orderstatrdate
	--	and convert(varchar(10),[a].[setsure_date],120)<=@enddate
	--	and not (a.set_parentid=a.get_parentid and a.set_mchid<>a.get_mchid and a.get_mchid=a.set_parentid)--总部收
	--	and isnull(a.dtype,0)=0
	--	and isnull(a.getselltype,'')!=''
	----group by 
	------a.get_parentid,
	------a.[selltype],
	----a.getselltype,
	----convert(varchar(10), a.[setsure_date], 120)
	----order by 
	------a.get_parentid,
	------a.[selltype],
	----a.getselltype;

	----4.分支跨区调拨发货:分支收
	--insert into #tempselllist
	--select
	--	'跨区调拨收货单' as order_type, 
	--	--a.get_mchid as merchantid ,
	--	a.getselltype as selltype ,
	--	convert(varchar(23), a.[setsure_date], 120) as sure_date,
	--	--sum(isnull(a.[znums], 0)) as znums ,
	--	--sum(isnull(a.[zssums], 0)) as zssums
	--	isnull(a.[znums],0) as znums,
	--	isnull(a.[zssums],0) as zssums
	--from
	--	d_msell a
	--	inner join #tempjms c on a.get_mchid = c.[merchantid]
	--where
	--	1 = 1 
	--	and isnull(a.set_sure, 0) > 0 
	--	and convert(varchar(10),[a].[setsure_date],120)>=@orderstatrdate
	--	and convert(varchar(10),[a].[setsure_date],120)<=@enddate
	--	and not (a.set_parentid=a.get_parentid and a.set_mchid<>a.get_mchid and a.get_mchid=a.set_parentid)--分支收
	--	and isnull(a.dtype,0)=1
	--	and isnull(a.getselltype,'')!=''
	----group by 
	------a.get_mchid,
	------a.[selltype],
	----a.getselltype,
	----convert(varchar(10),[a].[setsure_date],120)
	----order by 
	------a.get_mchid,
	------a.[selltype],
	----a.getselltype;

	--1.总部发货-店铺收货
	insert into #tempselllist
	select 
		'发货收货单' as order_type, 
		--a.parentid as merchantid,
		a.[selltype],
		--convert(varchar(10), a.[setsure_date], 120) as sure_date,
		convert(varchar(23), a.sure_date, 120) as sure_date,
		--sum(isnull(a.[znums],0)) as znums,
		--sum(isnull(a.[zssums],0)) as zssums
		sum(d.nums) as znums,
		sum(d.s_price*d.nums) as zssums
	from
		[dbo].[u_sell] a
		inner join u_sellsub d on a.id=d.code
		inner join #tempjms c on a.[merchant_id] =c.[merchant_id]
		INNER JOIN dbo.b_merchant mf ON A.setmerchant_id=mf.id
		INNER JOIN dbo.b_merchant ms ON A.merchant_id=ms.id
	where
		1 = 1
		and isnull(a.sure,0)=1
		and convert(varchar(10),[a].sure_date,120)>=@orderstatrdate
		and convert(varchar(10),[a].sure_date,120)<=@enddate
		and isnull(selltype,'')!=''
        and a.[setmerchant_id] <> a.[merchant_id] --同一个机构下面的同级店铺发货数据不取
        AND mf.parentid<>ms.parentid --1级和自己下面2级的不取
	group by 
		--a.[merchant_id],
		a.[selltype],
		CONVERT(varchar(23), a.sure_date,  120)
	order by 
		--a.[merchant_id],
		a.[selltype],
		CONVERT(varchar(23), a.sure_date,  120);

	--2.跨区调拨：跨区调入
	insert into #tempselllist
	select
		'跨区调拨收货单' as order_type, 
		--a.get_mchid as merchantid ,
		a.getselltype as selltype ,
		convert(varchar(23), a.[sure_date], 120) as sure_date,
		--sum(isnull(a.[znums], 0)) as znums ,
		--sum(isnull(a.[zssums], 0)) as zssums
		sum(b.[nums]) as znums,
		sum(b.get_s_price*b.nums) as zssums --get_s_price
	from
		u_msell a
		inner join u_msellsub b on a.[id] = b.[code]
		inner join #tempjms c on a.[merchant_id]=c.[merchant_id] 
		INNER JOIN dbo.b_merchant mf ON A.setmerchant_id=mf.id
		INNER JOIN dbo.b_merchant ms ON A.merchant_id=ms.id
	where
		1 = 1 
		and isnull(a.sure, 0) =1
		and convert(varchar(10),[a].sure_date,120)>=@orderstatrdate
		and convert(varchar(10),[a].sure_date,120)<=@enddate
		and isnull(getselltype,'')!=''
        AND mf.parentid<>ms.parentid --1级和自己下面2级的不取
	group by 
		--a.[merchant_id],
		a.getselltype,
		CONVERT(varchar(23), a.[sure_date],  120)
	order by 
		--a.[merchant_id],
		a.getselltype,
		CONVERT(varchar(23), a.[sure_date],  120);
	
	--生成明细
	select order_type,[selltype],sure_date,isnull(a.[znums],0) as znums,isnull(a.[zssums],0) as zssums into #tempsellmain	from #tempselllist a order by sure_date;
	/*******************正常发货-统计单据明细 end ********************/

	--select * from #tempsellmain where [sure_date]>='2018-12-01' and [order_type]='跨区调拨收货单'


	/*******************退货发货-统计单据明细 begin ********************/
	----总部退货
	--insert into #cwoutindent1tmp
	--select
	--	'退货发货单' as order_type, 
	--	--a.parentid as merchantid ,
	--	a.[selltype] ,
	--	convert(varchar(23),[a].sure_date,120) as sure_date,
	--	--sum(-1 * isnull(a.[znums], 0)) as znums ,
	--	--sum(-1 * isnull(a.[zssums], 0)) as zssums
	--	-1 * isnull(a.[znums], 0) as znums ,
	--	-1 * isnull(a.[zssums],0) as zssums
	--from
	--	d_outindent a
	--	inner join j_depot c on a.depotid = c.depotid
	--	inner join #tempjms d 
	--	--on replace(replace(a.parentid,char(13),''),char(10),'')=d.merchantid
	--	on a.parentid = d.[merchantid]
	--where 1=1
	--	and a.merchantid <> c.unitid
	--	and convert(varchar(10),[a].sure_date,120)>=@orderstatrdate
	--	and convert(varchar(10),[a].sure_date,120)<=@enddate
	--	and isnull(a.sure,0)>0  
	--	and isnull(a.dtype,0)=0
	--	and isnull(selltype,'')!=''
	----group by 
	----	--a.parentid,
	----	a.[selltype],
	----	convert(varchar(10),[a].sure_date,120)

	----分支退货
	--insert into #cwoutindent1tmp
	--select
	--	'退货发货单' as order_type, 
	--	--a.merchantid ,
	--	a.[selltype] ,
	--	convert(varchar(23),[a].sure_date,120) as sure_date,
	--	--sum(-1 * isnull(a.[znums], 0)) as znums ,
	--	--sum(-1 * isnull(a.[zssums], 0)) as zssums
	--	-1 * isnull(a.[znums], 0) as znums ,
	--	-1 * isnull(a.[zssums],0) as zssums
	--from
	--	d_outindent a
	--	inner join j_depot c on a.depotid = c.depotid
	--	inner join #tempjms d --on replace(replace(a.merchantid,char(13),''),char(10),'')=d.merchantid
	--	on a.merchantid = d.[merchantid]
	--where
	--	a.merchantid <> c.unitid
	--	and convert(varchar(10),[a].sure_date,120)>=@orderstatrdate
	--	and convert(varchar(10),[a].sure_date,120)<=@enddate
	--	and isnull(a.sure, 0) > 0 
	--	and isnull(a.dtype, 0) = 1
	--	and isnull(selltype,'')!=''
	----group by 
	----	--a.merchantid,
	----	a.[selltype],
	----	convert(varchar(10),[a].sure_date,120);

	----总部跨区调拨:总部发
	--insert into #cwoutindent1tmp
	--select
	--	'跨区调拨发货单' as order_type, 
	--	a.[selltype] ,
	--	convert(varchar(23),[a].setsure_date,120) as sure_date,
	--	---1 * isnull(a.[znums], 0) as znums ,
	--	---1 * isnull(a.[zssums],0) as zssums,
	--	-1 * sum(b.[set_nums])	as znums ,
	--	-1 * sum(b.[set_nums] * b.[s_price1])as zssums		
	--from
	--	d_msell a
	--	inner join [dbo].[d_msellsub] b on a.[msellid]=b.[msellid]
	--	inner join #tempjms d --on replace(replace(a.set_parentid,char(13),''),char(10),'')=c.merchantid
	--	on a.[set_parentid] = d.merchantid
	--where
	--	1 = 1
	--	and not (a.set_parentid=a.get_parentid and a.set_mchid<>a.get_mchid and a.set_mchid=a.set_parentid)--总部发
	--	and convert(varchar(10),[a].setsure_date,120)>=@orderstatrdate
	--	and convert(varchar(10),[a].setsure_date,120)<=@enddate
	--	and isnull(a.set_sure, 0) > 0 
	--	and isnull(a.dtype, 0) = 0
	--	and isnull(selltype,'')!=''
	--group by
	--	--a.set_parentid ,
	--	a.[selltype],
	--	convert(varchar(23),[a].setsure_date,120);

	----分支跨区调拨:分支发
	--insert into #cwoutindent1tmp
	--select
	--	'跨区调拨发货单' as order_type, 
	--	a.[selltype] ,
	--	convert(varchar(23),[a].setsure_date,120) as sure_date,
	--	---1 * isnull(a.[znums], 0) as znums ,
	--	---1 * isnull(a.[zssums],0) as zssums,
	--	-1 * sum(b.[set_nums])	as znums ,
	--	-1 * sum(b.[set_nums] * b.[s_price1])as zssums			
	--from
	--	d_msell a
	--	inner join [dbo].[d_msellsub] b on a.[msellid]=b.[msellid]
	--	inner join #tempjms d --on replace(replace(a.set_mchid,char(13),''),char(10),'')=c.merchantid
	--	on a.set_mchid = d.merchantid
	--where
	--	1 = 1
	--	and not (a.set_parentid=a.get_parentid and a.set_mchid<>a.get_mchid and a.set_mchid=a.set_parentid)--分支发
	--	and convert(varchar(10),[a].setsure_date,120)>=@orderstatrdate
	--	and convert(varchar(10),[a].setsure_date,120)<=@enddate
	--	and isnull(a.set_sure, 0) > 0 
	--	and isnull(a.dtype, 0) = 1
	--	and isnull(selltype,'')!=''
	--group by
	--	--a.set_parentid ,
	--	a.[selltype],
	--	convert(varchar(23),[a].setsure_date,120);

	--select * from #cwoutindent1tmp;

	--1.门店退货
	insert into #cwoutindent1tmp
	select
		'退货发货单' as order_type, 
		--a.setmerchant_id as merchant_id ,
		--max(d.[merchantid]) as merchantid,
		a.[selltype] ,
		convert(varchar(23),[a].sure_date,120) as sure_date,
		-1 * SUM(b.nums) as znums ,
		-1 * SUM(b.s_price*b.nums) as zssums
	from
		u_outindent a
		inner join u_outindentsub b on a.id=b.code
		inner join #tempjms d on a.[setmerchant_id] = d.[merchant_id]
		INNER JOIN dbo.b_merchant mf ON A.setmerchant_id=mf.id
		INNER JOIN dbo.b_merchant ms ON A.merchant_id=ms.id
	where 1=1
		and isnull(a.sure,0)=1
		and convert(varchar(10),[a].sure_date,120)>=@orderstatrdate
		and convert(varchar(10),[a].sure_date,120)<=@enddate
		and isnull(a.selltype,'')!=''
        and a.[setmerchant_id] <> a.[merchant_id] --同一个机构下面的同级店铺退货数据不取
        AND mf.parentid<>ms.parentid --1级和自己下面2级的不取
	group by 
		--a.setmerchant_id,
		a.[selltype],
		convert(varchar(23),[a].sure_date,120)
	order by 
		--a.setmerchant_id,
		a.selltype,
		CONVERT(varchar(23), a.[sure_date],120);

	--2.跨区调出
	insert into #cwoutindent1tmp
	select
		'跨区调拨发货单' as order_type, 
		--a.setmerchant_id as merchant_id,
		--max(c.[merchantid]) as merchantid,
		a.selltype ,
		convert(varchar(23), a.[sure_date],120) as sure_date,
		-1 * SUM(b.[nums]) as znums ,
		-1 * SUM(b.s_price*b.nums) as zssums  --get_s_price
	from
		u_msell a
		inner join u_msellsub b on a.[id] = b.[code]
		inner join #tempjms c on a.setmerchant_id=c.[merchant_id] 
		INNER JOIN dbo.b_merchant mf ON A.setmerchant_id=mf.id
		INNER JOIN dbo.b_merchant ms ON A.merchant_id=ms.id
	where
		1 = 1 
		and isnull(a.sure, 0) =1
		and convert(varchar(10),[a].sure_date,120)>=@orderstatrdate
		and convert(varchar(10),[a].sure_date,120)<=@enddate
		and isnull(getselltype,'')!=''
        AND mf.parentid<>ms.parentid --1级和自己下面2级的不取
	group by 
		--a.setmerchant_id,
		a.selltype,
		CONVERT(varchar(23), a.[sure_date],120)
	order by 
		--a.setmerchant_id,
		a.selltype,
		CONVERT(varchar(23), a.[sure_date],120);
		
	--生成明细
	select order_type,a.[selltype],sure_date,isnull(a.[znums], 0) as znums ,isnull(a.[zssums], 0) as zssums into #cwoutindent1	from #cwoutindent1tmp a	order by a.sure_date;
	
	--select * from #cwoutindent1 where [sure_date]>='2018-12-01' and [order_type]='跨区调拨发货单'

	/*******************退货发货-统计单据明细 end ********************/



	/*******************正常发货-按发货类型统计单据 begin ********************/
	--订补发货,换货发货,铺货发货,物料发货
	    
	--本期业务
	if object_id('tempdb..#tempsellbq_dbfh')<>0 drop table #tempsellbq_dbfh;--本期订补销售
	if object_id('tempdb..#tempsellbq_phfh')<>0 drop table #tempsellbq_phfh;--本期铺货销售
	if object_id('tempdb..#tempsellbq_wlfh')<>0 drop table #tempsellbq_wlfh;--本期物料款：物料发货
	if object_id('tempdb..#tempsellbq_wlth')<>0 drop table #tempsellbq_wlth;--本期物料款：物料退货

	select [selltype],sure_date,isnull(znums,0) as znums,isnull(zssums,0) as zssums into #tempsellbq_dbfh from #tempsellmain a where [a].[sure_date]>=@begdate and [selltype] in ( '订货发货','补货发货','买断发货','调货发货','现货订货','退收差异','赠送','换货发货' );
	select [selltype],sure_date,isnull(znums,0) as znums,isnull(zssums,0) as zssums into #tempsellbq_phfh from #tempsellmain a where [a].[sure_date]>=@begdate and [selltype] in ( '铺货发货','代销发货' );
	
	select [selltype],sure_date,isnull(znums,0) as znums,isnull(zssums,0) as zssums into #tempsellbq_wlfh from #tempsellmain a where [a].[sure_date]>=@begdate and [selltype] ='物料发货';
	select [selltype],sure_date,isnull(znums,0) as znums,isnull(zssums,0) as zssums into #tempsellbq_wlth from #cwoutindent1 a where [a].[sure_date]>=@begdate and [selltype] ='物料退货';

	--上期业务 
	if object_id('tempdb..#tempsellsq_dbfh')<>0 drop table #tempsellsq_dbfh;--上期订补销售
	if object_id('tempdb..#tempsellsq_phfh')<>0 drop table #tempsellsq_phfh;--上期铺货销售
	if object_id('tempdb..#tempsellsq_wlfh')<>0 drop table #tempsellsq_wlfh;--上期物料款：物料发货
	if object_id('tempdb..#tempsellsq_wlth')<>0 drop table #tempsellsq_wlth;--上期物料款：物料退货

	select sum(isnull(a.[zssums], 0)) as zssums into #tempsellsq_dbfh from #tempsellmain a where [a].[sure_date]<@begdate and [selltype] in ( '订货发货','补货发货','买断发货','调货发货','现货订货','退收差异','赠送','换货发货' );
	select sum(isnull(a.[zssums], 0)) as zssums into #tempsellsq_phfh from #tempsellmain a where [a].[sure_date]<@begdate and [selltype] in ( '铺货发货','代销发货' );

	select sum(isnull(a.[zssums], 0)) as zssums into #tempsellsq_wlfh from #tempsellmain a where [a].[sure_date]<@begdate and [selltype] ='物料发货';
	select sum(isnull(a.[zssums], 0)) as zssums into #tempsellsq_wlth from #cwoutindent1 a where [a].[sure_date]<@begdate and [selltype] ='物料退货';

	--select * from #tempsellbq_dbfh;
	--select * from #tempsellbq_phfh;
	    
	--select * from #tempsellsq_dbfh;
	--select * from #tempsellsq_phfh;
	/*******************正常发货-按发货类型统计单据 end ********************/



	/*******************退货发货-按发货类型统计单据 begin********************/

	--订补退货,换货退货,铺货退货,物料发货

	--本期业务
	
	--本月订补退货明细：退货类型（订货退货、订补残次、特殊退货、跨季退货、调货退货、换货退货）+跨区调拨发货单（订货发货、补货发货、跨季发货、调货发货、换货发货）
	if object_id('tempdb..#tempsellbq_dbth_sub')<>0 drop table #tempsellbq_dbth_sub;
	create table #tempsellbq_dbth_sub
	(
	  selltype varchar(20) ,
	  sure_date varchar(23) ,
	  znums int,
	  zssums numeric(12, 2)
	);
	
	--本月铺货退货明细：铺货类型（铺货退货、代销退货、直营退货、铺货残次）+跨区调拨发货单（铺货发货）
	if object_id('tempdb..#tempsellbq_phth_sub')<>0 drop table #tempsellbq_phth_sub;
	create table #tempsellbq_phth_sub
	(
	  selltype varchar(20) ,
	  sure_date varchar(23) ,
	  znums int,
	  zssums numeric(12, 2)
	);
	
	if object_id('tempdb..#tempsellbq_dbth')<>0 drop table #tempsellbq_dbth;--本期订补退货
	if object_id('tempdb..#tempsellbq_phth')<>0 drop table #tempsellbq_phth;--本期铺货退货

	--select [selltype],sure_date,isnull(znums,0) as znums,isnull(zssums,0) as zssums into #tempsellbq_dbth from #cwoutindent1 a where [a].[sure_date]>=@begdate and [selltype] in ('订货退货','订补残次','特殊退货','跨季退货','调货退货','换货退货');
	insert into #tempsellbq_dbth_sub select [selltype],sure_date,isnull(znums,0) as znums,isnull(zssums,0) as zssums from #cwoutindent1 a where [a].[sure_date]>=@begdate and [a].[order_type]='退货发货单' and [selltype] in ('订货退货','订补残次','特殊退货','跨季退货','调货退货','换货退货');
	insert into #tempsellbq_dbth_sub select [selltype],sure_date,isnull(znums,0) as znums,isnull(zssums,0) as zssums from #cwoutindent1 a where [a].[sure_date]>=@begdate and [a].[order_type]='跨区调拨发货单' and [selltype] in ('订货发货','补货发货','跨季发货','调货发货','换货发货');
	select [selltype],sure_date,isnull(znums,0) as znums,isnull(zssums,0) as zssums into #tempsellbq_dbth from #tempsellbq_dbth_sub;
	
	--select [selltype],sure_date,isnull(znums,0) as znums,isnull(zssums,0) as zssums into #tempsellbq_phth from #cwoutindent1 a where [a].[sure_date]>=@begdate and [selltype] in ('铺货退货','代销退货','直营退货','铺货残次');
	insert into #tempsellbq_phth_sub select [selltype],sure_date,isnull(znums,0) as znums,isnull(zssums,0) as zssums from #cwoutindent1 a where [a].[sure_date]>=@begdate and [a].[order_type]='退货发货单' and [selltype] in ('铺货退货','代销退货','直营退货','铺货残次');
	insert into #tempsellbq_phth_sub select [selltype],sure_date,isnull(znums,0) as znums,isnull(zssums,0) as zssums from #cwoutindent1 a where [a].[sure_date]>=@begdate and [a].[order_type]='跨区调拨发货单' and [selltype]='铺货发货';
	select [selltype],sure_date,isnull(znums,0) as znums,isnull(zssums,0) as zssums into #tempsellbq_phth from #tempsellbq_phth_sub;

	--上期业务
	--上期订补退货明细：退货类型（订货退货、订补残次、特殊退货、跨季退货、调货退货、换货退货）+跨区调拨发货单（订货发货、补货发货、跨季发货、调货发货、换货发货）
	if object_id('tempdb..#tempsellsq_dbth_sub')<>0 drop table #tempsellsq_dbth_sub;
	create table #tempsellsq_dbth_sub
	(
	  --selltype varchar(20) ,
	  --sure_date varchar(23) ,
	  --znums int,
	  zssums numeric(12, 2)
	);
	
	--上期铺货退货明细：铺货类型（铺货退货、代销退货、直营退货、铺货残次）+跨区调拨发货单（铺货发货）
	if object_id('tempdb..#tempsellsq_phth_sub')<>0 drop table #tempsellsq_phth_sub;
	create table #tempsellsq_phth_sub
	(
	  --selltype varchar(20) ,
	  --sure_date varchar(23) ,
	  --znums int,
	  zssums numeric(12, 2)
	);
	
	
	if object_id('tempdb..#tempsellsq_dbth')<>0 drop table #tempsellsq_dbth;--上期订补退货
	if object_id('tempdb..#tempsellsq_phth')<>0 drop table #tempsellsq_phth;--上期铺货退货
	
	--select sum(isnull(zssums,0)) as zssums into #tempsellsq_dbth from #cwoutindent1 a where [a].[sure_date]<@begdate and [selltype] in ('订货退货','订补残次','特殊退货','跨季退货','调货退货','换货退货');
	insert into #tempsellsq_dbth_sub select sum(isnull(zssums,0)) as zssums from #cwoutindent1 a where [a].[sure_date]<@begdate and [a].[order_type]='退货发货单' and [selltype] in ('订货退货','订补残次','特殊退货','跨季退货','调货退货','换货退货');
	insert into #tempsellsq_dbth_sub select sum(isnull(zssums,0)) as zssums from #cwoutindent1 a where [a].[sure_date]<@begdate and [a].[order_type]='跨区调拨发货单' and [selltype] in ('订货发货','补货发货','跨季发货','调货发货','换货发货');
	select sum(isnull(zssums,0)) as zssums into #tempsellsq_dbth from #tempsellsq_dbth_sub;

	--select sum(isnull(zssums,0)) as zssums into #tempsellsq_phth from #cwoutindent1 a where [a].[sure_date]<@begdate and [selltype] in ('铺货退货','代销退货','直营退货','铺货残次');
	insert into #tempsellsq_phth_sub select sum(isnull(zssums,0)) as zssums from #cwoutindent1 a where [a].[sure_date]<@begdate and [a].[order_type]='退货发货单' and [selltype] in ('铺货退货','代销退货','直营退货','铺货残次');
	insert into #tempsellsq_phth_sub select sum(isnull(zssums,0)) as zssums from #cwoutindent1 a where [a].[sure_date]<@begdate and [a].[order_type]='跨区调拨发货单' and [selltype]='铺货发货';
	select sum(isnull(zssums,0)) as zssums into #tempsellsq_phth from #tempsellsq_phth_sub; 

	--select * from #tempsellbq_dbth;       
	--select * from #tempsellbq_phth;    

	--select * from #tempsellsq_dbth;       
	--select * from #tempsellsq_phth;    

	/*******************退货发货-按发货类型统计单据 end ********************/



	/*******************上月小计 begin ********************/

	--select * from #tempsellsq_dbfh;
	--select * from #tempsellsq_dbth;       
	--select * from #tempsq_dbpz;

	--select * from #tempsellsq_phfh;
	--select * from #tempsellsq_phth;  
	--select * from #tempsq_phpz;

	declare @sq_dbye decimal(12,2),@sq_phye decimal(12,2);

	--上期订货补货余额=上期订补销售+上期订补退货{负数}+上期物料发货+上期物料退货+其他{上期订补调账应收}-上期订补回款{收订补货款的已收+收物料款的已收}
	set @sq_dbye=isnull((select top 1 isnull(a.dbqk_qc,0) as dbqk_qc from lzj_jmsaccountqc_sub a where a.merchantid=@merchantid ),0)+
				 (select isnull(zssums,0) as zssums from #tempsellsq_dbfh)+
				 (select isnull([zssums],0) as zssums from #tempsellsq_dbth )+
				 (select isnull([zssums],0) as zssums from #tempsellsq_wlfh )+
				 (select isnull([zssums],0) as zssums from #tempsellsq_wlth )+
				 (select isnull(bedit,0) as bedit from #tempsq_dbtzpz_bedit )-
				 (select isnull(credit,0) as credit from #tempsq_dbhk_credit )-
				 (select isnull(credit,0) as credit from #tempsq_wlhk_credit );

	--上期铺货余额=上期铺货发货+上期铺货退货{负数}-上期铺货回款已收凭证{凭证摘要为收铺货货款的已收}+收款凭证摘要为铺货调账应收列的正数+取收款凭证摘要为铺货调账应收列的负数
	set @sq_phye=isnull((select top 1 isnull(a.phqk_qc,0) as dbqk_qc from lzj_jmsaccountqc_sub a where a.merchantid=@merchantid ),0)+
				 (select isnull(zssums,0) as zssums from #tempsellsq_phfh)+
				 (select isnull(zssums,0) as zssums from #tempsellsq_phth)-
				 (select isnull(credit,0) as credit from #tempsq_phhk_credit )+
				 (select isnull([bedit],0) as credit from #tempsq_phtzpz_bedit_z )+
				 (select isnull([bedit],0) as credit from #tempsq_phtzpz_credit_f);

	if object_id('tempdb..#tempsyqk')<>0 drop table #tempsyqk;--上月欠款
	select isnull(@sq_dbye,0) as sq_dbye ,isnull(@sq_phye,0) as sq_phye into #tempsyqk ;
	--select isnull(@sq_dbye,0)+isnull(a.dbqk_qc,0) as sq_dbye ,isnull(@sq_phye,0) +isnull(a.phqk_qc,0) as sq_phye into #tempsyqk from lzj_jmsaccountqc_sub a where a.merchantid=@merchantid;
	--select * from #tempsyqk;

	/*******************上月小计 end ********************/


	/*******************本月流水 begin ********************/

	--select * from #tempsellbq_dbfh;--本期订补销售
	--select * from #tempsellbq_dbth;--本期订补退货

	--select * from #tempbq_wlhk_credit;--本期物料回款的应收
	--select * from #tempbq_tzys;--本期调账的应收
	--select * from #tempbq_dbhk_credit;--本期订补回款的应收


	--select * from #tempsellbq_phfh;--本期铺货销售
	--select * from #tempsellbq_phth;--本期铺货退货
	--select * from #tempbq_phhk_credit;--本期铺货回款的应收

	if object_id('tempdb..#tempsellbq_ls_syqk')<>0 drop table #tempsellbq_ls_syqk;--上月欠款
	if object_id('tempdb..#tempsellbq_list')<>0 drop table #tempsellbq_list;--本期流水
	if object_id('tempdb..#tempsellbq_lsmx')<>0 drop table #tempsellbq_lsmx;--流水账变动汇总
	if object_id('tempdb..#tempsellbq_lsye')<>0 drop table #tempsellbq_lsye;--流水余额
	if object_id('tempdb..#tempsellbq_lsxj')<>0 drop table #tempsellbq_lsxj;--小计
	if object_id('tempdb..#tempsellbq_byys')<>0 drop table #tempsellbq_byys;--本月应收

	select 
		identity( int, 1, 1 ) as keyid ,
		* 
	into  #tempsellbq_list
	from 
	(
		select 1 as plantype,sure_date,selltype,zssums as sums,znums,zssums,null as tnums,null as tssums,null as wl,null as qt,null as dbhk,null as phnums,null as phje,null as phth_nums,null as phth_je,null as phhk from #tempsellbq_dbfh
		union all
		select 1 as plantype,sure_date,selltype,zssums as sums,null as znums,null as zssums,znums as tnums,zssums as tssums,null as wl,null as qt,null as dbhk,null as phnums,null as phje,null as phth_nums,null as phth_je,null as phhk  from #tempsellbq_dbth
		union all
		--select 1 as plantype,sure_date,pricis as selltype,bedit as sums,null as znums,null as zssums,null as tnums,null as tssums,bedit as wl,null as qt,null as dbhk,null as phnums,null as phje,null as phth_nums,null as phth_je,null as phhk from #tempbq_wlhk_credit
		--union all
		select 1 as plantype,sure_date,selltype,zssums as sums,null as znums,null as zssums,null as tnums,null as tssums,zssums as wl,null as qt,null as dbhk,null as phnums,null as phje,null as phth_nums,null as phth_je,null as phhk from #tempsellbq_wlfh
		union all
		select 1 as plantype,sure_date,selltype,zssums as sums,null as znums,null as zssums,null as tnums,null as tssums,zssums as wl,null as qt,null as dbhk,null as phnums,null as phje,null as phth_nums,null as phth_je,null as phhk from #tempsellbq_wlth
		union all
		select 1 as plantype,sure_date,pricis as selltype,bedit as sums,null as znums,null as zssums,null as tnums,null as tssums,null as wl,bedit as qt,null as dbhk,null as phnums,null as phje,null as phth_nums,null as phth_je,null as phhk from #tempbq_dbtzpz_bedit
		union all
		select 1 as plantype,sure_date,pricis as selltype,-1 * credit as sums,null as znums,null as zssums,null as tnums,null as tssums,null as wl,null as qt,credit as dbhk,null as phnums,null as phje,null as phth_nums,null as phth_je,null as phhk from #tempbq_dbhk_credit --显示为正数,计算变成负数
		union all
		select 1 as plantype,sure_date,pricis as selltype,-1 * credit as sums,null as znums,null as zssums,null as tnums,null as tssums,null as wl,null as qt,credit as dbhk,null as phnums,null as phje,null as phth_nums,null as phth_je,null as phhk from #tempbq_wlhk_credit --显示为正数,计算变成负数
		union all
		
		select 2 as plantype,sure_date,selltype,zssums as sums,null as znums,null as zssums,null as tnums,null as tssums,null as wl,null as qt,null as dbhk,[znums] as phnums,[zssums] as phje,null as phth_nums,null as phth_je,null as phhk from #tempsellbq_phfh
		union all
		select 2 as plantype,sure_date,pricis as selltype,bedit as sums,null as znums,null as zssums,null as tnums,null as tssums,null as wl,null as qt,null as dbhk,null as phnums,bedit as phje,null as phth_nums,null as phth_je,null as phhk from #tempbq_phtzpz_bedit_z
		union all
		select 2 as plantype,sure_date,selltype,zssums as sums,null as znums,null as zssums,null as tnums,null as tssums,null as wl,null as qt,null as dbhk,null as phnums,null as phje,[znums] as phth_nums,[zssums] as phth_je,null as phhk from #tempsellbq_phth
		union all
		select 2 as plantype,sure_date,pricis as selltype,bedit as sums,null as znums,null as zssums,null as tnums,null as tssums,null as wl,null as qt,null as dbhk,null as phnums,null as phje,null as phth_nums,bedit as phth_je,null as phhk from #tempbq_phtzpz_credit_f
		union all
		select 2 as plantype,sure_date,pricis as selltype,-1 * credit as sums,null as znums,null as zssums,null as tnums,null as tssums,null as wl,null as qt,null as dbhk,null as phnums,null as phje,null as phth_nums,null as phth_je,credit as phhk from #tempbq_phhk_credit
	) a order by a.[sure_date];

	--select * from #tempsellbq_list;

	--流水账变动汇总
	--select @sq_dbye,@sq_phye;

	--流水明细
	select 
	a.*,
	isnull((select sum([b].[sums])+ @sq_dbye from #tempsellbq_list b where b.[plantype]=1 and b.[keyid]<=a.[keyid]),@sq_dbye)  as db_yue,
	isnull((select sum([b].[sums])+ @sq_phye from #tempsellbq_list b where b.[plantype]=2 and b.[keyid]<=a.[keyid]),@sq_phye)  as ph_yue
	into #tempsellbq_lsmx
	from #tempsellbq_list a

	--流水余额
	select top 1
		[keyid]+1 as keyid,
		db_yue ,
		ph_yue ,
		isnull(db_yue,0)+isnull(ph_yue,0) as zyszk
	into #tempsellbq_lsye
	from
		#tempsellbq_lsmx
	order by
		[keyid] desc;
	    
	--流水小计
	select
		max([keyid])+2 as keyid,
		sum(isnull(znums, 0)) as znums ,
		sum(isnull(zssums, 0)) as zssums ,
		sum(isnull(tnums, 0)) as tnums ,
		sum(isnull(tssums, 0)) as tssums ,
		sum(isnull(wl, 0)) as wl ,
		sum(isnull(qt, 0)) as qt ,
		sum(isnull(dbhk, 0)) as dbhk ,
		sum(isnull(phnums, 0)) as phnums ,
		sum(isnull(phje, 0)) as phje ,
		sum(isnull(phth_nums, 0)) as phth_nums ,
		sum(isnull(phth_je, 0)) as phth_je ,
		sum(isnull(phhk, 0)) as phhk
	into #tempsellbq_lsxj
	from
		#tempsellbq_lsmx;
		
	--本月应收，总应收账款
	select  isnull(@sq_dbye,0)+isnull([zssums],0)+isnull([tssums],0)+isnull([wl],0)+isnull([qt],0)-isnull([dbhk],0) as db_yue,
			isnull(@sq_phye,0)+isnull([phje],0)+isnull([phth_je],0)-isnull([phhk],0) as ph_yue,
			isnull(@sq_dbye,0)+isnull([zssums],0)+isnull([tssums],0)+isnull([wl],0)+isnull([qt],0)-isnull([dbhk],0)+isnull(@sq_phye,0)+isnull([phje],0)+isnull([phth_je],0)-isnull([phhk],0) as zyszk --总应收账款
	into #tempsellbq_byys
	from #tempsellbq_lsxj
	
	--select * from #tempsyqk		
	--select * from #tempsellbq_byys		

	select * from #tempjms;

	select     
		ISNULL(sure_date,'') AS sure_date,
		ISNULL(selltype,'') AS selltype ,
		(case when isnull(znums,0)=0 then '' else convert(varchar(50),znums) end) as znums ,
		(case when isnull(zssums,0)=0 then '' else convert(varchar(50),zssums) end) as zssums ,
		(case when isnull(tnums,0)=0 then '' else convert(varchar(50),tnums) end) as tnums ,
		(case when isnull(tssums,0)=0 then '' else convert(varchar(50),tssums) end) as tssums ,
		--(case when isnull(wl,0)=0 then null else wl end) as wl ,
		ISNULL(convert(varchar(50),wl),'') AS wl,
		(case when isnull(qt,0)=0 then '' else convert(varchar(50),qt) end) as qt ,
		(case when isnull(dbhk,0)=0 then '' else convert(varchar(50),dbhk) end) as dbhk ,
		(case when isnull(db_yue,0)=0 then '' else convert(varchar(50),db_yue) end) as db_yue ,
		(case when isnull(phnums,0)=0 then '' else convert(varchar(50),phnums) end) as phnums ,
		(case when isnull(phje,0)=0 then '' else convert(varchar(50),phje) end) as phje ,
		(case when isnull(phth_nums,0)=0 then '' else convert(varchar(50),phth_nums) end) as phth_nums ,
		(case when isnull(phth_je,0)=0 then '' else convert(varchar(50),phth_je) end) as phth_je ,
		(case when isnull(phhk,0)=0 then '' else convert(varchar(50),phhk) end) as phhk ,
		(case when isnull(ph_yue,0)=0 then '' else convert(varchar(50),ph_yue) end) as ph_yue,
		'' as bz
	 from 
	(
	select
		0 as keyid,
		null as sure_date,
		'上月欠款' as selltype ,
		null as znums ,
		null as zssums ,
		null as tnums ,
		null as tssums ,
		null as wl ,
		null as qt ,
		null as dbhk ,
		[sq_dbye] as db_yue,
		null as phnums ,
		null as phje ,
		null as phth_nums ,
		null as phth_je ,
		null as phhk,
		[sq_phye] as ph_yue
	from
		#tempsyqk
	    
	union all    
	select
		[keyid],
		convert(varchar(10),sure_date,120) as sure_date ,
		selltype ,
		znums ,
		zssums ,
		tnums ,
		tssums ,
		wl ,
		qt ,
		dbhk ,
		db_yue ,
		phnums ,
		phje ,
		phth_nums ,
		phth_je ,
		phhk ,
		ph_yue
	from
		#tempsellbq_lsmx

	union all 
	select
		keyid ,
		null as sure_date ,
		null as selltype ,
		null as znums ,
		null as zssums ,
		null as tnums ,
		null as tssums ,
		null as wl ,
		null as qt ,
		null as dbhk ,
		db_yue ,
		null as phnums ,
		null as phje ,
		null as phth_nums ,
		null as phth_je ,
		null as phhk ,
		ph_yue
	from
		#tempsellbq_lsye
		
	union all 
	select
		99999997 as [keyid],
		null as sure_date ,
		'本月合计：' as selltype ,
		znums ,
		zssums ,
		tnums ,
		tssums ,
		wl ,
		qt ,
		dbhk ,
		null as db_yue ,
		phnums ,
		phje ,
		phth_nums ,
		phth_je ,
		phhk ,
		null as ph_yue
	from
		#tempsellbq_lsxj
	
	union all 
	select
		99999998 as [keyid],
		null as sure_date ,
		'本月应收：' as selltype ,
		null as znums ,
		null as zssums ,
		null as tnums ,
		null as tssums ,
		null as wl ,
		null as qt ,
		null as dbhk ,
		db_yue ,
		null as phnums ,
		null as phje ,
		null as phth_nums ,
		null as phth_je ,
		null as phhk ,
		ph_yue
	from
		#tempsellbq_byys
		    
	union all 
	select
		99999999 as keyid ,
		null as sure_date ,
		'总应收账款：' as selltype ,
		null as znums ,
		null as zssums ,
		null as tnums ,
		null as tssums ,
		null as wl ,
		null as qt ,
		null as dbhk ,
		zyszk as db_yue ,
		null as phnums ,
		null as phje ,
		null as phth_nums ,
		null as phth_je ,
		null as phhk ,
		null as ph_yue
	from
		#tempsellbq_byys
	) a order by [a].[keyid]
	    
	/*******************本月流水 end ********************/
");

            // merchantid filters #tempjms and the carried-forward lookups; begdate and enddate
            // bound the two periods. The ledger sorts by keyid: 0 is the prior balance, 1..n are
            // movements, n+1 is the closing balance, then come fixed keys for the month total, the
            // month receivable and the total receivable. A movement's db_yue is @sq_dbye plus the
            // sums of all plantype 1 rows up to its keyid. From an opening of 1000, a shipment of
            // 500 gives 1500, a payment of 300 gives 1200, and a following consignment row stays
            // at 1200. ph_yue works the same way over plantype 2 rows.
            return builder.QueryDataSet(new
            {
                @merchantid = paramData.GetString("merchantid"),
                @begdate = paramData.GetString("begdate"),
                @enddate = paramData.GetString("enddate"),
            });
        }
        #endregion


    }
}
