namespace SapHana.Metadata
{
	/// <summary>
	/// A 7z filter (x86 branch converter, delta): Filter converts data[0..size) in place one way or
	/// the other and returns how many bytes it processed; the coder properties are its settings.
	/// </summary>
	internal interface FilterBase
	{
		void Reset();

		int Filter(byte[] data, int size, bool encoding);

		byte[] GetCoderProperties();

		void SetCoderProperties(byte[] data);
	}
}
