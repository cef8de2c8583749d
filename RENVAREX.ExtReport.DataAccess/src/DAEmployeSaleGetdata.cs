/*
 * Totals retail sales per depot and employee, and optionally per day, in one SQL batch. Each
 * receipt's amount is split among its employees, each line is placed in a discount band from
 * c_ata_empdisset, and the result is pivoted into one sales column and one commission column per
 * band. getQueryDataTable first sets up the depot and style scope, then formats the price column
 * into the script, then binds the dates, summary mode and depot as parameters and runs the batch.
 */
using Cloud.Public;
using Cloud.Public.Entity;


namespace RENVAREX.ExtReport.DataAccess
{
    public  class DAEmployeSaleGetdata
    {
        public string getQueryDataTable(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // The script reads #dpt, so each branch must leave it in the batch: role users are
            // scoped to the one depot bound as filter_depot, and all others go through
            // AddPowerDepot.
            if (p.UserType == EnumUserType.角色)
            {
                sql.AppendLine(@"select id into #dpt from b_depot where id = @filter_depot");
            }
            else
            {
                sql.AddPowerDepot(p);
            }

            sql.AddPowerStyle(p);
            // Price column of u_retailsub. It is formatted into the SQL text rather than bound as
            // a parameter, so it stays one of these two literal names.
            string  price_name ="s_price";
            if (p.Get("filter_price").AsBoolean)
            {
                price_name = "acc_price";
            }

            // Both {0} and {1} receive price_name. Lines of a VIP receipt with state -2 and a
            // discount under 1 use acc_price and their own discount. Otherwise, under acc_price
            // the discount is acc_price/x_price: 80/100 gives 0.8, and x_price 0 gives NULL, so
            // the line joins no band. Receipts with more than one employee get rcnt set to that
            // count and their amount split evenly, so 300 over three employees gives 100 each. For
            // all other receipts rcnt stays NULL and the full amount is kept.
            sql.AppendLine(string.Format(@"DECLARE @userid varchar(12),@begdate char(10),@enddate char(10),@etype INT,@price_name varchar(10);
set @begdate = @filter_begdate;
set @enddate = @filter_enddate;
set @etype = @filter_type;
set @price_name = '{0}';

--参数:　操作员编号 开始日期 结束日期 汇总方式(0:店铺 1:日期汇总)
if object_id('tempdb.dbo.#tab')<>0 drop table #tab
create table #tab
(
	depotid varchar(12),
	d_name varchar(32),
    lsdate varchar(32),
	names varchar(32),
	disname varchar(32),
	descale numeric(12,6),
	showorder int,
	sums numeric(18,2)  
)

if object_id('tempdb.dbo.#dis')<>0 drop table #dis
create table #dis(disname varchar(32),begdis numeric(7,4),enddis numeric(7,4),descale numeric(7,4),showorder int identity(1,1))
insert into #dis(disname,begdis,enddis,descale)
select name disname,begdis,enddis,scale AS descale 
from c_ata_empdisset
order by showorder;

declare @sql varchar(8000),@i int;

if object_id('tempdb.dbo.#retail')<>0 drop table #retail
select a.id AS retailid,convert(char(10),a.sure_date,126) as lsdate,
	a.depot_id,c.depotid,c.s_name AS d_name,
case when (b.states=-2 and b.discount<1 and isnull(a.vipuser_id,0)>0) then b.nums*b.acc_price else b.nums*b.{1} end as sums,
CASE when (b.states=-2 and b.discount<1 and isnull(a.vipuser_id,0)>0) then b.discount 
     when @price_name='acc_price' THEN b.acc_price/(CASE WHEN b.x_price=0 THEN NULL ELSE b.x_price END) 
ELSE b.discount END AS discount,
@i rcnt
into #retail
from u_retail a (NOLOCK),u_retailsub b (NOLOCK),b_depot c,dbo.b_clothing t1
WHERE a.id = b.code AND a.depot_id = c.id AND a.sure > 0
		AND b.clothing_id = t1.id 
		and a.depot_id in(select as1.id from #dpt as as1)
		and t1.style_id in(select as2.id from #sty as as2)
		and convert(char(10),a.sure_date,126) between @begdate and @enddate;

if object_id('tempdb.dbo.#employ')<>0 drop table #employ
select a.code AS retailid,b.code AS employeeid,b.name AS names into #employ
from dbo.u_retailemp a,dbo.b_employe b
WHERE a.emp_id = b.id 
AND a.code IN(SELECT retailid FROM #retail); 

update a set a.rcnt=b.rcnt
from #retail a,(select retailid,count(retailid) as rcnt from #employ group by retailid having count(retailid)>1) b
where a.retailid=b.retailid

if @etype=0 --按店铺+营业员
begin
	insert into #tab 
	select	a.depotid,max(a.d_name),'',isnull(b.names,'z无姓名') as names,c.disname,max(c.descale),max(c.showorder),
			sum(cast((case when isnull(a.rcnt,0)=0 then a.sums else a.sums/a.rcnt end) as numeric(18,2)))as ssums
	from #retail a
	left join #employ b on a.retailid=b.retailid
	left join #dis c on round(a.discount,2) between round(c.begdis,2) and round(c.enddis,2)
	group by a.depotid,isnull(b.names,'z无姓名'),c.disname
end;

if @etype=1 --按日期+店铺+营业员
begin
	insert into #tab 
	select	a.depotid,max(a.d_name),a.lsdate,isnull(b.names,'z无姓名') as names,c.disname,max(c.descale),max(c.showorder),
			sum(cast((case when isnull(a.rcnt,0)=0 then a.sums else a.sums/a.rcnt end) as numeric(18,2)))as ssums
	from #retail a
	left join #employ b on a.retailid=b.retailid
	left join #dis c on round(a.discount,2) between round(c.begdis,2) and round(c.enddis,2)
	group by a.depotid,a.lsdate,isnull(b.names,'z无姓名'),c.disname
end;

--将数据打横
declare @sql1 varchar(8000)
set @sql1 = ''
if object_id('tempdb.dbo.#sql')<>0 drop table #sql
create table #sql(sqlstr varchar(8000))
insert into #sql
select 'sum(case when disname='''+replace(disname,'''','''''')+''' then sums else 0 end) as ['+disname+'],sum(case when disname='''+replace(disname,'''','''''')+''' then cast(sums*descale as numeric(18,2)) else 0 end) as ['+disname+'提成金额],'
from #dis
select @sql1=@sql1+sqlstr from #sql

if @etype=0
begin
	set @sql1='select row_number()over(order by depotid,d_name,names desc) as xuhao,depotid as 店铺编号,d_name as 店铺名称,names as 营业员姓名,'+@sql1+'sum(sums) as 销售合计,cast(sum(sums*descale) as numeric(18,2)) as 提成合计 into @@temptable from #tab group by depotid,d_name,names '
end
else
begin
	set @sql1='select row_number()over(order by depotid,d_name,names desc) as xuhao,depotid as 店铺编号,d_name as 店铺名称,lsdate as 销售日期,names as 营业员姓名,'+@sql1+'sum(sums) as 销售合计,cast(sum(sums*descale) as numeric(18,2)) as 提成合计 into @@temptable from #tab group by depotid,d_name,lsdate,names'	
end;

execute (@sql1)",  price_name, price_name));

            int i = 0;
            // Only the exact label 按店铺+营业员汇总 gives @etype 0, which groups by depot and employee;
            // any other value gives 1, which also groups by sale date.
            if (p.Get("filter_type").Value == "按店铺+营业员汇总")
            {
                i = 0;
            }
            else
            {
                i = 1;
            }
            // The final select has one pair of columns per discount band, band sales and band
            // commission sums*descale; rows with no employee are grouped under 'z无姓名'.
            sql.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value,
                filter_type = i,
                filter_depot = p.Depot_Id
            });
            return sql.TableName;
        }
    }
}
