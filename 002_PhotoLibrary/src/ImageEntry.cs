/*
 * Reads an "mhii" chunk: the header gives a child count and an entry id, and the body is kept as
 * raw bytes.
 */
namespace PhotoLibrary
{
    using System.IO;

    internal sealed class ImageEntry : DataChunk
    {
        private byte[] data;
        private int entryId;
        protected int itemCount;

        public override string Tag
        {
			get
			{
				return "mhii";
			}
        }

		public int EntryId
		{
			get
			{
				return this.entryId;
			}
		}

		protected override void ReadBody(BinaryReader reader)
		{
			base.ReadBody(reader);
			// Keeps everything after the header unparsed; for example, TotalLength 200 with
			// HeaderLength 88 leaves 112 bytes.
			this.data = reader.ReadBytes(this.TotalLength - HeaderLength);
		}

        protected override void ReadHeader(BinaryReader reader)
        {
            base.ReadHeader(reader);
            this.itemCount = reader.ReadInt32();
            this.entryId = reader.ReadInt32();
        }
    }
}
