/*
 * Manages database connections for one server, caching one connection per database name in the
 * connections dictionary. The three-argument Connect stores the user name and password, and later
 * Connect and CreateDatabase calls reuse those stored credentials, so it has to run first when
 * credentials matter. Subclasses supply connection creation, database creation and the
 * database-level operations. The nested Connection adds ExecuteScript, which splits a SQL script
 * file into statements and runs each one through the subclass's ExecuteNonQuery. ReconnectAll also
 * refreshes the global state's connection for its current database.
 */
using System;
using System.Collections.Generic;
using LorleRen.MiriRex.MvInterface.Database;

namespace LorleRen.MiriRex.Core
{
   
	public abstract class AbstractServer : IDatabaseManager
	{
        /// <summary>
        /// Base for one open database; subclasses implement the execute methods, and ExecuteScript
        /// builds on ExecuteNonQuery.
        /// </summary>
        public abstract class Connection : IConnection
        {
            public abstract IDataReader ExecuteReader(string sqlCommand);
            public abstract void ExecuteNonQuery(string sqlCommand);
            public abstract object ExecuteScalar(string sqlCommand);
            public abstract System.Data.SqlServerCe.SqlCeCommand  NewCommand(string sqlString);
            public abstract void Close();            
      

            /// <summary>
            /// A failed statement does not stop the script: the remaining statements still run, and
            /// a ScriptException naming both files is thrown only after the whole file has been
            /// read.
            /// </summary>
            public void ExecuteScript(string fileName)
            {
                // Error messages collect next to the script, so "setup.sql" reports into
                // "setup.sql.errors".
                string errFilename = fileName + ".errors";
                System.IO.StreamReader sr = System.IO.File.OpenText(fileName);
                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                // Clears errors from a previous run so that the check after the loop reflects only
                // this run; File.Delete does not throw when the file is absent.
                System.IO.File.Delete(errFilename);
                // The loop keeps going after the last line while a statement is still buffered, so
                // the final statement is flushed.
                while (!sr.EndOfStream || sb.Length >0)
                {
                    // Past the end of the file an empty line is fed in, which adds nothing but
                    // lets the end-of-file flush run.
                    string curLine =sr.EndOfStream? "" :  sr.ReadLine();
                    
                    // Upper-casing and trimming spaces are only for keyword detection; the
                    // original line is what gets buffered.
                    string curLineProcessed = curLine.ToUpper().TrimStart(' ');
                    // A statement starts only at a line whose first word is CREATE, INSERT, UPDATE
                    // or DELETE followed by a space; any other line, such as a SELECT or a
                    // tab-indented line, continues the current statement.
                    bool cmdStart = curLineProcessed.StartsWith("CREATE ") || curLineProcessed.StartsWith("INSERT ") || curLineProcessed.StartsWith("UPDATE ") || curLineProcessed.StartsWith("DELETE ");
                    if (!cmdStart)
                    {
                        // Blank lines are dropped.
                        if (curLine.Length > 0)
                        {
                            sb.Append(curLine);
                            sb.Append("\r\n");

                        }
                    }
                    if (sb.Length> 0)
                    {

                        // The buffer is sent when a new statement begins or the file is exhausted.
                        // For example, lines "CREATE TABLE t (", "a int)" and "INSERT INTO t
                        // VALUES (1)" run as two statements: the first is sent when the INSERT
                        // line is read, and the second after the end of the file.
                        if (cmdStart || sr.EndOfStream)
                        {
                            try
                            {
                                ExecuteNonQuery(sb.ToString());
                            }
                            catch (MvInterface.Database.SqlCommandException e)
                            {
                                (Program.globalState.Logger as Core.Config.Logger).AddException(e);
                                // Only SqlCommandException is caught; each such failure is logged,
                                // and appending its message also creates the error file.
                                System.IO.File.AppendAllText(errFilename, e.Message + "\r\n");
                            }
                            // Setting the length to zero empties the builder for the next
                            // statement.
                            sb.Length = 0;
                        }
                    }

                    // The keyword line is buffered only after the previous statement was sent, so
                    // it opens the new statement.
                    if (cmdStart) { sb.Append(curLine); sb.Append("\r\n"); }
                }
                sr.Close();
                // The error file exists only if at least one statement failed in this run.
                if (System.IO.File.Exists(errFilename))
                {
                    throw new ScriptException(fileName,errFilename);
                }

            }

