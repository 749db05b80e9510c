/*
 * Loads every row of the item table into Item objects keyed by item_pid, and classifies each item
 * by its stored media type. LoadItems resolves all column ordinals once, then fills a new
 * instance's private fields for each row. Required integers are read with unboxing casts, and the
 * five nullable columns are read with IsDBNull checks and as long?. The read-only properties
 * return the fields as stored. MediaKind maps the raw media_type number onto ItemType and falls
 * back to Unknown for any number the enum does not name.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace PhotoLibrary
{
    internal sealed class Item
    {
        /// <summary>
        /// Key of the dictionary built by LoadItems; 0 when the item_pid ordinal is negative.
        /// </summary>
        private long itemPid;
        /// <summary>
        /// Raw media_type value. MediaType returns it unchanged, while MediaKind interprets it
        /// against ItemType.
        /// </summary>
        private long mediaType;
        private long titleOrder;
        private long titleOrderSection;
        private long itemArtistPid;
        private long itemArtistOrder;
        private long itemArtistOrderSection;
        private long seriesNameOrder;
        private long seriesNameOrderSection;
        /// <summary>
        /// Copied from the item row's album_pid. Matching it against the keys of an album
        /// dictionary is left to callers.
        /// </summary>
        private long albumPid;
        private long albumOrder;
        private long albumOrderSection;
        private long albumArtistPid;
        private long albumArtistOrder;
        private long albumArtistOrderSection;
        private long composerPid;
        private long composerOrder;
        private long composerOrderSection;
        private long genreId;
        private long genreOrder;
        private long genreOrderSection;
        /// <summary>
        /// These nullable fields start at 0 rather than null. A value of 0 means the column's
        /// ordinal was negative, and null means the row held NULL or a value not boxed as long.
        /// </summary>
        private long? discNumber = 0;
        private long? trackNumber = 0;
        /// <summary>
        /// Like the other non-nullable fields, this requires a non-null 64-bit integer in every
        /// row.
        /// </summary>
        private long locationKindId;
        private long? episodeSortId = 0;
        private long storeLinkId;
        private long? categoryId = 0;
        private long? baseLocationId = 0;

        internal long ItemPid { get { return this.itemPid; } }
        internal long MediaType { get { return this.mediaType; } }
        internal long TitleOrder { get { return this.titleOrder; } }
        internal long TitleOrderSection { get { return this.titleOrderSection; } }
        internal long ItemArtistPid { get { return this.itemArtistPid; } }
        internal long ItemArtistOrder { get { return this.itemArtistOrder; } }
        internal long ItemArtistOrderSection { get { return this.itemArtistOrderSection; } }
        internal long SeriesNameOrder { get { return this.seriesNameOrder; } }
        internal long SeriesNameOrderSection { get { return this.seriesNameOrderSection; } }
        internal long AlbumPid { get { return this.albumPid; } }
        internal long AlbumOrder { get { return this.albumOrder; } }
        internal long AlbumOrderSection { get { return this.albumOrderSection; } }
        internal long AlbumArtistPid { get { return this.albumArtistPid; } }
        internal long AlbumArtistOrder { get { return this.albumArtistOrder; } }
        internal long AlbumArtistOrderSection { get { return this.albumArtistOrderSection; } }
        internal long ComposerPid { get { return this.composerPid; } }
        internal long ComposerOrder { get { return this.composerOrder; } }
        internal long ComposerOrderSection { get { return this.composerOrderSection; } }
        internal long GenreId { get { return this.genreId; } }
        internal long GenreOrder { get { return this.genreOrder; } }
        internal long GenreOrderSection { get { return this.genreOrderSection; } }
        internal long? DiscNumber { get { return this.discNumber; } }
        internal long? TrackNumber { get { return this.trackNumber; } }
        internal long LocationKindId { get { return this.locationKindId; } }
        internal long? EpisodeSortId { get { return this.episodeSortId; } }
        internal long StoreLinkId { get { return this.storeLinkId; } }
        internal long? CategoryId { get { return this.categoryId; } }
        internal long? BaseLocationId { get { return this.baseLocationId; } }

        /// <summary>
        /// Type of an item in the iTunes library as found in the Media Type column
        /// </summary>
        public enum ItemType : long
        {
            /// <summary>
            /// Never read from the table. MediaKind returns it for any media_type number not listed
            /// below.
            /// </summary>
            Unknown = -1,
            Audiobook = 2,
            Podcast = 4,
            Audio = 8,
            ItunesU = 32,
            /// <summary>
            /// Values are matched exactly, not as combined flags: 36 maps to ItunesU2 only because
            /// it is listed, and an unlisted sum such as 40 becomes Unknown.
            /// </summary>
            ItunesU2 = 36,
            VideoPodcast = 256,
            TVShow = 512,
            MusicVideo = 1032,
            Video = 2048,
            ItunesUVideo2 = 4352,
            ItunesUVideo = 6144
        }

        /// <summary>
        /// Computed on each read from mediaType. Enum.IsDefined requires a value of the enum's
        /// underlying type, and ItemType's long base matches the long field; an int-based enum here
        /// would make the call throw ArgumentException. For example, 2048 gives Video, 1032 gives
        /// MusicVideo, and 10 gives Unknown.
        /// </summary>
        public ItemType MediaKind
        {
            get
            {
                return Enum.IsDefined(typeof(ItemType), this.mediaType) ? (ItemType)this.mediaType : ItemType.Unknown;
            }
        }

        /// <summary>
        /// Returns a new dictionary per call and disposes its one command and reader before
        /// returning. The connection and the optional transaction are only passed on to
        /// CreateCommand.
        /// </summary>
        internal static Dictionary<long, Item> LoadItems(SqliteDatabase2 database,
                                                         DbConnection connection,
                                                         DbTransaction transaction = null)
        {
            var items = new Dictionary<long, Item>();
            using (DbCommand command = database.CreateCommand("SELECT * FROM item", connection, transaction))
            {
                using DbDataReader reader = command.ExecuteReader();
                // All ordinals are resolved before the first Read, so the loop does no name
                // lookups.
                int itemPidIndex = reader.GetOrdinal("item_pid");
                int mediaTypeIndex = reader.GetOrdinal("media_type");
                int titleOrderIndex = reader.GetOrdinal("title_order");
                int titleOrderSectionIndex = reader.GetOrdinal("title_order_section");
                int itemArtistPidIndex = reader.GetOrdinal("item_artist_pid");
                int itemArtistOrderIndex = reader.GetOrdinal("item_artist_order");
                int itemArtistOrderSectionIndex = reader.GetOrdinal("item_artist_order_section");
                int seriesNameOrderIndex = reader.GetOrdinal("series_name_order");
                int seriesNameOrderSectionIndex = reader.GetOrdinal("series_name_order_section");
                int albumPidIndex = reader.GetOrdinal("album_pid");
                int albumOrderIndex = reader.GetOrdinal("album_order");
                int albumOrderSectionIndex = reader.GetOrdinal("album_order_section");
                int albumArtistPidIndex = reader.GetOrdinal("album_artist_pid");
                int albumArtistOrderIndex = reader.GetOrdinal("album_artist_order");
                int albumArtistOrderSectionIndex = reader.GetOrdinal("album_artist_order_section");
                int composerPidIndex = reader.GetOrdinal("composer_pid");
                int composerOrderIndex = reader.GetOrdinal("composer_order");
                int composerOrderSectionIndex = reader.GetOrdinal("composer_order_section");
                int genreIdIndex = reader.GetOrdinal("genre_id");
                int genreOrderIndex = reader.GetOrdinal("genre_order");
                int genreOrderSectionIndex = reader.GetOrdinal("genre_order_section");
                // disc_number and the four later nullable columns are the only ones allowed to
                // hold NULL. Every other column must hold a 64-bit integer, or the load throws.
                int discNumberIndex = reader.GetOrdinal("disc_number");
                int trackNumberIndex = reader.GetOrdinal("track_number");
                int locationKindIdIndex = reader.GetOrdinal("location_kind_id");
                int episodeSortIdIndex = reader.GetOrdinal("episode_sort_id");
                int storeLinkIdIndex = reader.GetOrdinal("store_link_id");
                int categoryIdIndex = reader.GetOrdinal("category_id");
                int baseLocationIdIndex = reader.GetOrdinal("base_location_id");
                while (reader.Read())
                {
                    var item = new Item();
                    if (itemPidIndex >= 0)
                    {
                        // A NULL or non-long value here throws InvalidCastException and stops the
                        // load. The exception leaves the method, so no partial dictionary is
                        // returned.
                        item.itemPid = (long)reader.GetValue(itemPidIndex);
                    }
                    if (mediaTypeIndex >= 0)
                    {
                        // Stored as the raw number, with no check against ItemType during loading;
                        // unknown values surface only as Unknown through MediaKind.
                        item.mediaType = (long)reader.GetValue(mediaTypeIndex);
                    }
                    if (titleOrderIndex >= 0)
                    {
                        item.titleOrder = (long)reader.GetValue(titleOrderIndex);
                    }
                    if (titleOrderSectionIndex >= 0)
                    {
                        item.titleOrderSection = (long)reader.GetValue(titleOrderSectionIndex);
                    }
                    if (itemArtistPidIndex >= 0)
                    {
                        item.itemArtistPid = (long)reader.GetValue(itemArtistPidIndex);
                    }
                    if (itemArtistOrderIndex >= 0)
                    {
                        item.itemArtistOrder = (long)reader.GetValue(itemArtistOrderIndex);
                    }
                    if (itemArtistOrderSectionIndex >= 0)
                    {
                        item.itemArtistOrderSection = (long)reader.GetValue(itemArtistOrderSectionIndex);
                    }
                    if (seriesNameOrderIndex >= 0)
                    {
                        item.seriesNameOrder = (long)reader.GetValue(seriesNameOrderIndex);
                    }
                    if (seriesNameOrderSectionIndex >= 0)
                    {
                        item.seriesNameOrderSection = (long)reader.GetValue(seriesNameOrderSectionIndex);
                    }
                    if (albumPidIndex >= 0)
                    {
                        // Read with a required cast, so every item row needs a non-null album_pid
                        // even though nothing here checks it against the album table.
                        item.albumPid = (long)reader.GetValue(albumPidIndex);
                    }
                    if (albumOrderIndex >= 0)
                    {
                        item.albumOrder = (long)reader.GetValue(albumOrderIndex);
                    }
                    if (albumOrderSectionIndex >= 0)
                    {
                        item.albumOrderSection = (long)reader.GetValue(albumOrderSectionIndex);
                    }
                    if (albumArtistPidIndex >= 0)
                    {
                        item.albumArtistPid = (long)reader.GetValue(albumArtistPidIndex);
                    }
                    if (albumArtistOrderIndex >= 0)
                    {
                        item.albumArtistOrder = (long)reader.GetValue(albumArtistOrderIndex);
                    }
                    if (albumArtistOrderSectionIndex >= 0)
                    {
                        item.albumArtistOrderSection = (long)reader.GetValue(albumArtistOrderSectionIndex);
                    }
                    if (composerPidIndex >= 0)
                    {
                        item.composerPid = (long)reader.GetValue(composerPidIndex);
                    }
                    if (composerOrderIndex >= 0)
                    {
                        item.composerOrder = (long)reader.GetValue(composerOrderIndex);
                    }
                    if (composerOrderSectionIndex >= 0)
                    {
                        item.composerOrderSection = (long)reader.GetValue(composerOrderSectionIndex);
                    }
                    if (genreIdIndex >= 0)
                    {
                        // genre_id is read the same way as the pid columns: NULL in any row fails
                        // the whole load.
                        item.genreId = (long)reader.GetValue(genreIdIndex);
                    }
                    if (genreOrderIndex >= 0)
                    {
                        item.genreOrder = (long)reader.GetValue(genreOrderIndex);
                    }
                    if (genreOrderSectionIndex >= 0)
                    {
                        item.genreOrderSection = (long)reader.GetValue(genreOrderSectionIndex);
                    }
                    if (discNumberIndex >= 0)
                    {
                        // A cell holding 2 as a 64-bit integer yields 2. A NULL cell yields null,
                        // overwriting the initial 0.
                        item.discNumber = reader.IsDBNull(discNumberIndex) ? default(long?) : (reader.GetValue(discNumberIndex) as long?);
                    }
                    if (trackNumberIndex >= 0)
                    {
                        // Same pattern as disc_number. A track_number boxed as another integer
                        // type becomes null rather than throwing, unlike the required columns.
                        item.trackNumber = reader.IsDBNull(trackNumberIndex) ? default(long?) : (reader.GetValue(trackNumberIndex) as long?);
                    }
                    if (locationKindIdIndex >= 0)
                    {
                        // Although it sits between nullable columns, location_kind_id is read with
                        // a required cast, so a NULL here throws.
                        item.locationKindId = (long)reader.GetValue(locationKindIdIndex);
                    }
                    if (episodeSortIdIndex >= 0)
                    {
                        // Null after loading means either NULL in the row or a non-long value; 0
                        // remains only when the ordinal is negative.
                        item.episodeSortId = reader.IsDBNull(episodeSortIdIndex) ? default(long?) : (reader.GetValue(episodeSortIdIndex) as long?);
                    }
                    if (storeLinkIdIndex >= 0)
                    {
                        // store_link_id is required as well; the unboxing cast rejects NULL.
                        item.storeLinkId = (long)reader.GetValue(storeLinkIdIndex);
                    }
                    if (categoryIdIndex >= 0)
                    {
                        item.categoryId = reader.IsDBNull(categoryIdIndex) ? default(long?) : (reader.GetValue(categoryIdIndex) as long?);
                    }
                    if (baseLocationIdIndex >= 0)
                    {
                        // The as long? cast yields null for a value boxed as int or another type,
                        // instead of throwing.
                        item.baseLocationId = reader.IsDBNull(baseLocationIdIndex) ? default(long?) : (reader.GetValue(baseLocationIdIndex) as long?);
                    }
                    // The indexer overwrites on duplicate item_pid values, so the last row read
                    // wins. If the item_pid ordinal is negative, every row shares key 0 and only
                    // one item survives.
                    items[item.itemPid] = item;
                }
                // Returned from inside the using blocks, so the reader and command are disposed
                // after the dictionary is complete. The Item objects hold plain long values and
                // stay usable afterwards.
                return items;
            }
        }
    }
}
