using System;

namespace SapHana.Metadata
{
	/// <summary>
	/// One token of SQL text: its text as read (without quotes), its kind and whether it was
	/// quoted. None (empty text) stands for the end of the statement; the punctuation tokens are
	/// operators so they are written back bare.
	/// </summary>
	internal class SqlToken
	{
		public static readonly SqlToken None = new SqlToken("", TokenKind.Operator);
		public static readonly SqlToken AnonParam = new SqlToken("?", TokenKind.Parameter);
		public static readonly SqlToken Open = new SqlToken("(", TokenKind.Operator);
		public static readonly SqlToken Close = new SqlToken(")", TokenKind.Operator);
		public static readonly SqlToken Dot = new SqlToken(".", TokenKind.Operator);
		public static readonly SqlToken ESCInitiator = new SqlToken("{", TokenKind.Operator);
		public static readonly SqlToken ESCTerminator = new SqlToken("}", TokenKind.Operator);

		private readonly string value;
		private readonly TokenKind kind;
		private readonly bool quoted;

		public SqlToken(string value, TokenKind kind) : this(value, false, null, null, kind)
		{
		}

		public SqlToken(string value, bool quoted, string openQuote, string closeQuote, TokenKind kind)
		{
			this.value = value ?? "";
			this.quoted = quoted;
			this.kind = kind;
		}

		public string Value { get { return this.value; } }
		public TokenKind Kind { get { return this.kind; } }

		public bool IsEmpty()
		{
			return this.value.Length == 0;
		}

		public bool IsParameter()
		{
			return this.kind == TokenKind.Parameter;
		}

		/// <summary>An unquoted word equal to the keyword, ignoring case.</summary>
		public bool IsKeyword(string keyword)
		{
			return !this.quoted && (this.kind == TokenKind.Keyword || this.kind == TokenKind.Identifier)
				&& string.Equals(this.value, keyword, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>An unquoted token whose text equals the given text, ignoring case.</summary>
		public bool Equals(string text)
		{
			return !this.quoted && string.Equals(this.value, text, StringComparison.OrdinalIgnoreCase);
		}
	}
}
