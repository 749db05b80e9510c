namespace Tests
{
  using System;
  using System.IO;
  using System.Linq;
  using System.Reflection;
  using System.Security.Cryptography;
  using System.Text;
  using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
  using PhotoLibrary;
  using WelteVio.Media;
  using Xunit;



  /// <summary>
  /// The device's binary music database (iTunesDB / iTunesCDB): read by DatabaseHeader2 the way
  /// ReadSyncDatabase reads it, edited by MediaLibraryHelper, written with WriteWithHash and
  /// grouped by Library.
  /// </summary>
  public class MusicDbTests
  {
    /// <summary>
    /// Any non-empty key makes WriteWithHash fill the hash field. The second test recomputes
    /// HMAC-SHA1 under this same key, and an empty key instead sets fileKeyError.
    /// </summary>
    private static readonly byte[] Key = { 0x3F, 0x20, 0x35, 0x18, 0x0D, 0x02, 0x06, 0x12 };



    [Theory]
    [InlineData( false )]
    [InlineData( true )]
    public void BuiltDatabaseIsFiledIntoSectionsAndGroups( bool compressed )
    {
      // A compressed read must yield the CompressedChunk subtype. Otherwise the write below would
      // not deflate the sets again.
      DatabaseHeader2 db = Read( BlankDatabase( compressed ), compressed );
      Assert.Equal( compressed, db is CompressedChunk );
      MediaLibraryHelper.AddTrackToLibrary( db, Item( 11, "Music/F00/a.mp3", TracksSectionType.Audio, "Come Together", "Abbey Road", "The Beatles", "Rock", "Lennon" ) );
      MediaLibraryHelper.AddTrackToLibrary( db, Item( 12, "Music/F00/b.mp3", TracksSectionType.Audio, "Something", "Abbey Road", "The Beatles", "Rock", "Harrison" ) );
      // This item has no album, genre or composer, and its section is Video. It must land only in
      // the video section, leaving the music groups at one entry each.
      MediaLibraryHelper.AddTrackToLibrary( db, Item( 13, "Music/F01/c.m4v", TracksSectionType.Video, "Clip", null, "Someone", null, null ) );

      bool fileKeyError;
      // The library is built from a written-and-reread copy, so the grouping checks also cover
      // serialization. fileKeyError is not checked here.
      DatabaseHeader2 back = Read( Write( db, Key, out fileKeyError ), compressed );
      Library library = new Library( "udid", back, -1 );
      Assert.Equal( 3, library.Tracks.Count );

      TracksSection music;
      Assert.True( library.TryGetSection( TracksSectionType.Audio, out music ) );
      Assert.Equal( new[] { "Come Together", "Something" }, music.Tracks.Select( t => t.Name ) );
      Assert.Equal( 2, music.Albums[ "Abbey Road" ].Tracks.Count );
      Assert.Equal( new[] { "The Beatles" }, music.Artists.Select( g => g.Title ) );
      Assert.Equal( new[] { "Rock" }, music.Genres.Select( g => g.Title ) );
      // In this library the playlist groups hold the composers, in the order the tracks were
      // added.
      Assert.Equal( new[] { "Lennon", "Harrison" }, music.Playlists.Select( g => g.Title ) );
      // The title combines the album artist, the album and the year 1969 that Item always sets.
      Assert.Equal( new[] { "The Beatles - Abbey Road (1969)" }, music.Tracks2.Select( g => g.Title ) );
      MediaItem first = music.Tracks[ 0 ];
      Assert.Equal( "Music/F00/a.mp3", first.FilePath );
      // Item sets PlaybackPosition to 1000 × id, so track 11 comes back here as 11000.
      Assert.Equal( 11000L, first.ReleaseYear );

      TracksSection video;
      Assert.True( library.TryGetSection( TracksSectionType.Video, out video ) );
      Assert.Equal( "Clip", Assert.Single( video.Tracks ).Name );

      // The unknown chunk of the built database is written back as it was read.
      ChunkContainer unknown = (ChunkContainer)back.ChildBlocks.Single( b => b.BlockType == DataSetChunk.ListBlockType.Albums ).Content;
      // "data!!" is the body of the mhzz chunk in BlankDatabase. Its header and body must survive
      // the write unchanged.
      Assert.Equal( "data!!", Encoding.ASCII.GetString( ( (RawChunk)Assert.Single( unknown.Children ) ).Data ) );
    }



    [Fact]
    public void EditsAreWrittenBackUnderTheGeneratorsHash()
    {
      DatabaseHeader2 db = Read( BlankDatabase( false ), false );
      MediaLibraryHelper.AddTrackToLibrary( db, Item( 11, "Music/F00/a.mp3", TracksSectionType.Audio, "Come Together", "Abbey Road", "The Beatles", "Rock", "Lennon" ) );
      MediaLibraryHelper.AddTrackToLibrary( db, Item( 12, "Music/F00/b.mp3", TracksSectionType.Audio, "Something", "Abbey Road", "The Beatles", "Rock", "Harrison" ) );
      Assert.Equal( "Here Comes the Sun", MediaLibraryHelper.UpdateTrackTitle( db, Item( 11, "Music/F00/a.mp3", TracksSectionType.Audio, "Here Comes the Sun", null, null, null, null ) ).Title() );
      Assert.True( MediaLibraryHelper.RemoveTrackById( db, 12 ) );

      bool fileKeyError;
      byte[] written = Write( db, Key, out fileKeyError );
      Assert.False( fileKeyError );
      DatabaseHeader2 back = Read( written, false );
      // Only id 11 is left after removing 12.
      Assert.Equal( new long[] { 11 }, back.GetRecords().Keys );
      Assert.Equal( "Here Comes the Sun", back.FindRecord( 11 ).Title() );
      // The album block keeps one entry for the remaining track, and its Offset equals that
      // track's id.
      Assert.Equal( 11L, Assert.Single( back.FindAlbumBlock().PlaylistItems ).Offset );

      // The hash field (20 bytes at 88) holds the generator's result over the file with that field zeroed.
      byte[] unhashed = (byte[])written.Clone();
      Array.Clear( unhashed, 88, 20 );
      Assert.Equal( new HMACSHA1( Key ).ComputeHash( unhashed ), written.Skip( 88 ).Take( 20 ) );

      // Without a key there is no hash: the field stays zero and the caller is told.
      Assert.Equal( unhashed, Write( back, new byte[ 0 ], out fileKeyError ) );
      Assert.True( fileKeyError );
    }



    [Fact]
    public void EmbeddedBlankDatabaseIsAnEmptyLibraryThatTakesTracks()
    {
      Assembly assembly = typeof( DatabaseHeader2 ).Assembly;
      DatabaseHeader2 db;
      // The resource name depends on the assembly name. If either changes, the stream is null and
      // Read fails.
      using ( Stream stream = assembly.GetManifestResourceStream( assembly.GetName().Name + ".ModuleData.iTunesCDB" ) )
        db = DatabaseHeader2.Read( new BinaryReader( stream ), true );

      Library library = new Library( "udid", db, -1 );
      Assert.Empty( library.Tracks );
      TracksSection music;
      // The blank database has no tracks, so no Audio section is created for it.
      Assert.False( library.TryGetSection( TracksSectionType.Audio, out music ) );

      Assert.Equal( "Clip", MediaLibraryHelper.AddTrackToLibrary( db, Item( 13, "Music/F01/c.m4v", TracksSectionType.Video, "Clip", null, null, null, null ) ).Title() );
      // Adding the track also adds exactly one entry to the album block.
      Assert.Single( db.FindAlbumBlock().PlaylistItems );
    }



    [Fact]
    public void CompressedArtworkHeaderIsReadWithoutItsBody()
    {
      // mhfd, itemCount 3, MaxArtworkId 1234 at offset 28, then a body that is no chunk.
      byte[] file = Chunk( "mhfd", 32, -1, Concat( Int( 3 ), new byte[ 12 ], Int( 1234 ) ), new byte[] { 0x78, 0x9C, 1, 2, 3 } );
      Assert.Equal( 1234u, DatabaseHeader.Read( new BinaryReader( new MemoryStream( file ) ), true ).MaxArtworkId );
    }



    /// <summary>
    /// Artist fills both performer and album artist. The year is always 1969 and PlaybackPosition
    /// is 1000 × id.
    /// </summary>
    private static LibraryItem Item( long id, string path, TracksSectionType section, string title, string album, string artist, string genre, string composer )
    {
      TrackMetadata md = new TrackMetadata();
      md.Title = title;
      md.Album = album;
      md.Performer = artist;
      md.AlbumArtist = artist;
      md.Genre = genre;
      md.Composer = composer;
      md.Year = 1969;
      md.FileExtension = Path.GetExtension( path );
      md.MediaSection = section;
      md.PlaybackPosition = 1000 * id;
      md.DateAdded = new DateTime( 2020, 1, 1 );
      return new LibraryItem { Id = id, PathInLibrary = path, Metadata = md, Track = new MediaItem( path, null ) };
    }



    private static DatabaseHeader2 Read( byte[] file, bool compressed )
    {
      return DatabaseHeader2.Read( new BinaryReader( new MemoryStream( file ) ), compressed );
    }



    private static byte[] Write( DatabaseHeader2 db, byte[] key, out bool fileKeyError )
    {
      MemoryStream stream = new MemoryStream();
      // ToArray runs after the writer has closed the stream; MemoryStream.ToArray still works on a
      // closed stream.
      using ( BinaryWriter writer = new BinaryWriter( stream ) )
        db.WriteWithHash( writer, key, ( k, data ) => new HMACSHA1( k ).ComputeHash( data ), out fileKeyError );
      return stream.ToArray();
    }



    /// <summary>
    /// Root, an empty tracks set, a playlists set with the master playlist, and an albums set
    /// holding an unknown list with an unknown chunk; the sets zlib-compressed for a CDB.
    /// </summary>
    private static byte[] BlankDatabase( bool compressed )
    {
      // For list chunks the third int is a child count, not a length: 0 tracks here, 1 master
      // playlist below.
      byte[] tracks = Chunk( "mhsd", 96, -1, Int( 1 ), Chunk( "mhlt", 92, 0, null ) );
      byte[] master = Chunk( "mhyp", 184, -1, Concat( Int( 0 ), Int( 0 ), new byte[] { 1 } ) );
      byte[] playlists = Chunk( "mhsd", 96, -1, Int( 2 ), Chunk( "mhlp", 92, 1, null, master ) );
      // Header 16 = tag, two lengths and the four-byte field; total 22 = 16 + 6 body bytes.
      byte[] raw = Chunk( "mhzz", 16, 22, Encoding.ASCII.GetBytes( "PPPP" ), Encoding.ASCII.GetBytes( "data!!" ) );
      // The set with type 4 is the one the reader files under ListBlockType.Albums, as the first
      // test looks it up.
      byte[] unknown = Chunk( "mhsd", 96, -1, Int( 4 ), Chunk( "mhlx", 12, 1, null, raw ) );
      byte[] sets = Concat( tracks, playlists, unknown );
      // Only the sets are deflated; the mhbd header before them stays plain.
      if ( compressed )
      {
        MemoryStream zlib = new MemoryStream();
        // The deflate stream must be disposed before zlib.ToArray, or the final block is missing.
        using ( DeflaterOutputStream deflater = new DeflaterOutputStream( zlib ) )
          deflater.Write( sets, 0, sets.Length );
        sets = zlib.ToArray();
      }
      // Int(3) lands at offset 20 and matches the three sets. The total length counts the sets as
      // stored, compressed or not.
      return Chunk( "mhbd", 244, -1, Concat( new byte[ 8 ], Int( 3 ) ), sets );
    }



    /// <summary>
    /// Tag, header length, total length (-1: header plus body), the fields from offset 12
    /// zero-padded to the header length, then the body.
    /// </summary>
    private static byte[] Chunk( string tag, int headerLength, int totalLength, byte[] fields, params byte[][] body )
    {
      byte[] rest = Concat( body );
      // With -1 the total is header plus body; for example, mhyp gives 184 + 0.
      byte[] header = Concat( Encoding.ASCII.GetBytes( tag ), Int( headerLength ), Int( totalLength < 0 ? headerLength + rest.Length : totalLength ), fields ?? new byte[ 0 ] );
      // fields must fit in headerLength - 12 bytes. Otherwise the padding size is negative and the
      // allocation throws.
      return Concat( header, new byte[ headerLength - header.Length ], rest );
    }



    private static byte[] Int( int value )
    {
      // BitConverter uses machine byte order, while BinaryReader always reads little-endian. These
      // files only read back on little-endian machines.
      return BitConverter.GetBytes( value );
    }



    private static byte[] Concat( params byte[][] parts )
    {
      // With no parts the result is an empty array, so Chunk accepts an empty body.
      return parts.SelectMany( p => p ).ToArray();
    }
  }
}
