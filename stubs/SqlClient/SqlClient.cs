// Stand-in for the SQL Server client (System.Data.SqlClient): each Database= of the connection string is
// one SQLite file in SWE_DATA_DIR, whose tables are rebuilt from the SWE stand-in's state when it is opened.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EwAPI.State;
using Mono.Data.Sqlite;

namespace System.Data.SqlClient
{
    public sealed class SqlConnection : IDisposable
    {
        private readonly string connectionString;
        internal SqliteConnection Connection;

        public SqlConnection(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public void Open()
        {
            // Only a key named Database is read, the last one winning; SQL Server's client also
            // accepts Initial Catalog for the same setting, which this stub ignores.
            var name = connectionString.Split(';').Select(p => p.Split(new[] { '=' }, 2))
                .LastOrDefault(p => p.Length == 2 && p[0].Trim().Equals("Database", StringComparison.OrdinalIgnoreCase))?[1].Trim();
            var store = new Store();
            var tables = string.IsNullOrEmpty(name) ? null : store.Database(name);
            // A missing or empty database name throws here, unlike SQL Server, which then opens
            // the login's default database.
            if (tables == null)
            {
                throw new SqlException($"Cannot open database \"{name}\" requested by the login. The login failed.", null);
            }

            SqlException.Wrap(() =>
            {
                Connection = new SqliteConnection("Data Source=" + Path.Combine(store.Dir, name + ".db"));
                Connection.Open();
                using (var transaction = Connection.BeginTransaction())
                {
                    foreach (var table in tables)
                    {
                        Fill(table.Key, table.Value);
                    }

                    transaction.Commit();
                }

                return 0;
            });
        }

        private void Fill(string table, List<Dictionary<string, object>> rows)
        {
            var columns = rows.SelectMany(r => r.Keys).Distinct().ToList();
            string Type(string column) => rows.All(r => !r.TryGetValue(column, out var v) || v is int) ? "int" : "text";
            // Dropping the table on every Open discards rows written through an earlier
            // connection, which a SQL Server database would keep.
            Run($"drop table if exists [{table}]");
            Run($"create table [{table}] ({string.Join(", ", columns.Select(c => $"[{c}] {Type(c)}"))})");
            foreach (var row in rows)
            {
                Run($"insert into [{table}] ({string.Join(", ", row.Keys.Select(c => $"[{c}]"))}) values ({string.Join(", ", row.Keys.Select((c, i) => "@p" + i))})",
                    row.Values.ToArray());
            }
        }

        private void Run(string sql, params object[] values)
        {
            using (var command = Connection.CreateCommand())
            {
                command.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.Add(new SqliteParameter("@p" + i, values[i]));
                }

                command.ExecuteNonQuery();
            }
        }

        public SqlCommand CreateCommand() => new SqlCommand(null, this);

        public void Dispose()
        {
            Connection?.Dispose();
        }
    }

    public sealed class SqlCommand : IDisposable
    {
        private readonly SqlConnection connection;

        public SqlCommand(string cmdText, SqlConnection connection)
        {
            CommandText = cmdText;
            this.connection = connection;
        }

        public string CommandText { get; set; }

        public SqlParameterCollection Parameters { get; } = new SqlParameterCollection();

        public SqlDataReader ExecuteReader() => SqlException.Wrap(() => new SqlDataReader(Command().ExecuteReader()));

        public int ExecuteNonQuery() => SqlException.Wrap(() =>
        {
            using (var command = Command())
            {
                return command.ExecuteNonQuery();
            }
        });

        // The reader owns its statement, so disposing the command leaves a returned reader open.
        public void Dispose()
        {
        }

        // T-SQL three-part names (database.schema.table) become the bare table name.
        private SqliteCommand Command()
        {
            var command = connection.Connection.CreateCommand();
            command.CommandText = Regex.Replace(CommandText, @"(\[?\w+\]?\.){2}(\[?\w+\]?)", "$2");
            foreach (var parameter in Parameters.Items)
            {
                command.Parameters.Add(new SqliteParameter(parameter.ParameterName, parameter.Value));
            }

            return command;
        }
    }

    public sealed class SqlParameterCollection
    {
        internal readonly List<SqlParameter> Items = new List<SqlParameter>();

        public void AddRange(SqlParameter[] values)
        {
            Items.AddRange(values);
        }
    }

    public sealed class SqlParameter
    {
        internal readonly string ParameterName;
        internal readonly object Value;

        public SqlParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }
    }

    public sealed class SqlDataReader : IDisposable
    {
        private readonly SqliteDataReader reader;

        internal SqlDataReader(SqliteDataReader reader)
        {
            this.reader = reader;
        }

        public int FieldCount => reader.FieldCount;

        public bool Read() => SqlException.Wrap(() => reader.Read());

        public string GetName(int i) => reader.GetName(i);

        // Whole numbers come back as Int32, as SQL Server's int columns do.
        public object GetValue(int i)
        {
            var value = reader.GetValue(i);
            return value is long number && number >= int.MinValue && number <= int.MaxValue ? (int)number : value;
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }

    public sealed class SqlException : Exception
    {
        internal SqlException(string message, Exception inner) : base(message, inner)
        {
        }

        internal static T Wrap<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (SqliteException e)
            {
                throw new SqlException(e.Message, e);
            }
        }
    }
}
