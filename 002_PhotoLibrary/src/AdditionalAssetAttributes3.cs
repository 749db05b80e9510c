/*
 * Reads three database tables into memory, one row object per record, each collection keyed by
 * that row's primary key. Each class keeps one row's columns in private fields that only its own
 * static LoadAll assigns, and exposes them through get-only properties. LoadAll runs SELECT *
 * through the given context and connection, looks up every column's ordinal once, then walks the
 * reader and turns each row into an instance with an object initializer. The classes share no
 * state, and the LoadAll methods can be called in any order, each with its own command and reader.
 */
namespace PhotoLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;

    /// <summary>
    /// AdditionalAssetAttributes
    /// </summary>
    internal sealed class AdditionalAssetAttributes3
    {
        #region Model Fields

        /// <summary>
        /// Key of the row; LoadAll also uses it as the dictionary key, so it is read with a hard
        /// cast rather than the nullable pattern the other fields use.
        /// </summary>
        private Int64 _Z_PK;

        /// <summary>
        /// Every nullable Int64 field below ends up null when the column value is DBNull or is
        /// boxed as any type other than Int64, because LoadAll reads it with an "as Int64?"
        /// conversion.
        /// </summary>
        private Nullable<Int64> _Z_ENT;

        private Nullable<Int64> _Z_OPT;

        private Nullable<Int64> _ZEMBEDDEDTHUMBNAILHEIGHT;

        private Nullable<Int64> _ZEMBEDDEDTHUMBNAILLENGTH;

        private Nullable<Int64> _ZEMBEDDEDTHUMBNAILOFFSET;

        private Nullable<Int64> _ZEMBEDDEDTHUMBNAILWIDTH;

        private Nullable<Int64> _ZHIGHDYNAMICRANGETYPE;

        private Nullable<Int64> _ZORIGINALFILESIZE;

        private Nullable<Int64> _ZORIGINALHEIGHT;

        private Nullable<Int64> _ZORIGINALORIENTATION;

        private Nullable<Int64> _ZORIGINALWIDTH;

        private Nullable<Int64> _ZASSET;

        private Nullable<Int64> _Z11_ASSET;

        /// <summary>
        /// Filled with "as Double?", so a value boxed as Int64 (for example 5 rather than 5.0)
        /// gives null here rather than being converted.
        /// </summary>
        private Nullable<Double> _ZDURATION;

        /// <summary>
        /// String and Byte[] fields are null for DBNull, and also for any value whose boxed type is
        /// not String or Byte[] respectively.
        /// </summary>
        private String _ZCREATORBUNDLEID;

        private String _ZORIGINALFILENAME;

        private String _ZORIGINALPATH;

        private Byte[] _ZIMPORTSESSIONID;

        private Byte[] _ZORIGINALASSETSUUID;

        #endregion

        /// <summary>
        /// Read by LoadAll to choose the dictionary slot for the row, so two rows with the same
        /// value here cannot both be kept.
        /// </summary>
        internal Int64 PrimaryKey
        {
            get
            {
                return this._Z_PK;
            }
        }

        internal Nullable<Int64> Entity
        {
            get
            {
                return this._Z_ENT;
            }
        }

        internal Nullable<Int64> Options
        {
            get
            {
                return this._Z_OPT;
            }
        }

        internal Nullable<Int64> EmbeddedThumbnailHeight
        {
            get
            {
                return this._ZEMBEDDEDTHUMBNAILHEIGHT;
            }
        }

        internal Nullable<Int64> EmbeddedThumbnailLength
        {
            get
            {
                return this._ZEMBEDDEDTHUMBNAILLENGTH;
            }
        }

        internal Nullable<Int64> EmbeddedThumbnailOffset
        {
            get
            {
                return this._ZEMBEDDEDTHUMBNAILOFFSET;
            }
        }

        internal Nullable<Int64> EmbeddedThumbnailWidth
        {
            get
            {
                return this._ZEMBEDDEDTHUMBNAILWIDTH;
            }
        }

        internal Nullable<Int64> HighDynamicRangeType
        {
            get
            {
                return this._ZHIGHDYNAMICRANGETYPE;
            }
        }

        internal Nullable<Int64> OriginalFileSize
        {
            get
            {
                return this._ZORIGINALFILESIZE;
            }
        }

        internal Nullable<Int64> OriginalHeight
        {
            get
            {
                return this._ZORIGINALHEIGHT;
            }
        }

        internal Nullable<Int64> OriginalOrientation
        {
            get
            {
                return this._ZORIGINALORIENTATION;
            }
        }

        internal Nullable<Int64> OriginalWidth
        {
            get
            {
                return this._ZORIGINALWIDTH;
            }
        }

        internal Nullable<Int64> Asset
        {
            get
            {
                return this._ZASSET;
            }
        }

        internal Nullable<Int64> Asset11
        {
            get
            {
                return this._Z11_ASSET;
            }
        }

        internal Nullable<Double> Duration
        {
            get
            {
                return this._ZDURATION;
            }
        }

        internal String CreatorBundleId
        {
            get
            {
                return this._ZCREATORBUNDLEID;
            }
        }

        internal String OriginalFileName
        {
            get
            {
                return this._ZORIGINALFILENAME;
            }
        }

        internal String OriginalPath
        {
            get
            {
                return this._ZORIGINALPATH;
            }
        }

        /// <summary>
        /// Returns the stored array itself rather than a copy, so writing into it changes the data
        /// this object holds.
        /// </summary>
        internal Byte[] ImportSessionId
        {
            get
            {
                return this._ZIMPORTSESSIONID;
            }
        }

        internal Byte[] OriginalAssetsUuid
        {
            get
            {
                return this._ZORIGINALASSETSUUID;
            }
        }
        
        /// <summary>
        /// Returns a new dictionary holding every row of the table; an empty table gives an empty
        /// dictionary. The transaction argument defaults to null and is handed unchanged to
        /// context.CreateCommand together with the connection.
        /// </summary>
        internal static Dictionary<Int64, AdditionalAssetAttributes3> LoadAll(SqliteDatabase context, DbConnection connection, DbTransaction transaction = null)
        {
            var results = new Dictionary<Int64, AdditionalAssetAttributes3>();
            // The two using blocks dispose the reader before the command, and both are disposed
            // even if a cast inside the loop throws.
            using (var command = context.CreateCommand("SELECT * FROM ZADDITIONALASSETATTRIBUTES", connection, transaction))
            using (var reader = command.ExecuteReader())
            {
                // Ordinals are resolved once before the loop so each row is read by position. Any
                // ordinal that comes back negative makes its field take its default for every row,
                // with 0 for the key and null for the rest.
                var ordZ_PK = reader.GetOrdinal("Z_PK");
                var ordZ_ENT = reader.GetOrdinal("Z_ENT");
                var ordZ_OPT = reader.GetOrdinal("Z_OPT");
                var ordZEMBEDDEDTHUMBNAILHEIGHT = reader.GetOrdinal("ZEMBEDDEDTHUMBNAILHEIGHT");
                var ordZEMBEDDEDTHUMBNAILLENGTH = reader.GetOrdinal("ZEMBEDDEDTHUMBNAILLENGTH");
                var ordZEMBEDDEDTHUMBNAILOFFSET = reader.GetOrdinal("ZEMBEDDEDTHUMBNAILOFFSET");
                var ordZEMBEDDEDTHUMBNAILWIDTH = reader.GetOrdinal("ZEMBEDDEDTHUMBNAILWIDTH");
                var ordZHIGHDYNAMICRANGETYPE = reader.GetOrdinal("ZHIGHDYNAMICRANGETYPE");
                var ordZORIGINALFILESIZE = reader.GetOrdinal("ZORIGINALFILESIZE");
                var ordZORIGINALHEIGHT = reader.GetOrdinal("ZORIGINALHEIGHT");
                var ordZORIGINALORIENTATION = reader.GetOrdinal("ZORIGINALORIENTATION");
                var ordZORIGINALWIDTH = reader.GetOrdinal("ZORIGINALWIDTH");
                var ordZASSET = reader.GetOrdinal("ZASSET");
                var ordZ11_ASSET = reader.GetOrdinal("Z11_ASSET");
                var ordZDURATION = reader.GetOrdinal("ZDURATION");
                var ordZCREATORBUNDLEID = reader.GetOrdinal("ZCREATORBUNDLEID");
                var ordZORIGINALFILENAME = reader.GetOrdinal("ZORIGINALFILENAME");
                var ordZORIGINALPATH = reader.GetOrdinal("ZORIGINALPATH");
                var ordZIMPORTSESSIONID = reader.GetOrdinal("ZIMPORTSESSIONID");
                var ordZORIGINALASSETSUUID = reader.GetOrdinal("ZORIGINALASSETSUUID");

                // Rows are consumed in the order the reader returns them; that order matters only
                // when keys repeat, as the later row wins.
                while (reader.Read())
                {
                    // The key is unboxed with a direct cast, which throws InvalidCastException
                    // when Z_PK is DBNull or not boxed as Int64, ending the whole load. The text
                    // and blob columns check IsDBNull first, then use "as", so they are null in
                    // both the DBNull and the wrong-type case.
                    var row = new AdditionalAssetAttributes3()
                    {
                        _Z_PK = ordZ_PK >= 0 ? (Int64)reader.GetValue(ordZ_PK) : default(Int64),
                        _Z_ENT = ordZ_ENT >= 0 ? reader.GetValue(ordZ_ENT) as Int64? : default(Int64?),
                        _Z_OPT = ordZ_OPT >= 0 ? reader.GetValue(ordZ_OPT) as Int64? : default(Int64?),
                        _ZEMBEDDEDTHUMBNAILHEIGHT = ordZEMBEDDEDTHUMBNAILHEIGHT >= 0 ? reader.GetValue(ordZEMBEDDEDTHUMBNAILHEIGHT) as Int64? : default(Int64?),
                        _ZEMBEDDEDTHUMBNAILLENGTH = ordZEMBEDDEDTHUMBNAILLENGTH >= 0 ? reader.GetValue(ordZEMBEDDEDTHUMBNAILLENGTH) as Int64? : default(Int64?),
                        _ZEMBEDDEDTHUMBNAILOFFSET = ordZEMBEDDEDTHUMBNAILOFFSET >= 0 ? reader.GetValue(ordZEMBEDDEDTHUMBNAILOFFSET) as Int64? : default(Int64?),
                        _ZEMBEDDEDTHUMBNAILWIDTH = ordZEMBEDDEDTHUMBNAILWIDTH >= 0 ? reader.GetValue(ordZEMBEDDEDTHUMBNAILWIDTH) as Int64? : default(Int64?),
                        _ZHIGHDYNAMICRANGETYPE = ordZHIGHDYNAMICRANGETYPE >= 0 ? reader.GetValue(ordZHIGHDYNAMICRANGETYPE) as Int64? : default(Int64?),
                        _ZORIGINALFILESIZE = ordZORIGINALFILESIZE >= 0 ? reader.GetValue(ordZORIGINALFILESIZE) as Int64? : default(Int64?),
                        _ZORIGINALHEIGHT = ordZORIGINALHEIGHT >= 0 ? reader.GetValue(ordZORIGINALHEIGHT) as Int64? : default(Int64?),
                        _ZORIGINALORIENTATION = ordZORIGINALORIENTATION >= 0 ? reader.GetValue(ordZORIGINALORIENTATION) as Int64? : default(Int64?),
                        _ZORIGINALWIDTH = ordZORIGINALWIDTH >= 0 ? reader.GetValue(ordZORIGINALWIDTH) as Int64? : default(Int64?),
                        _ZASSET = ordZASSET >= 0 ? reader.GetValue(ordZASSET) as Int64? : default(Int64?),
                        _Z11_ASSET = ordZ11_ASSET >= 0 ? reader.GetValue(ordZ11_ASSET) as Int64? : default(Int64?),
                        _ZDURATION = ordZDURATION >= 0 ? reader.GetValue(ordZDURATION) as Double? : default(Double?),
                        _ZCREATORBUNDLEID = ordZCREATORBUNDLEID >= 0 ? reader.IsDBNull(ordZCREATORBUNDLEID) ? null : reader.GetValue(ordZCREATORBUNDLEID) as String : default(String),
                        _ZORIGINALFILENAME = ordZORIGINALFILENAME >= 0 ? reader.IsDBNull(ordZORIGINALFILENAME) ? null : reader.GetValue(ordZORIGINALFILENAME) as String : default(String),
                        _ZORIGINALPATH = ordZORIGINALPATH >= 0 ? reader.IsDBNull(ordZORIGINALPATH) ? null : reader.GetValue(ordZORIGINALPATH) as String : default(String),
                        _ZIMPORTSESSIONID = ordZIMPORTSESSIONID >= 0 ? reader.IsDBNull(ordZIMPORTSESSIONID) ? null : reader.GetValue(ordZIMPORTSESSIONID) as Byte[] : default(Byte[]),
                        _ZORIGINALASSETSUUID = ordZORIGINALASSETSUUID >= 0 ? reader.IsDBNull(ordZORIGINALASSETSUUID) ? null : reader.GetValue(ordZORIGINALASSETSUUID) as Byte[] : default(Byte[])
                    };
                    // Indexer assignment rather than Add, so a duplicate key replaces the earlier
                    // row instead of throwing. If the key column's ordinal were negative every row
                    // would get key 0, and after reading three rows only the third would remain.
                    results[row.PrimaryKey] = row;
                }
            }
            // The dictionary is returned only after the reader has been fully read and disposed.
            return results;
        }
    }

    /// <summary>
    /// Adjustment
    /// </summary>
    internal sealed class Adjustment4
    {
        #region Model Fields

        /// <summary>
        /// Same role as in the class above: the key read with a hard cast and used to index the
        /// results of LoadAll.
        /// </summary>
        private Int64 _Z_PK;

        private Nullable<Int64> _Z_ENT;

        private Nullable<Int64> _Z_OPT;

        private Nullable<Int64> _ZIDENTIFIER;

        private Nullable<Int64> _ZASSET;

        private Nullable<Int64> _Z11_ASSET;

        private Nullable<Int64> _Z_FOK_ASSET;

        private String _ZFILTERNAME;

        private Byte[] _ZFILTERSETTINGS;

        #endregion

        /// <summary>
        /// Used by LoadAll as the dictionary key, so it must be unique per row for every row to
        /// survive the load.
        /// </summary>
        internal Int64 PrimaryKey
        {
            get
            {
                return this._Z_PK;
            }
        }

        internal Nullable<Int64> Entity
        {
            get
            {
                return this._Z_ENT;
            }
        }

        internal Nullable<Int64> Options
        {
            get
            {
                return this._Z_OPT;
            }
        }

        internal Nullable<Int64> Identifier
        {
            get
            {
                return this._ZIDENTIFIER;
            }
        }

        internal Nullable<Int64> Asset
        {
            get
            {
                return this._ZASSET;
            }
        }

        internal Nullable<Int64> Asset11
        {
            get
            {
                return this._Z11_ASSET;
            }
        }

        internal Nullable<Int64> FokAsset
        {
            get
            {
                return this._Z_FOK_ASSET;
            }
        }

        internal String FilterName
        {
            get
            {
                return this._ZFILTERNAME;
            }
        }

        /// <summary>
        /// Hands out the stored array without copying, so a caller that changes its bytes changes
        /// this row's data as well.
        /// </summary>
        internal Byte[] FilterSettings
        {
            get
            {
                return this._ZFILTERSETTINGS;
            }
        }
        
        /// <summary>
        /// Same loading pattern as the class above, over a smaller set of columns: one command, one
        /// forward pass of the reader, one instance per row.
        /// </summary>
        internal static Dictionary<Int64, Adjustment4> LoadAll(SqliteDatabase context, DbConnection connection, DbTransaction transaction = null)
        {
            var results = new Dictionary<Int64, Adjustment4>();
            // SELECT * means the column set depends on the table's current definition; the ordinal
            // lookups below decide which columns are actually read.
            using (var command = context.CreateCommand("SELECT * FROM ZADJUSTMENT", connection, transaction))
            using (var reader = command.ExecuteReader())
            {
                // Looked up once per call; a negative ordinal leaves that field at its default for
                // all rows rather than reading from the row.
                var ordZ_PK = reader.GetOrdinal("Z_PK");
                var ordZ_ENT = reader.GetOrdinal("Z_ENT");
                var ordZ_OPT = reader.GetOrdinal("Z_OPT");
                var ordZIDENTIFIER = reader.GetOrdinal("ZIDENTIFIER");
                var ordZASSET = reader.GetOrdinal("ZASSET");
                var ordZ11_ASSET = reader.GetOrdinal("Z11_ASSET");
                var ordZ_FOK_ASSET = reader.GetOrdinal("Z_FOK_ASSET");
                var ordZFILTERNAME = reader.GetOrdinal("ZFILTERNAME");
                var ordZFILTERSETTINGS = reader.GetOrdinal("ZFILTERSETTINGS");

                // Each iteration builds a separate instance, so no row object is reused between
                // rows.
                while (reader.Read())
                {
                    // Integer columns use "as Int64?", turning DBNull or a value of another boxed
                    // type into null; the filter text and settings blob check IsDBNull first, and
                    // the key is unboxed with a cast that throws on DBNull.
                    var row = new Adjustment4()
                    {
                        _Z_PK = ordZ_PK >= 0 ? (Int64)reader.GetValue(ordZ_PK) : default(Int64),
                        _Z_ENT = ordZ_ENT >= 0 ? reader.GetValue(ordZ_ENT) as Int64? : default(Int64?),
                        _Z_OPT = ordZ_OPT >= 0 ? reader.GetValue(ordZ_OPT) as Int64? : default(Int64?),
                        _ZIDENTIFIER = ordZIDENTIFIER >= 0 ? reader.GetValue(ordZIDENTIFIER) as Int64? : default(Int64?),
                        _ZASSET = ordZASSET >= 0 ? reader.GetValue(ordZASSET) as Int64? : default(Int64?),
                        _Z11_ASSET = ordZ11_ASSET >= 0 ? reader.GetValue(ordZ11_ASSET) as Int64? : default(Int64?),
                        _Z_FOK_ASSET = ordZ_FOK_ASSET >= 0 ? reader.GetValue(ordZ_FOK_ASSET) as Int64? : default(Int64?),
                        _ZFILTERNAME = ordZFILTERNAME >= 0 ? reader.IsDBNull(ordZFILTERNAME) ? null : reader.GetValue(ordZFILTERNAME) as String : default(String),
                        _ZFILTERSETTINGS = ordZFILTERSETTINGS >= 0 ? reader.IsDBNull(ordZFILTERSETTINGS) ? null : reader.GetValue(ordZFILTERSETTINGS) as Byte[] : default(Byte[])
                    };
                    // A later row with the same key overwrites the earlier one; with two rows both
                    // keyed 7, only the second is returned.
                    results[row.PrimaryKey] = row;
                }
            }
            // Returned even when no rows were read, in which case it is empty rather than null.
            return results;
        }
    }

    /// <summary>
    /// AlbumList
    /// </summary>
    internal sealed class AlbumList4
    {
        #region Model Fields

        /// <summary>
        /// Key of the row and of the dictionary LoadAll builds; only LoadAll assigns it, through
        /// the object initializer.
        /// </summary>
        private Int64 _Z_PK;

        private Nullable<Int64> _Z_ENT;

        private Nullable<Int64> _Z_OPT;

        private Nullable<Int64> _ZIDENTIFIER;

        private Nullable<Int64> _ZPENDINGITEMSCOUNT;

        #endregion

        /// <summary>
        /// The value under which LoadAll stores this row; rows with equal values collapse to one
        /// entry.
        /// </summary>
        internal Int64 PrimaryKey
        {
            get
            {
                return this._Z_PK;
            }
        }

        internal Nullable<Int64> Entity
        {
            get
            {
                return this._Z_ENT;
            }
        }

        internal Nullable<Int64> Options
        {
            get
            {
                return this._Z_OPT;
            }
        }

        internal Nullable<Int64> Identifier
        {
            get
            {
                return this._ZIDENTIFIER;
            }
        }

        internal Nullable<Int64> PendingItemsCount
        {
            get
            {
                return this._ZPENDINGITEMSCOUNT;
            }
        }
        
        /// <summary>
        /// Smallest of the three loaders, reading five columns, but with the same contract: a fresh
        /// dictionary, with duplicates resolved by last row read.
        /// </summary>
        internal static Dictionary<Int64, AlbumList4> LoadAll(SqliteDatabase context, DbConnection connection, DbTransaction transaction = null)
        {
            var results = new Dictionary<Int64, AlbumList4>();
            // The command and reader are scoped to this call, so the caller keeps ownership of the
            // connection and of any transaction passed in.
            using (var command = context.CreateCommand("SELECT * FROM ZALBUMLIST", connection, transaction))
            using (var reader = command.ExecuteReader())
            {
                // A negative result from any of these lookups sends the matching field to its
                // default on every row instead of reading it.
                var ordZ_PK = reader.GetOrdinal("Z_PK");
                var ordZ_ENT = reader.GetOrdinal("Z_ENT");
                var ordZ_OPT = reader.GetOrdinal("Z_OPT");
                var ordZIDENTIFIER = reader.GetOrdinal("ZIDENTIFIER");
                var ordZPENDINGITEMSCOUNT = reader.GetOrdinal("ZPENDINGITEMSCOUNT");

                // Reads forward only; the loop ends when Read returns false, so a table with no
                // rows skips straight to the return.
                while (reader.Read())
                {
                    // The count and identifier come back null whenever the stored value is DBNull
                    // or not boxed as Int64, and a DBNull key throws InvalidCastException from the
                    // cast.
                    var row = new AlbumList4()
                    {
                        _Z_PK = ordZ_PK >= 0 ? (Int64)reader.GetValue(ordZ_PK) : default(Int64),
                        _Z_ENT = ordZ_ENT >= 0 ? reader.GetValue(ordZ_ENT) as Int64? : default(Int64?),
                        _Z_OPT = ordZ_OPT >= 0 ? reader.GetValue(ordZ_OPT) as Int64? : default(Int64?),
                        _ZIDENTIFIER = ordZIDENTIFIER >= 0 ? reader.GetValue(ordZIDENTIFIER) as Int64? : default(Int64?),
                        _ZPENDINGITEMSCOUNT = ordZPENDINGITEMSCOUNT >= 0 ? reader.GetValue(ordZPENDINGITEMSCOUNT) as Int64? : default(Int64?)
                    };
                    // Indexer assignment keeps the last row for each key, so the dictionary can
                    // hold fewer entries than the table has rows.
                    results[row.PrimaryKey] = row;
                }
            }
            // The caller receives a dictionary it alone holds; LoadAll keeps no reference to it.
            return results;
        }
    }
}
