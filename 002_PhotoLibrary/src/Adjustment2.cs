/*
 * Reads the ZADJUSTMENT rows into read-only objects through the static LoadAll, which is the only
 * code that writes an instance's fields. LoadAll builds a SELECT * command through the supplied
 * SqliteDatabase on the caller's connection and optional transaction. It resolves each column's
 * ordinal once, copies every row into a new object and files that object in a dictionary under its
 * key. Nullable columns come back as null on SQL NULL, and the getters return whatever the load
 * stored.
 */
using System.Data.Common;
using System.Collections.Generic;

namespace PhotoLibrary
{
    // Holds one row of the ZADJUSTMENT table; LoadAll reads every row of it,
    // keyed by Z_PK.
    internal sealed class Adjustment2
    {
        #region Fields
        private long primaryKey ;
        private long? entityType = default(long?) ;
        private long? optionVersion = default(long?) ;
        private long? identifier = default(long?) ;
        private long? assetKey = default(long?) ;
        private long? asset23Key = default(long?) ;
        private long? foreignAssetKey = default(long?) ;
        private string filterName = default(string) ;
        /// <summary>
        /// Kept as the raw byte array read from the column; the FilterSettings getter returns this
        /// same array, so a caller's edits to it change it here too.
        /// </summary>
        private byte[] filterSettings = default(byte[]) ;
        
        #endregion
        #region Constructor
        public Adjustment2()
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

        internal long? Identifier
        {
            get { return identifier ; }
        }

        internal long? AssetKey
        {
            get { return assetKey ; }
        }

        internal long? Asset23Key
        {
            get { return asset23Key ; }
        }

        internal long? ForeignAssetKey
        {
            get { return foreignAssetKey ; }
        }

        internal string FilterName
        {
            get { return filterName ; }
        }

        internal byte[] FilterSettings
        {
            get { return filterSettings ; }
        }

        #endregion

        /// <summary>
        /// The transaction, null by default, goes straight to CreateCommand along with the
        /// connection. An empty table yields an empty dictionary.
        /// </summary>
        internal static Dictionary<long, Adjustment2> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
        {
            Dictionary<long, Adjustment2> adjustments = new Dictionary<long, Adjustment2>();
            // The reader's using declaration sits inside this block, so the reader is disposed
            // first and the command right after, before the dictionary is returned.
            using (DbCommand command = database.CreateCommand(@"SELECT * FROM ZADJUSTMENT", connection, transaction))
            {
                using DbDataReader reader = command.ExecuteReader();
                // Ordinals are looked up once, before the loop, so each row is read by integer
                // index. A negative ordinal makes the matching field keep its default on every
                // row.
                int primaryKeyOrdinal = reader.GetOrdinal(@"Z_PK");
                int entityTypeOrdinal = reader.GetOrdinal(@"Z_ENT");
                int optionVersionOrdinal = reader.GetOrdinal(@"Z_OPT");
                int identifierOrdinal = reader.GetOrdinal(@"ZIDENTIFIER");
                int assetKeyOrdinal = reader.GetOrdinal(@"ZASSET");
                int asset23KeyOrdinal = reader.GetOrdinal(@"Z23_ASSET");
                int foreignAssetKeyOrdinal = reader.GetOrdinal(@"Z_FOK_ASSET");
                int filterNameOrdinal = reader.GetOrdinal(@"ZFILTERNAME");
                int filterSettingsOrdinal = reader.GetOrdinal(@"ZFILTERSETTINGS");
                while (reader.Read())
                {
                    Adjustment2 adjustment = new Adjustment2();
                    if (primaryKeyOrdinal >= 0)
                    {
                        // This is a direct unboxing with no NULL check, so the value must be a
                        // boxed long. A NULL or any other type throws InvalidCastException and
                        // ends the whole load.
                        adjustment.primaryKey = (long)reader.GetValue(primaryKeyOrdinal);

                    }
                    if (entityTypeOrdinal >= 0)
                    {
                        // The as long? conversion yields null for anything that is not a boxed
                        // long. For example, a boxed int 5 or a double 2.0 becomes null rather
                        // than 5 or 2.
                        adjustment.entityType = reader.IsDBNull(entityTypeOrdinal) ? default(long?) : reader.GetValue(entityTypeOrdinal) as long?;

                    }
                    if (optionVersionOrdinal >= 0)
                    {
                        adjustment.optionVersion = reader.IsDBNull(optionVersionOrdinal) ? default(long?) : reader.GetValue(optionVersionOrdinal) as long?;

                    }
                    if (identifierOrdinal >= 0)
                    {
                        adjustment.identifier = reader.IsDBNull(identifierOrdinal) ? default(long?) : reader.GetValue(identifierOrdinal) as long?;

                    }
                    if (assetKeyOrdinal >= 0)
                    {
                        adjustment.assetKey = reader.IsDBNull(assetKeyOrdinal) ? default(long?) : reader.GetValue(assetKeyOrdinal) as long?;

                    }
                    if (asset23KeyOrdinal >= 0)
                    {
                        adjustment.asset23Key = reader.IsDBNull(asset23KeyOrdinal) ? default(long?) : reader.GetValue(asset23KeyOrdinal) as long?;

                    }
                    if (foreignAssetKeyOrdinal >= 0)
                    {
                        adjustment.foreignAssetKey = reader.IsDBNull(foreignAssetKeyOrdinal) ? default(long?) : reader.GetValue(foreignAssetKeyOrdinal) as long?;

                    }
                    if (filterNameOrdinal >= 0)
                    {
                        adjustment.filterName = reader.IsDBNull(filterNameOrdinal) ? null : reader.GetValue(filterNameOrdinal) as string;

                    }
                    if (filterSettingsOrdinal >= 0)
                    {
                        adjustment.filterSettings = reader.IsDBNull(filterSettingsOrdinal) ? null : reader.GetValue(filterSettingsOrdinal) as byte[];

                    }

                    // Indexer assignment, not Add, so a repeated key replaces the earlier object:
                    // two rows with key 7 leave only the second. With a negative Z_PK ordinal
                    // every row shares key 0, so only the last row remains.
                    adjustments[adjustment.primaryKey] = adjustment;
                }
            }

            return adjustments;
        }
    }
}
