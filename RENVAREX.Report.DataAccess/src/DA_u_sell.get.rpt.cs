/*
 * Builds a report table of confirmed bill lines between the depot in setdepot_id and the one in
 * depot_id, limited to the depots and styles in #setdpt, #getdpt and #sty. The bill query fills
 * #temp_main, and optional conditions are appended to its WHERE. #temp_dpt adds both depots'
 * attributes and #temp_mch both merchants'. The last SELECT INTO adds product, style, color and
 * size data plus amounts into data_table. All text runs as one batch, with the two dates bound as
 * parameters.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Report.DataAccess
{
    public class DASellGetReport
    {
        public void Insertdata_table(DbFactory db, string data_table, CloudParamEntity p)
        {
            SqlBuilderEntity sqlBuilder = new SqlBuilderEntity(db);
            // The three permission calls go first so their text precedes every query that joins
            // #setdpt, #getdpt or #sty.
            sqlBuilder.AddPowerSetdpt(p);
            sqlBuilder.AddPowerGetdpt(p);
            sqlBuilder.AddPowerStyle(p);
            // Zero quantities become NULL so later sums and amounts skip them. get_nums takes the
            // u_tmtake count when it is non-zero, else the bill count: nums 10 with d_nums 8 gives
            // 8, and with no u_tmtake row it gives 10. The text ends in its WHERE clause so the
            // conditions appended below extend it.
            sqlBuilder.AppendLine(@"
--单据数据
IF OBJECT_ID('tempdb..#temp_main')<>0 DROP TABLE #temp_main
SELECT a.id,a.code,a.bill,a.cz_code,
       CASE WHEN ISNULL(a.selltype, '') = '' THEN 'Z其他' ELSE a.selltype END AS selltype, 
       CASE WHEN ISNULL(a.salestype, '') = '' THEN 'Z其他' ELSE a.salestype END AS salestype,      
       a.setdepot_id,a.depot_id,a.set_date,a.get_date,a.comment,
	   a.cr_date,a.cr_name,
       a.chk_date,a.chk_name,
       a.sure_date,a.sure_name,
       a.getchk_date,a.getchk_name,
	   a.getsure_date,a.getsure_name,
       b.clothing_id,
       b.j_cost,b.j_price,b.x_price,b.discount,b.s_price,
       CASE WHEN ISNULL(b.nums,0) = 0 THEN NULL ELSE b.nums END AS nums,
       CASE WHEN ISNULL(c.d_nums,0) = 0 THEN NULL ELSE c.d_nums END AS d_nums,
       CASE WHEN ISNULL(c.d_nums,0) = 0 THEN b.nums ELSE c.d_nums END AS get_nums
INTO #temp_main
FROM dbo.u_sell AS a (NOLOCK)
INNER JOIN dbo.u_sellsub AS b (NOLOCK) ON a.id = b.code
LEFT JOIN dbo.u_tmtake AS c (NOLOCK) ON a.id = c.code AND b.clothing_id = c.clothing_id
INNER JOIN #setdpt t1 ON a.setdepot_id = t1.id
INNER JOIN #getdpt t2 ON a.depot_id = t2.id
INNER JOIN dbo.b_clothing d ON d.id = b.clothing_id
INNER JOIN #sty t3 on d.style_id = t3.id
WHERE ISNULL(a.sure,0) > 0");
            // Exact, case-sensitive match on 'True'; any other value keeps zero-quantity lines.
            if (p.Get("filter_zero_nums").Value == "True") //数量过滤了零出货单
            {
                sqlBuilder.Sql.AppendLine("AND ISNULL(b.nums,0) != 0 ");
            }
            // '所有单据', or any value other than the three tested, adds no date condition, so bills
            // of every date are kept.
            if (p.Get("filter_states").Value != "所有单据")
            {
                if (p.Get("filter_states").Value == "已收货")
                {
                    // Received bills are dated by getsure_date.
                    sqlBuilder.Sql.AppendLine("AND ISNULL(a.get_sure,0) > 0 AND a.getsure_date between @filter_begdate and @filter_enddate");
                }
                if (p.Get("filter_states").Value == "未收货")
                {
                    // Bills not yet received are dated by sure_date.
                    sqlBuilder.Sql.AppendLine("AND ISNULL(a.get_sure,0) = 0 AND a.sure_date between @filter_begdate and @filter_enddate");
                }
                if (p.Get("filter_states").Value == "历史在途")
                {
                    // Keeps bills confirmed by the end date and still unreceived on it, either
                    // never received or received later; filter_begdate is not used here.
                    sqlBuilder.Sql.AppendLine("AND a.sure_date <= @filter_enddate AND (ISNULL(a.get_sure,0) = 0 OR a.getsure_date > @filter_enddate)");
                }
            }
            // Inner joins to b_depot drop lines whose depot row is missing, while the merchant
            // joins are left joins, so a missing merchant leaves NULL columns. Amounts are nums
            // times a price, so a zero quantity, held as NULL, gives NULL amounts: nums 3 at
            // s_price 50 gives spsums 150. Style 126 writes the date as yyyy-mm-dd first, and
            // characters 1-4, 6-7 and 9-10 give year, month and day. The inner join to u_sellstyle
            // drops lines with no matching style row on their bill.
            sqlBuilder.Sql.AppendLine(@"--店铺数据
IF OBJECT_ID('tempdb..#temp_dpt')<>0 DROP TABLE #temp_dpt
SELECT a.*,
       setdpt.merchant_id AS setmerchant_id,
       setdpt.depotid AS setdepotid,
       setdpt.s_name AS setdepot_name,
       setdpt.st_area AS setdepotst_area,
       setdpt.st_level AS setdepotst_level,
       setdpt.st_depotclassify AS setst_depotclassify,
       setdpt.st_depotarea AS setst_depotarea,
       setdpt.st_commissioner AS setst_commissioner,
       setdpt.st_sup_area AS setst_sup_area,
       dpt.merchant_id AS getmerchant_id,
       dpt.depotid AS getdepotid,
       dpt.s_name AS getdepot_name,
       dpt.st_area AS getdepotst_area,
       dpt.st_level AS getdepotst_level,
       dpt.st_depotclassify AS getst_depotclassify,
       dpt.st_depotarea AS getst_depotarea,
       dpt.st_commissioner AS getst_commissioner,
       dpt.st_sup_area AS getst_sup_area
INTO #temp_dpt
FROM #temp_main a
INNER JOIN dbo.b_depot AS setdpt (NOLOCK) ON a.setdepot_id = setdpt.id
INNER JOIN dbo.b_depot AS dpt (NOLOCK) ON a.depot_id = dpt.id
INNER JOIN #setdpt AS t1 (NOLOCK) ON a.setdepot_id = t1.id
INNER JOIN #getdpt AS t2 (NOLOCK) ON a.depot_id = t2.id

--结算方数据
IF OBJECT_ID('tempdb..#temp_mch')<>0 DROP TABLE #temp_mch
SELECT a.*,
       setmch.st_mchclassfy AS setst_mchclassfy,
       setmch.st_mcharea AS setst_mcharea,
       setmch.st_mchcommissioner AS setst_mchcommissioner,
       mch.st_mchclassfy AS getst_mchclassfy,
       mch.st_mcharea AS getst_mcharea,
       mch.st_mchcommissioner AS getst_mchcommissioner
INTO #temp_mch
FROM #temp_dpt AS a
LEFT JOIN dbo.b_merchant AS setmch (NOLOCK) ON setmch.id = a.setmerchant_id
LEFT JOIN dbo.b_merchant AS mch (NOLOCK) ON mch.id = a.getmerchant_id

--单据明细
IF OBJECT_ID('tempdb..#temp_sub')<>0 DROP TABLE #temp_sub
SELECT a.*,
       a.nums * a.j_cost AS jcsums,      --实际成本金额
       a.nums * a.j_price AS jpsums,     --原价金额
       a.nums * a.x_price AS xpsums,     --现价金额
       a.nums * a.s_price AS spsums,     --结算金额
       b.oldclothing,
       b.clothingid,
       b.rptsize_id, 
       b.style_id,
       c.styleid,
       c.s_name AS style_name,
       c.helpid AS style_help,
       c.h_cost AS style_h_cost,         --款式计划成本
       c.j_cost AS style_j_cost,         --款式实际成本
       c.j_price AS style_j_price,       --款式原价
       c.x_price AS style_x_price,       --款式现价
       a.nums * c.h_cost AS style_hcsums,   --款式计划成本金额
       a.nums * c.j_cost AS style_jcsums,   --款式实际成本金额
       a.nums * c.j_price AS style_jpsums,  --款式原价金额
       a.nums * c.x_price AS style_xpsums,  --款式现价金额
       c.rptsizegrp_id,
       d.colorid,
       d.colorname,
       d.showorder AS color_showorder,
       e.sizeid,
       e.sizename,
       e.showorder AS size_showorder,
       f.comment AS style_comment,
       SUBSTRING(CONVERT(char(10),a.sure_date,126),1,4) AS sureyear,
       SUBSTRING(CONVERT(char(10),a.sure_date,126),6,2) AS suremonth,
       SUBSTRING(CONVERT(char(10),a.sure_date,126),9,2) AS sureday
INTO " + data_table + @"  
FROM #temp_mch AS a
INNER JOIN dbo.b_clothing AS b (NOLOCK) ON a.clothing_id = b.id
INNER JOIN dbo.b_style AS c (NOLOCK) ON c.id = b.style_id
INNER JOIN dbo.b_color AS d (NOLOCK) ON d.id = b.color_id
INNER JOIN dbo.b_size AS e (NOLOCK) ON e.id = b.size_id
INNER JOIN dbo.u_sellstyle AS f (NOLOCK) ON f.code = a.id AND f.style_id = c.id");


            // Both dates are bound on every run, even when the chosen filter uses one or none.
            sqlBuilder.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value,
            });
        }
    }
}
