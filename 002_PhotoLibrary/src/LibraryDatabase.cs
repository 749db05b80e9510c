/*
 * Loads assets, additional asset attributes, albums and album-asset links from a SQLite media
 * library into memory inside one transaction, then exposes the assets as listing entries keyed by
 * asset Id. Open returns an instance only when GetMediaInfo has loaded all four sets, so a
 * returned object always holds a full snapshot. GetIndex wraps each asset whose SavedAssetType is
 * not 257 in a PhotoAlbumItem. Each item resolves its attribute record and its albums from the
 * parent's cached collections when it is built, and its accessors read only that cached state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;

namespace PhotoLibrary
{
    /// <summary>
    /// Asset and album information read from the media library database
    /// </summary>
    internal sealed class LibraryDatabase : IRecordLookup
    {
        private SqliteDatabase mMediaLibrary;
        private Dictionary<long, GenericAsset3> mAssets = new Dictionary<long, GenericAsset3>();
        private Dictionary<long, AdditionalAssetAttributes> mAdditionalAttributes = new Dictionary<long, AdditionalAssetAttributes>();
        private Dictionary<long, GenericAlbum3> mAlbums = new Dictionary<long, GenericAlbum3>();
        /// <summary>
        /// A list rather than a dictionary, so links are found by scanning and repeated links are
        /// all kept.
        /// </summary>
        private List<AlbumAssetLink3> mAlbumLinks = new List<AlbumAssetLink3>();

        private LibraryDatabase(SqliteDatabase pMediaLibrary)
        {
            mMediaLibrary = pMediaLibrary;
        }

        /// <summary>
        /// Connects to the called media library and returns a direct accesspoint to asset information. The info returned will be a snapshot in time.
        /// </summary>
        internal static LibraryDatabase Open(string pDatabasePath)
        {
            LibraryDatabase lLibrary = null;

            // A null path yields null without touching any database.
            if (pDatabasePath != null)
            {
                // A failed load makes Open return null, so the caller must test the result.
                lLibrary = new LibraryDatabase(new SqliteDatabase(pDatabasePath));

                //only return the object on success
                if (!lLibrary.GetMediaInfo())
                    lLibrary = null;
            }

            return lLibrary;
        }


        //load the mediainfo into memory
        private bool GetMediaInfo()
        {
            bool lReturn = false;

            // A null connection skips loading and the method reports failure.
            System.Data.Common.DbConnection lConnection = mMediaLibrary.OpenConnection();
            if (lConnection != null)
            {
                // The four reads share one transaction for a consistent view; any exception rolls
                // back, is swallowed and leaves lReturn false.
                using (System.Data.Common.DbTransaction lTransaction = lConnection.BeginTransaction())
                {
                    try
                    {
                        mAssets = GenericAsset3.LoadAll(mMediaLibrary, lConnection, lTransaction);
                        mAdditionalAttributes = AdditionalAssetAttributes.FetchAdditionalAssetAttributes(mMediaLibrary, lConnection, lTransaction);
                        mAlbums = GenericAlbum3.LoadAll(mMediaLibrary, lConnection, lTransaction);
                        mAlbumLinks = AlbumAssetLink3.FetchAlbumAssetLinks(mMediaLibrary, lConnection, lTransaction);
                        lTransaction.Commit();
                        lReturn = true;
                    }
                    catch
                    {
                        lTransaction.Rollback();
                    }
                }

                // Closed after the transaction block on both the success and the failure path.
                lConnection.Close();
            }

            return lReturn;
        }

        //Adapter for an asset to the library listing entry.
        Dictionary<long, ITrackSummary> IRecordLookup.GetIndex()
        {
            // A new dictionary and new adapters are built on every call, each rescanning all album
            // links.
            Dictionary<long, ITrackSummary> lReturn = new Dictionary<long, ITrackSummary>();

            List<GenericAsset3> lAll = new List<GenericAsset3>(mAssets.Values);
            for (int i = 0; i < lAll.Count; i++)
            {
                // Assets with a null SavedAssetType are kept; only type 257 is left out.
                if (lAll[i].SavedAssetType == null || lAll[i].SavedAssetType.GetValueOrDefault() != 257)
                {
                    lReturn[lAll[i].Id] = new PhotoAlbumItem(this, lAll[i]);
                }
            }

            return lReturn;
        }

        #region supporting classes

        private sealed class PhotoAlbumItem : ITrackSummary
        {
            LibraryDatabase mParent;
            GenericAsset3 mItem;

            AdditionalAssetAttributes mAttributes;
            Dictionary<long, GenericAlbum3> mAlbumCollection;

            public PhotoAlbumItem(LibraryDatabase pParent, GenericAsset3 pItem)
            {
                mParent = pParent;
                mItem = pItem;
                // Both loaders read the parent's collections, so they must be loaded before an
                // item is built.
                LoadAttributes();
                LoadCollections();
            }

            /// <summary>
            /// Albums of these kinds are excluded from Tags; the list is shared across instances.
            /// </summary>
            static List<long> mMediaTypeCollectionCheck = new List<long>(new long[] { 1501, 1503, 1552, 1600, 1601, 1602, 3571, 3572, 3573 });

            private void LoadAttributes()
            {
                // Looks the attribute record up directly by the asset's AdditionalAttributes key;
                // a null key or a missing record leaves mAttributes null.
                if (mItem.AdditionalAttributes == null || !mParent.mAdditionalAttributes.TryGetValue(mItem.AdditionalAttributes.Value, out mAttributes))
                {
                    mAttributes = null;
                }
            }

            private void LoadCollections()
            {
                // Scans every link for each asset, keeping those whose AssetId equals this asset's
                // Id.
                List<AlbumAssetLink3> lAll = mParent.mAlbumLinks.FindAll(delegate(AlbumAssetLink3 pLink) { return pLink.AssetId == mItem.Id; });
                Dictionary<long, GenericAlbum3> lCollection = new Dictionary<long, GenericAlbum3>();
                for (int i = 0; i < lAll.Count; i++)
                {
                    GenericAlbum3 lItem;
                    // Links to albums that were not loaded are skipped.
                    if (mParent.mAlbums.TryGetValue(lAll[i].AlbumId, out lItem))
                    {
                        // Keyed by the album's PrimaryKey, so several links to one album collapse
                        // into one entry.
                        lCollection[lItem.PrimaryKey] = lItem;
                    }
                }
                mAlbumCollection = lCollection;
            }

            public long FileSize()
            {
                return mItem.Id;
            }

            public string SortName()
            {
                string lReturn = null;
                // Null unless Directory is non-null and FileName non-empty; an empty Directory
                // gives a leading "/".
                if (mItem.Directory != null && !string.IsNullOrEmpty(mItem.FileName))
                {
                    lReturn = mItem.Directory + "/" + mItem.FileName;
                }
                return lReturn;
            }

            public string Title()
            {
                // Appending Id keeps titles distinct; a null Title gives e.g. "_7" for Id 7.
                return mItem.Title + "_" + mItem.Id;
            }

            public long Duration()
            {
                long lReturn = 0;
                // Returns 0 when there is no attribute record or its OriginalFileSize is null.
                if (mAttributes != null && mAttributes.OriginalFileSize.HasValue)
                {
                    lReturn = mAttributes.OriginalFileSize.Value;
                }
                return lReturn;
            }

            public DateTime DateAdded()
            {
                // Seconds are added to 1 January 2001, with ModificationDate taking precedence
                // over DateCreated; with neither set the base date is returned, and 3600 gives
                // 01:00 on that day.
                System.DateTime lReturn = new System.DateTime(2001, 1, 1);
                if (mItem.ModificationDate != null)
                    lReturn = lReturn.AddSeconds(mItem.ModificationDate.Value);
                else if (mItem.DateCreated != null)
                    lReturn = lReturn.AddSeconds(mItem.DateCreated.Value);

                return lReturn;
            }

            public List<string> Tags()
            {
                List<string> lReturn = new List<string>();

                List<GenericAlbum3> lAlbums = new List<GenericAlbum3>(mAlbumCollection.Values);
                for (int i = 0; i < lAlbums.Count; ++i)
                {
                    GenericAlbum3 lAlbum = lAlbums[i];
                    if (lAlbum != null)
                    {
                        if (lAlbum.Kind != null && mMediaTypeCollectionCheck.Contains(lAlbum.Kind.Value))
                            continue;

                        // Kind 1000 and 1500 are renamed; other albums keep their Title, which may
                        // be null and is still added.
                        String lEntry = lAlbum.Title;

                        if (lAlbum.Kind != null)
                        {
                            if (lAlbum.Kind.Value == 1000)
                                lEntry = "Camera Roll";
                            else if (lAlbum.Kind.Value == 1500)
                                lEntry = "Photo Stream";
                        }

                        lReturn.Add(lEntry);
                    }
                }
                return lReturn;
            }
        }

        #endregion
    }
}
