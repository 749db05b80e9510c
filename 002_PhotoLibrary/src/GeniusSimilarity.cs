/*
 * Loads genius_similarities into GeniusSimilarity objects keyed by genius_id. Each entry keeps its
 * data column as unparsed bytes.
 */
using System.Data;
using System.Data.Common;
using System.Collections.Generic;

namespace PhotoLibrary {
sealed internal class GeniusSimilarity {

    long geniusId;
    byte[] data;

    
        internal long GeniusId {
            get { return geniusId; }
        }
        internal byte[] Data {
            get { return data; }
        }

    

    static internal Dictionary<long, GeniusSimilarity> Load(
        SqliteDatabase2 database
        , DbConnection connection
        , DbTransaction transaction = null
    ) {


        Dictionary<long, GeniusSimilarity> rows = new Dictionary<long, GeniusSimilarity>();
        using (DbCommand cmd = database.CreateCommand("SELECT * FROM genius_similarities", connection, transaction)) {
            using DbDataReader reader = cmd.ExecuteReader();

            int genius_id_ordinal = reader.GetOrdinal("genius_id");
            int data_ordinal = reader.GetOrdinal("data");


            while (reader.Read()) {
                GeniusSimilarity row = new GeniusSimilarity();


                if (genius_id_ordinal >= 0) {
                    // Unboxing throws if genius_id is NULL or not an integer.
                    row.geniusId = (long)(reader.GetValue(genius_id_ordinal));
                }

                if (data_ordinal >= 0) {
                    // Gives null for SQL NULL and for any value that is not a byte array.
                    row.data = reader.IsDBNull(data_ordinal) ? null : reader.GetValue(data_ordinal) as byte[];
                }

                // When genius_id repeats, the later row replaces the earlier one.
                rows[row.geniusId] = row;
            }
        }
        return rows;
    }
}
}
