/*
 * Builds SQL Server batches for a VIP membership report and runs them through SqlBuilderEntity.
 * GetMonth or GetDay fills a caller-named table with one row per month or per day between
 * filter_begdate and filter_enddate, and returns those rows. GetRepot or GetRepot1 turns each of
 * those rows into a pair of per-period count columns. They then stage six kinds of member facts in
 * #temp1, one counter column per kind, and reduce them to distinct-member counts per depot or per
 * depot type with SELECT ... INTO @@temptable. GetVIPtype yields strings in the code-space-name
 * form that the filter_dtype comparison expects.
 */
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.NewCustomReport.DataAccess
{
    /// <summary>
    /// Has no fields. Each method builds its own SqlBuilderEntity over the DbReport it is given,
    /// and the period rows reach the report methods only as the DbArray argument.
    /// </summary>
    public class DADepotVIPExpand
    {
        /// <summary>
        /// Returns one column, named code, holding each vip_type code and name joined by a single
        /// space, sorted by code. The report methods compare filter_dtype with exactly this b.code
        /// + ' ' + b.name form, so changing the separator here would stop a typed filter from
        /// matching any member.
        /// </summary>
        public DbArray GetVIPtype(DbReport db,CloudParamEntity param)
        {
            SqlBuilderEntity sqlParam = new SqlBuilderEntity(db);
            sqlParam.Append(@"SELECT (code + ' ' + name) AS code  FROM vip_type
ORDER BY code");
            // The query takes no parameters, so an empty anonymous object is passed.
            return sqlParam.Query(new {
            });
        }

        /// <summary>
        /// Splits the filter range into calendar months and returns rows of (id, begdate, enddate,
        /// months). months is the yyyy-mm label that CONVERT style 120 gives when cut to seven
        /// characters. tablename fills all seven placeholders, and the existence check looks it up
        /// in tempdb, so the drop-before-create only works when it names a temporary table.
        /// </summary>
        public DbArray GetMonth(DbReport db, CloudParamEntity param,string tablename)
        {
            SqlBuilderEntity sqlParam = new SqlBuilderEntity(db);
            // @t runs from 0 to DATEDIFF(MONTH) inclusive. Row 0 starts at @begdate itself, middle
            // rows cover whole months, and the last row runs from the first of @enddate's month to
            // @enddate. A month ends at the next month's first midnight minus 3 ms, the last
            // DATETIME tick. Example: the 15th of one month to the 10th two months later gives
            // @months = 2 and three rows: 15th to month end, the whole middle month, then the 1st
            // to the 10th. If both dates share a month, only row 0 is written, ending at month
            // end; if @enddate is earlier, no row is written.
            sqlParam.Append(string.Format(
@"
SET DATEFIRST 1
;
DECLARE
    @begdate DATETIME = @begdater
  , @enddate DATETIME = @enddater
  , @months INT = 0
  , @t INT = 0
;
SELECT
    @months = datediff(MONTH, @begdate, @enddate)
;
IF OBJECT_ID('tempdb..{0}') <> 0
    DROP TABLE {1}
    ;
CREATE TABLE {2}
(
    id BIGINT IDENTITY
  , begdate DATETIME
  , enddate DATETIME
  , months varchar(20)
)
;
WHILE (@t <= @months)
    BEGIN
        IF (@t = 0)
            BEGIN
                INSERT INTO {3}
                (
                    begdate
                  , enddate
                  , months
                )
                VALUES
                (@begdate, DATEADD(ms,-3,DATEADD(mm, DATEDIFF(m,0,@begdate)+1, 0)),convert(varchar(7),@begdate,120))
                ;
            END
            ;
        ELSE IF (@t <= @months - 1)
                 BEGIN
                     INSERT INTO {4}
                     (
                         begdate
                       , enddate
                       , months
                     )
                     VALUES
                     (DATEADD(mm, DATEDIFF(mm,0,DATEADD(MONTH,@t,@begdate)), 0), DATEADD(ms,-3,DATEADD(mm, DATEDIFF(m,0,DATEADD(MONTH,@t,@begdate))+1, 0)),convert(varchar(7),DATEADD(mm, DATEDIFF(mm,0,DATEADD(MONTH,@t,@begdate)), 0),120))
                     ;
                 END
                 ;
        ELSE
                 BEGIN
                     INSERT INTO {5}
                     (
                         begdate
                       , enddate
                       , months
                     )
                     VALUES
                     (DATEADD(mm, DATEDIFF(mm,0,@enddate), 0),@enddate,convert(varchar(7),@enddate,120))
                     ;
                 END
                 ;
        SET @t = @t + 1
        ;
    END
    ;
SELECT
    *
FROM {6}
ORDER BY id
;
",tablename,tablename,tablename,tablename,tablename,tablename,tablename));
            // The parameters are named begdater and enddater because the batch declares @begdate
            // and @enddate locals from them, and the same names would clash with that DECLARE.
            return sqlParam.Query(new
            {
                begdater = param.Get("filter_begdate").Value,
                enddater = param.Get("filter_enddate").Value
            });
        }
        /// <summary>
        /// Uses the same scheme as GetMonth at day granularity. It returns rows (id, begdate,
        /// enddate, day), where day is the yyyy-mm-dd label from style 120 cut to ten characters,
        /// and each whole day ends at the next midnight minus 3 ms.
        /// </summary>
        public DbArray GetDay(DbReport db, CloudParamEntity param, string tablename)
        {
            SqlBuilderEntity sqlParam = new SqlBuilderEntity(db);
            // Example: 10:00 on one day to 18:00 two days later gives @day = 2 and three rows.
            // They are 10:00 to 23:59:59.997 of the first day, the whole second day, and midnight
            // to 18:00 of the third. A range inside a single day yields only the first row, which
            // runs to that day's last tick.
            sqlParam.Append(string.Format(
@"
SET DATEFIRST 1
;
DECLARE
    @begdate DATETIME = @begdater
  , @enddate DATETIME = @enddater
  , @day INT = 0
  , @t INT = 0
;
SELECT
    @day = datediff(DAY, @begdate, @enddate)
;
IF OBJECT_ID('tempdb..{0}') <> 0
    DROP TABLE {1}
    ;
CREATE TABLE {2}
(
    id BIGINT IDENTITY
  , begdate DATETIME
  , enddate DATETIME
  , day varchar(20)
)
;
WHILE (@t <= @day)
    BEGIN
        IF (@t = 0)
            BEGIN
                INSERT INTO {3}
                (
                    begdate
                  , enddate
                  , day
                )
                VALUES
                (@begdate, DATEADD(ms,-3,DATEADD(dd, DATEDIFF(d,0,@begdate)+1, 0)),convert(varchar(10),@begdate,120))
                ;
            END
            ;
        ELSE IF (@t <= @day - 1)
                 BEGIN
                     INSERT INTO {4}
                     (
                         begdate
                       , enddate
                       , day
                     )
                     VALUES
                     (DATEADD(dd, DATEDIFF(dd,0,DATEADD(DAY,@t,@begdate)), 0), DATEADD(ms,-3,DATEADD(dd, DATEDIFF(d,0,DATEADD(DAY,@t,@begdate))+1, 0)),convert(varchar(10),DATEADD(dd, DATEDIFF(dd,0,DATEADD(DAY,@t,@begdate)), 0),120))
                     ;
                 END
                 ;
        ELSE
                 BEGIN
                     INSERT INTO {5}
                     (
                         begdate
                       , enddate
                       , day
                     )
                     VALUES
                     (DATEADD(dd, DATEDIFF(dd,0,@enddate), 0),@enddate,convert(varchar(10),@enddate,120))
                     ;
                 END
                 ;
        SET @t = @t + 1
        ;
    END
    ;
SELECT
    *
FROM {6}
ORDER BY id
;
", tablename, tablename, tablename, tablename, tablename, tablename, tablename));
            // The row count comes from DATEDIFF(DAY), which counts midnight crossings, so the
            // result has one row for each calendar day the range touches.
            return sqlParam.Query(new
            {
                begdater = param.Get("filter_begdate").Value,
                enddater = param.Get("filter_enddate").Value
            });
        }

        public string GetRepot(DbReport db, CloudParamEntity p,DbArray months)
        {
            SqlBuilderEntity sqlParam = new SqlBuilderEntity(db);
            // The inserts below inner join #dpt on depot id, so only depots present there are
            // counted. AddPowerDepot(p) is called before anything else, which keeps whatever it
            // adds ahead of those statements in the batch.
            sqlParam.AddPowerDepot(p);
            System.Text.StringBuilder strBuider = new System.Text.StringBuilder();
            // Each period row adds the columns fz<label> and xf<label>. Placeholders 0 and 3 take
            // begdate, 1 and 4 take enddate, and 2 and 5 take the label, so a yyyy-mm label yields
            // [fzyyyy-mm] and [xfyyyy-mm]. The bounds are written as quoted literals, so the
            // strings GetString returns must be ones SQL Server can cast to datetime. An empty
            // months array adds no period columns and leaves only the totals.
            foreach (var month in months)
            {
                // Each column counts distinct members whose #temp1 cr_date lies within the bounds
                // and whose counter is positive, and NULLIF turns a zero count into NULL. An fz
                // row's cr_date is the card's creation date, so a member lands in at most one fz
                // column. An xf row's cr_date is a sale's sure_date, so a member who buys in two
                // periods counts in both xf columns.
                strBuider.AppendLine(string.Format(@"
  , NULLIF(COUNT(   DISTINCT (CASE
               WHEN main.cr_date BETWEEN '{0}' AND '{1}' 
               AND ISNULL(main.fznums,0)>0
               THEN
                   main.vipuser_id --发展数量
           END)
       ),0) [fz{2}]
  , NULLIF(COUNT(  DISTINCT (CASE
               WHEN main.cr_date BETWEEN '{3}' AND '{4}'
               AND ISNULL(main.xfnums,0)>0
               THEN main.vipuser_id --消费数量
           END)
       ),0) [xf{5}]
", month.GetString("begdate"), month.GetString("enddate"), month.GetString("months"), month.GetString("begdate"), month.GetString("enddate"), month.GetString("months")));
            }
            // #temp1 is a tall staging table. Each insert fills depot_id, vipuser_id, cr_date and
            // one counter, and leaves the other counters NULL, so a member gets one row per metric
            // and date. The final SELECT tells the metrics apart only by which counter is
            // positive. The table is dropped first so a second run in the same session starts
            // empty.
            sqlParam.Append(
                            @"IF object_id ('tempdb..#temp1') <> 0 DROP TABLE #temp1;
                            CREATE TABLE #temp1(
                                depot_id bigint,
                                vipuser_id bigint, 
                                fznums int,
                                xfnums int,
                                sxnums int,
                                xcnums int,
                                lwnums int,
                                znums int,
                                cr_date datetime
                            );");
            // Exactly "不限" skips the VIP type filter. Any other value is matched against b.code +
            // ' ' + b.name, so the two branches hold the same six inserts and differ only in that
            // join and condition.
            if (p.Get("filter_dtype").Value == "不限")
            {
                // The six inserts fill these counters. fz: members created within
                // @begdate..@enddate. xf: members with retail rows where sure > 0 and sure_date is
                // in range, one row per sure_date, stored in cr_date. sx: states < 0. xc: states >
                // 0. lw: members whose newest u_retail row, picked by ROW_NUMBER in descending
                // sure_date order, is dated before @begdate minus two years. zn: every member.
                // Each insert groups by the member's id, so COUNT gives at least 1 for each row.
                sqlParam.AppendLine(
@"
--发展数量,
INSERT INTO #temp1 (vipuser_id,depot_id,fznums,cr_date)
SELECT a.id,a.depot_id,COUNT(1) fznums,a.cr_date
FROM dbo.vip_user a
inner join #dpt dpt on dpt.id = a.depot_id
WHERE a.cr_date BETWEEN @begdate AND @enddate
GROUP BY a.id,a.depot_id,a.cr_date;

--消费数量,
INSERT INTO #temp1 (vipuser_id,depot_id,xfnums,cr_date)
SELECT vipuser.id,vipuser.depot_id,COUNT(retail.id) xfnums,retail.sure_date
FROM vip_user AS vipuser (NOLOCK)
INNER JOIN u_retail AS retail (NOLOCK) ON retail.vipuser_id = vipuser.id
INNER JOIN u_retailsub sub (NOLOCK) ON sub.code = retail.id
inner join #dpt dpt on dpt.id = vipuser.depot_id
WHERE retail.sure > 0 and retail.sure_date BETWEEN @begdate AND @enddate
GROUP BY vipuser.id,vipuser.depot_id,retail.sure_date

--失效数量,
INSERT INTO #temp1 (vipuser_id,depot_id,sxnums,cr_date)
SELECT a.id,a.depot_id,COUNT(1) sxnums,a.cr_date
FROM dbo.vip_user a
inner join #dpt dpt on dpt.id = a.depot_id
WHERE a.states<0
GROUP BY a.id,a.depot_id,a.cr_date;

--现存数量,
INSERT INTO #temp1 (vipuser_id,depot_id,xcnums,cr_date)
SELECT a.id,a.depot_id,COUNT(1) xcnums,a.cr_date
FROM dbo.vip_user a
inner join #dpt dpt on dpt.id = a.depot_id
WHERE a.states>0
GROUP BY a.id,a.depot_id,a.cr_date;

--两年未消费数量,
WITH sub AS 
(
 SELECT vipuser_id,sure_date,a.depot_id,ROW_NUMBER()OVER(PARTITION BY a.vipuser_id ORDER BY a.sure_date DESC) AS xuhao
 FROM u_retail(NOLOCK) AS a
 )
INSERT INTO #temp1 (vipuser_id,depot_id,lwnums,cr_date)
SELECT a.id,a.depot_id,COUNT(1) lwnums,sub.sure_date
FROM sub 
INNER JOIN vip_user AS a (NOLOCK) ON sub.vipuser_id=a.id
inner join #dpt dpt on dpt.id = a.depot_id
WHERE sub.xuhao = 1 AND sub.sure_date < DATEADD(YEAR,-2,@begdate)
GROUP BY a.id,a.depot_id,sub.sure_date;

--总卡数量,
INSERT INTO #temp1 (vipuser_id,depot_id,znums,cr_date)
SELECT a.id,a.depot_id,COUNT(1) znums,a.cr_date
FROM dbo.vip_user a
inner join #dpt dpt on dpt.id = a.depot_id
GROUP BY a.id,a.depot_id,a.cr_date;
");
                // Exactly "按店铺汇总" groups by depot code and name; every other value falls through
                // to the depot-type grouping.
                if (p.Get("filter_gtype").Value == "按店铺汇总")
                {
                    // {0} receives the period columns built above. The six totals count distinct
                    // members whose counter is positive, and ROW_NUMBER numbers the depots in
                    // depotid, s_name order as xuhao.
                    sqlParam.AppendLine(string.Format(@"
SELECT
    ROW_NUMBER() OVER (ORDER BY dpt.depotid,dpt.s_name) xuhao
  , dpt.depotid
  , dpt.s_name as depotname
  {0}
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.fznums,0)>0  THEN
                    main.vipuser_id--发展数量
           END)
       ),0) AS fznums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.xfnums,0)>0  THEN
                    main.vipuser_id--消费数量
           END)
       ),0) AS xfnums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.sxnums,0)>0  THEN
                    main.vipuser_id--失效数量
           END)
       ),0) AS sxnums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.xcnums,0)>0  THEN
                    main.vipuser_id--现存数量
           END)
       ),0) AS xcnums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.lwnums,0)>0  THEN
                    main.vipuser_id--两年未消费数量
           END)
       ),0) AS lwnums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.znums,0)>0  THEN
                    main.vipuser_id--总数量
           END)
       ),0) AS znums
