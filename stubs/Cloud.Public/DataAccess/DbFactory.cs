// Stand-in for the framework's database classes: each command is built with its parameters and
// handed to the SQL Server stand-in, which records it and answers it from the run's data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using Cloud.Public.Entity;
using Cloud.Public.StandIn;

namespace Cloud.Public
{
    public abstract class DbFactory : IDisposable
    {
        /// <summary>The database this connection is opened on, as the service names it.</summary>
        public string Database { get; protected set; }

        protected DbFactory(string database) { Database = database; }

        /// <summary>Parameters from an anonymous object (an ExecuteOption carries none), a DbObject or dictionary, or SqlParameters.</summary>
        public static Dictionary<string, object> ToParameters(object param)
        {
            var result = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (param == null || param is ExecuteOption) return result;
            if (param is SqlParameter sp) { result[sp.ParameterName.TrimStart('@')] = sp.Value; return result; }
            if (param is StringItem si) { result[si.Name] = si.Value; return result; }
            if (param is IDictionary dict)
            {
                foreach (DictionaryEntry e in dict) result[Convert.ToString(e.Key).TrimStart('@')] = e.Value;
                return result;
            }
            if (param is IEnumerable list && !(param is string))
            {
                foreach (object item in list)
                    foreach (var kv in ToParameters(item)) result[kv.Key] = kv.Value;
                return result;
            }
            foreach (PropertyInfo p in param.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                if (p.GetIndexParameters().Length == 0) result[p.Name] = p.GetValue(param, null);
            return result;
        }

        /// <summary>Sends a command; the session's @power_* values (the signed-in user, depot and
        /// merchant that the power views filter by) are bound when the SQL names them.</summary>
        protected List<Dictionary<string, object>> Send(string sql, object param)
        {
            var values = ToParameters(param);
            CloudContext user = CloudContext.Current;
            if (user != null && sql != null)
            {
                var session = new Dictionary<string, object> { { "power_user_id", user.UserId }, { "power_depot_id", user.Depot_Id }, { "power_merchant_id", user.Merchant_Id } };
                foreach (var kv in session)
                    if (!values.ContainsKey(kv.Key) && sql.IndexOf("@" + kv.Key, StringComparison.OrdinalIgnoreCase) >= 0) values[kv.Key] = kv.Value ?? "";
            }
            return SqlServer.Send(sql, values);
        }

        public int Execute(string sql, object param = null) { return Send(sql, param).Count; }

        /// <summary>A batch's result sets: one table for each SELECT in it that returns rows.</summary>
        public DataSet QueryDataSet(string sql, object param = null)
        {
            Send(sql, param);
            DataSet set = new DataSet();
            foreach (var rows in SqlServer.ResultSets(sql)) set.Tables.Add(DbArray.From(rows).ToDataTable());
            return set;
        }

        public DbArray Query(string sql, object param = null) { return DbArray.From(Send(sql, param)); }

        public DbObject QueryItem(string sql, object param = null) { return Query(sql, param).FirstOrDefault() ?? new DbObject(); }

        public DbObject Single(string sql, object param = null) { return QueryItem(sql, param); }

        public bool ExistsSql(string sql, object param = null) { return Send(sql, param).Count > 0; }

        public DataTable QueryTable(string sql, object param = null) { return Query(sql, param).ToDataTable(); }

        public int Insert(string table, object data)
        {
            var values = ToParameters(data);
            Send(string.Format("INSERT INTO {0} ({1}) VALUES ({2})", table, string.Join(",", values.Keys),
                string.Join(",", values.Keys.Select(k => "@" + k))), values);
            return 1;
        }

        public int Update(string table, object data, object where = null)
        {
            var values = ToParameters(data);
            var keys = ToParameters(where);
            foreach (var kv in keys) values["where_" + kv.Key] = kv.Value;
            return Send(string.Format("UPDATE {0} SET {1} WHERE {2}", table,
                string.Join(",", ToParameters(data).Keys.Select(k => k + "=@" + k)),
                keys.Count == 0 ? "1=1" : string.Join(" AND ", keys.Keys.Select(k => k + "=@where_" + k))), values).Count;
        }

        public int Delete(string table, object where)
        {
            var keys = ToParameters(where);
            return Send(string.Format("DELETE FROM {0} WHERE {1}", table,
                keys.Count == 0 ? "1=1" : string.Join(" AND ", keys.Keys.Select(k => k + "=@" + k))), keys).Count;
        }

        /// <summary>Updates each row of data by its id.</summary>
        public void UpdateBatch(string table, IEnumerable<DbObject> data)
        {
            foreach (DbObject row in data)
            {
                DbObject values = new DbObject(row);
                values.Remove("id");
                Update(table, values, new { id = row.GetValue("id") });
            }
        }

        /// <summary>Writes a table's rows by their state, as a data adapter does: an added row is
        /// inserted, a changed row updated by its id, a deleted row deleted by its id.</summary>
        public void UpdateBatch(string table, DataTable data)
        {
            foreach (DataRow row in data.Rows)
            {
                if (row.RowState == DataRowState.Deleted) { Delete(table, new { id = row["id", DataRowVersion.Original] }); continue; }
                DbObject values = new DbObject();
                foreach (DataColumn column in data.Columns) values[column.ColumnName] = row[column] == DBNull.Value ? null : row[column];
                if (row.RowState == DataRowState.Added) Insert(table, values);
                else if (row.RowState == DataRowState.Modified) { values.Remove("id"); Update(table, values, new { id = row["id"] }); }
            }
        }

        /// <summary>One page of pt.Sql, in pt.PrimaryKey order: its rows and the total count.</summary>
        public DbPageTable PageQuery(DbPageTable pt, object param = null)
        {
            var values = ToParameters(param);
            values["page_begin"] = (pt.PageIndex - 1) * pt.PageSize + 1;
            values["page_end"] = pt.PageIndex * pt.PageSize;
            DbArray count = Query("SELECT COUNT(1) AS total FROM (" + pt.Sql + ") AS page_table", values);
            pt.RecordCount = count.Count == 1 && count[0].ContainsKey("total") ? count[0].GetInt("total") : count.Count;
            pt.Data = Query("SELECT * FROM (SELECT ROW_NUMBER() OVER(ORDER BY " + pt.PrimaryKey + ") AS page_row, page_table.* FROM (" + pt.Sql
                + ") AS page_table) AS page_rows WHERE page_row BETWEEN @page_begin AND @page_end", values);
            return pt;
        }

        public void BeginTransaction() { Send("BEGIN TRANSACTION", null); }

        public void Commit() { Send("COMMIT TRANSACTION", null); }

        public void Rollback() { Send("ROLLBACK TRANSACTION", null); }

        public virtual void Dispose() { }
    }

    /// <summary>The business database.</summary>
    public class DbBase : DbFactory
    {
        public DbBase() : base("Base") { }
        protected DbBase(string database) : base(database) { }
    }

    /// <summary>The reporting database.</summary>
    public class DbReport : DbBase
    {
        public DbReport() : base("Report") { }
        protected DbReport(string database) : base(database) { }
    }

    /// <summary>The stock reporting database.</summary>
    public class DbReportStock : DbReport { public DbReportStock() : base("ReportStock") { } }

    /// <summary>The label (tag printing) database.</summary>
    public class DbLabel : DbBase { public DbLabel() : base("Label") { } }

    /// <summary>The platform's master database (company, users).</summary>
    public class DbMaster : DbFactory { public DbMaster() : base("Master") { } }

    /// <summary>The database that holds the shared temp tables.</summary>
    public class DbTemp : DbFactory { public DbTemp() : base("Temp") { } }

    /// <summary>The log database.</summary>
    public class DbLog : DbFactory { public DbLog() : base("Log") { } }
}

namespace Cloud.Public
{
    /// <summary>An option passed in place of parameters: the statement runs with none, and a
    /// failure of it (a column that is already there, say) does not end the request.</summary>
    public class ExecuteOption
    {
    }
}
