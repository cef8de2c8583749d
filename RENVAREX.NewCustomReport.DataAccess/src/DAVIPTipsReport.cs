/*
 * Builds one SQL batch that selects member rows into a result table, using one of three filters:
 * points, upcoming birthday or no recent purchase. Rows are limited to the depots in #data_dpt.
 * The batch runs with a depot_id parameter, and the method returns the builder's table name, not
 * the rows.
 */
using System;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.NewCustomReport.DataAccess
{
    /// <summary>
    /// 会员查询
    /// </summary>
    public class DAVIPTipsReport
    {
         /// <summary>
         /// typename picks the filter and value is its threshold: points for the first case, days
         /// for the other two. If typename matches none of them, only #data_dpt is built.
         /// </summary>
         public string QueryReport(DbReport db, CloudParamEntity p, string typename,int value)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);   

            // The chain-merchant SQL reads #dpt, so it has to come after AddPowerDepot.
            if (p.UserType == EnumUserType.CHAIN_MERCHANT)
            {
                sb.AddPowerDepot(p);
                sb.Sql.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#data_dpt')<>0 DROP TABLE #data_dpt;
select id as id into #data_dpt from #dpt;
"));
            }
            else
            {
                // Other users are scoped to the single depot passed as @depot_id when Execute
                // runs.
                sb.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#data_dpt')<>0 DROP TABLE #data_dpt;
select @depot_id as id into #data_dpt;
");
            }

            // vip_account is left-joined, but the filter on d.centum drops members with no account
            // row, since a NULL never passes >=.
            if (typename.Equals("超积分顾客"))
            {
                sb.Sql.AppendLine(string.Format(@"
select a.lastbuydate,a.mobtel,a.vipcode,b.code as cardcode,c.name as cardtype,
a.name,a.st_sex,d.centum,(d.balance+d.waysums) as balance,a.st_birthday
into @@temptable 
from vip_user a 
left join vip_type c on a.viptype_id=c.id
left join vip_cardvip b on a.vipcard_id=b.id and a.viptype_id=b.viptype_id
left join vip_account d on a.id=d.vipuser_id
where d.centum>={0}
AND EXISTS(select 1 from #data_dpt aa where aa.id=a.depot_id)
", value));
            }
            else if (typename.Equals("临近生日顾客"))
            {
                // st_birthday is moved to its next anniversary (today or later), so members whose
                // birthday falls within the next value days match regardless of birth year.
                sb.Sql.AppendLine(string.Format(@"
select a.lastbuydate,a.mobtel,a.vipcode,b.code as cardcode,c.name as cardtype,
a.name,a.st_sex,d.centum,(d.balance+d.waysums) as balance,a.st_birthday
into @@temptable 
from vip_user a 
left join vip_type c on a.viptype_id=c.id
left join vip_cardvip b on a.vipcard_id=b.id and a.viptype_id=b.viptype_id
left join vip_account d on a.id=d.vipuser_id
where DATEDIFF(day,CAST(getdate() AS date),DATEADD(year,DATEDIFF(year,a.st_birthday,getdate())+CASE WHEN DATEADD(year,DATEDIFF(year,a.st_birthday,getdate()),a.st_birthday)<CAST(getdate() AS date) THEN 1 ELSE 0 END,a.st_birthday)) between 0 and {0}
AND EXISTS(select 1 from #data_dpt aa where aa.id=a.depot_id)
", value));
            }
            else if (typename.Equals("未消费顾客"))
            {
                // With value 30, a member matches if no retail row with sure>0 has a sure_date in
                // the last 30 days up to now.
                sb.Sql.AppendLine(string.Format(@"
select a.lastbuydate,a.mobtel,a.vipcode,b.code as cardcode,c.name as cardtype,
a.name,a.st_sex,d.centum,(d.balance+d.waysums) as balance,a.st_birthday
into @@temptable 
from vip_user a 
left join vip_type c on a.viptype_id=c.id
left join vip_cardvip b on a.vipcard_id=b.id and a.viptype_id=b.viptype_id
left join vip_account d on a.id=d.vipuser_id
where not exists(select 1 from u_retail dd(nolock) where dd.sure>0 and dd.vipuser_id=a.id and dd.sure_date between DATEADD(day,-1*{0},getdate()) and getdate())
AND EXISTS(select 1 from #data_dpt aa where aa.id=a.depot_id)
", value));
            }

            sb.Execute(new
            {
                depot_id = p.Depot_Id,
            });

            // Callers read the results from this table.
            return sb.TableName;
        }
    }
}
