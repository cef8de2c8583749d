/*
 * Builds the stored-value consumption detail report: member retail bills in a date range at the
 * stores in the user's scope, with member type, store and a comma list of sales staff per bill.
 * Rows go into the builder's report table through SELECT ... INTO @@temptable, and only the table
 * name is returned.
 */
using System;
using System.Globalization;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// 储值消费明细表
    /// </summary>
    public class DAVipBalanceConsumeReport
    {
        public string GetVipBalanceConsume(DbReport db,CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);

            // The SQL below joins #dpt, so the store scope is added before any SQL text. Agency
            // users get AddPowerDepot2, all others AddPowerDepot.
            if (p.UserType == EnumUserType.agency)
            {
                s.AddPowerDepot2(p);
            }
            else
            {
                s.AddPowerDepot(p);
            }

            s.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_emp')<>0 DROP TABLE #temp_emp
SELECT b.code,c.code AS empcode,c.name AS empname 
INTO #temp_emp
FROM u_retail a (NOLOCK) 
INNER JOIN u_retailemp b (NOLOCK) ON a.id = b.code
LEFT JOIN b_employe c (NOLOCK) ON c.id = b.emp_id
INNER JOIN #dpt t1 ON a.depot_id = t1.id");

            s.Sql.AppendLine(@"SELECT row_number() OVER(ORDER BY b.vipcode) AS system_xuhao,
d.code as viptype_code,d.name as viptype_name,b.vipcode,a.code as retail_code,e.depotid,
e.s_name AS depot_name,a.sure_date,a.znums,a.spsums,a.fcalcsums,a.vip_balance,a.vip_waysums,a.comment
,emp.empcode,emp.empname
INTO @@temptable
FROM dbo.u_retail a (NOLOCK)
INNER JOIN dbo.vip_user b (NOLOCK) ON a.vipuser_id=b.id
INNER JOIN dbo.vip_cardvip c (NOLOCK) ON b.vipcard_id= c.id
INNER JOIN dbo.vip_type d (NOLOCK) ON c.viptype_id=d.id
INNER JOIN dbo.b_depot e (NOLOCK) ON e.id=a.depot_id
LEFT JOIN (
    SELECT a.code,
    STUFF((SELECT ','+empcode FROM #temp_emp AS t1 WHERE t1.code = a.code for xml path('')),1,1,'') AS empcode,
    STUFF((SELECT ','+empname FROM #temp_emp AS t2 WHERE t2.code = a.code for xml path('')),1,1,'') AS empname
    FROM #temp_emp as a 
    GROUP BY a.code
) AS emp ON emp.code = a.id
INNER JOIN #dpt t1 ON a.depot_id = t1.id");

            // The last join has no WHERE after it, so each ' AND ...' fragment below extends its
            // ON condition, which for an INNER JOIN filters like a WHERE. A filter_attr5 of the
            // string True also requires the member's own store to be in #dpt.
            if (p.Get("filter_attr5").Value == "True")
            {
                s.Sql.AppendLine(" AND EXISTS(SELECT 1 FROM #dpt t1 WHERE b.depot_id=t1.id)");
            }
           
            if (p.Get("filter_isbalance").ToBool())
            {
                s.Sql.AppendLine(" AND ISNULL(vip_balance,0)!=0");
            }

            string filter_begdate = p.Get("filter_begdate").Value;
            string filter_enddate = p.Get("filter_enddate").Value;
            DateTime enddate;
            // An end value at midnight becomes the next day as yyyyMMdd and is compared with <, so
            // the whole end day is kept. An end value with a time of day, or one that does not
            // parse, uses the inclusive BETWEEN.
            bool endDayOnly = DateTime.TryParse(filter_enddate, out enddate) && enddate.TimeOfDay == TimeSpan.Zero;
            if (endDayOnly)
            {
                filter_enddate = enddate.AddDays(1).ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            }
            s.Sql.AppendLine(endDayOnly ? " AND a.sure_date >= @filter_begdate AND a.sure_date < @filter_enddate" : " AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate");

            string filter_text = p.Get("filter_text").Value;
            // A non-empty filter_text keeps members whose vipcode contains it anywhere.
            if (!string.IsNullOrEmpty(filter_text))
            {
                s.Sql.AppendLine(" AND b.vipcode like '%'+@filter_text+'%'");
            }

            s.Sql.AppendLine("ORDER BY b.vipcode");
            s.Execute(new { filter_begdate = filter_begdate, filter_enddate = filter_enddate, filter_text = filter_text });

            return s.TableName;
        }
    }
}
