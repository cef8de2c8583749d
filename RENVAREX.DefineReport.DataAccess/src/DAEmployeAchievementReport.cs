/*
 * Builds T-SQL batches for salesperson and store sales reports over confirmed retail receipts
 * (u_retail rows with sure > 0) whose sure_date falls in a requested range. Each report method
 * creates a SqlBuilderEntity, appends one batch whose last SELECT writes INTO @@temptable, runs it
 * once with Execute, and returns sql.TableName. Multi-store reports call AddPowerDepot before
 * appending SQL, because their statements join or test against #dpt to limit stores. Single-store
 * reports first read the store's paramjson through Getparms. When that JSON's P1021 is above zero
 * and the caller is a ProxyUser, they move the start of the range so it is at most P1021 + 1 days
 * before the end date. Ratios such as discount rate, join rate, per-receipt price and per-item
 * price are computed in SQL, and a zero denominator gives 0 instead of a division error.
 */
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// 营业员销售统计数据访问层
    /// </summary>
    public class DAEmployeAchievementReport
    {
        public DbObject Getparms(DbFactory db, string id)
        {
            string strSql = "SELECT paramjson FROM dbo.b_depot where id=@id";
            // Returns the DbObject from QueryItem directly, so callers call GetString("paramjson")
            // on it without a separate null check here.
            return db.QueryItem(strSql, new { id });
        }
        /// <summary>
        /// 列表查询营业员销售统计
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public string QueryReportByEmp(DbReport db, CloudParamEntity param)
        {
            // Builds a summary with one row per salesperson and store across all permitted stores
            // for the whole range. Each row holds quantity, sale amount, settlement amount,
            // receipt count, days with sales, target total and derived ratios. Every statement
            // appended below goes into the same builder and runs as a single batch in Execute, so
            // the temp table #empday created by the first statement is still visible to the
            // second.
            var sql = new SqlBuilderEntity(db);
            // Must run before the SQL is appended. The main subquery and the target subquery below
            // both INNER JOIN #dpt, and none of the appended text creates #dpt.
            sql.AddPowerDepot(param);
          
            // These two values are bound by Execute to @filter_begdate and @filter_enddate. Every
            // range test in the batch uses them in a BETWEEN, so both bounds are inclusive.
            var filter_begdate = param.Get("filter_begdate").Value;   // 开始时间
            var filter_enddate = param.Get("filter_enddate").Value;   // 结束时间

          
            // #empday keeps one row per day, salesperson and store that has at least one confirmed
            // sale line. The day is sure_date formatted with style 112 as yyyymmdd, so different
            // times on one day collapse together. Example: three receipts on one day and one on
            // the next give two rows, and the later COUNT gives re_days 2. The INNER JOIN to
            // b_employe leaves out lines whose emp_id has no employee row. The leading DROP lets
            // the batch run again in a session where #empday already exists.
            sql.Sql.AppendLine(string.Format(@"
if object_id('tempdb.dbo.#empday')<>0 drop table #empday;
SELECT convert(varchar(8),a.sure_date,112) AS timeday,
b.emp_id,c.code,c.name,a.depot_id
INTO #empday
FROM u_retail as a (nolock)
inner join dbo.u_retailsub as b (nolock) on a.id=b.code
INNER join dbo.b_employe as c (nolock) on b.emp_id=c.id
WHERE a.sure_date between @filter_begdate AND @filter_enddate AND a.sure > 0
GROUP BY convert(varchar(8),a.sure_date,112),b.emp_id,c.code,c.name,a.depot_id
ORDER BY convert(varchar(8),a.sure_date,112);
"));

            // Subquery a groups confirmed sale lines by store and salesperson. It computes nums,
            // spsums (nums × s_price), retail_price (nums × style j_price, where lines with no
            // style add nothing), sxsums (nums × fcalcprice), xpsums (nums × x_price), and
            // stroke_number as the count of distinct receipts. The date and sure tests sit in the
            // ON of the inner #dpt join, which filters the same way a WHERE would. Subqueries b
            // (summed daily targets) and d (re_days) are LEFT JOINed on both emp_id and depot_id,
            // so a salesperson without a target or day row still appears, with NULL m_sums or
            // re_days. sx_sums and re_fums both carry sxsums.
            sql.Sql.AppendLine(string.Format(@"
SELECT a.merchantid,a.merchant_name,a.st_floor_manager,a.st_sup_area,a.depotid,a.depot_name,a.emp_id,a.code AS emp_code,a.name AS emp_name,a.st_entry,a.st_dut,a.st_work,
b.m_sums,a.nums AS re_nums,a.spsums AS re_sums, a.sxsums AS sx_sums,a.sxsums AS re_fums,d.re_days,c.st_area,
CASE ISNULL(b.m_sums,0) WHEN 0 THEN 0 ELSE a.spsums/b.m_sums END AS reach_rate,a.retail_price,
a.stroke_number, --【销售笔数】
ISNULL(CASE ISNULL(a.xpsums,0) WHEN 0 THEN 0 ELSE CAST(CAST(a.spsums AS NUMERIC(18,6))/a.xpsums AS NUMERIC(18,2)) END ,0) AS discount_rate, --【折扣率】
ISNULL(CASE ISNULL(a.stroke_number,0) WHEN 0 THEN 0 ELSE CAST(a.nums*1.00/a.stroke_number AS NUMERIC(18,2)) END ,0) AS join_rate, --【连带率】
ISNULL(CASE ISNULL(a.stroke_number,0) WHEN 0 THEN 0 ELSE CAST(CAST(a.spsums AS NUMERIC(18,6))/a.stroke_number AS NUMERIC(18,2)) END ,0) AS k_price, --【客单价】
ISNULL(CASE ISNULL(a.nums,0) WHEN 0 THEN 0 ELSE CAST(CAST(a.spsums AS NUMERIC(18,6))/a.nums AS NUMERIC(18,2)) END ,0) AS j_price --【件单价】
into @@temptable 
FROM (
	SELECT a.depot_id,e.merchantid,e.s_name AS merchant_name,max(d.st_floor_manager)st_floor_manager,max(d.st_sup_area)st_sup_area,d.depotid,d.s_name AS depot_name,b.emp_id,c.code,c.name,c.st_entry,c.st_dut,c.st_work,
    SUM(b.nums) AS nums,SUM(b.nums*b.s_price) AS spsums,SUM(b.nums*style.j_price) AS retail_price, SUM(b.nums * b.fcalcprice) AS sxsums,COUNT(DISTINCT a.id) AS stroke_number,SUM(b.nums * b.x_price) AS xpsums
	FROM u_retail AS a (NOLOCK)
	INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id=b.code
    LEFT JOIN dbo.b_clothing clo on b.clothing_id=clo.id
    LEFT JOIN dbo.b_style style on style.id=clo.style_id
	LEFT JOIN dbo.b_employe AS c (NOLOCK) ON b.emp_id=c.id
	INNER JOIN dbo.b_depot AS d (NOLOCK) ON d.id=a.depot_id
    inner join dbo.b_merchant as e (nolock) on e.id=d.merchant_id
    INNER JOIN #dpt t1 ON a.depot_id=t1.id
	AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
    and a.sure > 0
	GROUP BY a.depot_id,e.merchantid,e.s_name,d.depotid,d.s_name,b.emp_id,c.code,c.name,c.st_entry,c.st_dut,c.st_work
) a
LEFT JOIN 
(
	SELECT a.depot_id,b.depotid,b.s_name AS depot_name,a.emp_id,SUM(a.m_sums) AS m_sums
	FROM s_depotsaleplandayemp AS a (NOLOCK)
	INNER JOIN dbo.b_depot AS b (NOLOCK) ON a.depot_id=b.id
    INNER JOIN #dpt t1 ON a.depot_id=t1.id
	WHERE a.sale_date BETWEEN @filter_begdate AND @filter_enddate 
	GROUP BY a.depot_id,b.depotid,b.s_name,a.emp_id
) b ON a.emp_id=b.emp_id and a.depot_id=b.depot_id
LEFT JOIN 
(
	SELECT COUNT(1) AS re_days,emp_id,code,name,depot_id
    FROM #empday
    GROUP BY emp_id,code,name,depot_id
) d ON a.emp_id=d.emp_id and a.depot_id=d.depot_id
LEFT JOIN dbo.b_employe AS c (NOLOCK) ON c.id=a.emp_id 
ORDER BY a.depotid;"));

            // Binds both dates and runs the batch once. Worked ratios for one output row: nums 6,
            // spsums 900, xpsums 1000, 3 receipts and target 1800 give discount_rate 0.90,
            // join_rate 2.00, k_price 300.00, j_price 150.00 and reach_rate 0.5. Spsums is cast to
            // NUMERIC(18,6) before dividing, and the ratio is then rounded to two places. A NULL
            // or zero denominator gives 0.
            sql.Execute(new { filter_begdate = filter_begdate, filter_enddate = filter_enddate});
            
            // The builder's TableName is the method's only output; the rows themselves are not
            // read here.
            return sql.TableName;
        }

        /// <summary>
        /// 按天查询营业员销售统计
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string QueryReportByDayEmp(DbReport db, CloudParamEntity p)
        {
            // Produces one row per sale day, store and salesperson. It stages the work in three
            // temp tables: line detail, then per-day totals with the target filled in, then the
            // ratios. A final SELECT joins store, employee and merchant data and numbers the rows.
            var sql = new SqlBuilderEntity(db);
            // Must precede the SQL, whose first SELECT keeps only receipts whose store id exists
            // in #dpt.
            sql.AddPowerDepot(p);

            // Stage one writes one row per sale line, with sure_date as yyyy-mm-dd text (style 126
            // cut to 10 characters). Stage two therefore merges all times on one day. Example:
            // receipts at 09:00 and 18:30 on one day form one group with retail_id_nums 2. Stage
            // two seeds salesums with 0.00, and the UPDATE overwrites it only where a plan row
            // matches depot, salesperson and day. Groups without a plan keep 0, so their salelv is
            // 0. A receipt whose lines carry two emp_ids is counted once in each salesperson's
            // retail_id_nums.
            sql.Sql.AppendLine(string.Format(@"
--销售笔数：销售的单数
--折扣率：销售结算价金额÷销售现价金额
--连带率：个人销售总数量 ÷ 个人小票总量
--客单价：销售结算价金额÷销售笔数
--件单价：销售结算价金额÷销售的数量

IF OBJECT_ID('tempdb..#tmpdayretailsale') <> 0 DROP TABLE #tmpdayretailsale;
SELECT CONVERT(VARCHAR(10),b.sure_date,126) AS sure_date,b.depot_id,a.emp_id,a.nums,
       a.nums*style.j_price retail_price,a.s_price*a.nums AS spnums,
       b.id AS retail_id,a.x_price*a.nums AS xpnums,a.fcalcprice*a.nums AS sxsums
INTO #tmpdayretailsale
FROM u_retailsub a WITH ( NOLOCK )
LEFT JOIN dbo.b_clothing clo ON a.clothing_id=clo.id
LEFT JOIN dbo.b_style style ON style.id=clo.style_id
INNER JOIN u_retail b WITH ( NOLOCK ) ON a.code=b.id
INNER JOIN dbo.b_depot depot ON b.depot_id=depot.id
LEFT JOIN b_employe employe ON a.emp_id=employe.id
WHERE b.sure > 0 AND b.sure_date BETWEEN @filter_begdate AND @filter_enddate 
AND EXISTS (SELECT 1 FROM #dpt t1 WHERE  b.depot_id=t1.id ); 
       
--汇总
IF OBJECT_ID('tempdb..#tmpdayretailsalesub') <> 0 DROP TABLE #tmpdayretailsalesub;
SELECT sure_date,depot_id,emp_id,SUM(nums) AS nums,SUM(spnums) AS spnums,
       SUM(retail_price) retail_price,SUM(sxsums) AS sxsums,SUM(xpnums) AS xpnums,
       COUNT(DISTINCT retail_id) AS retail_id_nums,CAST(0.00 AS NUMERIC(18,2)) AS salesums
INTO #tmpdayretailsalesub
FROM #tmpdayretailsale
GROUP BY sure_date,depot_id,emp_id;

--按天更新营业员目标金额
UPDATE a SET a.salesums=sale.m_sums
FROM #tmpdayretailsalesub a
INNER JOIN s_depotsaleplandayemp sale ON sale.depot_id=a.depot_id AND sale.emp_id=a.emp_id AND a.sure_date=sale.sale_date;

--计算查询数据
IF OBJECT_ID('tempdb..#tmpdayretailsalesubhz') <> 0 DROP TABLE #tmpdayretailsalesubhz;
SELECT sure_date,depot_id,emp_id,salesums,nums,spnums,sxsums,retail_price,retail_id_nums,
       (CASE WHEN salesums=0 THEN 0 WHEN salesums!=0 THEN spnums/salesums END) AS salelv,
       (CASE WHEN xpnums=0 THEN 0 WHEN xpnums!=0 THEN spnums/xpnums END) AS zklv,
       (CASE WHEN retail_id_nums=0 THEN 0 WHEN retail_id_nums!=0 THEN CAST(nums*1.00/retail_id_nums AS DECIMAL(18,2)) END) AS ldlv,
       (CASE WHEN retail_id_nums=0 THEN 0 WHEN retail_id_nums!=0 THEN spnums/retail_id_nums END) AS kdprice,
       (CASE WHEN nums=0 THEN 0 WHEN nums!=0 THEN spnums/nums END) AS onedprice
INTO #tmpdayretailsalesubhz
FROM #tmpdayretailsalesub
ORDER BY sure_date;

SELECT ROW_NUMBER() OVER (ORDER BY a.sure_date DESC, b.depotid, c.code) AS xuhao,a.sure_date,e.merchantid,e.s_name AS merchant_name,b.st_floor_manager,
       b.st_sup_area,b.depotid,b.s_name AS depot_s_name,c.code AS employe_id,c.name AS employe_name,c.st_area,salesums,nums,spnums,retail_price,sxsums,
       CAST(salelv AS NUMERIC(18,2)) AS salelv,retail_id_nums,CAST(zklv AS NUMERIC(18,2)) AS zklv,ldlv,CAST(kdprice AS NUMERIC(18,2)) AS kdprice,
       CAST(onedprice AS NUMERIC(18,2)) AS onedprice,c.st_sex,c.st_dut,c.st_num,c.st_phone,c.st_sacle,c.st_birthday,c.st_entry,c.st_leave,c.st_address,
       c.st_work,c.comment
INTO @@temptable 
FROM #tmpdayretailsalesubhz a
LEFT JOIN dbo.b_depot b ON a.depot_id=b.id
LEFT JOIN dbo.b_employe c ON a.emp_id=c.id
LEFT JOIN dbo.b_merchant e ( NOLOCK ) ON b.merchant_id=e.id
ORDER BY a.sure_date DESC,b.depotid,c.code;"));

            // Stage three computes salelv = spnums/salesums, zklv = spnums/xpnums, ldlv =
            // nums/receipts (two places), kdprice = spnums/receipts and onedprice = spnums/nums. A
            // zero denominator gives 0, while a NULL denominator matches neither WHEN and gives
            // NULL. The final SELECT casts these to NUMERIC(18,2). It assigns xuhao with
            // ROW_NUMBER in the same order as its ORDER BY: newest day first, then depotid, then
            // employee code.
            sql.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate=p.Get("filter_enddate").Value });

            // Callers receive only sql.TableName; the row numbers in xuhao are part of the stored
            // result.
            return sql.TableName;
        }

        /// <summary>
        /// 列表查询店铺销售类型统计
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string QueryReportBySellType(DbReport db, CloudParamEntity p)
        {
            // Runs the same three-stage pipeline as the daily report, but groups by the receipt's
            // selltype and store. It has no salesperson and no target, so there is no salelv
            // column and no UPDATE step.
            var sql = new SqlBuilderEntity(db);
            // Called before appending, because the first SELECT keeps only receipts whose depot_id
            // exists in #dpt.
            sql.AddPowerDepot(p);

            // selltype is taken from the receipt header, so every line of a receipt counts toward
            // that receipt's selltype group. retail_id_nums counts distinct receipts per selltype
            // and store. Example: two receipts of one selltype with 3 and 1 lines, totalling 5
            // items, give retail_id_nums 2 and ldlv 2.50. xuhao is assigned by ascending selltype
            // then depotid, separately from the final ORDER BY, which sorts selltype descending.
            // Stores without a merchant row keep NULL merchant columns through the LEFT JOIN.
            sql.Sql.AppendLine(string.Format(@"
--销售笔数：销售的单数
--折扣率：销售结算价金额÷销售现价金额
--连带率：个人销售总数量 ÷ 个人小票总量
--客单价：销售结算价金额÷销售笔数
--件单价：销售结算价金额÷销售的数量

IF OBJECT_ID('tempdb..#tmpdayretailsale') <> 0 DROP TABLE #tmpdayretailsale;
SELECT b.selltype,b.depot_id,a.nums,
       a.nums*style.j_price retail_price,a.s_price*a.nums AS spnums,
       b.id AS retail_id,a.x_price*a.nums AS xpnums,a.fcalcprice*a.nums AS sxsums
INTO #tmpdayretailsale
FROM u_retailsub a WITH ( NOLOCK )
LEFT JOIN dbo.b_clothing clo ON a.clothing_id=clo.id
LEFT JOIN dbo.b_style style ON style.id=clo.style_id
INNER JOIN u_retail b WITH ( NOLOCK ) ON a.code=b.id
INNER JOIN dbo.b_depot depot ON b.depot_id=depot.id
WHERE b.sure > 0 AND b.sure_date BETWEEN @filter_begdate AND @filter_enddate 
AND EXISTS (SELECT 1 FROM #dpt t1 WHERE  b.depot_id=t1.id ); 
       
--汇总
IF OBJECT_ID('tempdb..#tmpdayretailsalesub') <> 0 DROP TABLE #tmpdayretailsalesub;
SELECT selltype,depot_id,SUM(nums) AS nums,SUM(spnums) AS spnums,
       SUM(retail_price) retail_price,SUM(sxsums) AS sxsums,SUM(xpnums) AS xpnums,
       COUNT(DISTINCT retail_id) AS retail_id_nums
INTO #tmpdayretailsalesub
FROM #tmpdayretailsale
GROUP BY selltype,depot_id;

--计算查询数据
IF OBJECT_ID('tempdb..#tmpdayretailsalesubhz') <> 0 DROP TABLE #tmpdayretailsalesubhz;
SELECT selltype,depot_id,nums,spnums,sxsums,retail_price,retail_id_nums,
       (CASE WHEN xpnums=0 THEN 0 WHEN xpnums!=0 THEN spnums/xpnums END) AS zklv,
       (CASE WHEN retail_id_nums=0 THEN 0 WHEN retail_id_nums!=0 THEN CAST(nums*1.00/retail_id_nums AS DECIMAL(18,2)) END) AS ldlv,
       (CASE WHEN retail_id_nums=0 THEN 0 WHEN retail_id_nums!=0 THEN spnums/retail_id_nums END) AS kdprice,
       (CASE WHEN nums=0 THEN 0 WHEN nums!=0 THEN spnums/nums END) AS onedprice
INTO #tmpdayretailsalesubhz
FROM #tmpdayretailsalesub
ORDER BY selltype;

SELECT ROW_NUMBER() OVER (ORDER BY a.selltype, b.depotid) AS xuhao,a.selltype,e.merchantid,e.s_name AS merchant_name,b.st_floor_manager,
       b.st_sup_area,b.depotid,b.s_name AS depot_s_name,nums,spnums,retail_price,sxsums,
       retail_id_nums,CAST(zklv AS NUMERIC(18,2)) AS zklv,ldlv,CAST(kdprice AS NUMERIC(18,2)) AS kdprice,
       CAST(onedprice AS NUMERIC(18,2)) AS onedprice
INTO @@temptable 
FROM #tmpdayretailsalesubhz a
LEFT JOIN dbo.b_depot b ON a.depot_id=b.id
LEFT JOIN dbo.b_merchant e ( NOLOCK ) ON b.merchant_id=e.id
ORDER BY a.selltype DESC,b.depotid;"));

            // Binds the two range values read directly from param; only @filter_begdate and
            // @filter_enddate are used in this batch.
            sql.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });

            return sql.TableName;
        }

        /// <summary>
        /// 列表查询门店营业员销售类型统计
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string QueryReportBySellTypeEmp(DbReport db, CloudParamEntity p)
        {
            // Groups the sell-type report one level further, by selltype, store and salesperson.
            // It adds the employee profile columns from b_employe and orders and numbers rows by
            // selltype, depotid and employee code.
            var sql = new SqlBuilderEntity(db);
            // Required first, because the line-detail SELECT tests depot_id against #dpt.
            sql.AddPowerDepot(p);

            // Adding emp_id to the grouping means a receipt whose lines belong to two salespeople
            // counts as one receipt for each of them. Example: a receipt with one line for each of
            // two salespeople gives both retail_id_nums 1, so the per-salesperson receipt counts
            // add up to more than the store's receipt count. Lines whose emp_id has no b_employe
            // row still form a group, and their profile columns come out NULL in the final LEFT
            // JOIN.
            sql.Sql.AppendLine(string.Format(@"
--销售笔数：销售的单数
--折扣率：销售结算价金额÷销售现价金额
--连带率：个人销售总数量 ÷ 个人小票总量
--客单价：销售结算价金额÷销售笔数
--件单价：销售结算价金额÷销售的数量

IF OBJECT_ID('tempdb..#tmpdayretailsale') <> 0 DROP TABLE #tmpdayretailsale;
SELECT b.selltype,b.depot_id,a.emp_id,a.nums,
       a.nums*style.j_price retail_price,a.s_price*a.nums AS spnums,
       b.id AS retail_id,a.x_price*a.nums AS xpnums,a.fcalcprice*a.nums AS sxsums
INTO #tmpdayretailsale
FROM u_retailsub a WITH ( NOLOCK )
LEFT JOIN dbo.b_clothing clo ON a.clothing_id=clo.id
LEFT JOIN dbo.b_style style ON style.id=clo.style_id
INNER JOIN u_retail b WITH ( NOLOCK ) ON a.code=b.id
INNER JOIN dbo.b_depot depot ON b.depot_id=depot.id
LEFT JOIN b_employe employe ON a.emp_id=employe.id
WHERE b.sure > 0 AND b.sure_date BETWEEN @filter_begdate AND @filter_enddate 
AND EXISTS (SELECT 1 FROM #dpt t1 WHERE  b.depot_id=t1.id ); 
       
--汇总
IF OBJECT_ID('tempdb..#tmpdayretailsalesub') <> 0 DROP TABLE #tmpdayretailsalesub;
SELECT selltype,depot_id,emp_id,SUM(nums) AS nums,SUM(spnums) AS spnums,
       SUM(retail_price) retail_price,SUM(sxsums) AS sxsums,SUM(xpnums) AS xpnums,
       COUNT(DISTINCT retail_id) AS retail_id_nums
INTO #tmpdayretailsalesub
FROM #tmpdayretailsale
GROUP BY selltype,depot_id,emp_id;

--计算查询数据
IF OBJECT_ID('tempdb..#tmpdayretailsalesubhz') <> 0 DROP TABLE #tmpdayretailsalesubhz;
SELECT selltype,depot_id,emp_id,nums,spnums,sxsums,retail_price,retail_id_nums,
       (CASE WHEN xpnums=0 THEN 0 WHEN xpnums!=0 THEN spnums/xpnums END) AS zklv,
       (CASE WHEN retail_id_nums=0 THEN 0 WHEN retail_id_nums!=0 THEN CAST(nums*1.00/retail_id_nums AS DECIMAL(18,2)) END) AS ldlv,
       (CASE WHEN retail_id_nums=0 THEN 0 WHEN retail_id_nums!=0 THEN spnums/retail_id_nums END) AS kdprice,
       (CASE WHEN nums=0 THEN 0 WHEN nums!=0 THEN spnums/nums END) AS onedprice
INTO #tmpdayretailsalesubhz
FROM #tmpdayretailsalesub
ORDER BY selltype;

SELECT ROW_NUMBER() OVER (ORDER BY a.selltype, b.depotid, c.code) AS xuhao,a.selltype,e.merchantid,e.s_name AS merchant_name,b.st_floor_manager,
       b.st_sup_area,b.depotid,b.s_name AS depot_s_name,c.code AS employe_id,c.name AS employe_name,c.st_area,nums,spnums,retail_price,sxsums,
       retail_id_nums,CAST(zklv AS NUMERIC(18,2)) AS zklv,ldlv,CAST(kdprice AS NUMERIC(18,2)) AS kdprice,
       CAST(onedprice AS NUMERIC(18,2)) AS onedprice,c.st_sex,c.st_dut,c.st_num,c.st_phone,c.st_sacle,c.st_birthday,c.st_entry,c.st_leave,c.st_address,
       c.st_work,c.comment
INTO @@temptable 
FROM #tmpdayretailsalesubhz a
LEFT JOIN dbo.b_depot b ON a.depot_id=b.id
LEFT JOIN dbo.b_employe c ON a.emp_id=c.id
LEFT JOIN dbo.b_merchant e ( NOLOCK ) ON b.merchant_id=e.id
ORDER BY a.selltype,b.depotid,c.code;"));

            // Executes with only the date parameters; store scope comes entirely from #dpt.
            sql.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });

            return sql.TableName;
        }

        /// <summary>
        /// dpt查询临时营业员分析统计
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public string QueryReportDptEmp(DbReport db, CloudParamEntity param, string Depot_Id)
        {
            // Builds a per-salesperson summary for the single store in the Depot_Id argument. It
            // does not call AddPowerDepot, because the SQL filters receipts and targets by
            // @Depot_Id instead of #dpt.
            var sql = new SqlBuilderEntity(db);

            // Execute below uses the shorthand new { filter_begdate, filter_enddate, Depot_Id },
            // so the property names come from these local names. Renaming the locals would unbind
            // @filter_begdate, @filter_enddate or @Depot_Id in the SQL.
            var filter_begdate = param.Get("filter_begdate").Value;   // 开始时间
            var filter_enddate = param.Get("filter_enddate").Value;   // 结束时间


            // The store parameters are looked up by param.Depot_Id, while the SQL filters by the
            // separate Depot_Id argument. Which store's P1021 applies therefore depends on param,
            // not on the argument.
            var deptparams = JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));//店铺参数
            // The shortened window applies only when both conditions hold. A P1021 of zero or
            // below, or any user type other than ProxyUser, falls through to the full requested
            // range.
            if (deptparams.GetInt32("P1021") > 0 && param.UserType == EnumUserType.ProxyUser)
            {
                // @begdate is the later of filter_begdate and filter_enddate minus N days, where N
                // = P1021 + 1 fills both {0} and {1}. Example: with P1021 = 6, N is 7. A start 30
                // days before the end gives a DATEDIFF of 23, so @begdate becomes end − 7 days. A
                // start 3 days before the end gives −4, so filter_begdate is kept. Sales and
                // targets both use @begdate, so reach_rate compares the same window. string.Format
                // means any literal brace added to this SQL must be doubled.
                sql.Sql.AppendLine(string.Format(@"
declare @begdate datetime
set @begdate=case when DATEDIFF(day, @filter_begdate ,DATEADD(DAY,-{0},@filter_enddate))<0 then @filter_begdate else  DATEADD(DAY,-{1},@filter_enddate) end


SELECT a.emp_id,a.code AS emp_code,a.name AS emp_name,a.st_dut,a.st_work,b.m_sums,a.nums AS re_nums,a.spsums AS re_sums, a.sxsums AS re_fums,
       CASE ISNULL(b.m_sums,0) WHEN 0 THEN 0 ELSE a.spsums/b.m_sums END AS reach_rate,
       a.stroke_number, --【销售笔数】
       ISNULL(CASE ISNULL(a.xpsums,0) WHEN 0 THEN 0 ELSE CAST(CAST(a.spsums AS NUMERIC(18,6))/a.xpsums AS NUMERIC(18,2)) END ,0) AS discount_rate, --【折扣率】
       ISNULL(CASE ISNULL(a.stroke_number,0) WHEN 0 THEN 0 ELSE CAST(a.nums*1.00/a.stroke_number AS NUMERIC(18,2)) END ,0) AS join_rate, --【连带率】
       ISNULL(CASE ISNULL(a.stroke_number,0) WHEN 0 THEN 0 ELSE CAST(CAST(a.spsums AS NUMERIC(18,6))/a.stroke_number AS NUMERIC(18,2)) END ,0) AS k_price, --【客单价】
       ISNULL(CASE ISNULL(a.nums,0) WHEN 0 THEN 0 ELSE CAST(CAST(a.spsums AS NUMERIC(18,6))/a.nums AS NUMERIC(18,2)) END ,0) AS j_price --【件单价】
INTO @@temptable 
FROM (
    SELECT b.emp_id,c.code,c.name,c.st_dut,c.st_work,SUM(b.nums) AS nums,SUM(b.nums*b.s_price) AS spsums,COUNT(DISTINCT a.id) AS stroke_number,
           SUM(b.nums*b.x_price) AS xpsums,SUM(b.nums*b.fcalcprice) AS sxsums
    FROM u_retail AS a ( NOLOCK )
    INNER JOIN dbo.u_retailsub AS b ( NOLOCK ) ON a.id=b.code
    LEFT JOIN dbo.b_employe AS c ON b.emp_id=c.id
	WHERE a.depot_id=@Depot_Id
	AND a.sure_date BETWEEN @begdate  AND @filter_enddate
    and a.sure > 0
	GROUP BY b.emp_id,c.code,c.name,c.st_dut,c.st_work
) AS a
LEFT JOIN 
(
	SELECT a.emp_id,SUM(a.m_sums) AS m_sums
	FROM s_depotsaleplandayemp AS a
	WHERE a.depot_id=@Depot_Id
	AND a.sale_date BETWEEN @begdate  AND @filter_enddate
	GROUP BY a.emp_id
) AS b ON a.emp_id=b.emp_id", deptparams.GetInt32("P1021") + 1, deptparams.GetInt32("P1021") + 1));
            }
            else
            {
                // Uses the same columns and ratios as the shortened branch, over @filter_begdate
                // to @filter_enddate. Edits to one branch's SELECT list need matching edits in the
                // other so the result columns stay the same. Lines whose emp_id has no b_employe
                // row still form a group, with NULL code and name.
                sql.Sql.AppendLine(string.Format(@"
SELECT a.emp_id,a.code AS emp_code,a.name AS emp_name,a.st_dut,a.st_work,b.m_sums,a.nums AS re_nums,a.spsums AS re_sums, a.sxsums AS re_fums,
       CASE ISNULL(b.m_sums,0) WHEN 0 THEN 0 ELSE a.spsums/b.m_sums END AS reach_rate,
       a.stroke_number, --【销售笔数】
       ISNULL(CASE ISNULL(a.xpsums,0) WHEN 0 THEN 0 ELSE CAST(CAST(a.spsums AS NUMERIC(18,6))/a.xpsums AS NUMERIC(18,2)) END ,0) AS discount_rate, --【折扣率】
       ISNULL(CASE ISNULL(a.stroke_number,0) WHEN 0 THEN 0 ELSE CAST(a.nums*1.00/a.stroke_number AS NUMERIC(18,2)) END ,0) AS join_rate, --【连带率】
       ISNULL(CASE ISNULL(a.stroke_number,0) WHEN 0 THEN 0 ELSE CAST(CAST(a.spsums AS NUMERIC(18,6))/a.stroke_number AS NUMERIC(18,2)) END ,0) AS k_price, --【客单价】
       ISNULL(CASE ISNULL(a.nums,0) WHEN 0 THEN 0 ELSE CAST(CAST(a.spsums AS NUMERIC(18,6))/a.nums AS NUMERIC(18,2)) END ,0) AS j_price --【件单价】
INTO @@temptable 
FROM (
    SELECT b.emp_id,c.code,c.name,c.st_dut,c.st_work,SUM(b.nums) AS nums,SUM(b.nums*b.s_price) AS spsums,COUNT(DISTINCT a.id) AS stroke_number,
           SUM(b.nums*b.x_price) AS xpsums,SUM(b.nums*b.fcalcprice) AS sxsums
    FROM u_retail AS a ( NOLOCK )
    INNER JOIN dbo.u_retailsub AS b ( NOLOCK ) ON a.id=b.code
    LEFT JOIN dbo.b_employe AS c ON b.emp_id=c.id
	WHERE a.depot_id=@Depot_Id
	AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
    AND a.sure > 0
	GROUP BY b.emp_id,c.code,c.name,c.st_dut,c.st_work
) a
LEFT JOIN 
(
	SELECT a.emp_id,SUM(a.m_sums) AS m_sums
	FROM s_depotsaleplandayemp AS a
	WHERE a.depot_id=@Depot_Id
	AND a.sale_date BETWEEN @filter_begdate AND @filter_enddate
	GROUP BY a.emp_id
) b ON a.emp_id=b.emp_id"));
            }
            // Binds @filter_begdate, @filter_enddate and @Depot_Id. @begdate is declared and set
            // inside the batch itself, so it is never passed in.
            sql.Execute(new { filter_begdate, filter_enddate, Depot_Id });
            return sql.TableName;
        }

        /// <summary>
        /// dpt查询按天临时营业员分析统计
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public string QueryReportDptDayEmp(DbReport db, CloudParamEntity param, string Depot_Id)
        {
            // Builds one row per sale day and salesperson for the single store @Depot_Id. The
            // target is that salesperson's plan for that exact day, and completion, discount and
            // per-receipt figures are computed from the day's lines.
            var sql = new SqlBuilderEntity(db);

            // These locals feed only the @begdate computation's parameters through Execute;
            // Execute below re-reads the same keys from param.
            var filter_begdate = param.Get("filter_begdate").Value;   // 开始时间
            var filter_enddate = param.Get("filter_enddate").Value;   // 结束时间
            sql.AddPowerDepot(param);

            var deptparams = JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));//店铺参数

            // Chooses the shortened window under the same P1021 and ProxyUser rule as the other
            // single-store reports.
            if (deptparams.GetInt32("P1021") > 0 && param.UserType == EnumUserType.ProxyUser)
            {
                // The plan row joins each sale line on salesperson, store and same day (DATEDIFF
                // in days equal to 0), so its m_sums repeats on every line of that day. MAX takes
                // it once where SUM would multiply it, for example a plan of 2 over 5 lines gives
                // SUM 10 but MAX 2. disc averages the discount column over total quantity: two
                // single-item lines with 0.8 and 0.9 give 1.7 / 2 = 0.85. A NULL discount counts
                // as 1, and a total quantity of 0 gives 1. reach_rate is sums / sale_plan / 10000,
                // so sums 8000 against a plan of 2 gives 0.4.
                sql.Append(string.Format(@"
declare @begdate datetime
set @begdate=case when DATEDIFF(day, @filter_begdate ,DATEADD(DAY,-{0},@filter_enddate))<0 then @filter_begdate else  DATEADD(DAY,-{1},@filter_enddate) end


SELECT  main.sale_date                    --销售日期
       ,main.emp_id                       --营业员ID
       ,main.emp_code                     --营业员编号
       ,main.emp_name                     --营业员名称
       ,main.st_dut
       ,main.st_work
       ,main.sale_plan AS m_sums             --销售目标(目标金额)
       ,main.nums AS re_nums                 --销售产品数量
       ,main.sums AS re_sums                 --销售金额
       ,main.fums AS re_fums                --实销金额
       ,CASE WHEN main.sale_plan=0 THEN 0 ELSE main.sums/main.sale_plan/10000 END AS reach_rate                    --完成率
       ,main.singular_nums AS stroke_number  --单量(销售笔数)
       ,main.disc AS discount_rate           --平均折扣
       ,CASE WHEN main.singular_nums=0 THEN 0 ELSE CAST(main.nums*1.00/main.singular_nums AS DECIMAL(18,2)) END AS join_rate                     --连带率
       ,CASE WHEN main.singular_nums=0 THEN 0 ELSE main.sums/main.singular_nums END AS k_price                       --客单价
       ,CASE WHEN main.nums=0 THEN 0 ELSE main.sums/main.nums END AS j_price                       --件单价
INTO @@temptable
FROM ( 
	SELECT c.code AS emp_code
          ,c.name AS emp_name
          ,c.st_dut
          ,c.st_work
          ,CAST(a.sure_date AS DATE) AS sale_date
          ,b.emp_id
          ,COUNT(DISTINCT a.id) AS singular_nums
          ,SUM(ISNULL(b.nums,0)) AS nums
          ,SUM(ISNULL(b.nums,0)*ISNULL(b.s_price,0)) AS sums
          ,SUM(ISNULL(b.nums,0)*ISNULL(b.fcalcprice,0)) AS fums
          ,CASE WHEN SUM(ISNULL(b.nums,0))=0 THEN 1 ELSE SUM(ISNULL(b.discount,1))/SUM(ISNULL(b.nums,0)) END AS disc
          ,MAX(ISNULL(mb.m_sums,0)) AS sale_plan
	FROM u_retail AS a (NOLOCK)
	INNER JOIN u_retailsub AS b (NOLOCK) ON b.code=a.id
	LEFT JOIN b_employe AS c ON c.id=b.emp_id
	LEFT JOIN s_depotsaleplandayemp AS mb ON mb.emp_id=c.id AND mb.depot_id=a.depot_id AND DATEDIFF(DAY,a.sure_date,mb.sale_date)=0
	WHERE a.depot_id = @Depot_Id 
	AND a.sure_date BETWEEN @begdate AND @filter_enddate
    AND a.sure > 0
	GROUP BY c.code,c.name,c.st_dut,c.st_work,CAST(a.sure_date AS DATE),b.emp_id 
) AS main;", deptparams.GetInt32("P1021") + 1, deptparams.GetInt32("P1021") + 1));
            }
            else
            {
                // Has the same structure as the shortened branch, over the full requested range.
                // Here the plan join still uses the day match, so days without a plan row get
                // sale_plan 0 and reach_rate 0.
                sql.Append(@"
SELECT main.sale_date                      --销售日期
      ,main.emp_id                         --营业员ID
      ,main.emp_code                       --营业员编号
      ,main.emp_name                       --营业员名称
      ,main.st_dut
      ,main.st_work
      ,main.sale_plan AS m_sums             --销售目标(目标金额)
      ,main.nums AS re_nums                 --销售产品数量
      ,main.sums AS re_sums                 --销售金额
      ,main.fums AS re_fums                 --实销金额
      ,CASE WHEN main.sale_plan = 0 THEN 0 ELSE main.sums / main.sale_plan / 10000 END AS reach_rate                    --完成率
      ,main.singular_nums AS stroke_number  --单量(销售笔数)
      ,main.disc AS discount_rate           --平均折扣
      ,CASE WHEN main.singular_nums = 0 THEN 0 ELSE CAST(main.nums*1.00 / main.singular_nums AS DECIMAL(18,2)) END AS join_rate                     --连带率
      ,CASE WHEN main.singular_nums = 0 THEN 0 ELSE main.sums / main.singular_nums END AS k_price                       --客单价
      ,CASE WHEN main.nums = 0 THEN 0 ELSE main.sums / main.nums END AS j_price                       --件单价
INTO @@temptable 
FROM (
    SELECT c.code AS emp_code
          ,c.name AS emp_name
          ,c.st_dut
          ,c.st_work
          ,CAST(a.sure_date AS date) AS sale_date
          ,b.emp_id
          ,COUNT(DISTINCT a.id) AS singular_nums
          ,SUM(ISNULL(b.nums, 0)) AS nums
          ,SUM(ISNULL(b.nums, 0) * ISNULL(b.s_price, 0)) AS sums
          ,SUM(ISNULL(b.nums, 0) * ISNULL(b.fcalcprice, 0)) AS fums
          ,CASE WHEN SUM(ISNULL(b.nums, 0)) = 0 THEN 1 ELSE SUM(ISNULL(b.discount, 1)) / SUM(ISNULL(b.nums, 0)) END AS disc
          ,MAX(ISNULL(mb.m_sums, 0)) AS sale_plan
    FROM u_retail AS a (NOLOCK)
    INNER JOIN u_retailsub AS b (NOLOCK) ON b.code = a.id
    LEFT JOIN b_employe AS c ON c.id = b.emp_id
    LEFT JOIN s_depotsaleplandayemp AS mb ON mb.emp_id = c.id AND mb.depot_id = a.depot_id AND datediff (DAY, a.sure_date, mb.sale_date) = 0
    WHERE a.depot_id = @Depot_Id
    AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
    AND a.sure > 0
    GROUP BY c.code,c.name,c.st_dut,c.st_work,CAST(a.sure_date AS date),b.emp_id
) AS main;");
            }
            // Supplies the date parameters from param again rather than from the locals above; the
            // values are the same keys, plus @Depot_Id.
            sql.Execute(new { filter_begdate = param.Get("filter_begdate").Value, filter_enddate = param.Get("filter_enddate").Value, Depot_Id });
            return sql.TableName;
        }

        /// <summary>
        /// dpt查询临时店铺销售类型统计
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public string QueryReportDptSellType(DbReport db, CloudParamEntity param, string Depot_Id)
        {
            // Summarises one store's confirmed sales by receipt selltype, with quantity, sale and
            // settlement amounts, receipt count, average discount and the per-receipt and per-item
            // ratios. There is no salesperson or target.
            var sql = new SqlBuilderEntity(db);
            sql.AddPowerDepot(param);

            var filter_begdate = param.Get("filter_begdate").Value;   // 开始时间
            var filter_enddate = param.Get("filter_enddate").Value;   // 结束时间

           
            // As in the other single-store reports, P1021 comes from param.Depot_Id's paramjson
            // while the rows come from the Depot_Id argument.
            var deptparams = JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));//店铺参数

            // The shortened branch differs from the full one only in using @begdate as the start
            // of the range.
            if (deptparams.GetInt32("P1021") > 0 && param.UserType == EnumUserType.ProxyUser)
            {
                // Groups by retail.selltype alone, so each output row covers every salesperson's
                // lines at the store for that type. disc uses the same rule as the daily report:
                // summed discount (NULL as 1) over total quantity, or 1 when the quantity is 0.
                // Example: 4 receipts with 10 items and 2000 in sales give join_rate 2.50, k_price
                // 500 and j_price 200.
                sql.Append(string.Format(@"
declare @begdate datetime
set @begdate=case when DATEDIFF(day, @filter_begdate ,DATEADD(DAY,-{0},@filter_enddate))<0 then @filter_begdate else  DATEADD(DAY,-{1},@filter_enddate) end

SELECT main.selltype        --单据类型
      ,main.nums AS re_nums        --销售产品数量
      ,main.sums AS re_sums        --销售金额
      ,main.fums AS re_fums        --实销金额
      ,main.singular_nums AS stroke_number     --单量(销售笔数)
      ,main.disc AS discount_rate      --平均折扣
      ,CASE WHEN main.singular_nums = 0 THEN 0 ELSE CAST(main.nums*1.00 / main.singular_nums AS DECIMAL(18,2)) END AS join_rate        --连带率
      ,CASE WHEN main.singular_nums = 0 THEN 0 ELSE main.sums / main.singular_nums END AS k_price      --客单价
      ,CASE WHEN main.nums = 0 THEN 0 ELSE main.sums / main.nums END AS j_price        --件单价
INTO @@temptable 
FROM (
    SELECT retail.selltype
          ,COUNT(DISTINCT retail.id) AS singular_nums
          ,SUM(ISNULL(retailsub.nums, 0)) AS nums
          ,SUM(ISNULL(retailsub.nums, 0) * ISNULL(retailsub.s_price, 0)) AS sums
          ,SUM(ISNULL(retailsub.nums, 0) * ISNULL(retailsub.fcalcprice, 0)) AS fums
          ,CASE WHEN SUM(ISNULL(retailsub.nums, 0)) = 0 THEN 1 ELSE SUM(ISNULL(retailsub.discount, 1)) / SUM(ISNULL(retailsub.nums, 0)) END AS disc
    FROM u_retail AS retail (NOLOCK)
    INNER JOIN u_retailsub AS retailsub (NOLOCK) ON retailsub.code = retail.id
    WHERE retail.depot_id = @Depot_Id
    AND retail.sure_date BETWEEN @begdate AND @filter_enddate
    AND retail.sure > 0
    GROUP BY retail.selltype
) main;", deptparams.GetInt32("P1021") + 1, deptparams.GetInt32("P1021") + 1));

            }
            else
            {
                // Full-range branch; keep its column list identical to the shortened branch so
                // both produce the same result shape.
                sql.Append(@"
SELECT  main.selltype       --单据类型
       ,main.nums AS re_nums       --销售产品数量
       ,main.sums AS re_sums       --销售金额
       ,main.fums AS re_fums       --实销金额
       ,main.singular_nums AS stroke_number  --单量(销售笔数)
       ,main.disc AS discount_rate           --平均折扣
       ,CASE WHEN main.singular_nums=0 THEN 0 ELSE CAST(main.nums*1.00/main.singular_nums AS DECIMAL(18,2)) END AS join_rate       --连带率
       ,CASE WHEN main.singular_nums=0 THEN 0 ELSE main.sums/main.singular_nums END k_price     --客单价
       ,CASE WHEN main.nums=0 THEN 0 ELSE main.sums/main.nums END AS j_price       --件单价
INTO @@temptable 
FROM ( 
    SELECT retail.selltype,COUNT(DISTINCT retail.id) singular_nums,SUM(ISNULL(retailsub.nums,0)) AS nums,
           SUM(ISNULL(retailsub.nums,0)*ISNULL(retailsub.s_price,0)) sums,SUM(ISNULL(retailsub.nums,0)*ISNULL(retailsub.fcalcprice,0)) AS fums,
           CASE WHEN SUM(ISNULL(retailsub.nums,0))=0 THEN 1 ELSE SUM(ISNULL(retailsub.discount,1))/SUM(ISNULL(retailsub.nums,0)) END AS disc
    FROM u_retail AS retail (NOLOCK)
    INNER JOIN u_retailsub AS retailsub (NOLOCK) ON retailsub.code=retail.id
    WHERE retail.depot_id=@Depot_Id 
    AND retail.sure_date BETWEEN @filter_begdate AND @filter_enddate
    AND retail.sure > 0
    GROUP BY retail.selltype 
) AS main;");
            }


            sql.Execute(new { filter_begdate = param.Get("filter_begdate").Value, filter_enddate = param.Get("filter_enddate").Value, Depot_Id });
            return sql.TableName;
        }

        /// <summary>
        /// dpt查询临时门店营业员销售类型统计
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public string QueryReportDptSellTypeEmp(DbReport db, CloudParamEntity param, string Depot_Id)
        {
            // Summarises one store's sales per receipt selltype and salesperson, and sets each row
            // against the salesperson's target for the whole window.
            var sql = new SqlBuilderEntity(db);
            sql.AddPowerDepot(param);

            var filter_begdate = param.Get("filter_begdate").Value;   // 开始时间
            var filter_enddate = param.Get("filter_enddate").Value;   // 结束时间

            var deptparams = JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));//店铺参数

            // Same shortened-window rule; the target subquery also switches to @begdate, so sales
            // and targets cover the same days.
            if (deptparams.GetInt32("P1021") > 0 && param.UserType == EnumUserType.ProxyUser)
            {
                // Subquery mb sums each salesperson's plan over the whole window, not per
                // selltype, so sale_plan is the same on every selltype row of one salesperson. MAX
                // returns that repeated joined value once. Each reach_rate therefore compares a
                // single selltype's sales with the full target. Example: a target of 3 with 12000
                // in one selltype and 18000 in another gives 0.4 and 0.6 after the division by
                // 10000.
                sql.Append(string.Format(@"
declare @begdate datetime
set @begdate=case when DATEDIFF(day, @filter_begdate ,DATEADD(DAY,-{0},@filter_enddate))<0 then @filter_begdate else  DATEADD(DAY,-{1},@filter_enddate) end

SELECT main.selltype       --单据类型
      ,main.emp_id        --营业员ID
      ,main.emp_code      --营业员编号
      ,main.emp_name      --营业员名称
      ,main.st_dut
      ,main.st_work
      ,main.sale_plan AS m_sums     --销售目标(目标金额)
      ,main.nums AS re_nums      --销售产品数量
      ,main.sums AS re_sums      --销售金额
      ,main.fums AS re_fums      --实销金额
      ,CASE WHEN main.sale_plan=0 THEN 0 ELSE main.sums/main.sale_plan/10000 END AS reach_rate     --完成率
      ,main.singular_nums AS stroke_number       --单量(销售笔数)
      ,main.disc AS discount_rate        --平均折扣
      ,CASE WHEN main.singular_nums=0 THEN 0 ELSE CAST(main.nums*1.00/main.singular_nums AS DECIMAL(18,2)) END AS join_rate      --连带率
      ,CASE WHEN main.singular_nums=0 THEN 0 ELSE main.sums/main.singular_nums END AS k_price        --客单价
      ,CASE WHEN main.nums=0 THEN 0 ELSE main.sums/main.nums END AS j_price        --件单价
INTO @@temptable 
FROM ( 
    SELECT employe.code emp_code,employe.name emp_name,employe.st_dut,employe.st_work,retail.selltype,retailsub.emp_id,
          COUNT(DISTINCT retail.id) singular_nums,SUM(ISNULL(retailsub.nums,0)) nums,SUM(ISNULL(retailsub.nums,0)*ISNULL(retailsub.s_price,0)) sums,
          SUM(ISNULL(retailsub.nums,0)*ISNULL(retailsub.fcalcprice,0)) fums,
          CASE WHEN SUM(ISNULL(retailsub.nums,0))=0 THEN 1 ELSE SUM(ISNULL(retailsub.discount,1))/SUM(ISNULL(retailsub.nums,0)) END disc,MAX(ISNULL(mb.m_sums,0)) sale_plan
    FROM u_retail retail ( NOLOCK )
    INNER JOIN u_retailsub retailsub ( NOLOCK ) ON retailsub.code=retail.id
    LEFT JOIN b_employe employe ON employe.id=retailsub.emp_id
    LEFT JOIN ( 
        SELECT a.emp_id,SUM(a.m_sums) AS m_sums
        FROM s_depotsaleplandayemp a
        WHERE a.depot_id=@Depot_Id AND a.sale_date BETWEEN @begdate AND @filter_enddate
        GROUP BY a.emp_id 
    ) MB ON MB.emp_id=retailsub.emp_id
    WHERE retail.depot_id=@Depot_Id 
    AND retail.sure_date BETWEEN @begdate AND @filter_enddate AND retail.sure > 0
    GROUP BY  employe.code,employe.NAME,employe.st_dut,employe.st_work,retail.selltype,retailsub.emp_id 
) AS main;", deptparams.GetInt32("P1021") + 1, deptparams.GetInt32("P1021") + 1));

            }
            else
            {
                // Full-range branch with the same grouping and whole-window target per
                // salesperson, using @filter_begdate for both sales and plans.
                sql.Append(@"
SELECT main.selltype        --销售日期
      ,main.emp_id      --营业员ID
      ,main.emp_code        --营业员编号
      ,main.emp_name        --营业员名称
      ,main.st_dut
      ,main.st_work
      ,main.sale_plan AS m_sums        --销售目标(目标金额)
      ,main.nums AS re_nums        --销售产品数量
      ,main.sums AS re_sums        --销售金额
      ,main.fums AS re_fums        --实销金额
      ,CASE WHEN main.sale_plan = 0 THEN 0 ELSE main.sums / main.sale_plan / 10000 END AS reach_rate       --完成率
      ,main.singular_nums AS stroke_number     --单量(销售笔数)
      ,main.disc AS discount_rate      --平均折扣
      ,CASE WHEN main.singular_nums = 0 THEN 0 ELSE CAST(main.nums*1.00 / main.singular_nums AS DECIMAL(18,2)) END AS join_rate        --连带率
      ,CASE WHEN main.singular_nums = 0 THEN 0 ELSE main.sums / main.singular_nums END AS k_price      --客单价
      ,CASE WHEN main.nums = 0 THEN 0 ELSE main.sums / main.nums END AS j_price        --件单价
INTO @@temptable 
FROM (
    SELECT employe.code AS emp_code
          ,employe.name AS emp_name
          ,employe.st_dut
          ,employe.st_work
          ,retail.selltype
          ,retailsub.emp_id
          ,COUNT(DISTINCT retail.id) AS singular_nums
          ,SUM(ISNULL(retailsub.nums, 0)) AS nums
          ,SUM(ISNULL(retailsub.nums, 0) * ISNULL(retailsub.s_price, 0)) AS sums
          ,SUM(ISNULL(retailsub.nums, 0) * ISNULL(retailsub.fcalcprice, 0)) AS fums
          ,CASE WHEN SUM(ISNULL(retailsub.nums, 0)) = 0 THEN 1 ELSE SUM(ISNULL(retailsub.discount, 1)) / SUM(ISNULL(retailsub.nums, 0)) END AS disc
          ,MAX(ISNULL(mb.m_sums, 0)) AS sale_plan
    FROM u_retail AS retail (NOLOCK)
    INNER JOIN u_retailsub AS retailsub (NOLOCK) ON retailsub.code = retail.id
    LEFT JOIN b_employe AS employe ON employe.id = retailsub.emp_id
    LEFT JOIN 
    (
        SELECT a.emp_id,SUM(a.m_sums) AS m_sums
        FROM s_depotsaleplandayemp AS a
        WHERE a.depot_id = @Depot_Id
        AND a.sale_date BETWEEN @filter_begdate AND @filter_enddate
        GROUP BY a.emp_id
    ) AS mb ON mb.emp_id = retailsub.emp_id
    WHERE retail.depot_id = @Depot_Id AND retail.sure_date BETWEEN @filter_begdate AND @filter_enddate
    AND retail.sure > 0
    GROUP BY employe.code, employe.name,employe.st_dut,employe.st_work,retail.selltype, retailsub.emp_id
) AS main;");
            }
            // Binds the range and @Depot_Id; this batch does not read #dpt.
            sql.Execute(new { filter_begdate = param.Get("filter_begdate").Value, filter_enddate = param.Get("filter_enddate").Value, Depot_Id });

            return sql.TableName;
        }

        /// <summary>
        /// 查询门店营业员销售对比统计(门店切换用)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetSalespersonPerformanceQuery(DbReport db, CloudParamEntity param)
        {
            // Builds one row per employee whose b_employe.depot_id is a permitted store, including
            // employees with no sales. The row is inserted with its summed target, and the other
            // columns are then filled by a sequence of UPDATEs. #temp_id holds the ids of every
            // confirmed receipt in the range from any store, and several UPDATEs restrict their
            // receipts by joining it.
            var sql = new SqlBuilderEntity(db);
            // Must run before appending, because the base INSERT keeps only stores whose id exists
            // in #dpt.
            sql.AddPowerDepot(param);
            // The UPDATE order matters. sale_sums and sale_nums are set first, sale_plan_rate
            // reads sale_sums, and sale_singular is set before joint_rate and customer_price read
            // it. Unit_price reads sale_sums and sale_nums. A column an UPDATE finds no match for
            // stays NULL, and the later ratio steps treat it as 0 through ISNULL. The identity id
            // is the key the last three UPDATEs use to rewrite each row from its own values.
            // Example: a target of 5 and sale_sums of 40000 give sale_plan_rate 40000 / (5 ×
            // 10000) = 0.8.
            sql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_id') <> 0 DROP TABLE #temp_id;
SELECT id 
INTO #temp_id
FROM u_retail AS a
WHERE a.sure_date BETWEEN @filter_begdate AND @filter_enddate
AND a.sure > 0

IF OBJECT_ID('tempdb..#depotemployesaleinfo') <> 0 DROP TABLE #depotemployesaleinfo;
CREATE TABLE #depotemployesaleinfo
(
  id BIGINT IDENTITY(1,1) PRIMARY KEY ,
  depot_id BIGINT ,     --店铺id
  depot_code VARCHAR(200) ,     --店铺code
  depot_name VARCHAR(200) ,
  employe_id BIGINT ,
  employe_code VARCHAR(200) ,
  employe_name VARCHAR(200) ,
  employe_st_dut VARCHAR(200) ,
  employe_st_work VARCHAR(200) ,
  sale_plan_sums DECIMAL(18,6) ,
  sale_nums DECIMAL(18,6) ,
  sale_sums DECIMAL(18,6) ,
  sale_plan_rate DECIMAL(18,6) ,        --目标达成率
  sale_singular DECIMAL(18,6) ,     --销售单数(笔数)
  disc_rate DECIMAL(18,6) ,     --折扣率
  joint_rate DECIMAL(18,6) ,        --连带率
  customer_price DECIMAL(18,6) ,        --客单价
  unit_price DECIMAL(18,6)      --件数单价
);

--插入基础数据
INSERT INTO #depotemployesaleinfo ( depot_id,depot_code,depot_name,employe_id,employe_code,employe_name,employe_st_dut,employe_st_work,sale_plan_sums )
SELECT a.id depot_id,a.depotid depot_code,a.s_name depot_name,b.id emp_id,b.code emp_code,b.name emp_name,b.st_dut,
       b.st_work,SUM(ISNULL(c.m_sums,0)) sale_plan_sums
FROM b_depot AS a
INNER JOIN b_employe AS b ON b.depot_id = a.id
LEFT JOIN s_depotsaleplandayemp AS c ON c.depot_id=a.id AND c.emp_id=b.id AND c.sale_date BETWEEN @filter_begdate AND @filter_enddate
WHERE EXISTS (SELECT 1 FROM #dpt dpt WHERE  dpt.id=a.id)
GROUP BY a.id,a.depotid,a.s_name,b.id,b.code,b.name,b.st_dut,b.st_work;

--计算销售金额
UPDATE #depotemployesaleinfo
SET #depotemployesaleinfo.sale_sums=main.sale_sums
FROM ( 
    SELECT a.depot_id,a.employe_id,SUM(ISNULL(b.sums,0)) sale_sums
    FROM #depotemployesaleinfo AS a
    LEFT JOIN u_retailemp AS b ON b.emp_id = a.employe_id
    INNER JOIN #temp_id AS c ON b.code = c.id
    GROUP BY a.depot_id,a.employe_id 
) AS main
WHERE main.depot_id = #depotemployesaleinfo.depot_id AND main.employe_id = #depotemployesaleinfo.employe_id;

--计算销售产品数量
UPDATE #depotemployesaleinfo
SET #depotemployesaleinfo.sale_nums = main.sale_nums
FROM ( 
    SELECT a.depot_id,a.employe_id,SUM(ISNULL(c.nums,0)) sale_nums,SUM(b.sums) sale_sums
    FROM #depotemployesaleinfo a
    LEFT JOIN u_retailemp b ON b.emp_id = a.employe_id
    INNER JOIN u_retailsub c ON c.code = b.code
    INNER JOIN #temp_id AS d ON c.code = d.id
    GROUP BY a.depot_id,a.employe_id 
) AS main
WHERE main.depot_id = #depotemployesaleinfo.depot_id AND main.employe_id=#depotemployesaleinfo.employe_id;

--计算计划完成度
UPDATE #depotemployesaleinfo
SET #depotemployesaleinfo.sale_plan_rate=main.sale_plan_rate
FROM ( 
    SELECT depot_id ,
           employe_id ,
           CASE WHEN ISNULL(main.sale_plan_sums,0)=0 THEN 0 ELSE ISNULL(main.sale_sums,0)/(ISNULL(main.sale_plan_sums,0)*10000)
           END sale_plan_rate
    FROM #depotemployesaleinfo main 
) AS main
WHERE main.depot_id=#depotemployesaleinfo.depot_id AND main.employe_id=#depotemployesaleinfo.employe_id;

--计算单数
UPDATE #depotemployesaleinfo
SET sale_singular = main.counts
FROM ( 
    SELECT main.depot_id,main.employe_id,COUNT(retail.id) counts
    FROM #depotemployesaleinfo main
    INNER JOIN u_retailemp retailemp ( NOLOCK ) ON retailemp.emp_id=main.employe_id
    INNER JOIN u_retail AS retail ( NOLOCK ) ON retail.id=retailemp.code AND retail.depot_id=main.depot_id
    WHERE retail.sure_date BETWEEN @filter_begdate AND @filter_enddate 
    AND retail.sure > 0
    GROUP BY main.depot_id,main.employe_id 
) AS main
WHERE main.depot_id=#depotemployesaleinfo.depot_id AND main.employe_id=#depotemployesaleinfo.employe_id;

--计算折扣率
UPDATE #depotemployesaleinfo
SET #depotemployesaleinfo.disc_rate = main.disc_rate
FROM ( 
    SELECT main.depot_id,main.employe_id
          ,CASE WHEN SUM(ISNULL(retailsub.nums,0)*ISNULL(retailsub.x_price,0))=0 THEN 0
                ELSE SUM(ISNULL(retailsub.nums,0)*ISNULL(retailsub.s_price,0))/SUM(ISNULL(retailsub.nums,0)*ISNULL(retailsub.x_price,0))
           END AS disc_rate
    FROM #depotemployesaleinfo main
    INNER JOIN u_retail retail ( NOLOCK ) ON retail.depot_id=main.depot_id
    INNER JOIN u_retailemp retailemp ( NOLOCK ) ON retailemp.code=retail.id AND retailemp.emp_id=main.employe_id
    INNER JOIN u_retailsub retailsub ( NOLOCK ) ON retailsub.code=retail.id
    WHERE retailsub.cr_date BETWEEN @filter_begdate AND @filter_enddate 
    AND retail.sure > 0
    GROUP BY main.depot_id,main.employe_id 
) AS main
WHERE main.depot_id=#depotemployesaleinfo.depot_id AND main.employe_id=#depotemployesaleinfo.employe_id;

--计算连带率
UPDATE #depotemployesaleinfo
SET #depotemployesaleinfo.joint_rate=main.joint_rate
FROM ( 
SELECT id ,
	   CASE WHEN ISNULL(main.sale_singular,0)=0 THEN 0
	  	   ELSE CAST(ISNULL(main.sale_nums,0)*1.00/main.sale_singular AS DECIMAL(18,2))
       END AS joint_rate
FROM #depotemployesaleinfo main ) main
WHERE main.id=#depotemployesaleinfo.id;

--客单价
UPDATE #depotemployesaleinfo
SET #depotemployesaleinfo.customer_price=main.customer_price
FROM ( 
	SELECT main.id ,
           CASE WHEN ISNULL(main.sale_singular,0)=0 THEN 0
                ELSE ISNULL(main.sale_sums,0)/main.sale_singular
           END AS customer_price
    FROM #depotemployesaleinfo main 
) main
WHERE main.id=#depotemployesaleinfo.id;

--计算件单价
UPDATE #depotemployesaleinfo
SET #depotemployesaleinfo.unit_price=main.unit_price
FROM ( 
	SELECT main.id ,
		   CASE WHEN ISNULL(main.sale_nums,0)=0 THEN 0
				ELSE ISNULL(main.sale_sums,0)/main.sale_nums
		   END AS unit_price
	FROM #depotemployesaleinfo main 
) AS main
WHERE main.id=#depotemployesaleinfo.id;

SELECT *
INTO @@temptable 
FROM #depotemployesaleinfo;");
            // The columns come from different sources. sale_sums adds u_retailemp.sums matched on
            // the employee only, so receipts from any store in #temp_id count toward the row.
            // sale_nums adds every u_retailsub line of those receipts, and sale_singular counts
            // receipts at the row's own store. disc_rate selects lines by retailsub.cr_date
            // instead of sure_date. joint_rate, customer_price and unit_price divide these columns
            // as stored, returning 0 on a zero or NULL denominator.
            sql.Execute(new { filter_begdate = param.Get("filter_begdate").Value, filter_enddate = param.Get("filter_enddate").Value });
            // Returns the builder's TableName; the result holds every #depotemployesaleinfo
            // column, the identity id included.
            return sql.TableName;
        }

        /// <summary>
        /// 查询门店销售对比统计(门店切换用)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetSalespersonDepotQuery(DbReport db, CloudParamEntity param)
        {
            // Produces the store-level counterpart of GetSalespersonPerformanceQuery. It has one
            // row per permitted store and fills the same metric columns through the same ordered
            // UPDATE sequence, without employee columns.
            var sql = new SqlBuilderEntity(db);
            // Must be called before the batch below, because its INSERT keeps only stores whose id
            // exists in #dpt.
            sql.AddPowerDepot(param);
            // The base INSERT keeps stores that have any u_retail row and adds each store's
            // target once.
            sql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_id') <> 0 DROP TABLE #temp_id;
SELECT id 
INTO #temp_id
FROM u_retail AS a
WHERE a.sure_date BETWEEN @filter_begdate AND @filter_enddate
AND a.sure > 0

IF OBJECT_ID('tempdb..#depotemployesaleinfo') <> 0 DROP TABLE #depotemployesaleinfo;
CREATE TABLE #depotemployesaleinfo
(
  id BIGINT IDENTITY(1,1) PRIMARY KEY ,
  depot_id BIGINT ,     --店铺id
  depot_code VARCHAR(200) ,     --店铺code
  depot_name VARCHAR(200) ,
  sale_plan_sums DECIMAL(18,6) ,
  sale_nums DECIMAL(18,6) ,
  sale_sums DECIMAL(18,6) ,
  sale_plan_rate DECIMAL(18,6) ,        --目标达成率
  sale_singular DECIMAL(18,6) ,     --销售单数(笔数)
  disc_rate DECIMAL(18,6) ,     --折扣率
  joint_rate DECIMAL(18,6) ,        --连带率
  customer_price DECIMAL(18,6) ,        --客单价
  unit_price DECIMAL(18,6)      --件数单价
);

--插入基础数据
INSERT INTO #depotemployesaleinfo ( depot_id,depot_code,depot_name,sale_plan_sums )
SELECT a.id depot_id,a.depotid depot_code,a.s_name depot_name,SUM(ISNULL(c.m_sums,0)) sale_plan_sums
FROM b_depot AS a
INNER JOIN (SELECT DISTINCT depot_id FROM u_retail) AS b ON b.depot_id = a.id
LEFT JOIN s_depotsaleplandayemp AS c ON c.depot_id=a.id AND c.sale_date BETWEEN @filter_begdate AND @filter_enddate
WHERE EXISTS (SELECT 1 FROM #dpt dpt WHERE  dpt.id=a.id)
GROUP BY a.id,a.depotid,a.s_name;

--计算销售金额
UPDATE #depotemployesaleinfo
SET #depotemployesaleinfo.sale_sums=main.sale_sums
FROM ( 
    SELECT a.depot_id,SUM(ISNULL(c.sums,0)) sale_sums
    FROM #depotemployesaleinfo AS a
    LEFT JOIN u_retail AS b ON a.depot_id = b.depot_id
    LEFT JOIN u_retailemp AS c ON b.id = c.code
    INNER JOIN #temp_id AS d ON c.code = d.id
    GROUP BY a.depot_id
) AS main
WHERE main.depot_id = #depotemployesaleinfo.depot_id;

--计算销售产品数量
UPDATE #depotemployesaleinfo
SET #depotemployesaleinfo.sale_nums = main.sale_nums
FROM ( 
    SELECT a.depot_id,SUM(ISNULL(d.nums,0)) sale_nums,SUM(c.sums) sale_sums
    FROM #depotemployesaleinfo a
    LEFT JOIN u_retail AS b ON a.depot_id = b.depot_id
    LEFT JOIN (SELECT code,SUM(sums) sums FROM u_retailemp GROUP BY code) c ON c.code = b.id
    INNER JOIN u_retailsub d ON d.code = b.id
    INNER JOIN #temp_id AS e ON c.code = e.id
    GROUP BY a.depot_id
) AS main
WHERE main.depot_id = #depotemployesaleinfo.depot_id;

--计算计划完成度
UPDATE #depotemployesaleinfo
SET #depotemployesaleinfo.sale_plan_rate=main.sale_plan_rate
FROM ( 
    SELECT depot_id ,
           CASE WHEN ISNULL(main.sale_plan_sums,0)=0 THEN 0 ELSE ISNULL(main.sale_sums,0)/(ISNULL(main.sale_plan_sums,0)*10000)
           END sale_plan_rate
    FROM #depotemployesaleinfo main 
) AS main
WHERE main.depot_id=#depotemployesaleinfo.depot_id;

--计算单数
UPDATE #depotemployesaleinfo
SET sale_singular = main.counts
FROM ( 
    SELECT main.depot_id,COUNT(retail.id) counts
    FROM #depotemployesaleinfo main
    INNER JOIN u_retail AS retail ( NOLOCK ) ON retail.depot_id=main.depot_id
    WHERE retail.sure_date BETWEEN @filter_begdate AND @filter_enddate 
    AND retail.sure > 0
    GROUP BY main.depot_id
) AS main
WHERE main.depot_id=#depotemployesaleinfo.depot_id;

--计算折扣率
UPDATE #depotemployesaleinfo
SET #depotemployesaleinfo.disc_rate = main.disc_rate
FROM ( 
    SELECT main.depot_id
          ,CASE WHEN SUM(ISNULL(retailsub.nums,0)*ISNULL(retailsub.x_price,0))=0 THEN 0
                ELSE SUM(ISNULL(retailsub.nums,0)*ISNULL(retailsub.s_price,0))/SUM(ISNULL(retailsub.nums,0)*ISNULL(retailsub.x_price,0))
           END AS disc_rate
    FROM #depotemployesaleinfo main
    INNER JOIN u_retail retail ( NOLOCK ) ON retail.depot_id=main.depot_id
    INNER JOIN u_retailsub retailsub ( NOLOCK ) ON retailsub.code=retail.id
    WHERE retailsub.cr_date BETWEEN @filter_begdate AND @filter_enddate 
    AND retail.sure > 0
    GROUP BY main.depot_id
) AS main
WHERE main.depot_id=#depotemployesaleinfo.depot_id;

--计算连带率
UPDATE #depotemployesaleinfo
SET #depotemployesaleinfo.joint_rate=main.joint_rate
FROM ( 
SELECT id ,
	   CASE WHEN ISNULL(main.sale_singular,0)=0 THEN 0
	  	   ELSE CAST(ISNULL(main.sale_nums,0)*1.00/main.sale_singular AS DECIMAL(18,2))
       END AS joint_rate
FROM #depotemployesaleinfo main ) main
WHERE main.id=#depotemployesaleinfo.id;

--客单价
UPDATE #depotemployesaleinfo
SET #depotemployesaleinfo.customer_price=main.customer_price
FROM ( 
	SELECT main.id ,
           CASE WHEN ISNULL(main.sale_singular,0)=0 THEN 0
                ELSE ISNULL(main.sale_sums,0)/main.sale_singular
           END AS customer_price
    FROM #depotemployesaleinfo main 
) main
WHERE main.id=#depotemployesaleinfo.id;

--计算件单价
UPDATE #depotemployesaleinfo
SET #depotemployesaleinfo.unit_price=main.unit_price
FROM ( 
	SELECT main.id ,
		   CASE WHEN ISNULL(main.sale_nums,0)=0 THEN 0
				ELSE ISNULL(main.sale_sums,0)/main.sale_nums
		   END AS unit_price
	FROM #depotemployesaleinfo main 
) AS main
WHERE main.id=#depotemployesaleinfo.id;

SELECT *
INTO @@temptable 
FROM #depotemployesaleinfo;");
            // sale_sums adds u_retailemp.sums over the store's receipts found in #temp_id. For
            // sale_nums, the shares are first grouped per receipt in subquery c, so each sale line
            // is counted once even when several employees share the receipt. Its INNER JOIN on
            // c.code leaves out receipts with no u_retailemp row. sale_singular counts every
            // confirmed receipt at the store in the range, and disc_rate again selects lines by
            // cr_date. Stores with no sales keep NULL sums and 0 ratios.
            sql.Execute(new { filter_begdate = param.Get("filter_begdate").Value, filter_enddate = param.Get("filter_enddate").Value });
            // Returns the builder's TableName after the single Execute; every UPDATE in the batch
            // has already been applied by then.
            return sql.TableName;
        }

        /// <summary>
        /// 开单员绩效查询门店
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public string QueryTheStoreDpt(DbReport db, CloudParamEntity param, string Depot_Id)
        {
            // Summarises billing-employee performance for one store using u_retailemp, the
            // per-receipt employee share, instead of sale lines. Each row holds the share total,
            // the share row count and the target completion.
            var sql = new SqlBuilderEntity(db);

            var deptparams = JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));//店铺参数
            // These locals are bound to @filter_begdate and @filter_enddate by the shorthand
            // anonymous object in Execute, so their names must match the SQL parameter names.
            var filter_begdate = param.Get("filter_begdate").Value;   // 开始时间
            var filter_enddate = param.Get("filter_enddate").Value;   // 结束时间

            // The same P1021 and ProxyUser rule decides whether @begdate replaces @filter_begdate
            // in both the share and the target subqueries.
            if (deptparams.GetInt32("P1021") > 0 && param.UserType == EnumUserType.ProxyUser)
            {
                // In subquery retail, m_sums is the summed share and stroke_number is COUNT(c.id),
                // which is one per u_retailemp row joined to the employee. In subquery b, m_sums
                // is the summed target, and reach_rate is retail.m_sums / b.m_sums with no further
                // divisor. Example: shares of 6000 against a target of 20000 give 0.3, and a NULL
                // or zero target gives 0. The INNER JOIN to b_employe leaves out shares whose
                // emp_id has no employee row.
                sql.Sql.AppendLine(string.Format(@"

declare @begdate datetime
set @begdate=case when DATEDIFF(day, @filter_begdate ,DATEADD(DAY,-{0},@filter_enddate))<0 then @filter_begdate else  DATEADD(DAY,-{1},@filter_enddate) end

                                SELECT  retail.emp_id ,
                                retail.emp_code AS emp_code ,
                                retail.name AS emp_name ,
                                retail.st_dut,retail.st_work,
                                b.m_sums ,
                                retail.stroke_number, --【销售笔数】 
                                retail.m_sums AS re_msums,
                                CASE ISNULL(b.m_sums, 0)WHEN 0 THEN 0 ELSE retail.m_sums / b.m_sums END AS reach_rate 
                                    into @@temptable 
                                    FROM (
	                                    SELECT    
			                                    c.code emp_code,
			                                    c.name,
			                                    b.emp_id,
                                                c.st_dut,
                                                c.st_work,
			                                    SUM(b.sums) m_sums ,
			                                    COUNT(c.id) stroke_number
			
                                              FROM      u_retail a (NOLOCK)
                                                        INNER JOIN dbo.u_retailemp b (NOLOCK) ON a.id = b.code
                                                        INNER JOIN dbo.b_employe c ON b.emp_id = c.id
	                                    WHERE a.depot_id=@Depot_Id
	                                    AND a.sure_date BETWEEN @begdate  AND @filter_enddate
                                        and a.sure > 0
	                                    GROUP BY b.emp_id,c.code,c.name,c.st_dut,c.st_work
                                    ) retail
                                    LEFT JOIN 
                                    (
	                                    SELECT a.emp_id,SUM(a.m_sums) AS m_sums
	                                    FROM s_depotsaleplandayemp a
	                                    WHERE a.depot_id=@Depot_Id
	                                    AND a.sale_date BETWEEN @begdate  AND @filter_enddate
	                                    GROUP BY a.emp_id
                                    ) b ON retail.emp_id=b.emp_id", deptparams.GetInt32("P1021") + 1, deptparams.GetInt32("P1021") + 1));

            }
            else
            {
                // Full-range branch; its SQL matches the shortened branch apart from the start
                // bound.
                sql.Sql.AppendLine(string.Format(@"
                                SELECT  retail.emp_id ,
                                retail.emp_code AS emp_code ,
                                retail.name AS emp_name ,
                                retail.st_dut,retail.st_work,
                                b.m_sums ,
                                retail.stroke_number, --【销售笔数】 
                                retail.m_sums AS re_msums,
                                CASE ISNULL(b.m_sums, 0)WHEN 0 THEN 0 ELSE retail.m_sums / b.m_sums END AS reach_rate 
                                    into @@temptable 
                                    FROM (
	                                    SELECT    
			                                    c.code emp_code,
			                                    c.name,
			                                    b.emp_id,
                                                c.st_dut,
                                                c.st_work,
			                                    SUM(b.sums) m_sums ,
			                                    COUNT(c.id) stroke_number
			
                                              FROM      u_retail a (NOLOCK)
                                                        INNER JOIN dbo.u_retailemp b (NOLOCK) ON a.id = b.code
                                                        INNER JOIN dbo.b_employe c ON b.emp_id = c.id
	                                    WHERE a.depot_id=@Depot_Id
	                                    AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
                                        and a.sure > 0
	                                    GROUP BY b.emp_id,c.code,c.name,c.st_dut,c.st_work
                                    ) retail
                                    LEFT JOIN 
                                    (
	                                    SELECT a.emp_id,SUM(a.m_sums) AS m_sums
	                                    FROM s_depotsaleplandayemp a
	                                    WHERE a.depot_id=@Depot_Id
	                                    AND a.sale_date BETWEEN @filter_begdate AND @filter_enddate
	                                    GROUP BY a.emp_id
                                    ) b ON retail.emp_id=b.emp_id"));

            }
            // The anonymous object supplies @filter_begdate, @filter_enddate and @Depot_Id by
            // their local variable names.
            sql.Execute(new { filter_begdate, filter_enddate, Depot_Id });
            return sql.TableName;
        }

        /// <summary>
        /// 开单员绩效查询按天门店
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public string QueryTheStoreToDayDpt(DbReport db, CloudParamEntity param, string Depot_Id)
        {
            // Breaks the single-store billing-employee report down by day. It has one row per
            // employee and calendar day, ordered newest first.
            var sql = new SqlBuilderEntity(db);

            var deptparams = JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));//店铺参数
            var filter_begdate = param.Get("filter_begdate").Value;   // 开始时间
            var filter_enddate = param.Get("filter_enddate").Value;   // 结束时间

            // The shortened window applies under the same P1021 and ProxyUser rule.
            if (deptparams.GetInt32("P1021") > 0 && param.UserType == EnumUserType.ProxyUser)
            {
                // Target subquery b sums each employee's plans over the whole window, not per day,
                // and joins to every day row. The outer GROUP BY uses the same key as the inner
                // one, so each SUM covers a single row. Every day row therefore carries the
                // whole-window target, and reach_rate compares one day's share with it. Example: a
                // target of 30000 and a day's share of 1500 give 0.05.
                sql.Sql.AppendLine(string.Format(@"        

declare @begdate datetime
set @begdate=case when DATEDIFF(day, @filter_begdate ,DATEADD(DAY,-{0},@filter_enddate))<0 then @filter_begdate else  DATEADD(DAY,-{1},@filter_enddate) end


                                SELECT  retail.emp_id ,
                                        retail.emp_code AS emp_code ,
                                        retail.name AS emp_name ,
                                        retail.st_dut,retail.st_work,
                                        SUM(b.m_sums) m_sums,
                                        SUM(retail.stroke_number) stroke_number , --【销售笔数】 
                                        SUM(retail.m_sums) AS re_msums ,
                                        CASE ISNULL(SUM(b.m_sums),0) WHEN 0 THEN 0 ELSE SUM(retail.m_sums) / SUM(b.m_sums)  END AS reach_rate,
						                retail.sure_date
                               INTO @@temptable
                                FROM    ( SELECT    c.code emp_code ,
                                                    c.name ,
                                                    b.emp_id ,
                                                    c.st_dut,c.st_work,
                                                    SUM(b.sums) m_sums ,
                                                    COUNT(c.id) stroke_number,
														CAST(a.sure_date AS DATE) sure_date
                                          FROM      u_retail a (NOLOCK)
                                                    INNER JOIN dbo.u_retailemp b (NOLOCK) ON a.id = b.code
                                                    INNER JOIN dbo.b_employe c ON b.emp_id = c.id
                                          WHERE     a.depot_id = @Depot_Id
                                                    AND a.sure_date BETWEEN @begdate AND @filter_enddate
                                                    AND a.sure > 0
                                          GROUP BY  b.emp_id ,
                                                    c.code ,
                                                    c.name,
														CAST(a.sure_date AS DATE),c.st_dut,c.st_work
                                        ) retail
                                        LEFT JOIN ( SELECT  a.emp_id ,
                                                            SUM(a.m_sums) AS m_sums
                                                    FROM    s_depotsaleplandayemp a
                                                    WHERE   a.depot_id = @Depot_Id
                                                            AND a.sale_date BETWEEN @begdate AND @filter_enddate
                                                    GROUP BY a.emp_id
                                                  ) b ON retail.emp_id = b.emp_id
						                GROUP BY 
						                retail.emp_id ,
                                        retail.emp_code,
                                        retail.st_dut,
                                        retail.st_work,
                                        retail.name ,
						                retail.sure_date
                                   ORDER BY retail.sure_date DESC ", deptparams.GetInt32("P1021") + 1, deptparams.GetInt32("P1021") + 1));

            }
            else
            {
                // Full-range branch with the same per-day grouping and whole-window target. Any
                // column change needs to be mirrored in the shortened branch.
                sql.Sql.AppendLine(string.Format(@"               
                                SELECT  retail.emp_id ,
                                        retail.emp_code AS emp_code ,
                                        retail.name AS emp_name ,
                                        retail.st_dut,retail.st_work,
                                        SUM(b.m_sums) m_sums,
                                        SUM(retail.stroke_number) stroke_number , --【销售笔数】 
                                        SUM(retail.m_sums) AS re_msums ,
                                        CASE ISNULL(SUM(b.m_sums),0) WHEN 0 THEN 0 ELSE SUM(retail.m_sums) / SUM(b.m_sums)  END AS reach_rate,
						                retail.sure_date
                               INTO @@temptable
                                FROM    ( SELECT    c.code emp_code ,
                                                    c.name ,
                                                    b.emp_id ,
                                                    c.st_dut,c.st_work,
                                                    SUM(b.sums) m_sums ,
                                                    COUNT(c.id) stroke_number,
														CAST(a.sure_date AS DATE) sure_date
                                          FROM      u_retail a (NOLOCK)
                                                    INNER JOIN dbo.u_retailemp b (NOLOCK) ON a.id = b.code
                                                    INNER JOIN dbo.b_employe c ON b.emp_id = c.id
                                          WHERE     a.depot_id = @Depot_Id
                                                    AND a.sure_date BETWEEN @filter_begdate
                                                              AND
                                                              @filter_enddate
                                                    AND a.sure > 0
                                          GROUP BY  b.emp_id ,
                                                    c.code ,
                                                    c.name,
														CAST(a.sure_date AS DATE),c.st_dut,c.st_work
                                        ) retail
                                        LEFT JOIN ( SELECT  a.emp_id ,
                                                            SUM(a.m_sums) AS m_sums
                                                    FROM    s_depotsaleplandayemp a
                                                    WHERE   a.depot_id = @Depot_Id
                                                            AND a.sale_date BETWEEN @filter_begdate
                                                              AND
                                                              @filter_enddate
                                                    GROUP BY a.emp_id
                                                  ) b ON retail.emp_id = b.emp_id
						                GROUP BY 
						                retail.emp_id ,
                                        retail.emp_code,
                                        retail.st_dut,
                                        retail.st_work,
                                        retail.name ,
						                retail.sure_date
                                   ORDER BY retail.sure_date DESC "));

            }
            // Executes with the range bounds and @Depot_Id, bound by local variable name.
            sql.Execute(new { filter_begdate, filter_enddate, Depot_Id });
            return sql.TableName;
        }

        /// <summary>
        /// 开单员绩效查询按天门店(含店铺名称)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public string QueryTheStoreToDayDptName(DbReport db, CloudParamEntity param, string Depot_Id)
        {
            // Builds the per-day billing-employee report with the name of the store where each
            // receipt was made. It takes receipts made at Depot_Id or by employees whose home
            // store is Depot_Id.
            var sql = new SqlBuilderEntity(db);

            var deptparams = JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));//店铺参数
            var filter_begdate = param.Get("filter_begdate").Value;   // 开始时间
            // Used as named parameters through the shorthand object in Execute, so the variable
            // names are part of the SQL binding.
            var filter_enddate = param.Get("filter_enddate").Value;   // 结束时间

            // Same rule for the shortened window as the other single-store reports.
            if (deptparams.GetInt32("P1021") > 0 && param.UserType == EnumUserType.ProxyUser)
            {
                // The OR in the WHERE brings in receipts from other stores for employees whose
                // b_employe.depot_id is Depot_Id, and depotname comes from the receipt's own
                // store. The inner grouping includes the store name, so one employee can have
                // several rows on one day. Each such row gets the full whole-window target, which
                // is read only from Depot_Id's plans. Rows are ordered by sure_date ascending,
                // then depotname descending.
                sql.Sql.AppendLine(string.Format(@"
                                declare @begdate datetime
set @begdate=case when DATEDIFF(day, @filter_begdate ,DATEADD(DAY,-{0},@filter_enddate))<0 then @filter_begdate else  DATEADD(DAY,-{1},@filter_enddate) end

                                SELECT  retail.emp_id ,retail.depotname,
                                        retail.emp_code AS emp_code ,
                                        retail.name AS emp_name ,
                                        retail.st_dut,retail.st_work,
                                        SUM(b.m_sums) m_sums,
                                        SUM(retail.stroke_number) stroke_number , --【销售笔数】 
                                        SUM(retail.m_sums) AS re_msums ,
                                        CASE ISNULL(SUM(b.m_sums),0) WHEN 0 THEN 0 ELSE SUM(retail.m_sums) / SUM(b.m_sums)  END AS reach_rate,
										retail.sure_date
                               INTO @@temptable
                                FROM    ( SELECT    c.code emp_code ,
                                                    c.name ,
                                                    b.emp_id ,
                                                    dpt.s_name depotname,
                                                    c.st_dut,c.st_work,
                                                    SUM(b.sums) m_sums ,
                                                    COUNT(c.id) stroke_number,
													CAST(a.sure_date AS DATE) sure_date
                                          FROM      u_retail a (NOLOCK)
                                                    INNER JOIN dbo.u_retailemp b (NOLOCK) ON a.id = b.code
                                                    INNER JOIN dbo.b_employe c ON b.emp_id = c.id
                                                    left join b_depot dpt on a.depot_id=dpt.id
                                          WHERE     (a.depot_id = @Depot_Id or c.depot_id=@Depot_Id)
                                                    AND a.sure_date BETWEEN @begdate 
                                                              AND
                                                              @filter_enddate
                                                    AND a.sure > 0
                                          GROUP BY  b.emp_id ,dpt.s_name,
                                                    c.code ,
                                                    c.name,
													CAST(a.sure_date AS DATE),c.st_dut,c.st_work
                                        ) retail
                                        LEFT JOIN ( SELECT  a.emp_id ,
                                                            SUM(a.m_sums) AS m_sums
                                                    FROM    s_depotsaleplandayemp a
                                                    WHERE   a.depot_id = @Depot_Id
                                                            AND a.sale_date BETWEEN @begdate 
                                                              AND
                                                              @filter_enddate
                                                    GROUP BY a.emp_id
                                                  ) b ON retail.emp_id = b.emp_id
										GROUP BY 
										retail.emp_id ,
                                        retail.emp_code,
                                        retail.depotname,
                                        retail.st_dut,
                                        retail.st_work,
                                        retail.name ,
										retail.sure_date
                                   ORDER BY retail.sure_date,retail.depotname DESC ", deptparams.GetInt32("P1021") + 1, deptparams.GetInt32("P1021") + 1));
            }
            else
            {
                // Full-range branch; it keeps the same store-or-home-store filter and ordering.
                sql.Sql.AppendLine(string.Format(@"
                                
                                SELECT  retail.emp_id ,retail.depotname,
                                        retail.emp_code AS emp_code ,
                                        retail.name AS emp_name ,
                                        retail.st_dut,retail.st_work,
                                        SUM(b.m_sums) m_sums,
                                        SUM(retail.stroke_number) stroke_number , --【销售笔数】 
                                        SUM(retail.m_sums) AS re_msums ,
                                        CASE ISNULL(SUM(b.m_sums),0) WHEN 0 THEN 0 ELSE SUM(retail.m_sums) / SUM(b.m_sums)  END AS reach_rate,
										retail.sure_date
                               INTO @@temptable
                                FROM    ( SELECT    c.code emp_code ,
                                                    c.name ,
                                                    b.emp_id ,
                                                    dpt.s_name depotname,
                                                    c.st_dut,c.st_work,
                                                    SUM(b.sums) m_sums ,
                                                    COUNT(c.id) stroke_number,
													CAST(a.sure_date AS DATE) sure_date
                                          FROM      u_retail a (NOLOCK)
                                                    INNER JOIN dbo.u_retailemp b (NOLOCK) ON a.id = b.code
                                                    INNER JOIN dbo.b_employe c ON b.emp_id = c.id
                                                    left join b_depot dpt on a.depot_id=dpt.id
                                          WHERE     (a.depot_id = @Depot_Id or c.depot_id=@Depot_Id)
                                                    AND a.sure_date BETWEEN @filter_begdate
                                                              AND
                                                              @filter_enddate
                                                    AND a.sure > 0
                                          GROUP BY  b.emp_id ,dpt.s_name,
                                                    c.code ,
                                                    c.name,
													CAST(a.sure_date AS DATE),c.st_dut,c.st_work
                                        ) retail
                                        LEFT JOIN ( SELECT  a.emp_id ,
                                                            SUM(a.m_sums) AS m_sums
                                                    FROM    s_depotsaleplandayemp a
                                                    WHERE   a.depot_id = @Depot_Id
                                                            AND a.sale_date BETWEEN @filter_begdate
                                                              AND
                                                              @filter_enddate
                                                    GROUP BY a.emp_id
                                                  ) b ON retail.emp_id = b.emp_id
										GROUP BY 
										retail.emp_id ,
                                        retail.emp_code,
                                        retail.depotname,
                                        retail.st_dut,
                                        retail.st_work,
                                        retail.name ,
										retail.sure_date
                                   ORDER BY retail.sure_date,retail.depotname DESC "));
            }
            // Binds @filter_begdate, @filter_enddate and @Depot_Id; no #dpt is used here.
            sql.Execute(new { filter_begdate, filter_enddate, Depot_Id });
            return sql.TableName;
        }

        /// <summary>
        /// 开单员绩效查询销售系自由
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public string QueryTheStoreToSellType(DbReport db, CloudParamEntity param, string Depot_Id)
        {
            // Breaks billing-employee performance down by receipt selltype. It covers receipts at
            // Depot_Id or by employees whose home store is Depot_Id, and each row is set against
            // the employee's whole-window target at Depot_Id.
            var sql = new SqlBuilderEntity(db);
            var deptparams = JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));//店铺参数
            var filter_begdate = param.Get("filter_begdate").Value;   // 开始时间
            var filter_enddate = param.Get("filter_enddate").Value;   // 结束时间

            // Because the target is summed per employee only, every selltype row of an employee
            // shows the same m_sums. Each reach_rate therefore divides that selltype's share by
            // the full target: shares of 2000 and 3000 against a target of 10000 give 0.2 and 0.3.
            if (deptparams.GetInt32("P1021") > 0 && param.UserType == EnumUserType.ProxyUser)
            {
                // The inner query groups by salesperson and selltype across stores, so the outer
                // GROUP BY adds the joined target once per salesperson and selltype.
                sql.Sql.AppendLine(string.Format(@"
declare @begdate datetime
set @begdate=case when DATEDIFF(day, @filter_begdate ,DATEADD(DAY,-{0},@filter_enddate))<0 then @filter_begdate else  DATEADD(DAY,-{1},@filter_enddate) end


SELECT retail.emp_id ,
       retail.emp_code AS emp_code ,
       retail.name AS emp_name ,
       retail.st_dut,
       retail.st_work,
       SUM(b.m_sums) AS m_sums,
       SUM(retail.stroke_number) AS stroke_number , --【销售笔数】 
       SUM(retail.m_sums) AS re_msums ,
       CASE ISNULL(SUM(b.m_sums),0) WHEN 0 THEN 0 ELSE SUM(retail.m_sums) / SUM(b.m_sums)  END AS reach_rate,
	   retail.selltype
INTO @@temptable
FROM ( 
     SELECT c.code AS emp_code ,
            c.name ,
            b.emp_id ,
            c.st_dut,
            c.st_work,
            SUM(b.sums) AS m_sums ,
            COUNT(c.id) AS stroke_number,
			a.selltype AS selltype
     FROM u_retail AS a (NOLOCK)
     INNER JOIN dbo.u_retailemp AS b (NOLOCK) ON a.id = b.code
     INNER JOIN dbo.b_employe AS c ON b.emp_id = c.id
     LEFT JOIN b_depot AS dpt on a.depot_id=dpt.id
     WHERE (a.depot_id = @Depot_Id or c.depot_id=@Depot_Id)
     AND a.sure_date BETWEEN @begdate  AND @filter_enddate
     AND a.sure > 0
     GROUP BY b.emp_id ,c.code,c.name,selltype,c.st_dut,c.st_work
) AS retail
LEFT JOIN (
     SELECT a.emp_id,SUM(a.m_sums) AS m_sums
     FROM s_depotsaleplandayemp AS a
     WHERE a.depot_id = @Depot_Id
     AND a.sale_date BETWEEN @begdate AND @filter_enddate
     GROUP BY a.emp_id
) AS b ON retail.emp_id = b.emp_id
GROUP BY retail.emp_id,retail.emp_code,retail.st_dut,retail.st_work,retail.name,retail.selltype
ORDER BY retail.selltype", deptparams.GetInt32("P1021") + 1, deptparams.GetInt32("P1021") + 1));

            }
            else
            {
                // Full-range branch; its grouping, OR filter and target logic match the shortened
                // branch.
                sql.Sql.AppendLine(string.Format(@"
SELECT retail.emp_id ,
       retail.emp_code AS emp_code ,
       retail.name AS emp_name ,
       retail.st_dut,
       retail.st_work,
       SUM(b.m_sums) AS m_sums,
       SUM(retail.stroke_number) AS stroke_number , --【销售笔数】 
       SUM(retail.m_sums) AS re_msums ,
       CASE ISNULL(SUM(b.m_sums),0) WHEN 0 THEN 0 ELSE SUM(retail.m_sums) / SUM(b.m_sums)  END AS reach_rate,
	   retail.selltype
INTO @@temptable
FROM ( 
     SELECT c.code AS emp_code ,
            c.name ,
            b.emp_id ,
            c.st_dut,c.st_work,
            SUM(b.sums) AS m_sums ,
            COUNT(c.id) AS stroke_number,
			a.selltype 
    FROM u_retail AS a (NOLOCK)
    INNER JOIN dbo.u_retailemp AS b (NOLOCK) ON a.id = b.code
    INNER JOIN dbo.b_employe AS c ON b.emp_id = c.id
    LEFT JOIN b_depot AS dpt on a.depot_id=dpt.id
    WHERE (a.depot_id = @Depot_Id OR c.depot_id=@Depot_Id)
    AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
    AND a.sure > 0
    GROUP BY b.emp_id ,c.code,c.name,selltype,c.st_dut,c.st_work
) AS retail
LEFT JOIN ( 
    SELECT a.emp_id ,SUM(a.m_sums) AS m_sums
    FROM s_depotsaleplandayemp AS a
    WHERE a.depot_id = @Depot_Id AND a.sale_date BETWEEN @filter_begdate AND @filter_enddate
    GROUP BY a.emp_id
) AS b ON retail.emp_id = b.emp_id
GROUP BY retail.emp_id ,retail.emp_code,retail.st_dut,retail.st_work,retail.name,retail.selltype
ORDER BY retail.selltype"));

            }
            // The shorthand anonymous object ties the local names to @filter_begdate,
            // @filter_enddate and @Depot_Id.
            sql.Execute(new { filter_begdate, filter_enddate, Depot_Id });
            return sql.TableName;
        }

        /// <summary>
        /// 开单员绩效查询全部门店
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public string QueryTotalDpt(DbReport db, CloudParamEntity param)
        {
            // Summarises billing-employee performance across all permitted stores, with one row
            // per employee and store. It adds VIP receipt counts, sale line counts and VIP line
            // counts, and can be limited by saletype.
            var sql = new SqlBuilderEntity(db);

            var filter_begdate = param.Get("filter_begdate").Value;   // 开始时间
            var filter_enddate = param.Get("filter_enddate").Value;   // 结束时间
            // Must run before appending, because the tail of the SQL keeps only receipts whose
            // depot_id exists in #dpt.
            sql.AddPowerDepot(param);
            // The head ends inside the inner WHERE, right after sure > 0, so the optional saletype
            // fragment and the tail's AND EXISTS extend that same WHERE. Subqueries e, f and g are
            // computed per employee over the whole range, not per store. e counts VIP receipts in
            // #dpt stores, f counts sale lines in any store and g counts VIP sale lines; all three
            // leave out d_type 11 whatever saletype is chosen. An employee active in two stores
            // therefore shows the same three counts on both rows. VIP means vipuser_id is neither
            // NULL nor empty.
            sql.Sql.AppendLine(string.Format(@"
                                SELECT  retail.emp_id ,
                                retail.emp_code AS emp_code ,
                                retail.name AS emp_name ,retail.st_dut,retail.st_work,
                                b.m_sums ,
                                retail.stroke_number, --【销售笔数】
                                retail.vipordernums, --【vip销售笔数】
                                retail.strokejs_numbers, --【销售件数】
                                retail.vipstrokejs_numbers,  --【vip销售件数】
                                retail.m_sums AS re_msums,
                                CASE ISNULL(b.m_sums, 0)WHEN 0 THEN 0 ELSE retail.m_sums / b.m_sums END AS reach_rate ,
                                retail.depotid,
								retail.depotName
                                    into @@temptable 
                                    FROM (
	                                    SELECT    
			                                    c.code emp_code,
			                                    c.name,
			                                    b.emp_id,
                                                        c.st_dut,c.st_work,
			                                    SUM(b.sums) m_sums ,
			                                    COUNT(c.id) stroke_number,
			                                        e.vipordernums  vipordernums,
                                                        f.strokejs_numbers strokejs_numbers,
                                                        g.vipstrokejs_numbers vipstrokejs_numbers,
                                                        bd.depotid depotid,
														        bd.s_name depotName
                                              FROM      u_retail a (NOLOCK)
                                                        INNER JOIN dbo.u_retailemp b (NOLOCK) ON a.id = b.code
                                                        INNER JOIN dbo.b_employe c ON b.emp_id = c.id
                                                        LEFT JOIN dbo.b_depot AS bd ON bd.id=a.depot_id
                                                        LEFT JOIN(SELECT b.emp_id, COUNT(a.id) vipordernums FROM u_retail AS a (NOLOCK)
                                                                  INNER JOIN u_retailemp AS b (NOLOCK) on a.id = b.code
                                                                  inner join #dpt dpt on a.depot_id=dpt.id
                                                                  WHERE a.sure_date BETWEEN @filter_begdate AND @filter_enddate AND a.sure > 0 and a.d_type<>11 AND ISNULL(a.vipuser_id,'')!=''
                                                                  GROUP BY b.emp_id) e on e.emp_id=b.emp_id
                                                        LEFT JOIN(SELECT b.emp_id,COUNT(d.id) strokejs_numbers FROM u_retail a (NOLOCK)
                                                                  INNER JOIN dbo.u_retailemp b (NOLOCK) ON a.id = b.code
                                                                  INNER JOIN dbo.b_employe c ON b.emp_id = c.id
                                                                  LEFT JOIN dbo.b_depot AS bd ON bd.id=a.depot_id
														          INNER JOIN dbo.u_retailsub d (NOLOCK) ON a.id = d.code
	                                                              WHERE  a.sure_date BETWEEN @filter_begdate AND @filter_enddate and a.sure > 0 and a.d_type<>11 
                                                                  GROUP BY b.emp_id,c.code) f on f.emp_id=b.emp_id
                                                        LEFT JOIN(SELECT b.emp_id,COUNT(d.id) vipstrokejs_numbers FROM u_retail a (NOLOCK)
                                                                  INNER JOIN dbo.u_retailemp b (NOLOCK) ON a.id = b.code
                                                                  INNER JOIN dbo.b_employe c ON b.emp_id = c.id
                                                                  LEFT JOIN dbo.b_depot AS bd ON bd.id=a.depot_id
														          INNER JOIN dbo.u_retailsub d (NOLOCK) ON a.id = d.code
	                                                              WHERE  a.sure_date BETWEEN @filter_begdate AND @filter_enddate and a.sure > 0 and a.d_type<>11 AND ISNULL(a.vipuser_id,'')!=''
                                                                  GROUP BY b.emp_id,c.code) g on g.emp_id=b.emp_id
	                                                   WHERE  a.sure_date BETWEEN @filter_begdate AND @filter_enddate and a.sure > 0 "));

            // The saletype value is compared with == to two literal strings. The first adds a
            // condition keeping d_type 11 or 15 or one literal selltype, and the second removes
            // d_type 11. Any other value, a missing value included, adds no condition.
            if (param.Get("saletype").Value == "线上销售")
            {
                // The fragment starts with "and" because it is appended after the head's last
                // WHERE condition and before the tail's AND EXISTS.
                sql.Sql.AppendLine(string.Format(@"and (a.d_type=11 or a.d_type = 15 or a.selltype = '管易销售') "));
            }
            else if (param.Get("saletype").Value == "线下销售")
            {
                // Like the other fragment, it relies on being placed between the head and the tail
                // so it joins the inner WHERE.
                sql.Sql.AppendLine(string.Format(@"and a.d_type<>11 "));
            }


            // The tail limits receipts to #dpt stores and closes the inner query. The e, f and g
            // columns are in the GROUP BY, but they are constant per employee, so they do not
            // split rows. Target subquery b sums each employee's plans from every store in the
            // range and attaches that total to each of the employee's store rows. reach_rate is
            // the share total divided by it, or 0 when the target is NULL or zero. Rows are
            // ordered by depotid.
            sql.Sql.AppendLine(string.Format(@"
                                        AND EXISTS(SELECT 1 FROM #dpt t1 WHERE t1.id=a.depot_id)
	                                    GROUP BY b.emp_id,c.code,c.name,bd.depotid,bd.s_name,c.st_dut,c.st_work,e.vipordernums,f.strokejs_numbers,vipstrokejs_numbers
                                    ) retail
                                    LEFT JOIN 
                                    (
	                                    SELECT a.emp_id,SUM(a.m_sums) AS m_sums
	                                    FROM s_depotsaleplandayemp a
	                                    WHERE 
	                                     a.sale_date BETWEEN @filter_begdate AND @filter_enddate
	                                    GROUP BY a.emp_id
                                    ) b ON retail.emp_id=b.emp_id ORDER BY retail.depotid "));

            // Only the two range bounds are bound here; store scope comes from #dpt.
            sql.Execute(new { filter_begdate, filter_enddate });
            return sql.TableName;
        }

        /// <summary>
        /// 开单员绩效查询全部按天门店
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public string QueryTotalToDayDpt(DbReport db, CloudParamEntity param)
        {
            // Builds the billing-employee report by employee, store and calendar day across
            // permitted stores. It carries the target, VIP receipt count, line count and VIP line
            // count, and can be limited by saletype.
            var sql = new SqlBuilderEntity(db);
            var filter_begdate = param.Get("filter_begdate").Value;   // 开始时间
            var filter_enddate = param.Get("filter_enddate").Value;   // 结束时间
            // Must be called before appending, because the tail limits receipts to stores in #dpt.
            sql.AddPowerDepot(param);
            // The inner GROUP BY casts sure_date to DATE like the select, so sales at different
            // times on one day fall into one row.
            sql.Sql.AppendLine(string.Format(@"
                                SELECT retail.emp_id ,
                                retail.emp_code AS emp_code ,
                                retail.name AS emp_name ,retail.st_dut,retail.st_work,
                                SUM(b.m_sums) m_sums ,
                                SUM(retail.stroke_number) stroke_number , --【销售笔数】 
                                e.vipstroke_number vipordernums,
                                f.strokejs_numbers strokejs_numbers,
                                g.vipstrokejs_numbers vipstrokejs_numbers,
                                SUM(retail.m_sums) AS re_msums,
                                CASE ISNULL(SUM(b.m_sums), 0)WHEN 0 THEN 0 ELSE SUM(ISNULL(retail.m_sums,0)) / SUM(b.m_sums) END AS reach_rate ,
                                retail.depotid ,
                                retail.depotname ,
                                retail.sure_date ,retail.st_area 
                        INTO @@temptable
                        FROM    ( SELECT    c.code emp_code ,
                                            c.name ,
                                            b.emp_id ,c.st_dut,c.st_work,c.st_area,
                                            SUM(b.sums) m_sums ,
                                            COUNT(c.id) stroke_number ,
                                            bd.depotid ,
                                            bd.s_name depotname ,
                                            a.depot_id,
                                            CAST(a.sure_date AS DATE) sure_date
						                        --a.sure_date
                                  FROM      u_retail a (NOLOCK)
                                            INNER JOIN dbo.u_retailemp b (NOLOCK) ON a.id = b.code
                                            INNER JOIN dbo.b_employe c ON b.emp_id = c.id
                                            LEFT JOIN dbo.b_depot AS bd ON bd.id = a.depot_id
                                  WHERE     a.sure_date BETWEEN @filter_begdate
                                                        AND     @filter_enddate
                                            AND a.sure > 0
                                          "));

            // Applies the same two saletype literals and the same conditions as in QueryTotalDpt.
            // An unrecognised or missing value adds no filter.
            if (param.Get("saletype").Value == "线上销售")
            {
                // Placed between the head and the tail, so this "and" condition joins the inner
                // WHERE before the #dpt test.
                sql.Sql.AppendLine(string.Format(@"and (a.d_type=11 or a.d_type = 15 or a.selltype = '管易销售') "));
            }
            else if (param.Get("saletype").Value == "线下销售")
            {
                // Same placement rule as the other fragment; it removes d_type 11 receipts from
                // the share rows only.
                sql.Sql.AppendLine(string.Format(@"and a.d_type<>11 "));
            }


            // e, f and g are grouped by employee, day and store and joined on all three. e counts
            // VIP receipts of every d_type, f counts sale lines excluding d_type 11, and g counts
            // VIP sale lines excluding d_type 11. None of them applies the saletype filter.
            // Combinations with no match get NULL counts. The outer GROUP BY includes b.m_sums and
            // the e, f and g columns, so each inner row stays one output row. SUM(b.m_sums) is the
            // employee's whole-range target from all stores, and every day row carries it.
            sql.Sql.AppendLine(string.Format(@"
                                   AND EXISTS ( SELECT 1
                                                         FROM   #dpt t1
                                                         WHERE  t1.id = a.depot_id )
                                  GROUP BY  b.emp_id ,
                                            c.code ,
                                            c.name ,c.st_dut,c.st_work,c.st_area,
                                            bd.depotid ,
                                            bd.s_name ,
                                            a.depot_id,
                                            CAST(a.sure_date AS DATE)
                                ) retail
                                LEFT JOIN ( SELECT  a.emp_id ,
                                                    SUM(a.m_sums) AS m_sums
                                            FROM    s_depotsaleplandayemp a
                                            WHERE   a.sale_date BETWEEN @filter_begdate
                                                                AND     @filter_enddate
                                            GROUP BY a.emp_id
                                          ) b ON retail.emp_id = b.emp_id
                                LEFT JOIN ( SELECT  COUNT(c.id) vipstroke_number ,b.emp_id,CAST(a.sure_date AS DATE) sure_date,a.depot_id
                                            FROM  u_retail a (NOLOCK)
                                            INNER JOIN dbo.u_retailemp b (NOLOCK) ON a.id = b.code
                                            INNER JOIN dbo.b_employe c ON b.emp_id = c.id
                                            LEFT JOIN dbo.b_depot AS bd ON bd.id = a.depot_id
											WHERE  ISNULL(a.vipuser_id,'')!='' and  a.sure_date BETWEEN @filter_begdate AND @filter_enddate AND a.sure > 0
                                            GROUP BY b.emp_id,CAST(a.sure_date AS DATE) ,a.depot_id
                                          ) e ON retail.emp_id= e.emp_id and retail.sure_date=e.sure_date and retail.depot_id=e.depot_id 
                                LEFT JOIN ( SELECT b.emp_id,COUNT(d.id) strokejs_numbers,CAST(a.sure_date AS DATE) sure_date,a.depot_id 
                                            FROM  u_retail a (NOLOCK)
                                            INNER JOIN dbo.u_retailemp b (NOLOCK) ON a.id = b.code
                                            INNER JOIN dbo.b_employe c ON b.emp_id = c.id
                                            LEFT JOIN dbo.b_depot AS bd ON bd.id=a.depot_id
											INNER JOIN dbo.u_retailsub d (NOLOCK) ON a.id = d.code
	                                        WHERE  a.sure_date BETWEEN @filter_begdate AND @filter_enddate and a.sure > 0 and a.d_type<>11 
                                            GROUP BY b.emp_id,CAST(a.sure_date AS DATE) ,a.depot_id
                                          ) f ON retail.emp_id= f.emp_id and retail.sure_date=f.sure_date and retail.depot_id=f.depot_id 
                                LEFT JOIN(SELECT b.emp_id,COUNT(d.id) vipstrokejs_numbers,CAST(a.sure_date AS DATE) sure_date,a.depot_id 
                                            FROM u_retail a (NOLOCK)
                                            INNER JOIN dbo.u_retailemp b (NOLOCK) ON a.id = b.code
                                            INNER JOIN dbo.b_employe c ON b.emp_id = c.id
                                            LEFT JOIN dbo.b_depot AS bd ON bd.id=a.depot_id
											INNER JOIN dbo.u_retailsub d (NOLOCK) ON a.id = d.code
	                                        WHERE  a.sure_date BETWEEN @filter_begdate AND @filter_enddate and a.sure > 0 and a.d_type<>11 AND ISNULL(a.vipuser_id,'')!=''
                                            GROUP BY b.emp_id,CAST(a.sure_date AS DATE) ,a.depot_id
                                         ) g on retail.emp_id= g.emp_id and retail.sure_date=g.sure_date and retail.depot_id=g.depot_id 
                        GROUP BY retail.emp_id ,
                                retail.emp_code ,
                                retail.name ,
                                retail.st_dut,retail.st_work,retail.st_area,
                                retail.depotid ,
                                retail.depotname ,
                                retail.depot_id ,
                                retail.sure_date,
		                        b.m_sums,
                                e.vipstroke_number,
                                f.strokejs_numbers,
                                g.vipstrokejs_numbers
                        ORDER BY retail.sure_date DESC; "));

            // Binds only @filter_begdate and @filter_enddate; store limits come from #dpt.
            sql.Execute(new { filter_begdate, filter_enddate });
            return sql.TableName;
        }

        /// <summary>
        /// 开单员绩效查询零售开单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public string QueryRetail(DbReport db, CloudParamEntity param)
        {
            // Lists each confirmed receipt with each billing employee's share, the receipt's
            // settlement total from its lines, and the share as a fraction of that total.
            var sql = new SqlBuilderEntity(db);
            // P1021 is read from param.Depot_Id's store parameters. The store scope of the rows
            // comes from #dpt, not from that store.
            var deptparams = JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));//店铺参数
            var filter_begdate = param.Get("filter_begdate").Value;   // 开始时间
            var filter_enddate = param.Get("filter_enddate").Value;   // 结束时间
            // Must precede the SQL, because the tail tests depot_id against #dpt.
            sql.AddPowerDepot(param);
            // The shortened window applies only for a ProxyUser whose store has a P1021 above
            // zero.
            if (deptparams.GetInt32("P1021") > 0 && param.UserType == EnumUserType.ProxyUser)
            {
                // Sale lines are joined once per employee share, so within each receipt and
                // employee group the SUM gives that receipt's full settlement total. yjzb divides
                // the share by it, and NULLIF turns a zero total into NULL instead of a division
                // error. Example: a share of 250 on a receipt totalling 500 gives 0.50. Rows whose
                // share is NULL or 0 are left out. The WHERE is left open so the saletype fragment
                // and the tail can extend it.
                sql.Sql.AppendLine(string.Format(@"
declare @begdate datetime
set @begdate=case when DATEDIFF(day, @filter_begdate ,DATEADD(DAY,-{0},@filter_enddate))<0 then @filter_begdate else  DATEADD(DAY,-{1},@filter_enddate) end


                                SELECT   
                                bd.depotid,
                                bd.s_name AS depotname,
                                a.set_date,
                                a.code,
                                SUM(b.nums * b.fcalcprice) AS fcalcsums,
                                cast(re.sums/nullif(SUM(b.nums * b.fcalcprice),0) AS DECIMAL(18,2)) yjzb,
                                re.sums AS yjnums,
                                c.name AS empname
                                INTO @@temptable
                                FROM u_retail a (NOLOCK)
                                LEFT JOIN dbo.u_retailemp re (NOLOCK) ON a.id=re.code
                                LEFT JOIN dbo.u_retailsub b (NOLOCK) ON a.id = b.code
                                LEFT JOIN dbo.b_employe c (NOLOCK) ON re.emp_id = c.id
                                LEFT JOIN dbo.b_depot bd (NOLOCK) ON bd.id=a.depot_id
                                WHERE  ISNULL(re.sums,0)<>0 AND
                                a.sure_date BETWEEN  @begdate AND @filter_enddate
                                and a.sure > 0", deptparams.GetInt32("P1021") + 1, deptparams.GetInt32("P1021") + 1));

            }
            else
            {

                // Full-range branch; like the shortened one, it stops inside the WHERE so the
                // following fragments attach to it.
                sql.Sql.AppendLine(string.Format(@"
                                SELECT   
                                bd.depotid,
                                bd.s_name AS depotname,
                                a.set_date,
                                a.code,
                                SUM(b.nums * b.fcalcprice) AS fcalcsums,
                                cast(re.sums/nullif(SUM(b.nums * b.fcalcprice),0) AS DECIMAL(18,2)) yjzb,
                                re.sums AS yjnums,
                                c.name AS empname
                                INTO @@temptable
                                FROM u_retail a (NOLOCK)
                                LEFT JOIN dbo.u_retailemp re (NOLOCK) ON a.id=re.code
                                LEFT JOIN dbo.u_retailsub b (NOLOCK) ON a.id = b.code
                                LEFT JOIN dbo.b_employe c (NOLOCK) ON re.emp_id = c.id
                                LEFT JOIN dbo.b_depot bd (NOLOCK) ON bd.id=a.depot_id
                                WHERE  ISNULL(re.sums,0)<>0 AND
                                a.sure_date BETWEEN @filter_begdate AND @filter_enddate
                                and a.sure > 0"));

            }
            // Uses the same saletype literals and conditions as the other billing-employee
            // reports; any other value adds nothing.
            if (param.Get("saletype").Value == "线上销售")
            {
                // Starts with "and" so it extends the open WHERE from either branch.
                sql.Sql.AppendLine(string.Format(@"and (a.d_type=11 or a.d_type = 15 or a.selltype = '管易销售') "));
            }
            else if (param.Get("saletype").Value == "线下销售")
            {
                // Appended in the same position, before the tail's #dpt test.
                sql.Sql.AppendLine(string.Format(@"and a.d_type<>11 "));
            }


            // The tail limits receipts to #dpt stores and groups by store, set date, receipt code,
            // share and employee name. Each receipt and employee share pair therefore becomes one
            // row.
            sql.Sql.AppendLine(string.Format(@"
                                AND EXISTS(SELECT 1 FROM #dpt t1 WHERE t1.id=a.depot_id)
                                GROUP BY 
                                bd.depotid,
                                bd.s_name,
                                a.set_date,
                                a.code,
                                re.sums,
                                c.name", filter_begdate, filter_enddate));

            // Only the range bounds are passed. In the shortened branch, @begdate is computed
            // inside the batch from them.
            sql.Execute(new { filter_begdate, filter_enddate });
            return sql.TableName;
        }
    }

}
