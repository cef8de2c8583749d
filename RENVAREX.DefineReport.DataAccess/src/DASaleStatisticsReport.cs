/*
 * Builds SQL Server batches for retail sales statistics over a date range and runs them through a
 * SqlBuilderEntity. Each method reads server parameters from a JSON blob, applies the builder's
 * style (and for two methods, depot) power filters, then appends a query that joins confirmed
 * retail documents (sure > 0) to their lines, clothing items and the #sty temp table. When P1021
 * is positive and the user type is EnumUserType.分公司, the start of the window is pulled forward so
 * it lies no more than P1021 + 1 days before the end date. QuerySizeGroup returns the distinct
 * sizes sold as rows, while QueryByStyle and QueryByBrand write per-style or per-brand totals and
 * percentage shares into a builder-named table and return that name.
 */
using System;
using System.Text;

using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    public partial class DASaleStatisticsReport
    {

        #region 尺码分布

        /// <summary>
        /// Returns the distinct sizes sold at one depot in the date window, ordered by the size
        /// table's showorder, for use as size columns. Unlike the other two methods, depot_id here
        /// is a plain value that is escaped and compared inside quotes with r.depot_id.
        /// </summary>
        public DbArray QuerySizeGroup(DbReport db, string depot_id, CloudParamEntity param)
        {
            // The builder collects the SQL text in builder.Sql and runs it against db when Query
            // is called at the end.
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // Server parameters are looked up by param.Depot_Id, not by the depot_id argument, so
            // the P1021 setting comes from the caller's own depot even when a different depot is
            // queried.
            DbObject ServerParams = JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));

            // Called before any query text is appended. The queries below join #sty, which this
            // method does not create, so that table must exist when the batch runs.
            builder.AddPowerStyle(param);
            // Both dates and the depot id are passed through EscapeSqlLiteral because each is
            // placed between single quotes in the SQL text.
            string filter_begdate = EscapeSqlLiteral(param.Get("filter_begdate").Value);
            string filter_enddate = EscapeSqlLiteral(param.Get("filter_enddate").Value);
            string safe_depot_id = EscapeSqlLiteral(depot_id);



            // The window clamp only applies when P1021 is above zero and the user is
            // EnumUserType.分公司. Every other case, including P1021 = 0, uses the requested dates
            // unchanged.
            if (ServerParams.GetInt32("P1021") > 0 && param.UserType == EnumUserType.分公司)
            {

                // @begdate becomes the later of the requested start and (end − (P1021 + 1) days).
                // For example, with P1021 = 6 the candidate is end − 7 days; a start 3 days before
                // the end is kept, while a start 30 days before the end is replaced by end − 7.
                // Arguments {0}/{3} (start), {1}/{4} (days) and {2}/{5} (end) repeat because the
                // CASE uses each value twice.
                string sqlStr = string.Format(@"
declare @begdate datetime
set @begdate=case when DATEDIFF(day, '{0}' ,DATEADD(DAY,-{1},'{2}'))<0 then '{3}' else  DATEADD(DAY,-{4},'{5}') end

SELECT  DISTINCT
                                    sz.sizeid sizename ,
                                    sz.showorder
                            FROM    dbo.u_retail r (NOLOCK) ,
                                    dbo.u_retailsub rsub (NOLOCK) ,
                                    dbo.b_clothing clt (NOLOCK) ,
                                    #sty sty ,
                                    dbo.b_size sz (NOLOCK)
                            WHERE   r.id = rsub.code
                                    AND rsub.clothing_id = clt.id
                                    AND clt.style_id = sty.id
                                    AND clt.size_id = sz.id
                                    AND r.depot_id = '{6}'
                                    AND r.sure > 0
                                    AND r.sure_date BETWEEN @begdate
                                                    AND    '{7}'
                            ORDER BY sz.showorder;", filter_begdate, ServerParams.GetInt32("P1021") + 1, filter_enddate
                                 , filter_begdate, ServerParams.GetInt32("P1021") + 1, filter_enddate, safe_depot_id, filter_enddate);

                // Only one of the two SQL variants is ever appended, so the batch holds a single
                // SELECT and Query reads one result set.
                builder.Sql.AppendLine(sqlStr);

            }
            else
            {
                // Same size query without the clamp: BETWEEN takes the requested start and end
                // literally, and it is inclusive at both ends.
                string sqlstr = string.Format(@"SELECT  DISTINCT
                                    sz.sizeid sizename ,
                                    sz.showorder
                            FROM    dbo.u_retail r (NOLOCK) ,
                                    dbo.u_retailsub rsub (NOLOCK) ,
                                    dbo.b_clothing clt (NOLOCK) ,
                                    #sty sty ,
                                    dbo.b_size sz (NOLOCK)
                            WHERE   r.id = rsub.code
                                    AND rsub.clothing_id = clt.id
                                    AND clt.style_id = sty.id
                                    AND clt.size_id = sz.id
                                    AND r.depot_id = '{0}'
                                    AND r.sure > 0
                                    AND r.sure_date BETWEEN '{1}'
                                                    AND     '{2}'
                            ORDER BY sz.showorder;", safe_depot_id, filter_begdate, filter_enddate);

                builder.Sql.AppendLine(sqlstr);

            }

            // The anonymous object maps each selected column to its field type, so sizename and
            // showorder must keep the same names and order as the SELECT aliases.
            return builder.Query(
               new
               {
                   sizename = FieldType.NStringValue
                 ,
                   showorder = FieldType.Int32Value
               });

        }

        #endregion


        #region 按款式统计

        /// <summary>
        /// Aggregates confirmed retail lines per style and writes the result into the builder's
        /// target table, returning that table's name rather than rows. Here depot_id is spliced in
        /// unquoted as a raw SQL clause between the join conditions and AND r.sure &gt; 0. It must
        /// therefore be empty or a complete condition that starts with AND.
        /// </summary>
        public string QueryByStyle(DbReport db, string depot_id, CloudParamEntity param)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // Same parameter lookup as QuerySizeGroup. P1021 again decides whether the start date
            // is clamped.
            DbObject ServerParams = JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));

            // Both power filters are added before the query text. The depot filter is added here
            // even though the depot condition in the SQL comes from the depot_id argument.
            builder.AddPowerStyle(param);
            builder.AddPowerDepot(param);
            // Only the dates are escaped in this method. depot_id goes into the text unchanged
            // because it is used as a clause, not a quoted value.
            string filter_begdate = EscapeSqlLiteral(param.Get("filter_begdate").Value);
            string filter_enddate = EscapeSqlLiteral(param.Get("filter_enddate").Value);



            // Same clamp condition as in QuerySizeGroup. When it holds, both the totals and the
            // detail rows use @begdate, so the shares stay consistent within the clamped window.
            if (ServerParams.GetInt32("P1021") > 0 && param.UserType == EnumUserType.分公司)
            {
                // The batch runs in three steps. #tempsub receives one grand-total row (no GROUP
                // BY) of quantity, quantity × s_price and fcalcsums over the whole window.
                // #tempxstj receives the matching detail lines. The final SELECT groups the detail
                // lines by style and cross-joins the single total row, so MAX(sub.x) just reads
                // each total. The existing-table drops let the batch rerun on the same connection.
                // Because OBJECT_ID returns NULL for a missing table, the drop is skipped when the
                // table does not exist.
                string sqlStr = string.Format(@"
declare @begdate datetime
set @begdate=case when DATEDIFF(day, '{0}' ,DATEADD(DAY,-{1},'{2}'))<0 then '{3}' else  DATEADD(DAY,-{4},'{5}') end

IF OBJECT_ID('tempdb..#tempxstj') <> 0 DROP TABLE #tempxstj;
    
                                IF OBJECT_ID('tempdb..#tempsub') <> 0 DROP TABLE #tempsub;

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
                        
                                SELECT  ROW_NUMBER() OVER ( ORDER BY MAX(s.styleid) ) AS xuhao ,
                                        MAX(s.styleid) styleid ,
                                        MAX(s.s_name) stylename ,
                                        MAX(s.st_sex) st_sex ,
                                        MAX(s.st_pitch) st_pitch ,
                                        MAX(s.st_patern) st_patern ,
                                        MAX(s.st_year) st_year ,
                                        MAX(s.st_month) st_month ,
                                        MAX(s.st_dl) st_dl ,
                                        MAX(s.st_xl) st_xl ,
                                        MAX(s.st_type) st_type ,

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
                                GROUP BY clt.style_id ORDER BY MAX(s.styleid)",
                            filter_begdate, ServerParams.GetInt32("P1021") + 1, filter_enddate
                                , filter_begdate, ServerParams.GetInt32("P1021") + 1, filter_enddate, depot_id, filter_enddate, depot_id, filter_enddate);

                // Argument order for this variant: {6} and {8} receive the raw depot_id clause,
                // and {7} and {9} receive the end date for the two temp-table fills.
                builder.Sql.AppendLine(sqlStr);
            }
            else
            {
                // Unclamped variant of the same three-step batch. string.Format reuses {0}, {1}
                // and {2} in both temp-table fills, so the totals and the detail rows always share
                // one filter and one window. Prices are plain AVG over lines, not weighted by
                // quantity: lines at price 10 × 1 unit and price 20 × 9 units average 15. Each
                // ratio is group sum ÷ grand total × 100, forced to 0 when the total is 0.
                // num_ratio multiplies by 1.000000 so an integer quantity still divides as a
                // decimal: 3 of 12 gives 25.000000 rather than 0. dis_amts is nums × (x_price −
                // s_price); 3 units at 100 sold for 80 gives 60.
                string sqlStr = string.Format(@"IF OBJECT_ID('tempdb..#tempxstj') <> 0 DROP TABLE #tempxstj;
    
                                IF OBJECT_ID('tempdb..#tempsub') <> 0 DROP TABLE #tempsub;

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
                        
                                SELECT  ROW_NUMBER() OVER ( ORDER BY MAX(s.styleid) ) AS xuhao ,
                                        MAX(s.styleid) styleid ,
                                        MAX(s.s_name) stylename ,
                                        MAX(s.st_sex) st_sex ,
                                        MAX(s.st_pitch) st_pitch ,
                                        MAX(s.st_patern) st_patern ,
                                        MAX(s.st_year) st_year ,
                                        MAX(s.st_month) st_month ,
                                        MAX(s.st_dl) st_dl ,
                                        MAX(s.st_xl) st_xl ,
                                        MAX(s.st_type) st_type ,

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
                                GROUP BY clt.style_id ORDER BY MAX(s.styleid)", depot_id, filter_begdate, filter_enddate);

                builder.Sql.AppendLine(sqlStr);
            }

            // The batch creates the result table instead of returning rows. Only a single memo
            // string field is described here, and the aggregated data stays in the table named by
            // builder.TableName.
            builder.Execute(
                 new
                 {
                     memo = FieldType.NStringValue
                 });

            // Callers receive the name of the table filled through INTO @@temptable and must read
            // the per-style rows from it themselves.
            return builder.TableName;


        }

        #endregion





        #region 按品牌统计

        /// <summary>
        /// Same three-step aggregation as QueryByStyle, but grouped by the style's brand_id and
        /// labelled with lookid and name from b_looksub. depot_id is again spliced in as a raw
        /// clause.
        /// </summary>
        public string QueryByBrand(DbReport db, string depot_id, CloudParamEntity param)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            DbObject ServerParams = JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));

            // Power filters are applied in the same order as in QueryByStyle, before the SQL text
            // is appended.
            builder.AddPowerStyle(param);
            builder.AddPowerDepot(param);
            string filter_begdate = EscapeSqlLiteral(param.Get("filter_begdate").Value);
            string filter_enddate = EscapeSqlLiteral(param.Get("filter_enddate").Value);

            // Same P1021 and EnumUserType.分公司 test as the other methods. The clamped variant
            // replaces the literal start date with @begdate in both temp-table fills.
            if (ServerParams.GetInt32("P1021") > 0 && param.UserType == EnumUserType.分公司)
            {
                // The brand rows come from an inner join on s.brand_id = lksub.id. Lines whose
                // brand has no b_looksub row still count in the #tempsub grand totals but appear
                // in no output row, so the ratios across rows can then add up to less than 100.
                // xuhao numbers the rows in lookid order.
                string sqlStr = string.Format(@"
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
                                        AND r.sure_date BETWEEN  @begdate AND '{7}';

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
                        
                                SELECT  ROW_NUMBER() OVER ( ORDER BY MAX(lksub.lookid) ) AS xuhao ,
                                        MAX(lksub.lookid) lookid ,
                                        MAX(lksub.name) lookname ,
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
                                        dbo.b_looksub lksub (NOLOCK) ,
                                        #tempsub sub
                                WHERE   xstj.clothing_id = clt.id
                                        AND clt.style_id = s.id
                                        AND s.brand_id = lksub.id
                                GROUP BY s.brand_id ORDER BY MAX(lksub.lookid)", filter_begdate, ServerParams.GetInt32("P1021") + 1, filter_enddate
                                 , filter_begdate, ServerParams.GetInt32("P1021") + 1, filter_enddate, depot_id, filter_enddate, depot_id, filter_enddate);

                // Placeholders {6} and {8} take the raw depot_id clause, and {7} and {9} the end
                // date. {0} to {5} feed the @begdate CASE exactly as in QueryByStyle.
                builder.Sql.AppendLine(sqlStr);
            }
            else
            {

                // Unclamped brand variant. {0} (depot clause), {1} (start) and {2} (end) are each
                // reused in both temp-table fills, and the averaging, zero-guarded ratio and
                // discount arithmetic match QueryByStyle.
                string sqlStr = string.Format(@"IF OBJECT_ID('tempdb..#tempxstj') <> 0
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
                        
                                SELECT  ROW_NUMBER() OVER ( ORDER BY MAX(lksub.lookid) ) AS xuhao ,
                                        MAX(lksub.lookid) lookid ,
                                        MAX(lksub.name) lookname ,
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
                                        dbo.b_looksub lksub (NOLOCK) ,
                                        #tempsub sub
                                WHERE   xstj.clothing_id = clt.id
                                        AND clt.style_id = s.id
                                        AND s.brand_id = lksub.id
                                GROUP BY s.brand_id ORDER BY MAX(lksub.lookid)", depot_id, filter_begdate, filter_enddate);

                builder.Sql.AppendLine(sqlStr);
            }

            // As in QueryByStyle, the batch only fills the builder's result table. The memo field
            // map is the only field information passed to Execute.
            builder.Execute(
                 new
                 {
                     memo = FieldType.NStringValue
                 });

            // Returns the generated table name. The per-brand rows, one per brand_id found in
            // b_looksub, are read from that table afterwards.
            return builder.TableName;


        }

        #endregion
    }


}
