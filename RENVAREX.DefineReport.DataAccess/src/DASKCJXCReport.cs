/*
 * Builds and runs one SQL Server script per call. The scripts fill a work table with per-item
 * sales and stock quantities and then roll it up into a ranked style-and-colour report.
 * GetSKCJXCReport picks the script by the exact text of exec_step. Step 01 creates the work table
 * with net receipts. Steps 02 to 09 each insert more rows into the table named by exec_temptable,
 * each row with only one measure non-zero. Step 10 sums those rows per style and colour, derives
 * the rates and writes the ranked result. Steps 02 to 10 need a table that already has the ten
 * measure columns step 01 creates, and step 10 sees only rows inserted before it runs.
 */
using System.Linq;
using System.Data.SqlClient;
using System.Data.Common;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// Holds no fields, so each call builds its own SqlBuilderEntity and nothing carries over
    /// between steps except the database tables the scripts touch.
    /// </summary>
    public class DASKCJXCReport
    {

        /// <summary>
        /// Each call appends at most one step's script, because the exec_step tests are exact
        /// string matches on distinct values. An unrecognised exec_step appends nothing here but
        /// still reaches Execute. The builder's TableName is returned after the script runs.
        /// </summary>
        public string GetSKCJXCReport(DbReport db, CloudParamEntity param)
        {
            // The builder is bound to the given DbReport and collects all SQL text appended below,
            // then runs it in the single Execute call at the end.
            SqlBuilderEntity tab = new SqlBuilderEntity(db);

            // Every script below filters through the temp tables #sty, #dpt and #getdpt, so these
            // three calls are made before any step text is appended. #dpt limits steps 01, 04, 07
            // and 08 and the reorder count. #getdpt limits shipments, retail and steps 05 and 09.
            tab.AddPowerStyle(param);
            tab.AddPowerDepot(param);
            tab.AddPowerGetdpt(param);

            // Both dates are read from param and passed unchanged as parameters. Every step except
            // 06 filters on them, while the stock steps 04, 05, 08 and 09 use only the end date
            // and count everything from 1900-01-01 up to it.
            var filter_begdate = param.Get("filter_begdate").Value;
            var filter_enddate = param.Get("filter_enddate").Value;

            // Steps after 01 splice exec_temptable into the SQL through string.Format, so its
            // value is screened first; step 01 never formats it in and skips the check.
            if (param.Get("exec_step").Value != "01,创建临时表")
            {
                // Throws before Execute is reached, so none of the text appended so far is run.
                CheckTableName(param.Get("exec_temptable").Value);
            }

            // Step 01 drops and recreates #entretailsell with ten integer measures and fills only
            // jrk_nums. It takes b_stock_records rows with byjxc=1 and formtype 1 or 2 at #dpt
            // depots, then copies the result into @@temptable. nums*io_type signs each row: for
            // one item, rows of 100 at io_type 1 and 20 at io_type -1 sum to jrk_nums 80. Items
            // without such rows appear only if later steps insert them.
            if (param.Get("exec_step").Value == "01,创建临时表")
            {
                //创建临时表并计算净入库
                tab.AppendLine(@"
                            
/* --选择款式
--if object_id('tempdb.dbo.#sty')<>0 drop table #sty;
--select id into #sty from f100power.dbo.power_sty0001 where selection=1 and access = 1;

--选择仓店

--if object_id('tempdb.dbo.#dpt')<>0 drop table #dpt;
--select id into #dpt from f100power.dbo.power_dpt0001 where selection=1 and access = 1;

--选择收货地
--if object_id('tempdb.dbo.#getdpt')<>0 drop table #getdpt;
--select id into #getdpt from f100power.dbo.power_getdpt0001 where selection=1 and access = 1;

--declare @filter_begdate date ,@filter_enddate date 
--set @filter_begdate='2018-08-01 00:00:00.000'
--set @filter_enddate='2018-08-31 23:59:59.998'*/ 

IF OBJECT_ID('tempdb.dbo.#entretailsell') <> 0
DROP TABLE #entretailsell;
CREATE TABLE #entretailsell
   ( 
     clothing_id bigint ,
     jrk_nums int,			--净入库（入库-退厂）
     jfh_nums int,			--净发货（发-退+调入-调出）
     retail_nums int,		--总销量
     ck_kc_nums int,		--选择仓店库存（包含在途）
     hz_kc_nums int ,		--选择收货地库存（包含在途）
     retail_two_nums int,	--近周销售
     jh_rk_nums int,		--计划入库差异
     ck_ls_nums int,        --选择仓店结束日期库存
     hz_ls_nums int         --选择收货地结束日期库存
  );
    
--净入库
insert into #entretailsell
(
     clothing_id ,jrk_nums ,jfh_nums ,retail_nums ,
     ck_kc_nums ,hz_kc_nums ,retail_two_nums,jh_rk_nums ,ck_ls_nums,hz_ls_nums
)
select a.clothing_id,sum(nums*io_type)as jrk_nums,0 as jfh_nums ,0 as retail_nums ,
     0 as ck_kc_nums ,0 as hz_kc_nums ,0 as retail_two_nums,0 as jh_rk_nums  ,0 as ck_ls_nums, 0 as  hz_ls_nums
from b_stock_records a
inner join dbo.b_clothing b (NOLOCK)  on a.clothing_id=b.id
where a.byjxc=1  and a.formtype in(1,2) 
and exists(select 1 from #sty t2 where b.style_id=t2.id)
and exists(select 1 from #dpt t1 where a.depot_id=t1.id)
and sure_date between @filter_begdate and @filter_enddate
group by a.clothing_id;

SELECT * INTO @@temptable FROM #entretailsell;
");
            }

            // Step 02 adds net shipment per item as a union of four signed sources, limited to
            // #getdpt and the date range. u_sell rows count when depot_id is chosen and
            // u_outindent rows are subtracted by setdepot_id. u_move rows are added when depot_id
            // is chosen and subtracted when setdepot_id is. For example, shipped 50, returned 5,
            // moved in 10 and moved out 3 gives jfh_nums 52, and a move between two chosen sites
            // nets to zero.
            if (param.Get("exec_step").Value == "02,发货数据")
            {

                //计算净发货
                tab.AppendLine(string.Format(@"
--净发货
insert into {0}
(
     clothing_id ,jrk_nums ,jfh_nums ,retail_nums ,
     ck_kc_nums ,hz_kc_nums ,retail_two_nums,jh_rk_nums ,ck_ls_nums,hz_ls_nums
)
select 
   aa.clothing_id, 0 as jrk_nums ,SUM(aa.nums)as jfh_nums,0 as retail_nums ,
     0 as ck_kc_nums ,0 as hz_kc_nums ,0 as retail_two_nums,0 as jh_rk_nums ,0 as ck_ls_nums, 0 as  hz_ls_nums  
from 
(
   SELECT   a.clothing_id,nums
   FROM     u_sellsub a (NOLOCK) 
            INNER JOIN b_clothing b (NOLOCK) ON a.clothing_id = b.id
            INNER JOIN dbo.u_sell c (NOLOCK) ON a.code = c.id
   where isnull(c.sure,0)>=1
   and exists(select 1 from #sty t2 where b.style_id=t2.id)
   and exists(select 1 from #getdpt t1 where c.depot_id=t1.id)
   and sure_date between @filter_begdate and @filter_enddate
   
   union all
   SELECT   a.clothing_id,
            -1*nums as nums
   FROM u_outindentsub a (NOLOCK) 
        INNER JOIN b_clothing b (NOLOCK) ON a.clothing_id = b.id
        INNER JOIN dbo.u_outindent c (NOLOCK) ON a.code = c.id
   where isnull(c.sure,0)>=1
   and exists(select 1 from #sty t2 where b.style_id=t2.id)
   and exists(select 1 from #getdpt t1 where c.setdepot_id=t1.id)
   and sure_date between @filter_begdate and @filter_enddate  
   union all
   SELECT a.clothing_id,nums
   FROM  u_movesub a (NOLOCK)
         INNER JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id = b.id
         INNER JOIN dbo.u_move c (NOLOCK) ON a.code = c.id
   where isnull(c.sure,0)>=1
   and exists(select 1 from #sty t2 where b.style_id=t2.id)
   and exists(select 1 from #getdpt t1 where c.depot_id=t1.id)
   and sure_date between @filter_begdate and @filter_enddate
   union all
   SELECT a.clothing_id,-1*nums
   FROM u_movesub a (NOLOCK)
        INNER JOIN b_clothing b (NOLOCK) ON a.clothing_id = b.id
        INNER JOIN dbo.u_move c (NOLOCK) ON a.code = c.id
   where isnull(c.sure,0)>=1
   and exists(select 1 from #sty t2 where b.style_id=t2.id)
   and exists(select 1 from #getdpt t1 where c.setdepot_id=t1.id)
   and sure_date between @filter_begdate and @filter_enddate 
)aa
group by aa.clothing_id
", param.Get("exec_temptable").Value));
            }

            // Step 03 adds total retail quantity per item from confirmed u_retail documents whose
            // depot is in #getdpt and whose sure_date lies in the filter range.
            if (param.Get("exec_step").Value == "03,总销售数据")
            {
                //计算总销售
                tab.AppendLine(string.Format(@"

                    --总销售
insert into {0}
(
     clothing_id ,jrk_nums ,jfh_nums ,retail_nums ,
     ck_kc_nums ,hz_kc_nums ,retail_two_nums,jh_rk_nums ,ck_ls_nums,hz_ls_nums
)

   SELECT   a.clothing_id,0 as jrk_nums,0 as jfh_nums ,SUM(nums) as retail_nums ,
            0 as ck_kc_nums ,0 as hz_kc_nums ,0 as retail_two_nums,0 as jh_rk_nums,0 as ck_ls_nums, 0 as  hz_ls_nums 
   FROM dbo.u_retailsub a (NOLOCK)
        INNER JOIN b_clothing b (NOLOCK) ON a.clothing_id = b.id
        INNER JOIN dbo.u_retail c (NOLOCK) ON a.code = c.id
   where isnull(c.sure,0)>=1
   and exists(select 1 from #sty t2 where b.style_id=t2.id)
   and exists(select 1 from #getdpt t1 where c.depot_id=t1.id)
   and sure_date between @filter_begdate and @filter_enddate
   group by a.clothing_id
", param.Get("exec_temptable").Value));
            }

            // Step 04 adds stock at #dpt depots as of the end date plus goods in transit to them.
            // The first part sums signed b_stock_records movements up to the end date. The second
            // adds b_stock_transport quantities sent on or before the end date and not received by
            // then (get_sure=0 or received after it). For example, 40 on hand plus 15 received the
            // day after the end date gives ck_kc_nums 55.
            if (param.Get("exec_step").Value == "04,选择仓店的当前库存+在途")
            {
                //选择仓店的当前库存(在库+在途)
                tab.AppendLine(string.Format(@"

                --选择仓店的当前库存+在途
insert into {0}
(
     clothing_id ,jrk_nums ,jfh_nums ,retail_nums ,
     ck_kc_nums ,hz_kc_nums ,retail_two_nums,jh_rk_nums ,ck_ls_nums,hz_ls_nums
)
select  aa.clothing_id ,0 as jrk_nums ,0 as jfh_nums ,0 as retail_nums ,
     sum( ISNULL(ck_kc_nums,0))as ck_kc_nums , 0 as hz_kc_nums ,0 as retail_two_nums,0 as jh_rk_nums ,0 as ck_ls_nums,0 as hz_ls_nums
from (
		select b.id as clothing_id,0 as jrk_nums,0 as jfh_nums ,0 as retail_nums ,
            a.io_type*a.nums  as ck_kc_nums ,0 as hz_kc_nums ,0 as retail_two_nums, 0 as jh_rk_nums,
			0  as ck_ls_nums,0 as hz_ls_nums
		from b_stock_records a
		inner join dbo.b_clothing b (NOLOCK) on a.clothing_id=b.id
		where a.sure_date between '1900-01-01 00:00:00' and @filter_enddate
		and exists(select 1 from #dpt t1 where a.depot_id=t1.id) and a.byjxc=1
		and exists(select 1 from #sty t2 where b.style_id=t2.id)
	
		union all
		select a.clothing_id,0 as jrk_nums,0 as jfh_nums ,0 as retail_nums ,
        a.nums as ck_kc_nums,0 as hz_kc_nums ,0 as retail_two_nums, 0 as jh_rk_nums,
		0  as ck_ls_nums,0 as hz_ls_nums
		from dbo.b_stock_transport a,dbo.b_clothing b (NOLOCK)
		where a.clothing_id= b.id 
		and exists(select 1 from #dpt t1 where a.depot_id=t1.id)
		and exists(select 1 from #sty t2 where b.style_id=t2.id)
		and a.sure_date <=@filter_enddate
		and (a.get_sure=0 or a.getsure_date >@filter_enddate)	
)aa 
group by  aa.clothing_id
", param.Get("exec_temptable").Value));
            }

            // Step 05 repeats step 04's on-hand-plus-transit sum over #getdpt depots and writes
            // hz_kc_nums. Step 10 uses this figure as the stock in both the two-week sell-through
            // rate and the days of cover.
            if (param.Get("exec_step").Value == "05,选择收货地的当前库存+在途")
            {
                //选择收货地的当前库存(在库+在途)
                tab.AppendLine(string.Format(@"

                --选择收货地的当前库存+在途
insert into {0}
(
     clothing_id ,jrk_nums ,jfh_nums ,retail_nums ,
     ck_kc_nums ,hz_kc_nums ,retail_two_nums,jh_rk_nums ,ck_ls_nums,hz_ls_nums
)
select  aa.clothing_id ,0 as jrk_nums ,0 as jfh_nums ,0 as retail_nums ,
     0 as ck_kc_nums , sum( ISNULL(hz_kc_nums,0)) as hz_kc_nums ,0 as retail_two_nums,0 as jh_rk_nums ,0 as ck_ls_nums,0 as hz_ls_nums
from (
		select b.id as clothing_id,0 as jrk_nums,0 as jfh_nums ,0 as retail_nums ,
           0 as ck_kc_nums , a.io_type*a.nums  as hz_kc_nums ,0 as retail_two_nums, 0 as jh_rk_nums,
			0  as ck_ls_nums,0 as hz_ls_nums
		from b_stock_records a
		inner join dbo.b_clothing b (NOLOCK) on a.clothing_id=b.id
		where a.sure_date between '1900-01-01 00:00:00' and @filter_enddate
		and exists(select 1 from #getdpt t1 where a.depot_id=t1.id) and a.byjxc=1
		and exists(select 1 from #sty t2 where b.style_id=t2.id)
	
		union all
		select a.clothing_id,0 as jrk_nums,0 as jfh_nums ,0 as retail_nums ,
        0 as ck_kc_nums,  a.nums as hz_kc_nums ,0 as retail_two_nums, 0 as jh_rk_nums,
		0  as ck_ls_nums,0 as hz_ls_nums
		from dbo.b_stock_transport a,dbo.b_clothing b (NOLOCK)
		where a.clothing_id= b.id 
		and exists(select 1 from #getdpt t1 where a.depot_id=t1.id)
		and exists(select 1 from #sty t2 where b.style_id=t2.id)
		and a.sure_date <=@filter_enddate
		and (a.get_sure=0 or a.getsure_date >@filter_enddate)
)aa 
group by  aa.clothing_id
", param.Get("exec_temptable").Value));
            }

            // Step 06 counts back from the server's current date, not the filter dates. A DateDiff
            // in days of 0 through 14 passes, so a sale confirmed 14 days ago counts and one from
            // 15 days ago does not. Confirmations dated after today give a negative difference and
            // also pass.
            if (param.Get("exec_step").Value == "06,近2周销售")
            {
                //计算近2周销售
                tab.AppendLine(string.Format(@"
                --近2周销售
insert into {0}
(
     clothing_id ,jrk_nums ,jfh_nums ,retail_nums ,
     ck_kc_nums ,hz_kc_nums ,retail_two_nums,jh_rk_nums ,ck_ls_nums,hz_ls_nums
)

   SELECT   a.clothing_id,0 as jrk_nums,0 as jfh_nums ,0 as retail_nums ,
            0 as ck_kc_nums ,0 as hz_kc_nums ,SUM(nums)  as retail_two_nums,0 as jh_rk_nums,0 as ck_ls_nums, 0 as  hz_ls_nums 
   FROM dbo.u_retailsub a (NOLOCK)
        INNER JOIN b_clothing b (NOLOCK) ON a.clothing_id = b.id
        INNER JOIN dbo.u_retail c (NOLOCK) ON a.code = c.id
   where isnull(c.sure,0)>=1
   and exists(select 1 from #sty t2 where b.style_id=t2.id)
   and exists(select 1 from #getdpt t1 where c.depot_id=t1.id)
   and DateDiff(dd, c.sure_date, getdate()) <= 14
   group by a.clothing_id
", param.Get("exec_temptable").Value));
            }

            // Step 07 adds planned minus received quantity per item from confirmed u_plan and
            // u_indepot documents for #dpt depots in the date range. Planned 200 and received 150
            // gives jh_rk_nums 50, and receiving more than planned gives a negative value.
            if (param.Get("exec_step").Value == "07,计划入库差异")
            {
                //计算计划入库差异
                tab.AppendLine(string.Format(@"
                --计划入库差异
 insert into {0}
(
     clothing_id ,jrk_nums ,jfh_nums ,retail_nums ,
     ck_kc_nums ,hz_kc_nums ,retail_two_nums,jh_rk_nums ,ck_ls_nums,hz_ls_nums
)
   SELECT   aa.clothing_id,0 as jrk_nums,0 as jfh_nums ,0 as retail_nums ,
            0 as ck_kc_nums ,0 as hz_kc_nums ,0 as retail_two_nums,SUM(jh_rk_nums) as jh_rk_nums,0 as ck_ls_nums, 0 as  hz_ls_nums 
   From (
   select a.clothing_id,a.nums  as jh_rk_nums
   FROM dbo.u_plansub a (NOLOCK)
        INNER JOIN b_clothing b (NOLOCK) ON a.clothing_id = b.id
        INNER JOIN dbo.u_plan c (NOLOCK) ON a.code = c.id
   where isnull(c.sure,0)>=1
   and exists(select 1 from #sty t2 where b.style_id=t2.id)
   and exists(select 1 from #dpt t1 where c.depot_id=t1.id)
   and sure_date between @filter_begdate and @filter_enddate
   union all
   select a.clothing_id,-1*a.nums   as jh_rk_nums
   FROM dbo.u_indepotsub a (NOLOCK)
        INNER JOIN b_clothing b ON a.clothing_id = b.id
        INNER JOIN dbo.u_indepot c ON a.code = c.id
   where isnull(c.sure,0)>=1
   and exists(select 1 from #sty t2 where b.style_id=t2.id)
   and exists(select 1 from #dpt t1 where c.depot_id=t1.id)
   and sure_date between @filter_begdate and @filter_enddate
   )aa
   group by aa.clothing_id
", param.Get("exec_temptable").Value));
            }
            // Step 08 adds stock at #dpt depots as of the end date from signed movements alone,
            // without step 04's transit part. On the same data, ck_kc_nums minus ck_ls_nums for an
            // item is therefore its transit quantity.
            if (param.Get("exec_step").Value == "08,选择仓店结束日期库存")
            {
                //计算选择仓店结束日期库存
                tab.AppendLine(string.Format(@"
                --选择仓店结束日期库存
 insert into {0}
(
     clothing_id ,jrk_nums ,jfh_nums ,retail_nums ,
     ck_kc_nums ,hz_kc_nums ,retail_two_nums,jh_rk_nums,ck_ls_nums,hz_ls_nums
)   
select b.id as clothing_id,0 as jrk_nums,0 as jfh_nums ,0 as retail_nums ,
            0 as ck_kc_nums ,0 as hz_kc_nums ,0 as retail_two_nums, 0 as jh_rk_nums,
			sum(a.io_type*a.nums) as ck_ls_nums,0 as hz_ls_nums
from b_stock_records a
inner join dbo.b_clothing b (NOLOCK) on a.clothing_id=b.id
where a.sure_date between '1900-01-01 00:00:00' and @filter_enddate
and exists(select 1 from #dpt t1 where a.depot_id=t1.id) and a.byjxc=1
and exists(select 1 from #sty t2 where b.style_id=t2.id)
group by b.id
", param.Get("exec_temptable").Value));
            }
            // Step 09 is the #getdpt counterpart of step 08 and gives hz_ls_nums as end-date stock
            // without goods in transit.
            if (param.Get("exec_step").Value == "09,选择收货地结束日期库存")
            {
                //计算选择收货地结束日期库存
                tab.AppendLine(string.Format(@"
                --选择收货地结束日期库存
 insert into {0}
(
     clothing_id ,jrk_nums ,jfh_nums ,retail_nums ,
     ck_kc_nums ,hz_kc_nums ,retail_two_nums,jh_rk_nums,ck_ls_nums,hz_ls_nums
)   
select b.id as clothing_id,0 as jrk_nums,0 as jfh_nums ,0 as retail_nums ,
            0 as ck_kc_nums ,0 as hz_kc_nums ,0 as retail_two_nums, 0 as jh_rk_nums,
			0 as ck_ls_nums,sum(a.io_type*a.nums)  as hz_ls_nums
from b_stock_records a
inner join dbo.b_clothing b (NOLOCK) on a.clothing_id=b.id
where a.sure_date between '1900-01-01 00:00:00' and @filter_enddate
and exists(select 1 from #getdpt t1 where a.depot_id=t1.id) and a.byjxc=1
and exists(select 1 from #sty t2 where b.style_id=t2.id)
group by b.id
", param.Get("exec_temptable").Value));
            }


            // Step 10 sums every work-table row per style and colour, merging the one-measure rows
            // from steps 01 to 09. Updates then run in order because later ones read earlier
            // results. Retail 30 over net shipment 120 gives ljxh 0.25, and a zero divisor gives
            // 0. Days since first arrival (formtype 5, 7 or 9) feed rjxhnums: 28 two-week sales
            // over 7 days gives 4.00, and over 20 days gives 28/14 = 2.00. Then 100 receiving-site
            // stock gives zzday 25. Finally rows are numbered and ranked by sales within six style
            // attributes.
            if (param.Get("exec_step").Value == "10,汇总数据,添加字段")
            {
                //汇总数据并添加字段
                tab.AppendLine(string.Format(@"
                    --汇总数据,添加字段
IF OBJECT_ID('tempdb.dbo.#entretailsellsub') <> 0
DROP TABLE #entretailsellsub;

select b.styleid,b.colorid,b.style_id,b.color_id,AVG(c.j_cost)as j_cost,AVG(c.h_cost)as h_cost,
	   AVG(c.x_price)as x_price,
	 sum(a.jrk_nums) as jrk_nums,sum(a.jfh_nums) as jfh_nums ,sum(a.retail_nums)as retail_nums ,
     sum(a.ck_kc_nums) as ck_kc_nums ,sum(a.hz_kc_nums) as  hz_kc_nums,
     sum(a.retail_two_nums) as retail_two_nums,sum(a.jh_rk_nums) as jh_rk_nums,sum(a.ck_ls_nums)as ck_ls_nums ,	      sum(a.hz_ls_nums) as hz_ls_nums,
     CAST(CAST(null as date) AS VARCHAR(30)) as minday,						--最早到店日期
     CAST(null as int) as shdaynums,					--已经上货天数
     CAST(null as int) as paiming,						--排名
     CAST(null as numeric(18, 2)) as ljxh,				--累计消化率
     CAST(null as numeric(18, 2)) as xhlv,				--累计售罄率    
     CAST(null as numeric(18, 2)) as ljmll,				--累计毛利率
     CAST(null as numeric(18, 2)) as ljdiscount,		--累计平均折扣     
     CAST(null as int) as dxdepotnums,					--动销店铺数量
     CAST(null as int) as phdepotnums,					--铺货店数量     
     CAST(null as numeric(18, 2)) as dxlv,				--动销店比例
     CAST(null as int) as ykcnums,						--现存货店铺数     
     CAST(null as numeric(18, 2)) as rjxhnums,			--近2周日均销售 
     CAST(null as numeric(18, 2)) as j2dxlv,			--近2周消化率      
     CAST(null as varchar(100)) as shday,				--上货时间段
     CAST(null as int) as zzday,						--现总库存可周转天数
     CAST(null as int) as dmdepotnums,					--现已出现断码的店铺个数           
     CAST(null as numeric(18, 2)) as dmdepotzb,			--断码的店铺数量占总店铺比例      
     CAST(null as numeric(18, 2)) as fdnums,			--已经翻单次数
     CAST(null as numeric(18, 2)) as retailsums			--销售结算价金额                                    
into #entretailsellsub
from {0} a 
inner join dbo.b_clothing b (NOLOCK) on a.clothing_id=b.id
inner join dbo.b_style c (NOLOCK) on b.style_id=c.id
group by b.styleid,b.colorid,b.style_id,b.color_id

--更新销售结算价金额
update a
set a.retailsums=bb.retailsums
from #entretailsellsub a inner join 
(
   SELECT   b.style_id,b.color_id,SUM(a.nums*a.s_price) as retailsums
   FROM dbo.u_retailsub a (NOLOCK)
        INNER JOIN b_clothing b (NOLOCK) ON a.clothing_id = b.id
        INNER JOIN dbo.u_retail c ON a.code = c.id
   where isnull(c.sure,0)>=1
   and exists(select 1 from #sty t2 where b.style_id=t2.id)
   and exists(select 1 from #getdpt t1 where c.depot_id=t1.id)
   and sure_date between @filter_begdate and @filter_enddate
   group by b.style_id,b.color_id
) bb on a.style_id=bb.style_id and a.color_id=bb.color_id


--关联修改最早到店日期

update a
set a.minday=bb.minday
from #entretailsellsub a inner join (
--最早到店日期 
select b.style_id,b.color_id,CONVERT(varchar(100), min(sure_date), 23) as minday 
from b_stock_records a 
inner join dbo.b_clothing b (NOLOCK) on a.clothing_id=b.id
where a.byjxc=1  and a.formtype in(5,7,9)
and exists(select 1 from #sty t2 where b.style_id=t2.id)
and exists(select 1 from #getdpt t1 where a.depot_id=t1.id)
group by  b.style_id,b.color_id) bb on a.style_id=bb.style_id and a.color_id=bb.color_id

--已经上货天数(当前日期-最早到店日期)
update #entretailsellsub set shdaynums=DATEDIFF ( DAY , minday , GETDATE() )

--累计消化率（总销量/净发货数量）
update #entretailsellsub 
set ljxh=(case when jfh_nums=0 then 0 else
convert(numeric(8,2),retail_nums)/jfh_nums end)

--累计售罄率（总销量/净入库数量）
update #entretailsellsub 
set xhlv=(case when jrk_nums=0 then 0 else
convert(numeric(8,2),retail_nums)/jrk_nums end)


--累计毛利率（总结算金额-总销售计划成本）/总结算金额
update #entretailsellsub 
set ljmll=(case when retailsums=0 then 0 else
(retailsums-h_cost*retail_nums)
/retailsums end)

--累计平均折扣 总结算金额/总销售款式现价金额
update #entretailsellsub 
set ljdiscount=(case when x_price*retail_nums=0 then 0 else
   retailsums/(x_price*retail_nums)
   end)

-- dxdepotnums,--动销店铺数量
update a
set a.dxdepotnums=bb.dxdepotnums
from #entretailsellsub a inner join 
(
   SELECT b.style_id,b.color_id,COUNT(distinct c.depot_id)as dxdepotnums
   FROM dbo.u_retailsub a (NOLOCK)
        INNER JOIN b_clothing b (NOLOCK) ON a.clothing_id = b.id
        INNER JOIN dbo.u_retail c (NOLOCK) ON a.code = c.id
   where isnull(c.sure,0)>=1
   and exists(select 1 from #sty t2 where b.style_id=t2.id)
   and exists(select 1 from #getdpt t1 where c.depot_id=t1.id)
   and sure_date between @filter_begdate and @filter_enddate
   group by b.style_id,b.color_id
) bb on a.style_id=bb.style_id and a.color_id=bb.color_id

-- phdepotnums,	--铺货店数量    
update a
set a.phdepotnums=bb.phdepotnums
from #entretailsellsub a inner join 
(
   select  
        cc.style_id,cc.color_id,COUNT(distinct cc.depot_id)as phdepotnums
   from (
   SELECT b.style_id,b.color_id,c.depot_id 
   FROM dbo.u_sellsub a (NOLOCK)
        INNER JOIN b_clothing b (NOLOCK) ON a.clothing_id = b.id
        INNER JOIN dbo.u_sell c (NOLOCK) ON a.code = c.id
   where isnull(c.sure,0)>=1
   and exists(select 1 from #sty t2 where b.style_id=t2.id)
   and exists(select 1 from #getdpt t1 where c.depot_id=t1.id)
   and sure_date between @filter_begdate and @filter_enddate
   union all
   SELECT b.style_id,b.color_id,c.depot_id 
   FROM u_movesub a (NOLOCK)
        INNER JOIN b_clothing b (NOLOCK) ON a.clothing_id = b.id
        INNER JOIN dbo.u_move c (NOLOCK) ON a.code = c.id
   where isnull(c.sure,0)>=1
   and exists(select 1 from #sty t2 where b.style_id=t2.id)
   and exists(select 1 from #getdpt t1 where c.depot_id=t1.id)
   and sure_date between @filter_begdate and @filter_enddate
   )cc   
   group by cc.style_id,cc.color_id
) bb on a.style_id=bb.style_id and a.color_id=bb.color_id

--dxlv,	--动销店比例
update #entretailsellsub set dxlv=
(case when phdepotnums=0 then 0 else
   CAST(dxdepotnums as numeric(18, 2))/phdepotnums
   end
   )

-- ykcnums,	--现存货店铺数  

update a set a.ykcnums=dd.ykcnums
from #entretailsellsub a inner join (
	select  aa.style_id,aa.color_id,count( distinct aa.depot_id) ykcnums  
	from (
        select  a.depot_id,b.style_id,b.color_id,sum(a.k_num) k_num
        from dbo.b_stock a (NOLOCK)
        inner join dbo.b_clothing b (NOLOCK) on a.clothing_id=b.id
	    inner join #getdpt t1 on  a.depot_id=t1.id
	    inner join #sty t2 on  b.style_id=t2.id 
	    group by a.depot_id,b.style_id,b.color_id
    )aa
	where isnull(aa.k_num,0)>=1
	group by aa.style_id,aa.color_id
)dd on a.style_id=dd.style_id and a.color_id=dd.color_id

--rjxhnums,--近2周日均销售 
update #entretailsellsub set rjxhnums=
(
case when shdaynums<=14 and shdaynums>=1 then convert(numeric(8,2),retail_two_nums)/shdaynums
	    when shdaynums>14 then  retail_two_nums/14.00
        when shdaynums=0 then 0
        end
)


-- j2dxlv,--近2周消化率 近2周销量/（近2周销量+目前总库存数量) 
update #entretailsellsub
set j2dxlv=
(case when retail_two_nums+hz_kc_nums=0 then 0 else
   CAST(retail_two_nums as numeric(18, 2))/(retail_two_nums+hz_kc_nums)
   end
   )
-- shday,--上货时间段
update #entretailsellsub
set shday=
 (case  when shdaynums<=14 then '0-14天'
 when shdaynums>=15 and shdaynums<=30 then '15-30天'
 when shdaynums>30 then '30天以上'
 else '未上货' end)
--zzday 现总库存可周转天数

update #entretailsellsub
set zzday=
(case when rjxhnums=0 then 0 else
   hz_kc_nums/rjxhnums
   end
   )

 
-- dmdepotnums,	--现已出现断码的店铺个数           
-- dmdepotzb,	--断码的店铺数量占总店铺比例   
   
-- fdnums,--已经翻单次数
update a 
set a.fdnums=bb.fdnums
from #entretailsellsub a inner join (
select style_id ,color_id ,SUM(nums) as fdnums
from (
    select distinct c.style_id, c.color_id, b.id as planid, 1 as nums
    from u_plansub a (NOLOCK)
    inner join u_plan b (NOLOCK) on a.code = b.id
    inner join dbo.b_clothing c (NOLOCK) on a.clothing_id=c.id
    where ISNULL(b.sure, 0) >= 1
    and exists(select 1 from #dpt t1 where b.depot_id=t1.id) 
    and exists(select 1 from #sty t2 where c.style_id=t2.id)
    and sure_date between @filter_begdate and @filter_enddate
) aa
group by aa.style_id, aa.color_id)bb on a.style_id=bb.style_id and a.color_id=bb.color_id

--添加款式属性字段

IF OBJECT_ID('tempdb.dbo.#entretailsellsub_zd') <> 0
DROP TABLE #entretailsellsub_zd;

select 
b.st_year as style_st_year,b.st_month as style_st_month,
b.st_type as style_st_type,b.st_sex as style_st_sex,
b.st_pitch as style_st_pitch,b.st_xl as style_st_xl,b.st_bd as style_st_bd,b.st_xz as style_st_xz,
a.styleid+c.colorname as skc,a.styleid,a.colorid,
c.colorname as style_color_name,b.s_name as style_s_name,
a.x_price as style_x_price,a.h_cost as style_h_cost,
b.st_dl as style_st_dl,b.st_patern as style_st_patern,
supp.s_name as supname,minday,shdaynums,jrk_nums as rknums, 
jfh_nums as jhnums,retail_nums as xsnums,paiming as paiming2,
ck_kc_nums as cknums,ck_ls_nums,hz_kc_nums as cdnums,hz_ls_nums,ljxh,xhlv,ljmll,ljdiscount,
dxdepotnums,phdepotnums,dxlv,ykcnums,retail_two_nums as jsxhnums,rjxhnums,j2dxlv,
shday,zzday,dmdepotnums,dmdepotzb,fdnums,jh_rk_nums as plantork_cynums
into #entretailsellsub_zd
from #entretailsellsub a 
inner join dbo.b_style b (NOLOCK) on a.style_id=b.id
inner join dbo.b_color c (NOLOCK) on a.color_id=c.id
left join dbo.b_supplier supp (NOLOCK) on b.supplier_id=supp.id
						 
select 
ROW_NUMBER()OVER(ORDER BY style_st_year,style_st_month,style_st_type,style_st_sex, style_st_pitch,style_st_xl) xuhao,
ROW_NUMBER()OVER(PARTITION BY style_st_year,style_st_month,style_st_type,style_st_sex, style_st_pitch,style_st_xl ORDER BY xsnums desc) paiming,
ROW_NUMBER()OVER(PARTITION BY style_st_year,style_st_month,style_st_type,style_st_sex, style_st_pitch,style_st_xl ORDER BY jsxhnums desc) paimingtwo,
*
into @@temptable
from #entretailsellsub_zd
order by style_st_year,style_st_month,style_st_type,style_st_sex, style_st_pitch,style_st_xl
", param.Get("exec_temptable").Value));
            }


            // Runs the appended script once. The anonymous object's property names match the
            // @filter_begdate and @filter_enddate references in the SQL, and step 06, which uses
            // neither, still receives both.
            tab.Execute(new { filter_begdate, filter_enddate });
            // The builder's table name is returned for every step, including steps 02 to 09, whose
            // inserts target the name taken from exec_temptable.
            return tab.TableName;
        }

        /// <summary>
        /// Screens a table name before it is formatted into SQL text: only letters, digits and the
        /// characters _ # . @ $ may appear.
        /// </summary>
        private static void CheckTableName(string name)
        {
            // A null or empty name passes without error and is then formatted into the SQL as an
            // empty string.
            if (string.IsNullOrEmpty(name))
                return;
            // char.IsLetterOrDigit also accepts Unicode letters. So 'tempdb..#work_1' passes,
            // while 'a b' or 'a;b' throws ArgumentException with the message exec_temptable.
            if (!name.All(c => char.IsLetterOrDigit(c) || "_#.@$".IndexOf(c) >= 0))
                throw new System.ArgumentException("exec_temptable");
        }
    }
}
