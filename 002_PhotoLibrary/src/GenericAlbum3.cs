/*
 * Loads every ZGENERICALBUM row into a read-only object whose sixteen fields are written only by
 * LoadAll. LoadAll runs SELECT * through the given SqliteDatabase on the caller's connection and
 * optional transaction and resolves all sixteen ordinals before reading. It then builds one object
 * per row and stores it in a dictionary under its key. The key becomes a long, twelve integer
 * columns become long?, the title becomes a string and two blob columns stay byte arrays, with SQL
 * NULL read as null.
 */
using System.Data.Common;
using System.Collections.Generic;

namespace PhotoLibrary
{
    // Holds one row of the ZGENERICALBUM table; LoadAll reads every row of it,
    // keyed by Z_PK.
    internal sealed class GenericAlbum3
    {
        #region Fields
        private long primaryKey ;
        private long? entityType = default(long?) ;
        private long? optionVersion = default(long?) ;
        /// <summary>
        /// The three counts are copied as stored; a NULL count reads as null, not 0.
        /// </summary>
        private long? cachedCount = default(long?) ;
        private long? cachedPhotosCount = default(long?) ;
        private long? cachedVideosCount = default(long?) ;
        private long? kind = default(long?) ;
        private long? pendingItemsCount = default(long?) ;
        private long? pendingItemsType = default(long?) ;
        /// <summary>
        /// keyAsset and keyAsset23 come from two separate columns, ZKEYASSET and Z23_KEYASSET, and
        /// are filled independently, so either can be null while the other holds a value.
        /// </summary>
        private long? keyAsset = default(long?) ;
        private long? keyAsset23 = default(long?) ;
        /// <summary>
        /// Both face fields are plain long? values read from their own columns; no face object is
        /// looked up here.
        /// </summary>
        private long? keyAssetFaceIdentifier = default(long?) ;
        private long? keyAssetFaceThumbnailIndex = default(long?) ;
        private string title = default(string) ;
        /// <summary>
        /// importSessionId and uuid stay raw byte arrays, and their getters return the same arrays
        /// that were read, not copies.
        /// </summary>
        private byte[] importSessionId = default(byte[]) ;
        private byte[] uuid = default(byte[]) ;
        
        #endregion
        #region Constructor
        /// <summary>
        /// Leaves primaryKey at 0 and the fifteen other fields null.
        /// </summary>
        public GenericAlbum3()
        {
        }
        #endregion
        #region Instance Properties
        internal long PrimaryKey
        {
            get { return primaryKey ; }
        }

        internal long? EntityType
        {
            get { return entityType ; }
        }

        internal long? OptionVersion
        {
            get { return optionVersion ; }
        }

        internal long? CachedCount
        {
            get { return cachedCount ; }
        }

        internal long? CachedPhotosCount
        {
            get { return cachedPhotosCount ; }
        }

        internal long? CachedVideosCount
        {
            get { return cachedVideosCount ; }
        }

        internal long? Kind
        {
            get { return kind ; }
        }

        internal long? PendingItemsCount
        {
            get { return pendingItemsCount ; }
        }

        internal long? PendingItemsType
        {
            get { return pendingItemsType ; }
        }

        internal long? KeyAsset
        {
            get { return keyAsset ; }
        }

        internal long? KeyAsset23
        {
            get { return keyAsset23 ; }
        }

        internal long? KeyAssetFaceIdentifier
        {
            get { return keyAssetFaceIdentifier ; }
        }

        internal long? KeyAssetFaceThumbnailIndex
        {
            get { return keyAssetFaceThumbnailIndex ; }
        }

        internal string Title
        {
            get { return title ; }
        }

        internal byte[] ImportSessionId
        {
            get { return importSessionId ; }
        }

        internal byte[] Uuid
        {
            get { return uuid ; }
        }


        #endregion

