/*
 * The message is a fixed prefix, a line break, then the failing command text; the cause is kept as
 * the inner exception.
 */
using System;

namespace LorleRen.MiriRex.MvInterface.Database
{
    public class SqlCommandException : Exception
    {
        public SqlCommandException(string commandText, Exception innerException) : 
            base("Error when executing SQL command:\n" + commandText, innerException) { }
    }
}
