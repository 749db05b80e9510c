/*
 * Loads every row of the Z_5ALBUMLISTS join table as an AlbumListLink, each tying a Z_5ALBUMS
 * value to a Z_3ALBUMLISTS value with an optional Z_FOK_5ALBUMS value. The links come back in a
 * list in the order the reader returns them, and duplicate rows stay as separate entries.
 */
namespace PhotoLibrary {
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    
    
    internal sealed class AlbumListLink {
        
        private long albumId;
        
        private long albumListId;
        
        private System.Nullable<long> albumOrdering;
        
        public AlbumListLink() {
        }
        
        internal long AlbumId {
            get {
                return this.albumId;
            }
        }
        
        internal long AlbumListId {
            get {
                return this.albumListId;
            }
        }
        
        internal System.Nullable<long> AlbumOrdering {
            get {
                return this.albumOrdering;
            }
        }
        
        /// <summary>
        /// An empty table gives an empty list; a failing cast gives an exception instead of a
        /// partial list.
        /// </summary>
        internal static System.Collections.Generic.List<AlbumListLink> LoadAlbumListLinks(SqliteDatabase database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Collections.Generic.List<AlbumListLink> ret = new System.Collections.Generic.List<AlbumListLink>();
            
            // The column positions are looked up by name from the SELECT * result, so a change in
            // the table's column order does not affect the mapping.
            using (System.Data.Common.DbCommand cmd = database.CreateCommand(@"SELECT * FROM Z_5ALBUMLISTS", connection, transaction)) {
                using System.Data.Common.DbDataReader rdr = cmd.ExecuteReader();
                int i_Z_5ALBUMS = rdr.GetOrdinal("Z_5ALBUMS");
                int i_Z_3ALBUMLISTS = rdr.GetOrdinal("Z_3ALBUMLISTS");
                int i_Z_FOK_5ALBUMS = rdr.GetOrdinal("Z_FOK_5ALBUMS");
                while (rdr.Read()) {
                    AlbumListLink link = new AlbumListLink();
                    if ((0 <= i_Z_5ALBUMS)) {
                        // Requires a non-null value boxed as long, for example 12L; NULL or a
                        // boxed int throws InvalidCastException.
                        link.albumId = ((long)(rdr.GetValue(i_Z_5ALBUMS)));
                    }
                    if ((0 <= i_Z_3ALBUMLISTS)) {
                        link.albumListId = ((long)(rdr.GetValue(i_Z_3ALBUMLISTS)));
                    }
                    if ((0 <= i_Z_FOK_5ALBUMS)) {
                        // Null both for SQL NULL and for any value that is not a boxed long.
                        link.albumOrdering = rdr.IsDBNull(i_Z_FOK_5ALBUMS) ? null : rdr.GetValue(i_Z_FOK_5ALBUMS) as System.Nullable<long>;
                    }
                    // Every row is added with no duplicate check.
                    ret.Add(link);
                }
            }
            
            return ret;
        }
    }
}
