using System.Collections.Generic;
using System.Data.Common;

namespace PhotoLibrary {
	/// <summary>
	/// Represents a row from 'Z_11ASSETS'.
	/// </summary>
	internal sealed class AlbumAssetLink4
	{
		long albumId;
		long assetId;
		long? assetOrder;
		/// <summary>
		/// Reads every row of Z_11ASSETS into a list in reader order. Duplicate links are not
		/// merged.
		/// </summary>
		internal static List<AlbumAssetLink4> LoadAlbumAssetLinks (SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
		{
			var result = new List<AlbumAssetLink4>();

			using (var command = database.CreateCommand("SELECT * FROM Z_11ASSETS", connection, transaction)) {
				// Ordinals are looked up once before reading and reused for every row.
				using var reader = command.ExecuteReader();

				var albumIdOrdinal = reader.GetOrdinal("Z_11ALBUMS");
				var assetIdOrdinal = reader.GetOrdinal("Z_17ASSETS");
				var assetOrderOrdinal = reader.GetOrdinal("Z_FOK_17ASSETS");
				

				while (reader.Read()) {
					var row = new AlbumAssetLink4();

					// Direct casts: a NULL or non-integer album or asset id throws
					// InvalidCastException instead of being skipped.
					if (albumIdOrdinal >= 0)
						row.albumId = (long)reader.GetValue(albumIdOrdinal);
					
					if (assetIdOrdinal >= 0)
						row.assetId = (long)reader.GetValue(assetIdOrdinal);
					
					// Z_FOK_17ASSETS can be null; a non-integer stored value also reads as null.
					if (assetOrderOrdinal >= 0)
						row.assetOrder = reader.IsDBNull(assetOrderOrdinal)?null:(reader.GetValue(assetOrderOrdinal) as long?);
					
					result.Add(row);
				}
			}

			return result;
		}

		/// <summary>
		/// Gets the value of the 'Z_11ALBUMS' column.
		/// </summary>
		internal long AlbumId { get { return this.albumId; } }

		/// <summary>
		/// Gets the value of the 'Z_17ASSETS' column.
		/// </summary>
		internal long AssetId { get { return this.assetId; } }

		/// <summary>
		/// Gets the value of the 'Z_FOK_17ASSETS' column.
		/// </summary>
		internal long? AssetOrder { get { return this.assetOrder; } }
	} // AlbumAssetLink4
} // PhotoLibrary
