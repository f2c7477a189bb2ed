// Part of the sync server stand-in (see Program.cs): its SQLite file. The synced tables are the ones its
// SyncTables/SyncFields describe; triggers on them write every insert, update (with the bitmask of the changed
// fields) and delete to ServerLog, tagged with the client whose upload made it (ServerSession), so that a change
// made by anyone else, a test or sqlite3 included, reaches every client at its next sync.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LorleRen.MiriRex.Sync;
using LorleRen.MiriRex.Sync.Types;
using Mono.Data.Sqlite;

namespace SyncServer
{
    class FieldInfo
    {
        public string Name;
        public JDBC_Types Type;
        public int Length, FracDigits, KeyOrder;
        public byte Power;
    }

    class TableInfo
    {
        public long Id;
        public string Name;
        public int Order;
        public List<FieldInfo> Fields = new List<FieldInfo>();

        public IEnumerable<FieldInfo> Keys { get { return Fields.Where(f => f.KeyOrder > 0).OrderBy(f => f.KeyOrder); } }

        public bool Is(string name) { return string.Equals(Name, name, StringComparison.OrdinalIgnoreCase); }

        /// <summary>The client's own record codec for this table.</summary>
        public DataTable NewDataTable()
        {
            DataTable table = new DataTable(Name);
            foreach (FieldInfo f in Fields)
                table.AddField(f.Name, f.Type, f.Power, f.KeyOrder);
            return table;
        }

        /// <summary>The wire key of a row: its key values by KeyOrder, joined with '|'.</summary>
        public string KeyOf(SqliteDataReader row)
        {
            return string.Join("|", Keys.Select(k => Convert.ToString(row[k.Name])).ToArray());
        }

        public string KeyExpression(string prefix)
        {
            return string.Join(" || '|' || ", Keys.Select(k => prefix + "[" + k.Name + "]").DefaultIfEmpty("''").ToArray());
        }
    }

    class Store
    {
        private readonly string connectionString;
        /// <summary>Held while a session writes, so that ServerSession names the right client.</summary>
        public readonly object WriteLock = new object();

        public Store(string file, List<string> scripts)
        {
            bool isNew = !File.Exists(file);
            connectionString = "Data Source=" + file + ";Version=3;";
            using (SqliteConnection c = Open())
            {
                Execute(c, "CREATE TABLE IF NOT EXISTS ServerLog (seq INTEGER PRIMARY KEY AUTOINCREMENT, tableid int, key text, modtype int, bitmask int, clientid int)");
                Execute(c, "CREATE TABLE IF NOT EXISTS ServerSession (clientid int)");
                if (Convert.ToInt32(Scalar(c, "SELECT count(*) FROM ServerSession")) == 0)
                    Execute(c, "INSERT INTO ServerSession VALUES (0)");
                Execute(c, "CREATE TABLE IF NOT EXISTS SyncRemoteCalls (id int PRIMARY KEY, command text)");
                Execute(c, "CREATE TABLE IF NOT EXISTS RemoteCallResults (id INTEGER PRIMARY KEY AUTOINCREMENT, callid int, clientid int, ready int)");
                Execute(c, "CREATE TABLE IF NOT EXISTS SyncStructureUpdates (clientid int)");
                Execute(c, "CREATE TABLE IF NOT EXISTS SyncAnnouncements (id int PRIMARY KEY, text nvarchar(4000), blocking bit, link nvarchar(255), date datetime, extra nvarchar(4000))");
                foreach (string script in isNew ? scripts : new List<string>())
                {
                    RunScript(c, script);
                }
                Prepare(c);
            }
        }

        public SqliteConnection Open()
        {
            SqliteConnection c = new SqliteConnection(connectionString);
            c.Open();
            Execute(c, "PRAGMA busy_timeout = 10000");
            return c;
        }

        public static void Execute(SqliteConnection c, string sql)
        {
            using (SqliteCommand command = new SqliteCommand(sql, c))
                command.ExecuteNonQuery();
        }

        public static object Scalar(SqliteConnection c, string sql)
        {
            using (SqliteCommand command = new SqliteCommand(sql, c))
                return command.ExecuteScalar();
        }

        public static SqliteDataReader Query(SqliteConnection c, string sql)
        {
            return new SqliteCommand(sql, c).ExecuteReader();
        }

