using System.Collections.Generic;
using System.Data.Common;


namespace PhotoLibrary
{
    /// <summary>
    /// One read-only row of the item_extra table. Instances are built only by LoadItemExtras, and
    /// their fields are set only there, so nothing changes after loading. Each property returns its
    /// field exactly as read from the row.
    /// </summary>
    internal sealed class ItemExtra
    {
        internal long ItemPid
        {
            get { return m_cItemExtra_item_pid; }
        }
        internal string Title
        {
            get { return m_cItemExtra_title; }
        }
        internal string SortTitle
        {
            get { return m_cItemExtra_sort_title;}
        }
        internal long? DiscCount
        {
            get { return m_cItemExtra_disc_count; }
        }
        internal long? TrackCount
        {
            get { return m_cItemExtra_track_count; }
        }
        internal long ArtworkCacheId
        {
            get { return m_cItemExtra_artwork_cache_id; }
        }
        internal long LocationType
        {
            get { return m_cItemExtra_location_type; }
        }
        internal string Location
        {
            get { return m_cItemExtra_location; }
        }
        internal long Extension
        {
            get { return m_cItemExtra_extension; }
        }
        internal long DateCreated
        {
            get { return m_cItemExtra_date_created;}
        }
        internal long FileSize
        {
            get{ return m_cItemExtra_file_size;}
        }
        internal long FileCreator
        {
            get { return m_cItemExtra_file_creator; }
        }
        internal long FileType
        {
            get { return m_cItemExtra_file_type; }
        }
        internal long NumDirLevelsFile
        {
            get{ return m_cItemExtra_num_dir_levels_file;}
        }
        internal long NumDirLevelsLib
        {
            get{ return m_cItemExtra_num_dir_levels_lib;}
        }
        /// <summary>
        /// This getter returns the same array that the field holds, so any change a caller makes to
        /// it is seen by every other reader of this item.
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
        internal double StartTimeMs
        {
            get { return m_cItemExtra_start_time_ms; }
        }
        internal double StopTimeMs
        {
            get { return m_cItemExtra_stop_time_ms; }
        }
        internal double TotalTimeMs
        {
            get { return m_cItemExtra_total_time_ms; }
        }
        internal double TotalBurnTimeMs
        {
            get { return m_cItemExtra_total_burn_time_ms; }
        }
        internal long? Bpm
        {
            get { return m_cItemExtra_bpm; }
        }
        internal long? RelativeVolume
        {
            get { return m_cItemExtra_relative_volume; }
        }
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
        internal double SampleRate
        {
            get { return m_cItemExtra_sample_rate; }
        }
        internal long Duration
        {
            get { return m_cItemExtra_duration; }
        }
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
        internal long BitRate
        {
            get { return m_cItemExtra_bit_rate; }
        }
        internal long PendingGeniusChecksum
        {
            get { return m_cItemExtra_pending_genius_checksum; }
        }
        private long m_cItemExtra_item_pid;
        /// <summary>
        /// A field keeps this initializer only when its column is absent from the result set. If
        /// the column is present and holds NULL, the loader writes null over it, so callers can see
        /// either "" or null.
        /// </summary>
        private string m_cItemExtra_title = "";
        private string m_cItemExtra_sort_title;
        /// <summary>
        /// A nullable field has two different empty states. It is 0 when the column is absent and
        /// null when the column is present but NULL. Code that reads it should not treat null and 0
        /// as the same thing.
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
        private byte[] m_cItemExtra_integrity;
        private long m_cItemExtra_media_kind;
        private long m_cItemExtra_date_modified;
        private long? m_cItemExtra_year = 0;
        private long m_cItemExtra_content_rating;
        private long m_cItemExtra_content_rating_level;
        private long m_cItemExtra_is_user_disabled;
        private long m_cItemExtra_remember_bookmark;
        private long m_cItemExtra_exclude_from_shuffle;
        private double m_cItemExtra_start_time_ms;
        private double m_cItemExtra_stop_time_ms;
        private double m_cItemExtra_total_time_ms;
        private double m_cItemExtra_total_burn_time_ms;
        private long? m_cItemExtra_bpm = 0;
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
        /// The same rule applies as for the title field. "" means the column was absent, and null
        /// means the column held NULL.
        /// </summary>
        private string m_cItemExtra_episode_id = "";
        private string m_cItemExtra_network_name = "";
        private string m_cItemExtra_extended_content_rating = "";
        private string m_cItemExtra_movie_info = "";
        private long m_cItemExtra_bit_rate;
        private long m_cItemExtra_pending_genius_checksum;
        /// <summary>
        /// Reads every row of item_extra into a dictionary keyed by item_pid. An empty table gives
        /// an empty dictionary. The command runs on the given connection and, when one is passed,
        /// inside the given transaction.
        /// </summary>
        internal static Dictionary<long, ItemExtra> LoadItemExtras(SqliteDatabase2 database, DbConnection connection, DbTransaction transaction = null)
        {
            Dictionary<long, ItemExtra> result = new Dictionary<long, ItemExtra>();
            // SELECT * gives no fixed column order, so every column below is found by name and not
            // by position.
            using (DbCommand cmd = database.CreateCommand("SELECT * FROM item_extra", connection, transaction))
            {
                using DbDataReader reader = cmd.ExecuteReader();
                // Column positions are looked up once, before the loop, and reused for every row.
                // Adding a column means adding both an ordinal here and a matching block inside
                // the loop.
                int ordinal = reader.GetOrdinal("item_pid");
                int ordinal2 = reader.GetOrdinal("title");
                int ordinal3 = reader.GetOrdinal("sort_title");
                int ordinal4 = reader.GetOrdinal("disc_count");
                int ordinal5 = reader.GetOrdinal("track_count");
                int ordinal6 = reader.GetOrdinal("artwork_cache_id");
                int ordinal7 = reader.GetOrdinal("location_type");
                int ordinal8 = reader.GetOrdinal("location");
                int ordinal9 = reader.GetOrdinal("extension");
                int ordinal10 = reader.GetOrdinal("date_created");
                int ordinal11 = reader.GetOrdinal("file_size");
                int ordinal12 = reader.GetOrdinal("file_creator");
                int ordinal13 = reader.GetOrdinal("file_type");
                int ordinal14 = reader.GetOrdinal("num_dir_levels_file");
                int ordinal15 = reader.GetOrdinal("num_dir_levels_lib");
                int ordinal16 = reader.GetOrdinal("integrity");
                int ordinal17 = reader.GetOrdinal("media_kind");
                int ordinal18 = reader.GetOrdinal("date_modified");
                int ordinal19 = reader.GetOrdinal("year");
                int ordinal20 = reader.GetOrdinal("content_rating");
                int ordinal21 = reader.GetOrdinal("content_rating_level");
                int ordinal22 = reader.GetOrdinal("is_user_disabled");
                int ordinal23 = reader.GetOrdinal("remember_bookmark");
                int ordinal24 = reader.GetOrdinal("exclude_from_shuffle");
                int ordinal25 = reader.GetOrdinal("start_time_ms");
                int ordinal26 = reader.GetOrdinal("stop_time_ms");
                int ordinal27 = reader.GetOrdinal("total_time_ms");
                int ordinal28 = reader.GetOrdinal("total_burn_time_ms");
                int ordinal29 = reader.GetOrdinal("bpm");
                int ordinal30 = reader.GetOrdinal("relative_volume");
                int ordinal31 = reader.GetOrdinal("eq_preset");
                int ordinal32 = reader.GetOrdinal("genius_id");
                int ordinal33 = reader.GetOrdinal("comment");
                int ordinal34 = reader.GetOrdinal("grouping");
                int ordinal35 = reader.GetOrdinal("description");
                int ordinal36 = reader.GetOrdinal("description_long");
                int ordinal37 = reader.GetOrdinal("collection_description");
                int ordinal38 = reader.GetOrdinal("is_ota_purchased");
                int ordinal39 = reader.GetOrdinal("is_compilation");
                int ordinal40 = reader.GetOrdinal("is_itunes_u");
                int ordinal41 = reader.GetOrdinal("is_audible_audio_book");
                int ordinal42 = reader.GetOrdinal("copyright");
                int ordinal43 = reader.GetOrdinal("chosen_by_auto_fill");
                int ordinal44 = reader.GetOrdinal("is_temporary_cloud_download");
                int ordinal45 = reader.GetOrdinal("is_podcast");
                int ordinal46 = reader.GetOrdinal("external_guid");
                int ordinal47 = reader.GetOrdinal("feed_url");
                int ordinal48 = reader.GetOrdinal("store_kind");
                int ordinal49 = reader.GetOrdinal("date_purchased");
                int ordinal50 = reader.GetOrdinal("date_released");
                int ordinal51 = reader.GetOrdinal("account_id");
                int ordinal52 = reader.GetOrdinal("key_versions");
                int ordinal53 = reader.GetOrdinal("key_platform_id");
                int ordinal54 = reader.GetOrdinal("key_id");
                int ordinal55 = reader.GetOrdinal("store_item_id");
                int ordinal56 = reader.GetOrdinal("store_artist_id");
                int ordinal57 = reader.GetOrdinal("store_composer_id");
                int ordinal58 = reader.GetOrdinal("store_genre_id");
                int ordinal59 = reader.GetOrdinal("store_playlist_id");
                int ordinal60 = reader.GetOrdinal("storefront_id");
                int ordinal61 = reader.GetOrdinal("redownload_action_params");
                int ordinal62 = reader.GetOrdinal("artwork_url");
                int ordinal63 = reader.GetOrdinal("store_xid");
                int ordinal64 = reader.GetOrdinal("store_flavor");
                int ordinal65 = reader.GetOrdinal("store_saga_id");
                int ordinal66 = reader.GetOrdinal("store_matched_status");
                int ordinal67 = reader.GetOrdinal("store_redownloaded_status");
                int ordinal68 = reader.GetOrdinal("audio_format");
                int ordinal69 = reader.GetOrdinal("sample_rate");
                int ordinal70 = reader.GetOrdinal("duration");
                int ordinal71 = reader.GetOrdinal("gapless_heuristic_info");
                int ordinal72 = reader.GetOrdinal("gapless_encoding_delay");
                int ordinal73 = reader.GetOrdinal("gapless_encoding_drain");
                int ordinal74 = reader.GetOrdinal("gapless_last_frame_resynch");
                int ordinal75 = reader.GetOrdinal("analysis_inhibit_flags");
                int ordinal76 = reader.GetOrdinal("audio_fingerprint");
                int ordinal77 = reader.GetOrdinal("volume_normalization_energy");
                int ordinal78 = reader.GetOrdinal("is_rental");
                int ordinal79 = reader.GetOrdinal("is_demo");
                int ordinal80 = reader.GetOrdinal("rental_duration");
                int ordinal81 = reader.GetOrdinal("rental_playback_duration");
                int ordinal82 = reader.GetOrdinal("rental_playback_date_started");
                int ordinal83 = reader.GetOrdinal("rental_date_started");
                int ordinal84 = reader.GetOrdinal("has_alternate_audio");
                int ordinal85 = reader.GetOrdinal("has_subtitles");
                int ordinal86 = reader.GetOrdinal("is_hd");
                int ordinal87 = reader.GetOrdinal("season_number");
                int ordinal88 = reader.GetOrdinal("audio_language");
                int ordinal89 = reader.GetOrdinal("audio_track_index");
                int ordinal90 = reader.GetOrdinal("audio_track_id");
                int ordinal91 = reader.GetOrdinal("subtitle_language");
                int ordinal92 = reader.GetOrdinal("subtitle_track_index");
                int ordinal93 = reader.GetOrdinal("subtitle_track_id");
                int ordinal94 = reader.GetOrdinal("episode_id");
                int ordinal95 = reader.GetOrdinal("network_name");
                int ordinal96 = reader.GetOrdinal("extended_content_rating");
                int ordinal97 = reader.GetOrdinal("movie_info");
                int ordinal98 = reader.GetOrdinal("bit_rate");
                int ordinal99 = reader.GetOrdinal("pending_genius_checksum");
                while (reader.Read())
                {
                    ItemExtra row = new ItemExtra();
                    // Each field is assigned only when its ordinal is not negative. A negative
                    // ordinal skips the assignment and leaves the field at its initializer value
                    // for every row.
                    if (ordinal >= 0)
                    {
	                    // Casting the boxed value straight to long requires it to be a non-null
	                    // 64-bit integer. A NULL value, or a value boxed as any other numeric
	                    // type, throws InvalidCastException and stops the whole load. The same
	                    // rule holds for every field read with a plain (long) or (double) cast
	                    // below.
	                    row.m_cItemExtra_item_pid = (long)reader.GetValue(ordinal);
	                }
                    if (ordinal2 >= 0)
                    {
	                    // A string column goes through IsDBNull and then "as string". This turns
	                    // NULL into null, and it also turns any value that is not a string into
	                    // null without throwing.
	                    row.m_cItemExtra_title = (reader.IsDBNull(ordinal2) ? null : reader.GetValue(ordinal2) as string);
	                }
                    if (ordinal3 >= 0)
                    {
	                    row.m_cItemExtra_sort_title = (reader.IsDBNull(ordinal3) ? null : reader.GetValue(ordinal3) as string);
	                }
                    if (ordinal4 >= 0)
                    {
	                    // "as long?" gives null both for NULL and for a value that is not boxed as
	                    // a 64-bit integer. Either way the count reads as missing, and no error is
	                    // raised.
	                    row.m_cItemExtra_disc_count = (reader.IsDBNull(ordinal4) ? null : reader.GetValue(ordinal4) as long?);
	                }
                    if (ordinal5 >= 0)
                    {
	                    row.m_cItemExtra_track_count = (reader.IsDBNull(ordinal5) ? null : reader.GetValue(ordinal5) as long?);
	                }
                    if (ordinal6 >= 0)
                    {
	                    row.m_cItemExtra_artwork_cache_id = (long)reader.GetValue(ordinal6);
	                }
                    if (ordinal7 >= 0)
                    {
	                    row.m_cItemExtra_location_type = (long)reader.GetValue(ordinal7);
	                }
                    if (ordinal8 >= 0)
                    {
	                    row.m_cItemExtra_location = (reader.IsDBNull(ordinal8) ? null : reader.GetValue(ordinal8) as string);
	                }
                    if (ordinal9 >= 0)
                    {
	                    row.m_cItemExtra_extension = (long)reader.GetValue(ordinal9);
	                }
                    if (ordinal10 >= 0)
                    {
	                    row.m_cItemExtra_date_created = (long)reader.GetValue(ordinal10);
	                }
                    if (ordinal11 >= 0)
                    {
	                    row.m_cItemExtra_file_size = (long)reader.GetValue(ordinal11);
	                }
                    if (ordinal12 >= 0)
                    {
	                    row.m_cItemExtra_file_creator = (long)reader.GetValue(ordinal12);
	                }
                    if (ordinal13 >= 0)
                    {
	                    row.m_cItemExtra_file_type = (long)reader.GetValue(ordinal13);
	                }
                    if (ordinal14 >= 0)
                    {
	                    row.m_cItemExtra_num_dir_levels_file = (long)reader.GetValue(ordinal14);
	                }
                    if (ordinal15 >= 0)
                    {
	                    row.m_cItemExtra_num_dir_levels_lib = (long)reader.GetValue(ordinal15);
	                }
                    if (ordinal16 >= 0)
                    {
	                    // The blob is kept as the array the reader returned. NULL, or a value that
	                    // is not a byte array, becomes null.
	                    row.m_cItemExtra_integrity = (reader.IsDBNull(ordinal16) ? null : reader.GetValue(ordinal16) as byte[]);
	                }
                    if (ordinal17 >= 0)
                    {
	                    row.m_cItemExtra_media_kind = (long)reader.GetValue(ordinal17);
	                }
                    if (ordinal18 >= 0)
                    {
	                    row.m_cItemExtra_date_modified = (long)reader.GetValue(ordinal18);
	                }
                    if (ordinal19 >= 0)
                    {
	                    row.m_cItemExtra_year = (reader.IsDBNull(ordinal19) ? null : reader.GetValue(ordinal19) as long?);
	                }
                    if (ordinal20 >= 0)
                    {
	                    row.m_cItemExtra_content_rating = (long)reader.GetValue(ordinal20);
	                }
                    if (ordinal21 >= 0)
                    {
	                    row.m_cItemExtra_content_rating_level = (long)reader.GetValue(ordinal21);
	                }
                    if (ordinal22 >= 0)
                    {
	                    row.m_cItemExtra_is_user_disabled = (long)reader.GetValue(ordinal22);
	                }
                    if (ordinal23 >= 0)
                    {
	                    row.m_cItemExtra_remember_bookmark = (long)reader.GetValue(ordinal23);
	                }
                    if (ordinal24 >= 0)
                    {
	                    row.m_cItemExtra_exclude_from_shuffle = (long)reader.GetValue(ordinal24);
	                }
                    if (ordinal25 >= 0)
                    {
	                    // A plain (double) cast requires the stored value to come back boxed as a
	                    // double. A NULL, or an integer stored in this column, throws
	                    // InvalidCastException. This applies to all four *_time_ms fields and to
	                    // sample_rate.
	                    row.m_cItemExtra_start_time_ms = (double)reader.GetValue(ordinal25);
	                }
                    if (ordinal26 >= 0)
                    {
	                    row.m_cItemExtra_stop_time_ms = (double)reader.GetValue(ordinal26);
	                }
                    if (ordinal27 >= 0)
                    {
	                    row.m_cItemExtra_total_time_ms = (double)reader.GetValue(ordinal27);
	                }
                    if (ordinal28 >= 0)
                    {
	                    row.m_cItemExtra_total_burn_time_ms = (double)reader.GetValue(ordinal28);
	                }
                    if (ordinal29 >= 0)
                    {
	                    row.m_cItemExtra_bpm = (reader.IsDBNull(ordinal29) ? null : reader.GetValue(ordinal29) as long?);
	                }
                    if (ordinal30 >= 0)
                    {
	                    row.m_cItemExtra_relative_volume = (reader.IsDBNull(ordinal30) ? null : reader.GetValue(ordinal30) as long?);
	                }
                    if (ordinal31 >= 0)
                    {
	                    row.m_cItemExtra_eq_preset = (reader.IsDBNull(ordinal31) ? null : reader.GetValue(ordinal31) as string);
	                }
                    if (ordinal32 >= 0)
                    {
	                    row.m_cItemExtra_genius_id = (long)reader.GetValue(ordinal32);
	                }
                    if (ordinal33 >= 0)
                    {
	                    row.m_cItemExtra_comment = (reader.IsDBNull(ordinal33) ? null : reader.GetValue(ordinal33) as string);
	                }
                    if (ordinal34 >= 0)
                    {
	                    row.m_cItemExtra_grouping = (reader.IsDBNull(ordinal34) ? null : reader.GetValue(ordinal34) as string);
	                }
                    if (ordinal35 >= 0)
                    {
	                    row.m_cItemExtra_description = (reader.IsDBNull(ordinal35) ? null : reader.GetValue(ordinal35) as string);
	                }
                    if (ordinal36 >= 0)
                    {
	                    row.m_cItemExtra_description_long = (reader.IsDBNull(ordinal36) ? null : reader.GetValue(ordinal36) as string);
	                }
                    if (ordinal37 >= 0)
                    {
	                    row.m_cItemExtra_collection_description = (reader.IsDBNull(ordinal37) ? null : reader.GetValue(ordinal37) as string);
	                }
                    if (ordinal38 >= 0)
                    {
	                    row.m_cItemExtra_is_ota_purchased = (long)reader.GetValue(ordinal38);
	                }
                    if (ordinal39 >= 0)
                    {
	                    row.m_cItemExtra_is_compilation = (long)reader.GetValue(ordinal39);
	                }
                    if (ordinal40 >= 0)
                    {
	                    row.m_cItemExtra_is_itunes_u = (long)reader.GetValue(ordinal40);
	                }
                    if (ordinal41 >= 0)
                    {
	                    row.m_cItemExtra_is_audible_audio_book = (long)reader.GetValue(ordinal41);
	                }
                    if (ordinal42 >= 0)
                    {
	                    row.m_cItemExtra_copyright = (reader.IsDBNull(ordinal42) ? null : reader.GetValue(ordinal42) as string);
	                }
                    if (ordinal43 >= 0)
                    {
	                    row.m_cItemExtra_chosen_by_auto_fill = (long)reader.GetValue(ordinal43);
	                }
                    if (ordinal44 >= 0)
                    {
	                    row.m_cItemExtra_is_temporary_cloud_download = (long)reader.GetValue(ordinal44);
	                }
                    if (ordinal45 >= 0)
                    {
	                    row.m_cItemExtra_is_podcast = (long)reader.GetValue(ordinal45);
	                }
                    if (ordinal46 >= 0)
                    {
	                    row.m_cItemExtra_external_guid = (reader.IsDBNull(ordinal46) ? null : reader.GetValue(ordinal46) as string);
	                }
                    if (ordinal47 >= 0)
                    {
	                    row.m_cItemExtra_feed_url = (reader.IsDBNull(ordinal47) ? null : reader.GetValue(ordinal47) as string);
	                }
                    if (ordinal48 >= 0)
                    {
	                    row.m_cItemExtra_store_kind = (long)reader.GetValue(ordinal48);
	                }
                    if (ordinal49 >= 0)
                    {
	                    row.m_cItemExtra_date_purchased = (long)reader.GetValue(ordinal49);
	                }
                    if (ordinal50 >= 0)
                    {
	                    row.m_cItemExtra_date_released = (long)reader.GetValue(ordinal50);
	                }
                    if (ordinal51 >= 0)
                    {
	                    row.m_cItemExtra_account_id = (long)reader.GetValue(ordinal51);
	                }
                    if (ordinal52 >= 0)
                    {
	                    row.m_cItemExtra_key_versions = (long)reader.GetValue(ordinal52);
	                }
                    if (ordinal53 >= 0)
                    {
	                    row.m_cItemExtra_key_platform_id = (long)reader.GetValue(ordinal53);
	                }
                    if (ordinal54 >= 0)
                    {
	                    row.m_cItemExtra_key_id = (long)reader.GetValue(ordinal54);
	                }
                    if (ordinal55 >= 0)
                    {
	                    row.m_cItemExtra_store_item_id = (long)reader.GetValue(ordinal55);
	                }
                    if (ordinal56 >= 0)
                    {
	                    row.m_cItemExtra_store_artist_id = (long)reader.GetValue(ordinal56);
	                }
                    if (ordinal57 >= 0)
                    {
	                    row.m_cItemExtra_store_composer_id = (long)reader.GetValue(ordinal57);
	                }
                    if (ordinal58 >= 0)
                    {
	                    row.m_cItemExtra_store_genre_id = (long)reader.GetValue(ordinal58);
	                }
                    if (ordinal59 >= 0)
                    {
	                    row.m_cItemExtra_store_playlist_id = (long)reader.GetValue(ordinal59);
	                }
                    if (ordinal60 >= 0)
                    {
	                    row.m_cItemExtra_storefront_id = (long)reader.GetValue(ordinal60);
	                }
                    if (ordinal61 >= 0)
                    {
	                    row.m_cItemExtra_redownload_action_params = (reader.IsDBNull(ordinal61) ? null : reader.GetValue(ordinal61) as string);
	                }
                    if (ordinal62 >= 0)
                    {
	                    row.m_cItemExtra_artwork_url = (reader.IsDBNull(ordinal62) ? null : reader.GetValue(ordinal62) as string);
	                }
                    if (ordinal63 >= 0)
                    {
	                    row.m_cItemExtra_store_xid = (reader.IsDBNull(ordinal63) ? null : reader.GetValue(ordinal63) as string);
	                }
                    if (ordinal64 >= 0)
                    {
	                    row.m_cItemExtra_store_flavor = (reader.IsDBNull(ordinal64) ? null : reader.GetValue(ordinal64) as string);
	                }
                    if (ordinal65 >= 0)
                    {
	                    row.m_cItemExtra_store_saga_id = (long)reader.GetValue(ordinal65);
	                }
                    if (ordinal66 >= 0)
                    {
	                    row.m_cItemExtra_store_matched_status = (long)reader.GetValue(ordinal66);
	                }
                    if (ordinal67 >= 0)
                    {
	                    row.m_cItemExtra_store_redownloaded_status = (long)reader.GetValue(ordinal67);
	                }
                    if (ordinal68 >= 0)
                    {
	                    row.m_cItemExtra_audio_format = (long)reader.GetValue(ordinal68);
	                }
                    if (ordinal69 >= 0)
                    {
	                    row.m_cItemExtra_sample_rate = (double)reader.GetValue(ordinal69);
	                }
                    if (ordinal70 >= 0)
                    {
	                    row.m_cItemExtra_duration = (long)reader.GetValue(ordinal70);
	                }
                    if (ordinal71 >= 0)
                    {
	                    row.m_cItemExtra_gapless_heuristic_info = (long)reader.GetValue(ordinal71);
	                }
                    if (ordinal72 >= 0)
                    {
	                    row.m_cItemExtra_gapless_encoding_delay = (long)reader.GetValue(ordinal72);
	                }
                    if (ordinal73 >= 0)
                    {
	                    row.m_cItemExtra_gapless_encoding_drain = (long)reader.GetValue(ordinal73);
	                }
                    if (ordinal74 >= 0)
                    {
	                    row.m_cItemExtra_gapless_last_frame_resynch = (long)reader.GetValue(ordinal74);
	                }
                    if (ordinal75 >= 0)
                    {
	                    row.m_cItemExtra_analysis_inhibit_flags = (long)reader.GetValue(ordinal75);
	                }
                    if (ordinal76 >= 0)
                    {
	                    row.m_cItemExtra_audio_fingerprint = (long)reader.GetValue(ordinal76);
	                }
                    if (ordinal77 >= 0)
                    {
	                    row.m_cItemExtra_volume_normalization_energy = (long)reader.GetValue(ordinal77);
	                }
                    if (ordinal78 >= 0)
                    {
	                    row.m_cItemExtra_is_rental = (long)reader.GetValue(ordinal78);
	                }
                    if (ordinal79 >= 0)
                    {
	                    row.m_cItemExtra_is_demo = (long)reader.GetValue(ordinal79);
	                }
                    if (ordinal80 >= 0)
                    {
	                    row.m_cItemExtra_rental_duration = (long)reader.GetValue(ordinal80);
	                }
                    if (ordinal81 >= 0)
                    {
	                    row.m_cItemExtra_rental_playback_duration = (long)reader.GetValue(ordinal81);
	                }
                    if (ordinal82 >= 0)
                    {
	                    row.m_cItemExtra_rental_playback_date_started = (long)reader.GetValue(ordinal82);
	                }
                    if (ordinal83 >= 0)
                    {
	                    row.m_cItemExtra_rental_date_started = (long)reader.GetValue(ordinal83);
	                }
                    if (ordinal84 >= 0)
                    {
	                    row.m_cItemExtra_has_alternate_audio = (long)reader.GetValue(ordinal84);
	                }
                    if (ordinal85 >= 0)
                    {
	                    row.m_cItemExtra_has_subtitles = (long)reader.GetValue(ordinal85);
	                }
                    if (ordinal86 >= 0)
                    {
	                    row.m_cItemExtra_is_hd = (long)reader.GetValue(ordinal86);
	                }
                    if (ordinal87 >= 0)
                    {
	                    row.m_cItemExtra_season_number = (long)reader.GetValue(ordinal87);
	                }
                    if (ordinal88 >= 0)
                    {
	                    row.m_cItemExtra_audio_language = (long)reader.GetValue(ordinal88);
	                }
                    if (ordinal89 >= 0)
                    {
	                    row.m_cItemExtra_audio_track_index = (long)reader.GetValue(ordinal89);
	                }
                    if (ordinal90 >= 0)
                    {
	                    row.m_cItemExtra_audio_track_id = (long)reader.GetValue(ordinal90);
	                }
                    if (ordinal91 >= 0)
                    {
	                    row.m_cItemExtra_subtitle_language = (long)reader.GetValue(ordinal91);
	                }
                    if (ordinal92 >= 0)
                    {
	                    row.m_cItemExtra_subtitle_track_index = (long)reader.GetValue(ordinal92);
	                }
                    if (ordinal93 >= 0)
                    {
	                    row.m_cItemExtra_subtitle_track_id = (long)reader.GetValue(ordinal93);
	                }
                    if (ordinal94 >= 0)
                    {
	                    row.m_cItemExtra_episode_id = (reader.IsDBNull(ordinal94) ? null : reader.GetValue(ordinal94) as string);
	                }
                    if (ordinal95 >= 0)
                    {
	                    row.m_cItemExtra_network_name = (reader.IsDBNull(ordinal95) ? null : reader.GetValue(ordinal95) as string);
	                }
                    if (ordinal96 >= 0)
                    {
	                    row.m_cItemExtra_extended_content_rating = (reader.IsDBNull(ordinal96) ? null : reader.GetValue(ordinal96) as string);
	                }
                    if (ordinal97 >= 0)
                    {
	                    row.m_cItemExtra_movie_info = (reader.IsDBNull(ordinal97) ? null : reader.GetValue(ordinal97) as string);
	                }
                    if (ordinal98 >= 0)
                    {
	                    row.m_cItemExtra_bit_rate = (long)reader.GetValue(ordinal98);
	                }
                    if (ordinal99 >= 0)
                    {
	                    row.m_cItemExtra_pending_genius_checksum = (long)reader.GetValue(ordinal99);
	                }
                    // The item id is the key. The indexer overwrites any earlier entry, so if two
                    // rows share an item_pid, the row read last wins. If item_pid is absent from
                    // the result set, every row gets key 0 and only the last one is kept.
                    result[row.m_cItemExtra_item_pid] = row;
                }
            }
            return result;
        }
    };
};
