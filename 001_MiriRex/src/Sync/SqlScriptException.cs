/*
 * An exception with a fixed message about SQL script execution that carries a script name and an
 * error file name.
 */
using System;

namespace LorleRen.MiriRex.Sync
{
    internal class SqlScriptException : Exception
    {
        public string scriptName;
        public string errorFile;
        public SqlScriptException(string scriptName, string errorFile)
            : base("Error when executing SQL script")
        {
            this.scriptName = scriptName;
            this.errorFile = errorFile;
        }
    }
}
