namespace Tests
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Reflection;
  using MideRel;
  using MideRel.Core;
  using Xunit;



  public class MideRelTests
  {
    [Fact]
    public void InstallerPicksTheDriverPackagesAndRemovesTheSetupFiles()
    {
      // What 7za extracts from the 64-bit installer: three kinds of driver package among others.
      string dir = Path.Combine( Path.GetTempPath(), "miderel-" + Guid.NewGuid().ToString( "N" ) );
      Directory.CreateDirectory( dir );
      // Empty files: only the names decide which packages are picked. The other names must be left
      // out.
      foreach( string name in new[] { "AppleApplicationSupport.msi", "AppleApplicationSupport64.msi", "AppleMobileDeviceSupport64.msi",
                                      "AppleSoftwareUpdate.msi", "Bonjour64.msi", "iTunes64.msi", "SetupAdmin.exe" } )
        File.WriteAllText( Path.Combine( dir, name ), "" );

      var data = new CommonData { DriversInstallCacheDir = dir };
      var installer = new Installer( data );
      // Private method found by name and parameter type. A rename breaks this at run time, not at
      // compile time.
      MethodInfo find = typeof( Installer ).GetMethod( "FindComponentByName", BindingFlags.NonPublic | BindingFlags.Instance,
                                                       null, new[] { typeof( IEnumerable<string> ) }, null );
      Func<IList<string>, string[]> picked = masks => ( (IEnumerable<string>)find.Invoke( installer, new object[] { masks } ) ).Select( Path.GetFileName ).ToArray();

      // These masks match both the 32-bit and the 64-bit package, in this order.
      Assert.Equal( new[] { "AppleApplicationSupport.msi", "AppleApplicationSupport64.msi" }, picked( data.ApplicationSupportNames ) );
      Assert.Equal( new[] { "AppleMobileDeviceSupport64.msi" }, picked( data.MobileDeviceSupportNames ) );
      Assert.Equal( new[] { "Bonjour64.msi" }, picked( data.BonjourSupportNames ) );

      installer.RemoveSetupFiles();
      // The whole cache folder goes, not just the packages.
      Assert.False( Directory.Exists( dir ) );
    }

    [Fact]
    public void FailedExtractionIsReportedAndReleasesTheWaitingInstaller()
    {
      // No 7za.exe here, so the extraction step fails. InstallDownloadedDriver itself needs WPF, so
      // the step is run alone: it reports a critical error and signals the installer's wait.
      var installer = new Installer( new CommonData() );
      bool critical = false;
      // Only the last report's flag is kept.
      installer.ExceptionOccurs += ( errors, exception, isCritical, canRetry ) => critical = isCritical;
      typeof( Installer ).GetMethod( "UnzipExistedFiles", BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( installer, null );
      // Private field read by name; a rename breaks this at run time.
      var wait = (System.Threading.WaitHandle)typeof( Installer ).GetField( "_installationResetEvent", BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( installer );
      Assert.True( critical );
      // WaitOne(0) does not block. It is true only if the event is already set, so the failure
      // path itself must set it.
      Assert.True( wait.WaitOne( 0 ) );
    }
  }
}
