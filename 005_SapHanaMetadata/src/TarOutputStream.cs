using System;

namespace SapHana.Metadata
{
	/// <summary>
	/// Writes gzip data: the gzip header (with the file name P, encoded in the given charset),
	/// the deflated bytes, and the CRC-32 and length of the input at the end. q sets the level and
	/// i(false) keeps the target open on close. The coded bytes also go to the sink when one is
	/// given.
	/// </summary>
	internal sealed class TarOutputStream : CompressionStream2
	{
		private readonly string encoding;
		private readonly Crc32 crc = new Crc32();
		private string fileName = "";
		private long inputLength;

		public TarOutputStream(ContentStream target) : this(target, "", null)
		{
		}

		public TarOutputStream(ContentStream target, string encoding, IByteSink sink)
		{
			this.encoding = encoding ?? "";
			ByteSink = new StreamByteSink(target, sink);
			Pipeline = new CompressionPipeline(ByteSink);
		}

		public void P(string name)
		{
			fileName = name ?? "";
		}

		public void q(int level)
		{
			SetStoreLevel(level);
		}

		public void i(bool closeTarget)
		{
			SetSinkFlag(closeTarget);
		}

		public override void Write(byte[] data, int offset, int count)
		{
			base.Write(data, offset, count);
			crc.i(data, (uint)offset, (uint)count);
			inputLength += count;
		}

		protected internal override void WriteHeader()
		{
			byte[] name = fileName.Length == 0 ? new byte[0] : (encoding.Length > 0 ? StringUtil2.KN(fileName, encoding) : StringUtil2.Rc(fileName));
			long seconds = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			byte[] header = new byte[] { 0x1F, 0x8B, 8, (byte)(name.Length > 0 ? 8 : 0), (byte)seconds, (byte)(seconds >> 8), (byte)(seconds >> 16), (byte)(seconds >> 24), 0, 255 };
			ByteSink.WriteData(header, 0, header.Length);
			if (name.Length > 0)
			{
				ByteSink.WriteData(name, 0, name.Length);
				ByteSink.hY(0);
			}
		}

		protected internal override void WriteTrailer()
		{
			WriteInt32((int)crc.q());
			WriteInt32((int)inputLength);
		}
	}
}
