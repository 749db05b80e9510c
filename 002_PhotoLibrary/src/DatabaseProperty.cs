/*
 * Loads every row of the _MLDatabaseProperties table into a dictionary of key/value pairs, using
 * the caller's connection and optional transaction.
 */
namespace PhotoLibrary
{
    using System.Collections.Generic;
    using System.Data.Common;

    internal sealed class DatabaseProperty
    {
        private string key;
        private string value;

        internal string Key 
        { 
			get
			{
				return this.key;
			}
        }

        internal string Value
		{
			get
			{
				return this.value;
			}
		}

        internal static Dictionary<string, DatabaseProperty> LoadAll(SqliteDatabase2 database, DbConnection connection, DbTransaction transaction = null)
        {
            Dictionary<string, DatabaseProperty> dictionary = new Dictionary<string, DatabaseProperty>();
            using (DbCommand command = database.CreateCommand("SELECT * FROM _MLDatabaseProperties", connection, transaction))
            {
                using DbDataReader reader = command.ExecuteReader();
                // Both ordinals are looked up once before the loop and reused for every row.
                int keyOrdinal = reader.GetOrdinal("key");
                int valueOrdinal = reader.GetOrdinal("value");
                while (reader.Read())
                {
                    DatabaseProperty item = new DatabaseProperty();
                    if (keyOrdinal >= 0)
                    {
                        // A SQL NULL gives null here, and so does any non-string value through the
                        // as cast.
                        item.key = reader.IsDBNull(keyOrdinal) ? null : (reader.GetValue(keyOrdinal) as string);
                    }
                    if (valueOrdinal >= 0)
                    {
                        item.value = reader.IsDBNull(valueOrdinal) ? null : (reader.GetValue(valueOrdinal) as string);
                    }
                    // A row whose key matches an earlier row replaces it, so the last one read
                    // wins. A null key makes the dictionary indexer throw ArgumentNullException.
                    dictionary[item.key] = item;
                }
            }
            return dictionary;
        }
    }
}
