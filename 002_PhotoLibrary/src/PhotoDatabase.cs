/*
 * Reads a photo library's SQLite database into memory and exposes each asset as an ITrackSummary
 * through IRecordLookup.GetIndex, with one reader for the current table layout and one for an
 * older layout. Each reader's static Open creates the object and then calls load_data. load_data
 * reads assets, attribute records, albums and album-asset links inside one transaction and stores
 * them in fields. GetIndex wraps each asset in a nested record type that resolves its attribute
 * record and albums from those shared fields when it is built. AlbumCollection is a separate
 * name-keyed collection of photo groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core.Comparison.EqualityComparers;
using Common.Core.Collections;

namespace PhotoLibrary
{
    #region BaseCollection
    // A collection of photo groups keyed by their names, ignoring case.
    public sealed class AlbumCollection<T> : KeyedCollectionExtended<string, T> where T : PhotoGroup
    {
        /// <summary>
        /// Keys are compared with a case-insensitive comparer, so "Trip" and "trip" count as the
        /// same key and cannot both be stored.
        /// </summary>
        public AlbumCollection() : base(new CaseInsensitiveStringEqualityComparer(), 10)
        {
        }

        /// <summary>
        /// The key is read from the item each time it is needed, so the stored key can go out of
        /// step with the item if a group's Name is changed while the group is in the collection.
        /// </summary>
        protected override string GetKeyForItem(T item)
        {
            return item.Name;
        }

        // Used to find and return the first group that uses the default name.
        public PhotoGroup FindDefault()
        {
            // The scan runs in index order and stops at the first match, so a later group that
            // also uses the default name is never returned. An empty collection, or one with no
            // match, yields null.
            PhotoGroup retVal = null;
            for (int i = 0; i < Count; i++)
            {
                if (this[i].UsesDefaultName)
                {
                    retVal = this[i];
                    break;
                }
            }
            return retVal;
        }
    }
    #endregion

    #region PhotoDatabase
    // An object to hold the data read from a photo library database.
    internal sealed class PhotoDatabase : IRecordLookup
    {
        /// <summary>
        /// Kept so that load_data can open its connection and pass the database to each record
        /// loader.
        /// </summary>
        private SqliteDatabase m_database;
        /// <summary>
        /// global:: is required here because inside this class the plain name AssetRecord resolves
        /// to the private nested wrapper declared below, not to the namespace-level record type.
        /// </summary>
        private Dictionary<long, global::PhotoLibrary.AssetRecord> assets = new Dictionary<long, global::PhotoLibrary.AssetRecord>();
        private Dictionary<long, AssetAttributes> attributes = new Dictionary<long, AssetAttributes>();
        private Dictionary<long, GenericAlbum2> albums = new Dictionary<long, GenericAlbum2>();
        private List<AlbumAssetLink2> albumLinks = new List<AlbumAssetLink2>();

        private PhotoDatabase(SqliteDatabase database)
        {
            m_database = database;
        }

        internal static PhotoDatabase Open(string db_location)
        {
            PhotoDatabase retVal;
            // A null location yields null without touching the disk, and so does any failure
            // inside load_data. Callers must therefore check the result for null.
            if (db_location != null)
            {
                retVal = new PhotoDatabase(new SqliteDatabase(db_location));
                // The constructor is private, so this is the only path to an instance. Every
                // returned instance has finished loading before any caller can use it.
                if (!retVal.load_data())
                    retVal = null;
            }
            else
            {
                retVal = null;
            }
            return retVal;
        }

        private bool load_data()
        {
            bool retVal = false;
            // If no connection is returned, nothing is read and the method returns false. The
            // fields then keep their empty initial collections.
            System.Data.Common.DbConnection conn = m_database.OpenConnection();
            if (conn != null)
            {
                using (System.Data.Common.DbTransaction dbTrans = conn.BeginTransaction())
                {
                    try
                    {
                        // All four reads share one transaction and are committed only after every
                        // load has succeeded. The assignments happen one at a time, so a failure
                        // part way leaves the earlier fields holding newly loaded data.
                        assets = global::PhotoLibrary.AssetRecord.LoadAssets(m_database, conn, dbTrans);
                        attributes = AssetAttributes.Load(m_database, conn, dbTrans);
                        albums = GenericAlbum2.LoadGenericAlbums(m_database, conn, dbTrans);
                        albumLinks = AlbumAssetLink2.Load(m_database, conn, dbTrans);
                        dbTrans.Commit();
                        retVal = true;
                    }
                    catch
                    {
                        // Every exception is caught and rolled back here, so the cause is lost and
                        // the caller only sees false, which Open turns into null.
                        dbTrans.Rollback();
                    }
                }
                conn.Close();
            }
            return retVal;
        }

        Dictionary<long, ITrackSummary> IRecordLookup.GetIndex()
        {
            Dictionary<long, ITrackSummary> retVal = new Dictionary<long, ITrackSummary>();
            // The dictionary values are copied into a list so they can be walked by index. Each
            // call builds a new index with new wrapper objects, and each wrapper repeats its album
            // search.
            List<global::PhotoLibrary.AssetRecord> list = new List<global::PhotoLibrary.AssetRecord>(assets.Values);
            for (int i = 0; i < list.Count; i++)
            {
                // Assets whose SavedAssetType equals 257 are left out of the index entirely. If
                // two assets had the same primary key, the later one would replace the earlier
                // one.
                if (list[i].SavedAssetType != 257)
                {
                    retVal[list[i].PrimaryKey] = new AssetRecord(this, list[i]);
                }
            }
            return retVal;
        }

        // Used for asset records that are characterized as ITrackSummary objects.
        // Since these objects make use of data from the associated attribute record and albums,
        // it stores references to the necessary information so that it can return desired data.
        private sealed class AssetRecord : ITrackSummary
        {
            private PhotoDatabase m_libraryHelper;
            private global::PhotoLibrary.AssetRecord m_asset;
            private AssetAttributes m_attributes;
            private Dictionary<long, GenericAlbum2> m_albums;
            public AssetRecord(PhotoDatabase libraryHelper, global::PhotoLibrary.AssetRecord asset)
            {
                m_libraryHelper = libraryHelper;
                m_asset = asset;
                // Both setup steps read the parent's loaded fields, so a wrapper must only be
                // built after load_data has succeeded.
                setupAttributeReferences();
                setupAlbumReferences();
            }

            /// <summary>
            /// Albums whose Kind appears in this list are dropped from Tags. The list is shared by
            /// all wrappers.
            /// </summary>
            private static List<long> typesToFilter = new List<long>() { 1501, 1503, 1552, 1600, 1601, 1602, 3571, 3572, 3573 };
            private void setupAttributeReferences()
            {
                // When the asset has no attribute id, the short-circuit skips the lookup. When the
                // id has no loaded record, TryGetValue fails. In both cases m_attributes ends up
                // null.
                if (!m_asset.AdditionalAttributes.HasValue || !m_libraryHelper.attributes.TryGetValue(m_asset.AdditionalAttributes.Value, out m_attributes))
                {
                    m_attributes = null;
                }
            }

            private void setupAlbumReferences()
            {
                // FindAll scans every loaded link for each asset, so building the whole index
                // costs about assets times links comparisons.
                List<AlbumAssetLink2> linkRefs = m_libraryHelper.albumLinks.FindAll((AlbumAssetLink2 p) => { return p.AssetId == m_asset.PrimaryKey; });
                Dictionary<long, GenericAlbum2> searchForAlbums = new Dictionary<long, GenericAlbum2>();
                for (int i = 0; i < linkRefs.Count; i++)
                {
                    GenericAlbum2 foundAlbum;
                    // Links that point to an album that was not loaded are skipped without error.
                    // Keying by the album's primary key means several links to one album give one
                    // entry.
                    if (m_libraryHelper.albums.TryGetValue(linkRefs[i].AlbumId, out foundAlbum))
                    {
                        searchForAlbums[foundAlbum.PrimaryKey] = foundAlbum;
                    }
                }
                m_albums = searchForAlbums;
            }

            public long FileSize()
            {
                // Returns the asset's primary key, not a value taken from the attribute record.
                return m_asset.PrimaryKey;
            }

            public string SortName()
            {
                string retVal = null;
                // A null directory or a null or empty file name gives null. An empty directory
                // still passes and yields "/name.jpg".
                if (m_asset.Directory != null && !string.IsNullOrEmpty(m_asset.FileName))
                {
                    retVal = m_asset.Directory + "/" + m_asset.FileName;
                }
                return retVal;
            }

            public string Title()
            {
                // String concatenation treats a null Title as empty, so an untitled asset with key
                // 42 gives "_42". Appending the key makes titles differ even when two assets share
                // a title.
                return m_asset.Title + "_" + m_asset.PrimaryKey;
            }

            public long Duration()
            {
                long retVal;
                // Reports the attribute record's OriginalFileSize, and 0 when there is no
                // attribute record or it has no size.
                if (m_attributes != null && m_attributes.OriginalFileSize.HasValue)
                {
                    retVal = m_attributes.OriginalFileSize.Value;
                }
                else
                {
                    retVal = 0;
                }
                return retVal;
            }

            public DateTime DateAdded()
            {
                // The counts are read as seconds after this fixed base moment. For example, a
                // ModificationDate of 3600 gives one hour past the base. The modification date
                // wins over the creation date. If both are missing, the base itself is returned.
                DateTime retVal = new DateTime(2001, 1, 1);
                if (m_asset.ModificationDate.HasValue)
                {
                    retVal = retVal.AddSeconds(m_asset.ModificationDate.Value);
                }
                else if (m_asset.DateCreated.HasValue)
                {
                    retVal = retVal.AddSeconds(m_asset.DateCreated.Value);
                }
                return retVal;
            }

            public List<string> Tags()
            {
                List<string> retVal = new List<string>();
                List<GenericAlbum2> albumsList = new List<GenericAlbum2>(m_albums.Values);
                for (int i = 0; i < albumsList.Count; i++)
                {
                    GenericAlbum2 p = albumsList[i];
                    // An album whose Kind is null is always kept. Otherwise it is kept only if its
                    // Kind is not in the filter list.
                    if (p != null && (!p.Kind.HasValue || !typesToFilter.Contains(p.Kind.Value)))
                    {
                        string thisName = p.Title;
                        if (p.Kind.HasValue)
                        {
                            // Kinds 1000 and 1500 are shown under fixed display names instead of
                            // their stored titles. Any other kept album uses its Title, which may
                            // be null. Tag order follows the dictionary's enumeration order.
                            if (p.Kind.Value == 1000)
                            {
                                thisName = "Camera Roll";
                            }
                            else if (p.Kind.Value == 1500)
                            {
                                thisName = "Photo Stream";
                            }
                        }
                        retVal.Add(thisName);
                    }
                }
                return retVal;
            }
        }
    }
    #endregion

    #region LegacyPhotoDatabase
    // An object to hold the data read from a photo library database in the older layout.
    internal sealed class LegacyPhotoDatabase : IRecordLookup
    {
        private SqliteDatabase m_database;
        /// <summary>
        /// Holds the same kinds of data as the current reader, but uses the older record types,
        /// whose asset key is named Pk.
        /// </summary>
        private Dictionary<long, GenericAsset> assets = new Dictionary<long, GenericAsset>();
        private Dictionary<long, AdditionalAssetAttributes2> attributes = new Dictionary<long, AdditionalAssetAttributes2>();
        private Dictionary<long, GenericAlbum> albums = new Dictionary<long, GenericAlbum>();
        private List<AlbumAssetLink4> albumLinks = new List<AlbumAssetLink4>();

        private LegacyPhotoDatabase(SqliteDatabase database)
        {
            m_database = database;
        }

        internal static LegacyPhotoDatabase Open(string db_location)
        {
            LegacyPhotoDatabase retVal;
            if (db_location != null)
            {
                retVal = new LegacyPhotoDatabase(new SqliteDatabase(db_location));
                // Open mirrors the current reader's flow: a null location or a failed load returns
                // null.
                if (!retVal.load_data())
                    retVal = null;
            }
            else
            {
                retVal = null;
            }
            return retVal;
        }

        private bool load_data()
        {
            bool retVal = false;
            System.Data.Common.DbConnection conn = m_database.OpenConnection();
            if (conn != null)
            {
                using (System.Data.Common.DbTransaction dbTrans = conn.BeginTransaction())
                {
                    try
                    {
                        // These loaders read the older tables inside one transaction that is
                        // committed only after all four succeed. Any exception rolls the
                        // transaction back and makes load_data return false.
                        assets = GenericAsset.LoadAll(m_database, conn, dbTrans);
                        attributes = AdditionalAssetAttributes2.LoadAdditionalAssetAttributes(m_database, conn, dbTrans);
                        albums = GenericAlbum.LoadAll(m_database, conn, dbTrans);
                        albumLinks = AlbumAssetLink4.LoadAlbumAssetLinks(m_database, conn, dbTrans);
                        dbTrans.Commit();
                        retVal = true;
                    }
                    catch
                    {
                        dbTrans.Rollback();
                    }
                }
                conn.Close();
            }
            return retVal;
        }

        Dictionary<long, ITrackSummary> IRecordLookup.GetIndex()
        {
            Dictionary<long, ITrackSummary> retVal = new Dictionary<long, ITrackSummary>();
            List<GenericAsset> list = new List<GenericAsset>(assets.Values);
            for (int i = 0; i < list.Count; i++)
            {
                // The same 257 saved-type exclusion as the current reader applies here, and the
                // index is keyed by Pk.
                if (list[i].SavedAssetType != 257)
                {
                    retVal[list[i].Pk] = new LegacyAssetRecord(this, list[i]);
                }
            }
            return retVal;
        }

        // Used for GenericAsset objects that are characterized as ITrackSummary objects.
        // Since these objects make use of data from the associated attribute record and albums,
        // it stores references to the necessary information so that it can return desired data.
        private sealed class LegacyAssetRecord : ITrackSummary
        {
            private LegacyPhotoDatabase m_libraryHelper;
            private GenericAsset m_asset;
            private AdditionalAssetAttributes2 m_attributes;
            private Dictionary<long, GenericAlbum> m_albums;
            public LegacyAssetRecord(LegacyPhotoDatabase libraryHelper, GenericAsset asset)
            {
                m_libraryHelper = libraryHelper;
                m_asset = asset;
                setupAttributeReferences();
                setupAlbumReferences();
            }

            private static List<long> typesToFilter = new List<long>() { 1501, 1503, 1552, 1600, 1601, 1602, 3571, 3572, 3573 };
            private void setupAttributeReferences()
            {
                // The attribute lookup follows the same rule as the current wrapper: a missing id
                // or a missing record leaves m_attributes null.
                if (!m_asset.AdditionalAttributes.HasValue || !m_libraryHelper.attributes.TryGetValue(m_asset.AdditionalAttributes.Value, out m_attributes))
                {
                    m_attributes = null;
                }
            }

            private void setupAlbumReferences()
            {
                // The scan matches links on the legacy Pk. It collapses duplicate links by the
                // album's PrimaryKey and drops links to albums that were not loaded.
                List<AlbumAssetLink4> linkRefs = m_libraryHelper.albumLinks.FindAll((AlbumAssetLink4 p) => { return p.AssetId == m_asset.Pk; });
                Dictionary<long, GenericAlbum> searchForAlbums = new Dictionary<long, GenericAlbum>();
                for (int i = 0; i < linkRefs.Count; i++)
                {
                    GenericAlbum foundAlbum;
                    if (m_libraryHelper.albums.TryGetValue(linkRefs[i].AlbumId, out foundAlbum))
                    {
                        searchForAlbums[foundAlbum.PrimaryKey] = foundAlbum;
                    }
                }
                m_albums = searchForAlbums;
            }

            public long FileSize()
            {
                // As in the current wrapper, the asset key is returned here rather than a size
                // value.
                return m_asset.Pk;
            }

            public string SortName()
            {
                string retVal = null;
                if (m_asset.Directory != null && !string.IsNullOrEmpty(m_asset.FileName))
                {
                    retVal = m_asset.Directory + "/" + m_asset.FileName;
                }
                return retVal;
            }

            public string Title()
            {
                // A null Title gives a result such as "_7" for Pk 7.
                return m_asset.Title + "_" + m_asset.Pk;
            }

            public long Duration()
            {
                long retVal;
                if (m_attributes != null && m_attributes.OriginalFileSize.HasValue)
                {
                    retVal = m_attributes.OriginalFileSize.Value;
                }
                else
                {
                    retVal = 0;
                }
                return retVal;
            }

            public DateTime DateAdded()
            {
                // Uses the same base and the same modification-first rule as the current wrapper,
                // so both layouts produce comparable DateTime values.
                DateTime retVal = new DateTime(2001, 1, 1);
                if (m_asset.ModificationDate.HasValue)
                {
                    retVal = retVal.AddSeconds(m_asset.ModificationDate.Value);
                }
                else if (m_asset.DateCreated.HasValue)
                {
                    retVal = retVal.AddSeconds(m_asset.DateCreated.Value);
                }
                return retVal;
            }

            public List<string> Tags()
            {
                List<string> retVal = new List<string>();
                List<GenericAlbum> albumsList = new List<GenericAlbum>(m_albums.Values);
                for (int i = 0; i < albumsList.Count; i++)
                {
                    GenericAlbum p = albumsList[i];
                    // Filtering and renaming follow the same rule as the current wrapper: a null
                    // Kind is kept, listed kinds are dropped, and kinds 1000 and 1500 get fixed
                    // names.
                    if (p != null && (!p.Kind.HasValue || !typesToFilter.Contains(p.Kind.Value)))
                    {
                        string thisName = p.Title;
                        if (p.Kind.HasValue)
                        {
                            if (p.Kind.Value == 1000)
                            {
                                thisName = "Camera Roll";
                            }
                            else if (p.Kind.Value == 1500)
                            {
                                thisName = "Photo Stream";
                            }
                        }
                        retVal.Add(thisName);
                    }
                }
                return retVal;
            }
        }
    }
    #endregion
}
