using System;
using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// The Stream that every ContentStream is, with the byte-stream calls the stages use on it:
	/// xk reads a byte, Yr and pN read into a buffer and give -1 at the end (a stage may give -1
	/// or 0 from Read), xI tells the bytes available, Yh and ww write, kE flushes, xo closes, xS
	/// skips, kV tells whether the stream can seek and i is the stream itself. A stage overrides
	/// the Stream members it supports; the rest say they are not supported.
	/// </summary>
	public abstract class xuL : Stream
	{
		public override bool CanRead { get { return true; } }

		public override bool CanWrite { get { return true; } }

		public override bool CanSeek { get { return false; } }

		public override long Length { get { throw new NotSupportedException(GetType().Name + " has no length."); } }

		public override long Position
		{
			get { throw new NotSupportedException(GetType().Name + " cannot seek."); }
			set { throw new NotSupportedException(GetType().Name + " cannot seek."); }
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException(GetType().Name + " cannot seek.");
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException(GetType().Name + " cannot change its length.");
		}

		public override void Flush()
		{
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException(GetType().Name + " cannot be written.");
		}

		public override void WriteByte(byte value)
		{
			WriteByte(value);
		}

		/// <summary>
		/// The bytes that can be read right now (ContentStream gives 0 unless the stage knows).
		/// </summary>
		public abstract int Available();

		public virtual int Read(byte[] buffer)
		{
			return Read(buffer, 0, buffer.Length);
		}

		public virtual void WriteByte(int value)
		{
			Write(new byte[] { (byte)value }, 0, 1);
		}

		public virtual void WriteBytes(byte[] data)
		{
			Write(data, 0, data.Length);
		}

		public void Write(byte[] data)
		{
			WriteBytes(data);
		}

		/// <summary>
		/// The low byte of each character.
		/// </summary>
		public virtual void WriteString(string text)
		{
			for (int index = 0; index < text.Length; index++)
			{
				WriteByte(text[index]);
			}
		}

		/// <summary>
		/// Eight bytes, high byte first.
		/// </summary>
		public virtual void WriteLong(long value)
		{
			for (int shift = 56; shift >= 0; shift -= 8)
			{
				WriteByte((int)(value >> shift));
			}
		}

		/// <summary>
		/// Two bytes, high byte first.
		/// </summary>
		public virtual void WriteChar(char value)
		{
			WriteByte(value >> 8);
			WriteByte(value);
		}

		public int xk()
		{
			return ReadByte();
		}

		public int Yr(byte[] buffer, int offset, int count)
		{
			if (count == 0)
			{
				return 0;
			}
			int read = Read(buffer, offset, count);
			return read > 0 ? read : -1;
		}

		public int pN(byte[] buffer)
		{
			if (buffer.Length == 0)
			{
				return 0;
			}
			int read = Read(buffer);
			return read > 0 ? read : -1;
		}

		public int xI()
		{
			return Available();
		}

		public void Yh(byte[] buffer, int offset, int count)
		{
			Write(buffer, offset, count);
		}

		public void ww(byte[] data)
		{
			WriteBytes(data);
		}

		public void ww(int value)
		{
			WriteByte(value);
		}

		public void kE()
		{
			Flush();
		}

		public void xo()
		{
			Close();
		}

		/// <summary>
		/// Skips count bytes (backwards too when the stream can seek) and returns how many were
		/// skipped.
		/// </summary>
		public long xS(long count)
		{
			if (CanSeek)
			{
				long before = Position;
				return Seek(count, SeekOrigin.Current) - before;
			}
			long skipped = 0L;
			byte[] scratch = new byte[4096];
			while (skipped < count)
			{
				int read = Yr(scratch, 0, (int)Math.Min(scratch.Length, count - skipped));
				if (read < 0)
				{
					break;
				}
				skipped += read;
			}
			return skipped;
		}

		public bool kV()
		{
			return CanSeek;
		}

		/// <summary>The length of the stream, or what can be read without blocking when it has none.</summary>
		public long GetLength()
		{
			try
			{
				return Length;
			}
			catch (NotSupportedException)
			{
				return Available();
			}
		}

		public void SetPosition(long position)
		{
			Seek(position, SeekOrigin.Begin);
		}

		public Stream i
		{
			get { return this; }
		}
	}
}
