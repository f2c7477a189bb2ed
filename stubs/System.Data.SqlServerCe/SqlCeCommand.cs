// Stand-in for System.Data.SqlServerCe.SqlCeCommand: runs SQL CE statements on SQLite.
// The SQL CE points the program relies on are translated here:
//  - information_schema.tables / information_schema.columns become views over sqlite_master;
//  - a column of type rowversion gets a new, larger 8-byte value on every insert and update
//    (triggers counting in the table sqlce_dbts, as SQL CE's database timestamp @@DBTS);
//  - [bracket] names and @parameters SQLite reads as they are.
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeCommand : IDisposable
    {
        const string Tables = "(SELECT name COLLATE NOCASE AS table_name, 'TABLE' AS table_type FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite!_%' ESCAPE '!' AND name NOT LIKE 'sqlce!_%' ESCAPE '!')";
        /// <summary>
        /// Only these four columns exist in this stub, and data_type is the declared type as
        /// written, length included (nvarchar(50) stays nvarchar(50)), whereas SQL CE reports the
        /// bare type name.
        /// </summary>
        const string Columns = "(SELECT m.name COLLATE NOCASE AS table_name, c.name COLLATE NOCASE AS column_name, c.cid + 1 AS ordinal_position, c.type AS data_type FROM sqlite_master m JOIN pragma_table_info(m.name) c WHERE m.type = 'table')";
        static readonly Regex CreateTable = new Regex(@"^\s*CREATE\s+TABLE\s+\[?(\w+)\]?", RegexOptions.IgnoreCase);
        static readonly Regex RowVersionColumn = new Regex(@"\[?(\w+)\]?\s+rowversion\b", RegexOptions.IgnoreCase);

        private readonly SqlCeParameterCollection parameters = new SqlCeParameterCollection();

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; set; }
        public SqlCeConnection Connection { get; set; }

        public SqlCeParameterCollection Parameters
        {
            get { return parameters; }
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand command = CreateSqliteCommand())
            {
                int rows = command.ExecuteNonQuery();
                Match table = CreateTable.Match(CommandText);
                Match column = RowVersionColumn.Match(CommandText);
                // Triggers are added only when this statement is itself a CREATE TABLE naming a
                // rowversion column, and only for the first such column it names; SQL CE maintains
                // every rowversion column on its own.
                if (table.Success && column.Success)
                    AddRowVersionTriggers(table.Groups[1].Value, column.Groups[1].Value);
                return rows;
            }
        }

        public SqlCeDataReader ExecuteReader()
        {
            return new SqlCeDataReader(CreateSqliteCommand().ExecuteReader());
        }

        public object ExecuteScalar()
        {
            using (SqliteCommand command = CreateSqliteCommand())
            {
                return command.ExecuteScalar();
            }
        }

        // nothing held between calls
        public void Dispose()
        {
        }

        internal static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"information_schema\.tables\b", Tables, RegexOptions.IgnoreCase);
            return Regex.Replace(sql, @"information_schema\.columns\b", Columns, RegexOptions.IgnoreCase);
        }

        private SqliteCommand CreateSqliteCommand()
        {
            SqliteCommand command = Connection.Sqlite.CreateCommand();
            command.CommandText = Translate(CommandText);
            foreach (SqlCeParameter p in parameters.Items)
                command.Parameters.Add(new SqliteParameter(p.ParameterName, p.Value ?? DBNull.Value));
            return command;
        }

        private void AddRowVersionTriggers(string table, string column)
        {
            string next = string.Format("UPDATE [sqlce_dbts] SET [v] = [v] + 1; UPDATE [{0}] SET [{1}] = rowversion_bytes((SELECT [v] FROM [sqlce_dbts])) WHERE rowid = NEW.rowid;", table, column);
            string sql = "CREATE TABLE IF NOT EXISTS [sqlce_dbts] ([v] INTEGER NOT NULL);"
                + " INSERT INTO [sqlce_dbts] SELECT 0 WHERE NOT EXISTS (SELECT 1 FROM [sqlce_dbts]);"
                + string.Format(" CREATE TRIGGER [sqlce_{0}_insert] AFTER INSERT ON [{0}] BEGIN {1} END;", table, next)
                + string.Format(" CREATE TRIGGER [sqlce_{0}_update] AFTER UPDATE ON [{0}] BEGIN {1} END;", table, next);
            using (SqliteCommand command = Connection.Sqlite.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }
    }
}
