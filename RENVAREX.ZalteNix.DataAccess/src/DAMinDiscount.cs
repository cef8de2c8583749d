/*
 * Lists price change documents with d_type = 3, one row per document, depot, style and color, with
 * their prices. Rows are limited to the depots and styles in #dpt and #sty, and optionally to a
 * date range on a chosen stage date and to a search text.
 */
using System;
using System.Linq;

using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
    /// <summary>
    /// 最低折扣报表
    /// </summary>
    public class DAMinDiscount:BaseBusiness
    {
        /// <summary>
        /// 获取主表数据源
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbArray GetMianTable(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            builder.AddPowerDepot(p);
            builder.AddPowerStyle(p);

            // Color rows are joined on both the document id and the depot, so each price stays
            // with the depot it was set for.
            builder.AppendLine(@"
select row_number() over(order by a.set_date desc,b.depotid,c.styleid) as system_xuhao,a.code,a.set_date,a.set_text,a.begdate,a.enddate,b.depotid,b.s_name as depot_name,c.styleid,c.s_name as style_name,d.colorid,d.colorname,color.j_price,color.x_price,color.discount,color.s_price,a.cr_date,Convert(varchar(10),a.chk_date,120)chk_date,Convert(varchar(10),a.sure_date,120)sure_date
from u_pricechangestytj a
inner join dbo.u_pricechangestytjdpt dpt on a.id=dpt.code
inner join dbo.u_pricechangestytjcolor color on a.id=color.code AND dpt.depot_id=color.depot_id
inner join dbo.b_depot b on dpt.depot_id=b.id
inner join dbo.b_style c on color.style_id=c.id
inner join dbo.b_color d on color.color_id=d.id
where a.d_type=3
and exists(select 1 from #dpt t1 where t1.id=dpt.depot_id)
and exists(select 1 from #sty t2 where t2.id=color.style_id)
");
            // states selects which date is compared with the range: 0 is the creation date, 1 the
            // check date and 2 the confirmation date. Any other value applies no date filter.
            if (p.Get("states").Value == "0")
            {
                builder.AppendLine("and a.cr_date between @begdate AND @enddate ");
            }
            else if (p.Get("states").Value == "1")
            {
                builder.AppendLine("and a.chk_date between @begdate AND @enddate ");
            }
            else if (p.Get("states").Value == "2")
            {
                builder.AppendLine("and a.sure_date between @begdate AND @enddate ");
            }

            // Only a non-empty text adds the LIKE tests on document code, depot code, depot name
            // and style code. The parameter is bound either way.
            if (p.Get("filter_text").Value != "")
            {
                builder.AppendLine(@"
and (a.code like '%'+@filter_text+'%' 
OR b.depotid like '%'+@filter_text+'%'
OR b.s_name like '%'+@filter_text+'%'
OR c.styleid like '%'+@filter_text+'%')
");
            }
            // Every filter must be appended before this line because each one extends the WHERE
            // clause. Grouping on every selected column merges identical rows produced by the
            // joins.
            builder.AppendLine(@" GROUP BY a.code,a.set_date,a.set_text,a.begdate,a.enddate,b.depotid,b.s_name,c.styleid,c.s_name,d.colorid,d.colorname,color.j_price,color.x_price,color.discount,color.s_price,a.cr_date,a.chk_date,a.sure_date
order by a.set_date desc
");
        
            return builder.Query(new { 
            begdate=p.Get("filter_begdate").Value, 
            enddate=p.Get("filter_enddate").Value ,
            filter_text=p.Get("filter_text").Value
            });
        }
    }
}
