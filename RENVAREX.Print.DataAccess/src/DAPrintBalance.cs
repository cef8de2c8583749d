/*
 * Copies one balance document, chosen by id, into three new tables named by the caller: the header
 * joined to its detail lines, the amount per payment method, and the document's employee. The
 * three statements run in order on the same db and share only the id.
 */
using Cloud.Public;

namespace RENVAREX.Print.DataAccess
{
    public class DAPrintBalance
    {
        /// <summary>
        /// Each statement uses SELECT INTO, so none of the three table names may already exist as a
        /// table. The names are placed into the SQL text by string.Format, while id and company are
        /// passed as parameters.
        /// </summary>
        public void GetPrintBalanceTable(DbBase db, string main_table, string skfs_table, string emp_table, string id, string company)
        {
            // Detail lines whose depot or member has no match are dropped by the inner joins.
            // Lines whose balance and waysums are both zero or null are left out. A member with no
            // vip_account row keeps null account columns.
            string sql = @"

SELECT @company AS company,a.code,a.set_date,a.set_text,a.cr_date,a.cr_name,a.chk_date,a.chk_name,a.chk_comment,a.sure_date,a.sure_name,a.sure_comment,a.comment,a.selltype,c.depotid,c.s_name AS depot_name,d.vipcode,d.name AS vipname,b.balance,b.waysums,b.comment AS sub_comment,e.balance AS account_amount,e.waysums AS account_money,h.name AS emp_name
into {0}
FROM dbo.vip_balance a
INNER JOIN dbo.vip_balancesub b ON a.id=b.code 
INNER JOIN dbo.b_depot c ON c.id=a.depot_id
INNER JOIN dbo.vip_user d ON d.id=b.vipuser_id
LEFT JOIN dbo.vip_account e ON e.vipuser_id=b.vipuser_id
LEFT JOIN dbo.b_employe h ON h.id = a.emp_id
WHERE a.id=@id and (isnull(b.balance,0)!=0 or isnull(b.waysums,0)!=0)

";

            db.Execute(string.Format(sql, main_table), new { id = id, company = company });

            // sky is the method name, two spaces, then the amount rounded to two places; for
            // example, Cash with 12.5 gives 'Cash  12.50'.
            sql = @" 
SELECT b.lookid,b.name,a.sums,b.name+'  '+CONVERT(VARCHAR(20),CAST(a.sums AS NUMERIC(18,2))) as sky 
into {0}
FROM dbo.vip_balanceskfs a
LEFT JOIN dbo.view_skfs b ON a.skfs_id = b.id
WHERE a.code = @id
ORDER BY b.lookid";

            db.Execute(string.Format(sql, skfs_table), new { id = id });

            sql = @" 
SELECT b.code,b.name,b.code+'  '+b.name as emp 
INTO {0}
FROM dbo.vip_balance a   
INNER  JOIN dbo.b_employe b ON a.emp_id=b.id
WHERE a.id=@id
ORDER BY b.code";

            db.Execute(string.Format(sql, emp_table), new { id = id });
        }
    }
}
