#region Using Directives

using System;
using System.IO;
#endregion

namespace PhotoLibrary
{
	/// <summary>
	/// A stream that keeps only a position and a length.
	/// Reads return zero-filled buffers and writes only extend the length.
	/// </summary>
	public sealed class FixedBufferStream : AfcFileStream
	{
		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="client">
		/// A <see cref="HouseArrestClient"/> object used by the base stream.
		/// </param>
		/// <param name="path">
		/// A <see cref="string"/> object containing the file path.
		/// </param>
		/// <param name="share">
		/// A <see cref="FileShare"/> value passed to the base stream.
		/// </param>
		/// <param name="canRead">
		/// A <see cref="bool"/> value passed to the base stream.
		/// </param>
		/// <param name="canWrite">
		/// A <see cref="bool"/> value passed to the base stream.
		/// </param>
		public FixedBufferStream (HouseArrestClient client,
		                  string path,FileShare share,
		                  bool canRead = true,
		                  bool canWrite = true)
			: base(client, path, IntPtr.Zero,
			       canRead, canWrite,share)
		{
		}
		#endregion
		
		#region Public Getters
		
		/// <summary>
		/// Gets whether or not this instance has been closed
		/// </summary>
		public override bool IsClosed
		{
			get { return Closed; }
		}
		#endregion
		
		#region Public Methods
		
		/// <summary>
		/// Creates a zero-filled memory stream of the current length
		/// </summary>
		/// <returns>
		/// A <see cref="Stream"/> object.
		/// </returns>
		public override Stream CreateStream ()
		{
			// The contents are never stored, so the stream is built from the length alone.
			MemoryStream memoryStream = new MemoryStream ((int)GetFileSize ());		
			// Length and capacity are both the size from GetFileSize, so the stream reads back as
			// zeros instead of appearing empty; the cast throws once the length passes
			// int.MaxValue.
			memoryStream.SetLength (memoryStream.Capacity);
			
			return memoryStream;
		}
		
		/// <summary>
		/// Gets the index into the stream
		/// </summary>
		/// <returns>
		/// A <see cref="System.Int64"/>
		/// </returns>
		public override long GetPosition ()
		{
			return CurrentIndex;
		}
		
