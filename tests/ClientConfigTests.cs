namespace Tests
{
  using System;
  using System.IO;
  using ClientConfig;
  using Xunit;



  public class ClientConfigTests
  {
    [Fact]
    public void InstallPathsLieInTheFolderOfTheAssembly()
    {
      string dir = Path.GetDirectoryName( typeof( InstallLocation ).Assembly.Location );
      Assert.Equal( dir, InstallLocation.InstallDirectoryPath );
      // ResolveInstallPath combines with the install folder and keeps a forward slash as given.
      Assert.Equal( Path.Combine( dir, "sub/file" ), InstallLocation.ResolveInstallPath( "sub/file" ) );
    }



    [Fact]
    public void WorkSubdirectoryIsCreatedOnlyWhenAsked()
    {
      string expected = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ), "Dratedex", "iRingg" );
      Assert.Equal( expected, WorkFolder.WorkDirectoryPath );
      // True means the shared work folder exists or was created, which needs write access there.
      Assert.True( WorkFolder.TryEnsureWorkDirectory() );

      string name = "test-" + Guid.NewGuid().ToString( "N" );
      // With false the call only looks: it returns null for a missing folder and creates nothing.
      Assert.Null( WorkFolder.GetWorkSubdirectory( name, false ) );
      // The default argument creates the folder.
      DirectoryInfo created = WorkFolder.GetWorkSubdirectory( name );
      try
      {
        Assert.Equal( WorkFolder.ResolveWorkPath( name ), created.FullName );
        Assert.True( Directory.Exists( created.FullName ) );
        Assert.NotNull( WorkFolder.GetWorkSubdirectory( name, false ) );
      }
      finally
      {
        // Not recursive; the folder is still empty.
        created.Delete();
      }
    }



    [Fact]
    public void EndpointsCarryTheUserHashOrTheSystemName()
    {
      // The suffix argument becomes Suffix verbatim.
      ServiceEndpoint user = ServiceEndpoint.CreateUserEndpoint( "/ui" );
      // The user endpoint carries the lower-case MD5 hex of Environment.UserName, never the
      // readable name.
      Assert.Equal( Common.WinInterop.Cryptography.HashesEvaluator.GetMD5HashString( Environment.UserName ), user.UserName );
      Assert.Matches( "^[0-9a-f]{32}$", user.UserName );
      Assert.Equal( "iRinggSingleInstanceService", user.ServiceAddr );
      Assert.Equal( "/ui", user.Suffix );

      ServiceEndpoint system = ServiceEndpoint.CreateSystemEndpoint();
      Assert.Equal( "system", system.UserName );
      Assert.Equal( "iRinggService", system.ServiceAddr );
      Assert.Equal( "Dratedex", system.Domain );
      Assert.Equal( "iRingg", system.BaseUriStaticPart );
      // Domain and BaseUriStaticPart are fixed: their setters throw NotImplementedException.
      Assert.Throws<NotImplementedException>( () => system.Domain = "x" );
      Assert.Throws<NotImplementedException>( () => system.BaseUriStaticPart = "x" );
    }
  }
}
