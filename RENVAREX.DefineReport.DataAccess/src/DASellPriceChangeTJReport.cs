/*
 * Lists the style prices with d_type=2 that are in effect at the moment the query runs, where
 * GETDATE() falls between begdate and enddate. Rows are limited to stores in #dpt and styles in
 * #sty, and are numbered newest set_date first. The method returns the table name itself, not a
 * FROM fragment.
 */
using Cloud.Public;
using Cloud.Public.Entity;
namespace RENVAREX.DefineReport.DataAccess
{
    public class DASellPriceChangeTJReport
    {
        public string QueryInfo(DbReport db, CloudParamEntity p)
        {
            var t = new SqlBuilderEntity(db);
            t.AddPowerDepot(p);
            t.AddPowerStyle(p);
            t.AppendLine(@"SELECT ROW_NUMBER() OVER(ORDER BY d.set_date DESC) AS system_xuhao,d.code,d.set_date,d.set_text,a.begdate,a.enddate,b.depotid,b.s_name AS depot_name,c.styleid,c.s_name as style_name,a.j_price,a.x_price,a.discount,a.s_price
INTO @@temptable
FROM s_followpricesty a
INNER JOIN dbo.b_depot b ON a.depot_id=b.id
INNER JOIN dbo.b_style c ON a.style_id=c.id
INNER JOIN dbo.u_pricechangestytj d ON d.id=a.code
WHERE a.d_type=2
AND GETDATE() BETWEEN a.begdate AND a.enddate
AND EXISTS(SELECT 1 FROM #dpt t1 WHERE t1.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty t2 WHERE t2.id=a.style_id)
ORDER BY d.set_date DESC");
            // Nothing is bound because the statement has no @ parameters.
            t.Execute((object)null);
            return t.TableName;
        }
    }
}
