/*
 * Defines the log levels and a logger contract that records either a message or an exception at a
 * chosen level.
 */
using System;

namespace LorleRen.MiriRex.MvInterface
{
    public enum LogLevel
    {
        /// <summary>
        /// Several names share one value: DEBUG, Debug and TRACE are all 0, and Error and NOK both
        /// equal ERROR, which is 4.
        /// </summary>
        TRACE = 0,
        DEBUG = TRACE,
        Debug = TRACE,
        INFO = 1,
        Info = INFO,
        WARNING = 2,
        Medium = 3,
        ERROR = 4,
        Error = ERROR,
        NOK = ERROR,
        Exception = 5,
        CriticalError = 6
    }

    public interface ILogger
    {
        void Add(string message, LogLevel level);

        void Add(Exception exception, LogLevel level);
    }
}
