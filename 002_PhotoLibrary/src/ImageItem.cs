/*
 * Reads and writes an "mhia" chunk that holds an image id and a list of DataObject children.
 * WriteBody first serializes the children into a memory buffer, so the chunk's total length is
 * known before base.WriteBody runs. The buffered bytes are written after it.
 */
namespace PhotoLibrary
{
    using System.Collections.Generic;
    using System.IO;

    internal sealed class ImageItem : DataChunk
    {
        private List<DataObject> items = new List<DataObject>();
        private int imageId;
        protected int itemCount;

        public override string Tag
        {
			get
			{
				return "mhia";
			}
        }

		public int ImageId
		{
			get
			{
				return this.imageId;
			}
			set
			{
				this.imageId = value;
			}
		}

        public List<DataObject> Items
		{
			get
			{
				return this.items;
			}
		}

		protected override void ReadBody(BinaryReader reader)
		{
			base.ReadBody(reader);
			// Chunks that are not DataObject are still read from the stream but are not kept.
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
            this.imageId = reader.ReadInt32();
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
                    // An unset header length defaults to 0x58 (88) bytes.
                    HeaderLength = 0x58;
                }
                // For example, children of 40 and 60 bytes with an 88-byte header give a
                // TotalLength of 188.
                this.TotalLength = ((int) writer.BaseStream.Length) + HeaderLength;
                base.WriteBody(output);
                output.Write(((MemoryStream) writer.BaseStream).ToArray());
            }
        }

		protected override void WriteHeader(BinaryWriter output)
        {
            base.WriteHeader(output);
            // The count comes from Items and the id follows it, in the same order ReadHeader reads
            // them.
            this.itemCount = this.items.Count;
            output.Write(this.itemCount);
            output.Write(this.imageId);
        }
    }
}
