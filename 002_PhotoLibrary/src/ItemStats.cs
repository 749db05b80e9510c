/*
 * Loads item_stats into ItemStats objects keyed by item_pid. Each object holds play and skip
 * counts and dates, a bookmark position, rating, hidden flag and download state. Load creates each
 * object and sets its private fields column by column; the properties only expose the result. Most
 * columns are nullable, but item_pid and is_downloading are unboxed directly and must be non-null
 * integers.
 */
using System.Data;
using System.Data.Common;
using System.Collections.Generic;

namespace PhotoLibrary {
sealed internal class ItemStats {

    long itemPid;
    /// <summary>
    /// These nullable fields start at 0 rather than null. A column skipped by its ordinal guard
    /// leaves 0, while a SQL NULL in a present column stores null. For example, a NULL user_rating
    /// reads as null, but a skipped user_rating column reads as 0.
    /// </summary>
    long? hasBeenPlayed = 0;
    long? datePlayed = 0;
    long? playCountUser = 0;
    long? playCountRecent = 0;
    long? dateSkipped = 0;
    long? skipCountUser = 0;
    long? skipCountRecent = 0;
    /// <summary>
    /// Unlike its neighbours, bookmarkTimeMs has no initialiser, so a skipped column leaves it
    /// null.
    /// </summary>
    double? bookmarkTimeMs;
    long? userRating = 0;
    long? hidden = 0;
    /// <summary>
    /// A plain long: there is no null case, and reading it requires a non-null integer column.
    /// </summary>
    long isDownloading;
    string downloadIdentifier;

    
        internal long ItemPid {
            get { return itemPid; }
        }
        internal long? HasBeenPlayed {
            get { return hasBeenPlayed; }
        }
        internal long? DatePlayed {
            get { return datePlayed; }
        }
        internal long? PlayCountUser {
            get { return playCountUser; }
        }
        internal long? PlayCountRecent {
            get { return playCountRecent; }
        }
        internal long? DateSkipped {
            get { return dateSkipped; }
        }
        internal long? SkipCountUser {
            get { return skipCountUser; }
        }
        internal long? SkipCountRecent {
            get { return skipCountRecent; }
        }
        internal double? BookmarkTimeMs {
            get { return bookmarkTimeMs; }
        }
        internal long? UserRating {
            get { return userRating; }
        }
        internal long? Hidden {
            get { return hidden; }
        }
        internal long IsDownloading {
            get { return isDownloading; }
        }
        internal string DownloadIdentifier {
            get { return downloadIdentifier; }
        }

    

    static internal Dictionary<long, ItemStats> Load(
        SqliteDatabase2 database
        , DbConnection connection
        , DbTransaction transaction = null
    ) {


        Dictionary<long, ItemStats> rows = new Dictionary<long, ItemStats>();
        using (DbCommand cmd = database.CreateCommand("SELECT * FROM item_stats", connection, transaction)) {
            using DbDataReader reader = cmd.ExecuteReader();

            int item_pid_ordinal = reader.GetOrdinal("item_pid");
            int has_been_played_ordinal = reader.GetOrdinal("has_been_played");
            // The local names differ from the column strings; for example,
            // date_last_played_ordinal looks up "date_played". The string literal is what is
            // matched.
            int date_last_played_ordinal = reader.GetOrdinal("date_played");
            int user_play_count_ordinal = reader.GetOrdinal("play_count_user");
            int recent_play_count_ordinal = reader.GetOrdinal("play_count_recent");
            int date_last_skipped_ordinal = reader.GetOrdinal("date_skipped");
            int user_skip_count_ordinal = reader.GetOrdinal("skip_count_user");
            int recent_skip_count_ordinal = reader.GetOrdinal("skip_count_recent");
            int bookmark_position_ordinal = reader.GetOrdinal("bookmark_time_ms");
            int user_rating_ordinal = reader.GetOrdinal("user_rating");
            int hidden_ordinal = reader.GetOrdinal("hidden");
            int is_downloading_ordinal = reader.GetOrdinal("is_downloading");
            int download_identifier_ordinal = reader.GetOrdinal("download_identifier");


            while (reader.Read()) {
                ItemStats row = new ItemStats();


                if (item_pid_ordinal >= 0) {
                    row.itemPid = (long)(reader.GetValue(item_pid_ordinal));
                }

                if (has_been_played_ordinal >= 0) {
                    // as long? succeeds only for a boxed long. A value of any other type becomes
                    // null, the same as SQL NULL.
                    row.hasBeenPlayed = reader.IsDBNull(has_been_played_ordinal) ? null : reader.GetValue(has_been_played_ordinal) as long? ;
                }

                if (date_last_played_ordinal >= 0) {
                    row.datePlayed = reader.IsDBNull(date_last_played_ordinal) ? null : reader.GetValue(date_last_played_ordinal) as long? ;
                }

                if (user_play_count_ordinal >= 0) {
                    row.playCountUser = reader.IsDBNull(user_play_count_ordinal) ? null : reader.GetValue(user_play_count_ordinal) as long? ;
                }

                if (recent_play_count_ordinal >= 0) {
                    row.playCountRecent = reader.IsDBNull(recent_play_count_ordinal) ? null : reader.GetValue(recent_play_count_ordinal) as long? ;
                }

                if (date_last_skipped_ordinal >= 0) {
                    row.dateSkipped = reader.IsDBNull(date_last_skipped_ordinal) ? null : reader.GetValue(date_last_skipped_ordinal) as long? ;
                }

                if (user_skip_count_ordinal >= 0) {
                    row.skipCountUser = reader.IsDBNull(user_skip_count_ordinal) ? null : reader.GetValue(user_skip_count_ordinal) as long? ;
                }

                if (recent_skip_count_ordinal >= 0) {
                    row.skipCountRecent = reader.IsDBNull(recent_skip_count_ordinal) ? null : reader.GetValue(recent_skip_count_ordinal) as long? ;
                }

                if (bookmark_position_ordinal >= 0) {
                    // as double? performs no numeric conversion, so if the reader returns a boxed
                    // long for bookmark_time_ms the result is null rather than the number.
                    row.bookmarkTimeMs = reader.IsDBNull(bookmark_position_ordinal) ? null : reader.GetValue(bookmark_position_ordinal) as double? ;
                }

                if (user_rating_ordinal >= 0) {
                    row.userRating = reader.IsDBNull(user_rating_ordinal) ? null : reader.GetValue(user_rating_ordinal) as long? ;
                }

                if (hidden_ordinal >= 0) {
                    row.hidden = reader.IsDBNull(hidden_ordinal) ? null : reader.GetValue(hidden_ordinal) as long? ;
                }

                if (is_downloading_ordinal >= 0) {
                    // A NULL or non-integer is_downloading makes this cast throw.
                    row.isDownloading = (long)(reader.GetValue(is_downloading_ordinal));
                }

                if (download_identifier_ordinal >= 0) {
                    // Both SQL NULL and a non-string value become null.
                    row.downloadIdentifier = reader.IsDBNull(download_identifier_ordinal) ? null : reader.GetValue(download_identifier_ordinal) as string;
                }

                // A repeated item_pid keeps the last row. If item_pid is skipped, all rows share
                // key 0.
                rows[row.itemPid] = row;
            }
        }
        return rows;
    }
}
}
