using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>Finds whether the statement, or a query nested in it at any level, is a SELECT DISTINCT (n).</summary>
	internal sealed class DistinctDetector : SqlModifier
	{
		private bool found;

		public bool n()
		{
			return this.found;
		}

		protected override bool Modify(SqlStatement statement)
		{
			this.Scan(statement);
			return base.Modify(statement);
		}

		private void Scan(SqlStatement statement)
		{
			if (statement is SqlQueryStatement && ((SqlQueryStatement)statement).IsDistinct())
			{
				this.found = true;
			}
			if (statement is SqlSelectUnionStatement)
			{
				this.Scan(((SqlSelectUnionStatement)statement).GetLeft());
				this.Scan(((SqlSelectUnionStatement)statement).GetRight());
				return;
			}
			foreach (SqlQueryStatement query in ConditionRewriter.NestedQueries(statement))
			{
				this.Scan(query);
			}
		}
	}
}
