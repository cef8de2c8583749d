/*
 * Reads and writes sales plan bills. The header lives in u_salesplanday and its depot lines in
 * u_salesplandaysub. Per-employee daily amounts are kept in u_salesplandayemp and
 * s_depotsaleplandayemp, and per-depot daily rows in s_depotsaleplanday. Depots are chosen by
 * merging a per-user selection table into the bill's lines. A depot's month of daily details is
 * replaced by the delete methods followed by the bulk inserts, since the inserts only add rows.
 * Daily amounts are read back either as a date-by-column pivot or as one row per employee.
 */
using System;
using System.Linq;
using System.Text;

using Cloud.Public;
using Cloud.Public.Entity;

using System.Data;
using System.Data.SqlClient;

namespace RENVAREX.Melvevo.DataAccess
{
    public class DAShopSalesPlan
    {
        #region 新建、编辑销售计划
        public DbObject GetBillInfo(DbBase db, string id)
        {
            #region 单据信息
            // String.Format has no arguments here and only returns the text. The id is bound as a
            // parameter.
            var sql = String.Format(@"
select 
a.id,
a.code,
a.states,
a.set_year,
a.set_text,
a.set_month
from u_salesplanday a
where a.id=@id
");
            return db.Single(sql, new
            {
                id = id
            });
            #endregion
        }

        /// <summary>
        /// 获取销售计划中对应的连锁list
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public DbArray GetDepotsSalesPlan(DbBase db, string code, int set_year)
        {
            // Only a.depot_id is selected, so the year-filtered LEFT JOIN never removes lines. A
            // depot appears once for each matching s_depotsaleplan row in that year, or once if
            // none matches.
            var sql = String.Format(@"
select 
a.depot_id
from u_salesplandaysub a
LEFT JOIN s_depotsaleplan b on a.depot_id=b.depot_id and b.set_year=@set_year
where a.code=@code
");
            return db.Query(sql, new{ code = code,set_year= set_year});
        }


        #endregion

        #region 单据列表
        /// <summary>
        /// Builds the list query from whichever filters are present. The INNER JOIN gives one row
        /// per depot line, so a bill with three depots appears three times with different depot_id
        /// values.
        /// </summary>
        public DbPageTable GetBillsPager(DbBase db, DbPageTable pt, CloudParamEntity p)
        {

            var sqlBuilder = new StringBuilder();
            sqlBuilder.AppendLine(@" 
SELECT a.id,b.depot_id,a.states,a.code, a.cr_name,CONVERT(VARCHAR(100),a.cr_date,21) AS cr_date ,a.chk_name,
CONVERT(VARCHAR(100),a.chk_date,21)AS chk_date ,a.sure_name,CONVERT(VARCHAR(100),a.sure_date,21) AS sure_date,a.comment
FROM u_salesplanday a  
INNER  JOIN dbo.u_salesplandaysub b ON a.id = b.code
");
            // WHERE 1=1 lets every optional filter below start with "and".
            sqlBuilder.AppendLine(" WHERE 1=1 ");


            if (p.CheckParameter("filter_states"))
            {
                sqlBuilder.AppendLine("and a.states=@filter_states");
            }
            // Having filter_cr_user limits the list to bills created by the current user
            // (p.UserName), whatever value the filter holds.
            if (p.CheckParameter("filter_cr_user"))
            {
                sqlBuilder.AppendLine("and a.cr_name = @filter_username");
            }

            // "0" filters on creation date, "1" on check date and "2" on sure_date. Any other
            // value adds no date condition, though the range parameters are still bound.
            if (p.CheckParameter("filter_date"))
            {
                if (p.Get("filter_date").Value == "0")
                {
                    sqlBuilder.AppendLine(@" and a.cr_date between @filter_begdate and @filter_enddate");
                }
                if (p.Get("filter_date").Value == "1")
                {
                    sqlBuilder.AppendLine(@" and a.chk_date between @filter_begdate and @filter_enddate");
                }
                if (p.Get("filter_date").Value == "2")
                {
                    sqlBuilder.AppendLine(@" and a.sure_date between @filter_begdate and @filter_enddate");
                }
            }


            if (p.CheckParameter("filter_search_text"))
            {
                // The search text may match anywhere inside the code or the comment.
                sqlBuilder.AppendLine(@" and ( a.code like '%'+@filter_search_text+'%'
            or a.comment like '%'+@filter_search_text+'%')");
            }
           
            pt.Sql = sqlBuilder.ToString();
            pt.PrimaryKey = "cr_date desc";
          
            // Every parameter is bound even when its filter is absent. Clauses that were not
            // appended simply ignore it.
            return db.PageQuery(pt, new 
            {
                filter_states = p.Get("filter_states").ToInt32(),
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value,
                filter_search_text = p.Get("filter_search_text").Value,
                filter_username=p.UserName
            });
        }


        #endregion
        #region 编辑时拉取单据
        public int UpdateBill(DbBase db, object data, string id)
        {
            // Updates the header row with this id from the fields of data and returns the result
            // of the Update call.
            return db.Update("u_salesplanday", data, new
            {
                id = id,
            });
        }

        /// <summary>
        /// 计算金额用
        /// </summary>
        /// <param name="db"></param>
        /// <param name="depot_id"></param>
        /// <returns></returns>
        public DbArray getEmpList(DbFactory db,string depot_id)
        {
            //查询日计划连锁下的人员
            string sql = "select a.* from b_employe a where a.depot_id=@depot_id AND a.states=1 order by a.code asc";

            // Only employees with states = 1 are returned, ordered by employee code.
            return db.Query(sql, new { depot_id = depot_id });
        }
        /// <summary>
        /// 根据计划和月份删除日明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="depot_id"></param>
        /// <param name="set_year"></param>
        /// <param name="sale_month"></param>
        /// <returns></returns>
        public int deldayplan(DbFactory db, string depot_id, int set_year, int sale_month)
        {
            // Removes one depot's daily rows for a single year and month, so a following
            // adddaybulk does not add them a second time.
            return db.Execute(" delete from s_depotsaleplanday where depot_id=@depot_id and sale_year=@set_year and sale_month=@sale_month", new { depot_id = depot_id, set_year = set_year, sale_month = sale_month });
        }
        /// <summary>
        /// 根据计划和月份,删除明细人员
        /// </summary>
        /// <param name="db"></param>
        /// <param name="depot_id"></param>
        /// <param name="set_year"></param>
        /// <param name="sale_month"></param>
        /// <returns></returns>
        public int delempplan(DbFactory db, string depot_id, int set_year, int sale_month)
        {
            // Same scope as deldayplan, applied to the per-employee daily table.
            return db.Execute(" delete from s_depotsaleplandayemp where depot_id=@depot_id and sale_year=@set_year and sale_month=@sale_month", new { depot_id = depot_id, set_year = set_year, sale_month = sale_month });
        }
        /// <summary>
        /// 批量更新连锁日明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dt"></param>
        public void adddaybulk(DbFactory db, DataTable dt)
        {
            // The DataTable column names must match columns of s_depotsaleplanday, because
            // InsertBulk maps columns by name.
            InsertBulk(db, "s_depotsaleplanday", dt);

        }
        /// <summary>
        /// 批量更新人员日明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dt"></param>
        public void addempbulk(DbFactory db, DataTable dt)
        {
            // Same name-matching rule as adddaybulk, for s_depotsaleplandayemp.
            InsertBulk(db, "s_depotsaleplandayemp", dt);
        }
        /// <summary>
        /// 读取单据状态
        /// </summary>
        /// <param name="db"></param>
        /// <param name="tablename"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public DbObject GetBillStates(DbBase db, string tablename, string id)
        {
            // The table name is pasted into the SQL text, while id stays a bound parameter.
            var sql = String.Format(@"
select [states] from {0} where id=@id; 
", tablename);

            return db.Single(sql, new { id = id });
        }

        public void DelBill(DbFactory db,string id)
        {
            // Deletes the depot lines, whose code holds the header id, before the header itself.
            // Both statements run in one Execute call.
            var sql = string.Format(@"
delete from u_salesplandaysub where code=@id;
delete from u_salesplanday where id=@id;
");

            db.Execute(sql,new { id = id});
        }

        #endregion

        public void InsertBulk(DbFactory db, string tableName, DataTable dt)
        {

            // Opens its own connection from the "DbBase" setting instead of using the db argument,
            // so these rows are written outside any transaction on db. With UseInternalTransaction
            // and the default batch size, the whole table commits or none of it does.
            using (SqlBulkCopy bulk = new SqlBulkCopy(ConfigHelper.GetValue("DbBase"), SqlBulkCopyOptions.UseInternalTransaction))
            {

                bulk.DestinationTableName = tableName;
                // Allows up to 600 seconds for the copy.
                bulk.BulkCopyTimeout = 600;
                foreach (DataColumn cln in dt.Columns)
                {
                    // Columns are matched by name, so the order of the DataTable's columns does
                    // not matter, but every name must exist in the target table.
                    bulk.ColumnMappings.Add(cln.ColumnName, cln.ColumnName);
                }
                bulk.WriteToServer(dt);
            }
        }
        
        public void SaveBill(DbBase db, object data)
        {
            db.Insert("u_salesplanday", data);
        }

        public DbArray GetDepots(DbBase db, string code)
        {
            // The INNER JOIN drops lines whose depot_id has no b_depot row. a.* repeats code next
            // to the depot's code and name.
            var sql = string.Format(@"
                  select a.code, b.depotid,b.s_name as depotname,a.*
                  from u_salesplandaysub a
                  INNER JOIN b_depot b on a.depot_id=b.id
                  where a.code=@code");
            return db.Query(sql, new { code = code});
        }

        /// <summary>
        /// 获取销售计划对应的日期，作为日明细表头
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbArray GetListData(DbBase db,CloudParamEntity p)
        {
            // Lists the distinct dates, across all depots, that have employee rows in the given
            // year and month. The dates come as yyyy-mm-dd text, so the text order is also date
            // order.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.AppendLine(@"
                    SELECT DISTINCT CONVERT(VARCHAR(100),sale_date,23) AS sale_date 
                    FROM  dbo.s_depotsaleplandayemp  
                    WHERE sale_year = @sale_year
                    AND sale_month = @sale_month
                    ORDER BY sale_date");
            return sql.Query(new { sale_year = p.Get("sale_year").Value, sale_month = p.Get("sale_month").Value });
        }
        /// <summary>
        /// 获取连锁日明细金额
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbArray GetDay(DbBase db,CloudParamEntity p)
        {
            try
            {
                SqlBuilderEntity sql = new SqlBuilderEntity(db);
                // Sums m_sums per depot and date into #day, then turns each date into a column
                // through dynamic PIVOT. Two dates give two amount columns per depot row. Only
                // depot_id filters the rows, so every date the depot has appears.
                sql.AppendLine(@"if object_id('tempdb..#day')<>0 drop table #day;	
                                    SELECT a.depot_id, b.states,SUM(a.m_sums) AS m_sums ,a.sale_date,
                                    b.depotid,b.s_name AS depotname
                                    INTO #day
                                    FROM s_depotsaleplandayemp a
                                    LEFT JOIN dbo.b_depot b ON a.depot_id = b.id
                                    WHERE depot_id = @depot_id
                                    GROUP BY depot_id,sale_month,sale_date,depotid,s_name,b.states
                                    ORDER BY sale_date
 
                                    declare @sql_str varchar(MAX)
                                    declare @sql_col varchar(MAX)
                                    select @sql_col = ISNULL(@sql_col + ',','') +quotename(sale_date)   from #day group by  sale_date
                                    set @sql_str = 'select *  from #day p pivot (sum(m_sums) for sale_date in ('+@sql_col+')) as pvt'						
                                    exec ('select *  from ('+@sql_str+') t')");
                return sql.Query(new { depot_id = p.Get("depot_id").Value });
            }
            catch (Exception)
            {
                // Any failure in building or running the query is replaced by this fixed message,
                // and the original exception is discarded.
                throw new Exception("暂无明细！");
            }
        }
        /// <summary>
        /// 获取连锁日明细人员金额
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbArray GetSalesDayMoney(DbBase db,CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // @depot_id is compared with the depot code c.depotid, while the returned depot_id is
            // the internal c.id. Only employees with states > 0 are kept.
            sql.AppendLine(@" 
SELECT  distinct c.id as depot_id,a.emp_id, b.code,b.[name],a.m_sums,a.sale_date
FROM dbo.u_salesplandayemp a
INNER JOIN dbo.b_employe b ON a.emp_id = b.id
INNER JOIN dbo.b_depot c ON c.id = a.depot_id
WHERE c.depotid = @depot_id
AND a.sale_date = @sale_date
AND a.code=@code
AND b.states >0 
");
            return sql.Query(new { depot_id = p.Get("depot_id").Value, sale_date = p.Get("sale_date").Value, code = p.Get("id").Value });
        }
        /// <summary>
        ///金额修改批量更新连锁日明细人员月计划表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <param name="arry"></param>
        /// <returns></returns>
        public DbArray UpdateMoney(DbBase db,CloudParamEntity p,DbArray arry)
        {
            // For each row, one batch updates the bill's own u_salesplandayemp row, matched by
            // code, and the s_depotsaleplandayemp row, which is matched without code. Only the
            // result of the last batch is kept. An empty array runs an empty query instead.
            DbArray result = null;
            string code = p.Get("id").Value;
            for (int i = 0; i < arry.Count; i++)
            {
                string depot_id = arry[i]["depot_id"].ToString();
                string emp_id = arry[i]["emp_id"].ToString();
                string m_sums = arry[i]["m_sums"].ToString();
                string sale_date = arry[i]["sale_date"].ToString();

                SqlBuilderEntity sql = new SqlBuilderEntity(db);
                sql.AppendLine("UPDATE u_salesplandayemp SET m_sums=@m_sums WHERE emp_id = @emp_id AND depot_id = @depot_id AND sale_date = @sale_date and code=@code");
                sql.AppendLine("UPDATE s_depotsaleplandayemp SET m_sums=@m_sums WHERE emp_id = @emp_id AND depot_id = @depot_id AND sale_date = @sale_date");
                result = sql.Query(new { m_sums = m_sums, emp_id = emp_id, depot_id = depot_id, sale_date = sale_date, code = code });
            }
            return result ?? new SqlBuilderEntity(db).Query(new { });


        }

        /// <summary>
        /// 选择连锁
        /// </summary>
        /// <param name="db"></param>
        /// <param name="powerdb"></param>
        /// <param name="userid"></param>
        /// <param name="username"></param>
        /// <param name="id"></param>
        public void SelectDepot(DbBase db,string powerdb, string userid,string username,string id)
        {
            // Makes the bill's depot lines match the user's selection table power_dpt{userid} in
            // database powerdb, using rows with access = 1 and selection = 1. Depots that are
            // selected but missing get a new line with id from func_newid, and lines of this bill
            // that are no longer selected are deleted. Example: selected A and B with existing
            // lines B and C inserts A, keeps B and deletes C.
            var sql = string.Format(@"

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
",powerdb,userid,username,id);

db.Execute(sql, new { id = id });
        }
    }
}
