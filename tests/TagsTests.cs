namespace Tests
{
  using System;
  using System.Drawing;
  using System.Drawing.Imaging;
  using System.IO;
  using System.Linq;
  using PhotoLibrary;
  using WelteVio.Media;
  using Xunit;



  public class TagsTests
  {
    // An MP3 of 40 MPEG-1 Layer III frames (128 kbit/s, 44.1 kHz, stereo) with an ID3v2 tag
    // written by TagLib: title, artist, album, year, track, a 2x2 BMP picture, a comment of punctuation.
    static string MakeMp3( string title )
    {
      string path = Path.Combine( Path.GetTempPath(), "tags-" + Guid.NewGuid().ToString( "N" ) + ".mp3" );
      var frame = new byte[417];
      frame[0] = 0xFF; frame[1] = 0xFB; frame[2] = 0x90;
      using ( var file = File.Create( path ) )
        for ( int i = 0; i < 40; i++ )
          file.Write( frame, 0, frame.Length );

      byte[] bmp;
      using ( var image = new Bitmap( 2, 2 ) )
      using ( var stream = new MemoryStream() )
      {
        image.SetPixel( 0, 0, Color.Red );
        image.Save( stream, ImageFormat.Bmp );
        bmp = stream.ToArray();
      }
      using ( TagLib.File file = TagLib.File.Create( path ) )
      {
        TagLib.Tag tag = file.GetTag( TagLib.TagTypes.Id3v2, true );
        tag.Title = title;
        tag.Performers = new[] { "The Band" };
        tag.Album = "A Record";
        tag.Year = 2001;
        tag.Track = 3;
        tag.Comment = "!!! ... ??? ---";
        tag.Pictures = new TagLib.IPicture[] { new TagLib.Picture( new TagLib.ByteVector( bmp ) ) };
        file.Save();
      }
      return path;
    }



    [Fact]
    public void TagsOfAnMp3BecomeTrackMetadata()
    {
      TrackMetadata m = new TrackMetadata( TagLib.File.Create( MakeMp3( "The Song" ) ) );

      Assert.Equal( "The Song", m.Title );
      Assert.Equal( "Song, The", m.TitleSort );
      Assert.Equal( "A Record", m.Album );
      Assert.Equal( "Record, A", m.AlbumSort );
      Assert.Equal( "The Band", m.Performer );
      Assert.Equal( "The Band", m.AlbumArtist );    // borrowed from the performer
      Assert.Equal( "Band, The", m.AlbumArtistSort );
      Assert.Null( m.Comment );                      // no letters or digits
      Assert.Equal( 2001u, m.Year );
      Assert.Equal( 3u, m.Track );
      Assert.Equal( 44100, m.SampleRate );
      Assert.Equal( 2, m.Channels );
      Assert.Equal( 128, m.Bitrate );
      Assert.True( m.Duration > TimeSpan.FromSeconds( 1 ) && m.Duration < TimeSpan.FromSeconds( 1.1 ) );
      Assert.Equal( ".mp3", m.FileExtension );
      Assert.Equal( TracksSectionType.Audio, m.MediaSection );
      Assert.False( m.IsVideo.Value );
      Assert.Equal( "MPEG audio file", m.Category );
      Assert.Single( m.Artwork );
      Assert.Equal( new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, m.Artwork[0].Take( 4 ).ToArray() );
    }



    [Fact]
    public void SourceValuesWinExceptAUsableTagTitle()
    {
      var source = new TrackMetadata { Title = "Own", Album = "Own Album", Comment = "", Year = 1999 };

      TrackMetadata m = new TrackMetadata( source, TagLib.File.Create( MakeMp3( "The Song" ) ) );
      Assert.Equal( "The Song", m.Title );
      Assert.Equal( "Own Album", m.Album );
      Assert.Equal( "", m.Comment );                 // an empty source string is kept
      Assert.Equal( 1999u, m.Year );
      Assert.Equal( 3u, m.Track );                   // zero in the source lets the tag through

      // A tag title without letters or digits counts as absent: the source title stays.
      Assert.Equal( "Own", new TrackMetadata( source, TagLib.File.Create( MakeMp3( "?!" ) ) ).Title );
    }



    [Fact]
    public void StandaloneItemReadsTagsOfItsStream()
    {
      var library = new Library( "udid", new CompositeResolver( new IRecordIndex[0] ), -1 );
      var section = new TracksSection( TracksSectionType.Audio ) { Parent = library };
      MediaItem item = MediaItem.Create( "my file.mp3", section );
      item.Stream = new FileStream( MakeMp3( "The Song" ), FileMode.Open, FileAccess.Read );

      TrackMetadata m = item.CreateTagData();
      Assert.Equal( "The Song", m.Title );           // the tag beats the item's own name, "my file"
      Assert.Equal( "Song, The", m.TitleSort );      // made from the kept title
      Assert.Equal( "A Record", m.Album );
      Assert.Equal( "The Band", m.Performer );
      Assert.Equal( TracksSectionType.Audio, m.MediaSection );
      Assert.Single( m.Artwork );
      Assert.Null( item.Stream );
    }
  }
}
