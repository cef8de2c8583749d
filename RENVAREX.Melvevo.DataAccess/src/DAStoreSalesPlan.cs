/*
 * Data access for sales plan bills. It pages and maintains bill headers in u_salesplanday and
 * their depot lines in u_salesplandaysub. It also moves per-employee daily targets between
 * u_salesplandayemp and the depot tables s_depotsaleplandayemp, s_depotsaleplanday and
 * s_depotsaleplan. Every method receives its database handle from the caller, and the class keeps
 * no state of its own. Many batches first gather the bill's depots from u_salesplandaysub into
 * #depot_id and then aggregate u_salesplandayemp for them. Monthly totals from GetSalePlan have
 * the row shape that Editsalesplansub and InsertsalePlan read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Melvevo.DataAccess
{
    public class DAStoreSalesPlan
    {
        /// <summary>
        /// 销售计划列表
        /// </summary>
        public DbPageTable GetBillsPager(DbBase db, DbPageTable pt, CloudParamEntity p)
        {
            var sb = new StringBuilder();
            sb.AppendLine(@" 
SELECT a.id, a.states,a.code, a.cr_name,CONVERT(VARCHAR(100),a.cr_date,21) AS cr_date ,a.chk_name,
CONVERT(VARCHAR(100),a.chk_date,21)AS chk_date ,a.sure_name,CONVERT(VARCHAR(100),a.sure_date,21) AS sure_date,a.comment FROM u_salesplanday a  
");
            // The constant condition lets every optional filter below begin with "and".
            sb.AppendLine(" WHERE 1=1 ");
            if (p.CheckParameter("filter_states"))
            {
                sb.AppendLine("and a.states=@filter_states");
            }
            // The presence of filter_cr_user switches this filter on, but the value compared is
            // @filter_username. That parameter is bound to p.UserName, so the list is limited to
            // bills created under the caller's user name.
            if (p.CheckParameter("filter_cr_user"))
            {
                sb.AppendLine("and a.cr_name = @filter_username");
            }
            // filter_date picks which column the date range applies to: "0" is cr_date, "1" is
            // chk_date and "2" is sure_date. Any other value adds no date condition.
            if (p.CheckParameter("filter_date"))
            {
                if (p.Get("filter_date").Value == "0")
                {
                    sb.AppendLine(" and a.cr_date between @filter_begdate and @filter_enddate");
                }
                if (p.Get("filter_date").Value == "1")
                {
                    sb.AppendLine(" and a.chk_date between @filter_begdate and @filter_enddate");
                }
                if (p.Get("filter_date").Value == "2")
                {
                    sb.AppendLine(" and a.sure_date between @filter_begdate and @filter_enddate");
                }
            }

            if (p.CheckParameter("filter_search_text"))
            {
                // The search text is matched as a substring of either the code or the comment.
                sb.AppendLine(@" and ( a.code like '%'+@filter_search_text+'%'
            or a.comment like '%'+@filter_search_text+'%')");
            }
            pt.Sql = sb.ToString();
            pt.PrimaryKey = "cr_date desc";
            // All parameters are bound even when their filter is absent. filter_states goes
            // through ToInt32, while the dates and search text pass as raw strings.
            return db.PageQuery(pt, new
            {
                filter_states = p.Get("filter_states").ToInt32(),
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value,
                filter_search_text = p.Get("filter_search_text").Value,
                filter_username = p.UserName
            });
        }

        public DataTable Getmessage(DbBase db, string table, string id)
        {
            // Returns the row of the given table with this id and a = '1'. sale_month and
            // sale_year are looked up from s_depotsaleplandayemp by matching sale_date to a.date.
            // TOP 1 without ORDER BY takes any matching row, and no match leaves both values NULL.
            string str = string.Format(@"select *,(select top 1 sale_month from s_depotsaleplandayemp t1 where t1.sale_date=a.date ) sale_month ,
(select top 1 sale_year from s_depotsaleplandayemp t1 where t1.sale_date=a.date ) sale_year  from {0} a where a.id=@id and a.a='1'", table);
            return db.QueryTable(str, new { id = id });
        }

        public DataTable GetDepotid(DbBase db, string table)
        {
            // GROUP BY collapses repeated ids, so each id with states 0 is returned once.
            string str = string.Format(@"select a.id from {0} a where a.states=0 group by a.id ", table);
            return db.QueryTable(str, new { });
        }
        public DataTable Emp_exists(DbBase db, string id, string sale_date, string code, string table, string depot_id)
        {
            // Before the lookup, the MERGE adds a u_salesplandaysub line for @code for every
            // states 0 id in the given table that has no line yet. This method therefore writes
            // data, not only checks it.
            string str = string.Format(@"
merge into u_salesplandaysub as t
using 
(
   select id from {0} where states=0 group by id
)s on t.depot_id=s.id and t.code=@code
when not MATCHED then insert
(id,code,depot_id) values(dbo.func_newid(),@code,s.id);

select depot_id from u_salesplandayemp where emp_id=@id and sale_date=@sale_date and code=@code and depot_id=@depot_id ", table);
            // The result is empty when the employee has no u_salesplandayemp row for that date,
            // code and depot. Those are the same key columns that PlandayEmp updates and
            // InsertPlandayEmp fills.
            return db.QueryTable(str, new { code = code, id = id, sale_date = sale_date, depot_id = depot_id });
        }
        public DbArray getEmpList(DbFactory db, string depot_id)
        {
            // Only employees with states 1 at the depot are listed, in employee code order.
            string sql = "select a.* from b_employe a where a.depot_id=@depot_id AND a.states=1 order by a.code asc";
            return db.Query(sql, new { depot_id = depot_id });
        }
        public void PlandayEmp(DbBase db, string emp_id, double m_sums, string depot_id, string sale_date, string id)
        {
            // The id argument is matched against the code column, the same column where
            // InsertPlandayEmp stores it.
            string sql = string.Format(@"
update u_salesplandayemp set m_sums=@m_sums where sale_date=@sale_date and emp_id=@emp_id and depot_id=@depot_id and code=@id
");
            db.Execute(sql, new { m_sums = m_sums, sale_date = sale_date, emp_id = emp_id, depot_id = depot_id, id = id });
        }

        public void InsertPlandayEmp(DbBase db, string depot_id, string emp_id, string sale_date, string sale_year, string sale_month, double m_sums, string id)
        {
            // The new row gets its key from dbo.func_newid(), and the id argument goes into code.
            string str = string.Format(@"
insert into u_salesplandayemp (id,depot_id,emp_id,sale_date,sale_year,sale_month,m_sums,code) values(dbo.func_newid(),@depot_id,@emp_id,@sale_date,@sale_year,@sale_month,@m_sums,@id)
");
            db.Execute(str, new { depot_id = depot_id, emp_id = emp_id, sale_date = sale_date, sale_year = sale_year, sale_month = sale_month, m_sums = m_sums, id = id });
        }

        /// <summary>
        /// 单据基本资料
        /// </summary>
        public DbObject GetBillInfo(DbBase db, string id)
        {
            // The left join keeps the bill when no u_salesplan shares its code; mianid is then
            // NULL.
            string sql = string.Format(@"
                                        select 
                                        a.id,
                                        b.id mianid,
                                        a.code,
                                        a.states,
                                        a.set_year,
                                        a.set_text, 
                                        a.set_month
                                        from u_salesplanday a
                                        left join u_salesplan b on a.code=b.code
                                        where a.id=@id");
            return db.Single(sql, new
            {
                id = id
            });
        }
        public DataTable GetPlanid(DbBase db, string id)
        {
            // Returns every u_salesplan id whose code equals the argument; no rows means no plan
            // has that code.
            string str = string.Format(@"select id from u_salesplan where code=@id");
            return db.QueryTable(str, new { id = id });
        }
        public void Editsalesplansub(DbBase db, DataTable data)
        {
            for (int i = 0; i < data.Rows.Count; i++)
            {
                // Each row must carry sale_month, m_sums, depot_id and sale_year, and the month
                // picks which of m1 to m12 is written.
                int month = GetPlanMonth(data.Rows[i]["sale_month"]);
                // The first statement sets one month on the depot's sub rows of plans for that
                // year. The second recomputes the quarter, half-year and year totals from all
                // twelve months. For example, writing m4 = 500 changes season_2, halfyear_first
                // and m_year_all.
                string sql = string.Format(@"
                update u_salesplansub set  m{0}=@m_sums from  u_salesplansub a left join u_salesplan b on a.code=b.id  where a.depot_id=@depot_id and b.set_year=@sale_year
 ", month) + @"
            update u_salesplansub set season_1=m1+m2+m3,season_2=m4+m5+m6,
                                       season_3=m7+m8+m9,season_4=m10+m11+m12,
                                       halfyear_first=m1+m2+m3+m4+m5+m6,
                                       halfyear_second=m7+m8+m9+m10+m11+m12,
                                       m_year_all=m1+m2+m3+m4+m5+m6+m7+m8+m9+m10+m11+m12
            from  u_salesplansub a left join u_salesplan b on a.code=b.id 
            where depot_id=@depot_id and b.set_year=@sale_year  
";
                db.Execute(sql, new { m_sums = data.Rows[i]["m_sums"], depot_id = data.Rows[i]["depot_id"], sale_year = data.Rows[i]["sale_year"] });
            }
        }
        public void InsertsalePlan(DbBase db, string code, DataTable data)
        {
            for (int i = 0; i < data.Rows.Count; i++)
            {
                // This is the same two-step update as Editsalesplansub, applied to s_depotsaleplan
                // and keyed directly by depot_id and set_year.
                int month = GetPlanMonth(data.Rows[i]["sale_month"]);
                string sql = string.Format(@"
                update s_depotsaleplan set  m{0}=@m_sums where depot_id=@depot_id and set_year=@sale_year
 ", month) + @"
            update s_depotsaleplan set season_1=m1+m2+m3,season_2=m4+m5+m6,
                                       season_3=m7+m8+m9,season_4=m10+m11+m12,
                                       halfyear_first=m1+m2+m3+m4+m5+m6,
                                       halfyear_second=m7+m8+m9+m10+m11+m12,
                                       m_year_all=m1+m2+m3+m4+m5+m6+m7+m8+m9+m10+m11+m12
            where depot_id=@depot_id and set_year=@sale_year
";
                db.Execute(sql, new { m_sums = data.Rows[i]["m_sums"], depot_id = data.Rows[i]["depot_id"], sale_year = data.Rows[i]["sale_year"] });
            }
        }

        private static int GetPlanMonth(object value)
        {
            // Convert.ToInt32 throws on text that is not a number, and a null value becomes 0,
            // which the range check then rejects. "4" returns 4, while "13" throws.
            int month = Convert.ToInt32(value);
            // The range check matters because the month is formatted into a column name, so only
            // m1 to m12 can be produced.
            if (month < 1 || month > 12)
            {
                throw new ArgumentOutOfRangeException("sale_month");
            }
            return month;
        }
        public void Insertsaleday(DbBase db, string code, CloudParamEntity p)
        {
            // Sums s_depotsaleplandayemp over all its dates per depot, employee and date for the
            // depots on bill @code, stamping #day with @code. It then deletes the
            // u_salesplandayemp rows for those depots on those dates before merging #day in. Every
            // target row a #day row could match has just been deleted, so each #day row is
            // inserted. The inserted rows carry p.UserName and the current time as creator and
            // updater.
            string str = string.Format(@"

if object_id('tempdb..#depot_id')<>0 drop table #depot_id;	
SELECT DISTINCT a.depot_id
INTO #depot_id FROM dbo.u_salesplandaysub a 
WHERE a.code = @code 

if object_id('tempdb..#day')<>0 drop table #day;	
SELECT @code as code,a.depot_id, b.states,SUM(a.m_sums) AS m_sums ,a.sale_date,max(a.sale_year)sale_year,max(a.sale_month)sale_month,a.emp_id,
b.depotid,b.s_name AS depotname
INTO #day
FROM s_depotsaleplandayemp a
LEFT JOIN dbo.b_depot b ON a.depot_id = b.id
INNER JOIN #depot_id c ON c.depot_id = a.depot_id
GROUP BY a.depot_id,sale_month,sale_date,depotid,s_name,b.states,a.emp_id
ORDER BY sale_date

delete from u_salesplandayemp where depot_id in(select depot_id from #day) and sale_date in (select sale_date from #day)
merge into u_salesplandayemp as t 
using(
  select * from #day 
)s on (t.depot_id=s.depot_id and t.emp_id=s.emp_id and t.sale_date=s.sale_date)
when not MATCHED then insert
(id,code,depot_id,emp_id,sale_date,sale_year,sale_month,m_sums,cr_date,cr_name,update_name,update_date) 
values(dbo.func_newid(),s.code,s.depot_id,s.emp_id,s.sale_date,s.sale_year,s.sale_month,s.m_sums,@cr_date,@cr_name,@update_name,@update_date)
when MATCHED then 
update set t.m_sums=s.m_sums;
");
            db.Execute(str, new { code = code, cr_date = DateTime.Now, cr_name = p.UserName, update_name = p.UserName, update_date = DateTime.Now });
        }

        public void InsertDRsaleday(DbBase db, string code, string table, CloudParamEntity p)
        {
            // Works like Insertsaleday, but the depots are the states 0 ids of the given table and
            // the source is u_salesplandayemp itself. Rows for those depots are summed per depot,
            // employee and date, deleted, and reinserted under @code. For example, entries of 100
            // and 50 for one employee on one day become a single row of 150.
            string str = string.Format(string.Format(@"
if object_id('tempdb..#depot_id')<>0 drop table #depot_id;	
SELECT DISTINCT a.id depot_id
INTO #depot_id from {0} a  where a.states=0 group by a.id

if object_id('tempdb..#day')<>0 drop table #day;	
SELECT @code as code,a.depot_id, b.states,SUM(a.m_sums) AS m_sums ,a.sale_date,max(a.sale_year)sale_year,max(a.sale_month)sale_month,a.emp_id,
b.depotid,b.s_name AS depotname
INTO #day
FROM u_salesplandayemp a
LEFT JOIN dbo.b_depot b ON a.depot_id = b.id
INNER JOIN #depot_id c ON c.depot_id = a.depot_id
GROUP BY a.depot_id,sale_month,sale_date,depotid,s_name,b.states,a.emp_id
ORDER BY sale_date

delete from u_salesplandayemp where depot_id in(select depot_id from #day) and sale_date in (select sale_date from #day)
merge into u_salesplandayemp as t 
using(
  select * from #day 
)s on (t.depot_id=s.depot_id and t.emp_id=s.emp_id and t.sale_date=s.sale_date)
when not MATCHED then insert
(id,code,depot_id,emp_id,sale_date,sale_year,sale_month,m_sums,cr_date,cr_name,update_name,update_date) 
values(dbo.func_newid(),s.code,s.depot_id,s.emp_id,s.sale_date,s.sale_year,s.sale_month,s.m_sums,@cr_date,@cr_name,@update_name,@update_date)
when MATCHED then 
update set t.m_sums=s.m_sums;
", table));
            db.Execute(str, new { code = code, cr_date = DateTime.Now, cr_name = p.UserName, update_name = p.UserName, update_date = DateTime.Now });
        }
        public void Insertdepotsaleplan(DbBase db, string code, CloudParamEntity p)
        {

            // Writes bill @code back to the depot tables. Per-employee, per-date values go into
            // s_depotsaleplandayemp. Per-depot, per-date values, summed over employees, go into
            // s_depotsaleplanday, so employees at 100 and 200 give that depot day 300.
            string str = string.Format(@"
if object_id('tempdb..#depot_id')<>0 drop table #depot_id;	
SELECT DISTINCT a.depot_id
INTO #depot_id FROM dbo.u_salesplandaysub a 
WHERE a.code = @code 

if object_id('tempdb..#dayemp')<>0 drop table #dayemp;	
SELECT a.depot_id, b.states,SUM(a.m_sums) AS m_sums ,a.sale_date,max(a.sale_year)sale_year,max(a.sale_month)sale_month,a.emp_id,
b.depotid,b.s_name AS depotname
INTO #dayemp
FROM u_salesplandayemp a
LEFT JOIN dbo.b_depot b ON a.depot_id = b.id
INNER JOIN #depot_id c ON c.depot_id = a.depot_id 
where a.code=@code
GROUP BY a.depot_id,sale_month,sale_date,depotid,s_name,b.states,a.emp_id
ORDER BY sale_date
--修改每日营业员
merge into s_depotsaleplandayemp as t 
using(
  select * from #dayemp
)s on (t.depot_id=s.depot_id and t.emp_id=s.emp_id and t.sale_date=s.sale_date)
when  MATCHED then 
update set t.m_sums=s.m_sums;

--店铺每日计划
if object_id('tempdb..#day')<>0 drop table #day;	
SELECT a.depot_id, b.states,SUM(a.m_sums) AS m_sums ,a.sale_date,max(a.sale_year)sale_year,max(a.sale_month)sale_month,
b.depotid,b.s_name AS depotname
INTO #day
FROM u_salesplandayemp a
LEFT JOIN dbo.b_depot b ON a.depot_id = b.id
INNER JOIN #depot_id c ON c.depot_id = a.depot_id
where a.code=@code
GROUP BY a.depot_id,sale_month,sale_date,depotid,s_name,b.states
ORDER BY sale_date

merge into s_depotsaleplanday as t 
using(
  select * from #day
)s on (t.depot_id=s.depot_id and t.sale_date=s.sale_date)
when  MATCHED then 
update set t.m_sums=s.m_sums;

");
            // Both MERGE statements only update matched rows, so dates or employees without an
            // existing target row are not added.
            db.Execute(str, new { code = code });
        }

        /// <summary>
        /// 调整店铺计划
        /// </summary>
        public DataTable GetSalePlan(DbBase db, string code)
        {
            // Returns monthly totals per depot on the bill divided by 10000, so 1,250,000 becomes
            // 125. HAVING drops months whose total is zero or NULL. The sum covers
            // u_salesplandayemp rows of any code for those depots.
            string str = string.Format(@"
if object_id('tempdb..#depot_id')<>0 drop table #depot_id;	
SELECT DISTINCT a.depot_id
INTO #depot_id FROM dbo.u_salesplandaysub a 
WHERE a.code = @code 

--调整店铺计划
SELECT a.depot_id,SUM(a.m_sums) / 10000  AS m_sums, a.sale_year,a.sale_month
FROM u_salesplandayemp a
LEFT JOIN dbo.b_depot b ON a.depot_id = b.id
INNER JOIN #depot_id c ON c.depot_id = a.depot_id
GROUP BY a.depot_id,a.sale_year,a.sale_month
having isnull(SUM(a.m_sums),0)!=0
");
            return db.QueryTable(str, new { code = code });
        }

        /// <summary>
        /// 调整逐日计划
        /// </summary>
        public DataTable EXistsGetDepots(DbBase db, string code)
        {
            // Returns per-depot, per-date totals for the bill's depots as plain rows, without the
            // pivot that GetDepots applies.
            string str = string.Format(@"
if object_id('tempdb..#depot_id')<>0 drop table #depot_id;	
SELECT DISTINCT a.depot_id
INTO #depot_id FROM dbo.u_salesplandaysub a 
WHERE a.code = @code 

if object_id('tempdb..#day')<>0 drop table #day;	
SELECT a.depot_id, b.states,SUM(a.m_sums) AS m_sums ,a.sale_date,
b.depotid,b.s_name AS depotname
FROM u_salesplandayemp a
LEFT JOIN dbo.b_depot b ON a.depot_id = b.id
INNER JOIN #depot_id c ON c.depot_id = a.depot_id
GROUP BY a.depot_id,sale_month,sale_date,depotid,s_name,b.states
ORDER BY sale_date", code);
            return db.QueryTable(str, new { code = code });
        }
        public DbArray GetDepots(DbBase db, string code)
        {
            // Builds the same per-depot, per-date totals into #day and then pivots them. Each
            // depot becomes one row with a column per sale_date, named by quotename of the date
            // and holding that day's m_sums.
            string str = string.Format(@"
if object_id('tempdb..#depot_id')<>0 drop table #depot_id;	
SELECT DISTINCT a.depot_id
INTO #depot_id FROM dbo.u_salesplandaysub a 
WHERE a.code = @code 

if object_id('tempdb..#day')<>0 drop table #day;	
SELECT a.depot_id, b.states,SUM(a.m_sums) AS m_sums ,a.sale_date,
b.depotid,b.s_name AS depotname
INTO #day
FROM u_salesplandayemp a
LEFT JOIN dbo.b_depot b ON a.depot_id = b.id
INNER JOIN #depot_id c ON c.depot_id = a.depot_id
GROUP BY a.depot_id,sale_month,sale_date,depotid,s_name,b.states
ORDER BY sale_date

declare @sql_str varchar(MAX)
declare @sql_col varchar(MAX)
select @sql_col = ISNULL(@sql_col + ',','') +quotename(sale_date)   from #day group by  sale_date
set @sql_str = 'select *  from #day p pivot (sum(m_sums) for sale_date in ('+@sql_col+')) as pvt'						
exec ('select *  from ('+@sql_str+') t') 
");
            return db.Query(str, new { code = code });
        }
        public DbArray DRGetDepots(DbBase db, string code)
        {
            // Differs from GetDepots only in the extra filter on code, so the totals count only
            // this bill's employee day rows.
            string str = string.Format(@"
if object_id('tempdb..#depot_id')<>0 drop table #depot_id;	
SELECT DISTINCT a.depot_id
INTO #depot_id FROM dbo.u_salesplandaysub a 
WHERE a.code = @code 


if object_id('tempdb..#day')<>0 drop table #day;	
SELECT a.depot_id, b.states,SUM(a.m_sums) AS m_sums ,a.sale_date,
b.depotid,b.s_name AS depotname
INTO #day
FROM u_salesplandayemp a
LEFT JOIN dbo.b_depot b ON a.depot_id = b.id
INNER JOIN #depot_id c ON c.depot_id = a.depot_id
where code=@code
GROUP BY a.depot_id,sale_month,sale_date,depotid,s_name,b.states
ORDER BY sale_date

declare @sql_str varchar(MAX)
declare @sql_col varchar(MAX)
select @sql_col = ISNULL(@sql_col + ',','') +quotename(sale_date)   from #day group by  sale_date
set @sql_str = 'select *  from #day p pivot (sum(m_sums) for sale_date in ('+@sql_col+')) as pvt'						
exec ('select *  from ('+@sql_str+') t') 
");
            return db.Query(str, new { code = code });
        }
        public DbObject GetBillStates(DbBase db, string tablename, string id)
        {
            // The table name is formatted into the SQL, so any table with states and id columns
            // can be read this way.
            string sql = string.Format(@"
select [states] from {0} where id=@id; 
", tablename);
            return db.Single(sql, new { id = id });
        }

        public void DelBill(DbFactory db, string id)
        {
            // Removes the bill's depot lines (code = bill id) and its header together in one
            // batch.
            string sql = string.Format(@"
delete from u_salesplandaysub where code=@id;
delete from u_salesplanday where id=@id;
");
            db.Execute(sql, new { id = id });
        }

        public void DelBillSub(DbFactory db, string id, string depot_id)
        {
            // Drops one depot from the bill and leaves the header untouched.
            string sql = string.Format(@"
delete from u_salesplandaysub where code=@id and depot_id = @depot_id
");
            db.Execute(sql, new { id = id, depot_id = depot_id });
        }

        public void SaveBill(DbBase db, object data)
        {
            db.Insert("u_salesplanday", data);
        }

        public int UpdateBill(DbBase db, object data, string id)
        {
            return db.Update("u_salesplanday", data, new { id = id });
        }

        /// <summary>
        /// 日目标查询标题
        /// </summary>
        public DbArray GetTitle(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // Style 23 formats each date as yyyy-mm-dd, and DISTINCT gives one row per day that
            // has a target in the month.
            sql.AppendLine(@"
                SELECT DISTINCT  CONVERT(VARCHAR(100),sale_date,23) AS sale_date 
                FROM dbo.s_depotsaleplandayemp
                WHERE sale_year = @sale_year
                AND sale_month = @sale_month
                ORDER BY sale_date");
            return sql.Query(new { sale_year = p.Get("sale_year").Value, sale_month = p.Get("sale_month").Value });
        }

        /// <summary>
        /// 选择店铺
        /// </summary>
        public void SelectDepot(DbBase db, string powerdb, string userid, string username, string id)
        {
            // Makes the lines for bill @id follow the user's selection in {0}.dbo.power_dpt{1}, a
            // table whose name is built from the user id. Depots with access and selection set to
            // 1 are added if missing, and the bill's other lines are deleted. NOT MATCHED BY
            // SOURCE covers every other row of u_salesplandaysub, so the t.code = @id condition
            // confines the deletion to this bill.
            string str = string.Format(@"

--更新已选择的店铺
MERGE INTO u_salesplandaysub AS t
USING
(
    select 
    power.id as depot_id,
    @id as code
    from {0}.dbo.power_dpt{1} as power
    where power.access = 1 and power.selection=1
) AS s ON (s.depot_id=t.depot_id and s.code=t.code)
WHEN NOT MATCHED BY TARGET THEN INSERT(id,code,depot_id) VALUES(dbo.func_newid(),s.code,s.depot_id)
WHEN NOT MATCHED BY SOURCE AND t.code=@id THEN DELETE;
", powerdb, userid, username, id);
            db.Execute(str, new { id = id });
        }

        /// <summary>
        /// 查看店铺月计划
        /// </summary>
        public DbArray GetDepotSalesplan(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // The depot is matched by its depotid code rather than by its internal id.
            sql.AppendLine("SELECT * FROM dbo.s_depotsaleplan a LEFT JOIN dbo.b_depot b ON a.depot_id = b.id WHERE b.depotid = @depotid");
            return sql.Query(new { depotid = p.Get("depotid").Value });
        }

        public int UpdateSalesPlan(DbBase db, object data, List<Double> list)
        {
            return db.Update("u_salesplanday", data, new { filter = list });
        }
        public DbArray GetDptPlanemp(DbBase db, CloudParamEntity p, string depot_id)
        {
            try
            {
                SqlBuilderEntity sql = new SqlBuilderEntity(db);
                sql.Append(string.Format(@"
SELECT b.code,b.name AS emp_name,a.sale_date,a.m_sums,a.emp_id,a.depot_id
FROM dbo.s_depotsaleplandayemp	a
LEFT JOIN dbo.b_employe b ON a.emp_id = b.id
WHERE a.depot_id = @depot_id
AND sale_date = @sale_date
"));
                return sql.Query(new { sale_date = p.Get("sale_date").Value, depot_id = depot_id });
            }
            catch (Exception)
            {
                // Any failure of the query is replaced by an exception whose message asks the user
                // to set the month target for the chosen date first. The original exception is not
                // kept.
                throw new Exception("请先根据选择日期设置月目标！");
            }
        }

        /// <summary>
        /// 每日目标查询标题
        /// </summary>
        public DbArray GetDptTitle(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // This is the same query as GetTitle.
            sql.AppendLine(@"
                SELECT DISTINCT  CONVERT(VARCHAR(100),sale_date,23) AS sale_date
                FROM dbo.s_depotsaleplandayemp
                WHERE sale_year = @sale_year
                AND sale_month = @sale_month
                ORDER BY sale_date");
            return sql.Query(new { sale_year = p.Get("sale_year").Value, sale_month = p.Get("sale_month").Value });
        }

        public DbArray UpdateMoney(DbBase db, CloudParamEntity p, DbArray arry)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            for (int i = 0; i < arry.Count; i++)
            {
                // Each value is turned into text with single quotes doubled, so O'Hara is written
                // as 'O''Hara' inside its literal.
                string depot_id = arry[i]["depot_id"].ToString().Replace("'", "''");
                string emp_id = arry[i]["emp_id"].ToString().Replace("'", "''");
                string m_sums = arry[i]["m_sums"].ToString().Replace("'", "''");
                string sale_date = arry[i]["sale_date"].ToString().Replace("'", "''");

                // One UPDATE per element is appended, and the whole batch then runs in a single
                // call; an empty array appends nothing.
                sql.AppendLine(string.Format("UPDATE s_depotsaleplandayemp SET m_sums='{0}' WHERE emp_id = '{1}' AND depot_id = '{2}' AND sale_date = '{3}'", m_sums, emp_id, depot_id, sale_date));
            }

            return sql.Query(new { });
        }

    }
}
