/*
 * Produces a per-item promotion discount report from confirmed retail documents in a date range,
 * as one SQL batch run through SqlBuilderEntity. GetReportData adds a depot filter chosen by user
 * type and a style filter. It then narrows the retail documents, totals each document's lines per
 * clothing item, attaches employee, promotion and activity names, and derives discount and rebate
 * figures. The last SELECT writes INTO @@temptable, and the builder's TableName is returned.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    public class DAPromotionDiscountReport
    {
        /// <summary>
        /// 调取促销折扣报表数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string GetReportData(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);

            // BigCustomer users get their depots from AddDptUserDepot, all others from
            // AddPowerDepot. Either way, the SQL reads the result from #dpt.
            if (p.UserType == EnumUserType.BigCustomer)
            {
                s.AddDptUserDepot(p);
            }
            else
            {
                s.AddPowerDepot(p);
            }

            s.AddPowerStyle(p);

            // #retail keeps documents with sure > 0, sure_date in range and at least one line of a
            // permitted style. Name lists come from FOR XML PATH, with STUFF cutting the leading
            // comma, so ',A1,A2' becomes 'A1,A2'. rlsums starts as a typed NULL so the later
            // UPDATE can fill it: spsums 100 minus fcalcsums 80 gives 20. cxdisc is zs_sales, or 1
            // when zs_sales is null or 0, so fcalcsums 80 with zs_sales 0.9 gives cxprice 72.
            // actcxdisc is cxprice / jpsums, or 1 when jpsums is 0 or null, which avoids dividing
            // by zero.
            s.AppendLine(
@"
IF OBJECT_ID('tempdb.dbo.#cloth')<>0 DROP TABLE #cloth;
SELECT a.id AS clothing_id,a.style_id,a.color_id,a.size_id
INTO #cloth 
FROM dbo.b_clothing AS a (NOLOCK)
INNER JOIN #sty AS b ON a.style_id = b.id;

--筛选
IF OBJECT_ID('tempdb.dbo.#retail') <> 0 DROP TABLE #retail;
SELECT a.id
INTO #retail
FROM dbo.u_retail AS a (NOLOCK)
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
AND EXISTS(
    SELECT 1 
    FROM u_retailsub AS t1
    INNER JOIN #cloth AS t2 ON t1.clothing_id = t2.clothing_id
    WHERE t1.code = a.id
)
GROUP BY a.id

IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp
SELECT b.code,c.code AS empcode,c.name AS empname 
INTO #temp
FROM #retail AS a
INNER JOIN dbo.u_retailemp AS b (NOLOCK) ON a.id = b.code
LEFT JOIN dbo.b_employe AS c (NOLOCK) ON c.id = b.emp_id

IF OBJECT_ID('tempdb..#temp_retail') <> 0 DROP TABLE #temp_retail
SELECT a.id,MAX(a.code) AS code,MAX(a.depot_id) AS depot_id,
       MAX(CONVERT(VARCHAR(10),a.sure_date,126)) AS sure_date,
	   b.clothing_id AS clothing_id,
       MAX(t2.style_id) AS style_id,
       MAX(t2.color_id) AS color_id,
       MAX(t2.size_id) AS size_id,
	   SUM(b.x_price * b.nums) AS jpsums,
	   AVG(b.discount) AS discount,
	   SUM(b.s_price * b.nums) AS spsums,
	   CONVERT(NUMERIC(18,6),NULL) AS rlsums,
	   SUM(b.fcalcsums) AS fcalcsums,
	   SUM(b.nums) AS nums,
       MAX(empcode) AS employee_code,
       MAX(empname) AS employee_name
INTO #temp_retail
FROM dbo.u_retail AS a (NOLOCK)
INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id = b.code
INNER JOIN #retail AS t1 ON a.id = t1.id
INNER JOIN #cloth AS t2 ON b.clothing_id = t2.clothing_id
LEFT JOIN (
    SELECT a.code,
    STUFF((SELECT ',' + empcode FROM #temp t1 WHERE t1.code = a.code for xml path('')),1,1,'') AS empcode,
    STUFF((SELECT ',' + empname FROM #temp t2 WHERE t2.code = a.code for xml path('')),1,1,'') AS empname
    FROM #temp as a 
    GROUP BY a.code
) AS emp ON emp.code = a.id
GROUP BY a.id,b.clothing_id

ALTER TABLE #temp_retail ADD sales_name VARCHAR(500)
ALTER TABLE #temp_retail ADD zs_sales NUMERIC(18,6)

--更新促销方案名称
UPDATE main SET main.sales_name = pro.sales_name,main.zs_sales = pro.zs_sales
FROM #temp_retail AS main
INNER JOIN u_retailsalespro AS r_pro ON main.id = r_pro.code
INNER JOIN dbo.u_salespro AS pro (NOLOCK) ON r_pro.salespro_id = pro.id

ALTER TABLE #temp_retail ADD act_name VARCHAR(500)

IF OBJECT_ID('tempdb..#temp_act') <> 0 DROP TABLE #temp_act
SELECT r_act.code,r_act.clothing_id,act.act_name
INTO #temp_act
FROM dbo.u_retailsalesactsub AS r_act (NOLOCK)
LEFT JOIN u_salespro_act AS act (NOLOCK) ON r_act.salesact_id = act.id
INNER JOIN #retail AS t1 ON r_act.code = t1.id
GROUP BY r_act.code,r_act.clothing_id,act.act_name

--更新促销活动名称
UPDATE main SET main.act_name = act.act_name
FROM #temp_retail AS main
INNER JOIN (
    SELECT a.code,a.clothing_id,
    STUFF((SELECT ',' + act_name FROM #temp_act t1 WHERE t1.code = a.code AND t1.clothing_id = a.clothing_id for xml path('')),1,1,'') AS act_name
    FROM #temp_act as a 
    GROUP BY a.code,a.clothing_id
) AS act ON main.id = act.code AND main.clothing_id = act.clothing_id

IF OBJECT_ID('tempdb..#temp_main') <> 0 DROP TABLE #temp_main
SELECT a.*,
    CASE WHEN ISNULL(a.zs_sales,0) = 0 THEN 1 ELSE a.zs_sales END AS cxdisc,   --结算折扣
    CONVERT(NUMERIC(18,6),a.fcalcsums * CASE WHEN ISNULL(a.zs_sales,0) = 0 THEN 1 ELSE a.zs_sales END) AS cxprice, --实际折扣金额
    a.zs_sales AS disocunt_rate
INTO #temp_main
FROM #temp_retail AS a

--让利金额
UPDATE #temp_main SET rlsums = ISNULL(spsums,0) - ISNULL(fcalcsums,0)

SELECT ROW_NUMBER() OVER(ORDER BY a.sure_date,b.depotid,a.code,c.styleid,d.colorid,e.showorder,e.sizeid) AS xuhao,
       b.depotid,b.s_name AS depot_name,a.sure_date,a.code,c.st_year,
       LEFT(c.styleid,3) AS st_month,c.styleid,c.s_name AS style_name,
       d.colorid,d.colorname AS color_name,e.sizeid,a.jpsums,a.discount,a.spsums,a.rlsums,a.fcalcsums,a.nums,
       a.sales_name,
       a.act_name,
       a.cxdisc,c.st_brand,
       a.cxprice,
       CONVERT(NUMERIC(18,6),CASE WHEN ISNULL(a.jpsums,0) = 0 THEN 1 ELSE a.cxprice/a.jpsums END) AS actcxdisc,
       a.employee_name,a.disocunt_rate
INTO @@temptable 
FROM #temp_main AS a
INNER JOIN b_depot AS b (NOLOCK) ON a.depot_id = b.id
INNER JOIN b_style AS c (NOLOCK) ON a.style_id = c.id
INNER JOIN b_color AS d (NOLOCK) ON a.color_id = d.id
INNER JOIN b_size AS e (NOLOCK) ON a.size_id = e.id");

            // The two dates bind to @filter_begdate and @filter_enddate in the #retail sure_date
            // filter. BETWEEN includes both ends.
            s.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });

            return s.TableName;
        }
    }

}
