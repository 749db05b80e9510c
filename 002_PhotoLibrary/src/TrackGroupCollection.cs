/*
 * Holds track groups keyed by each group's SafeName, compared case-insensitively, and can find the
 * first group whose name was generated rather than given.
 */
namespace PhotoLibrary {
  using Common.Core;
  using Common.Core.Collections;
  using Common.Core.Comparison.EqualityComparers;
  
  
  /// <summary>
  ///   Describes a collection of track groups keyed by name
  /// </summary>
  public sealed class TrackGroupCollection<TGroup> : KeyedCollectionExtended<string, TGroup> where TGroup : TrackGroup {
    public TrackGroupCollection() : base(new CaseInsensitiveStringEqualityComparer(), 10) {
    }

    /// <summary>
    /// Scans in index order and returns null when every group has an explicit name.
    /// </summary>
    public TrackGroup FindFirstUnnamed() {
      TrackGroup unnamedGroup = null;
      for (int i = 0; i < this.Count; i++) {
        if (this[i].IsUnnamed) {
          unnamedGroup = this[i];
          break;
        }
      }

      return unnamedGroup;
    }

    /// <summary>
    /// Because the key is SafeName, titles such as "a/b" and "A_b" give the same key.
    /// </summary>
    protected override string GetKeyForItem(TGroup item) {
      return item.SafeName;
    }
  }
}
