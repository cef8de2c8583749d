/*
 * Builds the store KPI report for the filter date range into a result table and returns that
 * table's name. Each measure is inserted into #main as its own rows per depot, with the other
 * columns null. #count then collapses them with MAX into one row per depot, turns zeros into null
 * and recomputes the net totals. For brand users the depot set #dpt holds only p.Depot_Id; for
 * other users AddPowerDepot is called instead.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
    /// <summary>
    /// 店铺KPI报表
    /// </summary>
    public class DADepotkpiReport : BaseBusiness
    {
        #region kpi
        /// <summary>
        /// 店铺KPI
        /// </summary>
        public string GetDepotKpi(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            if (p.UserType != EnumUserType.BrandUser)
            {
                sql.AddPowerDepot(p);
            }
            else
            {
                sql.AppendLine(@"
if object_id('tempdb.dbo.#dpt')<>0 drop table #dpt;
select id into #dpt from b_depot where id=@depot_id");
            }
            // Quantity, amount and staff sales use sure_date, while deposits and deposit spending
            // use set_date. Spending is limited to one fixed payment code, and its refunds (d_type
            // 7) are negated. falcsums is reduced by both spending figures, and spsums is then
            // replaced by that result plus deposits received and refunded, dropping the
            // u_retailsub sum. For example, 1000 - 200 - 50 = 750, and with zdj 300 and no tdj
            // spsums becomes 1050, so the two updates must stay in this order.
            sql.AppendLine(@"
if OBJECT_ID('tempdb..#main')<>0 drop table #main;
create table #main
(
 depot_id bigint,
 znums int,
 spsums decimal(18,2),
 falcsums decimal(18,2),
 zdj decimal(18,2),
 tdj decimal(18,2),
 djxf decimal(18,2),
 tdjxf decimal(18,2)
)

insert into #main(depot_id,znums) 
select a.depot_id,SUM(isnull(b.nums,0))
from u_retail a 
left join u_retailsub b on a.id=b.code
where exists(select top 1 1 from #dpt where a.depot_id=#dpt.id)
and ISNULL(a.sure, 0) > 0
and a.sure_date between @begdate and @enddate
group by a.depot_id

insert into #main(depot_id,spsums) 
select a.depot_id,SUM(isnull(b.nums,0)*b.fcalcprice)
from u_retail a 
left join u_retailsub b on a.id=b.code
where exists(select top 1 1 from #dpt where a.depot_id=#dpt.id)
and ISNULL(a.sure, 0) > 0
and a.sure_date between @begdate and @enddate
group by a.depot_id

insert into #main(depot_id,falcsums)
select a.depot_id,sum(isnull(b.sums,0))
from u_retail a 
left join u_retailemp b on a.id=b.code
where exists(select top 1 1 from #dpt where a.depot_id=#dpt.id)
and ISNULL(a.sure, 0) > 0
and a.sure_date between @begdate and @enddate
group by a.depot_id

insert into #main(depot_id,zdj)
select  depot_id,sum(isnull(sums,0)) 
from u_retaildj a
where exists(select top 1 1 from #dpt where a.depot_id=#dpt.id)
and a.set_date between @begdate and @enddate
group by depot_id

insert into #main(depot_id,tdj)
select  depot_id,sum(b.yt_sums) 
from u_retaildj a 
left join u_retaildjsub b on a.id=b.code
where exists(select top 1 1 from #dpt where a.depot_id=#dpt.id)
and a.set_date between @begdate and @enddate
group by depot_id

insert into #main(depot_id,djxf)
select  depot_id,sum(isnull(b.sums,0))
from u_retail a 
left join u_retailskfs b on a.id=b.code
where exists(select top 1 1 from #dpt where a.depot_id=#dpt.id)
and ISNULL(a.sure, 0) > 0
and b.skfs_id='2009' and a.d_type=0 and a.set_date between @begdate and @enddate
group by depot_id

insert into #main(depot_id,tdjxf)
select  depot_id,sum(isnull(b.sums,0)*-1)
from u_retail a 
left join u_retailskfs b on a.id=b.code
where exists(select top 1 1 from #dpt where a.depot_id=#dpt.id)
and ISNULL(a.sure, 0) > 0
and b.skfs_id='2009' and a.d_type=7 and a.set_date between @begdate and @enddate
group by depot_id


if OBJECT_ID('tempdb..#count')<>0 drop table #count;
select ROW_NUMBER()over(order by depot_id)xuhao,
MAX(case when spsums=0 then null else spsums end) spsums,
MAX(case when znums=0 then null else znums end) znums,
MAX(case when falcsums=0 then null else falcsums end) falcsums,
MAX(case when zdj=0 then null else zdj end) zdj,
MAX(case when tdj=0 then null else tdj end) tdj,
MAX(case when djxf=0 then null else djxf end )djxf,
MAX(case when tdjxf=0 then null else tdjxf end) tdjxf,
max(b.depotid)depotid,max(b.s_name) depotname
into #count from #main a 
left join b_depot b on a.depot_id=b.id
group by a.depot_id


--实销金额-订金消费-退订金消费
update #count set falcsums=isnull(falcsums,0)-isnull(djxf,0)-isnull(tdjxf,0);
--店铺销售业绩=实销金额-订金消费-退订金消费+收订金+退订金
update #count set spsums=isnull(falcsums,0)+isnull(zdj,0)+isnull(tdj,0) 

select *,case when falcsums=0 then null else falcsums end falcsumss


into @@temptable from #count

");
            sql.Execute(new
            {
                begdate = p.Get("filter_begdate").Value,
                enddate = p.Get("filter_enddate").Value,
                depot_id = p.Depot_Id
            });
            // No rows are returned; the final select writes into @@temptable, and the caller gets
            // sql.TableName.
            return sql.TableName;
        }
        #endregion
    }
}
