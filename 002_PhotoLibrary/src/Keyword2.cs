namespace PhotoLibrary
{
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Runtime.CompilerServices;


    /// <summary>
    /// Holds one row of ZKEYWORD. Z_ENT, Z_OPT and ZTITLE are nullable, so NULL stays distinct from
    /// zero or empty text.
    /// </summary>
    internal sealed class Keyword2
    {
        private long primaryKey;
        private long? entityId;
        private long? optimisticLockVersion;
        private string title;

        internal long PrimaryKey
        {
            get
            {
                return this.primaryKey;
            }
        }

        internal long? EntityId
        {
            get
            {
                return this.entityId;
            }
        }

        internal long? OptimisticLockVersion
        {
            get
            {
                return this.optimisticLockVersion;
            }
        }

        internal string Title
        {
            get
            {
                return this.title;
            }
        }

        /// <summary>
        /// Reads every row of ZKEYWORD into a dictionary keyed by Z_PK. An empty table gives an
        /// empty dictionary. Column positions are found by name once, and a negative position
        /// leaves that field at its default.
        /// </summary>
        internal static Dictionary<long, Keyword2> LoadKeywords(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
        {
            Dictionary<long, Keyword2> selectResult = new Dictionary<long, Keyword2>();
            using (DbCommand command = database.CreateCommand("SELECT * FROM ZKEYWORD" , connection, transaction))
            {
                using DbDataReader reader = command.ExecuteReader();
                int ordinal = reader.GetOrdinal("Z_PK");
                int num2 = reader.GetOrdinal("Z_ENT");
                int num3 = reader.GetOrdinal("Z_OPT");
                int num4 = reader.GetOrdinal("ZTITLE");
                while (reader.Read())
                {
                    Keyword2 item = new Keyword2();
                    if (ordinal >= 0)
                    {
                        // A NULL or non-Int64 key throws InvalidCastException here and stops the
                        // whole load.
                        item.primaryKey = (long) reader.GetValue(ordinal);
                    }
                    if (num2 >= 0)
                    {
                        item.entityId = reader.IsDBNull(num2) ? null : (reader.GetValue(num2) as long?);
                    }
                    if (num3 >= 0)
                    {
                        item.optimisticLockVersion = reader.IsDBNull(num3) ? null : (reader.GetValue(num3) as long?);
                    }
                    if (num4 >= 0)
                    {
                        // A title stored as anything other than text becomes null.
                        item.title = reader.IsDBNull(num4) ? null : (reader.GetValue(num4) as string);
                    }
                    // A later row with the same key replaces the earlier one.
                    selectResult[item.primaryKey] = item;
                }
            }
            return selectResult;
        }
    }
}
