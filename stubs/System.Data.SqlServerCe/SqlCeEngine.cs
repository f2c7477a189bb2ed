// Stand-in for System.Data.SqlServerCe.SqlCeEngine: creates an empty database file (here a SQLite file).
using System.IO;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Makes the empty file by opening and then closing a SQLite connection; an existing file
    /// throws.
    /// </summary>
    public class SqlCeEngine : IDisposable
    {
        private readonly string connectionString;

        public SqlCeEngine(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public void CreateDatabase()
        {
            string file = SqlCeConnection.DataSourceOf(connectionString);
            if (File.Exists(file))
                throw new IOException("The database file already exists: " + file);
            SqlCeConnection connection = new SqlCeConnection(connectionString);
            connection.Open();
            connection.Close();
        }

        public void Dispose()
        {
        }
    }
}
