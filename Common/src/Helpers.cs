namespace Common.WinInterop.Helpers
{
  using System.IO;



  public static class StreamHelper
  {
    /// <summary>
    /// Copies the rest of <paramref name="source"/> to <paramref name="destination"/>; returns the byte count.
    /// </summary>
    public static long Copy( Stream source, Stream destination, int bufferSize )
    {
      byte[] buffer = new byte[ bufferSize ];
      long total = 0;
      int read;
      while ( ( read = source.Read( buffer, 0, buffer.Length ) ) > 0 )
      {
        destination.Write( buffer, 0, read );
        total += read;
      }
      return total;
    }   // Copy
  }   // class StreamHelper



  public static class TempDirHelper
  {
    /// <summary>
    /// The folder for temporary files: the user's temp folder.
    /// </summary>
    public static string TempDirectoryPath
    {
      get { return Path.GetTempPath(); }
    }   // TempDirectoryPath
  }   // class TempDirHelper
}   // namespace Common.WinInterop.Helpers
