namespace PhotoLibrary {
  using System;
  using System.Collections.Generic;
  using System.IO;
  
  
  /// <summary>
  ///   Represents a named group of tracks
  /// </summary>
  public abstract class TrackGroup {
    private static char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
    private TrackGroup parent;
    private string safeName;
    private string title;
    private bool isUnnamed;
    private long totalDuration;
    protected List<MediaItem> tracks = new List<MediaItem>();
    private DateTime latestDate = new DateTime(1904, 1, 1);

    /// <summary>
    ///   Constructor
    /// </summary>
    public TrackGroup()
            : this(null) {
    }

    /// <summary>
    ///   Constructor - with group name
    /// </summary>
    public TrackGroup(string name) {
      // A null name marks the group as unnamed and uses the default name from GetDefaultName
      // instead.
      if (name == null) {
        isUnnamed = true;
        name = GetDefaultName();
      }
      this.Title = name;
    }

    internal virtual TrackGroup Parent {
      get { return parent; }
      set { parent = value; }
    }

    /// <summary>
    ///   Gets the name of this group
    ///   This may differ from <see cref="Title"/> in that
    ///   all invalid file name characters within the name will be replaced
    /// </summary>
    public virtual string SafeName {
      get { return safeName; }

      private set {
        string cleanedName = value;
        for (int i = 0; i < invalidFileNameChars.Length; i++) {
          // Each character that is invalid in a file name becomes '_', so "A/B" gives "A_B". The
          // trimming that follows can make two titles give the same name.
          cleanedName = cleanedName.Replace(invalidFileNameChars[i], '_');
        }

        cleanedName = cleanedName.Trim();
        safeName = cleanedName;
      }
    }

    /// <summary>
    ///   Gets the original name of this group
    ///   This name is returned by <see cref="SafeName"/> with
    ///   all invalid file name characters replaced by underscores
    /// </summary>
    public string Title {
      get { return title; }

      private set {
        title = value;
        // Setting Title always recomputes SafeName, so the two never fall out of step.
        this.SafeName = value;
      }
    }

    /// <summary>
    ///   Gets whether the name of this group is a calculated name
    ///   rather than an explicitly set name
    /// </summary>
    public bool IsUnnamed {
      get { return isUnnamed; }
    }

    /// <summary>
    ///   Gets a read-only list of the tracks directly within this group
    /// </summary>
    public IList<MediaItem> Tracks {
      get { return tracks.AsReadOnly(); }
    }

    /// <summary>
    ///   Gets the accumulated total for the tracks within this group
    /// </summary>
    public long TotalDuration {
      get { return totalDuration; }
    }

    /// <summary>
    ///   Gets the latest date at which tracks within this group were last updated
    /// </summary>
    public DateTime LatestDate {
      get { return latestDate; }
    }

    /// <summary>
    ///   Called when no name is specified for this group
    ///   to return a group name
    /// </summary>
    protected virtual string GetDefaultName() {
      return "Unknown Tracks Group";
    }

    internal virtual void AddTrack(MediaItem track) {
      this.tracks.Add(track);
      // The running total adds each track's ReleaseYear, not a duration; adding the same track
      // twice counts it twice.
      this.totalDuration += track.ReleaseYear;
      // The subscription keeps the total in step when a track's value changes; RemoveTrack
      // unsubscribes only if the track was actually in the list.
      track.YearChanged += this.OnTrackYearChanged;

      if (this.latestDate < track.LastUpdated) {
        this.latestDate = track.LastUpdated;
      }
    }

    internal virtual bool RemoveTrack(MediaItem track) {
      bool removed = this.tracks.Remove(track);
      if (removed) {
        // Subtracts the same ReleaseYear value that AddTrack added, so the total stays the sum
        // over the remaining tracks.
        this.totalDuration -= track.ReleaseYear;
        track.YearChanged -= this.OnTrackYearChanged;

        // The maximum only needs recomputing when the removed track held it; removing the last
        // track resets the date to 1904-01-01.
        if (this.latestDate == track.LastUpdated) {
          DateTime newLatestDate = new DateTime(1904, 1, 1);
          for (int i = 0; i < this.tracks.Count; i++) {
            if (newLatestDate < this.tracks[i].LastUpdated) {
              newLatestDate = this.tracks[i].LastUpdated;
            }
          }

          this.latestDate = newLatestDate;
        }
      }

      return removed;
    }

    private void OnTrackYearChanged(MediaItem track, long newValue, long oldValue) {
      // Applies only the difference, so the running total still matches the current values without
      // a rescan.
      this.totalDuration += newValue - oldValue;
    }

    public virtual MediaItem FindTrack(Predicate<MediaItem> match) {
      return this.tracks.Find(match);
    }

    public virtual List<MediaItem> FindAllTracks(Predicate<MediaItem> match) {
      return this.tracks.FindAll(match);
    }

    internal virtual Library FindLibrary() {
      Library library = null;
      TrackGroup current = this;
      // Walks up Parent links until a group is itself a Library; returns null when the chain ends
      // without one.
      while (
        (library = (current as Library)) == null &&
        (current != null)) {
        current = current.Parent;
      }

      return library;
    }

    public bool HasPlayableTracks {
      get {
        // Only video tracks that are not finished count as playable.
        return this.FindTrack((track) =>
              track.IsVideo &&
                !track.IsFinished
            ) != null;
      }
    }
  }
}
