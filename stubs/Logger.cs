// Stand-in for the Logger library: the log interface that callers hand in, and a plain console log.
using System;

namespace Logger
{
    public interface ILog
    {
        void Error(string message, Exception exception, string source);
    }

    public class ConsoleLog : ILog
    {
        public void Error(string message, Exception exception, string source)
        {
            Console.WriteLine($"ERROR {source}: {message}: {exception.Message}");
        }
    }
}
