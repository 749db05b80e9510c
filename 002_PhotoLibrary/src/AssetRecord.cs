/*
 * Reads every row of the ZGENERICASSET table into read-only AssetRecord objects, keyed by the Z_PK
 * column. LoadAssets is the only code that writes the private fields. It asks the SqliteDatabase
 * for a command on the caller's connection and optional transaction, and resolves each column's
 * ordinal once. It then copies each row into a new record, turning database NULL into null. The
 * properties only return those fields. The command and reader are disposed before the dictionary
 * is returned, and the connection stays the caller's to manage.
 */
namespace PhotoLibrary {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    
    
    #pragma warning disable 1591

    /// <summary>
    /// Holds one ZGENERICASSET row as it came from the reader. Nothing is parsed or converted
    /// beyond unboxing, so interpreting the values is left to callers.
    /// </summary>
    internal sealed class AssetRecord
    {
        /// <summary>
        /// Key of the row and of the dictionary LoadAssets returns. It is a plain long, so a record
        /// whose Z_PK column was skipped keeps 0.
        /// </summary>
        private long _Z_PK;
        /// <summary>
        /// Integer columns are Nullable&lt;long&gt; so that a database NULL stays distinct from a
        /// stored 0.
        /// </summary>
        private Nullable<long> _Z_ENT;
        private Nullable<long> _Z_OPT;
        private Nullable<long> _ZCOMPLETE;
        private Nullable<long> _ZFLAGGED;
        private Nullable<long> _ZHEIGHT;
        private Nullable<long> _ZKIND;
        private Nullable<long> _ZORIENTATION;
        private Nullable<long> _ZSAVEDASSETTYPE;
        private Nullable<long> _ZTHUMBNAILINDEX;
        private Nullable<long> _ZWIDTH;
        private Nullable<long> _ZADDITIONALATTRIBUTES;
        /// <summary>
        /// The two dates and the sort token stay raw doubles; no DateTime conversion happens here.
        /// </summary>
        private Nullable<double> _ZDATECREATED;
        private Nullable<double> _ZMODIFICATIONDATE;
        private Nullable<double> _ZSORTTOKEN;
        private string _ZDIRECTORY;
        private string _ZFILENAME;
        private string _ZTITLE;
        private string _ZUNIFORMTYPEIDENTIFIER;
        /// <summary>
        /// Blob columns keep the byte arrays the reader returned, without parsing.
        /// </summary>
        private byte[] _ZFACERECTANGLES;
        private byte[] _ZUUID;
        private byte[] _ZLOCATIONDATA;
        private byte[] _ZIMAGEURLDATA;
        private byte[] _ZTHUMBNAILURLDATA;
        
        internal long PrimaryKey
        {
            get
            {
                return this._Z_PK;
            }
        }
        
        internal Nullable<long> EntityId
        {
            get
            {
                return this._Z_ENT;
            }
        }
        
        internal Nullable<long> OptionId
        {
            get
            {
                return this._Z_OPT;
            }
        }
        
        internal Nullable<long> CompleteFlag
        {
            get
            {
                return this._ZCOMPLETE;
            }
        }
        
        internal Nullable<long> Flagged
        {
            get
            {
                return this._ZFLAGGED;
            }
        }
        
        internal Nullable<long> Height
        {
            get
            {
                return this._ZHEIGHT;
            }
        }
        
        internal Nullable<long> Kind
        {
            get
            {
                return this._ZKIND;
            }
        }
        
        internal Nullable<long> Orientation
        {
            get
            {
                return this._ZORIENTATION;
            }
        }
        
        internal Nullable<long> SavedAssetType
        {
            get
            {
                return this._ZSAVEDASSETTYPE;
            }
        }
        
        internal Nullable<long> ThumbnailIndex
        {
            get
            {
                return this._ZTHUMBNAILINDEX;
            }
        }
        
        internal Nullable<long> Width
        {
            get
            {
                return this._ZWIDTH;
            }
        }
        
        internal Nullable<long> AdditionalAttributes
        {
            get
            {
                return this._ZADDITIONALATTRIBUTES;
            }
        }
        
