/*
 * Reports confirmed production orders per clothing item, comparing ordered and received quantities
 * and adding price, delay and image columns. One SQL batch chains temp tables. #make_code picks
 * the orders, #summuny totals ordered and received amounts, #count settles the quantity that
 * counts, and #styleprice prices the outstanding part. The final select then joins product data.
 * Only the begin and end dates are bound as parameters.
 */
using System.Linq;
using System.Data;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
    public class DAMakeindepot_Image : BaseBusiness
    {
		/// <summary>
		/// 批量调用图片做明细表
		/// </summary>
		public DataTable GetImageUrl(DbBase db, CloudParamEntity p)
		{
			SqlBuilderEntity sb = new SqlBuilderEntity(db);

			// The script below filters on #dpt, #supp and #sty, so these three calls stay ahead of
			// the SQL text.
			sb.AddPowerSupplier(p);
            sb.AddPowerDepot(p);
			sb.AddPowerStyle(p);
			
			// Each temp table is dropped first if it exists, so a rerun on the same connection
			// does not fail. In #summuny, each half of the union carries either the ordered or the
			// received quantity, with zero in the other column, so grouping by order and item
			// merges them; rows with both at zero are deleted. true_nums is the ordered quantity
			// while the order is open and the received quantity once it is closed. For example,
			// 100 ordered, 60 received and j_price 25 give an open order a true_price of
			// (100-60)*25 = 1000, and a closed one 0.
			sb.Sql.AppendLine(@"
if OBJECT_ID('tempdb..#make_code')<>0 drop table #make_code
select a.id make_id,clo.id clothing_id,a.code make_code,a.ov_sure,e.s_name supper_name,f.s_name depotname
 , CAST(a.sure_date as date) make_day
into #make_code from u_make a 
LEFT join u_makesub sub on a.id=sub.code
LEFT join b_clothing clo on sub.clothing_id=clo.id
left join b_supplier e on a.supplier_id=e.id
left join b_depot f on f.id=a.depot_id
where exists(select * from #dpt dpt where dpt.id=a.depot_id)
and exists(select *from #supp sup where sup.id=a.supplier_id)
and exists(select *from #sty sty where sty.id=clo.style_id)
and isnull(a.sure,0)>0 
and a.sure_date between  @filter_begdate and @filter_enddate


if OBJECT_ID('tempdb..#summuny')<>0 drop table #summuny
select make_id,SUM(make_nums) make_nums,SUM(indepot_nums) indepot_nums,MAX(indepot_day)indepot_day,
id,MAX(get_date)get_date
into #summuny from  (
select a.make_id,sum(isnull(sub.nums,0))make_nums,0 as indepot_nums,clo.id,max(style.get_date)get_date,null as indepot_day
 from #make_code a
LEFT join u_makesub sub on a.make_id=sub.code and a.clothing_id=sub.clothing_id
LEFT join b_clothing clo on sub.clothing_id=clo.id
left join u_makestyle style on sub.code=style.code and clo.style_id=style.style_id
group by a.make_id,clo.id
union all
select a.make_id,0,SUM(isnull(sub.nums,0)) indepot_nums,sub.clothing_id,null,cast(max(d.sure_date)  as date) indepot_day
from #make_code a
--inner join u_plansked b on a.make_id=b.cz_id
--inner join u_indepotplan c on a.make_id=c.cz_id
--inner join u_indepot d on c.id=d.cz_id
inner join u_indepot d on a.make_id=d.cz_id
LEFT join u_indepotsub sub on d.id=sub.code and a.clothing_id=sub.clothing_id
group by a.make_id,sub.clothing_id
) a 
group by make_id,id

delete from #summuny where make_nums=0 and indepot_nums=0 


if OBJECT_ID('tempdb..#count')<>0 drop table #count
select MAX(a.make_id)make_id ,
MAX(a.clothing_id)clothing_id ,MAX(a.make_code)make_code,
ov_sure,max(make_day)make_day,max(indepot_day)indepot_day,
MAX(a.supper_name)supper_name ,
MAX(b.make_nums)make_nums,MAX(get_date)get_date,
MAX(case when isnull(ov_sure,0)=0 then make_nums else indepot_nums end) true_nums,
max(b.indepot_nums)indepot_nums,MAX(a.depotname)depotname
into #count from #make_code a
left join #summuny  b on a.make_id=b.make_id and a.clothing_id=b.id
GROUP BY a.make_id,a.clothing_id,ov_sure;


if OBJECT_ID('tempdb..#styleprice')<>0 drop table #styleprice;
with sub as
(
  select a.make_id,a.clothing_id,true_nums-indepot_nums true_ck_nums
  from #count a
)
select  
 a.make_id, a.clothing_id, sum(b.j_price*a.true_ck_nums) true_price
into #styleprice from sub a 
left join b_clothing clo on a.clothing_id=clo.id
left join b_style b on clo.style_id=b.id
group by a.make_id,a.clothing_id;

select ROW_NUMBER()over(order by a.make_code desc)xuhao,a.*,make_nums-indepot_nums cy_nums,
case when isnull(ov_sure,0)=0 then '未结案' else '已结案' end states,
datediff(DAY,cast(style.get_date  as date), CAST(indepot_day as date))yq_day ,
true_nums-indepot_nums true_rk_nums,a.depotname,style.comment,
b.styleid,clo.colorid,clo.sizeid,b.st_dl,b.st_xl,c.colorname,b.j_price,true_nums,
case when isnull(e.image_url,'')<>'' then e.image_url else b.image_url end img_url,f.true_price
from #count  a
left join b_clothing clo on a.clothing_id=clo.id
left join b_style b on clo.style_id=b.id
left join b_color c on clo.color_id=c.id
LEFT join u_makestyle style on a.make_id=style.code and style.style_id=clo.style_id
left join b_stylesubc e on  clo.style_id=e.style_id and clo.color_id=e.color_id
left join #styleprice f on a.clothing_id=f.clothing_id and a.make_id=f.make_id
");


			// The dates bound here limit the sure_date range of #make_code. In the final select,
			// the colour-level image is used over the style image only when it is non-empty.
			return sb.QueryTable(new
			{
				filter_begdate = p.Get("filter_begdate").Value,
				filter_enddate = p.Get("filter_enddate").Value
			});
		}
    }
}
