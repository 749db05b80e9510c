/*
 * Loads the genre table into Genre objects keyed by genre_id. Each object carries the name, a
 * grouping_key blob, a cloud status number and the pid of a representative item. Load fills all of
 * these, and the properties only read them back.
 */
using System.Data;
using System.Data.Common;
using System.Collections.Generic;

namespace PhotoLibrary {
sealed internal class Genre {

    long genreId;
    string genreName;
    byte[] groupingKey;
    long cloudStatus;
    long representativeItemPid;

    
        internal long GenreId {
            get { return genreId; }
        }
        internal string GenreName {
            get { return genreName; }
        }
        internal byte[] GroupingKey {
            get { return groupingKey; }
        }
        internal long CloudStatus {
            get { return cloudStatus; }
        }
        internal long RepresentativeItemPid {
            get { return representativeItemPid; }
        }

    

    static internal Dictionary<long, Genre> Load(
        SqliteDatabase2 database
        , DbConnection connection
        , DbTransaction transaction = null
    ) {


        Dictionary<long, Genre> rows = new Dictionary<long, Genre>();
        using (DbCommand cmd = database.CreateCommand("SELECT * FROM genre", connection, transaction)) {
            using DbDataReader reader = cmd.ExecuteReader();

            int genre_id_ordinal = reader.GetOrdinal("genre_id");
            int genre_ordinal = reader.GetOrdinal("genre");
            int grouping_key_ordinal = reader.GetOrdinal("grouping_key");
            int cloud_status_ordinal = reader.GetOrdinal("cloud_status");
            int representative_item_pid_ordinal = reader.GetOrdinal("representative_item_pid");


            while (reader.Read()) {
                Genre row = new Genre();


                if (genre_id_ordinal >= 0) {
                    row.genreId = (long)(reader.GetValue(genre_id_ordinal));
                }

                if (genre_ordinal >= 0) {
                    // The name tolerates NULL and non-string values, both of which become null.
                    row.genreName = reader.IsDBNull(genre_ordinal) ? null : reader.GetValue(genre_ordinal) as string;
                }

                if (grouping_key_ordinal >= 0) {
                    // The grouping key is kept as the raw blob. A NULL or non-blob value becomes
                    // null.
                    row.groupingKey = reader.IsDBNull(grouping_key_ordinal) ? null : reader.GetValue(grouping_key_ordinal) as byte[];
                }

                if (cloud_status_ordinal >= 0) {
                    // cloud_status and representative_item_pid are unboxed with casts, unlike the
                    // name and grouping key. They must hold non-null integers or the load throws.
                    row.cloudStatus = (long)(reader.GetValue(cloud_status_ordinal));
                }

                if (representative_item_pid_ordinal >= 0) {
                    row.representativeItemPid = (long)(reader.GetValue(representative_item_pid_ordinal));
                }

                // Keyed by genreId. If the genre_id column is skipped, every row keys to 0 and
                // only the last survives; a duplicate genre_id also keeps only the last row.
                rows[row.genreId] = row;
            }
        }
        return rows;
    }
}
}
