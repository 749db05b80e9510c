namespace PhotoLibrary
{
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Runtime.CompilerServices;


    /// <summary>
    /// Holds one row of ZGENERICASSET as read. Every column except Z_PK is nullable, so a SQL NULL
    /// stays distinguishable from zero or an empty value.
    /// </summary>
    internal sealed class GenericAsset2
    {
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
        /// Reads every row of ZGENERICASSET into a dictionary keyed by Z_PK. An empty table yields
        /// an empty dictionary. When a transaction is given, the command runs inside it on the
        /// given connection.
        /// </summary>
        internal static Dictionary<long, GenericAsset2> LoadGenericAssets(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
        {
            Dictionary<long, GenericAsset2> selectResult = new Dictionary<long, GenericAsset2>();
            // SELECT * returns columns by name, not position. Each column is therefore looked up
            // by name below, and extra columns in the table are ignored.
            using (DbCommand command = database.CreateCommand("SELECT * FROM ZGENERICASSET" , connection, transaction))
            {
                using DbDataReader reader = command.ExecuteReader();
                // Column positions are resolved once, before the loop, so each row costs no name
                // lookups. A negative position skips that field, leaving it at its default: zero
                // for the key, null for the rest.
                int ordinal = reader.GetOrdinal("Z_PK");
                int num2 = reader.GetOrdinal("Z_ENT");
                int num3 = reader.GetOrdinal("Z_OPT");
                int num4 = reader.GetOrdinal("ZCOMPLETE");
                int num5 = reader.GetOrdinal("ZFLAGGED");
                int num6 = reader.GetOrdinal("ZHEIGHT");
                int num7 = reader.GetOrdinal("ZKIND");
                int num8 = reader.GetOrdinal("ZORIENTATION");
                int num9 = reader.GetOrdinal("ZSAVEDASSETTYPE");
                int num10 = reader.GetOrdinal("ZTHUMBNAILINDEX");
                int num11 = reader.GetOrdinal("ZWIDTH");
                int num12 = reader.GetOrdinal("ZADDITIONALATTRIBUTES");
                int num13 = reader.GetOrdinal("ZDATECREATED");
                int num14 = reader.GetOrdinal("ZMODIFICATIONDATE");
                int num15 = reader.GetOrdinal("ZSORTTOKEN");
                int num16 = reader.GetOrdinal("ZDIRECTORY");
                int num17 = reader.GetOrdinal("ZFILENAME");
                int num18 = reader.GetOrdinal("ZTITLE");
                int num19 = reader.GetOrdinal("ZUNIFORMTYPEIDENTIFIER");
                int num20 = reader.GetOrdinal("ZFACERECTANGLES");
                int num21 = reader.GetOrdinal("ZUUID");
                int num22 = reader.GetOrdinal("ZLOCATIONDATA");
                int num23 = reader.GetOrdinal("ZIMAGEURLDATA");
                int num24 = reader.GetOrdinal("ZTHUMBNAILURLDATA");
                // A new object is built per row, so no field value leaks from one row into the
                // next.
                while (reader.Read())
                {
                    GenericAsset2 item = new GenericAsset2();
                    if (ordinal >= 0)
                    {
                        // The key uses a hard cast, unlike the other fields. A NULL or non-integer
                        // Z_PK throws InvalidCastException instead of becoming null.
                        item.primaryKey = (long) reader.GetValue(ordinal);
                    }
                    if (num2 >= 0)
                    {
                        // "as long?" yields null when the stored value is not a boxed Int64. For
                        // example, a value SQLite hands back as a double becomes null instead of
                        // being converted or throwing. The same applies to every integer field
                        // below.
                        item.entityId = reader.IsDBNull(num2) ? null : (reader.GetValue(num2) as long?);
                    }
                    if (num3 >= 0)
                    {
                        item.optimisticLockVersion = reader.IsDBNull(num3) ? null : (reader.GetValue(num3) as long?);
                    }
                    if (num4 >= 0)
                    {
                        item.complete = reader.IsDBNull(num4) ? null : (reader.GetValue(num4) as long?);
                    }
                    if (num5 >= 0)
                    {
                        item.flagged = reader.IsDBNull(num5) ? null : (reader.GetValue(num5) as long?);
                    }
                    if (num6 >= 0)
                    {
                        item.height = reader.IsDBNull(num6) ? null : (reader.GetValue(num6) as long?);
                    }
                    if (num7 >= 0)
                    {
                        item.kind = reader.IsDBNull(num7) ? null : (reader.GetValue(num7) as long?);
                    }
                    if (num8 >= 0)
                    {
                        item.orientation = reader.IsDBNull(num8) ? null : (reader.GetValue(num8) as long?);
                    }
                    if (num9 >= 0)
                    {
                        item.savedAssetType = reader.IsDBNull(num9) ? null : (reader.GetValue(num9) as long?);
                    }
                    if (num10 >= 0)
                    {
                        item.thumbnailIndex = reader.IsDBNull(num10) ? null : (reader.GetValue(num10) as long?);
                    }
                    if (num11 >= 0)
                    {
                        item.width = reader.IsDBNull(num11) ? null : (reader.GetValue(num11) as long?);
                    }
                    if (num12 >= 0)
                    {
                        item.additionalAttributes = reader.IsDBNull(num12) ? null : (reader.GetValue(num12) as long?);
                    }
                    if (num13 >= 0)
                    {
                        // GetDouble asks the reader for a double directly, so a non-NULL value
                        // must be readable as a double or the call fails. The two date columns are
                        // read this way, unlike ZSORTTOKEN.
                        item.dateCreated = reader.IsDBNull(num13) ? null : new double?(reader.GetDouble(num13));
                    }
                    if (num14 >= 0)
                    {
                        item.modificationDate = reader.IsDBNull(num14) ? null : new double?(reader.GetDouble(num14));
                    }
                    if (num15 >= 0)
                    {
                        // Read with "as double?", so a sort token the reader returns as an Int64,
                        // such as a whole number stored as an integer, becomes null rather than
                        // 5.0.
                        item.sortToken = reader.IsDBNull(num15) ? null : (reader.GetValue(num15) as double?);
                    }
                    if (num16 >= 0)
                    {
                        // "as string" gives null for a value that is not text. A blob in this
                        // column is therefore dropped rather than decoded.
                        item.directory = reader.IsDBNull(num16) ? null : (reader.GetValue(num16) as string);
                    }
                    if (num17 >= 0)
                    {
                        item.fileName = reader.IsDBNull(num17) ? null : (reader.GetValue(num17) as string);
                    }
                    if (num18 >= 0)
                    {
                        item.title = reader.IsDBNull(num18) ? null : (reader.GetValue(num18) as string);
                    }
                    if (num19 >= 0)
                    {
                        item.uniformTypeIdentifier = reader.IsDBNull(num19) ? null : (reader.GetValue(num19) as string);
                    }
                    if (num20 >= 0)
                    {
                        // The blob columns are kept as the raw bytes from the reader. Nothing here
                        // parses them, and a non-blob value becomes null.
                        item.faceRectangles = reader.IsDBNull(num20) ? null : (reader.GetValue(num20) as byte[]);
                    }
                    if (num21 >= 0)
                    {
                        item.uuid = reader.IsDBNull(num21) ? null : (reader.GetValue(num21) as byte[]);
                    }
                    if (num22 >= 0)
                    {
                        item.locationData = reader.IsDBNull(num22) ? null : (reader.GetValue(num22) as byte[]);
                    }
                    if (num23 >= 0)
                    {
                        item.imageUrlData = reader.IsDBNull(num23) ? null : (reader.GetValue(num23) as byte[]);
                    }
                    if (num24 >= 0)
                    {
                        item.thumbnailUrlData = reader.IsDBNull(num24) ? null : (reader.GetValue(num24) as byte[]);
                    }
                    // The indexer overwrites instead of throwing. With duplicate keys the last row
                    // read wins, and if Z_PK is absent every row shares key 0, so only one row
                    // survives.
                    selectResult[item.primaryKey] = item;
                }
            }
            return selectResult;
        }
    }
}
