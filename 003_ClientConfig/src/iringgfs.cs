namespace ClientConfig
{
  using System;
  using System.IO;

  using Common.Core.WCFHelpers;
  using Common.WinInterop.Cryptography;





  public sealed class InstallLocation
  {
    private static string installDirectoryPath;





    /// <summary>
    /// Default static constructor.
    /// </summary>
    static InstallLocation()
    {
      // The path is taken from the assembly holding this class, not the entry executable, so every
      // ResolveInstallPath result is relative to wherever this assembly is loaded from.
      InstallDirectoryPath = Path.GetDirectoryName( System.Reflection.Assembly.GetExecutingAssembly().Location );
    }   // static InstallLocation()





    public static string InstallDirectoryPath
    {
      get { return installDirectoryPath; }
      private set { installDirectoryPath = value; }
    }   // InstallDirectoryPath





    public static string ResolveInstallPath( string path )
    {
      // If path is absolute, Path.Combine returns it as is and the install directory is ignored; a
      // null path throws ArgumentNullException.
      return Path.Combine( InstallDirectoryPath, path );
    }   // ResolveInstallPath


  }   // class InstallLocation
}   // namespace ClientConfig

namespace ClientConfig
{
  using System;
  using System.IO;
  using System.Xml.Serialization;



  /// <summary>
  /// Contains 'static' methods and corresponding variables to get paths to specified files or directory 
  /// structures which are located in the common work directory.
  /// </summary>
  public sealed class WorkFolder
  {
    private static string workDirectoryPath;





    /// <summary>
    /// Default static constructor.
    /// </summary>
    static WorkFolder()
    {
      WorkDirectoryPath = Path.Combine(
        Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ),
        Path.Combine( AppConstants.CompanyName, AppConstants.ProductName ) );

      // The static constructor runs once per AppDomain, so if creation fails here the folder stays
      // missing until GetWorkDirectory or TryEnsureWorkDirectory is called with create set to
      // true.
      if ( Directory.Exists( WorkDirectoryPath ) )
        return;

      // Failures are swallowed because an exception escaping a static constructor would become a
      // TypeInitializationException, and every later use of WorkFolder in this AppDomain would
      // keep throwing it.
      try
      {
        Directory.CreateDirectory( WorkDirectoryPath );
      }
      catch ( Exception )
      { }
    }   // static WorkFolder()
    #region Properties

    public static string WorkDirectoryPath
    {
      get { return workDirectoryPath; }
      private set { workDirectoryPath = value; }
    }   // WorkDirectoryPath
    #endregion Properties
    #region Methods



    public static DirectoryInfo GetWorkDirectory( bool create = true )
    {
      return GetDirectory( WorkDirectoryPath, create );
    }   // GetWorkDirectory



    /// <summary>
    /// Returns a <see cref="DirectoryInfo"/> object that corresponds to the directory specified by <paramref name="path"/>
    /// </summary>
    /// <param name="path">a relative path of the directory</param>
    /// <param name="create">shows whether need to create a directory (in case it does not exist).</param>
    /// <returns>a <see cref="DirectoryInfo"/> object that corresponds to the directory specified by <paramref name="path"/></returns>
    public static DirectoryInfo GetWorkSubdirectory( string path, bool create = true )
    {
      return GetDirectory(ResolveWorkPath(path), create );
    }   // GetWorkSubdirectory



    private static DirectoryInfo GetDirectory( string fullPath, bool create )
    {
      try
      {
        DirectoryInfo dirInfo = new DirectoryInfo( fullPath );
        if ( dirInfo.Exists )
          return dirInfo;

        if ( create )
        {
          // Creating a directory that already exists does not fail, so a concurrent creator
          // between the Exists check and this call is tolerated.
          dirInfo.Create();
          return dirInfo;
        }

        // Null is returned only when the directory does not exist and create is false.
        return null;
      }
      catch
      {
        // Any failure, such as access denied or an invalid path, is reported the same way as
        // "missing and not created", so a null result cannot tell these cases apart.
        return null;
      }
    }   // GetDirectory



    /// <summary>
    /// Checks if directory specified by <see cref="WorkDirectoryPath"/> exists. If it does not, creates the directory.
    /// </summary>
    /// <returns>Indicates whether directory specified by <see cref="WorkDirectoryPath"/> exists (or has been successfully created).</returns>
    public static bool TryEnsureWorkDirectory( bool create = true )
    {
      try
      {
        if ( Directory.Exists( WorkDirectoryPath ) )
          return true;

        if ( create )
        {
          // The returned DirectoryInfo is not needed; success is signalled by reaching the return
          // without an exception.
          Directory.CreateDirectory( WorkDirectoryPath );
          return true;
        }

        return false;
      }
      catch
      {
        return false;
      }
    }   // TryEnsureWorkDirectory



