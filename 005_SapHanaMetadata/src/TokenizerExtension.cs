namespace SapHana.Metadata
{
	/// <summary>
	/// Dialect settings of SqlTokenizer2: the escape character inside quoted text, the prefixes
	/// that mark a string literal (such as N'...') and the characters that start a named parameter.
	/// A null or empty prefix list keeps the tokenizer's defaults.
	/// </summary>
	internal class TokenizerExtension
	{
		private readonly char escapeChar;
		private readonly string[] literalStrPrefix;
		private readonly string[] parameterPrefix;

		public TokenizerExtension(char escapeChar, string[] literalStrPrefix, string[] parameterPrefix)
		{
			this.escapeChar = escapeChar;
			this.literalStrPrefix = literalStrPrefix;
			this.parameterPrefix = parameterPrefix;
		}

		public char GetEscapeChar() { return this.escapeChar; }
		public string[] GetLiteralStrPrefix() { return this.literalStrPrefix; }
		public string[] GetParameterPrefix() { return this.parameterPrefix; }
	}
}
