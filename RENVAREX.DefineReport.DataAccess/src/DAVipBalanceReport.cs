/*
 * Builds the member prepaid analysis report. For each member and store it gives the position
 * before filter_begdate, the recharges and use from then up to filter_enddate, and the closing
 * position. Account records are pivoted into #temp by form type and period, combined into final
 * columns written to the builder's report table through @@temptable, and the table name is
 * returned.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// 会员预存经营分析表
    /// </summary>
    public class DAVipBalanceReport
    {
        /// <summary>
        /// qc_balance adds the three pre-period sums as stored, bq_balance adds period recharge and
        /// reverse sums, and bq_use_balance is the period use sum negated. qm_balance is qc_balance
        /// + bq_balance - bq_use_balance. With qc 100, bq 50 and a raw use sum of -30,
        /// bq_use_balance is 30 and qm_balance is 120. The waysums columns follow the same steps.
        /// </summary>
        public string GetVipBalance(DbReport db,CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);
            // sub keeps formtype 0, 10, 11 and 12 records of members whose home store is in #dpt,
            // cutting sure_date to its first ten characters in style 126 for the end comparison.
            // Type 10 feeds the cz columns, 11 the ref columns, and 0 and 12 the use columns. Each
            // is split into qc (before filter_begdate) and bq (from it on). A SUM with no matching
            // record gives NULL, which the ISNULLs later turn into 0.
            s.Sql.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#temp')<>0 DROP TABLE #temp;
WITH sub AS
(
SELECT a.formtype,d.code AS viptype_code,d.name AS viptype_name,b.vipcode,b.name AS vipname,b.mobtel,e.depotid,e.s_name AS depot_name,a.sure_date,a.balance,a.waysums
FROM dbo.vip_account_records a (NOLOCK)
LEFT JOIN dbo.vip_user b (NOLOCK) ON a.vipuser_id=b.id
LEFT JOIN dbo.vip_cardvip c (NOLOCK) ON b.vipcard_id=c.id
LEFT JOIN dbo.vip_type d (NOLOCK) ON c.viptype_id=d.id
LEFT JOIN dbo.b_depot e (NOLOCK) on e.id=b.depot_id
WHERE CONVERT(VARCHAR(10),a.sure_date,126)<=@filter_enddate 
AND a.formtype IN ('0','10','11','12')
AND EXISTS(SELECT 1 FROM #dpt t1 WHERE b.depot_id=t1.id) 
)
SELECT viptype_code,viptype_name,vipcode,vipname,mobtel,depotid,a.depot_name,
    SUM(CASE WHEN a.formtype IN(10) AND a.sure_date < @filter_begdate THEN a.balance END) AS qc_cz_balance,
	SUM(CASE WHEN a.formtype IN(10) AND a.sure_date < @filter_begdate THEN a.waysums END) AS qc_cz_waysums,
	SUM(CASE WHEN a.formtype IN(11) AND a.sure_date < @filter_begdate THEN a.balance END) AS qc_ref_balance,
	SUM(CASE WHEN a.formtype IN(11) AND a.sure_date < @filter_begdate THEN a.waysums END) AS qc_ref_waysums,
	SUM(CASE WHEN a.formtype IN(0,12) AND a.sure_date < @filter_begdate THEN a.balance END) AS qc_use_balance,
	SUM(CASE WHEN a.formtype IN(0,12) AND a.sure_date < @filter_begdate THEN a.waysums END) AS qc_use_waysums,
	                                                 
	SUM(CASE WHEN a.formtype IN(10) AND a.sure_date >=@filter_begdate THEN a.balance END) AS bq_cz_balance,
	SUM(CASE WHEN a.formtype IN(10) AND a.sure_date >=@filter_begdate THEN a.waysums END) AS bq_cz_waysums,
	SUM(CASE WHEN a.formtype IN(11) AND a.sure_date >=@filter_begdate THEN a.balance END) AS bq_ref_balance,
	SUM(CASE WHEN a.formtype IN(11) AND a.sure_date >=@filter_begdate THEN a.waysums END) AS bq_ref_waysums,
	SUM(CASE WHEN a.formtype IN(0,12) AND a.sure_date >=@filter_begdate THEN a.balance END) AS bq_use_balance,
	SUM(CASE WHEN a.formtype IN(0,12) AND a.sure_date >=@filter_begdate THEN a.waysums END) AS bq_use_waysums
INTO #temp
FROM sub a
GROUP BY viptype_code,viptype_name,vipcode,vipname,mobtel,depotid,a.depot_name

SELECT row_number() OVER(ORDER BY a.vipcode,depotid) AS system_xuhao,viptype_code,viptype_name,vipcode,vipname,mobtel,depotid,a.depot_name,qc_balance,qc_waysums,bq_balance,bq_waysums,a.bq_use_balance,a.bq_use_waysums
,a.qc_balance+a.bq_balance-a.bq_use_balance AS qm_balance,a.qc_waysums+a.bq_waysums-a.bq_use_waysums AS qm_waysums 
INTO @@temptable
FROM
(
SELECT viptype_code,viptype_name,vipcode,vipname,mobtel,depotid,a.depot_name,
ISNULL(qc_cz_balance,0)+ISNULL(qc_ref_balance,0)+ISNULL(qc_use_balance,0) AS qc_balance,
ISNULL(qc_cz_waysums,0)+ISNULL(qc_ref_waysums,0)+ISNULL(qc_use_waysums,0) AS qc_waysums,
ISNULL(bq_cz_balance,0)+ISNULL(bq_ref_balance,0) AS bq_balance,
ISNULL(bq_cz_waysums,0)+ISNULL(bq_ref_waysums,0) AS bq_waysums,
-ISNULL(bq_use_balance,0) AS bq_use_balance,
-ISNULL(bq_use_waysums,0) AS bq_use_waysums
FROM #temp a
) a
where 1=1");

            // A non-empty filter_text keeps members whose vipcode contains it, added to the outer
            // query's WHERE 1=1.
            string filter_text = p.Get("filter_text").Value;
            if(!string.IsNullOrEmpty(filter_text))
            {
                s.Sql.AppendLine(" AND a.vipcode like '%'+@filter_text+'%'");
            }

            s.Sql.AppendLine("ORDER BY a.vipcode,depotid");
            s.Execute(new { filter_enddate = p.Get("filter_enddate").Value, filter_begdate = p.Get("filter_begdate").Value, filter_text = filter_text });

            return s.TableName;
        }
    }
}
