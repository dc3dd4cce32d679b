namespace SapHana.Metadata
{
	/// <summary>Marks a component that provides secure EDI exchanges.</summary>
	internal interface IEdiProvider
	{
	}
}
