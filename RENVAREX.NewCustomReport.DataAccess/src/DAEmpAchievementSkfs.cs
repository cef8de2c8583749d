/*
 * Produces an employee takings report split by payment method, built as a pivot across several
 * calls that hand temporary table names to one another. QueryMainReport writes one row per
 * confirmed receipt, employee and payment line for the chosen depots and dates, sharing each
 * payment equally among the receipt's employees. QueryColumn maps each payment method to a
 * numbered column name, and QueryColumnNumber finds the highest number. QueryData_Pivot then turns
 * the detail rows into one row per employee with a column per method, so the two table names and
 * the number must be produced in that order and passed into it.
 */
using System.Data;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.NewCustomReport.DataAccess
{
    public class DAEmpAchievementSkfs
    {
        public string QueryMainReport(DbReport db, CloudParamEntity param)
        {
            SqlBuilderEntity cmd = new SqlBuilderEntity(db);

            // Depot administrators are limited to their own depot through @depot_id below; other
            // users are limited by joining #dpt, which the batch reads but does not create.
            if (param.UserType != EnumUserType.DepotAdmin)
            {
                cmd.AddPowerDepot(param);
            }
            // P1021 from the depot's settings sets how many recent days a depot administrator
            // sees, and it is read again for every block below.
            var depotParamJson = JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));//参数设定Json

            string begdate = param.Get("filter_begdate").Value;
            string enddate = param.Get("filter_enddate").Value;
            // @begdate is the end date minus P1021+1 days, but never earlier than the chosen
            // start. With P1021 = 6 and an end on day 30 it becomes day 23; if the start is day
            // 25, the DATEDIFF is negative and @begdate stays day 25. #temp1 then counts, per
            // receipt, the matched employees for the split made in the last block.
            cmd.AppendLine(@"
declare @begdate datetime
set @begdate=case when DATEDIFF(day, @filter_begdate ,DATEADD(DAY,-" + (depotParamJson.GetInt32("P1021") + 1) + @",@filter_enddate))<0 then @filter_begdate else  DATEADD(DAY,-" + (depotParamJson.GetInt32("P1021") + 1) + @",@filter_enddate) end


IF OBJECT_ID('tempdb..#temp1') <> 0 DROP TABLE #temp1
SELECT a.id,COUNT(c.code) AS empcount
INTO #temp1
FROM u_retail a (NOLOCK)
INNER JOIN u_retailemp b (NOLOCK) ON a.id = b.code
LEFT JOIN b_employe c (NOLOCK) ON c.id = b.emp_id");

            if (param.UserType != EnumUserType.DepotAdmin)
            {
                cmd.AppendLine(@"INNER JOIN #dpt t1 ON t1.id=a.depot_id
                                      WHERE sure>0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
                                      GROUP BY a.id;");
            }
            else
            {
                // Only a depot administrator whose depot has P1021 above zero gets the shortened
                // @begdate window; with zero or less, the full chosen range applies.
                if (depotParamJson.GetInt32("P1021") > 0 && param.UserType == EnumUserType.DepotAdmin)
                {
                    cmd.AppendLine(@"WHERE a.depot_id = @depot_id
                                      AND sure>0 AND a.sure_date BETWEEN @begdate AND @filter_enddate
                             GROUP BY a.id;");
                }
                else
                {
                    cmd.AppendLine(@"WHERE a.depot_id = @depot_id
                                      AND sure>0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
                                      GROUP BY a.id;");
                }
            }


            // All blocks run in one batch, so @begdate is declared once, in the first block; the
            // later blocks only set it again.
            cmd.AppendLine(@"

set @begdate=case when DATEDIFF(day, @filter_begdate ,DATEADD(DAY,-" + (depotParamJson.GetInt32("P1021") + 1) + @",@filter_enddate))<0 then @filter_begdate else  DATEADD(DAY,-" + (depotParamJson.GetInt32("P1021") + 1) + @",@filter_enddate) end

IF OBJECT_ID('tempdb..#temp2') <> 0 DROP TABLE #temp2
SELECT b.emp_id,c.code,c.name,COUNT(DISTINCT a.id) AS stroke_number,SUM(sub.nums) AS nums
INTO #temp2
FROM u_retail a (NOLOCK)
INNER JOIN dbo.u_retailsub sub (NOLOCK) ON a.id=sub.code
INNER JOIN u_retailemp b (NOLOCK) ON a.id = b.code
LEFT JOIN b_employe c (NOLOCK) ON c.id = b.emp_id");
            // #temp2 holds, per employee, the count of distinct receipts (stroke_number) and the
            // summed item quantity, over receipts with nonzero znums under the same depot and date
            // filter; QueryData_Pivot divides the two for join_rate.
            if (param.UserType != EnumUserType.DepotAdmin)
            {
                cmd.AppendLine(@"INNER JOIN #dpt t1 ON t1.id=a.depot_id
                                      WHERE sure>0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
                                      AND a.znums<>0
                                      GROUP BY b.emp_id,c.code,c.name;");
            }
            else
            {
                if (depotParamJson.GetInt32("P1021") > 0 && param.UserType == EnumUserType.DepotAdmin)
                {
                    cmd.AppendLine(@"WHERE a.depot_id = @depot_id
                                      AND sure>0 AND a.sure_date BETWEEN @begdate  AND @filter_enddate
                                      AND a.znums<>0
                                      GROUP BY b.emp_id,c.code,c.name;");
                }
                else
                {
                    cmd.AppendLine(@"WHERE a.depot_id = @depot_id
                                      AND sure>0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
                                      AND a.znums<>0
                                      GROUP BY b.emp_id,c.code,c.name;");
                }
            }
          
            // Payment lines with no method name all get one fixed id and showorder, so they gather
            // in a single column. Each payment is divided by the receipt's employee count from
            // #temp1: a payment of 100 on a receipt with two employees puts 50 on each employee's
            // row. The #temp2 totals repeat on every row of that employee.
            cmd.AppendLine(@"
set @begdate=case when DATEDIFF(day, @filter_begdate ,DATEADD(DAY,-" + (depotParamJson.GetInt32("P1021") + 1) + @",@filter_enddate))<0 then @filter_begdate else  DATEADD(DAY,-" + (depotParamJson.GetInt32("P1021") + 1) + @",@filter_enddate) end

SELECT
a.depot_id,
CASE WHEN ISNULL(c.name,'')!='' THEN c.id ELSE '123454321' END AS skfs_id,
CASE ISNULL(c.name, '') WHEN '' THEN '其他' ELSE c.name END AS skfs_name,
CASE ISNULL(c.name, '') WHEN '' THEN '123454321' ELSE c.showorder END AS showorder,
cast(b.sums/d.empcount as decimal(18,2)) AS skfs_sums, 
cast(b.sums/d.empcount as decimal(18,2)) AS skfs_total,
emp.code AS empcode,emp.name AS empname,
e.stroke_number,e.nums
INTO @@temptable
FROM dbo.u_retail a (NOLOCK)
INNER JOIN u_retailemp sub (NOLOCK) ON a.id = sub.code
LEFT JOIN b_employe emp (NOLOCK) ON emp.id = sub.emp_id
LEFT JOIN dbo.u_retailskfs b (NOLOCK) ON a.id = b.code AND ISNULL(b.sums,0)<>0
LEFT JOIN dbo.b_looksub c (NOLOCK) ON b.skfs_id = c.id
LEFT JOIN #temp1 d ON d.id = a.id
LEFT JOIN #temp2 e ON e.emp_id = sub.emp_id");

            if (param.UserType != EnumUserType.DepotAdmin)
            {
                cmd.AppendLine(@"INNER JOIN #dpt t1 ON t1.id=a.depot_id
                                      WHERE sure>0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
                                      AND a.znums<>0;");
            }
            else
            {
                if (depotParamJson.GetInt32("P1021") > 0 && param.UserType == EnumUserType.DepotAdmin)
                {
                    cmd.AppendLine(@"WHERE a.depot_id = @depot_id
                                      AND sure>0 AND a.sure_date BETWEEN @begdate  AND @filter_enddate
                                      AND a.znums<>0;");
                }
                else
                {
                    cmd.AppendLine(@"WHERE a.depot_id = @depot_id
                                      AND sure>0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
                                      AND a.znums<>0;");
                }
            }

            cmd.Execute(new { filter_begdate = begdate, filter_enddate = enddate, depot_id = param.Depot_Id });
            return cmd.TableName;
        }

        /// <summary>
        /// Gives each distinct payment method a column name from its rank by showorder, so the
        /// method shown first becomes column1; temp1 is the table name returned by QueryMainReport,
        /// pasted into the SQL text.
        /// </summary>
        public string QueryColumn(DbReport db, string temp1)
        {
            SqlBuilderEntity sbe = new SqlBuilderEntity(db);
            sbe.AppendLine(@"SELECT skfs_id,a.skfs_name,'column'+CONVERT(VARCHAR(10),ROW_NUMBER() OVER(ORDER BY a.showorder)) AS col_field 
INTO @@temptable
FROM " + temp1 + @" a
GROUP BY skfs_id,a.skfs_name,a.showorder
ORDER BY a.showorder");
            sbe.Execute(new { });
            return sbe.TableName;
        }

        /// <summary>
        /// Reads back every row of the table named by temp2, such as the column map from
        /// QueryColumn.
        /// </summary>
        public DbArray QueryColumnData(DbReport db, string temp2)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.AppendLine(@"select * from " + temp2);
            return db.Query(strSql.ToString(), new { });
        }

        public int QueryColumnNumber(DbReport db, string temp2)
        {
            DbObject item = null;
            // Strips the six-character 'column' prefix and keeps the largest number: 'column12'
            // has length 8, so RIGHT keeps 2 characters and yields 12. Sorting on the cast value
            // rather than the text keeps 12 above 9.
            string cmd = @"SELECT TOP 1 CAST(RIGHT(col_field,len(col_field)-6) AS INT) as number
FROM "+temp2+@"
ORDER BY CAST(RIGHT(col_field,len(col_field)-6) AS INT) DESC";
            item = db.QueryItem(cmd, new { });
            return item.GetInt32("number");
        }

        /// <summary>
        /// Reads one depot's settings JSON; callers parse paramjson from it to get P1021.
        /// </summary>
        public DbObject Getparms(DbFactory db,string id)
        {
            string sql = "SELECT paramjson FROM dbo.b_depot where id=@id";
            return db.QueryItem(sql,new{ id });
        }

        /// <summary>
        /// temp1 and temp2 are the tables from QueryMainReport and QueryColumn, and number is the
        /// highest column index; with number = 3 the lists below name column1 to column3.
        /// </summary>
        public string QueryData_Pivot(DbReport db, string temp1, string temp2, int number, CloudParamEntity p)
        {
            var depotParamJson = JsonHelper.JsonToDbObject(Getparms(db, p.Depot_Id).GetString("paramjson"));//参数设定Json
            string begdate = p.Get("filter_begdate").Value;
            string enddate = p.Get("filter_enddate").Value;

            SqlBuilderEntity sbe = new SqlBuilderEntity(db);
            //单行头
            string columnList = "column1";
            for (int i = 2; i <= number; i++)
            {
                columnList = columnList + ",column" + i;
            }
            // ISNULL(x, null) leaves nulls as they are, so an employee who took nothing in a
            // method shows null there rather than 0.
            string columnSums = "SUM(ISNULL(column1,null)) as column1";
            for (int i = 2; i <= number; i++)
            {
                columnSums = columnSums + ",SUM(ISNULL(column" + i + ",null)) as column" + i;
            }
            // totalSum adds up all the payment columns with nulls as zero, giving an employee's total
            // takings.
            string totalSum = "(SUM(ISNULL(column1,0))";
            for (int i = 2; i <= number; i++)
            {
                totalSum = totalSum + "+SUM(ISNULL(column" + i + ",0))";
            }
            totalSum = totalSum + ")";

            // PIVOT groups on every other selected column, including the per-row skfs_name and
            // skfs_total, so #temp_pivot1 can still hold several rows per employee, each with its
            // amount in one method column; the next step collapses them.
            sbe.AppendLine(@"IF OBJECT_ID('tempdb..#temp_pivot1') <> 0 DROP TABLE #temp_pivot1;
WITH sub AS
(
SELECT a.depot_id,a.stroke_number,a.nums,a.skfs_id,a.skfs_name,a.skfs_sums,a.skfs_total,a.showorder,empcode,empname,b.col_field
FROM "+temp1+@" a
INNER JOIN "+temp2+ @" b ON b.skfs_id = a.skfs_id
)
SELECT depot_id,stroke_number,nums,empcode,empname,skfs_name,skfs_total,"+columnList+@"
INTO #temp_pivot1
FROM sub a
PIVOT(SUM(skfs_sums) FOR col_field IN("+ columnList +@")) AS t1;");

            // join_rate uses MAX because stroke_number and nums repeat on all of an employee's
            // rows: 30 items over 12 receipts gives 2.50, and zero receipts gives 0. money_rate is
            // the employee's total over the depot's total, so 200 out of 800 gives 0.25. xuhao
            // counts by depot code, then by total takings from highest.
            sbe.AppendLine(@"WITH sub AS
(
SELECT depot_id,a.empcode,a.empname,
ISNULL(CASE ISNULL(MAX(a.stroke_number),0) WHEN 0 THEN 0 ELSE CAST(MAX(a.nums)*1.00/MAX(a.stroke_number) AS NUMERIC(18,2)) END ,0) AS join_rate, --【连带率】
" + columnSums + "," + totalSum + @" AS skfs_total
FROM #temp_pivot1 a
GROUP BY depot_id,a.empcode,a.empname
)
SELECT row_number() over(order by b.depotid,a.skfs_total desc) as xuhao,b.depotid,b.s_name AS depot_name,a.empcode,a.empname,a.join_rate," + columnList + @",a.skfs_total,
ISNULL(CASE ISNULL(c.snums,0) WHEN 0 THEN 0 ELSE CAST(a.skfs_total*1.00/c.snums AS NUMERIC(18,2)) END ,0) AS money_rate --【金额占比】
INTO @@temptable
FROM sub a
INNER JOIN dbo.b_depot b (NOLOCK) ON a.depot_id=b.id
LEFT JOIN (
SELECT depot_id," + totalSum + @" AS snums
FROM #temp_pivot1 a
GROUP BY depot_id
) c ON a.depot_id = c.depot_id
ORDER BY b.depotid");
            sbe.Execute(new { filter_begdate = begdate, filter_enddate = enddate });
            return sbe.TableName;
        }
    }
}
