namespace SapHana.Metadata
{
	/// <summary>Marks the LZMA match finder (LzmaEncoder2).</summary>
	internal interface ILzmaMatchFinder
	{
	}
}
