using System;
using System.IO;

namespace Ixdalia.Web.Performance
{
	/// <summary>
	/// Reads from input, and writes each block it reads to output as well, so that output holds a
	/// copy of all that was read. Closing it leaves both streams open.
	/// </summary>
	public sealed class DecompressingStream : Stream
	{
		public enum DecompressionMode
		{
			Decompress
		}

		Stream input, output;

		public DecompressingStream(Stream input, Stream output, DecompressionMode mode)
		{
			this.input = input;
			this.output = output;
		}

		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return false; } }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}
		public override void Flush()
		{
		}
		public override int Read(byte[] buffer, int offset, int count)
		{
			int read = input.Read(buffer, offset, count);
			output.Write(buffer, offset, read);
			return read;
		}
		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}
		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}
		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}
	}
}
