/*
 * For each store in #dpt, totals stock quantity and its value at b_style x_price separately for
 * styles with st_wl 1 and st_wl 0, skipping styles with states -1. It sets these beside the
 * store's limits from b_depot_params and writes them into a table whose name is returned.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
    /// <summary>
    /// 存储过程名:StockWhidUp
	/// 备注:库存销售分析-库存店铺统计表
    /// </summary>
    public class DAStockWhidUp : BaseBusiness
    {
        #region 库存销售分析-库存店铺统计表
        public string GetStockparms(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            builder.AddPowerDepot(p);
            // Each insert fills one pair of columns and writes 0 in the other, so #count sums both
            // passes into one row per store and drops stores whose four values are all zero.
            // sysums and synums are the limit minus the st_wl 0 figures, with a missing limit
            // counted as 0: a limit of 10000 with fwlsums 7500 leaves 2500.
            builder.AppendLine(@"

if object_id('tempdb..#sumcount')<>0 drop table #sumcount
create table #sumcount
(
id bigint,
fwlsums decimal(18,2),
fwlknum decimal(18,2),
wlsums decimal(18,2),
wlk_num decimal(18,2),
)

insert into #sumcount (id,wlk_num,wlsums,fwlsums,fwlknum)
select c.id, isnull(sum(a.k_num),0),sum(k_num*isnull(sty.x_price,0)),0,0
from b_stock a 
left join b_depot c on c.id=a.depot_id 
left join b_clothing clo on a.clothing_id=clo.id
left join b_style sty on clo.style_id=sty.id  
inner join #dpt d on c.id=d.id	
where sty.states<>-1 and   isnull(sty.st_wl,0)=1
group by c.id

insert into #sumcount (id,fwlknum,fwlsums,wlk_num,wlsums)
select c.id, isnull(sum(a.k_num),0)fwlknum,sum(k_num*isnull(sty.x_price,0)) fwlsums,0,0
from b_stock a 
left join b_depot c on c.id=a.depot_id 
left join b_clothing clo on a.clothing_id=clo.id
left join b_style sty on clo.style_id=sty.id  
inner join #dpt d on c.id=d.id	
where sty.states<>-1 and   isnull(sty.st_wl,0)=0 
group by c.id


if object_id('tempdb..#count')<>0 drop table #count
select id,sum(wlk_num)wlk_num,sum(wlsums)wlsums,SUM(fwlknum)fwlknum,sum(fwlsums)fwlsums into #count from #sumcount 
where (wlk_num<>0 or wlsums<>0 or fwlknum<>0 or fwlsums<>0)
group by id


select  row_number()over(order by a.id)xuhao,a.id,depotid,c.s_name,
case when isnull(b.p_max_kc_num,0)=0 then null else b.p_max_kc_num end p_max_kc_num,
case when isnull(b.p_max_kc_sum,0)=0 then null else b.p_max_kc_sum end p_max_kc_sum,
case when isnull(a.wlk_num,0)=0 then null else wlk_num end wlk_num,
case when isnull(a.wlsums,0)=0 then null else wlsums end wlsums,
case when isnull(a.fwlknum,0)=0 then null else fwlknum end fwlknum,
case when isnull(a.fwlsums,0)=0 then null else fwlsums end fwlsums,
isnull(b.p_max_kc_sum,0)-fwlsums sysums,
 isnull(b.p_max_kc_num,0)-fwlknum synums
  into @@temptable  from #count a
left join b_depot c on a.id=c.id
LEFT JOIN dbo.b_depot_params b ON a.id=b.depot_id
inner join #dpt e on a.id=e.id	


");
            // No parameters are bound; the stores are limited only by the #dpt joins.
            builder.Execute(new
            {
            });
            return builder.TableName;
        }
        #endregion
    }
}