INTO @@temptable
FROM #temp1 main
INNER JOIN dbo.b_depot dpt ON main.depot_id=dpt.id
GROUP BY 
    dpt.depotid
  , dpt.s_name
;
",strBuider.ToString()));
                }
                else
                {
                    // The join to view_dptype on d_type regroups the same #temp1 rows by d_type
                    // and typename. A member is counted once per type, and depots whose d_type has
                    // no row in view_dptype drop out.
                    sqlParam.AppendLine(string.Format(@"
SELECT
    ROW_NUMBER() OVER (ORDER BY dty.d_type,dty.typename) xuhao
  ,dty.d_type
  ,dty.typename
  {0}
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.fznums,0)>0  THEN
                    main.vipuser_id--发展数量
           END)
       ),0) AS fznums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.xfnums,0)>0  THEN
                    main.vipuser_id--消费数量
           END)
       ),0) AS xfnums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.sxnums,0)>0  THEN
                    main.vipuser_id--失效数量
           END)
       ),0) AS sxnums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.xcnums,0)>0  THEN
                    main.vipuser_id--现存数量
           END)
       ),0) AS xcnums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.lwnums,0)>0  THEN
                    main.vipuser_id--两年未消费数量
           END)
       ),0) AS lwnums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.znums,0)>0  THEN
                    main.vipuser_id--总数量
           END)
       ),0) AS znums
