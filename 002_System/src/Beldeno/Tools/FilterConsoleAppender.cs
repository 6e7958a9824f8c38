/*
 * Writes log4net events to the console, optionally only those from listed loggers: setting
 * AllowedSenders builds the lowercase name list that Append checks for each event.
 */
using System;
using System.Linq;
using log4net.Appender;
using log4net.Core;

namespace Beldeno.Tools
{
  public class FilterConsoleAppender : AppenderSkeleton
  {
    private string _allowedSenders;
    private string[] _allowedSendersMas;

    public string AllowedSenders
    {
      get { return _allowedSenders; }
      set
      {
        _allowedSenders = value;
        // Null, empty or "all" in any case clears the list, letting every event through.
        if (string.IsNullOrEmpty(_allowedSenders) || _allowedSenders.ToLower() == "all")
          _allowedSendersMas = null;
        else
          _allowedSendersMas = _allowedSenders.Split(';').Where(c => !string.IsNullOrEmpty(c)).Select(c => c.ToLower().Trim()).ToArray();
      }
    }

    protected override void Append(LoggingEvent loggingEvent)
    {
      // Matches whole lowercase logger names, so "Beldeno.Db" passes for the entry " beldeno.db".
      if(_allowedSendersMas != null && !_allowedSendersMas.Contains(loggingEvent.LoggerName.ToLower()))
        return;

      Console.Write(RenderLoggingEvent(loggingEvent));
      var exStr = loggingEvent.GetExceptionString();
      if (!string.IsNullOrEmpty(exStr))
        Console.WriteLine(exStr);
    }
  }
}
