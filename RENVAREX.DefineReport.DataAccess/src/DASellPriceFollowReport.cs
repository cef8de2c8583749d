/*
 * Lists the d_type=1 style prices with their u_sellpricefollow document, limited to stores in #dpt
 * and styles in #sty and numbered newest set_date first. No date window is applied, so entries are
 * listed whatever their validity period. The table name itself is returned.
 */
using Cloud.Public;
using Cloud.Public.Entity;
namespace RENVAREX.DefineReport.DataAccess
{
    public class DASellPriceFollowReport
    {
        public string QueryInfo(DbReport db, CloudParamEntity p)
        {
            var t = new SqlBuilderEntity(db);
            t.AddPowerDepot(p);
            t.AddPowerStyle(p);
            t.AppendLine(@"SELECT ROW_NUMBER() OVER(ORDER BY d.set_date DESC) AS system_xuhao,d.code,d.set_text,d.set_date,b.depotid,b.s_name AS depot_name,c.styleid,c.s_name as style_name,a.j_price,a.x_price,a.discount,a.s_price
INTO @@temptable
FROM s_followpricesty a
INNER JOIN dbo.b_depot b ON a.depot_id=b.id
INNER JOIN dbo.b_style c ON a.style_id=c.id
INNER JOIN u_sellpricefollow d ON a.code=d.id
WHERE a.d_type=1
AND EXISTS(SELECT 1 FROM #dpt t1 WHERE t1.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty t2 WHERE t2.id=a.style_id)
ORDER BY d.set_date DESC");
            // The statement has no @ parameters, so null is passed.
            t.Execute((object)null);
            return t.TableName;
        }
    }
}
