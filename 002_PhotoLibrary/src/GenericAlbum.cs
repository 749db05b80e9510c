/*
 * Loads four SQLite tables (ZADJUSTMENT, ZALBUMLIST, ZFACE and ZGENERICALBUM) into read-only
 * in-memory records, with one sealed class per table. Each class has a static LoadAll that builds
 * a SELECT * command through the SqliteDatabase helper and looks up every column's ordinal once
 * from the reader. It then copies each row into a fresh instance by writing that instance's
 * private fields directly. Each LoadAll returns a dictionary keyed by the Z_PK column. Columns
 * such as ZASSET or ZKEYASSET stay raw long? values, and nothing here resolves them to other
 * records. The classes share no state, so they can be loaded in any order.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
namespace PhotoLibrary
{
/// <summary>
/// Row of ZADJUSTMENT. Only LoadAll fills an instance, because the fields have no setters and the
/// class has only its default constructor.
/// </summary>
sealed class Adjustment3
{
    /// <summary>
    /// _primaryKey is the non-nullable Z_PK value and also this record's dictionary key. Every
    /// other column maps to a nullable field, so a SQL NULL comes through as null rather than a
    /// default number.
    /// </summary>
    private long _primaryKey;
    private long? _entityId;
    private long? _optionVersion;
    private long? _identifier;
    private long? _assetPk;
    private long? _assetOwnerPk;
    private long? _fokAssetPk;
    private string _filterName;
    /// <summary>
    /// Raw blob from ZFILTERSETTINGS, kept undecoded. FilterSettings returns this same array
    /// instance, so a caller writing into it changes the stored record.
    /// </summary>
    private byte[] _filterSettings;
    internal long PrimaryKey { get{return _primaryKey;}}
    internal long? EntityId { get{return _entityId;}}
    internal long? OptionVersion { get{return _optionVersion;}}
    internal long? Identifier { get{return _identifier;}}
    internal long? AssetPk { get{return _assetPk;}}
    internal long? AssetOwnerPk { get{return _assetOwnerPk;}}
    internal long? FokAssetPk { get{return _fokAssetPk;}}
    internal string FilterName { get{return _filterName;}}
    internal byte[] FilterSettings { get{return _filterSettings;}}
    /// <summary>
    /// Reads all of ZADJUSTMENT in one pass and returns a new dictionary on each call. An empty
    /// table yields an empty dictionary, not null. connection and transaction go straight to
    /// database.CreateCommand, so the caller chooses which connection runs the read and whether it
    /// joins a transaction.
    /// </summary>
    internal static Dictionary<long, Adjustment3> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
    {
        Dictionary<long, Adjustment3> result = new Dictionary<long, Adjustment3>();
        using (DbCommand command = database.CreateCommand("SELECT * FROM ZADJUSTMENT", connection, transaction))
        {
            using DbDataReader reader = command.ExecuteReader();
            // Ordinals are looked up once before the loop rather than for each row. Lookup is by
            // name, so the order of columns in the table does not matter.
            int pkIndex = reader.GetOrdinal("Z_PK");
            int entIndex = reader.GetOrdinal("Z_ENT");
            int optIndex = reader.GetOrdinal("Z_OPT");
            int identifierIndex = reader.GetOrdinal("ZIDENTIFIER");
            int assetIndex = reader.GetOrdinal("ZASSET");
            int assetOwnerIndex = reader.GetOrdinal("Z11_ASSET");
            int fokAssetIndex = reader.GetOrdinal("Z_FOK_ASSET");
            int filterNameIndex = reader.GetOrdinal("ZFILTERNAME");
            int filterSettingsIndex = reader.GetOrdinal("ZFILTERSETTINGS");
            while (reader.Read())
            {
                Adjustment3 item = new Adjustment3();
                // Each column is guarded by a non-negative ordinal. When a guard fails, the field
                // keeps its default: 0 for the key and null for the rest.
                if (pkIndex >= 0)
                {
                    // This is an unboxing cast, so Z_PK must arrive as a boxed long. A NULL or any
                    // other CLR type here throws InvalidCastException and aborts the whole load,
                    // unlike the nullable columns below.
                    item._primaryKey = (long)reader.GetValue(pkIndex);
                }
                if (entIndex >= 0)
                {
                    // IsDBNull turns SQL NULL into null. The "as long?" then also yields null for
                    // a non-null value of another type: a boxed double 3.0, for example, becomes
                    // null rather than 3.
                    item._entityId = reader.IsDBNull(entIndex) ? null : reader.GetValue(entIndex) as long?;
                }
                if (optIndex >= 0)
                {
                    item._optionVersion = reader.IsDBNull(optIndex) ? null : reader.GetValue(optIndex) as long?;
                }
                if (identifierIndex >= 0)
                {
                    item._identifier = reader.IsDBNull(identifierIndex) ? null : reader.GetValue(identifierIndex) as long?;
                }
                if (assetIndex >= 0)
                {
                    item._assetPk = reader.IsDBNull(assetIndex) ? null : reader.GetValue(assetIndex) as long?;
                }
                if (assetOwnerIndex >= 0)
                {
                    item._assetOwnerPk = reader.IsDBNull(assetOwnerIndex) ? null : reader.GetValue(assetOwnerIndex) as long?;
                }
                if (fokAssetIndex >= 0)
                {
                    item._fokAssetPk = reader.IsDBNull(fokAssetIndex) ? null : reader.GetValue(fokAssetIndex) as long?;
                }
                if (filterNameIndex >= 0)
                {
                    // Text columns use "as string", so a non-text value in ZFILTERNAME, such as a
                    // blob, also ends up null.
                    item._filterName = reader.IsDBNull(filterNameIndex) ? null : reader.GetValue(filterNameIndex) as string;
                }
                if (filterSettingsIndex >= 0)
                {
                    item._filterSettings = reader.IsDBNull(filterSettingsIndex) ? null : reader.GetValue(filterSettingsIndex) as byte[];
                }
                // This uses indexer assignment, not Add. If two rows share a Z_PK, the later row
                // replaces the earlier one instead of throwing.
                result[item._primaryKey] = item;
            }
        }
        // By this point the reader has been disposed at the end of the command's block, before the
        // command itself. The returned records therefore hold no open database objects.
        return result;
    }
}
/// <summary>
/// Row of ZALBUMLIST, holding only the key, entity, option, identifier and pending-count columns.
/// Loading follows the same per-column rules as Adjustment3.LoadAll.
/// </summary>
sealed class AlbumList3
{
    private long _primaryKey;
    private long? _entityId;
    private long? _optionVersion;
    private long? _identifier;
    private long? _pendingItemsCount;
    internal long PrimaryKey { get{return _primaryKey;}}
    internal long? EntityId { get{return _entityId;}}
    internal long? OptionVersion { get{return _optionVersion;}}
    internal long? Identifier { get{return _identifier;}}
    internal long? PendingItemsCount { get{return _pendingItemsCount;}}
    /// <summary>
    /// Same one-pass read, here of ZALBUMLIST: ordinals are resolved once, each row gets one new
    /// instance, Z_PK must be a boxed long, and the last duplicate key wins.
    /// </summary>
    internal static Dictionary<long, AlbumList3> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
    {
        Dictionary<long, AlbumList3> result = new Dictionary<long, AlbumList3>();
        using (DbCommand command = database.CreateCommand("SELECT * FROM ZALBUMLIST", connection, transaction))
        {
            using DbDataReader reader = command.ExecuteReader();
            int pkIndex = reader.GetOrdinal("Z_PK");
            int entIndex = reader.GetOrdinal("Z_ENT");
            int optIndex = reader.GetOrdinal("Z_OPT");
            int identifierIndex = reader.GetOrdinal("ZIDENTIFIER");
            int pendingItemsCountIndex = reader.GetOrdinal("ZPENDINGITEMSCOUNT");
            while (reader.Read())
            {
                AlbumList3 item = new AlbumList3();
                if (pkIndex >= 0)
                {
                    item._primaryKey = (long)reader.GetValue(pkIndex);
                }
                if (entIndex >= 0)
                {
                    item._entityId = reader.IsDBNull(entIndex) ? null : reader.GetValue(entIndex) as long?;
                }
                if (optIndex >= 0)
                {
                    item._optionVersion = reader.IsDBNull(optIndex) ? null : reader.GetValue(optIndex) as long?;
                }
                if (identifierIndex >= 0)
                {
                    item._identifier = reader.IsDBNull(identifierIndex) ? null : reader.GetValue(identifierIndex) as long?;
                }
                if (pendingItemsCountIndex >= 0)
                {
                    // A stored pending count of 0 stays 0 and is distinct from a NULL column,
                    // which gives null.
                    item._pendingItemsCount = reader.IsDBNull(pendingItemsCountIndex) ? null : reader.GetValue(pendingItemsCountIndex) as long?;
                }
                result[item._primaryKey] = item;
            }
        }
        return result;
    }
}
/// <summary>
/// Row of ZFACE. Besides the shared key columns it keeps two asset columns and two blob columns.
/// </summary>
sealed class Face2
{
    private long _primaryKey;
    private long? _entityId;
    private long? _optionVersion;
    private long? _identifier;
    private long? _assetPk;
    private long? _assetOwnerPk;
    /// <summary>
    /// Both blobs are kept exactly as read. AlbumUuid and RelativeRectValue are not parsed into a
    /// Guid or a rectangle here.
    /// </summary>
    private byte[] _albumUuid;
    private byte[] _relativeRectValue;
    internal long PrimaryKey { get{return _primaryKey;}}
    internal long? EntityId { get{return _entityId;}}
    internal long? OptionVersion { get{return _optionVersion;}}
    internal long? Identifier { get{return _identifier;}}
    internal long? AssetPk { get{return _assetPk;}}
    internal long? AssetOwnerPk { get{return _assetOwnerPk;}}
    internal byte[] AlbumUuid { get{return _albumUuid;}}
    internal byte[] RelativeRectValue { get{return _relativeRectValue;}}
    /// <summary>
    /// Loads every ZFACE row. If the command or a bad Z_PK throws, the caller gets no partial
    /// dictionary, because result is only returned after the loop ends.
    /// </summary>
    internal static Dictionary<long, Face2> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
    {
        Dictionary<long, Face2> result = new Dictionary<long, Face2>();
        using (DbCommand command = database.CreateCommand("SELECT * FROM ZFACE", connection, transaction))
        {
            using DbDataReader reader = command.ExecuteReader();
            int pkIndex = reader.GetOrdinal("Z_PK");
            int entIndex = reader.GetOrdinal("Z_ENT");
            int optIndex = reader.GetOrdinal("Z_OPT");
            int identifierIndex = reader.GetOrdinal("ZIDENTIFIER");
            int assetIndex = reader.GetOrdinal("ZASSET");
            // Z11_ASSET is read into _assetOwnerPk, separately from ZASSET in _assetPk, and both
            // are kept as plain numbers.
            int assetOwnerIndex = reader.GetOrdinal("Z11_ASSET");
            int albumUuidIndex = reader.GetOrdinal("ZALBUMUUID");
            int relativeRectIndex = reader.GetOrdinal("ZRELATIVERECTVALUE");
            while (reader.Read())
            {
                Face2 item = new Face2();
                if (pkIndex >= 0)
                {
                    item._primaryKey = (long)reader.GetValue(pkIndex);
                }
                if (entIndex >= 0)
                {
                    item._entityId = reader.IsDBNull(entIndex) ? null : reader.GetValue(entIndex) as long?;
                }
                if (optIndex >= 0)
                {
                    item._optionVersion = reader.IsDBNull(optIndex) ? null : reader.GetValue(optIndex) as long?;
                }
                if (identifierIndex >= 0)
                {
                    item._identifier = reader.IsDBNull(identifierIndex) ? null : reader.GetValue(identifierIndex) as long?;
                }
                if (assetIndex >= 0)
                {
                    item._assetPk = reader.IsDBNull(assetIndex) ? null : reader.GetValue(assetIndex) as long?;
                }
                if (assetOwnerIndex >= 0)
                {
                    item._assetOwnerPk = reader.IsDBNull(assetOwnerIndex) ? null : reader.GetValue(assetOwnerIndex) as long?;
                }
                if (albumUuidIndex >= 0)
                {
                    // "as byte[]" yields null for a non-null value that is not a blob, such as a
                    // text value stored in ZALBUMUUID.
                    item._albumUuid = reader.IsDBNull(albumUuidIndex) ? null : reader.GetValue(albumUuidIndex) as byte[];
                }
                if (relativeRectIndex >= 0)
                {
                    item._relativeRectValue = reader.IsDBNull(relativeRectIndex) ? null : reader.GetValue(relativeRectIndex) as byte[];
                }
                result[item._primaryKey] = item;
            }
        }
        return result;
    }
}
/// <summary>
/// Row of ZGENERICALBUM, the widest record here at sixteen columns, read under the same per-column
/// rules as the other three classes.
/// </summary>
sealed class GenericAlbum
{
    private long _primaryKey;
    private long? _entityId;
    private long? _optionVersion;
    /// <summary>
    /// The three cached counts are copied as stored. Nothing here checks that the photo and video
    /// counts add up to the total.
    /// </summary>
    private long? _cachedCount;
    private long? _cachedPhotosCount;
    private long? _cachedVideosCount;
    private long? _kind;
    private long? _pendingItemsCount;
    private long? _pendingItemsType;
    /// <summary>
    /// _keyAsset comes from ZKEYASSET and _keyAssetOwner from Z11_KEYASSET. This is the same split
    /// as between ZASSET and Z11_ASSET in Adjustment3 and Face2.
    /// </summary>
    private long? _keyAsset;
    private long? _keyAssetOwner;
    private long? _keyAssetFaceIdentifier;
    private long? _keyAssetFaceThumbnailIndex;
    private string _title;
    private byte[] _importSessionId;
    private byte[] _uuid;
    internal long PrimaryKey { get{return _primaryKey;}}
    internal long? EntityId { get{return _entityId;}}
    internal long? OptionVersion { get{return _optionVersion;}}
    internal long? CachedCount { get{return _cachedCount;}}
    internal long? CachedPhotosCount { get{return _cachedPhotosCount;}}
    internal long? CachedVideosCount { get{return _cachedVideosCount;}}
    internal long? Kind { get{return _kind;}}
    internal long? PendingItemsCount { get{return _pendingItemsCount;}}
    internal long? PendingItemsType { get{return _pendingItemsType;}}
    internal long? KeyAsset { get{return _keyAsset;}}
    internal long? KeyAssetOwner { get{return _keyAssetOwner;}}
    internal long? KeyAssetFaceIdentifier { get{return _keyAssetFaceIdentifier;}}
    internal long? KeyAssetFaceThumbnailIndex { get{return _keyAssetFaceThumbnailIndex;}}
    internal string Title { get{return _title;}}
    internal byte[] ImportSessionId { get{return _importSessionId;}}
    internal byte[] Uuid { get{return _uuid;}}
    /// <summary>
    /// Reads ZGENERICALBUM in one pass with the same rules as the other loaders, resolving all
    /// sixteen ordinals before the first row.
    /// </summary>
    internal static Dictionary<long, GenericAlbum> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
    {
        Dictionary<long, GenericAlbum> result = new Dictionary<long, GenericAlbum>();
        using (DbCommand command = database.CreateCommand("SELECT * FROM ZGENERICALBUM", connection, transaction))
        {
            using DbDataReader reader = command.ExecuteReader();
            int pkIndex = reader.GetOrdinal("Z_PK");
            int entIndex = reader.GetOrdinal("Z_ENT");
            int optIndex = reader.GetOrdinal("Z_OPT");
            int cachedCountIndex = reader.GetOrdinal("ZCACHEDCOUNT");
            int cachedPhotosCountIndex = reader.GetOrdinal("ZCACHEDPHOTOSCOUNT");
            int cachedVideosCountIndex = reader.GetOrdinal("ZCACHEDVIDEOSCOUNT");
            int kindIndex = reader.GetOrdinal("ZKIND");
            int pendingItemsCountIndex = reader.GetOrdinal("ZPENDINGITEMSCOUNT");
            int pendingItemsTypeIndex = reader.GetOrdinal("ZPENDINGITEMSTYPE");
            int keyAssetIndex = reader.GetOrdinal("ZKEYASSET");
            int keyAssetOwnerIndex = reader.GetOrdinal("Z11_KEYASSET");
            int keyAssetFaceIdentifierIndex = reader.GetOrdinal("ZKEYASSETFACEIDENTIFIER");
            // The local name ends in IndexIndex because the column itself is
            // ZKEYASSETFACETHUMBNAILINDEX. The variable holds that column's ordinal, not the
            // thumbnail index value.
            int keyAssetFaceThumbnailIndexIndex = reader.GetOrdinal("ZKEYASSETFACETHUMBNAILINDEX");
            int titleIndex = reader.GetOrdinal("ZTITLE");
            int importSessionIdIndex = reader.GetOrdinal("ZIMPORTSESSIONID");
            int uuidIndex = reader.GetOrdinal("ZUUID");
            while (reader.Read())
            {
                GenericAlbum item = new GenericAlbum();
                if (pkIndex >= 0)
                {
                    item._primaryKey = (long)reader.GetValue(pkIndex);
                }
                if (entIndex >= 0)
                {
                    item._entityId = reader.IsDBNull(entIndex) ? null : reader.GetValue(entIndex) as long?;
                }
                if (optIndex >= 0)
                {
                    item._optionVersion = reader.IsDBNull(optIndex) ? null : reader.GetValue(optIndex) as long?;
                }
                if (cachedCountIndex >= 0)
                {
                    item._cachedCount = reader.IsDBNull(cachedCountIndex) ? null : reader.GetValue(cachedCountIndex) as long?;
                }
                if (cachedPhotosCountIndex >= 0)
                {
                    item._cachedPhotosCount = reader.IsDBNull(cachedPhotosCountIndex) ? null : reader.GetValue(cachedPhotosCountIndex) as long?;
                }
                if (cachedVideosCountIndex >= 0)
                {
                    item._cachedVideosCount = reader.IsDBNull(cachedVideosCountIndex) ? null : reader.GetValue(cachedVideosCountIndex) as long?;
                }
                if (kindIndex >= 0)
                {
                    // ZKIND is kept as a raw number, with no mapping to named kinds here.
                    item._kind = reader.IsDBNull(kindIndex) ? null : reader.GetValue(kindIndex) as long?;
                }
                if (pendingItemsCountIndex >= 0)
                {
                    item._pendingItemsCount = reader.IsDBNull(pendingItemsCountIndex) ? null : reader.GetValue(pendingItemsCountIndex) as long?;
                }
                if (pendingItemsTypeIndex >= 0)
                {
                    item._pendingItemsType = reader.IsDBNull(pendingItemsTypeIndex) ? null : reader.GetValue(pendingItemsTypeIndex) as long?;
                }
                if (keyAssetIndex >= 0)
                {
                    item._keyAsset = reader.IsDBNull(keyAssetIndex) ? null : reader.GetValue(keyAssetIndex) as long?;
                }
                if (keyAssetOwnerIndex >= 0)
                {
                    item._keyAssetOwner = reader.IsDBNull(keyAssetOwnerIndex) ? null : reader.GetValue(keyAssetOwnerIndex) as long?;
                }
                if (keyAssetFaceIdentifierIndex >= 0)
                {
                    item._keyAssetFaceIdentifier = reader.IsDBNull(keyAssetFaceIdentifierIndex) ? null : reader.GetValue(keyAssetFaceIdentifierIndex) as long?;
                }
                if (keyAssetFaceThumbnailIndexIndex >= 0)
                {
                    item._keyAssetFaceThumbnailIndex = reader.IsDBNull(keyAssetFaceThumbnailIndexIndex) ? null : reader.GetValue(keyAssetFaceThumbnailIndexIndex) as long?;
                }
                if (titleIndex >= 0)
                {
                    // _title is null both when ZTITLE is NULL and when the stored value is not
                    // text, so callers cannot tell those two cases apart.
                    item._title = reader.IsDBNull(titleIndex) ? null : reader.GetValue(titleIndex) as string;
                }
                if (importSessionIdIndex >= 0)
                {
                    item._importSessionId = reader.IsDBNull(importSessionIdIndex) ? null : reader.GetValue(importSessionIdIndex) as byte[];
                }
                if (uuidIndex >= 0)
                {
                    item._uuid = reader.IsDBNull(uuidIndex) ? null : reader.GetValue(uuidIndex) as byte[];
                }
                // Keyed by Z_PK as in the other loaders, so a duplicate key keeps only the last
                // row read.
                result[item._primaryKey] = item;
            }
        }
        // An empty ZGENERICALBUM table gives an empty dictionary.
        return result;
    }
}
}
