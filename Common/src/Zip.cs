namespace Common.WinInterop.Compression.Zip
{
  using System;
  using System.IO;



  /// <summary>
  /// A zip archive read from a stream; hands the work on to SharpZipLib.
  /// </summary>
  public class ZipFile : IDisposable
  {
    private readonly ICSharpCode.SharpZipLib.Zip.ZipFile zip;



    public ZipFile( Stream stream )
    {
      zip = new ICSharpCode.SharpZipLib.Zip.ZipFile( stream );
    }   // ZipFile



    public long Count
    {
      get { return zip.Count; }
    }   // Count



    public bool IsStreamOwner
    {
      get { return zip.IsStreamOwner; }
      set { zip.IsStreamOwner = value; }
    }   // IsStreamOwner



    public ZipEntry this[ int index ]
    {
      get { return new ZipEntry( zip[ index ] ); }
    }   // this[]



    public Stream GetInputStream( ZipEntry entry )
    {
      return zip.GetInputStream( entry.Entry );
    }   // GetInputStream



    public void Dispose()
    {
      ( (IDisposable)zip ).Dispose();
    }   // Dispose
  }   // class ZipFile



  public class ZipEntry
  {
    internal ZipEntry( ICSharpCode.SharpZipLib.Zip.ZipEntry entry )
    {
      Entry = entry;
    }   // ZipEntry



    internal ICSharpCode.SharpZipLib.Zip.ZipEntry Entry { get; private set; }

    public bool IsFile { get { return Entry.IsFile; } }

    public string Name { get { return Entry.Name; } }

    public long Size { get { return Entry.Size; } }
  }   // class ZipEntry
}   // namespace Common.WinInterop.Compression.Zip



namespace Common.WinInterop.Compression.Zip.Compression.Streams
{
  using System.IO;



  /// <summary>
  /// Inflates zlib (RFC 1950) data; SharpZipLib does the work.
  /// </summary>
  public class InflaterInputStream : ICSharpCode.SharpZipLib.Zip.Compression.Streams.InflaterInputStream
  {
    public InflaterInputStream( Stream baseInputStream )
      : base( baseInputStream )
    { }
  }   // class InflaterInputStream



  /// <summary>
  /// Deflates to zlib (RFC 1950) data, finishing on dispose; SharpZipLib does the work.
  /// </summary>
  public class DeflaterOutputStream : ICSharpCode.SharpZipLib.Zip.Compression.Streams.DeflaterOutputStream
  {
    public DeflaterOutputStream( Stream baseOutputStream )
      : base( baseOutputStream )
    { }
  }   // class DeflaterOutputStream
}   // namespace Common.WinInterop.Compression.Zip.Compression.Streams
