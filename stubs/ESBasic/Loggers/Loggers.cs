// Stand-in for the ESBasic library's loggers.
using System;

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
    }

    public class EmptyAgileLogger : IAgileLogger
    {
        public void Log(Exception ex, string location, ErrorLevel level)
        {
        }
    }
}
