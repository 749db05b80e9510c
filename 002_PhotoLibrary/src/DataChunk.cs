/*
 * Reads and writes a tree of tagged binary chunks. Each chunk starts with a four-character tag, a
 * header length and a total length; ReadNext picks the chunk class from the tag, and that class
 * parses its own header fields and then its children, recursively. Header bytes a class does not
 * parse are kept as Payload and written back, zero-padded or cut to the header length, so they
 * survive a round trip. Writers first serialize their children into memory with ToBytes to learn
 * their size, then set TotalLength and emit the header followed by the child bytes. One subclass
 * passes its children through deflate, and the list-holder chunk keeps content of types it does
 * not parse as raw bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.WinInterop.Compression.Zip.Compression.Streams;
using Common.WinInterop.Helpers;

namespace PhotoLibrary
{
    #region BaseClasses

    internal abstract class DataChunk
    {
        /// <summary>
        /// Stream position of the chunk's first tag byte. ReadPayload and WritePayload subtract it
        /// from the current position to learn how much of the header has already been handled.
        /// </summary>
        protected long StartOffset;
        /// <summary>
        /// Length of the header, counting the tag and both length fields; TotalLength also counts
        /// the child chunks or content that follow the header.
        /// </summary>
        protected int HeaderLength;
        protected int TotalLength;
        /// <summary>
        /// The rest of the header after the parsed fields. For example, a PlaylistChunk with a
        /// 184-byte header parses 83 bytes, which leaves a 101-byte Payload.
        /// </summary>
        protected byte[] Payload;

        public abstract string Tag { get; }

        protected virtual void ReadBody(BinaryReader reader)
        {
            // ReadNext has already consumed the tag, so the chunk starts four bytes before the
            // current position.
            StartOffset = reader.BaseStream.Position - 4;
            ReadHeader(reader);
            ReadPayload(reader);
        }

        /// <summary>
        /// Overrides call this first and then read their own fields, so the layout is always tag,
        /// header length, total length, then subclass fields.
        /// </summary>
        protected virtual void ReadHeader(BinaryReader reader)
        {
            HeaderLength = reader.ReadInt32();
            TotalLength = reader.ReadInt32();
        }

        protected void ReadPayload(BinaryReader reader)
        {
            // Example: with only the base fields read, 12 bytes are consumed, so a HeaderLength of
            // 96 yields an 84-byte Payload.
            long bytesRead = reader.BaseStream.Position - StartOffset;
            Payload = ReadBlock(reader, HeaderLength - bytesRead);
        }

        private static byte[] ReadBlock(BinaryReader reader, long count)
        {
            Stream stream = reader.BaseStream;
            // Rejects a negative count, which happens when HeaderLength is smaller than the parsed
            // fields, and a count past the end of a seekable stream. On a non-seekable stream,
            // ReadBytes can return fewer bytes at end of stream.
            if (count < 0 || (stream.CanSeek && count > stream.Length - stream.Position))
                throw new InvalidDataException("Block length is out of range.");
            return reader.ReadBytes((int)count);
        }

        protected static DataChunk ReadNext(BinaryReader reader)
        {
            DataChunk block;

            // The tag is decoded with the reader's encoding; StartOffset assumes the four
            // characters took four bytes.
            string blockIdentifier = new String(reader.ReadChars(4));
            switch (blockIdentifier)
            {
                case "mhsd":
                    block = new DataSetChunk();
                    break;
                case "mhlt":
                    block = new ItemListing();
                    break;
                case "mhla":
                    block = new ImageList();
                    break;
                case "mhli":
                    block = new ImageEntryList();
                    break;
                case "mhlp":
                    block = new PlaylistListChunk();
                    break;
                case "mhit":
                    block = new TrackChunk();
                    break;
                case "mhia":
                    block = new ImageItem();
                    break;
                case "mhii":
                    block = new ImageEntry();
                    break;
                case "mhyp":
                    block = new PlaylistChunk();
                    break;
                case "mhip":
                    block = new PlaylistItem();
                    break;
                case "mhod":
                    block = new DataObject();
                    break;
                case "mhfd":
                    block = new DatabaseHeader();
                    break;
                default:
                    // Tags not listed above become generic chunks. A tag starting with "mhl"
                    // becomes a ChunkContainer, any other tag a RawChunk, and both carry the tag
                    // so it can be written back.
                    if (blockIdentifier.StartsWith("mhl"))
                        block = new ChunkContainer(blockIdentifier);
                    else
                        block = new RawChunk(blockIdentifier);
                    break;
            }

            // When this returns, the reader sits after everything the chosen class consumed,
            // including children for classes that read them.
            block.ReadBody(reader);

            return block;
        }

        protected virtual void WriteBody(BinaryWriter writer)
        {
            // Recorded before the tag is written, unlike ReadBody, where the tag was already read.
            StartOffset = writer.BaseStream.Position;

            // Four ASCII characters are written as four bytes, which matches what the reader
            // expects.
            writer.Write(Tag.ToCharArray());

            WriteHeader(writer);
            WritePayload(writer);
        }

        /// <summary>
        /// Overrides must write their fields in the same order their ReadHeader reads them.
        /// </summary>
        protected virtual void WriteHeader(BinaryWriter writer)
        {
            writer.Write(HeaderLength);
            writer.Write(TotalLength);
        }

        protected void WritePayload(BinaryWriter writer)
        {
            long bytesWritten = writer.BaseStream.Position - StartOffset;
            long bytesToWrite = HeaderLength - bytesWritten;
            // Three cases: a null Payload (a chunk built in code) becomes all zeros, a longer
            // Payload is cut, and a shorter one is zero-padded. Example: for 101 bytes to write
            // and a 90-byte Payload, 90 bytes are written and then 11 zeros.
            if (Payload == null)
            {
                Payload = new byte[bytesToWrite];
                writer.Write(Payload);
            }
            else if (Payload.Length >= bytesToWrite)
                writer.Write(Payload, 0, (int)bytesToWrite);
            else
            {
                writer.Write(Payload, 0, Payload.Length);
                writer.Write(new byte[(int)bytesToWrite - Payload.Length]);
            }
        }

        /// <summary>
        /// Parents use this to measure a child's full serialized size before writing their own
        /// TotalLength.
        /// </summary>
        protected static byte[] ToBytes(DataChunk block)
        {
            using (BinaryWriter writer = new BinaryWriter(new MemoryStream()))
            {
                block.WriteBody(writer);
                return ((MemoryStream)writer.BaseStream).ToArray();
            }
        }
    }

    /// <summary>
    /// Keeps the parent's child handling but passes the children through deflate. Reading inflates
    /// the rest of the base stream into memory and parses from there. Writing serializes the
    /// children uncompressed into memory and then deflates them into the output.
    /// </summary>
    internal sealed class CompressedChunk : DatabaseHeader2
    {
        protected override void ReadChildren(BinaryReader reader)
        {
            MemoryStream uncompressedData = new MemoryStream();

            // IsStreamOwner is false, so disposing the inflater leaves the outer reader's stream
            // open.
            using (var inflaterInputStream = new InflaterInputStream(reader.BaseStream) { IsStreamOwner = false })
                StreamHelper.Copy(inflaterInputStream, uncompressedData, 4096);

            // Rewinds so parsing starts at the first decompressed byte.
            uncompressedData.Position = 0;
            using (BinaryReader uncompressedDataReader = new BinaryReader(uncompressedData))
                base.ReadChildren(uncompressedDataReader);
        }

        protected override void WriteChildren(BinaryWriter writer)
        {
            MemoryStream memoryStream = new MemoryStream();
            using (BinaryWriter uncompressedDataWriter = new BinaryWriter(memoryStream))
            {
                base.WriteChildren(uncompressedDataWriter);

                // Runs only after base.WriteChildren has finished, so every child is compressed.
                // Disposing the deflater at the end of the block completes the compressed data.
                using (DeflaterOutputStream compressedDataStream = new DeflaterOutputStream(writer.BaseStream) { IsStreamOwner = false })
                {
                    memoryStream.Position = 0;
                    StreamHelper.Copy(memoryStream, compressedDataStream, 4096);
                }
            }
        }
    }

    internal sealed class TextHelper
    {
        /// <summary>
        /// Two nulls are equal and one null is unequal; otherwise an ordinal string comparison is
        /// used, so {'m','h','y','p'} matches "mhyp" but not "MHYP".
        /// </summary>
        public static bool CharsEqual(char[] chars, string text)
        {
            bool value;

            if (chars == null)
            {
                if (text == null)
                    value = true;
                else
                    value = false;
            }
            else if (chars != null && text != null)
                value = new string(chars).Equals(text);
            else
                value = false;

            return value;
        }
    }

    /// <summary>
    /// Has no members of its own. It is the type of DataSetChunk.Content, and the cast in
    /// DataSetChunk.ReadBody throws InvalidCastException if the next chunk is not a ListChunk.
    /// </summary>
    internal abstract class ListChunk : DataChunk
    {
    }

    internal sealed class PlaylistChunk : DataChunk
    {
        /// <summary>
        /// The two counts are filled from the header on read and overwritten from the list sizes on
        /// write.
        /// </summary>
        private int dataObjectCount;
        private int playlistItemCount;
        private byte revision;
        private byte[] unknown3;
        private DateTime createdAt;
        private ulong persistentId;
        private byte[] unknown5;
        private short unknown6;
        private short sortOrder;
        private int unknown8;
        private byte[] unknown9;
        private byte flag;
        private List<DataObject> childrenDbDataBlocks = new List<DataObject>();
        private List<PlaylistItem> childrenPlaylistDataBlocks = new List<PlaylistItem>();

        public override string Tag { get { return "mhyp"; } }

        public byte Revision { get { return revision; } }

        public DateTime CreatedAt { get { return createdAt; } }

        public ulong PersistentId { get { return persistentId; } }

        public short SortOrder { get { return sortOrder; } }

        public byte Flag { get { return flag; } }

        public List<DataObject> DataItems { get { return childrenDbDataBlocks; } }

        public List<PlaylistItem> PlaylistItems { get { return childrenPlaylistDataBlocks; } }

        protected override void ReadBody(BinaryReader reader)
        {
            base.ReadBody(reader);

            // ReadHeader set the counts during base.ReadBody, so data objects are read before
            // playlist items.
            for (int i = 0; i < dataObjectCount; i++)
            {
                DataObject block = DataChunk.ReadNext(reader) as DataObject;
                // A chunk of another type is still consumed, which keeps the stream position
                // right, but it is not kept, so it is missing when the chunk is written.
                if (block != null)
                    childrenDbDataBlocks.Add(block);
            }

            for (int i = 0; i < playlistItemCount; i++)
            {
                PlaylistItem block = DataChunk.ReadNext(reader) as PlaylistItem;
                if (block != null)
                    childrenPlaylistDataBlocks.Add(block);
            }
        }

        protected override void ReadHeader(BinaryReader reader)
        {
            base.ReadHeader(reader);

            dataObjectCount = reader.ReadInt32();
            playlistItemCount = reader.ReadInt32();
            revision = reader.ReadByte();
            unknown3 = reader.ReadBytes(3);
            uint createdAtSeconds = reader.ReadUInt32();
            // Stored as unsigned seconds from the epoch used here; WriteHeader applies the reverse
            // conversion.
            createdAt = new DateTime(1904, 1, 1).AddSeconds(createdAtSeconds);
            persistentId = reader.ReadUInt64();
            unknown5 = reader.ReadBytes(4);
            unknown6 = reader.ReadInt16();
            sortOrder = reader.ReadInt16();
            unknown8 = reader.ReadInt32();
            // The fields so far total 71 bytes, 83 with the base header; everything after that up
            // to HeaderLength goes to Payload.
            unknown9 = reader.ReadBytes(34);
            flag = reader.ReadByte();
        }

        protected override void WriteBody(BinaryWriter writer)
        {
            // Children are serialized first so their combined length is known before TotalLength
            // goes into the header.
            using (BinaryWriter blocksWriter = new BinaryWriter(new MemoryStream()))
            {
                for (int i = 0; i < childrenDbDataBlocks.Count; i++)
                    blocksWriter.Write(DataChunk.ToBytes(childrenDbDataBlocks[i]));

                for (int i = 0; i < childrenPlaylistDataBlocks.Count; i++)
                    blocksWriter.Write(DataChunk.ToBytes(childrenPlaylistDataBlocks[i]));

                // A chunk that was not read from a stream has a HeaderLength of 0. In that case
                // 184 is used, and WritePayload zero-fills the bytes past the written fields.
                if (HeaderLength <= 0)
                    HeaderLength = 184;

                // Example: a 184-byte header plus 500 bytes of children gives a TotalLength of
                // 684.
                this.TotalLength = (int)blocksWriter.BaseStream.Length + this.HeaderLength;

                base.WriteBody(writer);
                writer.Write(((MemoryStream)blocksWriter.BaseStream).ToArray());
            }
        }

        protected override void WriteHeader(BinaryWriter writer)
        {
            base.WriteHeader(writer);

            // Counts come from the current list sizes, so items added or removed after reading are
            // reflected.
            dataObjectCount = childrenDbDataBlocks.Count;
            playlistItemCount = childrenPlaylistDataBlocks.Count;

            // Null arrays from new chunks are replaced by zeros of the length the reader expects,
            // which keeps every later field at the same offset.
            if (unknown3 == null)
                unknown3 = new byte[3];

            uint createdAtSeconds = (uint)(createdAt - new DateTime(1904, 1, 1)).TotalSeconds;

            if (unknown5 == null)
                unknown5 = new byte[4];

            // Non-positive values of these two fields are written as 1.
            if (unknown6 <= 0)
                unknown6 = 1;

            if (unknown8 <= 0)
                unknown8 = 1;

            if (unknown9 == null)
                unknown9 = new byte[34];

            writer.Write(dataObjectCount);
            writer.Write(playlistItemCount);
            writer.Write(this.revision);
            writer.Write(unknown3);
            writer.Write(createdAtSeconds);
            writer.Write(persistentId);
            writer.Write(unknown5);
            writer.Write(unknown6);
            writer.Write(sortOrder);
            writer.Write(unknown8);
            writer.Write(unknown9);
            writer.Write(flag);
        }
    }

    internal sealed class DataSetChunk : DataChunk
    {
        private int rawBlockType;
        protected ListBlockType blockType;
        protected ListChunk content;
        protected byte[] rawContent;

        public override string Tag { get { return "mhsd"; } }

        public ListBlockType BlockType { get { return blockType; } }

        public ListChunk Content { get { return content; } }

        protected override void ReadBody(BinaryReader reader)
        {
            base.ReadBody(reader);

            // Only these four types get a parsed child chunk; every other type, Unknown included,
            // is kept as opaque bytes.
            if (blockType == ListBlockType.Tracks || blockType == ListBlockType.Albums || blockType == ListBlockType.Playlists || blockType == ListBlockType.Playlists2)
                content = (ListChunk)DataChunk.ReadNext(reader);
            else
                rawContent = ReadContent(reader, (long)this.TotalLength - this.HeaderLength);
        }

        /// <summary>
        /// Same bounds check as ReadBlock, applied to the content length instead of the header
        /// remainder.
        /// </summary>
        private static byte[] ReadContent(BinaryReader reader, long count)
        {
            Stream stream = reader.BaseStream;
            if (count < 0 || (stream.CanSeek && count > stream.Length - stream.Position))
                throw new InvalidDataException("Block length is out of range.");
            return reader.ReadBytes((int)count);
        }

        protected override void ReadHeader(BinaryReader reader)
        {
            base.ReadHeader(reader);

            rawBlockType = reader.ReadInt32();
            // Values outside the enum map to Unknown, but the raw number stays in rawBlockType and is
            // written back unchanged.
            if (Enum.IsDefined(typeof(ListBlockType), rawBlockType))
                blockType = (ListBlockType)rawBlockType;
            else
                blockType = ListBlockType.Unknown;
        }

        protected override void WriteBody(BinaryWriter writer)
        {
            byte[] childBlockData;
            if (blockType == ListBlockType.Tracks || blockType == ListBlockType.Albums || blockType == ListBlockType.Playlists || blockType == ListBlockType.Playlists2)
                childBlockData = DataChunk.ToBytes(content);
            else
                childBlockData = rawContent;

            // With 16 bytes of parsed fields, the default 96-byte header leaves 80 payload bytes,
            // which are zero-filled on a new chunk.
            if (HeaderLength <= 0)
                HeaderLength = 96;

            this.TotalLength = childBlockData.Length + this.HeaderLength;

            base.WriteBody(writer);
            writer.Write(childBlockData);
        }

        protected override void WriteHeader(BinaryWriter writer)
        {
            base.WriteHeader(writer);

            // For Unknown, the number read from the stream is written back; for a known type, its
            // enum value is written.
            if (blockType != ListBlockType.Unknown)
                rawBlockType = (int)blockType;

            writer.Write(rawBlockType);
        }

        public enum ListBlockType
        {
            Unknown = 0,
            Tracks = 1,
            Playlists = 2,
            Playlists2 = 3,
            Albums = 4,
            SmartPlaylists = 5,
            Artists = 7,
            Artists2 = 8
        }
    }

    #endregion
}
