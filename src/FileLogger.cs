using System;
using Microsoft.Extensions.Logging;

namespace Typer
{
  class FileLogger : ILogger
  {
    public IDisposable BeginScope<TState>(TState state) => null;
    public bool IsEnabled(LogLevel logLevel) => true;
    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
      => Program.FileLog(formatter(state, exception));
  }
}
