namespace SapHana.Metadata
{
	/// <summary>Kind of a token read by SqlTokenizer2.</summary>
	internal enum TokenKind
	{
		Identifier,
		Keyword,
		Operator,
		Bool,
		Number,
		Null,
		Str,
		Parameter,
		Comment
	}
}
