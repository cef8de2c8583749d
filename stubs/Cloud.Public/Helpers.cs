// Stand-in for the framework's helpers: JSON through Newtonsoft.Json, settings from the service's
// configuration, database names and new ids.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cloud.Public
{
    public static class JsonHelper
    {
        public static string ModelToJson(object model) { return JsonConvert.SerializeObject(model); }

        public static string ModelToJson<T>(T model) { return JsonConvert.SerializeObject(model); }

        public static string ModelTofastJSON(object model) { return ModelToJson(model); }

        public static string AsJson(object model) { return ModelToJson(model); }

        public static string AsJson<T>(T model) { return ModelToJson(model); }

        public static T JsonToModel<T>(string json) { return JsonConvert.DeserializeObject<T>(json); }

        /// <summary>Text that is not a JSON object (a bare id) gives an empty object.</summary>
        public static DbObject JsonToDbObject(string json)
        {
            DbObject result = new DbObject();
            if (string.IsNullOrWhiteSpace(json) || !json.TrimStart().StartsWith("{")) return result;
            foreach (JProperty p in JObject.Parse(json).Properties()) result[p.Name] = ToValue(p.Value);
            return result;
        }

        public static DbArray JsonToDbArray(string json)
        {
            DbArray result = new DbArray();
            if (string.IsNullOrWhiteSpace(json)) return result;
            result.AddRange(JArray.Parse(json).Children<JObject>().Select(o => JsonToDbObject(o.ToString())));
            return result;
        }

        /// <summary>A nested object or list stays JSON text, as the callers parse it again.</summary>
        static object ToValue(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                case JTokenType.Array: return token.ToString(Formatting.None);
                case JTokenType.Null: return null;
                default: return ((JValue)token).Value;
            }
        }
    }

    public static class ConfigHelper
    {
        public static string GetValue(string key) { return ConfigurationManager.AppSettings[key] ?? ""; }
    }

    public static class CloudHelper
    {
        public static string NewId() { return Guid.NewGuid().ToString("N"); }

        public static string BaseDB() { return ConfigHelper.GetValue("DbBase"); }

        public static string TempDB() { return ConfigHelper.GetValue("DbTemp"); }

        public static string StockDB() { return ConfigHelper.GetValue("DbStock"); }

        public static string LabelDB() { return ConfigHelper.GetValue("DbLabel"); }
    }

    public static class DbObjectExtensions
    {
        public static string ModelToJson(this object model) { return JsonHelper.ModelToJson(model); }

        /// <summary>Adds the items given one by one.</summary>
        public static void AddRange<T>(this List<T> list, params T[] items) { list.AddRange((IEnumerable<T>)items); }

        /// <summary>string.Format with the text as the format.</summary>
        public static string F(this string format, params object[] args) { return string.Format(format, args); }

        public static DbArray JsonToDbArray(this string json) { return JsonHelper.JsonToDbArray(json); }

        public static DbObject JsonToDbObject(this string json) { return JsonHelper.JsonToDbObject(json); }

        public static bool IsEmpty(this DbObject row) { return row == null || row.Count == 0; }
    }
}

namespace Cloud.Public.Entity
{
    public static class sfStringHelper
    {
        /// <summary>The values of one field of every row, joined with the separator.</summary>
        public static string GetArrayJoinStr(DbArray rows, string field, string separator)
        {
            return rows == null ? null : string.Join(separator, rows.Select(r => r.GetString(field)));
        }
    }
}
