/*
 * Reads every row of the ZFACE table into Face4 objects and returns them in a dictionary keyed by
 * Z_PK. LoadFaces finds the column ordinals once, then for each row copies each column into a
 * private field: Z_PK with a direct cast, the other integer columns as nullable longs, and
 * ZALBUMUUID and ZRELATIVERECTVALUE as raw byte arrays that are not interpreted here. The getters
 * only read these fields, and only LoadFaces assigns them. The connection and optional transaction
 * come from the caller and go unchanged to CreateCommand.
 */
namespace PhotoLibrary {
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    
    
    internal sealed class Face4 {
        
        /// <summary>
        /// Filled by a direct cast and used as the dictionary key, so a row with a NULL Z_PK stops
        /// the load instead of producing a face with key 0.
        /// </summary>
        private long primaryKey;
        
        private System.Nullable<long> entityId;
        
        private System.Nullable<long> optimisticLock;
        
        private System.Nullable<long> identifier;
        
        private System.Nullable<long> assetId;
        
        private System.Nullable<long> assetForeignKey;
        
        /// <summary>
        /// Both byte array fields hold whatever array the reader returns, or null when the column
        /// is NULL or not returned as a byte array, and their getters return that same array
        /// reference.
        /// </summary>
        private byte[] albumUuid;
        
        private byte[] relativeRectValue;
        
        /// <summary>
        /// Starts with primaryKey 0 and every other field null, and any column whose ordinal is
        /// negative leaves its field that way.
        /// </summary>
        public Face4() {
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
        
        internal System.Nullable<long> Identifier {
            get {
                return this.identifier;
            }
        }
        
        internal System.Nullable<long> AssetId {
            get {
                return this.assetId;
            }
        }
        
        internal System.Nullable<long> AssetForeignKey {
            get {
                return this.assetForeignKey;
            }
        }
        
        internal byte[] AlbumUuid {
            get {
                return this.albumUuid;
            }
        }
        
        internal byte[] RelativeRectValue {
            get {
                return this.relativeRectValue;
            }
        }
        
        /// <summary>
        /// Returns an empty dictionary when ZFACE has no rows; an exception from any row leaves the
        /// caller with no result, and the using blocks still dispose the reader and command.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, Face4> LoadFaces(SqliteDatabase database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Collections.Generic.Dictionary<long, Face4> ret = new System.Collections.Generic.Dictionary<long, Face4>();
            
            using (System.Data.Common.DbCommand cmd = database.CreateCommand(@"SELECT * FROM ZFACE", connection, transaction)) {
                using System.Data.Common.DbDataReader rdr = cmd.ExecuteReader();
                // Ordinals are resolved once from the SELECT * result and reused for every row
                // read below.
                int i_Z_PK = rdr.GetOrdinal("Z_PK");
                int i_Z_ENT = rdr.GetOrdinal("Z_ENT");
                int i_Z_OPT = rdr.GetOrdinal("Z_OPT");
                int i_ZIDENTIFIER = rdr.GetOrdinal("ZIDENTIFIER");
                int i_ZASSET = rdr.GetOrdinal("ZASSET");
                int i_Z11_ASSET = rdr.GetOrdinal("Z11_ASSET");
                int i_ZALBUMUUID = rdr.GetOrdinal("ZALBUMUUID");
                int i_ZRELATIVERECTVALUE = rdr.GetOrdinal("ZRELATIVERECTVALUE");
                while (rdr.Read()) {
                    Face4 face = new Face4();
                    if ((0 <= i_Z_PK)) {
                        // An unboxing cast that accepts only a boxed long; a boxed int or DBNull
                        // throws InvalidCastException.
                        face.primaryKey = ((long)(rdr.GetValue(i_Z_PK)));
                    }
                    if ((0 <= i_Z_ENT)) {
                        face.entityId = rdr.IsDBNull(i_Z_ENT) ? null : rdr.GetValue(i_Z_ENT) as System.Nullable<long>;
                    }
                    if ((0 <= i_Z_OPT)) {
                        face.optimisticLock = rdr.IsDBNull(i_Z_OPT) ? null : rdr.GetValue(i_Z_OPT) as System.Nullable<long>;
                    }
                    if ((0 <= i_ZIDENTIFIER)) {
                        face.identifier = rdr.IsDBNull(i_ZIDENTIFIER) ? null : rdr.GetValue(i_ZIDENTIFIER) as System.Nullable<long>;
                    }
                    if ((0 <= i_ZASSET)) {
                        // ZASSET and Z11_ASSET fill two separate fields; for example, ZASSET NULL
                        // with Z11_ASSET holding 11L gives AssetId null and AssetForeignKey 11.
                        face.assetId = rdr.IsDBNull(i_ZASSET) ? null : rdr.GetValue(i_ZASSET) as System.Nullable<long>;
                    }
                    if ((0 <= i_Z11_ASSET)) {
                        face.assetForeignKey = rdr.IsDBNull(i_Z11_ASSET) ? null : rdr.GetValue(i_Z11_ASSET) as System.Nullable<long>;
                    }
                    if ((0 <= i_ZALBUMUUID)) {
                        face.albumUuid = rdr.IsDBNull(i_ZALBUMUUID) ? null : rdr.GetValue(i_ZALBUMUUID) as byte[];
                    }
                    if ((0 <= i_ZRELATIVERECTVALUE)) {
                        // The bytes are stored as they are, and any parsing of them is left to
                        // whoever reads RelativeRectValue.
                        face.relativeRectValue = rdr.IsDBNull(i_ZRELATIVERECTVALUE) ? null : rdr.GetValue(i_ZRELATIVERECTVALUE) as byte[];
                    }
                    // Assignment through the indexer means a repeated Z_PK replaces the earlier
                    // face instead of throwing, so the dictionary holds one face per distinct key.
                    ret[face.primaryKey] = face;
                }
            }
            
            return ret;
        }
    }
}
