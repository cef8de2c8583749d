/*
 * Builds a deposit ledger for permitted stores within a set-date range. It has one recharge row
 * per deposit bill and one row per use, refund or return, each showing the balance left after it.
 * Rows are staged in #Retail_Dj, combined with recharges and customer and store details in
 * #Retail_Report, then numbered into #DJ with an optional text search and returned from #DJ.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
     public class DASubscription:BaseBusiness
    {
        public DbArray GetSeatStyCol(DbBase db, CloudParamEntity p)
        {
            var sql = new SqlBuilderEntity(db);
            sql.AddPowerDepot(p);

            // usemoney takes yt_sums when it is nonzero, otherwise su_sums, and bill_date falls
            // back to the sub-row's cr_date. sy_sums is a running balance per code: the largest
            // sums minus every usemoney dated up to that row. A 500 deposit used for 100 and then
            // 150 shows 400, then 250. Recharge rows from the UNION carry usemoney 0 and sy_sums
            // equal to sums.
            sql.AppendLine(@"

if object_id('tempdb..#Retail_Dj')<>0 drop table #Retail_Dj;
select  CASE b.d_type WHEN 0 THEN '订金退款'
    WHEN 1 THEN '使用订金'
    WHEN 2 THEN '整单退货'
    END AS d_type_name, a.code,st_name,
	case when bill_date is not null then bill_date else b.cr_date end bill_date,
	a.sums,
	case when isnull(b.yt_sums,0)=0 then b.su_sums else b.yt_sums end  usemoney,
	bill_code
into #Retail_Dj from u_retaildj  a inner join u_retaildjsub b on a.id=b.code
inner join #dpt d on a.depot_id=d.id
where a.set_date between @filter_begdate and @filter_enddate
order by code,bill_date



if object_id('tempdb..#Retail_Report')<>0 drop table #Retail_Report;
select a.d_type_name,a.code,a.st_name,convert(varchar(16),a.bill_date,120) bill_date,
case isnull(a.usemoney,0) when 0 then null else usemoney end usemoney,a.bill_code,a.sy_sums,
b.st_mobile,b.st_phone,d.depotid,d.s_name depotname,b.vipcode into #Retail_Report  from (select *,
(select  max(isnull(sums,0))-sum(ISNULL(t.usemoney,0)) from #Retail_Dj t where t.code=a.code and  CONVERT(DATETIME,t.bill_date)<= CONVERT(DATETIME,a.bill_date) ) sy_sums
from #Retail_Dj a  
union all
select '订金充值'  d_type_name,code,st_name,cr_date as biil_date,  sums ,0 as usemoney,null as bill_code,sums as sy_sums 
from  u_retaildj a inner join #dpt d on a.depot_id=d.id where  set_date between @filter_begdate and @filter_enddate) a  
left join u_retaildj b on a.code=b.code
left join b_depot  d on d.id=b.depot_id
order by a.code,bill_date
  
if object_id('tempdb..#DJ')<>0 drop table #DJ;
create table #DJ
(
xuhao int,
d_type_name varchar(50),
code varchar(100),
st_name varchar(100),
bill_date varchar(16),
usemoney decimal(18,2),
bill_code varchar(100),
sy_sums decimal(18,2),
st_mobile varchar(100),
st_phone varchar(100),
depotid varchar(100),
depotname varchar(100),
vipcode varchar(100),
)
insert into #DJ(xuhao,d_type_name,code, st_name,bill_date,usemoney,bill_code,sy_sums,st_mobile,st_phone,depotid,depotname,vipcode)
select row_number()over(order by code,bill_date)xuhao,d_type_name,code, st_name,bill_date,usemoney,bill_code,sy_sums,st_mobile,st_phone,depotid,depotname,vipcode from #Retail_Report where 1=1
"); if (p.Get("filter_search_text").Value != "")
            {
                // Appended straight after 'where 1=1' of the #DJ insert, so the search narrows the
                // rows before row_number numbers them.
                sql.AppendLine(" and (code like '%'+@filter_search_text+'%' or bill_code like  '%'+@filter_search_text+'%' or st_mobile like  '%'+@filter_search_text+'%' or st_name like  '%'+@filter_search_text+'%' )");
            }
            sql.AppendLine("select *from #DJ");
            return sql.Query(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value,
                filter_search_text = p.Get("filter_search_text").Value
            });
        }

    }
}
