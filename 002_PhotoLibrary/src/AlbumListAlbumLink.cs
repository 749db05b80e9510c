using System.Collections.Generic;
using System.Data.Common;

namespace PhotoLibrary {
	/// <summary>
	/// Represents a row from 'Z_10ALBUMLISTS'.
	/// </summary>
	internal sealed class AlbumListAlbumLink
	{
		long albumId;
		long albumListId;
		long? albumOrder;
		/// <summary>
		/// Reads every row of Z_10ALBUMLISTS into a list in reader order. Duplicate pairs are kept
		/// as separate entries.
		/// </summary>
		internal static List<AlbumListAlbumLink> LoadAlbumListAlbumLinks (SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
		{
			var result = new List<AlbumListAlbumLink>();

			using (var command = database.CreateCommand("SELECT * FROM Z_10ALBUMLISTS", connection, transaction)) {
				// Ordinals are resolved once on this reader and reused for every row.
				using var reader = command.ExecuteReader();

				var albumIdOrdinal = reader.GetOrdinal("Z_10ALBUMS");
				var albumListIdOrdinal = reader.GetOrdinal("Z_3ALBUMLISTS");
				var albumOrderOrdinal = reader.GetOrdinal("Z_FOK_10ALBUMS");
				

				while (reader.Read()) {
					var row = new AlbumListAlbumLink();

					// Both link columns are cast directly, so a NULL or non-integer value throws
					// InvalidCastException and aborts the load.
					if (albumIdOrdinal >= 0)
						row.albumId = (long)reader.GetValue(albumIdOrdinal);
					
					if (albumListIdOrdinal >= 0)
						row.albumListId = (long)reader.GetValue(albumListIdOrdinal);
					
					// Z_FOK_10ALBUMS is nullable; a value that is not an integer also becomes null
					// through "as long?".
					if (albumOrderOrdinal >= 0)
						row.albumOrder = reader.IsDBNull(albumOrderOrdinal)?null:(reader.GetValue(albumOrderOrdinal) as long?);
					
					result.Add(row);
				}
			}

			return result;
		}

		/// <summary>
		/// Gets the value of the 'Z_10ALBUMS' column.
		/// </summary>
		internal long AlbumId { get { return this.albumId; } }

		/// <summary>
		/// Gets the value of the 'Z_3ALBUMLISTS' column.
		/// </summary>
		internal long AlbumListId { get { return this.albumListId; } }

		/// <summary>
		/// Gets the value of the 'Z_FOK_10ALBUMS' column.
		/// </summary>
		internal long? AlbumOrder { get { return this.albumOrder; } }
	} // AlbumListAlbumLink
} // PhotoLibrary
