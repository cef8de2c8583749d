/*
 * Builds and runs three retail sales reports on SQL Server, each writing its rows into a result
 * table whose name the method returns. Each method fills a SqlBuilderEntity with style and depot
 * permission filters and reads the P1021 value from the depot's parameter JSON. When that value is
 * positive and the caller is an employee user, the SQL moves the start of the date range later
 * through @begdate; otherwise the filter dates are used as given. The depot_id argument is spliced
 * into each WHERE clause as raw SQL. The size summary first queries which sizes were sold, then
 * builds one pivot column per size, while the other two methods each run a single SELECT INTO.
 */
using System;
using System.Linq;
using System.Text;

using Cloud.Public.Entity;
using Cloud.Public;

namespace RENVAREX.DefineReport.DataAccess
{
    public partial class DASaleStatisticsReport
    {
        /// <summary>
        /// 零售单品尺码汇总
        /// </summary>
        public string QueryByCodeSKU(DbReport db, string depot_id, CloudParamEntity param)
        {
            SqlBuilderEntity sbStyle = new SqlBuilderEntity(db);
            // Parses the paramjson setting of the caller's own depot (param.Depot_Id, not the
            // depot_id argument) into a DbObject; its P1021 value chooses the branch below.
            DbObject item = JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson")); sbStyle.AddPowerStyle(param);
            sbStyle.AddPowerDepot(param);
            // Both dates are escaped here once and then placed inside quotes in every SQL string
            // below; they are never parsed in C#, so SQL Server decides how each literal is read.
            string filter_begdate = EscapeSqlLiteral(param.Get("filter_begdate").Value);
            string filter_enddate = EscapeSqlLiteral(param.Get("filter_enddate").Value);
            // The two branches build the same SQL except for the date window. Here the start
            // becomes the later of filter_begdate and filter_enddate minus (P1021 + 1) days. With
            // P1021 = 6, begin day 1 and end day 30, DATEADD gives day 23 and DATEDIFF from day 1
            // is 22, not negative, so @begdate is day 23. With P1021 = 40 the shifted day falls
            // before day 1, DATEDIFF is negative, and day 1 is kept.
            if (item.GetInt32("P1021") > 0 && param.UserType == EnumUserType.Employe)
            {
                SqlBuilderEntity sbsize = new SqlBuilderEntity(db);
                sbsize.AddPowerStyle(param);//增加款式权限
                sbsize.AddPowerDepot(param);
                // Placeholders {1} and {4} both get P1021 + 1 and {2}/{5} the end date, which
                // yields the @begdate rule above. {6} takes depot_id as raw SQL, so it must be
                // empty or a predicate starting with AND for the WHERE to stay valid. The query
                // lists each distinct size sold in the window by showorder, and that order becomes
                // the order of the pivot columns.
                sbsize.Sql.Append(string.Format(@"  declare @begdate datetime
set @begdate=case when DATEDIFF(day, '{0}' ,DATEADD(DAY,-{1},'{2}'))<0 then '{3}' else  DATEADD(DAY,-{4},'{5}') end

select  distinct
                                      sz.sizeid sizename,sz.showorder
                            from    dbo.u_retail r (NOLOCK) ,
                                    dbo.u_retailsub rsub (NOLOCK) ,
                                    dbo.b_clothing clt (NOLOCK) ,
                                    #sty sty ,
                                    dbo.b_size sz (NOLOCK)
                            where   r.id = rsub.code
                                    and rsub.clothing_id = clt.id
                                    and clt.style_id = sty.id
                                    and clt.size_id = sz.id 
                                     and r.sure > 0
                                     {6}
                                     AND r.sure_date BETWEEN @begdate AND '{7}'
                            order by sz.showorder",
                    filter_begdate, item.GetInt32("P1021") + 1, filter_enddate, filter_begdate, item.GetInt32("P1021") + 1, filter_enddate, depot_id, filter_enddate));
                // Runs before the main SQL is built because the size list decides which columns
                // the main SELECT has; a null or empty result gives a report with no size columns.
                DbArray dblist_size = sbsize.Query(new { });

                SqlBuilderEntity sb = new SqlBuilderEntity(db);
                sb.AddPowerStyle(param);//增加款式权限
                // The depot permission filter goes into the main builder only when the caller
                // passes no depot condition, while the size query above always gets it.
                if (depot_id==null || depot_id=="")
                sb.AddPowerDepot(param);
                // This batch declares @begdate again with the same rule. It drops any leftover
                // #tempxstj and #tempsub so the SELECT INTO statements do not fail on a table that
                // already exists in the session. It then puts one row of window totals into
                // #tempsub (quantity, quantity times s_price, fcalcsums) and the matching sale
                // lines into #tempxstj. The LEFT JOIN to vip_user keeps lines with no member;
                // their vipcode and vip_name are NULL.
                sb.Sql.Append(string.Format(@"declare @begdate datetime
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
                                    rsub.fcalcsums,
                                    r.code,r.id
  , vip.vipcode
  , vip.name AS vip_name
                            INTO    #tempxstj
                            FROM    
    dbo.u_retail r (NOLOCK)
INNER JOIN u_retailsub rsub (NOLOCK) ON r.id = rsub.code
INNER JOIN b_clothing clt (NOLOCK) ON rsub.clothing_id = clt.id
INNER JOIN #sty sty ON sty.id = clt.style_id
LEFT JOIN vip_user vip (NOLOCK) ON vip.id = r.vipuser_id
                                    --dbo.u_retail r (NOLOCK) ,
                                    --dbo.u_retailsub rsub (NOLOCK) ,
                                    --dbo.b_clothing clt (NOLOCK) ,
                                    --#sty sty
                            WHERE   1 = 1
  {8}
                                        AND r.sure > 0
                                        AND r.sure_date BETWEEN @begdate AND '{9}';",
                    filter_begdate, item.GetInt32("P1021") + 1, filter_enddate, filter_begdate, item.GetInt32("P1021") + 1, filter_enddate, depot_id, filter_enddate, depot_id, filter_enddate));

                #region 尺码
                sb.Sql.AppendLine(" ");
                
                // Opens the final SELECT. xuhao numbers the output rows by style and colour, and
                // code is the largest receipt code in each group. The column list ends on a comma
                // so the size columns and fixed totals can follow.
                sb.Sql.Append(@" select  
    ROW_NUMBER() OVER (ORDER BY s.styleid, cl.colorid) AS xuhao
  , xstj.vipcode
  , xstj.vip_name ,
                                     MAX(xstj.code) code,
		                            max(s.styleid) styleid ,
                                    max(s.s_name) stylename ,
                                    max(cl.colorid) colorid ,
                                    max(cl.colorname) colorname , ");
                sb.Sql.AppendLine("  ");
                // A null or empty size list skips the loop, and the fixed columns follow the
                // descriptive ones directly.
                if (dblist_size != null && dblist_size.Count != 0)
                {
                    for (int j = 0; j < dblist_size.Count; j++)
                    {
                        // Sizes with an empty name are skipped, since they would yield a column
                        // with an empty alias.
                        if (((DbObject)dblist_size[j])["sizename"].ToString() != "")
                        {
                            // Each size becomes one column. For sizes S and M this appends
                            // sum(case sz.sizeid when 'S' then xstj.nums else null end) as 'S',
                            // and the same for M. Because the else branch is null, a group with no
                            // M sales shows NULL rather than 0. The name is escaped both as the
                            // compared literal and as the alias, and the trailing comma is closed
                            // by the columns appended next.
                            sb.Sql.Append(" sum(case sz.sizeid when '").Append(EscapeSqlLiteral(((DbObject)dblist_size[j])["sizename"].ToString())).Append("' then xstj.nums else null end) as '").Append(EscapeSqlLiteral(((DbObject)dblist_size[j])["sizename"].ToString())).Append("',").AppendLine(" ");
                        }
                    }
                }

                // #tempsub holds one row and is joined with no condition, so MAX(sub.x) in every
                // group is the window total. Each ratio is a percentage of that total and returns
                // 0 when the total is 0, avoiding division by zero. For example, 5 units against
                // 200 gives 5 / (200 * 1.000000) * 100 = 2.5, and the multiplier keeps the count
                // division decimal. dis_amts is nums times (x_price minus s_price): 2 units at 100
                // sold at 80 give 40. Groups are style, colour and member, so sales with no member
                // form one NULL-member group per style and colour.
                sb.Sql.AppendLine(string.Format(@" CAST(AVG(xstj.j_cost) AS NUMERIC(18, 6)) j_cost ,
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
  , xstj.vipcode
  , xstj.vip_name
                            ORDER BY s.styleid ,
                                    cl.colorid"));
                #endregion
                // Runs the whole batch; the rows land in the table the builder names, and that
                // name is what the caller receives.
                sb.Execute(new { });
                return sb.TableName;
            }
            else
            {
                // Same report over the full filter range: the dates go straight into BETWEEN and
                // no @begdate is declared.
                SqlBuilderEntity sbsize = new SqlBuilderEntity(db);
                sbsize.AddPowerStyle(param);//增加款式权限
                sbsize.AddPowerDepot(param);
                // {0} is depot_id as raw SQL, and {1}/{2} are the escaped begin and end dates. As
                // in the other branch, the sold sizes come back in showorder to drive the pivot
                // columns.
                sbsize.Sql.Append(string.Format(@"  select  distinct
                                      sz.sizeid sizename,sz.showorder
                            from    dbo.u_retail r (NOLOCK) ,
                                    dbo.u_retailsub rsub (NOLOCK) ,
                                    dbo.b_clothing clt (NOLOCK) ,
                                    #sty sty ,
                                    dbo.b_size sz (NOLOCK)
                            where   r.id = rsub.code
                                    and rsub.clothing_id = clt.id
                                    and clt.style_id = sty.id
                                    and clt.size_id = sz.id 
                                     and r.sure > 0
                                     {0}
                                    and r.sure_date between '{1}'
                                                    and     '{2}'
                            order by sz.showorder; ",
                        depot_id, filter_begdate, filter_enddate));
                DbArray dblist_size = sbsize.Query(new { });

                SqlBuilderEntity sb = new SqlBuilderEntity(db);
                sb.AddPowerStyle(param);//增加款式权限
                // Same rule as the other branch: depot permission is added only when no depot
                // condition is passed.
                if (depot_id == null || depot_id == "")
                sb.AddPowerDepot(param);
                // Same temp-table steps as the other branch. depot_id is reused as {0} in both
                // WHERE clauses so #tempsub totals and #tempxstj lines cover the same sales; with
                // different filters the ratios would be measured against a different base.
                sb.Sql.Append(string.Format(@"IF OBJECT_ID('tempdb..#tempxstj') <> 0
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
  , vip.vipcode
  , vip.name AS vip_name
                            INTO    #tempxstj
                            FROM    
    dbo.u_retail r (NOLOCK)
INNER JOIN u_retailsub rsub (NOLOCK) ON r.id = rsub.code
INNER JOIN b_clothing clt (NOLOCK) ON rsub.clothing_id = clt.id
INNER JOIN #sty sty ON sty.id = clt.style_id
LEFT JOIN vip_user vip (NOLOCK) ON vip.id = r.vipuser_id
                                    --dbo.u_retail r (NOLOCK) ,
                                    --dbo.u_retailsub rsub (NOLOCK) ,
                                    --dbo.b_clothing clt (NOLOCK) ,
                                    --#sty sty
                            WHERE   1 = 1
                                    {0}
                                    AND r.sure > 0
                                    AND r.sure_date BETWEEN '{1}'
                                                    AND     '{2}';",
                    depot_id, filter_begdate, filter_enddate));
                #region 尺码
                sb.Sql.AppendLine(" ");

                // Same opening columns as the other branch; both copies must stay in step, since
                // callers read the same column names.
                sb.Sql.Append(@" select  
    ROW_NUMBER() OVER (ORDER BY s.styleid, cl.colorid) AS xuhao
  , xstj.vipcode
  , xstj.vip_name ,
                                     MAX(xstj.code) code,
		                            max(s.styleid) styleid ,
                                    max(s.s_name) stylename ,
                                    max(cl.colorid) colorid ,
                                    max(cl.colorname) colorname , ");
                sb.Sql.AppendLine("  ");
                // Builds the per-size pivot columns exactly as in the other branch, skipping empty
                // size names.
                if (dblist_size != null && dblist_size.Count != 0)
                {
                    for (int j = 0; j < dblist_size.Count; j++)
                    {
                        if (((DbObject)dblist_size[j])["sizename"].ToString() != "")
                        {
                            sb.Sql.Append(" sum(case sz.sizeid when '").Append(EscapeSqlLiteral(((DbObject)dblist_size[j])["sizename"].ToString())).Append("' then xstj.nums else null end) as '").Append(EscapeSqlLiteral(((DbObject)dblist_size[j])["sizename"].ToString())).Append("',").AppendLine(" ");
                        }
                    }
                }

                // Identical totals, ratio guards and grouping to the other branch, so a change to
                // one block needs the same change here.
                sb.Sql.AppendLine(string.Format(@" CAST(AVG(xstj.j_cost) AS NUMERIC(18, 6)) j_cost ,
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
  , xstj.vipcode
  , xstj.vip_name
                            ORDER BY s.styleid ,
                                    cl.colorid"));
                #endregion
                // Executes the batch and returns the name of the table holding the rows.
                sb.Execute(new { });
                return sb.TableName;
            }
        }

        /// <summary>
        /// 导购销售明细
        /// </summary>
        public string QuerybycodeSKUEmp(DbReport db, string depot_id, CloudParamEntity param)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            DbObject item = JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson")); 
            sb.AddPowerStyle(param);
            // Unlike the size summary, this report and the price analysis below always add the
            // depot permission filter, even when depot_id is supplied.
            sb.AddPowerDepot(param);
            string filter_begdate = EscapeSqlLiteral(param.Get("filter_begdate").Value);
            string filter_enddate = EscapeSqlLiteral(param.Get("filter_enddate").Value);
            // With a positive P1021 for an employee user, the start date is moved later by the
            // same rule as in QueryByCodeSKU; otherwise the full filter range is used.
            if (item.GetInt32("P1021") > 0 && param.UserType == EnumUserType.Employe)
            {
                // Produces one row per sale line with no aggregation. Each row carries
                // quantity-times-price totals for j_price, x_price, s_price and fcalcprice, the
                // style attributes, and employee, supplier and member details. Those details come
                // through LEFT JOINs, so lines without them still appear with NULLs. xuhao is
                // numbered by ascending sure_date, receipt code and clothingid, independent of the
                // descending ORDER BY on the statement. {6} is depot_id as raw SQL.
                string sbstr = string.Format(@" declare @begdate datetime
set @begdate=case when DATEDIFF(day, '{0}' ,DATEADD(DAY,-{1},'{2}'))<0 then '{3}' else  DATEADD(DAY,-{4},'{5}') end


SELECT ROW_NUMBER() OVER(ORDER BY r.sure_date,r.code,clo.clothingid) AS xuhao,
       r.code,emp.code as emp_code,emp.name as emp_name,
       clo.clothingid,sty.styleid,sty.s_name as style_s_name,
       clo.colorid,col.colorname ,clo.sizeid,
       a.j_price,a.x_price,a.discount,a.s_price,a.fcalcprice,a.nums,
       a.j_price*a.nums as jsums, 
       a.x_price*a.nums as xsums, 
       a.s_price*a.nums as ssums, 
       a.fcalcprice*a.nums as fcalcpricesums,
       sty.st_year,sty.st_month,sty.st_type,
       sty.st_sex,sty.st_pitch,sty.st_xl,
       sty.st_dl,sty.st_patern,vip.vipcode,vip.name as vip_name,
       supp.s_name as supplier_s_name
INTO @@temptable
FROM dbo.u_retailsub a (NOLOCK)
inner join dbo.b_clothing clo (NOLOCK) on a.clothing_id=clo.id
inner join #sty stysub on clo.style_id=stysub.id
inner join dbo.b_style sty (NOLOCK) on clo.style_id=sty.id
inner join dbo.u_retail r (NOLOCK) on a.code=r.id
inner join dbo.b_color col (NOLOCK) on clo.color_id=col.id                            
left join dbo.b_employe emp (NOLOCK) on a.emp_id=emp.id
left join dbo.b_supplier supp (NOLOCK) on sty.supplier_id=supp.id
left join dbo.vip_user vip (NOLOCK) on r.vipuser_id=vip.id
where r.sure>=1  {6} AND r.sure_date BETWEEN @begdate AND '{7}'   order by r.sure_date desc",
                    filter_begdate, item.GetInt32("P1021") + 1, filter_enddate, filter_begdate, item.GetInt32("P1021") + 1, filter_enddate, depot_id, filter_enddate);
                sb.Sql.AppendLine(sbstr);
            }
            else
            {
                // Same detail query, with the escaped filter dates used directly in BETWEEN.
                string sbstr = string.Format(@"
SELECT ROW_NUMBER() OVER(ORDER BY r.sure_date,r.code,clo.clothingid) AS xuhao,
       r.code,emp.code as emp_code,emp.name as emp_name,
       clo.clothingid,sty.styleid,sty.s_name as style_s_name,
       clo.colorid,col.colorname ,clo.sizeid,
       a.j_price,a.x_price,a.discount,a.s_price,a.fcalcprice,a.nums,
       a.j_price*a.nums as jsums, 
       a.x_price*a.nums as xsums, 
       a.s_price*a.nums as ssums, 
       a.fcalcprice*a.nums as fcalcpricesums,
       sty.st_year,sty.st_month,sty.st_type,
       sty.st_sex,sty.st_pitch,sty.st_xl,
       sty.st_dl,sty.st_patern,vip.vipcode,vip.name as vip_name,
       supp.s_name as supplier_s_name
INTO @@temptable
FROM dbo.u_retailsub a (NOLOCK)
inner join dbo.b_clothing clo (NOLOCK) on a.clothing_id=clo.id
inner join #sty stysub on clo.style_id=stysub.id
inner join dbo.b_style sty (NOLOCK) on clo.style_id=sty.id
inner join dbo.u_retail r (NOLOCK) on a.code=r.id
inner join dbo.b_color col (NOLOCK) on clo.color_id=col.id                            
left join dbo.b_employe emp (NOLOCK) on a.emp_id=emp.id
left join dbo.b_supplier supp (NOLOCK) on sty.supplier_id=supp.id
left join dbo.vip_user vip (NOLOCK) on r.vipuser_id=vip.id
where r.sure>=1 {0} AND r.sure_date BETWEEN '{1}' AND '{2}'   order by r.sure_date desc;", depot_id, filter_begdate, filter_enddate);
                sb.Sql.AppendLine(sbstr);
            }
            // Both branches only append text, so this single Execute runs whichever query was
            // chosen.
            sb.Execute(new { });
            return sb.TableName;
        }

        /// <summary>
        /// 实际售价分析表
        /// </summary>
        public string Querybycodesprice(DbReport db, string depot_id, CloudParamEntity param)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            DbObject item = JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson")); 
            sb.AddPowerStyle(param);
            sb.AddPowerDepot(param);
            string filter_begdate = EscapeSqlLiteral(param.Get("filter_begdate").Value);
            string filter_enddate = EscapeSqlLiteral(param.Get("filter_enddate").Value);
            // Same P1021 and employee check as the other reports; only the date window differs
            // between the branches.
            if (item.GetInt32("P1021") > 0 && param.UserType == EnumUserType.Employe)
            {
                // Groups sale lines by depot short name and actual unit price, giving units and
                // amount per price point. For example, lines of 1 and 3 units at 80 in one depot
                // become one row with nums 4 and spsums 320. The inner join to #sty keeps only
                // lines whose style is in that table. xuhao runs by depot name and then price.
                string sbstr = string.Format(@"
declare @begdate datetime
set @begdate=case when DATEDIFF(day, '{0}' ,DATEADD(DAY,-{1},'{2}'))<0 then '{3}' else  DATEADD(DAY,-{4},'{5}') end


SELECT ROW_NUMBER() OVER ( ORDER BY dep.s_name,a.s_price asc) AS xuhao,
       dep.s_name as depot_s_name,a.s_price, sum(a.nums) as nums,sum(a.s_price*a.nums)spsums
INTO @@temptable
FROM dbo.u_retailsub a (NOLOCK)
inner join dbo.b_clothing clo (NOLOCK) on a.clothing_id=clo.id
inner join #sty stysub on clo.style_id=stysub.id
inner join dbo.b_style sty (NOLOCK) on clo.style_id=sty.id
inner join dbo.u_retail r (NOLOCK) on a.code=r.id
inner join dbo.b_depot dep on r.depot_id=dep.id                          
where r.sure>=1  {6} and r.sure_date  BETWEEN @begdate AND '{7}'
group by dep.s_name,a.s_price
order by a.s_price asc;", filter_begdate, item.GetInt32("P1021") + 1, filter_enddate, filter_begdate, item.GetInt32("P1021") + 1, filter_enddate, depot_id, filter_enddate);
                sb.Sql.AppendLine(sbstr);
            }
            else
            {
                // Same grouping over the full filter range, with depot_id as {0} and the escaped
                // dates as {1} and {2}.
                string sbstr = string.Format(@"
SELECT ROW_NUMBER() OVER ( ORDER BY dep.s_name,a.s_price asc) AS xuhao,
       dep.s_name as depot_s_name,a.s_price, sum(a.nums) as nums,sum(a.s_price*a.nums)spsums
INTO @@temptable
FROM dbo.u_retailsub a (NOLOCK)
inner join dbo.b_clothing clo (NOLOCK) on a.clothing_id=clo.id
inner join #sty stysub on clo.style_id=stysub.id
inner join dbo.b_style sty (NOLOCK) on clo.style_id=sty.id
inner join dbo.u_retail r (NOLOCK) on a.code=r.id
inner join dbo.b_depot dep on r.depot_id=dep.id                          
where r.sure>=1  {0} and r.sure_date BETWEEN '{1}' AND '{2}'   
group by dep.s_name,a.s_price
order by a.s_price asc;", depot_id, filter_begdate, filter_enddate);
                sb.Sql.AppendLine(sbstr);
            }
            // Executes the chosen statement and returns the result table name.
            sb.Execute(new { });
            return sb.TableName;
        }
    }
}
