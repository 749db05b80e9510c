/*
 * Loads every row of container_seed as a ContainerSeed, in reader order, pairing a container_pid
 * with an item_pid and an optional seed_order. The returned list can hold several rows for one
 * container, and nothing here groups or sorts them. The fields are written only by
 * LoadContainerSeeds.
 */
namespace PhotoLibrary {
    using System.Runtime.CompilerServices;
    using System.Collections.Generic;
    using System;
    
    
    internal sealed class ContainerSeed {
        
        private long containerPid;
        
        private long itemPid;
        
        /// <summary>
        /// Starts at 0 rather than null, so it reads 0 when the seed_order column is not read. A
        /// row whose column holds NULL still yields null, not 0.
        /// </summary>
        private System.Nullable<long> seedOrder = new System.Nullable<long>(0L);
        
        public ContainerSeed() {
        }
        
        internal long ContainerPid {
            get {
                return this.containerPid;
            }
        }
        
        internal long ItemPid {
            get {
                return this.itemPid;
            }
        }
        
        internal System.Nullable<long> SeedOrder {
            get {
                return this.seedOrder;
            }
        }
        
        internal static System.Collections.Generic.List<ContainerSeed> LoadContainerSeeds(SqliteDatabase2 database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Collections.Generic.List<ContainerSeed> result = new System.Collections.Generic.List<ContainerSeed>();
            using (System.Data.Common.DbCommand command = database.CreateCommand("SELECT * FROM container_seed", connection, transaction)) {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                int containerPidOrdinal = reader.GetOrdinal("container_pid");
                int itemPidOrdinal = reader.GetOrdinal("item_pid");
                int seedOrderOrdinal = reader.GetOrdinal("seed_order");
                while (reader.Read()) {
                    ContainerSeed item = new ContainerSeed();
                    if ((containerPidOrdinal >= 0)) {
                        // Both ids are unboxed directly, so a NULL in either column throws
                        // InvalidCastException instead of producing an entry.
                        item.containerPid = ((long)(reader.GetValue(containerPidOrdinal)));
                    }
                    if ((itemPidOrdinal >= 0)) {
                        item.itemPid = ((long)(reader.GetValue(itemPidOrdinal)));
                    }
                    if ((seedOrderOrdinal >= 0)) {
                        item.seedOrder = (reader.IsDBNull(seedOrderOrdinal) ? null : reader.GetValue(seedOrderOrdinal) as long?);
                    }
                    result.Add(item);
                }
            }
            return result;
        }
    }
}
