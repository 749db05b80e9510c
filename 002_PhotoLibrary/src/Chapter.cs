/*
 * Loads the chapter table into Chapter objects keyed by item_pid. Each row keeps its chapter_data
 * blob as an opaque byte array, and the properties only expose what Load assigned.
 */
using System.Data;
using System.Data.Common;
using System.Collections.Generic;

namespace PhotoLibrary {
sealed internal class Chapter {

    long itemPid;
    byte[] chapterData;

    
        internal long ItemPid {
            get { return itemPid; }
        }
        internal byte[] ChapterData {
            get { return chapterData; }
        }

    

    static internal Dictionary<long, Chapter> Load(
        SqliteDatabase2 database
        , DbConnection connection
        , DbTransaction transaction = null
    ) {


        Dictionary<long, Chapter> rows = new Dictionary<long, Chapter>();
        using (DbCommand cmd = database.CreateCommand("SELECT * FROM chapter", connection, transaction)) {
            using DbDataReader reader = cmd.ExecuteReader();

            int item_pid_ordinal = reader.GetOrdinal("item_pid");
            int chapter_data_ordinal = reader.GetOrdinal("chapter_data");


            while (reader.Read()) {
                Chapter row = new Chapter();


                if (item_pid_ordinal >= 0) {
                    // A NULL or non-integer item_pid makes this unboxing cast throw and ends the
                    // load.
                    row.itemPid = (long)(reader.GetValue(item_pid_ordinal));
                }

                if (chapter_data_ordinal >= 0) {
                    // The as byte[] conversion gives null both for SQL NULL and for a value that
                    // is not a blob, rather than throwing.
                    row.chapterData = reader.IsDBNull(chapter_data_ordinal) ? null : reader.GetValue(chapter_data_ordinal) as byte[];
                }

                // A repeated item_pid overwrites the earlier entry instead of raising an error.
                rows[row.itemPid] = row;
            }
        }
        return rows;
    }
}
}
