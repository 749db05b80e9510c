/*
 * Loads the ZALBUMLIST rows into read-only objects via LoadAll. LoadAll runs SELECT * on the given
 * connection and optional transaction, finds each column's ordinal once and copies each row's five
 * values into a new instance. The result maps each row's key to its object. SQL NULL and values of
 * an unexpected type both read back as null.
 */
using System.Data.Common;
using System.Collections.Generic;

namespace PhotoLibrary
{
    // Holds one row of the ZALBUMLIST table; LoadAll reads every row of it,
    // keyed by Z_PK.
    internal sealed class AlbumList
    {
        #region Fields
        private long primaryKey ;
        private long? entityType = default(long?) ;
        private long? optionVersion = default(long?) ;
        private long? identifier = default(long?) ;
        private long? pendingItemsCount = default(long?) ;
        
        #endregion
        #region Constructor
        /// <summary>
        /// Leaves primaryKey at 0 and the other four fields null; only LoadAll assigns values
        /// afterwards.
        /// </summary>
        public AlbumList()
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

        internal long? PendingItemsCount
        {
            get { return pendingItemsCount ; }
        }


        #endregion

        /// <summary>
        /// Scans the whole table in one pass with no filtering, and an empty table gives an empty
        /// dictionary.
        /// </summary>
        internal static Dictionary<long, AlbumList> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
        {
            Dictionary<long, AlbumList> albumLists = new Dictionary<long, AlbumList>();
            using (DbCommand command = database.CreateCommand(@"SELECT * FROM ZALBUMLIST", connection, transaction))
            {
                using DbDataReader reader = command.ExecuteReader();
                // Resolved before any row is read. A negative ordinal skips that column on every
                // row, leaving its field null, or 0 for the key.
                int primaryKeyOrdinal = reader.GetOrdinal(@"Z_PK");
                int entityTypeOrdinal = reader.GetOrdinal(@"Z_ENT");
                int optionVersionOrdinal = reader.GetOrdinal(@"Z_OPT");
                int identifierOrdinal = reader.GetOrdinal(@"ZIDENTIFIER");
                int pendingItemsCountOrdinal = reader.GetOrdinal(@"ZPENDINGITEMSCOUNT");
                while (reader.Read())
                {
                    AlbumList albumList = new AlbumList();
                    if (primaryKeyOrdinal >= 0)
                    {
                        // A direct unboxing cast, so Z_PK must arrive as a boxed long. A NULL
                        // throws and aborts the whole load.
                        albumList.primaryKey = (long)reader.GetValue(primaryKeyOrdinal);

                    }
                    if (entityTypeOrdinal >= 0)
                    {
                        albumList.entityType = reader.IsDBNull(entityTypeOrdinal) ? default(long?) : reader.GetValue(entityTypeOrdinal) as long?;

                    }
                    if (optionVersionOrdinal >= 0)
                    {
                        albumList.optionVersion = reader.IsDBNull(optionVersionOrdinal) ? default(long?) : reader.GetValue(optionVersionOrdinal) as long?;

                    }
                    if (identifierOrdinal >= 0)
                    {
                        albumList.identifier = reader.IsDBNull(identifierOrdinal) ? default(long?) : reader.GetValue(identifierOrdinal) as long?;

                    }
                    if (pendingItemsCountOrdinal >= 0)
                    {
                        // A count that is NULL in the database and one that is not a boxed long
                        // both become null, so null does not tell the two apart.
                        albumList.pendingItemsCount = reader.IsDBNull(pendingItemsCountOrdinal) ? default(long?) : reader.GetValue(pendingItemsCountOrdinal) as long?;

                    }

                    // A later row with the same key overwrites the earlier entry instead of
                    // throwing.
                    albumLists[albumList.primaryKey] = albumList;
                }
            }

            return albumLists;
        }
    }
}
