/*
 * Turns every ZFACE row into a read-only object through LoadAll, which is the only place its
 * fields are written. The method runs SELECT * through the supplied SqliteDatabase on the caller's
 * connection and transaction and looks up the eight column ordinals once. It then reads the rows
 * in order, building one object per row and storing it under its key. Integer columns become long?
 * values, and the two blob columns stay raw byte arrays, with null for SQL NULL.
 */
using System.Data.Common;
using System.Collections.Generic;

namespace PhotoLibrary
{
    // Holds one row of the ZFACE table; LoadAll reads every row of it,
    // keyed by Z_PK.
    internal sealed class Face3
    {
        #region Fields
        private long primaryKey ;
        private long? entityType = default(long?) ;
        private long? optionVersion = default(long?) ;
        private long? identifier = default(long?) ;
        private long? assetKey = default(long?) ;
        private long? asset23Key = default(long?) ;
        /// <summary>
        /// Raw bytes of the column as read; nothing here parses them, and the getter hands out this
        /// same array.
        /// </summary>
        private byte[] albumUuid = default(byte[]) ;
        /// <summary>
        /// Same as albumUuid: stored unparsed, and null when the column is NULL or does not hold a
        /// byte array.
        /// </summary>
        private byte[] relativeRectValue = default(byte[]) ;
        
        #endregion
        #region Constructor
        /// <summary>
        /// Public, but with no setters an instance built here only ever carries the defaults: 0 for
        /// the key and null for the rest.
        /// </summary>
        public Face3()
        {
        }
        #endregion
        #region Instance Properties
        internal long PrimaryKey
        {
            get { return primaryKey ; }
        }

        internal long? EntityType
        {
            get { return entityType ; }
        }

        internal long? OptionVersion
        {
            get { return optionVersion ; }
        }

        internal long? Identifier
        {
            get { return identifier ; }
        }

        internal long? AssetKey
        {
            get { return assetKey ; }
        }

        internal long? Asset23Key
        {
            get { return asset23Key ; }
        }

        internal byte[] AlbumUuid
        {
            get { return albumUuid ; }
        }

        internal byte[] RelativeRectValue
        {
            get { return relativeRectValue ; }
        }


        #endregion

        /// <summary>
        /// The caller keeps ownership of the connection and transaction. Only the command and
        /// reader created here are disposed before the method returns.
        /// </summary>
        internal static Dictionary<long, Face3> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
        {
            Dictionary<long, Face3> faces = new Dictionary<long, Face3>();
            using (DbCommand command = database.CreateCommand(@"SELECT * FROM ZFACE", connection, transaction))
            {
                using DbDataReader reader = command.ExecuteReader();
                int primaryKeyOrdinal = reader.GetOrdinal(@"Z_PK");
                int entityTypeOrdinal = reader.GetOrdinal(@"Z_ENT");
                int optionVersionOrdinal = reader.GetOrdinal(@"Z_OPT");
                int identifierOrdinal = reader.GetOrdinal(@"ZIDENTIFIER");
                int assetKeyOrdinal = reader.GetOrdinal(@"ZASSET");
                int asset23KeyOrdinal = reader.GetOrdinal(@"Z23_ASSET");
                int albumUuidOrdinal = reader.GetOrdinal(@"ZALBUMUUID");
                int relativeRectValueOrdinal = reader.GetOrdinal(@"ZRELATIVERECTVALUE");
                while (reader.Read())
                {
                    Face3 face = new Face3();
                    if (primaryKeyOrdinal >= 0)
                    {
                        // Unlike the other columns, there is no IsDBNull check. A NULL or non-long
                        // key throws InvalidCastException, and no dictionary is returned.
                        face.primaryKey = (long)reader.GetValue(primaryKeyOrdinal);

                    }
                    if (entityTypeOrdinal >= 0)
                    {
                        face.entityType = reader.IsDBNull(entityTypeOrdinal) ? default(long?) : reader.GetValue(entityTypeOrdinal) as long?;

                    }
                    if (optionVersionOrdinal >= 0)
                    {
                        face.optionVersion = reader.IsDBNull(optionVersionOrdinal) ? default(long?) : reader.GetValue(optionVersionOrdinal) as long?;

                    }
                    if (identifierOrdinal >= 0)
                    {
                        face.identifier = reader.IsDBNull(identifierOrdinal) ? default(long?) : reader.GetValue(identifierOrdinal) as long?;

                    }
                    if (assetKeyOrdinal >= 0)
                    {
                        // A boxed long 42 becomes 42, while a boxed int or a double becomes null
                        // without any error.
                        face.assetKey = reader.IsDBNull(assetKeyOrdinal) ? default(long?) : reader.GetValue(assetKeyOrdinal) as long?;

                    }
                    if (asset23KeyOrdinal >= 0)
                    {
                        face.asset23Key = reader.IsDBNull(asset23KeyOrdinal) ? default(long?) : reader.GetValue(asset23KeyOrdinal) as long?;

                    }
                    if (albumUuidOrdinal >= 0)
                    {
                        // The as byte[] conversion gives null for a text value, so a column stored
                        // as a string reads back as null here.
                        face.albumUuid = reader.IsDBNull(albumUuidOrdinal) ? null : reader.GetValue(albumUuidOrdinal) as byte[];

                    }
                    if (relativeRectValueOrdinal >= 0)
                    {
                        face.relativeRectValue = reader.IsDBNull(relativeRectValueOrdinal) ? null : reader.GetValue(relativeRectValueOrdinal) as byte[];

                    }

                    // Keyed by primaryKey, so a repeated key keeps only the last row read. If
                    // Z_PK's ordinal were negative, all rows would share key 0.
                    faces[face.primaryKey] = face;
                }
            }

            return faces;
        }
    }
}
