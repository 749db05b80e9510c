/*
 * Loads every row of ZKEYWORD into Keyword2 objects holding only the Z_PK, Z_ENT, Z_OPT and ZTITLE
 * values, keyed by Z_PK. LoadKeywords runs one SELECT * through the given database, connection and
 * optional transaction. It looks up the four ordinals once and fills a new instance per row, which
 * the read-only getters then expose.
 */
namespace PhotoLibrary
{
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Runtime.CompilerServices;


    internal sealed class Keyword2
    {
        private long primaryKey;
        private long? entityId;
        private long? optimisticLockVersion;
        private string title;

        internal long PrimaryKey
        {
            get
            {
                return this.primaryKey;
            }
        }

        internal long? EntityId
        {
            get
            {
                return this.entityId;
            }
        }

        internal long? OptimisticLockVersion
        {
            get
            {
                return this.optimisticLockVersion;
            }
        }

        internal string Title
        {
            get
            {
                return this.title;
            }
        }

        /// <summary>
        /// Returns a fresh dictionary each call; the connection and transaction are not closed or
        /// disposed here.
        /// </summary>
        internal static Dictionary<long, Keyword2> LoadKeywords(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
        {
            Dictionary<long, Keyword2> selectResult = new Dictionary<long, Keyword2>();
            using (DbCommand command = database.CreateCommand("SELECT * FROM ZKEYWORD" , connection, transaction))
            {
                using DbDataReader reader = command.ExecuteReader();
                int primaryKeyOrdinal = reader.GetOrdinal("Z_PK");
                int entityIdOrdinal = reader.GetOrdinal("Z_ENT");
                int optimisticLockVersionOrdinal = reader.GetOrdinal("Z_OPT");
                int titleOrdinal = reader.GetOrdinal("ZTITLE");
                while (reader.Read())
                {
                    Keyword2 item = new Keyword2();
                    if (primaryKeyOrdinal >= 0)
                    {
                        // Unguarded unboxing cast: a NULL or non-long Z_PK throws and aborts the
                        // whole load.
                        item.primaryKey = (long) reader.GetValue(primaryKeyOrdinal);
                    }
                    if (entityIdOrdinal >= 0)
                    {
                        item.entityId = reader.IsDBNull(entityIdOrdinal) ? null : (reader.GetValue(entityIdOrdinal) as long?);
                    }
                    if (optimisticLockVersionOrdinal >= 0)
                    {
                        item.optimisticLockVersion = reader.IsDBNull(optimisticLockVersionOrdinal) ? null : (reader.GetValue(optimisticLockVersionOrdinal) as long?);
                    }
                    if (titleOrdinal >= 0)
                    {
                        // A NULL or non-string title becomes null, but the keyword is still added,
                        // so callers must expect null titles.
                        item.title = reader.IsDBNull(titleOrdinal) ? null : (reader.GetValue(titleOrdinal) as string);
                    }
                    // A repeated Z_PK replaces the earlier item; an empty table returns an empty
                    // dictionary.
                    selectResult[item.primaryKey] = item;
                }
            }
            return selectResult;
        }
    }
}
