/*
 * Builds and runs two SQL Server reports over confirmed retail sale lines, broken down by depot,
 * promotion and either the style's st_xl or its st_type value. Each method reads a settings object
 * through Getparms, registers the style and depot permission calls on a fresh SqlBuilderEntity,
 * and escapes the two filter dates. It then picks one of two scripts: when P1021 is positive for
 * user type J, the start date is pulled up to a trailing window before the end date; otherwise the
 * requested range is used as given. Each script fills three temp tables in order (range totals,
 * detail lines, promotion labels), aggregates them into @@temptable, executes the batch and
 * returns the builder's TableName.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System;

namespace RENVAREX.DefineReport.DataAccess
{
    public partial class DASaleStatisticsReport
    {

        /// <summary>
        /// Groups sales by depot, promotion and sty.st_xl. depot_id is not a value but a SQL
        /// fragment spliced verbatim right after the style join in both WHERE clauses, so it must
        /// be empty or a complete condition that begins with AND. The same fragment limits both the
        /// totals row and the detail rows, so every ratio is a share of one consistent scope.
        /// </summary>
        public string QueryByCxxl(DbReport db, string depot_id, CloudParamEntity param)
        {
            // One builder per call holds the permission setup and the appended script, and after
            // Execute it supplies the name that is returned.
            SqlBuilderEntity build = new SqlBuilderEntity(db);

            // Settings come from the paramjson string of the Getparms result for param.Depot_Id,
            // not for the depot_id argument. Only P1021 is read from them, and it decides which
            // date window the script uses.
            DbObject parm = JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));

            //权限判断
            build.AddPowerStyle(param);
            //仓库
            build.AddPowerDepot(param);

            // A null filter value becomes an empty string, and each single quote is doubled
            // because the value is placed inside a quoted SQL literal. For example, a'b becomes
            // a''b, so the literal ends where it should. An empty value reaches the script as ''.
            string begDate = (param.Get("filter_begdate").Value ?? string.Empty).Replace("'", "''");
            // The end date gets the same treatment and is the upper bound of every BETWEEN in both
            // scripts, as well as the anchor for the trailing window.
            string endDate = (param.Get("filter_enddate").Value ?? string.Empty).Replace("'", "''");

            #region Sql构造

            // The start date is recalculated only when P1021 is above zero and the user type is J.
            // A zero or negative P1021, or any other user type, falls through to the plain
            // requested range.
            if (parm.GetInt32("P1021") > 0 && param.UserType == EnumUserType.J)
            {
                // @begdate is the later of begDate and endDate minus (P1021 + 1) days. With P1021
                // = 6 and a begin 30 days before the end, DATEDIFF gives 23, which is not
                // negative, so the window starts 7 days before the end. With a begin only 3 days
                // before the end, DATEDIFF gives -4 and begDate is kept. The arguments map {0} and
                // {3} to begDate, {1} and {4} to the offset, {2}, {5}, {7} and {9} to endDate, and
                // {6} and {8} to depot_id.
                string sql = string.Format(@" declare @begdate datetime
set @begdate=case when DATEDIFF(day, '{0}' ,DATEADD(DAY,-{1},'{2}'))<0 then '{3}' else  DATEADD(DAY,-{4},'{5}') end

IF OBJECT_ID('tempdb..#tempxstj') <> 0
                                    DROP TABLE #tempxstj;
    
                                IF OBJECT_ID('tempdb..#tempsub') <> 0
                                    DROP TABLE #tempsub;

                                IF OBJECT_ID('tempdb..#tempcx') <> 0
                                    DROP TABLE #tempcx;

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

                                SELECT  r.id as retail_id,
                                        r.depot_id,
                                        rsub.clothing_id ,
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
                        
                                        SELECT pro.code as cxcode,xstj.retail_id,xstj.clothing_id,
                                        STUFF((SELECT ','+ act_name FROM u_salespro_act t2,u_retailsalesact t3 WHERE t2.id=t3.salesact_id AND t3.code = xstj.retail_id for xml path('')),1,1,'') AS cxname
                                        INTO #tempcx
                                        FROM #tempxstj xstj
                                        INNER JOIN u_retailsalesact actsub (NOLOCK) ON  xstj.retail_id=actsub.code --AND xstj.clothing_id=actsub.clothing_id
                                        INNER JOIN u_salespro_act proact (NOLOCK) ON actsub.salesact_id=proact.id
                                        INNER JOIN u_salespro pro (NOLOCK) ON proact.code=pro.id
                                        GROUP BY xstj.retail_id,xstj.clothing_id,pro.code;

                                       SELECT  ROW_NUMBER() OVER ( ORDER BY     cx.cxcode,dpt.depotid,sty.st_xl) AS xuhao ,
                                        dpt.depotid,dpt.s_name AS depot_name,cx.cxcode,CASE WHEN NULLIF(cx.cxname,NULL) IS NULL THEN '正价' ELSE cx.cxname END as cxname,
                                        sty.st_xl,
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
                                        FROM #tempsub sub, #tempxstj xstj 
                                        LEFT JOIN dbo.b_depot dpt (NOLOCK) ON xstj.depot_id=dpt.id
                                        LEFT JOIN  dbo.b_clothing clt (NOLOCK) ON xstj.clothing_id=clt.id
                                        LEFT JOIN dbo.b_style sty (NOLOCK) ON clt.style_id=sty.id
                                        LEFT JOIN #tempcx cx (NOLOCK) ON  xstj.retail_id=cx.retail_id AND xstj.clothing_id=cx.clothing_id
                                        GROUP BY dpt.depotid,dpt.s_name,cx.cxcode,cx.cxname,sty.st_xl
                                        "
, begDate, parm.GetInt32("P1021") + 1, endDate, begDate, parm.GetInt32("P1021") + 1, endDate,depot_id,endDate, depot_id, endDate);

                // Both temp-table selects join a #sty table that this script never creates, so
                // that table has to exist in the session when the batch runs. The permission calls
                // above are made on this builder before the script is appended.
                build.Sql.AppendLine(sql);
            }
            else
            {
                // Dropping the three temp tables first lets the batch run again in one session,
                // because SELECT INTO fails on a table that already exists. #tempsub holds a
                // single row of range totals (quantity, quantity times s_price, and fcalcsums)
                // under exactly the same filters as #tempxstj, which keeps one row per sale line.
                // #tempcx gives each line of a sale linked to a promotion activity that
                // promotion's code plus a comma list of every activity name on the sale, with
                // STUFF removing the leading comma. The join is by sale id only, so every line of
                // such a sale is labelled.
                string sql = string.Format(@"IF OBJECT_ID('tempdb..#tempxstj') <> 0
                                    DROP TABLE #tempxstj;
    
                                IF OBJECT_ID('tempdb..#tempsub') <> 0
                                    DROP TABLE #tempsub;

                                IF OBJECT_ID('tempdb..#tempcx') <> 0
                                    DROP TABLE #tempcx;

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

                                SELECT  r.id as retail_id,
                                        r.depot_id,
                                        rsub.clothing_id ,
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
                        
                                        SELECT pro.code as cxcode,xstj.retail_id,xstj.clothing_id,
                                        STUFF((SELECT ','+ act_name FROM u_salespro_act t2,u_retailsalesact t3 WHERE t2.id=t3.salesact_id AND t3.code = xstj.retail_id for xml path('')),1,1,'') AS cxname
                                        INTO #tempcx
                                        FROM #tempxstj xstj
                                        INNER JOIN u_retailsalesact actsub (NOLOCK) ON  xstj.retail_id=actsub.code --AND xstj.clothing_id=actsub.clothing_id
                                        INNER JOIN u_salespro_act proact (NOLOCK) ON actsub.salesact_id=proact.id
                                        INNER JOIN u_salespro pro (NOLOCK) ON proact.code=pro.id
                                        GROUP BY xstj.retail_id,xstj.clothing_id,pro.code;

                                       SELECT  ROW_NUMBER() OVER ( ORDER BY     cx.cxcode,dpt.depotid,sty.st_xl) AS xuhao ,
                                        dpt.depotid,dpt.s_name AS depot_name,cx.cxcode,CASE WHEN NULLIF(cx.cxname,NULL) IS NULL THEN '正价' ELSE cx.cxname END as cxname,
                                        sty.st_xl,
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
                                        FROM #tempsub sub, #tempxstj xstj 
                                        LEFT JOIN dbo.b_depot dpt (NOLOCK) ON xstj.depot_id=dpt.id
                                        LEFT JOIN  dbo.b_clothing clt (NOLOCK) ON xstj.clothing_id=clt.id
                                        LEFT JOIN dbo.b_style sty (NOLOCK) ON clt.style_id=sty.id
                                        LEFT JOIN #tempcx cx (NOLOCK) ON  xstj.retail_id=cx.retail_id AND xstj.clothing_id=cx.clothing_id
                                        GROUP BY dpt.depotid,dpt.s_name,cx.cxcode,cx.cxname,sty.st_xl
                                        ", depot_id, begDate, endDate);
                // In the final SELECT, the one-row #tempsub is cross joined to every line, so
                // MAX(sub.x) just carries the range total through GROUP BY. Each ratio is the
                // group's share times 100; for example, 30 of 120 units gives a num_ratio of 25,
                // and a zero total yields 0 instead of a divide error. The 1.000000 factor keeps
                // the quantity ratio decimal, so 3 of 8 gives 37.5 instead of 0 if both counts are
                // integers. Lines with no #tempcx match get the cxname 正价 and a null cxcode.
                build.Sql.AppendLine(sql);
            }
            #endregion
            // Runs everything appended to build.Sql with a default ExecuteOption. The steps run in
            // the order written, so each temp table is filled before the next select reads it.
            // dis_amts sums nums times (x_price minus s_price); for example, 2 units listed at 100
            // and sold at 80 add 40.
            build.Execute(new ExecuteOption());

            // Returns build.TableName rather than rows; the method produces no other result.
            return build.TableName;
        }

        /// <summary>
        /// Follows the same steps as QueryByCxxl, but rows are grouped and numbered by sty.st_type
        /// instead of st_xl, and the final SELECT also left joins b_color on the clothing's
        /// color_id. The four scripts in these two methods repeat the same temp-table steps, so a
        /// change to one step has to be repeated in all of them to keep the reports matching.
        /// </summary>
        public string QueryByCxtype(DbReport db, string depot_id, CloudParamEntity param)
        {
            // A separate builder from QueryByCxxl, so each call's script and result name stay
            // independent.
            SqlBuilderEntity build = new SqlBuilderEntity(db);

            // As above, the settings are looked up by param.Depot_Id, and only P1021 is used from
            // them.
            DbObject parm = JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));

            //权限判断
            build.AddPowerStyle(param);
            //仓库
            build.AddPowerDepot(param);

            // The quote doubling matters here too, because the begin date lands inside quoted
            // literals in both scripts and twice in the DATEDIFF and CASE expression.
            string begDate = (param.Get("filter_begdate").Value ?? string.Empty).Replace("'", "''");
            // The end date appears four times in the window script and once in the plain one,
            // always inside quotes.
            string endDate = (param.Get("filter_enddate").Value ?? string.Empty).Replace("'", "''");

            #region Sql构造

            // Uses the same switch as QueryByCxxl, so both reports use the same window for the
            // same user and settings.
            if (parm.GetInt32("P1021") > 0 && param.UserType == EnumUserType.J)
            {
                // Differs from the QueryByCxxl window script only in the grouping column, and the
                // placeholder order is identical: {6} and {8} take depot_id, while {7} and {9}
                // take endDate. For example, with P1021 = 0 and a requested begin earlier than the
                // end, @begdate becomes endDate minus 1 day.
                string sql = string.Format(@" declare @begdate datetime
set @begdate=case when DATEDIFF(day, '{0}' ,DATEADD(DAY,-{1},'{2}'))<0 then '{3}' else  DATEADD(DAY,-{4},'{5}') end

IF OBJECT_ID('tempdb..#tempxstj') <> 0
                                    DROP TABLE #tempxstj;
    
                                IF OBJECT_ID('tempdb..#tempsub') <> 0
                                    DROP TABLE #tempsub;

                                IF OBJECT_ID('tempdb..#tempcx') <> 0
                                    DROP TABLE #tempcx;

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

                                SELECT  r.id as retail_id,
                                        r.depot_id,
                                        rsub.clothing_id ,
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


                                        SELECT pro.code as cxcode,xstj.retail_id,xstj.clothing_id,
                                        STUFF((SELECT ','+ act_name FROM u_salespro_act t2,u_retailsalesact t3 WHERE t2.id=t3.salesact_id AND t3.code = xstj.retail_id for xml path('')),1,1,'') AS cxname
                                        INTO #tempcx
                                        FROM #tempxstj xstj
                                        INNER JOIN u_retailsalesact actsub (NOLOCK) ON  xstj.retail_id=actsub.code --AND xstj.clothing_id=actsub.clothing_id
                                        INNER JOIN u_salespro_act proact (NOLOCK) ON actsub.salesact_id=proact.id
                                        INNER JOIN u_salespro pro (NOLOCK) ON proact.code=pro.id
                                        GROUP BY xstj.retail_id,xstj.clothing_id,pro.code;

                                       SELECT  ROW_NUMBER() OVER ( ORDER BY     cx.cxcode,dpt.depotid,sty.st_type) AS xuhao ,
                                        dpt.depotid,dpt.s_name AS depot_name,cx.cxcode,CASE WHEN NULLIF(cx.cxname,NULL) IS NULL THEN '正价' ELSE cx.cxname END as cxname,
                                        sty.st_type,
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
                                        FROM #tempsub sub, #tempxstj xstj 
                                        LEFT JOIN dbo.b_depot dpt (NOLOCK) ON xstj.depot_id=dpt.id
                                        LEFT JOIN  dbo.b_clothing clt (NOLOCK) ON xstj.clothing_id=clt.id
                                        LEFT JOIN dbo.b_style sty (NOLOCK) ON clt.style_id=sty.id
                                        LEFT JOIN dbo.b_color col (NOLOCK) ON clt.color_id=col.id
                                        LEFT JOIN #tempcx cx (NOLOCK) ON  xstj.retail_id=cx.retail_id AND xstj.clothing_id=cx.clothing_id
                                        GROUP BY dpt.depotid,dpt.s_name,cx.cxcode,cx.cxname,sty.st_type
                                        ", begDate, parm.GetInt32("P1021") + 1, endDate, begDate, parm.GetInt32("P1021") + 1, endDate, depot_id, endDate, depot_id, endDate);

                // Appended as one block, so the #sty join again depends on that table being
                // present in the session at execution.
                build.Sql.AppendLine(sql);
            }
            else
            {
                // In this plain-range script, {0} is the depot_id fragment used in both WHERE
                // clauses, and {1} and {2} bound r.sure_date, with BETWEEN including both ends.
                // Only sales with sure above zero are counted, in the totals as well as the
                // detail, so the ratios compare like with like.
                string sql = string.Format(@"IF OBJECT_ID('tempdb..#tempxstj') <> 0
                                    DROP TABLE #tempxstj;
    
                                IF OBJECT_ID('tempdb..#tempsub') <> 0
                                    DROP TABLE #tempsub;

                                IF OBJECT_ID('tempdb..#tempcx') <> 0
                                    DROP TABLE #tempcx;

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

                                SELECT  r.id as retail_id,
                                        r.depot_id,
                                        rsub.clothing_id ,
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
                        
                                        SELECT pro.code as cxcode,xstj.retail_id,xstj.clothing_id,
                                        STUFF((SELECT ','+ act_name FROM u_salespro_act t2,u_retailsalesact t3 WHERE t2.id=t3.salesact_id AND t3.code = xstj.retail_id for xml path('')),1,1,'') AS cxname
                                        INTO #tempcx
                                        FROM #tempxstj xstj
                                        INNER JOIN u_retailsalesact actsub (NOLOCK) ON  xstj.retail_id=actsub.code --AND xstj.clothing_id=actsub.clothing_id
                                        INNER JOIN u_salespro_act proact (NOLOCK) ON actsub.salesact_id=proact.id
                                        INNER JOIN u_salespro pro (NOLOCK) ON proact.code=pro.id
                                        GROUP BY xstj.retail_id,xstj.clothing_id,pro.code;

                                       SELECT  ROW_NUMBER() OVER ( ORDER BY     cx.cxcode,dpt.depotid,sty.st_type) AS xuhao ,
                                        dpt.depotid,dpt.s_name AS depot_name,cx.cxcode,CASE WHEN NULLIF(cx.cxname,NULL) IS NULL THEN '正价' ELSE cx.cxname END as cxname,
                                        sty.st_type,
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
                                        FROM #tempsub sub, #tempxstj xstj 
                                        LEFT JOIN dbo.b_depot dpt (NOLOCK) ON xstj.depot_id=dpt.id
                                        LEFT JOIN  dbo.b_clothing clt (NOLOCK) ON xstj.clothing_id=clt.id
                                        LEFT JOIN dbo.b_style sty (NOLOCK) ON clt.style_id=sty.id
                                        LEFT JOIN dbo.b_color col (NOLOCK) ON clt.color_id=col.id
                                        LEFT JOIN #tempcx cx (NOLOCK) ON  xstj.retail_id=cx.retail_id AND xstj.clothing_id=cx.clothing_id
                                        GROUP BY dpt.depotid,dpt.s_name,cx.cxcode,cx.cxname,sty.st_type
                                        ", depot_id, begDate, endDate);
                // The final SELECT numbers rows by cxcode, depotid and st_type. Grouping also on
                // cxname means one promotion code with different activity lists gives separate
                // rows.
                build.Sql.AppendLine(sql);
            }
            #endregion
            // Executes the batch with a default ExecuteOption. The steps run in their written
            // order, so the totals, detail and label tables are filled before the final
            // aggregation reads them.
            build.Execute(new ExecuteOption());

            // Returns build.TableName rather than rows, just as QueryByCxxl does.
            return build.TableName;
        }
    }
}
