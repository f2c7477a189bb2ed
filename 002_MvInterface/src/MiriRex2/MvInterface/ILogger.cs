using System;

namespace LorleRen.MiriRex.MvInterface
{
    public enum LogLevel
    {
        TRACE = 0,
        INFO = 1,
        WARNING = 2,
        ERROR = 4
    }

    public interface ILogger
    {
        void Add(string message, LogLevel level);

        void Add(Exception exception, LogLevel level);
    }
}
