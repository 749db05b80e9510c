/*
 * Reads and writes an "mhla" list chunk of ImageItem children. Unlike ImageItem, its TotalLength
 * holds the child count, and ReadBody uses that count as its loop bound.
 */
namespace PhotoLibrary
{
    using System.Collections.Generic;
    using System.IO;

    internal sealed class ImageList : ListChunk
    {
        protected List<ImageItem> images = new List<ImageItem>();

        public override string Tag
        {
			get
			{
				return "mhla";
			}
        }

		public List<ImageItem> Images
		{
			get
			{
				return this.images;
			}
		}

		protected override void ReadBody(BinaryReader reader)
		{
			base.ReadBody(reader);
			for (int i = 0; i < this.TotalLength; i++)
			{
				// Chunks that are not ImageItem are read from the stream and dropped.
				var entry = DataChunk.ReadNext(reader) as ImageItem;
				if (entry != null)
				{
					this.images.Add(entry);
				}
			}
		}

        protected override void WriteBody(BinaryWriter output)
        {
            using (BinaryWriter writer = new BinaryWriter(new MemoryStream()))
            {
                for (int i = 0; i < this.images.Count; i++)
                {
                    writer.Write(DataChunk.ToBytes(this.images[i]));
                }
                if (HeaderLength <= 0)
                {
                    // An unset header length defaults to 0x5c (92) bytes.
                    HeaderLength = 0x5c;
                }
                // Storing the count rather than a byte size keeps ReadBody's loop bound equal to
                // the number of images written.
                this.TotalLength = this.images.Count;
                base.WriteBody(output);
                output.Write(((MemoryStream) writer.BaseStream).ToArray());
            }
        }
    }
}
