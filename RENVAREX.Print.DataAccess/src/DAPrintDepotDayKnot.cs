/*
 * Builds a day-end summary for one depot in three new tables named by the caller. The first holds
 * totals of today's confirmed retail sales, the second the amount per payment method, and the
 * third the same amounts split by confirming user. All three queries apply the same date window,
 * depot and sure filter.
 */
using Cloud.Public;

namespace RENVAREX.Print.DataAccess
{
    public class DAPrintDepotDayKnot
    {
        public void GetPrintDepotReceipt(DbBase db, string main_table, string skfs_table, string skfs_table2, CloudParamEntity p, string company)
        {
            // The window starts at midnight, because style 126 cut to ten characters keeps only
            // the date, and ends at the current time. With no matching sales, GROUP BY returns no
            // rows, so the table is created empty.
            string sql = @"
SELECT  @company AS company ,b.id,b.depotid,COUNT(DISTINCT a.id) AS number,SUM(a.znums) AS znums,SUM(a.spsums) AS spsums,SUM(a.xpsums) AS xpsums,
SUM(a.jcsums) AS jcsums,SUM(a.jpsums) AS jpsums,b.s_name AS depot_name,b.st_phone,b.st_area,@user_id as user_id,@user_name as user_name
INTO {0}
FROM dbo.u_retail a (NOLOCK)
INNER JOIN dbo.b_depot b ON a.depot_id = b.id
WHERE a.sure_date BETWEEN CONVERT(VARCHAR(10),GETDATE(),126) AND GETDATE()
AND a.depot_id=@depot_id AND a.sure > 0
GROUP BY b.id,b.depotid,b.s_name,b.st_phone,b.st_area
";
            // The user id and name from p are repeated on every summary row.
            db.Execute(string.Format(sql, main_table), new { depot_id = p.Depot_Id, user_id = p.UserId, user_name = p.UserName, company = company });

            sql = @"SELECT c.lookid,c.name,SUM(b.sums) AS sums,c.name+'  '+CONVERT(VARCHAR(20),CAST(SUM(b.sums) AS NUMERIC(18,2))) as sky 
INTO {0}
FROM dbo.u_retail a
INNER JOIN u_retailskfs  b ON a.id=b.code
INNER JOIN dbo.b_looksub c ON b.skfs_id=c.id
WHERE a.sure_date BETWEEN CONVERT(VARCHAR(10),GETDATE(),126) AND GETDATE()
AND a.depot_id=@depot_id AND a.sure > 0
GROUP BY c.lookid,c.name
order by c.lookid,c.name
";
            db.Execute(string.Format(sql, skfs_table), new { depot_id = p.Depot_Id });

            // Grouping also by sure_user and sure_name gives one row per confirming user and
            // payment method.
            sql = @"SELECT a.sure_user,a.sure_name,c.lookid,c.name,SUM(b.sums) AS sums,c.name+'  '+CONVERT(VARCHAR(20),CAST(SUM(b.sums) AS NUMERIC(18,2))) as sky 
INTO {0}
FROM dbo.u_retail a (NOLOCK)
INNER JOIN u_retailskfs  b (NOLOCK) ON a.id=b.code
INNER JOIN dbo.b_looksub c ON b.skfs_id=c.id
WHERE a.sure_date BETWEEN CONVERT(VARCHAR(10),GETDATE(),126) AND GETDATE()
AND a.depot_id=@depot_id AND a.sure > 0
GROUP BY a.sure_user,a.sure_name,c.lookid,c.name
order by a.sure_user,a.sure_name,c.lookid,c.name";
            db.Execute(string.Format(sql, skfs_table2), new { depot_id = p.Depot_Id });
        }
    }
}
