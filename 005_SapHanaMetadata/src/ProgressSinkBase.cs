namespace SapHana.Metadata
{
	/// <summary>
	/// Base of the listeners that relay a bzip2 step's events; the relay itself handles them.
	/// </summary>
	internal abstract class ProgressSinkBase
	{
	}
}
