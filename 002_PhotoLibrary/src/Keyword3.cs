using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;




namespace PhotoLibrary
{
    /// <summary>
    /// ZKEYWORD table
    /// </summary>
    internal sealed class Keyword3
    {
        /// <summary>
        /// Z_PK property
        /// </summary>
        private long id;

        /// <summary>
        /// Z_ENT property
        /// </summary>
        private long? entityId;

        /// <summary>
        /// Z_OPT property
        /// </summary>
        private long? version;

        /// <summary>
        /// ZTITLE property
        /// </summary>
        private string title;

        /// <summary>
        /// Gets value of Z_PK column
        /// </summary>
        internal long Id
        {
            get
            {
                return id;
            }
        }

        /// <summary>
        /// Gets value of Z_ENT column
        /// </summary>
        internal long? EntityId
        {
            get
            {
                return entityId;
            }
        }

        /// <summary>
        /// Gets value of Z_OPT column
        /// </summary>
        internal long? Version
        {
            get
            {
                return version;
            }
        }

        /// <summary>
        /// Gets value of ZTITLE column
        /// </summary>
        internal string Title
        {
            get
            {
                return title;
            }
        }

        /// <summary>
        /// Reads records from the table
        /// </summary>
        internal static Dictionary<long, Keyword3> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
        {
            // Records are keyed by Z_PK, so the map holds one entry per distinct key; a later row
            // with a key already seen replaces the earlier one instead of raising an error.
            Dictionary < long, Keyword3> result = new Dictionary<long, Keyword3>();
            using (DbCommand command = database.CreateCommand("SELECT * FROM ZKEYWORD", connection, transaction))
            {
                // The reader is disposed at the end of the block, before the command.
                using DbDataReader reader = command.ExecuteReader();
                int idOrdinal = reader.GetOrdinal("Z_PK");
                int entityIdOrdinal = reader.GetOrdinal("Z_ENT");
                int versionOrdinal = reader.GetOrdinal("Z_OPT");
                int titleOrdinal = reader.GetOrdinal("ZTITLE");
                while(reader.Read())
                {
                    Keyword3 keyword = new Keyword3();
                    if(idOrdinal >= 0)
                    {
                        // A NULL or non-Int64 Z_PK throws here and aborts the whole load.
                        keyword.id = (long) reader.GetValue(idOrdinal);
                    }
                    if(entityIdOrdinal >= 0)
                    {
                        // The "as long?" conversion yields null for any value not boxed as Int64,
                        // so a wrongly typed value reads as missing instead of throwing.
                        keyword.entityId = reader.IsDBNull(entityIdOrdinal) ? default(long?) : reader.GetValue(entityIdOrdinal) as long?;
                    }
                    if(versionOrdinal >= 0)
                    {
                        keyword.version = reader.IsDBNull(versionOrdinal) ? default(long?) : reader.GetValue(versionOrdinal) as long?;
                    }
                    if(titleOrdinal >= 0)
                    {
                        keyword.title = reader.IsDBNull(titleOrdinal) ? default(string) : reader.GetValue(titleOrdinal) as string;
                    }
                    // Without a Z_PK column all keywords share key 0 and only the last row is
                    // kept.
                    result[keyword.id] = keyword;
                }
            }
            return result;
        }


    }
}
