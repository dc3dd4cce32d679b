namespace SapHana.Metadata
{
	/// <summary>
	/// Base of the listeners that relay a gzip step's events; the relay itself handles them.
	/// </summary>
	internal abstract class ProgressSinkBaseAlt
	{
	}
}
