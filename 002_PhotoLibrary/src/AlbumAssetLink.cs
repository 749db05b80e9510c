/*
 * Reads every row of the Z_6ASSETS join table into AlbumAssetLink objects, each pairing a
 * Z_6ALBUMS value with a Z_11ASSETS value and an optional Z_FOK_11ASSETS value. They are returned
 * as a list, so rows that repeat the same pair are all kept.
 */
namespace PhotoLibrary {
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    
    
    internal sealed class AlbumAssetLink {
        
        private long albumId;
        
        private long assetId;
        
        private System.Nullable<long> assetOrdering;
        
        public AlbumAssetLink() {
        }
        
        internal long AlbumId {
            get {
                return this.albumId;
            }
        }
        
        internal long AssetId {
            get {
                return this.assetId;
            }
        }
        
        internal System.Nullable<long> AssetOrdering {
            get {
                return this.assetOrdering;
            }
        }
        
        /// <summary>
        /// Returns an empty list for an empty table; because it is a list and not a dictionary,
        /// nothing is keyed or merged.
        /// </summary>
        internal static System.Collections.Generic.List<AlbumAssetLink> LoadAlbumAssetLinks(SqliteDatabase database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Collections.Generic.List<AlbumAssetLink> ret = new System.Collections.Generic.List<AlbumAssetLink>();
            
            using (System.Data.Common.DbCommand cmd = database.CreateCommand(@"SELECT * FROM Z_6ASSETS", connection, transaction)) {
                using System.Data.Common.DbDataReader rdr = cmd.ExecuteReader();
                int i_Z_6ALBUMS = rdr.GetOrdinal("Z_6ALBUMS");
                int i_Z_11ASSETS = rdr.GetOrdinal("Z_11ASSETS");
                int i_Z_FOK_11ASSETS = rdr.GetOrdinal("Z_FOK_11ASSETS");
                while (rdr.Read()) {
                    AlbumAssetLink link = new AlbumAssetLink();
                    if ((0 <= i_Z_6ALBUMS)) {
                        // Both id columns use a direct unboxing cast, so a NULL or non-long value
                        // throws InvalidCastException and aborts the load.
                        link.albumId = ((long)(rdr.GetValue(i_Z_6ALBUMS)));
                    }
                    if ((0 <= i_Z_11ASSETS)) {
                        link.assetId = ((long)(rdr.GetValue(i_Z_11ASSETS)));
                    }
                    if ((0 <= i_Z_FOK_11ASSETS)) {
                        // Null when NULL, or when the value is not a boxed long.
                        link.assetOrdering = rdr.IsDBNull(i_Z_FOK_11ASSETS) ? null : rdr.GetValue(i_Z_FOK_11ASSETS) as System.Nullable<long>;
                    }
                    // Links are appended in the order the reader returns rows, and without an
                    // ORDER BY the SQL query itself does not fix that order.
                    ret.Add(link);
                }
            }
            
            return ret;
        }
    }
}
