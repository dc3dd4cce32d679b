namespace SapHana.Metadata
{
	/// <summary>
	/// One uploaded part of a large file: number (C/u), MD5 (L/B), SHA-1 (e/W), length (H/J) and
	/// upload time in milliseconds (B/q).
	/// </summary>
	internal sealed class PartInfo
	{
		private int number;
		private string md5 = "";
		private string sha1 = "";
		private long length;
		private long uploaded;

		public void C(int value)
		{
			number = value;
		}

		public void L(string value)
		{
			md5 = value ?? "";
		}

		public void e(string value)
		{
			sha1 = value ?? "";
		}

		public void H(long value)
		{
			length = value;
		}

		public void B(long value)
		{
			uploaded = value;
		}

		public int u()
		{
			return number;
		}

		public string B()
		{
			return md5;
		}

		public long J()
		{
			return length;
		}

		public long q()
		{
			return uploaded;
		}

		public string W()
		{
			return sha1;
		}
	}
}
