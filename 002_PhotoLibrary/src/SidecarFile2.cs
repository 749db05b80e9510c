/*
 * Reads all ZSIDECARFILE rows into SidecarFile2 objects, returned in a dictionary keyed by Z_PK.
 * LoadSidecarFiles runs SELECT * through the supplied database, connection and optional
 * transaction, and resolves twelve column ordinals once. It then copies each row into a fresh
 * instance's private fields before storing it. Each nullable column is read with an IsDBNull check
 * and then an as-cast, so a NULL or a value of another type becomes null instead of an error; only
 * Z_PK is cast directly.
 */
namespace PhotoLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Runtime.CompilerServices;


    /// <summary>
    /// An instance from the implicit constructor holds 0 and nulls; only LoadSidecarFiles sets the
    /// private fields, and the getters below give read-only access to them.
    /// </summary>
    internal sealed class SidecarFile2
    {
        private long primaryKey;
        private long? entityId;
        private long? optimisticLockVersion;
        private long? compressedSize;
        private long? index;
        /// <summary>
        /// Filled from two distinct columns, ZASSET and Z11_ASSET; both stay plain numbers and
        /// nothing here resolves them to other rows.
        /// </summary>
        private long? assetId;
        private long? secondaryAssetId;
        /// <summary>
        /// Both dates are integers here (long?), unlike the double dates in GenericAsset2, so the
        /// two classes do not share a date representation.
        /// </summary>
        private long? captureDate;
        private long? modificationDate;
        private string fileName;
        private string originalFileName;
        private string uniformTypeIdentifier;

        internal long PrimaryKey
        {
            get
            {
                return this.primaryKey;
            }
        }

        internal long? EntityId
        {
            get
            {
                return this.entityId;
            }
        }

        internal long? OptimisticLockVersion
        {
            get
            {
                return this.optimisticLockVersion;
            }
        }

        internal long? CompressedSize
        {
            get
            {
                return this.compressedSize;
            }
        }

        internal long? Index
        {
            get
            {
                return this.index;
            }
        }

        internal long? AssetId
        {
            get
            {
                return this.assetId;
            }
        }

        internal long? SecondaryAssetId
        {
            get
            {
                return this.secondaryAssetId;
            }
        }

        internal long? CaptureDate
        {
            get
            {
                return this.captureDate;
            }
        }

        internal long? ModificationDate
        {
            get
            {
                return this.modificationDate;
            }
        }

        internal string FileName
        {
            get
            {
                return this.fileName;
            }
        }

        internal string OriginalFileName
        {
            get
            {
                return this.originalFileName;
            }
        }

        internal string UniformTypeIdentifier
        {
            get
            {
                return this.uniformTypeIdentifier;
            }
        }

        /// <summary>
        /// Creates a new dictionary per call and passes the connection and transaction unchanged to
        /// database.CreateCommand; the caller keeps ownership of both, since only the command and
        /// reader are disposed here. Rows come back in whatever order the reader yields, because
        /// the query has no ORDER BY.
        /// </summary>
        internal static Dictionary<long, SidecarFile2> LoadSidecarFiles(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
        {
            Dictionary<long, SidecarFile2> selectResult = new Dictionary<long, SidecarFile2>();
            using (DbCommand command = database.CreateCommand("SELECT * FROM ZSIDECARFILE" , connection, transaction))
            {
                using DbDataReader reader = command.ExecuteReader();
                // Ordinals are fetched once before the loop; a negative ordinal makes the matching
                // guard below skip that field, leaving it at its default for every row.
                int primaryKeyOrdinal = reader.GetOrdinal("Z_PK");
                int entityIdOrdinal = reader.GetOrdinal("Z_ENT");
                int optimisticLockVersionOrdinal = reader.GetOrdinal("Z_OPT");
                int compressedSizeOrdinal = reader.GetOrdinal("ZCOMPRESSEDSIZE");
                int indexOrdinal = reader.GetOrdinal("ZINDEX");
                int assetIdOrdinal = reader.GetOrdinal("ZASSET");
                int secondaryAssetIdOrdinal = reader.GetOrdinal("Z11_ASSET");
                int captureDateOrdinal = reader.GetOrdinal("ZCAPTUREDATE");
                int modificationDateOrdinal = reader.GetOrdinal("ZMODIFICATIONDATE");
                int fileNameOrdinal = reader.GetOrdinal("ZFILENAME");
                int originalFileNameOrdinal = reader.GetOrdinal("ZORIGINALFILENAME");
                int uniformTypeIdentifierOrdinal = reader.GetOrdinal("ZUNIFORMTYPEIDENTIFIER");
                // An empty table never enters the loop and returns an empty dictionary.
                while (reader.Read())
                {
                    SidecarFile2 item = new SidecarFile2();
                    if (primaryKeyOrdinal >= 0)
                    {
                        // No IsDBNull check: the unboxing cast needs a boxed long, so a NULL or
                        // non-long Z_PK throws InvalidCastException and aborts the load.
                        item.primaryKey = (long) reader.GetValue(primaryKeyOrdinal);
                    }
                    if (entityIdOrdinal >= 0)
                    {
                        item.entityId = reader.IsDBNull(entityIdOrdinal) ? null : (reader.GetValue(entityIdOrdinal) as long?);
                    }
                    if (optimisticLockVersionOrdinal >= 0)
                    {
                        item.optimisticLockVersion = reader.IsDBNull(optimisticLockVersionOrdinal) ? null : (reader.GetValue(optimisticLockVersionOrdinal) as long?);
                    }
                    if (compressedSizeOrdinal >= 0)
                    {
                        item.compressedSize = reader.IsDBNull(compressedSizeOrdinal) ? null : (reader.GetValue(compressedSizeOrdinal) as long?);
                    }
                    if (indexOrdinal >= 0)
                    {
                        item.index = reader.IsDBNull(indexOrdinal) ? null : (reader.GetValue(indexOrdinal) as long?);
                    }
                    if (assetIdOrdinal >= 0)
                    {
                        item.assetId = reader.IsDBNull(assetIdOrdinal) ? null : (reader.GetValue(assetIdOrdinal) as long?);
                    }
                    if (secondaryAssetIdOrdinal >= 0)
                    {
                        item.secondaryAssetId = reader.IsDBNull(secondaryAssetIdOrdinal) ? null : (reader.GetValue(secondaryAssetIdOrdinal) as long?);
                    }
                    if (captureDateOrdinal >= 0)
                    {
                        // Read with 'as long?', so a date the reader returns as a double, e.g.
                        // 1.5, becomes null rather than being truncated to 1.
                        item.captureDate = reader.IsDBNull(captureDateOrdinal) ? null : (reader.GetValue(captureDateOrdinal) as long?);
                    }
                    if (modificationDateOrdinal >= 0)
                    {
                        item.modificationDate = reader.IsDBNull(modificationDateOrdinal) ? null : (reader.GetValue(modificationDateOrdinal) as long?);
                    }
                    if (fileNameOrdinal >= 0)
                    {
                        // A NULL or non-string file name becomes null; the row is still stored, so
                        // callers must handle a missing name.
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
                    // The indexer overwrites on a repeated key, so the later of two rows sharing a
                    // Z_PK wins. With a negative Z_PK ordinal every row would share key 0.
                    selectResult[item.primaryKey] = item;
                }
            }
            // By here the reader, a using declaration ending with the command's block, and then
            // the command have been disposed; the returned objects hold no reference to them.
            return selectResult;
        }
    }
}