        internal Nullable<double> DateCreated
        {
            get
            {
                return this._ZDATECREATED;
            }
        }
        
        internal Nullable<double> ModificationDate
        {
            get
            {
                return this._ZMODIFICATIONDATE;
            }
        }
        
        internal Nullable<double> SortToken
        {
            get
            {
                return this._ZSORTTOKEN;
            }
        }
        
        internal string Directory
        {
            get
            {
                return this._ZDIRECTORY;
            }
        }
        
        internal string FileName
        {
            get
            {
                return this._ZFILENAME;
            }
        }
        
        internal string Title
        {
            get
            {
                return this._ZTITLE;
            }
        }
        
        internal string UniformTypeIdentifier
        {
            get
            {
                return this._ZUNIFORMTYPEIDENTIFIER;
            }
        }
        
        /// <summary>
        /// Returns the stored array itself, not a copy, so writing into it changes this record; the
        /// same holds for every byte[] property here.
        /// </summary>
        internal byte[] FaceRectangles
        {
            get
            {
                return this._ZFACERECTANGLES;
            }
        }
        
        internal byte[] Uuid
        {
            get
            {
                return this._ZUUID;
            }
        }
        
        internal byte[] LocationData
        {
            get
            {
                return this._ZLOCATIONDATA;
            }
        }
        
        internal byte[] ImageUrlData
        {
            get
            {
                return this._ZIMAGEURLDATA;
            }
        }
        
        internal byte[] ThumbnailUrlData
        {
            get
            {
                return this._ZTHUMBNAILURLDATA;
            }
        }
        
