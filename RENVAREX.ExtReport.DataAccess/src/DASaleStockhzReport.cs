/*
 * Builds a sales-and-stock summary per merchant, depot and style year/month for a date range, as
 * one SQL batch run through a SqlBuilderEntity. The script collects confirmed retail lines and
 * stock movement totals per depot and clothing item, merges them, groups them by merchant, depot
 * and style period, and appends one grand-total row. The method returns the builder's TableName
 * once the batch has run.
 */
using System;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ExtReport.DataAccess
{
    public class DASaleStockhzReport : BaseBusiness
    {
        /// <summary>
        /// Reads filter_begdate and filter_enddate from p, so both must be present.
        /// </summary>
        public string GetStyleInfo(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // The SQL joins #dpt and #sty but never creates them, so whatever sets them up has to
            // be added to the builder before the script text.
            sb.AddPowerStyle(p);
            sb.AddPowerDepot(p);  

            // Retail amounts count only rows with sure >= 1 confirmed within the date range. Stock
            // (knums) sums jxc_nums over every record up to the end date. stylejsnums is pj_price
            // times retail quantity, and discont is fcsnums divided by it, or 0 when it is zero:
            // fcsnums 800 over stylejsnums 1000 gives 0.80. WITH ROLLUP adds a row for each group
            // level, but HAVING keeps only full-detail rows and the grand total. The grand total's
            // merchantid becomes the literal label, and the ratio is recomputed from its sums.
            sb.Sql.AppendLine(@"

--declare @filter_begdate datetime ,@filter_enddate datetime ,@userid varchar(4)
--set @filter_begdate='2018-10-01 00:00:00.000'
--set @filter_enddate='2019-10-30 23:59:59.998'
--set @userid='6120'

--if object_id('tempdb.dbo.#dpt')<>0 drop table #dpt;
--select * into #dpt from [CloudPower].dbo.power_dpt6120
--if object_id('tempdb.dbo.#sty')<>0 drop table #sty;
--select * into #sty from [CloudPower].dbo.power_sty6120

if object_id('tempdb.dbo.#tmpazmretail')<>0 drop table #tmpazmretail;
select 
b.depot_id,a.clothing_id,a.nums,a.x_price,a.j_price,a.discount,a.s_price,isnull(a.fcalcprice,0)as fcalcprice ,
a.nums*a.x_price as xsnums,a.nums*a.j_price as jsnums,a.nums*a.s_price as ssnums,a.nums*isnull(a.fcalcprice,0) as fcsnums
into #tmpazmretail
from u_retailsub  ( NOLOCK )  a inner join u_retail  ( NOLOCK )  b
on a.code=b.id 
inner join #dpt dep on b.depot_id=dep.id
inner join b_clothing c on a.clothing_id=c.id
inner join #sty  sty on c.style_id=sty.id
where b.sure>=1 and b.sure_date  between @filter_begdate and @filter_enddate


if object_id('tempdb.dbo.#tmpazmjxcnums')<>0 drop table #tmpazmjxcnums;
select depot_id,clothing_id,sum(jxc_nums) as knums
into #tmpazmjxcnums
from  view_stock_records_nums a 
inner join #dpt dep on a.depot_id=dep.id
inner join b_clothing c on a.clothing_id=c.id
inner join #sty  sty on c.style_id=sty.id
where  sure_date2<=@filter_enddate
group by depot_id,clothing_id

--

if object_id('tempdb.dbo.#tmpazmhzjxcnums')<>0 drop table #tmpazmhzjxcnums;
select  
depot_id,clothing_id,sum(retailnums) as retailnums,sum(knums) as knums,
sum(xsnums) as xsnums,sum(jsnums) as jsnums,sum(ssnums) as ssnums,
sum(fcsnums) as fcsnums
into #tmpazmhzjxcnums
from (
select 
depot_id,clothing_id,sum(nums) as retailnums,0 as knums ,
sum(xsnums) as xsnums,sum(jsnums) as jsnums,sum(ssnums) as ssnums,
sum(fcsnums) as fcsnums
from #tmpazmretail
group by depot_id,clothing_id
union all
select 
depot_id,clothing_id,0 as retailnums,sum(knums) as knums,
0 as xsnums,0 as jsnums,0 as ssnums,
0 as fcsnums
from #tmpazmjxcnums 
group by depot_id,clothing_id) aa
group by aa.depot_id,aa.clothing_id


if object_id('tempdb.dbo.#tmpazmhzjxcnumssub')<>0 drop table #tmpazmhzjxcnumssub
select 
e.merchantid ,
e.s_name as merchants_name,d.depotid,d.s_name as deptname,
c.st_year,c.st_month,
sum(retailnums) as retailnums,sum(knums) as knums,
sum(xsnums) as xsnums,sum(jsnums) as jsnums,sum(ssnums) as ssnums,sum(isnull(c.pj_price,0)*retailnums)as stylejsnums,
sum(fcsnums) as fcsnums
into #tmpazmhzjxcnumssub
from  #tmpazmhzjxcnums a inner join b_clothing b
on a.clothing_id=b.id inner join b_style c on b.style_id=c.id
inner join b_depot d on a.depot_id=d.id
inner join b_merchant e on d.merchant_id=e.id
group by e.merchantid ,d.depotid,e.s_name ,d.s_name ,
c.st_year,c.st_month
order by e.merchantid ,d.depotid

if object_id('tempdb.dbo.#tmpazmhzjxcnumssub1')<>0 drop table #tmpazmhzjxcnumssub1

select 
merchantid,merchants_name,depotid,deptname,st_year,st_month,
retailnums,stylejsnums,
Convert(decimal(18,2),(case when stylejsnums=0 then 0
      when stylejsnums<>0 then fcsnums/stylejsnums
end 
))as  discont,fcsnums,knums
into #tmpazmhzjxcnumssub1
from #tmpazmhzjxcnumssub

select 
	ROW_NUMBER()OVER(ORDER BY merchantid,merchants_name,depotid,deptname,st_year,st_month) AS xhao, 
    case when grouping(merchantid)=1 then '合计' else cast(merchantid as varchar) end merchantid, 
	merchants_name,depotid,deptname,st_year,st_month,
    sum(retailnums) as retailnums,Convert(decimal(18,2),sum(stylejsnums) )as stylejsnums,
	Convert(decimal(18,2),(case when sum(stylejsnums)=0 then 0
      when sum(stylejsnums)<>0 then sum(fcsnums)/sum(stylejsnums)
end 
))as  discont,
	Convert(decimal(18,2),sum(fcsnums)) as fcsnums,sum(knums) as knums
	 INTO @@temptable
from 
   #tmpazmhzjxcnumssub1 
group by 
   merchantid,merchants_name,depotid,deptname,st_year,st_month
with rollup
having grouping(st_month)=0 
or grouping(merchantid)=1 

");
            // Runs the batch with the two dates bound to @filter_begdate and @filter_enddate.
            sb.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });

            // The final SELECT writes into the @@temptable placeholder.
            return sb.TableName;
        }
    }
}
