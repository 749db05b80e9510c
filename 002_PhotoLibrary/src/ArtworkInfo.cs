/*
 * Loads every row of the artwork_info table into memory as read-only ArtworkInfo objects, one per
 * row, in the order the reader returns them. LoadArtworkInfos is the only code that sets the
 * fields, and the properties just expose them. The caller owns the connection and the optional
 * transaction, which go unchanged into the command created by the SqliteDatabase2 instance.
 * Columns are matched by name, so their order in the table does not matter.
 */
namespace PhotoLibrary {
    using System.Runtime.CompilerServices;
    using System.Collections.Generic;
    using System;
    
    
    /// <summary>
    /// The properties have no setters and the fields are private, so an instance made with the
    /// public constructor keeps its defaults: null for the string, 0 for the longs and null for the
    /// nullable longs.
    /// </summary>
    internal sealed class ArtworkInfo {
        
        private string cacheId;
        
        private long formatId;
        
        /// <summary>
        /// Length and Offset are nullable so that a NULL column reads back as null, unlike the
        /// plain long fields, which have no NULL case.
        /// </summary>
        private System.Nullable<long> length;
        
        private System.Nullable<long> offset;
        
        private long extraLength;
        
        private long subRectWidth;
        
        private long subRectHeight;
        
        private long subRectOriginX;
        
        private long subRectOriginY;
        
        public ArtworkInfo() {
        }
        
        internal string CacheId {
            get {
                return this.cacheId;
            }
        }
        
        internal long FormatId {
            get {
                return this.formatId;
            }
        }
        
        internal System.Nullable<long> Length {
            get {
                return this.length;
            }
        }
        
        internal System.Nullable<long> Offset {
            get {
                return this.offset;
            }
        }
        
        internal long ExtraLength {
            get {
                return this.extraLength;
            }
        }
        
        internal long SubRectWidth {
            get {
                return this.subRectWidth;
            }
        }
        
        internal long SubRectHeight {
            get {
                return this.subRectHeight;
            }
        }
        
        internal long SubRectOriginX {
            get {
                return this.subRectOriginX;
            }
        }
        
        internal long SubRectOriginY {
            get {
                return this.subRectOriginY;
            }
        }
        
        /// <summary>
        /// Returns a new list even when the table is empty, because with no rows the loop never
        /// runs. The transaction defaults to null and is passed through as given.
        /// </summary>
        internal static System.Collections.Generic.List<ArtworkInfo> LoadArtworkInfos(SqliteDatabase2 database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Collections.Generic.List<ArtworkInfo> result = new System.Collections.Generic.List<ArtworkInfo>();
            using (System.Data.Common.DbCommand command = database.CreateCommand("SELECT * FROM artwork_info", connection, transaction)) {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                // Ordinals are looked up once before the loop, so each row is read by index rather
                // than by a name lookup per row.
                int cacheIdOrdinal = reader.GetOrdinal("cache_id");
                int formatIdOrdinal = reader.GetOrdinal("format_id");
                int lengthOrdinal = reader.GetOrdinal("length");
                int offsetOrdinal = reader.GetOrdinal("offset");
                int extraLengthOrdinal = reader.GetOrdinal("extra_length");
                int subRectWidthOrdinal = reader.GetOrdinal("sub_rect_width");
                int subRectHeightOrdinal = reader.GetOrdinal("sub_rect_height");
                int subRectOriginXOrdinal = reader.GetOrdinal("sub_rect_origin_x");
                int subRectOriginYOrdinal = reader.GetOrdinal("sub_rect_origin_y");
                while (reader.Read()) {
                    ArtworkInfo item = new ArtworkInfo();
                    // Each field is set only when its ordinal is non-negative; otherwise it keeps
                    // its default value.
                    if ((cacheIdOrdinal >= 0)) {
                        item.cacheId = (reader.IsDBNull(cacheIdOrdinal) ? null : reader.GetValue(cacheIdOrdinal) as string);
                    }
                    if ((formatIdOrdinal >= 0)) {
                        // Direct unboxing needs the value to be a boxed long, so a NULL column
                        // (DBNull) or a value boxed as another type throws InvalidCastException
                        // here, as in the other non-nullable fields below.
                        item.formatId = ((long)(reader.GetValue(formatIdOrdinal)));
                    }
                    if ((lengthOrdinal >= 0)) {
                        // The as long? conversion yields null for a NULL column and also for a
                        // value not boxed as long, so a mismatched type reads as missing rather
                        // than failing.
                        item.length = (reader.IsDBNull(lengthOrdinal) ? null : reader.GetValue(lengthOrdinal) as long?);
                    }
                    if ((offsetOrdinal >= 0)) {
                        item.offset = (reader.IsDBNull(offsetOrdinal) ? null : reader.GetValue(offsetOrdinal) as long?);
                    }
                    if ((extraLengthOrdinal >= 0)) {
                        item.extraLength = ((long)(reader.GetValue(extraLengthOrdinal)));
                    }
                    if ((subRectWidthOrdinal >= 0)) {
                        item.subRectWidth = ((long)(reader.GetValue(subRectWidthOrdinal)));
                    }
                    if ((subRectHeightOrdinal >= 0)) {
                        item.subRectHeight = ((long)(reader.GetValue(subRectHeightOrdinal)));
                    }
                    if ((subRectOriginXOrdinal >= 0)) {
                        item.subRectOriginX = ((long)(reader.GetValue(subRectOriginXOrdinal)));
                    }
                    if ((subRectOriginYOrdinal >= 0)) {
                        item.subRectOriginY = ((long)(reader.GetValue(subRectOriginYOrdinal)));
                    }
                    result.Add(item);
                }
            }
            return result;
        }
    }
}