        /// <summary>
        /// Reads the table in a single forward pass. An empty table returns an empty dictionary,
        /// and an exception on any row discards every row read before it.
        /// </summary>
        internal static Dictionary<long, GenericAlbum3> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
        {
            Dictionary<long, GenericAlbum3> albums = new Dictionary<long, GenericAlbum3>();
            // The optional transaction is forwarded unchanged to CreateCommand together with the
            // connection.
            using (DbCommand command = database.CreateCommand(@"SELECT * FROM ZGENERICALBUM", connection, transaction))
            {
                using DbDataReader reader = command.ExecuteReader();
                // All sixteen ordinals are fixed before the loop. A negative one makes its column
                // skipped on every row, so the field stays at its default.
                int primaryKeyOrdinal = reader.GetOrdinal(@"Z_PK");
                int entityTypeOrdinal = reader.GetOrdinal(@"Z_ENT");
                int optionVersionOrdinal = reader.GetOrdinal(@"Z_OPT");
                int cachedCountOrdinal = reader.GetOrdinal(@"ZCACHEDCOUNT");
                int cachedPhotosCountOrdinal = reader.GetOrdinal(@"ZCACHEDPHOTOSCOUNT");
                int cachedVideosCountOrdinal = reader.GetOrdinal(@"ZCACHEDVIDEOSCOUNT");
                int kindOrdinal = reader.GetOrdinal(@"ZKIND");
                int pendingItemsCountOrdinal = reader.GetOrdinal(@"ZPENDINGITEMSCOUNT");
                int pendingItemsTypeOrdinal = reader.GetOrdinal(@"ZPENDINGITEMSTYPE");
                int keyAssetOrdinal = reader.GetOrdinal(@"ZKEYASSET");
                int keyAsset23Ordinal = reader.GetOrdinal(@"Z23_KEYASSET");
                int keyAssetFaceIdentifierOrdinal = reader.GetOrdinal(@"ZKEYASSETFACEIDENTIFIER");
                int keyAssetFaceThumbnailIndexOrdinal = reader.GetOrdinal(@"ZKEYASSETFACETHUMBNAILINDEX");
                int titleOrdinal = reader.GetOrdinal(@"ZTITLE");
                int importSessionIdOrdinal = reader.GetOrdinal(@"ZIMPORTSESSIONID");
                int uuidOrdinal = reader.GetOrdinal(@"ZUUID");
                while (reader.Read())
                {
                    GenericAlbum3 album = new GenericAlbum3();
                    if (primaryKeyOrdinal >= 0)
                    {
                        // The key is unboxed directly with no NULL check, so a row whose Z_PK is
                        // NULL or not a boxed long throws InvalidCastException.
                        album.primaryKey = (long)reader.GetValue(primaryKeyOrdinal);

                    }
                    if (entityTypeOrdinal >= 0)
                    {
                        album.entityType = reader.IsDBNull(entityTypeOrdinal) ? default(long?) : reader.GetValue(entityTypeOrdinal) as long?;

                    }
                    if (optionVersionOrdinal >= 0)
                    {
                        album.optionVersion = reader.IsDBNull(optionVersionOrdinal) ? default(long?) : reader.GetValue(optionVersionOrdinal) as long?;

                    }
                    if (cachedCountOrdinal >= 0)
                    {
                        // A NULL count gives null instead of 0. A value that is not a boxed long,
                        // such as a boxed int 3, also gives null.
                        album.cachedCount = reader.IsDBNull(cachedCountOrdinal) ? default(long?) : reader.GetValue(cachedCountOrdinal) as long?;

                    }
                    if (cachedPhotosCountOrdinal >= 0)
                    {
                        album.cachedPhotosCount = reader.IsDBNull(cachedPhotosCountOrdinal) ? default(long?) : reader.GetValue(cachedPhotosCountOrdinal) as long?;

                    }
                    if (cachedVideosCountOrdinal >= 0)
                    {
                        album.cachedVideosCount = reader.IsDBNull(cachedVideosCountOrdinal) ? default(long?) : reader.GetValue(cachedVideosCountOrdinal) as long?;

                    }
                    if (kindOrdinal >= 0)
                    {
                        // Copied as a raw number; nothing here maps it to named values.
                        album.kind = reader.IsDBNull(kindOrdinal) ? default(long?) : reader.GetValue(kindOrdinal) as long?;

                    }
                    if (pendingItemsCountOrdinal >= 0)
                    {
                        album.pendingItemsCount = reader.IsDBNull(pendingItemsCountOrdinal) ? default(long?) : reader.GetValue(pendingItemsCountOrdinal) as long?;

                    }
                    if (pendingItemsTypeOrdinal >= 0)
                    {
                        album.pendingItemsType = reader.IsDBNull(pendingItemsTypeOrdinal) ? default(long?) : reader.GetValue(pendingItemsTypeOrdinal) as long?;

                    }
                    if (keyAssetOrdinal >= 0)
                    {
                        album.keyAsset = reader.IsDBNull(keyAssetOrdinal) ? default(long?) : reader.GetValue(keyAssetOrdinal) as long?;

                    }
                    if (keyAsset23Ordinal >= 0)
                    {
                        album.keyAsset23 = reader.IsDBNull(keyAsset23Ordinal) ? default(long?) : reader.GetValue(keyAsset23Ordinal) as long?;

                    }
                    if (keyAssetFaceIdentifierOrdinal >= 0)
                    {
                        album.keyAssetFaceIdentifier = reader.IsDBNull(keyAssetFaceIdentifierOrdinal) ? default(long?) : reader.GetValue(keyAssetFaceIdentifierOrdinal) as long?;

                    }
                    if (keyAssetFaceThumbnailIndexOrdinal >= 0)
                    {
                        album.keyAssetFaceThumbnailIndex = reader.IsDBNull(keyAssetFaceThumbnailIndexOrdinal) ? default(long?) : reader.GetValue(keyAssetFaceThumbnailIndexOrdinal) as long?;

                    }
                    if (titleOrdinal >= 0)
                    {
                        // A non-text value, such as a blob, becomes null through as string rather
                        // than being converted.
                        album.title = reader.IsDBNull(titleOrdinal) ? null : reader.GetValue(titleOrdinal) as string;

                    }
                    if (importSessionIdOrdinal >= 0)
                    {
                        album.importSessionId = reader.IsDBNull(importSessionIdOrdinal) ? null : reader.GetValue(importSessionIdOrdinal) as byte[];

                    }
                    if (uuidOrdinal >= 0)
                    {
                        // Null for SQL NULL and for any value that is not a byte array, so a uuid
                        // stored as text reads back as null.
                        album.uuid = reader.IsDBNull(uuidOrdinal) ? null : reader.GetValue(uuidOrdinal) as byte[];

                    }

                    // Indexer assignment keeps the last row for any repeated key, so the result
                    // holds at most one album per key. With a negative Z_PK ordinal every row
                    // shares key 0, and only the final row remains.
                    albums[album.primaryKey] = album;
                }
            }

            // Returned only after the reader loop finishes, by which point the reader and command
            // have both been disposed.
            return albums;
        }
    }
}
