/*
 * Adapts an ordinary .NET Stream to the AfcFileStream interface. It gives the base a zero device
 * handle plus the stream's own read and write abilities, then routes every file operation to the
 * stream. Each operation catches exceptions and reports failure as false, -1 or null instead of
 * throwing.
 */
using System;
using System.IO;

namespace PhotoLibrary
{
	public sealed class WrappedStream : AfcFileStream
	{
		private Stream stream;

		private bool leaveOpen;

		/// <summary>
		/// No device handle is held: every operation goes to the given stream, which Close closes
		/// unless leaveOpen is set.
		/// </summary>
		public WrappedStream(HouseArrestClient client, string path, Stream stream, FileShare share, bool leaveOpen = false)
			: base(client, path, IntPtr.Zero, stream.CanRead, stream.CanWrite, share)
		{
			this.stream = stream;
			this.leaveOpen = leaveOpen;
		}

		public Stream BaseStream
		{
			get
			{
				return this.stream;
			}
		}

		public override bool IsClosed
		{
			get
			{
				return this.Closed;
			}
		}

		/// <summary>
		/// Returns the wrapped instance itself, so closing what the caller receives also closes the
		/// underlying stream.
		/// </summary>
		public override Stream CreateStream()
		{
			return this.stream;
		}

		public override long GetPosition()
		{
			try
			{
				return this.stream.Position;
			}
			catch
			{
				return -1L;
			}
		}

		public override bool Seek(long offset, SeekOrigin origin)
		{
			try
			{
				if (this.stream.CanSeek)
				{
					this.stream.Seek(offset, origin);
					return true;
				}
				return false;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// The cast is unchecked, so a length above long.MaxValue becomes negative.
		/// Stream.SetLength then throws, and the method returns false.
		/// </summary>
		public override bool SetLength(ulong length)
		{
			try
			{
				this.stream.SetLength((long)length);
				return true;
			}
			catch
			{
				return false;
			}
		}

		public override long GetFileSize()
		{
			try
			{
				return this.stream.Length;
			}
			catch
			{
				return -1L;
			}
		}

		public override bool ReadBytes(long offset, uint count, out byte[] data)
		{
			try
			{
				// A count above int.MaxValue casts to a negative size, so the allocation throws
				// and the call returns false.
				byte[] buffer = new byte[(int)count];
				// Seeks only when the current position differs; a non-seekable stream, which has no
				// position, still works for strictly sequential reads and writes at the current
				// position.
				if (this.stream.CanSeek && this.GetPosition() != offset && !this.Seek(offset, SeekOrigin.Begin))
				{
					data = null;
					return false;
				}
				// A single Read may return fewer bytes than requested, and data is trimmed to what
				// arrived. For example, asking for 4096 bytes with 1000 left yields 1000 bytes,
				// and at the end of the stream the result is an empty array with true.
				int read = this.stream.Read(buffer, 0, buffer.Length);
				data = new byte[read];
				Array.Copy(buffer, data, read);
				return true;
			}
			catch
			{
				data = null;
				return false;
			}
		}

		public override bool WriteBytes(byte[] data, long offset, uint count)
		{
			try
			{
				// Uses the same seek rule as ReadBytes.
				if (this.stream.CanSeek && this.GetPosition() != offset && !this.Seek(offset, SeekOrigin.Begin))
				{
					return false;
				}
				// Writes from the start of data. A count larger than data.Length makes Write
				// throw, so the method returns false.
				this.stream.Write(data, 0, (int)count);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Actually performs the flush and reports whether it succeeded, not merely whether
		/// flushing is possible.
		/// </summary>
		public override bool CanFlush()
		{
			try
			{
				this.stream.Flush();
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Locking is not supported, so Lock and Unlock both always report failure.
		/// </summary>
		public override bool Lock(bool exclusive = true)
		{
			return false;
		}

		public override bool Unlock()
		{
			return false;
		}

		internal override void Close()
		{
			if (!this.Closed)
			{
				try
				{
					// The wrapper is marked closed before the stream is closed. An exception from
					// Close therefore still leaves it closed, and later calls do nothing.
					this.Closed = true;
					if (!this.leaveOpen)
					{
						this.stream.Close();
					}
				}
				catch
				{
				}
			}
		}
	}
}
