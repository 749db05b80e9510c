/*
 * Reads every row of the album table into Album2 objects keyed by album_pid, using one command
 * built by the database's CreateCommand on the caller's connection and optional transaction.
 * LoadAlbums looks up each column's ordinal once before the loop, then copies each row's values
 * into the private fields of a fresh instance. The properties only read those fields, so the
 * loaded values change only through the shared GroupingKey array.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace PhotoLibrary
{
    internal sealed class Album2
    {
        /// <summary>
        /// Filled from album_pid and used as the dictionary key; stays 0 when the album_pid ordinal
        /// is negative.
        /// </summary>
        private long albumPid;
        private string sortAlbum;
        private long albumArtistPid;
        private long representativeItemPid;
        /// <summary>
        /// Holds the array taken from the grouping_key blob, or null for NULL or a non-array value.
        /// GroupingKey returns this same array, so a caller that writes into it changes the album's
        /// copy.
        /// </summary>
        private byte[] groupingKey;
        private long cloudStatus;
        private long artworkCacheId;
        private long userRating;
        private long allCompilations;
        private string feedUrl;
        /// <summary>
        /// Null when season_number is NULL, and also when the cell holds something other than a
        /// boxed long, such as a boxed int.
        /// </summary>
        private long? seasonNumber;
        /// <summary>
        /// Starts empty, but a NULL album cell still sets it to null, so callers must handle both
        /// an empty and a null name.
        /// </summary>
        private string albumName = "";

        internal long AlbumPid { get { return this.albumPid; } }
        internal string AlbumName { get { return this.albumName; } }
        internal string SortAlbum { get { return this.sortAlbum; } }
        internal long AlbumArtistPid { get { return this.albumArtistPid; } }
        internal long RepresentativeItemPid { get { return this.representativeItemPid; } }
        internal byte[] GroupingKey { get { return this.groupingKey; } }
        internal long CloudStatus { get { return this.cloudStatus; } }
        internal long ArtworkCacheId { get { return this.artworkCacheId; } }
        internal long UserRating { get { return this.userRating; } }
        internal long AllCompilations { get { return this.allCompilations; } }
        internal string FeedUrl { get { return this.feedUrl; } }
        internal long? SeasonNumber { get { return this.seasonNumber; } }

        /// <summary>
        /// Returns a new dictionary on each call; an empty table gives an empty dictionary. Only
        /// the command and reader are disposed here, so the connection and transaction stay with
        /// the caller.
        /// </summary>
        internal static Dictionary<long, Album2> LoadAlbums(SqliteDatabase2 database,
                                                            DbConnection connection,
                                                            DbTransaction transaction = null)
        {
            var albums = new Dictionary<long, Album2>();
            using (DbCommand command = database.CreateCommand("SELECT * FROM album", connection, transaction))
            {
                // The reader is disposed at the end of the using block, before the command.
                using DbDataReader reader = command.ExecuteReader();
                // Ordinals are resolved once, outside the loop, so each row costs only indexed
                // reads. What happens for a column name that is not found depends on the
                // provider's GetOrdinal.
                int albumPidIndex = reader.GetOrdinal("album_pid");
                int albumIndex = reader.GetOrdinal("album");
                int sortAlbumIndex = reader.GetOrdinal("sort_album");
                int albumArtistPidIndex = reader.GetOrdinal("album_artist_pid");
                int representativeItemPidIndex = reader.GetOrdinal("representative_item_pid");
                int groupingKeyIndex = reader.GetOrdinal("grouping_key");
                int cloudStatusIndex = reader.GetOrdinal("cloud_status");
                int artworkCacheIdIndex = reader.GetOrdinal("artwork_cache_id");
                int userRatingIndex = reader.GetOrdinal("user_rating");
                int allCompilationsIndex = reader.GetOrdinal("all_compilations");
                int feedUrlIndex = reader.GetOrdinal("feed_url");
                int seasonNumberIndex = reader.GetOrdinal("season_number");
                while (reader.Read())
                {
                    var album = new Album2();
                    if (albumPidIndex >= 0)
                    {
                        // An unboxing cast needs a non-null value boxed exactly as long. A NULL
                        // cell (DBNull) or a boxed int throws InvalidCastException and aborts the
                        // whole load.
                        album.albumPid = (long)reader.GetValue(albumPidIndex);
                    }
                    if (albumIndex >= 0)
                    {
                        // The as cast turns a non-string value into null instead of throwing, so
                        // both NULL and non-text cells end up as null.
                        album.albumName = reader.IsDBNull(albumIndex) ? null : (reader.GetValue(albumIndex) as string);
                    }
                    if (sortAlbumIndex >= 0)
                    {
                        album.sortAlbum = reader.IsDBNull(sortAlbumIndex) ? null : (reader.GetValue(sortAlbumIndex) as string);
                    }
                    if (albumArtistPidIndex >= 0)
                    {
                        album.albumArtistPid = (long)reader.GetValue(albumArtistPidIndex);
                    }
                    if (representativeItemPidIndex >= 0)
                    {
                        album.representativeItemPid = (long)reader.GetValue(representativeItemPidIndex);
                    }
                    if (groupingKeyIndex >= 0)
                    {
                        album.groupingKey = reader.IsDBNull(groupingKeyIndex) ? null : (reader.GetValue(groupingKeyIndex) as byte[]);
                    }
                    if (cloudStatusIndex >= 0)
                    {
                        album.cloudStatus = (long)reader.GetValue(cloudStatusIndex);
                    }
                    if (artworkCacheIdIndex >= 0)
                    {
                        album.artworkCacheId = (long)reader.GetValue(artworkCacheIdIndex);
                    }
                    if (userRatingIndex >= 0)
                    {
                        album.userRating = (long)reader.GetValue(userRatingIndex);
                    }
                    if (allCompilationsIndex >= 0)
                    {
                        album.allCompilations = (long)reader.GetValue(allCompilationsIndex);
                    }
                    if (feedUrlIndex >= 0)
                    {
                        album.feedUrl = reader.IsDBNull(feedUrlIndex) ? null : (reader.GetValue(feedUrlIndex) as string);
                    }
                    if (seasonNumberIndex >= 0)
                    {
                        // A cell holding 3 as a 64-bit integer gives 3. A NULL cell takes the
                        // IsDBNull branch and gives null.
                        album.seasonNumber = reader.IsDBNull(seasonNumberIndex) ? default(long?) : (reader.GetValue(seasonNumberIndex) as long?);
                    }
                    // Indexer assignment, not Add: two rows with the same album_pid leave only the
                    // later one. If the album_pid ordinal is negative, every row lands under key
                    // 0.
                    albums[album.albumPid] = album;
                }
                return albums;
            }
        }
    }
}
