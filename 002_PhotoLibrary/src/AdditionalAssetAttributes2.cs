using System.Collections.Generic;
using System.Data.Common;

namespace PhotoLibrary {
	/// <summary>
	/// Represents a row from 'ZADDITIONALASSETATTRIBUTES'.
	/// </summary>
	internal sealed class AdditionalAssetAttributes2
	{
		/// <summary>
		/// Stays 0 when the Z_PK ordinal is negative, so all rows would then collide on key 0.
		/// </summary>
		long primaryKey;
		long? entityId;
		long? optimisticLock;
		long? embeddedThumbnailHeight;
		long? embeddedThumbnailLength;
		long? embeddedThumbnailOffset;
		long? embeddedThumbnailWidth;
		long? highDynamicRangeType;
		long? originalFileSize;
		long? originalHeight;
		long? originalOrientation;
		long? originalWidth;
		long? assetId;
		long? asset11Id;
		double? duration;
		string creatorBundleId;
		string originalFileName;
		string originalPath;
		byte[] importSessionId;
		byte[] originalAssetsUuid;

		/// <summary>
		/// Loads all of ZADDITIONALASSETATTRIBUTES into a dictionary keyed by Z_PK. An empty table
		/// yields an empty dictionary. The transaction is optional and is passed to the command
		/// unchanged.
		/// </summary>
		internal static Dictionary<long, AdditionalAssetAttributes2> LoadAdditionalAssetAttributes (SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
		{
			var result = new Dictionary<long, AdditionalAssetAttributes2>();

			using (var command = database.CreateCommand("SELECT * FROM ZADDITIONALASSETATTRIBUTES", connection, transaction)) {
				// Every ordinal is resolved once from this reader before the loop and then reused
				// for each row.
				using var reader = command.ExecuteReader();

				var primaryKeyOrdinal = reader.GetOrdinal("Z_PK");
				var entityIdOrdinal = reader.GetOrdinal("Z_ENT");
				var optimisticLockOrdinal = reader.GetOrdinal("Z_OPT");
				var embeddedThumbnailHeightOrdinal = reader.GetOrdinal("ZEMBEDDEDTHUMBNAILHEIGHT");
				var embeddedThumbnailLengthOrdinal = reader.GetOrdinal("ZEMBEDDEDTHUMBNAILLENGTH");
				var embeddedThumbnailOffsetOrdinal = reader.GetOrdinal("ZEMBEDDEDTHUMBNAILOFFSET");
				var embeddedThumbnailWidthOrdinal = reader.GetOrdinal("ZEMBEDDEDTHUMBNAILWIDTH");
				var highDynamicRangeTypeOrdinal = reader.GetOrdinal("ZHIGHDYNAMICRANGETYPE");
				var originalFileSizeOrdinal = reader.GetOrdinal("ZORIGINALFILESIZE");
				var originalHeightOrdinal = reader.GetOrdinal("ZORIGINALHEIGHT");
				var originalOrientationOrdinal = reader.GetOrdinal("ZORIGINALORIENTATION");
				var originalWidthOrdinal = reader.GetOrdinal("ZORIGINALWIDTH");
				var assetIdOrdinal = reader.GetOrdinal("ZASSET");
				var asset11IdOrdinal = reader.GetOrdinal("Z11_ASSET");
				var durationOrdinal = reader.GetOrdinal("ZDURATION");
				var creatorBundleIdOrdinal = reader.GetOrdinal("ZCREATORBUNDLEID");
				var originalFileNameOrdinal = reader.GetOrdinal("ZORIGINALFILENAME");
				var originalPathOrdinal = reader.GetOrdinal("ZORIGINALPATH");
				var importSessionIdOrdinal = reader.GetOrdinal("ZIMPORTSESSIONID");
				var originalAssetsUuidOrdinal = reader.GetOrdinal("ZORIGINALASSETSUUID");
				

				// Columns whose ordinal is negative are skipped, leaving the field at its default:
				// 0 for the key, null for the others.
				while (reader.Read()) {
					var row = new AdditionalAssetAttributes2();

					// Cast without a DBNull check; a NULL or non-integer key throws
					// InvalidCastException and ends the load.
					if (primaryKeyOrdinal >= 0)
						row.primaryKey = (long)reader.GetValue(primaryKeyOrdinal);
					
					// Each "as long?" turns both SQL NULL and any non-Int64 value into null, so a
					// value stored as REAL in an integer column is silently lost.
					if (entityIdOrdinal >= 0)
						row.entityId = reader.IsDBNull(entityIdOrdinal)?null:(reader.GetValue(entityIdOrdinal) as long?);
					
					if (optimisticLockOrdinal >= 0)
						row.optimisticLock = reader.IsDBNull(optimisticLockOrdinal)?null:(reader.GetValue(optimisticLockOrdinal) as long?);
					
					// The thumbnail height, length, offset and width are read independently, so
					// any one of them may be null while the others are set.
					if (embeddedThumbnailHeightOrdinal >= 0)
						row.embeddedThumbnailHeight = reader.IsDBNull(embeddedThumbnailHeightOrdinal)?null:(reader.GetValue(embeddedThumbnailHeightOrdinal) as long?);
					
					if (embeddedThumbnailLengthOrdinal >= 0)
						row.embeddedThumbnailLength = reader.IsDBNull(embeddedThumbnailLengthOrdinal)?null:(reader.GetValue(embeddedThumbnailLengthOrdinal) as long?);
					
					if (embeddedThumbnailOffsetOrdinal >= 0)
						row.embeddedThumbnailOffset = reader.IsDBNull(embeddedThumbnailOffsetOrdinal)?null:(reader.GetValue(embeddedThumbnailOffsetOrdinal) as long?);
					
					if (embeddedThumbnailWidthOrdinal >= 0)
						row.embeddedThumbnailWidth = reader.IsDBNull(embeddedThumbnailWidthOrdinal)?null:(reader.GetValue(embeddedThumbnailWidthOrdinal) as long?);
					
					if (highDynamicRangeTypeOrdinal >= 0)
						row.highDynamicRangeType = reader.IsDBNull(highDynamicRangeTypeOrdinal)?null:(reader.GetValue(highDynamicRangeTypeOrdinal) as long?);
					
					if (originalFileSizeOrdinal >= 0)
						row.originalFileSize = reader.IsDBNull(originalFileSizeOrdinal)?null:(reader.GetValue(originalFileSizeOrdinal) as long?);
					
					if (originalHeightOrdinal >= 0)
						row.originalHeight = reader.IsDBNull(originalHeightOrdinal)?null:(reader.GetValue(originalHeightOrdinal) as long?);
					
					if (originalOrientationOrdinal >= 0)
						row.originalOrientation = reader.IsDBNull(originalOrientationOrdinal)?null:(reader.GetValue(originalOrientationOrdinal) as long?);
					
					if (originalWidthOrdinal >= 0)
						row.originalWidth = reader.IsDBNull(originalWidthOrdinal)?null:(reader.GetValue(originalWidthOrdinal) as long?);
					
					if (assetIdOrdinal >= 0)
						row.assetId = reader.IsDBNull(assetIdOrdinal)?null:(reader.GetValue(assetIdOrdinal) as long?);
					
					if (asset11IdOrdinal >= 0)
						row.asset11Id = reader.IsDBNull(asset11IdOrdinal)?null:(reader.GetValue(asset11IdOrdinal) as long?);
					
					// Only a stored double survives "as double?". An integer value such as 5 is a
					// boxed long and comes back as null, not 5.0.
					if (durationOrdinal >= 0)
						row.duration = reader.IsDBNull(durationOrdinal)?null:(reader.GetValue(durationOrdinal) as double?);
					
					// Values that are not strings become null, indistinguishable from SQL NULL.
					if (creatorBundleIdOrdinal >= 0)
						row.creatorBundleId = reader.IsDBNull(creatorBundleIdOrdinal)?null:(reader.GetValue(creatorBundleIdOrdinal) as string);
					
					if (originalFileNameOrdinal >= 0)
						row.originalFileName = reader.IsDBNull(originalFileNameOrdinal)?null:(reader.GetValue(originalFileNameOrdinal) as string);
					
					if (originalPathOrdinal >= 0)
						row.originalPath = reader.IsDBNull(originalPathOrdinal)?null:(reader.GetValue(originalPathOrdinal) as string);
					
					// Blob columns keep the byte array exactly as the reader returns it. A
					// non-blob value reads as null.
					if (importSessionIdOrdinal >= 0)
						row.importSessionId = reader.IsDBNull(importSessionIdOrdinal)?null:(reader.GetValue(importSessionIdOrdinal) as byte[]);
					
					if (originalAssetsUuidOrdinal >= 0)
						row.originalAssetsUuid = reader.IsDBNull(originalAssetsUuidOrdinal)?null:(reader.GetValue(originalAssetsUuidOrdinal) as byte[]);
					
					// Assignment through the indexer lets a repeated Z_PK replace the earlier row
					// without an exception; the last row read wins.
					result[row.primaryKey] = row;
				}
			}

			return result;
		}

		/// <summary>
		/// Gets the value of the 'Z_PK' column.
		/// </summary>
		internal long PrimaryKey { get { return this.primaryKey; } }

		/// <summary>
		/// Gets the value of the 'Z_ENT' column.
		/// </summary>
		internal long? EntityId { get { return this.entityId; } }

		/// <summary>
		/// Gets the value of the 'Z_OPT' column.
		/// </summary>
		internal long? OptimisticLock { get { return this.optimisticLock; } }

		/// <summary>
		/// Gets the value of the 'ZEMBEDDEDTHUMBNAILHEIGHT' column.
		/// </summary>
		internal long? EmbeddedThumbnailHeight { get { return this.embeddedThumbnailHeight; } }

		/// <summary>
		/// Gets the value of the 'ZEMBEDDEDTHUMBNAILLENGTH' column.
		/// </summary>
		internal long? EmbeddedThumbnailLength { get { return this.embeddedThumbnailLength; } }

		/// <summary>
		/// Gets the value of the 'ZEMBEDDEDTHUMBNAILOFFSET' column.
		/// </summary>
		internal long? EmbeddedThumbnailOffset { get { return this.embeddedThumbnailOffset; } }

		/// <summary>
		/// Gets the value of the 'ZEMBEDDEDTHUMBNAILWIDTH' column.
		/// </summary>
		internal long? EmbeddedThumbnailWidth { get { return this.embeddedThumbnailWidth; } }

		/// <summary>
		/// Gets the value of the 'ZHIGHDYNAMICRANGETYPE' column.
		/// </summary>
		internal long? HighDynamicRangeType { get { return this.highDynamicRangeType; } }

		/// <summary>
		/// Gets the value of the 'ZORIGINALFILESIZE' column.
		/// </summary>
		internal long? OriginalFileSize { get { return this.originalFileSize; } }

		/// <summary>
		/// Gets the value of the 'ZORIGINALHEIGHT' column.
		/// </summary>
		internal long? OriginalHeight { get { return this.originalHeight; } }

		/// <summary>
		/// Gets the value of the 'ZORIGINALORIENTATION' column.
		/// </summary>
		internal long? OriginalOrientation { get { return this.originalOrientation; } }

		/// <summary>
		/// Gets the value of the 'ZORIGINALWIDTH' column.
		/// </summary>
		internal long? OriginalWidth { get { return this.originalWidth; } }

		/// <summary>
		/// Gets the value of the 'ZASSET' column.
		/// </summary>
		internal long? AssetId { get { return this.assetId; } }

		/// <summary>
		/// Gets the value of the 'Z11_ASSET' column.
		/// </summary>
		internal long? Asset11Id { get { return this.asset11Id; } }

		/// <summary>
		/// Gets the value of the 'ZDURATION' column.
		/// </summary>
		internal double? Duration { get { return this.duration; } }

		/// <summary>
		/// Gets the value of the 'ZCREATORBUNDLEID' column.
		/// </summary>
		internal string CreatorBundleId { get { return this.creatorBundleId; } }

		/// <summary>
		/// Gets the value of the 'ZORIGINALFILENAME' column.
		/// </summary>
		internal string OriginalFileName { get { return this.originalFileName; } }

		/// <summary>
		/// Gets the value of the 'ZORIGINALPATH' column.
		/// </summary>
		internal string OriginalPath { get { return this.originalPath; } }

		/// <summary>
		/// Gets the value of the 'ZIMPORTSESSIONID' column.
		/// </summary>
		internal byte[] ImportSessionId { get { return this.importSessionId; } }

		/// <summary>
		/// Gets the value of the 'ZORIGINALASSETSUUID' column.
		/// </summary>
		internal byte[] OriginalAssetsUuid { get { return this.originalAssetsUuid; } }
	} // AdditionalAssetAttributes2
} // PhotoLibrary
