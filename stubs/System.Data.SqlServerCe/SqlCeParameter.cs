// Stand-in for System.Data.SqlServerCe.SqlCeParameter and its collection: a named value bound to a SQLite parameter.
using System.Collections.Generic;

namespace System.Data.SqlServerCe
{
    public class SqlCeParameter
    {
        /// <summary>
        /// dbType and size are dropped in this stub, unlike SqlServerCe, which stores them on the
        /// parameter.
        /// </summary>
        public SqlCeParameter(string parameterName, SqlDbType dbType)
        {
            ParameterName = parameterName;
        }

        public SqlCeParameter(string parameterName, SqlDbType dbType, int size)
            : this(parameterName, dbType)
        {
        }

        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public class SqlCeParameterCollection
    {
        private readonly List<SqlCeParameter> items = new List<SqlCeParameter>();

        public SqlCeParameter Add(SqlCeParameter value)
        {
            items.Add(value);
            return value;
        }

        public SqlCeParameter this[int index]
        {
            get { return items[index]; }
        }

        internal IEnumerable<SqlCeParameter> Items
        {
            get { return items; }
        }
    }
}
