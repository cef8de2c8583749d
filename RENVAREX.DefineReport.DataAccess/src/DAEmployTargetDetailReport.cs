/*
 * Builds and runs one batch of SQL that lists, for each sales line on a confirmed retail receipt
 * in the requested date range, every employee credited on that receipt with their share of the
 * base and over commission, and writes the rows into the builder's result table. Depot scope
 * depends on user type: store users see only their own depot through @depot_id, and other users
 * see the depots in #dpt. Styles are always limited through #sty. The temp tables are built in
 * order: #temp_main, #temp_emp, #temp_param, #temp, then the final SELECT, and each step reads the
 * tables made before it.
 */
using Cloud.Public;
using System;
using Cloud.Public.Entity;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace RENVAREX.DefineReport.DataAccess
{
    public class DAEmployTargetDetailReport
    {
        public String GetRepotData(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);

            // Only non-store users get the depot restriction, so #dpt is joined below only on that
            // branch.
            if (p.UserType != EnumUserType.StoreUser)
            {
                sql.AddPowerDepot(p);
            }

            sql.AddPowerStyle(p);

            sql.AppendLine(@"--按营业员
IF OBJECT_ID('tempdb..#temp_main')<> 0 DROP TABLE #temp_main
SELECT a.id,a.sure_date,a.depot_id,a.code,b.clothing_id,b.discount,b.nums,b.s_price,b.nums*b.s_price AS spsums,b.fcalcprice,b.fcalcsums
INTO #temp_main
FROM dbo.u_retail a (NOLOCK)
INNER JOIN dbo.u_retailsub b  (NOLOCK) ON b.code = a.id");

            // Each branch must leave a WHERE clause open so the following AND on sure_date
            // attaches to it. The non-store branch uses WHERE 1=1 for that.
            if (p.UserType != EnumUserType.StoreUser)
            {
                sql.AppendLine(@"INNER JOIN #dpt t1 ON t1.id = a.depot_id WHERE 1=1");
            }
            else
            {
                sql.AppendLine(@"WHERE a.depot_id=@depot_id");
            }

            sql.AppendLine(@"AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate");
            // #temp_emp repeats the depot and date filters so that it holds only employees of
            // receipts that can also be in #temp_main.
            sql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_emp')<> 0 DROP TABLE #temp_emp
SELECT a.id,b.emp_id
INTO #temp_emp
FROM u_retail a (NOLOCK)
INNER JOIN dbo.u_retailemp b ON a.id=b.code");

            if (p.UserType != EnumUserType.StoreUser)
            {
                sql.AppendLine(@"INNER JOIN #dpt t1 ON t1.id = a.depot_id WHERE 1=1");
            }
            else
            {
                sql.AppendLine(@"WHERE a.depot_id=@depot_id");
            }

            sql.AppendLine(@"AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate");
            // A receipt line is copied once per credited employee. emp_count is at least 1 because
            // the inner join on #temp_emp guarantees a match, so the later divisions are never by
            // zero.
            sql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_param')<> 0 DROP TABLE #temp_param
SELECT a.str_year,a.str_month,b.tar_type,b.dis_desc,b.beg_dis,b.end_dis,b.base_rate,b.over_rate
INTO #temp_param
FROM dbo.u_target_param a
INNER JOIN dbo.u_target_paramsub b ON a.id = b.code

IF OBJECT_ID('tempdb..#temp')<> 0 DROP TABLE #temp
SELECT b.emp_id,a.sure_date,a.depot_id,a.code,c.clothingid,a.discount,a.nums,a.s_price,a.spsums,a.fcalcprice,a.fcalcsums,
	   (SELECT COUNT(t1.emp_id) AS emp_count FROM #temp_emp t1 WHERE a.id=t1.id GROUP BY t1.id) AS emp_count,d.st_mbtype
INTO #temp
FROM #temp_main a
INNER JOIN #temp_emp b ON a.id = b.id
INNER JOIN dbo.b_clothing c ON c.id = a.clothing_id
INNER JOIN dbo.b_style d ON d.id = c.style_id
INNER JOIN #sty t2 ON t2.id = c.style_id");

            // The band match is half-open, beg_dis <= discount < end_dis. Example: base_rate 0.02,
            // spsums 300 and emp_count 2 gives base_spsums 3.00. Lines with no matching year,
            // month, type and band keep their sale columns but get NULL rates and commissions
            // because of the LEFT JOIN.
            sql.AppendLine(@"
SELECT b.code AS employeid,b.name AS employe_name,a.sure_date,c.depotid,c.s_name AS depot_name,a.code,
       a.clothingid,a.discount,a.nums,a.s_price,a.spsums,a.fcalcprice,a.fcalcsums,a.emp_count,a.st_mbtype+d.dis_desc AS royalty_interval,d.base_rate,d.over_rate,
	   CAST(d.base_rate * spsums / a.emp_count AS DECIMAL(18, 2)) AS base_spsums,
	   CAST(d.base_rate * a.fcalcsums / a.emp_count AS DECIMAL(18, 2)) base_fcalcsums,
	   CAST(d.over_rate * spsums / a.emp_count AS DECIMAL(18, 2)) AS over_spsums,
	   CAST(d.over_rate * a.fcalcsums / a.emp_count AS DECIMAL(18, 2)) over_fcalcsums
INTO @@temptable
FROM #temp a
INNER JOIN dbo.b_employe b ON a.emp_id = b.id
INNER JOIN dbo.b_depot c ON c.id = a.depot_id
LEFT JOIN #temp_param d ON YEAR(a.sure_date)=d.str_year 
					   AND MONTH(a.sure_date)=d.str_month 
					   AND d.tar_type = a.st_mbtype 
					   AND a.discount >= d.beg_dis AND a.discount < d.end_dis");

            sql.Execute(new
            {
                depot_id = p.Depot_Id,
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });

            return sql.TableName;
        }
    }
}
