namespace SapHana.Metadata
{
	/// <summary>Options a driver may be given when it creates a data access; the HANA driver reads none.</summary>
	internal class DataAccessOptions
	{
	}
}
