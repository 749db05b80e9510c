/*
 * Reads an "mhli" list chunk into ImageEntry objects and skips any child chunk of another type.
 */
namespace PhotoLibrary
{
    using System.Collections.Generic;
    using System.IO;

    internal sealed class ImageEntryList : ListChunk
    {
        protected List<ImageEntry> entries = new List<ImageEntry>();

        public override string Tag
        {
			get
			{
				return "mhli";
			}
        }

		public List<ImageEntry> Entries
		{
			get
			{
				return this.entries;
			}
		}

		protected override void ReadBody(BinaryReader reader)
		{
			base.ReadBody(reader);
			// In this list chunk TotalLength is the number of children to read, not a byte size.
			for (int i = 0; i < this.TotalLength; i++)
			{
				var entry = DataChunk.ReadNext(reader) as ImageEntry;
				if (entry != null)
				{
					this.entries.Add(entry);
				}
			}
		}
    }
}
