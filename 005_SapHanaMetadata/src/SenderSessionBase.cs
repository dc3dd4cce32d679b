namespace SapHana.Metadata
{
	/// <summary>Base class of a secure-exchange component wrapper.</summary>
	internal class SenderSessionBase
	{
	}
}
