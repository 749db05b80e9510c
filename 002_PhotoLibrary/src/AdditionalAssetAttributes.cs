/*
 * Loads five SQLite tables (Z_PRIMARYKEY, Z_METADATA, Z_15ALBUMLISTS, Z_16ASSETS and
 * ZADDITIONALASSETATTRIBUTES) into in-memory record objects, one class per table. Every class
 * keeps its column values in private fields that only its own static fetch method writes, and
 * callers read them through get-only properties. Each fetch runs a SELECT * on the connection and
 * optional transaction it is given, resolves the column ordinals by name once, then copies every
 * row into a new record. The tables keyed by a single column come back as dictionaries and the two
 * link tables come back as lists. The fetch methods share no state, so they can be called in any
 * order, including within one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace PhotoLibrary
{
    /// <summary>
    /// Holds one Z_PRIMARYKEY row; its fields are written only by FetchPrimaryKeys and exposed
    /// through read-only properties.
    /// </summary>
    internal sealed class PrimaryKeyRecord2
    {
        private long _zEnt;
        private string _zName;
        private long? _zSuper;
        private long? _zMax;

        internal long EntityId
        {
            get { return _zEnt; }
        }
        internal string Name
        {
            get { return _zName; }
        }
        internal long? SuperId
        {
            get { return _zSuper; }
        }
        internal long? MaxPrimaryKey
        {
            get { return _zMax; }
        }

        /// <summary>
        /// Reads every Z_PRIMARYKEY row into a dictionary keyed by the Z_ENT value. An empty table
        /// yields an empty dictionary. When two rows share a Z_ENT, the row read later replaces the
        /// earlier one, so two rows with Z_ENT 5 leave only the second.
        /// </summary>
        internal static Dictionary<long, PrimaryKeyRecord2> FetchPrimaryKeys(SqliteDatabase manager, DbConnection conn, DbTransaction tran = null)
        {
            Dictionary<long, PrimaryKeyRecord2> dict = new Dictionary<long, PrimaryKeyRecord2>();

            // The reader is declared inside the command's using block, so it is disposed at the
            // end of that block, before the command itself, and after the dictionary is fully
            // built.
            using (DbCommand cmd = manager.CreateCommand("SELECT * FROM Z_PRIMARYKEY", conn, tran))
            {
                using DbDataReader reader = cmd.ExecuteReader();
                // Ordinals are resolved by name once, before the loop, so each row is read by
                // index and the column order produced by SELECT * does not matter.
                int o_ZEnt = reader.GetOrdinal("Z_ENT");
                int o_ZName = reader.GetOrdinal("Z_NAME");
                int o_ZSuper = reader.GetOrdinal("Z_SUPER");
                int o_ZMax = reader.GetOrdinal("Z_MAX");

                while (reader.Read())
                {
                    PrimaryKeyRecord2 ZPrimaryKeyItem = new PrimaryKeyRecord2();
                    // Z_ENT is unboxed with a direct cast, so a NULL, or a value not boxed as
                    // long, throws InvalidCastException and aborts the whole fetch.
                    if (o_ZEnt >= 0) ZPrimaryKeyItem._zEnt = (long)reader.GetValue(o_ZEnt);
                    if (o_ZName >= 0) ZPrimaryKeyItem._zName = reader.IsDBNull(o_ZName) ? null : reader.GetValue(o_ZName) as string;
                    // For nullable columns, DBNull is mapped to null first, and the as long?
                    // conversion then yields null for any value boxed as another type. A boxed
                    // long 42 comes through as 42, while a double 42.0 becomes null rather than
                    // 42.
                    if (o_ZSuper >= 0) ZPrimaryKeyItem._zSuper = (reader.IsDBNull(o_ZSuper) ? null : reader.GetValue(o_ZSuper)) as long?;
                    if (o_ZMax >= 0) ZPrimaryKeyItem._zMax = (reader.IsDBNull(o_ZMax) ? null : reader.GetValue(o_ZMax)) as long?;
                    // Indexer assignment rather than Add, so a repeated key overwrites the earlier
                    // entry instead of throwing.
                    dict[ZPrimaryKeyItem._zEnt] = ZPrimaryKeyItem;
                }
            }

            return dict;
        }
    }

    /// <summary>
    /// Holds one Z_METADATA row: a version number, text UUID and raw plist bytes, filled only by
    /// FetchMetadata.
    /// </summary>
    internal sealed class MetadataRecord2
    {
        private long _zVersion;
        private string _zUuid;
        private byte[] _zPlist;

        internal long Version
        {
            get { return _zVersion; }
        }
        internal string Uuid
        {
            get { return _zUuid; }
        }
        internal byte[] Plist
        {
            get { return _zPlist; }
        }

        /// <summary>
        /// Follows the same pattern as FetchPrimaryKeys but keys the dictionary by Z_VERSION. A
        /// repeated version keeps the row read last, and an empty table gives an empty dictionary.
        /// </summary>
        internal static Dictionary<long, MetadataRecord2> FetchMetadata(SqliteDatabase manager, DbConnection conn, DbTransaction tran = null)
        {
            Dictionary<long, MetadataRecord2> dict = new Dictionary<long, MetadataRecord2>();

            using (DbCommand cmd = manager.CreateCommand("SELECT * FROM Z_METADATA", conn, tran))
            {
                using DbDataReader reader = cmd.ExecuteReader();
                int o_ZVersion = reader.GetOrdinal("Z_VERSION");
                int o_ZUuid = reader.GetOrdinal("Z_UUID");
                int o_ZPlist = reader.GetOrdinal("Z_PLIST");

                while (reader.Read())
                {
                    MetadataRecord2 ZMetadataItem = new MetadataRecord2();
                    // Z_VERSION becomes the dictionary key, so it must be a non-NULL long;
                    // otherwise the cast throws.
                    if (o_ZVersion >= 0) ZMetadataItem._zVersion = (long)reader.GetValue(o_ZVersion);
                    if (o_ZUuid >= 0) ZMetadataItem._zUuid = reader.IsDBNull(o_ZUuid) ? null : reader.GetValue(o_ZUuid) as string;
                    // Z_PLIST is kept as the byte array returned by the reader with no parsing
                    // here, and the Plist property hands out that same array rather than a copy.
                    if (o_ZPlist >= 0) ZMetadataItem._zPlist = reader.IsDBNull(o_ZPlist) ? null : reader.GetValue(o_ZPlist) as byte[];
                    dict[ZMetadataItem._zVersion] = ZMetadataItem;
                }
            }

            return dict;
        }
    }

    /// <summary>
    /// Holds one Z_15ALBUMLISTS row, pairing the Z_15ALBUMS and Z_3ALBUMLISTS values (exposed as
    /// AlbumId and AlbumListId) with an optional Z_FOK_15ALBUMS value.
    /// </summary>
    internal sealed class AlbumListLink2
    {
        private long _zSub15Albums;
        private long _zSub3AlbumLists;
        private long? _zFokSub15Albums;

        internal long AlbumId
        {
            get { return _zSub15Albums; }
        }
        internal long AlbumListId
        {
            get { return _zSub3AlbumLists; }
        }
        internal long? ForeignKeyId
        {
            get { return _zFokSub15Albums; }
        }

        /// <summary>
        /// Returns a list rather than a dictionary, since no single column is used as a key. Every
        /// row is kept, duplicates included, in the order the reader yields them, and an empty
        /// table gives an empty list.
        /// </summary>
        internal static List<AlbumListLink2> FetchAlbumListLinks(SqliteDatabase manager, DbConnection conn, DbTransaction tran = null)
        {
            List<AlbumListLink2> list = new List<AlbumListLink2>();

            using (DbCommand cmd = manager.CreateCommand("SELECT * FROM Z_15ALBUMLISTS", conn, tran))
            {
                using DbDataReader reader = cmd.ExecuteReader();
                int o_ZSub15Albums = reader.GetOrdinal("Z_15ALBUMS");
                int o_ZSub3AlbumLists = reader.GetOrdinal("Z_3ALBUMLISTS");
                int o_ZFokSub15Albums = reader.GetOrdinal("Z_FOK_15ALBUMS");

                while (reader.Read())
                {
                    AlbumListLink2 U15AlbumListsItem = new AlbumListLink2();
                    // Both pairing columns use a direct cast, so a NULL in either one throws. Only
                    // Z_FOK_15ALBUMS may be NULL, in which case it is stored as null.
                    if (o_ZSub15Albums >= 0) U15AlbumListsItem._zSub15Albums = (long)reader.GetValue(o_ZSub15Albums);
                    if (o_ZSub3AlbumLists >= 0) U15AlbumListsItem._zSub3AlbumLists = (long)reader.GetValue(o_ZSub3AlbumLists);
                    if (o_ZFokSub15Albums >= 0) U15AlbumListsItem._zFokSub15Albums = (reader.IsDBNull(o_ZFokSub15Albums) ? null : reader.GetValue(o_ZFokSub15Albums)) as long?;
                    list.Add(U15AlbumListsItem);
                }
            }

            return list;
        }
    }

    /// <summary>
    /// Holds one Z_16ASSETS row, pairing the Z_16ALBUMS and Z_23ASSETS values (exposed as AlbumId
    /// and AssetId) with an optional Z_FOK_23ASSETS value.
    /// </summary>
    internal sealed class AlbumAssetLink3
    {
        private long _zSub16Albums;
        private long _zSub23Assets;
        private long? _zFokSub23Assets;

        internal long AlbumId
        {
            get { return _zSub16Albums; }
        }
        internal long AssetId
        {
            get { return _zSub23Assets; }
        }
        internal long? ForeignKeyId
        {
            get { return _zFokSub23Assets; }
        }

        /// <summary>
        /// Mirrors FetchAlbumListLinks for the Z_16ASSETS table: every row is returned in reader
        /// order, with no deduplication.
        /// </summary>
        internal static List<AlbumAssetLink3> FetchAlbumAssetLinks(SqliteDatabase manager, DbConnection conn, DbTransaction tran = null)
        {
            List<AlbumAssetLink3> list = new List<AlbumAssetLink3>();

            using (DbCommand cmd = manager.CreateCommand("SELECT * FROM Z_16ASSETS", conn, tran))
            {
                using DbDataReader reader = cmd.ExecuteReader();
                int o_ZSub16Albums = reader.GetOrdinal("Z_16ALBUMS");
                int o_ZSub23Assets = reader.GetOrdinal("Z_23ASSETS");
                int o_ZFokSub23Assets = reader.GetOrdinal("Z_FOK_23ASSETS");

                while (reader.Read())
                {
                    AlbumAssetLink3 U16AssetsItem = new AlbumAssetLink3();
                    // As with the other link table, both pairing columns must be non-NULL longs or
                    // the cast throws.
                    if (o_ZSub16Albums >= 0) U16AssetsItem._zSub16Albums = (long)reader.GetValue(o_ZSub16Albums);
                    if (o_ZSub23Assets >= 0) U16AssetsItem._zSub23Assets = (long)reader.GetValue(o_ZSub23Assets);
                    if (o_ZFokSub23Assets >= 0) U16AssetsItem._zFokSub23Assets = (reader.IsDBNull(o_ZFokSub23Assets) ? null : reader.GetValue(o_ZFokSub23Assets)) as long?;
                    // No key check is made, so the same pair of values appearing in two rows
                    // yields two list entries.
                    list.Add(U16AssetsItem);
                }
            }

            return list;
        }
    }

    /// <summary>
    /// Holds one ZADDITIONALASSETATTRIBUTES row. Only the Z_PK value is non-nullable; the other
    /// numeric fields are nullable, and the text and blob fields default to null.
    /// </summary>
    internal sealed class AdditionalAssetAttributes
    {
        private long _zPk;
        private long? _zEnt;
        private long? _zOpt;
        private long? _zEmbeddedThumbnailHeight;
        private long? _zEmbeddedThumbnailLength;
        private long? _zEmbeddedThumbnailOffset;
        private long? _zEmbeddedThumbnailWidth;
        private long? _zHighDynamicRangeType;
        private long? _zOriginalFileSize;
        private long? _zOriginalHeight;
        private long? _zOriginalOrientation;
        private long? _zOriginalWidth;
        private long? _zAsset;
        private long? _z23Asset;
        private double? _zDuration;
        private string _zCreatorBundleID;
        private string _zOriginalFileName;
        private string _zOriginalPath;
        private byte[] _zImportSessionID;
        private byte[] _zOriginalAssetsUUID;

        internal long PrimaryKey
        {
            get { return _zPk; }
        }
        internal long? EntityId
        {
            get { return _zEnt; }
        }
        internal long? OptimisticVersion
        {
            get { return _zOpt; }
        }
        internal long? EmbeddedThumbnailHeight
        {
            get { return _zEmbeddedThumbnailHeight; }
        }
        internal long? EmbeddedThumbnailLength
        {
            get { return _zEmbeddedThumbnailLength; }
        }
        internal long? EmbeddedThumbnailOffset
        {
            get { return _zEmbeddedThumbnailOffset; }
        }
        internal long? EmbeddedThumbnailWidth
        {
            get { return _zEmbeddedThumbnailWidth; }
        }
        internal long? HighDynamicRangeType
        {
            get { return _zHighDynamicRangeType; }
        }
        internal long? OriginalFileSize
        {
            get { return _zOriginalFileSize; }
        }
        internal long? OriginalHeight
        {
            get { return _zOriginalHeight; }
        }
        internal long? OriginalOrientation
        {
            get { return _zOriginalOrientation; }
        }
        internal long? OriginalWidth
        {
            get { return _zOriginalWidth; }
        }
        internal long? AssetId
        {
            get { return _zAsset; }
        }
        internal long? AssetLinkId
        {
            get { return _z23Asset; }
        }
        internal double? Duration
        {
            get { return _zDuration; }
        }
        internal string CreatorBundleId
        {
            get { return _zCreatorBundleID; }
        }
        internal string OriginalFileName
        {
            get { return _zOriginalFileName; }
        }
        internal string OriginalPath
        {
            get { return _zOriginalPath; }
        }
        internal byte[] ImportSessionId
        {
            get { return _zImportSessionID; }
        }
        internal byte[] OriginalAssetsUuid
        {
            get { return _zOriginalAssetsUUID; }
        }

        /// <summary>
        /// Builds a dictionary of attribute records keyed by Z_PK. An empty table returns an empty
        /// dictionary, and the reader and command are released before returning.
        /// </summary>
        internal static Dictionary<long, AdditionalAssetAttributes> FetchAdditionalAssetAttributes(SqliteDatabase manager, DbConnection conn, DbTransaction tran = null)
        {
            Dictionary<long, AdditionalAssetAttributes> dict = new Dictionary<long, AdditionalAssetAttributes>();

            using (DbCommand cmd = manager.CreateCommand("SELECT * FROM ZADDITIONALASSETATTRIBUTES", conn, tran))
            {
                using DbDataReader reader = cmd.ExecuteReader();
                // Twenty ordinals are looked up before any row is read. A field whose ordinal is
                // negative is skipped in the loop and keeps its default value.
                int o_ZPk = reader.GetOrdinal("Z_PK");
                int o_ZEnt = reader.GetOrdinal("Z_ENT");
                int o_ZOpt = reader.GetOrdinal("Z_OPT");
                int o_ZEmbeddedThumbnailHeight = reader.GetOrdinal("ZEMBEDDEDTHUMBNAILHEIGHT");
                int o_ZEmbeddedThumbnailLength = reader.GetOrdinal("ZEMBEDDEDTHUMBNAILLENGTH");
                int o_ZEmbeddedThumbnailOffset = reader.GetOrdinal("ZEMBEDDEDTHUMBNAILOFFSET");
                int o_ZEmbeddedThumbnailWidth = reader.GetOrdinal("ZEMBEDDEDTHUMBNAILWIDTH");
                int o_ZHighDynamicRangeType = reader.GetOrdinal("ZHIGHDYNAMICRANGETYPE");
                int o_ZOriginalFileSize = reader.GetOrdinal("ZORIGINALFILESIZE");
                int o_ZOriginalHeight = reader.GetOrdinal("ZORIGINALHEIGHT");
                int o_ZOriginalOrientation = reader.GetOrdinal("ZORIGINALORIENTATION");
                int o_ZOriginalWidth = reader.GetOrdinal("ZORIGINALWIDTH");
                int o_ZAsset = reader.GetOrdinal("ZASSET");
                int o_Z23Asset = reader.GetOrdinal("Z23_ASSET");
                int o_ZDuration = reader.GetOrdinal("ZDURATION");
                int o_ZCreatorBundleId = reader.GetOrdinal("ZCREATORBUNDLEID");
                int o_ZOriginalFileName = reader.GetOrdinal("ZORIGINALFILENAME");
                int o_ZOriginalPath = reader.GetOrdinal("ZORIGINALPATH");
                int o_ZImportSessionId = reader.GetOrdinal("ZIMPORTSESSIONID");
                int o_ZOriginalAssetsUuid = reader.GetOrdinal("ZORIGINALASSETSUUID");

                while (reader.Read())
                {
                    AdditionalAssetAttributes ZAdditionalAssetAttributesItem = new AdditionalAssetAttributes();
                    // Z_PK is the only column read with a direct cast, so a NULL or non-long value
                    // here throws, whereas every other column tolerates NULL.
                    if (o_ZPk >= 0) ZAdditionalAssetAttributesItem._zPk = (long)reader.GetValue(o_ZPk);
                    // Z_ENT is nullable here, unlike in PrimaryKeyRecord2, so a NULL entity value
                    // is stored as null instead of throwing.
                    if (o_ZEnt >= 0) ZAdditionalAssetAttributesItem._zEnt = (reader.IsDBNull(o_ZEnt) ? null : reader.GetValue(o_ZEnt)) as long?;
                    if (o_ZOpt >= 0) ZAdditionalAssetAttributesItem._zOpt = (reader.IsDBNull(o_ZOpt) ? null : reader.GetValue(o_ZOpt)) as long?;
                    if (o_ZEmbeddedThumbnailHeight >= 0) ZAdditionalAssetAttributesItem._zEmbeddedThumbnailHeight = (reader.IsDBNull(o_ZEmbeddedThumbnailHeight) ? null : reader.GetValue(o_ZEmbeddedThumbnailHeight)) as long?;
                    if (o_ZEmbeddedThumbnailLength >= 0) ZAdditionalAssetAttributesItem._zEmbeddedThumbnailLength = (reader.IsDBNull(o_ZEmbeddedThumbnailLength) ? null : reader.GetValue(o_ZEmbeddedThumbnailLength)) as long?;
                    if (o_ZEmbeddedThumbnailOffset >= 0) ZAdditionalAssetAttributesItem._zEmbeddedThumbnailOffset = (reader.IsDBNull(o_ZEmbeddedThumbnailOffset) ? null : reader.GetValue(o_ZEmbeddedThumbnailOffset)) as long?;
                    if (o_ZEmbeddedThumbnailWidth >= 0) ZAdditionalAssetAttributesItem._zEmbeddedThumbnailWidth = (reader.IsDBNull(o_ZEmbeddedThumbnailWidth) ? null : reader.GetValue(o_ZEmbeddedThumbnailWidth)) as long?;
                    if (o_ZHighDynamicRangeType >= 0) ZAdditionalAssetAttributesItem._zHighDynamicRangeType = (reader.IsDBNull(o_ZHighDynamicRangeType) ? null : reader.GetValue(o_ZHighDynamicRangeType)) as long?;
                    if (o_ZOriginalFileSize >= 0) ZAdditionalAssetAttributesItem._zOriginalFileSize = (reader.IsDBNull(o_ZOriginalFileSize) ? null : reader.GetValue(o_ZOriginalFileSize)) as long?;
                    if (o_ZOriginalHeight >= 0) ZAdditionalAssetAttributesItem._zOriginalHeight = (reader.IsDBNull(o_ZOriginalHeight) ? null : reader.GetValue(o_ZOriginalHeight)) as long?;
                    if (o_ZOriginalOrientation >= 0) ZAdditionalAssetAttributesItem._zOriginalOrientation = (reader.IsDBNull(o_ZOriginalOrientation) ? null : reader.GetValue(o_ZOriginalOrientation)) as long?;
                    if (o_ZOriginalWidth >= 0) ZAdditionalAssetAttributesItem._zOriginalWidth = (reader.IsDBNull(o_ZOriginalWidth) ? null : reader.GetValue(o_ZOriginalWidth)) as long?;
                    if (o_ZAsset >= 0) ZAdditionalAssetAttributesItem._zAsset = (reader.IsDBNull(o_ZAsset) ? null : reader.GetValue(o_ZAsset)) as long?;
                    if (o_Z23Asset >= 0) ZAdditionalAssetAttributesItem._z23Asset = (reader.IsDBNull(o_Z23Asset) ? null : reader.GetValue(o_Z23Asset)) as long?;
                    // ZDURATION uses as double?, so if the reader returns a duration boxed as
                    // long, for example 3, the field becomes null rather than 3.0.
                    if (o_ZDuration >= 0) ZAdditionalAssetAttributesItem._zDuration = (reader.IsDBNull(o_ZDuration) ? null : reader.GetValue(o_ZDuration)) as double?;
                    // Text columns use as string after the DBNull check, so a value the reader
                    // returns as a non-string also ends up null.
                    if (o_ZCreatorBundleId >= 0) ZAdditionalAssetAttributesItem._zCreatorBundleID = reader.IsDBNull(o_ZCreatorBundleId) ? null : reader.GetValue(o_ZCreatorBundleId) as string;
                    if (o_ZOriginalFileName >= 0) ZAdditionalAssetAttributesItem._zOriginalFileName = reader.IsDBNull(o_ZOriginalFileName) ? null : reader.GetValue(o_ZOriginalFileName) as string;
                    if (o_ZOriginalPath >= 0) ZAdditionalAssetAttributesItem._zOriginalPath = reader.IsDBNull(o_ZOriginalPath) ? null : reader.GetValue(o_ZOriginalPath) as string;
                    // Blob columns are stored as the byte arrays the reader returns, with no
                    // conversion to a Guid or other identifier.
                    if (o_ZImportSessionId >= 0) ZAdditionalAssetAttributesItem._zImportSessionID = reader.IsDBNull(o_ZImportSessionId) ? null : reader.GetValue(o_ZImportSessionId) as byte[];
                    if (o_ZOriginalAssetsUuid >= 0) ZAdditionalAssetAttributesItem._zOriginalAssetsUUID = reader.IsDBNull(o_ZOriginalAssetsUuid) ? null : reader.GetValue(o_ZOriginalAssetsUuid) as byte[];
                    // A repeated Z_PK keeps the row read last.
                    dict[ZAdditionalAssetAttributesItem._zPk] = ZAdditionalAssetAttributesItem;
                }
            }

            // The records hold only copied values, strings and arrays, and no reference to the
            // disposed reader, command or connection.
            return dict;
        }
    }
}
