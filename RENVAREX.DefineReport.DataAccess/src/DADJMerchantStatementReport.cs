/*
 * Builds a per-merchant deposit statement and lists one merchant's deposit vouchers, both limited
 * to d_type 1 with sure above zero. GetReportData sums voucher lines into #merch_dj for the
 * merchants in #jms, then adds merchant names, ordered by merchantid. GetSubReportData covers the
 * same date range for a single merchant.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    public class DADJMerchantStatementReport
    {
        public DbArray GetReportData(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity sqa = new SqlBuilderEntity(db);
            // Defines the #jms merchant scope that the deposit query joins on.
            sqa.AddPowerMerchant(p);
            // qcdj is the net yfsums minus yssums before the begin date, and djyf and djys are the
            // in-range sums. qmdj is net through the end date. Example: qcdj 100, djyf 50 and djys
            // 20 give qmdj 130 and wssums 30, with wfsums null. When djyf equals djys, both wssums
            // and wfsums are null.
            sqa.AppendLine(@"--计算订金
IF OBJECT_ID('tempdb..#merch_dj')<>0 DROP TABLE #merch_dj;
SELECT a.merchant_id,SUM(CASE WHEN a.sure_date<@filter_begdate THEN ISNULL(b.yfsums,0)-ISNULL(b.yssums,0) END) AS qcdj,
	SUM(CASE WHEN a.sure_date BETWEEN @filter_begdate AND @filter_enddate THEN ISNULL(b.yfsums,0) END) AS djyf,
	SUM(CASE WHEN a.sure_date BETWEEN @filter_begdate AND @filter_enddate THEN ISNULL(b.yssums,0) END) AS djys,
	SUM(ISNULL(b.yfsums,0)-ISNULL(b.yssums,0)) AS qmdj
INTO #merch_dj
FROM dbo.view_u_certmch a
INNER JOIN dbo.view_u_certsub b ON a.id=b.code
INNER JOIN #jms c ON c.id = a.merchant_id
WHERE a.d_type=1 AND a.sure>0
    and a.sure_date <= @filter_enddate
GROUP BY a.merchant_id;

SELECT a.merchant_id,b.merchantid,b.s_name AS merchant_name,a.qcdj,a.djyf,a.djys,a.qmdj
,CASE WHEN ISNULL(a.djyf,0)>ISNULL(a.djys,0) THEN ISNULL(a.djyf,0)-ISNULL(a.djys,0) END AS wssums
,CASE WHEN ISNULL(a.djys,0)>ISNULL(a.djyf,0) THEN ISNULL(a.djys,0)-ISNULL(a.djyf,0) END  AS wfsums
FROM #merch_dj a
INNER JOIN dbo.view_b_merchant b ON a.merchant_id=b.id
order by b.merchantid");
            // The begin and end dates bind to @filter_begdate and @filter_enddate. Both are also
            // used in the #merch_dj step.
            return sqa.Query(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });
        }
        public DbArray GetSubReportData(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity sqa = new SqlBuilderEntity(db);
            // Lists the deposit vouchers of one merchant in date order, using the same d_type and
            // sure conditions as the summary.
            sqa.AppendLine(@"--订金凭证
SELECT a.id,CONVERT(DATE,a.sure_date) AS sure_date,a.bill,a.set_date,a.set_fktype,a.account_name,b.st_km_name,b.st_zy,b.yfsums,b.yssums,a.code,a.sure_name,a.sure_date as sure_datetime,b.comment
FROM dbo.view_u_certmch a
INNER JOIN dbo.view_u_certsub b ON a.id=b.code
WHERE a.merchant_id=@filter_merchant_id
	AND a.sure_date between @filter_begdate and @filter_enddate
	AND a.d_type=1 and a.sure>0
order by a.sure_date");
            return sqa.Query(new { filter_merchant_id=p.Get("filter_merchant_id").Value, filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });
        }
    }
}
