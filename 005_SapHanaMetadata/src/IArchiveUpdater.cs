namespace SapHana.Metadata
{
	/// <summary>
	/// What the 7z reader asks of the component for an encrypted folder: the password by folder
	/// index, and a store of the keys derived from each password.
	/// </summary>
	internal interface IArchiveUpdater
	{
		string GetItemName(int index);

		void StoreBytes(string key, byte[] data);

		byte[] LoadBytes(string key);
	}
}
