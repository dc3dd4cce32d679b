namespace SapHana.Metadata
{
	/// <summary>
	/// What the 7z writer asks of the component while it packs, by item index: the compression
	/// method (GetCoderIndex) and level (GetDictionarySize), the password (GetItemName, with -1
	/// for the archive's), the item's data (GetStream), whether to filter executables, compress
	/// the headers solid and encrypt them. ProcessBytes takes the archive bytes written and
	/// SkipBytes the input bytes read, for the progress; StoreBytes and LoadBytes keep the keys
	/// derived from a password.
	/// </summary>
	internal interface IArchiveContext
	{
		int GetCoderIndex(int index);

		int GetDictionarySize(int index);

		bool UseExeFilter();

		bool IsSolid();

		bool IsHeaderEncrypted();

		void ProcessBytes(byte[] data, int start, int count);

		void SkipBytes(byte[] buffer, int start, int count);

		ContentStream GetStream(int index);

		bool HasItemName(int index);

		string GetItemName(int index);

		void StoreBytes(string key, byte[] data);

		byte[] LoadBytes(string key);
	}
}
