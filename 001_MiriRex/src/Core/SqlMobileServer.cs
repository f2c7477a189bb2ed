/*
 * Maps each database name to a SQL Server Compact file, name.sdf, in one folder and creates that
 * file on first connection. A Connection wraps one SqlCeConnection that opens when a command is
 * built, so a connection closed to free its file reopens on its next command. All three execute
 * methods turn failures into SqlCommandException with the SQL text. A Reader from ExecuteReader
 * stays open until its caller closes it.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;
using LorleRen.MiriRex.MvInterface.Database;

namespace LorleRen.MiriRex.Core
{
    /// <summary>
    /// SQL Server Mobile databases: one .sdf file per database name in the database folder.
    /// Connect creates a missing database; a closed connection opens again on its next use.
    /// </summary>
    public class SqlMobileServer : AbstractServer
    {
        public class Reader : AbstractServer.Reader
        {
            SqlCeDataReader sqlReader;

            public Reader(SqlCeDataReader reader)
            {
                sqlReader = reader;
            }

            public override bool Read()
            {
                return sqlReader.Read();
            }

            public override void Close()
            {
                sqlReader.Close();
            }

            public override int FieldCount
            {
                get { return sqlReader.FieldCount; }
            }

            public override object this[int fieldIndex]
            {
                get { return sqlReader[fieldIndex]; }
            }

            public override object this[string fieldName]
            {
                get { return sqlReader[fieldName]; }
            }

            public override bool EOF
            {
                get { throw new System.Exception("The method or operation is not implemented."); }
            }
        }

        public class Connection : AbstractServer.Connection
        {
            SqlCeConnection sqlCeConnection;

            public Connection(string fileName)
            {
                sqlCeConnection = new SqlCeConnection("Data Source=" + fileName);
            }

            /// <summary>
            /// Opens on demand: a new Connection starts closed, and one closed by Close or
            /// CopyDatabase opens again here.
            /// </summary>
            public SqlCeConnection SqlCeConnection
            {
                get
                {
                    if (sqlCeConnection.State == System.Data.ConnectionState.Closed)
                        sqlCeConnection.Open();
                    return sqlCeConnection;
                }
            }

            /// <summary>
            /// Each command is built through the SqlCeConnection property, so building a command is
            /// what reopens a closed connection.
            /// </summary>
            public override SqlCeCommand NewCommand(string sqlString)
            {
                return new SqlCeCommand(sqlString, SqlCeConnection);
            }

            /// <summary>
            /// The command is not disposed here and the data reader keeps the connection busy until
            /// the caller calls Reader.Close. Any failure, including one while opening, arrives as
            /// SqlCommandException.
            /// </summary>
            public override IDataReader ExecuteReader(string commandText)
            {
                try
                {
                    return new Reader(NewCommand(commandText).ExecuteReader());
                }
                catch (Exception e)
                {
                    throw new SqlCommandException(commandText, e);
                }
            }

            public override void ExecuteNonQuery(string commandText)
            {
                try
                {
                    // The command is disposed once it has run.
                    using (SqlCeCommand command = NewCommand(commandText))
                        command.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    throw new SqlCommandException(commandText, e);
                }
            }

            /// <summary>
            /// Returns the first column of the first row, as SqlCeCommand.ExecuteScalar does.
            /// </summary>
            public override object ExecuteScalar(string commandText)
            {
                try
                {
                    using (SqlCeCommand command = NewCommand(commandText))
                        return command.ExecuteScalar();
                }
                catch (Exception e)
                {
                    throw new SqlCommandException(commandText, e);
                }
            }

            public override void Close()
            {
                sqlCeConnection.Close();
            }
        }

        string dbPath;

        /// <summary>
        /// Backslashes become this system's separator, and the folder is created unless it exists,
        /// so later file calls find it.
        /// </summary>
        public SqlMobileServer(string dbPath)
        {
            this.dbPath = dbPath.Replace('\\', Path.DirectorySeparatorChar);
            Directory.CreateDirectory(this.dbPath);
        }

        /// <summary>
        /// Example: the database name main maps to dbPath/main.sdf.
        /// </summary>
        string FileName(string databaseName)
        {
            return Path.Combine(dbPath, databaseName + ".sdf");
        }

        /// <summary>
        /// The file is created first if it is missing. The connection itself does not open until
        /// its first command.
        /// </summary>
        protected override AbstractServer.Connection CreateNewConnection(string databaseName, string userName, string password)
        {
            CreateNewDatabase(databaseName, userName, password);
            return new Connection(FileName(databaseName));
        }

        protected override void CreateNewDatabase(string databaseName, string userName, string password)
        {
            // CreateDatabase runs only when no file of that name exists, so an existing database
            // is kept.
            if (!IsDatabaseExists(databaseName))
                using (SqlCeEngine engine = new SqlCeEngine("Data Source=" + FileName(databaseName)))
                    engine.CreateDatabase();
        }

        public override bool IsDatabaseExists(string databaseName)
        {
            return File.Exists(FileName(databaseName));
        }

        public override void DropDatabase(string databaseName)
        {
            // The open connection holds the file, so it is closed before the delete.
            if (connections.ContainsKey(databaseName))
                connections[databaseName].Close();
            File.Delete(FileName(databaseName));
        }

        public override void MoveDatabase(string db1, string db2)
        {
            // Copying with overwrite and then dropping the source means the target replaces any
            // database of that name.
            CopyDatabase(db1, db2);
            DropDatabase(db1);
        }

        public override void CopyDatabase(string db1, string db2)
        {
            // Both connections are closed so neither file is held during the copy.
            if (connections.ContainsKey(db1))
                connections[db1].Close();
            if (connections.ContainsKey(db2))
                connections[db2].Close();
            File.Copy(FileName(db1), FileName(db2), true);
        }

        public override void DeleteBackups()
        {
            // Only .bak files directly in the database folder are removed; subfolders are not
            // searched.
            foreach (string name in Directory.GetFiles(dbPath, "*.bak"))
                File.Delete(name);
        }
    }
}
