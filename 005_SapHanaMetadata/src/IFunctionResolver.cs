namespace SapHana.Metadata
{
	/// <summary>Resolves the functions of a statement for the source; a data access may offer it.</summary>
	internal interface IFunctionResolver
	{
	}
}
