/*
 * Builds and runs two SQL Server retail summaries over confirmed sale lines, one grouped by the
 * style's st_xl value and one by its st_selltype value. Each method first adds style and depot
 * restrictions to a SqlBuilderEntity and reads the filter dates. It then picks one of two SQL
 * templates from the P1021 setting and the user type, formats the template into the builder's
 * text, and runs the batch. It returns the builder's table name. Both report shapes are the same:
 * a one-row totals table, a detail table of sale lines, and a grouped select that divides each
 * group by those totals to give percentage shares.
 */
using System;
using System.Text;
using System.Data;
using Cloud.Public;
using Cloud.Public.Entity;
namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// 新指标：销售统计报表的数据访问层，包括SQL构建与执行
    /// </summary>
    public partial class DASaleStatisticsReport
    {
        /// <summary>
        /// 三：零售统计分析报表->“分类销售统计表”的SQL构建与执行
        /// </summary>
        /// <param name="db"></param>
        /// <param name="depot_id"></param>
        /// <param name="param"></param>
        /// <returns>返回保存数据的临时表名</returns>
        public string QueryByXL(DbReport db, string depot_id, CloudParamEntity param)
        {
            // The builder collects SQL text in builder.Sql and runs it as one batch at Execute, so
            // every fragment must be appended before that call.
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // Getparms is called with param.Depot_Id, not with the depot_id argument. Its
            // paramjson text is parsed into an object, and only P1021 is read from it here. That
            // integer decides which template is used and how far back the window may reach.
            var paramo = JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));

            // These calls come before any report SQL is appended, so whatever they add to the
            // builder runs earlier in the batch. The templates join a #sty table that they never
            // create, so #sty must already be in scope on the connection when the batch executes.
            builder.AddPowerStyle(param);
            builder.AddPowerDepot(param);


            // A missing value becomes empty text. Each single quote is doubled so the value can
            // sit inside the quoted T-SQL literals of the templates without closing them early.
            string begdate = (param.Get("filter_begdate").Value ?? "").Replace("'", "''");
            // The end date is escaped the same way. Both branches use it as the upper bound of
            // sure_date, and the privacy branch also uses it to compute the start.
            string enddate = (param.Get("filter_enddate").Value ?? "").Replace("'", "''");

            // The narrowed window applies only when P1021 is above zero and the user is a store
            // user. Otherwise the full requested range is used, including when P1021 is zero or
            // negative or when the user is of any other type.
            if (paramo.GetInt32("P1021") > 0 && param.UserType == EnumUserType.门店用户)//隐私策略
            {
                // The declared @begdate is the later of two values: the requested start, or the
                // end date minus (P1021+1) days. For example, with P1021 = 30 and a request
                // spanning 90 days, the end date minus 31 days falls after the start, so DATEDIFF
                // is positive and @begdate moves forward to that day. With a 10-day request,
                // DATEDIFF is negative and the requested start is kept. The totals query and the
                // detail query both filter on @begdate, so the percentage shares compare the same
                // window.
                string sql = @"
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
                                        AND r.sure_date BETWEEN @begdate AND '{9}';


                                SELECT  ROW_NUMBER() OVER ( ORDER BY s.st_xl ) AS xuhao ,
                                        s.st_xl ,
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
                                GROUP BY s.st_xl ORDER BY s.st_xl";
                // The placeholders map as follows. {0} and {3} take the escaped start, and {1} and
                // {4} take P1021+1. {2}, {5}, {7} and {9} take the end date, and {6} and {8} take
                // depot_id. depot_id is spliced unquoted right after a join condition, so it must
                // be empty text or a complete condition that begins with AND. Because this goes
                // through string.Format, any literal brace added to the template must be written
                // doubled.
                builder.Sql.AppendLine(string.Format(sql, begdate, paramo.GetInt32("P1021")+1, enddate, begdate, paramo.GetInt32("P1021") + 1, enddate, depot_id, enddate,depot_id,enddate));
            }
            else
            {
                // Existing #tempxstj and #tempsub are dropped first, so a second run on the same
                // connection does not fail when SELECT INTO tries to create them again. #tempsub
                // holds one row of grand totals across all groups, and #tempxstj holds one row per
                // sale line. The final select joins the lines to style rows and cross-joins the
                // one-row totals, since it has no join condition on sub. MAX(sub.…) therefore just
                // reads the single total inside each group. xuhao numbers the groups 1, 2, 3 in
                // st_xl order.
                string sql = @"IF OBJECT_ID('tempdb..#tempxstj') <> 0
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
                        
                                SELECT  ROW_NUMBER() OVER ( ORDER BY s.st_xl ) AS xuhao ,
                                        s.st_xl ,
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
                                GROUP BY s.st_xl ORDER BY s.st_xl";
                // In this template, {0} is depot_id and appears in both the totals and the detail
                // queries, so the same restriction applies to numerator and denominator. {1} and
                // {2} are the escaped start and end dates, placed directly inside quotes with no
                // window adjustment.
                builder.Sql.AppendLine(string.Format(sql,depot_id,begdate,enddate));
            
            }


            // Execute runs everything appended so far as one batch, which includes the temp-table
            // drops, the two SELECT INTO steps and the grouped insert.
            builder.Execute(new ExecuteOption());
            // The result rows were written INTO the @@temptable token rather than a fixed name.
            // The caller receives builder.TableName, which the summary describes as the table
            // holding the data.
            return builder.TableName;

        }


        /// <summary>
        /// 四：零售统计分析报表->“款式销售方式统分析表”的SQL构建与执行
        /// </summary>
        /// <param name="db"></param>
        /// <param name="depot_id"></param>
        /// <param name="param"></param>
        /// <returns>返回保存数据的临时表名</returns>
        public string QueryByStyleSaleType(DbReport db, string depot_id, CloudParamEntity param)
        {
            // This is the same build sequence as QueryByXL. Only the grouping column in the final
            // select changes from st_xl to st_selltype.
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // P1021 is read from the settings of param.Depot_Id, exactly as in QueryByXL. It
            // selects the template and sets how many days back the window may reach.
            var paramo = JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));

            // These calls are placed before the report SQL, as in QueryByXL. The templates below
            // also join #sty without creating it, so #sty must be in scope when the batch runs.
            builder.AddPowerStyle(param);
            builder.AddPowerDepot(param);


            // Quotes are doubled so the date text cannot end the T-SQL string literal it is placed
            // in. A null filter value becomes empty text.
            string begdate = (param.Get("filter_begdate").Value ?? "").Replace("'", "''");
            // The end date is the upper bound of sure_date in both templates and the anchor for
            // the narrowed start in the privacy branch.
            string enddate = (param.Get("filter_enddate").Value ?? "").Replace("'", "''");

            // The condition is the same as in QueryByXL: a positive P1021 combined with a store
            // user narrows the window, and every other combination keeps the requested range.
            if (paramo.GetInt32("P1021") > 0 && param.UserType == EnumUserType.门店用户)//隐私策略
            {
                // @begdate is computed exactly as in QueryByXL: the later of the requested start
                // and the end date minus (P1021+1) days. Unit averages use AVG per sale line, so
                // they are not weighted by quantity. For example, lines priced 100 with qty 1 and
                // 50 with qty 9 average to 75, not 55. dis_amts sums nums × (x_price − s_price)
                // per group.
                string sql = @"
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
                                        AND r.sure_date BETWEEN @begdate AND '{9}';


                                SELECT  ROW_NUMBER() OVER ( ORDER BY s.st_selltype ) AS xuhao ,
                                        s.st_selltype ,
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
                                GROUP BY s.st_selltype ORDER BY s.st_selltype";
                // The argument order matches QueryByXL. The start goes to {0} and {3}, P1021+1 to
                // {1} and {4}, and the end date to {2}, {5}, {7} and {9}. depot_id goes unquoted
                // to {6} and {8}, so it must be empty or a full AND condition.
                builder.Sql.AppendLine(string.Format(sql, begdate, paramo.GetInt32("P1021") + 1, enddate, begdate, paramo.GetInt32("P1021") + 1, enddate, depot_id, enddate, depot_id, enddate));
            }
            else
            {
                // Each ratio is a group's share of the grand total in percent, and a zero total
                // yields 0 instead of a division error. num_ratio multiplies the denominator by
                // 1.000000 so whole-number counts do not truncate. For example, 25 of 200 gives 25
                // / 200.000000 × 100 = 12.5 rather than 0. With no matching lines, #tempxstj is
                // empty and the grouped select produces no rows.
                string sql = @"IF OBJECT_ID('tempdb..#tempxstj') <> 0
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
                        
                                SELECT  ROW_NUMBER() OVER ( ORDER BY s.st_selltype ) AS xuhao ,
                                        s.st_selltype ,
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
                                GROUP BY s.st_selltype ORDER BY s.st_selltype";
                // {0} is reused for the depot_id fragment in both the totals and the detail
                // queries. {1} and {2} are the escaped start and end dates placed inside quotes.
                builder.Sql.AppendLine(string.Format(sql, depot_id, begdate, enddate));
            
            }


            // The whole appended batch, including drops, temp tables and the grouped insert, runs
            // in one call on the builder's connection.
            builder.Execute(new ExecuteOption());
            // The caller reads the st_selltype rows from the table named by builder.TableName, in
            // xuhao order.
            return builder.TableName;

        }
    }
}
