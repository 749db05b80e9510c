/*
 * Reads two database tables, container and album_artist, into in-memory objects keyed by their pid
 * column. Each class pairs getter-only properties over private fields with one static loader. The
 * loader runs SELECT * through a command that the passed database object creates on the caller's
 * connection and optional transaction. It resolves each column ordinal once, then walks the rows,
 * fills a fresh instance field by field, and stores it in a dictionary under its pid. Nothing
 * outside a loader writes the fields, and the two loaders share no state, so they can be called in
 * any order.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;

namespace PhotoLibrary
{
    #region Containers
    /// <summary>
    /// Holds one row of the container table. Most columns are kept as raw long values exactly as
    /// stored, so flag-like columns such as IsHidden or SmartIsFolder are numbers, not bool, and
    /// reading their meaning is left to the caller.
    /// </summary>
    internal sealed class Container
    {
        /// <summary>
        /// Name and Filepath start as String.Empty, but the loader sets them to null when the
        /// column is NULL. Callers must therefore handle both null and empty; the values stay empty
        /// only if the loader skips the column.
        /// </summary>
        private string _name = String.Empty;
        private string _filepath = String.Empty;
        /// <summary>
        /// Each property returns its backing field unchanged and has no setter, so an instance's
        /// values are fixed once the loader has filled it.
        /// </summary>
        internal long ContainerPid
        {
            get { return _containerPid; }
        }
        internal long DistinguishedKind
        {
            get { return _distinguishedKind; }
        }
        internal long DateCreated
        {
            get { return _dateCreated; }
        }
        internal long DateModified
        {
            get { return _dateModified; }
        }
        internal string Name
        {
            get { return _name; }
        }
        internal long NameOrder
        {
            get { return _nameOrder; }
        }
        internal long ParentPid
        {
            get { return _parentPid; }
        }
        internal long MediaKinds
        {
            get { return _mediaKinds; }
        }
        internal long WorkoutTemplateId
        {
            get { return _workoutTemplateId; }
        }
        internal long IsHidden
        {
            get { return _isHidden; }
        }
        internal string Description
        {
            get { return _description; }
        }
        internal long SmartIsFolder
        {
            get { return _smartIsFolder; }
        }
        internal long SmartIsDynamic
        {
            get { return _smartIsDynamic; }
        }
        internal long SmartIsFiltered
        {
            get { return _smartIsFiltered; }
        }
        internal long SmartIsGenius
        {
            get { return _smartIsGenius; }
        }
        internal long SmartEnabledOnly
        {
            get { return _smartEnabledOnly; }
        }
        internal long SmartIsLimited
        {
            get { return _smartIsLimited; }
        }
        internal long SmartLimitKind
        {
            get { return _smartLimitKind; }
        }
        internal long SmartLimitOrder
        {
            get { return _smartLimitOrder; }
        }
        internal long SmartLimitValue
        {
            get { return _smartLimitValue; }
        }
        internal long SmartReverseLimitOrder
        {
            get { return _smartReverseLimitOrder; }
        }
        /// <summary>
        /// Returns the stored array itself, not a copy, so a caller that changes its bytes changes
        /// this instance's data for every other holder too.
        /// </summary>
        internal byte[] SmartCriteria
        {
            get { return _smartCriteria; }
        }
        internal long PlayOrder
        {
            get { return _playOrder; }
        }
        internal long IsReversed
        {
            get { return _isReversed; }
        }
        internal long AlbumFieldOrder
        {
            get { return _albumFieldOrder; }
        }
        internal long RepeatMode
        {
            get { return _repeatMode; }
        }
        internal long ShuffleItems
        {
            get { return _shuffleItems; }
        }
        internal long HasBeenShuffled
        {
            get { return _hasBeenShuffled; }
        }
        internal string Filepath
        {
            get { return _filepath; }
        }
        internal long IsSaveable
        {
            get { return _isSaveable; }
        }
        internal long IsSrcRemote
        {
            get { return _isSrcRemote; }
        }
        internal long IsIgnoredSyncing
        {
            get { return _isIgnoredSyncing; }
        }
        internal long ContainerType
        {
            get { return _containerType; }
        }
        internal long IsContainerTypeActiveTarget
        {
            get { return _isContainerTypeActiveTarget; }
        }
        internal long OrigDateModified
        {
            get { return _origDateModified; }
        }
        internal long StoreCloudId
        {
            get { return _storeCloudId; }
        }

        /// <summary>
        /// Fields without an initializer start at 0 or null and keep that value for any column the
        /// loader does not assign.
        /// </summary>
        private long _containerPid;
        private long _distinguishedKind;
        private long _dateCreated;
        private long _dateModified;
        private long _nameOrder;
        private long _parentPid;
        private long _mediaKinds;
        private long _workoutTemplateId;
        private long _isHidden;
        private string _description;
        private long _smartIsFolder;
        private long _smartIsDynamic;
        private long _smartIsFiltered;
        private long _smartIsGenius;
        private long _smartEnabledOnly;
        private long _smartIsLimited;
        private long _smartLimitKind;
        private long _smartLimitOrder;
        private long _smartLimitValue;
        private long _smartReverseLimitOrder;
        private byte[] _smartCriteria;
        private long _playOrder;
        private long _isReversed;
        private long _albumFieldOrder;
        private long _repeatMode;
        private long _shuffleItems;
        private long _hasBeenShuffled;
        private long _isSaveable;
        private long _isSrcRemote;
        private long _isIgnoredSyncing;
        private long _containerType;
        private long _isContainerTypeActiveTarget;
        private long _origDateModified;
        private long _storeCloudId;

        /// <summary>
        /// Builds a dictionary of every container row, keyed by container_pid. The transaction,
        /// when given, is passed to the command so the read runs inside it. Example: rows with pids
        /// 1, 2 and 5 give a dictionary with exactly those three keys.
        /// </summary>
        internal static Dictionary<long, Container> LoadContainers(SqliteDatabase2 database, DbConnection connection, DbTransaction transaction = null)
        {
            var result = new Dictionary<long, Container>();

            // The command and reader are both disposed when the block ends, including when a cast
            // below throws, so a failed load leaves no open reader on the caller's connection.
            using (var command = database.CreateCommand("SELECT * FROM container", connection, transaction))
            using (
                var reader = command.ExecuteReader())
            {
                // Ordinals are resolved once, before the first row, so each row reads its columns
                // by position. The result does not depend on the table's column order.
                int containerPidOrdinal = reader.GetOrdinal("container_pid");
                int distinguishedKindOrdinal = reader.GetOrdinal("distinguished_kind");
                int dateCreatedOrdinal = reader.GetOrdinal("date_created");
                int dateModifiedOrdinal = reader.GetOrdinal("date_modified");
                int nameOrdinal = reader.GetOrdinal("name");
                int nameOrderOrdinal = reader.GetOrdinal("name_order");
                int parentPidOrdinal = reader.GetOrdinal("parent_pid");
                int mediaKindsOrdinal = reader.GetOrdinal("media_kinds");
                int workoutTemplateIdOrdinal = reader.GetOrdinal("workout_template_id");
                int isHiddenOrdinal = reader.GetOrdinal("is_hidden");
                int descriptionOrdinal = reader.GetOrdinal("description");
                int smartIsFolderOrdinal = reader.GetOrdinal("smart_is_folder");
                int smartIsDynamicOrdinal = reader.GetOrdinal("smart_is_dynamic");
                int smartIsFilteredOrdinal = reader.GetOrdinal("smart_is_filtered");
                int smartIsGeniusOrdinal = reader.GetOrdinal("smart_is_genius");
                int smartEnabledOnlyOrdinal = reader.GetOrdinal("smart_enabled_only");
                int smartIsLimitedOrdinal = reader.GetOrdinal("smart_is_limited");
                int smartLimitKindOrdinal = reader.GetOrdinal("smart_limit_kind");
                int smartLimitOrderOrdinal = reader.GetOrdinal("smart_limit_order");
                int smartLimitValueOrdinal = reader.GetOrdinal("smart_limit_value");
                int smartReverseLimitOrderOrdinal = reader.GetOrdinal("smart_reverse_limit_order");
                int smartCriteriaOrdinal = reader.GetOrdinal("smart_criteria");
                int playOrderOrdinal = reader.GetOrdinal("play_order");
                int isReversedOrdinal = reader.GetOrdinal("is_reversed");
                int albumFieldOrderOrdinal = reader.GetOrdinal("album_field_order");
                int repeatModeOrdinal = reader.GetOrdinal("repeat_mode");
                int shuffleItemsOrdinal = reader.GetOrdinal("shuffle_items");
                int hasBeenShuffledOrdinal = reader.GetOrdinal("has_been_shuffled");
                int filepathOrdinal = reader.GetOrdinal("filepath");
                int isSaveableOrdinal = reader.GetOrdinal("is_saveable");
                int isSrcRemoteOrdinal = reader.GetOrdinal("is_src_remote");
                int isIgnoredSyncingOrdinal = reader.GetOrdinal("is_ignored_syncing");
                int containerTypeOrdinal = reader.GetOrdinal("container_type");
                int isContainerTypeActiveTargetOrdinal = reader.GetOrdinal("is_container_type_active_target");
                int origDateModifiedOrdinal = reader.GetOrdinal("orig_date_modified");
                int storeCloudIdOrdinal = reader.GetOrdinal("store_cloud_id");
                // Each pass creates a new instance, so no values carry over from one row into the
                // next.
                while (reader.Read())
                {
                    var container = new Container();
                    // Every assignment is guarded by a non-negative ordinal; when the guard skips
                    // a column, the field keeps its default. Numeric columns are unboxed straight
                    // to long. A NULL there (DBNull), or a value boxed as another numeric type,
                    // throws InvalidCastException and aborts the whole load.
                    if (containerPidOrdinal >= 0)
                        container._containerPid = (long)reader.GetValue(containerPidOrdinal);
                    if (distinguishedKindOrdinal >= 0)
                        container._distinguishedKind = (long)reader.GetValue(distinguishedKindOrdinal);
                    if (dateCreatedOrdinal >= 0)
                        container._dateCreated = (long)reader.GetValue(dateCreatedOrdinal);
                    if (dateModifiedOrdinal >= 0)
                        container._dateModified = (long)reader.GetValue(dateModifiedOrdinal);
                    // Text columns map NULL to null explicitly. A non-null value that is not a
                    // string also becomes null because of the as cast, instead of throwing like
                    // the numeric columns do.
                    if (nameOrdinal >= 0)
                        container._name = reader.IsDBNull(nameOrdinal) ? null : reader.GetValue(nameOrdinal) as string;
                    if (nameOrderOrdinal >= 0)
                        container._nameOrder = (long)reader.GetValue(nameOrderOrdinal);
                    if (parentPidOrdinal >= 0)
                        container._parentPid = (long)reader.GetValue(parentPidOrdinal);
                    if (mediaKindsOrdinal >= 0)
                        container._mediaKinds =
                            (long)reader.GetValue(mediaKindsOrdinal);
                    if (workoutTemplateIdOrdinal >= 0)
                        container._workoutTemplateId =
                            (long)reader.GetValue(workoutTemplateIdOrdinal);
                    if (isHiddenOrdinal >= 0)
                        container._isHidden =
                            (long)reader.GetValue(isHiddenOrdinal);
                    // _description has no initializer, so it is null both for a NULL column and
                    // when the column is skipped, unlike Name, which would stay empty in the
                    // skipped case.
                    if (descriptionOrdinal >= 0)
                        container._description = reader.IsDBNull(descriptionOrdinal) ? null : reader.GetValue(descriptionOrdinal) as string;
                    if (smartIsFolderOrdinal >= 0)
                        container._smartIsFolder =
                            (long)reader.GetValue(smartIsFolderOrdinal);
                    if (smartIsDynamicOrdinal >= 0)
                        container._smartIsDynamic =
                            (long)reader.GetValue(smartIsDynamicOrdinal);
                    if (smartIsFilteredOrdinal >= 0)
                        container._smartIsFiltered =
                            (long)reader.GetValue(smartIsFilteredOrdinal);
                    if (smartIsGeniusOrdinal >= 0)
                        container._smartIsGenius =
                            (long)reader.GetValue(smartIsGeniusOrdinal);
                    if (smartEnabledOnlyOrdinal >= 0)
                        container._smartEnabledOnly =
                            (long)reader.GetValue(smartEnabledOnlyOrdinal);
                    if (smartIsLimitedOrdinal >= 0)
                        container._smartIsLimited =
                            (long)reader.GetValue(smartIsLimitedOrdinal);
                    if (smartLimitKindOrdinal >= 0)
                        container._smartLimitKind =
                            (long)reader.GetValue(smartLimitKindOrdinal);
                    if (smartLimitOrderOrdinal >= 0)
                        container._smartLimitOrder =
                            (long)reader.GetValue(smartLimitOrderOrdinal);
                    if (smartLimitValueOrdinal >= 0)
                        container._smartLimitValue =
                            (long)reader.GetValue(smartLimitValueOrdinal);
                    if (smartReverseLimitOrderOrdinal >= 0)
                        container._smartReverseLimitOrder =
                            (long)reader.GetValue(smartReverseLimitOrderOrdinal);
                    // The criteria blob is stored as raw bytes without any parsing; NULL, or a
                    // value that is not a byte array, gives null.
                    if (smartCriteriaOrdinal >= 0)
                        container._smartCriteria = reader.IsDBNull(smartCriteriaOrdinal) ? null : reader.GetValue(smartCriteriaOrdinal) as byte[];
                    if (playOrderOrdinal >= 0)
                        container._playOrder =
                            (long)reader.GetValue(playOrderOrdinal);
                    if (isReversedOrdinal >= 0)
                        container._isReversed =
                            (long)reader.GetValue(isReversedOrdinal);
                    if (albumFieldOrderOrdinal >= 0)
                        container._albumFieldOrder =
                            (long)reader.GetValue(albumFieldOrderOrdinal);
                    if (repeatModeOrdinal >= 0)
                        container._repeatMode =
                            (long)reader.GetValue(repeatModeOrdinal);
                    if (shuffleItemsOrdinal >= 0)
                        container._shuffleItems =
                            (long)reader.GetValue(shuffleItemsOrdinal);
                    if (hasBeenShuffledOrdinal >= 0)
                        container._hasBeenShuffled =
                            (long)reader.GetValue(hasBeenShuffledOrdinal);
                    // Same null handling as Name: a NULL filepath replaces the String.Empty
                    // initializer with null.
                    if (filepathOrdinal >= 0)
                        container._filepath = reader.IsDBNull(filepathOrdinal) ? null : reader.GetValue(filepathOrdinal) as string;
                    if (isSaveableOrdinal >= 0)
                        container._isSaveable =
                            (long)reader.GetValue(isSaveableOrdinal);
                    if (isSrcRemoteOrdinal >= 0)
                        container._isSrcRemote =
                            (long)reader.GetValue(isSrcRemoteOrdinal);
                    if (isIgnoredSyncingOrdinal >= 0)
                        container._isIgnoredSyncing =
                            (long)reader.GetValue(isIgnoredSyncingOrdinal);
                    if (containerTypeOrdinal >= 0)
                        container._containerType =
                            (long)reader.GetValue(containerTypeOrdinal);
                    if (isContainerTypeActiveTargetOrdinal >= 0)
                        container._isContainerTypeActiveTarget =
                            (long)reader.GetValue(isContainerTypeActiveTargetOrdinal);
                    if (origDateModifiedOrdinal >= 0)
                        container._origDateModified = (long)reader.GetValue(origDateModifiedOrdinal);
                    if (storeCloudIdOrdinal >= 0)
                        container._storeCloudId =
                            (long)reader.GetValue(storeCloudIdOrdinal);
                    // The indexer assignment, unlike Add, lets a repeated pid replace the earlier
                    // entry instead of throwing. For example, two rows with pid 7 leave only the
                    // one read later. If the pid column were skipped, every row would land under
                    // key 0 and only the last would remain.
                    result[container._containerPid] = container;
                }
            }
            // A table with no rows yields an empty dictionary, not null.
            return result;
        }
    }

    #endregion Containers

    /// <summary>
    /// Holds one row of the album_artist table. It is keyed by album_artist_pid and filled with the
    /// same per-column pattern as Container.
    /// </summary>
    internal sealed class AlbumArtist
    {
        /// <summary>
        /// Starts as String.Empty but becomes null when the album_artist column is NULL, so
        /// ArtistName can be either empty or null.
        /// </summary>
        private string _artistName = String.Empty;
        internal long AlbumArtistPid
        {
            get { return _albumArtistPid; }
        }
        internal string ArtistName
        {
            get { return _artistName; }
        }
        /// <summary>
        /// Null for a NULL column and also when the column is skipped, because the field has no
        /// initializer.
        /// </summary>
        internal string SortAlbumArtist
        {
            get { return _sortAlbumArtist; }
        }
        internal byte[] GroupingKey
        {
            get { return _groupingKey; }
        }
        internal long CloudStatus
        {
            get { return _cloudStatus; }
        }
        internal long ArtworkCacheId
        {
            get { return _artworkCacheId; }
        }
        internal long RepresentativeItemPid
        {
            get { return _representativeItemPid; }
        }

        /// <summary>
        /// Unassigned fields default to 0 or null. GroupingKey hands out this same array, so
        /// changes a caller makes to its bytes are visible here.
        /// </summary>
        private long _albumArtistPid;
        private string _sortAlbumArtist;
        private byte[] _groupingKey;
        private long _cloudStatus;
        private long _artworkCacheId;
        private long _representativeItemPid;

        /// <summary>
        /// Follows the same steps as LoadContainers: one SELECT *, ordinals resolved once, one new
        /// instance per row, stored by pid. Example: rows (pid 3, "A") and (pid 3, "B") give a
        /// single entry whose ArtistName comes from whichever row the reader returns later.
        /// </summary>
        internal static Dictionary<long, AlbumArtist> LoadAlbumArtists(SqliteDatabase2 database, DbConnection connection, DbTransaction transaction = null)
        {
            var result = new Dictionary<long, AlbumArtist>();

            using (var command = database.CreateCommand("SELECT * FROM album_artist", connection, transaction))
            using (
                var reader = command.ExecuteReader())
            {
                int albumArtistPidOrdinal = reader.GetOrdinal("album_artist_pid");
                // This column is named album_artist but fills _artistName, which is exposed as
                // ArtistName. Renaming either side must keep this pairing intact.
                int albumArtistOrdinal = reader.GetOrdinal("album_artist");
                int sortAlbumArtistOrdinal = reader.GetOrdinal("sort_album_artist");
                int groupingKeyOrdinal = reader.GetOrdinal("grouping_key");
                int cloudStatusOrdinal = reader.GetOrdinal("cloud_status");
                int artworkCacheIdOrdinal = reader.GetOrdinal("artwork_cache_id");
                int representativeItemPidOrdinal = reader.GetOrdinal("representative_item_pid");
                // Every row gets its own instance; only the dictionary key decides which instance
                // survives when pids repeat.
                while (reader.Read())
                {
                    var albumArtist = new AlbumArtist();
                    if (albumArtistPidOrdinal >= 0)
                        albumArtist._albumArtistPid = (long)reader.GetValue(albumArtistPidOrdinal);
                    if (albumArtistOrdinal >= 0)
                        albumArtist._artistName = reader.IsDBNull(albumArtistOrdinal) ? null : reader.GetValue(albumArtistOrdinal) as string;
                    if (sortAlbumArtistOrdinal >= 0)
                        albumArtist._sortAlbumArtist = reader.IsDBNull(sortAlbumArtistOrdinal) ? null : reader.GetValue(sortAlbumArtistOrdinal) as string;
                    // The grouping key is kept as an opaque blob; NULL, or any value that is not a
                    // byte array, becomes null.
                    if (groupingKeyOrdinal >= 0)
                        albumArtist._groupingKey = reader.IsDBNull(groupingKeyOrdinal) ? null : reader.GetValue(groupingKeyOrdinal) as byte[];
                    // cloud_status, artwork_cache_id and representative_item_pid are unboxed
                    // directly to long, so a NULL in any of them throws and ends the load, as in
                    // Container.
                    if (cloudStatusOrdinal >= 0)
                        albumArtist._cloudStatus = (long)reader.GetValue(cloudStatusOrdinal);
                    if (artworkCacheIdOrdinal >= 0)
                        albumArtist._artworkCacheId = (long)reader.GetValue(artworkCacheIdOrdinal);
                    if (representativeItemPidOrdinal >= 0)
                        albumArtist._representativeItemPid = (long)reader.GetValue(representativeItemPidOrdinal);
                    // Repeated pids overwrite the earlier entry. A skipped pid column would put
                    // every row under key 0, leaving only the last one.
                    result[albumArtist._albumArtistPid] = albumArtist;
                }
            }
            // An empty album_artist table returns an empty dictionary, never null.
            return result;
        }
    }

}
