/*
 * Builds and runs SQL Server batches through SqlBuilderEntity to produce a retail achievement
 * report. GetMonth splits the filter date range into one row per calendar month. GetRepot and
 * GetRepot1 take a DbArray read through the same "months" column and turn each month into
 * sales-target columns. GetRepot1 gathers today's, cumulative and same-period sales per depot and
 * brand code into #temp1, per-depot targets into #temp2 and depot counts into #temp3. It then
 * aggregates per st_take/st_commissioner pair with ratios, writes the result to @@temptable and
 * returns the builder's TableName.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using System.Data;

namespace RENVAREX.NewCustomReport.DataAccess
{
    /// <summary>
    /// Each method creates its own SqlBuilderEntity over the given DbReport, so no state is held
    /// between calls.
    /// </summary>
    public class DARetailAchievementsRepot
    {
        /// <summary>
        /// 取得月份
        /// </summary>
        public DbArray GetMonth(DbReport db,CloudParamEntity param,string tablename)
        {
            // Returns one row per calendar month of the filter range, each with begdate, enddate
            // and a "months" label.
            SqlBuilderEntity sqlbuilder = new SqlBuilderEntity(db);
            // The same tablename goes into all seven placeholders, and the tempdb check expects a
            // temp-table name. The loop runs @t from 0 to DATEDIFF(MONTH). For example, a range
            // from mid-March to mid-May gives @months = 2 and three rows: March from @begdate to
            // its month end, all of April, and May from its first day to @enddate. Month ends are
            // the next month's first instant minus 3 ms, which is the last datetime tick of the
            // day. Style 120 cut to varchar(7) gives a yyyy-MM label.
            sqlbuilder.Append(string.Format(@"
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
            // Both dates come from the filter_begdate and filter_enddate params. The rows come
            // back ordered by the identity id, which is insertion order and therefore month order.
            return sqlbuilder.Query(new
            {
                begdater = param.Get("filter_begdate").Value,
                enddater = param.Get("filter_enddate").Value
            });
        }
        /// <summary>
        /// 店铺负责人销售业绩报表
        /// </summary>
        public string GetRepot(DbReport db, CloudParamEntity param, string tablename, DbArray months)
        {
            // Sales in this method are keyed by st_take and st_commissioner from b_depot, where
            // GetRepot1 keys them by depot_id.
            SqlBuilderEntity sqlbuilder = new SqlBuilderEntity(db);
            // Collects one jc/zq pair of SUM columns per month for the #temp2 target query.
            StringBuilder sqlbase = new StringBuilder();
            // Runs ahead of the SQL text below, every query of which joins #dpt to limit depots.
            sqlbuilder.AddPowerDepot(param);
            // Each INSERT fills only its own pair of columns and leaves the rest NULL. The rows
            // are meant to be added together later with SUM, which skips NULLs. Suffix 1 columns
            // hold brand code '1' and suffix 3 columns hold code '3'. The "rx" rows compare
            // sure_date as yyyy-mm-dd against GETDATE(), so they count today's sales whatever the
            // filter is. "lx" uses @begdate..@enddate and "tqlx" uses the same-period pair.
            sqlbuilder.Append(@"
if object_id('tempdb..#temp1') <> 0 drop table #temp1;
if object_id('tempdb..#temp2') <> 0 drop table #temp2;
if object_id('tempdb..#temp3') <> 0 drop table #temp3;
CREATE TABLE #temp1
(
    depot_id BIGINT,
    st_take varchar(50),
    st_commissioner varchar(50),
	rx_snums1 numeric(18, 6),
	rx_snums3 numeric(18, 6),
	rx_fcanums1 numeric(18, 6),
	rx_fcanums3 numeric(18, 6),
    lx_snums1 numeric(18, 6),
	lx_snums3 numeric(18, 6),
	lx_fcanums1 numeric(18, 6),
	lx_fcanums3 numeric(18, 6),
	tqlx_snums1 numeric(18, 6),
	tqlx_snums3 numeric(18, 6),
	tqlx_fcanums1 numeric(18, 6),
	tqlx_fcanums3 numeric(18, 6)
)
--日销(EITIE)
INSERT INTO #temp1(st_take,st_commissioner,rx_snums1,rx_fcanums1)
SELECT f.st_take,f.st_commissioner,SUM(b.s_price * b.nums) AS rx_snums1,SUM(b.nums * b.fcalcprice) AS rx_fcanums1
FROM dbo.u_retail a (NOLOCK) 
INNER JOIN dbo.u_retailsub b (NOLOCK) ON a.id=b.code
INNER JOIN dbo.b_clothing c (NOLOCK) ON b.clothing_id=c.id
INNER JOIN dbo.b_style d(NOLOCK) ON c.style_id=d.id
INNER JOIN dbo.view_brand e (NOLOCK) ON d.brand_id=e.id
inner join #dpt dpt on dpt.id = a.depot_id
inner join dbo.b_depot f on f.id = a.depot_id
WHERE CONVERT(varchar(10),a.sure_date,120)=CONVERT(varchar(10),GETDATE(),120) AND e.code='1'
GROUP BY f.st_take,f.st_commissioner,e.name

--日销(VIMAGE)
INSERT INTO #temp1(st_take,st_commissioner,rx_snums3,rx_fcanums3)
SELECT f.st_take,f.st_commissioner,SUM(b.s_price * b.nums) AS rx_snums3,SUM(b.nums * b.fcalcprice) AS rx_fcanums3
FROM dbo.u_retail a (NOLOCK) 
INNER JOIN dbo.u_retailsub b (NOLOCK) ON a.id=b.code
INNER JOIN dbo.b_clothing c (NOLOCK) ON b.clothing_id=c.id
INNER JOIN dbo.b_style d(NOLOCK) ON c.style_id=d.id
INNER JOIN dbo.view_brand e (NOLOCK) ON d.brand_id=e.id
inner join #dpt dpt on dpt.id = a.depot_id
inner join dbo.b_depot f on f.id = a.depot_id
WHERE CONVERT(varchar(10),a.sure_date,120)=CONVERT(varchar(10),GETDATE(),120) AND e.code='3'
GROUP BY f.st_take,f.st_commissioner,e.name

--累销(EITIE)
INSERT INTO #temp1(st_take,st_commissioner,lx_snums1,lx_fcanums1)
SELECT f.st_take,f.st_commissioner,SUM(b.s_price * b.nums) AS lx_snums1,SUM(b.nums * b.fcalcprice) AS lx_fcanums1
FROM dbo.u_retail a (NOLOCK) 
INNER JOIN dbo.u_retailsub b (NOLOCK) ON a.id=b.code
INNER JOIN dbo.b_clothing c (NOLOCK) ON b.clothing_id=c.id
INNER JOIN dbo.b_style d(NOLOCK) ON c.style_id=d.id
INNER JOIN dbo.view_brand e (NOLOCK) ON d.brand_id=e.id
inner join #dpt dpt on dpt.id = a.depot_id
inner join dbo.b_depot f on f.id = a.depot_id
WHERE a.sure_date BETWEEN @begdate AND @enddate AND e.code='1'
GROUP BY f.st_take,f.st_commissioner,e.name

--累销(VIMAGE)
INSERT INTO #temp1(st_take,st_commissioner,lx_snums3,lx_fcanums3)
SELECT f.st_take,f.st_commissioner,SUM(b.s_price * b.nums) AS lx_snums3,SUM(b.nums * b.fcalcprice) AS lx_fcanums3
FROM dbo.u_retail a (NOLOCK) 
INNER JOIN dbo.u_retailsub b (NOLOCK) ON a.id=b.code
INNER JOIN dbo.b_clothing c (NOLOCK) ON b.clothing_id=c.id
INNER JOIN dbo.b_style d(NOLOCK) ON c.style_id=d.id
INNER JOIN dbo.view_brand e (NOLOCK) ON d.brand_id=e.id
inner join #dpt dpt on dpt.id = a.depot_id
inner join dbo.b_depot f on f.id = a.depot_id
WHERE a.sure_date BETWEEN @begdate AND @enddate AND e.code='3'
GROUP BY f.st_take,f.st_commissioner,e.name

--同期累销(EITIE)
INSERT INTO #temp1(st_take,st_commissioner,tqlx_snums1,tqlx_fcanums1)
SELECT f.st_take,f.st_commissioner,SUM(b.s_price * b.nums) AS tqlx_snums1,SUM(b.nums * b.fcalcprice) AS tqlx_fcanums1
FROM dbo.u_retail a (NOLOCK) 
INNER JOIN dbo.u_retailsub b (NOLOCK) ON a.id=b.code
INNER JOIN dbo.b_clothing c (NOLOCK) ON b.clothing_id=c.id
INNER JOIN dbo.b_style d(NOLOCK) ON c.style_id=d.id
INNER JOIN dbo.view_brand e (NOLOCK) ON d.brand_id=e.id
inner join #dpt dpt on dpt.id = a.depot_id
inner join dbo.b_depot f on f.id = a.depot_id
WHERE a.sure_date BETWEEN @begdatetq AND @enddatetq AND e.code='1'
GROUP BY f.st_take,f.st_commissioner,e.name

--同期累销(VIMAGE)
INSERT INTO #temp1(st_take,st_commissioner,tqlx_snums3,tqlx_fcanums3)
SELECT f.st_take,f.st_commissioner,SUM(b.s_price * b.nums) AS tqlx_snums3,SUM(b.nums * b.fcalcprice) AS tqlx_fcanums3
FROM dbo.u_retail a (NOLOCK) 
INNER JOIN dbo.u_retailsub b (NOLOCK) ON a.id=b.code
INNER JOIN dbo.b_clothing c (NOLOCK) ON b.clothing_id=c.id
INNER JOIN dbo.b_style d(NOLOCK) ON c.style_id=d.id
INNER JOIN dbo.view_brand e (NOLOCK) ON d.brand_id=e.id
inner join #dpt dpt on dpt.id = a.depot_id
inner join dbo.b_depot f on f.id = a.depot_id
WHERE a.sure_date BETWEEN @begdatetq AND @enddatetq AND e.code='3'
GROUP BY f.st_take,f.st_commissioner,e.name
");
            // Each month adds a jc and a zq column.
            foreach (DbObject month in months)
            {
                // The target column name is "base" or "over" plus the last character of the month
                // label, so a label ending in "-03" reads base3 and over3. The alias keeps the
                // full label, for example [jc<label>].
                sqlbase.AppendLine(string.Format(@"
--销售目标
,SUM({0}) as [jc{1}]
,SUM({2}) as [zq{3}]
", "base" + month.GetString("months").Substring(month.GetString("months").Length-1), month.GetString("months"), "over" + month.GetString("months").Substring(month.GetString("months").Length - 1), month.GetString("months")));
            }
            // Targets are grouped per depot and set_year, with no year filter, so a depot can
            // yield one row per year stored.
            sqlbuilder.Append(string.Format(@"
SELECT a.depot_id
{0}
into  #temp2
FROM dbo.s_targetset a
inner join #dpt dpt on dpt.id = a.depot_id
WHERE tar_type IN ('爱特爱','纬漫纪')
GROUP BY a.depot_id,a.set_year
",sqlbase.ToString()));

                // Numbers the rows and groups the joined #temp1/#temp2 data by depot into #tempall
                // before the copy into @@temptable.
                sqlbuilder.Append(@"
select 
row_number() over(order by b.depotid asc) as xuhao,
b.s_name + b.st_take,
SUM(retail_nums) AS retail_nums,
SUM(retail_money) AS retail_money,
MAX(comment) AS comment,
SUM(ljretail_nums) AS ljretail_nums,
SUM(ljretail_money) AS ljretail_money,
SUM(fs_nums) AS fs_nums,
SUM(ds_nums) AS ds_nums,
SUM(kqs_nums) AS kqs_nums,
SUM(th_nums) AS th_nums,
SUM(df_nums) AS df_nums,
SUM(kqf_nums) AS kqf_nums,
SUM(pc_nums) AS pc_nums,
SUM(qm_nums) AS qm_nums
into #tempall
from #temp1 a 
INNER JOIN b_depot dpt on a.depot_id=dpt.id
INNER JOIN #temp2 b on a.depot_id=b.depot_id
LEFT JOIN #temp3 c on dpt.st_commissioner=c.st_commissioner
GROUP BY a.depot_id;

select * into @@temptable from #tmpall
");

                // Passes the four filter values from param under their filter_ names.
                sqlbuilder.Execute(new
                {
                    filter_begdate = param.Get("filter_begdate").Value,
                    filter_enddate = param.Get("filter_enddate").Value,
                    filter_begdatetq = param.Get("filter_begdatetq").Value,
                    filter_enddatetq = param.Get("filter_enddatetq").Value
                });
            // The caller receives the builder's TableName.
            return sqlbuilder.TableName;
        }

        /// <summary>
        /// year is matched against s_targetset.set_year, so only that year's targets count. The
        /// months rows choose which monthly target columns are summed.
        /// </summary>
        public string GetRepot1(DbReport db, CloudParamEntity param, string tablename, DbArray months,string year)
        {
            SqlBuilderEntity sqlbuilder = new SqlBuilderEntity(db);
            // Holds the per-month SUM(base?)/SUM(over?) columns selected into #temp2.
            StringBuilder sqlbase = new StringBuilder();
            // Holds the matching SUM([jc..])/SUM([zq..]) columns that re-total #temp2 per manager
            // pair in the final query.
            StringBuilder sqlbase0 = new StringBuilder();
            // Holds "ISNULL(SUM([baseN]), 0) +" terms that add up to basenums.
            StringBuilder sqlfinallF = new StringBuilder();
            // Holds the same kind of terms over the over columns, which add up to overnums.
            StringBuilder sqlfinallS = new StringBuilder();
            
            // Must come before the SQL below, which joins #dpt in every sales and target query.
            sqlbuilder.AddPowerDepot(param);
            // Rows are sparse: each INSERT below fills one window/brand pair of columns per
            // depot_id. The main subquery later folds them into one row per depot.
            sqlbuilder.Append(@"
if object_id('tempdb..#temp1') <> 0 drop table #temp1;
if object_id('tempdb..#temp2') <> 0 drop table #temp2;
if object_id('tempdb..#temp3') <> 0 drop table #temp3;
CREATE TABLE #temp1
(
    depot_id BIGINT,
	rx_snums1 numeric(18, 6),
	rx_snums3 numeric(18, 6),
	rx_fcanums1 numeric(18, 6),
	rx_fcanums3 numeric(18, 6),
    lx_snums1 numeric(18, 6),
	lx_snums3 numeric(18, 6),
	lx_fcanums1 numeric(18, 6),
	lx_fcanums3 numeric(18, 6),
	tqlx_snums1 numeric(18, 6),
	tqlx_snums3 numeric(18, 6),
	tqlx_fcanums1 numeric(18, 6),
	tqlx_fcanums3 numeric(18, 6)
)");
            // #temp3 counts depots with states > 0 per st_take/st_commissioner pair. The b_looksub
            // joins feed only its ORDER BY. In the six sales inserts, snums is s_price × nums and
            // fcanums is nums × fcalcprice. Grouping by e.name can give several rows per depot
            // when several brands share a code; the later re-SUM by depot_id merges them.
            sqlbuilder.Append(@"
--负责人，专员分区，店数
SELECT st_take,st_commissioner,COUNT(*) AS depot_count
INTO #temp3
FROM dbo.b_depot a
INNER JOIN #dpt dpt ON a.id=dpt.id
LEFT JOIN dbo.b_looksub b ON a.st_commissioner=b.name AND b.code = '2010'
LEFT JOIN b_looksub c ON a.st_take = c.name AND c.code  ='2013'
WHERE a.states>0
GROUP BY a.st_take,a.st_commissioner
ORDER BY a.st_take,MAX(c.showorder),MAX(b.showorder),MAX(b.code),a.st_commissioner

--日销(EITIE)
INSERT INTO #temp1(depot_id,rx_snums1,rx_fcanums1)
SELECT a.depot_id,SUM(b.s_price * b.nums) AS rx_snums1,SUM(b.nums * b.fcalcprice) AS rx_fcanums1
FROM dbo.u_retail a (NOLOCK) 
INNER JOIN dbo.u_retailsub b (NOLOCK) ON a.id=b.code
INNER JOIN dbo.b_clothing c (NOLOCK) ON b.clothing_id=c.id
INNER JOIN dbo.b_style d(NOLOCK) ON c.style_id=d.id
INNER JOIN dbo.view_brand e (NOLOCK) ON d.brand_id=e.id
inner join #dpt dpt on dpt.id = a.depot_id
WHERE CONVERT(varchar(10),a.sure_date,120)=CONVERT(varchar(10),GETDATE(),120) AND e.code='1'
GROUP BY a.depot_id,e.name

--日销(VIMAGE)
INSERT INTO #temp1(depot_id,rx_snums3,rx_fcanums3)
SELECT a.depot_id,SUM(b.s_price * b.nums) AS rx_snums3,SUM(b.nums * b.fcalcprice) AS rx_fcanums3
FROM dbo.u_retail a (NOLOCK) 
INNER JOIN dbo.u_retailsub b (NOLOCK) ON a.id=b.code
INNER JOIN dbo.b_clothing c (NOLOCK) ON b.clothing_id=c.id
INNER JOIN dbo.b_style d(NOLOCK) ON c.style_id=d.id
INNER JOIN dbo.view_brand e (NOLOCK) ON d.brand_id=e.id
inner join #dpt dpt on dpt.id = a.depot_id
WHERE CONVERT(varchar(10),a.sure_date,120)=CONVERT(varchar(10),GETDATE(),120) AND e.code='3'
GROUP BY a.depot_id,e.name

--累销(EITIE)
INSERT INTO #temp1(depot_id,lx_snums1,lx_fcanums1)
SELECT a.depot_id,SUM(b.s_price * b.nums) AS lx_snums1,SUM(b.nums * b.fcalcprice) AS lx_fcanums1
FROM dbo.u_retail a (NOLOCK) 
INNER JOIN dbo.u_retailsub b (NOLOCK) ON a.id=b.code
INNER JOIN dbo.b_clothing c (NOLOCK) ON b.clothing_id=c.id
INNER JOIN dbo.b_style d(NOLOCK) ON c.style_id=d.id
INNER JOIN dbo.view_brand e (NOLOCK) ON d.brand_id=e.id
inner join #dpt dpt on dpt.id = a.depot_id
WHERE a.sure_date BETWEEN @begdate AND @enddate AND e.code='1'
GROUP BY a.depot_id,e.name

--累销(VIMAGE)
INSERT INTO #temp1(depot_id,lx_snums3,lx_fcanums3)
SELECT a.depot_id,SUM(b.s_price * b.nums) AS lx_snums3,SUM(b.nums * b.fcalcprice) AS lx_fcanums3
FROM dbo.u_retail a (NOLOCK) 
INNER JOIN dbo.u_retailsub b (NOLOCK) ON a.id=b.code
INNER JOIN dbo.b_clothing c (NOLOCK) ON b.clothing_id=c.id
INNER JOIN dbo.b_style d(NOLOCK) ON c.style_id=d.id
INNER JOIN dbo.view_brand e (NOLOCK) ON d.brand_id=e.id
inner join #dpt dpt on dpt.id = a.depot_id
WHERE a.sure_date BETWEEN @begdate AND @enddate AND e.code='3'
GROUP BY a.depot_id,e.name

--同期累销(EITIE)
INSERT INTO #temp1(depot_id,tqlx_snums1,tqlx_fcanums1)
SELECT a.depot_id,SUM(b.s_price * b.nums) AS tqlx_snums1,SUM(b.nums * b.fcalcprice) AS tqlx_fcanums1
FROM dbo.u_retail a (NOLOCK) 
INNER JOIN dbo.u_retailsub b (NOLOCK) ON a.id=b.code
INNER JOIN dbo.b_clothing c (NOLOCK) ON b.clothing_id=c.id
INNER JOIN dbo.b_style d(NOLOCK) ON c.style_id=d.id
INNER JOIN dbo.view_brand e (NOLOCK) ON d.brand_id=e.id
inner join #dpt dpt on dpt.id = a.depot_id
WHERE a.sure_date BETWEEN @begdatetq AND @enddatetq AND e.code='1'
GROUP BY a.depot_id,e.name

--同期累销(VIMAGE)
INSERT INTO #temp1(depot_id,tqlx_snums3,tqlx_fcanums3)
SELECT a.depot_id,SUM(b.s_price * b.nums) AS tqlx_snums3,SUM(b.nums * b.fcalcprice) AS tqlx_fcanums3
FROM dbo.u_retail a (NOLOCK) 
INNER JOIN dbo.u_retailsub b (NOLOCK) ON a.id=b.code
INNER JOIN dbo.b_clothing c (NOLOCK) ON b.clothing_id=c.id
INNER JOIN dbo.b_style d(NOLOCK) ON c.style_id=d.id
INNER JOIN dbo.view_brand e (NOLOCK) ON d.brand_id=e.id
inner join #dpt dpt on dpt.id = a.depot_id
WHERE a.sure_date BETWEEN @begdatetq AND @enddatetq AND e.code='3'
GROUP BY a.depot_id,e.name
");
            // Opens the #temp2 select. The pieces appended below must arrive in this order:
            // basenums, overnums, the per-month columns, then INTO/FROM.
            sqlbuilder.Append(@"
SELECT a.depot_id ");
            foreach (DbObject month in months)
            {
                // The month "-03" maps to base3/over3 as in GetRepot. Each piece starts with a
                // comma, so the pieces can be chained after overnums.
                sqlbase.AppendLine(string.Format(@"
--销售目标
,SUM({0}) [jc{1}]
,SUM({2}) [zq{3}] 
", "base" + month.GetString("months").Substring(month.GetString("months").Length - 1), month.GetString("months"), "over" + month.GetString("months").Substring(month.GetString("months").Length - 1), month.GetString("months")));
                // Re-sums the #temp2 columns by their full-label aliases so that each manager pair
                // gets its monthly totals.
                sqlbase0.AppendLine(string.Format(@"
--销售目标
,SUM([jc{0}]) [jc{1}]
,SUM([zq{2}]) [zq{3}]
", month.GetString("months"), month.GetString("months"), month.GetString("months"), month.GetString("months")));
            }
            sqlbuilder.Append(" ,(");
            foreach (DbObject month in months)
            {
                sqlfinallF.Append(string.Format(" ISNULL(SUM([{0}]), 0) +", "base" + month.GetString("months").Substring(month.GetString("months").Length - 1)));
            } 
            foreach (DbObject month in months)
            {
                sqlfinallS.Append(string.Format(" ISNULL(SUM([{0}]), 0) +", "over" + month.GetString("months").Substring(month.GetString("months").Length - 1)));
            }
            // Substring drops the final '+'. With no months the expression becomes "(0 ) as
            // basenums", which keeps the column present so the final query can still refer to it.
            sqlbuilder.Append(string.Format("{0} ) as basenums", months.Count<1?"0":sqlfinallF.ToString().Substring(0, sqlfinallF.ToString().Length - 1)));
            sqlbuilder.Append(" ,(");

            // Targets are limited to the EITIE and VIMAGE types, to those with an active b_looksub
            // entry under code '1035', and to @year. The result is one row per depot_id with
            // basenums, overnums and the monthly jc/zq columns.
            sqlbuilder.Append(string.Format(@"{0} ) as overnums
{1}
into  #temp2
FROM dbo.s_targetset a
inner join #dpt dpt on dpt.id = a.depot_id
INNER JOIN b_looksub b ON a.tar_type=b.name AND b.code='1035' AND b.states=1
WHERE tar_type IN ('EITIE','VIMAGE') and a.set_year=@year
GROUP BY a.depot_id
",months.Count<1?"0":sqlfinallS.ToString().Substring(0, sqlfinallS.ToString().Length - 1),sqlbase.ToString()));

            // The main subquery gives one row per depot that has any sales row in #temp1, so
            // depots with targets but no sales in any window are left out. Depots are then grouped
            // into st_take/st_commissioner pairs. MAX(t3.depot_count) works because #temp3 has one
            // row per pair. The "hj" columns add the two brand codes. NULLIF(...,0) turns zero
            // totals into NULL, and every CASE checks for a zero divisor first. For example,
            // cumulative sales of 120000 over 4 depots give monthavg 30000, and lx_snums1 110
            // against tqlx_snums1 100 gives tqzc1 1.1.
            sqlbuilder.Append(string.Format(@"
select 
row_number() over(order by a.st_take,a.st_commissioner asc) as xuhao,
a.st_take,a.st_commissioner,MAX(t3.depot_count) AS depot_count,
SUM(rx_snums1) AS rx_snums1,
SUM(rx_snums3) AS rx_snums3,
NULLIF(ISNULL(SUM(rx_snums1),0) + ISNULL(SUM(rx_snums3),0),0) as rx_snumshj,
SUM(rx_fcanums1) AS rx_fcanums1,
SUM(rx_fcanums3) AS rx_fcanums3,
NULLIF(ISNULL(SUM(rx_fcanums1),0) + ISNULL(SUM(rx_fcanums3),0),0) as rx_fcanumshj,

SUM(lx_snums1) AS lx_snums1,
SUM(lx_snums3) AS lx_snums3,
NULLIF(ISNULL(SUM(lx_snums1),0) + ISNULL(SUM(lx_snums3),0),0) as lx_snumshj,
SUM(lx_fcanums1) AS lx_fcanums1,
SUM(lx_fcanums3) AS lx_fcanums3,
NULLIF(ISNULL(SUM(lx_fcanums1),0) + ISNULL(SUM(lx_fcanums3),0),0) as lx_fcanumshj,

NULLIF(CASE WHEN ISNULL(MAX(t3.depot_count),0)=0 THEN 0 ELSE (ISNULL(SUM(lx_snums1),0) + ISNULL(SUM(lx_snums3),0))/MAX(t3.depot_count) END,0) AS monthavg,
NULLIF(CASE WHEN ISNULL(SUM(t2.basenums),0)=0 THEN 0 ELSE (ISNULL(SUM(lx_snums1),0) + ISNULL(SUM(lx_snums3),0))/SUM(t2.basenums) END,0) as basedc,
NULLIF(CASE WHEN ISNULL(SUM(t2.overnums),0)=0 THEN 0 ELSE (ISNULL(SUM(lx_snums1),0) + ISNULL(SUM(lx_snums3),0))/SUM(t2.overnums) END,0) as overdc,
NULLIF(CASE WHEN ISNULL(SUM(tqlx_snums1),0)=0 THEN 0 ELSE SUM(lx_snums1) /SUM(tqlx_snums1) END,0) AS tqzc1,
NULLIF(CASE WHEN ISNULL(SUM(tqlx_snums3),0)=0 THEN 0 ELSE SUM(lx_snums3) /SUM(tqlx_snums3) END,0) AS tqzc3,

NULLIF(CASE WHEN ISNULL(MAX(t3.depot_count),0)=0 THEN 0 ELSE (ISNULL(SUM(lx_fcanums1),0) + ISNULL(SUM(lx_fcanums3),0))/MAX(t3.depot_count) END,0) AS monthavgsx,
NULLIF(CASE WHEN ISNULL(SUM(t2.basenums),0)=0 THEN 0 ELSE (ISNULL(SUM(lx_fcanums1),0) + ISNULL(SUM(lx_fcanums3),0))/SUM(t2.basenums) END,0) as basedcsx,
NULLIF(CASE WHEN ISNULL(SUM(t2.overnums),0)=0 THEN 0 ELSE (ISNULL(SUM(lx_fcanums1),0) + ISNULL(SUM(lx_fcanums3),0))/SUM(t2.overnums) END,0) as overdcsx,
NULLIF(CASE WHEN ISNULL(SUM(tqlx_fcanums1),0)=0 THEN 0 ELSE SUM(lx_fcanums1) /SUM(tqlx_fcanums1) END,0) AS tqzc1sx,
NULLIF(CASE WHEN ISNULL(SUM(tqlx_fcanums3),0)=0 THEN 0 ELSE SUM(lx_fcanums3) /SUM(tqlx_fcanums3) END,0) AS tqzc3sx,

SUM(tqlx_snums1) AS tqlx_snums1,
SUM(tqlx_snums3) AS tqlx_snums3,
NULLIF(ISNULL(SUM(tqlx_snums1),0) + ISNULL(SUM(tqlx_snums3),0),0) as tqlx_snumshj,
SUM(tqlx_fcanums1) AS tqlx_fcanums1,
SUM(tqlx_fcanums3) AS tqlx_fcanums3,
NULLIF(ISNULL(SUM(tqlx_fcanums1),0) + ISNULL(SUM(tqlx_fcanums3),0),0) as tqlx_fcanumshj
{0}
into #tempall
from (select depot_id,SUM(rx_snums1) rx_snums1,SUM(rx_snums3) rx_snums3,SUM(rx_fcanums1) rx_fcanums1,SUM(rx_fcanums3) rx_fcanums3,
SUM(lx_snums1) lx_snums1,SUM(lx_snums3) lx_snums3,SUM(lx_fcanums1) lx_fcanums1,SUM(lx_fcanums3) lx_fcanums3,
SUM(tqlx_snums1) tqlx_snums1,SUM(tqlx_snums3) tqlx_snums3,SUM(tqlx_fcanums1) tqlx_fcanums1,SUM(tqlx_fcanums3) tqlx_fcanums3
from #temp1 group by depot_id) main
INNER JOIN b_depot a on main.depot_id=a.id
LEFT JOIN #temp3 t3 ON a.st_commissioner=t3.st_commissioner and a.st_take=t3.st_take
LEFT JOIN #temp2 t2 on main.depot_id=t2.depot_id
GROUP BY a.st_take,a.st_commissioner

select * into @@temptable from #tempall
", sqlbase0.ToString()
)
);
            // Only the same-period dates get time-of-day padding, so both end days are covered by
            // BETWEEN. The filter_begdatetq and filter_enddatetq values are therefore expected as
            // date-only strings. begdate and enddate are passed unchanged.
            sqlbuilder.Execute(new
            {
                begdate = param.Get("filter_begdate").Value,
                enddate = param.Get("filter_enddate").Value,
                begdatetq = param.Get("filter_begdatetq").Value+" 00:00:00.000",
                enddatetq = param.Get("filter_enddatetq").Value+" 23:59:59.888",
                year=year
            });
            // The caller reads the report from the builder's TableName.
            return sqlbuilder.TableName;
        }
    }
}
