namespace Tests
{
  using System;
  using System.Data.SQLite;
  using System.IO;
  using System.Reflection;
  using PhotoLibrary;
  using WelteVio.Media;
  using Xunit;



  /// <summary>
  /// The SQLite media library read through MediaLibrary.Open and grouped by Library.
  /// </summary>
  public class MusicLibraryTests : IDisposable
  {
    /// <summary>
    /// xUnit creates a new instance per test, so each test gets its own database file, which
    /// Dispose then deletes.
    /// </summary>
    private readonly string dbPath = Path.Combine( Path.GetTempPath(), "medialib-" + Guid.NewGuid().ToString( "N" ) + ".sqlitedb" );



    public void Dispose()
    {
      File.Delete( dbPath );
    }



    [Fact]
    public void MediaLibraryIsFiledIntoSectionsAndGroups()
    {
      Library library = OpenLibrary( CreateStandardDb );
      Assert.Equal( 3, library.Tracks.Count );

      TracksSection music;
      Assert.True( library.TryGetSection( TracksSectionType.Audio, out music ) );
      Assert.Equal( "Music", music.Title );
      Assert.Equal( 2, music.Tracks.Count );
      Assert.Equal( new[] { "Abbey Road" }, Titles( music.Albums ) );
      Assert.Equal( 2, music.Albums[ "Abbey Road" ].Tracks.Count );
      Assert.Equal( new[] { "The Beatles" }, Titles( music.Artists ) );
      Assert.Equal( new[] { "Rock" }, Titles( music.Genres ) );
      Assert.Equal( new[] { "Lennon", "Harrison" }, Titles( music.Playlists ) );
      Assert.Equal( new[] { "The Beatles - Abbey Road (1969)" }, Titles( music.Tracks2 ) );

      TracksSection books;
      Assert.True( library.TryGetSection( TracksSectionType.Audiobook, out books ) );
      MediaItem chapter = Assert.Single( books.Tracks );
      Assert.Equal( "Chapter 1", chapter.Name );
      Assert.Equal( "iTunes_Control/Music/F00/CCCC.m4b", chapter.FilePath );
      // ReleaseYear carries item 3's file_size of 3000, not its year 1897.
      Assert.Equal( 3000, chapter.ReleaseYear );
      // LengthMs comes from play_count_user, which AddItem sets to pid + 4: 3 + 4 = 7.
      Assert.Equal( 7, chapter.TrackStats.LengthMs );
      Assert.Same( library, books.FindLibrary() );

      TracksSection movies;
      // No item has a video media type, so no Video section exists.
      Assert.False( library.TryGetSection( TracksSectionType.Video, out movies ) );
    }



    [Fact]
    public void DeviceValuesComeFirstWhenMergedWithTheMediaLibrary()
    {
      IRecordIndex media = OpenIndex( CreateStandardDb );
      DatabaseHeader2 device = DeviceDatabase(
        DeviceItem( 1, "iTunes_Control/Music/F09/ZZZZ.mp3", "Come Together (Remastered)", "Anthology" ),
        DeviceItem( 99, "iTunes_Control/Music/F09/YYYY.mp3", "Only On The Device", null ) );
      Library library = new Library( "udid", new CompositeResolver( new IRecordIndex[] { device, media } ), -1 );
      // There are four tracks: the media library's three, plus device-only id 99. Device id 1
      // merges with media item 1 instead of adding a track.
      Assert.Equal( 4, library.Tracks.Count );

      MediaItem merged = library.FindTrack( t => t.SourceSize == 1 );
      Assert.Equal( "Come Together (Remastered)", merged.Name );
      Assert.Equal( "iTunes_Control/Music/F09/ZZZZ.mp3", merged.FilePath );
      Assert.Equal( "Anthology", merged.Title );
      // What the device lacks comes from the media library: item artist, genre, composer, size.
      Assert.Equal( "The Beatles", merged.Album );
      Assert.Equal( "Rock", merged.Artist );
      Assert.Equal( "Lennon", merged.Genre );
      // 1000 is item 1's file_size in the media library.
      Assert.Equal( 1000, merged.ReleaseYear );

      TracksSection music;
      library.TryGetSection( TracksSectionType.Audio, out music );
      // Groups follow the order in which tracks are filed, with the device tracks first. Device
      // item 99 has a null album, so it is filed as "Unknown Album".
      Assert.Equal( new[] { "Anthology", "Unknown Album", "Abbey Road" }, Titles( music.Albums ) );
    }