        public static string Quote(string text)
        {
            return text == null ? "NULL" : "'" + text.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Runs a script of the client's kind: a statement starts on a line with CREATE, INSERT, UPDATE or DELETE.
        /// The tables described so far are made before any statement other than one on SyncTables/SyncFields.
        /// </summary>
        void RunScript(SqliteConnection c, string fileName)
        {
            StringBuilder statement = new StringBuilder();
            foreach (string line in File.ReadAllLines(fileName).Concat(new string[] { "CREATE " }))
            {
                string head = line.TrimStart(' ').ToUpper();
                if (head.StartsWith("CREATE ") || head.StartsWith("INSERT ") || head.StartsWith("UPDATE ") || head.StartsWith("DELETE "))
                {
                    string text = statement.ToString().Trim();
                    if (text.Length > 0 && !text.StartsWith("--"))
                    {
                        if (!text.ToUpper().Contains("SYNCTABLES") && !text.ToUpper().Contains("SYNCFIELDS"))
                            Prepare(c);
                        Execute(c, text);
                    }
                    statement.Length = 0;
                }
                statement.AppendLine(line);
            }
        }

        /// <summary>The synced tables, ordered as a client must receive them: SyncTables, SyncFields, then by TableOrder.</summary>
        public List<TableInfo> Tables(SqliteConnection c)
        {
            Dictionary<long, TableInfo> tables = new Dictionary<long, TableInfo>();
            using (SqliteDataReader r = Query(c, "SELECT t.Id, t.Name, t.TableOrder, f.Name, f.sqlType, f.length, f.fracdigits, f.KeyOrder, f.BitMaskPower FROM SyncTables t INNER JOIN SyncFields f ON f.TableId = t.Id ORDER BY t.TableOrder, t.Name, f.BitMaskPower"))
            {
                while (r.Read())
                {
                    long id = Convert.ToInt64(r[0]);
                    if (!tables.ContainsKey(id))
                        tables.Add(id, new TableInfo { Id = id, Name = (string)r[1], Order = r.IsDBNull(2) ? 0 : Convert.ToInt32(r[2]) });
                    tables[id].Fields.Add(new FieldInfo
                    {
                        Name = (string)r[3],
                        Type = (JDBC_Types)Convert.ToInt32(r[4]),
                        Length = r.IsDBNull(5) ? 0 : Convert.ToInt32(r[5]),
                        FracDigits = r.IsDBNull(6) ? 0 : Convert.ToInt32(r[6]),
                        KeyOrder = r.IsDBNull(7) ? 0 : Convert.ToInt32(r[7]),
                        Power = Convert.ToByte(r[8])
                    });
                }
            }
            return tables.Values.OrderBy(t => t.Is("SyncTables") ? 0 : t.Is("SyncFields") ? 1 : 2).ThenBy(t => t.Order).ThenBy(t => t.Name).ToList();
        }

        /// <summary>Creates the synced tables the file does not have yet, with the client's column types, and their log triggers.</summary>
        void Prepare(SqliteConnection c)
        {
            if (Scalar(c, "SELECT name FROM sqlite_master WHERE name = 'SyncFields'") == null)
                return;
            foreach (TableInfo t in Tables(c).Where(t => !t.Is("SyncTables") && !t.Is("SyncFields")))
                Prepare(c, t);
        }

        void Prepare(SqliteConnection c, TableInfo t)
        {
            string columns = string.Join(", ", t.Fields.Select(f => "[" + f.Name + "] " + DataTable.GetTypeFromCode(f.Type).GetMethod("GetSQLTypeName", new Type[] { typeof(int), typeof(int) }).Invoke(null, new object[] { f.Length, f.FracDigits })).ToArray());
            string keys = string.Join(", ", t.Keys.Select(k => "[" + k.Name + "]").ToArray());
            Execute(c, string.Format("CREATE TABLE IF NOT EXISTS [{0}] ({1}{2})", t.Name, columns, keys.Length > 0 ? ", PRIMARY KEY (" + keys + ")" : ""));
            string log = "INSERT INTO ServerLog (tableid, key, modtype, bitmask, clientid) VALUES (" + t.Id + ", {0}, {1}, {2}, (SELECT clientid FROM ServerSession)); END";
            string changed = string.Join(" + ", t.Fields.Where(f => f.KeyOrder == 0).Select(f => string.Format("(CASE WHEN OLD.[{0}] IS NEW.[{0}] THEN 0 ELSE {1} END)", f.Name, 1L << f.Power)).DefaultIfEmpty("0").ToArray());
            Execute(c, string.Format("CREATE TRIGGER IF NOT EXISTS [log_insert_{0}] AFTER INSERT ON [{0}] BEGIN ", t.Name) + string.Format(log, t.KeyExpression("NEW."), 1, 0));
            Execute(c, string.Format("CREATE TRIGGER IF NOT EXISTS [log_update_{0}] AFTER UPDATE ON [{0}] BEGIN ", t.Name) + string.Format(log, t.KeyExpression("NEW."), 3, changed));
            Execute(c, string.Format("CREATE TRIGGER IF NOT EXISTS [log_delete_{0}] AFTER DELETE ON [{0}] BEGIN ", t.Name) + string.Format(log, t.KeyExpression("OLD."), 2, 0));
        }
    }
}
