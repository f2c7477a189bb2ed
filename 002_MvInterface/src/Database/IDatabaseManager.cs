/*
 * Contract for managing several named databases: connect to, create, disconnect, copy, move and
 * drop them, and reach open connections by database name through the indexer or GetConnections.
 * Connect has one overload that takes a user name and password and one that takes only the
 * database name.
 */
using System.Collections.Generic;

namespace LorleRen.MiriRex.MvInterface.Database
{
    public interface IDatabaseManager
    {
        IConnection this[string databaseName]
        {
            get;
        }

        IConnection Connect(string databaseName, string userName, string password);

        IConnection Connect(string databaseName);

        IConnection CreateDatabase(string databaseName);

        void Disconnect(string databaseName);

        void DisconnectAll();

        void ReconnectAll();

        Dictionary<string, IConnection> GetConnections();

        bool IsDatabaseExists(string databaseName);

        void MoveDatabase(string db1, string db2);

        void CopyDatabase(string db1, string db2);

        void DropDatabase(string databaseName);

        void DeleteBackups();
    }
}
