/*
 * Loads the sort_map table into a list of SortMapEntry objects, each holding a name, an optional
 * order number, an optional section number and a binary sort key. Every column is read as
 * nullable, so each NULL becomes null rather than an exception. Instances get their values only
 * from LoadSortMap, and the properties expose them read-only.
 */
namespace PhotoLibrary {
    using System.Runtime.CompilerServices;
    using System.Collections.Generic;
    using System;
    
    
    internal sealed class SortMapEntry {
        
        private string name;
        
        private System.Nullable<long> nameOrder;
        
        private System.Nullable<long> nameSection;
        
        private byte[] sortKey;
        
        public SortMapEntry() {
        }
        
        internal string Name {
            get {
                return this.name;
            }
        }
        
        internal System.Nullable<long> NameOrder {
            get {
                return this.nameOrder;
            }
        }
        
        internal System.Nullable<long> NameSection {
            get {
                return this.nameSection;
            }
        }
        
        /// <summary>
        /// Returns the same array instance that the field holds, so a caller that changes its bytes
        /// changes what every other holder of this entry sees.
        /// </summary>
        internal byte[] SortKey {
            get {
                return this.sortKey;
            }
        }
        
        internal static System.Collections.Generic.List<SortMapEntry> LoadSortMap(SqliteDatabase2 database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Collections.Generic.List<SortMapEntry> result = new System.Collections.Generic.List<SortMapEntry>();
            using (System.Data.Common.DbCommand command = database.CreateCommand("SELECT * FROM sort_map", connection, transaction)) {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                int nameOrdinal = reader.GetOrdinal("name");
                int nameOrderOrdinal = reader.GetOrdinal("name_order");
                int nameSectionOrdinal = reader.GetOrdinal("name_section");
                int sortKeyOrdinal = reader.GetOrdinal("sort_key");
                while (reader.Read()) {
                    SortMapEntry item = new SortMapEntry();
                    if ((nameOrdinal >= 0)) {
                        item.name = (reader.IsDBNull(nameOrdinal) ? null : reader.GetValue(nameOrdinal) as string);
                    }
                    if ((nameOrderOrdinal >= 0)) {
                        // A value not boxed as long gives null through as, the same as a NULL
                        // column, so NameOrder and NameSection cannot tell the two cases apart.
                        item.nameOrder = (reader.IsDBNull(nameOrderOrdinal) ? null : reader.GetValue(nameOrderOrdinal) as long?);
                    }
                    if ((nameSectionOrdinal >= 0)) {
                        item.nameSection = (reader.IsDBNull(nameSectionOrdinal) ? null : reader.GetValue(nameSectionOrdinal) as long?);
                    }
                    if ((sortKeyOrdinal >= 0)) {
                        // The sort key is kept as the byte[] the reader returns, and a value of
                        // another type, such as a string, becomes null.
                        item.sortKey = (reader.IsDBNull(sortKeyOrdinal) ? null : reader.GetValue(sortKeyOrdinal) as byte[]);
                    }
                    result.Add(item);
                }
            }
            return result;
        }
    }
}
