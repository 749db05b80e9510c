/*
 * Reads every row of the ZGENERICALBUM table into Album objects and returns them in a dictionary
 * keyed by each row's Z_PK value. LoadAlbums gets a command from the given SqliteDatabase, finds
 * each column's position by name once, and then builds one Album per row by copying columns into
 * its private fields. The getters only expose those fields, and nothing outside LoadAlbums assigns
 * them, so an Album stays unchanged once the loader returns. The caller supplies the connection
 * and optional transaction, and both are passed straight through to CreateCommand.
 */
namespace PhotoLibrary {
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    
    
    internal sealed class Album {
        
        /// <summary>
        /// Unlike the other numeric fields, this one is not nullable, because it is filled by a
        /// direct cast and serves as the dictionary key; it stays 0 only if the Z_PK ordinal is
        /// negative.
        /// </summary>
        private long primaryKey;
        
        /// <summary>
        /// Each nullable long field ends up null in two cases: the column is SQL NULL, or the
        /// reader returns something other than a boxed long, which the `as` conversion turns into
        /// null.
        /// </summary>
        private System.Nullable<long> entityId;
        
        private System.Nullable<long> optimisticLock;
        
        private System.Nullable<long> cachedCount;
        
        private System.Nullable<long> cachedPhotosCount;
        
        private System.Nullable<long> cachedVideosCount;
        
        private System.Nullable<long> kind;
        
        private System.Nullable<long> pendingItemsCount;
        
        private System.Nullable<long> pendingItemsType;
        
        private System.Nullable<long> keyAsset;
        
        private System.Nullable<long> keyAssetForeignKey;
        
        private System.Nullable<long> keyAssetFaceIdentifier;
        
        private System.Nullable<long> keyAssetFaceThumbnailIndex;
        
        /// <summary>
        /// Null when ZTITLE is NULL or is not returned as a string.
        /// </summary>
        private string title;
        
        private byte[] importSessionId;
        
        private byte[] uuid;
        
        /// <summary>
        /// Leaves every field at its default (primaryKey 0, all others null) until LoadAlbums fills
        /// them from a row.
        /// </summary>
        public Album() {
        }
        
        internal long PrimaryKey {
            get {
                return this.primaryKey;
            }
        }
        
        internal System.Nullable<long> EntityId {
            get {
                return this.entityId;
            }
        }
        
        internal System.Nullable<long> OptimisticLock {
            get {
                return this.optimisticLock;
            }
        }
        
        internal System.Nullable<long> CachedCount {
            get {
                return this.cachedCount;
            }
        }
        
        internal System.Nullable<long> CachedPhotosCount {
            get {
                return this.cachedPhotosCount;
            }
        }
        
        internal System.Nullable<long> CachedVideosCount {
            get {
                return this.cachedVideosCount;
            }
        }
        
        internal System.Nullable<long> Kind {
            get {
                return this.kind;
            }
        }
        
        internal System.Nullable<long> PendingItemsCount {
            get {
                return this.pendingItemsCount;
            }
        }
        
        internal System.Nullable<long> PendingItemsType {
            get {
                return this.pendingItemsType;
            }
        }
        
        internal System.Nullable<long> KeyAsset {
            get {
                return this.keyAsset;
            }
        }
        
        internal System.Nullable<long> KeyAssetForeignKey {
            get {
                return this.keyAssetForeignKey;
            }
        }
        
        internal System.Nullable<long> KeyAssetFaceIdentifier {
            get {
                return this.keyAssetFaceIdentifier;
            }
        }
        
        internal System.Nullable<long> KeyAssetFaceThumbnailIndex {
            get {
                return this.keyAssetFaceThumbnailIndex;
            }
        }
        
        internal string Title {
            get {
                return this.title;
            }
        }
        
        /// <summary>
        /// Returns the stored array itself and not a copy, so writing into the returned array
        /// changes this Album's data; Uuid behaves the same way.
        /// </summary>
        internal byte[] ImportSessionId {
            get {
                return this.importSessionId;
            }
        }
        
