// Stand-in for SQL Server: one client connection. It logs in to a database (a SQLite file in the data folder),
// runs SQL batches and RPCs (sp_executesql and stored procedures) and sends their results back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Serves one TCP client over TDS until its stream ends. Each message is answered as a login, a
    /// SQL batch or an RPC, and the tokens gathered in a fresh TokenWriter go back in one reply,
    /// with any exception turned into an error token. Statements are split and translated by TSql
    /// and run on the SQLite connection opened at login. Procedure and view text is kept in a
    /// stand_in_objects table, and other databases are attached on first mention. The catalog views
    /// are rebuilt into temp tables whenever the schema version changes.
    /// </summary>
    class Session
    {
        readonly TcpClient client;
        readonly string folder;
        readonly string[] login;
        readonly HashSet<string> attached = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        TdsStream tds;
        TokenWriter output;
        SqliteConnection db;
        string database;
        bool nocount;
        long catalogVersion = -1;

        public Session(TcpClient client, string folder, string[] login)
        {
            this.client = client;
            this.folder = folder;
            this.login = login;
        }

        public void Run()
        {
            try
            {
                client.NoDelay = true;
                tds = new TdsStream(client.GetStream());
                byte[] message;
                byte type;
                bool reset;
                while ((message = tds.Read(out type, out reset)) != null)
                {
                    output = new TokenWriter();
                    // A reset here only clears NOCOUNT and sends an acknowledgement, whereas SQL
                    // Server's connection reset also drops temp tables, ends open transactions and
                    // restores every other session option.
                    if (reset) { nocount = false; output.ResetAck(); }
                    // The prelogin reply takes no input from the client's message, such as its
                    // encryption choice, whereas SQL Server builds its answer from the options the
                    // client sent.
                    if (type == 0x12) { tds.Write(4, TokenWriter.PreLogin()); continue; }
                    try
                    {
                        if (type == 0x10) Login(message);
                        else if (type == 0x01) Batch(Encoding.Unicode.GetString(message, Headers(message), message.Length - Headers(message)));
                        else if (type == 0x03) Rpc(message);
                        else throw new NotSupportedException("The SQL Server stand-in does not take TDS messages of type " + type);
                        output.Done(type == 0x03 ? (byte)0xFE : (byte)0xFD, 0, 0, 0);
                    }
                    catch (Exception e)
                    {
                        // Every error goes out with number 50000, whatever went wrong, whereas SQL
                        // Server gives each error its own number, such as 208 for an unknown
                        // object.
                        output.ErrorMessage(e is SqliteException ? e.Message.Replace("SQLite error\r\n", "").Replace("SQLite error\n", "") : e.Message, 50000);
                        output.Done(type == 0x03 ? (byte)0xFE : (byte)0xFD, TokenWriter.Error, 0, 0);
                    }
                    tds.Write(4, output.ToArray());
                }
            }
            catch (IOException) { }
            finally
            {
                client.Close();
                db?.Dispose();
            }
        }

        static int Headers(byte[] message) { return BitConverter.ToInt32(message, 0); }

        /// <summary>LOGIN7: any SQL login is taken, or only the one the server was started with; its database (master
        /// when none) becomes the current one.</summary>
        void Login(byte[] message)
        {
            int packetSize = BitConverter.ToInt32(message, 8);
            // The password's bytes are sent with their halves swapped and XOR 0xA5.
            string user = Text(message, 40), password = Encoding.Unicode.GetString(message.Skip(BitConverter.ToUInt16(message, 44))
                .Take(BitConverter.ToUInt16(message, 46) * 2).Select(b => (byte)((b ^ 0xA5) << 4 | (b ^ 0xA5) >> 4)).ToArray());
            // Unless the server was started with exactly one user and password, any user and
            // password are accepted, whereas SQL Server always checks them.
            if (login.Length == 2 && (user != login[0] || password != login[1]))
                throw new Exception("Login failed for user '" + user + "'.");
            database = Text(message, 68);
            // An empty database name always gives master here, whereas SQL Server uses the login's
            // default database.
            if (database == "") database = "master";
            db = new SqliteConnection("Data Source=" + FileOf(database));
            db.Open();
            Execute("PRAGMA busy_timeout = 60000");
            output.EnvChange(1, database, "master");
            output.CollationChange();
            output.LoginAck();
            output.EnvChange(4, packetSize.ToString(), tds.PacketSize.ToString());
            tds.PacketSize = packetSize;
        }

        /// <summary>A LOGIN7 text: its offset and length in characters stand at position.</summary>
        static string Text(byte[] message, int position)
        {
            return Encoding.Unicode.GetString(message, BitConverter.ToUInt16(message, position), BitConverter.ToUInt16(message, position + 2) * 2);
        }

        string FileOf(string name) { return Path.Combine(folder, name.ToLowerInvariant() + ".db"); }

        void Batch(string sql)
        {
            foreach (var statement in TSql.Split(TSql.Tokenize(sql))) Execute(statement, new Dictionary<string, object>(), 0xFD);
        }

        /// <summary>An RPC: sp_executesql (its text, its declarations, then the parameters) or a stored procedure by name.</summary>
        void Rpc(byte[] message)
        {
            var r = new BinaryReader(new MemoryStream(message));
            r.ReadBytes(Headers(message));
            ushort length = r.ReadUInt16();
            string name = length == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "") : Encoding.Unicode.GetString(r.ReadBytes(length * 2));
            r.ReadUInt16();
            var values = new List<KeyValuePair<string, object>>();
            while (r.BaseStream.Position < message.Length)
            {
                string parameter = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2)).ToLowerInvariant();
                byte status = r.ReadByte();
                object value = TdsValues.Read(r);
                // A parameter whose value is C# null comes flagged "default": the procedure's default applies.
                if ((status & 0x02) == 0) values.Add(new KeyValuePair<string, object>(parameter, value));
            }
            var args = values.Skip(name == "sp_executesql" ? 2 : 0).ToDictionary(v => v.Key, v => v.Value);
            if (name == "sp_executesql")
                foreach (var statement in TSql.Split(TSql.Tokenize((string)values[0].Value))) Execute(statement, args, 0xFF);
            else
                Call(TSql.Name(name.Split('.').Last()), args);
            // The return status is always 0, even when the procedure runs RETURN with a value,
            // whereas SQL Server passes that value back to the caller.
            output.ReturnStatus(0);
        }

        /// <summary>Runs a stored procedure's body with the call's parameters, each converted to its declared type;
        /// an omitted parameter takes its default.</summary>
        void Call(string name, Dictionary<string, object> args)
        {
            string definition = Definition("main", name);
            if (definition == null || !TSql.Up(TSql.Tokenize(definition)[1]).StartsWith("PROC"))
                throw new Exception("Could not find stored procedure '" + name + "'.");
            List<string> body;
            var parameters = Procedure(TSql.Tokenize(definition), out body);
            var values = new Dictionary<string, object>();
            foreach (var p in parameters)
            {
                string key = p[0].ToLowerInvariant();
                int equals = p.IndexOf("=");
                if (args.ContainsKey(key)) values[key] = Types.Coerce(args[key], p[1]);
                else if (equals > 0) values[key] = Literal(string.Join("", p.Skip(equals + 1)));
                else throw new Exception("Procedure or function '" + name + "' expects parameter '" + p[0] + "', which was not supplied.");
            }
            bool saved = nocount;
            foreach (var statement in TSql.Split(body)) Execute(statement, values, 0xFF);
            nocount = saved;
        }

        /// <summary>The parameters (@name type [= default]) of a CREATE PROCEDURE, and its body after AS.</summary>
        static List<List<string>> Procedure(List<string> t, out List<string> body)
        {
            int i = 3;
            while (TSql.At(t, i) == ".") i += 2;
            int end = i;
            for (int depth = 0; end < t.Count && (depth != 0 || TSql.Up(t[end]) != "AS"); end++)
                depth += t[end] == "(" ? 1 : t[end] == ")" ? -1 : 0;
            body = t.Skip(end + 1).ToList();
            if (TSql.Up(TSql.At(body, 0)) == "BEGIN" && TSql.Up(body.Last()) == "END") body = body.GetRange(1, body.Count - 2);
            if (TSql.At(t, i) == "(" && TSql.Close(t, i) == end - 1) { i++; end--; }
            var parameters = new List<List<string>> { new List<string>() };
            for (int depth = 0; i < end; i++)
            {
                depth += t[i] == "(" ? 1 : t[i] == ")" ? -1 : 0;
                if (t[i] == "," && depth == 0) parameters.Add(new List<string>());
                else parameters.Last().Add(t[i]);
            }
            return parameters.Where(p => p.Count > 0).ToList();
        }

        static object Literal(string text)
        {
            if (text.ToUpperInvariant() == "NULL") return null;
            if (text.StartsWith("'")) return text.Substring(1, text.Length - 2).Replace("''", "'");
            long whole;
            return long.TryParse(text, out whole) ? (object)whole : double.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
        }

        void Execute(Statement s, Dictionary<string, object> args, byte done)
        {
            string keyword = TSql.Up(s.Tokens[0]);
            if (s.Condition != null)
            {
                var test = new List<string> { "SELECT", "CASE", "WHEN" }.Concat(s.Condition).Concat(new[] { "THEN", "1", "ELSE", "0", "END" }).ToList();
                List<string> sql;
                using (var cmd = Command(test, args, out sql))
                    if ((long)cmd.ExecuteScalar() == 1 && s.Then != null) Execute(s.Then, args, done);
            }
            else if (keyword == "SET")
            {
                // Only SET NOCOUNT has an effect, and every other SET statement is accepted and
                // ignored, whereas SQL Server applies the option or rejects an unknown one.
                if (TSql.Up(TSql.At(s.Tokens, 1)) == "NOCOUNT") nocount = TSql.Up(TSql.At(s.Tokens, 2)) == "ON";
            }
            else if (keyword == "CREATE" && s.Tokens.Count > 2 && (TSql.Up(s.Tokens[1]).StartsWith("PROC") || TSql.Up(s.Tokens[1]) == "VIEW"))
            {
                // The T-SQL of procedures and views is kept: a procedure's body runs from it, a view's column types come from it.
                if (TSql.Up(s.Tokens[1]) == "VIEW") Run(s.Tokens, args, done, false);
                else output.Done(done, TokenWriter.More, 0, 0);
                int name = 2;
                while (TSql.At(s.Tokens, name + 1) == ".") name += 2;
                Execute("CREATE TABLE IF NOT EXISTS stand_in_objects (name TEXT PRIMARY KEY COLLATE NOCASE, definition TEXT); " +
                        "INSERT OR REPLACE INTO stand_in_objects VALUES (@p0, @p1)", TSql.Name(s.Tokens[name]), string.Join(" ", s.Tokens));
            }
            else if (keyword == "TRUNCATE") Run(new[] { "DELETE", "FROM" }.Concat(s.Tokens.Skip(2)).ToList(), args, done, false);
            else Run(s.Tokens, keyword == "INSERT" ? Converted(s.Tokens, args) : args, done, keyword == "INSERT" || keyword == "UPDATE" || keyword == "DELETE");
        }

        /// <summary>The parameters of an INSERT INTO table (columns) VALUES (...), those that put a string into a datetime or
        /// bit column converted as T-SQL converts them: a date month first, a bit from true, false or a number.</summary>
        Dictionary<string, object> Converted(List<string> t, Dictionary<string, object> args)
        {
            int open = t.IndexOf("("), values = t.FindIndex(x => TSql.Up(x) == "VALUES");
            if (open < 1 || values < open || TSql.At(t, values + 1) != "(") return args;
            var types = ColumnsOf(null, TSql.Name(t[open - 1])).ToDictionary(c => c.Key, c => c.Value, StringComparer.OrdinalIgnoreCase);
            var columns = t.GetRange(open + 1, TSql.Close(t, open) - open - 1).Where(x => x != ",").Select(TSql.Name).ToList();
            var items = new List<string> { "" };
            for (int i = values + 2, depth = 0; i < TSql.Close(t, values + 1); i++)
            {
                depth += t[i] == "(" ? 1 : t[i] == ")" ? -1 : 0;
                if (depth == 0 && t[i] == ",") items.Add("");
                else items[items.Count - 1] += t[i];
            }
            var converted = new Dictionary<string, object>(args);
            for (int i = 0; i < columns.Count && i < items.Count; i++)
            {
                string type, name = items[i].ToLowerInvariant(), text = converted.ContainsKey(name) ? converted[name] as string : null;
                bool flag;
                if (text == null || !types.TryGetValue(columns[i], out type)) continue;
                if (Types.Family(type) == "datetime") converted[name] = DateTime.Parse(text, CultureInfo.InvariantCulture);
                if (Types.Family(type) == "bit") converted[name] = bool.TryParse(text, out flag) ? flag : double.Parse(text, CultureInfo.InvariantCulture) != 0;
            }
            return converted;
        }

        /// <summary>A SQLite command for a statement, after the catalog views it reads are filled; every @variable it
        /// names must be among the parameters.</summary>
        SqliteCommand Command(List<string> statement, Dictionary<string, object> args, out List<string> sql)
        {
            sql = TSql.Translate(statement, Schema);
            if (sql.Any(x => Regex.IsMatch(x, "^(information_schema_|sysobjects$|syscolumns$)", RegexOptions.IgnoreCase))) FillCatalog();
            var cmd = new SqliteCommand(string.Join(" ", sql), db);
            foreach (string name in sql.Where(x => x.StartsWith("@")).Distinct())
            {
                if (!args.ContainsKey(name)) throw new Exception("Must declare the scalar variable \"" + name + "\".");
                cmd.Parameters.AddWithValue(name, Types.ToSqlite(args[name]));
            }
            return cmd;
        }

        void Run(List<string> statement, Dictionary<string, object> args, byte done, bool counted)
        {
            List<string> sql;
            using (var cmd = Command(statement, args, out sql))
            using (var reader = cmd.ExecuteReader())
            {
                if (reader.FieldCount == 0)
                {
                    counted &= !nocount;
                    output.Done(done, (ushort)(TokenWriter.More | (counted ? TokenWriter.Count : 0)), 0, counted ? reader.RecordsAffected : 0);
                    return;
                }
                var rows = new List<object[]>();
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                }
                List<List<string>> items = null;
                Func<string, string> columnType = null;
                var columns = new List<Column>();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    string declared = reader.GetDataTypeName(i), inferred = null;
                    if (Types.Family(declared) == null)
                    {
                        // An expression's type, or where a * stands, the type of the column of that name.
                        columnType = columnType ?? ColumnTypes(sql);
                        items = items ?? TSql.SelectItems(statement) ?? new List<List<string>>();
                        inferred = items.Count == reader.FieldCount ? TSql.TypeOf(items[i], columnType) : columnType(reader.GetName(i));
                    }
                    // An expression without an alias has no column name in T-SQL.
                    string name = reader.GetName(i).Contains("(") ? "" : reader.GetName(i);
                    columns.Add(Types.Describe(name, declared, inferred, rows, i));
                }
                output.ColumnMetadata(columns);
                foreach (var row in rows)
                {
                    for (int i = 0; i < row.Length; i++) row[i] = Types.Convert(row[i], columns[i].Type);
                    output.Row(columns, row);
                }
                output.Done(done, (ushort)(TokenWriter.More | (nocount ? 0 : TokenWriter.Count)), TokenWriter.SelectCommand, rows.Count);
            }
        }

        /// <summary>The declared types of the columns of the tables and views a statement reads.</summary>
        Func<string, string> ColumnTypes(List<string> sql)
        {
            var types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i + 1 < sql.Count; i++)
            {
                if (!new[] { "FROM", "JOIN" }.Contains(TSql.Up(sql[i])) || sql[i + 1] == "(") continue;
                bool qualified = TSql.At(sql, i + 2) == ".";
                foreach (var column in ColumnsOf(qualified ? TSql.Name(sql[i + 1]) : null, TSql.Name(TSql.At(sql, qualified ? i + 3 : i + 1))))
                    if (!types.ContainsKey(column.Key)) types[column.Key] = column.Value;
            }
            return name => types.ContainsKey(name) ? types[name] : null;
        }

        /// <summary>The columns of a table or view in order, with their declared types; a view's computed column has
        /// the type of its expression in the view's T-SQL.</summary>
        List<KeyValuePair<string, string>> ColumnsOf(string schema, string table)
        {
            var columns = new List<KeyValuePair<string, string>>();
            using (var cmd = new SqliteCommand("SELECT name, type FROM pragma_table_info(@p0" + (schema == null ? ")" : ", @p1)"), db))
            {
                cmd.Parameters.AddWithValue("@p0", table);
                cmd.Parameters.AddWithValue("@p1", schema);
                using (var r = cmd.ExecuteReader())
                    while (r.Read()) columns.Add(new KeyValuePair<string, string>(r.GetString(0), r.GetString(1)));
            }
            string view = columns.Any(c => c.Value == "") ? Definition(schema ?? "main", table) : null;
            if (view == null) return columns;
            var tokens = TSql.Tokenize(view);
            var items = TSql.SelectItems(tokens) ?? new List<List<string>>();
            var inner = ColumnTypes(TSql.Translate(tokens, Schema));
            return columns.Select((c, k) => c.Value != "" || k >= items.Count ? c : new KeyValuePair<string, string>(c.Key, TSql.TypeOf(items[k], inner) ?? "")).ToList();
        }

        /// <summary>The T-SQL that created a procedure or view, or null.</summary>
        string Definition(string schema, string name)
        {
            try
            {
                using (var cmd = new SqliteCommand("SELECT definition FROM " + schema + ".stand_in_objects WHERE name = @p0", db))
                {
                    cmd.Parameters.AddWithValue("@p0", name);
                    return cmd.ExecuteScalar() as string;
                }
            }
            catch (SqliteException) { return null; }
        }

        /// <summary>The SQLite schema of a database named in a statement: main for the current one, else that
        /// database's file attached under its name.</summary>
        string Schema(string name)
        {
            if (string.Equals(name, database, StringComparison.OrdinalIgnoreCase)) return "main";
            if (attached.Add(name)) Execute("ATTACH DATABASE @p0 AS [" + name + "]", FileOf(name));
            return "[" + name + "]";
        }

        /// <summary>Runs SQLite's own SQL, with the values as @p0, @p1, ...</summary>
        void Execute(string sql, params object[] values)
        {
            using (var cmd = new SqliteCommand(sql, db))
            {
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Fills this connection's INFORMATION_SCHEMA.TABLES and COLUMNS, sysobjects and syscolumns from the
        /// current database's tables and views, again whenever its schema has changed.</summary>
        void FillCatalog()
        {
            long version;
            using (var cmd = new SqliteCommand("PRAGMA main.schema_version", db)) version = (long)cmd.ExecuteScalar();
            if (version == catalogVersion) return;
            catalogVersion = version;
            Execute("CREATE TEMP TABLE IF NOT EXISTS information_schema_tables (TABLE_CATALOG nvarchar(128), TABLE_SCHEMA nvarchar(128), " +
                    "TABLE_NAME nvarchar(128) COLLATE NOCASE, TABLE_TYPE varchar(10)); " +
                    "CREATE TEMP TABLE IF NOT EXISTS information_schema_columns (TABLE_CATALOG nvarchar(128), TABLE_SCHEMA nvarchar(128), " +
                    "TABLE_NAME nvarchar(128) COLLATE NOCASE, COLUMN_NAME nvarchar(128) COLLATE NOCASE, ORDINAL_POSITION int, DATA_TYPE nvarchar(128), " +
                    "CHARACTER_MAXIMUM_LENGTH int, NUMERIC_PRECISION tinyint, NUMERIC_SCALE int); " +
                    "CREATE TEMP TABLE IF NOT EXISTS sysobjects (name nvarchar(128) COLLATE NOCASE, id int, xtype char(2)); " +
                    "CREATE TEMP TABLE IF NOT EXISTS syscolumns (name nvarchar(128) COLLATE NOCASE, id int); " +
                    "DELETE FROM information_schema_tables; DELETE FROM information_schema_columns; DELETE FROM sysobjects; DELETE FROM syscolumns; " +
                    "INSERT INTO information_schema_tables SELECT '" + database.Replace("'", "''") + "', 'dbo', name, CASE type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END " +
                    "FROM main.sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite%' AND name <> 'stand_in_objects'; " +
                    "INSERT INTO sysobjects SELECT TABLE_NAME, rowid, CASE TABLE_TYPE WHEN 'VIEW' THEN 'V' ELSE 'U' END FROM information_schema_tables; " +
                    "INSERT INTO syscolumns SELECT p.name, o.id FROM sysobjects o JOIN pragma_table_info(o.name, 'main') p");
            var tables = new List<string>();
            using (var cmd = new SqliteCommand("SELECT name FROM sysobjects", db))
            using (var r = cmd.ExecuteReader())
                while (r.Read()) tables.Add(r.GetString(0));
            var columns = tables.SelectMany(t => ColumnsOf("main", t).Select((c, k) => new object[] { t, k + 1L, c.Key, c.Value })).ToList();
            foreach (var c in columns)
            {
                string type = (string)c[3], family = Types.Family(type), name = Regex.Match(type.ToLowerInvariant(), "[a-z0-9_]+").Value;
                var numbers = Regex.Matches(type, @"-?\d+").Cast<Match>().Select(m => (object)long.Parse(m.Value)).ToList();
                object length = null, precision = null, scale = null;
                // A type with no length in it, such as nvarchar(max), reports int.MaxValue here,
                // whereas SQL Server's INFORMATION_SCHEMA.COLUMNS gives -1 for max types.
                if (family == "nvarchar" || family == "varbinary") length = numbers.FirstOrDefault() ?? int.MaxValue;
                else if (family == "decimal")
                {
                    precision = numbers.FirstOrDefault() ?? (name.EndsWith("money") ? 19 : 18);
                    scale = numbers.Skip(1).FirstOrDefault() ?? (name.EndsWith("money") ? 4 : 0);
                }
                else if (family != null && family.EndsWith("int"))
                {
                    precision = family == "tinyint" ? 3 : family == "smallint" ? 5 : family == "int" ? 10 : 19;
                    scale = 0;
                }
                Execute("INSERT INTO information_schema_columns VALUES (@p0, 'dbo', @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                        database, c[0], c[2], c[1], family == "int" ? "int" : name, length, precision, scale);
            }
        }
    }
}
