namespace Common.Core.Types
{
  using System;



  /// <summary>
  /// A half-open range [From, To).
  /// </summary>
  public class Range<T> where T : IComparable<T>
  {
    public Range( T from, T to )
    {
      From = from;
      To = to;
    }   // Range



    public T From { get; private set; }

    public T To { get; private set; }



    public bool Contains( T value )
    {
      return From.CompareTo( value ) <= 0 && value.CompareTo( To ) < 0;
    }   // Contains



    public bool Overlaps( Range<T> other )
    {
      return From.CompareTo( other.To ) < 0 && other.From.CompareTo( To ) < 0;
    }   // Overlaps



    /// <summary>
    /// True when the ranges overlap or one ends where the other starts (0..10 and 10..20).
    /// </summary>
    public bool OverlapsOrIsTangential( Range<T> other )
    {
      return From.CompareTo( other.To ) <= 0 && other.From.CompareTo( To ) <= 0;
    }   // OverlapsOrIsTangential



    /// <summary>
    /// The smallest range that covers both.
    /// </summary>
    public Range<T> Union( Range<T> other )
    {
      return new Range<T>( Min( From, other.From ), Max( To, other.To ) );
    }   // Union



    /// <summary>
    /// Splits the range at <paramref name="point"/>: [0] is the part below it, [1] the rest.
    /// </summary>
    public Range<T>[] Split( T point )
    {
      T at = Max( From, Min( To, point ) );
      return new[] { new Range<T>( From, at ), new Range<T>( at, To ) };
    }   // Split



    private static T Min( T a, T b ) { return a.CompareTo( b ) <= 0 ? a : b; }

    private static T Max( T a, T b ) { return a.CompareTo( b ) >= 0 ? a : b; }
  }   // class Range



  public class Int64Range : Range<long>
  {
    public Int64Range( long from, long to )
      : base( from, to )
    { }



    public long Length
    {
      get { return To - From; }
    }   // Length



    public static Int64Range FromRange( Range<long> range )
    {
      return range as Int64Range ?? new Int64Range( range.From, range.To );
    }   // FromRange
  }   // class Int64Range
}   // namespace Common.Core.Types