    [Fact]
    public void ComposerIsFoundByItsOwnId()
    {
      // The composer table also holds a row under the genre's id, which must not be taken.
      Library library = OpenLibrary( c =>
      {
        CreateStandardDb( c );
        // 40 is the genre_id of items 1 and 2. A lookup by the wrong id would put "Not a composer"
        // in the playlists.
        Insert( c, "composer", "composer_pid", 40L, "composer", "Not a composer" );
      } );

      TracksSection music;
      library.TryGetSection( TracksSectionType.Audio, out music );
      Assert.Equal( new[] { "Lennon", "Harrison" }, Titles( music.Playlists ) );
    }



    [Fact]
    public void MaxArtworkCacheIdIsTheLargestCacheId()
    {
      IRecordIndex media = OpenIndex( c =>
      {
        CreateStandardDb( c );
        // cache_id is TEXT. "abc" must be skipped, and the numbers compared as numbers: as text,
        // "7" would beat "12".
        foreach ( string id in new[] { "12", "abc", "7" } )
          Insert( c, "artwork_info", "cache_id", id );
      } );
      Assert.Equal( 12, media.MaxArtworkCacheId );
    }



    [Fact]
    public void ItemWithoutStatsIsStillRead()
    {
      Library library = OpenLibrary( c =>
      {
        CreateStandardDb( c );
        Execute( c, "DELETE FROM item_stats WHERE item_pid = 3" );
      } );

      Assert.Equal( 3, library.Tracks.Count );
      MediaItem chapter = library.FindTrack( t => t.Name == "Chapter 1" );
      Assert.NotNull( chapter );
      // A missing item_stats row leaves TrackStats null; the item is still read.
      Assert.Null( chapter.TrackStats );
    }



    [Fact]
    public void CreateRefusesExcludedSections()
    {
      Library library = OpenLibrary( CreateStandardDb );
      TracksSection music, books;
      library.TryGetSection( TracksSectionType.Audio, out music );
      library.TryGetSection( TracksSectionType.Audiobook, out books );
      // The exclusion is added after the sections were fetched. Create must check it at creation
      // time.
      library.ExcludedSectionTypes.Add( TracksSectionType.Audiobook );

      // Create returns null for an excluded section and adds nothing, so books keeps its single
      // track.
      Assert.Null( MediaItem.Create( "new.m4b", books.Albums[ "Dracula" ] ) );
      Assert.Single( books.Tracks );

      MediaItem added = MediaItem.Create( "new.mp3", music.Albums[ "Abbey Road" ] );
      Assert.NotNull( added );
      // Name is the file name without its extension.
      Assert.Equal( "new", added.Name );
      Assert.Equal( TracksSectionType.Audio, added.MediaType );
      Assert.StartsWith( "/AirlockTemp/", added.FilePath );
      Assert.Contains( added, music.Tracks );
      // The new item joins its album, its section and the library: 2 → 3 and 3 → 4.
      Assert.Equal( 3, music.Albums[ "Abbey Road" ].Tracks.Count );
      Assert.Equal( 4, library.Tracks.Count );
    }



    private Library OpenLibrary( Action<SQLiteConnection> fill )
    {
      return new Library( "udid", OpenIndex( fill ), -1 );
    }



