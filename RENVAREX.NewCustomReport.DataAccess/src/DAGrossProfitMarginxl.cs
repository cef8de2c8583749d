/*
 * Produces a retail margin report split by month. GetMonth divides the filter_begdate to
 * filter_enddate range into calendar-month slices, stores them in tablename and returns them.
 * GetRepot or GetRepot1 takes those rows as months and emits a set of SUM(CASE) columns per slice,
 * named with the slice's yyyy-mm label. Both report methods first copy confirmed retail lines of
 * permitted depots and styles into a detail table named by their own tablename argument. They then
 * group those lines by brand name, year, month and st_xl into the result table whose name they
 * return.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System.Linq;
using System.Text;

namespace RENVAREX.NewCustomReport.DataAccess
{
    /// <summary>
    /// 分月零售商品毛利率统计
    /// </summary>
    public class DAGrossProfitMarginxl
    {

        /// <summary>
        /// 获取时间跨度月份
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public DbArray GetMonth(DbReport db, CloudParamEntity param,string tablename)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // @months counts the month boundaries crossed, and the loop writes @months + 1 rows,
            // one per month touched. For a range from the 15th of one month to the 10th two months
            // later, @months is 2. Row 0 runs from the start to its month's end, row 1 covers the
            // middle month, and row 2 runs from the first of the last month to the end. A month's
            // end is the next month's start minus 3 ms, the last DATETIME value before midnight.
            // Style 120 cut to 7 characters yields the yyyy-mm label. If the end precedes the
            // start, the table stays empty.
            sql.Append($@"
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
IF OBJECT_ID('tempdb..{tablename}') <> 0
    DROP TABLE {tablename}
    ;
CREATE TABLE {tablename}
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
                INSERT INTO {tablename}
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
                     INSERT INTO {tablename}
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
                     INSERT INTO {tablename}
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
FROM {tablename}
ORDER BY id
;
");
            // The two filter values are bound as @begdater and @enddater. The rows come back in id
            // order, which is month order because the loop inserts them chronologically.
            return sql.Query(new {
                begdater= param.Get("filter_begdate").Value,
                enddater= param.Get("filter_enddate").Value
            });
            
        }

        /// <summary>
        /// 分月零售商品毛利率统计dg11001-1
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetRepot(DbReport db, CloudParamEntity param,string tablename, DbArray months)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // The detail query inner-joins #dpt and #sty, so these calls must run before the SQL
            // that uses them.
            sql.AddPowerDepot(param);
            sql.AddPowerStyle(param);           
            // Collects per-month column fragments, each starting with a comma so they follow st_xl
            // in the final select.
            StringBuilder monthColumns = new StringBuilder();
            //计算sql
            foreach (DbObject o in months)
            {
                // For each slice, sales, cost and margin are summed only over lines whose
                // sure_date lies between the slice's begdate and enddate; cost is nums times
                // j_cost. The labels need square brackets because yyyy-mm contains a hyphen. The
                // bounds are pasted in as quoted strings from GetString, so they must be in a form
                // SQL Server converts back to DATETIME.
                monthColumns.AppendLine($@"
  , SUM(   CASE
               WHEN main.sure_date BETWEEN '{o.GetString("begdate")}' AND '{o.GetString("enddate")}' THEN
                   CONVERT(decimal(18,2),main.fcalcsums) --实销
           END
       ) [xs{o.GetString("months")}]
  , SUM(   CASE
               WHEN main.sure_date BETWEEN '{o.GetString("begdate")}' AND '{o.GetString("enddate")}' THEN
                   CONVERT(decimal(18,2),(main.nums * main.j_cost))  --成本
           END
       ) [cb{o.GetString("months")}]
  , SUM(   CASE
               WHEN main.sure_date BETWEEN '{o.GetString("begdate")}' AND '{o.GetString("enddate")}' THEN
                   CONVERT(decimal(18,2),(main.fcalcsums -  main.nums * main.j_cost)) --毛利
           END
       ) [ml{o.GetString("months")}]");
                // The slice's margin percent is margin divided by sales, times 100, cast to two
                // decimals. Sales 200 and cost 150 give 50 / 200 * 100 = 25.00. Sales that sum to
                // exactly 0 give 0 instead of a division error.
                monthColumns.AppendLine($@"
  , CAST(CASE
             WHEN SUM(   CASE
                             WHEN main.sure_date BETWEEN '{o.GetString("begdate")}' AND '{o.GetString("enddate")}' THEN
                                 main.fcalcsums
                         END
                     ) = 0 THEN
                 0
             ELSE
                 SUM(   CASE
                            WHEN main.sure_date BETWEEN '{o.GetString("begdate")}' AND '{o.GetString("enddate")}' THEN
                                main.fcalcsums -  main.nums * main.j_cost
                        END
                    ) / SUM(   CASE
                                   WHEN main.sure_date BETWEEN '{o.GetString("begdate")}' AND '{o.GetString("enddate")}' THEN
                                       main.fcalcsums
                               END
                           )
         END * 100 AS NUMERIC(18, 2)) [mll{o.GetString("months")}]
");
            }

            // SELECT INTO creates tablename, so no table of that name may already exist in the
            // session. Rows are confirmed lines (sure > 0) within the date range whose brand has a
            // b_looksub row with code '1000'. Cost comes from the style's j_cost, not from the
            // line.
            sql.Append($@"
DECLARE
    @begdate DATETIME = @begdater
  , @enddate DATETIME = @enddater
;
SELECT
    *
INTO
    {tablename}
FROM
(
    select
	    lok.name AS lookname
	  , style.st_year
	  , style.st_month
	  , style.st_xl
	  , mainsub.nums
	  , mainsub.fcalcsums
	  , style.j_cost
      , main.sure_date
    from u_retail main (NOLOCK)
    inner join u_retailsub mainsub (NOLOCK) on mainsub.code = main.id
    inner join #dpt dpt on dpt.id = main.depot_id
    inner join b_depot depot on depot.id = main.depot_id
    inner join b_clothing sku on sku.id = mainsub.clothing_id
    inner join #sty sty on sty.id = sku.style_id
	inner join dbo.b_style style on style.id = sku.style_id
	inner join dbo.b_looksub lok on style.brand_id = lok.id AND lok.code='1000'
    where main.sure > 0
          AND main.sure_date BETWEEN @begdate AND @enddate
) AS main
;
SELECT
    ROW_NUMBER() OVER (ORDER BY main.st_year,main.st_month) xuhao
  , main.lookname
  , main.st_year
  , main.st_month
  , main.st_xl
  {monthColumns.ToString()}
  ,SUM(main.fcalcsums) AS totalxs
  ,SUM(main.nums * main.j_cost) AS totalcb
  ,SUM(main.fcalcsums) -  SUM(main.nums * main.j_cost) AS totalml
  ,CAST(CASE WHEN SUM( main.fcalcsums)=0  THEN 0 ELSE
(SUM( main.fcalcsums) -  SUM(main.nums * main.j_cost)) / SUM(main.fcalcsums)
END * 100 AS NUMERIC(18, 2)) AS totalmll
INTO @@temptable
FROM {tablename} main
GROUP BY 
    main.lookname
  , main.st_year
  , main.st_month
  , main.st_xl
;
");
            //获得数据
            sql.Execute(new
            {
                begdater=param.Get("filter_begdate").Value,
                enddater=param.Get("filter_enddate").Value
            });
            // Rows in the returned table are grouped by brand name, year, month and st_xl, and
            // xuhao is ordered by year and month.
            return sql.TableName;
        }

          /// <summary>
          /// 分月零售商品毛利率统计dg11001-1
          /// </summary>
          /// <param name="db"></param>
          /// <param name="param"></param>
          /// <returns></returns>
        public string GetRepot1(DbReport db, CloudParamEntity param, string tablename, DbArray months)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.AddPowerDepot(param);
            sql.AddPowerStyle(param);           
            StringBuilder monthColumns = new StringBuilder();
            //计算sql
            foreach (DbObject o in months)
            {
                // Each slice gets two columns: actual sales, and nums times the line's x_price.
                // They are named xs and dp followed by the slice label.
                monthColumns.AppendLine($@"
  , SUM(   CASE
               WHEN main.sure_date BETWEEN '{o.GetString("begdate")}' AND '{o.GetString("enddate")}' THEN
                   CONVERT(decimal(18,2),main.fcalcsums) --实销
           END
       ) [xs{o.GetString("months")}]
  , SUM(   CASE
               WHEN main.sure_date BETWEEN '{o.GetString("begdate")}' AND '{o.GetString("enddate")}' THEN
                   main.nums * main.x_price --现价（吊牌）
           END
       ) [dp{o.GetString("months")}]
");              
            }

            // Uses the same detail selection as GetRepot, with the line's x_price added. Here
            // xuhao is ordered by brand name first, then by year and month.
            sql.Append($@"
DECLARE
    @begdate DATETIME = @begdater
  , @enddate DATETIME = @enddater
;
SELECT
    *
INTO
    {tablename}
FROM
(
    select
	    lok.name AS lookname
	  , style.st_year
	  , style.st_month
	  , style.st_xl
	  , mainsub.nums
	  , mainsub.fcalcsums
	  , mainsub.x_price
	  , style.j_cost
      , main.sure_date
    from u_retail main (NOLOCK)
    inner join u_retailsub mainsub (NOLOCK) on mainsub.code = main.id
    inner join #dpt dpt on dpt.id = main.depot_id
    inner join b_depot depot on depot.id = main.depot_id
    inner join b_clothing sku on sku.id = mainsub.clothing_id
    inner join #sty sty on sty.id = sku.style_id
	inner join dbo.b_style style on style.id = sku.style_id
	inner join dbo.b_looksub lok on style.brand_id = lok.id AND lok.code='1000'
    where main.sure > 0
          AND main.sure_date BETWEEN @begdate AND @enddate
) AS main
;
SELECT
    ROW_NUMBER() OVER (ORDER BY main.lookname,main.st_year,main.st_month) xuhao
  , main.lookname
  , main.st_year
  , main.st_month
  , main.st_xl
  {monthColumns.ToString()}
  ,SUM(main.fcalcsums) AS totalxs
  ,SUM(main.nums * main.x_price) AS totaldp
INTO @@temptable
FROM {tablename} main
GROUP BY 
    main.lookname
  , main.st_year
  , main.st_month
  , main.st_xl
;
");
            //获得数据
            sql.Execute(new
            {
                begdater=param.Get("filter_begdate").Value,
                enddater=param.Get("filter_enddate").Value
            });
            return sql.TableName;
        }
    }
}