INTO @@temptable
FROM #temp1 main
INNER JOIN dbo.b_depot dpt ON main.depot_id=dpt.id
inner join view_dptype dty on dpt.d_type=dty.d_type
GROUP BY 
dty.d_type,
dty.typename;

", strBuider.ToString()));
                }
            }
            else
            {
                // These are the same six inserts plus an inner join to vip_type on viptype_id and
                // the @dtype match. A member without a matching vip_type row is left out of every
                // metric, including the all-member znums.
                sqlParam.AppendLine(
@"
--发展数量,
INSERT INTO #temp1 (vipuser_id,depot_id,fznums,cr_date)
SELECT a.id,a.depot_id,COUNT(1) fznums,a.cr_date
FROM dbo.vip_user a
inner join #dpt dpt on dpt.id = a.depot_id
inner join vip_type AS b (NOLOCK) ON b.id = a.viptype_id
WHERE a.cr_date BETWEEN @begdate AND @enddate
and (b.code + ' ' + b.name) = @dtype
GROUP BY a.id,a.depot_id,a.cr_date;

--消费数量,
INSERT INTO #temp1 (vipuser_id,depot_id,xfnums,cr_date)
SELECT vipuser.id,vipuser.depot_id,COUNT(retail.id) xfnums,retail.sure_date
FROM vip_user AS vipuser (NOLOCK)
INNER JOIN u_retail AS retail (NOLOCK) ON retail.vipuser_id = vipuser.id
INNER JOIN u_retailsub sub (NOLOCK) ON sub.code = retail.id
inner join #dpt dpt on dpt.id = vipuser.depot_id
inner join vip_type AS b (NOLOCK) ON b.id = vipuser.viptype_id
WHERE retail.sure > 0 and retail.sure_date BETWEEN @begdate AND @enddate
and (b.code + ' ' + b.name) = @dtype
GROUP BY vipuser.id,vipuser.depot_id,retail.sure_date


--失效数量,
INSERT INTO #temp1 (vipuser_id,depot_id,sxnums,cr_date)
SELECT a.id,a.depot_id,COUNT(1) sxnums,a.cr_date
FROM dbo.vip_user a
inner join #dpt dpt on dpt.id = a.depot_id
inner join vip_type AS b (NOLOCK) ON b.id = a.viptype_id
WHERE a.states<0
and (b.code + ' ' + b.name) = @dtype
GROUP BY a.id,a.depot_id,a.cr_date;

--现存数量,
INSERT INTO #temp1 (vipuser_id,depot_id,xcnums,cr_date)
SELECT a.id,a.depot_id,COUNT(1) xcnums,a.cr_date
FROM dbo.vip_user a
inner join #dpt dpt on dpt.id = a.depot_id
inner join vip_type AS b (NOLOCK) ON b.id = a.viptype_id
WHERE a.states>0
and (b.code + ' ' + b.name) = @dtype
GROUP BY a.id,a.depot_id,a.cr_date;

--两年未消费数量,
WITH sub AS 
(
 SELECT vipuser_id,sure_date,a.depot_id,ROW_NUMBER()OVER(PARTITION BY a.vipuser_id ORDER BY a.sure_date DESC) AS xuhao
 FROM u_retail(NOLOCK) AS a
 )
INSERT INTO #temp1 (vipuser_id,depot_id,lwnums,cr_date)
SELECT a.id,a.depot_id,COUNT(1) lwnums,sub.sure_date
FROM sub 
INNER JOIN vip_user AS a (NOLOCK) ON sub.vipuser_id=a.id
inner join #dpt dpt on dpt.id = a.depot_id
inner join vip_type AS b (NOLOCK) ON b.id = a.viptype_id
WHERE sub.xuhao = 1 AND sub.sure_date < DATEADD(YEAR,-2,@begdate)
and (b.code + ' ' + b.name) = @dtype
GROUP BY a.id,a.depot_id,sub.sure_date;

--总卡数量,
INSERT INTO #temp1 (vipuser_id,depot_id,znums,cr_date)
SELECT a.id,a.depot_id,COUNT(1) znums,a.cr_date
FROM dbo.vip_user a
inner join #dpt dpt on dpt.id = a.depot_id
inner join vip_type AS b (NOLOCK) ON b.id = a.viptype_id
where (b.code + ' ' + b.name) = @dtype
GROUP BY a.id,a.depot_id,a.cr_date;");
                // Makes the same grouping choice as the unfiltered branch, applied to the
                // type-filtered #temp1.
                if (p.Get("filter_gtype").Value == "按店铺汇总")
                {
                    sqlParam.Append(string.Format(@"
SELECT
    ROW_NUMBER() OVER (ORDER BY dpt.depotid,dpt.s_name) xuhao
  , dpt.depotid
  , dpt.s_name as depotname
  {0}
,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.fznums,0)>0  THEN
                    main.vipuser_id--发展数量
           END)
       ),0) AS fznums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.xfnums,0)>0  THEN
                    main.vipuser_id--消费数量
           END)
       ),0) AS xfnums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.sxnums,0)>0  THEN
                    main.vipuser_id--失效数量
           END)
       ),0) AS sxnums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.xcnums,0)>0  THEN
                    main.vipuser_id--现存数量
           END)
       ),0) AS xcnums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.lwnums,0)>0  THEN
                    main.vipuser_id--两年未消费数量
           END)
       ),0) AS lwnums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.znums,0)>0  THEN
                    main.vipuser_id--总数量
           END)
       ),0) AS znums
