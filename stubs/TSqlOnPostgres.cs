// Stand-in for SQL Server: an ADO.NET provider that runs the project's T-SQL on PostgreSQL through Npgsql.
// It is no T-SQL engine. It splits a batch into its statements, runs BEGIN ... END, IF ... ELSE, DECLARE and SET
// itself, rewrites the SQL Server spellings the project uses into PostgreSQL's, takes the stored procedures from
// the schema script that the connection string names (Script=...), and runs that script into an empty database.
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Stubs.TSqlOnPostgres
{
    public sealed class TSqlFactory : DbProviderFactory
    {
        public static readonly TSqlFactory Instance = new TSqlFactory();

        public override DbConnection CreateConnection() => new TSqlConnection();
        public override DbCommand CreateCommand() => new TSqlCommand();
        public override DbParameter CreateParameter() => new NpgsqlParameter();
    }

    public sealed class TSqlConnection : DbConnection
    {
        internal readonly NpgsqlConnection Inner = new NpgsqlConnection();
        private string _connectionString, _script;

        public override string ConnectionString
        {
            get => _connectionString;
            set
            {
                var builder = new DbConnectionStringBuilder { ConnectionString = _connectionString = value };
                // SqlConnection rejects an unknown keyword such as Script; here it is removed and
                // kept as the schema script path before Npgsql sees the rest.
                _script = (string)builder["Script"];
                builder.Remove("Script");
                Inner.ConnectionString = builder.ConnectionString;
            }
        }

        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;
        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
        public override void Close() => Inner.Close();

        public override void Open()
        {
            Inner.Open();
            // SqlConnection.Open only opens; this one also loads the script's procedures once per
            // process and runs the script when the database has no public tables.
            Schema.Load(Inner, _script);
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => Inner.BeginTransaction(isolationLevel);
        protected override DbCommand CreateDbCommand() => new TSqlCommand { Connection = this };

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class TSqlCommand : DbCommand
    {
        private readonly NpgsqlCommand _parameters = new NpgsqlCommand();

        public override string CommandText { get; set; }
        /// <summary>
        /// Kept but never applied, whereas SqlCommand abandons a command after this many seconds.
        /// </summary>
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbTransaction DbTransaction { get; set; }
        protected override DbParameterCollection DbParameterCollection => _parameters.Parameters;
        protected override DbParameter CreateDbParameter() => new NpgsqlParameter();
        /// <summary>
        /// Both do nothing, unlike SqlCommand, whose Cancel tries to stop a running command and
        /// whose Prepare prepares it on the server.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }

        // a non-query answers the rows its statements affected; a reader the batch's first result set
        public override int ExecuteNonQuery() => Run().Rows;
        public override object ExecuteScalar() => Run().Result?.Rows.Cast<DataRow>().Select(row => row[0]).FirstOrDefault();
        /// <summary>
        /// The behavior argument is ignored and only the batch's first result set comes back, while
        /// SqlDataReader honours flags such as CloseConnection and gives later sets through
        /// NextResult.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => (Run().Result ?? new DataTable()).CreateDataReader();

        private Batch Run()
        {
            string sql = CommandText;
            if (CommandType == CommandType.StoredProcedure && !Schema.Procedures.TryGetValue(CommandText.Trim(), out sql))
                throw new InvalidOperationException("Could not find stored procedure '" + CommandText.Trim() + "'.");
            // Parameter values are only read in: Output and ReturnValue parameters get nothing
            // back, unlike with SqlCommand.
            var batch = new Batch(((TSqlConnection)Connection).Inner, _parameters.Parameters);
            batch.Run(sql);
            return batch;
        }
    }

    internal sealed class Batch
    {
        private static readonly Regex Token = new Regex(@"'(?:[^']|'')*'|\[(?:[^\]]|\]\])*\]|--[^\n]*|\w+|\S");
        private static readonly HashSet<string> Starts = new HashSet<string>
            { "SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "SET", "IF", "BEGIN", "END", "ELSE", "WITH", "CREATE" };
        // SQL Server spelling, PostgreSQL spelling; applied outside string literals
        private static readonly string[] Spellings =
        {
            @"\bconvert\s*\(\s*n?varchar\s*,\s*(.+?)\s*,\s*110\s*\)", "to_char($1,'MM-DD-YYYY')",
            @"\bgetdate\s*\(\s*\)", "localtimestamp",
            @"@@rowcount\b", "@rowcount",
            @"\bisnull\s*\(", "coalesce(",
            @"\bdatediff\s*\(\s*year\s*,", "datediff_year(",
            @"\bcross\s+apply\b", "CROSS JOIN LATERAL",
            @"\bn(varchar|char)\b", "$1",
            @"\bvarchar\s*\(\s*max\s*\)", "text",
            @"\bdatetime\b", "timestamp",
            @"\bbit\b", "int",
        };

        private readonly NpgsqlConnection _connection;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private List<Match> _tokens;
        private string _sql;
        public DataTable Result;
        public int Rows;

        public Batch(NpgsqlConnection connection, NpgsqlParameterCollection parameters)
        {
            _connection = connection;
            if (parameters != null)
                foreach (NpgsqlParameter parameter in parameters)
                    _values[parameter.ParameterName.TrimStart('@')] = parameter.Value;
        }

        public void Run(string sql)
        {
            _sql = sql;
            _tokens = Token.Matches(sql).Cast<Match>().Where(token => !token.Value.StartsWith("--")).ToList();
            int i = 0;
            Block(ref i, true, false);
        }

        private string Word(int i) => i < _tokens.Count ? _tokens[i].Value.ToUpperInvariant() : "";

        private string Text(int start, int end) =>
            _sql.Substring(_tokens[start].Index, _tokens[end - 1].Index + _tokens[end - 1].Length - _tokens[start].Index);

        // Runs the statements from token i on, up to the END of their block, or only one when single;
        // a branch not taken is read past without running.
        private void Block(ref int i, bool run, bool single)
        {
            while (i < _tokens.Count)
            {
                string word = Word(i);
                if (word == "END")
                {
                    i++;
                    return;
                }
                if (word == "BEGIN")
                {
                    i++;
                    Block(ref i, run, false);
                }
                else if (word == "IF")
                {
                    int start = ++i;
                    i = StatementEnd(i);
                    bool condition = run && Scalar("SELECT CASE WHEN " + Text(start, i) + " THEN 1 ELSE 0 END").Equals(1);
                    Block(ref i, run && condition, true);
                    if (Word(i) == "ELSE")
                    {
                        i++;
                        Block(ref i, run && !condition, true);
                    }
                }
                else
                {
                    int start = i;
                    i = StatementEnd(i);
                    if (run) Statement(Text(start, i));
                }
                if (single) return;
            }
        }

        // A statement ends where the next begins, outside brackets and CASE ... END;
        // INSERT ... SELECT, WITH ... SELECT and UPDATE ... SET are one statement.
        private int StatementEnd(int i)
        {
            string first = Word(i);
            string joined = first == "INSERT" || first == "WITH" ? "SELECT" : first == "UPDATE" ? "SET" : null;
            int depth = 0, cases = 0;
            for (int start = i; i < _tokens.Count; i++)
            {
                string word = Word(i);
                if (word == "(") depth++;
                else if (word == ")") depth--;
                else if (depth > 0 || i == start) continue;
                else if (word == "CASE") cases++;
                else if (word == "END" && cases > 0) cases--;
                else if (word == joined) joined = null;
                else if (cases == 0 && Starts.Contains(word)) break;
            }
            return i;
        }

        private void Statement(string text)
        {
            Match declare = Regex.Match(text, @"^DECLARE\s+@(\w+)", RegexOptions.IgnoreCase);
            Match set = Regex.Match(text, @"^SET\s+@(\w+)\s*=(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (declare.Success) _values[declare.Groups[1].Value] = DBNull.Value;
            else if (set.Success) _values[set.Groups[1].Value] = Scalar("SELECT " + set.Groups[2].Value);
            else
            {
                using (NpgsqlCommand command = Command(text))
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    if (reader.FieldCount == 0)
                    {
                        int affected = Math.Max(reader.RecordsAffected, 0);
                        _values["rowcount"] = affected;  // @@ROWCOUNT after INSERT, UPDATE or DELETE
                        Rows += affected;
                    }
                    else if (Result == null) Result = Load(reader);
                }
            }
        }

        private static DataTable Load(NpgsqlDataReader reader)
        {
            var table = new DataTable();
            for (int c = 0; c < reader.FieldCount; c++)
                table.Columns.Add(table.Columns.Contains(reader.GetName(c)) ? "" : reader.GetName(c), reader.GetFieldType(c));
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                table.Rows.Add(row);
            }
            return table;
        }

        internal object Scalar(string sql)
        {
            using (NpgsqlCommand command = Command(sql))
                return command.ExecuteScalar();
        }

        private NpgsqlCommand Command(string sql)
        {
            var command = new NpgsqlCommand(Translate(sql), _connection);
            foreach (KeyValuePair<string, object> value in _values)
                command.Parameters.AddWithValue(value.Key, value.Value ?? DBNull.Value);
            return command;
        }

        private static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"'(?:[^']|'')*'|[^']+", part =>
            {
                if (part.Value.StartsWith("'")) return part.Value;
                string code = part.Value;
                for (int s = 0; s < Spellings.Length; s += 2)
                    code = Regex.Replace(code, Spellings[s], Spellings[s + 1], RegexOptions.IgnoreCase);
                return Regex.Replace(code, @"\[((?:[^\]]|\]\])*)\]",
                    name => "\"" + name.Groups[1].Value.Replace("]]", "]").Replace("\"", "\"\"").ToLowerInvariant() + "\"");
            });
            Match top = Regex.Match(sql, @"^(\s*SELECT\s+)TOP\s*\(?\s*(\d+)\s*\)?", RegexOptions.IgnoreCase);
            return top.Success ? top.Groups[1].Value + sql.Substring(top.Length) + " LIMIT " + top.Groups[2].Value : sql;
        }
    }

    internal static class Schema
    {
        public static readonly Dictionary<string, string> Procedures = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static bool _loaded;
        // what the rewritten spellings need: + joining strings, and datediff(year, a, b)
        private const string Setup = @"CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);
CREATE FUNCTION datediff_year(timestamp, timestamp) RETURNS int LANGUAGE sql
AS 'SELECT (date_part(''year'', $2) - date_part(''year'', $1))::int'";

        public static void Load(NpgsqlConnection connection, string script)
        {
            lock (Procedures)
            {
                if (_loaded) return;
                var batch = new Batch(connection, null);
                bool empty = Convert.ToInt32(batch.Scalar("SELECT count(1) FROM information_schema.tables WHERE table_schema = 'public'")) == 0;
                if (empty)
                    using (var setup = new NpgsqlCommand(Setup, connection)) setup.ExecuteNonQuery();
                string text = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, script));
                foreach (string part in Regex.Split(text, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    Match procedure = Regex.Match(part, @"\bCREATE\s+PROC(?:EDURE)?\s+(\w+).*?\bAS\b(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    // Procedures come from the script's text, split at GO lines, not from the
                    // database as on SQL Server.
                    if (procedure.Success) Procedures[procedure.Groups[1].Value] = procedure.Groups[2].Value;
                    else if (empty) batch.Run(part);
                }
                _loaded = true;
            }
        }
    }
}
