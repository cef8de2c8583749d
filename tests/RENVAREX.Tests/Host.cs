using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// The tests run one at a time: Mono's runtime here at times crashes while test classes run side by side.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RENVAREX.Tests
{
    /// <summary>Runs requests through the host's own dispatch, as its start command does.</summary>
    public static class Host
    {
        /// <summary>Runs "api key=value ..." with rows for the database stand-in (null for none).</summary>
        public static Reply Run(object rows, params string[] args)
        {
            if (rows != null)
            {
                string file = Path.GetTempFileName();
                File.WriteAllText(file, JsonConvert.SerializeObject(rows));
                args = args.Concat(new[] { "--data", file }).ToArray();
            }
            return new Reply(JObject.Parse(Cloud.Host.Program.Run(args)));
        }

        public static Reply Run(params string[] args) { return Run(null, args); }
    }

    public class Reply
    {
        readonly JObject reply;

        public Reply(JObject reply) { this.reply = reply; }

        public int Exit { get { return (int)reply["exit"]; } }
        public string Error { get { return (string)reply["error"]; } }
        public JObject Result { get { return (JObject)reply["result"]; } }
        public string Data { get { return (string)Result["Data"]; } }
        public JToken DataJson { get { return JToken.Parse(Data); } }

        /// <summary>The statements the database stand-in received, in order.</summary>
        public JObject[] Statements { get { return reply["statements"].Cast<JObject>().ToArray(); } }

        public string Sql(int i) { return (string)Statements[i]["Sql"]; }

        public JObject Parameters(int i) { return (JObject)Statements[i]["Parameters"]; }

        /// <summary>All statements' text, in order, for looking up what a job sent.</summary>
        public string AllSql { get { return string.Join("\n", Statements.Select(s => (string)s["Sql"])); } }
    }
}
