/*
 * Routes Velopack log messages to Program.FileLog, passing on only the message text.
 */
using System;
using Velopack.Logging;

namespace Typer
{
  class FileLogger : IVelopackLogger
  {
    public void Log(VelopackLogLevel logLevel, string message, Exception exception)
      => Program.FileLog(message);
  }
}
