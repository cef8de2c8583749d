/*
 * Copies one deposit record, chosen by id, into a new table named by the caller. The record is
 * joined with its depot, payment method, employee and detail totals, using one SELECT INTO on the
 * given db.
 */
using System.Text;
using Cloud.Public;

namespace RENVAREX.Print.DataAccess
{
    public class DAPrintDepositReceipt
    {
        public void GetPrintPosit(DbBase db, string main_table, string id, string company)
        {
            StringBuilder sql = new StringBuilder();

            // The subquery totals this record's detail lines. sy_sums is sums minus su_sums minus
            // yt_sums, so 500 - 200 - 50 gives 350. It is null when the record has no detail
            // lines, because both sums are then null. A skfs_id without a view_skfs match yields
            // no row.
            sql.AppendLine(@"SELECT @company as company,a.code,b.s_name,a.st_name,a.st_phone,a.st_mobile,a.st_style,c.[name] skfs,
a.nums,a.xpsums,a.sums,a.set_date,a.get_date,a.st_address,a.comment,emp.name AS empname
                                        ,a.sums-sub.su_sums-sub.yt_sums sy_sums,sub.yt_sums
                                        into {0}
                                        FROM dbo.u_retaildj  a 
                                        LEFT JOIN(
                                        select a.id,SUM(b.yt_sums)yt_sums,SUM(b.su_sums) su_sums from  u_retaildj a left join u_retaildjsub b on a.id=b.code
								    WHERE a.id = @id
                                        group by a.id
                                        )sub on a.id=sub.id
                                        INNER JOIN dbo.b_depot b ON a.depot_id = b.id
                                        INNER JOIN dbo.view_skfs c ON a.skfs_id = c.id
                                        LEFT JOIN dbo.b_employe emp ON a.emp_id=emp.id
                                        WHERE a.id = @id");

            db.Execute(string.Format(sql.ToString(), main_table), new { id = id, company = company });
        }
    }
}
