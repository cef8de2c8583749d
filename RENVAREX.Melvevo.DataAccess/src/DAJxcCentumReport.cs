/*
 * Builds a member points movement report and its per-member detail. GetReport scopes depots by
 * user type and copies the period's points records into #temp. It then writes each movement
 * category into #temp_data as separate rows that each fill a single column, and finally sums them
 * per member into opening, in-period and closing balances. GetRepotSub lists the points-change
 * documents of one member code in a date range, with their linked retail sale figures.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Melvevo.DataAccess
{
    public class DAJxcCentumReport
    {
        public DbArray GetReport(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // Central-control users get their depot list from AddDptUserDepot and all others from
            // AddPowerDepot; the SQL that follows joins #dpt in either case.
            if (p.UserType == Cloud.Public.EnumUserType.CENTRALCONTROL)
            {
                sb.AddDptUserDepot(p);
            }
            else
            {
                sb.AddPowerDepot(p);
            }

            // #temp holds only records dated inside the period that belong to members of permitted
            // depots; every in-period category below reads from it rather than from the base
            // table.
            sb.AppendLine(@"IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp
SELECT a.formtype,a.bill_id,a.vipuser_id,a.centum
INTO #temp
FROM vip_account_records a
LEFT JOIN dbo.vip_user b ON a.vipuser_id = b.id
INNER JOIN #dpt c ON c.id = b.depot_id
WHERE a.sure_date BETWEEN @filter_begdate and @filter_enddate");
            // The period filter is appended only when filter_screen is present; the opening
            // balance query applies the filter_screen match always.
            if (p.CheckParameter("filter_screen"))
            {
                // Substring match on member code or mobile number; it narrows #temp and therefore
                // every in-period column.
                sb.AppendLine(@"AND (b.vipcode like '%' + @filter_screen + '%' OR b.mobtel like '%' + @filter_screen + '%')");

            }


            // Each in-period record lands in at most one column. Formtype 0 splits on sign into
            // sale in and sale out. Formtype 1 goes to a named outflow column when negative with
            // one of the three listed selltypes, and to adjustment in otherwise; zero amounts go
            // nowhere. The inner join drops formtype 1 records that have no vip_jfchange row.
            // Outflows keep their negative sign, so qm_jf is a plain sum: an opening balance of
            // 100, a sale of +30 and a deduction of -20 give 110. With an empty filter_screen the
            // opening pattern becomes '%%', which matches any non-null code or mobile.
            sb.AppendLine(@"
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
WHERE a.formtype = 0 AND a.centum > 0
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
WHERE a.formtype = 0 AND a.centum < 0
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

IF OBJECT_ID('tempdb..#temptable') <> 0 DROP TABLE #temptable 
SELECT ROW_NUMBER() OVER(ORDER BY vipcode) AS xuhao, *
INTO #temptable
FROM #temp_report 
WHERE(ISNULL(qc_jf, 0) != 0 OR ISNULL(bq_in_xsjf, 0) != 0 OR ISNULL(bq_in_tzjf, 0) != 0 OR ISNULL(bq_out_xsjf, 0) != 0 OR ISNULL(bq_out_dkjf, 0) != 0 OR ISNULL(bq_out_hgjf, 0) != 0 OR ISNULL(bq_out_hqjf, 0) != 0 OR ISNULL(qm_jf, 0) != 0)
ORDER BY vipcode   
 SELECT * FROM #temptable  ORDER BY xuhao");
// A null filter_screen is bound as empty text. The report drops rows with an empty vipcode and
// rows where every figure is zero, then numbers the rest by vipcode.
return sb.Query(new
{
  filter_begdate = p.Get("filter_begdate").Value,
  filter_enddate = p.Get("filter_enddate").Value,
  filter_screen = p.Get("filter_screen").Value ?? ""
});

        
        }

        public DbArray GetRepotSub(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);

            // The type text prefers the change document's set_text and falls back to the linked
            // sale's selltype; the code prefers the sale code and falls back to the change
            // document's code. Only the member whose vipcode matches exactly is listed, newest
            // first.
            sb.Append(@" --积分进销存明细
 SELECT DISTINCT ROW_NUMBER()OVER(ORDER BY a.sure_date DESC) AS xuhao,  
 a.sure_date AS selldate,ISNULL(a.set_text,c.selltype) AS selltype,
 ISNULL(c.code,a.code) AS code,e.depotid AS depotid,e.s_name AS depotname,c.znums AS znums,
 d.x_price AS x_price, d.s_price AS s_price,c.fcalcsums AS fcalcsums,
 d.sc_sums AS sc_sums,b.centum AS centum,f.sums AS sums,a.comment AS comment
 FROM dbo.vip_jfchange a 
 LEFT JOIN dbo.vip_jfchangesub  b ON a.id = b.code
 LEFT JOIN dbo.u_retail c (NOLOCK) ON a.cz_id = c.id
 LEFT JOIN dbo.u_retailsub d (NOLOCK) ON c.id = d.code
 LEFT JOIN dbo.b_depot e ON e.id = c.depot_id
 LEFT JOIN  dbo.u_retailskfs f (NOLOCK) ON c.id = f.code AND f.skfs_id = 2010
 LEFT JOIN dbo.vip_user g ON g.id = b.vipuser_id 
 WHERE a.sure_date BETWEEN  @filter_begdate  AND  @filter_begdate_end
 AND g.vipcode = @vipcode
 ORDER BY xuhao
");
            return sb.Query(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_begdate_end = p.Get("filter_begdate_end").Value,
                vipcode =p.Get("vipcode").Value
            });
        }
    }
}
