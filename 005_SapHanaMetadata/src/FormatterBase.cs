namespace SapHana.Metadata
{
	/// <summary>Base of the formatters.</summary>
	internal abstract class FormatterBase
	{
		public abstract string Format(string value, string[] args);
	}
}
