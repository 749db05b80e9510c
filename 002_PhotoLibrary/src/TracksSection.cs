/*
 * Groups the media items of one section type into five collections of track groups. The
 * collections are keyed by a track's Title, Album, Artist and Genre, plus one keyed by Title,
 * Subtitle and DiscNumber together, and each chosen group is stored back on the track. AddTrack
 * places a track in every collection through GetOrCreateSubElement and subscribes to the track's
 * change events. Each handler then repeats that lookup for the collection or collections its field
 * feeds. RemoveTrack unsubscribes and clears the group references only when the base class reports
 * a removal, and the public GetOrAdd and Remove methods give callers the same lookup and removal.
 */
using WelteVio.Media;

namespace PhotoLibrary {
    /// <summary>
    /// A collection of tracks combined with a single collection present in the Playlist.
    /// For example, 'Movies', 'Music', 'Podcasts', etc
    /// </summary>
    public sealed class TracksSection : AlbumBase {
        /// <summary>
        /// Gets the type of the section.
        /// </summary>
        /// <value>The type of the section.</value>
        public TracksSectionType SectionType {
            get { return sectionType; }
        }

        /// <summary>
        /// Gets the albums.
        /// </summary>
        /// <value>The albums.</value>
        public TrackGroupCollection<UnknownAlbum2> Albums {
            get { return albums; }
        }

        /// <summary>
        /// Gets the artists.
        /// </summary>
        /// <value>The artists.</value>
        public TrackGroupCollection<UnknownArtist> Artists {
            get { return artists; }
        }
        
        /// <summary>
        /// Gets the genres.
        /// </summary>
        /// <value>The genres.</value>
        public TrackGroupCollection<UnknownGenre> Genres {
            get { return genres; }
        }

        /// <summary>
        /// Gets the playlists.
        /// </summary>
        /// <value>The playlists.</value>
        public TrackGroupCollection<UnknownComposer> Playlists {
            get { return playlists; }
        }

        /// <summary>
        /// Gets the groups built from title, subtitle and disc number.
        /// </summary>
        /// <value>The groups.</value>
        public TrackGroupCollection<ArtistAlbum> Tracks2 {
            // Unlike the other four collections, a group here depends on three track fields, so
            // changes to Title, Subtitle or DiscNumber all re-place a track in it.
            get { return tracks2; }
        }

        /// <summary>
        /// Fixed by the constructor; the class itself never reassigns it.
        /// </summary>
        protected TracksSectionType sectionType;
        /// <summary>
        /// Each collection holds at most one unnamed group, which GetOrCreateSubElement finds
        /// through FindFirstUnnamed and shares among all tracks whose key field is null.
        /// </summary>
        private TrackGroupCollection<UnknownAlbum2> albums = new TrackGroupCollection<UnknownAlbum2>();
        private TrackGroupCollection<UnknownArtist> artists = new TrackGroupCollection<UnknownArtist>();
        private TrackGroupCollection<UnknownGenre> genres = new TrackGroupCollection<UnknownGenre>();
        private TrackGroupCollection<UnknownComposer> playlists = new TrackGroupCollection<UnknownComposer>();
        private TrackGroupCollection<ArtistAlbum> tracks2 = new TrackGroupCollection<ArtistAlbum>();
        
        /// <summary>
        /// Initializes a new instance of the <see cref="TracksSection"/> class.
        /// </summary>
        /// <param name="sectionType">Section type.</param>
        public TracksSection(TracksSectionType sectionType) : base(GetSectionTitle(sectionType, false)) {
            this.sectionType = sectionType;
        }
        
        /// <summary>
        /// Gets the default name for this section.
        /// </summary>
        /// <returns>The name.</returns>
        protected override string GetDefaultName() {
            return GetUnknownName();
        }

        private static string GetUnknownName() {
            return "Unknown";
        }

        /// <summary>
        /// Handles the specified track.
        /// </summary>
        /// <param name="track">New track.</param>
        internal override void AddTrack(MediaItem track) {
            // The base class registers the track before the five groups are chosen.
            base.AddTrack(track);

            // Album
            track.Movie = this.GetOrCreateSubElement(albums, track.Title == null ? null : new UnknownAlbum2(track.Title), track.Movie);

            // Artist
            track.AlbumRef = this.GetOrCreateSubElement(artists, track.Album == null ? null : new UnknownArtist(track.Album), track.AlbumRef);

            // Genre
            track.ArtistRef = this.GetOrCreateSubElement(genres, track.Artist == null ? null : new UnknownGenre(track.Artist), track.ArtistRef);
            
            // Playlist
            track.GenreRef = this.GetOrCreateSubElement(playlists, track.Genre == null ? null : new UnknownComposer(track.Genre), track.GenreRef);

            // Title, subtitle and disc number
            track.EpisodeRef = this.GetOrCreateSubElement(tracks2, (track.Title == null && track.Subtitle == null) ? null : new ArtistAlbum(track.Title, track.Subtitle, track.DiscNumber), track.EpisodeRef);

            // Listener
            track.TitleChanged += this.OnTitleChanged;
            track.AlbumChanged += this.OnAlbumChanged;
            track.SubtitleChanged += this.OnSubtitleChanged;
            track.ArtistChanged += this.OnArtistChanged;
            track.GenreChanged += this.OnGenreChanged;
            track.DiscNumberChanged += this.OnDiscNumberChanged;
        }