INTO @@temptable
FROM #temp1 main
INNER JOIN dbo.b_depot dpt ON main.depot_id=dpt.id
GROUP BY 
    dpt.depotid
  , dpt.s_name
;
", strBuider.ToString()));
                }
                else
                {
                    sqlParam.Append(string.Format(@"
SELECT
    ROW_NUMBER() OVER (ORDER BY dty.d_type,dty.typename) xuhao
  ,dty.d_type
  ,dty.typename
  {0}
,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.fznums,0)>0  THEN
                    main.vipuser_id--发展数量
           END)
       ),0) AS fznums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.xfnums,0)>0  THEN
                    main.vipuser_id--消费数量
           END)
       ),0) AS xfnums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.sxnums,0)>0  THEN
                    main.vipuser_id--失效数量
           END)
       ),0) AS sxnums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.xcnums,0)>0  THEN
                    main.vipuser_id--现存数量
           END)
       ),0) AS xcnums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.lwnums,0)>0  THEN
                    main.vipuser_id--两年未消费数量
           END)
       ),0) AS lwnums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.znums,0)>0  THEN
                    main.vipuser_id--总数量
           END)
       ),0) AS znums
INTO @@temptable
FROM #temp1 main
INNER JOIN dbo.b_depot dpt ON main.depot_id=dpt.id
inner join view_dptype dty on dpt.d_type=dty.d_type
GROUP BY 
dty.d_type,
dty.typename;
", strBuider.ToString()));
                }

            }
            // All three parameters are bound whichever branch ran; @dtype is referenced only by
            // the filtered inserts. @begdate also sets the two-year cutoff for lwnums. The date
            // range restricts only fz and xf, so sx, xc and zn cover members of any date.
            sqlParam.Execute(new
            {
                begdate = p.Get("filter_begdate").Value,
                enddate = p.Get("filter_enddate").Value,
                dtype = p.Get("filter_dtype").Value
            });
            // The caller gets a table name, not data, and reads the summary through it.
            return sqlParam.TableName;
        }

        public string GetRepot1(DbReport db, CloudParamEntity p, DbArray day)
        {
            SqlBuilderEntity sqlParam = new SqlBuilderEntity(db);
            // As in GetRepot, this runs before the #temp1 inserts that join #dpt.
            sqlParam.AddPowerDepot(p);
            System.Text.StringBuilder strBuider = new System.Text.StringBuilder();
            // The loop variable is named month but walks the day rows. Each day adds two columns,
            // so a range of n calendar days adds 2n columns before the six totals.
            foreach (var month in day)
            {
                strBuider.AppendLine(string.Format(@"
  , NULLIF(COUNT(   DISTINCT (CASE
               WHEN main.cr_date BETWEEN '{0}' AND '{1}' 
               AND ISNULL(main.fznums,0)>0
               THEN
                   main.vipuser_id --发展数量
           END)
       ),0) [fz{2}]
  , NULLIF(COUNT(  DISTINCT (CASE
               WHEN main.cr_date BETWEEN '{3}' AND '{4}'
               AND ISNULL(main.xfnums,0)>0
               THEN main.vipuser_id --消费数量
           END)
       ),0) [xf{5}]
", month.GetString("begdate"), month.GetString("enddate"), month.GetString("day"), month.GetString("begdate"), month.GetString("enddate"), month.GetString("day")));
            }
            // #temp1 is recreated on every call, so rows from an earlier run in the same session
            // cannot be counted again.
            sqlParam.AppendLine(
                @"IF object_id ('tempdb..#temp1') <> 0 DROP TABLE #temp1;
                            CREATE TABLE #temp1(
                                depot_id bigint,
                                vipuser_id bigint, 
                                fznums int,
                                xfnums int,
                                sxnums int,
                                xcnums int,
                                lwnums int,
                                znums int,
                                cr_date datetime
                            );");
            if (p.Get("filter_dtype").Value == "不限")
            {
                // These are the same six metric inserts as GetRepot's unfiltered branch; only the
                // period columns in {0} differ.
                sqlParam.AppendLine(
@"
--发展数量,
INSERT INTO #temp1 (vipuser_id,depot_id,fznums,cr_date)
SELECT a.id,a.depot_id,COUNT(1) fznums,a.cr_date
FROM dbo.vip_user a
inner join #dpt dpt on dpt.id = a.depot_id
WHERE a.cr_date BETWEEN @begdate AND @enddate
GROUP BY a.id,a.depot_id,a.cr_date;

--消费数量,
INSERT INTO #temp1 (vipuser_id,depot_id,xfnums,cr_date)
SELECT vipuser.id,vipuser.depot_id,COUNT(retail.id) xfnums,retail.sure_date
FROM vip_user AS vipuser (NOLOCK)
INNER JOIN u_retail AS retail (NOLOCK) ON retail.vipuser_id = vipuser.id
INNER JOIN u_retailsub sub (NOLOCK) ON sub.code = retail.id
inner join #dpt dpt on dpt.id = vipuser.depot_id
WHERE retail.sure > 0 and retail.sure_date BETWEEN @begdate AND @enddate
GROUP BY vipuser.id,vipuser.depot_id,retail.sure_date

--失效数量,
INSERT INTO #temp1 (vipuser_id,depot_id,sxnums,cr_date)
SELECT a.id,a.depot_id,COUNT(1) sxnums,a.cr_date
FROM dbo.vip_user a
inner join #dpt dpt on dpt.id = a.depot_id
WHERE a.states<0
GROUP BY a.id,a.depot_id,a.cr_date;

--现存数量,
INSERT INTO #temp1 (vipuser_id,depot_id,xcnums,cr_date)
SELECT a.id,a.depot_id,COUNT(1) xcnums,a.cr_date
FROM dbo.vip_user a
inner join #dpt dpt on dpt.id = a.depot_id
WHERE a.states>0
GROUP BY a.id,a.depot_id,a.cr_date;

--两年未消费数量,
WITH sub AS 
(
 SELECT vipuser_id,sure_date,a.depot_id,ROW_NUMBER()OVER(PARTITION BY a.vipuser_id ORDER BY a.sure_date DESC) AS xuhao
 FROM u_retail(NOLOCK) AS a
 )
INSERT INTO #temp1 (vipuser_id,depot_id,lwnums,cr_date)
SELECT a.id,a.depot_id,COUNT(1) lwnums,sub.sure_date
FROM sub 
INNER JOIN vip_user AS a (NOLOCK) ON sub.vipuser_id=a.id
inner join #dpt dpt on dpt.id = a.depot_id
WHERE sub.xuhao = 1 AND sub.sure_date < DATEADD(YEAR,-2,@begdate)
GROUP BY a.id,a.depot_id,sub.sure_date;

--总卡数量,
INSERT INTO #temp1 (vipuser_id,depot_id,znums,cr_date)
SELECT a.id,a.depot_id,COUNT(1) znums,a.cr_date
FROM dbo.vip_user a
inner join #dpt dpt on dpt.id = a.depot_id
GROUP BY a.id,a.depot_id,a.cr_date;
");
                // Only this value and "按店铺类型汇总" produce a summary in this method.
                if (p.Get("filter_gtype").Value == "按店铺汇总")
                {
                    sqlParam.AppendLine(string.Format(@"
SELECT
    ROW_NUMBER() OVER (ORDER BY dpt.depotid,dpt.s_name) xuhao
  , dpt.depotid
  , dpt.s_name as depotname
  {0}
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.fznums,0)>0  THEN
                    main.vipuser_id--发展数量
           END)
       ),0) AS fznums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.xfnums,0)>0  THEN
                    main.vipuser_id--消费数量
           END)
       ),0) AS xfnums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.sxnums,0)>0  THEN
                    main.vipuser_id--失效数量
           END)
       ),0) AS sxnums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.xcnums,0)>0  THEN
                    main.vipuser_id--现存数量
           END)
       ),0) AS xcnums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.lwnums,0)>0  THEN
                    main.vipuser_id--两年未消费数量
           END)
       ),0) AS lwnums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.znums,0)>0  THEN
                    main.vipuser_id--总数量
           END)
       ),0) AS znums
