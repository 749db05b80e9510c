/*
 * Reads and writes an "mhip" chunk that carries a group id, a timestamp, an offset and DataObject
 * children. ReadHeader and WriteHeader use the same field order: count, unknown1, unknown2, group
 * id, timestamp, unknown3, unknown4, offset. The unknown fields are only held so they can be
 * written back unchanged. WriteBody buffers the children first, so TotalLength is set before
 * base.WriteBody runs.
 */
namespace PhotoLibrary
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    internal sealed class PlaylistItem : DataChunk
    {
        private List<DataObject> items = new List<DataObject>();
        private int groupId;
        private DateTime timestamp;
        private long offset;
        private int unknown1;
        private int unknown2;
        private int unknown3;
        private int itemCount;
        private long unknown4;

        public override string Tag
        {
			get
			{
				return "mhip";
			}
        }

		public int GroupId
		{
			get
			{
				return this.groupId;
			}
			set
			{
				this.groupId = value;
			}
		}

		public DateTime Timestamp
		{
			get
			{
				return this.timestamp;
			}
			set
			{
				this.timestamp = value;
			}
		}

		public long Offset
		{
			get
			{
				return this.offset;
			}
			set
			{
				this.offset = value;
			}
		}

        internal List<DataObject> Items
		{
			get
			{
				return this.items;
			}
		}

		protected override void ReadBody(BinaryReader reader)
		{
			base.ReadBody(reader);
			for (int i = 0; i < this.itemCount; i++)
			{
				var entry = DataChunk.ReadNext(reader) as DataObject;
				if (entry != null)
				{
					this.items.Add(entry);
				}
			}
		}
		

        protected override void ReadHeader(BinaryReader reader)
        {
            base.ReadHeader(reader);
            this.itemCount = reader.ReadInt32();
            this.unknown1 = reader.ReadInt32();
            this.unknown2 = reader.ReadInt32();
            this.groupId = reader.ReadInt32();
            // The timestamp is stored as unsigned seconds since the 1904 epoch; a stored value of
            // 86400 reads as one day after it.
            uint seconds = reader.ReadUInt32();
            this.timestamp = new DateTime(1904, 1, 1).AddSeconds(seconds);
            this.unknown3 = reader.ReadInt32();
            // unknown4 and offset take 8 bytes each, unlike the 4-byte fields before them.
            this.unknown4 = reader.ReadInt64();
            this.offset = reader.ReadInt64();
        }

		protected override void WriteBody(BinaryWriter output)
        {
            using (BinaryWriter writer = new BinaryWriter(new MemoryStream()))
            {
                for (int i = 0; i < this.items.Count; i++)
                {
                    writer.Write(DataChunk.ToBytes(this.items[i]));
                }
                if (HeaderLength <= 0)
                {
                    // An unset header length defaults to 0x4c (76) bytes.
                    HeaderLength = 0x4c;
                }
                // TotalLength covers the header plus the buffered children; for example, one
                // 24-byte child gives 76 + 24 = 100.
                this.TotalLength = ((int) writer.BaseStream.Length) + HeaderLength;
                base.WriteBody(output);
                output.Write(((MemoryStream) writer.BaseStream).ToArray());
            }
        }

		protected override void WriteHeader(BinaryWriter output)
        {
            base.WriteHeader(output);
            // The count comes from Items so it matches the children WriteBody writes.
            this.itemCount = this.items.Count;
            // Converts back to whole seconds since the 1904 epoch; the cast drops any fractional
            // seconds.
            uint secondsSince1904 = (uint) ((this.timestamp - new DateTime(1904, 1, 1)).TotalSeconds);
            output.Write(this.itemCount);
            output.Write(this.unknown1);
            output.Write(this.unknown2);
            output.Write(this.groupId);
            output.Write(secondsSince1904);
            output.Write(this.unknown3);
            output.Write(this.unknown4);
            output.Write(this.offset);
        }
    }
}