        /// <summary>
        /// Handles the specified track.
        /// </summary>
        /// <param name="track">Track removed.</param>
        internal override bool RemoveTrack(MediaItem track) {
            bool ok = base.RemoveTrack(track);
            
            // When the base class does not report the track as removed, the track keeps its
            // handlers and its group references unchanged.
            if (ok) {
                track.TitleChanged -= this.OnTitleChanged;
                track.AlbumChanged -= this.OnAlbumChanged;
                track.SubtitleChanged -= this.OnSubtitleChanged;
                track.ArtistChanged -= this.OnArtistChanged;
                track.GenreChanged -= this.OnGenreChanged;
                track.DiscNumberChanged -= this.OnDiscNumberChanged;
                
                // Album
                track.Movie = null;
                
                // Artist
                track.AlbumRef = null;

                // Genre
                track.ArtistRef = null;
                
                // Playlist
                track.GenreRef = null;

                // Title, subtitle and disc number
                track.EpisodeRef = null;
            }
            
            return ok;
        }

        /// <summary>
        /// Resolves a group in four steps: the unnamed group if child is null or has the same
        /// SafeName under list.Comparer, else an existing group with child's SafeName, else current
        /// if the list still holds it, else child itself. A result is added with Parent set to this
        /// only when it was not already in the list. For example, adding two tracks titled "X" to
        /// an empty collection adds the first track's child and returns that same group for the
        /// second, discarding the second child.
        /// </summary>
        private T GetOrCreateSubElement<T>(TrackGroupCollection<T> list, T child, T current = null) where T : TrackGroup, new() {
            T result;
            // When no unnamed group exists, a fresh one is built but joins the list only if the
            // first branch selects it, so the unnamed group is created lazily.
            T unnamed = list.FindFirstUnnamed() as T;
            bool isNew = unnamed == null;

            if (isNew) {
                unnamed = new T();
            }

            // The first branch keeps isNew from the lookup above, so an existing unnamed group is
            // reused and never added twice.
            if (child == null || list.Comparer.Equals(child.SafeName, unnamed.SafeName)) {
                result = unnamed;
            } else if (list.TryGetValue(child.SafeName, out result)) {
                isNew = false;
            } else if (current != null && list.Contains(current)) {
                result = current;
                isNew = false;
            } else {
                result = child;
                isNew = true;
            }

            if (isNew) {
                result.Parent = this;
                list.Add(result);
            }

            return result;
        }

        private bool RemoveSubElement<T>(TrackGroupCollection<T> list, T group) where T : TrackGroup {
            bool removed;

            // A null group is reported as not removed, with no change to the list.
            if (group == null) {
                removed = false;
            } else {
                removed = list.Remove(group);

                if (removed) {
                    // Every track still held by the removed group is marked finished and locked.
                    for (int i = 0; i < group.Tracks.Count; i++) {
                        group.Tracks[i].MarkFinished();
                        group.Tracks[i].Lock();
                    }

                    // Cleared only after a successful removal, so a group that was not in this
                    // list keeps its parent.
                    group.Parent = null;
                }
            }

            return removed;
        }

        /// <summary>
        /// Handlers pass null as current, so a changed value is always resolved by name, falling
        /// back to the unnamed group or adding a new group.
        /// </summary>
        private void OnTitleChanged(MediaItem track, string newValue, string oldValue) {
            track.Movie = this.GetOrCreateSubElement(albums, newValue == null ? null : new UnknownAlbum2(newValue), null);
            // Title also feeds the combined group, built here from the new title and the track's
            // present Subtitle and DiscNumber.
            track.EpisodeRef = this.GetOrCreateSubElement(tracks2, (newValue == null && track.Subtitle == null) ? null : new ArtistAlbum(newValue, track.Subtitle, track.DiscNumber), null);
        }

        private void OnSubtitleChanged(MediaItem track, string newValue, string oldValue) {
            track.EpisodeRef = this.GetOrCreateSubElement(tracks2, (track.Title == null && newValue == null) ? null : new ArtistAlbum(track.Title, newValue, track.DiscNumber), null);
        }

