/*
 * Builds a per-style sales-to-stock report for the chosen date range and returns the name of the
 * table holding the result. One SQL script first fills #temp1 with one kind of quantity per
 * insert: plan, actual cut, receipt, franchise shipment, direct-store shipment, direct-store
 * sales, store stock and central-warehouse stock. Each insert sets only its own column and leaves
 * the others NULL. A second script, chosen by filter_summary, sums those rows by style, by style
 * and colour, or by style, colour and size. It then writes the numbered report rows INTO
 * @@temptable. Both date filters are bound only when the whole script runs in Execute.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System.Linq;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// 同期零售库销比
    /// </summary>
    public class DASeasonRetailStocRatioReport
    {
        /// <summary>
        /// Gets its result only from SQL run on the database; db and p are used just to build that
        /// SQL and bind filter_begdate, filter_enddate and filter_summary.
        /// </summary>
        public string GetDepotRetail(DbReport db, CloudParamEntity p)
        {
            // Every AppendLine below adds to this one builder, so the base script and the summary
            // script run together as one batch in Execute.
            SqlBuilderEntity bd = new SqlBuilderEntity(db);

            #region 条件
            // The SQL below filters by joining #dpt and #sty; these two permission calls are added
            // to the same builder before that SQL.
            bd.AddPowerDepot(p);
            bd.AddPowerStyle(p);
            #endregion

            #region 取每个款的计划、收货、出货数量和零售数量，直营、加盟、分类
            // Rows are keyed by clothing_id with its style, colour and size. A clothing item can
            // get one row per source, e.g. a jh_nums row of 100 and a rk_nums row of 80. The NULLs
            // in the other columns turn into 0 only in the later sum(isnull(...)). Store stock
            // (d_type 2 to 11) and central stock (d_type below 2) include goods in transit: sent
            // by filter_enddate and not yet received by then. Store and central stock are not
            // limited by the start date. Franchise shipments are depots with d_type above 11 and
            // selltype 订货 or 补货.
            bd.AppendLine(@"IF OBJECT_ID('tempdb..#temp1') <> 0 DROP TABLE #temp1;
CREATE TABLE #temp1
(
    clothing_id VARCHAR(50) NULL ,
	style_id VARCHAR(50) NULL ,
	color_id VARCHAR(50) NULL ,
	size_id VARCHAR(50) NULL ,
	jh_nums INT NULL , --计划
	sc_nums INT NULL ,  --实裁
	rk_nums INT NULL , --入库
	jmch_nums INT NULL , --加盟总出货
	zych_nums INT NULL ,  --直营出货
	zyxs_nums INT NULL ,  --直营销售
	k_nums INT NULL ,  --目前库存
	zc_nums INT NULL  --总仓库存
);  

--生产计划
insert into #temp1 (clothing_id,style_id,color_id,size_id,jh_nums)  
select b.clothing_id,c.style_id,c.color_id,c.size_id,sum(b.nums) as jhs
from u_plan a
inner join u_plansub b on a.id=b.code
inner join b_clothing c on c.id=b.clothing_id
inner join #sty t1 on t1.id=c.style_id
where a.sure>0 
      and sure_date between @filter_begdate and @filter_enddate
group by b.clothing_id,c.style_id,color_id,size_id

--生产实裁 （参照生产制造单的实裁单）
insert into #temp1 (clothing_id,style_id,color_id,size_id,sc_nums)  
select b.clothing_id,c.style_id,color_id,size_id,sum(b.nums) as jhs
from u_plansked a
inner join u_planskedsub b on a.id=b.code
inner join b_clothing c on c.id=b.clothing_id
inner join #sty t1 on t1.id=c.style_id
where a.sure>0  
	  AND sure_date between @filter_begdate and @filter_enddate
      AND EXISTS (select top 1 1 from u_plan k1 inner join u_make k2 on k1.id=k2.cz_id 	where k2.id=a.cz_id)
group by b.clothing_id,c.style_id,color_id,size_id

--生产入库
insert into #temp1 (clothing_id,style_id,color_id,size_id,rk_nums)
select b.clothing_id,c.style_id,color_id,size_id,sum(b.nums) as rk_nums  
from u_indepot a
inner join u_indepotsub b on a.id=b.code
inner join b_clothing c on c.id=b.clothing_id
inner join #sty t1 on t1.id=c.style_id
where a.sure>0  
      and sure_date between @filter_begdate and @filter_enddate
group by b.clothing_id,c.style_id,color_id,size_id

--加盟总出货（发货）
insert into #temp1 (clothing_id,style_id,color_id,size_id,jmch_nums)  
select b.clothing_id,c.style_id,color_id,size_id,sum(b.nums) as jmch_nums  
from u_sell a
inner join u_sellsub b on a.id = b.code
inner join b_clothing c on c.id = b.clothing_id
inner join b_depot d on d.id = a.depot_id
inner join #sty t1 on t1.id = c.style_id
where a.sure > 0  
	  and a.sure_date between @filter_begdate and @filter_enddate
	  and d.d_type > 11 
	  and (a.selltype='订货' or a.selltype='补货')   
	  and exists (
			select top 1 1 from u_indent k1
			inner join u_quota k2 on k1.id=k2.cz_id
			where k2.id=a.cz_id and k1.d_type<1
	  ) 
group by b.clothing_id,c.style_id,color_id,size_id

--加盟总出货（跨区调拨）
insert into #temp1 (clothing_id,style_id,color_id,size_id,jmch_nums)   
select b.clothing_id,c.style_id,c.color_id,c.size_id,sum(b.nums) as jmch_nums  
from u_msell a
inner join u_msellsub b on a.id=b.code
inner join b_clothing c on c.id=b.clothing_id
inner join b_depot d on d.id = a.depot_id
inner join #sty t1 on t1.id=c.style_id
where a.sure>0
 and a.sure_date between @filter_begdate and @filter_enddate
 and d.d_type>11  
 and (a.selltype='订货' or a.selltype='补货')  
group by b.clothing_id,c.style_id,color_id,size_id

--自营出货
insert into #temp1 (clothing_id,style_id,color_id,size_id,zych_nums)  
select b.clothing_id,c.style_id,color_id,size_id,sum(b.nums) as zych  
from u_sell a
inner join u_sellsub b on a.id=b.code
inner join b_clothing c on c.id=b.clothing_id
inner join b_depot d on d.id=a.depot_id
inner join #sty t1 on t1.id=c.style_id
inner join #dpt t2 on t2.id=a.depot_id
where a.sure>0 
	  and a.sure_date between @filter_begdate and @filter_enddate
	  and d.d_type > 1 and d.d_type < 12
group by b.clothing_id,c.style_id,color_id,size_id

insert into #temp1 (clothing_id,style_id,color_id,size_id,zyxs_nums) 
select b.clothing_id,c.style_id,color_id,size_id,sum(b.nums) as zyxs  
from u_retail a (NOLOCK)
inner join u_retailsub b (NOLOCK) on a.id=b.code
inner join b_clothing c on c.id=b.clothing_id
inner join b_depot d on d.id=a.depot_id
inner join #sty t1 on t1.id=c.style_id
inner join #dpt t2 on t2.id=a.depot_id
where a.sure>0 
	  and a.sure_date between @filter_begdate and @filter_enddate
	  and d.d_type>1 and d.d_type<12 
group by b.clothing_id,c.style_id,color_id,size_id

--（仓库）库存
insert into #temp1 (clothing_id,style_id,color_id,size_id,k_nums)  
select a.clothing_id,b.style_id,b.color_id,b.size_id,sum(a.k_num) as kc  
from b_stock a(nolock)
inner join b_clothing b on b.id = a.clothing_id
inner join b_depot c on c.id = a.depot_id
inner join #sty t1 on t1.id = b.style_id
inner join #dpt t2 on t2.id = a.depot_id
where c.d_type > 1 and c.d_type < 12 and isnull(a.k_num,0)<>0  
group by a.clothing_id,b.style_id,b.color_id,b.size_id

--（仓库）在途库存
insert into #temp1 (clothing_id,style_id,color_id,size_id,k_nums)  
select a.clothing_id,b.style_id,b.color_id,b.size_id,sum(a.nums) as zt_nums
from dbo.view_stock_transport a,dbo.b_clothing b (nolock)
where a.clothing_id= b.id 
	and exists(select 1 from #dpt t1 where a.depot_id=t1.id)
	and exists(select 1 from b_depot c where a.depot_id=c.id and c.d_type > 1)
	and exists(select 1 from #sty t2 where b.style_id=t2.id)
	and a.sure_date <=@filter_enddate
	and (a.get_sure=0 or a.getsure_date > @filter_enddate)
group by a.clothing_id,b.style_id,b.color_id,b.size_id

-- （总仓）库存
insert into #temp1 (clothing_id,style_id,color_id,size_id,zc_nums)  
select a.clothing_id,b.style_id,b.color_id,b.size_id,sum(a.k_num) as zkc  
from b_stock a(nolock)
inner join b_clothing b on b.id = a.clothing_id 
inner join b_depot c on c.id = a.depot_id
inner join #sty t1 on t1.id=b.style_id  
where c.d_type<2  and isnull(a.k_num,0)<>0 
group by a.clothing_id,b.style_id,b.color_id,b.size_id

--（总仓）在途库存
insert into #temp1 (clothing_id,style_id,color_id,size_id,zc_nums) 
select a.clothing_id,b.style_id,b.color_id,b.size_id,sum(a.nums) as zt_nums
from dbo.view_stock_transport a
inner join view_b_clothing b on b.id=a.clothing_id
inner join b_depot c on c.id=a.depot_id
inner join #dpt t1 on t1.id=a.depot_id
inner join #sty t2 on t2.id=b.style_id
where c.d_type<2 and a.sure_date <= @filter_enddate
	and (a.get_sure=0 or a.getsure_date > @filter_enddate)
group by a.clothing_id,b.style_id,b.color_id,b.size_id");
            #endregion

            // The three ifs test the same value, so at most one summary script is appended. A
            // filter_summary matching none of them adds no statement that writes @@temptable.
            if (p.Get("filter_summary").Value == "按款式汇总")
            {
                #region 按款式汇总
                // xc_rate is sales over stock as a percent string. For example, zyxs_nums 37 and
                // k_nums 120 give 37*1.0/120 = 0.308333, which rounds to 0.3083 and shows as
                // '30.83%'. A stock of 0 yields '0', with no percent sign, instead of dividing by
                // zero. yxdwrk is plan minus receipt, e.g. 100 - 80 = 20, and rkcy_nums is cut
                // minus receipt.
                bd.AppendLine(@"
IF OBJECT_ID('tempdb..#temp2') <> 0 DROP TABLE #temp2;
select style_id,sum(isnull(jh_nums,0)) as jh_nums,sum(isnull(sc_nums,0)) as sc_nums,sum(isnull(rk_nums,0)) as rk_nums,sum(isnull(jmch_nums,0)) as jmch_nums,sum(isnull(zych_nums,0)) as zych_nums,sum(isnull(zyxs_nums,0)) as zyxs_nums,sum(isnull(k_nums,0)) as k_nums,  sum(isnull(zc_nums,0)) as zc_nums
into #temp2
from #temp1 
group by style_id

IF OBJECT_ID('tempdb..#temp3') <> 0 DROP TABLE #temp3;
select ROW_NUMBER() OVER(ORDER BY styleid) AS xuhao,styleid,b.s_name as style_name,jh_nums,rk_nums,
sc_nums, --目前实裁是空值
sc_nums-rk_nums as rkcy_nums, --目前实裁是空值，入库差异
jmch_nums,zych_nums,zyxs_nums,k_nums,zc_nums,
case when k_nums=0 then '0' else cast(cast(round(zyxs_nums*1.0/k_nums,4)*100 as numeric(12,2)) as varchar)+'%' end as xc_rate,jh_nums-rk_nums as yxdwrk  
INTO @@temptable
from #temp2 a
inner join b_style b on a.style_id=b.id
order by styleid");
                #endregion
            }
            // Same sums and ratio as the style branch, but grouped by style_id and color_id. The
            // inner join to b_color drops any group whose colour has no b_color row.
            if (p.Get("filter_summary").Value == "按款色汇总")
            {
                #region 按款色汇总
                bd.AppendLine(@"
IF OBJECT_ID('tempdb..#temp2') <> 0 DROP TABLE #temp2;
select style_id,color_id,sum(isnull(jh_nums,0)) as jh_nums,sum(isnull(sc_nums,0)) as sc_nums,sum(isnull(rk_nums,0)) as rk_nums,sum(isnull(jmch_nums,0)) as jmch_nums,sum(isnull(zych_nums,0)) as zych_nums,sum(isnull(zyxs_nums,0)) as zyxs_nums,sum(isnull(k_nums,0)) as k_nums,  sum(isnull(zc_nums,0)) as zc_nums
into #temp2
from #temp1 
group by style_id,color_id

IF OBJECT_ID('tempdb..#temp3') <> 0 DROP TABLE #temp3;
select ROW_NUMBER() OVER(ORDER BY styleid,colorid) AS xuhao,styleid,b.s_name as style_name,colorid,colorname as color_name,jh_nums,rk_nums,
sc_nums,sc_nums-rk_nums as rkcy_nums,
jmch_nums,zych_nums,zyxs_nums,k_nums,zc_nums,
case when k_nums=0 then '0' else cast(cast(round(zyxs_nums*1.0/k_nums,4)*100 as numeric(12,2)) as varchar)+'%' end as xc_rate,jh_nums-rk_nums as yxdwrk  
INTO @@temptable
from #temp2 a
inner join b_style b on a.style_id=b.id
inner join b_color c on a.color_id=c.id
order by styleid,colorid");
                #endregion
            }
            // Grouped down to size. The sequence number orders sizes by b_size.showorder, while
            // the final ORDER BY uses sizeid, so xuhao and row order can differ within one colour.
            if (p.Get("filter_summary").Value == "按款号汇总")
            {
                #region 按款号汇总
                bd.AppendLine(@"
IF OBJECT_ID('tempdb..#temp2') <> 0 DROP TABLE #temp2;
select style_id,color_id,size_id,sum(isnull(jh_nums,0)) as jh_nums,sum(isnull(sc_nums,0)) as sc_nums,sum(isnull(rk_nums,0)) as rk_nums,sum(isnull(jmch_nums,0)) as jmch_nums,sum(isnull(zych_nums,0)) as zych_nums,sum(isnull(zyxs_nums,0)) as zyxs_nums,sum(isnull(k_nums,0)) as k_nums,  sum(isnull(zc_nums,0)) as zc_nums
into #temp2
from #temp1 
group by style_id,color_id,size_id

select ROW_NUMBER() OVER(ORDER BY styleid,colorid,d.showorder,sizeid) AS xuhao,styleid,b.s_name as style_name,colorid,colorname as color_name,sizeid,jh_nums,rk_nums,
sc_nums, --目前实裁是空值
sc_nums-rk_nums as rkcy_nums, --目前实裁是空值，入库差异
jmch_nums,zych_nums,zyxs_nums,k_nums,zc_nums,
case when k_nums=0 then '0' else cast(cast(round(zyxs_nums*1.0/k_nums,4)*100 as numeric(12,2)) as varchar)+'%' end as xc_rate,jh_nums-rk_nums as yxdwrk  
INTO @@temptable
from #temp2 a
inner join b_style b on a.style_id=b.id
inner join b_color c on a.color_id=c.id
inner join b_size d on a.size_id=d.id
order by styleid,colorid,sizeid");
                #endregion
            }
            // Only the two dates are bound here. The summary choice is applied in C# above and
            // never reaches the SQL as a parameter.
            bd.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
            // Callers read the report rows through this name, not through a SELECT built here.
            return bd.TableName;
        }
    }
}
