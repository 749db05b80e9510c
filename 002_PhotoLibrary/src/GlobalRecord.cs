/*
 * Reads every row of the Globals table into read-only records keyed by primary key, pairing each
 * key with a string identifier and an untyped value. The static loader is the only code that
 * assigns the fields.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace PhotoLibrary
{
  internal sealed class GlobalRecord
  {
    private long primaryKey;
    private string identifier;
    /// <summary>
    /// Holds whatever object the reader returned for the cell, so its runtime type follows the
    /// stored value.
    /// </summary>
    private object value;

    internal long PrimaryKey
    {
      get
      {
        return this.primaryKey;
      }
    }

    internal string Identifier
    {
      get
      {
        return this.identifier;
      }
    }

    internal object Value
    {
      get
      {
        return this.value;
      }
    }

    internal static Dictionary<long, GlobalRecord> LoadGlobals(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
    {
      Dictionary<long, GlobalRecord> dictionary = new Dictionary<long, GlobalRecord>();
      using (DbCommand command = database.CreateCommand("SELECT * FROM Globals", connection, transaction))
      {
        using DbDataReader dbDataReader = command.ExecuteReader();
        int primaryKeyOrdinal = dbDataReader.GetOrdinal("primaryKey");
        int identifierOrdinal = dbDataReader.GetOrdinal("identifier");
        int valueOrdinal = dbDataReader.GetOrdinal("value");
        while (dbDataReader.Read())
        {
          GlobalRecord dataSimple = new GlobalRecord();
          if (primaryKeyOrdinal >= 0)
          {
            // This is an unboxing cast, so a NULL or non-long key throws InvalidCastException and
            // aborts the whole load.
            dataSimple.primaryKey = (long) dbDataReader.GetValue(primaryKeyOrdinal);
          }
          if (identifierOrdinal >= 0)
            dataSimple.identifier = dbDataReader.IsDBNull(identifierOrdinal) ? null : dbDataReader.GetValue(identifierOrdinal) as string;
          if (valueOrdinal >= 0)
            dataSimple.value = dbDataReader.IsDBNull(valueOrdinal) ? null : dbDataReader.GetValue(valueOrdinal);
          // The indexer assignment means a repeated key keeps the last row read, and an empty
          // table returns an empty dictionary.
          dictionary[dataSimple.primaryKey] = dataSimple;
        }
      }
      return dictionary;
    }
  }
}
