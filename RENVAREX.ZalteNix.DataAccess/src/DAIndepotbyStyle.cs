/*
 * Reads one inbound plan document by id and returns its lines summarized per style and price, with
 * the document code, supplier and depot on each row.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
   public class DAIndepotbyStyle
    {
        /// <summary>
        /// 获取表头数据源
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id">单据编号</param>
        /// <returns></returns>
        public DbArray GetIndepotbyStyle(DbBase db, string id)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // The inner query groups lines by style, list price, settlement price and discount, so
            // one style at two prices yields two rows. spsums sums s_price * nums per group.
            builder.AppendLine(@"
select row_number()over(order by a.id)xuhao, a.code,sub.*,b.supplierid,b.s_name supplier_name,c.depotid,c.s_name depot_name ,sub.styleid,sub.stylename
from u_indepotplan a 
left join
(
 select  a.id,SUM(nums)nums,sub.x_price,sub.s_price,discount,SUM(sub.s_price*nums) spsums,d.styleid,d.s_name stylename
 from u_indepotplan a left join u_indepotplansub sub on a.id=sub.code
 left join b_clothing c on sub.clothing_id=c.id  
 left join b_style d on c.style_id=d.id
 where a.id=@id
 group by a.id,sub.x_price,s_price,discount,d.styleid,d.s_name 
) sub on a.id=sub.id
left join b_supplier b on a.supplier_id=b.id
left join b_depot c on a.depot_id=c.id
where a.id=@id
");

            return builder.Query(new { id = id });
        }
    }
}
