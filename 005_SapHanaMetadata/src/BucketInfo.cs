namespace SapHana.Metadata
{
	/// <summary>
	/// A bucket of the cloud storage client: id (i/B), type (q/i), name (B/P) and revision (u/D).
	/// </summary>
	internal sealed class BucketInfo
	{
		private string id = "";
		private string type = "";
		private string name = "";
		private long revision;

		public void i(string value)
		{
			id = value ?? "";
		}

		public void q(string value)
		{
			type = value ?? "";
		}

		public void B(string value)
		{
			name = value ?? "";
		}

		public void u(long value)
		{
			revision = value;
		}

		public string P()
		{
			return name;
		}

		public string B()
		{
			return id;
		}

		public string i()
		{
			return type;
		}

		public long D()
		{
			return revision;
		}
	}
}
