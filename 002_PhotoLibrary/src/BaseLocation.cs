/*
 * Reads the base_location table into a dictionary of BaseLocation objects keyed by
 * base_location_id, so callers can look up an id to get its path. The loader is the only code that
 * writes the fields, and the properties expose them read-only.
 */
namespace PhotoLibrary {
    using System.Runtime.CompilerServices;
    using System.Collections.Generic;
    
    
    internal sealed class BaseLocation {
        
        private long baseLocationId;
        
        private string path;
        
        public BaseLocation() {
        }
        
        internal long BaseLocationId {
            get {
                return this.baseLocationId;
            }
        }
        
        internal string Path {
            get {
                return this.path;
            }
        }
        
        internal static System.Collections.Generic.Dictionary<long, BaseLocation> LoadBaseLocations(SqliteDatabase2 database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Collections.Generic.Dictionary<long, BaseLocation> result = new System.Collections.Generic.Dictionary<long, BaseLocation>();
            using (System.Data.Common.DbCommand command = database.CreateCommand("SELECT * FROM base_location", connection, transaction)) {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                int baseLocationIdOrdinal = reader.GetOrdinal("base_location_id");
                int pathOrdinal = reader.GetOrdinal("path");
                while (reader.Read()) {
                    BaseLocation item = new BaseLocation();
                    if ((baseLocationIdOrdinal >= 0)) {
                        item.baseLocationId = ((long)(reader.GetValue(baseLocationIdOrdinal)));
                    }
                    if ((pathOrdinal >= 0)) {
                        item.path = (reader.IsDBNull(pathOrdinal) ? null : reader.GetValue(pathOrdinal) as string);
                    }
                    // The key is the id just read, and indexer assignment means a repeated id
                    // replaces the earlier entry instead of throwing as Add would. For example,
                    // rows (1, a) and (1, b) leave one entry, with 1 mapped to b.
                    result[item.baseLocationId] = item;
                }
            }
            return result;
        }
    }
}
