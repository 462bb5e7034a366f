using System;
using System.Diagnostics;
using Microsoft.Extensions.Logging;

namespace Intel.Cst.Client
{
    /// <summary>
    /// The client's only log sink: each line goes to System.Diagnostics.Trace, stamped as the
    /// program stamps its own lines. A line that can no longer be written, as when a finalizer
    /// logs after the console was closed at exit, is dropped, so logging never ends the process.
    /// </summary>
    internal class CstClientLoggerProvider : ILoggerProvider
    {
        public ILogger CreateLogger(string categoryName)
        {
            return new CstClientLogger();
        }

        public void Dispose()
        {
        }

        private class CstClientLogger : ILogger
        {
            public IDisposable BeginScope<TState>(TState state)
            {
                return null;
            }

            public bool IsEnabled(LogLevel logLevel)
            {
                return logLevel != LogLevel.None;
            }

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                try
                {
                    Trace.WriteLine(DateTime.Now.ToString() + "," + logLevel + "," + formatter(state, exception));
                }
                catch (NotSupportedException)
                {
                }
            }
        }
    }
}
