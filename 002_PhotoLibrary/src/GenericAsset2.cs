/*
 * Reads every row of the ZGENERICASSET table into GenericAsset2 objects and returns them in a
 * dictionary keyed by each row's Z_PK value. The static LoadGenericAssets runs a SELECT * through
 * the supplied SqliteDatabase, connection and optional transaction. It looks up each column's
 * ordinal once, then copies each row's values into the private fields of a new instance. The
 * getters only expose those fields and there are no setters, so an instance's values stay fixed
 * after the loader returns, except the contents of its byte arrays. A SQL NULL in any column but
 * Z_PK becomes null, and each field's C# type decides how its column is read.
 */
namespace PhotoLibrary
{
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Runtime.CompilerServices;


    /// <summary>
    /// The implicit public constructor leaves every field at 0 or null; real values are filled in
    /// only by LoadGenericAssets, because the fields are private and have no setters.
    /// </summary>
    internal sealed class GenericAsset2
    {
        /// <summary>
        /// Non-nullable, unlike every other field, because it also serves as the dictionary key; it
        /// stays 0 if the Z_PK ordinal is negative.
        /// </summary>
        private long primaryKey;
        private long? entityId;
        private long? optimisticLockVersion;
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
        /// These real-valued fields are not read the same way: DateCreated and ModificationDate go
        /// through GetDouble, SortToken through an as-cast. So they behave differently when the
        /// column holds something other than a double.
        /// </summary>
        private double? dateCreated;
        private double? modificationDate;
        private double? sortToken;
        private string directory;
        private string fileName;
        private string title;
        private string uniformTypeIdentifier;
        /// <summary>
        /// Blob columns are kept as raw bytes; nothing in this class parses or checks their
        /// contents.
        /// </summary>
        private byte[] faceRectangles;
        private byte[] uuid;
        private byte[] locationData;
        private byte[] imageUrlData;
        private byte[] thumbnailUrlData;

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

        internal long? OptimisticLockVersion
        {
            get
            {
                return this.optimisticLockVersion;
            }
        }

        internal long? Complete
        {
            get
            {
                return this.complete;
            }
        }

        internal long? Flagged
        {
            get
            {
                return this.flagged;
            }
        }

        internal long? Height
        {
            get
            {
                return this.height;
            }
        }

        internal long? Kind
        {
            get
            {
                return this.kind;
            }
        }

        internal long? Orientation
        {
            get
            {
                return this.orientation;
            }
        }

        internal long? SavedAssetType
        {
            get
            {
                return this.savedAssetType;
            }
        }

        internal long? ThumbnailIndex
        {
            get
            {
                return this.thumbnailIndex;
            }
        }

        internal long? Width
        {
            get
            {
                return this.width;
            }
        }

        internal long? AdditionalAttributes
        {
            get
            {
                return this.additionalAttributes;
            }
        }

        internal double? DateCreated
        {
            get
            {
                return this.dateCreated;
            }
        }

        internal double? ModificationDate
        {
            get
            {
                return this.modificationDate;
            }
        }

        internal double? SortToken
        {
            get
            {
                return this.sortToken;
            }
        }

        internal string Directory
        {
            get
            {
                return this.directory;
            }
        }

        internal string FileName
        {
            get
            {
                return this.fileName;
            }
        }

        internal string Title
        {
            get
            {
                return this.title;
            }
        }

        internal string UniformTypeIdentifier
        {
            get
            {
                return this.uniformTypeIdentifier;
            }
        }

        /// <summary>
        /// Returns the stored array itself, not a copy, as do the four byte[] getters below, so
        /// writing into the returned array changes this instance's data for every holder of it.
        /// </summary>
        internal byte[] FaceRectangles
        {
            get
            {
                return this.faceRectangles;
            }
        }

        internal byte[] Uuid
        {
            get
            {
                return this.uuid;
            }
        }

        internal byte[] LocationData
        {
            get
            {
                return this.locationData;
            }
        }

        internal byte[] ImageUrlData
        {
            get
            {
                return this.imageUrlData;
            }
        }

        internal byte[] ThumbnailUrlData
        {
            get
            {
                return this.thumbnailUrlData;
            }
        }

