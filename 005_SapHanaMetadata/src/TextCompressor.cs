using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// Compresses a text: C sets the format (0 raw DEFLATE, 1 zlib, 2 gzip), D the text (as
	/// UTF-8), u compresses it and q gives the bytes. B reads ("Name") or sets ("Name=Value") the
	/// settings Format and CompressionLevel (0 fastest, 1 optimal, 2 smallest).
	/// </summary>
	internal sealed class TextCompressor
	{
		private int format;
		private int level = 1;
		private string input = "";
		private byte[] output = new byte[0];

		public void C(int value)
		{
			format = value;
		}

		public void D(string text)
		{
			input = text ?? "";
		}

		public void u()
		{
			MemoryStream target = new MemoryStream();
			CompressionLevel compression = level == 0 ? CompressionLevel.Fastest : level == 2 ? CompressionLevel.SmallestSize : CompressionLevel.Optimal;
			using (Stream compressor = format == 2 ? new GZipStream(target, compression, true)
				: format == 1 ? new ZLibStream(target, compression, true) : new DeflateStream(target, compression, true))
			{
				byte[] data = Encoding.UTF8.GetBytes(input);
				compressor.Write(data, 0, data.Length);
			}
			output = target.ToArray();
		}

		public byte[] q()
		{
			return output;
		}

		public string B(string setting)
		{
			ArgumentReader request = new ArgumentReader(setting);
			if (request.L("Format"))
			{
				if (request.J())
				{
					return format.ToString();
				}
				format = request.H();
			}
			else if (request.L("CompressionLevel"))
			{
				if (request.J())
				{
					return level.ToString();
				}
				level = request.H();
			}
			else
			{
				throw new ArchiveException(201, "Unknown setting: " + request.GetName() + ".");
			}
			return "";
		}
	}
}
