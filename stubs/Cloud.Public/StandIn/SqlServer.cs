// Stand-in for SQL Server, which is not rebuilt. It keeps every statement it is sent, in order,
// with its parameter values, and answers a read with the rows that the run's data file gives for
// the first table the SQL names after FROM or JOIN, else with the rows under "(no table)", if any.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Cloud.Public.StandIn
{
    public class SqlStatement
    {
        public string Sql { get; set; }
        public Dictionary<string, object> Parameters { get; set; }
    }

    public static class SqlServer
    {
        static readonly Regex FirstTable = new Regex(@"\b(?:FROM|JOIN)\s+((?:\[[^\]]+\]|[\w#@]+)(?:\s*\.\s*(?:\[[^\]]*\]|[\w#@]*))*)", RegexOptions.IgnoreCase);
        static Dictionary<string, List<Dictionary<string, object>>> tables = new Dictionary<string, List<Dictionary<string, object>>>(StringComparer.OrdinalIgnoreCase);

        public static List<SqlStatement> Statements { get; } = new List<SqlStatement>();

        /// <summary>Starts a run: forgets the statements and loads the run's rows, { "table": [ { column: value } ] }.</summary>
        public static void Reset(string dataJson)
        {
            Statements.Clear();
            tables.Clear();
            if (string.IsNullOrWhiteSpace(dataJson)) return;
            foreach (var table in JObject.Parse(dataJson).Properties())
                tables[Normalize(table.Name)] = table.Value.Children<JObject>()
                    .Select(row => row.Properties().ToDictionary(c => c.Name, c => ToValue(c.Value), StringComparer.OrdinalIgnoreCase)).ToList();
        }

        public static void LoadFile(string path) { Reset(File.ReadAllText(path)); }

        /// <summary>Keeps a statement and answers it with the rows of the first table it reads.</summary>
        public static List<Dictionary<string, object>> Send(string sql, Dictionary<string, object> parameters)
        {
            Statements.Add(new SqlStatement { Sql = sql, Parameters = parameters });
            return RowsFor(sql);
        }

        /// <summary>The data file's key that answers a read naming no table, such as a computed date.</summary>
        public const string NoTable = "(no table)";

        public static List<Dictionary<string, object>> RowsFor(string sql)
        {
            Match m = FirstTable.Match(StripComments(sql ?? ""));
            List<Dictionary<string, object>> rows;
            if (tables.TryGetValue(m.Success ? Normalize(m.Groups[1].Value) : NoTable, out rows) || m.Success && (rows = Pattern(Normalize(m.Groups[1].Value))) != null)
                return rows.Select(r => new Dictionary<string, object>(r, StringComparer.OrdinalIgnoreCase)).ToList();
            return new List<Dictionary<string, object>>();
        }

        /// <summary>A table the code names itself (a request's temp table, tmp_ and a new id) is
        /// given in the data file by a name with * for any text: "tmp_*" answers every such table.</summary>
        static List<Dictionary<string, object>> Pattern(string table)
        {
            return tables.Where(t => t.Key.Contains("*") && Regex.IsMatch(table, "^" + Regex.Escape(t.Key).Replace(@"\*", ".*") + "$", RegexOptions.IgnoreCase))
                .Select(t => t.Value).FirstOrDefault();
        }

        static readonly Regex Word = new Regex(@"'(?:[^']|'')*'|\[[^\]]*\]|[()]|;|[@#\w.]+");
        static readonly HashSet<string> StatementStart = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "SET", "IF", "ELSE", "WHILE", "DROP", "CREATE", "ALTER", "TRUNCATE", "WITH", "EXEC", "EXECUTE", "MERGE", "BEGIN", "END", "PRINT", "RETURN", ";" };

        /// <summary>The rows of each result set of a batch: every SELECT at the top level that is not
        /// part of a UNION, an INSERT, a SELECT INTO or a variable assignment, answered from its
        /// own first table, and every EXEC of dynamic SQL.</summary>
        public static List<List<Dictionary<string, object>>> ResultSets(string sql)
        {
            string text = StripComments(sql ?? "");
            var words = Word.Matches(text).Cast<Match>().ToList();
            var result = new List<List<Dictionary<string, object>>>();
            int depth = 0;
            bool insert = false;
            for (int i = 0; i < words.Count; i++)
            {
                string w = words[i].Value;
                if (w == "(") { depth++; continue; }
                if (w == ")") { depth--; continue; }
                if (depth != 0) continue;
                string before = i == 0 ? "" : words[i - 1].Value.ToUpperInvariant();
                if (w.Equals("INSERT", StringComparison.OrdinalIgnoreCase)) { insert = true; continue; }
                if ((w.Equals("EXEC", StringComparison.OrdinalIgnoreCase) || w.Equals("EXECUTE", StringComparison.OrdinalIgnoreCase)) && !insert
                    && i + 1 < words.Count && (words[i + 1].Value == "(" || words[i + 1].Value.StartsWith("@")))
                {
                    // Dynamic SQL: its text is built in the batch's string literals, so its result
                    // set is answered from the first table those literals name; one that selects
                    // or inserts INTO a table returns no rows.
                    string dynamic = string.Join(" ", words.Where(x => x.Value.StartsWith("'")).Select(x => x.Value.Replace("'", " ")));
                    if (!Regex.IsMatch(dynamic, @"\bINTO\b", RegexOptions.IgnoreCase)) result.Add(RowsFor(dynamic));
                    continue;
                }
                if (w.Equals("VALUES", StringComparison.OrdinalIgnoreCase) || w == ";") { insert = false; continue; }
                if (!w.Equals("SELECT", StringComparison.OrdinalIgnoreCase) || before == "UNION" || before == "ALL" || before == "EXCEPT" || before == "INTERSECT") continue;
                if (insert) { insert = false; continue; }
                int end = i + 1, level = 0, cases = 0;
                bool into = false;
                for (; end < words.Count; end++)
                {
                    string e = words[end].Value;
                    if (e == "(") level++;
                    else if (e == ")") { if (--level < 0) break; }
                    else if (e.Equals("CASE", StringComparison.OrdinalIgnoreCase)) cases++;
                    else if (cases > 0 && (e.Equals("ELSE", StringComparison.OrdinalIgnoreCase) || e.Equals("END", StringComparison.OrdinalIgnoreCase))) { if (e.Length == 3) cases--; }
                    else if (level == 0 && e.Equals("INTO", StringComparison.OrdinalIgnoreCase)) into = true;
                    else if (level == 0 && StatementStart.Contains(e))
                    {
                        string prior = words[end - 1].Value.ToUpperInvariant();
                        if (!(e.Equals("SELECT", StringComparison.OrdinalIgnoreCase) && (prior == "UNION" || prior == "ALL" || prior == "EXCEPT" || prior == "INTERSECT"))) break;
                    }
                }
                string statement = text.Substring(words[i].Index, (end < words.Count ? words[end].Index : text.Length) - words[i].Index);
                if (!into && !Regex.IsMatch(statement, @"^SELECT\s+(?:TOP\s*\(?\s*\d+\s*\)?\s+)?@\w+\s*=", RegexOptions.IgnoreCase))
                    result.Add(RowsFor(statement));
                i = end - 1;
            }
            return result;
        }

        static string StripComments(string sql)
        {
            return Regex.Replace(sql, @"--[^\r\n]*|/\*.*?\*/", " ", RegexOptions.Singleline);
        }

        /// <summary>dbo.[b_style] and b_style name the same table; so do a database's and the plain name.</summary>
        static string Normalize(string name)
        {
            string[] parts = name.Replace("[", "").Replace("]", "").Split('.').Select(s => s.Trim()).ToArray();
            return parts[parts.Length - 1];
        }

        static object ToValue(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Integer: return token.Value<long>() <= int.MaxValue && token.Value<long>() >= int.MinValue ? (object)token.Value<int>() : token.Value<long>();
                case JTokenType.Float: return token.Value<decimal>();
                case JTokenType.Boolean: return token.Value<bool>();
                case JTokenType.Null: return null;
                case JTokenType.Date: return token.Value<DateTime>();
                default: return token.ToString();
            }
        }
    }
}