INTO @@temptable
FROM #temp1 main
INNER JOIN dbo.b_depot dpt ON main.depot_id=dpt.id
GROUP BY 
    dpt.depotid
  , dpt.s_name
;
", strBuider.ToString()));
                }
                else if (p.Get("filter_gtype").Value == "按店铺类型汇总")
                {
                    // Depots whose d_type has no row in view_dptype are left out of this grouping
                    // because the join is inner.
                    sqlParam.AppendLine(string.Format(@"
SELECT
    ROW_NUMBER() OVER (ORDER BY dty.d_type,dty.typename) xuhao
   ,dty.d_type,
   dty.typename
  {0}
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.fznums,0)>0  THEN
                    main.vipuser_id--发展数量
           END)
       ),0) AS fznums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.xfnums,0)>0  THEN
                    main.vipuser_id--消费数量
           END)
       ),0) AS xfnums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.sxnums,0)>0  THEN
                    main.vipuser_id--失效数量
           END)
       ),0) AS sxnums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.xcnums,0)>0  THEN
                    main.vipuser_id--现存数量
           END)
       ),0) AS xcnums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.lwnums,0)>0  THEN
                    main.vipuser_id--两年未消费数量
           END)
       ),0) AS lwnums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.znums,0)>0  THEN
                    main.vipuser_id--总数量
           END)
       ),0) AS znums
