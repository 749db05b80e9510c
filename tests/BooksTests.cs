namespace Tests
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Text;
  using ICSharpCode.SharpZipLib.Zip;
  using PhotoLibrary;
  using Xunit;



  public class BooksTests
  {
    // The entries of a small EPUB, in archive order.
    static readonly Dictionary<string, byte[]> Entries = new Dictionary<string, byte[]>
    {
      { "mimetype", Encoding.ASCII.GetBytes( "application/epub+zip" ) },
      { "META-INF/container.xml", Encoding.UTF8.GetBytes( "<container><rootfiles><rootfile full-path=\"OEBPS/content.opf\"/></rootfiles></container>" ) },
      { "OEBPS/content.opf", Encoding.UTF8.GetBytes( "<package><metadata><title>Novel</title></metadata></package>" ) },
      { "OEBPS/empty.css", new byte[0] },
    };



    [Fact]
    public void OpenTakesPdfAndEpub()
    {
      string dir = Path.Combine( Path.GetTempPath(), "books-" + Guid.NewGuid().ToString( "N" ) );
      Directory.CreateDirectory( dir );
      string pdf = Path.Combine( dir, "Guide.pdf" ), epub = Path.Combine( dir, "Novel.epub" ), txt = Path.Combine( dir, "Notes.txt" );
      File.WriteAllText( pdf, "%PDF-1.4\n%%EOF\n" );
      File.WriteAllText( txt, "notes" );
      // Entries are written in the dictionary's order, the same order the second test asserts for
      // the archive. Mimetype comes first, as EPUB expects.
      using ( var zip = new ZipOutputStream( File.Create( epub ) ) )
        foreach ( KeyValuePair<string, byte[]> entry in Entries )
        {
          zip.PutNextEntry( new ZipEntry( entry.Key ) );
          zip.Write( entry.Value, 0, entry.Value.Length );
        }

      BookFile book = BookFile.Open( pdf );
      Assert.Equal( AvailabilityState.Option1, book.Format );
      Assert.Equal( "Guide", book.Name );
      Assert.Equal( "Guide.pdf", book.FileName );
      // The files have bytes, yet FileSize stays 0: Open does not record the size.
      Assert.Equal( 0L, book.FileSize );
      // The device path is a new GUID with the original extension, not the file name.
      Assert.Matches( "^/Books/Purchases/[0-9a-f-]{36}\\.pdf$", book.Path );
      Assert.True( book.NeedsSave );
      // Only the EPUB gets a content stream here, and it is a MemoryStream.
      Assert.Null( book.ContentStream );

      book = BookFile.Open( epub );
      Assert.Equal( AvailabilityState.Option2, book.Format );
      Assert.Equal( "Novel", book.Name );
      Assert.Equal( 0L, book.FileSize );
      Assert.Matches( "^/Books/Purchases/[0-9a-f-]{36}\\.epub$", book.Path );
      Assert.IsType<MemoryStream>( book.ContentStream );

      // Any other extension gives null rather than an exception.
      Assert.Null( BookFile.Open( txt ) );
    }



    [Fact]
    public void ZipStreamOfABookIsAStoredZipOfItsEntries()
    {
      // No such file exists here; Open works from the name alone.
      BookFile book = BookFile.Open( "Novel.epub" );
      // The reader gets book.Path, "/" and the entry name. The Substring strips that prefix, and
      // offset and length slice the entry's bytes.
      book.ContentReader = ( path, offset, length ) => Entries[path.Substring( book.Path.Length + 1 )].Skip( (int)offset ).Take( (int)length ).ToArray();
      // Built from the entry sizes only. The data arrives through ContentReader while the stream
      // is read.
      var stream = new ZipStream( Entries.ToDictionary( e => e.Key, e => (uint)e.Value.Length ), 0 );
      book.ContentStream = stream;

      var bytes = new MemoryStream();
      book.ContentStream.CopyTo( bytes );
      // The length is known before any read and matches the bytes produced.
      Assert.Equal( stream.Length, bytes.Length );
      using ( var zip = new ZipFile( bytes ) )
      {
        Assert.True( zip.TestArchive( true ) );      // headers and CRCs agree with the data
        Assert.Equal( Entries.Keys, zip.Cast<ZipEntry>().Select( e => e.Name ) );
        foreach ( ZipEntry entry in zip )
        {
          var content = new MemoryStream();
          zip.GetInputStream( entry ).CopyTo( content );
          Assert.Equal( CompressionMethod.Stored, entry.CompressionMethod );
          Assert.Equal( Entries[entry.Name], content.ToArray() );
        }
      }

      // A replaced stream no longer reads through the book.
      book.ContentStream = null;
      // Rewound so the exception comes from the detached reader, not from reaching the end.
      stream.Position = 0;
      Assert.Throws<IOException>( () => stream.CopyTo( Stream.Null ) );
    }



    [Fact]
    public void PageCacheFindsBooksByPathIgnoringCase()
    {
      var cache = new PageCache( "udid" );
      cache.AddItem( new BookFile( "Guide", "0123abcd", false, "/Books/Purchases/Guide.pdf", 15L, null, new Dictionary<object, object> { { "Path", "Guide.pdf" } } ) );
      cache.AddItem( BookFile.Open( "Novel.epub" ) );

      // FindItem returns null when no item matches.
      Assert.Equal( "Guide", cache.FindItem( item => item.Path.Equals( "/Books/Purchases/GUIDE.pdf", StringComparison.OrdinalIgnoreCase ) ).Name );
      Assert.Null( cache.FindItem( item => item.Path.Equals( "/Books/Purchases/Other.pdf", StringComparison.OrdinalIgnoreCase ) ) );
    }
  }
}
