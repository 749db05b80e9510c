/*
 * Loads every row of the store_link table into a dictionary keyed by store link id, using the
 * caller's connection and optional transaction.
 */
namespace PhotoLibrary
{
    using System.Collections.Generic;
    using System.Data.Common;

    internal sealed class StoreLink
    {
        private long storeLinkId;
        private string url;

		internal long StoreLinkId
		{
			get
			{
				return this.storeLinkId;
			}
		}

		internal string Url
		{
			get
			{
				return this.url;
			}
		}

        internal static Dictionary<long, StoreLink> LoadAll(SqliteDatabase2 database, DbConnection connection, DbTransaction transaction = null)
        {
            Dictionary<long, StoreLink> dictionary = new Dictionary<long, StoreLink>();
            using (DbCommand command = database.CreateCommand("SELECT * FROM store_link", connection, transaction))
            {
                using DbDataReader reader = command.ExecuteReader();
                int storeLinkIdOrdinal = reader.GetOrdinal("store_link_id");
                int urlOrdinal = reader.GetOrdinal("url");
                while (reader.Read())
                {
                    StoreLink item = new StoreLink();
                    if (storeLinkIdOrdinal >= 0)
                    {
                        // The cast unboxes the value, so the provider must return the id as a
                        // boxed Int64; a NULL or any other numeric type throws
                        // InvalidCastException.
                        item.storeLinkId = (long) reader.GetValue(storeLinkIdOrdinal);
                    }
                    if (urlOrdinal >= 0)
                    {
                        // A SQL NULL or a non-string value leaves Url null.
                        item.url = reader.IsDBNull(urlOrdinal) ? null : (reader.GetValue(urlOrdinal) as string);
                    }
                    // A row with the same id as an earlier row replaces it, so the last one read
                    // wins.
                    dictionary[item.storeLinkId] = item;
                }
            }
            return dictionary;
        }
    }
}
