namespace SapHana.Metadata
{
	/// <summary>The kinds of value in a binary JSON document.</summary>
	internal enum JsonbType
	{
		Object,
		Array,
		False,
		True,
		Null,
		Integer,
		UInteger,
		Double,
		String,
		Opaque
	}
}
