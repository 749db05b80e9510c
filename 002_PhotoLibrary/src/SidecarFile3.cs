using System;
using System.Collections.Generic;
using System.Data.Common;

namespace PhotoLibrary {
	/// <summary>
	/// Represents a row from 'ZSIDECARFILE'.
	/// </summary>
	internal sealed class SidecarFile3
	{
		/// <summary>
		/// Stays 0 when the Z_PK ordinal is negative, so every such row would share key 0 in the
		/// result.
		/// </summary>
		long primaryKey;
		long? entityId;
		long? optimisticLock;
		long? compressedSize;
		long? index;
		long? assetId;
		long? asset23Id;
		long? captureDate;
		long? modificationDate;
		string fileName;
		string originalFileName;
		string uniformTypeIdentifier;

		/// <summary>
		/// Reads every row of ZSIDECARFILE into a dictionary keyed by Z_PK. An empty table gives an
		/// empty dictionary. The transaction is optional and is passed through to the command as
		/// given.
		/// </summary>
		internal static Dictionary<long, SidecarFile3> LoadSidecarFiles (SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
		{
			var result = new Dictionary<long, SidecarFile3>();

			using (var command = database.CreateCommand("SELECT * FROM ZSIDECARFILE", connection, transaction)) {
				// The reader must stay open until the loop ends, because the ordinals below are
				// looked up on it first and then reused for every row.
				using var reader = command.ExecuteReader();

				// Ordinals are resolved once, before any row is read, so each column lookup by
				// name is not repeated per row.
				var primaryKeyOrdinal = reader.GetOrdinal("Z_PK");
				var entityIdOrdinal = reader.GetOrdinal("Z_ENT");
				var optimisticLockOrdinal = reader.GetOrdinal("Z_OPT");
				var compressedSizeOrdinal = reader.GetOrdinal("ZCOMPRESSEDSIZE");
				var indexOrdinal = reader.GetOrdinal("ZINDEX");
				var assetIdOrdinal = reader.GetOrdinal("ZASSET");
				var asset23IdOrdinal = reader.GetOrdinal("Z23_ASSET");
				var captureDateOrdinal = reader.GetOrdinal("ZCAPTUREDATE");
				var modificationDateOrdinal = reader.GetOrdinal("ZMODIFICATIONDATE");
				var fileNameOrdinal = reader.GetOrdinal("ZFILENAME");
				var originalFileNameOrdinal = reader.GetOrdinal("ZORIGINALFILENAME");
				var uniformTypeIdentifierOrdinal = reader.GetOrdinal("ZUNIFORMTYPEIDENTIFIER");
				

				// Each row gets a fresh object. A column whose ordinal is negative is skipped and
				// its field keeps the default: 0 for the key, null for the rest.
				while (reader.Read()) {
					var row = new SidecarFile3();

					// A direct cast with no DBNull check, so a null or non-integer Z_PK throws
					// InvalidCastException and stops the whole load.
					if (primaryKeyOrdinal >= 0)
						row.primaryKey = (long)reader.GetValue(primaryKeyOrdinal);
					
					// The "as long?" yields null both for SQL NULL and for a value of any other
					// stored type, so a REAL or TEXT value here reads as null rather than failing.
					if (entityIdOrdinal >= 0)
						row.entityId = reader.IsDBNull(entityIdOrdinal)?null:(reader.GetValue(entityIdOrdinal) as long?);
					
					if (optimisticLockOrdinal >= 0)
						row.optimisticLock = reader.IsDBNull(optimisticLockOrdinal)?null:(reader.GetValue(optimisticLockOrdinal) as long?);
					
					if (compressedSizeOrdinal >= 0)
						row.compressedSize = reader.IsDBNull(compressedSizeOrdinal)?null:(reader.GetValue(compressedSizeOrdinal) as long?);
					
					if (indexOrdinal >= 0)
						row.index = reader.IsDBNull(indexOrdinal)?null:(reader.GetValue(indexOrdinal) as long?);
					
					if (assetIdOrdinal >= 0)
						row.assetId = reader.IsDBNull(assetIdOrdinal)?null:(reader.GetValue(assetIdOrdinal) as long?);
					
					if (asset23IdOrdinal >= 0)
						row.asset23Id = reader.IsDBNull(asset23IdOrdinal)?null:(reader.GetValue(asset23IdOrdinal) as long?);
					
					// Kept as the raw integer from the column. No conversion to a date is applied
					// here.
					if (captureDateOrdinal >= 0)
						row.captureDate = reader.IsDBNull(captureDateOrdinal)?null:(reader.GetValue(captureDateOrdinal) as long?);
					
					if (modificationDateOrdinal >= 0)
						row.modificationDate = reader.IsDBNull(modificationDateOrdinal)?null:(reader.GetValue(modificationDateOrdinal) as long?);
					
					// Non-string values come back as null through "as string", the same as SQL
					// NULL.
					if (fileNameOrdinal >= 0)
						row.fileName = reader.IsDBNull(fileNameOrdinal)?null:(reader.GetValue(fileNameOrdinal) as string);
					
					if (originalFileNameOrdinal >= 0)
						row.originalFileName = reader.IsDBNull(originalFileNameOrdinal)?null:(reader.GetValue(originalFileNameOrdinal) as string);
					
					if (uniformTypeIdentifierOrdinal >= 0)
						row.uniformTypeIdentifier = reader.IsDBNull(uniformTypeIdentifierOrdinal)?null:(reader.GetValue(uniformTypeIdentifierOrdinal) as string);
					
					// The indexer assigns rather than adds, so a repeated Z_PK overwrites the
					// earlier row instead of throwing; the last row read wins.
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
		/// Gets the value of the 'ZCOMPRESSEDSIZE' column.
		/// </summary>
		internal long? CompressedSize { get { return this.compressedSize; } }

		/// <summary>
		/// Gets the value of the 'ZINDEX' column.
		/// </summary>
		internal long? Index { get { return this.index; } }

		/// <summary>
		/// Gets the value of the 'ZASSET' column.
		/// </summary>
		internal long? AssetId { get { return this.assetId; } }

		/// <summary>
		/// Gets the value of the 'Z23_ASSET' column.
		/// </summary>
		internal long? Asset23Id { get { return this.asset23Id; } }

		/// <summary>
		/// Gets the value of the 'ZCAPTUREDATE' column.
		/// </summary>
		internal long? CaptureDate { get { return this.captureDate; } }

		/// <summary>
		/// Gets the value of the 'ZMODIFICATIONDATE' column.
		/// </summary>
		internal long? ModificationDate { get { return this.modificationDate; } }

		/// <summary>
		/// Gets the value of the 'ZFILENAME' column.
		/// </summary>
		internal string FileName { get { return this.fileName; } }

		/// <summary>
		/// Gets the value of the 'ZORIGINALFILENAME' column.
		/// </summary>
		internal string OriginalFileName { get { return this.originalFileName; } }

		/// <summary>
		/// Gets the value of the 'ZUNIFORMTYPEIDENTIFIER' column.
		/// </summary>
		internal string UniformTypeIdentifier { get { return this.uniformTypeIdentifier; } }
	} // SidecarFile3
} // PhotoLibrary
