namespace Common.Core.Logging
{
  using System;
  using System.Diagnostics;



  public enum LogMessageLevel
  {
    Debug,
    Info,
  }   // enum LogMessageLevel



  /// <summary>
  /// Writes log messages to the trace listeners; debug messages only in debug builds.
  /// </summary>
  public static class Logger
  {
    public static void Log( string message, LogMessageLevel level )
    {
      Trace.WriteLine( string.Format( "{0:u} [{1}] {2}", DateTime.Now, level, message ) );
    }   // Log



    [Conditional( "DEBUG" )]
    public static void DebugLog( string message )
    {
      Log( message, LogMessageLevel.Debug );
    }   // DebugLog
  }   // class Logger
}   // namespace Common.Core.Logging
