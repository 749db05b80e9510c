/*
 * Loads container_items into ContainerItem objects keyed by container_pid. Each container holds a
 * single item_pid_data blob, kept as unparsed bytes.
 */
using System.Data;
using System.Data.Common;
using System.Collections.Generic;

namespace PhotoLibrary {
sealed internal class ContainerItem {

    long containerPid;
    byte[] itemPidData;

    
        internal long ContainerPid {
            get { return containerPid; }
        }
        internal byte[] ItemPidData {
            get { return itemPidData; }
        }

    

    static internal Dictionary<long, ContainerItem> Load(
        SqliteDatabase2 database
        , DbConnection connection
        , DbTransaction transaction = null
    ) {


        Dictionary<long, ContainerItem> rows = new Dictionary<long, ContainerItem>();
        using (DbCommand cmd = database.CreateCommand("SELECT * FROM container_items", connection, transaction)) {
            using DbDataReader reader = cmd.ExecuteReader();

            int container_pid_ordinal = reader.GetOrdinal("container_pid");
            int item_pid_data_ordinal = reader.GetOrdinal("item_pid_data");


            while (reader.Read()) {
                ContainerItem row = new ContainerItem();


                if (container_pid_ordinal >= 0) {
                    row.containerPid = (long)(reader.GetValue(container_pid_ordinal));
                }

                if (item_pid_data_ordinal >= 0) {
                    row.itemPidData = reader.IsDBNull(item_pid_data_ordinal) ? null : reader.GetValue(item_pid_data_ordinal) as byte[];
                }

                // Keys come from containerPid, which stays 0 when the ordinal guard skips its
                // column. In that case every row lands on key 0 and only the last one read
                // survives. A duplicate container_pid likewise keeps only the last row.
                rows[row.containerPid] = row;
            }
        }
        return rows;
    }
}
}
