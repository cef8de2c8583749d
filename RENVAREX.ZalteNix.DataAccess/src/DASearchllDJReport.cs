/*
 * Builds a per-day deposit report for a set of depots in SQL Server temp tables. GetPayWay lists
 * the payment methods used in the date range, and getDepotDJReport turns each of those rows into
 * its own summed column, so the caller passes GetPayWay's result in as payway. Both methods first
 * fill #dpt with the depots to report on and join every query to it. The report rows land in a
 * table whose name is returned instead of a result set.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System;
using System.Linq;
using System.Text;

namespace RENVAREX.ZalteNix.DataAccess
{
    [ApiAttr("自定义报表-查询店铺订金报表")]
    public class DASearchllDJReport
    {
        public string getDepotDJReport(DbReport db, CloudParamEntity p, DbArray payway)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // Users other than 具体用户 get their depot set from AddPowerDepot. A 具体用户 gets only their
            // own Depot_Id, which Execute binds as @depot_id.
            if (p.UserType != EnumUserType.具体用户)
            {
                builder.AddPowerDepot(p);
            }
            else
            {
                builder.AppendLine("select @depot_id as id into #dpt;");
            }
            // Four aggregates, each keyed by day and depot, are stacked in #count with the columns
            // the others lack set to null. They are deposits by payment method (set_date), use by
            // d_type (bill_date), repair charges by selltype for confirmed repairs, and refunds by
            // cr_date, skipping zero refund totals.
            builder.AppendLine(@"
if OBJECT_ID('tempdb..#depotsum')<>0 drop table #depotsum;
select 
CAST(set_date as date)bill_date,SUM(sums)sums,skfs_id,depot_id
into #depotsum from u_retaildj a inner join #dpt b on a.depot_id=b.id
where CAST(set_date as date) between @filter_begdate and @filter_enddate
group by CAST(set_date as date),depot_id,skfs_id

if OBJECT_ID('tempdb..#depotuse')<>0 drop table #depotuse;
select 
CAST(bill_date as date)bill_date,SUM(b.su_sums)su_sums,depot_id,b.d_type
into #depotuse
from u_retaildj a 
inner join u_retaildjsub b on a.id=b.code
inner join #dpt dt on a.depot_id=dt.id
where CAST(bill_date as date) between @filter_begdate and @filter_enddate
group by CAST(bill_date as date),depot_id,b.d_type


if OBJECT_ID('tempdb..#depotrefund')<>0 drop table #depotrefund;
select 
CAST(b.cr_date as date)bill_date,SUM(b.yt_sums)yt_sums,depot_id
into #depotrefund
from u_retaildj a 
inner join u_retaildjsub b on a.id=b.code
inner join #dpt dt on a.depot_id=dt.id
where CAST(b.cr_date as date) between  @filter_begdate and @filter_enddate
group by CAST(b.cr_date as date),depot_id


if OBJECT_ID('tempdb..#repair')<>0 drop table #repair;
select 
CAST(accept_date as date)bill_date,SUM(chargesums)chargesums,depot_id,selltype
into #repair
from c_productmaintain a 
inner join #dpt dt on a.depot_id=dt.id
where CAST(accept_date as date) between @filter_begdate and @filter_enddate
and isnull(a.sure,0)>0 
group by CAST(accept_date as date),depot_id,selltype

if OBJECT_ID('tempdb..#count')<>0 drop table #count;
select * into  #count from (
select bill_date,sums,null as su_sums,depot_id,skfs_id,null as chargesums,null as yt_sums,null as d_type,null as selltype from #depotsum
union all
select bill_date,null as sums,su_sums,depot_id,null as skfs_id,null as chargesums,null as yt_sums,d_type,null as selltype from #depotuse
union all
select bill_date ,null,null,depot_id,null,chargesums,null as yt_sums,null as d_type,selltype from #repair
union all
select bill_date ,null,null,depot_id,null,null,yt_sums,null as d_type,null as selltype from #depotrefund where isnull(yt_sums,0)<>0
)a where isnull(bill_date,'')<>''

");
            builder.AppendLine("select row_number()over(order by bill_date)xuhao,max(bill_date)bill_date,max(depotid)depotid,MAX(s_name)depot_name,");

            foreach (var item in payway)
            {
                // Adds one column per payment method, so a payway row with skfs_id 5 and name Cash
                // adds SUM(case when skfs_id='5' then sums end) AS [xCash]. Quotes in the id and ]
                // in the name are doubled so each stays inside its literal or bracket. An empty
                // payway adds no columns.
                builder.AppendLine("SUM(case when skfs_id='" + (item.GetString("skfs_id") ?? "").Replace("'", "''") + "' then sums end) AS [x" + (item.GetString("name") ?? "").Replace("]", "]]") + "],");
            }
            // Grouping by day, depot and selltype folds the stacked rows for one day and depot
            // into a single row. Repair rows carry a selltype and the other sources carry null, so
            // repairs form rows of their own.
            builder.AppendLine(@"max(su_sums)su_sums,max(chargesums)chargesums,max(yt_sums)yt_sums,
max(look.name)d_type_name,selltype into @@temptable 
from #count a  
left join b_depot b on a.depot_id=b.id 
left join b_looksub look on code='3014' and look.lookid=a.d_type
group by bill_date,depot_id,selltype");

            builder.Execute(new { depot_id = p.Depot_Id, filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });
            // Returns the builder's TableName rather than rows, because the final select writes
            // into @@temptable.
            return (builder.TableName);
        }
        public DbArray GetPayWay(DbReport db, CloudParamEntity p)
        {

            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            if (p.UserType != EnumUserType.具体用户)
            {
                builder.AddPowerDepot(p);
            }
            else
            {
                builder.AppendLine("select @depot_id as id into #dpt;");
            }
            // c.showorder is in GROUP BY so the distinct methods can be sorted by it. This order
            // becomes the left-to-right order of the report's payment columns.
            builder.Append(@"
DECLARE @begdate DATETIME = @begdater,@enddate DATETIME = @enddater;
SELECT a.skfs_id,c.name
FROM u_retaildj AS a
INNER JOIN b_looksub c ON c.id = a.skfs_id
INNER JOIN #dpt dpt ON dpt.id = a.depot_id
WHERE CAST(a.set_date as date) BETWEEN CAST(@begdate as date) AND CAST(@enddate as date) 
GROUP BY a.skfs_id,c.name,c.showorder
ORDER BY c.showorder;");

            // The columns built in getDepotDJReport come from these rows, so both calls need the
            // same dates and depot. Here set_date is compared cast to a date, as the report
            // compares it.
            return builder.Query(new { begdater = p.Get("filter_begdate").Value, enddater = p.Get("filter_enddate").Value, depot_id = p.Depot_Id });
        }
    }
}
