namespace SapHana.Metadata
{
	/// <summary>
	/// An entry of the 7z component. GetCachedIndex is the compression method chosen for this
	/// entry, or -1 for the component's default.
	/// </summary>
	internal sealed class ZipEntry : EntryBase
	{
		private int cachedIndex = -1;

		public int GetCachedIndex()
		{
			return cachedIndex;
		}

		public override object Clone()
		{
			return MemberwiseClone();
		}
	}
}
