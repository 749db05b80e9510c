/*
 * Reads the Z_METADATA table into Metadata objects keyed by their Z_VERSION value. It runs one
 * SELECT *, resolves ordinals once, and creates a new instance per row, setting private fields
 * only when a column's ordinal is non-negative. The properties have no setters, so values come
 * only from LoadAll.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;




namespace PhotoLibrary
{
    /// <summary>
    /// Z_METADATA table
    /// </summary>
    internal sealed class Metadata
    {
        /// <summary>
        /// Z_VERSION property
        /// </summary>
        private long version;

        /// <summary>
        /// Z_UUID property
        /// </summary>
        private string uuid;

        /// <summary>
        /// Z_PLIST property
        /// </summary>
        private byte[] propertyList;

        /// <summary>
        /// Gets value of Z_VERSION column
        /// </summary>
        internal long Version
        {
            get
            {
                return version;
            }
        }

        /// <summary>
        /// Gets value of Z_UUID column
        /// </summary>
        internal string Uuid
        {
            get
            {
                return uuid;
            }
        }

        /// <summary>
        /// Gets value of Z_PLIST column
        /// </summary>
        internal byte[] PropertyList
        {
            get
            {
                return propertyList;
            }
        }

        /// <summary>
        /// Reads records from the table
        /// </summary>
        internal static Dictionary<long, Metadata> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
        {
            Dictionary < long, Metadata> result = new Dictionary<long, Metadata>();
            using (DbCommand command = database.CreateCommand("SELECT * FROM Z_METADATA", connection, transaction))
            {
                using DbDataReader reader = command.ExecuteReader();
                // The ordinals are looked up by name once, before any row is read. A negative
                // result makes the loop skip that column.
                int versionOrdinal = reader.GetOrdinal("Z_VERSION");
                int uuidOrdinal = reader.GetOrdinal("Z_UUID");
                int propertyListOrdinal = reader.GetOrdinal("Z_PLIST");
                while(reader.Read())
                {
                    Metadata metadata = new Metadata();
                    if(versionOrdinal >= 0)
                    {
                        // This unboxing cast requires a boxed long. A NULL or other-typed
                        // Z_VERSION throws InvalidCastException and ends the load.
                        metadata.version = (long) reader.GetValue(versionOrdinal);
                    }
                    if(uuidOrdinal >= 0)
                    {
                        metadata.uuid = reader.IsDBNull(uuidOrdinal) ? default(string) : reader.GetValue(uuidOrdinal) as string;
                    }
                    if(propertyListOrdinal >= 0)
                    {
                        // The stored array is returned by reference through PropertyList. A value
                        // that is not a byte[] becomes null.
                        metadata.propertyList = reader.IsDBNull(propertyListOrdinal) ? default(byte[]) : reader.GetValue(propertyListOrdinal) as byte[];
                    }
                    // The key is Z_VERSION, not a row id. Rows sharing a version collapse into one
                    // entry, with the later row winning, and with a negative version ordinal every
                    // row is keyed at 0.
                    result[metadata.version] = metadata;
                }
            }
            return result;
        }

    }
}
