/*
 * Builds and runs two retail sales summaries over confirmed retail lines in a date range, one
 * grouped by style type and one by style sex, and returns the name of the table that holds the
 * result rows. Each method reads a per-depot parameter blob, adds style and depot permission
 * pieces to a SqlBuilderEntity, and then appends one T-SQL batch. The batch first stages the
 * overall totals into #tempsub and the matching detail lines into #tempxstj. It then aggregates
 * the details per group against those one-row totals to get each group's share in percent. When
 * setting P1021 is positive and the user is GENERAL, the start of the range is clamped to no
 * earlier than P1021+1 days before the end date. The two methods differ only in the grouping
 * column.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;
namespace RENVAREX.DefineReport.DataAccess
{
	public partial class DASaleStatisticsReport
	{        

         /// <summary>
         /// Produces one row per b_style.st_type with average prices, summed quantities and
         /// amounts, and each type's percentage of the overall quantity, sale amount and fcalcsums
         /// total. depot_id is not a value but a SQL fragment: it is placed verbatim inside the
         /// WHERE clauses, between the join conditions and r.sure &gt; 0. It must therefore be
         /// empty or a complete predicate that starts with AND. The returned string is the
         /// builder's TableName, under which the grouped rows were stored.
         /// </summary>
         public string QueryByType(DbReport db, string depot_id, CloudParamEntity param)
        {             
            // The builder accumulates SQL text in its Sql buffer and runs all of it once, at the
            // end of the method.
            SqlBuilderEntity sqlBuilder = new SqlBuilderEntity(db);
            // The parameter blob is looked up by param.Depot_Id, not by the depot_id argument,
            // which holds SQL text. Only its P1021 entry is read here, to choose the date window.
            DbObject dbobj = JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));
            // Both permission calls run before any report SQL is appended, so whatever they add to
            // the builder comes ahead of the batch below. The batch joins #sty but never creates
            // it, so #sty must exist by the time the batch runs.
            sqlBuilder.AddPowerStyle(param);
            sqlBuilder.AddPowerDepot(param);
            // Both dates are escaped and then wrapped in single quotes inside the SQL, so SQL
            // Server reads them as string literals converted to datetime. Reformatting them or
            // removing the quotes would change how they are parsed.
            string filter_begdate = EscapeSqlLiteral(param.Get("filter_begdate").Value);
            string filter_enddate = EscapeSqlLiteral(param.Get("filter_enddate").Value);
            // Both conditions must hold for the window to be clamped. A P1021 of zero or less, or
            // any user type other than GENERAL, falls to the else branch and uses the full
            // begin-to-end range.
            if (dbobj.GetInt32("P1021") > 0 && param.UserType == EnumUserType.GENERAL)
            {
                // @begdate is the later of the begin date and (end date minus P1021+1 days).
                // DATEDIFF(day, begin, end-(N+1)) is negative exactly when that shifted day falls
                // before the begin date. For example, with begin on day 1, end on day 30 and P1021
                // = 6, the shifted day is 23, so the rows come from day 23 through day 30. If
                // begin were day 25, the difference would be negative and day 25 would be kept.
                // The format arguments map positionally: {1} and {4} both take P1021+1, {6} and
                // {8} take depot_id, and the remaining slots take the dates. Any edit to the
                // placeholders must keep that order.
                string sql = string.Format( @"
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


                                SELECT  ROW_NUMBER() OVER ( ORDER BY s.st_type ) AS xuhao ,
                                        s.st_type ,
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
                                GROUP BY s.st_type ORDER BY s.st_type",filter_begdate, dbobj.GetInt32("P1021") + 1, filter_enddate, filter_begdate,
                                dbobj.GetInt32("P1021") + 1, filter_enddate, depot_id, filter_enddate, depot_id, filter_enddate);
                // AppendLine adds the batch after anything the permission calls added and ends it
                // with a newline, so later text does not run into the final ORDER BY.
                sqlBuilder.Sql.AppendLine(sql);
            }
            else
            {
                // The batch drops any leftover #tempxstj and #tempsub first, so the SELECT INTO
                // statements do not fail when these tables remain in the session from an earlier
                // run. #tempsub is an aggregate with no GROUP BY, so it always has exactly one
                // row. In the final query it is joined with no condition, so each group sees that
                // same row, and MAX(sub.…) simply returns the overall total. Both staging queries
                // use identical filters, so every group's sums are parts of those totals. Here {0}
                // is depot_id, used twice, and {1} and {2} are the unclamped begin and end dates.
                string sql = string.Format( @"IF OBJECT_ID('tempdb..#tempxstj') <> 0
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
                        
                                SELECT  ROW_NUMBER() OVER ( ORDER BY s.st_type ) AS xuhao ,
                                        s.st_type ,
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
                                GROUP BY s.st_type ORDER BY s.st_type", depot_id, filter_begdate, filter_enddate);
                // Same append as in the clamped branch. Only the batch text differs between the
                // two branches, never how it is added or run.
                sqlBuilder.Sql.AppendLine(sql);
            }

            // The @begdate variable and the temp tables are visible only to statements in the same
            // batch or session. The staged steps therefore depend on all the appended text running
            // together in the order it was added. With no matching lines, #tempxstj is empty and
            // the result table gets no rows, even though #tempsub still holds one row of NULLs.
            sqlBuilder.Execute(new ExecuteOption());
            // The caller reads the report from this table. xuhao numbers its rows 1..n in st_type
            // order.
            return sqlBuilder.TableName;
        }

        /// <summary>
        /// Same report as QueryByType, but grouped on b_style.st_sex instead of st_type.
        /// Parameters, permission setup, date clamping and the returned table name behave the same
        /// way. The shares are computed against the same overall totals, so across all sex groups
        /// they add up to the grand total, within the rounding of NUMERIC(18, 6).
        /// </summary>
        public string QueryBySex(DbReport db, string depot_id, CloudParamEntity param)
        {
            // A new builder per call keeps this report's SQL separate from any QueryByType call
            // made with the same db.
            SqlBuilderEntity sqlBuilder = new SqlBuilderEntity(db);
            // P1021 comes from the blob keyed by param.Depot_Id. The depot_id argument only ever
            // appears as SQL text in the WHERE clauses below.
            DbObject dbobj = JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));
            // The style and depot permission pieces are added before the report text, as in
            // QueryByType. #sty, which both staging queries join, is not created by the batch
            // itself.
            sqlBuilder.AddPowerStyle(param);
            sqlBuilder.AddPowerDepot(param);
            // The escaped dates go inside quoted literals in both branches. In the clamped branch
            // the begin date is used only to compute @begdate.
            string filter_begdate = EscapeSqlLiteral(param.Get("filter_begdate").Value);
            string filter_enddate = EscapeSqlLiteral(param.Get("filter_enddate").Value);
            // The same gate as QueryByType: clamping applies only when P1021 is positive and the
            // user is GENERAL.
            if (dbobj.GetInt32("P1021") > 0 && param.UserType == EnumUserType.GENERAL)
            {
                // Argument order matches QueryByType: begin, P1021+1, end, begin, P1021+1, end,
                // depot_id, end, depot_id, end. Percentages are group sum over total times 100,
                // with a zero total giving 0 instead of a division error. For example, 30 units in
                // one sex group out of 120 overall gives 30 / 120.000000 * 100 = 25.000000.
                // Multiplying subnums by 1.000000 forces decimal division, so integer quantities
                // do not truncate the share to 0.
                string sql = string.Format(@"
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


                                SELECT  ROW_NUMBER() OVER ( ORDER BY s.st_sex ) AS xuhao ,
                                        s.st_sex ,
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
                                GROUP BY s.st_sex ORDER BY s.st_sex", filter_begdate, dbobj.GetInt32("P1021") + 1, filter_enddate, filter_begdate,
                                dbobj.GetInt32("P1021") + 1, filter_enddate, depot_id, filter_enddate, depot_id, filter_enddate);
                // Appends the clamped batch. From here, control joins the shared Execute call.
                sqlBuilder.Sql.AppendLine(sql);
            }
            else
            {
                // dis_amts sums nums times (x_price minus s_price) per line, so it weights each
                // line's price difference by its quantity. The AVG columns, by contrast, are plain
                // per-line averages and ignore quantity: a line of 10 units counts the same as a
                // line of 1. The averages are cast to NUMERIC(18, 6) so the result columns have a
                // fixed precision.
                string sql = string.Format(@"IF OBJECT_ID('tempdb..#tempxstj') <> 0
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
                        
                                SELECT  ROW_NUMBER() OVER ( ORDER BY s.st_sex ) AS xuhao ,
                                        s.st_sex ,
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
                                GROUP BY s.st_sex ORDER BY s.st_sex", depot_id, filter_begdate, filter_enddate);
                // The unclamped batch is appended in the same way. Its placeholders {0}, {1} and
                // {2} each appear twice, so depot_id and the dates filter #tempsub and #tempxstj
                // identically.
                sqlBuilder.Sql.AppendLine(sql);
            }
            // Executes the permission pieces and the report batch together. If the grouped SELECT
            // INTO fails, there is no result table to read from TableName.
            sqlBuilder.Execute(new ExecuteOption());
            // Returns the table holding one row per st_sex value. xuhao numbers the rows in st_sex
            // order.
            return sqlBuilder.TableName;
        }
	}
}
