namespace Tests
{
  using System;
  using System.Data.SQLite;
  using System.IO;
  using System.Linq;
  using PhotoLibrary;
  using Xunit;



  public class PhotoTests
  {
    // (key, saved type / type, title, created / captureTime, directory, file name, modified / recordModDate):
    // 1 in "Trip" and the camera roll, 2 in "Family", "trip" and a dropped kind, 3 hidden, 4 untagged.
    static readonly object[][] Assets =
    {
      new object[] { 1L, null, "Beach", null, "DCIM/100APPLE", "IMG_0001.JPG", 3.1e8 },
      new object[] { 2L, 0L, null, 86400.0, "DCIM/100APPLE", "IMG_0002.JPG", null },
      new object[] { 3L, 257L, "Hidden", null, "DCIM/100APPLE", "IMG_0003.JPG", 1e8 },
      new object[] { 4L, null, "Clip", 0.0, "DCIM/100APPLE", "IMG_0004.MOV", null },
    };
    /// <summary>
    /// There are sizes for assets 1 to 3 only. Asset 4 has none and reads as size 0.
    /// </summary>
    static readonly long[] Sizes = { 123456, 2000, 999 };
    /// <summary>
    /// Only kind 2 albums keep their title. Kind 1000 shows as "Camera Roll", and kind 1501 is
    /// dropped.
    /// </summary>
    static readonly object[][] Albums =
    {
      new object[] { 10L, 2L, "Trip" }, new object[] { 11L, 1000L, "x" }, new object[] { 12L, 2L, "Family" },
      new object[] { 13L, 1501L, "Shared" }, new object[] { 14L, 2L, "trip" },
    };
    /// <summary>
    /// Pairs are (album, asset). (10, 3) links hidden asset 3 to "Trip", which must not make it
    /// appear there.
    /// </summary>
    static readonly long[][] Links = { new[] { 10L, 1L }, new[] { 11L, 1L }, new[] { 12L, 2L }, new[] { 13L, 2L }, new[] { 14L, 2L }, new[] { 10L, 3L } };



    // Creates one table with the given columns and rows (values passed as parameters).
    static void Table( SQLiteConnection c, string name, string columns, object[][] rows )
    {
      using ( var cmd = new SQLiteCommand( "CREATE TABLE " + name + " (" + columns + ")", c ) )
        cmd.ExecuteNonQuery();
      foreach ( object[] row in rows )
        using ( var cmd = new SQLiteCommand( "INSERT INTO " + name + " VALUES (" + string.Join( ",", row.Select( ( v, i ) => "@p" + i ) ) + ")", c ) )
        {
          for ( int i = 0; i < row.Length; i++ )
            cmd.Parameters.AddWithValue( "@p" + i, row[i] );
          cmd.ExecuteNonQuery();
        }
    }



    // The photo database of one iOS family: legacy when link is null, else Core Data with that link table.
    static string MakeDatabase( string link, string albumColumn, string assetColumn, bool withLinks = true )
    {
      string path = Path.Combine( Path.GetTempPath(), "photos-" + Guid.NewGuid().ToString( "N" ) + ".sqlite" );
      using ( var c = new SQLiteConnection( "Data Source=" + path ) )
      {
        c.Open();
        // A row key is prepended for the legacy join table; the Core Data link tables drop it
        // again with Skip(1).
        object[][] albumLinks = Links.Select( ( l, i ) => new object[] { i + 1L, l[0], l[1] } ).ToArray();
        if ( link == null )
        {
          Table( c, "Photo", "primaryKey INTEGER PRIMARY KEY, type INTEGER, title TEXT, captureTime REAL, directory TEXT, filename TEXT, recordModDate REAL", Assets );
          // Identifier 3 rows hold the size of asset i + 1.
          Table( c, "PhotoExtras", "primaryKey INTEGER PRIMARY KEY, foreignKey INTEGER, identifier INTEGER, value",
                 Sizes.Select( ( s, i ) => new object[] { 20L + i, i + 1L, 3L, s } ).ToArray() );
          Table( c, "PhotoAlbum", "primaryKey INTEGER PRIMARY KEY, kind INTEGER, title TEXT", Albums );
          Table( c, "PhotoAlbumToPhotoJoin", "primaryKey INTEGER PRIMARY KEY, \"left\" INTEGER, \"right\" INTEGER", albumLinks );
        }
        else
        {
          // Each asset points to the attributes row with its own key; asset 4's points to none.
          Table( c, "ZGENERICASSET", "Z_PK INTEGER PRIMARY KEY, ZSAVEDASSETTYPE INTEGER, ZTITLE VARCHAR, ZDATECREATED TIMESTAMP, ZDIRECTORY VARCHAR, ZFILENAME VARCHAR, ZMODIFICATIONDATE TIMESTAMP, ZADDITIONALATTRIBUTES INTEGER",
                 Assets.Select( a => a.Concat( new[] { a[0] } ).ToArray() ).ToArray() );
          Table( c, "ZADDITIONALASSETATTRIBUTES", "Z_PK INTEGER PRIMARY KEY, ZORIGINALFILESIZE INTEGER", Sizes.Select( ( s, i ) => new object[] { i + 1L, s } ).ToArray() );
          Table( c, "ZGENERICALBUM", "Z_PK INTEGER PRIMARY KEY, ZKIND INTEGER, ZTITLE VARCHAR", Albums );
          if ( withLinks )
            Table( c, link, albumColumn + " INTEGER, " + assetColumn + " INTEGER, PRIMARY KEY (" + albumColumn + ", " + assetColumn + ")",
                   albumLinks.Select( l => l.Skip( 1 ).ToArray() ).ToArray() );
        }
      }
      return path;
    }



