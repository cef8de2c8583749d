/*
 * Builds a monthly sales and margin report by shop. GetMonth splits the filter_begdate to
 * filter_enddate range into one row per calendar month and returns those rows. GetRepot and
 * GetRepot1 take rows of that shape (begdate, enddate, months) and write one group of conditional
 * SUM columns per month, followed by totals for the whole range. Both report methods first copy
 * confirmed retail lines (sure > 0) in the range into tablename. They then group those lines by
 * shop into the builder's result table and return its name. GetRepot reports sales, cost, margin
 * and margin rate, while GetRepot1 reports quantity, sales and tag value.
 */
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using System.Data.SqlClient;

namespace RENVAREX.NewCustomReport.DataAccess
{
    /// <summary>
    /// 综合毛利分析
    /// </summary>
    public class DAComGrossAnalysis
    {
        /// <summary>
        /// 获取月份
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="tablename"></param>
        /// <returns></returns>
        public DbArray GetMonth(DbReport db, CloudParamEntity param, string tablename)
        {
            // No permission calls are made here, because this step reads no business tables, only
            // the two filter dates.
            SqlBuilderEntity cmd = new SqlBuilderEntity(db);
            // Builds one row per calendar month from the begin to the end date. The first row
            // starts at the exact begin date, the last ends at the exact end date, and the middle
            // rows cover whole months. Example: 2023-01-15 to 2023-03-10 gives three rows: 01-15
            // to 01-31 23:59:59.997, 03-01 to 03-01's month end... rather 02-01 to 02-28
            // 23:59:59.997, and 03-01 to 03-10.
            cmd.Append($@"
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
            // The filter dates are converted to DATETIME by the DECLARE. The returned rows carry
            // id, begdate, enddate and months, where months is a yyyy-MM label from convert style
            // 120; this is the shape GetRepot and GetRepot1 read through GetString.
            return cmd.Query(new
            {
                begdater = param.Get("filter_begdate").Value,
                enddater = param.Get("filter_enddate").Value
            });
        }
        /// <summary>
        /// 获取月份报表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="tablename"></param>
        /// <returns></returns>
        public string GetRepot(DbReport db, CloudParamEntity param, string tablename,DbArray months)
        {
            // Each month's bounds are spliced into the SQL as quoted literals from the months
            // rows, while the detail rows are still limited by the filter dates, so a month's
            // columns only sum lines inside both ranges.
            SqlBuilderEntity cmd = new SqlBuilderEntity(db);
            // The SQL joins #dpt and #sty but never creates them; these builder calls come first,
            // before any query text is appended, and those joins limit rows to the shops and
            // styles the tables list.
            cmd.AddPowerDepot(param);
            cmd.AddPowerStyle(param);
            // If months is empty, the StringBuilder stays empty and the grouped select has only
            // the shop columns and the four totals.
            StringBuilder monthColumns = new StringBuilder();
            // Names are bracketed because the month label contains a hyphen, as in xs2023-02. Each
            // month yields four columns, so twelve months add 48.
            foreach (DbObject month in months)
            {
                // Every month row adds four columns, sales, cost, margin and margin rate, each
                // suffixed with the yyyy-MM label, so the column set depends on the months passed
                // in.
                monthColumns.AppendLine($@"
  , SUM(   CASE
               WHEN main.sure_date BETWEEN '{month.GetString("begdate")}' AND '{month.GetString("enddate")}' THEN
                   CONVERT(decimal(18,2),main.fcalcsums) --实销
           END
       ) [xs{month.GetString("months")}]
  , SUM(   CASE
               WHEN main.sure_date BETWEEN '{month.GetString("begdate")}' AND '{month.GetString("enddate")}' THEN
                   CONVERT(decimal(18,2),(main.nums * main.j_cost))  --成本
           END
       ) [cb{month.GetString("months")}]
  , SUM(   CASE
               WHEN main.sure_date BETWEEN '{month.GetString("begdate")}' AND '{month.GetString("enddate")}' THEN
                   CONVERT(decimal(18,2),(main.fcalcsums -  main.nums * main.j_cost)) --毛利
           END
       ) [ml{month.GetString("months")}]");
                // The margin rate is margin divided by sales times 100, with 0 when that month's
                // sales sum to 0. Example: sales 200 and cost 150 give 25.00.
                monthColumns.AppendLine($@"
  , CAST(CASE
             WHEN SUM(   CASE
                             WHEN main.sure_date BETWEEN '{month.GetString("begdate")}' AND '{month.GetString("enddate")}' THEN
                                 main.fcalcsums
                         END
                     ) = 0 THEN
                 0
             ELSE
                 SUM(   CASE
                            WHEN main.sure_date BETWEEN '{month.GetString("begdate")}' AND '{month.GetString("enddate")}' THEN
                                main.fcalcsums -  main.nums * main.j_cost
                        END
                    ) / SUM(   CASE
                                   WHEN main.sure_date BETWEEN '{month.GetString("begdate")}' AND '{month.GetString("enddate")}' THEN
                                       main.fcalcsums
                               END
                           )
         END * 100 AS NUMERIC(18, 2)) [mll{month.GetString("months")}]
");
            }
            // Cost is computed as line quantity times the style's current j_cost, not a cost
            // recorded on the sale.
            cmd.Append($@"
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
    SELECT
	    depot.depotid depot_code
      , depot.s_name depot_name
	  , depot.st_depotclassify depot_cla
	  , depot.st_commissioner depot_com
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
    where main.sure > 0
          AND main.sure_date BETWEEN @begdate AND @enddate
) AS main
;
SELECT
    ROW_NUMBER() OVER (ORDER BY main.depot_code) xuhao
  , main.depot_code
  , main.depot_name
  , main.depot_cla
  , main.depot_com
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
        main.depot_code
       , main.depot_name
       , main.depot_cla
	   , main.depot_com
ORDER BY main.depot_code
;
");
            // SELECT INTO creates tablename, so no table of that name may exist at this point. The
            // grouped result goes into @@temptable, with one row per shop numbered by depot_code.
            // Example: sales 150 on 3 units at j_cost 40 give totalcb 120, totalml 30 and totalmll
            // 20.00.
            cmd.Execute(new
            {
                begdater = param.Get("filter_begdate").Value,
                enddater = param.Get("filter_enddate").Value
            });
            // Returns the builder's table name, not tablename, which holds only the ungrouped
            // retail lines.
            return cmd.TableName;
        }
        /// <summary>
        /// 获取月份报表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="tablename"></param>
        /// <returns></returns>
        public string GetRepot1(DbReport db, CloudParamEntity param, string tablename, DbArray months)
        {
            // Uses the same detail step as GetRepot, but adds the line's x_price so that tag value
            // can be summed; the final select has no cost or margin columns.
            SqlBuilderEntity cmd = new SqlBuilderEntity(db);
            // As in GetRepot, #dpt and #sty come from these calls, made before any SQL text is
            // appended.
            cmd.AddPowerDepot(param);
            cmd.AddPowerStyle(param);
            // Each month adds three bracketed columns. An empty months array leaves only the shop
            // columns and the three totals.
            StringBuilder monthColumns = new StringBuilder();
            foreach (DbObject month in months)
            {
                // For each month this adds quantity, sales and tag value, that is quantity times
                // x_price, labelled sl, xs and dp plus the month.
                monthColumns.AppendLine($@"
  , SUM(   CASE
               WHEN main.sure_date BETWEEN '{month.GetString("begdate")}' AND '{month.GetString("enddate")}' THEN
                   main.nums --销售数量
           END
       ) [sl{month.GetString("months")}]
  , SUM(   CASE
               WHEN main.sure_date BETWEEN '{month.GetString("begdate")}' AND '{month.GetString("enddate")}' THEN
                   CONVERT(decimal(18,2),main.fcalcsums) --实销
           END
       ) [xs{month.GetString("months")}]
  , SUM(   CASE
               WHEN main.sure_date BETWEEN '{month.GetString("begdate")}' AND '{month.GetString("enddate")}' THEN
                   main.nums * main.x_price --现价（吊牌）
           END
       ) [dp{month.GetString("months")}]
");
            }
            // Tag value per line is nums times the line's own x_price, not the style's. Example: 2
            // units at x_price 99 add 198 to dp and to totaldp.
            cmd.Append($@"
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
    SELECT
	    depot.depotid depot_code
      , depot.s_name depot_name
	  , depot.st_depotclassify depot_cla
	  , depot.st_commissioner depot_com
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
    where main.sure > 0
          AND main.sure_date BETWEEN @begdate AND @enddate
) AS main
;
SELECT
    ROW_NUMBER() OVER (ORDER BY main.depot_code) xuhao
  , main.depot_code
  , main.depot_name
  , main.depot_cla
  , main.depot_com
  {monthColumns.ToString()}
  ,SUM(main.nums) AS totalsl
  ,SUM(main.fcalcsums) AS totalxs
  ,SUM(main.nums * main.x_price) AS totaldp
  --,'' AS totalcb
  --,'' AS totalml
  --,'' AS totalmll
INTO @@temptable
FROM {tablename} main
GROUP BY 
         main.depot_code
       , main.depot_name
       , main.depot_cla
	   , main.depot_com
ORDER BY main.depot_code
;
");
            // Totals cover the full filter range whatever months holds, so totalsl equals the sum
            // of the sl columns only when the month rows cover that whole range.
            cmd.Execute(new
            {
                begdater = param.Get("filter_begdate").Value,
                enddater = param.Get("filter_enddate").Value
            });
            // The caller reads the grouped rows by this name; tablename keeps the detail lines.
            return cmd.TableName;
        }
    }
}
