// Stand-in for the ESBasic library's loggers.
using System;
using System.IO;

namespace ESBasic.Loggers
{
    public enum ErrorLevel
    {
        Standard,
        High
    }

    public interface IAgileLogger
    {
        void Log(Exception ex, string location, ErrorLevel level);

        void Log(string errorType, string msg, string location, ErrorLevel level);

        void LogWithTime(string msg);
    }

    public class EmptyAgileLogger : IAgileLogger
    {
        public void Log(Exception ex, string location, ErrorLevel level)
        {
        }

        public void Log(string errorType, string msg, string location, ErrorLevel level)
        {
        }

        public void LogWithTime(string msg)
        {
        }
    }

    /// <summary>
    /// Appends each entry, with the time, to a text file.
    /// </summary>
    public class FileAgileLogger : IAgileLogger
    {
        private readonly string filePath;

        public FileAgileLogger(string filePath)
        {
            this.filePath = filePath;
        }

        public void Log(Exception ex, string location, ErrorLevel level)
        {
            this.LogWithTime(level + " " + location + ": " + ex);
        }

        public void Log(string errorType, string msg, string location, ErrorLevel level)
        {
            this.LogWithTime(level + " " + location + ": " + errorType + " " + msg);
        }

        public void LogWithTime(string msg)
        {
            lock (this)
            {
                File.AppendAllText(this.filePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + msg + Environment.NewLine);
            }
        }
    }
}
