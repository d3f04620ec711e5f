// Stand-in for SQL Server: runs the statement shapes the suite sends against the in-memory
// catalog; any other statement is answered with an error.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    class SqlEngine
    {
        const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        const string Name = @"(?:\[(?:[^\]]|\]\])*\]|[A-Za-z_#][\w@#$]*)";
        const string Qualified = "(" + Name + @"(?:\s*\.\s*" + Name + "){0,2})";
        const string Literal = @"N?'((?:[^']|'')*)'";
        static readonly string[] Types = { "int", "bigint", "bit", "float", "datetime", "nvarchar", "nchar", "varchar", "char", "ntext", "text", "varbinary", "binary", "image", "uniqueidentifier" };

        public string Login = string.Empty;
        public string Database = "master";
        public string AppName = string.Empty;
        public string ServerName = "localhost";

        public void Execute(string sql, Dictionary<string, object> parameters, TokenWriter w)
        {
            // Statements are told apart only by semicolons, so a batch whose statements are
            // separated by line breaks alone is read as one statement and fails, unlike SQL
            // Server, which needs no semicolons.
            List<string> statements = Split(sql, ';').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
            if (statements.Count == 0)
                throw new SqlError(102, 15, "Incorrect syntax near ''.");
            for (int i = 0; i < statements.Count; i++)
            {
                long count;
                bool counted;
                lock (Catalog.Lock)
                    counted = Statement(statements[i], parameters, w, out count);
                ushort status = (ushort)((counted ? 0x10 : 0) | (i < statements.Count - 1 ? 0x01 : 0));
                w.Done(0xFD, status, count);
            }
        }

        bool Statement(string s, Dictionary<string, object> p, TokenWriter w, out long count)
        {
            count = 0;
            Match m;
            if ((m = Match(s, @"^select\s+is_broker_enabled\s+from\s+sys\.databases\s+where\s+database_id\s*=\s*db_id\s*\(\s*(?:" + Literal + @"|(@\w+))\s*\)$")).Success)
            {
                Database db = Catalog.Find(m.Groups[2].Success ? System.Convert.ToString(Value(m.Groups[2].Value, p)) : m.Groups[1].Value.Replace("''", "'"));
                return Result(w, new[] { Col("is_broker_enabled", "bit") }, db == null ? new object[0][] : new[] { new object[] { db.BrokerEnabled } }, out count);
            }
            if (Match(s, @"^select\s+name\s+from\s+sys\.databases$").Success)
                return Result(w, new[] { Col("name", "nvarchar", 128) }, Catalog.All.Select(d => new object[] { d.Name }).ToArray(), out count);
            if ((m = Match(s, @"^select\s+is_srvrolemember\s*\(\s*" + Literal + @"\s*\)$")).Success)
            {
                string role = m.Groups[1].Value.ToLowerInvariant();
                bool known = new[] { "sysadmin", "securityadmin", "serveradmin", "setupadmin", "processadmin", "diskadmin", "dbcreator", "bulkadmin" }.Contains(role);
                // Membership depends on the login name alone: sa counts as a member of every
                // listed role and any other login of none, unlike SQL Server, which checks the
                // actual grants.
                object member = known ? (object)(Login.Equals("sa", StringComparison.OrdinalIgnoreCase) ? 1 : 0) : DBNull.Value;
                return Result(w, new[] { Col("", "int") }, new[] { new[] { member } }, out count);
            }
            if ((m = Match(s, @"^select\s+serverproperty\s*\(\s*" + Literal + @"\s*\)$")).Success)
            {
                // ProductVersion is the only known property and gives a fixed string; any other
                // name gives NULL, unlike SQL Server, which reports its own version and many more
                // properties.
                object value = m.Groups[1].Value.Equals("ProductVersion", StringComparison.OrdinalIgnoreCase) ? (object)"10.0.1600.22" : DBNull.Value;
                return Result(w, new[] { Col("", "nvarchar", 128) }, new[] { new[] { value } }, out count);
            }
            if ((m = Match(s, "^use\\s+(" + Name + ")$")).Success)
            {
                Database db = Catalog.Find(Unquote(m.Groups[1].Value));
                if (db == null)
                    throw new SqlError(911, 16, "Database '" + Unquote(m.Groups[1].Value) + "' does not exist. Make sure that the name is entered correctly.");
                w.EnvChange(1, db.Name, Database);
                Database = db.Name;
                return false;
            }
            if ((m = Match(s, "^create\\s+database\\s+(" + Name + ")$")).Success)
            {
                string name = Unquote(m.Groups[1].Value);
                if (Catalog.Find(name) != null)
                    throw new SqlError(1801, 16, "Database '" + name + "' already exists. Choose a different database name.");
                Catalog.Create(name);
                return false;
            }
            if ((m = Match(s, "^alter\\s+database\\s+(" + Name + @")\s+set\s+enable_broker$")).Success)
            {
                Database db = Catalog.Find(Unquote(m.Groups[1].Value));
                if (db == null)
                    throw new SqlError(5011, 14, "User does not have permission to alter database '" + Unquote(m.Groups[1].Value) + "', the database does not exist, or the database is not in a state that allows access checks.");
                db.BrokerEnabled = true;
                return false;
            }
            if ((m = Match(s, @"^create\s+table\s+" + Qualified + @"\s*\((.*)\)$")).Success)
            {
                CreateTable(m.Groups[1].Value, m.Groups[2].Value);
                return false;
            }
            if ((m = Match(s, @"^insert\s+(?:into\s+)?" + Qualified + @"\s*\((.*?)\)\s*values\s*\((.*)\)$")).Success)
            {
                Insert(FindTable(m.Groups[1].Value), m.Groups[2].Value, m.Groups[3].Value, p);
                count = 1;
                return true;
            }
            if ((m = Match(s, @"^select\s+count\s*\(\s*\*\s*\)\s+from\s+" + Qualified + "$")).Success)
                return Result(w, new[] { Col("", "int") }, new[] { new object[] { FindTable(m.Groups[1].Value).Rows.Count } }, out count);
            // Only a bare column list or * from one table is served here; a WHERE, ORDER BY, join
            // or expression does not match and ends in the syntax error below.
            if ((m = Match(s, @"^select\s+(.+?)\s+from\s+" + Qualified + "$")).Success)
            {
                Table table = FindTable(m.Groups[2].Value);
                List<int> indexes = new List<int>();
                foreach (string column in Split(m.Groups[1].Value, ','))
                {
                    if (column.Trim() == "*")
                    {
                        indexes.AddRange(Enumerable.Range(0, table.Columns.Count));
                        continue;
                    }
                    int index = table.IndexOf(Unquote(column.Trim()));
                    if (index < 0)
                        throw new SqlError(207, 16, "Invalid column name '" + Unquote(column.Trim()) + "'.");
                    indexes.Add(index);
                }
                return Result(w, indexes.Select(i => table.Columns[i]).ToArray(), table.Rows.Select(r => indexes.Select(i => r[i]).ToArray()).ToArray(), out count);
            }
            throw new SqlError(102, 15, "Incorrect syntax near '" + s.Split(' ')[0] + "': the SQL Server stand-in does not handle this statement.");
        }

        static Match Match(string s, string pattern)
        {
            return Regex.Match(s, pattern, Options);
        }

        static Column Col(string name, string type, int length = 0)
        {
            return new Column { Name = name, Type = type, Length = length };
        }

        static bool Result(TokenWriter w, Column[] columns, object[][] rows, out long count)
        {
            w.Columns(columns);
            foreach (object[] row in rows)
                w.Row(columns, row);
            count = rows.Length;
            return true;
        }

        /// <summary>
        /// The database, owner and table a one- to three-part name stands for.
        /// </summary>
        void Resolve(string qualified, out Database db, out string key, out string owner, out string name)
        {
            List<string> parts = Split(qualified, '.').Select(x => Unquote(x.Trim())).ToList();
            name = parts[parts.Count - 1];
            owner = parts.Count > 1 && parts[parts.Count - 2].Length > 0 ? parts[parts.Count - 2] : "dbo";
            string dbName = parts.Count > 2 ? parts[0] : Database;
            db = Catalog.Find(dbName);
            if (db == null)
                throw new SqlError(911, 16, "Database '" + dbName + "' does not exist. Make sure that the name is entered correctly.");
            key = owner + "." + name;
        }

        Table FindTable(string qualified)
        {
            Database db;
            string key, owner, name;
            Resolve(qualified, out db, out key, out owner, out name);
            Table table;
            if (!db.Tables.TryGetValue(key, out table))
                throw new SqlError(208, 16, "Invalid object name '" + qualified.Trim() + "'.");
            return table;
        }

        void CreateTable(string qualified, string definition)
        {
            Database db;
            string key, owner, name;
            Resolve(qualified, out db, out key, out owner, out name);
            if (db.Tables.ContainsKey(key))
                throw new SqlError(2714, 16, "There is already an object named '" + name + "' in the database.");
            Table table = new Table { Owner = owner, Name = name };
            foreach (string part in Split(definition, ','))
            {
                // Text after the type and length, such as NOT NULL, DEFAULT or a constraint, is
                // only searched for IDENTITY and otherwise ignored, where SQL Server would enforce
                // it.
                Match m = Match(part.Trim(), "^(" + Name + @")\s+\[?(\w+)\]?\s*(?:\(\s*(max|\d+)(?:\s*,\s*\d+)?\s*\))?(.*)$");
                if (!m.Success)
                    throw new SqlError(102, 15, "Incorrect syntax near '" + part.Trim() + "'.");
                string type = m.Groups[2].Value.ToLowerInvariant();
                // Types outside the list, decimal for one, get error 2715, though SQL Server
                // accepts them.
                if (!Types.Contains(type))
                    throw new SqlError(2715, 16, "Column, parameter, or variable #" + (table.Columns.Count + 1) + ": Cannot find data type " + m.Groups[2].Value + ".");
                string length = m.Groups[3].Value.ToLowerInvariant();
                table.Columns.Add(new Column
                {
                    Name = Unquote(m.Groups[1].Value),
                    Type = type,
                    Length = type == "ntext" || type == "text" || type == "image" || length == "max" ? -1 : length.Length > 0 ? int.Parse(length) : type.EndsWith("char") || type.EndsWith("binary") ? 1 : 0,
                    Identity = Regex.IsMatch(m.Groups[4].Value, @"\bidentity\b", RegexOptions.IgnoreCase),
                });
            }
            db.Tables.Add(key, table);
        }

        static void Insert(Table table, string columnList, string valueList, Dictionary<string, object> p)
        {
            List<string> columns = Split(columnList, ',').Select(c => Unquote(c.Trim())).ToList();
            List<string> values = Split(valueList, ',').Select(v => v.Trim()).ToList();
            if (columns.Count != values.Count)
                throw new SqlError(columns.Count > values.Count ? 109 : 110, 15, columns.Count > values.Count
                    ? "There are more columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement."
                    : "There are fewer columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement.");
            object[] row = new object[table.Columns.Count];
            for (int i = 0; i < row.Length; i++)
                row[i] = table.Columns[i].Identity ? (object)(table.Rows.Count + 1) : DBNull.Value;
            for (int i = 0; i < columns.Count; i++)
            {
                int index = table.IndexOf(columns[i]);
                if (index < 0)
                    throw new SqlError(207, 16, "Invalid column name '" + columns[i] + "'.");
                if (table.Columns[index].Identity)
                    throw new SqlError(544, 16, "Cannot insert explicit value for identity column in table '" + table.Name + "' when IDENTITY_INSERT is set to OFF.");
                row[index] = Convert(table.Columns[index], Value(values[i], p));
            }
            table.Rows.Add(row);
        }

        static object Value(string text, Dictionary<string, object> p)
        {
            if (text.StartsWith("@"))
            {
                object value;
                if (!p.TryGetValue(text, out value))
                    throw new SqlError(137, 15, "Must declare the scalar variable \"" + text + "\".");
                return value;
            }
            if (text.Equals("null", StringComparison.OrdinalIgnoreCase))
                return DBNull.Value;
            Match m = Match(text, "^" + Literal + "$");
            if (m.Success)
                return m.Groups[1].Value.Replace("''", "'");
            double number;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return number;
            throw new SqlError(102, 15, "Incorrect syntax near '" + text + "'.");
        }

        static object Convert(Column column, object value)
        {
            if (value == null || value == DBNull.Value)
                return DBNull.Value;
            try
            {
                switch (column.Type)
                {
                    case "int": return System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    case "bigint": return System.Convert.ToInt64(value, CultureInfo.InvariantCulture);
                    // A string such as '1' fails here with error 245, since Convert.ToBoolean
                    // takes only true and false, unlike SQL Server, which converts '1' and '0' to
                    // bit.
                    case "bit": return System.Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                    case "float": return System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    case "datetime": return System.Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                    case "uniqueidentifier": return value is Guid ? value : new Guid(value.ToString());
                    case "varbinary": case "binary": case "image":
                        byte[] bytes = (byte[])value;
                        if (column.Length >= 0 && bytes.Length > column.Length)
                            throw new SqlError(8152, 16, "String or binary data would be truncated.");
                        return bytes;
                    default:
                        string text = System.Convert.ToString(value, CultureInfo.InvariantCulture);
                        if (column.Length >= 0 && text.Length > column.Length)
                            throw new SqlError(8152, 16, "String or binary data would be truncated.");
                        return text;
                }
            }
            catch (SqlError)
            {
                throw;
            }
            catch (Exception)
            {
                throw new SqlError(245, 16, "Conversion failed when converting the value '" + value + "' to data type " + column.Type + ".");
            }
        }

        static string Unquote(string name)
        {
            if (name.StartsWith("[") && name.EndsWith("]"))
                name = name.Substring(1, name.Length - 2).Replace("]]", "]");
            return name.TrimEnd();
        }

        /// <summary>
        /// Splits at the separator outside quotes, brackets and parentheses.
        /// </summary>
        static List<string> Split(string text, char separator)
        {
            List<string> parts = new List<string>();
            StringBuilder current = new StringBuilder();
            int depth = 0;
            char quote = '\0';
            foreach (char c in text)
            {
                if (quote != '\0')
                {
                    if (c == quote)
                        quote = '\0';
                }
                else if (c == '\'' || c == '[')
                    quote = c == '[' ? ']' : '\'';
                else if (c == '(')
                    depth++;
                else if (c == ')')
                    depth--;
                else if (c == separator && depth == 0)
                {
                    parts.Add(current.ToString());
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            parts.Add(current.ToString());
            return parts;
        }
    }
}
