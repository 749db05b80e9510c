/*
 * Turns rows of several SQLite tables into in-memory objects that callers can only read.
 * SqliteDatabase2 keeps a file path, opens connections from it and builds commands tied to a
 * connection and an optional transaction. Each row class has a static LoadAll that runs "SELECT *"
 * on its own table through that command factory. LoadAll copies each column into private fields
 * and returns a dictionary keyed by one long column that is read without a null check. Callers
 * open a connection first, then pass the same database, connection and, if they have one,
 * transaction to each LoadAll. Nothing is cached, so every LoadAll call reads its whole table
 * again.
 */
namespace PhotoLibrary {
    /// <summary>
    /// Wraps System.Data.SQLite. It keeps only the database path and never holds a connection
    /// itself, so each OpenConnection call makes a new connection that the caller owns and must
    /// dispose.
    /// </summary>
    internal sealed class SqliteDatabase2 {
        private string databasePath;
        internal SqliteDatabase2(string databasePath) {
            this.databasePath = databasePath;
        }

        /// <summary>
        /// Returns an open connection, or null if either creating the connection or calling Open
        /// throws. The exception is caught and dropped, so callers must check for null before
        /// passing the result to CreateCommand or any LoadAll.
        /// </summary>
        internal System.Data.Common.DbConnection OpenConnection() {
            System.Data.SQLite.SQLiteConnection conn;
            try {
                // The path is added to the connection string exactly as given. For example,
                // "lib.db" gives "Data Source=lib.db".
                conn = new System.Data.SQLite.SQLiteConnection(@"Data Source=" + databasePath);
                conn.Open();
            }
            catch (System.Exception) {
                conn = null;
            }
            return conn;
        }

        /// <summary>
        /// Casts both arguments to their SQLite types, so a connection or transaction from another
        /// provider throws InvalidCastException here. A null tran casts to null, and the command
        /// then runs with no transaction attached.
        /// </summary>
        internal System.Data.Common.DbCommand CreateCommand(string sql, System.Data.Common.DbConnection conn, System.Data.Common.DbTransaction tran = null) {
            return new System.Data.SQLite.SQLiteCommand(sql, (System.Data.SQLite.SQLiteConnection)conn, (System.Data.SQLite.SQLiteTransaction)tran);
        }
    }
}
namespace PhotoLibrary {
    ///<summary>
    ///<para> Row Of table : genius_config</para>
    ///</summary>
    internal sealed class GeniusConfig {
        private long id;
    
        internal long Id {
        get {
            return id;
        }
    }
        /// <summary>
        /// Reads as null when the column is NULL, and also when it holds a value that is not a
        /// 64-bit integer.
        /// </summary>
        private long? version;
    
        internal long? Version {
        get {
            return version;
        }
    }
        /// <summary>
        /// Starts at 0, but LoadAll sets it to null when the column is NULL. The 0 only stays when
        /// this column's ordinal is negative and the assignment is skipped.
        /// </summary>
        private long? defaultNumResults = 0L;
    
        internal long? DefaultNumResults {
        get {
            return defaultNumResults;
        }
    }
        private long? minNumResults = 0L;
    
        internal long? MinNumResults {
        get {
            return minNumResults;
        }
    }
        private byte[] data;
    
        /// <summary>
        /// Returns the array the row holds, not a copy, so a caller that changes these bytes
        /// changes the row's data too.
        /// </summary>
        internal byte[] Data {
        get {
            return data;
        }
    }
    public GeniusConfig() {
        }

