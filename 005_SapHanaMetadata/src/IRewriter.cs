namespace SapHana.Metadata
{
	/// <summary>Marks a class that rewrites function calls of a query before it is sent.</summary>
	internal interface IRewriter
	{
	}
}
