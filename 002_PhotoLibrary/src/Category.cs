/*
 * Reads the whole category table into a dictionary of Category objects keyed by category_id. Load
 * is the only code that assigns the private fields, so instances are read-only once returned.
 */
using System.Data;
using System.Data.Common;
using System.Collections.Generic;

namespace PhotoLibrary {
sealed internal class Category {

    long categoryId;
    string categoryName;

    

        internal long CategoryId {
            get { return categoryId; }
        }
        internal string CategoryName {
            get { return categoryName; }
        }

    

    static internal Dictionary<long, Category> Load(
        SqliteDatabase2 database
        , DbConnection connection
        , DbTransaction transaction = null
    ) {


        Dictionary<long, Category> rows = new Dictionary<long, Category>();
        using (DbCommand cmd = database.CreateCommand("SELECT * FROM category", connection, transaction)) {
            using DbDataReader reader = cmd.ExecuteReader();

            int category_id_ordinal = reader.GetOrdinal("category_id");
            int category_ordinal = reader.GetOrdinal("category");


            while (reader.Read()) {
                Category row = new Category();


                if (category_id_ordinal >= 0) {
                    // Unboxing with (long) throws if category_id holds NULL or a non-integer
                    // value, so that column must be a non-null integer.
                    row.categoryId = (long)(reader.GetValue(category_id_ordinal));
                }

                if (category_ordinal >= 0) {
                    row.categoryName = reader.IsDBNull(category_ordinal) ? null : reader.GetValue(category_ordinal) as string;
                }

                // The indexer assignment, not Add, means a repeated category_id does not throw:
                // the row read last replaces earlier ones.
                rows[row.categoryId] = row;
            }
        }
        return rows;
    }
}
}
