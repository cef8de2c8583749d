/*
 * Builds a customer statement table from u_certmch bills and their u_certsub lines for customers
 * listed in #jms. It sums yfsums and yssums per group of bill and line attributes and returns the
 * name of the table it filled.
 */
using Cloud;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Report.DataAccess
{
    /// <summary>
    /// 客户对账
    /// </summary>
    public class DAMerchantCertReport
    {
        public string Insertdata_table(DbFactory db, CloudParamEntity p)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);

            // The query inner-joins #jms on merchant_id, so only customers present there appear.
            builder.AddPowerMerchant(p);

            // string.Format fills {0} with a status clause and {1} with the date column, both
            // chosen by filter_datetype. 0 gives "a.sure = 1" on chk_date, 1 gives "a.states = 2"
            // on sure_date, and any other value gives no status clause on cr_date. Any literal
            // brace added to this SQL must be doubled for string.Format. Rows sharing all GROUP BY
            // keys are summed, e.g. yfsums 100 and 50 give 150. The ORDER BY sorts by customer
            // code, then newest cr_date first.
            builder.AppendLine(string.Format(@"
SELECT a.code,a.bill,a.merchant_id,a.set_fktype,a.set_date,a.account_name,a.comment,
	   a.cr_date,a.cr_name,a.chk_date,a.chk_name,a.sure_date,a.sure_name,b.boxid,b.st_km_code,
	   b.st_km_name,b.st_zy,b.comment AS subcomment,c.merchantid AS merchant_code,c.s_name,
	   c.st_mchclassfy,c.st_mcharea,c.st_mchcommissioner,SUM(b.yfsums) AS yfsums,
	   SUM(b.yssums) AS yssums,e.depotid,e.s_name AS depot_name,MONTH(a.sure_date) month_day
INTO @@temptable
FROM dbo.u_certmch AS a (NOLOCK) 
LEFT JOIN dbo.u_certsub AS b (NOLOCK) ON a.id = b.code
INNER JOIN b_merchant (NOLOCK) c ON c.id = a.merchant_id
INNER JOIN #jms AS jms ON jms.id = a.merchant_id
LEFT JOIN dbo.u_certdpt AS d (NOLOCK) ON a.cz_id = d.id
LEFT JOIN dbo.b_depot AS e (NOLOCK) ON b.depot_id = e.id
WHERE 1 = 1
      {0}
      AND a.{1} BETWEEN @filter_begdate AND @filter_enddate
GROUP BY a.code,a.bill,a.merchant_id,a.set_fktype,a.set_date,a.account_name,a.comment,
a.cr_date,a.cr_name,a.chk_date,a.chk_name,a.sure_date,a.sure_name,b.boxid,
b.st_km_code,b.st_km_name,b.st_zy,b.comment,c.merchantid,c.s_name,
c.st_mchclassfy,c.st_mcharea,c.st_mchcommissioner,e.depotid,e.s_name
ORDER BY c.merchantid,a.cr_date DESC;", p.Get("filter_datetype").AsInt32 == 0 ? "AND a.sure = 1" : p.Get("filter_datetype").AsInt32 == 1 ? "AND a.states = 2" : p.Get("filter_datetype").AsInt32 == 2 ? "" : ""
            , p.Get("filter_datetype").AsInt32 == 0 ? "chk_date" : p.Get("filter_datetype").AsInt32 == 1 ? "sure_date" : "cr_date"));

            builder.Execute(new { 
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });

            // The query writes INTO @@temptable rather than a caller-supplied name, so callers get
            // the result table's name from builder.TableName.
            return builder.TableName;
        }
    }
}
