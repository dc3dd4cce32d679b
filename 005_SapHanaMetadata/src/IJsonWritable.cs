namespace SapHana.Metadata
{
	/// <summary>A JSON value that writes itself (H: indent, output, compact or formatted).</summary>
	internal interface IJsonWritable
	{
		void H(string indent, TextBuilder output, bool compact);
	}
}
