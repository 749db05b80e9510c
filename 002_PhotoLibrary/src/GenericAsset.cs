using System;
using System.Collections.Generic;
using System.Data.Common;

namespace PhotoLibrary
{
	/// <summary>
	/// One row of ZGENERICASSET. Fields are only set by LoadAll. Every column except the key is
	/// nullable because the database may hold NULL there.
	/// </summary>
	internal sealed class GenericAsset
	{
		private long pk;

		private long? entityId;

		private long? optionsId;

		private long? complete;

		private long? flagged;

		private long? height;

		private long? kind;

		private long? orientation;

		private long? savedAssetType;

		private long? thumbnailIndex;

		private long? width;

		private long? additionalAttributes;

		private double? dateCreated;

		private double? modificationDate;

		private double? sortToken;

		private string directory;

		private string fileName;

		private string title;

		private string uniformTypeIdentifier;

		private byte[] faceRectangles;

		private byte[] uuid;

		private byte[] locationData;

		private byte[] imageUrlData;

		private byte[] thumbnailUrlData;

		internal long Pk
		{
			get
			{
				return pk;
			}
		}

		internal long? EntityId
		{
			get
			{
				return entityId;
			}
		}

		internal long? OptionsId
		{
			get
			{
				return optionsId;
			}
		}

		internal long? Complete
		{
			get
			{
				return complete;
			}
		}

		internal long? Flagged
		{
			get
			{
				return flagged;
			}
		}

		internal long? Height
		{
			get
			{
				return height;
			}
		}

		internal long? Kind
		{
			get
			{
				return kind;
			}
		}

		internal long? Orientation
		{
			get
			{
				return orientation;
			}
		}

		internal long? SavedAssetType
		{
			get
			{
				return savedAssetType;
			}
		}

		internal long? ThumbnailIndex
		{
			get
			{
				return thumbnailIndex;
			}
		}

		internal long? Width
		{
			get
			{
				return width;
			}
		}

		internal long? AdditionalAttributes
		{
			get
			{
				return additionalAttributes;
			}
		}

		internal double? DateCreated
		{
			get
			{
				return dateCreated;
			}
		}

		internal double? ModificationDate
		{
			get
			{
				return modificationDate;
			}
		}

		internal double? SortToken
		{
			get
			{
				return sortToken;
			}
		}

		internal string Directory
		{
			get
			{
				return directory;
			}
		}

		internal string FileName
		{
			get
			{
				return fileName;
			}
		}

		internal string Title
		{
			get
			{
				return title;
			}
		}

		internal string UniformTypeIdentifier
		{
			get
			{
				return uniformTypeIdentifier;
			}
		}

		internal byte[] FaceRectangles
		{
			get
			{
				return faceRectangles;
			}
		}

		internal byte[] Uuid
		{
			get
			{
				return uuid;
			}
		}

		internal byte[] LocationData
		{
			get
			{
				return locationData;
			}
		}

		internal byte[] ImageUrlData
		{
			get
			{
				return imageUrlData;
			}
		}

		internal byte[] ThumbnailUrlData
		{
			get
			{
				return thumbnailUrlData;
			}
		}

