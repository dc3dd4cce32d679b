namespace SapHana.Metadata
{
	/// <summary>
	/// The LZMA encoder settings that can be given: the dictionary size and the number of fast
	/// bytes.
	/// </summary>
	internal enum PropId
	{
		DictionarySize,
		NumFastBytes
	}
}
