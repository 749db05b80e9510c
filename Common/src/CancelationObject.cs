namespace Common.Core.Synchronization
{
  using System.Threading;



  /// <summary>
  /// A cancellation flag plus a sticky "finished" signal. A nested object sees its parent's
  /// cancellation request.
  /// </summary>
  public class CancelationObject
  {
    private readonly CancelationObject parent;
    private readonly ManualResetEvent finished = new ManualResetEvent( false );
    private volatile bool cancelationRequested;



    public CancelationObject()
    { }



    private CancelationObject( CancelationObject parent )
    {
      this.parent = parent;
    }   // CancelationObject



    public bool IsCancelationRequested
    {
      get { return cancelationRequested || ( parent != null && parent.IsCancelationRequested ); }
    }   // IsCancelationRequested



    public CancelationObject CreateNested()
    {
      return new CancelationObject( this );
    }   // CreateNested



    public void RequestCancelation()
    {
      cancelationRequested = true;
    }   // RequestCancelation



    public void SetFinished()
    {
      finished.Set();
    }   // SetFinished



    public void WaitForFinished()
    {
      finished.WaitOne();
    }   // WaitForFinished
  }   // class CancelationObject
}   // namespace Common.Core.Synchronization
