/*
 * Reads every row of the ZADJUSTMENT table through a command from SqliteDatabase.CreateCommand and
 * turns each row into an Adjustment keyed by its Z_PK value. The static loader resolves all column
 * ordinals once. It then copies each column into the private fields, mapping database NULLs to
 * null. The properties only expose those fields, so within this class the loader is the only code
 * that fills them.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
namespace PhotoLibrary {
	internal sealed class Adjustment
	{
		private long primaryKey;

		private long? entityId;

		private long? version;

		private long? identifier;

		private long? assetId;

		private long? asset11Id;

		private long? fokAssetId;

		private string filterName;

		private byte[] filterSettings;
		public Adjustment()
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

		internal long? FokAssetId
		{
			get
			{
				return this.fokAssetId;
			}
		}

		internal string FilterName
		{
			get
			{
				return this.filterName;
			}
		}

		internal byte[] FilterSettings
		{
			get
			{
				return this.filterSettings;
			}
		}

		/// <summary>
		/// The optional transaction is passed to CreateCommand as given. An empty table yields an
		/// empty dictionary. Any exception from the query propagates after the using blocks dispose
		/// the reader and the command.
		/// </summary>
		internal static Dictionary<long, Adjustment> LoadAdjustments(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<long, Adjustment> zadjustments = new Dictionary<long, Adjustment>();
			using (DbCommand command = database.CreateCommand("SELECT * FROM ZADJUSTMENT", connection, transaction))
			{
				using DbDataReader reader = command.ExecuteReader();
				// Ordinals are looked up once against the result set, not per row. A negative
				// ordinal makes the matching field keep its default: 0 for the key, null for the
				// rest.
				int ord_Z_PK = reader.GetOrdinal("Z_PK");
				int ord_Z_ENT = reader.GetOrdinal("Z_ENT");
				int ord_Z_OPT = reader.GetOrdinal("Z_OPT");
				int ord_ZIDENTIFIER = reader.GetOrdinal("ZIDENTIFIER");
				int ord_ZASSET = reader.GetOrdinal("ZASSET");
				int ord_Z11_ASSET = reader.GetOrdinal("Z11_ASSET");
				int ord_Z_FOK_ASSET = reader.GetOrdinal("Z_FOK_ASSET");
				int ord_ZFILTERNAME = reader.GetOrdinal("ZFILTERNAME");
				int ord_ZFILTERSETTINGS = reader.GetOrdinal("ZFILTERSETTINGS");
				while (reader.Read())
				{
					Adjustment adjustment = new Adjustment();
					if (ord_Z_PK >= 0)
					{
						// This is an unboxing cast, so a NULL or a value boxed as anything but
						// long throws InvalidCastException and aborts the whole load.
						adjustment.primaryKey = (long)reader.GetValue(ord_Z_PK);
					}
					if (ord_Z_ENT >= 0)
					{
						// The as long? conversion yields null both for NULL and for a value of
						// another boxed type, so a double 3.0 in this column would arrive as null
						// instead of 3.
						adjustment.entityId = (reader.IsDBNull(ord_Z_ENT) ? null : reader.GetValue(ord_Z_ENT) as long?);
					}
					if (ord_Z_OPT >= 0)
					{
						adjustment.version = (reader.IsDBNull(ord_Z_OPT) ? null : reader.GetValue(ord_Z_OPT) as long?);
					}
					if (ord_ZIDENTIFIER >= 0)
					{
						adjustment.identifier = (reader.IsDBNull(ord_ZIDENTIFIER) ? null : reader.GetValue(ord_ZIDENTIFIER) as long?);
					}
					if (ord_ZASSET >= 0)
					{
						adjustment.assetId = (reader.IsDBNull(ord_ZASSET) ? null : reader.GetValue(ord_ZASSET) as long?);
					}
					if (ord_Z11_ASSET >= 0)
					{
						adjustment.asset11Id = (reader.IsDBNull(ord_Z11_ASSET) ? null : reader.GetValue(ord_Z11_ASSET) as long?);
					}
					if (ord_Z_FOK_ASSET >= 0)
					{
						adjustment.fokAssetId = (reader.IsDBNull(ord_Z_FOK_ASSET) ? null : reader.GetValue(ord_Z_FOK_ASSET) as long?);
					}
					if (ord_ZFILTERNAME >= 0)
					{
						adjustment.filterName = (reader.IsDBNull(ord_ZFILTERNAME) ? null : reader.GetValue(ord_ZFILTERNAME) as string);
					}
					if (ord_ZFILTERSETTINGS >= 0)
					{
						adjustment.filterSettings = (reader.IsDBNull(ord_ZFILTERSETTINGS) ? null : reader.GetValue(ord_ZFILTERSETTINGS) as byte[]);
					}
					// This uses indexer assignment, not Add, so a repeated key replaces the
					// earlier row. With two rows whose Z_PK is 7, only the later one survives.
					zadjustments[adjustment.primaryKey] = adjustment;
				}
			}
			return zadjustments;
		}
	}
}
