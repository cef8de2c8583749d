/*
 * Builds and runs the SQL Server batches behind a retail daily-settlement report: payment-method
 * column lists, daily and per-bill pivots of confirmed sales against confirmed day-close bills,
 * depot and date summaries, and a depot receipts sheet with a running balance. Each method except
 * Getparms first sets the depot scope by user type, then appends T-SQL to a SqlBuilderEntity and
 * either queries rows back or executes the batch and returns the builder's TableName. Several
 * methods read the current depot's paramjson through Getparms. When its P1021 value is positive
 * for a depot user, they clip the start date to the last P1021+1 days before the end date.
 * GetDepotDateKonts takes payment and brand lists in the row shape that GetPayWay and GetPayBrand
 * return and turns each entry into its own set of columns.
 */
using System;
using System.Linq;
using System.Text;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// 零售营业日结统计表
    /// </summary>
    public class DARetailSkfsReport
    {
        #region 头部
        /// <summary>
        /// 收款方式名称
        /// </summary>
        public Cloud.Public.DbArray GetSkfsType(Cloud.Public.DbReport db,string user_id, string filter_begdate, string filter_enddate, Cloud.Public.CloudParamEntity p)
        {
            // A new builder is made per call; the depot-scope setup and all SQL text collect on it
            // and run together in the single Query call at the end.
            Cloud.Public.Entity.SqlBuilderEntity core = new Cloud.Public.Entity.SqlBuilderEntity(db);

            // Reads the settings of p.Depot_Id, the logged-in user's own depot, not of any depot
            // in the filter, and parses its paramjson so P1021 can be read below. One settings row
            // therefore decides the date window for every depot the user can see.
            Cloud.Public.DbObject parmObject = Cloud.Public.JsonHelper.JsonToDbObject(this.Getparms(db, p.Depot_Id).GetString("paramjson"));

            // Depot users and other users get their depot scope from different builder calls; only
            // p.UserType decides which one runs.
            if (p.UserType == Cloud.Public.EnumUserType.DepotUser)
            {
                core.AddDptUserDepot(p);
            }
            else
            {
                core.AddPowerDepot(p);
            }

            // The clipped window applies only when both conditions hold. A non-depot user with
            // P1021 set, or a depot user whose P1021 is zero or less, takes the else branch and
            // keeps the whole filter range.
            if (parmObject.GetInt32("P1021") > 0 && p.UserType == Cloud.Public.EnumUserType.DepotUser)
            {
                // {0} and {1} both receive P1021+1, so @abegdate becomes the later of
                // filter_begdate and filter_enddate minus P1021+1 days. Example with P1021 = 6:
                // begin on day 1 and end on day 30 gives end-7 = day 23 and a DATEDIFF of 22, so
                // the start moves to day 23. Begin on day 27 gives a DATEDIFF of -4, so day 27
                // stays. {2} places user_id verbatim between the WHERE conditions, so it has to be
                // empty or a fragment that starts with AND.
                String sql = string.Format(string.Format(@"
declare @abegdate datetime
set @abegdate=case when DATEDIFF(day, @filter_begdate ,DATEADD(DAY,-{0},@filter_enddate))<0 then @filter_begdate else  DATEADD(DAY,-{1},@filter_enddate) end


SELECT rskfs.skfs_id,lksub.name
                                         FROM (SELECT DISTINCT rskfs.skfs_id
                                               FROM dbo.u_retail r (NOLOCK)
                                               INNER JOIN dbo.u_retailskfs rskfs (NOLOCK) ON r.id = rskfs.code
                                               WHERE r.sure > 0
                                                    {2}
                                                    AND r.sure_date >= @abegdate
                                                    AND r.sure_date <= @filter_enddate
                                                    AND ISNULL(rskfs.sums,0)!=0) rskfs
                                                    INNER JOIN dbo.b_looksub lksub ON rskfs.skfs_id = lksub.id", parmObject.GetInt32("P1021") + 1, parmObject.GetInt32("P1021") + 1, user_id));
                // Lists only payment methods with at least one nonzero amount on a confirmed sale
                // (sure > 0) inside the window. DISTINCT on skfs_id before the b_looksub join
                // gives one row per method, and a method with no b_looksub row drops out.
                core.Sql.AppendLine(sql);
            }
            else
            {
                // This is the same query as the clipped branch, bounded by the caller's own begin
                // date; user_id again goes in as raw text at {0}.
                String sql = string.Format(@"SELECT rskfs.skfs_id,lksub.name
                                         FROM (SELECT DISTINCT rskfs.skfs_id
                                               FROM dbo.u_retail r (NOLOCK)
                                               INNER JOIN dbo.u_retailskfs rskfs (NOLOCK) ON r.id = rskfs.code
                                               WHERE r.sure > 0
                                                    {0}
                                                    AND r.sure_date >= @filter_begdate
                                                    AND r.sure_date <= @filter_enddate
                                                    AND ISNULL(rskfs.sums,0)!=0) rskfs
                                                    INNER JOIN dbo.b_looksub lksub ON rskfs.skfs_id = lksub.id", user_id);
                core.Sql.AppendLine(sql);
            }

            // Only the two dates are bound. @abegdate is declared inside the batch itself, so the
            // clipped branch needs no extra parameter.
            return core.Query(new
            {
                @filter_begdate = filter_begdate,
                @filter_enddate = filter_enddate
            });
        }


        /// <summary>
        /// 初始化获取
        /// </summary>
        public Cloud.Public.DbObject Getparms(Cloud.Public.DbFactory db, string id)
        {
            // Looks up the depot row by id; callers read only its paramjson column.
            String sql = @"SELECT paramjson FROM dbo.b_depot where id=@id";
            // Returns the row as a DbObject; each caller immediately reads paramjson from it and
            // parses that text as JSON.
            return db.QueryItem(sql, new { @id = id });
        }
        #endregion

        #region 详细数据
        /// <summary>
        /// 获取每日销售数据与收款方式详细数据
        /// </summary>
        public string GetRetailSkfs(Cloud.Public.DbReport db, string depot_id, string filter_begdate, string filter_enddate, Cloud.Public.CloudParamEntity p)
        {
            // Builds one batch that stages four temp tables, derives the pivot columns from the
            // data, and runs a dynamic SELECT into the result table.
            Cloud.Public.Entity.SqlBuilderEntity core = new Cloud.Public.Entity.SqlBuilderEntity(db);

            // P1021 comes from the current user's own depot settings; the depot_id argument used
            // further down plays no part in choosing the window.
            Cloud.Public.DbObject parmObject = Cloud.Public.JsonHelper.JsonToDbObject(this.Getparms(db, p.Depot_Id).GetString("paramjson"));

            if (p.UserType == Cloud.Public.EnumUserType.DepotUser)
            {
                core.AddDptUserDepot(p);
            }
            else
            {
                core.AddPowerDepot(p);
            }

            // In the clipped branch the batch declares @abegdate, and every staging query uses it
            // instead of @filter_begdate as the lower bound.
            if (parmObject.GetInt32("P1021") > 0 && p.UserType == Cloud.Public.EnumUserType.DepotUser)
            {
                // #kont_main rolls confirmed day-close bills (u_depotknot) into one row per
                // creation date. It sums the counters and keeps the MAX of xj_comment, since text
                // cannot be summed. Bills are filtered on sure_date but grouped on cr_date, and
                // the later join matches that cr_date-based day against the sales sure_date.
                // #kont_skfs does the same per date and payment method, and it drops method totals
                // that come to zero or NULL.
                core.Sql.AppendLine(string.Format(@"
declare @abegdate datetime
set @abegdate=case when DATEDIFF(day, @filter_begdate ,DATEADD(DAY,-{0},@filter_enddate))<0 then @filter_begdate else  DATEADD(DAY,-{1},@filter_enddate) end

--日结单汇总数据
IF OBJECT_ID('tempdb..#kont_main') <> 0 DROP TABLE #kont_main;
SELECT CAST(a.cr_date AS DATE) AS kont_date,SUM(st_customer_count) AS st_customer_count,SUM(st_tryon_nums) AS st_tryon_nums,
       SUM(st_tryon_h_nums) AS st_tryon_h_nums,SUM(st_xj_price) AS st_xj_price,SUM(st_market_sums) AS st_market_sums,
       MAX(xj_comment) AS xj_comment,SUM(st_cz_xj) AS st_cz_xj,SUM(st_cz_sk) AS st_cz_sk,SUM(st_cz_wx) AS st_cz_wx,
       SUM(st_cz_zfb) AS st_cz_zfb
INTO #kont_main
FROM u_depotknot AS a
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
WHERE a.sure > 0 AND a.sure_date >= @abegdate  AND a.sure_date <= @filter_enddate
GROUP BY CAST(a.cr_date AS DATE)

--日结单收款方式数据
IF OBJECT_ID('tempdb..#kont_skfs') <> 0 DROP TABLE #kont_skfs;
SELECT CAST(a.cr_date AS DATE) AS kont_date,skfs_id,SUM(b.sure_sums) AS kont_sums
INTO #kont_skfs
FROM u_depotknot AS a
INNER JOIN u_depotknot_skfs as b on a.id = b.code
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
WHERE a.sure > 0 AND a.sure_date >= @abegdate AND a.sure_date <= @filter_enddate
GROUP BY CAST(a.cr_date AS DATE),skfs_id
HAVING ISNULL(SUM(b.sure_sums),0) != 0", parmObject.GetInt32("P1021") + 1, parmObject.GetInt32("P1021") + 1));
                // #temp_sxjstable holds one row per sale day with sx_money (sum of fcalcsums) and
                // js_money (sum of nums × s_price), plus that day's day-close counters. Its LEFT
                // JOIN keeps sale days that have no day-close bill, with NULL counters.
                // #temp_skfstable holds one row per sale day and payment method with the sales
                // amount and the matching day-close amount kont_sums. kont_sums is NULL when the
                // day-close has no entry for that method.
                core.Sql.AppendLine(@"
--销售单汇总数据
IF OBJECT_ID('tempdb..#temp_sxjstable') <> 0 DROP TABLE #temp_sxjstable;
SELECT t1.*,t2.st_customer_count,t2.st_tryon_nums,t2.st_tryon_h_nums,t2.st_xj_price,
       t2.st_market_sums,t2.xj_comment,t2.st_cz_xj,t2.st_cz_sk,t2.st_cz_wx,t2.st_cz_zfb
INTO #temp_sxjstable
FROM (
    SELECT CAST(a.sure_date AS DATE) sure_date,SUM(b.fcalcsums) sx_money,SUM(b.nums * b.s_price) js_money
    FROM dbo.u_retail AS a (NOLOCK)
    INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id = b.code
    INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
    WHERE a.sure > 0
    AND a.sure_date >=  @abegdate
    AND a.sure_date <= @filter_enddate
    GROUP BY CAST(a.sure_date AS DATE)
) AS t1
LEFT JOIN #kont_main AS t2 ON t1.sure_date = t2.kont_date;

--销售单收款方式明细数据
IF OBJECT_ID('tempdb..#temp_skfstable') <> 0 DROP TABLE #temp_skfstable;  
SELECT t1.*,t2.kont_sums
INTO #temp_skfstable
FROM (
	SELECT CAST(a.sure_date AS DATE) AS sure_date,b.skfs_id,c.name,SUM(b.sums) AS sums
	FROM dbo.u_retail AS a (NOLOCK)
	INNER JOIN dbo.u_retailskfs AS b (NOLOCK) ON a.id = b.code
	INNER JOIN dbo.b_looksub AS c ON b.skfs_id = c.id
	INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
	WHERE a.sure > 0
	AND a.sure_date >=  @abegdate
	AND a.sure_date <= @filter_enddate
	AND ISNULL(b.sums,0)!=0
	GROUP BY CAST(a.sure_date AS DATE),b.skfs_id,c.name
) AS t1
LEFT JOIN #kont_skfs AS t2 ON t1.sure_date = t2.kont_date AND t1.skfs_id = t2.skfs_id");
                // The pivot columns come from this table. Unlike the staging tables, it is scoped
                // by @depot_id rather than #dpt. A method used by another scoped depot but not by
                // depot_id therefore gets no column of its own, although its amounts still count
                // in skfs_xj_money.
                core.Sql.AppendLine(@"
--收款方式名称
IF OBJECT_ID('tempdb..#temp_skfsgroup') <> 0 DROP TABLE #temp_skfsgroup;
SELECT rskfs.skfs_id,lksub.name
INTO #temp_skfsgroup
FROM ( 
    SELECT DISTINCT rskfs.skfs_id
    FROM dbo.u_retail r (NOLOCK)
    INNER JOIN dbo.u_retailskfs rskfs (NOLOCK) ON r.id = rskfs.code
    WHERE r.sure > 0
    AND r.depot_id= @depot_id
    AND r.sure_date >=  @abegdate
    AND r.sure_date <= @filter_enddate
    AND ISNULL(rskfs.sums,0) != 0
) AS rskfs
INNER JOIN dbo.b_looksub lksub ON rskfs.skfs_id = lksub.id;");
                // Each #temp_skfsgroup row appends two conditional sums: the sales amount under
                // the method's name, and the day-close amount under kont_ plus the name. With
                // methods named X and Y, the list reads xuhao, sure_date, X, kont_X, Y, kont_Y,
                // then the fixed totals. Day-level fields use MAX because the join repeats them on
                // every payment row of the day; SUM would multiply them by the method count. Rows
                // are driven by #temp_skfstable, so a sale day without a nonzero payment line
                // yields no row.
                core.Sql.AppendLine(@"
DECLARE @Tech_Sql VARCHAR(MAX);
SET @Tech_Sql = 'SELECT ROW_NUMBER() OVER(ORDER BY skfs.sure_date) AS xuhao,skfs.sure_date,';
--销售单、日结单
SELECT  @Tech_Sql = @Tech_Sql + 'SUM(CASE skfs.name WHEN ''' + A.name + ''' THEN skfs.sums ELSE NULL END) AS ''' + A.name + ''','+
                                'SUM(CASE skfs.name WHEN ''' + A.name + ''' THEN skfs.kont_sums ELSE NULL END) AS ''kont_' + A.name + ''','
FROM #temp_skfsgroup AS A;

SELECT @Tech_Sql = @Tech_Sql + 'SUM(skfs.sums) AS skfs_xj_money,SUM(skfs.kont_sums) AS kont_xj_sums
,MAX(sxjs.sx_money) AS sx_money,MAX(sxjs.js_money) AS js_money,NULLIF(MAX(sxjs.st_customer_count),NULL) AS st_customer_count
,NULLIF(MAX(sxjs.st_tryon_nums),NULL) AS st_tryon_nums,NULLIF(MAX(sxjs.st_tryon_h_nums),NULL) AS st_tryon_h_nums
,NULLIF(MAX(sxjs.st_xj_price),NULL) AS st_xj_price,NULLIF(MAX(sxjs.st_market_sums),NULL) AS st_market_sums
,NULLIF(MAX(sxjs.xj_comment),NULL) AS xj_comment
,NULLIF(MAX(sxjs.st_cz_xj),NULL) AS st_cz_xj,NULLIF(MAX(sxjs.st_cz_sk),NULL) AS st_cz_sk
,NULLIF(MAX(sxjs.st_cz_wx),NULL) AS st_cz_wx,NULLIF(MAX(sxjs.st_cz_zfb),NULL) AS st_cz_zfb';

SELECT @Tech_Sql = @Tech_Sql + '
INTO @@temptable 
FROM #temp_skfstable AS skfs
LEFT JOIN #temp_sxjstable AS sxjs ON skfs.sure_date = sxjs.sure_date
GROUP BY skfs.sure_date'; 
EXEC(@Tech_Sql);");
            }
            else
            {
                // The full-range branch stages the same tables as the clipped branch, with
                // @filter_begdate as the lower bound.
                core.Sql.AppendLine(@"
--日结单汇总数据
IF OBJECT_ID('tempdb..#kont_main') <> 0 DROP TABLE #kont_main;
SELECT CAST(a.cr_date AS DATE) AS kont_date,SUM(st_customer_count) AS st_customer_count,SUM(st_tryon_nums) AS st_tryon_nums,
       SUM(st_tryon_h_nums) AS st_tryon_h_nums,SUM(st_xj_price) AS st_xj_price,SUM(st_market_sums) AS st_market_sums,
       MAX(xj_comment) AS xj_comment,SUM(st_cz_xj) AS st_cz_xj,SUM(st_cz_sk) AS st_cz_sk,SUM(st_cz_wx) AS st_cz_wx,
       SUM(st_cz_zfb) AS st_cz_zfb
INTO #kont_main
FROM u_depotknot AS a
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
WHERE a.sure > 0 AND a.sure_date >= @filter_begdate AND a.sure_date <= @filter_enddate
GROUP BY CAST(a.cr_date AS DATE)

--日结单收款方式数据
IF OBJECT_ID('tempdb..#kont_skfs') <> 0 DROP TABLE #kont_skfs;
SELECT CAST(a.cr_date AS DATE) AS kont_date,skfs_id,SUM(b.sure_sums) AS kont_sums
INTO #kont_skfs
FROM u_depotknot AS a
INNER JOIN u_depotknot_skfs as b on a.id = b.code
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
WHERE a.sure > 0 AND a.sure_date >= @filter_begdate AND a.sure_date <= @filter_enddate
GROUP BY CAST(a.cr_date AS DATE),skfs_id
HAVING ISNULL(SUM(b.sure_sums),0) != 0");
                // These are the same two staging tables as in the clipped branch. The date columns
                // here are cast to DATE, so the joins on sure_date and kont_date match whole days.
                core.Sql.AppendLine(@"
--销售单汇总数据
IF OBJECT_ID('tempdb..#temp_sxjstable') <> 0 DROP TABLE #temp_sxjstable;
SELECT t1.*,t2.st_customer_count,t2.st_tryon_nums,t2.st_tryon_h_nums,t2.st_xj_price,
       t2.st_market_sums,t2.xj_comment,t2.st_cz_xj,t2.st_cz_sk,t2.st_cz_wx,t2.st_cz_zfb
INTO #temp_sxjstable
FROM (
    SELECT CAST(a.sure_date AS DATE) sure_date,SUM(b.fcalcsums) sx_money,SUM(b.nums * b.s_price) js_money
    FROM dbo.u_retail AS a (NOLOCK)
    INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id = b.code
    INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
    WHERE a.sure > 0
    AND a.sure_date >= @filter_begdate
    AND a.sure_date <= @filter_enddate
    GROUP BY CAST(a.sure_date AS DATE)
) AS t1
LEFT JOIN #kont_main AS t2 ON t1.sure_date = t2.kont_date;

--销售单收款方式明细数据
IF OBJECT_ID('tempdb..#temp_skfstable') <> 0 DROP TABLE #temp_skfstable;  
SELECT t1.*,t2.kont_sums
INTO #temp_skfstable
FROM (
	SELECT CAST(a.sure_date AS DATE) AS sure_date,b.skfs_id,c.name,SUM(b.sums) AS sums
	FROM dbo.u_retail AS a (NOLOCK)
	INNER JOIN dbo.u_retailskfs AS b (NOLOCK) ON a.id = b.code
	INNER JOIN dbo.b_looksub AS c ON b.skfs_id = c.id
	INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
	WHERE a.sure > 0
	AND a.sure_date >= @filter_begdate
	AND a.sure_date <= @filter_enddate
	AND ISNULL(b.sums,0)!=0
	GROUP BY CAST(a.sure_date AS DATE),b.skfs_id,c.name
) AS t1
LEFT JOIN #kont_skfs AS t2 ON t1.sure_date = t2.kont_date AND t1.skfs_id = t2.skfs_id");
                // This query is still filtered by @depot_id, so Execute has to bind depot_id for
                // this branch as well.
                core.Sql.AppendLine(@"
--收款方式名称
IF OBJECT_ID('tempdb..#temp_skfsgroup') <> 0 DROP TABLE #temp_skfsgroup;
SELECT rskfs.skfs_id,lksub.name
INTO #temp_skfsgroup
FROM ( 
    SELECT DISTINCT rskfs.skfs_id
    FROM dbo.u_retail r (NOLOCK)
    INNER JOIN dbo.u_retailskfs rskfs (NOLOCK) ON r.id = rskfs.code
    WHERE r.sure > 0
    AND r.depot_id= @depot_id
    AND r.sure_date >= @filter_begdate
    AND r.sure_date <= @filter_enddate
    AND ISNULL(rskfs.sums,0) != 0
) AS rskfs
INNER JOIN dbo.b_looksub lksub ON rskfs.skfs_id = lksub.id;");
                // Builds the dynamic pivot and totals as in the clipped branch. EXEC runs the
                // assembled text in the same session, which is what lets it read the # temp tables
                // created earlier in the batch.
                core.Sql.AppendLine(@"
DECLARE @Tech_Sql VARCHAR(MAX);
SET @Tech_Sql = 'SELECT ROW_NUMBER() OVER(ORDER BY skfs.sure_date) AS xuhao,skfs.sure_date,';
--销售单、日结单
SELECT  @Tech_Sql = @Tech_Sql + 'SUM(CASE skfs.name WHEN ''' + A.name + ''' THEN skfs.sums ELSE NULL END) AS ''' + A.name + ''','+
                                'SUM(CASE skfs.name WHEN ''' + A.name + ''' THEN skfs.kont_sums ELSE NULL END) AS ''kont_' + A.name + ''','
FROM #temp_skfsgroup AS A;

SELECT @Tech_Sql = @Tech_Sql + 'SUM(skfs.sums) AS skfs_xj_money,SUM(skfs.kont_sums) AS kont_xj_sums
,MAX(sxjs.sx_money) AS sx_money,MAX(sxjs.js_money) AS js_money,NULLIF(MAX(sxjs.st_customer_count),NULL) AS st_customer_count
,NULLIF(MAX(sxjs.st_tryon_nums),NULL) AS st_tryon_nums,NULLIF(MAX(sxjs.st_tryon_h_nums),NULL) AS st_tryon_h_nums
,NULLIF(MAX(sxjs.st_xj_price),NULL) AS st_xj_price,NULLIF(MAX(sxjs.st_market_sums),NULL) AS st_market_sums
,NULLIF(MAX(sxjs.xj_comment),NULL) AS xj_comment
,NULLIF(MAX(sxjs.st_cz_xj),NULL) AS st_cz_xj,NULLIF(MAX(sxjs.st_cz_sk),NULL) AS st_cz_sk
,NULLIF(MAX(sxjs.st_cz_wx),NULL) AS st_cz_wx,NULLIF(MAX(sxjs.st_cz_zfb),NULL) AS st_cz_zfb';

SELECT @Tech_Sql = @Tech_Sql + '
INTO @@temptable 
FROM #temp_skfstable AS skfs
LEFT JOIN #temp_sxjstable AS sxjs ON skfs.sure_date = sxjs.sure_date
GROUP BY skfs.sure_date'; 
EXEC(@Tech_Sql);");
            }

            // Binds the three names the batch uses; only the #temp_skfsgroup query reads
            // @depot_id.
            core.Execute(new { @filter_begdate = filter_begdate, @filter_enddate = filter_enddate, @depot_id = depot_id });

            // Returns the builder's TableName, so the caller reads the report from that table
            // rather than from a returned row set.
            return core.TableName;
        }

        /// <summary>
        /// 销售单号
        /// </summary>
        public string GetRetailSkfsByBill(Cloud.Public.DbReport db, string filter_begdate, string filter_enddate, Cloud.Public.CloudParamEntity p)
        {
            // This is the per-bill variant: it produces one output row per sales bill and sale day
            // instead of one per day.
            Cloud.Public.Entity.SqlBuilderEntity core = new Cloud.Public.Entity.SqlBuilderEntity(db);

            // The window setting is again taken from p.Depot_Id's paramjson, as in the daily
            // report.
            Cloud.Public.DbObject parmObject = Cloud.Public.JsonHelper.JsonToDbObject(this.Getparms(db, p.Depot_Id).GetString("paramjson"));

            if (p.UserType == Cloud.Public.EnumUserType.DepotUser)
            {
                core.AddDptUserDepot(p);
            }
            else
            {
                core.AddPowerDepot(p);
            }

            // The clipped window applies only to depot users whose P1021 is above zero; everyone
            // else gets the caller's range.
            if (parmObject.GetInt32("P1021") > 0 && p.UserType == Cloud.Public.EnumUserType.DepotUser)
            {
                // Each temp table is dropped up front so that a rerun in the same session can
                // SELECT INTO again. #temp_skfsgroup lists methods with a nonzero amount inside
                // #dpt and the window. #temp_sxjstable sums quantities and money per bill.
                // Example: a bill with a 赠品 line of 2, a 退货 line of -1 and a plain line of 3 gives
                // zpnums 2, thnums 1 (the sum is negated), xsnums 3 and znums 4. For xsnums, 赠品 is
                // checked first, then the bill-level return comment, then the line-level one.
                core.Sql.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#temp_skfsgroup') <> 0 DROP TABLE #temp_skfsgroup;
IF OBJECT_ID('tempdb..#temp_sxjstable') <> 0 DROP TABLE #temp_sxjstable;    
IF OBJECT_ID('tempdb..#temp_skfstable') <> 0 DROP TABLE #temp_skfstable;  

declare @abegdate datetime
set @abegdate=case when DATEDIFF(day, @filter_begdate ,DATEADD(DAY,-{0},@filter_enddate))<0 then @filter_begdate else  DATEADD(DAY,-{1},@filter_enddate) end


SELECT rskfs.skfs_id,lksub.name
INTO #temp_skfsgroup
FROM ( 
    SELECT DISTINCT rskfs.skfs_id
    FROM dbo.u_retail r (NOLOCK)
    INNER JOIN dbo.u_retailskfs AS rskfs  (NOLOCK) ON r.id = rskfs.code
    INNER JOIN #dpt AS t1 ON t1.id = r.depot_id
    WHERE r.sure > 0
        AND r.sure_date >= @abegdate
        AND r.sure_date <= @filter_enddate
        AND ISNULL(rskfs.sums,0)!=0
) AS rskfs
INNER JOIN dbo.b_looksub AS lksub ON rskfs.skfs_id = lksub.id;

SELECT r.code,r.comment,dpt.depotid,dpt.s_name AS depotname,r.cr_date,CAST(r.sure_date AS DATE) AS sure_date,SUM(rsub.fcalcsums) AS sx_money,SUM(rsub.nums * rsub.s_price) AS js_money,vip.vipcode
,SUM(case rsub.comment when '赠品' then rsub.nums else 0 end) zpnums
,-sum(case when r.comment like '%整单退货%' then rsub.nums when rsub.comment like '%退货%' then rsub.nums else 0 end) thnums
,sum(case when rsub.comment = '赠品' then 0 when r.comment like '%整单退货%' then 0 when rsub.comment like '%退货%' then 0 else rsub.nums end) xsnums
,SUM(rsub.nums) AS znums
INTO #temp_sxjstable
FROM dbo.u_retail r (NOLOCK)
INNER JOIN dbo.u_retailsub AS rsub (NOLOCK) ON r.id = rsub.code
INNER JOIN dbo.b_depot AS dpt ON r.depot_id = dpt.id
LEFT JOIN dbo.vip_user vip (NOLOCK) ON r.vipuser_id=vip.id
INNER JOIN #dpt AS t1 ON t1.id = r.depot_id
WHERE r.sure > 0 
    AND r.sure_date >= @abegdate
				 AND r.sure_date <= @filter_enddate
GROUP BY r.code,r.comment,dpt.depotid,dpt.s_name,r.cr_date,CAST(r.sure_date AS DATE),vip.vipcode;

SELECT r.code,r.comment,dpt.depotid,dpt.s_name AS depotname,r.cr_date,CAST(r.sure_date AS DATE) sure_date,rskfs.skfs_id,lksub.name,SUM(rskfs.sums) AS sums
INTO #temp_skfstable
FROM dbo.u_retail r (NOLOCK)
LEFT JOIN dbo.u_retailskfs AS rskfs (NOLOCK) ON r.id = rskfs.code
INNER JOIN dbo.b_looksub AS lksub ON rskfs.skfs_id = lksub.id
INNER JOIN dbo.b_depot AS dpt ON r.depot_id = dpt.id
INNER JOIN #dpt AS t1 ON t1.id = r.depot_id
WHERE r.sure > 0
    AND r.sure_date >= @abegdate
    AND r.sure_date <= @filter_enddate
    --AND ISNULL(rskfs.sums,0)!=0
GROUP BY r.code,r.comment,dpt.depotid,dpt.s_name,r.cr_date,CAST(r.sure_date AS DATE),rskfs.skfs_id,lksub.name;
        
DECLARE @Tech_Sql VARCHAR(MAX);
SET @Tech_Sql = 'SELECT ROW_NUMBER() OVER (ORDER BY skfs.sure_date,skfs.depotid) AS xuhao,skfs.code,skfs.comment,skfs.depotid,skfs.depotname,skfs.cr_date,skfs.sure_date,sxjs.vipcode,';

SELECT @Tech_Sql = @Tech_Sql + 'SUM(case skfs.name when ''' + A.name + ''' then skfs.sums else null end) as ''' + A.name + ''','
FROM #temp_skfsgroup AS A;

SELECT @Tech_Sql = @Tech_Sql + 'SUM(skfs.sums) AS skfs_xj_money,MAX(sxjs.sx_money) AS sx_money,MAX(sxjs.js_money) AS js_money,MAX(sxjs.zpnums) AS zpnums,MAX(sxjs.thnums) AS thnums,MAX(sxjs.xsnums) AS xsnums ,MAX(sxjs.znums) AS znums';
SELECT @Tech_Sql = @Tech_Sql + '
INTO @@temptable
FROM #temp_skfstable skfs
LEFT JOIN #temp_sxjstable sxjs ON sxjs.code = skfs.code AND skfs.sure_date = sxjs.sure_date
GROUP BY skfs.code,skfs.comment,skfs.depotid,skfs.depotname,skfs.cr_date,skfs.sure_date,sxjs.vipcode';

EXEC(@Tech_Sql);", parmObject.GetInt32("P1021") + 1, parmObject.GetInt32("P1021") + 1));
            }
            else
            {
                // This is the full-range version. #temp_skfstable starts from u_retail with a LEFT
                // JOIN to its payment lines, then INNER JOINs b_looksub on skfs_id, so bills
                // without payment lines fall out. Zero-amount lines are not filtered here. The
                // final pivot joins the per-bill sales figures on code and sure_date and takes
                // their MAX, because the payment rows repeat them.
                core.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_skfsgroup') <> 0 DROP TABLE #temp_skfsgroup;
IF OBJECT_ID('tempdb..#temp_sxjstable') <> 0 DROP TABLE #temp_sxjstable;    
IF OBJECT_ID('tempdb..#temp_skfstable') <> 0 DROP TABLE #temp_skfstable;  

SELECT rskfs.skfs_id,lksub.name
INTO #temp_skfsgroup
FROM ( 
    SELECT DISTINCT rskfs.skfs_id
    FROM dbo.u_retail r (NOLOCK)
    INNER JOIN dbo.u_retailskfs AS rskfs  (NOLOCK) ON r.id = rskfs.code
    INNER JOIN #dpt AS t1 ON t1.id = r.depot_id
    WHERE r.sure > 0
        AND r.sure_date >= @filter_begdate
        AND r.sure_date <= @filter_enddate
        AND ISNULL(rskfs.sums,0)!=0
) AS rskfs
INNER JOIN dbo.b_looksub AS lksub ON rskfs.skfs_id = lksub.id;

SELECT r.code,r.comment,dpt.depotid,dpt.s_name AS depotname,r.cr_date,CAST(r.sure_date AS DATE) AS sure_date,SUM(rsub.fcalcsums) AS sx_money,SUM(rsub.nums * rsub.s_price) AS js_money,vip.vipcode
,SUM(case rsub.comment when '赠品' then rsub.nums else 0 end) zpnums
,-sum(case when r.comment like '%整单退货%' then rsub.nums when rsub.comment like '%退货%' then rsub.nums else 0 end) thnums
,sum(case when rsub.comment = '赠品' then 0 when r.comment like '%整单退货%' then 0 when rsub.comment like '%退货%' then 0 else rsub.nums end) xsnums
,SUM(rsub.nums) AS znums
INTO #temp_sxjstable
FROM dbo.u_retail r (NOLOCK)
INNER JOIN dbo.u_retailsub AS rsub (NOLOCK) ON r.id = rsub.code
INNER JOIN dbo.b_depot AS dpt ON r.depot_id = dpt.id
LEFT JOIN dbo.vip_user vip (NOLOCK) ON r.vipuser_id=vip.id
INNER JOIN #dpt AS t1 ON t1.id = r.depot_id
WHERE r.sure > 0 
    AND r.sure_date >= @filter_begdate
				 AND r.sure_date <= @filter_enddate
GROUP BY r.code,r.comment,dpt.depotid,dpt.s_name,r.cr_date,CAST(r.sure_date AS DATE),vip.vipcode;

SELECT r.code,r.comment,dpt.depotid,dpt.s_name AS depotname,r.cr_date,CAST(r.sure_date AS DATE) sure_date,rskfs.skfs_id,lksub.name,SUM(rskfs.sums) AS sums
INTO #temp_skfstable
FROM dbo.u_retail r (NOLOCK)
LEFT JOIN dbo.u_retailskfs AS rskfs (NOLOCK) ON r.id = rskfs.code
INNER JOIN dbo.b_looksub AS lksub ON rskfs.skfs_id = lksub.id
INNER JOIN dbo.b_depot AS dpt ON r.depot_id = dpt.id
INNER JOIN #dpt AS t1 ON t1.id = r.depot_id
WHERE r.sure > 0
    AND r.sure_date >= @filter_begdate
    AND r.sure_date <= @filter_enddate
    --AND ISNULL(rskfs.sums,0)!=0
GROUP BY r.code,r.comment,dpt.depotid,dpt.s_name,r.cr_date,CAST(r.sure_date AS DATE),rskfs.skfs_id,lksub.name;
        
DECLARE @Tech_Sql VARCHAR(MAX);
SET @Tech_Sql = 'SELECT ROW_NUMBER() OVER (ORDER BY skfs.sure_date,skfs.depotid) AS xuhao,skfs.code,skfs.comment,skfs.depotid,skfs.depotname,skfs.cr_date,skfs.sure_date,sxjs.vipcode,';

SELECT @Tech_Sql = @Tech_Sql + 'SUM(case skfs.name when ''' + A.name + ''' then skfs.sums else null end) as ''' + A.name + ''','
FROM #temp_skfsgroup AS A;

SELECT @Tech_Sql = @Tech_Sql + 'SUM(skfs.sums) AS skfs_xj_money,MAX(sxjs.sx_money) AS sx_money,MAX(sxjs.js_money) AS js_money,MAX(sxjs.zpnums) AS zpnums,MAX(sxjs.thnums) AS thnums,MAX(sxjs.xsnums) AS xsnums ,MAX(sxjs.znums) AS znums';
SELECT @Tech_Sql = @Tech_Sql + '
INTO @@temptable
FROM #temp_skfstable skfs
LEFT JOIN #temp_sxjstable sxjs ON sxjs.code = skfs.code AND skfs.sure_date = sxjs.sure_date
GROUP BY skfs.code,skfs.comment,skfs.depotid,skfs.depotname,skfs.cr_date,skfs.sure_date,sxjs.vipcode';

EXEC(@Tech_Sql);");
            }

            // Only the date names are bound; this batch has no @depot_id reference and takes its
            // depot scope from #dpt alone.
            core.Execute(new
            {
                @filter_begdate = filter_begdate,
                @filter_enddate = filter_enddate
            });

            return core.TableName;
        }


        /// <summary>
        /// 零售营业日结统计表-按门店汇总
        /// </summary>
        public string GetRetailmsGeneral(Cloud.Public.DbReport db, string filter_begdate, string filter_enddate, Cloud.Public.CloudParamEntity p)
        {
            // Summarises per depot and day with no P1021 window, so the caller's full date range
            // is used here.
            Cloud.Public.Entity.SqlBuilderEntity core = new Cloud.Public.Entity.SqlBuilderEntity(db);

            // The depot scope is set up here, before any of the appended SQL that joins #dpt.
            if (p.UserType == Cloud.Public.EnumUserType.DepotUser)
            {
                core.AddDptUserDepot(p);
            }
            else
            {
                core.AddPowerDepot(p);
            }

            // Both day-close tables group by depot_id as well as by date, so each depot's counters
            // and method amounts stay separate.
            core.Sql.AppendLine(@"
--日结单汇总数据
IF OBJECT_ID('tempdb..#kont_main') <> 0 DROP TABLE #kont_main;
SELECT a.depot_id,CAST(a.cr_date AS DATE) AS kont_date,SUM(st_customer_count) AS st_customer_count,
       SUM(st_tryon_nums) AS st_tryon_nums,
       SUM(st_tryon_h_nums) AS st_tryon_h_nums,SUM(st_xj_price) AS st_xj_price,SUM(st_market_sums) AS st_market_sums,
       MAX(xj_comment) AS xj_comment,
       SUM(st_cz_xj) AS st_cz_xj,SUM(st_cz_sk) AS st_cz_sk,SUM(st_cz_wx) AS st_cz_wx,SUM(st_cz_zfb) AS st_cz_zfb
INTO #kont_main
FROM u_depotknot AS a
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
WHERE a.sure > 0 AND a.sure_date >= @filter_begdate AND a.sure_date <= @filter_enddate
GROUP BY a.depot_id,CAST(a.cr_date AS DATE)

--日结单收款方式数据
IF OBJECT_ID('tempdb..#kont_skfs') <> 0 DROP TABLE #kont_skfs;
SELECT a.depot_id,CAST(a.cr_date AS DATE) AS kont_date,skfs_id,SUM(b.sure_sums) AS kont_sums
INTO #kont_skfs
FROM u_depotknot AS a
INNER JOIN u_depotknot_skfs as b on a.id = b.code
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
WHERE a.sure > 0 AND a.sure_date >= @filter_begdate AND a.sure_date <= @filter_enddate
GROUP BY a.depot_id,CAST(a.cr_date AS DATE),skfs_id
HAVING ISNULL(SUM(b.sure_sums),0) != 0");
            // Sales and per-method staging are keyed by depot and day. The joins to #kont_main and
            // #kont_skfs include depot_id, so one depot's day-close figures cannot attach to
            // another depot's sales.
            core.Sql.AppendLine(@"
--销售单汇总数据
IF OBJECT_ID('tempdb..#temp_sxjstable') <> 0 DROP TABLE #temp_sxjstable;
SELECT t1.*,t2.st_customer_count,t2.st_tryon_nums,t2.st_tryon_h_nums,t2.st_xj_price,
       t2.st_market_sums,t2.xj_comment,t2.st_cz_xj,t2.st_cz_sk,t2.st_cz_wx,t2.st_cz_zfb
INTO #temp_sxjstable
FROM (
    SELECT a.depot_id,CAST(a.sure_date AS DATE) sure_date,SUM(b.fcalcsums) sx_money,SUM(b.nums * b.s_price) js_money
    FROM dbo.u_retail AS a (NOLOCK)
    INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id = b.code
    INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
    WHERE a.sure > 0
    AND a.sure_date >= @filter_begdate
    AND a.sure_date <= @filter_enddate
    GROUP BY a.depot_id,CAST(a.sure_date AS DATE)
) AS t1
LEFT JOIN #kont_main AS t2 ON t1.depot_id = t2.depot_id AND t1.sure_date = t2.kont_date;

--销售单收款方式明细数据
IF OBJECT_ID('tempdb..#temp_skfstable') <> 0 DROP TABLE #temp_skfstable;  
SELECT t1.*,t2.kont_sums
INTO #temp_skfstable
FROM (
	SELECT a.depot_id,CAST(a.sure_date AS DATE) AS sure_date,b.skfs_id,c.name,SUM(b.sums) AS sums
	FROM dbo.u_retail AS a (NOLOCK)
	INNER JOIN dbo.u_retailskfs AS b (NOLOCK) ON a.id = b.code
	INNER JOIN dbo.b_looksub AS c ON b.skfs_id = c.id
	INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
	WHERE a.sure > 0
	AND a.sure_date >= @filter_begdate
	AND a.sure_date <= @filter_enddate
	AND ISNULL(b.sums,0)!=0
	GROUP BY a.depot_id,CAST(a.sure_date AS DATE),b.skfs_id,c.name
) AS t1
LEFT JOIN #kont_skfs AS t2 ON t1.depot_id = t2.depot_id AND t1.sure_date = t2.kont_date AND t1.skfs_id = t2.skfs_id");

            // The method list here is scoped by #dpt, so any method with a nonzero confirmed
            // amount in a visible depot gets a column.
            core.Sql.AppendLine(@"
--收款方式名称
IF OBJECT_ID('tempdb..#temp_skfsgroup') <> 0 DROP TABLE #temp_skfsgroup;
SELECT t1.skfs_id,t2.name
INTO #temp_skfsgroup
FROM ( 
    SELECT DISTINCT b.skfs_id
    FROM dbo.u_retail a (NOLOCK)
    INNER JOIN dbo.u_retailskfs b (NOLOCK) ON a.id = b.code
    INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
    WHERE a.sure > 0
    AND a.sure_date >= @filter_begdate
    AND a.sure_date <= @filter_enddate
    AND ISNULL(b.sums,0) != 0
) AS t1
INNER JOIN dbo.b_looksub t2 ON t1.skfs_id = t2.id;");
            // The pivot is driven by #temp_sxjstable with a LEFT JOIN to payment rows on depot and
            // day, then an INNER JOIN to b_depot for depotid and s_name. It groups by dpt.depotid
            // and skfs.sure_date. A depot-day with sales but no nonzero payment line therefore has
            // NULL for skfs.sure_date.
            core.Sql.AppendLine(@"
DECLARE @Tech_Sql VARCHAR(MAX);
SET @Tech_Sql = 'SELECT ROW_NUMBER() OVER(ORDER BY skfs.sure_date) AS xuhao,skfs.sure_date,dpt.depotid,MAX(dpt.s_name) AS depotname,';
--销售单、日结单
SELECT  @Tech_Sql = @Tech_Sql + 'SUM(CASE skfs.name WHEN ''' + A.name + ''' THEN skfs.sums ELSE NULL END) AS ''' + A.name + ''','+
                                'SUM(CASE skfs.name WHEN ''' + A.name + ''' THEN skfs.kont_sums ELSE NULL END) AS ''kont_' + A.name + ''','
FROM #temp_skfsgroup AS A;

SELECT @Tech_Sql = @Tech_Sql + 'SUM(skfs.sums) AS skfs_xj_money,SUM(skfs.kont_sums) AS kont_xj_sums,MAX(sxjs.sx_money) AS sx_money
,MAX(sxjs.js_money) AS js_money,NULLIF(MAX(sxjs.st_customer_count),NULL) AS st_customer_count
,NULLIF(MAX(sxjs.st_tryon_nums),NULL) AS st_tryon_nums,NULLIF(MAX(sxjs.st_tryon_h_nums),NULL) AS st_tryon_h_nums
,NULLIF(MAX(sxjs.st_xj_price),NULL) AS st_xj_price,NULLIF(MAX(sxjs.st_market_sums),NULL) AS st_market_sums
,NULLIF(MAX(sxjs.xj_comment),NULL) AS xj_comment
,NULLIF(MAX(sxjs.st_cz_xj),NULL) AS st_cz_xj,NULLIF(MAX(sxjs.st_cz_sk),NULL) AS st_cz_sk
,NULLIF(MAX(sxjs.st_cz_wx),NULL) AS st_cz_wx,NULLIF(MAX(sxjs.st_cz_zfb),NULL) AS st_cz_zfb';

SELECT @Tech_Sql = @Tech_Sql + '
INTO @@temptable 
FROM #temp_sxjstable AS sxjs
LEFT JOIN #temp_skfstable AS skfs ON skfs.depot_id = sxjs.depot_id AND skfs.sure_date = sxjs.sure_date
INNER JOIN b_depot AS dpt ON sxjs.depot_id = dpt.id
GROUP BY dpt.depotid,skfs.sure_date'; 
EXEC(@Tech_Sql);");

            // Binds only the two dates; this batch reads no depot parameter.
            core.Execute(new { @filter_begdate = filter_begdate, @filter_enddate = filter_enddate });
            return core.TableName;
        }

        /// <summary>
        /// 零售营业日结统计表-按门店汇总2
        /// </summary>
        public string GetRetailDptGeneral(Cloud.Public.DbReport db, string filter_begdate, string filter_enddate, Cloud.Public.CloudParamEntity p)
        {
            // Produces per-depot totals over the whole range, with no breakdown by day.
            Cloud.Public.Entity.SqlBuilderEntity core = new Cloud.Public.Entity.SqlBuilderEntity(db);

            if (p.UserType == Cloud.Public.EnumUserType.DepotUser)
            {
                core.AddDptUserDepot(p);
            }
            else
            {
                core.AddPowerDepot(p);
            }

            // Day-close totals are grouped by depot only, so every confirmed bill in the range
            // adds into one row per depot.
            core.Sql.AppendLine(@"
--日结单汇总数据
IF OBJECT_ID('tempdb..#kont_main') <> 0 DROP TABLE #kont_main;
SELECT a.depot_id,SUM(st_customer_count) AS st_customer_count,
       SUM(st_tryon_nums) AS st_tryon_nums,
       SUM(st_tryon_h_nums) AS st_tryon_h_nums,SUM(st_xj_price) AS st_xj_price,SUM(st_market_sums) AS st_market_sums,
       MAX(xj_comment) AS xj_comment,
       SUM(st_cz_xj) AS st_cz_xj,SUM(st_cz_sk) AS st_cz_sk,SUM(st_cz_wx) AS st_cz_wx,SUM(st_cz_zfb) AS st_cz_zfb
INTO #kont_main
FROM u_depotknot AS a
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
WHERE a.sure > 0 AND a.sure_date >= @filter_begdate AND a.sure_date <= @filter_enddate
GROUP BY a.depot_id

--日结单收款方式数据
IF OBJECT_ID('tempdb..#kont_skfs') <> 0 DROP TABLE #kont_skfs;
SELECT a.depot_id,skfs_id,SUM(b.sure_sums) AS kont_sums
INTO #kont_skfs
FROM u_depotknot AS a
INNER JOIN u_depotknot_skfs as b on a.id = b.code
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
WHERE a.sure > 0 AND a.sure_date >= @filter_begdate AND a.sure_date <= @filter_enddate
GROUP BY a.depot_id,skfs_id
HAVING ISNULL(SUM(b.sure_sums),0) != 0");
            // Sales and per-method sums also collapse to one row per depot, and per method; the
            // joins match on depot_id, and on skfs_id for methods, only.
            core.Sql.AppendLine(@"
--销售单汇总数据
IF OBJECT_ID('tempdb..#temp_sxjstable') <> 0 DROP TABLE #temp_sxjstable;
SELECT t1.*,t2.st_customer_count,t2.st_tryon_nums,t2.st_tryon_h_nums,t2.st_xj_price,
       t2.st_market_sums,t2.xj_comment,t2.st_cz_xj,t2.st_cz_sk,t2.st_cz_wx,t2.st_cz_zfb
INTO #temp_sxjstable
FROM (
    SELECT a.depot_id,SUM(b.fcalcsums) sx_money,SUM(b.nums * b.s_price) js_money
    FROM dbo.u_retail AS a (NOLOCK)
    INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id = b.code
    INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
    WHERE a.sure > 0
    AND a.sure_date >= @filter_begdate
    AND a.sure_date <= @filter_enddate
    GROUP BY a.depot_id
) AS t1
LEFT JOIN #kont_main AS t2 ON t1.depot_id = t2.depot_id 

--销售单收款方式明细数据
IF OBJECT_ID('tempdb..#temp_skfstable') <> 0 DROP TABLE #temp_skfstable;  
SELECT t1.*,t2.kont_sums
INTO #temp_skfstable
FROM (
	SELECT a.depot_id,b.skfs_id,c.name,SUM(b.sums) AS sums
	FROM dbo.u_retail AS a (NOLOCK)
	INNER JOIN dbo.u_retailskfs AS b (NOLOCK) ON a.id = b.code
	INNER JOIN dbo.b_looksub AS c ON b.skfs_id = c.id
	INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
	WHERE a.sure > 0
	AND a.sure_date >= @filter_begdate
	AND a.sure_date <= @filter_enddate
	AND ISNULL(b.sums,0)!=0
	GROUP BY a.depot_id,b.skfs_id,c.name
) AS t1
LEFT JOIN #kont_skfs AS t2 ON t1.depot_id = t2.depot_id  AND t1.skfs_id = t2.skfs_id");

            // Builds the same #dpt-scoped method list as the per-day depot summary.
            core.Sql.AppendLine(@"
--收款方式名称
IF OBJECT_ID('tempdb..#temp_skfsgroup') <> 0 DROP TABLE #temp_skfsgroup;
SELECT t1.skfs_id,t2.name
INTO #temp_skfsgroup
FROM ( 
    SELECT DISTINCT b.skfs_id
    FROM dbo.u_retail a (NOLOCK)
    INNER JOIN dbo.u_retailskfs b (NOLOCK) ON a.id = b.code
    INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
    WHERE a.sure > 0
    AND a.sure_date >= @filter_begdate
    AND a.sure_date <= @filter_enddate
    AND ISNULL(b.sums,0) != 0
) AS t1
INNER JOIN dbo.b_looksub t2 ON t1.skfs_id = t2.id;");
            // Row numbers follow depotid, and the GROUP BY is on depotid alone. The MAX of
            // sx_money and of the counters picks the right value because #temp_sxjstable already
            // holds one row per depot.
            core.Sql.AppendLine(@"
DECLARE @Tech_Sql VARCHAR(MAX);
SET @Tech_Sql = 'SELECT ROW_NUMBER() OVER(ORDER BY dpt.depotid) AS xuhao,dpt.depotid,MAX(dpt.s_name) AS depotname,';
--销售单、日结单
SELECT  @Tech_Sql = @Tech_Sql + 'SUM(CASE skfs.name WHEN ''' + A.name + ''' THEN skfs.sums ELSE NULL END) AS ''' + A.name + ''','+
                                'SUM(CASE skfs.name WHEN ''' + A.name + ''' THEN skfs.kont_sums ELSE NULL END) AS ''kont_' + A.name + ''','
FROM #temp_skfsgroup AS A;

SELECT @Tech_Sql = @Tech_Sql + 'SUM(skfs.sums) AS skfs_xj_money,SUM(skfs.kont_sums) AS kont_xj_sums,MAX(sxjs.sx_money) AS sx_money
,MAX(sxjs.js_money) AS js_money,NULLIF(MAX(sxjs.st_customer_count),NULL) AS st_customer_count
,NULLIF(MAX(sxjs.st_tryon_nums),NULL) AS st_tryon_nums,NULLIF(MAX(sxjs.st_tryon_h_nums),NULL) AS st_tryon_h_nums
,NULLIF(MAX(sxjs.st_xj_price),NULL) AS st_xj_price,NULLIF(MAX(sxjs.st_market_sums),NULL) AS st_market_sums
,NULLIF(MAX(sxjs.xj_comment),NULL) AS xj_comment
,NULLIF(MAX(sxjs.st_cz_xj),NULL) AS st_cz_xj,NULLIF(MAX(sxjs.st_cz_sk),NULL) AS st_cz_sk
,NULLIF(MAX(sxjs.st_cz_wx),NULL) AS st_cz_wx,NULLIF(MAX(sxjs.st_cz_zfb),NULL) AS st_cz_zfb';

SELECT @Tech_Sql = @Tech_Sql + '
INTO @@temptable 
FROM #temp_sxjstable AS sxjs
LEFT JOIN #temp_skfstable AS skfs ON skfs.depot_id = sxjs.depot_id 
INNER JOIN b_depot AS dpt ON sxjs.depot_id = dpt.id
GROUP BY dpt.depotid'; 
EXEC(@Tech_Sql);");

            // Only the two dates are bound, since the depot scope comes from #dpt.
            core.Execute(new { @filter_begdate = filter_begdate, @filter_enddate = filter_enddate });
            return core.TableName;
        }

        /// <summary>
        /// 零售营业日结统计表-按收款方式汇总
        /// </summary>
        public string GetRetailSkfsGeneral(Cloud.Public.DbReport db, string filter_begdate, string filter_enddate, Cloud.Public.CloudParamEntity p)
        {
            // Builds a daily summary pooled over all scoped depots: like GetRetailSkfs, but
            // without the P1021 window and with pivot columns taken from every depot in #dpt.
            Cloud.Public.Entity.SqlBuilderEntity core = new Cloud.Public.Entity.SqlBuilderEntity(db);

            if (p.UserType == Cloud.Public.EnumUserType.DepotUser)
            {
                core.AddDptUserDepot(p);
            }
            else
            {
                core.AddPowerDepot(p);
            }

            // Day-close data is pooled across all scoped depots per creation date, with no depot
            // column.
            core.Sql.AppendLine(@"
--日结单汇总数据
IF OBJECT_ID('tempdb..#kont_main') <> 0 DROP TABLE #kont_main;
SELECT CAST(a.cr_date AS DATE) AS kont_date,SUM(st_customer_count) AS st_customer_count,SUM(st_tryon_nums) AS st_tryon_nums,
       SUM(st_tryon_h_nums) AS st_tryon_h_nums,SUM(st_xj_price) AS st_xj_price,SUM(st_market_sums) AS st_market_sums,
       MAX(xj_comment) AS xj_comment,
       SUM(st_cz_xj) AS st_cz_xj,SUM(st_cz_sk) AS st_cz_sk,SUM(st_cz_wx) AS st_cz_wx,SUM(st_cz_zfb) AS st_cz_zfb
INTO #kont_main
FROM u_depotknot AS a
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
WHERE a.sure > 0 AND a.sure_date >= @filter_begdate AND a.sure_date <= @filter_enddate
GROUP BY CAST(a.cr_date AS DATE)

--日结单收款方式数据
IF OBJECT_ID('tempdb..#kont_skfs') <> 0 DROP TABLE #kont_skfs;
SELECT CAST(a.cr_date AS DATE) AS kont_date,skfs_id,SUM(b.sure_sums) AS kont_sums
INTO #kont_skfs
FROM u_depotknot AS a
INNER JOIN u_depotknot_skfs as b on a.id = b.code
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
WHERE a.sure > 0 AND a.sure_date >= @filter_begdate AND a.sure_date <= @filter_enddate
GROUP BY CAST(a.cr_date AS DATE),skfs_id
HAVING ISNULL(SUM(b.sure_sums),0) != 0");
            // Sales staging is pooled across depots per sale day and joined to the pooled
            // day-close counters by date only.
            core.Sql.AppendLine(@"
--销售单汇总数据
IF OBJECT_ID('tempdb..#temp_sxjstable') <> 0 DROP TABLE #temp_sxjstable;
SELECT t1.*,t2.st_customer_count,t2.st_tryon_nums,t2.st_tryon_h_nums,t2.st_xj_price,
       t2.st_market_sums,t2.xj_comment,t2.st_cz_xj,t2.st_cz_sk,t2.st_cz_wx,t2.st_cz_zfb
INTO #temp_sxjstable
FROM (
    SELECT CAST(a.sure_date AS DATE) sure_date,SUM(b.fcalcsums) sx_money,SUM(b.nums * b.s_price) js_money
    FROM dbo.u_retail AS a (NOLOCK)
    INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id = b.code
    INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
    WHERE a.sure > 0
    AND a.sure_date >= @filter_begdate
    AND a.sure_date <= @filter_enddate
    GROUP BY CAST(a.sure_date AS DATE)
) AS t1
LEFT JOIN #kont_main AS t2 ON t1.sure_date = t2.kont_date;

--销售单收款方式明细数据
IF OBJECT_ID('tempdb..#temp_skfstable') <> 0 DROP TABLE #temp_skfstable;  
SELECT t1.*,t2.kont_sums
INTO #temp_skfstable
FROM (
	SELECT CAST(a.sure_date AS DATE) AS sure_date,b.skfs_id,c.name,SUM(b.sums) AS sums
	FROM dbo.u_retail AS a (NOLOCK)
	INNER JOIN dbo.u_retailskfs AS b (NOLOCK) ON a.id = b.code
	INNER JOIN dbo.b_looksub AS c ON b.skfs_id = c.id
	INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
	WHERE a.sure > 0
	AND a.sure_date >= @filter_begdate
	AND a.sure_date <= @filter_enddate
	AND ISNULL(b.sums,0)!=0
	GROUP BY CAST(a.sure_date AS DATE),b.skfs_id,c.name
) AS t1
LEFT JOIN #kont_skfs AS t2 ON t1.sure_date = t2.kont_date AND t1.skfs_id = t2.skfs_id");

            // Builds the method list from all depots in #dpt, so the column set matches what
            // #temp_skfstable can contain.
            core.Sql.AppendLine(@"
--收款方式名称
IF OBJECT_ID('tempdb..#temp_skfsgroup') <> 0 DROP TABLE #temp_skfsgroup;
SELECT t1.skfs_id,t2.name
INTO #temp_skfsgroup
FROM ( 
    SELECT DISTINCT b.skfs_id
    FROM dbo.u_retail a (NOLOCK)
    INNER JOIN dbo.u_retailskfs b (NOLOCK) ON a.id = b.code
    INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
    WHERE a.sure > 0
    AND a.sure_date >= @filter_begdate
    AND a.sure_date <= @filter_enddate
    AND ISNULL(b.sums,0) != 0
) AS t1
INNER JOIN dbo.b_looksub t2 ON t1.skfs_id = t2.id;");
            // Unlike GetRetailSkfs, rows are driven by #temp_sxjstable with a LEFT JOIN to the
            // payment rows, and the grouping is by skfs.sure_date.
            core.Sql.AppendLine(@"
DECLARE @Tech_Sql VARCHAR(MAX);
SET @Tech_Sql = 'SELECT ROW_NUMBER() OVER(ORDER BY skfs.sure_date) AS xuhao,skfs.sure_date,';
--销售单、日结单
SELECT  @Tech_Sql = @Tech_Sql + 'SUM(CASE skfs.name WHEN ''' + A.name + ''' THEN skfs.sums ELSE NULL END) AS ''' + A.name + ''','+
                                'SUM(CASE skfs.name WHEN ''' + A.name + ''' THEN skfs.kont_sums ELSE NULL END) AS ''kont_' + A.name + ''','
FROM #temp_skfsgroup AS A;

SELECT @Tech_Sql = @Tech_Sql + 'SUM(skfs.sums) AS skfs_xj_money,SUM(skfs.kont_sums) AS kont_xj_sums,MAX(sxjs.sx_money) AS sx_money
,MAX(sxjs.js_money) AS js_money,NULLIF(MAX(sxjs.st_customer_count),NULL) AS st_customer_count
,NULLIF(MAX(sxjs.st_tryon_nums),NULL) AS st_tryon_nums,NULLIF(MAX(sxjs.st_tryon_h_nums),NULL) AS st_tryon_h_nums
,NULLIF(MAX(sxjs.st_xj_price),NULL) AS st_xj_price,NULLIF(MAX(sxjs.st_market_sums),NULL) AS st_market_sums
,NULLIF(MAX(sxjs.xj_comment),NULL) AS xj_comment
,NULLIF(MAX(sxjs.st_cz_xj),NULL) AS st_cz_xj,NULLIF(MAX(sxjs.st_cz_sk),NULL) AS st_cz_sk
,NULLIF(MAX(sxjs.st_cz_wx),NULL) AS st_cz_wx,NULLIF(MAX(sxjs.st_cz_zfb),NULL) AS st_cz_zfb';

SELECT @Tech_Sql = @Tech_Sql + '
INTO @@temptable 
FROM #temp_sxjstable AS sxjs
LEFT JOIN #temp_skfstable AS skfs ON skfs.sure_date = sxjs.sure_date
GROUP BY skfs.sure_date'; 
EXEC(@Tech_Sql);");

            // Binds the two dates, the only parameters this batch reads.
            core.Execute(new { @filter_begdate = filter_begdate, @filter_enddate = filter_enddate });
            return core.TableName;
        }



        /// <summary>
        /// 门店收款统计
        /// </summary>
        public string GetDepotDateKonts(Cloud.Public.DbReport db, Cloud.Public.CloudParamEntity param, Cloud.Public.DbArray skfs, Cloud.Public.DbArray brand)
        {
            // Builds the depot receipts sheet. Per depot and day it shows sales against day-close
            // amounts by payment method and by brand, the day-close bill's own figures, and a
            // running balance.
            Cloud.Public.Entity.SqlBuilderEntity core = new Cloud.Public.Entity.SqlBuilderEntity(db);
            // The window setting comes from param.Depot_Id's paramjson, as in the other clipped
            // reports.
            Cloud.Public.DbObject parmObject = Cloud.Public.JsonHelper.JsonToDbObject(this.Getparms(db, param.Depot_Id).GetString("paramjson"));

            if (param.UserType == Cloud.Public.EnumUserType.DepotUser)
            {
                core.AddDptUserDepot(param);
            }
            else
            {
                core.AddPowerDepot(param);
            }

            // The string variables below collect SQL fragments from the skfs and brand lists.
            // sqlSum gets the pivot columns, sqlDp gets the UPDATEs that blank zero sales columns,
            // and the others get the terms of the row totals.
            var sqlSum = "";
            var sqlDp = new System.Text.StringBuilder();
            var sqlSkfs = "";
            var sqlSkfsc = "";
            var sqlSkfsxc = "";
            var sqlBrand = "";
            var sqlBrandc = "";
            var sqlBrandxc = "";

            // The clipped batch is used only when P1021 is above zero and the user is a depot
            // user.
            if (parmObject.GetInt32("P1021") > 0 && param.UserType == Cloud.Public.EnumUserType.DepotUser)
            {
                // Stays a typed NULL unless a payment row is named 现金. In that case the method's
                // day-close column [skfs_c现金] feeds the running balance and st_ss_xj below.
                var xjCol = "CAST(NULL AS NUMERIC(18,6))";
                // Each skfs row must carry skfs_id and name, the shape GetPayWay returns. The name
                // becomes part of bracketed column names, so it has to be unique across rows.
                foreach (Cloud.Public.DbObject x in skfs)
                {
                    if (x.GetString("name") == "现金") xjCol = "[skfs_c现金]";
                    // Adds three columns per method. skfs_x sums sales amounts, skfs_c sums
                    // day-close amounts, and skfs_xc subtracts them using ELSE 0, so a missing
                    // side counts as zero. Example: sales of 300 with no day-close gives skfs_x
                    // 300, skfs_c NULL and skfs_xc 300. The skfs_id is spliced in as a quoted
                    // literal.
                    sqlSum = sqlSum + @"
,SUM(CASE WHEN ISNULL(a.skfs_id,'') = '" + x.GetString("skfs_id") + @"' AND a.dtype = '收款销售' THEN a.sums END) AS [skfs_x"+x.GetString("name")+@"],
SUM(CASE WHEN ISNULL(a.skfs_id, '') = '" + x.GetString("skfs_id") + @"' AND a.dtype = '收款日结' THEN a.sums END) AS [skfs_c" + x.GetString("name") + @"],
SUM(CASE WHEN ISNULL(a.skfs_id, '') = '" + x.GetString("skfs_id") + @"' AND a.dtype = '收款销售' THEN a.sums ELSE 0 END) -
SUM(CASE WHEN ISNULL(a.skfs_id, '') = '" + x.GetString("skfs_id") + @"' AND a.dtype = '收款日结' THEN a.sums ELSE 0 END) AS [skfs_xc" + x.GetString("name") + "]";

                    // Queues an UPDATE that turns a zero sales column into NULL; it is spliced in
                    // after #temp_main is created.
                    sqlDp.AppendLine("UPDATE #temp_main SET [skfs_x" + x.GetString("name") + "] = NULL WHERE [skfs_x" + x.GetString("name") + "] = 0");
                    // Each of these appends an ISNULL term and a trailing '+'. For methods A and
                    // B, sqlSkfs becomes ISNULL([skfs_xA],0) +ISNULL([skfs_xB],0) +, and the last
                    // '+' is trimmed when the totals are built.
                    sqlSkfs = sqlSkfs + "ISNULL([skfs_x" + x.GetString("name") + "],0) +";
                    sqlSkfsc = sqlSkfsc + "ISNULL([skfs_c" + x.GetString("name") + "],0) +";
                    sqlSkfsxc = sqlSkfsxc + "ISNULL([skfs_x" + x.GetString("name") + "],0) - ISNULL([skfs_c" + x.GetString("name") + "],0) +";
                }

                // Each brand row must carry brand_id and name, the shape GetPayBrand returns. Each
                // brand gets the same three-column treatment, using the 品牌销售 and 品牌日结 tags.
                foreach (Cloud.Public.DbObject x in brand)
                {
                    sqlSum = sqlSum + @"
,SUM(CASE WHEN ISNULL(a.brand_id,'') = '" + x.GetString("brand_id") + @"' AND a.dtype = '品牌销售' THEN a.sums END) AS [brand_x" + x.GetString("name") + @"],
SUM(CASE WHEN ISNULL(a.brand_id, '') = '" + x.GetString("brand_id") + @"' AND a.dtype = '品牌日结' THEN a.sums END) AS [brand_c" + x.GetString("name") + @"],
SUM(CASE WHEN ISNULL(a.brand_id, '') = '" + x.GetString("brand_id") + @"' AND a.dtype = '品牌销售' THEN a.sums ELSE 0 END) -
SUM(CASE WHEN ISNULL(a.brand_id, '') = '" + x.GetString("brand_id") + @"' AND a.dtype = '品牌日结' THEN a.sums ELSE 0 END) AS [brand_xc" + x.GetString("name") + "]";

                    // Queues the zero-to-NULL UPDATE for the brand sales column, which runs in the
                    // same place as the payment ones.
                    sqlDp.AppendLine("UPDATE #temp_main SET [brand_x" + x.GetString("name") + "] = NULL WHERE [brand_x" + x.GetString("name") + "] = 0");
                    sqlBrand = sqlBrand + "ISNULL([brand_x" + x.GetString("name") + "],0) +";
                    sqlBrandc = sqlBrandc + "ISNULL([brand_c" + x.GetString("name") + "],0) +";
                    sqlBrandxc = sqlBrandxc + "ISNULL([brand_x" + x.GetString("name") + "],0) - ISNULL([brand_c" + x.GetString("name") + "],0) +";
                }

                // Stays empty when skfs has no rows, and then #a gets no total columns.
                var sqlTotals = "";

                // All six totals, the brand ones included, are emitted under this single
                // skfs.Count check.
                if (skfs.Count != 0)
                {
                    // TrimEnd('+') removes the operator left dangling by the last term; the space
                    // before it stays and does no harm.
                    sqlTotals = sqlTotals + sqlSkfs.TrimEnd('+') + " AS skfs_sys_sums,";
                    sqlTotals = sqlTotals + sqlSkfsc.TrimEnd('+') + " AS skfs_sure_sums,";
                    sqlTotals = sqlTotals + sqlSkfsxc.TrimEnd('+') + " AS skfs_xc_sums,";
                    sqlTotals = sqlTotals + sqlBrand.TrimEnd('+') + " AS brand_sys_sums,";
                    sqlTotals = sqlTotals + sqlBrandc.TrimEnd('+') + " AS brand_sure_sums,";
                    sqlTotals = sqlTotals + sqlBrandxc.TrimEnd('+') + " AS brand_xc_sums";
                }

                // {0} and {1} take P1021+1, so @begdate is the later of @begdater and @enddater
                // minus P1021+1 days. #temp_inint is a long table whose rows are tagged by dtype:
                // sales or day-close, per payment method or per brand, with zero sums made NULL.
                // Day-close rows carry the bill id in daykont_id; sales rows leave it NULL.
                // #temp_main pivots these into one row per date, merchant and depot, with sqlSum
                // spliced in. MAX(daykont_id) keeps one day-close bill per depot-day, because MAX
                // ignores the sales rows' NULLs.
                core.Append(string.Format(@"

DECLARE @begdate datetime,@enddate DATETIME = @enddater;
SET @begdate = CASE WHEN DATEDIFF(DAY, @begdater ,DATEADD(DAY,-{0},@enddater)) < 0 THEN @begdater ELSE DATEADD(DAY,-{1},@enddater) END

IF OBJECT_ID('tempdb..#temp_inint')<>0 DROP TABLE #temp_inint
CREATE TABLE #temp_inint
(
   dtype VARCHAR(10),
   sure_date DATE,
   daykont_id BIGINT,
   depot_id BIGINT,
   brand_id BIGINT,
   skfs_id BIGINT,
   sums NUMERIC(18,6),
   byfcalc VARCHAR(10),
)

--收款方式 - 销售数据
INSERT INTO #temp_inint(dtype,sure_date,depot_id,skfs_id,sums,daykont_id,byfcalc)
SELECT '收款销售' AS dtype,CAST(a.sure_date AS DATE) AS sure_date,a.depot_id,b.skfs_id,
	   SUM(CASE WHEN ISNULL(b.sums,0)=0 THEN NULL ELSE ISNULL(b.sums,0) END) AS sure_sums,NULL AS daykont_id,b.byfcalc
FROM dbo.u_retail AS a (NOLOCK)
INNER JOIN dbo.u_retailskfs AS b (NOLOCK) ON a.id = b.code
INNER JOIN #dpt AS t1 ON t1.id = a.depot_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @begdate AND @enddate AND ISNULL(b.sums,0)!=0
GROUP BY CAST(a.sure_date AS DATE),a.depot_id,b.skfs_id,b.byfcalc;

--收款方式 - 日结数据
INSERT INTO #temp_inint(dtype,sure_date,depot_id,skfs_id,sums,daykont_id,byfcalc)
SELECT '收款日结' AS dtype,CAST(a.sure_date AS DATE) AS sure_date,a.depot_id,b.skfs_id,
       SUM(CASE WHEN ISNULL(b.sure_sums,0)=0 THEN NULL ELSE ISNULL(b.sure_sums,0) END) AS sure_sums,a.id AS daykont_id,c.byfcalc
FROM dbo.u_depotknot AS a (NOLOCK)
INNER JOIN dbo.u_depotknot_skfs AS b (NOLOCK) ON a.id = b.code
INNER JOIN #dpt AS t1 ON t1.id = a.depot_id
INNER JOIN dbo.view_skfs AS c ON c.id = b.skfs_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @begdate AND @enddate
GROUP BY CAST(a.sure_date AS DATE),a.depot_id,b.skfs_id,a.id,c.byfcalc;

--品牌销售统计 - 销售数据
INSERT INTO #temp_inint(dtype,sure_date,depot_id,brand_id,sums,daykont_id)
SELECT '品牌销售' AS dtype,CAST(a.sure_date AS DATE) AS sure_date,a.depot_id,d.brand_id,
	   SUM(CASE WHEN ISNULL(b.s_price * b.nums,0)=0 THEN NULL ELSE ISNULL(b.s_price * b.nums,0) END) AS sure_sums,NULL AS daykont_id
FROM dbo.u_retail AS a (NOLOCK)
INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id = b.code
INNER JOIN dbo.b_clothing AS c (NOLOCK) ON b.clothing_id = c.id
INNER JOIN dbo.b_style AS d (NOLOCK) ON c.style_id = d.id
INNER JOIN #dpt AS t1 ON t1.id = a.depot_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @begdate AND @enddate AND ISNULL(b.s_price * b.nums,0)!=0
GROUP BY CAST(a.sure_date AS DATE),a.depot_id,d.brand_id;

--品牌销售统计 - 日结数据
INSERT INTO #temp_inint(dtype,sure_date,depot_id,brand_id,sums,daykont_id)
SELECT '品牌日结' AS dtype,CAST(a.sure_date AS DATE) AS sure_date,a.depot_id,b.brand_id,
       SUM(CASE WHEN ISNULL(b.sure_sums,0)=0 THEN NULL ELSE ISNULL(b.sure_sums,0) END) AS sure_sums,a.id AS daykont_id
FROM dbo.u_depotknot AS a (NOLOCK)
INNER JOIN dbo.u_depotknot_brand AS b (NOLOCK) ON a.id = b.code
INNER JOIN #dpt AS t1 ON t1.id = a.depot_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @begdate AND @enddate
GROUP BY CAST(a.sure_date AS DATE),a.depot_id,b.brand_id,a.id;

IF OBJECT_ID('tempdb..#temp_main')<>0 DROP TABLE #temp_main
SELECT ROW_NUMBER() OVER(ORDER BY CAST(a.sure_date AS DATE),c.merchantid,b.depotid) AS xuhao,
       CAST(a.sure_date AS DATE) AS dateday,c.merchantid AS merchant_code,MAX(c.s_name) AS merchant_name,
       b.depotid,MAX(b.s_name) AS s_name,MAX(b.st_proportion) AS st_proportion,MAX(b.st_container_type) AS st_container_type,MAX(b.st_shop_scale) AS st_shop_scale,a.depot_id,
       MAX(b.st_sale_begdate) AS st_sale_begdate", (parmObject.GetInt32("P1021") + 1), (parmObject.GetInt32("P1021") + 1)) + sqlSum + @",MAX(a.daykont_id) AS daykont_id
INTO #temp_main
FROM #temp_inint AS a
INNER JOIN dbo.b_depot AS b (NOLOCK) ON b.id = a.depot_id
INNER JOIN dbo.b_merchant AS c (NOLOCK) ON c.id = b.parentid
GROUP BY CAST(a.sure_date AS DATE),c.merchantid,b.depotid,a.depot_id;

--更新为0的数据
" + sqlDp.ToString() + @"

ALTER TABLE #temp_main ADD sure_date DATE
ALTER TABLE #temp_main ADD code VARCHAR(50)
ALTER TABLE #temp_main ADD st_xj_price NUMERIC(18,6)
ALTER TABLE #temp_main ADD st_market_sums NUMERIC(18,2)
ALTER TABLE #temp_main ADD xj_comment VARCHAR(500)
ALTER TABLE #temp_main ADD st_cz_xj NUMERIC(18,6)
ALTER TABLE #temp_main ADD st_cz_sk NUMERIC(18,6)
ALTER TABLE #temp_main ADD st_cz_wx NUMERIC(18,6)
ALTER TABLE #temp_main ADD skfs_comment VARCHAR(500)
ALTER TABLE #temp_main ADD brand_comment VARCHAR(500)

--更新日结单信息
UPDATE a SET a.sure_date = CAST(b.sure_date AS DATE),a.code = b.code,
             a.st_xj_price = CASE WHEN ISNULL(b.st_xj_price,0)!=0 THEN ISNULL(b.st_xj_price,0) ELSE NULL END,
             a.st_market_sums = CASE WHEN ISNULL(b.st_market_sums,0)!=0 THEN ISNULL(b.st_market_sums,0) ELSE NULL END,
             a.xj_comment = CASE WHEN ISNULL(b.xj_comment,'')!='' THEN ISNULL(b.xj_comment,'') ELSE NULL END,
             a.st_cz_xj = CASE WHEN ISNULL(b.st_cz_xj,0)!=0 THEN ISNULL(b.st_cz_xj,0) ELSE NULL END,
             a.st_cz_sk = CASE WHEN ISNULL(b.st_cz_sk,0)!=0 THEN ISNULL(b.st_cz_sk,0) ELSE NULL END,
             a.st_cz_wx = CASE WHEN ISNULL(b.st_cz_wx,0)!=0 THEN ISNULL(b.st_cz_wx,0) ELSE NULL END
FROM #temp_main AS a
INNER JOIN dbo.u_depotknot AS b (NOLOCK) ON a.daykont_id = b.id

--更新收款方式
UPDATE a SET skfs_comment = (SELECT TOP 1 comment FROM dbo.u_depotknot_skfs AS t1 WHERE t1.code = a.daykont_id) 
FROM #temp_main AS a

--更新品牌销售统计
UPDATE a SET brand_comment = (SELECT TOP 1 comment FROM dbo.u_depotknot_brand AS t1 WHERE t1.code = a.daykont_id) 
FROM #temp_main AS a

IF OBJECT_ID('tempdb..#a') <> 0 DROP TABLE #a;
SELECT a.*" + (sqlTotals == "" ? "" : "," + sqlTotals) + @"
INTO #a 
FROM #temp_main AS a

ALTER TABLE #a ADD leijimoney NUMERIC(18,6)
");

                // Works out an opening balance per depot. #frist_cxj sums the nonzero st_xj_price
                // of confirmed day-close bills before @begdate. #frist_xj sums the nonzero
                // sure_sums of skfs_id '2001' day-close lines before it. Both carry the depot's
                // first dateday in #a. #frist keeps only depots present in #frist_xj, and
                // leijimoney = money - sums_st_price lands on that first-day row. st_leji_price
                // then sums leijimoney + xjCol - st_xj_price over the depot's rows up to each day.
                // Example: an opening of 100, then 50 - 30 gives 120, then 40 - 60 gives 100.
                core.AppendLine(@"

IF OBJECT_ID('tempdb..#frist_cxj') <> 0 DROP TABLE #frist_cxj;
WITH sub AS (
    SELECT MIN(dateday) AS dateday,depot_id 
    FROM #a 
    GROUP BY depot_id
)
SELECT a.depot_id,
       SUM(CASE WHEN ISNULL(a.st_xj_price,0)=0 THEN NULL ELSE ISNULL(a.st_xj_price,0) END) AS sums_st_price,MIN(sub.dateday) AS dateday  
into #frist_cxj FROM dbo.u_depotknot AS a (NOLOCK)
INNER JOIN #dpt AS t1 ON t1.id = a.depot_id
INNER JOIN sub ON a.depot_id=sub.depot_id
WHERE a.sure > 0 AND a.sure_date <@begdate
GROUP BY a.depot_id;
               
IF OBJECT_ID('tempdb..#frist_xj') <> 0 DROP TABLE #frist_xj;
WITH sub AS (
    SELECT MIN(dateday) AS dateday,depot_id 
    FROM #a 
    GROUP BY depot_id
)
SELECT a.depot_id,
       SUM(CASE WHEN ISNULL(b.sure_sums,0)=0 THEN NULL ELSE ISNULL(b.sure_sums,0) END) AS money,MIN(sub.dateday) AS dateday  
into #frist_xj FROM dbo.u_depotknot AS a (NOLOCK)
INNER JOIN dbo.u_depotknot_skfs AS b (NOLOCK) ON a.id = b.code
INNER JOIN #dpt AS t1 ON t1.id = a.depot_id
INNER JOIN sub ON a.depot_id=sub.depot_id
INNER JOIN dbo.view_skfs AS c ON c.id = b.skfs_id
WHERE a.sure > 0 AND a.sure_date < @begdate  and b.skfs_id='2001'
GROUP BY a.depot_id; 
 
IF OBJECT_ID('tempdb..#frist') <> 0 DROP TABLE #frist;
select a.depot_id,money,sums_st_price,a.dateday into #frist from #frist_xj a left join #frist_cxj b on a.depot_id=b.depot_id 

UPDATE #a 
SET leijimoney =  b.money-sums_st_price
FROM #a a 
INNER JOIN #frist AS b ON a.dateday = b.dateday AND a.depot_id = b.depot_id

IF OBJECT_ID('tempdb..#leijimoney') <> 0 DROP TABLE #leijimoney;
SELECT MAX(leijimoney) AS money,a.depot_id,a.dateday,  
       CONVERT(decimal(18,2),ISNULL((SELECT SUM(ISNULL(leijimoney,0)) + SUM(ISNULL(" + xjCol + @",0)) - SUM(ISNULL (st_xj_price,0)) 
FROM #a t1 
WHERE a.depot_id = t1.depot_id
AND CONVERT(DATETIME,t1.dateday) <= CONVERT(DATETIME,a.dateday)),0))  AS st_leji_price
INTO #leijimoney 
FROM #a AS a  
GROUP BY a.depot_id,a.dateday



IF OBJECT_ID('tempdb..#temp_sub1')<>0 drop table #temp_sub1
SELECT a.st_leji_price,b.*," + xjCol + @" AS st_ss_xj,CAST(NULL AS numeric(18,2)) st_sj_sums,CAST(NULL AS numeric(18,6)) AS st_sj_cysums
INTO #temp_sub1
FROM #leijimoney AS a 
INNER JOIN #a AS b ON a.depot_id = b.depot_id AND a.dateday = b.dateday
         
--更新实际金额合计
UPDATE k1 SET k1.st_sj_sums = k2.sure_sums
FROM #temp_sub1 AS k1
INNER JOIN (
	SELECT CAST(a.sure_date AS DATE) AS dateday,a.depot_id,
	       SUM(CASE WHEN ISNULL(b.sure_sums,0)=0 THEN NULL ELSE ISNULL(b.sure_sums,0) END) AS sure_sums
	FROM dbo.u_depotknot AS a (NOLOCK)
	INNER JOIN dbo.u_depotknot_skfs AS b (NOLOCK) ON a.id = b.code
	INNER JOIN #dpt AS t1 ON t1.id = a.depot_id
	INNER JOIN dbo.view_skfs AS c ON c.id = b.skfs_id
	WHERE a.sure > 0 AND ISNULL(byfcalc,0) = 1 AND a.sure_date BETWEEN DATEADD(DAY,-1,@begdate) AND @enddater
	GROUP BY CAST(a.sure_date AS DATE),a.depot_id,a.id,c.byfcalc
) AS k2 ON DATEADD(DAY,-1,k1.dateday) = k2.dateday AND k1.depot_id = k2.depot_id

--计算商场系统金额与实际金额合计差额
UPDATE k1 SET k1.st_sj_cysums = ISNULL(k1.st_market_sums,0) - ISNULL(k1.st_sj_sums,0)
FROM #temp_sub1 AS k1

SELECT * 
INTO @@temptable
FROM #temp_sub1");
            }
            else
            {
                // The full-range branch builds the same column fragments as the clipped branch;
                // only the date window inside the batch differs.
                var xjCol = "CAST(NULL AS NUMERIC(18,6))";
                foreach (Cloud.Public.DbObject x in skfs)
                {
                    // Only an exact name match sets xjCol; otherwise the running balance and
                    // st_ss_xj use the typed NULL.
                    if (x.GetString("name") == "现金") xjCol = "[skfs_c现金]";
                    sqlSum = sqlSum + @"
,SUM(CASE WHEN ISNULL(a.skfs_id,'') = '" + x.GetString("skfs_id") + @"' AND a.dtype = '收款销售' THEN a.sums END) AS [skfs_x" + x.GetString("name") + @"],
SUM(CASE WHEN ISNULL(a.skfs_id, '') = '" + x.GetString("skfs_id") + @"' AND a.dtype = '收款日结' THEN a.sums END) AS [skfs_c" + x.GetString("name") + @"],
SUM(CASE WHEN ISNULL(a.skfs_id, '') = '" + x.GetString("skfs_id") + @"' AND a.dtype = '收款销售' THEN a.sums ELSE 0 END) -
SUM(CASE WHEN ISNULL(a.skfs_id, '') = '" + x.GetString("skfs_id") + @"' AND a.dtype = '收款日结' THEN a.sums ELSE 0 END) AS [skfs_xc" + x.GetString("name") + "]";

                    // These are the same zero-to-NULL UPDATEs, kept in sqlDp and spliced in after
                    // #temp_main exists.
                    sqlDp.AppendLine("UPDATE #temp_main SET [skfs_x" + x.GetString("name") + "] = NULL WHERE [skfs_x" + x.GetString("name") + "] = 0");
                    sqlSkfs = sqlSkfs + "ISNULL([skfs_x" + x.GetString("name") + "],0) +";
                    sqlSkfsc = sqlSkfsc + "ISNULL([skfs_c" + x.GetString("name") + "],0) +";
                    sqlSkfsxc = sqlSkfsxc + "ISNULL([skfs_x" + x.GetString("name") + "],0) - ISNULL([skfs_c" + x.GetString("name") + "],0) +";
                }

                // Brand fragments are appended after the payment ones, so all skfs columns in
                // #temp_main come before all brand columns.
                foreach (Cloud.Public.DbObject x in brand)
                {
                    sqlSum = sqlSum + @"
,SUM(CASE WHEN ISNULL(a.brand_id,'') = '" + x.GetString("brand_id") + @"' AND a.dtype = '品牌销售' THEN a.sums END) AS [brand_x" + x.GetString("name") + @"],
SUM(CASE WHEN ISNULL(a.brand_id, '') = '" + x.GetString("brand_id") + @"' AND a.dtype = '品牌日结' THEN a.sums END) AS [brand_c" + x.GetString("name") + @"],
SUM(CASE WHEN ISNULL(a.brand_id, '') = '" + x.GetString("brand_id") + @"' AND a.dtype = '品牌销售' THEN a.sums ELSE 0 END) -
SUM(CASE WHEN ISNULL(a.brand_id, '') = '" + x.GetString("brand_id") + @"' AND a.dtype = '品牌日结' THEN a.sums ELSE 0 END) AS [brand_xc" + x.GetString("name") + "]";

                    sqlDp.AppendLine("UPDATE #temp_main SET [brand_x" + x.GetString("name") + "] = NULL WHERE [brand_x" + x.GetString("name") + "] = 0");
                    sqlBrand = sqlBrand + "ISNULL([brand_x" + x.GetString("name") + "],0) +";
                    sqlBrandc = sqlBrandc + "ISNULL([brand_c" + x.GetString("name") + "],0) +";
                    sqlBrandxc = sqlBrandxc + "ISNULL([brand_x" + x.GetString("name") + "],0) - ISNULL([brand_c" + x.GetString("name") + "],0) +";
                }

                var sqlTotals = "";

                // As in the clipped branch, only skfs.Count decides whether the six totals are
                // added to #a.
                if (skfs.Count != 0)
                {
                    sqlTotals = sqlTotals + sqlSkfs.TrimEnd('+') + " AS skfs_sys_sums,";
                    sqlTotals = sqlTotals + sqlSkfsc.TrimEnd('+') + " AS skfs_sure_sums,";
                    sqlTotals = sqlTotals + sqlSkfsxc.TrimEnd('+') + " AS skfs_xc_sums,";
                    sqlTotals = sqlTotals + sqlBrand.TrimEnd('+') + " AS brand_sys_sums,";
                    sqlTotals = sqlTotals + sqlBrandc.TrimEnd('+') + " AS brand_sure_sums,";
                    sqlTotals = sqlTotals + sqlBrandxc.TrimEnd('+') + " AS brand_xc_sums";
                }

                // Here @begdate is simply @begdater. After #temp_main, the batch adds columns and
                // fills them from the day-close bill picked by daykont_id, turning zeros and empty
                // text into NULL. skfs_comment and brand_comment take the TOP 1 comment of that
                // bill's lines. #a copies #temp_main plus the totals. st_sj_sums takes the
                // previous day's total of byfcalc = 1 day-close lines, hence the subquery starting
                // one day early. st_sj_cysums = st_market_sums - st_sj_sums with NULLs as zero;
                // for example, 500 - 480 gives 20.
                core.Append(@"
DECLARE @begdate DATETIME = @begdater,@enddate DATETIME = @enddater;
IF OBJECT_ID('tempdb..#temp_inint')<>0 DROP TABLE #temp_inint
CREATE TABLE #temp_inint
(
   dtype VARCHAR(10),
   sure_date DATE,
   daykont_id BIGINT,
   depot_id BIGINT,
   brand_id BIGINT,
   skfs_id BIGINT,
   sums NUMERIC(18,6),
   byfcalc VARCHAR(10),
)

--收款方式 - 销售数据
INSERT INTO #temp_inint(dtype,sure_date,depot_id,skfs_id,sums,daykont_id,byfcalc)
SELECT '收款销售' AS dtype,CAST(a.sure_date AS DATE) AS sure_date,a.depot_id,b.skfs_id,
	   SUM(CASE WHEN ISNULL(b.sums,0)=0 THEN NULL ELSE ISNULL(b.sums,0) END) AS sure_sums,NULL AS daykont_id,b.byfcalc
FROM dbo.u_retail AS a (NOLOCK)
INNER JOIN dbo.u_retailskfs AS b (NOLOCK) ON a.id = b.code
INNER JOIN #dpt AS t1 ON t1.id = a.depot_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @begdate AND @enddate AND ISNULL(b.sums,0)!=0
GROUP BY CAST(a.sure_date AS DATE),a.depot_id,b.skfs_id,b.byfcalc;

--收款方式 - 日结数据
INSERT INTO #temp_inint(dtype,sure_date,depot_id,skfs_id,sums,daykont_id,byfcalc)
SELECT '收款日结' AS dtype,CAST(a.sure_date AS DATE) AS sure_date,a.depot_id,b.skfs_id,
       SUM(CASE WHEN ISNULL(b.sure_sums,0)=0 THEN NULL ELSE ISNULL(b.sure_sums,0) END) AS sure_sums,a.id AS daykont_id,c.byfcalc
FROM dbo.u_depotknot AS a (NOLOCK)
INNER JOIN dbo.u_depotknot_skfs AS b (NOLOCK) ON a.id = b.code
INNER JOIN #dpt AS t1 ON t1.id = a.depot_id
INNER JOIN dbo.view_skfs AS c ON c.id = b.skfs_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @begdate AND @enddate
GROUP BY CAST(a.sure_date AS DATE),a.depot_id,b.skfs_id,a.id,c.byfcalc;

--品牌销售统计 - 销售数据
INSERT INTO #temp_inint(dtype,sure_date,depot_id,brand_id,sums,daykont_id)
SELECT '品牌销售' AS dtype,CAST(a.sure_date AS DATE) AS sure_date,a.depot_id,d.brand_id,
	   SUM(CASE WHEN ISNULL(b.s_price * b.nums,0)=0 THEN NULL ELSE ISNULL(b.s_price * b.nums,0) END) AS sure_sums,NULL AS daykont_id
FROM dbo.u_retail AS a (NOLOCK)
INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id = b.code
INNER JOIN dbo.b_clothing AS c (NOLOCK) ON b.clothing_id = c.id
INNER JOIN dbo.b_style AS d (NOLOCK) ON c.style_id = d.id
INNER JOIN #dpt AS t1 ON t1.id = a.depot_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @begdate AND @enddate AND ISNULL(b.s_price * b.nums,0)!=0
GROUP BY CAST(a.sure_date AS DATE),a.depot_id,d.brand_id;

--品牌销售统计 - 日结数据
INSERT INTO #temp_inint(dtype,sure_date,depot_id,brand_id,sums,daykont_id)
SELECT '品牌日结' AS dtype,CAST(a.sure_date AS DATE) AS sure_date,a.depot_id,b.brand_id,
       SUM(CASE WHEN ISNULL(b.sure_sums,0)=0 THEN NULL ELSE ISNULL(b.sure_sums,0) END) AS sure_sums,a.id AS daykont_id
FROM dbo.u_depotknot AS a (NOLOCK)
INNER JOIN dbo.u_depotknot_brand AS b (NOLOCK) ON a.id = b.code
INNER JOIN #dpt AS t1 ON t1.id = a.depot_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @begdate AND @enddate
GROUP BY CAST(a.sure_date AS DATE),a.depot_id,b.brand_id,a.id;

IF OBJECT_ID('tempdb..#temp_main')<>0 DROP TABLE #temp_main
SELECT ROW_NUMBER() OVER(ORDER BY CAST(a.sure_date AS DATE),c.merchantid,b.depotid) AS xuhao,
       CAST(a.sure_date AS DATE) AS dateday,c.merchantid AS merchant_code,MAX(c.s_name) AS merchant_name,
       b.depotid,MAX(b.s_name) AS s_name,MAX(b.st_proportion) AS st_proportion,MAX(b.st_container_type) AS st_container_type,MAX(b.st_shop_scale) AS st_shop_scale,a.depot_id,
       MAX(b.st_sale_begdate) AS st_sale_begdate" + sqlSum + @",MAX(a.daykont_id) AS daykont_id
INTO #temp_main
FROM #temp_inint AS a
INNER JOIN dbo.b_depot AS b (NOLOCK) ON b.id = a.depot_id
INNER JOIN dbo.b_merchant AS c (NOLOCK) ON c.id = b.parentid
GROUP BY CAST(a.sure_date AS DATE),c.merchantid,b.depotid,a.depot_id;

--更新为0的数据
" + sqlDp.ToString() + @"

ALTER TABLE #temp_main ADD sure_date DATE
ALTER TABLE #temp_main ADD code VARCHAR(50)
ALTER TABLE #temp_main ADD st_xj_price NUMERIC(18,6)
ALTER TABLE #temp_main ADD st_market_sums NUMERIC(18,2)
ALTER TABLE #temp_main ADD xj_comment VARCHAR(500)
ALTER TABLE #temp_main ADD st_cz_xj NUMERIC(18,6)
ALTER TABLE #temp_main ADD st_cz_sk NUMERIC(18,6)
ALTER TABLE #temp_main ADD st_cz_wx NUMERIC(18,6)
ALTER TABLE #temp_main ADD skfs_comment VARCHAR(500)
ALTER TABLE #temp_main ADD brand_comment VARCHAR(500)

--更新日结单信息
UPDATE a SET a.sure_date = CAST(b.sure_date AS DATE),a.code = b.code,
             a.st_xj_price = CASE WHEN ISNULL(b.st_xj_price,0)!=0 THEN ISNULL(b.st_xj_price,0) ELSE NULL END,
             a.st_market_sums = CASE WHEN ISNULL(b.st_market_sums,0)!=0 THEN ISNULL(b.st_market_sums,0) ELSE NULL END,
             a.xj_comment = CASE WHEN ISNULL(b.xj_comment,'')!='' THEN ISNULL(b.xj_comment,'') ELSE NULL END,
             a.st_cz_xj = CASE WHEN ISNULL(b.st_cz_xj,0)!=0 THEN ISNULL(b.st_cz_xj,0) ELSE NULL END,
             a.st_cz_sk = CASE WHEN ISNULL(b.st_cz_sk,0)!=0 THEN ISNULL(b.st_cz_sk,0) ELSE NULL END,
             a.st_cz_wx = CASE WHEN ISNULL(b.st_cz_wx,0)!=0 THEN ISNULL(b.st_cz_wx,0) ELSE NULL END
FROM #temp_main AS a
INNER JOIN dbo.u_depotknot AS b (NOLOCK) ON a.daykont_id = b.id

--更新收款方式
UPDATE a SET skfs_comment = (SELECT TOP 1 comment FROM dbo.u_depotknot_skfs AS t1 WHERE t1.code = a.daykont_id) 
FROM #temp_main AS a

--更新品牌销售统计
UPDATE a SET brand_comment = (SELECT TOP 1 comment FROM dbo.u_depotknot_brand AS t1 WHERE t1.code = a.daykont_id) 
FROM #temp_main AS a

IF OBJECT_ID('tempdb..#a') <> 0 DROP TABLE #a;
SELECT a.*" + (sqlTotals == "" ? "" : "," + sqlTotals) + @"
INTO #a 
FROM #temp_main AS a

ALTER TABLE #a ADD leijimoney NUMERIC(18,6)

IF OBJECT_ID('tempdb..#frist_cxj') <> 0 DROP TABLE #frist_cxj;
WITH sub AS (
    SELECT MIN(dateday) AS dateday,depot_id 
    FROM #a 
    GROUP BY depot_id
)
SELECT a.depot_id,
       SUM(CASE WHEN ISNULL(a.st_xj_price,0)=0 THEN NULL ELSE ISNULL(a.st_xj_price,0) END) AS sums_st_price,MIN(sub.dateday) AS dateday  
into #frist_cxj FROM dbo.u_depotknot AS a (NOLOCK)
INNER JOIN #dpt AS t1 ON t1.id = a.depot_id
INNER JOIN sub ON a.depot_id=sub.depot_id
WHERE a.sure > 0 AND  a.sure_date  < @begdate
GROUP BY a.depot_id;

               
IF OBJECT_ID('tempdb..#frist_xj') <> 0 DROP TABLE #frist_xj;
WITH sub AS (
    SELECT MIN(dateday) AS dateday,depot_id 
    FROM #a 
    GROUP BY depot_id
)
SELECT a.depot_id,
       SUM(CASE WHEN ISNULL(b.sure_sums,0)=0 THEN NULL ELSE ISNULL(b.sure_sums,0) END) AS money,MIN(sub.dateday) AS dateday  
into #frist_xj FROM dbo.u_depotknot AS a (NOLOCK)
INNER JOIN dbo.u_depotknot_skfs AS b (NOLOCK) ON a.id = b.code
INNER JOIN #dpt AS t1 ON t1.id = a.depot_id
INNER JOIN sub ON a.depot_id=sub.depot_id
INNER JOIN dbo.view_skfs AS c ON c.id = b.skfs_id
WHERE a.sure > 0 AND  a.sure_date  < @begdate   and b.skfs_id='2001'
GROUP BY a.depot_id; 
 
IF OBJECT_ID('tempdb..#frist') <> 0 DROP TABLE #frist;
select a.depot_id,money,sums_st_price,a.dateday into #frist from #frist_xj a left join #frist_cxj b on a.depot_id=b.depot_id 

UPDATE #a 
SET leijimoney =  b.money-sums_st_price
FROM #a a 
INNER JOIN #frist AS b ON a.dateday = b.dateday AND a.depot_id = b.depot_id

IF OBJECT_ID('tempdb..#leijimoney') <> 0 DROP TABLE #leijimoney;
SELECT MAX(leijimoney) AS money,a.depot_id,a.dateday, 
       CONVERT(decimal(18,2),ISNULL((SELECT SUM(ISNULL(leijimoney,0)) + SUM(ISNULL(" + xjCol + @",0)) - SUM(ISNULL (st_xj_price,0)) 
FROM #a t1 
WHERE a.depot_id = t1.depot_id
AND CONVERT(DATETIME,t1.dateday) <= CONVERT(DATETIME,a.dateday)),0))  AS st_leji_price
INTO #leijimoney 
FROM #a AS a  
GROUP BY a.depot_id,a.dateday


IF OBJECT_ID('tempdb..#temp_sub1')<>0 drop table #temp_sub1
SELECT a.st_leji_price,b.*," + xjCol + @" AS st_ss_xj,CAST(NULL AS numeric(18,6)) st_sj_sums,CAST(NULL AS numeric(18,6)) AS st_sj_cysums
INTO #temp_sub1
FROM #leijimoney AS a 
INNER JOIN #a AS b ON a.depot_id = b.depot_id AND a.dateday = b.dateday

--更新实际金额合计
UPDATE k1 SET k1.st_sj_sums = k2.sure_sums
FROM #temp_sub1 AS k1
INNER JOIN (
	SELECT CAST(a.sure_date AS DATE) AS dateday,a.depot_id,
	       SUM(CASE WHEN ISNULL(b.sure_sums,0)=0 THEN NULL ELSE ISNULL(b.sure_sums,0) END) AS sure_sums
	FROM dbo.u_depotknot AS a (NOLOCK)
	INNER JOIN dbo.u_depotknot_skfs AS b (NOLOCK) ON a.id = b.code
	INNER JOIN #dpt AS t1 ON t1.id = a.depot_id
	INNER JOIN dbo.view_skfs AS c ON c.id = b.skfs_id
	WHERE a.sure > 0 AND ISNULL(byfcalc,0) = 1 AND a.sure_date BETWEEN DATEADD(DAY,-1,@begdater) AND @enddater
	GROUP BY CAST(a.sure_date AS DATE),a.depot_id,a.id,c.byfcalc
) AS k2 ON DATEADD(DAY,-1,k1.dateday) = k2.dateday AND k1.depot_id = k2.depot_id

--计算商场系统金额与实际金额合计差额
UPDATE k1 SET k1.st_sj_cysums = ISNULL(k1.st_market_sums,0) - ISNULL(k1.st_sj_sums,0)
FROM #temp_sub1 AS k1

SELECT * 
INTO @@temptable
FROM #temp_sub1");
            }

            // Both dates come from the param collection rather than from separate arguments and
            // bind to @begdater and @enddater; @begdate and @enddate are derived inside the batch.
            core.Execute(new { @begdater = param.Get("filter_begdate").Value, @enddater = param.Get("filter_enddate").Value });

            return core.TableName;
        }

        /// <summary>
        /// 收款方式
        /// </summary>
        public Cloud.Public.DbArray GetPayWay(Cloud.Public.DbReport db, Cloud.Public.CloudParamEntity param)
        {
            // Returns the payment methods that have nonzero amounts on confirmed sales within the
            // scoped depots and window, sorted by showorder.
            Cloud.Public.Entity.SqlBuilderEntity core = new Cloud.Public.Entity.SqlBuilderEntity(db);
            // The window setting comes from param.Depot_Id's paramjson, as in the other methods
            // that clip the range.
            Cloud.Public.DbObject parmObject = Cloud.Public.JsonHelper.JsonToDbObject(this.Getparms(db, param.Depot_Id).GetString("paramjson"));
            if (param.UserType == Cloud.Public.EnumUserType.DepotUser)
            {
                core.AddDptUserDepot(param);
            }
            else
            {
                core.AddPowerDepot(param);
            }

            // Only depot users whose P1021 is above zero get the shortened range.
            if (parmObject.GetInt32("P1021") > 0 && param.UserType == Cloud.Public.EnumUserType.DepotUser)
            {
                // {0} and {1} clip the start as elsewhere; {2} sits on a commented-out line and
                // changes nothing. skfs_id '2008' is excluded from the list. showorder is part of
                // the GROUP BY so that ORDER BY may use it.
                core.Append(string.Format(@"

declare @begdate datetime,@enddate DATETIME = @enddater;
set @begdate=case when DATEDIFF(day, @begdater ,DATEADD(DAY,-{0},@enddater))<0 then @begdater else  DATEADD(DAY,-{1},@enddater) end

--DECLARE @begdate DATETIME = DATEADD(DAY,-{2},@enddater),@enddate DATETIME = @enddater;
SELECT b.skfs_id,c.name
FROM u_retail AS a
INNER JOIN u_retailskfs AS b ON b.code = a.id
INNER JOIN b_looksub c ON c.id = b.skfs_id
INNER JOIN #dpt dpt ON dpt.id = a.depot_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @begdate AND @enddate AND ISNULL(b.sums,0)!=0 AND b.skfs_id != '2008'
GROUP BY b.skfs_id,c.name,c.showorder
ORDER BY c.showorder;", parmObject.GetInt32("P1021") + 1, parmObject.GetInt32("P1021") + 1, parmObject.GetInt32("P1021") + 1));
            }
            else
            {
                // Uses the full range from @begdater, with the same filters and ordering.
                core.Append(@"
DECLARE @begdate DATETIME = @begdater,@enddate DATETIME = @enddater;
SELECT b.skfs_id,c.name
FROM u_retail AS a
INNER JOIN u_retailskfs AS b ON b.code = a.id
INNER JOIN b_looksub c ON c.id = b.skfs_id
INNER JOIN #dpt dpt ON dpt.id = a.depot_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @begdate AND @enddate AND ISNULL(b.sums,0)!=0 AND b.skfs_id != '2008'
GROUP BY b.skfs_id,c.name,c.showorder
ORDER BY c.showorder;");
            }

            // Rows carry skfs_id and name, the fields GetDepotDateKonts reads from its skfs rows.
            return core.Query(new
            {
                @begdater = param.Get("filter_begdate").Value,
                @enddater = param.Get("filter_enddate").Value
            });
        }

        /// <summary>
        /// 品牌
        /// </summary>
        public Cloud.Public.DbArray GetPayBrand(Cloud.Public.DbReport db, Cloud.Public.CloudParamEntity param)
        {
            // Lists the brands sold within the scoped depots and window, ordered by the brand's
            // showorder.
            Cloud.Public.Entity.SqlBuilderEntity core = new Cloud.Public.Entity.SqlBuilderEntity(db);

            // Reads the window setting from the current user's depot, as the payment-method list
            // does.
            Cloud.Public.DbObject parmObject = Cloud.Public.JsonHelper.JsonToDbObject(this.Getparms(db, param.Depot_Id).GetString("paramjson"));
            if (param.UserType == Cloud.Public.EnumUserType.DepotUser)
            {
                core.AddDptUserDepot(param);
            }
            else
            {
                core.AddPowerDepot(param);
            }

            // The clipped branch requires both a positive P1021 and a depot user.
            if (parmObject.GetInt32("P1021") > 0 && param.UserType == Cloud.Public.EnumUserType.DepotUser)
            {
                // Works in two steps. #temp gathers the distinct style_id of sale lines with a
                // nonzero s_price × nums. Each style then maps through b_style.brand_id to
                // b_looksub for the id and name. Grouping by c.id, c.name and showorder merges
                // styles of the same brand into one row.
                core.Append(string.Format(@"
DECLARE @begdate DATETIME = @begdater,@enddate DATETIME = @enddater;
SET @begdate = CASE WHEN DATEDIFF(DAY, @begdater ,DATEADD(DAY,-{0},@enddater)) < 0 THEN @begdater ELSE DATEADD(DAY,-{1},@enddater) END

IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp
SELECT c.style_id
INTO #temp
FROM dbo.u_retail AS a (NOLOCK)
INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id = b.code
INNER JOIN dbo.b_clothing AS c (NOLOCK) ON b.clothing_id = c.id
INNER JOIN #dpt dpt ON dpt.id = a.depot_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @begdate AND @enddate AND ISNULL(b.s_price * b.nums,0)!=0
GROUP BY c.style_id

SELECT c.id AS brand_id,c.name
FROM #temp AS a
INNER JOIN dbo.b_style AS b (NOLOCK) ON a.style_id = b.id
INNER JOIN dbo.b_looksub AS c (NOLOCK) ON b.brand_id = c.id
GROUP BY c.id,c.name,c.showorder
ORDER BY c.showorder;", parmObject.GetInt32("P1021") + 1, parmObject.GetInt32("P1021") + 1));
            }
            else
            {
                // Runs the same two-step style-to-brand lookup over the caller's full range.
                core.Append(@"
DECLARE @begdate DATETIME = @begdater,@enddate DATETIME = @enddater;
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp
SELECT c.style_id
INTO #temp
FROM dbo.u_retail AS a (NOLOCK)
INNER JOIN dbo.u_retailsub AS b (NOLOCK) ON a.id = b.code
INNER JOIN dbo.b_clothing AS c (NOLOCK) ON b.clothing_id = c.id
INNER JOIN #dpt dpt ON dpt.id = a.depot_id
WHERE a.sure > 0 AND a.sure_date BETWEEN @begdate AND @enddate AND ISNULL(b.s_price * b.nums,0)!=0
GROUP BY c.style_id

SELECT c.id AS brand_id,c.name
FROM #temp AS a
INNER JOIN dbo.b_style AS b (NOLOCK) ON a.style_id = b.id
INNER JOIN dbo.b_looksub AS c (NOLOCK) ON b.brand_id = c.id
GROUP BY c.id,c.name,c.showorder
ORDER BY c.showorder;");
            }

            // Rows carry brand_id and name, the fields GetDepotDateKonts reads from its brand
            // rows.
            return core.Query(new
            {
                @begdater = param.Get("filter_begdate").Value,
                @enddater = param.Get("filter_enddate").Value
            });
        }
        #endregion
    }
}
