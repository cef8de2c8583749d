/*
 * Lists the distinct price history of one style from confirmed receipts. There is one row per
 * supplier, x_price and s_price combination, and each keeps its latest sure_date.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
    public class DAStyleMessage : BaseBusiness
    {
		/// <summary>
		/// 款号历史价格
		/// </summary>
		public DbArray GetStyleHistory(DbBase db, CloudParamEntity p)
		{
			SqlBuilderEntity sb = new SqlBuilderEntity(db);
			
			// The filter on d.id makes the left joins act as inner joins. number = 1 keeps only
			// the newest row of each partition.
			sb.AppendLine(@"
with sub as (
select ROW_NUMBER()over(partition by sup.supplierid,d.styleid,b.x_price,b.s_price order by sure_date desc)number,sup.supplierid,sup.s_name,d.styleid,a.sure_date,b.x_price,b.s_price  from u_indepot a 
left join u_indepotsub b on a.id=b.code
left join b_supplier sup on a.supplier_id=sup.id
left join b_clothing c on b.clothing_id=c.id
left join b_style d on c.style_id=d.id
where d.id=@id and isnull(a.sure,0)>0
)select ROW_NUMBER()over(order by supplierid,styleid,x_price,s_price)xuhao, *from sub where number=1

");

			return sb.Query(new { id = p.Get("id").Value });
		}
    }
}
