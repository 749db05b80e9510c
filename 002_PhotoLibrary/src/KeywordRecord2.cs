/*
 * Loads the ZKEYWORD table into read-only KeywordRecord2 objects, one per row, keyed by Z_PK.
 * LoadKeywords resolves the four column ordinals once, then copies each row into a new record,
 * mapping NULL to null. The fields are written nowhere else, and the getters only return them.
 */
namespace PhotoLibrary {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    
    
    #pragma warning disable 1591

    internal sealed class KeywordRecord2
    {
        private long _Z_PK;
        private Nullable<long> _Z_ENT;
        private Nullable<long> _Z_OPT;
        private string _ZTITLE;
        
        internal long PrimaryKey
        {
            get
            {
                return this._Z_PK;
            }
        }
        
        internal Nullable<long> EntityId
        {
            get
            {
                return this._Z_ENT;
            }
        }
        
        internal Nullable<long> OptionId
        {
            get
            {
                return this._Z_OPT;
            }
        }
        
        internal string Title
        {
            get
            {
                return this._ZTITLE;
            }
        }
        
        /// <summary>
        /// Returns an empty dictionary for an empty table. The reader and command are disposed on
        /// both normal exit and exception.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, KeywordRecord2> LoadKeywords(SqliteDatabase factory, System.Data.Common.DbConnection connection, DbTransaction transaction = null)
        {
            System.Collections.Generic.Dictionary<long, KeywordRecord2> result = new System.Collections.Generic.Dictionary<long, KeywordRecord2>();
            using (System.Data.Common.DbCommand command = factory.CreateCommand("SELECT * FROM ZKEYWORD" , connection, transaction))
            {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                System.Int32 indexZ_PK = reader.GetOrdinal("Z_PK");
                System.Int32 indexZ_ENT = reader.GetOrdinal("Z_ENT");
                System.Int32 indexZ_OPT = reader.GetOrdinal("Z_OPT");
                System.Int32 indexZTITLE = reader.GetOrdinal("ZTITLE");
                while (reader.Read())
                {
                    KeywordRecord2 item = new KeywordRecord2();
                    if (indexZ_PK >= 0)
                    {
                        // This unboxing cast throws for a DBNull or non-long key. The nullable
                        // columns below fall back to null on a type mismatch instead.
                        item._Z_PK = ((long)(reader.GetValue(indexZ_PK)));
                    }
                    if (indexZ_ENT >= 0)
                    {
                        item._Z_ENT = reader.IsDBNull(indexZ_ENT) ? null : reader.GetValue(indexZ_ENT) as System.Nullable<long>;
                    }
                    if (indexZ_OPT >= 0)
                    {
                        item._Z_OPT = reader.IsDBNull(indexZ_OPT) ? null : reader.GetValue(indexZ_OPT) as System.Nullable<long>;
                    }
                    if (indexZTITLE >= 0)
                    {
                        // A title stored as anything other than text loads as null because of the
                        // as string conversion.
                        item._ZTITLE = reader.IsDBNull(indexZTITLE) ? null : reader.GetValue(indexZTITLE) as string;
                    }
                    // Assigning through the indexer lets a repeated Z_PK replace the earlier
                    // record instead of throwing.
                    result[item._Z_PK] = item;
                }
            }
            return result;
        }
    }
    
    #pragma warning restore 1591
}
