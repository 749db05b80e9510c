/*
 * Lets TagLib read and write tags through a caller-supplied Stream instead of a file path, handing
 * back the one stream given at construction.
 */
using System.IO;
namespace PhotoLibrary
{
    public sealed class StreamFileAbstraction : TagLib.File.IFileAbstraction
    {
        public StreamFileAbstraction(string name, Stream stream)
        {
            this.name = name;
            this.stream = stream;
        }
        public string Name
        {
            get
            {
                return name;
            }
        }
        public Stream ReadStream
        {
            get
            {
                return stream;
            }
        }
        /// <summary>
        /// Returns the same stream as ReadStream, so reads and writes share one stream and its
        /// position.
        /// </summary>
        public Stream WriteStream
        {
            get
            {
                return stream;
            }
        }
        /// <summary>
        /// Does nothing, so TagLib never closes the stream; whoever supplied it keeps ownership and
        /// must dispose it.
        /// </summary>
        public void CloseStream(Stream stream)
        {
        }
        string name;
        Stream stream;
    }
} // PhotoLibrary
