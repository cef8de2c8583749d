/*
 * Lists price-follow rows in s_followpricestyc with d_type 1, with no date window. The rows are
 * joined to depot, style, colour and the u_retailpricefollow header, limited to depots in #dpt and
 * styles in #sty, and numbered newest set_date first INTO @@temptable. QueryInfo returns the table
 * name.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    public class DARetailPriceFollowReport
    {
        public string QueryInfo(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity qs = new SqlBuilderEntity(db);
            qs.AddPowerDepot(p);

            qs.AddPowerStyle(p);

            qs.AppendLine(@"SELECT ROW_NUMBER() OVER(ORDER BY e.set_date DESC) AS system_xuhao,e.code,e.set_text,e.set_date,b.depotid,b.s_name AS depot_name,c.styleid,c.s_name AS style_name,d.colorid,d.colorname AS color_name,a.j_price,a.x_price,a.discount,a.s_price
INTO @@temptable
FROM s_followpricestyc a (NOLOCK)
INNER JOIN dbo.b_depot b (NOLOCK) ON a.depot_id=b.id
INNER JOIN dbo.b_style c (NOLOCK) ON a.style_id=c.id
INNER JOIN dbo.b_color d (NOLOCK) ON a.color_id=d.id
INNER JOIN dbo.u_retailpricefollow e (NOLOCK) ON a.code=e.id
WHERE a.d_type=1
AND EXISTS(SELECT 1 FROM #dpt t1 WHERE t1.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty t2 WHERE t2.id=a.style_id)
ORDER BY e.set_date DESC");


            qs.Execute();

            return qs.TableName;
        }

    }
}
