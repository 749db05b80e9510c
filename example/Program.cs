namespace Example
{
  using System;
  using System.Globalization;
  using System.Threading;

  using ClientConfig;
  using Common.Core.WCFHelpers;
  using PhotoLibrary;



  /// <summary>
  /// Prints ClientConfig's folders and endpoints, then every device attached and removed until a
  /// key is pressed or the seconds given as the first argument have passed.
  /// </summary>
  internal static class Program
  {
    private static void Main( string[] args )
    {
      Console.WriteLine( "Install folder:  {0}", InstallLocation.InstallDirectoryPath );
      Console.WriteLine( "Work folder:     {0}", WorkFolder.WorkDirectoryPath );
      PrintEndpoint( "User endpoint:  ", ServiceEndpoint.CreateUserEndpoint( "example" ) );
      PrintEndpoint( "System endpoint:", ServiceEndpoint.CreateSystemEndpoint() );

      // Each event hands over a DeviceHandle that the subscriber owns.
      DeviceConnectionController.DeviceConnected += e => PrintDevice( "attached", e.AMDeviceHandle );
      DeviceConnectionController.DeviceDisconnected += e => PrintDevice( "removed", e.AMDeviceHandle );
      DeviceConnectionController.StartDeviceDiscovery();
      try
      {
        if ( args.Length > 0 )
        {
          Console.WriteLine( "Discovering devices for {0} s.", args[0] );
          Thread.Sleep( TimeSpan.FromSeconds( double.Parse( args[0], CultureInfo.InvariantCulture ) ) );
        }
        else
        {
          Console.WriteLine( "Discovering devices; press a key to stop." );
          Console.ReadKey( true );
        }
      }
      finally
      {
        DeviceConnectionController.StopDeviceDiscovery();
      }
      Console.WriteLine( "Stopped." );
    }   // Main



    private static void PrintEndpoint( string title, WCFUriBase endpoint )
    {
      Console.WriteLine( "{0} domain {1}, base {2}, user {3}, service {4}, suffix \"{5}\"",
        title, endpoint.Domain, endpoint.BaseUriStaticPart, endpoint.UserName, endpoint.ServiceAddr, endpoint.Suffix );
    }   // PrintEndpoint



    private static void PrintDevice( string what, DeviceHandle handle )
    {
      using ( handle )
        Console.WriteLine( "Device {0}: handle 0x{1:x}", what, handle.DangerousGetHandle().ToInt64() );
    }   // PrintDevice
  }   // class Program
}   // namespace Example
