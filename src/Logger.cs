/*
 * Static logger holding a shared queue of strings and a one-value log level enum.
 */
using System.Collections.Generic;

public static class Logger
{
    public enum LogLevel
    {
        CriticalOnly,
    }

    public static Queue<string> queuedLogs = new Queue<string>();

    public static void SetLogFile()
    {

    }

    public static void Log()
    {

    }
}