        /// <summary>
        /// Reads every genius_config row through a command tied to the given connection and
        /// transaction. It returns one entry per distinct id, and an empty table gives an empty
        /// dictionary.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, GeniusConfig> LoadAll(SqliteDatabase2 database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Collections.Generic.Dictionary<long, GeniusConfig> result = new System.Collections.Generic.Dictionary<long, GeniusConfig>();
            // The command is disposed when this block ends, after the reader declared inside it.
            using (System.Data.Common.DbCommand command = database.CreateCommand("SELECT * FROM genius_config", connection, transaction)) {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                // Each ordinal is looked up once, before the loop, and reused for every row
                // instead of looking up the column name on each row.
                int idOrdinal = reader.GetOrdinal("id");
                int versionOrdinal = reader.GetOrdinal("version");
                int defaultNumResultsOrdinal = reader.GetOrdinal("default_num_results");
                int minNumResultsOrdinal = reader.GetOrdinal("min_num_results");
                int dataOrdinal = reader.GetOrdinal("data");
                while (reader.Read()) {
                    GeniusConfig row = new GeniusConfig();
                    // A negative ordinal skips the field, so the field keeps the value from its
                    // initializer or the type's default.
                    if (idOrdinal >= 0) {
                        // Unboxes directly to long. A NULL id (DBNull) or a value not stored as a
                        // 64-bit integer throws InvalidCastException and stops the whole load.
                        row.id = (long)(reader.GetValue(idOrdinal));
                    }
                    if (versionOrdinal >= 0) {
                        // NULL becomes null. A non-NULL value that is not a boxed long, such as a
                        // REAL 2.0, also becomes null through the as cast instead of throwing.
                        row.version = (reader.IsDBNull(versionOrdinal) ? null : reader.GetValue(versionOrdinal) as long?);
                    }
                    if (defaultNumResultsOrdinal >= 0) {
                        row.defaultNumResults = (reader.IsDBNull(defaultNumResultsOrdinal) ? null : reader.GetValue(defaultNumResultsOrdinal) as long?);
                    }
                    if (minNumResultsOrdinal >= 0) {
                        row.minNumResults = (reader.IsDBNull(minNumResultsOrdinal) ? null : reader.GetValue(minNumResultsOrdinal) as long?);
                    }
                    if (dataOrdinal >= 0) {
                        // A blob comes back as byte[]. A text value in this column fails the as
                        // cast and is stored as null.
                        row.data = (reader.IsDBNull(dataOrdinal) ? null : reader.GetValue(dataOrdinal) as byte[]);
                    }
                    // Writes through the indexer, so duplicate ids do not throw. The row read
                    // later replaces the earlier one.
                    result[row.id] = row;
                }
            }
            return result;
        }

    }
}
namespace PhotoLibrary {
    ///<summary>
    ///<para> Row Of table : item_artist</para>
    ///</summary>
    internal sealed class ItemArtist {
        /// <summary>
        /// Key of the dictionary that LoadAll returns.
        /// </summary>
        private long itemArtistPid;
    
        internal long ItemArtistPid {
        get {
            return itemArtistPid;
        }
    }
        /// <summary>
        /// The "" default only holds when the item_artist ordinal is negative. A NULL item_artist
        /// is stored as null, so callers cannot rely on ArtistName being non-null.
        /// </summary>
        private string artistName = "";
    
        internal string ArtistName {
        get {
            return artistName;
        }
    }
        private string sortItemArtist;
    
        internal string SortItemArtist {
        get {
            return sortItemArtist;
        }
    }
        /// <summary>
        /// Same as artistName: a NULL series_name overwrites this "" with null.
        /// </summary>
        private string seriesName = "";
    
        internal string SeriesName {
        get {
            return seriesName;
        }
    }
        private string sortSeriesName;
    
        internal string SortSeriesName {
        get {
            return sortSeriesName;
        }
    }
        private byte[] groupingKey;
    
        internal byte[] GroupingKey {
        get {
            return groupingKey;
        }
    }
        /// <summary>
        /// Not nullable. LoadAll unboxes this column without checking for NULL, so a NULL
        /// cloud_status throws.
        /// </summary>
        private long cloudStatus;
    
        internal long CloudStatus {
        get {
            return cloudStatus;
        }
    }
        private long representativeItemPid;
    
        internal long RepresentativeItemPid {
        get {
            return representativeItemPid;
        }
    }

