// Stand-in for System.Data.SqlServerCe.SqlCeConnection (SQL Server Compact): one database file,
// opened through SQLite (Mono.Data.Sqlite). The connection string is SQL CE's "Data Source=<file>.sdf".
using System.Data;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection
    {
        internal readonly SqliteConnection Sqlite;

        static SqlCeConnection()
        {
            SqliteFunction.RegisterFunction(typeof(RowVersionFunction));
        }

        public SqlCeConnection(string connectionString)
        {
            Sqlite = new SqliteConnection("Data Source=" + DataSourceOf(connectionString) + ";Version=3");
        }

        public ConnectionState State
        {
            get { return Sqlite.State; }
        }

        public void Open()
        {
            Sqlite.Open();
        }

        public void Close()
        {
            Sqlite.Close();
        }

        // "Data Source=c:\x\y.sdf;Password=.." -> the file path on this host
        internal static string DataSourceOf(string connectionString)
        {
            foreach (string part in connectionString.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0 && part.Substring(0, eq).Trim().ToLower() == "data source")
                    return part.Substring(eq + 1).Trim().Replace('\\', Path.DirectorySeparatorChar);
            }
            throw new ArgumentException("No Data Source in " + connectionString);
        }
    }

    // rowversion_bytes(n): the 8-byte big-endian binary(8) value SQL CE gives a rowversion column.
    [SqliteFunction(Name = "rowversion_bytes", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal class RowVersionFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            byte[] bytes = BitConverter.GetBytes(Convert.ToInt64(args[0]));
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }
    }
}
