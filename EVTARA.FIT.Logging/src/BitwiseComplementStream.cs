/*
 * Wraps another stream so bytes passing through Read and Write are replaced by their bitwise
 * complement; since complementing twice restores a byte, the same wrapper both encodes and
 * decodes. Length, Position and Seek pass straight through, so offsets in the wrapper and in the
 * source stream are identical.
 */
using System;
using System.IO;

namespace EVTARA.FIT.Logging
{
	public class BitwiseComplementStream : Stream
	{
		private Stream _stream;

		public BitwiseComplementStream(Stream sourceStream)
		{
			if (sourceStream == null)
				throw new ArgumentNullException("sourceStream");

			_stream = sourceStream;
		}

		public Stream SourceStream
		{
			get
			{
				return _stream;
			}
			set
			{
				if (_stream != value)
				{
					if (value == null)
						throw new ArgumentNullException("value");

					_stream = value;
				}
			}
		}

		public override bool CanRead
		{
			get { return _stream.CanRead; }
		}

		public override bool CanSeek
		{
			get { return _stream.CanSeek; }
		}

		public override bool CanWrite
		{
			get { return _stream.CanWrite; }
		}

		public override void Flush()
		{
			_stream.Flush();
		}

		public override long Length
		{
			get { return _stream.Length; }
		}

		public override long Position
		{
			get
			{
				return _stream.Position;
			}
			set
			{
				_stream.Position = value;
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			byte[] temp = new byte[buffer.Length];
			// Reads into a scratch array at the caller's offset, then complements those positions
			// into the caller's buffer.
			int rv = _stream.Read(temp, offset, count);
			for (int i = 0; i < count; i++)
			{
				buffer[i + offset] = (byte)~temp[i + offset];
			}
			return rv;
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return _stream.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			_stream.SetLength(value);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			// The complemented bytes go into a copy, leaving the caller's buffer unchanged.
			byte[] temp = new byte[buffer.Length];
			for (int i = 0; i < count; i++)
			{
				temp[i + offset] = (byte)~buffer[i + offset];
			}
			_stream.Write(temp, offset, count);
		}

		public override void Close()
		{
			_stream.Close();
		}

		protected override void Dispose(bool disposing)
		{
			// Disposing the wrapper also disposes the source stream, so the wrapper owns it.
			_stream.Dispose();
		}
	}
}
