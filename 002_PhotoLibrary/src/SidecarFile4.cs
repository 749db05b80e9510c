/*
 * Loads every row of the ZSIDECARFILE table into memory as read-only SidecarFile4 objects, keyed
 * by their Z_PK value. ReadAll issues one SELECT through the given SqliteDatabase and resolves
 * each column's ordinal once. It then copies each row into a new object's fields, which the class
 * exposes only through internal getters and sets nowhere else. Numeric columns are kept as raw
 * nullable longs, and the date columns are not converted.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace PhotoLibrary
{
    internal sealed class SidecarFile4
    {
        long primaryKey;
        long? entityId;
        long? optionId;
        long? compressedSize;
        long? index;
        long? assetId;
        long? relatedAssetId;
        long? captureDate;
        long? modificationDate;
        string fileName;
        string originalFileName;
        string uniformTypeIdentifier;

        public SidecarFile4()
        {
        }

        internal long PrimaryKey { get { return primaryKey; } }

        internal long? EntityId { get { return entityId; } }

        internal long? OptionId { get { return optionId; } }

        internal long? CompressedSize { get { return compressedSize; } }

        internal long? Index { get { return index; } }

        internal long? AssetId { get { return assetId; } }

        internal long? RelatedAssetId { get { return relatedAssetId; } }

        internal long? CaptureDate { get { return captureDate; } }

        internal long? ModificationDate { get { return modificationDate; } }

        internal string FileName { get { return fileName; } }

        internal string OriginalFileName { get { return originalFileName; } }

        internal string UniformTypeIdentifier { get { return uniformTypeIdentifier; } }

        /// <summary>
        /// The caller owns the connection and any transaction; a null transaction is passed
        /// straight to CreateCommand. The command and reader are disposed on return, and an empty
        /// table yields an empty dictionary.
        /// </summary>
        internal static Dictionary<long, SidecarFile4> ReadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
        {
            Dictionary<long, SidecarFile4> result = new Dictionary<long, SidecarFile4>();
            using (DbCommand command = database.CreateCommand("SELECT * FROM ZSIDECARFILE", connection, transaction))
            {
                using DbDataReader reader = command.ExecuteReader();
                // Ordinals are looked up once before the loop, so each row reads by index rather
                // than by column name.
                int primaryKeyOrdinal = reader.GetOrdinal("Z_PK");
                int entityOrdinal = reader.GetOrdinal("Z_ENT");
                int optionOrdinal = reader.GetOrdinal("Z_OPT");
                int compressedSizeOrdinal = reader.GetOrdinal("ZCOMPRESSEDSIZE");
                int indexOrdinal = reader.GetOrdinal("ZINDEX");
                int assetOrdinal = reader.GetOrdinal("ZASSET");
                int relatedAssetOrdinal = reader.GetOrdinal("Z11_ASSET");
                int captureDateOrdinal = reader.GetOrdinal("ZCAPTUREDATE");
                int modificationDateOrdinal = reader.GetOrdinal("ZMODIFICATIONDATE");
                int fileNameOrdinal = reader.GetOrdinal("ZFILENAME");
                int originalFileNameOrdinal = reader.GetOrdinal("ZORIGINALFILENAME");
                int uniformTypeIdentifierOrdinal = reader.GetOrdinal("ZUNIFORMTYPEIDENTIFIER");

                while (reader.Read())
                {
                    SidecarFile4 file = new SidecarFile4();
                    // A negative ordinal leaves the matching field at its default: 0 for the key,
                    // null for the others.
                    if (primaryKeyOrdinal >= 0)
                        file.primaryKey = (long)reader.GetValue(primaryKeyOrdinal);

                    if (entityOrdinal >= 0)
                        file.entityId = reader.IsDBNull(entityOrdinal) ? null : reader.GetValue(entityOrdinal) as long?;

                    if (optionOrdinal >= 0)
                        file.optionId = reader.IsDBNull(optionOrdinal) ? null : reader.GetValue(optionOrdinal) as long?;

                    if (compressedSizeOrdinal >= 0)
                        file.compressedSize = reader.IsDBNull(compressedSizeOrdinal) ? null : reader.GetValue(compressedSizeOrdinal) as long?;

                    if (indexOrdinal >= 0)
                        file.index = reader.IsDBNull(indexOrdinal) ? null : reader.GetValue(indexOrdinal) as long?;

                    if (assetOrdinal >= 0)
                        file.assetId = reader.IsDBNull(assetOrdinal) ? null : reader.GetValue(assetOrdinal) as long?;

                    if (relatedAssetOrdinal >= 0)
                        file.relatedAssetId = reader.IsDBNull(relatedAssetOrdinal) ? null : reader.GetValue(relatedAssetOrdinal) as long?;

                    if (captureDateOrdinal >= 0)
                        file.captureDate = reader.IsDBNull(captureDateOrdinal) ? null : reader.GetValue(captureDateOrdinal) as long?;

                    if (modificationDateOrdinal >= 0)
                        file.modificationDate = reader.IsDBNull(modificationDateOrdinal) ? null : reader.GetValue(modificationDateOrdinal) as long?;

                    // Text columns follow the same pattern, so a value that is not a string comes
                    // back null.
                    if (fileNameOrdinal >= 0)
                        file.fileName = reader.IsDBNull(fileNameOrdinal) ? null : reader.GetValue(fileNameOrdinal) as string;

                    if (originalFileNameOrdinal >= 0)
                        file.originalFileName = reader.IsDBNull(originalFileNameOrdinal) ? null : reader.GetValue(originalFileNameOrdinal) as string;

                    if (uniformTypeIdentifierOrdinal >= 0)
                        file.uniformTypeIdentifier = reader.IsDBNull(uniformTypeIdentifierOrdinal) ? null : reader.GetValue(uniformTypeIdentifierOrdinal) as string;

                    // Assigning by key instead of calling Add means a repeated Z_PK keeps the last
                    // row read rather than throwing.
                    result[file.primaryKey] = file;
                }
            }

            return result;
        }
    }
}
