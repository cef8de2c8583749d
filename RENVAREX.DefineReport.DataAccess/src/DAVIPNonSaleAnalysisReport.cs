/*
 * Lists VIP members registered at permitted stores whose days since their last retail sale fall
 * between begday and endday. Each row carries the visit count, first and last sale dates and
 * totals, and the result goes into @@temptable. The store filter comes from AddPowerDepot2 for B
 * users and from AddPowerDepot otherwise, and the query reads it as #dpt.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// VIP会员未消费分析表数据访问层
    /// </summary>
    public class DAVIPNonSaleAnalysisReport
    {
        #region public string GetVIPNonSaleAnalysisReport(DbReport db, CloudParamEntity param)
        /// <summary>
        /// 获取
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetVIPNonSaleAnalysisReport(DbReport db, CloudParamEntity param)
        {
            var auto = new SqlBuilderEntity(db);
            if (param.UserType == EnumUserType.B)
            {
                auto.AddPowerDepot2(param);
            }
            else
            {
                auto.AddPowerDepot(param);
            }

            // The retail join is a LEFT JOIN over every u_retail row of the member, whatever its
            // sure value. A member with no sales keeps its row with retailsum 0 and NULL dates.
            // For that member, HAVING measures from 1990-01-01, so the member passes whenever that
            // day count lies within the range. Members whose store finds no depot row fail the
            // EXISTS and are dropped.
            auto.Append(@"
SELECT ROW_NUMBER () OVER(ORDER BY vipcard.code,depot.depotid) AS xuhao
      ,vipuser.name AS vipname
      ,vipuser.vipcard_id AS cardid
      ,vipcard.code AS cardcode
      ,CAST(vipuser.cr_date AS DATE) as cr_date
      ,vipuser.mobtel AS vipmobile
      ,vipuser.st_tzname 
      ,viptype.name AS viptypename
      ,depot.depotid
      ,depot.s_name AS depotname
      ,vipacc.centum
      ,e.name AS employe_name
      ,count(retail.id) AS retailsum
      ,CAST(min(retail.sure_date) AS date) AS minsale_date
      ,CAST(max(retail.sure_date) AS date) AS lastretaildate
      ,datediff(DAY, max(retail.sure_date),getdate ()) AS intervalday
      ,SUM(retail.znums)znums
	  ,SUM(retail.fcalcsums)fcalcsums
INTO @@temptable
FROM vip_user AS vipuser (NOLOCK)
LEFT JOIN u_retail AS retail (NOLOCK) ON retail.vipuser_id = vipuser.id
--AND retail.sure > 0
LEFT JOIN vip_cardvip AS vipcard (NOLOCK) ON vipcard.id = vipuser.vipcard_id
LEFT JOIN vip_type AS viptype (NOLOCK) ON viptype.id = vipuser.viptype_id
LEFT JOIN b_depot AS depot (NOLOCK) ON depot.id = vipuser.depot_id
LEFT JOIN dbo.b_employe(nolock) e ON vipuser.employe_id=e.id
LEFT JOIN vip_account AS vipacc (NOLOCK) ON vipacc.vipuser_id = vipuser.id
WHERE EXISTS(SELECT 1 FROM #dpt AS dpt WHERE dpt.id = depot.id)
GROUP BY vipuser.name,vipuser.vipcard_id,vipuser.cr_date,vipcard.code,vipuser.mobtel,e.name,viptype.name,depot.depotid,depot.s_name,vipacc.centum,vipuser.st_tzname 
HAVING datediff ( DAY, max ( ISNULL ( retail.sure_date, '1990-01-01' )), getdate ())
BETWEEN @begday AND @endday;");

            // begday and endday bound the HAVING range inclusively.
            auto.Execute(new
            {
                begday = param.Get("begday").Value,
                endday = param.Get("endday").Value
            });

            return auto.TableName;
        }
        #endregion
    }
}
