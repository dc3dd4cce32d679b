namespace SapHana.Metadata
{
	/// <summary>
	/// A container of the blob storage client: name (D/L), ETag (G/K), last modified time (W/B),
	/// lease status (A/O), infinite lease (e), lease state (y(int)), public access (P/y()) and the
	/// immutability policy and legal hold flags (u, v).
	/// </summary>
	internal sealed class ContainerInfo
	{
		private string name = "";
		private string etag = "";
		private string lastModified = "";
		private bool leased;
		private bool leaseInfinite;
		private int leaseState;
		private int publicAccess;
		private bool immutabilityPolicy;
		private bool legalHold;

		public void D(string value)
		{
			name = value ?? "";
		}

		public string L()
		{
			return name;
		}

		public void G(string value)
		{
			etag = value ?? "";
		}

		public string K()
		{
			return etag;
		}

		public void W(string value)
		{
			lastModified = value ?? "";
		}

		public string B()
		{
			return lastModified;
		}

		public void A(bool value)
		{
			leased = value;
		}

		public bool O()
		{
			return leased;
		}

		public void e(bool value)
		{
			leaseInfinite = value;
		}

		public void y(int value)
		{
			leaseState = value;
		}

		public void P(int value)
		{
			publicAccess = value;
		}

		public int y()
		{
			return publicAccess;
		}

		public void u(bool value)
		{
			immutabilityPolicy = value;
		}

		public void v(bool value)
		{
			legalHold = value;
		}
	}
}