        /// <summary>
        /// Builds a new dictionary on each call. The transaction defaults to null and is handed
        /// unchanged to database.CreateCommand with the connection. Only the command and reader are
        /// disposed here; the connection and transaction remain the caller's. The query has no
        /// ORDER BY, so no row order carries into the result.
        /// </summary>
        internal static Dictionary<long, GenericAsset2> LoadGenericAssets(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
        {
            Dictionary<long, GenericAsset2> selectResult = new Dictionary<long, GenericAsset2>();
            // SELECT * returns whatever columns the table has, and each needed column is then
            // found by name, so the table's column order does not matter here.
            using (DbCommand command = database.CreateCommand("SELECT * FROM ZGENERICASSET" , connection, transaction))
            {
                using DbDataReader reader = command.ExecuteReader();
                // Ordinals are resolved once before the loop rather than per row. Every field read
                // below is guarded by ordinal >= 0, and a negative ordinal leaves that field at
                // its default for all rows.
                int primaryKeyOrdinal = reader.GetOrdinal("Z_PK");
                int entityIdOrdinal = reader.GetOrdinal("Z_ENT");
                int optimisticLockVersionOrdinal = reader.GetOrdinal("Z_OPT");
                int completeOrdinal = reader.GetOrdinal("ZCOMPLETE");
                int flaggedOrdinal = reader.GetOrdinal("ZFLAGGED");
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
                // Each Read moves to the next row; an empty table never enters the loop and yields
                // an empty dictionary.
                while (reader.Read())
                {
                    GenericAsset2 item = new GenericAsset2();
                    if (primaryKeyOrdinal >= 0)
                    {
                        // No IsDBNull check here: the unboxing cast needs a boxed long, so a NULL
                        // (DBNull) or any other type in Z_PK throws InvalidCastException. The load
                        // then fails and returns nothing.
                        item.primaryKey = (long) reader.GetValue(primaryKeyOrdinal);
                    }
                    if (entityIdOrdinal >= 0)
                    {
                        // Pattern used for the nullable integer columns: IsDBNull maps SQL NULL to
                        // null, and 'as long?' turns any non-long value into null instead of
                        // throwing. For example, a boxed double 2.0 gives null, not 2.
                        item.entityId = reader.IsDBNull(entityIdOrdinal) ? null : (reader.GetValue(entityIdOrdinal) as long?);
                    }
                    if (optimisticLockVersionOrdinal >= 0)
                    {
                        item.optimisticLockVersion = reader.IsDBNull(optimisticLockVersionOrdinal) ? null : (reader.GetValue(optimisticLockVersionOrdinal) as long?);
                    }
                    if (completeOrdinal >= 0)
                    {
                        item.complete = reader.IsDBNull(completeOrdinal) ? null : (reader.GetValue(completeOrdinal) as long?);
                    }
                    if (flaggedOrdinal >= 0)
                    {
                        item.flagged = reader.IsDBNull(flaggedOrdinal) ? null : (reader.GetValue(flaggedOrdinal) as long?);
                    }
                    if (heightOrdinal >= 0)
                    {
                        item.height = reader.IsDBNull(heightOrdinal) ? null : (reader.GetValue(heightOrdinal) as long?);
                    }
                    if (kindOrdinal >= 0)
                    {
                        item.kind = reader.IsDBNull(kindOrdinal) ? null : (reader.GetValue(kindOrdinal) as long?);
                    }
                    if (orientationOrdinal >= 0)
                    {
                        item.orientation = reader.IsDBNull(orientationOrdinal) ? null : (reader.GetValue(orientationOrdinal) as long?);
                    }
                    if (savedAssetTypeOrdinal >= 0)
                    {
                        item.savedAssetType = reader.IsDBNull(savedAssetTypeOrdinal) ? null : (reader.GetValue(savedAssetTypeOrdinal) as long?);
                    }
                    if (thumbnailIndexOrdinal >= 0)
                    {
                        item.thumbnailIndex = reader.IsDBNull(thumbnailIndexOrdinal) ? null : (reader.GetValue(thumbnailIndexOrdinal) as long?);
                    }
                    if (widthOrdinal >= 0)
                    {
                        item.width = reader.IsDBNull(widthOrdinal) ? null : (reader.GetValue(widthOrdinal) as long?);
                    }
                    if (additionalAttributesOrdinal >= 0)
                    {
                        item.additionalAttributes = reader.IsDBNull(additionalAttributesOrdinal) ? null : (reader.GetValue(additionalAttributesOrdinal) as long?);
                    }
                    if (dateCreatedOrdinal >= 0)
                    {
                        // GetDouble asks the reader for a double directly instead of using an
                        // as-cast. A value it cannot supply as a double makes it throw and fails
                        // the whole load rather than leaving null.
                        item.dateCreated = reader.IsDBNull(dateCreatedOrdinal) ? null : new double?(reader.GetDouble(dateCreatedOrdinal));
                    }
                    if (modificationDateOrdinal >= 0)
                    {
                        item.modificationDate = reader.IsDBNull(modificationDateOrdinal) ? null : new double?(reader.GetDouble(modificationDateOrdinal));
                    }
                    if (sortTokenOrdinal >= 0)
                    {
                        // Read with 'as double?', so only a value the reader returns as a boxed
                        // double survives. A value returned as a boxed long, e.g. 7, becomes null,
                        // not 7.0.
                        item.sortToken = reader.IsDBNull(sortTokenOrdinal) ? null : (reader.GetValue(sortTokenOrdinal) as double?);
                    }
                    if (directoryOrdinal >= 0)
                    {
                        // Text columns: 'as string' gives null for a non-string value, while an
                        // empty string is kept and stays distinct from null.
                        item.directory = reader.IsDBNull(directoryOrdinal) ? null : (reader.GetValue(directoryOrdinal) as string);
                    }
                    if (fileNameOrdinal >= 0)
                    {
                        item.fileName = reader.IsDBNull(fileNameOrdinal) ? null : (reader.GetValue(fileNameOrdinal) as string);
                    }
                    if (titleOrdinal >= 0)
                    {
                        item.title = reader.IsDBNull(titleOrdinal) ? null : (reader.GetValue(titleOrdinal) as string);
                    }
                    if (uniformTypeIdentifierOrdinal >= 0)
                    {
                        item.uniformTypeIdentifier = reader.IsDBNull(uniformTypeIdentifierOrdinal) ? null : (reader.GetValue(uniformTypeIdentifierOrdinal) as string);
                    }
                    if (faceRectanglesOrdinal >= 0)
                    {
                        // Blob columns: 'as byte[]' gives null for any value that is not a byte
                        // array, so a text value in these columns is dropped silently.
                        item.faceRectangles = reader.IsDBNull(faceRectanglesOrdinal) ? null : (reader.GetValue(faceRectanglesOrdinal) as byte[]);
                    }
                    if (uuidOrdinal >= 0)
                    {
                        item.uuid = reader.IsDBNull(uuidOrdinal) ? null : (reader.GetValue(uuidOrdinal) as byte[]);
                    }
                    if (locationDataOrdinal >= 0)
                    {
                        item.locationData = reader.IsDBNull(locationDataOrdinal) ? null : (reader.GetValue(locationDataOrdinal) as byte[]);
                    }
                    if (imageUrlDataOrdinal >= 0)
                    {
                        item.imageUrlData = reader.IsDBNull(imageUrlDataOrdinal) ? null : (reader.GetValue(imageUrlDataOrdinal) as byte[]);
                    }
                    if (thumbnailUrlDataOrdinal >= 0)
                    {
                        item.thumbnailUrlData = reader.IsDBNull(thumbnailUrlDataOrdinal) ? null : (reader.GetValue(thumbnailUrlDataOrdinal) as byte[]);
                    }
                    // The indexer overwrites instead of throwing on a repeated key, so when two
                    // rows share a Z_PK only the later row is kept. If the Z_PK ordinal were
                    // negative, every row would land on key 0 and a single item would remain.
                    selectResult[item.primaryKey] = item;
                }
            }
            // By here the reader, a using declaration ending with the command's block, has been
            // disposed, and then the command; the returned objects keep no reference to either.
            return selectResult;
        }
    }
}
