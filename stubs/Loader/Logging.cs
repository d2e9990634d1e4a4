// Stand-in for the BepInEx mod loader's logging (BepInEx.Logging): plain working replacement.
// Every line goes to Logger.Lines and, while Logger.WriteToConsole is on, to the console.
using System;
using System.Collections.Generic;

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel
    {
        None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32,
        All = Fatal | Error | Warning | Message | Info | Debug
    }

    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void Log(LogLevel level, object data) => Logger.Write(level, SourceName, data);
        public void LogFatal(object data) => Log(LogLevel.Fatal, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogMessage(object data) => Log(LogLevel.Message, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
    }

    public static class Logger
    {
        /// <summary>Stub-only: every line logged so far, as "[Level:Source] text".</summary>
        public static readonly List<string> Lines = new List<string>();

        /// <summary>Stub-only: whether lines are also written to the console.</summary>
        public static bool WriteToConsole { get; set; } = true;

        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);

        internal static void Write(LogLevel level, string source, object data)
        {
            string line = $"[{level,-7}:{source,10}] {data}";
            lock (Lines) Lines.Add(line);
            if (WriteToConsole) System.Console.WriteLine(line);
        }
    }
}
