/*
 * Loads every row of the ZGENERICASSET table into GenericAsset3 objects, keyed by each row's Z_PK
 * value. The fields are private and the class is neither partial nor settable from outside, so
 * LoadAll is the only code that fills them. It runs one SELECT *, finds each column's ordinal
 * once, and then for every row creates an instance and assigns its fields. A field keeps its
 * default when its ordinal is negative. The properties only return the stored fields. Most
 * nullable fields come back null both for SQL NULL and for values of an unexpected runtime type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;




namespace PhotoLibrary
{
    /// <summary>
    /// ZGENERICASSET table
    /// </summary>
    internal sealed class GenericAsset3
    {
        /// <summary>
        /// Z_PK property
        /// </summary>
        private long id;

        /// <summary>
        /// Z_ENT property
        /// </summary>
        private long? entityId;

        /// <summary>
        /// Z_OPT property
        /// </summary>
        private long? version;

        /// <summary>
        /// ZCOMPLETE property
        /// </summary>
        private long? isComplete;

        /// <summary>
        /// ZFLAGGED property
        /// </summary>
        private long? isFlagged;

        /// <summary>
        /// ZHEIGHT property
        /// </summary>
        private long? height;

        /// <summary>
        /// ZKIND property
        /// </summary>
        private long? kind;

        /// <summary>
        /// ZORIENTATION property
        /// </summary>
        private long? orientation;

        /// <summary>
        /// ZSAVEDASSETTYPE property
        /// </summary>
        private long? savedAssetType;

        /// <summary>
        /// ZTHUMBNAILINDEX property
        /// </summary>
        private long? thumbnailIndex;

        /// <summary>
        /// ZWIDTH property
        /// </summary>
        private long? width;

        /// <summary>
        /// ZADDITIONALATTRIBUTES property
        /// </summary>
        private long? additionalAttributes;

        /// <summary>
        /// ZDATECREATED property
        /// </summary>
        private double? dateCreated;

        /// <summary>
        /// ZMODIFICATIONDATE property
        /// </summary>
        private double? modificationDate;

        /// <summary>
        /// ZSORTTOKEN property
        /// </summary>
        private double? sortToken;

        /// <summary>
        /// ZDIRECTORY property
        /// </summary>
        private string directory;

        /// <summary>
        /// ZFILENAME property
        /// </summary>
        private string fileName;

        /// <summary>
        /// ZTITLE property
        /// </summary>
        private string title;

        /// <summary>
        /// ZUNIFORMTYPEIDENTIFIER property
        /// </summary>
        private string uniformTypeIdentifier;

        /// <summary>
        /// ZFACERECTANGLES property
        /// </summary>
        private byte[] faceRectangles;

        /// <summary>
        /// ZUUID property
        /// </summary>
        private byte[] uuid;

        /// <summary>
        /// ZLOCATIONDATA property
        /// </summary>
        private byte[] locationData;

        /// <summary>
        /// ZIMAGEURLDATA property
        /// </summary>
        private byte[] imageUrlData;

        /// <summary>
        /// ZTHUMBNAILURLDATA property
        /// </summary>
        private byte[] thumbnailUrlData;

        /// <summary>
        /// Gets value of Z_PK column
        /// </summary>
        internal long Id
        {
            get
            {
                // This stays 0 when LoadAll's ordinal lookup for Z_PK comes back negative, because
                // the only assignment sits behind the ordinal guard. It is also the key LoadAll
                // files the instance under.
                return id;
            }
        }

        /// <summary>
        /// Gets value of Z_ENT column
        /// </summary>
        internal long? EntityId
        {
            get
            {
                // This is null in three cases: the column holds SQL NULL, its ordinal was
                // negative, or the stored value was not a boxed long, because LoadAll reads it
                // with an as long? test. The same holds for every other long? property in this
                // class.
                return entityId;
            }
        }

        /// <summary>
        /// Gets value of Z_OPT column
        /// </summary>
        internal long? Version
        {
            get
            {
                return version;
            }
        }

        /// <summary>
        /// Gets value of ZCOMPLETE column
        /// </summary>
        internal long? IsComplete
        {
            get
            {
                return isComplete;
            }
        }

        /// <summary>
        /// Gets value of ZFLAGGED column
        /// </summary>
        internal long? IsFlagged
        {
            get
            {
                return isFlagged;
            }
        }

        /// <summary>
        /// Gets value of ZHEIGHT column
        /// </summary>
        internal long? Height
        {
            get
            {
                return height;
            }
        }

        /// <summary>
        /// Gets value of ZKIND column
        /// </summary>
        internal long? Kind
        {
            get
            {
                return kind;
            }
        }

        /// <summary>
        /// Gets value of ZORIENTATION column
        /// </summary>
        internal long? Orientation
        {
            get
            {
                return orientation;
            }
        }

        /// <summary>
        /// Gets value of ZSAVEDASSETTYPE column
        /// </summary>
        internal long? SavedAssetType
        {
            get
            {
                return savedAssetType;
            }
        }

        /// <summary>
        /// Gets value of ZTHUMBNAILINDEX column
        /// </summary>
        internal long? ThumbnailIndex
        {
            get
            {
                return thumbnailIndex;
            }
        }

        /// <summary>
        /// Gets value of ZWIDTH column
        /// </summary>
        internal long? Width
        {
            get
            {
                return width;
            }
        }

        /// <summary>
        /// Gets value of ZADDITIONALATTRIBUTES column
        /// </summary>
        internal long? AdditionalAttributes
        {
            get
            {
                return additionalAttributes;
            }
        }

        /// <summary>
        /// Gets value of ZDATECREATED column
        /// </summary>
        internal double? DateCreated
        {
            get
            {
                // Unlike SortToken, this and ModificationDate are read with GetDouble. A non-null
                // value that is not stored as a double is therefore left to the provider to
                // convert or reject, instead of quietly becoming null.
                return dateCreated;
            }
        }

        /// <summary>
        /// Gets value of ZMODIFICATIONDATE column
        /// </summary>
        internal double? ModificationDate
        {
            get
            {
                return modificationDate;
            }
        }

        /// <summary>
        /// Gets value of ZSORTTOKEN column
        /// </summary>
        internal double? SortToken
        {
            get
            {
                // This is read with an as double? test, so a value the reader returns as something
                // other than a boxed double gives null. For example, a boxed long 5 gives null,
                // not 5.0.
                return sortToken;
            }
        }

        /// <summary>
        /// Gets value of ZDIRECTORY column
        /// </summary>
        internal string Directory
        {
            get
            {
                // This is null for SQL NULL, for a negative ordinal, or when the reader returns a
                // non-string value, because LoadAll uses an as string test. The same applies to
                // FileName, Title and UniformTypeIdentifier, so callers must handle null.
                return directory;
            }
        }

        /// <summary>
        /// Gets value of ZFILENAME column
        /// </summary>
        internal string FileName
        {
            get
            {
                return fileName;
            }
        }

        /// <summary>
        /// Gets value of ZTITLE column
        /// </summary>
        internal string Title
        {
            get
            {
                return title;
            }
        }

        /// <summary>
        /// Gets value of ZUNIFORMTYPEIDENTIFIER column
        /// </summary>
        internal string UniformTypeIdentifier
        {
            get
            {
                return uniformTypeIdentifier;
            }
        }

        /// <summary>
        /// Gets value of ZFACERECTANGLES column
        /// </summary>
        internal byte[] FaceRectangles
        {
            get
            {
                // This returns the same array LoadAll stored, not a copy, so writing into it
                // changes what every later read of this property sees. It is null for SQL NULL,
                // for a negative ordinal, or when the reader returns anything other than a byte[].
                // The other byte[] properties behave the same way.
                return faceRectangles;
            }
        }

        /// <summary>
        /// Gets value of ZUUID column
        /// </summary>
        internal byte[] Uuid
        {
            get
            {
                return uuid;
            }
        }

        /// <summary>
        /// Gets value of ZLOCATIONDATA column
        /// </summary>
        internal byte[] LocationData
        {
            get
            {
                return locationData;
            }
        }

        /// <summary>
        /// Gets value of ZIMAGEURLDATA column
        /// </summary>
        internal byte[] ImageUrlData
        {
            get
            {
                return imageUrlData;
            }
        }

        /// <summary>
        /// Gets value of ZTHUMBNAILURLDATA column
        /// </summary>
        internal byte[] ThumbnailUrlData
        {
            get
            {
                return thumbnailUrlData;
            }
        }

        /// <summary>
        /// Reads records from the table
        /// </summary>
        internal static Dictionary<long, GenericAsset3> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
        {
            // The map is keyed by Z_PK. An empty table yields an empty dictionary, never null.
            Dictionary < long, GenericAsset3> result = new Dictionary<long, GenericAsset3>();
            // The command uses the caller's connection and optional transaction. Because the query
            // is SELECT *, columns are located by name below, so their order in the table does not
            // matter.
            using (DbCommand command = database.CreateCommand("SELECT * FROM ZGENERICASSET", connection, transaction))
            {
                // The reader is disposed with the block, before the command, so it leaves no open
                // statement on the connection, also when a row read throws.
                using DbDataReader reader = command.ExecuteReader();
                // Ordinals are resolved once, before the loop, so each row is read by index
                // instead of by name. The >= 0 guards in the loop skip any column whose ordinal is
                // negative and leave that field at its default.
                int idOrdinal = reader.GetOrdinal("Z_PK");
                int entityIdOrdinal = reader.GetOrdinal("Z_ENT");
                int versionOrdinal = reader.GetOrdinal("Z_OPT");
                int isCompleteOrdinal = reader.GetOrdinal("ZCOMPLETE");
                int isFlaggedOrdinal = reader.GetOrdinal("ZFLAGGED");
                int heightOrdinal = reader.GetOrdinal("ZHEIGHT");
                int kindOrdinal = reader.GetOrdinal("ZKIND");
                int orientationOrdinal = reader.GetOrdinal("ZORIENTATION");
                int savedAssetTypeOrdinal = reader.GetOrdinal("ZSAVEDASSETTYPE");
                int thumbnailIndexOrdinal = reader.GetOrdinal("ZTHUMBNAILINDEX");
                int widthOrdinal = reader.GetOrdinal("ZWIDTH");
                int additionalAttributesOrdinal = reader.GetOrdinal("ZADDITIONALATTRIBUTES");
                int dateCreatedOrdinal = reader.GetOrdinal("ZDATECREATED");
                int modificationDateOrdinal = reader.GetOrdinal("ZMODIFICATIONDATE");
                int sortTokenOrdinal = reader.GetOrdinal("ZSORTTOKEN");
                int directoryOrdinal = reader.GetOrdinal("ZDIRECTORY");
                int fileNameOrdinal = reader.GetOrdinal("ZFILENAME");
                int titleOrdinal = reader.GetOrdinal("ZTITLE");
                int uniformTypeIdentifierOrdinal = reader.GetOrdinal("ZUNIFORMTYPEIDENTIFIER");
                int faceRectanglesOrdinal = reader.GetOrdinal("ZFACERECTANGLES");
                int uuidOrdinal = reader.GetOrdinal("ZUUID");
                int locationDataOrdinal = reader.GetOrdinal("ZLOCATIONDATA");
                int imageUrlDataOrdinal = reader.GetOrdinal("ZIMAGEURLDATA");
                int thumbnailUrlDataOrdinal = reader.GetOrdinal("ZTHUMBNAILURLDATA");
                while(reader.Read())
                {
                    // Each row gets a fresh instance. Any field not assigned below keeps its
                    // default: 0 for id, null for everything else.
                    GenericAsset3 asset = new GenericAsset3();
                    if(idOrdinal >= 0)
                    {
                        // This is an unboxing cast with no IsDBNull check, so the value must be a
                        // boxed long. DBNull or any other boxed type throws InvalidCastException.
                        // That exception leaves the method through the using blocks, which dispose
                        // the reader and command, and the partly filled dictionary is discarded.
                        asset.id = (long) reader.GetValue(idOrdinal);
                    }
                    if(entityIdOrdinal >= 0)
                    {
                        // IsDBNull is tested first, so SQL NULL becomes null. Otherwise as long?
                        // gives the value for a boxed long and null for any other type, without
                        // throwing. For example, boxed 3L gives 3, while a boxed 3.0 double gives
                        // null.
                        asset.entityId = reader.IsDBNull(entityIdOrdinal) ? default(long?) : reader.GetValue(entityIdOrdinal) as long?;
                    }
                    if(versionOrdinal >= 0)
                    {
                        asset.version = reader.IsDBNull(versionOrdinal) ? default(long?) : reader.GetValue(versionOrdinal) as long?;
                    }
                    if(isCompleteOrdinal >= 0)
                    {
                        asset.isComplete = reader.IsDBNull(isCompleteOrdinal) ? default(long?) : reader.GetValue(isCompleteOrdinal) as long?;
                    }
                    if(isFlaggedOrdinal >= 0)
                    {
                        asset.isFlagged = reader.IsDBNull(isFlaggedOrdinal) ? default(long?) : reader.GetValue(isFlaggedOrdinal) as long?;
                    }
                    if(heightOrdinal >= 0)
                    {
                        asset.height = reader.IsDBNull(heightOrdinal) ? default(long?) : reader.GetValue(heightOrdinal) as long?;
                    }
                    if(kindOrdinal >= 0)
                    {
                        asset.kind = reader.IsDBNull(kindOrdinal) ? default(long?) : reader.GetValue(kindOrdinal) as long?;
                    }
                    if(orientationOrdinal >= 0)
                    {
                        asset.orientation = reader.IsDBNull(orientationOrdinal) ? default(long?) : reader.GetValue(orientationOrdinal) as long?;
                    }
                    if(savedAssetTypeOrdinal >= 0)
                    {
                        asset.savedAssetType = reader.IsDBNull(savedAssetTypeOrdinal) ? default(long?) : reader.GetValue(savedAssetTypeOrdinal) as long?;
                    }
                    if(thumbnailIndexOrdinal >= 0)
                    {
                        asset.thumbnailIndex = reader.IsDBNull(thumbnailIndexOrdinal) ? default(long?) : reader.GetValue(thumbnailIndexOrdinal) as long?;
                    }
                    if(widthOrdinal >= 0)
                    {
                        asset.width = reader.IsDBNull(widthOrdinal) ? default(long?) : reader.GetValue(widthOrdinal) as long?;
                    }
                    if(additionalAttributesOrdinal >= 0)
                    {
                        asset.additionalAttributes = reader.IsDBNull(additionalAttributesOrdinal) ? default(long?) : reader.GetValue(additionalAttributesOrdinal) as long?;
                    }
                    if(dateCreatedOrdinal >= 0)
                    {
                        // GetDouble asks the reader for a double directly, so the provider decides
                        // how a non-double value is handled. The as test used for SortToken below
                        // would instead turn it into null.
                        asset.dateCreated = reader.IsDBNull(dateCreatedOrdinal) ? default(double?) : (double?) reader.GetDouble(dateCreatedOrdinal);
                    }
                    if(modificationDateOrdinal >= 0)
                    {
                        asset.modificationDate = reader.IsDBNull(modificationDateOrdinal) ? default(double?) : (double?) reader.GetDouble(modificationDateOrdinal);
                    }
                    if(sortTokenOrdinal >= 0)
                    {
                        // This column goes through as double? rather than GetDouble, so a
                        // non-double value becomes null here instead of being converted.
                        asset.sortToken = reader.IsDBNull(sortTokenOrdinal) ? default(double?) : reader.GetValue(sortTokenOrdinal) as double?;
                    }
                    if(directoryOrdinal >= 0)
                    {
                        // The as string test turns any non-string value into null instead of
                        // throwing, just as SQL NULL does.
                        asset.directory = reader.IsDBNull(directoryOrdinal) ? default(string) : reader.GetValue(directoryOrdinal) as string;
                    }
                    if(fileNameOrdinal >= 0)
                    {
                        asset.fileName = reader.IsDBNull(fileNameOrdinal) ? default(string) : reader.GetValue(fileNameOrdinal) as string;
                    }
                    if(titleOrdinal >= 0)
                    {
                        asset.title = reader.IsDBNull(titleOrdinal) ? default(string) : reader.GetValue(titleOrdinal) as string;
                    }
                    if(uniformTypeIdentifierOrdinal >= 0)
                    {
                        asset.uniformTypeIdentifier = reader.IsDBNull(uniformTypeIdentifierOrdinal) ? default(string) : reader.GetValue(uniformTypeIdentifierOrdinal) as string;
                    }
                    if(faceRectanglesOrdinal >= 0)
                    {
                        // The array reference is stored as the reader returned it and is later
                        // handed out unchanged by the property.
                        asset.faceRectangles = reader.IsDBNull(faceRectanglesOrdinal) ? default(byte[]) : reader.GetValue(faceRectanglesOrdinal) as byte[];
                    }
                    if(uuidOrdinal >= 0)
                    {
                        asset.uuid = reader.IsDBNull(uuidOrdinal) ? default(byte[]) : reader.GetValue(uuidOrdinal) as byte[];
                    }
                    if(locationDataOrdinal >= 0)
                    {
                        asset.locationData = reader.IsDBNull(locationDataOrdinal) ? default(byte[]) : reader.GetValue(locationDataOrdinal) as byte[];
                    }
                    if(imageUrlDataOrdinal >= 0)
                    {
                        asset.imageUrlData = reader.IsDBNull(imageUrlDataOrdinal) ? default(byte[]) : reader.GetValue(imageUrlDataOrdinal) as byte[];
                    }
                    if(thumbnailUrlDataOrdinal >= 0)
                    {
                        asset.thumbnailUrlData = reader.IsDBNull(thumbnailUrlDataOrdinal) ? default(byte[]) : reader.GetValue(thumbnailUrlDataOrdinal) as byte[];
                    }
                    // The indexer assignment overwrites an existing key instead of throwing as Add
                    // would, so the last row with a given Z_PK wins. For example, rows with Z_PK
                    // 7, 8, 7 give two entries, and key 7 holds the third row. If the Z_PK ordinal
                    // was negative, every row lands on key 0 and only the last one survives.
                    result[asset.id] = asset;
                }
            }
            // By this point the using blocks have disposed the reader and command. The dictionary
            // holds no reference to them.
            return result;
        }

    }
}
