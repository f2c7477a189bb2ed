/*
 * Adapts a local SQL Server Express instance (.\SQLEXPRESS) to the AbstractServer model. A
 * Connection logs into master with the registry login, creates the database with files under
 * c:\database when its .mdf is absent, and then switches to it with USE. Reader forwards every
 * call to a SqlDataReader. The server-level operations (drop, copy through backup and restore,
 * move as copy then drop, and backup cleanup) each open their own master connection. A database
 * counts as present when its .mdf file exists, not when the catalog lists it.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Data.SqlTypes;
using System.Text;
using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.MvInterface.Database;
using System.IO;


namespace LorleRen.MiriRex.Core
{
  public class SqlServer : AbstractServer
  {
    /// <summary>
    /// Shared instance, so callers need not construct a server themselves.
    /// </summary>
    public static SqlServer Local = new SqlServer();

    public class Reader : AbstractServer.Reader
    {
      SqlDataReader sqlReader;

      public override void Close()
      {
        sqlReader.Close();
      }

      public Reader(SqlDataReader reader)
      {
        sqlReader = reader;
      }

      public override bool Read()
      {
        return sqlReader.Read();
      }

      public override int FieldCount
      {
        get
        {
          return sqlReader.FieldCount;
        }
      }

      public override object this[int fieldIndex]
      {
        get
        {
          return sqlReader[fieldIndex];
        }
      }

      public override object this[string fieldName]
      {
        get
        {
          return sqlReader[fieldName];
        }
      }

      public override bool EOF
      {
        get
        {
          throw new System.Exception("The method or operation is not implemented.");
        }
      }
      /// <summary>
      /// Reads a blob.
      /// </summary>
      /// <param name="ordinal">Index of blob field in result set.</param>
      /// <param name="dataIndex">Index in source.</param>
      /// <param name="buffer">Destination byte array.</param>
      /// <param name="bufferIndex">Index in destination.</param>
      /// <param name="length">Number of bytes to copy.</param>
      /// <returns>Number of bytes copyed.</returns>
      public long GetBytes(int ordinal, long dataIndex, byte[] buffer, int bufferIndex, int length)
      {
        return sqlReader.GetBytes(ordinal, dataIndex, buffer, bufferIndex, length);
      }
    }

    public class Connection : AbstractServer.Connection
    {
      SqlConnection sqlClientConnection;
      public override SqlCeCommand NewCommand(string sqlString)
      { return null; }
      /// <summary>
      /// Opens the connection and makes fileName the current database, creating it first when
      /// needed. Failures in the create path are wrapped in ServerException or SqlCommandException
      /// with the failing SQL text.
      /// </summary>
      public Connection(SqlServer server, string fileName)
      {
        string connStr;
        if (!server.IsDatabaseExists(fileName))
        {
          // The target may not exist yet, so the login goes to master and switches catalogs
          // afterwards.
          connStr = ConnStr("master");
          try {
            sqlClientConnection = new SqlConnection(connStr);
            sqlClientConnection.Open();
          }
          catch (Exception e) {
            throw new LorleRen.MiriRex.MvInterface.Database.ServerException("Can't open database", e);
          }

          SqlCommand com;
          com = sqlClientConnection.CreateCommand();
          // The logical names mobisync_dat and mobisync_log must match the MOVE clauses in
          // CopyDatabase's RESTORE. For example, fileName "Sales" gives [Sales] with files
          // c:\database\Sales.mdf and c:\database\Sales.ldf.
          com.CommandText = string.Format("CREATE DATABASE {0} ON PRIMARY (NAME=mobisync_dat,FILENAME='{1}') log on (name=mobisync_log,Filename='{2}')", QuoteName(fileName), QuoteLiteral(@"c:\database\" + fileName + ".mdf"), QuoteLiteral(@"c:\database\" + fileName + ".ldf"));
          try
          {
            com.ExecuteNonQuery();
          }
          catch (SqlException e)
          {
            throw new LorleRen.MiriRex.MvInterface.Database.SqlCommandException(com.CommandText, e);
          }
          // USE changes the catalog for this open session only; the connection string still names
          // master.
          com.CommandText = string.Format("USE {0}", QuoteName(fileName));
          try
          {
            com.ExecuteNonQuery();
          }
          catch (SqlException e)
          {
            throw new LorleRen.MiriRex.MvInterface.Database.SqlCommandException(com.CommandText, e);
          }
        }
        else
        {
          // Unlike the create branch, a failure to open here surfaces as the client's own
          // exception, not as a ServerException.
          connStr = ConnStr("master");
          sqlClientConnection = new SqlConnection(connStr);
          sqlClientConnection.Open();
          SqlCommand com;
          com = sqlClientConnection.CreateCommand();
          com.CommandText = string.Format("USE {0}", QuoteName(fileName));
          try
          {
            com.ExecuteNonQuery();
          }
          catch (SqlException e)
          {
            throw new LorleRen.MiriRex.MvInterface.Database.SqlCommandException(com.CommandText, e);
          }
        }
      }
      public override LorleRen.MiriRex.MvInterface.Database.IDataReader ExecuteReader(string commandText)
      {
        // Reopens a closed connection before each command, as do ExecuteNonQuery and
        // ExecuteScalar.
        if (sqlClientConnection.State == System.Data.ConnectionState.Closed) {
          sqlClientConnection.Open();
        }
        SqlCommand com;
        com = sqlClientConnection.CreateCommand();
        com.CommandText = commandText;
        // The returned Reader keeps the SqlDataReader open. The caller must close it before the
        // next command on this connection, because the connection string does not enable multiple
        // active result sets.
        return new SqlServer.Reader(com.ExecuteReader());
      }
      public override void ExecuteNonQuery(string commandText)
      {
        if (sqlClientConnection.State == System.Data.ConnectionState.Closed) {
          sqlClientConnection.Open();
        }
        SqlCommand com;
        com = sqlClientConnection.CreateCommand();
        com.CommandText = commandText;
        com.ExecuteNonQuery();
      }
      /// <summary>
      /// Returns column 0 of the first row, or null when there are no rows; a NULL column comes
      /// back as DBNull. The reader is closed before returning, so the connection is free for the
      /// next command. Only errors from starting the reader are wrapped in SqlCommandException.
      /// </summary>
      public override object ExecuteScalar(string commandText)
      {
        if (sqlClientConnection.State == System.Data.ConnectionState.Closed) {
          sqlClientConnection.Open();
        }
        SqlCommand com;
        com = sqlClientConnection.CreateCommand();
        com.CommandText = commandText;
        SqlDataReader reader;
        try
        {
          reader = com.ExecuteReader();
        }
        catch (SqlException e)
        {
          throw new LorleRen.MiriRex.MvInterface.Database.SqlCommandException(com.CommandText, e);
        }
        object value = reader.Read() ? reader[0] : null;
        reader.Close();
        return value;
      }
      public override void Close()
      {
        sqlClientConnection.Close();
      }
    }

    /// <summary>
    /// {0} is the catalog; every shown caller passes "master". Trusted_Connection=false means the
    /// SQL login from ConnStr is used, not the Windows account.
    /// </summary>
    const string connStrSkeleton = "Server=.\\SQLEXPRESS;Initial Catalog={0};Trusted_Connection=false";

    // The administrator's login of this install: the registry items sqlserver.user (by default sa) and sqlserver.password.
    static string ConnStr(string catalog)
    {
      // The builder sets UserID and Password as separate keys, so special characters in them are
      // escaped rather than spliced into the string. A missing password becomes an empty string
      // through Convert.ToString.
      SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(string.Format(connStrSkeleton, catalog));
      builder.UserID = Convert.ToString(Program.globalState.GetRegValue("sqlserver.user", "sa"));
      builder.Password = Convert.ToString(Program.globalState["sqlserver.password"]);
      return builder.ConnectionString;
    }

    /// <summary>
    /// Brackets an identifier and doubles any closing bracket: "my]db" becomes "[my]]db]", and null
    /// becomes "[]".
    /// </summary>
    static string QuoteName(string name)
    {
      return "[" + (name ?? "").Replace("]", "]]") + "]";
    }

    /// <summary>
    /// Only doubles single quotes, so "O'Neil" becomes "O''Neil"; the caller supplies the
    /// surrounding quotes.
    /// </summary>
    static string QuoteLiteral(string value)
    {
      return (value ?? "").Replace("'", "''");
    }

    /// <summary>
    /// userName and password are not used, because the login always comes from ConnStr. Each
    /// creation is logged with the connection's hash code, which tells instances apart in the log.
    /// </summary>
    protected override AbstractServer.Connection CreateNewConnection(string databaseName, string userName, string password)
    {
      SqlServer.Connection connection = new Connection(this, databaseName);
      
      Program.Log.Add("Create connection (SqlServer.CreateNewConnection(); " + 
        databaseName + 
        "): " + connection.GetHashCode(), MvInterface.LogLevel.Error);
      return connection;
    }

    protected override void CreateNewDatabase(string databaseName, string userName, string password)
    { // Should be never used
      throw new System.Exception("The method or operation is not implemented.");
    }

    public override bool IsDatabaseExists(string name)
    {
      // For example, "Sales" is checked as c:\database\Sales.mdf.
      name = @"c:\database\" + name + ".mdf";
      if (File.Exists(name))
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Taking the database offline with ROLLBACK IMMEDIATE ends other sessions first, so the DROP
    /// is not blocked by them. SQL Server leaves the disk files of a database dropped while
    /// offline, so they are deleted explicitly afterwards.
    /// </summary>
    public override void DropDatabase(string fileName)
    {
      string path = @"c:\database\" + fileName;
      string connStr = ConnStr("master");
      SqlConnection con = new SqlConnection(connStr);
      con.Open();

      SqlCommand com = con.CreateCommand();
      com.CommandText = string.Format("ALTER DATABASE {0} SET OFFLINE WITH ROLLBACK IMMEDIATE", QuoteName(fileName));
      com.ExecuteNonQuery();

      com.CommandText = string.Format("DROP DATABASE {0}", QuoteName(fileName));
      com.ExecuteNonQuery();

      File.Delete(path + ".mdf");
      File.Delete(path + ".ldf");
    }

    /// <summary>
    /// If the copy throws, the drop never runs, so the source database survives a failed move.
    /// </summary>
    public override void MoveDatabase(string db1, string db2)
    {
      this.CopyDatabase(db1, db2);
      this.DropDatabase(db1);
    }

    /// <summary>
    /// Backs db1 up to c:\database\&lt;db2&gt;.bak, with INIT overwriting any earlier backup in
    /// that file, then restores it as db2. For example, db1 "A" and db2 "B" give B.bak and then
    /// database [B] with files B.mdf and B.ldf. The .bak file remains until DeleteBackups runs.
    /// </summary>
    public override void CopyDatabase(string db1, string db2)
    {
      string connStr = ConnStr("master");
      SqlConnection con = new SqlConnection(connStr);
      con.Open();

      SqlCommand com = con.CreateCommand();
      com.CommandText = "BACKUP DATABASE " + QuoteName(db1) + @" TO DISK='c:\database\" + QuoteLiteral(db2) + ".bak' WITH INIT";
      com.ExecuteNonQuery();

      // The result of the file list is not read; the next command names the logical files
      // directly.
      com.CommandText = @"RESTORE FILELISTONLY FROM DISK='c:\database\" + QuoteLiteral(db2) + ".bak'";
      com.ExecuteNonQuery();
      com.CommandText = "RESTORE DATABASE " + QuoteName(db2) + @" FROM DISK='c:\database\" + QuoteLiteral(db2) + @".bak' WITH MOVE 'mobisync_dat' TO 'c:\database\" + QuoteLiteral(db2) + @".mdf', MOVE 'mobisync_log' TO 'c:\database\" + QuoteLiteral(db2) + @".ldf'";
      com.ExecuteNonQuery();
    }

    public override void DeleteBackups()
    {
      // Scans only the top level of c:\database. EndsWith is case-sensitive here, so a file ending
      // ".BAK" is kept.
      foreach (string name in Directory.GetFiles(@"c:\database"))
        if (name.EndsWith(".bak"))
          File.Delete(name);
    }
  }
}
