/*
 * Returns a report per depot and SKU that compares notice, inbound, order and allocation
 * quantities within a date range, alongside current stock. GetQuerySql first registers depot and
 * style permissions on the builder. It then appends one T-SQL script that fills five temp tables,
 * sums them into #Count, adds master data in #Countall and writes numbered rows to #all, which is
 * what gets returned.
 */
using System.Linq;

using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
    /// <summary>
    /// 入库数量完成表（按货位）
    /// </summary>
    public class DAIndepotWhidComposite:BaseBusiness
    {
        /// <summary>
        /// 获取查询表
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public DbArray GetQuerySql(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // These calls come before the script because every staging query inner-joins #dpt and
            // #sty, so only those depot and style ids reach the report. The commented-out lines at
            // the top of the script are inactive.
            builder.AddPowerDepot(p);
            builder.AddPowerStyle(p);

            // Each staging table fills exactly one of the five quantity columns and sets the
            // others to 0. After the union, summing per depot, style and clothing yields one row
            // that carries all five figures. Notices, inbound documents, orders and allocations
            // count only documents with sure > 0 and a sure_date inside the range. Orders also
            // need d_type = 0 and states = 2, and allocations need states = 2. Stock ignores dates
            // and keeps only non-zero p_num. In #Countall, zero totals become null: plan 10 with
            // inbound 7 gives indepotzt 3, while plan 5 with inbound 5 gives null.
            builder.AppendLine(@"
--IF OBJECT_ID('tempdb.dbo.#sty')<>0 DROP TABLE #sty;
--SELECT id INTO #sty FROM CloudPower.dbo.power_sty1123 WHERE selection=1 AND access = 1;


--IF OBJECT_ID('tempdb.dbo.#dpt')<>0 DROP TABLE #dpt;
--SELECT id INTO #dpt FROM CloudPower.dbo.power_dpt1123 WHERE selection=1 AND access = 1;

--通知单
if object_id('tempdb..#indepotplan')<>0 drop table #indepotplan
select d.depotid,max(d.s_name)s_name,sty.id,c.id clothing_id, SUM(b.nums) plannums,cast(0 as int)indepotnum,cast(0 as int)indentnum,cast(0 as int) quotanum,cast(0 as int)kpnum
into #indepotplan from u_indepotplan a 
left join u_indepotplansub b on a.id=b.code
left join b_clothing c on b.clothing_id=c.id
left join b_depot d on a.depot_id=d.id
inner join #dpt dpt on a.depot_id=dpt.id
inner join #sty sty on sty.id=c.style_id
where a.sure>0 and a.sure_date between  @filer_date and @filer_date_end 
group by d.depotid,sty.id,c.id
--入库
if object_id('tempdb..#indepot')<>0 drop table #indepot
select d.depotid,max(d.s_name)s_name, sty.id,c.id clothing_id, cast(0 as int)plannums, SUM(b.nums) indepotnum,cast(0 as int)indentnum,cast(0 as int) quotanum,cast(0 as int)kpnum
into #indepot from u_indepot a
left join u_indepotsub b on a.id=b.code
left join b_clothing c on b.clothing_id=c.id
left join b_depot d on a.depot_id=d.id
inner join #dpt dpt on a.depot_id=dpt.id
inner join #sty sty on sty.id=c.style_id
where a.sure>0 and a.sure_date between  @filer_date and @filer_date_end 
group by d.depotid,sty.id,c.id 

--订货单
if object_id('tempdb..#indent')<>0 drop table #indent
select d.depotid,max(d.s_name)s_name, sty.id,c.id clothing_id,cast(0 as int)plannums, cast(0 as int) indepotnum,  SUM(b.nums) indentnum,cast(0 as int) quotanum,cast(0 as int)kpnum
into #indent from u_indent a
left join u_indentsub b on a.id=b.code
left join b_clothing c on b.clothing_id=c.id
left join b_depot d on a.setdepot_id=d.id
inner join #dpt dpt on a.setdepot_id=dpt.id
inner join #sty sty on sty.id=c.style_id
where a.sure>0 and a.d_type=0 and a.states=2 and a.sure_date between  @filer_date and @filer_date_end 
group by d.depotid,sty.id,c.id
--配货单
if object_id('tempdb..#quota')<>0 drop table #quota
select d.depotid,max(d.s_name)s_name,sty.id, c.id clothing_id,cast(0 as int)plannums, cast(0 as int) indepotnum,cast(0 as int)indentnum,  SUM(b.nums) quotanum,cast(0 as int)kpnum
into #quota from u_quota a
left join u_quotasub b on a.id=b.code
left join b_clothing c on b.clothing_id=c.id
left join b_depot d on a.setdepot_id=d.id
inner join #dpt dpt on a.setdepot_id=dpt.id
inner join #sty sty on sty.id=c.style_id
where a.sure>0 and a.states=2 and a.sure_date between @filer_date and @filer_date_end 
group by d.depotid,sty.id,c.id

--库存数
if object_id('tempdb..#stock')<>0 drop table #stock
select d.depotid,max(d.s_name)s_name,sty.id, c.id clothing_id,cast(0 as int)plannums, cast(0 as int) indepotnum,cast(0 as int)indentnum,cast(0 as int)quotanum, SUM(a.p_num)kpnum 
into #stock  from view_b_stock a
left join b_clothing c on a.clothing_id=c.id
left join b_depot d on a.depot_id=d.id
inner join #dpt dpt on a.depot_id=dpt.id
inner join #sty sty on sty.id=c.style_id
where a.p_num!=0
group by d.depotid,sty.id,c.id


if object_id('tempdb..#Count')<>0 drop table #Count
select depotid,s_name, id,clothing_id, sum(plannums) plannums, sum(indepotnum) indepotnum , sum(indentnum) indentnum , sum(quotanum)  quotanum , sum(kpnum)  kpnum into #Count from (
select * from #indepotplan 
union 
select * from #indepot 
union 
select * from #indent 
union 
select * from #quota 
union
select * from #stock)as t group by depotid,s_name,id,clothing_id

if object_id('tempdb..#Countall')<>0 drop table #Countall
select a.depotid,a.s_name as depotname,a.clothing_id ,c.styleid,max(c.s_name)s_name,e.colorid,max(e.colorname)colorname,d.sizeid,max(c.st_year)st_year,max(c.st_month)st_month,max(c.j_price)j_price,max(c.st_cloth)st_cloth,max(c.st_dl)st_dl,max(c.st_xl)st_xl,max(f.s_name) as suppliername,max(c.style_label)style_label,max(c.st_sell_label)st_sell_label,d.showorder,
case  sum(plannums) when 0 then null else  sum(plannums) end  plannums,case sum(indepotnum) when 0 then null else sum(indepotnum) end indepotnum ,case sum(indentnum) when 0 then null else SUM(indentnum) end indentnum ,case sum(quotanum) when 0 then null else sum(quotanum) end quotanum ,case sum(kpnum)when 0 then null else sum(kpnum) end kpnum ,case max(plannums-indepotnum) when 0 then null else max(plannums-indepotnum)end   as indepotzt,case max(indentnum-quotanum) when 0 then null else max(indentnum-quotanum) end as cynum
,max(c.helpid)helpid into #Countall from #Count a
left join b_clothing b on a.clothing_id=b.id
left join b_style c on a.id=c.id
left join b_size d on b.size_id=d.id
left join b_color e  on b.color_id=e.id
left join b_supplier f on c.supplier_id=f.id
group by  a.depotid,a.s_name ,c.styleid,e.colorid,d.sizeid, d.showorder ,a.clothing_id 
order by d.showorder 


if object_id('tempdb..#all')<>0 drop table #all
create table #all
(  xuhao int,
   depotid varchar(1000),
   depotname varchar(1000),
   styleid varchar(1000),
   helpid varchar(1000),
   stylename varchar(1000),
   colorname varchar(1000),
   sizeid varchar(1000),
   st_month varchar(1000),
   j_price decimal(18,2),
   st_year varchar(1000),
   st_cloth varchar(1000),
   st_dl varchar(1000),
   st_xl varchar(1000),
   suppliername varchar(1000),
   style_label varchar(3000),
   st_sell_label varchar(3000),
   indepotplannum int,
   indepotznum int,
   indepotzt int,
   dhdnum int,
   quanum int,
   cynum int ,
   whid int
)insert into #all (xuhao,depotid,depotname,styleid,stylename,colorname,sizeid,st_month,j_price,st_year,st_cloth,st_dl,st_xl,suppliername,style_label,st_sell_label,indepotplannum,indepotznum,indepotzt,dhdnum,quanum,cynum,whid,helpid)
select ROW_NUMBER()over(order by depotid,styleid,colorid,showorder)xuhao, depotid,depotname,styleid,s_name,colorname,sizeid,st_month,j_price,st_year,st_cloth,st_dl,st_xl,suppliername,style_label,st_sell_label,plannums,indepotnum ,indepotzt,indentnum,quotanum,cynum,kpnum,helpid from #Countall 
order by depotid,styleid,colorid,showorder

select  * from #all 


");
            // filer_date and filer_date_end bound the sure_date filters of the four document
            // sources. In the returned rows, cynum is indentnum minus quotanum, the stock total
            // appears as whid, and xuhao numbers rows by depot, style, color and size display
            // order.
            return builder.Query(new { filer_date = p.Get("filer_date").Value, filer_date_end = p.Get("filer_date_end").Value });
        }
    }
}