		/// <summary>
		/// Reads every ZGENERICASSET row into a map keyed by Z_PK. An empty table gives an empty
		/// map. The transaction may be null, so the read runs outside any transaction.
		/// </summary>
		internal static Dictionary<long, GenericAsset> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<long, GenericAsset> dictionary = new Dictionary<long, GenericAsset>();
			// SELECT * is paired with lookups by name, so column order in the table does not
			// matter.
			using (DbCommand dbCommand = database.CreateCommand("SELECT * FROM ZGENERICASSET", connection, transaction))
			{
				// All ordinals are resolved once, before the loop, and reused for every row.
				using DbDataReader dbDataReader = dbCommand.ExecuteReader();
				int ordinal = dbDataReader.GetOrdinal("Z_PK");
				int ordinal2 = dbDataReader.GetOrdinal("Z_ENT");
				int ordinal3 = dbDataReader.GetOrdinal("Z_OPT");
				int ordinal4 = dbDataReader.GetOrdinal("ZCOMPLETE");
				int ordinal5 = dbDataReader.GetOrdinal("ZFLAGGED");
				int ordinal6 = dbDataReader.GetOrdinal("ZHEIGHT");
				int ordinal7 = dbDataReader.GetOrdinal("ZKIND");
				int ordinal8 = dbDataReader.GetOrdinal("ZORIENTATION");
				int ordinal9 = dbDataReader.GetOrdinal("ZSAVEDASSETTYPE");
				int ordinal10 = dbDataReader.GetOrdinal("ZTHUMBNAILINDEX");
				int ordinal11 = dbDataReader.GetOrdinal("ZWIDTH");
				int ordinal12 = dbDataReader.GetOrdinal("ZADDITIONALATTRIBUTES");
				int ordinal13 = dbDataReader.GetOrdinal("ZDATECREATED");
				int ordinal14 = dbDataReader.GetOrdinal("ZMODIFICATIONDATE");
				int ordinal15 = dbDataReader.GetOrdinal("ZSORTTOKEN");
				int ordinal16 = dbDataReader.GetOrdinal("ZDIRECTORY");
				int ordinal17 = dbDataReader.GetOrdinal("ZFILENAME");
				int ordinal18 = dbDataReader.GetOrdinal("ZTITLE");
				int ordinal19 = dbDataReader.GetOrdinal("ZUNIFORMTYPEIDENTIFIER");
				int ordinal20 = dbDataReader.GetOrdinal("ZFACERECTANGLES");
				int ordinal21 = dbDataReader.GetOrdinal("ZUUID");
				int ordinal22 = dbDataReader.GetOrdinal("ZLOCATIONDATA");
				int ordinal23 = dbDataReader.GetOrdinal("ZIMAGEURLDATA");
				int ordinal24 = dbDataReader.GetOrdinal("ZTHUMBNAILURLDATA");
				while (dbDataReader.Read())
				{
					GenericAsset genericAsset = new GenericAsset();
					// Each column is read only when its ordinal is non-negative. A skipped column
					// leaves the field at its default: 0 for the key, null for the rest.
					if (ordinal >= 0)
					{
						// Unboxing needs the value to be a boxed Int64, so a NULL or non-integer
						// Z_PK throws InvalidCastException and ends the whole load.
						genericAsset.pk = (long)dbDataReader.GetValue(ordinal);
					}
					if (ordinal2 >= 0)
					{
						// The "as long?" form turns a value stored with another SQLite type (for
						// example a real or text in this column) into null without an error, the
						// same as a SQL NULL.
						genericAsset.entityId = (dbDataReader.IsDBNull(ordinal2) ? null : (dbDataReader.GetValue(ordinal2) as long?));
					}
					if (ordinal3 >= 0)
					{
						genericAsset.optionsId = (dbDataReader.IsDBNull(ordinal3) ? null : (dbDataReader.GetValue(ordinal3) as long?));
					}
					if (ordinal4 >= 0)
					{
						genericAsset.complete = (dbDataReader.IsDBNull(ordinal4) ? null : (dbDataReader.GetValue(ordinal4) as long?));
					}
					if (ordinal5 >= 0)
					{
						genericAsset.flagged = (dbDataReader.IsDBNull(ordinal5) ? null : (dbDataReader.GetValue(ordinal5) as long?));
					}
					if (ordinal6 >= 0)
					{
						genericAsset.height = (dbDataReader.IsDBNull(ordinal6) ? null : (dbDataReader.GetValue(ordinal6) as long?));
					}
					if (ordinal7 >= 0)
					{
						genericAsset.kind = (dbDataReader.IsDBNull(ordinal7) ? null : (dbDataReader.GetValue(ordinal7) as long?));
					}
					if (ordinal8 >= 0)
					{
						genericAsset.orientation = (dbDataReader.IsDBNull(ordinal8) ? null : (dbDataReader.GetValue(ordinal8) as long?));
					}
					if (ordinal9 >= 0)
					{
						genericAsset.savedAssetType = (dbDataReader.IsDBNull(ordinal9) ? null : (dbDataReader.GetValue(ordinal9) as long?));
					}
					if (ordinal10 >= 0)
					{
						genericAsset.thumbnailIndex = (dbDataReader.IsDBNull(ordinal10) ? null : (dbDataReader.GetValue(ordinal10) as long?));
					}
					if (ordinal11 >= 0)
					{
						genericAsset.width = (dbDataReader.IsDBNull(ordinal11) ? null : (dbDataReader.GetValue(ordinal11) as long?));
					}
					if (ordinal12 >= 0)
					{
						genericAsset.additionalAttributes = (dbDataReader.IsDBNull(ordinal12) ? null : (dbDataReader.GetValue(ordinal12) as long?));
					}
					if (ordinal13 >= 0)
					{
						// GetDouble is used for both date columns, so a date that is not a real is
						// converted by the reader instead of becoming null the way sortToken does
						// below.
						genericAsset.dateCreated = (dbDataReader.IsDBNull(ordinal13) ? null : new double?(dbDataReader.GetDouble(ordinal13)));
					}
					if (ordinal14 >= 0)
					{
						genericAsset.modificationDate = (dbDataReader.IsDBNull(ordinal14) ? null : new double?(dbDataReader.GetDouble(ordinal14)));
					}
					if (ordinal15 >= 0)
					{
						// Unlike the dates, a sort token stored as an integer is not a boxed
						// double, so "as double?" yields null for it.
						genericAsset.sortToken = (dbDataReader.IsDBNull(ordinal15) ? null : (dbDataReader.GetValue(ordinal15) as double?));
					}
					if (ordinal16 >= 0)
					{
						genericAsset.directory = (dbDataReader.IsDBNull(ordinal16) ? null : (dbDataReader.GetValue(ordinal16) as string));
					}
					if (ordinal17 >= 0)
					{
						genericAsset.fileName = (dbDataReader.IsDBNull(ordinal17) ? null : (dbDataReader.GetValue(ordinal17) as string));
					}
					if (ordinal18 >= 0)
					{
						genericAsset.title = (dbDataReader.IsDBNull(ordinal18) ? null : (dbDataReader.GetValue(ordinal18) as string));
					}
					if (ordinal19 >= 0)
					{
						genericAsset.uniformTypeIdentifier = (dbDataReader.IsDBNull(ordinal19) ? null : (dbDataReader.GetValue(ordinal19) as string));
					}
					if (ordinal20 >= 0)
					{
						genericAsset.faceRectangles = (dbDataReader.IsDBNull(ordinal20) ? null : (dbDataReader.GetValue(ordinal20) as byte[]));
					}
					if (ordinal21 >= 0)
					{
						genericAsset.uuid = (dbDataReader.IsDBNull(ordinal21) ? null : (dbDataReader.GetValue(ordinal21) as byte[]));
					}
					if (ordinal22 >= 0)
					{
						genericAsset.locationData = (dbDataReader.IsDBNull(ordinal22) ? null : (dbDataReader.GetValue(ordinal22) as byte[]));
					}
					if (ordinal23 >= 0)
					{
						genericAsset.imageUrlData = (dbDataReader.IsDBNull(ordinal23) ? null : (dbDataReader.GetValue(ordinal23) as byte[]));
					}
					if (ordinal24 >= 0)
					{
						genericAsset.thumbnailUrlData = (dbDataReader.IsDBNull(ordinal24) ? null : (dbDataReader.GetValue(ordinal24) as byte[]));
					}
					// The indexer overwrites rather than throws, so a repeated Z_PK keeps only the
					// last row read. If the Z_PK column was skipped, every asset keys under 0 and
					// just one survives.
					dictionary[genericAsset.pk] = genericAsset;
				}
			}
			return dictionary;
		}
	}
	/// <summary>
	/// One row of ZKEYWORD: its key, entity and option numbers, and the keyword text.
	/// </summary>
	internal sealed class Keyword
	{
		private long pk;

		private long? entityId;

		private long? optionsId;

		private string title;

		internal long Pk
		{
			get
			{
				return pk;
			}
		}

		internal long? EntityId
		{
			get
			{
				return entityId;
			}
		}

		internal long? OptionsId
		{
			get
			{
				return optionsId;
			}
		}

		internal string Title
		{
			get
			{
				return title;
			}
		}

		/// <summary>
		/// Loads ZKEYWORD into a map keyed by Z_PK, with the same missing-column and NULL rules as
		/// the asset loader.
		/// </summary>
		internal static Dictionary<long, Keyword> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<long, Keyword> dictionary = new Dictionary<long, Keyword>();
			using (DbCommand dbCommand = database.CreateCommand("SELECT * FROM ZKEYWORD", connection, transaction))
			{
				using DbDataReader dbDataReader = dbCommand.ExecuteReader();
				int ordinal = dbDataReader.GetOrdinal("Z_PK");
				int ordinal2 = dbDataReader.GetOrdinal("Z_ENT");
				int ordinal3 = dbDataReader.GetOrdinal("Z_OPT");
				int ordinal4 = dbDataReader.GetOrdinal("ZTITLE");
				while (dbDataReader.Read())
				{
					Keyword keyword = new Keyword();
					if (ordinal >= 0)
					{
						// A NULL or non-integer Z_PK throws here, and a repeated key keeps only
						// the last keyword read.
						keyword.pk = (long)dbDataReader.GetValue(ordinal);
					}
					if (ordinal2 >= 0)
					{
						keyword.entityId = (dbDataReader.IsDBNull(ordinal2) ? null : (dbDataReader.GetValue(ordinal2) as long?));
					}
					if (ordinal3 >= 0)
					{
						keyword.optionsId = (dbDataReader.IsDBNull(ordinal3) ? null : (dbDataReader.GetValue(ordinal3) as long?));
					}
					if (ordinal4 >= 0)
					{
						keyword.title = (dbDataReader.IsDBNull(ordinal4) ? null : (dbDataReader.GetValue(ordinal4) as string));
					}
					dictionary[keyword.pk] = keyword;
				}
			}
			return dictionary;
		}
	}
	/// <summary>
	/// One row of Z_METADATA: the store version, its uuid string and the property list blob.
	/// </summary>
	internal sealed class Metadata2
	{
		private long version;

		private string uuid;

		private byte[] propertyList;

		internal long Version
		{
			get
			{
				return version;
			}
		}

		internal string Uuid
		{
			get
			{
				return uuid;
			}
		}

		internal byte[] PropertyList
		{
			get
			{
				return propertyList;
			}
		}

		/// <summary>
		/// Loads Z_METADATA. The property list is kept as raw bytes and is not parsed here.
		/// </summary>
		internal static Dictionary<long, Metadata2> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<long, Metadata2> dictionary = new Dictionary<long, Metadata2>();
			using (DbCommand dbCommand = database.CreateCommand("SELECT * FROM Z_METADATA", connection, transaction))
			{
				using DbDataReader dbDataReader = dbCommand.ExecuteReader();
				int ordinal = dbDataReader.GetOrdinal("Z_VERSION");
				int ordinal2 = dbDataReader.GetOrdinal("Z_UUID");
				int ordinal3 = dbDataReader.GetOrdinal("Z_PLIST");
				while (dbDataReader.Read())
				{
					Metadata2 metadata = new Metadata2();
					if (ordinal >= 0)
					{
						// The version is the key here, so it is unboxed directly and a NULL throws
						// instead of becoming null.
						metadata.version = (long)dbDataReader.GetValue(ordinal);
					}
					if (ordinal2 >= 0)
					{
						metadata.uuid = (dbDataReader.IsDBNull(ordinal2) ? null : (dbDataReader.GetValue(ordinal2) as string));
					}
					if (ordinal3 >= 0)
					{
						metadata.propertyList = (dbDataReader.IsDBNull(ordinal3) ? null : (dbDataReader.GetValue(ordinal3) as byte[]));
					}
					// The map is keyed by Z_VERSION, so rows that share a version collapse into
					// the last one read.
					dictionary[metadata.version] = metadata;
				}
			}
			return dictionary;
		}
	}
	/// <summary>
	/// One row of Z_PRIMARYKEY. Max is null when the table holds NULL or a non-integer there.
	/// </summary>
	internal sealed class PrimaryKey
	{
		private long entityId;

		private string name;

		private long? super;

		private long? max;

		internal long EntityId
		{
			get
			{
				return entityId;
			}
		}

		internal string Name
		{
			get
			{
				return name;
			}
		}

		internal long? Super
		{
			get
			{
				return super;
			}
		}

		internal long? Max
		{
			get
			{
				return max;
			}
		}

		/// <summary>
		/// Loads Z_PRIMARYKEY, one row per entity, with its name, parent entity and highest key
		/// value.
		/// </summary>
		internal static Dictionary<long, PrimaryKey> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<long, PrimaryKey> dictionary = new Dictionary<long, PrimaryKey>();
			using (DbCommand dbCommand = database.CreateCommand("SELECT * FROM Z_PRIMARYKEY", connection, transaction))
			{
				using DbDataReader dbDataReader = dbCommand.ExecuteReader();
				int ordinal = dbDataReader.GetOrdinal("Z_ENT");
				int ordinal2 = dbDataReader.GetOrdinal("Z_NAME");
				int ordinal3 = dbDataReader.GetOrdinal("Z_SUPER");
				int ordinal4 = dbDataReader.GetOrdinal("Z_MAX");
				while (dbDataReader.Read())
				{
					PrimaryKey primaryKey = new PrimaryKey();
					if (ordinal >= 0)
					{
						// Z_ENT must be a stored integer; a NULL here throws.
						primaryKey.entityId = (long)dbDataReader.GetValue(ordinal);
					}
					if (ordinal2 >= 0)
					{
						primaryKey.name = (dbDataReader.IsDBNull(ordinal2) ? null : (dbDataReader.GetValue(ordinal2) as string));
					}
					if (ordinal3 >= 0)
					{
						primaryKey.super = (dbDataReader.IsDBNull(ordinal3) ? null : (dbDataReader.GetValue(ordinal3) as long?));
					}
					if (ordinal4 >= 0)
					{
						primaryKey.max = (dbDataReader.IsDBNull(ordinal4) ? null : (dbDataReader.GetValue(ordinal4) as long?));
					}
					// Keyed by Z_ENT. Callers can look up a counter by the same entity number that
					// assets and keywords carry in EntityId.
					dictionary[primaryKey.entityId] = primaryKey;
				}
			}
			return dictionary;
		}
	}
}
