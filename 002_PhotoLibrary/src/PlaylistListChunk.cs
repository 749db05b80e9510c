using System.Collections.Generic;
using System.IO;

namespace PhotoLibrary
{
    /// <summary>
    /// MHLP is simply a container for child nodes.
    /// </summary>
    internal sealed class PlaylistListChunk : ListChunk
    {
        /// <summary>
        /// The list of child elements.  
        /// </summary>
        protected List<PlaylistChunk> Items = new List<PlaylistChunk>();

        /// <summary>
        /// The constructor.
        /// </summary>
        public PlaylistListChunk()
        {
        }

        /// <summary>
        /// Gets the type of object this is when read so we can go into
        /// read tree-deep.
        /// </summary>
        public override string Tag
        {
            get { return "mhlp"; }
        }

        /// <summary>
        /// The list of child entries in this structure.
        /// </summary>
        public List<PlaylistChunk> Entries
        {
            get { return Items; }
        }

        protected override void ReadBody(BinaryReader br)
        {
            // First, read the sub-data.
            base.ReadBody(br);

            // TotalLength serves here as the number of child records, not a byte length, so the
            // loop reads that many records.
            for ( int i = 0; i < TotalLength; i++ )
            {
                PlaylistChunk entry = DataChunk.ReadNext(br) as PlaylistChunk;
                // Records that are not PlaylistChunk are still consumed from the stream but
                // dropped, so rewriting the list loses them.
                if (entry != null)
                {
                    Items.Add(entry);
                }
            }
        }

        protected override void WriteBody(BinaryWriter bw)
        {
            // Children are serialized into a buffer first so the header can be completed before
            // any child bytes reach the output.
            using (BinaryWriter childWriter = new BinaryWriter(new MemoryStream()))
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    childWriter.Write(DataChunk.ToBytes(Items[i]));
                }

                // A header length left at zero or below on a new record falls back to 92 bytes.
                if (HeaderLength <= 0) HeaderLength = 92;

                // For this container the length field carries the child count, matching what
                // ReadBody loops over.
                TotalLength = Items.Count;

                base.WriteBody(bw);
                // Child bytes follow the header and must come after base.WriteBody, or the reader
                // would see children before the header.
                bw.Write(((MemoryStream) childWriter.BaseStream).ToArray());
            }
        }
    }
}