    private IRecordIndex OpenIndex( Action<SQLiteConnection> fill )
    {
      // The connection is closed before MediaLibrary.Open reads the file, so all inserts are
      // already written.
      using ( SQLiteConnection connection = new SQLiteConnection( "Data Source=" + dbPath ) )
      {
        connection.Open();
        fill( connection );
      }

      IRecordIndex index = MediaLibrary.Open( dbPath );
      Assert.NotNull( index );
      return index;
    }



    /// <summary>
    /// The embedded blank database with tracks added by the program's own helper.
    /// </summary>
    private static DatabaseHeader2 DeviceDatabase( params LibraryItem[] items )
    {
      Assembly assembly = typeof( DatabaseHeader2 ).Assembly;
      DatabaseHeader2 db;
      using ( Stream stream = assembly.GetManifestResourceStream( assembly.GetName().Name + ".ModuleData.iTunesCDB" ) )
        db = DatabaseHeader2.Read( new BinaryReader( stream ), true );
      foreach ( LibraryItem item in items )
        Assert.NotNull( MediaLibraryHelper.AddTrackToLibrary( db, item ) );
      return db;
    }



    /// <summary>
    /// Only title and album are set. The merge test relies on artist, genre, composer and size
    /// coming from the media library.
    /// </summary>
    private static LibraryItem DeviceItem( long id, string path, string title, string album )
    {
      TrackMetadata md = new TrackMetadata();
      md.Title = title;
      md.Album = album;
      md.FileExtension = Path.GetExtension( path );
      md.MediaSection = TracksSectionType.Audio;
      md.DateAdded = new DateTime( 2020, 1, 1 );
      return new LibraryItem { Id = id, PathInLibrary = path, Metadata = md, Track = new MediaItem( path, null ) };
    }



    /// <summary>
    /// The thirteen tables MediaLibrary.Open reads, with the columns its items use, and three items:
    /// two songs of one album and one audiobook chapter.
    /// </summary>
    private static void CreateStandardDb( SQLiteConnection c )
    {
      Execute( c, "CREATE TABLE db_info (db_pid INTEGER, primary_container_pid INTEGER)" );
      Execute( c, "CREATE TABLE item (item_pid INTEGER PRIMARY KEY, media_type INTEGER, album_pid INTEGER, item_artist_pid INTEGER, genre_id INTEGER, composer_pid INTEGER, base_location_id INTEGER)" );
      Execute( c, "CREATE TABLE item_extra (item_pid INTEGER PRIMARY KEY, title TEXT, sort_title TEXT, location TEXT, year INTEGER, is_compilation INTEGER, file_size INTEGER, date_modified INTEGER)" );
      Execute( c, "CREATE TABLE base_location (base_location_id INTEGER PRIMARY KEY, path TEXT)" );
      Execute( c, "CREATE TABLE album (album_pid INTEGER PRIMARY KEY, album TEXT, sort_album TEXT, album_artist_pid INTEGER)" );
      Execute( c, "CREATE TABLE album_artist (album_artist_pid INTEGER PRIMARY KEY, album_artist TEXT, sort_album_artist TEXT)" );
      Execute( c, "CREATE TABLE item_artist (item_artist_pid INTEGER PRIMARY KEY, item_artist TEXT, sort_item_artist TEXT)" );
      Execute( c, "CREATE TABLE genre (genre_id INTEGER PRIMARY KEY, genre TEXT)" );
      Execute( c, "CREATE TABLE composer (composer_pid INTEGER PRIMARY KEY, composer TEXT, sort_composer TEXT)" );
      Execute( c, "CREATE TABLE container (container_pid INTEGER PRIMARY KEY)" );
      Execute( c, "CREATE TABLE entity_revision (revision INTEGER PRIMARY KEY, entity_pid INTEGER, deleted INTEGER, class INTEGER)" );
      Execute( c, "CREATE TABLE item_stats (item_pid INTEGER PRIMARY KEY, play_count_user INTEGER)" );
      // cache_id is TEXT, so MaxArtworkCacheId must parse it.
      Execute( c, "CREATE TABLE artwork_info (cache_id TEXT)" );

      Insert( c, "db_info", "db_pid", 100L, "primary_container_pid", 101L );
      Insert( c, "base_location", "base_location_id", 1L, "path", "iTunes_Control/Music/F00" );
      Insert( c, "album_artist", "album_artist_pid", 20L, "album_artist", "The Beatles", "sort_album_artist", "Beatles" );
      Insert( c, "album_artist", "album_artist_pid", 21L, "album_artist", "Bram Stoker" );
      Insert( c, "album", "album_pid", 10L, "album", "Abbey Road", "album_artist_pid", 20L );
      Insert( c, "album", "album_pid", 11L, "album", "Dracula", "album_artist_pid", 21L );
      Insert( c, "item_artist", "item_artist_pid", 30L, "item_artist", "The Beatles", "sort_item_artist", "Beatles" );
      Insert( c, "item_artist", "item_artist_pid", 31L, "item_artist", "A Reader" );
      Insert( c, "genre", "genre_id", 40L, "genre", "Rock" );
      Insert( c, "genre", "genre_id", 41L, "genre", "Horror" );
      Insert( c, "composer", "composer_pid", 50L, "composer", "Lennon" );
      Insert( c, "composer", "composer_pid", 51L, "composer", "Harrison" );
      // media_type 8 = music, 2 = audiobook
      AddItem( c, 1L, 8L, "Come Together", 10L, 30L, 40L, 50L, "AAAA.mp3", 1969L, 1000L );
      AddItem( c, 2L, 8L, "Something", 10L, 30L, 40L, 51L, "BBBB.mp3", 1969L, 2000L );
      AddItem( c, 3L, 2L, "Chapter 1", 11L, 31L, 41L, 50L, "CCCC.m4b", 1897L, 3000L );
    }



