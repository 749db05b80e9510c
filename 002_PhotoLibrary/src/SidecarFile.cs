/*
 * Loads every row of the ZSIDECARFILE table into a dictionary of read-only records keyed by Z_PK.
 * Load looks up all twelve column ordinals once, then for each row builds a record, requiring Z_PK
 * as a non-null long and turning NULL or mismatched values in the other columns into null.
 * Integer, date and text columns are copied as raw values, with no conversion or validation.
 */
namespace PhotoLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;

    internal sealed class SidecarFile
    {
        /// <summary>
        /// Also the dictionary key; it stays 0 for a record whose Z_PK column was not read.
        /// </summary>
        private long id;
        private long? entityId;
        private long? version;
        private long? compressedSize;
        private long? index;
        private long? assetId;
        private long? assetReference;
        /// <summary>
        /// Held as the raw stored integer; this class does no conversion to a date type, so its
        /// unit and epoch are whatever the table holds.
        /// </summary>
        private long? captureDate;
        private long? modificationDate;
        private string fileName;
        private string originalFileName;
        private string uniformTypeIdentifier;

        public SidecarFile()
        {
        }

        internal long Id => this.id;

        internal long? EntityId => this.entityId;

        internal long? Version => this.version;

        internal long? CompressedSize => this.compressedSize;

        internal long? Index => this.index;

        internal long? AssetId => this.assetId;

        internal long? AssetReference => this.assetReference;

        internal long? CaptureDate => this.captureDate;

        internal long? ModificationDate => this.modificationDate;

        internal string FileName => this.fileName;

        internal string OriginalFileName => this.originalFileName;

        internal string UniformTypeIdentifier => this.uniformTypeIdentifier;

        /// <summary>
        /// Same pattern as the other table loaders: one SELECT * over the given connection and
        /// optional transaction, columns found by name, and an empty table yields an empty
        /// dictionary.
        /// </summary>
        internal static Dictionary<long, SidecarFile> Load(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
        {
            Dictionary<long, SidecarFile> dictionary = new Dictionary<long, SidecarFile>();
            using (DbCommand command = database.CreateCommand("SELECT * FROM ZSIDECARFILE", connection, transaction))
            {
                using DbDataReader reader = command.ExecuteReader();
                int idOrdinal = reader.GetOrdinal("Z_PK");
                int entityIdOrdinal = reader.GetOrdinal("Z_ENT");
                int versionOrdinal = reader.GetOrdinal("Z_OPT");
                int compressedSizeOrdinal = reader.GetOrdinal("ZCOMPRESSEDSIZE");
                int indexOrdinal = reader.GetOrdinal("ZINDEX");
                int assetIdOrdinal = reader.GetOrdinal("ZASSET");
                // ZASSET and Z11_ASSET are separate columns and are copied independently; nothing
                // here relates one to the other.
                int assetReferenceOrdinal = reader.GetOrdinal("Z11_ASSET");
                int captureDateOrdinal = reader.GetOrdinal("ZCAPTUREDATE");
                int modificationDateOrdinal = reader.GetOrdinal("ZMODIFICATIONDATE");
                int fileNameOrdinal = reader.GetOrdinal("ZFILENAME");
                int originalFileNameOrdinal = reader.GetOrdinal("ZORIGINALFILENAME");
                int uniformTypeIdentifierOrdinal = reader.GetOrdinal("ZUNIFORMTYPEIDENTIFIER");
                while (reader.Read())
                {
                    SidecarFile item = new SidecarFile();
                    if (idOrdinal >= 0)
                    {
                        // A NULL key or a key returned as anything other than a boxed long makes
                        // this unboxing throw, so the whole load fails and no dictionary is
                        // returned.
                        item.id = (long) reader.GetValue(idOrdinal);
                    }
                    if (entityIdOrdinal >= 0)
                    {
                        item.entityId = reader.IsDBNull(entityIdOrdinal) ? null : (reader.GetValue(entityIdOrdinal) as long?);
                    }
                    if (versionOrdinal >= 0)
                    {
                        item.version = reader.IsDBNull(versionOrdinal) ? null : (reader.GetValue(versionOrdinal) as long?);
                    }
                    if (compressedSizeOrdinal >= 0)
                    {
                        item.compressedSize = reader.IsDBNull(compressedSizeOrdinal) ? null : (reader.GetValue(compressedSizeOrdinal) as long?);
                    }
                    if (indexOrdinal >= 0)
                    {
                        // As with every nullable column here, a value of another boxed type, say
                        // an int 4, is turned into null by the as cast, not converted.
                        item.index = reader.IsDBNull(indexOrdinal) ? null : (reader.GetValue(indexOrdinal) as long?);
                    }
                    if (assetIdOrdinal >= 0)
                    {
                        item.assetId = reader.IsDBNull(assetIdOrdinal) ? null : (reader.GetValue(assetIdOrdinal) as long?);
                    }
                    if (assetReferenceOrdinal >= 0)
                    {
                        item.assetReference = reader.IsDBNull(assetReferenceOrdinal) ? null : (reader.GetValue(assetReferenceOrdinal) as long?);
                    }
                    if (captureDateOrdinal >= 0)
                    {
                        item.captureDate = reader.IsDBNull(captureDateOrdinal) ? null : (reader.GetValue(captureDateOrdinal) as long?);
                    }
                    if (modificationDateOrdinal >= 0)
                    {
                        item.modificationDate = reader.IsDBNull(modificationDateOrdinal) ? null : (reader.GetValue(modificationDateOrdinal) as long?);
                    }
                    if (fileNameOrdinal >= 0)
                    {
                        // Text columns accept only values returned as strings; anything else,
                        // including a byte array, becomes null.
                        item.fileName = reader.IsDBNull(fileNameOrdinal) ? null : (reader.GetValue(fileNameOrdinal) as string);
                    }
                    if (originalFileNameOrdinal >= 0)
                    {
                        item.originalFileName = reader.IsDBNull(originalFileNameOrdinal) ? null : (reader.GetValue(originalFileNameOrdinal) as string);
                    }
                    if (uniformTypeIdentifierOrdinal >= 0)
                    {
                        item.uniformTypeIdentifier = reader.IsDBNull(uniformTypeIdentifierOrdinal) ? null : (reader.GetValue(uniformTypeIdentifierOrdinal) as string);
                    }
                    // A repeated Z_PK overwrites the earlier record, so with rows keyed 5, 7, 5
                    // the result has two entries and key 5 holds the third row.
                    dictionary[item.id] = item;
                }
            }
            return dictionary;
        }
    }
}
