/*
 * Builds a retail sales report with one column per payment method, in four steps chained by
 * temporary-table names. QueryMainReport writes one row per bill and nonzero payment line in the
 * date range. QueryColumn maps the distinct payment methods in that table to column1, column2 and
 * so on by showorder, and QueryColumnNumber returns the highest column index. QueryData_Pivot uses
 * both tables and that count to pivot into one row per bill. Depot users see only their own depot,
 * and their depot's paramjson value P1021 can move the start date later; other users are limited
 * by #dpt.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System.Linq;
using System.Text;

namespace RENVAREX.DefineReport.DataAccess
{
    public class DARetailSkfsNewReport
    {
        public string QueryMainReport(DbReport db, CloudParamEntity param)
        {
            SqlBuilderEntity qs = new SqlBuilderEntity(db);
            // Only non-depot users get the #dpt permission table. Depot users are filtered by
            // @depot_id instead, so the WHERE clauses below follow the same test.
            if (param.UserType != EnumUserType.Depot)
            {
                qs.AddPowerDepot(param);
            }


            // P1021 is read from the paramjson of the depot in param.Depot_Id for every user type,
            // but only the depot-user branches use the @begdate it produces.
            DbObject jsonobj = JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));

            //开始日期，结束日期
            string filter_begdate = param.Get("filter_begdate").Value;
            string filter_enddate = param.Get("filter_enddate").Value;
           

            // @begdate is the later of @query_begdate and @query_enddate minus (P1021+1) days.
            // With P1021 = 6 and a 30-day range, DATEDIFF is positive, so @begdate becomes the end
            // date minus 7 days. With a 3-day range it is negative, so @query_begdate is kept.
            // #temp1 collects the employees on each bill, and its statement ends with the WHERE
            // appended next.
            qs.AppendLine(string.Format(@"
declare @begdate datetime
set @begdate=case when DATEDIFF(day, @query_begdate ,DATEADD(DAY,-{0},@query_enddate))<0 then @query_begdate else  DATEADD(DAY,-{1},@query_enddate) end


IF OBJECT_ID('tempdb..#temp1') <> 0 DROP TABLE #temp1
SELECT a.id,c.code AS empcode,c.name AS empname
INTO #temp1
FROM u_retail a (NOLOCK)
INNER JOIN u_retailemp b (NOLOCK) ON a.id = b.code
LEFT JOIN b_employe c (NOLOCK) ON c.id = b.emp_id", jsonobj.GetInt32("P1021") + 1, jsonobj.GetInt32("P1021") + 1));


            // This branch and the one after the main SELECT append the same WHERE text, so #temp1
            // and the report cover the same bills. A change to one must be made to both.
            if (param.UserType != EnumUserType.Depot)
            {
                qs.AppendLine(@"INNER JOIN #dpt t1 ON t1.id=a.depot_id
                                      WHERE sure>0 AND a.sure_date BETWEEN @query_begdate AND @query_enddate;");
            }
            else
            {

                // The UserType test repeats the enclosing else and is always true here, so only
                // P1021 > 0 decides. A P1021 of 0 or less keeps the full requested range.
                if (jsonobj.GetInt32("P1021") > 0 && param.UserType == EnumUserType.Depot)
                {
                    qs.AppendLine(@"WHERE a.depot_id = @depot_id
                                      AND sure>0 AND a.sure_date BETWEEN @begdate  AND @query_enddate;");
                }
                else
                {
                    qs.AppendLine(@"WHERE a.depot_id = @depot_id
                                      AND sure>0 AND a.sure_date BETWEEN @query_begdate AND @query_enddate;");
                }
            }


            // Each bill joins its payment lines with nonzero sums, so a bill paid by two methods
            // gives two rows. A bill with no such line gets one row in the 其他 group with the fixed
            // id 123454321. skfs_sums feeds the pivot and skfs_total the row total. Employee codes
            // and names are joined with '，' by FOR XML PATH, and STUFF removes the leading
            // separator, so E1 and E2 give E1，E2.
            qs.AppendLine(@"
SELECT
CONVERT(VARCHAR(10), a.set_date, 126) AS set_date,
CONVERT(VARCHAR(10), a.sure_date, 126) AS sure_date,
CONVERT(VARCHAR(10), a.cr_date, 126) AS cr_date,
a.sure_date AS sure_time,
a.code,a.id, a.selltype,a.bill, a.depot_id, a.znums,
a.fcalcsums, a.xssums, a.spsums, a.xpsums, a.ssums, a.zlsums, a.comment,
CASE WHEN ISNULL(c.name,'')!='' THEN c.id ELSE '123454321' END AS skfs_id,
CASE ISNULL(c.name, '') WHEN '' THEN '其他' ELSE c.name END AS skfs_name,
CASE ISNULL(c.name, '') WHEN '' THEN '123454321' ELSE c.showorder END AS showorder,
b.sums AS skfs_sums, 
b.sums AS skfs_total,
d.empcode,d.empname
INTO @@temptable
FROM dbo.u_retail a (NOLOCK)
LEFT JOIN dbo.u_retailskfs b (NOLOCK) ON a.id = b.code AND ISNULL(b.sums,0)<>0
LEFT JOIN dbo.b_looksub c (NOLOCK) ON b.skfs_id = c.id
LEFT JOIN(SELECT a.id,
CAST(STUFF((SELECT '，' + empcode FROM #temp1 t1 WHERE t1.id=a.id FOR XML PATH('')),1,1,'') AS VARCHAR(500)) AS empcode,
CAST(STUFF((SELECT '，' + empname FROM #temp1 t2 WHERE t2.id=a.id FOR XML PATH('')),1,1,'') AS VARCHAR(500)) as empname
FROM #temp1 as a 
GROUP BY a.id) d ON d.id = a.id");

            if (param.UserType != EnumUserType.Depot)
            {
                qs.AppendLine(@"INNER JOIN #dpt t1 ON t1.id=a.depot_id
                                      WHERE sure>0 AND a.sure_date BETWEEN @query_begdate AND @query_enddate;");
            }
            else
            {

                if (jsonobj.GetInt32("P1021") > 0 && param.UserType == EnumUserType.Depot)
                {
                    qs.AppendLine(@"WHERE a.depot_id = @depot_id
                                      AND sure>0 AND a.sure_date BETWEEN @begdate  AND @query_enddate;");
                }
                else
                {
                    qs.AppendLine(@"WHERE a.depot_id = @depot_id
                                      AND sure>0 AND a.sure_date BETWEEN @query_begdate AND @query_enddate;");
                }
            }
            // The filter dates are bound under the @query_ names the SQL uses. depot_id is bound
            // even in the #dpt branch, where it is not read.
            qs.Execute(new { query_begdate = filter_begdate, query_enddate = filter_enddate, depot_id = param.Depot_Id });
            return qs.TableName;
        }
        /// <summary>
        /// temp1 is the table name from QueryMainReport and is inserted straight into the SQL.
        /// Grouping by skfs_id, skfs_name and showorder gives one row per payment method, and
        /// ROW_NUMBER by showorder names them column1, column2 and so on in display order.
        /// </summary>
        public string QueryColumn(DbReport db, string temp1)
        {
            SqlBuilderEntity qs = new SqlBuilderEntity(db);
            qs.AppendLine(@"SELECT skfs_id,a.skfs_name,'column'+CONVERT(VARCHAR(10),ROW_NUMBER() OVER(ORDER BY a.showorder)) AS col_field 
INTO @@temptable
FROM " + temp1 + @" a
GROUP BY skfs_id,a.skfs_name,a.showorder
ORDER BY a.showorder");

            qs.Execute(new { });

            return qs.TableName;
        }
        /// <summary>
        /// Returns every row of the mapping table built by QueryColumn, each with skfs_id,
        /// skfs_name and col_field.
        /// </summary>
        public DbArray QueryColumnData(DbReport db, string temp2)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(@"select * from " + temp2);

            return db.Query(sb.ToString(), new { });
        }

        /// <summary>
        /// Every col_field starts with the six letters of 'column', so RIGHT(col_field, len-6)
        /// leaves the index: 'column12' has length 8 and yields 12. Sorting on the integer rather
        /// than the text ranks column12 above column9. TOP 1 then gives the highest index, which
        /// equals the number of payment methods.
        /// </summary>
        public int QueryColumnNumber(DbReport db, string temp2)
        {

            string sql = @"SELECT TOP 1 CAST(RIGHT(col_field,len(col_field)-6) AS INT) as number
FROM " + temp2 + @"
ORDER BY CAST(RIGHT(col_field,len(col_field)-6) AS INT) DESC";


            return db.QueryItem(sql, new { }).GetInt32("number");
        }
        /// <summary>
        /// Accepts the DbReport passed by QueryMainReport and QueryData_Pivot as a DbFactory and
        /// returns the depot row holding paramjson.
        /// </summary>
        public DbObject Getparms(DbFactory db, string id)
        {
            string sql = @"SELECT paramjson FROM dbo.b_depot where id=@id";
            return db.QueryItem(sql, new { id = id });
        }
        /// <summary>
        /// temp1 and temp2 come from QueryMainReport and QueryColumn, and number comes from
        /// QueryColumnNumber. number must cover every col_field in temp2, since only column1 up to
        /// column{number} appear in the PIVOT list.
        /// </summary>
        public string QueryData_Pivot(DbReport db, string temp1, string temp2, int number, CloudParamEntity p)
        {
            DbObject jsonobj = JsonHelper.JsonToDbObject(Getparms(db, p.Depot_Id).GetString("paramjson"));
            //开始日期，结束日期
            string filter_begdate = p.Get("filter_begdate").Value;
            string filter_enddate = p.Get("filter_enddate").Value;

            SqlBuilderEntity qs = new SqlBuilderEntity(db);

            // For number = 3 this builds column1,column2,column3; a number below 2 still yields
            // column1.
            string column_str = "column1";
            for (int i = 2; i <= number; i++)
            {
                column_str += ",column" + i;
            }


            // Builds the matching aggregate list. For number = 2 it gives
            // SUM(ISNULL(column1,null)) as column1,SUM(ISNULL(column2,null)) as column2.
            string sum_column_str = "SUM(ISNULL(column1,null)) as column1";
            for (int i = 2; i <= number; i++)
            {
                sum_column_str += ",SUM(ISNULL(column" + i + ",null)) as column" + i;
            }

            // PIVOT keeps skfs_id, skfs_name and skfs_total as row columns, so #temp_pivot1 still
            // has one row per payment line with a single columnN filled. The second SELECT groups
            // by bill to merge those rows and sum skfs_total across them, then joins the bill's
            // promotion and its u_retailsub sc_sums.
            if (jsonobj.GetInt32("P1021") > 0 && p.UserType == EnumUserType.Depot)
            {
                qs.AppendLine(string.Format(@"
declare @begdate datetime
set @begdate=case when DATEDIFF(day, @query_begdate ,DATEADD(DAY,-{0},@query_enddate))<0 then @query_begdate else  DATEADD(DAY,-{1},@query_enddate) end

IF OBJECT_ID('tempdb..#temp_pivot1') <> 0 DROP TABLE #temp_pivot1;
WITH sub AS
(
SELECT a.set_date,a.sure_date,a.cr_date,a.sure_time,a.code,a.id,a.selltype,a.bill,a.depot_id,a.znums,a.fcalcsums,a.xssums,a.spsums,a.xpsums,a.ssums,a.zlsums,a.comment,a.skfs_id,a.skfs_name,a.skfs_sums,a.skfs_total,a.showorder,empcode,empname,b.col_field
FROM
", jsonobj.GetInt32("P1021") + 1, jsonobj.GetInt32("P1021") + 1) + temp1 + @" a
INNER JOIN " + temp2 + @" b ON b.skfs_id = a.skfs_id
)
SELECT set_date,sure_date,cr_date,sure_time,code,id,selltype,bill,depot_id,znums,fcalcsums,xssums,spsums,xpsums,ssums,zlsums,comment,empcode,empname,skfs_id,skfs_name,skfs_total," + column_str + @"
INTO #temp_pivot1
FROM sub a
PIVOT(SUM(skfs_sums) FOR col_field IN(" + column_str + ")) AS t1;");


                qs.AppendLine(@"WITH sub AS
(
SELECT set_date,sure_date,cr_date,sure_time,code,id,selltype,bill,depot_id,znums,fcalcsums,xssums,spsums,xpsums,ssums,zlsums,comment,a.empcode,a.empname," + sum_column_str + @",SUM(a.skfs_total) AS skfs_total
FROM #temp_pivot1 a
GROUP BY set_date,sure_date,cr_date,sure_time,code,id,selltype,bill,depot_id,znums,fcalcsums,xssums,spsums,xpsums,ssums,zlsums,comment,a.empcode,a.empname
)
SELECT row_number() over(order by sure_time,b.depotid,a.code) as xuhao,a.bill,a.set_date,a.sure_date,a.cr_date,a.sure_time,a.code,d.code as sales_code,d.sales_name,e.sc_sums,a.selltype,b.depotid,b.s_name AS depot_name,a.znums,a.fcalcsums,a.xssums,a.spsums,a.xpsums,a.ssums,a.zlsums,a.comment,a.empcode,a.empname," + column_str + @",a.skfs_total
INTO @@temptable
FROM sub a
INNER JOIN dbo.b_depot b (NOLOCK) ON a.depot_id=b.id
LEFT JOIN u_retailsalespro c (NOLOCK) ON a.id=c.code
LEFT JOIN u_salespro d (NOLOCK) ON c.salespro_id=d.id
LEFT JOIN
(
    SELECT aa.code as sub_code,SUM(aa.sc_sums) AS sc_sums
    FROM u_retailsub aa (NOLOCK) INNER JOIN u_retail (NOLOCK) bb ON aa.code=bb.id
");
                // sc_sums is limited by @begdate and @filter_enddate.
                qs.AppendLine(@" WHERE bb.sure_date between @begdate and @filter_enddate
    GROUP BY aa.code
) e ON e.sub_code=a.id
ORDER BY sure_time,b.depotid,a.code");
            }
            else
            {
                // Same two steps without @begdate; here sc_sums covers the requested filter range.
                qs.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_pivot1') <> 0 DROP TABLE #temp_pivot1;
WITH sub AS
(
SELECT a.set_date,a.sure_date,a.cr_date,a.sure_time,a.code,a.id,a.selltype,a.bill,a.depot_id,a.znums,a.fcalcsums,a.xssums,a.spsums,a.xpsums,a.ssums,a.zlsums,a.comment,a.skfs_id,a.skfs_name,a.skfs_sums,a.skfs_total,a.showorder,empcode,empname,b.col_field
FROM " + temp1 + @" a
INNER JOIN " + temp2 + @" b ON b.skfs_id = a.skfs_id
)
SELECT set_date,sure_date,cr_date,sure_time,code,id,selltype,bill,depot_id,znums,fcalcsums,xssums,spsums,xpsums,ssums,zlsums,comment,empcode,empname,skfs_id,skfs_name,skfs_total," + column_str + @"
INTO #temp_pivot1
FROM sub a
PIVOT(SUM(skfs_sums) FOR col_field IN(" + column_str + ")) AS t1;");


                qs.AppendLine(@"WITH sub AS
(
SELECT set_date,sure_date,cr_date,sure_time,code,id,selltype,bill,depot_id,znums,fcalcsums,xssums,spsums,xpsums,ssums,zlsums,comment,a.empcode,a.empname," + sum_column_str + @",SUM(a.skfs_total) AS skfs_total
FROM #temp_pivot1 a
GROUP BY set_date,sure_date,cr_date,sure_time,code,id,selltype,bill,depot_id,znums,fcalcsums,xssums,spsums,xpsums,ssums,zlsums,comment,a.empcode,a.empname
)
SELECT row_number() over(order by sure_time,b.depotid,a.code) as xuhao,a.bill,a.set_date,a.sure_date,a.cr_date,a.sure_time,a.code,d.code as sales_code,d.sales_name,e.sc_sums,a.selltype,b.depotid,b.s_name AS depot_name,a.znums,a.fcalcsums,a.xssums,a.spsums,a.xpsums,a.ssums,a.zlsums,a.comment,a.empcode,a.empname," + column_str + @",a.skfs_total
INTO @@temptable
FROM sub a
INNER JOIN dbo.b_depot b (NOLOCK) ON a.depot_id=b.id
LEFT JOIN u_retailsalespro c (NOLOCK) ON a.id=c.code
LEFT JOIN u_salespro d (NOLOCK) ON c.salespro_id=d.id
LEFT JOIN
(
    SELECT aa.code as sub_code,SUM(aa.sc_sums) AS sc_sums
    FROM u_retailsub aa (NOLOCK) INNER JOIN u_retail (NOLOCK) bb ON aa.code=bb.id
    WHERE bb.sure_date between @filter_begdate and @filter_enddate
    GROUP BY aa.code
) e ON e.sub_code=a.id
ORDER BY sure_time,b.depotid,a.code");

            }




            // The SQL uses both @filter_ and @query_ names, so the same dates are bound under
            // each. The @query_ pair feeds the @begdate calculation in the depot branch.
            qs.Execute(new { filter_begdate = filter_begdate, filter_enddate = filter_enddate, query_begdate = filter_begdate, query_enddate = filter_enddate });

            return qs.TableName;

        }
    }
}
