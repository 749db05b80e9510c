/*
 * Reads the whole ZGENERICALBUM table into GenericAlbum2 objects keyed by Z_PK. The loader looks
 * up sixteen column ordinals once. For each row it copies the integer columns into nullable long
 * fields, ZTITLE into a string, and ZIMPORTSESSIONID and ZUUID into byte arrays, turning NULL into
 * null. Every property is a getter over a private field.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
namespace PhotoLibrary {
	internal sealed class GenericAlbum2
	{
		private long primaryKey;

		private long? entityId;

		private long? version;

		private long? cachedCount;

		private long? cachedPhotosCount;

		private long? cachedVideosCount;

		private long? kind;

		private long? pendingItemsCount;

		private long? pendingItemsType;

		private long? keyAssetId;

		private long? keyAsset11Id;

		private long? keyAssetFaceIdentifier;

		private long? keyAssetFaceThumbnailIndex;

		private string title;

		private byte[] importSessionId;

		/// <summary>
		/// Kept as the raw byte array from the reader; Uuid returns that same array instance.
		/// </summary>
		private byte[] uuid;
		/// <summary>
		/// Leaves primaryKey at 0 and every nullable field null; within this class only
		/// LoadGenericAlbums assigns values.
		/// </summary>
		public GenericAlbum2()
		{
		}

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

		internal long? Version
		{
			get
			{
				return this.version;
			}
		}

		internal long? CachedCount
		{
			get
			{
				return this.cachedCount;
			}
		}

		internal long? CachedPhotosCount
		{
			get
			{
				return this.cachedPhotosCount;
			}
		}

		internal long? CachedVideosCount
		{
			get
			{
				return this.cachedVideosCount;
			}
		}

		internal long? Kind
		{
			get
			{
				return this.kind;
			}
		}

		internal long? PendingItemsCount
		{
			get
			{
				return this.pendingItemsCount;
			}
		}

		internal long? PendingItemsType
		{
			get
			{
				return this.pendingItemsType;
			}
		}

		internal long? KeyAssetId
		{
			get
			{
				return this.keyAssetId;
			}
		}

		internal long? KeyAsset11Id
		{
			get
			{
				return this.keyAsset11Id;
			}
		}

		internal long? KeyAssetFaceIdentifier
		{
			get
			{
				return this.keyAssetFaceIdentifier;
			}
		}

		internal long? KeyAssetFaceThumbnailIndex
		{
			get
			{
				return this.keyAssetFaceThumbnailIndex;
			}
		}

		internal string Title
		{
			get
			{
				return this.title;
			}
		}

		internal byte[] ImportSessionId
		{
			get
			{
				return this.importSessionId;
			}
		}

		internal byte[] Uuid
		{
			get
			{
				return this.uuid;
			}
		}

		/// <summary>
		/// Each call runs a fresh query and builds a new dictionary, with nothing cached.
		/// Exceptions from CreateCommand, ExecuteReader or a failed cast propagate out, and the
		/// using blocks dispose the reader and then the command.
		/// </summary>
		internal static Dictionary<long, GenericAlbum2> LoadGenericAlbums(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<long, GenericAlbum2> zgenericalbums = new Dictionary<long, GenericAlbum2>();
			using (DbCommand command = database.CreateCommand("SELECT * FROM ZGENERICALBUM", connection, transaction))
			{
				using DbDataReader reader = command.ExecuteReader();
				// All ordinals are fetched before the first Read, so the per-row loop does no name
				// lookups. Reordering the table's columns changes only these ordinals, not the
				// loop.
				int ord_Z_PK = reader.GetOrdinal("Z_PK");
				int ord_Z_ENT = reader.GetOrdinal("Z_ENT");
				int ord_Z_OPT = reader.GetOrdinal("Z_OPT");
				int ord_ZCACHEDCOUNT = reader.GetOrdinal("ZCACHEDCOUNT");
				int ord_ZCACHEDPHOTOSCOUNT = reader.GetOrdinal("ZCACHEDPHOTOSCOUNT");
				int ord_ZCACHEDVIDEOSCOUNT = reader.GetOrdinal("ZCACHEDVIDEOSCOUNT");
				int ord_ZKIND = reader.GetOrdinal("ZKIND");
				int ord_ZPENDINGITEMSCOUNT = reader.GetOrdinal("ZPENDINGITEMSCOUNT");
				int ord_ZPENDINGITEMSTYPE = reader.GetOrdinal("ZPENDINGITEMSTYPE");
				int ord_ZKEYASSET = reader.GetOrdinal("ZKEYASSET");
				int ord_Z11_KEYASSET = reader.GetOrdinal("Z11_KEYASSET");
				int ord_ZKEYASSETFACEIDENTIFIER = reader.GetOrdinal("ZKEYASSETFACEIDENTIFIER");
				int ord_ZKEYASSETFACETHUMBNAILINDEX = reader.GetOrdinal("ZKEYASSETFACETHUMBNAILINDEX");
				int ord_ZTITLE = reader.GetOrdinal("ZTITLE");
				int ord_ZIMPORTSESSIONID = reader.GetOrdinal("ZIMPORTSESSIONID");
				int ord_ZUUID = reader.GetOrdinal("ZUUID");
				while (reader.Read())
				{
					GenericAlbum2 album = new GenericAlbum2();
					if (ord_Z_PK >= 0)
					{
						// Only Z_PK is read with a hard unboxing cast. If it is NULL or not a
						// boxed long, the InvalidCastException ends the load and no dictionary is
						// returned.
						album.primaryKey = (long)reader.GetValue(ord_Z_PK);
					}
					if (ord_Z_ENT >= 0)
					{
						album.entityId = (reader.IsDBNull(ord_Z_ENT) ? null : reader.GetValue(ord_Z_ENT) as long?);
					}
					if (ord_Z_OPT >= 0)
					{
						album.version = (reader.IsDBNull(ord_Z_OPT) ? null : reader.GetValue(ord_Z_OPT) as long?);
					}
					if (ord_ZCACHEDCOUNT >= 0)
					{
						// Cached counts are copied as stored and not checked against any rows. A
						// NULL count stays null rather than becoming 0, so null and 0 reach
						// callers as different values.
						album.cachedCount = (reader.IsDBNull(ord_ZCACHEDCOUNT) ? null : reader.GetValue(ord_ZCACHEDCOUNT) as long?);
					}
					if (ord_ZCACHEDPHOTOSCOUNT >= 0)
					{
						album.cachedPhotosCount = (reader.IsDBNull(ord_ZCACHEDPHOTOSCOUNT) ? null : reader.GetValue(ord_ZCACHEDPHOTOSCOUNT) as long?);
					}
					if (ord_ZCACHEDVIDEOSCOUNT >= 0)
					{
						album.cachedVideosCount = (reader.IsDBNull(ord_ZCACHEDVIDEOSCOUNT) ? null : reader.GetValue(ord_ZCACHEDVIDEOSCOUNT) as long?);
					}
					if (ord_ZKIND >= 0)
					{
						album.kind = (reader.IsDBNull(ord_ZKIND) ? null : reader.GetValue(ord_ZKIND) as long?);
					}
					if (ord_ZPENDINGITEMSCOUNT >= 0)
					{
						album.pendingItemsCount = (reader.IsDBNull(ord_ZPENDINGITEMSCOUNT) ? null : reader.GetValue(ord_ZPENDINGITEMSCOUNT) as long?);
					}
					if (ord_ZPENDINGITEMSTYPE >= 0)
					{
						album.pendingItemsType = (reader.IsDBNull(ord_ZPENDINGITEMSTYPE) ? null : reader.GetValue(ord_ZPENDINGITEMSTYPE) as long?);
					}
					if (ord_ZKEYASSET >= 0)
					{
						// ZKEYASSET and Z11_KEYASSET fill separate fields. Either, both or neither
						// may be set, and nothing here reconciles them.
						album.keyAssetId = (reader.IsDBNull(ord_ZKEYASSET) ? null : reader.GetValue(ord_ZKEYASSET) as long?);
					}
					if (ord_Z11_KEYASSET >= 0)
					{
						album.keyAsset11Id = (reader.IsDBNull(ord_Z11_KEYASSET) ? null : reader.GetValue(ord_Z11_KEYASSET) as long?);
					}
					if (ord_ZKEYASSETFACEIDENTIFIER >= 0)
					{
						album.keyAssetFaceIdentifier = (reader.IsDBNull(ord_ZKEYASSETFACEIDENTIFIER) ? null : reader.GetValue(ord_ZKEYASSETFACEIDENTIFIER) as long?);
					}
					if (ord_ZKEYASSETFACETHUMBNAILINDEX >= 0)
					{
						album.keyAssetFaceThumbnailIndex = (reader.IsDBNull(ord_ZKEYASSETFACETHUMBNAILINDEX) ? null : reader.GetValue(ord_ZKEYASSETFACETHUMBNAILINDEX) as long?);
					}
					if (ord_ZTITLE >= 0)
					{
						// The as string conversion gives null for NULL and for any non-string
						// value, such as a blob in ZTITLE.
						album.title = (reader.IsDBNull(ord_ZTITLE) ? null : reader.GetValue(ord_ZTITLE) as string);
					}
					if (ord_ZIMPORTSESSIONID >= 0)
					{
						album.importSessionId = (reader.IsDBNull(ord_ZIMPORTSESSIONID) ? null : reader.GetValue(ord_ZIMPORTSESSIONID) as byte[]);
					}
					if (ord_ZUUID >= 0)
					{
						album.uuid = (reader.IsDBNull(ord_ZUUID) ? null : reader.GetValue(ord_ZUUID) as byte[]);
					}
					// Later rows with the same Z_PK replace earlier ones. For example, rows keyed
					// 3, 5, 3 leave two entries, with key 3 holding the third row.
					zgenericalbums[album.primaryKey] = album;
				}
			}
			return zgenericalbums;
		}
	}
}
