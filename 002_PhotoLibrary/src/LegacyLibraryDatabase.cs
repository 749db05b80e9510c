/*
 * Loads photos, per-photo extra records, albums and album-to-photo joins from a SQLite media
 * library into in-memory dictionaries inside one transaction, then exposes them as listing entries
 * keyed by photo primary key. Open hands out an instance only after GetMediaInfo has loaded all
 * four tables, so every returned object holds a complete snapshot. GetIndex wraps each photo whose
 * Type is not 257 in a LegacyAlbumItem. Each item, as it is built, filters the parent's extras and
 * joins down to those of its own photo, and its accessors afterwards read only that cached state
 * without touching the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;


namespace PhotoLibrary
{
    /// <summary>
    /// Photo and album information read from the older media library database layout
    /// </summary>
    internal sealed class LegacyLibraryDatabase : IRecordLookup
    {
        private SqliteDatabase mMediaLibrary;
        /// <summary>
        /// These start empty and are replaced wholesale by GetMediaInfo; a load that fails partway
        /// can leave some replaced, but Open then discards the instance.
        /// </summary>
        private Dictionary<long, PhotoRecord> mPhotos = new Dictionary<long, PhotoRecord>();
        private Dictionary<long, PhotoExtraRecord> mPhotoExtras = new Dictionary<long, PhotoExtraRecord>();
        private Dictionary<long, PhotoAlbum> mAlbums = new Dictionary<long, PhotoAlbum>();
        private Dictionary<long, PhotoAlbumJoin> mAlbumJoins = new Dictionary<long, PhotoAlbumJoin>();

        private LegacyLibraryDatabase(SqliteDatabase pMediaLibrary)
        {
            mMediaLibrary = pMediaLibrary;
        }

        /// <summary>
        /// Connects to the called media library and returns a direct accesspoint to photo information. The info returned will be a snapshot in time.
        /// </summary>
        internal static LegacyLibraryDatabase Open(string pDatabasePath)
        {
            LegacyLibraryDatabase lLibrary = null;

            // A null path gives null and no database is opened.
            if (pDatabasePath != null)
            {
                // A failed load makes Open return null, so callers must check the result before
                // using it as an IRecordLookup.
                lLibrary = new LegacyLibraryDatabase(new SqliteDatabase(pDatabasePath));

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

            // OpenConnection can return null, in which case nothing is loaded and the method
            // reports failure.
            System.Data.Common.DbConnection lConnection = mMediaLibrary.OpenConnection();
            if (lConnection != null)
            {
                // All four reads share one transaction so the tables are read as one consistent
                // set; an exception from any loader rolls back and leaves lReturn false.
                using (System.Data.Common.DbTransaction lTransaction = lConnection.BeginTransaction())
                {
                    try
                    {
                        mPhotos = PhotoRecord.LoadPhotos(mMediaLibrary, lConnection, lTransaction);
                        mPhotoExtras = PhotoExtraRecord.LoadPhotoExtras(mMediaLibrary, lConnection, lTransaction);
                        mAlbums = PhotoAlbum.LoadAll(mMediaLibrary, lConnection, lTransaction);
                        mAlbumJoins = PhotoAlbumJoin.LoadAll(mMediaLibrary, lConnection, lTransaction);
                        lTransaction.Commit();
                        lReturn = true;
                    }
                    catch
                    {
                        lTransaction.Rollback();
                    }
                }

                // Closed after the transaction block whether loading succeeded or not, since the
                // catch swallows the exception.
                lConnection.Close();
            }

            return lReturn;
        }

        /// <summary>
        /// Builds a new dictionary on every call, so each call constructs fresh adapters and reruns
        /// their scans over all extras and joins.
        /// </summary>
        Dictionary<long, ITrackSummary> IRecordLookup.GetIndex()
        {
            Dictionary<long, ITrackSummary> lReturn = new Dictionary<long, ITrackSummary>();

            List<PhotoRecord> lAll = new List<PhotoRecord>(mPhotos.Values);
            for (int i = 0; i < lAll.Count; i++)
            {
                // Records with a null Type are kept; only a Type equal to 257 is left out.
                if (lAll[i].Type == null || lAll[i].Type.GetValueOrDefault() != 257)
                {
                    lReturn[lAll[i].PrimaryKey] = new LegacyAlbumItem(this, lAll[i]); // adapter
                }
            }

            return lReturn;
        }

        /// <summary>
        /// Adapter for a PhotoRecord to the library listing entry.
        /// </summary>
        private sealed class LegacyAlbumItem : ITrackSummary
        {
            LegacyLibraryDatabase mParent;
            PhotoRecord mItem;

            /// <summary>
            /// Keyed by each extra's Identifier, not by the extra's own key.
            /// </summary>
            Dictionary<long, PhotoExtraRecord> mExtras;
            Dictionary<long, PhotoAlbum> mAlbumCollection;

            public LegacyAlbumItem(LegacyLibraryDatabase pParent, PhotoRecord pItem)
            {
                mParent = pParent;
                mItem = pItem;
                // Both loaders read the parent's dictionaries, so the parent must have finished
                // GetMediaInfo before any item is built.
                LoadExtras();
                LoadCollections();
            }

            /// <summary>
            /// Albums whose Kind is in this list never appear in Tags; the list is shared by every
            /// instance.
            /// </summary>
            static List<long> mMediaTypeCollectionCheck = new List<long>(new long[] { 1501, 1503, 1552, 1600, 1601, 1602, 3571, 3572, 3573 });

            private void LoadExtras()
            {
                List<PhotoExtraRecord> lAllExtras = new List<PhotoExtraRecord>(mParent.mPhotoExtras.Values);
                // Linear scan over every extra for each photo; an extra belongs here when its
                // ForeignKey equals this photo's PrimaryKey.
                List<PhotoExtraRecord> lAll = lAllExtras.FindAll(delegate(PhotoExtraRecord pExtra) { return pExtra.ForeignKey == mItem.PrimaryKey; });
                Dictionary<long, PhotoExtraRecord> lCollection = new Dictionary<long, PhotoExtraRecord>();
                for (int i = 0; i < lAll.Count; i++)
                {
                    PhotoExtraRecord lItem = lAll[i];
                    // Extras without an Identifier are dropped; when two share one, the later in
                    // the list wins.
                    if (lItem.Identifier != null)
                    {
                        lCollection[lItem.Identifier.Value] = lItem;
                    }
                }
                mExtras = lCollection;
            }

            private void LoadCollections()
            {
                List<PhotoAlbumJoin> lAllJoins = new List<PhotoAlbumJoin>(mParent.mAlbumJoins.Values);
                // A join links album Left to photo Right, so matches are found on Right.
                List<PhotoAlbumJoin> lAll = lAllJoins.FindAll(delegate(PhotoAlbumJoin pJoin) { return pJoin.Right == mItem.PrimaryKey; });
                Dictionary<long, PhotoAlbum> lCollection = new Dictionary<long, PhotoAlbum>();
                for (int i = 0; i < lAll.Count; i++)
                {
                    PhotoAlbum lItem;
                    // Joins with a null Left or naming an album that was not loaded are skipped;
                    // repeated joins to one album collapse into one entry.
                    if (lAll[i].Left != null && mParent.mAlbums.TryGetValue(lAll[i].Left.Value, out lItem))
                    {
                        lCollection[lItem.PrimaryKey] = lItem;
                    }
                }
                mAlbumCollection = lCollection;
            }

            public long FileSize()
            {
                return mItem.PrimaryKey;
            }

            public string SortName()
            {
                string lReturn = null;
                // Returns null unless Directory is non-null and Filename non-empty; an empty
                // Directory still builds a path, e.g. "" and "a.jpg" give "/a.jpg".
                if (mItem.Directory != null && !string.IsNullOrEmpty(mItem.Filename))
                {
                    lReturn = mItem.Directory + "/" + mItem.Filename;
                }
                return lReturn;
            }

            public string Title()
            {
                // The key keeps titles distinct; a null Title concatenates as empty, so key 42
                // gives "_42".
                return mItem.Title + "_" + mItem.PrimaryKey;
            }

            public long Duration()
            {
                long lReturn = 0;
                PhotoExtraRecord lExtra;
                // Uses the extra with Identifier 3; its value counts only when boxed as a long, so
                // any other type leaves the result 0.
                if (mExtras.TryGetValue(3, out lExtra) && lExtra != null)
                {
                    long? lValue = lExtra.Value as long?;
                    if (lValue.HasValue)
                        lReturn = lValue.Value;
                }
                return lReturn;
            }

            public DateTime DateAdded()
            {
                // Counts seconds from 1 January 2001, preferring RecordModDate over CaptureTime;
                // with neither, the base date is returned. A value of 86400 gives 2 January 2001.
                System.DateTime lReturn = new System.DateTime(2001, 1, 1);
                if (mItem.RecordModDate != null)
                    lReturn = lReturn.AddSeconds(mItem.RecordModDate.Value);
                else if (mItem.CaptureTime != null)
                    lReturn = lReturn.AddSeconds(mItem.CaptureTime.Value);

                return lReturn;
            }

            public List<string> Tags()
            {
                List<string> lReturn = new List<string>();

                // Tag order follows the enumeration order of the album dictionary.
                List<PhotoAlbum> lAlbums = new List<PhotoAlbum>(mAlbumCollection.Values);
                for (int i = 0; i < lAlbums.Count; ++i)
                {
                    PhotoAlbum lAlbum = lAlbums[i];
                    if (lAlbum != null)
                    {
                        if (lAlbum.Kind != null && mMediaTypeCollectionCheck.Contains(lAlbum.Kind.Value))
                            continue;

                        // Kinds 1000 and 1500 get fixed names in place of the stored title; any
                        // other album uses its Title, which is added even when null.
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
    }
}
