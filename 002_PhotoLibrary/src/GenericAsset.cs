/*
 * Reads four SQLite tables into in-memory row snapshots, one class per table, each exposing its
 * columns only through getters. Each class has a static LoadAll that runs a SELECT * on its table,
 * looks up every column's ordinal once, and then walks the reader. For each row it builds a fresh
 * instance, sets its private fields directly and stores it in a dictionary keyed by one integer
 * column. The command and reader are disposed before the dictionary is returned, so callers get
 * plain objects with no open database resources. Instances can only be filled through LoadAll.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace PhotoLibrary
{
	/// <summary>
	/// Holds one row of ZGENERICASSET; the implicit constructor leaves every field at its default,
	/// so a field whose column is skipped during loading stays 0 or null.
	/// </summary>
	internal sealed class GenericAsset
	{
		/// <summary>
		/// Non-nullable and used as the dictionary key in LoadAll; it stays 0 only if the key
		/// column is skipped.
		/// </summary>
		private long pk;

		/// <summary>
		/// Each nullable integer field is null when the column holds SQL NULL, and also when the
		/// stored value is not boxed as a long, because LoadAll reads it with an as-cast.
		/// </summary>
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

		/// <summary>
		/// DateCreated and ModificationDate are read with GetDouble, while SortToken uses an
		/// as-cast, so only SortToken silently becomes null for a non-double value.
		/// </summary>
		private double? dateCreated;

		private double? modificationDate;

		private double? sortToken;

		private string directory;

		private string fileName;

		private string title;

		private string uniformTypeIdentifier;

		/// <summary>
		/// Blob columns are kept as raw byte arrays without any parsing.
		/// </summary>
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

		/// <summary>
		/// Returns the stored array itself, so a caller that changes its bytes changes this object
		/// as well.
		/// </summary>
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
		/// Builds a map from each row's key to its snapshot; an empty table gives an empty
		/// dictionary. The optional transaction is only passed on to CreateCommand.
		/// </summary>
		internal static Dictionary<long, GenericAsset> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<long, GenericAsset> dictionary = new Dictionary<long, GenericAsset>();
			// The reader's using declaration ends with this block, so the reader is disposed
			// before the command.
			using (DbCommand dbCommand = database.CreateCommand("SELECT * FROM ZGENERICASSET", connection, transaction))
			{
				using DbDataReader dbDataReader = dbCommand.ExecuteReader();
				// Ordinals are looked up once before the loop so each row is read by index instead
				// of by name. Every later read depends on these indexes matching the query's
				// result columns.
				int pkOrdinal = dbDataReader.GetOrdinal("Z_PK");
				int entityIdOrdinal = dbDataReader.GetOrdinal("Z_ENT");
				int optionsIdOrdinal = dbDataReader.GetOrdinal("Z_OPT");
				int completeOrdinal = dbDataReader.GetOrdinal("ZCOMPLETE");
				int flaggedOrdinal = dbDataReader.GetOrdinal("ZFLAGGED");
				int heightOrdinal = dbDataReader.GetOrdinal("ZHEIGHT");
				int kindOrdinal = dbDataReader.GetOrdinal("ZKIND");
				int orientationOrdinal = dbDataReader.GetOrdinal("ZORIENTATION");
				int savedAssetTypeOrdinal = dbDataReader.GetOrdinal("ZSAVEDASSETTYPE");
				int thumbnailIndexOrdinal = dbDataReader.GetOrdinal("ZTHUMBNAILINDEX");
				int widthOrdinal = dbDataReader.GetOrdinal("ZWIDTH");
				int additionalAttributesOrdinal = dbDataReader.GetOrdinal("ZADDITIONALATTRIBUTES");
				int dateCreatedOrdinal = dbDataReader.GetOrdinal("ZDATECREATED");
				int modificationDateOrdinal = dbDataReader.GetOrdinal("ZMODIFICATIONDATE");
				int sortTokenOrdinal = dbDataReader.GetOrdinal("ZSORTTOKEN");
				int directoryOrdinal = dbDataReader.GetOrdinal("ZDIRECTORY");
				int fileNameOrdinal = dbDataReader.GetOrdinal("ZFILENAME");
				int titleOrdinal = dbDataReader.GetOrdinal("ZTITLE");
				int uniformTypeIdentifierOrdinal = dbDataReader.GetOrdinal("ZUNIFORMTYPEIDENTIFIER");
				int faceRectanglesOrdinal = dbDataReader.GetOrdinal("ZFACERECTANGLES");
				int uuidOrdinal = dbDataReader.GetOrdinal("ZUUID");
				int locationDataOrdinal = dbDataReader.GetOrdinal("ZLOCATIONDATA");
				int imageUrlDataOrdinal = dbDataReader.GetOrdinal("ZIMAGEURLDATA");
				int thumbnailUrlDataOrdinal = dbDataReader.GetOrdinal("ZTHUMBNAILURLDATA");
				while (dbDataReader.Read())
				{
					GenericAsset genericAsset = new GenericAsset();
					// A negative ordinal skips the column, and the field keeps its default.
					if (pkOrdinal >= 0)
					{
						// An unboxing cast: a NULL or a value not boxed exactly as a long throws
						// InvalidCastException and stops the whole load.
						genericAsset.pk = (long)dbDataReader.GetValue(pkOrdinal);
					}
					if (entityIdOrdinal >= 0)
					{
						// IsDBNull is checked first, and the as-cast then yields null instead of
						// throwing on any other boxed type. For example, a boxed int 3 becomes
						// null, not 3.
						genericAsset.entityId = (dbDataReader.IsDBNull(entityIdOrdinal) ? null : (dbDataReader.GetValue(entityIdOrdinal) as long?));
					}
					if (optionsIdOrdinal >= 0)
					{
						genericAsset.optionsId = (dbDataReader.IsDBNull(optionsIdOrdinal) ? null : (dbDataReader.GetValue(optionsIdOrdinal) as long?));
					}
					if (completeOrdinal >= 0)
					{
						genericAsset.complete = (dbDataReader.IsDBNull(completeOrdinal) ? null : (dbDataReader.GetValue(completeOrdinal) as long?));
					}
					if (flaggedOrdinal >= 0)
					{
						genericAsset.flagged = (dbDataReader.IsDBNull(flaggedOrdinal) ? null : (dbDataReader.GetValue(flaggedOrdinal) as long?));
					}
					if (heightOrdinal >= 0)
					{
						genericAsset.height = (dbDataReader.IsDBNull(heightOrdinal) ? null : (dbDataReader.GetValue(heightOrdinal) as long?));
					}
					if (kindOrdinal >= 0)
					{
						genericAsset.kind = (dbDataReader.IsDBNull(kindOrdinal) ? null : (dbDataReader.GetValue(kindOrdinal) as long?));
					}
					if (orientationOrdinal >= 0)
					{
						genericAsset.orientation = (dbDataReader.IsDBNull(orientationOrdinal) ? null : (dbDataReader.GetValue(orientationOrdinal) as long?));
					}
					if (savedAssetTypeOrdinal >= 0)
					{
						genericAsset.savedAssetType = (dbDataReader.IsDBNull(savedAssetTypeOrdinal) ? null : (dbDataReader.GetValue(savedAssetTypeOrdinal) as long?));
					}
					if (thumbnailIndexOrdinal >= 0)
					{
						genericAsset.thumbnailIndex = (dbDataReader.IsDBNull(thumbnailIndexOrdinal) ? null : (dbDataReader.GetValue(thumbnailIndexOrdinal) as long?));
					}
					if (widthOrdinal >= 0)
					{
						genericAsset.width = (dbDataReader.IsDBNull(widthOrdinal) ? null : (dbDataReader.GetValue(widthOrdinal) as long?));
					}
					if (additionalAttributesOrdinal >= 0)
					{
						genericAsset.additionalAttributes = (dbDataReader.IsDBNull(additionalAttributesOrdinal) ? null : (dbDataReader.GetValue(additionalAttributesOrdinal) as long?));
					}
					if (dateCreatedOrdinal >= 0)
					{
						// GetDouble runs only after the null check, so a NULL date becomes null
						// rather than reaching the reader's typed getter.
						genericAsset.dateCreated = (dbDataReader.IsDBNull(dateCreatedOrdinal) ? null : new double?(dbDataReader.GetDouble(dateCreatedOrdinal)));
					}
					if (modificationDateOrdinal >= 0)
					{
						genericAsset.modificationDate = (dbDataReader.IsDBNull(modificationDateOrdinal) ? null : new double?(dbDataReader.GetDouble(modificationDateOrdinal)));
					}
					if (sortTokenOrdinal >= 0)
					{
						// Unlike the two dates, this as-cast gives null when the stored value
						// comes back boxed as something other than a double, such as an integer.
						genericAsset.sortToken = (dbDataReader.IsDBNull(sortTokenOrdinal) ? null : (dbDataReader.GetValue(sortTokenOrdinal) as double?));
					}
					if (directoryOrdinal >= 0)
					{
						// Text columns use the same pattern: NULL or a non-string value both give
						// null.
						genericAsset.directory = (dbDataReader.IsDBNull(directoryOrdinal) ? null : (dbDataReader.GetValue(directoryOrdinal) as string));
					}
					if (fileNameOrdinal >= 0)
					{
						genericAsset.fileName = (dbDataReader.IsDBNull(fileNameOrdinal) ? null : (dbDataReader.GetValue(fileNameOrdinal) as string));
					}
					if (titleOrdinal >= 0)
					{
						genericAsset.title = (dbDataReader.IsDBNull(titleOrdinal) ? null : (dbDataReader.GetValue(titleOrdinal) as string));
					}
					if (uniformTypeIdentifierOrdinal >= 0)
					{
						genericAsset.uniformTypeIdentifier = (dbDataReader.IsDBNull(uniformTypeIdentifierOrdinal) ? null : (dbDataReader.GetValue(uniformTypeIdentifierOrdinal) as string));
					}
					if (faceRectanglesOrdinal >= 0)
					{
						// Blob columns give null for NULL or for any value that is not boxed as a
						// byte array.
						genericAsset.faceRectangles = (dbDataReader.IsDBNull(faceRectanglesOrdinal) ? null : (dbDataReader.GetValue(faceRectanglesOrdinal) as byte[]));
					}
					if (uuidOrdinal >= 0)
					{
						genericAsset.uuid = (dbDataReader.IsDBNull(uuidOrdinal) ? null : (dbDataReader.GetValue(uuidOrdinal) as byte[]));
					}
					if (locationDataOrdinal >= 0)
					{
						genericAsset.locationData = (dbDataReader.IsDBNull(locationDataOrdinal) ? null : (dbDataReader.GetValue(locationDataOrdinal) as byte[]));
					}
					if (imageUrlDataOrdinal >= 0)
					{
						genericAsset.imageUrlData = (dbDataReader.IsDBNull(imageUrlDataOrdinal) ? null : (dbDataReader.GetValue(imageUrlDataOrdinal) as byte[]));
					}
					if (thumbnailUrlDataOrdinal >= 0)
					{
						genericAsset.thumbnailUrlData = (dbDataReader.IsDBNull(thumbnailUrlDataOrdinal) ? null : (dbDataReader.GetValue(thumbnailUrlDataOrdinal) as byte[]));
					}
					// The indexer overwrites rather than throws on a repeated key. If two rows
					// both have key 5, the dictionary keeps only the later row.
					dictionary[genericAsset.pk] = genericAsset;
				}
			}
			// Returned after the reader and command have been disposed.
			return dictionary;
		}
	}
	/// <summary>
	/// Holds one row of ZKEYWORD, loaded the same way as the generic asset rows.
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
		/// Maps each keyword row's Z_PK value to its snapshot, using the same per-row pattern as
		/// the asset loader.
		/// </summary>
		internal static Dictionary<long, Keyword> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<long, Keyword> dictionary = new Dictionary<long, Keyword>();
			using (DbCommand dbCommand = database.CreateCommand("SELECT * FROM ZKEYWORD", connection, transaction))
			{
				using DbDataReader dbDataReader = dbCommand.ExecuteReader();
				int pkOrdinal = dbDataReader.GetOrdinal("Z_PK");
				int entityIdOrdinal = dbDataReader.GetOrdinal("Z_ENT");
				int optionsIdOrdinal = dbDataReader.GetOrdinal("Z_OPT");
				int titleOrdinal = dbDataReader.GetOrdinal("ZTITLE");
				while (dbDataReader.Read())
				{
					Keyword keyword = new Keyword();
					if (pkOrdinal >= 0)
					{
						// The same unboxing cast as the asset key: a NULL or non-long key throws
						// and ends the load.
						keyword.pk = (long)dbDataReader.GetValue(pkOrdinal);
					}
					if (entityIdOrdinal >= 0)
					{
						keyword.entityId = (dbDataReader.IsDBNull(entityIdOrdinal) ? null : (dbDataReader.GetValue(entityIdOrdinal) as long?));
					}
					if (optionsIdOrdinal >= 0)
					{
						keyword.optionsId = (dbDataReader.IsDBNull(optionsIdOrdinal) ? null : (dbDataReader.GetValue(optionsIdOrdinal) as long?));
					}
					if (titleOrdinal >= 0)
					{
						// A NULL title and a non-string value both leave the title null.
						keyword.title = (dbDataReader.IsDBNull(titleOrdinal) ? null : (dbDataReader.GetValue(titleOrdinal) as string));
					}
					// A repeated key keeps the last row read.
					dictionary[keyword.pk] = keyword;
				}
			}
			return dictionary;
		}
	}
	/// <summary>
	/// Holds one row of Z_METADATA. It is keyed by its version column instead of a Z_PK column.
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
		/// Returns the rows keyed by Z_VERSION, so rows sharing a version collapse into one entry.
		/// </summary>
		internal static Dictionary<long, Metadata2> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<long, Metadata2> dictionary = new Dictionary<long, Metadata2>();
			using (DbCommand dbCommand = database.CreateCommand("SELECT * FROM Z_METADATA", connection, transaction))
			{
				using DbDataReader dbDataReader = dbCommand.ExecuteReader();
				int versionOrdinal = dbDataReader.GetOrdinal("Z_VERSION");
				int uuidOrdinal = dbDataReader.GetOrdinal("Z_UUID");
				int propertyListOrdinal = dbDataReader.GetOrdinal("Z_PLIST");
				while (dbDataReader.Read())
				{
					Metadata2 metadata = new Metadata2();
					if (versionOrdinal >= 0)
					{
						// The key is read with an unboxing cast, so the version column must hold a
						// non-null value boxed as a long.
						metadata.version = (long)dbDataReader.GetValue(versionOrdinal);
					}
					if (uuidOrdinal >= 0)
					{
						metadata.uuid = (dbDataReader.IsDBNull(uuidOrdinal) ? null : (dbDataReader.GetValue(uuidOrdinal) as string));
					}
					if (propertyListOrdinal >= 0)
					{
						// The property-list blob is stored as raw bytes and is not decoded here.
						metadata.propertyList = (dbDataReader.IsDBNull(propertyListOrdinal) ? null : (dbDataReader.GetValue(propertyListOrdinal) as byte[]));
					}
					// A later row with the same version replaces the earlier one.
					dictionary[metadata.version] = metadata;
				}
			}
			return dictionary;
		}
	}
	/// <summary>
	/// Holds one row of Z_PRIMARYKEY, keyed by its Z_ENT column.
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
		/// Returns the rows keyed by Z_ENT, using the same column-ordinal and per-row pattern as
		/// the other loaders.
		/// </summary>
		internal static Dictionary<long, PrimaryKey> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<long, PrimaryKey> dictionary = new Dictionary<long, PrimaryKey>();
			using (DbCommand dbCommand = database.CreateCommand("SELECT * FROM Z_PRIMARYKEY", connection, transaction))
			{
				using DbDataReader dbDataReader = dbCommand.ExecuteReader();
				int entityIdOrdinal = dbDataReader.GetOrdinal("Z_ENT");
				int nameOrdinal = dbDataReader.GetOrdinal("Z_NAME");
				int superOrdinal = dbDataReader.GetOrdinal("Z_SUPER");
				int maxOrdinal = dbDataReader.GetOrdinal("Z_MAX");
				while (dbDataReader.Read())
				{
					PrimaryKey primaryKey = new PrimaryKey();
					if (entityIdOrdinal >= 0)
					{
						// Z_ENT is the only column read without a null check; a NULL there throws
						// InvalidCastException.
						primaryKey.entityId = (long)dbDataReader.GetValue(entityIdOrdinal);
					}
					if (nameOrdinal >= 0)
					{
						primaryKey.name = (dbDataReader.IsDBNull(nameOrdinal) ? null : (dbDataReader.GetValue(nameOrdinal) as string));
					}
					if (superOrdinal >= 0)
					{
						// Super and Max become null both for SQL NULL and for values that are not
						// boxed as long.
						primaryKey.super = (dbDataReader.IsDBNull(superOrdinal) ? null : (dbDataReader.GetValue(superOrdinal) as long?));
					}
					if (maxOrdinal >= 0)
					{
						primaryKey.max = (dbDataReader.IsDBNull(maxOrdinal) ? null : (dbDataReader.GetValue(maxOrdinal) as long?));
					}
					// Two rows with the same Z_ENT leave only the second in the dictionary.
					dictionary[primaryKey.entityId] = primaryKey;
				}
			}
			return dictionary;
		}
	}
}
