/*
 * Raised when an SQL script fails; it always carries the same message and exposes the script name
 * and error file as public fields.
 */
using System;

namespace LorleRen.MiriRex.MvInterface.Database
{
    public class ScriptException : Exception
    {
        public string scriptName;
        public string errorFile;

        public ScriptException(string scriptName, string errorFile) : base("Error when executing SQL script")
        {
            this.scriptName = scriptName;
            this.errorFile = errorFile;
        }
    }
}
