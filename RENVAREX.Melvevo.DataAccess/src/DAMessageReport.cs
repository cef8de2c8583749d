/*
 * Lists sms_message rows whose setdate lies between the two filter values inclusive, numbered by
 * setdate, with the member code and home depot found through the phone number.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using System.Data.SqlClient;

namespace RENVAREX.Melvevo.DataAccess
{
    public class DAMessageReport
    {
        public DbArray GetData(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);

            sb.Append(@"
SELECT 
ROW_NUMBER() OVER(ORDER BY a.setdate) AS xuhao
,a.msg,a.setdate,a.tel,a.crdate,
a.crname,b.vipcode,c.s_name 
FROM dbo.sms_message a  
LEFT JOIN dbo.vip_user b ON a.tel = b.mobtel
LEFT JOIN dbo.b_depot c ON c.id = b.depot_id
WHERE a.setdate BETWEEN @filter_began AND @filter_end");

            // A phone number shared by several members repeats the message once per member; a
            // number with no matching member leaves the code and depot null.
            return sb.Query(new { 
            filter_began= p.Get("filter_began").Value,
            filter_end = p.Get("filter_end").Value
            });
        }
    }
    }
