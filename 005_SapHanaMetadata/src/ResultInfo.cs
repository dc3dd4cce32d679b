namespace SapHana.Metadata
{
	/// <summary>How much of a query the next data-access layer can run: all of it, part of it, or none.</summary>
	internal enum ResultInfo
	{
		None,
		Partial,
		Complete
	}
}
