/*
 * Builds a member points ledger for members in the user's permitted depots: points held before the
 * period, in-period movements split into sales, adjustments, returns, deductions, redemptions and
 * coupon exchanges, and a closing balance. One SQL batch is assembled in a builder, run once with
 * the date and search parameters, and the builder's table name is returned.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.DefineReport.DataAccess
{
    public class DAJxcCentumReport
    {
        /// <summary>
        /// Returns a table name, not rows; the caller reads the report from that table after
        /// Execute has run.
        /// </summary>
        public string GetReport(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // The batch joins #dpt to limit members by their home depot, so one of these calls
            // always comes before the SQL text; which one depends on whether the user is a
            // department user.
            if (p.UserType == EnumUserType.DptUser)
            {
                sql.AddDptUserDepot(p);
            }
            else
            {
                sql.AddPowerDepot(p);
            }
            // BETWEEN includes both ends, so a record dated exactly on @filter_enddate still
            // counts in the period.
            sql.AppendLine(@"IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp
SELECT a.formtype,a.bill_id,a.vipuser_id,a.centum
INTO #temp
FROM vip_account_records a
LEFT JOIN dbo.vip_user b ON a.vipuser_id = b.id
INNER JOIN #dpt c ON c.id = b.depot_id
WHERE a.sure_date BETWEEN @filter_begdate and @filter_enddate");
            // The search clause is added to the period query only when the parameter is present,
            // but the opening-balance query below always carries it.
            if (p.CheckParameter("filter_screen"))
            {
                sql.AppendLine("AND (b.vipcode like '%' + @filter_screen + '%' OR b.mobtel like '%' + @filter_screen + '%')");
            }
            // Each INSERT fills only its own column and leaves the rest NULL, so one member can
            // have several rows here; the final GROUP BY folds them into one line and ISNULL
            // treats gaps as zero. Outflow columns keep their negative sign, so qm_jf is a plain
            // sum: opening 100, sales in 50 and deduction -30 give 120. Rows with an empty vipcode
            // or with every figure zero are dropped.
            sql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_data') <> 0 DROP TABLE #temp_data
CREATE TABLE #temp_data
(
    vipuser_id BIGINT,
    qc_jf NUMERIC(18, 6),
    bq_in_xsjf NUMERIC(18, 6),
    bq_in_tzjf NUMERIC(18, 6),
    bq_out_xsjf NUMERIC(18, 6),
    bq_out_tzjf NUMERIC(18, 6),
    bq_out_dkjf NUMERIC(18, 6),
    bq_out_hgjf NUMERIC(18, 6),
    bq_out_hqjf NUMERIC(18, 6)
)

--期初积分 qc_jf
INSERT INTO #temp_data(vipuser_id,qc_jf)
SELECT a.vipuser_id, SUM(a.centum) AS qc_jf
FROM dbo.vip_account_records a
LEFT JOIN dbo.vip_user b ON a.vipuser_id = b.id
INNER JOIN #dpt c ON c.id = b.depot_id
WHERE a.sure_date < @filter_begdate 
AND (b.vipcode like '%' + @filter_screen + '%' OR b.mobtel like '%' + @filter_screen + '%')
GROUP BY a.vipuser_id

--本期积分销售(入) bq_in_xsjf
INSERT INTO #temp_data(vipuser_id,bq_in_xsjf)
SELECT a.vipuser_id, SUM(a.centum) AS bq_in_xsjf
FROM #temp a
WHERE a.formtype IN (0, 12) AND a.centum > 0
GROUP BY a.vipuser_id

--本期积分调整(入) bq_in_tzjf
INSERT INTO #temp_data(vipuser_id,bq_in_tzjf)
SELECT a.vipuser_id, SUM(a.centum) AS bq_in_tzjf
FROM #temp a
INNER JOIN dbo.vip_jfchange b ON a.bill_id = b.id
WHERE a.formtype = 1 AND(a.centum > 0 OR(a.centum < 0 AND b.selltype != '积分抵扣' AND b.selltype != '积分换购' AND b.selltype != '积分换券'))
GROUP BY a.vipuser_id

--本期积分退货(出)
INSERT INTO #temp_data(vipuser_id,bq_out_xsjf)
SELECT a.vipuser_id, SUM(a.centum) AS bq_out_xsjf
FROM #temp a
WHERE a.formtype IN (0, 12) AND a.centum < 0
GROUP BY a.vipuser_id

--本期积分抵扣(出)
INSERT INTO #temp_data(vipuser_id,bq_out_dkjf)
SELECT a.vipuser_id, SUM(a.centum) AS bq_out_dkjf
FROM #temp a
INNER JOIN dbo.vip_jfchange b ON a.bill_id = b.id
WHERE a.formtype = 1 AND a.centum < 0 AND b.selltype = '积分抵扣'
GROUP BY a.vipuser_id

--本期积分换购(出)
INSERT INTO #temp_data(vipuser_id,bq_out_hgjf)
SELECT a.vipuser_id, SUM(a.centum) AS bq_out_hgjf
FROM #temp a
INNER JOIN dbo.vip_jfchange b ON a.bill_id = b.id
WHERE a.formtype = 1 AND a.centum < 0 AND b.selltype = '积分换购'
GROUP BY a.vipuser_id

--本期积分换券(出)
INSERT INTO #temp_data(vipuser_id,bq_out_hqjf)
SELECT a.vipuser_id, SUM(a.centum) AS bq_out_hqjf
FROM #temp a
INNER JOIN dbo.vip_jfchange b ON a.bill_id = b.id
WHERE a.formtype = 1 AND a.centum < 0 AND b.selltype = '积分换券'
GROUP BY a.vipuser_id

IF OBJECT_ID('tempdb..#temp_report') <> 0 DROP TABLE #temp_report
SELECT b.vipcode, MAX(b.name) as name, d.name AS viptype, e.depotid, MAX(e.s_name) AS depotname,
SUM(qc_jf) AS qc_jf,
SUM(bq_in_xsjf) AS bq_in_xsjf,
SUM(bq_in_tzjf) AS bq_in_tzjf,
SUM(bq_out_xsjf) AS bq_out_xsjf,
SUM(bq_out_dkjf) AS bq_out_dkjf,
SUM(bq_out_hgjf) AS bq_out_hgjf,
SUM(bq_out_hqjf) AS bq_out_hqjf,
SUM(ISNULL(qc_jf, 0) + ISNULL(bq_in_xsjf, 0) + ISNULL(bq_in_tzjf, 0) + ISNULL(bq_out_xsjf, 0) + ISNULL(bq_out_dkjf, 0) + ISNULL(bq_out_hgjf, 0) + ISNULL(bq_out_hqjf, 0)) AS qm_jf
INTO #temp_report
FROM #temp_data a
LEFT JOIN dbo.vip_user b ON a.vipuser_id = b.id
LEFT JOIN dbo.vip_type d ON b.viptype_id = d.id
LEFT JOIN dbo.b_depot e ON b.depot_id = e.id
WHERE ISNULL(vipcode, '') != ''
GROUP BY b.vipcode, d.name, e.depotid

SELECT ROW_NUMBER() OVER(ORDER BY vipcode) AS xuhao, *
INTO @@temptable
FROM #temp_report 
WHERE(ISNULL(qc_jf, 0) != 0 OR ISNULL(bq_in_xsjf, 0) != 0 OR ISNULL(bq_in_tzjf, 0) != 0 OR ISNULL(bq_out_xsjf, 0) != 0 OR ISNULL(bq_out_dkjf, 0) != 0 OR ISNULL(bq_out_hgjf, 0) != 0 OR ISNULL(bq_out_hqjf, 0) != 0 OR ISNULL(qm_jf, 0) != 0)
ORDER BY vipcode");
            // A missing search value becomes an empty string, making the pattern '%%', so the
            // opening-balance filter then matches any non-null vipcode or mobile number.
            sql.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value,
                filter_screen = p.Get("filter_screen").Value ?? ""
            });
            return sql.TableName;
        }
    }
}
