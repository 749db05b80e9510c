namespace Common.WinInterop.Cryptography
{
  using System;
  using System.IO;
  using System.Security.Cryptography;
  using System.Text;



  public static class HashesEvaluator
  {
    /// <summary>
    /// The MD5 of the UTF-8 bytes of <paramref name="value"/> as a lower-case hex string.
    /// </summary>
    public static string GetMD5HashString( string value )
    {
      using( var md5 = MD5.Create() )
        return ToHexString( md5.ComputeHash( Encoding.UTF8.GetBytes( value ?? string.Empty ) ) );
    }   // GetMD5HashString



    /// <summary>
    /// The MD5 of the rest of <paramref name="stream"/> as a lower-case hex string.
    /// </summary>
    public static string GetMD5HashString( Stream stream )
    {
      using( var md5 = MD5.Create() )
        return ToHexString( md5.ComputeHash( stream ) );
    }   // GetMD5HashString



    private static string ToHexString( byte[] hash )
    {
      var builder = new StringBuilder( hash.Length * 2 );
      foreach( byte b in hash )
        builder.Append( b.ToString( "x2" ) );
      return builder.ToString();
    }   // ToHexString
  }   // class HashesEvaluator
}   // namespace Common.WinInterop.Cryptography
