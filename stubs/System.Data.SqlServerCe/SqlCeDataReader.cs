// Stand-in for System.Data.SqlServerCe.SqlCeDataReader: reads the rows of a SQLite result.
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Forwards each call to the wrapped SQLite reader; unlike SqlCeDataReader, it has no Dispose.
    /// </summary>
    public class SqlCeDataReader
    {
        private readonly SqliteDataReader reader;

        internal SqlCeDataReader(SqliteDataReader reader)
        {
            this.reader = reader;
        }

        public bool Read()
        {
            return reader.Read();
        }

        public int FieldCount
        {
            get { return reader.FieldCount; }
        }

        public object this[int ordinal]
        {
            get { return reader[ordinal]; }
        }

        public object this[string name]
        {
            get { return reader[name]; }
        }

        public void Close()
        {
            reader.Close();
        }
    }
}
