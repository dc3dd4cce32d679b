namespace SapHana.Metadata
{
	/// <summary>Marks the symmetric cipher component (CipherWrapper).</summary>
	internal interface ICipherComponent
	{
	}
}
