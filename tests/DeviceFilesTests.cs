namespace Tests
{
  using System.IO;
  using System.Runtime.Serialization;
  using System.Threading.Tasks;
  using PhotoLibrary;
  using Xunit;



  public class DeviceFilesTests
  {
    // A file whose size promises more bytes than its reads return.
    sealed class ShortStream : MemoryStream
    {
      public ShortStream( byte[] data ) : base( data ) { }
      public override long Length { get { return base.Length + 6; } }
    }



    [Fact]
    public void DownloadOfAFileThatComesUpShortEndsAsFailed()
    {
      // The no-lock download runs its loop on the caller's thread; the client holds no connection.
      var client = (HouseArrestClient)FormatterServices.GetUninitializedObject( typeof( HouseArrestClient ) );
      var file = new WrappedStream( client, "/short", new ShortStream( new byte[] { 1, 2, 3, 4 } ), FileShare.Read );
      var destination = new MemoryStream();

      Task<bool> download = Task.Run( () => client.DownloadFileNoLock( file, destination, 3 ) );

      Assert.True( download.Wait( 5000 ), "the download loop did not end" );
      Assert.False( download.Result );
      Assert.Equal( new byte[] { 1, 2, 3, 4 }, destination.ToArray() );
    }   // DownloadOfAFileThatComesUpShortEndsAsFailed
  }   // class DeviceFilesTests
}   // namespace Tests
