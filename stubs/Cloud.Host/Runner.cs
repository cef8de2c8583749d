// The host stand-in's request runner: lives in the ASP.NET application domain, fills the request
// context and dispatches the API to the part method whose ApiAttr carries its name.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.StandIn;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cloud.Host
{
    public class Runner : MarshalByRefObject
    {
        public override object InitializeLifetimeService() { return null; }

        public string Execute(string[] args, string data)
        {
            JObject reply = new JObject { ["exit"] = 0, ["result"] = null, ["error"] = null };
            SqlServer.Reset(data);
            StringWriter response = new StringWriter();
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("default.aspx", "", response));
            try
            {
                bool query = args.Contains("--query");
                string[] request = args.Where(a => a != "--query").ToArray();
                if (request.Length == 0) throw new ArgumentException("usage: Cloud.Host.exe <api name> key=value ... [--data rows.json] [--query]");
                CloudContext context = NewContext(request.Skip(1));
                CloudContext.Current = context;
                reply["result"] = Dispatcher.Call(request[0], context, query);
            }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                reply["exit"] = e is ResultException ? 1 : 2;
                reply["error"] = e is ResultException ? e.Message : e.GetType().Name + ": " + e.Message;
            }
            finally
            {
                CloudContext.Current = null;
                HttpContext.Current = null;
            }
            reply["statements"] = JArray.FromObject(SqlServer.Statements);
            return reply.ToString(Formatting.None);
        }

        /// <summary>The request: its parameters, and the signed-in user and system parameters from
        /// web.config, each overridable by a user.* or system.* argument.</summary>
        static CloudContext NewContext(IEnumerable<string> pairs)
        {
            var settings = ConfigurationManager.AppSettings.AllKeys.ToDictionary(k => k, k => ConfigurationManager.AppSettings[k]);
            CloudContext context = new CloudContext();
            foreach (string pair in pairs)
            {
                int eq = pair.IndexOf('=');
                if (eq <= 0) throw new ArgumentException("expected key=value: " + pair);
                string key = pair.Substring(0, eq), value = pair.Substring(eq + 1);
                if (key.StartsWith("user.") || key.StartsWith("system.")) settings[key] = value;
                else context.Set(key, value);
            }
            Func<string, string> user = k => settings.ContainsKey("user." + k) ? settings["user." + k] : "";
            context.UserId = user("UserId");
            context.UserName = user("UserName");
            context.UserInfo["id"] = context.UserId;
            context.UserType = (EnumUserType)Enum.Parse(typeof(EnumUserType), user("UserType"));
            context.Depot_Id = user("Depot_Id");
            context.Merchant_Id = user("Merchant_Id");
            context.Parent_Id = user("Parent_Id");
            // The menu the request comes from: the request's menuid, else the configured one.
            string menu = context.ContainsKey("menuid") ? context.Get("menuid").Value : user("MenuId");
            int menuId;
            context.MenuId = int.TryParse(menu, out menuId) ? menuId : 0;
            context.GetMenuPower = new MenuPower
            {
                byViewcost = user("byViewcost") == "true",
                byViewpirce = user("byViewpirce") == "true",
                byExport = user("byExport") == "true",
            };
            foreach (var kv in settings.Where(s => s.Key.StartsWith("system.")))
                context.SystemParams[kv.Key.Substring(7)] = kv.Value;
            return context;
        }
    }

    public static class Dispatcher
    {
        static List<Type> businessTypes;

        /// <summary>The business classes of every part assembly beside the host.</summary>
        static List<Type> BusinessTypes()
        {
            if (businessTypes != null) return businessTypes;
            businessTypes = new List<Type>();
            foreach (string file in Directory.GetFiles(Path.Combine(HttpRuntime.AppDomainAppPath, "bin"), "RENVAREX.*.dll"))
            {
                Type[] types;
                try { types = Assembly.LoadFrom(file).GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                businessTypes.AddRange(types.Where(t => typeof(BaseBusiness).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters));
            }
            return businessTypes;
        }

        /// <summary>Calls the API and, with query, the data method its register names.</summary>
        public static JToken Call(string api, CloudContext context, bool query)
        {
            var found = BusinessTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .Where(m => m.GetCustomAttributes<ApiAttrAttribute>().Any(a => a.Name == api))
                    .Select(m => new { Type = t, Method = m }))
                .FirstOrDefault();
            if (found == null) throw new ResultException("unknown API: " + api);
            BaseBusiness target = (BaseBusiness)Activator.CreateInstance(found.Type, true);
            target.self = context;
            object result = found.Method.Invoke(target, new object[found.Method.GetParameters().Length]);
            if (!query) return ToJson(result);
            string name = ReportQuery(((CloudDataEntity)result).Data, context) ?? ReportQuery(((CloudDataEntity)result).MessageInfo, context);
            if (name == null) throw new ResultException("the register names no report_query");
            MethodInfo data = found.Type.GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (data == null) throw new ResultException("report_query names no method of " + found.Type.Name + ": " + name);
            return ToJson(data.Invoke(target, null));
        }

        /// <summary>report_query of a register; a custom report returns its fields in Data and the
        /// register in MessageInfo. A group register's levels each name their own: the level the
        /// request names in report_query, else the first.</summary>
        static string ReportQuery(string json, CloudContext context)
        {
            JToken register = json == null || !json.TrimStart().StartsWith("{") ? null : JToken.Parse(json);
            if (register is JObject && register["reports"] is JArray levels)
            {
                string level = context.Get("report_query").Value;
                return levels.Select(l => (string)l["report_query"]).FirstOrDefault(n => level == "" || n == level);
            }
            return register is JObject ? (string)register["report_query"] : null;
        }

        static JToken ToJson(object result)
        {
            return result == null ? JValue.CreateNull() : JToken.FromObject(result);
        }
    }
}
