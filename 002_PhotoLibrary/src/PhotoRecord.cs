/*
 * Loads the Photo table into a dictionary of read-only records keyed by primary key, one record
 * per row. Each record holds title, directory and filename, width and height, rating, flag,
 * thumbnail index, orientation, type, capture time, duration and modification time, all nullable
 * except the key. Column ordinals are resolved by name before the loop. Each row is then converted
 * field by field with the same NULL-to-null pattern and stored by key.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace PhotoLibrary
{
  internal sealed class PhotoRecord
  {
    /// <summary>
    /// This is the only non-nullable field. It stays 0 when its ordinal is negative, which makes
    /// every row collide on key 0.
    /// </summary>
    private long primaryKey;
    private long? type;
    private string title;
    /// <summary>
    /// Capture time is stored as a raw double, and nothing here converts it to a DateTime.
    /// </summary>
    private double? captureTime;
    private long? width;
    private long? height;
    private long? userRating;
    private long? flagged;
    private long? thumbnailIndex;
    private long? orientation;
    private string directory;
    private string filename;
    private double? duration;
    private double? recordModDate;

    internal long PrimaryKey
    {
      get
      {
        return this.primaryKey;
      }
    }

    internal long? Type
    {
      get
      {
        return this.type;
      }
    }

    internal string Title
    {
      get
      {
        return this.title;
      }
    }

    internal double? CaptureTime
    {
      get
      {
        return this.captureTime;
      }
    }

    internal long? Width
    {
      get
      {
        return this.width;
      }
    }

    internal long? Height
    {
      get
      {
        return this.height;
      }
    }

    internal long? UserRating
    {
      get
      {
        return this.userRating;
      }
    }

    internal long? Flagged
    {
      get
      {
        return this.flagged;
      }
    }

    internal long? ThumbnailIndex
    {
      get
      {
        return this.thumbnailIndex;
      }
    }

    internal long? Orientation
    {
      get
      {
        return this.orientation;
      }
    }

    internal string Directory
    {
      get
      {
        return this.directory;
      }
    }

    internal string Filename
    {
      get
      {
        return this.filename;
      }
    }

    internal double? Duration
    {
      get
      {
        return this.duration;
      }
    }

    internal double? RecordModDate
    {
      get
      {
        return this.recordModDate;
      }
    }

    /// <summary>
    /// The caller's connection and optional transaction are both passed to database.CreateCommand,
    /// so this read runs inside whatever transaction the caller supplies. Each call builds a fresh
    /// dictionary.
    /// </summary>
    internal static Dictionary<long, PhotoRecord> LoadPhotos(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
    {
      Dictionary<long, PhotoRecord> dictionary = new Dictionary<long, PhotoRecord>();
      using (DbCommand command = database.CreateCommand("SELECT * FROM Photo", connection, transaction))
      {
        using DbDataReader dbDataReader = command.ExecuteReader();
        int primaryKeyOrdinal = dbDataReader.GetOrdinal("primaryKey");
        int typeOrdinal = dbDataReader.GetOrdinal("type");
        int titleOrdinal = dbDataReader.GetOrdinal("title");
        int captureTimeOrdinal = dbDataReader.GetOrdinal("captureTime");
        int widthOrdinal = dbDataReader.GetOrdinal("width");
        int heightOrdinal = dbDataReader.GetOrdinal("height");
        int userRatingOrdinal = dbDataReader.GetOrdinal("userRating");
        int flaggedOrdinal = dbDataReader.GetOrdinal("flagged");
        int thumbnailIndexOrdinal = dbDataReader.GetOrdinal("thumbnailIndex");
        int orientationOrdinal = dbDataReader.GetOrdinal("orientation");
        int directoryOrdinal = dbDataReader.GetOrdinal("directory");
        int filenameOrdinal = dbDataReader.GetOrdinal("filename");
        int durationOrdinal = dbDataReader.GetOrdinal("duration");
        int recordModDateOrdinal = dbDataReader.GetOrdinal("recordModDate");
        while (dbDataReader.Read())
        {
          PhotoRecord dataSimple = new PhotoRecord();
          // Each field is set only when its ordinal is non-negative. Otherwise it keeps its
          // default: null for the nullable fields and 0 for the key.
          if (primaryKeyOrdinal >= 0)
          {
            // This unboxing cast throws InvalidCastException on a NULL key or one not returned as
            // a long, and the exception ends the load without returning a partial dictionary.
            dataSimple.primaryKey = (long) dbDataReader.GetValue(primaryKeyOrdinal);
          }
          if (typeOrdinal >= 0)
          {
            PhotoRecord simpleView = dataSimple;
            long? fieldValue;
            if (!dbDataReader.IsDBNull(typeOrdinal))
            {
              // A non-long boxed value yields null through as, so a type stored as text reads back
              // the same as a missing type.
              fieldValue = dbDataReader.GetValue(typeOrdinal) as long?;
            }
            else
            {
              fieldValue = new long?();
            }
            simpleView.type = fieldValue;
          }
          if (titleOrdinal >= 0)
            dataSimple.title = dbDataReader.IsDBNull(titleOrdinal) ? null : dbDataReader.GetValue(titleOrdinal) as string;
          if (captureTimeOrdinal >= 0)
          {
            PhotoRecord simpleView = dataSimple;
            double? fieldValue;
            if (!dbDataReader.IsDBNull(captureTimeOrdinal))
            {
              // as double? accepts only a boxed double. A capture time that the reader returns as
              // a long, say 0 stored as INTEGER, becomes null rather than 0.0.
              fieldValue = dbDataReader.GetValue(captureTimeOrdinal) as double?;
            }
            else
            {
              fieldValue = new double?();
            }
            simpleView.captureTime = fieldValue;
          }
          if (widthOrdinal >= 0)
          {
            PhotoRecord simpleView = dataSimple;
            long? fieldValue;
            if (!dbDataReader.IsDBNull(widthOrdinal))
            {
              fieldValue = dbDataReader.GetValue(widthOrdinal) as long?;
            }
            else
            {
              fieldValue = new long?();
            }
            simpleView.width = fieldValue;
          }
          if (heightOrdinal >= 0)
          {
            PhotoRecord simpleView = dataSimple;
            long? fieldValue;
            if (!dbDataReader.IsDBNull(heightOrdinal))
            {
              fieldValue = dbDataReader.GetValue(heightOrdinal) as long?;
            }
            else
            {
              fieldValue = new long?();
            }
            simpleView.height = fieldValue;
          }
          if (userRatingOrdinal >= 0)
          {
            PhotoRecord simpleView = dataSimple;
            long? fieldValue;
            if (!dbDataReader.IsDBNull(userRatingOrdinal))
            {
              fieldValue = dbDataReader.GetValue(userRatingOrdinal) as long?;
            }
            else
            {
              fieldValue = new long?();
            }
            simpleView.userRating = fieldValue;
          }
          if (flaggedOrdinal >= 0)
          {
            PhotoRecord simpleView = dataSimple;
            long? fieldValue;
            if (!dbDataReader.IsDBNull(flaggedOrdinal))
            {
              fieldValue = dbDataReader.GetValue(flaggedOrdinal) as long?;
            }
            else
            {
              fieldValue = new long?();
            }
            // Flagged stays an integer rather than a bool, so any value the reader returns as a
            // long is stored unchanged, not just 0 or 1.
            simpleView.flagged = fieldValue;
          }
          if (thumbnailIndexOrdinal >= 0)
          {
            PhotoRecord simpleView = dataSimple;
            long? fieldValue;
            if (!dbDataReader.IsDBNull(thumbnailIndexOrdinal))
            {
              fieldValue = dbDataReader.GetValue(thumbnailIndexOrdinal) as long?;
            }
            else
            {
              fieldValue = new long?();
            }
            simpleView.thumbnailIndex = fieldValue;
          }
          if (orientationOrdinal >= 0)
          {
            PhotoRecord simpleView = dataSimple;
            long? fieldValue;
            if (!dbDataReader.IsDBNull(orientationOrdinal))
            {
              fieldValue = dbDataReader.GetValue(orientationOrdinal) as long?;
            }
            else
            {
              fieldValue = new long?();
            }
            simpleView.orientation = fieldValue;
          }
          if (directoryOrdinal >= 0)
            dataSimple.directory = dbDataReader.IsDBNull(directoryOrdinal) ? null : dbDataReader.GetValue(directoryOrdinal) as string;
          if (filenameOrdinal >= 0)
            dataSimple.filename = dbDataReader.IsDBNull(filenameOrdinal) ? null : dbDataReader.GetValue(filenameOrdinal) as string;
          if (durationOrdinal >= 0)
          {
            PhotoRecord simpleView = dataSimple;
            double? fieldValue;
            if (!dbDataReader.IsDBNull(durationOrdinal))
            {
              fieldValue = dbDataReader.GetValue(durationOrdinal) as double?;
            }
            else
            {
              fieldValue = new double?();
            }
            simpleView.duration = fieldValue;
          }
          if (recordModDateOrdinal >= 0)
          {
            PhotoRecord simpleView = dataSimple;
            double? fieldValue;
            if (!dbDataReader.IsDBNull(recordModDateOrdinal))
            {
              // Unlike the other columns, recordModDate is read through GetDouble, whose double
              // result can never be null. A non-double cell is therefore either converted by the
              // provider or throws, and is never silently turned into null the way the as casts
              // do.
              fieldValue = new double?(dbDataReader.GetDouble(recordModDateOrdinal));
            }
            else
            {
              fieldValue = new double?();
            }
            simpleView.recordModDate = fieldValue;
          }
          // A duplicate primary key replaces the earlier record, and an empty table returns an
          // empty dictionary.
          dictionary[dataSimple.primaryKey] = dataSimple;
        }
      }
      return dictionary;
    }
  }
}
