/*
 * Builds and runs T-SQL batches that total the lines of u_retail documents with sure greater than
 * zero for one depot, and writes the totals into a result table whose name each report method
 * returns. Every QueryInfo_ method follows the same path. It loads the depot's JSON settings
 * through Getparms and reads the begin date, end date and sample flag from CloudParamEntity. It
 * then chooses how the date window starts and formats a batch that fills a #retailday temp table
 * with gift, return and overall line totals. A final SELECT merges those rows into one row per
 * group. The methods differ only in grouping key: day; day and st_type; day and brand name; day
 * and selltype; selltype alone; or day and st_xl.
 */
using System;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// Keeps no fields, so every method works only from its arguments and the methods can be called
    /// in any order. Each report method passes its DbReport to Getparms, which is declared to take
    /// a DbFactory. It then builds one complete SQL batch in its own SqlBuilderEntity, runs it once
    /// and returns the name held in TableName. The six report methods share the same #retailday
    /// layout apart from one grouping column, so a change to a filter or a total usually has to be
    /// repeated in all twelve batch texts, two per method.
    /// </summary>
    public class DARetailDayReport
    {
        /// <summary>
        /// 获取
        /// </summary>
        public DbObject Getparms(DbFactory db, string id)
        {
            // The id is bound as the named parameter @id from the anonymous object instead of
            // being formatted into the text, so its value never alters the statement. Only
            // paramjson is selected, so the returned row carries no other b_depot column.
            string sql = @"SELECT paramjson FROM dbo.b_depot where id=@id";
            // Every report method calls this with param.Depot_Id and reads paramjson from the
            // result before parsing it. The settings are therefore fetched again on each report
            // call rather than kept between calls.
            return db.QueryItem(sql, new { id = id });
        }
        /// <summary>
        /// 查询日期报表
        /// </summary>
        public string QueryInfo_day(DbReport db, CloudParamEntity param, string depot_id)
        {
            // One builder per call. The batch is appended to sb.Sql and executed once at the end
            // with @depot_id bound, and sb.TableName is returned, so nothing carries over from one
            // report call to the next.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // The settings come from param.Depot_Id, while the sales rows below are filtered by
            // the depot_id argument. These are two separate inputs, and the first one's P1021
            // decides the window used for the second. The JSON is parsed into a DbObject so that
            // single keys can be read with GetInt32.
            DbObject ParamJsonTable = Cloud.Public.JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));
            // The dates are placed inside quoted SQL literals, so each single quote is doubled to
            // stay inside the literal; an input of 1'2 becomes 1''2 in the text. The null check
            // runs first so that Replace is never called on a null value.
            string begdate = (param.Get("filter_begdate").Value ?? string.Empty).Replace("'", "''");
            // enddate gets the same quote doubling. It is the upper bound of every BETWEEN in both
            // branches, and in the windowed branch it is also the point from which the window
            // start is counted back.
            string enddate = (param.Get("filter_enddate").Value ?? string.Empty).Replace("'", "''");
            // When filter_attr1 reads as true, lines whose style has a non-zero st_wl are left out
            // of every total, including gifts and returns. When it reads as false, st_wl plays no
            // part.
            bool excludeSample = param.Get("filter_attr1").ToBool();

            // The filter text is spliced after an AND in each of the three inserts, so the default
            // must be a predicate that always holds. 1=1 keeps the WHERE clause valid and leaves
            // the rows unchanged. The spaces around it keep it apart from the neighbouring SQL
            // text.
            string sampleFilter = " 1=1 ";
            if (excludeSample)
            {
                // ISNULL treats a style with no st_wl as 0, so such styles are kept along with
                // those whose st_wl is 0. The predicate names the alias sty, which is why every
                // insert joins b_clothing and b_style even where it groups by no style column.
                sampleFilter = " ISNULL(sty.st_wl,0)=0 ";
            }
            // The start date is clamped to a trailing window ending at enddate only when P1021 is
            // positive and the caller's UserType is Depotmanager. A P1021 of zero or below, or any
            // other user type, takes the else branch and uses begdate and enddate as given.
            if (ParamJsonTable.GetInt32("P1021") > 0 && param.UserType == EnumUserType.Depotmanager)
            {
                // @begdate becomes the later of begdate and enddate minus (P1021 + 1) days;
                // DATEDIFF counts days from begdate to that shifted end, and a negative count
                // means the shift fell before begdate. With begdate on day 1, enddate on day 30
                // and P1021 = 6, the shift is 7 days and the shifted end is day 23. The count is
                // 22, so the window starts on day 23. If begdate is day 28, the count is -5 and
                // day 28 is kept.
                string sqlstr = string.Format(@"

declare @begdate datetime
set @begdate=case when DATEDIFF(day, '{0}' ,DATEADD(DAY,-{1},'{2}'))<0 then '{3}' else  DATEADD(DAY,-{4},'{5}') end

IF OBJECT_ID('tempdb..#retailday') <> 0 DROP TABLE #retailday;

CREATE TABLE #retailday
(
    setdate DATE ,
    x_nums NUMERIC ,
    x_money NUMERIC(18,6) ,
    fcalcsums NUMERIC(18,6) ,
    z_nums NUMERIC ,
    t_nums NUMERIC ,
    t_money NUMERIC(18,6)
);

--赠送
INSERT INTO #retailday(setdate,z_nums)
SELECT  CAST(r.set_date AS DATE) set_date ,
        SUM(rsub.nums) z_nums
FROM    dbo.u_retail r (NOLOCK) ,
        dbo.u_retailsub rsub (NOLOCK),
        dbo.b_clothing clo (NOLOCK),
        dbo.b_style sty (NOLOCK)
WHERE   r.id = rsub.code
        AND r.sure > 0
        AND r.sure_date BETWEEN @begdate AND '{6}'
        AND rsub.s_price = 0
        AND r.depot_id = @depot_id
        AND clo.id=rsub.clothing_id
        AND clo.style_id=sty.id
        AND {7}
GROUP BY CAST(r.set_date AS DATE);

--退货
INSERT INTO #retailday (setdate,t_nums,t_money)
SELECT  CAST(r.set_date AS DATE) set_date ,
        SUM(rsub.nums) t_nums ,
        SUM(rsub.nums * rsub.s_price) t_money
FROM    dbo.u_retail r (NOLOCK) ,
        dbo.u_retailsub rsub (NOLOCK),
        dbo.b_clothing clo (NOLOCK),
        dbo.b_style sty (NOLOCK)
WHERE   r.id = rsub.code
        AND r.sure > 0
        AND r.sure_date BETWEEN @begdate AND '{8}'
        AND rsub.nums < 0
        AND r.depot_id = @depot_id
        AND clo.id=rsub.clothing_id
        AND clo.style_id=sty.id
        AND {9}
GROUP BY CAST(r.set_date AS DATE);

INSERT INTO #retailday(setdate,x_nums,x_money,fcalcsums)
--正常净销售
SELECT  CAST(r.set_date AS DATE) set_date ,
        SUM(rsub.nums) x_nums ,
        SUM(rsub.nums * rsub.s_price) x_money ,
        SUM(rsub.fcalcsums) fcalcsums
FROM    dbo.u_retail r (NOLOCK) ,
        dbo.u_retailsub rsub (NOLOCK),
        dbo.b_clothing clo (NOLOCK),
        dbo.b_style sty (NOLOCK)
WHERE   r.id = rsub.code
        AND r.sure > 0
        AND r.sure_date BETWEEN @begdate AND '{10}'
        AND r.depot_id = @depot_id
        AND clo.id=rsub.clothing_id
        AND clo.style_id=sty.id
        AND {11}
GROUP BY CAST(r.set_date AS DATE);
        
SELECT  ROW_NUMBER() OVER ( ORDER BY a.setdate ) AS xuhao ,
        a.setdate ,
        SUM(a.x_nums) x_nums ,
        SUM(a.x_money) x_money ,
        SUM(a.fcalcsums) fcalcsums ,
        SUM(a.z_nums) z_nums ,
        SUM(a.t_nums) t_nums ,
        SUM(a.t_money) t_money
INTO @@temptable 
FROM   #retailday a
GROUP BY a.setdate
ORDER BY a.setdate;",begdate,ParamJsonTable.GetInt32("P1021")+1,enddate,begdate,ParamJsonTable.GetInt32("P1021")+1,enddate,enddate,sampleFilter
,enddate,sampleFilter
,enddate,sampleFilter
,enddate,sampleFilter);
                // The format arguments are positional. {0} and {3} are begdate, {1} and {4} are
                // P1021 + 1, and {2}, {5}, {6}, {8} and {10} are enddate. {7}, {9} and {11} are
                // the sample filter. Adding or moving a placeholder in the text means shifting
                // this list to match. The declare of @begdate sits in the same appended block as
                // the inserts that read it, so it is in scope for them.
                sb.Sql.AppendLine(sqlstr);
            }
            else
            {
                // Each insert adds its own rows per day to #retailday. The first takes lines with
                // s_price = 0, the second lines with nums < 0, and the third every line with no
                // price or quantity condition, so its totals also hold the first two kinds. A line
                // with nums 1 and s_price 0 adds 1 to z_nums and 1 to x_nums. A line with nums -2
                // and s_price 50 adds -2 and -100 to both t_nums/t_money and x_nums/x_money.
                string sqlstr = string.Format(@"
IF OBJECT_ID('tempdb..#retailday') <> 0 DROP TABLE #retailday;

CREATE TABLE #retailday
(
    setdate DATE ,
    x_nums NUMERIC ,
    x_money NUMERIC(18,6) ,
    fcalcsums NUMERIC(18,6) ,
    z_nums NUMERIC ,
    t_nums NUMERIC ,
    t_money NUMERIC(18,6)
);

--赠送
INSERT INTO #retailday(setdate,z_nums)
SELECT  CAST(r.set_date AS DATE) set_date ,
        SUM(rsub.nums) z_nums
FROM    dbo.u_retail r (NOLOCK) ,
        dbo.u_retailsub rsub (NOLOCK),
        dbo.b_clothing clo (NOLOCK),
        dbo.b_style sty (NOLOCK)
WHERE   r.id = rsub.code
        AND r.sure > 0
        AND r.sure_date BETWEEN '{0}' AND '{1}'
        AND rsub.s_price = 0
        AND r.depot_id = @depot_id
        AND clo.id=rsub.clothing_id
        AND clo.style_id=sty.id
        AND {2}
GROUP BY CAST(r.set_date AS DATE);

--退货
INSERT INTO #retailday (setdate,t_nums,t_money)
SELECT  CAST(r.set_date AS DATE) set_date ,
        SUM(rsub.nums) t_nums ,
        SUM(rsub.nums * rsub.s_price) t_money
FROM    dbo.u_retail r (NOLOCK) ,
        dbo.u_retailsub rsub (NOLOCK),
        dbo.b_clothing clo (NOLOCK),
        dbo.b_style sty (NOLOCK)
WHERE   r.id = rsub.code
        AND r.sure > 0
        AND r.sure_date BETWEEN '{0}' AND '{1}'
        AND rsub.nums < 0
        AND r.depot_id = @depot_id
        AND clo.id=rsub.clothing_id
        AND clo.style_id=sty.id
        AND {2}
GROUP BY CAST(r.set_date AS DATE);

INSERT INTO #retailday(setdate,x_nums,x_money,fcalcsums)
--正常净销售
SELECT  CAST(r.set_date AS DATE) set_date ,
        SUM(rsub.nums) x_nums ,
        SUM(rsub.nums * rsub.s_price) x_money ,
        SUM(rsub.fcalcsums) fcalcsums
FROM    dbo.u_retail r (NOLOCK) ,
        dbo.u_retailsub rsub (NOLOCK),
        dbo.b_clothing clo (NOLOCK),
        dbo.b_style sty (NOLOCK)
WHERE   r.id = rsub.code
        AND r.sure > 0
        AND r.sure_date BETWEEN '{0}' AND '{1}'
        AND r.depot_id = @depot_id
        AND clo.id=rsub.clothing_id
        AND clo.style_id=sty.id
        AND {2}
GROUP BY CAST(r.set_date AS DATE);
        
SELECT  ROW_NUMBER() OVER ( ORDER BY a.setdate ) AS xuhao ,
        a.setdate ,
        SUM(a.x_nums) x_nums ,
        SUM(a.x_money) x_money ,
        SUM(a.fcalcsums) fcalcsums ,
        SUM(a.z_nums) z_nums ,
        SUM(a.t_nums) t_nums ,
        SUM(a.t_money) t_money
INTO @@temptable 
FROM   #retailday a
GROUP BY a.setdate
ORDER BY a.setdate;", begdate, enddate, sampleFilter);
                // Each insert fills only its own columns and leaves the others NULL, and the final
                // SELECT groups by setdate and SUMs them. A day with rows z=1, t=-2/-100 and
                // x=5/300 ends as one row holding all five values. SUM skips NULLs, so a day with
                // no gift lines gets NULL in z_nums, not 0. The quantity columns are NUMERIC with
                // the default scale 0, so quantity sums are stored as whole numbers.
                sb.Sql.AppendLine(sqlstr);
            }
            // Only @depot_id is bound as a parameter. The dates, window length and sample filter
            // are already in the text, and @begdate is declared inside the batch. Rows are
            // filtered on sure_date but grouped by set_date cast to DATE, so a document confirmed
            // inside the range is listed under its set_date day, even if that day lies outside the
            // range.
            sb.Execute(new { depot_id = depot_id });
            // The final SELECT writes into the @@temptable token instead of returning rows, so the
            // caller gets back sb.TableName, not data. xuhao in that result numbers the rows from
            // 1 in setdate order.
            return sb.TableName;
        }

        /// <summary>
        /// Runs the QueryInfo_day batch with sty.st_type added to #retailday and to every GROUP BY,
        /// so each result row covers one day and one style type. The gift, return and overall
        /// totals and both date-window branches follow the same rules as the daily report.
        /// </summary>
        public string QueryInfo_daysttype(DbReport db, CloudParamEntity param, string depot_id)
        {
            // A new builder per call keeps this report's batch text apart from any other report
            // built through the same DbReport.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // The window length follows the settings of param.Depot_Id, while the totals follow
            // the depot_id argument bound at Execute. The paramjson of the settings depot must
            // parse into an object before GetInt32 can read P1021.
            DbObject ParamJsonTable = Cloud.Public.JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));
            // begdate lands inside quotes at {0} and {3} in the windowed batch and at {0} in all
            // three inserts of the plain batch, so the doubled quotes keep every copy inside its
            // literal.
            string begdate = (param.Get("filter_begdate").Value ?? string.Empty).Replace("'", "''");
            // enddate fills five slots of the windowed batch: twice in the @begdate calculation
            // and once as the upper bound of each insert.
            string enddate = (param.Get("filter_enddate").Value ?? string.Empty).Replace("'", "''");
            // The flag only switches the sample predicate and has no effect on grouping. A style
            // with st_wl NULL or 0 is kept either way.
            bool excludeSample = param.Get("filter_attr1").ToBool();

            // Starts as the always-true predicate so the AND {n} slots stay valid whether or not
            // samples are excluded.
            string sampleFilter = " 1=1 ";
            if (excludeSample)
            {
                // Reads sty.st_wl, the same b_style row whose st_type is used for grouping in this
                // report.
                sampleFilter = " ISNULL(sty.st_wl,0)=0 ";
            }
            // The same two conditions as QueryInfo_day decide the windowed branch; for example, a
            // Depotmanager with P1021 = 0 still gets the plain date range.
            if (ParamJsonTable.GetInt32("P1021") > 0 && param.UserType == EnumUserType.Depotmanager)
            {
                // @begdate is set before the temp table is built and is the lower BETWEEN bound in
                // all three inserts. st_type is stored in #retailday as varchar(100), taken from
                // sty.st_type, and becomes the second grouping key next to the day.
                string sqlstr = string.Format(@"
 declare @begdate datetime
set @begdate=case when DATEDIFF(day, '{0}' ,DATEADD(DAY,-{1},'{2}'))<0 then '{3}' else  DATEADD(DAY,-{4},'{5}') end
                                     
                               IF OBJECT_ID('tempdb..#retailday') <> 0 DROP TABLE #retailday;

                                        CREATE TABLE #retailday
                                        (
                                            setdate DATE ,
                                            st_type varchar(100),
                                            x_nums NUMERIC ,
                                            x_money NUMERIC(18,6) ,
                                            fcalcsums NUMERIC(18,6) ,
                                            z_nums NUMERIC ,
                                            t_nums NUMERIC ,
                                            t_money NUMERIC(18,6)
                                        );

                                        --赠送
                                        INSERT INTO #retailday(setdate,st_type,z_nums)
                                        SELECT  CAST(r.set_date AS DATE) set_date ,
                                                sty.st_type,
                                                SUM(rsub.nums) z_nums
                                        FROM    dbo.u_retail r (NOLOCK) ,
                                                dbo.u_retailsub rsub (NOLOCK),
                                                dbo.b_clothing clo (NOLOCK),
                                                dbo.b_style sty (NOLOCK)
                                        WHERE   r.id = rsub.code
                                                AND r.sure > 0
                                                AND r.sure_date BETWEEN @begdate  AND '{6}'
                                                AND rsub.s_price = 0
                                                AND r.depot_id = @depot_id
                                                and clo.id=rsub.clothing_id
                                                and clo.style_id=sty.id
                                                AND {7}
                                        GROUP BY CAST(r.set_date AS DATE),sty.st_type;

                                        --退货
                                        INSERT  INTO #retailday(setdate,st_type,t_nums,t_money)
                                        SELECT  CAST(r.set_date AS DATE) set_date ,sty.st_type,
                                                SUM(rsub.nums) t_nums ,
                                                SUM(rsub.nums * rsub.s_price) t_money
                                        FROM    dbo.u_retail r (NOLOCK),
                                                dbo.u_retailsub rsub (NOLOCK),
                                                dbo.b_clothing clo (NOLOCK),
                                                dbo.b_style sty (NOLOCK)
                                        WHERE   r.id = rsub.code
                                                AND r.sure > 0
                                                AND r.sure_date BETWEEN @begdate  AND '{8}'
                                                AND rsub.nums < 0
                                                AND r.depot_id = @depot_id
                                                and clo.id=rsub.clothing_id
                                                and clo.style_id=sty.id
                                                AND {9}
                                        GROUP BY CAST(r.set_date AS DATE),sty.st_type;

                                        INSERT INTO #retailday(setdate,st_type,x_nums,x_money,fcalcsums)
                                        --正常净销售
                                        SELECT  CAST(r.set_date AS DATE) set_date ,sty.st_type,
                                                SUM(rsub.nums) x_nums ,
                                                SUM(rsub.nums * rsub.s_price) x_money ,
                                                SUM(rsub.fcalcsums) fcalcsums
                                        FROM    dbo.u_retail r (NOLOCK),
                                                dbo.u_retailsub rsub (NOLOCK),
                                                dbo.b_clothing clo (NOLOCK),
                                                dbo.b_style sty (NOLOCK)
                                        WHERE   r.id = rsub.code
                                                AND r.sure > 0
                                                AND r.sure_date BETWEEN @begdate  AND '{10}'
                                                AND r.depot_id = @depot_id
                                                and clo.id=rsub.clothing_id
                                                and clo.style_id=sty.id
                                                AND {11}
                                        GROUP BY CAST(r.set_date AS DATE),sty.st_type;
        
                                        SELECT  ROW_NUMBER() OVER ( ORDER BY a.setdate ) AS xuhao,
                                                a.setdate ,
                                                a.st_type,
                                                SUM(a.x_nums) x_nums ,
                                                SUM(a.x_money) x_money ,
                                                SUM(a.fcalcsums) fcalcsums ,
                                                SUM(a.z_nums) z_nums ,
                                                SUM(a.t_nums) t_nums ,
                                                SUM(a.t_money) t_money
                                                into @@temptable 
                                        FROM    #retailday a
                                        GROUP BY a.setdate, st_type
                                        ORDER BY a.setdate;", begdate, ParamJsonTable.GetInt32("P1021") + 1, enddate, begdate, ParamJsonTable.GetInt32("P1021") + 1, enddate, enddate, sampleFilter
, enddate, sampleFilter
, enddate, sampleFilter
, enddate, sampleFilter);
                // The argument list has the same twelve-slot layout as in QueryInfo_day. In the
                // final SELECT, xuhao is numbered by setdate alone, so rows of one day with
                // different st_type values get consecutive numbers whose order among themselves
                // the window does not fix.
                sb.Sql.AppendLine(sqlstr);
            }
            else
            {
                // The plain batch has no @begdate. Each insert compares sure_date with begdate and
                // enddate as {0} and {1}, and {2} is the sample filter, so three arguments serve
                // all nine slots.
                string sqlstr = string.Format(@"IF OBJECT_ID('tempdb..#retailday') <> 0 DROP TABLE #retailday;

                                        CREATE TABLE #retailday
                                        (
                                            setdate DATE ,
                                            st_type varchar(100),
                                            x_nums NUMERIC ,
                                            x_money NUMERIC(18,6) ,
                                            fcalcsums NUMERIC(18,6) ,
                                            z_nums NUMERIC ,
                                            t_nums NUMERIC ,
                                            t_money NUMERIC(18,6)
                                        );

                                        --赠送
                                        INSERT INTO #retailday(setdate,st_type,z_nums)
                                        SELECT  CAST(r.set_date AS DATE) set_date ,
                                                sty.st_type,
                                                SUM(rsub.nums) z_nums
                                        FROM    dbo.u_retail r (NOLOCK) ,
                                                dbo.u_retailsub rsub (NOLOCK),
                                                dbo.b_clothing clo (NOLOCK),
                                                dbo.b_style sty (NOLOCK)
                                        WHERE   r.id = rsub.code
                                                AND r.sure > 0
                                                AND r.sure_date BETWEEN '{0}' AND '{1}'
                                                AND rsub.s_price = 0
                                                AND r.depot_id = @depot_id
                                                and clo.id=rsub.clothing_id
                                                and clo.style_id=sty.id
                                                AND {2}
                                        GROUP BY CAST(r.set_date AS DATE),sty.st_type;

                                        --退货
                                        INSERT  INTO #retailday(setdate,st_type,t_nums,t_money)
                                        SELECT  CAST(r.set_date AS DATE) set_date ,sty.st_type,
                                                SUM(rsub.nums) t_nums ,
                                                SUM(rsub.nums * rsub.s_price) t_money
                                        FROM    dbo.u_retail r (NOLOCK),
                                                dbo.u_retailsub rsub (NOLOCK),
                                                dbo.b_clothing clo (NOLOCK),
                                                dbo.b_style sty (NOLOCK)
                                        WHERE   r.id = rsub.code
                                                AND r.sure > 0
                                                AND r.sure_date BETWEEN '{0}' AND '{1}'
                                                AND rsub.nums < 0
                                                AND r.depot_id = @depot_id
                                                and clo.id=rsub.clothing_id
                                                and clo.style_id=sty.id
                                                AND {2}
                                        GROUP BY CAST(r.set_date AS DATE),sty.st_type;

                                        INSERT INTO #retailday(setdate,st_type,x_nums,x_money,fcalcsums)
                                        --正常净销售
                                        SELECT  CAST(r.set_date AS DATE) set_date ,sty.st_type,
                                                SUM(rsub.nums) x_nums ,
                                                SUM(rsub.nums * rsub.s_price) x_money ,
                                                SUM(rsub.fcalcsums) fcalcsums
                                        FROM    dbo.u_retail r (NOLOCK),
                                                dbo.u_retailsub rsub (NOLOCK),
                                                dbo.b_clothing clo (NOLOCK),
                                                dbo.b_style sty (NOLOCK)
                                        WHERE   r.id = rsub.code
                                                AND r.sure > 0
                                                AND r.sure_date BETWEEN '{0}' AND '{1}'
                                                AND r.depot_id = @depot_id
                                                and clo.id=rsub.clothing_id
                                                and clo.style_id=sty.id
                                                AND {2}
                                        GROUP BY CAST(r.set_date AS DATE),sty.st_type;
        
                                        SELECT  ROW_NUMBER() OVER ( ORDER BY a.setdate ) AS xuhao,
                                                a.setdate ,
                                                a.st_type,
                                                SUM(a.x_nums) x_nums ,
                                                SUM(a.x_money) x_money ,
                                                SUM(a.fcalcsums) fcalcsums ,
                                                SUM(a.z_nums) z_nums ,
                                                SUM(a.t_nums) t_nums ,
                                                SUM(a.t_money) t_money
                                                into @@temptable 
                                        FROM    #retailday a
                                        GROUP BY a.setdate, st_type
                                        ORDER BY a.setdate;", begdate, enddate, sampleFilter);
                // GROUP BY a.setdate, st_type in the final SELECT folds together the up to three
                // insert rows that share day and type. Styles whose st_type is NULL fall into one
                // group per day, because GROUP BY treats all NULLs as equal.
                sb.Sql.AppendLine(sqlstr);
            }
            // @depot_id is the only bound value and is read by every insert. A depot_id with no
            // matching u_retail rows still produces an empty result table rather than an error.
            sb.Execute(new { depot_id = depot_id });
            // Returns the table name held by the builder after Execute; the rows there are keyed
            // by setdate and st_type.
            return sb.TableName;
        }


        /// <summary>
        /// Groups by day and brand name, where the name comes from b_looksub matched on
        /// sty.brand_id. That table is an inner join in all three inserts, so lines whose style has
        /// no matching b_looksub row drop out of every total in this report. The other reports do
        /// not have this limit, because they join no b_looksub.
        /// </summary>
        public string QueryInfo_daybrand(DbReport db, CloudParamEntity param, string depot_id)
        {
            // Separate builder for this call; its Sql text receives exactly one of the two batches
            // below.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // Settings are looked up for param.Depot_Id. P1021 is read from them twice below, once
            // for each of the two slots that take the window length.
            DbObject ParamJsonTable = Cloud.Public.JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));
            // Quote doubling keeps begdate inside its literal in both the DATEDIFF test and the
            // BETWEEN bounds.
            string begdate = (param.Get("filter_begdate").Value ?? string.Empty).Replace("'", "''");
            // enddate is both the anchor of the shifted window and the inclusive upper bound of
            // sure_date.
            string enddate = (param.Get("filter_enddate").Value ?? string.Empty).Replace("'", "''");
            // The sample flag is read the same way as in the other reports; st_wl comes from the
            // same b_style row that links to the brand.
            bool excludeSample = param.Get("filter_attr1").ToBool();

            // Always-true default so the AND slot after the brand join stays valid when no sample
            // filter applies.
            string sampleFilter = " 1=1 ";
            if (excludeSample)
            {
                // Excludes styles whose st_wl is non-zero from gift, return and overall totals
                // alike.
                sampleFilter = " ISNULL(sty.st_wl,0)=0 ";
            }
            // Windowed only for a Depotmanager with a positive P1021; otherwise begdate is used
            // unchanged.
            if (ParamJsonTable.GetInt32("P1021") > 0 && param.UserType == EnumUserType.Depotmanager)
            {
                // Grouping uses lksub.name, not the brand id, so two b_looksub rows that share a
                // name merge into one st_brand row per day. The name is stored as varchar(100) in
                // #retailday. The @begdate calculation is the same one traced in QueryInfo_day, so
                // with P1021 = 6 the window covers at most the last 8 calendar days up to enddate.
                string sqlstr = string.Format(@"

declare @begdate datetime
set @begdate=case when DATEDIFF(day, '{0}' ,DATEADD(DAY,-{1},'{2}'))<0 then '{3}' else  DATEADD(DAY,-{4},'{5}') end

IF OBJECT_ID('tempdb..#retailday') <> 0 DROP TABLE #retailday;

                                        CREATE TABLE #retailday
                                        (
                                            setdate DATE ,
                                            st_brand varchar(100),
                                            x_nums NUMERIC ,
                                            x_money NUMERIC(18,6) ,
                                            fcalcsums NUMERIC(18,6) ,
                                            z_nums NUMERIC ,
                                            t_nums NUMERIC ,
                                            t_money NUMERIC(18,6)
                                        );

                                        --赠送
                                        INSERT INTO #retailday(setdate,st_brand,z_nums)
                                        SELECT  CAST(r.set_date AS DATE) set_date ,
                                                lksub.name AS st_brand,
                                                SUM(rsub.nums) z_nums
                                        FROM    dbo.u_retail r (NOLOCK) ,
                                                dbo.u_retailsub rsub (NOLOCK),
                                                dbo.b_clothing clo (NOLOCK),
                                                dbo.b_style sty (NOLOCK),
                                                dbo.b_looksub lksub (NOLOCK)
                                        WHERE   r.id = rsub.code
                                                AND r.sure > 0
                                                AND r.sure_date BETWEEN @begdate AND '{6}'
                                                AND rsub.s_price = 0
                                                AND r.depot_id = @depot_id
                                                and clo.id=rsub.clothing_id
                                                and clo.style_id=sty.id
                                                and lksub.id = sty.brand_id
                                                AND {7}
                                        GROUP BY CAST(r.set_date AS DATE),lksub.name;

                                        --退货
                                        INSERT  INTO #retailday(setdate,st_brand,t_nums,t_money)
                                        SELECT  CAST(r.set_date AS DATE) set_date ,
                                                lksub.name AS st_brand,
                                                SUM(rsub.nums) t_nums ,
                                                SUM(rsub.nums * rsub.s_price) t_money
                                        FROM    dbo.u_retail r (NOLOCK),
                                                dbo.u_retailsub rsub (NOLOCK),
                                                dbo.b_clothing clo (NOLOCK),
                                                dbo.b_style sty (NOLOCK),
                                                dbo.b_looksub lksub (NOLOCK)
                                        WHERE   r.id = rsub.code
                                                AND r.sure > 0
                                                AND r.sure_date BETWEEN @begdate AND '{8}'
                                                AND rsub.nums < 0
                                                AND r.depot_id = @depot_id
                                                and clo.id=rsub.clothing_id
                                                and clo.style_id=sty.id
                                                and lksub.id = sty.brand_id
                                                AND {9}
                                        GROUP BY CAST(r.set_date AS DATE),lksub.name;

                                        INSERT INTO #retailday(setdate,st_brand,x_nums,x_money,fcalcsums)
                                        --正常净销售
                                        SELECT  CAST(r.set_date AS DATE) set_date ,
                                                lksub.name AS st_brand,
                                                SUM(rsub.nums) x_nums ,
                                                SUM(rsub.nums * rsub.s_price) x_money ,
                                                SUM(rsub.fcalcsums) fcalcsums
                                        FROM    dbo.u_retail r (NOLOCK),
                                                dbo.u_retailsub rsub (NOLOCK),
                                                dbo.b_clothing clo (NOLOCK),
                                                dbo.b_style sty (NOLOCK),
                                                dbo.b_looksub lksub (NOLOCK)
                                        WHERE   r.id = rsub.code
                                                AND r.sure > 0
                                                AND r.sure_date BETWEEN @begdate AND '{10}'
                                                AND r.depot_id = @depot_id
                                                and clo.id=rsub.clothing_id
                                                and clo.style_id=sty.id
                                                and lksub.id = sty.brand_id
                                                AND {11}
                                        GROUP BY CAST(r.set_date AS DATE),lksub.name;
        
                                        SELECT  ROW_NUMBER() OVER ( ORDER BY a.setdate ) AS xuhao,
                                                a.setdate ,
                                                a.st_brand,
                                                SUM(a.x_nums) x_nums ,
                                                SUM(a.x_money) x_money ,
                                                SUM(a.fcalcsums) fcalcsums ,
                                                SUM(a.z_nums) z_nums ,
                                                SUM(a.t_nums) t_nums ,
                                                SUM(a.t_money) t_money
                                                into @@temptable 
                                        FROM    #retailday a
                                        GROUP BY a.setdate, st_brand
                                        ORDER BY a.setdate;", begdate, ParamJsonTable.GetInt32("P1021") + 1, enddate, begdate, ParamJsonTable.GetInt32("P1021") + 1, enddate, enddate, sampleFilter
, enddate, sampleFilter
, enddate, sampleFilter
, enddate, sampleFilter);
                // The twelve format arguments keep the same order as the other windowed batches;
                // {7}, {9} and {11} must all carry the sample filter, because each insert ends
                // with AND and a slot.
                sb.Sql.AppendLine(sqlstr);
            }
            else
            {
                // The plain batch joins b_looksub exactly as the windowed one does, so both
                // branches lose the same unmatched lines; only the lower date bound differs.
                string sqlstr = string.Format(@"IF OBJECT_ID('tempdb..#retailday') <> 0 DROP TABLE #retailday;

                                        CREATE TABLE #retailday
                                        (
                                            setdate DATE ,
                                            st_brand varchar(100),
                                            x_nums NUMERIC ,
                                            x_money NUMERIC(18,6) ,
                                            fcalcsums NUMERIC(18,6) ,
                                            z_nums NUMERIC ,
                                            t_nums NUMERIC ,
                                            t_money NUMERIC(18,6)
                                        );

                                        --赠送
                                        INSERT INTO #retailday(setdate,st_brand,z_nums)
                                        SELECT  CAST(r.set_date AS DATE) set_date ,
                                                lksub.name AS st_brand,
                                                SUM(rsub.nums) z_nums
                                        FROM    dbo.u_retail r (NOLOCK) ,
                                                dbo.u_retailsub rsub (NOLOCK),
                                                dbo.b_clothing clo (NOLOCK),
                                                dbo.b_style sty (NOLOCK),
                                                dbo.b_looksub lksub (NOLOCK)
                                        WHERE   r.id = rsub.code
                                                AND r.sure > 0
                                                AND r.sure_date BETWEEN '{0}' AND '{1}'
                                                AND rsub.s_price = 0
                                                AND r.depot_id = @depot_id
                                                and clo.id=rsub.clothing_id
                                                and clo.style_id=sty.id
                                                and lksub.id = sty.brand_id
                                                AND {2}
                                        GROUP BY CAST(r.set_date AS DATE),lksub.name;

                                        --退货
                                        INSERT  INTO #retailday(setdate,st_brand,t_nums,t_money)
                                        SELECT  CAST(r.set_date AS DATE) set_date ,
                                                lksub.name AS st_brand,
                                                SUM(rsub.nums) t_nums ,
                                                SUM(rsub.nums * rsub.s_price) t_money
                                        FROM    dbo.u_retail r (NOLOCK),
                                                dbo.u_retailsub rsub (NOLOCK),
                                                dbo.b_clothing clo (NOLOCK),
                                                dbo.b_style sty (NOLOCK),
                                                dbo.b_looksub lksub (NOLOCK)
                                        WHERE   r.id = rsub.code
                                                AND r.sure > 0
                                                AND r.sure_date BETWEEN '{0}' AND '{1}'
                                                AND rsub.nums < 0
                                                AND r.depot_id = @depot_id
                                                and clo.id=rsub.clothing_id
                                                and clo.style_id=sty.id
                                                and lksub.id = sty.brand_id
                                                AND {2}
                                        GROUP BY CAST(r.set_date AS DATE),lksub.name;

                                        INSERT INTO #retailday(setdate,st_brand,x_nums,x_money,fcalcsums)
                                        --正常净销售
                                        SELECT  CAST(r.set_date AS DATE) set_date ,
                                                lksub.name AS st_brand,
                                                SUM(rsub.nums) x_nums ,
                                                SUM(rsub.nums * rsub.s_price) x_money ,
                                                SUM(rsub.fcalcsums) fcalcsums
                                        FROM    dbo.u_retail r (NOLOCK),
                                                dbo.u_retailsub rsub (NOLOCK),
                                                dbo.b_clothing clo (NOLOCK),
                                                dbo.b_style sty (NOLOCK),
                                                dbo.b_looksub lksub (NOLOCK)
                                        WHERE   r.id = rsub.code
                                                AND r.sure > 0
                                                AND r.sure_date BETWEEN '{0}' AND '{1}'
                                                AND r.depot_id = @depot_id
                                                and clo.id=rsub.clothing_id
                                                and clo.style_id=sty.id
                                                and lksub.id = sty.brand_id
                                                AND {2}
                                        GROUP BY CAST(r.set_date AS DATE),lksub.name;
        
                                        SELECT  ROW_NUMBER() OVER ( ORDER BY a.setdate ) AS xuhao,
                                                a.setdate ,
                                                a.st_brand,
                                                SUM(a.x_nums) x_nums ,
                                                SUM(a.x_money) x_money ,
                                                SUM(a.fcalcsums) fcalcsums ,
                                                SUM(a.z_nums) z_nums ,
                                                SUM(a.t_nums) t_nums ,
                                                SUM(a.t_money) t_money
                                                into @@temptable 
                                        FROM    #retailday a
                                        GROUP BY a.setdate, st_brand
                                        ORDER BY a.setdate;", begdate, enddate, sampleFilter);
                // The final SELECT sums per setdate and st_brand. xuhao counts rows in setdate
                // order, so brands sharing a day receive consecutive numbers.
                sb.Sql.AppendLine(sqlstr);
            }
            // Only depot_id is bound; the brand join and date bounds are fixed in the text.
            sb.Execute(new { depot_id = depot_id });
            // Returns the result table name; its rows are keyed by setdate and st_brand.
            return sb.TableName;
        }
        /// <summary>
        /// Groups by day and r.selltype, which comes from the u_retail header rather than from the
        /// line or style. Every line of one document therefore falls into the same selltype group.
        /// b_clothing and b_style are still joined so that the sample filter can read sty.
        /// </summary>
        public string QueryInfo_dayselltype(DbReport db, CloudParamEntity param, string depot_id)
        {
            // Own builder per call, executed once below.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // Settings are read from param.Depot_Id to get P1021 for the windowed branch.
            DbObject ParamJsonTable = Cloud.Public.JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));
            // Doubling quotes keeps the formatted begdate inside its SQL literal.
            string begdate = (param.Get("filter_begdate").Value ?? string.Empty).Replace("'", "''");
            // enddate is doubled the same way; it closes every BETWEEN range inclusively.
            string enddate = (param.Get("filter_enddate").Value ?? string.Empty).Replace("'", "''");
            // The sample flag applies to every insert, including the return and gift totals.
            bool excludeSample = param.Get("filter_attr1").ToBool();

            // Always-true default predicate for the AND slot.
            string sampleFilter = " 1=1 ";
            if (excludeSample)
            {
                // Keeps lines whose style st_wl is NULL or 0.
                sampleFilter = " ISNULL(sty.st_wl,0)=0 ";
            }
            // The windowed branch is chosen only for a Depotmanager with a positive P1021.
            if (ParamJsonTable.GetInt32("P1021") > 0 && param.UserType == EnumUserType.Depotmanager)
            {
                // @begdate is declared and set before the drop and create of #retailday, and all
                // three inserts read it as their lower bound. selltype is copied into a
                // varchar(100) column and paired with the day in every GROUP BY.
                string sqlstr = string.Format(@"
declare @begdate datetime
set @begdate=case when DATEDIFF(day, '{0}' ,DATEADD(DAY,-{1},'{2}'))<0 then '{3}' else  DATEADD(DAY,-{4},'{5}') end


IF OBJECT_ID('tempdb..#retailday') <> 0 DROP TABLE #retailday;

CREATE TABLE #retailday
(
    setdate DATE ,
    selltype varchar(100),
    x_nums NUMERIC ,
    x_money NUMERIC(18,6) ,
    fcalcsums NUMERIC(18,6) ,
    z_nums NUMERIC ,
    t_nums NUMERIC ,
    t_money NUMERIC(18,6)
);

--赠送
INSERT INTO #retailday(setdate,selltype,z_nums)
SELECT  CAST(r.set_date AS DATE) set_date ,
        r.selltype,
        SUM(rsub.nums) z_nums
FROM    dbo.u_retail r (NOLOCK) ,
        dbo.u_retailsub rsub (NOLOCK),
        dbo.b_clothing clo (NOLOCK),
        dbo.b_style sty (NOLOCK)
WHERE   r.id = rsub.code
        AND r.sure > 0
        AND r.sure_date BETWEEN @begdate AND '{6}'
        AND rsub.s_price = 0
        AND r.depot_id = @depot_id
        and clo.id=rsub.clothing_id
        and clo.style_id=sty.id
        AND {7}
GROUP BY CAST(r.set_date AS DATE),r.selltype;

--退货
INSERT  INTO #retailday(setdate,selltype,t_nums,t_money)
SELECT  CAST(r.set_date AS DATE) set_date ,r.selltype,
        SUM(rsub.nums) t_nums ,
        SUM(rsub.nums * rsub.s_price) t_money
FROM    dbo.u_retail r (NOLOCK),
        dbo.u_retailsub rsub (NOLOCK),
        dbo.b_clothing clo (NOLOCK),
        dbo.b_style sty (NOLOCK)
WHERE   r.id = rsub.code
        AND r.sure > 0
        AND r.sure_date BETWEEN @begdate AND '{8}'
        AND rsub.nums < 0
        AND r.depot_id = @depot_id
        and clo.id=rsub.clothing_id
        and clo.style_id=sty.id
        AND {9}
GROUP BY CAST(r.set_date AS DATE),r.selltype;

INSERT INTO #retailday(setdate,selltype,x_nums,x_money,fcalcsums)
--正常净销售
SELECT  CAST(r.set_date AS DATE) set_date ,r.selltype,
        SUM(rsub.nums) x_nums ,
        SUM(rsub.nums * rsub.s_price) x_money ,
        SUM(rsub.fcalcsums) fcalcsums
FROM    dbo.u_retail r (NOLOCK),
        dbo.u_retailsub rsub (NOLOCK),
        dbo.b_clothing clo (NOLOCK),
        dbo.b_style sty (NOLOCK)
WHERE   r.id = rsub.code
        AND r.sure > 0
        AND r.sure_date BETWEEN @begdate AND '{10}'
        AND r.depot_id = @depot_id
        and clo.id=rsub.clothing_id
        and clo.style_id=sty.id
        AND {11}
GROUP BY CAST(r.set_date AS DATE),r.selltype;
        
SELECT  ROW_NUMBER() OVER ( ORDER BY a.setdate ) AS xuhao,
        a.setdate ,
        a.selltype,
        SUM(a.x_nums) x_nums ,
        SUM(a.x_money) x_money ,
        SUM(a.fcalcsums) fcalcsums ,
        SUM(a.z_nums) z_nums ,
        SUM(a.t_nums) t_nums ,
        SUM(a.t_money) t_money
        into @@temptable 
FROM    #retailday a
GROUP BY a.setdate,a.selltype
ORDER BY a.setdate;", begdate, ParamJsonTable.GetInt32("P1021") + 1, enddate, begdate, ParamJsonTable.GetInt32("P1021") + 1, enddate, enddate, sampleFilter
, enddate, sampleFilter
, enddate, sampleFilter
, enddate, sampleFilter);
                // Same twelve-argument layout as the other windowed batches. For P1021 = 2 the
                // value formatted into slots {1} and {4} is 3, giving DATEADD(DAY,-3,...).
                sb.Sql.AppendLine(sqlstr);
            }
            else
            {
                // The plain branch uses begdate and enddate directly and reuses {0}, {1} and {2}
                // in all three inserts.
                string sqlstr = string.Format(@"
IF OBJECT_ID('tempdb..#retailday') <> 0 DROP TABLE #retailday;

CREATE TABLE #retailday
(
    setdate DATE ,
    selltype varchar(100),
    x_nums NUMERIC ,
    x_money NUMERIC(18,6) ,
    fcalcsums NUMERIC(18,6) ,
    z_nums NUMERIC ,
    t_nums NUMERIC ,
    t_money NUMERIC(18,6)
);

--赠送
INSERT INTO #retailday(setdate,selltype,z_nums)
SELECT  CAST(r.set_date AS DATE) set_date ,
        r.selltype,
        SUM(rsub.nums) z_nums
FROM    dbo.u_retail r (NOLOCK) ,
        dbo.u_retailsub rsub (NOLOCK),
        dbo.b_clothing clo (NOLOCK),
        dbo.b_style sty (NOLOCK)
WHERE   r.id = rsub.code
        AND r.sure > 0
        AND r.sure_date BETWEEN '{0}' AND '{1}'
        AND rsub.s_price = 0
        AND r.depot_id = @depot_id
        and clo.id=rsub.clothing_id
        and clo.style_id=sty.id
        AND {2}
GROUP BY CAST(r.set_date AS DATE),r.selltype;

--退货
INSERT  INTO #retailday(setdate,selltype,t_nums,t_money)
SELECT  CAST(r.set_date AS DATE) set_date ,r.selltype,
        SUM(rsub.nums) t_nums ,
        SUM(rsub.nums * rsub.s_price) t_money
FROM    dbo.u_retail r (NOLOCK),
        dbo.u_retailsub rsub (NOLOCK),
        dbo.b_clothing clo (NOLOCK),
        dbo.b_style sty (NOLOCK)
WHERE   r.id = rsub.code
        AND r.sure > 0
        AND r.sure_date BETWEEN '{0}' AND '{1}'
        AND rsub.nums < 0
        AND r.depot_id = @depot_id
        and clo.id=rsub.clothing_id
        and clo.style_id=sty.id
        AND {2}
GROUP BY CAST(r.set_date AS DATE),r.selltype;

INSERT INTO #retailday(setdate,selltype,x_nums,x_money,fcalcsums)
--正常净销售
SELECT  CAST(r.set_date AS DATE) set_date ,r.selltype,
        SUM(rsub.nums) x_nums ,
        SUM(rsub.nums * rsub.s_price) x_money ,
        SUM(rsub.fcalcsums) fcalcsums
FROM    dbo.u_retail r (NOLOCK),
        dbo.u_retailsub rsub (NOLOCK),
        dbo.b_clothing clo (NOLOCK),
        dbo.b_style sty (NOLOCK)
WHERE   r.id = rsub.code
        AND r.sure > 0
        AND r.sure_date BETWEEN '{0}' AND '{1}'
        AND r.depot_id = @depot_id
        and clo.id=rsub.clothing_id
        and clo.style_id=sty.id
        AND {2}
GROUP BY CAST(r.set_date AS DATE),r.selltype;
        
SELECT  ROW_NUMBER() OVER ( ORDER BY a.setdate ) AS xuhao,
        a.setdate ,
        a.selltype,
        SUM(a.x_nums) x_nums ,
        SUM(a.x_money) x_money ,
        SUM(a.fcalcsums) fcalcsums ,
        SUM(a.z_nums) z_nums ,
        SUM(a.t_nums) t_nums ,
        SUM(a.t_money) t_money
        into @@temptable 
FROM    #retailday a
GROUP BY a.setdate,a.selltype
ORDER BY a.setdate;", begdate, enddate, sampleFilter);
                // The final SELECT merges rows per setdate and selltype. A header with a NULL
                // selltype groups with other NULLs on the same day.
                sb.Sql.AppendLine(sqlstr);
            }
            // Only @depot_id is bound; every other value is already part of the text.
            sb.Execute(new { depot_id = depot_id });
            // Returns the result table name; its rows are keyed by setdate and selltype.
            return sb.TableName;
        }

        /// <summary>
        /// Groups by r.selltype alone, with no day column. Each selltype gets one row covering the
        /// whole date range, and xuhao numbers the rows in selltype order. A NULL selltype forms a
        /// single row, and SQL Server sorts it first in ascending order, so it gets xuhao 1 when
        /// present.
        /// </summary>
        public string QueryInfo_selltype(DbReport db, CloudParamEntity param, string depot_id)
        {

            // Fresh builder; its batch is run once and only its table name leaves the method.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // P1021 from the settings of param.Depot_Id still controls the window start, even
            // though nothing in this report is split by day.
            DbObject ParamJsonTable = Cloud.Public.JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));
            // Quote doubling for begdate, which is formatted into the text rather than bound.
            string begdate = (param.Get("filter_begdate").Value ?? string.Empty).Replace("'", "''");
            // enddate is doubled the same way and is the inclusive upper bound of every insert.
            string enddate = (param.Get("filter_enddate").Value ?? string.Empty).Replace("'", "''");
            // The sample flag decides which predicate fills the AND slots.
            bool excludeSample = param.Get("filter_attr1").ToBool();

            // Always-true default so the WHERE clauses stay valid.
            string sampleFilter = " 1=1 ";
            if (excludeSample)
            {
                // Drops styles with a non-zero st_wl from all three totals.
                sampleFilter = " ISNULL(sty.st_wl,0)=0 ";
            }
            // The window clamp applies only for a Depotmanager with a positive P1021.
            if (ParamJsonTable.GetInt32("P1021") > 0 && param.UserType == EnumUserType.Depotmanager)
            {
                // #retailday has no setdate column here, and each insert groups by selltype only.
                // With @begdate on day 23 and enddate on day 30, a selltype's totals sum every
                // matching line with sure_date in that span into one insert row per selltype.
                string sqlstr = string.Format(@"
declare @begdate datetime
set @begdate=case when DATEDIFF(day, '{0}' ,DATEADD(DAY,-{1},'{2}'))<0 then '{3}' else  DATEADD(DAY,-{4},'{5}') end


IF OBJECT_ID('tempdb..#retailday') <> 0 DROP TABLE #retailday;

CREATE TABLE #retailday
(
    selltype varchar(100),
    x_nums NUMERIC ,
    x_money NUMERIC(18,6) ,
    fcalcsums NUMERIC(18,6) ,
    z_nums NUMERIC ,
    t_nums NUMERIC ,
    t_money NUMERIC(18,6)
);

--赠送
INSERT INTO #retailday(selltype,z_nums)
SELECT  r.selltype,
        SUM(rsub.nums) z_nums
FROM    dbo.u_retail r (NOLOCK) ,
        dbo.u_retailsub rsub (NOLOCK),
        dbo.b_clothing clo (NOLOCK),
        dbo.b_style sty (NOLOCK)
WHERE   r.id = rsub.code
        AND r.sure > 0
        AND r.sure_date BETWEEN @begdate AND '{6}'
        AND rsub.s_price = 0
        AND r.depot_id = @depot_id
        and clo.id=rsub.clothing_id
        and clo.style_id=sty.id
        AND {7}
GROUP BY r.selltype;

--退货
INSERT  INTO #retailday(selltype,t_nums,t_money)
SELECT  r.selltype,
        SUM(rsub.nums) t_nums ,
        SUM(rsub.nums * rsub.s_price) t_money
FROM    dbo.u_retail r (NOLOCK),
        dbo.u_retailsub rsub (NOLOCK),
        dbo.b_clothing clo (NOLOCK),
        dbo.b_style sty (NOLOCK)
WHERE   r.id = rsub.code
        AND r.sure > 0
        AND r.sure_date BETWEEN @begdate AND '{8}'
        AND rsub.nums < 0
        AND r.depot_id = @depot_id
        and clo.id=rsub.clothing_id
        and clo.style_id=sty.id
        AND {9}
GROUP BY r.selltype;

INSERT INTO #retailday(selltype,x_nums,x_money,fcalcsums)
--正常净销售
SELECT  r.selltype,
        SUM(rsub.nums) x_nums ,
        SUM(rsub.nums * rsub.s_price) x_money ,
        SUM(rsub.fcalcsums) fcalcsums
FROM    dbo.u_retail r (NOLOCK),
        dbo.u_retailsub rsub (NOLOCK),
        dbo.b_clothing clo (NOLOCK),
        dbo.b_style sty (NOLOCK)
WHERE   r.id = rsub.code
        AND r.sure > 0
        AND r.sure_date BETWEEN @begdate AND '{10}'
        AND r.depot_id = @depot_id
        and clo.id=rsub.clothing_id
        and clo.style_id=sty.id
        AND {11}
GROUP BY r.selltype;
        
SELECT  ROW_NUMBER() OVER ( ORDER BY a.selltype ) AS xuhao,
        a.selltype,
        SUM(a.x_nums) x_nums ,
        SUM(a.x_money) x_money ,
        SUM(a.fcalcsums) fcalcsums ,
        SUM(a.z_nums) z_nums ,
        SUM(a.t_nums) t_nums ,
        SUM(a.t_money) t_money
        into @@temptable 
FROM    #retailday a
GROUP BY a.selltype
ORDER BY a.selltype;", begdate, ParamJsonTable.GetInt32("P1021") + 1, enddate, begdate, ParamJsonTable.GetInt32("P1021") + 1, enddate, enddate, sampleFilter
, enddate, sampleFilter
, enddate, sampleFilter
, enddate, sampleFilter);
                // The final SELECT sums the up to three rows per selltype, one from each insert,
                // into one row. Columns that no insert filled for a selltype stay NULL.
                sb.Sql.AppendLine(sqlstr);
            }
            else
            {
                // The plain batch groups by selltype across begdate to enddate, reusing its three
                // arguments in every insert.
                string sqlstr = string.Format(@"
IF OBJECT_ID('tempdb..#retailday') <> 0 DROP TABLE #retailday;

CREATE TABLE #retailday
(
    selltype varchar(100),
    x_nums NUMERIC ,
    x_money NUMERIC(18,6) ,
    fcalcsums NUMERIC(18,6) ,
    z_nums NUMERIC ,
    t_nums NUMERIC ,
    t_money NUMERIC(18,6)
);

--赠送
INSERT INTO #retailday(selltype,z_nums)
SELECT  r.selltype,
        SUM(rsub.nums) z_nums
FROM    dbo.u_retail r (NOLOCK) ,
        dbo.u_retailsub rsub (NOLOCK),
        dbo.b_clothing clo (NOLOCK),
        dbo.b_style sty (NOLOCK)
WHERE   r.id = rsub.code
        AND r.sure > 0
        AND r.sure_date BETWEEN '{0}' AND '{1}'
        AND rsub.s_price = 0
        AND r.depot_id = @depot_id
        and clo.id=rsub.clothing_id
        and clo.style_id=sty.id
        AND {2}
GROUP BY r.selltype;

--退货
INSERT  INTO #retailday(selltype,t_nums,t_money)
SELECT  r.selltype,
        SUM(rsub.nums) t_nums ,
        SUM(rsub.nums * rsub.s_price) t_money
FROM    dbo.u_retail r (NOLOCK),
        dbo.u_retailsub rsub (NOLOCK),
        dbo.b_clothing clo (NOLOCK),
        dbo.b_style sty (NOLOCK)
WHERE   r.id = rsub.code
        AND r.sure > 0
        AND r.sure_date BETWEEN '{0}' AND '{1}'
        AND rsub.nums < 0
        AND r.depot_id = @depot_id
        and clo.id=rsub.clothing_id
        and clo.style_id=sty.id
        AND {2}
GROUP BY r.selltype;

INSERT INTO #retailday(selltype,x_nums,x_money,fcalcsums)
--正常净销售
SELECT  r.selltype,
        SUM(rsub.nums) x_nums ,
        SUM(rsub.nums * rsub.s_price) x_money ,
        SUM(rsub.fcalcsums) fcalcsums
FROM    dbo.u_retail r (NOLOCK),
        dbo.u_retailsub rsub (NOLOCK),
        dbo.b_clothing clo (NOLOCK),
        dbo.b_style sty (NOLOCK)
WHERE   r.id = rsub.code
        AND r.sure > 0
        AND r.sure_date BETWEEN '{0}' AND '{1}'
        AND r.depot_id = @depot_id
        and clo.id=rsub.clothing_id
        and clo.style_id=sty.id
        AND {2}
GROUP BY r.selltype;
        
SELECT  ROW_NUMBER() OVER ( ORDER BY a.selltype ) AS xuhao,
        a.selltype,
        SUM(a.x_nums) x_nums ,
        SUM(a.x_money) x_money ,
        SUM(a.fcalcsums) fcalcsums ,
        SUM(a.z_nums) z_nums ,
        SUM(a.t_nums) t_nums ,
        SUM(a.t_money) t_money
        into @@temptable 
FROM    #retailday a
GROUP BY a.selltype
ORDER BY a.selltype;", begdate, enddate, sampleFilter);
                // ROW_NUMBER and the trailing ORDER BY both sort by selltype, so xuhao follows the
                // text order of the selltype values.
                sb.Sql.AppendLine(sqlstr);
            }
            // Binds @depot_id for the inserts; the dates are already in the text.
            sb.Execute(new { depot_id = depot_id });
            // Returns the result table name; its rows are keyed by selltype alone.
            return sb.TableName;
        }

        /// <summary>
        /// Groups by day and sty.st_xl, following the same steps as the st_type report with st_xl
        /// taking its place. The value is stored in a varchar(100) column of #retailday, and both
        /// date branches are kept.
        /// </summary>
        public string QueryInfo_daystxl(DbReport db, CloudParamEntity param, string depot_id)
        {
            // Own builder; the chosen batch is appended and run once.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // Settings for param.Depot_Id supply P1021 for the windowed branch.
            DbObject ParamJsonTable = Cloud.Public.JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));
            // begdate has its quotes doubled before it is formatted into the literals.
            string begdate = (param.Get("filter_begdate").Value ?? string.Empty).Replace("'", "''");
            // enddate is doubled the same way; it is the inclusive upper bound and the anchor of
            // the window shift.
            string enddate = (param.Get("filter_enddate").Value ?? string.Empty).Replace("'", "''");
            // The sample flag switches the predicate used in the AND slots.
            bool excludeSample = param.Get("filter_attr1").ToBool();

            // Always-true default predicate.
            string sampleFilter = " 1=1 ";
            if (excludeSample)
            {
                // Keeps lines whose style st_wl is NULL or 0.
                sampleFilter = " ISNULL(sty.st_wl,0)=0 ";
            }
            // The windowed branch requires a positive P1021 and the Depotmanager user type.
            if (ParamJsonTable.GetInt32("P1021") > 0 && param.UserType == EnumUserType.Depotmanager)
            {
                // The batch sets @begdate first and then fills #retailday with three inserts
                // grouped by day and st_xl. A day where one st_xl has only ordinary sales gets a
                // row from the third insert only, so z_nums, t_nums and t_money for it end up
                // NULL.
                string sqlstr = string.Format(@"
 declare @begdate datetime
set @begdate=case when DATEDIFF(day, '{0}' ,DATEADD(DAY,-{1},'{2}'))<0 then '{3}' else  DATEADD(DAY,-{4},'{5}') end
                                     
                               IF OBJECT_ID('tempdb..#retailday') <> 0 DROP TABLE #retailday;

                                        CREATE TABLE #retailday
                                        (
                                            setdate DATE ,
                                            st_xl varchar(100),
                                            x_nums NUMERIC ,
                                            x_money NUMERIC(18,6) ,
                                            fcalcsums NUMERIC(18,6) ,
                                            z_nums NUMERIC ,
                                            t_nums NUMERIC ,
                                            t_money NUMERIC(18,6)
                                        );

                                        --赠送
                                        INSERT INTO #retailday(setdate,st_xl,z_nums)
                                        SELECT  CAST(r.set_date AS DATE) set_date ,
                                                sty.st_xl,
                                                SUM(rsub.nums) z_nums
                                        FROM    dbo.u_retail r (NOLOCK) ,
                                                dbo.u_retailsub rsub (NOLOCK),
                                                dbo.b_clothing clo (NOLOCK),
                                                dbo.b_style sty (NOLOCK)
                                        WHERE   r.id = rsub.code
                                                AND r.sure > 0
                                                AND r.sure_date BETWEEN @begdate  AND '{6}'
                                                AND rsub.s_price = 0
                                                AND r.depot_id = @depot_id
                                                and clo.id=rsub.clothing_id
                                                and clo.style_id=sty.id
                                                AND {7}
                                        GROUP BY CAST(r.set_date AS DATE),sty.st_xl;

                                        --退货
                                        INSERT  INTO #retailday(setdate,st_xl,t_nums,t_money)
                                        SELECT  CAST(r.set_date AS DATE) set_date ,sty.st_xl,
                                                SUM(rsub.nums) t_nums ,
                                                SUM(rsub.nums * rsub.s_price) t_money
                                        FROM    dbo.u_retail r (NOLOCK),
                                                dbo.u_retailsub rsub (NOLOCK),
                                                dbo.b_clothing clo (NOLOCK),
                                                dbo.b_style sty (NOLOCK)
                                        WHERE   r.id = rsub.code
                                                AND r.sure > 0
                                                AND r.sure_date BETWEEN @begdate  AND '{8}'
                                                AND rsub.nums < 0
                                                AND r.depot_id = @depot_id
                                                and clo.id=rsub.clothing_id
                                                and clo.style_id=sty.id
                                                AND {9}
                                        GROUP BY CAST(r.set_date AS DATE),sty.st_xl;

                                        INSERT INTO #retailday(setdate,st_xl,x_nums,x_money,fcalcsums)
                                        --正常净销售
                                        SELECT  CAST(r.set_date AS DATE) set_date ,sty.st_xl,
                                                SUM(rsub.nums) x_nums ,
                                                SUM(rsub.nums * rsub.s_price) x_money ,
                                                SUM(rsub.fcalcsums) fcalcsums
                                        FROM    dbo.u_retail r (NOLOCK),
                                                dbo.u_retailsub rsub (NOLOCK),
                                                dbo.b_clothing clo (NOLOCK),
                                                dbo.b_style sty (NOLOCK)
                                        WHERE   r.id = rsub.code
                                                AND r.sure > 0
                                                AND r.sure_date BETWEEN @begdate  AND '{10}'
                                                AND r.depot_id = @depot_id
                                                and clo.id=rsub.clothing_id
                                                and clo.style_id=sty.id
                                                AND {11}
                                        GROUP BY CAST(r.set_date AS DATE),sty.st_xl;
        
                                        SELECT  ROW_NUMBER() OVER ( ORDER BY a.setdate ) AS xuhao,
                                                a.setdate ,
                                                a.st_xl,
                                                SUM(a.x_nums) x_nums ,
                                                SUM(a.x_money) x_money ,
                                                SUM(a.fcalcsums) fcalcsums ,
                                                SUM(a.z_nums) z_nums ,
                                                SUM(a.t_nums) t_nums ,
                                                SUM(a.t_money) t_money
                                                into @@temptable 
                                        FROM    #retailday a
                                        GROUP BY a.setdate, st_xl
                                        ORDER BY a.setdate;", begdate, ParamJsonTable.GetInt32("P1021") + 1, enddate, begdate, ParamJsonTable.GetInt32("P1021") + 1, enddate, enddate, sampleFilter
, enddate, sampleFilter
, enddate, sampleFilter
, enddate, sampleFilter);
                // Same positional argument layout as the other windowed batches; the enddate slots
                // and the sample filter slots must stay aligned with their placeholders.
                sb.Sql.AppendLine(sqlstr);
            }
            else
            {
                // The plain batch uses begdate and enddate directly in each insert; there is no
                // @begdate variable here.
                string sqlstr = string.Format(@"IF OBJECT_ID('tempdb..#retailday') <> 0 DROP TABLE #retailday;

                                        CREATE TABLE #retailday
                                        (
                                            setdate DATE ,
                                            st_xl varchar(100),
                                            x_nums NUMERIC ,
                                            x_money NUMERIC(18,6) ,
                                            fcalcsums NUMERIC(18,6) ,
                                            z_nums NUMERIC ,
                                            t_nums NUMERIC ,
                                            t_money NUMERIC(18,6)
                                        );

                                        --赠送
                                        INSERT INTO #retailday(setdate,st_xl,z_nums)
                                        SELECT  CAST(r.set_date AS DATE) set_date ,
                                                sty.st_xl,
                                                SUM(rsub.nums) z_nums
                                        FROM    dbo.u_retail r (NOLOCK) ,
                                                dbo.u_retailsub rsub (NOLOCK),
                                                dbo.b_clothing clo (NOLOCK),
                                                dbo.b_style sty (NOLOCK)
                                        WHERE   r.id = rsub.code
                                                AND r.sure > 0
                                                AND r.sure_date BETWEEN '{0}' AND '{1}'
                                                AND rsub.s_price = 0
                                                AND r.depot_id = @depot_id
                                                and clo.id=rsub.clothing_id
                                                and clo.style_id=sty.id
                                                AND {2}
                                        GROUP BY CAST(r.set_date AS DATE),sty.st_xl;

                                        --退货
                                        INSERT  INTO #retailday(setdate,st_xl,t_nums,t_money)
                                        SELECT  CAST(r.set_date AS DATE) set_date ,sty.st_xl,
                                                SUM(rsub.nums) t_nums ,
                                                SUM(rsub.nums * rsub.s_price) t_money
                                        FROM    dbo.u_retail r (NOLOCK),
                                                dbo.u_retailsub rsub (NOLOCK),
                                                dbo.b_clothing clo (NOLOCK),
                                                dbo.b_style sty (NOLOCK)
                                        WHERE   r.id = rsub.code
                                                AND r.sure > 0
                                                AND r.sure_date BETWEEN '{0}' AND '{1}'
                                                AND rsub.nums < 0
                                                AND r.depot_id = @depot_id
                                                and clo.id=rsub.clothing_id
                                                and clo.style_id=sty.id
                                                AND {2}
                                        GROUP BY CAST(r.set_date AS DATE),sty.st_xl;

                                        INSERT INTO #retailday(setdate,st_xl,x_nums,x_money,fcalcsums)
                                        --正常净销售
                                        SELECT  CAST(r.set_date AS DATE) set_date ,sty.st_xl,
                                                SUM(rsub.nums) x_nums ,
                                                SUM(rsub.nums * rsub.s_price) x_money ,
                                                SUM(rsub.fcalcsums) fcalcsums
                                        FROM    dbo.u_retail r (NOLOCK),
                                                dbo.u_retailsub rsub (NOLOCK),
                                                dbo.b_clothing clo (NOLOCK),
                                                dbo.b_style sty (NOLOCK)
                                        WHERE   r.id = rsub.code
                                                AND r.sure > 0
                                                AND r.sure_date BETWEEN '{0}' AND '{1}'
                                                AND r.depot_id = @depot_id
                                                and clo.id=rsub.clothing_id
                                                and clo.style_id=sty.id
                                                AND {2}
                                        GROUP BY CAST(r.set_date AS DATE),sty.st_xl;
        
                                        SELECT  ROW_NUMBER() OVER ( ORDER BY a.setdate ) AS xuhao,
                                                a.setdate ,
                                                a.st_xl,
                                                SUM(a.x_nums) x_nums ,
                                                SUM(a.x_money) x_money ,
                                                SUM(a.fcalcsums) fcalcsums ,
                                                SUM(a.z_nums) z_nums ,
                                                SUM(a.t_nums) t_nums ,
                                                SUM(a.t_money) t_money
                                                into @@temptable 
                                        FROM    #retailday a
                                        GROUP BY a.setdate, st_xl
                                        ORDER BY a.setdate;", begdate, enddate, sampleFilter);
                // The final SELECT sums per setdate and st_xl. xuhao follows setdate only, so
                // st_xl rows within one day get consecutive numbers in no fixed order.
                sb.Sql.AppendLine(sqlstr);
            }
            // Binds @depot_id, the only parameter the batch declares from outside.
            sb.Execute(new { depot_id = depot_id });
            // Returns the result table name; its rows are keyed by setdate and st_xl.
            return sb.TableName;
        }

    }
}
