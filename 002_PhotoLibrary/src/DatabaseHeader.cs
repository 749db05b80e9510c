/*
 * Parses and writes the top "mhfd" chunk of a binary photo database. Read checks the tag, then
 * reads either the header fields alone or the header plus its child objects. The header holds a
 * child count and, at absolute stream offset 28, a maximum artwork id. UpdateMaxArtworkId rewrites
 * that id in place once the output has been written.
 */
namespace PhotoLibrary
{
    using System.Collections.Generic;
    using System.IO;

    internal sealed class DatabaseHeader : DataChunk
    {
        private uint maxArtworkId;
        private List<DataObject> items = new List<DataObject>();
        /// <summary>
        /// Child count from the header. ReadBody reads exactly this many chunks and drops any that
        /// are not DataObject.
        /// </summary>
        protected int itemCount;

		public uint MaxArtworkId
		{
			get
			{
				return this.maxArtworkId;
			}
			internal set
			{
				this.maxArtworkId = value;
			}
		}

        public override string Tag
        {
			get
			{
				return "mhfd";
			}
        }

		public List<DataObject> Items
		{
			get
			{
				return this.items;
			}
		}

        /// <summary>
        /// Returns null when the first four characters are not "mhfd". With skip set (a
        /// compressed file) only the header fields are read, MaxArtworkId among them.
        /// </summary>
        public static DatabaseHeader Read(BinaryReader reader, bool skip)
		{
			DatabaseHeader header;
			if (!TextHelper.CharsEqual(reader.ReadChars(4), "mhfd"))
			{
				header = null;
			}
			else
			{
				header = new DatabaseHeader();
				if (skip) header.ReadHeader(reader); else header.ReadBody(reader);
			}
			return header;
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
            // Seek is absolute from the start of the stream, so offset 28 is right only when the
            // chunk begins at position 0.
            reader.BaseStream.Seek(28L, SeekOrigin.Begin);
            this.MaxArtworkId = reader.ReadUInt32();
			}

		internal void UpdateMaxArtworkId(BinaryWriter output)
        {
            if (output == null)
            {
                return;
            }
            output.Seek(28, SeekOrigin.Begin);
            output.Write(this.MaxArtworkId);
        }

		protected override void WriteHeader(BinaryWriter output)
        {
            base.WriteHeader(output);
            // Refreshed from Items so the written count matches the children that follow it.
            this.itemCount = this.items.Count;
            output.Write(this.itemCount);
        }
    }
}
