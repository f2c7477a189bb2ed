/*
 * Exception with a message supplied by the caller, optionally wrapping the exception that caused
 * it.
 */
using System;

namespace LorleRen.MiriRex.MvInterface.Database
{
    public class ServerException : Exception
    {
        public ServerException(string message) : base(message) { }
        public ServerException(string message, Exception innerExcption) : base(message, innerExcption) { }
    }
}