        /// <summary>
        /// Returns an empty dictionary when the table has no rows. If command creation, execution
        /// or a cast below throws, the exception propagates after the using blocks dispose the
        /// reader and command, and no partial dictionary is returned.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, AssetRecord> LoadAssets(SqliteDatabase factory, System.Data.Common.DbConnection connection, DbTransaction transaction = null)
        {
            System.Collections.Generic.Dictionary<long, AssetRecord> result = new System.Collections.Generic.Dictionary<long, AssetRecord>();
            // The transaction, null by default, is passed to CreateCommand unchanged along with
            // the connection. This method itself never opens or closes the connection.
            using (System.Data.Common.DbCommand command = factory.CreateCommand("SELECT * FROM ZGENERICASSET" , connection, transaction))
            {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                // All 24 ordinals are looked up once, before the loop, so each row is read by
                // index instead of repeating name lookups.
                System.Int32 indexZ_PK = reader.GetOrdinal("Z_PK");
                System.Int32 indexZ_ENT = reader.GetOrdinal("Z_ENT");
                System.Int32 indexZ_OPT = reader.GetOrdinal("Z_OPT");
                System.Int32 indexZCOMPLETE = reader.GetOrdinal("ZCOMPLETE");
                System.Int32 indexZFLAGGED = reader.GetOrdinal("ZFLAGGED");
                System.Int32 indexZHEIGHT = reader.GetOrdinal("ZHEIGHT");
                System.Int32 indexZKIND = reader.GetOrdinal("ZKIND");
                System.Int32 indexZORIENTATION = reader.GetOrdinal("ZORIENTATION");
                System.Int32 indexZSAVEDASSETTYPE = reader.GetOrdinal("ZSAVEDASSETTYPE");
                System.Int32 indexZTHUMBNAILINDEX = reader.GetOrdinal("ZTHUMBNAILINDEX");
                System.Int32 indexZWIDTH = reader.GetOrdinal("ZWIDTH");
                System.Int32 indexZADDITIONALATTRIBUTES = reader.GetOrdinal("ZADDITIONALATTRIBUTES");
                System.Int32 indexZDATECREATED = reader.GetOrdinal("ZDATECREATED");
                System.Int32 indexZMODIFICATIONDATE = reader.GetOrdinal("ZMODIFICATIONDATE");
                System.Int32 indexZSORTTOKEN = reader.GetOrdinal("ZSORTTOKEN");
                System.Int32 indexZDIRECTORY = reader.GetOrdinal("ZDIRECTORY");
                System.Int32 indexZFILENAME = reader.GetOrdinal("ZFILENAME");
                System.Int32 indexZTITLE = reader.GetOrdinal("ZTITLE");
                System.Int32 indexZUNIFORMTYPEIDENTIFIER = reader.GetOrdinal("ZUNIFORMTYPEIDENTIFIER");
                System.Int32 indexZFACERECTANGLES = reader.GetOrdinal("ZFACERECTANGLES");
                System.Int32 indexZUUID = reader.GetOrdinal("ZUUID");
                System.Int32 indexZLOCATIONDATA = reader.GetOrdinal("ZLOCATIONDATA");
                System.Int32 indexZIMAGEURLDATA = reader.GetOrdinal("ZIMAGEURLDATA");
                System.Int32 indexZTHUMBNAILURLDATA = reader.GetOrdinal("ZTHUMBNAILURLDATA");
                // Read returns false after the last row; with zero rows the loop body never runs.
                while (reader.Read())
                {
                    // Each row gets a fresh record. A field whose ordinal guard is skipped keeps
                    // its default: 0 for the key, null for the rest.
                    AssetRecord item = new AssetRecord();
                    // The key is unboxed with a direct cast rather than with as. A DBNull key, or
                    // one boxed as any type other than long, therefore throws InvalidCastException
                    // here instead of becoming null.
                    if (indexZ_PK >= 0)
                    {
                        item._Z_PK = ((long)(reader.GetValue(indexZ_PK)));
                    }
                    if (indexZ_ENT >= 0)
                    {
                        // IsDBNull is checked first because GetValue returns DBNull.Value for
                        // NULL. The as Nullable<long> conversion does not convert: a value boxed
                        // as, say, double 2.0 silently loads as null.
                        item._Z_ENT = reader.IsDBNull(indexZ_ENT) ? null : reader.GetValue(indexZ_ENT) as System.Nullable<long>;
                    }
                    if (indexZ_OPT >= 0)
                    {
                        item._Z_OPT = reader.IsDBNull(indexZ_OPT) ? null : reader.GetValue(indexZ_OPT) as System.Nullable<long>;
                    }
                    if (indexZCOMPLETE >= 0)
                    {
                        item._ZCOMPLETE = reader.IsDBNull(indexZCOMPLETE) ? null : reader.GetValue(indexZCOMPLETE) as System.Nullable<long>;
                    }
                    if (indexZFLAGGED >= 0)
                    {
                        item._ZFLAGGED = reader.IsDBNull(indexZFLAGGED) ? null : reader.GetValue(indexZFLAGGED) as System.Nullable<long>;
                    }
                    if (indexZHEIGHT >= 0)
                    {
                        item._ZHEIGHT = reader.IsDBNull(indexZHEIGHT) ? null : reader.GetValue(indexZHEIGHT) as System.Nullable<long>;
                    }
                    if (indexZKIND >= 0)
                    {
                        item._ZKIND = reader.IsDBNull(indexZKIND) ? null : reader.GetValue(indexZKIND) as System.Nullable<long>;
                    }
                    if (indexZORIENTATION >= 0)
                    {
                        item._ZORIENTATION = reader.IsDBNull(indexZORIENTATION) ? null : reader.GetValue(indexZORIENTATION) as System.Nullable<long>;
                    }
                    if (indexZSAVEDASSETTYPE >= 0)
                    {
                        item._ZSAVEDASSETTYPE = reader.IsDBNull(indexZSAVEDASSETTYPE) ? null : reader.GetValue(indexZSAVEDASSETTYPE) as System.Nullable<long>;
                    }
                    if (indexZTHUMBNAILINDEX >= 0)
                    {
                        item._ZTHUMBNAILINDEX = reader.IsDBNull(indexZTHUMBNAILINDEX) ? null : reader.GetValue(indexZTHUMBNAILINDEX) as System.Nullable<long>;
                    }
                    if (indexZWIDTH >= 0)
                    {
                        item._ZWIDTH = reader.IsDBNull(indexZWIDTH) ? null : reader.GetValue(indexZWIDTH) as System.Nullable<long>;
                    }
                    if (indexZADDITIONALATTRIBUTES >= 0)
                    {
                        item._ZADDITIONALATTRIBUTES = reader.IsDBNull(indexZADDITIONALATTRIBUTES) ? null : reader.GetValue(indexZADDITIONALATTRIBUTES) as System.Nullable<long>;
                    }
                    if (indexZDATECREATED >= 0)
                    {
                        // The dates are read with GetDouble instead of as, so the provider's own
                        // conversion applies. A value it cannot turn into a double throws instead
                        // of yielding null.
                        item._ZDATECREATED = reader.IsDBNull(indexZDATECREATED) ? null : new System.Nullable<double>(reader.GetDouble(indexZDATECREATED));
                    }
                    if (indexZMODIFICATIONDATE >= 0)
                    {
                        item._ZMODIFICATIONDATE = reader.IsDBNull(indexZMODIFICATIONDATE) ? null : new System.Nullable<double>(reader.GetDouble(indexZMODIFICATIONDATE));
                    }
                    if (indexZSORTTOKEN >= 0)
                    {
                        // Unlike the two dates, the sort token uses as Nullable<double>, so only a
                        // value boxed as double survives; one boxed as long loads as null.
                        item._ZSORTTOKEN = reader.IsDBNull(indexZSORTTOKEN) ? null : reader.GetValue(indexZSORTTOKEN) as System.Nullable<double>;
                    }
                    if (indexZDIRECTORY >= 0)
                    {
                        // Text columns use as string, so any non-string value also loads as null.
                        item._ZDIRECTORY = reader.IsDBNull(indexZDIRECTORY) ? null : reader.GetValue(indexZDIRECTORY) as string;
                    }
                    if (indexZFILENAME >= 0)
                    {
                        item._ZFILENAME = reader.IsDBNull(indexZFILENAME) ? null : reader.GetValue(indexZFILENAME) as string;
                    }
                    if (indexZTITLE >= 0)
                    {
                        item._ZTITLE = reader.IsDBNull(indexZTITLE) ? null : reader.GetValue(indexZTITLE) as string;
                    }
                    if (indexZUNIFORMTYPEIDENTIFIER >= 0)
                    {
                        item._ZUNIFORMTYPEIDENTIFIER = reader.IsDBNull(indexZUNIFORMTYPEIDENTIFIER) ? null : reader.GetValue(indexZUNIFORMTYPEIDENTIFIER) as string;
                    }
                    if (indexZFACERECTANGLES >= 0)
                    {
                        // Blob columns use as byte[], so a value of any other type, such as text,
                        // loads as null.
                        item._ZFACERECTANGLES = reader.IsDBNull(indexZFACERECTANGLES) ? null : reader.GetValue(indexZFACERECTANGLES) as byte[];
                    }
                    if (indexZUUID >= 0)
                    {
                        item._ZUUID = reader.IsDBNull(indexZUUID) ? null : reader.GetValue(indexZUUID) as byte[];
                    }
                    if (indexZLOCATIONDATA >= 0)
                    {
                        item._ZLOCATIONDATA = reader.IsDBNull(indexZLOCATIONDATA) ? null : reader.GetValue(indexZLOCATIONDATA) as byte[];
                    }
                    if (indexZIMAGEURLDATA >= 0)
                    {
                        item._ZIMAGEURLDATA = reader.IsDBNull(indexZIMAGEURLDATA) ? null : reader.GetValue(indexZIMAGEURLDATA) as byte[];
                    }
                    if (indexZTHUMBNAILURLDATA >= 0)
                    {
                        item._ZTHUMBNAILURLDATA = reader.IsDBNull(indexZTHUMBNAILURLDATA) ? null : reader.GetValue(indexZTHUMBNAILURLDATA) as byte[];
                    }
                    // The indexer overwrites an existing key instead of throwing as Add would, so
                    // a repeated Z_PK keeps the last row read. If every key came through as 0, for
                    // instance, the dictionary would end with one entry.
                    result[item._Z_PK] = item;
                }
            }
            // By this point the reader's using declaration has ended with the command's block, so
            // both are disposed.
            return result;
        }
    }
    
    #pragma warning restore 1591
}
