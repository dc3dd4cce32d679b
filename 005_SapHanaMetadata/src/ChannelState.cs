using System;
using System.IO;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// One part of a multipart body: its header lines (F), the transfer encoding (H: 0 7bit, 1
	/// quoted-printable, 2 Base64, 3 8bit, 4 binary) and its content, given as bytes (xx or the
	/// field I), as a file (xI) or as a stream (xu).
	/// </summary>
	internal class ChannelState
	{
		public byte[] I;
		private string headers = "";
		private int encoding = 4;
		private string file = "";
		private ContentStream stream;

		public void H(int value)
		{
			encoding = value;
		}

		public void F(string value)
		{
			headers = value ?? "";
		}

		public void xx(byte[] value)
		{
			I = value;
		}

		public void xI(string path)
		{
			file = path ?? "";
		}

		public void xu(ContentStream value)
		{
			stream = value;
		}

		/// <summary>Writes the part's headers, a blank line and the encoded content.</summary>
		internal void WriteTo(Stream output)
		{
			StringBuilder head = new StringBuilder(headers);
			if (head.Length > 0 && !headers.EndsWith("\r\n", StringComparison.Ordinal))
			{
				head.Append("\r\n");
			}
			if (encoding == 1 || encoding == 2)
			{
				head.Append("Content-Transfer-Encoding: ").Append(encoding == 2 ? "base64" : "quoted-printable").Append("\r\n");
			}
			head.Append("\r\n");
			byte[] bytes = Encoding.UTF8.GetBytes(head.ToString());
			output.Write(bytes, 0, bytes.Length);
			if (encoding == 1 || encoding == 2)
			{
				byte[] content = ReadContent();
				string text = encoding == 2 ? Convert.ToBase64String(content, Base64FormattingOptions.InsertLineBreaks) : QuotedPrintable(content);
				bytes = Encoding.ASCII.GetBytes(text);
				output.Write(bytes, 0, bytes.Length);
			}
			else if (file.Length > 0)
			{
				using (FileStream source = File.OpenRead(file))
				{
					source.CopyTo(output);
				}
			}
			else if (stream != null)
			{
				stream.CopyTo(output);
			}
			else if (I != null)
			{
				output.Write(I, 0, I.Length);
			}
		}

		private byte[] ReadContent()
		{
			if (file.Length > 0)
			{
				return File.ReadAllBytes(file);
			}
			if (stream != null)
			{
				MemoryStream copy = new MemoryStream();
				stream.CopyTo(copy);
				return copy.ToArray();
			}
			return I ?? new byte[0];
		}

		private static string QuotedPrintable(byte[] content)
		{
			StringBuilder text = new StringBuilder();
			int lineLength = 0;
			foreach (byte b in content)
			{
				string piece = (b >= 33 && b <= 126 && b != '=') || b == ' ' ? ((char)b).ToString() : "=" + b.ToString("X2");
				if (lineLength + piece.Length > 75)
				{
					text.Append("=\r\n");
					lineLength = 0;
				}
				text.Append(piece);
				lineLength += piece.Length;
			}
			return text.ToString();
		}
	}
}
