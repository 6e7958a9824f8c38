using System;
using System.IO;
using Beldeno.Tools;
using log4net.Core;
using log4net.Layout;
using Xunit;

namespace Configurator.Tests
{
  public class FilterConsoleAppenderTests
  {
    private static string Log(string allowedSenders, params string[] loggers)
    {
      var appender = new FilterConsoleAppender { Layout = new PatternLayout("%logger:%message;"), AllowedSenders = allowedSenders };
      appender.ActivateOptions();
      var old = Console.Out;
      var output = new StringWriter();
      Console.SetOut(output);
      try
      {
        foreach (var logger in loggers)
          appender.DoAppend(new LoggingEvent(typeof(FilterConsoleAppenderTests), null, logger, Level.Info, "m", null));
      }
      finally { Console.SetOut(old); }
      return output.ToString();
    }

    [Fact]
    public void OnlyAllowedLoggersReachTheConsole()
    {
      Assert.Equal("Rotor:m;", Log(" rotor ;Other", "Rotor", "DataPacker"));
    }

    [Fact]
    public void AllLetsEveryLoggerThrough()
    {
      Assert.Equal("Rotor:m;DataPacker:m;", Log("all", "Rotor", "DataPacker"));
    }
  }
}
