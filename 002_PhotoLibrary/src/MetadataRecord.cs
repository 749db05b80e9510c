/*
 * Reads the Z_METADATA table into MetadataRecord objects keyed by Z_VERSION. Each record exposes
 * the version, the Z_UUID text and the Z_PLIST blob through read-only properties. LoadMetadata
 * looks up the three ordinals once, then fills one record per row.
 */
namespace PhotoLibrary {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    
    
    #pragma warning disable 1591

    internal sealed class MetadataRecord
    {
        private long _Z_VERSION;
        private string _Z_UUID;
        private byte[] _Z_PLIST;
        
        internal long Version
        {
            get
            {
                return this._Z_VERSION;
            }
        }
        
        internal string Uuid
        {
            get
            {
                return this._Z_UUID;
            }
        }
        
        /// <summary>
        /// Hands out the stored array itself, so changes to it show up in this record.
        /// </summary>
        internal byte[] PropertyList
        {
            get
            {
                return this._Z_PLIST;
            }
        }
        
        internal static System.Collections.Generic.Dictionary<long, MetadataRecord> LoadMetadata(SqliteDatabase factory, System.Data.Common.DbConnection connection, DbTransaction transaction = null)
        {
            System.Collections.Generic.Dictionary<long, MetadataRecord> result = new System.Collections.Generic.Dictionary<long, MetadataRecord>();
            using (System.Data.Common.DbCommand command = factory.CreateCommand("SELECT * FROM Z_METADATA" , connection, transaction))
            {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                System.Int32 indexZ_VERSION = reader.GetOrdinal("Z_VERSION");
                System.Int32 indexZ_UUID = reader.GetOrdinal("Z_UUID");
                System.Int32 indexZ_PLIST = reader.GetOrdinal("Z_PLIST");
                while (reader.Read())
                {
                    MetadataRecord item = new MetadataRecord();
                    if (indexZ_VERSION >= 0)
                    {
                        // Z_VERSION also serves as the dictionary key and is unboxed with a cast,
                        // so a NULL or non-long value throws here.
                        item._Z_VERSION = ((long)(reader.GetValue(indexZ_VERSION)));
                    }
                    if (indexZ_UUID >= 0)
                    {
                        item._Z_UUID = reader.IsDBNull(indexZ_UUID) ? null : reader.GetValue(indexZ_UUID) as string;
                    }
                    if (indexZ_PLIST >= 0)
                    {
                        // The blob is kept unparsed; a value that is not a byte array loads as
                        // null.
                        item._Z_PLIST = reader.IsDBNull(indexZ_PLIST) ? null : reader.GetValue(indexZ_PLIST) as byte[];
                    }
                    // Rows sharing a version collapse to the last one read: two rows with
                    // Z_VERSION 1 give a single entry.
                    result[item._Z_VERSION] = item;
                }
            }
            return result;
        }
    }
    
    #pragma warning restore 1591
}