        private void OnAlbumChanged(MediaItem track, string newValue, string oldValue) {
            track.AlbumRef = this.GetOrCreateSubElement(artists, newValue == null ? null : new UnknownArtist(newValue), null);
        }

        private void OnArtistChanged(MediaItem track, string newValue, string oldValue) {
            track.ArtistRef = this.GetOrCreateSubElement(genres, newValue == null ? null : new UnknownGenre(newValue), null);
        }

        private void OnGenreChanged(MediaItem track, string newValue, string oldValue) {
            track.GenreRef = this.GetOrCreateSubElement(playlists, newValue == null ? null : new UnknownComposer(newValue), null);
        }

        /// <summary>
        /// A disc number change alone moves a track to a different combined group only when Title
        /// or Subtitle is set; otherwise the track stays in the unnamed group.
        /// </summary>
        private void OnDiscNumberChanged(MediaItem track, uint newValue, uint oldValue) {
            track.EpisodeRef = this.GetOrCreateSubElement(tracks2, (track.Title == null && track.Subtitle == null) ? null : new ArtistAlbum(track.Title, track.Subtitle, newValue), null);
        }

        /// <summary>
        /// A section is its own album container, so a lookup for one ends at this object.
        /// </summary>
        internal override TracksSection FindAlbumContainer() {
            return this;
        }

        /// <summary>
        /// Gets the title for the specified section type.
        /// </summary>
        /// <param name="sectionType">Section type.</param>
        /// <param name="useUnknown">Whether an unknown section type gets the default name instead of null.</param>
        /// <returns>The title.</returns>
        public static string GetSectionTitle(TracksSectionType sectionType, bool useUnknown = false) {
            string title;

            switch (sectionType) {
            case TracksSectionType.Audio:
                title = "Music";
                break;
            case TracksSectionType.Video:
                title = "Movies";
                break;
            case TracksSectionType.HomeVideos:
                title = "Home Videos";
                break;
            case TracksSectionType.AudioAndVideo:
                title = "Music Videos";
                break;
            case TracksSectionType.Podcast:
                title = "Podcasts";
                break;
            case TracksSectionType.VideoPodcast:
                title = "Video Podcasts";
                break;
            case TracksSectionType.TVShow:
                title = "TV Shows";
                break;
            case TracksSectionType.Book:
                title = "Books";
                break;
            case TracksSectionType.Audiobook:
                title = "Audiobooks";
                break;
            case TracksSectionType.Ringtone:
                title = "Ringtones";
                break;
            case TracksSectionType.ItunesU:
                title = "iTunes U";
                break;
            case TracksSectionType.VoiceMemo:
                title = "Voice Memos";
                break;
            default:
                // Callers choose between a null title and the "Unknown" name for section types not
                // listed above.
                title = useUnknown ? GetUnknownName() : null;
                break;
            }

            return title;
        }

        /// <summary>
        /// Always passes a non-null child, so a name equal to the unnamed group's SafeName returns
        /// that group and any other name returns the existing or new named group.
        /// </summary>
        public TrackGroup GetOrAddAlbum(string name) {
            return this.GetOrCreateSubElement(albums, new UnknownAlbum2(name), null);
        }

        public TrackGroup GetOrAddArtist(string name) {
            return this.GetOrCreateSubElement(artists, new UnknownArtist(name), null);
        }

        public TrackGroup GetOrAddGenre(string name) {
            return this.GetOrCreateSubElement(genres, new UnknownGenre(name), null);
        }

        public TrackGroup GetOrAddPlaylist(string name) {
            return this.GetOrCreateSubElement(playlists, new UnknownComposer(name), null);
        }

        /// <summary>
        /// Uses the one-argument ArtistAlbum constructor, so the group is built from a name alone
        /// rather than from title, subtitle and disc number.
        /// </summary>
        public TrackGroup GetOrAddTrack(string name) {
            return this.GetOrCreateSubElement(tracks2, new ArtistAlbum(name), null);
        }

        /// <summary>
        /// Each Remove method returns false for null or for a group not in its collection, and
        /// otherwise finishes and locks the group's tracks as RemoveSubElement does.
        /// </summary>
        public bool RemoveAlbum(UnknownAlbum2 group) {
            return this.RemoveSubElement(albums, group);
        }

        public bool RemoveArtist(UnknownArtist group) {
            return this.RemoveSubElement(artists, group);
        }

        public bool RemoveGenre(UnknownGenre group) {
            return this.RemoveSubElement(genres, group);
        }

        public bool RemovePlaylist(UnknownComposer group) {
            return this.RemoveSubElement(playlists, group);
        }

        public bool RemoveTrack(ArtistAlbum group) {
            return this.RemoveSubElement(tracks2, group);
        }
    }
}
