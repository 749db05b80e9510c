namespace PhotoLibrary
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using WelteVio.Media;

    /// <summary>
    /// Root of the device's music database (mhbd). The data sets follow the header; in an
    /// iTunesCDB they are zlib-compressed (CompressedChunk). The tracks of the Tracks set are the
    /// records of the index, keyed by the row id that TrackChunk keeps in RowId.
    /// </summary>
    internal class DatabaseHeader2 : DataChunk, IRecordIndex
    {
        // The hash sits at offset 88 of the header and covers the whole file as written, taken
        // with these 20 bytes zeroed.
        private const int HashOffset = 88;
        private const int HashLength = 20;

        private byte[] unknown1;
        private int childCount;
        private ulong databaseId;
        private byte[] unknown2;
        private byte[] hash;
        private List<DataSetChunk> childBlocks = new List<DataSetChunk>();

        public override string Tag { get { return "mhbd"; } }

        public List<DataSetChunk> ChildBlocks { get { return childBlocks; } }

        /// <summary>
        /// Returns null when the first four characters are not "mhbd". A compressed database is
        /// read as a CompressedChunk, whose data sets are inflated first.
        /// </summary>
        public static DatabaseHeader2 Read(BinaryReader reader, bool compressed)
        {
            DatabaseHeader2 header;
            if (!TextHelper.CharsEqual(reader.ReadChars(4), "mhbd"))
            {
                header = null;
            }
            else
            {
                header = compressed ? new CompressedChunk() : new DatabaseHeader2();
                header.ReadBody(reader);
            }
            return header;
        }

        /// <summary>
        /// The master playlist, the first playlist of the Playlists set, which lists every track;
        /// null when there is none.
        /// </summary>
        public PlaylistChunk FindAlbumBlock()
        {
            DataSetChunk block = childBlocks.Find(delegate(DataSetChunk p) { return p.BlockType == DataSetChunk.ListBlockType.Playlists; });
            PlaylistListChunk playlists = block == null ? null : block.Content as PlaylistListChunk;
            if (playlists == null || playlists.Entries.Count == 0)
                return null;

            return playlists.Entries[0];
        }

        /// <summary>
        /// Writes the database with its hash: hashGenerator(key, file) over the file as written
        /// with a zeroed hash field. Its result fills the 20-byte field, zero-filled or cut. With
        /// no key the field stays zero and fileKeyError is set; the database is written either way.
        /// </summary>
        public void WriteWithHash(BinaryWriter writer, byte[] key, Common.Core.Func<byte[], byte[], byte[]> hashGenerator, out bool fileKeyError)
        {
            hash = new byte[HashLength];
            byte[] data = DataChunk.ToBytes(this);

            fileKeyError = key == null || key.Length == 0;
            if (!fileKeyError)
            {
                byte[] result = hashGenerator(key, data);
                Array.Copy(result, hash, Math.Min(result.Length, HashLength));
                Array.Copy(hash, 0, data, HashOffset, HashLength);
            }

            writer.Write(data);
        }

        protected override void ReadBody(BinaryReader reader)
        {
            base.ReadBody(reader);
            ReadChildren(reader);
        }

        /// <summary>
        /// Reads the data sets that the header counts; a child of another type is read and dropped.
        /// </summary>
        protected virtual void ReadChildren(BinaryReader reader)
        {
            for (int i = 0; i < childCount; i++)
            {
                DataSetChunk block = DataChunk.ReadNext(reader) as DataSetChunk;
                if (block != null)
                    childBlocks.Add(block);
            }
        }

        protected virtual void WriteChildren(BinaryWriter writer)
        {
            for (int i = 0; i < childBlocks.Count; i++)
                writer.Write(DataChunk.ToBytes(childBlocks[i]));
        }

        protected override void ReadHeader(BinaryReader reader)
        {
            base.ReadHeader(reader);

            unknown1 = reader.ReadBytes(8);
            childCount = reader.ReadInt32();
            databaseId = reader.ReadUInt64();
            unknown2 = reader.ReadBytes(HashOffset - 32);
            hash = reader.ReadBytes(HashLength);
        }

        protected override void WriteBody(BinaryWriter writer)
        {
            // The children are written first, compressed or not, because TotalLength in the
            // header must include their size.
            using (BinaryWriter childWriter = new BinaryWriter(new MemoryStream()))
            {
                WriteChildren(childWriter);

                this.TotalLength = (int)childWriter.BaseStream.Length + this.HeaderLength;

                base.WriteBody(writer);
                writer.Write(((MemoryStream)childWriter.BaseStream).ToArray());
            }
        }

        protected override void WriteHeader(BinaryWriter writer)
        {
            base.WriteHeader(writer);

            childCount = childBlocks.Count;

            writer.Write(unknown1);
            writer.Write(childCount);
            writer.Write(databaseId);
            writer.Write(unknown2);
            writer.Write(hash);
        }

        private ItemListing FindTracks()
        {
            DataSetChunk block = childBlocks.Find(delegate(DataSetChunk p) { return p.BlockType == DataSetChunk.ListBlockType.Tracks; });
            return block == null ? null : block.Content as ItemListing;
        }

        #region IRecordIndex Members

        public Dictionary<long, ITrackMetadata> GetRecords()
        {
            Dictionary<long, ITrackMetadata> records = new Dictionary<long, ITrackMetadata>();
            ItemListing tracks = FindTracks();
            if (tracks != null)
            {
                for (int i = 0; i < tracks.Entries.Count; i++)
                    records[tracks.Entries[i].RowId] = new TrackRecord(tracks.Entries[i]);
            }

            return records;
        }

        /// <summary>
        /// The record reads the track itself, so it shows later edits to that track.
        /// </summary>
        public ITrackMetadata FindRecord(long id)
        {
            ItemListing tracks = FindTracks();
            TrackChunk track = tracks == null ? null : tracks.Entries.Find(delegate(TrackChunk p) { return p.RowId == id; });
            return track == null ? null : new TrackRecord(track);
        }

        public bool ContainsRecord(long id)
        {
            return FindRecord(id) != null;
        }

        /// <summary>
        /// The database id.
        /// </summary>
        public long DatabaseId
        {
            get { return (long)databaseId; }
        }

        /// <summary>
        /// The id of the master playlist, the primary container; -1 when there is none.
        /// </summary>
        public long PrimaryContainerId
        {
            get
            {
                PlaylistChunk master = FindAlbumBlock();
                return master == null ? -1 : (long)master.PersistentId;
            }
        }

        /// <summary>
        /// Always -1: the track records carry no artwork cache id.
        /// </summary>
        public long MaxArtworkCacheId
        {
            get { return -1; }
        }

        public DatabaseHeader2 Snapshot()
        {
            return this;
        }

        #endregion

        /// <summary>
        /// One mhit and its mhods, returned under the same method names as MediaLibrary's records
        /// (FileSize = row id, Artist = sort title, Duration = file size, ...), so that the two
        /// sources merge field by field.
        /// </summary>
        private sealed class TrackRecord : ITrackMetadata
        {
            private TrackChunk track;

            public TrackRecord(TrackChunk track)
            {
                this.track = track;
            }

            private string GetText(DataObject.DataObjectType type)
            {
                DataObject item = track.Entries.Find(delegate(DataObject p) { return p.Type == type; });
                StringValue value = item == null ? null : item.Value as StringValue;
                return value == null ? null : value.Text;
            }

            #region ITrackMetadata Members

            public TrackInfo GetDetails()
            {
                return new TrackInfo
                {
                    FileSize = track.FileSize,
                    FilePath = SortName(),
                    PlayCount = track.PlayCount,
                    SkipCount = track.SkipCount,
                    LengthMs = track.LengthMs,
                    BitRate = track.Bitrate,
                    SampleRate = track.SampleRate,
                    TrackNumber = track.TrackNumber,
                    DiscNumber = track.DiscNumber,
                    Year = track.Year,
                    Rating = track.Rating
                };
            }

            public long FileSize()
            {
                return track.RowId;
            }

            /// <summary>
            /// The path from the location, which is kept as ":Music:F01:a.mp3": without the
            /// leading colon and with slashes, "Music/F01/a.mp3". Null without a location.
            /// </summary>
            public string SortName()
            {
                string location = GetText(DataObject.DataObjectType.Location);
                if (location == null)
                    return null;

                if (location.StartsWith(":"))
                    location = location.Substring(1);
                return location.Replace(':', '/');
            }

            public string Title()
            {
                return GetText(DataObject.DataObjectType.Title);
            }

            public string Artist()
            {
                return GetText(DataObject.DataObjectType.TitleSort);
            }

            public string Album()
            {
                return GetText(DataObject.DataObjectType.Album);
            }

            public string Genre()
            {
                return GetText(DataObject.DataObjectType.AlbumSort);
            }

            public string Composer()
            {
                return GetText(DataObject.DataObjectType.Artist);
            }

            public string Comment()
            {
                return GetText(DataObject.DataObjectType.ArtistSort);
            }

            /// <summary>
            /// As in MediaLibrary, compilations report no album artist.
            /// </summary>
            public string Kind()
            {
                return IsProtected() ? null : GetText(DataObject.DataObjectType.AlbumArtist);
            }

            public string Location()
            {
                return IsProtected() ? null : GetText(DataObject.DataObjectType.AlbumArtistSort);
            }

            public string Description()
            {
                return GetText(DataObject.DataObjectType.Genre);
            }

            public string Grouping()
            {
                return GetText(DataObject.DataObjectType.Composer);
            }

            public string Lyrics()
            {
                return GetText(DataObject.DataObjectType.ComposerSort);
            }

            public int Rating()
            {
                return (int)track.Year;
            }

            /// <summary>
            /// Flag3, which AddTrackToLibrary fills from MediaItem.IsVideo, the item's
            /// compilation flag.
            /// </summary>
            public bool IsProtected()
            {
                return track.Flag3 != 0;
            }

            public TracksSectionType MediaKind()
            {
                switch (track.Kind)
                {
                    case TrackChunk.TrackType.Audio:
                        return TracksSectionType.Audio;
                    case TrackChunk.TrackType.Video:
                        return TracksSectionType.Video;
                    case TrackChunk.TrackType.HomeVideos:
                        return TracksSectionType.HomeVideos;
                    case TrackChunk.TrackType.AudioAndVideo:
                    case TrackChunk.TrackType.MusicVideo:
                        return TracksSectionType.AudioAndVideo;
                    case TrackChunk.TrackType.Podcast:
                        return TracksSectionType.Podcast;
                    case TrackChunk.TrackType.VideoPodcast:
                        return TracksSectionType.VideoPodcast;
                    case TrackChunk.TrackType.TVShow:
                        return TracksSectionType.TVShow;
                    case TrackChunk.TrackType.PdfBook:
                    case TrackChunk.TrackType.EpubBook:
                        return TracksSectionType.Book;
                    case TrackChunk.TrackType.Audiobook:
                        return TracksSectionType.Audiobook;
                    case TrackChunk.TrackType.Ringtone:
                        return TracksSectionType.Ringtone;
                    case TrackChunk.TrackType.ITunesU:
                    case TrackChunk.TrackType.ITunesUVideo:
                        return TracksSectionType.ItunesU;
                    case TrackChunk.TrackType.VoiceMemo:
                        return TracksSectionType.VoiceMemo;
                    default:
                        return TracksSectionType.Unknown;
                }
            }

            public long Duration()
            {
                return track.FileSize;
            }

            public DateTime DateAdded()
            {
                return track.DateAdded;
            }

            #endregion
        }
    }
}
