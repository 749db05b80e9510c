using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;




namespace PhotoLibrary
{
    /// <summary>
    /// Z_PRIMARYKEY table
    /// </summary>
    internal sealed class PrimaryKey2
    {
        /// <summary>
        /// Z_ENT property
        /// </summary>
        private long entityId;

        /// <summary>
        /// Z_NAME property
        /// </summary>
        private string name;

        /// <summary>
        /// Z_SUPER property
        /// </summary>
        private long? superEntity;

        /// <summary>
        /// Z_MAX property
        /// </summary>
        private long? maxId;

        /// <summary>
        /// Gets value of Z_ENT column
        /// </summary>
        internal long EntityId
        {
            get
            {
                return entityId;
            }
        }

        /// <summary>
        /// Gets value of Z_NAME column
        /// </summary>
        internal string Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// Gets value of Z_SUPER column
        /// </summary>
        internal long? SuperEntity
        {
            get
            {
                return superEntity;
            }
        }

        /// <summary>
        /// Gets value of Z_MAX column
        /// </summary>
        internal long? MaxId
        {
            get
            {
                return maxId;
            }
        }

        /// <summary>
        /// Reads records from the table
        /// </summary>
        internal static Dictionary<long, PrimaryKey2> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
        {
            Dictionary < long, PrimaryKey2> result = new Dictionary<long, PrimaryKey2>();
            // Rows are keyed by Z_ENT, the same number stored in each record's Z_ENT column, so a
            // caller can look up an entity's counter row from a loaded record's EntityId.
            using (DbCommand command = database.CreateCommand("SELECT * FROM Z_PRIMARYKEY", connection, transaction))
            {
                // The reader is disposed at the end of the block, before the command.
                using DbDataReader reader = command.ExecuteReader();
                int entityIdOrdinal = reader.GetOrdinal("Z_ENT");
                int nameOrdinal = reader.GetOrdinal("Z_NAME");
                int superEntityOrdinal = reader.GetOrdinal("Z_SUPER");
                int maxIdOrdinal = reader.GetOrdinal("Z_MAX");
                while(reader.Read())
                {
                    PrimaryKey2 primaryKey = new PrimaryKey2();
                    if(entityIdOrdinal >= 0)
                    {
                        // A NULL or non-Int64 Z_ENT throws here and aborts the whole load.
                        primaryKey.entityId = (long) reader.GetValue(entityIdOrdinal);
                    }
                    if(nameOrdinal >= 0)
                    {
                        primaryKey.name = reader.IsDBNull(nameOrdinal) ? default(string) : reader.GetValue(nameOrdinal) as string;
                    }
                    if(superEntityOrdinal >= 0)
                    {
                        // A NULL Z_SUPER and a value that is not boxed as Int64 both come back as
                        // null, so the two cases cannot be told apart.
                        primaryKey.superEntity = reader.IsDBNull(superEntityOrdinal) ? default(long?) : reader.GetValue(superEntityOrdinal) as long?;
                    }
                    if(maxIdOrdinal >= 0)
                    {
                        // Z_MAX is read as a snapshot taken during this load; later inserts made
                        // through the same connection do not update the loaded record.
                        primaryKey.maxId = reader.IsDBNull(maxIdOrdinal) ? default(long?) : reader.GetValue(maxIdOrdinal) as long?;
                    }
                    // A repeated Z_ENT replaces the earlier row instead of raising an error, and
                    // without a Z_ENT column every row lands under key 0 and only the last row is
                    // kept.
                    result[primaryKey.entityId] = primaryKey;
                }
            }
            return result;
        }


    }
}
