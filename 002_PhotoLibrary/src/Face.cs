/*
 * Loads every ZFACE row into a Face keyed by Z_PK. Column ordinals are resolved once. Each row's
 * integer columns are then read as nullable longs, and ZALBUMUUID and ZRELATIVERECTVALUE are read
 * as raw byte arrays, with NULL mapped to null. The getter-only properties are the only way to
 * read the values back.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
namespace PhotoLibrary {
	internal sealed class Face
	{
		private long primaryKey;

		private long? entityId;

		private long? version;

		private long? identifier;

		private long? assetId;

		private long? asset11Id;

		/// <summary>
		/// Holds the byte array the reader produced; this class neither parses nor copies it, and
		/// AlbumUuid returns the same instance.
		/// </summary>
		private byte[] albumUuid;

		private byte[] relativeRectValue;
		public Face()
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

		internal long? AssetId
		{
			get
			{
				return this.assetId;
			}
		}

		internal long? Asset11Id
		{
			get
			{
				return this.asset11Id;
			}
		}

		internal byte[] AlbumUuid
		{
			get
			{
				return this.albumUuid;
			}
		}

		internal byte[] RelativeRectValue
		{
			get
			{
				return this.relativeRectValue;
			}
		}

		/// <summary>
		/// The transaction defaults to null and is passed as given to CreateCommand. The reader is
		/// disposed before the command because it is declared inside the command's using block.
		/// </summary>
		internal static Dictionary<long, Face> LoadFaces(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<long, Face> zfaces = new Dictionary<long, Face>();
			using (DbCommand command = database.CreateCommand("SELECT * FROM ZFACE", connection, transaction))
			{
				using DbDataReader reader = command.ExecuteReader();
				int ord_Z_PK = reader.GetOrdinal("Z_PK");
				int ord_Z_ENT = reader.GetOrdinal("Z_ENT");
				int ord_Z_OPT = reader.GetOrdinal("Z_OPT");
				int ord_ZIDENTIFIER = reader.GetOrdinal("ZIDENTIFIER");
				int ord_ZASSET = reader.GetOrdinal("ZASSET");
				int ord_Z11_ASSET = reader.GetOrdinal("Z11_ASSET");
				int ord_ZALBUMUUID = reader.GetOrdinal("ZALBUMUUID");
				int ord_ZRELATIVERECTVALUE = reader.GetOrdinal("ZRELATIVERECTVALUE");
				while (reader.Read())
				{
					Face face = new Face();
					if (ord_Z_PK >= 0)
					{
						face.primaryKey = (long)reader.GetValue(ord_Z_PK);
					}
					if (ord_Z_ENT >= 0)
					{
						// A value that is not a boxed long, such as a double, becomes null here
						// rather than throwing. So null does not always mean the column held NULL.
						face.entityId = (reader.IsDBNull(ord_Z_ENT) ? null : reader.GetValue(ord_Z_ENT) as long?);
					}
					if (ord_Z_OPT >= 0)
					{
						face.version = (reader.IsDBNull(ord_Z_OPT) ? null : reader.GetValue(ord_Z_OPT) as long?);
					}
					if (ord_ZIDENTIFIER >= 0)
					{
						face.identifier = (reader.IsDBNull(ord_ZIDENTIFIER) ? null : reader.GetValue(ord_ZIDENTIFIER) as long?);
					}
					if (ord_ZASSET >= 0)
					{
						face.assetId = (reader.IsDBNull(ord_ZASSET) ? null : reader.GetValue(ord_ZASSET) as long?);
					}
					if (ord_Z11_ASSET >= 0)
					{
						face.asset11Id = (reader.IsDBNull(ord_Z11_ASSET) ? null : reader.GetValue(ord_Z11_ASSET) as long?);
					}
					if (ord_ZALBUMUUID >= 0)
					{
						face.albumUuid = (reader.IsDBNull(ord_ZALBUMUUID) ? null : reader.GetValue(ord_ZALBUMUUID) as byte[]);
					}
					if (ord_ZRELATIVERECTVALUE >= 0)
					{
						// The as byte[] conversion likewise gives null if the column comes back as
						// a string instead of a blob.
						face.relativeRectValue = (reader.IsDBNull(ord_ZRELATIVERECTVALUE) ? null : reader.GetValue(ord_ZRELATIVERECTVALUE) as byte[]);
					}
					zfaces[face.primaryKey] = face;
				}
			}
			return zfaces;
		}
	}
}
