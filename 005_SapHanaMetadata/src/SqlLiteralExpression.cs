using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>Text taken over as written, such as a keyword literal.</summary>
	internal class SqlLiteralExpression : SqlExpression
	{
		private readonly string literal;

		public SqlLiteralExpression(string literal)
		{
			this.literal = literal;
		}

		public string GetLiteralValue() { return this.literal; }
	}
}
