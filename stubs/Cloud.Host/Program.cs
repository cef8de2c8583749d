// The host stand-in: the start of the service, which can't be had. It runs one API request the
// way the service does: through ASP.NET hosting (so HttpContext.Current and Server.MapPath work),
// with the parameters from the command line and the signed-in user from web.config, and prints
// the result as JSON and then the statements that the database stand-in received.
//
//   mono site/bin/Cloud.Host.exe <api name> key=value ... [--data rows.json] [--query]
//
// --data names the JSON file of rows the database stand-in answers reads with; --query also calls
// the define-report data method that the API's register names in report_query.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cloud.Host
{
    public static class Program
    {
        static Runner runner;
        static readonly object gate = new object();

        public static int Main(string[] args)
        {
            string reply = Run(args);
            JObject result = JObject.Parse(reply);
            StringBuilder text = new StringBuilder();
            if (result["error"].Type != JTokenType.Null) text.AppendLine("error: " + (string)result["error"]);
            else text.AppendLine(result["result"].ToString(Formatting.Indented));
            int n = 0;
            foreach (JObject statement in result["statements"])
            {
                text.AppendLine("-- statement " + (++n) + " " + statement["Parameters"].ToString(Formatting.None));
                text.AppendLine(((string)statement["Sql"]).Trim());
            }
            Console.OutputEncoding = new UTF8Encoding(false);
            Console.Out.Write(text.ToString());
            return (int)result["exit"];
        }

        /// <summary>Runs one request and answers { exit, result, error, statements } as JSON; one
        /// request at a time, as the database stand-in keeps one run's statements.</summary>
        public static string Run(params string[] args)
        {
            lock (gate) return RunOne(args);
        }

        static string RunOne(string[] args)
        {
            if (runner == null)
            {
                string bin = Path.GetDirectoryName(new Uri(typeof(Program).Assembly.CodeBase).LocalPath);
                runner = (Runner)ApplicationHost.CreateApplicationHost(typeof(Runner), "/", Path.GetDirectoryName(bin));
            }
            string data = null;
            int i = Array.IndexOf(args, "--data");
            if (i >= 0 && i + 1 < args.Length) data = File.ReadAllText(args[i + 1]);
            return runner.Execute(args.Where((a, k) => k != i && k != i + 1 || i < 0).ToArray(), data);
        }
    }
}
