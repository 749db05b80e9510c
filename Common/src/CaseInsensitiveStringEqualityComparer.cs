namespace Common.Core.Comparison.EqualityComparers
{
  using System;
  using System.Collections.Generic;



  /// <summary>
  /// Compares strings ignoring case; equal strings get equal hash codes.
  /// </summary>
  public class CaseInsensitiveStringEqualityComparer : IEqualityComparer<string>
  {
    public bool Equals( string x, string y )
    {
      return StringComparer.OrdinalIgnoreCase.Equals( x, y );
    }   // Equals



    public int GetHashCode( string value )
    {
      return value == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode( value );
    }   // GetHashCode
  }   // class CaseInsensitiveStringEqualityComparer
}   // namespace Common.Core.Comparison.EqualityComparers
