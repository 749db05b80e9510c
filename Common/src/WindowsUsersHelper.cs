namespace Common.WinInterop.Helpers
{
  using System.Security.Principal;



  public static class WindowsUsersHelper
  {
    /// <summary>
    /// Whether the user this process runs as is in <paramref name="role"/>. Under UAC an
    /// administrator's unelevated token is not in <see cref="WindowsBuiltInRole.Administrator"/>.
    /// </summary>
    public static bool IsCurrentUserInRole( WindowsBuiltInRole role )
    {
      using( WindowsIdentity identity = WindowsIdentity.GetCurrent() )
        return new WindowsPrincipal( identity ).IsInRole( role );
    }   // IsCurrentUserInRole
  }   // class WindowsUsersHelper
}   // namespace Common.WinInterop.Helpers
