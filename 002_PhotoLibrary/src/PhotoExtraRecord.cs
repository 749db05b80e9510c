/*
 * Loads the PhotoExtras table into read-only records keyed by their own primary key. Each record
 * carries nullable foreign key, identifier and sequence integers plus an untyped value. A single
 * loop reads the result set row by row, converts each named column into its field, and then stores
 * the record in the dictionary, so the whole table is held in memory after one pass.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace PhotoLibrary
{
  internal sealed class PhotoExtraRecord
  {
    private long primaryKey;
    /// <summary>
    /// This field is nullable, like the other integer columns here, so a NULL cell is kept as null
    /// rather than 0.
    /// </summary>
    private long? foreignKey;
    private long? identifier;
    private long? sequence;
    private object value;

    internal long PrimaryKey
    {
      get
      {
        return this.primaryKey;
      }
    }

    internal long? ForeignKey
    {
      get
      {
        return this.foreignKey;
      }
    }

    internal long? Identifier
    {
      get
      {
        return this.identifier;
      }
    }

    internal long? Sequence
    {
      get
      {
        return this.sequence;
      }
    }

    internal object Value
    {
      get
      {
        return this.value;
      }
    }

    internal static Dictionary<long, PhotoExtraRecord> LoadPhotoExtras(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
    {
      Dictionary<long, PhotoExtraRecord> dictionary = new Dictionary<long, PhotoExtraRecord>();
      using (DbCommand command = database.CreateCommand("SELECT * FROM PhotoExtras", connection, transaction))
      {
        using DbDataReader dbDataReader = command.ExecuteReader();
        int primaryKeyOrdinal = dbDataReader.GetOrdinal("primaryKey");
        int foreignKeyOrdinal = dbDataReader.GetOrdinal("foreignKey");
        int identifierOrdinal = dbDataReader.GetOrdinal("identifier");
        int sequenceOrdinal = dbDataReader.GetOrdinal("sequence");
        int valueOrdinal = dbDataReader.GetOrdinal("value");
        while (dbDataReader.Read())
        {
          PhotoExtraRecord dataSimple = new PhotoExtraRecord();
          if (primaryKeyOrdinal >= 0)
          {
            dataSimple.primaryKey = (long) dbDataReader.GetValue(primaryKeyOrdinal);
          }
          if (foreignKeyOrdinal >= 0)
          {
            // simpleView is just another reference to the same record, so assigning through it
            // fills dataSimple.
            PhotoExtraRecord simpleView = dataSimple;
            long? fieldValue;
            if (!dbDataReader.IsDBNull(foreignKeyOrdinal))
            {
              // The as cast succeeds only on a boxed long. A cell read back as another type, such
              // as a double 3.0, becomes null just like a NULL cell, with no exception.
              fieldValue = dbDataReader.GetValue(foreignKeyOrdinal) as long?;
            }
            else
            {
              // new long?() is null, so a NULL foreign key stays distinct from a key of 0.
              fieldValue = new long?();
            }
            simpleView.foreignKey = fieldValue;
          }
          if (identifierOrdinal >= 0)
          {
            PhotoExtraRecord simpleView = dataSimple;
            long? fieldValue;
            if (!dbDataReader.IsDBNull(identifierOrdinal))
            {
              fieldValue = dbDataReader.GetValue(identifierOrdinal) as long?;
            }
            else
            {
              fieldValue = new long?();
            }
            simpleView.identifier = fieldValue;
          }
          if (sequenceOrdinal >= 0)
          {
            PhotoExtraRecord simpleView = dataSimple;
            long? fieldValue;
            if (!dbDataReader.IsDBNull(sequenceOrdinal))
            {
              fieldValue = dbDataReader.GetValue(sequenceOrdinal) as long?;
            }
            else
            {
              fieldValue = new long?();
            }
            simpleView.sequence = fieldValue;
          }
          if (valueOrdinal >= 0)
            dataSimple.value = dbDataReader.IsDBNull(valueOrdinal) ? null : dbDataReader.GetValue(valueOrdinal);
          // Records are keyed by primaryKey, not foreignKey, so several extras that share one
          // foreign key each keep their own entry. A duplicate primaryKey overwrites the earlier
          // row.
          dictionary[dataSimple.primaryKey] = dataSimple;
        }
      }
      return dictionary;
    }
  }
}
