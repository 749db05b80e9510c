namespace PhotoLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Runtime.CompilerServices;


    /// <summary>
    /// Holds one row of ZSIDECARFILE. ZASSET and Z11_ASSET are kept as the plain integer values
    /// read. Nothing here resolves them against the asset table.
    /// </summary>
    internal sealed class SidecarFile2
    {
        private long primaryKey;
        private long? entityId;
        private long? optimisticLockVersion;
        private long? compressedSize;
        private long? index;
        private long? assetId;
        private long? secondaryAssetId;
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
        /// Reads every row of ZSIDECARFILE into a dictionary keyed by Z_PK, with an empty table
        /// giving an empty dictionary. The command runs on the given connection, and inside the
        /// transaction when one is passed.
        /// </summary>
        internal static Dictionary<long, SidecarFile2> LoadSidecarFiles(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
        {
            Dictionary<long, SidecarFile2> selectResult = new Dictionary<long, SidecarFile2>();
            using (DbCommand command = database.CreateCommand("SELECT * FROM ZSIDECARFILE" , connection, transaction))
            {
                using DbDataReader reader = command.ExecuteReader();
                // Positions are resolved by column name once before reading rows. A negative
                // position leaves the matching field at zero for the key or null otherwise.
                int ordinal = reader.GetOrdinal("Z_PK");
                int num2 = reader.GetOrdinal("Z_ENT");
                int num3 = reader.GetOrdinal("Z_OPT");
                int num4 = reader.GetOrdinal("ZCOMPRESSEDSIZE");
                int num5 = reader.GetOrdinal("ZINDEX");
                int num6 = reader.GetOrdinal("ZASSET");
                // Z11_ASSET fills SecondaryAssetId, and ZASSET fills AssetId.
                int num7 = reader.GetOrdinal("Z11_ASSET");
                int num8 = reader.GetOrdinal("ZCAPTUREDATE");
                int num9 = reader.GetOrdinal("ZMODIFICATIONDATE");
                int num10 = reader.GetOrdinal("ZFILENAME");
                int num11 = reader.GetOrdinal("ZORIGINALFILENAME");
                int num12 = reader.GetOrdinal("ZUNIFORMTYPEIDENTIFIER");
                while (reader.Read())
                {
                    SidecarFile2 item = new SidecarFile2();
                    if (ordinal >= 0)
                    {
                        // The key uses a hard cast, so a NULL or non-integer Z_PK throws instead
                        // of being skipped.
                        item.primaryKey = (long) reader.GetValue(ordinal);
                    }
                    if (num2 >= 0)
                    {
                        // "as long?" turns any value not returned as Int64 into null. The same
                        // applies to the size, index, asset and date fields below.
                        item.entityId = reader.IsDBNull(num2) ? null : (reader.GetValue(num2) as long?);
                    }
                    if (num3 >= 0)
                    {
                        item.optimisticLockVersion = reader.IsDBNull(num3) ? null : (reader.GetValue(num3) as long?);
                    }
                    if (num4 >= 0)
                    {
                        item.compressedSize = reader.IsDBNull(num4) ? null : (reader.GetValue(num4) as long?);
                    }
                    if (num5 >= 0)
                    {
                        item.index = reader.IsDBNull(num5) ? null : (reader.GetValue(num5) as long?);
                    }
                    if (num6 >= 0)
                    {
                        item.assetId = reader.IsDBNull(num6) ? null : (reader.GetValue(num6) as long?);
                    }
                    if (num7 >= 0)
                    {
                        item.secondaryAssetId = reader.IsDBNull(num7) ? null : (reader.GetValue(num7) as long?);
                    }
                    if (num8 >= 0)
                    {
                        // Both sidecar dates are read as integers, unlike the asset dates, which
                        // are read as doubles. A date the reader returns as a double therefore
                        // becomes null here.
                        item.captureDate = reader.IsDBNull(num8) ? null : (reader.GetValue(num8) as long?);
                    }
                    if (num9 >= 0)
                    {
                        item.modificationDate = reader.IsDBNull(num9) ? null : (reader.GetValue(num9) as long?);
                    }
                    if (num10 >= 0)
                    {
                        // Non-text values in the name and type columns become null instead of
                        // throwing.
                        item.fileName = reader.IsDBNull(num10) ? null : (reader.GetValue(num10) as string);
                    }
                    if (num11 >= 0)
                    {
                        item.originalFileName = reader.IsDBNull(num11) ? null : (reader.GetValue(num11) as string);
                    }
                    if (num12 >= 0)
                    {
                        item.uniformTypeIdentifier = reader.IsDBNull(num12) ? null : (reader.GetValue(num12) as string);
                    }
                    // Duplicate keys overwrite silently, and the last row read is kept.
                    selectResult[item.primaryKey] = item;
                }
            }
            return selectResult;
        }
    }
}
