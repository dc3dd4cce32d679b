namespace SapHana.Metadata
{
	/// <summary>
	/// What the cloud storage service reported when authorizing: account id (O/B), the bucket the key
	/// is limited to (u/O and v), its name prefix (H/y), the token (i), the capabilities (J) and the
	/// part sizes (G, uO); u() clears them.
	/// </summary>
	internal sealed class AccountState
	{
		private string accountId = "";
		private string bucketId = "";
		private string bucketName = "";
		private string namePrefix = "";
		private string token = "";
		private string capabilities = "";
		private long minimumPartSize;
		private long recommendedPartSize;

		public void O(string value)
		{
			accountId = value ?? "";
		}

		public string B()
		{
			return accountId;
		}

		public void u(string value)
		{
			bucketId = value ?? "";
		}

		public string O()
		{
			return bucketId;
		}

		public void v(string value)
		{
			bucketName = value ?? "";
		}

		public void H(string value)
		{
			namePrefix = value ?? "";
		}

		public string y()
		{
			return namePrefix;
		}

		public void i(string value)
		{
			token = value ?? "";
		}

		public void J(string value)
		{
			capabilities = value ?? "";
		}

		public void G(long value)
		{
			minimumPartSize = value;
		}

		public void uO(long value)
		{
			recommendedPartSize = value;
		}

		/// <summary>Clears every value.</summary>
		public void u()
		{
			accountId = "";
			bucketId = "";
			bucketName = "";
			namePrefix = "";
			token = "";
			capabilities = "";
			minimumPartSize = 0;
			recommendedPartSize = 0;
		}
	}
}
