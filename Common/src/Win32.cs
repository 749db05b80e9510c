namespace Common.WinInterop.Win32
{
  using System;
  using System.Runtime.InteropServices;



  public static class NativeCode
  {
    /// <summary>
    /// The handle of a module already loaded into the process (kernel32's GetModuleHandle).
    /// </summary>
    [DllImport( "kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true )]
    public static extern IntPtr GetModuleHandle( string moduleName );

    /// <summary>
    /// The address of an exported function or variable of a module (kernel32's GetProcAddress).
    /// </summary>
    [DllImport( "kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true )]
    public static extern IntPtr GetProcAddress( IntPtr module, string procName );
  }   // class NativeCode



  public enum Platform
  {
    X86,
    X64,
  }   // enum Platform



  public static class PlistReader
  {
    /// <summary>
    /// The platform of this process, which decides the width of native counts and ranges.
    /// </summary>
    public static Platform CurrentPlatform
    {
      get { return IntPtr.Size == 8 ? Platform.X64 : Platform.X86; }
    }   // CurrentPlatform
  }   // class PlistReader
}   // namespace Common.WinInterop.Win32
