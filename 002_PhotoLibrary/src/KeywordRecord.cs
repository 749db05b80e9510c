/*
 * Loads the Keyword table into a dictionary of read-only records, one per row, each holding its
 * key and an optional title.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace PhotoLibrary
{
  internal sealed class KeywordRecord
  {
    private long primaryKey;
    private string title;

    internal long PrimaryKey
    {
      get
      {
        return this.primaryKey;
      }
    }

    internal string Title
    {
      get
      {
        return this.title;
      }
    }

    internal static Dictionary<long, KeywordRecord> LoadKeywords(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
    {
      Dictionary<long, KeywordRecord> dictionary = new Dictionary<long, KeywordRecord>();
      using (DbCommand command = database.CreateCommand("SELECT * FROM Keyword", connection, transaction))
      {
        using DbDataReader dbDataReader = command.ExecuteReader();
        // The query uses SELECT *, so columns are found by name and their order in the table does
        // not matter.
        int primaryKeyOrdinal = dbDataReader.GetOrdinal("primaryKey");
        int titleOrdinal = dbDataReader.GetOrdinal("title");
        while (dbDataReader.Read())
        {
          KeywordRecord dataSimple = new KeywordRecord();
          // If the key ordinal is negative, the key stays 0, so every row lands on dictionary key
          // 0 and only the last row survives.
          if (primaryKeyOrdinal >= 0)
          {
            dataSimple.primaryKey = (long) dbDataReader.GetValue(primaryKeyOrdinal);
          }
          if (titleOrdinal >= 0)
            dataSimple.title = dbDataReader.IsDBNull(titleOrdinal) ? null : dbDataReader.GetValue(titleOrdinal) as string;
          dictionary[dataSimple.primaryKey] = dataSimple;
        }
      }
      return dictionary;
    }
  }
}
