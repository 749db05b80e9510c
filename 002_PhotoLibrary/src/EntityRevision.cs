/*
 * Loads entity_revision into EntityRevision objects keyed by the revision column rather than by
 * entity_pid. Several revisions of the same entity therefore remain separate entries.
 */
using System.Data;
using System.Data.Common;
using System.Collections.Generic;

namespace PhotoLibrary {
sealed internal class EntityRevision {

    long revision;
    long entityPid;
    long deleted;
    long entityClass;

    

        internal long Revision {
            get { return revision; }
        }
        internal long EntityPid {
            get { return entityPid; }
        }
        internal long Deleted {
            get { return deleted; }
        }
        internal long EntityClass {
            get { return entityClass; }
        }

    

    static internal Dictionary<long, EntityRevision> Load(
        SqliteDatabase2 database
        , DbConnection connection
        , DbTransaction transaction = null
    ) {


        Dictionary<long, EntityRevision> rows = new Dictionary<long, EntityRevision>();
        using (DbCommand cmd = database.CreateCommand("SELECT * FROM entity_revision", connection, transaction)) {
            using DbDataReader reader = cmd.ExecuteReader();

            int revision_ordinal = reader.GetOrdinal("revision");
            int entity_pid_ordinal = reader.GetOrdinal("entity_pid");
            int deleted_ordinal = reader.GetOrdinal("deleted");
            int class_ordinal = reader.GetOrdinal("class");


            while (reader.Read()) {
                EntityRevision row = new EntityRevision();


                if (revision_ordinal >= 0) {
                    // revision, entity_pid, deleted and class are all unboxed directly. A NULL in
                    // any of them throws instead of yielding a default.
                    row.revision = (long)(reader.GetValue(revision_ordinal));
                }

                if (entity_pid_ordinal >= 0) {
                    row.entityPid = (long)(reader.GetValue(entity_pid_ordinal));
                }

                if (deleted_ordinal >= 0) {
                    row.deleted = (long)(reader.GetValue(deleted_ordinal));
                }

                if (class_ordinal >= 0) {
                    row.entityClass = (long)(reader.GetValue(class_ordinal));
                }

                // Keying on revision means two rows with the same revision collapse to the last
                // one read. Rows sharing an entity_pid are all kept.
                rows[row.revision] = row;
            }
        }
        return rows;
    }
}
}
