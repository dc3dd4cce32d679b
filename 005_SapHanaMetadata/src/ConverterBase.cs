namespace SapHana.Metadata
{
	/// <summary>Base of the column converters.</summary>
	internal abstract class ConverterBase
	{
	}
}
