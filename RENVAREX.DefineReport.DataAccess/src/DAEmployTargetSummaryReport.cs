/*
 * Produces an employee commission summary pivoted so that each (st_mbtype, dis_desc) pair becomes
 * one column. QueryData_Rises_Main builds per-day, per-depot, per-employee commission totals.
 * QueryData_Column numbers the distinct type and band pairs as size1..sizeN.
 * QueryData_ColumnNumber reads N. QueryData_Rises_Pivot then spreads the chosen base amount across
 * those N columns and groups it by the requested summary mode. Each method returns a table name
 * that the later methods splice directly into their FROM clauses, so the tables must be produced
 * in that order and the column names must stay stable.
 */
using Cloud.Public;
using System;
using System.Linq;
using System.Text;
using System.Data;
using Cloud.Public.Entity;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace RENVAREX.DefineReport.DataAccess
{
    public class DAEmployTargetSummaryReport
    {
        /// <summary>
        /// 1：第一个临时表，用于后面取值，列不能重名
        /// </summary>
        public String QueryData_Rises_Main(DbReport db, CloudParamEntity p)
        {
            // The later SQL joins #dpt (for non-store users) and #sty without creating them, so
            // these calls must come before it.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);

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
INNER JOIN dbo.u_retailsub b (NOLOCK) ON b.code = a.id");

            if (p.UserType != EnumUserType.StoreUser)
            {
                sql.AppendLine(@"INNER JOIN #dpt t1 ON t1.id = a.depot_id WHERE 1=1");
            }
            else
            {
                sql.AppendLine(@"WHERE a.depot_id=@depot_id");
            }
            sql.AppendLine(@"AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate");


            sql.AppendLine(@"IF OBJECT_ID('tempdb..#temp_emp')<> 0 DROP TABLE #temp_emp
SELECT a.id,b.emp_id
INTO #temp_emp
FROM u_retail a (NOLOCK)
INNER JOIN dbo.u_retailemp b (NOLOCK) ON a.id=b.code");

            if (p.UserType != EnumUserType.StoreUser)
            {
                sql.AppendLine(@"INNER JOIN #dpt t1 ON t1.id = a.depot_id WHERE 1=1");
            }
            else
            {
                sql.AppendLine(@"WHERE a.depot_id=@depot_id");
            }
            sql.AppendLine(@"AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate");


            // Each receipt line is repeated once per credited employee, and emp_count holds how
            // many employees share the line. Later amounts are divided by it so that the shares
            // add up to the line amount.
            sql.AppendLine(@"IF OBJECT_ID('tempdb..#temp_param')<> 0 DROP TABLE #temp_param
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


            // Style 126 formats the date as yyyy-mm-ddThh:mi:ss..., so VARCHAR(10) keeps only
            // yyyy-mm-dd. That drops the time, which lets the GROUP BY produce one row per
            // calendar day.
            sql.AppendLine(@"IF OBJECT_ID('tempdb.dbo.#temp1')<>0 drop table #temp1;
select CONVERT(VARCHAR(10),a.sure_date,126) AS sure_date,c.depotid,c.s_name AS depot_name,
	   b.code as employeid,b.name as employe_name,a.st_mbtype,d.dis_desc,
	   CAST(d.base_rate * spsums / a.emp_count as decimal(18, 2)) as base_spsums,
	   CAST(d.base_rate * a.fcalcsums / a.emp_count as decimal(18, 2)) base_fcalcsums,
	   CAST(d.over_rate * spsums / a.emp_count as decimal(18, 2)) as over_spsums,
	   CAST(d.over_rate * a.fcalcsums / a.emp_count as decimal(18, 2)) over_fcalcsums
INTO #temp1
from #temp a
inner join dbo.b_employe b on a.emp_id = b.id
inner join dbo.b_depot c on c.id = a.depot_id
left join #temp_param d on year(a.sure_date)=d.str_year 
					   and month(a.sure_date)=d.str_month 
					   and d.tar_type = a.st_mbtype 
					   and a.discount >= d.beg_dis and a.discount < d.end_dis 

SELECT sure_date,depotid,MAX(depot_name) AS depot_name,employeid,MAX(employe_name) AS employe_name,st_mbtype,dis_desc,SUM(base_spsums) AS base_spsums,SUM(base_fcalcsums) AS base_fcalcsums,SUM(over_spsums) AS over_spsums,SUM(over_fcalcsums) AS over_fcalcsums
INTO @@temptable
FROM #temp1
GROUP BY sure_date,depotid,employeid,st_mbtype,dis_desc
HAVING SUM(base_spsums)!=0 AND SUM(base_fcalcsums)!=0");
            sql.Execute(new
            {
                depot_id = p.Depot_Id,
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
            return sql.TableName;
        }

        /// <summary>
        /// 2:生成列组的临时表
        /// </summary>
        public String QueryData_Column(DbReport db, String temp1)
        {
            // Each distinct (st_mbtype, dis_desc) pair gets a name from its sort position.
            // Example: three pairs sorted A/x, A/y, B/x become size1, size2 and size3, and those
            // names are the column names the pivot uses later.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);

            sql.AppendLine(@"SELECT st_mbtype,dis_desc,
'size' + CAST(ROW_NUMBER() OVER(ORDER BY st_mbtype,dis_desc) AS VARCHAR(10)) AS sizegroup
INTO @@temptable
FROM " + temp1 + @" a
GROUP BY st_mbtype,dis_desc
ORDER BY st_mbtype,dis_desc;");

            sql.Execute(new { });
            return sql.TableName;
        }

        /// <summary>
        /// 3:用于获取列组的总数
        /// </summary>
        public int QueryData_ColumnNumber(DbReport db, String temp2)
        {
            // RIGHT(sizegroup, LEN-4) strips the four-character 'size' prefix, so 'size12' gives
            // 12. Casting to INT before ordering keeps size10 above size9, which a plain string
            // sort would not do.
            String sql = String.Format(@"
SELECT TOP 1 CAST(RIGHT(sizegroup,len(sizegroup)-4) AS INT) AS number
FROM {0}
ORDER BY CAST(RIGHT(sizegroup,LEN(sizegroup)-4) AS INT) DESC", temp2);

            return db.QueryItem(sql, new { }).GetInt32("number");
        }

        /// <summary>
        /// 5:查询列组
        /// </summary>
        public DbArray QuerySizeGroup(DbReport db, String temp2, CloudParamEntity p)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine(@"SELECT * FROM " + temp2);
            // Returns every mapping row so a caller can relate each sizeN column back to its
            // st_mbtype and dis_desc.
            return db.Query(sql.ToString(), new { });
        }

        /// <summary>
        /// 4:合并报表--行组
        /// </summary>
        public String QueryData_Rises_Pivot(DbReport db, String temp1, String temp2, int number, CloudParamEntity p)
        {
            // sub attaches each summary row's sizegroup name, which PIVOT uses as the column
            // selector.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.AppendLine(@"IF OBJECT_ID('tempdb..#temp_pivot1') <> 0 DROP TABLE #temp_pivot1;
WITH sub AS
(
	SELECT a.sure_date,depotid,depot_name,a.employeid,a.employe_name,a.st_mbtype,a.dis_desc,a.base_spsums,a.base_fcalcsums,a.over_spsums,a.over_fcalcsums,b.sizegroup
	FROM " + temp1 + @" a
	INNER JOIN " + temp2 + @" b ON a.st_mbtype = b.st_mbtype AND a.dis_desc=b.dis_desc
)
SELECT sure_date,depotid,depot_name,employeid,employe_name,st_mbtype,dis_desc");

            // These loops assume number matches the sizeN names made by QueryData_Column. With
            // number 0 the IN list below would be empty.
            for (int i = 1; i <= number; i++)
            {
                sql.AppendLine(",size" + i);
            }
            sql.AppendLine(@"
INTO #temp_pivot1
FROM sub
PIVOT(SUM(");

            // The filter_show value chooses which base amount fills the pivot cells: 取结算价 selects
            // base_spsums and 取实销价 selects base_fcalcsums. Any other value throws before any SQL
            // runs.
            if (p.Get("filter_show").Value == "取结算价")
            {
                sql.AppendLine("base_spsums");
            }
            else if (p.Get("filter_show").Value == "取实销价")
            {
                sql.AppendLine("base_fcalcsums");
            }
            else
            {
                throw new Exception("取价方式错误！");
            }

            sql.AppendLine(") FOR sizegroup IN (");
            // Builds the IN list without a leading comma. Example: for number 3 it produces
            // size1,size2,size3.
            for (int i = 1; i <= number; i++)
            {
                if (i == 1)
                {
                    sql.AppendLine("size" + i);
                }
                else
                {
                    sql.AppendLine(",size" + i);
                }
            }
            sql.AppendLine(")) AS t1;");

            // The three summary modes differ only in their grouping keys (employee; date and
            // employee; date, depot and employee). xuhao numbers the rows in the same key order.
            if (p.Get("filter_summary").Value == "按营业员汇总")
            {
                sql.AppendLine(@"SELECT ROW_NUMBER() OVER(ORDER BY a.employeid) AS xuhao,a.employeid,MAX(a.employe_name) AS employe_name");
                for (int i = 1; i <= number; i++)
                {
                    sql.AppendLine(",SUM(size" + i + ") AS size" + i);
                }
                // PIVOT leaves NULL in cells with no data, and NULL plus anything is NULL, so each
                // column is wrapped in ISNULL. Example: for number 3 this builds
                // SUM(ISNULL(size1,0)+isnull(size2,0)+isnull(size3,0)) AS sums.
                sql.Append(",SUM(ISNULL(size1,0)");
                for (int i = 2; i <= number; i++)
                {
                    sql.Append("+isnull(size" + i + ",0)");
                }
                sql.AppendLine(") AS sums");
                sql.AppendLine(@"
INTO @@temptable
FROM #temp_pivot1 a
GROUP BY a.employeid
ORDER BY a.employeid");
            }
            else if (p.Get("filter_summary").Value == "按日期+营业员汇总")
            {

                sql.AppendLine(@"SELECT ROW_NUMBER() OVER(ORDER BY a.sure_date,a.employeid) AS xuhao,a.sure_date,a.employeid,MAX(a.employe_name) AS employe_name");
                for (int i = 1; i <= number; i++)
                {
                    sql.AppendLine(",SUM(size" + i + ") AS size" + i);
                }
                sql.Append(",SUM(ISNULL(size1,0)");
                for (int i = 2; i <= number; i++)
                {
                    sql.Append("+isnull(size" + i + ",0)");
                }
                sql.AppendLine(") AS sums");
                sql.AppendLine(@"
INTO @@temptable
FROM #temp_pivot1 a
GROUP BY a.sure_date,a.employeid
ORDER BY a.sure_date,a.employeid");
            }
            else if (p.Get("filter_summary").Value == "按日期+店铺+营业员汇总")
            {
                sql.AppendLine(@"SELECT ROW_NUMBER() OVER(ORDER BY a.sure_date,a.depotid,a.employeid) AS xuhao,a.sure_date,depotid,MAX(depot_name) AS depot_name,a.employeid,MAX(a.employe_name) AS employe_name");
                for (int i = 1; i <= number; i++)
                {
                    sql.AppendLine(",SUM(size" + i + ") AS size" + i);
                }
                sql.Append(",SUM(ISNULL(size1,0)");
                for (int i = 2; i <= number; i++)
                {
                    sql.Append("+isnull(size" + i + ",0)");
                }
                sql.AppendLine(") AS sums");
                sql.AppendLine(@"
INTO @@temptable
FROM #temp_pivot1 a
GROUP BY a.sure_date,a.depotid,a.employeid
ORDER BY a.sure_date,a.depotid,a.employeid");
            }
            else
            {
                // An unknown filter_summary value throws here, so the batch is never executed.
                throw new Exception("汇总方式错误！");
            }
            sql.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
            return sql.TableName;
        }
    }
}
