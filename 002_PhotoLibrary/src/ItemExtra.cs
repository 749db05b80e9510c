/*
 * Loads the rows of the item_extra table through an ADO.NET data reader into ItemExtra objects,
 * keyed by each row's item_pid. LoadItemExtras is the only code here that writes the private
 * fields after construction. It looks up every column ordinal once, then builds a fresh ItemExtra
 * for each row, fills each field from its column and stores the object in a dictionary. The
 * properties only return those fields, so callers see the values as they stood when the load ran.
 * Text, blob and some integer columns become null on SQL NULL, while the remaining integer and
 * real columns are cast directly and need a non-null value of the exact type.
 */
using System.Collections.Generic;
using System.Data.Common;


namespace PhotoLibrary
{
    /// <summary>
    /// Holds one item_extra row and exposes it read-only. An instance made with the implicit
    /// parameterless constructor, outside the loader, keeps only its field initializers. That means
    /// empty strings for title, location, episode_id, network_name, extended_content_rating and
    /// movie_info; 0 for the nullable disc_count, track_count, year and bpm; and default values
    /// everywhere else, including null for relative_volume.
    /// </summary>
    internal sealed class ItemExtra
    {
        /// <summary>
        /// LoadItemExtras uses this value as the object's key in its result dictionary, so two rows
        /// sharing an item_pid cannot both survive a load. It is read with a plain unboxing cast,
        /// so the column has to hold a non-null 64-bit integer.
        /// </summary>
        internal long ItemPid
        {
            get { return m_cItemExtra_item_pid; }
        }
        /// <summary>
        /// Starts as an empty string. The loader overwrites it with null whenever title is SQL NULL
        /// or comes back as something other than a string, so a loaded object can expose null here
        /// even though a fresh one never does.
        /// </summary>
        internal string Title
        {
            get { return m_cItemExtra_title; }
        }
        /// <summary>
        /// Has no initializer, so it is null both on a fresh object and after loading a NULL or
        /// non-string sort_title; callers that sort by it must handle null.
        /// </summary>
        internal string SortTitle
        {
            get { return m_cItemExtra_sort_title;}
        }
        /// <summary>
        /// Nullable count that is 0 on a fresh object. During a load it becomes null for SQL NULL,
        /// and also when the value is boxed as any type other than long. For example, a boxed long
        /// 2 gives 2, while a boxed int 2 gives null through the as long? conversion.
        /// </summary>
        internal long? DiscCount
        {
            get { return m_cItemExtra_disc_count; }
        }
        /// <summary>
        /// Follows the same rules as DiscCount: initializer 0, null after a NULL column or a
        /// non-long boxed value, otherwise the stored number.
        /// </summary>
        internal long? TrackCount
        {
            get { return m_cItemExtra_track_count; }
        }
        /// <summary>
        /// Non-nullable, so the loader unboxes artwork_cache_id directly. A NULL in that column
        /// makes the load throw InvalidCastException instead of producing 0.
        /// </summary>
        internal long ArtworkCacheId
        {
            get { return m_cItemExtra_artwork_cache_id; }
        }
        /// <summary>
        /// LocationType and Location are loaded independently; nothing in this class checks that a
        /// location string exists for a given type value.
        /// </summary>
        internal long LocationType
        {
            get { return m_cItemExtra_location_type; }
        }
        /// <summary>
        /// Empty string on a fresh object, null after loading a NULL or non-text location.
        /// </summary>
        internal string Location
        {
            get { return m_cItemExtra_location; }
        }
        internal long Extension
        {
            get { return m_cItemExtra_extension; }
        }
        /// <summary>
        /// Holds the raw 64-bit value of date_created. No conversion to DateTime or to any epoch is
        /// done in this class, so the unit and origin are whatever the stored numbers use. The same
        /// holds for DateModified, DatePurchased, DateReleased and the rental start values.
        /// </summary>
        internal long DateCreated
        {
            get { return m_cItemExtra_date_created;}
        }
        /// <summary>
        /// Raw file_size as stored; the loader applies no scaling or unit change.
        /// </summary>
        internal long FileSize
        {
            get{ return m_cItemExtra_file_size;}
        }
        /// <summary>
        /// FileCreator and FileType are raw longs; no decoding into codes or names is done in this
        /// class.
        /// </summary>
        internal long FileCreator
        {
            get { return m_cItemExtra_file_creator; }
        }
        internal long FileType
        {
            get { return m_cItemExtra_file_type; }
        }
        /// <summary>
        /// Both directory-level counts are plain copies of their columns; nothing in this class
        /// relates them to Location.
        /// </summary>
        internal long NumDirLevelsFile
        {
            get{ return m_cItemExtra_num_dir_levels_file;}
        }
        internal long NumDirLevelsLib
        {
            get{ return m_cItemExtra_num_dir_levels_lib;}
        }
        /// <summary>
        /// Returns the field's array itself rather than a copy, so element changes made through one
        /// caller are visible to every other holder of this object. The value is null when
        /// integrity is NULL or is not returned as byte[].
        /// </summary>
        internal byte[] Integrity
        {
            get { return m_cItemExtra_integrity; }
        }
        internal long MediaKind
        {
            get { return m_cItemExtra_media_kind; }
        }
        internal long DateModified
        {
            get { return m_cItemExtra_date_modified; }
        }
        /// <summary>
        /// Nullable like DiscCount: 0 before loading, null for NULL or for a value not boxed as
        /// long.
        /// </summary>
        internal long? Year
        {
            get { return m_cItemExtra_year; }
        }
        internal long ContentRating
        {
            get { return m_cItemExtra_content_rating; }
        }
        internal long ContentRatingLevel
        {
            get{ return m_cItemExtra_content_rating_level;}
        }
        /// <summary>
        /// This and the other is_/has_ columns are kept as long, not bool. The loader does no
        /// mapping, so callers must compare against the stored integer themselves.
        /// </summary>
        internal long IsUserDisabled
        {
            get{ return m_cItemExtra_is_user_disabled;}
        }
        internal long RememberBookmark
        {
            get { return m_cItemExtra_remember_bookmark; }
        }
        internal long ExcludeFromShuffle
        {
            get{ return m_cItemExtra_exclude_from_shuffle;}
        }
        /// <summary>
        /// The four millisecond timing fields are doubles, and the loader unboxes them with a
        /// double cast. Each must therefore come back from the reader boxed as double; a value
        /// boxed as long, or a NULL, throws InvalidCastException during the load.
        /// </summary>
        internal double StartTimeMs
        {
            get { return m_cItemExtra_start_time_ms; }
        }
        internal double StopTimeMs
        {
            get { return m_cItemExtra_stop_time_ms; }
        }
        /// <summary>
        /// TotalTimeMs is a double while Duration is a long; the two are loaded from separate
        /// columns, and this class never derives one from the other.
        /// </summary>
        internal double TotalTimeMs
        {
            get { return m_cItemExtra_total_time_ms; }
        }
        internal double TotalBurnTimeMs
        {
            get { return m_cItemExtra_total_burn_time_ms; }
        }
        /// <summary>
        /// Nullable with initializer 0, loaded the same way as DiscCount.
        /// </summary>
        internal long? Bpm
        {
            get { return m_cItemExtra_bpm; }
        }
        /// <summary>
        /// Unlike Bpm, this nullable has no initializer, so a fresh object reports null rather than
        /// 0. After a load it is null for NULL or a non-long value, and otherwise carries the
        /// stored number, including zero or negative values.
        /// </summary>
        internal long? RelativeVolume
        {
            get { return m_cItemExtra_relative_volume; }
        }
        /// <summary>
        /// EqPreset and the text fields after it, up to CollectionDescription, have no initializer
        /// and are null unless a row supplies a string.
        /// </summary>
        internal string EqPreset
        {
            get { return m_cItemExtra_eq_preset; }
        }
        internal long GeniusId
        {
            get { return m_cItemExtra_genius_id; }
        }
        internal string Comment
        {
            get { return m_cItemExtra_comment; }
        }
        internal string Grouping
        {
            get { return m_cItemExtra_grouping; }
        }
        internal string Description
        {
            get { return m_cItemExtra_description; }
        }
        internal string DescriptionLong
        {
            get { return m_cItemExtra_description_long; }
        }
        internal string CollectionDescription
        {
            get { return m_cItemExtra_collection_description; }
        }
        internal long IsOtaPurchased
        {
            get { return m_cItemExtra_is_ota_purchased; }
        }
        internal long IsCompilation
        {
            get { return m_cItemExtra_is_compilation; }
        }
        /// <summary>
        /// IsItunesU and IsAudibleAudioBook follow the same long-not-bool rule as IsUserDisabled.
        /// </summary>
        internal long IsItunesU
        {
            get{ return m_cItemExtra_is_itunes_u;}
        }
        internal long IsAudibleAudioBook
        {
            get{ return m_cItemExtra_is_audible_audio_book;}
        }
        internal string Copyright
        {
            get { return m_cItemExtra_copyright; }
        }
        internal long ChosenByAutoFill
        {
            get{ return m_cItemExtra_chosen_by_auto_fill;}
        }
        internal long IsTemporaryCloudDownload
        {
            get { return m_cItemExtra_is_temporary_cloud_download; }
        }
        internal long IsPodcast
        {
            get { return m_cItemExtra_is_podcast; }
        }
        /// <summary>
        /// ExternalGuid and FeedUrl are kept as the stored text. Nothing here parses them into Guid
        /// or Uri values, so malformed text passes through unchanged.
        /// </summary>
        internal string ExternalGuid
        {
            get { return m_cItemExtra_external_guid; }
        }
        internal string FeedUrl
        {
            get { return m_cItemExtra_feed_url; }
        }
        internal long StoreKind
        {
            get { return m_cItemExtra_store_kind; }
        }
        internal long DatePurchased
        {
            get{ return m_cItemExtra_date_purchased;}
        }
        internal long DateReleased
        {
            get { return m_cItemExtra_date_released; }
        }
        internal long AccountId
        {
            get { return m_cItemExtra_account_id; }
        }
        /// <summary>
        /// KeyVersions, KeyPlatformId and KeyId are copied as raw numbers; no lookup or check is
        /// made against other tables.
        /// </summary>
        internal long KeyVersions
        {
            get { return m_cItemExtra_key_versions; }
        }
        internal long KeyPlatformId
        {
            get { return m_cItemExtra_key_platform_id; }
        }
        internal long KeyId
        {
            get { return m_cItemExtra_key_id; }
        }
        /// <summary>
        /// The store identifier columns are non-nullable longs. A NULL in any of them stops the
        /// whole load with an InvalidCastException, so every row needs a number in each of these
        /// columns.
        /// </summary>
        internal long StoreItemId
        {
            get { return m_cItemExtra_store_item_id; }
        }
        internal long StoreArtistId
        {
            get { return m_cItemExtra_store_artist_id; }
        }
        internal long StoreComposerId
        {
            get { return m_cItemExtra_store_composer_id; }
        }
        internal long StoreGenreId
        {
            get { return m_cItemExtra_store_genre_id; }
        }
        internal long StorePlaylistId
        {
            get { return m_cItemExtra_store_playlist_id; }
        }
        internal long StorefrontId
        {
            get { return m_cItemExtra_storefront_id; }
        }
        /// <summary>
        /// The text store fields here are returned exactly as stored, or as null for NULL or
        /// non-string values.
        /// </summary>
        internal string RedownloadActionParams
        {
           get { return m_cItemExtra_redownload_action_params; }
        }
        internal string ArtworkUrl
        {
            get { return m_cItemExtra_artwork_url; }
        }
        internal string StoreXid
        {
            get { return m_cItemExtra_store_xid; }
        }
        internal string StoreFlavor
        {
            get { return m_cItemExtra_store_flavor; }
        }
        internal long StoreSagaId
        {
            get { return m_cItemExtra_store_saga_id; }
        }
        internal long StoreMatchedStatus
        {
            get { return m_cItemExtra_store_matched_status; }
        }
        internal long StoreRedownloadedStatus
        {
            get { return m_cItemExtra_store_redownloaded_status; }
        }
        internal long AudioFormat
        {
            get { return m_cItemExtra_audio_format; }
        }
        /// <summary>
        /// Among the audio columns only SampleRate is a double; like the timing fields, it needs
        /// the reader to box a double.
        /// </summary>
        internal double SampleRate
        {
            get { return m_cItemExtra_sample_rate; }
        }
        internal long Duration
        {
            get { return m_cItemExtra_duration; }
        }
        /// <summary>
        /// The gapless values are separate raw integers; this class does not combine them.
        /// </summary>
        internal long GaplessHeuristicInfo
        {
            get { return m_cItemExtra_gapless_heuristic_info; }
        }
        internal long GaplessEncodingDelay
        {
            get { return m_cItemExtra_gapless_encoding_delay; }
        }
        internal long GaplessEncodingDrain
        {
            get { return m_cItemExtra_gapless_encoding_drain; }
        }
        internal long GaplessLastFrameResynch
        {
            get { return m_cItemExtra_gapless_last_frame_resynch; }
        }
        /// <summary>
        /// AnalysisInhibitFlags is exposed as one long; no individual flag is decoded in this
        /// class.
        /// </summary>
        internal long AnalysisInhibitFlags
        {
            get { return m_cItemExtra_analysis_inhibit_flags; }
        }
        internal long AudioFingerprint
        {
            get{ return m_cItemExtra_audio_fingerprint;}
        }
        internal long VolumeNormalizationEnergy
        {
            get { return m_cItemExtra_volume_normalization_energy; }
        }
        /// <summary>
        /// The rental values are independent raw longs; this class does not check a rental's
        /// durations against its start values.
        /// </summary>
        internal long IsRental
        {
            get { return m_cItemExtra_is_rental; }
        }
        internal long IsDemo
        {
            get { return m_cItemExtra_is_demo; }
        }
        internal long RentalDuration
        {
            get { return m_cItemExtra_rental_duration; }
        }
        internal long RentalPlaybackDuration
        {
            get { return m_cItemExtra_rental_playback_duration; }
        }
        internal long RentalPlaybackDateStarted
        {
            get { return m_cItemExtra_rental_playback_date_started; }
        }
        internal long RentalDateStarted
        {
            get { return m_cItemExtra_rental_date_started; }
        }
        internal long HasAlternateAudio
        {
            get { return m_cItemExtra_has_alternate_audio; }
        }
        internal long HasSubtitles
        {
            get { return m_cItemExtra_has_subtitles; }
        }
        internal long IsHd
        {
            get { return m_cItemExtra_is_hd; }
        }
        /// <summary>
        /// SeasonNumber and the audio and subtitle language, index and id fields are non-nullable,
        /// so every row needs a numeric value in each of these columns for the load to succeed.
        /// </summary>
        internal long SeasonNumber
        {
            get { return m_cItemExtra_season_number; }
        }
        internal long AudioLanguage
        {
            get { return m_cItemExtra_audio_language; }
        }
        internal long AudioTrackIndex
        {
            get { return m_cItemExtra_audio_track_index; }
        }
        internal long AudioTrackId
        {
            get { return m_cItemExtra_audio_track_id; }
        }
        internal long SubtitleLanguage
        {
            get { return m_cItemExtra_subtitle_language; }
        }
        internal long SubtitleTrackIndex
        {
            get { return m_cItemExtra_subtitle_track_index; }
        }
        internal long SubtitleTrackId
        {
            get { return m_cItemExtra_subtitle_track_id; }
        }
        /// <summary>
        /// EpisodeId and the three text properties after it start as empty strings, but a load
        /// replaces them with null for NULL or non-text columns. An empty string here therefore
        /// means either a fresh object or an empty stored string.
        /// </summary>
        internal string EpisodeId
        {
            get { return m_cItemExtra_episode_id; }
        }
        internal string NetworkName
        {
            get { return m_cItemExtra_network_name; }
        }
        internal string ExtendedContentRating
        {
            get { return m_cItemExtra_extended_content_rating; }
        }
        internal string MovieInfo
        {
            get { return m_cItemExtra_movie_info; }
        }
        /// <summary>
        /// BitRate and PendingGeniusChecksum are the last two columns read; both are plain unboxed
        /// longs.
        /// </summary>
        internal long BitRate
        {
            get { return m_cItemExtra_bit_rate; }
        }
        internal long PendingGeniusChecksum
        {
            get { return m_cItemExtra_pending_genius_checksum; }
        }
        /// <summary>
        /// Only LoadItemExtras assigns these fields after construction, and no property has a
        /// setter, so a loaded object does not change unless code inside this class writes to it.
        /// </summary>
        private long m_cItemExtra_item_pid;
        /// <summary>
        /// The initializer survives only when the title column is skipped by the ordinal guard or
        /// the object is created outside the loader.
        /// </summary>
        private string m_cItemExtra_title = "";
        private string m_cItemExtra_sort_title;
        /// <summary>
        /// Nullable counters with 0 initializers; the loader can still set them to null.
        /// </summary>
        private long? m_cItemExtra_disc_count = 0;
        private long? m_cItemExtra_track_count = 0;
        private long m_cItemExtra_artwork_cache_id;
        private long m_cItemExtra_location_type;
        private string m_cItemExtra_location = "";
        private long m_cItemExtra_extension;
        private long m_cItemExtra_date_created;
        private long m_cItemExtra_file_size;
        private long m_cItemExtra_file_creator;
        private long m_cItemExtra_file_type;
        private long m_cItemExtra_num_dir_levels_file;
        private long m_cItemExtra_num_dir_levels_lib;
        /// <summary>
        /// Holds whatever byte[] reference the reader returned, or null.
        /// </summary>
        private byte[] m_cItemExtra_integrity;
        private long m_cItemExtra_media_kind;
        private long m_cItemExtra_date_modified;
        private long? m_cItemExtra_year = 0;
        private long m_cItemExtra_content_rating;
        private long m_cItemExtra_content_rating_level;
        private long m_cItemExtra_is_user_disabled;
        private long m_cItemExtra_remember_bookmark;
        private long m_cItemExtra_exclude_from_shuffle;
        /// <summary>
        /// These four doubles stay at 0.0 only if their columns are skipped.
        /// </summary>
        private double m_cItemExtra_start_time_ms;
        private double m_cItemExtra_stop_time_ms;
        private double m_cItemExtra_total_time_ms;
        private double m_cItemExtra_total_burn_time_ms;
        private long? m_cItemExtra_bpm = 0;
        /// <summary>
        /// No initializer, so its default is null, unlike the other nullable longs.
        /// </summary>
        private long? m_cItemExtra_relative_volume;
        private string m_cItemExtra_eq_preset;
        private long m_cItemExtra_genius_id;
        private string m_cItemExtra_comment;
        private string m_cItemExtra_grouping;
        private string m_cItemExtra_description;
        private string m_cItemExtra_description_long;
        private string m_cItemExtra_collection_description;
        private long m_cItemExtra_is_ota_purchased;
        private long m_cItemExtra_is_compilation;
        private long m_cItemExtra_is_itunes_u;
        private long m_cItemExtra_is_audible_audio_book;
        private string m_cItemExtra_copyright;
        private long m_cItemExtra_chosen_by_auto_fill;
        private long m_cItemExtra_is_temporary_cloud_download;
        private long m_cItemExtra_is_podcast;
        private string m_cItemExtra_external_guid;
        private string m_cItemExtra_feed_url;
        private long m_cItemExtra_store_kind;
        private long m_cItemExtra_date_purchased;
        private long m_cItemExtra_date_released;
        private long m_cItemExtra_account_id;
        private long m_cItemExtra_key_versions;
        private long m_cItemExtra_key_platform_id;
        private long m_cItemExtra_key_id;
        private long m_cItemExtra_store_item_id;
        private long m_cItemExtra_store_artist_id;
        private long m_cItemExtra_store_composer_id;
        private long m_cItemExtra_store_genre_id;
        private long m_cItemExtra_store_playlist_id;
        private long m_cItemExtra_storefront_id;
        private string m_cItemExtra_redownload_action_params;
        private string m_cItemExtra_artwork_url;
        private string m_cItemExtra_store_xid;
        private string m_cItemExtra_store_flavor;
        private long m_cItemExtra_store_saga_id;
        private long m_cItemExtra_store_matched_status;
        private long m_cItemExtra_store_redownloaded_status;
        private long m_cItemExtra_audio_format;
        private double m_cItemExtra_sample_rate;
        private long m_cItemExtra_duration;
        private long m_cItemExtra_gapless_heuristic_info;
        private long m_cItemExtra_gapless_encoding_delay;
        private long m_cItemExtra_gapless_encoding_drain;
        private long m_cItemExtra_gapless_last_frame_resynch;
        private long m_cItemExtra_analysis_inhibit_flags;
        private long m_cItemExtra_audio_fingerprint;
        private long m_cItemExtra_volume_normalization_energy;
        private long m_cItemExtra_is_rental;
        private long m_cItemExtra_is_demo;
        private long m_cItemExtra_rental_duration;
        private long m_cItemExtra_rental_playback_duration;
        private long m_cItemExtra_rental_playback_date_started;
        private long m_cItemExtra_rental_date_started;
        private long m_cItemExtra_has_alternate_audio;
        private long m_cItemExtra_has_subtitles;
        private long m_cItemExtra_is_hd;
        private long m_cItemExtra_season_number;
        private long m_cItemExtra_audio_language;
        private long m_cItemExtra_audio_track_index;
        private long m_cItemExtra_audio_track_id;
        private long m_cItemExtra_subtitle_language;
        private long m_cItemExtra_subtitle_track_index;
        private long m_cItemExtra_subtitle_track_id;
        /// <summary>
        /// The last four text fields start empty but can become null during a load.
        /// </summary>
        private string m_cItemExtra_episode_id = "";
        private string m_cItemExtra_network_name = "";
        private string m_cItemExtra_extended_content_rating = "";
        private string m_cItemExtra_movie_info = "";
        private long m_cItemExtra_bit_rate;
        private long m_cItemExtra_pending_genius_checksum;
        /// <summary>
        /// Reads every item_extra row through a command built by database.CreateCommand on the
        /// given connection, passing transaction along, which is null when omitted. It returns a
        /// map from item_pid to the row's object. An empty table yields an empty dictionary. The
        /// method itself never calls Open or Close on the connection.
        /// </summary>
        internal static Dictionary<long, ItemExtra> LoadItemExtras(SqliteDatabase2 database, DbConnection connection, DbTransaction transaction = null)
        {
            // Collects the rows. Indexer writes mean a later row with the same item_pid replaces
            // an earlier one, where Add would throw.
            Dictionary<long, ItemExtra> result = new Dictionary<long, ItemExtra>();
            // SELECT * returns whatever columns the table has, and the ordinal lookups below pick
            // out the ones this class knows by name, so extra columns are ignored. The command is
            // disposed when this block ends, after the reader declared inside it.
            using (DbCommand cmd = database.CreateCommand("SELECT * FROM item_extra", connection, transaction))
            {
                using DbDataReader reader = cmd.ExecuteReader();
                // Each ordinal is looked up once before the first Read, so the per-row loop uses
                // only integer indexes. The reader comes from a using declaration and is disposed
                // at the end of this block, before the command.
                int item_pid_ordinal = reader.GetOrdinal("item_pid");
                int title_ordinal = reader.GetOrdinal("title");
                int sort_title_ordinal = reader.GetOrdinal("sort_title");
                int disc_count_ordinal = reader.GetOrdinal("disc_count");
                int track_count_ordinal = reader.GetOrdinal("track_count");
                int artwork_cache_id_ordinal = reader.GetOrdinal("artwork_cache_id");
                int location_type_ordinal = reader.GetOrdinal("location_type");
                int location_ordinal = reader.GetOrdinal("location");
                int extension_ordinal = reader.GetOrdinal("extension");
                int date_created_ordinal = reader.GetOrdinal("date_created");
                int file_size_ordinal = reader.GetOrdinal("file_size");
                int file_creator_ordinal = reader.GetOrdinal("file_creator");
                int file_type_ordinal = reader.GetOrdinal("file_type");
                int num_dir_levels_file_ordinal = reader.GetOrdinal("num_dir_levels_file");
                int num_dir_levels_lib_ordinal = reader.GetOrdinal("num_dir_levels_lib");
                // Ordinals are column positions in the SELECT * result; the order of these lookups
                // does not need to match the table's column order.
                int integrity_ordinal = reader.GetOrdinal("integrity");
                int media_kind_ordinal = reader.GetOrdinal("media_kind");
                int date_modified_ordinal = reader.GetOrdinal("date_modified");
                int year_ordinal = reader.GetOrdinal("year");
                int content_rating_ordinal = reader.GetOrdinal("content_rating");
                int content_rating_level_ordinal = reader.GetOrdinal("content_rating_level");
                int is_user_disabled_ordinal = reader.GetOrdinal("is_user_disabled");
                int remember_bookmark_ordinal = reader.GetOrdinal("remember_bookmark");
                int exclude_from_shuffle_ordinal = reader.GetOrdinal("exclude_from_shuffle");
                int start_time_ms_ordinal = reader.GetOrdinal("start_time_ms");
                int stop_time_ms_ordinal = reader.GetOrdinal("stop_time_ms");
                int total_time_ms_ordinal = reader.GetOrdinal("total_time_ms");
                int total_burn_time_ms_ordinal = reader.GetOrdinal("total_burn_time_ms");
                int bpm_ordinal = reader.GetOrdinal("bpm");
                int relative_volume_ordinal = reader.GetOrdinal("relative_volume");
                int eq_preset_ordinal = reader.GetOrdinal("eq_preset");
                int genius_id_ordinal = reader.GetOrdinal("genius_id");
                int comment_ordinal = reader.GetOrdinal("comment");
                int grouping_ordinal = reader.GetOrdinal("grouping");
                int description_ordinal = reader.GetOrdinal("description");
                int description_long_ordinal = reader.GetOrdinal("description_long");
                int collection_description_ordinal = reader.GetOrdinal("collection_description");
                int is_ota_purchased_ordinal = reader.GetOrdinal("is_ota_purchased");
                int is_compilation_ordinal = reader.GetOrdinal("is_compilation");
                int is_itunes_u_ordinal = reader.GetOrdinal("is_itunes_u");
                int is_audible_audio_book_ordinal = reader.GetOrdinal("is_audible_audio_book");
                int copyright_ordinal = reader.GetOrdinal("copyright");
                int chosen_by_auto_fill_ordinal = reader.GetOrdinal("chosen_by_auto_fill");
                int is_temporary_cloud_download_ordinal = reader.GetOrdinal("is_temporary_cloud_download");
                int is_podcast_ordinal = reader.GetOrdinal("is_podcast");
                int external_guid_ordinal = reader.GetOrdinal("external_guid");
                int feed_url_ordinal = reader.GetOrdinal("feed_url");
                int store_kind_ordinal = reader.GetOrdinal("store_kind");
                int date_purchased_ordinal = reader.GetOrdinal("date_purchased");
                int date_released_ordinal = reader.GetOrdinal("date_released");
                int account_id_ordinal = reader.GetOrdinal("account_id");
                int key_versions_ordinal = reader.GetOrdinal("key_versions");
                int key_platform_id_ordinal = reader.GetOrdinal("key_platform_id");
                int key_id_ordinal = reader.GetOrdinal("key_id");
                int store_item_id_ordinal = reader.GetOrdinal("store_item_id");
                int store_artist_id_ordinal = reader.GetOrdinal("store_artist_id");
                int store_composer_id_ordinal = reader.GetOrdinal("store_composer_id");
                int store_genre_id_ordinal = reader.GetOrdinal("store_genre_id");
                int store_playlist_id_ordinal = reader.GetOrdinal("store_playlist_id");
                int storefront_id_ordinal = reader.GetOrdinal("storefront_id");
                int redownload_action_params_ordinal = reader.GetOrdinal("redownload_action_params");
                int artwork_url_ordinal = reader.GetOrdinal("artwork_url");
                int store_xid_ordinal = reader.GetOrdinal("store_xid");
                int store_flavor_ordinal = reader.GetOrdinal("store_flavor");
                int store_saga_id_ordinal = reader.GetOrdinal("store_saga_id");
                int store_matched_status_ordinal = reader.GetOrdinal("store_matched_status");
                int store_redownloaded_status_ordinal = reader.GetOrdinal("store_redownloaded_status");
                int audio_format_ordinal = reader.GetOrdinal("audio_format");
                int sample_rate_ordinal = reader.GetOrdinal("sample_rate");
                int duration_ordinal = reader.GetOrdinal("duration");
                int gapless_heuristic_info_ordinal = reader.GetOrdinal("gapless_heuristic_info");
                int gapless_encoding_delay_ordinal = reader.GetOrdinal("gapless_encoding_delay");
                int gapless_encoding_drain_ordinal = reader.GetOrdinal("gapless_encoding_drain");
                int gapless_last_frame_resynch_ordinal = reader.GetOrdinal("gapless_last_frame_resynch");
                int analysis_inhibit_flags_ordinal = reader.GetOrdinal("analysis_inhibit_flags");
                int audio_fingerprint_ordinal = reader.GetOrdinal("audio_fingerprint");
                int volume_normalization_energy_ordinal = reader.GetOrdinal("volume_normalization_energy");
                int is_rental_ordinal = reader.GetOrdinal("is_rental");
                int is_demo_ordinal = reader.GetOrdinal("is_demo");
                int rental_duration_ordinal = reader.GetOrdinal("rental_duration");
                int rental_playback_duration_ordinal = reader.GetOrdinal("rental_playback_duration");
                int rental_playback_date_started_ordinal = reader.GetOrdinal("rental_playback_date_started");
                int rental_date_started_ordinal = reader.GetOrdinal("rental_date_started");
                int has_alternate_audio_ordinal = reader.GetOrdinal("has_alternate_audio");
                int has_subtitles_ordinal = reader.GetOrdinal("has_subtitles");
                int is_hd_ordinal = reader.GetOrdinal("is_hd");
                int season_number_ordinal = reader.GetOrdinal("season_number");
                int audio_language_ordinal = reader.GetOrdinal("audio_language");
                int audio_track_index_ordinal = reader.GetOrdinal("audio_track_index");
                int audio_track_id_ordinal = reader.GetOrdinal("audio_track_id");
                int subtitle_language_ordinal = reader.GetOrdinal("subtitle_language");
                int subtitle_track_index_ordinal = reader.GetOrdinal("subtitle_track_index");
                int subtitle_track_id_ordinal = reader.GetOrdinal("subtitle_track_id");
                int episode_id_ordinal = reader.GetOrdinal("episode_id");
                int network_name_ordinal = reader.GetOrdinal("network_name");
                int extended_content_rating_ordinal = reader.GetOrdinal("extended_content_rating");
                int movie_info_ordinal = reader.GetOrdinal("movie_info");
                int bit_rate_ordinal = reader.GetOrdinal("bit_rate");
                // If the provider cannot find a column name, the lookup either throws or returns a
                // negative ordinal, depending on the DbDataReader implementation. Only the
                // negative case reaches the guards below.
                int pending_genius_checksum_ordinal = reader.GetOrdinal("pending_genius_checksum");
                // Builds one ItemExtra per result row; with no rows the loop body never runs and
                // the dictionary stays empty.
                while (reader.Read())
                {
                    // A fresh object per row keeps values from one row out of the next, and any
                    // skipped column keeps this object's initializer value.
                    ItemExtra row = new ItemExtra();
                    // Every assignment sits behind an ordinal >= 0 test, so a column reported with
                    // a negative ordinal keeps its initializer value and is never read.
                    if (item_pid_ordinal >= 0)
                    {
	                    // Unboxing cast, so item_pid has to arrive as a non-null long. If this
	                    // column were skipped, the key would stay 0 for every row, each row would
	                    // overwrite the previous one, and the dictionary would end with a single
	                    // entry.
	                    row.m_cItemExtra_item_pid = (long)reader.GetValue(item_pid_ordinal);
	                }
                    if (title_ordinal >= 0)
                    {
	                    // Text pattern: IsDBNull maps SQL NULL to null, and as string turns any
	                    // non-string value into null as well. A number stored in title therefore
	                    // loads as null rather than as its text form.
	                    row.m_cItemExtra_title = (reader.IsDBNull(title_ordinal) ? null : reader.GetValue(title_ordinal) as string);
	                }
                    if (sort_title_ordinal >= 0)
                    {
	                    row.m_cItemExtra_sort_title = (reader.IsDBNull(sort_title_ordinal) ? null : reader.GetValue(sort_title_ordinal) as string);
	                }
                    if (disc_count_ordinal >= 0)
                    {
	                    // Nullable integer pattern. A boxed long 3 becomes 3 and a NULL becomes
	                    // null. A boxed int 3 also becomes null, because as long? accepts only an
	                    // exact boxed long.
	                    row.m_cItemExtra_disc_count = (reader.IsDBNull(disc_count_ordinal) ? null : reader.GetValue(disc_count_ordinal) as long?);
	                }
                    if (track_count_ordinal >= 0)
                    {
	                    row.m_cItemExtra_track_count = (reader.IsDBNull(track_count_ordinal) ? null : reader.GetValue(track_count_ordinal) as long?);
	                }
                    if (artwork_cache_id_ordinal >= 0)
                    {
	                    // Non-nullable pattern: the (long) cast unboxes the value, which works
	                    // only for a boxed long. A NULL cell returns DBNull, and a smaller integer
	                    // type is boxed as a different type; both throw InvalidCastException and
	                    // end the whole load.
	                    row.m_cItemExtra_artwork_cache_id = (long)reader.GetValue(artwork_cache_id_ordinal);
	                }
                    if (location_type_ordinal >= 0)
                    {
	                    row.m_cItemExtra_location_type = (long)reader.GetValue(location_type_ordinal);
	                }
                    if (location_ordinal >= 0)
                    {
	                    row.m_cItemExtra_location = (reader.IsDBNull(location_ordinal) ? null : reader.GetValue(location_ordinal) as string);
	                }
                    if (extension_ordinal >= 0)
                    {
	                    row.m_cItemExtra_extension = (long)reader.GetValue(extension_ordinal);
	                }
                    if (date_created_ordinal >= 0)
                    {
	                    row.m_cItemExtra_date_created = (long)reader.GetValue(date_created_ordinal);
	                }
                    if (file_size_ordinal >= 0)
                    {
	                    row.m_cItemExtra_file_size = (long)reader.GetValue(file_size_ordinal);
	                }
                    if (file_creator_ordinal >= 0)
                    {
	                    row.m_cItemExtra_file_creator = (long)reader.GetValue(file_creator_ordinal);
	                }
                    if (file_type_ordinal >= 0)
                    {
	                    row.m_cItemExtra_file_type = (long)reader.GetValue(file_type_ordinal);
	                }
                    if (num_dir_levels_file_ordinal >= 0)
                    {
	                    row.m_cItemExtra_num_dir_levels_file = (long)reader.GetValue(num_dir_levels_file_ordinal);
	                }
                    if (num_dir_levels_lib_ordinal >= 0)
                    {
	                    row.m_cItemExtra_num_dir_levels_lib = (long)reader.GetValue(num_dir_levels_lib_ordinal);
	                }
                    if (integrity_ordinal >= 0)
                    {
	                    // Blob pattern: NULL or a non-array value gives null; otherwise the byte[]
	                    // returned by the reader is stored.
	                    row.m_cItemExtra_integrity = (reader.IsDBNull(integrity_ordinal) ? null : reader.GetValue(integrity_ordinal) as byte[]);
	                }
                    if (media_kind_ordinal >= 0)
                    {
	                    row.m_cItemExtra_media_kind = (long)reader.GetValue(media_kind_ordinal);
	                }
                    if (date_modified_ordinal >= 0)
                    {
	                    row.m_cItemExtra_date_modified = (long)reader.GetValue(date_modified_ordinal);
	                }
                    if (year_ordinal >= 0)
                    {
	                    // Year uses the nullable pattern, so its 0 initializer survives only when
	                    // the column is skipped.
	                    row.m_cItemExtra_year = (reader.IsDBNull(year_ordinal) ? null : reader.GetValue(year_ordinal) as long?);
	                }
                    if (content_rating_ordinal >= 0)
                    {
	                    row.m_cItemExtra_content_rating = (long)reader.GetValue(content_rating_ordinal);
	                }
                    if (content_rating_level_ordinal >= 0)
                    {
	                    row.m_cItemExtra_content_rating_level = (long)reader.GetValue(content_rating_level_ordinal);
	                }
                    if (is_user_disabled_ordinal >= 0)
                    {
	                    row.m_cItemExtra_is_user_disabled = (long)reader.GetValue(is_user_disabled_ordinal);
	                }
                    if (remember_bookmark_ordinal >= 0)
                    {
	                    row.m_cItemExtra_remember_bookmark = (long)reader.GetValue(remember_bookmark_ordinal);
	                }
                    if (exclude_from_shuffle_ordinal >= 0)
                    {
	                    row.m_cItemExtra_exclude_from_shuffle = (long)reader.GetValue(exclude_from_shuffle_ordinal);
	                }
                    if (start_time_ms_ordinal >= 0)
                    {
	                    // Double pattern: the (double) cast unboxes only a boxed double. A time
	                    // stored as the integer 1500 and boxed as long would throw here, while
	                    // 1500.0 boxed as double loads as 1500.
	                    row.m_cItemExtra_start_time_ms = (double)reader.GetValue(start_time_ms_ordinal);
	                }
                    if (stop_time_ms_ordinal >= 0)
                    {
	                    row.m_cItemExtra_stop_time_ms = (double)reader.GetValue(stop_time_ms_ordinal);
	                }
                    if (total_time_ms_ordinal >= 0)
                    {
	                    row.m_cItemExtra_total_time_ms = (double)reader.GetValue(total_time_ms_ordinal);
	                }
                    if (total_burn_time_ms_ordinal >= 0)
                    {
	                    row.m_cItemExtra_total_burn_time_ms = (double)reader.GetValue(total_burn_time_ms_ordinal);
	                }
                    if (bpm_ordinal >= 0)
                    {
	                    row.m_cItemExtra_bpm = (reader.IsDBNull(bpm_ordinal) ? null : reader.GetValue(bpm_ordinal) as long?);
	                }
                    if (relative_volume_ordinal >= 0)
                    {
	                    // relative_volume is read like bpm. Zero or negative values pass through
	                    // unchanged, and only NULL or a non-long value becomes null.
	                    row.m_cItemExtra_relative_volume = (reader.IsDBNull(relative_volume_ordinal) ? null : reader.GetValue(relative_volume_ordinal) as long?);
	                }
                    if (eq_preset_ordinal >= 0)
                    {
	                    row.m_cItemExtra_eq_preset = (reader.IsDBNull(eq_preset_ordinal) ? null : reader.GetValue(eq_preset_ordinal) as string);
	                }
                    if (genius_id_ordinal >= 0)
                    {
	                    // Strict unboxing, as with artwork_cache_id. An exception here ends the
	                    // load, and no partial dictionary is returned.
	                    row.m_cItemExtra_genius_id = (long)reader.GetValue(genius_id_ordinal);
	                }
                    if (comment_ordinal >= 0)
                    {
	                    row.m_cItemExtra_comment = (reader.IsDBNull(comment_ordinal) ? null : reader.GetValue(comment_ordinal) as string);
	                }
                    if (grouping_ordinal >= 0)
                    {
	                    row.m_cItemExtra_grouping = (reader.IsDBNull(grouping_ordinal) ? null : reader.GetValue(grouping_ordinal) as string);
	                }
                    if (description_ordinal >= 0)
                    {
	                    row.m_cItemExtra_description = (reader.IsDBNull(description_ordinal) ? null : reader.GetValue(description_ordinal) as string);
	                }
                    if (description_long_ordinal >= 0)
                    {
	                    row.m_cItemExtra_description_long = (reader.IsDBNull(description_long_ordinal) ? null : reader.GetValue(description_long_ordinal) as string);
	                }
                    if (collection_description_ordinal >= 0)
                    {
	                    row.m_cItemExtra_collection_description = (reader.IsDBNull(collection_description_ordinal) ? null : reader.GetValue(collection_description_ordinal) as string);
	                }
                    if (is_ota_purchased_ordinal >= 0)
                    {
	                    row.m_cItemExtra_is_ota_purchased = (long)reader.GetValue(is_ota_purchased_ordinal);
	                }
                    if (is_compilation_ordinal >= 0)
                    {
	                    row.m_cItemExtra_is_compilation = (long)reader.GetValue(is_compilation_ordinal);
	                }
                    if (is_itunes_u_ordinal >= 0)
                    {
	                    row.m_cItemExtra_is_itunes_u = (long)reader.GetValue(is_itunes_u_ordinal);
	                }
                    if (is_audible_audio_book_ordinal >= 0)
                    {
	                    row.m_cItemExtra_is_audible_audio_book = (long)reader.GetValue(is_audible_audio_book_ordinal);
	                }
                    if (copyright_ordinal >= 0)
                    {
	                    row.m_cItemExtra_copyright = (reader.IsDBNull(copyright_ordinal) ? null : reader.GetValue(copyright_ordinal) as string);
	                }
                    if (chosen_by_auto_fill_ordinal >= 0)
                    {
	                    row.m_cItemExtra_chosen_by_auto_fill = (long)reader.GetValue(chosen_by_auto_fill_ordinal);
	                }
                    if (is_temporary_cloud_download_ordinal >= 0)
                    {
	                    row.m_cItemExtra_is_temporary_cloud_download = (long)reader.GetValue(is_temporary_cloud_download_ordinal);
	                }
                    if (is_podcast_ordinal >= 0)
                    {
	                    row.m_cItemExtra_is_podcast = (long)reader.GetValue(is_podcast_ordinal);
	                }
                    if (external_guid_ordinal >= 0)
                    {
	                    row.m_cItemExtra_external_guid = (reader.IsDBNull(external_guid_ordinal) ? null : reader.GetValue(external_guid_ordinal) as string);
	                }
                    if (feed_url_ordinal >= 0)
                    {
	                    row.m_cItemExtra_feed_url = (reader.IsDBNull(feed_url_ordinal) ? null : reader.GetValue(feed_url_ordinal) as string);
	                }
                    if (store_kind_ordinal >= 0)
                    {
	                    row.m_cItemExtra_store_kind = (long)reader.GetValue(store_kind_ordinal);
	                }
                    if (date_purchased_ordinal >= 0)
                    {
	                    row.m_cItemExtra_date_purchased = (long)reader.GetValue(date_purchased_ordinal);
	                }
                    if (date_released_ordinal >= 0)
                    {
	                    row.m_cItemExtra_date_released = (long)reader.GetValue(date_released_ordinal);
	                }
                    if (account_id_ordinal >= 0)
                    {
	                    row.m_cItemExtra_account_id = (long)reader.GetValue(account_id_ordinal);
	                }
                    if (key_versions_ordinal >= 0)
                    {
	                    row.m_cItemExtra_key_versions = (long)reader.GetValue(key_versions_ordinal);
	                }
                    if (key_platform_id_ordinal >= 0)
                    {
	                    row.m_cItemExtra_key_platform_id = (long)reader.GetValue(key_platform_id_ordinal);
	                }
                    if (key_id_ordinal >= 0)
                    {
	                    row.m_cItemExtra_key_id = (long)reader.GetValue(key_id_ordinal);
	                }
                    if (store_item_id_ordinal >= 0)
                    {
	                    row.m_cItemExtra_store_item_id = (long)reader.GetValue(store_item_id_ordinal);
	                }
                    if (store_artist_id_ordinal >= 0)
                    {
	                    row.m_cItemExtra_store_artist_id = (long)reader.GetValue(store_artist_id_ordinal);
	                }
                    if (store_composer_id_ordinal >= 0)
                    {
	                    row.m_cItemExtra_store_composer_id = (long)reader.GetValue(store_composer_id_ordinal);
	                }
                    if (store_genre_id_ordinal >= 0)
                    {
	                    row.m_cItemExtra_store_genre_id = (long)reader.GetValue(store_genre_id_ordinal);
	                }
                    if (store_playlist_id_ordinal >= 0)
                    {
	                    row.m_cItemExtra_store_playlist_id = (long)reader.GetValue(store_playlist_id_ordinal);
	                }
                    if (storefront_id_ordinal >= 0)
                    {
	                    row.m_cItemExtra_storefront_id = (long)reader.GetValue(storefront_id_ordinal);
	                }
                    if (redownload_action_params_ordinal >= 0)
                    {
	                    row.m_cItemExtra_redownload_action_params = (reader.IsDBNull(redownload_action_params_ordinal) ? null : reader.GetValue(redownload_action_params_ordinal) as string);
	                }
                    if (artwork_url_ordinal >= 0)
                    {
	                    row.m_cItemExtra_artwork_url = (reader.IsDBNull(artwork_url_ordinal) ? null : reader.GetValue(artwork_url_ordinal) as string);
	                }
                    if (store_xid_ordinal >= 0)
                    {
	                    row.m_cItemExtra_store_xid = (reader.IsDBNull(store_xid_ordinal) ? null : reader.GetValue(store_xid_ordinal) as string);
	                }
                    if (store_flavor_ordinal >= 0)
                    {
	                    row.m_cItemExtra_store_flavor = (reader.IsDBNull(store_flavor_ordinal) ? null : reader.GetValue(store_flavor_ordinal) as string);
	                }
                    if (store_saga_id_ordinal >= 0)
                    {
	                    row.m_cItemExtra_store_saga_id = (long)reader.GetValue(store_saga_id_ordinal);
	                }
                    if (store_matched_status_ordinal >= 0)
                    {
	                    row.m_cItemExtra_store_matched_status = (long)reader.GetValue(store_matched_status_ordinal);
	                }
                    if (store_redownloaded_status_ordinal >= 0)
                    {
	                    row.m_cItemExtra_store_redownloaded_status = (long)reader.GetValue(store_redownloaded_status_ordinal);
	                }
                    if (audio_format_ordinal >= 0)
                    {
	                    row.m_cItemExtra_audio_format = (long)reader.GetValue(audio_format_ordinal);
	                }
                    if (sample_rate_ordinal >= 0)
                    {
	                    // sample_rate is the only column after the timing block that is read with
	                    // a double cast.
	                    row.m_cItemExtra_sample_rate = (double)reader.GetValue(sample_rate_ordinal);
	                }
                    if (duration_ordinal >= 0)
                    {
	                    // duration is read as a long even though the millisecond timing fields are
	                    // doubles; swapping the cast types here would throw for every row.
	                    row.m_cItemExtra_duration = (long)reader.GetValue(duration_ordinal);
	                }
                    if (gapless_heuristic_info_ordinal >= 0)
                    {
	                    row.m_cItemExtra_gapless_heuristic_info = (long)reader.GetValue(gapless_heuristic_info_ordinal);
	                }
                    if (gapless_encoding_delay_ordinal >= 0)
                    {
	                    row.m_cItemExtra_gapless_encoding_delay = (long)reader.GetValue(gapless_encoding_delay_ordinal);
	                }
                    if (gapless_encoding_drain_ordinal >= 0)
                    {
	                    row.m_cItemExtra_gapless_encoding_drain = (long)reader.GetValue(gapless_encoding_drain_ordinal);
	                }
                    if (gapless_last_frame_resynch_ordinal >= 0)
                    {
	                    row.m_cItemExtra_gapless_last_frame_resynch = (long)reader.GetValue(gapless_last_frame_resynch_ordinal);
	                }
                    if (analysis_inhibit_flags_ordinal >= 0)
                    {
	                    row.m_cItemExtra_analysis_inhibit_flags = (long)reader.GetValue(analysis_inhibit_flags_ordinal);
	                }
                    if (audio_fingerprint_ordinal >= 0)
                    {
	                    row.m_cItemExtra_audio_fingerprint = (long)reader.GetValue(audio_fingerprint_ordinal);
	                }
                    if (volume_normalization_energy_ordinal >= 0)
                    {
	                    row.m_cItemExtra_volume_normalization_energy = (long)reader.GetValue(volume_normalization_energy_ordinal);
	                }
                    if (is_rental_ordinal >= 0)
                    {
	                    row.m_cItemExtra_is_rental = (long)reader.GetValue(is_rental_ordinal);
	                }
                    if (is_demo_ordinal >= 0)
                    {
	                    row.m_cItemExtra_is_demo = (long)reader.GetValue(is_demo_ordinal);
	                }
                    if (rental_duration_ordinal >= 0)
                    {
	                    row.m_cItemExtra_rental_duration = (long)reader.GetValue(rental_duration_ordinal);
	                }
                    if (rental_playback_duration_ordinal >= 0)
                    {
	                    row.m_cItemExtra_rental_playback_duration = (long)reader.GetValue(rental_playback_duration_ordinal);
	                }
                    if (rental_playback_date_started_ordinal >= 0)
                    {
	                    row.m_cItemExtra_rental_playback_date_started = (long)reader.GetValue(rental_playback_date_started_ordinal);
	                }
                    if (rental_date_started_ordinal >= 0)
                    {
	                    row.m_cItemExtra_rental_date_started = (long)reader.GetValue(rental_date_started_ordinal);
	                }
                    if (has_alternate_audio_ordinal >= 0)
                    {
	                    row.m_cItemExtra_has_alternate_audio = (long)reader.GetValue(has_alternate_audio_ordinal);
	                }
                    if (has_subtitles_ordinal >= 0)
                    {
	                    row.m_cItemExtra_has_subtitles = (long)reader.GetValue(has_subtitles_ordinal);
	                }
                    if (is_hd_ordinal >= 0)
                    {
	                    row.m_cItemExtra_is_hd = (long)reader.GetValue(is_hd_ordinal);
	                }
                    if (season_number_ordinal >= 0)
                    {
	                    row.m_cItemExtra_season_number = (long)reader.GetValue(season_number_ordinal);
	                }
                    if (audio_language_ordinal >= 0)
                    {
	                    row.m_cItemExtra_audio_language = (long)reader.GetValue(audio_language_ordinal);
	                }
                    if (audio_track_index_ordinal >= 0)
                    {
	                    row.m_cItemExtra_audio_track_index = (long)reader.GetValue(audio_track_index_ordinal);
	                }
                    if (audio_track_id_ordinal >= 0)
                    {
	                    row.m_cItemExtra_audio_track_id = (long)reader.GetValue(audio_track_id_ordinal);
	                }
                    if (subtitle_language_ordinal >= 0)
                    {
	                    row.m_cItemExtra_subtitle_language = (long)reader.GetValue(subtitle_language_ordinal);
	                }
                    if (subtitle_track_index_ordinal >= 0)
                    {
	                    row.m_cItemExtra_subtitle_track_index = (long)reader.GetValue(subtitle_track_index_ordinal);
	                }
                    if (subtitle_track_id_ordinal >= 0)
                    {
	                    row.m_cItemExtra_subtitle_track_id = (long)reader.GetValue(subtitle_track_id_ordinal);
	                }
                    if (episode_id_ordinal >= 0)
                    {
	                    // episode_id starts as an empty string on the fresh row, but this line
	                    // sets null when the cell is NULL, so a loaded row loses that empty-string
	                    // default.
	                    row.m_cItemExtra_episode_id = (reader.IsDBNull(episode_id_ordinal) ? null : reader.GetValue(episode_id_ordinal) as string);
	                }
                    if (network_name_ordinal >= 0)
                    {
	                    row.m_cItemExtra_network_name = (reader.IsDBNull(network_name_ordinal) ? null : reader.GetValue(network_name_ordinal) as string);
	                }
                    if (extended_content_rating_ordinal >= 0)
                    {
	                    row.m_cItemExtra_extended_content_rating = (reader.IsDBNull(extended_content_rating_ordinal) ? null : reader.GetValue(extended_content_rating_ordinal) as string);
	                }
                    if (movie_info_ordinal >= 0)
                    {
	                    row.m_cItemExtra_movie_info = (reader.IsDBNull(movie_info_ordinal) ? null : reader.GetValue(movie_info_ordinal) as string);
	                }
                    if (bit_rate_ordinal >= 0)
                    {
	                    row.m_cItemExtra_bit_rate = (long)reader.GetValue(bit_rate_ordinal);
	                }
                    if (pending_genius_checksum_ordinal >= 0)
                    {
	                    row.m_cItemExtra_pending_genius_checksum = (long)reader.GetValue(pending_genius_checksum_ordinal);
	                }
                    // Indexer assignment keyed by item_pid, so a duplicate key keeps the last row
                    // read. With rows whose pids are 7, 9 and 7, the result holds two entries, and
                    // key 7 maps to the third row's object.
                    result[row.m_cItemExtra_item_pid] = row;
                }
            }
            // Reached only after the reader and command are disposed. An exception anywhere above
            // skips this return, so callers get either the complete map or the exception.
            return result;
        }
    };
};
