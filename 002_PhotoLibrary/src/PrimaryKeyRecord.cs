/*
 * Loads Z_PRIMARYKEY into PrimaryKeyRecord objects keyed by Z_ENT. LoadPrimaryKeys resolves the
 * four ordinals once and fills one record per row. NULL in Z_NAME, Z_SUPER and Z_MAX becomes null,
 * and the properties only return the stored fields.
 */
namespace PhotoLibrary {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    
    
    #pragma warning disable 1591

    internal sealed class PrimaryKeyRecord
    {
        /// <summary>
        /// The dictionary key comes from Z_ENT rather than a Z_PK column, so this field is a plain
        /// long and stays 0 if its ordinal guard is skipped.
        /// </summary>
        private long _Z_ENT;
        private string _Z_NAME;
        private Nullable<long> _Z_SUPER;
        private Nullable<long> _Z_MAX;
        
        internal long EntityId
        {
            get
            {
                return this._Z_ENT;
            }
        }
        
        internal string EntityName
        {
            get
            {
                return this._Z_NAME;
            }
        }
        
        internal Nullable<long> SuperEntity
        {
            get
            {
                return this._Z_SUPER;
            }
        }
        
        internal Nullable<long> MaxEntityId
        {
            get
            {
                return this._Z_MAX;
            }
        }
        
        internal static System.Collections.Generic.Dictionary<long, PrimaryKeyRecord> LoadPrimaryKeys(SqliteDatabase factory, System.Data.Common.DbConnection connection, DbTransaction transaction = null)
        {
            System.Collections.Generic.Dictionary<long, PrimaryKeyRecord> result = new System.Collections.Generic.Dictionary<long, PrimaryKeyRecord>();
            using (System.Data.Common.DbCommand command = factory.CreateCommand("SELECT * FROM Z_PRIMARYKEY" , connection, transaction))
            {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                System.Int32 indexZ_ENT = reader.GetOrdinal("Z_ENT");
                System.Int32 indexZ_NAME = reader.GetOrdinal("Z_NAME");
                System.Int32 indexZ_SUPER = reader.GetOrdinal("Z_SUPER");
                System.Int32 indexZ_MAX = reader.GetOrdinal("Z_MAX");
                while (reader.Read())
                {
                    PrimaryKeyRecord item = new PrimaryKeyRecord();
                    // Z_ENT is read first because it alone is non-nullable and becomes the
                    // dictionary key.
                    if (indexZ_ENT >= 0)
                    {
                        // A DBNull or non-long Z_ENT throws InvalidCastException at this unboxing
                        // cast.
                        item._Z_ENT = ((long)(reader.GetValue(indexZ_ENT)));
                    }
                    if (indexZ_NAME >= 0)
                    {
                        item._Z_NAME = reader.IsDBNull(indexZ_NAME) ? null : reader.GetValue(indexZ_NAME) as string;
                    }
                    if (indexZ_SUPER >= 0)
                    {
                        // Z_SUPER and Z_MAX are read with as, so a NULL, or a value boxed as
                        // anything but long, gives null rather than an error.
                        item._Z_SUPER = reader.IsDBNull(indexZ_SUPER) ? null : reader.GetValue(indexZ_SUPER) as System.Nullable<long>;
                    }
                    if (indexZ_MAX >= 0)
                    {
                        item._Z_MAX = reader.IsDBNull(indexZ_MAX) ? null : reader.GetValue(indexZ_MAX) as System.Nullable<long>;
                    }
                    // Each Z_ENT keeps only its last row, because the indexer overwrites existing
                    // keys instead of throwing.
                    result[item._Z_ENT] = item;
                }
            }
            return result;
        }
    }
    
    #pragma warning restore 1591
}