    private static void AddItem( SQLiteConnection c, long pid, long mediaType, string title, long album, long artist, long genre, long composer, string location, long year, long size )
    {
      // Every item uses base location 1, so paths read back as
      // "iTunes_Control/Music/F00/<location>".
      Insert( c, "item", "item_pid", pid, "media_type", mediaType, "album_pid", album, "item_artist_pid", artist, "genre_id", genre, "composer_pid", composer, "base_location_id", 1L );
      Insert( c, "item_extra", "item_pid", pid, "title", title, "location", location, "year", year, "is_compilation", 0L, "file_size", size, "date_modified", 86400L );
      // play_count_user = pid + 4 is what tests read back as TrackStats.LengthMs.
      Insert( c, "item_stats", "item_pid", pid, "play_count_user", pid + 4 );
    }



    private static void Insert( SQLiteConnection c, string table, params object[] columnsAndValues )
    {
      string columns = "", values = "";
      using ( SQLiteCommand command = new SQLiteCommand( c ) )
      {
        for ( int i = 0; i < columnsAndValues.Length; i += 2 )
        {
          columns += ( i == 0 ? "" : ", " ) + columnsAndValues[ i ];
          values += ( i == 0 ? "@p" : ", @p" ) + i;
          command.Parameters.AddWithValue( "@p" + i, columnsAndValues[ i + 1 ] );
        }
        command.CommandText = "INSERT INTO " + table + " (" + columns + ") VALUES (" + values + ")";
        command.ExecuteNonQuery();
      }
    }



    private static void Execute( SQLiteConnection c, string sql )
    {
      using ( SQLiteCommand command = new SQLiteCommand( sql, c ) )
        command.ExecuteNonQuery();
    }



    /// <summary>
    /// Indexing keeps the collection's own order, which the assertions compare.
    /// </summary>
    private static string[] Titles<TGroup>( TrackGroupCollection<TGroup> groups ) where TGroup : TrackGroup
    {
      string[] titles = new string[ groups.Count ];
      for ( int i = 0; i < groups.Count; i++ )
        titles[ i ] = groups[ i ].Title;
      return titles;
    }
  }
}
