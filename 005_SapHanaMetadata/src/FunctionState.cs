namespace SapHana.Metadata
{
	/// <summary>
	/// Base of the state kept between calls under a name: the per-row state of a formula function
	/// and the entries of a connection's session cache (SessionCache).
	/// </summary>
	internal abstract class FunctionState
	{
	}
}
