using System.Collections.Generic;
using WelteVio.Media;

namespace PhotoLibrary {
    /// <summary>
    /// The music library of a device: one item per record of the index, each filed into the
    /// section of its media type, and there into its albums, artists, genres and composers.
    /// </summary>
    public sealed class Library : TrackGroup {
        private Dictionary<TracksSectionType, TracksSection> sections = new Dictionary<TracksSectionType, TracksSection>();
        private List<TracksSectionType> excludedSectionTypes = new List<TracksSectionType>();

        /// <summary>
        /// Builds one MediaItem per record, at the record's path. With an id other than -1 only
        /// the record with that id is read. A record with no path is skipped, and a record whose
        /// reading throws is dropped so one bad row cannot stop the whole load.
        /// </summary>
        internal Library(string mediaPath, IRecordIndex index, int id) :
            base(mediaPath) {
            Dictionary<long, ITrackMetadata> records;
            if (id != -1) {
                records = new Dictionary<long, ITrackMetadata>();
                ITrackMetadata record = index.FindRecord(id);
                if (record != null) {
                    records.Add(id, record);
                }
            } else {
                records = index.GetRecords();
            }

            foreach (KeyValuePair<long, ITrackMetadata> entry in records) {
                try {
                    ITrackMetadata record = entry.Value;
                    string path = record.SortName();
                    if (path != null) {
                        this.AddTrack(new MediaItem(path, record));
                    }
                } catch { }
            }
        }

        /// <summary>
        /// Section types in which MediaItem.Create adds no items.
        /// </summary>
        public List<TracksSectionType> ExcludedSectionTypes {
            get { return excludedSectionTypes; }
        }

        /// <summary>
        /// Adds the track to the library and to the section of its media type, creating that
        /// section on first use.
        /// </summary>
        internal override void AddTrack(MediaItem track) {
            base.AddTrack(track);

            TracksSection section;
            if (!this.sections.TryGetValue(track.MediaType, out section)) {
                section = new TracksSection(track.MediaType);
                section.Parent = this;
                this.sections.Add(track.MediaType, section);
            }

            section.AddTrack(track);
        }

        /// <summary>
        /// False, with a null section, when no track of that type was added.
        /// </summary>
        public bool TryGetSection(TracksSectionType sectionType, out TracksSection section) {
            return this.sections.TryGetValue(sectionType, out section);
        }
    }
}
