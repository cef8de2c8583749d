/*
 * Builds and runs one SQL batch that reports sales per employee and depot for the date range: item
 * count, receipt count, deposits taken and refunded, deposit spending, net sales, performance, and
 * items per receipt. The depot scope goes into #dpt first. Each measure is inserted into #main,
 * and the rows are merged into #sale_count. The derived columns are computed there. A numbered
 * result joined to employee details is written into @@temptable.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
    public class DAEmploy_Salemp : BaseBusiness
    {
        /// <summary>
        /// The update steps depend on their order: falcsums is reduced first, and employ_yj is then
        /// built from the reduced value. Example: falcsums 1000, djxf 200 and tdjxf 50 give
        /// falcsums 750; with zdj 300 and tdj 0, employ_yj becomes 1050. join_sale is znums divided
        /// by sale_ds, rounded to two places, so 5 items over 2 receipts gives 2.50. A zero or null
        /// receipt count gives 0. The final select shows 是 for employees whose states is -3, and
        /// repeats employ_yj, join_sale and falcsums as null when they are zero.
        /// </summary>
        public string GetEmploy_Sale(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
			// Every insert in the batch filters depots through #dpt, so both branches must leave
			// that table in place before the main SQL runs.
			if (p.UserType != EnumUserType.品牌)
			{
				sb.AddPowerDepot(p);
			}
			else
			{
				// For 品牌 users the scope is only the single depot bound to @depot_id. The table is
				// dropped first so that a second run on the same connection does not fail on an
				// existing #dpt.
				sb.AppendLine(@"
if object_id('tempdb.dbo.#dpt')<>0 drop table #dpt;
select id into #dpt from b_depot where id=@depot_id");
			}
            // Each measure goes into #main as its own rows, and the other columns are left null.
            // The rows are later merged per depot and employee with MAX.
            sb.AppendLine(@"
if OBJECT_ID('tempdb..#main')<>0 drop table #main;
create table #main
( 
 employ_id varchar(50),
 depot_id bigint,
 znums int,     --数量
 sale_ds decimal(18,2),  --单数
 join_sale decimal(18,2), --连带率
 employ_yj decimal(18,2),  --营业员业绩 
 falcsums decimal(18,2), --实销(不包含订金消费)
 zdj decimal(18,2), --收订金
 tdj decimal(18,2), --退订金
 djxf decimal(18,2),--订金消费
 tdjxf decimal(18,2),--退订金消费
 states varchar(30) -- 离职状态
)


--销售数量
insert into #main(depot_id,employ_id,znums,employ_yj,join_sale) 
select a.depot_id,c.id,SUM(isnull(b.nums,0)),0,0.0
from u_retail a 
left join u_retailsub b on a.id=b.code
inner join b_employe c on b.emp_id=c.id
where exists(select top 1 1 from #dpt where a.depot_id=#dpt.id)
and ISNULL(a.sure, 0) > 0 and a.sure_date between  @filter_begdate and @filter_enddate
group by a.depot_id,c.id

--销售单数
insert into #main(depot_id,employ_id,sale_ds) 
select a.depot_id,c.id,COUNT(distinct a.id)
from u_retail a 
left join u_retailsub b on a.id=b.code
inner join b_employe c on b.emp_id=c.id
where exists(select top 1 1 from #dpt where a.depot_id=#dpt.id)
and ISNULL(a.sure, 0) > 0 and a.sure_date between  @filter_begdate and @filter_enddate
group by a.depot_id,c.id

--收订金
insert into #main(depot_id,employ_id,zdj)
select  a.depot_id,a.emp_id, sum(isnull(a.sums,0)) 
from u_retaildj a
inner join b_employe c on a.emp_id=c.id
where exists(select top 1 1 from #dpt where a.depot_id=#dpt.id)
and a.set_date between  @filter_begdate and @filter_enddate
group by a.depot_id,a.emp_id

--退订金
insert into #main(depot_id,employ_id,tdj)
select  a.depot_id,a.emp_id, sum(isnull(b.yt_sums,0)) 
from u_retaildj a
left join u_retaildjsub b on a.id=b.code
inner join b_employe c on a.emp_id=c.id
where exists(select top 1 1 from #dpt where a.depot_id=#dpt.id)
and  a.set_date between  @filter_begdate and @filter_enddate
group by a.depot_id,a.emp_id


insert into #main(depot_id,employ_id,falcsums)
select a.depot_id,b.emp_id,sum(isnull(b.sums,0))
from u_retail a
inner join u_retailemp b on a.id=b.code
where exists(select top 1 1 from #dpt where a.depot_id=#dpt.id)
and ISNULL(a.sure, 0) > 0 and a.sure_date between  @filter_begdate and @filter_enddate
group by a.depot_id,b.emp_id



insert into #main(depot_id,employ_id,djxf)
select  depot_id,sub.emp_id,sum(isnull(b.sums,0))
from u_retail a 
inner join (select distinct code,emp_id from u_retailsub) sub on a.id=sub.code
inner join u_retailskfs b on a.id=b.code
where exists(select top 1 1 from #dpt where a.depot_id=#dpt.id)
and b.skfs_id='2009' and ISNULL(a.sure, 0) > 0 and a.d_type=0 and a.sure_date between   @filter_begdate and @filter_enddate
group by depot_id,sub.emp_id

insert into #main(depot_id,employ_id,tdjxf)
select  depot_id,sub.emp_id,sum(isnull(b.sums,0)*-1)
from u_retail a 
inner join (select distinct code,emp_id from u_retailsub) sub on a.id=sub.code
inner join u_retailskfs b on a.id=b.code
where exists(select top 1 1 from #dpt where a.depot_id=#dpt.id)
and b.skfs_id='2009' and ISNULL(a.sure, 0) > 0 and a.d_type=7 and a.sure_date between   @filter_begdate and @filter_enddate
group by depot_id,sub.emp_id

if OBJECT_ID('tempdb..#sale_count')<>0 drop table #sale_count
select  a.employ_id,a.depot_id,max(join_sale)join_sale,
MAX(sale_ds)sale_ds,max(znums)znums,MAX(falcsums)falcsums,MAX(zdj)zdj,MAX(employ_yj)employ_yj,
MAX(tdj)tdj,MAX(djxf)djxf,MAX(tdjxf)tdjxf,
max(b.depotid)depotid,max(b.s_name) depotname
into #sale_count from #main a 
left join b_depot b on a.depot_id=b.id
group by a.depot_id,a.employ_id

--实销金额=营业员金额-订金消费-退订金消费
update #sale_count set falcsums=isnull(falcsums,0)-isnull(djxf,0)-isnull(tdjxf,0);

--营业员业绩=营业员金额-订金消费-退订金消费+收订金+退订金
update #sale_count set employ_yj=isnull(falcsums,0)+isnull(zdj,0)+isnull(tdj,0) 

--连带率=销售数量/销售单数
update #sale_count set join_sale=ISNULL(case ISNULL(sale_ds,0) when 0 then 0 else CAST(znums*1.00/sale_ds as numeric(18,2))end,0)


select row_number()over(order by a.employ_id,a.depot_id)xuhao, b.name,b.code, case when b.states=-3 then '是' else '否' end states, a.* ,
case when employ_yj=0 then null else employ_yj end employ_yjj,
case when join_sale=0 then null else join_sale end join_salee,
case when falcsums=0 then null else falcsums end falcsumss
into @@temptable  from #sale_count a left join b_employe b on a.employ_id=b.id


");

            // These dates limit sure_date for retail rows and set_date for deposit rows. In the
            // SQL shown here, depot_id is read only by the 品牌 branch.
            sb.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value,
                depot_id = p.Depot_Id
            });
            // Returns the builder's TableName rather than a DataTable, unlike the query methods in
            // DAdownloadImage.
            return sb.TableName;
        }        
    }
}