        /// <summary>
        /// Loads all item_artist rows, keyed by item_artist_pid. item_artist_pid, cloud_status and
        /// representative_item_pid must each hold a non-NULL integer in every row, or the load
        /// throws.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, ItemArtist> LoadAll(SqliteDatabase2 database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Collections.Generic.Dictionary<long, ItemArtist> result = new System.Collections.Generic.Dictionary<long, ItemArtist>();
            using (System.Data.Common.DbCommand command = database.CreateCommand("SELECT * FROM item_artist", connection, transaction)) {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                int itemArtistPidOrdinal = reader.GetOrdinal("item_artist_pid");
                // The item_artist column fills artistName. The field and property names differ
                // from the column name.
                int itemArtistOrdinal = reader.GetOrdinal("item_artist");
                int sortItemArtistOrdinal = reader.GetOrdinal("sort_item_artist");
                int seriesNameOrdinal = reader.GetOrdinal("series_name");
                int sortSeriesNameOrdinal = reader.GetOrdinal("sort_series_name");
                int groupingKeyOrdinal = reader.GetOrdinal("grouping_key");
                int cloudStatusOrdinal = reader.GetOrdinal("cloud_status");
                int representativeItemPidOrdinal = reader.GetOrdinal("representative_item_pid");
                while (reader.Read()) {
                    ItemArtist row = new ItemArtist();
                    if (itemArtistPidOrdinal >= 0) {
                        row.itemArtistPid = (long)(reader.GetValue(itemArtistPidOrdinal));
                    }
                    if (itemArtistOrdinal >= 0) {
                        // A value that is not text, such as an integer, also becomes null through
                        // the as string cast.
                        row.artistName = (reader.IsDBNull(itemArtistOrdinal) ? null : reader.GetValue(itemArtistOrdinal) as string);
                    }
                    if (sortItemArtistOrdinal >= 0) {
                        row.sortItemArtist = (reader.IsDBNull(sortItemArtistOrdinal) ? null : reader.GetValue(sortItemArtistOrdinal) as string);
                    }
                    if (seriesNameOrdinal >= 0) {
                        row.seriesName = (reader.IsDBNull(seriesNameOrdinal) ? null : reader.GetValue(seriesNameOrdinal) as string);
                    }
                    if (sortSeriesNameOrdinal >= 0) {
                        row.sortSeriesName = (reader.IsDBNull(sortSeriesNameOrdinal) ? null : reader.GetValue(sortSeriesNameOrdinal) as string);
                    }
                    if (groupingKeyOrdinal >= 0) {
                        // Same rule as the other blob columns: a NULL or non-blob grouping_key
                        // gives a null array.
                        row.groupingKey = (reader.IsDBNull(groupingKeyOrdinal) ? null : reader.GetValue(groupingKeyOrdinal) as byte[]);
                    }
                    if (cloudStatusOrdinal >= 0) {
                        row.cloudStatus = (long)(reader.GetValue(cloudStatusOrdinal));
                    }
                    if (representativeItemPidOrdinal >= 0) {
                        row.representativeItemPid = (long)(reader.GetValue(representativeItemPidOrdinal));
                    }
                    // Rows that share an item_artist_pid collapse to the last one read.
                    result[row.itemArtistPid] = row;
                }
            }
            return result;
        }

    }
}
namespace PhotoLibrary {
    ///<summary>
    ///<para> Row Of table : lyrics</para>
    ///</summary>
    internal sealed class Lyrics {
        private long itemPid;
    
        internal long ItemPid {
        get {
            return itemPid;
        }
    }
        /// <summary>
        /// Reads as null when NULL or when the value is not stored as a 64-bit integer.
        /// </summary>
        private long? checksum;
    
        internal long? Checksum {
        get {
            return checksum;
        }
    }
        private string lyricsText;
    
        internal string LyricsText {
        get {
            return lyricsText;
        }
    }

