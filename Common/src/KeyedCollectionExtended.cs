namespace Common.Core.Collections
{
  using System.Collections.Generic;
  using System.Collections.ObjectModel;



  /// <summary>
  /// A <see cref="KeyedCollection{TKey,TItem}"/> that can also look an item up without throwing.
  /// </summary>
  public abstract class KeyedCollectionExtended<TKey, TItem> : KeyedCollection<TKey, TItem>
  {
    protected KeyedCollectionExtended( IEqualityComparer<TKey> comparer, int dictionaryCreationThreshold )
      : base( comparer, dictionaryCreationThreshold )
    { }



    public bool TryGetValue( TKey key, out TItem item )
    {
      if ( Dictionary != null )
        return Dictionary.TryGetValue( key, out item );

      // Below the creation threshold there is no dictionary yet: scan the items.
      foreach ( TItem candidate in Items )
      {
        if ( Comparer.Equals( GetKeyForItem( candidate ), key ) )
        {
          item = candidate;
          return true;
        }
      }
      item = default( TItem );
      return false;
    }   // TryGetValue
  }   // class KeyedCollectionExtended
}   // namespace Common.Core.Collections
