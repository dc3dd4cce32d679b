using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// A statement rewriter of a metadata provider: it walks statements like SqlModifier, handing
	/// expressions to Visit(SqlExpression) only when visitExpressions is set and select columns to
	/// Visit(SqlColumn) only when visitColumns is set.
	/// </summary>
	internal class SqlRewriter : SqlModifier
	{
		private readonly MetaDataProvider provider;
		private readonly bool visitExpressions;
		private readonly bool visitColumns;

		public SqlRewriter(MetaDataProvider provider, bool visitExpressions, bool visitColumns)
		{
			this.provider = provider;
			this.visitExpressions = visitExpressions;
			this.visitColumns = visitColumns;
		}

		protected MetaDataProvider GetProvider()
		{
			return this.provider;
		}

		protected override SqlExpression Visit(SqlExpression expression)
		{
			return this.visitExpressions ? base.Visit(expression) : expression;
		}

		protected override SqlColumn Visit(SqlColumn column)
		{
			return this.visitColumns ? base.Visit(column) : column;
		}
	}
}
