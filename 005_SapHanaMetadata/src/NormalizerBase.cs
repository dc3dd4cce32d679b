namespace SapHana.Metadata
{
	/// <summary>Base of the statement normalizers; NormalizerChainLink holds the chaining.</summary>
	internal abstract class NormalizerBase
	{
	}
}
