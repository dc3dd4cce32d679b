namespace SapHana.Metadata
{
	/// <summary>An aggregate node: GetContext is the argument list of the group being aggregated.</summary>
	internal interface IAggregateContext
	{
		IArgumentList GetContext();
	}
}
