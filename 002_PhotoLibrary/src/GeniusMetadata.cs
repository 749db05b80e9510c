/*
 * Loads genius_metadata into GeniusMetadata objects keyed by genius_id. Load fills each field from
 * its column, and the properties only expose them. Only genius_id is required to be a non-null
 * integer; the three numeric columns are nullable, and data stays raw bytes.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;

namespace PhotoLibrary {
sealed internal class GeniusMetadata {

    long geniusId;
    /// <summary>
    /// These nullable fields start as null, so a column skipped by its ordinal guard looks the same
    /// as a SQL NULL.
    /// </summary>
    long? revisionLevel;
    long? version;
    long? checksum;
    byte[] data;

    
        internal long GeniusId {
            get { return geniusId; }
        }
        internal long? RevisionLevel {
            get { return revisionLevel; }
        }
        internal long? Version {
            get { return version; }
        }
        internal long? Checksum {
            get { return checksum; }
        }
        internal byte[] Data {
            get { return data; }
        }

    

    static internal Dictionary<long, GeniusMetadata> Load(
        SqliteDatabase2 database
        , DbConnection connection
        , DbTransaction transaction = null
    ) {


        Dictionary<long, GeniusMetadata> rows = new Dictionary<long, GeniusMetadata>();
        using (DbCommand cmd = database.CreateCommand("SELECT * FROM genius_metadata", connection, transaction)) {
            using DbDataReader reader = cmd.ExecuteReader();

            int genius_id_ordinal = reader.GetOrdinal("genius_id");
            int revision_level_ordinal = reader.GetOrdinal("revision_level");
            int version_ordinal = reader.GetOrdinal("version");
            int checksum_ordinal = reader.GetOrdinal("checksum");
            int data_ordinal = reader.GetOrdinal("data");


            while (reader.Read()) {
                GeniusMetadata row = new GeniusMetadata();


                if (genius_id_ordinal >= 0) {
                    // Unboxing throws on a NULL or non-integer genius_id, which aborts the whole
                    // load.
                    row.geniusId = (long)(reader.GetValue(genius_id_ordinal));
                }

                if (revision_level_ordinal >= 0) {
                    // The as long? conversion yields a value only when the reader returns a boxed
                    // long. Any other type, such as a double, becomes null, so null here can mean
                    // SQL NULL or a differently typed value.
                    row.revisionLevel = reader.IsDBNull(revision_level_ordinal) ? null : reader.GetValue(revision_level_ordinal) as long? ;
                }

                if (version_ordinal >= 0) {
                    row.version = reader.IsDBNull(version_ordinal) ? null : reader.GetValue(version_ordinal) as long? ;
                }

                if (checksum_ordinal >= 0) {
                    row.checksum = reader.IsDBNull(checksum_ordinal) ? null : reader.GetValue(checksum_ordinal) as long? ;
                }

                if (data_ordinal >= 0) {
                    row.data = reader.IsDBNull(data_ordinal) ? null : reader.GetValue(data_ordinal) as byte[];
                }

                // A duplicate genius_id keeps only the last row read, because the indexer
                // overwrites rather than adds.
                rows[row.geniusId] = row;
            }
        }
        return rows;
    }
}
}
