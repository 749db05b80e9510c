namespace Tests
{
  using System.Linq;
  using System.Threading;
  using PhotoLibrary;
  using Xunit;



  public class ThrottledSenderTests
  {
    [Fact]
    public void SendsEveryItemWithAtMostMaxThreadsAtOnce()
    {
      int running = 0, peak = 0, sent = 0;
      Common.Core.Func<bool, SyncItem> send = item =>
      {
        int now = Interlocked.Increment( ref running );
        // Lock-free maximum: retry while another thread may have changed peak between the read and
        // the swap.
        for ( int p = peak; now > p; p = peak )
          Interlocked.CompareExchange( ref peak, now, p );
        // The pause keeps sends overlapping so peak can reach 3.
        Thread.Sleep( 50 );
        Interlocked.Decrement( ref running );
        Interlocked.Increment( ref sent );
        return true;
      };
      SyncItem[] items = Enumerable.Range( 0, 10 ).Select( i => new SyncItem( "Media", new LibraryItem(), "id" + i, null, send, null, null ) ).ToArray();

      new ThrottledSender( 3 ).SendAll( items );

      Assert.Equal( 10, sent );
      Assert.Equal( 3, peak );
    }
  }   // class ThrottledSenderTests
}   // namespace Tests