        /// <summary>
        /// Loads the lyrics table, keyed by item_pid. Only item_pid is required to be non-NULL;
        /// checksum and text may be null.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, Lyrics> LoadAll(SqliteDatabase2 database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Collections.Generic.Dictionary<long, Lyrics> result = new System.Collections.Generic.Dictionary<long, Lyrics>();
            using (System.Data.Common.DbCommand command = database.CreateCommand("SELECT * FROM lyrics", connection, transaction)) {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                int itemPidOrdinal = reader.GetOrdinal("item_pid");
                int checksumOrdinal = reader.GetOrdinal("checksum");
                int lyricsOrdinal = reader.GetOrdinal("lyrics");
                while (reader.Read()) {
                    Lyrics row = new Lyrics();
                    if (itemPidOrdinal >= 0) {
                        row.itemPid = (long)(reader.GetValue(itemPidOrdinal));
                    }
                    if (checksumOrdinal >= 0) {
                        row.checksum = (reader.IsDBNull(checksumOrdinal) ? null : reader.GetValue(checksumOrdinal) as long?);
                    }
                    if (lyricsOrdinal >= 0) {
                        // The lyrics column fills lyricsText.
                        row.lyricsText = (reader.IsDBNull(lyricsOrdinal) ? null : reader.GetValue(lyricsOrdinal) as string);
                    }
                    // One Lyrics object per item_pid; later rows with the same item_pid replace
                    // earlier ones.
                    result[row.itemPid] = row;
                }
            }
            return result;
        }

    }
}
namespace PhotoLibrary {
    ///<summary>
    ///<para> Row Of table : location_kind</para>
    ///</summary>
    internal sealed class LocationKind {
        private long locationKindId;
    
        internal long LocationKindId {
        get {
            return locationKindId;
        }
    }
        private string kind;
    
        internal string Kind {
        get {
            return kind;
        }
    }

        /// <summary>
        /// Builds a lookup from location_kind_id to its kind text. A NULL kind is kept as a null
        /// string, not skipped.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, LocationKind> LoadAll(SqliteDatabase2 database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Collections.Generic.Dictionary<long, LocationKind> result = new System.Collections.Generic.Dictionary<long, LocationKind>();
            using (System.Data.Common.DbCommand command = database.CreateCommand("SELECT * FROM location_kind", connection, transaction)) {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                int locationKindIdOrdinal = reader.GetOrdinal("location_kind_id");
                int kindOrdinal = reader.GetOrdinal("kind");
                while (reader.Read()) {
                    LocationKind row = new LocationKind();
                    if (locationKindIdOrdinal >= 0) {
                        // A NULL location_kind_id throws InvalidCastException here.
                        row.locationKindId = (long)(reader.GetValue(locationKindIdOrdinal));
                    }
                    if (kindOrdinal >= 0) {
                        row.kind = (reader.IsDBNull(kindOrdinal) ? null : reader.GetValue(kindOrdinal) as string);
                    }
                    result[row.locationKindId] = row;
                }
            }
            return result;
        }

    }
}
namespace PhotoLibrary {
    ///<summary>
    ///<para> Row Of table : composer</para>
    ///</summary>
    internal sealed class Composer {
        private long composerPid;
    
        internal long ComposerPid {
        get {
            return composerPid;
        }
    }
        /// <summary>
        /// A NULL composer column replaces this "" with null, so ComposerName can be null.
        /// </summary>
        private string composerName = "";
    
        internal string ComposerName {
        get {
            return composerName;
        }
    }
        private string sortComposer;
    
        internal string SortComposer {
        get {
            return sortComposer;
        }
    }
        private byte[] groupingKey;
    
        internal byte[] GroupingKey {
        get {
            return groupingKey;
        }
    }
        private long cloudStatus;
    
        internal long CloudStatus {
        get {
            return cloudStatus;
        }
    }
        private long representativeItemPid;
    
        internal long RepresentativeItemPid {
        get {
            return representativeItemPid;
        }
    }