        internal byte[] Uuid {
            get {
                return this.uuid;
            }
        }
        
        /// <summary>
        /// Returns an empty dictionary when the table has no rows; if any row fails a cast, the
        /// exception propagates and no dictionary is returned, while the using blocks still dispose
        /// the reader and command.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, Album> LoadAlbums(SqliteDatabase database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Collections.Generic.Dictionary<long, Album> ret = new System.Collections.Generic.Dictionary<long, Album>();
            
            // SELECT * gets every column, so the fields below are matched to columns by name
            // rather than by position in the table.
            using (System.Data.Common.DbCommand cmd = database.CreateCommand(@"SELECT * FROM ZGENERICALBUM", connection, transaction)) {
                using System.Data.Common.DbDataReader rdr = cmd.ExecuteReader();
                // Ordinals are looked up once, before the loop, and reused for every row, so the
                // loop does no name lookups.
                int i_Z_PK = rdr.GetOrdinal("Z_PK");
                int i_Z_ENT = rdr.GetOrdinal("Z_ENT");
                int i_Z_OPT = rdr.GetOrdinal("Z_OPT");
                int i_ZCACHEDCOUNT = rdr.GetOrdinal("ZCACHEDCOUNT");
                int i_ZCACHEDPHOTOSCOUNT = rdr.GetOrdinal("ZCACHEDPHOTOSCOUNT");
                int i_ZCACHEDVIDEOSCOUNT = rdr.GetOrdinal("ZCACHEDVIDEOSCOUNT");
                int i_ZKIND = rdr.GetOrdinal("ZKIND");
                int i_ZPENDINGITEMSCOUNT = rdr.GetOrdinal("ZPENDINGITEMSCOUNT");
                int i_ZPENDINGITEMSTYPE = rdr.GetOrdinal("ZPENDINGITEMSTYPE");
                int i_ZKEYASSET = rdr.GetOrdinal("ZKEYASSET");
                int i_Z11_KEYASSET = rdr.GetOrdinal("Z11_KEYASSET");
                int i_ZKEYASSETFACEIDENTIFIER = rdr.GetOrdinal("ZKEYASSETFACEIDENTIFIER");
                int i_ZKEYASSETFACETHUMBNAILINDEX = rdr.GetOrdinal("ZKEYASSETFACETHUMBNAILINDEX");
                int i_ZTITLE = rdr.GetOrdinal("ZTITLE");
                int i_ZIMPORTSESSIONID = rdr.GetOrdinal("ZIMPORTSESSIONID");
                int i_ZUUID = rdr.GetOrdinal("ZUUID");
                while (rdr.Read()) {
                    Album album = new Album();
                    // Each column is copied only when its ordinal is non-negative; otherwise the
                    // field keeps its default from the constructor.
                    if ((0 <= i_Z_PK)) {
                        // The unboxing cast requires the value to be a boxed long: a NULL Z_PK, or
                        // an integer boxed as another type such as int, throws
                        // InvalidCastException and stops the whole load.
                        album.primaryKey = ((long)(rdr.GetValue(i_Z_PK)));
                    }
                    if ((0 <= i_Z_ENT)) {
                        // IsDBNull is checked first because DBNull would fail the conversion
                        // anyway; for example, a Z_ENT holding a boxed long 4 gives 4, NULL gives
                        // null, and a boxed int 4 also gives null instead of throwing.
                        album.entityId = rdr.IsDBNull(i_Z_ENT) ? null : rdr.GetValue(i_Z_ENT) as System.Nullable<long>;
                    }
                    if ((0 <= i_Z_OPT)) {
                        album.optimisticLock = rdr.IsDBNull(i_Z_OPT) ? null : rdr.GetValue(i_Z_OPT) as System.Nullable<long>;
                    }
                    if ((0 <= i_ZCACHEDCOUNT)) {
                        album.cachedCount = rdr.IsDBNull(i_ZCACHEDCOUNT) ? null : rdr.GetValue(i_ZCACHEDCOUNT) as System.Nullable<long>;
                    }
                    if ((0 <= i_ZCACHEDPHOTOSCOUNT)) {
                        album.cachedPhotosCount = rdr.IsDBNull(i_ZCACHEDPHOTOSCOUNT) ? null : rdr.GetValue(i_ZCACHEDPHOTOSCOUNT) as System.Nullable<long>;
                    }
                    if ((0 <= i_ZCACHEDVIDEOSCOUNT)) {
                        album.cachedVideosCount = rdr.IsDBNull(i_ZCACHEDVIDEOSCOUNT) ? null : rdr.GetValue(i_ZCACHEDVIDEOSCOUNT) as System.Nullable<long>;
                    }
                    if ((0 <= i_ZKIND)) {
                        album.kind = rdr.IsDBNull(i_ZKIND) ? null : rdr.GetValue(i_ZKIND) as System.Nullable<long>;
                    }
                    if ((0 <= i_ZPENDINGITEMSCOUNT)) {
                        album.pendingItemsCount = rdr.IsDBNull(i_ZPENDINGITEMSCOUNT) ? null : rdr.GetValue(i_ZPENDINGITEMSCOUNT) as System.Nullable<long>;
                    }
                    if ((0 <= i_ZPENDINGITEMSTYPE)) {
                        album.pendingItemsType = rdr.IsDBNull(i_ZPENDINGITEMSTYPE) ? null : rdr.GetValue(i_ZPENDINGITEMSTYPE) as System.Nullable<long>;
                    }
                    if ((0 <= i_ZKEYASSET)) {
                        album.keyAsset = rdr.IsDBNull(i_ZKEYASSET) ? null : rdr.GetValue(i_ZKEYASSET) as System.Nullable<long>;
                    }
                    // Read separately from ZKEYASSET above; the two columns fill two independent
                    // fields, and either one may be null while the other has a value.
                    if ((0 <= i_Z11_KEYASSET)) {
                        album.keyAssetForeignKey = rdr.IsDBNull(i_Z11_KEYASSET) ? null : rdr.GetValue(i_Z11_KEYASSET) as System.Nullable<long>;
                    }
                    if ((0 <= i_ZKEYASSETFACEIDENTIFIER)) {
                        album.keyAssetFaceIdentifier = rdr.IsDBNull(i_ZKEYASSETFACEIDENTIFIER) ? null : rdr.GetValue(i_ZKEYASSETFACEIDENTIFIER) as System.Nullable<long>;
                    }
                    if ((0 <= i_ZKEYASSETFACETHUMBNAILINDEX)) {
                        album.keyAssetFaceThumbnailIndex = rdr.IsDBNull(i_ZKEYASSETFACETHUMBNAILINDEX) ? null : rdr.GetValue(i_ZKEYASSETFACETHUMBNAILINDEX) as System.Nullable<long>;
                    }
                    if ((0 <= i_ZTITLE)) {
                        album.title = rdr.IsDBNull(i_ZTITLE) ? null : rdr.GetValue(i_ZTITLE) as string;
                    }
                    if ((0 <= i_ZIMPORTSESSIONID)) {
                        // Kept only if the reader returns a byte array; text or any other type
                        // becomes null.
                        album.importSessionId = rdr.IsDBNull(i_ZIMPORTSESSIONID) ? null : rdr.GetValue(i_ZIMPORTSESSIONID) as byte[];
                    }
                    if ((0 <= i_ZUUID)) {
                        album.uuid = rdr.IsDBNull(i_ZUUID) ? null : rdr.GetValue(i_ZUUID) as byte[];
                    }
                    // Uses the indexer instead of Add, so two rows with the same Z_PK do not
                    // throw: with keys 7, 9, 7 the second row 7 replaces the first and the
                    // dictionary ends with two entries.
                    ret[album.primaryKey] = album;
                }
            }
            
            return ret;
        }
    }
}
