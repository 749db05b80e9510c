/*
 * Holds one library media item: its tag text, technical stats, links to grouping objects, an
 * optional open file stream, and change, finish, name and lock flags. Items come either from an
 * ITrackMetadata source or, through Create, as standalone items tied to a group and registered
 * with the library. Setters for linked text and the media type raise change events carrying the
 * new and old values, and the group reference setters keep each group's track list in step.
 * CreateTagData snapshots a standalone item (plus tags read from its stream) into TrackMetadata,
 * and CopyFrom writes saved values back and raises Saved. MarkFinished must run before TryClose
 * will close anything, and SetName before CreateNamedTagData returns data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Common.Core;
using WelteVio.Media;

namespace PhotoLibrary
{
    /// <summary>
    /// Mutable item shared with groups and the library; the change events let listeners react to
    /// edits made through the setters, but plain fields written directly raise nothing.
    /// </summary>
    public sealed class MediaItem
    {
        #region Private Fields

        private byte[] _mainArtwork;
        private TimeSpan _duration;
        private string _description;
        private string _description_long;
        private string _extended_content_rating;

        private List<string> _cast;
        private List<string> _directors;
        private List<string> _screenwriters;
        private List<string> _producers;
        private TrackInfo _trackStats;
        /// <summary>
        /// Null means the item is standalone; IsStandalone, IsChanged, SourceSize and CreateTagData
        /// all branch on it.
        /// </summary>
        private ITrackMetadata _source;
        private string _name;
        /// <summary>
        /// Derived value, rebuilt by UpdateFileName whenever Name or FilePath is set; never
        /// assigned from outside.
        /// </summary>
        private string _fileName;
        private String _TvShowName;
        private Nullable<int> _TvShowSeason;
        private Nullable<int> _TvShowSeries;

        private ulong _totalTimeMs;
        private uint _trackNumber;

        private int _channels;
        private int _sampleRate;
        private int _bitrate;

        private int _audioFormat;

        private UnknownAlbum2 _movie;
        private UnknownArtist _albumRef;
        private UnknownGenre _artistRef;
        private UnknownComposer _genreRef;
        private ArtistAlbum _episodeRef;
        private string _title;
        private string _album;
        private string _artist;
        private string _genre;
        private string _subtitle;
        private uint _discNumber;
        private bool _isVideo;
        private TracksSectionType _mediaType;
        private string _filePath;
        private long _releaseYear;
        private DateTime _lastUpdated;
        private FileStream _stream;
        /// <summary>
        /// Set by MarkUpdated and cleared by a successful CopyFrom; IsChanged combines it with
        /// IsStandalone.
        /// </summary>
        private bool _isChanged;
        /// <summary>
        /// Once set by MarkFinished it is never cleared here, so TryClose keeps succeeding on later
        /// calls.
        /// </summary>
        private bool _isFinished;
        /// <summary>
        /// True after SetName receives a non-null name, false again after a successful
        /// ResetHasName; gates CreateNamedTagData.
        /// </summary>
        private bool _hasName;
        /// <summary>
        /// Lock flag touched only through Interlocked calls: 0 means unlocked, any other value
        /// locked.
        /// </summary>
        private Int32 _locked;

        #endregion

        #region Public Properties

        /// <summary>
        /// Raised by TryClose, CreateTagData and CreateNamedTagData before they read the item, so
        /// handlers can update it first.
        /// </summary>
        internal event System.Action<MediaItem> Refreshed;
        /// <summary>
        /// Raised by NotifySaved, CopyFrom and ResetHasName with the success flag, whether or not
        /// the save succeeded.
        /// </summary>
        internal event Common.Core.Action<MediaItem, bool> Saved;
        internal event Common.Core.Action<MediaItem, long, long> YearChanged;
        internal event Common.Core.Action<MediaItem, string, string> TitleChanged;
        internal event Common.Core.Action<MediaItem, string, string> AlbumChanged;
        internal event Common.Core.Action<MediaItem, string, string> SubtitleChanged;
        internal event Common.Core.Action<MediaItem, string, string> ArtistChanged;
        internal event Common.Core.Action<MediaItem, string, string> GenreChanged;
        internal event Common.Core.Action<MediaItem, uint, uint> DiscNumberChanged;
        internal event Common.Core.Action<MediaItem, TracksSectionType, TracksSectionType> MediaTypeChanged;

        #region Metadata properties
        /// <summary>
        /// The Track artwork...
        /// </summary>
        public byte[] MainArtwork
        {
            get { return _mainArtwork; }
            set { _mainArtwork = value; }
        }

        public System.TimeSpan Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        /// <summary>
        /// short description of the track or movie.
        /// </summary>
        public string Description
        {
            get { return _description; }
            // Only LoadFrom(string[], long[]) assigns this and the other description and credit
            // fields.
            private set { _description = value; }
        }

        /// <summary>
        /// long description of the track or movie.
        /// </summary>
        public string Description_long
        {
            get { return _description_long; }
            private set { _description_long = value; }
        }
        public string Extended_content_rating
        {
            get { return _extended_content_rating; }
            private set { _extended_content_rating = value; }
        }

        public List<string> Cast
        {
            get { return _cast; }
            private set { _cast = value; }
        }

        public List<string> Directors
        {
            get { return _directors; }
            private set { _directors = value; }
        }

        public List<string> Screenwriters
        {
            get { return _screenwriters; }
            private set { _screenwriters = value; }
        }
        public List<string> Producers
        {
            get { return _producers; }
            private set { _producers = value; }
        }

        #endregion

        #region Source Properties

        public TrackInfo TrackStats
        {
            get
            {
                return _trackStats;
            }
            set
            {
                _trackStats = value;
            }
        }

        internal ITrackMetadata Source
        {
            get
            {
                return _source;
            }
            set
            {
                _source = value;
            }
        }

        public long? SourceSize
        {
            // Null when the item has no source, so callers can tell "no size known" from a size of
            // zero.
            get { return _source?.FileSize(); }
        }

        #endregion

        public string Name
        {
            get
            {
                return _name;
            }
            // Setting the name recomputes FileName, which depends on both the name and the file
            // path.
            private set { _name = value; UpdateFileName(); }
        }
        public string FileName
        {
            get
            {
                return _fileName;
            }
        }

        public string TvShowName
        {
            get
            {
                return _TvShowName;
            }
            set
            {
                _TvShowName = value;
            }
        }

        public Nullable<int> TvShowSeason
        {
            get
            {
                return _TvShowSeason;
            }
            set
            {
                _TvShowSeason = value;
            }
        }

        public Nullable<int> TvShowSeries
        {
            get
            {
                return _TvShowSeries;
            }
            set
            {
                _TvShowSeries = value;
            }
        }

        public ulong TotalTimeMs
        {
            get { return _totalTimeMs; }
            set { _totalTimeMs = value; }
        }

        public uint TrackNumber
        {
            get { return _trackNumber; }
            set { _trackNumber = value; }
        }

        public int Channels
        {
            get { return _channels; }
            set { _channels = value; }
        }

        public int SampleRate
        {
            get { return _sampleRate; }
            set { _sampleRate = value; }
        }

        public int Bitrate
        {
            get { return _bitrate; }
            set { _bitrate = value; }
        }

        public int AudioFormat
        {
            get { return _audioFormat; }
            set { _audioFormat = value; }
        }

        /// <summary>
        /// Group references follow one pattern: when the new value compares unequal, the item
        /// leaves the old group before joining the new one, so it is never listed in both;
        /// assigning null only detaches.
        /// </summary>
        public UnknownAlbum2 Movie
        {
            get
            {
                return _movie;
            }
            internal set
            {
                if (_movie != value)
                {
                    if (_movie != null)
                        _movie.RemoveTrack(this);
                    _movie = value;
                    if (value != null)
                        value.AddTrack(this);
                }
            }
        }

        public UnknownArtist AlbumRef
        {
            get
            {
                return _albumRef;
            }
            internal set
            {
                if (_albumRef != value)
                {
                    if (_albumRef != null)
                        _albumRef.RemoveTrack(this);
                    _albumRef = value;
                    if (value != null)
                        value.AddTrack(this);
                }
            }
        }

        public UnknownGenre ArtistRef
        {
            get
            {
                return _artistRef;
            }
            internal set
            {
                if (_artistRef != value)
                {
                    if (_artistRef != null)
                        _artistRef.RemoveTrack(this);
                    _artistRef = value;
                    if (value != null)
                        value.AddTrack(this);
                }
            }
        }

        public UnknownComposer GenreRef
        {
            get
            {
                return _genreRef;
            }
            internal set
            {
                if (_genreRef != value)
                {
                    if (_genreRef != null)
                        _genreRef.RemoveTrack(this);
                    _genreRef = value;
                    if (value != null)
                        value.AddTrack(this);
                }
            }
        }

        public ArtistAlbum EpisodeRef
        {
            get
            {
                return _episodeRef;
            }
            internal set
            {
                if (_episodeRef != value)
                {
                    if (_episodeRef != null)
                        _episodeRef.RemoveTrack(this);
                    _episodeRef = value;
                    if (value != null)
                        value.AddTrack(this);
                }
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            internal set
            {
                if (_title != value)
                {
                    string original = _title;
                    _title = value;
                    // The field is updated before the event fires, so handlers reading the item
                    // already see the new value; the old one comes as the last argument.
                    TitleChanged?.Invoke(this, value, original);
                }
            }
        }

        public string Album
        {
            get
            {
                return _album;
            }
            internal set
            {
                if (_album != value)
                {
                    string original = _album;
                    _album = value;
                    AlbumChanged?.Invoke(this, value, original);
                }
            }
        }

        public string Artist
        {
            get
            {
                return _artist;
            }
            internal set
            {
                if (_artist != value)
                {
                    string original = _artist;
                    _artist = value;
                    ArtistChanged?.Invoke(this, value, original);
                }
            }
        }

        /// <summary>
        /// The setter is private; the constructor, LoadFrom, Create and CopyFrom are the only
        /// writers.
        /// </summary>
        public string Genre
        {
            get
            {
                return _genre;
            }
            private set
            {
                if (_genre != value)
                {
                    string original = _genre;
                    _genre = value;
                    GenreChanged?.Invoke(this, value, original);
                }
            }
        }

        public string Subtitle
        {
            get
            {
                return _subtitle;
            }
            internal set
            {
                if (_subtitle != value)
                {
                    string original = _subtitle;
                    _subtitle = value;
                    SubtitleChanged?.Invoke(this, value, original);
                }
            }
        }

        /// <summary>
        /// Updates subtitle, title and disc number as one unit: all three fields are assigned
        /// before any event is raised, so each handler sees the complete new state. Events then
        /// fire in the order subtitle, title, disc number, and only for values that differ; for
        /// example, unchanged subtitle with a new title raises only TitleChanged and
        /// DiscNumberChanged if that differs too.
        /// </summary>
        public void ApplyTagInfo(string subtitle, string title, uint discNumber)
        {
            string currSubtitle = _subtitle;
            string currTitle = _title;

            uint currDiscNumber = _discNumber;

            bool subtitleChanged = subtitle != currSubtitle;
            bool titleChanged = title != currTitle;
            bool discNumberChanged = discNumber != currDiscNumber;

            if (subtitleChanged)
            {
                _subtitle = subtitle;
            }
            if (titleChanged)
            {
                _title = title;
            }
            if (discNumberChanged)
            {
                _discNumber = discNumber;
            }

            if (subtitleChanged)
            {
                SubtitleChanged?.Invoke(this, subtitle, currSubtitle);
            }
            if (titleChanged)
            {
                TitleChanged?.Invoke(this, title, currTitle);
            }
            if (discNumberChanged)
            {
                DiscNumberChanged?.Invoke(this, discNumber, currDiscNumber);
            }
        }

        public uint DiscNumber
        {
            get
            {
                return _discNumber;
            }
            internal set
            {
                if (_discNumber != value)
                {
                    uint original = _discNumber;
                    _discNumber = value;
                    DiscNumberChanged?.Invoke(this, value, original);
                }
            }
        }

        public bool IsVideo
        {
            get
            {
                return _isVideo;
            }
            internal set
            {
                _isVideo = value;
            }
        }

        public TracksSectionType MediaType
        {
            get
            {
                return _mediaType;
            }
            internal set
            {
                if (_mediaType != value)
                {
                    TracksSectionType original = _mediaType;
                    _mediaType = value;
                    MediaTypeChanged?.Invoke(this, value, original);
                }
            }
        }

        public string FilePath
        {
            get
            {
                return _filePath;
            }
            // Unlike most linked setters this raises no event; it only refreshes the derived
            // FileName.
            internal set
            {
                _filePath = value;
                UpdateFileName();
            }
        }

        public long ReleaseYear
        {
            get
            {
                return _releaseYear;
            }
            // The only setter that also calls MarkUpdated, so a changed value both raises
            // YearChanged and flags the item as changed with a new LastUpdated time.
            set
            {
                if (_releaseYear != value)
                {
                    long original = _releaseYear;
                    _releaseYear = value;
                    YearChanged?.Invoke(this, value, original);
                    MarkUpdated();
                }
            }
        }


        public DateTime LastUpdated
        {
            get { return _lastUpdated; }
        }

        public FileStream Stream
        {
            get
            {
                return _stream;
            }
            set
            {
                _stream = value;
            }
        }

        public bool IsLocked
        {
            get
            {
                // CompareExchange with 0 for both value and comparand never changes the field and
                // serves as an atomic read.
                return Interlocked.CompareExchange(ref _locked, 0, 0) != 0;
            }
        }

        public void Lock()
        {
            Interlocked.Exchange(ref _locked, 1);
        }

        /// <summary>
        /// Returns true only when the item was locked before this call, letting the caller know
        /// whether it released a held lock.
        /// </summary>
        public bool Unlock()
        {
            return Interlocked.Exchange(ref _locked, 0) != 0;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Fills the item from the source, using ?? so each field takes the second accessor when
        /// the first returns null. FilePath is set first, so FileName stays null until Name is
        /// assigned below.
        /// </summary>
        internal MediaItem(string filePath, ITrackMetadata source)
        {
            _source = source;
            FilePath = filePath;
            if (source != null)
            {
                TrackStats = source.GetDetails();
                _releaseYear = source.Duration();
                _lastUpdated = source.DateAdded();
                MediaType = source.MediaKind();
                Name = source.Title() ?? source.Artist();
                Title = source.Album() ?? source.Genre();
                // When both composer accessors yield null, Album and Subtitle both take the kind
                // value; otherwise Album gets composer and Subtitle gets kind.
                string composer = source.Composer() ?? source.Comment();
                string kind = source.Kind() ?? source.Location();
                if (composer == null)
                {
                    Album = Subtitle = kind;
                }
                else
                {
                    Album = composer;
                    Subtitle = kind;
                }
                Artist = source.Description();
                Genre = source.Grouping() ?? source.Lyrics();
                DiscNumber = (uint)source.Rating();
                _isVideo = source.IsProtected();
            }
            else
            {
                // Without a source the item is standalone; its update time is the construction
                // time and all text fields start null.
                _releaseYear = 0;
                _lastUpdated = System.DateTime.Now;
                MediaType = TracksSectionType.Unknown;
                Name = null;
                Title = null;
                Album = null;
                Subtitle = null;
                Artist = null;
                Genre = null;
                DiscNumber = 0;
                _isVideo = false;
            }
        }

        /// <summary>
        /// Chains with a null source, so every item built here is standalone and counts as changed;
        /// the name is set last so FileName is computed from it and the path.
        /// </summary>
        private MediaItem(string name, string filePath) : this(filePath, (ITrackMetadata)null)
        {
            Name = name;
        }

        #endregion

        /// <summary>
        /// Computed once per process and reused for every UpdateFileName call.
        /// </summary>
        private static char[] invalidFileNameChars = Path.GetInvalidFileNameChars();

        /// <summary>
        /// Builds a file name from the item name by replacing each character that is invalid in
        /// file names with '_' and adding the path's extension. For example, name "A/B" with path
        /// "x.mp3" gives "A_B.mp3"; a path without an extension adds nothing, and a null name or
        /// path yields null.
        /// </summary>
        private void UpdateFileName()
        {
            if (_name == null || _filePath == null)
            {
                _fileName = null;
                return;
            }
            string cleanedName = _name;
            for (int i = 0; i < invalidFileNameChars.Length; i++)
            {
                cleanedName = cleanedName.Replace(invalidFileNameChars[i], '_');
            }
            this._fileName = cleanedName + Path.GetExtension(_filePath);
        }

        public bool IsStandalone
        {
            get
            {
                return _source == null;
            }
        }

        /// <summary>
        /// Standalone items always report as changed, even after CopyFrom clears the flag; sourced
        /// items report changed only after MarkUpdated.
        /// </summary>
        public bool IsChanged
        {
            get
            {
                if (!_isChanged)
                    return IsStandalone;
                else
                    return true;
            }
        }

        public void MarkUpdated()
        {
            _isChanged = true;
            _lastUpdated = System.DateTime.Now;
        }

        public bool IsFinished
        {
            get
            {
                return _isFinished;
            }
        }

        public void MarkFinished()
        {
            _isFinished = true;
        }

        public bool HasName
        {
            get
            {
                return _hasName;
            }
        }

        /// <summary>
        /// A null name is ignored and leaves HasName untouched; the flag is set before Name so it
        /// is already true when FileName is rebuilt.
        /// </summary>
        public void SetName(string name)
        {
            if (name != null)
            {
                _hasName = true;
                Name = name;
            }
        }

        public void LoadFrom(TrackMetadata metadata)
        {
        }

        /// <summary>
        /// Copies positional arrays into the item: values needs at least ten entries and numbers
        /// twelve. The values part runs outside the try, so a short values array throws to the
        /// caller. Text setters with events raise them as each field changes.
        /// </summary>
        public void LoadFrom(string[] values, long[] numbers)
        {
            Title = values[0];
            Subtitle = values[1];
            Album = values[2];
            Genre = values[3];
            Description = values[4];
            Description_long = values[5];
            Artist = values[6];
            TvShowName = values[7];
            Name = values[8];
            Extended_content_rating = values[9];
            // Any exception while reading numbers ends the copy at that point: fields assigned
            // earlier keep their new values, later ones keep their old values, and the exception
            // is swallowed.
            try
            {
                DiscNumber = (uint)numbers[0];
                IsVideo = numbers[1] != 0;
                Duration = TimeSpan.FromMilliseconds(numbers[2]);
                TvShowSeason = (int)numbers[3];
                TvShowSeries = (int)numbers[4];
                // Goes through the public ReleaseYear setter, so a differing value here also marks
                // the item updated.
                ReleaseYear = numbers[5];
                AudioFormat = (int)numbers[6];
                Bitrate = (int)numbers[7];
                Channels = (int)numbers[8];
                SampleRate = (int)numbers[9];
                TotalTimeMs = (ulong)numbers[10];
                TrackNumber = (uint)numbers[11];
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Creates a standalone item for a file under a group and registers it with the group's
        /// library. Returns null when no library is found, when the group's section type is
        /// excluded by the library, or when any step throws.
        /// </summary>
        public static MediaItem Create(string fileName, TrackGroup group)
        {
            MediaItem item;
            try
            {
                Library library = group.FindLibrary();
                if (library == null)
                {
                    return null;
                }

                AlbumBase albumBase = group as AlbumBase;
                // Groups that are not AlbumBase, or have no container, fall back to
                // TracksSectionType.Unknown, which is then checked against the exclusion list like
                // any other type.
                TracksSection section = albumBase == null ? null : albumBase.FindAlbumContainer();
                TracksSectionType sectionType = section != null ? section.SectionType : TracksSectionType.Unknown;

                if (library.ExcludedSectionTypes.Contains(sectionType))
                {
                    return null;
                }

                string name = Path.GetFileNameWithoutExtension(fileName);
                string tempPath = MediaLibraryHelper.CreateTempFilePath(fileName, sectionType);
                item = new MediaItem(name, tempPath);
                // Overrides the Unknown type set by the constructor; this is the first time the
                // type can differ from its default.
                item.MediaType = sectionType;

                UnknownAlbum2 movie = group as UnknownAlbum2;
                UnknownArtist albumGroup = group as UnknownArtist;
                UnknownGenre artistGroup = group as UnknownGenre;
                UnknownComposer genreGroup = group as UnknownComposer;
                ArtistAlbum episode = group as ArtistAlbum;

                // Only the first matching group type is applied, checked in this order, so a group
                // matching several casts is treated as the earliest one. A group matching none
                // still yields an item with only its name, path and type set.
                if (episode != null)
                {
                    // Feeds the episode's artist, title and year into subtitle, title and disc
                    // number, the same fields CreateTagData later writes as album artist, album
                    // and year.
                    item.ApplyTagInfo(episode.Artist, episode.Title2, episode.Year);
                    item.IsVideo = episode.HasPlayableTracks;
                    item.EpisodeRef = episode;
                }
                else if (movie != null)
                {
                    item.Title = movie.Title;
                    item.IsVideo = movie.HasPlayableTracks;
                    item.Movie = movie;
                }
                else if (albumGroup != null)
                {
                    item.Album = albumGroup.Title;
                    item.AlbumRef = albumGroup;
                }
                else if (artistGroup != null)
                {
                    item.Artist = artistGroup.Title;
                    item.ArtistRef = artistGroup;
                }
                else if (genreGroup != null)
                {
                    item.Genre = genreGroup.Title;
                    item.GenreRef = genreGroup;
                }

                library.AddTrack(item);
            }
            catch
            {
                item = null;
            }
            return item;
        }

        /// <summary>
        /// Returns false and does nothing until MarkFinished has been called. Otherwise it raises
        /// Refreshed before closing the stream, so handlers can still use it; errors from Dispose
        /// after Close are ignored.
        /// </summary>
        internal bool TryClose()
        {
            if (!_isFinished)
            {
                return false;
            }

            OnRefreshed();
            if (_stream != null)
            {
                _stream.Close();
                try
                {
                    _stream.Dispose();
                }
                catch
                {
                }
            }
            return true;
        }

        /// <summary>
        /// Returns null for items with a source; only standalone items produce tag data. Refreshed
        /// fires first so handlers can update the item before the snapshot.
        /// </summary>
        internal TrackMetadata CreateTagData()
        {
            if (!IsStandalone)
            {
                return null;
            }

            OnRefreshed();
            // Field mapping used for saving: name becomes the tag title, _title the album, _album
            // the performer, _subtitle the album artist, _artist the genre, _genre the composer
            // and _discNumber the year. CopyFrom reads the saved tags back through the inverse of
            // this mapping.
            TrackMetadata metadata = new TrackMetadata
            {
                Track = TrackNumber,
                AudioFormat = AudioFormat,
                Size = TotalTimeMs,
                Channels = Channels,
                Bitrate = Bitrate,
                SampleRate = SampleRate,
                Duration = Duration,
                ExtendedContentRating = Extended_content_rating,
                Description = Description,
                Description_long = Description_long,
                Cast = Cast,
                Directors = Directors,
                Producers = Producers,
                ScreenWriters = Screenwriters,
                Title = _name,
                Album = _title,
                Performer = _album,
                AlbumArtist = _subtitle,
                Genre = _artist,
                Composer = _genre,
                Year = _discNumber,
                MediaSection = _mediaType,
                FileExtension = _filePath == null ? null : Path.GetExtension(_filePath),
                PlaybackPosition = _releaseYear,
                TvShowName = TvShowName,
                TvShowSeason = TvShowSeason,
                TvShowSeries = TvShowSeries
            };

            // With a stream attached, tags already in the file are read through TagLib and
            // combined with the snapshot; without one the snapshot alone is completed and
            // returned.
            FileStream fileStream = _stream;
            if (fileStream != null)
            {
                System.IO.Stream baseStream = fileStream;
                StreamFileAbstraction abstraction = null;
                try
                {
                    abstraction = new StreamFileAbstraction(fileStream.Name, baseStream);
                    TagLib.File tagFile = TagLib.File.Create(abstraction);
                    TrackMetadata result = new TrackMetadata(metadata, tagFile);
                    // For a named episode link, non-empty title and subtitle override the album,
                    // album artist and performer taken from the file, and the year is always
                    // forced to the disc number.
                    if (_episodeRef != null && !_episodeRef.IsUnnamed)
                    {
                        if (!string.IsNullOrEmpty(_title))
                        {
                            result.SetAlbum(_title);
                        }
                        if (!string.IsNullOrEmpty(_subtitle))
                        {
                            result.SetAlbumArtist(_subtitle);
                            result.SetPerformer(_subtitle);
                        }
                        result.Year = _discNumber;
                    }
                    return result;
                }
                catch
                {
                    metadata.FillMissingFields();
                    metadata.InferMissingProperties();
                    return metadata;
                }
                finally
                {
                    if (abstraction != null)
                    {
                        abstraction.CloseStream(baseStream);
                    }
                    fileStream.Close();
                    if (_stream != null)
                    {
                        _stream.Close();
                    }
                    _stream = null;
                    baseStream.Close();
                    baseStream.Dispose();
                }
            }

            metadata.FillMissingFields();
            metadata.InferMissingProperties();
            return metadata;
        }

        /// <summary>
        /// Returns null unless SetName supplied a name since the last successful ResetHasName;
        /// otherwise builds metadata holding only the title, completed by FillMissingFields.
        /// </summary>
        internal TrackMetadata CreateNamedTagData()
        {
            if (!_hasName)
            {
                return null;
            }

            OnRefreshed();
            TrackMetadata metadata = new TrackMetadata { Title = _name };
            metadata.FillMissingFields();
            return metadata;
        }

        internal void NotifySaved(bool success)
        {
            OnSaved(success);
        }

        /// <summary>
        /// Called after a save attempt. On success with metadata, the saved fields are copied back
        /// through the inverse of CreateTagData's mapping, using ApplyTagInfo so subtitle, title
        /// and disc number change together. Success clears the change flag even when metadata is
        /// null; Saved is raised in every case.
        /// </summary>
        internal void CopyFrom(bool success, TrackMetadata metadata)
        {
            if (success)
            {
                if (metadata != null)
                {
                    Name = metadata.Title;
                    ApplyTagInfo(metadata.AlbumArtist, metadata.Album, metadata.Year);
                    Album = metadata.Performer;
                    Genre = metadata.Composer;
                    Artist = metadata.Genre;
                    MediaType = metadata.MediaSection;
                }
                _isChanged = false;
            }
            OnSaved(success);
        }

        /// <summary>
        /// On success HasName is cleared, so CreateNamedTagData returns null until SetName is
        /// called again; Saved is raised either way.
        /// </summary>
        internal void ResetHasName(bool success)
        {
            if (success)
            {
                _hasName = false;
            }

            OnSaved(success);
        }

        private void OnRefreshed()
        {
            // Copies the delegate to a local first, so an unsubscribe on another thread between
            // the null check and the call cannot leave a null delegate to invoke.
            System.Action<MediaItem> handler = this.Refreshed;
            if (handler != null)
            {
                handler(this);
            }
        }

        private void OnSaved(bool success)
        {
            Common.Core.Action<MediaItem, bool> handler = this.Saved;
            if (handler != null)
            {
                handler(this, success);
            }
        }
    }
}