        /// <summary>
        /// Same pattern as ItemArtist.LoadAll but without the series columns. composer_pid,
        /// cloud_status and representative_item_pid must be non-NULL integers in every row.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, Composer> LoadAll(SqliteDatabase2 database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Collections.Generic.Dictionary<long, Composer> result = new System.Collections.Generic.Dictionary<long, Composer>();
            using (System.Data.Common.DbCommand command = database.CreateCommand("SELECT * FROM composer", connection, transaction)) {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                int composerPidOrdinal = reader.GetOrdinal("composer_pid");
                int composerOrdinal = reader.GetOrdinal("composer");
                int sortComposerOrdinal = reader.GetOrdinal("sort_composer");
                int groupingKeyOrdinal = reader.GetOrdinal("grouping_key");
                int cloudStatusOrdinal = reader.GetOrdinal("cloud_status");
                int representativeItemPidOrdinal = reader.GetOrdinal("representative_item_pid");
                while (reader.Read()) {
                    Composer row = new Composer();
                    if (composerPidOrdinal >= 0) {
                        row.composerPid = (long)(reader.GetValue(composerPidOrdinal));
                    }
                    if (composerOrdinal >= 0) {
                        // The composer column fills composerName.
                        row.composerName = (reader.IsDBNull(composerOrdinal) ? null : reader.GetValue(composerOrdinal) as string);
                    }
                    if (sortComposerOrdinal >= 0) {
                        row.sortComposer = (reader.IsDBNull(sortComposerOrdinal) ? null : reader.GetValue(sortComposerOrdinal) as string);
                    }
                    if (groupingKeyOrdinal >= 0) {
                        row.groupingKey = (reader.IsDBNull(groupingKeyOrdinal) ? null : reader.GetValue(groupingKeyOrdinal) as byte[]);
                    }
                    if (cloudStatusOrdinal >= 0) {
                        row.cloudStatus = (long)(reader.GetValue(cloudStatusOrdinal));
                    }
                    if (representativeItemPidOrdinal >= 0) {
                        row.representativeItemPid = (long)(reader.GetValue(representativeItemPidOrdinal));
                    }
                    // Rows with the same composer_pid collapse to the last one read.
                    result[row.composerPid] = row;
                }
            }
            return result;
        }

    }
}
namespace PhotoLibrary {
    ///<summary>
    ///<para> Row Of table : db_info</para>
    ///</summary>
    internal sealed class DbInfo {
        private long dbPid;
    
        internal long DbPid {
        get {
            return dbPid;
        }
    }
        /// <summary>
        /// Null when primary_container_pid is NULL or does not hold a 64-bit integer.
        /// </summary>
        private long? primaryContainerPid;
    
        internal long? PrimaryContainerPid {
        get {
            return primaryContainerPid;
        }
    }
        private string mediaFolderUrl;
    
        internal string MediaFolderUrl {
        get {
            return mediaFolderUrl;
        }
    }
        private long? audioLanguage;
    
        internal long? AudioLanguage {
        get {
            return audioLanguage;
        }
    }
        private long? subtitleLanguage;
    
        internal long? SubtitleLanguage {
        get {
            return subtitleLanguage;
        }
    }
        private string geniusCuid;
    
        internal string GeniusCuid {
        get {
            return geniusCuid;
        }
    }
        private byte[] bib;
    
        /// <summary>
        /// Bib and Rib return the arrays exactly as read. A NULL column leaves them null, and the
        /// caller shares the array with the row.
        /// </summary>
        internal byte[] Bib {
        get {
            return bib;
        }
    }
        private byte[] rib;
    
        internal byte[] Rib {
        get {
            return rib;
        }
    }

