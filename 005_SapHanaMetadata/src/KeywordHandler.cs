namespace SapHana.Metadata
{
	/// <summary>Base of the handlers a script directive passes its output through.</summary>
	internal abstract class KeywordHandler
	{
	}
}
