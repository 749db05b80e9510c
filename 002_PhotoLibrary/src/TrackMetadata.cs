/*
 * Builds a track's metadata record by merging two optional inputs: an earlier record (source) and
 * a TagLib file whose tag and audio properties fill whatever the source leaves unset. With a file,
 * each field keeps the source's value when it is set and otherwise takes the tag or property
 * value; the title is the one exception. Without a file, the source's fields are copied straight
 * across. Sort names follow one rule set that moves a leading "The " or "A " to the end.
 * FillMissingFields, InferMissingProperties and the Set* methods reapply those rules after
 * construction.
 */
namespace PhotoLibrary
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using TagLib;
    using Common.WinInterop.Imaging;

    /// <summary>
    /// A mutable record. Every public property is a plain getter and setter over its field; all
    /// derived logic lives in the constructor and the methods between it and the field list.
    /// </summary>
    public sealed class TrackMetadata
    {
        /// <summary>
        /// Builds an empty record. It chains to the merging constructor with both inputs null, so
        /// only the field initializers run: duration is zero, artwork is an empty list and
        /// DateAdded is the current local time.
        /// </summary>
        public TrackMetadata() : this(null)
        {
        }

        /// <summary>
        /// Reads the record from the file with no earlier record. The merging constructor
        /// substitutes an empty source, so every tag-backed field comes from the file.
        /// </summary>
        public TrackMetadata(TagLib.File file) : this(null, file)
        {
        }

        /// <summary>
        /// There are three cases. With a file, each field prefers the source and falls back to the
        /// file. With only a source, fields are copied. With both null, nothing beyond the field
        /// initializers runs. In the file case, description, the cast and crew lists, size, audio
        /// format and the TV show fields are never assigned and stay at their defaults.
        /// </summary>
        public TrackMetadata(TrackMetadata source, TagLib.File file)
        {
            // These fields keep the arguments exactly as passed; the empty source created below
            // replaces only the parameter, not this field.
            this.source = source;
            this.file = file;
            if (file != null)
            {
                if (source == null)
                {
                    // An empty record lets every source read below follow one path: its strings
                    // are null and its numbers zero, so each fallback picks the file's value. Its
                    // dateAdded is its own construction time, and that is the value copied further
                    // down.
                    source = new TrackMetadata();
                }
                // Each text field is read once and sanitized. Empty values, and those the
                // percentage check rejects, become null so they lose to the fallbacks below.
                StringType encoding = file.Tag.StringsEncoding;
                string tagTitle = SanitizeTagString(file.Tag.Title, encoding);
                string tagTitleSort = SanitizeTagString(file.Tag.TitleSort, encoding);
                string tagAlbum = SanitizeTagString(file.Tag.Album, encoding);
                string tagAlbumSort = SanitizeTagString(file.Tag.AlbumSort, encoding);
                string tagPerformer = SanitizeTagString(file.Tag.FirstPerformer, encoding);
                string tagPerformerSort = SanitizeTagString(file.Tag.FirstPerformerSort, encoding);
                string tagAlbumArtist = SanitizeTagString(file.Tag.FirstAlbumArtist, encoding);
                string tagAlbumArtistSort = SanitizeTagString(file.Tag.FirstAlbumArtistSort, encoding);
                string tagComposer = SanitizeTagString(file.Tag.FirstComposer, encoding);
                string tagComposerSort = SanitizeTagString(file.Tag.FirstComposerSort, encoding);
                string tagGenre = SanitizeTagString(file.Tag.FirstGenre, encoding);
                string tagComment = SanitizeTagString(file.Tag.Comment, encoding);
                // The title is the one field where a usable tag value beats the source: a standalone
                // item's own title is only its file name.
                title = string.IsNullOrEmpty(tagTitle) ? source.title : tagTitle;
                // Sort names are chosen from the kept name, the source's sort and the sanitized tag
                // values. The priority order lives in MakeSortName(string, string, string,
                // string).
                titleSort = MakeSortName(title, source.titleSort, tagTitle, tagTitleSort);
                // The source's value wins whenever it is not null. Because ?? tests only for null,
                // an empty string from the source still stands over a tag value.
                album = source.album ?? tagAlbum;
                // Unlike the title, the album sort starts from the source's album, not the kept
                // album. When the source has no album or sort, MakeSortName falls through to the
                // tag's sort, then the tag name. Example: source album null, tag album "The Wall"
                // and no tag sort give "Wall, The".
                albumSort = MakeSortName(source.album, source.albumSort, tagAlbum, tagAlbumSort);
                performer = source.performer ?? tagPerformer;
                performerSort = MakeSortName(source.performer, source.performerSort, tagPerformer, tagPerformerSort);
                albumArtist = source.albumArtist ?? tagAlbumArtist;
                albumArtistSort = MakeSortName(source.albumArtist, source.albumArtistSort, tagAlbumArtist, tagAlbumArtistSort);
                // Performer and album artist fill each other. An empty performer takes the album
                // artist's name and sort; otherwise an empty album artist takes the performer's
                // pair. If both are empty, both stay empty. This step runs after all four values
                // are computed, so each copied sort matches its copied name.
                if (string.IsNullOrEmpty(performer))
                {
                    performer = albumArtist;
                    performerSort = albumArtistSort;
                }
                else if (string.IsNullOrEmpty(AlbumArtist))
                {
                    albumArtist = performer;
                    albumArtistSort = performerSort;
                }
                composer = source.composer ?? tagComposer;
                composerSort = MakeSortName(source.composer, source.composerSort, tagComposer, tagComposerSort);
                genre = source.genre ?? tagGenre;
                comment = source.comment ?? tagComment;
                // Zero counts as unset for the year and for the counts below it, so a source value
                // of 0 always yields to the file's value. The same rule applies to duration, where
                // only a value greater than zero is kept.
                year = source.year == 0 ? file.Tag.Year : source.year;
                duration = source.duration > TimeSpan.Zero ? source.duration : file.Properties.Duration;
                track = source.track > 0 ? source.track : file.Tag.Track;
                trackCount = source.trackCount > 0 ? source.trackCount : file.Tag.TrackCount;
                disc = source.disc > 0 ? source.disc : file.Tag.Disc;
                discCount = source.discCount > 0 ? source.discCount : file.Tag.DiscCount;
                // The date added and the playback position are never read from the file; they come
                // only from the source.
                dateAdded = source.dateAdded;
                channels = source.channels > 0 ? source.channels : file.Properties.AudioChannels;
                bitrate = source.bitrate > 0 ? source.bitrate : file.Properties.AudioBitrate;
                sampleRate = source.sampleRate > 0 ? source.sampleRate : file.Properties.AudioSampleRate;
                // This line needs sampleRate to be assigned on the line above, because SampleRate
                // reads that field; computed any earlier, it would multiply by zero. Example: 180
                // s at 44100 Hz gives 7,938,000. The ulong cast drops any fractional sample.
                sampleCount = source.sampleCount > 0 ? source.sampleCount : (ulong)(duration.TotalSeconds * SampleRate);
                playbackPosition = source.playbackPosition;
                // Path.GetExtension keeps the leading dot, for example ".mp3". For a name with no
                // extension it returns an empty string, which the next line maps to Unknown.
                fileExtension = string.IsNullOrEmpty(source.fileExtension) ? Path.GetExtension(file.Name) : source.fileExtension;
                // A section other than the enum's default counts as already chosen. Otherwise the
                // section is looked up by extension, or set to Unknown when there is no extension.
                mediaSection = source.mediaSection != default(WelteVio.Media.TracksSectionType) ? source.mediaSection : (string.IsNullOrEmpty(fileExtension) ? WelteVio.Media.TracksSectionType.Unknown : MediaLibraryHelper.GetSectionTypeForExtension(fileExtension));
                // A null isVideo means undecided, and only then is it detected. Here the file's
                // reported media types are available as the fallback after the section.
                isVideo = source.isVideo != null ? source.isVideo : new bool?(DetectIsVideo(mediaSection, file.Properties.MediaTypes, fileExtension));
                category = string.IsNullOrEmpty(source.category) ? MediaLibraryHelper.GetFileTypeDescription(fileExtension) : source.category;
                // Artwork accumulates. The source's images come first and the tag's pictures are
                // appended after them; no duplicate check is made between the two.
                artwork.AddRange(source.artwork);
                if (file.Tag.Pictures != null)
                {
                    int index = 0;
                    while (index < file.Tag.Pictures.Length)
                    {
                        // Each picture's raw bytes go to PresentationImageHelper.Convert with the
                        // PNG format. A null result drops that picture and the loop moves on to
                        // the next.
                        MemoryStream converted = PresentationImageHelper.Convert(file.Tag.Pictures[index].Data.Data, KnownPresentaionImageFormats.PNG);
                        if (converted != null)
                        {
                            artwork.Add(converted.ToArray());
                        }
                        index++;
                    }
                }
            }
            else if (source != null)
            {
                // With no file, fields are copied one by one. The cast, crew and artwork lists are
                // assigned by reference, so both records share the same list objects and an Add on
                // one shows in the other. Size, audioFormat and the TV show fields are not copied
                // and keep their defaults.
                this.ExtendedContentRating = source.ExtendedContentRating;
                this.Duration = source.Duration;
                this.Description = source.Description;
                this.Description_long = source.Description_long;
                this.Cast = source.Cast;
                this.Directors = source.Directors;
                this.Producers = source.Producers;
                this.ScreenWriters = source.ScreenWriters;
                this.title = source.title;
                this.titleSort = source.titleSort;
                this.album = source.album;
                this.albumSort = source.albumSort;
                this.performer = source.performer;
                this.performerSort = source.performerSort;
                this.albumArtist = source.albumArtist;
                this.albumArtistSort = source.albumArtistSort;
                this.composer = source.composer;
                this.composerSort = source.composerSort;
                this.genre = source.genre;
                this.comment = source.comment;
                this.year = source.year;
                this.duration = source.duration;
                this.track = source.track;
                this.trackCount = source.trackCount;
                this.disc = source.disc;
                this.discCount = source.discCount;
                this.dateAdded = source.dateAdded;
                this.channels = source.channels;
                this.bitrate = source.bitrate;
                this.sampleRate = source.sampleRate;
                this.sampleCount = source.sampleCount;
                this.playbackPosition = source.playbackPosition;
                this.fileExtension = source.fileExtension;
                this.mediaSection = source.mediaSection;
                this.isVideo = source.isVideo;
                this.category = source.category;
                this.artwork = source.artwork;
            }
        }

        /// <summary>
        /// Returns null for a null or empty value, and for one that
        /// ByteVector.GetAlphaNumericPercentage scores below 5. Any other value comes back
        /// unchanged, so callers can treat null as "no usable tag value".
        /// </summary>
        private string SanitizeTagString(string value, StringType encoding)
        {
            string result;
            if (string.IsNullOrEmpty(value))
            {
                result = null;
            }
            else if (ByteVector.GetAlphaNumericPercentage(value, false) < 5D)
            {
                result = null;
            }
            else
            {
                result = value;
            }
            return result;
        }

        /// <summary>
        /// Decides in three steps. Known audio-like sections give false and known video sections
        /// give true. Any other section defers to the media-type flags and is true when Video is
        /// among them. With no flags at all, the extension's section decides, true only for Video
        /// or HomeVideos. Example: an Unknown section, MediaTypes.None and an extension that maps
        /// to HomeVideos give true.
        /// </summary>
        private static bool DetectIsVideo(WelteVio.Media.TracksSectionType sectionType, MediaTypes mediaTypes, string extension)
        {
            bool result;
            switch (sectionType)
            {
                case WelteVio.Media.TracksSectionType.Audio:
                case WelteVio.Media.TracksSectionType.Book:
                case WelteVio.Media.TracksSectionType.Audiobook:
                case WelteVio.Media.TracksSectionType.Ringtone:
                case WelteVio.Media.TracksSectionType.VoiceMemo:
                    {
                        result = false;
                        break;
                    }
                case WelteVio.Media.TracksSectionType.Video:
                case WelteVio.Media.TracksSectionType.HomeVideos:
                case WelteVio.Media.TracksSectionType.TVShow:
                    {
                        result = true;
                        break;
                    }
                default:
                    {
                        if (mediaTypes != MediaTypes.None)
                        {
                            result = (mediaTypes & MediaTypes.Video) != 0;
                        }
                        else
                        {
                            WelteVio.Media.TracksSectionType extensionSection = MediaLibraryHelper.GetSectionTypeForExtension(extension);
                            result = extensionSection == WelteVio.Media.TracksSectionType.Video || extensionSection == WelteVio.Media.TracksSectionType.HomeVideos;
                        }
                        break;
                    }
            }
            return result;
        }

        /// <summary>
        /// Picks a sort name in this order: the existing sort; then, for a non-empty name, either
        /// the tag's sort or a sort derived from the name; then the tag's sort on its own; then a
        /// sort derived from the tag name; otherwise null. Example: name "The Who" with tag name
        /// "The Who" and tag sort "Who" gives "Who".
        /// </summary>
        private string MakeSortName(string name, string currentSort, string tagName, string tagSort)
        {
            string result;
            if (!string.IsNullOrEmpty(currentSort))
            {
                result = currentSort;
            }
            else if (!string.IsNullOrEmpty(name))
            {
                // The tag's sort is used only when it belongs to the same name. If the tag name in
                // the example above were "Who", the tag sort would be ignored and the result would
                // be "Who, The".
                if (name == tagName && !string.IsNullOrEmpty(tagSort))
                {
                    result = tagSort;
                }
                else
                {
                    result = MakeSortName(name);
                }
            }
            else if (!string.IsNullOrEmpty(tagSort))
            {
                result = tagSort;
            }
            else if (!string.IsNullOrEmpty(tagName))
            {
                result = MakeSortName(tagName);
            }
            else
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Moves a leading "The " or "A ", matched in any case, to the end after a comma, keeping
        /// the article's original case: "The Beatles" becomes "Beatles, The" and "a Day" becomes
        /// "Day, a". Other names, including "An …" or "The" with no trailing space, come back
        /// unchanged. The name must not be null; every caller checks for empty first.
        /// </summary>
        private string MakeSortName(string name)
        {
            string result;
            if (name.StartsWith("The ", StringComparison.OrdinalIgnoreCase))
            {
                // Substring(4) skips the article and its space, and Substring(0, 3) keeps the
                // article as written. A name that is exactly "The " yields ", The".
                result = string.Format("{0}, {1}", name.Substring(4), name.Substring(0, 3));
            }
            else if (name.StartsWith("A ", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Format("{0}, {1}", name.Substring(2), name.Substring(0, 1));
            }
            else
            {
                result = name;
            }
            return result;
        }

        /// <summary>
        /// Fills only sort names that are null or empty, deriving each from its name with the
        /// article rule. Existing sorts, including any taken from a tag, are kept, and an empty
        /// name leaves its sort empty.
        /// </summary>
        public void FillMissingFields()
        {
            this.EnsureSortName(ref this.titleSort, this.title);
            this.EnsureSortName(ref this.albumSort, this.album);
            this.EnsureSortName(ref this.performerSort, this.performer);
            this.EnsureSortName(ref this.albumArtistSort, this.albumArtist);
            this.EnsureSortName(ref this.composerSort, this.composer);
        }

        /// <summary>
        /// Writes through the ref only when the sort is empty and the name is not; otherwise the
        /// field is left as it was, so a second call changes nothing.
        /// </summary>
        private void EnsureSortName(ref string sortName, string name)
        {
            if (string.IsNullOrEmpty(sortName))
            {
                if (!string.IsNullOrEmpty(name))
                {
                    sortName = this.MakeSortName(name);
                }
            }
        }

        /// <summary>
        /// The section is settled first because DetectIsVideo reads it. Unlike the constructor, a
        /// missing extension leaves the section at its default instead of setting Unknown.
        /// DetectIsVideo receives MediaTypes.None here, so a section outside its two lists always
        /// falls through to the extension lookup.
        /// </summary>
        public void InferMissingProperties()
        {
            if (this.mediaSection == default(WelteVio.Media.TracksSectionType))
            {
                if (!string.IsNullOrEmpty(this.fileExtension))
                {
                    this.mediaSection = MediaLibraryHelper.GetSectionTypeForExtension(this.fileExtension);
                }
            }
            if (!this.isVideo.HasValue)
            {
                this.isVideo = new bool?(DetectIsVideo(this.mediaSection, MediaTypes.None, this.fileExtension));
            }
            if (string.IsNullOrEmpty(this.category))
            {
                this.category = MediaLibraryHelper.GetFileTypeDescription(this.fileExtension);
            }
        }

        private TrackMetadata source;
        private TagLib.File file;
        private string title;
        private string album;
        private string performer;
        private string genre;
        private string composer;
        private string albumArtist;
        private string titleSort;
        private string albumSort;
        private string performerSort;
        private string composerSort;
        private string albumArtistSort;
        private uint year;
        private string comment;
        /// <summary>
        /// Zero means unknown; the file branch of the constructor keeps the source's duration only
        /// when it is greater than zero.
        /// </summary>
        private TimeSpan duration = TimeSpan.Zero;
        private ulong size;
        private uint track;
        private uint trackCount;
        private uint disc;
        private uint discCount;
        /// <summary>
        /// Set to the local time when the object is created. Both constructor branches then
        /// overwrite it with the source's value.
        /// </summary>
        private DateTime dateAdded = DateTime.Now;
        private int channels;
        private int bitrate;
        private int sampleRate;
        private ulong sampleCount;
        private int audioFormat;
        private string description;
        private string descriptionLong;
        private string extendedContentRating;
        private List<string> cast;
        private List<string> directors;
        private List<string> producers;
        private List<string> screenWriters;
        private string tvShowName;
        private int? tvShowSeason;
        private int? tvShowSeries;
        private long playbackPosition;
        private string fileExtension;
        /// <summary>
        /// The enum's default value stands for "not yet chosen" in both the constructor and
        /// InferMissingProperties.
        /// </summary>
        private WelteVio.Media.TracksSectionType mediaSection;
        /// <summary>
        /// Null means not yet decided; the constructor and InferMissingProperties detect a value
        /// only when it is null.
        /// </summary>
        private bool? isVideo;
        private string category;
        /// <summary>
        /// Starts as a new empty list for each instance; the copy branch of the constructor
        /// replaces it with the source's list.
        /// </summary>
        private List<byte[]> artwork = new List<byte[]>();

        /// <summary>
        /// The plain setters change only the name and leave the matching sort name untouched,
        /// whereas SetTitle and its siblings at the end rebuild the sort.
        /// </summary>
        public string Title
        {
            get
            {
                return this.title;
            }
            set
            {
                this.title = value;
            }
        }

        public string Album
        {
            get
            {
                return this.album;
            }
            set
            {
                this.album = value;
            }
        }

        public string Performer
        {
            get
            {
                return this.performer;
            }
            set
            {
                this.performer = value;
            }
        }

        public string Genre
        {
            get
            {
                return this.genre;
            }
            set
            {
                this.genre = value;
            }
        }

        public string Composer
        {
            get
            {
                return this.composer;
            }
            set
            {
                this.composer = value;
            }
        }

        public string AlbumArtist
        {
            get
            {
                return this.albumArtist;
            }
            set
            {
                this.albumArtist = value;
            }
        }

        public string TitleSort
        {
            get
            {
                return this.titleSort;
            }
            set
            {
                this.titleSort = value;
            }
        }

        public string AlbumSort
        {
            get
            {
                return this.albumSort;
            }
            set
            {
                this.albumSort = value;
            }
        }

        public string PerformerSort
        {
            get
            {
                return this.performerSort;
            }
            set
            {
                this.performerSort = value;
            }
        }

        public string ComposerSort
        {
            get
            {
                return this.composerSort;
            }
            set
            {
                this.composerSort = value;
            }
        }

        public string AlbumArtistSort
        {
            get
            {
                return this.albumArtistSort;
            }
            set
            {
                this.albumArtistSort = value;
            }
        }

        public uint Year
        {
            get
            {
                return this.year;
            }
            set
            {
                this.year = value;
            }
        }

        public string Comment
        {
            get
            {
                return this.comment;
            }
            set
            {
                this.comment = value;
            }
        }

        public TimeSpan Duration
        {
            get
            {
                return this.duration;
            }
            set
            {
                this.duration = value;
            }
        }

        public ulong Size
        {
            get
            {
                return this.size;
            }
            set
            {
                this.size = value;
            }
        }

        public uint Track
        {
            get
            {
                return this.track;
            }
            set
            {
                this.track = value;
            }
        }

        public uint TrackCount
        {
            get
            {
                return this.trackCount;
            }
            set
            {
                this.trackCount = value;
            }
        }

        public uint Disc
        {
            get
            {
                return this.disc;
            }
            set
            {
                this.disc = value;
            }
        }

        public uint DiscCount
        {
            get
            {
                return this.discCount;
            }
            set
            {
                this.discCount = value;
            }
        }

        public DateTime DateAdded
        {
            get
            {
                return this.dateAdded;
            }
            set
            {
                this.dateAdded = value;
            }
        }

        public int Channels
        {
            get
            {
                return this.channels;
            }
            set
            {
                this.channels = value;
            }
        }

        public int Bitrate
        {
            get
            {
                return this.bitrate;
            }
            set
            {
                this.bitrate = value;
            }
        }

        public int SampleRate
        {
            get
            {
                return this.sampleRate;
            }
            set
            {
                this.sampleRate = value;
            }
        }

        /// <summary>
        /// The constructor fills this from duration times sample rate when the source has none.
        /// Changing Duration or SampleRate later does not recompute it.
        /// </summary>
        public ulong SampleCount
        {
            get
            {
                return this.sampleCount;
            }
            set
            {
                this.sampleCount = value;
            }
        }

        public int AudioFormat
        {
            get
            {
                return this.audioFormat;
            }
            set
            {
                this.audioFormat = value;
            }
        }

        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.description = value;
            }
        }

        public string Description_long
        {
            get
            {
                return this.descriptionLong;
            }
            set
            {
                this.descriptionLong = value;
            }
        }

        public string ExtendedContentRating
        {
            get
            {
                return this.extendedContentRating;
            }
            set
            {
                this.extendedContentRating = value;
            }
        }

        /// <summary>
        /// The getter and setter hand out the list itself, so changes made through it affect every
        /// record that shares it.
        /// </summary>
        public List<string> Cast
        {
            get
            {
                return this.cast;
            }
            set
            {
                this.cast = value;
            }
        }

        public List<string> Directors
        {
            get
            {
                return this.directors;
            }
            set
            {
                this.directors = value;
            }
        }

        public List<string> Producers
        {
            get
            {
                return this.producers;
            }
            set
            {
                this.producers = value;
            }
        }

        public List<string> ScreenWriters
        {
            get
            {
                return this.screenWriters;
            }
            set
            {
                this.screenWriters = value;
            }
        }

        public string TvShowName
        {
            get
            {
                return this.tvShowName;
            }
            set
            {
                this.tvShowName = value;
            }
        }

        public int? TvShowSeason
        {
            get
            {
                return this.tvShowSeason;
            }
            set
            {
                this.tvShowSeason = value;
            }
        }

        public int? TvShowSeries
        {
            get
            {
                return this.tvShowSeries;
            }
            set
            {
                this.tvShowSeries = value;
            }
        }

        /// <summary>
        /// Carried over from the source in both constructor branches; nothing here reads it from a
        /// file.
        /// </summary>
        public long PlaybackPosition
        {
            get
            {
                return this.playbackPosition;
            }
            set
            {
                this.playbackPosition = value;
            }
        }

        /// <summary>
        /// When filled from a file this includes the leading dot. InferMissingProperties looks up
        /// the section and the category from it.
        /// </summary>
        public string FileExtension
        {
            get
            {
                return this.fileExtension;
            }
            set
            {
                this.fileExtension = value;
            }
        }

        public WelteVio.Media.TracksSectionType MediaSection
        {
            get
            {
                return this.mediaSection;
            }
            set
            {
                this.mediaSection = value;
            }
        }

        public bool? IsVideo
        {
            get
            {
                return this.isVideo;
            }
            set
            {
                this.isVideo = value;
            }
        }

        public string Category
        {
            get
            {
                return this.category;
            }
            set
            {
                this.category = value;
            }
        }

        /// <summary>
        /// Setting this replaces the list reference; records already copied from this one keep
        /// pointing at the old list.
        /// </summary>
        public List<byte[]> Artwork
        {
            get
            {
                return this.artwork;
            }
            set
            {
                this.artwork = value;
            }
        }

        /// <summary>
        /// Sets the name and rebuilds its sort. The sort is cleared first so that EnsureSortName
        /// always derives it afresh. Example: SetTitle("The End") leaves titleSort as "End, The",
        /// while SetTitle(null) leaves it null.
        /// </summary>
        public void SetTitle(string value)
        {
            this.title = value;
            this.titleSort = null;
            this.EnsureSortName(ref this.titleSort, this.title);
        }

        /// <summary>
        /// Same pattern as SetTitle, applied to the album and its sort name.
        /// </summary>
        public void SetAlbum(string value)
        {
            this.album = value;
            this.albumSort = null;
            this.EnsureSortName(ref this.albumSort, this.album);
        }

        /// <summary>
        /// Same pattern, applied to the performer. Unlike the constructor, this does not copy the
        /// value into an empty album artist.
        /// </summary>
        public void SetPerformer(string value)
        {
            this.performer = value;
            this.performerSort = null;
            this.EnsureSortName(ref this.performerSort, this.performer);
        }

        /// <summary>
        /// Same pattern, applied to the album artist and its sort name; the performer is left
        /// untouched.
        /// </summary>
        public void SetAlbumArtist(string value)
        {
            this.albumArtist = value;
            this.albumArtistSort = null;
            this.EnsureSortName(ref this.albumArtistSort, this.albumArtist);
        }

        /// <summary>
        /// Same pattern, applied to the composer. For example, SetComposer("A Band") gives the sort
        /// name "Band, A".
        /// </summary>
        public void SetComposer(string value)
        {
            this.composer = value;
            this.composerSort = null;
            this.EnsureSortName(ref this.composerSort, this.composer);
        }
    }
}
