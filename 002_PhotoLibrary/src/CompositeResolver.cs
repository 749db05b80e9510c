using System;
using System.Collections.Generic;

namespace PhotoLibrary
{
    /// <summary>
    /// Several record indexes read as one. The sources are asked in array order, the device
    /// database first, and every record becomes a MetadataNode over the sources that hold its id,
    /// so each field takes the first source's value that is set.
    /// </summary>
    internal sealed class CompositeResolver : IRecordIndex
    {
        private IRecordIndex[] sources;

        internal CompositeResolver(IRecordIndex[] sources)
        {
            this.sources = sources;
        }

        #region IRecordIndex Members

        public Dictionary<long, ITrackMetadata> GetRecords()
        {
            // Ids keep the order in which they were first met, so the first source's records come
            // first.
            Dictionary<long, List<ITrackMetadata>> found = new Dictionary<long, List<ITrackMetadata>>();
            for (int i = 0; i < sources.Length; i++)
            {
                foreach (KeyValuePair<long, ITrackMetadata> pair in sources[i].GetRecords())
                {
                    List<ITrackMetadata> records;
                    if (!found.TryGetValue(pair.Key, out records))
                    {
                        records = new List<ITrackMetadata>();
                        found.Add(pair.Key, records);
                    }
                    records.Add(pair.Value);
                }
            }

            Dictionary<long, ITrackMetadata> results = new Dictionary<long, ITrackMetadata>();
            foreach (KeyValuePair<long, List<ITrackMetadata>> pair in found)
            {
                results[pair.Key] = new MetadataNode(pair.Key, pair.Value.ToArray());
            }

            return results;
        }

        /// <summary>
        /// Null when no source holds the id.
        /// </summary>
        public ITrackMetadata FindRecord(long id)
        {
            List<ITrackMetadata> records = new List<ITrackMetadata>();
            for (int i = 0; i < sources.Length; i++)
            {
                ITrackMetadata record = sources[i].FindRecord(id);
                if (record != null)
                {
                    records.Add(record);
                }
            }

            if (records.Count == 0)
            {
                return null;
            }

            return new MetadataNode(id, records.ToArray());
        }

        public Boolean ContainsRecord(long id)
        {
            for (int i = 0; i < sources.Length; i++)
            {
                if (sources[i].ContainsRecord(id))
                {
                    return true;
                }
            }

            return false;
        }

        // The ids and the count come from the first source that reports one; -1 means none.

        public long DatabaseId
        {
            get { return FirstReported(source => source.DatabaseId); }
        }

        public long PrimaryContainerId
        {
            get { return FirstReported(source => source.PrimaryContainerId); }
        }

        public long MaxArtworkCacheId
        {
            get { return FirstReported(source => source.MaxArtworkCacheId); }
        }

        private long FirstReported(Func<IRecordIndex, long> read)
        {
            for (int i = 0; i < sources.Length; i++)
            {
                long value = read(sources[i]);
                if (value != -1)
                {
                    return value;
                }
            }

            return -1;
        }

        /// <summary>
        /// The first source's database, so that the edit helpers change the device database.
        /// </summary>
        public DatabaseHeader2 Snapshot()
        {
            for (int i = 0; i < sources.Length; i++)
            {
                DatabaseHeader2 snapshot = sources[i].Snapshot();
                if (snapshot != null)
                {
                    return snapshot;
                }
            }

            return null;
        }

        #endregion
    }
}
