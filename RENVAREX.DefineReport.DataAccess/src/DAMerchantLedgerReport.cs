/*
 * Builds one SQL batch for a daily merchant ledger. It sums the records of merchants listed in
 * #jms, leaving out formtype 10, per merchant and sure_date2 into #temp1. It then writes each day
 * in the filter range to @@temptable with its opening, period and closing balance. Execute binds
 * both dates, and the method returns sql.TableName.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    public class DAMerchantLedgerReport
    {
        /// <summary>
        /// 查询日常账目直查表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string QueryReport(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.AddPowerMerchant(p);

            //报表查询语句
            sql.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#temp1') <> 0 DROP TABLE #temp1;
SELECT a.merchant_id,a.sure_date2 AS sure_date,
SUM(ISNULL(a.qh_sums,0)) AS qh_sums,
SUM(ISNULL(a.fc_sums,0)) AS fc_sums,
SUM(ISNULL(a.sp_sums,0)) AS sp_sums,
SUM(CASE WHEN ISNULL(a.ov_sure,0) = 0 THEN 0 ELSE ISNULL(a.fc_sums,0)-ISNULL(a.th_sums,0)+ISNULL(a.kq_sums,0)+ISNULL(a.yf_sums,0)-ISNULL(a.ys_sums,0) end) AS ov_sums,
SUM(ISNULL(a.th_sums,0)) AS th_sums,
SUM(ISNULL(a.kq_sums,0)) AS kq_sums,
SUM(ISNULL(a.yf_sums,0)) AS yf_sums,
SUM(ISNULL(a.ys_sums,0)) AS ys_sums,
SUM(ISNULL(a.fc_sums,0)-ISNULL(a.th_sums,0)+ISNULL(a.kq_sums,0)+ISNULL(a.yf_sums,0)-ISNULL(a.ys_sums,0)) AS bq_sums
INTO #temp1
FROM view_merchant_account_records AS a (NOLOCK)
INNER JOIN #jms AS c ON c.id=a.merchant_id
WHERE a.sure_date <= @filter_enddate
AND a.formtype != 10
GROUP BY a.merchant_id,a.sure_date2;

SELECT ROW_NUMBER() OVER(ORDER BY b.merchantid,a.sure_date) AS system_xuhao,b.merchantid,b.s_name,a.sure_date,b.helpid,a.qh_sums AS qh_sums,a.fc_sums AS fc_sums,a.sp_sums AS sp_sums,a.ov_sums AS ov_sums,a.th_sums AS th_sums,a.kq_sums AS kq_sums,a.yf_sums AS yf_sums,a.ys_sums AS ys_sums,ISNULL((SELECT SUM(t1.bq_sums) FROM #temp1 t1 WHERE t1.merchant_id=a.merchant_id AND CONVERT(DATETIME,t1.sure_date)<CONVERT(DATETIME,a.sure_date)),0) AS qc_sums,ISNULL(a.bq_sums,0) AS bq_sums,ISNULL(a.bq_sums,0)+ISNULL((SELECT SUM(t1.bq_sums) FROM #temp1 t1 WHERE t1.merchant_id=a.merchant_id AND CONVERT(DATETIME,t1.sure_date)<CONVERT(DATETIME,a.sure_date)),0) AS qm_sums
INTO @@temptable
FROM #temp1 a
INNER JOIN dbo.b_merchant b (NOLOCK) ON a.merchant_id=b.id
WHERE a.sure_date BETWEEN @filter_begdate AND @filter_enddate
ORDER BY b.merchantid,b.s_name,a.sure_date;");

            //执行参数
            sql.Execute(new
            {
                filter_enddate = p.Get("filter_enddate").Value,
                filter_begdate = p.Get("filter_begdate").Value
            });

            //返回临时表
            return sql.TableName;
        }
    }
}