    /// <summary>
    /// Builds a path inside the <see cref="WorkDirectoryPath"/> from the specified <paramref name="path"/>. The value of the <paramref name="path"/>
    /// should represent a relative path. E.g. "block1\file1.txt". In case if <paramref name="path"/> represents an absolute path, e.g. "d:\temp", 
    /// the behavior of the method will be undefined
    /// </summary>
    /// <param name="path">a relative path; example: "block1\dir2\file1.txt" </param>
    /// <returns>Builds a path inside the <see cref="WorkDirectoryPath"/> from the specified <paramref name="path"/></returns>
    public static string ResolveWorkPath( string path )
    {
      // A null path throws ArgumentNullException here, before anything is read from disk.
      return Path.Combine(WorkDirectoryPath, path );
    }   // ResolveWorkPath

    #endregion Methods
  }   // class WorkFolder
}   // namespace ClientConfig

namespace ClientConfig
{
  using System;

  using Common.Core.WCFHelpers;


  /// <summary>
  /// Contains implementation of the <see cref="WCFUriBase"/> class.
  /// </summary>
  public sealed class ServiceEndpoint : WCFUriBase
  {
    /// <summary>
    /// The field initializer hashes Environment.UserName once when the type is first used, so a
    /// different user in the same process still gets the first user's hash unless the
    /// CurrentUserHash setter is called.
    /// </summary>
    private static string currentUserHash = Common.WinInterop.Cryptography.HashesEvaluator.GetMD5HashString(Environment.UserName);
    private static string systemUserName = "system";
    #region Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    public ServiceEndpoint()
    { }
    #endregion Constructors





    public static string CurrentUserHash
    {
      get { return currentUserHash; }
      // Setting this changes the UserName of every user endpoint created afterwards; endpoints
      // that already exist keep their old value.
      set { currentUserHash = value; }
    }   // CurrentUserHash



    public static string SystemUserName
    {
      get { return systemUserName; }
      set { systemUserName = value; }
    }   // SystemUserName





    #region WCFUriBase implementation
    /// <summary>
    /// Returns the domain name.
    /// </summary>
    /// <exception cref="NotImplementedException">Setter is not implemented.</exception>
    public override string Domain
    {
      get { return AppConstants.CompanyName; }
      // The value is fixed, so any assignment, including one made by a serializer, throws.
      set { throw new NotImplementedException(); }
    }   // Domain



    /// <summary>
    /// Returns the folder name, which should be used for forming all the endpoint uri addresses.
    /// </summary>
    /// <exception cref="NotImplementedException">Setter is not implemented.</exception>
    public override string BaseUriStaticPart
    {
      get { return AppConstants.ProductName; }
      set { throw new NotImplementedException(); }
    }   // BaseUriStaticPart
    #endregion WCFUriBase implementation
    #region Methods



    /// <summary>
    /// Creates an instance of the <see cref="ServiceEndpoint"/> class with
    /// the suffix and <see cref="CurrentUserHash"/> set to correct values.
    /// </summary>
    /// <param name="suffix">a value for the suffix property.</param>
    /// <returns>An instance of the <see cref="ServiceEndpoint"/> class.</returns>
    public static ServiceEndpoint CreateUserEndpoint( string suffix )
    {
      // The user name is a hash, so each user gets a separate single-instance service name on the
      // same machine.
      return new ServiceEndpoint {
        UserName = CurrentUserHash,
        ServiceAddr = "iRinggSingleInstanceService",
        Suffix = suffix
      };
    }   // CreateUserEndpoint



    /// <summary>
    /// Creates an instance of the <see cref="ServiceEndpoint"/> class with 
    /// the user name set to <see cref="SystemUserName"/>.
    /// </summary>
    /// <returns>An instance of the <see cref="ServiceEndpoint"/> class.</returns>
    public static ServiceEndpoint CreateSystemEndpoint()
    {
      // No Suffix is set, so system endpoints keep whatever default WCFUriBase gives that
      // property.
      return new ServiceEndpoint {
        UserName = SystemUserName,
        ServiceAddr = "iRinggService"
      };
    }   // CreateSystemEndpoint

    #endregion Methods
  }   // class ServiceEndpoint
}   // namespace ClientConfig

namespace ClientConfig
{
  using System;
  using System.IO;
  using System.Linq;



  public static class AppConstants
  {
    public const string CompanyName = "Dratedex";
    public const string ProductName = "iRingg";
    public const string ProductExecutable = "iRingg.exe";
    public const string CompatibilityManagerExecutable = "CompatibilityManager.exe";
  }   // class AppConstants
}   // namespace ClientConfig
