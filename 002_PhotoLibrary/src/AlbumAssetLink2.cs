/*
 * Reads each row of the Z_8ASSETS table into a list of small read-only records holding two integer
 * columns and one nullable integer column. Load is the only code that assigns the fields, so
 * callers receive the rows in reader order, duplicates included, and an empty table yields an
 * empty list.
 */
namespace PhotoLibrary
{
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;

    internal sealed class AlbumAssetLink2
    {
        private long albumId;
        private long assetId;
        private long? fokAssetId;

        public AlbumAssetLink2()
        {
        }

        internal long AlbumId => this.albumId;

        internal long AssetId => this.assetId;

        internal long? FokAssetId => this.fokAssetId;

        internal static List<AlbumAssetLink2> Load(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
        {
            List<AlbumAssetLink2> list = new List<AlbumAssetLink2>();
            using (DbCommand command = database.CreateCommand("SELECT * FROM Z_8ASSETS", connection, transaction))
            {
                using DbDataReader reader = command.ExecuteReader();
                int albumIdOrdinal = reader.GetOrdinal("Z_8ALBUMS");
                int assetIdOrdinal = reader.GetOrdinal("Z_14ASSETS");
                int fokAssetIdOrdinal = reader.GetOrdinal("Z_FOK_14ASSETS");
                while (reader.Read())
                {
                    AlbumAssetLink2 item = new AlbumAssetLink2();
                    if (albumIdOrdinal >= 0)
                    {
                        // Unboxing needs a non-null 64-bit integer here; a NULL or any other boxed
                        // type throws InvalidCastException and ends the whole load.
                        item.albumId = (long) reader.GetValue(albumIdOrdinal);
                    }
                    if (assetIdOrdinal >= 0)
                    {
                        item.assetId = (long) reader.GetValue(assetIdOrdinal);
                    }
                    if (fokAssetIdOrdinal >= 0)
                    {
                        // A NULL and a value of any other type both leave the field null.
                        item.fokAssetId = reader.IsDBNull(fokAssetIdOrdinal) ? null : (reader.GetValue(fokAssetIdOrdinal) as long?);
                    }
                    list.Add(item);
                }
            }
            return list;
        }
    }
}
