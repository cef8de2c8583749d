// Stand-in for the framework's row and row-list types: a row is a case-insensitive column map, as
// SQL Server's column names are.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Cloud.Public
{
    public class DbObject : Dictionary<string, object>
    {
        public DbObject() : base(StringComparer.OrdinalIgnoreCase) { }

        public DbObject(IDictionary<string, object> values) : base(values, StringComparer.OrdinalIgnoreCase) { }

        public DbObject(string name, object value) : this() { this[name] = value; }

        public object GetValue(string name)
        {
            object value;
            return TryGetValue(name, out value) && value != DBNull.Value ? value : null;
        }

        public string GetString(string name) { return Convert.ToString(GetValue(name)); }

        public int GetInt(string name)
        {
            object value = GetValue(name);
            return value == null || value as string == "" ? 0 : Convert.ToInt32(Convert.ToDecimal(value));
        }

        public int GetInt32(string name) { return GetInt(name); }

        public short GetInt16(string name) { return (short)GetInt(name); }

        public long GetInt64(string name)
        {
            object value = GetValue(name);
            return value == null || value as string == "" ? 0 : Convert.ToInt64(Convert.ToDecimal(value));
        }

        public double GetDouble(string name) { return (double)GetDecimal(name); }

        public DateTime GetDateTime(string name)
        {
            object value = GetValue(name);
            return value == null || value as string == "" ? DateTime.MinValue : Convert.ToDateTime(value);
        }

        /// <summary>A nested list: kept as a DbArray or as its JSON text.</summary>
        public DbArray GetArray(string name)
        {
            object value = GetValue(name);
            return value as DbArray ?? JsonHelper.JsonToDbArray(Convert.ToString(value));
        }

        /// <summary>A nested object: kept as a DbObject or as its JSON text.</summary>
        public DbObject GetObject(string name)
        {
            object value = GetValue(name);
            return value as DbObject ?? JsonHelper.JsonToDbObject(Convert.ToString(value));
        }

        public decimal GetDecimal(string name)
        {
            object value = GetValue(name);
            return value == null || value as string == "" ? 0 : Convert.ToDecimal(value);
        }

        public bool GetBoolean(string name)
        {
            object value = GetValue(name);
            if (value == null) return false;
            if (value is bool) return (bool)value;
            string text = value.ToString().Trim();
            decimal number;
            if (decimal.TryParse(text, out number)) return number != 0;
            return text.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public void Set(string name, object value) { this[name] = value; }
    }

    public class DbArray : List<DbObject>
    {
        public DbArray() { }

        public DbArray(IEnumerable<DbObject> rows) : base(rows) { }

        public DbArray(params DbObject[] rows) : base(rows) { }

        /// <summary>One field of every row, joined as a quoted SQL list body: a','b','c.</summary>
        public string GetArrayJoinStr(string field, string separator = "','") { return string.Join(separator, this.Select(r => r.GetString(field))); }

        /// <summary>Adds a row of one column.</summary>
        public void Add(string name, object value) { Add(new DbObject(name, value)); }

        public bool IsEmpty() { return Count == 0; }

        public DataTable AsDataTable() { return ToDataTable(); }

        public T[] AsArray<T>(string field) { return this.Select(r => (T)Convert.ChangeType(r.GetValue(field), typeof(T))).ToArray(); }

        public static DbArray From(IEnumerable<IDictionary<string, object>> rows)
        {
            DbArray array = new DbArray();
            array.AddRange(rows.Select(r => new DbObject(r)));
            return array;
        }

        /// <summary>A column takes the type its values share; values of mixed types make it an object column.</summary>
        public DataTable ToDataTable()
        {
            DataTable table = new DataTable();
            foreach (DbObject row in this)
                foreach (var cell in row)
                {
                    Type type = cell.Value == null ? null : cell.Value.GetType();
                    if (!table.Columns.Contains(cell.Key)) table.Columns.Add(cell.Key, type ?? typeof(object));
                    else if (type != null && table.Columns[cell.Key].DataType != type) table.Columns[cell.Key].DataType = typeof(object);
                }
            foreach (DbObject row in this)
            {
                DataRow dr = table.NewRow();
                foreach (var cell in row) dr[cell.Key] = cell.Value ?? DBNull.Value;
                table.Rows.Add(dr);
            }
            return table;
        }
    }
}
