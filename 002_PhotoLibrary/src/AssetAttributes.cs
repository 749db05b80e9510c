/*
 * Loads the ZADDITIONALASSETATTRIBUTES table into a dictionary of read-only records keyed by the
 * Z_PK value. Load resolves every column's ordinal once, then walks the rows, creating one record
 * per row and copying each column into a matching field, with database NULLs becoming null. Only
 * Z_PK is read as a required long; the other nineteen columns land in nullable longs, a nullable
 * double, strings or byte arrays. Callers only read the result through getter properties, since
 * nothing outside Load assigns the fields.
 */
namespace PhotoLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;

    internal sealed class AssetAttributes
    {
        /// <summary>
        /// Dictionary key of the record; it stays 0 when the Z_PK column is not read, which makes
        /// every such row share key 0.
        /// </summary>
        private long id;
        private long? entityId;
        private long? version;
        private long? embeddedThumbnailHeight;
        private long? embeddedThumbnailLength;
        private long? embeddedThumbnailOffset;
        private long? embeddedThumbnailWidth;
        private long? highDynamicRangeType;
        private long? originalFileSize;
        private long? originalHeight;
        private long? originalOrientation;
        private long? originalWidth;
        private long? assetId;
        private long? assetReference;
        private double? duration;
        private string creatorBundleId;
        private string originalFileName;
        private string originalPath;
        /// <summary>
        /// The property below returns this same array reference, so a caller that writes into the
        /// array changes what every later caller reads.
        /// </summary>
        private byte[] importSessionId;
        private byte[] originalAssetsUuid;

        /// <summary>
        /// A record made with this constructor outside Load keeps id 0 and null in every other
        /// field.
        /// </summary>
        public AssetAttributes()
        {
        }

        internal long Id => this.id;

        internal long? EntityId => this.entityId;

        internal long? Version => this.version;

        internal long? EmbeddedThumbnailHeight => this.embeddedThumbnailHeight;

        internal long? EmbeddedThumbnailLength => this.embeddedThumbnailLength;

        internal long? EmbeddedThumbnailOffset => this.embeddedThumbnailOffset;

        internal long? EmbeddedThumbnailWidth => this.embeddedThumbnailWidth;

        internal long? HighDynamicRangeType => this.highDynamicRangeType;

        internal long? OriginalFileSize => this.originalFileSize;

        internal long? OriginalHeight => this.originalHeight;

        internal long? OriginalOrientation => this.originalOrientation;

        internal long? OriginalWidth => this.originalWidth;

        internal long? AssetId => this.assetId;

        internal long? AssetReference => this.assetReference;

        internal double? Duration => this.duration;

        internal string CreatorBundleId => this.creatorBundleId;

        internal string OriginalFileName => this.originalFileName;

        internal string OriginalPath => this.originalPath;

        internal byte[] ImportSessionId => this.importSessionId;

        internal byte[] OriginalAssetsUuid => this.originalAssetsUuid;

        /// <summary>
        /// Runs one query over the whole table on the supplied connection and optional transaction;
        /// with no rows the result is an empty dictionary, not null.
        /// </summary>
        internal static Dictionary<long, AssetAttributes> Load(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
        {
            Dictionary<long, AssetAttributes> dictionary = new Dictionary<long, AssetAttributes>();
            using (DbCommand command = database.CreateCommand("SELECT * FROM ZADDITIONALASSETATTRIBUTES", connection, transaction))
            {
                using DbDataReader reader = command.ExecuteReader();
                // Ordinals are resolved once before the loop so each row is read by index; a
                // negative ordinal skips that column for every row and leaves its field at the
                // default.
                int idOrdinal = reader.GetOrdinal("Z_PK");
                int entityIdOrdinal = reader.GetOrdinal("Z_ENT");
                int versionOrdinal = reader.GetOrdinal("Z_OPT");
                int embeddedThumbnailHeightOrdinal = reader.GetOrdinal("ZEMBEDDEDTHUMBNAILHEIGHT");
                int embeddedThumbnailLengthOrdinal = reader.GetOrdinal("ZEMBEDDEDTHUMBNAILLENGTH");
                int embeddedThumbnailOffsetOrdinal = reader.GetOrdinal("ZEMBEDDEDTHUMBNAILOFFSET");
                int embeddedThumbnailWidthOrdinal = reader.GetOrdinal("ZEMBEDDEDTHUMBNAILWIDTH");
                int highDynamicRangeTypeOrdinal = reader.GetOrdinal("ZHIGHDYNAMICRANGETYPE");
                int originalFileSizeOrdinal = reader.GetOrdinal("ZORIGINALFILESIZE");
                int originalHeightOrdinal = reader.GetOrdinal("ZORIGINALHEIGHT");
                int originalOrientationOrdinal = reader.GetOrdinal("ZORIGINALORIENTATION");
                int originalWidthOrdinal = reader.GetOrdinal("ZORIGINALWIDTH");
                int assetIdOrdinal = reader.GetOrdinal("ZASSET");
                int assetReferenceOrdinal = reader.GetOrdinal("Z11_ASSET");
                int durationOrdinal = reader.GetOrdinal("ZDURATION");
                int creatorBundleIdOrdinal = reader.GetOrdinal("ZCREATORBUNDLEID");
                int originalFileNameOrdinal = reader.GetOrdinal("ZORIGINALFILENAME");
                int originalPathOrdinal = reader.GetOrdinal("ZORIGINALPATH");
                int importSessionIdOrdinal = reader.GetOrdinal("ZIMPORTSESSIONID");
                int originalAssetsUuidOrdinal = reader.GetOrdinal("ZORIGINALASSETSUUID");
                while (reader.Read())
                {
                    AssetAttributes item = new AssetAttributes();
                    if (idOrdinal >= 0)
                    {
                        // Z_PK is unboxed straight to long, so a NULL key or a non-long boxed
                        // value throws InvalidCastException and aborts the load, discarding rows
                        // already read.
                        item.id = (long) reader.GetValue(idOrdinal);
                    }
                    if (entityIdOrdinal >= 0)
                    {
                        // Each nullable column follows the same pattern: IsDBNull maps a database
                        // NULL to null, and the as cast maps any value that is not a boxed long to
                        // null too, e.g. a boxed int 3 becomes null rather than 3.
                        item.entityId = reader.IsDBNull(entityIdOrdinal) ? null : (reader.GetValue(entityIdOrdinal) as long?);
                    }
                    if (versionOrdinal >= 0)
                    {
                        item.version = reader.IsDBNull(versionOrdinal) ? null : (reader.GetValue(versionOrdinal) as long?);
                    }
                    if (embeddedThumbnailHeightOrdinal >= 0)
                    {
                        item.embeddedThumbnailHeight = reader.IsDBNull(embeddedThumbnailHeightOrdinal) ? null : (reader.GetValue(embeddedThumbnailHeightOrdinal) as long?);
                    }
                    if (embeddedThumbnailLengthOrdinal >= 0)
                    {
                        item.embeddedThumbnailLength = reader.IsDBNull(embeddedThumbnailLengthOrdinal) ? null : (reader.GetValue(embeddedThumbnailLengthOrdinal) as long?);
                    }
                    if (embeddedThumbnailOffsetOrdinal >= 0)
                    {
                        item.embeddedThumbnailOffset = reader.IsDBNull(embeddedThumbnailOffsetOrdinal) ? null : (reader.GetValue(embeddedThumbnailOffsetOrdinal) as long?);
                    }
                    if (embeddedThumbnailWidthOrdinal >= 0)
                    {
                        item.embeddedThumbnailWidth = reader.IsDBNull(embeddedThumbnailWidthOrdinal) ? null : (reader.GetValue(embeddedThumbnailWidthOrdinal) as long?);
                    }
                    if (highDynamicRangeTypeOrdinal >= 0)
                    {
                        item.highDynamicRangeType = reader.IsDBNull(highDynamicRangeTypeOrdinal) ? null : (reader.GetValue(highDynamicRangeTypeOrdinal) as long?);
                    }
                    if (originalFileSizeOrdinal >= 0)
                    {
                        item.originalFileSize = reader.IsDBNull(originalFileSizeOrdinal) ? null : (reader.GetValue(originalFileSizeOrdinal) as long?);
                    }
                    if (originalHeightOrdinal >= 0)
                    {
                        item.originalHeight = reader.IsDBNull(originalHeightOrdinal) ? null : (reader.GetValue(originalHeightOrdinal) as long?);
                    }
                    if (originalOrientationOrdinal >= 0)
                    {
                        item.originalOrientation = reader.IsDBNull(originalOrientationOrdinal) ? null : (reader.GetValue(originalOrientationOrdinal) as long?);
                    }
                    if (originalWidthOrdinal >= 0)
                    {
                        item.originalWidth = reader.IsDBNull(originalWidthOrdinal) ? null : (reader.GetValue(originalWidthOrdinal) as long?);
                    }
                    if (assetIdOrdinal >= 0)
                    {
                        // ZASSET and Z11_ASSET are read independently, so either, both or neither
                        // may be null on a given record.
                        item.assetId = reader.IsDBNull(assetIdOrdinal) ? null : (reader.GetValue(assetIdOrdinal) as long?);
                    }
                    if (assetReferenceOrdinal >= 0)
                    {
                        item.assetReference = reader.IsDBNull(assetReferenceOrdinal) ? null : (reader.GetValue(assetReferenceOrdinal) as long?);
                    }
                    if (durationOrdinal >= 0)
                    {
                        // Unlike the other numeric columns this one is taken as a double; a boxed
                        // double 2.5 is kept, but a boxed long 2 fails the as cast and leaves the
                        // field null.
                        item.duration = reader.IsDBNull(durationOrdinal) ? null : (reader.GetValue(durationOrdinal) as double?);
                    }
                    if (creatorBundleIdOrdinal >= 0)
                    {
                        // String columns use as string, so a value of any other type, such as a
                        // byte array, becomes null instead of being converted.
                        item.creatorBundleId = reader.IsDBNull(creatorBundleIdOrdinal) ? null : (reader.GetValue(creatorBundleIdOrdinal) as string);
                    }
                    if (originalFileNameOrdinal >= 0)
                    {
                        item.originalFileName = reader.IsDBNull(originalFileNameOrdinal) ? null : (reader.GetValue(originalFileNameOrdinal) as string);
                    }
                    if (originalPathOrdinal >= 0)
                    {
                        item.originalPath = reader.IsDBNull(originalPathOrdinal) ? null : (reader.GetValue(originalPathOrdinal) as string);
                    }
                    if (importSessionIdOrdinal >= 0)
                    {
                        // Byte array columns are kept only when the reader returns a byte[]; the
                        // returned array reference is stored without any length check.
                        item.importSessionId = reader.IsDBNull(importSessionIdOrdinal) ? null : (reader.GetValue(importSessionIdOrdinal) as byte[]);
                    }
                    if (originalAssetsUuidOrdinal >= 0)
                    {
                        item.originalAssetsUuid = reader.IsDBNull(originalAssetsUuidOrdinal) ? null : (reader.GetValue(originalAssetsUuidOrdinal) as byte[]);
                    }
                    // The indexer overwrites, so a repeated Z_PK keeps only the last row read; if
                    // Z_PK were not read, three rows would all map to key 0 and leave one entry.
                    dictionary[item.id] = item;
                }
            }
            // Returned only after the reader and command blocks have closed, so the caller holds
            // no open reader.
            return dictionary;
        }
    }
}
