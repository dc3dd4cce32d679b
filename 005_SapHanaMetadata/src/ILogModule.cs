namespace SapHana.Metadata
{
	/// <summary>
	/// The module a log line is written under; its ToString is the module's name.
	/// </summary>
	internal interface ILogModule
	{
	}
}