		/// <summary>
		/// Sets the index within the stream
		/// </summary>
		/// <param name="offset">
		/// A <see cref="System.Int64"/>
		/// </param>
		/// <param name="origin">
		/// A <see cref="SeekOrigin"/>
		/// </param>
		/// <returns>
		/// A <see cref="System.Boolean"/>
		/// </returns>
		public override bool Seek (long offset, SeekOrigin origin)
		{	
			switch (origin) {
			case SeekOrigin.Begin:
				if (offset < 0)
					return false;
				CurrentIndex = offset;
				break;
				
			case SeekOrigin.Current:
				long index = CurrentIndex + offset;
				if (index < 0)
					return false;
				CurrentIndex += offset;
				break;
				
			case SeekOrigin.End:
				// Seeking past the end is allowed; later reads there return an empty buffer and
				// writes extend the length.
				long indexFromEnd = Length + offset;
				if (indexFromEnd < 0)
					return false;
				CurrentIndex = indexFromEnd;
				break;
				
			default:
				return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// Set the length of the stream
		/// </summary>
		/// <param name="length">
		/// A <see cref="System.UInt64"/>
		/// </param>
		/// <returns>
		/// A <see cref="System.Boolean"/>
		/// </returns>
		public override bool SetLength (ulong length)
		{
			Length = (long)length;
			// Shrinking the stream pulls the index back so it never points past the end; growing
			// it leaves the index where it was.
			if (CurrentIndex > Length)
				CurrentIndex = Length;
			return true;
		}
		
		/// <summary>
		/// Gets the length of the stream
		/// </summary>
		/// <returns>
		/// A <see cref="System.Int64"/>
		/// </returns>
		public override long GetFileSize ()
		{
			return Length;
		}
		
		/// <summary>
		/// Reads n bytes from the stream
		/// </summary>
		/// <param name="offset">
		/// A <see cref="System.Int64"/>
		/// </param>
		/// <param name="count">
		/// A <see cref="System.UInt32"/>
		/// </param>
		/// <param name="buffer">
		/// A <see cref="System.Byte"/>[]
		/// </param>
		/// <returns>
		/// A <see cref="System.Boolean"/>
		/// </returns>
		public override bool ReadBytes (long offset, uint count, out byte[] buffer)
		{
			try {
				// Seeking from the start rejects a negative offset, in which case the buffer is
				// null and the index is left unchanged.
				if (!Seek(offset, SeekOrigin.Begin)) {
					buffer = null;
					return false;
				}
				long bytesAvailable = Length - CurrentIndex;
				
				if (bytesAvailable > count)
					bytesAvailable = count;
				
				// Starting at or past the end gives a zero-length buffer and still returns true,
				// so callers must check the buffer length to detect end of stream.
				if (bytesAvailable <= 0) {
					buffer = new byte[0];
				} else {
					buffer = new byte[bytesAvailable];
				}
				
				// Advance only by the bytes actually returned: reading 10 bytes at index 95 of a
				// 100-byte stream yields 5 zeroed bytes and leaves the index at 100.
				CurrentIndex += bytesAvailable;
				
				return true;
			}
		catch {
				buffer = null;
				return false;
			}
		}
		
		/// <summary>
		/// Writes to the stream, extending the length if necessary
		/// </summary>
		/// <param name="buffer">
		/// A <see cref="System.Byte"/>[]
		/// </param>
		/// <param name="offset">
		/// A <see cref="System.Int64"/>
		/// </param>
		/// <param name="count">
		/// A <see cref="System.UInt32"/>
		/// </param>
		/// <returns>
		/// A <see cref="System.Boolean"/>
		/// </returns>
		public override bool WriteBytes (byte[] buffer, long offset, uint count)
		{
			try {
				// A buffer shorter than count fails before the seek, so the index stays where it
				// was.
				if (buffer.Length < count ||
				    !Seek (offset, SeekOrigin.Begin))
					return false;
				
				long index = CurrentIndex + count;
				// A negative sum means long overflow near long.MaxValue; rejecting it keeps the
				// index and length from wrapping negative.
				if (index < 0) {
					return false;
				}
				// Writes only grow the length; a write that lands inside the current length leaves
				// it unchanged.
				if (index > Length) {
					Length = index;
				}
				
				CurrentIndex = index;
				
				return true;
			} catch {
				return false;
			}
		}
		
		/// <summary>
		/// Gets whether or not the stream can be flushed
		/// </summary>
		/// <returns>
		/// A <see cref="System.Boolean"/>
		/// </returns>
		public override bool CanFlush ()
		{
			return true;
		}
		
		/// <summary>
		/// Not used
		/// </summary>
		/// <param name="exclusive">
		/// A <see cref="System.Boolean"/>
		/// </param>
		/// <returns>
		/// A <see cref="System.Boolean"/>
		/// </returns>
		public override bool Lock (bool exclusive = true)
		{
			// Locking is not supported, so this always reports failure.
			return false;
		}
		
		/// <summary>
		/// Not used
		/// </summary>
		/// <returns>
		/// A <see cref="System.Boolean"/>
		/// </returns>
		public override bool Unlock ()
		{
			return false;
		}
		#endregion
		
		#region Private Methods
		
		/// <summary>
		/// Marks the stream as closed
		/// </summary>
		internal override void Close()
		{
			Closed = true;
		}
		#endregion
        

        #region Private Properties
        
        /// <summary>
        /// Current index into the stream
        /// </summary>
        private long CurrentIndex { get; set; }
        
        /// <summary>
        /// The length of the stream
        /// </summary>
        private long Length { get; set; }
        #endregion
	}
}
