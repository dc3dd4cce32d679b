using System;
using System.IO;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// Collects the bytes of a body (q adds them, q() gives them all) and reads them as text: u in
	/// UTF-8, W in the character set set with i.
	/// </summary>
	internal sealed class ContentBuffer
	{
		private readonly MemoryStream data = new MemoryStream();
		private string charset = "utf-8";

		public void q(byte[] buffer, int offset, int count)
		{
			data.Write(buffer, offset, count);
		}

		public byte[] q()
		{
			return data.ToArray();
		}

		public string u()
		{
			return Encoding.UTF8.GetString(data.GetBuffer(), 0, (int)data.Length);
		}

		public void i(string name)
		{
			charset = string.IsNullOrEmpty(name) ? "utf-8" : name;
		}

		public string W()
		{
			Encoding encoding;
			try
			{
				encoding = Encoding.GetEncoding(charset);
			}
			catch (ArgumentException e)
			{
				throw new EvaluationException("HTTP", "Unknown character set " + charset + ".", e);
			}
			return encoding.GetString(data.GetBuffer(), 0, (int)data.Length);
		}
	}
}