INTO @@temptable
FROM #temp1 main
INNER JOIN dbo.b_depot dpt ON main.depot_id=dpt.id
inner join view_dptype dty on dpt.d_type=dty.d_type
GROUP BY 
dty.d_type,
dty.typename;
", strBuider.ToString()));
                }
            }
            else
            {
                // These are the type-filtered inserts, as in GetRepot. @dtype has to equal a
                // vip_type code, one space and the name.
                sqlParam.AppendLine(
@"
--发展数量,
INSERT INTO #temp1 (vipuser_id,depot_id,fznums,cr_date)
SELECT a.id,a.depot_id,COUNT(1) fznums,a.cr_date
FROM dbo.vip_user a
inner join #dpt dpt on dpt.id = a.depot_id
inner join vip_type AS b (NOLOCK) ON b.id = a.viptype_id
WHERE a.cr_date BETWEEN @begdate AND @enddate
and (b.code + ' ' + b.name) = @dtype
GROUP BY a.id,a.depot_id,a.cr_date;

--消费数量,
INSERT INTO #temp1 (vipuser_id,depot_id,xfnums,cr_date)
SELECT vipuser.id,vipuser.depot_id,COUNT(retail.id) xfnums,retail.sure_date
FROM vip_user AS vipuser (NOLOCK)
INNER JOIN u_retail AS retail (NOLOCK) ON retail.vipuser_id = vipuser.id
INNER JOIN u_retailsub sub (NOLOCK) ON sub.code = retail.id
inner join #dpt dpt on dpt.id = vipuser.depot_id
inner join vip_type AS b (NOLOCK) ON b.id = vipuser.viptype_id
WHERE retail.sure > 0 and retail.sure_date BETWEEN @begdate AND @enddate
and (b.code + ' ' + b.name) = @dtype
GROUP BY vipuser.id,vipuser.depot_id,retail.sure_date


--失效数量,
INSERT INTO #temp1 (vipuser_id,depot_id,sxnums,cr_date)
SELECT a.id,a.depot_id,COUNT(1) sxnums,a.cr_date
FROM dbo.vip_user a
inner join #dpt dpt on dpt.id = a.depot_id
inner join vip_type AS b (NOLOCK) ON b.id = a.viptype_id
WHERE a.states<0
and (b.code + ' ' + b.name) = @dtype
GROUP BY a.id,a.depot_id,a.cr_date;

--现存数量,
INSERT INTO #temp1 (vipuser_id,depot_id,xcnums,cr_date)
SELECT a.id,a.depot_id,COUNT(1) xcnums,a.cr_date
FROM dbo.vip_user a
inner join #dpt dpt on dpt.id = a.depot_id
inner join vip_type AS b (NOLOCK) ON b.id = a.viptype_id
WHERE a.states>0
and (b.code + ' ' + b.name) = @dtype
GROUP BY a.id,a.depot_id,a.cr_date;

--两年未消费数量,
WITH sub AS 
(
 SELECT vipuser_id,sure_date,a.depot_id,ROW_NUMBER()OVER(PARTITION BY a.vipuser_id ORDER BY a.sure_date DESC) AS xuhao
 FROM u_retail(NOLOCK) AS a
 )
INSERT INTO #temp1 (vipuser_id,depot_id,lwnums,cr_date)
SELECT a.id,a.depot_id,COUNT(1) lwnums,sub.sure_date
FROM sub 
INNER JOIN vip_user AS a (NOLOCK) ON sub.vipuser_id=a.id
inner join #dpt dpt on dpt.id = a.depot_id
inner join vip_type AS b (NOLOCK) ON b.id = a.viptype_id
WHERE sub.xuhao = 1 AND sub.sure_date < DATEADD(YEAR,-2,@begdate)
and (b.code + ' ' + b.name) = @dtype
GROUP BY a.id,a.depot_id,sub.sure_date;

--总卡数量,
INSERT INTO #temp1 (vipuser_id,depot_id,znums,cr_date)
SELECT a.id,a.depot_id,COUNT(1) znums,a.cr_date
FROM dbo.vip_user a
inner join #dpt dpt on dpt.id = a.depot_id
inner join vip_type AS b (NOLOCK) ON b.id = a.viptype_id
where (b.code + ' ' + b.name) = @dtype
GROUP BY a.id,a.depot_id,a.cr_date;");
                // The grouping choice repeats the unfiltered branch over the type-filtered rows.
                if (p.Get("filter_gtype").Value == "按店铺汇总")
                {
                    sqlParam.AppendLine(string.Format(@"
SELECT
    ROW_NUMBER() OVER (ORDER BY dpt.depotid,dpt.s_name) xuhao
  , dpt.depotid
  , dpt.s_name as depotname
  {0}
,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.fznums,0)>0  THEN
                    main.vipuser_id--发展数量
           END)
       ),0) AS fznums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.xfnums,0)>0  THEN
                    main.vipuser_id--消费数量
           END)
       ),0) AS xfnums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.sxnums,0)>0  THEN
                    main.vipuser_id--失效数量
           END)
       ),0) AS sxnums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.xcnums,0)>0  THEN
                    main.vipuser_id--现存数量
           END)
       ),0) AS xcnums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.lwnums,0)>0  THEN
                    main.vipuser_id--两年未消费数量
           END)
       ),0) AS lwnums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.znums,0)>0  THEN
                    main.vipuser_id--总数量
           END)
       ),0) AS znums
