/*
 * Builds and runs the SQL for a retail sales statistics report, either grouped by the style's
 * st_bd field or broken out per style and colour with one quantity column per size. Both report
 * methods read confirmed retail lines (u_retail joined to u_retailsub with sure > 0) inside a date
 * window, restricted through #sty and a caller-supplied depot condition. They load #tempsub with
 * one row of grand totals and #tempxstj with the matching lines, aggregate those into @@temptable,
 * and return the builder's TableName. For a Staff user whose depot setting P1021 is positive, the
 * window start becomes the later of filter_begdate and the end date minus P1021 + 1 days. Getparms
 * supplies that setting, and EscapeSqlValue doubles quotes in values placed inside SQL string
 * literals.
 */
using System;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using System.Data;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// 销售统计表
    /// </summary>
    public partial class DASaleStatisticsReport
    {
        /// <summary>
        /// Produces one row per st_bd value of b_style, with average prices, summed quantities and
        /// amounts, and each group's share of the window totals. depot_id is not quoted: it is
        /// inserted verbatim into the WHERE clauses between other AND conditions, so it must be
        /// empty or a fragment that continues that chain. The settings, by contrast, are read for
        /// param.Depot_Id. Returns the builder's table name after executing, not the rows
        /// themselves.
        /// </summary>
        public string QueryByBD(DbReport db, string depot_id, CloudParamEntity param)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // Both permission helpers run on the builder before any report SQL is appended, so
            // anything they place in builder.Sql comes ahead of the statements below.
            builder.AddPowerDepot(param);
            builder.AddPowerStyle(param);
            //获取参数设置
            DbObject dbobject = JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));

            // The filter values stay strings and are never parsed in C#. They are quote-escaped
            // because they end up inside '...' literals, where SQL Server converts them to
            // datetime.
            string begdate = EscapeSqlValue(param.Get("filter_begdate").Value);
            string enddate = EscapeSqlValue(param.Get("filter_enddate").Value);
            // Only when P1021 is positive and the user is Staff does the window start get computed
            // in SQL. Otherwise filter_begdate is used as given. A zero, negative or missing P1021
            // therefore always gives the plain window.
            if (dbobject.GetInt32("P1021") > 0 && param.UserType == EnumUserType.Staff)
            {
                // @begdate is the later of begdate and enddate minus (P1021 + 1) days. Example
                // with P1021 = 6: if begdate is day 1 and enddate day 30, DATEADD gives day 23 and
                // DATEDIFF(day 1, day 23) = 22, which is not negative, so the start is day 23. If
                // begdate is day 25, the difference is -2 and day 25 is kept. Placeholders {0},{3}
                // take begdate; {1},{4} take P1021 + 1; {2},{5},{7},{11} take enddate; {6},{8}
                // take depot_id.
                string strwhere = string.Format(@"
declare @begdate datetime
set @begdate=case when DATEDIFF(day, '{0}' ,DATEADD(DAY,-{1},'{2}'))<0 then '{3}' else  DATEADD(DAY,-{4},'{5}') end

IF OBJECT_ID('tempdb..#tempxstj') <> 0
                                    DROP TABLE #tempxstj;
    
                                IF OBJECT_ID('tempdb..#tempsub') <> 0
                                    DROP TABLE #tempsub;

                                SELECT  SUM(rsub.nums) subnums ,
                                        SUM(rsub.nums * rsub.s_price) subamts ,
                                        SUM(rsub.fcalcsums) subfcalcamts
                                INTO    #tempsub
                                FROM    dbo.u_retail r (NOLOCK) ,
                                        dbo.u_retailsub rsub (NOLOCK) ,
                                        dbo.b_clothing clt (NOLOCK) ,
                                        #sty sty
                                WHERE   r.id = rsub.code
                                        AND rsub.clothing_id = clt.id
                                        AND clt.style_id = sty.id
                                          {6}
                                        AND r.sure > 0
                                        AND r.sure_date BETWEEN @begdate AND '{7}';

                                SELECT  rsub.clothing_id ,
                                        rsub.nums ,
                                        rsub.j_cost ,
                                        rsub.j_price ,
                                        rsub.x_price ,
                                        rsub.s_price ,
                                        rsub.discount ,
                                        rsub.fcalcprice ,
                                        rsub.fcalcsums
                                INTO    #tempxstj
                                FROM    dbo.u_retail r (NOLOCK) ,
                                        dbo.u_retailsub rsub (NOLOCK) ,
                                        dbo.b_clothing clt (NOLOCK) ,
                                        #sty sty
                                WHERE   r.id = rsub.code
                                        AND rsub.clothing_id = clt.id
                                        AND clt.style_id = sty.id
                                          {8}
                                       AND r.sure > 0
                                        AND r.sure_date BETWEEN @begdate AND '{11}';

                SELECT  ROW_NUMBER() OVER ( ORDER BY s.st_bd ) AS xuhao ,
                                        s.st_bd ,
                                        CAST(AVG(xstj.j_cost) AS NUMERIC(18, 6)) j_cost ,
                                        CAST(AVG(xstj.j_price) AS NUMERIC(18, 6)) j_price ,
                                        CAST(AVG(xstj.x_price) AS NUMERIC(18, 6)) x_price ,
                                        CAST(AVG(xstj.s_price) AS NUMERIC(18, 6)) s_price ,
                                        CAST(AVG(xstj.discount) AS NUMERIC(18, 6)) discount ,
                                        CAST(AVG(xstj.fcalcprice) AS NUMERIC(18, 6)) fcalcprice ,
                                        SUM(xstj.fcalcsums) fcalcamts ,
                                        ( CASE WHEN MAX(sub.subfcalcamts) = 0 THEN 0
                                           ELSE CAST(SUM(xstj.fcalcsums) /  MAX(sub.subfcalcamts) 
                                                * 100 AS NUMERIC(18, 6))
                                        END ) fcalc_ratio ,
                                        SUM(xstj.nums) nums ,
                                        ( CASE WHEN MAX(sub.subnums) = 0 THEN 0
                                               ELSE CAST(SUM(xstj.nums) / ( MAX(sub.subnums) * 1.000000 )
                                                    * 100 AS NUMERIC(18, 6))
                                          END ) num_ratio ,
                                        MAX(sub.subnums) subnums ,
                                        SUM(xstj.nums * xstj.j_price) j_amts ,
                                        SUM(xstj.nums * xstj.x_price) x_amts ,
                                        SUM(xstj.nums * xstj.s_price) amts ,
                                        ( CASE WHEN MAX(sub.subamts) = 0 THEN 0
                                               ELSE CAST(SUM(xstj.nums * xstj.s_price) / MAX(sub.subamts)
                                                    * 100 AS NUMERIC(18, 6))
                                          END ) amt_ratio ,
                                        MAX(sub.subamts) subamts ,
                                        SUM(xstj.nums * ( xstj.x_price - xstj.s_price )) dis_amts
                                        INTO @@temptable
                                FROM    #tempxstj xstj ,
                                        dbo.b_clothing clt (NOLOCK) ,
                                        dbo.b_style s (NOLOCK) ,
                                        #tempsub sub
                                WHERE   xstj.clothing_id = clt.id
                                        AND clt.style_id = s.id
                                GROUP BY s.st_bd ORDER BY s.st_bd", begdate, dbobject.GetInt32("P1021") + 1
                                                                  , enddate, begdate, dbobject.GetInt32("P1021") + 1
                                                                  , enddate, depot_id
                                                                  , enddate, depot_id
                                                                  , dbobject.GetInt32("P1021") + 1, enddate
                                                                  , enddate);
                // The whole batch, including the DECLARE of @begdate, goes into one builder so the
                // variable stays in scope for both SELECT INTO statements that use it.
                builder.Sql.AppendLine(strwhere);
            }
            else
            {
                // Each temp table is dropped first because SELECT INTO fails if the target already
                // exists, for example from an earlier run in the same session. #tempsub is an
                // aggregate with no GROUP BY, so it always holds exactly one row. Joining it
                // without a condition therefore adds the window totals to every line without
                // multiplying rows, and MAX(sub.x) simply reads that single value. Each ratio is
                // the group value over that total times 100, and a zero total yields 0 instead of
                // a division error. Example: group nums 30 of subnums 120 gives num_ratio 25.
                string strwhere = string.Format(@"IF OBJECT_ID('tempdb..#tempxstj') <> 0
                                    DROP TABLE #tempxstj;
    
                                IF OBJECT_ID('tempdb..#tempsub') <> 0
                                    DROP TABLE #tempsub;

                                SELECT  SUM(rsub.nums) subnums ,
                                        SUM(rsub.nums * rsub.s_price) subamts ,
                                        SUM(rsub.fcalcsums) subfcalcamts
                                INTO    #tempsub
                                FROM    dbo.u_retail r (NOLOCK) ,
                                        dbo.u_retailsub rsub (NOLOCK) ,
                                        dbo.b_clothing clt (NOLOCK) ,
                                        #sty sty
                                WHERE   r.id = rsub.code
                                        AND rsub.clothing_id = clt.id
                                        AND clt.style_id = sty.id
                                        {0}
                                        AND r.sure > 0
                                        AND r.sure_date BETWEEN '{1}' AND '{2}';

                                SELECT  rsub.clothing_id ,
                                        rsub.nums ,
                                        rsub.j_cost ,
                                        rsub.j_price ,
                                        rsub.x_price ,
                                        rsub.s_price ,
                                        rsub.discount ,
                                        rsub.fcalcprice ,
                                        rsub.fcalcsums
                                INTO    #tempxstj
                                FROM    dbo.u_retail r (NOLOCK) ,
                                        dbo.u_retailsub rsub (NOLOCK) ,
                                        dbo.b_clothing clt (NOLOCK) ,
                                        #sty sty
                                WHERE   r.id = rsub.code
                                        AND rsub.clothing_id = clt.id
                                        AND clt.style_id = sty.id
                                        {0}
                                        AND r.sure > 0
                                        AND r.sure_date BETWEEN '{1}' AND '{2}';
                        
                                SELECT  ROW_NUMBER() OVER ( ORDER BY s.st_bd ) AS xuhao ,
                                        s.st_bd ,
                                        CAST(AVG(xstj.j_cost) AS NUMERIC(18, 6)) j_cost ,
                                        CAST(AVG(xstj.j_price) AS NUMERIC(18, 6)) j_price ,
                                        CAST(AVG(xstj.x_price) AS NUMERIC(18, 6)) x_price ,
                                        CAST(AVG(xstj.s_price) AS NUMERIC(18, 6)) s_price ,
                                        CAST(AVG(xstj.discount) AS NUMERIC(18, 6)) discount ,
                                        CAST(AVG(xstj.fcalcprice) AS NUMERIC(18, 6)) fcalcprice ,
                                        SUM(xstj.fcalcsums) fcalcamts ,
                                        ( CASE WHEN MAX(sub.subfcalcamts) = 0 THEN 0
                                           ELSE CAST(SUM(xstj.fcalcsums) /  MAX(sub.subfcalcamts) 
                                                * 100 AS NUMERIC(18, 6))
                                        END ) fcalc_ratio ,
                                        SUM(xstj.nums) nums ,
                                        ( CASE WHEN MAX(sub.subnums) = 0 THEN 0
                                               ELSE CAST(SUM(xstj.nums) / ( MAX(sub.subnums) * 1.000000 )
                                                    * 100 AS NUMERIC(18, 6))
                                          END ) num_ratio ,
                                        MAX(sub.subnums) subnums ,
                                        SUM(xstj.nums * xstj.j_price) j_amts ,
                                        SUM(xstj.nums * xstj.x_price) x_amts ,
                                        SUM(xstj.nums * xstj.s_price) amts ,
                                        ( CASE WHEN MAX(sub.subamts) = 0 THEN 0
                                               ELSE CAST(SUM(xstj.nums * xstj.s_price) / MAX(sub.subamts)
                                                    * 100 AS NUMERIC(18, 6))
                                          END ) amt_ratio ,
                                        MAX(sub.subamts) subamts ,
                                        SUM(xstj.nums * ( xstj.x_price - xstj.s_price )) dis_amts
                                        INTO @@temptable
                                FROM    #tempxstj xstj ,
                                        dbo.b_clothing clt (NOLOCK) ,
                                        dbo.b_style s (NOLOCK) ,
                                        #tempsub sub
                                WHERE   xstj.clothing_id = clt.id
                                        AND clt.style_id = s.id
                                GROUP BY s.st_bd ORDER BY s.st_bd"
                                          , depot_id
                                          , begdate
                                          , enddate);
                // Both statements repeat the same {0} depot fragment and the same literal window.
                // The totals in #tempsub and the lines in #tempxstj therefore cover identical
                // rows, which keeps every group's ratios summing to 100 across the report.
                builder.Sql.AppendLine(strwhere);
            }

            // No parameters are bound; every value has already been inlined into the SQL text.
            builder.Execute(new { });

            // Callers get the name of the result table that the executed batch filled through INTO
            // @@temptable, and read the rows from there.
            return builder.TableName;
        }

        /// <summary>
        /// Reads the b_depot row for one id and returns it as a single-row DbObject. The callers
        /// take its paramjson column and parse it as JSON to look up P1021.
        /// </summary>
        public DbObject Getparms(DbFactory db, string id)
        {
            // The id sits inside a quoted literal, so single quotes in it are doubled first.
            string sql = string.Format("SELECT paramjson FROM dbo.b_depot where id='{0}'", EscapeSqlValue(id));
            return db.QueryItem(sql, new { });
        }

        /// <summary>
        /// Produces one row per style and colour, with a quantity column for every size sold in the
        /// window, followed by the same price, amount and ratio columns as QueryByBD. It runs in
        /// two steps. First a size query fixes which pivot columns exist and in what order. Then
        /// the detail SQL is assembled from those sizes and executed. depot_id is again inserted
        /// verbatim as a WHERE fragment, while settings come from param.Depot_Id.
        /// </summary>
        public string  QueryBySKU(DbReport db, string depot_id, CloudParamEntity param)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            //获取参数设置
            DbObject dbobject = JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));
            builder.AddPowerStyle(param);
            builder.AddPowerDepot(param);
            // Escaped for the same reason as in QueryByBD: both land inside quoted literals in
            // every query built below.
            string begdate = EscapeSqlValue(param.Get("filter_begdate").Value);
            string enddate = EscapeSqlValue(param.Get("filter_enddate").Value);

            // A separate builder holds the size lookup, because its rows must be read back in C#
            // before the detail SQL can be written.
            SqlBuilderEntity builder_size = new SqlBuilderEntity(db);
            builder_size.AddPowerStyle(param);
            builder_size.AddPowerDepot(param);

            //查询尺码
            if (dbobject.GetInt32("P1021") > 0 && param.UserType == EnumUserType.Staff)
            {
                // Lists the distinct size ids with their showorder for the same lines the detail
                // query will aggregate: same joins, #sty filter, depot fragment and @begdate
                // window. The pivot therefore gets exactly the sizes that have sales. ORDER BY
                // showorder fixes the left-to-right order of the size columns. This batch declares
                // its own @begdate because the detail query runs as a separate batch and computes
                // it again.
                builder_size.Sql.Append(string.Format(@"declare @begdate datetime
set @begdate=case when DATEDIFF(day, '{0}' ,DATEADD(DAY,-{1},'{2}'))<0 then '{3}' else  DATEADD(DAY,-{4},'{5}') end

 select  distinct
                                      sz.sizeid sizename,sz.showorder
                            from    dbo.u_retail r (NOLOCK) ,
                                    dbo.u_retailsub rsub (NOLOCK) ,
                                    dbo.b_clothing clt (NOLOCK) ,
                                    #sty sty ,
                                    dbo.b_size sz
                            where   r.id = rsub.code
                                    and rsub.clothing_id = clt.id
                                    and clt.style_id = sty.id
                                    and clt.size_id = sz.id
                                   {6}
                                    and r.sure > 0
                                    and r.sure_date between @begdate
                                                    and     '{7}'
                            order by sz.showorder; ", begdate, dbobject.GetInt32("P1021") + 1
                                                   , enddate, begdate, dbobject.GetInt32("P1021") + 1
                                                   , enddate, depot_id
                                                   , enddate));

                /////////获取列表////////
                DbArray dblist_size = builder_size.Query(new { });

                //拼出sql语句
                SqlBuilderEntity builder_detail = new SqlBuilderEntity(db);
                // The detail query joins #sty in both temp-table loads, so the style permission is
                // applied to this builder as well.
                builder_detail.AddPowerStyle(param);
                // Same @begdate rule and temp-table loads as QueryByBD's staff branch. Here
                // {6},{8} take depot_id and {7},{9} take enddate.
                builder_detail.Sql.Append(string.Format(@"declare @begdate datetime
set @begdate=case when DATEDIFF(day, '{0}' ,DATEADD(DAY,-{1},'{2}'))<0 then '{3}' else  DATEADD(DAY,-{4},'{5}') end

IF OBJECT_ID('tempdb..#tempxstj') <> 0
                                DROP TABLE #tempxstj;
    
                            IF OBJECT_ID('tempdb..#tempsub') <> 0
                                DROP TABLE #tempsub;

                            SELECT  SUM(rsub.nums) subnums ,
                                    SUM(rsub.nums * rsub.s_price) subamts ,
                                    SUM(rsub.fcalcsums) subfcalcamts
                            INTO    #tempsub
                            FROM    dbo.u_retail r (NOLOCK) ,
                                    dbo.u_retailsub rsub (NOLOCK) ,
                                    dbo.b_clothing clt (NOLOCK) ,
                                    #sty sty
                            WHERE   r.id = rsub.code
                                    AND rsub.clothing_id = clt.id
                                    AND clt.style_id = sty.id
                                    {6}
                                    AND r.sure > 0
                                    AND r.sure_date BETWEEN @begdate
                                                    AND   '{7}';

                            SELECT  rsub.clothing_id ,
                                    rsub.nums ,
                                    rsub.j_cost ,
                                    rsub.j_price ,
                                    rsub.x_price ,
                                    rsub.s_price ,
                                    rsub.discount ,
                                    rsub.fcalcprice ,
                                    rsub.fcalcsums,
                                    r.code,r.id
                            INTO    #tempxstj
                            FROM    dbo.u_retail r (NOLOCK) ,
                                    dbo.u_retailsub rsub (NOLOCK) ,
                                    dbo.b_clothing clt (NOLOCK) ,
                                    #sty sty
                            WHERE   r.id = rsub.code
                                    AND rsub.clothing_id = clt.id
                                    AND clt.style_id = sty.id
                                    {8}
                                    AND r.sure > 0
                                    AND r.sure_date BETWEEN @begdate
                                                    AND     '{9}';", begdate, dbobject.GetInt32("P1021") + 1
                                                                      , enddate, begdate, dbobject.GetInt32("P1021") + 1
                                                                      , enddate, depot_id
                                                                      , enddate
                                                                      , depot_id
                                                                      , enddate));
                // The newline separates the temp-table statements from the SELECT that follows in
                // the same batch.
                builder_detail.Sql.AppendLine(" ");
                // The select list is built in three pieces: identifying columns ending in a comma,
                // one pivot column per size each ending in a comma, then the fixed aggregates that
                // close the list. This keeps the commas valid whether there are zero or many
                // sizes. styleid and colorid are grouped, so MAX just returns them; s_name and
                // colorname are not grouped and need an aggregate. xuhao numbers rows in style,
                // then colour order.
                builder_detail.Sql.Append(@" select  row_number() over ( order by s.styleid,cl.colorid ) as xuhao ,
		                                    max(s.styleid) styleid ,
                                    max(s.s_name) stylename ,
                                    max(cl.colorid) colorid ,
                                    max(cl.colorname) colorname , ");
                builder_detail.Sql.AppendLine("  ");
                // With a null or empty size list, no pivot columns are written and the query still
                // runs with only the fixed columns.
                if (dblist_size != null && dblist_size.Count > 0)
                {
                    for (int i = 0; i < dblist_size.Count; i++)
                    {
                        // A row whose size name is empty produces no column. Its quantities are
                        // still counted in nums because that sum covers every line.
                        if (dblist_size[i]["sizename"].ToString() != "")
                        {
                            // For a size "M" this writes: sum(case sz.sizeid when 'M' then
                            // xstj.nums else null end) as 'M', followed by a comma. A style and
                            // colour with no sales in M gets NULL there, not 0. The name is
                            // escaped twice, once as the compared literal and once as the column
                            // alias, so a quote in a size id cannot end either literal.
                            builder_detail.Sql.Append(@" sum(case sz.sizeid when '").Append(EscapeSqlValue(dblist_size[i]["sizename"].ToString()))
                                                  .Append(@"' then xstj.nums else null end) as '")
                                                  .Append(EscapeSqlValue(dblist_size[i]["sizename"].ToString()))
                                                  .Append(@"',")
                                                  .AppendLine(" ");
                        }
                    }
                }
                // Closes the select list with the same averages, sums and ratios as QueryByBD. The
                // joins to b_color and b_size supply the colour grouping and the sz.sizeid tested
                // by the pivot columns. Ratios still divide by the window totals in the one-row
                // #tempsub, so they are shares of the whole report, not of a style.
                builder_detail.Sql.AppendLine(string.Format(@" CAST(AVG(xstj.j_cost) AS NUMERIC(18, 6)) j_cost ,
                                    CAST(AVG(xstj.j_price) AS NUMERIC(18, 6)) j_price ,
                                    CAST(AVG(xstj.x_price) AS NUMERIC(18, 6)) x_price ,
                                    CAST(AVG(xstj.s_price) AS NUMERIC(18, 6)) s_price ,
                                    CAST(AVG(xstj.discount) AS NUMERIC(18, 6)) discount ,
                                    CAST(AVG(xstj.fcalcprice) AS NUMERIC(18, 6)) fcalcprice ,
                                    SUM(xstj.fcalcsums) fcalcamts ,
                                    ( CASE WHEN MAX(sub.subfcalcamts) = 0 THEN 0
                                           ELSE CAST(SUM(xstj.fcalcsums) / MAX(sub.subfcalcamts) 
                                                * 100 AS NUMERIC(18, 6))
                                      END ) fcalc_ratio ,
                                    SUM(xstj.nums) nums ,
                                    ( CASE WHEN MAX(sub.subnums) = 0 THEN 0
                                           ELSE CAST(SUM(xstj.nums) / ( MAX(sub.subnums) * 1.000000 )
                                                * 100 AS NUMERIC(18, 6))
                                      END ) num_ratio ,
                                    MAX(sub.subnums) subnums ,
                                    SUM(xstj.nums * xstj.j_price) j_amts ,
                                    SUM(xstj.nums * xstj.x_price) x_amts ,
                                    SUM(xstj.nums * xstj.s_price) amts ,
                                    ( CASE WHEN MAX(sub.subamts) = 0 THEN 0
                                           ELSE CAST(SUM(xstj.nums * xstj.s_price) / MAX(sub.subamts)
                                                * 100 AS NUMERIC(18, 6))
                                      END ) amt_ratio ,
                                    MAX(sub.subamts) subamts ,
                                    SUM(xstj.nums * ( xstj.x_price - xstj.s_price )) dis_amts
                                    INTO @@temptable
                            FROM    #tempxstj xstj ,
                                    dbo.b_clothing clt (NOLOCK) ,
                                    dbo.b_style s (NOLOCK) ,
                                    dbo.b_color cl (NOLOCK) ,
                                    dbo.b_size sz (NOLOCK) ,
                                    #tempsub sub
                            WHERE   xstj.clothing_id = clt.id
                                    AND clt.style_id = s.id
                                    AND clt.color_id = cl.id
                                    AND clt.size_id = sz.id
                            GROUP BY s.styleid , cl.colorid
                            ORDER BY s.styleid ,
                                    cl.colorid"));


                // Runs the assembled batch, which fills the result table; nothing is bound as a
                // parameter.
                builder_detail.Execute(new { });

                // The result table name is returned from inside the staff branch, so the code
                // after the if/else is never reached on this path.
                return builder_detail.TableName;
            }
            else
            {
                // Non-staff path, or P1021 not positive: the size list uses the literal begdate
                // and enddate window. {0} is the verbatim depot fragment, matching the detail
                // query below.
                builder_size.Sql.Append(string.Format(@"  select  distinct
                                      sz.sizeid sizename,sz.showorder
                            from    dbo.u_retail r (NOLOCK) ,
                                    dbo.u_retailsub rsub (NOLOCK) ,
                                    dbo.b_clothing clt (NOLOCK) ,
                                    #sty sty ,
                                    dbo.b_size sz
                            where   r.id = rsub.code
                                    and rsub.clothing_id = clt.id
                                    and clt.style_id = sty.id
                                    and clt.size_id = sz.id
                                   {0}
                                    and r.sure > 0
                                    and r.sure_date between '{1}'
                                                    and     '{2}'
                            order by sz.showorder; ", depot_id, begdate, enddate));

                /////////获取列表////////
                DbArray dblist = builder_size.Query(new { });

                //拼出sql语句
                SqlBuilderEntity builder_detail = new SqlBuilderEntity(db);
                // As in the staff branch, the style permission goes onto the detail builder
                // because its SQL joins #sty.
                builder_detail.AddPowerStyle(param);
                // Both temp-table loads use the same {0} depot fragment and literal window as the
                // size query. The pivot columns therefore match the sizes present in #tempxstj.
                builder_detail.Sql.Append(string.Format(@"IF OBJECT_ID('tempdb..#tempxstj') <> 0
                                DROP TABLE #tempxstj;
    
                            IF OBJECT_ID('tempdb..#tempsub') <> 0
                                DROP TABLE #tempsub;

                            SELECT  SUM(rsub.nums) subnums ,
                                    SUM(rsub.nums * rsub.s_price) subamts ,
                                    SUM(rsub.fcalcsums) subfcalcamts
                            INTO    #tempsub
                            FROM    dbo.u_retail r (NOLOCK) ,
                                    dbo.u_retailsub rsub (NOLOCK) ,
                                    dbo.b_clothing clt (NOLOCK) ,
                                    #sty sty
                            WHERE   r.id = rsub.code
                                    AND rsub.clothing_id = clt.id
                                    AND clt.style_id = sty.id
                                    {0}
                                    AND r.sure > 0
                                    AND r.sure_date BETWEEN '{1}'
                                                    AND     '{2}';

                            SELECT  rsub.clothing_id ,
                                    rsub.nums ,
                                    rsub.j_cost ,
                                    rsub.j_price ,
                                    rsub.x_price ,
                                    rsub.s_price ,
                                    rsub.discount ,
                                    rsub.fcalcprice ,
                                    rsub.fcalcsums,
                                    r.code,r.id
                            INTO    #tempxstj
                            FROM    dbo.u_retail r (NOLOCK) ,
                                    dbo.u_retailsub rsub (NOLOCK) ,
                                    dbo.b_clothing clt (NOLOCK) ,
                                    #sty sty
                            WHERE   r.id = rsub.code
                                    AND rsub.clothing_id = clt.id
                                    AND clt.style_id = sty.id
                                    {0}
                                    AND r.sure > 0
                                    AND r.sure_date BETWEEN '{1}'
                                                    AND     '{2}';", depot_id, begdate, enddate));
                // Separates the temp-table statements from the aggregating SELECT in the same
                // batch.
                builder_detail.Sql.AppendLine(" ");
                // Fixed leading columns, each ending in a comma so the size columns or the closing
                // aggregates can follow directly.
                builder_detail.Sql.Append(@" select  row_number() over ( order by s.styleid,cl.colorid ) as xuhao ,
		                                    max(s.styleid) styleid ,
                                    max(s.s_name) stylename ,
                                    max(cl.colorid) colorid ,
                                    max(cl.colorname) colorname , ");
                // Starts a new line so each appended size column sits on its own line.
                builder_detail.Sql.AppendLine("  ");

                // A null or empty result simply leaves out the size columns.
                if (dblist != null && dblist.Count > 0)
                {
                    // Columns are appended in the size query's showorder sequence, so the report's
                    // size columns appear in that order.
                    for (int i = 0; i < dblist.Count; i++)
                    {
                        // Empty size names get no column of their own but still count toward nums
                        // and the amounts.
                        if (dblist[i]["sizename"].ToString() != "")
                        {
                            // Same pivot expression as the staff branch: the size id is escaped
                            // both as the compared literal and as the column alias. Sizes with no
                            // sales for a style and colour show NULL.
                            builder_detail.Sql.Append(@" sum(case sz.sizeid when '").Append(EscapeSqlValue(dblist[i]["sizename"].ToString()))
                                                  .Append(@"' then xstj.nums else null end) as '")
                                                  .Append(EscapeSqlValue(dblist[i]["sizename"].ToString()))
                                                  .Append(@"',")
                                                  .AppendLine(" ");
                        }
                    }
                }
                // Same closing aggregates as the staff branch. The first entry has no leading
                // comma, which relies on every earlier piece ending with one.
                builder_detail.Sql.AppendLine(string.Format(@" CAST(AVG(xstj.j_cost) AS NUMERIC(18, 6)) j_cost ,
                                    CAST(AVG(xstj.j_price) AS NUMERIC(18, 6)) j_price ,
                                    CAST(AVG(xstj.x_price) AS NUMERIC(18, 6)) x_price ,
                                    CAST(AVG(xstj.s_price) AS NUMERIC(18, 6)) s_price ,
                                    CAST(AVG(xstj.discount) AS NUMERIC(18, 6)) discount ,
                                    CAST(AVG(xstj.fcalcprice) AS NUMERIC(18, 6)) fcalcprice ,
                                    SUM(xstj.fcalcsums) fcalcamts ,
                                    ( CASE WHEN MAX(sub.subfcalcamts) = 0 THEN 0
                                           ELSE CAST(SUM(xstj.fcalcsums) / MAX(sub.subfcalcamts) 
                                                * 100 AS NUMERIC(18, 6))
                                      END ) fcalc_ratio ,
                                    SUM(xstj.nums) nums ,
                                    ( CASE WHEN MAX(sub.subnums) = 0 THEN 0
                                           ELSE CAST(SUM(xstj.nums) / ( MAX(sub.subnums) * 1.000000 )
                                                * 100 AS NUMERIC(18, 6))
                                      END ) num_ratio ,
                                    MAX(sub.subnums) subnums ,
                                    SUM(xstj.nums * xstj.j_price) j_amts ,
                                    SUM(xstj.nums * xstj.x_price) x_amts ,
                                    SUM(xstj.nums * xstj.s_price) amts ,
                                    ( CASE WHEN MAX(sub.subamts) = 0 THEN 0
                                           ELSE CAST(SUM(xstj.nums * xstj.s_price) / MAX(sub.subamts)
                                                * 100 AS NUMERIC(18, 6))
                                      END ) amt_ratio ,
                                    MAX(sub.subamts) subamts ,
                                    SUM(xstj.nums * ( xstj.x_price - xstj.s_price )) dis_amts
                                    INTO @@temptable
                            FROM    #tempxstj xstj ,
                                    dbo.b_clothing clt (NOLOCK) ,
                                    dbo.b_style s (NOLOCK) ,
                                    dbo.b_color cl (NOLOCK) ,
                                    dbo.b_size sz (NOLOCK) ,
                                    #tempsub sub
                            WHERE   xstj.clothing_id = clt.id
                                    AND clt.style_id = s.id
                                    AND clt.color_id = cl.id
                                    AND clt.size_id = sz.id
                            GROUP BY s.styleid , cl.colorid
                            ORDER BY s.styleid ,
                                    cl.colorid"));


                // Executes the complete batch into the result table with no bound parameters.
                builder_detail.Execute(new { });

                // Returns the result table's name; the caller reads the rows from it.
                return builder_detail.TableName;
            }

        }

        /// <summary>
        /// Prepares a value for use inside a single-quoted SQL literal by doubling each single
        /// quote, so a'b becomes a''b. It does not add the surrounding quotes; every call site
        /// already has them in its SQL text.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            // Null is passed through unchanged. In string.Format a null argument becomes an empty
            // string, so the literal ends up as ''.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
