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

        /// <summary>Parameters from an anonymous object, a DbObject or dictionary, or SqlParameters.</summary>
        public static Dictionary<string, object> ToParameters(object param)
        {
            var result = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (param == null) return result;
            if (param is SqlParameter sp) { result[sp.ParameterName.TrimStart('@')] = sp.Value; return result; }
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

        protected List<Dictionary<string, object>> Send(string sql, object param)
        {
            return SqlServer.Send(sql, ToParameters(param));
        }

        public int Execute(string sql, object param = null) { return Send(sql, param).Count; }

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

    /// <summary>The platform's master database (company, users).</summary>
    public class DbMaster : DbFactory { public DbMaster() : base("Master") { } }

    /// <summary>The database that holds the shared temp tables.</summary>
    public class DbTemp : DbFactory { public DbTemp() : base("Temp") { } }

    /// <summary>The log database.</summary>
    public class DbLog : DbFactory { public DbLog() : base("Log") { } }
}
