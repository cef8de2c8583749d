/*
 * Builds a per-size sales-and-stock report in SQL Server. QueryData_Size runs first and lists the
 * sizes that have nonzero stock or confirmed retail in the date range. Its rows are passed to
 * QueryData1, which turns each size into its own stock and retail columns. QueryData1 assembles
 * one batch: it gathers retail quantities and one chosen stock measure into #temp1, and derives
 * date markers and retail counts from stock records. It then summarises per depot and style,
 * optionally per color, into #temp_summery and copies that out with SELECT ... INTO @@temptable.
 * Both methods take their date bounds from filter_begdate and filter_enddate.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System;
using System.Linq;

namespace RENVAREX.ZalteNix.DataAccess
{
    public class DASaleDefineReport : BaseBusiness
    {
        /// <summary>
        /// Lists the sizes that become report columns. A size qualifies if a listed depot holds
        /// nonzero k_num of a listed style in that size, or if confirmed retail lines in the date
        /// range sum to nonzero. The UNION ALL can return a size twice, and the outer GROUP BY
        /// collapses the duplicates. Results are ordered by showorder, so the size columns appear
        /// in that order.
        /// </summary>
        public DbArray QueryData_Size(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity be = new SqlBuilderEntity(db);

            // Both queries join #dpt and #sty to limit rows to the depots and styles in those
            // tables, so these calls come before any SQL text that references them.
            be.AddPowerDepot(p);
            be.AddPowerStyle(p);

            be.AppendLine(@"
SELECT size_id,sizeid
FROM (
    SELECT b.size_id,b.sizeid,c.showorder
    FROM dbo.b_stock AS a (NOLOCK)
    INNER JOIN dbo.b_clothing AS b (NOLOCK) ON a.clothing_id = b.id
    INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
    INNER JOIN #sty AS t2 ON b.style_id = t2.id
    INNER JOIN dbo.b_size c (NOLOCK) ON b.size_id = c.id
    WHERE ISNULL(a.k_num,0) != 0
    GROUP BY b.size_id,b.sizeid,c.showorder
    UNION ALL
    SELECT c.size_id,d.sizeid,d.showorder
    FROM dbo.u_retail AS a (NOLOCK)
    INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id = b.code
    INNER JOIN dbo.b_clothing AS c (NOLOCK) ON b.clothing_id = c.id
    INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
    INNER JOIN #sty AS t2 ON c.style_id = t2.id
    INNER JOIN dbo.b_size d (NOLOCK) ON c.size_id = d.id
    WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate AND ISNULL(b.nums,0) != 0
    GROUP BY c.size_id,d.sizeid,d.showorder
    HAVING ISNULL(SUM(b.nums),0) != 0
) AS k1
GROUP BY size_id,sizeid,showorder
ORDER BY showorder");

            // BETWEEN includes both ends, so retail confirmed exactly at filter_enddate still
            // counts.
            return be.Query(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
        }

        /// <summary>
        /// Expects arr_size rows carrying size_id and sizeid, as QueryData_Size returns them. Each
        /// row becomes a set of per-size columns named from sizeid. Statements are only appended
        /// until Execute, so the order of the AppendLine calls is the order in which the batch
        /// runs.
        /// </summary>
        public string QueryData1(DbReport db, DbArray arr_size, CloudParamEntity p)
        {
            SqlBuilderEntity be = new SqlBuilderEntity(db);

            be.AddPowerDepot(p);
            be.AddPowerStyle(p);

            // #cloth narrows b_clothing to the listed styles once, so later inserts join it
            // instead of joining b_clothing and #sty again. #temp1 keeps retail_nums and k_nums in
            // separate rows: each insert fills one and leaves the other NULL, and the later SUMs
            // merge them per key.
            be.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#cloth')<>0 DROP TABLE #cloth;
SELECT a.id AS clothing_id,a.style_id,a.color_id,a.size_id
INTO #cloth
FROM dbo.b_clothing AS a (NOLOCK)
INNER JOIN #sty AS b ON a.style_id = b.id

IF OBJECT_ID('tempdb..#temp1') <> 0 DROP TABLE #temp1
CREATE TABLE #temp1(depot_id BIGINT,clothing_id BIGINT,style_id BIGINT,color_id BIGINT,size_id BIGINT,k_nums INT,retail_nums INT)");

            // Retail lines count only when the sale header is confirmed (sure > 0) and falls
            // inside the date range. HAVING drops keys whose lines net to zero, such as a sale of
            // 2 offset by a line of -2.
            be.AppendLine(@"
INSERT INTO #temp1(depot_id,clothing_id,style_id,color_id,size_id,retail_nums)
SELECT a.depot_id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id,SUM(b.nums) AS retail_nums
FROM dbo.u_retail AS a (NOLOCK)
INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id = b.code 
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #cloth AS t2 ON b.clothing_id = t2.clothing_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY a.depot_id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id
HAVING ISNULL(SUM(b.nums),0) != 0;");

            // Convert.ToBoolean accepts only true/false text, ignoring case and surrounding
            // spaces, and treats null as false; any other value throws FormatException before the
            // query is run.
            if (Convert.ToBoolean(p.Get("filter_unsell").Value))
            {
                // Adds quantities from confirmed quota documents whose ov_sure is 0 or NULL into
                // k_nums, so they add to that depot's stock figure.
                be.AppendLine(@"
INSERT INTO #temp1(depot_id,clothing_id,style_id,color_id,size_id,k_nums)
select depot_id,b.clothing_id,t2.style_id,t2.color_id,t2.size_id,sum(b.nums)nums 
from u_quota a
left join u_quotasub b on a.id=b.code
inner join #dpt dpt on a.depot_id=dpt.id
INNER JOIN #cloth AS t2 ON b.clothing_id = t2.clothing_id
where isnull(a.ov_sure,0)=0 and a.sure>0 
group by depot_id,b.clothing_id,t2.style_id,t2.color_id,t2.size_id
");
            }
            if (Convert.ToBoolean(p.Get("filter_unexecute").Value))
            {
                // Each pending move plan counts twice: its quantity is added at depot_id and
                // subtracted at setdepot_id. A plan of 10 pieces therefore gives +10 to one
                // depot's k_nums and -10 to the other's, and each side is kept only when that
                // depot is in #dpt.
                be.AppendLine(@"
INSERT INTO #temp1(depot_id,clothing_id,style_id,color_id,size_id,k_nums)
select  depot_id,b.clothing_id,t2.style_id,t2.color_id,t2.size_id,sum(b.nums)nums 
from u_moveplan a
left join u_moveplansub b on a.id=b.code
INNER join #dpt dpt on a.depot_id=dpt.id
INNER JOIN #cloth AS t2 ON b.clothing_id = t2.clothing_id
where isnull(a.ov_sure,0)=0 and a.sure>0 
group by depot_id,b.clothing_id,t2.style_id,t2.color_id,t2.size_id

INSERT INTO #temp1(depot_id,clothing_id,style_id,color_id,size_id,k_nums)
select  setdepot_id,b.clothing_id,t2.style_id,t2.color_id,t2.size_id,sum(b.nums)*-1 nums 
from u_moveplan a
left join u_moveplansub b on a.id=b.code
INNER join #dpt dpt on a.setdepot_id=dpt.id
INNER JOIN #cloth AS t2 ON b.clothing_id = t2.clothing_id
where isnull(a.ov_sure,0)=0 and a.sure>0 
group by setdepot_id,b.clothing_id,t2.style_id,t2.color_id,t2.size_id
");
            }

            // The flag is compared with the exact text "False". Any other value, including "false"
            // or an empty string, takes the else branch and computes stock as of filter_enddate.
            if (p.Get("filter_zt_visible").Value == "False")
            {
                // The stock measure depends on filter_kc: the first value reads b_stock.k_num and
                // the second reads p_num. Both land in #temp1.k_nums.
                if (p.Get("filter_kc").Value == "目前库存")
                {
                    be.AppendLine(@"
INSERT INTO #temp1(depot_id,clothing_id,style_id,color_id,size_id,k_nums)
SELECT a.depot_id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id,SUM(a.k_num) AS retail_nums
FROM dbo.b_stock AS a (NOLOCK)
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #cloth AS t2 ON a.clothing_id = t2.clothing_id
WHERE 1 = 1");
                }
                if (p.Get("filter_kc").Value == "可配库存")
                {
                    be.AppendLine(@"
INSERT INTO #temp1(depot_id,clothing_id,style_id,color_id,size_id,k_nums)
SELECT a.depot_id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id,SUM(a.p_num) AS retail_nums
FROM dbo.b_stock AS a (NOLOCK)
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #cloth AS t2 ON a.clothing_id = t2.clothing_id
WHERE 1 = 1");
                }
                // The GROUP BY and HAVING are appended on their own to complete whichever INSERT
                // was chosen above, so they must follow it directly.
                be.AppendLine("GROUP BY a.depot_id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id");
                if (p.Get("filter_kc").Value == "目前库存")
                {
                    be.AppendLine("HAVING SUM(a.k_num) != 0;");
                }
                if (p.Get("filter_kc").Value == "可配库存")
                {
                    be.AppendLine("HAVING SUM(a.p_num) != 0;");
                }
            }
            else
            {
                // Rebuilds stock at filter_enddate from movement records, where each row adds
                // io_type * nums. For example, receipts of 30 at io_type 1 and issues of 12 at -1
                // give a balance of 18. Transport rows confirmed by the end date but not yet
                // received, or received after it, are added as in-transit stock. Both sources are
                // then summed per key into k_nums.
                be.AppendLine(@"
IF OBJECT_ID('tempdb..#jschz') <> 0 DROP TABLE #jschz;
SELECT a.depot_id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id,SUM(a.io_type * a.nums) AS qm_kc
INTO #jschz
FROM dbo.b_stock_records AS a
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #cloth AS t2 ON a.clothing_id = t2.clothing_id
WHERE a.byjxc = 1 AND a.sure_date <= @filter_enddate
GROUP BY a.depot_id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id
HAVING SUM(a.io_type * a.nums) != 0;
 
--计算在途
INSERT INTO #jschz(depot_id,clothing_id,style_id,color_id,size_id,qm_kc)
SELECT a.depot_id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id,SUM(a.nums) AS qm_kc
FROM dbo.b_stock_transport AS a
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #cloth AS t2 ON a.clothing_id = t2.clothing_id
WHERE a.sure_date <= @filter_enddate AND (a.get_sure = 0 OR a.getsure_date > @filter_enddate)
GROUP BY a.depot_id,t2.clothing_id,t2.style_id,t2.color_id,t2.size_id
HAVING SUM(a.nums) != 0;

INSERT INTO #temp1(depot_id,clothing_id,style_id,color_id,size_id,k_nums)
SELECT a.depot_id,a.clothing_id,a.style_id,a.color_id,a.size_id,SUM(a.qm_kc) AS k_nums
FROM #jschz AS a
WHERE 1 = 1");
                be.AppendLine(@"
GROUP BY a.depot_id,a.clothing_id,a.style_id,a.color_id,a.size_id
HAVING SUM(a.qm_kc) != 0;");
            }

            // SET DATEFIRST 1 makes Monday 1 and Sunday 7. DATEDIFF(WEEK, ...) counts Sunday
            // boundaries whatever DATEFIRST says, and day 0 is a Monday, so DATEADD(WEEK, n, 0)
            // lands on a Monday. A Sunday end date has already crossed the next boundary, hence
            // the -1. A Wednesday end date gives that week's Monday 00:00 through Sunday
            // 23:59:59.997.
            be.AppendLine(@"
DECLARE @monday DATETIME,@weekday DATETIME,@num INT,@day DATETIME; 
SET DATEFIRST 1;  
SET @day = @filter_enddate ; 
SELECT @num = DATEPART(WEEKDAY, @day);
IF (@num = 7)
BEGIN
    SELECT  @monday = DATEADD(WEEK, DATEDIFF(WEEK, 0, @day) - 1, 0);
    SELECT  @weekday = DATEADD(ms, -3, DATEADD(WEEK, DATEDIFF(WEEK, -6, @day) - 1, 0));
END;
ELSE
BEGIN
    SELECT  @monday = DATEADD(WEEK, DATEDIFF(WEEK, 0, @day), 0);
    SELECT  @weekday = DATEADD(ms, -3, DATEADD(WEEK, DATEDIFF(WEEK, -6, @day), 0));
END;

IF OBJECT_ID('tempdb.dbo.#stock_recordsday') <> 0 DROP TABLE #stock_recordsday;
SELECT a.depot_id,a.clothing_id,b.style_id,b.color_id,b.size_id,
	CASE WHEN a.formtype IN (5, 7, 9) THEN CONVERT(VARCHAR(10), a.sure_date, 126) END AS minday,
	CASE WHEN a.formtype IN (5, 7, 9) THEN CONVERT(VARCHAR(10), a.sure_date, 126) END AS maxday,
	CASE WHEN a.formtype IN (10, 6, 8) THEN CONVERT(VARCHAR(10), a.sure_date, 126) END AS thmaxday,
	CASE WHEN a.formtype = 12 THEN CONVERT(VARCHAR(10), a.sure_date, 126) END AS maxsetday,
	CASE WHEN a.formtype = 12 THEN a.nums END AS ljretail_nums,
	CASE WHEN a.formtype = 12 AND DATEDIFF(dd, a.sure_date, GETDATE()) <= 15 THEN a.nums END AS ljretail_two_nums, 
	CASE WHEN a.formtype = 12 AND a.sure_date BETWEEN @monday AND @weekday THEN a.nums END AS ljretail_week_nums,
	CASE WHEN a.formtype = 12 AND DATEDIFF(dd, a.sure_date, GETDATE()) <= 7 THEN a.nums END AS ljretail_seven_nums
INTO #stock_recordsday
FROM b_stock_records a
INNER JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id = b.id
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #sty AS t2 ON b.style_id = t2.id
WHERE a.byjxc = 1 AND a.formtype IN (5, 6, 7, 8, 9, 10, 12)");

            // Either filter_dtype value in this pair produces the same summary per depot and
            // style, with the size columns included.
            if (p.Get("filter_dtype").Value == "按店铺+款式汇总" || p.Get("filter_dtype").Value == "按店铺+款式+尺码汇总(二维)")
            {
                be.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_summery') <> 0 DROP TABLE #temp_summery;
SELECT ROW_NUMBER() OVER(ORDER BY MAX(bm.merchantid),MAX(b.depotid),MAX(c.styleid)) AS xuhao,
       bm.id AS merchant_id,b.id AS depot_id,c.id AS style_id,MAX(c.j_cost)style_cost,
       MAX(bm.merchantid) AS merchantid,MAX(bm.s_name) AS merchantname,MAX(b.depotid) AS depotid,MAX(b.s_name) AS depot_name,
       MAX(c.styleid) AS styleid,MAX(c.s_name) AS style_name,MAX(e.name) AS brand_name,MAX(b.st_area)st_area,
       MAX(c.st_year) AS st_year,MAX(c.st_month) AS st_month,MAX(c.st_dl) AS st_dl,MAX(c.st_xl) AS st_xl,
       MAX(c.st_cloth) AS st_cloth,MAX(c.st_xz) AS st_xz,MAX(c.st_type) AS st_type,MAX(c.st_sex) AS st_sex,
       MAX(c.st_pitch) AS st_pitch,MAX(c.st_patern) AS st_patern,MAX(c.st_bd) AS st_bd,MAX(c.st_selltype) AS st_selltype,
       MAX(c.st_form) AS st_form,MAX(c.st_stylist) AS st_stylist,MAX(c.st_price) AS st_price,MAX(c.unit) AS unit,
       MAX(c.comment) AS style_comment,MAX(c.x_price) AS style_xprice,MAX(sup.s_name)supplier_name,MAX(c.h_cost)h_cost,");
                // Each size gets a stock column, prefixed k or p according to filter_kc, and a
                // retail column prefixed r. Both stock prefixes read k_nums because #temp1 stores
                // either measure there. ELSE NULL leaves a cell NULL rather than 0 when a key has
                // no quantity in that size. Every line ends in a comma because the totals follow.
                foreach (DbObject obj in arr_size)
                {
                    if (p.Get("filter_kc").Value == "目前库存")
                    {
                        be.AppendLine("SUM(CASE a.size_id WHEN '" + obj.GetString("size_id") + "' THEN a.k_nums ELSE NULL END) AS 'k" + obj.GetString("sizeid") + "',");
                    }
                    if (p.Get("filter_kc").Value == "可配库存")
                    {
                        be.AppendLine("SUM(CASE a.size_id WHEN '" + obj.GetString("size_id") + "' THEN a.k_nums ELSE NULL END) AS 'p" + obj.GetString("sizeid") + "',");
                    }
                    be.AppendLine("SUM(CASE a.size_id WHEN '" + obj.GetString("size_id") + "' THEN a.retail_nums ELSE NULL END) AS 'r" + obj.GetString("sizeid") + "',");
                }
                // Depots join b_merchant through parentid and styles join b_looksub through
                // brand_id as inner joins, so #temp1 rows without either match drop out; the
                // supplier is a left join. Stock-record dates become yyyy-mm-dd text via style
                // 126, which sorts like the date itself, so MIN and MAX give the first and last
                // dates. The 15-day and 7-day counts look back from GETDATE(), not from
                // filter_enddate. The inner join leaves those columns NULL for keys without
                // records.
                be.AppendLine(@"SUM(a.k_nums) AS stock_total,SUM(a.retail_nums) AS retail_total
INTO #temp_summery
FROM #temp1 AS a
INNER JOIN dbo.b_depot AS b (NOLOCK) ON a.depot_id = b.id
INNER JOIN dbo.b_style AS c (NOLOCK) ON a.style_id = c.id
INNER JOIN dbo.b_looksub AS e (NOLOCK) ON e.id = c.brand_id
INNER JOIN dbo.b_merchant AS bm (NOLOCK) ON bm.id=b.parentid
Left join b_supplier sup (NOLOCK) on c.supplier_id=sup.id
GROUP BY bm.id,b.id,c.id;

ALTER TABLE #temp_summery ADD minday VARCHAR(10)
ALTER TABLE #temp_summery ADD maxday VARCHAR(10)
ALTER TABLE #temp_summery ADD thmaxday VARCHAR(10)
ALTER TABLE #temp_summery ADD maxsetday DATETIME
ALTER TABLE #temp_summery ADD ljretail_nums INT
ALTER TABLE #temp_summery ADD ljretail_two_nums INT
ALTER TABLE #temp_summery ADD ljretail_week_nums INT
ALTER TABLE #temp_summery ADD ljretail_seven_nums INT
ALTER TABLE #temp_summery ADD xpsums decimal(18,2)
ALTER TABLE #temp_summery ADD jpsums decimal(18,2)
ALTER TABLE #temp_summery ADD stock_price decimal(18,2)

--更新属性
UPDATE a SET xpsums=a.retail_total*a.style_xprice,
             jpsums=a.retail_total*a.h_cost,
             stock_price=a.stock_total*a.h_cost
			  FROM #temp_summery AS a

--更新属性
UPDATE a SET a.minday = b.minday,
             a.maxday = b.maxday,
             a.thmaxday = b.thmaxday,
             a.maxsetday = b.maxsetday,
             a.ljretail_nums = b.ljretail_nums,
             a.ljretail_two_nums = b.ljretail_two_nums,
             a.ljretail_week_nums = b.ljretail_week_nums,
             a.ljretail_seven_nums = b.ljretail_seven_nums
FROM #temp_summery AS a
INNER JOIN (
    SELECT t1.depot_id,t1.style_id,
           MAX(t1.maxsetday) AS maxsetday, 
           MIN(t1.minday) AS minday,
           MAX(t1.maxday) AS maxday,
           MAX(t1.thmaxday) AS thmaxday,
           SUM(t1.ljretail_nums) AS ljretail_nums, 
           SUM(t1.ljretail_two_nums) AS ljretail_two_nums, 
           SUM(t1.ljretail_week_nums) AS ljretail_week_nums,
           SUM(t1.ljretail_seven_nums) AS ljretail_seven_nums
    FROM #stock_recordsday AS t1
    GROUP BY t1.depot_id,t1.style_id
) AS b ON a.depot_id = b.depot_id AND a.style_id = b.style_id

SELECT * 
INTO @@temptable
FROM #temp_summery");
            }

            if (p.Get("filter_dtype").Value == "按店铺+款式+颜色汇总" || p.Get("filter_dtype").Value == "按店铺+款式+颜色+尺码汇总(二维)")
            {
                // Same steps as the style-level summary, with color_id added to the grouping, the
                // b_color join and the stock-record join key.
                be.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_summery') <> 0 DROP TABLE #temp_summery;
SELECT ROW_NUMBER() OVER(ORDER BY MAX(bm.merchantid), MAX(b.depotid), MAX(c.styleid), MAX(d.colorid)) AS xuhao,
       bm.id AS merchant_id, b.id AS depot_id, c.id AS style_id, d.id AS color_id,MAX(c.j_cost)style_cost,
       MAX(bm.merchantid) AS merchantid, MAX(bm.s_name) AS merchantname, MAX(b.depotid) AS depotid, MAX(b.s_name) AS depot_name,
       MAX(c.styleid) AS styleid, MAX(c.s_name) AS style_name, MAX(d.colorid) AS colorid, MAX(d.colorname) AS color_name,
       MAX(e.name) AS brand_name, MAX(c.st_year) AS st_year, MAX(c.st_month) AS st_month, MAX(c.st_dl) AS st_dl, MAX(c.st_xl) AS st_xl,
       MAX(c.st_cloth) AS st_cloth, MAX(c.st_xz) AS st_xz, MAX(c.st_type) AS st_type, MAX(c.st_sex) AS st_sex,MAX(b.st_area)st_area,
       MAX(c.st_pitch) AS st_pitch, MAX(c.st_patern) AS st_patern, MAX(c.st_bd) AS st_bd, MAX(c.st_selltype) AS st_selltype,
       MAX(c.st_form) AS st_form, MAX(c.st_stylist) AS st_stylist, MAX(c.st_price) AS st_price, MAX(c.unit) AS unit,
       MAX(c.comment) AS style_comment, MAX(c.x_price) AS style_xprice, MAX(sup.s_name)supplier_name,MAX(c.h_cost)h_cost,");
                foreach (DbObject obj in arr_size)
                {
                    if (p.Get("filter_kc").Value == "目前库存")
                    {
                        be.AppendLine("SUM(CASE a.size_id WHEN '" + obj.GetString("size_id") + "' THEN a.k_nums ELSE NULL END) AS 'k" + obj.GetString("sizeid") + "',");
                    }
                    if (p.Get("filter_kc").Value == "可配库存")
                    {
                        be.AppendLine("SUM(CASE a.size_id WHEN '" + obj.GetString("size_id") + "' THEN a.k_nums ELSE NULL END) AS 'p" + obj.GetString("sizeid") + "',");
                    }
                    be.AppendLine("SUM(CASE a.size_id WHEN '" + obj.GetString("size_id") + "' THEN a.retail_nums ELSE NULL END) AS 'r" + obj.GetString("sizeid") + "',");
                }
                be.AppendLine(@"SUM(a.k_nums) AS stock_total,SUM(a.retail_nums) AS retail_total
INTO #temp_summery
FROM #temp1 AS a
INNER JOIN dbo.b_depot AS b (NOLOCK) ON a.depot_id = b.id
INNER JOIN dbo.b_style AS c (NOLOCK) ON a.style_id = c.id
INNER JOIN dbo.b_color AS d (NOLOCK) ON a.color_id = d.id
INNER JOIN dbo.b_looksub AS e (NOLOCK) ON e.id = c.brand_id
INNER JOIN dbo.b_merchant AS bm (NOLOCK) ON bm.id=b.parentid
Left join b_supplier sup (NOLOCK) on c.supplier_id=sup.id
GROUP BY bm.id,b.id,c.id,d.id;

ALTER TABLE #temp_summery ADD minday VARCHAR(10)
ALTER TABLE #temp_summery ADD maxday VARCHAR(10)
ALTER TABLE #temp_summery ADD thmaxday VARCHAR(10)
ALTER TABLE #temp_summery ADD maxsetday DATETIME
ALTER TABLE #temp_summery ADD ljretail_nums INT
ALTER TABLE #temp_summery ADD ljretail_two_nums INT
ALTER TABLE #temp_summery ADD ljretail_week_nums INT
ALTER TABLE #temp_summery ADD ljretail_seven_nums INT
ALTER TABLE #temp_summery ADD xpsums decimal(18,2)
ALTER TABLE #temp_summery ADD jpsums decimal(18,2)
ALTER TABLE #temp_summery ADD stock_price decimal(18,2)

--更新属性
UPDATE a SET xpsums=a.retail_total*a.style_xprice,
             jpsums=a.retail_total*a.h_cost,
             stock_price=a.stock_total*a.h_cost
			 FROM #temp_summery AS a

--更新属性
UPDATE a SET a.minday = b.minday,
             a.maxday = b.maxday,
             a.thmaxday = b.thmaxday,
             a.maxsetday = b.maxsetday,
             a.ljretail_nums = b.ljretail_nums,
             a.ljretail_two_nums = b.ljretail_two_nums,
             a.ljretail_week_nums = b.ljretail_week_nums,
             a.ljretail_seven_nums = b.ljretail_seven_nums
FROM #temp_summery AS a
INNER JOIN (
    SELECT t1.depot_id,t1.style_id,t1.color_id,
           MAX(t1.maxsetday) AS maxsetday, 
           MIN(t1.minday) AS minday,
           MAX(t1.maxday) AS maxday,
           MAX(t1.thmaxday) AS thmaxday,
           SUM(t1.ljretail_nums) AS ljretail_nums, 
           SUM(t1.ljretail_two_nums) AS ljretail_two_nums, 
           SUM(t1.ljretail_week_nums) AS ljretail_week_nums,
           SUM(t1.ljretail_seven_nums) AS ljretail_seven_nums
    FROM #stock_recordsday AS t1
    GROUP BY t1.depot_id,t1.style_id,t1.color_id
) AS b ON a.depot_id = b.depot_id AND a.style_id = b.style_id AND a.color_id = b.color_id

SELECT * 
INTO @@temptable
FROM #temp_summery");
            }

            // The whole appended batch runs in this one Execute call, so the temp tables created
            // earlier are visible to each later statement.
            be.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });

            // Returns be.TableName rather than rows; the summary rows are left by the SELECT ...
            // INTO @@temptable step.
            return be.TableName;
        }
    }
}
