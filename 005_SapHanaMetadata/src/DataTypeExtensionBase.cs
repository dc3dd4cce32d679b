namespace SapHana.Metadata
{
	/// <summary>Base of the data type extensions a driver names in its DataTypeExtensionClass option; the base adds no types.</summary>
	internal abstract class DataTypeExtensionBase
	{
	}
}
