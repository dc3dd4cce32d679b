namespace SapHana.Metadata
{
	/// <summary>The limits of the signed-in account: the largest file it may upload (q, -1 when not known); i forgets them.</summary>
	internal sealed class AccountLimits
	{
		private long maxFileSize = -1;

		public void i()
		{
			maxFileSize = -1;
		}

		public long q()
		{
			return maxFileSize;
		}
	}
}