        /// <summary>
        /// Loads every db_info row keyed by db_pid. db_pid is the only column unboxed without a
        /// null check; all the others may be null.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, DbInfo> LoadAll(SqliteDatabase2 database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Collections.Generic.Dictionary<long, DbInfo> result = new System.Collections.Generic.Dictionary<long, DbInfo>();
            using (System.Data.Common.DbCommand command = database.CreateCommand("SELECT * FROM db_info", connection, transaction)) {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                int dbPidOrdinal = reader.GetOrdinal("db_pid");
                int primaryContainerPidOrdinal = reader.GetOrdinal("primary_container_pid");
                int mediaFolderUrlOrdinal = reader.GetOrdinal("media_folder_url");
                int audioLanguageOrdinal = reader.GetOrdinal("audio_language");
                int subtitleLanguageOrdinal = reader.GetOrdinal("subtitle_language");
                int geniusCuidOrdinal = reader.GetOrdinal("genius_cuid");
                int bibOrdinal = reader.GetOrdinal("bib");
                int ribOrdinal = reader.GetOrdinal("rib");
                while (reader.Read()) {
                    DbInfo row = new DbInfo();
                    if (dbPidOrdinal >= 0) {
                        // A NULL db_pid throws InvalidCastException and aborts the load.
                        row.dbPid = (long)(reader.GetValue(dbPidOrdinal));
                    }
                    if (primaryContainerPidOrdinal >= 0) {
                        row.primaryContainerPid = (reader.IsDBNull(primaryContainerPidOrdinal) ? null : reader.GetValue(primaryContainerPidOrdinal) as long?);
                    }
                    if (mediaFolderUrlOrdinal >= 0) {
                        row.mediaFolderUrl = (reader.IsDBNull(mediaFolderUrlOrdinal) ? null : reader.GetValue(mediaFolderUrlOrdinal) as string);
                    }
                    if (audioLanguageOrdinal >= 0) {
                        row.audioLanguage = (reader.IsDBNull(audioLanguageOrdinal) ? null : reader.GetValue(audioLanguageOrdinal) as long?);
                    }
                    if (subtitleLanguageOrdinal >= 0) {
                        row.subtitleLanguage = (reader.IsDBNull(subtitleLanguageOrdinal) ? null : reader.GetValue(subtitleLanguageOrdinal) as long?);
                    }
                    if (geniusCuidOrdinal >= 0) {
                        row.geniusCuid = (reader.IsDBNull(geniusCuidOrdinal) ? null : reader.GetValue(geniusCuidOrdinal) as string);
                    }
                    if (bibOrdinal >= 0) {
                        row.bib = (reader.IsDBNull(bibOrdinal) ? null : reader.GetValue(bibOrdinal) as byte[]);
                    }
                    if (ribOrdinal >= 0) {
                        row.rib = (reader.IsDBNull(ribOrdinal) ? null : reader.GetValue(ribOrdinal) as byte[]);
                    }
                    // Rows sharing a db_pid keep only the last one read.
                    result[row.dbPid] = row;
                }
            }
            return result;
        }

    }
}
namespace PhotoLibrary {
    ///<summary>
    ///<para> Row Of table : artwork_free_list</para>
    ///</summary>
    internal sealed class ArtworkFreeEntry {
        /// <summary>
        /// Serves as both a row field and the dictionary key, so two free-list rows at the same
        /// offset leave only the later one.
        /// </summary>
        private long offset;
    
        internal long Offset {
        get {
            return offset;
        }
    }
        /// <summary>
        /// Null when length is NULL or holds a value that is not a 64-bit integer.
        /// </summary>
        private long? length;
    
        internal long? Length {
        get {
            return length;
        }
    }

        /// <summary>
        /// Loads artwork_free_list keyed by offset. The query has no ORDER BY and the result is a
        /// Dictionary, so callers that need entries in offset order must sort the keys themselves.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, ArtworkFreeEntry> LoadAll(SqliteDatabase2 database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Collections.Generic.Dictionary<long, ArtworkFreeEntry> result = new System.Collections.Generic.Dictionary<long, ArtworkFreeEntry>();
            using (System.Data.Common.DbCommand command = database.CreateCommand("SELECT * FROM artwork_free_list", connection, transaction)) {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                int offsetOrdinal = reader.GetOrdinal("offset");
                int lengthOrdinal = reader.GetOrdinal("length");
                while (reader.Read()) {
                    ArtworkFreeEntry row = new ArtworkFreeEntry();
                    if (offsetOrdinal >= 0) {
                        // A NULL offset throws InvalidCastException, because it is unboxed
                        // straight to long.
                        row.offset = (long)(reader.GetValue(offsetOrdinal));
                    }
                    if (lengthOrdinal >= 0) {
                        row.length = (reader.IsDBNull(lengthOrdinal) ? null : reader.GetValue(lengthOrdinal) as long?);
                    }
                    result[row.offset] = row;
                }
            }
            return result;
        }

    }
}