            #region IConnection Members

            public void Insert()
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void Update()
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void Delete(string table, string keyValue)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public void Read(string table)
            {
                throw new Exception("The method or operation is not implemented.");
            }            
            #endregion
        }

        public abstract class Reader : IDataReader
        {
            public abstract bool Read();
            public abstract bool EOF{get;}
        	public abstract object    this[int  fieldIndex]{get;}
            public abstract object    this[string fieldName]{get;}
            public abstract int FieldCount{get;}
            public abstract void Close();
            

            public virtual string[] FieldNames
            {
                get { throw new Exception("The method or operation is not implemented."); }
            }

        }
   
		/// <summary>
		/// Looks up a connection by the database name given to Connect; an unknown name raises
		/// KeyNotFoundException from the dictionary.
		/// </summary>
		public IConnection this[string connStr]
		{
			get { return connections[connStr]; }
		}
		
		public IConnection Connect(string databaseName, string userName, string password)
		{
			// Credentials are kept for later Connect(databaseName) and CreateDatabase calls.
			this.userName = userName; this.password = password;
			return Connect(databaseName);
		}

        protected abstract Connection CreateNewConnection(string databaseName, string userName, string password);
		protected abstract void CreateNewDatabase(string databaseName, string userName, string password);

        public abstract bool IsDatabaseExists(string databaseName);
		
		public IConnection Connect(string databaseName)
		{
            // A cached non-null connection is returned as is, so repeated calls share one object.
            if (connections.ContainsKey(databaseName) && connections[databaseName]!=null) return connections[databaseName];
            Connection newConnection=CreateNewConnection(databaseName, userName, password);
            // A key that exists with a null value is overwritten with the new connection.
            if (connections.ContainsKey(databaseName)) connections[databaseName] = newConnection;
            else
            {
                // A new name is added only when the subclass produced a connection; otherwise
                // ServerException is thrown.
                if (newConnection == null) throw new MvInterface.Database.ServerException("Can't connect.");
                connections.Add(databaseName, newConnection);
            }
            return newConnection;
		}
		
		public IConnection CreateDatabase(string databaseName)
		{
			// Uses the credentials stored by the last three-argument Connect, then connects
			// through the cache.
			CreateNewDatabase(databaseName, userName, password);
			
			return Connect(databaseName);
		}

        /// <summary>
        /// Returns a copy of connection dictionary
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, IConnection> GetConnections()
        {

            // The copy holds the same connection objects. Adding or removing entries in it leaves
            // the manager untouched, but closing a connection from it closes the shared one.
            Dictionary<string, IConnection> copy = new Dictionary<string, IConnection>();
           foreach(string cKey in connections.Keys)
           {
               copy.Add(cKey, connections[cKey]);
           }
           return copy;
        }


		public void Disconnect(string databaseName)
		{
			// Closes the connection but keeps its entry in the dictionary; an unknown name raises
			// KeyNotFoundException.
			connections[databaseName].Close();
		}

        public void DisconnectAll()
        {
            // Keys are copied first so that the closing loop does not enumerate the live Keys
            // collection, which would throw if the dictionary changed during a Close call.
            List<string> closeKeys = new List<string>();
            foreach(string key in connections.Keys)
            {
                closeKeys.Add(key);
            }
            foreach (string key in closeKeys)
            {
                connections[key].Close();
            }
        }

        public void ReconnectAll()
        {
            // Keys are copied for the same reason, since Connect can assign into the dictionary.
            List<string> keys = new List<string>();
            foreach (string key in connections.Keys)
            {
                keys.Add(key);
            }
            foreach (string key in keys)
            {
                Connect(key);
            }

            // Points the global state's shared connection at the connection for its current
            // database name.
            Program.globalState.connection = Connect(Program.globalState.dbName);
        }

        public abstract void MoveDatabase(string db1,string db2);
        public abstract void CopyDatabase(string db1, string db2);
        public abstract void DropDatabase(string databaseName);
        public abstract void DeleteBackups();

        /// <summary>
        /// Keyed by database name; values come from CreateNewConnection.
        /// </summary>
        public Dictionary<string, Connection> connections = new Dictionary<string,Connection>();
		protected string userName;
		private string password;
    }
}
