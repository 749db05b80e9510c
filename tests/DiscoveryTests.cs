namespace Tests
{
  using System;
  using System.Collections.Concurrent;
  using System.IO;
  using System.Threading;
  using PhotoLibrary;
  using Xunit;



  /// <summary>
  /// Device discovery on the stand-in for Apple's device library (stubs/): the devices are the
  /// subfolders of the folder named by STUB_DEVICES_DIR.
  /// </summary>
  public class DiscoveryTests
  {
    [Fact]
    public void DeviceFolderIsReportedAsItComesAndGoesUntilDiscoveryStops()
    {
      string devices = Path.Combine( Path.GetTempPath(), "devices-" + Guid.NewGuid().ToString( "N" ) );
      Directory.CreateDirectory( devices );
      // This setting is process-wide. It is set before discovery starts so the stub watches this
      // folder.
      Environment.SetEnvironmentVariable( "STUB_DEVICES_DIR", devices );
      var connected = new BlockingCollection<DeviceNotificationEventArgs>();
      var disconnected = new BlockingCollection<DeviceNotificationEventArgs>();
      // Kept in locals so the same delegate instances can be unsubscribed in finally.
      Action<DeviceNotificationEventArgs> onConnected = connected.Add;
      Action<DeviceNotificationEventArgs> onDisconnected = disconnected.Add;
      DeviceConnectionController.DeviceConnected += onConnected;
      DeviceConnectionController.DeviceDisconnected += onDisconnected;
      try
      {
        DeviceConnectionController.StartDeviceDiscovery();
        string device = Path.Combine( devices, "00008030-001A2B3C4D5E6F70" );
        Directory.CreateDirectory( device );
        DeviceNotificationEventArgs attached;
        // Events arrive on another thread; TryTake waits up to 5 s for each one.
        Assert.True( connected.TryTake( out attached, 5000 ) );
        Assert.True( attached.AMDeviceHandle.IsOpen );
        Assert.Equal( 3145u, attached.State );
        IntPtr pointer = attached.AMDeviceHandle.DangerousGetHandle();

        // The only session of the process; its members that dispatch are not called from here.
        DeviceSession session = DeviceSession.CreateFromHandle( attached.AMDeviceHandle );
        // The session text shows the attached pointer as the USB handle and 0 as the WiFi handle.
        Assert.EndsWith( "USB Handle: " + pointer + ", WiFi Handle: 0", session.ToString() );

        Directory.Delete( device );
        DeviceNotificationEventArgs removed;
        Assert.True( disconnected.TryTake( out removed, 5000 ) );
        // The removal carries the same native pointer as the attachment. The subscriber owns the
        // handle, so the test disposes it.
        Assert.Equal( pointer, removed.AMDeviceHandle.DangerousGetHandle() );
        removed.AMDeviceHandle.Dispose();

        // After the stop, a new folder must raise nothing. The 500 ms sleep gives a late
        // notification time to appear.
        DeviceConnectionController.StopDeviceDiscovery();
        Directory.CreateDirectory( Path.Combine( devices, "after-stop" ) );
        Thread.Sleep( 500 );
        Assert.Equal( 0, connected.Count + disconnected.Count );
      }
      finally
      {
        // Runs a second time on the success path, so stopping twice must be allowed.
        DeviceConnectionController.StopDeviceDiscovery();
        DeviceConnectionController.DeviceConnected -= onConnected;
        DeviceConnectionController.DeviceDisconnected -= onDisconnected;
        // Recursive, so it also removes the folder made after the stop.
        Directory.Delete( devices, true );
      }
    }
  }
}
