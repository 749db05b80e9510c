/*
 * Turns every row of the Z_7ALBUMLISTS table into a read-only record of two required integer
 * columns and one optional integer column, collected in a list in the order the reader returns
 * them. Nothing is filtered or merged, so repeated rows appear repeatedly.
 */
namespace PhotoLibrary
{
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;

    internal sealed class AlbumListLink3
    {
        private long albumId;
        private long albumListId;
        private long? fokAlbumId;

        public AlbumListLink3()
        {
        }

        internal long AlbumId => this.albumId;

        internal long AlbumListId => this.albumListId;

        internal long? FokAlbumId => this.fokAlbumId;

        internal static List<AlbumListLink3> Load(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
        {
            List<AlbumListLink3> list = new List<AlbumListLink3>();
            // Columns are located by name after SELECT *, so their position in the table is
            // irrelevant; the reader is disposed at the end of this block, before the command.
            using (DbCommand command = database.CreateCommand("SELECT * FROM Z_7ALBUMLISTS", connection, transaction))
            {
                using DbDataReader reader = command.ExecuteReader();
                int albumIdOrdinal = reader.GetOrdinal("Z_7ALBUMS");
                int albumListIdOrdinal = reader.GetOrdinal("Z_3ALBUMLISTS");
                int fokAlbumIdOrdinal = reader.GetOrdinal("Z_FOK_7ALBUMS");
                while (reader.Read())
                {
                    AlbumListLink3 item = new AlbumListLink3();
                    if (albumIdOrdinal >= 0)
                    {
                        // The cast requires a non-null long and throws otherwise, failing the
                        // load.
                        item.albumId = (long) reader.GetValue(albumIdOrdinal);
                    }
                    if (albumListIdOrdinal >= 0)
                    {
                        item.albumListId = (long) reader.GetValue(albumListIdOrdinal);
                    }
                    if (fokAlbumIdOrdinal >= 0)
                    {
                        item.fokAlbumId = reader.IsDBNull(fokAlbumIdOrdinal) ? null : (reader.GetValue(fokAlbumIdOrdinal) as long?);
                    }
                    list.Add(item);
                }
            }
            return list;
        }
    }
}
