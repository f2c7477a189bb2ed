/*
 * Contract for one database connection: run commands given as text, read rows through this
 * namespace's IDataReader, fetch a single value, and run a script from a file.
 */
using System.Data.Common;

namespace LorleRen.MiriRex.MvInterface.Database
{
    public interface IConnection
    {
        void ExecuteNonQuery(string command);

        IDataReader ExecuteReader(string command);

        void Insert();

        void Update();

        void Delete(string table, string keyValue);

        void Read(string table);

        object ExecuteScalar(string command);

        void ExecuteScript(string fileName);
    }
}
