/*
 * Loads all rows of ZALBUMLIST into AlbumList2 instances keyed by Z_PK, using the same pattern as
 * the other loaders. Ordinals are resolved up front, NULL columns become null, and the getter-only
 * properties expose what the loader set.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
namespace PhotoLibrary {
	internal sealed class AlbumList2
	{
		private long primaryKey;

		private long? entityId;

		private long? version;

		private long? identifier;

		private long? pendingItemsCount;

		public AlbumList2()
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

		internal long? Identifier
		{
			get
			{
				return this.identifier;
			}
		}

		internal long? PendingItemsCount
		{
			get
			{
				return this.pendingItemsCount;
			}
		}

		/// <summary>
		/// Each call builds a fresh dictionary and keeps no state between calls. An empty table
		/// gives an empty dictionary.
		/// </summary>
		internal static Dictionary<long, AlbumList2> LoadAlbumLists(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<long, AlbumList2> zalbumlists = new Dictionary<long, AlbumList2>();
			using (DbCommand command = database.CreateCommand("SELECT * FROM ZALBUMLIST", connection, transaction))
			{
				using DbDataReader reader = command.ExecuteReader();
				int ord_Z_PK = reader.GetOrdinal("Z_PK");
				int ord_Z_ENT = reader.GetOrdinal("Z_ENT");
				int ord_Z_OPT = reader.GetOrdinal("Z_OPT");
				int ord_ZIDENTIFIER = reader.GetOrdinal("ZIDENTIFIER");
				int ord_ZPENDINGITEMSCOUNT = reader.GetOrdinal("ZPENDINGITEMSCOUNT");
				while (reader.Read())
				{
					AlbumList2 albumList = new AlbumList2();
					if (ord_Z_PK >= 0)
					{
						// Z_PK must come back as a boxed long; NULL or any other type throws
						// InvalidCastException.
						albumList.primaryKey = (long)reader.GetValue(ord_Z_PK);
					}
					if (ord_Z_ENT >= 0)
					{
						albumList.entityId = (reader.IsDBNull(ord_Z_ENT) ? null : reader.GetValue(ord_Z_ENT) as long?);
					}
					if (ord_Z_OPT >= 0)
					{
						albumList.version = (reader.IsDBNull(ord_Z_OPT) ? null : reader.GetValue(ord_Z_OPT) as long?);
					}
					if (ord_ZIDENTIFIER >= 0)
					{
						albumList.identifier = (reader.IsDBNull(ord_ZIDENTIFIER) ? null : reader.GetValue(ord_ZIDENTIFIER) as long?);
					}
					if (ord_ZPENDINGITEMSCOUNT >= 0)
					{
						albumList.pendingItemsCount = (reader.IsDBNull(ord_ZPENDINGITEMSCOUNT) ? null : reader.GetValue(ord_ZPENDINGITEMSCOUNT) as long?);
					}
					// A duplicate Z_PK overwrites the earlier entry. If the Z_PK ordinal were
					// negative, every row would share key 0 and only the last row would remain.
					zalbumlists[albumList.primaryKey] = albumList;
				}
			}
			return zalbumlists;
		}
	}
}
