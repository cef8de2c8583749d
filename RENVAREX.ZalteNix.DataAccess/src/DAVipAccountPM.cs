/*
 * Ranks members by how many sale rows they have in a date range, and returns the name of the table
 * the ranking is written to. Member details and account figures go into #Vip. Per member and sale
 * depot, totals, quantities, bill counts, last sale date and negated vip_jfchangesub centum go
 * into #RetailTail. The two are joined, and the top N by b_nums are numbered into xuhao. The SQL
 * is appended in three pieces because parameters choose a quantity filter and the grouping mode
 * between them.
 */
using System;
using System.Data.SqlClient;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
    public class DAVipAccountPM : BaseBusiness
    {
        public string GetVipmessage(Cloud.Public.DbReport db, Cloud.Public.CloudParamEntity p)
        {
            Cloud.Public.Entity.SqlBuilderEntity sbe = new SqlBuilderEntity(db);
            // Comes before any SQL is appended. The retail queries join #dpt, which this method
            // never creates, so only depots found there count.
            sbe.AddPowerDepot(p);
            // Each temp table is dropped first so the batch can run again on the same connection.
            sbe.AppendLine(@"
if object_id('tempdb..#Vip')<>0 drop table #Vip
select  ty.code+' '+ty.name AS viptype_name,vip.name vip_name,vip.id,
vip.vipcode,convert(varchar(11),vip.cr_date,120)cr_date,fk.depotid fkdepot_id,fk.s_name fkdepot_name,
ac.centum account_centum,ac.balance account_amount,vip.st_sex,vip.st_birthday,mobtel,st_address,st_tzname
into #Vip from vip_user vip
inner join vip_type ty on vip.viptype_id=ty.id
left join vip_account ac on vip.id=ac.vipuser_id
left join b_depot fk on vip.depot_id=fk.id
left join b_merchant c on fk.merchant_id=c.id

if object_id('tempdb..#RetailTail')<>0 drop table #RetailTail
select c.id vipuser_id,dd.depotid,max(dd.s_name) depot_name, SUM(b.s_price*b.nums) spsums, SUM(b.fcalcprice*b.nums) fclsums,max(n.d_nums) d_nums,MAX(d.acccount) b_nums,MAX(ljxfcentum)ljxfcentum,max(m.maxdate)maxdate
into #RetailTail from u_retail a
left join u_retailsub b on a.id=b.code
inner join vip_user c on a.vipuser_id=c.id 
inner join #dpt dpt on a.depot_id=dpt.id
left join b_depot dd on a.depot_id=dd.id
left join 
(  --判断有木 包含赠送 
select SUM(b.nums)d_nums,a.vipuser_id,a.depot_id from u_retail a 
left join u_retailsub b on a.id=b.code  
inner join #dpt dpt on a.depot_id=dpt.id
where 1=1
");

            // Convert.ToBoolean accepts only true or false text, treats null as false and throws
            // on any other text. When false, detail lines with states -1 are left out of d_nums
            // only; the bill count drops them either way.
            if (!Convert.ToBoolean(p.Get("filter_present").Value))
            {
                sbe.AppendLine(" and isnull(b.states,0)<>-1 ");
            }

            // Closes the n subquery, so it must follow the optional filter. acccount is
            // COUNT(a.id) over bills joined to detail lines: a bill with three lines counts 3, and
            // one with none counts 1. maxdate ignores the date range. ljxfcentum joins on the
            // member's home depot, so it shows only on that depot's row.
            sbe.AppendLine(@" 
and sure_date between @filter_begdate and @filter_enddate
group by a.vipuser_id,a.depot_id
) n on  a.vipuser_id=n.vipuser_id and a.depot_id=n.depot_id
left join
(select COUNT(a.id)acccount ,vipuser_id,depot_id from u_retail a
left join u_retailsub sub on a.id=sub.code
inner join #dpt dpt on a.depot_id=dpt.id
where sure_date between @filter_begdate and @filter_enddate
and isnull(sub.states,0)<>-1
group by vipuser_id,depot_id) d on a.vipuser_id=d.vipuser_id and d.depot_id=a.depot_id
left join 
(
select max(convert(varchar(11),a.cr_date,120))maxdate,a.vipuser_id,depot_id from u_retail a 
inner join #dpt dpt on a.depot_id=dpt.id
group by a.vipuser_id,a.depot_id
)m on a.vipuser_id=m.vipuser_id and a.depot_id=m.depot_id
left join 
( 
select SUM(c.centum *-1)ljxfcentum,a.id vipuser_id,depot_id  from  vip_user a 
left join vip_jfchangesub c on a.id=c.vipuser_id
inner join #dpt dpt on a.depot_id=dpt.id
where c.cr_date between @filter_begdate and @filter_enddate
group by a.id,depot_id                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                  
) f on f.vipuser_id=a.vipuser_id  and f.depot_id=a.depot_id
where sure_date between @filter_begdate and @filter_enddate
group by c.id ,dd.depotid
");
            int salepm;
            // A missing or non-numeric value leaves salepm at 0, and TOP 0 gives no rows. The
            // number is formatted into the SQL text, not bound.
            int.TryParse(p.Get("filter_salepm").Value, out salepm);
            // Either way, TOP caps the whole result ordered by b_nums. Grouping only restarts
            // xuhao per depotid, so with TOP 10 a depot may get fewer than ten rows or none.
            if (!Convert.ToBoolean(p.Get("filter_group").Value))
            {
                sbe.AppendLine(string.Format(@"
select top {0} ROW_NUMBER()over(order by b_nums desc)xuhao, *  INTO @@temptable from  #RetailTail a left join #Vip b on a.vipuser_id=b.id
order by b_nums desc
", salepm));
            }
            else
            {
                sbe.AppendLine(string.Format(@"
 select top {0} ROW_NUMBER()over(partition by depotid order by b_nums desc)xuhao,*  INTO @@temptable from #RetailTail a left join #Vip b on a.vipuser_id=b.id 
order by b_nums desc
", salepm));
            }
            sbe.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
            return sbe.TableName;
        }
    }
}
