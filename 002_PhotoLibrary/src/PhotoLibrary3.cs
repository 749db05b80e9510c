/*
 * Reads a photo library's SQLite database into memory and presents its assets as ITrackSummary
 * entries keyed by asset primary key. Open builds a PhotoLibrary3 and calls Load, which fills four
 * in-memory collections (assets, extra attributes, albums and album-asset links) inside a single
 * read transaction. GetIndex wraps each qualifying asset in an AlbumItem, which looks up its
 * attributes and albums in those collections when it is constructed. SqliteDatabase supplies
 * connections and commands to every loader. PhotoAlbum and PhotoAlbumJoin are row readers that
 * each map one table into a dictionary keyed by primaryKey.
 */
namespace PhotoLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;

    internal sealed class PhotoLibrary3 : IRecordLookup
    {
        /// <summary>
        /// Set once by the constructor. Load opens and closes its own connection through it.
        /// </summary>
        private SqliteDatabase database;

        /// <summary>
        /// The four collections below start empty and are replaced together by Load. AlbumItem
        /// reads them directly, so they must be filled before GetIndex is called.
        /// </summary>
        private Dictionary<long, GenericAsset2> assets = new Dictionary<long, GenericAsset2>();
        private Dictionary<long, AdditionalAssetAttributes3> additionalAttributes = new Dictionary<long, AdditionalAssetAttributes3>();
        private Dictionary<long, Album> albums = new Dictionary<long, Album>();

        private List<AlbumAssetLink> albumAssetLinks = new List<AlbumAssetLink>();

        private PhotoLibrary3(SqliteDatabase database)
        {
            this.database = database;
        }

        /// <summary>
        /// Returns null when path is null or when Load fails, so a non-null result always has its
        /// collections loaded.
        /// </summary>
        internal static PhotoLibrary3 Open(string path)
        {
            PhotoLibrary3 library;
            if (path != null)
            {
                library = new PhotoLibrary3(new SqliteDatabase(path));

                if (!library.Load())
                {
                    library = null;
                }
            }
            else
            {
                library = null;
            }

            return library;
        }

        /// <summary>
        /// Returns false without touching the collections if no connection can be opened. Any
        /// exception during the four reads is caught and the transaction is rolled back. Because
        /// each collection is assigned as soon as its loader returns, a failure part-way leaves the
        /// earlier ones replaced and the later ones unchanged. The result is still false, so Open
        /// discards the instance.
        /// </summary>
        private bool Load()
        {
            bool loaded = false;

            System.Data.Common.DbConnection connection = database.OpenConnection();
            if (connection != null)
            {
                using (System.Data.Common.DbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // All four loads share one transaction so they read a single consistent
                        // view of the database.
                        assets = GenericAsset2.LoadGenericAssets(database, connection, transaction);
                        additionalAttributes = AdditionalAssetAttributes3.LoadAll(database, connection, transaction);
                        albums = Album.LoadAlbums(database, connection, transaction);

                        albumAssetLinks = AlbumAssetLink.LoadAlbumAssetLinks(database, connection, transaction);

                        transaction.Commit();

                        loaded = true;
                    }
                    catch
                    {
                        transaction.Rollback();
                    }
                }

                // Closed on both the success and the failure path, after the transaction has been
                // disposed.
                connection.Close();
            }

            return loaded;
        }

        /// <summary>
        /// Builds a new dictionary on each call, and with it new AlbumItem objects. Each AlbumItem
        /// scans the whole link list while it is constructed, so the cost grows with assets times
        /// links.
        /// </summary>
        Dictionary<long, ITrackSummary> IRecordLookup.GetIndex()
        {
            Dictionary<long, ITrackSummary> index = new Dictionary<long, ITrackSummary>();

            List<GenericAsset2> assetList = new List<GenericAsset2>(assets.Values);
            for (int i = 0; i < assetList.Count; i++)
            {
                // An asset whose SavedAssetType is null is kept, because a null long? never equals
                // 257.
                if (new long?(257) != assetList[i].SavedAssetType)
                {
                    index[assetList[i].PrimaryKey] = new AlbumItem(this, assetList[i]);
                }
            }

            return index;
        }

        /// <summary>
        /// Snapshots an asset's attributes and album set at construction. Later changes to the
        /// library's collections are not reflected in it.
        /// </summary>
        private sealed class AlbumItem : ITrackSummary
        {
            private PhotoLibrary3 library;

            private GenericAsset2 asset;

            private AdditionalAssetAttributes3 attributes;
            private Dictionary<long, Album> assetAlbums;

            public AlbumItem(PhotoLibrary3 library, GenericAsset2 asset)
            {
                this.library = library;
                this.asset = asset;
                
               LoadAttributes();

                LoadAlbums();
            }

            /// <summary>
            /// Albums whose Kind appears here contribute no tag in Tags.
            /// </summary>
            private static List<long> ExcludedAlbumKinds = new List<long>()
            {
                1501,
                1503,
                1552,
                1600,
                1601,
                1602,
                3571,
                3572,
                3573,
            };

            /// <summary>
            /// Leaves attributes null when the asset has no attribute key or the key has no loaded
            /// entry. Duration then falls back to 0.
            /// </summary>
            private void LoadAttributes()
            {
                if (asset.AdditionalAttributes.HasValue == false ||
                    library.additionalAttributes.TryGetValue(asset.AdditionalAttributes.Value, out attributes) == false)
                {
                    attributes = null;
                }
            }

            /// <summary>
            /// Album ids that have no loaded Album are dropped. Keying by album primary key
            /// collapses repeated links, so two links to album 7 yield one entry.
            /// </summary>
            private void LoadAlbums()
            {
                System.Collections.Generic.List<AlbumAssetLink> links = library.albumAssetLinks.FindAll(IsLinkOfAsset);

                Dictionary<long, Album> found = new Dictionary<long, Album>();

                for (int i = 0; i < links.Count; i++)
                {
                    Album album;
                    if (library.albums.TryGetValue(links[i].AlbumId, out album))
                    {
                        found[album.PrimaryKey] = album;
                    }
                }

                assetAlbums = found;
            }

            public long FileSize()
            {
                return asset.PrimaryKey;
            }

            /// <summary>
            /// Returns null when Directory is null or FileName is null or empty. An empty Directory
            /// is accepted, so Directory "" with FileName "a.jpg" gives "/a.jpg", and Directory
            /// "x/y" gives "x/y/a.jpg".
            /// </summary>
            public string SortName()
            {
                string name;
                if (asset.Directory != null && !string.IsNullOrEmpty(asset.FileName))
                {
                    name = asset.Directory + "/" + asset.FileName;
                }
                else
                {
                    name = null;
                }

                return name;
            }

            /// <summary>
            /// The key suffix keeps equal titles apart. A null Title concatenates as empty, so key
            /// 42 gives "_42".
            /// </summary>
            public string Title()
            {
                return asset.Title + "_" + asset.PrimaryKey;
            }

            /// <summary>
            /// Returns 0 when there are no attributes or OriginalFileSize is null.
            /// </summary>
            public long Duration()
            {
                long size;

                if (attributes != null && attributes.OriginalFileSize.HasValue)
                {
                    size = attributes.OriginalFileSize.Value;
                }
                else
                {
                    size = 0;
                }

                return size;
            }

            /// <summary>
            /// Values are treated as seconds after 1 January 2001. ModificationDate takes priority
            /// over DateCreated. If both are null, the base date itself is returned, and a value of
            /// 86400 gives 2 January 2001.
            /// </summary>
            public DateTime DateAdded()
            {
                DateTime date = new DateTime(2001, 1, 1);
                if (asset.ModificationDate.HasValue)
                {
                    date = date.AddSeconds(asset.ModificationDate.Value);
                }
                else if (asset.DateCreated.HasValue)
                {
                    date = date.AddSeconds(asset.DateCreated.Value);
                }

                return date;
            }

            /// <summary>
            /// Tag order follows the enumeration order of the album dictionary. Kinds 1000 and 1500
            /// get fixed names in place of their titles. Every other non-excluded album contributes
            /// its Title, which may be null.
            /// </summary>
            public List<string> Tags()
            {
                List<string> tags = new List<string>();

                List<Album> albumList = new List<Album>(assetAlbums.Values);
                for (int i = 0; i < albumList.Count; i++)
                {
                    Album album = albumList[i];
                    if (album != null)
                    {
                        if (album.Kind.HasValue && ExcludedAlbumKinds.Contains(album.Kind.Value))
                        {
                            continue;
                        }

                        string tag = album.Title;
                        if (album.Kind.HasValue)
                        {
                            if (album.Kind.Value == 1000)
                            {
                                tag = "Camera Roll";
                            }
                            else if (album.Kind.Value == 1500)
                            {
                                tag = "Photo Stream";
                            }
                        }

                        tags.Add(tag);
                    }
                }

                return tags;
            }
            /// <summary>
            /// Used as the FindAll predicate in LoadAlbums, matching on the asset's primary key.
            /// </summary>
            private bool IsLinkOfAsset(AlbumAssetLink link)
            {
                return link.AssetId == asset.PrimaryKey;
            }
        }
    }

    /// <summary>
    /// Holds only the file path. Every OpenConnection call creates a separate connection that the
    /// caller must close.
    /// </summary>
    internal sealed class SqliteDatabase
    {
        private string path;


        internal SqliteDatabase(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Any failure while constructing or opening the connection is swallowed and reported as
        /// null, which Load treats as a failed load.
        /// </summary>
        internal System.Data.Common.DbConnection OpenConnection()
        {
            System.Data.SQLite.SQLiteConnection connection;
            try
            {
                connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + path);
                connection.Open();
            }
            catch
            {
                connection = null;
            }
            return connection;
        }

        /// <summary>
        /// conn must be an SQLiteConnection or the cast throws InvalidCastException. A null tran
        /// casts to null, and the command then runs outside a transaction.
        /// </summary>
        internal System.Data.Common.DbCommand CreateCommand(string sql, System.Data.Common.DbConnection conn, System.Data.Common.DbTransaction tran = null)
        {
            return new System.Data.SQLite.SQLiteCommand(sql, (System.Data.SQLite.SQLiteConnection)conn, (System.Data.SQLite.SQLiteTransaction)tran);
        }
    }

    /// <summary>
    /// Immutable to callers. Its fields are set only by LoadAll, through the private field access
    /// that the nested loader has.
    /// </summary>
    internal sealed class PhotoAlbum
    {
        private long primaryKey;
        private long? kind;
        private long? keyPhotoKey;
        private long? manualSortOrder;

        private string title;
        private string uid;
        private byte[] slideshowSettings;

        private string objCClass;

        public PhotoAlbum()
        {
        }

        internal long PrimaryKey
        {
            get { return primaryKey; }
        }

        internal long? Kind
        {
            get { return kind; }
        }

        internal long? KeyPhotoKey
        {
            get { return keyPhotoKey; }
        }

        internal long? ManualSortOrder
        {
            get { return manualSortOrder; }
        }

        internal string Title
        {
            get { return title; }
        }


        internal string Uid
        {
            get { return uid; }
        }


        internal byte[] SlideshowSettings
        {
            get { return slideshowSettings; }
        }

        internal string ObjCClass
        {
            get { return objCClass; }
        }

        /// <summary>
        /// Reads every row of PhotoAlbum. Nullable columns become null for SQL NULL, and also when
        /// the stored value is not of the expected type, because of the as casts. A field whose
        /// ordinal is negative is skipped and keeps its default. A repeated primaryKey overwrites
        /// the earlier entry.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, PhotoAlbum> LoadAll(SqliteDatabase database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null)
        {
            System.Collections.Generic.Dictionary<long, PhotoAlbum> result = new System.Collections.Generic.Dictionary<long, PhotoAlbum>();

            using (System.Data.Common.DbCommand command = database.CreateCommand("SELECT * FROM PhotoAlbum", connection, transaction))
            {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();

                int primaryKeyOrdinal = reader.GetOrdinal("primaryKey");
                int kindOrdinal = reader.GetOrdinal("kind");
                int keyPhotoKeyOrdinal = reader.GetOrdinal("keyPhotoKey");
                int manualSortOrderOrdinal = reader.GetOrdinal("manualSortOrder");
                int titleOrdinal = reader.GetOrdinal("title");
                int uidOrdinal = reader.GetOrdinal("uid");
                int slideshowSettingsOrdinal = reader.GetOrdinal("slideshowSettings");
                int objCClassOrdinal = reader.GetOrdinal("objC_class");

                while (reader.Read())
                {
                    PhotoAlbum album = new PhotoAlbum();
                    if (primaryKeyOrdinal >= 0)
                        album.primaryKey = (long)reader.GetValue(primaryKeyOrdinal);
                    if (kindOrdinal >= 0)
                        album.kind = reader.IsDBNull(kindOrdinal) ? null : reader.GetValue(kindOrdinal) as long?;
                    if (keyPhotoKeyOrdinal >= 0)
                        album.keyPhotoKey = reader.IsDBNull(keyPhotoKeyOrdinal) ? null : reader.GetValue(keyPhotoKeyOrdinal) as long?;
                    if (manualSortOrderOrdinal >= 0)
                        album.manualSortOrder = reader.IsDBNull(manualSortOrderOrdinal) ? null : reader.GetValue(manualSortOrderOrdinal) as long?;
                    if (titleOrdinal >= 0)
                        album.title = reader.IsDBNull(titleOrdinal) ? null : reader.GetValue(titleOrdinal) as string;
                    if (uidOrdinal >= 0)
                        album.uid = reader.IsDBNull(uidOrdinal) ? null : reader.GetValue(uidOrdinal) as string;
                    if (slideshowSettingsOrdinal >= 0)
                        album.slideshowSettings = reader.IsDBNull(slideshowSettingsOrdinal) ? null : reader.GetValue(slideshowSettingsOrdinal) as byte[];
                    if (objCClassOrdinal >= 0)
                        album.objCClass = reader.IsDBNull(objCClassOrdinal) ? null : reader.GetValue(objCClassOrdinal) as string;

                    result[album.primaryKey] = album;
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Maps one row of PhotoAlbumToPhotoJoin. Left and Right hold whatever integer keys the row
    /// stores, and RightOrder holds its order value.
    /// </summary>
    internal sealed class PhotoAlbumJoin
    {
        private long primaryKey;

        private long? left;
        private long? right;
        /// <summary>
        /// Stays 0 only when rightOrder is skipped by its ordinal check. A NULL column value
        /// replaces it with null.
        /// </summary>
        private long? rightOrder = 0;

        public PhotoAlbumJoin()
        {
        }

        internal long PrimaryKey
        {
            get { return primaryKey; }
        }

        internal long? Left
        {
            get { return left; }
        }

        internal long? Right
        {
            get { return right; }
        }

        internal long? RightOrder
        {
            get { return rightOrder; }
        }

        /// <summary>
        /// Uses the same pattern as PhotoAlbum.LoadAll: nullable columns are read with IsDBNull and
        /// an as cast, primaryKey is cast directly and throws on NULL, and a later row with the
        /// same key replaces the earlier one.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, PhotoAlbumJoin> LoadAll(SqliteDatabase database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null)
        {
            System.Collections.Generic.Dictionary<long, PhotoAlbumJoin> result = new System.Collections.Generic.Dictionary<long, PhotoAlbumJoin>();

            using (System.Data.Common.DbCommand command = database.CreateCommand("SELECT * FROM PhotoAlbumToPhotoJoin", connection, transaction))
            {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();

                int primaryKeyOrdinal = reader.GetOrdinal("primaryKey");
                int leftOrdinal = reader.GetOrdinal("left");
                int rightOrdinal = reader.GetOrdinal("right");
                int rightOrderOrdinal = reader.GetOrdinal("rightOrder");

                while (reader.Read())
                {
                    PhotoAlbumJoin join = new PhotoAlbumJoin();
                    if (primaryKeyOrdinal >= 0)
                        join.primaryKey = (long)reader.GetValue(primaryKeyOrdinal);
                    if (leftOrdinal >= 0)
                        join.left = reader.IsDBNull(leftOrdinal) ? null : reader.GetValue(leftOrdinal) as long?;
                    if (rightOrdinal >= 0)
                        join.right = reader.IsDBNull(rightOrdinal) ? null : reader.GetValue(rightOrdinal) as long?;
                    if (rightOrderOrdinal >= 0)
                        join.rightOrder = reader.IsDBNull(rightOrderOrdinal) ? null : reader.GetValue(rightOrderOrdinal) as long?;

                    result[join.primaryKey] = join;
                }
            }

            return result;
        }
    }
}
