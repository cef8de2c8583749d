/*
 * Lists confirmed retail sale lines for depots the caller may see, with member, style code,
 * prices, points ratio and any sales promotion, for sales whose day as yyyy-mm-dd text falls
 * between begdate and enddate inclusive.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Melvevo.DataAccess
{
    public class DAGeneralVipSalesub
    {
        public DbArray GetTable(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // The query inner-joins #dpt without creating it, so this call comes before the query
            // text to put the depot scope in place.
            sb.AddPowerDepot(p);
            sb.AppendLine(@"
	select b.depotid,b.s_name,c.vipcode,c.[name],
	a.code,a.sure_date,
	(e.styleid+e.colorid+e.sizeid)style,sum(d.nums) as nums,d.s_price as spsums,
	sum(d.fcalcprice * d.nums) as fcalcsums  ,isnull(d.sc_price,0) as scsums ,g.s_name as style_name,
	isnull(d.vipcentum,0) as vipcentum ,CONVERT(DECIMAL(18,2),(a.fcalcsums/NULLIF(d.x_price,0))) as discount,i.code as pro_code,i.sales_name
	FROM  u_retail a (NOLOCK)
	left join dbo.b_depot b on a.depot_id = b.id
	left join dbo.vip_user c on c.id = a.vipuser_id
	left join dbo.u_retailsub d (NOLOCK) on d.code = a.id
	left join dbo.b_clothing e on d.clothing_id = e.id
	left join dbo.b_style g on e.style_id = g.id
	inner join  #dpt f on f.id = a.depot_id
	LEFT JOIN dbo.u_retailsalespro h (NOLOCK) ON a.id = h.code
	LEFT JOIN dbo.u_salespro i ON h.salespro_id = i.id
	where a.sure>0 and c.vipcode in(c.vipcode) 
	and convert(varchar(100),a.sure_date,23) between @begdate and @enddate
 	group by b.depotid,b.s_name,c.vipcode,c.[name],
	a.code,a.sure_date,e.styleid,e.colorid,e.sizeid,d.s_price,d.fcalcprice,g.s_name,
	d.vipcentum,d.sc_price ,d.nums,d.x_price,a.fcalcsums,i.code,i.sales_name
	order by  a.sure_date  
 
");

            // NULLIF in the discount column yields NULL for a zero x_price instead of a division
            // error; the dates need yyyy-mm-dd form to compare correctly against the converted
            // text.
            return sb.Query(new
            {
                begdate = p.Get("begdate").Value,
                enddate= p.Get("enddate").Value
            });
        }
    }
}