    static string Describe( Photo p )
    {
      return string.Join( "|", p.RecordId, p.Path, p.Title, p.FileName, p.Size, p.Date.ToString( "s" ),
                          string.Join( ",", p.Keywords.OrderBy( k => k ) ), string.Join( ",", p.Albums.Select( a => a.Name ).OrderBy( n => n ) ) );
    }



    [Theory]
    [InlineData( "4.3.5", null, null, null )]
    [InlineData( "5.1", "Z_6ASSETS", "Z_6ALBUMS", "Z_11ASSETS" )]
    [InlineData( "6.1.3", "Z_8ASSETS", "Z_8ALBUMS", "Z_14ASSETS" )]
    [InlineData( "7.1.2", "Z_11ASSETS", "Z_11ALBUMS", "Z_17ASSETS" )]
    [InlineData( "8.4", "Z_16ASSETS", "Z_16ALBUMS", "Z_23ASSETS" )]
    public void EachReaderBuildsPhotosGroupedIntoAlbums( string version, string link, string albumColumn, string assetColumn )
    {
      string path = MakeDatabase( link, albumColumn, assetColumn );
      PhotoLibrary2 library = PhotoLibraryFactory.CreateLibrary( path, new Version( version ), "udid-1" );

      Assert.Equal( "udid-1", library.Name );
      // Dates count seconds from 2001-01-01, so 86400 gives 2001-01-02 and 3.1e8 gives
      // 2010-10-28T23:06:40. Titles are title + "_" + key, so a null title gives "_2". Album names
      // match case-insensitively: "trip" joins "Trip", while the keyword keeps its own case.
      Assert.Equal( new[]
      {
        "1|DCIM/100APPLE/IMG_0001.JPG|Beach_1|Beach_1.JPG|123456|2010-10-28T23:06:40|Camera Roll,Trip|Camera Roll,Trip",
        "2|DCIM/100APPLE/IMG_0002.JPG|_2|_2.JPG|2000|2001-01-02T00:00:00|Family,trip|Family,Trip",
        "4|DCIM/100APPLE/IMG_0004.MOV|Clip_4|Clip_4.MOV|0|2001-01-01T00:00:00||Unknown Album",
      }, library.Photos.OrderBy( p => p.RecordId ).Select( Describe ) );
      // 123456 + 2000 = 125456. Hidden asset 3 is excluded and asset 4 counts 0.
      Assert.Equal( 125456, library.TotalSize );
      // This is asset 1's date, the newest photo.
      Assert.Equal( new DateTime( 2010, 10, 28, 23, 6, 40 ), library.Date );
      Assert.Equal( new[] { "Camera Roll", "Family", "Trip", "Unknown Album" }, library.Albums.Select( a => a.Name ).OrderBy( n => n ) );
      // Album lookup ignores case.
      Assert.Equal( new long?[] { 1, 2 }, library.Albums["TRIP"].Photos.Select( p => p.RecordId ) );
      Assert.Equal( new long?[] { 4 }, library.RootPhotos.Select( p => p.RecordId ) );
      Assert.True( library.Albums["Unknown Album"].UsesDefaultName );

      // A removed photo leaves its albums too.
      Photo beach = library.Photos.First( p => p.RecordId == 1 );
      Assert.True( library.RemovePhoto( beach ) );
      Assert.Equal( new long?[] { 2 }, library.Albums["Trip"].Photos.Select( p => p.RecordId ) );
      Assert.Equal( 2000, library.Albums["Trip"].TotalSize );
      Assert.Empty( beach.Albums );
      File.Delete( path );
    }



    [Fact]
    public void VersionOutsideTheRangesOrMissingTableGivesNull()
    {
      string path = MakeDatabase( "Z_16ASSETS", "Z_16ALBUMS", "Z_23ASSETS" );
      Assert.NotNull( PhotoLibraryFactory.CreateLibrary( path, new Version( "8.4" ), "u" ) );
      // The file is the same; only a version outside the known ranges makes the result null.
      Assert.Null( PhotoLibraryFactory.CreateLibrary( path, new Version( "8.9.1" ), "u" ) );
      Assert.Null( PhotoLibraryFactory.CreateLibrary( path, new Version( "9.0" ), "u" ) );

      string noLinks = MakeDatabase( "Z_16ASSETS", "Z_16ALBUMS", "Z_23ASSETS", withLinks: false );
      // A missing link table also gives null.
      Assert.Null( PhotoLibraryFactory.CreateLibrary( noLinks, new Version( "8.4" ), "u" ) );

      // A row that fails to read gives null too, and leaves the file free for others to write.
      using ( var c = new SQLiteConnection( "Data Source=" + path + ";Default Timeout=1" ) )
      {
        // Default Timeout=1 makes the DELETE below fail fast, rather than wait, if the reader left
        // the file locked.
        c.Open();
        // A typeless Z_PK holding "x" gives a row the reader cannot read.
        Table( c, "ZBAD", "Z_PK", new[] { new object[] { "x" } } );
        using ( var cmd = new SQLiteCommand( "DROP TABLE ZGENERICASSET; ALTER TABLE ZBAD RENAME TO ZGENERICASSET", c ) )
          cmd.ExecuteNonQuery();
        Assert.Null( PhotoLibraryFactory.CreateLibrary( path, new Version( "8.4" ), "u" ) );
        // The delete of one row succeeds only if the failed read released its lock.
        using ( var cmd = new SQLiteCommand( "DELETE FROM ZGENERICASSET", c ) )
          Assert.Equal( 1, cmd.ExecuteNonQuery() );
      }
      File.Delete( path );
      File.Delete( noLinks );
    }
  }   // class PhotoTests
}   // namespace Tests
