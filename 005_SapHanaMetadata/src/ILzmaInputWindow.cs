namespace SapHana.Metadata
{
	/// <summary>Marks the LZMA input window (LzmaEncoder2).</summary>
	internal interface ILzmaInputWindow
	{
	}
}
