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



    // A stream without a position, such as a network stream.
    sealed class ForwardOnlyStream : MemoryStream
    {
      public override bool CanSeek { get { return false; } }
      public override long Position { get { throw new System.NotSupportedException(); } set { throw new System.NotSupportedException(); } }
    }



    [Fact]
    public void ForwardOnlyStreamTakesSequentialWrites()
    {
      var target = new ForwardOnlyStream();
      var file = new WrappedStream( null, "/out", target, FileShare.None );
      Assert.True( file.WriteBytes( new byte[] { 1, 2 }, 0, 2 ) );
      Assert.True( file.WriteBytes( new byte[] { 3 }, 2, 1 ) );
      Assert.Equal( new byte[] { 1, 2, 3 }, target.ToArray() );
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
