/*
 * Builds the shipment follow-up report, which compares planned quantities with received quantities
 * per plan, style and colour for plans confirmed between filer_date and filer_date_end. The script
 * stages planned quantities in #plan, style attributes in #style and received quantities in
 * #indepot. It then joins the three into #Count and returns it numbered by plan id. Each staging
 * table inner-joins #supp and #sty, so only permitted suppliers and styles contribute.
 */
using Cloud.Public.Entity;
using Cloud.Public;

namespace RENVAREX.ZalteNix.DataAccess
{
    /// <summary>
    /// 发货追踪
    /// </summary>
    public class DADeliveryFollowUp
    {
        /// <summary>
        /// 根据传入不同条件，返回发货追踪表
        /// </summary>
        public DbArray GetSearchll(DbBase db, Cloud.Public.CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // The script joins #supp and #sty but does not create them, so these calls must
            // precede AppendLine.
            sql.AddPowerSupplier(p);
            sql.AddPowerStyle(p);
            // #plan sums plan quantities per plan, style, colour, price and get_date, so a plan
            // with several arrival dates gives several rows. #indepot traces each receipt back
            // through u_indepotplan and u_make to its plan. In #Count, cynum is planned minus
            // received, e.g. 100 and 80 give 20; it is null when nothing was received. z_cost is
            // the style's j_cost times the planned quantity. ovsure is one of two labels, chosen
            // by whether ov_sure is null or zero.
            sql.AppendLine(@"
--IF OBJECT_ID('tempdb.dbo.#supp')<>0 DROP TABLE #supp;
--SELECT id INTO #supp FROM CloudPower.dbo.power_supp1123 WHERE selection=1 AND access = 1;

--IF OBJECT_ID('tempdb.dbo.#sty')<>0 DROP TABLE #sty;
--SELECT id INTO #sty FROM CloudPower.dbo.power_sty1123 WHERE selection=1 AND access = 1;

if object_id('tempdb..#plan')<>0 drop table #plan
select a.id,s.styleid,r.colorname,b.j_price,Sum(b.nums) num,a.sure_date,a.ov_sure,a.comment,pot.get_date ,a.selltype
into #plan  from u_plan a 
left join u_plansub b on a.id=b.code
left join u_make k on a.id=k.cz_id
left join u_indepotplan p on k.id=p.cz_id
left join u_indepotplanstyle pot on p.id=pot.code
left join b_clothing c on b.clothing_id=c.id
left join b_style s on c.style_id=s.id
left join b_color r on c.color_id=r.id
inner join #supp sup on a.supplier_id=sup.id
inner join #sty sty on c.style_id=sty.id
where a.sure>0 and a.sure_date  between @filer_date and  @filer_date_end
group by a.id,s.styleid,r.colorname,b.j_price,a.sure_date,a.ov_sure,a.comment ,pot.get_date ,a.selltype


if object_id('tempdb..#style')<>0 drop table #style
select distinct s.st_pitch, s.st_month,st_patern,st_sex,st_xl,supp.s_name,s.styleid,r.colorname,a.id,s.j_cost,s.s_name stylename
into #style from b_clothing c 
left join u_plansub b   on c.id=b.clothing_id
left join u_plan a on  a.id=b.code
left join b_style s on c.style_id=s.id
left join b_color r on c.color_id=r.id
left join b_supplier supp on a.supplier_id=supp.id
inner join #supp sup on a.supplier_id=sup.id
inner join #sty sty on s.id=sty.id

if object_id('tempdb..#indepot')<>0 drop table #indepot;
select n.id, s.styleid,r.colorname,sum(b.nums) nums 
into #indepot from u_indepot a 
left join u_indepotsub b on a.id=b.code
left join u_indepotplan p on p.id=a.cz_id
left join u_make m on p.cz_id=m.id
left join u_plan n on m.cz_id=n.id
left join b_clothing c  on c.id=b.clothing_id
left join b_style s on c.style_id=s.id
left join b_color r on c.color_id=r.id
inner join #supp sup on a.supplier_id=sup.id
inner join #sty sty on c.style_id=sty.id
where  a.cz_id is not null and a.sure>0 and a.sure_date between @filer_date and  @filer_date_end
group by s.styleid,r.colorname,n.id


if object_id('tempdb..#Count')<>0 drop table #Count
create table #Count
(
 selltype varchar(30),
 st_month varchar(30),
 st_pitch varchar(40),
 st_patern varchar(40),
 st_sex varchar(30),
 st_xl varchar(30),
 suppliername varchar(40),
 plan_id bigint,
 styleid varchar(50),
 colorname varchar(30),
 stylename varchar(50),
 j_price decimal(18,2),
 j_cost decimal(18,2),
 z_cost decimal(18,2),
 nums int ,
 sure_date varchar(30),
 get_date varchar(30),
 innum int,
 cynum int,
 ovsure varchar(30),
 comment varchar(50)
)insert into #Count (selltype,st_month,st_pitch,st_patern,st_sex,st_xl,suppliername,plan_id,styleid,colorname,stylename,j_price,j_cost,z_cost,nums,sure_date,get_date,innum,cynum,ovsure,comment)
select max(a.selltype),max(b.st_month),max(b.st_pitch),max(b.st_patern),max(b.st_sex),max(b.st_xl),max(b.s_name),max(a.id),max(b.styleid),max(b.colorname),max(b.stylename),max(a.j_price),max(b.j_cost), sum(b.j_cost*a.num),
max(a.num),convert(varchar(100),a.sure_date,23),convert(varchar(10),a.get_date),max(c.nums),max(a.num-c.nums),case when isnull(a.ov_sure,0)=0 then '未结案'else '已结案'end ,max(a.comment)
from #plan a left join #style b on (a.styleid=b.styleid and a.colorname=b.colorname and a.id=b.id)
left join #indepot c on (a.styleid=c.styleid and a.colorname=c.colorname and a.id=c.id)
group by a.id,a.styleid,a.colorname,a.ov_sure,a.sure_date,a.get_date

select ROW_NUMBER()over(order by plan_id)xuhao,* from #Count
");
            
            // The same window bounds both plan confirmation and receipt confirmation, so receipts
            // confirmed outside it are not counted, even for plans inside it.
            return sql.Query(new
            {
                filer_date = p.Get("filer_date").Value,
                filer_date_end = p.Get("filer_date_end").Value,
            });
        }
    }
}
