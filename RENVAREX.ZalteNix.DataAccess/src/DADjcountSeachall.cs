/*
 * Builds a per-bill summary for one depot and date range into a table named by the builder, then
 * returns that name. Callers read the rows from that table, not from the return value.
 */
using System.Linq;

using Cloud.Public;
using Cloud.Public.Entity;


namespace RENVAREX.ZalteNix.DataAccess
{
    public class DADjcountSeachall : BaseBusiness
    {
        public string GetDepotDjcount(DbReport db, CloudParamEntity p,string depot_id)
        {
            int ov_sure = 0;
            // Only this exact label selects closed bills (ov_sure 1). Any other value, including
            // empty, keeps ov_sure 0, and isnull in the SQL makes 0 also match bills whose ov_sure
            // is null.
            if (p.Get("filter_ov_states").Value == "所有已结")
            {
                ov_sure = 1;
            }
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // sy_sums is what remains of a bill. For example, sums 500, su_sums 300 and yt_sums 50
            // give 150. A bill with no detail rows still gets one CTE row with both sums 0.
            sb.AppendLine(string.Format(@"
with sub as (
select a.id,sum(isnull(b.su_sums,0))su_sums,sum(isnull(b.yt_sums,0))yt_sums 
from u_retaildj a 
left join u_retaildjsub b on a.id=b.code
where a.depot_id=@sel_depot_id and  a.set_date between @filter_begdate and @filter_enddate
and isnull(a.ov_sure,0)={0}
group by a.id
)
select row_number()over(order by a.id)xuhao, b.depotid,b.s_name depotname,c.name,a.nums,xpsums,sums,d.su_sums,d.yt_sums,sums-d.su_sums-d.yt_sums sy_sums
,a.code,a.selltype,a.set_date,a.get_date,st_name,st_mobile,st_style,a.comment
into @@temptable from u_retaildj a
left join b_depot b on a.depot_id=b.id
left join b_employe c on a.emp_id=c.id
left join sub d on a.id=d.id
where a.depot_id=@sel_depot_id and a.set_date between @filter_begdate and @filter_enddate
and isnull(a.ov_sure,0)={0};
", ov_sure));

            sb.Execute(new
            {
                sel_depot_id = depot_id,
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
            return sb.TableName;
        }
    }
}