INTO @@temptable
FROM #temp1 main
INNER JOIN dbo.b_depot dpt ON main.depot_id=dpt.id
GROUP BY 
    dpt.depotid
  , dpt.s_name
;
", strBuider.ToString()));
                }
                else if (p.Get("filter_gtype").Value == "按店铺类型汇总")
                {
                    sqlParam.AppendLine(string.Format(@"
SELECT
    ROW_NUMBER() OVER (ORDER BY dty.d_type,dty.typename) xuhao
  ,dty.d_type
  ,dty.typename
  {0}
,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.fznums,0)>0  THEN
                    main.vipuser_id--发展数量
           END)
       ),0) AS fznums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.xfnums,0)>0  THEN
                    main.vipuser_id--消费数量
           END)
       ),0) AS xfnums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.sxnums,0)>0  THEN
                    main.vipuser_id--失效数量
           END)
       ),0) AS sxnums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.xcnums,0)>0  THEN
                    main.vipuser_id--现存数量
           END)
       ),0) AS xcnums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.lwnums,0)>0  THEN
                    main.vipuser_id--两年未消费数量
           END)
       ),0) AS lwnums
  ,NULLIF(COUNT( DISTINCT (CASE
               WHEN ISNULL(main.znums,0)>0  THEN
                    main.vipuser_id--总数量
           END)
       ),0) AS znums
INTO @@temptable
FROM #temp1 main
INNER JOIN dbo.b_depot dpt ON main.depot_id=dpt.id
inner join view_dptype dty on dpt.d_type=dty.d_type
GROUP BY 
dty.d_type,
dty.typename;
", strBuider.ToString()));
                }
            }
            // The parameters are bound as in GetRepot; the day bounds in the column list are
            // literals, not parameters.
            sqlParam.Execute(new
            {
                begdate = p.Get("filter_begdate").Value,
                enddate = p.Get("filter_enddate").Value,
                dtype = p.Get("filter_dtype").Value
            });
            // Returns the builder's table name, as GetRepot does.
            return sqlParam.TableName;
        }

    }
}
