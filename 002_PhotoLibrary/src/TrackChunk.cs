/*
 * Reads and writes one track record: a fixed binary header followed by a variable number of child
 * DataObject records. ReadHeader reads every field in a set order after the base header, then
 * ReadBody reads EntryCount children through DataChunk.ReadNext. On output, WriteBody serializes
 * the children into memory first so TotalLength can include their size, while WriteHeader writes
 * the same fields in the same order as ReadHeader and sets EntryCount from the child list. Padding
 * arrays, and fields with no public setter, keep whatever was read so they are written back
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PhotoLibrary
{
    /// <summary>
    /// Track descriptions.
    /// </summary>
    internal sealed class TrackChunk : DataChunk
    {
        /// <summary>
        /// The number of children in this object (MHODs).
        /// </summary>
        protected int EntryCount;

        protected int Id;

        /// <summary>
        /// Held in reading order; on the stream the four characters are stored reversed, so stream
        /// text "DCBA" becomes "ABCD" here.
        /// </summary>
        protected string FourCcText;

        /// <summary>
        /// Flag1, Flag2, Flag4 and Flag9 have no public setter, so their values only come from
        /// ReadHeader and a new track writes zero.
        /// </summary>
        private byte _flag1;
        private byte _flag2;
        private byte _flag3;
        private byte _flag4;

        protected DateTime Created;

        private uint _fileSize;
        private uint _lengthMs;
        private uint _trackNumber;
        private uint _trackCount;
        private uint _year;
        private uint _value6;
        /// <summary>
        /// Holds the rate after ReadHeader's right shift, not the raw stored word.
        /// </summary>
        private uint _sampleRate;

        /// <summary>
        /// Must be exactly 28 bytes when set, because WriteHeader writes the array as it is and a
        /// different length would shift every later field.
        /// </summary>
        protected byte[] Padding1;

        private uint _discNumber;
        private uint _discCount;
        private int _sampleCount;

        private DateTime _dateAdded;

        private uint _size;
        private long _rowId;

        private byte _rating;
        /// <summary>
        /// No property exposes this byte; it is kept from the read only so the rewrite reproduces
        /// it.
        /// </summary>
        private byte _unknownByte;
        private ushort _bitrate;
        private ushort _artworkFlag;

        protected byte[] Padding2;

        private byte _flag5;
        private byte _flag6;
        private byte _flag7;
        private byte _flag8;
        private long _position;
        private byte _flag9;
        private byte _flag10;

        protected byte[] Padding3;

        /// <summary>
        /// Keeps the raw integer even when _kind falls back to Unknown, so a value missing from
        /// TrackType still round-trips.
        /// </summary>
        private int _rawKind;
        private TrackType _kind;

        protected byte[] Padding4;

        private int _playCount;
        /// <summary>
        /// Like _unknownByte, this is kept only to be written back unchanged.
        /// </summary>
        private int _unknownInt;
        private int _skipCount;

        /// <summary>
        /// A newly built track writes 1; ReadHeader replaces it with the stored value.
        /// </summary>
        protected int Version = 1;

        /// <summary>
        /// The list of MHOD nodes.
        /// </summary>
        private List<DataObject> _childrenMhods = new List<DataObject>();

        /// <summary>
        /// The constructor.
        /// </summary>
        public TrackChunk()
        {
        }

        /// <summary>
        /// Gets the type of object this is when read so we can go into
        /// read tree-deep.
        /// </summary>
        public override string Tag
        {
            get { return "mhit"; }
        }

        public int TrackId
        {
            get { return Id; }
            set { Id = value; }
        }

        public string FourCc
        {
            get { return FourCcText; }
            set { FourCcText = value; }
        }

        protected byte Flag1
        {
            get { return _flag1; }
        }

        public byte Flag2
        {
            get { return _flag2; }
        }

        public byte Flag3
        {
            get { return _flag3; }
            set { _flag3 = value; }
        }

        public byte Flag4
        {
            get { return _flag4; }
        }

        public DateTime CreatedAt
        {
            get { return Created; }
            set { Created = value; }
        }

        public uint FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }

        public uint LengthMs
        {
            get { return _lengthMs; }
            set { _lengthMs = value; }
        }

        public uint TrackNumber
        {
            get { return _trackNumber; }
            set { _trackNumber = value; }
        }

        public uint TrackCount
        {
            get { return _trackCount; }
            set { _trackCount = value; }
        }

        public uint Year
        {
            get { return _year; }
            set { _year = value; }
        }

        public uint Value6
        {
            get { return _value6; }
            set { _value6 = value; }
        }

        public uint SampleRate
        {
            get { return _sampleRate; }
            set { _sampleRate = value; }
        }

        public uint DiscNumber
        {
            get { return _discNumber; }
            set { _discNumber = value; }
        }

        public uint DiscCount
        {
            get { return _discCount; }
            set { _discCount = value; }
        }

        /// <summary>
        /// SampleCount and Size are read-only and filled only by ReadHeader, so they are zero on a
        /// new track but are still written.
        /// </summary>
        public int SampleCount
        {
            get { return _sampleCount; }
        }

        public DateTime DateAdded
        {
            get { return _dateAdded; }
            set { _dateAdded = value; }
        }

        public uint Size
        {
            get { return _size; }
        }

        public long RowId
        {
            get { return _rowId; }
            set { _rowId = value; }
        }

        public byte Rating
        {
            get { return _rating; }
            set { _rating = value; }
        }

        public ushort Bitrate
        {
            get { return _bitrate; }
            set { _bitrate = value; }
        }

        public ushort ArtworkFlag
        {
            get { return _artworkFlag; }
            set { _artworkFlag = value; }
        }

        public byte Flag5
        {
            get { return _flag5; }
            set { _flag5 = value; }
        }

        public byte Flag6
        {
            get { return _flag6; }
            set { _flag6 = value; }
        }

        public byte Flag7
        {
            get { return _flag7; }
            set { _flag7 = value; }
        }

        public byte Flag8
        {
            get { return _flag8; }
            set { _flag8 = value; }
        }

        public long Position
        {
            get { return _position; }
            set { _position = value; }
        }

        public byte Flag9
        {
            get { return _flag9; }
        }

        public byte Flag10
        {
            get { return _flag10; }
            set { _flag10 = value; }
        }

        public TrackType Kind
        {
            get { return _kind; }
            set { _kind = value; }
        }

        public int PlayCount
        {
            get { return _playCount; }
            set { _playCount = value; }
        }

        public int SkipCount
        {
            get { return _skipCount; }
            set { _skipCount = value; }
        }

        /// <summary>
        /// Returns the live list, so adding or removing items changes what WriteBody writes and the
        /// EntryCount that WriteHeader records.
        /// </summary>
        public List<DataObject> Entries
        {
            get { return _childrenMhods; }
        }

        protected override void ReadBody(BinaryReader br)
        {
            // First, read the sub-data.
            base.ReadBody(br);

            // EntryCount must already be set by ReadHeader, which runs inside base.ReadBody before
            // this loop.
            for ( int i = 0; i < EntryCount; i++ )
            {
                DataObject mhod = DataChunk.ReadNext(br) as DataObject;
                // A record that is not a DataObject is still consumed from the stream but dropped,
                // so a rewrite writes a smaller EntryCount.
                if (mhod != null)
                {
                    _childrenMhods.Add(mhod);
                }
            }
        }

        protected override void ReadHeader(BinaryReader br)
        {
            base.ReadHeader(br);

            // Every read below must match the write order in WriteHeader exactly, since the layout
            // has no field markers.
            EntryCount = br.ReadInt32();
            Id = br.ReadInt32();
            Version = br.ReadInt32();

            // Reversed on read and again on write, so the text round-trips byte for byte.
            char[] fourCc = br.ReadChars(4);
            Array.Reverse(fourCc);
            FourCcText = new String(fourCc);

            _flag1 = br.ReadByte();
            _flag2 = br.ReadByte();
            _flag3 = br.ReadByte();
            _flag4 = br.ReadByte();

            uint created = br.ReadUInt32();
            // The stored value is an unsigned count of seconds from the fixed epoch built here;
            // WriteHeader converts back with the same epoch.
            Created = new DateTime(1904, 1, 1).AddSeconds(created);

            _fileSize = br.ReadUInt32();
            _lengthMs = br.ReadUInt32();
            _trackNumber = br.ReadUInt32();
            _trackCount = br.ReadUInt32();
            _year = br.ReadUInt32();
            _value6 = br.ReadUInt32();
            // The rate sits in the upper 16 bits of the word: a stored 0xAC440000 shifted right by
            // 16 gives 44100.
            _sampleRate = br.ReadUInt32() >> 16;

            Padding1 = br.ReadBytes(28);

            _discNumber = br.ReadUInt32();
            _discCount = br.ReadUInt32();
            _sampleCount = br.ReadInt32();

            uint added = br.ReadUInt32();
            _dateAdded = new DateTime(1904, 1, 1).AddSeconds(added);

            _size = br.ReadUInt32();
            _rowId = br.ReadInt64();

            _rating = br.ReadByte();
            _unknownByte = br.ReadByte();
            _bitrate = br.ReadUInt16();
            _artworkFlag = br.ReadUInt16();

            Padding2 = br.ReadBytes(38);

            _flag5 = br.ReadByte();
            _flag6 = br.ReadByte();
            _flag7 = br.ReadByte();
            _flag8 = br.ReadByte();
            _position = br.ReadInt64();
            _flag9 = br.ReadByte();
            _flag10 = br.ReadByte();

            Padding3 = br.ReadBytes(30);

            _rawKind = br.ReadInt32();
            // IsDefined only matches exact listed values, so a combination such as 3 (Audio plus
            // Video bits) becomes Unknown while _rawKind keeps 3.
            if (Enum.IsDefined(typeof(TrackType), _rawKind))
            {
                _kind = (TrackType) _rawKind;
            }
            else
            {
                _kind = TrackType.Unknown;
            }

            // Together with Padding1 to Padding3, these 76 bytes hold unparsed data that must be
            // preserved for the rewrite.
            Padding4 = br.ReadBytes(76);

            _playCount = br.ReadInt32();
            _unknownInt = br.ReadInt32();
            _skipCount = br.ReadInt32();
        }

        protected override void WriteBody(BinaryWriter bw)
        {
            using (BinaryWriter childWriter = new BinaryWriter(new MemoryStream()))
            {
                for (int i = 0; i < _childrenMhods.Count; i++)
                {
                    childWriter.Write(DataChunk.ToBytes(_childrenMhods[i]));
                }

                // When no header length was read, such as for a track built in code, 584 is used.
                if (HeaderLength <= 0) HeaderLength = 584;
                // Length covers the header plus all serialized children: with HeaderLength 584 and
                // two children of 30 bytes each, TotalLength is 644.
                TotalLength = (int) childWriter.BaseStream.Length + HeaderLength;

                // Write fixed data now.
                base.WriteBody(bw);

                bw.Write(((MemoryStream)childWriter.BaseStream).ToArray());
            }
        }

        protected override void WriteHeader(BinaryWriter bw)
        {
            base.WriteHeader(bw);

            // Setting the count from the list here keeps the header consistent with the children
            // WriteBody writes, even after Entries was edited.
            EntryCount = _childrenMhods.Count;

            if (FourCcText == null) FourCcText = "";
            // Forces exactly four characters: "mp3" becomes "mp3 ", and a longer text keeps only
            // its first four.
            FourCcText = FourCcText.PadRight(4).Substring(0, 4);
            char[] fourCcChars = FourCcText.ToCharArray();
            Array.Reverse(fourCcChars);

            uint created = (uint) (Created - new DateTime(1904, 1, 1)).TotalSeconds;

            // A track built in code has no padding arrays yet, so zero-filled arrays of the read
            // sizes are used.
            if ( Padding1 == null )
            {
                Padding1 = new byte[28];
            }

            uint added = (uint) (_dateAdded - new DateTime(1904, 1, 1)).TotalSeconds;

            if (Padding2 == null)
            {
                Padding2 = new byte[38];
            }

            if (Padding3 == null)
            {
                Padding3 = new byte[30];
            }

            // Unknown leaves _rawKind alone, so an unrecognized stored kind is written back as it
            // was read; any other kind replaces it.
            if (_kind != TrackType.Unknown)
            {
                _rawKind = (int) _kind;
            }

            if (Padding4 == null)
            {
                Padding4 = new byte[76];
            }

            // From here, 288 bytes follow the base header's own fields, in the same order
            // ReadHeader uses.
            bw.Write(EntryCount);
            bw.Write(Id);
            bw.Write(Version);
            bw.Write(fourCcChars);
            bw.Write(_flag1);
            bw.Write(_flag2);
            bw.Write(_flag3);
            bw.Write(_flag4);
            bw.Write(created);
            bw.Write(_fileSize);
            bw.Write(_lengthMs);
            bw.Write(_trackNumber);
            bw.Write(_trackCount);
            bw.Write(_year);
            bw.Write(_value6);
            // The inverse of the shift in ReadHeader; it is done in uint arithmetic, so rates
            // above 65535 lose their high bits.
            bw.Write(_sampleRate << 16);
            bw.Write(Padding1);
            bw.Write(_discNumber);
            bw.Write(_discCount);
            bw.Write(_sampleCount);
            bw.Write(added);
            bw.Write(_size);
            bw.Write(_rowId);

            bw.Write(_rating);
            bw.Write(_unknownByte);

            bw.Write(_bitrate);
            bw.Write(_artworkFlag);

            bw.Write(Padding2);

            bw.Write(_flag5);
            bw.Write(_flag6);
            bw.Write(_flag7);
            bw.Write(_flag8);
            bw.Write(_position);
            bw.Write(_flag9);
            bw.Write(_flag10);
            bw.Write(Padding3);
            bw.Write(_rawKind);
            bw.Write(Padding4);

            // Last 12 bytes

            bw.Write(_playCount);
            bw.Write(_unknownInt);
            bw.Write(_skipCount);
        }

        /// <summary>
        /// Values are compared as whole integers in ReadHeader; TVShowAndMusic (96) is MusicVideo
        /// (32) plus TVShow (64), but only listed values are recognized.
        /// </summary>
        public enum TrackType
        {
            Unknown = -1,
            AudioAndVideo=0,
            Audio=1,
            Video=2,
            Podcast=4,
            VideoPodcast=6,
            Audiobook=8,
            MusicVideo=32,
            TVShow=64,
            TVShowAndMusic=96,
            HomeVideos=4132,
            Ringtone=16384,
            EpubBook=4194304,
            PdfBook=8388608,
            ITunesUGroup=2097152,
            ITunesU=2097153,
            ITunesUVideo=2097154,
            VoiceMemo=1048577
        }
    }
}
